/*
 * Shows a window listing the receipt send options, each keyed by an integer id. Three ids come
 * from CustomerType and two from the nested enum, so one list mixes both kinds of id. The list is
 * filled once in the constructor, and Exit closes the window.
 */
using Privemex.Framework;
using System.Windows;

namespace Fly
{
    public partial class ElectronicReceiptEGSendOptions : IdeaWindow
    {
        public ElectronicReceiptEGSendOptions()
        {
            // This must run before the items are added, because it assigns SendOptionsListbox from
            // the XAML.
            InitializeComponent();
            SendOptionsListbox._AddItem(CustomerType.Cash.ToInt(), "cashSales", 5 , false);
            SendOptionsListbox._AddItem(CustomerType.HomeDelivery.ToInt(), "deliverySales", 5, false);
            SendOptionsListbox._AddItem(CustomerType.Credit.ToInt(), "creditSales", 5, false);
            SendOptionsListbox._AddItem(IdsSettingsEnum.ReceiptPrintedSales.ToInt(), "receiptPrintedSales", 5, false);
            SendOptionsListbox._AddItem(IdsSettingsEnum.RandomSalesSatisfyPurchasePercent.ToInt(), "randomSalesSatisfyPurchasePercent", 5, false);

        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

 
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>The send options that are not a customer type; numbered above CustomerType's values, which share the list.</summary>
        enum IdsSettingsEnum { ReceiptPrintedSales = 101, RandomSalesSatisfyPurchasePercent = 102 }
    }



}
