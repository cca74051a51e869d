/*
 * Builds a label-printing list in an editable grid. The user types or searches a barcode, and each
 * Enter looks up the product and fills that row with its name, price, VAT-inclusive price, ID and
 * expiry. Print copies every resolved row into a LabalBag dialog. The Enter handler writes the
 * grid's data columns by name and Print_Click reads the same names back, so a renamed column must
 * change in both places.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using Fly.windows;

namespace Fly
{
    public partial class LabelPrint : IdeaMdiChild
    {
        IdeaMessage msg = new IdeaMessage();
        public LabelPrint()
        {
            this.InitializeComponent();
            // The second argument is the name each cell is written and read under; _SetCellValue
            // and Print_Click use these names.
            ItemsGrid._AddColumn("barcode", "Barcode", 100, ColumnDataTypesEnum.String, ColumnType.TextBox, System.Windows.TextAlignment.Center, null, null, true, true, false, false, null);
            ItemsGrid._AddColumn("Product Name", "ItemName", 300, ColumnDataTypesEnum.String, ColumnType.Label, System.Windows.TextAlignment.Left, null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("Qnt", "Qnt", 60, ColumnDataTypesEnum.intNumber, ColumnType.Numeric, System.Windows.TextAlignment.Center, null, null, true, true, false, false, 1);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.MoneyView, System.Windows.TextAlignment.Center, null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 60, ColumnDataTypesEnum.simpleDate, ColumnType.Calendar, System.Windows.TextAlignment.Center, null, null, true, false, false, false, null);
            // ItemID and the VAT-inclusive price have width 0 but carry values that Print_Click
            // reads.
            ItemsGrid._AddColumn("itemID", "ItemID", 0, ColumnDataTypesEnum.longInt, ColumnType.TextBox, System.Windows.TextAlignment.Center, null, null, true, true, false, false, null);
            ItemsGrid._AddColumn("SalesPriceWithVat", "salesPriceWithVat", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Label, System.Windows.TextAlignment.Center, null, null, true, true, false, false, null);
            ItemsGrid.OnUserPressEnter += new IdeaGridEditable.UserPressEnter(ItemsGrid_OnUserPressEnter);
            ItemsGrid._InitializeEdit(null, false, false, 200, true);
            this.Loaded += new System.Windows.RoutedEventHandler(LabelPrint_Loaded);
        }

        private void LabelPrint_Loaded(object sender, RoutedEventArgs e)
        {
            ItemsGrid.Focus();
        }

        /// <summary>
        /// Setting cancel to true rejects the entry, here when no product is found or the user
        /// declines the confirmation.
        /// </summary>
        void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            // Only TextBox-typed text columns trigger a lookup, which here are the barcode and
            // ItemID columns.
            if (ItemsGrid.Columns[ColumnID] is IdeaTextColumn && (ItemsGrid.Columns[ColumnID] as IdeaTextColumn).columnType == ColumnType.TextBox)
            {
                // An empty entry opens the search dialog; a non-zero selected ID goes into the
                // Barcode cell and becomes the lookup text.
                if (text.Length == 0)
                {
                    IdeaSearchControle search = new IdeaSearchControle();
                    search.Owner = Application.Current.MainWindow;
                    search.ShowDialog();
                    if (search._SelectedID != 0)
                    {
                        text = search._SelectedID.ToString();
                        ItemsGrid._SetCellValue(rowID, "Barcode", text);
                    }
                }

                ItemClass item;
                if (ItemsLoader.TryGetItem(text, true, out item))
                {
                    // Declining the confirmation cancels the entry and leaves the row unfilled.
                    if (!item.BarcodePrint)
                    {
                        if (!msg.Confirm("printLabelForNoBarcodeProductConfirm".Translate()))
                        {
                            cancel = true;
                            return;
                        }
                    }
                    ItemsGrid._SetCellValue(rowID, "ItemName", item.Name);
                    ItemsGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString());
                    // VAT is added only when both the product and the sales VAT setting allow it:
                    // price 10 at 14 percent gives 10 + 10*14/100 = 11.4.
                    ItemsGrid._SetCellValue(rowID, "SalesPriceWithVat", (item.SalesPrice + (item.IsVatEnabled && Vat.OnSales ? item.SalesPrice * Vat.VatPercent / 100 : 0)).ToString());
                    ItemsGrid._SetCellValue(rowID, "ItemID", item.ID.ToString());
                    ItemsGrid._SetCellValue(rowID, "Expirable", item.Expirable.ToString());
                    if (item.Expirable) ItemsGrid._SetCellValue(rowID, "ExpiryDate", item.ExpiryDate.ToString("yyyy/MM"));
                }
                else
                    cancel = true;
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            LabalBag bag = new LabalBag();
            // The bag's rows are cleared before LoadLabels, so this grid's rows follow only what
            // LoadLabels adds.
            bag.ItemsGrid._dataSource.Rows.Clear();
            bag.LoadLabels(0, false);
            for (int index = 0; index < ItemsGrid._dataSource.Rows.Count; index++)
            {
                System.Data.DataRow row = ItemsGrid._dataSource.Rows[index];
                // Unresolved rows, whose ItemID is empty, are skipped; the seventh value is ItemID
                // plus 100000, so 42 becomes 100042.
                if (row["ItemID"].ToString() != "")
                    bag.ItemsGrid.AddDataWithNewRow(row["Qnt"], row["ItemName"], row["ExpiryDate"], row["ItemID"], "", "", Int32.Parse(row["ItemID"].ToString()) + 100000, ((Privemex.Framework.Extensions.ToDouble(row["SalesPrice"])).ToString(IdeaSettings.NumberFormat)), "", "", "", "", "", "", "", "", "", "", "", false, Privemex.Framework.Extensions.ToDouble(row["SalesPriceWithVat"]).ToString(IdeaSettings.NumberFormat));
            }
            // ShowDialog blocks until the bag closes, and then this window closes too.
            bag.ShowDialog();
            this.Close();
        }
    }
}
