/*
 * Builds a window that moves stock items from one store to another, or shows a saved transfer
 * read-only. The user picks the source store, then the destination, then enters lines in ItemsGrid
 * by barcode or search, or loads them from a purchase invoice or by expiry date. Enter-key
 * handling fills each line from ItemsLoader and, for restricted users, blocks quantities above the
 * source store's stock. Saving queues a header insert, one insert per line and, in one-step mode,
 * stock-out and stock-in work in a single IdeaBulkSql batch, then refreshes the cached work rows.
 * Find and Print query past transfers by id and fill the grid or a printed template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using Newtonsoft.Json;
using static Privemex.Framework.TranslateExtension;

namespace Fly
{
    /// <summary>
    /// Interaction logic for StoreTransfer.xaml
    /// </summary>
    public partial class StoreTransfer : IdeaMdiChild
    {
        /// <summary>
        /// Shared message helper for confirmations, errors and selectors; OptionsButton_Click uses
        /// its own local instance instead.
        /// </summary>
        private IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// Turns grid or label text into a SQL numeric literal. It tries the invariant culture
        /// first, then the current culture, allowing thousands separators, and writes the parsed
        /// value back invariantly with the round-trip format. For example, "1,234.50" parses to
        /// 1234.5 and returns "1234.5". Empty or unparsable text returns the bare keyword NULL, so
        /// the INSERT still gets a column value instead of a broken literal.
        /// </summary>
        private static string SqlNumber(string value)
        {
            double number;
            NumberStyles styles = NumberStyles.Float | NumberStyles.AllowThousands;
            if (double.TryParse(value, styles, CultureInfo.InvariantCulture, out number)
                || double.TryParse(value, styles, CultureInfo.CurrentCulture, out number))
            {
                // "R" keeps every digit of the double, and the invariant culture makes the decimal
                // point a period whatever the machine's regional settings are.
                return number.ToString("R", CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Columns and grid events are not set up here but when the window finishes loading, in
        /// StoreTransfer_Loaded.
        /// </summary>
        public StoreTransfer()
        {
            InitializeComponent();
            Loaded += StoreTransfer_Loaded;
        }

        /// <summary>
        /// Defines the grid layout and hooks the three grid events. The second argument of each
        /// column is the name that the cell lookups, calculated expressions and SQL aliases
        /// elsewhere in this class refer to, such as "ItemID", "Parts" and "AverageCost".
        /// </summary>
        private void StoreTransfer_Loaded(object sender, RoutedEventArgs e)
        {
            #region Grid

            ItemsGrid._AddColumn("Code", "Barcode", 100, ColumnDataTypesEnum.String, ColumnType.NoEdit, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("ItemName", "Name", 300, ColumnDataTypesEnum.String, ColumnType.TextBox, TextAlignment.Left, null, null, false, false, true);
            // Sales price is filled from the item on barcode entry and cannot be edited.
            ItemsGrid._AddColumn("SalesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.Disable, TextAlignment.Center, null, null, false, false, false, false, 0);
            ItemsGrid._AddColumn("ExpiryDate", "ExpiryDate", 80, ColumnDataTypesEnum.simpleDate, ColumnType.TextBoxPlus, TextAlignment.Center, null, null, false, false, false, false);
            ItemsGrid._AddColumn("Packs", "Packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.NumericTextBox, TextAlignment.Center, null, null, true, true, false, false, 0);
            // Units is column position 5; ItemsGrid_OntextBoxMoveing checks that position to skip
            // this cell for items that are not split into parts.
            ItemsGrid._AddColumn("Units", "Units", 50, ColumnDataTypesEnum.intNumber, ColumnType.ComboBox, TextAlignment.Center, null, null, true, true, false, false, 0);
            // Parts is the number of units in one pack. The calculations below divide Units by it
            // to turn units into a fraction of a pack.
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.TextBox, TextAlignment.Center, null, null, false, false, false, false, 1);
            ItemsGrid._AddColumn("", "ItemID", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.NoEdit, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("averageCost", "AverageCost", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.TextBox, TextAlignment.Center, null, null, false, false, false, false, 0);
            // Line cost in pack terms. For example, AverageCost 4, Packs 2, Units 5, Parts 10
            // gives 4 * (2 + 5/10) = 10.
            ItemsGrid._AddCalculatedColumn("costValue", "costValue", "AverageCost*(Packs+Units/Parts)", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.TextBox, TextAlignment.Center, null, null);
            ItemsGrid._AddCalculatedColumn("salesValue", "salesValue", "SalesPrice*(Packs+Units/Parts)", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.TextBox, TextAlignment.Center, null, null);
            // WorkPacks and Workunits are filled on barcode entry with the item's total packs and
            // units from ItemsLoader.work.
            ItemsGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.ComboBox, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Workunits", "Workunits", 0, ColumnDataTypesEnum.intNumber, ColumnType.ComboBox, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Line memo; ExitSaveButton_Click saves this cell as LineMemo.
            ItemsGrid._AddColumn("M", "M", 0, ColumnDataTypesEnum.String, ColumnType.TextBox, TextAlignment.Center, null, null, true, false, false, false);
            ItemsGrid._AddColumn("LoadedID", "LoadedID", 0, ColumnDataTypesEnum.intNumber, ColumnType.ComboBox, TextAlignment.Center, null, null, true, false, false, false, 0);
                // Shows the quantity as text, e.g. Packs 2 and Units 5 become "2 : 5".
                ItemsGrid._AddCalculatedColumn("qnt", "qnt", "Convert(Packs, 'System.String') + ' : ' + Units", 0, ColumnDataTypesEnum.String, ColumnType.TextBox, TextAlignment.Center, null, null);
                // Unlike salesValue, this total multiplies Packs only and leaves Units out.
                ItemsGrid._AddCalculatedColumn("tot", "tot", "(Packs*SalesPrice)", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.TextBox, TextAlignment.Center, null, null);
            ItemsGrid._AddColumn("dt", "dt", 0, ColumnDataTypesEnum.String, ColumnType.TextBox, TextAlignment.Center, null, null, false, false, false, false);

            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            ItemsGrid.OntextBoxMoving += ItemsGrid_OntextBoxMoveing;
            ItemsGrid.OnRowValueChanged += ItemsGrid_OnRowValueChanged;

            #endregion Grid
        }

        /// <summary>
        /// Recomputes the two footer totals after any row change by summing the calculated
        /// costValue and salesValue columns over every grid row. Rows whose expression yields null
        /// are skipped by Sum.
        /// </summary>
        private void ItemsGrid_OnRowValueChanged(int rowID)
        {
            CostValue._Text = ItemsGrid._dataSource.Compute("Sum(costValue)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
            SalesValue._Text = ItemsGrid._dataSource.Compute("Sum(salesValue)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
        }

        /// <summary>
        /// Runs before the edit box moves to another cell; setting cancel keeps it from entering
        /// that cell.
        /// </summary>
        private void ItemsGrid_OntextBoxMoveing(int rowID, int ColumnID, ref bool cancel)
        {
            // Position 5 is the Units column. When Parts is "1" a pack has no sub-units, so the
            // cursor skips Units.
            if (ColumnID == 5) // Goto units Cell, if Parts is 1 cancel to go to units
            {
                if (ItemsGrid._GetCellValue(rowID, "Parts") == "1") cancel = true;
            }
        }

        /// <summary>
        /// Handles Enter in an edit cell. For Packs and Units it checks stock; for Barcode it looks
        /// up the item and fills the row. Setting cancel to true rejects the typed value, and the
        /// early returns stop any further processing for this keystroke.
        /// </summary>
        private void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            IdeaTextColumn currentColumn = ItemsGrid.Columns[ColumnID] as IdeaTextColumn;

            if (currentColumn.columnIdentifier == "Packs" || currentColumn.columnIdentifier == "Units")
            {
                #region " Notify No Zero Qnt "

                // The stock check runs only for users who are not admins and lack
                // CanDispatchZeroStockItemsNonSales; everyone else may enter any quantity.
                if (Users.CurrentUser.IsAdmin == false)
                {
                    if(Users.CurrentUser.CanDispatchZeroStockItemsNonSales == false)
                    {
                        // Stock in the source store, in packs: units are divided by this row's
                        // Parts. For example, 2 packs and 5 units with Parts 10 give 2.5.
                        double workPacks = ItemsLoader.work.Compute("Sum(Packs)+(Sum(Units)/" + ItemsGrid._GetCellValue(rowID, "Parts") + ")", "item_id=" + ItemsGrid._GetCellValue(rowID, "ItemID") + " And StoreID=" + FromStore._ID).ToDouble();
                        // Quantity already requested for this item across all grid rows, so the
                        // same item split over several lines is counted together against one stock
                        // figure.
                        double requestedQnt = ItemsGrid._dataSource.Compute("Sum(Packs)+(Sum(Units)/" + ItemsGrid._GetCellValue(rowID, "Parts") + ")", "ItemID=" + ItemsGrid._GetCellValue(rowID, "ItemID")).ToDouble();
                        // The grid still holds the old cell value, so only the difference between
                        // the typed value and the old value is added. For example, with 1 pack
                        // already on the row and 3 typed, the total rises by 2.
                        if (currentColumn.columnIdentifier == "Packs")
                        {
                            requestedQnt += text.ToDouble() - ItemsGrid._GetCellValue(rowID, "Packs").ToDouble();
                        }
                        else if (currentColumn.columnIdentifier == "Units")
                        {
                            // For units, both the new and the old value are turned into packs by
                            // dividing by Parts before taking the difference.
                            requestedQnt += (text.ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble()) - (ItemsGrid._GetCellValue(rowID, "Units").ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble());
                        }
                        // Continuing the example, a request of 3 packs against stock of 2.5 is
                        // over the limit, so the message is shown and the entry is cancelled.
                        if (requestedQnt > workPacks)
                        {
                            msg.MessageBox(Translate("notEnoughStock"));
                            cancel = true;
                            return;
                        }
                    }
                }

                #endregion
            }
            else if (currentColumn.columnIdentifier == "Barcode")
            {
                // Barcode lookups depend on the item cache. While it is still loading, a notice is
                // shown and the entered text is left as is.
                if (ItemsLoader.IsLoaded)
                {
                    // Enter on an empty barcode opens the item search dialog. A selection other
                    // than 0 is used as the lookup text.
                    if (string.IsNullOrEmpty(text))
                    {
                        IdeaSearchControle itemsSearch = new IdeaSearchControle();
                        itemsSearch.ShowDialog();
                        if (itemsSearch._SelectedID != 0)
                        {
                            text = itemsSearch._SelectedID.ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        ItemClass itemClass;
                        // Looks up the item by the text. The source store id is passed so the
                        // lookup is tied to the store the stock leaves.
                        if (ItemsLoader.TryGetItem(text, true, out itemClass,true,false,FromStore._ID))
                        {
                            ItemsGrid._SetCellValue(rowID, "Barcode", text);
                            ItemsGrid._SetCellValue(rowID, "ItemID", itemClass.ID.ToString());
                            ItemsGrid._SetCellValue(rowID, "Name", itemClass.Name);
                            ItemsGrid._SetCellValue(rowID, "SalesPrice", itemClass.SalesPrice.ToString());
                            ItemsGrid._SetCellValue(rowID, "Parts", itemClass.Parts.ToString());

                            // An expiry date is copied only for expirable items; otherwise the
                            // cell stays empty and saving treats it as no expiry.
                            if (itemClass.Expirable)
                            {
                                ItemsGrid._SetCellValue(rowID, "ExpiryDate", itemClass.ExpiryDate.ToString());
                            }
                            ItemsGrid._SetCellValue(rowID, "AverageCost", itemClass.AverageCost.ToString());
                            double totalPacks;
                            // These totals filter on item_id only, so they cover every store in
                            // the work table, unlike the StoreID-filtered stock check above. A
                            // null Sum fails TryParse and leaves 0.
                            double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + itemClass.ID.ToString()).ToString(), out totalPacks);
                            double totalunits;
                            double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + itemClass.ID.ToString()).ToString(), out totalunits);
                            ItemsGrid._SetCellValue(rowID, "WorkPacks", totalPacks.ToString());
                            ItemsGrid._SetCellValue(rowID, "Workunits", totalunits.ToString());

                            # region Check length of gride to insert the next row
                            // Marks a newly filled row as Added. DataRow.SetAdded is only allowed
                            // on an Unchanged row, so AcceptChanges first puts the row into that
                            // state. Rows already Modified are left alone.
                            if (ItemsGrid._dataSource.Rows[rowID].RowState != DataRowState.Modified)
                            {
                                ItemsGrid._dataSource.Rows[rowID].AcceptChanges();
                                ItemsGrid._dataSource.Rows[rowID].SetAdded();
                            }
                            #endregion
                        }
                        else
                        {
                            // An unknown barcode, or a search closed without a choice, cancels the
                            // entry so the cell does not keep the text.
                            cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        cancel = true;
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("Please Wait Items Loading..");
                }
            }
        }

        #region Events

        #region Buttons

        /// <summary>
        /// Starts a new transfer: hides New and Find, assigns a random 7-character upper-case code
        /// and enables the source-store picker. Choosing the stores then enables the next control
        /// in turn.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            NewButton.Visibility = Visibility.Collapsed;
            FindButton.Visibility = Visibility.Collapsed;
            TransferCode._Text = Engines.GetRandomString(7).ToUpper();
            FromStore._IsEnabled = true;
            FromStore.Focus();
        }

        /// <summary>
        /// Saves and closes, or just closes. With more than one grid row, the code and both stores
        /// must pass validation and the user must confirm. All SQL is queued on one IdeaBulkSql
        /// batch that is committed and executed inside the please-wait callback. The window closes
        /// from the result handler once the batch reports success; on failure it stays open.
        /// </summary>
        private void ExitSaveButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            Action closeWindow = () => { Close(); };
            // With one row or fewer, the else branch at the end closes the window without asking.
            if (ItemsGrid._Rows > 1)
            {
                if (!Engines.IsVaildated(TransferCode, controlsValidationEnum.sString, TransferCode))
                {
                    return;
                }
                if (!Engines.IsVaildated(FromStore, controlsValidationEnum.sString, FromStore))
                {
                    return;
                }
                if (!Engines.IsVaildated(ToStore, controlsValidationEnum.sString, ToStore))
                {
                    return;
                }
           
                if (msg.Confirm(Translate("saveAndExit")))
                {
                    if (bulk.OpenConnection())
                    {
                        // Transfer header. Text fields have single quotes doubled, and totals go
                        // through SqlNumber. IsReceived is 0 when transfers need a separate
                        // receive step and 1 when stock moves at once.
                        bulk.Exec("INSERT INTO Transfers (TransferCode, zDate, FromId, ToId, xMemo, CostTotal, SalesTotal, IsReceived, UserID) Values ('" + TransferCode._Text.Replace("'", "''") + "', '<LocalTime>'," + FromStore._ID + ", " + ToStore._ID + ", '" + zMemeo.Text.Replace("'", "''") + "', " + SqlNumber(CostValue._Text) + ", " + SqlNumber(SalesValue._Text) + ", " + (Settings.StoreTransferOnTwoSteps ? "0" : "1") + ", " + Users.CurrentUser.Id + ")");
                        // Each row with an ItemID becomes a TransferedItems insert; rows without
                        // one are skipped.
                        for (int i = 0; i < ItemsGrid._Rows; i++)
                        {
                            string salesPrice = ItemsGrid._GetCellValue(i, "SalesPrice");
                            string cost = ItemsGrid._GetCellValue(i, "AverageCost");
                            if (!String.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "ItemID")))
                            {
                                string itemId = ItemsGrid._GetCellValue(i, "ItemID");
                                string packs = ItemsGrid._GetCellValue(i, "packs");
                                string units = ItemsGrid._GetCellValue(i, "Units");
                                string memo = (ItemsGrid._GetCellValue(i, "M") ?? "").Replace("'", "''");
                                string ExpiryDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                string expiry = "NULL";
                                // An empty expiry becomes SQL NULL. A non-empty value that fails
                                // DateTime.TryParse moves the cursor back and leaves the method
                                // before Commit and Execute below are reached.
                                if (ExpiryDate != "")
                                {
                                    DateTime ExpiryDateTime;
                                    if (DateTime.TryParse(ExpiryDate, out ExpiryDateTime))
                                    {
                                        expiry = IdeaAdo.FormatSimpleDate(ExpiryDateTime);
                                    }
                                    else
                                    {
                                        ItemsGrid._MoveTextBox(i, 0);
                                        new IdeaMessage().MessageBox("Please Enter vaild ExpiryDate");
                                        return;
                                    }
                                }

                                // <LastInsertedID> stands in for the new header's id, which is not
                                // known on the client when the statement is queued.
                                bulk.Then("INSERT INTO TransferedItems (ItemId, Packs, Units, SalesPrice, CostPrice, ExpiryDate, TransferID, LineMemo) VALUES (" + SqlNumber(itemId) + ", " + SqlNumber(packs) + ", " + SqlNumber(units) + ", " + SqlNumber(salesPrice) + ", " + SqlNumber(cost) + ", " + expiry + ", <LastInsertedID>, '" + memo + "')");
               }
                        }
                        string itemsIdForWork = "";
                        // In one-step mode the stock moves at once: each line is taken out of the
                        // source store and added to the destination with the same quantities,
                        // prices and parts. In two-step mode this block is skipped, and IsReceived
                        // was saved as 0.
                        if (!Settings.StoreTransferOnTwoSteps)
                        {
                            for (int i = 0; i < ItemsGrid._Rows; i++)
                            {
                                string salesPrice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                string averageCost = ItemsGrid._GetCellValue(i, "AverageCost");
                                if (!String.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "ItemID")))
                                {
                                    string itemId = ItemsGrid._GetCellValue(i, "ItemID");
                                    string packs = ItemsGrid._GetCellValue(i, "packs");
                                    string units = ItemsGrid._GetCellValue(i, "Units");
                                    string parts = ItemsGrid._GetCellValue(i, "Parts");
                                    string ExpiryDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                    if (ExpiryDate != "")
                                    {
                                        DateTime ExpiryDateTime;
                                        if (!DateTime.TryParse(ExpiryDate, out ExpiryDateTime))
                                        {
                                            ItemsGrid._MoveTextBox(i, 0);
                                            new IdeaMessage().MessageBox("Please Enter vaild ExpiryDate");
                                            return;
                                        }
                                        // An expiry date is passed only when the line has one, so
                                        // dated stock moves as that batch; the call without a date
                                        // below is used otherwise.
                                        Functions.ItemWork(bulk, Functions.StockInOrOut.Out, FromStore._ID, itemId.ToInt(), packs.ToInt(), units.ToInt(), salesPrice.ToDouble(), averageCost.ToDouble(), ItemOperations.storeTransferOut, parts.ToInt(), ExpiryDateTime);
                                        Functions.ItemWork(bulk, Functions.StockInOrOut.In, ToStore._ID, itemId.ToInt(), packs.ToInt(), units.ToInt(), salesPrice.ToDouble(), averageCost.ToDouble(), ItemOperations.storeTransferIn, parts.ToInt(), ExpiryDateTime);
                                    }
                                    else
                                    {
                                        Functions.ItemWork(bulk, Functions.StockInOrOut.Out, FromStore._ID, itemId.ToInt(), packs.ToInt(), units.ToInt(), salesPrice.ToDouble(), averageCost.ToDouble(), ItemOperations.storeTransferOut, parts.ToInt());
                                        Functions.ItemWork(bulk, Functions.StockInOrOut.In, ToStore._ID, itemId.ToInt(), packs.ToInt(), units.ToInt(), salesPrice.ToDouble(), averageCost.ToDouble(), ItemOperations.storeTransferIn, parts.ToInt());
                                    }
                                    // Builds a comma-separated id list such as "12,15,". The
                                    // trailing comma is cut off before the list is used in the
                                    // Work query.
                                    itemsIdForWork = itemsIdForWork + SqlNumber(itemId) + ",";
                                }
                            }
                        }
                        new IdeaMessage().PleasewaitShow((q) =>
                        {
                            // The handler is attached before Execute so it is in place when
                            // results arrive. Only on success does it refresh the cache and close
                            // the window.
                            bulk.Results += (s2, e2) =>
                            {
                                if (!e2.Result.IsSuccessful)
                                {
                                    Dispatcher.BeginInvoke(new Action(() => { new IdeaMessage().MessageBox("Faild To Save Transfer"); }));
                                    return;
                                }
                                // The Work query is queued last, so the last Get holds it. The
                                // itemsIdForWork length test comes first, which means Gets is not
                                // indexed when that query was never queued.
                                if (e2.Result.IsSuccessful && itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                {
                                        // Updates the local work cache with the fresh stock rows
                                        // of the moved items, so later lookups see the new
                                        // balances.
                                        CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);

                                        #region Announce Works
                                        string jsonData = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                        // Sends the same rows as JSON, prefixed with "works", as
                                        // an insert announcement under the current branch's login
                                        // name.
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + jsonData, Settings.BranchCurrent.LoginName);
                                    #endregion
                                }
                                Dispatcher.BeginInvoke(closeWindow);
                            };

                            bulk.Commit();
                            if (itemsIdForWork.Length > 0)
                            {
                                // Queued after Commit so it reads stock after the transfer,
                                // limited to the moved items.
                                bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                            }
                            // The timeout is 20 for fewer than 20 rows and otherwise equals the
                            // row count, e.g. 50 rows give 50 seconds.
                            bulk.Execute(out _, out _, flush: false, getSchemaFirst: false, timeoutInSeconds: ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows, async: true);
                        }, (q) => { }
                          );
                    }
                    else
                    {
                        new IdeaMessage().MessageBox("Faild To Connect To Server");
                    }
                }
                else if (msg.Confirm("are you sure you wan't exit without saving ?", false))
                {
                    Close();
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Offers two ways to fill the grid: option 0 loads the lines of a purchase invoice by its
        /// code, and option 1 loads source-store stock lines whose expiry is on or before a chosen
        /// month. Each option replaces the grid contents with the query result.
        /// </summary>
        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            DataTable dt = new DataTable();
            dt.Columns.Add("ID");
            dt.Columns.Add("Type");
            DataRow dr1 = dt.NewRow();
            dr1[0] = 0;
            dr1[1] = "تحميل الاصناف من فاتوره مشتريات معلوم رقمها ";
            DataRow dr2 = dt.NewRow();
            dr2[0] = 1;
            dr2[1] = "تحميل الاصناف التى يقل تاريخ صلاحيتها عت تاريخ معين";
            dt.Rows.Add(dr1);
            dt.Rows.Add(dr2);
            int ID;
            string Basic;
            // The chosen row's ID column comes back in ID and picks the branch below.
            if (msg.Selector(dt, "اختيار نوع الفاتوره", new List<string> { "ID", "Type" }, new List<System.Windows.TextAlignment> { TextAlignment.Center, TextAlignment.Left }, 0, 1, out ID, out Basic, "Type") == true)
            {
                if (ID == 0)
                {
                    string invoiceCode = msg.InputBox("ادخل رقم فاتوره المشتريات المراد تحميل الاصناف منها \n يرجي التاكد ان ارصده الفاتوره المدخله مسجله بالمخزن المحول منه");
                    // An empty input means the user gave no code, and nothing is queried.
                    if (invoiceCode.Length > 0)
                    {
                        IdeaBulkSql bulk = new IdeaBulkSql(false);
                        if (bulk.OpenConnection())
                        {
                            // The column aliases match the grid names (ItemID, Name, Packs, Units,
                            // SalesPrice, ExpiryDate, Parts), so the result can be loaded straight
                            // into the grid.
                            bulk.Get("select items.id ItemID,Name, Packs,Units,SalesPrice,expirydate ExpiryDate,Parts from PurchaseItems inner join items on item_id = items.id inner join PurchaseInvoices on PurchaseInvoices.id = PurchaseItems.inv_id where inv_code = '" + invoiceCode.Replace("'", "''") + "'");
                            bulk.Results += (s1, e1) =>
                            {
                                // Grid changes are sent to the window's dispatcher because the
                                // result may arrive off the UI thread.
                                base.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ItemsGrid._Reset(false);
                                    DataTable dt1 = e1.Result.Gets[0].Table;
                                    ItemsGrid._InitializeEdit(dt1, false, false, 200, true);
                                }));
                            };
                            bulk.Execute();
                        }
                    }
                }
                else if (ID == 1)
                {
                    // The input defaults to the current month in MM/yyyy form and is checked
                    // against the month-year rule.
                    string date = msg.InputBox("ادخل تاريخ الصلاحيه المراد تحميل الاصناف التى يقل تاريخها عنه", DateTime.Now.ToString("MM/yyyy"), RulesEnum.dateTime_mm_yyyy);
                    if (date.Length > 0)
                    {
                        IdeaBulkSql bulk = new IdeaBulkSql(false);
                        if (bulk.OpenConnection())
                        {
                            // Only expirable items (Expiry=1) in the source store with a non-zero
                            // pack or unit balance are listed.
                            bulk.Get(string.Format("select items.id ItemID, Name, Packs, Units, SalesPrice, exp_date ExpiryDate, Parts From work left join items on item_id = items.id where storeID = {0} and exp_date <= {1} And (Packs <> 0 or Units <> 0) And Expiry=1", FromStore._ID, IdeaAdo.FormatSimpleDate(DateTime.Parse(date))));
                            bulk.Results += (s1, e1) =>
                            {
                                base.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ItemsGrid._Reset(false);
                                    DataTable dt1 = e1.Result.Gets[0].Table;
                                    ItemsGrid._InitializeEdit(dt1, false, false, 200, true);
                                }));
                            };
                            bulk.Execute();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists saved transfers, newest first, lets the user pick one, then fetches its lines and
        /// previews them through the StoreTransfer.tml template on the reports printer. If the list
        /// query gives no table, nothing is shown.
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            DataTable dt1 = null;
            if (bulk.OpenConnection())
            {
                // Header list with both store names joined by id; the picked row is read back from
                // this table for the template's single fields.
                bulk.Get("SELECT " + IdeaAdo.FormatSelectDateTime("zDate", DateTimeFormatEnum.yyyy_mm_dd) + " date, FromId, FromStore.Name fromStore, ToId, ToStore.Name toStore, CostTotal, SalesTotal, xMemo, Transfers.Id From Stores ToStore Inner Join (Stores FromStore Inner Join Transfers On FromStore.Id=Transfers.FromId) On ToStore.Id=Transfers.ToId Order By Transfers.Id DESC");
                bulk.Results += (s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        dt1 = e1.Result.Gets[0].Table;
                    }
                };
                bulk.Execute();
            }
            if (dt1 == null) return;
            DataTable dtItems = null;
            int id;
            string basic;
            // The columns are reordered to fromStore, toStore, date and Id to match the header
            // list, and position 3 is the id returned in id.
            if (msg.Selector(dt1.DataTableSelectColumns(2, 4, 0, 8), Translate("selectTransferToPrint"), new List<string> { "fromStore", "toStore", "date", "id" }, new List<System.Windows.TextAlignment> { TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center }, 3, 0, out id, out basic, "fromStore"))
            {
                IdeaBulkSql bulk1 = new IdeaBulkSql(true);
                if (bulk1.OpenConnection(false))
                {
                    // Quantity prints as packs alone when Units is 0, otherwise as "packs:units".
                    // The line cost converts units to packs with Parts as a float, so the division
                    // is not an integer division.
                    bulk1.Get(string.Format("SELECT ItemId, Name, Case When Units = 0 then Cast(Packs as Varchar(6)) else Cast(Packs as Varchar(6)) + ':' + Cast(Units as Varchar(6)) End Qnt, TransferedItems.SalesPrice, {0}, Dbo.FormatNumber(TransferedItems.CostPrice), Dbo.FormatNumber((Packs+Units/Cast(Parts As Float))*TransferedItems.CostPrice) LineTotalCost FROM Items INNER JOIN TransferedItems ON Items.Id=TransferedItems.ItemId WHERE TransferID={1} Order By TransferedItems.Id ASC", IdeaAdo.FormatSelectDateTime("ExpiryDate", DateTimeFormatEnum.yyyy_mm_dd), id));
                    bulk1.Results += (s2, e2) =>
                    {
                        dtItems = e2.Result.Gets[0].Table;
                    };
                    // Runs synchronously, so dtItems is set before the report is built.
                    bulk1.Execute(out _, out _, flush: true,getSchemaFirst: false,async: false);
                }
                IdeaTemplatePrinting report = new IdeaTemplatePrinting(5, 3, 1, 1, null, "Segoe UI", 12, 2, 10);
                report.InitTemplate("StoreTransfer.tml", "main");
                report.InitData(new string[] { "<ItemID>", "<ItemName>", "<Qnt>", "<SalesPrice>", "<ExpiryDate>", "<CostPrice>", "<LineTotalCost>" }, dtItems);
                // Looks up the picked header row again by id to fill the template's single values.
                DataRow drTransfer = dt1.Select(string.Format("ID={0}", id))[0];
                report.SingleData("<FromStore>", drTransfer["fromStore"].ToString());
                report.SingleData("<ToStore>", drTransfer["toStore"].ToString());
                report.SingleData("<Date>", drTransfer["date"].ToString());
                report.SingleData("<TransferMemo>", drTransfer["xMemo"].ToString());
                report.SingleData("<TotalCost>", drTransfer["CostTotal"].ToString());
                report._PrinterToUse = Settings.ReportsPrinter;
                report.Preview();
            }
        }

        /// <summary>
        /// Lists all transfers with a translated delivered or pending status, runs the query
        /// synchronously behind the please-wait window, and opens the picked transfer with
        /// LoadTransfer. New and Find are hidden as when starting a new transfer.
        /// </summary>
        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            DataTable dt = null;
            if (bulk.OpenConnection(false))
            {
                bulk.Get("Select TransferCode, " + IdeaAdo.FormatSelectDateTime("zDate", DateTimeFormatEnum.yyyy_mm_dd) + " transferDate, StoresFrom.Name FromStore, StoresTo.Name ToStore, Case When IsReceived=1 Then '" + Translate("delivered") + "' Else '" + Translate("receivePending") + "' END ReceiveStatus, Transfers.ID From Stores StoresTo Inner Join (Stores StoresFrom Inner Join Transfers On StoresFrom.ID=Transfers.FromID) On StoresTo.ID=Transfers.ToID Order By Id DESC");
                msg.PleasewaitShow((q) =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            msg.MessageBox(Translate("errorLoading"));
                            return;
                        }
                        dt = e1.Result.Gets[0].Table;
                    };
                    bulk.Execute(out _, out _, flush: true, getSchemaFirst: false, async: false);
                }
                , (q) => { }
                );
            }
            if (dt == null) return;
            int id;
            string basic;
            // Position 5 is the ID column, so id receives the Transfers.ID of the chosen row.
            if (msg.Selector(dt, "selectTransfer", new List<string> { "transferCode", "transferDate", "fromStore", "toStore", "receiveStatus", "ID" }, new List<System.Windows.TextAlignment> { TextAlignment.Left, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center }, 5, 0, out id, out basic, "transferCode") == true)
            {
                NewButton.Visibility = Visibility.Collapsed;
                FindButton.Visibility = Visibility.Collapsed;
                LoadTransfer(id);
            }
        }

        #endregion Buttons

        #region Methods

        /// <summary>
        /// After the source store is picked, its id is passed to ToStore as the excluded id, and
        /// the destination picker is enabled.
        /// </summary>
        private void FromStore__OnAfterSelect(int SelectedID)
        {
            ToStore._ExcludedId = SelectedID;
            ToStore._IsEnabled = true;
        }

        /// <summary>
        /// After the destination store is picked, the options button appears and an empty editable
        /// grid opens with the cursor on the first cell, ready for a barcode.
        /// </summary>
        private void ToStore__OnAfterSelect(int SelectedID)
        {
            OptionsButton.Visibility = Visibility.Visible;
            ItemsGrid._InitializeEdit(null, false, false, 200, true);
            ItemsGrid._MoveTextBox(0, 0);
            ItemsGrid.Focus();
        }

        /// <summary>
        /// Opens a saved transfer read-only. Two queries run in one batch: Gets[0] is the header
        /// and Gets[1] the lines, and the order of the Get calls sets these indexes. Store names
        /// come from the cached ItemsLoader.Stores table rather than the database.
        /// </summary>
        private void LoadTransfer(int TransferID)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(false))
            {
                bulk.Get(string.Format("Select TransferCode, zDate, FromId, ToId, xMemo, CostTotal, SalesTotal, IsReceived, UserID From Transfers Where ID={0}", TransferID));
                // CostPrice is aliased AverageCost so the grid's cost calculation uses the cost
                // saved with the transfer.
                bulk.Get(string.Format("Select ItemId, Items.Name, Packs, Units, TransferedItems.SalesPrice, TransferedItems.CostPrice AverageCost, ExpiryDate, LineMemo From Items Inner Join TransferedItems On Items.ID=TransferedItems.ItemID Where TransferID={0}", TransferID));
                msg.PleasewaitShow((q) =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            msg.MessageBox(Translate("errorLoading"));
                            return;
                        }
                        // UI updates go through the window's dispatcher because the result handler
                        // may run off the UI thread.
                        Engines.InvokeIfRequired(Dispatcher, () =>
                    {
                        DataRow drTransfer = e1.Result.Gets[0].Table.Rows[0];
                        TransferCode._Text = drTransfer["TransferCode"].ToString();
                        FromStore._Text = ItemsLoader.Stores.Select(string.Format("Id={0}", drTransfer["FromId"]))[0]["Name"].ToString();
                        ToStore._Text = ItemsLoader.Stores.Select(string.Format("Id={0}", drTransfer["ToId"]))[0]["Name"].ToString();
                        zMemeo.Text = drTransfer["xMemo"].ToString();
                        ItemsGrid._InitializeEdit(e1.Result.Gets[1].Table, false, false, 200, false);
                        // Set after loading so the shown transfer cannot be edited.
                        ItemsGrid.IsReadOnly = true;
                        // Footer totals are recomputed from the loaded rows, the same way
                        // ItemsGrid_OnRowValueChanged does it.
                        CostValue._Text = ItemsGrid._dataSource.Compute("Sum(costValue)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
                        SalesValue._Text = ItemsGrid._dataSource.Compute("Sum(salesValue)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    };
                    bulk.Execute(out _, out _, flush: true, getSchemaFirst: false, async: false);
                }, (q) => { });
            }
        }
        #endregion Methods
        #endregion Events
    }
}
