/*
 * An MDI child window whose only code-behind behaviour is closing itself from its Exit button.
 */
using System.Windows;
namespace Fly
{
    public partial class CallLogger : Privemex.Framework.IdeaMdiChild
    {

        public CallLogger()
        {
            InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
