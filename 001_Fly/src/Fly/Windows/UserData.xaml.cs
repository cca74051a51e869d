/*
 * Edits one row of the Users table through a WPF window: it loads a user's login, admin flag and
 * permission checkboxes, and writes them back with an insert or an update. _Load must run after
 * _Id is set; it fills the controls and records the loaded admin flag and password hash, which the
 * save handler later reads. Saving validates the input and refuses to demote the last admin. It
 * then runs the SQL and copies the result into the in-memory Users cache. Finally it announces the
 * changed user as JSON on the shared connection.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Privemex.Framework;
using RestSharp;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using System.Windows;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fly
{
    /// <summary>
    /// Interaction logic for UserData.xaml
    /// </summary>
    public partial class UserData : IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// Key of the user being edited. Zero means a new user: saving then inserts, and the
        /// existing hash is never reused.
        /// </summary>
        public int _Id { private get; set; }

        public IdeaBrowser _BrowserRef { get; set; }
        /// <summary>
        /// Set by _Load from the Admin column. The save handler runs the other-admins query only
        /// when this is true and the checkbox has been cleared.
        /// </summary>
        private bool loadedUserWasAdmin;
        /// <summary>
        /// Hash loaded from the database, written back unchanged when an existing user is saved
        /// with an empty password box.
        /// </summary>
        private string loadedHashedPassword;
        /// <summary>
        /// Returns true only if the Results handler ran successfully before PleasewaitShow
        /// returned; a failed query leaves it false and shows the error message afterwards.
        /// </summary>
        public bool _Load()
        {
            bool retResult = false;

            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false, "");
            if (bulk.OpenConnection(false))
            {

                // _Id is an int, so interpolating it puts only digits into the statement. NOLOCK
                // reads without waiting on other writers' locks.
                bulk.Get($"Select ID, Login, Admin, HashedPassword, CanChangeItem, CanSellCash, CanSellCredit, CanSellHD, CanEditPurchases, CanSaveSales, CanCancelSales, CanEditWholeSales, CanShowItemsCost, CanShowMoneyMoves, CanShowAccountsMoves, CanSellZeroStockItems, CanSellMultipleExpiries, CanModifyStockCountTotal, SalesMonitorTotalsAreVisible, CanPrintSalesReceiptAfter24Hours, CanGiveDiscountForNonCustomerSales, CanDispatchZeroStockItemsNonSales, CanModifyCustomerDiscounts, CanModifyDeliveryCharges, CanAcceptSalesReturnsOlderThanAcceptedRange, CanAcceptSalesReturnsForNonReturnables, CanExchange, IsActive From Users With (NOLOCK) Where ID={_Id}", "");

                string lastErrorMessage = "";
                // The first delegate does the work inside the please-wait window; the second runs
                // afterwards and reports any error captured by the first.
                msg.PleasewaitShow((PleaseWaitWindow q) => { 
                    bulk.Results += delegate (object s1, ResultsEventArgs e1) {
                        //executed bulk statements
                        if (!e1.Result.IsSuccessful)
                        {
                            // Kept in a local so the second PleasewaitShow delegate can show it
                            // after the wait window is done.
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        else
                        {//success
                            // If no row matches _Id, the controls keep their defaults but
                            // retResult still becomes true, because the row check does not return
                            // early.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                DataRow dr = e1.Result.Gets[0].Table.Rows[0];
                                loadedUserWasAdmin = dr["Admin"].ToBool();
                                loadedHashedPassword = dr["HashedPassword"].ToString();
                                // Control updates are marshalled onto the window's dispatcher so
                                // the WPF controls are touched from their own thread. The two
                                // fields above are set directly because they are not controls.
                                Engines.InvokeIfRequired(Dispatcher, () =>
                                {
                                    LoginTextbox.Text = dr["Login"].ToString();
                                    IsAdminCheckbox.IsChecked = dr["Admin"].ToBool();

                                    CanEditProducts.IsChecked = dr["CanChangeItem"].ToBool();
                                    CanSellCash.IsChecked = dr["CanSellCash"].ToBool();
                                    CanSellCredit.IsChecked = dr["CanSellCredit"].ToBool();
                                    CanSellHD.IsChecked = dr["CanSellHD"].ToBool();
                                    CanEditPurchases.IsChecked = dr["CanEditPurchases"].ToBool();
                                    CanSaveSales.IsChecked = dr["CanSaveSales"].ToBool();
                                    CanCancelSales.IsChecked = dr["CanCancelSales"].ToBool();
                                    CanEditWholeSales.IsChecked = dr["CanEditWholeSales"].ToBool();
                                    CanShowItemsCost.IsChecked = dr["CanShowItemsCost"].ToBool();
                                    CanShowMoneyMoves.IsChecked = dr["CanShowMoneyMoves"].ToBool();
                                    CanShowAccountsMoves.IsChecked = dr["CanShowAccountsMoves"].ToBool();
                                    CanSellZeroStockItems.IsChecked = dr["CanSellZeroStockItems"].ToBool();
                                    CanSellMultipleExpiries.IsChecked = dr["CanSellMultipleExpiries"].ToBool();
                                    CanModifyStockCountTotal.IsChecked = dr["CanModifyStockCountTotal"].ToBool();
                                    SalesMonitorTotalsAreVisible.IsChecked = dr["SalesMonitorTotalsAreVisible"].ToBool();
                                    CanPrintSalesReceiptAfter24Hours.IsChecked = dr["CanPrintSalesReceiptAfter24Hours"].ToBool();
                                    CanGiveDiscountForNonCustomerSales.IsChecked = dr["CanGiveDiscountForNonCustomerSales"].ToBool();
                                    CanDispatchZeroStockItemsNonSales.IsChecked = dr["CanDispatchZeroStockItemsNonSales"].ToBool();
                                    CanModifyCustomerDiscounts.IsChecked = dr["CanModifyCustomerDiscounts"].ToBool();
                                    CanModifyDeliveryCharges.IsChecked = dr["CanModifyDeliveryCharges"].ToBool();
                                    CanAcceptSalesReturnsOlderThanAcceptedRange.IsChecked = dr["CanAcceptSalesReturnsOlderThanAcceptedRange"].ToBool();
                                    CanAcceptSalesReturnsForNonReturnables.IsChecked = dr["CanAcceptSalesReturnsForNonReturnables"].ToBool();
                                    CanExchange.IsChecked = dr["CanExchange"].ToBool();

                                }, DispatcherPriority.Normal);
                            }

                        }
                        // Reached only on success, with or without a row; the failure branch
                        // returns before this line.
                        retResult = true;
                    };
                    // The handler is attached before Execute so the results of this run reach it.
                    bulk.Execute();
                }, (PleaseWaitWindow q) => {
                    if (lastErrorMessage.Length > 0)
                    {
                        System.Windows.MessageBox.Show(lastErrorMessage);
                    }
                });
            }

            return retResult;
        }
        /// <summary>
        /// Focus is deferred to Loaded priority so the textbox exists and is visible when it
        /// receives keyboard focus.
        /// </summary>
        public UserData()
        {
            InitializeComponent();
            Loaded += delegate (object s, RoutedEventArgs e)
            {
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    LoginTextbox.Focus();
                }, DispatcherPriority.Loaded);

            };
        }

        /// <summary>
        /// Shared by both PleasewaitShow calls in this class and by the validation message boxes in
        /// SaveButton_Click.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            //check for errors
            if (!LoginTextbox.IsVaildated(controlsValidationEnum.sString, LoginTextbox))
            {
                // The validation call handles its own feedback; the handler just stops, leaving
                // the window open.
                return;
            }

            //check for passwords
            if (PasswordTextbox.Password.Length > 0 && PasswordTextbox.Password != RepeatPasswordTextbox.Password)
            {
                // The match is only enforced when a new password was typed. An empty password with
                // a non-empty repeat box passes and keeps the old hash for an existing user.
                msg.MessageBox(TranslateExtension.Translate("PasswordConfirmNotMatch"), 10);
                return;
            }

            //check if you are demoting an only other admin user
            if (loadedUserWasAdmin && IsAdminCheckbox.IsChecked == false)
            {
                // Stays false if the connection fails, the query fails, or no row comes back. Any
                // of these blocks the demotion below.
                bool otherAdminsFound = false;
                IdeaBulkSql idb = new IdeaBulkSql(true, true, false, "");
                if (idb.OpenConnection(false))
                {
                    // Any other user with Admin=1 is enough. For example, if the edited user (ID
                    // 3) is the only admin, no rows return and the save is refused.
                    idb.Get($"SELECT Id From Users Where ID!={_Id} And Admin=1", "");
                    msg.PleasewaitShow((PleaseWaitWindow q) =>
                    {
                        idb.Results += delegate (object s1, ResultsEventArgs e1) {
                            if (!e1.Result.IsSuccessful)
                            {
                                return;
                            }
                            //success
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                otherAdminsFound = true;
                            }
                        };
                        // The value is read on the next lines, right after PleasewaitShow returns;
                        // nothing is done after the wait window closes.
                        idb.Execute();
                    }, q => { });
                }
                if (!otherAdminsFound)
                {
                    msg.MessageBox(TranslateExtension.Translate("noOtherAdminsFound"), 10);
                    return;
                }
            }
            //save login
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, true, "");
            // Whether or not the connection opens, the window closes after this block, and any
            // database error is shown by the message box below.
            if (bulk.OpenConnection(false))
            {
                // Example: editing ID 5 with an empty password box reuses loadedHashedPassword. A
                // new user, or a typed password, gets PasswordTextbox.Password.HashString(),
                // including for an empty string when _Id is 0.
                string hashedPassword = _Id != 0 && PasswordTextbox.Password.Length == 0 ? loadedHashedPassword : PasswordTextbox.Password.HashString();
                // Doubling single quotes lets a login such as O'Neil sit inside the quoted SQL
                // literal below.
                string safeLogin = LoginTextbox.Text.Replace("'", "''");
                //insert
                if (_Id == 0)
                {
                    // Placeholders 0 to 26 follow the column list in order. Passwd is written as
                    // an empty string, and IsActive is the literal 1, so new users start active.
                    // Each checkbox is 1 only when IsChecked is exactly true, so an unset checkbox
                    // stores 0.
                    bulk.Exec(string.Format("Insert Into Users (Login, Passwd, Admin, HashedPassword, CanChangeItem, CanSellCash, CanSellCredit, CanSellHD, CanEditPurchases, CanSaveSales, CanCancelSales, CanEditWholeSales, CanShowItemsCost, CanShowMoneyMoves, CanShowAccountsMoves, CanSellZeroStockItems, CanSellMultipleExpiries, CanModifyStockCountTotal, SalesMonitorTotalsAreVisible, CanPrintSalesReceiptAfter24Hours, CanGiveDiscountForNonCustomerSales, CanDispatchZeroStockItemsNonSales, CanModifyCustomerDiscounts, CanModifyDeliveryCharges, CanAcceptSalesReturnsOlderThanAcceptedRange, CanAcceptSalesReturnsForNonReturnables, CanExchange, IsActive) Values ('{0}', '{1}', {2}, '{3}', {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20}, {21}, {22}, {23}, {24}, {25}, {26}, 1)", safeLogin, "", IsAdminCheckbox.IsChecked == true ? 1 : 0, hashedPassword, CanEditProducts.IsChecked == true ? 1 : 0, CanSellCash.IsChecked == true ? 1 : 0, CanSellCredit.IsChecked == true ? 1 : 0, CanSellHD.IsChecked == true ? 1 : 0, CanEditPurchases.IsChecked == true ? 1 : 0, CanSaveSales.IsChecked == true ? 1 : 0, CanCancelSales.IsChecked == true ? 1 : 0, CanEditWholeSales.IsChecked == true ? 1 : 0, CanShowItemsCost.IsChecked == true ? 1 : 0, CanShowMoneyMoves.IsChecked == true ? 1 : 0, CanShowAccountsMoves.IsChecked == true ? 1 : 0, CanSellZeroStockItems.IsChecked == true ? 1 : 0, CanSellMultipleExpiries.IsChecked == true ? 1 : 0, CanModifyStockCountTotal.IsChecked == true ? 1 : 0, SalesMonitorTotalsAreVisible.IsChecked == true ? 1 : 0, CanPrintSalesReceiptAfter24Hours.IsChecked == true ? 1 : 0, CanGiveDiscountForNonCustomerSales.IsChecked == true ? 1 : 0, CanDispatchZeroStockItemsNonSales.IsChecked == true ? 1 : 0, CanModifyCustomerDiscounts.IsChecked == true ? 1 : 0, CanModifyDeliveryCharges.IsChecked == true ? 1 : 0, CanAcceptSalesReturnsOlderThanAcceptedRange.IsChecked == true ? 1 : 0, CanAcceptSalesReturnsForNonReturnables.IsChecked == true ? 1 : 0, CanExchange.IsChecked == true ? 1 : 0));
                }
                else //update
                {
                    // Same value order as the insert, with {27} as _Id for the WHERE clause.
                    // IsActive is not in the SET list, so an update keeps the stored value.
                    bulk.Exec(string.Format("UPDATE Users SET Login='{0}', Passwd='{1}', Admin={2}, HashedPassword='{3}', CanChangeItem={4}, CanSellCash={5}, CanSellCredit={6}, CanSellHD={7}, CanEditPurchases={8}, CanSaveSales={9}, CanCancelSales={10}, CanEditWholeSales={11}, CanShowItemsCost={12}, CanShowMoneyMoves={13}, CanShowAccountsMoves={14}, CanSellZeroStockItems={15}, CanSellMultipleExpiries={16}, CanModifyStockCountTotal={17}, SalesMonitorTotalsAreVisible={18}, CanPrintSalesReceiptAfter24Hours={19}, CanGiveDiscountForNonCustomerSales={20}, CanDispatchZeroStockItemsNonSales={21}, CanModifyCustomerDiscounts={22}, CanModifyDeliveryCharges={23}, CanAcceptSalesReturnsOlderThanAcceptedRange={24}, CanAcceptSalesReturnsForNonReturnables={25}, CanExchange={26} WHERE ID={27}", safeLogin, "", IsAdminCheckbox.IsChecked == true ? 1 : 0, hashedPassword, CanEditProducts.IsChecked == true ? 1 : 0, CanSellCash.IsChecked == true ? 1 : 0, CanSellCredit.IsChecked == true ? 1 : 0, CanSellHD.IsChecked == true ? 1 : 0, CanEditPurchases.IsChecked == true ? 1 : 0, CanSaveSales.IsChecked == true ? 1 : 0, CanCancelSales.IsChecked == true ? 1 : 0, CanEditWholeSales.IsChecked == true ? 1 : 0, CanShowItemsCost.IsChecked == true ? 1 : 0, CanShowMoneyMoves.IsChecked == true ? 1 : 0, CanShowAccountsMoves.IsChecked == true ? 1 : 0, CanSellZeroStockItems.IsChecked == true ? 1 : 0, CanSellMultipleExpiries.IsChecked == true ? 1 : 0, CanModifyStockCountTotal.IsChecked == true ? 1 : 0, SalesMonitorTotalsAreVisible.IsChecked == true ? 1 : 0, CanPrintSalesReceiptAfter24Hours.IsChecked == true ? 1 : 0, CanGiveDiscountForNonCustomerSales.IsChecked == true ? 1 : 0, CanDispatchZeroStockItemsNonSales.IsChecked == true ? 1 : 0, CanModifyCustomerDiscounts.IsChecked == true ? 1 : 0, CanModifyDeliveryCharges.IsChecked == true ? 1 : 0, CanAcceptSalesReturnsOlderThanAcceptedRange.IsChecked == true ? 1 : 0, CanAcceptSalesReturnsForNonReturnables.IsChecked == true ? 1 : 0, CanExchange.IsChecked == true ? 1 : 0, _Id));
                }

                string lastErrorMessage = "";
                msg.PleasewaitShow((PleaseWaitWindow q) =>
                {
                    bulk.Results += delegate (object s1, ResultsEventArgs e1) {
                        //executed bulk statements
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }

                        //Merge
                        Users.UserClass user = new Users.UserClass();
                        // For an existing user the cached object is updated in place. If it is not
                        // in the cache, the handler stops: the SQL has already run, but no merge
                        // or announcement follows.
                        if (_Id > 0 && !Users.TryGetUser(_Id, out user))
                        {
                            //couldn't get user
                            return;
                        }

                        //if last inserted id then set
                        if(user.Id == 0)
                        {
                            // Execs[0] is the single insert or update queued above. For a new user
                            // its generated key becomes the cached user's Id.
                            user.Id = e1.Result.Execs[0].LastInsertedID.ToInt();
                        }

                        // Checkbox values are read on the dispatcher. Cash, credit, HD selling,
                        // money-move and account-move flags are written only by the SQL above and
                        // are not copied into this object.
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            user.Name = LoginTextbox.Text;
                            user.IsAdmin = IsAdminCheckbox.IsChecked == true;
                            user.HashedPassword = hashedPassword;
                            user.CanChangeItem = CanEditProducts.IsChecked == true;

                            user.CanEditPurchases = CanEditPurchases.IsChecked == true;
                            user.CanSaveSales = CanSaveSales.IsChecked == true;
                            user.CanCancelSales = CanCancelSales.IsChecked == true;
                            user.CanEditWholeSales = CanEditWholeSales.IsChecked == true;
                            user.CanShowItemsCost = CanShowItemsCost.IsChecked == true;
                            user.CanSellZeroStockItems = CanSellZeroStockItems.IsChecked == true;
                            user.CanSellMultipleExpiries = CanSellMultipleExpiries.IsChecked == true;
                            user.CanModifyStockCountTotal = CanModifyStockCountTotal.IsChecked == true;
                            user.SalesMonitorTotalsAreVisible = SalesMonitorTotalsAreVisible.IsChecked == true;
                            user.CanPrintSalesReceiptAfter24Hours = CanPrintSalesReceiptAfter24Hours.IsChecked == true;
                            user.CanGiveDiscountForNonCustomerSales = CanGiveDiscountForNonCustomerSales.IsChecked == true;

                            user.CanDispatchZeroStockItemsNonSales = CanDispatchZeroStockItemsNonSales.IsChecked == true;
                            user.CanModifyCustomerDiscounts = CanModifyCustomerDiscounts.IsChecked == true;
                            user.CanModifyDeliveryCharges = CanModifyDeliveryCharges.IsChecked == true;
                            user.CanAcceptSalesReturnsOlderThanAcceptedRange = CanAcceptSalesReturnsOlderThanAcceptedRange.IsChecked == true;
                            user.CanAcceptSalesReturnsForNonReturnables = CanAcceptSalesReturnsForNonReturnables.IsChecked == true;
                            user.CanExchange = CanExchange.IsChecked == true;
                        }, DispatcherPriority.Normal);

                        //update permissions
                        user.IsActive = _Id == 0 || user.IsActive;
                        // Gives a user without a menu list an empty one before it enters the
                        // cache.
                        user.Menus ??= new List<UserMenuPermission>();
                        // Exists decides between replacing a cached entry and adding the newly
                        // inserted user.
                        if (Users.Exists(user.Id))
                        {
                            Users.Update(user);
                        }
                        else
                        {
                            Users.Add(user);
                        }

                        //send signal to change/update user
                        string serializedUser = JsonConvert.SerializeObject(user);
                        // The payload is the literal prefix "users" followed by the serialized
                        // user, sent as an Insert announcement under the cloud user's login.
                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, $"users{serializedUser}", IdeaSettings.CloudUser.Login);

                    };
                    // As in _Load, Results is attached before Execute.
                    bulk.Execute();
                }, q =>
                {
                    // Only the SQL failure path sets this; a cache-miss return is silent.
                    if(lastErrorMessage.Length > 0)
                    {
                        System.Windows.MessageBox.Show(lastErrorMessage);
                    }
                });
            }

            //close
            this.Close();
        }

        /// <summary>
        /// Closes without saving; nothing read by _Load is written back.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
