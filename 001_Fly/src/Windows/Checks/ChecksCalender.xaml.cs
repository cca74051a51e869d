/*
 * Shows a month calendar of check due-date totals summed across the selected branches, and opens a
 * list of a day's checks when that day is clicked. The year and month combos pick the period.
 * LoadData builds one grouped query per branch, unions them, sums the results per day of the
 * month, and then fills the calendar cells and the total on the UI thread. Clicking a day runs the
 * same kind of per-branch union for that single day and shows the rows in a dialog. Printing reads
 * the displayed cells back into a 42-slot template.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using Privemex.Framework;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ChecksCalendar.xaml
    /// </summary>
    public partial class ChecksCalender : IdeaMdiChild
    {
        /// <summary>
        /// Shared by the month load and the day-click query; each use queues a query with Get,
        /// subscribes to Results, then runs it with Execute.
        /// </summary>
        private IdeaBulkSql _Bulk = new IdeaBulkSql();

        public ChecksCalender()
        {
            InitializeComponent();
            // Setup waits for Loaded so the XAML controls are ready to be filled.
            this.Loaded += new RoutedEventHandler(ChecksCalender_Loaded);
        }

        void ChecksCalender_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the years 2000 through 2100 and preselects the current year, so LoadData finds
            // a selection to read.
            for (int c = 2000; c < 2101; c++)
            {
                if (DateTime.Now.Year == c)
                    this.YearCombo.Items.Add(new ComboBoxItem { Content = c, IsSelected = true });
                else
                    this.YearCombo.Items.Add(new ComboBoxItem { Content = c });
            }
            for (int c = 1; c < 13; c++)
            {
                if (DateTime.Now.Month == c)
                    this.MonthCombo.Items.Add(new ComboBoxItem { Content = c, IsSelected = true });
                else
                    this.MonthCombo.Items.Add(new ComboBoxItem { Content = c });
            }
            // The first load runs before the selection handlers are attached, so filling the
            // combos above does not trigger loads while the month list is still empty.
            this.LoadData();
            this.MonthCombo.SelectionChanged +=new SelectionChangedEventHandler(MonthOrYearCombo_SelectionChanged);
            this.YearCombo.SelectionChanged += new SelectionChangedEventHandler(MonthOrYearCombo_SelectionChanged);
            this.SalesMonthlyReport.OnDayMouseDown += new IdeaCalendar.DayMouseDown(SalesMonthlyReport_OnDayMouseDown);
            // Stored as the refresh callback, so a refresh reloads the currently selected month.
            this._RefreshData = delegate() { LoadData(); };
        }

        /// <summary>
        /// Shows every check due on the clicked day across the selected branches; day is the day of
        /// the month in the selected year and month.
        /// </summary>
        void SalesMonthlyReport_OnDayMouseDown(int day)
        {
            int year = (this.YearCombo.SelectedValue as ComboBoxItem).Content.ToInt();
            int month = (this.MonthCombo.SelectedValue as ComboBoxItem).Content.ToInt();
            // The range covers the whole day, from midnight through 23:59:59, with both ends
            // inclusive.
            DateTime fromDate = new DateTime(year, month, day, 0, 0, 0);
            DateTime toDate = new DateTime(year, month, day, 23, 59, 59);
            var zsql = new StringBuilder();
            foreach (var branch in BranchesCombo._SelectedBranches)
            {
                if (zsql.Length > 0) zsql.Append(" UNION ALL ");
                // When Benefeciary is 0, the name comes from the branch's CashAccountsOthers row
                // whose id is Type minus 1000; otherwise it comes from Suppliers. The branch name
                // is added as a literal with its single quotes doubled.
                zsql.Append("Select Checks.id, Checks.Type, AccountId, Benefeciary, Amount, zMemo, (case when Benefeciary = 0 then (select Name From " + branch.Database + "..CashAccountsOthers where id = Checks.type-1000) Else (select Name from Suppliers With (NOLOCK) Where id = Benefeciary) END) BenefeciaryName, CashAccounts.Name, checkNumber, DueDate, GUID, '" + (branch.BranchName ?? "").Replace("'", "''") + "' BranchName From " + branch.Database + "..Checks inner join " + branch.Database + "..CashAccounts on CashAccounts.id = AccountId Where DueDate >= " + IdeaAdo.FormatFullDate(fromDate) + " And  DueDate <=" + IdeaAdo.FormatFullDate(toDate) + "");
            }
            var sql = "Select Z.* From (" + zsql.ToString() + ") As Z";
            if (_Bulk.OpenConnection(false))
            {
                _Bulk.Get(sql);
                _Bulk.Results += new ResultsEventHandler(delegate(object s, ResultsEventArgs e)
                {
                    if (e.Result.IsSuccessful)
                        Dispatcher.BeginInvoke((Action)delegate()
                        {
                            var win = new Fly.ChecksCalenderDay { Owner = Application.Current.MainWindow };
                            win.ShowDialog(e.Result.Gets[0].Table);
                        });
                }
                    );
                _Bulk.Execute();
            }
        }

        /// <summary>
        /// Clears the total and the calendar first, so figures from the previous month or branch
        /// set don't stay visible while the query runs asynchronously.
        /// </summary>
        public void LoadData()
        {
            this.Total.Text = "0.00";
            this.SalesMonthlyReport._Clear();
            this.SalesMonthlyReport._DataTextAlignment = System.Windows.TextAlignment.Center;
            try
            {
                if (_Bulk.OpenConnection(true))
                {
                    int year = (this.YearCombo.SelectedValue as ComboBoxItem).Content.ToInt();
                    int month = (this.MonthCombo.SelectedValue as ComboBoxItem).Content.ToInt();
                    DateTime fromDate = new DateTime(year, month, 1, 0, 0, 0);
                    // DaysInMonth gives the last day, for example 29 for February in a leap year,
                    // so the range ends at 23:59:59 on that day.
                    DateTime toDate = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);
                    var zsql = new StringBuilder();
                    foreach (var branch in BranchesCombo._SelectedBranches)
                    {
                        if (zsql.Length > 0) zsql.Append(" UNION ALL ");
                        // Style 3 formats the date as dd/mm/yy, so the first two characters are
                        // the day of the month; a check due on the 7th groups under '07'.
                        zsql.Append("Select Sum(Amount) AmountZ, CONVERT(VARCHAR(2), DueDate, 3) DueDateZ From " + branch.Database + "..Checks Where DueDate >= " + IdeaAdo.FormatFullDate(fromDate) + " And  DueDate <=" + IdeaAdo.FormatFullDate(toDate) + " Group by CONVERT(VARCHAR(2), DueDate, 3)");
                    }
                    // The outer query adds up each day's per-branch sums into one row per day.
                    var sql = "Select Sum(AmountZ), DueDateZ From (" + zsql.ToString() + ") As Z Group By DueDateZ";
                    _Bulk.Get(sql);
                    _Bulk.Results += new ResultsEventHandler(delegate(object s, ResultsEventArgs e)
                    {
                        Dispatcher.BeginInvoke((Action)delegate()
                        {
                            if (e.Result.IsSuccessful)
                            {
                                float totalValues = 0;
                                DataTable dtsResult = e.Result.Gets[0].Table;
                                for (int z = 0; z < dtsResult.Rows.Count; z++)
                                {
                                    // Column 0 is the day's sum and column 1 is the day number;
                                    // days that sum to zero leave their cell empty and add nothing
                                    // to the total.
                                    float dayValues = float.Parse(dtsResult.Rows[z][0].ToString());
                                    if (dayValues != 0)
                                    {
                                        this.SalesMonthlyReport._SetDayContent(dtsResult.Rows[z][1].ToInt(), dayValues.ToString(IdeaSettings.NumberFormat));
                                        totalValues += dayValues;
                                    }
                                }
                                this.Total.Text = totalValues.ToString(IdeaSettings.NumberFormat);
                            }
                        }, DispatcherPriority.Loaded);
                    });
                    _Bulk.Execute();
                }
                else
                {
                    // Without a connection, the window closes instead of showing an empty
                    // calendar.
                    this.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error:\n" + e.Message);
            }
        }

        /// <summary>
        /// Redraws the calendar for the new month before reloading, so the day cells match the
        /// dates being filled.
        /// </summary>
        private void MonthOrYearCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int year = (this.YearCombo.SelectedValue as ComboBoxItem).Content.ToInt();
            int month = (this.MonthCombo.SelectedValue as ComboBoxItem).Content.ToInt();
            SalesMonthlyReport._Month = month;
            SalesMonthlyReport._Year = year;
            SalesMonthlyReport._DrawMonth();
            LoadData();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_print(object sender, RoutedEventArgs e)
        {
            IdeaTemplatePrinting print = new IdeaTemplatePrinting();
            print.InitTemplate("SalesCalender.tml", "main");

            int year = (this.YearCombo.SelectedValue as ComboBoxItem).Content.ToInt();
            int month = (this.MonthCombo.SelectedValue as ComboBoxItem).Content.ToInt();
            int days = DateTime.DaysInMonth(year, month);
            DateTime date = new DateTime(year, month, 1, 0, 0, 0);
            int startDay = (int)Enum.Parse(typeof(IdeaCalendar.DayWeek), date.DayOfWeek.ToString());

            // The template has 42 cells, six weeks of seven days, and startDay is the cell of the
            // 1st, found by parsing the weekday name into IdeaCalendar.DayWeek. If startDay is 3
            // in a 30-day month, cells 3 to 32 get days 1 to 30 and the other cells stay unset.
            for (int f = startDay; f < 42; f++)
            {
                int day = f - startDay + 1;
                if (day <= days)
                {
                    print.SingleData("<D" + f + ">", day.ToString());
                    // Values come from the on-screen cells, so the print matches what LoadData
                    // last displayed.
                    print.SingleData("<V" + f + ">", this.SalesMonthlyReport._GetDayContent(day));
                }
            }
            print.SingleData("<Total>", this.Total.Text);

            print._PrinterToUse = Settings.ReportsPrinter;
            print.Preview();
        }

        /// <summary>
        /// Reloads the totals when the set of selected branches changes.
        /// </summary>
        private void BranchesCombo__OnAfterSelect()
        {
            LoadData();
        }
    }
}
