/*
 * A payment window for a point-of-sale ticket that splits one total across cash in several
 * currencies, credit cards and vouchers, with an optional discount. Each tender is stored as a row
 * in PaymentGrid, and Calculate turns those rows, the total and the discount into the tendered,
 * after-discount and remaining amounts. The add and remove handlers and the discount handlers all
 * end by calling Calculate, so the three result boxes follow every change. On save, the discount
 * and the tendered sum are written back to the Pos held in posRef.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosMultiCash.xaml
    /// </summary>
    public partial class PosMultiCash : IdeaWindow
    {
        public PosMultiCash()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // Every payment row has these five columns in this order. The "type" column is 0 for
            // cash, 1 for card and 2 for voucher. The "cardnum" column holds the card number, the
            // currency ID or the voucher ID.
            this.PaymentGrid._AddColumn("Name", "CurrencyName", 120, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            this.PaymentGrid._AddColumn("Amount", "Amount", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.PaymentGrid._AddColumn("rate", "CurrentRate", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.PaymentGrid._AddColumn("type", "type", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.PaymentGrid._AddColumn("cardnum", "cardnum", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);

            DiscountGrid.Visibility = Visibility.Collapsed;
            Loaded += PosMultiCash_Loaded; ;
        }

        /// <summary>
        /// This must be set by the caller before Save is clicked, because SaveButton_Click writes
        /// to it.
        /// </summary>
        public Pos posRef { private get; set; }

        private void PosMultiCash_Loaded(object sender, RoutedEventArgs e)
        {
            // The discount value is derived from the percent, for example a total of 200 at 10
            // percent gives 20. Text that does not parse leaves the percent at 0.
            DiscountPercent.TextChanged += (object s1, TextChangedEventArgs e1) =>
            {
                Double percent;
                Double.TryParse(DiscountPercent.Text, out percent);
                DiscountValue.Text = ((Double.Parse(TotalTextbox.Text) * percent) / 100).ToString(IdeaSettings.NumberFormat);

                Calculate();
            };

            DiscountValue.LostFocus += (object s2, RoutedEventArgs e2) =>
            {
                // Works back from an entered value to a percent. Setting DiscountPercent.Text
                // raises the TextChanged handler above, which recomputes the value and calls
                // Calculate.
                DiscountPercent.Text = ((Double.Parse(DiscountValue.Text) / Double.Parse(TotalTextbox.Text)) * 100).ToString(IdeaSettings.NumberFormat);
            };
        }

        private void CreditADD(object sender, RoutedEventArgs e)
        {
            SelectCreditCard f = new SelectCreditCard();
            // The dialog is prefilled with the amount still owed, since Remains is negative while
            // the payment is short.
            f.Amounttxt.Text = Math.Abs(RemainsTextbox.Text.ToDouble()).ToString();
            f.Owner = this;
            f.ShowDialog();
            if (double.Parse(f.Amounttxt.Text) > 0)
            {
                // Card payments are added at rate 1, so they count at face value in Calculate.
                this.PaymentGrid.AddDataWithNewRow(new object[] { f.Credit._Text, f.Amounttxt.Text, 1, 1, f.CardNum.Text });
            }
            Calculate();
        }

        private void CashADD(object sender, RoutedEventArgs e)
        {
                SelectCurrency f = new SelectCurrency();
                f.Amounttxt.Text = Math.Abs(RemainsTextbox.Text.ToDouble()).ToString();
                f.Owner = this;
                f.ShowDialog();
            if (double.Parse(f.Amounttxt.Text) > 0)
            {
                // The selected currency's rate is stored with the row so that Calculate can
                // convert the amount.
                var currrate = f.CurrList._DataSource.Rows[f.CurrList._SelectedRow]["CurrentRate"];
                var currname = f.CurrList._DataSource.Rows[f.CurrList._SelectedRow]["CurrencyName"];
                var currid = f.CurrList._DataSource.Rows[f.CurrList._SelectedRow]["ID"];
                this.PaymentGrid.AddDataWithNewRow(new object[] { currname, f.Amounttxt.Text, currrate, 0, currid });
            }
            Calculate();
        }

        private void ButtonRemove(object sender, RoutedEventArgs e)
        {
            if (PaymentGrid.SelectedIndex > -1)
            {
                this.PaymentGrid._DeleteRow(PaymentGrid.SelectedIndex);
            }
            Calculate();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The discount and the tendered total go to the ticket before SaveTicket runs. The
            // window closes only when SaveTicket returns true.
            posRef._DiscountOnTotal = double.Parse(DiscountValue.Text);
            posRef._Tendered = double.Parse(TenderedTextbox.Text);

            if (SaveTicket()) Close();
        }

        public bool SaveTicket()
        {
            return true;
        }

        private void DiscountButton_Click(object sender, RoutedEventArgs e)
        {
            if (DiscountGrid.Visibility == Visibility.Collapsed)
            {
                DiscountGrid.Visibility = Visibility.Visible;
                DiscountPercent.Focus();
            }
            else
            {
                // Resetting the percent raises its TextChanged handler, which sets the value to 0
                // and recalculates.
                DiscountPercent.Text = DiscountValue.Text = "0.00";
                DiscountGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Calculate()
        {
            Double Tendered = 0;
            // Tendered is the sum of Amount times CurrentRate over all rows. For example, 50 at
            // rate 1 plus 10 at rate 3.75 gives 87.5.
            foreach (DataRow item in PaymentGrid._DataSource.Rows)
            {
                Double d = item["Amount"].ToDouble();
                Double f = item["CurrentRate"].ToDouble();

                Tendered += d * f;
            }

            TenderedTextbox.Text = Tendered.ToString(IdeaSettings.NumberFormat);

            TotalAfterDiscount.Text = (Double.Parse(TotalTextbox.Text) - Double.Parse(DiscountValue.Text)).ToString(IdeaSettings.NumberFormat);

            // A negative result means money is still owed, and a positive result is change due.
            RemainsTextbox.Text = (Double.Parse(TenderedTextbox.Text) - Double.Parse(TotalAfterDiscount.Text)).ToString(IdeaSettings.NumberFormat);
        }

        private void VouchertADD(object sender, RoutedEventArgs e)
        {
            string VNum = new IdeaMessage().InputBox("Please enter Voucher Number", "", RulesEnum.String, 100);
            if(!string.IsNullOrEmpty(VNum))
            {
                IdeaBulkSql sql = new IdeaBulkSql(true, false, false, "");
                if (sql.OpenConnection(true))
                {
                    // The identifier is quoted with its single quotes doubled so that it stays one
                    // SQL string literal.
                    sql.Get("select value,ISCollected,StartingDate,ValidityDays,ID from vouchers where identifier = '" + VNum.Replace("'", "''") + "'", "", null, "", false, "", "", "");
                    // The handler is attached before Execute so that it receives the results.
                    sql.Results += (object s3, ResultsEventArgs e2) =>
                    {
                        var dt = e2.Result.Gets[0].Table;
                        // The grid and the message boxes are updated through the window's
                        // Dispatcher.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (dt.Rows.Count > 0)
                            {
                                // A voucher with a nonzero ISCollected flag is rejected.
                                if (dt.Rows[0]["ISCollected"].ToInt() != 0) { new IdeaMessage().MessageBox(" this voucher used befor", 10); return; }
                                // A voucher worth more than the ticket total, before discount, is
                                // rejected.
                                if(dt.Rows[0]["value"].ToDouble() > TotalTextbox.Text.ToDouble()) { new IdeaMessage().MessageBox(" voucher can't be bigger then sales value \n Voucher Value: " + dt.Rows[0]["value"].ToDouble().ToString() + " \n Sales Value : "+ TotalTextbox.Text.ToDouble().ToString(), 10); return; }
                                // Vouchers are added at rate 1 with type 2, keeping the voucher ID
                                // in the last column.
                                PaymentGrid.AddDataWithNewRow(new object[] { "Voucher", dt.Rows[0]["value"], 1, 2, dt.Rows[0]["ID"] });
                                Calculate();
                            }
                            else
                            {
                                new IdeaMessage().MessageBox(" this voucher dosen't exist ", 10);
                            }
                        }));

                    };
                    sql.Execute();
                }
                
            }
        }
    }
}
