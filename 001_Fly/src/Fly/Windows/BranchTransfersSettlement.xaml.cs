/*
 * Lists the selected branch's uncleared outgoing transfers and settles the ones the user checks
 * through clearing money accounts. Load runs two queries in one bulk call: the transfers with each
 * destination branch's headquarters account, and the selected branch's own account. It binds the
 * grid only when every one of those accounts is linked. Checking rows refreshes the cost and sales
 * totals, which saving uses as its first guard. Saving queues a cleared flag and a pair of cash
 * movements for each checked transfer on one bulk, runs it behind the wait dialog and closes on
 * success.
 */
using System;
using System.Data;
using System.Windows;
using Privemex.Framework;

namespace Fly
{
    public partial class BranchTransfersSettlement : Privemex.Framework.IdeaMdiChild
    {
        /// <summary>
        /// Shared by loading and saving for both message boxes and the please-wait dialog.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public BranchTransfersSettlement()
        {
            this.InitializeComponent();
        }

        private void BranchTransfersSettlement_Loaded(object sender, RoutedEventArgs e)
        {
            // Column keys match the result column names of Load's first query. toBranchID and
            // HeadQuarterMoneyAccountID get zero width, yet saving reads both from every checked
            // row.
            TransfersGrid._AddColumn("branchName", "BranchName", 225);
            TransfersGrid._AddColumn("toBranchID", "ToBranchID", 0, ColumnDataTypesEnum.intNumber);
            TransfersGrid._AddColumn("transferID", "TransferID", 100, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            TransfersGrid._AddColumn("transferDate", "TransferDate", 80, ColumnDataTypesEnum.simpleDate, System.Windows.TextAlignment.Center);
            TransfersGrid._AddColumn("costValue", "TransferCostValue", 80, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            TransfersGrid._AddColumn("salesValue", "TransferSalesValue", 80, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            TransfersGrid._AddColumn("", "HeadQuarterMoneyAccountID", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            TransfersGrid._AddCheckBoxColumn("", "Check", 30);
            // Recomputes both totals over rows whose Check is 1 on each row change. For example,
            // checking transfers costing 100 and 250 gives a TotalCostValue of 350.
            TransfersGrid._DataSource.RowChanged += (s1, e1) =>
            {
                TotalCostValue._Text = TransfersGrid._DataSource.Compute("sum(transferCostValue)", "Check=1").ToString();
                TotalSalesValue._Text = TransfersGrid._DataSource.Compute("sum(transferSalesValue)", "Check=1").ToString();
            };
            Load();
        }

        /// <summary>
        /// Both queries filter on the first selected branch, so at least one branch must be
        /// selected before this runs.
        /// </summary>
        private void Load()
        {
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                // Returns only transfers sent from the selected branch that are not yet cleared.
                // Isnull turns a missing account link into 0, which the checks below treat as
                // unlinked.
                bulk.Get(string.Format("Select BranchTransfers.ID TransferID, Branches.BranchName, ToBranchID, Date TransferDate, " +
                    "CostValue TransferCostValue, SalesValue TransferSalesValue, Isnull(HeadQuarterMoneyAccountID, 0) HeadQuarterMoneyAccountID " +
                    "From Branches Inner Join BranchTransfers On Branches.ID=BranchTransfers.ToBranchID Where FromBranchID={0} AND IsCleared=0",
                    BranchesCombo._SelectedBranches[0].ID));
                // The right join keeps the branch row even when no cash account matches, so
                // Rows[0] exists for an existing branch and its account reads as 0.
                bulk.Get(string.Format("SELECT Isnull(headQuarterMoneyAccountID, 0) HeadQuarterMoneyAccountID, CashAccounts.Name AccountName, Branches.BranchName " +
                    "FROM CashAccounts RIGHT JOIN Branches ON CashAccounts.ID=Branches.headQuarterMoneyAccountID " +
                    "WHERE Branches.ID={0}", BranchesCombo._SelectedBranches[0].ID));
                msg.PleasewaitShow((q) =>
                {
                    // The handler is attached before Execute so the result is caught. Its work is
                    // passed through the window's Dispatcher because it touches grid and text
                    // controls.
                    bulk.Results += (s, e) =>
                    {
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            if (!e.Result.IsSuccessful)
                            {
                                msg.MessageBox("errorLoading".Translate());
                                return;
                            }
                            // The first destination branch without a clearing account stops the
                            // load, and the grid keeps whatever data source it had before.
                            foreach (DataRow row in e.Result.Gets[0].Table.Rows)
                            {
                                if (row["HeadQuarterMoneyAccountID"].ToInt() == 0)
                                {
                                    msg.MessageBox(string.Format("Branch {0} not linked to a clearing money account", row["BranchName"]));
                                    return;
                                }
                            }
                            if (e.Result.Gets[1].Table.Rows[0]["HeadQuarterMoneyAccountID"].ToInt() == 0)
                            {
                                msg.MessageBox(string.Format("Branch {0} not linked to a clearing money account", 
                                    e.Result.Gets[1].Table.Rows[0]["BranchName"]));
                                return;
                            }
                            // The selected branch's own clearing account is held here, and saving
                            // uses it for the incoming side of every transfer.
                            BranchClearingAccount._ID = e.Result.Gets[1].Table.Rows[0]["HeadQuarterMoneyAccountID"].ToInt();
                            BranchClearingAccount._Text = e.Result.Gets[1].Table.Rows[0]["AccountName"].ToString();
                            TransfersGrid._DataSource = e.Result.Gets[0].Table;
                            TransfersGrid.Focus();
                        });
                    };
                    bulk.Execute();
                });
            }
        }

        /// <summary>
        /// Choosing another branch reloads its transfers and clearing account.
        /// </summary>
        private void BranchesCombo__OnAfterSelect()
        {
            Load();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets the check cell row by row; each change fires RowChanged, which refreshes the
        /// totals.
        /// </summary>
        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < TransfersGrid._Rows; i++)
            {
                TransfersGrid._SetCellValue(i, "check", "True");
            }
        }

        private void SelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < TransfersGrid._Rows; i++)
            {
                TransfersGrid._SetCellValue(i, "check", "False");
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A zero sales total is taken as nothing checked, so saving stops before any pin
            // prompt.
            if (TotalSalesValue._Text.ToDouble() == 0)
            {
                msg.MessageBox("noCheckedRows".Translate());
                return;
            }
            // The value -1 means no pin. It stays -1 when pins are not in use and is passed to
            // UpdateCash unchanged.
            int pinNumber = -1;
            if (Settings.UsePinNumber == true)
            {
                if (ItemsLoader.EmpData.Rows.Count > 0)
                {
                    var pin = new PinWindow();
                    pin.Owner = App.Current.MainWindow;
                    pin.ShowDialog();
                    // The pin window leaves -1 when no pin was given, and in that case nothing is
                    // saved.
                    if (pin.pinNumber != -1)
                        pinNumber = pin.pinNumber;
                    else
                        return;
                }
                else
                {
                    msg.MessageBox("لا يوجد بيانات موظفين");
                    return;
                }
            }
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            // Each checked row queues three steps on the same bulk. First it sets the cleared
            // flag, then adds money In on the selected branch's clearing account with the
            // destination as the other party. Finally it adds money Out on the destination's
            // headquarters account with the selected branch as the other party. Both movements use
            // the cost value, so a transfer costing 500 to branch 7 puts 500 in on
            // BranchClearingAccount and 500 out on branch 7's account.
            for (int i = 0; i < TransfersGrid._Rows; i++)
            {
                if (TransfersGrid._GetCellValue(i, "Check").CompareTo("True") == 0)
                {
                    bulk.Exec("Update BranchTransfers Set IsCleared=1 Where ID=" + TransfersGrid._GetCellValue(i, "TransferID").ToInt());
                    //Chain cash operation
                    Functions.UpdateCash(bulk, BranchClearingAccount._ID, TransfersGrid._GetCellValue(i, "TransferCostValue").ToDouble(), 
                        (int)CashOperations.GoodsTransferToBranchUsingClearingAccount, Users.CurrentUser.Id, TransfersGrid._GetCellValue(i, "ToBranchID").ToInt(), 
                        pinNumber, Memo._Text, Functions.CashInOrOut.In);
                    Functions.UpdateCash(bulk, TransfersGrid._GetCellValue(i, "HeadQuarterMoneyAccountID").ToInt(), 
                        TransfersGrid._GetCellValue(i, "TransferCostValue").ToDouble(), (int)CashOperations.GoodsReceiveFromBranchUsingClearingAccount, 
                        Users.CurrentUser.Id, BranchesCombo._SelectedBranches[0].ID, pinNumber, Memo._Text, Functions.CashInOrOut.Out);
                }
            }        
            // A zero Count is taken to mean the loop found no checked row.
            if (bulk.Count == 0)
            {
                msg.MessageBox("noCheckedRows".Translate());
                return;
            }
            msg.PleasewaitShow((q) =>
            {
                // Same pattern as Load: success reports and closes the window, while failure
                // reports and leaves it open with the rows still checked.
                bulk.Results += (s1, e1) =>
                {
                    Engines.InvokeIfRequired(Dispatcher, () =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            msg.MessageBox("errorSavingData".Translate());
                            return;
                        }
                        msg.MessageBox("doneSuccessfully".Translate());
                        Close();
                    });
                };
                bulk.Execute();
            });
        }
    }
}
