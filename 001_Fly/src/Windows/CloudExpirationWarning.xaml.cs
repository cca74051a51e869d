/*
 * Shows the cloud account's expiry date and the days left, counted from the server time the caller
 * puts in _serverTime before the window loads, and closes on OK.
 */
using Privemex.Framework;
using System;
using System.Windows;

namespace Fly
{
    /// <summary>Warns, at sign-in, that the cloud subscription ends within days, counted from the server's time.</summary>
    public partial class CloudExpirationWarning : IdeaWindow
    {
        public DateTime _serverTime { get; set; }

        public CloudExpirationWarning()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // TimeSpan.Days drops any part day: expiry 10 March 18:00 less server time 7 March
            // 20:00 is 2 days 22 hours, shown as 2; an expiry already past shows 0.
            int days = Math.Max(0, IdeaSettings.CloudUser.AccountExpiryDate.Subtract(_serverTime).Days);
            WarningText.Text = "cloudAccountExpiresSoon".Translate() + " " + days + " " + "days".Translate();
            ExpiryText.Text = "accountExpiryDate".Translate() + ": " + IdeaSettings.CloudUser.AccountExpiryDate.ToString("dd/MM/yyyy");
            OkButton.Content = "ok".Translate();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
