/*
 * Sends an open transfer out of the current branch. underProcess_Click lists the transfers from
 * this branch that still have Status=0 and lets the user pick one. Load then fills the header
 * fields and the item grid for that transfer. SaveButton_Click builds one batch: a stock-out
 * ItemWork and an itemsWork update for each row, the Status=1 update, a Commit, and reads of Work
 * and of the transfer. The fields selectedID and TOBranchID are set while choosing and loading,
 * and the save reads them, which is why the save button appears only after Load succeeds.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
    public partial class BranchTransfer2 : IdeaMdiChild
    {
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// ID of the transfer picked in the selector; 0 means nothing is loaded, so
        /// ExitButton_Click closes without asking, and SaveButton_Click puts this ID in its status
        /// update.
        /// </summary>
        int selectedID = 0;
        /// <summary>
        /// Destination branch taken from the header row in Load and passed to every ItemWork call
        /// during the save.
        /// </summary>
        int TOBranchID = 0;

        public BranchTransfer2()
        {
            InitializeComponent();

            //Save when F10 is pressed 
            this.PreviewKeyDown += (s1, e1) =>
            {
                // F10 arrives in WPF as Key.System because it activates the menu, so both keys are
                // checked; the visibility test keeps the shortcut inert until Load has shown the
                // save button.
                if ((e1.Key == Key.F10 || e1.Key == Key.System) && SaveButton.Visibility == Visibility.Visible)
                    SaveButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            };

            //Preparing Inputter
            ItemsGrid._HeaderRowHeight = 54;
            // The second argument is the column name that _GetCellValue uses in SaveButton_Click,
            // and it matches the column aliases selected in Load, so the two must stay in step.
            ItemsGrid._AddColumn("code", "ItemID", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            ItemsGrid._AddColumn("itemName", "ItemName", 190, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 90, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            ItemsGrid._AddColumn("packs", "Packs", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            ItemsGrid._AddColumn("units", "Units", 60, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);           
            ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            // AverageCost and Parts get a width of 0 but stay in the grid, because the save loop
            // reads them for each row.
            ItemsGrid._AddColumn("AverageCost", "AverageCost", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap);
            
            Loaded += (s2, e2) =>
            {         
            };
        }

        /// <summary>
        /// Lists open transfers (Status=0) whose FromBranchID is the current branch, newest ID
        /// first, and loads the one the user picks.
        /// </summary>
        private void underProcess_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql();

            if (_Bulk.OpenConnection())
            {
                _Bulk.Get($@"SELECT {IdeaAdo.FormatSelectDateTime("Date")} TransferDate, (SELECT Branches.BranchName FROM Branches WHERE ID = FromBranchID) AS [FromBranch] ,(SELECT Branches.BranchName  FROM Branches WHERE ID = TOBranchID) AS [ToBranch], SalesValue, ID  FROM BranchTransfers WHERE Status=0 and FromBranchID={Settings.BranchCurrent.ID} Order By ID Desc");

                // The Results handler is attached inside the wait callback before Execute runs, so
                // it is in place when the batch completes.
                msg.PleasewaitShow(q =>
                {
                    _Bulk.Results += (s, e2) =>
                    {
                        if (e2.Result.IsSuccessful)
                        {
                            // Grid and dialog work is sent through Dispatcher.BeginInvoke because
                            // the results handler may not run on the UI thread.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (e2.Result.Gets[0].Table.Rows.Count == 0)
                                {
                                    msg.MessageBox("noRecords".Translate());
                                    return;
                                }

                                // Selector writes the chosen ID straight into the selectedID field
                                // through its out parameter.
                                msg.Selector(e2.Result.Gets[0].Table, "selectTransfer", new List<string>() { "transferDate", "fromBranch", "toBranch", "salesValue", "id" },
                                    new List<TextAlignment>() { TextAlignment.Center, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center, TextAlignment.Center }, 4, 0, out selectedID, out string dbname, "fromBranch");

                                // Only a positive ID counts as a choice; any other value leaves
                                // the form as it was.
                                if (selectedID > 0)
                                    Load(selectedID);
                            }));
                        }
                    };

                    _Bulk.Execute();
                });
            }
            else
                msg.MessageBox("Failed To Connect To Server");
        }

        /// <summary>
        /// Runs two queries in one batch: Gets[0] is the transfer header and Gets[1] is its items.
        /// Parts falls back to Items.Parts when the transfer row has none.
        /// </summary>
        private void Load(int selectedID)
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql();

            if (_Bulk.OpenConnection())
            {
                _Bulk.Get("SELECT Date, (SELECT Branches.BranchName FROM Branches WHERE ID = FromBranchID) AS [FROM], (SELECT Branches.BranchName  FROM Branches WHERE ID = TOBranchID) AS [TO], ID, " +
                    "TransferGuid, TOBranchID, Isnull(LastEditUserID, -1) LastEditUserID, Isnull(LastEditEmplyeeID, -1) LastEditEmplyeeID FROM BranchTransfers WHERE ID =" + selectedID.ToString());
                _Bulk.Get($"SELECT Name ItemName, BranchTransferItems.ID, ItemID, BranchTransferItems.SalesPrice, ExpiryDate, Packs, Units, BranchTransferItems.AverageCost, Isnull(BranchTransferItems.Parts, Items.Parts) Parts FROM Items Inner Join " +
                    $"BranchTransferItems on Items.ID=BranchTransferItems.ItemID Where BranchTransferID={selectedID}");

                msg.PleasewaitShow(q =>
                {
                    _Bulk.Results += (s, e) =>
                    {
                        if (!e.Result.IsSuccessful)
                            return;

                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // If the header query returns no row, a message is shown and the
                            // fields, grid and buttons stay as they were.
                            if (e.Result.Gets[0].Table.Rows.Count == 0)
                            {
                                msg.MessageBox("noRecords".Translate());
                                return;
                            }

                            TOBranchID = e.Result.Gets[0].Table.Rows[0]["TOBranchID"].ToInt();
                            // Positions 0 to 3 follow the first query's column order: Date, FROM,
                            // TO, ID.
                            Datetxt.Text = e.Result.Gets[0].Table.Rows[0][0].ToString();
                            FromBrancetxt.Text = e.Result.Gets[0].Table.Rows[0][1].ToString();
                            ToBrancetxt.Text = e.Result.Gets[0].Table.Rows[0][2].ToString();
                            Numbertxt.Text = e.Result.Gets[0].Table.Rows[0][3].ToString();
                            ItemsGrid._DataSource = e.Result.Gets[1].Table;
                            // Hiding the pick button and showing Save stops a second load from
                            // mixing transfers and turns on the F10 shortcut.
                            TrPbutton.Visibility = Visibility.Hidden;
                            SaveButton.Visibility = Visibility.Visible;
                        }));
                    };

                    _Bulk.Execute();
                });
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!msg.Confirm("wouldYouLikeToSave".Translate()))
                return;

            // A result of -1 means no employee was identified, so the save stops before any SQL is
            // queued.
            int appLoginId = Functions.GetEmployeeID();

            if (appLoginId == -1)
                return;

            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true);

            // Saving needs the item cache, because each row is looked up through ItemsLoader.
            if (ItemsLoader.IsLoaded)
            {
                // With an empty grid the window just closes; the transfer keeps Status=0.
                if (ItemsGrid._Rows > 0)
                {
                    if (_Bulk.OpenConnection())
                    {
                        // Collects item IDs with a trailing comma, such as "5,9,". The Work query
                        // later removes the last character with Substring.
                        string itemsIdForWork = "";

                        for (int r = 0; r < ItemsGrid._Rows; r++)
                        {
                            ItemClass itemInfo;
                            ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(r, "ItemID"), false, out itemInfo, false);
                            // The two ItemWork calls differ only in the expiry date. A row whose
                            // ExpiryDate does not parse as a date, such as an empty cell, uses the
                            // overload without a date.
                            if (DateTime.TryParse(ItemsGrid._GetCellValue(r, "ExpiryDate"), out DateTime expiryDate))
                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, int.Parse(ItemsGrid._GetCellValue(r, "ItemID")), int.Parse(ItemsGrid._GetCellValue(r, "Packs")),
                                        int.Parse(ItemsGrid._GetCellValue(r, "Units")), double.Parse(ItemsGrid._GetCellValue(r, "SalesPrice")), double.Parse(ItemsGrid._GetCellValue(r, "AverageCost")),
                                        ItemOperations.branchTransferOut, ItemsGrid._GetCellValue(r, "Parts").ToInt(), expiryDate, true, TOBranchID, appLoginId);
                            else
                                Functions.ItemWork(_Bulk, Functions.StockInOrOut.Out, Settings.DefaultStore, int.Parse(ItemsGrid._GetCellValue(r, "ItemID")), int.Parse(ItemsGrid._GetCellValue(r, "Packs")),
                                       int.Parse(ItemsGrid._GetCellValue(r, "Units")), double.Parse(ItemsGrid._GetCellValue(r, "SalesPrice")), double.Parse(ItemsGrid._GetCellValue(r, "AverageCost")),
                                       ItemOperations.branchTransferOut, ItemsGrid._GetCellValue(r, "Parts").ToInt(), true, TOBranchID, appLoginId);

                            itemsIdForWork += $"{itemInfo.ID},";
                            // Queued with Then after the ItemWork call for this row, so each item
                            // gets its itemsWork update in the same batch.
                            _Bulk.Then("Update itemsWork set ReOrderDateRank='<LocalTime>', ReOrderVisible=1, ReorderDifficult=0 Where ItemID=" + int.Parse(ItemsGrid._GetCellValue(r, "ItemID")));
                        }

                        // Status=1 takes the transfer out of the Status=0 list that
                        // underProcess_Click shows, so it cannot be picked again.
                        _Bulk.Exec($"Update BranchTransfers set LastEditEmplyeeID={(appLoginId == -1 ? "Null" : appLoginId.ToString())}, Status=1 Where ID={selectedID}");

                        msg.PleasewaitShow(q =>
                        {
                            _Bulk.Results += (s, e2) =>
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // An aborted batch shows a message, but the window still
                                    // closes after the checks below.
                                    if (e2.Result.Abort)
                                        msg.MessageBox("bulkOperationExecutedBefore".Translate());

                                    // When item IDs were collected, the Work query is the last Get
                                    // in the batch, so Gets[Count-1] is its table; rows from it
                                    // update the local cache and are announced to the other
                                    // sessions.
                                    if (e2.Result.IsSuccessful && itemsIdForWork.Length > 0 && e2.Result.Gets[e2.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                    {
                                        CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                        // The table is serialized to JSON and announced with the
                                        // "works" prefix, along with the current branch's login
                                        // name.
                                        string RowWorks = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table) ?? "";
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + RowWorks, Settings.BranchCurrent.LoginName);
                                    }

                                    Close();
                                }));
                            };

                            // The Work query is queued after Commit, so it comes after the stock
                            // changes in the batch and is the last Get the handler reads.
                            _Bulk.Commit();

                            //Get work to send to other staffs
                            if (itemsIdForWork.Length > 0)
                                _Bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")",
                                    "");

                            // The last argument is the grid row count with a floor of 20: 7 rows
                            // pass 20, and 35 rows pass 35.
                            _Bulk.Execute($"Select Id From BranchTransfers Where Status=1 AND ID={selectedID}", "", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                        });
                    }
                }
                else
                {
                    Close();
                }
            }
            else
                msg.MessageBox("itemsWasNotLoadedRestartApplication");
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // With no transfer selected there is nothing to lose, so the window closes without a
            // prompt.
            if (selectedID == 0)
            {
                Close();
                return;
            }

            if (msg.Confirm("exitWithoutSaving".Translate(), false))
                Close();
        }
    }
}
