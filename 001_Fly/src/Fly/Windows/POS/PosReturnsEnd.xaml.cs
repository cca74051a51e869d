using Privemex.Framework;
using System.Linq;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// The end of a sales return (PosReturns): shows the amount to pay back, takes the reasons of the return
    /// (and who returned the goods when the sale had no customer), and hands them to the return's memo.
    /// </summary>
    public partial class PosReturnsEnd : IdeaWindow
    {
        public PosReturnsEnd()
        {
            InitializeComponent();
        }

        internal PosReturns _ParentRef { get; set; }

        /// <summary>The returned sale has no customer: ask for the name and telephone of whoever brings the goods back.</summary>
        internal bool _CollectCustomerInfo { get; set; }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_CollectCustomerInfo)
                CustomerInfo.Visibility = Visibility.Visible;
            ReasonsList.Focus();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            string memo = string.Join(", ", ReasonsList._GetCheckedItems.Select(x => x.Content));
            if (_CollectCustomerInfo && CustomerInfo._Text.Length > 0)
                memo += (memo.Length > 0 ? " - " : "") + CustomerInfo._Text;

            _ParentRef._ReturnReasons = memo;
            _ParentRef._ReturnDeliveryCharge = DeliveryCharge.Visibility == Visibility.Visible ? DeliveryCharge._Text.ToDouble() : 0;
            DialogResult = true;
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
