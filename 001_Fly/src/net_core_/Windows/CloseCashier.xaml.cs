/*
 * Closes the current cashier shift and immediately opens a new one for the same cash account. Save
 * builds one SQL batch that reads the open shift's expected cash and stamps its counted cash, end
 * time, user and memo. The batch then inserts the next shift, moves the counted amount out of the
 * shift account into the posting account, and zeroes any balance left over. Once the batch
 * returns, the window closes and either a success note, a counted-versus-expected summary or a
 * printable shift report is shown. It then returns focus to the Cashier Monitor grid if that
 * window is open.
 */
using Privemex.Framework;
using System;
using System.Printing;
using System.Windows;
using Fly;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Fly
{
    public partial class CloseCashier : IdeaMdiChild
    {
        /// <summary>
        /// One shared message helper serves the confirmation, the please-wait window and every
        /// result box.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public CloseCashier()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("closeCashier"); // PosOptions and CashierMonitorWindow look for an open CloseCashier by this title

            // Focus starts in the counted-cash box so the amount can be typed straight away.
            Loaded += (s1, e1) => { CountedTextbox.Focus(); };

            PreviewKeyDown += (s2, e2) =>
            {
                // Both the numpad Multiply key and Shift+8 open the cash-count dialog, which
                // writes its total into CountedTextbox.
                if (e2.Key == System.Windows.Input.Key.Multiply || (e2.Key == System.Windows.Input.Key.D8 && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))))
                {
                    (new CashCount() { _TotalTextbox = CountedTextbox, Owner = System.Windows.Application.Current.MainWindow }).ShowDialog();
                    // Marking the key handled keeps the asterisk from also being typed into the
                    // focused box.
                    e2.Handled = true;
                }
            };
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside a quoted SQL literal, and turns null into
        /// an empty string; for example, O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Parsed with the current culture, so text that is not a number throws before anything
            // is saved.
            double countedCash = double.Parse(CountedTextbox._Text);
            int EmpPinNumber = Functions.GetEmployeeID();
            // A result of -1 means no employee was chosen, and the close is abandoned before any
            // confirmation or SQL.
            if (EmpPinNumber == -1) { return; }
            if (msg.Confirm(TranslateExtension.Translate("areYouSure") + "\n" + TranslateExtension.Translate("Counted cash: ") + countedCash.ToString(IdeaSettings.NumberFormat), true))
            {
                var bulk = new IdeaBulkSql(true, false, true, "CloseCachier");
                if (bulk.OpenConnection())
                {
                    // This must come first, because the update below targets <LastGet>[0], and its
                    // ID and Cash row is what the results handler reads as Gets[0].
                    bulk.Get("SELECT ID, Cash FROM Shifts WHERE ID=<ServerCache>[CurrentShiftIDFor_" + Settings.ShiftCashUpdateInAccountNo + "]");

                    // Numbers are written with the invariant culture so the SQL always gets a dot
                    // decimal separator, for example 12.5 rather than 12,5.
                    bulk.Exec(string.Format("Update Shifts set zEndTime='<LocalTime>', MachineName='{0}', UserId={1}, Counted={2} {3}, Memo='{4}' Where ID=<LastGet>[0]",
                        Settings.MachineName, Users.CurrentUser.Id, countedCash.ToString(System.Globalization.CultureInfo.InvariantCulture), EmpPinNumber != -1 ? ", PinNumber=" + EmpPinNumber : "", SqlText(MemoTextbox._Text)));

                    // The new shift starts with zero cash, and its inserted ID is stored under the
                    // same cache key read above, so the next close finds this shift.
                    bulk.Exec(string.Format("Insert Into Shifts (AccountID, Cash, MachineName, zStartTime) values ({0}, {1}, '{2}', '<LocalTime>')",
                        Settings.ShiftCashUpdateInAccountNo, 0, Settings.MachineName), "CurrentShiftIDFor_" + Settings.ShiftCashUpdateInAccountNo, "<InsertedID>");
                    
                    // The counted amount leaves the shift's cash account here, and the next
                    // statement adds the same amount to the posting account.
                    bulk.Exec(string.Format("Update CashAccounts Set Balance-={0}, LastUserID={1}, LastEmployeeId={2}, LastzMemo='{3}', LastOperation={4}, LastZTime='<LocalTime>' Where ID={5}",
                        countedCash.ToString(System.Globalization.CultureInfo.InvariantCulture), Users.CurrentUser.Id, EmpPinNumber == -1 ? "null" : EmpPinNumber.ToString(), SqlText(MemoTextbox._Text), (int)CashOperations.CashierCloseWithdraw, Settings.ShiftCashUpdateInAccountNo));

                    bulk.Exec(string.Format("Update CashAccounts Set Balance+={0}, LastUserID={1}, LastEmployeeId={2}, LastzMemo='{3}', LastOperation={4}, LastZTime='<LocalTime>' Where ID={5}",
                        countedCash.ToString(System.Globalization.CultureInfo.InvariantCulture), Users.CurrentUser.Id, EmpPinNumber == -1 ? "null" : EmpPinNumber.ToString(), SqlText(MemoTextbox._Text), (int)CashOperations.CashierCloseDeposit, Settings.CountedCashPostToAccountNo));

                    // This Get replaces the earlier one as <LastGet>, and it returns a row only
                    // while the shift account still has a non-zero balance.
                    bulk.Get(string.Format("Select ID From CashAccounts Where Balance!=0 and ID={0}", Settings.ShiftCashUpdateInAccountNo));
                    // Whatever remains after the withdrawal is the shift difference, and it is
                    // zeroed under its own operation code.
                    bulk.Then(string.Format("Update CashAccounts Set Balance=0, LastUserID={0}, LastEmployeeId={1}, LastzMemo='{2}', LastOperation={3}, LastZTime='<LocalTime>' Where ID=<LastGet>[0]",
                        Users.CurrentUser.Id, EmpPinNumber == -1 ? "null" : EmpPinNumber.ToString(), SqlText(MemoTextbox._Text), (int)CashOperations.CashierShiftDifference));

                    // Shared by both delegates, it stays 0 if the batch fails or finds no shift,
                    // and that stops the printed report.
                    int closedShiftID = 0;

                    msg.PleasewaitShow(
                        delegate (PleaseWaitWindow n)
                        {
                            bulk.Results += (s2, e2) =>
                            {
                                if (e2.Result.IsSuccessful == false) { return; } // the batch (showErrors) has shown the server's error
                                // Gets[0] is the shift select, so an empty result means no open
                                // shift was found for the cache key.
                                if (e2.Result.Gets.Count == 0 || e2.Result.Gets[0].Table.Rows.Count == 0)
                                {
                                    Dispatcher.BeginInvoke(new System.Action(() => msg.MessageBox(TranslateExtension.Translate("noRecords"))));
                                    return;
                                }
                                // The row's Cash column holds the expected cash used for the
                                // difference below.
                                closedShiftID = e2.Result.Gets[0].Table.Rows[0]["ID"].ToInt();
                                Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    // The window is closed first, and any result message then
                                    // appears on its own.
                                    Close();

                                    if (Settings.ShiftClosePrintReport == false && Settings.ShiftCloseShowDifference == false)
                                    {
                                        // With neither a report nor a difference requested, a
                                        // plain confirmation is shown and closes itself after the
                                        // timeout.
                                        msg.MessageBox((TranslateExtension.Translate("doneSuccessfully") ?? ""), closureTimeout: 10);
                                    }

                                    if (Settings.ShiftClosePrintReport == false && Settings.ShiftCloseShowDifference == true)
                                    {
                                        string Report = "";
                                        // Counted minus expected, so 90 counted against 100
                                        // expected gives -10 and the full three-line summary.
                                        double Difference = countedCash - e2.Result.Gets[0].Table.Rows[0]["Cash"].ToDouble();
                                        Report = string.Format(
                                            "{0}: {1}" +
                                            "\n{2}: {3}" +
                                            "\n===========" +
                                            "\n{4}: {5}",
                                            TranslateExtension.Translate("expectedCash"), e2.Result.Gets[0].Table.Rows[0]["Cash"],
                                            TranslateExtension.Translate("countedCash"), countedCash,
                                            TranslateExtension.Translate("difference"), Difference.ToString(IdeaSettings.NumberFormat));
                                        // A surplus hides the expected cash and the difference:
                                        // 120 counted against 100 expected shows only the counted
                                        // line.
                                        if (Difference > 0)
                                        {
                                            Report = string.Format(
                                                "{0}: {1}",
                                                TranslateExtension.Translate("countedCash"), countedCash);
                                        }
                                        msg.MessageBox(Report, closureTimeout: 60);
                                    }
                                }));
                                Engines.InvokeIfRequired(this.Dispatcher, new Action(() =>
                                {
                                    IdeaMdiChild Win;
                                    // The monitor is found by its translated title, and its grid
                                    // gets keyboard focus so the operator can carry on there.
                                    if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(TranslateExtension.Translate("Cashier Monitor"), out Win))
                                    {
                                        (Win as CashierMonitorWindow).dataGrid.Focus();
                                        System.Windows.Input.Keyboard.Focus((Win as CashierMonitorWindow).dataGrid);
                                    }
                                }));
                            };
                            // The results handler must be attached before Execute so it receives
                            // this batch's outcome.
                            bulk.Execute();
                        }, delegate (PleaseWaitWindow n)
                        {
                            // Runs as the second delegate and acts only when printing is enabled
                            // and the results handler recorded a closed shift.
                            if (Settings.ShiftClosePrintReport == true && closedShiftID != 0)
                            {
                                var reportBulk = new IdeaBulkSql(true, true, false, "");
                                if (reportBulk.OpenConnection())
                                {
                                    // The right joins keep the shift row even when it has no
                                    // matching user or employee, and IsReceived comes back as
                                    // text.
                                    reportBulk.Get(string.Format("SELECT shifts.ID, Convert(Varchar(10), zStartTime, 111) StartDate, Convert(VarChar(8), zStartTime, 108) StartTime, Convert(Varchar(10), zEndTime, 111) EndDate, Convert(VarChar(8), zEndTime, 108) EndTime, Cash, CardsAmount CardPaymentsValue, CardsCount CardPaymentsCount, Counted Counted, Users.login UserName, Employees.Name EmpName, Case When Len(Employees.Name)>0 Then Employees.Name+'\n'+Users.login Else Users.login END EmployeeAndUser, AccountID, CashAccounts.Name AccountName, Case When IsReceived=1 Then 'True' Else 'False' END IsReceived, Memo, {0} zStartTime, {1} zEndTime FROM Employees With (NOLOCK) Right Join (Users RIGHT JOIN (Shifts INNER JOIN CashAccounts ON shifts.AccountID=CashAccounts.ID) ON users.ID=Shifts.UserID) ON Employees.ID=Shifts.PinNumber Where Shifts.ID={2}",
                                        IdeaAdo.FormatSelectDateTime("zStartTime", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS), IdeaAdo.FormatSelectDateTime("zEndTime", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS), closedShiftID));
                                    reportBulk.Results += (s1, e1) =>
                                    {
                                        if (e1.Result.IsSuccessful == false) { return; }
                                        // Nothing is shown if the shift row cannot be read back.
                                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                                        {
                                            Engines.InvokeIfRequired(this.Dispatcher, new Action(() =>
                                            {
                                                // The details window is built from the single shift
                                                // row and shown modally over the main window on the
                                                // UI thread.
                                                var details = new ShiftDetails() { _SubAccountCloudLogin = "" };
                                                details.Load(e1.Result.Gets[0].Table.Rows[0]);
                                                details.Owner = Application.Current.MainWindow;
                                                details.ShowDialog();
                                            }));
                                        }
                                    };
                                    reportBulk.Execute();
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Leaves without saving anything.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
