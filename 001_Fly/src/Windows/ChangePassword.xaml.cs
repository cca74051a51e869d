/*
 * Lets a user change their password, ending with the new hash written to the Users table. The save
 * first looks up the user in Users by Login and checks the old password against the stored hash.
 * It then checks that the new and confirm boxes match and hashes the new password. The database
 * result comes back through a Results handler on the UI thread. Only on success does the window
 * update the cached user, announce the change as JSON, rebuild the login window's active-user list
 * and close.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ChangePassword.xaml
    /// </summary>
    public partial class ChangePassword : IdeaWindow
    {
        #region Constructor

        public ChangePassword()
        {
            InitializeComponent();

            // Focus is queued at Loaded priority through the dispatcher so it runs after the
            // window has loaded, when the PasswordBox can take keyboard focus.
            this.Loaded += (s, e) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OldPassword.Focus();
                    }), DispatcherPriority.Loaded);
                };
        }
        #endregion

        #region Fields

        /// <summary>
        /// The caller sets this before Save is clicked; it is the key used to find the user in
        /// Users.
        /// </summary>
        internal string Login { get; set; }
     
        private IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Optional; when set, its active-user list is rebuilt after a successful save.
        /// </summary>
        internal LoginWindow loginWindowRef { get; set; }
        #endregion

        #region Methods

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Users.UserClass user;
            // If the user is not found, the save stops before any password check or database call.
            if (Users.TryGetUser(this.Login, out user) == false)
            {
                msg.MessageBox(TranslateExtension.Translate("userNotFound"), 10);
                return;
            }
            else
            {
                // On a mismatch the old password's text is selected, so the next keystrokes
                // replace it.
                if (!Engines.HashVerify(OldPassword.Password, user.HashedPassword))
                {
                    OldPassword.SelectAll();
                    OldPassword.Focus();
                    msg.MessageBox(TranslateExtension.Translate("wrongPassword"), 10);
                    return;
                }
            }

            // Only equality is checked here; two empty boxes match, and the empty string is
            // hashed.
            if (NewPassword.Password != ConfirmPassword.Password)
            {
                msg.MessageBox(TranslateExtension.Translate("PasswordConfirmNotMatch"), 10);
                return;
            }

            string newPasswordHash = Engines.HashString(NewPassword.Password);

            IdeaBulkSql sql = new IdeaBulkSql(false, false);
            // If the connection does not open, nothing is written and the cached user keeps its
            // old hash.
            if (sql.OpenConnection())
            {
                // The handler is subscribed before Execute runs, and BeginInvoke runs its work on
                // the window's UI thread.
                sql.Results += (s, e1) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (e1.Result.IsSuccessful)
                            {
                                // The cached user takes the new hash only after the database
                                // reports success, so a failed write leaves memory matching the
                                // stored row.
                                user.HashedPassword = newPasswordHash;
                                Users.Update(user);

                                var userJson = JsonConvert.SerializeObject(user);
                                // The payload is "users" followed by the user's JSON, and a null
                                // cloud login is sent as an empty string.
                                IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "users" + userJson, IdeaSettings.CloudUser.Login ?? "");
                                if (loginWindowRef != null)
                                    loginWindowRef._activeUsers = Users.AllUsers.Values.Where(u => u.IsActive).ToList();
                                Close();
                            }
                            else
                            {
                                msg.MessageBox(TranslateExtension.Translate("SavingFailed"), 10);
                            }
                        }));
                    };

                // The Passwd column is written empty while HashedPassword receives the new hash.
                sql.Exec(string.Format(@"Update Users Set Passwd='{0}', HashedPassword='{1}' Where ID={2}", "", newPasswordHash, user.Id));
                sql.Execute();
            }
            else
            {
                msg.MessageBox(TranslateExtension.Translate("ConnectionFailed"), 10);
            }
        }

      
        #endregion
    }
}
