/*
 * Shows a login dialog for the active users. Up and Down step through the user names, and Return
 * or the login button checks the typed password against that user's stored hash. A successful
 * check sets Users.CurrentUser and closes the window, while a failed one shakes it. A one-second
 * timer keeps pulling the window to the front until login succeeds or the change-password dialog
 * has been opened. Once the native handle exists, the system menu is stripped from the window
 * style.
 */
using Privemex.Framework;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using static Privemex.Framework.Extensions;

namespace Fly
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// The GWL_STYLE index and the WS_SYSMENU bit are used together in
        /// LoginWindow_SourceInitialized to clear the system menu from the window style.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        IdeaMessage msg = new IdeaMessage();

        ChangePassword changeP;

        /// <summary>
        /// The timer ticks once a second and reactivates the window. It is stopped only after a
        /// successful CheckUser.
        /// </summary>
        System.Windows.Threading.DispatcherTimer bringToFrontTimer = new System.Windows.Threading.DispatcherTimer();
        internal System.Collections.Generic.List<Users.UserClass> _activeUsers = new System.Collections.Generic.List<Users.UserClass>();

        public LoginWindow()
        {
            {
                InitializeComponent();
                SourceInitialized += LoginWindow_SourceInitialized;
                bringToFrontTimer.Interval = TimeSpan.FromSeconds(1);
                bringToFrontTimer.Tick += (s1, e1) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        // changeP is assigned when the change-password dialog opens and is never
                        // cleared here, so after the first opening the timer no longer activates
                        // this window.
                        if (changeP == null)
                        {
                            this.Activate();
                        }

                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                };
                bringToFrontTimer.Start();

                // This is a snapshot of the active users taken once at construction, in the order
                // of AllUsers.Values. The index used by the key handler points into this list.
                _activeUsers = Users.AllUsers.Values.Where(u => u.IsActive).ToList();
                this.Loaded += (s2, e2) => { this.Activate(); };

                // With no active users the window closes at once. The return also skips wiring the
                // key handler, which would otherwise index into an empty list.
                if (_activeUsers.Count == 0)
                {
                    Close();
                    return;
                }
                // userIndex is captured by the key handler, so it keeps its value between key
                // presses. With 3 users, Down moves it 0→1→2 and stops at 2; Up stops at 0.
                int userIndex = 0;
                LoginTextbox.Text = _activeUsers[userIndex].Name;
                this.PreviewKeyDown += (s1, e1) =>
                {
                    if (e1.Key == Key.Escape)
                    {
                        Close();
                    }
                    if (e1.Key == Key.Return)
                    {
                        if (CheckUser())
                            Close();
                        else
                            _ShakeWindow(this);
                    }

                    if (e1.Key == Key.Up && userIndex > 0)
                    {
                        userIndex--;
                        LoginTextbox.Text = _activeUsers[userIndex].Name;
                    }
                    if (e1.Key == Key.Down && _activeUsers.Count > (userIndex + 1))
                    {
                        userIndex++;
                        LoginTextbox.Text = _activeUsers[userIndex].Name;
                    }

                };

                // Every activation, including those triggered by the timer, puts focus in the
                // password box.
                this.Activated += (s3, e3) =>
                {
                    PasswordTextbox.Focus();
                };
            }
        }

        private void LoginWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The window handle only exists once SourceInitialized has fired. The code reads the
            // current style, clears the WS_SYSMENU bit and writes the style back.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
        private Boolean CheckUser()
        {
            // The user is matched by exact name against the login text; a name that matches nobody
            // yields null. The null-conditional operator then makes the check fail instead of
            // throwing.
            Users.UserClass us = _activeUsers.Find(x => x.Name == LoginTextbox.Text);
            if (String.IsNullOrEmpty(us?.Name))
            {
                return false;
            }

            if (!Engines.HashVerify(PasswordTextbox.Password, us.HashedPassword))
            {
                return false;
            }
            else
            {
                // On success the user becomes the application-wide current user, and the timer is
                // stopped so it no longer reactivates the window.
                Users.CurrentUser = us;
                bringToFrontTimer.Stop();
                return true;
            }
        }
        private void ExitButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void LoginButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckUser())
            Close();
            else
                _ShakeWindow(this);
        }
        private void ChangePassword_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Assigning changeP also stops the timer's reactivation. ShowDialog blocks until the
            // dialog closes, and the dialog receives the typed login name and a reference back to
            // this window.
            changeP = new ChangePassword();
            changeP.Login = LoginTextbox.Text;
            changeP.Owner = this;
            changeP.loginWindowRef = this;
            changeP.ShowDialog();
        }
    }
}
