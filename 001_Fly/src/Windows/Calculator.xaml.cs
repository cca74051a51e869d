/*
 * A calculator window that builds the running expression in Explain and shows the current operand
 * or result in Total. Key presses are turned into Click events on the on-screen buttons, so
 * keyboard and mouse input go through the same handlers. Three flags coordinate the handlers:
 * calculateClicked marks that an operator was just pressed, equalClicked marks a finished result,
 * and digitClicked records whether an operand was entered since the last operator. Each operator
 * press evaluates the expression so far with the MathParser to show a running total, and equals
 * evaluates the whole expression.
 */
using Privemex.Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Calculator.xaml
    /// </summary>
    public partial class Calculator : IdeaMdiChild
    {
        /// <summary>
        /// Evaluates the expression text built in Explain; any parse error comes back through its
        /// out parameter.
        /// </summary>
        private MathParser math = new MathParser();
        /// <summary>
        /// Set by an operator press so that the next digit replaces the running total instead of
        /// appending to it.
        /// </summary>
        private bool calculateClicked = false;
        /// <summary>
        /// True once a result is shown; digits are ignored until an operator, Back or Clear resets
        /// it.
        /// </summary>
        private bool equalClicked = false;
        /// <summary>
        /// False right after an operator, meaning no new operand has been typed yet; Equal and
        /// operator presses check it before appending Total.
        /// </summary>
        private bool digitClicked = true;

        public Calculator()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("calculator"); // MainWindow opens the calculator once, finding it by this title
        }

        /// <summary>
        /// Maps keys to button clicks so each key follows exactly the same logic as the matching
        /// button.
        /// </summary>
        private void IdeaMdiChild_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    B0.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D1:
                case Key.NumPad1:
                    B1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D2:
                case Key.NumPad2:
                    B2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D3:
                case Key.NumPad3:
                    B3.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D4:
                case Key.NumPad4:
                    B4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D5:
                case Key.NumPad5:
                    B5.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D6:
                case Key.NumPad6:
                    B6.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D7:
                case Key.NumPad7:
                    B7.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.D8:
                case Key.NumPad8:
                    // Shift+8 is read as multiplication (the asterisk on a US layout), whether
                    // from the main row or the keypad.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        Multiply.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else
                    {
                        B8.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    break;
                case Key.D9:
                case Key.NumPad9:
                    B9.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Decimal:
                case Key.OemPeriod:
                    Dot.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Add:
                    Plus.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                // The unshifted plus/equals key acts as equals and the shifted one as plus.
                case Key.OemPlus:
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        Plus.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else
                    {
                        Equal.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    Minus.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Multiply:
                    Multiply.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Divide:
                    Divide.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                // Oem2 is the slash key on a US layout.
                case Key.Oem2:
                    Divide.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.Back:
                    Back.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                // Escape goes through Clear, so pressing it on a display of "0" closes the window.
                case Key.Escape:
                    Clear.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
            }
        }

        /// <summary>
        /// Button Content is the character appended to Total.
        /// </summary>
        private void Digits_Click(object sender, RoutedEventArgs e)
        {
            // Blocks a second decimal point in the operand being typed; straight after an operator
            // the dot is allowed because it starts a fresh "0.".
            if (!calculateClicked && Total.Text.Contains(".") && ((Button)sender).Content.ToString().CompareTo(".") == 0)
                return;

            if (equalClicked) return;

            // A lone zero is replaced by the first digit ("0" then "5" gives "5"), but kept when a
            // dot follows ("0" then "." gives "0.").
            if (Total.Text.ToDouble() == 0 && !Total.Text.Contains(".") && ((Button)sender).Content.ToString().CompareTo(".") != 0)
            {
                Total.Text = "";
            }
            digitClicked = true;

            // The first digit after an operator replaces the running total shown from the previous
            // evaluation.
            if (calculateClicked)
            {
                calculateClicked = false;
                if (((Button)sender).Content.ToString().CompareTo(".") == 0)
                {
                    Total.Text = "0.";
                }
                else
                {
                    Total.Text = ((Button)sender).Content.ToString();
                }
                return;
            }
            else Total.Text += ((Button)sender).Content.ToString();
            // Keeps focus on Equal so that Enter, which the key handler does not map, triggers the
            // equals button.
            Equal.Focus();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Equal.Focus();
            // After a result, Back clears both the expression and the total rather than deleting
            // one character.
            if (equalClicked)
            {

                equalClicked = false;
                Explain.Text = "";
                Total.Text = "";
            }
            // Never leaves Total empty: "7" becomes "0", "12" becomes "1".
            if (Total.Text.Length <= 1)
            {
                Total.Text = "0";
                return;
            }
            Total.Text = Total.Text.Substring(0, Total.Text.Length - 1);
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            equalClicked = false;
            calculateClicked = false;
            digitClicked = true;

            // A second Clear on an already cleared display closes the window.
            if (Total.Text == "0")
            {
                Close();
            }
            else
            {

                Total.Text = "0";
                Explain.Text = "";
                Equal.Focus();

            }
        }

        private void Equal_Click(object sender, RoutedEventArgs e)
        {

            // An operator was pressed last, so Explain ends in a space and that operator; both are
            // cut off and the running total is used as the result, e.g. "3 + 4 *" with Total 7
            // becomes "3 + 4 = 7".
            if (!digitClicked)
            {

                Explain.Text = Explain.Text.Substring(0, Explain.Text.Length - 2) + " = " + Total.Text;
                equalClicked = true;
                digitClicked = true;
                return;
            }
            // Repeated equals presses do nothing once a result is shown.
            if (equalClicked) return;
            Explain.Text += " " + Total.Text;
            String error = "";
            // Even when an error is reported, Total still receives the value the parser returned.
            Total.Text = math.Calculate(Explain.Text ?? "", out error, true).ToString();
            if (error.Length > 0)
            {
                MessageBox.Show(error);
            }
            Explain.Text += " = " + Total.Text;
            equalClicked = true;
            digitClicked = true;
        }

        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            // Two operators in a row: the previous operator is swapped for the new one, e.g. "3 +"
            // becomes "3 *".
            if (!digitClicked)
            {

                Explain.Text = string.Format("{0} {1}",
                    Explain.Text.Substring(0, Explain.Text.Length - 2),
                    ((Button)sender).Tag);
                return;
            }

            if (equalClicked) // restart after equal is equaled
            {
                equalClicked = false;
                // Continues from the result: Explain becomes the result plus the operator and
                // Total resets to "0", which the next digit then replaces.
                Explain.Text = string.Format("{0} {1}", Total.Text, ((Button)sender).Tag);
                Total.Text = "0";
                Equal.Focus();
                return;
            }
            calculateClicked = true;
            // Example: Explain "3 +", Total "4", pressing "*" gives "3 + 4 *", and the expression
            // minus the trailing " *" is evaluated to give the running total 7.
            Explain.Text += string.Format(" {0} {1}", Total.Text, ((Button)sender).Tag);
            String error = "";
            Total.Text = math.Calculate(Explain.Text.Substring(0, Explain.Text.Length - 2) ?? "", out error, true).ToString();
            if (error.Length > 0)
            {
                MessageBox.Show(error);
            }
            digitClicked = false;
            Equal.Focus();
        }
    }
}
