/*
 * Shows a list of currencies from ItemsLoader.Currencies, with a 200-wide name column and width-0
 * rate and ID columns. Both buttons close the window. Button_Click first resets Amounttxt to
 * "0.00".
 */
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for SelectCurrency.xaml
    /// </summary>
    public partial class SelectCurrency : IdeaWindow
    {
        public SelectCurrency()
        {
            InitializeComponent();

            CurrList._AddColumn("Name", "CurrencyName", 200, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left, true, false);
            CurrList._AddColumn("rate", "CurrentRate", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left, false, false);
            CurrList._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left, false, false);
            // The grid's rows come from the shared ItemsLoader.Currencies collection, so any
            // loading of currencies has to happen before this window is built.
            CurrList._DataSource = ItemsLoader.Currencies;
        }


        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The amount is set back to "0.00" before closing, so a caller reading Amounttxt after
            // this button gets zero.
            Amounttxt.Text = "0.00";

            Close();

        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

       
    }
}
