/*
 * Lets the user enter expense lines in an editable grid and save each line as an outgoing cash
 * movement. On load it fetches the Id/Name list of other cash accounts in the background, keeping
 * it both as a table for a picker and as a dictionary for typed lookups. It also defines the grid
 * columns with a calculated Total, takes the clearing account from the first selected branch, and
 * fills in an operation code and today's date. Cell entry is checked in Grid_OnUserPressEnter.
 * Save_Click validates the input, may ask for a PIN, queues the cash updates in one bulk batch,
 * runs it and closes the window on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    public partial class ExpensesAndRevenues : IdeaMdiChild
    {
        /// <summary>
        /// One account from the Id/Name list, as produced by converting the loaded table through
        /// IdeaBuf.
        /// </summary>
        private class expenseAccountsClass
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Stays null until the background query returns, so Grid_OnUserPressEnter tests it before
        /// using the picker or the dictionary.
        /// </summary>
        private DataTable expensesDT;
        /// <summary>
        /// Filled in the same callback as expensesDT and searched with the number typed in the
        /// first grid column.
        /// </summary>
        private Dictionary<int,expenseAccountsClass> expenseAccounts;
        IdeaMessage msg = new IdeaMessage();


        public ExpensesAndRevenues()
        {
            InitializeComponent();
        }

        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            var bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                bulk.Get("Select Id, Name from CashAccountsOthers");
                // The Results handler is attached inside the wait callback before Execute runs, so
                // it is in place when the single queued query finishes.
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        // Gets[0] is the result of the only Get queued above.
                        expensesDT = e1.Result.Gets[0].Table;
                        var sz = expensesDT.ToIdeaBuf();
                        bool result;
                        expenseAccounts = IdeaBuf.GetObject<expenseAccountsClass>(sz, out result);
                    };
                    bulk.Execute();
                }, q => { });
            }

            Grid._AddColumn("expenseID", "ExpenseID", 90, ColumnDataTypesEnum.intNumber, ColumnType.Normal, TextAlignment.Center, null, null, true, true);
            Grid._AddColumn("expenseName", "ExpenseName", 285, ColumnDataTypesEnum.String, ColumnType.Normal, TextAlignment.Left, null, null, false, true);
            Grid._AddColumn("quantity", "Quantity", 60, ColumnDataTypesEnum.intNumber, ColumnType.Normal, TextAlignment.Center, null, null, true, false, false, false, "1");
            Grid._AddColumn("value", "Value", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.Normal, TextAlignment.Center, null, null, true, true);
            // Total is derived per row from the other two columns, for example a quantity of 3 and
            // a value of 12.5 give 37.5.
            Grid._AddCalculatedColumn("total","Total","Quantity*Value",100, ColumnDataTypesEnum.doubleNumber, ColumnType.Normal, TextAlignment.Center);
            Grid._AddColumn("memo", "Memo", 200, ColumnDataTypesEnum.String, ColumnType.Normal, TextAlignment.Left, null, null, true, true);

            // The clearing account shows the name and keeps the id in Tag for branch index 0, the
            // same rule as in BranchesCombo__OnAfterSelect.
            BranchClearingAccount._Text = BranchesCombo._SelectedBranches[0].headQuarterMoneyAccountName;
            BranchClearingAccount.Tag = BranchesCombo._SelectedBranches[0].headQuarterMoneyAccountID;

            // Five random characters, upper-cased.
            OperationCode._Text = Engines.GetRandomString(5).ToUpper();
            Date._Text = DateTime.Now.ToString("yyyy/MM/dd");

            // Every row change sums the Total column over all rows and shows it formatted, and
            // Save_Click and Exit_Click read this text back.
            Grid._dataSource.RowChanged += (s1, e1) => Total._Text = Grid._dataSource.Compute("sum(Total)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
            Grid.OnUserPressEnter += Grid_OnUserPressEnter;
            // Editing is started only after the columns and the Enter handler are in place.
            Grid._InitializeEdit();
        }

        /// <summary>
        /// Validates the entry in column 0 (expense ID) and column 3 (value). Setting cancel
        /// refuses the entry, and other columns pass unchecked.
        /// </summary>
        private void Grid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            switch (ColumnID)
            {
                case 0:
                    // A null table means the account list was not loaded, so the window shows an
                    // error and closes.
                    if (expensesDT == null)
                    {
                        msg.MessageBox("errorLoading".Translate());
                        cancel = true;
                        Close();
                        return;
                    }

                    // An empty ID opens a picker over the loaded table, and an id of 0 coming back
                    // means nothing was chosen.
                    if (text.Length == 0)
                    {
                        int expID;
                        string expName;
                        msg.Selector(expensesDT, "selectExpenseAccount", new List<string> {"Name", "ID"},new List<TextAlignment>{TextAlignment.Left,TextAlignment.Center},1,0,out expID,out expName,"NAME");
                        if (expID == 0)
                        {
                            cancel = true;
                            return;
                        }
                        // Both cells are written straight from the picker, so the dictionary
                        // lookup below is skipped.
                        Grid._SetCellValue(rowID, "ExpenseID", expID.ToString(), false);
                        Grid._SetCellValue(rowID,"ExpenseName",expName,false);
                        return;
                    }
                    

                    expenseAccountsClass val;
                    // A typed id found in the dictionary fills in the account name, while an
                    // unknown id is refused.
                    if (expenseAccounts.TryGetValue(text.ToInt(), out val))
                    {
                        Grid._SetCellValue(rowID, "ExpenseName", val.Name, false);
                    }
                    else
                    {
                        cancel = true;
                    }
                    break;
                case 3:
                    // An empty value or one that converts to zero is refused, for example "0.00";
                    // a negative value passes this check.
                    if (text.Length == 0 || text.ToDouble() == 0)
                    {
                        cancel = true;
                    }
                    break;
            }




        }

        /// <summary>
        /// Keeps the clearing account in step with the first selected branch whenever the branch
        /// selection changes.
        /// </summary>
        private void BranchesCombo__OnAfterSelect()
        {
            BranchClearingAccount._Text = BranchesCombo._SelectedBranches[0].headQuarterMoneyAccountName;
            BranchClearingAccount.Tag = BranchesCombo._SelectedBranches[0].headQuarterMoneyAccountID;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Stops without saving if the account control fails its string validation.
            if (!Engines.IsVaildated(Account,controlsValidationEnum.sString,Account))
            {
                return;
            }

            // A zero total means no line has a value yet.
            if (Total._Text.ToDouble() == 0)
            {
                msg.MessageBox("noEntrySupplied".Translate());
                return;
            }
            // Stays -1 when PIN numbers are not in use, and the same -1 returned by PinWindow
            // means no PIN was given, which aborts the save.
            var pinNumber = -1;
            if (Settings.UsePinNumber)
            {
                if (ItemsLoader.EmpData.Rows.Count > 0)
                {
                    var z = new PinWindow();
                    z.Owner = Application.Current.MainWindow;
                    z.ShowDialog();
                    if (z.pinNumber != -1)
                        pinNumber = z.pinNumber;
                    else
                        return;
                }
                else
                {
                    // Shows a message and stops when the employee table has no rows, since a PIN
                    // cannot be checked.
                    msg.MessageBox("لا يوجد بيانات موظفين");
                    return;
                }
            }

            var bulk = new IdeaBulkSql(true, false, true);

            // Only rows whose Total is above zero are queued, so empty or zero rows are skipped.
            for (var q = 0; q < Grid._Rows; q++)
            {
                if (Grid._GetCellValue(q, "Total").ToDouble() > 0)
                {
                    // The expense id is offset by 1000 before it is passed, for example expense 7
                    // is sent as 1007.
                    Functions.UpdateCash(bulk,
                        Account._ID,
                        Grid._GetCellValue(q, "Total").ToDouble(),
                        Grid._GetCellValue(q, "ExpenseID").ToInt() + 1000,
                        Users.CurrentUser.Id,
                        BranchesCombo._SelectedBranches[0].ID,
                        pinNumber,
                        Grid._GetCellValue(q, "Memo"),
                        Functions.CashInOrOut.Out);
                  
                    // When the branch container is visible, a second, identical outgoing movement
                    // is queued against the headquarters money account of the first selected
                    // branch.
                    if (BranchesCombo.BranchesContainer.Visibility == Visibility.Visible)
                    {
                        Functions.UpdateCash(bulk,
                            BranchesCombo._SelectedBranches[0].headQuarterMoneyAccountID,
                            Grid._GetCellValue(q, "Total").ToDouble(),
                            Grid._GetCellValue(q, "ExpenseID").ToInt() + 1000,
                            Users.CurrentUser.Id,
                            BranchesCombo._SelectedBranches[0].ID,
                            pinNumber,
                            Grid._GetCellValue(q, "Memo"),
                            Functions.CashInOrOut.Out);
                    }
                }
            }

            // The batch runs under the wait message, and the handler goes through the dispatcher
            // because it shows a message box or closes the window. On failure the window stays
            // open with its lines.
            msg.PleasewaitShow(q =>
            {
                bulk.Results += (s1, e1) =>
                    Dispatcher.InvokeIfRequired(() =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            msg.MessageBox("errorSavingData".Translate());
                        }
                        else
                        {
                            Close();
                        }
                    });
                bulk.Execute();
            }, q => { });
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation only when unsaved lines give a total above zero.
            if (Total._Text.ToDouble() > 0)
            {
                if (!msg.Confirm("exitWithoutSaving".Translate()))
                {
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// Deferred to Loaded priority so the grid can take focus after the selection settles, then
        /// the editor moves to column 0 of the last row.
        /// </summary>
        private void Account__OnAfterSelect(int SelectedID)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Grid.Focus();
                Grid._MoveTextBox(Grid._Rows - 1, 0);
            }), DispatcherPriority.Loaded);
        }
    }
}
