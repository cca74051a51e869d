/*
 * Shows a sales dashboard of four pie charts for one date window, summing point-of-sale data
 * across each branch in the branch selector. On load, the window sets that window from the
 * selected range kind. LoadDashboard then builds four aggregate queries and queues them on one
 * bulk SQL object; each is a UNION ALL of one subquery per branch database, wrapped in an outer
 * query that totals across branches. A results handler, attached before Execute, reads the result
 * tables in the order the queries were queued and rebuilds the charts on the UI thread. Refresh,
 * branch selection and the inherited refresh callback all rerun the same load with the stored date
 * window.
 */
using Privemex.Framework;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : IdeaMdiChild
    {
        /// <summary>
        /// Collects this window's queries through Get, runs them on Execute and reports them
        /// through Results; one instance serves every load.
        /// </summary>
        private IdeaBulkSql _Bulk = new IdeaBulkSql();
        public Dashboard()
        {
            InitializeComponent();
            // The queries read BranchesCombo's selection, so loading waits for Loaded instead of
            // running in the constructor.
            Loaded += Dashboard_Loaded;
            // Lets XAML bindings resolve against this window's own properties, such as the label
            // formatter.
            DataContext = this;
        }

        public Func<LiveCharts.ChartPoint, string> PointLabel { get; set; }

        private void Dashboard_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshButton.Focus();
            SetRange();
            LoadDashboard();
            // Handed to the base class as a reload callback; it reruns only LoadDashboard, so the
            // date window is not recomputed.
            _RefreshData = () =>
            {
                LoadDashboard();
            };
        }
        /// <summary>
        /// The defaults cover today from 00:00:00 to 23:59:59, fixed when the window is
        /// constructed; SetRange leaves them untouched for Day.
        /// </summary>
        DateTime startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        DateTime endTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

        /// <summary>
        /// Day is the zero value, so an unset type means Day.
        /// </summary>
        public enum DashBoardSelecttype
        {
            Day,
            Week,
            Month,
            Year
        }

        public DashBoardSelecttype type { get; set; }

        /// <summary>
        /// Overwrites startTime and endTime for Week, Month and Year; with no Day case, Day keeps
        /// the construction-time defaults. In this class it is called only from the Loaded handler.
        /// </summary>
        public void SetRange()
        {
            switch (type)
            {
                case DashBoardSelecttype.Month:
                    startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
                    // DaysInMonth gives the last day, e.g. February 2024 yields 29, so the end is
                    // 29 February 23:59:59.
                    endTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
                    break;
                case DashBoardSelecttype.Week:
                    // DayOfWeek counts Sunday as 0 and Friday as 5, so this lands on a Friday: on
                    // a Wednesday (3) it adds 2 days, and on a Saturday (6) it subtracts 1,
                    // landing on the previous day.
                    startTime = DateTime.Today.AddDays(5 - (int)DateTime.Today.DayOfWeek).Date;
                    // The end is that Friday at 23:59:59; the start then moves six days back to
                    // the Saturday, giving a seven-day window.
                    endTime = startTime.AddDays(1).AddSeconds(-1);
                    startTime = startTime.AddDays(-6);
                    break;
                case DashBoardSelecttype.Year:
                    startTime = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);
                    endTime = new DateTime(DateTime.Now.Year, 12, DateTime.DaysInMonth(DateTime.Now.Year, 12), 23, 59, 59);
                    break;
            }
        }
        /// <summary>
        /// Reruns all four queries for the current startTime, endTime and BranchesCombo selection;
        /// if the connection cannot be opened, the window closes instead.
        /// </summary>
        public void LoadDashboard()
        {

            // Pie slice labels read as "Title (value)"; every series built below is given this
            // formatter.
            LabelPoint = chartPoint =>
                string.Format("{0} ({1})", chartPoint.SeriesView.Title, chartPoint.Y);



            if (_Bulk.OpenConnection(true))
            {
                //query sales by type
                string query;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // Adds one subquery per selected branch, joined with UNION ALL so that identical
                // rows from different branches are all kept; the outer query then sums them per
                // customer type.
                foreach (BranchesClass b in BranchesCombo._SelectedBranches)
                {
                    if (sb.Length > 0)
                        sb.Append(" UNION ALL ");
                    // The two-dot name addresses posTickets in each branch's own database under
                    // its default schema. The date bounds are inlined as text produced by
                    // IdeaAdo.FormatFullDate.
                    sb.Append("SELECT ISNULL(sum(total), 0) Totalz, posTickets.CustomerType " +
                   $"FROM {b.Database}..posTickets " +
                   $"where posTickets.zTime Between {IdeaAdo.FormatFullDate(startTime)} And {IdeaAdo.FormatFullDate(endTime)} " +
                   "GROUP by posTickets.CustomerType");

                }


                // Column 0 is the summed total and column 1 the customer type code; the handler
                // reads them by these positions.
                query = "Select Sum(Totalz) T1, CustomerType From (" + sb.ToString() + ") AS Z GROUP by CustomerType ORDER BY T1 desc";
                // The builder is reused for the next query, so it must be emptied here or the next
                // loop would append to this text.
                sb.Clear();

                _Bulk.Get(query);




                //query sales by department

                foreach (BranchesClass b in BranchesCombo._SelectedBranches)
                {
                    if (sb.Length > 0)
                        sb.Append(" UNION ALL ");
                    // Items and Departments are unqualified, so they come from the connection's
                    // current database, while posItems and posTickets come from each branch
                    // database.
                    sb.Append("SELECT Departments.Name Department, " +
               $"ISNULL(sum(PosItems.SalesPrice*(Packs+Units/Cast(Isnull(PosItems.Parts, Items.Parts) as float))),0) Count " +
               "FROM Items With (NOLOCK) " +
               "INNER JOIN Departments With (NOLOCK) ON Items.MainCategoryID = Departments.ID " +
               $"INNER JOIN {b.Database}..posItems ON posItems.ItemID = Items.ID " +
               $"INNER JOIN {b.Database}..posTickets ON posItems.TicketID = posTickets.id " +
               $"where posTickets.zTime Between {IdeaAdo.FormatFullDate(startTime)} And {IdeaAdo.FormatFullDate(endTime)} " +
               "GROUP by Departments.Name");
                }



                // Column 0 is the department name and column 1 its summed amount, the reverse of
                // the first query's column order.
                query = "Select Department, Sum(Count) T1 From (" + sb.ToString() + ") AS Z GROUP by Department ORDER BY T1 desc";
                sb.Clear();
                _Bulk.Get(query);



                //query fresh and discounted
               
                foreach (BranchesClass b in BranchesCombo._SelectedBranches)
                {
                    if (sb.Length > 0)
                        sb.Append(" UNION ALL ");
                    // Two scalar subqueries count the tickets with a nonzero Discount and with a
                    // zero Discount; under SQL comparison rules, a ticket whose Discount is NULL
                    // matches neither.
                    sb.Append($"SELECT (SELECT COUNT(*) D1 FROM {b.Database}..posTickets WHERE Discount<>0 AND ztime BETWEEN {IdeaAdo.FormatFullDate(startTime)} AND {IdeaAdo.FormatFullDate(endTime)}) Discounted, " +
              $"(Select Count(*) FROM {b.Database}..posTickets WHERE Discount=0 AND ztime BETWEEN {IdeaAdo.FormatFullDate(startTime)} AND {IdeaAdo.FormatFullDate(endTime)}) Non"
              );
                }


                // With no GROUP BY, the outer SUMs return exactly one row, which the handler reads
                // as Rows[0].
                query = "Select Sum(Discounted) T1, Sum(Non) NonDiscountTotal From (" + sb.ToString() + ") AS Z";
                sb.Clear();
                _Bulk.Get(query);

                //query discount to total

              
                foreach (BranchesClass b in BranchesCombo._SelectedBranches)
                {
                    if (sb.Length > 0)
                        sb.Append(" UNION ALL ");
                    // A branch with no tickets in range yields a NULL total, which the outer SUM
                    // skips.
                    sb.Append($"SELECT Isnull(sum(discount), 0) Discount, sum(total) Total from {b.Database}..posTickets " +
                $"WHERE ztime BETWEEN {IdeaAdo.FormatFullDate(startTime)} AND {IdeaAdo.FormatFullDate(endTime)}"
                );
                }

                query = "Select Sum(Discount) T1, Sum(Total) DiscountTotal From (" + sb.ToString() + ") AS Z";
                sb.Clear();
                _Bulk.Get(query);

                //execute

                _Bulk.Results += (s2, e2) =>
                {
                    // The chart objects belong to the window's thread, so the updates are
                    // marshalled through the Dispatcher.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // On failure nothing is cleared or redrawn, so the charts keep their
                        // previous series.
                        if (!e2.Result.IsSuccessful)
                        {
                            new IdeaMessage().MessageBox("errorLoading".Translate(), 10);
                            return;
                        }

                        // After Clear, the title search below can only match series added earlier
                        // in this same pass.
                        SalesByTypes.Series.Clear();
                        foreach (DataRow dr in e2.Result.Gets[0].Table.Rows)
                        {

                            double value = Double.Parse(dr[0].ToString());
                            int tickettype = Int32.Parse(dr[1].ToString());
                            string Type;
                            switch (tickettype)
                            {
                                case (int)CustomerType.HomeDelivery:
                                    Type = "Delivery Sales".Translate();
                                    break;
                                case (int)CustomerType.Credit:
                                    Type = "Credit Sales".Translate();
                                    break;
                                case (int)CustomerType.Cash:
                                    Type = "Cash Sales".Translate();
                                    break;
                                default:
                                    Type = "others".Translate();
                                    break;
                            }
                            var title = Type;
                            bool found = false;
                            foreach (PieSeries existingSeries in SalesByTypes.Series)
                            {
                                if (existingSeries.Title == title)
                                {
                                    existingSeries.Values[0] = value;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                SalesByTypes.Series.Add(new PieSeries()
                                {
                                    Title = title,
                                    DataLabels = true,
                                    Values = new ChartValues<double> { value },
                                    LabelPoint = LabelPoint
                                });
                            }
                        }

                        // Department rows, with the name in column 0 and the amount in column 1.
                        var Sales = e2.Result.Gets[1].Table;

                        int count = 1;
                        SalesByDepartments.Series.Clear();
                        // Create the series in the chart based on the Sales : 
                        foreach (DataRow dr in Sales.Rows)
                        {

                            double value = Double.Parse(dr[1].ToString());

                            bool found = false;
                            foreach (PieSeries existingSeries in SalesByDepartments.Series)
                            {
                                if (existingSeries.Title == dr[0].ToString())
                                {

                                    existingSeries.Values[0] = value;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                SalesByDepartments.Series.Add(new PieSeries
                                {
                                    Title = dr[0].ToString(),
                                    DataLabels = true,
                                    Values = new ChartValues<double> { value },
                                    LabelPoint = LabelPoint
                                });
                            }
                            count++;
                        }

                        FreshVsDiscounted.Series.Clear();
                        // The single aggregate row: column 0 is the discounted-ticket count and
                        // column 1 the zero-discount count.
                        int discounted = e2.Result.Gets[2].Table.Rows[0].ItemArray[0].ToInt();
                        int non = e2.Result.Gets[2].Table.Rows[0].ItemArray[1].ToInt();
                        // Gated on the sales-by-type table, so both slices are drawn only when
                        // that table has rows for the window.
                        if (e2.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            PieSeries first = null;
                            // The series were just cleared, so Count is zero, first stays null and
                            // both slices are added anew on each load.
                            if (FreshVsDiscounted.Series.Count > 0)
                            {
                                first = (PieSeries)FreshVsDiscounted.Series.First(q => q.Title == "discountedSales".Translate());
                            }
                            if (first == null)
                            {
                                FreshVsDiscounted.Series.Add(new PieSeries
                                {

                                    Title = "discountedSales".Translate(),
                                    DataLabels = true,
                                    Values = new ChartValues<int> { discounted },
                                    LabelPoint = LabelPoint

                                });


                                FreshVsDiscounted.Series.Add(new PieSeries
                                {
                                    Title = "freshSales".Translate(),
                                    DataLabels = true,
                                    Values = new ChartValues<int> { non },
                                    LabelPoint = LabelPoint

                                });
                            }
                            else
                            {
                                first.Values[0] = discounted;
                                FreshVsDiscounted.Series.First(q => q.Title == "freshSales".Translate()).Values[0] = non;
                            }

                        }

                        DiscountToTotal.Series.Clear();
                        // These stay 0 when the query returns no row, and the slices then show
                        // zero.
                        double totalDiscountsPrice = 0;
                        double totalsPrice = 0;
                        if (e2.Result.Gets[3].Table.Rows.Count > 0)
                        {
                            // Column 0 is the summed discount and column 1 the summed ticket
                            // total.
                            totalDiscountsPrice = e2.Result.Gets[3].Table.Rows[0].ItemArray[0].ToDouble();
                            totalsPrice = e2.Result.Gets[3].Table.Rows[0].ItemArray[1].ToDouble();
                        }
                            

                        // This is also gated on the sales-by-type table rather than on this
                        // query's own rows.
                        if (e2.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            PieSeries first = null;
                            // As above, the cleared collection leaves first null, so both slices
                            // are created on each load.
                            if (DiscountToTotal.Series.Count > 0)
                                first = (PieSeries)DiscountToTotal.Series.First(q => q.Title == "discountValue".Translate());

                            if (first == null)
                            {
                                DiscountToTotal.Series.Add(new PieSeries
                                {
                                    Title = "discountValue".Translate(),
                                    DataLabels = true,
                                    Values = new ChartValues<double> { totalDiscountsPrice },
                                    LabelPoint = LabelPoint

                                });


                                DiscountToTotal.Series.Add(new PieSeries
                                {
                                    Title = "totalValue".Translate(),
                                    DataLabels = true,
                                    Values = new ChartValues<double> { totalsPrice },
                                    LabelPoint = LabelPoint

                                }); 
                            }
                            else
                            {
                                first.Values[0] = totalDiscountsPrice;
                                DiscountToTotal.Series.First(q => q.Title == "totalValue".Translate()).Values[0] = totalsPrice;
                            }


                        }


                    }), null);
                };

                // Runs the queued queries; the charts change only inside the Results handler.
                _Bulk.Execute();


            }
            else
            {
                // Without a connection there is nothing to show, so the dashboard window closes.
                this.Close();
            }
        }

        public Func<ChartPoint, string> LabelPoint { get; set; }

        /// <summary>
        /// Reloads with the existing date window; SetRange is not called, so a Day view opened
        /// before midnight keeps showing that day.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            LoadDashboard();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// A change in branch selection reruns the queries over the new branch list.
        /// </summary>
        private void BranchesCombo__OnAfterSelect()
        {
            LoadDashboard();
        }
    }
}
