/*
 * Runs a cash-flow report window. On construction it loads the other cash accounts as id/name
 * pairs. When the report button is clicked it validates the chosen account types and the date/time
 * range, then builds a table of names for operation codes. It passes a SQL query, with its column
 * names, to ReportsFunctions.showReport. The constructor's query fills the coll field that the
 * click handler later reads, so the extra operation names appear only once that load has returned.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using Privemex.Framework;

namespace Fly
{
    public partial class CashFlow : IdeaMdiChild
    {
        /// <summary>
        /// Bulk-SQL helper used only by the constructor's lookup query.
        /// </summary>
        IdeaBulkSql bulk = new IdeaBulkSql(true, false, false);
        /// <summary>
        /// Id/name pairs from CashAccountsOthers. The field stays null if the connection does not
        /// open, and is empty if the query fails.
        /// </summary>
        ObservableCollection<KeyValuePair<string, string>> coll;

        public CashFlow()
        {
            InitializeComponent();
            if (bulk.OpenConnection(true))
            {
                bulk.Get("select Id, Name from CashAccountsOthers");
                // The handler is attached before Execute so that the result is caught. It replaces
                // coll with a new collection each time it runs.
                bulk.Results += (s, e1) =>
                {

                    coll = new ObservableCollection<KeyValuePair<string, string>>();
                    if (!e1.Result.IsSuccessful)
                        return;

                    foreach (DataRow dr in e1.Result.Gets[0].Table.Rows)
                    {
                        // Keys and values stay strings here; the click handler converts each key
                        // to an int.
                        coll.Add(new KeyValuePair<string, string>(dr[0].ToString(), dr[1].ToString()));
                    }
                };
                bulk.Execute();
            }
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime dt_from, dt_to;
            // Built as a comma list of type codes: cash is 0, bank is 1 and clearing is 2.
            string types = "";

            if (CashAccounts.IsChecked == true)
                types += "0,";
            if (BankAccounts.IsChecked == true)
                types += "1,";
            if (ClearingAccounts.IsChecked == true)
                types += "2,";
            if (types.Length == 0)
            {
                new IdeaMessage().MessageBox("You must select at least on account type");
                CashAccounts.Focus();
                return;
            }
            // Drops the trailing comma and wraps the list in a SQL filter. For example, cash and
            // clearing give "0,2,", then "0,2", then " And Type In (0,2)".
            if (types.Length > 0)
                types = types.Substring(0, types.Length - 1);
            if (types.Length > 0)
                types = " And Type In (" + types + ")";
            // With all three types checked the filter is dropped, so rows of every Type are
            // included.
            if ((CashAccounts.IsChecked == true) && (BankAccounts.IsChecked == true) && (ClearingAccounts.IsChecked == true))
                types = "";

            // A single date on its own is rejected: if either date is given, the other must be
            // given too, and each must parse. On failure a message is shown and focus moves to the
            // field at fault.
            if (!String.IsNullOrEmpty(DateFrom._Text))
            {
                DateTime dummy;
                if (!DateTime.TryParse(DateFrom._Text, out dummy))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                    DateFrom.Focus();
                    return;
                }

                if (!String.IsNullOrEmpty(DateTo._Text))
                {
                    DateTime dummy2;
                    if (!DateTime.TryParse(DateTo._Text, out dummy2))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                        DateTo.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني");
                    DateTo.Focus();
                    return;
                }
            }

            if (!String.IsNullOrEmpty(DateTo._Text))
            {
                DateTime dummy;
                if (!DateTime.TryParse(DateTo._Text, out dummy))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                    DateTo.Focus();
                    return;
                }

                if (!String.IsNullOrEmpty(DateFrom._Text))
                {
                    DateTime dummy2;
                    if (!DateTime.TryParse(DateFrom._Text, out dummy2))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                        DateFrom.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول");
                    DateFrom.Focus();
                    return;
                }
            }

            // An empty time defaults to cover the whole day, and the default is written back into
            // its field.
            if (String.IsNullOrEmpty(TimeFrom._Text))
            {
                TimeFrom._Text = "00:00";
            }
            if (String.IsNullOrEmpty(TimeTo._Text))
            {
                TimeTo._Text = "23:59";
            }

            if (!String.IsNullOrEmpty(DateFrom._Text))
            {
                // Seconds are appended so the range is inclusive: a start time gets ":00", and an
                // end time of "23:59" becomes 23:59:59.
                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out dt_from))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح");
                    TimeFrom.Focus();
                    return;
                }
                if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out dt_to))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح");
                    TimeTo.Focus();
                    return;
                }
            }
            else
            {
                // With no dates entered, the report runs from midnight one year ago through the
                // end of today.
                dt_from = DateTime.Parse(DateTime.Now.AddYears(-1).ToString("yyyy/MM/dd 00:00:00"));
                dt_to = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd 23:59:59"));
            }

            // Maps operation codes to names. Each CashOperations value is keyed by its int, then
            // each other cash account is keyed by its Id plus 1000. This matches the query's join
            // on CashAccountsOthers.ID+1000 = CashFlow.Operation. Dictionary.Add throws if any key
            // repeats.
            Dictionary<int, string> operationNames = new Dictionary<int, string>();
            foreach (int i in Enum.GetValues(typeof(CashOperations)))
            {
                operationNames.Add(i, Enum.GetName(typeof(CashOperations), i));
            }
            if (coll != null)
                foreach (KeyValuePair<string, string> kvp in coll)
                {
                    // Extensions.ToInt converts the string Id before the offset is added.
                    operationNames.Add(Extensions.ToInt(kvp.Key) + 1000, kvp.Value);
                }

            // The Account column picks the counterparty by Operation range, and every one of these
            // tables is joined on DealerID: 1–17 is a customer, 18–20 a card, 21–40 a supplier,
            // 61–70 an exchange, and 81–110 or above 1000 a branch; anything else shows '-'. The
            // RIGHT JOIN chain keeps every cashflow row that matches a cash account, even when no
            // other table matches. Rows are limited to the inclusive zTime range plus the type
            // filter. They are ordered newest first, with CashFlowId breaking ties. The subtitle
            // is empty when no From date was entered.
            ReportsFunctions.showReport(
                new List<string>{"date", 
                                "time", 
                                "*amount", 
                                "cashAccountName", 
                                "operation", 
                                "operationID", 
                                "account", 
                                "newBalance", 
                                "branch",
                                "user",
                                "employee",
                                "memo",
                                "machine"},
                                BranchesCombo._SelectedBranches,
            TranslateExtension.Translate("cashFlowReport"),
            DateFrom._Text.Length > 0 ? "From " + dt_from.ToString() + " To " + dt_to.ToString() : "",

            "Select Convert(Varchar(10), ztime, 111) Date, " +
                   "Convert(VarChar(5), ztime, 108) Time, " +
                   "Amount, " +
                   "cashAccounts.Name CashAccount, " +
                   "Isnull(CashAccountsOthers.Name, Operation) CashAccountOther, " +
                   "TicketID OperationID, " +
                   "Case When (Operation Between 61 And 70) then Exchange.Name Else (Case When (Operation Between 21 And 40) then Suppliers.Name Else (Case When (Operation Between 1 And 17) then Customers.Name Else (Case When (Operation Between 18 And 20) then Cards.Name Else (Case When (Operation Between 81 And 110 OR Operation>1000) then Branches.BranchName Else '-' End) End) End) End) END Account, " +
                   "NewBalance, " +
                   "'<branchName>' BranchName, " +
                   "Users.Login 'User', " +
                   "Employees.Name EmployeeName, " +
                   "isnull(zMemo, '') Memo, " +
                   "MachineName, " +
                   "Ztime, " +
                   "CashFlow.Id CashFlowId " +
            "FROM   Cards RIGHT JOIN " +
                         "(Exchange RIGHT JOIN " +
                          "(Suppliers WITH (NOLOCK) RIGHT JOIN " +
                            "(Branches WITH (NOLOCK) RIGHT JOIN " +
                               "(Employees WITH (NOLOCK) RIGHT JOIN " +
                                 "(Customers WITH (NOLOCK) RIGHT JOIN " +
                                   "(Users RIGHT JOIN " +
                                    "(CashAccountsOthers RIGHT JOIN " +
                                     "(cashAccounts INNER JOIN cashflow ON CashAccounts.ID=CashFlow.AccountID) " +
                                     "ON CashAccountsOthers.ID+1000=CashFlow.Operation) ON Users.ID=CashFlow.UserID) " +
                                 "ON Customers.Id=CashFlow.DealerID) ON Employees.Id=CashFlow.EmployeeId) ON Branches.Id=CashFlow.DealerID) ON Suppliers.ID=CashFlow.DealerID) ON Exchange.ID=CashFlow.DealerID) ON Cards.ID=CashFlow.DealerID " +
            "Where zTime >= " + IdeaAdo.FormatFullDate(dt_from) +
                           " And zTime <= " + IdeaAdo.FormatFullDate(dt_to) + " " + types,
            "Ztime DESC, CashFlowId DESC", 4, operationNames);
        }

        /// <summary>
        /// Closes this report window.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
