/*
 * A login prompt that confirms an active user's password. The name box starts on the first active
 * user, and Up/Down move through the active users. Enter or OK runs CheckUser: a match stores the
 * user in _User and closes the window, and a failure shakes the window. Escape or Cancel closes
 * without a match. With no active users the window closes while it is still being constructed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Net.Mail;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for UserPermissionRequired.xaml
    /// </summary>
    public partial class UserPermissionRequired : Privemex.Framework.IdeaWindow
    {
        /// <summary>
        /// Stays null until CheckUser matches a password, and Cancel resets it to null, so after
        /// the window closes a caller can read who confirmed, if anyone.
        /// </summary>
        internal Users.UserClass _User { get; private set; }

        public UserPermissionRequired()
        {
            InitializeComponent();
            // Activating on Loaded raises the Activated handler below, which puts the caret in the
            // password box.
            this.Loaded += (s2, e2) =>
            {
                this.Activate();
            };

            // The active list is rebuilt from AllUsers at each use. When it is empty, the return
            // skips the [0] lookup below and the key handlers are never attached.
            if (Users.AllUsers.Values.Where(u => u.IsActive).ToList().Count == 0)
            {
                this.Close();
                return;
            }

            // The key handler closure captures userIndex, which indexes the filtered active list;
            // with three active users it stays within 0 to 2.
            int userIndex = 0;
            LoginTextbox.Text = Users.AllUsers.Values.Where(u => u.IsActive).ToList()[userIndex].Name;

            this.PreviewKeyDown += (s1, e1) =>
            {
                if (e1.Key == Key.Escape)
                {
                    this.Close();
                }
                if (e1.Key == Key.Enter)
                {
                    if (CheckUser())
                    {
                        this.Close();
                    }
                    else
                    {
                        this._ShakeWindow();
                    }
                }
                if (e1.Key == Key.Up)
                {
                    // Up stops at the first active user and does not wrap.
                    if (userIndex > 0)
                    {
                        userIndex--;
                        LoginTextbox.Text = Users.AllUsers.Values.Where(u => u.IsActive).ToList()[userIndex].Name;
                    }
                }
                if (e1.Key == Key.Down)
                {
                    // Down moves only while a next entry exists, so with three users it stops at
                    // index 2.
                    if (Users.AllUsers.Values.Where(u => u.IsActive).ToList().Count > userIndex + 1)
                    {
                        userIndex++;
                        LoginTextbox.Text = Users.AllUsers.Values.Where(u => u.IsActive).ToList()[userIndex].Name;
                    }
                }
            };

            this.Activated += (s3, e3) =>
            {
                PasswordTextbox.Focus();
            };
        }

        private bool CheckUser()
        {
            Users.UserClass user = null;
            // The lookup uses whatever name is in the textbox, so a typed name is checked the same
            // way as one chosen with the arrows.
            if (!Users.TryGetUser(LoginTextbox.Text, out user)) return false;
            if (string.IsNullOrEmpty(user.Name)) return false;

            if (!PasswordTextbox.Password.HashVerify(user.HashedPassword))
                return false;
            _User = user;

            return true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckUser())
            {
                // Selecting the rejected password lets the next keystrokes replace it.
                PasswordTextbox.SelectAll();
                _ShakeWindow();
                return;
            }


            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _User = null;
            this.Close();
        }
    }
}
