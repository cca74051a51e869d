/*
 * Shows a text box whose entry is passed back through the static IdeaMessage.inputBoxReturn. The
 * constructor resets that field to "", so a window closed without OK leaves it empty.
 */
using System.Windows;

namespace Privemex.Framework
{
    /// <summary>IdeaMessage.InputBox's window: the entered text goes to IdeaMessage.inputBoxReturn, "" when cancelled.</summary>
    public partial class InputBoxForm : IdeaWindow
    {
        public InputBoxForm()
        {
            InitializeComponent();
            IdeaMessage.inputBoxReturn = "";
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InputText.Focus();
            // Selecting everything lets the first keystroke replace whatever InputText already
            // holds.
            InputText.SelectAll();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage.inputBoxReturn = InputText.Text;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage.inputBoxReturn = "";
            Close();
        }
    }
}
