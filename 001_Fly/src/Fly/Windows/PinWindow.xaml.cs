/*
 * Asks for an employee PIN; when it matches a row in ItemsLoader.EmpData, it stores that
 * employee's ID in pinNumber and closes, while an empty or unmatched PIN clears the box, shakes
 * the window and leaves pinNumber at -1.
 */
using Privemex.Framework;
using System.Data;
using System.Linq;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PinWindow.xaml
    /// </summary>
    public partial class PinWindow : IdeaWindow
    {
        /// <summary>
        /// -1 means no employee was matched, which is also the value left when the window is closed
        /// with the other button.
        /// </summary>
        public int pinNumber = -1;
        public PinWindow()
        {
            InitializeComponent();
            Pin.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Pin.Password.Length > 0)
            {
                DataRow[] matches = ItemsLoader.EmpData.Select(string.Format("PinNumber={0}", Pin.Password.ToInt()));
                if (matches.Length > 0)
                {
                    pinNumber = matches.First()["ID"].ToInt();
                    Close();
                    return;
                }
            }
            Pin.Password = "";
            this._ShakeWindow();
            pinNumber = -1;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Pin_PasswordChanged(object sender, RoutedEventArgs e)
        {
            int temppin;
            if (!int.TryParse(Pin.Password, out temppin))
            {
                // A non-numeric entry is selected so the next keystroke replaces it.
                Pin.SelectAll();
            }
        }
    }
}
