/*
 * Totals a cash count by multiplying ten quantity boxes by fixed denominations and writes the sum,
 * with two decimals, into a text box the caller supplies through _TotalTextbox. Every keystroke in
 * a quantity box recomputes the whole sum. The clear button or a '*' key empties all boxes.
 */
using Fly;
using Privemex.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CashCount.xaml
    /// </summary>
    public partial class CashCount : IdeaWindow
    {
        /// <summary>
        /// Must be set by the opener before any quantity box changes, because both the TextChanged
        /// handler and the confirm button use it.
        /// </summary>
        public IdeaTextBoxControl _TotalTextbox { get; set; }

        public CashCount()
        {
            InitializeComponent();
        }

        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IdeaTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The weights for s1 to s10 are 0.25, 0.5, 1, 5, 10, 20, 50, 100, 200 and 500. For
            // example, s1=4, s3=2 and s8=1 give 4*0.25+2+100 = 103.00.
            double total = (s1.Text.ToInt() * 0.25) + (s2.Text.ToInt() * 0.5) + s3.Text.ToInt() + (s4.Text.ToInt() * 5) + (s5.Text.ToInt() * 10) + (s6.Text.ToInt() * 20) + (s7.Text.ToInt() * 50) + (s8.Text.ToInt() * 100) + (s9.Text.ToInt() * 200) + (s10.Text.ToInt() * 500);

            _TotalTextbox._Text = total.ToString("0.00");
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the caller's total selected when this window closes.
            _TotalTextbox.SelectAll();
            Close();
        }

        private void clearAll()
        {
            s1.Text = "";
            s2.Text = "";
            s3.Text = "";
            s4.Text = "";
            s5.Text = "";
            s6.Text = "";
            s7.Text = "";
            s8.Text = "";
            s9.Text = "";
            s10.Text = "";

            s1.Focus();
        }

        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            clearAll();
        }

        private void S_KeyDown(object sender, KeyEventArgs e)
        {
            // Either the keypad multiply key or Shift+8 on the main row clears all boxes and
            // refocuses s1.
            if (e.Key == Key.Multiply || (e.Key == Key.D8 && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))))
            {
                clearAll();
            }
        }
    }
}
