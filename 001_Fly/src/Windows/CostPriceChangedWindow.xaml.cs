/*
 * Shows a grid where each row holds an item's current sale price, last cost and margin next to its
 * new sale price, new cost and new margin. The user can type new sale prices directly. They can
 * also press a button that recomputes every new sale price so it keeps the old margin at the new
 * cost. Either way, new prices can be adjusted through Fix to a 0.05 or 0.25 step chosen by two
 * check boxes. Closing through the confirm button sets Save, but only after no row shows a
 * negative new margin.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fly.windows
{
    /// <summary>
    /// Interaction logic for CostPriceChangedWindow.xaml
    /// </summary>
    public partial class CostPriceChangedWindow : IdeaWindow
    {
        /// <summary>
        /// Stays false when the window is closed any way other than a successful confirm in
        /// Button_Click_1.
        /// </summary>
        public bool Save = false;
        public CostPriceChangedWindow()
        {
            InitializeComponent();
            ItemsGrid._AddColumn("packs", "packs", 0, ColumnDataTypesEnum.String, ColumnType.Combo, TextAlignment.Center, null, null, true, true, false, false, 0);
            ItemsGrid._AddColumn("Units", "Units", 0, ColumnDataTypesEnum.String, ColumnType.Decimal, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Code", "ItemID", 0, ColumnDataTypesEnum.String, ColumnType.Numeric, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("bonus", "bonus", 0, ColumnDataTypesEnum.String, ColumnType.Decimal, TextAlignment.Center, null, null, true, false, false, false, 0);
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.String, ColumnType.Decimal, TextAlignment.Center, null, null, true, false);
            ItemsGrid._AddColumn("اسم الصنف", "Name", 300, ColumnDataTypesEnum.String, ColumnType.Text, TextAlignment.Left, null, null, false, false);

            ItemsGrid._AddColumn("", "sperator1", 1, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Left, Brushes.Gray, Brushes.Gray, false, false);

            ItemsGrid._AddColumn("سعر البيع الحالى", "SalesPriceCopy", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, false, false);
            ItemsGrid._AddColumn("اخر سعر تكلفه", "CostPriceCopy", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, false, false);
            // Margin is taken on the sale price, not on cost: a sale price of 100 with a cost of
            // 80 gives (100-80)/100*100 = 20.
            ItemsGrid._AddCalculatedColumn("نسبه الربح", "GainValue", "((SalesPriceCopy-CostPriceCopy)/SalesPriceCopy*100)", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, false, false);

            ItemsGrid._AddColumn("", "sperator2", 1, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Left, Brushes.Gray, Brushes.Gray, false, false);

            ItemsGrid._AddColumn("سعر البيع الجديد", "SalesPrice", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, true, true);
            ItemsGrid._AddColumn("التكلفه الجديده", "CostPrice", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, false, false);
            // Same formula on the editable SalesPrice and the new CostPrice; Button_Click_1 reads
            // this value to refuse saving.
            ItemsGrid._AddCalculatedColumn("نسبه الربح", "NewGain", "((SalesPrice-CostPrice)/SalesPrice*100)", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.Text, TextAlignment.Center, null, null, false, false);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Walks every row and stops at the first one whose new margin is below zero, so a sale
        /// price under cost blocks saving.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                // Rows with an empty NewGain are skipped rather than blocking the save.
                if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "NewGain")))
                {
                    if (double.Parse(ItemsGrid._GetCellValue(i, "NewGain")) < 0)
                    {
                        IdeaMessage _Message = new IdeaMessage();
                        _Message.MessageBox("سعر بيع الصنف اقل من سعر تكلفته يرجى التعديل", 10);
                        // Index 11 matches SalesPrice when columns are counted in the order they
                        // are added in the constructor, so focus lands on the price to correct.
                        ItemsGrid._MoveTextBox(i, 11);
                        return;
                    }
                }
            }


            Save = true;
            this.Close();
        }

        /// <summary>
        /// Rewrites each new sale price so the old margin is kept at the new cost, then applies the
        /// chosen step.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {
                // Rows without an ItemID are left untouched.
                if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "ItemID")))
                {
                    var CostPrice = ItemsGrid._GetCellValue(i, "CostPrice");
                    var GainValue = ItemsGrid._GetCellValue(i, "GainValue");
                    double Cost, Gain;
                    // Rows whose cost or old margin is not a number keep their current SalesPrice.
                    if (!double.TryParse(CostPrice, out Cost) || !double.TryParse(GainValue, out Gain))
                        continue;
                    // Inverts the margin formula: cost 80 with old margin 20 gives 80/(100-20)*100
                    // = 100.
                    var SalesPrice = (Cost / (100 - Gain)) * 100;
                    // A margin of exactly 100 divides by zero and yields infinity, so that row is
                    // skipped instead of getting an unusable price.
                    if (double.IsNaN(SalesPrice) || double.IsInfinity(SalesPrice))
                        continue;
                    ItemsGrid._SetCellValue(i, "SalesPrice", SalesPrice.ToString(), false);
                }
            }
            Fix();
        }

        /// <summary>
        /// When both boxes are checked, FixTo5 takes precedence. When neither is checked, prices
        /// are left as they are.
        /// </summary>
        void Fix()
        {
            if (FixTo5.IsChecked == true)
            {
                for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "ItemID")))
                    {
                        double SalesPrice = double.Parse(ItemsGrid._GetCellValue(i, "SalesPrice"));
                        // The step value is passed to Engines.Fix, which computes the adjusted
                        // price. The result is written back without recalculating anything else.
                        ItemsGrid._SetCellValue(i, "SalesPrice", Engines.Fix(SalesPrice, 0.05, true).ToString(), false);
                    }
                }
            }
            else if (FixTo25.IsChecked == true)
            {
                for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(ItemsGrid._GetCellValue(i, "ItemID")))
                    {
                        double SalesPrice = double.Parse(ItemsGrid._GetCellValue(i, "SalesPrice"));
                        ItemsGrid._SetCellValue(i, "SalesPrice", Engines.Fix(SalesPrice, 0.25, true).ToString(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Checking a box re-applies the step to the prices already in the grid. Unchecking it does
        /// not restore the earlier values.
        /// </summary>
        private void FixTo5_Checked(object sender, RoutedEventArgs e)
        {
            Fix();
        }

        private void FixTo25_Checked(object sender, RoutedEventArgs e)
        {
            Fix();
        }
    }
}
