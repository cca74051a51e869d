/*
 * Builds a shift cash-handover report across the branches chosen in BranchesCombo. The show button
 * validates an optional date range and optional times and turns them into an inclusive start and
 * end. It then builds one SQL Server SELECT per branch database, joins them with UNION ALL, and
 * passes the sorted query and column titles to IdeaReport. Invalid input shows a message, focuses
 * the offending field and stops before any query runs.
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
    /// Interaction logic for ShiftsReport.xaml
    /// </summary>
    public partial class ShiftsReport : IdeaMdiChild
    {
        public ShiftsReport()
        {
            InitializeComponent();
        }
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both dates must be given together or both left empty. An empty pair falls back to the
        /// last year up to the end of today.
        /// </summary>
        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime date2;
            DateTime date1;
            // التحقق من ادخال تواريخ
            if (!String.IsNullOrEmpty(DateFrom._Text)){
                DateTime testDate;
                // التحقق من صحة التانيخ المُدخل
                if (!DateTime.TryParse(DateFrom._Text, out testDate))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.info);
                    DateFrom.Focus();
                    return;
                }
                if (!String.IsNullOrEmpty(DateTo._Text))
                {
                    DateTime testDate2;
                    // التحقق من صحة التانيخ المُدخل
                    if (!DateTime.TryParse(DateTo._Text, out testDate2))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.info);
                        DateTo.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني", IdeaMessage.DialogIcons.info);
                    DateTo.Focus();
                    return;
                }
            }
            // The check runs again from the other side, so a filled To date with an empty From
            // date is rejected too. The first block only catches the reverse case.
            if (!String.IsNullOrEmpty(DateTo._Text))
            {
                DateTime testDate;
                // التحقق من صحة التانيخ المُدخل
                if (!DateTime.TryParse(DateTo._Text, out testDate))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.info);
                    DateTo.Focus();
                    return;
                }
                if (!String.IsNullOrEmpty(DateFrom._Text))
                {
                    DateTime testDate2;
                    // التحقق من صحة التانيخ المُدخل
                    if (!DateTime.TryParse(DateFrom._Text, out testDate2))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.info);
                        DateFrom.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول", IdeaMessage.DialogIcons.info);
                    DateFrom.Focus();
                    return;
                }
            }
            // التحقق من إدخال الوقت
            if (String.IsNullOrEmpty(TimeFrom._Text))
            {
                // Defaults are written back into the fields, so the user sees the times that were
                // used.
                TimeFrom._Text = "00:00";
            }
            if (String.IsNullOrEmpty(TimeTo._Text))
            {
                TimeTo._Text = "23:59";
            }
            // التحقق من صحة الوقت المُدخل
            if (!String.IsNullOrEmpty(DateFrom._Text))
            {
                // Seconds are appended, so a start of "08:15" becomes "08:15:00". An end of
                // "17:30" becomes "17:30:59", which keeps the whole final minute inside the range.
                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out date1))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", IdeaMessage.DialogIcons.info);
                    TimeFrom.Focus();
                    return;
                }
                if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out date2))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", IdeaMessage.DialogIcons.info);
                    TimeTo.Focus();
                    return;
                }
            }
            // في حال لم يكن هناك تواريخ
            else
            {
                // Reached only when both dates are empty, since validation above rules out one
                // alone. Any times typed in are ignored here.
                DateTime DateOfNow = DateTime.Now;
                DateOfNow = DateOfNow.AddYears(-1);
                // Formatting and parsing again drops the time of day. A run at 14:30 gives date1
                // at 00:00:00 on the same calendar day a year earlier and date2 at 23:59:59 today.
                date1 = DateTime.Parse(DateOfNow.ToString("yyyy/MM/dd 00:00:00"));
                DateOfNow = DateTime.Now;
                date2 = DateTime.Parse(DateOfNow.ToString("yyyy/MM/dd 23:59:59"));
            }
            // التحقق من اخذ القيمة الصحيحة للوقت
            if (date1 > date2)
            {
                new IdeaMessage().MessageBox("يجب ان يكون تاريخ البدء قبل تاريخ الانتهاء", IdeaMessage.DialogIcons.info);
                DateFrom.Focus();
                return;
            }
            // اظهار التقرير 
            IdeaReport report = new IdeaReport();
            // حقول التقرير
            List<string> titles = new List<string>() { "ID", "startDate", "startTime", "endDate", "endTime", "*expected", "*counted", "*difference", "branch", "userName", "employeeName", "accountName", "memo" };
            StringBuilder query = new StringBuilder();
            // Each selected branch adds one SELECT against its own database, named by the prefix
            // before "..".
            foreach (var branch in BranchesCombo._SelectedBranches)
            {
                if (query.Length > 0)
                {
                    query.Append(" UNION ALL "); // دمج النتائج
                }
                // Single quotes are doubled so the branch name stays one SQL string literal, and a
                // null name becomes empty.
                string branchName = (branch.BranchName ?? "").Replace("'", "''");
                // Style 111 gives yyyy/mm/dd and style 108 gives hh:mi:ss, which VarChar(5) cuts
                // to hh:mi. The right joins keep shifts with no matching user or employee, and a
                // missing login shows as empty. Difference is Counted minus Cash, both date bounds
                // are inclusive, and the thirteen columns line up with the titles list.
                query.Append(@"SELECT shifts.ID ShiftId, Convert(Varchar(10), zStartTime, 111) StartDate, Convert(VarChar(5), zStartTime, 108) StartTime,Convert(Varchar(10),zEndTime, 111) EndDate, Convert(VarChar(5), zEndTime, 108) EndTime, Cash, Counted Counted, Counted-Cash Difference, '" + branchName + @"' BranchName, Isnull(Users.login, '') UserName, Employees.Name EmpName, CashAccounts.Name AccountName, Memo FROM Employees With (NOLOCK) Right Join (" + branch.Database + @"..Users RIGHT JOIN (" + branch.Database + @"..Shifts INNER JOIN " + branch.Database + @"..CashAccounts ON shifts.AccountID=CashAccounts.ID) ON users.ID=Shifts.UserID) ON Employees.ID=Shifts.PinNumber Where zStartTime >= " + IdeaAdo.FormatFullDate(date1, DatabaseTypesEnum.SqlServer) + " And zStartTime <= " + IdeaAdo.FormatFullDate(date2, DatabaseTypesEnum.SqlServer));
            }
            // The outer select lets one ORDER BY sort the whole union: by branch name ascending,
            // then by shift ID descending within each branch.
            string sqlQuery= "Select Z.* From (" + query.ToString() + ") As Z ORDER BY Z.BranchName Asc, Z.ShiftId DESC";
            new IdeaReport().ShowReport(titles, sqlQuery, Settings.FirmName, " تقرير تسليم الدرج");
        }
    }
}
