/*
 * Dialog for collecting payment on a sale. Each edit of the tendered amount recomputes the
 * remaining amount as tendered minus total, and callers read Cancel after closing to learn whether
 * Save was pressed.
 */
using Privemex.Framework;
using System.Windows;


namespace Fly
{
    public partial class CollectSale : IdeaWindow
    {

        public bool Cancel = true; // false only once Save has run: closing with the window's X is a cancel

        public CollectSale()
        {
            InitializeComponent();

            TenderedTextbox.TextChanged += (s3, e3) =>
            {

                // For example, a total of 80 and 100 tendered shows 20, while 60 tendered shows
                // -20.
                RemainsTextbox.Text = (TenderedTextbox.Text.ToDouble() - TotalTextbox.Text.ToDouble()).ToString(IdeaSettings.NumberFormat);


            };
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel = true;
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel = false;
            Close();
        }

    }
}
