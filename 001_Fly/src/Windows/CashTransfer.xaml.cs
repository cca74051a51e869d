/*
 * Records a cash transfer of one of two kinds. The first moves cash between two cash accounts of
 * the current branch. The second moves cash from a current-branch account to a cash account in
 * another branch. Every insert and balance update goes into one IdeaBulkSql batch. Picking a
 * target branch caches it in toBranch and loads that branch's active cash accounts under its own
 * login, which the cross-branch save depends on. Save_Click validates the fields for the chosen
 * mode, queues the statements, runs them behind a wait dialog and closes the window only when the
 * batch reports success.
 */
using Privemex.Framework;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public partial class CashTransfer : IdeaMdiChild
    {
        /// <summary>
        /// Shared by the save and target-branch handlers for wait dialogs and timed message boxes.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public CashTransfer()
        {
            InitializeComponent();
        }

        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a chain master is offered the between-branches mode; everyone else stays in
            // same-branch mode.
            if (IdeaSettings.CloudUser.IsChainMaster)
                IsBetweenBranches.Visibility = Visibility.Visible;

            // The source branch is always the current one, and excluding its ID keeps it out of
            // the target-branch picker.
            FromBranch._Text = Settings.BranchCurrent.BranchName;
            ToBranch._ExcludedId = Settings.BranchCurrent.ID;

            // With a single branch there is nothing to choose, so the branch field is hidden.
            if (Settings.Branches.Count == 1)
                FromBranch.Visibility = Visibility.Collapsed;

            FromCashAccount.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Validation follows the mode: cross-branch needs both branches, a resolved toBranch
            // and a target-branch cash account, while same-branch needs a destination account
            // instead.
            if (IsBetweenBranches.IsChecked == true)
            {
                if (!FromBranch.IsVaildated(controlsValidationEnum.sString, FromBranch)) return;

                if (!ToBranch.IsVaildated(controlsValidationEnum.sString, ToBranch)) return;

                // toBranch stays null when the picked branch has no HQ cash account or the pick
                // was reset, which is why both messages are shown together.
                if (toBranch == null) { msg.MessageBox("mustSelectBranch".Translate() + "\n" + "mustSetupBranchHQCashAccount".Translate(), 10); return; }

                if (!ToBranchCashAccount.IsVaildated(controlsValidationEnum.sString, ToBranchCashAccount)) return;
            }


            if (!FromCashAccount.IsVaildated(controlsValidationEnum.sString, FromCashAccount)) return;

            if (IsBetweenBranches.IsChecked == false)
                if (!ToCashAccount.IsVaildated(controlsValidationEnum.sString, ToCashAccount)) return;

            // A zero amount, including text that converts to 0, puts focus back on the amount box
            // without saving.
            if (Amount._Text.ToDouble() == 0)
            {
                Amount.Focus();
                return;
            }

            // A result of -1 from GetEmployeeID aborts the save before any connection is opened.
            int EmployeeID = -1;
            EmployeeID = Functions.GetEmployeeID();
            if (EmployeeID == -1) return;

            // Statements are only queued from here on; nothing runs until Execute inside the wait
            // dialog.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            if (!bulk.OpenConnection(false)) return;

            bool isSuccess = false;

            if (IsBetweenBranches.IsChecked == true)
            {
                // The cross-branch row is written as already received, with the current user and
                // employee recorded as the receiver as well.
                bulk.Exec(string.Format("Insert Into CashTransfers (FromBranch, FromAccount, ToBranch, Amount, UserID, zTime, DateModified, MachineName, EmployeeID, IsReceived, ReceiveUserID, ReceiveEmployeeID, ReceiveTime) Values ({0}, {1}, {2}, {3}, {4}, '<LocalTime>', '<ServerTime>', '{5}', {6}, 1, {7}, {8}, '<LocalTime>')", Settings.BranchCurrent.ID, FromCashAccount._ID, ToBranch._ID, Amount._Text.ToDouble(), Users.CurrentUser.Id, Settings.MachineName, EmployeeID, Users.CurrentUser.Id, EmployeeID));

                //Update Branch From Account
                Functions.UpdateCash(bulk, FromCashAccount._ID, Amount._Text.ToDouble(), (int)CashOperations.CashTransferBranchesOut, Users.CurrentUser.Id, ToBranch._ID, EmployeeID, null, Functions.CashInOrOut.Out, null, 0, 0);

                //Update Branch To ToBranchCashAccount
                bulk.Exec(string.Format("Update {0}..CashAccounts Set Balance+={1}, LastDealerID={2}, LastOperation={3}, LastUserID=Null, LastEmployeeId={4}, LastzMemo='', LastzTime='<LocalTime>', LastMachineName='{5}', LastTicketID=NULL Where ID={6}", toBranch.Database, Amount._Text.ToDouble(), Settings.BranchCurrent.ID, (int)CashOperations.CashTransferBranchesIn, EmployeeID, Settings.MachineName, ToBranchCashAccount._ID));

                // The balance update above targets the other branch's database through the
                // toBranch.Database prefix. This finds that account's newest shift with COUNTED
                // still null, and <LastGet>[0] carries its ID into the next statement.
                bulk.Get(string.Format("SELECT Top 1 ID FROM {0}..Shifts WHERE AccountID={1} AND COUNTED IS NULL Order By ID DESC", toBranch.Database, ToBranchCashAccount._ID));
                // Cash is read back from CashAccounts rather than computed, so it reflects the
                // Balance+= queued earlier in the same batch.
                bulk.Then(string.Format("Update {0}..Shifts Set Cash=(Select Balance from {1}..CashAccounts Where ID={2}) Where id=<LastGet>[0]", toBranch.Database, toBranch.Database, ToBranchCashAccount._ID));

                //Update the HQ Cash Account of the target branch
                Functions.UpdateCash(bulk, toBranch.headQuarterMoneyAccountID, Amount._Text.ToDouble(), (int)CashOperations.CashTransferBranchesIn, Users.CurrentUser.Id, ToBranch._ID, EmployeeID, null, Functions.CashInOrOut.In, null, 0, 0);
            }

            else
            {
                // The same-branch row leaves out the receive columns but is still marked received.
                bulk.Exec(string.Format("Insert Into CashTransfers (FromBranch, FromAccount, ToBranch, Amount, UserID, zTime, DateModified, MachineName, EmployeeID, IsReceived) Values ({0}, {1}, {2}, {3}, {4}, '<LocalTime>', '<ServerTime>', '{5}', {6}, 1)", Settings.BranchCurrent.ID, FromCashAccount._ID, ToBranch._ID, Amount._Text.ToDouble(), Users.CurrentUser.Id, Settings.MachineName, EmployeeID));

                //Update FromCashAccount
                Functions.UpdateCash(bulk, FromCashAccount._ID, Amount._Text.ToDouble(), (int)CashOperations.CashTransferOut, Users.CurrentUser.Id, ToBranch._ID, EmployeeID, null, Functions.CashInOrOut.Out, null, 0, 0);

                //Update ToCashAccount
                Functions.UpdateCash(bulk, ToCashAccount._ID, Amount._Text.ToDouble(), (int)CashOperations.CashTransferIn, Users.CurrentUser.Id, ToBranch._ID, EmployeeID, null, Functions.CashInOrOut.In, null, 0, 0);
            }

            msg.PleasewaitShow(q =>
            {
                // Results fires during Execute inside the wait dialog; the completion callback
                // reads isSuccess to decide whether to close.
                bulk.Results += (s1, e1) => isSuccess = e1.Result.IsSuccessful;
                bulk.Execute();
            }, q =>
            {
                // On failure the window stays open with its inputs intact, so the user can retry.
                if (isSuccess)
                    Close();
            },
            null, "", false, false);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IsBetweenBranches_Click(object sender, RoutedEventArgs e)
        {
            // Switching mode clears the accounts, target branch and amount, so values picked for
            // one mode are not saved under the other.
            FromCashAccount._Clear();
            ToCashAccount._Clear();
            ToBranch._Clear();
            Amount._Text = "0.00";
            FromCashAccount.Focus();
        }

        private void FromCashAccount__OnAfterSelect(int SelectedID)
        {
            // Each account picker excludes the other's current choice, so one account cannot be
            // both source and destination.
            ToCashAccount._ExcludedId = FromCashAccount._ID;
        }

        private void ToCashAccount__OnAfterSelect(int SelectedID)
        {
            FromCashAccount._ExcludedId = ToCashAccount._ID;
        }

        /// <summary>
        /// Target branch taken from Settings.Branches; null until a branch with a nonzero HQ cash
        /// account is picked.
        /// </summary>
        BranchesClass toBranch;

        private void ToBranch__OnAfterSelect(int SelectedID)
        {
            // Everything is reset first, so the previous branch's account and list cannot carry
            // over, even when this pick is rejected.
            toBranch = null;

            ToBranchCashAccount.Visibility = Visibility.Collapsed;

            ToBranchCashAccount._ID = 0;
            ToBranchCashAccount._Text = string.Empty;

            var To = Settings.Branches.Where(o => o.ID.Equals(ToBranch._ID));

            if (To.Any())
            {
                // A branch whose headQuarterMoneyAccountID is 0 is rejected: the picker is cleared
                // and toBranch stays null.
                if (To.FirstOrDefault().headQuarterMoneyAccountID == 0)
                {
                    ToBranch._ID = 0;
                    ToBranch._Text = "";

                    msg.MessageBox("mustSetupBranchHQCashAccount".Translate() ?? "", 10);
                    return;
                }

                toBranch = To.FirstOrDefault();

                IdeaBulkSql bulk = new IdeaBulkSql(true, hidePb: true, false);

                if (!bulk.OpenConnection(false)) return;

                // Only active accounts with Type 0 are fetched, so the Case expression yields
                // 'Cash' for every returned row.
                bulk.Get("SELECT Name, Case When Type=0 Then 'Cash' Else Case When Type=1 Then 'Bank' Else 'Branch Clearing' End End Type, ID, IsActive FROM CashAccounts WHERE Type=0 AND IsActive=1");

                string lastErrorMessage = "";

                msg.PleasewaitShow(q =>
                {
                    // This handler runs off the UI thread, so control changes go through
                    // Dispatcher.InvokeIfRequired and any error is kept for the completion
                    // callback.
                    bulk.Results += (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                lastErrorMessage = e1.Result.LastErrorMessage;
                                return;
                            }

                            // If the target branch has no active cash accounts,
                            // ToBranchCashAccount stays hidden.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                Dispatcher.InvokeIfRequired(() =>
                                    {
                                        ToBranchCashAccount._DataTableToUseOnTheFly = e1.Result.Gets[0].Table;
                                        ToBranchCashAccount.Visibility = Visibility.Visible;
                                    });
                            }
                        };
                    // Passing toBranch.LoginName runs the unprefixed CashAccounts query under the
                    // target branch's login.
                    bulk.Execute("", "", false, true, false, null, toBranch.LoginName);
                }, q =>
                {
                    // Shown once the wait dialog is done, using the plain WPF MessageBox.
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                }, null, "", false, false);
            }
        }
    }
}
