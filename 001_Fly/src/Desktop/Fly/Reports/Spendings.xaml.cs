/*
 * Builds a spendings report from cash-flow rows whose Operation is above 1000, the operations tied
 * to entries of CashAccountsOthers. The constructor loads the Id and Name pairs of
 * CashAccountsOthers into coll through a batch whose results arrive later. The report button
 * validates an optional date range with optional times, then passes SQL, column keys, the selected
 * branches and a code-to-name map to ReportsFunctions.showReport. The map joins the CashOperations
 * enum names with the loaded names, each key shifted by 1000 to match the join ON
 * CashAccountsOthers.ID+1000=CashFlow.Operation; if coll is still null when the button is pressed,
 * the report runs without those names.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Spendings.xaml
    /// </summary>
    public partial class Spendings : IdeaMdiChild
    {
        /// <summary>
        /// Stays null until the constructor's query reports; afterwards it holds one pair per
        /// CashAccountsOthers row, key Id and value Name, both as text.
        /// </summary>
        ObservableCollection<KeyValuePair<string, string>> coll;

        public Spendings()
        {
            this.InitializeComponent();
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(true))
            {
                bulk.Get("select Id, Name from CashAccountsOthers");
                bulk.Results += (s, e1) =>
                {
                    // The collection is created before the success check, so a failed query leaves
                    // it empty rather than null.
                    coll = new ObservableCollection<KeyValuePair<string, string>>();
                    if (!e1.Result.IsSuccessful) return;
                    foreach (DataRow row in e1.Result.Gets[0].Table.Rows)
                        coll.Add(new KeyValuePair<string, string>(row[0].ToString(), row[1].ToString()));
                };
                bulk.Execute();
            }
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime dateFrom, dateTo;
            // This block and the next enforce that the dates come as a pair: either both fields
            // are empty or both parse as dates, and a message names and focuses the missing or
            // invalid one.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                if (!DateTime.TryParse(DateFrom._Text, out DateTime d))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    DateFrom.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(DateTo._Text))
                {
                    if (!DateTime.TryParse(DateTo._Text, out d))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                        DateTo.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني", 10);
                    DateTo.Focus();
                    return;
                }
            }
            if (!string.IsNullOrEmpty(DateTo._Text))
            {
                if (!DateTime.TryParse(DateTo._Text, out DateTime d))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    DateTo.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(DateFrom._Text))
                {
                    if (!DateTime.TryParse(DateFrom._Text, out d))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                        DateFrom.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول", 10);
                    DateFrom.Focus();
                    return;
                }
            }
            // Empty times default to the whole day and are written back into the text boxes, so
            // the user sees the range that was used.
            if (string.IsNullOrEmpty(TimeFrom._Text))
                TimeFrom._Text = "00:00";
            if (string.IsNullOrEmpty(TimeTo._Text))
                TimeTo._Text = "23:59";
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                // Seconds are appended, :00 to the start and :59 to the end, so the last minute is
                // fully included, e.g. To 23:59 becomes 23:59:59.
                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out dateFrom))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    TimeFrom.Focus();
                    return;
                }
                if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out dateTo))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    TimeTo.Focus();
                    return;
                }
            }
            else
            {
                // With no dates entered, the range runs from one year before today at 00:00:00 to
                // today at 23:59:59.
                dateFrom = DateTime.Parse(DateTime.Now.AddYears(-1).ToString("yyyy/MM/dd") + " 00:00:00");
                dateTo = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd") + " 23:59:59");
            }
            // Maps each operation code to a display name for the report's operation column.
            Dictionary<int, string> operationNames = new Dictionary<int, string>();
            foreach (int val in Enum.GetValues(typeof(CashOperations)))
                operationNames.Add(val, Enum.GetName(typeof(CashOperations), val));
            // Keys are Id plus 1000, e.g. Id 5 becomes 1005; Dictionary.Add throws if such a key
            // equals a CashOperations value.
            if (coll != null)
                foreach (var p in coll)
                    operationNames.Add(p.Key.ToInt() + 1000, p.Value);
            // The subtitle is shown only when dates were entered; the query excludes accounts of
            // Type 2 and sorts newest first, with the cash-flow Id breaking ties between rows of
            // the same time.
            ReportsFunctions.showReport(new List<string> { "date", "time", "*amount", "cashAccountName", "operation", "account", "branch", "user", "employee", "memo", "machine" },
                BranchesCombo._SelectedBranches,
                "spendingsReport".Translate(),
                DateFrom._Text.Length > 0 ? "From " + dateFrom.ToString() + " To " + dateTo.ToString() : "",
                "Select Convert(Varchar(10), ztime, 111) Date, Convert(VarChar(5), ztime, 108) Time, Amount, cashAccounts.Name CashAccount, Isnull(CashAccountsOthers.Name, Operation) CashAccountOther, TicketID OperationID, '<branchName>' BranchName, Users.Login 'User', Employees.Name EmployeeName, isnull(zMemo, '') Memo, MachineName, Ztime, CashFlow.Id CashFlowId FROM Employees Right Join (Users Right JOIN (CashAccountsOthers RIGHT JOIN (CashAccounts INNER JOIN Cashflow ON CashAccounts.ID=CashFlow.AccountID) ON CashAccountsOthers.ID+1000=CashFlow.Operation) On Users.ID=CashFlow.UserID) On Employees.Id=CashFlow.EmployeeId " +
                "Where CashAccounts.Type!=2 AND Operation>1000 And zTime >= " + IdeaAdo.FormatFullDate(dateFrom) + " And zTime <= " + IdeaAdo.FormatFullDate(dateTo),
                "Ztime DESC, CashFlowId DESC",
                4,
                operationNames);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
