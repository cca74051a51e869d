/*
 * Keeps the program's users in memory, saves them to a compressed, encrypted JSON cache for each
 * cloud login, and refreshes them from the database in small steps. Every user object is held in a
 * dictionary keyed by id and also in a browsable list. Add, Update and Delete record changes in
 * usersUpdated and usersDeleted, and Save reads these to choose between a full snapshot and a ".2"
 * delta file. Load reads the snapshot and then lays the delta over it. Sync fetches rows modified
 * after lastSyncDate, applies them through the same methods, and moves lastSyncDate forward. The
 * usual order is Load, then Sync, then Save.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using static Fly.Users;


namespace Fly
{
    /// <summary>
    /// This is the Users parts for the Users section only.
    /// </summary>
    public class Users
    {
        #region Static Properties
        /// <summary>
        /// Stored here for other code to read; no method in this class assigns it.
        /// </summary>
        public static UserClass CurrentUser { get; set; }
        /// <summary>
        /// Returns the live dictionary. Callers that change it directly bypass UsersList and
        /// usersUpdated, so those changes are not saved unless passed through Update.
        /// </summary>
        public static Dictionary<int, UserClass> AllUsers
        {
            get { return allUsers; }
        }
        #endregion

        #region Clear
        /// <summary>
        /// Sync treats year 1 as "never synced" and drops its date filter. After Clear the date is
        /// 1900 instead, so Sync still filters, though every row modified since then matches.
        /// usersUpdated and usersDeleted are left as they are.
        /// </summary>
        public static void Clear()
        {
            lastSyncDate = new DateTime(1900, 1, 1);
            allUsers.Clear();
            UsersList.Clear();
        }
        #endregion

        #region Search Methods
        /// <summary>
        /// Compares names case-insensitively and skips inactive users. If two active users share a
        /// name, the first one the dictionary enumerates wins.
        /// </summary>
        public static bool TryGetUser(string name, out UserClass user)
        {
            user = AllUsers.Values.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) && u.IsActive);
            return user != null;
        }
        /// <summary>
        /// Looks up by key only and, unlike the name overload, ignores IsActive.
        /// </summary>
        public static bool TryGetUser(int userID, out UserClass matchedUser)
        {
            matchedUser = null;
            if (allUsers.TryGetValue(userID, out UserClass user))
            {
                matchedUser = user;
                return true;
            }
            return false;
        }
        public static bool Exists(int UserId) { return allUsers.ContainsKey(UserId); }
        #endregion

        #region Details and LoadAll and Save
        /// <summary>
        /// Dictionary.Add throws on a duplicate id, so Sync checks Exists before choosing between
        /// Add and Update. The throw from allUsers comes before UsersList is touched.
        /// </summary>
        public static void Add(UserClass User)
        {
            allUsers.Add(User.Id, User);
            UsersList.Add(User);
            usersUpdated.Add(User.Id, User);
        }

        /// <summary>
        /// Replaces the object in all three collections and returns false with nothing changed when
        /// the id is unknown. A replaced entry moves to the end of UsersList. A user missing from
        /// UsersList is not added to it.
        /// </summary>
        public static bool Update(UserClass updatedUser)
        {
            if (allUsers.ContainsKey(updatedUser.Id))
            {
                allUsers[updatedUser.Id] = updatedUser;
                var listedUser = UsersList.FirstOrDefault(p => p.Id == updatedUser.Id);
                if (listedUser != null)
                {
                    UsersList.Remove(listedUser);
                    UsersList.Add(updatedUser);
                }

                if (usersUpdated.ContainsKey(updatedUser.Id))
                {
                    usersUpdated[updatedUser.Id] = updatedUser;
                }
                else
                {
                    usersUpdated.Add(updatedUser.Id, updatedUser);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets usersDeleted even when the id was absent. The next Save then writes a full
        /// snapshot, because the delta file can only hold updates, not removals.
        /// </summary>
        public static bool Delete(int UserId)
        {
            bool x = allUsers.Remove(UserId);
            usersUpdated.Remove(UserId);
            UsersList.RemoveAll(p => p.Id == UserId);
            usersDeleted = true;
            return x;
        }
        /// <summary>
        /// rowId is a permission row id. Only the first user holding it is changed, and the method
        /// returns straight after Update has written into allUsers, so the loop over allUsers never
        /// continues past that write.
        /// </summary>
        static void DeleteMenu(int rowId)
        {
            foreach (var user in allUsers.Values)
            {

                var rec = user.Menus.FirstOrDefault(t => t.RowID == rowId);
                if (rec != null)
                {
                    user.Menus.Remove(rec);
                    Update(user);
                    if (usersUpdated.ContainsKey(user.Id))
                    {
                        usersUpdated[user.Id] = user;
                        return;
                    }
                    usersUpdated.Add(user.Id, user);
                    return;
                }
            }
        }
        /// <summary>
        /// Runs Load on the thread pool and discards its bool result. The lock inside Load covers
        /// only the file reads, not the collections it fills.
        /// </summary>
        public static Task LoadAsync()
        {
            return Task.Run(() => Load());
        }
        /// <summary>
        /// The path is the app data folder, then the application name, then "Cache-" plus the
        /// login, then "users". With no snapshot it returns false and leaves memory untouched. If
        /// the ".date" file is missing, ReadAllText throws and the catch block removes the whole
        /// cache.
        /// </summary>
        public static bool Load()
        {
            string filePath = "";
            try
            {
                filePath = Path.Combine(Path.Combine(Engines.GetAppDataFolder(), Engines.GetApplicationName, "Cache-" + IdeaSettings.CloudUser.Login), "users");
                if (!File.Exists(filePath))
                    return false;

                string tmp;
                byte[] bytes;
                lock (locker)
                {
                    tmp = File.ReadAllText(filePath + ".date");
                    bytes = File.ReadAllBytes(filePath);
                }
                // The key includes the login, the same as in Save, so a cache can be decrypted
                // only under the login that wrote it.
                bytes = Engines.DecompressDecrypt(bytes, "cache-key-placeholder." + IdeaSettings.CloudUser.Login + ".fly");
                var str = Encoding.UTF8.GetString(bytes);
                var lst = JsonConvert.DeserializeObject<List<UserClass>>(str);

                // Clear runs only after both files are read and the snapshot is parsed, so a
                // failure up to this point leaves the current in-memory users in place. A failure
                // in the delta part comes after Clear and leaves only the snapshot users loaded.
                Clear();
                foreach (var user in lst)
                {
                    allUsers.Add(user.Id, user);
                    UsersList.Add(user);
                }

                //read updated users and overwrite existing values
                if (File.Exists(filePath + ".2"))
                {
                    // Delta users overwrite snapshot entries and are put back into usersUpdated.
                    // This matters because a non-merged Save rewrites ".2" with usersUpdated
                    // alone; without this step, users loaded from the old delta would drop out of
                    // the new one.
                    lock (locker)
                    {
                        bytes = File.ReadAllBytes(filePath + ".2");
                    }
                    bytes = Engines.DecompressDecrypt(bytes, "cache-key-placeholder." + IdeaSettings.CloudUser.Login + ".fly");
                    str = Encoding.UTF8.GetString(bytes);
                    lst.Clear();
                    lst = JsonConvert.DeserializeObject<List<UserClass>>(str);
                    foreach (var user in lst)
                    {
                        var x = UsersList.FirstOrDefault(p => p.Id == user.Id);
                        if (x != null)
                            UsersList.Remove(x);
                        UsersList.Add(user);
                        if (Exists(user.Id))
                        {
                            allUsers[user.Id] = user;
                            usersUpdated[user.Id] = user;
                        }
                        else
                        {
                            // Writes to the fields directly instead of calling Add, because
                            // UsersList already received the user a few lines above and Add would
                            // list it twice.
                            allUsers.Add(user.Id, user);
                            usersUpdated.Add(user.Id, user);
                        }
                    }
                }

                // Save writes this text with the current culture and DateTime.Parse reads it back
                // with the current culture, so both must run under the same culture. An empty file
                // leaves the 1900 value set by Clear.
                if (!string.IsNullOrEmpty(tmp))
                    lastSyncDate = DateTime.Parse(tmp);

                return true;
            }
            catch (Exception ex)
            {
                // Deleting all three files means the next Load finds no snapshot and returns false
                // instead of failing on the same data again.
                File.Delete(filePath);
                File.Delete(filePath + ".date");
                File.Delete(filePath + ".2");

                new IdeaMessage().BalloonNotify("error".Translate(),
                "Error loading Users:\n" + ex.Message, 30, IdeaMessage.DialogIcons.error);
                return false;
            }
        }
        /// <summary>
        /// Returns true without touching disk when nothing has changed since the last successful
        /// save.
        /// </summary>
        public static bool Save(bool SaveMerged = false)
        {
            if (!usersDeleted && usersUpdated.Count == 0)
                return true;

            // A full write is forced after any deletion, or when the delta would be as large as
            // the snapshot. For example, 40 updated out of 40 users gives 40 >= 40, so the
            // snapshot is rewritten.
            if (usersDeleted || usersUpdated.Count >= allUsers.Count)
                SaveMerged = true;



            try
            {
                string json = "";
                string filePath = "";
                var appPath = Path.Combine(Engines.GetAppDataFolder(), Engines.GetApplicationName, "Cache-" + IdeaSettings.CloudUser.Login);
                if (!Directory.Exists(appPath))
                    Directory.CreateDirectory(appPath);
                filePath = Path.Combine(appPath, "users");
                if (SaveMerged)
                {
                    json = JsonConvert.SerializeObject(allUsers.Values, Formatting.Indented);
                    // The delta is removed because the snapshot about to be written already
                    // contains its users.
                    File.Delete(filePath + ".2");
                }
                else
                    json = JsonConvert.SerializeObject(usersUpdated.Values, Formatting.Indented);

                byte[] bytes = Encoding.UTF8.GetBytes(json);
                bytes = Engines.CompressEncrypt(bytes, "cache-key-placeholder." + IdeaSettings.CloudUser.Login + ".fly");
                lock (locker)
                {
                    if (SaveMerged)
                    {
                        // The sync date is written only on a full save. After a delta-only save
                        // the file keeps the older date, so a later Load and Sync fetch some rows
                        // again, and Update simply overwrites them.
                        File.WriteAllText(filePath + ".date", lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss"));
                        File.WriteAllBytes(filePath, bytes);
                    }
                    else
                    {
                        File.WriteAllBytes(filePath + ".2", bytes);
                    }
                }

                // The change tracking is reset only after the write succeeds. If it throws, the
                // tracked changes stay and the next Save tries again.
                usersUpdated.Clear();
                usersDeleted = false;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving Users\n" + ex.Message);
                return false;
            }
        }
        #endregion

        #region Sync
        /// <summary>
        /// Year 1 is the default DateTime, before any Clear or Load, and brings a full fetch.
        /// Otherwise each query keeps rows modified after lastSyncDate, formatted with the
        /// invariant culture. The method returns true whether or not the connection opened.
        /// </summary>
        public static bool Sync()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false, "Users Sync");
            if (bulk.OpenConnection())
            {
                //Get Users
                bulk.Get(
                    "Select ID, Login, Admin, HashedPassword, CanChangeItem, CanSellCash, CanSellCredit, CanSellHD, " +
                    $"CanEditPurchases, CanSaveSales, CanCancelSales, CanEditWholeSales, CanShowItemsCost, CanShowMoneyMoves, CanShowAccountsMoves, CanSellZeroStockItems, " +
                    $"CanSellMultipleExpiries, CanModifyStockCountTotal, SalesMonitorTotalsAreVisible, CanPrintSalesReceiptAfter24Hours, CanGiveDiscountForNonCustomerSales, " +
                    $"CanDispatchZeroStockItemsNonSales, CanModifyCustomerDiscounts, CanModifyDeliveryCharges, CanAcceptSalesReturnsOlderThanAcceptedRange, " +
                    $"CanAcceptSalesReturnsForNonReturnables, CanExchange, IsActive From Users With (NOLOCK) " +
                    (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));

                //Get Users Permissions
                bulk.Get(@"SELECT MenuItemID, UserID, IsEnabled, ID FROM UsersAllowence With (NOLOCK) " +
                    (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));

                //Get Deleted
                bulk.Get(@"SELECT TableName, DeletedID FROM zDeletedRows WHERE TableName IN ('Users', 'UsersAllowence') " +
                    (lastSyncDate.Year == 1 ? "" : " AND DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));



				string lastErrorMessage = "";
				// Gets[0], Gets[1] and Gets[2] follow the order of the three Get calls: users,
				// permissions, deletions. Deletions are applied first, then users, then
				// permissions, so permission rows for users created in this batch find their user.
				// On failure only the message is kept and lastSyncDate stays unchanged.
				bulk.Results += (s1, e1) =>
                {
					if (!e1.Result.IsSuccessful)
					{
						lastErrorMessage = e1.Result.LastErrorMessage;
						return;
					}
					var permsTable = e1.Result.Gets[1].Table;

                    foreach (DataRow row in e1.Result.Gets[2].Table.Rows)
                    {
                        // Lower-casing lets table names match in any case.
                        switch (row["TableName"].ToString().ToLower())
                        {
                            case "users":
                                Delete(row["DeletedID"].ToInt());
                                break;
                            case "usersallowence":
                                DeleteMenu(row["DeletedID"].ToInt());
                                break;
                        }
                    }


                    //update the users who had an update and add the new users. the rest is maintained from the json file
                    foreach (var uDr in e1.Result.Gets[0].Table.Rows.Cast<DataRow>().OrderBy(row => row.Field<int>("ID")).ToArray())
                    {
                        // Rows are ordered by ID, so new users reach UsersList in ascending id
                        // order. The indexer reads "Id" while the query returns "ID"; this works
                        // because DataRow column lookup by name falls back to a case-insensitive
                        // match.
                        UserClass user = null;
                        // An existing user is changed in place, so its Menus list survives. A new
                        // user gets an empty list below.
                        if (!TryGetUser(uDr["Id"].ToInt(), out user))
                            user = new UserClass();

                        user.Id = uDr["Id"].ToInt();
                        user.Name = uDr["Login"].ToString();
                        user.IsActive = uDr["IsActive"].ToBool();
                        user.IsAdmin = uDr["Admin"].ToBool();
                        user.HashedPassword = uDr["HashedPassword"].ToString();
                        user.CanChangeItem = uDr["CanChangeItem"].ToBool();
                        user.CanEditPurchases = uDr["CanEditPurchases"].ToBool();
                        user.CanSaveSales = uDr["CanSaveSales"].ToBool();
                        user.CanCancelSales = uDr["CanCancelSales"].ToBool();
                        user.CanEditWholeSales = uDr["CanEditWholeSales"].ToBool();
                        user.CanShowItemsCost = uDr["CanShowItemsCost"].ToBool();
                        user.CanSellZeroStockItems = uDr["CanSellZeroStockItems"].ToBool();
                        user.CanSellMultipleExpiries = uDr["CanSellMultipleExpiries"].ToBool();
                        user.CanModifyStockCountTotal = uDr["CanModifyStockCountTotal"].ToBool();
                        user.SalesMonitorTotalsAreVisible = uDr["SalesMonitorTotalsAreVisible"].ToBool();
                        user.CanPrintSalesReceiptAfter24Hours = uDr["CanPrintSalesReceiptAfter24Hours"].ToBool();
                        user.CanGiveDiscountForNonCustomerSales = uDr["CanGiveDiscountForNonCustomerSales"].ToBool();
                        user.CanDispatchZeroStockItemsNonSales = uDr["CanDispatchZeroStockItemsNonSales"].ToBool();
                        user.CanModifyCustomerDiscounts = uDr["CanModifyCustomerDiscounts"].ToBool();
                        user.CanModifyDeliveryCharges = uDr["CanModifyDeliveryCharges"].ToBool();
                        user.CanAcceptSalesReturnsOlderThanAcceptedRange = uDr["CanAcceptSalesReturnsOlderThanAcceptedRange"].ToBool();
                        user.CanAcceptSalesReturnsForNonReturnables = uDr["CanAcceptSalesReturnsForNonReturnables"].ToBool();
                        user.CanExchange = uDr["CanExchange"].ToBool();
                        if (user.Menus == null)
                            user.Menus = new List<UserMenuPermission>();
                        // Every returned row lands in usersUpdated, even when no value differs, so
                        // it is written out on the next Save.
                        if (Exists(user.Id))
                        {
                            Update(user);
                        }
                        else
                        {
                            Add(user);
                        }
                    }

                    foreach (DataRow ur in permsTable.Rows)
                    {
                        UserMenuPermission perm = new UserMenuPermission
                        {
                            MenuItemID = ur["MenuItemID"].ToInt(),
                            IsEnabled = ur["IsEnabled"].ToBool(),
                            RowID = ur["ID"].ToInt()
                        };
                        // Permission rows for unknown user ids are skipped. Removing by RowID
                        // before adding replaces an earlier copy of the same row instead of
                        // duplicating it.
                        if (TryGetUser(ur["UserID"].ToInt(), out var usr))
                        {
                            usr.Menus.RemoveAll(m => m.RowID == perm.RowID);
                            usr.Menus.Add(perm);
                            Update(usr);
                        }
                    }
                    // Taking the next filter date from the server clock keeps it independent of
                    // the local clock.
                    lastSyncDate = e1.Result.ServerTime;
                };
				bulk.Execute();
			}

            return true;
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Set by any Delete and cleared by a successful Save. It forces the next Save to write the
        /// full snapshot.
        /// </summary>
        static bool usersDeleted = false;
        /// <summary>
        /// Serializes reads and writes of the cache files between Load and Save.
        /// </summary>
        static object locker = new object();
        static DateTime lastSyncDate;
        /// <summary>
        /// The main store, keyed by user id. UsersList holds the same objects in a separate order.
        /// </summary>
        static Dictionary<int, UserClass> allUsers = new Dictionary<int, UserClass>();
        /// <summary>
        /// Users added or changed since the last successful Save. A delta save writes only these.
        /// </summary>
        static Dictionary<int, UserClass> usersUpdated = new Dictionary<int, UserClass>();
        public static List<IBrowserable> UsersList = new List<IBrowserable>();


        /// <summary>
        /// Sync fills one permission flag per Users column it maps. The whole object, including
        /// HashedPassword, is serialized into the encrypted cache.
        /// </summary>
        public class UserClass : IBrowserable
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool IsActive { get; set; }
            public string HashedPassword { get; set; }
            public bool IsAdmin { get; set; }
            public bool CanChangeItem { get; set; }
            public bool CanSellZeroStockItems { get; set; }
            public bool CanDispatchZeroStockItemsNonSales { get; set; }
            public bool CanCancelSales { get; set; }
            public bool CanEditPurchases { get; set; }
            public bool CanEditWholeSales { get; set; }
            public bool CanShowItemsCost { get; set; }
            public bool CanSellMultipleExpiries { get; set; }
            public bool CanModifyStockCountTotal { get; set; }
            public bool SalesMonitorTotalsAreVisible { get; set; }
            public bool CanPrintSalesReceiptAfter24Hours { get; set; }
            public bool CanGiveDiscountForNonCustomerSales { get; set; }
            public bool CanSaveSales { get; set; }
            public bool CanModifyCustomerDiscounts { get; set; }
            public bool CanModifyDeliveryCharges { get; set; }
            public bool CanAcceptSalesReturnsOlderThanAcceptedRange { get; set; }
            public bool CanAcceptSalesReturnsForNonReturnables { get; set; }
            public bool CanExchange { get; set; }
            /// <summary>
            /// One entry per permission row, identified by RowID. DeleteMenu and Sync use RowID to
            /// remove or replace entries.
            /// </summary>
            public List<UserMenuPermission> Menus { get; set; }
        }


        #endregion
    }
}
