/*
 * Adds a new shop credit/debit card or edits an existing one, storing its name, linked cash
 * account, transaction fee and interest in CreditDebitCards. The caller sets _Id before calling
 * _Load, which reads the row and fills the controls through the dispatcher. SaveButton_Click
 * validates the input, sends an insert or update together with the CreditCards cache query in one
 * batch, and rebuilds that cache before closing the window.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CardsData.xaml: adds or edits one credit/debit card of the shop
    /// (CreditDebitCards: name, the cash account its payments go to, the fees and interest the bank takes).
    /// Opened from SettingsWindow; _Id = 0 adds a card. After saving, the cards cache (CreditCards) is reloaded.
    /// </summary>
    public partial class CardsData : IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// The key of the card being edited; 0 means a new card, so _Load finds no row and Save
        /// inserts instead of updating.
        /// </summary>
        public int _Id { private get; set; }

        public IdeaBrowser _BrowserRef { get; set; }

        public CardsData()
        {
            InitializeComponent();
            // Focus is posted at Loaded priority so that it runs after the window's controls exist
            // and have been laid out.
            Loaded += (s, e) =>
            {
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    CardName.Focus();
                }, DispatcherPriority.Loaded);
            };
        }

        public bool _Load()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false, "");
            if (!bulk.OpenConnection(false))
                return false;

            // The right join still returns the card row when its account row is missing;
            // AccountName is then DBNull, which ToString turns into an empty text.
            bulk.Get("Select CreditDebitCards.ID, CreditDebitCards.Name, AccountID, CashAccounts.Name AccountName, TransactionFees, TransactionInterest" +
                " From CashAccounts Right Join CreditDebitCards On CashAccounts.ID=CreditDebitCards.AccountID Where CreditDebitCards.ID=" + _Id);
            bulk.Results += (s1, e1) =>
            {
                // A failed query, or no row (as with _Id 0), leaves the controls empty and the
                // window open.
                if (!e1.Result.IsSuccessful || e1.Result.Gets[0].Table.Rows.Count == 0)
                    return;
                DataRow dr = e1.Result.Gets[0].Table.Rows[0];
                // The Results handler may run off the UI thread, so the controls are filled
                // through the dispatcher.
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    CardName._Text = dr["Name"].ToString();
                    Account._ID = dr["AccountID"].ToInt();
                    Account._Text = dr["AccountName"].ToString();
                    // The invariant culture always writes a dot as the decimal separator, so a fee
                    // of 2.5 shows as "2.5" for every user.
                    TransactionFees._Text = dr["TransactionFees"].ToDouble().ToString(CultureInfo.InvariantCulture);
                    TransactionInterest._Text = dr["TransactionInterest"].ToDouble().ToString(CultureInfo.InvariantCulture);
                }, DispatcherPriority.Normal);
            };
            return bulk.Execute();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the card name and an account are required; each check stops the save on its own
            // control.
            if (!CardName.IsVaildated(controlsValidationEnum.sString, CardName))
                return;
            if (!Account.IsVaildated(controlsValidationEnum.sString, Account))
                return;

            IdeaBulkSql bulk = new IdeaBulkSql(true, true, true, "");
            if (!bulk.OpenConnection(false))
                return;

            // Single quotes are doubled so the name can sit inside the quoted SQL literal, e.g.
            // O'Neil becomes O''Neil.
            string name = CardName._Text.Replace("'", "''");
            // _Id 0 inserts a new card marked active (IsActive 1); any other value updates that
            // card's row and leaves IsActive unchanged.
            if (_Id == 0)
            {
                // Formatting with the invariant culture writes 1.5 as "1.5" and not "1,5", which
                // would break the SQL value list.
                bulk.Exec(string.Format(CultureInfo.InvariantCulture, "Insert Into CreditDebitCards (Name, AccountID, TransactionFees, TransactionInterest, IsActive) Values ('{0}', {1}, {2}, {3}, 1)",
                    name, Account._ID, TransactionFees._Text.ToDouble(), TransactionInterest._Text.ToDouble()));
            }
            else
            {
                bulk.Exec(string.Format(CultureInfo.InvariantCulture, "Update CreditDebitCards Set Name='{0}', AccountID={1}, TransactionFees={2}, TransactionInterest={3} Where ID={4}",
                    name, Account._ID, TransactionFees._Text.ToDouble(), TransactionInterest._Text.ToDouble(), _Id));
            }
            // The CreditCards cache query is queued in the same batch, so it reads the card list
            // after the write.
            bulk.Get(CacheHandler.CacheIdentifiers["CreditCards"]);
            bulk.Results += (s1, e1) =>
            {
                if (!e1.Result.IsSuccessful)
                    return;
                // The shared card list is rebuilt from the fresh table, and only then is the
                // window closed; if the batch fails, the window stays open.
                CreditCards.Init(e1.Result.Gets[0].Table);
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    Close();
                }, DispatcherPriority.Normal);
            };
            bulk.Execute();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
