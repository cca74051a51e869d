/*
 * Shows the figures for one cash shift. Load fills the header fields from the shift's DataRow,
 * then queues six queries over the shift's time window and runs them through IdeaBulkSql.
 * Bulk_Results receives the tables in the order the queries were queued, then sums sales and cash
 * movements by category, adds one row per credit customer and per expense, and compares the
 * counted cash with the expected total. The print button scales Dgrid to the receipt printer's
 * printable area and prints it.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Linq;
using System.Media;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Fly
{
    /// <summary>
    /// Interaction logic for ShiftDetails.xaml
    /// </summary>
    public partial class ShiftDetails : IdeaWindow
    {
        /// <summary>
        /// Kept from Load so Bulk_Results can still read the Counted column once the queries
        /// return.
        /// </summary>
        DataRow data;
        public ShiftDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Compared with the current branch's login name in Load, so it must be set before Load is
        /// called.
        /// </summary>
        internal string _SubAccountCloudLogin { get; set; }

        public void Load(DataRow _data)
        {
            data = _data;
            Code.Text = data["ID"].ToString();
            StartDate.Text = data["StartDate"].ToString();
            StartTime.Text = data["StartTime"].ToString();
            EndDate.Text = data["EndDate"].ToString();
            EndTime.Text = data["EndTime"].ToString();
            AccountName.Text = data["UserName"].ToString();
            EmpName.Text = data["EmpName"].ToString();
            MemoTextbox._Text = data["Memo"].ToString();
            // Shows the card payment count from the row, and the next line shows the card payment
            // value with two decimals.
            PaidByCardsTitle.Text = string.Format("{0} - {1}: {2}", "paidByCards".Translate(), "count".Translate(), data["CardPaymentsCount"]);
            PaidByCards.Text = string.Format("{0:0.00}", data["CardPaymentsValue"]);

            IdeaBulkSql bulk = new IdeaBulkSql(true, false,false, "", null);
            if (bulk.OpenConnection())
            {
                // Joins the stored date and time strings, parses them into a DateTime, and formats
                // the result as a date literal that is inserted straight into every query below.
                string shiftStart = IdeaAdo.FormatFullDate(DateTime.Parse($"{data["StartDate"]} {data["StartTime"]}"));
                string shiftEnd = "";
                // An empty EndDate means the shift is still open; shiftEnd then stays empty and
                // each query drops its upper ztime bound, so it covers everything from the shift
                // start onward.
                if (data["EndDate"].ToString().Length>0)
                    shiftEnd = IdeaAdo.FormatFullDate(DateTime.Parse($"{data["EndDate"]} {data["EndTime"]}"));
                // Result 0: cash movements for the shift's account, grouped by operation and
                // dealer. The ordinal of every Get call must match the Gets index read in
                // Bulk_Results, so reordering these calls shifts every table.
                bulk.Get($"Select SUM(Amount) Total, Operation, DealerID From CashFlow Where ztime>={shiftStart} {(shiftEnd.Length==0 ? "" : "and ztime<" + shiftEnd)} And AccountID={data["AccountID"]} Group by Operation, DealerID");
                // Result 1: operations 41, 42 and anything above 1000, joined to
                // CashAccountsOthers by subtracting 1000 from the operation, so operation 1005
                // looks up ID 5. A missing match falls back to a fixed name.
                bulk.Get($"select SUM(Amount) Total, (select Name from CashAccounts Where ID = AccountID) AccountName, AccountID, Operation, Isnull(CashAccountsOthers.Name, 'تمويل من صاحب المنشأة') Name, CashAccountsOthers.DebitCredit From CashFlow Left Join CashAccountsOthers on CashAccountsOthers.ID = (Operation - 1000) Where ztime>={shiftStart} {(shiftEnd.Length == 0 ? "" : " And ztime<" + shiftEnd)} And (Operation IN (41,42) OR Operation>1000) And AccountID={data["AccountID"]} Group by Operation, CashAccountsOthers.Name, DebitCredit, AccountID");
                // Result 2: ticket totals including the delivery charge, with a null charge
                // counted as 0. It is grouped by customer type and return flag and is not filtered
                // by account.
                bulk.Get($"Select CustomerType, Sum(Total+Isnull(DeliveryChargeValue, 0)) Total, Sum(PaidByCustomer) PaidByCustomer, SalesReturn From PosTickets Where ztime>={shiftStart} {(shiftEnd.Length == 0 ? "" : "and ztime<" + shiftEnd)} Group by CustomerType, SalesReturn");
                // Result 3: sales for customer types 2 and 9 per customer. Column 2 is the
                // customer name, which Bulk_Results reads by position.
                bulk.Get($"Select Sum(Total) Total, Sum(PaidByCustomer) PaidByCustomer, Customers.Name, CustomerID From PosTickets inner join Customers On CustomerID=Customers.Id Where CustomerType IN (2, 9) and ztime>={shiftStart} {(shiftEnd.Length == 0 ? "" : "and ztime<" + shiftEnd)} Group by Customers.Name, CustomerID");
                bulk.Get($"Select Sum(Total+DeliveryChargeValue) From posTickets Where Salesreturn=2 And ztime>={shiftStart} {(shiftEnd.Length == 0 ? "" : "and ztime<" + shiftEnd)} AND PaymentAccountID={data["AccountID"]} Group by CustomerType");
                // Result 5: vouchers consumed at the current branch in the window, matched on
                // ConsumptionTime rather than ztime.
                bulk.Get($"SELECT VALUE, CustomerID FROM Vouchers WHERE ConsumptionTime>={shiftStart} {(shiftEnd.Length == 0 ? "" : " AND ConsumptionTime<" + (shiftEnd))} AND ConsumptionBranchId={Settings.BranchCurrent.ID} AND Consumed=1");
                
            }
            // The handler is attached before Execute so the results event has a listener when the
            // queries finish.
            bulk.Results += Bulk_Results;
            // Passes an empty login when the sub-account login equals the current branch's login,
            // and the sub-account login otherwise.
            bulk.Execute("", "", false, true, false, null, (_SubAccountCloudLogin == Settings.BranchCurrent.LoginName) ? "" : _SubAccountCloudLogin, 0, true);
        }

        private void Bulk_Results(object sender, ResultsEventArgs e)
        {
            // On failure the window keeps only the header fields filled in by Load.
            if (!e.Result.IsSuccessful)
                return;
            DataTable CashFlow = e.Result.Gets[0].Table;
            DataTable CashOther = e.Result.Gets[1].Table;
            DataTable Sales = e.Result.Gets[2].Table;
            DataTable CreditSales = e.Result.Gets[3].Table;
            DataTable Returns = e.Result.Gets[4].Table;
            DataTable vouchers = e.Result.Gets[5].Table;
            // Controls are updated through the window's Dispatcher, so the changes run on the UI
            // thread whichever thread raises Results.
            Dispatcher.BeginInvoke(new Action(() =>
            {
               
                TotalCash.Text = Sales.Compute("Sum(Total)", "CustomerType IN (1,7)").ToDouble().ToString("0.00");
                TotalCashPaid.Text = CashFlow.Compute("Sum(Total)", "Operation IN (1,7,12)").ToDouble().ToString("0.00");

                TotalCredit.Text = Sales.Compute("Sum(Total)", "CustomerType IN (2,9)").ToDouble().ToString("0.00");
                TotalCreditPaid.Text = CashFlow.Compute("Sum(Total)", "Operation IN (2,4,13)").ToDouble().ToString("0.00");

                TotalDelivery.Text = Sales.Compute("Sum(Total)", "CustomerType IN (3,4)").ToDouble().ToString("0.00");
                TotalDeliveryPaid.Text = CashFlow.Compute("Sum(Total)", "Operation IN (3,11)").ToDouble().ToString("0.00");

                TotalText.Text = Sales.Compute("Sum(Total)", "").ToDouble().ToString("0.00");
                // Paid total uses the union of the cash, credit and delivery operation codes used
                // in the three lines above.
                TotalPaidText.Text = CashFlow.Compute("Sum(Total)", "Operation IN (1,7,12,2,4,13,3,11)").ToDouble().ToString("0.00");

                PaidByVouchers.Text = vouchers.Compute("SUM(Value)", "").ToDouble().ToString("0.00");

                foreach (DataRow row in CreditSales.Rows)
                {
                    Grid g = new Grid() { Width = 320 };
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width =new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70) });

                    g.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                    // The name is cut to at most 24 characters, so a 30 character name keeps its
                    // first 24.
                    g.Children.Add(new TextBlock() { Text = "--- " + row[2].ToString().Substring(0, row[2].ToString().Length > 24 ? 24 : row[2].ToString().Length), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, FontSize = 14 });
                    var l = new TextBlock() { Text = row["Total"].ToDouble().ToString("0.00"), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 14 };
                    Grid.SetColumn(l, 1);
                    g.Children.Add(l);
                    // Paid amount per customer, taken from cash flow rows for operations 2 and 4
                    // whose DealerID equals this customer's ID.
                    var l2 = new TextBlock() { Text = CashFlow.Compute("Sum(Total)", $"Operation IN (2, 4) AND DealerID={row["CustomerID"]}").ToDouble().ToString("0.00"), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 14 };
                    Grid.SetColumn(l2, 2);
                    g.Children.Add(l2);
                    depitStack.Children.Add(g);
                }

                // Operation 21 rows become expense lines, named by supplier where possible.
                foreach (DataRow row in CashFlow.Select("Operation IN (21)"))
                {
                    Grid g = new Grid() { Width = 250 };
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(180) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70) });
                    var st = row["DealerID"].ToString();
                    // Looks up the dealer in the loaded supplier table and falls back to showing
                    // the raw DealerID when there is no match.
                    var s = ItemsLoader.suppliers.Select($"ID={row["DealerID"]}").FirstOrDefault();
                    if (s != null)
                        st = s["Name"].ToString();

                    g.Children.Add(new TextBlock() { Text = st.Substring(0, st.Length > 24 ? 24 : st.Length), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, FontSize = 14 });
                    var l = new TextBlock() { Text = row["Total"].ToString(), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 14 };
                    Grid.SetColumn(l, 1);
                    g.Children.Add(l);
                    OtherStack.Children.Add(g);
                }

                // Rows from result 1 are added to the same stack as the supplier expenses.
                foreach (DataRow row in CashOther.Select("Operation=41 Or Operation=42 OR Operation>1000"))
                {
                    Grid g = new Grid() { Width = 250 };
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(180) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70) });

                    g.Children.Add(new TextBlock() { Text = row["Name"].ToString().Substring(0,  row["Name"].ToString().Length > 24 ? 24 : row["Name"].ToString().Length), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, FontSize = 14 });
                    var l = new TextBlock() { Text = row["Total"].ToString(), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 14 };
                    Grid.SetColumn(l, 1);
                    g.Children.Add(l);
                    OtherStack.Children.Add(g);
                }

                // Expenses are operation 21 from result 0 plus the operations of result 1, so they
                // match the rows listed above.
                TotalExpenText.Text = (CashFlow.Compute("sum(Total)", "Operation=21").ToDouble() + CashOther.Compute("sum(Total)", "Operation=41 OR Operation=42 OR Operation>1000").ToDouble()).ToString("0.00");
                // Reads back the two formatted texts. For example, paid 500.00 and expenses 120.00
                // give 620.00.
                TotalAfterExp.Text = (TotalPaidText.Text.ToDouble() + TotalExpenText.Text.ToDouble()).ToString("0.00");
                CountedText.Text = (data["Counted"].ToDouble()).ToString("0.00");
                // Counted minus the total after expenses. For example, counted 600.00 against
                // 620.00 shows -20.00.
                DiffrentText.Text = (CountedText.Text.ToDouble() - TotalAfterExp.Text.ToDouble()).ToString("0.00");
                TotalReturn.Text = Sales.Compute("Sum(Total)", "SalesReturn=2").ToDouble().ToString("0.00");
            }));
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rounds both sizes up, so a width of 100.2 gives 101 pixels, and renders at 96 DPI. A
        /// null visual returns null and nothing is rendered.
        /// </summary>
        public static RenderTargetBitmap CreateBitmapSourceFromVisual(double width, double height, Visual visualToRender)
        {
            if (visualToRender == null)
            {
                return null;
            }
            RenderTargetBitmap source = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
            source.Render(visualToRender);
            return source;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                
                var pDialog = new PrintDialog();
                // Targets the configured receipt printer directly rather than asking the user to
                // choose one.
                pDialog.PrintQueue = new System.Printing.PrintQueue(new PrintServer(), Settings.ReceiptPrinter);
                FrameworkElement ToPrint = Dgrid;
                if (ToPrint != null)
                {
                    this.Hide();
                    Transform originalValue = ToPrint.LayoutTransform;
                    PrintCapabilities printCapabilities = pDialog.PrintQueue.GetPrintCapabilities(pDialog.PrintTicket);
                    // Uses the smaller of the two ratios so the grid fits the page in both
                    // directions while keeping its proportions. For example, an area of 280×1000
                    // with a grid of 560×400 gives min(0.5, 2.5) = 0.5.
                    double scale = Math.Min(printCapabilities.PageImageableArea.ExtentWidth / ToPrint.ActualWidth, printCapabilities.PageImageableArea.ExtentHeight / ToPrint.ActualHeight);
                    ToPrint.LayoutTransform = new ScaleTransform(scale, scale);
                    Size sz = new Size(printCapabilities.PageImageableArea.ExtentWidth, printCapabilities.PageImageableArea.ExtentHeight);
                    // Measure and Arrange lay the grid out again under the new transform, placed
                    // at the printable origin, before PrintVisual captures it.
                    ToPrint.Measure(sz);
                    ToPrint.Arrange(new Rect(new Point(printCapabilities.PageImageableArea.OriginWidth, printCapabilities.PageImageableArea.OriginHeight), sz));

                    pDialog.PrintVisual(Dgrid, "My Print");
                    // Restores the grid's own transform after printing so the on-screen layout
                    // returns to its earlier scale.
                    ToPrint.LayoutTransform = originalValue;
                    Show();
                }
            }
            catch (Exception ex)
            {
                // Shows the exception message followed by a fixed line of text.
                new IdeaMessage().MessageBox( ex.Message+"\n" +"لا يمكن العثور على الطابعه",10);
            }
        }
    }
}
