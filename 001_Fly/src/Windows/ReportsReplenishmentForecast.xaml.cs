/*
 * Window that shows the goodsExpectedToExpire report, passing two report keys, a list of column
 * keys and no parameter list.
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
	public partial class GoodsMightGetExpired : IdeaMdiChild
	{
		public GoodsMightGetExpired()
		{
			InitializeComponent();
		}
		private void ShowReport_Click(object sender, RoutedEventArgs e)
		{
			IdeaReport report = new IdeaReport();
			// Unlike the goodsNotSoldFor window, this call passes null for the parameter list and
			// 300 as the last argument. Its column keys cover expiry, expected sales and overstock
			// values.
			report.ShowReport("goodsExpectedToExpire", "goodsMightGetExpiredReport", new List<string>()
			{
				"itemID", "itemName", "salesPrice", "averageCost", "averageCostPercent", "currentStock", "nearestExpiryDate", "salesExpectations", "#overStock", "*overStockSalesValue", "*overStockCostValue", "department", "category", "supplier", "lastVendor", "lastOrderTime", "lastPurchaseCost", "lastPurchaseCostPercent", "lastSold"
			}, null, 300);
		}
		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
