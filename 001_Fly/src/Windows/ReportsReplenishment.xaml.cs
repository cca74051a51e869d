/*
 * Window that shows the goodsNotSoldFor report, passing the text typed in DaysToConsider as its
 * only parameter.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using System.Windows.Documents;
using Window = System.Windows.Window;
using TextBox = System.Windows.Controls.TextBox;

namespace Fly
{
	public partial class GoodsNotSoldFor : IdeaMdiChild
	{
		public GoodsNotSoldFor()
		{
			InitializeComponent();
		}
		private void ShowReport_Click(object sender, RoutedEventArgs e)
		{
			IdeaReport report = new IdeaReport();
			// The list gives the report's column keys in order. The days text goes in as a
			// one-item parameter list, and 60 is passed to IdeaReport.ShowReport unchanged.
			report.ShowReport("goodsNotSoldFor", "goodsNotSoldFor", new List<string>()
			{
				"itemID", "itemName", "salesPrice", "averageCost", "averageCostPercent", "#currentStock", "#*salesValue", "#*costValue", "department", "category", "supplier", "lastVendor", "lastOrderTime", "lastPurchaseCost", "lastPurchaseCostPercent", "lastSold"
			}, new List<string>() { DaysToConsider._Text }, 60);
		}
		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
