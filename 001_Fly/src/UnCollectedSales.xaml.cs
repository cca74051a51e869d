/*
 * Lists sales still waiting to be collected and records their collection. loadData runs two
 * queries, one for unpaid cash tickets and one for uncollected separate-cashier credit rows, and
 * fills the Tickets grid on the UI thread with the credit rows first, keeping the selected row by
 * its GUID. The Finalize and Cards buttons capture the selected row's GUID and open a modal
 * dialog. While it is open, _collectionDialogOpen turns any requested reload into the
 * _reloadDataRequired flag. FinalizeTicket finds the row again by that GUID and writes the
 * collection using the payment fields, which must be set before it runs.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    //	Sales menu -> UnCollected Sales
    public partial class UnCollectedSales : ICanAcceptCardPayments
    {

        /// <summary>
        /// Written into PosTickets.PaymentAccountID by FinalizeTicket; the Finalize button sets it
        /// to the shift cash account.
        /// </summary>
        public int _paymentAccountID { get; set; }
        public int _paymentCardID { get; set; }
        /// <summary>
        /// Always a magnitude: the direction of the cash movement comes from collectSign in
        /// FinalizeTicket, and zero skips the cash update entirely.
        /// </summary>
        public double _paymentInCashAmount { get; set; }
        /// <summary>
        /// Stored in PosTickets multiplied by collectSign; zero skips the card movement.
        /// </summary>
        public double _paymentByCardAmount{ get; set; }
        public int _collectionEmployeeID { get; set; }
        /// <summary>
        /// GUID captured when a collection dialog opens; FinalizeTicket finds the row by this value
        /// rather than by index, and resets it to "" after queuing its writes.
        /// </summary>
        private string _selectedRowTicketGUID { get; set; }
        /// <summary>
        /// While true, loadData only raises _reloadDataRequired instead of replacing the rows, so
        /// the grid under the open dialog keeps its rows.
        /// </summary>
        private bool _collectionDialogOpen { get; set; }
        /// <summary>
        /// Set by a reload deferred during a dialog and consumed by ReloadAfterCollection when
        /// nothing was collected.
        /// </summary>
        private bool _reloadDataRequired { get; set; }
        IdeaMessage msg = new IdeaMessage();
        public int SortingNUM = 1;

    /// <summary>
    /// Constructor
    /// </summary>
    public UnCollectedSales()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("unCollectedSales"); // MainWindow brings this window to the front by this title
        
            // Add Columns
            Tickets._AddColumn("id", "Id", 60, ColumnDataTypesEnum.String, TextAlignment.Center);
            Tickets._AddColumn("customerName", "CustomerName", 200, ColumnDataTypesEnum.String, TextAlignment.Left, true);

            Tickets._AddColumn("time", "DateTime", 100, ColumnDataTypesEnum.String, TextAlignment.Center);
            // Zero-width columns such as GUID, CustomerType and CustomerID hold values that
            // FinalizeTicket and the selection restore read back by column name.
            Tickets._AddColumn("guid", "GUID", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            Tickets._AddColumn("salesType", "SalesType", 100, ColumnDataTypesEnum.String, TextAlignment.Center);
            
            Tickets._AddColumn("expectedCash", "ExpectedCash", 100, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, new SolidColorBrush(IdeaSettings.ThemeCurrent.AccentColor2));
            Tickets._AddColumn("type", "Type", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            
            Tickets._AddColumn("customerType", "CustomerType", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            Tickets._AddColumn("customerID", "CustomerID", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            Tickets._AddColumn("timeStamp", "TimeStamp", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            Tickets._AddColumn("soldBy", "SoldBy", 160, ColumnDataTypesEnum.String, TextAlignment.Right);

            // A double click is routed through the Finalize button, so both paths run the same
            // collection code.
            Tickets.MouseDoubleClick += Tickets_MouseDoubleClick;
            // Data loads on Loaded rather than in the constructor, once the grid exists on screen.
            Loaded += UnCollectedSales_Loaded;
        }
        void UnCollectedSales_Loaded(object sender, RoutedEventArgs e)
        {
            Tickets.MinRowHeight = 48;

            //Load
            loadData();

            // refesh data when fire is raised
            _RefreshData = () => loadData();
        }

        //	Private
        private void loadData()
        {
            // Deferred reload: ReloadAfterCollection runs it after the dialog closes if nothing
            // was collected.
            if (_collectionDialogOpen)
            {
                _reloadDataRequired = true;
                return;
            }

            var Sql = new IdeaBulkSql(true);
            if (Sql.OpenConnection())
            {
                // Query
                Sql.Get(@"Select PosTickets.Id Id, PosTickets.GUID, Total-PaidByVouchers ExpectedCash, CustomerType, SalesReturn, zTime, CustomerID, Customers.Name CustomerName, Employees.Name SoldBy From Employees Right Join (Customers Right Join PosTickets On Customers.Id=PosTickets.CustomerID) ON Employees.ID=PosTickets.PinNumber Where Collected=0 and CustomerType=5 and Delivered IS Null Order By PosTickets.ID DESC");
                // Queued second, so its rows arrive as Gets[1]; CustomerType is the constant 2,
                // which sends these rows to FinalizeTicket's credit branch.
                Sql.Get(@"Select TicketID Id, PosSeparateCashierCredit.GUID, Amount ExpectedCash, 2 CustomerType, Case When Amount>=0 Then 1 Else 2 End, PosSeparateCashierCredit.DateModified zTime, PosSeparateCashierCredit.CustomerID, Customers.Name CustomerName, Employees.Name SoldBy From Employees Right Join (Customers Right Join (PosSeparateCashierCredit Inner Join PosTickets On TicketID=PosTickets.ID) On Customers.ID=PosSeparateCashierCredit.CustomerID) ON Employees.ID=PosTickets.PinNumber Where PosSeparateCashierCredit.Collected=0 Order By PosSeparateCashierCredit.ID DESC");
                // The handler is attached before Execute; Gets follow the order of the Get calls,
                // with Gets[0] holding cash tickets and Gets[1] holding credit rows.
                Sql.Results += (s2, e2) => {
                    // OK
                    if (e2.Result.IsSuccessful)
                    {
						//	Synchronize UI
						Engines.InvokeIfRequired(Dispatcher,() => {
                            // Stays "" on an empty grid, so no row matches and selectedRowId
                            // remains 0, selecting the first row.
                            var guid = "";
                            var selectedRowId = 0;

							// Not Empty
							if (Tickets._Rows > 0)
							{
								// Keep Selected Row Position
								guid = Tickets._GetCellValue(Tickets._SelectedRow, "GUID");
							}
							// New Rows
							Tickets._Rows = e2.Result.Gets[0].Table.Rows.Count + e2.Result.Gets[1].Table.Rows.Count;
                            // Shared by both loops. With 2 credit and 3 cash rows, _Rows is 5:
                            // rows 0–1 are credit and rows 2–4 are cash.
                            int rowIndex = 0;
                            var time = DateTime.Now;

                            foreach (DataRow row in e2.Result.Gets[1].Table.Rows)
                            {
                                time = Convert.ToDateTime(row["zTime"].ToString());
                                Tickets._SetCellValue(rowIndex, "Id", row["Id"].ToString());
                                // Date and time go on two lines of one cell.
                                Tickets._SetCellValue(rowIndex, "DateTime", string.Format("{0:yyyy/MM/dd}\n{1:HH:mm:ss}", time, time));
                                Tickets._SetCellValue(rowIndex, "GUID", row["GUID"].ToString());
                                // Remembers where the previously selected ticket landed in the
                                // rebuilt grid.
                                if (row["GUID"].ToString().CompareTo(guid)==0) selectedRowId = rowIndex;
                                Tickets._SetCellValue(rowIndex, "SalesType", "credit".Translate());
                                
                                Tickets._SetCellValue(rowIndex, "ExpectedCash", row["ExpectedCash"].ToString());

                                Tickets._SetCellValue(rowIndex, "CustomerID", row["CustomerID"].ToString());
                                Tickets._SetCellValue(rowIndex, "CustomerName", row["CustomerName"].ToString());
                                Tickets._SetCellValue(rowIndex, "CustomerType", row["CustomerType"].ToString());
                                // Unix time of zTime, kept in a hidden numeric column.
                                Tickets._SetCellValue(rowIndex, "TimeStamp", time.ToUnixTimeStamp().ToString());
                                Tickets._SetCellValue(rowIndex, "SoldBy", row["SoldBy"].ToString());
                                rowIndex++;
                            }
                            // Cash tickets come from the first query, where ExpectedCash is
                            // Total-PaidByVouchers; for example, Total 50 with 20 paid by vouchers
                            // gives 30.
                            foreach (DataRow row in e2.Result.Gets[0].Table.Rows)
                            {
                                time = Convert.ToDateTime(row["zTime"].ToString());
                                Tickets._SetCellValue(rowIndex, "Id", row["Id"].ToString());
                                Tickets._SetCellValue(rowIndex, "DateTime", string.Format("{0:yyyy/MM/dd}\n{1:HH:mm:ss}", time, time));
                                Tickets._SetCellValue(rowIndex, "GUID", row["GUID"].ToString());
                                if (row["GUID"].ToString().CompareTo(guid) == 0) selectedRowId = rowIndex;
                                Tickets._SetCellValue(rowIndex, "SalesType", "cash".Translate());

                                Tickets._SetCellValue(rowIndex, "ExpectedCash", row["ExpectedCash"].ToString());
                                
                                Tickets._SetCellValue(rowIndex, "CustomerID", row["CustomerID"].ToString());
                                Tickets._SetCellValue(rowIndex, "CustomerName", row["CustomerName"].ToString());
                                Tickets._SetCellValue(rowIndex, "CustomerType", row["CustomerType"].ToString());
                                Tickets._SetCellValue(rowIndex, "TimeStamp", time.ToUnixTimeStamp().ToString());
                                Tickets._SetCellValue(rowIndex, "SoldBy", row["SoldBy"].ToString());
                                rowIndex++;
                            }
                            // Reselects the previous ticket, or row 0 if its GUID is no longer
                            // listed.
                            Tickets._SelectedRow = selectedRowId;
                        }, DispatcherPriority.Normal);
					}
				};
                // Runs both queued queries; the rows reach the grid only through the Results
                // handler above.
                Sql.Execute("", "", false, true, false, null, "", 20);
            } else {
                // Without a database connection the window cannot list anything, so it closes.
                Close();
            }

        }

        //	Tickets Grid -> Double Mouse Click
        private void Tickets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled stops it from bubbling further before the Finalize click
            // is raised.
            e.Handled = true;
            //  Emulate Clock From Finalize Button
            if (sender != null) FinalizeButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        //	Exit Button -> Click
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Queues and executes the database writes for the row whose GUID is in
        /// _selectedRowTicketGUID, using the payment fields set beforehand; cash tickets
        /// (CustomerType "5") and credit rows take separate branches.
        /// </summary>
        public void FinalizeTicket()
        {
            var Sql1 = new IdeaBulkSql(true, false, true, "UnCollectedSalesEnd");
            // If several rows share the GUID, the last one wins; -1 means the ticket is no longer
            // in the grid, and nothing is written.
            int index = -1;
            for (int i = 0; i < Tickets._Rows; i++)
            {
                if (Tickets._GetCellValue(i, "GUID") == _selectedRowTicketGUID)
                    index = i;
            }

            if (index == -1)
                return;

            // If some rows are highlighted
            if (Tickets != null && Tickets.SelectedItems != null && Tickets.SelectedItems.Count == 1)
            {
                // A negative expected amount flips every movement: for -15, collectSign is -1, a
                // card amount of 10 is stored as -10, and the cash and card updates go Out.
                int collectSign = 1;
                if (Tickets._GetCellValue(index, "expectedCash").ToDouble() < 0)
                    collectSign = -1;

                if (Sql1.OpenConnection(false))
                {
                    // The results are not used; the writes only have to be executed.
                    Sql1.Results += (s3, e3) => { };
                    // "5" marks rows from the cash-ticket query, and every other value is treated
                    // as a credit row.
                    if (Tickets._GetCellValue(index, "CustomerType") == "5")
                    {
                        #region customerType == 5 

                        // Moves the ticket to CustomerType 1 and marks it collected.
                        // PaidByCustomer and xPaid are the expected amount minus any delivery
                        // charge (30 with a charge of 5 gives 25). The Collected=0 guard makes a
                        // repeated run update nothing.
                        Sql1.Exec("Update PosTickets set CustomerType=1"
                                  + ", Collected=1"
                                  + $", CollectionEmployeeID={_collectionEmployeeID}"
                                  + $", PaidByCustomer={Tickets._GetCellValue(index, "expectedCash")}-Isnull(DeliveryChargeValue, 0)"
                                  + $", xPaid={Tickets._GetCellValue(index, "expectedCash")}-Isnull(DeliveryChargeValue, 0)"
                                  + $", PaymentAccountID={_paymentAccountID}"
                                  + $", PaymentCardID={_paymentCardID}"
                                  + $", PaymentByCardAmount={collectSign * _paymentByCardAmount}"
                                  + $" Where GUID='{Tickets._GetCellValue(index, "GUID")}' And Collected=0", "");

                        // Update Cash In & Cards Ids
                        if (_paymentInCashAmount != 0)
                            Functions.UpdateCash(Sql1, Settings.ShiftCashUpdateInAccountNo, _paymentInCashAmount, (int)CashOperations.SeparateCashierCollectionForCash, Users.CurrentUser.Id, Tickets._GetCellValue(index, "CustomerId").ToInt(), _collectionEmployeeID, InOrOut: collectSign == 1 ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, TicketID: Tickets._GetCellValue(index, "ID"));

                        // Card movements are recorded against the chosen card with the same
                        // operation type as the cash branch.
                        if (_paymentByCardAmount != 0)
                            Functions.UpdateCards(Sql1, _paymentCardID, _paymentByCardAmount, (int)CashOperations.SeparateCashierCollectionForCash, Users.CurrentUser.Id, Tickets._GetCellValue(index, "CustomerId").ToInt(), _collectionEmployeeID, InOrOut: collectSign == 1 ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, TicketID: Tickets._GetCellValue(index, "ID"));

                        // Execute
                        Sql1.Execute("Select Id From PosTickets Where GUID='" + Tickets._GetCellValue(index, "GUID") + "' And Collected=1");
                        _selectedRowTicketGUID = "";
                        return;

                        #endregion
                    }
                    else
                    {
                        // Credit path: updates the ticket whose GUID matches the credit row's
                        // GUID, with no Collected guard, then marks the credit row collected in a
                        // separate statement.
                        Sql1.Exec($"Update posTickets Set PaidByCustomer={Tickets._GetCellValue(index, "expectedCash")}-Isnull(DeliveryChargeValue, 0), xPaid={Tickets._GetCellValue(index, "expectedCash")}-Isnull(DeliveryChargeValue, 0), PaymentAccountID={_paymentAccountID}, PaymentCardID={_paymentCardID}, PaymentByCardAmount={collectSign * _paymentByCardAmount}, CollectionEmployeeID={_collectionEmployeeID} Where GUID='{Tickets._GetCellValue(index, "GUID")}'", "");
                        Sql1.Exec("Update PosSeparateCashierCredit Set Collected=1 Where GUID='" + Tickets._GetCellValue(index, "GUID") + "' And Collected=0", "");
                        // The same cash and card bookkeeping follows, but tagged as a credit
                        // collection.
                        if (_paymentInCashAmount != 0)
                            Functions.UpdateCash(Sql1, Settings.ShiftCashUpdateInAccountNo, _paymentInCashAmount, (int)CashOperations.SeparateCashierCollectionForCredit, Users.CurrentUser.Id, Tickets._GetCellValue(index, "CustomerId").ToInt(), _collectionEmployeeID, InOrOut: collectSign == 1 ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, TicketID: Tickets._GetCellValue(index, "ID"));
                        if (_paymentByCardAmount != 0)
                            Functions.UpdateCards(Sql1, _paymentCardID, _paymentByCardAmount, (int)CashOperations.SeparateCashierCollectionForCredit, Users.CurrentUser.Id, Tickets._GetCellValue(index, "CustomerId").ToInt(), _collectionEmployeeID, InOrOut: collectSign == 1 ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, TicketID: Tickets._GetCellValue(index, "ID"));
                    

                        // Executes the queued updates and movements, ending with a query for the
                        // now-collected credit row.
                        Sql1.Execute("Select Id From PosSeparateCashierCredit Where GUID='" + Tickets._GetCellValue(index, "GUID") + "' And Collected=1");
                        _selectedRowTicketGUID = "";
                        return;
                    }
                    
                }
            }
        }

        #region Buttons

        //  Finalize Button (and double click on a ticket) -> the whole expected amount collected in cash
        private void FinalizeButton_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid there is no selected row to read.
            if (Tickets._Rows == 0)
                return;

            // -1 means no collecting employee was chosen, so the method returns before the dialog
            // or the cash drawer opens.
            var employeeId = Functions.GetCollectionEmployeeID();
            if (employeeId == -1)
                return;

            // Rounds to two decimals through a string round trip, for example 12.3456 → "12.35" →
            // 12.35.
            double expectedCash = Tickets._GetCellValue(Tickets._SelectedRow, "expectedCash").ToDouble().ToString("0.00").ToDouble();
            var collectDialog = new CollectSale { Owner = Application.Current.MainWindow };
            collectDialog.TotalTextbox.Text = expectedCash.ToString(IdeaSettings.NumberFormat);

            // Captured before the modal opens, because FinalizeTicket locates the row by this GUID
            // afterwards.
            _selectedRowTicketGUID = Tickets._GetCellValue(Tickets._SelectedRow, "GUID");
            _collectionDialogOpen = true;

            // The drawer opens before the dialog is shown.
            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
            collectDialog.ShowDialog();
            // Cleared right after the modal returns so that later loadData calls replace rows
            // again.
            _collectionDialogOpen = false;
            if (!collectDialog.Cancel)
            {
                // The Finalize path records the whole amount as cash. Math.Abs is used because
                // FinalizeTicket reapplies the sign, so -15 becomes 15 cash going Out.
                _paymentAccountID = Settings.ShiftCashUpdateInAccountNo;
                _paymentCardID = 0;
                _paymentByCardAmount = 0;
                _paymentInCashAmount = Math.Abs(expectedCash);
                _collectionEmployeeID = employeeId;
                FinalizeTicket();
            }
            // Called on cancel too, so a reload deferred while the dialog was open still happens.
            ReloadAfterCollection(!collectDialog.Cancel);
        }

        /// <summary>
        /// Card collection: the PosCards dialog receives this window as _ref, the employee and the
        /// rounded amount due; FinalizeTicket is not called from this handler.
        /// </summary>
        private void CardsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Tickets._Rows == 0)
                return;

            var employeeId = Functions.GetCollectionEmployeeID();
            if (employeeId == -1)
                return;

            var cardsDialog = new PosCards
            {
                _ref = this,
                _collectionEmployeeID = employeeId,
                _mustCollect = Tickets._GetCellValue(Tickets._SelectedRow, "expectedCash").ToDouble().ToString("0.00").ToDouble()
            };

            _selectedRowTicketGUID = Tickets._GetCellValue(Tickets._SelectedRow, "GUID");
            _collectionDialogOpen = true;

            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
            var r = cardsDialog.ShowDialog();
            _collectionDialogOpen = false;
            // ShowDialog returns a nullable bool, and only an explicit true counts as collected.
            ReloadAfterCollection(r != null && r == true);
        }

        // after a collection dialog: the tickets again when one was collected, or when the list changed while it was open
        private void ReloadAfterCollection(bool collected)
        {
            // After a collection the list always reloads, behind a please-wait message.
            if (collected)
            {
                msg.PleasewaitShow(
                    (a) =>
                    {
                        loadData();
                    },
                    (a) => { });
            }
            else
            {
                // Without a collection, reload only when a refresh was deferred during the dialog.
                if (_reloadDataRequired)
                {
                    msg.PleasewaitShow(
                        (a) =>
                        {
                            loadData();
                        },
                        (a) => { });
                    // Reset so that the next cancelled dialog does not reload again.
                    _reloadDataRequired = false;
                }
            }
        }

        private void PrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            // Continue ONLY if there is an item selected in Grid
            if (Tickets.SelectedIndex > -1 && Tickets.SelectedItem != null)
            {
                // Prints the receipt for the ticket Id in the selected row, using the configured
                // sales receipt template.
                Printing.SalesReceipt(Tickets._GetCellValue(Tickets._SelectedRow, "Id").ToLong(), Settings.SalesReceiptTemplate);
            }
        }
        #endregion
    }
}
