/*
 * Builds a reorder (shortage) report. The user picks a vendor scope, an optional category and a
 * branch, and clicks ShowReport, which queues SQL on the shared _Bulk session for one database or
 * for every branch database. The result handler turns the rows into item records and decides which
 * items need ordering from stock, minimum, maximum, sales-based daily consumption and the age of
 * earlier orders. It then opens a ReorderResult window through the UI dispatcher, replacing any
 * window with the same title. In multi-branch mode, results are grouped per branch in ChainItems,
 * and items whose earlier order looks stale are first checked for similar items before being
 * reported.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace Fly
{
    public partial class Deficiencies : IdeaMdiChild
    {
        #region Construction
        /// <summary>
        /// One bulk-SQL session shared by the constructor, ShowReport_Click and the per-branch
        /// duplicate checks; every query and result subscription in this class goes through it.
        /// </summary>
        private IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, false, "");

        /// <summary>
        /// Loads branch display names paired with their database names into Branches, then builds
        /// the branch combo from them.
        /// </summary>
        public Deficiencies()
        {
            InitializeComponent();
            // Branches is filled only when the connection opens; otherwise the combo ends up
            // holding just the "All" entry.
            if (_Bulk.OpenConnection(true))
            {
                _Bulk.Get("select BranchName, DatabaseName from Branches", "", null);
                // Column 0 of each row is the branch name and column 1 is the database name; the
                // name becomes the dictionary key, so branch names must be unique or Add throws.
                _Bulk.Results += (s1, e1) =>
                {
                    foreach (System.Data.DataRow row in e1.Result.Gets[0].Table.Rows)
                    {
                        Branches.Add(row[0].ToString(), row[1].ToString());
                    }
                };
                _Bulk.Execute();
            }
            // The combo shows the branch name (Key) while SelectedValue yields the database name
            // (Value), which ShowReport later splices into queries as a "<db>.dbo." prefix.
            this.BranchesCompo.DisplayMemberPath = "Key";
            this.BranchesCompo.SelectedValuePath = "Value";
            ObservableCollection<KeyValuePair<string, string>> branches = new ObservableCollection<KeyValuePair<string, string>>();
            // The "All" entry sits at index 0; ShowReport and HandleMultiBranch treat
            // SelectedIndex 0 as "query every branch" rather than looking this value up in
            // Branches.
            branches.Add(new KeyValuePair<string, string>("All", "All"));
            foreach (var item in Branches)
            {
                branches.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }
            this.BranchesCompo.ItemsSource = branches;
            // Starts with all branches selected.
            this.BranchesCompo.SelectedIndex = 0;
        }
        #endregion

        #region Members
        /// <summary>
        /// Filled by the vendor selector in SpiecifieVendorOption_Checked and used as the vendor_id
        /// filter.
        /// </summary>
        int VendorID;
        int VendorBagID;
        /// <summary>
        /// Snapshot of the OnlyDefault checkbox taken in ShowReport_Click, so the result handlers
        /// use the value from the moment the report was requested.
        /// </summary>
        bool _OnlyDefault;
        /// <summary>
        /// SelectedIndex and SelectedValue copy the branch combo when the report starts; the result
        /// handlers use them to decide how many branch result sets to read and in what order.
        /// </summary>
        int SelectedIndex = 0;
        string SelectedValue;

        /// <summary>
        /// Keyed by item id; holds every row of the last single-database report after the handler
        /// rebuilds it.
        /// </summary>
        public Dictionary<uint, item> ReOrder = new Dictionary<uint, item>();
        /// <summary>
        /// Subset of ReOrder whose earlier order has waited long enough to need attention; these
        /// are reported ahead of the normal shortage rules.
        /// </summary>
        public Dictionary<uint, item> OldOrderedItems = new Dictionary<uint, item>();
        /// <summary>
        /// Final list of items chosen for the report, old-order items first.
        /// </summary>
        public List<item> Found = new List<item>();
        public List<string> RecentVendors = new List<string>();

        /// <summary>
        /// These thresholds are copied from Settings when the form is created, so changes to
        /// Settings made afterwards do not reach an open form.
        /// </summary>
        public double DaysToConsiderReOrderingItemAgain = Settings.DaysToConsiderReOrderingItemAgain;
        public double HoursToAllowForTheItemToArrive = Settings.HoursToAllowForTheItemToArrive;
        public double SalesAnalysisDays = Settings.mSalesAnalysisDays;
        public double StockFactorDays = Settings.mStockFactorDays;
        public double ShelfFactorDays = Settings.mShelfFactorDays;
        /// <summary>
        /// When true, the old-order age checks are skipped and every item goes through the normal
        /// shortage rules.
        /// </summary>
        private bool DisableReorderChecking = Settings.DisableReorderChecking;
        #endregion

        /// <summary>
        /// One report line per item per database, built from one row of the reorder query; most
        /// fields map to a query column by index, and the rest are computed by the result handlers.
        /// </summary>
        public class item
        {
            public int lngID;
            public string strName;
            public double dblSalesPrice;
            public string strVendor;
            /// <summary>
            /// Stock in packs: packs plus loose units divided by parts, e.g. 4 packs and 6 units
            /// with 12 parts gives 4.5; replaced by the default-store quantity for old orders and
            /// in OnlyDefault mode.
            /// </summary>
            public double dblInHand;
            /// <summary>
            /// Average packs sold per day over SalesAnalysisDays; stays 0 for items with no sales
            /// rows in that window.
            /// </summary>
            public double dblDayConsum;
            /// <summary>
            /// Target stock in packs: OrderSize when nonzero, otherwise the ceiling of daily
            /// consumption times StockFactorDays, never below 1.
            /// </summary>
            public int lngToOrder;
            /// <summary>
            /// Units per pack; used as the divisor when converting loose units into packs.
            /// </summary>
            public int intParts;
            public string strStatus;
            public string strLastVendor;
            public int Minimum;
            /// <summary>
            /// A stored maximum of 0 is read as 999999999, so it never blocks an item from being
            /// reported.
            /// </summary>
            public int Maximum;
            public int OrderSize;
            /// <summary>
            /// Packs held in Settings.DefaultStore only, from the conditional sum in the query.
            /// </summary>
            public double QntInDefaultStore;
            /// <summary>
            /// Falls back to five years before now when the column is empty.
            /// </summary>
            public DateTime ReorderDateRank;
            /// <summary>
            /// Set when an earlier order is old enough, or has seen vendor invoices since it was
            /// placed; such items bypass the shortage rules and are always listed.
            /// </summary>
            public bool IsOldOrderRequireAttention;
            public int CategoryID;
            public double LastPurchaseCost;
            public int SalesAnalysis;
            /// <summary>
            /// branche and brancheDB are set only in HandleMultiBranch, to the branch name and
            /// database name the row came from.
            /// </summary>
            public string branche;
            public string brancheDB;
        }

        #region Implementing Events
        /// <summary>
        /// Asks for a vendor when the "specific vendor" option is chosen; VendorID receives the
        /// chosen ID column.
        /// </summary>
        private void SpiecifieVendorOption_Checked(object sender, RoutedEventArgs e)
        {
            // Only suppliers whose ISActive is true are offered; a null ISActive counts as
            // inactive.
            DataTable temp = ItemsLoader.suppliers.AsEnumerable().Where(r => r.Field<Nullable<bool>>("ISActive") == true).CopyToDataTable();
            IdeaMessage msg = new IdeaMessage();
            string vendorShortName;
            // The selector shows ShortName, Name and ID columns and returns the chosen ID into
            // VendorID and the short name for display.
            if (msg.Selector(temp, "Select Vendor", new List<string>() { "ShortName", "Name", "ID" }, new List<TextAlignment>() { TextAlignment.Left, TextAlignment.Left, TextAlignment.Center }, 2, 1, out VendorID, out vendorShortName, "ShortName"))
            {
                this.VendorName.Text = vendorShortName;
            }
            else
            {
                // Cancelling the selector switches back to the all-vendors option, so the report
                // is never built with an unchosen VendorID.
                this.AllVendorOption.IsChecked = true;
            }
        }

        private void CompanyBagOption_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Builds one reorder query and one sales query for the chosen scope, queues them (per
        /// branch when MultiQuery is set) plus a remarks query, and runs them behind a wait dialog;
        /// Bulk_Results handles the answer.
        /// </summary>
        private void ShowReport_Click(object sender, RoutedEventArgs e)
        {
            SelectedIndex = BranchesCompo.SelectedIndex;
            SelectedValue = BranchesCompo.SelectedValue.ToString();
            // When the category box is checked, its Tag holds the category id set by
            // chkCategory_Checked, which is appended as a form_id filter; otherwise no filter is
            // added.
            string FormRestrictionStr = chkCategory.IsChecked == true ? @" And form_id = " + chkCategory.Tag?.ToString() + @" " : @"";
            string sql = ""; string WhichVisib = "";
            string sql2 = "";
            if (AllVendorOption.IsChecked == true)
            {
                // For all vendors, only rows with ReOrderVisible = 1 are shown; a date-range
                // choice above index 0 also requires ReOrderDateRank within that many days before
                // the local time, e.g. index 4 maps through Dates to 5 days.
                WhichVisib = "ItemsWork.ReOrderVisible = 1 " + (DateRankCompo.SelectedIndex > 0 ? "and ItemsWork.ReOrderDateRank > dateadd(day, -1 * " + this.Dates[DateRankCompo.SelectedIndex].ToString() + ", '<LocalTime>')" : "");
                // Selects 19 columns whose positions the handlers read by index: 0 id, 1 name, 2
                // price, 3 vendor label, 4 parts, 5 packs, 6 units, 7 status, 8 last vendor, 9 to
                // 11 minimum, maximum and order size, 12 default-store packs, 13 date rank, 14
                // last order time, 15 LastPOFrom, 16 form id, 17 last cost, 18 invoices since the
                // last order. {0} is the database-prefix placeholder, and stores marked Hidden are
                // excluded.
                sql = @"select items.id, items.name, items.SalesPrice, Case When Len(LastSupplier.shortname)=0 or LastSupplier.shortname Is Null then Convert(Varchar(6), LastSupplier.id) Else LastSupplier.shortname End, parts, sum(isnull(packs, 0)), sum(isnull(units, 0)), isnull(ItemsWork.ReOrderStatus, ''), isnull(ItemsWork.LastVendor, '-'), ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, Sum(Case When StoreID = " + Settings.DefaultStore.ToString() + @" Then Packs Else 0 End), ItemsWork.ReOrderDateRank, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost 
                        ,(Select Count(*) From PurchaseInvoices Where ztime > ItemsWork.LastOrderTime and Vendor_ID = items.vendor_id ) From suppliers LastSupplier Right Join ([work] right join (items INNER JOIN {0}itemswork ON items.ID = itemswork.itemid) on [work].item_id=items.id) On LastSupplier.ID=ItemsWork.LastVendor
                        Where " + WhichVisib + FormRestrictionStr + " And (StoreID Not In (select id from Stores where Hidden = 1) OR STOREID IS NULL)" +
                     @"Group by items.id, items.name, items.SalesPrice, LastSupplier.shortname, LastSupplier.id, parts, ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank, ItemsWork.LastVendor, ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost, vendor_id order by ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank desc, LastSupplier.shortname, items.name";
            }
            else if (SpiecifieVendorOption.IsChecked == true)
            {
                // WhichVisib is reused as the filter of the sales query, so both queries cover the
                // same items.
                WhichVisib = "vendor_id = " + VendorID.ToString();
                sql = @"select items.id, items.name, items.SalesPrice, Case When Len(LastSupplier.shortname)=0 or LastSupplier.shortname Is Null then Convert(Varchar(6), LastSupplier.id) Else LastSupplier.shortname End, parts, sum(isnull(packs, 0)), sum(isnull(units, 0)), isnull(ItemsWork.ReOrderStatus, ''), isnull(ItemsWork.LastVendor, '-'), ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, Sum(Case When StoreID = " + Settings.DefaultStore.ToString() + @" Then Packs Else 0 End), ItemsWork.ReOrderDateRank, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost 
                        ,(Select Count(*) From PurchaseInvoices Where ztime > ItemsWork.LastOrderTime and Vendor_ID = items.vendor_id ) From suppliers LastSupplier Right Join ([work] right join (suppliers With (NOLOCK) inner join items With (NOLOCK) on items.vendor_id=suppliers.id INNER JOIN {0}itemswork ON items.ID = itemswork.itemid) on [work].item_id=items.id) On LastSupplier.ID=ItemsWork.LastVendor
                        Where vendor_id =" + VendorID.ToString() + FormRestrictionStr + " And (StoreID Not In (select id from Stores where Hidden = 1) OR STOREID IS NULL)" +
                       @"Group by items.id, items.name, items.SalesPrice, LastSupplier.shortname, LastSupplier.id, parts, ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank, ItemsWork.LastVendor, ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost, vendor_id order by ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank desc, LastSupplier.shortname, items.name";
            }
            else if (CompanyBagOption.IsChecked == true)
            {
                // Filters on ItemsWork.VendorIDBag using VendorBagID.
                WhichVisib = "ItemsWork.VendorIDBag = " + VendorBagID.ToString();
                sql = @"select items.id, items.name, items.SalesPrice, Case When Len(LastSupplier.shortname)=0 or LastSupplier.shortname Is Null then Convert(Varchar(6), LastSupplier.id) Else LastSupplier.shortname End, parts, sum(isnull(packs, 0)), sum(isnull(units, 0)), isnull(ItemsWork.ReOrderStatus, ''), isnull(ItemsWork.LastVendor, '-'), ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, Sum(Case When StoreID = " + Settings.DefaultStore.ToString() + @" Then Packs Else 0 End), ItemsWork.ReOrderDateRank, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost 
                        ,(Select Count(*) From PurchaseInvoices Where ztime > ItemsWork.LastOrderTime and Vendor_ID = items.vendor_id ) From suppliers LastSupplier Right Join ([work] right join (suppliers With (NOLOCK) inner join items With (NOLOCK) on items.vendor_id=suppliers.id INNER JOIN {0}itemswork ON items.ID = itemswork.itemid) on [work].item_id=items.id) On LastSupplier.ID=ItemsWork.LastVendor
                        Where ItemsWork.VendorIDBag=" + VendorBagID.ToString() + FormRestrictionStr + " And (StoreID Not In (select id from Stores where Hidden = 1) OR STOREID IS NULL)" +
                       @"Group by items.id, items.name, items.SalesPrice, LastSupplier.shortname, LastSupplier.id, parts, ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank, ItemsWork.LastVendor, ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost, vendor_id order by ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank desc, LastSupplier.shortname, items.name";
            }
            else if (GenraelOption.IsChecked == true)
            {
                // The general option lists only items flagged ReorderDifficult.
                WhichVisib = "ItemsWork.ReorderDifficult=1";
                sql = @"select items.id, items.name, items.SalesPrice, Case When Len(LastSupplier.shortname)=0 or LastSupplier.shortname Is Null then Convert(Varchar(6), LastSupplier.id) Else LastSupplier.shortname End, parts, sum(isnull(packs, 0)), sum(isnull(units, 0)), isnull(ItemsWork.ReOrderStatus, ''), isnull(ItemsWork.LastVendor, '-'), ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, Sum(Case When StoreID = " + Settings.DefaultStore.ToString() + @" Then Packs Else 0 End), ItemsWork.ReOrderDateRank, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost 
                        ,(Select Count(*) From PurchaseInvoices Where ztime > ItemsWork.LastOrderTime and Vendor_ID = items.vendor_id ) From suppliers LastSupplier Right Join ([work] right join (suppliers With (NOLOCK) inner join items With (NOLOCK) on items.vendor_id=suppliers.id INNER JOIN {0}itemswork ON items.ID = itemswork.itemid) on [work].item_id=items.id) On LastSupplier.ID=ItemsWork.LastVendor
                        Where ItemsWork.ReorderDifficult=1" + FormRestrictionStr + " And (StoreID Not In (select id from Stores where Hidden = 1) OR STOREID IS NULL)" +
                       @"Group by items.id, items.name, items.SalesPrice, LastSupplier.shortname, LastSupplier.id, parts, ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank, ItemsWork.LastVendor, ItemsWork.Minimum, ItemsWork.Maximum, ItemsWork.OrderSize, ItemsWork.LastOrderTime, ItemsWork.LastPOFrom, Form_id, itemswork.LastPurchaseCost, vendor_id order by ItemsWork.ReOrderStatus, ItemsWork.ReOrderDateRank desc, LastSupplier.shortname, items.name";
            }
            // Sums packs and units sold per item from POS tickets within the last
            // SalesAnalysisDays days, using the same WhichVisib filter as the reorder query.
            sql2 = @"select ItemsWork.ItemID, isnull(sum(packs), 0), isnull(sum(units), 0) from Items Inner With (NOLOCK) Join (ItemsWork left join (posItems left join posTickets on posItems.ticketID = posTickets.id) on ItemsWork.ItemID = positems.itemID)
                    On Items.ID=ItemsWork.ItemID Where " + WhichVisib + @" and postickets.ztime between dateadd(day, -1 * " + SalesAnalysisDays.ToString() + @", '<LocalTime>') and '<LocalTime>' group by ItemsWork.ItemID";

            // The nullable IsChecked is cast directly, so the checkbox must hold true or false
            // here.
            _OnlyDefault = (bool)OnlyDefault.IsChecked;
            if (_Bulk.OpenConnection())
            {
                msg.PleasewaitShow(w =>
                {
                    // Single-database mode removes the prefix placeholder and queues exactly two
                    // result sets, reorder then sales, matching the indexes Bulk_Results reads.
                    if (!MultiQuery)
                    {
                        sql = sql.Replace("{0}", "");
                        _Bulk.Get(sql, "", null, "", false, "", "", "");
                        _Bulk.Get(sql2, "", null, "", false, "", "", "");
                    }
                    else
                    {
                        // For all branches, every branch's reorder query is queued first and then
                        // every branch's sales query, so result i is branch i's reorder data and
                        // result i + Branches.Count is its sales data.
                        if (SelectedIndex == 0)
                        {
                            foreach (var item in Branches)
                            {
                                // Besides {0}, the Stores, [work] and PurchaseInvoices table names
                                // are rewritten to point at the branch database.
                                _Bulk.Get(sql.Replace("{0}", item.Value + ".dbo.").Replace("Stores", item.Value + ".dbo.Stores").Replace("[work]",
                                    item.Value + ".dbo.[Work]").Replace("PurchaseInvoices", item.Value + ".dbo.PurchaseInvoices"), "", null, "", false, "", "", "");
                            }
                            foreach (var item in Branches)
                            {
                                // The sales query is rebuilt with {0} applied to the ItemsWork and
                                // POS tables; the Items table keeps no prefix.
                                _Bulk.Get(string.Format(@"select ItemsWork.ItemID, isnull(sum(packs), 0), isnull(sum(units), 0) from ITEMS With (NOLOCK) 
                            INNER JOIN ({0}ItemsWork left join ({0}posItems left join {0}posTickets on {0}posItems.ticketID = {0}posTickets.id) on ItemsWork.ItemID={0}posItems.itemID)
                            ON ITEMS.ID=ItemsWork.ItemID where " + WhichVisib + @" and {0}posTickets.ztime between dateadd(day, -1 * " + SalesAnalysisDays.ToString() + @", '<LocalTime>') and '<LocalTime>' group by ItemsWork.ItemID", item.Value + ".dbo."), "", null, "", false, "", "", "");
                            }
                        }
                        else
                        {
                            // For a single chosen branch, SelectedValue is the database name, and
                            // exactly one reorder and one sales result set are queued.
                            string branche = SelectedValue;
                            _Bulk.Get(sql.Replace("{0}", branche + ".dbo.").Replace("Stores", branche + ".dbo.Stores")
                                .Replace("[work]", branche + ".dbo.[Work]").Replace("PurchaseInvoices", branche + ".dbo.PurchaseInvoices"), "", null, "", false, "", "", "");
                            _Bulk.Get(string.Format(@"select ItemsWork.ItemID, isnull(sum(packs), 0), isnull(sum(units), 0) from ITEMS With (NOLOCK) 
                            INNER JOIN ({0}ItemsWork left join ({0}posItems left join {0}posTickets on {0}posItems.ticketID = {0}posTickets.id) on ItemsWork.ItemID={0}posItems.itemID)
                            ON ITEMS.ID=ItemsWork.ItemID WHERE " + WhichVisib + @" and {0}posTickets.ztime between dateadd(day, -1 * " + SalesAnalysisDays.ToString() + @", '<LocalTime>') and '<LocalTime>' group by ItemsWork.ItemID", branche + ".dbo."), "", null, "", false, "", "", "");
                        }
                    }
                    // Always queued last; both handlers read the remarks from the final result
                    // set.
                    _Bulk.Get("Select ID, Remark From ReorderRemarks");
                    // Bulk_Results is attached before Execute so it receives this batch's results.
                    _Bulk.Results += Bulk_Results;
                    _Bulk.Execute();
                }, w => { }, null, "جاري تجهيز تقرير النواقص", true, false, 100);
            }
            else
            {
                msg.MessageBox("Faild To Connect To Server", 10);
            }
        }
        /// <summary>
        /// Selects between the single-database path and the per-branch path in both
        /// ShowReport_Click and Bulk_Results.
        /// </summary>
        bool MultiQuery = true;
        /// <summary>
        /// Branch name mapped to database name; dictionary order is the order the per-branch
        /// queries are queued and their results are read back.
        /// </summary>
        Dictionary<string, string> Branches = new Dictionary<string, string>();

        /// <summary>
        /// Builds the single-database report: it turns reorder rows into items, adds daily
        /// consumption from sales, computes target quantities, picks the items to report and shows
        /// them in a ReorderResult window.
        /// </summary>
        void Bulk_Results(object sender, ResultsEventArgs e)
        {
            //0:reorder data 1:sales analysis data
            if (MultiQuery)
            {
                // The multi-branch path handles the same result batch with a different layout of
                // result sets.
                HandleMultiBranch(sender, e);
                return;
            }
            // The public collections are replaced rather than cleared, so each run starts from
            // empty.
            ReOrder = new Dictionary<uint, item>();
            OldOrderedItems = new Dictionary<uint, item>();
            Found = new List<item>();
            RecentVendors = new List<string>();
            DataTable ReOrderData = e.Result.Gets[0].Table;
            for (int i = 0; i < ReOrderData.Rows.Count; i++)
            {
                // Column positions follow the select list in ShowReport_Click; changing that list
                // requires changing these indexes.
                var readOrder = new item
                {
                    lngID = ReOrderData.Rows[i][0].ToInt(),
                    strName = ReOrderData.Rows[i][1].ToString(),
                    dblSalesPrice = ReOrderData.Rows[i][2].ToDouble(),
                    strVendor = ReOrderData.Rows[i][3].ToString(),
                    dblInHand = ReOrderData.Rows[i][5].ToDouble() + (ReOrderData.Rows[i][6].ToDouble() / ReOrderData.Rows[i][4].ToDouble()),
                    dblDayConsum = 0,
                    lngToOrder = 0,
                    intParts = ReOrderData.Rows[i][4].ToInt(),
                    strStatus = ReOrderData.Rows[i][7].ToString(),
                    strLastVendor = ReOrderData.Rows[i][8].ToString(),
                    Minimum = ReOrderData.Rows[i][9].ToInt(),
                    Maximum = ReOrderData.Rows[i][10].ToInt() == 0 ? 999999999 : ReOrderData.Rows[i][10].ToInt(),
                    OrderSize = ReOrderData.Rows[i][11].ToInt(),
                    QntInDefaultStore = ReOrderData.Rows[i][12].ToDouble(),
                    ReorderDateRank = !string.IsNullOrEmpty(ReOrderData.Rows[i][13].ToString()) ? DateTime.Parse(ReOrderData.Rows[i][13].ToString()) : DateTime.Now.AddYears(-5),
                    IsOldOrderRequireAttention = false,
                    CategoryID = ReOrderData.Rows[i][16].ToInt(),
                    LastPurchaseCost = ReOrderData.Rows[i][17].ToDouble()
                };
                // The id is the key, so a duplicate item id in the result set makes Add throw.
                ReOrder.Add(uint.Parse(ReOrderData.Rows[i][0].ToString()), readOrder);
                // Only items that already carry a reorder status and a last order time are checked
                // for a stale earlier order.
                if (!DisableReorderChecking && (readOrder.strStatus.Length > 0 && !string.IsNullOrEmpty(ReOrderData.Rows[i][14].ToString())))
                {
                    TimeSpan diff = DateTime.Now - DateTime.Parse(ReOrderData.Rows[i][14].ToString());
                    // An order at least DaysToConsiderReOrderingItemAgain days old always needs
                    // attention, whatever has arrived since.
                    if (diff.TotalDays >= DaysToConsiderReOrderingItemAgain)
                    {
                        readOrder.IsOldOrderRequireAttention = true;
                        OldOrderedItems.Add((uint)readOrder.lngID, readOrder);
                    }
                    else
                    {
                        // A younger order needs attention only after
                        // HoursToAllowForTheItemToArrive have passed and column 18 shows at least
                        // one purchase invoice from the item's vendor since the order time.
                        diff = DateTime.Now - DateTime.Parse(ReOrderData.Rows[i][14].ToString());
                        if (diff.TotalHours >= HoursToAllowForTheItemToArrive)
                        {

                            if (ReOrderData.Rows[i][18].ToInt() > 0)
                            {
                                readOrder.IsOldOrderRequireAttention = true;
                                OldOrderedItems.Add((uint)readOrder.lngID, readOrder);
                            }
                        }
                    }
                }
            }

            // Sales rows for ids not present in ReOrder are ignored.
            DataTable SalesAnalysisData = e.Result.Gets[1].Table;
            foreach (DataRow row in SalesAnalysisData.Rows)
            {
                uint id = uint.Parse(row[0].ToString());
                if (ReOrder.ContainsKey(id))
                {
                    // Daily consumption in packs, e.g. 30 packs and 60 units with 12 parts over 30
                    // days gives (30 + 5) / 30 ≈ 1.17.
                    ReOrder[id].dblDayConsum =
                        (((row[1].ToDouble() +
                        (row[2].ToDouble() / ReOrder[id].intParts))) / SalesAnalysisDays);
                    ReOrder[id].SalesAnalysis = (int)(row[1].ToDouble() +
                        (row[2].ToDouble() / ReOrder[id].intParts));
                }
            }

            foreach (var order in ReOrder.Values)
            {
                // With OrderSize 0 and daily consumption 1.17 over StockFactorDays 10, the target
                // becomes ceil(11.67) = 12 packs.
                order.lngToOrder = (order.OrderSize != 0 ? order.OrderSize
                                                         : (int)Math.Ceiling(order.dblDayConsum * StockFactorDays));
                // At least one pack is targeted even for items with no sales.
                order.lngToOrder = order.lngToOrder < 1 ? 1 : order.lngToOrder;
            }
            // Old-order items are listed first, with stock taken from the default store and the
            // status cleared.
            foreach (var order in OldOrderedItems.Values)
            {
                order.dblInHand = order.QntInDefaultStore;
                order.strStatus = "";
                Found.Add(order);
            }
            // The other items are listed if any one of the shortage rules below holds.
            foreach (var order in ReOrder.Values)
            {
                if (!order.IsOldOrderRequireAttention)
                {
                    // In OnlyDefault mode, an item is listed when shelf demand (daily consumption
                    // × ShelfFactorDays) reaches the default-store quantity and stock exists
                    // elsewhere to move; the reported stock becomes the default-store quantity.
                    if (_OnlyDefault)
                    {
                        // Example: consumption 2 per day over 3 shelf days is 6, default store 4
                        // and total 10 give 6 − 4 ≥ 0 and 10 − 4 > 0, so the item is listed.
                        if (((order.dblDayConsum * ShelfFactorDays) - (order.QntInDefaultStore)) >= 0 && (order.dblInHand - order.QntInDefaultStore) > 0)
                        {
                            order.dblInHand = order.QntInDefaultStore;
                            Found.Add(order);
                        }
                    }
                    else
                    {
                        // Rules are checked in order: at or below minimum, stock within the
                        // shelf-days demand, or less than one pack; each also requires stock below
                        // the maximum.
                        if (order.dblInHand <= order.Minimum && order.dblInHand < order.Maximum)
                            Found.Add(order);
                        else if (((order.dblDayConsum * ShelfFactorDays) - (order.dblInHand)) >= 0 && order.dblInHand < order.Maximum)
                            Found.Add(order);
                        else if ((order.dblInHand) < 1 && order.dblInHand < order.Maximum)
                            Found.Add(order);
                    }
                }
            }

            //Prepare Grid
            DataTable dt = new DataTable();
            // Column order here is the layout ReorderResult receives in _ReorderData.
            dt.Columns.Add("ID", typeof(long));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("ToOrder", typeof(long));
            dt.Columns.Add("SalesPrice", typeof(double));
            dt.Columns.Add("InHand", typeof(double));
            dt.Columns.Add("avg", typeof(long));
            dt.Columns.Add("LastVendor", typeof(string));
            dt.Columns.Add("LastPurchaseCost", typeof(string));
            dt.Columns.Add("strStatus", typeof(string));

            foreach (var order in Found)
            {
                var _row = dt.NewRow();
                _row[0] = order.lngID;
                _row[1] = order.strName;
                // ToOrder is the target minus stock, e.g. 12 − 4.5 = 7.5; the column is
                // long-typed.
                _row[2] = order.lngToOrder - order.dblInHand;
                _row[3] = order.dblSalesPrice;
                _row[4] = order.dblInHand;
                _row[5] = order.lngToOrder;
                _row[6] = order.strVendor;
                _row[7] = order.LastPurchaseCost;
                _row[8] = order.strStatus;
                // Rows with nothing left to order are dropped, so items that passed the rules but
                // already hold their target do not appear.
                if ((order.lngToOrder - order.dblInHand) > 0)
                    dt.Rows.Add(_row);
            }
            // The window is created through the dispatcher because UI elements must be touched on
            // the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ReorderResult result = new ReorderResult();
                result._ReorderData = dt;
                // The remarks result is the last one queued in ShowReport_Click.
                result._ReorderRemarks = e.Result.Gets[e.Result.Gets.Count - 1].Table;
                // Any open windows with the same title are removed first, so only the new report
                // stays on the main canvas.
                if (!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(result.Title))
                {
                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(result);
                }
                else
                {
                    foreach (var item in (System.Windows.Application.Current.MainWindow as IdeaMdiParent).GetLoadedChilds(result.Title))
                    {
                        (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Remove(item);
                    }
                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(result);
                }
            }));
        }
        /// <summary>
        /// Multi-branch form of Bulk_Results: it repeats the item selection separately for each
        /// branch, first dropping stale-order items that have stocked look-alike items, and passes
        /// the per-branch lists to ReorderResult.init.
        /// </summary>
        void HandleMultiBranch(object s, ResultsEventArgs e)
        {
            // Rebuilt on every run, keyed by branch name.
            ChainItems = new Dictionary<string, List<item>>();
            // Loops over every branch when "All" is selected, otherwise once for the chosen
            // branch.
            for (int i = 0; i < (SelectedIndex == 0 ? Branches.Count : 1); i++)//for each branche
            {
                // Branch i in dictionary order matches the order the queries were queued; a single
                // branch is found by its database name.
                KeyValuePair<string, string> branch = SelectedIndex == 0 ? Branches.ElementAt<KeyValuePair<string, string>>(i) : Branches.Where(p => p.Value == SelectedValue).FirstOrDefault();
                // These locals hide the same-named fields, so the multi-branch path leaves the
                // public ReOrder, OldOrderedItems and Found untouched.
                Dictionary<uint, item> ReOrder = new Dictionary<uint, item>();
                Dictionary<uint, item> OldOrderedItems = new Dictionary<uint, item>();
                List<item> Found = new List<item>();
                // Reorder data for branch i; its sales data sits after all reorder sets.
                DataTable ReOrderData = e.Result.Gets[i].Table;

                for (int j = 0; j < ReOrderData.Rows.Count; j++)
                {
                    var readOrder = new item
                    {
                        lngID = ReOrderData.Rows[j][0].ToInt(),
                        strName = ReOrderData.Rows[j][1].ToString(),
                        dblSalesPrice = ReOrderData.Rows[j][2].ToDouble(),
                        strVendor = ReOrderData.Rows[j][3].ToString(),
                        dblInHand = ReOrderData.Rows[j][5].ToDouble() + (ReOrderData.Rows[j][6].ToDouble() / ReOrderData.Rows[j][4].ToDouble()),
                        dblDayConsum = 0,
                        lngToOrder = 0,
                        intParts = ReOrderData.Rows[j][4].ToInt(),
                        strStatus = ReOrderData.Rows[j][7].ToString(),
                        strLastVendor = ReOrderData.Rows[j][8].ToString(),
                        Minimum = ReOrderData.Rows[j][9].ToInt(),
                        Maximum = ReOrderData.Rows[j][10].ToInt() == 0 ? 999999999 : ReOrderData.Rows[j][10].ToInt(),
                        OrderSize = ReOrderData.Rows[j][11].ToInt(),
                        QntInDefaultStore = ReOrderData.Rows[j][12].ToInt(),
                        ReorderDateRank = !string.IsNullOrEmpty(ReOrderData.Rows[j][13].ToString()) ?
                        DateTime.Parse(ReOrderData.Rows[j][13].ToString()) : DateTime.Now.AddYears(-5),
                        IsOldOrderRequireAttention = false,
                        CategoryID = ReOrderData.Rows[j][16].ToInt(),
                        LastPurchaseCost = ReOrderData.Rows[j][17].ToDouble(),
                        branche = branch.Key,
                        brancheDB = branch.Value
                    };
                    // Item ids are unique only within one branch; each branch gets its own
                    // dictionary.
                    ReOrder.Add(uint.Parse(ReOrderData.Rows[j][0].ToString()), readOrder);
                    // Same stale-order rules as the single-database path.
                    if (!DisableReorderChecking && (readOrder.strStatus.Length > 0 && !string.IsNullOrEmpty(ReOrderData.Rows[j][14].ToString())))
                    {
                        TimeSpan diff = DateTime.Now - DateTime.Parse(ReOrderData.Rows[j][14].ToString());
                        if (diff.TotalDays >= DaysToConsiderReOrderingItemAgain)
                        {
                            readOrder.IsOldOrderRequireAttention = true;
                            OldOrderedItems.Add((uint)readOrder.lngID, readOrder);
                        }
                        else
                        {
                            diff = DateTime.Now - DateTime.Parse(ReOrderData.Rows[j][14].ToString());
                            if (diff.TotalHours >= HoursToAllowForTheItemToArrive)
                            {
                                if (ReOrderData.Rows[j][18].ToInt() > 0)
                                {
                                    readOrder.IsOldOrderRequireAttention = true;
                                    OldOrderedItems.Add((uint)readOrder.lngID, readOrder);
                                }
                            }
                        }


                    }

                }

                //for each branch check reorder duplictions
                if (_Bulk.OpenConnection())
                {
                    // Iterates over a copy because the result handler below removes entries from
                    // OldOrderedItems.
                    foreach (var order in OldOrderedItems.Values.ToList())
                    {
                        // Looks for stock in the default store of another visible item in the same
                        // category whose name starts with the same prefix, whose pack size differs
                        // and whose price matches per part; e.g. a 12-part item at 12 matches a
                        // 6-part item priced 6. The prefix ends two characters before the first
                        // space, so "Milk 1L" gives "Mil". Quotes in the name are doubled for the
                        // SQL literal, and the item id is returned in column 1.
                        string q1 = "SELECT IsNull(Sum(Packs+Units/CAST(Parts AS FLOAT)), 0)," + order.lngID.ToString() +
                            " FROM Items inner join " + branch.Value + ".dbo.ItemsWork on Items.id = ItemsWork.Itemid LEFT JOIN " + branch.Value + ".dbo.Work ON Items.id = work.item_id WHERE Name LIKE '" + order.strName.Substring(0, (order.strName.IndexOf(" ") > 0 ? order.strName.IndexOf(" ") - 1 : order.strName.Length)).Replace("'", "''") +
                            @"%' AND SalesPrice = CAST(" + order.dblSalesPrice.ToString() + @" AS FLOAT) /" + order.intParts.ToString() + @"*Parts AND items.id<>" + order.lngID.ToString() + @" AND ItemsWork.ReOrderVisible=1 And StoreID = " + Settings.DefaultStore.ToString() + @" And Parts <> " + order.intParts.ToString() + " AND Form_ID = " + order.CategoryID.ToString();

                        // Each check runs as its own batch.
                        _Bulk.Get(q1);

                        // Then and Else queue updates to this item's ItemsWork row after the
                        // check, either hiding it from reordering or resetting its status and date
                        // rank.
                        _Bulk.Then("Update " + branch.Value + ".dbo.ItemsWork Set ReOrderVisible=0, LastPOFrom=0, reorderstatus=Null Where ID =" + order.lngID.ToString());
                        _Bulk.Else("Update " + branch.Value + ".dbo.ItemsWork Set LastPOFrom=0, reorderstatus=Null, ReOrderDateRank='<LocalTime>' Where ID =" + order.lngID.ToString());

                        // When the look-alike stock sum is positive, the item id read from column
                        // 1 is removed from this branch's OldOrderedItems, so it is not reported
                        // as an old order.
                        _Bulk.Results += (s2, e2) =>
                        {
                            foreach (var get in e2.Result.Gets)
                            {
                                // A sum of 0 keeps the item in the old-order list.
                                if (get.Table.Rows.Count > 0 && double.Parse(get.Table.Rows[0][0].ToString()) > 0)
                                {
                                    OldOrderedItems.Remove(uint.Parse(get.Table.Rows[0][1].ToString()));
                                }
                            }
                        };
                        _Bulk.Execute();
                    }



                }

                // Offset by the number of queued branches, e.g. with 3 branches, branch 1's sales
                // data is result 4.
                DataTable SalesAnalysisData = e.Result.Gets[i + (SelectedIndex == 0 ? Branches.Count : 1)].Table;
                foreach (DataRow row in SalesAnalysisData.Rows)
                {
                    uint id = uint.Parse(row[0].ToString());
                    if (ReOrder.ContainsKey(id))
                    {
                        ReOrder[id].dblDayConsum =
                            (((row[1].ToDouble() +
                            (row[2].ToDouble() / ReOrder[id].intParts))) / SalesAnalysisDays);
                        ReOrder[id].SalesAnalysis = (int)(row[1].ToDouble() +
                            (row[2].ToDouble() / ReOrder[id].intParts));
                    }
                }

                // Targets are computed with the same OrderSize or consumption × StockFactorDays
                // rule, never below 1.
                foreach (var order in ReOrder.Values)
                {
                    order.lngToOrder = (order.OrderSize != 0 ? order.OrderSize
                                                             : (int)Math.Ceiling(order.dblDayConsum * StockFactorDays));
                    order.lngToOrder = order.lngToOrder < 1 ? 1 : order.lngToOrder;
                }
                // Only old-order items that survived the duplicate check are listed here.
                foreach (var order in OldOrderedItems.Values)
                {
                    order.dblInHand = order.QntInDefaultStore;
                    order.strStatus = "";
                    Found.Add(order);
                }
                // Same shortage rules as the single-database path.
                foreach (var order in ReOrder.Values)
                {
                    if (!order.IsOldOrderRequireAttention)
                    {
                        if (_OnlyDefault)
                        {
                            if (((order.dblDayConsum * ShelfFactorDays) - (order.QntInDefaultStore)) >= 0 && (order.dblInHand - order.QntInDefaultStore) > 0)
                            {
                                order.dblInHand = order.QntInDefaultStore;
                                Found.Add(order);
                            }
                        }
                        else
                        {
                            if (order.dblInHand <= order.Minimum && order.dblInHand < order.Maximum)
                                Found.Add(order);
                            else if (((order.dblDayConsum * ShelfFactorDays) - (order.dblInHand)) >= 0 && order.dblInHand < order.Maximum)
                                Found.Add(order);
                            else if ((order.dblInHand) < 1 && order.dblInHand < order.Maximum)
                                Found.Add(order);
                        }
                    }
                }

                // Each branch's list is stored under the branch name; the ToOrder > 0 filter from
                // the single path is not applied here.
                ChainItems.Add(branch.Key, Found);
            }//end for each branch

            // Builds the result window on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ReorderResult result = new ReorderResult();
                // The branch set passed on is all branches, or a one-entry dictionary for the
                // selected branch.
                var rows = SelectedIndex == 0 ? Branches : Branches.Where(p => p.Value == SelectedValue).ToDictionary(t => t.Key, t => t.Value);
                result._ReorderRemarks = e.Result.Gets[e.Result.Gets.Count - 1].Table;
                // The nullable IsChecked of AggregateChk is cast directly, so it must hold true or
                // false here.
                result.init(ChainItems, (bool)AggregateChk.IsChecked, rows);
                if (!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(result.Title))
                {
                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(result);
                }
                else
                {
                    foreach (var item in (System.Windows.Application.Current.MainWindow as IdeaMdiParent).GetLoadedChilds(result.Title))
                    {
                        (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Remove(item);
                    }
                    (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(result);
                }
            }));
        }

        #endregion

        /// <summary>
        /// Shared message helper used for the vendor and category selectors, the wait dialog and
        /// the connection error.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Day counts indexed by the date-range combo; index 0 adds no date filter, so its value is
        /// never used.
        /// </summary>
        int[] Dates = new int[] { 9999, 1, 2, 3, 5, 7, 10, 14, 21, 30, 90 };
        /// <summary>
        /// Branch name to the items chosen for that branch in the last multi-branch run.
        /// </summary>
        public Dictionary<string, List<item>> ChainItems = new Dictionary<string, List<item>>();

        /// <summary>
        /// Asks for a category when the box is checked and stores the chosen id in the checkbox
        /// Tag; cancelling unchecks the box, so no category filter is applied.
        /// </summary>
        private void chkCategory_Checked(object sender, RoutedEventArgs e)
        {
            string filter = "";
            int id;
            if (msg.Selector(IdeaSettings.MasterDataSource, "Categories", out id, out filter))
            {
                chkCategory.Tag = id;
            }
            else
                chkCategory.IsChecked = false;
        }

        /// <summary>
        /// Opens the reorder options dialog modally, owned by the main window.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var win = new ReorderOptions();
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        /// <summary>
        /// Opens the reorder options dialog modally without setting an owner.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

            ReorderOptions ReorderOptionsLog = new ReorderOptions();
            ReorderOptionsLog.ShowDialog();
        }
    }

}
