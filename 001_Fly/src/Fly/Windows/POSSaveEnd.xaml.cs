/*
 * Lists saved sales that are not yet collected and takes a further payment against the selected
 * one. Typing anywhere in the window builds search text in searchLabel that filters the grid by
 * name; Delete clears it and Backspace trims it. On load the grid columns are added first, and the
 * rows arrive later when the query's results come in. A payment either settles the ticket or adds
 * to what has been paid, and in both cases records cash in the shift account.
 */
using Privemex.Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for POSSaveEnd.xaml
    /// </summary>
    public partial class POSSaveEnd : IdeaWindow
    {
        public POSSaveEnd()
        {
            InitializeComponent();
            Loaded += POSSaveEnd_Loaded;
            PreviewKeyDown += POSSaveEnd_PreviewKeyDown;
            PreviewTextInput += POSSaveEnd_PreviewTextInput;
            this.Owner = Application.Current.MainWindow;
        }

        private void POSSaveEnd_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Backspace is skipped here because PreviewKeyDown already trims the search text for
            // Key.Back.
            if (e.Text != "\b")
            {
                searchLabel._Text += e.Text;
                searchDataGrid("Name");
            }
        }

        private void POSSaveEnd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    searchLabel._Text = "";
                    searchDataGrid("Name");
                    break;

                case Key.Back:
                    if (searchLabel._Text.Length > 0)
                        searchLabel._Text = searchLabel._Text.Substring(0, searchLabel._Text.Length - 1);
                    searchDataGrid("Name");
                    break;
            }
        }

        private void searchDataGrid(string ColumnName)
        {
            PosTicket.Focus();
            try
            {
                PosTicket._SearchGrid(ColumnName, searchLabel, out _, out _);
            }
            catch (Exception )
            {
                // If the search throws, the last character is removed from the search text.
                searchLabel._Text = searchLabel._Text.Substring(0, searchLabel._Text.Length - 1);
            }
        }

        void POSSaveEnd_Loaded(object sender, RoutedEventArgs e)
        {
            PosTicket._AddColumn("id", "ID", 70, ColumnDataTypesEnum.String);
            PosTicket._AddColumn("name", "Name", 200, ColumnDataTypesEnum.String, TextAlignment.Left);
            PosTicket._AddColumn("total", "SubTotal", 70, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("discount", "Discount", 60, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("afterDiscount", "AfterDiscount", 70, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("paidByCustomer", "PaidByCustomer", 70, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("remains", "Remains", 70, ColumnDataTypesEnum.doubleNumber);
            PosTicket._AddColumn("date", "Date", 80, ColumnDataTypesEnum.simpleDate);
            PosTicket._AddColumn("time", "Time", 60, ColumnDataTypesEnum.String);

            var bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(true))
            {
                // Remains is computed in the query as Total minus PaidByCustomer, so 120 and 80
                // give 40; only rows with Collected = 0 and the saved-sales customer type are
                // read.
                bulk.Get($"SELECT ID, subCustomer Name , SubTotal, Discount, Total AfterDiscount, PaidByCustomer, (Total - PaidByCustomer) Remains, {IdeaAdo.FormatSelectDateTime("Ztime", DateTimeFormatEnum.yyyy_mm_dd)} Date, {IdeaAdo.FormatSelectDateTime("Ztime", DateTimeFormatEnum.HH_MM)} Time FROM PosTickets WHERE Collected = 0 AND CustomerType = {(int)CustomerType.SavedSales}", "", null, "", false);
                // The handler is attached before Execute so it is in place when results come in,
                // and the table is assigned through the Dispatcher so the grid is updated on the
                // UI thread.
                bulk.Results += (s2, e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            PosTicket._DataSource = e2.Result.Gets[0].Table;
                        }));
                    }
                };
                bulk.Execute("", "", false, true, false, null, "", 20);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (PosTicket.SelectedIndex > -1)
            {
                var RemainingPayment = new IdeaMessage().InputBox("ادخل المبلغ المراد دفعه من تحت حساب العمليه المحفوظه", PosTicket._GetCellValue(PosTicket._SelectedRow, "Remains"), RulesEnum.numbers_Double, 100);
                if (RemainingPayment.Length > 0)
                {
                    double GrandTotal = double.Parse(PosTicket._GetCellValue(PosTicket._SelectedRow, "Remains"));
                    string PosTicketID = PosTicket._GetCellValue(PosTicket._SelectedRow, "ID");

                    var bulk = new IdeaBulkSql(true, false, true);
                    if (bulk.OpenConnection(true))
                    {
                        // Paying at least the remainder settles the ticket but records only the
                        // remainder as cash: with Remains 50 and 70 entered, 50 goes in and the
                        // ticket becomes a collected cash sale.
                        if (double.Parse(RemainingPayment) >= GrandTotal)
                        {
                            Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, GrandTotal, (int)CashOperations.SavedSalesPayment, 0, 0, 0, null, Functions.CashInOrOut.In);
                            bulk.Exec($"Update PosTickets Set Collected=1, PaidByCustomer=Total, xPaid=Total, CustomerType={(int)CustomerType.Cash} Where ID={PosTicketID}");
                        }
                        else
                        {
                            // A smaller amount is recorded as cash and added to PaidByCustomer, so
                            // with Remains 50 and 30 entered the ticket is left with 20 remaining.
                            Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, double.Parse(RemainingPayment), (int)CashOperations.SavedSalesPayment, 0, 0, 0, null, Functions.CashInOrOut.In);
                            // InvariantCulture keeps a dot as the decimal separator in the SQL
                            // text whatever the user's culture.
                            bulk.Exec($"update posTickets set PaidByCustomer+=" + double.Parse(RemainingPayment).ToString(CultureInfo.InvariantCulture) + " where ID = " + PosTicketID);
                        }
                        // Execute is called after both the cash update and the ticket update have
                        // been given to the same bulk object.
                        bulk.Execute();
                        Close();
                    }
                }
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
