/*
 * Receives a pending stock transfer between two stores. Find lists transfers not yet received and
 * loads the chosen one's header and lines into the grid, with cost and sales totals. Receive, also
 * reachable with F5, asks for confirmation and an employee. It then queues in one IdeaBulkSql
 * batch the update that marks the transfer received, plus an out movement from the source store
 * and an in movement to the target store for each line. After the batch succeeds, it pushes the
 * reloaded Work rows for the touched items into the cache and announces them. loadedTransferID and
 * creationUserID are filled by LoadTransfer and read by Receive.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for StoreTransferReceive.xaml
    /// </summary>
    public partial class StoreTransferReceive : IdeaMdiChild
    {
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Both stay zero until LoadTransfer succeeds. creationUserID is the transfer's creator and
        /// is charged with the outgoing movement.
        /// </summary>
        int loadedTransferID, creationUserID;
        public StoreTransferReceive()
        {
            InitializeComponent();
            Loaded += (s1, e1) =>
            {
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    FindButton.Focus();
                }, System.Windows.Threading.DispatcherPriority.Normal);
                PreviewKeyDown += delegate (object s, KeyEventArgs e)
                {
                    // F5 is marked handled even while Receive is hidden, so the key never reaches
                    // other handlers on this window.
                    if (e.Key == Key.F5)
                    {
                        if (ReceiveButton.Visibility == System.Windows.Visibility.Visible)
                        {
                            ReceiveButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        }
                        e.Handled = true;
                    }
                };
            };

            ItemsGrid._AddColumn("itemID", "ItemID", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("itemName", "Name", 300, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("units", "Units", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // Parts and AverageCost are zero-width hidden columns that exist only to feed the two
            // calculated columns below.
            ItemsGrid._AddColumn("", "Parts", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("", "AverageCost", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // Example: AverageCost 10, Packs 2, Units 3, Parts 3 gives 10 × (2 + 1) = 30.
            ItemsGrid._AddCalculatedColumn("costValue", "CostValue", "AverageCost*(Packs+Units/Parts)", 70, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            ItemsGrid._AddCalculatedColumn("salesValue", "SalesValue", "SalesPrice*(Packs+Units/Parts)", 70, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
        }
        private void LoadTransfer(int TransferID)
        {
            IdeaBulkSql getValues = new IdeaBulkSql();
            if (getValues.OpenConnection())
            {
                // Results come back in queue order, so Gets[0] is this header row and Gets[1] is
                // the line query below.
                getValues.Get($"Select TransferCode, zDate, FromId, ToId, xMemo, CostTotal, SalesTotal, IsReceived, UserID From Transfers Where ID={TransferID}");
                // CostPrice is aliased AverageCost and Items.Parts to Parts so the table matches
                // the grid's hidden columns that the calculated columns read.
                getValues.Get($"Select ItemId, Items.Name, Packs, Units, Items.Parts Parts, TransferedItems.SalesPrice, TransferedItems.CostPrice AverageCost, ExpiryDate, LineMemo " +
                "From Items Inner Join TransferedItems On Items.ID=TransferedItems.ItemID Where TransferID="
                + TransferID);
                msg.PleasewaitShow((a) =>
                {
                    // The handler is attached before Execute so the results of this batch are
                    // caught.
                    getValues.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        // On failure the grid stays empty and Receive stays hidden. Find was
                        // already collapsed before this call, so the window cannot load another
                        // transfer.
                        if (!e1.Result.IsSuccessful)
                        {
                            msg.MessageBox(TranslateExtension.Translate("errorLoading"), (int)MessageTypes.ErrorOK);
                            return;
                        }
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            // Assumes the header query returned a row for the id chosen in the
                            // selector.
                            DataRow info = e1.Result.Gets[0].Table.Rows[0];
                            loadedTransferID = TransferID;
                            creationUserID = info["UserID"].ToInt();
                            TransferCode._Text = info["TransferCode"].ToString();
                            FromStore._ID = info["FromId"].ToInt();
                            ToStore._ID = info["ToId"].ToInt();
                            // Store names come from the cached ItemsLoader.Stores table, and the
                            // first match is taken.
                            FromStore._Text = ItemsLoader.Stores.Select($"Id={info["FromId"]}")[0]["Name"].ToString();
                            ToStore._Text = ItemsLoader.Stores.Select($"Id={info["ToId"]}")[0]["Name"].ToString();
                            zMemeo.Text = info["xMemo"].ToString();
                            ItemsGrid._DataSource = e1.Result.Gets[1].Table;
                            // Totals are summed after the new table is bound, so they cover
                            // exactly the loaded lines.
                            double value = ItemsGrid._DataSource.Compute("Sum(costValue)", "").ToDouble();
                            CostValue._Text = value.ToString(IdeaSettings.NumberFormat);
                            value = ItemsGrid._DataSource.Compute("Sum(salesValue)", "").ToDouble();
                            SalesValue._Text = value.ToString(IdeaSettings.NumberFormat);
                            // Receive, and with it the F5 shortcut, only becomes available after a
                            // successful load.
                            ReceiveButton.Visibility = System.Windows.Visibility.Visible;
                            ReceiveButton.Focus();
                        }, System.Windows.Threading.DispatcherPriority.Loaded);
                    };
                    getValues.Execute();
                }, (a) => { }, null);
            }
        }
        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql findTransfer = new IdeaBulkSql();
            // Stays null when the connection or the query fails, and the method then returns
            // without showing a selector. It is read right after PleasewaitShow returns, so it
            // only holds the list if the results handler has run by then.
            DataTable resultsTable = null;
            if (findTransfer.OpenConnection())
            {
                // The translated status texts have single quotes doubled before being embedded as
                // SQL string literals. Only unreceived transfers are listed, newest first, with
                // Transfers.ID as the last column.
                findTransfer.Get("Select TransferCode, " + IdeaAdo.FormatSelectDateTime("zDate", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " transferDate" +
                ", StoresFrom.Name FromStore, StoresTo.Name ToStore" +
                ", CASE When IsReceived=1 Then '" + TranslateExtension.Translate("delivered").Replace("'", "''") +
                "' Else '" + TranslateExtension.Translate("receivePending").Replace("'", "''") + "' END ReceiveStatus, Transfers.ID " +
                "From Stores StoresTo Inner Join (Stores StoresFrom Inner Join Transfers On StoresFrom.ID=Transfers.FromID) On StoresTo.ID=Transfers.ToID Where IsReceived=0 Order By Id DESC");
                msg.PleasewaitShow((a) =>
                {
                    findTransfer.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            msg.MessageBox(TranslateExtension.Translate("errorLoading"), (int)MessageTypes.ErrorOK);
                            return;
                        }
                        resultsTable = e1.Result.Gets[0].Table;
                    };
                    findTransfer.Execute();
                }, (a) => { }, null);
            }
            if (resultsTable == null)
            {
                return;
            }
            // The selected row's int result is passed to LoadTransfer as the transfer id.
            if (msg.Selector(resultsTable, "selectTransfer"
                    , new List<string> { "transferCode", "transferDate", "fromStore", "toStore", "receiveStatus", "ID" }
                    , new List<TextAlignment> { TextAlignment.Left, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center, TextAlignment.Center }
                    , 5, 0, out int result, out string resultString, "transferCode"))
            {
                // Find is hidden for good, so one window handles a single transfer.
                FindButton.Visibility = Visibility.Collapsed;
                LoadTransfer(result);
            }
        }
        private void ExitSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ReceiveButton_Click(object sender, RoutedEventArgs e)
        {
            if (msg.Confirm(TranslateExtension.Translate("receiveConfirm")))
            {
                int receivedByEmployeeID = Functions.GetEmployeeID();
                // Cancelling the employee prompt leaves the transfer untouched because nothing has
                // been queued yet.
                if (receivedByEmployeeID == -1) { return; }

                IdeaBulkSql receiveTransfer = new IdeaBulkSql(true, false, true);
                if (receiveTransfer.OpenConnection())
                {
                    // Collects the item ids as "12,7," and drops the trailing comma before the
                    // Work query.
                    string itemsIdForWork = "";
                    //mark transfer delivered                    
                    receiveTransfer.Exec($"Update Transfers Set IsReceived=1 Where ID={loadedTransferID}");
                    for (int rc = 0; rc < ItemsGrid._Rows; rc++)
                    {
                        string itemPrice = ItemsGrid._GetCellValue(rc, "SalesPrice");
                        string itemCost = ItemsGrid._GetCellValue(rc, "AverageCost");
                        // Grid rows without an ItemID are skipped and create no stock movement.
                        if (string.IsNullOrEmpty(ItemsGrid._GetCellValue(rc, "ItemID"))) { continue; }
                        string itemId = ItemsGrid._GetCellValue(rc, "ItemID");
                        string packsUsed = ItemsGrid._GetCellValue(rc, "Packs");
                        string unitsUsed = ItemsGrid._GetCellValue(rc, "Units");
                        string Parts = ItemsGrid._GetCellValue(rc, "Parts");
                        string expire = ItemsGrid._GetCellValue(rc, "ExpiryDate");
                        if (expire != "")
                        {
                            if (DateTime.TryParse(expire, out DateTime x))
                            {
                                IdeaAdo.FormatSimpleDate(x);
                            }
                            else
                            {
                                // An unparsable expiry date puts focus back on that row and stops
                                // before Commit and Execute are reached.
                                ItemsGrid._MoveTextBox(rc, 0);
                                new IdeaMessage().MessageBox("Please Enter vaild ExpiryDate");
                                return;
                            }
                            // The same quantities, price, cost and expiry leave the source store
                            // under the creator with employee -1. They enter the target store
                            // under the receiving employee and the current user.
                            Functions.ItemWork(receiveTransfer, Functions.StockInOrOut.Out, FromStore._ID, itemId.ToInt(), packsUsed.ToInt(), unitsUsed.ToInt(), itemPrice.ToDouble(), itemCost.ToDouble(), ItemOperations.storeTransferOut, Parts.ToInt(), x, true, 0, -1, creationUserID);
                            Functions.ItemWork(receiveTransfer, Functions.StockInOrOut.In, ToStore._ID, itemId.ToInt(), packsUsed.ToInt(), unitsUsed.ToInt(), itemPrice.ToDouble(), itemCost.ToDouble(), ItemOperations.storeTransferIn, Parts.ToInt(), x, true, 0, receivedByEmployeeID, Users.CurrentUser.Id);
                        }
                        else
                        {
                            // Same pair of movements through the overload without an expiry date.
                            Functions.ItemWork(receiveTransfer, Functions.StockInOrOut.Out, FromStore._ID, itemId.ToInt(), packsUsed.ToInt(), unitsUsed.ToInt(), itemPrice.ToDouble(), itemCost.ToDouble(), ItemOperations.storeTransferOut, Parts.ToInt(), true, 0, -1, creationUserID);
                            Functions.ItemWork(receiveTransfer, Functions.StockInOrOut.In, ToStore._ID, itemId.ToInt(), packsUsed.ToInt(), unitsUsed.ToInt(), itemPrice.ToDouble(), itemCost.ToDouble(), ItemOperations.storeTransferIn, Parts.ToInt(), true, 0, receivedByEmployeeID, Users.CurrentUser.Id);
                        }
                        itemsIdForWork += itemId.ToInt() + ",";
                    }
                    msg.PleasewaitShow((a) =>
                    {
                        receiveTransfer.Results += delegate (object s1, ResultsEventArgs e1)
                        {
                            // Abort closes the window. This check does not exclude the success
                            // branch below.
                            if (e1.Result.Abort)
                            {
                                Engines.InvokeIfRequired(Dispatcher, () =>
                                {
                                    Close();
                                }, System.Windows.Threading.DispatcherPriority.Normal);
                            }
                            if (e1.Result.IsSuccessful)
                            {
                                //1. Update work cache
                                //2. Announce Changes if any
                                if (itemsIdForWork.Length > 0 && e1.Result.Gets[e1.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                {
                                    CacheHandler.UpdateWorkLoader(e1.Result.Gets[e1.Result.Gets.Count - 1].Table);

                                    // The Work rows are sent as JSON with a "works" prefix,
                                    // announced under the current branch's login name.
                                    string jsonWork = JsonConvert.SerializeObject(e1.Result.Gets[e1.Result.Gets.Count - 1].Table) ?? "";
                                    IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + jsonWork, Settings.BranchCurrent.LoginName);
                                }
                                Engines.InvokeIfRequired(Dispatcher, () =>
                                {
                                    msg.MessageBox(TranslateExtension.Translate("success"), (int)MessageTypes.ErrorOK);
                                    Close();
                                }, System.Windows.Threading.DispatcherPriority.Normal);
                            }
                        };
                        // Commit is called before the Work reload and the final Execute, so the
                        // reload comes after the stock movements in the batch.
                        receiveTransfer.Commit();
                        if (itemsIdForWork.Length > 0)
                        {
                            receiveTransfer.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS_NNN) + " ExpiryDate" +
                            ", StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                        }
                        // The check query confirms the transfer is now marked received. The last
                        // argument is the grid row count, with a floor of 20.
                        receiveTransfer.Execute($"Select Id From Transfers Where IsReceived=1 AND ID={loadedTransferID}", "", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                    }, (a) =>
                    {

                    }, null);
                }
            }
        }
    }
}
