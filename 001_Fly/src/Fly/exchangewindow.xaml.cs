/*
 * Shows one exchange and lets the user settle it. Load queries the exchange's tickets into two
 * grids, split by their SalesReturn value, and reads the stored discounts and settled flag. It
 * then hooks the discount boxes and runs calc, which sums each grid, applies the percentage
 * discounts and writes the net difference. Closing saves the edited discounts of an unsettled
 * exchange. Ending settles the exchange and posts the difference to the chosen cash account. Both
 * buttons rely on ID, which is set only when Load succeeds.
 */
using Privemex.Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    public partial class ExchangeWindow : IdeaMdiChild
    {
        /// <summary>
        /// Taken from the loaded Exchange row; passed to the cash posting and to the monitor
        /// window.
        /// </summary>
        private int _ExchangeID = 0;
        public int ID;
        /// <summary>
        /// Filled by Load; when true, the End button is hidden and closing writes nothing.
        /// </summary>
        public bool Settled = false;
        public double InDiscount = 0;
        public double OutDiscount = 0;
        public ExchangeWindow()
        {
            InitializeComponent();
            this.Loaded += ExchangeWindow_Loaded;

        }

        private void ExchangeWindow_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void FromDiscountPerc_TextChanged(object sender, TextChangedEventArgs e)
        {
            calc();
        }
        private void ToDiscountPerc_TextChanged(object sender, TextChangedEventArgs e)
        {
            calc();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Discounts are persisted only while the exchange is still open; the window closes
            // either way.
            if (Settled == false)
            {
                IdeaBulkSql _BulkSql = new IdeaBulkSql(false, false, true);
                if (_BulkSql.OpenConnection(true))
                {

                    // Invariant culture keeps the decimal separator a dot inside the SQL text,
                    // whatever the user's locale.
                    _BulkSql.Exec("update Exchange set InDiscount = " + FromDiscountPerc.Text.ToDouble().ToString(CultureInfo.InvariantCulture) + ", OutDiscount = " + ToDiscountPerc.Text.ToDouble().ToString(CultureInfo.InvariantCulture) + " where ID = " + ID, "");
                    _BulkSql.Results += (s, e2) =>
                    {
                    };
                    _BulkSql.Execute();
                }
            }
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // An _ID of 0 means no cash account is selected, so nothing is written.
            if (AccountNum._ID != 0)
            {
                if (new IdeaMessage().Confirm("متاكد من ادخال مبلغ \n" + Difference.Text + " \nالى \n" + AccountNum._Text + "\nوانهاء العمليه", false))
                {
                    IdeaBulkSql _BulkSql = new IdeaBulkSql(false, false, true);
                    if (_BulkSql.OpenConnection(false))
                    {

                        // The exchange update and the cash posting are queued on the same _BulkSql
                        // and sent together by Execute.
                        _BulkSql.Exec("update Exchange set Settled = 1, IsActive = 0, InDiscount = " + FromDiscountPerc.Text.ToDouble().ToString(CultureInfo.InvariantCulture) + ", OutDiscount = " + ToDiscountPerc.Text.ToDouble().ToString(CultureInfo.InvariantCulture) + " where ID = " + ID, "");

                        // The amount is always positive, and the sign picks the direction: a
                        // difference of -25 posts 25 as Out. A difference of exactly 0 also counts
                        // as Out.
                        Functions.UpdateCash(_BulkSql, AccountNum._ID, Math.Abs(double.Parse(Difference.Text)), (int)CashOperations.Exchange, Users.CurrentUser.Id, _ExchangeID, 0, null, Difference.Text.ToDouble() > 0 ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, null, 0, 0);


                        // The result handler touches controls, so it is marshalled to the window's
                        // dispatcher; the window closes only if the batch succeeded.
                        _BulkSql.Results += (s, e2) =>
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (e2.Result.IsSuccessful)
                                    Close();
                                else
                                    new IdeaMessage().MessageBox("The exchange could not be settled", 10);
                            }));
                        };
                        _BulkSql.Execute();
                    }
                }
            }
            else
            {
                new IdeaMessage().MessageBox("Please Select a Cash Account", 10);

            }
        }


        public void Load(int ID)
        {
            IdeaBulkSql _BulkSql = new IdeaBulkSql();
            if (_BulkSql.OpenConnection(false))
            {

                // Tickets with SalesReturn 1 for this exchange, newest first; the second query
                // fetches SalesReturn 2 the same way.
                _BulkSql.Get("select ID," + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.SqlServer) + " Date," + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.HH_MM, DatabaseTypesEnum.SqlServer) + " Time, Total value from posTicketsX where ExchangeID = " + ID + " and SalesReturn = 1 Order By ID DESC", "");
                _BulkSql.Get("select ID," + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.yyyy_mm_dd, DatabaseTypesEnum.SqlServer) + " Date," + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.HH_MM, DatabaseTypesEnum.SqlServer) + " Time, Total value from posTicketsX where ExchangeID = " + ID + " and SalesReturn = 2 Order By ID DESC", "");

                _BulkSql.Get("select ID, InDiscount, OutDiscount, Settled from Exchange where id = " + ID, "");


                _BulkSql.Results += (s, e) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Columns are defined before the success check, so the grids get their
                        // layout even when loading fails.
                        FromGrid._AddColumn("ID", "ID", 60, ColumnDataTypesEnum.intNumber);
                        FromGrid._AddColumn("Date", "Date", 80, ColumnDataTypesEnum.String);
                        FromGrid._AddColumn("Time", "Time", 80, ColumnDataTypesEnum.String);
                        FromGrid._AddColumn("Value", "Value", 80, ColumnDataTypesEnum.doubleNumber);

                        ToGrid._AddColumn("ID", "ID", 60, ColumnDataTypesEnum.intNumber);
                        ToGrid._AddColumn("Date", "Date", 80, ColumnDataTypesEnum.String);
                        ToGrid._AddColumn("Time", "Time", 80, ColumnDataTypesEnum.String);
                        ToGrid._AddColumn("Value", "Value", 80, ColumnDataTypesEnum.doubleNumber);

                        if (e.Result.IsSuccessful)
                        {
                            // Result sets come back in the order the Get calls were queued, so
                            // SalesReturn 1 feeds ToGrid and SalesReturn 2 feeds FromGrid.
                            ToGrid._DataSource = e.Result.Gets[0].Table;
                            FromGrid._DataSource = e.Result.Gets[1].Table;
                            _ExchangeID = e.Result.Gets[2].Table.Rows[0]["ID"].ToInt();
                            FromDiscountPerc.Text =  e.Result.Gets[2].Table.Rows[0]["InDiscount"].ToDouble().ToString();
                            ToDiscountPerc.Text = e.Result.Gets[2].Table.Rows[0]["OutDiscount"].ToDouble().ToString();
                            Settled = e.Result.Gets[2].Table.Rows[0]["Settled"].ToBool();
                            if (Settled == true)
                            {
                                EndButton.Visibility = Visibility.Collapsed;
                            }
                            this.ID = ID;
                            // Handlers are attached only after the boxes are filled and the grids
                            // bound, so filling them cannot run calc early; calc then runs once
                            // explicitly.
                            FromDiscountPerc.TextChanged += FromDiscountPerc_TextChanged;
                            ToDiscountPerc.TextChanged += ToDiscountPerc_TextChanged;
                            calc();

                        }

                    }));
                };
                _BulkSql.Execute();
            }
        }

        private void MonitorOut_Click(object sender, RoutedEventArgs e)
        {
            // Opens the monitor modally for this exchange.
            new ExchangesMonitor { _ExchangeID = this._ExchangeID }.ShowDialog();
        }

        /// <summary>
        /// Worked case: To sums to 200 at 10%, giving a discount of 20 and a net of 180. From sums
        /// to -100 at 5%, so FromTotal shows 100, the discount -5 and the net 95. The difference is
        /// 180 - 95 = 85.
        /// </summary>
        private void calc()
        {
            double ToValue = ToGrid._DataSource.Compute("Sum(Value)", "").ToString().ToDouble();
            ToTotal.Text = ToValue.ToString(IdeaSettings.NumberFormat);
            double FromValue = FromGrid._DataSource.Compute("Sum(Value)", "").ToString().ToDouble();
            // The From sum is shown with its sign flipped.
            FromTotal.Text = (FromValue * -1).ToString(IdeaSettings.NumberFormat);

            ToDiscountValue.Text = (double.Parse(ToTotal.Text) * ToDiscountPerc.Text.ToDouble() / 100).ToString(IdeaSettings.NumberFormat);
            FromDiscountValue.Text = (double.Parse(FromTotal.Text) * FromDiscountPerc.Text.ToDouble() / 100 * -1).ToString(IdeaSettings.NumberFormat);

            ToTotalAfterDiscount.Text = (ToValue - ToDiscountValue.Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
            FromTotalAfterDiscount.Text = ((FromValue - FromDiscountValue.Text.ToDouble()) * -1).ToString(IdeaSettings.NumberFormat);

            // This is left in default formatting rather than NumberFormat; Button_Click_1 parses
            // it back for the posted amount and its direction.
            Difference.Text = (ToTotalAfterDiscount.Text.ToDouble() - Math.Abs(FromTotalAfterDiscount.Text.ToDouble())).ToString();
        }
    }
}
