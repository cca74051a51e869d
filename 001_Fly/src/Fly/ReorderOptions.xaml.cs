/*
 * Edits three reorder day counts. The constructor fills the text boxes from Settings, and the
 * button converts each box with ToInt, stores the values back in Settings and writes them under
 * the "ReOrder" section of the ini file at IdeaSettings.IniPath, so they persist beyond the
 * running session.
 */
using Privemex.Framework;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ReorderOptions.xaml
    /// </summary>
    public partial class ReorderOptions : IdeaWindow
    {
        public ReorderOptions()
        {
            InitializeComponent();
            StockFactorDays.Text = Settings.mStockFactorDays.ToString();
            SalesAnalysisDays.Text = Settings.mSalesAnalysisDays.ToString();
            ShelfFactorDays.Text = Settings.mShelfFactorDays.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Settings.mStockFactorDays = StockFactorDays.Text.ToInt();
            Settings.mSalesAnalysisDays = SalesAnalysisDays.Text.ToInt();
            Settings.mShelfFactorDays = ShelfFactorDays.Text.ToInt();

            // Settings are updated before the ini write, so the running program sees the new
            // values even though the ini holds the copy that persists.
            var ini = new IdeaIni(IdeaSettings.IniPath);
            ini.WriteSetting("ReOrder", "StockFactorDays", Settings.mStockFactorDays);
            ini.WriteSetting("ReOrder", "SalesAnalysisDays", Settings.mSalesAnalysisDays);
            ini.WriteSetting("ReOrder", "ShelfFactorDays", Settings.mShelfFactorDays);
            this.Close();
        }
    }
}
