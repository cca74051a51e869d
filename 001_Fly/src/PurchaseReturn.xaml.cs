/*
 * Runs a purchase-return window with two flows: recording a new return and reopening a saved one
 * to change it. For a new return, the user starts a record, fills the header (code, date,
 * supplier, store) and enters items in ItemsGrid. Totals are recalculated whenever rows change.
 * The finish button (Button_Click) then queues the invoice, its item lines, the stock-out
 * movements and, when the supplier is another branch, a branch ticket on one IdeaBulkSql batch and
 * commits it. Search and LoadInvo reopen a saved return and snapshot its rows into LoadedData, so
 * an edit can reverse the old stock movements before applying the new ones. The WindowState field
 * ties the steps together: it decides what the shared exit/finish button does.
 */
using Fly.windows;

using Privemex.Framework;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Fly
{
    public partial class PurchasesReturn
    {
        IdeaBulkSql _Bulk = new IdeaBulkSql();
        /// <summary>
        /// Identity of the return being built. It is written as both GUID and InvoiceRef2 of the
        /// new PurchaseInvoices row and as the GUID of a branch ticket. The final query looks the
        /// saved invoice up by it. RestHeader replaces it after every save or reset, so each new
        /// return gets its own value.
        /// </summary>
        string _GUID;
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Current step of the window, set by the click and grid handlers. Button_Click switches on
        /// it, and ItemsGrid_OnNewRowAdded compares it with State.Saved, so the order of the State
        /// members matters.
        /// </summary>
        State WindowState;
        /// <summary>
        /// Set by Supplier__OnAfterSelect and LoadInvo when the chosen supplier's GUID matches a
        /// branch other than the current one. When true, saving also writes BranchesSalesTickets
        /// and BranchesSalesItems rows addressed to toBranchID.
        /// </summary>
        bool isBranchTransfer = false;
        int toBranchID = 0;
        /// <summary>
        /// GUID of the selected supplier, copied into BranchesSalesTickets.SupplierGuid. RestHeader
        /// does not clear it; the next supplier selection or load overwrites it.
        /// </summary>
        string supplierGUID = "";
        /** The Id of the loaded purchase return invoice*/
        ulong LoadedTicketID = 0;
        /*After loaded the table contains the loaded data */
        DataTable LoadedData;
        /// <summary>
        /// Amount from the end dialog when saving, or the stored AmountAdjustment when loading.
        /// Returns saved here store that amount negated, so a return closed at 150 is loaded as
        /// -150 and Print_Click shows it as 150.00.
        /// </summary>
        double loadedTotalPrinted = 0;
        /// <summary>
        /// InvoiceRef2 of the loaded invoice. New saves set it equal to the branch ticket GUID, so
        /// an edit uses it to find and rewrite that ticket, and it is written back to the invoice
        /// unchanged.
        /// </summary>
        string loadedInvoiceRef2 = "";

        public PurchasesReturn()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("purchasesReturn"); // PurchaseSettlement looks for an open return by this title
            // A fresh identity for the first return opened in this window.
            _GUID = Engines.GetGuid();
            // Both the added-row and changed-value events go to the same handler, so totals and
            // the state step follow any grid change, not only new rows.
            ItemsGrid.OntextBoxMoving += ItemsGrid_OntextBoxMoveing;
            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            this.KeyDown += new KeyEventHandler(Purchasesinvoice_KeyDown);
            this.Loaded += new RoutedEventHandler(Purchasesinvoice_Loaded);
            ItemsGrid.OnNewRowAdded += ItemsGrid_OnNewRowAdded;
            ItemsGrid.OnRowValueChanged += ItemsGrid_OnNewRowAdded;
            // Enter in the invoice-code box has two meanings. In search mode (State.Edit) with
            // text present, it looks up saved returns by that code. In every other case it just
            // moves the cursor to the date.
            InvoID.KeyDown += (object sender, KeyEventArgs e) =>
            {
                if (e.Key == Key.Return)
                {
                    if (WindowState == State.Edit && !string.IsNullOrEmpty(InvoID._Text))
                    {
                        LoadInvo(InvoID._Text, 0, "");
                    }
                    else
                    {
                        Invodate.Textbox.Focus();
                    }
                }
            };
            Invodate.KeyDown += (object sender, KeyEventArgs e) =>
            {
                if (e.Key == Key.Return) Supplier.Focus();
            };
        }

        private void Purchasesinvoice_KeyDown(object sender, KeyEventArgs e)
        {
            // Keeps letters typed into the code cell from firing shortcuts. For keys outside this
            // list, a text box in column 0 stops the handler unless its whole text is selected. An
            // empty box (0 of 0 characters selected) lets the shortcut through. The listed
            // arithmetic keys skip the check but then match none of the branches below.
            if (e.Key != Key.D8 && e.Key != Key.Multiply && e.Key != Key.Add
                && e.Key != Key.Subtract && e.Key != Key.Divide
                && e.Key != Key.OemPlus && e.Key != Key.OemMinus && e.Key != Key.Oem2)
            {
                ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0, out UIElement c);
                if (c is IdeaTextbox temp && temp.SelectionLength != temp.Text.Length)
                {
                    return;
                }
            }
            if (e.Key == Key.I)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    return;
                }

                // Marked handled so the letter is not also typed into the grid.
                e.Handled = true;
                int r = ItemsGrid._SelectedRow;
                int i = ItemsGrid._GetCellValue(r, "ItemID").ToInt();
                // The selected row is often the blank entry row, so the handler falls back to the
                // row above, capped at the last real row. With 6 rows (the last blank) and row 5
                // selected, Math.Min(4, 4) picks row 4.
                if (i == 0)
                {
                    //try getting the row before the currently selected
                    r = Math.Min(ItemsGrid._SelectedRow - 1, ItemsGrid._Rows - 2);
                    i = ItemsGrid._GetCellValue(r, "ItemID").ToInt();
                }
                if (i == 0) return;
                ProductDataWindow productWindow = new ProductDataWindow();
                productWindow.ProductDataControl.Load(i);
                productWindow.Owner = Application.Current.MainWindow;
                // The row is refreshed only if the product dialog was confirmed and the item is
                // still found in the loaded cache. It is rebuilt from the item exactly as an
                // ItemID entry would do it.
                if (productWindow.ShowDialog() == true && ItemsLoader.TryGetItem(i.ToString(), false, out ItemClass itm, false, false))
                {
                    ItemsGrid._SetCellValue(r, "ItemID", itm.ID.ToString());
                    ItemsGrid._SetCellValue(r, "Name", itm.Name);
                    ItemsGrid._SetCellValue(r, "SalesPrice", itm.SalesPrice.ToString());
                    ItemsGrid._SetCellValue(r, "SalesPriceCopy", itm.SalesPrice.ToString());
                    ItemsGrid._SetCellValue(r, "Expirable", Convert.ToInt16(itm.Expirable).ToString());
                    ItemsGrid._SetCellValue(r, "Parts", itm.Parts.ToString());
                    ItemsGrid._SetCellValue(r, "Tax", itm.Tax.ToString());
                    // VAT percent is filled only when the item has VAT enabled and VAT applies to
                    // purchases. Otherwise it is 0, which makes the VatValue column zero for the
                    // row.
                    ItemsGrid._SetCellValue(r, "VatPercent", itm.IsVatEnabled && Vat.OnPurchases ? Vat.VatPercent.ToString() : "0");
                    // Without a recorded cost, the item's own trade and extra discounts are used.
                    // With a cost, the discount is derived from it instead: sales 100 and cost 80
                    // give (100-80)/100*100 = 20 and an extra discount of 0.
                    if (itm.CostPrice == null)
                    {
                        ItemsGrid._SetCellValue(r, "Discount", itm.TradeDiscount.ToString());
                        ItemsGrid._SetCellValue(r, "ExtraDiscount", itm.ExtraDiscount.ToString());
                    }
                    else
                    {
                        ItemsGrid._SetCellValue(r, "Discount", ((itm.SalesPrice - itm.CostPrice) / itm.SalesPrice * 100).ToString());
                        ItemsGrid._SetCellValue(r, "ExtraDiscount", "0");
                    }
                    if (itm.Expirable)
                        ItemsGrid._SetCellValue(r, "ExpiryDate", itm.ExpiryDate.ToString("yyyy/MM"));
                    // With no recorded cost, cost is the sales price after both discounts, minus
                    // tax. Sales 100, trade discount 10, extra 5 and tax 2 give 100*0.90*0.95-2 =
                    // 83.5. The same figure is stored in CostPriceCopy.
                    ItemsGrid._SetCellValue(r, "CostPrice", itm.CostPrice != null ? itm.CostPrice.ToString()
                        : (itm.SalesPrice * (100 - itm.TradeDiscount) / 100 * (100 - itm.ExtraDiscount) / 100 - itm.Tax).ToString());
                    ItemsGrid._SetCellValue(r, "CostPriceCopy", itm.CostPrice != null ? itm.CostPrice.ToString()
                        : (itm.SalesPrice * (100 - itm.TradeDiscount) / 100 * (100 - itm.ExtraDiscount) / 100 - itm.Tax).ToString());
                    //get work packs and units
                    double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + itm.ID.ToString()).ToString(), out double WorkPack);
                    // Both sums filter only on item_id, so they cover every store. When the item
                    // has no Work rows, Compute gives DBNull, the empty string fails TryParse, and
                    // the cell shows 0.
                    double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + itm.ID.ToString()).ToString(), out double WorkUnit);
                    ItemsGrid._SetCellValue(r, "WorkPacks", WorkPack.ToString());
                    ItemsGrid._SetCellValue(r, "Workunits", WorkUnit.ToString());
                    // A row not already Modified is re-marked as Added. The edit save inserts
                    // Added rows and updates Modified ones, so a loaded line whose item changed
                    // stays Modified and keeps its update path.
                    if (ItemsGrid._dataSource.Rows[r].RowState != DataRowState.Modified)
                    {
                        ItemsGrid._dataSource.Rows[r].AcceptChanges();
                        ItemsGrid._dataSource.Rows[r].SetAdded();
                    }
                }
            }
            else if (e.Key == Key.U)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    return;
                }
                e.Handled = true;
                int i = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ItemID").ToInt();
                if (i == 0)
                {
                    //try getting the row before the currently selected
                    
                    i = ItemsGrid._GetCellValue(Math.Min(ItemsGrid._SelectedRow - 1, ItemsGrid._Rows - 2), "ItemID").ToInt();
                }
                if (i == 0) return;
                // The U shortcut asks the server for the item's quantities grouped by store and
                // expiry. It also returns counting and store details, which StockCountResult is
                // filled from.
                IdeaBulkSql bulk = new IdeaBulkSql(true);
                //Get the stockCounts
                string query = "select distinct items.id, Items.Name, SalesPrice, sum(Packs), sum(Units), Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted, Isnull(ID3, 0), Isnull(ID5, 0) " +
                                             "From itemswork RIGHT Join Stores Inner Join ([work] inner join items on [work].item_id=items.id) On Stores.ID = [Work].StoreID on itemswork.ItemID = items.ID where Items.ID = " + i + " " +
                                             "Group by items.id, Items.Name, SalesPrice, Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, BarCode, StoreID, Stores.Name, itemswork.LastCounted, ID3, ID5 order by Items.Name";
                if (bulk.OpenConnection(true))
                {
                    bulk.Get(query);
                    // The handler is attached before Execute, so the results of this single Get
                    // arrive through it.
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            // Controls are touched only inside Dispatcher.BeginInvoke, which
                            // queues the work onto the window's dispatcher.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // An item with no Work rows gets a message instead of an empty
                                // stock window.
                                if (e1.Result.Gets[0].Table.Rows.Count == 0)
                                {
                                    new IdeaMessage().MessageBox("لا توجد ارصده مسجله لهذا الصنف ", 10);
                                    return;
                                }
                                StockCountResult sc = new StockCountResult();
                                sc.Fill(e1.Result.Gets[0].Table);
                                // Focus goes back to the grid when the stock window closes, so
                                // entry can continue.
                                sc.Closing += (s4, e4) =>
                                {
                                    ItemsGrid.Focus();
                                };
                            }));
                        }
                    };

                    bulk.Execute();
                }
            }
            else if (e.Key == Key.J)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    return;
                }

                e.Handled = true;
                int i = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ItemID").ToInt();
                if (i == 0)
                {
                    //try getting the row before the currently selected
                    i = ItemsGrid._GetCellValue(Math.Min(ItemsGrid._SelectedRow - 1, ItemsGrid._Rows - 2), "ItemID").ToInt();
                }
                if (i == 0) return;
                // The consumption view returns focus to the grid on closing. It is placed on the
                // main window's canvas only when the item is found in the cache, so an unknown
                // item shows nothing.
                ProductConsumption pc = new ProductConsumption();
                pc.Closing += (s2, e2) =>
                {
                    ItemsGrid.Focus();
                    Keyboard.Focus(ItemsGrid);
                };
                if (ItemsLoader.TryGetItem(i.ToString(), false, out ItemClass itm, false, false))
                {
                    pc.ProductName._Text = itm.Name;
                    pc.LoadItem(itm);
                    (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(pc);
                }
            }
        }
        private void Purchasesinvoice_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts from a clean header in State.None, with only StartNew and Search available.
            RestHeader();
            // A current branch ID of 0 means branch settings are missing. Saving would write a
            // wrong FromBranchID and filter, so the window closes instead.
            if (Settings.BranchCurrent.ID == 0)
            {
                new IdeaMessage().MessageBox("لم يتم تحميل الفروع بشكل صحيح الرجاء الخروج من البرنامج ثم الدخول مرة اخرى", 10);
                Close();
                return;
            }


            // Limits the supplier search to the branch's allowed list when one is set. The list is
            // placed as-is inside an IN (...) filter.
            if (Settings.BranchCurrent.AllowedSuppliers.Length > 0)
                Supplier._ResultSelectFilter = "ID IN (" + Settings.BranchCurrent.AllowedSuppliers + ")";

            // Columns are rebuilt in a fixed order, and other code uses their positions. Column 3
            // is Units and 9 is ExpiryDate in ItemsGrid_OntextBoxMoveing. Print_Click picks data
            // columns 15, 10, 27, 8, 3, 2, 4 and 1, which are TotalCost, bonus, dt, CostPrice,
            // Units, packs, SalesPrice and Name.
            ItemsGrid._dataSource.Columns.Clear();
            ItemsGrid.Columns.Clear();
            ItemsGrid._Reset();
            ItemsGrid._AddColumn("Code", "ItemID", 80, ColumnDataTypesEnum.String, ColumnType.Search, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("Name", "Name", 220, ColumnDataTypesEnum.String, ColumnType.Read, TextAlignment.Left, null, null, false, true);
            ItemsGrid._AddColumn("packs", "packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.Write, TextAlignment.Center, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn("Units", "Units", 40, ColumnDataTypesEnum.intNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("SalesPrice", "SalesPrice", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.Lock, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn("tax", "tax", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn("Discount", "Discount", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("ExtraDiscount", "ExtraDiscount", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("CostPrice", "CostPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.Read, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn("ExpiryDate", "ExpiryDate", 80, ColumnDataTypesEnum.expiryDate, ColumnType.Date, TextAlignment.Center, null, null);
            ItemsGrid._AddColumn("bonus", "bonus", 50, ColumnDataTypesEnum.intNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Margin over sales price: sales 100 and cost 80 give 20.
            ItemsGrid._AddCalculatedColumn("profitPercent", "profitPercent", "(SalesPrice-CostPrice)/SalesPrice*100", 40, ColumnDataTypesEnum.doubleNumber, ColumnType.Read, TextAlignment.Center, null, null);
            ItemsGrid._AddColumn("Expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.RoundSearch, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn("vatPercent", "VatPercent", 55, ColumnDataTypesEnum.doubleNumber, ColumnType.Read, TextAlignment.Center, null, null, true);
            // Line cost excludes bonus. With 2 packs, 6 units, 12 parts per pack and cost 10, it
            // is (2+0.5)*10 = 25. This column feeds SubTotal in CalcTotal.
            ItemsGrid._AddCalculatedColumn("totalCost", "TotalCost", "((packs+Units/Parts)*CostPrice)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, false);
            // VAT is charged on bonus too. Adding 1 bonus pack at 14 percent to the example above
            // gives (1+2+0.5)*10*14/100 = 4.9, summed into VatTotal.
            ItemsGrid._AddCalculatedColumn("vatValue", "VatValue", "((bonus+packs+Units/Parts)*CostPrice)*VatPercent/100", 55, ColumnDataTypesEnum.doubleNumber, ColumnType.Read, TextAlignment.Center, null, null, false);
            // Besides the sales value, this column marks a usable row. The save loops skip any row
            // whose salesValue reads back empty.
            ItemsGrid._AddCalculatedColumn("salesValue", "SalesValue", "((packs+bonus+Units/Parts)*SalesPrice)", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true);
            ItemsGrid._AddCalculatedColumn("GainValue", "GainValue", "((packs+bonus+Units/Parts)*SalesPrice)", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true);
            ItemsGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Workunits", "Workunits", 0, ColumnDataTypesEnum.intNumber, ColumnType.RoundSearch, TextAlignment.Center, null, null, true, false, false, false, 0);
            // The Loaded* columns hold what LoadInvo read from PurchaseItems: the original item,
            // the PurchaseItems row id, and quantities. The edit save uses them to update the
            // right row and to reverse its old stock movement.
            ItemsGrid._AddColumn("LoadedItemID", "LoadedItemID", 0, ColumnDataTypesEnum.intNumber, ColumnType.Search, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedID", "LoadedID", 0, ColumnDataTypesEnum.intNumber, ColumnType.Search, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedPacks", "LoadedPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.Search, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedUnits", "LoadedUnits", 0, ColumnDataTypesEnum.intNumber, ColumnType.Search, TextAlignment.Center, null, null, true, false, false, false, 0);
            // The *Copy columns keep the prices set when the item was entered or loaded. They are
            // written alongside the editable prices and stay hidden.
            ItemsGrid._AddColumn("SalesPriceCopy", "SalesPriceCopy", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Read, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn("CostPriceCopy", "CostPriceCopy", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Read, TextAlignment.Center, null, null, true);
            // Filled by Print_Click with the expiry as MM/yyyy for the <ExpiryDate> placeholder.
            ItemsGrid._AddColumn("dt", "dt", 0, ColumnDataTypesEnum.String, ColumnType.Read, TextAlignment.Center, null, null, true);
            StartNew.Focus();
        }

        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalcTotal();
        }

        /// <summary>
        /// Only suppliers flagged EnablePurchasing=1 are accepted. Any other choice clears the
        /// supplier, disables the store picker and refocuses the supplier box.
        /// </summary>
        private void Supplier__OnAfterSelect(int SelectedID)
        {
            var SelectedSupplier = ItemsLoader.suppliers.Select($"ID={SelectedID} AND EnablePurchasing=1");
            if (!SelectedSupplier.Any())
            {
                msg.MessageBox(TranslateExtension.Translate("selectedSupplierNotEnabledForPurchasing"), 10);
                Store.IsEnabled = false;
                Supplier._ID = 0;
                Supplier._Text = string.Empty;
                Supplier.Focus();
            }
            else
            {
                Store.IsEnabled = true;
                supplierGUID = SelectedSupplier[0]["GUID"].ToString();
                //Check if the selected supplier is a branch
                DataRow branch = ItemsLoader.BranchesLoader.Select($"GUID='{supplierGUID}' AND ID<>{Settings.BranchCurrent.ID}").FirstOrDefault();
                if (branch != null)
                {
                    isBranchTransfer = true;
                    toBranchID = branch["ID"].ToInt();
                }
                else
                {
                    isBranchTransfer = false;
                    toBranchID = 0;
                }
            }
        }

        /// <summary>
        /// Outside search mode, picking a store ends header entry: the header must validate, then
        /// the grid opens for editing on the blank last row, column 0. In search mode the same
        /// choice instead searches saved returns for the chosen supplier.
        /// </summary>
        private void Store__OnAfterSelect(int SelectedID)
        {
            if (WindowState != State.Edit)
            {
                if (!validateHeader())
                    return;
                ItemsGrid._InitializeEdit(null, false, false, 200);
                ItemsGrid._MoveTextBox(ItemsGrid._Rows - 1, 0);
                ItemsGrid.Focus();
                ItemsGrid.IsReadOnly = false;
            }
            if (WindowState == State.Edit && Supplier._Text.Length > 0)
            {
                string InvoFulDate = "";
                // The date filter is added only when the date box has more than four characters.
                // It is converted to a full SQL Server date literal first.
                if (Invodate._Text.Length > 4)
                    InvoFulDate = IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text), DatabaseTypesEnum.SqlServer);
                LoadInvo("", Supplier._ID, InvoFulDate);
            }
        }

        /// <summary>
        /// Moves the state forward once the grid has real lines (more than the single entry row)
        /// and renames the exit button to finish. The step depends on State order: None through
        /// StartGrid lead to StartGrid (a new save). Saved and everything after lead to
        /// EditDataLoaded (an edit save), so editing a loaded return gets the edit path.
        /// </summary>
        private void ItemsGrid_OnNewRowAdded(int newRowID)
        {
            if (ItemsGrid._Rows > 1)
            {
                if (WindowState < State.Saved)
                {
                    WindowState = State.StartGrid;
                    ExitButton.Content = TranslateExtension.Translate("finish");
                }
                else
                {
                    WindowState = State.EditDataLoaded;
                    ExitButton.Content = TranslateExtension.Translate("finish");
                }
            }
            CalcTotal();
        }

        /// <summary>
        /// Totals come from the calculated columns over all grid rows. Subtotal 25 with VAT 4.9
        /// shows 25.00, 4.90 and a total of 29.9 in the configured number format. An empty grid
        /// gives DBNull sums, which fail TryParse and show zeros.
        /// </summary>
        public void CalcTotal()
        {
            double subTotal = 0, totalVat = 0;
            double.TryParse(ItemsGrid._dataSource.Compute("Sum(TotalCost)", "").ToString(), out subTotal);
            double.TryParse(ItemsGrid._dataSource.Compute("Sum(VatValue)", "").ToString(), out totalVat);
            SubTotal._Text = subTotal.ToString("0.00");
            VatTotal._Text = totalVat.ToString("0.00");
            Total._Text = (subTotal + totalVat).ToString(IdeaSettings.NumberFormat);
        }

        private void ItemsGrid_OntextBoxMoveing(int rowID, int ColumnID, ref bool cancel)
        {
            // Units cannot be entered for an item sold only in whole packs (Parts 1), and
            // ExpiryDate is skipped for non-expirable items. Setting cancel stops the cursor from
            // moving into that cell.
            if (ColumnID == 3)
                if (ItemsGrid._GetCellValue(rowID, "Parts") == "1")
                    cancel = true;
            if (ColumnID == 9)
            {
                string tempx = ItemsGrid._GetCellValue(rowID, "Expirable");
                if (ItemsGrid._GetCellValue(rowID, "Expirable") == "0")
                    cancel = true;
            }
        }

        /// <summary>
        /// Checks or completes a cell when Enter is pressed. Setting cancel rejects the typed value
        /// and keeps the cursor in place.
        /// </summary>
        private void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            IdeaTextColumn SelectedColumn = (ItemsGrid.Columns[ColumnID] as IdeaTextColumn);
            switch (SelectedColumn.columnIdentifier)
            {
                case "packs":
                case "Units":
                    // Admins and users allowed to issue zero-stock items skip the stock check.
                    if (Users.CurrentUser.IsAdmin || Users.CurrentUser.CanDispatchZeroStockItemsNonSales)
                        break;
                    // Stock of this item in the selected store, in packs: packs plus units divided
                    // by this row's Parts.
                    double OldRemaing = ItemsLoader.work.Compute("Sum(Packs)+(Sum(Units)/" + ItemsGrid._GetCellValue(rowID, "Parts") + ")", string.Format("item_id={0} And StoreID={1}", ItemsGrid._GetCellValue(rowID, "ItemID"), Store._ID)).ToDouble();
                    //In used to keep track of how many ITEMS the user is deducking from stock
                    double TotalNewRemaining = ItemsGrid._dataSource.Compute($"Sum(Packs)+(Sum(Units)/{ItemsGrid._GetCellValue(rowID, "Parts")})", $"ItemID='{ItemsGrid._GetCellValue(rowID, "ItemID")}'").ToDouble();
                    // The grid total still holds this cell's old value, so the old value is
                    // swapped for the typed one. Example: stock is 5 packs and another row already
                    // returns 3. Typing 3 into a row holding 0 gives 3 + (3 - 0) = 6, which is
                    // more than 5, so the entry is rejected. Bonus counts in neither side.
                    if (SelectedColumn.columnIdentifier == "packs")
                    {
                        TotalNewRemaining += (text.ToDouble() - ItemsGrid._GetCellValue(rowID, "Packs").ToDouble());
                    }
                    else if (SelectedColumn.columnIdentifier == "Units")
                    {
                        TotalNewRemaining += (text.ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble()) - (ItemsGrid._GetCellValue(rowID, "Units").ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble());
                    }

                    if (TotalNewRemaining > OldRemaing)
                    {
                        msg.MessageBox(TranslateExtension.Translate("notEnoughStock"), 10);
                        cancel = true;
                    }
                    break;
                case "Discount":
                    // Discounts outside 0 to 100 are rejected.
                    if (text.ToDouble() < 0 || text.ToDouble() > 100)
                    {
                        cancel = true;
                        break;
                    }
                    // Cost is rebuilt from this discount alone, ignoring extra discount and tax.
                    // Sales 200 with 15 percent gives 170.
                    ItemsGrid._SetCellValue(rowID, "CostPrice", (ItemsGrid._GetCellValue(rowID, "SalesPrice").ToDouble() * (100 - text.ToDouble()) / 100).ToString());
                    break;
                case "ExpiryDate":
                    // Only expirable items need a parseable date. Other items accept any text
                    // here.
                    if (ItemsGrid._GetCellValue(rowID, "Expirable") == "1" && DateTime.TryParse(text, out DateTime temp) == false)
                    {
                        cancel = true;
                        new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                    }
                    break;
                case "ItemID":
                    // While the item cache is still loading, a message is shown and cancel is left
                    // unset.
                    if (ItemsLoader.IsLoaded)
                    {
                        // An empty code opens the item search, limited to the selected store. The
                        // chosen ID, if any, becomes the code to look up.
                        if (string.IsNullOrEmpty(text))
                        {
                            IdeaSearchControle SCM = new IdeaSearchControle();
                            SCM._StoreID = Store._ID;
                            SCM.ShowDialog();
                            if (SCM._SelectedID != 0)
                                text = SCM._SelectedID.ToString();
                        }
                        if (!string.IsNullOrEmpty(text))
                        {
                            if (ItemsLoader.TryGetItem(text, true, out ItemClass itm, true, true))
                            {
                                ItemsGrid._SetCellValue(rowID, "ItemID", itm.ID.ToString());
                                ItemsGrid._SetCellValue(rowID, "Name", itm.Name);
                                ItemsGrid._SetCellValue(rowID, "SalesPrice", itm.SalesPrice.ToString());
                                ItemsGrid._SetCellValue(rowID, "SalesPriceCopy", itm.SalesPrice.ToString());
                                ItemsGrid._SetCellValue(rowID, "Expirable", Convert.ToInt16(itm.Expirable).ToString());
                                ItemsGrid._SetCellValue(rowID, "Parts", itm.Parts.ToString());
                                ItemsGrid._SetCellValue(rowID, "Tax", itm.Tax.ToString());
                                ItemsGrid._SetCellValue(rowID, "VatPercent", itm.IsVatEnabled && Vat.OnPurchases ? Vat.VatPercent.ToString() : "0");
                                if (itm.CostPrice == null)
                                {
                                    ItemsGrid._SetCellValue(rowID, "Discount", itm.TradeDiscount.ToString());
                                    ItemsGrid._SetCellValue(rowID, "ExtraDiscount", itm.ExtraDiscount.ToString());
                                }
                                else
                                {
                                    ItemsGrid._SetCellValue(rowID, "Discount", ((itm.SalesPrice - itm.CostPrice) / itm.SalesPrice * 100).ToString());
                                    ItemsGrid._SetCellValue(rowID, "ExtraDiscount", "0");
                                }
                                if (itm.Expirable)
                                    ItemsGrid._SetCellValue(rowID, "ExpiryDate", itm.ExpiryDate.ToString("yyyy/MM"));
                                ItemsGrid._SetCellValue(rowID, "CostPrice", itm.CostPrice != null ? itm.CostPrice.ToString()
                                    : (itm.SalesPrice * (100 - itm.TradeDiscount) / 100 * (100 - itm.ExtraDiscount) / 100 - itm.Tax).ToString());
                                ItemsGrid._SetCellValue(rowID, "CostPriceCopy", itm.CostPrice != null ? itm.CostPrice.ToString()
                                    : (itm.SalesPrice * (100 - itm.TradeDiscount) / 100 * (100 - itm.ExtraDiscount) / 100 - itm.Tax).ToString());
                                //get work packs and units
                                double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + itm.ID.ToString()).ToString(), out double WorkPack);
                                double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + itm.ID.ToString()).ToString(), out double WorkUnit);
                                ItemsGrid._SetCellValue(rowID, "WorkPacks", WorkPack.ToString());
                                ItemsGrid._SetCellValue(rowID, "Workunits", WorkUnit.ToString());
                                if (ItemsGrid._dataSource.Rows[rowID].RowState != DataRowState.Modified)
                                {
                                    ItemsGrid._dataSource.Rows[rowID].AcceptChanges();
                                    ItemsGrid._dataSource.Rows[rowID].SetAdded();
                                }
                            }
                            else
                            {
                                cancel = true;
                            }
                        }
                        else
                        {
                            cancel = true;
                        }
                    }
                    else
                    {
                        new IdeaMessage().MessageBox("Please Wait Items Loading..", 10);
                    }
                    break;
            }
        }

        private void StartNew_Click(object sender, RoutedEventArgs e)
        {
            // A new return needs the item cache, because every grid lookup reads from it.
            if (ItemsLoader.IsLoaded)
            {
                IdeaBulkSql bulk = new IdeaBulkSql(true);
                if (bulk.OpenConnection())
                {
                    // Asks for the next identity of PurchaseInvoices. The reply arrives later and
                    // is shown in the code box with a "~" prefix, or "1" if no row comes back. The
                    // saved inv_code is whatever text the box holds at save time.
                    bulk.Get("SELECT IDENT_CURRENT('PurchaseInvoices') + 1 AS NextIdentityValue");
                    bulk.Results += (object s2, ResultsEventArgs e2) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (e2.Result.IsSuccessful)
                            {
                                if (e2.Result.Gets[0].Table.Rows.Count > 0)
                                {
                                    InvoID.Textbox.Text = "~" + e2.Result.Gets[0].Table.Rows[0][0];
                                    InvoID.SelectAll();
                                }
                                else
                                {
                                    InvoID.Textbox.Text = "1";
                                }
                            }
                        }));
                    };
                    // The query runs in the background, so the state and controls below are set
                    // without waiting for it.
                    bulk.Execute("", "", false, true, false, null, "", 20, true);
                }
                Search.Visibility = Visibility.Hidden;
                WindowState = State.New;
                StartNew.Visibility = Visibility.Hidden;
                PrintButton.Visibility = Visibility.Hidden;
                HeaderGrid.IsEnabled = true;
                // The date starts at the application's logical time, as dd/MM/yyyy.
                Invodate._Text = IdeaSettings.LogicalTime.ToString("dd/MM/yyyy");
                InvoID.Textbox.Focus();
            }
            else
            {
                new IdeaMessage().MessageBox("Items was not loaded yet", 10);
            }
        }

        /// <summary>
        /// Exit, cancel and finish share this one button, and its action depends on WindowState.
        /// State.None closes the window. New drops the unstarted record. StartGrid saves a new
        /// return. EditDataLoaded saves an edit. Every other state just resets the header.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int empID = -1;
            switch (WindowState)
            {
                case State.None:
                    Close();//Click Exit
                    break;
                case State.New:
                    RestHeader();
                    break;
                case State.StartGrid:
                    // The end dialog shows the total and may return a different amount. Don't-save
                    // resets the window. Save continues. Closing it any other way leaves the
                    // window untouched.
                    EndPurchaseWindow endWind = new EndPurchaseWindow();
                    endWind.AmmountText.Text = Total._Text;
                    endWind.ShowDialog();
                    if (endWind.DontSave) { RestHeader(); } else
                    if (endWind.Save)
                    {
                        if (!validateHeader()) return;
                        // -1 means no employee was chosen, and the save stops with nothing queued.
                        empID= Functions.GetEmployeeID();
                        if (empID == -1) return;
                        loadedTotalPrinted = endWind.AmmountText.Text.ToDouble();
                        // One batch carries the header, item lines, stock movements, the optional
                        // branch ticket and the Work refresh, committed together below.
                        IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
                        if (bulk.OpenConnection())
                        {
                            // Five-character code stored as ReceiveSecretKey on the branch ticket.
                            var random = Engines.GetRandomString(5).ToUpper();
                            // SalesReturn 2 marks a purchase return, and LoadInvo filters on it.
                            // Amounts are stored negated: a total of 250 becomes total and
                            // TotalTaxless -250, and the dialog amount becomes AmountAdjustment.
                            // GUID and InvoiceRef2 both get _GUID, which links the invoice to its
                            // branch ticket.
                            bulk.Exec($"Insert into PurchaseInvoices (Settled,extracharge,extradiscount,AmountAdjustment,inv_code,inv_date,InvoiceType,SalesReturn,total,vendor_id,TotalTaxless, InvoiceRef2, CreatedBy, StoreId, VatValue, SubTotal, GUID, LastEditEmplyeeID) Values(0, 0, 0, {(-endWind.AmmountText.Text.ToDouble())}, '{InvoID._Text.Replace("'", "''")}', {IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text), DatabaseTypesEnum.SqlServer)}, 0, 2,{(-Total._Text.ToDouble())}, {Supplier._ID}, {(-Total._Text.ToDouble())}, '{_GUID}', {Users.CurrentUser.Id}, {Store._ID}, {SqlNumber(VatTotal._Text)}, {SqlNumber(SubTotal._Text)}, '{_GUID}', {(empID == -1 ? "Null" : empID.ToString())})");

                            for (int i = 0; i < ItemsGrid._Rows; i++)
                            {
                                string itmID = ItemsGrid._GetCellValue(i, "ItemID");
                                // Only rows with a computed salesValue are saved, which leaves out
                                // the blank entry row.
                                if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "salesValue")))
                                {
                                    string Bonus = ItemsGrid._GetCellValue(i, "bonus");
                                    string CostPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                    string eDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                    string expirydate = "NULL";

                                    // An expirable row with a bad date moves the cursor to that
                                    // row and stops the save. The return comes before Commit and
                                    // Execute are reached.
                                    if (ItemsGrid._GetCellValue(i, "Expirable") == "1")
                                    {
                                        if (DateTime.TryParse(eDate, out DateTime tempTime))
                                            expirydate = IdeaAdo.FormatSimpleDate(tempTime, DatabaseTypesEnum.SqlServer);
                                        else
                                        {
                                            ItemsGrid._MoveTextBox(i, 0);
                                            new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                                            return;
                                        }
                                    }
                                    string extraDiscount = ItemsGrid._GetCellValue(i, "ExtraDiscount");
                                    string packs = ItemsGrid._GetCellValue(i, "packs");
                                    string Sprice = ItemsGrid._GetCellValue(i, "SalesPrice");

                                    double.TryParse(Sprice, out double SalesPrice);
                                    // A row without a sales price also stops the save with the
                                    // cursor on it.
                                    if (SalesPrice == 0)
                                    {
                                        ItemsGrid._MoveTextBox(i, 0);
                                        new IdeaMessage().MessageBox("Some Rows Need To Be Vaild", 10);
                                        return;
                                    }

                                    string Tax = ItemsGrid._GetCellValue(i, "tax");
                                    string TradeDiscount = ItemsGrid._GetCellValue(i, "Discount");
                                    string Units = ItemsGrid._GetCellValue(i, "Units");
                                    string itmName = ItemsGrid._GetCellValue(i, "Name");
                                    // Bonus, packs and units are stored negated, and LoadInvo
                                    // negates them back when reading. inv_id is the
                                    // <LastInsertedID> token, not a number, unlike the edit path,
                                    // which writes LoadedTicketID directly.
                                    bulk.Then("INSERT INTO PurchaseItems (bonus, CostPrice, expirydate, ExtraDiscount, inv_id, item_id, packs, sprice, tax, Trade_Discount, units, VatPercent) " +
                                        "VALUES (" + (-Bonus.ToInt()) + ", " + SqlNumber(CostPrice) + "," + expirydate + ", " + SqlNumber(extraDiscount) + ", <LastInsertedID>, " + SqlNumber(itmID) + "," + (-packs.ToInt()) + ", " + SqlNumber(Sprice) + ", " + SqlNumber(Tax) + ", " + SqlNumber(TradeDiscount) + ", " + (-Units.ToInt()) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "VatPercent")) + ")");

                                }
                            }
                            // A second pass queues one stock-out movement per saved row. It
                            // collects their item IDs as a comma list such as "12,15," for the
                            // Work refresh below.
                            string itemsIdForWork = "";
                            for (int i = 0; i < ItemsGrid._Rows; i++)
                            {
                                string itmID = ItemsGrid._GetCellValue(i, "ItemID");
                                if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "salesValue")))
                                {
                                    string Bonus = ItemsGrid._GetCellValue(i, "bonus");
                                    string packs = ItemsGrid._GetCellValue(i, "packs");
                                    string Units = ItemsGrid._GetCellValue(i, "Units");
                                    string CostPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                    string Sprice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                    string eDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                    string Expirable = ItemsGrid._GetCellValue(i, "Expirable");
                                    double packs2 = double.Parse(ItemsGrid._GetCellValue(i, "packs"));
                                    double units2 = double.Parse(ItemsGrid._GetCellValue(i, "Units")) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                    // Bonus leaves stock with the packs, so the count passed is
                                    // packs plus bonus. Expirable rows use the overload that also
                                    // takes the parsed expiry date.
                                    if (Expirable == "0")
                                    {
                                        Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                        double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturns, ItemsGrid._GetCellValue(i, "Parts").ToInt(), true, Supplier._ID, empID);
                                    }
                                    else
                                    {
                                        Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                       double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturns, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(eDate), true, Supplier._ID, empID);
                                    }
                                    itemsIdForWork += itmID + ",";
                                }
                            }
                            // A transfer to another branch also gets a BranchesSalesTickets row
                            // with the same GUID as the invoice. IsReceived is 0, and it runs from
                            // the current branch to toBranchID.
                            if (isBranchTransfer)
                            {
                                bulk.Exec($"Insert into BranchesSalesTickets (GUID, SupplierGuid, FromBranchID, ToBranchID, IsReceived, InvoiceCode, InvoiceDate, ztime, Discount, PaidByCustomer, " +
                                    $"MachineName, CustomerType, SalesReturn, Collected, SalesRepID, xPaid, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, SubTotal, Total, VatValue, ReceiveSecretKey) " +
                                    $"values('{_GUID}', '{supplierGUID}', {Settings.BranchCurrent.ID}, {toBranchID}, 0, '{InvoID._Text.Replace("'", "''")}' " +
                                    $", {IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text), DatabaseTypesEnum.SqlServer)}, '<LocalTime>', 0, 0, " +
                                    $"'{Settings.MachineName}', 2, 2, 0, {Users.CurrentUser.Id}, 0, 0, null, '', {Store._ID}, '<LocalTime>', {SqlNumber(SubTotal._Text)}, " +
                                    $" {SqlNumber(Total._Text)}, {SqlNumber(VatTotal._Text)}, '{random}')");
                                for (int i = 0; i < ItemsGrid._Rows; i++)
                                {
                                    // Unlike PurchaseItems, these lines keep positive quantities.
                                    // The expiry day is fixed at 28 of the entered month, or left
                                    // as an empty string when there is no date.
                                    if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "salesValue")))
                                    {
                                        //This is added in bulk
                                        bulk.Then("Insert Into BranchesSalesItems (TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts) Values " +
                                            "(<LastInsertedID>, " + SqlNumber(ItemsGrid._GetCellValue(i, "Bonus")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "ItemID")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Packs")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Units")) + ", '" + (ItemsGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") +
                                            "', " + SqlNumber(ItemsGrid._GetCellValue(i, "SalesPrice")) + ", 0, " + SqlNumber(ItemsGrid._GetCellValue(i, "CostPrice")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Discount")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "ExtraDiscount")) + ", 0, '', " + SqlNumber(ItemsGrid._GetCellValue(i, "VatPercent")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Parts")) + ")");
                                    }
                                }
                            }
                            // The batch runs behind a please-wait dialog. The result handler is
                            // attached first, then the batch is committed, the Work snapshot is
                            // queued and everything is executed.
                            new IdeaMessage().PleasewaitShow((n) =>
                            {
                                bulk.Results += (s2, e2) => Dispatcher.BeginInvoke(new Action(() =>
                                 {
                                     // An aborted result means this batch had already been run.
                                     // The window resets and tells the user.
                                     if (e2.Result.Abort)
                                     {
                                         RestHeader();
                                         new IdeaMessage().MessageBox(TranslateExtension.Translate("bulkOperationExecutedBefore"), 10);
                                     }
                                     if (e2.Result.IsSuccessful)
                                     {
                                         // The last result table is taken as the refreshed Work
                                         // rows for the touched items. It updates the local stock
                                         // cache and is announced as "works" plus JSON, under the
                                         // branch login, for other clients.
                                         if (itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                         {
                                             CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                             string jsonResult = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table) ?? "";
                                             IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + jsonResult, Settings.BranchCurrent.LoginName);
                                         }
                                         RestHeader();
                                     }
                                 }));
                                bulk.Commit();
                                if (itemsIdForWork.Length > 0)
                                {
                                    // The trailing comma is cut before the list goes into the IN
                                    // clause.
                                    bulk.Get($"Select id, item_id, packs, units, {IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS)} ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN ({itemsIdForWork.Substring(0, itemsIdForWork.Length - 1)})");
                                }
                                // Passes the lookup of the saved invoice by _GUID, with a count
                                // argument equal to the grid's row count but never below 20.
                                bulk.Execute("Select ID From PurchaseInvoices Where GUID='" + _GUID + "'", "", false, false, false, null, "", (ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows), true);
                            }, (n) =>
                            {

                            });
                        }

                        else new IdeaMessage().MessageBox("Error \n Faild To Connect To Server", 10);
                    }
                    break;
                // Edit save for a loaded return. It rewrites the branch ticket and the header,
                // then handles grid rows by their DataRowState. Added rows are inserted and
                // stocked out. Modified rows have their old movement reversed and the new one
                // applied. Unchanged rows are left alone.
                case State.EditDataLoaded:
                    EndPurchaseWindow endWindEdit = new EndPurchaseWindow();
                    endWindEdit.AmmountText.Text = Total._Text;
                    endWindEdit.ShowDialog();
                    if (endWindEdit.DontSave) { RestHeader(); } else
                    if (endWindEdit.Save)
                    {

                        if (!validateHeader()) return;
                        empID = Functions.GetEmployeeID();
                        if (empID == -1) return;
                        loadedTotalPrinted = endWindEdit.AmmountText.Text.ToDouble();
                        IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
                        if (bulk.OpenConnection())
                        {
                            var random = Engines.GetRandomString(5).ToUpper();
                            // The transfer ticket is found through loadedInvoiceRef2, which
                            // matches the ticket's GUID for returns saved here.
                            if (isBranchTransfer)
                            {
                                bulk.Exec($"Update BranchesSalesTickets Set SupplierGuid='{supplierGUID}', FromBranchID={Settings.BranchCurrent.ID}, ToBranchID={toBranchID}, InvoiceCode='{InvoID._Text.Replace("'", "''")}', InvoiceDate={IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text), DatabaseTypesEnum.SqlServer)}, ztime='<LocalTime>', " +
                                    $"MachineName='{Settings.MachineName}', SalesRepID={Users.CurrentUser.Id}, PinNumber=null, xMemo='', StoreId={Store._ID}, zEndTime='<LocalTime>', SubTotal={SqlNumber(SubTotal._Text)}, Total={SqlNumber(Total._Text)}, VatValue={SqlNumber(VatTotal._Text)}, ReceiveSecretKey='{random}' Where GUID='{loadedInvoiceRef2}'");
                                //Get the id of the edited ticket in case it has changed 
                                bulk.Get("Select Id From BranchesSalesTickets Where GUID='" + loadedInvoiceRef2 + "'");
                                // All old ticket lines are deleted and every current grid line is
                                // reinserted under the ticket id from the previous Get.
                                bulk.Then("Delete From BranchesSalesItems Where TicketID=<LastGet>[0]");
                                for (int i = 0; i < ItemsGrid._Rows; i++)
                                {
                                    if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "salesValue")))
                                    {
                                        //This is added in bulk
                                        bulk.Then("Insert Into BranchesSalesItems (TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts) Values " +
                                            "(<LastGet>[0], " + SqlNumber(ItemsGrid._GetCellValue(i, "Bonus")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "ItemID")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Packs")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Units")) + ", '" + (ItemsGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") +
                                            "', " + SqlNumber(ItemsGrid._GetCellValue(i, "SalesPrice")) + ", 0, " + SqlNumber(ItemsGrid._GetCellValue(i, "CostPrice")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Discount")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "ExtraDiscount")) + ", 0, '', " + SqlNumber(ItemsGrid._GetCellValue(i, "VatPercent")) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "Parts")) + ")");
                                    }
                                }
                            }
                            string itemsIdForWork = "";
                            // The header is updated in place using LoadedTicketID, with the same
                            // negation as a new save.
                            bulk.Exec($"UPDATE PurchaseInvoices SET AmountAdjustment = {(-endWindEdit.AmmountText.Text.ToDouble())}, inv_code = '{InvoID._Text.Replace("'", "''")}', inv_date = {IdeaAdo.FormatFullDate(DateTime.Parse(Invodate._Text), DatabaseTypesEnum.SqlServer)}, total={-Total._Text.ToDouble()}, vendor_id={Supplier._ID}, TotalTaxless={-Total._Text.ToDouble()}, InvoiceRef2='{loadedInvoiceRef2}', LastEditedBy={Users.CurrentUser.Id}, StoreId={Store._ID}, VatValue={SqlNumber(VatTotal._Text)}, SubTotal={SqlNumber(SubTotal._Text)}, LastEditEmplyeeID={(empID == -1 ? "Null" : empID.ToString())} Where ID = " + LoadedTicketID.ToString());

                            for (int i = 0; i < ItemsGrid._Rows; i++)
                            {
                                // Rows entered during this edit were forced to Added, so they get
                                // a fresh PurchaseItems line tied to LoadedTicketID and a plain
                                // stock-out.
                                if (ItemsGrid._dataSource.Rows[i].RowState == DataRowState.Added)
                                {
                                    string itmID = ItemsGrid._GetCellValue(i, "ItemID");
                                    if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "salesValue")))
                                    {
                                        string Bonus = ItemsGrid._GetCellValue(i, "bonus");
                                        string CostPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                        string eDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                        string expirydate = "NULL";
                                        string Expirable = ItemsGrid._GetCellValue(i, "Expirable");

                                        // The checks are the same as for a new save. A failure
                                        // returns before Commit and Execute, so nothing queued
                                        // above is sent.
                                        if (Expirable == "1")
                                        {
                                            if (DateTime.TryParse(eDate, out DateTime tempTime))
                                                expirydate = IdeaAdo.FormatSimpleDate(tempTime, DatabaseTypesEnum.SqlServer);
                                            else
                                            {
                                                ItemsGrid._MoveTextBox(i, 0);
                                                new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                                                return;
                                            }
                                        }
                                        string extraDiscount = ItemsGrid._GetCellValue(i, "ExtraDiscount");
                                        string packs = ItemsGrid._GetCellValue(i, "packs");
                                        string Sprice = ItemsGrid._GetCellValue(i, "SalesPrice");

                                        double.TryParse(Sprice, out double SalesPrice);
                                        if (SalesPrice == 0)
                                        {
                                            ItemsGrid._MoveTextBox(i, 0);
                                            new IdeaMessage().MessageBox("Some Rows Need To Be Vaild", 10);
                                            return;
                                        }

                                        string Tax = ItemsGrid._GetCellValue(i, "tax");
                                        string TradeDiscount = ItemsGrid._GetCellValue(i, "Discount");
                                        string Units = ItemsGrid._GetCellValue(i, "Units");
                                        bulk.Exec("INSERT INTO PurchaseItems (bonus, CostPrice, expirydate, ExtraDiscount, inv_id, item_id, packs, sprice, tax, Trade_Discount, units, VatPercent) " +
                                            "VALUES (" + (-Bonus.ToInt()) + ", " + SqlNumber(CostPrice) + "," + expirydate + ", " + SqlNumber(extraDiscount) + ", " + LoadedTicketID + ", " + SqlNumber(itmID) + "," + (-packs.ToInt()) + ", " + SqlNumber(Sprice) + ", " + SqlNumber(Tax) + ", " + SqlNumber(TradeDiscount) + ", " + (-Units.ToInt()) + ", " + SqlNumber(ItemsGrid._GetCellValue(i, "VatPercent")) + ")");

                                        //PART WORK
                                        double packs2 = double.Parse(packs);
                                        double units2 = double.Parse(Units) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                        if (Expirable == "0")
                                        {
                                            Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                        double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturns, ItemsGrid._GetCellValue(i, "Parts").ToInt(), true, Supplier._ID, empID);
                                        }
                                        else
                                        {
                                            Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                       double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturns, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(eDate), true, Supplier._ID, empID);
                                        }
                                        itemsIdForWork += itmID + ",";
                                    }
                                }

                                // A loaded line that was changed. Its PurchaseItems row is found
                                // through the LoadedID column.
                                if (ItemsGrid._dataSource.Rows[i].RowState == DataRowState.Modified)
                                { //UPDATING
                                    string itmID = ItemsGrid._GetCellValue(i, "ItemID");
                                    string loaditmID = ItemsGrid._GetCellValue(i, "LoadedItemID");
                                    if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "salesValue")))
                                    {
                                        string Bonus = ItemsGrid._GetCellValue(i, "bonus");
                                        string CostPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                                        string eDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                        string expirydate = "NULL";
                                        string Expirable = ItemsGrid._GetCellValue(i, "Expirable");

                                        if (Expirable == "1")
                                        {
                                            if (DateTime.TryParse(eDate, out DateTime tempTime))
                                                expirydate = IdeaAdo.FormatSimpleDate(tempTime, DatabaseTypesEnum.SqlServer);
                                            else
                                            {
                                                ItemsGrid._MoveTextBox(i, 0);
                                                new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                                                return;
                                            }
                                        }
                                        string extraDiscount = ItemsGrid._GetCellValue(i, "ExtraDiscount");
                                        string packs = ItemsGrid._GetCellValue(i, "packs");
                                        string Sprice = ItemsGrid._GetCellValue(i, "SalesPrice");

                                        double.TryParse(Sprice, out double SalesPrice);
                                        if (SalesPrice == 0)
                                        {
                                            ItemsGrid._MoveTextBox(i, 0);
                                            new IdeaMessage().MessageBox("Some Rows Need To Be Vaild", 10);
                                            return;
                                        }

                                        string Tax = ItemsGrid._GetCellValue(i, "tax");
                                        string TradeDiscount = ItemsGrid._GetCellValue(i, "Discount");
                                        string oldId = ItemsGrid._GetCellValue(i, "LoadedID");
                                        string Units = ItemsGrid._GetCellValue(i, "Units");
                                        string updateItemSql = "UPDATE PurchaseItems set bonus=" + (-Bonus.ToInt()) + " , CostPrice=" + SqlNumber(CostPrice) + " ,expirydate=" + expirydate + ", ExtraDiscount=" + SqlNumber(extraDiscount) + " ,inv_id=" + LoadedTicketID + " ,item_id=" + SqlNumber(itmID)
                                        + ",packs=" + (-packs.ToInt()) + ", sprice=" + SqlNumber(Sprice) + ", tax = " + SqlNumber(Tax) + ", Trade_Discount=" + SqlNumber(TradeDiscount) + ", Units = " + (-Units.ToInt()) + ", VatPercent=" + SqlNumber(ItemsGrid._GetCellValue(i, "VatPercent")) + " Where id =" + SqlNumber(oldId);

                                        // The snapshot row at the same index holds the quantities
                                        // as loaded, already turned positive. This relies on
                                        // loaded lines keeping their positions in the grid.
                                        DataRow loadedRow = LoadedData.Rows[i];

                                        // If the line's item was replaced, the old item's quantity
                                        // goes back into stock (In, purchaseReturnsRemoveOld). The
                                        // new item is then taken out (Out, purchaseReturnsCaseA).
                                        if (itmID != loaditmID)
                                        {
                                            //old
                                            if (Expirable == "0")

                                                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Store._ID, int.Parse(loaditmID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()),
                                        double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["CostPrice"].ToString()), ItemOperations.purchaseReturnsRemoveOld, loadedRow["Parts"].ToInt(), true, Supplier._ID, empID);

                                            else
                                                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Store._ID, int.Parse(loaditmID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()),
                                        double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["CostPrice"].ToString()), ItemOperations.purchaseReturnsRemoveOld, loadedRow["Parts"].ToInt(), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), true, Supplier._ID, empID);

                                            //PART NEW

                                            double packs2 = double.Parse(packs);
                                            double units2 = double.Parse(Units) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));

                                            if (Expirable == "0")

                                                Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                            double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturnsCaseA, ItemsGrid._GetCellValue(i, "Parts").ToInt(), true, Supplier._ID, empID);
                                            else
                                                Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                            double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturnsCaseA, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(eDate), true, Supplier._ID, empID);
                                        }
                                        else
                                        {
                                            // Same item: the old quantity is put back (In) and the
                                            // new quantity taken out (Out), both as
                                            // purchaseReturnsCaseB. Returning 4 packs instead of 3
                                            // thus nets one more pack out.
                                            if (Expirable == "0")
                                                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Store._ID, int.Parse(loaditmID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()),
                                       double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["CostPrice"].ToString()), ItemOperations.purchaseReturnsCaseB, loadedRow["Parts"].ToInt(), true, Supplier._ID, empID);
                                            else
                                                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Store._ID, int.Parse(loaditmID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()),
                                        double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["CostPrice"].ToString()), ItemOperations.purchaseReturnsCaseB, loadedRow["Parts"].ToInt(), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), true, Supplier._ID, empID);

                                            if (Expirable == "0")
                                                Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                        double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturnsCaseB, ItemsGrid._GetCellValue(i, "Parts").ToInt(), true, Supplier._ID, empID);
                                            else
                                                Functions.ItemWork(bulk, Functions.StockInOrOut.Out, Store._ID, int.Parse(itmID), int.Parse(packs) + int.Parse(Bonus), int.Parse(Units),
                                       double.Parse(Sprice), double.Parse(CostPrice), ItemOperations.purchaseReturnsCaseB, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(eDate), true, Supplier._ID, empID);
                                            itemsIdForWork += loaditmID + ",";
                                            itemsIdForWork += itmID + ",";
                                        }
                                        // The row update is queued after its stock movements.
                                        bulk.Exec(updateItemSql);
                                    }
                                }
                            }
                            new IdeaMessage().PleasewaitShow((n) =>
                            {
                                bulk.Results += (s2, e2) => Dispatcher.BeginInvoke(new Action(() =>
                                 {
                                     // Success refreshes and announces the Work cache, as a new
                                     // save does, then resets. A failure shows the server's error
                                     // text and leaves the window as it was.
                                     if (e2.Result.IsSuccessful)
                                     {
                                         if (itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                         {
                                             CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                             string jsonResult = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table) ?? "";
                                             IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + jsonResult, Settings.BranchCurrent.LoginName);
                                         }
                                         RestHeader();
                                     }
                                     else new IdeaMessage().MessageBox("Error \n " + e2.Result.LastErrorMessage, 10);
                                 }));
                                bulk.Commit();
                                if (itemsIdForWork.Length > 0)
                                {
                                    bulk.Get($"Select id, item_id, packs, units, {IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS)} ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN ({itemsIdForWork.Substring(0, itemsIdForWork.Length - 1)})");
                                }
                                // Same count rule as the new save: row count, at least 20.
                                bulk.Execute(ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                            }, (n) =>
                            {

                            });
                        }

                        else new IdeaMessage().MessageBox("Error \n Faild To Connect To Server", 10);
                    }
                    break;
                default:
                    RestHeader();
                    break;
            }
        }

        /// <summary>
        /// Brings the window back to State.None with a fresh _GUID, cleared branch flags, empty
        /// header fields and an empty grid. Only StartNew and Search remain available. Every save
        /// and cancel path ends here.
        /// </summary>
        public void RestHeader()
        {
            _GUID = Engines.GetGuid();
            isBranchTransfer = false;
            toBranchID = 0;
            Supplier._ID = 0;
            Store._ID = 0;
            Supplier._IsEnabled = true;
            Store._IsEnabled = true;
            Supplier._Text = "";
            if (Invodate.Textbox != null)
                Invodate.Textbox.Text = "";
            InvoID._Text = "";
            Total._Text = "";
            Store._Text = "";
            HeaderGrid.IsEnabled = false;
            StartNew.Visibility = Visibility.Visible;
            Search.Visibility = Visibility.Visible;
            WindowState = State.None;
            ItemsGrid._Reset();
            EditButton.Visibility = Visibility.Hidden;
            PrintButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Checks the invoice code first, with its own message and focus. Date, supplier and store
        /// follow through Engines.IsVaildated, and the chain stops at the first failure.
        /// </summary>
        private bool validateHeader()
        {
            if (string.IsNullOrEmpty(InvoID._Text))
            {
                new IdeaMessage().MessageBox("يجب ادخال رقم الفاتوره ", 10);
                InvoID.Textbox.Focus();
                return false;
            }
            if (Engines.IsVaildated(Invodate, controlsValidationEnum.sString, Invodate)
                    && Engines.IsVaildated(Supplier, controlsValidationEnum.sString, Supplier)
                     && Engines.IsVaildated(Store, controlsValidationEnum.sString, Store))
                return true;
            return false;
        }

        /// <summary>
        /// Lists saved purchase returns (SalesReturn=2) matching any given code, supplier, ID or
        /// date. The user picks one, and it is loaded into the header and grid in read-only
        /// State.Loaded.
        /// </summary>
        public void LoadInvo(string InvoiceCode = "", int vendorID = 0, string date = "", string ID = "")
        {
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                string query = "SELECT PurchaseInvoices.id, Inv_Code InvoiceID, Suppliers.Name [Vendor Name], " + IdeaAdo.FormatSelectDateTime("inv_date", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.SqlServer) + " Date, -AmountAdjustment Total, StoreID, Settled, IsEditable FROM PurchaseInvoices INNER JOIN Suppliers ON Suppliers.Id = PurchaseInvoices.vendor_id";
                query += " where SalesReturn=2 and";
                // Each filter ends with " and", and the last three characters are cut afterwards.
                // With only a supplier, "... vendor_id=7 and" becomes "... vendor_id=7 ". With no
                // filters, the trailing and of "where SalesReturn=2 and" is cut instead.
                if (InvoiceCode.Length > 0)
                    query += " inv_code='" + InvoiceCode.Replace("'", "''") + "' and";
                if (vendorID > 0)
                    query += " vendor_id=" + vendorID + " and";
                if (ID.Length > 0)
                    query += " PurchaseInvoices.ID=" + ID + " and";
                if (date != "")
                    query += " inv_date=" + date + " and";
                query = query.Substring(0, query.Length - 3) + " Order BY PurchaseInvoices.ID DESC";
                bulk.Get(query);

                bulk.Results += (object s2, ResultsEventArgs e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (e2.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                // Shows the matches newest first. The selected r is then used as
                                // the PurchaseInvoices id for the detail queries.
                                if (new IdeaMessage().Selector(e2.Result.Gets[0].Table, "نتيجه البحث عن فواتير المشتريات",
                                    new List<string> { "InvoiceID", "Vendor Name", "Date", "Total", "ID" },
                                    new List<TextAlignment> { TextAlignment.Center, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center },
                                    4, 1, out int r, out string text, "[Vendor Name]"))
                                {
                                    IdeaBulkSql bulk2 = new IdeaBulkSql();
                                    if (bulk2.OpenConnection())
                                    {
                                        bulk2.Get("select Suppliers.Name vendorname, AmountAdjustment, applyonepercent, Discount, extracharge, extradiscount, PurchaseInvoices.ID, inv_code, " + IdeaAdo.FormatSelectDateTime("inv_date", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.SqlServer) + " inv_date, InvoiceType, OnePercentValue, Paid, SalesReturn, Settled, total, vendor_id, ztime, xMemo, StoreID, InvoiceRef2, TotalTaxless, IsEditable from PurchaseInvoices INNER JOIN Suppliers ON Suppliers.Id = PurchaseInvoices.vendor_id where PurchaseInvoices.id =" + r);
                                        // Bonus, packs and units are negated on read, undoing the
                                        // negation used when saving, so the grid shows positive
                                        // quantities. item_id is read twice, once for ItemID and
                                        // once for LoadedItemID.
                                        bulk2.Get("select id, -bonus bonus, CostPrice, expirydate, ExtraDiscount, ID, inv_id,item_id LoadedItemID, item_id ItemID, -packs packs, Returned, sprice SalesPrice, tax, Trade_Discount Discount, -units units, VatPercent from PurchaseItems where inv_id =" + r);
                                        bulk2.Results += (object s3, ResultsEventArgs e3) =>
                                        {
                                            if (e3.Result.IsSuccessful)
                                            {
                                                Dispatcher.BeginInvoke(new Action(() =>
                                              {
                                                  DataTable tic = e3.Result.Gets[0].Table;
                                                  DataTable items = e3.Result.Gets[1].Table;
                                                  // Only a load by ID arranges the header and buttons
                                                  // for editing here. The state is still set at the
                                                  // end of the load.
                                                  if (ID.Length > 0)
                                                  {
                                                      HeaderGrid.IsEnabled = true;
                                                      ItemsGrid.IsReadOnly = false;
                                                      Search.Visibility = Visibility.Hidden;
                                                      EditButton.Visibility = Visibility.Hidden;
                                                      InvoID.Textbox.Focus();
                                                      WindowState = State.EditLoaded;
                                                      StartNew.Visibility = Visibility.Hidden;
                                                  }
                                                  InvoID._Text = tic.Rows[0]["inv_code"].ToString();
                                                  InvoID._Text = tic.Rows[0]["inv_code"].ToString();
                                                  Invodate._Text = tic.Rows[0]["inv_date"].ToString();
                                                  loadedTotalPrinted = tic.Rows[0]["AmountAdjustment"].ToDouble();
                                                  Supplier._ID = tic.Rows[0]["vendor_id"].ToInt();
                                                  Supplier._Text = tic.Rows[0]["vendorname"].ToString();
                                                  // Used by the edit save as the invoice id in its
                                                  // UPDATE and INSERT statements.
                                                  LoadedTicketID = ulong.Parse(tic.Rows[0]["id"].ToString());
                                                  loadedInvoiceRef2 = tic.Rows[0]["InvoiceRef2"].ToString();

                                                  //Needed for branch transfer
                                                  DataRow supplier = ItemsLoader.suppliers.Select($"ID={Supplier._ID}").FirstOrDefault();
                                                  // The branch-transfer flags are rebuilt from the
                                                  // loaded supplier. They are left as RestHeader set
                                                  // them when the supplier is not in the cache.
                                                  if (supplier != null)
                                                  {
                                                      supplierGUID = supplier["GUID"].ToString();
                                                      DataRow branch = ItemsLoader.BranchesLoader.Select($"GUID='{supplierGUID}' AND ID<>{Settings.BranchCurrent.ID}").FirstOrDefault();
                                                      if (branch != null)
                                                      {
                                                          isBranchTransfer = true;
                                                          toBranchID = branch["ID"].ToInt();
                                                      }
                                                  }
                                                  // The store is filled only when the invoice records
                                                  // one.
                                                  if (tic.Rows[0]["StoreID"].ToString().Length != 0)
                                                  {
                                                      List<DataRow> st = (ItemsLoader.Stores.Select("ID=" + tic.Rows[0]["StoreID"].ToString())).ToList();
                                                      if (st != null)
                                                      {
                                                          Store._ID = tic.Rows[0]["StoreID"].ToInt();
                                                          Store._Text = st.First()["Name"].ToString();
                                                      }
                                                  }
                                                  // The grid is filled from the item lines, then each
                                                  // line with a known item is completed from the
                                                  // cache. Prices come from the stored line, not the
                                                  // current item card. Discount and VatPercent stay as
                                                  // loaded.
                                                  ItemsGrid._InitializeEdit(items, false, false, 200);
                                                  for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                                                  {
                                                      string itemid = ItemsGrid._GetCellValue(i, "ItemID");
                                                      if (!string.IsNullOrEmpty(itemid))
                                                      {
                                                          // items.Rows[i] is read by the same index as grid
                                                          // row i. The PurchaseItems id goes into LoadedID,
                                                          // which the edit save's UPDATE uses.
                                                          string itemIDVal = items.Rows[i]["ID"].ToString();
                                                          if (ItemsLoader.TryGetItem(itemid, false, out ItemClass itm))
                                                          {
                                                              ItemsGrid._SetCellValue(i, "ItemID", itm.ID.ToString());
                                                              ItemsGrid._SetCellValue(i, "LoadedItemID", itm.ID.ToString());
                                                              ItemsGrid._SetCellValue(i, "LoadedID", itemIDVal);
                                                              ItemsGrid._SetCellValue(i, "LoadedPacks", items.Rows[i]["packs"].ToString());
                                                              ItemsGrid._SetCellValue(i, "LoadedUnits", items.Rows[i]["Units"].ToString());
                                                              ItemsGrid._SetCellValue(i, "Name", itm.Name);
                                                              ItemsGrid._SetCellValue(i, "SalesPrice", items.Rows[i]["SalesPrice"].ToString());
                                                              ItemsGrid._SetCellValue(i, "SalesPriceCopy", items.Rows[i]["SalesPrice"].ToString());
                                                              ItemsGrid._SetCellValue(i, "Expirable", Convert.ToInt16(itm.Expirable).ToString());
                                                              ItemsGrid._SetCellValue(i, "Parts", itm.Parts.ToString());
                                                              ItemsGrid._SetCellValue(i, "CostPrice", items.Rows[i]["CostPrice"].ToString());
                                                              ItemsGrid._SetCellValue(i, "CostPriceCopy", items.Rows[i]["CostPrice"].ToString());
                                                              //get work packs and units
                                                              double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", ("item_id = " + itemid)).ToString(), out double WorkPack);
                                                              double.TryParse(ItemsLoader.work.Compute("Sum(units) ", ("item_id = " + itemid)).ToString(), out double WorkUnit);
                                                              ItemsGrid._SetCellValue(i, "WorkPacks", WorkPack.ToString());
                                                              ItemsGrid._SetCellValue(i, "Workunits", WorkUnit.ToString());
                                                          }
                                                      }
                                                  }
                                                  // The last row is dropped before the snapshot.
                                                  // EditButton_Click adds an entry row back with
                                                  // AddDataWithNewRow.
                                                  ItemsGrid._dataSource.Rows.RemoveAt(ItemsGrid._dataSource.Rows.Count - 1);
                                                  // Marking every row Unchanged means later edits show
                                                  // up as Modified and new lines as Added, which the
                                                  // edit save relies on.
                                                  foreach (DataRow R in ItemsGrid._dataSource.Rows)
                                                      R.AcceptChanges();

                                                  // Separate copy of the lines as loaded. The edit
                                                  // save reads old quantities, prices and expiry from
                                                  // it to reverse earlier stock movements.
                                                  LoadedData = ItemsGrid._dataSource.Copy();

                                                  WindowState = State.Loaded;
                                                  HeaderGrid.IsEnabled = false;
                                                  ItemsGrid.IsReadOnly = true;
                                                  PrintButton.Visibility = Visibility.Visible;
                                                  // Only an unsettled return flagged editable offers
                                                  // the Edit button. Otherwise a message explains why
                                                  // it cannot be changed.
                                                  if (tic.Rows[0]["Settled"].ToBool() == false && tic.Rows[0]["IsEditable"].ToBool() == true)
                                                  {
                                                      EditButton.Visibility = Visibility.Visible;
                                                      EditButton.Focus();
                                                  }
                                                  else
                                                  {
                                                      new IdeaMessage().MessageBox(TranslateExtension.Translate("nonEditablePurchaseInvoice"), 10);
                                                  }
                                              }));
                                            }
                                        };
                                        bulk2.Execute("", "", false, true, false, null, "", 0, true);
                                    }
                                    else new IdeaMessage().MessageBox("Error \n Faild To Connect To Server", 10);
                                }
                            }
                            else
                            {
                                Supplier.Focus();
                            }
                        }));
                    }
                };
                bulk.Execute("", "", false, true, false, null, "", 0, true);
            }
            else new IdeaMessage().MessageBox("Error \n Faild To Connect To Server", 10);
        }

        /// <summary>
        /// Search mode: the header opens for input while the grid stays read-only. Enter on the
        /// code, or picking a store after a supplier, runs LoadInvo. The button label becomes
        /// Cancel, and a click then resets via the default case.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsLoader.IsLoaded)
            {
                WindowState = State.Edit;
                Search.Visibility = Visibility.Hidden;
                StartNew.Visibility = Visibility.Hidden;
                ExitButton.Content = "Cancel";
                HeaderGrid.IsEnabled = true;
                ItemsGrid.IsReadOnly = true;
                InvoID.Textbox.Focus();
            }
            else
            {
                new IdeaMessage().MessageBox("Items was not loaded yet", 10);
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // Fills the "main" and "ByCostValue" sections of PurchaseReturn.tml and opens a
            // preview on the reports printer.
            IdeaTemplatePrinting printer = new IdeaTemplatePrinting(5, 6, 1, 1);
            printer.InitTemplate("PurchaseReturn.tml", "main");
            printer.InitTemplate("PurchaseReturn.tml", "ByCostValue");
            for (int i = 0; i < ItemsGrid._Rows; i++)
            {
                string itemID = ItemsGrid._GetCellValue(i, "ItemID");
                // Rows without an item code are removed from the grid's data before printing.
                if (string.IsNullOrEmpty(itemID) || itemID == "0")
                {
                    ItemsGrid._dataSource.Rows.RemoveAt(i);
                    continue;
                }
                // dt gets the expiry as MM/yyyy and stays empty for rows without a parseable date.
                if (DateTime.TryParse(ItemsGrid._GetCellValue(i, "ExpiryDate"), out DateTime temp))
                    ItemsGrid._SetCellValue(i, "dt", temp.ToString("MM/yyyy"));
            }
            // The picked columns line up one-to-one with the placeholders passed to InitData: line
            // total, bonus, expiry, cost, units, packs, sales price, item name.
            DataTable chosen = ItemsGrid._dataSource.DataTableSelectColumns(15, 10, 27, 8, 3, 2, 4, 1);
            //Trim name?
            foreach (DataRow row in chosen.Rows)
            {
                // Column 7 of the selection is the item name, cut to 38 characters for the
                // template.
                if (row[7] is string name && name.Length > 38)
                {
                    row[7] = name.Substring(0, 38);
                }
            }
            printer.InitData(new string[] {
                "<LineTotal>","<Bonus>","<ExpiryDate>","<LineCostPrice>", "<Units>", "<Packs>" ,"<SalesPrice>" , "<ItemName>"}, chosen);
            printer.SingleData("<InvoiceCode>", InvoID._Text);
            printer.SingleData("<VendorName>", Supplier._Text);
            printer.SingleData("<InvoiceDate>", Invodate._Text);
            printer.SingleData("<Total>", Total._Text);
            // Stored adjustments are negative, so negating shows the positive amount settled.
            printer.SingleData("<TotalAdjust>", (-loadedTotalPrinted).ToString("0.00"));
            printer.SingleData("<TotalString>", "");
            printer._PrinterToUse = Settings.ReportsPrinter;
            printer.Preview();
        }

        /// <summary>
        /// Unlocks a loaded return for editing but keeps the store disabled, so stock changes stay
        /// in the loaded store. The first grid change moves EditLoaded to EditDataLoaded, which
        /// enables the edit save.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            HeaderGrid.IsEnabled = true;
            ItemsGrid.IsReadOnly = false;
            EditButton.Visibility = Visibility.Hidden;
            Store._IsEnabled = false;
            PrintButton.Visibility = Visibility.Hidden;
            WindowState = State.EditLoaded;
            StartNew.Visibility = Visibility.Hidden;
            // Adds back the entry row removed by LoadInvo and puts the cursor on its first cell.
            ItemsGrid.AddDataWithNewRow();
            ItemsGrid.Focus();
            ItemsGrid._MoveTextBox(ItemsGrid._Rows - 1, 0);
        }

        /// <summary>
        /// Writes a numeric cell with a '.' decimal separator whatever the UI culture. A value of
        /// 12.5 becomes "12.5" and 1234.5 becomes "1234.5", with no group separators.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return value.ToDouble().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Steps of the window. Their order matters: ItemsGrid_OnNewRowAdded treats anything below
        /// Saved as a new return and anything from Saved upward as an edit.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Idle after RestHeader; the button closes the window.
            /// </summary>
            None,
            /// <summary>
            /// After StartNew, before any grid line.
            /// </summary>
            New,
            HeadVaild,
            /// <summary>
            /// A new return with lines; the button saves it as new.
            /// </summary>
            StartGrid,
            Saved,
            /// <summary>
            /// Search mode from Search_Click; the header drives LoadInvo.
            /// </summary>
            Edit,
            /// <summary>
            /// A return has been loaded and is read-only.
            /// </summary>
            Loaded,
            /// <summary>
            /// Edit button pressed, with no grid change yet.
            /// </summary>
            EditLoaded,
            /// <summary>
            /// A loaded return with changed lines; the button runs the edit save.
            /// </summary>
            EditDataLoaded
        }
    }
}
