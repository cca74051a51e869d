/*
 * Lets the user pick a payment source on one of three tabs and passes the chosen account and
 * amount back to the window that opened it. On load, the three account grids get their columns.
 * One IdeaBulkSql batch then reads CashAccounts of type 0 and type 1, and the results are bound to
 * the grids on the dispatcher. Select_Click validates the active tab's inputs and hands the
 * payment to the caller. For a PurchaseSettlement it appends a row to its TransGrid and calls
 * Calc; for an IAcceptPayments it calls AddPayment and then CalculatePayments. The constructor
 * used decides which of the two is set, and the window then closes.
 */
using Privemex.Framework;
using System;
using System.Windows;
using System.Windows.Input;

namespace Fly
{
    public partial class AddPayment : IdeaWindow
    {
        /// <summary>
        /// Set only by the PurchaseSettlement constructor; when non-null, Select_Click appends a
        /// row to its TransGrid and calls its Calc.
        /// </summary>
        private PurchaseSettlement motalabatWindow;
        /// <summary>
        /// Each constructor sets at most one of these two fields, and the parameterless one sets
        /// neither, so Select then validates and closes without passing the payment anywhere.
        /// </summary>
        private IAcceptPayments acceptPaymentWindows;

            public AddPayment()
        {
            InitializeComponent();
            this.Loaded += AddPayment_Loaded;
        }
        public AddPayment(PurchaseSettlement motalabatWindow)
        {
            this.motalabatWindow = motalabatWindow;
            InitializeComponent();
            this.Loaded += AddPayment_Loaded;
        }
        public AddPayment(IAcceptPayments AcceptPaymentWindows)
        {
            this.acceptPaymentWindows =  AcceptPaymentWindows;
            InitializeComponent();
            this.Loaded += AddPayment_Loaded;
        }

        private void AddPayment_Loaded(object sender, RoutedEventArgs e)
        {
            // Each grid gets the same three columns in the order name, ID, balance; Select_Click
            // reads cells 1 and 0 of the selected row and passes them on in that order.
            this.CashAccountDG._AddColumn("accountName", "Name", 230, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.CashAccountDG._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.CashAccountDG._AddColumn("Balance", "Balance", 0, ColumnDataTypesEnum.String, TextAlignment.Left);

            this.CheackAccount._AddColumn("accountName", "Name", 230, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.CheackAccount._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.CheackAccount._AddColumn("Balance", "Balance", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.BankAccount._AddColumn("accountName", "Name", 230, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.BankAccount._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.BankAccount._AddColumn("Balance", "Balance", 0, ColumnDataTypesEnum.String, TextAlignment.Left);

            IdeaBulkSql _BulkSql = new IdeaBulkSql();
            if (_BulkSql.OpenConnection(false))
            {

                // Both queries are queued before Execute and read back by position, so the type 0
                // accounts are Gets[0] and the type 1 accounts are Gets[1].
                _BulkSql.Get("select Balance, ID, Name, Type from CashAccounts where type = 0", "");
                _BulkSql.Get("select Balance, ID, Name, Type from CashAccounts where type = 1", "");
                // The handler is attached before Execute so it is in place when results arrive; it
                // binds the grids through the window's Dispatcher at Loaded priority, since the
                // grids are UI controls.
                _BulkSql.Results += (s, e2) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CashAccountDG._DataSource = e2.Result.Gets[0].Table;
                        // Both the cheque-tab grid and the bank grid are bound to the type 1
                        // result; only the cash grid uses the type 0 result.
                        CheackAccount._DataSource = e2.Result.Gets[1].Table;
                        BankAccount._DataSource = e2.Result.Gets[1].Table;
                        CashAccountDG.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Loaded);
                };
                _BulkSql.Execute();
            }
            else
            {
                // On connection failure the grids keep their columns but get no data source.
                new IdeaMessage().MessageBox("Faild To Connect To Server", 10);
            }
        }

        /// <summary>
        /// Each tab sends its own code, 1 for tab 0, 2 for tab 1 and 3 for tab 2, both as the first
        /// grid-row value and as the AddPayment type string; a failed check shows a message and
        /// leaves the window open.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            switch (Tabs.SelectedIndex)
            {

                case 0:
                    {
                        var AccountName = CashAccountDG._GetCellValue(CashAccountDG._SelectedRow, 2);
                        // TryParse leaves _Amount at 0 when the text is empty or not a number, so
                        // "abc" is reported the same as a missing amount; negative amounts pass
                        // this check.
                        double _Amount; double.TryParse(CashAmount._Text, out _Amount);
                        if (_Amount == 0)
                        {
                            new IdeaMessage().MessageBox("Please supply payment amount", 10);
                            CashAmount.Textbox.Focus();
                            // return and break both leave the window open; only the success path
                            // reaches Close.
                            return;
                        }

                        if (motalabatWindow != null)
                        {
                            // Tab 0 uses the current time as the payment date, and 0 fills the
                            // number slot that tab 1 uses for the cheque number.
                            motalabatWindow.TransGrid.AddDataWithNewRow(new object[] { 1, 0, CashAccountDG._GetCellValue(CashAccountDG._SelectedRow, 1), CashAccountDG._GetCellValue(CashAccountDG._SelectedRow, 0), DateTime.Now, _Amount });
                            motalabatWindow.Calc();
                        }

                        if (acceptPaymentWindows != null)
                        {
                            acceptPaymentWindows.AddPayment(_Amount, DateTime.Now, CashAccountDG._GetCellValue(CashAccountDG._SelectedRow, 1), CashAccountDG._GetCellValue(CashAccountDG._SelectedRow, 0),"1", "");
                            acceptPaymentWindows.CalculatePayments();
                        }

                        Close();
                    }
                    break;

                case 1:
                    {
                        // The date is checked before DateTime.Parse below, which throws on text it
                        // cannot parse; this check also runs before the account-count check.
                        if (!CDate.Textbox.IamValied)
                        {
                            new IdeaMessage().MessageBox("Please Enter valid Date", 10);
                            break;
                        }

                        DateTime Checkdate = DateTime.Parse(CDate._Text);

                        // _Rows == 0 means the grid has no account to select, so no payment is
                        // built.
                        if (CheackAccount._Rows == 0)
                        {
                            new IdeaMessage().MessageBox("No Banks account", 10);
                            break;
                        }

                        var AccountName = CheackAccount._GetCellValue(CheackAccount._SelectedRow, 2);
                        double _Amount; double.TryParse(CAmount._Text, out _Amount);
                        if (_Amount == 0)
                        {
                            new IdeaMessage().MessageBox("Please supply payment amount", 10);
                            CAmount.Textbox.Focus();
                            return;
                        }

                        if (motalabatWindow != null)
                        {
                            // Unlike the other tabs, this row carries the cheque number, the
                            // entered date instead of the current time, an Arabic label prefixed
                            // to the bank name, and two extra values: null and a value from
                            // Engines.GetGuidShort.
                            motalabatWindow.TransGrid.AddDataWithNewRow(new object[] { 2, CNumber._Text, CheackAccount._GetCellValue(CheackAccount._SelectedRow, 1), "شيك من بنك " + CheackAccount._GetCellValue(CheackAccount._SelectedRow, 0), Checkdate, _Amount, null, Engines.GetGuidShort() });
                            motalabatWindow.Calc();
                        }

                        if (acceptPaymentWindows != null)
                        {
                            // The entered date and number are passed on here too; tabs 0 and 2
                            // pass the current time and an empty number.
                            acceptPaymentWindows.AddPayment(_Amount, Checkdate, CheackAccount._GetCellValue(CheackAccount._SelectedRow, 1), CheackAccount._GetCellValue(CheackAccount._SelectedRow, 0), "2", CNumber._Text);
                            acceptPaymentWindows.CalculatePayments();
                        }

                        Close();
                    }
                    break;

                case 2:
                    {
                        if (BankAccount._Rows == 0)
                        {
                            new IdeaMessage().MessageBox("No Banks account", 10);
                            break;
                        }

                        var AccountName = BankAccount._GetCellValue(CashAccountDG._SelectedRow, 2);
                        double _Amount; double.TryParse(CashBankAccount._Text, out _Amount);
                        if (_Amount == 0)
                        {
                            new IdeaMessage().MessageBox("Please supply payment amount", 10);
                            CashBankAccount.Textbox.Focus();
                            return;
                        }

                        if (motalabatWindow != null)
                        {
                            // Tab 2 uses the current time as the date and 0 in the number slot,
                            // and prefixes an Arabic label to the bank name as tab 1 does.
                            motalabatWindow.TransGrid.AddDataWithNewRow(new object[] { 3, 0, BankAccount._GetCellValue(BankAccount._SelectedRow, 1), "تحويل من بنك " + BankAccount._GetCellValue(BankAccount._SelectedRow, 0), DateTime.Now, _Amount });
                            motalabatWindow.Calc();
                        }

                        if (acceptPaymentWindows != null)
                        {
                            acceptPaymentWindows.AddPayment(_Amount, DateTime.Now, BankAccount._GetCellValue(BankAccount._SelectedRow, 1), BankAccount._GetCellValue(BankAccount._SelectedRow, 0), "3", "");
                            acceptPaymentWindows.CalculatePayments();
                        }

                        Close();
                    }
                    break;

            }
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            // The amount boxes are cleared before closing; the caller receives nothing from this
            // path.
            CAmount._Text = CashAmount._Text = CashBankAccount._Text = "";
            Close();
        }

        private void CashAccountDG_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next element, and Handled keeps the grid from processing
            // the key itself.
            if (e.Key == Key.Return)
            {
                (Keyboard.FocusedElement as FrameworkElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }
    }
}
