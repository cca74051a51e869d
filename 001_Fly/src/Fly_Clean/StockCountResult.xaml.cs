/*
 * Shows the result of a stock count as a grid of items with their quantities and sales values
 * before and after counting. Fill builds the columns, loads one row per source record, puts the
 * window on the main window's canvas and totals the values with Calc. A double-click or the edit
 * button opens StockEditWindow for the selected item and store. When that window reports a change,
 * the summed counted quantities are copied back into the row and Calc runs again. Other handlers
 * mark checked items as counted, print a report, queue labels, open product data on I, and toggle
 * the done flag on Space.
 */
using Privemex.Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

namespace Fly
{
    /// <summary>
    /// Interaction logic for StockCountResult.xaml
    /// </summary>
    public partial class StockCountResult : IdeaMdiChild
    {
        public StockCountResult()
        {
            InitializeComponent();
        }


        public void Fill(DataTable table)
        {

            // The order of these columns matters because the rows below pass their values by
            // position and the print handler picks columns by index (0 Code, 1 Name, 5 SalesPrice,
            // 14 qnt, 15 Countedqnt).
            ItemsGrid._AddColumn("كود", "Code", 80, ColumnDataTypesEnum.intNumber,
                System.Windows.TextAlignment.Center);

            ItemsGrid._AddColumn("اسم الصنف", "Name", 220, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
            ItemsGrid._AddColumn("الكميه قبل", "Packs", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            ItemsGrid._AddColumn("الاجزاء", "units", 45, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            // Parts has zero width; it holds parts per pack for the value expressions.
            ItemsGrid._AddColumn("Parts", "Parts", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            ItemsGrid._AddColumn("سعر البيع", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            // Units are turned into whole packs by dividing by Parts. For example, Packs 3, units
            // 6, Parts 12 and price 10 give (3 + 0.5) * 10 = 35.
            ItemsGrid._AddCalculatedColumn("القيمه البيعيه", "SalesValue", "(Packs+units/Parts)*SalesPrice", 60, Privemex.Framework.ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);

            ItemsGrid._AddColumn("الكميه بعد", "Packsafter", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            ItemsGrid._AddColumn("الاجزاء", "unitsafter", 45, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            ItemsGrid._AddColumn("x", "x", 20, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);

            ItemsGrid._AddColumn("المخزن", "store", 60, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
            ItemsGrid._AddColumn("storeID", "storeID", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
            // The done flag is what Button_Click_1 selects on and what Space toggles.
            ItemsGrid._AddCheckBoxColumn(" ", "done", 30, true);
            ItemsGrid._AddCalculatedColumn("القيمه البيعيه", "SalesValueAfter", "(Packsafter+unitsafter/Parts)*SalesPrice", 60, Privemex.Framework.ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                // This builds text such as "3 : 6" from packs and units; it feeds the printed
                // report.
                ItemsGrid._AddCalculatedColumn("qnt", "qnt", "Convert(Packs, 'System.String') + ' : ' + units", 0, Privemex.Framework.ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                ItemsGrid._AddCalculatedColumn("Countedqnt", "Countedqnt", "Convert(Packsafter, 'System.String') + ' : ' + unitsafter", 0, Privemex.Framework.ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
        ItemsGrid.MouseDoubleClick += ItemsGrid_MouseDoubleClick;
            foreach (DataRow row in table.Rows)
            {
                string x = "";
                // A negative pack quantity (column 3 of the source) is flagged with "x" in the x
                // column.
                if (row[3].ToInt() < 0)
                    x = "x";

                // The values follow the grid's column order; the 0 sits in the SalesValue slot.
                // The after quantities start equal to the before quantities, so both totals match
                // until an item is edited.
                ItemsGrid.AddDataWithNewRow(row[0], row[1], row[3], row[4], row["Parts"], row[2], 0, row[3], row[4],x,row["NameX"],row["storeID"]);
            }
            (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(this);
            // Calc needs rows already present, so it runs after loading.
            Calc();
        }

        private void ItemsGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and then nothing opens.
            if (ItemsGrid.SelectedIndex > -1)
            {
                string val = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "Code");
                StockEditWindow win = new StockEditWindow();
                e.Handled = true;
                // Load ends with ShowDialog, so execution resumes here only after the edit window
                // closes and its modified flag is final.
                win.Load(val.ToInt(), ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "storeID").ToInt());
                if (win.modified)
                {
                    // These sums add the counted quantities of all the item's expiry rows in that
                    // store. For example, rows of 2 and 3 packs give 5 in Packsafter. Parts are
                    // summed without carrying into packs, which the value formula still handles
                    // through units/Parts.
                    double c = win.workGrid._dataSource.Compute("sum(QntAfter)","").ToDouble();
                    double u = win.workGrid._dataSource.Compute("sum(PartAfter)", "").ToDouble();
                    
                    ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "Packsafter", c.ToString());
                    ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "unitsafter", u.ToString());
                    Calc();
                }
            }
        }
        /// <summary>
        /// Recomputes the two footer totals from the calculated value columns; it must be called
        /// after any change to quantities.
        /// </summary>
        public void Calc()
        {
            // Get Value Befor
            SalesValueBefor._Text = ItemsGrid._DataSource.Compute("sum(SalesValue)","").ToDouble().ToString(IdeaSettings.NumberFormat);

            // Get Vlaue After
            SalesValueAfter._Text = ItemsGrid._DataSource.Compute("sum(SalesValueAfter)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
        }

        /// <summary>
        /// Does the same work as the double-click handler, triggered from a button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsGrid.SelectedIndex > -1)
            {
                string val = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "Code");
                StockEditWindow win = new StockEditWindow();
                e.Handled = true;
                win.Load(val.ToInt(), ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "storeID").ToInt());
                if (win.modified)
                {
                    double c = win.workGrid._dataSource.Compute("sum(QntAfter)", "").ToDouble();
                    double u = win.workGrid._dataSource.Compute("sum(PartAfter)", "").ToDouble();

                    ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "Packsafter", c.ToString());
                    ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "unitsafter", u.ToString());
                    Calc();
                }
            }
        }

        /// <summary>
        /// Stamps LastCounted and DateModified on every item whose done box is checked. For
        /// example, codes 5 and 9 build "5,9," and the last comma is cut. The window closes whether
        /// or not anything was checked or the connection opened.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DataRow[] dr = ItemsGrid._DataSource.Select("done = true");
            if (dr.Count() > 0)
            {
                string ids = "";
                foreach (var item in dr)
                {
                    ids += item[0].ToInt() + ",";
                }
                ids = ids.Substring(0, ids.Length - 1);
                var bulk = new IdeaBulkSql();
                if (bulk.OpenConnection(true))
                {
                    bulk.Exec("Update itemswork set LastCounted='<LocalTime>', DateModified='<LocalTime>' Where Itemid in (" + ids + ")");
                    bulk.Execute();
                }
            }
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // The five placeholders are filled from grid columns by index, in the same order as
            // the column list.
            IdeaTemplatePrinting idt = new IdeaTemplatePrinting();
            idt.InitTemplate("CountInventory.tml", "main");
            idt.InitData(new string[] { "<ItemID>", "<ItemName>", "<CountedQnt>", "<SalesPrice>", "<Qnt>" }, ItemsGrid._DataSource.DataTableSelectColumns(new int[] { 0, 1, 15, 5, 14 }));
            idt.SingleData("<Header>", "تقرير جرد المخزون");
            idt.SingleData("<FirmNameA>", Settings.FirmName);
            idt._PrinterToUse = Settings.ReportsPrinter;
            idt.Preview();
        }

        /// <summary>
        /// Queues label rows for every item in the grid, checked or not. The left join gives one
        /// label per Work row of the item across all stores, or a single row with empty expiry and
        /// packs if the item has none. The label code is the item ID plus 100000.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            string ids = "";
            for (int i = 0; i < ItemsGrid._Rows; i++)
            {
                ids += ItemsGrid._GetCellValue(i, "code").ToInt() + ",";
            }
            // An empty grid leaves the string empty, so nothing is sent.
            if (ids.Length == 0)
            {
                return;
            }
            ids = ids.Substring(0, ids.Length - 1);
            string sql = "INSERT INTO dbo.LabelsBag (ExpiryDate, Packs, PCode, SalesPrice, ItemName, PartPrice) select Work.exp_date,Work.packs ,Items.ID+100000, SalesPrice,Name,SalesPrice from items left join Work on Work.item_id = Items.ID where Items.id in (" + ids + ")";

            var bulk = new IdeaBulkSql();
            if (bulk.OpenConnection(true))
            {
                bulk.Exec(sql);
                bulk.Execute();

            }
        }

        private void IdeaMdiChild_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.I)
            {
                if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                {
                    return;
                }
                e.Handled = true;
                // With no rows there is no item to look up.
                if (ItemsGrid._Rows == 0)
                {
                    return;
                }
                int Itemid = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow,"Code").ToInt();
                ProductDataWindow productDataWindow = new ProductDataWindow();
                productDataWindow.ProductDataControl.Load(Itemid);
                productDataWindow.Owner = Application.Current.MainWindow;
                productDataWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Space flips the done flag by parsing the cell text as a boolean and writing back its
        /// negation.
        /// </summary>
        private void ItemsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "done", (!bool.Parse(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "done"))).ToString());
            }
        }
    }
}
