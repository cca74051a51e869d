/*
 * Lets the current branch receive a transfer sent to it by another branch, then post the received
 * stock. The constructor sets up the item grid and inserts missing itemswork rows.
 * underProcess_Click lists transfers at status 1 addressed to this branch and passes the chosen ID
 * to Load. Load fills the header fields, the grid, _GUID and FromBranchID. Button_Click needs
 * selectedID, _GUID and FromBranchID to have been set first: it queues one batch that sets the
 * transfer to status 2, books each grid row into stock and records the GUID, then closes the
 * window. PrintLabel_Click copies the grid rows into a label window.
 */
using System;
using System.Data;
using Privemex.Framework;
using Newtonsoft.Json;
using System.Windows;
using System.Globalization;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Fly
{
    public partial class BranchTransfer3 : IdeaMdiChild
    {
        /// <summary>
        /// Text form of the loaded transfer's GUID. Button_Click writes it into _Transactions and
        /// uses it to match the transfer again when the batch aborts.
        /// </summary>
        string _GUID;
        /// <summary>
        /// ID of the transfer picked in the selector. Button_Click uses it when it sets the status
        /// to 2.
        /// </summary>
        int selectedID;
        /// <summary>
        /// Sending branch of the loaded transfer, passed to every ItemWork call.
        /// </summary>
        int FromBranchID;
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Stays -1 unless a PIN was entered in Button_Click, and is passed to ItemWork in either
        /// case.
        /// </summary>
        int pinNumber = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public BranchTransfer3()
        {
            InitializeComponent();

            ItemsGrid._AddColumn("Code", "ItemID", 90, ColumnDataTypesEnum.String, TextAlignment.Center);
            ItemsGrid._AddColumn("ItemName", "ItemName", 250, ColumnDataTypesEnum.String, TextAlignment.Left);
            ItemsGrid._AddColumn("SalesPrice", "SalesPrice", 90, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("Packs", "Packs", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("Units", "Units", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("ExpiryDate", "ExpiryDate", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center);
            // AverageCost and Parts get zero width, so they are hidden but remain in the grid's
            // data, where Button_Click and the label code read them.
            ItemsGrid._AddColumn("AverageCost", "AverageCost", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);

            IdeaBulkSql _Bulk = new IdeaBulkSql(true, true, true, "BranchTransfer3-ItemsWork");
            if (_Bulk.OpenConnection())
            {
                // Adds an itemswork row for every Items id that has none yet, so the per-item
                // itemswork updates in Button_Click have a row to change.
                _Bulk.Exec("[Work]" + "INSERT INTO itemswork (itemID) " + "SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + @"..Items" + " WHERE ID NOT IN (SELECT itemID FROM itemswork)", "", "");
                // The results handler is empty, so the outcome of this seeding is not checked.
                _Bulk.Results += (object s1, ResultsEventArgs e1) => { };
                _Bulk.Execute();
            }
        }

        private void underProcess_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, false);
            if (_Bulk.OpenConnection())
            {
                // Filled only by the results callback below. If it is still null when the wait
                // dialog returns, the method stops without showing a selector.
                DataTable pendingDT = null;
                _Bulk.Get("SELECT " +
                    IdeaAdo.FormatSelectDateTime("Date", DateTimeFormatEnum.yyyy_mm_dd) + " date, " +
                    "(SELECT Branches.BranchName FROM Branches WHERE ID = FromBranchID) AS [fromBranch] ," +
                    "(SELECT Branches.BranchName " +
                    " FROM Branches WHERE ID = TOBranchID) AS toBranch, ID " +
                    " FROM BranchTransfers WHERE Status=1 and TOBranchID = " + Settings.BranchCurrent.ID +
                    " Order By ID DESC");
                new IdeaMessage().PleasewaitShow(q =>
                {
                    _Bulk.Results += (object s, ResultsEventArgs e2) =>
                    {
                        if (e2.Result.IsSuccessful)
                        {
                            Dispatcher.BeginInvoke((Action)delegate ()
                            {
                                // An empty result only shows a message, so pendingDT stays null
                                // and the method returns.
                                if (e2.Result.Gets[0].Table.Rows.Count > 0)
                                {
                                    pendingDT = e2.Result.Gets[0].Table;
                                }
                                else
                                {
                                    new IdeaMessage().MessageBox("noRecords".Translate(), 10);
                                }

                            }, new object[] { });
                        }
                    };
                    _Bulk.Execute();
                }, q => { });

                if (pendingDT == null)
                {
                    return;
                }

                // Reset before the selector so that a cancelled selection, which leaves -1 or 0,
                // fails the check below and Load is not called.
                selectedID = -1;
                new IdeaMessage().Selector(pendingDT, "Select Transction",
                    new List<string> { "date", "fromBranch", "toBranch", "ID" },
                    new List<TextAlignment> { TextAlignment.Center, TextAlignment.Left, TextAlignment.Left, TextAlignment.Center },
                    3, 0, out selectedID, out _, "fromBranch");

                if (selectedID > 0)
                {

                    Load(selectedID);
                }

            }
        }

        void Load(int selectedID)
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, false);
            if (_Bulk.OpenConnection())
            {
                // The first query returns the transfer header and the second its items. Load reads
                // the results as Gets[0] and Gets[1] in that order. GUID is cast to nvarchar so it
                // comes back as plain text.
                _Bulk.Get($"SELECT Date, (SELECT Branches.BranchName FROM Branches WHERE ID=FromBranchID) AS [FROM], (SELECT Branches.BranchName FROM Branches WHERE ID=TOBranchID) AS [TO], ID, TransferGuid, FromBranchID, CostValue, SalesValue, Cast(GUID As nVarchar(40)) GUID FROM BranchTransfers WHERE ID={selectedID}");
                // Parts falls back to the Items value when the transfer row has none.
                _Bulk.Get($"SELECT Name ItemName, BranchTransferItems.ID, ItemID, BranchTransferItems.SalesPrice, ExpiryDate, Packs, Units, BranchTransferItems.AverageCost, Isnull(BranchTransferItems.Parts, Items.Parts) Parts FROM Items Inner Join BranchTransferItems on Items.ID=BranchTransferItems.ItemID where BranchTransferID={selectedID}");
                new IdeaMessage().PleasewaitShow(q =>
                {
                    _Bulk.Results += delegate (object s, ResultsEventArgs e)
                    {
                        if (!e.Result.IsSuccessful)
                            return;

                        Dispatcher.BeginInvoke((Action)delegate
                        {
                            // No header row means the ID matched nothing. The grid and fields are
                            // then left as they were.
                            if (e.Result.Gets[0].Table.Rows.Count == 0)
                            {
                                msg.MessageBox("noRecords".Translate());
                                return;
                            }

                            _GUID = e.Result.Gets[0].Table.Rows[0]["GUID"].ToString();
                            FromBranchID = e.Result.Gets[0].Table.Rows[0]["FromBranchID"].ToInt();
                            // These four use column positions 0 to 3, which match Date, FROM, TO
                            // and ID in the header query. Reordering the SELECT would break them.
                            Datetxt.Text = e.Result.Gets[0].Table.Rows[0][0].ToString();
                            FromBrancetxt.Text = e.Result.Gets[0].Table.Rows[0][1].ToString();
                            ToBrancetxt.Text = e.Result.Gets[0].Table.Rows[0][2].ToString();
                            Numbertxt.Text = e.Result.Gets[0].Table.Rows[0][3].ToString();
                            SalesValue._Text = e.Result.Gets[0].Table.Rows[0]["SalesValue"].ToDouble().ToString("0.000");
                            CostValue._Text = e.Result.Gets[0].Table.Rows[0]["CostValue"].ToDouble().ToString("0.000");
                            ItemsGrid._DataSource = e.Result.Gets[1].Table;
                            TrPbutton.Visibility = System.Windows.Visibility.Hidden;
                        });
                    };
                    _Bulk.Execute();
                }, q =>
                {
                });

            }
            else
            {
                new IdeaMessage().MessageBox("Faild To Connect To Server");
            }
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true, "BranchTransfer3-Save");
            // The items cache must be loaded, because the save loop calls TryGetItem to get each
            // item's Parts.
            if (ItemsLoader.IsLoaded)
            {
                // With an empty grid, nothing is saved and the window just closes.
                if (ItemsGrid._Rows > 0)
                {
                    // Declining this first confirm leads to a second confirm that closes the
                    // window without saving.
                    if (new IdeaMessage().Confirm("متاكد من اتمام عمليه التحويل واضافه الارصده من الفرع الراسل", true))
                    {
                        // With PINs enabled, employee data must exist and a PIN must be entered.
                        // Cancelling the PIN window, which returns -1, stops the save.
                        if (Settings.UsePinNumber)
                        {
                            if (ItemsLoader.EmpData.Rows.Count > 0)
                            {
                                PinWindow pinWindow = new PinWindow();
                                pinWindow.Owner = Application.Current.MainWindow;
                                pinWindow.ShowDialog();
                                if (pinWindow.pinNumber != -1)
                                {
                                    this.pinNumber = pinWindow.pinNumber;
                                }
                                else { return; }
                            }
                            else
                            {
                                msg.MessageBox("لا يوجد بيانات موظفين");
                                return;
                            }
                        }

                        if (_Bulk.OpenConnection())
                        {
                            string itemsIdForWork = "";
                            // Statements are only queued here. Nothing runs until Commit and
                            // Execute are called inside the wait dialog.
                            _Bulk.Exec(string.Format("Update BranchTransfers Set Status=2 Where ID={0}", selectedID));
                            for (int i = 0; i < ItemsGrid._Rows; i++)
                            {
                                ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(i, "ItemID"), false, out ItemClass it);
                                // The quantity in packs is packs plus units divided by the item's
                                // Parts. For example, 2 packs and 5 units with Parts 10 gives 2.5.
                                // It is written with invariant culture so the SQL always uses a
                                // dot as the decimal separator.
                                double q = double.Parse(ItemsGrid._GetCellValue(i, "Packs")) + (double.Parse(ItemsGrid._GetCellValue(i, "Units")) / it.Parts);
                                _Bulk.Exec(string.Format("Update Itemswork set ReorderVisible=1, AverageCost=dbo.GetItemNewAverageCost2({0}, {1}, {2}, 0), DateModified='<LocalTime>' " + "Where itemID={3}"
                                    , it.ID, q.ToString(CultureInfo.InvariantCulture), double.Parse(ItemsGrid._GetCellValue(i, "AverageCost")).ToString(CultureInfo.InvariantCulture), it.ID));
                                // The overload is chosen by whether the grid's expiry text parses:
                                // a parsed date is passed on, otherwise the overload without a
                                // date is used.
                                if (DateTime.TryParse(ItemsGrid._GetCellValue(i, "ExpiryDate"), out DateTime expiryDate))
                                {
                                    Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemsGrid._GetCellValue(i, "ItemID")), int.Parse(ItemsGrid._GetCellValue(i, "Packs")), int.Parse(ItemsGrid._GetCellValue(i, "Units")), double.Parse(ItemsGrid._GetCellValue(i, "SalesPrice")), double.Parse(ItemsGrid._GetCellValue(i, "AverageCost")), ItemOperations.branchTransferIn, ItemsGrid._GetCellValue(i, "Parts").ToInt(), expiryDate, true, FromBranchID, pinNumber);
                                }
                                else
                                {
                                    Functions.ItemWork(_Bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemsGrid._GetCellValue(i, "ItemID")), int.Parse(ItemsGrid._GetCellValue(i, "Packs")), int.Parse(ItemsGrid._GetCellValue(i, "Units")), double.Parse(ItemsGrid._GetCellValue(i, "SalesPrice")), double.Parse(ItemsGrid._GetCellValue(i, "AverageCost")), ItemOperations.branchTransferIn, ItemsGrid._GetCellValue(i, "Parts").ToInt(), true, FromBranchID, pinNumber);
                                }
                                // Builds a comma list of item IDs with a trailing comma, for
                                // example "12,40,". The Work query after Commit uses it with the
                                // last comma removed.
                                itemsIdForWork += $"{it.ID},";
                            }
                            // Records the transfer GUID. The query passed to Execute reads this
                            // GUID back.
                            _Bulk.Exec("Insert Into _Transactions (GUID) Values ('" + _GUID + "')");

                            new IdeaMessage().PleasewaitShow(q =>
                            {
                                _Bulk.Results += (object s, ResultsEventArgs e2) =>
                                {
                                    Engines.InvokeIfRequired(Dispatcher, () =>
                                    {
                                        // On abort, the batch is reset and only the status update
                                        // is run again, this time matched by GUID rather than by
                                        // ID, and a message is shown.
                                        if (e2.Result.Abort)
                                        {
                                            _Bulk.Reset();
                                            _Bulk.Exec("Update BranchTransfers Set Status=2 Where GUID='" + _GUID + "'");
                                            _Bulk.Execute();
                                            new IdeaMessage().MessageBox("bulkOperationExecutedBefore".Translate());
                                        }

                                        // When the items list is not empty, the Work query is the
                                        // last Get queued, so the last result table holds the
                                        // fresh Work rows. They update the local cache and are
                                        // announced as JSON under this branch's login name.
                                        if (e2.Result.IsSuccessful && itemsIdForWork.Length > 0)
                                        {
                                            CacheHandler.UpdateWorkLoader(e2.Result.Gets[e2.Result.Gets.Count - 1].Table);
                                            string j = JsonConvert.SerializeObject(e2.Result.Gets[e2.Result.Gets.Count - 1].Table) ?? "";
                                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + j, Settings.BranchCurrent.LoginName);
                                        }

                                        // The window closes after every result, whether it
                                        // succeeded, failed or aborted.
                                        Close();
                                    });
                                };

                                // Commit comes after all the Exec calls and before the Work Get is
                                // queued.
                                _Bulk.Commit();
                                if (itemsIdForWork.Length > 0)
                                {
                                    _Bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) " + "Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                                }
                                // The last argument grows with the size of the transfer: below 20
                                // rows it is 30, otherwise it is twice the row count, so 50 rows
                                // gives 100.
                                _Bulk.Execute("Select GUID From _Transactions Where GUID='" + _GUID + "'", "", false, false, false, null, "", ItemsGrid._Rows < 20 ? 30 : ItemsGrid._Rows * 2);

                            }, q => { });
                        }
                    }
                    else
                    {
                        if (new IdeaMessage().Confirm("هل تريد الخروج بدون حفظ", false))
                        {
                            Close();
                        }
                    }
                }
                else
                {
                    Close();
                }
            }
            else
            {
                new IdeaMessage().MessageBox("items data not loaded ...");
            }
        }

        private void PrintLabel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no rows there is nothing to print, and no label window is opened.
            if(ItemsGrid._Rows == 0)
            {
                return;
            }

            var labelBag = new Fly.windows.LabalBag();
            // Clears whatever rows the new label window starts with, so it holds only this
            // transfer's items.
            labelBag.ItemsGrid._dataSource.Rows.Clear();
            for(int i = 0; i < ItemsGrid._DataSource.Rows.Count; i++)
            {
                var row = ItemsGrid._DataSource.Rows[i];
                // Rows with an empty ItemID are skipped. They would also fail the int.Parse below.
                if(row["ItemID"].ToString() != "")
                {
                    // The position of each value must match the label grid's column order. The
                    // seventh value is the item ID plus 100000, so item 57 gives 100057.
                    labelBag.ItemsGrid.AddDataWithNewRow(new object[]
                    {
                                row["Packs"],
                                row["ItemName"],
                                row["ExpiryDate"],
                                row["ItemID"],
                                "",
                                "",
                                int.Parse(row["ItemID"].ToString()) + 100000,
                                row["SalesPrice"],
                                "",
                                "",
                                "",
                                "",
                                "",
                                ""
                    });
                }
            }
            labelBag.ShowDialog();
        }

    }
}
