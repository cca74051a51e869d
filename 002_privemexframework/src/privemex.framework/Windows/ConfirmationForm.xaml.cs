using System.Windows;

namespace Privemex.Framework
{
    /// <summary>IdeaMessage.Confirm's window: Yes or No goes to IdeaMessage.confirmationReturn; closing without an answer is No.</summary>
    public partial class ConfirmationForm : IdeaWindow
    {
        public ConfirmationForm()
        {
            InitializeComponent();
            IdeaMessage.confirmationReturn = false;
            YesButton.Content = "yes".Translate();
            NoButton.Content = "no".Translate();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage.confirmationReturn = true;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage.confirmationReturn = false;
            Close();
        }
    }
}
