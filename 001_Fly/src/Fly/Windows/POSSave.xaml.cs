/*
 * Collects the amount the customer paid and a name for the sale, checks both, then hands them to
 * the Pos object in posRef and asks it to save the ticket; posRef has to be set by the caller
 * before the save button is used.
 */
using Privemex.Framework;
using System;
using System.Windows;

namespace Fly
{
    public partial class POSSave
    {
        public Pos posRef { private get; set; }

        public POSSave()
        {
            InitializeComponent();
            // Focus is queued on the dispatcher so it runs after construction instead of during
            // it.
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                SaleName.Focus();
            }));
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            double PaidByCustomer;
            if (!double.TryParse(TenderedTextbox.Text, out PaidByCustomer))
            {
                new IdeaMessage().MessageBox("يرجي ادخال المبلغ المدفوع ", 10);
                return;
            }

            // A payment above the total shows a warning and closes the window without saving
            // anything.
            if (PaidByCustomer > double.Parse(TotalTextbox.Text))
            {
                new IdeaMessage().MessageBox("المبلغ المدفوع اكبر من القيمه ", 10);
                Close();
                return;
            }
            if (SaleName._Text.Length == 0)
            {
                new IdeaMessage().MessageBox("يرجي ادخال اسم العمليه  ", 10);
                SaleName.Textbox.Focus();
                return;
            }
            posRef._PaidByCustomer = PaidByCustomer;
            posRef._SaleName = SaleName._Text;
            // The window stays open when SaveTicket returns false, so the user can try again.
            if (posRef.SaveTicket())
            {
                Close();
            }
        }

        private void ExitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
