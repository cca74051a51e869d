/*
 * Lists sales tickets still waiting for delivery or collection, and lets the user finish a ticket
 * by taking payment, change its customer or rider, print it, or send it to an external delivery
 * app. loadPending queries the tickets, works out each row's expected amount and fills the
 * PosTicket grid, whose selected row most handlers then read by column name. Ending a delivery
 * opens a PosCards dialog that gets this window as its reference. FinalizeTicket then reads the
 * _payment properties and writes the ticket update, cash and card movements and any call-center
 * status change as one bulk batch. The rider filter combo is rebuilt from the grid's distinct
 * rider names and applies a DataView row filter, and ExpectedTotal shows the sum of Expected. The
 * delivery-app calls build a JSON body by hand from the ticket, the customer and its items, and
 * send it with RestSharp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using static Privemex.Framework.TranslateExtension;
using RestSharp;
using Newtonsoft.Json;
using System.Windows.Media;
using System.Threading;
using System.Globalization;


namespace Fly
{
    public partial class PosDeliveryEnd : IdeaMdiChild, iAcceptCustomer, ICanAcceptCardPayments
    {
        /// <summary>
        /// Defines the grid columns and shows the rider and delivery-app controls only when the
        /// settings enable them.
        /// </summary>
        public PosDeliveryEnd()
        {
            InitializeComponent();

            // Column order matters: loadPending passes each row as a positional object array in
            // exactly this order, so adding, removing or moving a column means changing all three
            // AddDataWithNewRow arrays too.
            PosTicket._AddColumn("ID", "ID", 60, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            PosTicket._AddColumn("customerName", "Name", 200, ColumnDataTypesEnum.String, TextAlignment.Left, true);
            PosTicket._AddColumn("time", "DateTime", 100);
            PosTicket._AddColumn("totalAndDiscount", "TotalAndDiscount", 80);
            PosTicket._AddColumn("discount", "Discount", 0, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("afterDiscount", "AfterDiscount", 80, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("deliveryCharge", "DeliveryCharge", 60, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("rest", "TheRest", 65, ColumnDataTypesEnum.doubleNumber);
            // Expected is the amount still to be taken from the customer; EndDelivery_Click uses
            // it as the amount the payment dialog must collect, and ExpectedTotal sums it.
            PosTicket._AddColumn("expectedPay", "Expected", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, new SolidColorBrush(IdeaSettings.ThemeCurrent.AccentColor2));
            PosTicket._AddColumn("soldByAndDeliveryBoy", "SoldByAndDeliveryBoy", 160, ColumnDataTypesEnum.String, TextAlignment.Right);
            // The zero-width columns from here on hold values that the handlers read back by name
            // (CustomerID, DeliveryBoyID, CreditDelivery, SubCustomerID, DeliveryBoyName) rather
            // than values meant for reading on screen.
            PosTicket._AddColumn("CustomerID", "CustomerID", 0);
            PosTicket._AddColumn("deliveryBoyID", "DeliveryBoyID", 0, ColumnDataTypesEnum.String);
            // CreditDelivery is true for rows built from a CreditMustPay amount, and
            // FinalizeTicket uses it to choose between partial and full collection.
            PosTicket._AddColumn("", "CreditDelivery", 0, ColumnDataTypesEnum.bit);
            PosTicket._AddColumn("", "SubCustomerID", 0);
            PosTicket._AddColumn("deliveryBoyName", "DeliveryBoyName", 0, ColumnDataTypesEnum.String, TextAlignment.Right, true);

            // The rider change button and rider filter are only offered when delivery riders are
            // in use; otherwise loadPending just puts a single show-all entry in the filter.
            if (Settings.DeliveryBoysEnabled)
            {
                ChangeDeliveryPerson.Visibility = Visibility.Visible;
                DeliveryBoyFilterStack.Visibility = Visibility.Visible;
            }

            // The delivery-app button is shown only when the cloud claims grant the integration;
            // _ActivateCustomer checks the same claim before it re-sends an order.
            if (Settings.CloudUserClaims.Roboost)
                DeliveryApp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the grid on first load and reloads it whenever the window's _RefreshData event is
        /// raised.
        /// </summary>
        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            PosTicket.MinRowHeight = 48;
            // Tall rows are needed because the date, amount and seller/rider cells hold two lines
            // separated by a newline.
            loadPending();

            _RefreshData += delegate
            {
                loadPending();
            };

            PosTicket._OnRowValueChanged += delegate(int row)
            {
            };
        }

        /// <summary>
        /// Sums Expected over the rows whose Select column is true, and shows "0.00" when the grid
        /// is empty because Compute has no rows to sum.
        /// </summary>
        private void CalculateSelected()
        {
            ExpectedTotal._Text = (PosTicket._Rows == 0 ? "0.00" : PosTicket._DataSource.Compute("Sum(Expected)", "Select=True").ToString());
        }

        /// <summary>
        /// These payment values are not set anywhere in this class; EndDelivery_Click hands this
        /// window to PosCards as _ref, and FinalizeTicket reads them once payment is taken.
        /// </summary>
        public int _paymentAccountID { get; set; }

        /// <summary>
        /// Card or card account the card part of the payment is booked to; it is written to
        /// PaymentCardID and passed to Functions.UpdateCards.
        /// </summary>
        public int _paymentCardID { get; set; }

        /// <summary>
        /// Cash part of the payment; FinalizeTicket records a cash movement only when this is
        /// non-zero.
        /// </summary>
        public double _paymentInCashAmount { get; set; }

        /// <summary>
        /// Card part of the payment; it is stored with the ticket's sign and booked through
        /// Functions.UpdateCards only when non-zero.
        /// </summary>
        public double _paymentByCardAmount { get; set; }

        /// <summary>
        /// Employee recorded as having collected the money; it stays 0 when no PIN is asked for in
        /// EndDelivery_Click.
        /// </summary>
        public int _collectionEmployeeID { get; set; }

        /// <summary>
        /// Marks the selected ticket as delivered and paid, records the cash and card movements,
        /// closes any linked call-center order and removes the row from the grid. All writes are
        /// queued on one IdeaBulkSql batch and sent by the final Execute inside the please-wait
        /// window.
        /// </summary>
        public void FinalizeTicket()
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true, "DeliveryEnd");
            IdeaMessage msg = new IdeaMessage();
            // Every value here comes from the grid's selected row, so the selection must not
            // change between opening the payment dialog and this call.
            int PosID = PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToInt();

            // AfterDiscount already has vouchers subtracted for non-credit rows, so Total is the
            // amount owed before the delivery charge.
            double Total = PosTicket._GetCellValue(PosTicket._SelectedRow, "AfterDiscount").ToDouble();
            // For credit rows Expected was built as CreditMustPay + DeliveryCharge, so this gives
            // back CreditMustPay. Example: Expected 55, DeliveryCharge 15 gives 40 paid.
            double creditDeliveryPaid = (PosTicket._GetCellValue(PosTicket._SelectedRow, "Expected").ToDouble() - PosTicket._GetCellValue(PosTicket._SelectedRow, "DeliveryCharge").ToDouble());

            // Stops with a message, before anything is written, when the AfterDiscount value as
            // text equals the ticket ID as text.
            if (Total.ToString().CompareTo(PosID.ToString()) == 0)
            {
                MessageBox.Show("Something was wrong, please close the windows, re-open and try again");
                return;
            }

            // The whole batch is built and executed inside the please-wait callback; the second
            // delegate is empty.
            msg.PleasewaitShow(delegate
            {
                // If the connection cannot be opened nothing is written and the row stays in the
                // grid.
                if (_Bulk.OpenConnection())
                {
                    // Credit rows record only the credit amount as paid and set Collected to 1
                    // only when it equals the full Total. Example: credit 40 against Total 100
                    // leaves Collected=0; credit 100 sets it to 1. Other rows are recorded as
                    // fully paid at Total. In both cases the card amount takes the sign of the
                    // amount paid, so return tickets with negative totals store a negative card
                    // amount.
                    if (PosTicket._GetCellValue(PosTicket._SelectedRow, "CreditDelivery").ToBool())
                        _Bulk.Exec(string.Format("Update PosTickets Set PaidByCustomer={0}, XPaid={1}, CollectionEmployeeID={2}, Collected={3}, PaymentAccountID={4}, PaymentCardID={5}, PaymentByCardAmount={6}, Delivered=1, zEndTime='<LocalTime>' Where ID={7}",
                            creditDeliveryPaid.ToString(CultureInfo.InvariantCulture), creditDeliveryPaid.ToString(CultureInfo.InvariantCulture), _collectionEmployeeID, (creditDeliveryPaid == Total ? "1" : "0"), _paymentAccountID, _paymentCardID, ((creditDeliveryPaid < 0 ? -1 : 1) * _paymentByCardAmount).ToString(CultureInfo.InvariantCulture), PosID.ToString()));
                    else
                        _Bulk.Exec(string.Format("Update PosTickets Set PaidByCustomer={0}, XPaid={1}, CollectionEmployeeID={2}, Collected=1, PaymentAccountID={3}, PaymentCardID={4}, PaymentByCardAmount={5}, Delivered=1, zEndTime='<LocalTime>' Where ID={6}",
                            Total.ToString(CultureInfo.InvariantCulture), Total.ToString(CultureInfo.InvariantCulture), _collectionEmployeeID, _paymentAccountID, _paymentCardID, ((Total < 0 ? -1 : 1) * _paymentByCardAmount).ToString(CultureInfo.InvariantCulture), PosID.ToString())); //Fully Paid

                    //Var 1 - CallCenter Order
                    _Bulk.Get(String.Format("Select CallcenterOrderID From PosTickets Where ID={0} AND CallcenterOrderID IS NOT NULL", PosID));
                    // <LastGet>[0] refers to the CallcenterOrderID returned by the Get just above,
                    // so this update only affects a call-center order when the ticket has one.
                    _Bulk.Then("Update CallCenterTickets Set OrderStatus=4, DateEnded='<LocalTime>' Where ID=<LastGet>[0]");

                    //This part is special for those who paid in cash as there is two change dispense
                    double paymentInCash = _paymentInCashAmount;
                    // The cash movement is signed by Total, so a return with Total -50 and 50 paid
                    // in cash is booked as -50 going In.
                    if (paymentInCash != 0)
                        Functions.UpdateCash(_Bulk, Settings.ShiftCashUpdateInAccountNo, ((Total < 0 ? -1 : 1) * paymentInCash), (int)CashOperations.DeliverySalesEnd, Users.CurrentUser.Id, PosTicket._GetCellValue(PosTicket._SelectedRow, "CustomerId").ToInt(), _collectionEmployeeID, null, Functions.CashInOrOut.In, PosID.ToString());
                    // The card movement follows the same sign rule as the cash movement and is
                    // skipped when nothing was paid by card.
                    if (_paymentByCardAmount != 0)
                        Functions.UpdateCards(_Bulk, _paymentCardID, ((Total < 0 ? -1 : 1) * _paymentByCardAmount), (int)CashOperations.DeliverySalesEnd, Users.CurrentUser.Id, PosTicket._GetCellValue(PosTicket._SelectedRow, "CustomerId").ToInt(), _collectionEmployeeID, null, Functions.CashInOrOut.In, PosID.ToString());

                    // The row is removed, the rider filter refreshed and the total recomputed on
                    // the UI thread; this does not wait for or depend on the batch result.
                    Dispatcher.BeginInvoke(new Action(() =>
                            {
                                PosTicket._DeleteRow(PosTicket._SelectedRow);
                                HandleDeliveryBoysFilter();
                                ExpectedTotal._Text = (PosTicket._Rows == 0 ? "0.00" : PosTicket._DataSource.Compute("Sum(Expected)", "").ToString());
                            }));
                    // Results arrive after Execute; an aborted batch only shows the
                    // bulkOperationExecutedBefore message and skips the cache announcement.
                    _Bulk.Results += delegate(object s1, ResultsEventArgs e1)
                    {
                        if (e1.Result.Abort)
                        {
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                var message = new IdeaMessage();
                                message.MessageBox(Translate("bulkOperationExecutedBefore"), 10);
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                            return;
                        }

                        // Gets[0] is the CallcenterOrderID lookup, so the call-center loader cache
                        // is refreshed only for tickets that came from a call-center order.
                        if (e1.Result.Gets[0].HasRecords)
                        {
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*");
                        }
                    };
                    // Sends every statement queued above, passing the query that checks the ticket
                    // ended up both collected and delivered.
                    _Bulk.Execute(string.Format("Select ID From PosTickets Where ID={0} AND Collected=1 AND Delivered=1", PosID));
                }
            }, delegate //Destroy
            {}, null);
        }

        /// <summary>
        /// Reloads all open tickets from the database and rebuilds the grid, the expected total and
        /// the rider filter on the UI thread.
        /// </summary>
        private void loadPending()
        {
            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, false);
            if (_Bulk.OpenConnection())
            {
                // Tickets are included if they are uncollected with Delivered NULL for the listed
                // customer types, or uncollected with Delivered=0. CreditMustPay is read as -99991
                // when NULL, which is how the switch below tells credit-bearing rows apart.
                // Sub-customer names are appended after " - ".
                _Bulk.Get("SELECT PosTickets.ID, Customers.Name + Case When Len(SubCustomer.Name)>0 Then ' - ' + SubCustomer.Name Else '' END CustomerName, SubTotal, PosTickets.Discount, Total, PaidByCustomer, Ztime, Isnull(DeliveryBoyCard.Name, '') DeliveryBoyName, CustomerID, Isnull(DeliveryBoyId, 0) DeliveryBoyId, DeliveryChargeValue, Isnull(CreditMustPay, -99991) CreditMustPay, SubCustomer.ID SubCustomerID, CustomerType, Employees.Name SoldBy, PaidByVouchers " +
                    "FROM Employees Right Join (Customers SubCustomer Right Join (Cards DeliveryBoyCard RIGHT Join (Customers INNER JOIN PosTickets ON Customers.Id = posTickets.CustomerID) ON DeliveryBoyCard.Id=PosTickets.DeliveryBoyId) On SubCustomer.ID=PosTickets.SubCustomerID) ON Employees.ID=PosTickets.PinNumber " +
                    "WHERE ((Collected=0 AND CustomerType IN (3,4,8) AND Delivered IS NULL) OR (Collected=0 AND Delivered=0)) " +
                    "Order By ID ASC");
                // The handler runs only on success; on failure the grid keeps its previous rows.
                _Bulk.Results += (s2, e2) =>
                    {
                        if (e2.Result.IsSuccessful)
                            Engines.InvokeIfRequired(this.Dispatcher, () =>
                            {
                                // Clears existing rows so that refreshes replace the grid instead
                                // of appending to it.
                                PosTicket._Rows = 0;
                                foreach (DataRow dr in e2.Result.Gets[0].Table.Rows)
                                {
                                    string name = dr["CustomerName"].ToString();
                                    // The absolute value keeps return tickets, whose stored paid
                                    // amount is negative, from turning the Expected calculation
                                    // around.
                                    double paidByCustomer = Math.Abs(dr["PaidByCustomer"].ToDouble()); // To be compatible with returns Sales
                                    double totalSubTotal = dr["SubTotal"].ToDouble();
                                    double discount = dr["Discount"].ToDouble();
                                    double totalOrder = dr["Total"].ToDouble();
                                    double deliveryCharge = dr["DeliveryChargeValue"].ToDouble();
                                    double paidByVouchers = dr["PaidByVouchers"].ToDouble();
                                    // DateTime.Parse throws if Ztime cannot be parsed, so one bad
                                    // row stops the rest of the load inside this callback.
                                    DateTime time = DateTime.Parse(dr["Ztime"].ToString());
                                    double creditMustPay = dr["CreditMustPay"].ToDouble(); //Needed this value incase this customer has a credit to be collected first
                                    string soldBy = dr["SoldBy"].ToString();
                                    string rider = dr["DeliveryBoyName"].ToString();

                                    // Customer types not listed in either case group add no row.
                                    switch (dr["CustomerType"].ToInt())
                                    {
                                        case (int)CustomerType.HomeDelivery:
                                        case (int)CustomerType.CallcenterDelivery:
                                        case (int)CustomerType.UncollectedSales:
                                        case (int)CustomerType.CallcenterBranchCollect:
                                            // With no credit amount, Expected = paid - vouchers +
                                            // total + delivery charge. Example: paid 0, vouchers
                                            // 10, total 100, charge 15 gives 105, and
                                            // AfterDiscount shows 90. Rows with a credit amount
                                            // instead get Expected = CreditMustPay + delivery
                                            // charge, a zero paid amount and CreditDelivery true.
                                            if (dr["CreditMustPay"].ToDouble() == -99991)
                                                PosTicket.AddDataWithNewRow(new object[] { dr["ID"].ToInt(), name,
                                                                                  string.Format("{0:yyyy/MM/dd}\n{1:HH:mm:ss}", time, time),
                                                                                  string.Format("{0:0.00}\n{1:0.00}", totalSubTotal-paidByVouchers, discount),
                                                                                  discount,
                                                                                  totalOrder-paidByVouchers,
                                                                                  deliveryCharge,
                                                                                  paidByCustomer, paidByCustomer-paidByVouchers + totalOrder + deliveryCharge,
                                                                                  (soldBy.Length > 0 ? soldBy : "---") + "\n" + ((rider.Length > 0) ? rider : "---"),
                                                                                  dr["CustomerID"],
                                                                                  dr["DeliveryBoyId"].ToInt(), false, dr["SubCustomerID"].ToString(), rider
                                                                              });
                                            else
                                                PosTicket.AddDataWithNewRow(new object[] { dr["ID"].ToInt(), name,
                                                                                  string.Format("{0:yyyy/MM/dd}\n{1:HH:mm:ss}", time, time),
                                                                                  string.Format("{0:0.00}\n{1:0.00}", totalSubTotal, discount),
                                                                                  discount,
                                                                                  totalOrder,
                                                                                  deliveryCharge,
                                                                                  0, dr["CreditMustPay"].ToDouble()+deliveryCharge,
                                                                                  (soldBy.Length > 0 ? soldBy : "---") + "\n" + ((rider.Length > 0) ? rider : "---"), 
                                                                                  dr["CustomerID"],
                                                                                  dr["DeliveryBoyId"].ToInt(), true, dr["SubCustomerID"].ToString(), rider
                                                                              });
                                            break;
                                        // Credit customers always take the credit-amount layout; a
                                        // CreditMustPay read as -99991 here goes straight into
                                        // Expected.
                                        case (int)CustomerType.Credit:
                                        case (int)CustomerType.CreditInsurance:
                                            PosTicket.AddDataWithNewRow(new object[] {dr["ID"].ToInt(), name, 
                                                                                  string.Format("{0:yyyy/MM/dd}\n{1:HH:mm:ss}", time, time),
                                                                                  string.Format("{0:0.00}\n{1:0.00}", totalSubTotal, discount),
                                                                                  discount,
                                                                                  totalOrder,
                                                                                  deliveryCharge,
                                                                                  0, dr["CreditMustPay"].ToDouble()+deliveryCharge,
                                                                                  (soldBy.Length > 0 ? soldBy : "---") + "\n" + ((rider.Length > 0) ? rider : "---"), 
                                                                                  dr["CustomerID"],
                                                                                  dr["DeliveryBoyId"].ToInt(), true, dr["SubCustomerID"].ToString(), rider
                                                                              });
                                            break;
                                    } //Switch
                                } //Foreach

                                // The grid takes focus so a stray key press from a closing dialog
                                // lands on the grid and not on a button.
                                PosTicket.Focus(); //To avoid accidental buttons pressed if yet another windows poped up
                                // DataTable.Compute ignores the DefaultView row filter, so this
                                // total covers every loaded ticket even while a rider filter is
                                // applied.
                                ExpectedTotal._Text = (PosTicket._Rows == 0 ? "0.00" : PosTicket._DataSource.Compute("Sum(Expected)", "").ToDouble().ToString("0.00"));

                                //Load Rider Combo
                                if (Settings.DeliveryBoysEnabled && PosTicket._DataSource != null && PosTicket._DataSource.Rows.Count > 0)
                                {
                                    // Reapplies the current rider filter if that rider is still
                                    // present, otherwise resets the combo to the new rider list.
                                    HandleDeliveryBoysFilter();
                                }
                                else
                                {
                                    // With riders off or no tickets, the filter holds only the
                                    // show-all entry at index 0.
                                    List<string> items = new List<string>() { Translate("showAll") };
                                    DeliveryBoyFilter.ItemsSource = items;
                                    DeliveryBoyFilter.SelectedIndex = 0;
                                }

                            }, System.Windows.Threading.DispatcherPriority.Loaded);
                    };
                _Bulk.Execute("", "", false, true, false, null, "", 20);
            }
        }

        /// <summary>
        /// Rebuilds or reapplies the rider filter from the rider names currently in the grid.
        /// </summary>
        private void HandleDeliveryBoysFilter()
        {
            // Riders with empty names are skipped, and Distinct keeps one entry per name.
            List<string> items = (from row in PosTicket._DataSource.AsEnumerable() where (String.IsNullOrEmpty(row.Field<string>("DeliveryBoyName")) == false) select row.Field<string>("DeliveryBoyName")).Distinct().ToList();
            // Index 0 is always the show-all entry. A rider filter is kept only while that rider
            // still has rows; once their last ticket is finished the combo falls back to show-all.
            if (DeliveryBoyFilter.SelectedIndex > 0 && items.Exists(n => n.Equals(DeliveryBoyFilter.SelectedItem)))
            {
                // Single quotes are doubled because RowFilter uses DataColumn expression syntax,
                // where a quote would end the string literal.
                PosTicket._DataSource.DefaultView.RowFilter = string.Format("DeliveryBoyName = '{0}'", Convert.ToString(DeliveryBoyFilter.SelectedItem).Replace("'", "''"));
                PosTicket.Focus(); //To avoid accidental buttons pressed if yet another windows poped up
            }
            else
            {
                // The show-all entry is put first so that index 0 keeps meaning no filter in
                // DeliveryBoyFilter_SelectionChanged.
                items.Insert(0, Translate("showAll"));
                DeliveryBoyFilter.ItemsSource = items;
                DeliveryBoyFilter.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Starts payment for the selected ticket; FinalizeTicket runs later with the payment
        /// values filled in through _ref.
        /// </summary>
        private void EndDelivery_Click(object sender, RoutedEventArgs e)
        {
            if (PosTicket._Rows == 0)
                return;

            int employeeID = 0;

            // When a PIN is required, -1 from GetEmployeeID cancels the whole operation before the
            // drawer opens.
            if (Settings.UsePinInSalesCashCollection)
            {
                employeeID = Functions.GetEmployeeID();
                if (employeeID == -1)
                    return;
            }

            // The dialog gets this window as _ref, which is how it reaches FinalizeTicket and the
            // _payment properties.
            var payment = new PosCards();
            payment._ref = this;
            payment._collectionEmployeeID = employeeID;
            // Rounds to two decimals by formatting and parsing back. Example: 105.456 becomes
            // "105.46" and then 105.46.
            payment._mustCollect = (PosTicket._GetCellValue(PosTicket._SelectedRow, "Expected").ToDouble()).ToString("0.00").ToDouble();
            // The cash drawer is opened before the payment dialog, whatever payment method is
            // later chosen.
            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
            payment.ShowDialog();
        }

        /// <summary>
        /// Opens the telephone lookup with this window as _ref; a chosen customer comes back
        /// through _ActivateCustomer.
        /// </summary>
        private void ChangeCustomer_Click(object sender, RoutedEventArgs e)
        {
            if (PosTicket._Rows == 0)
                return;

            var wind = new CustomerFindByTel();
            wind._ref = this;
            wind.ShowDialog();
        }

        /// <summary>
        /// Moves the selected ticket to another customer in the grid and database, then, if the
        /// delivery app is enabled, re-sends the order with the new customer's details.
        /// </summary>
        public void _ActivateCustomer(int CustomerId, CustomerType customerType)
        {
            // Choosing the customer already on the ticket changes nothing.
            if (PosTicket._GetCellValue(PosTicket._SelectedRow, "CustomerID").ToInt() == CustomerId)
                return;

            IdeaMessage msg = new IdeaMessage();

            Customers.CustomerClass newCustomer;
            // The customer must exist and have at least one address, because the delivery-app
            // payload reads Addresses[0].
            if (!Customers.TryGetCustomer(CustomerId, out newCustomer))
            {
                msg.MessageBox(Translate("customerNotFound"), 10);
                return;
            }

            //Check if customer has any delivery address, if not disallow change
            if (newCustomer.Addresses.Count == 0)
            {
                new IdeaMessage().MessageBox(Translate("customerHasNoDeliveryAddress"), 10);
                return;
            }

            // The grid is updated before the database write is queued, so it shows the new
            // customer even if the update fails.
            PosTicket._SetCellValue(PosTicket._SelectedRow, "Name", newCustomer.Name);
            PosTicket._SetCellValue(PosTicket._SelectedRow, "CustomerID", CustomerId.ToString());

            string roboostItems = "";
            string skillsItems = "";

            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true);
            if (_Bulk.OpenConnection())
            {
                //Reset the ticket customer ID also to avoid changing two other subsequent windows (Delivery and Cards)
                _Bulk.Exec(string.Format("Update PosTickets Set CustomerID={0} Where Id={1}", CustomerId, PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToInt()));

                // Packs plus Units divided by Parts gives a fractional quantity. Example: 2 packs
                // and 3 units of a 6-part item gives 2.5.
                _Bulk.Get("SELECT ItemID, Name, PosItems.Salesprice, Packs+CAST(Units AS FLOAT)/PosItems.Parts QNT FROM Items Inner Join PosItems On Items.ID=PosItems.ItemID WHERE TicketID=" + PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToInt());

                // The item list is built inside the please-wait callback and the strings are
                // filled by the Results handler; the JSON below is built after this block returns.
                msg.PleasewaitShow(delegate
                {
                    _Bulk.Results += delegate(object s1, ResultsEventArgs e1)
                    {
                        if (e1.Result.IsSuccessful == false)
                        {
                            return;
                        }

                        // Each item becomes a JSON object followed by a comma; items whose name
                        // contains [SKILL] are also added to the skills list.
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            foreach (DataRow item in e1.Result.Gets[0].Table.Rows)
                            {
                                // InvariantCulture keeps a decimal point in UnitPrice and Quantity
                                // whatever the machine's regional settings; names go through
                                // Functions.JsonText before being put between quotes.
                                roboostItems += string.Format(CultureInfo.InvariantCulture, "{{\"ProductID\": \"{0}\", \"ProductName\": \"{1}\", \"UnitPrice\": {2}, \"Quantity\": {3}, \"Note\": \"\", \"IsTopPriority\": false}},", item["ItemID"], Functions.JsonText(item["Name"]), item["Salesprice"], item["QNT"]);

                                if (Engines.IsRegexMatchExists(item["Name"].ToString(), @"\[SKILL\]"))
                                    skillsItems += string.Format("{{\"Code\": \"{0}\", \"Name\": \"{1}\"}},", item["ItemID"], Functions.JsonText(item["Name"]));
                            }

                            // Removes the trailing comma so the list fits inside the JSON array
                            // brackets.
                            if (roboostItems.Length > 0)
                                roboostItems = roboostItems.Substring(0, roboostItems.Length - 1);

                            if (skillsItems.Length > 0)
                                skillsItems = skillsItems.Substring(0, skillsItems.Length - 1);
                        }
                    };
                    _Bulk.Execute();
                }, delegate(PleaseWaitWindow n) { }, null);
            }

            //Fast Food Delivery using Roboost
            if (Settings.CloudUserClaims.Roboost)
            {
                // The grid's two-line date is joined with a space so it can be parsed. On failure
                // TryParse leaves DateTime.MinValue, not the Now assigned above.
                DateTime dateTime = DateTime.Now;
                string userDateTime = PosTicket._GetCellValue(PosTicket._SelectedRow, "DateTime").Replace('\n', ' ');

                DateTime.TryParse(userDateTime, out dateTime);
                var userDate = String.Format("{0:yyyy-MM-dd}T{1:HH:mm:ss.fff}Z", dateTime, dateTime);

                // Total and BalanceDue both become AfterDiscount + DeliveryCharge. Example: 100 +
                // 15 sends 115.
                double total = PosTicket._GetCellValue(PosTicket._SelectedRow, "AfterDiscount").ToDouble();
                double deliveryCharge = PosTicket._GetCellValue(PosTicket._SelectedRow, "DeliveryCharge").ToDouble();

                // A sub-customer ID replaces the customer ID when present, while name, phones and
                // address still come from the newly chosen customer.
                var customerID = PosTicket._GetCellValue(PosTicket._SelectedRow, "CustomerID").ToInt();
                if (PosTicket._GetCellValue(PosTicket._SelectedRow, "SubCustomerID").ToInt() > 0)
                    customerID = PosTicket._GetCellValue(PosTicket._SelectedRow, "SubCustomerID").ToInt();

                // Phones are joined with " - " and the last separator is cut. Example: "111 - 222
                // - " becomes "111 - 222". No phones leaves an empty string.
                string customerTelephones = "";
                foreach (Customers.TelephoneClass tel in newCustomer.Telephones)
                {
                    customerTelephones += tel.Tel + " - ";
                }
                if (customerTelephones.Length > 0)
                    customerTelephones = customerTelephones.Substring(0, (customerTelephones.Length - 3));

                // The order ID and number are branch ID, a dash and ticket ID; coordinates, tax
                // and discount are sent as zero, and only the first address is used.
                String roboostData = "{\"APIKey\": \"" + Settings.RoboostAPIKey + "\"," +
                                     String.Format(CultureInfo.InvariantCulture, "\"ID\": \"{0}-{1}\",\"StoreCode\": \"{2}\",\"OrderNumber\":\"{3}-{4}\",\"Date\": \"{5}\",\"Total\": {6},\"BalanceDue\": {7},\"PaymentMethodID\": 1,\"Note\": \"\",\"IsTopPriority\": false,\"Discount\": 0,\"DeliveryFees\": {8},\"TaxAmount\": 0,\"DeliveryVerificationCode\": \"\",\"CallbackUrl\": \"\",\"Status\": 0,", Settings.BranchCurrent.ID, PosTicket._GetCellValue(PosTicket._SelectedRow, "ID"), Settings.BranchCurrent.ID, Settings.BranchCurrent.ID, PosTicket._GetCellValue(PosTicket._SelectedRow, "ID"), userDate, total + deliveryCharge, total + deliveryCharge, deliveryCharge) +
                                     String.Format("\"Customer\": {{\"ID\": \"{0}\",\"Name\": \"{1}\",\"Mobile\": \"{2}\",", customerID, Functions.JsonText(newCustomer.Name), Functions.JsonText(customerTelephones)) +
                                     "\"Address\": {\"Latitude\": 0,\"Longitude\": 0,\"District\": \"" + Functions.JsonText(newCustomer.Addresses[0].District) + "\",\"Street\": \"" + Functions.JsonText(newCustomer.Addresses[0].Street) + "\",\"Building\": \"" + Functions.JsonText(newCustomer.Addresses[0].Building) + "\",\"Floor\": \"" + Functions.JsonText(newCustomer.Addresses[0].Floor) + "\",\"Apartment\": \"" + Functions.JsonText(newCustomer.Addresses[0].Apartment) + "\",\"Landmark\": \"" + Functions.JsonText(newCustomer.Addresses[0].ExtraAddressInformation) + "\",\"Note\": \"\"},\"Note\": \"\"},\"Items\": [" + roboostItems + "],\"Skills\": [" + skillsItems + "]}";

                // Network and parsing errors are caught and shown, so the customer change already
                // made stays in place.
                try
                {
                    var client = new RestClient(Settings.RoboostBaseURL);
                    client.Timeout = 10000; //10 second time out...

                    // The customer change is sent with PUT to /Integration/PUT, while
                    // DeliveryApp_Click creates orders with POST to /Integration/Post.
                    var request = new RestRequest("/Integration/PUT", Method.PUT);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddParameter("application/json", roboostData, ParameterType.RequestBody);
                    IRestResponse response = client.Execute(request);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The reply is read as dynamic JSON; Success must compare equal to "true",
                        // otherwise the service's Message is shown.
                        dynamic responseResult = JsonConvert.DeserializeObject(response.Content);

                        if (responseResult["Success"] == "true")
                            msg.MessageBox(Translate("doneSuccessfully"), 10);
                        else
                            msg.MessageBox(string.Format("{0}", responseResult["Message"]), 10);
                    }
                    else
                        MessageBox.Show("ResponseStatus was not successful\n" + response.Content);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Post failed\n" + ex.Message);
                }
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the user pick a rider, saves it to the ticket and, on success, updates the rider
        /// cells of the selected row.
        /// </summary>
        private void ChangeDeliveryPerson_Click(object sender, RoutedEventArgs e)
        {
            if (PosTicket._Rows == 0)
                return;

            int retID;
            string retName;

            IdeaMessage msg = new IdeaMessage();
            IdeaBulkSql _Bulk = new IdeaBulkSql(true, false, true);
            // The selector starts on the row's current rider; cancelling it or failing to connect
            // leaves everything unchanged.
            if (msg.Selector(IdeaSettings.MasterDataSource, "DeliveryBoys", out retID, out retName, null, PosTicket._GetCellValue(PosTicket._SelectedRow, "DeliveryBoyId").ToInt()) && _Bulk.OpenConnection())
            {
                // retID and retName are captured by the result handler below, so the grid only
                // changes once the update has succeeded.
                _Bulk.Exec(string.Format("Update PosTickets Set DeliveryBoyID={0} Where ID={1}", retID, PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToInt()));
                _Bulk.Results += delegate(object s1, ResultsEventArgs e1)
                {
                    // Result handling is moved to the UI thread because it sets grid cells.
                    Dispatcher.BeginInvoke(new Action(() =>
                         {
                             if (e1.Result.IsSuccessful)
                             {
                                 PosTicket._SetCellValue(PosTicket._SelectedRow, "DeliveryBoyId", retID.ToString());
                                 PosTicket._SetCellValue(PosTicket._SelectedRow, "DeliveryBoyName", retName);
                                 // Keeps the seller line and replaces only the rider line.
                                 // Example: "seller\n---" becomes "seller\nnewRider".
                                 var soldBy = PosTicket._GetCellValue(PosTicket._SelectedRow, "SoldByAndDeliveryBoy").Split('\n');
                                 PosTicket._SetCellValue(PosTicket._SelectedRow, "SoldByAndDeliveryBoy", soldBy[0] + "\n" + retName);
                             }
                         }));
                };
                _Bulk.Execute();
            }
        }

        /// <summary>
        /// Prints a receipt only when a row is selected.
        /// </summary>
        private void PrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            if (PosTicket.SelectedIndex > -1 && PosTicket.SelectedItem != null)
                Printing.SalesReceipt(PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToLong(), Settings.SalesReceiptTemplate, "");
        }

        /// <summary>
        /// Prints the invoice of the selected row's ticket, without checking that a row is
        /// selected.
        /// </summary>
        private void PrintInvoice_Click(object sender, RoutedEventArgs e)
        {
            int ticketID = PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToInt();
            Printing.SalesInvoice(Settings.SalesInvoiceTemplate, ticketID, "");
        }

        /// <summary>
        /// Sends the selected ticket to the delivery app as a new order with its customer, first
        /// address and items.
        /// </summary>
        private void DeliveryApp_Click(object sender, RoutedEventArgs e)
        {
            if (PosTicket._Rows == 0)
                return;

            IdeaMessage msg = new IdeaMessage();

            DateTime dateTime = DateTime.Now;
            string userDateTime = PosTicket._GetCellValue(PosTicket._SelectedRow, "DateTime").Replace('\n', ' ');

            DateTime.TryParse(userDateTime, out dateTime);
            var userDate = String.Format("{0:yyyy-MM-dd}T{1:HH:mm:ss.fff}Z", dateTime, dateTime);

            double total = PosTicket._GetCellValue(PosTicket._SelectedRow, "AfterDiscount").ToDouble();
            double deliveryCharge = PosTicket._GetCellValue(PosTicket._SelectedRow, "DeliveryCharge").ToDouble();

            // The sub-customer, when present, is both the customer looked up here and the ID sent,
            // unlike _ActivateCustomer, which looks up the newly chosen customer.
            var customerID = PosTicket._GetCellValue(PosTicket._SelectedRow, "CustomerID").ToInt();
            if (PosTicket._GetCellValue(PosTicket._SelectedRow, "SubCustomerID").ToInt() > 0)
                customerID = PosTicket._GetCellValue(PosTicket._SelectedRow, "SubCustomerID").ToInt();

            // A missing customer or one without addresses stops the call before anything is sent,
            // because the payload needs Addresses[0].
            Customers.CustomerClass customer;
            if (!Customers.TryGetCustomer(customerID, out customer))
            {
                msg.MessageBox(Translate("customerNotFound"), 10);
                return;
            }

            //Check if customer has any delivery address, if not disallow change
            if (customer.Addresses.Count == 0)
            {
                msg.MessageBox(Translate("customerHasNoDeliveryAddress"), 10);
                return;
            }


            // Phones are joined with " - " and the trailing separator cut, as in
            // _ActivateCustomer.
            string customerTelephones = "";
            foreach (Customers.TelephoneClass tel in customer.Telephones)
            {
                customerTelephones += tel.Tel + " - ";
            }
            if (customerTelephones.Length > 0)
                customerTelephones = customerTelephones.Substring(0, (customerTelephones.Length - 3));

            // These are filled by the item query's Results handler; the payload below uses
            // whatever they hold when that block returns.
            string roboostItems = "";
            string skillsItems = "";

            // This batch is built with different constructor flags from the one in
            // _ActivateCustomer.
            IdeaBulkSql bulk = new IdeaBulkSql(true, true);
            if (bulk.OpenConnection())
            {
                // Same item query as in _ActivateCustomer, giving fractional quantities from packs
                // and units.
                bulk.Get("SELECT ItemID, Name, PosItems.Salesprice, Packs+CAST(Units AS FLOAT)/PosItems.Parts QNT FROM Items Inner Join PosItems On Items.ID=PosItems.ItemID WHERE TicketID=" + PosTicket._GetCellValue(PosTicket._SelectedRow, "ID").ToInt());
                // Written by the Results handler and read in the please-wait window's second
                // callback, which shows the query error.
                string lastErrorMessage = "";
                // The query runs inside the please-wait window; a failed result records its error
                // message and leaves the item strings empty.
                msg.PleasewaitShow(delegate
                {
                    bulk.Results += delegate(object s1, ResultsEventArgs e1)
                {
                    if (e1.Result.IsSuccessful == false)
                    {
                        lastErrorMessage = e1.Result.LastErrorMessage;
                        return;
                    }

                    if (e1.Result.Gets[0].Table.Rows.Count > 0)
                    {
                        foreach (DataRow item in e1.Result.Gets[0].Table.Rows)
                        {
                            roboostItems += string.Format(CultureInfo.InvariantCulture, "{{\"ProductID\": \"{0}\", \"ProductName\": \"{1}\", \"UnitPrice\": {2}, \"Quantity\": {3}, \"Note\": \"\", \"IsTopPriority\": false}},", item["ItemID"], Functions.JsonText(item["Name"]), item["Salesprice"], item["QNT"]);

                            if (Engines.IsRegexMatchExists(item["Name"].ToString(), @"\[SKILL\]"))
                                skillsItems += string.Format("{{\"Code\": \"{0}\", \"Name\": \"{1}\"}},", item["ItemID"], Functions.JsonText(item["Name"]));
                        }

                        if (roboostItems.Length > 0)
                            roboostItems = roboostItems.Substring(0, roboostItems.Length - 1);

                        if (skillsItems.Length > 0)
                            skillsItems = skillsItems.Substring(0, skillsItems.Length - 1);
                    }
                };
                    // Unlike loadPending, this Execute call passes 0 as its last argument.
                    bulk.Execute("", "", false, true, false, null, "", 0);
                }, delegate(PleaseWaitWindow q)
                {
                    // An empty message means the query succeeded and nothing is shown.
                    if (lastErrorMessage.Length>0)
                        MessageBox.Show(lastErrorMessage);

                }, null);
            }

            // Same payload layout as in _ActivateCustomer: branch-ticket IDs, Total and BalanceDue
            // of AfterDiscount plus charge, zero coordinates, tax and discount.
            String roboostData = "{\"APIKey\": \"" + Settings.RoboostAPIKey + "\"," +
                                 String.Format(CultureInfo.InvariantCulture, "\"ID\": \"{0}-{1}\",\"StoreCode\": \"{2}\",\"OrderNumber\":\"{3}-{4}\",\"Date\": \"{5}\",\"Total\": {6},\"BalanceDue\": {7},\"PaymentMethodID\": 1,\"Note\": \"\",\"IsTopPriority\": false,\"Discount\": 0,\"DeliveryFees\": {8},\"TaxAmount\": 0,\"DeliveryVerificationCode\": \"\",\"CallbackUrl\": \"\",\"Status\": 0,", Settings.BranchCurrent.ID, PosTicket._GetCellValue(PosTicket._SelectedRow, "ID"), Settings.BranchCurrent.ID, Settings.BranchCurrent.ID, PosTicket._GetCellValue(PosTicket._SelectedRow, "ID"), userDate, total + deliveryCharge, total + deliveryCharge, deliveryCharge) +
                                 String.Format("\"Customer\": {{\"ID\": \"{0}\",\"Name\": \"{1}\",\"Mobile\": \"{2}\",", customerID, Functions.JsonText(customer.Name), Functions.JsonText(customerTelephones)) +
                                 "\"Address\": {\"Latitude\": 0,\"Longitude\": 0,\"District\": \"" + Functions.JsonText(customer.Addresses[0].District) + "\",\"Street\": \"" + Functions.JsonText(customer.Addresses[0].Street) + "\",\"Building\": \"" + Functions.JsonText(customer.Addresses[0].Building) + "\",\"Floor\": \"" + Functions.JsonText(customer.Addresses[0].Floor) + "\",\"Apartment\": \"" + Functions.JsonText(customer.Addresses[0].Apartment) + "\",\"Landmark\": \"" + Functions.JsonText(customer.Addresses[0].ExtraAddressInformation) + "\",\"Note\": \"\"},\"Note\": \"\"},\"Items\": [" + roboostItems + "],\"Skills\": [" + skillsItems + "]}";

            // Errors are caught and shown in a message box; nothing in the grid or database
            // changes here either way.
            try
            {
                var client = new RestClient(Settings.RoboostBaseURL);
                client.Timeout = 10000; //10 second time out...

                // New orders are POSTed, while customer changes in _ActivateCustomer use PUT.
                var request = new RestRequest("/Integration/Post", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", roboostData, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // Success must equal "true" for the success message; any other reply shows the
                    // service's Message text.
                    dynamic responseResult = JsonConvert.DeserializeObject(response.Content);

                    if (responseResult["Success"] == "true")
                        msg.MessageBox(Translate("doneSuccessfully"), 10);
                    else
                        msg.MessageBox(string.Format("{0}", responseResult["Message"]), 10);
                }
                else
                    MessageBox.Show("ResponseStatus was not successful\n" + response.Content);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Post failed\n" + ex.Message);
            }
        }

        /// <summary>
        /// Index 0 clears the filter; any other entry shows only that rider's tickets and totals
        /// their Expected.
        /// </summary>
        private void DeliveryBoyFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no filter the whole DataTable is summed, which matches what the grid shows.
            if (DeliveryBoyFilter.SelectedIndex == 0)
            {
                PosTicket._DataSource.DefaultView.RowFilter = "";
                ExpectedTotal._Text = (PosTicket._Rows == 0 ? "0.00" : PosTicket._DataSource.Compute("Sum(Expected)", "").ToDouble().ToString("0.00"));
                PosTicket.Focus();
            }
            else
            {
                // Quotes in the rider name are doubled so the RowFilter expression stays valid.
                PosTicket._DataSource.DefaultView.RowFilter = string.Format("DeliveryBoyName = '{0}'", Convert.ToString(DeliveryBoyFilter.SelectedItem).Replace("'", "''"));
                // The filtered view is copied to a table because DataTable.Compute ignores the
                // view's RowFilter; summing the copy counts only the visible rows.
                ExpectedTotal._Text = (PosTicket._Rows == 0 ? "0.00" : PosTicket._DataSource.DefaultView.ToTable().Compute("Sum(Expected)", "").ToDouble().ToString("0.00"));
                // The first visible row is selected so the action buttons work on that rider's
                // ticket and not on a hidden row.
                if (PosTicket._Rows > 0)
                    PosTicket._SelectedRow = 0;

                PosTicket.Focus(); //To avoid accidental buttons pressed if yet another windows poped up
            }
        }
    }
}
