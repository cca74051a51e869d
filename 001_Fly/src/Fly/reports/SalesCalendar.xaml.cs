/*
 * Shows a monthly sales calendar for the selected branches, with one value per day, and opens an
 * hourly chart when a day is clicked. Year, month, sales type and display type come from combo
 * boxes; any change to them, or to the branch selection, redraws the calendar and calls LoadData
 * again. LoadData builds one SQL Server query that sums ticket totals or counts ticket ids per day
 * across every selected branch database. It queues that query on the shared _Bulk object, runs it,
 * and writes the per-day results into SalesMonthlyReport when the Results event fires. The print
 * handler reads those displayed day values back into a template.
 */
using Fly;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Privemex.Framework
{
    public partial class SalesCalendar : IdeaMdiChild
    {
        public SalesCalendar()
        {
            InitializeComponent();
            // The combos are filled in the Loaded handler, not here, so that the controls exist
            // before items are added.
            Loaded += ActualSales_Loaded;
        }
        /// <summary>
        /// Shared by LoadData and the day-click handler. In each, queries are queued with Get, a
        /// Results handler is attached, and Execute runs the batch.
        /// </summary>
        private IdeaBulkSql _Bulk = new IdeaBulkSql();

        private void ActualSales_Loaded(object sender, RoutedEventArgs e)
        {
            SalesTypeCheckedCombo._OnAcceptedCheckChanges += () =>
            {
                var _checkedString = SalesTypeCheckedCombo._GetCheckedItemsString;
            };
            // Years 2000 to 2100 inclusive are offered, with the current year preselected. Months
            // 1 to 12 are handled the same way below.
            for (int i = 2000; i < 2101; i++)
            {
                if (DateTime.Now.Year == i)
                { YearCombo.Items.Add(new ComboBoxItem() { Content = i, IsSelected = true }); }
                else { YearCombo.Items.Add(new ComboBoxItem() { Content = i }); }
            }
            for (int i = 1; i < 13; i++)
            {
                if (DateTime.Now.Month == i)
                { MonthCombo.Items.Add(new ComboBoxItem() { Content = i, IsSelected = true }); }
                else { MonthCombo.Items.Add(new ComboBoxItem() { Content = i }); }
            }
            // The position of each label is the SalesTypeCombo index that the customerCriteria
            // chains in this class test. Reordering this list changes which filter each label
            // applies.
            foreach (string salesType in new[] { "allSales".Translate(), "cashSales".Translate(), "creditSales".Translate(), "insuranceSales".Translate(), "deliverySales".Translate(), "callCenterSales".Translate(), "cashAndDeliverySales".Translate(), "wholeSales".Translate(), "nonWholesaleSales".Translate() })
                SalesTypeCombo.Items.Add(new ComboBoxItem() { Content = salesType });
            SalesTypeCombo.SelectedIndex = 0;
            foreach (string displayType in new[] { "salesValue".Translate(), "salesCount".Translate() })
                DisplayTypeCombo.Items.Add(new ComboBoxItem() { Content = displayType });
            DisplayTypeCombo.SelectedIndex = 0;
            // The first load runs before the SelectionChanged handlers are attached, so the
            // selections made above do not each trigger a reload.
            LoadData();
            _RefreshData = () => { LoadData(); };
            // All four combos share one handler, which redraws the month grid and then reloads.
            this.SalesTypeCombo.SelectionChanged += SalesTypeCombo_SelectionChanged;
            this.MonthCombo.SelectionChanged += SalesTypeCombo_SelectionChanged;
            this.YearCombo.SelectionChanged += SalesTypeCombo_SelectionChanged;
            this.DisplayTypeCombo.SelectionChanged += SalesTypeCombo_SelectionChanged;
            SalesMonthlyReport.OnDayMouseDown += SalesMonthlyReport_OnDayMouseDown;
        }
        private void SalesMonthlyReport_OnDayMouseDown(int day)
        {
            string customerCriteria = "";
            // The Content of each item was stored as an int when the combos were filled, so the
            // cast recovers the year and month.
            int selectedYear = (int)(YearCombo.SelectedValue as ComboBoxItem).Content;
            int selectedMonth = (int)(MonthCombo.SelectedValue as ComboBoxItem).Content;
            // Builds a WHERE fragment from the sales type index. Each fragment ends in "And " so
            // that the zTime condition can follow it directly. Index 0 (all sales) and any other
            // index get a single space, which leaves only the date condition.
            if (this.SalesTypeCombo.SelectedIndex == 1)
            {
                customerCriteria = string.Format("CustomerType IN ({0}, {1}) And ", (int)CustomerType.Cash, (int)CustomerType.UncollectedSales);
            }
            else if (this.SalesTypeCombo.SelectedIndex == 2)
            {
                customerCriteria = string.Format("Wholesales Is Null And CustomerType IN ({0}) And ", (int)CustomerType.Credit);
            }
            else if (this.SalesTypeCombo.SelectedIndex == 3)
            {
                customerCriteria = string.Format("CustomerType IN ({0}) And ", (int)CustomerType.CreditInsurance);
            }
            else if (this.SalesTypeCombo.SelectedIndex == 4)
            {
                customerCriteria = string.Format("CustomerType IN ({0}, {1}, {2}) And ", (int)CustomerType.HomeDelivery, (int)CustomerType.CallcenterDelivery, (int)CustomerType.CallcenterBranchCollect);
            }
            else if (this.SalesTypeCombo.SelectedIndex == 5)
            {
                customerCriteria = string.Format("CustomerType IN ({0}, {1}) And ", (int)CustomerType.CallcenterDelivery, (int)CustomerType.CallcenterBranchCollect);
            }
            else if (this.SalesTypeCombo.SelectedIndex == 6)
            {
                customerCriteria = string.Format("CustomerType IN ({0}, {1}, {2}, {3}, {4}) And ", (int)CustomerType.Cash, (int)CustomerType.UncollectedSales, (int)CustomerType.HomeDelivery, (int)CustomerType.CallcenterDelivery, (int)CustomerType.CallcenterBranchCollect);
            }
            else if (this.SalesTypeCombo.SelectedIndex == 7)
            {
                customerCriteria = "Wholesales =1 And ";
            }
            else if (this.SalesTypeCombo.SelectedIndex == 8)
            {
                customerCriteria = "Wholesales Is Null And ";
            }
            else
            {
                customerCriteria = " ";
            }
            // The day's window runs from midnight plus OpenHour to 23:59:59 plus CloseHour. For
            // example, OpenHour 6 and CloseHour 3 give 06:00 to 02:59:59 on the next day, so late
            // sales count toward the clicked day.
            DateTime date = new DateTime(selectedYear, selectedMonth, day,0,0,0).AddHours(Settings.OpenHour);
            DateTime date2 = new DateTime(selectedYear, selectedMonth, day, 23, 59, 59).AddHours(Settings.CloseHour);
            StringBuilder sbBraches = new StringBuilder();
            string query;
            // Each selected branch contributes one grouped subquery against its own database's
            // posTickets, and the subqueries are joined with UNION ALL.
            foreach (BranchesClass branch in BranchesCombo._SelectedBranches)
            {
                if (sbBraches.Length > 0)
                {
                    sbBraches.Append(" UNION ALL ");
                }
                if (this.DisplayTypeCombo.SelectedIndex == 0)
                {
                    // Convert style 108 gives hh:mi:ss, and VarChar(2) keeps only the hour, so
                    // rows are grouped per hour. The value is sum(total) for index 0 and count(id)
                    // otherwise.
                    sbBraches.Append("Select sum(total) ValueZ, Convert(VarChar(2), ztime, 108) Hour From " + branch.Database + "..posTickets Where " + customerCriteria + " zTime Between " + IdeaAdo.FormatFullDate(date, DatabaseTypesEnum.SqlServer) + " AND " + IdeaAdo.FormatFullDate(date2, DatabaseTypesEnum.SqlServer) + " Group by Convert(VarChar(2), ztime, 108)");
                }
                else
                {
                    sbBraches.Append("Select count(id) ValueZ, Convert(VarChar(2), ztime, 108) Hour from " + branch.Database + "..posTickets Where " + customerCriteria + " zTime Between " + IdeaAdo.FormatFullDate(date, DatabaseTypesEnum.SqlServer) + " AND " + IdeaAdo.FormatFullDate(date2, DatabaseTypesEnum.SqlServer) + " Group by Convert(VarChar(2), ztime, 108)");
                }
            }
            // The outer query adds the branches' values for the same hour, giving one row per
            // hour.
            query = "Select Sum(ValueZ) ValueZ, Hour From (" + sbBraches.ToString() + ") As Z Group By Hour";
            if (_Bulk.OpenConnection(false))
            {
                _Bulk.Get(query);
                // The handler is attached before Execute. It posts the chart creation to the UI
                // dispatcher and passes the table of the single queued query, Gets[0].
                _Bulk.Results += (object s, ResultsEventArgs e) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SalesCalenderChart newScreen = new SalesCalenderChart();
                        newScreen.ShowDialog(e.Result.Gets[0].Table);

                    }));
                };
                _Bulk.Execute("", "", false, true, false, null, "", 20, true);
            }

        }
        public void LoadData()
        {
            // Totals and day cells are cleared first, so a failed or empty load leaves zeros
            // instead of the previous month's figures.
            Total._Text = "0.00";
            TotalAvg._Text = "0.00";
            SalesMonthlyReport._Clear();
            SalesMonthlyReport._DataTextAlignment = System.Windows.TextAlignment.Center;
            try
            {
                // If the connection cannot be opened, the else branch closes the window.
                if (_Bulk.OpenConnection(true))
                {
                    string customerCriteria = "";
                    int selectedYear = (int)(YearCombo.SelectedValue as ComboBoxItem).Content;
                    int selectedMonth = (int)(MonthCombo.SelectedValue as ComboBoxItem).Content;
                    if (this.SalesTypeCombo.SelectedIndex == 1)
                    {
                        customerCriteria = string.Format("CustomerType IN ({0}, {1}) And ", (int)CustomerType.Cash, (int)CustomerType.UncollectedSales);
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 2)
                    {
                        customerCriteria = string.Format("Wholesales Is Null And CustomerType IN ({0}) And ", (int)CustomerType.Credit);
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 3)
                    {
                        customerCriteria = string.Format("CustomerType IN ({0}) And ", (int)CustomerType.CreditInsurance);
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 4)
                    {
                        customerCriteria = string.Format("CustomerType IN ({0}, {1}, {2}) And ", (int)CustomerType.HomeDelivery, (int)CustomerType.CallcenterDelivery, (int)CustomerType.CallcenterBranchCollect);
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 5)
                    {
                        customerCriteria = string.Format("CustomerType IN ({0}, {1}) And ", (int)CustomerType.CallcenterDelivery, (int)CustomerType.CallcenterBranchCollect);
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 6)
                    {
                        customerCriteria = string.Format("CustomerType IN ({0}, {1}, {2}, {3}, {4}) And ", (int)CustomerType.Cash, (int)CustomerType.UncollectedSales, (int)CustomerType.HomeDelivery, (int)CustomerType.CallcenterDelivery, (int)CustomerType.CallcenterBranchCollect);
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 7)
                    {
                        customerCriteria = "Wholesales =1 And ";
                    }
                    else if (this.SalesTypeCombo.SelectedIndex == 8)
                    {
                        customerCriteria = "Wholesales Is Null And ";
                    }
                    else
                    {
                        customerCriteria = " ";
                    }
                    StringBuilder sbBraches = new StringBuilder();
                    StringBuilder sbCharges = new StringBuilder();
                    // The transfer figures are built only when the cloud user's master login
                    // matches this specific login name, the first selected branch's login name
                    // differs from it, and the sales type is wholesale (7) or non-wholesale (8).
                    if (IdeaSettings.CloudUser.MasterLogin == "samplestore" && this.BranchesCombo._SelectedBranches[0].LoginName != "samplestore")
                    {
                        if (this.SalesTypeCombo.SelectedIndex == 7 || this.SalesTypeCombo.SelectedIndex == 8)
                        {
                            foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
                            {
                                // The " UNION ALL Select " separator starts every branch row after
                                // the first. The first row gets its "Select" from the outer query
                                // at the point where sbCharges is used.
                                if (sbCharges.Length > 0)
                                {
                                    sbCharges.Append(" UNION ALL Select ");
                                }
                                StringBuilder days_Sb = new StringBuilder();
                                for (int i = 1; i <= DateTime.DaysInMonth(selectedYear, selectedMonth); i++)
                                {
                                    DateTime d = new DateTime(selectedYear, selectedMonth, i).AddHours(Settings.OpenHour);
                                    DateTime d2 = new DateTime(selectedYear, selectedMonth, i, 23, 59, 59).AddHours(Settings.CloseHour);
                                    if (DisplayTypeCombo.SelectedIndex == 0)
                                    {
                                        // Each day becomes a scalar subquery aliased S01, S02 and
                                        // so on, over BranchTransfers sent from this branch in the
                                        // same opening-to-closing window as the ticket query.
                                        days_Sb.Append(string.Format("(Select ISNULL(sum(SalesValue), 0) TicketsTotal From BranchTransfers Where FromBranchID={0} And zTime Between {1} And {2}) S{3}, ", branch.ID, IdeaAdo.FormatFullDate(d, DatabaseTypesEnum.SqlServer), IdeaAdo.FormatFullDate(d2, DatabaseTypesEnum.SqlServer), i.ToString("00")));
                                    }
                                    else
                                    {
                                        days_Sb.Append(string.Format("(Select count(id) TicketsCount From BranchTransfers Where FromBranchID={0} And zTime Between {1} And {2}) S{3}, ", branch.ID, IdeaAdo.FormatFullDate(d, DatabaseTypesEnum.SqlServer), IdeaAdo.FormatFullDate(d2, DatabaseTypesEnum.SqlServer), i.ToString("00")));
                                    }
                                }
                                // Drops the trailing ", " left after the last day's subquery.
                                sbCharges.Append(days_Sb.ToString().Substring(0, days_Sb.Length - 2));
                            }
                            // Clearing the filter makes the PosTickets query below cover all
                            // ticket types. The wholesale or non-wholesale split then comes from
                            // the transfer figures instead.
                            customerCriteria = " ";
                        }
                    }
                    // Builds one row per branch with one column per day, using the same S01..Snn
                    // aliases as the transfer query, so both result tables line up column for
                    // column.
                    foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
                    {
                        if (sbBraches.Length > 0)
                        {
                            sbBraches.Append(" UNION ALL Select ");
                        }
                        StringBuilder days_Sb = new StringBuilder();
                        for (int i = 1; i <= DateTime.DaysInMonth(selectedYear, selectedMonth); i++)
                        {
                            DateTime d = new DateTime(selectedYear, selectedMonth, i).AddHours(Settings.OpenHour);
                            DateTime d2 = new DateTime(selectedYear, selectedMonth, i, 23, 59, 59).AddHours(Settings.CloseHour);
                            if (DisplayTypeCombo.SelectedIndex == 0)
                            {
                                days_Sb.Append("(Select ISNULL(sum(Total), 0) TicketsTotal From " + branch.Database + "..PosTickets Where " + customerCriteria + "zTime Between " + IdeaAdo.FormatFullDate(d, DatabaseTypesEnum.SqlServer) + " And " + IdeaAdo.FormatFullDate(d2, DatabaseTypesEnum.SqlServer) + ") S" + i.ToString("00") + ", ");
                            }
                            else
                            {
                                days_Sb.Append("(Select count(id) TicketsCount From " + branch.Database + "..PosTickets Where " + customerCriteria + "zTime Between " + IdeaAdo.FormatFullDate(d, DatabaseTypesEnum.SqlServer) + " And " + IdeaAdo.FormatFullDate(d2, DatabaseTypesEnum.SqlServer) + ") S" + i.ToString("00") + ", ");
                            }
                        }
                        sbBraches.Append(days_Sb.ToString().Substring(0, days_Sb.Length - 2));
                    }
                    string daysSelect = "";
                    // Sums each day column across the branch rows. For example, February 2024 has
                    // 29 days, which gives SUM(S01),...,SUM(S29) once the trailing comma is
                    // removed.
                    for (int i = 1; i <= DateTime.DaysInMonth(selectedYear, selectedMonth); i++)
                    {
                        daysSelect += "SUM(S" + i.ToString("00") + "),";
                    }
                    string query = "Select " + daysSelect.Substring(0, daysSelect.Length - 1) + " FROM (Select " + sbBraches.ToString() + ") AS Z";
                    // Queue order sets the result indexes: the ticket query is Gets[0] and the
                    // transfer query, when present, is Gets[1].
                    _Bulk.Get(query);
                    if (sbCharges.Length > 0)
                    {
                        query = "Select " + daysSelect.Substring(0, daysSelect.Length - 1) + " FROM (Select " + sbCharges.ToString() + ") AS Z";
                        _Bulk.Get(query);
                    }
                    _Bulk.Results += (object s, ResultsEventArgs e) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (e.Result.IsSuccessful)
                            {
                                double total = 0;
                                int count = 0;
                                var _tbl = e.Result.Gets[0].Table;
                                // For wholesale, the transfer figures are shown instead of the
                                // ticket figures.
                                if (sbCharges.Length > 0 && this.SalesTypeCombo.SelectedIndex == 7)
                                {
                                    _tbl = e.Result.Gets[1].Table;
                                }
                                // Each column holds the value for one day, so column i fills
                                // calendar day i + 1.
                                for (int i = 0; i < _tbl.Columns.Count; i++)
                                {
                                    double _dayValue = float.Parse(_tbl.Rows[0][i].ToString());
                                    // For non-wholesale, each day's transfers are subtracted from
                                    // that day's ticket value.
                                    if (sbCharges.Length > 0 && this.SalesTypeCombo.SelectedIndex == 8)
                                    {
                                        _dayValue = _dayValue - e.Result.Gets[1].Table.Rows[0][i].ToDouble();
                                    }
                                    // Days with a value of zero are left blank and are not
                                    // counted. For example, a total of 900 spread over 3 non-zero
                                    // days gives an average of 300, not 900 divided by the number
                                    // of days in the month.
                                    if (_dayValue != 0)
                                    {
                                        count++;
                                        SalesMonthlyReport._SetDayContent(i + 1, _dayValue.ToString(IdeaSettings.NumberFormat));
                                        total += _dayValue;
                                    }
                                }
                                Total._Text = total.ToString("0");
                                if (count > 0)
                                {
                                    TotalAvg._Text = (total / count).ToString("0");
                                }
                            }
                        }), System.Windows.Threading.DispatcherPriority.Loaded);
                    };

                    _Bulk.Execute("", "", false, true, false, null, "", 60, true);
                }
                else
                {
                    // Closing the window is the only response when no connection can be opened.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while building or starting the load is shown in a message
                // box and is not rethrown.
                MessageBox.Show("Error:\n" + ex.Message);
            }
        }
        private void SalesTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedYear = (int)(YearCombo.SelectedValue as ComboBoxItem).Content;
            int selectedMonth = (int)(MonthCombo.SelectedValue as ComboBoxItem).Content;
            // The calendar's month and year are set and the grid is redrawn before LoadData runs,
            // so the day cells exist when the results are written into them.
            this.SalesMonthlyReport._Month = selectedMonth;
            this.SalesMonthlyReport._Year = selectedYear;
            this.SalesMonthlyReport._DrawMonth();
            LoadData();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_print(object sender, RoutedEventArgs e)
        {
            IdeaTemplatePrinting printing = new IdeaTemplatePrinting(5, 3, 1, 1);
            // Fills the "main" section of the SalesCalender.tml template.
            printing.InitTemplate("SalesCalender.tml", "main");
            int selectedYear = (int)(YearCombo.SelectedValue as ComboBoxItem).Content;
            int selectedMonth = (int)(MonthCombo.SelectedValue as ComboBoxItem).Content;
            int days = DateTime.DaysInMonth(selectedYear, selectedMonth);
            DateTime date = new DateTime(selectedYear, selectedMonth, 1, 0, 0, 0);
            // The first day's DayOfWeek name is parsed into IdeaCalendar.DayWeek, and that
            // member's integer value is the slot offset for day 1.
            int firstDayInMonth = (int)(IdeaCalendar.DayWeek)Enum.Parse(typeof(IdeaCalendar.DayWeek), date.DayOfWeek.ToString());
            // Slots are numbered from the offset up to 41, and slot i holds day i - offset + 1.
            // For example, with an offset of 3, day 1 goes to <D3>/<V3> and day 31 goes to <D33>.
            // Slots beyond the month's last day are skipped.
            for (int i = firstDayInMonth; i < 42; i++)
            {
                int day = i - firstDayInMonth + 1;
                if (day <= days)
                {
                    printing.SingleData("<D" + i + ">", day.ToString());
                    // The values are read back from the displayed calendar, so the printout shows
                    // whatever the last load wrote, including blanks for zero days.
                    printing.SingleData("<V" + i + ">", SalesMonthlyReport._GetDayContent(day));
                }
            }
            printing.SingleData("<Total>", this.Total._Text);
            printing._PrinterToUse = Settings.ReportsPrinter;
            printing.Preview();
        }


        private void BranchesCombo__OnAfterSelect()
        {
            // Any change to the branch selection reloads the month with the same filters.
            LoadData();
        }
    }
}
