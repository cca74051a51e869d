using Privemex.Framework;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for BarracudaAccountChangePassword.xaml: changes the password of the cloud (Barracuda) account.
    /// Opened from BarracudaAccountSettings after its warning; on success this machine signs in again with the new
    /// password, so the authentication file keeps the new password and token.
    /// </summary>
    public partial class BarracudaAccountChangePassword : IdeaWindow
    {
        IdeaMessage msg = new IdeaMessage();

        public BarracudaAccountChangePassword()
        {
            InitializeComponent();
            LoginTB.Text = IdeaSettings.CloudUser.Login;
            Loaded += (s, e) =>
            {
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    NewPassword.Focus();
                }, DispatcherPriority.Loaded);
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (NewPassword.Password.Length == 0)
            {
                NewPassword.Focus();
                return;
            }
            if (NewPassword.Password != ConfirmPassword.Password)
            {
                msg.MessageBox("PasswordConfirmNotMatch".Translate(), 10);
                ConfirmPassword.Focus();
                return;
            }

            SaveButton.IsEnabled = false;
            string error;
            if (CloudAccount.Modify(CloudAccount.ModifyArguments(NewPassword.Password, "", "", "", "", ""), out error))
            {
                new IdeaAuthenticate().Login(IdeaSettings.CloudUser.Login, NewPassword.Password);
                msg.MessageBox("doneSuccessfully".Translate(), 10);
                Close();
                return;
            }
            SaveButton.IsEnabled = true;
            if (error.Length > 0)
            {
                MessageBox.Show(error);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
