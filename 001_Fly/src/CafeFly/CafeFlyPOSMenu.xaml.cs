/*
 * A start-up menu that prepares the parent POS window for takeaway, home delivery, a new dine-in
 * table or an already occupied table, then closes, and that also handles receipts and payment for
 * dine-in tickets still awaiting collection. Each mode button sets the customer type, loads that
 * mode's menu ID from Settings, shows or hides the table controls, sets the service charge and
 * opens any follow-up dialog. Printing and collecting both list uncollected dine-in tickets from
 * PosTickets in a selector. When collecting, the chosen ticket's ID, table and amount due are kept
 * in fields and PosCards is shown with this window as its reference; FinalizeTicket then queues
 * the ticket update, the cash and card bookings and an occupancy check in one bulk batch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace Fly
{
    public partial class CafeFlyPOSMenu : IdeaWindow, ICanAcceptCardPayments
    {
        /// <summary>
        /// The POS window being configured; every mode button dereferences it without a check, so
        /// it must be assigned before the menu is shown.
        /// </summary>
        internal CafeFlyPOS _ref { get; set; }

        // the dine-in ticket being collected (CollectDineIn_Click) and its payment, set by PosCards
        int _collectTicketID;
        string _collectTableID;
        double _collectTotal;
        /// <summary>
        /// A zero cash or card amount makes FinalizeTicket skip that booking, while the account and
        /// card IDs are written to the ticket as they stand.
        /// </summary>
        public int _paymentAccountID { get; set; }
        public int _paymentCardID { get; set; }
        public double _paymentInCashAmount { get; set; }
        public double _paymentByCardAmount { get; set; }
        public int _collectionEmployeeID { get; set; }

        public CafeFlyPOSMenu()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel also closes the POS window when one is attached.
            if (_ref != null)
                _ref.Close();
            this.Close();
        }

        private void TakeAway_Click(object sender, RoutedEventArgs e)
        {
            _ref._CustomerType = CustomerType.Cash;
            _ref._LoadMenu(Settings.TakeawayMenuID);
            _ref.TableID.Visibility = Visibility.Collapsed;
            _ref.SelectTableButton.Visibility = Visibility.Collapsed;
            // Takeaway and delivery carry no service charge, while both dine-in modes below set it
            // to 25.
            _ref._ServiceChargePercent = 0;
            this.Close();
        }

        private void Delivery_Click(object sender, RoutedEventArgs e)
        {
            _ref.CustomerGrid.Visibility = Visibility.Visible;
            _ref._CustomerType = CustomerType.HomeDelivery;
            _ref._LoadMenu(Settings.DeliveryMenuID);
            _ref.TableID.Visibility = Visibility.Collapsed;
            _ref.SelectTableButton.Visibility = Visibility.Collapsed;
            _ref._ServiceChargePercent = 0;
            // The telephone lookup is modal, so this menu stays open behind it until the lookup is
            // closed.
            new CustomerFindByTel() { _ref = _ref }.ShowDialog();
            this.Close();
        }

        private void DineIn_Click(object sender, RoutedEventArgs e)
        {
            _ref._CustomerType = CustomerType.DineIn;
            _ref._LoadMenu(Settings.DineinMenuID);
            _ref.TableID.Visibility = Visibility.Visible;
            _ref.SelectTableButton.Visibility = Visibility.Visible;
            _ref._ServiceChargePercent = 25;
            // The menu closes before the table selector opens; OpenTable does the same setup but
            // lists occupied tables instead of free ones.
            this.Close();
            new TableSelect(TableSelect.TablesSelectorEnum.free) { _ref = _ref }.ShowDialog();
        }

        private void OpenTable_Click(object sender, RoutedEventArgs e)
        {
            _ref._CustomerType = CustomerType.DineIn;
            _ref._LoadMenu(Settings.DineinMenuID);
            _ref.TableID.Visibility = Visibility.Visible;
            _ref.SelectTableButton.Visibility = Visibility.Visible;
            _ref._ServiceChargePercent = 25;
            this.Close();
            new TableSelect(TableSelect.TablesSelectorEnum.occupied) { _ref = _ref }.ShowDialog();
        }

        private void PrintCheck_Click(object sender, RoutedEventArgs e)
        {
            // Printing needs only the picked ticket's ID and the configured receipt template.
            SelectOpenDineInTicket((id, tableID, tickets) => Printing.SalesReceipt(id, Settings.SalesReceiptTemplate));
        }

        // A dine-in ticket is saved uncollected (CafePOS.SaveTicket): pick it as PrintCheck does, take its payment through PosCards
        // (cash and cards, as UnCollectedSales and PosDeliveryEnd collect), then FinalizeTicket
        private void CollectDineIn_Click(object sender, RoutedEventArgs e)
        {
            SelectOpenDineInTicket((id, tableID, tickets) =>
            {
                var employeeId = Functions.GetCollectionEmployeeID();
                // -1 means no collecting employee was chosen, so nothing is stored and the cash
                // drawer stays shut.
                if (employeeId == -1)
                    return;

                _collectTicketID = id;
                _collectTableID = tableID;
                // The picked ID always comes from this same table, so the filter finds a row and
                // index 0 exists.
                var ticket = tickets.Select("ID=" + id)[0];
                // The amount due leaves out the part covered by vouchers, e.g. Total 120 with
                // PaidByVouchers 20 gives 100.
                _collectTotal = ticket["Total"].ToDouble() - ticket["PaidByVouchers"].ToDouble();

                IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
                // PosCards gets the due amount rounded to two decimals through a "0.00" string,
                // e.g. 99.999 becomes 100, while _collectTotal itself stays unrounded and is the
                // value FinalizeTicket writes.
                new PosCards { _ref = this, _collectionEmployeeID = employeeId, _mustCollect = _collectTotal.ToString("0.00").ToDouble() }.ShowDialog();
            });
        }

        // The uncollected dine-in tickets in a selector (columns in the order of its captions, then PaidByVouchers, which Collect
        // dine-in subtracts from the Total as UnCollectedSales does: with one row it reads the ID and
        // the table by position); picked gets the chosen ticket's ID, its table and the tickets
        private void SelectOpenDineInTicket(System.Action<int, string, System.Data.DataTable> picked)
        {
            IdeaMessage msg = new IdeaMessage();
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);

            if (bulk.OpenConnection())
            {
                // Only queued here; the query runs when Execute is called inside the please-wait
                // dialog.
                bulk.Get($"SELECT TableID, Total, ID, PaidByVouchers FROM PosTickets WHERE Collected=0 AND CustomerType={(int)CustomerType.DineIn}");

                var lastErrorMessage = "";
                // The first callback does the work; the second runs afterwards and reports any
                // error the Results handler captured.
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += ((s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful == false)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }

                        // The selector is a window, so it is shown through the Dispatcher rather
                        // than on the thread that delivered the results.
                        Engines.InvokeIfRequired(Dispatcher, () => {
                            int id;
                            string tableID;
                            // The callback is called only when the user confirms a row; cancelling
                            // the selector does nothing.
                            if (msg.Selector(e1.Result.Gets[0].Table, "selectTable", new List<string>() { "tableID", "Total", "ID" },
                                    new List<TextAlignment> { TextAlignment.Left, TextAlignment.Center, TextAlignment.Center },
                                    2, 0, out id, out tableID, "TableID") == true)
                            {
                                picked(id, tableID, e1.Result.Gets[0].Table);
                            }
                        });
                    });
                    bulk.Execute();
                },
                q =>
                {
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                });
            }
        }

        // Called by PosCards: the ticket is collected and its money booked as a cash sale's (CafePOS.SaveTicket, CustomerType.Cash);
        // its table is freed in the OccupiedTables cache once no other uncollected dine-in ticket is on it (TableSelect's rule)
        public void FinalizeTicket()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true, "CollectDineIn");
            if (bulk.OpenConnection())
            {
                // The Collected=0 condition keeps an already collected ticket from being
                // overwritten; PaidByCustomer and xPaid both receive the voucher-reduced total.
                bulk.Exec($"Update PosTickets Set Collected=1, PaidByCustomer={_collectTotal}, xPaid={_collectTotal}, CollectionEmployeeID={_collectionEmployeeID}, PaymentAccountID={_paymentAccountID}, PaymentCardID={_paymentCardID}, PaymentByCardAmount={_paymentByCardAmount}, zEndTime='<LocalTime>' Where ID={_collectTicketID} And Collected=0", "");
                // A split payment books both parts, e.g. 60 in cash and 40 by card gives one cash
                // entry and one card entry, each referencing the ticket ID.
                if (_paymentInCashAmount != 0)
                    Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, _paymentInCashAmount, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, 0, _collectionEmployeeID, null, Functions.CashInOrOut.In, _collectTicketID.ToString());
                if (_paymentByCardAmount != 0)
                    Functions.UpdateCards(bulk, _paymentCardID, _paymentByCardAmount, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, 0, _collectionEmployeeID, null, Functions.CashInOrOut.In, _collectTicketID.ToString());
                // Queued after the update, so the ticket just collected no longer matches; single
                // quotes in the table ID are doubled for the SQL literal.
                bulk.Get($"SELECT ID FROM PosTickets WHERE Collected=0 AND CustomerType={(int)CustomerType.DineIn} AND TableID='{_collectTableID.Replace("'", "''")}'");

                // A local copy of the table ID for the handler below.
                string tableName = _collectTableID;
                bulk.Results += (s1, e1) =>
                {
                    // Gets[0] is the occupancy check, the only Get in this batch; a remaining
                    // uncollected ticket, a failure or an abort leaves the table marked occupied.
                    if (!e1.Result.IsSuccessful || e1.Result.Abort || e1.Result.Gets[0].HasRecords)
                        return;

                    if (Functions.GetServerCache("OccupiedTables", out string occupiedTablesRaw))
                    {
                        List<TableOnOrder> tables = JsonConvert.DeserializeObject<List<TableOnOrder>>(occupiedTablesRaw);
                        if (tables != null)
                        {
                            foreach (var table in tables.Where(t => t.Name == tableName))
                                table.IsOccupied = false;
                            // The whole list is written back, with only the entries whose Name
                            // matches this table changed.
                            Functions.WriteServerCache("OccupiedTables", JsonConvert.SerializeObject(tables, Formatting.Indented), 86400);
                        }
                    }
                };
                bulk.Execute($"Select ID From PosTickets Where ID={_collectTicketID} And Collected=1");
            }
        }
    }
}
