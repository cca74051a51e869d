/*
 * Checks the date and time range and the selected branches on the form, then builds a SQL Server
 * query over attendance rows joined to employees and branches. The query, the column keys and a
 * title go to IdeaReport for display. The two dates must be entered together or both left empty,
 * and empty times default to the whole day. With no dates, the range is the past year up to the
 * end of today.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;

namespace Fly
{
	public partial class AttendanceReport : IdeaMdiChild
	{
		public AttendanceReport()
		{
			InitializeComponent();
		}
		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
		private void ShowReportButton_Click(object sender, RoutedEventArgs e)
		{
			IdeaMessage ideaMessage = new IdeaMessage();
			DateTime startDate;
			DateTime endDate;
			// Each date block checks that its own date parses and that the other date is present,
			// so a single date on its own is rejected.
			if (!string.IsNullOrEmpty(this.DateFrom._Text))
			{
				DateTime parsedDate;
				if (!DateTime.TryParse(this.DateFrom._Text, out parsedDate))
				{
					ideaMessage.MessageBox("التاريخ المدخل غير صالح", 10);
					this.DateFrom.Focus();
					return;
				}
				if (string.IsNullOrEmpty(this.DateTo._Text))
				{
					ideaMessage.MessageBox("يجب ادخال التاريخ الثاني", 10);
					this.DateTo.Focus();
					return;
				}
			}
			if (!string.IsNullOrEmpty(this.DateTo._Text))
			{
				DateTime parsedDate;
				if (!DateTime.TryParse(this.DateTo._Text, out parsedDate))
				{
					ideaMessage.MessageBox("التاريخ المدخل غير صالح", 10);
					this.DateTo.Focus();
					return;
				}
				if (string.IsNullOrEmpty(this.DateFrom._Text))
				{
					ideaMessage.MessageBox("يجب ادخال التاريخ الأول", 10);
					this.DateFrom.Focus();
					return;
				}
			}
			// The defaults are written back into the form fields. With the seconds appended below,
			// "00:00" becomes midnight and "23:59" becomes 23:59:59.
			if (string.IsNullOrEmpty(this.TimeFrom._Text))
			{
				this.TimeFrom._Text = "00:00";
			}
			if (string.IsNullOrEmpty(this.TimeTo._Text))
			{
				this.TimeTo._Text = "23:59";
			}
			if (!string.IsNullOrEmpty(this.DateFrom._Text))
			{
				// Times are expected as hours and minutes because seconds are appended, for
				// example "08:30" becomes "08:30:00".
				if (!DateTime.TryParse(this.DateFrom._Text + " " + this.TimeFrom._Text + ":00", out startDate))
				{
					ideaMessage.MessageBox("الوقت المدخل غير صالح", 10);
					this.TimeFrom.Focus();
					return;
				}
				if (!DateTime.TryParse(this.DateTo._Text + " " + this.TimeTo._Text + ":59", out endDate))
				{
					ideaMessage.MessageBox("الوقت المدخل غير صالح", 10);
					this.TimeTo.Focus();
					return;
				}
			}
			else
			{
				// Formatting to a string and parsing it back drops the current time of day, giving
				// midnight one year ago through 23:59:59 today.
				startDate = DateTime.Parse(DateTime.Now.AddYears(-1).ToString("yyyy/MM/dd 00:00:00"));
				endDate = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd 23:59:59"));
			}
			// The keys follow the order of the seven fields selected in the query below.
			List<string> columns = new List<string>
			{
				"employeeName",
				"day",
				"date",
				"timeIn",
				"attendanceTimeOut", // not "timeOut": that key is the text of a server time-out message
				"*duration",
				"branch"
			};
			string branchFilter = "";
			// Branches 3 and 7 build "3,7,", and the trailing comma is then cut to give "BranchID
			// IN (3,7) AND ". With no branches selected, the filter stays empty and every branch
			// matches.
			foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
			{
				branchFilter += string.Format("{0},", branch.ID);
			}
			if (branchFilter.Length > 0)
			{
				branchFilter = "BranchID IN (" + branchFilter.Substring(0, branchFilter.Length - 1) + ") AND ";
			}
			// Difference is the number of minutes divided by 60 as a float, so 90 minutes gives
			// 1.5. Only rows with Operation=1 are read, and the range is tested on StartDate
			// alone.
			string selections = "Select Employees.Name EmpName, DATENAME(weekday, StartDate) DayName, " + IdeaAdo.FormatSelectDateTime("StartDate", DateTimeFormatEnum.yyyy_mm_dd) + " StartDate, " + IdeaAdo.FormatSelectDateTime("StartDate", DateTimeFormatEnum.HH_MM) + " StartTime, " + IdeaAdo.FormatSelectDateTime("EndDate", DateTimeFormatEnum.HH_MM) + " EndTime, CAST(DATEDIFF(Minute, StartDate, EndDate) AS FLOAT)/60 Difference, Branches.BranchName Branch From Branches With (NOLOCK) Inner Join (Attendance With (NOLOCK) inner join Employees With (NOLOCK) on Employees.ID = Attendance.EmpID) On Branches.ID=Attendance.BranchID Where " + branchFilter + " Operation=1 And StartDate >= " + IdeaAdo.FormatFullDate(startDate, DatabaseTypesEnum.SqlServer) + " And StartDate <= " + IdeaAdo.FormatFullDate(endDate, DatabaseTypesEnum.SqlServer);
			// The From/To subtitle appears only when dates were typed in, not for the default
			// one-year range.
			new IdeaReport().ShowReport(columns, selections, "تقرير حضور الموظفين", (this.DateFrom._Text.Length > 0) ? ("From " + startDate.ToString("yyyy/MM/dd") + " To " + endDate.ToString("yyyy/MM/dd")) : "");
		}
	}
}
