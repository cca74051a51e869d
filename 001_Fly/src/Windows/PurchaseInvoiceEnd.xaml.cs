/*
 * Dialog ending a purchase invoice, whose outcome the caller reads from two public flags after it
 * closes. One handler sets Save, another sets DontSave only after a confirmation, and a third
 * closes with both false.
 */
using Privemex.Framework;
using System.Windows;
using System.Windows.Controls;

namespace Fly.windows
{
    /// <summary>
    /// Interaction logic for PurchaseInvoiceEnd.xaml
    /// </summary>
    public partial class EndPurchaseWindow : IdeaWindow
    {
        public bool Save = false;
        /// <summary>
        /// Both flags staying false means the window closed without a choice.
        /// </summary>
        public bool DontSave = false;
        public EndPurchaseWindow()
        {
            InitializeComponent();
            this.Loaded += EndPurchaseWindow_Loaded;
        }

        private void EndPurchaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing after load lets typing go straight into AmmountText.
            AmmountText.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Save = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IdeaMessage message = new IdeaMessage();
            // Declining leaves the window open and the flags unchanged.
            if (message.Confirm("هل انت متاكد من عدم حفظ فاتوره المشتريات"))
            {
                DontSave = true;
                this.Close();
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
