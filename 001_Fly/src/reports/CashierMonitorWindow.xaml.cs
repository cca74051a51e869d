/*
 * Shows the 500 most recent cashier shifts of the first selected branch in a grid, and offers
 * buttons to correct a shift's counted cash, open the cash drawer, print a shift report, view
 * shift details or open the close-cashier window. The constructor only defines the columns. Data
 * arrives through LoadShifts, which runs on Loaded, on every branch change and whenever
 * _RefreshData is invoked. Query results come back in IdeaBulkSql's Results callback, and grid
 * updates from there go through Dispatcher.BeginInvoke. A counted-cash correction runs as one
 * batch that reads the old value, adjusts an account balance, updates the shift and then reloads
 * with the cache bypassed.
 */
using Privemex.Framework;

using Fly.Properties;
namespace Fly
{
    public partial class CashierMonitorWindow
    {
        /// <summary>
        /// Shared by ModifyCounted for its refusal message and for the input box that asks for the
        /// new value.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public CashierMonitorWindow()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("Cashier Monitor"); // CloseCashier brings this window to the front by this title

            // The second argument of each column matches a column alias in the LoadShifts query.
            // ModifyCounted and ShiftDetails read cells by these names ("ID", "Counted"), so
            // renaming one needs the same change in the SQL.
            dataGrid._AddColumn("ID", "ID", 60, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("startDate", "StartDate", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("startTime", "StartTime", 60, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("endDate", "EndDate", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("endTime", "EndTime", 60, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("expected", "Cash", 80, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap, new System.Windows.Media.SolidColorBrush(IdeaSettings.ThemeCurrent.AccentColor2));
            dataGrid._AddColumn("counted", "Counted", 80, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            // Computed from the other columns rather than read from the query. For example,
            // Counted 950 and Cash 1000 give -50.
            dataGrid._AddCalculatedColumn("difference", "Difference", "Counted-cash", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("expectedCardsValue", "CardPaymentsValue", 75, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("expectedCardsCount", "CardPaymentsCount", 65, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Center);

            dataGrid._AddColumn("userName", "UserName", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("employeeLastEdited", "EmpName", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            // The query fills this with the employee name, a newline and the login when the
            // employee name is non-empty, otherwise with the login alone.
            dataGrid._AddColumn("EmployeeAndUser", "EmployeeAndUser", 130, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center, true);

            dataGrid._AddColumn("", "AccountID", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("moneyAccountName", "AccountName", 100, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);

            // The IsReceived checkbox column is added only when more than one branch exists. The
            // window grows by the same 30 so the other columns keep their widths.
            if (Settings.Branches.Count > 1)
            {
                dataGrid._AddCheckBoxColumn("□", "IsReceived", 30, false, false);
                this.Width += 30;
            }

            dataGrid._AddColumn("memo", "Memo", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("zStartTime", "zStartTime", 0, ColumnDataTypesEnum.simpleDate, System.Windows.TextAlignment.Center);
            dataGrid._AddColumn("zEndTime", "zEndTime", 0, ColumnDataTypesEnum.simpleDate, System.Windows.TextAlignment.Center);

            // Return is marked handled in both the preview and the bubbling key event, so Enter
            // never reaches the grid's own key handling.
            dataGrid.KeyDown += (s1, e1) => { if (e1.Key == System.Windows.Input.Key.Return) { e1.Handled = true; } };
            dataGrid.PreviewKeyDown += (s2, e2) => { if (e2.Key == System.Windows.Input.Key.Return) { e2.Handled = true; } };
        }

        private void IdeaMdiChild_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadShifts(false);

            // Assigned after the first load, so any later refresh request repeats the same cached
            // load.
            _RefreshData = () => { LoadShifts(false); };
        }

        /// <summary>
        /// reloadCache is passed straight to ib.Get. ModifyCounted passes true so the edited value
        /// is fetched instead of a cached copy. Only the first selected branch is used, so at least
        /// one branch must be selected.
        /// </summary>
        public void LoadShifts(bool reloadCache = false)
        {
            IdeaBulkSql ib = new IdeaBulkSql(true, false, false, "", null);
            if (ib.OpenConnection(true))
            {
                BranchesClass branch = BranchesCombo._SelectedBranches[0];
                // Tables are prefixed with the branch's database. The right joins keep shifts that
                // have no matching user or employee, while the inner join drops shifts whose cash
                // account is missing. Styles 111 and 108 split each timestamp into yyyy/mm/dd and
                // hh:mi:ss text. IsReceived is returned as 'True'/'False' text for the checkbox
                // column. The cache key is built from the branch login name.
                ib.Get("SELECT Top 500 shifts.ID, Convert(Varchar(10), zStartTime, 111) StartDate, Convert(VarChar(8), zStartTime, 108) StartTime, Convert(Varchar(10), zEndTime, 111) EndDate, Convert(VarChar(8), zEndTime, 108) EndTime, Cash, CardsAmount CardPaymentsValue, CardsCount CardPaymentsCount, Counted Counted, Users.login UserName, Employees.Name EmpName, Case When Len(Employees.Name)>0 Then Employees.Name+'\n'+Users.login Else Users.login END EmployeeAndUser, AccountID, CashAccounts.Name AccountName, Case When IsReceived=1 Then 'True' Else 'False' END IsReceived, Memo, " + IdeaAdo.FormatSelectDateTime("zStartTime") + " zStartTime, " + IdeaAdo.FormatSelectDateTime("zEndTime") + " zEndTime FROM Employees With (NOLOCK) Right Join (" + branch.Database + "..Users With (NOLOCK) RIGHT JOIN (" + branch.Database + "..Shifts With (NOLOCK) INNER JOIN " + branch.Database + "..CashAccounts With (NOLOCK) ON Shifts.AccountID=CashAccounts.ID) ON Users.ID=Shifts.UserID) ON Employees.ID=Shifts.PinNumber ORDER BY Shifts.ID DESC", "Shifts_" + branch.LoginName, new System.Collections.Generic.List<string> { "CashAccounts", "Employees", "Users" }, "ID DESC", reloadCache);

                // The handler is attached before Execute so it sees the result. On success the
                // data source is replaced and row 0 is selected; on failure the grid keeps its
                // previous rows.
                ib.Results += (s2, e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke(new System.Action(() => { dataGrid._ResetDataValues(); dataGrid._DataSource = e2.Result.Gets[0].Table; dataGrid._SelectedRow = 0; }));
                    }
                };

                ib.Execute("", "", false, true);
            }
            else
            {
                // If the connection cannot be opened, the window closes instead of showing an
                // empty grid.
                Close();
            }
        }

        private void CloseCashier_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseCashier a = new CloseCashier();
            IdeaMdiChild existingForm;
            // Looks for an already loaded window with the same title. Only when none exists is a
            // new one added to this window's parent, which must be a Canvas; otherwise the
            // existing window's counted box gets focus.
            if (!(System.Windows.Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(a.Title, out existingForm, true))
            {
                (this.Parent as System.Windows.Controls.Canvas).Children.Add(a);
                a.CountedTextbox.Focus();
            }
            else
            {
                (existingForm as CloseCashier).CountedTextbox.Focus();
            }
        }

        private void ExitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void ModifyCounted_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (dataGrid._Rows == 0)
            {
                return;
            }
            // A shift whose Counted cell is empty is refused with a message, so only shifts that
            // already have a count can be corrected.
            if (dataGrid._GetCellValue(dataGrid._SelectedRow, "Counted").Length == 0)
            {
                msg.MessageBox("modifyCountedForbid".Translate(), 10);
                return;
            }

            // -1 ends the edit. 0 is kept, and is later written as SQL null for both
            // LastEmployeeId and PinNumber.
            int empID = Functions.GetEmployeeID();
            if (empID == -1)
            {
                return;
            }

            // The input box is prefilled with the current count. An empty answer is treated as a
            // cancel.
            string countedAmount = msg.InputBox("newValue".Translate(), dataGrid._GetCellValue(dataGrid._SelectedRow, "Counted"), RulesEnum.numbers_Double, 100);
            if (countedAmount.Length == 0)
            {
                return;
            }

            decimal countedValue;
            // The text is parsed with the invariant culture and written back the same way, so the
            // number placed into the SQL always uses a dot. For example, "1,250.5" is accepted
            // with its thousands separator and becomes 1250.5.
            if (!decimal.TryParse(countedAmount, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out countedValue))
            {
                return;
            }
            countedAmount = countedValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

            IdeaBulkSql ib = new IdeaBulkSql(false, false, true, "", null);
            if (ib.OpenConnection(false))
            {
                ib.Results += (s1, e1) =>
                {
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        // The selected index is saved before the uncached reload and assigned
                        // again after it.
                        int i = dataGrid._SelectedRow;
                        LoadShifts(true);
                        dataGrid._SelectedRow = i;
                    }));
                };

                // The old Counted value is read first. In the next statement <LastGet>[0] stands
                // for it, so the balance moves by new minus old: 900 corrected to 950 adds 50.
                ib.Get("SELECT Counted, "+IdeaAdo.FormatSelectDateTime("zEndTime")+", AccountId From Shifts Where ID=" + dataGrid._GetCellValue(dataGrid._SelectedRow, "ID"));

                // The balance change goes to the account in Settings.CountedCashPostToAccountNo,
                // not to the AccountId selected above. The operation is recorded as
                // ShiftModification.
                ib.Then(string.Format(@"Update CashAccounts Set Balance=Balance+{0}-<LastGet>[0], LastUserID={1}, LastEmployeeId={2}, LastDealerId=null, LastzMemo = '', LastOperation={3} Where ID={4}", 
                    countedAmount, Users.CurrentUser.Id, (empID == 0) ? "null" : empID.ToString(), (int)CashOperations.ShiftModification, Settings.CountedCashPostToAccountNo.ToString()));

                // Stores the new count and records the editing employee on the shift.
                ib.Then(@"UPDATE Shifts SET Counted=" + countedAmount + ", PinNumber=" + ((empID == 0) ? "null" : empID.ToString()) + " WHERE ID=" + dataGrid._GetCellValue(dataGrid._SelectedRow, "ID"));

                // Login names are compared without regard to case. The current branch runs the
                // batch directly; any other branch passes its login name to Execute as the target.
                if (BranchesCombo._SelectedBranches[0].LoginName.ToLower().CompareTo(Settings.BranchCurrent.LoginName.ToLower()) == 0)
                {
                    ib.Execute();
                }
                else
                {
                    int clientsInvolved; string invoiceNumbers;
                    ib.Execute(out clientsInvolved, out invoiceNumbers, "", "", false, 0, false, false, BranchesCombo._SelectedBranches[0].LoginName, "", false);
                }
            }
        }

        private void OpenCashDrawer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the drawer on the port set in Settings.CashDrawerPort.
            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
        }

        private void Report_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IdeaReport r = new IdeaReport();

            // There are twelve headers, one for each column the query selects, in the same order.
            System.Collections.Generic.List<string> headers = new System.Collections.Generic.List<string> { "ID", "Start Date", "Start Time", "End Date", "End Time", "*Expected", "*Counted", "*Difference", "User Name", "Employee Name", "Account Name", "Memo" };

            // The report query has no database prefix. The branch is chosen by the last argument,
            // which is empty for the current branch and the selected branch's login name
            // otherwise.
            new IdeaReport().ShowReport(headers,
                @"SELECT shifts.ID, " +
                                    "Convert(Varchar(10), zStartTime, 111) StartDate, " +
                                    "Convert(VarChar(5), zStartTime, 108) StartTime, " +
                                    "Convert(Varchar(10),zEndTime, 111) EndDate, " +
                                    "Convert(VarChar(5), zEndTime, 108) EndTime, " +
                                    "Cash, " +
                                    "Counted Counted, " +
                                    "Counted-Cash, " +
                                    @"Isnull(Users.login, '') UserName, " +
                                    "Employees.Name EmpName, " +
                                    "CashAccounts.Name AccountName, " +
                                    "Memo " +
                                @"FROM Employees With (NOLOCK) Right Join (Users With (NOLOCK) RIGHT JOIN (Shifts With (NOLOCK) INNER JOIN CashAccounts With (NOLOCK) ON shifts.AccountID=CashAccounts.ID) ON users.ID=Shifts.UserID) ON Employees.ID=Shifts.PinNumber " +
                                "ORDER BY Shifts.ID DESC", Settings.FirmName, " تقرير تسليم الدرج", true, 0, null, (BranchesCombo._SelectedBranches[0].LoginName == Settings.BranchCurrent.LoginName) ? "" : BranchesCombo._SelectedBranches[0].LoginName);
        }

        private void ShiftDetails_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (dataGrid._Rows > 0)
            {
                // Does nothing on an empty grid. Otherwise it passes the selected shift's DataRow
                // and the branch login to the details window and shows it modally, owned by the
                // main window.
                ShiftDetails shiftDetailsWindow = new ShiftDetails() { _SubAccountCloudLogin = BranchesCombo._SelectedBranches[0].LoginName };
                shiftDetailsWindow.Load(dataGrid._DataSource.Rows[dataGrid._SelectedRow]);
                shiftDetailsWindow.Owner = System.Windows.Application.Current.MainWindow;
                shiftDetailsWindow.ShowDialog();
            }
        }

        private void BranchesCombo__OnAfterSelect()
        {
            // A branch change reloads through the cache rather than forcing a fresh query.
            LoadShifts(false);
        }
    }
}
