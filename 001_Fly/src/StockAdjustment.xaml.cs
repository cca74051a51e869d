/*
 * Runs a stock adjustment window where each grid row holds an item, an operation id (1 to 4, kept
 * in the OP cell), quantities and an expiry date, and saves all rows to the database in one bulk
 * batch. Entering a code looks the item up in ItemsLoader, asks for the operation through
 * SelectType and copies the store's current pack and unit counts into the row. Later Enter presses
 * on quantity and date cells are checked against those copied counts. ExitButton_Click turns each
 * named row into stock work, a StockAdjustment log insert and optional label inserts, then commits
 * and refreshes the cached Work rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using Newtonsoft.Json;

namespace Fly
{
    public partial class StockAdjustment : IdeaMdiChild
    {
        /// <summary>
        /// Shared dialog helper, used only for the expired-date confirmation; the other messages
        /// each create their own IdeaMessage.
        /// </summary>
        private IdeaMessage msg = new IdeaMessage();

        public StockAdjustment()
        {
            this.InitializeComponent();
            // Columns and grid handlers are set up on Loaded, after InitializeComponent has
            // created ItemsGrid.
            this.Loaded += InventoryAdjustment_Loaded;
        }

        private void InventoryAdjustment_Loaded(object sender, RoutedEventArgs e)
        {
            // Column order fixes the ColumnID values the handlers test: 0 Code, 3 packs, 4 Units,
            // 7 ExpiryDate. The zero-width columns (Parts, Expirable, OP, WorkPacks, Workunits)
            // carry per-row data that the handlers read and write.
            ItemsGrid.ColumnHeaderHeight = 50;
            ItemsGrid._AddColumn("Code", "ItemID", 80, ColumnDataTypesEnum.String, ColumnType.Code, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("Name", "Name", 200, ColumnDataTypesEnum.String, ColumnType.Text, TextAlignment.Left, null, null, false, true);
            ItemsGrid._AddColumn("SalesPrice", "SalesPrice", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.DateTime1, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn("packs", "packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.Packs, TextAlignment.Center, Extensions.ToBrush(IdeaSettings.ThemeCurrent.ApplicationBackground), null, true, true, false, false, 0);
            ItemsGrid._AddColumn("Units", "Units", 40, ColumnDataTypesEnum.intNumber, ColumnType.Yearly, TextAlignment.Center, Extensions.ToBrush(IdeaSettings.ThemeCurrent.ApplicationBackground), null, true, true, false, false, 0);
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.Yearly, TextAlignment.Center, null, null, true, false);
            ItemsGrid._AddColumn("Expirable", "Expirable", 0, ColumnDataTypesEnum.intNumber, ColumnType.Yearly, TextAlignment.Center, null, null, true, false);
            ItemsGrid._AddColumn("ExpiryDate", "ExpiryDate", 90, ColumnDataTypesEnum.simpleDate, ColumnType.DateTime, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("Memo", "Memo", 170, ColumnDataTypesEnum.String, ColumnType.Text, TextAlignment.Left, null, null, false, false);
            ItemsGrid._AddColumn("OP", "OP", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Left, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.Yearly, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Workunits", "Workunits", 0, ColumnDataTypesEnum.intNumber, ColumnType.Yearly, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("CostPrice", "CostPrice", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, false, false, false, false, 0);

            // Both handlers depend on the hidden OP, Parts and Expirable cells, which are filled
            // when a code is entered on the row.
            ItemsGrid.OntextBoxMoving += ItemsGrid_OntextBoxMoveing;
            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            NewButton.Focus();
        }

        /// <summary>
        /// Sets Next for chosen columns from the row's operation. With OP "3" it is set for packs
        /// (3), Units (4) and ExpiryDate (7), because a zero-out row needs no quantity or date.
        /// Otherwise it is set for Units when the item has one part per pack, and for ExpiryDate
        /// when the item is not expirable.
        /// </summary>
        private void ItemsGrid_OntextBoxMoveing(int rowID, int ColumnID, ref bool Next)
        {
            if (ItemsGrid._GetCellValue(rowID, "OP") == "3")
            {
                if (ColumnID == 3 || ColumnID == 4 || ColumnID == 7)
                {
                    Next = true;
                }
            }
            else
            {
                // Parts "1" means a pack has no smaller units, so a units value has no meaning for
                // the row.
                if (ColumnID == 4 && ItemsGrid._GetCellValue(rowID, "Parts") == "1")
                {
                    Next = true;
                }
                if (ColumnID == 7)
                {
                    if (ItemsGrid._GetCellValue(rowID, "Expirable") == "0" | ItemsGrid._GetCellValue(rowID, "OP") == "3")
                    {
                        Next = true;
                    }
                }
            }
        }

        /// <summary>
        /// Validates or completes the cell the user confirmed; setting cancel to true keeps the
        /// entry from being accepted. The checks run in order: pack quantity, unit quantity, expiry
        /// date, item code. Only the matching branch acts, because each one tests the column's
        /// type.
        /// </summary>
        private void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            IdeaTextColumn column = ItemsGrid.Columns[ColumnID] as IdeaTextColumn;

            // Compares requested and available stock in packs, counting units as fractions of a
            // pack. Example: Parts 12, WorkPacks 5, Workunits 6 gives 5 + 6/12 = 5.5 available.
            // Typing 5 packs with Units 8 gives 5 + 8/12 ≈ 5.67, which is rejected. Rows with OP
            // "2" skip the check because they add stock.
            if (column.columnType == ColumnType.Packs &&
                ItemsGrid._GetCellValue(rowID, "OP") != "2" &&
                Extensions.ToDouble(text) + Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Units")) / Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Parts")) >
                    Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "WorkPacks")) + Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Workunits")) / Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Parts")))
            {
                new IdeaMessage().MessageBox("الكميه المدخله اكبر من الكميه الموجوده بالمخزن", 10);
                cancel = true;
                return;
            }

            // Same comparison for the Units column: the typed value is divided by Parts and added
            // to the row's packs.
            if (column.columnType == ColumnType.Yearly &&
                ItemsGrid._GetCellValue(rowID, "OP") != "2" &&
                Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Packs")) + Extensions.ToDouble(text) / Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Parts")) >
                    Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "WorkPacks")) + Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Workunits")) / Extensions.ToDouble(ItemsGrid._GetCellValue(rowID, "Parts")))
            {
                new IdeaMessage().MessageBox("الكميه المدخله اكبر من الكميه الموجوده بالمخزن", 10);
                cancel = true;
                return;
            }

            // ExpiryDate is the only column of this type; for expirable items it must parse as a
            // date.
            if (column.columnType == ColumnType.DateTime)
            {
                string str = text;
                string expirable = ItemsGrid._GetCellValue(rowID, "Expirable");
                string operation = ItemsGrid._GetCellValue(rowID, "OP");

                if (expirable == "1")
                {
                    DateTime dateTime;
                    if (DateTime.TryParse(str, out dateTime))
                    {
                        // Operations 1 and 4 take existing stock out, so a past date is accepted
                        // silently. For the other operations a past date needs the user's
                        // confirmation.
                        if (operation != "1" && operation != "4" && dateTime < DateTime.Now)
                        {
                            if (!msg.Confirm("expiredProduct".Translate() + "\n" + "areYouSure".Translate(), false))
                            {
                                cancel = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        cancel = true;
                        new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                        return;
                    }
                }
            }

            // Code entry fills the whole row, so it first needs ItemsLoader to have finished
            // loading.
            if (column.columnType == ColumnType.Code)
            {
                if (ItemsLoader.IsLoaded)
                {
                    // An empty code opens the search dialog. A _SelectedID of 0 means nothing was
                    // picked, text stays empty and the entry is cancelled further down.
                    if (string.IsNullOrEmpty(text))
                    {
                        IdeaSearchControle p = new IdeaSearchControle();
                        p.ShowDialog();
                        if (p._SelectedID != 0)
                        {
                            text = p._SelectedID.ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        ItemClass item;
                        if (ItemsLoader.TryGetItem(text, false, out item, true, false, 0, false, false, true))
                        {
                            // The operation is asked before stock is read, so the OP value used
                            // just below belongs to this row. Declining the selector cancels the
                            // entry.
                            if (!SelectType(rowID))
                            {
                                cancel = true;
                            }
                            else
                            {
                                double packs = 0, units = 0;
                                // Sums the item's pack and unit counts over the cached Work rows
                                // for the default store. When no row matches, Compute returns
                                // DBNull, whose text does not parse, so the count stays 0.
                                double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + item.ID + " and StoreID =" + Settings.DefaultStore).ToString(), out packs);
                                double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + item.ID + " and StoreID =" + Settings.DefaultStore).ToString(), out units);

                                string operation = ItemsGrid._GetCellValue(rowID, "OP");
                                if (operation == "1" || operation == "4")
                                {
                                    // Removal operations need some stock. Example: 0 packs and 0
                                    // units gives 0, which stops here with the not-enough-stock
                                    // message.
                                    if (packs + units / item.Parts <= 0)
                                    {
                                        new IdeaMessage().MessageBox("notEnoughStock".Translate(), 10);
                                        cancel = true;
                                        return;
                                    }
                                    if (item.Expirable)
                                    {
                                        // For expirable items a second lookup is run with the
                                        // second argument true. Its item is what supplies the
                                        // ExpiryDate written into the row, and a failed lookup
                                        // cancels the entry.
                                        if (!ItemsLoader.TryGetItem(text, true, out item, true, false, 0, false, false, false))
                                        {
                                            cancel = true;
                                            return;
                                        }
                                        ItemsGrid._SetCellValue(rowID, "ExpiryDate", item.ExpiryDate.ToString(), false);
                                    }
                                }

                                // WorkPacks and Workunits hold the available stock that the
                                // quantity checks compare against. Expirable is stored as "1" or
                                // "0" from the bool, which is the form the other handlers test.
                                ItemsGrid._SetCellValue(rowID, "WorkPacks", packs.ToString(), false);
                                ItemsGrid._SetCellValue(rowID, "Workunits", units.ToString(), false);
                                ItemsGrid._SetCellValue(rowID, "ItemID", item.ID.ToString(), false);
                                ItemsGrid._SetCellValue(rowID, "Name", item.Name, false);
                                ItemsGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString(), false);
                                ItemsGrid._SetCellValue(rowID, "Expirable", Convert.ToInt16(item.Expirable).ToString(), false);
                                ItemsGrid._SetCellValue(rowID, "Parts", item.Parts.ToString(), false);
                                ItemsGrid._SetCellValue(rowID, "Memo", "found " + packs + ":" + units, false);
                                ItemsGrid._SetCellValue(rowID, "CostPrice", item.AverageCost.ToString(), false);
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
                    cancel = true;
                    new IdeaMessage().MessageBox("Please Wait Items Loading..", 10);
                }
            }
        }

        /// <summary>
        /// Lets the user choose the row's operation from four fixed entries with IDs 1 to 4.
        /// ExitButton_Click maps these IDs: 1 is stockAdjustMinus out, 2 is stockAdjustAdd in, 3
        /// zeroes the Work quantities, 4 is stockAdjustMinusLost out.
        /// </summary>
        private bool SelectType(int RowID)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID");
            dataTable.Columns.Add("Type");
            DataRow dataRow = dataTable.NewRow();
            dataRow[0] = 1;
            dataRow[1] = "خصم اصناف لتعديل المخزون";
            dataTable.Rows.Add(dataRow);
            DataRow dataRow1 = dataTable.NewRow();
            dataRow1[0] = 2;
            dataRow1[1] = "أضافه اصناف لتعديل المخزون ";
            dataTable.Rows.Add(dataRow1);
            DataRow dataRow2 = dataTable.NewRow();
            dataRow2[0] = 3;
            dataRow2[1] = "تصفير كميه هذا الصنف ";
            dataTable.Rows.Add(dataRow2);
            DataRow dataRow3 = dataTable.NewRow();
            dataRow3[0] = 4;
            dataRow3[1] = "خصم الاصناف تحت بند هادر ";
            dataTable.Rows.Add(dataRow3);

            int num;
            string str;
            // Returns false when the selector returns false, and then the OP cell is left
            // unchanged.
            if (new IdeaMessage().Selector(dataTable, "اختيار نوع الفاتوره", new List<string> { "ID", "Type" },
                new List<TextAlignment> { TextAlignment.Center, TextAlignment.Left }, 0, 1, out num, out str, "Type", false, 0))
            {
                // The chosen ID is written to OP as text, which is how every other check compares
                // it ("1" to "4").
                ItemsGrid._SetCellValue(RowID, "OP", num.ToString(), false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the grid for editing and hides NewButton; NewButton is shown again only when the
        /// user declines to save from ExitButton_Click.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            ItemsGrid.IsEnabled = true;
            ItemsGrid.IsReadOnly = false;
            ItemsGrid.Focus();
            NewButton.Visibility = Visibility.Collapsed;
            ItemsGrid._InitializeEdit(null, false, false, 200, true);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // A grid with one row or none is closed without saving.
            if (ItemsGrid._Rows <= 1)
            {
                base.Close();
            }
            else
            {
                // Saving happens only with a valid employee id; -1 leaves the window open and does
                // nothing.
                if (new IdeaMessage().Confirm("حفظ التعديلات على المخزون", true))
                {
                    int empID = Functions.GetEmployeeID();
                    if (empID != -1)
                    {
                        // Every statement below is queued on this one IdeaBulkSql and is not run
                        // until Commit and Execute are called inside the please-wait callback.
                        IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true, "", null);
                        if (_Bulk.OpenConnection(true))
                        {
                            bool labelsEnabled = false;
                            // The labels question is asked once and applies to every added (OP
                            // "2") row.
                            if (Settings.LabelsEnabled && new IdeaMessage().Confirm("أرسل الاصناف الى حقيبه اللواصق ؟", false))
                            {
                                labelsEnabled = true;
                            }
                            // Comma-separated ids of saved items, used later to reload their Work
                            // rows. Example: items 5 and 9 build "5,9,".
                            string itemsIdForWork = "";
                            for (int i = 0; i < ItemsGrid._Rows; i++)
                            {
                                // Rows with an empty Name never had an item code accepted, so they
                                // are skipped.
                                if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "Name")))
                                {
                                    string operation = ItemsGrid._GetCellValue(i, "OP");
                                    string expiryDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                    // The expiry value is put into SQL as text: the literal NULL
                                    // unless the row is an expirable addition with a parsed date.
                                    string str = "NULL";
                                    string expirable = ItemsGrid._GetCellValue(i, "Expirable");

                                    if (expirable == "1" && operation == "2")
                                    {
                                        DateTime dateTime;
                                        if (DateTime.TryParse(expiryDate, out dateTime))
                                        {
                                            str = IdeaAdo.FormatSimpleDate(dateTime);
                                        }
                                        else
                                        {
                                            // A bad date stops the whole save before Commit and
                                            // Execute are reached. The cursor is moved to that
                                            // row's first column so the user can correct it.
                                            ItemsGrid._MoveTextBox(i, 0);
                                            new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                                            return;
                                        }
                                    }
                                    string cPacks = ItemsGrid._GetCellValue(i, "packs");
                                    string cUnits = ItemsGrid._GetCellValue(i, "Units");
                                    string memo = ItemsGrid._GetCellValue(i, "Memo");
                                    string itemId = ItemsGrid._GetCellValue(i, "ItemID");
                                    string itemName = ItemsGrid._GetCellValue(i, "Name");
                                    string sPrice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                    double costPrice = 0;
                                    double.TryParse(ItemsGrid._GetCellValue(i, "CostPrice"), out costPrice);
                                    var packsValue = Extensions.ToInt(cPacks);
                                    var unitsValue = Extensions.ToInt(cUnits);
                                    var itemIdValue = Extensions.ToInt(itemId);
                                    // The sales price is formatted with the invariant culture so
                                    // that its decimal point stays valid inside the SQL text.
                                    string salesPriceValue = Extensions.ToDouble(sPrice).ToString(CultureInfo.InvariantCulture);

                                    switch (operation)
                                    {
                                        // Operations 1, 2 and 4 go through Functions.ItemWork with
                                        // a stock direction and an operation kind. Expirable items
                                        // use the overload that takes the row's ExpiryDate.
                                        case "1":
                                            if (expirable == "1")
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, int.Parse(itemId), packsValue, unitsValue, double.Parse(sPrice), costPrice, ItemOperations.stockAdjustMinus, Extensions.ToInt(ItemsGrid._GetCellValue(i, "Parts")), DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")), true, 0, empID, Users.CurrentUser.Id);
                                            }
                                            else
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, int.Parse(itemId), packsValue, unitsValue, double.Parse(sPrice), costPrice, ItemOperations.stockAdjustMinus, Extensions.ToInt(ItemsGrid._GetCellValue(i, "Parts")), true, 0, empID, Users.CurrentUser.Id);
                                            }
                                            break;
                                        case "2":
                                            if (expirable == "1")
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(itemId), packsValue, unitsValue, double.Parse(sPrice), costPrice, ItemOperations.stockAdjustAdd, Extensions.ToInt(ItemsGrid._GetCellValue(i, "Parts")), DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")), true, 0, empID, Users.CurrentUser.Id);
                                            }
                                            else
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(itemId), packsValue, unitsValue, double.Parse(sPrice), costPrice, ItemOperations.stockAdjustAdd, Extensions.ToInt(ItemsGrid._GetCellValue(i, "Parts")), true, 0, empID, Users.CurrentUser.Id);
                                            }
                                            if (labelsEnabled)
                                            {
                                                // Label rows use the item id plus 100000 as PCode,
                                                // so item 42 gets 100042; the item name has its
                                                // quotes doubled for the SQL literal.
                                                _Bulk.Then("INSERT INTO dbo.LabelsBag (ExpiryDate, Packs, PCode, SalesPrice, ItemName, PartPrice)VALUES (" + str + ", " + packsValue + ", " + (int.Parse(itemId) + 100000) + ", " + salesPriceValue + ", N'" + itemName.Replace("'", "''") + "', " + salesPriceValue + ")");
                                            }
                                            break;
                                        case "3":
                                            // Zero-out bypasses ItemWork and sets Packs and Units
                                            // of the item's Work rows in the default store to 0
                                            // directly, recording who made the change and the
                                            // prices used.
                                            _Bulk.Exec(string.Format("Update Work Set Packs=0, Units=0, LastCostPrice={0}, LastSalesPrice={1}, LastOperation={2}, LastOperationTime='<LocalTime>', LastCardID=Null, LastMachineName='{3}', LastUserID={4}, LastBranchID={5}, LastEmployeeID={6} Where item_id={7} and StoreID={8}"
                                                , costPrice, salesPriceValue, (int)ItemOperations.stockAdjustResetQuantity, (Settings.MachineName ?? "").Replace("'", "''"), Users.CurrentUser.Id, Settings.BranchCurrent.ID, empID, itemIdValue, Settings.DefaultStore), "", "");
                                            break;
                                        case "4":
                                            if (expirable == "1")
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, int.Parse(itemId), packsValue, unitsValue, double.Parse(sPrice), costPrice, ItemOperations.stockAdjustMinusLost, Extensions.ToInt(ItemsGrid._GetCellValue(i, "Parts")), DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")), true, 0, empID, Users.CurrentUser.Id);
                                            }
                                            else
                                            {
                                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, int.Parse(itemId), packsValue, unitsValue, double.Parse(sPrice), costPrice, ItemOperations.stockAdjustMinusLost, Extensions.ToInt(ItemsGrid._GetCellValue(i, "Parts")), true, 0, empID, Users.CurrentUser.Id);
                                            }
                                            break;
                                    }

                                    itemsIdForWork += itemIdValue + ",";
                                    // Every saved row, whatever its operation, is logged in
                                    // StockAdjustment with the operation number as Status.
                                    _Bulk.Exec("INSERT INTO StockAdjustment (DateAdded, ExpiryDate, itemID, Packs, Status, Units, UserLogin, SalesPrice, CostPrice)VALUES ('<LocalTime>', " + str + ", " + itemIdValue + ", " + packsValue + ", " + Extensions.ToInt(operation) + ", " + unitsValue + ", '" + (Users.CurrentUser.Name ?? "").Replace("'", "''") + "', " + salesPriceValue + ", " + costPrice.ToString(CultureInfo.InvariantCulture) + ")", "", "");
                                }
                            }

                            new IdeaMessage().PleasewaitShow(delegate (PleaseWaitWindow q)
                            {
                                // The handler is attached before Commit and Execute so it receives
                                // the batch results. It takes the last Get, the Work reload queued
                                // below, updates the local work cache and announces the rows as
                                // JSON prefixed with "works" to the branch.
                                _Bulk.Results += delegate (object s2, ResultsEventArgs e2)
                                {
                                    if (e2.Result.IsSuccessful && itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                    {
                                        CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                        string str = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + str, Settings.BranchCurrent.LoginName);
                                    }
                                };
                                _Bulk.Commit();
                                if (itemsIdForWork.Length > 0)
                                {
                                    // Drops the trailing comma, so "5,9," becomes "5,9", and reads
                                    // back the current Work rows for every saved item.
                                    _Bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")", "", null, "", false);
                                }
                                _Bulk.Execute();
                            }
                            , delegate (PleaseWaitWindow q)
                            {
                            }
                            , null, "", false, false, 100);

                            base.Close();
                        }
                        else
                        {
                            new IdeaMessage().MessageBox("Faild To Connect To Server", 10);
                        }
                    }
                }
                else
                {
                    // Declining to save offers to discard the edits. Accepting clears the grid,
                    // makes it read-only and shows NewButton again, and the window stays open.
                    if (new IdeaMessage().Confirm("هل تريد الغاء الحفظ والخروج ؟", false))
                    {
                        ItemsGrid._Reset();
                        ItemsGrid._InitializeEdit(null, false, false, 200, true);
                        ItemsGrid.IsReadOnly = true;
                        NewButton.Visibility = Visibility.Visible;
                    }
                }
            }
        }
    }
}
