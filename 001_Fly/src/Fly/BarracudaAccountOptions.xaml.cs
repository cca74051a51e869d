using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for BarracudaAccountOptions.xaml: shows the cloud account as its token has it and sends
    /// changes of the account's contact details (those BarracudaRegister collects) to the Barracuda server.
    /// Opened from BarracudaAccountSettings.
    /// </summary>
    public partial class BarracudaAccountOptions : IdeaWindow
    {
        IdeaMessage msg = new IdeaMessage();

        public BarracudaAccountOptions()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            CloudUserStruct user = IdeaSettings.CloudUser;
            LoginTB.Text = "Login".Translate() + ": " + user.Login;
            MasterLoginTB.Text = "masterLogin".Translate() + ": " + user.MasterLogin;
            ChainMasterTB.Text = "chainMaster".Translate() + ": " + (user.IsChainMaster ? "yes" : "no").Translate();
            AccountEndTB.Text = "accountExpiryDate".Translate() + ": " + user.AccountExpiryDate.ToString("dd/MM/yyyy");
            TokenEndTB.Text = "tokenExpiryDate".Translate() + ": " + user.TokenExpiryDate.ToString("dd/MM/yyyy");
            ClaimsTB.Text = "claims".Translate() + ": " + (user.CustomClaims ?? "").Replace("|", "  ");
            BusinessName.Focus();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (BusinessName._Text.Length == 0 && ResponsiblePerson._Text.Length == 0 && Email._Text.Length == 0 && Telephone._Text.Length == 0)
            {
                Close();
                return;
            }
            if (Email._Text.Length > 0 && !Engines.IsVaildated(Email, controlsValidationEnum.sEmail, Email))
                return;

            string error;
            if (CloudAccount.Modify(CloudAccount.ModifyArguments("", BusinessName._Text, ResponsiblePerson._Text, Email._Text, Telephone._Text, ""), out error))
            {
                msg.MessageBox("doneSuccessfully".Translate(), 10);
                Close();
            }
            else if (error.Length > 0)
            {
                MessageBox.Show(error);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// Changes to the cloud (Barracuda) account through the server function modifyCloudUser, as BarracudaAccountSettings calls it.
    /// </summary>
    internal static class CloudAccount
    {
        /// <summary>
        /// The seven arguments of modifyCloudUser, in the places BarracudaAccountSettings uses: 0 new password,
        /// 1 business name, 2 responsible person, 3 email, 4 telephone ("" keeps a value as it is), 5 "123" as every
        /// caller sends it, 6 the database reset ("resetWorkOnly|machine|user|-1|branch", "" for none).
        /// </summary>
        internal static List<string> ModifyArguments(string password, string businessName, string responsiblePerson, string email, string telephone, string databaseReset)
        {
            return new List<string> { password ?? "", businessName ?? "", responsiblePerson ?? "", email ?? "", telephone ?? "", "123", databaseReset ?? "" };
        }

        /// <summary>Runs modifyCloudUser; false with the server's message in error when it refuses.</summary>
        internal static bool Modify(List<string> arguments, out string error)
        {
            error = "";
            IdeaBulkSql b = new IdeaBulkSql();
            if (b.OpenConnection() == false) return false;
            return IsDone(b.ExecuteServerFunction("modifyCloudUser", true, arguments), out error);
        }

        /// <summary>
        /// Reads modifyCloudUser's answer: fields separated by "\u0001|", the third "1" when done, else the fourth is the message.
        /// An empty answer (no server, time-out) is not done and has no message: ExecuteServerFunction has shown the error.
        /// </summary>
        internal static bool IsDone(string answer, out string error)
        {
            error = "";
            if (string.IsNullOrEmpty(answer)) return false;
            string[] val = answer.Split(new string[] { "\u0001|" }, StringSplitOptions.None);
            if (val.Length > 2 && val[2] == "1") return true;
            error = val.Length > 3 ? val[3] : answer;
            return false;
        }
    }
}
