/*
 * Keeps every item in a static in-memory cache keyed by id. The cache is stored on disk in
 * compressed, encrypted files kept per cloud login, and is refreshed from SQL in steps. Sync asks
 * for rows changed since lastSyncDate, plus any deletions, and applies them through Add, Update
 * and Delete. Those three methods record changes in itemsUpdated and itemsDeleted. Save uses those
 * flags to write either the whole cache to "items", along with lastSyncDate in "items.date", or
 * only the changed items to "items.2". Load reads the base file and then lays "items.2" over it.
 * The locker object guards only the file reads and writes; the dictionaries are shared without a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// All members are static, so the whole program shares a single cache and a single sync
    /// position.
    /// </summary>
    public class Items
    {
        #region Classes
        /// <summary>
        /// Save serializes whole instances of this record to JSON and Load reads them back, so
        /// every public property here is part of the cache file format.
        /// </summary>
        public class ItemClass: IBrowserable
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool IsActive { get; set; }
            public double SalesPrice { get; set; }
            public double ChainSalesPrice { get; set; }
            public int Packs { get; set; }
            public int Units { get; set; }
            public DateTime ExpiryDate { get; set; }
            public string BatchNumber { get; set; }
            public string SerialNumber { get; set; }
            public string GTIN { get; set; }
            public double AverageCost { get; set; }
            public bool VariableSalesPrice { get; set; }
            public int Parts { get; set; }
            public bool Expirable { get; set; }
            public bool BarcodePrint { get; set; }
            public bool IsVatEnabled { get; set; }
            public bool ContainerItem { get; set; }
            public bool ContentItem { get; set; }
            public double? CostPrice { get; set; }
            public double? Discount1 { get; set; }
            public double? Discount2 { get; set; }
            public double ExtraDiscount { get; set; }
            public int CategoryID { get; set; }
            public string CategoryName { get; set; }
            public int? LastVendorID { get; set; }
            public bool ServiceItem { get; set; }
            public bool ShowInStock { get; set; }
            public double TradeDiscount { get; set; }
            public int SupplierID { get; set; }
            public string SupplierName { get; set; }
            public string xMemo { get; set; }
            public bool HasSerialNumber { get; set; }
            public bool HasGuarantyInfo { get; set; }
            public string GuarantyInfo { get; set; }
            public bool Archived { get; set; }
            public int ProfitMethod { get; set; }
            public double ProfitValue { get; set; }
            public double? LastPurchaseCost { get; set; }
            public int DepartmentID { get; set; }
            public string DepartmentName { get; set; }
            public string Description { get; set; }
            public bool IsMedicine { get; set; }
            public bool IsImported { get; set; }
            public bool DisableSalesReturns { get; set; }
            public bool FreezeSelling { get; set; }
            public string ETaxBrickCode { get; set; }
            public string ETaxItemCode { get; set; }
            public string ReceiptAlternativeName { get; set; }
            public double? MaximumAllowedDiscount { get; set; }
            /// <summary>
            /// Each entry comes from one CrossRefrences row; Sync matches entries by RowID when it
            /// replaces or removes them.
            /// </summary>
            public List<BarcodeClass> Barcodes { get; set; }
            /// <summary>
            /// Holds this item's ingredient lines when it is the master of a recipe; RowID matches
            /// the ID column of the Recipes table.
            /// </summary>
            public List<RecipeClass> Recipes { get; set; }
        }

        /// <summary>
        /// RowID is the server row Id; Barcode holds the Ref text of that row.
        /// </summary>
        public class BarcodeClass
        {
            public string Barcode { get; set; }
            public int RowID { get; set; }
        }

        /// <summary>
        /// SalesPrice, CostPrice, IsExpirable and Parts are copied from the ingredient item when
        /// Sync runs. They do not follow later price changes until that recipe row is synced again.
        /// </summary>
        public class RecipeClass
        {
            public int RecipeItemID { get; set; }
            public int Packs { get; set; }
            public int Units { get; set; }
            public double SalesPrice { get; set; }
            public double CostPrice { get; set; }
            public int Parts { get; set; }
            public bool IsExpirable { get; set; }
            public int RowID { get; set; }
        }
        #endregion

        //<summary>
        // This static function is used to find a specific item using its ID or any other unique value
        // </summary>
        // <param name="ItemID">ID to be used as the index of item to be found</param>
        // <param name="matchedItem">returns the found item when method return; Otherwise it is null</param>
        // <returns>true when the item is found, false otherwise </returns>
        public static bool TryGetItem(int ItemID, out ItemClass matchedItem)
        {
            // On a miss the out value stays null, so callers must check the return value before
            // using it.
            matchedItem = null;
            if (ItemCollection.TryGetValue(ItemID, out ItemClass s))
            {
                matchedItem = s;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Case-insensitive prefix search over active items that have a name; for example, "asp"
        /// matches "Aspirin". An empty string matches every such item. On no match the list is
        /// empty, not null.
        /// </summary>
        public static bool TryGetItem(string find, out List<ItemClass> matchedItems)
        {
            matchedItems = new List<ItemClass>();
            matchedItems.AddRange(AllItems.Values.Where(c => c.IsActive && c.Name != null && c.Name.ToLowerInvariant().StartsWith(find.ToLowerInvariant())));

            return matchedItems.Count > 0;
        }

        /// <summary>
        /// Set by Delete. The delta file cannot express removals, so this flag forces the next Save
        /// to write the full cache.
        /// </summary>
        private static bool itemsDeleted = false;
        /// <summary>
        /// Serializes file access between Save and Load only; cache mutations are not locked.
        /// </summary>
        private static object locker = new Object();
        /// <summary>
        /// AllItems hands out this same dictionary instance, so changes callers make to it bypass
        /// itemsUpdated and are not saved by a delta Save.
        /// </summary>
        private static Dictionary<int, ItemClass> ItemCollection = new Dictionary<int, ItemClass>();
        public static Dictionary<int, ItemClass> AllItems { get { return ItemCollection; } }

        /// <summary>
        /// Items changed since the last successful Save; a delta Save writes exactly these to
        /// "items.2".
        /// </summary>
        private static Dictionary<int, ItemClass> itemsUpdated = new Dictionary<int, ItemClass>();
        /// <summary>
        /// Sync drops its date filters only when Year is 1. With this 1900 start value the filters
        /// still apply, comparing against 1900/01/01 00:00:00.
        /// </summary>
        private static DateTime lastSyncDate = new DateTime(1900, 01, 01, 00, 00, 00); 

        public static bool Exists(int ItemId)
        {
            return ItemCollection.ContainsKey(ItemId);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so callers check Exists first, as Sync does.
        /// </summary>
        public static void Add(ItemClass Item)
        {
            ItemCollection.Add(Item.Id, Item);
            itemsUpdated.Add(Item.Id, Item);
        }

        /// <summary>
        /// Replaces the whole object rather than merging fields. An unknown id returns false and
        /// nothing is recorded for saving.
        /// </summary>
        public static bool Update(ItemClass updatedItem)
        {
            if (ItemCollection.ContainsKey(updatedItem.Id))
            {
                ItemCollection[updatedItem.Id] = updatedItem;
                if (itemsUpdated.ContainsKey(updatedItem.Id))
                {
                    itemsUpdated[updatedItem.Id] = updatedItem;
                }
                else itemsUpdated.Add(updatedItem.Id, updatedItem);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets itemsDeleted even when the id was not cached, so the next Save still writes the
        /// full file. The return value tells only whether a removal happened.
        /// </summary>
        public static bool Delete(int ItemId)
        {
            bool result = ItemCollection.Remove(ItemId);
            itemsUpdated.Remove(ItemId);
            itemsDeleted = true;
            return result;
        }

        /// <summary>
        /// With no changes it returns true without touching disk. A full save is forced after any
        /// deletion, or when the changed count is at least the cache size. For example, 10 cached
        /// items all changed by a first Sync gives a full save.
        /// </summary>
        public static bool Save(bool SaveMerged = false)
        {
            if (!itemsDeleted && itemsUpdated.Count == 0) return true;
            if (itemsDeleted || itemsUpdated.Count >= ItemCollection.Count) SaveMerged = true;

            string jsonString = "", path = "";
            try
            {
                jsonString = "";
                path = "";
                // The folder name includes the cloud login, so each user keeps a separate cache.
                string folder = Path.Combine(Engines.GetAppDataFolder(), Engines.GetApplicationName, "Cache-" + IdeaSettings.CloudUser.Login);

                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                //Save Items
                path = Path.Combine(folder, "items");
                if (SaveMerged)
                {
                    // The full cache now contains every change, so "items.2" is removed and Load
                    // will not lay stale entries over it. File.Delete does not throw when the file
                    // is absent.
                    jsonString = JsonConvert.SerializeObject(ItemCollection.Values, Formatting.Indented);
                    File.Delete(path + ".2");
                }
                else
                {
                    // Overwrites "items.2" with the current itemsUpdated. Load puts entries from
                    // "items.2" back into itemsUpdated, so changes loaded from disk are written
                    // again on the next save.
                    jsonString = JsonConvert.SerializeObject(itemsUpdated.Values, Formatting.Indented);
                }

                var bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
                // Load builds the same key string. If the two ever differ, decryption fails and
                // Load's catch deletes the cache files.
                bytes = Engines.CompressEncrypt(bytes, "CACHE_KEY_PREFIX." + IdeaSettings.CloudUser.Login + ".fly");
                lock (locker)
                {
                    if (SaveMerged)
                    {
                        // "items.date" is written only on a full save, so a Sync followed by delta
                        // saves leaves the stored date at the last full save.
                        File.WriteAllText(path + ".date", lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss"));
                        File.WriteAllBytes(path, bytes);
                    }
                    else File.WriteAllBytes(path + ".2", bytes);
                }

                // Reached only after the write succeeds. If an exception occurs, the flags stay
                // set and the next Save retries the same changes.
                itemsUpdated.Clear();
                itemsDeleted = false;
                return true;
            }
            catch (Exception exc)
            {
                // Failure is shown to the user in a message box and reported as false; the cache
                // in memory is left as it was.
                MessageBox.Show("Error saving Items\n" + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Resetting the date makes the next Sync fetch from the start. itemsUpdated and
        /// itemsDeleted are left untouched.
        /// </summary>
        public static void Clear()
        {
            lastSyncDate = new DateTime(1900, 01, 01, 00, 00, 00);
            ItemCollection.Clear();
        }

        /// <summary>
        /// Runs Load on a thread-pool thread; its bool result is discarded.
        /// </summary>
        public static async Task LoadAsync()
        {
            await Task.Run(() => { return Load(); });
        }

        /// <summary>
        /// Returns false when no base file exists, even if "items.2" is present. On success the
        /// cache, the delta markers and lastSyncDate are rebuilt from disk.
        /// </summary>
        public static bool Load()
		{
            string path = "";
            try
            {
                path = "";
                path = Path.Combine(Path.Combine(Engines.GetAppDataFolder(), Engines.GetApplicationName, "Cache-" + IdeaSettings.CloudUser.Login), "items");
                if (!File.Exists(path)) return false;

                string date;
                byte[] compressed;
                lock (locker)
                {
                    // A missing "items.date" next to an existing "items" throws here, which sends
                    // Load to the catch that deletes the cache.
                    date = File.ReadAllText(path + ".date");
                    compressed = File.ReadAllBytes(path);
                }
                compressed = Engines.DecompressDecrypt(compressed, "CACHE_KEY_PREFIX." + IdeaSettings.CloudUser.Login + ".fly");

                string jsonString = System.Text.Encoding.UTF8.GetString(compressed);
                var itms = JsonConvert.DeserializeObject<List<ItemClass>>(jsonString);

                // Empties the cache and resets the date before the base file is loaded; the stored
                // date is put back at the end.
                Clear();
                foreach (var item in itms)
                {
                    ItemCollection.Add(item.Id, item);
                }

                // The delta file holds items changed after the last full save, so its entries take
                // priority over the base file.
                if (File.Exists(path + ".2"))
				{
                    lock (locker)
                    {
                        compressed = File.ReadAllBytes(path + ".2");
                    }
                    compressed = Engines.DecompressDecrypt(compressed, "CACHE_KEY_PREFIX." + IdeaSettings.CloudUser.Login + ".fly");

                    jsonString = System.Text.Encoding.UTF8.GetString(compressed);
                    itms.Clear();
                    itms = JsonConvert.DeserializeObject<List<ItemClass>>(jsonString);
                    foreach (var item in itms)
                    {
                        // Each overlaid item is also put into itemsUpdated, so the next Save
                        // writes it again.
                        if (Exists(item.Id))
                        {
                            ItemCollection[item.Id] = item;
                            itemsUpdated[item.Id] = item;
                        }
                        else
                        {
                            ItemCollection.Add(item.Id, item);
                            itemsUpdated.Add(item.Id, item);
                        }
                    }
				}

				// An empty date keeps the 1900 value set by Clear.
				if (!string.IsNullOrEmpty(date)) lastSyncDate = DateTime.Parse(date);
                return true;
            }
            catch (Exception exc)
            {
                // Any failure deletes all three cache files, so the cache is rebuilt from the
                // server on the next Sync.
                File.Delete(path);
                File.Delete(path + ".date");
                File.Delete(path + ".2");
                new IdeaMessage().BalloonNotify("error".Translate(), "Error loading Items:\n" + exc.Message, 30, IdeaMessage.DialogIcons.error);
                return false;
            }
        }

        /// <summary>
        /// Queues four queries in order: items, barcodes, recipes and deletions. The Results
        /// handler reads them by position in Gets[0] to Gets[3], so their order here must match.
        /// The handler then applies them to the cache. The returned true does not reflect whether
        /// the connection or queries succeeded.
        /// </summary>
        public static bool Sync()
        {
            IdeaBulkSql sql = new IdeaBulkSql(showErrors: true, hidePb: false, identifier: "Items Sync");
            if (sql.OpenConnection(false))
            {
                // Gets[0]: item rows joined to departments, categories, suppliers and ItemsWork.
                // SalesPrice takes BranchSalesPrice when it is not null. A row counts as changed
                // when either Items or ItemsWork was modified after lastSyncDate, written in
                // invariant culture.
                sql.Get("Select Items.Id, Items.Name, Isnull(BranchSalesPrice, SalesPrice) SalesPrice, dbo.GetItemCost(Items.Id) AverageCost, Isnull(VariableSalesPrice, 0) VariableSalesPrice, Parts, Expiry Expirable, Barcode, IsVatEnabled, ContainerItem, ContentItem, ItemsWork.CostPrice, Discount1, Discount2, ExtraDiscount, form_id, Categories.Name CategoryName, LastVendor, ServiceItem, ShowInStock, tax, trade_discount, vendor_id, Suppliers.Name VendorName, xMemo, Isnull(HasSerialNumber, 0) HasSerialNumber, Isnull(HasGuarantyInfo, 0) HasGuarantyInfo, GuarantyInfo, Items.Taxable, Archived, ProfitMethod, Isnull(ProfitMethodValue, 0) ProfitMethodValue, ItemsWork.LastPurchaseCost LastPurchaseCost, MainCategoryID, Departments.Name MainCategoryName, DESCRIPTION, IsMedicine, IsImported, items.IsActive, IsImported, DisableSalesReturns, Salesprice ChainSalesPrice, ETaxBrickCode, ETAXCode, Isnull(FreezedItem, 0) FreezedItem, ReceiptAlternativeName, MaximumAllowedDiscount From ItemsWork With (NOLOCK) Right Join (Departments With (NOLOCK) RIGHT JOIN (Categories With (NOLOCK) Right JOIN (Suppliers With (NOLOCK) Right JOIN Items With (NOLOCK) ON Suppliers.Id=Items.vendor_id) ON Categories.id = Items.form_id) ON Departments.id=Items.MainCategoryID) On ItemsWork.ItemID=Items.ID " + (lastSyncDate.Year == 1 ? "" : " Where Items.DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "' OR ItemsWork.DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                // Gets[1]: barcode rows, each with its own Id and the ItemID it belongs to.
                sql.Get("SELECT Id, ItemID, Ref FROM CrossRefrences With (NOLOCK) " + (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                // Gets[2]: recipe rows linking a master item to an ingredient item with a
                // quantity.
                sql.Get("SELECT ID, MasterItemID, IngredientItemID, Packs, Units FROM Recipes With (NOLOCK) " + (lastSyncDate.Year == 1 ? "" : " Where DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                // Gets[3]: deletions logged for the three tables above, filtered by the same date.
                sql.Get("SELECT TableName, DeletedID FROM zDeletedRows WHERE TableName IN ('Items', 'CrossRefrences', 'Recipes') " + (lastSyncDate.Year == 1 ? "" : " AND DateModified>'" + lastSyncDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'"));
                string lastErrorMessage = "";
                // Steps run in this order: deletions, items, barcodes, recipes. Recipes come last
                // so that ingredient and master lookups find items added in this same batch.
                sql.Results += (s1, e1) =>
                {
                    // On failure nothing is applied and lastSyncDate is unchanged, so the next
                    // Sync asks for the same window again.
                    if (!e1.Result.IsSuccessful)
                    {
                        lastErrorMessage = e1.Result.LastErrorMessage;
                        return;
                    }

                    var barcodes = e1.Result.Gets[1].Table;
                    var recipes = e1.Result.Gets[2].Table;

                    foreach (DataRow row in e1.Result.Gets[3].Table.Rows)
                    {
                        switch (row["TableName"].ToString().ToLower())
                        {
                            case "items":
                                Delete(row["DeletedID"].ToInt());
                                break;
                            // Barcode RowIDs are not indexed, so every item is scanned. Looping
                            // over a ToList snapshot lets Update write into the dictionary during
                            // the loop.
                            case "crossrefrences":
                                foreach (var itm in ItemCollection.Values.ToList())
                                    if (itm.Barcodes != null && itm.Barcodes.RemoveAll(b => b.RowID == row["DeletedID"].ToInt()) > 0) Update(itm);
                                break;
                            // Recipe deletions work the same way, matching the RowID inside each
                            // item's Recipes list.
                            case "recipes":
                                foreach (var itm in ItemCollection.Values.ToList())
                                    if (itm.Recipes != null && itm.Recipes.RemoveAll(r => r.RowID == row["DeletedID"].ToInt()) > 0) Update(itm);
                                break;
                        }
                    }

                    foreach (DataRow row in e1.Result.Gets[0].Table.Rows)
                    {
                        // Packs is fixed at 1 and Units at 0. Nullable fields stay null when the
                        // column's text is empty. Barcodes and Recipes are copied from the cached
                        // item so that children not re-sent in this batch survive. The out
                        // variable oldItem is assigned in the Barcodes initializer, so Barcodes
                        // must stay before Recipes.
                        var newItem = new ItemClass()
                        {
                            Id = row["Id"].ToInt(),
                            Name = row["Name"].ToString(),
                            IsActive = row["IsActive"].ToBool(),
                            SalesPrice = row["SalesPrice"].ToDouble(),
                            ChainSalesPrice = row["ChainSalesPrice"].ToDouble(),
                            Packs = 1,
                            Units = 0,
                            AverageCost = string.IsNullOrEmpty(row["AverageCost"].ToString()) ? 0 : row["AverageCost"].ToDouble(),
                            VariableSalesPrice = row["VariableSalesPrice"].ToBool(),
                            Parts = row["Parts"].ToInt(),
                            Expirable = row["Expirable"].ToBool(),
                            BarcodePrint = row["Barcode"].ToBool(),
                            IsVatEnabled = string.IsNullOrEmpty(row["IsVatEnabled"].ToString()) ? false : row["IsVatEnabled"].ToBool(),
                            ContainerItem = row["ContainerItem"].ToBool(),
                            ContentItem = row["ContentItem"].ToBool(),
                            CostPrice = string.IsNullOrEmpty(row["CostPrice"].ToString()) ? (double?)null : row["CostPrice"].ToDouble(),
                            Discount1 = string.IsNullOrEmpty(row["Discount1"].ToString()) ? (double?)null : row["Discount1"].ToDouble(),
                            Discount2 = string.IsNullOrEmpty(row["Discount2"].ToString()) ? (double?)null : row["Discount2"].ToDouble(),
                            ExtraDiscount = row["ExtraDiscount"].ToDouble(),
                            CategoryID = row["form_id"].ToInt(),
                            CategoryName = row["CategoryName"].ToString(),
                            LastVendorID = string.IsNullOrEmpty(row["LastVendor"].ToString()) ? (int?)null : row["LastVendor"].ToInt(),
                            ServiceItem = row["ServiceItem"].ToBool(),
                            ShowInStock = row["ShowInStock"].ToBool(),
                            TradeDiscount = row["trade_discount"].ToDouble(),
                            SupplierID = row["vendor_id"].ToInt(),
                            SupplierName = row["VendorName"].ToString(),
                            xMemo = row["xMemo"].ToString(),
                            HasSerialNumber = row["HasSerialNumber"].ToBool(),
                            HasGuarantyInfo = row["HasGuarantyInfo"].ToBool(),
                            GuarantyInfo = row["GuarantyInfo"].ToString(),
                            Archived = string.IsNullOrEmpty(row["Archived"].ToString()) ? false : row["Archived"].ToBool(),
                            ProfitMethod = row["ProfitMethod"].ToInt(),
                            ProfitValue = string.IsNullOrEmpty(row["ProfitMethodValue"].ToString()) ? 0 : row["ProfitMethodValue"].ToDouble(),
                            LastPurchaseCost = string.IsNullOrEmpty(row["LastPurchaseCost"].ToString()) ? (double?)null : row["LastPurchaseCost"].ToDouble(),
                            DepartmentID = row["MainCategoryID"].ToInt(),
                            DepartmentName = row["MainCategoryName"].ToString(),
                            Description = row["DESCRIPTION"].ToString(),
                            IsMedicine = string.IsNullOrEmpty(row["IsMedicine"].ToString()) ? false : row["IsMedicine"].ToBool(),
                            DisableSalesReturns = string.IsNullOrEmpty(row["DisableSalesReturns"].ToString()) ? false : row["DisableSalesReturns"].ToBool(),
                            IsImported = string.IsNullOrEmpty(row["IsImported"].ToString()) ? false : row["IsImported"].ToBool(),
                            ETaxBrickCode = row["ETaxBrickCode"].ToString(),
                            ETaxItemCode = row["ETAXCode"].ToString(),
                            FreezeSelling = row["FreezedItem"].ToBool(),
                            ReceiptAlternativeName = row["ReceiptAlternativeName"].ToString(),
                            MaximumAllowedDiscount = string.IsNullOrEmpty(row["MaximumAllowedDiscount"].ToString()) ? (double?)null : row["MaximumAllowedDiscount"].ToDouble(),
                            Barcodes = TryGetItem(row["Id"].ToInt(), out ItemClass oldItem) && oldItem.Barcodes != null ? new List<BarcodeClass>(oldItem.Barcodes) : new List<BarcodeClass>(),
                            Recipes = oldItem != null && oldItem.Recipes != null ? new List<RecipeClass>(oldItem.Recipes) : new List<RecipeClass>()
                        };

                        // DataTable.Select adds this batch's barcode rows for the item. The loop
                        // at 395 then removes and re-adds them by RowID, so each one ends up in
                        // the list only once.
                        var brcds = barcodes.Select(string.Format("ItemID = {0}", newItem.Id));
                        foreach (DataRow brcd in brcds)
                        {
                            var barcodeRow = new BarcodeClass()
                            {
                                Barcode = brcd["Ref"].ToString(),
                                RowID = brcd["Id"].ToInt()
                            };
                            newItem.Barcodes.Add(barcodeRow);
                        }

                        // Both branches mark the item as changed for the next Save.
                        if (Exists(newItem.Id)) Update(newItem);
                        else Add(newItem);
                    }

                    // Also covers barcode rows whose item was not in Gets[0]. Removing by RowID
                    // before adding makes an edited barcode replace its old value. For example,
                    // editing row 12 of item 5 leaves one entry with the new Ref.
                    foreach (DataRow brcd in barcodes.Rows)
                    {
                        if (TryGetItem(brcd["ItemID"].ToInt(), out ItemClass barcodeItem))
                        {
                            if (barcodeItem.Barcodes == null) barcodeItem.Barcodes = new List<BarcodeClass>();
                            barcodeItem.Barcodes.RemoveAll(b => b.RowID == brcd["Id"].ToInt());
                            barcodeItem.Barcodes.Add(new BarcodeClass() { Barcode = brcd["Ref"].ToString(), RowID = brcd["Id"].ToInt() });
                            Update(barcodeItem);
                        }
                    }

                    // Uses the server's clock, so the next Sync's DateModified comparisons use the
                    // same time source. The new date reaches disk only on a full Save.
                    lastSyncDate = e1.Result.ServerTime;

                    // Rows are skipped when the ingredient or the master item is not cached. The
                    // ingredient's price, cost, expiry flag and Parts are copied into the recipe
                    // line as it is now.
                    foreach (DataRow row in recipes.Rows)
                    {
                        if (TryGetItem(row["IngredientItemID"].ToInt(), out ItemClass item))
                        {
                            var recipeRow = new RecipeClass()
                            {
                                RecipeItemID = row["IngredientItemID"].ToInt(),
                                Packs = row["Packs"].ToInt(),
                                Units = row["Units"].ToInt(),
                                RowID = row["Id"].ToInt(),
                                SalesPrice = item.SalesPrice,
                                CostPrice = item.AverageCost,
                                IsExpirable = item.Expirable,
                                Parts = item.Parts
                            };
                            if (TryGetItem(row["MasterItemID"].ToInt(), out ItemClass masterItem))
                            {
                                // Removing by RowID first makes a changed recipe row replace its
                                // earlier copy instead of adding a second entry.
                                masterItem.Recipes.RemoveAll(r => r.RowID == recipeRow.RowID);
                                masterItem.Recipes.Add(recipeRow);
                                Update(masterItem);
                            }
                        }
                    }
                };
                // Runs the queued queries; the Results handler above is attached before this call
                // so that it receives their outcome.
                sql.Execute();
            }
            return true;
        }
    }
}
