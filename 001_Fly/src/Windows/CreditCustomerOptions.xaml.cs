/*
 * Shows one credit customer's balances and opens reports and printouts about that customer. Load
 * stores the customer ID and runs two queries in a batch: uncollected ticket totals summed over
 * every branch database, then the customer's name and credit. The result handler fills the Unpaid,
 * Credit and Indebtedness fields on the UI thread. Each button handler reads the stored loadedID,
 * so Load must run before any report is useful. Reports either pass a SQL string to IdeaReport or
 * fill a print template from IdeaBulkSql results.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CreditCustomerOptions.xaml
    /// </summary>
    public partial class CreditCustomerOptions : IdeaMdiChild
    {
        public CreditCustomerOptions()
        {
            InitializeComponent();

            // _RefreshData is assigned only once the window has loaded. The lambda reads loadedID
            // when it is called, not when it is created, so a refresh reloads whichever customer
            // was loaded last.
            this.Loaded += (s1, e1) =>
            {
                this._RefreshData = () =>
                {
                    this.Load(loadedID);
                };
            };
        }

        /// <summary>
        /// Stays 0 until Load gets a positive ID; every report query filters on this value.
        /// </summary>
        int loadedID;
        public void Load(int ID)
        {
            // IDs of zero or less are ignored, and the fields keep their previous contents.
            if (ID > 0)
            {
                loadedID = ID;
                Customers.CustomerClass customer;
                if (Customers.TryGetCustomer(ID, out customer))
                {
                    IdeaBulkSql bulk1 = new IdeaBulkSql();
                    if (bulk1.OpenConnection(true))
                    {
                        var branchesLoopSQL = new StringBuilder();
                        // Each branch subquery uses Isnull(Sum(...), 0), so it yields exactly one
                        // row even with no matching tickets. The outer query then adds the branch
                        // rows together, e.g. branch sums of 300 and 200 give a Total of 500.
                        foreach (var branch in Settings.Branches)
                        {
                            if (branchesLoopSQL.Length > 0)
                                branchesLoopSQL.Append(" UNION ALL ");
                            branchesLoopSQL.Append(string.Format("SELECT Isnull(Sum(Total), 0) Total, Isnull(Sum(PaidByCustomer), 0) PaidByCustomer FROM {0}..PosTickets WHERE CustomerID={1} AND Collected=0 And (WholeSales=0 OR WholeSales IS NULL)", branch.Database, ID));

                        }
                        // The order of the Get calls fixes the result indexes: Gets[0] holds the
                        // totals and Gets[1] holds the name and credit.
                        bulk1.Get(string.Format("Select Sum(Total) Total, Sum(PaidByCustomer) PaidByCustomer From ({0}) As Z", branchesLoopSQL));

                        bulk1.Get(string.Format("Select Name, Credit From Customers Where ID={0}", ID));

                        new IdeaMessage().PleasewaitShow((pleaseWait) =>
                        {
                            // The handler is attached before Execute runs, so it is in place when
                            // results arrive.
                            bulk1.Results += (s, e) =>
                            {
                                // Controls are updated through the Dispatcher because the handler
                                // may not run on the UI thread.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    double paidByCustomer = 0.00;
                                    if (e.Result.Gets[0].Table.Rows.Count > 0)
                                        paidByCustomer = e.Result.Gets[0].Table.Rows[0]["PaidByCustomer"].ToDouble();

                                    CustomerName._Text = e.Result.Gets[1].Table.Rows[0]["Name"].ToString();
                                    Credit._Text = (e.Result.Gets[1].Table.Rows[0]["Credit"].ToDouble()).ToString(IdeaSettings.NumberFormat);
                                    // If Gets[0] has no rows, Unpaid is left unchanged, but
                                    // Indebtedness is still recomputed from the text it already
                                    // holds.
                                    if (e.Result.Gets[0].Table.Rows.Count > 0)
                                    {
                                        if (e.Result.Gets[0].HasRecords)
                                            Unpaid._Text = (e.Result.Gets[0].Table.Rows[0]["Total"].ToDouble() - paidByCustomer).ToString(IdeaSettings.NumberFormat);
                                        else
                                            Unpaid._Text = "0.00";
                                    }
                                    // Indebtedness is derived by parsing the formatted texts back
                                    // into numbers. Example: Total 500, PaidByCustomer 200 and
                                    // Credit 100 give Unpaid 300 and Indebtedness 200.
                                    Indebtedness._Text = (Unpaid._Text.ToDouble() - Credit._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
                                }));
                            };
                            bulk1.Execute("", "", false, true, false, null, "", 0, true);
                        }, (pleaseWait) => { });
                    }
                }
            }
        }

        private void SalesTrackButton_Click(object sender, RoutedEventArgs e)
        {
            // If a sales monitor with the translated title is already open, it is reused and
            // pointed at this customer instead of opening a second window.
            if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready("salesMonitor".Translate(), out var mdiChild, false))
            {
                (mdiChild as SalesMonitor).MonitorNew(SalesMonitor.SalesTypesEnum.none, loadedID, 0, 0, 0, -1, -1);
            }
            else
            {
                SalesMonitor poS_Monitor = new SalesMonitor();
                // openFilter is set before MonitorNew is called.
                poS_Monitor.openFilter = false;
                poS_Monitor.MonitorNew(SalesMonitor.SalesTypesEnum.none, loadedID, 0, 0, 0, -1, -1);
                (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(poS_Monitor);
            }
        }

        private void PaymentTrackingButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> headers = new List<string>() { "date", "time", "*amount", "operation", "account" };
            // The checks branch and the cash-flow branch must return the same number of columns
            // for the UNION ALL. A NewBalance of -99991 is shown as an empty string.
            string sql = string.Format("select Convert(Varchar(10), ztime, 111), Convert(Varchar(5), ztime, 108), dbo.FormatNumber(amount), Type, 'Check', Case When NewBalance=-99991 then '' Else dbo.FormatNumber(NewBalance) End from Checks Where Benefeciary={0} Union All ", loadedID);
            // Only cash-flow operations 2, 4 and 13 are included, and accounts of Type 2 are
            // excluded. ORDER BY applies to the whole union. Style 111 (yyyy/mm/dd) and style 108
            // (hh:mm) sort correctly as text, so the newest entries come first.
            sql += string.Format("Select Convert(Varchar(10), ztime, 111), Convert(Varchar(5), ztime, 108),  dbo.FormatNumber(amount), Operation, CashAccounts.Name, Case When NewBalance=-99991 then '' Else dbo.FormatNumber(NewBalance) End From CashAccounts Right Join Cashflow On CashAccounts.ID=CashFlow.AccountID Where DealerID={0} AND Operation IN (2, 4, 13) And CashAccounts.Type!=2 ORDER BY 1 desc, 2 desc", loadedID);

            // Maps each CashOperations value to its name. The numeric operation codes in the query
            // are passed to the report along with this dictionary.
            Dictionary<int, string> operations = new Dictionary<int, string>();
            foreach (CashOperations item in Enum.GetValues(typeof(CashOperations)))
            {
                operations.Add((int)item, item.ToString());
            }
            new IdeaReport().ShowReport(headers, sql, "تقرير مدفوعات", "", true, 3, operations);
        }

        private void CashReportButton_Click(object sender, RoutedEventArgs e)
        {

            List<string> headers = new List<string>() { "ID", "date", "time", "salesType", "subCustomer", "collected", "*subTotal", "*discount", "*paid", "*unPaidTotal" };
            // Lists every ticket of the customer, collected or not, in ascending ticket order. The
            // sub-customer name comes through the Customers join on SubCustomerID.
            string sql = "select POSTickets.ID, Convert(Varchar(10), ztime, 111), Convert(VarChar(5), ztime, 108), Case When SalesReturn=1 Then 'مبيعات' else 'مرتجعات' End, Customers.Name, Case When Collected = 1 Then 'مسددة' else 'غير مسددة' End, Total, PosTickets.Discount, PaidbyCustomer, dbo.FormatNumber(Total-PaidByCustomer) " +
                        $"From Customers Right Join POSTickets On Customers.ID=SubCustomerID Where CustomerID={loadedID} Order by POSTickets.ID ASC";

            // The ?? "" keeps the title non-null if the translation returns null.
            new IdeaReport().ShowReport(headers, sql, "customerSalesStatement".Translate() ?? "", this.CustomerName._Text);

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PrintCashReportButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection(true))
            {

                // Only uncollected lines with a non-zero price are included, grouped by item,
                // price and parts per pack. Quantity is packs plus units divided by parts, e.g. 2
                // packs and 6 units with 12 parts give 2.5. ROW_NUMBER supplies the printed index.
                bulk.Get(string.Format("select ROW_NUMBER() OVER (ORDER BY Name ASC) AS ID, Name, dbo.FormatNumber(Case When Sum(Units) = 0 Then Sum(Packs) Else Sum(Packs) + Sum(Units) / Cast(Isnull(PosItems.Parts, Items.Parts) as Float) End) QNT, PosItems.SalesPrice, dbo.FormatNumber((Sum(Packs) + Sum(Units) / Cast(Isnull(PosItems.Parts, Items.Parts) as Float)) * PosItems.SalesPrice) from items inner join (posItems inner join posTickets on PosItems.TicketID = postickets.id) on items.id=positems.itemID Where CustomerId={0} and Collected = 0 And PosItems.SalesPrice <> 0 group by items.ID, Name, PosItems.SalesPrice, Isnull(PosItems.Parts, Items.Parts) order by name ASC", loadedID));
                // Totals all uncollected tickets of the customer. The group by Credit and Name
                // yields one row per customer.
                bulk.Get(string.Format("Select Sum(SubTotal) SubTotal, Sum(PosTickets.Discount) Discount, Sum(Total) Total, sum(PaidByCustomer) PaidByCustomer, Credit, Name from PosTickets Inner Join Customers On PosTickets.CustomerID=Customers.ID Where CustomerID={0} and Collected=0 Group By Credit, Name", loadedID));
                bulk.Results += (s1, e1) =>
                {
                    // Nothing is printed when there are no item rows.
                    if (e1.Result.Gets[0].Table.Rows.Count == 0)
                        return;

                    IdeaTemplatePrinting pi = new IdeaTemplatePrinting(5, 3, 1, 1);
                    pi.InitTemplate("CreditCustomerInvoice.tml", "main");
                    var table1 = e1.Result.Gets[0].Table;
                    var table2 = e1.Result.Gets[1].Table;

                    pi.InitData(new string[] { "<Index>", "<ItemName>", "<Qnt>", "<SalesPrice>", "<Total>" }, table1);
                    pi.SingleData("<PrintingDate>", DateTime.Now.ToString("dd/MM/yyyy"));
                    pi.SingleData("<CustomerName>", table2.Rows[0]["Name"].ToString());
                    pi.SingleData("<SubTotal>", table2.Rows[0]["SubTotal"].ToString());
                    pi.SingleData("<Discount>", table2.Rows[0]["Discount"].ToString());
                    // The printed credit includes what the customer already paid on these tickets.
                    // The remaining amount subtracts both, e.g. Total 1000, Paid 300 and Credit
                    // 200 print Credit 500 and Remains 500.
                    pi.SingleData("<Credit>", (table2.Rows[0]["Credit"].ToDouble() + table2.Rows[0]["PaidByCustomer"].ToDouble()).ToString());
                    pi.SingleData("<Remains>", (table2.Rows[0]["Total"].ToDouble() - table2.Rows[0]["PaidByCustomer"].ToDouble() - table2.Rows[0]["Credit"].ToDouble()).ToString());
                    pi.SingleData("<FirmNameE>", Settings.FirmName);
                    pi.SingleData("<FirmNameA>", Settings.FirmName);

                    // The printer is set before Preview so the preview uses the reports printer.
                    pi._PrinterToUse = Settings.ReportsPrinter;
                    pi.Preview();
                };
                bulk.Execute();
            }
        }

        /// <summary>
        /// A value of -1 for CustomerID or CollectionStatus leaves that filter out of the WHERE
        /// clause.
        /// </summary>
        private void SalesProfit(DateTime DateFrom, DateTime DateTo, long CustomerID = -1, long CollectionStatus = -1)
        {

            var selectCriteria = "";
            if (CustomerID != -1)
                selectCriteria += " And PosTickets.CustomerID = " + CustomerID.ToString() + " ";
            if (CollectionStatus != -1)
                selectCriteria += " And PosTickets.Collected = " + CollectionStatus.ToString() + " ";

            // The discount is added for tickets with SalesReturn=1 and subtracted otherwise. Net
            // is Total minus that signed discount, and cost is (packs + bonus + units/parts) times
            // unit cost. Example: net 800 and cost 600 give profit 200 and a 25% margin. Both
            // percentages return 0 when the divisor is 0.
            string sql = $"Select PosTickets.Id, {IdeaAdo.FormatSelectDateTime("zTime")}, {Functions.AdjustIIF("CustomerType=1", "'مبيعات نقدية'", Functions.AdjustIIF("CustomerType=2", "'مبيعات آجلة'", Functions.AdjustIIF("CustomerType=3", "'مبيعات توصيل طلبات'", "'مبيعات نقدية غير مسددة'")))}, DBO.FormatNumber(Total), DBO.FormatNumber(Case When SalesReturn=1 then 1 else -1 end * PosTickets.Discount), DBO.FormatNumber(Total-Case When SalesReturn=1 then 1 else -1 end * PosTickets.Discount), DBO.FormatNumber(CASE WHEN Total=0 THEN 0 ELSE (Case When SalesReturn=1 then 1 else -1 END) * PosTickets.Discount / Total * 100 END), DBO.FormatNumber(sum((Packs + Isnull(Bonus, 0) + Units / Convert(Float, Isnull(PosItems.Parts, Items.Parts))) * Cost)), DBO.FormatNumber((Total-Case When SalesReturn=1 then 1 else -1 end * PosTickets.Discount)-(sum((Packs+Isnull(Bonus, 0)+Units/Convert(Float, Isnull(PosItems.Parts, Items.Parts)))*Cost))), DBO.FormatNumber(Case When (Total-Case When SalesReturn=1 then 1 else -1 end * PosTickets.Discount) = 0 Then 0 else ((Total-Case When SalesReturn=1 then 1 else -1 end * PosTickets.Discount)-(sum((Packs+Isnull(Bonus, 0)+Units/Convert(Float, Isnull(PosItems.Parts, Items.Parts)))*Cost)))/(Total-Case When SalesReturn=1 then 1 else -1 end * PosTickets.Discount) * 100 END), Cards.Name, {Functions.AdjustIIF("Collected=1", "'مسددة'", "'غير مسددة'")} from Cards Right Join (Items Inner Join (PosItems Inner Join PosTickets On PosItems.TicketID = PosTickets.ID) On Items.ID = PosItems.ItemID) On Cards.ID = PosTickets.CustomerID Where zTime >= {IdeaAdo.FormatFullDate(DateFrom)} And zTime <= {IdeaAdo.FormatFullDate(DateTo)} {selectCriteria} Group by PosTickets.Id, zTime, CustomerType, DiscountOnItems, PosTickets.Total, PosTickets.Discount, SalesReturn, Cards.Name, Collected Order By PosTickets.Id Desc";

            List<string> headers = new List<string>() { "كود البيع", "تاريخ البيع", "العملية", "*القيمة بدون خصم", "*الخصم", "*القيمة بعد الخصم", "نسبة الخصم", "*تكلفة الأصناف", "*الربحية", "نسبة الربحية", "اسم العميل", "حالة السداد" };

            new IdeaReport().ShowReport(headers, sql, "Sales Profit Analysis ", "");

        }

        private void SalesGainReportButton_Click(object sender, RoutedEventArgs e)
        {
            // The window runs from three months back to one month ahead, with the collection
            // status unfiltered.
            this.SalesProfit(DateTime.Now.AddMonths(-3), DateTime.Now.AddMonths(1), loadedID);

        }

        private void UnCollectedSalesReportButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> headers = new List<string>() { "كود الصنف", "الصنف", "الكمية", "الوحدات", "سعر البيع", "*المجموع", "المنتسب 1", "المنتسب 2" };
            // Lists the customer's uncollected items, excluding CustomerType 4. Lines are grouped
            // by item, sub-customer fields, price and parts, so one item can appear more than
            // once.
            string sql = "select items.ID, Items.Name, sum(Packs) as PKS, sum(Units) as UTS, PosItems.SalesPrice, dbo.FormatNumber((sum(Packs) + sum(Units) / Cast(Isnull(PosItems.Parts, Items.Parts) as Float)) * PosItems.SalesPrice) as Total, SubCustomer, SubCustomerX from Cards Right Join (Categories Inner Join (Suppliers As VendorCards Inner Join (items inner join (posItems inner join posTickets on PosItems.TicketID = postickets.id) on items.id=positems.itemID) On VendorCards.ID = Items.Vendor_Id) On Categories.ID = Items.Form_ID) On Cards.ID = PosTickets.CustomerID Where CustomerType<>4 And CustomerID=" + loadedID.ToString() + " And Collected=0 group by items.ID, Items.Name, SubCustomer, SubCustomerX, PosItems.SalesPrice, Isnull(PosItems.Parts, Items.Parts) order by Items.name";
            new IdeaReport().ShowReport(headers, sql, "تقرير المبيعات - بالأصناف - مجمعة للعميل ", "");
        }

        private void SubCustomersButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void PrintitemReportButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk1 = new IdeaBulkSql();
            if (bulk1.OpenConnection(false))
            {
                // Get all sales made for customer
                bulk1.Get($"SELECT STUFF((SELECT ',' + CAST(ID AS VARCHAR) FROM posTickets WHERE CustomerID={loadedID} Order By ID ASC FOR XML PATH('')),1,1,'')");

                // Get list of items and related invoices for each
                bulk1.Then("Select Name, PosItems.SalesPrice, Case When sum(Units) = 0 then Cast(sum(Packs) as Varchar(6)) else Cast(sum(Packs) as Varchar(6)) + ':' + Cast(sum(Units) as Varchar(6)) End, DBO.FormatNumber(PosItems.SalesPrice * (100-Discount)/100*(100-Isnull(PosItems.ExtraDiscount, 0))/100*(Sum(Packs+Units/Convert(Float, Isnull(Positems.Parts, Items.Parts))))), TicketID From Items Inner Join PosItems On Items.ID = PosItems.ItemId Where TicketID IN (<LastGet>[0]) AND ISCONTENT=0 Group By Name, PosItems.SalesPrice, PosItems.Discount, PosItems.ExtraDiscount, Positems.Parts, Items.Parts, PosItems.ID, TicketID Order By PosItems.ID ASC");

                bulk1.Results += (s1, e1) =>
                {
                    IdeaTemplatePrinting pi = new IdeaTemplatePrinting(5, 3, 1, 1);
                    pi._PrinterToUse = Settings.ReportsPrinter;
                    pi.InitTemplate("SalesMadeToCustomer.tml", "main");
                    pi.Preview();
                };

                bulk1.Execute("", "", false, true, false, null, "", 0, true);
            }
        }

        private void indebtednessButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void payableButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
