/*
 * Lets a user create, find, view, edit and print transfers of items from the current branch to
 * another branch. An integer mode in WindowStatus decides what each button does, and the exit
 * button is the one that saves. Grid events check stock, fill in item details and keep the cost
 * and sales totals current. Saving queues header and line SQL in one IdeaBulkSql batch, then
 * reloads the saved transfer through Load, which fills the header and grid from two queries. The
 * fields loadedTransferID, selectedID, _GUID and loadedAndDeletedRowID are shared by load, edit
 * and save, and resetWindow puts them back to their starting values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Fly.windows;


using Privemex.Framework;


namespace Fly
{
    public partial class BranchTransfer1 : IdeaMdiChild
    {

        /// <summary>
        /// Shared message helper used for prompts, input boxes and notices throughout the window.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// ID of the transfer filled in by Load, or zero when none is loaded. It enables the
        /// tracking of deleted lines and is required before either print button does anything.
        /// </summary>
        int loadedTransferID;
        /// <summary>
        /// Copied from loadedTransferID at the start of a save and replaced with the saved header
        /// ID when the batch succeeds. The print methods use it only when loadedTransferID is zero.
        /// </summary>
        int savedTransferID;
        /// <summary>
        /// Set by grid value changes, row deletions and item lookups. In edit mode (3), Exit_Click
        /// saves only when this is true or the header text has changed.
        /// </summary>
        bool loadedTransferModified;
        /// <summary>
        /// Token written into the GUID column of a newly inserted header. After the insert, the new
        /// row's ID is selected by this value. resetWindow makes a fresh one.
        /// </summary>
        string _GUID;
        /// <summary>
        /// LoadedID values of lines removed from a loaded transfer. The save batch deletes these
        /// rows from BranchTransferItems.
        /// </summary>
        List<int> loadedAndDeletedRowID = new List<int>();


        /// <summary>
        /// Mode of the window. 0 is initial or reset, 1 is search, 2 is viewing a loaded transfer,
        /// 3 is edit started, 11 is edit after a row was added, 4 is new, and 12 is new with rows.
        /// Exit_Click switches on this value.
        /// </summary>
        private int WindowStatus;
        /// <summary>
        /// Transfer ID picked in the search selector or set by Load. It is the WHERE key for the
        /// header update and the BranchTransferID of lines added while editing.
        /// </summary>
        int selectedID;
        /// <summary>
        /// Employee ID returned by Functions.GetEmployeeID during save. A value of -1 stops the
        /// save.
        /// </summary>
        int pinNumber = -1;
        /// <summary>
        /// Status column of the loaded transfer. Only status 0 shows the Edit button.
        /// </summary>
        int Status;
      
        public BranchTransfer1()
        {
            InitializeComponent();
            // Each window starts with its own GUID so a new header can be found again after its
            // insert.
            _GUID  = Engines.GetGuid();

            // The column order set up here is what the index-based code relies on. Indices 0–14
            // are code, itemName, salesPrice, packs, units, parts, expiryDate, averageCost,
            // costValue, salesValue, WorkPacks, Workunits, LoadedID, qnt and dt. The print methods
            // select 0, 1, 13, 2, 14 and 9.
            ItemsGrid._HeaderRowHeight = 54;
            ItemsGrid._AddColumn("code", "ItemID", 100, ColumnDataTypesEnum.String, ColumnType.ItemID, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("itemName", "Name", 300, ColumnDataTypesEnum.String, ColumnType.IsReadOnly, TextAlignment.Left, null, null, false);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.DecimalNumber, TextAlignment.Center, null, null, false);
            ItemsGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.Number, TextAlignment.Center, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn("units", "Units", 50, ColumnDataTypesEnum.intNumber, ColumnType.WholeNumber, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Hidden column that defaults to 1. It is the divisor that turns loose units into
            // packs in the calculated columns and in the stock check.
            ItemsGrid._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.IsReadOnly, TextAlignment.Center, null, null, false, false, false, false, 1);
            ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 75, ColumnDataTypesEnum.simpleDate, ColumnType.Date, TextAlignment.Center, null, null, false);
            ItemsGrid._AddColumn("averageCost", "AverageCost", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.IsReadOnly, TextAlignment.Center, null, null, false, false, false, false, 0);
            // Line cost counts units as fractions of a pack. For example, AverageCost 2, Packs 3,
            // Units 6 and Parts 6 give 2*(3+6/6) = 8. ItemsGrid_OnRowValueChanged sums this column
            // into CostValue.
            ItemsGrid._AddCalculatedColumn("costValue", "costValue", "AverageCost*(Packs+Units/Parts)", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.IsReadOnly, TextAlignment.Center, null, null, false);
            // Same quantity rule applied to the sales price. This column is summed into SalesValue
            // and printed as the line total.
            ItemsGrid._AddCalculatedColumn("salesValue", "salesValue", "SalesPrice*(Packs+Units/Parts)", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.IsReadOnly, TextAlignment.Center, null, null, false);
            // Hidden columns. WorkPacks and Workunits hold the stock found in ItemsLoader.work for
            // the item. LoadedID holds the BranchTransferItems ID of a loaded line, and 0 means
            // the line is not yet stored.
            ItemsGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.String, ColumnType.WholeNumber, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Workunits", "Workunits", 0, ColumnDataTypesEnum.String, ColumnType.WholeNumber, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("LoadedID", "LoadedID", 0, ColumnDataTypesEnum.String, ColumnType.WholeNumber, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Quantity as text, "Packs:Units". For example, 3 packs and 6 units print as "3:6".
            ItemsGrid._AddCalculatedColumn("qnt", "qnt", "Convert(Packs, 'System.String') + ':' + Units", 0, ColumnDataTypesEnum.String, ColumnType.IsReadOnly, TextAlignment.Center, null, null, false);
            // Hidden text column that the print methods fill with the expiry date as MM/yyyy.
            ItemsGrid._AddColumn("dt", "dt", 0, ColumnDataTypesEnum.String, ColumnType.IsReadOnly, TextAlignment.Left, null, null, false, false);



            


            

           
           
            // Minus-key deletion and the grid callbacks below do the validation, item lookup and
            // total upkeep.
            ItemsGrid.KeyDown += ItemsGrid_KeyDown;
      
            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            ItemsGrid.OntextBoxMoving += ItemsGrid_OntextBoxMoveing;
            ItemsGrid.OnRowValueChanged += ItemsGrid_OnRowValueChanged;
            ItemsGrid.OnBeforeMoveToNextRow += ItemsGrid_OnBeforeMoveToNextRow;


            // Branch pick buttons stay hidden until New or Search turns on the ToBranch picker.
            FromBranch._ButtonVisibility = Visibility.Hidden;
            ToBranch._ButtonVisibility = Visibility.Hidden;

            // On load the source branch is fixed to the current branch. The same ID is excluded
            // from the destination list, so the two branches cannot match.
            this.Loaded += (s1, e1) => {
                NewButton.Focus();
                FromBranch._ID = Settings.BranchCurrent.ID;
                FromBranch._Text = Settings.BranchCurrent.BranchName;

                ToBranch._ExcludedId = Settings.BranchCurrent.ID;

            };
            // A new row moves edit mode 3 to 11, and new mode 4 to 12 once the grid has rows.
            // Exit_Click saves unconditionally in 11 and 12. In plain 4 it only resets.
            ItemsGrid.OnNewRowAdded += (row) =>
            {
                        if (WindowStatus == 3)
                        {
                            WindowStatus = 11;   //Edit
                        }
                        if (WindowStatus == 4)
                        {
                            if (ItemsGrid._Rows > 0)
                            {
                                WindowStatus = 12;
                            }
                        }
                    };

            

             // F2 runs the search query, but only while the window is in search mode (1).
             this.KeyUp += (s, e) =>
             {
                 if (e.Key == Key.F2)
                 {
                     if (WindowStatus == 1)
                     {
                         findButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                     }
               
                    
                 }

                  };




        }

       
        /// <summary>
        /// Stops the cursor leaving a row that has no packs, no units and no LoadedID. For example,
        /// a new row with 0 and 0 is held. A loaded line can still be left even when its quantities
        /// are zero.
        /// </summary>
        void ItemsGrid_OnBeforeMoveToNextRow(int OldRowID, ref bool cancel)
        {
            if (ItemsGrid._GetCellValue(OldRowID, "Packs").ToInt() <= 0  && ItemsGrid._GetCellValue(OldRowID, "Units").ToInt() <= 0 && ItemsGrid._GetCellValue(OldRowID, "LoadedID").ToInt() == 0 )
            {
                cancel = true;
            }

        }   
        /// <summary>
        /// Minus deletes a line chosen by its 1-based number, which is converted to a 0-based
        /// index. Nothing happens on a read-only grid or when the grid has one row or fewer.
        /// </summary>
        void ItemsGrid_KeyDown(object sender, KeyEventArgs e)
        {
           
            if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
           
                if (ItemsGrid.IsReadOnly)
                    return;
                if (ItemsGrid._Rows <= 1)
                    return;
                e.Handled = true;
                // The input box defaults to the selected row, or to 1 when no row above 0 is
                // selected. An empty answer deletes nothing.
                String rowToDelete = msg.InputBox(TranslateExtension.Translate("voidItemConfirm"), (((ItemsGrid._SelectedRow < 1) ? 1 : ItemsGrid._SelectedRow).ToString()), RulesEnum.numbers_Int, 100);
                // For a loaded transfer the row's LoadedID is recorded before the delete so the
                // save can remove the stored line. Row 1 cannot be deleted when the grid has
                // exactly two rows.
                if (WindowStatus > 0 && loadedTransferID != 0)
                {
                    if (rowToDelete.Length > 0)
                    {
                        if (ItemsGrid._Rows == 2 && rowToDelete.ToInt() == 1)
                        {
                            msg.MessageBox(TranslateExtension.Translate("youAreNotAllowedToDeleteFirstItem"), 10);
                            return;
                        }
                        loadedAndDeletedRowID.Add(ItemsGrid._GetCellValue(int.Parse(rowToDelete) - 1, "LoadedID").ToInt());
                    }

                }

                if (rowToDelete.Length > 0)
                {
                    ItemsGrid._DeleteRow(int.Parse(rowToDelete) - 1);
                    loadedTransferModified = true;
                }
               
 
            }

        }

        /// <summary>
        /// Recomputes both totals by summing the calculated columns over every row. Any change also
        /// marks the transfer as modified.
        /// </summary>
        void ItemsGrid_OnRowValueChanged(int rowID)
        {
            double costValueTotal = ItemsGrid._dataSource.Compute("Sum(costValue)", "").ToDouble();
            this.CostValue._Text = costValueTotal.ToString(IdeaSettings.NumberFormat);

            double SalesValueTotal = ItemsGrid._dataSource.Compute("Sum(salesValue)", "").ToDouble();
            this.SalesValue._Text = SalesValueTotal.ToString(IdeaSettings.NumberFormat);
            loadedTransferModified = true;
        }

        /// <summary>
        /// Blocks moving into column index 4 (Units) when the item's Parts is "1", because units
        /// add nothing for such an item.
        /// </summary>
        void ItemsGrid_OntextBoxMoveing(int rowID, int ColumnID, ref bool cancel)
        {
            if (ColumnID == 4)
            { 
                if (ItemsGrid._GetCellValue(rowID, "Parts")=="1")
                {
                    cancel = true;
                }

            }
        }

        /// <summary>
        /// Handles Enter on a cell. A quantity is checked against stock first, then an ItemID entry
        /// is resolved into a full line. Setting cancel rejects the typed value.
        /// </summary>
        void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
             
            var col = ItemsGrid.Columns[ColumnID] as IdeaTextColumn;

           
            // The stock check is skipped for admins and for users allowed to dispatch zero-stock
            // items.
            if ((col.columnIdentifier == "Packs" || col.columnIdentifier == "Units") && !(Users.CurrentUser.IsAdmin || Users.CurrentUser.CanDispatchZeroStockItemsNonSales)  )
            {
                // Available stock counts packs plus units divided by Parts for this item in the
                // default store. Current counts the same over every grid row with this item, and
                // the cell being edited is then swapped from its old value to the typed one. For
                // example, with Parts 10, stock of 5 packs and 20 units gives 7. If the grid holds
                // 6 packs and the user types 8, the total becomes 6 + 8 − 6 = 8, which is over 7
                // and is rejected.
                double availableQnt = ItemsLoader.work.Compute("Sum(Packs)+(Sum(Units)/" + ItemsGrid._GetCellValue(rowID, "Parts") + ")", string.Format("item_id={0} And StoreID={1}", ItemsGrid._GetCellValue(rowID, "ItemID"), Settings.DefaultStore)).ToDouble();
                double currentQnt = ItemsGrid._dataSource.Compute("Sum(Packs)+(Sum(Units)/" + ItemsGrid._GetCellValue(rowID, "Parts") + ")", "ItemID=" + ItemsGrid._GetCellValue(rowID, "ItemID")).ToDouble();
                if (col.columnIdentifier == "Packs")
                {
                   
                    currentQnt += text.ToDouble() - ItemsGrid._GetCellValue(rowID, "Packs").ToDouble();
                }
                if (col.columnIdentifier == "Units")
                {
                   
                    // A units edit is scaled by Parts on both sides. For example, with Parts 10,
                    // changing units from 20 to 30 adds 30/10 − 20/10 = 1 pack.
                    currentQnt += text.ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble() - ItemsGrid._GetCellValue(rowID, "Units").ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble();
                }
                if (currentQnt > availableQnt)
                {
                    msg.MessageBox(TranslateExtension.Translate("notEnoughStock"), 10);
                    cancel = true;
                    return;
                }
         

            }
            if (col.columnIdentifier == "ItemID")
            {
                if (ItemsLoader.IsLoaded)
                {
                    // An empty item code opens the search dialog. If nothing is picked, the text
                    // stays empty and the entry is cancelled.
                    if (String.IsNullOrEmpty(text))
                    {
                        var itemsSearch = new IdeaSearchControle();
                        itemsSearch.ShowDialog();
                        if (itemsSearch._SelectedID != 0)
                        {
                            text = itemsSearch._SelectedID.ToString();
                        }
                    }
                    if (!String.IsNullOrEmpty(text))
                    {

                        ItemClass itemOut;
                        // An item that cannot be resolved cancels the entry, so the cell does not
                        // accept the code.
                        if (ItemsLoader.TryGetItem(text, true, out itemOut))
                        {
                            ItemsGrid._SetCellValue(rowID, "ItemID", itemOut.ID.ToString());
                            ItemsGrid._SetCellValue(rowID, "Name", itemOut.Name);
                            ItemsGrid._SetCellValue(rowID, "SalesPrice", itemOut.SalesPrice.ToString());
                            ItemsGrid._SetCellValue(rowID, "Parts", itemOut.Parts.ToString());
                            //  if average cost is not set, take the cost price or derive it from sales price and trade discount
                            double? AverageCost = itemOut.AverageCost;
                            // Example of the fallback when neither cost is set: SalesPrice 50 with
                            // TradeDiscount 20 gives 50*(100−20)/100 = 40.
                            if (!AverageCost.HasValue)
                            {
                                AverageCost = !itemOut.CostPrice.HasValue ? itemOut.SalesPrice * (100 - itemOut.TradeDiscount) / 100 : itemOut.CostPrice;
                            }
                            ItemsGrid._SetCellValue(rowID, "AverageCost", AverageCost.ToString());
                            if (itemOut.Expirable)
                            {
                                ItemsGrid._SetCellValue(rowID, "ExpiryDate", itemOut.ExpiryDate.ToString());
                            }
                            // Stock on hand in the default store is kept in the hidden work
                            // columns. When Compute finds no rows it returns DBNull, whose text is
                            // empty, so TryParse fails and the value stays 0.
                            double Packs = 0.0;
                            double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", "item_id = " + itemOut.ID.ToString() + " and StoreID =" + Settings.DefaultStore.ToString()).ToString(), out Packs);
                            double Units = 0.0;
                            double.TryParse(ItemsLoader.work.Compute("Sum(units) ", "item_id = " + itemOut.ID.ToString() + " And StoreID =" + Settings.DefaultStore.ToString()).ToString(), out Units);
                            ItemsGrid._SetCellValue(rowID, "WorkPacks", Packs.ToString());
                            ItemsGrid._SetCellValue(rowID, "Workunits", Units.ToString());
                            loadedTransferModified = true;

                            // Any row not already Modified is made Unchanged and then marked
                            // Added, because SetAdded needs an Unchanged row. Edit saves then
                            // insert these rows. Loaded rows that were changed stay Modified and
                            // are updated or inserted according to their LoadedID.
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
                    // Entry is not cancelled here. The message only asks the user to wait until
                    // the item cache has finished loading.
                    new IdeaMessage().MessageBox("Please Wait Items Loading..", 10);
                }
            
            
            }

        }

        /// <summary>
        /// Returns the window to mode 0: new GUID, no loaded transfer, no pending deletes, an empty
        /// grid, zero totals, locked header fields, and only the New and Search buttons plus the
        /// destination picker shown.
        /// </summary>
        void resetWindow() {
            _GUID  = Engines.GetGuid();
            loadedTransferID = 0;
            savedTransferID = 0;
            loadedAndDeletedRowID.Clear();
            WindowStatus = 0;
            ItemsGrid._Reset(false);
            Numbertxt._Text = "";
            Datetxt._Text = "";
            Numbertxt._IsReadOnly = Datetxt._IsReadOnly = true;
            ToBranch._Text = "";
            ToBranch._ID = 0;
            SalesValue._Text = "0.00";
            CostValue._Text = "0.00";
            EditButton.Visibility = printlabelButton.Visibility = PrintButton.Visibility = PrintReceiptButton.Visibility = findButton.Visibility = Visibility.Collapsed;
            SearchButton.Visibility = NewButton.Visibility = ToBranch.Visibility = Visibility.Visible;
            NewButton.Focus();
        }

        /// <summary>
        /// The exit button closes, cancels or saves depending on WindowStatus. Mode 0 closes the
        /// window. Modes 1, 2 and 4 reset it. Mode 3 saves only if something changed, and modes 11,
        /// 12 and any other value save.
        /// </summary>
        void Exit_Click(object sender, RoutedEventArgs e)
        {
            switch (WindowStatus)
             {
                case 0: this.Close();
                     break;
                case 1: resetWindow();
                     break;
                case 3:
                    // The Tag values were stored by Load. Text that differs from them, or a
                    // modified grid, sends mode 3 on to the save path.
                    if (loadedTransferModified == false && ((String)Datetxt.Tag) == Datetxt._Text && ((String)Numbertxt.Tag) == Numbertxt._Text) { resetWindow(); break; }
                                goto default;
                case 2://	View
                case 4:
                    resetWindow();
                         break;
                default:    //savaing
                     // The save path needs more than one grid row. With fewer, the user is asked
                     // whether to exit without saving.
                     savedTransferID = loadedTransferID;
                     if (ItemsGrid._Rows > 1)
                         {
                        

                         // Each failed validation returns before anything is queued, so the
                         // database is untouched.
                         if (!Engines.IsVaildated(FromBranch, controlsValidationEnum.sString, FromBranch)) { return; }
                         if (!Engines.IsVaildated(ToBranch, controlsValidationEnum.sString, ToBranch)) { return; }
                         if (!Engines.IsVaildated(Datetxt, controlsValidationEnum.sDate, Datetxt)) { return; }
                         if (!Engines.IsVaildated(Numbertxt, controlsValidationEnum.sString, Numbertxt)) { return; }
                         DateTime docDate;
                         if (!DateTime.TryParse(Datetxt._Text, out docDate))
                         {
                             new IdeaMessage().MessageBox("Please enter a Valid Date", 10);
                             Datetxt.Focus();
                             return;
                         }
                         if (new IdeaMessage().Confirm(TranslateExtension.Translate("wouldYouLikeToSave"),true))
                         {
                             // The employee ID is asked for after the save is confirmed. A result
                             // of -1 cancels the save.
                             pinNumber = Functions.GetEmployeeID();

                             if (pinNumber == -1)
                             {
                                 return;
                             }


                             // Counts only rows whose calculated salesValue is not null. A row
                             // lacking a price or quantity yields null and is left out of
                             // NumberOfItems.
                             int NumberOfItems = ItemsGrid._dataSource.AsEnumerable().Count(row => row.IsNull("salesValue") == false);

                            // Statements are only queued by Exec and Then. Nothing reaches the
                            // database until Execute runs inside the wait dialog below, so an
                            // early return discards the whole batch.
                            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true);
                            if (_Bulk.OpenConnection(false))
                            {

                                // Edit modes update the header row keyed by selectedID. New modes
                                // insert a header that carries _GUID, which the closing select
                                // uses to find it. Apostrophes in the number are doubled so the
                                // text stays inside its SQL literal.
                                if (WindowStatus == 3 || WindowStatus == 11) // Edit
                                {
                                    _Bulk.Exec("Update BranchTransfers set " +
                                          "Date = " + IdeaAdo.FormatFullDate(docDate, DatabaseTypesEnum.SqlServer) +
                                          ", FromBranchID = " + this.FromBranch._ID.ToString() + 
                                          ", ToBranchID = " + this.ToBranch._ID.ToString() + 
                                          ", TransferGuid = '" + this.Numbertxt._Text.Replace("'", "''") + "'" +
                                          ", NumberOfItems = " + NumberOfItems +
                                          ", CostValue=" + this.CostValue._Text.ToDouble().ToString(CultureInfo.InvariantCulture) +
                                          ", SalesValue=" + this.SalesValue._Text.ToDouble().ToString(CultureInfo.InvariantCulture) +
                                          ", LastEditUserID=" + Users.CurrentUser.Id +
                                          ", LastEditEmplyeeID=" + pinNumber + 
                                          ", zTime='<LocalTime>'" +
                                          " Where ID = " + selectedID, "");

                                }
                                else
                                {
                                   
                                    _Bulk.Exec("INSERT INTO BranchTransfers (Date, zTime, FromBranchID, ToBranchID, TransferGuid, NumberOfItems, CostValue, SalesValue, LastEditUserID, LastEditEmplyeeID, GUID) " +
                                                "VALUES (" +
                                                    IdeaAdo.FormatFullDate(docDate, DatabaseTypesEnum.SqlServer) + ", " +
                                                    "'<LocalTime>'" + ", " +
                                                    this.FromBranch._ID + ", " +
                                                    this.ToBranch._ID + 
                                                     ", '"+this.Numbertxt._Text.Replace("'", "''")+"'" + 

                                                    ", " + NumberOfItems + ", " +
                                                    this.CostValue._Text.ToDouble().ToString(CultureInfo.InvariantCulture) + ", " +
                                                    this.SalesValue._Text.ToDouble().ToString(CultureInfo.InvariantCulture) + ", " +
                                                    Users.CurrentUser.Id + ", " +
                                                    pinNumber + ", " +
                                                    "'" + _GUID + "'" +
                                                ")", "");
                                }

      
                                   // Rows without an ItemID or SalesPrice are skipped. Numbers are
                                   // rewritten with the invariant culture so the SQL always uses
                                   // '.' as the decimal separator.
                                   for (int i = 0; i < ItemsGrid._Rows; i++)
                                   {
                                       string ItemID = ItemsGrid._GetCellValue(i, "ItemID");
                                       string SalesPrice = ItemsGrid._GetCellValue(i, "SalesPrice");
                                       if (!String.IsNullOrEmpty(ItemID) && !String.IsNullOrEmpty(SalesPrice))
                                       {
                                           ItemID = ItemID.ToInt().ToString();
                                           SalesPrice = SalesPrice.ToDouble().ToString(CultureInfo.InvariantCulture);
                                           string packs = ItemsGrid._GetCellValue(i, "packs").ToInt().ToString();
                                           string units = ItemsGrid._GetCellValue(i, "Units").ToInt().ToString();
                                           string AverageCost = ItemsGrid._GetCellValue(i, "AverageCost").ToDouble().ToString(CultureInfo.InvariantCulture);
                                           string expiryDateText = ItemsGrid._GetCellValue(i, "ExpiryDate");
                                           // An empty expiry date is stored as NULL. An unparsable
                                           // one moves the cursor to that row and returns before
                                           // Execute, so no statement is sent.
                                           string expiryDateSql = "NULL";
                                           if (expiryDateText != "")
                                           {

                                               DateTime Date;
                                               if (DateTime.TryParse(expiryDateText, out Date))
                                               {
                                                   expiryDateSql = IdeaAdo.FormatSimpleDate(Date, DatabaseTypesEnum.SqlServer);
                                               }
                                               else
                                               {
                                                   ItemsGrid._MoveTextBox(i, 0);
                                                   new IdeaMessage().MessageBox("Please Enter valid ExpiryDate", 10);
                                                   return;
                                               }

                                           }
                                           
                                           // Deletes stored lines by the LoadedID values collected
                                           // during minus-key deletions.
                                           if (loadedAndDeletedRowID.Count > 0)
                                           {
                                               _Bulk.Exec("Delete From BranchTransferItems Where ID IN (" + loadedAndDeletedRowID.ToConcatenatedString(false) + ")", "");

                                           }
                                           // In edit modes the row state picks the statement.
                                           // Added rows are inserted under selectedID. Modified
                                           // rows are updated by LoadedID, or inserted when
                                           // LoadedID is "0". Unchanged rows produce no statement.
                                           if (WindowStatus == 3 || WindowStatus == 11)
                                           {  // Edit

                                               switch (ItemsGrid._dataSource.Rows[i].RowState)
                                               {
                                                   case DataRowState.Added:
                                                       _Bulk.Then("INSERT INTO BranchTransferItems (ItemID, SalesPrice, ExpiryDate, Packs, Units, BranchTransferID, AverageCost) " +
                                                                   "VALUES (" + ItemID + ", " + SalesPrice + ", " + expiryDateSql + ", " + packs + ", " + units + ", " + selectedID.ToString() + ", " +AverageCost  + ")");
                                                       break;
                                                   case DataRowState.Modified:
                                                       if (ItemsGrid._GetCellValue(i, "LoadedID") == "0")
                                                       {
                                                           _Bulk.Then("INSERT INTO BranchTransferItems (ItemID, SalesPrice, ExpiryDate, Packs, Units, BranchTransferID, AverageCost) " +
                                                                   "VALUES (" + ItemID + ", " + SalesPrice + ", " + expiryDateSql + ", " + packs + ", " + units + ", " + selectedID.ToString() + ", " + AverageCost + ")");
                                                       }
                                                       else {

                                                           _Bulk.Then("Update BranchTransferItems set ItemID = " + ItemID + ", SalesPrice = " + SalesPrice + ", ExpiryDate = " + expiryDateSql + ", Packs = " + packs + ", Units = " + units + ", AverageCost = " + AverageCost + " where id = " + ItemsGrid._GetCellValue(i, "LoadedID").ToInt());
                                                       
                                                       }
                                       
                                                  break;
                                                   default:

                                                
                                                       
                                                       break;

                                               }

                                           }
                                           else
                                           {
                                               // New transfers link each line through the
                                               // <LastInsertedID> token, which points at the header
                                               // inserted at the start of this batch.
                                               _Bulk.Then("INSERT INTO BranchTransferItems (ItemID, SalesPrice, ExpiryDate, Packs, Units, BranchTransferID, AverageCost) " +
                                                               "VALUES (" + ItemID + ", " + SalesPrice + ", " + expiryDateSql + ", " + packs + ", " + units + ", <LastInsertedID>, "+AverageCost +")");
                                           }
                                        
                                       }
                                   }
                                   // The result handler runs through the dispatcher. An Abort
                                   // result shows that the batch was executed before, then resets
                                   // the window. A successful result resets the window and reloads
                                   // the saved transfer.
                                   new IdeaMessage().PleasewaitShow((q) =>
                                   {
                                       _Bulk.Results += (s1, e1) =>
                                       {
                                           Engines.InvokeIfRequired(this.Dispatcher, () =>
                                           {
                                                        if (e1.Result.Abort)
                                                        {
                                                            msg.MessageBox(TranslateExtension.Translate("bulkOperationExecutedBefore"), 10);
                                                            resetWindow();
                                                        }
                                               else 
                                                        if (e1.Result.IsSuccessful)
                                                        {
                                                            resetWindow();

                                                            // resetWindow zeroes savedTransferID, so the ID is
                                                            // taken only after the reset. If the first
                                                            // statement's LastInsertedID is below 1, as after an
                                                            // update, selectedID is used instead.
                                                            savedTransferID = ((BulkSqlResult.ExecResultMini)e1.Result.Execs[0]).LastInsertedID < 1 ? this.selectedID : ((BulkSqlResult.ExecResultMini)e1.Result.Execs[0]).LastInsertedID.ToInt();//savaing
                                                            Load(savedTransferID);
                                                        }

                                                 
                                               });
                                       };

                                       // The final argument is the grid row count, with 20 as its
                                       // floor. A new transfer also sends a select of its header
                                       // by _GUID.
                                       if (WindowStatus == 3 || WindowStatus == 11) //Edit
                                       {
                                           _Bulk.Execute("", "", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                                       }
                                       else
                                       {
                                           _Bulk.Execute("Select ID From BranchTransfers Where GUID='"+this._GUID+"'", "", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);//new
                                       }
                                       

                                   }, (q) => { });

                               

                            }
                         }
                         else if (new IdeaMessage().Confirm(TranslateExtension.Translate("exitWithoutSaving"),false))
                         {
                             resetWindow();
                         }
                     }
                    break;
             }
            
        }

        /// <summary>
        /// Enters search mode (1). New and Search are hidden and the destination picker is opened
        /// for filtering. Find, or F2, runs the query.
        /// </summary>
        void Search_Click(object sender, RoutedEventArgs e)
        {
            WindowStatus = 1;
            (sender as Button).Visibility = NewButton.Visibility = Visibility.Collapsed;
            ToBranch._ButtonVisibility = Visibility.Visible;
            findButton.Visibility = Visibility.Visible;
            ToBranch.Focus();
        }

        /// <summary>
        /// Copies each grid row that has an ItemID into the label window, using packs as the label
        /// count. The value in the seventh position is the ItemID plus 100000, for example 25 gives
        /// 100025.
        /// </summary>
        void PrintLabel_Click(object sender, RoutedEventArgs e)
        {
           

            var newWindow = new LabalBag();
            newWindow.LoadLabels(0, false);
            newWindow.ItemsGrid._dataSource.Rows.Clear();
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                
                var sourceRow = ItemsGrid._dataSource.Rows[i];
               
                if (sourceRow["ItemID"].ToString() != "")
                {
                     newWindow.ItemsGrid.AddDataWithNewRow(new object[] { sourceRow["Packs"], sourceRow["Name"], sourceRow["ExpiryDate"], sourceRow["ItemID"], "", "", (int.Parse(sourceRow["ItemID"].ToString()) + 100000), sourceRow["SalesPrice"], "", "", "", "", "", "" });
                }
               
            }

            newWindow.ShowDialog();
            
        }

        /// <summary>
        /// Builds a search over BranchTransfers with status 0 to 4. Every filter that is filled in
        /// adds a condition, and the selector's choice is passed to Load.
        /// </summary>
        private void findButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql();
            if (_Bulk.OpenConnection(false))
            {
                string _SearchQuery = "SELECT " + IdeaAdo.FormatSelectDateTime("Date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS, DatabaseTypesEnum.SqlServer) + " Date, TransferGUID transferId, (SELECT Branches.BranchName FROM Branches WHERE ID = FromBranchID) fromBranch ,(SELECT Branches.BranchName  FROM Branches WHERE ID = TOBranchID) toBranch, SalesValue, ID  FROM BranchTransfers where status in (0,1,2,3,4) and ";
                // Each condition ends in "and ". The Substring then cuts the last four characters:
                // with no filters it removes "and " after the status list, and after the date
                // filter, which ends " and", it removes " and".
                if (this.FromBranch._Text.Length > 0)
                    _SearchQuery += "FromBranchID = " + this.FromBranch._ID + " and ";
                if (this.ToBranch._Text.Length > 0)
                    _SearchQuery += "ToBranchID = " + this.ToBranch._ID + " and ";

                    if (Numbertxt._Text.Length > 0) {
                        _SearchQuery += "TransferGuid = '" + Numbertxt._Text.Replace("'", "''") + "' and ";

                    }

                DateTime docDate;
                bool tryParse = DateTime.TryParse(Datetxt._Text, out docDate);
                if (Datetxt._Text.Length > 0 && tryParse)
                    _SearchQuery += "Date = " + IdeaAdo.FormatFullDate(docDate, DatabaseTypesEnum.SqlServer) + " and";

                _SearchQuery = _SearchQuery.Substring(0, _SearchQuery.Length - 4) + " Order By ID DESC";
                _Bulk.Get(_SearchQuery);

                // The handler is attached before Execute so it receives this query's result. The
                // selector fills selectedID, and only a value above 0 triggers Load.
                _Bulk.Results += (s, e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            string title;
                            new IdeaMessage().Selector(e2.Result.Gets[0].Table, "selectTransfer", new List<string>() { "date", "transferId", "fromBranch", "toBranch", "salesValue", "id"}, new List<TextAlignment>() { TextAlignment.Center, TextAlignment.Center, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center }, 5, 1, out selectedID, out title, "transferId");
                            if (selectedID > 0)
                            {
                                this.Load(selectedID);
                            }
                        }));
                        
                        

                    }
                };

                _Bulk.Execute();
            }
            
        }

        /// <summary>
        /// Loads one transfer in two queries: the first returns the header and the second returns
        /// its lines with names and parts. An ID of zero does nothing, and a header query that
        /// returns no rows shows "noRecords".
        /// </summary>
        private void Load(int selectedID)
        {

            if (selectedID == 0)
            {
                return;
            }
            IdeaBulkSql _Bulk = new IdeaBulkSql();
            if (_Bulk.OpenConnection(false))
            {
                // Header columns by index are 0 Date, 1 FROM name, 2 TO name, 3 ID, 4
                // TransferGuid, 5 Status, 6 TOBranchID and 7 FromBranchID. The assignments below
                // rely on this order.
                _Bulk.Get(String.Format("SELECT {0}, (SELECT Branches.BranchName FROM Branches WHERE ID = FromBranchID) AS [FROM] ,(SELECT Branches.BranchName FROM Branches WHERE ID = TOBranchID) AS [TO], ID , TransferGuid, Status, TOBranchID, FromBranchID FROM BranchTransfers WHERE ID={1}", IdeaAdo.FormatSelectDateTime("Date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS), selectedID));
                // Line Parts falls back to the item's Parts when the stored line has none.
                // LoadedID carries the line's own ID for later updates and deletes.
                _Bulk.Get(String.Format("SELECT Name, BranchTransferItems.ID LoadedID, ItemID, BranchTransferItems.SalesPrice, ExpiryDate, Packs, Units, AverageCost, Isnull(BranchTransferItems.Parts, Items.Parts) Parts FROM Items Inner Join BranchTransferItems ON Items.ID=BranchTransferItems.ItemID Where BranchTransferID={0}", selectedID));

                _Bulk.Results += (s, e) =>
                {
                    if (!e.Result.IsSuccessful)
                        return;
                    if (e.Result.Gets[0].Table.Rows.Count == 0)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => msg.MessageBox(TranslateExtension.Translate("noRecords"))));
                        return;
                    }

                    // Both IDs are recorded before the UI update, so the edit save, the print
                    // methods and the delete tracking all refer to this transfer.
                    loadedTransferID = selectedID;
                    this.selectedID = selectedID;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        WindowStatus = 2;

                        SearchButton.Visibility = Visibility.Collapsed;

                        this.FromBranch._ID = e.Result.Gets[0].Table.Rows[0][7].ToString().ToInt();
                        this.FromBranch._Text = e.Result.Gets[0].Table.Rows[0][1].ToString();
                        this.ToBranch._ID = e.Result.Gets[0].Table.Rows[0][6].ToString().ToInt();
                        this.ToBranch._Text = e.Result.Gets[0].Table.Rows[0][2].ToString();
                        Numbertxt._Text = e.Result.Gets[0].Table.Rows[0][4].ToString();
                        // The loaded number and date are kept in Tag so Exit_Click can tell
                        // whether the user changed them.
                        Numbertxt.Tag = Numbertxt._Text;
                        Datetxt._Text = e.Result.Gets[0].Table.Rows[0][0].ToString();
                        Datetxt.Tag = Datetxt._Text;

                        Numbertxt._IsReadOnly = Datetxt._IsReadOnly = true;

                        ItemsGrid._InitializeEdit(e.Result.Gets[1].Table, false, false, 200);

                        ToBranch._ButtonVisibility = Visibility.Hidden;
                        //Add initial rows status
                        foreach (DataRow row in ItemsGrid._dataSource.Rows)
                        {
                            // Every loaded row is marked Unchanged, so only rows edited afterwards
                            // become Modified and only those are written back.
                            row.AcceptChanges();
                        }
                       
                        ItemsGrid.IsReadOnly = true;
                        Status = int.Parse(e.Result.Gets[0].Table.Rows[0]["Status"].ToString());
                        // Only status 0 can be edited. Every status gets the label and print
                        // buttons.
                        if (Status == 0)
                        {
                            EditButton.Visibility = Visibility.Visible;
                        }

                        printlabelButton.Visibility = Visibility.Visible;
                        PrintButton.Visibility = PrintReceiptButton.Visibility = Visibility.Visible;
                        findButton.Visibility = NewButton.Visibility = Visibility.Collapsed;


                        
                      
                    }));
                };

                _Bulk.Execute();
            }
        }

        /// <summary>
        /// Previews the transfer using the BranchTransfer.tml template and the reports printer.
        /// Nothing happens unless a transfer is loaded.
        /// </summary>
        void Print_Click(object sender, RoutedEventArgs e)
        {
            if (loadedTransferID == 0)
            {
                return;
            }
            IdeaTemplatePrinting printer = new IdeaTemplatePrinting(5, 3, 1, 1, null, "Segoe UI", 12, 2, 10);
            if (!(printer.InitTemplate("BranchTransfer.tml", "main")))
            {
                msg.MessageBox("Template BranchTransfer.tml read error", 10);
                return;
            }

            printer.SingleData("<TransferID>", loadedTransferID == 0 ? savedTransferID.ToString() : loadedTransferID.ToString());
            printer.SingleData("<FromBranch>", this.FromBranch._Text);
            printer.SingleData("<ToBranch>", this.ToBranch._Text);
            printer.SingleData("<Date>", this.Datetxt._Text);
            printer.SingleData("<CostValue>", CostValue._Text);
            printer.SingleData("<SalesValue>", SalesValue._Text);
            // Rows with no item, or item "0", are removed from the grid's own data source. Every
            // other row gets its month/year expiry in dt before the selected columns are passed to
            // the template.
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                string itemId = ItemsGrid._GetCellValue(i, "ItemID");
                if (String.IsNullOrEmpty(itemId) || itemId == "0")
                {
                    ItemsGrid._dataSource.Rows.RemoveAt(i);
                }
                else
                {
                    DateTime dt;
                    if (DateTime.TryParse(ItemsGrid._GetCellValue(i, "ExpiryDate"), out dt))
                    {
                        ItemsGrid._SetCellValue(i, "dt", dt.ToString("MM/yyyy"));
                    }
                }
            }
            // Column indices map to ItemID, name, qnt text, sales price, dt and salesValue, in the
            // order of the template markers.
            printer.InitData(new string[] { "<ItemID>", "<ItemName>", "<Qnt>", "<SalesPrice>", "<ExpiryDate>", "<LineSales>" }, ItemsGrid._dataSource.DataTableSelectColumns(new int[] { 0, 1, 13, 2, 14, 9 }));
            printer._PrinterToUse = Settings.ReportsPrinter;
            printer.Preview();

        }

        /// <summary>
        /// Enters edit mode (3). The number, date and grid are unlocked, the last grid row is
        /// selected, and print buttons stay hidden until the transfer is reloaded.
        /// </summary>
        void Edit_Click(object sender, RoutedEventArgs e)
        {
            WindowStatus = 3;
            (sender as Button).Visibility = Visibility.Collapsed;
            ToBranch.Visibility = Visibility.Visible;
            Numbertxt._IsReadOnly = Datetxt._IsReadOnly = ItemsGrid.IsReadOnly = false;
            ItemsGrid._SelectedRow = ItemsGrid._Rows - 1;
            printlabelButton.Visibility = PrintButton.Visibility = PrintReceiptButton.Visibility = Visibility.Collapsed;
            ItemsGrid.Focus();
          

        }

      

        /// <summary>
        /// In search mode, picking a destination only sets a filter. Otherwise it opens an empty
        /// grid for entry with the cursor in the first cell.
        /// </summary>
        private void ToBranch__OnAfterSelect(int SelectedID)
        {
            if (WindowStatus == 1)
            {
                return;
            }
            ItemsGrid.IsReadOnly = false;
            ItemsGrid._InitializeEdit(null, false, false, 200);
            ItemsGrid._MoveTextBox(0, 0);
            ItemsGrid.Focus();
      

        }

        /// <summary>
        /// Prints a receipt only for a transfer whose stored Status is 1. The flag starts true, and
        /// the result handler clears it when the status query returns 1.
        /// </summary>
        private void PrintReceiptButton_Click(object sender, RoutedEventArgs e)
        {
            bool CantPrintBeforeDispatch = true;
            if (loadedTransferID == 0)
            {
                return;
            }
            IdeaBulkSql bulk = new IdeaBulkSql(true, true);
            if (bulk.OpenConnection(false))
            {
                bulk.Get(String.Format("SELECT Status FROM BranchTransfers WHERE ID={0}", loadedTransferID));
                msg.PleasewaitShow((q) =>
                {
                    bulk.Results += (s, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            Engines.InvokeIfRequired(this.Dispatcher, () =>
                            {
                                MessageBox.Show(e1.Result.LastErrorMessage);
                            });
                        }
                        else
                        {
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                Engines.InvokeIfRequired(this.Dispatcher, () =>
                                {
                                    if (e1.Result.Gets[0].Table.Rows[0]["Status"].ToInt() == 1)
                                    {
                                        CantPrintBeforeDispatch = false;
                                    }

                                });

                            }
                        }
                    };


                    // The receipt goes ahead only if the flag is false when the check below runs.
                    // Otherwise "CantPrintBeforeDispatch" is shown.
                    bulk.Execute("", "", false, true, false, null, "", 0);
                }, (q) => { });

            }

            if (CantPrintBeforeDispatch)
            {
                msg.MessageBox(TranslateExtension.Translate("CantPrintBeforeDispatch"), 10);
                return;
            }

            IdeaTemplatePrintingReceipt printer = new IdeaTemplatePrintingReceipt(0);
            if (!(printer.InitTemplate("BranchTransferReceipt.tml", new List<string>() { "Main" })))
            {
                msg.MessageBox("Template BranchTransfer.tml read error", 10);
                return;
            }

            printer.SingleData("<TransferID>", loadedTransferID == 0 ? savedTransferID.ToString() : loadedTransferID.ToString());
            printer.SingleData("<FromBranch>", this.FromBranch._Text);
            printer.SingleData("<ToBranch>", this.ToBranch._Text);
            printer.SingleData("<Date>", this.Datetxt._Text);
            printer.SingleData("<CostValue>", CostValue._Text);
            printer.SingleData("<SalesValue>", SalesValue._Text);
            printer.SingleData("<PrintTime>", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            // Grid rows are removed and dt is filled in the same way as in Print_Click, before the
            // same column selection is passed to the receipt table.
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                string itemId = ItemsGrid._GetCellValue(i, "ItemID");
                if (String.IsNullOrEmpty(itemId) || itemId == "0")
                {
                    ItemsGrid._dataSource.Rows.RemoveAt(i);
                }
                else
                {
                    DateTime dt;
                    if (DateTime.TryParse(ItemsGrid._GetCellValue(i, "ExpiryDate"), out dt))
                    {
                        ItemsGrid._SetCellValue(i, "dt", dt.ToString("MM/yyyy"));
                    }
                }
            }
            printer.TableData(new string[] { "<ItemID>", "<ItemName>", "<Qnt>", "<SalesPrice>", "<ExpiryDate>", "<LineTotalAfterDiscount>" }, ItemsGrid._dataSource.DataTableSelectColumns(new int[] { 0, 1, 13, 2, 14, 9 }));
            printer._PrinterToUse = Settings.ReceiptPrinter;
            // Running in the IDE, or holding Left Shift, shows a preview instead of sending the
            // receipt to the receipt printer.
            if (Engines.IsRunningInIde || Keyboard.IsKeyDown(Key.LeftShift))
            {
                printer.preview();
            }
            else
            {
                printer.print();
            }


        }

        /// <summary>
        /// Opens the transfers report as another child window on the main window's canvas.
        /// </summary>
        void BranchTransfersReport_Click(object sender, RoutedEventArgs e)
        {
            var windw = new BranchTransfersReport();
            (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(windw);
        }

        /// <summary>
        /// Enters new mode (4). The transfer number is the first six characters of a short GUID in
        /// upper case, and the date is the logical date as dd/MM/yyyy. Adding rows later moves the
        /// mode to 12.
        /// </summary>
        void New_Click(object sender, RoutedEventArgs e)
        {
            WindowStatus = 4;
            (sender as Button).Visibility = Visibility.Collapsed;
            ToBranch._ButtonVisibility = Visibility.Visible;
            Numbertxt._Text = Engines.GetGuidShort().ToUpper().Substring(0, 6);
            Datetxt._Text = IdeaSettings.LogicalTime.ToString("dd/MM/yyyy");
            SearchButton.Visibility = Visibility.Hidden;
            ToBranch.Focus();
        }
    }
}
