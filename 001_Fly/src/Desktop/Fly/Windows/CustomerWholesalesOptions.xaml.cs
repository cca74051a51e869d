/*
 * Shows a wholesale customer's name, credit, unpaid wholesale total and the resulting
 * indebtedness, and opens sales or payment tracking for that customer. Load builds one UNION ALL
 * query over the PosTickets table of every branch database in Settings.Branches, summing totals
 * and customer payments of uncollected wholesale tickets, and queues it with a lookup of the
 * card's name and credit. loadedID is set only after a successful fetch; the two tracking buttons
 * and the refresh callback all read it, so before the first successful Load they use ID 0.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CustomerWholesalesOptions.xaml
    /// </summary>
    public partial class CustomerWholesalesOptions : IdeaMdiChild
    {
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Customer ID of the last successful Load, or 0 before one.
        /// </summary>
        int loadedID = 0;

        public CustomerWholesalesOptions()
        {
            this.InitializeComponent();
            this.Loaded += (s1, e1) =>
            {
                // The refresh callback reads loadedID when it is called, so it reloads whichever
                // customer was last loaded successfully.
                _RefreshData = () => { Load(loadedID); };
            };
        }

        public void Load(int ID)
        {
            // Zero or negative IDs do nothing and leave the displayed values unchanged.
            if (ID > 0)
            {
                IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (var b in Settings.Branches)
                {
                    // The separator goes before every part but the first, e.g. two branches give
                    // "SELECT ... A..PosTickets ... UNION ALL SELECT ... B..PosTickets ...";
                    // Isnull makes a branch with no matching tickets contribute zeros.
                    if (sb.Length > 0) sb.Append(" UNION ALL ");
                    sb.Append(string.Format("SELECT Isnull(Sum(Total), 0) Total, Isnull(Sum(PaidByCustomer), 0) PaidByCustomer FROM {0}..PosTickets WHERE CustomerID={1} AND Collected=0 AND WholeSales=1", b.Database, ID));
                }
                if (bulk.OpenConnection(false))
                {
                    // The outer query sums the per-branch rows into a single row; results come
                    // back as Gets[0] and Gets[1] in the order the two Get calls were made.
                    bulk.Get(string.Format("Select Sum(Total) Total, Sum(PaidByCustomer) PaidByCustomer From ({0}) As Z", sb));
                    bulk.Get(string.Format("Select Name, Credit From Cards Where ID={0}", ID));
                    var lastErrorMessage = "";
                    msg.PleasewaitShow(
                    q =>
                    {
                        bulk.Results += (s1, e1) =>
                        {
                            // A failure only records the message; the second callback shows it
                            // once the wait dialog closes.
                            if (!e1.Result.IsSuccessful) { lastErrorMessage = e1.Result.LastErrorMessage; return; }
                            loadedID = ID;
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                                this.Dispatcher.InvokeIfRequired(() =>
                                {
                                    double paidByCustomer = 0;
                                    if (e1.Result.Gets[0].Table.Rows.Count > 0)
                                        paidByCustomer = e1.Result.Gets[0].Table.Rows[0]["PaidByCustomer"].ToDouble();
                                    // Name and credit come from the Cards lookup, the second
                                    // query.
                                    CustomerName._Text = e1.Result.Gets[1].Table.Rows[0]["Name"].ToString();
                                    Credit._Text = e1.Result.Gets[1].Table.Rows[0]["Credit"].ToDouble().ToString(IdeaSettings.NumberFormat);
                                    if (e1.Result.Gets[0].Table.Rows.Count > 0)
                                    {
                                        // Unpaid is total minus paid by customer, e.g. 1500 total
                                        // and 400 paid give 1100.
                                        if (e1.Result.Gets[0].HasRecords)
                                            Unpaid._Text = (e1.Result.Gets[0].Table.Rows[0]["Total"].ToDouble() - paidByCustomer).ToString(IdeaSettings.NumberFormat);
                                        else
                                            Unpaid._Text = "0.00";
                                    }
                                    // Indebtedness is computed from the formatted text just shown,
                                    // unpaid minus credit, e.g. 1100 unpaid and 300 credit give
                                    // 800.
                                    Indebtedness._Text = (Unpaid._Text.ToDouble() - Credit._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
                                });
                        };
                        bulk.Execute();
                    },
                    q =>
                    {
                        if (lastErrorMessage.Length > 0)
                            MessageBox.Show(lastErrorMessage);
                    }, null);
                }
            }
        }

        private void SalesTrackButton_Click(object sender, RoutedEventArgs e)
        {
            // A sales monitor already open under the translated title is reused; otherwise a new
            // one is created with its filter closed and added to the main window's canvas.
            if ((System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready("salesMonitor".Translate(), out IdeaMdiChild window, false))
            {
                (window as SalesMonitor).MonitorNew(SalesMonitor.SalesTypesEnum.none, this.loadedID, 0);
            }
            else
            {
                SalesMonitor salesMonitor = new SalesMonitor();
                salesMonitor.openFilter = false;
                salesMonitor.MonitorNew(SalesMonitor.SalesTypesEnum.none, this.loadedID, 0);
                (System.Windows.Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(salesMonitor);
            }
        }

        private void PaymentTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            var keys = new List<string> { "date", "time", "*amount", "operation", "account" };
            // Combines checks whose Benefeciary is this customer, with Type in the operation
            // column and the literal Check as the account, and cash-flow rows for this dealer with
            // Operation 18 or 19 on accounts not of Type 2. A NewBalance of -99991 is shown as an
            // empty balance, and ORDER BY 1 desc, 2 desc sorts by date and then time, newest
            // first.
            string sql = string.Format("select Convert(Varchar(10), ztime, 111), Convert(Varchar(5), ztime, 108), dbo.FormatNumber(amount), Type, 'Check', Case When NewBalance=-99991 then '' Else dbo.FormatNumber(NewBalance) End from Checks Where Benefeciary={0} Union All ", loadedID) +
                         string.Format("Select Convert(Varchar(10), ztime, 111), Convert(Varchar(5), ztime, 108),  dbo.FormatNumber(amount), Operation, CashAccounts.Name, Case When NewBalance=-99991 then '' Else dbo.FormatNumber(NewBalance) End From CashAccounts Right Join Cashflow On CashAccounts.ID=CashFlow.AccountID Where DealerID={0} AND Operation IN (18, 19) And CashAccounts.Type!=2 ORDER BY 1 desc, 2 desc", loadedID);
            // Maps each CashOperations value to its name for the report's operation column.
            Dictionary<int, string> operationNames = new Dictionary<int, string>();
            foreach (int val in Enum.GetValues(typeof(CashOperations)))
                operationNames.Add(val, ((CashOperations)val).ToString());
            // The customer name shown on screen is passed as the report subtitle.
            new IdeaReport().ShowReport(keys, sql, "paymentsReport".Translate(), this.CustomerName._Text, true, 3, operationNames);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
