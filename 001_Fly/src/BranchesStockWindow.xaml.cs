/*
 * Window listing stock per branch in a grid of branch name, total packs and total units.
 */
namespace Fly
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	
	using Privemex.Framework;
	
	public partial class BranchesStockWindow : IdeaWindow
	{
		public BranchesStockWindow()
		{
			this.InitializeComponent();
			// Each column maps a caption to a bound property name with a width, a data type and,
			// for the numeric columns, centred text.
			stocksGrid._AddColumn("Branch"	, "BranchName"	, 240, ColumnDataTypesEnum.String);
			stocksGrid._AddColumn("Packs"	, "TotalPacks"	, 080, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
			stocksGrid._AddColumn("Units"	, "TotalUnits"	, 050, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
			stocksGrid.Focus();
			Keyboard.Focus(stocksGrid);
		}
		
		void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
		{
			
		}
		
		void exitButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		
		public static void XX()
		{
		}
	}
}
