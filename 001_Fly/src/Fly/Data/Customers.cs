/*
 * Keeps a process-wide, in-memory cache of customers keyed by Id, fed by incremental database
 * syncs and persisted per cloud login as compressed, encrypted JSON. Sync pulls rows changed since
 * lastSyncDate, applies server-side deletions first, and then adds or updates each customer. Each
 * add or update also files the customer into either the credit or the non-credit browse list (plus
 * the current-branch list when its branch matches) and records it in customersUpdated. Save writes
 * either a full snapshot with its sync date or a delta file beside it, and Load reads the snapshot
 * and then overlays the delta. All state is static, so Clear, Load, Sync and Save work on the same
 * shared collections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privemex.Framework;
using Newtonsoft.Json;

namespace Fly
{
    public class Customers
    {
        /// <summary>
        /// Customer record held in the cache and shown through the browse lists; Sync builds it
        /// from one Customers row plus its address and telephone rows, and the cache files
        /// round-trip it as JSON.
        /// </summary>
        public class CustomerClass : IBrowserable
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool IsActive { get; set; }
            public bool IsLoyaltyEnabled { get; set; }
            public int? BranchId { get; set; }
            public bool IsDeliveryCustomer { get; set; }
            public bool IsCreditCustomer { get; set; }
            /// <summary>
            /// For customers already cached, Update keeps the cached Credit unless told otherwise,
            /// so a value read by Sync only lands on newly added customers.
            /// </summary>
            public double Credit { get; set; }
            public string TaxRegistrationNumber { get; set; }
            public bool IsInsurance { get; set; }
            public List<AddressClass> Addresses { get; set; }
            public List<TelephoneClass> Telephones { get; set; }
            /// <summary>
            /// Sync always fills this with exactly one entry, built from the same Customers row as
            /// the customer.
            /// </summary>
            public List<CalculationClass> Calculations { get; set; }
            public bool OnlyUseInOwnerBranch { get; set; }
        }

        /// <summary>
        /// Per-customer pricing and credit settings. When the database column is null, Sync sets
        /// the nullable flags to false rather than null, and the credit amounts and percentages to
        /// 0.
        /// </summary>
        public class CalculationClass
        {
            public bool? MayHaveSub { get; set; }
            public bool DisableSelling { get; set; }
            public double Discount { get; set; }
            public double CreditAddOnFees { get; set; }
            public string CreditConditions { get; set; }
            public double CreditLimit { get; set; }
            public double CreditMaximumTicketVolume { get; set; }
            public double CreditPercentToPayAfterDiscount { get; set; }
            public double CreditPercentToPayBeforeDiscount { get; set; }
            public double LocalLineDiscount { get; set; }
            public double ImportedLineDiscount { get; set; }
            public bool? IsVatEnabled { get; set; }
            public bool CanExceedDiscount { get; set; }
            public bool OffersEnabled { get; set; }
            public bool CanExceedBalancePaymentInSales { get; set; }
            public bool? HandleSalesAsCash { get; set; }
            /// <summary>
            /// Category id to discount, parsed by Sync from the CategoriesDiscount text column and
            /// limited to ids present in the Categories table.
            /// </summary>
            public Dictionary<int, double> CategoriesDiscount { get; set; }
        }

        public class AddressClass
        {
            public string Building { get; set; }
            public string Street { get; set; }
            public string District { get; set; }
            public string Floor { get; set; }
            public string Apartment { get; set; }
            public string ExtraAddressInformation { get; set; }
            public string City { get; set; }
            public int? PreferedBranchId { get; set; }
            public int? DeliveryChargeId { get; set; }
            /// <summary>
            /// Id of the CustomersAddresses row; DeleteAddress and the merge in Sync match
            /// addresses by this value.
            /// </summary>
            public int RowID { get; set; }
        }

        public class TelephoneClass
        {
            public string Tel { get; set; }
            /// <summary>
            /// Id of the CustomersTelephones row, used the same way by DeleteTelephone and by
            /// Sync's merge.
            /// </summary>
            public int RowID { get; set; }
        }

        public enum SearchType
        {
            ByTelephone,
            ByName
        }

        /// <summary>
        /// Held around Save's file writes and Load's file reads so a read does not interleave with
        /// a write of the same cache files.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Exposes the live dictionary, not a copy; changes made through it bypass customersUpdated
        /// and the browse lists.
        /// </summary>
        public static Dictionary<int, CustomerClass> AllCustomers { get { return allCustomers; } }

        /// <summary>
        /// Master cache keyed by customer Id; the browse lists below hold the same objects.
        /// </summary>
        private static Dictionary<int, CustomerClass> allCustomers = new Dictionary<int, CustomerClass>();
        /// <summary>
        /// Customers added or changed since the last successful Save. A non-merged Save writes only
        /// these to the delta file, and Load refills this dictionary from that file.
        /// </summary>
        private static Dictionary<int, CustomerClass> customersUpdated = new Dictionary<int, CustomerClass>();
        /// <summary>
        /// Set by Delete. The delta file can only add or replace customers, so a pending deletion
        /// forces Save to write the full snapshot.
        /// </summary>
        private static bool customersDeleted = false;
        /// <summary>
        /// Server time of the last successful Sync; it bounds the DateModified filters and is
        /// stored in the .date file. Its default value, with Year 1, makes Sync fetch every row.
        /// </summary>
        private static DateTime lastSyncDate;

        /// <summary>
        /// Non-credit customers. Add, Update and Load put each customer they file in either this
        /// list or CreditCustomersList, not both.
        /// </summary>
        public static List<IBrowserable> CustomersList = new List<IBrowserable>();
        /// <summary>
        /// Subset of CustomersList whose BranchId equals the current branch's ID.
        /// </summary>
        public static List<IBrowserable> CustomersThisBranchList = new List<IBrowserable>();
        /// <summary>
        /// Credit customers only; they are not put in the branch list even when their branch
        /// matches.
        /// </summary>
        public static List<IBrowserable> CreditCustomersList = new List<IBrowserable>();

        /// <summary>
        /// Plain lookup by Id; matchedCustomer is null whenever false is returned.
        /// </summary>
        public static bool TryGetCustomer(int CustomerID, out CustomerClass matchedCustomer)
        {
            matchedCustomer = null;

            if (allCustomers.TryGetValue(CustomerID, out var customerClass))
            {
                matchedCustomer = customerClass;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear scan over all cached customers, keeping only active ones. Telephone search is a
        /// prefix match on any of the customer's numbers, e.g. find "010" matches "0105551234".
        /// Name search is a case-insensitive prefix match, e.g. "nor" matches "North Store". An
        /// empty find returns every active customer that has a telephone or a non-null name,
        /// respectively. Returns true when at least one customer matched.
        /// </summary>
        public static bool TryGetCustomer(SearchType searchType, string find, out List<CustomerClass> matchedCustomers)
        {
            matchedCustomers = new List<CustomerClass>();

            switch (searchType)
            {
                case SearchType.ByTelephone:
                    matchedCustomers.AddRange(allCustomers.Values.Where(c =>
                        c.IsActive && c.Telephones.Any(t => t.Tel.StartsWith(find))));
                    break;
                case SearchType.ByName:
                    matchedCustomers.AddRange(allCustomers.Values.Where(c =>
                        c.IsActive && c.Name != null && c.Name.ToLowerInvariant().StartsWith(find.ToLowerInvariant())));
                    break;
            }

            return matchedCustomers.Count > 0;
        }

        public static bool Exists(int customerId)
        {
            return allCustomers.ContainsKey(customerId);
        }

        /// <summary>
        /// Throws ArgumentException from Dictionary.Add if the Id is already cached; Sync checks
        /// Exists first and calls Update instead.
        /// </summary>
        public static void Add(CustomerClass customer)
        {
            allCustomers.Add(customer.Id, customer);
            customersUpdated.Add(customer.Id, customer);

            if (customer.IsCreditCustomer)
                CreditCustomersList.Add(customer);
            else
            {
                // Only non-credit customers of the current branch also go into the branch list.
                if (customer.BranchId == Settings.BranchCurrent.ID)
                    CustomersThisBranchList.Add(customer);
                // Non-credit customers go into CustomersList whether or not their branch matches.
                CustomersList.Add(customer);
            }
        }

        /// <summary>
        /// Replaces a cached customer and re-files it in the browse lists. It returns false and
        /// changes nothing when the Id is not cached. Unless UseUpdatedCredit is true, the cached
        /// Credit is copied onto the new object, so callers that pass false, as Sync does, keep the
        /// cached value.
        /// </summary>
        public static bool Update(CustomerClass updatedCustomer, bool UseUpdatedCredit = false)
        {
            if (allCustomers.ContainsKey(updatedCustomer.Id))
            {
                if (!UseUpdatedCredit) updatedCustomer.Credit = allCustomers[updatedCustomer.Id].Credit;
                allCustomers[updatedCustomer.Id] = updatedCustomer;
                if (customersUpdated.ContainsKey(updatedCustomer.Id))
                {
                    customersUpdated[updatedCustomer.Id] = updatedCustomer;
                }
                else
                {
                    customersUpdated.Add(updatedCustomer.Id, updatedCustomer);
                }

                // Removing the Id from all three lists first lets the customer move between them.
                // For example, a branch customer that becomes a credit customer leaves
                // CustomersList and CustomersThisBranchList and appears only in
                // CreditCustomersList.
                CreditCustomersList.RemoveAll(p => p.Id == updatedCustomer.Id);
                CustomersThisBranchList.RemoveAll(p => p.Id == updatedCustomer.Id);
                CustomersList.RemoveAll(p => p.Id == updatedCustomer.Id);

                // Credit customers return here, so they never reach the non-credit lists below.
                if (updatedCustomer.IsCreditCustomer)
                {
                    var item1 = CreditCustomersList.FirstOrDefault(p => p.Id == updatedCustomer.Id);
                    if (item1 != null) CreditCustomersList.Remove(item1);
                    CreditCustomersList.Add(updatedCustomer);
                    return true;
                }

                if (updatedCustomer.BranchId == Settings.BranchCurrent.ID)
                {
                    var item2 = CustomersThisBranchList.FirstOrDefault(p => p.Id == updatedCustomer.Id);
                    if (item2 != null) CustomersThisBranchList.Remove(item2);
                    CustomersThisBranchList.Add(updatedCustomer);
                }

                var item = CustomersList.FirstOrDefault(p => p.Id == updatedCustomer.Id);
                if (item != null) CustomersList.Remove(item);
                CustomersList.Add(updatedCustomer);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns whether the Id was cached, but it sets customersDeleted and clears the lists
        /// either way. Even an unknown Id therefore forces the next Save to write a full snapshot.
        /// </summary>
        public static bool Delete(int customerId)
        {
            bool result = allCustomers.Remove(customerId);
            customersUpdated.Remove(customerId);
            customersDeleted = true;
            CustomersList.RemoveAll(p => p.Id == customerId);
            CreditCustomersList.RemoveAll(p => p.Id == customerId);
            CustomersThisBranchList.RemoveAll(p => p.Id == customerId);
            return result;
        }

        /// <summary>
        /// Finds the first customer owning the telephone row, removes the entry and re-files the
        /// customer through Update, which also records it in customersUpdated. It stops after the
        /// first match and does nothing when no customer owns the row.
        /// </summary>
        private static void DeleteTelephone(int rowId)
        {
            foreach (var customer in allCustomers.Values)
            {
                var telephone = customer.Telephones.FirstOrDefault(t => t.RowID == rowId);
                if (telephone != null)
                {
                    customer.Telephones.Remove(telephone);
                    Update(customer);
                    if (customersUpdated.ContainsKey(customer.Id))
                    {
                        customersUpdated[customer.Id] = customer;
                    }
                    else
                    {
                        customersUpdated.Add(customer.Id, customer);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Same steps as DeleteTelephone, applied to address rows.
        /// </summary>
        private static void DeleteAddress(int rowId)
        {
            foreach (var customer in allCustomers.Values)
            {
                var address = customer.Addresses.FirstOrDefault(t => t.RowID == rowId);
                if (address != null)
                {
                    customer.Addresses.Remove(address);
                    Update(customer);
                    if (customersUpdated.ContainsKey(customer.Id))
                    {
                        customersUpdated[customer.Id] = customer;
                    }
                    else
                    {
                        customersUpdated.Add(customer.Id, customer);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Persists the cache and returns true at once when nothing changed. A merged save writes
        /// every customer to the main file and the sync date to the .date file, and removes the .2
        /// delta. Otherwise only customersUpdated is written to .2, replacing the previous delta
        /// file. Tracking is reset only on success, so after a failure the same changes are written
        /// on the next call.
        /// </summary>
        public static bool Save(bool SaveMerged = false)
        {
            if (!customersDeleted && customersUpdated.Count == 0)
                return true; //Return true if no change

            // A delta holding as many customers as the cache gains nothing, and a delta cannot
            // express deletions, so both cases switch to a full save. E.g. 200 cached and 200
            // updated after a first full sync gives a full save, while 200 cached and 3 updated
            // writes only those 3 to .2.
            if (customersDeleted || customersUpdated.Count >= allCustomers.Count) SaveMerged = true;

            try
            {
                var result = "";
                var fileName = "";
                // The cache folder is per cloud login under the application data folder, so
                // different logins keep separate files.
                var path = Path.Combine(Engines.GetAppDataFolder(), Engines.GetApplicationName,
                    "Cache-" + IdeaSettings.CloudUser.Login);

                if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                fileName = Path.Combine(path, "customers");

                if (SaveMerged)
                {
                    result = JsonConvert.SerializeObject(allCustomers.Values, Formatting.Indented);
                    // The full snapshot now contains every change the delta held, so the old .2
                    // file is removed.
                    File.Delete(fileName + ".2");
                }
                else
                {
                    result = JsonConvert.SerializeObject(customersUpdated.Values, Formatting.Indented);
                }

                var bytes = System.Text.Encoding.UTF8.GetBytes(result);
                // The key text includes the login, and Load builds the same text to read the file
                // back.
                bytes = Engines.CompressEncrypt(bytes, "CACHE_KEY_PREFIX." + IdeaSettings.CloudUser.Login + ".CACHE_KEY_SUFFIX");

                // Serialization and encryption happen outside the lock; only the file writes are
                // held against Load's reads.
                lock (locker)
                {
                    if (SaveMerged)
                    {
                        // Load reads this .date file together with the snapshot, and a missing
                        // .date file makes Load fail.
                        File.WriteAllText(fileName + ".date", lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss"));
                        File.WriteAllBytes(fileName, bytes);
                    }
                    else
                    {
                        File.WriteAllBytes(fileName + ".2", bytes);
                    }
                }

                // Reached only after the writes succeed, so a failed save leaves the changes
                // pending.
                customersUpdated.Clear();
                customersDeleted = false;
                return true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and turned into a false result instead of being
                // thrown.
                MessageBox.Show("Error saving Customers\n" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Empties the cache and every list, and resets lastSyncDate to a fixed early value rather
        /// than the default. The next Sync therefore sends a DateModified filter with that value
        /// instead of taking the unfiltered branch. customersDeleted is left as it is.
        /// </summary>
        public static void Clear()
        {
            lastSyncDate = new DateTime(1900, 1, 1, 0, 0, 0);
            allCustomers.Clear();
            customersUpdated.Clear();
            CustomersList.Clear();
            CreditCustomersList.Clear();
            CustomersThisBranchList.Clear();
        }

        /// <summary>
        /// Runs Load on a thread-pool thread. The bool that Load returns is discarded, so the
        /// awaiting caller can't tell whether a cache was read.
        /// </summary>
        public static async Task LoadAsync()
        {
            await Task.Run(() => { return Load(); });
        }

        /// <summary>
        /// Rebuilds the cache from disk and returns false without touching the cache when the main
        /// file is absent. Otherwise it reads the snapshot and date under the lock, decrypts,
        /// rebuilds every collection and then overlays the .2 delta. Any exception deletes all
        /// three cache files, shows a balloon notification and returns false.
        /// </summary>
        public static bool Load()
        {
            var fileName = "";
            string syncDateText;

            try
            {
                fileName = Path.Combine(Path.Combine(Engines.GetAppDataFolder(), Engines.GetApplicationName,
                    "Cache-" + IdeaSettings.CloudUser.Login), "customers");
                if (!File.Exists(fileName))
                    return false;

                byte[] bytes;

                lock (locker)
                {
                    // Both reads share one lock block, matching Save, which writes both files
                    // inside a single lock.
                    syncDateText = File.ReadAllText(fileName + ".date");
                    bytes = File.ReadAllBytes(fileName);
                }

                // Must use the same key text that Save used, or decryption fails and the catch
                // deletes the cache.
                bytes = Engines.DecompressDecrypt(bytes, "CACHE_KEY_PREFIX." + IdeaSettings.CloudUser.Login + ".CACHE_KEY_SUFFIX");
                var result = System.Text.Encoding.UTF8.GetString(bytes);

                var customers = JsonConvert.DeserializeObject<List<CustomerClass>>(result);

                // Clear runs only after the snapshot has been decrypted and parsed, so a corrupt
                // file fails before the current data is wiped. It also resets lastSyncDate, which
                // is restored from the date text at the end. Snapshot customers are not recorded
                // in customersUpdated.
                Clear();
                foreach (CustomerClass customer in customers)
                {
                    allCustomers.Add(customer.Id, customer);
                    if (customer.IsCreditCustomer)
                        CreditCustomersList.Add(customer);
                    else
                    {
                        if (customer.BranchId == Settings.BranchCurrent.ID)
                            CustomersThisBranchList.Add(customer);
                        CustomersList.Add(customer);
                    }
                }

                // Delta customers are recorded in customersUpdated, so the next non-merged Save,
                // which replaces .2, writes them again instead of dropping them.
                if (File.Exists(fileName + ".2"))
                {
                    lock (locker) { bytes = File.ReadAllBytes(fileName + ".2"); }
                    bytes = Engines.DecompressDecrypt(bytes, "CACHE_KEY_PREFIX." + IdeaSettings.CloudUser.Login + ".CACHE_KEY_SUFFIX");
                    result = System.Text.Encoding.UTF8.GetString(bytes);
                    customers.Clear();
                    customers = JsonConvert.DeserializeObject<List<CustomerClass>>(result);

                    foreach (CustomerClass customer in customers)
                    {
                        // An Id already in the snapshot is replaced and re-filed the way Update
                        // does it, except that Credit is taken from the delta. A new Id is added
                        // the way Add does it.
                        if (Exists(customer.Id))
                        {
                            allCustomers[customer.Id] = customer;
                            customersUpdated[customer.Id] = customer;

                            CreditCustomersList.RemoveAll(p => p.Id == customer.Id);
                            CustomersThisBranchList.RemoveAll(p => p.Id == customer.Id);
                            CustomersList.RemoveAll(p => p.Id == customer.Id);

                            if (customer.IsCreditCustomer)
                            {
                                var item1 = CreditCustomersList.FirstOrDefault(p => p.Id == customer.Id);
                                if (item1 != null) CreditCustomersList.Remove(item1);
                                CreditCustomersList.Add(customer);
                                continue;
                            }
                            if (customer.BranchId == Settings.BranchCurrent.ID)
                            {
                                var item2 = CustomersThisBranchList.FirstOrDefault(p => p.Id == customer.Id);
                                if (item2 != null) CustomersThisBranchList.Remove(item2);
                                CustomersThisBranchList.Add(customer);
                            }

                            var item = CustomersList.FirstOrDefault(p => p.Id == customer.Id);
                            if (item != null) CustomersList.Remove(item);
                            CustomersList.Add(customer);
                        }
                        else
                        {
                            allCustomers.Add(customer.Id, customer);
                            customersUpdated.Add(customer.Id, customer);

                            if (customer.IsCreditCustomer)
                                CreditCustomersList.Add(customer);
                            else
                            {
                                if (customer.BranchId == Settings.BranchCurrent.ID)
                                    CustomersThisBranchList.Add(customer);
                                CustomersList.Add(customer);
                            }
                        }
                    }
                }

                // An empty date text leaves lastSyncDate at the value Clear set; otherwise the
                // text is parsed with the current culture.
                if (!string.IsNullOrEmpty(syncDateText))
                    lastSyncDate = DateTime.Parse(syncDateText);

                return true;
            }
            catch (Exception ex)
            {
                // All three files are deleted, so a damaged cache is not read again on the next
                // Load.
                File.Delete(fileName);
                File.Delete(fileName + ".date");
                File.Delete(fileName + ".2");

                new IdeaMessage().BalloonNotify("error".Translate(),
                    "Error loading Customers:\n" + ex.Message, 30, IdeaMessage.DialogIcons.error);
                return false;
            }
        }

        /// <summary>
        /// Fetches changes from the database and applies them in the results handler. Five queries
        /// are batched, and their results are read back by position: 0 customers, 1 addresses, 2
        /// telephones, 3 deleted-row records, 4 categories. Adding or reordering a Get shifts every
        /// index the handler uses. Every path returns true.
        /// </summary>
        public static bool Sync()
        {
            IdeaBulkSql b = new IdeaBulkSql(true, true, false, "CustomersSync");
            if (b.OpenConnection(false))
            {
                // A lastSyncDate with Year 1 takes every row. Otherwise only rows whose
                // DateModified is later than lastSyncDate are taken, with the date formatted in
                // the invariant culture so its separators are always slashes.
                b.Get("SELECT Id, Name, Discount, IsLoyalityEnabled, Login, Password, Email, IsDeliveryCustomer, IsCreditCustomer, IsInsurance, IsWebCustomer, IsActive, MayHaveSub, Credit, CreditAddOnFees, CreditConditions, CreditLimit, CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, CreditPercentToPayAfterDiscount, BranchID, LocalLineDiscount, ImportedLineDiscount, IsVatEnabled, Title, DisableSelling, TaxRegistrationNumber, CanExceedDiscount, OffersEnabled, CanExceedBalancePaymentInSales, HandleSalesAsCash, OnlyUseInOwnerBranch, CategoriesDiscount From Customers " + (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                b.Get("SELECT Id, CustomerID, Building, Street, District, Floor, Appartment, ExtraAddressInformation, City, PreferedBranchID, Isnull(DeliveryChargeID, 0) DeliveryChargeID From CustomersAddresses " + (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                b.Get("SELECT Tel, CustomerID, Id From CustomersTelephones " + (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                // Deleted-row records use the same time bound, so deletions made since the last
                // sync are replayed here.
                b.Get("SELECT TableName, DeletedID FROM zDeletedRows WHERE TableName IN ('Customers', 'CustomersAddresses', 'CustomersTelephones') " + (lastSyncDate.Year == 1 ? "" : " AND DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                // Categories are fetched in full every time and are used only to check the ids in
                // CategoriesDiscount.
                b.Get("Select ID, Name From Categories");

                var lastErrorMessage = "";

                // The handler is attached before Execute, so it is in place when the batch results
                // arrive.
                b.Results += new ResultsEventHandler((s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        var addressesTable = e1.Result.Gets[1].Table;
                        var telephonesTable = e1.Result.Gets[2].Table;
                        var categoriesTable = e1.Result.Gets[4].Table;

                        //Deleted customers logic
                        foreach (DataRow dr in e1.Result.Gets[3].Table.Rows)
                        {
                            // Deletions are applied before the changed rows below, so an address
                            // or telephone deleted on the server is already gone from the cached
                            // customer when its surviving entries are merged back in.
                            switch (dr["TableName"].ToString().ToLower())
                            {
                                case "customers":
                                    Delete(dr["DeletedID"].ToInt());
                                    break;
                                case "customersaddresses":
                                    DeleteAddress(dr["DeletedID"].ToInt());
                                    break;
                                case "customerstelephones":
                                    DeleteTelephone(dr["DeletedID"].ToInt());
                                    break;
                            }
                        }

                        // Each changed Customers row becomes a fresh CustomerClass with its own
                        // addresses and telephones, which then replaces the cached customer
                        // through Update or is added.
                        foreach (DataRow dr in e1.Result.Gets[0].Table.Rows)
                        {
                            var customer = new CustomerClass()
                            {
                                Id = dr["Id"].ToInt(),
                                Name = dr["Name"].ToString(),
                                IsActive = dr["IsActive"].ToBool(),
                                IsLoyaltyEnabled = dr["IsLoyalityEnabled"].ToBool(),
                                BranchId = dr["BranchID"] == DBNull.Value ? (int?)null : dr["BranchID"].ToInt(),
                                IsDeliveryCustomer =
                                    dr["IsDeliveryCustomer"] != DBNull.Value ? dr["IsDeliveryCustomer"].ToBool() : false,
                                IsCreditCustomer =
                                    dr["IsCreditCustomer"] != DBNull.Value ? dr["IsCreditCustomer"].ToBool() : false,
                                Credit = Convert.ToDouble(dr["Credit"]),
                                TaxRegistrationNumber = dr["TaxRegistrationNumber"].ToString(),
                                IsInsurance = Convert.ToBoolean(dr["IsInsurance"]),
                                Calculations = new List<CalculationClass>(),
                                Addresses = new List<AddressClass>(),
                                Telephones = new List<TelephoneClass>(),
                                OnlyUseInOwnerBranch = dr["OnlyUseInOwnerBranch"].ToBool()
                            };

                            var CategoriesDiscount = new Dictionary<int, double>();
                            // The text holds entries separated by ":~:", each with a category id
                            // and a discount separated by ":-:". E.g. "3:-:10:~:7:-:5" gives {3:
                            // 10, 7: 5}, or just {3: 10} when category 7 is not in the Categories
                            // result. A null or empty column gives an empty dictionary.
                            var allCategories = dr["CategoriesDiscount"].ToString().Split(new[] { ":~:" }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < allCategories.Length; i++)
                            {
                                var categoryAndDiscount = allCategories[i].Split(new[] { ":-:" }, StringSplitOptions.None);
                                // Entries whose category id is not in the Categories result are
                                // dropped; a repeated id in the text would make Add throw.
                                if (categoriesTable.AsEnumerable().Where(row => row.Field<int>("ID") == categoryAndDiscount[0].ToInt()).Any())
                                {
                                    CategoriesDiscount.Add(categoryAndDiscount[0].ToInt(), categoryAndDiscount[1].ToDouble());
                                }
                            }

                            customer.Calculations.Add(
                                new CalculationClass()
                                {
                                    MayHaveSub = dr["MayHaveSub"] != DBNull.Value ? Convert.ToBoolean(dr["MayHaveSub"]) : (bool?)false,
                                    DisableSelling = Convert.ToBoolean(dr["DisableSelling"]),
                                    Discount = Convert.ToDouble(dr["Discount"]),
                                    CreditAddOnFees = dr["CreditAddOnFees"] != DBNull.Value ? dr["CreditAddOnFees"].ToDouble() : 0,
                                    CreditConditions = dr["CreditConditions"].ToString(),
                                    CreditLimit = dr["CreditLimit"] != DBNull.Value ? dr["CreditLimit"].ToDouble() : 0,
                                    CreditMaximumTicketVolume =
                                        dr["CreditMaximumTicketVolume"] != DBNull.Value
                                            ? dr["CreditMaximumTicketVolume"].ToDouble()
                                            : 0,
                                    CreditPercentToPayAfterDiscount =
                                        dr["CreditPercentToPayAfterDiscount"] != DBNull.Value
                                            ? dr["CreditPercentToPayAfterDiscount"].ToDouble()
                                            : 0,
                                    CreditPercentToPayBeforeDiscount =
                                        dr["CreditPercentToPayBeforeDiscount"] != DBNull.Value
                                            ? dr["CreditPercentToPayBeforeDiscount"].ToDouble()
                                            : 0,
                                    LocalLineDiscount = Convert.ToDouble(dr["LocalLineDiscount"]),
                                    ImportedLineDiscount = Convert.ToDouble(dr["ImportedLineDiscount"]),
                                    IsVatEnabled = dr["IsVatEnabled"] != DBNull.Value ? Convert.ToBoolean(dr["IsVatEnabled"]) : (bool?)false,
                                    CanExceedDiscount = Convert.ToBoolean(dr["CanExceedDiscount"]),
                                    OffersEnabled = Convert.ToBoolean(dr["OffersEnabled"]),
                                    CanExceedBalancePaymentInSales = Convert.ToBoolean(dr["CanExceedBalancePaymentInSales"]),
                                    HandleSalesAsCash = dr["HandleSalesAsCash"] != DBNull.Value ? Convert.ToBoolean(dr["HandleSalesAsCash"]) : (bool?)false,
                                    CategoriesDiscount = CategoriesDiscount
                                });

                            // Only the address rows returned by this sync are attached here,
                            // selected by the customer's Id.
                            foreach (DataRow a in
                                addressesTable.Select(string.Format("CustomerId = {0}", customer.Id)))
                            {
                                var address = new AddressClass()
                                {
                                    Building = a["Building"].ToString(),
                                    Street = a["Street"].ToString(),
                                    District = a["District"].ToString(),
                                    Floor = a["Floor"].ToString(),
                                    Apartment = a["Appartment"].ToString(),
                                    ExtraAddressInformation = a["ExtraAddressInformation"].ToString(),
                                    City = a["City"].ToString(),
                                    PreferedBranchId = a["PreferedBranchId"] == DBNull.Value ? (int?)null : a["PreferedBranchId"].ToInt(),
                                    DeliveryChargeId = a["DeliveryChargeId"] == DBNull.Value ? (int?)null : Convert.ToInt32(a["DeliveryChargeId"]),
                                    RowID = a["Id"].ToInt()
                                };

                                customer.Addresses.Add(address);
                            }

                            foreach (DataRow t in
                                telephonesTable.Select(string.Format("CustomerId = {0}", customer.Id)))
                            {
                                var telephone = new TelephoneClass()
                                {
                                    Tel = t["Tel"].ToString(),
                                    RowID = t["Id"].ToInt()
                                };

                                customer.Telephones.Add(telephone);
                            }

                            // The address and telephone queries return only changed rows, so
                            // cached entries whose RowID was not returned are carried over. E.g.
                            // cached addresses 11 and 12, with only 12 changed, give [new 12,
                            // cached 11].
                            if (TryGetCustomer(customer.Id, out var oldCustomer))
                            {
                                customer.Addresses.AddRange(oldCustomer.Addresses.Where(o => !customer.Addresses.Any(n => n.RowID == o.RowID)));
                                customer.Telephones.AddRange(oldCustomer.Telephones.Where(o => !customer.Telephones.Any(n => n.RowID == o.RowID)));
                            }

                            // Update keeps the cached Credit, so the Credit read above takes
                            // effect only for customers being added.
                            if (Exists(customer.Id))
                            {
                                Update(customer);
                            }
                            else
                            {
                                Add(customer);
                            }
                        }

                        // Taken from the server's clock and stored only on success, so the next
                        // sync filters from this point; a failed batch leaves lastSyncDate
                        // unchanged.
                        lastSyncDate = e1.Result.ServerTime;
                    }
                    else
                    {
                        lastErrorMessage = e1.Result.LastErrorMessage;
                    }
                });

                b.Execute("");
            }

            return true;
        }
    }
}
