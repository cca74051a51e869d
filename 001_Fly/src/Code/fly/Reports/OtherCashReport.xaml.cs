/*
 * Builds a cash-movement report over one or more branch databases. The constructor loads the
 * CashAccountsOthers rows in the background, puts three fixed entries in front of them, and binds
 * the list to the Types combo on the UI thread. The report button checks the date and time boxes,
 * falls back to the last year when no date is given, builds one SELECT per selected branch joined
 * with UNION ALL, and hands the sorted query to IdeaReport. The coll list is the shared state:
 * where an entry sits in it decides how its key maps to a CashFlow.Operation code.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for OtherCashReport.xaml
    /// </summary>
    public partial class OtherCashReport : IdeaMdiChild
    {
        private IdeaBulkSql bulk = new IdeaBulkSql(true);
        /// <summary>
        /// Stays null until the Results handler runs, or for good if the connection fails; the
        /// button handler checks for null before reading it.
        /// </summary>
        ObservableCollection<KeyValuePair<string, string>> coll;

        public OtherCashReport()
        {
            InitializeComponent();

            if (bulk.OpenConnection())
            {
                bulk.Get("select id,name from CashAccountsOthers");
                // The handler is attached after Get queues the query and before Execute runs it;
                // because the list is bound through Dispatcher.BeginInvoke, the combo is filled on
                // the window's thread.
                bulk.Results += new ResultsEventHandler((s, e1) =>
                {
                    coll = new ObservableCollection<KeyValuePair<string, string>>();
                    coll.Add(new KeyValuePair<string, string>("0", "الكل"));
                    coll.Add(new KeyValuePair<string, string>(((int)CashOperations.OwnerTookMoney).ToString(), "سحب من صاحب المنشأه"));
                    coll.Add(new KeyValuePair<string, string>(((int)CashOperations.OwnerPutMoney).ToString(), "تمويل من صاحب المنشأه"));

                    // Gets[0] is the result of the single Get call above; each row adds its id and
                    // name after the three fixed entries.
                    foreach (DataRow r in e1.Result.Gets[0].Table.Rows)
                    {
                        coll.Add(new KeyValuePair<string, string>(r[0].ToString(), r[1].ToString()));
                    }

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Types.ItemsSource = coll;
                        Types.SelectedIndex = 0;
                    }));
                });

                bulk.Execute();
            }
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime dt, dt2;

            // Both dates must parse, and filling one requires the other; dt and dt2 here only
            // serve the check and are overwritten below.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                if (!DateTime.TryParse(DateFrom._Text, out dt))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    DateFrom.Focus();
                    return;
                }
                else
                    if (!string.IsNullOrEmpty(DateTo._Text))
                    {
                    if (!DateTime.TryParse(DateTo._Text, out dt2))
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
                if (!DateTime.TryParse(DateTo._Text, out dt))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    DateTo.Focus();
                    return;
                }
                else
                    if (!string.IsNullOrEmpty(DateFrom._Text))
                {
                    if (!DateTime.TryParse(DateFrom._Text, out dt2))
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

            // Empty times default to the whole day.
            if (string.IsNullOrEmpty(TimeFrom._Text))
                TimeFrom._Text = "00:00";

            if (string.IsNullOrEmpty(TimeTo._Text))
                TimeTo._Text = "23:59";

            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                // The start gets ":00" and the end ":59" seconds, so an end time of 14:30 still
                // takes in rows up to 14:30:59.
                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out dt2))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    TimeFrom.Focus();
                    return;
                }
                else
                    if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out dt))
                    {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    TimeTo.Focus();
                    return;
                }
            }
            else
            {
                // With no dates, the range runs from midnight one year ago to 23:59:59 today;
                // formatting and parsing back drops the current time of day.
                dt2 = DateTime.Parse(DateTime.Now.AddYears(-1).ToString("yyyy/MM/dd 00:00:00"));
                dt = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd 23:59:59"));
            }

            // Maps operation codes to display names for the report. The key-0 entry is skipped.
            // The next two entries (index 2 and 3) keep their own codes. Database rows get id +
            // 1000, matching the join CashAccountsOthers.ID+1000 = CashFlow.Operation, so a row
            // with id 5 becomes code 1005.
            Dictionary<int, string> operationNames = new Dictionary<int, string>();
            int index = 0;

            if (coll != null)
                foreach (KeyValuePair<string, string> pair in coll)
                {
                    index++;
                    if (pair.Key.ToInt() != 0)
                    {
                        if (index <= 3)
                            operationNames.Add(pair.Key.ToInt(), pair.Value);
                        else
                            operationNames.Add(pair.Key.ToInt() + 1000, pair.Value);
                    }
                }

            List<string> headers = new List<string>
            {
                "date",
                "time",
                "*amount",
                "cashAccountName",
                "operation",
                "account",
                "branch",
                "user",
                "memo"
            };

            StringBuilder sb = new StringBuilder();
            // One SELECT per selected branch, each qualified with that branch's database name;
            // quotes in the branch name are doubled so it can sit inside a string literal.
            foreach (var x in BranchesCombo._SelectedBranches)
            {
                if (sb.Length > 0)
                    sb.Append(" UNION ALL ");

                // The operation column shows the other account's name, or the raw Operation code
                // when no account matches. With the first combo entry selected, the filter takes
                // every code above 1000 plus 41 and 42. Otherwise it uses the same offset rule as
                // operationNames: the first three entries use their key as is, and later ones add
                // 1000.
                sb.Append("Select " +
                "Convert(Varchar(10), ztime, 111) Date, " +
                "Convert(VarChar(5), ztime, 108) Time, " +
                "Amount, " +
                "cashAccounts.Name CashAccount, " +
                "Isnull(CashAccountsOthers.Name, Operation) CashAccountOther, " +
                "Cards.Name Account, " +
                "'" + (x.BranchName ?? "").Replace("'", "''") + "' BranchName, " +
                 "Users.Login UserName, " +
                 "isnull(zMemo, '') Memo, " +
                 "Ztime " +
                 "FROM " + x.Database + ".." +
                 "Cards RIGHT JOIN (" + x.Database + ".." +
                 "Users Right JOIN (" + x.Database + ".." +
                 "CashAccountsOthers RIGHT JOIN (" + x.Database + ".." +
                 "CashAccounts INNER JOIN " + x.Database + ".." +
                 "Cashflow ON CashAccounts.ID=CashFlow.AccountID) ON CashAccountsOthers.ID+1000=CashFlow.Operation) " +
                 "On Users.ID=CashFlow.UserID) " +
                 "ON Cards.Id=CashFlow.DealerID " +
                "Where zTime >= " + IdeaAdo.FormatFullDate(dt2) + " " +
                "And zTime <= " + IdeaAdo.FormatFullDate(dt) + " " +
                "And " + (Types.SelectedIndex == 0 ?

                " (Operation > 1000 OR Operation = 41 OR Operation = 42)" :

                  "Operation = " + (Types.SelectedValue.ToInt() + (Types.SelectedIndex < 3 ? 0 : 1000)).ToString()));
            }

            // The outer query sorts the combined branch rows by Ztime, newest first.
            string sql = "Select " +
                "Z.* " +
                "From (" + sb.ToString() + ") As Z " +
                "Order By Z.Ztime DESC";

            // operationNames is passed together with the query and the headers.
            new IdeaReport().ShowReport(headers,
                sql,
                Settings.FirmName + " صيدليه",
                "حركه العمليات السحب والايداع على المنشأه ", true, 4,
                operationNames,
                "",
                false);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes this window.
            Close();
        }
    }
}
