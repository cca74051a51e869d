/*
 * Shows the signed-in cloud account's login and expiry date and offers buttons that open related
 * account windows or run a server-side reset. The register window is shown modeless; the options
 * and change-password windows are modal. Each window is owned by the main window. Both reset
 * handlers follow the same path: they check an operation password, open an IdeaBulkSql connection,
 * call the server function "modifyCloudUser" with a seven-entry list, then split the reply and
 * report success or the server's text.
 */
using Privemex.Framework;
using QRCoder;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Fly
{
    /// <summary>
    /// Interaction logic for BarracudaAccountSettings.xaml
    /// </summary>
    public partial class BarracudaAccountSettings : IdeaMdiChild
    {
        /// <summary>
        /// One dialog helper shared by every confirm, input-box and message call in this window.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public BarracudaAccountSettings()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            LoginTB.Text = IdeaSettings.CloudUser.Login;
            // The day/month/year pattern turns an expiry on the 5th of March into "05/03/" plus
            // the year.
            AccoundEndTB.Text = IdeaSettings.CloudUser.AccountExpiryDate.ToString("dd/MM/yyyy");
        }

        private void CreateAccount_Click(object sender, RoutedEventArgs e)
        {
            BarracudaRegister w = new BarracudaRegister();
            w.MasterUser = IdeaSettings.CloudUser.Login ;
            w.Owner = App.Current.MainWindow;
            // Show does not block, so this handler returns while the register window stays open.
            w.Show();
        }

        private void AccountSettings_Click(object sender, RoutedEventArgs e)
        {
            Window w = new BarracudaAccountOptions();
            w.Owner = App.Current.MainWindow;
            w.ShowDialog();
        }

        private void ChangeCloudPassword_Click(object sender, RoutedEventArgs e)
        {
            // Declining the confirmation returns before the password window is created.
            if (msg.Confirm(TranslateExtension.Translate("changeCloudPasswordWarnning")) == false) return;
            Window w = new BarracudaAccountChangePassword();
            w.Owner = App.Current.MainWindow;
            w.ShowDialog();
        }

        private void ResetDatabase_Click(object sender, RoutedEventArgs e)
        {
            string Code;
            Code = msg.InputBox(TranslateExtension.Translate("pleaseSupplyOperationPassword"));
            // An empty entry cancels with no message. Otherwise the text must equal "fly" plus the
            // lowercased login, so login "Admin" needs "flyadmin".
            if (Code.Length == 0) return;
            if (Code != "fly" + IdeaSettings.CloudUser.Login.ToLower() )
            {
                msg.MessageBox(TranslateExtension.Translate("wrongPassword"));
                return;
            }

            IdeaBulkSql b = new IdeaBulkSql();

            // A failed connection returns without any message.
            if (b.OpenConnection() == false) return;
            string CloudSettings;

            // The list's order is fixed: five empty strings, "123", then the settings string as
            // the seventh entry.
            List<string> lst = new List<string>();
            lst.Add("");
            lst.Add("");
            lst.Add("");
            lst.Add("");
            lst.Add("");
            lst.Add("123");

            // Five pipe-joined fields: "false" (ResetDBWork_Click sends "true"), machine name,
            // current user id, "-1" and current branch id.
            CloudSettings = "false" + "|" + Settings.MachineName + "|" + Users.CurrentUser.Id.ToString() + "|" + "-1" + "|" + Settings.BranchCurrent.ID;
            lst.Add(CloudSettings);
            string Result = b.ExecuteServerFunction("modifyCloudUser", true, lst);

            // An empty reply ends the handler silently.
            if (Result.Length == 0)
                return;

            string[] Splitter = { "\u0001|" };

            // Index 2 equal to "1" means success; any other value shows index 3 as raw text. Both
            // reads assume the reply has at least four parts.
            string[] val = Result.Split(Splitter, StringSplitOptions.None);
            if (val[2] == "1")
            {
                msg.MessageBox(TranslateExtension.Translate("doneSuccessfully"));
            }
            else
                MessageBox.Show(val[3]);

        }

        /// <summary>
        /// Same steps as ResetDatabase_Click; the only difference is "true" as the first settings
        /// field.
        /// </summary>
        private void ResetDBWork_Click(object sender, RoutedEventArgs e)
        {
            string Code;
            Code = msg.InputBox(TranslateExtension.Translate("pleaseSupplyOperationPassword"));
            if (Code.Length == 0) return;
            if (Code != "fly" + IdeaSettings.CloudUser.Login.ToLower() )
            {
                msg.MessageBox(TranslateExtension.Translate("wrongPassword"));
                return;
            }

            IdeaBulkSql b = new IdeaBulkSql();

            if (b.OpenConnection() == false) return;
            string CloudSettings;

            List<string> lst = new List<string>();
            lst.Add("");
            lst.Add("");
            lst.Add("");
            lst.Add("");
            lst.Add("");
            lst.Add("123");

            CloudSettings = "true" + "|" + Settings.MachineName + "|" + Users.CurrentUser.Id.ToString() + "|" + "-1" + "|" + Settings.BranchCurrent.ID;
            lst.Add(CloudSettings);
            string Result = b.ExecuteServerFunction("modifyCloudUser", true, lst);

            if (Result.Length == 0)
                return;

            string[] Splitter = { "\u0001|" };

            string[] val = Result.Split(Splitter, StringSplitOptions.None);
            if (val[2] == "1")
            {
                msg.MessageBox(TranslateExtension.Translate("doneSuccessfully"));
            }
            else
                MessageBox.Show(val[3]);
        }
    }
}
