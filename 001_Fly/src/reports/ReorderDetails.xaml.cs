/*
 * Window owned by the application's main window that shows a grid of branches with an in-hand
 * quantity and a to-order quantity; the cancel button closes it.
 */
using Privemex.Framework;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ReorderDetails.xaml
    /// </summary>
    public partial class ReorderDetails : IdeaWindow
    {

        public ReorderDetails()
        {
            InitializeComponent();
            Owner = (System.Windows.Application.Current.MainWindow);

            // InHand is declared as a double column and ToOrder as an integer column, and both are
            // centred, while the branch name stays left-aligned.
            Data._AddColumn("Branche", "Branche", 120, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            Data._AddColumn("InHand", "InHand", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            Data._AddColumn("ToOrder", "ToOrder", 80, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
