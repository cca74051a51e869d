/*
 * Records one owner or miscellaneous cash movement whose direction comes from the public type
 * field: -1 means money out, and any other value means money in. On load it fills OprationList
 * with one owner operation plus the CashAccountsOthers entries for that direction. From_Button
 * opens AddPayment to pick the source account, the amount and any check details, and stores them
 * in fields. Button_Click then writes either a Checks row or a cash update from those fields. type
 * must be set before the window loads, because the load query and the owner entry read it only
 * once.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly.Cash
{
    /// <summary>
    /// Interaction logic for CashOthers.xaml
    /// </summary>
    public partial class CashOthers : IdeaMdiChild
    {
        /// <summary>
        /// Compared directly with DebitCredit in the load query, and by its sign in Button_Click,
        /// where a negative value means money out.
        /// </summary>
        public int type = -1;
        /// <summary>
        /// Zero means no source account has been picked yet, and Button_Click refuses to save until
        /// From_Button sets it.
        /// </summary>
        int accountid;
        /// <summary>
        /// Used only by the load, since Button_Click builds its own local bulk.
        /// </summary>
        IdeaBulkSql bulk = new IdeaBulkSql(true, false, false, "");
        string CheckNumber;
        DateTime CheckDate;
        /// <summary>
        /// Set by From_Button and true only when the check tab was used, which sends Button_Click
        /// to the Checks insert.
        /// </summary>
        bool Ischeck;
        public CashOthers()
        {
            InitializeComponent();
            this.Loaded += CashOthers_Loaded;
        }

        private void CashOthers_Loaded(object sender, RoutedEventArgs e)
        {
            if (bulk.OpenConnection(true))
            {
                // The query only runs on Execute below, so the Results handler subscribed next is
                // in place before any result arrives.
                bulk.Get("select id,name from CashAccountsOthers where DebitCredit = " + type);
                bulk.Results += (s, e1) =>
                {
                    ObservableCollection<KeyValuePair<string, string>> Data = new ObservableCollection<KeyValuePair<string, string>>();
                    if (type == -1) Data.Add(new KeyValuePair<string, string>(CashOperations.OwnerTookMoney.ToString(), "سحب من صاحب المنشأه"));
                    else Data.Add(new KeyValuePair<string, string>(CashOperations.OwnerPutMoney.ToString(), "تمويل من صاحب المنشأه"));
                    // List values are account ids plus 1000, so id 5 becomes "1005". Button_Click
                    // parses that text with Enum.Parse, which accepts numeric strings, so 1005 is
                    // stored as the operation code.
                    foreach (DataRow k in e1.Result.Gets[0].Table.Rows)
                    { Data.Add(new KeyValuePair<string, string>((k[0].ToString().ToInt() + 1000).ToString(), k[1].ToString())); }
                    // The list is bound through the window's dispatcher, and index 0 selects the
                    // owner entry added first.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OprationList.ItemsSource = Data;
                        OprationList.SelectedIndex = 0;
                    }));
                };
                bulk.Execute();
            }

        
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (OprationList.SelectedIndex < 0) { new IdeaMessage().MessageBox("Please Select Opration"); return; }
            if (accountid == 0) { new IdeaMessage().MessageBox("Please Select Account"); return; }
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            if (bulk.OpenConnection(true))
            { 
                if (Ischeck)
                {
                    // The amount is formatted with the invariant culture so the decimal separator
                    // stays a dot. Single quotes in the check number are doubled so the SQL
                    // literal stays intact.
                    string query = "insert into Checks (AccountId, GUID, Amount, Benefeciary, checkNumber, DueDate, type, zTime)" +
                        " values (" + accountid.ToString()+", '', "+AmountText._Text.ToDouble().ToString(CultureInfo.InvariantCulture)+", 0, '"+(CheckNumber ?? "").Replace("'", "''")+"', "+ IdeaAdo.FormatFullDate(CheckDate)+" , "+ ((int)Enum.Parse(typeof(CashOperations), OprationList.SelectedValue.ToString())).ToString()+ ", '<LocalTime>')";
                    bulk.Exec(query);
                } else { 
                    // Payments that are not checks go through Functions.UpdateCash, with the
                    // direction taken from the sign of type.
                    Functions.UpdateCash(bulk, accountid, AmountText._Text.ToDouble(), (int)Enum.Parse(typeof(CashOperations), OprationList.SelectedValue.ToString()), Users.CurrentUser.Id, 0, 0, MemoText._Text, type< 0? Functions.CashInOrOut.Out: Functions.CashInOrOut.In );
                }
                bulk.Execute();
                // Declining closes the window. Accepting clears only the account id and the
                // amount; the memo, the source text and the check fields keep their last values
                // until From is used again.
                if (!new IdeaMessage().Confirm("Opration Completed do you want to continue?")) { Close(); return; }
                accountid = 0;
                AmountText._Text = "0.00";
                AmountText.Focus();
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void From_Button(object sender, RoutedEventArgs e)
        {
            var dialog = new AddPayment();dialog.Owner = System.Windows.Application.Current.MainWindow;
            // AddPayment sets no DialogResult: its Select closes it only once an account and amount are chosen
            bool closing = false, chosen = false;
            dialog.Closing += (s1, e1) => closing = true;
            // chosen ends up true only when a Select click is handled after Closing has fired, so
            // closing the dialog any other way leaves the current selection untouched.
            dialog.Select.Click += (s1, e1) => chosen = closing;
            dialog.ShowDialog();
            if (!chosen) return;
            // Tab 0 is cash, 1 is a check and 2 is a bank account. In each grid, column 1 of the
            // selected row holds the account id and column 0 its display name.
            switch (dialog.Tabs.SelectedIndex)
            {
                case 0: accountid = dialog.CashAccountDG._GetCellValue(dialog.CashAccountDG._SelectedRow, 1).ToInt();
                    AmountText._Text = dialog.CashAmount._Text.ToDouble().ToString(IdeaSettings.NumberFormat);
                    FromAccount.Text = dialog.CashAccountDG._GetCellValue(dialog.CashAccountDG._SelectedRow, 0);
                    Ischeck = false;
                    break;
                case 1:
                    accountid = dialog.CheackAccount._GetCellValue(dialog.CheackAccount._SelectedRow, 1).ToInt();
                    AmountText._Text = dialog.CAmount._Text.ToDouble().ToString(IdeaSettings.NumberFormat);
                    CheckNumber = dialog.CNumber._Text;string bankName = "شيك من بنك " + dialog.CheackAccount._GetCellValue(dialog.CheackAccount._SelectedRow, 0);
                    // Parsed with the current culture, so date text that does not parse throws
                    // here.
                    CheckDate = DateTime.Parse(dialog.CDate._Text);
                    FromAccount.Text = bankName;
                    Ischeck = true;
                    break;
                case 2:
                    accountid = dialog.BankAccount._GetCellValue(dialog.BankAccount._SelectedRow, 1).ToInt();
                    AmountText._Text = dialog.CashBankAccount._Text.ToDouble().ToString(IdeaSettings.NumberFormat);
                    FromAccount.Text = dialog.BankAccount._GetCellValue(dialog.BankAccount._SelectedRow, 0);
                    Ischeck = false;
                    break;
            }
            MemoText.Focus();
        }

        private void OprationList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the From button and is marked handled so the list does not act
            // on it.
            if(e.Key == Key.Return)
            {
                FromButton.Focus();
                e.Handled = true;
            }
        }
    }
}
