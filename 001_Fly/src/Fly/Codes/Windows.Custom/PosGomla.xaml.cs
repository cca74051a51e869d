/*
 * Runs a wholesale point-of-sale window that builds, saves, reloads, edits and re-customers
 * wholesale tickets stored in PosTickets and PosItems. A customer chosen from the wholesale
 * customer list fills the header through LoadCustomer, and each barcode entered in SalesGrid is
 * looked up, priced, discounted, taxed and checked against the in-memory work stock table.
 * Calculated grid columns and OnRowValueChanged keep the footer totals current. SaveTicket and
 * UpdateTicket queue every SQL statement and stock movement into one IdeaBulkSql batch, mirror the
 * ticket into BranchesSalesTickets when the customer is tied to another branch, and refresh the
 * shared work cache from the rows the batch returns. The WindowState value, the loaded-ticket
 * fields and the DataRowState of each grid row decide which of these paths Exit_Click takes and
 * which SQL each row produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privemex.Framework;
using Fly;
using System.ComponentModel;
using System.Globalization;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using Microsoft.Win32;


namespace Fly
{
    public partial class PosGomla : IdeaMdiChild
    {
        /// <summary>
        /// Branch ID taken from the selected customer's AttachedBranchID column; a non-zero value
        /// makes SaveTicket write a matching BranchesSalesTickets record and makes
        /// ChangeCustomer_Click exclude this branch from its list.
        /// </summary>
        private int attachedBranchID = 0;
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// GUID written into a new PosTickets row and its BranchesSalesTickets copy; SaveTicket
        /// also looks tickets up by this value, and ResetHeader replaces it after each ticket.
        /// </summary>
        private string _TicketGUID;
        /// <summary>
        /// The comparisons in SalesGrid_OnNewRowAdded rely on declaration order: None through
        /// StartGrid sort before Saved, while Edit, Loaded, EditLoadedTicket and
        /// LoadedTicketModified sort after it.
        /// </summary>
        enum State { None, New, HeadVaild, StartGrid, Saved, Edit, Loaded, EditLoadedTicket, LoadedTicketModified }
        /// <summary>
        /// Drives Exit_Click: None closes the window, New and Loaded only reset, and every other
        /// value asks whether to save or update.
        /// </summary>
        State WindowState;
        /// <summary>
        /// Header values copied from the customer row or the loaded ticket and written into the
        /// SQL; PricingID also picks which discount a scanned item gets.
        /// </summary>
        int CustomerID, SalesRep, PaymentMethodID, PricingID, StoreID;
        /// <summary>
        /// Customer-level rates; LineDiscount becomes each new line's ExtraDiscountPerc and
        /// Extra_Discount is the percentage applied to the subtotal in OnRowValueChanged.
        /// </summary>
        double CreditAddOnFees, LineDiscount, Extra_Charge, Extra_Discount;
        /// <summary>
        /// Snapshot of the grid taken right after a ticket loads; UpdateTicket reads its row i as
        /// the original values of grid row i, so the two tables must keep the same row order.
        /// </summary>
        DataTable LoadedData;
        /// <summary>
        /// Database ID of the ticket shown; zero means a new ticket, and UpdateTicket, Print_Click
        /// and ChangeCustomer_Click all target this ID.
        /// </summary>
        int loadedTicketID = 0;
        /// <summary>
        /// GUID of the loaded ticket; Exit_Click uses its emptiness to choose UpdateTicket over
        /// SaveTicket, and the transfer statements find the branch ticket by it.
        /// </summary>
        string loadedTicketGuid = "";
        /// <summary>
        /// Ticket flags: isReceived blocks editing and customer changes, isTransfer adds the
        /// branch-ticket statements, and isReturn flips the sign of entered quantities and the
        /// stock direction.
        /// </summary>
        bool isDispatched = false, isReceived = false, isTransfer = false, isReturn = false;
        string receiveSecretKey = "";

        public PosGomla()
        {
            // The GUID is made at construction so a ticket saved without a prior ResetHeader still
            // has one.
            InitializeComponent();
            _TicketGUID = Engines.GetGuid();
            // The customer picker draws its rows from the same wholesale customer table that
            // LoadCustomer later queries by ID.
            Customer._DataTableToUseOnTheFly = ItemsLoader.customersWholeSales;
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, true, "PosGomla-ItemsWork");
            if (bulk.OpenConnection(false))
            {
                // Adds an itemswork row for every item in the configured items database that lacks
                // one, so the itemsWork updates queued on save have a row to change.
                bulk.Exec("[Work]INSERT INTO itemswork (itemID) SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items WHERE ID NOT IN (SELECT itemID FROM itemswork)");
                // An empty Results handler; the insert's outcome is not checked before the window
                // continues.
                bulk.Results += delegate (object s1, ResultsEventArgs e1) { };
                bulk.Execute();
            }

            // Grid columns are built in the Loaded handler rather than here, after the branch
            // check has had a chance to close the window.
            Loaded += PosGomla_Loaded;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling each apostrophe, so a value
        /// such as a batch number with one apostrophe becomes two apostrophes inside the quotes;
        /// null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private static string SqlNumber(string value)
        {
            return Extensions.ToDouble(value).ToString(CultureInfo.InvariantCulture);
        }

        private void PosGomla_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is deferred to Loaded priority so the Sales button exists visually before it
            // takes focus.
            Engines.InvokeIfRequired(this.Dispatcher, () => { Sales.Focus(); }, System.Windows.Threading.DispatcherPriority.Loaded);
            // A zero branch ID means the branch list did not load; the window shows a message
            // asking to restart and closes, because transfers and saves need the current branch.
            if (Settings.BranchCurrent.ID == 0)
            {
                new IdeaMessage().MessageBox("لم يتم تحميل الفروع بشكل صحيح الرجاء الخروج من البرنامج ثم الدخول مرة اخرى", 10);
                Close();
                return;
            }

            // Column order matters: SalesGrid_OntextBoxMoveing refers to columns by index, so
            // index 3 is Units and index 7 is the batch number column added here.
            SalesGrid._AddColumn("Barcode", "Barcode", 100, ColumnDataTypesEnum.String, ColumnType.Barcode, TextAlignment.Center, null, null, true, true, false, false);
            SalesGrid._AddColumn("Product Name", "ItemName", 300, ColumnDataTypesEnum.String, ColumnType.None, TextAlignment.Left, null, null, false, false, true, false);
            SalesGrid._AddColumn("Packs", "Packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.Numeric, TextAlignment.Center, null, null, true, true, false, false);
            SalesGrid._AddColumn("Units", "Units", 40, ColumnDataTypesEnum.intNumber, ColumnType.text, TextAlignment.Center, null, null, true, false, false, false);
            // Zero-width columns such as parts carry data for formulas and SQL without showing it;
            // parts defaults to 1.
            SalesGrid._AddColumn("parts", "parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false, 1);
            SalesGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.Price, TextAlignment.Center, null, null, false, false, false, false);
            SalesGrid._AddColumn("expiryDate", "ExpiryDate", 60, ColumnDataTypesEnum.simpleDate, ColumnType.Date, TextAlignment.Center, null, null, true, false, false, false);
            // Width and the two editable flags follow Settings.BatchNumberEnabled, so the batch
            // column is hidden and not editable when batches are off.
            SalesGrid._AddColumn("batchNumber", "BatchNumber", Settings.BatchNumberEnabled ? 70 : 0, ColumnDataTypesEnum.String, ColumnType.None, TextAlignment.Center, null, null, Settings.BatchNumberEnabled, Settings.BatchNumberEnabled, false, false);
            SalesGrid._AddColumn("discount", "Discount", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false, 0);
            SalesGrid._AddColumn("extra%", "ExtraDiscountPerc", 55, ColumnDataTypesEnum.doubleNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false, 0);
            // totalDiscount is the gross line value minus the value after both percentage
            // discounts. For Packs 2, Units 0, SalesPrice 100, Discount 10 and ExtraDiscountPerc
            // 5: gross 200, after Discount 180, after the extra 171, so totalDiscount is 29.
            SalesGrid._AddCalculatedColumn("totalDiscount", "totalDiscount", "(Packs+Units/parts)*SalesPrice-(((Packs+Units/parts)*SalesPrice*(100-Discount)/100)*(100-ExtraDiscountPerc)/100)",
                55, ColumnDataTypesEnum.doubleNumber, ColumnType.None, TextAlignment.Center, null, null, false, false, 0);
            SalesGrid._AddColumn("VatPercent", "VatPercent", 55, ColumnDataTypesEnum.doubleNumber, ColumnType.None, TextAlignment.Center, null, null, false, false, false, false, 0);
            // VAT is charged on the net line value; with the example above and VatPercent 14, (200
            // - 29) × 14 / 100 gives 23.94.
            SalesGrid._AddCalculatedColumn("VatValue", "vat", "(((Packs+Units/parts)*SalesPrice)-totalDiscount) * VatPercent / 100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.None, TextAlignment.Center, null, null);
            SalesGrid._AddColumn("Bonus", "Bonus", 50, ColumnDataTypesEnum.longInt, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Net line total before VAT; the example line gives 200 - 29 = 171. OnRowValueChanged
            // sums this column into SubTotal.
            SalesGrid._AddCalculatedColumn("Total", "Total", "((Packs+Units/parts)*SalesPrice)-totalDiscount", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.Date, TextAlignment.Center, null, null, false);
            // ItemID is the key the stock checks, saving loops and UpdateTicket use; rows with an
            // empty ItemID are skipped everywhere.
            SalesGrid._AddColumn("الكود", "ItemID", 0, ColumnDataTypesEnum.longInt, ColumnType.Barcode, TextAlignment.Center, null, null, true, true, false, false);
            SalesGrid._AddColumn("Expirable", "Expirable", 0, ColumnDataTypesEnum.String, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddCalculatedColumn("SealsPricseAfterDiscount", "SealsPricseAfterDiscount", "SalesPrice*(100-Discount)/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Date, TextAlignment.Center, null, null, false);
            SalesGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("WorkUnits", "WorkUnits", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("ServiceItem", "ServiceItem", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("Container", "Container", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("Cost", "Cost", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("SerialID", "SerialID", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("SerialData", "SerialData", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("HasGuaranteeInformation", "HasGuaranteeInformation", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("TotalPacks", "TotalPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("TotalUnits", "TotalUnits", 0, ColumnDataTypesEnum.intNumber, ColumnType.None, TextAlignment.Center, null, null, true, false, false, false);
            // The four Loaded columns are filled only by LoadTicket and keep the item and PosItems
            // row ID the ticket was loaded with; UpdateTicket uses them to build the UPDATE and
            // detect an item swap.
            SalesGrid._AddColumn("LoadedItemID", "LoadedItemID", 0, ColumnDataTypesEnum.longInt, ColumnType.Barcode, TextAlignment.Center, null, null, true, false, false, false, 0);
            SalesGrid._AddColumn("LoadedID", "LoadedID", 0, ColumnDataTypesEnum.longInt, ColumnType.Barcode, TextAlignment.Center, null, null, true, false, false, false, 0);
            SalesGrid._AddColumn("LoadedPacks", "LoadedPacks", 0, ColumnDataTypesEnum.longInt, ColumnType.Barcode, TextAlignment.Center, null, null, true, false, false, false, 0);
            SalesGrid._AddColumn("LoadedUnits", "LoadedUnits", 0, ColumnDataTypesEnum.longInt, ColumnType.Barcode, TextAlignment.Center, null, null, true, false, false, false, 0);

            SalesGrid.OnNewRowAdded += SalesGrid_OnNewRowAdded;
            SalesGrid.OnUserPressEnter += SalesGrid_OnUserPressEnter;
            SalesGrid.OnRowValueChanged += SalesGrid_OnRowValueChanged;
            SalesGrid.OntextBoxMoving += SalesGrid_OntextBoxMoveing;
        }

        /// <summary>
        /// Cancelling a move skips the cell: Units (index 3) is skipped when the item has one part,
        /// and the batch column (index 7) when Expirable is "False".
        /// </summary>
        private void SalesGrid_OntextBoxMoveing(int rowID, int ColumnID, ref bool cancel)
        {
            switch (ColumnID)
            {
                case 3:
                    if (SalesGrid._GetCellValue(rowID, "Parts") == "1")
                        cancel = true;
                    break;
                case 7:
                    if (SalesGrid._GetCellValue(rowID, "Expirable") == "False")
                        cancel = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Recomputes the footer from the grid. With Sum(Total) 1000, Extra_Discount 2 and Sum(vat)
        /// 140, ExtraDiscount shows 20 and Total shows 1000 - 20 + 140 = 1120.
        /// </summary>
        private void SalesGrid_OnRowValueChanged(int rowID)
        {
            double subtot = (Extensions.ToDouble(SalesGrid._dataSource.Compute("Sum(Total)", "")));
            double tax = (Extensions.ToDouble(SalesGrid._dataSource.Compute("Sum(vat)", "")));
            SubTotal._Text = subtot.ToString(IdeaSettings.NumberFormat);
            // ExtraDiscount is written without IdeaSettings.NumberFormat and then parsed back on
            // the next line, so Total uses the value as shown in the box.
            ExtraDiscount._Text = ((subtot * Extra_Discount / 100).ToString());
            Tax._Text = tax.ToString(IdeaSettings.NumberFormat);
            Total._Text = (subtot - (Extensions.ToDouble(ExtraDiscount._Text)) + tax).ToString(IdeaSettings.NumberFormat);
        }

        /// <summary>
        /// Adding any row after the first locks the header panel, so the customer cannot change
        /// once lines exist.
        /// </summary>
        private void SalesGrid_OnNewRowAdded(int newRowID)
        {
            if (newRowID != 0)
                ClientInfo.IsEnabled = false;

            if (newRowID != 0)
            {
                // Before a save the window moves to StartGrid; for a saved or loaded ticket it
                // moves to LoadedTicketModified, and both states make Exit_Click offer to save.
                if (WindowState < State.Saved)
                {
                    WindowState = State.StartGrid;
                }
                else
                {
                    WindowState = State.LoadedTicketModified;
                }
            }
        }

        /// <summary>
        /// Changing the pricing type only affects discounts for lines entered afterwards; existing
        /// lines keep the discount they got.
        /// </summary>
        private void SalesTypeButton_click(object sender, RoutedEventArgs e)
        {
            int ID;
            string Name;

            if (new IdeaMessage().Selector(Settings.SaleingTypeDataTable, "اختيار نوع التسعير",
                new List<string>() { "ID", "Type" }, new List<TextAlignment>() { TextAlignment.Center, TextAlignment.Left }, 0, 1, out ID, out Name, "Type"))
            {
                PricingID = ID;
                SalesType.Text = Name;
            }
        }

        /// <summary>
        /// Validates and completes a cell when Enter is pressed; setting cancel keeps the cursor in
        /// the cell and rejects the text. The branch is chosen by the column's type, then by its
        /// identifier for the batch column.
        /// </summary>
        private void SalesGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            if (text == null) return;

            // Any Enter on an editable loaded ticket marks it modified, so Exit_Click will offer
            // UpdateTicket.
            if (WindowState == State.EditLoadedTicket)
                WindowState = State.LoadedTicketModified;

            if (SalesGrid.Columns[ColumnID] is IdeaTextColumn)
            {
                IdeaTextColumn currentColumn = SalesGrid.Columns[ColumnID] as IdeaTextColumn;



                if (currentColumn.columnType == ColumnType.Numeric)
                {
                    // Admins and users allowed to sell without stock skip this check entirely.
                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanSellZeroStockItems)
                    {
                        // Available stock is the work table's total packs plus total units divided
                        // by the item's parts, for this item in the default store. For 8 packs and
                        // 24 units with 12 parts that is 10.
                        double availableStock = (Extensions.ToDouble(ItemsLoader.work.Compute($"Sum(Packs)+(Sum(Units)/{Extensions.ToDouble(SalesGrid._GetCellValue(rowID, "Parts"))})", $"item_id={Extensions.ToInt(SalesGrid._GetCellValue(rowID, "ItemID"))} And StoreID={Settings.DefaultStore}")));
                        // Demand is the grid total for the item, minus this row's current Packs,
                        // plus the typed packs. With stock 10, this row at 3 packs and another row
                        // at 2, typing 8 gives 5 - 3 + 8 = 10 and passes, while 9 gives 11 and is
                        // rejected.
                        if (Extensions.ToDouble(SalesGrid._dataSource.Compute($"Sum(Packs)+(Sum(Units)/{Extensions.ToDouble(SalesGrid._GetCellValue(rowID, "Parts"))})", $"ItemID={Extensions.ToInt(SalesGrid._GetCellValue(rowID, "ItemID"))}")) - Extensions.ToInt(SalesGrid._GetCellValue(rowID, "Packs")) + Extensions.ToInt(text) > availableStock)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("notEnoughStock"));
                            cancel = true;
                            return;
                        }
                    }

                    // On a return ticket the packs entered are stored as a negative number;
                    // SaveTicket later takes the absolute value and books the movement as stock
                    // in.
                    if (isReturn)
                        SalesGrid._SetCellValue(rowID, "Packs", (Extensions.ToInt(text) * -1).ToString(), false);
                }
                else if (currentColumn.columnType == ColumnType.text)
                {
                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanSellZeroStockItems)
                    {
                        // Same available-stock total as for the Packs column, in packs, for the
                        // item in the default store.
                        double availableStock = (Extensions.ToDouble(ItemsLoader.work.Compute($"Sum(Packs)+(Sum(Units)/{Extensions.ToDouble(SalesGrid._GetCellValue(rowID, "Parts"))})", $"item_id={Extensions.ToInt(SalesGrid._GetCellValue(rowID, "ItemID"))} And StoreID={Settings.DefaultStore}")));
                        // For the Units column the test combines the grid's pack total for the
                        // item with this row's current units plus the typed units divided by
                        // parts, and compares it to the same available stock.
                        if (Extensions.ToDouble(SalesGrid._dataSource.Compute($"Sum(Packs)+(Sum(Units)/{Extensions.ToDouble(SalesGrid._GetCellValue(rowID, "Parts"))})", $"ItemID={Extensions.ToInt(SalesGrid._GetCellValue(rowID, "ItemID"))}")) - (Extensions.ToInt(SalesGrid._GetCellValue(rowID, "Units")) + Extensions.ToInt(text)) / Extensions.ToDouble(SalesGrid._GetCellValue(rowID, "Parts")) > availableStock)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("notEnoughStock"));
                            cancel = true;
                            return;
                        }
                    }

                    // Return tickets store the units entered as a negative number, matching the
                    // Packs handling above.
                    if (isReturn)
                        SalesGrid._SetCellValue(rowID, "Units", (Extensions.ToInt(text) * -1).ToString(), false);
                }
                else if (currentColumn.columnIdentifier == "BatchNumber")
                {
                    // Batch numbers under four characters are rejected; longer than 25 they are
                    // cut to their first 25 characters rather than rejected.
                    if (text.Length < 4)
                    {
                        msg.MessageBox(TranslateExtension.Translate("batchNumberNotValid"));
                        cancel = true;
                    }
                    if (text.Length > 25)
                    {
                        SalesGrid._SetCellValue(rowID, ColumnID, text.Substring(0, 25));
                    }
                }
                else if (currentColumn.columnType == ColumnType.Barcode)
                {
                    // An empty barcode opens the item search dialog; a non-zero selection is used
                    // as the barcode text, and a zero selection leaves the text empty for the
                    // lookup below.
                    if (text.Length == 0)
                    {
                        IdeaSearchControle search = new IdeaSearchControle();
                        search.Owner = Application.Current.MainWindow;
                        search.ShowDialog();
                        if (search._SelectedID != 0)
                        {
                            text = search._SelectedID.ToString();
                            SalesGrid._SetCellValue(rowID, "Barcode", text, false);
                        }
                    }


                    // The barcode text is resolved to an item; on failure the cell is cancelled so
                    // no unknown item enters the grid.
                    if (ItemsLoader.TryGetItem(text, true, out ItemClass tempItem, false, true, 0, Settings.BatchNumberEnabled, true, false))
                    {
                        // The Barcode cell is overwritten with the item ID, so the grid always
                        // shows the ID rather than the scanned code.
                        SalesGrid._SetCellValue(rowID, "Barcode", tempItem.ID.ToString(), false);
                        SalesGrid._SetCellValue(rowID, "ItemName", tempItem.Name, false);
                        SalesGrid._SetCellValue(rowID, "SalesPrice", tempItem.SalesPrice.ToString(), false);
                        SalesGrid._SetCellValue(rowID, "ItemID", tempItem.ID.ToString(), false);
                        SalesGrid._SetCellValue(rowID, "Parts", tempItem.Parts.ToString(), false);
                        SalesGrid._SetCellValue(rowID, "Expirable", tempItem.Expirable.ToString(), false);

                        // A text longer than 16 characters with a GTIN on the item takes packs and
                        // units from the scan itself and moves on; otherwise empty quantity cells
                        // get 0 packs and the item's default units, and existing quantities are
                        // kept.
                        if (text.Length > 16 && tempItem.GTIN != null)
                        {
                            SalesGrid._SetCellValue(rowID, "Packs", tempItem.Packs.ToString(), false);
                            SalesGrid._SetCellValue(rowID, "Units", tempItem.Units.ToString(), false);
                            SalesGrid._NextCell();
                        }
                        else
                        {
                            if (SalesGrid._GetCellValue(rowID, "Packs").Length == 0)
                                SalesGrid._SetCellValue(rowID, "Packs", "0", false);
                            if (SalesGrid._GetCellValue(rowID, "Units").Length == 0)
                                SalesGrid._SetCellValue(rowID, "Units", tempItem.Units.ToString(), false);
                        }


                        // Discount depends on the pricing type: types 1 and 2 take the item's
                        // Discount1 or Discount2, and type 3 sells at average cost plus a
                        // configured profit. Any other PricingID leaves Discount unchanged.
                        switch (PricingID)
                        {
                            case 1:
                                SalesGrid._SetCellValue(rowID, "Discount", tempItem.Discount1.ToString(), false);
                                break;
                            case 2:
                                SalesGrid._SetCellValue(rowID, "Discount", tempItem.Discount2.ToString(), false);
                                break;
                            case 3:
                                // Profit percent is the item's margin on its sales price.
                                // SalesPrice 100 and AverageCost 80 give 20, and with a configured
                                // profit percent of 5 the line discount becomes 15, selling at 85.
                                double profitPercent = ((tempItem.SalesPrice - tempItem.AverageCost) / tempItem.SalesPrice) * 100;
                                SalesGrid._SetCellValue(rowID, "Discount", (profitPercent - Settings.WholesalesAverageCostPlusProfitPercent).ToString(IdeaSettings.NumberFormat), false);

                                break;
                        }
                        // Only expirable items get expiry as year/month and a batch number; the
                        // batch cell is cleared first so a previous item's batch does not remain.
                        if (tempItem.Expirable)
                        {
                            SalesGrid._SetCellValue(rowID, "ExpiryDate", tempItem.ExpiryDate.ToString("yyyy/MM"), false);
                            SalesGrid._SetCellValue(rowID, "BatchNumber", "", false);
                            if (Settings.BatchNumberEnabled && tempItem.BatchNumber != null)
                                SalesGrid._SetCellValue(rowID, "BatchNumber", tempItem.BatchNumber, false);
                        }

                        // The customer's LineDiscount is applied to every new line as the extra
                        // percentage discount.
                        SalesGrid._SetCellValue(rowID, "ExtraDiscountPerc", LineDiscount.ToString(), false);

                        double? itemCost = tempItem.AverageCost;


                        // Cost falls back when the average cost is missing or zero: the item's
                        // CostPrice if present, otherwise the sales price less the trade discount.
                        // SalesPrice 100 with TradeDiscount 30 gives 70.
                        if (itemCost == null || itemCost == 0)
                            itemCost = tempItem.CostPrice == null ? tempItem.SalesPrice * (100 - tempItem.TradeDiscount) / 100 : tempItem.CostPrice;


                        SalesGrid._SetCellValue(rowID, "Cost", itemCost.ToString(), false);
                        // VAT applies only when the ticket is marked taxable, the item has VAT
                        // enabled and VAT is configured for sales; otherwise the line gets 0
                        // percent.
                        SalesGrid._SetCellValue(rowID, "VatPercent", ((Taxable.IsChecked.Value && tempItem.IsVatEnabled && Vat.OnSales) ? Vat.VatPercent : 0).ToString(), false);

                        double workPacks;
                        // Current stock for the selected StoreID (not the default store used by
                        // the checks above); a DBNull sum fails TryParse and leaves 0.
                        double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + tempItem.ID.ToString() + " and StoreID =" + StoreID.ToString()).ToString(), out workPacks);
                        double workUnits;
                        double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + tempItem.ID.ToString() + " and StoreID =" + StoreID.ToString()).ToString(), out workUnits);
                        SalesGrid._SetCellValue(rowID, "WorkPacks", workPacks.ToString(), false);
                        SalesGrid._SetCellValue(rowID, "Workunits", workUnits.ToString(), false);

                        // A row that is not Modified is reset and marked Added, so UpdateTicket
                        // inserts it as a new PosItems row; rows loaded from the ticket become
                        // Modified when edited and go through the UPDATE path instead.
                        if (SalesGrid._dataSource.Rows[rowID].RowState != DataRowState.Modified)
                        {
                            SalesGrid._dataSource.Rows[rowID].AcceptChanges();
                            SalesGrid._dataSource.Rows[rowID].SetAdded();
                        }
                    }
                    else
                    {
                        cancel = true;
                        return;
                    }
                }
            }
        }







        /// <summary>
        /// Fills the header from the customer selected in CustomerID and opens the grid for input.
        /// It is called after choosing a customer and also at the end of LoadTicket.
        /// </summary>
        private void LoadCustomer()
        {
            DataRow dr = ItemsLoader.customersWholeSales.Select("ID=" + CustomerID.ToString())[0];

            int salesRepID = Extensions.ToInt(dr["SalesRepID"]);
            // Attached-branch state is cleared first so a customer without a branch does not
            // inherit the previous customer's branch.
            attachedBranchID = 0;
            AttachedBranch.Visibility = Visibility.Collapsed;

            Address.Visibility = Visibility.Visible;

            AttachedBranch._Text = "";

            attachedBranchID = Extensions.ToInt(dr["AttachedBranchID"]);
            // A customer tied to a branch shows that branch's name in place of the address; the
            // non-zero attachedBranchID is what later makes SaveTicket write a transfer ticket.
            if (attachedBranchID != 0)
            {
                AttachedBranch.Visibility = Visibility.Visible;
                Address.Visibility = Visibility.Collapsed;
                DataRow[] dr1 = ItemsLoader.BranchesLoader.Select($"ID={attachedBranchID}");
                if (dr1.Length != 0)
                    AttachedBranch._Text = dr1[0].ItemArray[0].ToString();
            }




            // The sales representative is looked up among the cards by the customer's SalesRepID;
            // when none matches, SalesRep and its text keep their earlier values.
            DataRow[] matchingRows = ItemsLoader.cardsLoader.Select("ID=" + salesRepID.ToString());

            if (matchingRows.Length != 0)
            {
                SalesDelegate._Text = matchingRows[0]["Name"].ToString();
                SalesRep = Extensions.ToInt(matchingRows[0]["ID"]);
            }

            Address.Text = dr["AddressDetails"].ToString();
            PaymentMethodID = Extensions.ToInt(dr["MethodOfPaymentID"]);
            PricingID = Extensions.ToInt(dr["PricingID"]);
            CreditAddOnFees = Extensions.ToDouble(dr["CreditAddOnFees"]);
            LineDiscount = Extensions.ToDouble(dr["LineDiscount"]);
            Extra_Charge = Extensions.ToDouble(dr["Extra_Charge"]);
            Extra_Discount = Extensions.ToDouble(dr["Extra_Discount"]);
            Taxable.IsChecked = Extensions.ToBool(dr["Taxable"]);

            // The pricing-type name comes from the settings table by ID; First requires a matching
            // row.
            DataRow[] dr2 = Settings.SaleingTypeDataTable.Select("ID = " + PricingID.ToString());
            SalesType.Text = dr2.First()["Type"].ToString();

            // New tickets always start in the default store; the Store picker can change StoreID
            // afterwards.
            StoreID = Settings.DefaultStore;
            DataRow[] dr3 = ItemsLoader.Stores.Select($"ID={StoreID}");
            // If the default store is missing from the Stores table the window warns and closes,
            // since stock lookups and saving need a store.
            if (dr3.Length == 0)
            {
                new IdeaMessage().MessageBox("DefaultStore in your ini not found in Stores table");
                Close();
                return;
            }
            else
                Store._Text = dr3[0]["Name"].ToString();

            IdeaBulkSql b = new IdeaBulkSql(true, false, false);
            if (b.OpenConnection(true))
            {
                // The payment method name and ID arrive asynchronously; the handler marshals onto
                // the UI thread because the bulk results event is raised outside it.
                b.Get("select Name,ID from PaymentMethods where id = " + PaymentMethodID.ToString());
                b.Results += delegate (object s2, ResultsEventArgs e2)
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PaymentMethod._Text = e2.Result.Gets[0].Table.Rows[0][0].ToString();
                        PaymentMethod._ID = Extensions.ToInt(e2.Result.Gets[0].Table.Rows[0][1]);
                        ClientInfo.Focus();
                    }));
                };
                b.Execute();
            }
            // Enabling editing here leaves the grid editable after a customer is chosen;
            // LoadTicket switches it back to read-only after calling this method.
            Engines.InvokeIfRequired(this.Dispatcher, () =>
            {
                ClientInfo.IsEnabled = true;
                SalesGrid.IsReadOnly = false;
                SalesGrid._InitializeEdit();
                SalesGrid._MoveTextBox(0, 0);
                SalesGrid.Focus();
            });
        }


        /// <summary>
        /// Each new ticket gets a random five-character invoice code and today's logical date as
        /// dd/MM/yyyy, which the save methods parse back with DateTime.Parse.
        /// </summary>
        private void Customer__OnAfterSelect(int SelectedID)
        {
            CustomerID = SelectedID;

            InvoID._Text = Engines.GetRandomString(5);
            InvoDate._Text = IdeaSettings.LogicalTime.ToString("dd/MM/yyyy");


            LoadCustomer();
        }

        /// <summary>
        /// Starts a new sale: the mode buttons are hidden until ResetHeader restores them, and
        /// focus goes to the customer picker, whose selection calls Customer__OnAfterSelect.
        /// </summary>
        private void Sales_Click(object sender, RoutedEventArgs e)
        {
            Return.Visibility = Search.Visibility = Sales.Visibility = EditButton.Visibility = Print.Visibility = ChangeCustomer.Visibility = Visibility.Collapsed;
            ClientName.IsEnabled = true;
            WindowState = State.New;
            Customer.Focus();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            WholeSalesSearch sh = new WholeSalesSearch();
            sh.Owner = Application.Current.MainWindow;
            sh.ShowDialog();
            // Only a positive selected ID loads a ticket; the state becomes Edit here and
            // LoadTicket's callback later sets it to Loaded.
            if (sh.SelectedID > 0)
            {
                new IdeaMessage().PleasewaitShow((PleaseWaitWindow m) =>
                {
                    WindowState = State.Edit;
                    LoadTicket(sh.SelectedID);
                    Engines.InvokeIfRequired(this.Dispatcher, () =>
                    {
                        Return.Visibility = Search.Visibility = Sales.Visibility = Visibility.Collapsed;
                        EditButton.Focus();
                    }, System.Windows.Threading.DispatcherPriority.Loaded);



                },
                (PleaseWaitWindow m) => { });
            }
        }

        /// <summary>
        /// Prints the ticket currently loaded; for a new ticket loadedTicketID is 0.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            Printing.SalesInvoice(Settings.WholeSalesInvoiceTemplate, loadedTicketID);
        }

        /// <summary>
        /// StoreID follows the picker and is used for the stock figures of lines entered afterwards
        /// and for the store written on save.
        /// </summary>
        private void Store__OnAfterSelect(int SelectedID)
        {
            StoreID = Store._ID;
        }

        private void ExtraDiscount_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Pressing I, without Ctrl, opens the product data window for the item on the current
        /// line.
        /// </summary>
        private void SalesGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                return;

            if (e.Key == Key.I)
            {
                int rowIndex = 0;

                e.Handled = true;
                // The row is chosen from the cursor: first cell of the first row does nothing, the
                // first column of the last row (the empty entry row) uses the row above, and
                // anything else uses the current row.
                if (SalesGrid._SelectedColumn == 0 && SalesGrid._SelectedRow == 0)
                    return;
                else
                    if (SalesGrid._SelectedColumn == 0 && SalesGrid._SelectedRow >= SalesGrid._Rows - 1)
                    rowIndex = SalesGrid._SelectedRow - 1;
                else
                    rowIndex = SalesGrid._SelectedRow;

                if (Keyboard.Modifiers == ModifierKeys.Control)
                    return;


                int itemID = Extensions.ToInt(SalesGrid._GetCellValue(rowIndex, "ItemID"));
                if (itemID == 0)
                    return;


                // Opening product data needs admin rights or the change-item permission.
                if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanChangeItem)
                {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeeded"));
                    return;
                }

                ProductDataWindow productDataWindow = new ProductDataWindow();
                productDataWindow.ProductDataControl.Load(itemID);
                productDataWindow.Owner = Application.Current.MainWindow;

                productDataWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Loads ticket ID into the window in one batch and, in the UI callback, fills header,
        /// payment method, transfer status and grid, then leaves the window read-only in the Loaded
        /// state.
        /// </summary>
        private void LoadTicket(int ID = 0)
        {
            loadedTicketID = ID;
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, false);
            if (bulk.OpenConnection(true))
            {
                bulk.Get("Select SalesTax, InvoiceCode, InvoiceDate, SalesRepIDW, MethodOfPaymentID, PricingTypeID, StoreID, Taxable, SalesTaxValue, SubTotal, Collected, CustomerID, CustomerType, Discount, id, PaidByCustomer, SalesRepID, SalesReturn, " +
                    $"ChargePercent, ChargeValue, Total, IsDispatched, IsTransfered, GUID from posTickets WITH (NOLOCK) Where ID={loadedTicketID}");
                // The Then queries use values from the ticket row by column position: position 23
                // of the select list is GUID and position 4 is MethodOfPaymentID. Their results
                // appear in order as Then.Gets[0], [1] and [2].
                bulk.Then("Select IsReceived, Isnull(ReceiveSecretKey, '') ReceiveSecretKey From BranchesSalesTickets WITH (NOLOCK) Where GUID='<LastGet>[23]'");
                bulk.Then("Select Name, ID from PaymentMethods WITH (NOLOCK) Where id=<LastGet>[4]");
                // The first payment method by ID is fetched as a fallback for when the ticket's
                // own method no longer exists.
                bulk.Then("Select Top 1 Name, ID from PaymentMethods WITH (NOLOCK) Order By ID");

                // A year-1900 expiry is read back as NULL, so such lines show an empty expiry
                // date.
                bulk.Get("Select " +
                    "Case When datepart(year, ExpDate)=1900 THEN NULL Else ExpDate End ExpiryDate, id, ItemID, Packs, SalesPrice, Units, Cost, Discount, ExtraDiscount, Tax, CardID, StoreID, SalesTaxPerPiece, Bonus, VatPercent, BatchNumber " +
                    $"From PosItems WITH (NOLOCK) Where TicketID={loadedTicketID}");
                bulk.Results += delegate (object s2, ResultsEventArgs e2)
                {
                    // Only a successful batch fills the window; on failure nothing happens and the
                    // window stays as it was.
                    if (e2.Result.IsSuccessful)
                    {
                        isDispatched = Extensions.ToBool(e2.Result.Gets[0].Table.Rows[0]["IsDispatched"]);
                        isTransfer = Extensions.ToBool(e2.Result.Gets[0].Table.Rows[0]["IsTransfered"]);
                        loadedTicketGuid = e2.Result.Gets[0].Table.Rows[0]["GUID"].ToString();

                        // A ticket with no BranchesSalesTickets row is treated as not received, so
                        // editing is allowed.
                        if (e2.Result.Gets[0].Then.Gets[0].Rows.Count > 0)
                        {
                            isReceived = Extensions.ToBool(e2.Result.Gets[0].Then.Gets[0].Rows[0]["IsReceived"]);
                            receiveSecretKey = e2.Result.Gets[0].Then.Gets[0].Rows[0]["ReceiveSecretKey"].ToString();
                        }
                        else
                        {
                            isReceived = false;
                        }

                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // Transfer tickets show the receive secret key and whether the
                            // receiving branch has taken them.
                            if (isTransfer)
                            {
                                PurchaseTransfer.Visibility = Visibility.Visible;
                                ReceiveSecretKey._Text = receiveSecretKey;
                                ReceiveStatus._Text = isReceived ? (TranslateExtension.Translate("receiveDone")) : (TranslateExtension.Translate("receivePending"));
                            }
                            else
                            {
                                PurchaseTransfer.Visibility = Visibility.Hidden;
                            }

                            DataRow dr = e2.Result.Gets[0].Table.Rows[0];
                            CustomerID = Extensions.ToInt(dr["CustomerID"]);

                            DataRow[] matchingRows = ItemsLoader.cardsLoader.Select("ID=" + (dr["SalesRepIDW"].ToString()));
                            SalesDelegate._Text = matchingRows.FirstOrDefault()?["Name"].ToString();
                            SalesRep = Extensions.ToInt(matchingRows.FirstOrDefault()["ID"]);

                            DataRow[] customerRows = ItemsLoader.customersWholeSales.Select("ID=" + (dr["CustomerID"].ToString()));
                            Customer._ID = CustomerID;
                            Customer._Text = customerRows.FirstOrDefault()["Name"].ToString();

                            Address.Text = customerRows.FirstOrDefault()["AddressDetails"].ToString();

                            InvoID._Text = dr["InvoiceCode"].ToString();
                            InvoDate._Text = DateTime.Parse(dr["InvoiceDate"].ToString()).ToString("dd/MM/yyyy");


                            PaymentMethodID = Extensions.ToInt(dr["MethodOfPaymentID"]);
                            PricingID = Extensions.ToInt(dr["PricingTypeID"]);
                            Taxable.IsChecked = Convert.ToBoolean(dr["Taxable"].ToString());

                            LineDiscount = Extensions.ToDouble(customerRows.FirstOrDefault()["LineDiscount"]);
                            Extra_Charge = Extensions.ToDouble(customerRows.FirstOrDefault()["Extra_Charge"]);
                            Extra_Discount = Extensions.ToDouble(customerRows.FirstOrDefault()["Extra_Discount"]);

                            DataRow[] pricingTypeRows = Settings.SaleingTypeDataTable.Select("ID = " + PricingID.ToString());
                            SalesType.Text = pricingTypeRows.First()["Type"].ToString();

                            StoreID = Extensions.ToInt(dr["StoreID"]);
                            Store._Text = (ItemsLoader.Stores.Select(string.Format("Id={0}", StoreID)))[0]["Name"].ToString();

                            // Falls back to the first payment method when the ticket's method ID
                            // returned no row.
                            if (e2.Result.Gets[0].Then.Gets[1].Rows.Count == 0)
                            {
                                PaymentMethod._Text = e2.Result.Gets[0].Then.Gets[2].Rows[0]["Name"].ToString();
                                PaymentMethod._ID = Extensions.ToInt(e2.Result.Gets[0].Then.Gets[2].Rows[0]["ID"]);
                            }
                            else
                            {
                                PaymentMethod._Text = e2.Result.Gets[0].Then.Gets[1].Rows[0]["Name"].ToString();
                                PaymentMethod._ID = Extensions.ToInt(e2.Result.Gets[0].Then.Gets[1].Rows[0]["ID"]);
                            }

                            DataTable dt = e2.Result.Gets[1].Table;

                            // The grid is initialised from the PosItems rows, and the loop below
                            // assumes grid row i still matches dt row i.
                            SalesGrid._InitializeEdit(dt);


                            for (int i = 0; i < SalesGrid._dataSource.Rows.Count; i++)
                            {
                                // Rows without an ItemID, such as the trailing blank entry row,
                                // are skipped.
                                string itemID = SalesGrid._GetCellValue(i, "ItemID");
                                if (!string.IsNullOrEmpty(itemID))
                                {
                                    string ID = dt.Rows[i]["ID"].ToString();
                                    if (ItemsLoader.TryGetItem(itemID, false, out ItemClass tempItem, false, false, 0, false, false, false))
                                    {
                                        // A stored extra discount replaces the grid value only
                                        // when it is positive.
                                        if (Extensions.ToDouble(dt.Rows[i]["ExtraDiscount"]) > 0)
                                            SalesGrid._SetCellValue(i, "ExtraDiscountPerc", dt.Rows[i]["ExtraDiscount"].ToString(), false);
                                        SalesGrid._SetCellValue(i, "ItemID", tempItem.ID.ToString(), false);
                                        SalesGrid._SetCellValue(i, "ItemName", tempItem.Name, false);
                                        SalesGrid._SetCellValue(i, "Barcode", tempItem.ID.ToString(), false);

                                        // The Loaded columns record the item, PosItems row ID and
                                        // original quantities so UpdateTicket can write an UPDATE
                                        // for this exact row and reverse the old stock.
                                        SalesGrid._SetCellValue(i, "LoadedItemID", tempItem.ID.ToString(), false);
                                        SalesGrid._SetCellValue(i, "LoadedID", ID, false);
                                        SalesGrid._SetCellValue(i, "LoadedPacks", dt.Rows[i]["Packs"].ToString(), false);
                                        SalesGrid._SetCellValue(i, "LoadedUnits", dt.Rows[i]["Units"].ToString(), false);
                                        SalesGrid._SetCellValue(i, "Name", tempItem.Name, false);
                                        // Here Expirable is stored as 1 or 0, while barcode entry
                                        // stores the bool text True or False.
                                        SalesGrid._SetCellValue(i, "Expirable", Convert.ToInt16(tempItem.Expirable).ToString(), false);

                                        if (tempItem.Expirable)
                                        {
                                            if (DateTime.TryParse(dt.Rows[i]["ExpiryDate"].ToString(), out DateTime expiryDate))
                                            {
                                                SalesGrid._SetCellValue(i, "ExpiryDate", expiryDate.ToString("yyyy/MM"), false);
                                            }
                                            else
                                            {
                                                SalesGrid._SetCellValue(i, "ExpiryDate", "", false);
                                            }
                                            SalesGrid._SetCellValue(i, "BatchNumber", dt.Rows[i]["BatchNumber"].ToString(), false);
                                        }

                                        SalesGrid._SetCellValue(i, "Parts", tempItem.Parts.ToString(), false);

                                        // CALCULATEED
                                        double workPacks;
                                        // Work stock for the ticket's store, filled in the same
                                        // way as for a newly scanned line.
                                        double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + itemID + " and StoreID =" + StoreID.ToString()).ToString(), out workPacks);
                                        double workUnits;
                                        double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + itemID + " and StoreID =" + StoreID.ToString()).ToString(), out workUnits);
                                        SalesGrid._SetCellValue(i, "WorkPacks", workPacks.ToString(), false);
                                        SalesGrid._SetCellValue(i, "Workunits", workUnits.ToString(), false);
                                    }
                                }
                            }


                            //if databale extra row
                            //do this or grid will rollback changes
                            if (SalesGrid._dataSource.Rows.Count > e2.Result.Gets[1].Table.Rows.Count)
                            {
                                // The trailing entry row is removed and every remaining row
                                // accepted, so loaded rows start Unchanged and only turn Modified
                                // when edited; UpdateTicket ignores rows that stay Unchanged.
                                SalesGrid._dataSource.Rows.RemoveAt(SalesGrid._dataSource.Rows.Count - 1);
                                foreach (DataRow dr2 in SalesGrid._dataSource.Rows)
                                {
                                    dr2.AcceptChanges();
                                }
                            }
                            // LoadedData is copied after the accept so it holds the original
                            // values UpdateTicket reverses.
                            LoadedData = SalesGrid._dataSource.Copy();

                            // LoadCustomer refreshes the header from the customer record; the
                            // lines after it set the Loaded state and make the grid read-only
                            // again.
                            LoadCustomer();
                            WindowState = State.Loaded;
                            // Edit and Change customer are offered only for tickets not yet
                            // collected; Print is always offered.
                            if (dr["Collected"].ToString() == "False")
                            {
                                EditButton.Visibility = ChangeCustomer.Visibility = Visibility.Visible;
                            }
                            Print.Visibility = Visibility.Visible;
                            ClientInfo.IsEnabled = false;
                            SalesGrid.IsReadOnly = true;
                        }));
                    }
                };
                bulk.Execute();
            }
            else
            {
                new IdeaMessage().MessageBox("Error \n Faild To Connect To Server");
            }
        }



        /// <summary>
        /// Same as starting a sale but flags a return, which negates entered quantities and books
        /// stock in on save; ResetHeader clears the flag.
        /// </summary>
        private void Return_Click(object sender, RoutedEventArgs e)
        {
            Return.Visibility = Search.Visibility = Sales.Visibility = EditButton.Visibility = Print.Visibility = ChangeCustomer.Visibility = Visibility.Collapsed;
            ClientName.IsEnabled = true;
            Customer.Focus();
            WindowState = State.New;
            isReturn = true;
        }

        /// <summary>
        /// Saves a new ticket in one IdeaBulkSql batch: ticket header, item lines, itemsWork
        /// updates, stock movements, an optional branch transfer copy, and a final read of the
        /// affected work rows. It returns early when no employee ID is available.
        /// </summary>
        private void SaveTicket()
        {
            double charge = 0.00;

            int employeeID = Functions.GetEmployeeID();
            if (employeeID == -1) return;

            IdeaBulkSql bulk = new IdeaBulkSql(true, true, true, "PosGomla - Save");
            if (bulk.OpenConnection(true))
            {
                // The secret key is made for every save but only written into the transfer ticket.
                string secretKey = Engines.GetRandomString(5).ToUpper();
                isTransfer = false;
                if (attachedBranchID != 0)
                    isTransfer = true;
                // SalesReturn is 2 for a return and 1 for a sale; CustomerType is 2 and
                // IsDispatched is 1 for every ticket saved here.
                bulk.Exec("Insert into PosTickets(GUID, " +
                       "WholeSales," +
                       "Taxable," +
                       "PricingTypeID," +
                       "SalesRepIDW," +
                       "MethodOfPaymentID," +
                       "InvoiceCode," +
                       "InvoiceDate," +
                       "ztime," +
                       "Discount," +
                       "PaidByCustomer, " +
                       "MachineName," +
                       "CustomerType," +
                       "SalesReturn," +
                       "Collected," +
                       "SalesRepID," +
                       "xPaid," +
                       "DiscountOnItems," +
                       "CustomerID," +
                       "xMemo," +
                       "StoreId," +
                       "zEndTime," +
                       "SubTotal," +
                       "Total," +
                       "VatValue," +
                       "IsDispatched," +
                       "IsTransfered," +
                       "PinNumber)" +
                       "values('" +
                       $"{_TicketGUID}', 1, {(Taxable.IsChecked == true ? 1 : 0)}, {PricingID},  {SalesRep},  {PaymentMethod._ID}, '{SqlText(InvoID._Text)}', {IdeaAdo.FormatFullDate(DateTime.Parse(InvoDate._Text))}," +
                       $"'<LocalTime>', {SqlNumber(ExtraDiscount._Text)}, 0, '{Settings.MachineName}', 2, {(isReturn ? "2" : "1")}, 0, {Users.CurrentUser.Id}, 0, {charge}, {CustomerID}, '', {StoreID}, '<LocalTime>', {SqlNumber(SubTotal._Text)}, {SqlNumber(Total._Text)}, {SqlNumber(Tax._Text)}, 1, {(isTransfer ? "1" : "0")}, {(employeeID == -1 ? "null" : employeeID.ToString())})");
                // Each line is chained with Then; the token <LastInsertedID> fills TicketID so the
                // line points to the ticket inserted by the Exec above.
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "ItemID")))
                    {
                        // Expiry keeps only year and month in the grid, so it is saved as the 28th
                        // of that month, a day every month has.
                        bulk.Then("Insert Into PosItems (CardID, TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, BatchNumber) Values " +
                            string.Format("({0}, <LastInsertedID>, {1}, {2}, {3}, {4}, '{5}', {6}, 0, {7}, {8}, {9}, 0, '', {10}, {11}, '{12}')",
                            CustomerID,
                            SqlNumber(SalesGrid._GetCellValue(i, "Bonus")),
                            SqlNumber(SalesGrid._GetCellValue(i, "ItemID")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Packs")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Units")),
                            SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "",
                            SqlNumber(SalesGrid._GetCellValue(i, "SalesPrice")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Cost")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Discount")),
                            SqlNumber(SalesGrid._GetCellValue(i, "ExtraDiscountPerc")),
                            SqlNumber(SalesGrid._GetCellValue(i, "VatPercent")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Parts")),
                            SqlText(SalesGrid._GetCellValue(i, "BatchNumber"))
                        ));

                        // Marks each sold item in itemsWork as recently sold; with
                        // ReorderEnableViaSales it also makes the item visible for reordering.
                        bulk.Then("Update itemsWork set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " +
                            $"{(Settings.ReorderEnableViaSales ? ", ReOrderVisible=1, ReorderDifficult=0" : "")}, " +
                            $"DateModified='<LocalTime>' Where ItemID = {SqlNumber(SalesGrid._GetCellValue(i, "ItemID"))}");

                    }
                }
                // Comma-separated item IDs that had stock movements; "12,15," later loses its
                // trailing comma to give the IN list "12,15".
                string itemsIdForWork = "";
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    string itemID = SalesGrid._GetCellValue(i, "ItemID");
                    if (!string.IsNullOrEmpty(itemID))
                    {
                        if (Extensions.ToBool(SalesGrid._GetCellValue(i, "Expirable")))
                        {
                            // Stock moves out for a sale or in for a return, using absolute
                            // quantities so negative return lines book positive amounts; bonus
                            // packs are added to the packs moved. Expirable items also pass their
                            // expiry date.
                            Functions.ItemWork(bulk, isReturn ? Functions.StockInOrOut.In : Functions.StockInOrOut.Out, StoreID, int.Parse(SalesGrid._GetCellValue(i, "ItemID")), Math.Abs(Extensions.ToInt(SalesGrid._GetCellValue(i, "Packs"))) + Extensions.ToInt(SalesGrid._GetCellValue(i, "Bonus")), Math.Abs(int.Parse(SalesGrid._GetCellValue(i, "Units"))), double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")), Extensions.ToDouble(SalesGrid._GetCellValue(i, "Cost")), ItemOperations.wholeSales, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")), true, CustomerID, employeeID);
                        }
                        else
                        {
                            Functions.ItemWork(bulk, isReturn ? Functions.StockInOrOut.In : Functions.StockInOrOut.Out, StoreID, int.Parse(SalesGrid._GetCellValue(i, "ItemID")), Math.Abs(Extensions.ToInt(SalesGrid._GetCellValue(i, "Packs"))) + Extensions.ToInt(SalesGrid._GetCellValue(i, "Bonus")), Math.Abs(int.Parse(SalesGrid._GetCellValue(i, "Units"))), double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")), double.Parse(SalesGrid._GetCellValue(i, "Cost")), ItemOperations.wholeSales, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), true, CustomerID, employeeID);
                        }
                        itemsIdForWork += itemID + ",";

                    }
                }



                // A customer tied to another branch gets a BranchesSalesTickets copy with the same
                // GUID, from this branch to the attached one, with IsReceived 0 and the new secret
                // key.
                if (attachedBranchID != 0)
                {
                    isTransfer = true;
                    string supplierGuid = ItemsLoader.BranchesLoader.Select($"Id={attachedBranchID}")[0]["GUID"].ToString();
                    bulk.Exec("Insert into BranchesSalesTickets(GUID, SupplierGuid, FromBranchID, ToBranchID, IsReceived, Taxable," +
               " PricingTypeID, SalesRepIDW," +
               "MethodOfPaymentID," +
               "InvoiceCode," +
               "InvoiceDate," +
               "ztime," +
               "Discount," +
               "PaidByCustomer, " +
               "MachineName," +
               "CustomerType," +
               "SalesReturn," +
               "Collected," +
               "SalesRepID," +
               "xPaid," +
               "DiscountOnItems," +
               "PinNumber," +
               "CustomerID," +
               "xMemo," +
               "StoreId," +
               "zEndTime," +
               "SubTotal," +
               "Total," +
               "VatValue," +
               "ReceiveSecretKey)" +
               "values(" +
               $"'{_TicketGUID}', '{supplierGuid}', {Settings.BranchCurrent.ID}, {attachedBranchID}, 0, {(Taxable.IsChecked == true ? 1 : 0)}, {PricingID},  {SalesRep},  {PaymentMethod._ID}, '{SqlText(InvoID._Text)}'," +
               $" {IdeaAdo.FormatFullDate(DateTime.Parse(InvoDate._Text))},'<LocalTime>', {SqlNumber(ExtraDiscount._Text)}, 0, '{Settings.MachineName}', 2, {(isReturn ? "2" : "1")}, 0, {Users.CurrentUser.Id}, 0, {charge}, null, {CustomerID}, '', {StoreID}, '<LocalTime>', {SqlNumber(SubTotal._Text)}, {SqlNumber(Total._Text)}, {SqlNumber(Tax._Text)}, '{secretKey}')");
                    // Branch item lines mirror the PosItems lines and are chained to the branch
                    // ticket through <LastInsertedID>.
                    for (int i = 0; i < SalesGrid._Rows; i++)
                    {
                        if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "ItemID")))
                        {
                            bulk.Then("Insert Into BranchesSalesItems (CardID, TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, BatchNumber) Values " +
                            string.Format("({0}, <LastInsertedID>, {1}, {2}, {3}, {4}, '{5}', {6}, 0, {7}, {8}, {9}, 0, '', {10}, {11}, '{12}')",
                            CustomerID,
                            SqlNumber(SalesGrid._GetCellValue(i, "Bonus")),
                            SqlNumber(SalesGrid._GetCellValue(i, "ItemID")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Packs")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Units")),
                            SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "",
                            SqlNumber(SalesGrid._GetCellValue(i, "SalesPrice")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Cost")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Discount")),
                            SqlNumber(SalesGrid._GetCellValue(i, "ExtraDiscountPerc")),
                            SqlNumber(SalesGrid._GetCellValue(i, "VatPercent")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Parts")),
                            SqlText(SalesGrid._GetCellValue(i, "BatchNumber"))
                        ));
                        }
                    }
                }

                int ticketID = 0;
                string lastError = "";
                new IdeaMessage().PleasewaitShow((PleaseWaitWindow q) =>
                {
                    bulk.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        Dispatcher.BeginInvoke(((Action)(() =>
                        {
                            // An aborted batch resets the window and reports that the operation
                            // already ran; the Execute call below passes a lookup of PosTickets by
                            // this ticket's GUID.
                            if (e1.Result.Abort)
                            {

                                ResetHeader();

                                new IdeaMessage().MessageBox(TranslateExtension.Translate("bulkOperationExecutedBefore"));
                                return;
                            }
                            if (e1.Result.IsSuccessful)
                            {
                                // The last Get in the result is the work query added after Commit;
                                // its rows update the local work cache and are announced to the
                                // branch login as JSON prefixed with "works".
                                if (itemsIdForWork.Length > 0 && e1.Result.Gets[e1.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                {
                                    CacheHandler.UpdateWorkLoader(e1.Result.Gets[e1.Result.Gets.Count - 1].Table);
                                    string temp = JsonConvert.SerializeObject(e1.Result.Gets[e1.Result.Gets.Count - 1].Table) ?? "";
                                    IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + temp, Settings.BranchCurrent.LoginName);
                                }

                                ResetHeader();

                                // The new ticket ID is the insert ID of the first Exec, the
                                // PosTickets insert, and is what the print prompt uses.
                                ticketID = Extensions.ToInt(e1.Result.Execs[0].LastInsertedID);

                            }
                            else
                            {
                                lastError = e1.Result.LastErrorMessage;
                            }
                        })));
                    };
                    // Commit comes before the work query so the Get reads stock rows after the
                    // movements queued above.
                    bulk.Commit();
                    if (itemsIdForWork.Length > 0)
                    {
                        bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date") + " ExpiryDate, StoreID, BatchNumbers from Work With (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                    }
                    bulk.Execute($"Select ID From PosTickets Where GUID='{_TicketGUID}'", "", false, false, false, null, "", (SalesGrid._Rows < 20 ? 20 : SalesGrid._Rows));
                },
                (PleaseWaitWindow w) =>
                {
                    // The completion callback shows the stored error, or asks whether to print the
                    // invoice when there was none.
                    if (lastError.Length > 0)
                    {
                        new IdeaMessage().MessageBox(lastError + "\n" + TranslateExtension.Translate("errorSavingSales"));
                        return;
                    }
                    if (msg.Confirm(TranslateExtension.Translate("printSalesInvoiceConfirm")))
                    {
                        Printing.SalesInvoice(Settings.WholeSalesInvoiceTemplate, ticketID);
                    }
                });
            }
        }

        /// <summary>
        /// Saves edits to a loaded ticket in one batch: header update, a full rebuild of the branch
        /// transfer lines, then per grid row an insert for Added rows or an update with stock
        /// reversal for Modified rows. Unchanged rows produce no SQL.
        /// </summary>
        private void UpdateTicket()
        {
            double charge = 0.00;

            int employeeID = Functions.GetEmployeeID();
            if (employeeID == -1) return;

            IdeaBulkSql _Bulk = new IdeaBulkSql(true, true, true, "PosGomla - Update");
            if (_Bulk.OpenConnection(false))
            {
                // The header update sets IsDispatched to 1 and records the current user as
                // SalesRepID.
                _Bulk.Exec($"UPDATE PosTickets SET " +
                    $"Taxable={(Taxable.IsChecked == true ? 1 : 0)}, " +
                    $"PricingTypeID={PricingID}, " +
                    $"SalesRepIDW={SalesRep}, " +
                    $"MethodOfPaymentID={PaymentMethod._ID}, " +
                    $"InvoiceCode='{SqlText(InvoID._Text)}', " +
                    $"InvoiceDate={IdeaAdo.FormatSimpleDate(DateTime.Parse(InvoDate._Text))}, " +
                    $"Discount={SqlNumber(ExtraDiscount._Text)}, " +
                    $"SalesRepID={Users.CurrentUser.Id}, " +
                    $"StoreId={StoreID}, " +
                    $"SubTotal={SqlNumber(SubTotal._Text)}, " +
                    $"Total={SqlNumber(Total._Text)}, " +
                    $"VatValue={SqlNumber(Tax._Text)}, " +
                    $"IsDispatched=1, " +
                    $"PinNumber={(employeeID == -1 ? "null" : employeeID.ToString())} " +
                    $"Where ID={loadedTicketID}");
                // For transfers the branch ticket's lines are deleted and all current grid lines
                // reinserted, and a new receive secret key replaces the old one; <LastGet>[0] is
                // the branch ticket ID found by GUID.
                if (isTransfer)
                {
                    receiveSecretKey = Engines.GetRandomString(5).ToUpper();
                    _Bulk.Get("Select ID From BranchesSalesTickets WITH (NOLOCK) Where GUID='" + loadedTicketGuid + "'");
                    _Bulk.Then("Delete From BranchesSalesItems Where TicketID=<LastGet>[0]");
                    _Bulk.Then("Update BranchesSalesTickets Set " +
               $"Taxable={(Taxable.IsChecked == true ? 1 : 0)}, " +
               $"PricingTypeID={PricingID}, " +
               $"SalesRepIDW={SalesRep}, " +
               $"MethodOfPaymentID={PaymentMethod._ID}, " +
               $"InvoiceCode='{SqlText(InvoID._Text)}', " +
               $"InvoiceDate={IdeaAdo.FormatFullDate(DateTime.Parse(InvoDate._Text))}, " +
               $"ztime='<LocalTime>', " +
               $"Discount={SqlNumber(ExtraDiscount._Text)}, " +
               $"PaidByCustomer={0}, " +
               $"MachineName='{Settings.MachineName}', " +
               $"SalesRepID={Users.CurrentUser.Id}, " +
               $"xPaid={0}, " +
               $"DiscountOnItems={charge}, " +
               $"PinNumber={employeeID}, " +
               $"CustomerID={CustomerID}, " +
               $"StoreId={StoreID}, " +
               $"zEndTime='<LocalTime>', " +
               $"SubTotal={SqlNumber(SubTotal._Text)}, " +
               $"Total={SqlNumber(Total._Text)}, " +
               $"VatValue={SqlNumber(Tax._Text)}, " +
               $"ReceiveSecretKey='{receiveSecretKey}' " +
               $"Where ID=<LastGet>[0]");
                    for (int i = 0; i < SalesGrid._dataSource.Rows.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "ItemID")))
                        {
                            _Bulk.Then("Insert Into BranchesSalesItems (CardID, TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, BatchNumber) Values " +
                            string.Format("({0}, <LastGet>[0], {1}, {2}, {3}, {4}, '{5}', {6}, 0, {7}, {8}, {9}, 0, '', {10}, {11}, '{12}')",
                            CustomerID,
                            SqlNumber(SalesGrid._GetCellValue(i, "Bonus")),
                            SqlNumber(SalesGrid._GetCellValue(i, "ItemID")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Packs")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Units")),
                            SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "",
                            SqlNumber(SalesGrid._GetCellValue(i, "SalesPrice")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Cost")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Discount")),
                            SqlNumber(SalesGrid._GetCellValue(i, "ExtraDiscountPerc")),
                            SqlNumber(SalesGrid._GetCellValue(i, "VatPercent")),
                            SqlNumber(SalesGrid._GetCellValue(i, "Parts")),
                            SqlText(SalesGrid._GetCellValue(i, "BatchNumber"))
                        ));


                        }
                    }
                }
                string itemsIdForWork = "";
                for (int i = 0; i < SalesGrid._dataSource.Rows.Count; i++)
                {
                    string ItemID = SalesGrid._GetCellValue(i, "ItemID");
                    if (!string.IsNullOrEmpty(ItemID))
                    {
                        // Row state decides the SQL: SalesGrid_OnUserPressEnter marks newly
                        // scanned rows Added, and edited loaded rows are Modified.
                        switch (SalesGrid._dataSource.Rows[i].RowState)
                        {
                            case DataRowState.Added:
                                // New lines go to the loaded ticket directly by loadedTicketID,
                                // with Cost written as 0 and no Parts column.
                                _Bulk.Exec("Insert Into PosItems (CardID, TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, BatchNumber) Values (" +
                                    CustomerID + "," + loadedTicketID +
                                    " , " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "Bonus")) + ", " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "ItemID")) + ", " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "Packs")) + ", " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "Units")) + ", '" +
                                    (SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") +
                                    "', " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "SalesPrice")) +
                                    ", 0, " +
                                    0 + ", " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "Discount")) + ", " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "ExtraDiscountPerc")) +
                                    ", 0, '', " +
                                    SqlNumber(SalesGrid._GetCellValue(i, "VatPercent")) +
                                    ", '" +
                                    SqlText(SalesGrid._GetCellValue(i, "BatchNumber")) +
                                    "')");


                                _Bulk.Exec("Update itemsWork set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " +
                                    $"{(Settings.ReorderEnableViaSales ? ", ReOrderVisible=1, ReorderDifficult=0" : "")}, DateModified='<LocalTime>' Where ItemID = {SqlNumber(SalesGrid._GetCellValue(i, "ItemID"))}");

                                if (Extensions.ToBool(SalesGrid._GetCellValue(i, "Expirable")))
                                {
                                    // New lines on an edited ticket always move stock out, booked
                                    // as a wholesale sale.
                                    Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, StoreID, int.Parse(SalesGrid._GetCellValue(i, "ItemID")), Math.Abs(Extensions.ToInt(SalesGrid._GetCellValue(i, "Packs"))) + Extensions.ToInt(SalesGrid._GetCellValue(i, "Bonus")), int.Parse(SalesGrid._GetCellValue(i, "Units")), double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")), Extensions.ToDouble(SalesGrid._GetCellValue(i, "Cost")), ItemOperations.wholeSales, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")), true, CustomerID, employeeID);
                                }
                                else
                                {
                                    Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, StoreID, int.Parse(SalesGrid._GetCellValue(i, "ItemID")), Math.Abs(Extensions.ToInt(SalesGrid._GetCellValue(i, "Packs"))) + Extensions.ToInt(SalesGrid._GetCellValue(i, "Bonus")), int.Parse(SalesGrid._GetCellValue(i, "Units")), double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")), double.Parse(SalesGrid._GetCellValue(i, "Cost")), ItemOperations.wholeSales, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), true, CustomerID, employeeID);
                                }
                                itemsIdForWork += ItemID + ",";
                                break;
                            case DataRowState.Modified:
                                // Modified rows rewrite their PosItems row found through LoadedID,
                                // and their stock is corrected by reversing the loaded quantities
                                // and applying the new ones.
                                string loadedItemID = SalesGrid._GetCellValue(i, "LoadedItemID");
                                if (!string.IsNullOrEmpty(ItemID))
                                {
                                    string bonus = SalesGrid._GetCellValue(i, "bonus");
                                    string expiryDate = SalesGrid._GetCellValue(i, "ExpiryDate");
                                    string extraDiscount = SalesGrid._GetCellValue(i, "ExtraDiscountPerc");
                                    string cost = SalesGrid._GetCellValue(i, "Cost");
                                    string packs = SalesGrid._GetCellValue(i, "packs");
                                    string units = SalesGrid._GetCellValue(i, "Units");

                                    string price = SalesGrid._GetCellValue(i, "SalesPrice");

                                    string ID = SalesGrid._GetCellValue(i, "LoadedID");
                                    string discount = SalesGrid._GetCellValue(i, "Discount");
                                    string vatPercent = SalesGrid._GetCellValue(i, "VatPercent");
                                    string updateString = "UPDATE PosItems set VatPercent = " + SqlNumber(vatPercent) + ", ExtraDiscount=" + SqlNumber(extraDiscount) + ", Discount=" + SqlNumber(discount) + ", ItemID=" + SqlNumber(ItemID) + ", SalesPrice=" + SqlNumber(price) + ", Packs=" + SqlNumber(packs) + ", Units=" + SqlNumber(units) + ", bonus=" + SqlNumber(bonus) + " , Cost=" + SqlNumber(cost) + " ,ExpDate='" + (SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") + "', BatchNumber='" + SqlText(SalesGrid._GetCellValue(i, "BatchNumber")) + "' Where id =" + SqlNumber(ID);
                                    // The original values come from LoadedData by the same row
                                    // index, so rows must not be reordered between load and
                                    // update.
                                    DataRow loadedRow = LoadedData.Rows[i];
                                    // When the item was swapped, the old item's loaded packs plus
                                    // bonus and units go back into stock as a removed item and the
                                    // new item's quantities go out as a sale; both item IDs are
                                    // queued for the cache refresh.
                                    if (ItemID != loadedItemID)
                                    {
                                        if (Extensions.ToBool(SalesGrid._GetCellValue(i, "Expirable")))
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, StoreID, int.Parse(loadedItemID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()), double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["cost"].ToString()), ItemOperations.wholeSalesRemoveItem, Extensions.ToInt(loadedRow["parts"]), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), true, CustomerID, employeeID);
                                        }
                                        else
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, StoreID, int.Parse(loadedItemID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()), double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["cost"].ToString()), ItemOperations.wholeSalesRemoveItem, Extensions.ToInt(loadedRow["parts"]), true, CustomerID, employeeID);
                                        }
                                        if (Extensions.ToBool(SalesGrid._GetCellValue(i, "Expirable")))
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, StoreID, int.Parse(ItemID), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(price), double.Parse(cost), ItemOperations.wholeSales, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), DateTime.Parse(expiryDate), true, CustomerID, employeeID);
                                        }
                                        else
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, StoreID, int.Parse(ItemID), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(price), double.Parse(cost), ItemOperations.wholeSales, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), true, CustomerID, employeeID);
                                        }
                                        itemsIdForWork += loadedItemID + ",";
                                        itemsIdForWork += ItemID + ",";
                                    }
                                    else
                                    {
                                        // For the same item the old quantities go back in and the
                                        // new ones go out, both booked as removing the old line;
                                        // loaded 5 packs edited to 7 gives in 5 and out 7, a net 2
                                        // packs out.
                                        if (Extensions.ToBool(SalesGrid._GetCellValue(i, "Expirable")))
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, StoreID, int.Parse(ItemID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()), double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["cost"].ToString()), ItemOperations.wholeSalesRemoveOldItem, Extensions.ToInt(loadedRow["parts"]), DateTime.Parse(loadedRow["ExpiryDate"].ToString()), true, CustomerID, employeeID);
                                        }
                                        else
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, StoreID, int.Parse(ItemID), int.Parse(loadedRow["packs"].ToString()) + int.Parse(loadedRow["bonus"].ToString()), int.Parse(loadedRow["Units"].ToString()), double.Parse(loadedRow["SalesPrice"].ToString()), double.Parse(loadedRow["cost"].ToString()), ItemOperations.wholeSalesRemoveOldItem, Extensions.ToInt(loadedRow["parts"]), true, CustomerID, employeeID);
                                        }
                                        if (Extensions.ToBool(SalesGrid._GetCellValue(i, "Expirable")))
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, StoreID, int.Parse(ItemID), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(price), double.Parse(cost), ItemOperations.wholeSalesRemoveOldItem, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), DateTime.Parse(expiryDate), true, CustomerID, employeeID);
                                        }
                                        else
                                        {
                                            Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, StoreID, int.Parse(ItemID), int.Parse(packs) + int.Parse(bonus), int.Parse(units), double.Parse(price), double.Parse(cost), ItemOperations.wholeSalesRemoveOldItem, Extensions.ToInt(SalesGrid._GetCellValue(i, "parts")), true, CustomerID, employeeID);
                                        }
                                        itemsIdForWork += ItemID + ",";
                                    }
                                    _Bulk.Exec(updateString);

                                }
                                break;
                        }
                    }

                }

                // The ticket ID is captured before the batch runs so the print prompt targets the
                // edited ticket.
                int ticketID = loadedTicketID;
                string lastErrorMsg = "";

                new IdeaMessage().PleasewaitShow((PleaseWaitWindow q) =>
                {
                    _Bulk.Results += delegate (object s2, ResultsEventArgs e2)
                    {
                        Dispatcher.BeginInvoke(((Action)(() =>
                        {
                            // Abort here is reported as the ticket having been received by the
                            // recipient, matching the IsReceived query that Execute is given for
                            // transfers.
                            if (e2.Result.Abort)
                            {

                                ResetHeader();

                                new IdeaMessage().MessageBox(TranslateExtension.Translate("wholeSalesReceivedByRecipient"));
                                return;
                            }

                            if (e2.Result.IsSuccessful)
                            {
                                // As in SaveTicket, the last Get holds the refreshed work rows for
                                // the touched items and updates the cache and the branch
                                // announcement.
                                if (itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                {

                                    CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                    string temp = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table) ?? "";
                                    IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + temp, Settings.BranchCurrent.LoginName);
                                }

                                // The print prompt is shown inside the result callback, before the
                                // window is reset.
                                if (msg.Confirm(TranslateExtension.Translate("printSalesInvoiceConfirm")))
                                {
                                    Printing.SalesInvoice(Settings.WholeSalesInvoiceTemplate, ticketID);
                                }

                                ResetHeader();

                            }
                            else
                            {
                                lastErrorMsg = e2.Result.LastErrorMessage;
                            }
                        })));
                    };
                    _Bulk.Commit();
                    if (itemsIdForWork.Length > 0)
                    {
                        _Bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date") + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                    }
                    if (isTransfer)
                    {

                        // Transfer updates pass a query that finds the branch ticket only if it is
                        // already received.
                        _Bulk.Execute($"Select ID From BranchesSalesTickets Where GUID='{loadedTicketGuid}' AND IsReceived=1", "", false, false, false,
                            null, "", (SalesGrid._Rows < 20 ? 20 : SalesGrid._Rows));
                    }
                    else
                    {
                        _Bulk.Execute((SalesGrid._Rows < 20 ? 20 : SalesGrid._Rows));
                    }
                },
                (PleaseWaitWindow w) =>
                {
                    if (lastErrorMsg.Length > 0)
                    {
                        new IdeaMessage().MessageBox(lastErrorMsg + "\n" + TranslateExtension.Translate("errorSavingSales"));
                        return;
                    }
                });
            }

        }

        /// <summary>
        /// Exit acts by state: it closes from None, resets from New or Loaded, and in the editing
        /// states asks whether to save, choosing UpdateTicket when a ticket was loaded and
        /// SaveTicket otherwise.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            switch (WindowState)
            {
                case State.None:
                    Close();
                    break;
                case State.New:
                    ResetHeader();
                    Sales.Focus();
                    break;
                case State.Loaded:
                    ResetHeader();
                    Sales.Focus();
                    break;
                case State.StartGrid:
                case State.HeadVaild:
                case State.Saved:
                case State.Edit:
                case State.EditLoadedTicket:
                case State.LoadedTicketModified:
                    if (loadedTicketGuid.Length > 0)
                    {
                        if (new IdeaMessage().Confirm("أتمام عمليه الحفظ ؟", true))
                        {
                            UpdateTicket();
                        }
                        else
                        {
                            // Declining to save asks a second question, and only a confirmation
                            // there discards the ticket by resetting.
                            if (new IdeaMessage().Confirm("هل تريد الخروج بدون حفظ ؟"))
                                ResetHeader();

                        }
                    }
                    else if (loadedTicketGuid.Length == 0)
                    {
                        if (new IdeaMessage().Confirm("أتمام عمليه الحفظ ؟", true))
                        {
                            SaveTicket();
                        }
                        else
                        {
                            if (new IdeaMessage().Confirm("هل تريد الخروج بدون حفظ ؟"))
                                ResetHeader();

                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the window to the idle state: clears ticket identity, header, totals,
        /// customer-derived rates and the return flag, empties the grid and shows the mode buttons
        /// again.
        /// </summary>
        public void ResetHeader()
        {
            loadedTicketID = 0;
            loadedTicketGuid = "";
            // A new GUID ensures the next ticket saved does not reuse this one's GUID, which
            // SaveTicket writes and looks up.
            _TicketGUID = Engines.GetGuid();
            ClientName.IsEnabled = false;
            ClientInfo.IsEnabled = false;
            Return.Visibility = Search.Visibility = Sales.Visibility = Visibility.Visible;
            EditButton.Visibility = Print.Visibility = ChangeCustomer.Visibility = Visibility.Collapsed;



            WindowState = State.None;
            SalesGrid._Reset();
            Customer._ID = 0;
            Customer._Text = "";
            Customer.Visibility = Visibility.Visible;
            AttachedBranch._Text = "";
            AttachedBranch.Visibility = Visibility.Collapsed;
            isReturn = false;

            ExtraDiscount._Text = Tax._Text = SubTotal._Text = Total._Text = "0.00";
            Address.Text = "";
            InvoID._Text = "";
            InvoDate._Text = "";
            SalesDelegate._Text = "";
            SalesType.Text = "";
            Store._Text = "";
            SalesType.Text = "";
            PaymentMethod._Text = "";

            SalesRep = 0;
            PaymentMethodID = 0;
            PricingID = 0;

            CreditAddOnFees = 0;
            LineDiscount = 0;
            Extra_Charge = 0;
            Extra_Discount = 0;

            ReceiveSecretKey._Text = "";
            ReceiveStatus._Text = "";

            // Focus is posted at Loaded priority so it happens after the visibility changes above
            // take effect.
            Sales.Dispatcher.BeginInvoke((Action)(() => Sales.Focus()), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Editing needs admin rights or the edit-wholesale permission, and a ticket already
        /// received by the other branch cannot be edited.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanEditWholeSales)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeeded"));
                return;
            }

            if (isReceived)
            {
                msg.MessageBox(TranslateExtension.Translate("wholeSalesReceivedByRecipient"));
                return;
            }
            EditButton.Visibility = Print.Visibility = ChangeCustomer.Visibility = Visibility.Collapsed;
            // A new empty row is appended for entry and the cursor is put on the last row, the new
            // one.
            WindowState = State.EditLoadedTicket; SalesGrid.AddDataWithNewRow();
            SalesGrid.IsReadOnly = false;
            SalesGrid.Focus();
            SalesGrid._MoveTextBox(SalesGrid._Rows - 1, 0);
        }

        /// <summary>
        /// Moves a loaded ticket to another customer tied to a branch; received tickets and users
        /// without permission are refused.
        /// </summary>
        private void ChangeCustomer_Click(object sender, RoutedEventArgs e)
        {
            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanEditWholeSales)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeeded"));
                return;
            }


            if (isReceived)
            {
                msg.MessageBox(TranslateExtension.Translate("wholeSalesReceivedByRecipient"));
                return;
            }

            // Candidates are customers with an attached branch other than the ticket's current
            // branch and this branch itself; with none, nothing happens.
            DataRow[] matches = ItemsLoader.customersWholeSales.Select($"AttachedBranchID Is Not Null And AttachedBranchID<>{attachedBranchID} And AttachedBranchID<>{Settings.BranchCurrent.ID}");
            if (matches.Any())
            {
                List<string> items = new List<string>();

                foreach (DataRow dr in matches)
                {
                    items.Add(dr["Name"].ToString());
                }
                if (msg.Selector(items, "selectCustomer", out int matchIndex))
                {
                    int selectedCustomerID = Extensions.ToInt(matches[matchIndex]["ID"]);

                    IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
                    if (bulk.OpenConnection(false))
                    {
                        // Only CustomerID changes on PosTickets; for transfers the branch ticket
                        // also gets the new destination branch, customer and a fresh secret key.
                        bulk.Exec($"Update PosTickets Set CustomerID={selectedCustomerID} Where ID={loadedTicketID}");
                        if (isTransfer)
                        {
                            receiveSecretKey = Engines.GetRandomString(5).ToUpper();
                            int newAttachedBranchID = Extensions.ToInt(matches[matchIndex]["AttachedBranchID"]);
                            bulk.Exec($"Update BranchesSalesTickets Set ReceiveSecretKey='{receiveSecretKey}', ToBranchID={newAttachedBranchID}, CustomerID={selectedCustomerID} Where GUID='{loadedTicketGuid}'");
                        }

                        msg.PleasewaitShow((PleaseWaitWindow v) =>
                        {
                            bulk.Results += delegate (object s1, ResultsEventArgs e1)
                            {
                            };
                            bulk.Execute();
                        },
                        (PleaseWaitWindow v) =>
                        {
                        });
                    }
                    // The ticket is reloaded so the window shows the new customer and transfer
                    // details.
                    LoadTicket(loadedTicketID);
                }
            }
        }
    }
}
