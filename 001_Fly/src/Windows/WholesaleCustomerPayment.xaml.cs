/*
 * A WPF child window for taking a wholesale customer's payment against their unpaid tickets.
 * Selecting a customer runs loadData, which fetches the open tickets and the customer's card in
 * one batch and fills the grid, credit and unpaid total. Calc works out the amount due from the
 * checked rows, any extra discount and the stored credit. Save_Click checks the inputs, then
 * queues ticket, credit and cash updates in one transaction-style batch. The window closes only
 * when that batch succeeds.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;
using static Fly.ItemsLoader;
using static Fly.Functions;
using System.Printing;
using static Fly.CacheHandler;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Definitions.Charts;

namespace Fly
{
    /// <summary>
    /// Interaction logic for WholesaleCustomerPayment.xaml
    /// </summary>
    public partial class WholesaleCustomerPayment : IdeaMdiChild
    {
        public WholesaleCustomerPayment()
        {
            InitializeComponent();

            // Grid columns are built on Loaded, so they exist before any customer is picked and
            // loadData replaces the data source.
            Loaded += WholesaleCustomerPayment_Loaded;

            // Points the customer picker at the cached wholesale customer table, so only those
            // customers can be selected.
            Customer._DataTableToUseOnTheFly = customersWholeSales;

        }

        private void WholesaleCustomerPayment_Loaded(object sender, RoutedEventArgs e)
        {
            _DataGrid._AddColumn("ID", "ID", 60, ColumnDataTypesEnum.intNumber);
            _DataGrid._AddColumn("date", "Date", 80, ColumnDataTypesEnum.simpleDate);
            _DataGrid._AddColumn("time", "Time", 60, ColumnDataTypesEnum.String);
            _DataGrid._AddColumn("total", "Total", 60, ColumnDataTypesEnum.doubleNumber);
            _DataGrid._AddColumn("discount", "Discount", 80, ColumnDataTypesEnum.doubleNumber);
            _DataGrid._AddColumn("afterDiscount", "AfterDiscount", 100, ColumnDataTypesEnum.doubleNumber);
            _DataGrid._AddColumn("paidByCustomer", "Paid", 60, ColumnDataTypesEnum.doubleNumber);
            _DataGrid._AddColumn("remains", "Rest", 60, ColumnDataTypesEnum.doubleNumber);
            _DataGrid._AddCheckBoxColumn(" ", "check", 30, true, false);

            // Each edit to a row, such as ticking its check column, runs Calc again so the totals
            // follow the selection.
            _DataGrid._DataSource.RowChanged += _DataSource_RowChanged;
        }

        private void _DataSource_RowChanged(object sender, System.Data.DataRowChangeEventArgs e)
        {
            Calc();
        }

        /// <summary>
        /// Does nothing until a customer is chosen, because the totals depend on that customer's
        /// credit.
        /// </summary>
        private void Calc()
        {
            if (Customer._ID > 0)
            {
                // Sums the Rest of checked rows only. For example, with rest 500, extra discount
                // 20 and credit 100, AfterDiscount is 480 and Payment is 380. If the credit is
                // 600, the result is -120, so Payment shows "0.00".
                var rest = _DataGrid._DataSource.Compute("sum(Rest)", "check = 1").ToDouble();

                Total._Text = _DataGrid._DataSource.Compute("sum(Rest)", "check = 1").ToDouble().ToString(IdeaSettings.NumberFormat);
                AfterDiscount._Text = (rest - ExtraDiscount._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);

                var pay = AfterDiscount._Text.ToDouble() - Credit._Text.ToDouble();
                Payment._Text = pay >= 0 ? pay.ToString(IdeaSettings.NumberFormat) : "0.00";
            }
        }

        private void loadData()
        {
            if (Customer._ID > 0)
            {
                // Both queries go into one batch. The results handler reads them by position:
                // Gets[0] holds the tickets and Gets[1] holds the card.
                var _Bulk = new IdeaBulkSql(true, false, false);

                if (_Bulk.OpenConnection())
                {
                    // Loads the customer's uncollected wholesale tickets, newest first. Rest is
                    // the amount still owed on each ticket (Total minus PaidByCustomer).
                    _Bulk.Get("SELECT ID,"
                        + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.SqlServer)
                        + " Date,"
                        + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.HH_MM, DatabaseTypesEnum.SqlServer) +
                        " Time,subTotal Total, Discount,Total AfterDiscount,PaidByCustomer Paid,(Total - PaidByCustomer) Rest FROM posTickets WHERE CustomerID = " + Customer._ID.ToString() + " AND Collected=0 and CustomerType=2 AND Wholesales=1 Order By zTime Desc");

                    _Bulk.Get(string.Format("Select Name, Credit, Isnull(AttachedBranchID, 0) AttachedBranchID From Cards Where Id={0}", Customer._ID));

                    // The handler is attached before Execute so it receives the results. It is
                    // marshalled to the UI thread because the results can arrive from another
                    // thread.
                    _Bulk.Results += (s2, e2) =>
                      {
                          Engines.InvokeIfRequired(Dispatcher, () =>
                          {
                              // Reads Rows[0] directly, so the card for Customer._ID is expected
                              // to exist.
                              this.Credit._Text = e2.Result.Gets[1].Table.Rows[0]["Credit"].ToString();
                              this._DataGrid._DataSource = e2.Result.Gets[0].Table;

                              double unpaid = e2.Result.Gets[0].Table.Compute("SUM(Rest)", "").ToDouble();

                              this.UnPaidTotal._Text = unpaid.ToString(IdeaSettings.NumberFormat);

                              // Resets to the plain cash account first, so a customer with no
                              // attached branch never keeps the previous customer's branch
                              // account.
                              this.BranchMoneyAccount._ID = 0;
                              this.BranchMoneyAccount.Visibility = System.Windows.Visibility.Collapsed;
                              Account.Visibility = System.Windows.Visibility.Visible;

                              // A customer attached to a branch pays through that branch's
                              // headquarters money account, and the normal Account picker is
                              // hidden.
                              if (e2.Result.Gets[1].Table.Rows[0]["AttachedBranchID"].ToInt() != 0)
                              {
                                  var branch = Settings.Branches.Where(o => o.ID.Equals(e2.Result.Gets[1].Table.Rows[0]["AttachedBranchID"])).FirstOrDefault();

                                  // If the branch is not found, this returns with Account still
                                  // visible and BranchMoneyAccount._ID left at 0, so Save posts to
                                  // the normal account.
                                  if (branch == null)
                                  {
                                      new IdeaMessage().MessageBox("Error selecting Branch cashAccount");
                                      return;
                                  }

                                  this.BranchMoneyAccount.Visibility = System.Windows.Visibility.Visible;
                                  this.BranchMoneyAccount._ID = branch.headQuarterMoneyAccountID;
                                  this.BranchMoneyAccount._Text = branch.headQuarterMoneyAccountName;

                                  Account.Visibility = System.Windows.Visibility.Collapsed;
                              }
                          }, System.Windows.Threading.DispatcherPriority.Normal);
                      };

                    _Bulk.Execute("", "", false, true, false, null, "", 20, true);
                }
            }
        }

        /// <summary>
        /// The header checkbox ticks or unticks every row in the grid.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < _DataGrid._Rows; i++)
            {
                _DataGrid._SetCellValue(i, "check", "True");
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < _DataGrid._Rows; i++)
            {
                _DataGrid._SetCellValue(i, "check", "False");
            }
        }

        private void Discount_TextChanged(object sender, TextChangedEventArgs e)
        {
            Calc();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var _Message = new IdeaMessage();

            if (!Engines.IsVaildated(Customer, controlsValidationEnum.sString, Customer))
                return;

            if (Account.Visibility == System.Windows.Visibility.Visible && !Engines.IsVaildated(Account, controlsValidationEnum.sString, Account))
                return;

            // Payment may not be less than AfterDiscount minus Credit. With 480 due and credit
            // 100, a payment of 300 is refused, and the field is reset to 380 and focused.
            if (Payment._Text.ToDouble() < AfterDiscount._Text.ToDouble() - Credit._Text.ToDouble())
            {
                new IdeaMessage().MessageBox("يجب ان يكون المبلغ المدفوع اكبر من  \n المجموع - الرصيد السابق = " + AfterDiscount._Text.ToDouble().ToString());

                Payment._Text = (AfterDiscount._Text.ToDouble() - Credit._Text.ToDouble()).ToString(IdeaSettings.NumberFormat); ;
                Payment.Focus();
                return;
            }

            var rows = _DataGrid._DataSource.Select("check=1");

            // A save with no checked tickets is still allowed when it carries a payment, which
            // then only changes the credit and the cash.
            if (rows == null || rows.Length == 0)
            {
                if (Payment._Text.ToDouble() == 0) return;
            }

            var employeeID = -1;
            // GetEmployeeID returns -1 when no employee is chosen, and the save stops there.
            employeeID = GetEmployeeID();

            if (employeeID == -1) return;

            var _Bulk = new IdeaBulkSql(true, false, true);

            if (_Bulk.OpenConnection(false))
            {
                _Bulk.Get(string.Format("Select Credit From Cards Where Id={0}", Customer._ID));

                // Each checked ticket is marked collected and treated as fully paid, whatever it
                // had before.
                if (rows != null)
                {
                    foreach (System.Data.DataRow _Row in rows)
                    {
                        _Bulk.Then(string.Format("Update PosTickets set Collected=1, PaidByCustomer=Total Where Id={0}", _Row["ID"]));
                    }
                }

                // update customer credit
                var credit = Credit._Text.ToDouble() + Payment._Text.ToDouble() - AfterDiscount._Text.ToDouble();

                // New credit is old credit plus payment minus amount due, so 100 + 380 − 480 gives
                // 0. The invariant culture keeps the decimal point valid inside the SQL text.
                _Bulk.Then(string.Format("Update Cards set Credit={0} Where Id={1}", credit.ToString(System.Globalization.CultureInfo.InvariantCulture), Customer._ID));

                // update cash 
                if (Payment._Text.ToDouble() > 0)
                {
                    // A branch clearing account is posted with the amount negated and its own
                    // operation type, while the normal account gets the positive amount.
                    if (BranchMoneyAccount._ID != 0)
                    {
                        UpdateCash(_Bulk, BranchMoneyAccount._ID, -Payment._Text.ToDouble(), (int)CashOperations.wholesaleCustomerPaymentUsingClearingAccount, Users.CurrentUser.Id, Customer._ID, employeeID, Memo._Text, CashInOrOut.In);
                    }

                    if (Account.Visibility == System.Windows.Visibility.Visible)
                    {

                        UpdateCash(_Bulk, Account._ID, Payment._Text.ToDouble(), (int)CashOperations.wholesaleCustomerPayment, Users.CurrentUser.Id, Customer._ID, employeeID, Memo._Text, CashInOrOut.In);
                    }
                }

                _Bulk.Commit();
                // Refreshes the wholesale customer cache so the picker shows the updated credit.
                RefreshCache(_Bulk, new string[] { "customersWholeSales" });

                // The batch runs inside the please-wait dialog. The window closes only if the
                // result reports success; otherwise it stays open with the entered values.
                _Message.PleasewaitShow((noStart) =>
                {
                    _Bulk.Results += (s1, e1) =>
                    {
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            if (e1.Result.IsSuccessful)
                            {
                                Close();
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    };

                    _Bulk.Execute();
                }, (done) => { });
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Customer__OnAfterSelect(int SelectedID)
        {
            // Each new customer selection reloads the tickets, the credit and the account choice.
            loadData();
        }

        private void ExtraDiscount__TextChanged(string NewText)
        {
            // Changing the extra discount recalculates the amount due and the payment.
            Calc();
        }
    }
}
