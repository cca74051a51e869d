/*
 * A small menu dialog for picking how a sale ends. Each choice button hides the dialog, then
 * raises a synthetic KeyDown for a letter key (C, R, H, S or K) on the parent window, so the
 * parent's own keyboard handling does the work, and then closes the dialog. Exit only closes it.
 */
using Privemex.Framework;
using System.Windows;
using System.Windows.Input;

namespace Fly
{
    public partial class PosEnd : IdeaWindow
    {
        /// <summary>
        /// This must be set before any choice button is clicked; if it is null, RaiseEvent throws.
        /// </summary>
        public IdeaMdiChild _parent { private get; set; }

        public PosEnd()
        {
            InitializeComponent();
            // Gives the cash choice keyboard focus when the dialog opens.
            CashSalesButton.Focus();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CashSalesButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding first keeps the dialog off screen while the parent's key handler runs.
            this.Hide();
            // RoutedEvent must be set, or RaiseEvent rejects the args. A timestamp of 0 is
            // accepted.
            _parent.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_parent), 0, Key.C) { RoutedEvent = Keyboard.KeyDownEvent });
            this.Close();
        }

        private void CreditSalesButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            _parent.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_parent), 0, Key.R) { RoutedEvent = Keyboard.KeyDownEvent });
            this.Close();
        }

        private void DeliverySalesButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            _parent.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_parent), 0, Key.H) { RoutedEvent = Keyboard.KeyDownEvent });
            this.Close();
        }

        private void SaveSalesButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            _parent.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_parent), 0, Key.S) { RoutedEvent = Keyboard.KeyDownEvent });
            this.Close();
        }

        private void ExchangeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // K follows the same hide, raise and close order as the other choices.
            _parent.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_parent), 0, Key.K) { RoutedEvent = Keyboard.KeyDownEvent });
            this.Close();
        }
    }
}
