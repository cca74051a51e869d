/*
 * Dialog window with an amount box and a credit type selection; one button resets the amount to
 * 0.00 and closes, the other closes only after a credit type with a positive ID is chosen.
 */
using Privemex.Framework;
using System;

namespace Fly
{
    /// <summary>
    /// Interaction logic for SelectCreditCard.xaml
    /// </summary>
    public partial class SelectCreditCard : IdeaWindow
    {
        public SelectCreditCard()
        {
            InitializeComponent();
        }


        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The amount is reset before closing, so the box reads 0.00 once this button closes
            // the window.
            this.Amounttxt.Text = "0.00";

            Close();

        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // An ID of zero or below counts as no selection, so an error shows and the window
            // stays open.
            if (Credit._ID <= 0)
            {
                new IdeaMessage().MessageBox("Please Select a Credit Type", IdeaMessage.DialogIcons.error);
                return;
            }
           
            this.Close();
        }
    }
}
