/*
 * Lists the selected branch's shifts that have a counted amount and are not yet received, and lets
 * the user tick some of them. It then records their total as cash moved into a chosen account.
 * Loading builds the grid columns and attaches a handler that keeps the Total box equal to the sum
 * of the ticked rows. It then runs LoadShifts, which also runs again on refresh and on branch
 * change. Receiving reads Total, posts it as incoming on Account and outgoing on
 * BranchMoneyAccount, flags each ticked shift as received and lowers a cash account balance, all
 * on one bulk batch executed behind a wait window.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Privemex.Framework;

namespace Fly;

public partial class ShiftsCashTransfer : IdeaMdiChild
{
    /// <summary>
    /// Shared helper for the info, error and wait dialogs this window shows.
    /// </summary>
    private IdeaMessage msg = new IdeaMessage();

    public ShiftsCashTransfer()
    {
        InitializeComponent();
    }

    private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
    {
        dataGrid._AddColumn("ID", "ID", 40);
        dataGrid._AddColumn("startDate", "StartDate");
        dataGrid._AddColumn("startTime", "StartTime");
        dataGrid._AddColumn("endDate", "EndDate", 85);
        dataGrid._AddColumn("endTime", "EndTime", 65);
        // The Cash column is drawn with a brush of the theme's second accent colour.
        dataGrid._AddColumn(
            "expected",
            "Cash",
            90,
            ColumnDataTypesEnum.doubleNumber,
            TextAlignment.Center,
            false,
            false,
            null,
            System.Windows.TextWrapping.NoWrap,
            new SolidColorBrush(IdeaSettings.ThemeCurrent.AccentColor2)
        );
        dataGrid._AddColumn("counted", "Counted", 90, ColumnDataTypesEnum.doubleNumber);
        // Computed per row from the expression Counted-cash rather than read from the query, e.g.
        // counted 480 against cash 500 gives -20.
        dataGrid._AddCalculatedColumn(
            "difference",
            "Difference",
            "Counted-cash",
            72,
            ColumnDataTypesEnum.doubleNumber,
            TextAlignment.Center,
            false,
            false
        );
        // Width 0 keeps this Received column out of sight; the tick box users see is the
        // ReceivedCheckbox column that follows.
        dataGrid._AddColumn("","Received",0,ColumnDataTypesEnum.String,TextAlignment.Left,false,false,null,System.Windows.TextWrapping.NoWrap,null);
        dataGrid._AddCheckBoxColumn(
            "□",
            "ReceivedCheckbox",
            30,
            true,
            false
        );
        // Only one of these two columns gets a width: the employee name when PIN numbers are in
        // use, the user login otherwise.
        dataGrid._AddColumn("userName", "UserName", Settings.UsePinNumber ? 0 : 120);
        dataGrid._AddColumn("employeeLastEdited", "EmpName", Settings.UsePinNumber ? 120 : 0);

        dataGrid._AddColumn("moneyAccountName", "AccountName", 125);
        dataGrid._AddColumn("memo", "Memo");
        dataGrid._AddColumn("zStartTime", "zStartTime");
        dataGrid._AddColumn("zEndTime", "zEndTime");
        
        // Recomputes Total on each row change of the data source.
        dataGrid._DataSource.RowChanged += delegate(object s1, DataRowChangeEventArgs e1)
        {
            // ItemArray[6] is the seventh field, which in the shift query's column order is
            // Counted. Ticked rows counted at 150 and 250 give Total 400, the amount
            // ReceiveButton_Click later posts.
            Total._Text = dataGrid
                ._DataSource.Select("ReceivedCheckbox=True")
                .AsEnumerable()
                .Sum(q => q.ItemArray[6].ToDouble())
                .ToString();
        };
        LoadShifts();

        // Refresh reloads the shift list for the branch currently selected.
        _RefreshData = () =>
        {
            LoadShifts();
        };
    }

    private void LoadShifts()
    {
        // Only the first selected branch is used, and its Database name prefixes every table in
        // the query.
        var branch = BranchesCombo._SelectedBranches[0];
        IdeaBulkSql bulk = new IdeaBulkSql(true);
        // If the connection cannot be opened, the window closes instead of loading.
        if (bulk.OpenConnection())
        {
            // The joins keep each shift that has a matching cash account and add login and
            // employee name where they match. Only shifts with a Counted value and IsReceived=0
            // are listed, highest ID first.
            bulk.Get(
                "SELECT shifts.ID, Convert(Varchar(10), zStartTime, 111) StartDate, Convert(VarChar(8), zStartTime, 108) StartTime, Convert(Varchar(10), zEndTime, 111) EndDate, Convert(VarChar(8), zEndTime, 108) EndTime, Cash, Counted Counted, Isnull(Users.login, '') UserName, Employees.Name EmpName, CashAccounts.Name AccountName, Memo, zStartTime, zEndTime FROM Employees Right Join ("
                    + branch.Database
                    + "..Users RIGHT JOIN ("
                    + branch.Database
                    + "..Shifts INNER JOIN "
                    + branch.Database
                    + "..CashAccounts ON shifts.AccountID=CashAccounts.ID) ON users.ID=Shifts.UserID) ON Employees.ID=Shifts.PinNumber WHERE Counted Is Not Null AND IsReceived=0 ORDER BY Shifts.ID DESC",
                "",
                ["CashAccounts","Employees", "Users"],
                "ID DESC"
            );
            // Subscribed before Execute is called. The grid is rebound on the UI thread through
            // Dispatcher.BeginInvoke, and a failed result leaves the grid unchanged.
            bulk.Results += delegate(object s2, ResultsEventArgs e2)
            {
                if (e2.Result.IsSuccessful)
                {
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            dataGrid._ResetDataValues();
                            dataGrid._DataSource = e2.Result.Gets[0].Table;
                            // A row is selected only when the result has rows, since an empty
                            // table has no row 0.
                            if (e2.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                dataGrid._SelectedRow = 0;
                            }
                        }),
                        new object[0]
                    );
                }
            };
            bulk.Execute("", "", false, true, false, null, "", 20, true);
        }
        else
            Close();
        // Pre-fills the headquarters money account from the branch; an ID of 0 leaves the field as
        // it is.
        if (branch.headQuarterMoneyAccountID != 0)
        {
            BranchMoneyAccount._ID = branch.headQuarterMoneyAccountID;
            BranchMoneyAccount._Text = branch.headQuarterMoneyAccountName;
        }
    }

    private void BranchesCombo__OnAfterSelect()
    {
        LoadShifts();
    }

    private void ReceiveButton_Click(object sender, RoutedEventArgs e)
    {
        int countCheckbox = 0;
        // Cell values are compared with the string "True", so only ticked rows are counted.
        for (int i = 0; i < dataGrid._Rows; i++)
        {
            if (dataGrid._GetCellValue(i, "ReceivedCheckbox") == "True")
                countCheckbox++;
        }

        if (countCheckbox == 0)
        {
            msg.MessageBox(TranslateExtension.Translate("noCheckedRows"));
            return;
        }

        // Both account pickers must pass validation; either failure stops the receive before
        // anything is posted.
        if (!Engines.IsVaildated(BranchMoneyAccount, controlsValidationEnum.sString, BranchMoneyAccount))
            return;

        if (!Engines.IsVaildated(Account, controlsValidationEnum.sString, Account))
            return;

        // Stays -1 when PIN numbers are off. With PINs on, the receive is aborted if there are no
        // employee rows or the PIN window returns -1.
        int employeeID = -1;
        if (Settings.UsePinNumber)
        {
            if (ItemsLoader.EmpData.Rows.Count > 0)
            {
                var window = new PinWindow { Owner = Application.Current.MainWindow };
                window.ShowDialog();
                if (window.pinNumber != -1)
                {
                    employeeID = window.pinNumber;
                }
                else
                {
                    return;
                }
            }
            else
            {
                msg.MessageBox("لا يوجد بيانات موظفين");
                return;
            }
        }

        // This one bulk instance carries the two cash movements, the shift updates and the balance
        // update, and its Execute call comes last.
        IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
        if (bulk.OpenConnection())
        {
            // Posts Total as incoming cash on Account under the headquarters receive operation,
            // tagged with the current user, branch ID and employeeID.
            Functions.UpdateCash(bulk,Account._ID,Total._Text.ToDouble(),(int)CashOperations.ShiftsCashReceiveByHeadQuarter,Users.CurrentUser.Id,BranchesCombo._SelectedBranches[0].ID,employeeID,Memo._Text,Functions.CashInOrOut.In);
            
            // The same amount goes out of BranchMoneyAccount, so the two movements mirror each
            // other.
            Functions.UpdateCash(bulk,BranchMoneyAccount._ID,Total._Text.ToDouble(),(int)CashOperations.ShiftsCashReceiveByHeadQuarter,Users.CurrentUser.Id,BranchesCombo._SelectedBranches[0].ID,employeeID,Memo._Text,Functions.CashInOrOut.Out);
            
            // تحديث حالة الوردية الى تم استلام الوردية
            for (int i = 0; i < dataGrid._Rows; i++)
            {
                // Each ticked row's ID goes into its own UPDATE setting IsReceived=1, which keeps
                // that shift out of the next LoadShifts query.
                if (dataGrid._GetCellValue(i, "ReceivedCheckbox") == "True")
                    bulk.Exec(
                        "Update "
                            + BranchesCombo._SelectedBranches[0].Database
                            + "..Shifts Set IsReceived=1 Where ID="
                            + dataGrid._GetCellValue(i, "ID")
                    );
            }
                
            // تحديث حالة القاصة
            bulk.Exec(
                $"Update {BranchesCombo._SelectedBranches[0].Database }..CashAccounts Set Balance-={Total._Text.ToDouble().ToString(CultureInfo.InvariantCulture)}, LastDealerID={BranchesCombo._SelectedBranches[0].ID}, LastOperation={(int)CashOperations.ShiftsCashTransferToHeadQuarter}, LastUserID={Users.CurrentUser.Id}, LastzTime='<LocalTime>', LastEmployeeId={employeeID}, LastMachineName='{Settings.MachineName}' Where ID=2"
            );

            // تنفيذ أوامر السيكول قواعد
            msg.PleasewaitShow(
                pleasewaitWindow =>
                {
                    // Attached before Execute, and its body runs through InvokeIfRequired so the
                    // message box and Close happen on the window's dispatcher.
                    bulk.Results += delegate(object s1, ResultsEventArgs e1)
                    {
                        Engines.InvokeIfRequired(
                            Dispatcher,
                            () =>
                            {
                                // On failure the translated error text and the last error message
                                // are shown, and the window stays open.
                                if (!e1.Result.IsSuccessful)
                                {
                                    msg.MessageBox(
                                        TranslateExtension.Translate("errorSavingData") + "\n" + e1.Result.LastErrorMessage
                                    );
                                    return;
                                }

                                Close();
                            }
                        );
                    };
                    // Executes the whole batch from inside the wait window's callback; the window
                    // closes only through the success branch above.
                    bulk.Execute("", "*BankingAndCashAccounts", false, false, false, null, "", 0, true);
                },
                pleasewaitWindow => { }
            );
        }
    }

    /// <summary>
    /// Closes the window without posting anything.
    /// </summary>
    private void ExitButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
