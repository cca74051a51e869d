/*
 * Runs a purchase-invoice window: a header of invoice code, date and supplier, plus an item grid
 * whose columns Gridinit builds for either the cost-based or the discount-based invoice type. The
 * WindowState field moves the screen through new entry, search, loaded and edit modes.
 * ExitButton_Click reads that state to either insert a new invoice or post the changes to a loaded
 * one, in one transactional IdeaBulkSql batch with stock movements and average-cost updates. While
 * a new invoice is being typed, SaveCahe copies the header and rows into a text file under
 * PurchasesCach, and the Loaded handler offers to restore it. LoadInvo reads a stored invoice
 * back, marks every row unchanged and keeps a LoadedData snapshot, so the edit save can reverse
 * the old quantities by row index.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Purchasesinvoice.xaml
    /// </summary>
    public partial class Purchasesinvoice : IdeaMdiChild
    {
        /// <summary>
        /// Shared prompt helper used by most handlers. Several methods declare a local IdeaMessage
        /// named msg that hides this field inside their own block.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Decides which column layout Gridinit builds and whether CostPrice is entered or
        /// calculated. It is set by SelectType, by the InvoiceType column of a loaded invoice, or
        /// by field 1 of a cache header.
        /// </summary>
        PurchasesType _PurchasesType;
        /// <summary>
        /// Written into PurchaseInvoices.GUID on a new save, and the same Execute call selects the
        /// invoice ID back by it. RestHeader replaces it, so each new invoice saved from this
        /// window carries its own value.
        /// </summary>
        string _GUID;
        /// <summary>
        /// Current mode of the screen. ItemsGrid_OnRowValueChanged compares it with State.Saved
        /// using "&lt;", so it depends on the declaration order of the State enum.
        /// </summary>
        State WindowState;
        /// <summary>
        /// Database id of the invoice opened by LoadInvo. The edit save uses it as the UPDATE
        /// target and as inv_id for rows added during the edit, and print_Click prints it as
        /// &lt;InvoiceID&gt;.
        /// </summary>
        ulong LoadedTicketID;
        /// <summary>
        /// Id of the companion return invoice read from the ReturnID column, with 0 meaning there
        /// is none. The InvUpdate branch creates, updates or deletes that invoice depending on
        /// whether any grid row has return = 1.
        /// </summary>
        ulong RetunTicketID;
        /// <summary>
        /// Snapshot of the grid's data taken right after LoadInvo accepts all rows. The edit save
        /// reads the original Packs, Units, Bonus, prices and expiry of a Modified row from the row
        /// with the same index here.
        /// </summary>
        DataTable LoadedData;
        /// <summary>
        /// Names the cache file used by SaveCahe and the cleanup code. It holds either a short
        /// GUID, from which the file name PurchasesCach\&lt;guid&gt;.txt is built, or the full path
        /// of a restored cache file, which is why those places test for ".txt".
        /// </summary>
        string identifier = "";
        /// <summary>
        /// Builds the window and wires the grid and header events. The itemswork seeding batch runs
        /// first, before any invoice work.
        /// </summary>
        public Purchasesinvoice()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("purchaseInvoice"); // PurchaseSettlement looks for an open invoice by this title
            // Adds an itemswork row for every item id in the configured items database that has
            // none yet. Later average-cost and LastPurchased updates target itemswork by itemID
            // and need a row to exist.
            IdeaBulkSql bulkItemsWork = new IdeaBulkSql(true, true, true, "PurchaseInvoice-ItemsWork");
            if (bulkItemsWork.OpenConnection())
            {
                bulkItemsWork.Exec("[Work]INSERT INTO itemswork (itemID) SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items WHERE ID NOT IN (SELECT itemID FROM itemswork)", "", "");
                // An empty Results handler is attached before Execute. The seeding needs no
                // follow-up and its outcome is not checked.
                bulkItemsWork.Results += delegate (object s1, ResultsEventArgs e1) { };
                bulkItemsWork.Execute();
            }
            // A fresh GUID for the first invoice entered in this window. RestHeader issues a new
            // one after each save or reset.
            _GUID = Engines.GetGuid();
            ItemsGrid.OntextBoxMoving += ItemsGrid_OntextBoxMoveing;
            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            ItemsGrid.KeyDown += Purchasesinvoice_KeyDown;
            Loaded += Purchasesinvoice_Loaded;
            // Each new grid row rewrites the cache file, but only while a new invoice is being
            // filled. Rows added in edit mode are not cached.
            ItemsGrid.OnNewRowAdded += delegate (int rowID)
            {
                if (WindowState == State.InvNewNewItem)
                    SaveCahe();
            };
            ItemsGrid.OnRowValueChanged += ItemsGrid_OnRowValueChanged;
            InvoID.KeyDown += InvoID_KeyDown;
            Invodate.KeyDown += Invodate_KeyDown;
            // A short GUID that names this session's cache file until a restored file's path
            // replaces it in Purchasesinvoice_Loaded.
            identifier = Engines.GetGuidShort();
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example a'b
        /// becomes a''b. A null value is returned unchanged.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// Grid shortcut keys. "+" copies an item code into the current row, and I, U and J open
        /// item details, stock balances and consumption for the current row's item or the row above
        /// it.
        /// </summary>
        private void Purchasesinvoice_KeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts are ignored when the caret is past column 9, which leaves the batch number
            // and later columns to normal typing.
            if (ItemsGrid._SelectedColumn > 9) return;
            // For keys other than the listed operator keys, a shortcut only fires when the first
            // cell's text is fully selected or no textbox is found there. Otherwise the key goes
            // on as text typed into the code cell.
            if (!(e.Key == Key.Multiply || e.Key == Key.Add || e.Key == Key.Subtract || e.Key == Key.Divide || e.Key == Key.OemPlus || e.Key == Key.OemMinus || e.Key == Key.Oem2 || e.Key == Key.D8))
            {
                ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0, out UIElement tb);
                var txtbx = tb as IdeaTextbox;
                if (txtbx != null && txtbx.SelectionLength != txtbx.Text.Length)
                {
                    return;
                }
            }
            // "+" repeats an item code. On an empty row it takes the code from the row above. On a
            // row that already has a code, rowMinus is incremented back to the same row and the
            // row re-uses its own code.
            if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                // Example: with row 5 selected and empty, rowMinus is 4. If row 5 already has an
                // ItemID, rowMinus becomes 5. On row 0 with no item, rowMinus is -1 and the key
                // does nothing.
                int rowMinus = ItemsGrid._SelectedRow - 1;
                if (ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ItemID").ToInt() > 0) rowMinus++;
                if (rowMinus < 0) return;

                if (ItemsGrid._SelectedColumn != 0) return;
                ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "ItemID", ItemsGrid._GetCellValue(rowMinus, "ItemID"));

                // A synthetic Return PreviewKeyDown is raised on the grid with the row's first
                // cell as source, so the grid treats the copied code as if Enter had been pressed
                // in that cell.
                KeyEventArgs args = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(ItemsGrid)
                    , 0, Key.Return)
                {
                    RoutedEvent = Keyboard.PreviewKeyDownEvent,
                    Source = ItemsGrid._GetDataGridCell(ItemsGrid._SelectedRow, 0)
                };
                ItemsGrid.RaiseEvent(args);
                e.Handled = true;
                return;
            }
            // "I" without Ctrl opens the product data dialog for the row's item. When that dialog
            // returns true, the row's item fields are reloaded from ItemsLoader so edits made in
            // the dialog appear in the grid.
            if (e.Key == Key.I)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control) return;
                e.Handled = true;
                int selectedItemID = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ItemID").ToInt();
                int selectedrow = ItemsGrid._SelectedRow;
                if (selectedItemID == 0)
                {
                    // When the selected row has no item, the row above is used, limited to the row
                    // before the last one. Example: with 8 rows and row 7 selected, Math.Min(6, 6)
                    // picks row 6.
                    selectedrow = Math.Min(ItemsGrid._SelectedRow - 1, ItemsGrid._Rows - 2);
                    selectedItemID = ItemsGrid._GetCellValue(selectedrow, "ItemID").ToInt();
                }
                if (selectedItemID == 0) return;
                ProductDataWindow dlg = new ProductDataWindow();
                dlg.ProductDataControl.Load(selectedItemID);
                dlg.Owner = Application.Current.MainWindow;
                if (dlg.ShowDialog() == true)
                {
                    if (ItemsLoader.TryGetItem(selectedItemID.ToString(), false, out ItemClass item))
                    {
                        ItemsGrid._SetCellValue(selectedrow, "ItemID", item.ID.ToString());
                        ItemsGrid._SetCellValue(selectedrow, "Name", item.Name);
                        ItemsGrid._SetCellValue(selectedrow, "SalesPrice", item.SalesPrice.ToString());
                        ItemsGrid._SetCellValue(selectedrow, "SalesPriceCopy", item.SalesPrice.ToString());
                        ItemsGrid._SetCellValue(selectedrow, "Expirable", Convert.ToInt16(item.Expirable).ToString());
                        ItemsGrid._SetCellValue(selectedrow, "Parts", item.Parts.ToString());
                        ItemsGrid._SetCellValue(selectedrow, "Tax", item.Tax.ToString());
                        ItemsGrid._SetCellValue(selectedrow, "ItemVatEnabled", item.IsVatEnabled ? "1" : "0");
                        // A DateTime with Year 1 is the default value, so it counts as "no expiry
                        // stored" and the ExpiryDate cell is left as it is.
                        if (item.ExpiryDate.Year != 1)
                            ItemsGrid._SetCellValue(selectedrow, "ExpiryDate", item.ExpiryDate.ToString("yyyy/MM"));
                        ItemsGrid._SetCellValue(selectedrow, "BatchNumber", item.BatchNumber);
                        // Without a stored cost price, the item's own discounts are used. With
                        // one, the trade discount is derived back from it and ExtraDiscount is
                        // zeroed.
                        if (!item.CostPrice.HasValue)
                        {
                            ItemsGrid._SetCellValue(selectedrow, "trade_discount", item.TradeDiscount.ToString());
                            ItemsGrid._SetCellValue(selectedrow, "ExtraDiscount", item.ExtraDiscount.ToString());
                        }
                        else
                        {
                            // Example: SalesPrice 50 and CostPrice 40 give (50 - 40) / 50 * 100 =
                            // 20. A zero sales price writes "0" and avoids dividing by zero.
                            ItemsGrid._SetCellValue(selectedrow, "trade_discount", item.SalesPrice != 0 ? ((item.SalesPrice - item.CostPrice) / item.SalesPrice * 100).ToString() : "0");
                            ItemsGrid._SetCellValue(selectedrow, "ExtraDiscount", "0");
                        }
                        if (_PurchasesType == PurchasesType._ByCost)
                        {
                            // Only the cost-based layout has an editable CostPrice. It takes the
                            // stored cost, or else the sales price after both discounts minus tax:
                            // 100 with 20% and 10% discounts and tax 2 gives 100*0.8*0.9-2 = 70.
                            // CostPriceCopy keeps the starting value for VaildedCostPrice.
                            ItemsGrid._SetCellValue(selectedrow, "CostPrice", item.CostPrice.HasValue ? item.CostPrice.ToString() : (item.SalesPrice * (100 - item.TradeDiscount) / 100 * (100 - item.ExtraDiscount) / 100 - item.Tax).ToString());
                            ItemsGrid._SetCellValue(selectedrow, "CostPriceCopy", item.CostPrice.HasValue ? item.CostPrice.ToString() : (item.SalesPrice * (100 - item.TradeDiscount) / 100 * (100 - item.ExtraDiscount) / 100 - item.Tax).ToString());
                        }
                        // VAT applies only when the item is VAT-enabled and VAT is on for
                        // purchases. Otherwise the row's VatPercent is 0, which zeroes its
                        // VatValue column.
                        ItemsGrid._SetCellValue(selectedrow, "VatPercent", (item.IsVatEnabled && Vat.OnPurchases ? Vat.VatPercent : 0).ToString());
                    }
                }
                return;
            }
            // "U" without Ctrl looks up the item's stock per store: packs and units are summed by
            // store, with barcode and last-counted data. The result opens in a StockCountResult
            // window.
            if (e.Key == Key.U)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control) return;
                e.Handled = true;
                int selectedItemID = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ItemID").ToInt();
                if (selectedItemID == 0)
                    selectedItemID = ItemsGrid._GetCellValue(Math.Max(ItemsGrid._SelectedRow - 1, 0), "ItemID").ToInt();
                if (selectedItemID == 0) return;

                IdeaBulkSql bulk = new IdeaBulkSql();
                // The right join from itemswork keeps store and work rows for the item even when
                // no itemswork row matches. The GROUP BY lists every non-aggregated column so that
                // Packs and Units are summed per store.
                string q = "select distinct items.id, Items.Name, SalesPrice, sum(Packs), sum(Units), Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted, Isnull(ID3, 0), Isnull(ID5, 0) ";
                q += "From itemswork RIGHT Join Stores Inner Join ([work] inner join items on [work].item_id=items.id) On Stores.ID = [Work].StoreID on itemswork.ItemID = items.ID ";
                q += "where Items.ID = " + selectedItemID + " Group by items.id, Items.Name, SalesPrice, Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted, ID3, ID5 order by Items.Name";
                if (bulk.OpenConnection(true))
                {
                    bulk.Get(q);
                    // The handler is attached after Get but before Execute. UI work is moved onto
                    // the window's dispatcher with BeginInvoke.
                    bulk.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            Dispatcher.BeginInvoke(new Action(delegate ()
                            {
                                // An empty result shows a timed message instead of an empty stock
                                // window.
                                if (e1.Result.Gets[0].Table.Rows.Count == 0)
                                {
                                    IdeaMessage message = new IdeaMessage();
                                    message.MessageBox("لا توجد ارصده مسجله لهذا الصنف ", 10);
                                    return;
                                }
                                StockCountResult stockCountResult = new StockCountResult();
                                stockCountResult.Fill(e1.Result.Gets[0].Table);
                                // Focus returns to the grid when the stock window closes, so
                                // keyboard entry can go on.
                                stockCountResult.Closing += delegate (object s4, EventArgs e4)
                                {
                                    ItemsGrid.Focus();
                                };
                            }));

                        }
                    };
                    bulk.Execute();
                }
                return;
            }
            // "J" without Ctrl opens a ProductConsumption panel for the item, placed on the main
            // MDI canvas instead of shown as a dialog.
            if (e.Key == Key.J)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control) return;
                e.Handled = true;
                int itemID = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ItemID").ToInt();
                if (itemID == 0)
                    itemID = ItemsGrid._GetCellValue(Math.Max(ItemsGrid._SelectedRow - 1, 0), "ItemID").ToInt();
                if (itemID == 0)
                    return;
                ProductConsumption pd = new ProductConsumption();
                pd.Closing += delegate (object s2, EventArgs e2)
                {
                    ItemsGrid.Focus();
                    Keyboard.Focus(ItemsGrid);
                };

                // The panel is only added when ItemsLoader knows the item. An unknown id leaves
                // the panel unused and nothing is shown.
                if (ItemsLoader.TryGetItem(itemID.ToString(), false, out ItemClass item))
                {
                    pd.ProductName._Text = item.Name;
                    pd.LoadItem(item);
                    (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(pd);
                }
            }
        }
        /// <summary>
        /// Runs once the window is shown. It applies branch and VAT settings to the header, then
        /// offers to restore a pending cache file left by an earlier unsaved invoice.
        /// </summary>
        private void Purchasesinvoice_Loaded(object sender, RoutedEventArgs e)
        {
            // An AllowedSuppliers list, presumably comma-separated, becomes an "ID IN (...)"
            // filter on the supplier picker. An empty setting leaves every supplier selectable.
            if (Settings.BranchCurrent.AllowedSuppliers.Length > 0)
                Supplier._ResultSelectFilter = "ID IN (" + Settings.BranchCurrent.AllowedSuppliers + ")";
            InvoID2._Text = "0";

            // The header Tax box shows the purchase VAT rate, or 0 when VAT is off for purchases.
            // Tax, SubTotal and Total are computed values and are made read-only.
            Tax._Text = Vat.OnPurchases ? Vat.VatPercent.ToString() : "0";
            Tax._IsReadOnly = SubTotal._IsReadOnly = Total._IsReadOnly = true;

            StartNew.Focus();
            // Each file in PurchasesCach is one unsaved invoice written by SaveCahe. If the user
            // declines to restore, a second prompt can delete the whole folder.
            if (Directory.Exists("PurchasesCach"))
            {
                var files = Directory.GetFiles("PurchasesCach");
                if (files.Count() > 0)
                {
                    string selecteditem = "";
                    if (msg.Confirm("هناك بيانات مسجله من قبل هل تود استرجعها", true))
                    {
                        // With several cache files, a selector lists their code, date and supplier
                        // taken from each file's header line. With exactly one file, the dialog is
                        // skipped.
                        if (files.Count() > 1)
                        {
                            DataTable tb = new DataTable();
                            tb.Columns.Add("ID", typeof(string));
                            tb.Columns.Add("Date", typeof(string));
                            tb.Columns.Add("Vendor", typeof(string));
                            tb.Columns.Add("guid", typeof(string));
                            tb.Columns.Add("n", typeof(int));
                            foreach (var item in files)
                            {
                                var fileHeader = File.ReadAllLines(item)[0].Split('|');
                                DataRow dr = tb.NewRow();
                                dr[0] = fileHeader[2];//ID
                                dr[1] = fileHeader[3];//Date
                                dr[2] = fileHeader[5];//Vendor
                                // The guid column is the file name with the folder prefix and
                                // ".txt" removed. The selector returns it in selecteditem so the
                                // path can be rebuilt below.
                                dr[3] = item.Replace("PurchasesCach\\", "").Replace(".txt", "");
                                dr[4] = 0;
                                tb.Rows.Add(dr);
                            }

                            // Cancelling the selector leaves selecteditem empty, and the restore
                            // stops without touching any file.
                            msg.Selector(tb, "Select From Cach", new List<string>() { "ID", "Date", "Vendor", "guid", "n" }, new List<TextAlignment>() { TextAlignment.Center, TextAlignment.Center, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center }, 4, 3, out int selected, out selecteditem, "ID", true);
                            if (selecteditem.Length == 0) return;
                        }
                        // Either the chosen file or, when only one exists, the first file in the
                        // folder.
                        string cacheFile = selecteditem.Length > 0 ? "PurchasesCach\\" + selecteditem + ".txt" : files.First();
                        var lines = File.ReadAllLines(cacheFile);
                        var header = lines[0].Split('|');
                        // A header with fewer than five fields is treated as unreadable, and the
                        // whole PurchasesCach folder is deleted after the error message.
                        if (header.Length < 5)
                        {
                            msg.MessageBox(TranslateExtension.Translate("errorLoading"), 10);
                            Directory.Delete("PurchasesCach", true);
                            return;
                        }
                        // The full path is kept in identifier, so later SaveCahe calls rewrite
                        // this same file and a save or discard deletes it.
                        identifier = cacheFile;
                        Search.Visibility = Visibility.Collapsed;
                        StartNew.Visibility = Visibility.Collapsed;
                        // Header fields follow SaveCahe's order: state, invoice type, invoice
                        // code, date, supplier id and supplier name. State and type are stored as
                        // their enum integers.
                        WindowState = (State)header[0].ToInt();
                        _PurchasesType = (PurchasesType)header[1].ToInt();
                        InvoID._Text = header[2];
                        Invodate._Text = header[3];
                        Supplier._ID = header[4].ToInt();
                        Supplier._Text = header[5];
                        HeaderGrid.IsEnabled = true;
                        // Columns are rebuilt for the restored invoice type before any row is
                        // filled, so the cost-based or discount-based columns exist.
                        Gridinit(true);
                        ItemsGrid._InitializeEdit(null, Autosize: false, false);
                        // The rows created by _InitializeEdit are removed, so grid row l below
                        // lines up with cache line l + 1.
                        ItemsGrid._dataSource.Rows.Clear();

                        for (int l = 0; l < lines.Count() - 1; l++)
                        {
                            var row = lines[l + 1].Split('|');
                            // Lines whose first field is 0 or empty are skipped. This includes the
                            // trailing empty grid row that SaveCahe also writes.
                            if (row[0].ToInt() != 0)
                            {
                                ItemsGrid.AddDataWithNewRow(row[0]);

                                if (ItemsLoader.TryGetItem(row[0], false, out ItemClass item))
                                {
                                    ItemsGrid._SetCellValue(l, "ItemID", item.ID.ToString());
                                    ItemsGrid._SetCellValue(l, "Name", item.Name);
                                    ItemsGrid._SetCellValue(l, "SalesPrice", item.SalesPrice.ToString());
                                    ItemsGrid._SetCellValue(l, "SalesPriceCopy", item.SalesPrice.ToString());
                                    ItemsGrid._SetCellValue(l, "Expirable", Convert.ToInt16(item.Expirable).ToString());
                                    ItemsGrid._SetCellValue(l, "Parts", item.Parts.ToString());
                                    ItemsGrid._SetCellValue(l, "Tax", item.Tax.ToString());
                                    ItemsGrid._SetCellValue(l, "trade_discount", item.TradeDiscount.ToString());
                                    ItemsGrid._SetCellValue(l, "ExtraDiscount", item.ExtraDiscount.ToString());
                                    ItemsGrid._SetCellValue(l, "ItemVatEnabled", item.IsVatEnabled ? "1" : "0");
                                    if (_PurchasesType == PurchasesType._ByCost)
                                    {
                                        ItemsGrid._SetCellValue(l, "CostPrice", item.CostPrice.HasValue ? item.CostPrice.ToString() : (item.SalesPrice * (100 - item.TradeDiscount) / 100 * (100 - item.ExtraDiscount) / 100 - item.Tax).ToString());
                                        ItemsGrid._SetCellValue(l, "CostPriceCopy", item.CostPrice.HasValue ? item.CostPrice.ToString() : (item.SalesPrice * (100 - item.TradeDiscount) / 100 * (100 - item.ExtraDiscount) / 100 - item.Tax).ToString());
                                    }
                                    ItemsGrid._SetCellValue(l, "VatPercent", (item.IsVatEnabled && Vat.OnPurchases ? Vat.VatPercent : 0).ToString());
                                    // Current stock for the item is summed from the cached work
                                    // table. Without matching rows, Compute yields DBNull,
                                    // TryParse fails and both values stay 0.
                                    double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + item.ID.ToString()).ToString(), out double workPacks);
                                    double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + item.ID.ToString()).ToString(), out double workUnits);
                                    ItemsGrid._SetCellValue(l, "WorkPacks", workPacks.ToString());
                                    ItemsGrid._SetCellValue(l, "Workunits", workUnits.ToString());
                                    // DataRow.SetAdded only works on an unchanged row, so
                                    // AcceptChanges comes first. The row then counts as Added,
                                    // which is the state the save paths look for on new lines.
                                    if (ItemsGrid._dataSource.Rows[l].RowState != DataRowState.Modified)
                                    {
                                        ItemsGrid._dataSource.Rows[l].AcceptChanges();
                                        ItemsGrid._dataSource.Rows[l].SetAdded();
                                    }
                                    // The cached quantities, expiry, discounts and bonus are set
                                    // after the item defaults, so the user's values replace them.
                                    ItemsGrid._SetCellValue(l, "Packs", row[1]);
                                    ItemsGrid._SetCellValue(l, "Units", row[2]);
                                    ItemsGrid._SetCellValue(l, "ExpiryDate", row[3]);
                                    ItemsGrid._SetCellValue(l, "trade_discount", row[4]);
                                    ItemsGrid._SetCellValue(l, "ExtraDiscount", row[5]);
                                    ItemsGrid._SetCellValue(l, "Bonus", row[6]);
                                }
                            }
                        }

                        // A blank row is appended for further entry and the caret is moved to its
                        // code column.
                        ItemsGrid.AddDataWithNewRow();
                        ItemsGrid.Focus();
                        ItemsGrid._MoveTextBox(ItemsGrid._Rows - 1, 0);
                        CalcTotal();
                    }
                    else
                    {
                        // Declining the restore does not delete the files unless the user confirms
                        // this second prompt.
                        if (msg.Confirm("هل تود حذف البينات المسجله"))
                            Directory.Delete("PurchasesCach", true);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the invoice in progress to a text file, overwriting the previous content. The
        /// Loaded handler reads the same format back.
        /// </summary>
        void SaveCahe()
        {
            if (!Directory.Exists("PurchasesCach"))
            {
                Directory.CreateDirectory("PurchasesCach");
            }
            StringBuilder sb = new StringBuilder();
            // Header line: state|type|invoice code|date|supplier id|supplier name. Enum values are
            // written as integers.
            sb.AppendLine((int)WindowState + "|" + (int)_PurchasesType + "|" + InvoID._Text + "|" + Invodate._Text + "|" + Supplier._ID + "|" + Supplier._Text);
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                // One line per grid row:
                // ItemID|Packs|Units|ExpiryDate|trade_discount|ExtraDiscount|Bonus. The restore
                // loop reads the fields by these positions, so the order must match on both sides.
                var rowdata = ItemsGrid._GetCellValue(i, "ItemID") + "|" + ItemsGrid._GetCellValue(i, "Packs") + "|" + ItemsGrid._GetCellValue(i, "Units") + "|" + ItemsGrid._GetCellValue(i, "ExpiryDate") + "|" + ItemsGrid._GetCellValue(i, "trade_discount") + "|" + ItemsGrid._GetCellValue(i, "ExtraDiscount") + "|" + ItemsGrid._GetCellValue(i, "Bonus");
                sb.Append(rowdata);
                sb.Append("\n");
            }
            // A restored session holds a full path ending in .txt. A new session holds only the
            // GUID, so the folder and extension are added.
            if (identifier.Contains(".txt"))
                File.WriteAllText(identifier, sb.ToString());
            else
                File.WriteAllText("PurchasesCach\\" + identifier + ".txt", sb.ToString());
        }
        /// <summary>
        /// Enter in the date box moves focus on to the supplier picker.
        /// </summary>
        private void Invodate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Supplier.Focus();
            }
        }
        /// <summary>
        /// Enter in the invoice code box. In Edit mode it starts a search by code. In New mode it
        /// warns when the code is already used and then moves on to the date.
        /// </summary>
        private void InvoID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // During a search, a non-empty code calls LoadInvo, and focus moves on whether or
                // not the search finds anything.
                if (WindowState == State.Edit)
                {
                    if (!string.IsNullOrEmpty(InvoID._Text)) LoadInvo(InvoID._Text);
                    Invodate.Textbox.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(InvoID._Text))
                {
                    // In New mode the code is looked up in PurchaseInvoices. The reply arrives
                    // through Results, while focus has already moved to the date box.
                    if (WindowState == State.New)
                    {
                        IdeaBulkSql _Bulk = new IdeaBulkSql();
                        if (_Bulk.OpenConnection())
                        {
                            _Bulk.Get("select inv_code from PurchaseInvoices where inv_code='" + SqlText(InvoID._Text) + "'");
                            _Bulk.Results += delegate (object s2, ResultsEventArgs e2)
                            {
                                Dispatcher.BeginInvoke(new Action(delegate ()
                                {
                                    if (e2.Result.IsSuccessful)
                                    {
                                        if (e2.Result.Gets[0].Table.Rows.Count > 0)
                                        {
                                            // An existing invoice with this code asks whether to
                                            // reuse the number. Declining sends focus back to the
                                            // code box, and a failed query does the same.
                                            if (!msg.Confirm("تم ادخال فاتوره سابقه لهذا الرقم \n هل تريد استخدام هذا الرقم لفاتوره اخرى")) InvoID.Textbox.Focus();
                                        };
                                    }
                                    else
                                    {
                                        InvoID.Textbox.Focus();
                                    }
                                }));
                            };
                            _Bulk.Execute("", "", false, true, false, null, "");
                            // Focus moves to the date right away instead of waiting for the
                            // duplicate check.
                            Invodate.Textbox.Focus();
                            return;
                        }
                        else
                        {
                            IdeaMessage msg = new IdeaMessage();
                            msg.MessageBox("Faild To Connect To Server");
                            InvoID.Textbox.Focus();
                            return;
                        }
                    }
                    // In any other mode, a filled code simply moves focus to the date. An empty
                    // code keeps focus on the code box.
                    Invodate.Textbox.Focus();
                    return;
                }
                else
                {
                    InvoID.Textbox.Focus();
                    return;
                }
            }
        }
        /// <summary>
        /// Runs after a grid row's value changes. It moves the screen into a "dirty" mode,
        /// refreshes the totals and, for a new invoice, saves the cache.
        /// </summary>
        private void ItemsGrid_OnRowValueChanged(int newRowID)
        {
            // With more than one row, at least one has been edited. Any state before Saved becomes
            // InvNewNewItem, and Saved or later, which includes Edit, Loaded and EditLoaded,
            // becomes InvUpdate.
            if (ItemsGrid._Rows > 1)
            {
                if (WindowState < State.Saved)
                {
                    WindowState = State.InvNewNewItem;
                }
                else
                {
                    WindowState = State.InvUpdate;
                }
            }
            CalcTotal();
            // The cache is only written while the edited row is not the last one, so typing in the
            // trailing blank row does not rewrite the file.
            if (WindowState == State.InvNewNewItem && ItemsGrid._SelectedRow < ItemsGrid._Rows - 1) SaveCahe();
        }
        /// <summary>
        /// Refreshes the footer totals from the grid's computed columns. Total adds VAT and the
        /// extra charge and subtracts the extra discount, and GainPerc compares the sales value
        /// with cost.
        /// </summary>
        public void CalcTotal()
        {
            // DataTable.Compute returns DBNull when no row has a value. Its empty string makes
            // TryParse fail, which leaves subtotal and vattotal at 0.
            double.TryParse(ItemsGrid._dataSource.Compute("Sum(TotalCost)", "").ToString(), out double subtotal);
            double.TryParse(ItemsGrid._dataSource.Compute("Sum(VatValue)", "").ToString(), out double vattotal);
            SubTotal._Text = subtotal.ToString("0.00");
            // The sales value counts bonus quantities. When VAT applies to sales, the sales VAT is
            // added so it matches the VAT-inclusive Total it is compared with.
            var totalItemsValueBySales = ItemsGrid._dataSource.Compute("Sum(SalesValue)", "").ToDouble();
            if (Vat.OnSales)
            {
                totalItemsValueBySales += ItemsGrid._dataSource.Compute("Sum(SalesVatValue)", "").ToDouble();
            }
            SalesValue._Text = totalItemsValueBySales.ToString(IdeaSettings.NumberFormat);
            VatTotal._Text = vattotal.ToString("0.00");
            // Example: subtotal 800, VAT 112, extra charge 10 and extra discount 22 give a Total
            // of 900.
            Total._Text = (subtotal + vattotal + ExtraCharge._Text.ToDouble() - ExtraDiscount._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
            // A zero sales value would divide by zero below, so the margin shows 0 instead.
            if (totalItemsValueBySales == 0)
            {
                GainPerc._Text = "0";
                return;
            }
            // The margin is read back from the formatted Total or SubTotal text. Example: sales
            // value 1000 and subtotal 800, with no VAT on sales, give (1000 - 800) / 1000 * 100 =
            // 20.
            if(Vat.OnSales)
                GainPerc._Text = (((totalItemsValueBySales - Total._Text.ToDouble()) / totalItemsValueBySales) * 100).ToString(IdeaSettings.NumberFormat);
            else
                GainPerc._Text = (((totalItemsValueBySales - SubTotal._Text.ToDouble()) / totalItemsValueBySales) * 100).ToString(IdeaSettings.NumberFormat);
        }
        /// <summary>
        /// Lets the grid's caret skip cells that do not apply. Column 3 (Units) is skipped when the
        /// item has Parts 1, and columns 9 and 10 (ExpiryDate, BatchNumber in both Gridinit
        /// layouts) are skipped for non-expirable items.
        /// </summary>
        private void ItemsGrid_OntextBoxMoveing(int rowID, int ColumnID, ref bool cancel)
        {
            if (ColumnID == 3)
                if (ItemsGrid._GetCellValue(rowID, "Parts") == "1")
                    cancel = true;
            if (ColumnID == 9)
                if (ItemsGrid._GetCellValue(rowID, "Expirable") == "0")
                    cancel = true;
            if (ColumnID == 10)
                if (ItemsGrid._GetCellValue(rowID, "Expirable") == "0")
                    cancel = true;
        }
        /// <summary>
        /// Validates a cell when Enter is pressed. Setting cancel keeps the caret in the cell. The
        /// code column is also where an item id or search text turns into a filled row.
        /// </summary>
        void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            IdeaTextColumn Clmn = ItemsGrid.Columns[ColumnID] as IdeaTextColumn;

            // Batch and expiry checks only apply to items marked Expirable "1".
            if (ItemsGrid._GetCellValue(rowID, "Expirable") == "1")
            {
                if (Clmn.columnIdentifier == "BatchNumber")
                {
                    // A batch number shorter than 4 characters is rejected. One longer than 25
                    // characters is cut to its first 25 in the cell, but entry still proceeds.
                    if (text.Length < 4)
                    {
                        msg.MessageBox(TranslateExtension.Translate("batchNumberNotValid"));
                        cancel = true;
                    }
                    if (text.Length > 25) ItemsGrid._SetCellValue(rowID, ColumnID, text.Substring(0, 25));
                }
                if (Clmn.columnType == ColumnType.DateTime)
                {
                    if (DateTime.TryParse(text, out DateTime expiry))
                    {
                        // An expiry before the logical business date is refused outright. One
                        // inside the AllowedPurchasingValidityMonthes window only asks for
                        // confirmation.
                        if (expiry < IdeaSettings.LogicalTime)
                        {
                            cancel = true;
                            msg.MessageBox("Please Enter valid ExpiryDate");
                            return;
                        }
                        else if (expiry.AddMonths(-Settings.AllowedPurchasingValidityMonthes) < IdeaSettings.LogicalTime)
                        {
                            // The prompt rounds the remaining time up to months. Example: 75 days
                            // left gives 75 / 30 = 2 (integer division), plus 1, so 3 months are
                            // shown.
                            if (!msg.Confirm("التاريخ المدخل للصنف متبقى على انتهاء صلاحيته " + (((expiry - IdeaSettings.LogicalTime).Days / 30) + 1) + " شهر\nهل تود فى الاستمرار؟"))
                            {
                                cancel = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        cancel = true;
                        msg.MessageBox("Please Enter valid ExpiryDate");
                        return;
                    }
                }
            }

            // The code column is the only Selector column that users edit. Entering it needs the
            // item cache to be loaded.
            if (Clmn.columnType == ColumnType.Selector)
            {
                if (ItemsLoader.IsLoaded)
                {
                    // An empty code opens the item search dialog. A picked id replaces the text,
                    // and if nothing is picked the text stays empty and the entry is cancelled
                    // below.
                    if (string.IsNullOrEmpty(text))
                    {
                        var gt = new IdeaSearchControle();
                        gt.ShowDialog();
                        if (gt._SelectedID != 0)
                        {
                            text = gt._SelectedID.ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        // An unknown code cancels the entry, so the row keeps its previous
                        // content.
                        if (ItemsLoader.TryGetItem(text, false, out ItemClass item))
                        {
                            ItemsGrid._SetCellValue(rowID, "ItemID", item.ID.ToString());
                            ItemsGrid._SetCellValue(rowID, "Name", item.Name);
                            ItemsGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString());
                            ItemsGrid._SetCellValue(rowID, "SalesPriceCopy", item.SalesPrice.ToString());
                            ItemsGrid._SetCellValue(rowID, "Expirable", Convert.ToInt16(item.Expirable).ToString());
                            ItemsGrid._SetCellValue(rowID, "Parts", item.Parts.ToString());
                            ItemsGrid._SetCellValue(rowID, "Tax", item.Tax.ToString());
                            ItemsGrid._SetCellValue(rowID, "ItemVatEnabled", item.IsVatEnabled ? "1" : "0");
                            if (item.ExpiryDate.Year != 1)
                                ItemsGrid._SetCellValue(rowID, "ExpiryDate", item.ExpiryDate.ToString("yyyy/MM"));
                            // Unlike the "I" shortcut, an item without a batch number leaves the
                            // cell's existing batch number alone.
                            if (item.BatchNumber != null)
                                ItemsGrid._SetCellValue(rowID, "BatchNumber", item.BatchNumber);
                            if (!item.CostPrice.HasValue)
                            {
                                ItemsGrid._SetCellValue(rowID, "trade_discount", item.TradeDiscount.ToString());
                                ItemsGrid._SetCellValue(rowID, "ExtraDiscount", item.ExtraDiscount.ToString());
                            }
                            else
                            {
                                ItemsGrid._SetCellValue(rowID, "trade_discount", item.SalesPrice != 0 ? ((item.SalesPrice - item.CostPrice) / item.SalesPrice * 100).ToString() : "0");
                                ItemsGrid._SetCellValue(rowID, "ExtraDiscount", "0");
                            }
                            if (_PurchasesType == PurchasesType._ByCost)
                            {
                                ItemsGrid._SetCellValue(rowID, "CostPrice", item.CostPrice.HasValue ? item.CostPrice.ToString() : (item.SalesPrice * (100 - item.TradeDiscount) / 100 * (100 - item.ExtraDiscount) / 100 - item.Tax).ToString());
                                ItemsGrid._SetCellValue(rowID, "CostPriceCopy", item.CostPrice.HasValue ? item.CostPrice.ToString() : (item.SalesPrice * (100 - item.TradeDiscount) / 100 * (100 - item.ExtraDiscount) / 100 - item.Tax).ToString());
                            }
                            ItemsGrid._SetCellValue(rowID, "VatPercent", (item.IsVatEnabled && Vat.OnPurchases ? Vat.VatPercent : 0).ToString());
                            double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + item.ID.ToString()).ToString(), out double workPacks);
                            double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + item.ID.ToString()).ToString(), out double workUnits);
                            ItemsGrid._SetCellValue(rowID, "WorkPacks", workPacks.ToString());
                            ItemsGrid._SetCellValue(rowID, "Workunits", workUnits.ToString());
                            // As in the cache restore, an unchanged row is accepted and marked
                            // Added, so the edit save inserts it. A row already Modified, meaning
                            // one loaded from the database, keeps its state.
                            if (ItemsGrid._dataSource.Rows[rowID].RowState != DataRowState.Modified)
                            {
                                ItemsGrid._dataSource.Rows[rowID].AcceptChanges();
                                ItemsGrid._dataSource.Rows[rowID].SetAdded();
                            }
                        }
                        else { cancel = true; return; }
                    }
                    else
                    {
                        // Reached when the code is still empty after the search dialog. Cancelling
                        // keeps the caret in the cell.
                        cancel = true;
                        return;
                    }
                }
                else
                {
                    // While items are still loading, the lookup is not attempted and cancel is
                    // left false.
                    IdeaMessage msg = new IdeaMessage();
                    msg.MessageBox("Please Wait Items Loading..");
                }
            }
        }

        /// <summary>
        /// Starts a new invoice: it can fetch the next invoice number, asks for the invoice type,
        /// then opens the header for entry with today's logical date.
        /// </summary>
        private void StartNew_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsLoader.IsLoaded)
            {
                // IDENT_CURRENT returns the last identity value issued for PurchaseInvoices, so if
                // it is 120 the suggested code is 121. An empty result falls back to "1". The
                // reply is asynchronous, so SelectType may already be showing.
                if (Settings.AutomaticPurchaseInvoiceNumber)
                {
                    IdeaBulkSql _Bulk = new IdeaBulkSql(false);
                    if (_Bulk.OpenConnection())
                    {
                        _Bulk.Get("SELECT IDENT_CURRENT('PurchaseInvoices') + 1 AS NextIdentityValue");
                        _Bulk.Results += delegate (object s2, ResultsEventArgs e2)
                        {
                            Dispatcher.BeginInvoke(new Action(delegate ()
                            {
                                if (e2.Result.IsSuccessful)
                                {
                                    if (e2.Result.Gets[0].Table.Rows.Count > 0)
                                    {
                                        InvoID.Textbox.Text = e2.Result.Gets[0].Table.Rows[0][0].ToString();
                                    }
                                    else
                                    {
                                        InvoID.Textbox.Text = "1";
                                    }
                                }
                            }));
                        };
                        _Bulk.Execute();
                    }
                    else
                    {
                        IdeaMessage msg = new IdeaMessage();
                        msg.MessageBox("Faild To Connect To Server");
                    }
                }
                // Cancelling the type selector leaves the window in its idle state with the Start
                // and Search buttons still visible.
                if (SelectType())
                {
                    Search.Visibility = Visibility.Collapsed;
                    WindowState = State.New;
                    StartNew.Visibility = Visibility.Collapsed;
                    HeaderGrid.IsEnabled = true;
                    // The date is written as dd/MM/yyyy, the text that ExitButton later parses
                    // with DateTime.Parse.
                    Invodate._Text = IdeaSettings.LogicalTime.ToString("dd/MM/yyyy");
                    InvoID.Textbox.Focus();
                }
            }
            else
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("Items was not loaded yet");
            }
        }
        /// <summary>
        /// Exit button. Depending on WindowState it closes the window, discards the header, saves a
        /// new invoice, or posts the edits to a loaded one.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            switch (WindowState)
            {
                // Only an idle window closes. Every other state returns to idle first, or saves.
                case State.None:
                    Close();
                    break;
                // A started invoice with no edited rows is discarded without a prompt.
                case State.New:
                    RestHeader();
                    break;
                // New invoice with edited rows. EndPurchaseWindow shows the total, and its
                // DontSave and Save flags decide between discarding and saving. If neither is set,
                // nothing happens.
                case State.InvNewNewItem:
                    {
                        var endWindow = new windows.EndPurchaseWindow();
                        endWindow.AmmountText.Text = Total._Text;
                        endWindow.ShowDialog();
                        // Discarding resets the screen and deletes this session's cache file,
                        // whichever of the two identifier forms it uses.
                        if (endWindow.DontSave)
                        {
                            RestHeader();
                            if (identifier.Contains(".txt"))
                            {
                                File.Delete(identifier);
                            }
                            else
                                File.Delete("PurchasesCach\\" + identifier + ".txt");
                            return;
                        }
                        if (endWindow.Save)
                        {
                            // The header must be complete, changed cost prices must be confirmed
                            // (cost-based type only), and an employee must be identified. Failing
                            // any of these returns with the invoice still on screen.
                            if (!ValidateHeader()) return;
                            if (_PurchasesType == PurchasesType._ByCost)
                            {
                                if (VaildedCostPrice() == false) return;
                            }
                            int EmployeeId = Functions.GetEmployeeID();
                            if (EmployeeId == -1)
                            {
                                return;
                            }
                            string supplierShortName = "";

                            bool SendToBag = false;

                            // The supplier id is the fallback short name used on labels if the
                            // ShortName lookup below fails or returns no row.
                            supplierShortName = Supplier._ID.ToString();

                            int InvoiceID = 0;

                            // With labels enabled and confirmed, each saved item that has
                            // BarcodePrint also gets a LabelsBag row, and the supplier's ShortName
                            // is fetched inside a please-wait window to tag those rows.
                            if (Settings.LabelsEnabled && msg.Confirm("أرسل الاصناف الى حقيبه اللواصق ؟"))
                            {
                                SendToBag = true;
                                IdeaBulkSql bulk = new IdeaBulkSql(true, true);
                                if (bulk.OpenConnection())
                                {
                                    bulk.Get(string.Format("Select ShortName From Suppliers Where ID={0}", Supplier._ID));
                                    msg.PleasewaitShow(delegate (PleaseWaitWindow q)
                                    {
                                        bulk.Results += delegate (object s1, ResultsEventArgs e1)
                                        {
                                            if (!e1.Result.IsSuccessful) return;
                                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                                            {

                                                supplierShortName = e1.Result.Gets[0].Table.Rows[0]["ShortName"].ToString();
                                            }
                                        };
                                        bulk.Execute("", "", false, true, false, null, "", 0);
                                    },
                                    delegate (PleaseWaitWindow q)
                                    {
                                    });
                                }
                            }
                            IdeaMessage waitMessage = new IdeaMessage();
                            // Pre-check before any statement is built. Every row with an item
                            // needs a parseable, not-yet-past expiry when it is expirable, and a
                            // non-zero sales price. The first failing row gets the caret and the
                            // save stops.
                            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "ItemID")))
                                {
                                    string exp = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                    string expirable = ItemsGrid._GetCellValue(i, "Expirable");
                                    string salesprice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                    if (expirable == "1")
                                    {
                                        if (DateTime.TryParse(exp, out DateTime expiry))
                                        {
                                            if (expiry < IdeaSettings.LogicalTime)
                                            {
                                                ItemsGrid._MoveTextBox(i, 0);

                                                msg.MessageBox("Please Enter valid ExpiryDate");
                                                return;
                                            }
                                            IdeaAdo.FormatSimpleDate(expiry);
                                        }
                                        else
                                        {
                                            ItemsGrid._MoveTextBox(i, 0);

                                            msg.MessageBox("Please Enter valid ExpiryDate");
                                            return;
                                        }
                                    }
                                    double.TryParse(salesprice, out double sp);
                                    if (sp == 0)
                                    {
                                        ItemsGrid._MoveTextBox(i, 0);
                                        msg.MessageBox("Some Rows Need To Be Vaild");
                                        return;
                                    }
                                }
                            }
                            DataRow[] returnedRows = ItemsGrid._dataSource.Select("return = 1");
                            double subtotal = 0;
                            double vatValue = 0;
                            foreach (var item in returnedRows)
                            {
                                subtotal += item.Field<double>("TotalCost");
                                vatValue += item.Field<double>("VatValue");
                            }
                            // One transactional batch named "Purchase Save" carries all stock,
                            // cost, invoice and line statements, which are committed together in
                            // the please-wait step.
                            IdeaBulkSql _Bulk = new IdeaBulkSql(true, useTransaction: true, identifier: "Purchase Save");
                            if (_Bulk.OpenConnection())
                            {
                                string itemsIdForWork = "";
                                // First pass: stock and cost statements for each row with an item.
                                for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                {
                                    var strItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                                    var strExpiry = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                    if (!string.IsNullOrEmpty(strItemCode))
                                    {
                                        // Quantity in packs: packs plus units divided by parts.
                                        // Example: 3 packs, 4 units and 8 parts give 3.5. With 0
                                        // units and 0 parts, 0/0 is NaN and is reset to 0.
                                        var packs = double.Parse(ItemsGrid._GetCellValue(i, "packs")) + double.Parse(ItemsGrid._GetCellValue(i, "Units")) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                        if (double.IsNaN(packs)) packs = 0;
                                        var CostPrice = ItemsGrid._GetCellValue(i, "CostPrice").ToDouble();
                                        var _Bonus = ItemsGrid._GetCellValue(i, "bonus").ToInt();
                                        // The new average cost comes from
                                        // dbo.GetItemNewAverageCost2 with item, pack quantity,
                                        // cost and bonus. The statement also sets the last vendor,
                                        // purchase time and cost, resets reorder flags, and for
                                        // the cost-based type stores CostPrice on itemswork.
                                        _Bulk.Exec(string.Format("Update Itemswork Set AverageCost=dbo.GetItemNewAverageCost2({0}, {1}, {2}, {3}){4}, LastVendor={5}, ReOrderVisible=1, ReorderDifficult=0, ReOrderStatus=Null, LastPurchased='<LocalTime>', LastPurchaseCost={6}, DateModified='<LocalTime>' Where itemID={7}", strItemCode, packs, CostPrice, _Bonus, _PurchasesType == PurchasesType._ByCost ? ", CostPrice = " + ItemsGrid._GetCellValue(i, "CostPrice").ToDouble().ToString() : "", Supplier._ID, ItemsGrid._GetCellValue(i, "CostPrice"), strItemCode));
                                        // Non-expirable items go into the default store without an
                                        // expiry. Expirable ones use the overload that takes the
                                        // expiry date and batch number. Bonus is added to packs in
                                        // both.
                                        if (ItemsGrid._GetCellValue(i, "Expirable") == "0")
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(strItemCode), ItemsGrid._GetCellValue(i, "Packs").ToInt() + ItemsGrid._GetCellValue(i, "bonus").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchases, ItemsGrid._GetCellValue(i, "Parts").ToInt(), Workable: true, Supplier._ID, EmployeeId);
                                        }
                                        else
                                        {
                                            if (DateTime.TryParse(strExpiry, out DateTime expiry))
                                            {
                                                if (expiry < IdeaSettings.LogicalTime)
                                                {
                                                    ItemsGrid._MoveTextBox(i, 0);

                                                    msg.MessageBox("Please Enter valid ExpiryDate");
                                                    return;
                                                }
                                                IdeaAdo.FormatSimpleDate(expiry);
                                            }
                                            else
                                            {
                                                ItemsGrid._MoveTextBox(i, 0);

                                                msg.MessageBox("Please Enter valid ExpiryDate");
                                                return;
                                            }
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(strItemCode), ItemsGrid._GetCellValue(i, "Packs").ToInt() + ItemsGrid._GetCellValue(i, "bonus").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchases, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(strExpiry), Workable: true, Supplier._ID, EmployeeId, -1, ItemsGrid._GetCellValue(i, "BatchNumber"));
                                        }
                                        // Each posted item id is collected, comma-terminated, for
                                        // the Work refresh query after Commit.
                                        itemsIdForWork += strItemCode + ",";
                                    }
                                }
                                // Invoice header insert with SalesReturn 1, the invoice type as 1
                                // for cost-based and 0 otherwise, the amount from
                                // EndPurchaseWindow, and this session's _GUID. It comes before the
                                // line statements that carry the <LastInsertedID> token.
                                _Bulk.Exec("Insert Into PurchaseInvoices (Settled,extracharge,extradiscount,AmountAdjustment,inv_code,inv_date,InvoiceType,SalesReturn,SubTotal, VatValue, Total, vendor_id,TotalTaxless, CreatedBy, LastEditEmplyeeID, GUID, xMemo) Values(0," + ExtraCharge._Text + ", " + ExtraDiscount._Text + ", " + endWindow.AmmountText.Text + ", '" + SqlText(InvoID._Text) + "', " + IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text)) + ", " + (_PurchasesType == PurchasesType._ByCost ? "1" : "0") + ", 1," + SubTotal._Text + ", " + VatTotal._Text + ", " + Total._Text + ", " + Supplier._ID + "," + SubTotal._Text + ", " + Users.CurrentUser.Id + ", " + EmployeeId + ", '" + _GUID + "', '" + SqlText(MemoTextbox._Text) + "')");
                                // Second pass: one PurchaseItems line per row with an item, added
                                // with Then and linked to the invoice through the <LastInsertedID>
                                // token. The expiry is written as NULL unless the item is
                                // expirable.
                                for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                {
                                    var strItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                                    if (!string.IsNullOrEmpty(strItemCode))
                                    {
                                        var bonus = ItemsGrid._GetCellValue(i, "bonus");
                                        var costPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                        var strExpiry = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                        var expirydate = "NULL";
                                        var expirable = ItemsGrid._GetCellValue(i, "Expirable");
                                        var extraDiscount = ItemsGrid._GetCellValue(i, "ExtraDiscount");
                                        var packs = ItemsGrid._GetCellValue(i, "packs");
                                        var salesprice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                        var tax = ItemsGrid._GetCellValue(i, "tax");
                                        var tradediscount = ItemsGrid._GetCellValue(i, "trade_discount");
                                        var units = ItemsGrid._GetCellValue(i, "Units");
                                        if (expirable == "1")
                                        {
                                            if (DateTime.TryParse(strExpiry, out DateTime expiry))
                                            {
                                                if (expiry < IdeaSettings.LogicalTime)
                                                {
                                                    ItemsGrid._MoveTextBox(i, 0);

                                                    msg.MessageBox("Please Enter valid ExpiryDate");
                                                    return;
                                                }
                                                expirydate = IdeaAdo.FormatSimpleDate(expiry);
                                            }
                                            else
                                            {
                                                ItemsGrid._MoveTextBox(i, 0);

                                                msg.MessageBox("Please Enter valid ExpiryDate");
                                                return;
                                            }
                                        }
                                        ItemsLoader.TryGetItem(strItemCode, false, out ItemClass item);
                                        _Bulk.Then("INSERT INTO PurchaseItems (bonus, CostPrice, expirydate, ExtraDiscount, inv_id, item_id, packs, sprice, tax, trade_discount, units, VatPercent, BatchNumber) VALUES (" + bonus + ", " + costPrice + "," + expirydate + ", " + extraDiscount + ", <LastInsertedID>, " + strItemCode + "," + packs + ", " + salesprice + ", " + tax + ", " + tradediscount + ", " + units + ", " + ItemsGrid._GetCellValue(i, "VatPercent") + ", '" + SqlText(ItemsGrid._GetCellValue(i, "BatchNumber")) + "')");
                                        if (SendToBag && item.BarcodePrint)
                                        {
                                            // The label count is packs plus bonus, plus 1 when
                                            // there are loose units. Example: 3 packs, 1 bonus and
                                            // 2 units give 5. The label code is the item id plus
                                            // 100000, so item 42 becomes 100042.
                                            _Bulk.Then("[Work]INSERT INTO LabelsBag (ExpiryDate, InvID, Packs, PCode, SalesPrice, VendorID, ItemName, InvoiceMemo, InvoiceRefrence, VendorName, InvoiceRef2, EANBarCode, ItemMemo, GuarantyInfo, ItemDescription, ItemCategory, PartPrice) VALUES (" + expirydate + ", <LastInsertedID>, " + ((packs.ToInt() + bonus.ToInt()) + (units.ToInt() == 0 ? 0 : 1)) + ", " + (int.Parse(strItemCode) + 100000) + ", " + salesprice + ", '" + SqlText(supplierShortName) + "', N'" + SqlText(ItemsGrid._GetCellValue(i, "Name")) + "', '', '" + SqlText(InvoID._Text) + "', '" + SqlText(Supplier._Text) + "', '" + SqlText(InvoID2._Text) + "', '', '" + SqlText(item.xMemo) + "', '" + SqlText(item.GuarantyInfo) + "', '" + SqlText(item.Description) + "', '" + SqlText(item.CategoryName) + "', " + salesprice + ")");
                                        }
                                    }
                                }

                                // The commit and execution run inside the first delegate given to
                                // PleasewaitShow. The second delegate is empty.
                                waitMessage.PleasewaitShow(delegate (PleaseWaitWindow w)
                                {
                                    // The result is handled on the UI thread. Abort and success
                                    // both clear the cache, offer the label window, reset the
                                    // screen and reload items and recipes. Any other result only
                                    // shows the error and keeps the invoice on screen.
                                    _Bulk.Results += delegate (object s2, ResultsEventArgs e2)
                                    {
                                        Dispatcher.BeginInvoke(new Action(async () =>
                                        {
                                            // An aborted result shows the
                                            // bulkOperationExecutedBefore message and is then
                                            // treated like a completed save.
                                            if (e2.Result.Abort)
                                            {
                                                try
                                                {
                                                    if (identifier.Contains(".txt"))
                                                    {
                                                        File.Delete(identifier);
                                                    }
                                                    else
                                                        File.Delete("PurchasesCach\\" + identifier + ".txt");
                                                }
                                                catch (Exception) { }

                                                msg.MessageBox(TranslateExtension.Translate("bulkOperationExecutedBefore"));
                                                if (!SendToBag)
                                                {
                                                    windows.LabalBag labalBag = new windows.LabalBag();
                                                    if (labalBag.LoadLabels(InvoiceID, true))
                                                        labalBag.ShowDialog();
                                                }
                                                RestHeader();
                                                await ItemsLoader.LoadItemsAsync();
                                                await Recipes.LoadFromDBAsync();
                                            }
                                            else if (e2.Result.IsSuccessful)
                                            {
                                                // After a successful save, the last Get result holds
                                                // the fresh Work rows for the posted items. It
                                                // updates the local work cache and is announced to
                                                // other clients as JSON prefixed with "works".
                                                if (itemsIdForWork.Length > 0)
                                                {
                                                    if(e2.Result.Gets[e2.Result.Gets.Count-1].Table.Rows.Count > 0)
                                                    {
                                                        CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count-1].Table);
                                                        var announceMsg = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count-1].Table) ?? "";
                                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works"+ announceMsg, Settings.BranchCurrent.LoginName);
                                                    }
                                                    
                                                }
                                                // Cache deletion errors are ignored so a missing
                                                // file cannot stop the post-save steps.
                                                try
                                                {
                                                    if (identifier.Contains(".txt"))
                                                    {
                                                        File.Delete(identifier);
                                                    }
                                                    else
                                                        File.Delete("PurchasesCach\\" + identifier + ".txt");
                                                }
                                                catch (Exception) { }
                                                // Without the labels-bag step, the label window is
                                                // shown only when LoadLabels returns true.
                                                if (!SendToBag)
                                                {
                                                    windows.LabalBag labalBag = new windows.LabalBag();
                                                    if (labalBag.LoadLabels(InvoiceID, true))
                                                        labalBag.ShowDialog();
                                                }
                                                // Resetting first and then reloading items and
                                                // recipes gives the next invoice fresh prices and
                                                // stock.
                                                RestHeader();
                                                await ItemsLoader.LoadItemsAsync();
                                                await Recipes.LoadFromDBAsync();
                                            }
                                            else
                                            {
                                                msg.MessageBox("Error \n " + e2.Result.LastErrorMessage, 10);
                                            }
                                        }
                                        ));
                                    };
                                    _Bulk.Commit();
                                    // The Work refresh is only requested when at least one item
                                    // was posted. Substring removes the trailing comma, so
                                    // "12,15," becomes "12,15".
                                    if (itemsIdForWork.Length > 0)
                                        _Bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");

                                    // The final Execute selects the new invoice's ID by _GUID and
                                    // passes the row count, never less than 20.
                                    _Bulk.Execute(@"Select ID From PurchaseInvoices Where GUID='" + _GUID + "'", "Recipes", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                                },
                                delegate (PleaseWaitWindow w)
                                {
                                });
                            }
                        }
                    }
                    break;
                // Loaded invoice after editing. It reconciles the companion return invoice,
                // reverses and reposts stock and cost for changed rows, updates the header, then
                // updates or inserts its lines.
                case State.InvUpdate:
                    {
                        var endWindow = new windows.EndPurchaseWindow();
                        endWindow.AmmountText.Text = Total._Text;
                        endWindow.ShowDialog();
                        // Discarding an edit only resets the screen. No cache file exists for
                        // edits.
                        if (endWindow.DontSave)
                        {
                            RestHeader();
                            return;
                        }
                        if (endWindow.Save)
                        {
                            IdeaBulkSql _Bulk = new IdeaBulkSql(true, useTransaction: true);
                            if (!ValidateHeader()) return;
                            if (_PurchasesType == PurchasesType._ByCost)
                            {
                                if (VaildedCostPrice() == false) return;
                            }
                            int EmployeeId = Functions.GetEmployeeID();
                            if (EmployeeId == -1)
                            {
                                return;
                            }
                            // Returned rows without a return invoice create one. It uses the code
                            // prefixed with "~", SalesReturn 2, and totals negated from the rows
                            // flagged return = 1. Its new id is taken from the Results handler.
                            if (RetunTicketID == 0 && ItemsGrid._dataSource.Select("return = 1").Count() > 0)
                            {
                                if (_Bulk.OpenConnection())
                                {
                                    DataRow[] returnedRows = ItemsGrid._dataSource.Select("return = 1");
                                    double subtotal = 0;
                                    double vatValue = 0;
                                    double total = 0;
                                    foreach (var item in returnedRows)
                                    {
                                        subtotal += item.Field<double>("TotalCost");
                                        vatValue += item.Field<double>("VatValue");
                                    }
                                    // Example: returned rows with TotalCost 30 and VatValue 4.2
                                    // give a total of 34.2, which is stored as -34.2 in
                                    // AmountAdjustment and Total.
                                    total = subtotal + vatValue;
                                    _Bulk.Exec("insert into PurchaseInvoices (Settled,extracharge,extradiscount,AmountAdjustment,inv_code,inv_date,InvoiceType,SalesReturn,SubTotal, VatValue, Total, vendor_id,TotalTaxless, CreatedBy, xMemo) Values(0, 0, 0, " + (-total) + ", '~" + SqlText(InvoID._Text) + "', " + IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text)) + ", " + (_PurchasesType == PurchasesType._ByCost ? "1" : "0") + ", 2,"+ (-subtotal) + ", " + (-vatValue) + ", " + (-total) + ", " + Supplier._ID + "," + (-subtotal) + ", " + Users.CurrentUser.Id + ", '" + SqlText(MemoTextbox._Text) + "')");
                                    _Bulk.Results += delegate (object s, ResultsEventArgs e1)
                                    {
                                        RetunTicketID = (ulong)e1.Result.Execs[0].LastInsertedID;
                                    };
                                    _Bulk.Execute();
                                }
                            }
                            else if (RetunTicketID > 0 && ItemsGrid._dataSource.Select("return = 1").Count()==0)
                            {
                                // A return invoice with no returned rows left is deleted together
                                // with its PurchaseItems lines, and the id is cleared.
                                if (_Bulk.OpenConnection(true))
                                {
                                    _Bulk.Exec("Delete from PurchaseInvoices where id="+ RetunTicketID);
                                    _Bulk.Exec("DELETE FROM PurchaseItems WHERE inv_id=" + RetunTicketID);
                                    _Bulk.Execute();
                                    RetunTicketID = 0;
                                }
                            }
                            else if (RetunTicketID > 0 && ItemsGrid._dataSource.Select("return = 1").Count() > 0)
                            {
                                // With both a return invoice and returned rows, its negated
                                // totals, code, date, supplier and memo are rewritten from the
                                // current rows.
                                if (_Bulk.OpenConnection(true))
                                {
                                    DataRow[] returnedRows = ItemsGrid._dataSource.Select("return = 1");
                                    double subtotal = 0;
                                    double vatValue = 0;
                                    double total = 0;
                                    foreach (var item in returnedRows)
                                    {
                                        subtotal += item.Field<double>("TotalCost");
                                        vatValue += item.Field<double>("VatValue");
                                    }
                                    total = subtotal + vatValue;
                                    _Bulk.Exec(string.Format("Update PurchaseInvoices Set AmountAdjustment={0}, inv_code='~{1}', inv_date={2}, SubTotal={3}, VatValue={4}, Total={5}, vendor_id={6}, TotalTaxless={7}, xMemo='{8}' Where id={9}",-total, SqlText(InvoID._Text), IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text)), -subtotal, -vatValue, -total, Supplier._ID, -subtotal, SqlText(MemoTextbox._Text), RetunTicketID));
                                    _Bulk.Execute();
                                    RetunTicketID = 0;
                                }
                            }
                            // Main edit batch. Only Added and Modified rows with an item id
                            // produce statements. Unchanged rows fall to the default case.
                            if (_Bulk.OpenConnection())
                            {
                                string itemsIdForWork = "";
                                for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                {
                                    DataRow item = ItemsGrid._dataSource.Rows[i];
                                    string ItemId = ItemsGrid._GetCellValue(i, "ItemID");
                                    if (string.IsNullOrEmpty(ItemId))
                                        continue;
                                    switch (item.RowState)
                                    {
                                        // A line added during the edit is handled like a new
                                        // purchase: its average cost is updated and its stock goes
                                        // into the default store as purchaseEditAddItem.
                                        case DataRowState.Added:
                                            itemsIdForWork += ItemId + ",";
                                            var packs = double.Parse(ItemsGrid._GetCellValue(i, "packs")) + double.Parse(ItemsGrid._GetCellValue(i, "Units")) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                            if (double.IsNaN(packs)) packs = 0;
                                            _Bulk.Exec(string.Format("Update Itemswork Set AverageCost=dbo.GetItemNewAverageCost2({0}, {1}, {2}, {3}){4}, LastVendor={5}, ReOrderVisible=1, ReorderDifficult=0, ReOrderStatus=Null, LastPurchased='<LocalTime>', LastPurchaseCost={6}, DateModified='<LocalTime>' Where itemID={7}", ItemId, packs, ItemsGrid._GetCellValue(i, "CostPrice"), ItemsGrid._GetCellValue(i, "bonus").ToInt(), _PurchasesType == PurchasesType._ByCost ? ", CostPrice = " + ItemsGrid._GetCellValue(i, "CostPrice").ToDouble().ToString() : "", Supplier._ID, ItemsGrid._GetCellValue(i, "CostPrice"), ItemId));
                                            if (ItemsGrid._GetCellValue(i, "Expirable") == "0")
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), ItemsGrid._GetCellValue(i, "Packs").ToInt() + ItemsGrid._GetCellValue(i, "Bonus").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchaseEditAddItem, ItemsGrid._GetCellValue(i, "Parts").ToInt(), Workable: true, Supplier._ID, EmployeeId);
                                            }
                                            else
                                            {
                                                var strExpiry = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                                if (DateTime.TryParse(strExpiry, out DateTime expiry))
                                                {
                                                    if (expiry < IdeaSettings.LogicalTime)
                                                    {
                                                        ItemsGrid._MoveTextBox(i, 0);

                                                        msg.MessageBox("Please Enter valid ExpiryDate");
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    ItemsGrid._MoveTextBox(i, 0);

                                                    msg.MessageBox("Please Enter valid ExpiryDate");
                                                    return;
                                                }
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), ItemsGrid._GetCellValue(i, "Packs").ToInt() + ItemsGrid._GetCellValue(i, "Bonus").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchaseEditAddItem, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(strExpiry), Workable: true, Supplier._ID, EmployeeId, -1, ItemsGrid._GetCellValue(i, "BatchNumber"));
                                            }
                                            break;
                                        // A changed line is posted as a reversal followed by a
                                        // repost. The old quantities from LoadedData are removed
                                        // and the new ones are added.
                                        case DataRowState.Modified:
                                            itemsIdForWork += ItemId + ",";
                                            var packs1 = double.Parse(ItemsGrid._GetCellValue(i, "packs")) + double.Parse(ItemsGrid._GetCellValue(i, "Units")) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                            if (double.IsNaN(packs1)) packs1 = 0;
                                            // The original values come from LoadedData at the same
                                            // index. This holds because LoadInvo copied the table
                                            // after accepting every row, and rows added later only
                                            // go at the end.
                                            var loadedRow = LoadedData.Rows[i];
                                            double loadedPacks = loadedRow["Packs"].ToDouble() + loadedRow["Units"].ToDouble() / loadedRow["Parts"].ToDouble();
                                            if (double.IsNaN(loadedPacks)) loadedPacks = 0;
                                            // Passing the loaded quantity and bonus as negatives
                                            // to GetItemNewAverageCost2 takes the original
                                            // purchase back out of the average cost before the new
                                            // values are applied.
                                            _Bulk.Exec(string.Format("Update Itemswork Set AverageCost=dbo.GetItemNewAverageCost2({0}, {1}, {2}, {3}), DateModified='<LocalTime>' Where itemID = ", loadedRow["ItemID"], -1 * loadedPacks, loadedRow["CostPrice"], -1 * loadedRow["Bonus"].ToInt()) + ItemId, "", "");
                                            // The original stock is taken out of the default store
                                            // with its stored expiry, or without one when the item
                                            // is not expirable or no expiry was loaded. The item
                                            // is taken from LoadedItemID in case the code was
                                            // changed.
                                            if (ItemsGrid._GetCellValue(i, "Expirable") == "0" || loadedRow["ExpiryDate"].ToString().Length == 0)
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, ItemsGrid._GetCellValue(i, "LoadedItemID").ToInt(), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()), double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["CostPrice"].ToString()), ItemOperations.purchaseEditCaseA, loadedRow["Parts"].ToInt(), Workable: true, Supplier._ID, EmployeeId);
                                            }
                                            else
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, ItemsGrid._GetCellValue(i, "LoadedItemID").ToInt(), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()), double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["CostPrice"].ToString()), ItemOperations.purchaseEditCaseA, loadedRow["Parts"].ToInt(), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), Workable: true, Supplier._ID, EmployeeId, -1, "");
                                            }
                                            // The new quantity and cost are then applied exactly
                                            // as for an added line.
                                            _Bulk.Exec(string.Format("Update Itemswork Set AverageCost=dbo.GetItemNewAverageCost2({0}, {1}, {2}, {3}){4}, LastVendor={5}, ReOrderVisible=1, ReorderDifficult=0, ReOrderStatus=Null, LastPurchased='<LocalTime>', LastPurchaseCost={6}, DateModified='<LocalTime>' Where itemID={7}", ItemId, packs1, ItemsGrid._GetCellValue(i, "CostPrice"), ItemsGrid._GetCellValue(i, "bonus").ToInt(), _PurchasesType == PurchasesType._ByCost ? ", CostPrice = " + ItemsGrid._GetCellValue(i, "CostPrice").ToDouble().ToString() : "", Supplier._ID, ItemsGrid._GetCellValue(i, "CostPrice"), ItemId));
                                            if (ItemsGrid._GetCellValue(i, "Expirable") == "0")
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), ItemsGrid._GetCellValue(i, "Packs").ToInt() + ItemsGrid._GetCellValue(i, "Bonus").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchaseEditCaseA, ItemsGrid._GetCellValue(i, "Parts").ToInt(), Workable: true, Supplier._ID, EmployeeId);
                                            }
                                            else
                                            {
                                                var strExpiry1 = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                                if (DateTime.TryParse(strExpiry1, out DateTime expiry))
                                                {
                                                    if (expiry < IdeaSettings.LogicalTime)
                                                    {
                                                        ItemsGrid._MoveTextBox(i, 0);

                                                        msg.MessageBox("Please Enter valid ExpiryDate");
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    ItemsGrid._MoveTextBox(i, 0);

                                                    msg.MessageBox("Please Enter valid ExpiryDate");
                                                    return;
                                                }
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), ItemsGrid._GetCellValue(i, "Packs").ToInt() + ItemsGrid._GetCellValue(i, "Bonus").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchaseEditCaseA, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(strExpiry1), Workable: true, Supplier._ID, EmployeeId, BatchNumber: ItemsGrid._GetCellValue(i, "BatchNumber"));
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                ;
                                // Header update for the loaded invoice: return invoice id,
                                // adjusted amount, charges, code, date, totals, supplier, memo and
                                // the last editor.
                                _Bulk.Exec("UPDATE PurchaseInvoices SET ReturnID = " + RetunTicketID.ToString() + ", AmountAdjustment = " + endWindow.AmmountText.Text + ", extracharge = " + ExtraCharge._Text + ", extradiscount = " + ExtraDiscount._Text + ", inv_code = '" + SqlText(InvoID._Text) + "', inv_date = " + IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text)) + ", SubTotal = " + SubTotal._Text + ", VatValue = " + VatTotal._Text + ", Total = " + Total._Text + ", vendor_id = " + Supplier._ID + ", TotalTaxless = " + SubTotal._Text + ", LastEditedBy=" + Users.CurrentUser.Id + ", LastEditEmplyeeID=" + EmployeeId + ", xMemo='" + SqlText(MemoTextbox._Text) + "' Where ID = " + LoadedTicketID.ToString());
                                // Second pass writes the PurchaseItems lines themselves, using the
                                // same row states as the stock pass.
                                for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                {
                                    switch (ItemsGrid._dataSource.Rows[i].RowState)
                                    {
                                        case DataRowState.Added:
                                            {
                                                var ItemId = ItemsGrid._GetCellValue(i, "ItemID");
                                                // "continue" here skips to the next grid row, not
                                                // just out of the switch.
                                                if (string.IsNullOrEmpty(ItemId)) continue;
                                                itemsIdForWork += ItemId + ",";
                                                var bonus = ItemsGrid._GetCellValue(i, "bonus");
                                                var costPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                                var strExpiry = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                                var expirydate = "NULL";
                                                var expirable = ItemsGrid._GetCellValue(i, "Expirable");
                                                var returned = ItemsGrid._GetCellValue(i, "return").ToInt();
                                                if (expirable == "1")
                                                {
                                                    if (DateTime.TryParse(strExpiry, out DateTime expiry))
                                                    {
                                                        if (expiry < IdeaSettings.LogicalTime)
                                                        {
                                                            ItemsGrid._MoveTextBox(i, 0);

                                                            msg.MessageBox("Please Enter valid ExpiryDate");
                                                            return;
                                                        }
                                                        expirydate = IdeaAdo.FormatSimpleDate(expiry);
                                                    }
                                                    else
                                                    {
                                                        ItemsGrid._MoveTextBox(i, 0);

                                                        msg.MessageBox("Please Enter valid ExpiryDate");
                                                        return;
                                                    }
                                                }
                                                var extraDiscount = ItemsGrid._GetCellValue(i, "ExtraDiscount");
                                                var packs = ItemsGrid._GetCellValue(i, "packs");
                                                var salesprice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                                double.TryParse(salesprice, out double sp);
                                                if (sp == 0)
                                                {
                                                    ItemsGrid._MoveTextBox(i, 0);
                                                    msg.MessageBox("Some Rows Need To Be Vaild");
                                                    return;
                                                }
                                                var tax = ItemsGrid._GetCellValue(i, "tax");
                                                var tradediscount = ItemsGrid._GetCellValue(i, "trade_discount");
                                                var units = ItemsGrid._GetCellValue(i, "Units");
                                                var totalPacks = double.Parse(ItemsGrid._GetCellValue(i, "packs")) + double.Parse(ItemsGrid._GetCellValue(i, "Units")) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                                if (double.IsNaN(totalPacks)) totalPacks = 0;
                                                // Added lines are inserted under the loaded
                                                // invoice's id directly, so no <LastInsertedID>
                                                // token is needed here.
                                                _Bulk.Exec("INSERT INTO PurchaseItems (bonus, CostPrice, expirydate, ExtraDiscount, inv_id, item_id, packs, sprice, tax, trade_discount, units, VatPercent, BatchNumber) VALUES (" + bonus + ", " + costPrice + "," + expirydate + ", " + extraDiscount + ", " + LoadedTicketID.ToString() + ", " + ItemId + "," + packs + ", " + salesprice + ", " + tax + ", " + tradediscount + ", " + units + ", "+ItemsGrid._GetCellValue(i, "VatPercent") + ", '" + SqlText(ItemsGrid._GetCellValue(i, "BatchNumber")) + "')");
                                                // The average cost is updated a second time for
                                                // added lines on cost-based invoices.
                                                if (_PurchasesType == PurchasesType._ByCost)
                                                    _Bulk.Exec(string.Format("Update Itemswork Set AverageCost=dbo.GetItemNewAverageCost2({0}, {1}, {2}, {3}){4}, LastVendor={5}, ReOrderVisible=1, ReorderDifficult=0, ReOrderStatus=Null, LastPurchased='<LocalTime>', LastPurchaseCost={6}, DateModified='<LocalTime>' Where itemID={7}", ItemId, totalPacks, ItemsGrid._GetCellValue(i, "CostPrice"), ItemsGrid._GetCellValue(i, "bonus").ToInt(), _PurchasesType == PurchasesType._ByCost ? ", CostPrice = " + ItemsGrid._GetCellValue(i, "CostPrice").ToDouble().ToString() : "", Supplier._ID, ItemsGrid._GetCellValue(i, "CostPrice"), ItemId));
                                            }
                                            break;
                                        // Changed lines: the return flags before (Loadedreturn)
                                        // and after (return) the edit pick one of four statement
                                        // sets.
                                        case DataRowState.Modified:
                                            {
                                                var ItemId = ItemsGrid._GetCellValue(i, "ItemID");
                                                var loadedItemId = ItemsGrid._GetCellValue(i, "LoadedItemID");
                                                if (string.IsNullOrEmpty(ItemId)) continue;
                                                itemsIdForWork += ItemId + ",";
                                                var edRet = ItemsGrid._GetCellValue(i, "return").ToInt();
                                                var ledRet = ItemsGrid._GetCellValue(i, "Loadedreturn").ToInt();
                                                var bonus = ItemsGrid._GetCellValue(i, "bonus");
                                                var costPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                                var strExpiry = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                                var expirydate = "NULL";
                                                var expirable = ItemsGrid._GetCellValue(i, "Expirable");
                                                if (expirable == "1")
                                                {
                                                    if (DateTime.TryParse(strExpiry, out DateTime expiry))
                                                    {
                                                        if (expiry < IdeaSettings.LogicalTime)
                                                        {
                                                            ItemsGrid._MoveTextBox(i, 0);

                                                            msg.MessageBox("Please Enter valid ExpiryDate");
                                                            return;
                                                        }
                                                        expirydate = IdeaAdo.FormatSimpleDate(expiry);
                                                    }
                                                    else
                                                    {
                                                        ItemsGrid._MoveTextBox(i, 0);

                                                        msg.MessageBox("Please Enter valid ExpiryDate");
                                                        return;
                                                    }
                                                }
                                                var extraDiscount = ItemsGrid._GetCellValue(i, "ExtraDiscount");
                                                var packs = ItemsGrid._GetCellValue(i, "packs");
                                                var salesprice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                                double.TryParse(salesprice, out double sp);
                                                if (sp == 0)
                                                {
                                                    ItemsGrid._MoveTextBox(i, 0);
                                                    msg.MessageBox("Some Rows Need To Be Vaild");
                                                    return;
                                                }
                                                var tax = ItemsGrid._GetCellValue(i, "tax");
                                                var tradediscount = ItemsGrid._GetCellValue(i, "trade_discount");
                                                var id = ItemsGrid._GetCellValue(i, "LoadedID");
                                                var units = ItemsGrid._GetCellValue(i, "Units");

                                                // LoadedreturnID is the PurchaseItems id stored in
                                                // the Returned column, the matching line on the
                                                // return invoice.
                                                var isReturned = ItemsGrid._GetCellValue(i, "return").ToInt() == 1;
                                                var wasReturned = ItemsGrid._GetCellValue(i, "Loadedreturn").ToInt() == 1;
                                                var loadedReturnID= ItemsGrid._GetCellValue(i, "LoadedreturnID").ToInt();
                                                var loadedRow = LoadedData.Rows[i];

                                                // Still returned: both the return line and the
                                                // original line are rewritten, and stock for the old
                                                // and new quantities is moved as
                                                // purchaseEditReturnItem.
                                                if (wasReturned && isReturned)
                                                {
                                                    // "tax = 0" is concatenated with the tax text, so an
                                                    // empty tax still gives "tax = 0", and "5" gives
                                                    // "tax = 05", which SQL reads as 5.
                                                    _Bulk.Exec("UPDATE PurchaseItems set bonus=" + bonus + " , CostPrice=" + costPrice + " ,expirydate=" + expirydate + ", ExtraDiscount=" + extraDiscount + " ,item_id=" + ItemId + ",packs=" + packs + " ,sprice=" + salesprice + " ,tax = 0" + tax + " , trade_discount=" + tradediscount + ", VatPercent=" + ItemsGrid._GetCellValue(i, "VatPercent") + ", Units = " + units + " where id =" + loadedReturnID);
                                                    _Bulk.Exec("UPDATE PurchaseItems set bonus=" + bonus + " , CostPrice=" + costPrice + " ,expirydate=" + expirydate + ", ExtraDiscount=" + extraDiscount + " ,item_id=" + ItemId + ",packs=" + packs + " ,sprice=" + salesprice + " ,tax = 0" + tax + " , trade_discount=" + tradediscount + ", VatPercent=" + ItemsGrid._GetCellValue(i, "VatPercent") + ", Units = " + units + " where id =" + id);
                                                    if (expirable == "0")
                                                    {
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore,
                                                            int.Parse(loadedItemId),
                                                            int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()),
                                                            int.Parse(loadedRow["Units"].ToString()),
                                                            double.Parse(loadedRow["SalesPrice"].ToString()),
                                                            double.Parse(loadedRow["CostPrice"].ToString()),
                                                            ItemOperations.purchaseEditReturnItem,
                                                            loadedRow["Parts"].ToInt(), Workable: false, 0, -1, -1);
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(salesprice), double.Parse(costPrice), ItemOperations.purchaseEditReturnItem, ItemsGrid._GetCellValue(i, "Parts").ToInt(), Workable: false, 0, -1, -1);
                                                    }
                                                    else
                                                    {
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore,
                                                            int.Parse(loadedItemId),
                                                            int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()),
                                                            int.Parse(loadedRow["Units"].ToString()),
                                                            double.Parse(loadedRow["SalesPrice"].ToString()),
                                                            double.Parse(loadedRow["CostPrice"].ToString()),
                                                            ItemOperations.purchaseEditReturnItem,
                                                            loadedRow["Parts"].ToInt(), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), Workable: false, 0, -1, -1, "");
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(salesprice), double.Parse(costPrice), ItemOperations.purchaseEditReturnItem, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(strExpiry), Workable: false, 0, -1, -1, "");
                                                    }
                                                }
                                                else if (wasReturned && !isReturned)
                                                {
                                                    // Return cancelled: the original line's Returned
                                                    // mark is cleared and updated, and the matching
                                                    // return line is deleted.
                                                    _Bulk.Exec("UPDATE PurchaseItems set Returned = 0, bonus=" + bonus + " , CostPrice=" + costPrice + " ,expirydate=" + expirydate + ", ExtraDiscount=" + extraDiscount + " , item_id=" + ItemId + ",packs=" + packs + " ,sprice=" + salesprice + " ,tax = 0" + tax + " , trade_discount=" + tradediscount + " ,Units = " + units + ", VatPercent=" + ItemsGrid._GetCellValue(i, "VatPercent") + " where id =" + id);
                                                    _Bulk.Exec("delete from PurchaseItems where id = " + loadedReturnID);
                                                    if (expirable == "0")
                                                    {
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore,
                                                            int.Parse(loadedItemId),
                                                            int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()),
                                                            int.Parse(loadedRow["Units"].ToString()),
                                                            double.Parse(loadedRow["SalesPrice"].ToString()),
                                                            double.Parse(loadedRow["CostPrice"].ToString()),
                                                            ItemOperations.purchaseEditCancelItemReturn,
                                                            loadedRow["Parts"].ToInt(), Workable: false, 0, -1, -1);
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(salesprice), double.Parse(costPrice), ItemOperations.purchaseEditCancelItemReturn, ItemsGrid._GetCellValue(i, "Parts").ToInt(), Workable: true, 0, -1, -1);
                                                    }
                                                    else
                                                    {
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore,
                                                            int.Parse(loadedItemId),
                                                            int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()),
                                                            int.Parse(loadedRow["Units"].ToString()),
                                                            double.Parse(loadedRow["SalesPrice"].ToString()),
                                                            double.Parse(loadedRow["CostPrice"].ToString()),
                                                            ItemOperations.purchaseEditCancelItemReturn,
                                                            loadedRow["Parts"].ToInt(), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), Workable: false, 0, -1, -1, "");
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(salesprice), double.Parse(costPrice), ItemOperations.purchaseEditCancelItemReturn, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(strExpiry), Workable: true, 0, -1, -1, "");
                                                    }
                                                }
                                                else if (!wasReturned && isReturned)
                                                {
                                                    // Newly returned: a line is inserted under the
                                                    // return invoice, and the original line's Returned
                                                    // column is then set to the token <LastInsertedID>
                                                    // through Then.
                                                    _Bulk.Exec("INSERT INTO PurchaseItems (bonus, CostPrice, expirydate, ExtraDiscount, inv_id, item_id, packs, sprice, tax, trade_discount, units, VatPercent, BatchNumber) VALUES (" + bonus + ", " + costPrice + "," + expirydate + ", " + extraDiscount + ", " + RetunTicketID.ToString() + ", " + ItemId + "," + packs + ", " + salesprice + ", " + tax + ", " + tradediscount + ", " + units + ", " + ItemsGrid._GetCellValue(i, "VatPercent") + ", '" + SqlText(ItemsGrid._GetCellValue(i, "BatchNumber")) + "')");
                                                    _Bulk.Then("UPDATE PurchaseItems set Returned = <LastInsertedID>, bonus=" + bonus + " , CostPrice=" + costPrice + " ,expirydate=" + expirydate + ", ExtraDiscount=" + extraDiscount + " ,item_id=" + ItemId + ",packs=" + packs + " ,sprice=" + salesprice + " ,tax = 0" + tax + " , trade_discount=" + tradediscount + " ,Units = " + units + ", VatPercent=" + ItemsGrid._GetCellValue(i, "VatPercent") + " where id =" + id);
                                                    if (expirable == "0")
                                                    {
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore,
                                                            int.Parse(loadedItemId),
                                                            int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()),
                                                            int.Parse(loadedRow["Units"].ToString()),
                                                            double.Parse(loadedRow["SalesPrice"].ToString()),
                                                            double.Parse(loadedRow["CostPrice"].ToString()),
                                                            ItemOperations.purchaseEditCancelItemReturn,
                                                            loadedRow["Parts"].ToInt(), Workable: true, 0, -1, -1);
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(salesprice), double.Parse(costPrice), ItemOperations.purchaseEditCancelItemReturn, ItemsGrid._GetCellValue(i, "Parts").ToInt(), Workable: false, 0, -1, -1);

                                                    }
                                                    else
                                                    {
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore,
                                                            int.Parse(loadedItemId),
                                                            int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()),
                                                            int.Parse(loadedRow["Units"].ToString()),
                                                            double.Parse(loadedRow["SalesPrice"].ToString()),
                                                            double.Parse(loadedRow["CostPrice"].ToString()),
                                                            ItemOperations.purchaseEditCancelItemReturn,
                                                            loadedRow["Parts"].ToInt(), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), Workable: true, 0, -1, -1, "");
                                                        Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemId), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(salesprice), double.Parse(costPrice), ItemOperations.purchaseEditCancelItemReturn, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(strExpiry), Workable: false, 0, -1, -1, "");
                                                    }
                                                }
                                                else
                                                {
                                                    // Neither before nor after returned: the line is
                                                    // updated in place, including its invoice id and
                                                    // batch number.
                                                    _Bulk.Exec("UPDATE PurchaseItems set bonus=" + bonus + " , CostPrice=" + costPrice + " ,expirydate=" + expirydate + ", ExtraDiscount=" + extraDiscount + " ,inv_id=" + LoadedTicketID.ToString() + " ,item_id=" + ItemId + ",packs=" + packs + " ,sprice=" + salesprice + " ,tax = 0" + tax + " , trade_discount=" + tradediscount + " ,Units = " + units + ", VatPercent=" + ItemsGrid._GetCellValue(i, "VatPercent") + ", BatchNumber='" + SqlText(ItemsGrid._GetCellValue(i, "BatchNumber")) + "' Where ID=" + id);
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                IdeaMessage waitMessage = new IdeaMessage();
                                waitMessage.PleasewaitShow(delegate (PleaseWaitWindow w)
                                {

                                    _Bulk.Results += delegate (object s2, ResultsEventArgs e2)
                                    {
                                        Dispatcher.BeginInvoke(new Action(async () =>
                                        {
                                            if (e2.Result.IsSuccessful)
                                            {
                                                // The work cache and announcement are only refreshed
                                                // when items were touched and the last Get returned
                                                // rows.
                                                if (itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                                {

                                                    CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                                    var announceMsg = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table) ?? "";
                                                    IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + announceMsg, Settings.BranchCurrent.LoginName);
                                                }

                                                RestHeader();
                                                await ItemsLoader.LoadItemsAsync();
                                                await Recipes.LoadFromDBAsync();
                                            }
                                            else
                                            {
                                                msg.MessageBox("Error \n " + e2.Result.LastErrorMessage, 10);
                                            }
                                        }));
                                    };
                                    // The edit batch is committed and executed in the please-wait
                                    // window, after the Work refresh query when items were
                                    // touched.
                                    _Bulk.Commit();
                                    if (itemsIdForWork.Length > 0)
                                        _Bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");

                                    // Unlike the new-invoice path, no query is passed. The row
                                    // count argument is again at least 20.
                                    _Bulk.Execute("", "Recipes", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                                },
                                delegate (PleaseWaitWindow w)
                                {
                                });
                            }
                        }
                    }
                    break;
                // Any other state (HeadVaild, Saved, Edit, Loaded, EditLoaded) just resets the
                // header.
                default:
                    RestHeader();
                    break;
            }
        }
        /// <summary>
        /// Confirms cost price changes before a cost-based save. Returns false when the user
        /// declines, which stops the save.
        /// </summary>
        bool VaildedCostPrice()
        {
            // Clone copies only the schema, so the dialog receives just the rows whose CostPrice
            // text differs from CostPriceCopy.
            var dtChangedCostPrice = ItemsGrid._dataSource.Clone();
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                var ItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                if (!string.IsNullOrEmpty(ItemCode))
                {
                    var originalCostPrice = ItemsGrid._GetCellValue(i, "CostPriceCopy");
                    var cost = ItemsGrid._GetCellValue(i, "CostPrice");
                    // The comparison is on text, so "10" and "10.0" count as a change.
                    if (originalCostPrice != cost)
                    {
                        dtChangedCostPrice.Rows.Add(ItemsGrid._dataSource.Rows[i].ItemArray);
                    }
                }
            }
            if (dtChangedCostPrice.Rows.Count > 0)
            {
                var dlg = new windows.CostPriceChangedWindow();
                dlg.ItemsGrid._InitializeEdit(dtChangedCostPrice);
                dlg.ShowDialog();
                // On Save, the dialog's SalesPrice, and CostPrice for cost-based invoices, are
                // copied back to every grid row with the same ItemID. If an item appears twice in
                // the dialog, the later row wins.
                if (dlg.Save)
                    for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                    {
                        var ItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                        if (!string.IsNullOrEmpty(ItemCode))
                        {
                            for (int j = 0; j < dlg.ItemsGrid._dataSource.Rows.Count; j++)
                            {
                                var ItemCode1 = dlg.ItemsGrid._GetCellValue(j, "ItemID");
                                if (ItemCode == ItemCode1)
                                {
                                    ItemsGrid._SetCellValue(i, "SalesPrice", dlg.ItemsGrid._GetCellValue(j, "SalesPrice"));
                                    if (_PurchasesType == PurchasesType._ByCost)
                                        ItemsGrid._SetCellValue(i, "CostPrice", dlg.ItemsGrid._GetCellValue(j, "CostPrice"));
                                }
                            }
                        }
                    }
                // With changed rows, the result is the dialog's Save flag. With none, the check
                // passes without showing a dialog.
                return dlg.Save;
            }
            else return true;
        }
        /// <summary>
        /// Returns the window to its idle state after a save, discard or failed search. It clears
        /// the header, grid, totals and edit-user fields, and shows Start and Search again.
        /// </summary>
        public void RestHeader()
        {
            // A new GUID, so the next new invoice is not read back as the previous one.
            _GUID = Engines.GetGuid();
            Supplier._Clear();
            InvoID._Text = "";
            Invodate._Text = "";
            HeaderGrid.IsEnabled = false;
            StartNew.Visibility = Visibility.Visible;
            Search.Visibility = Visibility.Visible;
            // State.None makes the next Exit click close the window.
            WindowState = State.None;
            ItemsGrid._Reset();
            ExtraDiscount._Text = ExtraCharge._Text = SubTotal._Text = VatTotal._Text = Total._Text = GainPerc._Text = SalesValue._Text = "0.00";
            EditButton.Visibility = Visibility.Collapsed;
            PrintLabels.Visibility = Visibility.Hidden;
            MemoTextbox._Text = "";
            ExtraDiscount._IsReadOnly = ExtraCharge._IsReadOnly = MemoTextbox._IsReadOnly = true;
            LastEditUser._Text = "";
            LastEditEmployee._Text = "";
            DataEntryUsers.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Checks the header before a save: an invoice code, a date accepted by
        /// Engines.IsVaildated, and a supplier. The first failure focuses its field and returns
        /// false.
        /// </summary>
        bool ValidateHeader()
        {
            if (string.IsNullOrEmpty(InvoID._Text))
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("يجب ادخال رقم الفاتوره ");
                InvoID.Textbox.Focus();
                return false;
            }
            if (!Engines.IsVaildated(Invodate, controlsValidationEnum.sDate, Invodate))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Supplier._Text))
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("يجب ادخال مورد الفاتوره ");
                Supplier.Focus();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Searches purchase invoices by code, id, supplier and date. The user picks one from a
        /// selector, and its header and lines are then read into the grid for viewing or editing.
        /// </summary>
        public void LoadInvo(string InvoiceCode = "", int vendorID = 0, string date = "", string ID = "")
        {
            // A null code stops the search. The other parameters default to "no filter".
            if (InvoiceCode == null) return;
            IdeaBulkSql bulkFillRequestResult = new IdeaBulkSql();
            if (bulkFillRequestResult.OpenConnection())
            {
                var cmd = "SELECT PurchaseInvoices.id, Inv_Code InvoiceID, Suppliers.Name [Vendor Name], " + IdeaAdo.FormatSelectDateTime("inv_date", DateTimeFormatEnum.yyyy_mm_dd) + " Date, AmountAdjustment Total, Settled, IsEditable FROM PurchaseInvoices INNER JOIN Suppliers ON Suppliers.Id = PurchaseInvoices.vendor_id ";

                // Each filter ends with " and", which the final "SalesReturn=1" closes. Example:
                // code A12 and supplier 7 give "where inv_code='A12' and vendor_id =7 and
                // SalesReturn=1". Without filters the query becomes "where SalesReturn=1".
                if ((InvoiceCode.Length > 0) || (ID.Length > 0) || (vendorID != 0) || (date != ""))
                {
                    cmd += " where ";
                    if (InvoiceCode.Length > 0)
                    {
                        cmd = cmd + " inv_code ='" + SqlText(InvoiceCode) + "' and";
                    }
                    if (ID.Length > 0)
                    {
                        cmd = cmd + " PurchaseInvoices.ID =" + ID + " and";
                    }
                    if (vendorID > 0)
                    {
                        cmd = cmd + " vendor_id =" + vendorID.ToString() + " and";
                    }
                    if (date != "")
                    {
                        cmd = cmd + " inv_date =" + date + " and";
                    }
                }
                else cmd += " where ";
                // SalesReturn=1 limits the search to purchase invoices and leaves out the "~"
                // return invoices, which carry 2.
                cmd += " SalesReturn=1";
                // Newest invoices are listed first.
                cmd += " order by PurchaseInvoices.ID desc";
                bulkFillRequestResult.Get(cmd);
                bulkFillRequestResult.Results += delegate (object s2, ResultsEventArgs e2)
                {
                    if (e2.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            if (e2.Result.Gets[0].Table.Rows.Count > 0) //document found
                            {
                                int selectedInvoiceID; string returnedValue;
                                // The selector returns the chosen invoice's id. Two follow-up
                                // queries on the same connection read its header and its lines,
                                // Gets[0] and Gets[1] in the result.
                                if (msg.Selector(e2.Result.Gets[0].Table, "نتيجه البحث عن فواتير المشتريات", new List<string> { "InvoiceID", "Vendor Name", "Date", "Total", "ID" }, new List<TextAlignment> { TextAlignment.Center, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center }, 4, 1, out selectedInvoiceID, out returnedValue, "[Vendor Name]"))
                                {

                                    if (bulkFillRequestResult.OpenConnection())
                                    {
                                        // The header query falls back to CreatedBy when no editor
                                        // is stored, and to '0' for a missing editing employee.
                                        var query = "select ReturnID,Suppliers.Name vendorname, AmountAdjustment, applyonepercent, Discount, extracharge, extradiscount, PurchaseInvoices.ID, inv_code, " + IdeaAdo.FormatSelectDateTime("inv_date", DateTimeFormatEnum.yyyy_mm_dd) + " inv_date, InvoiceType, OnePercentValue, Paid, SalesReturn, Settled, total, vendor_id, ztime, xMemo, StoreID, InvoiceRef2, TotalTaxless, IsEditable, Isnull(LastEditedBy, CreatedBy) UserID, Isnull(LastEditEmplyeeID, '0') LastEditEmplyeeID ";
                                        query += "From PurchaseInvoices INNER JOIN Suppliers ON Suppliers.Id = PurchaseInvoices.vendor_id Where PurchaseInvoices.id =" + selectedInvoiceID.ToString();
                                        bulkFillRequestResult.Get(query);

                                        // item_id is selected twice, as LoadedItemID and as
                                        // ItemID. The first keeps the original item when the code
                                        // cell is later changed.
                                        bulkFillRequestResult.Get("select id, bonus, CostPrice, expirydate, ExtraDiscount, ID, inv_id,item_id LoadedItemID, item_id ItemID, packs, Returned, sprice SalesPrice, tax, trade_discount, units, VatPercent, BatchNumber From PurchaseItems Where inv_id =" + selectedInvoiceID.ToString());
                                        bulkFillRequestResult.Results += delegate (object s3, ResultsEventArgs e3)
                                        {
                                            if (e3.Result.IsSuccessful)
                                            {
                                                Dispatcher.BeginInvoke(new Action(delegate ()
                                                {
                                                    DataTable tableHeader = e3.Result.Gets[0].Table;
                                                    DataTable tableDetails = e3.Result.Gets[1].Table;
                                                    // The return invoice id is read first, so edits know
                                                    // whether a "~" companion invoice already exists.
                                                    RetunTicketID = (ulong)e3.Result.Gets[0].Table.Rows[0]["ReturnID"].ToInt();
                                                    _PurchasesType = (PurchasesType)int.Parse(tableHeader.Rows[0]["InvoiceType"].ToString());
                                                    // The grid is rebuilt for the stored invoice type
                                                    // before the lines are bound to it.
                                                    Gridinit(true);
                                                    // Loading by id switches to Edit mode. State.Loaded
                                                    // below then overrides that mode once the data is
                                                    // filled in.
                                                    if (ID.Length > 0)
                                                    {
                                                        WindowState = State.Edit;

                                                        Printbutton.Visibility = PrintLabels.Visibility = Search.Visibility = Visibility.Collapsed;
                                                        StartNew.Visibility = Visibility.Collapsed;
                                                        HeaderGrid.IsEnabled = true;
                                                        ItemsGrid.IsReadOnly = false;
                                                        InvoID.Focus();
                                                    }
                                                    //main header
                                                    InvoID._Text = tableHeader.Rows[0]["inv_code"].ToString();
                                                    InvoID._Text = tableHeader.Rows[0]["inv_code"].ToString();
                                                    Invodate._Text = tableHeader.Rows[0]["inv_date"].ToString();
                                                    ExtraCharge._Text = tableHeader.Rows[0]["extracharge"].ToString();
                                                    ExtraDiscount._Text = tableHeader.Rows[0]["extradiscount"].ToString();
                                                    Supplier._ID = tableHeader.Rows[0]["vendor_id"].ToInt();
                                                    Supplier._Text = tableHeader.Rows[0]["vendorname"].ToString();
                                                    // The invoice id becomes the target of any later
                                                    // edit save and is printed as <InvoiceID>.
                                                    LoadedTicketID = ulong.Parse(tableHeader.Rows[0]["id"].ToString());
                                                    MemoTextbox._Text = tableHeader.Rows[0]["xMemo"].ToString();
                                                    DataEntryUsers.Visibility = Visibility.Visible;
                                                    if (Users.TryGetUser(tableHeader.Rows[0]["UserID"].ToInt(), out Users.UserClass user1))
                                                    {
                                                        LastEditUser._Text = user1.Name;
                                                    }
                                                    // The editing employee's name comes from the cached
                                                    // employee table. No match leaves the field empty.
                                                    var data = ItemsLoader.EmpData.Select(string.Format("ID={0}", tableHeader.Rows[0]["LastEditEmplyeeID"]));
                                                    if (data.Length > 0)
                                                    {
                                                        LastEditEmployee._Text = data[0]["Name"].ToString();
                                                    }
                                                    // The stored lines become the grid's data source,
                                                    // and the loops fill in the item name, flags and
                                                    // current stock for each row.
                                                    ItemsGrid._InitializeEdit(tableDetails, false, false);
                                                    //load details
                                                    for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                                    {
                                                        string ItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                                                        if (string.IsNullOrEmpty(ItemCode)) continue;
                                                        var id = tableDetails.Rows[i]["ID"].ToString();
                                                        if (ItemsLoader.TryGetItem(ItemCode, false, out ItemClass item))
                                                        {
                                                            ItemsGrid._SetCellValue(i, "ItemID", item.ID.ToString());
                                                            ItemsGrid._SetCellValue(i, "LoadedItemID", item.ID.ToString());
                                                            ItemsGrid._SetCellValue(i, "LoadedID", id);
                                                            ItemsGrid._SetCellValue(i, "LoadedPacks", tableDetails.Rows[i]["packs"].ToString());
                                                            ItemsGrid._SetCellValue(i, "LoadedUnits", tableDetails.Rows[i]["Units"].ToString());
                                                            ItemsGrid._SetCellValue(i, "expirydate", tableDetails.Rows[i]["expirydate"].ToString());
                                                            ItemsGrid._SetCellValue(i, "ItemVatEnabled", item.IsVatEnabled ? "1" : "0");
                                                            ItemsGrid._SetCellValue(i, "Name", item.Name);
                                                            ItemsGrid._SetCellValue(i, "SalesPrice", tableDetails.Rows[i]["SalesPrice"].ToString());
                                                            ItemsGrid._SetCellValue(i, "VatPercent", tableDetails.Rows[i]["VatPercent"].ToString());
                                                            ItemsGrid._SetCellValue(i, "BatchNumber", tableDetails.Rows[i]["BatchNumber"].ToString());
                                                            ItemsGrid._SetCellValue(i, "SalesPriceCopy", tableDetails.Rows[i]["SalesPrice"].ToString());
                                                            ItemsGrid._SetCellValue(i, "Expirable", Convert.ToInt16(item.Expirable).ToString());
                                                            ItemsGrid._SetCellValue(i, "Parts", item.Parts.ToString());
                                                            ItemsGrid._SetCellValue(i, "CostPrice", tableDetails.Rows[i]["CostPrice"].ToString());
                                                            ItemsGrid._SetCellValue(i, "CostPriceCopy", tableDetails.Rows[i]["CostPrice"].ToString());

                                                            // Current stock per item is summed from the cached
                                                            // work table, as in the other fill paths.
                                                            double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + ItemCode).ToString(), out double workPacks);
                                                            double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + ItemCode).ToString(), out double workUnits);
                                                            ItemsGrid._SetCellValue(i, "WorkPacks", workPacks.ToString());
                                                            ItemsGrid._SetCellValue(i, "Workunits", workUnits.ToString());
                                                        }
                                                    }
                                                    // This loop also marks returned lines. A non-zero
                                                    // Returned value highlights the row and sets return,
                                                    // Loadedreturn and LoadedreturnID, so the edit save
                                                    // can tell which of the four return cases applies.
                                                    for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                                    {
                                                        string ItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                                                        if (string.IsNullOrEmpty(ItemCode)) continue;
                                                        var id = tableDetails.Rows[i]["ID"].ToString();
                                                        if (ItemsLoader.TryGetItem(ItemCode, false, out ItemClass item))
                                                        {
                                                            ItemsGrid._SetCellValue(i, "ItemID", item.ID.ToString());
                                                            ItemsGrid._SetCellValue(i, "LoadedItemID", item.ID.ToString());
                                                            ItemsGrid._SetCellValue(i, "LoadedID", id);
                                                            ItemsGrid._SetCellValue(i, "LoadedPacks", tableDetails.Rows[i]["packs"].ToString());
                                                            ItemsGrid._SetCellValue(i, "LoadedUnits", tableDetails.Rows[i]["Units"].ToString());
                                                            ItemsGrid._SetCellValue(i, "ItemVatEnabled", item.IsVatEnabled ? "1" : "0");
                                                            ItemsGrid._SetCellValue(i, "Name", item.Name);
                                                            ItemsGrid._SetCellValue(i, "SalesPrice", tableDetails.Rows[i]["SalesPrice"].ToString());
                                                            ItemsGrid._SetCellValue(i, "SalesPriceCopy", tableDetails.Rows[i]["SalesPrice"].ToString());
                                                            ItemsGrid._SetCellValue(i, "Expirable", Convert.ToInt16(item.Expirable).ToString());
                                                            ItemsGrid._SetCellValue(i, "Parts", item.Parts.ToString());
                                                            ItemsGrid._SetCellValue(i, "CostPrice", tableDetails.Rows[i]["CostPrice"].ToString());
                                                            ItemsGrid._SetCellValue(i, "CostPriceCopy", tableDetails.Rows[i]["CostPrice"].ToString());

                                                            double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + ItemCode).ToString(), out double workPacks);
                                                            double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + ItemCode).ToString(), out double workUnits);
                                                            ItemsGrid._SetCellValue(i, "WorkPacks", workPacks.ToString());
                                                            ItemsGrid._SetCellValue(i, "Workunits", workUnits.ToString());
                                                            if (tableDetails.Rows[i]["Returned"].ToInt() > 0)
                                                            {
                                                                ItemsGrid._HighLighRow(i, true);
                                                                ItemsGrid._SetCellValue(i, "return", "1");
                                                                ItemsGrid._SetCellValue(i, "Loadedreturn", "1");
                                                                ItemsGrid._SetCellValue(i, "LoadedreturnID", tableDetails.Rows[i]["Returned"].ToString());
                                                            }
                                                        }
                                                    }


                                                    // The grid's final row is dropped before the rows
                                                    // are accepted, so LoadedData and the row indices
                                                    // cover only the stored lines.
                                                    ItemsGrid._dataSource.Rows.RemoveAt(ItemsGrid._dataSource.Rows.Count - 1);
                                                    // Accepting every row makes it Unchanged. Later
                                                    // edits then show as Modified and new rows as Added,
                                                    // which is what the edit save switches on.
                                                    foreach (DataRow item in ItemsGrid._dataSource.Rows)
                                                    {
                                                        item.AcceptChanges();
                                                    }
                                                    // A detached copy is kept, so the original values
                                                    // remain for the reversal even after the grid cells
                                                    // are edited.
                                                    LoadedData = ItemsGrid._dataSource.Copy();

                                                    WindowState = State.Loaded;
                                                    HeaderGrid.IsEnabled = false;
                                                    ItemsGrid.IsReadOnly = true;
                                                    Printbutton.Visibility = PrintLabels.Visibility = Visibility.Visible;
                                                    // Editing is offered only for an unsettled invoice
                                                    // that the database marks editable. Otherwise a
                                                    // message explains why it stays read-only.
                                                    if (!tableHeader.Rows[0]["Settled"].ToBool() && tableHeader.Rows[0]["IsEditable"].ToBool())
                                                    {
                                                        EditButton.Visibility = Visibility.Visible;
                                                        EditButton.Focus();
                                                    }
                                                    else
                                                    {
                                                        msg.MessageBox(TranslateExtension.Translate("nonEditablePurchaseInvoice"));
                                                    }
                                                }));
                                            }
                                        };
                                        bulkFillRequestResult.Execute("", "", false, true, false, null, "", 20, true);
                                    }
                                    else
                                    {
                                        msg.MessageBox("Error \n Faild To Connect To Server", 10);
                                    }
                                }
                            }
                            else
                            {
                                // No match resets the screen and sends focus back to the Start
                                // button.
                                RestHeader();
                                IdeaMessage msg = new IdeaMessage();
                                msg.MessageBox(TranslateExtension.Translate("noPurchaseInvoicesFound"));
                                StartNew.Focus();
                            }
                        }));
                    }
                };
                // The first query is executed. Everything after it happens in the nested Results
                // handlers.
                bulkFillRequestResult.Execute("", "", false, true, false, null, "", 20, true);
            }
            else { IdeaMessage msg = new IdeaMessage(); msg.MessageBox("Error \n Faild To Connect To Server"); }
        }
        /// <summary>
        /// Enters search mode. The header is opened with a read-only grid, and Enter in the code
        /// box or a supplier choice calls LoadInvo.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsLoader.IsLoaded)
            {
                WindowState = State.Edit;
                Printbutton.Visibility = PrintLabels.Visibility = Search.Visibility = Visibility.Collapsed;
                StartNew.Visibility = Visibility.Collapsed;
                HeaderGrid.IsEnabled = true;
                ItemsGrid.IsReadOnly = true;
                InvoID.Textbox.Focus();

            }
            else
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("Items was not loaded yet");
            }
        }
        /// <summary>
        /// Unlocks a loaded invoice for editing, for administrators or users with CanEditPurchases
        /// only.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanEditPurchases)
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox(TranslateExtension.Translate("permissionNeeded"));
            }
            else
            {
                HeaderGrid.IsEnabled = true;
                ItemsGrid.IsReadOnly = false;
                EditButton.Visibility = Visibility.Collapsed;
                Printbutton.Visibility = PrintLabels.Visibility = Visibility.Hidden;
                ExtraDiscount._IsReadOnly = ExtraCharge._IsReadOnly = MemoTextbox._IsReadOnly = false;
                // EditLoaded comes after Saved in the enum, so the first grid change switches the
                // state to InvUpdate and Exit then saves the edits.
                WindowState = State.EditLoaded;
                // A blank row is added so items can be appended, and it arrives with Added state
                // for the edit save.
                ItemsGrid.AddDataWithNewRow();
                ItemsGrid.Focus();
                ItemsGrid._MoveTextBox(ItemsGrid._Rows - 1, 0);
            }
        }
        /// <summary>
        /// Sets _PurchasesType and rebuilds the grid for it. Returns false only when the selector
        /// is cancelled.
        /// </summary>
        bool SelectType()
        {
            // With any business type other than _none, the cost-based type is used without asking.
            if (Settings.BusinessType != BusinessTypes._none)
            {
                _PurchasesType = PurchasesType._ByCost;
                Gridinit(true);
                return true;
            }
            // A two-row choice list holding each type's enum integer and its label. The selector
            // returns the chosen integer as selectedTypeID.
            DataTable _DataSource = new DataTable();
            _DataSource.Columns.Add("ID");
            _DataSource.Columns.Add("Type");
            DataRow byDiscountRow = _DataSource.NewRow();
            byDiscountRow[0] = (int)PurchasesType._ByDiscount;
            byDiscountRow[1] = "بحساب نسبه الخصم للأصناف";
            DataRow byCostRow = _DataSource.NewRow();
            byCostRow[0] = (int)PurchasesType._ByCost;
            byCostRow[1] = "بحساب سعر التكلفه لكل صنف";
            _DataSource.Rows.Add(byDiscountRow);
            _DataSource.Rows.Add(byCostRow);
            IdeaMessage msg = new IdeaMessage();
            if (msg.Selector(_DataSource, "اختيار نوع الفاتوره", new List<string>
            {
                "ID",
                "Type"
            }, new List<TextAlignment>
            {
                TextAlignment.Center,
                TextAlignment.Left
            }, 0, 1, out int selectedTypeID, out string returnedValue, "Type"))
            {
                // The chosen integer is cast back to PurchasesType and the grid columns are
                // rebuilt for it.
                if ((int)_PurchasesType != selectedTypeID)
                {
                    _PurchasesType = (PurchasesType)selectedTypeID;
                    Gridinit(true);
                }
                else
                {
                    _PurchasesType = (PurchasesType)selectedTypeID;
                    Gridinit(true);
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Rebuilds the grid columns for the current _PurchasesType. The add order fixes the column
        /// indices used by the caret-skip rules and by print_Click's column lists.
        /// </summary>
        void Gridinit(bool buildcolumn = false)
        {
            // Both the data columns and the visual columns are cleared, so a second call does not
            // leave columns from the other layout behind.
            ItemsGrid._dataSource.Columns.Clear();
            ItemsGrid.Columns.Clear();
            ItemsGrid._Reset(buildcolumn);
            // Shared leading columns: 0 ItemID (the item code Selector), 1 Name, 2 packs, 3 Units
            // and 4 SalesPrice, in both layouts.
            ItemsGrid._AddColumn("code", "ItemID", 80, ColumnDataTypesEnum.String, ColumnType.Selector, TextAlignment.Center, null, null, true, true, false, false, null);
            ItemsGrid._AddColumn("name", "Name", 220, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Left, null, null, false, false, true, false, null);
            ItemsGrid._AddColumn("packs", "packs", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericB, TextAlignment.Center, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn("units", "Units", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericD, TextAlignment.Center, null, null, false, false, false, false, 0);
            // Cost-based layout: CostPrice is entered, and trade_discount is calculated from it.
            // Example: SalesPrice 50 and CostPrice 40 give 20. ExtraDiscount is fixed at 0.
            if (_PurchasesType == PurchasesType._ByCost)
            {
                ItemsGrid._AddColumn("tax", "tax", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn("costPrice", "CostPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);
                ItemsGrid._AddCalculatedColumn("discount", "trade_discount", "(SalesPrice-CostPrice)/SalesPrice*100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, null);
                ItemsGrid._AddCalculatedColumn("extraDiscount", "ExtraDiscount", "0", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, null);
                ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 70, ColumnDataTypesEnum.simpleDate, ColumnType.DateTime, TextAlignment.Center, null, null, true, true, false, false, null);
                ItemsGrid._AddColumn("batchNumber", "BatchNumber", Settings.BatchNumberEnabled ? 70 : 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, Settings.BatchNumberEnabled, Settings.BatchNumberEnabled, false, false, null);
                ItemsGrid._AddColumn("bonus", "bonus", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
                // profitPercent uses the same expression as trade_discount, as a visible margin
                // column.
                ItemsGrid._AddCalculatedColumn("profitPercent", "profitPercent", "(SalesPrice-CostPrice)/SalesPrice*100", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, null);
                ItemsGrid._AddColumn("expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, null);
                ItemsGrid._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, null);
            }
            else
            {
                // Discount-based layout: trade_discount and ExtraDiscount are entered, and
                // CostPrice is calculated from them.
                ItemsGrid._AddColumn("tax", "tax", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn("discount", "trade_discount", 65, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn("extraDiscount", "ExtraDiscount", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
                // Example: SalesPrice 100, trade_discount 20, ExtraDiscount 10 and tax 2 give
                // 100*80/100*90/100-2 = 70.
                ItemsGrid._AddCalculatedColumn("costPrice", "CostPrice", "SalesPrice*(100-trade_discount)/100*(100-ExtraDiscount)/100-tax", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, null);
                ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 70, ColumnDataTypesEnum.simpleDate, ColumnType.DateTime, TextAlignment.Center, null, null, true, true, false, false, null);
                ItemsGrid._AddColumn("batchNumber", "BatchNumber", Settings.BatchNumberEnabled ? 70 : 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, Settings.BatchNumberEnabled, Settings.BatchNumberEnabled, false, false, null);
                ItemsGrid._AddColumn("bonus", "bonus", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
                ItemsGrid._AddColumn("expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, null);
                ItemsGrid._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, null);
            }
            // Shared trailing columns start here: VAT settings, computed totals, and hidden state
            // columns with width 0.
            ItemsGrid._AddColumn("vatPercent", "VatPercent", 55, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);
            ItemsGrid._AddColumn("", "ItemVatEnabled", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, false, false, 0);
            // TotalCost leaves out bonus. Example: 2 packs, 6 units, Parts 12 and CostPrice 10
            // give (2 + 0.5) * 10 = 25.
            ItemsGrid._AddCalculatedColumn("totalCost", "TotalCost", "((packs+Units/Parts)*CostPrice)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, null);
            // VatValue counts bonus quantities. Example: bonus 1, 2 packs, 6 units, Parts 12,
            // CostPrice 10 and 14% give 3.5 * 10 * 14 / 100 = 4.9.
            ItemsGrid._AddCalculatedColumn("vatValue", "VatValue", "((bonus+packs+Units/Parts)*CostPrice)*VatPercent/100", 55, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, null);
            // The sales VAT rate is written into the expression when the grid is built.
            // ItemVatEnabled 0 zeroes it for each row, and a change to the VAT setting only
            // applies after another Gridinit.
            ItemsGrid._AddCalculatedColumn("", "SalesVatValue", string.Format("((bonus+packs+Units/Parts)*SalesPrice)*{0}/100*ItemVatEnabled", Vat.OnSales ? Vat.VatPercent : 0), 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, null);
            // SalesValue includes bonus and feeds the footer sales value and margin in CalcTotal.
            ItemsGrid._AddCalculatedColumn("salesValue", "SalesValue", "((packs+bonus+Units/Parts)*SalesPrice)", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, null);
            // Stock on hand, filled from the cached work table when a row gets its item.
            ItemsGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Workunits", "Workunits", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NumericC, TextAlignment.Center, null, null, true, false, false, false, 0);
            // LoadedItemID, LoadedID, LoadedPacks and LoadedUnits keep a loaded line's original
            // item and PurchaseItems id for the edit save.
            ItemsGrid._AddColumn("LoadedItemID", "LoadedItemID", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Selector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedID", "LoadedID", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Selector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedPacks", "LoadedPacks", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Selector, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedUnits", "LoadedUnits", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Selector, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Copies of the starting prices. VaildedCostPrice compares CostPriceCopy with
            // CostPrice to find changed cost prices.
            ItemsGrid._AddColumn("SalesPriceCopy", "SalesPriceCopy", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn("CostPriceCopy", "CostPriceCopy", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);
            // Filled by print_Click with each row's expiry as MM/yyyy.
            ItemsGrid._AddColumn("dt", "dt", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);
            // return marks a line as returned. Loadedreturn and LoadedreturnID keep its state as
            // loaded, and the return invoice line id.
            ItemsGrid._AddColumn("return", "return", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);
            ItemsGrid._AddColumn("Loadedreturn", "Loadedreturn", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);
            ItemsGrid._AddColumn("LoadedreturnID", "LoadedreturnID", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, false, false, false, null);

        }
        /// <summary>
        /// Opens the labels window with LoadLabels(0, true), and shows it only when that call
        /// returns true.
        /// </summary>
        private void LabelsBag_Click(object sender, RoutedEventArgs e)
        {
            windows.LabalBag labalBag = new windows.LabalBag();
            if (labalBag.LoadLabels(0, true))
                labalBag.ShowDialog();
        }
        /// <summary>
        /// Builds a print preview from the PurchaseInvoice.tml template. The item block used
        /// depends on the invoice type, and the header and totals are added as single values.
        /// </summary>
        private void print_Click(object sender, RoutedEventArgs e)
        {
            IdeaTemplatePrinting print = new IdeaTemplatePrinting(5, 6, 1, 1, null, "Segoe UI", 12, 2, 10);
            print.InitTemplate("PurchaseInvoice.tml", "main");
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                var ItemCode = ItemsGrid._GetCellValue(i, "ItemID");
                // Rows with no item code or code "0" are removed from the grid before printing.
                // Other rows get their expiry copied into dt as MM/yyyy.
                if (string.IsNullOrEmpty(ItemCode) || ItemCode == "0") ItemsGrid._dataSource.Rows.RemoveAt(i);
                else
                {
                    if (DateTime.TryParse(ItemsGrid._GetCellValue(i, "ExpiryDate"), out DateTime date))
                        ItemsGrid._SetCellValue(i, "dt", date.ToString("MM/yyyy"));
                }
            }
            if (_PurchasesType == PurchasesType._ByCost)
            {
                // Counting columns as Gridinit adds them for the cost-based layout, these indices
                // pick ItemID, TotalCost, VatValue, bonus, ExpiryDate, CostPrice, Units, packs,
                // SalesPrice, Name and BatchNumber, paired by position with the InitData
                // placeholders.
                DataTable printTable = ItemsGrid._dataSource.DataTableSelectColumns(0, 17, 18, 11, 9, 6, 3, 2, 4, 1, 10);
                printTable.Columns.Add(new DataColumn("ExpiryDateFormatted", typeof(string)));
                foreach (DataRow i in printTable.Rows)
                {
                    // Names longer than 35 characters are cut and trimmed for the template.
                    // ExpiryDateFormatted holds the yyyy/MM text matched to the final <ExpiryDate>
                    // placeholder.
                    if (i["Name"].ToString().Length > 35)
                    {
                        i["Name"] = i["Name"].ToString().Substring(0, 35).Trim();
                    }
                    if (DateTime.TryParse(i["ExpiryDate"].ToString(), out DateTime expiry))
                        i["ExpiryDateFormatted"] = expiry.ToString("yyyy/MM");
                }
                print.InitTemplate("PurchaseInvoice.tml", "ByCostValue");
                print.InitData(new string[] { "<itemID>", "<LineTotal>", "<LineVat>", "<Bonus>", "<ExpiryDate>", "<LineCostPrice>", "<Units>", "<Packs>", "<SalesPrice>", "<ItemName>", "<BatchNumber>", "<ExpiryDate>" }, printTable);

            }
            else
            {
                // Discount-based layout: ItemID, TotalCost, bonus, ExpiryDate, VatValue,
                // ExtraDiscount, trade_discount, Units, packs, SalesPrice, Name and BatchNumber.
                // This gives twelve columns, plus ExpiryDateFormatted for the thirteenth
                // placeholder.
                DataTable printTable = ItemsGrid._dataSource.DataTableSelectColumns(0, 16, 11, 9, 17, 7, 6, 3, 2, 4, 1, 10);
                printTable.Columns.Add(new DataColumn("ExpiryDateFormatted", typeof(string)));
                foreach (DataRow i in printTable.Rows)
                {
                    if (i["Name"].ToString().Length > 35)
                    {
                        i["Name"] = i["Name"].ToString().Substring(0, 35).Trim();
                    }
                    if (DateTime.TryParse(i["ExpiryDate"].ToString(), out DateTime expiry))
                        i["ExpiryDateFormatted"] = expiry.ToString("yyyy/MM");
                }
                print.InitTemplate("PurchaseInvoice.tml", "ByDiscount");
                print.InitData(new string[] { "<itemID>", "<LineTotal>", "<Bonus>", "<ExpiryDateX>", "<LineVat>", "<LineExtraDiscount>", "<LineDiscount>", "<Units>", "<Packs>", "<SalesPrice>", "<ItemName>", "<BatchNumber>", "<ExpiryDate>" }, printTable);

            }
            // Header values come straight from the controls, and LoadedTicketID is the stored
            // invoice id, or 0 for an unsaved one.
            print.SingleData("<InvoiceID>", LoadedTicketID.ToString());
            print.SingleData("<InvoiceCode>", InvoID._Text);
            print.SingleData("<VendorName>", Supplier._Text);
            print.SingleData("<InvoiceDate>", Invodate._Text);
            print.SingleData("<ExtraDiscount>", ExtraDiscount._Text);
            print.SingleData("<ExtraCharge>", ExtraCharge._Text);
            print.SingleData("<totalVat>", VatTotal._Text);
            print.SingleData("<Total>", Total._Text);
            print.SingleData("<TotalAdjust>", Total._Text);
            print.SingleData("<TotalString>", "");
            print.SingleData("<SubTotal>", SubTotal._Text);
            print._PrinterToUse = Settings.ReportsPrinter;
            // Printing moves the window to Loaded, so a later Exit click resets instead of saving.
            WindowState = State.Loaded;
            print.Preview();
        }
        /// <summary>
        /// Prints labels for the invoice on screen. Each item with BarcodePrint gets a row in the
        /// labels window, with a count and a VAT-inclusive price.
        /// </summary>
        private void PrintLabels_Click(object sender, RoutedEventArgs e)
        {
            var labelsCount = 0;
            foreach (var item in ItemsGrid._dataSource.Rows)
            {
                var dataRow = (DataRow)item;
                if (!string.IsNullOrEmpty(dataRow["ItemID"].ToString()))
                    if (ItemsLoader.TryGetItem(dataRow["ItemID"].ToString(), false, out ItemClass itemm))
                        if (itemm.BarcodePrint)
                        {
                            labelsCount++;
                        }
            }
            if (labelsCount == 0)
            {
                msg.MessageBox(TranslateExtension.Translate("noLabelsFound"));
                return;
            }
            // The supplier id is used as the short name unless the ShortName lookup returns a row.
            string supplierShortName = Supplier._ID.ToString();
            IdeaBulkSql bulk = new IdeaBulkSql(true, true);
            if (bulk.OpenConnection())
            {
                bulk.Get(string.Format("Select ShortName From Suppliers Where ID={0}", Supplier._ID));
                msg.PleasewaitShow(delegate (PleaseWaitWindow q)
                {
                    bulk.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        if (!e1.Result.IsSuccessful) return;
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            supplierShortName = e1.Result.Gets[0].Table.Rows[0]["ShortName"].ToString();
                        }
                    };
                    bulk.Execute("", "", false, true, false, null, "", 0);
                },
                delegate (PleaseWaitWindow q)
                {
                });
            }
            // The labels window is first loaded with the invoice's stored labels, then rows from
            // the grid are appended to it.
            if (ItemsGrid._dataSource.Rows.Count > 0)
            {
                windows.LabalBag labalBag = new windows.LabalBag();
                labalBag.ItemsGrid._dataSource.Rows.Clear();
                labalBag.LoadLabels(LoadedTicketID.ToLong(), false);
                for (int l = 0; l < ItemsGrid._dataSource.Rows.Count; l++)
                {
                    var row = ItemsGrid._dataSource.Rows[l];
                    if (row["ItemID"].ToString() != "" && ItemsLoader.TryGetItem(row["ItemID"].ToString(), false, out ItemClass item))
                    {
                        if (item.BarcodePrint)
                        {
                            // The count is packs plus bonus plus 1 for loose units, the code is
                            // item id plus 100000, and the price adds VAT. Example: SalesPrice 100
                            // at 14% VAT gives 114.
                            labalBag.ItemsGrid.AddDataWithNewRow(row["packs"].ToInt() + row["bonus"].ToString().ToInt() + (row["units"].ToString().ToInt() == 0 ? 0 : 1), row["Name"].ToString(), row["ExpiryDate"], row["ItemID"], "", "", int.Parse(row["ItemID"].ToString()) + 100000, row["SalesPrice"], supplierShortName, "", "", Supplier._Text, "", item.GTIN, item.xMemo, item.GuarantyInfo, item.Description, item.CategoryName, "", row["VatPercent"].ToDouble() > 0 ? true : false
                                , (row["SalesPrice"].ToDouble() + row["SalesPrice"].ToDouble() * row["VatPercent"].ToDouble() / 100).ToString(IdeaSettings.NumberFormat)
                            );
                        }
                    }
                }
                labalBag.ShowDialog();
            }
        }
        /// <summary>
        /// Runs after a supplier is chosen. A supplier without EnablePurchasing is rejected. In
        /// search mode the choice filters the invoice search, and otherwise it opens the grid for
        /// entry.
        /// </summary>
        private void Supplier__OnAfterSelect(int SelectedID)
        {
            // The local suppliers table is queried for the id together with EnablePurchasing=1,
            // and no match stops here.
            if (!ItemsLoader.suppliers.Select(string.Format("ID={0} AND EnablePurchasing=1", SelectedID)).Any())
            {
                msg.MessageBox(TranslateExtension.Translate("selectedSupplierNotEnabledForPurchasing"));
                return;
            }
            if (WindowState == State.Edit)
            {
                string sdate = "";
                // The date box counts as a date filter only when it holds more than 4 characters.
                if (Invodate._Text.Length > 4) sdate = IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text));
                LoadInvo("", Supplier._ID, sdate);
            }
            else
            {
                // The grid setup is queued on the dispatcher, so the grid initializes and takes
                // focus after the picker has finished its own selection handling.
                Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    ItemsGrid._InitializeEdit(null, Autosize: false, false);
                    ExtraCharge._IsReadOnly = MemoTextbox._IsReadOnly = false;
                    ExtraDiscount._IsReadOnly = false;
                    ItemsGrid.Focus();
                    ItemsGrid.IsReadOnly = false;
                }));
            }
        }
        /// <summary>
        /// Escaping the supplier picker in search mode searches every supplier, filtered by date
        /// when one is entered.
        /// </summary>
        private void Supplier__OnEscapeWithNoSelect()
        {
            if (WindowState == State.Edit)
            {
                string sdate = "";
                if (Invodate._Text.Length > 4) sdate = IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text));
                LoadInvo("", 0, sdate);
            }
        }
        /// <summary>
        /// Changes to the extra charge or extra discount go straight into Total and the margin.
        /// </summary>
        private void ExtraCharge__TextChanged(string NewText)
        {
            CalcTotal();
        }
        private void ExtraDiscount__TextChanged(string NewText)
        {
            CalcTotal();
        }
        /// <summary>
        /// Screen modes. ItemsGrid_OnRowValueChanged compares them with Saved, so reordering
        /// members changes which ones count as new entry (before Saved) and which as editing (from
        /// Saved on). The integer value is also stored in cache headers.
        /// </summary>
        enum State
        {
            None,
            New,
            HeadVaild,
            InvNewNewItem,
            Saved,
            Edit,
            Loaded,
            EditLoaded,
            InvUpdate
        }
        /// <summary>
        /// These integer values are stored in PurchaseInvoices.InvoiceType and in cache headers, so
        /// changing them would misread invoices that are already saved.
        /// </summary>
        enum PurchasesType
        {
            _ByCost = 1,
            _ByDiscount = 0
        }
    }
}
