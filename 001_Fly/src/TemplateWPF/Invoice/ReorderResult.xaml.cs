/*
 * Builds a reorder table from per-branch item lists, shows it in an editable grid and writes the
 * user's choices back to the itemswork table. init must run before the window loads, because the
 * Loaded handler binds _ReorderData and reads multi, and _ReorderRemarks must also be set by then.
 * Keyboard shortcuts and buttons add item IDs to todelete and toupdate or tick grid check boxes.
 * The exit and purchase-order buttons turn those lists and ticked rows into UPDATE statements.
 * They run them in one bulk batch together with remark deletions. ChainItems is kept for the
 * per-branch breakdown, and Branches, when given, makes purchase-order updates repeat per branch
 * database.
 */
namespace Fly {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Privemex.Framework;
    /// <summary>
    /// Interaction logic for ReorderResult.xaml
    /// </summary>
    public partial class ReorderResult: IdeaMdiChild {
        /// <summary>
        /// Shared message helper, used for the permission-denied notices of the J and U shortcuts.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Item lists keyed by branch name, set by init; the D shortcut reads it again to split one
        /// item's figures by branch.
        /// </summary>
        private Dictionary<string, List<Deficiencies.item>> ChainItems;
        /// <summary>
        /// When not null, each value is a database name put in front of itemswork so purchase-order
        /// updates run once per branch; null means one database.
        /// </summary>
        private Dictionary<string, string> Branches;
        /// <summary>
        /// True when init summed items across branches; Loaded then adds the Branch column, which
        /// holds the comma-joined branch list.
        /// </summary>
        private bool multi;
        /// <summary>
        /// Item IDs hidden through Button_Click_3; an ID can appear more than once, and each
        /// occurrence joins the IN list built on exit or order.
        /// </summary>
        private List<int> todelete = new List<int>();
        /// <summary>
        /// Item IDs moved to the top by double-click or M; their order status, last PO vendor and
        /// order time are cleared when the window saves.
        /// </summary>
        private List<int> toupdate = new List<int>();
        public ReorderResult() {
            this.InitializeComponent();
            Title = TranslateExtension.Translate("reorderResult"); // Deficiencies replaces an open result window of this title
            this.Loaded += new System.Windows.RoutedEventHandler(this.ReorderResult_Loaded);
        }
        /// <summary>
        /// Columns are built here rather than in the constructor, so the data and the multi flag
        /// from init are already in place when the grid is bound.
        /// </summary>
        private void ReorderResult_Loaded(object sender, RoutedEventArgs e) {
            // The second argument of each column is the DataTable column it shows; init creates
            // every such column except order and ReorderDifficult, which the check-box columns add
            // and the Select filters on exit and order depend on.
            this.ResultGrid._AddColumn("ID", "ID", 60, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap, null, null);
            this.ResultGrid._AddColumn("Name", "Name", 220, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            this.ResultGrid._AddColumn("المطلوب", "ToOrder", 80, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap, null, null);
            this.ResultGrid._AddCheckBoxColumn("ط", "order", 40, true, false);
            this.ResultGrid._AddColumn("السعر", "SalesPrice", 70, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap, null, null);
            this.ResultGrid._AddColumn("الموجود", "InHand", 70, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap, null, null);
            this.ResultGrid._AddColumn("المتوسط", "avg", 70, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap, null, null);
            this.ResultGrid._AddCheckBoxColumn("ن", "ReorderDifficult", 40, true, false);
            // Zero width keeps the last purchase cost out of view while it stays in the row data.
            this.ResultGrid._AddColumn("اخر سعر شراء", "LastPurchaseCost", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            this.ResultGrid._AddColumn("lastPurchaseCostPercent", "LastPurchaseCostPercent", 70, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            this.ResultGrid._AddColumn("lastVendor", "LastVendor", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            this.ResultGrid._AddColumn("Status", "strStatus", 160, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            if(this.multi) {
                this.ResultGrid._AddColumn("Branch", "Branch", 90, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            }
            // Shortcuts fire on PreviewKeyUp, so each acts once when the key is released, whatever
            // the handler's name suggests.
            this.ResultGrid.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(ResultGrid_KeyDown);
            this.ResultGrid._DataSource = this._ReorderData;
            ReorderRemarksGrid._AddColumn("remark", "Remark", 765, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap);
            // Hidden Id column; SaveReorderRemarks reads it to delete ticked remarks.
            ReorderRemarksGrid._AddColumn("id", "Id", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap);
            ReorderRemarksGrid._AddCheckBoxColumn("", "Delete", 36, true, false);
            // The remarks grid is bound and shown only when there are remarks; with none it keeps
            // its XAML visibility and SaveReorderRemarks does nothing.
            if(this._ReorderRemarks.Rows.Count > 0) {
                this.ReorderRemarksGrid._DataSource = this._ReorderRemarks;
                this.ReorderRemarksGrid.Visibility = Visibility.Visible;
            }
            // The new style is based on the grid's current row style so existing row look is kept
            // while every row gains the double-click handler.
            Style CustomStyle = new Style(typeof(DataGridRow));
            CustomStyle.BasedOn = this.ResultGrid.RowStyle;
            CustomStyle.Setters.Add(new EventSetter(DataGridRow.MouseDoubleClickEvent, new MouseButtonEventHandler(Row_DoubleClick)));
            this.ResultGrid.RowStyle = CustomStyle;
            ResultGrid.CanUserSortColumns = true;
            // Focus is set now and again at Loaded priority, after layout, so the grid still has
            // keyboard focus once the window has finished appearing.
            Dispatcher.BeginInvoke(new Action(() => {
                this.ResultGrid.Focus();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
            this.ResultGrid.Focus();
        }
        /// <summary>
        /// Marks the selected item for a reset of its order status and moves its row to the top;
        /// the M shortcut does the same.
        /// </summary>
        private void Row_DoubleClick(object sender, MouseButtonEventArgs e) {
            if(this.ResultGrid._SelectedRow > -1) {
                toupdate.Add(this.ResultGrid._GetCellValue(this.ResultGrid._SelectedRow, "ID").ToInt());
                ResultGrid._SetCellValue(ResultGrid._SelectedRow, "strStatus", "");
                DataRow row = this.ResultGrid._DataSource.Rows[this.ResultGrid._SelectedRow];
                // A new row takes a copy of the values, then the original is removed and the copy
                // inserted at index 0.
                DataRow nRow = ResultGrid._DataSource.NewRow();
                nRow.ItemArray = row.ItemArray;
                ResultGrid._DataSource.Rows.Remove(row);
                ResultGrid._DataSource.Rows.InsertAt(nRow, 0);
                // Example: with row 5 selected, the row moves to 0, rows 0 to 4 shift down one and
                // the former row 6 stays at 6, so the increment to 6 selects the row that followed
                // the moved one.
                this.ResultGrid._SelectedRow++;
            }
        }
        private void ResultGrid_KeyDown(object sender, KeyEventArgs e) {
            switch(e.Key) {
                case Key.Delete:
                    // Toggles the hard-to-reorder flag by text: "false" in any case becomes
                    // "true", and any other value, including "true" or empty, becomes "false".
                    if(ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ReorderDifficult").ToLower() == "false") {
                        ResultGrid._SetCellValue(ResultGrid._SelectedRow, "ReorderDifficult", "true");
                    } else {
                        ResultGrid._SetCellValue(ResultGrid._SelectedRow, "ReorderDifficult", "false");
                    }
                    break;
                // Shows, for the selected item, stock in hand and quantity to order per branch
                // taken from ChainItems.
                case Key.D:
                    if(ResultGrid._SelectedRow > -1) {
                        ReorderDetails details = new ReorderDetails();
                        int itemId = ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt();
                        DataTable dtt = new DataTable();
                        dtt.Columns.Add("Branche");
                        dtt.Columns.Add("InHand");
                        dtt.Columns.Add("ToOrder", typeof(long));
                        foreach(var chain in ChainItems) {
                            DataRow row = dtt.NewRow();
                            row[0] = chain.Key;
                            // Branches whose list lacks the item are skipped, so the dialog lists
                            // only branches that carry it.
                            var orderdchain = chain.Value.Where(p => p.lngID == itemId).FirstOrDefault();
                            if(orderdchain != null) {
                                row[1] = orderdchain.dblInHand;
                                // Unlike init, this figure is not raised to 1, so it can be zero
                                // or negative; for example 10 to order with 4 in hand gives 6.
                                row[2] = (orderdchain.lngToOrder - orderdchain.dblInHand);
                                dtt.Rows.Add(row);
                            }
                        }
                        details.Data._DataSource = dtt;
                        details.ShowDialog();
                    }
                    break;
                case Key.F8:
                    // F8 sums the selected item's stock across every branch database; it is
                    // skipped for independent users and needs at least two rows and a selection.
                    if(Settings.CloudUserClaims.Independent) return;
                    if(ResultGrid._Rows <= 1) { return; }
                    if(ResultGrid._SelectedRow < 0) { return; }
                    StringBuilder sb = new StringBuilder();
                    foreach(BranchesClass branch in Settings.Branches) {
                        if(sb.Length > 0) {
                            sb.Append(" UNION ALL ");
                        }
                        // One SELECT per branch joined by UNION ALL; whole packs are packs plus
                        // units divided by Parts, leftover units are the remainder. Example: 3
                        // packs, 25 units, Parts 10 gives 5 packs and 5 units. Quotes in the
                        // branch name are doubled, hidden stores are left out, and grouping by
                        // Parts gives one row per Parts value.
                        sb.Append(@"SELECT Isnull(Sum(Packs), 0)+Floor(Isnull(Sum(Units), 0)/Parts) TotalPacks, Isnull(Sum(Units), 0)-(Floor(Isnull(Sum(Units), 0)/Parts)*Parts) TotalUnits, '" + (branch.BranchName ?? "").Replace("'", "''") + "' BranchName FROM " + branch.Database + @"..Work With (NOLOCK) Inner Join Items With (NOLOCK) On Work.Item_Id=Items.ID WHERE item_id=" + ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt() + @" AND StoreId NOT IN (SELECT id FROM " + branch.Database + @"..Stores WHERE Hidden=1) Group By Parts");
                    }
                    IdeaBulkSql bulk2 = new IdeaBulkSql(false, false, false);
                    if(bulk2.OpenConnection(false)) {
                        // The union is wrapped as derived table Z so the whole list is returned as
                        // one result set.
                        bulk2.Get(String.Format(@"Select Z.* From ({0}) As Z", sb.ToString()));
                        // The handler is added before Execute so it is in place when the result
                        // arrives.
                        bulk2.Results += new ResultsEventHandler((s1, e1) => {
                            if(e1.Result.IsSuccessful) {
                                // Window work is passed to the dispatcher; with no result set
                                // nothing is shown.
                                Engines.InvokeIfRequired(Dispatcher, () => {
                                    if(e1.Result.Gets.Count == 0) {
                                        return;
                                    }
                                    BranchesStockWindow branchesStockWindow = new BranchesStockWindow();
                                    branchesStockWindow.itemNameText._Text = ResultGrid._GetCellValue(ResultGrid._SelectedRow, "Name");
                                    branchesStockWindow.stocksGrid._DataSource = e1.Result.Gets[0].Table;
                                    branchesStockWindow.ShowDialog();
                                    branchesStockWindow.stocksGrid.Focus();
                                    Keyboard.Focus(branchesStockWindow.stocksGrid);
                                }, System.Windows.Threading.DispatcherPriority.Normal);
                            }
                        });
                        bulk2.Execute("", "", false, true, false);
                    }
                    break;
                case Key.I:
                    if(Keyboard.Modifiers == ModifierKeys.Control) { return; }
                    e.Handled = true;
                    if(ResultGrid._Rows == 0) { return; }
                    ProductDataWindow pd = new ProductDataWindow();
                    pd.ProductDataControl.Load(ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt());
                    pd.Owner = Application.Current.MainWindow;
                    pd.ShowDialog();
                    break;
                case Key.J:
                    if(ResultGrid._Rows == 0) { return; }
                    // Opening consumption needs the same permission as its main-menu item; a
                    // disabled menu entry blocks the shortcut.
                    if(!((IdeaMdiParent)Application.Current.MainWindow)._MenuItems["ProductConsumption"].IsEnabled) {
                        this.msg.MessageBox(TranslateExtension.Translate("permissionNeeded"));
                        return;
                    }
                    ProductConsumption pconsumption = new ProductConsumption();
                    ItemClass itemc;
                    // The consumption view is added to the main canvas only when the item is found
                    // by ID.
                    if(ItemsLoader.TryGetItem(ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID"), false, out itemc, false, false, 0, false, false, false)) {
                        pconsumption.LoadItem(itemc);
                        (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(pconsumption);
                    }
                    break;
                case Key.M:
                    // Same steps as Row_DoubleClick: record the ID for a reset, clear the status
                    // text and move the row to the top.
                    if(this.ResultGrid._SelectedRow > -1) {
                        toupdate.Add(this.ResultGrid._GetCellValue(this.ResultGrid._SelectedRow, "ID").ToInt());
                        ResultGrid._SetCellValue(ResultGrid._SelectedRow, "strStatus", "");
                        DataRow row = this.ResultGrid._DataSource.Rows[this.ResultGrid._SelectedRow];
                        DataRow nRow = ResultGrid._DataSource.NewRow();
                        nRow.ItemArray = row.ItemArray;
                        ResultGrid._DataSource.Rows.Remove(row);
                        ResultGrid._DataSource.Rows.InsertAt(nRow, 0);
                        this.ResultGrid._SelectedRow++;
                    }
                    break;
                case Key.U:
                    if(ResultGrid._Rows == 0) { return; }


                    // Counting stock needs the countInventory menu permission.
                    if(!((IdeaMdiParent)Application.Current.MainWindow)._MenuItems["countInventory"].IsEnabled) {
                        this.msg.MessageBox(TranslateExtension.Translate("permissionNeeded"));
                        return;
                    }
                    IdeaBulkSql bulk = new IdeaBulkSql();
                    if(bulk.OpenConnection()) {
                        // dt is put into the INSERT as raw SQL: the keyword Null, or a fixed
                        // far-future date in quotes when the item is expirable.
                        string dt = "Null";
                        ItemClass itemS;
                        ItemsLoader.TryGetItem(ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID"), false, out itemS);
                        if(itemS != null && itemS.Expirable) {
                            dt = "'2099/12/28'";
                        }
                        // The ID lookup is paired with the following Else insert of a Work row
                        // with zero packs and units in the default store.
                        bulk.Get("Select Id From Work Where Item_ID=" + ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt());
                        bulk.Else(String.Format(@"INSERT INTO Work (exp_date, item_id, packs, StoreID, units) VALUES ({0}, {1}, 0, {2}, 0)", dt, ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt(), Settings.DefaultStore));
                        // This is the second Get, so its table is Gets[1] in the handler below;
                        // the first Get, the ID lookup, is Gets[0].
                        bulk.Get(@"Select items.id, Items.Name, SalesPrice, sum(Packs), sum(Units), Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted From Itemswork Right Join (Stores Right Join (Work inner join items With (NOLOCK) on [work]." + "item_id=items.id) On Stores.ID=[Work].StoreID) on itemswork.ItemID=Items.ID Where Items.ID =" + ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt() + " Group by items.id, Items.Name, SalesPrice, Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted Order by Items.Name");
                        bulk.Results += new ResultsEventHandler((s1, e1) => {
                            if(e1.Result.IsSuccessful) {
                                Dispatcher.BeginInvoke(new Action(() => {
                                    StockCountResult s = new StockCountResult();
                                    s.Fill(e1.Result.Gets[1].Table);
                                }));
                            }
                        });
                        bulk.Execute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Remark rows supplied by the caller; read only inside this class.
        /// </summary>
        internal DataTable _ReorderRemarks {
            private get;
            set;
        }

        /// <summary>
        /// Grid data built by init; Loaded binds it and the report button prints it.
        /// </summary>
        internal DataTable _ReorderData {
            private get;
            set;
        }

        /// <summary>
        /// Opens a report of the current reorder table in the main canvas with fixed header
        /// captions and title.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            ReportWindow report = new ReportWindow();
            report.DataTable = _ReorderData;
            report.HeaderCaptions = new List<string> {
                "الكود", "الاسم", "المطلوب*", "السعر*", "الموجود", "المتوسط", "lastVendor", "lastPurchaseCost", "lastPurchaseCostPercent", "status"
            };
            report.HeaderTitle = "تقرير النواثص";
            report.SubHeaderTitle = "";
            ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(report);
        }
        /// <summary>
        /// Adds one DELETE per remark whose Delete box is ticked to the caller's batch; it does not
        /// execute, so the caller must call Execute afterwards.
        /// </summary>
        private void SaveReorderRemarks(IdeaBulkSql bulk) {
            if(this._ReorderRemarks.Rows.Count > 0) {
                for(int i = 0; i < ReorderRemarksGrid._Rows; i++) {
                    if(ReorderRemarksGrid._GetCellValue(i, "Delete").ToBool()) {
                        bulk.Exec("Delete From ReorderRemarks Where ID=" + ReorderRemarksGrid._GetCellValue(i, "ID").ToInt());
                    }
                }
            }
        }
        /// <summary>
        /// Saves flag changes and remark deletions, then closes; nothing is written when there is
        /// nothing to save.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e) {
            string notVisibleToCustomer = "";
            string notVisible = "";
            string hideOption = "";
            // Ticked order rows are not saved on exit, so the user must confirm leaving without
            // placing the order.
            if(ResultGrid._DataSource.Select("order = 1").Count() > 0) {
                if(!new IdeaMessage().Confirm("متاكد من الخروج بدون حفظ الطلبيه ؟", false)) {
                    return;
                }
            }
            // Rows flagged hard to reorder are hidden from the reorder list and marked difficult,
            // after a confirmation showing their count.
            DataRow[] rows = ResultGrid._DataSource.Select("ReorderDifficult = 1");
            if(rows.Count() > 0) {
                if(!new IdeaMessage().Confirm("متاكد من ارسال عدد : " + rows.Count() + " الاصناف الى النواقص العامه  ؟", false)) {
                    return;
                }
                string ids = "";
                foreach(DataRow row in rows) {
                    ids += row["ID"] + ",";
                }
                // The trailing comma is cut off, for example "12,15," becomes "12,15"; the lists
                // are built only when non-empty, so the cut always has a comma to remove.
                notVisibleToCustomer = "Update itemswork set ReOrderVisible=0, ReorderDifficult=1, DateModified='<LocalTime>' Where ItemId In (" + ids.Substring(0, ids.Length - 1) + ")";
            }
            if(todelete.Count() > 0) {
                string ids = "";
                foreach(int prod in todelete) {
                    ids += prod + ",";
                }
                // Items hidden with Button_Click_3 are taken off the reorder list and not marked
                // difficult.
                notVisible = "update itemswork set ReOrderVisible=0, ReorderDifficult=0, DateModified='<LocalTime>' Where itemid in (" + ids.Substring(0, ids.Length - 1) + ")";
            }
            if(toupdate.Count() > 0) {
                string ids = "";
                foreach(int prod in toupdate) {
                    ids += prod + ",";
                }
                // Items moved to the top lose their last PO vendor, order status and order time,
                // and their rank date is set.
                hideOption = "Update Itemswork Set LastPoFrom=null, ReOrderStatus=null, LastOrderTime=null, ReOrderDateRank='<LocalTime>', DateModified='<LocalTime>' Where itemid in (" + ids.Substring(0, ids.Length - 1) + ")";
            }
            // A connection is opened only when there is an update or a ticked remark to delete.
            if(notVisibleToCustomer.Length > 0 || notVisible.Length > 0 || hideOption.Length > 0 || this.ReorderRemarksGrid._DataSource.Select("Delete=1").Count() > 0) {
                IdeaBulkSql bulk = new IdeaBulkSql();
                if(bulk.OpenConnection()) {
                    // The results handler is empty, so the outcome of the batch is not checked.
                    bulk.Results += (s1, e1) => { };
                    if(notVisibleToCustomer.Length > 0) {
                        bulk.Exec(notVisibleToCustomer);
                    }

                    if(notVisible.Length > 0) {
                        bulk.Exec(notVisible);
                    }

                    if(hideOption.Length > 0) {
                        bulk.Exec(hideOption);
                    }
                    this.SaveReorderRemarks(bulk);
                    bulk.Execute();
                    // The window closes after Execute is called; if the connection fails to open
                    // it stays open.
                    this.Close();
                }
            } else {
                this.Close();
            }
        }
        /// <summary>
        /// Orders the ticked rows from a chosen active vendor and saves the other flags in the same
        /// batch, once per branch when Branches is set.
        /// </summary>
        private void ToPurchaseOrderButton_Click(object sender, RoutedEventArgs e) {
            DataRow[] rows = ResultGrid._DataSource.Select("order = 1");
            if(rows.Count() > 0) {
                DataTable dt = ItemsLoader.suppliers.AsEnumerable().Where(r => r.Field<bool?>("ISActive") == true).CopyToDataTable();
                string vendorName;
                int vendorId;
                // The selector returns the chosen vendor's ID and name; cancelling it leaves
                // everything unsaved.
                if(new IdeaMessage().Selector(dt, "Select Vendor", new List<string>() { "ShortName", "Name", "ID" }, new List<System.Windows.TextAlignment> { System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Left, System.Windows.TextAlignment.Center }, 2, 0, out vendorId, out vendorName, "ShortName")) {
                    string ids = "";
                    foreach(DataRow row in rows) {
                        ids += row["ID"] + ",";
                    }
                    // Records the vendor as last PO source and writes a status text of the vendor
                    // name, with quotes doubled, followed by the formatted date and time.
                    string hideOption = "Update Itemswork Set LastPoFrom=" + vendorId + ", ReOrderStatus='Ordered From " + (vendorName ?? "").Replace("'", "''") + " Date '+" + IdeaAdo.FormatSelectDateTime("'<LocalTime>'", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS, DatabaseTypesEnum.SqlServer) + ", LastOrderTime='<LocalTime>', DateModified='<LocalTime>' Where itemid in (" + ids.Substring(0, ids.Length - 1) + ")";
                    string notVisible = "";
                    string notVisibleToCustomer = "";
                    string removeLastPurchaseId = "";
                    // Here difficult rows only get ReorderDifficult set, and stay visible, unlike
                    // on exit.
                    DataRow[] rows1 = ResultGrid._DataSource.Select("ReorderDifficult = 1");
                    if(rows1.Count() > 0) {
                        if(!new IdeaMessage().Confirm("متاكد من ارسال عدد : " + rows1.Count() + " الاصناف الى النواقص العامه  ؟", false)) {
                            return;
                        }
                        ids = "";
                        foreach(DataRow row in rows1) {
                            ids += row["ID"] + ",";
                        }
                        notVisible = "update itemswork set ReorderDifficult = 1 where ItemID in (" + ids.Substring(0, ids.Length - 1) + ")";
                    }
                    // Items hidden with Button_Click_3 are marked difficult here instead of being
                    // taken off the list.
                    if(todelete.Count() > 0) {
                        ids = "";
                        foreach(int prod in todelete) {
                            ids += prod + ",";
                        }
                        notVisibleToCustomer = "update itemswork set ReorderDifficult=1, DateModified='<LocalTime>' Where ItemId in (" + ids.Substring(0, ids.Length - 1) + ")";
                    }
                    // This reset is added after hideOption, so an item both ticked for order and
                    // moved to the top ends with its order fields cleared.
                    if(toupdate.Count() > 0) {
                        ids = "";
                        foreach(int prod in toupdate) {
                            ids += prod + ",";
                        }
                        removeLastPurchaseId = "Update Itemswork Set LastPoFrom=null, ReOrderStatus=null, LastOrderTime=null, ReOrderDateRank='<LocalTime>', DateModified='<LocalTime>' Where itemid in (" + ids.Substring(0, ids.Length - 1) + ")";
                    }
                    IdeaBulkSql _Bulk = new IdeaBulkSql();
                    if(_Bulk.OpenConnection()) {
                        // With branches, every statement is rewritten to point at that branch
                        // database's itemswork and added once per branch.
                        if(Branches != null) {
                            foreach(string branch in Branches.Values) {
                                _Bulk.Exec(hideOption.Replace("itemswork", branch + ".dbo.itemswork"));
                                if(notVisible.Length > 0) {
                                    _Bulk.Exec(notVisible.Replace("itemswork", branch + ".dbo.itemswork"));
                                }

                                if(notVisibleToCustomer.Length > 0) {
                                    _Bulk.Exec(notVisibleToCustomer.Replace("itemswork", branch + ".dbo.itemswork"));
                                }

                                if(removeLastPurchaseId.Length > 0) {
                                    _Bulk.Exec(removeLastPurchaseId.Replace("itemswork", branch + ".dbo.itemswork"));
                                }
                            }
                        } else {
                            // Without branches the same statements run against the current
                            // database.
                            _Bulk.Exec(hideOption);
                            if(notVisible.Length > 0) {
                                _Bulk.Exec(notVisible);
                            }

                            if(notVisibleToCustomer.Length > 0) {
                                _Bulk.Exec(notVisibleToCustomer);
                            }

                            if(removeLastPurchaseId.Length > 0) {
                                _Bulk.Exec(removeLastPurchaseId);
                            }
                        }
                        // Remark deletions join the same batch before it runs.
                        this.SaveReorderRemarks(_Bulk);
                        // The batch runs behind a please-wait display, and the window closes only
                        // when the result reports success.
                        new IdeaMessage().PleasewaitShow((q1) => {
                            _Bulk.Results += (s2, e2) => {
                                if(e2.Result.IsSuccessful) {
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        this.Close();
                                    }));
                                }
                            };
                            _Bulk.Execute();
                        }, (q1) => { });
                    }
                }
            }
        }
        /// <summary>
        /// Hides the selected item from the reorder report after confirmation by recording its ID
        /// and removing its row.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e) {
            if(ResultGrid._Rows > 0) {
                if(new IdeaMessage().Confirm("متاكد من عدم اظهار هذا الصنف فى تقرير النواقص ؟ \n " + ResultGrid._GetCellValue(ResultGrid._SelectedRow, "Name"))) {
                    todelete.Add(ResultGrid._GetCellValue(ResultGrid._SelectedRow, "ID").ToInt());
                    // The last remaining row is kept in the grid, though its ID is still recorded;
                    // otherwise the selection moves up one, staying at 0 when the first row was
                    // removed.
                    if(ResultGrid._DataSource.Rows.Count - 1 != 0) {
                        ResultGrid._DataSource.Rows.RemoveAt(ResultGrid._SelectedRow);
                        if(ResultGrid._SelectedRow > 0) {
                            ResultGrid._SelectedRow--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the grid table from per-branch item lists; with sumvalue true one row per item ID
        /// totals all branches, otherwise one row per item per branch.
        /// </summary>
        public void init(Dictionary<string, List<Deficiencies.item>> chainItems, bool sumvalue = true, Dictionary<string, string> branches = null) {
            ChainItems = chainItems;
            Branches = branches;
            this.multi = sumvalue;
            DataTable dt = new DataTable();
            dt.Columns.Add("ID", typeof(long));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("ToOrder", typeof(long));
            dt.Columns.Add("SalesPrice", typeof(double));
            dt.Columns.Add("InHand", typeof(double));
            dt.Columns.Add("avg", typeof(double));
            dt.Columns.Add("LastVendor", typeof(string));
            dt.Columns.Add("LastPurchaseCost", typeof(string));
            dt.Columns.Add("LastPurchaseCostPercent", typeof(string));
            dt.Columns.Add("strStatus", typeof(string));
            dt.Columns.Add("Branch", typeof(string));
            if(sumvalue) {
                // Flattens every branch list and groups the entries by item ID, so each group
                // holds that item's entry from each branch that has it.
                foreach(var chain_items_group in from ch in ChainItems from chainitem in ch.Value select new { ch, chainitem } into x group x by x.chainitem.lngID into g select new { lngID = g.Key, items = from x in g select new { item = x.chainitem } }) {
                    DataRow row = dt.NewRow();
                    string lastpcost = "-";
                    string lastpcper = "-";
                    // Cost and margin come from the group's first entry and are shown only when
                    // cost and sales price are both non-zero. Example: price 50, cost 40 gives (50
                    // - 40) / 50 * 100 = 20.00; the cost is rounded to two places before the
                    // margin is worked out.
                    if(chain_items_group.items.First().item.LastPurchaseCost != 0 && chain_items_group.items.First().item.dblSalesPrice != 0) {
                        lastpcost = chain_items_group.items.First().item.LastPurchaseCost.ToString("0.00");
                        lastpcper = (((chain_items_group.items.First().item.dblSalesPrice - lastpcost.ToDouble())) / chain_items_group.items.First().item.dblSalesPrice * 100).ToString("0.00");
                    }
                    row[0] = chain_items_group.lngID;
                    row[1] = chain_items_group.items.First().item.strName;
                    // Quantity to order is total to order minus total in hand; the avg column
                    // holds the total to order.
                    row[2] = chain_items_group.items.Sum(p => p.item.lngToOrder) - chain_items_group.items.Sum(p => p.item.dblInHand);
                    row[3] = chain_items_group.items.First().item.dblSalesPrice;
                    row[4] = chain_items_group.items.Sum(p => p.item.dblInHand);
                    row[5] = chain_items_group.items.Sum(p => p.item.lngToOrder);
                    // A shortfall below 1 is shown as 1.
                    if(row[2].ToDouble() < 1) {
                        row[2] = 1;
                    }
                    row[6] = chain_items_group.items.First().item.strVendor;
                    row[7] = lastpcost;
                    row[8] = lastpcper;
                    row[9] = chain_items_group.items.First().item.strStatus;
                    row[10] = String.Join(",", chain_items_group.items.Select(p => p.item.branche));
                    // The row is kept only when the unclamped shortfall is positive; for example 8
                    // to order with 10 in hand gives -2 and the item is left out.
                    if((chain_items_group.items.Sum(p => p.item.lngToOrder) - chain_items_group.items.Sum(p => p.item.dblInHand)) > 0) {
                        dt.Rows.Add(row);
                    }
                }
            } else {
                // Per-branch mode adds every entry, even with no shortfall, which then shows 1 to
                // order; the margin column stays empty and cost is shown unrounded.
                foreach(KeyValuePair<string, List<Deficiencies.item>> chainItems2 in ChainItems) {
                    foreach(var item in chainItems2.Value) {
                        DataRow row = dt.NewRow();
                        row[0] = item.lngID;
                        row[1] = item.strName;
                        row[2] = (item.lngToOrder - item.dblInHand);
                        row[3] = item.dblSalesPrice;
                        row[4] = item.dblInHand;
                        row[5] = (item.lngToOrder);
                        if(row[2].ToDouble() < 1) {
                            row[2] = 1;
                        }
                        row[6] = item.strVendor;
                        row[7] = item.LastPurchaseCost;
                        row[9] = item.strStatus;
                        row[10] = chainItems2.Key;
                        dt.Rows.Add(row);
                    }
                }
            }
            // Assigned here so the Loaded handler finds it when it binds the grid.
            _ReorderData = dt;
            Dispatcher.BeginInvoke(new Action(() => {
                this.ResultGrid.Focus();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
            this.ResultGrid.Focus();
        }
    }
}
