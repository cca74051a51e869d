/*
 * Shows the rows of the LabelsBag table in an editable grid, where the user sets how many labels
 * (Packs) each row prints and picks a label design, then sends them to a printer. After
 * construction, LoadLabels queues a query for the designs in Labels and, unless told not to, one
 * for the bag rows. Its results callback fills the design list and the grid on the UI thread. The
 * print button turns each row with nonzero Packs into a list of labelItems for
 * IdeaTemplatePrintingLabel, using the design held in TempleteID. On close, emptyBagQuestion
 * decides whether the user is offered to truncate LabelsBag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Fly;
using Privemex.Framework;
using Newtonsoft.Json;
using RestSharp;


namespace Fly.windows
{
    /// <summary>
    /// Interaction logic for LabalBag.xaml
    /// </summary>
    public partial class LabalBag : IdeaWindow
    {


        /// <summary>
        /// When true, closing the window offers to empty LabelsBag; LoadLabels clears it when the
        /// bag is not loaded or turns out empty.
        /// </summary>
        bool emptyBagQuestion = true;
        /// <summary>
        /// Number of rows that came from the database in the last load; grid rows at or beyond this
        /// index get Enter cancelled.
        /// </summary>
        private int rowsfromDB;
        /// <summary>
        /// False while LoadLabels applies query results, so ItemsGrid_OnRowValueChanged does not
        /// recompute the count mid-load.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Design used for printing: starts at Settings.LabelDesign and follows the user's pick in
        /// LabelDesginList; 0 blocks printing.
        /// </summary>
        int TempleteID = Settings.LabelDesign;
        public LabalBag()
        {
            InitializeComponent();
            // The columns mirror the fields selected from LabelsBag and Items, plus
            // SalesPriceWithVat, which LoadLabels computes; later code reads cells and runs
            // Compute by these field names.
            ItemsGrid._AddColumn("Qnt", "Packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, true, true, false, false, 0);

            ItemsGrid._AddColumn("ItemName", "ItemName", 300, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Left,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("ExpiryDate", "ExpiryDate", 100, ColumnDataTypesEnum.simpleDate, ColumnType.Calendar, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("ItemID", "ItemID", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("InvID", "InvID", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);

            ItemsGrid._AddColumn("PCode", "PCode", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("SalesPrice", "SalesPrice", 60, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("VendorID", "VendorID", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("InvoiceMemo", "InvoiceMemo", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("InvoiceRefrence", "InvoiceRefrence", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("VendorName", "VendorName", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("InvoiceRef2", "InvoiceRef2", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("EANBarCode", "EANBarCode", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("ItemMemo", "ItemMemo", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("GuarantyInfo", "GuarantyInfo", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("ItemDescription", "ItemDescription", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("ItemCategory", "ItemCategory", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("PartPrice", "PartPrice", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("IsVatEnabled", "IsVatEnabled", 0, ColumnDataTypesEnum.bit, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._AddColumn("SalesPriceWithVat", "SalesPriceWithVat", 0, ColumnDataTypesEnum.String, ColumnType.TextBlock, TextAlignment.Center,
                        null, null, false, false, false, false, null);
            ItemsGrid._InitializeEdit(null, false, false, 200);

            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            ItemsGrid.OnRowValueChanged += ItemsGrid_OnRowValueChanged;
            Closed += LabalBag_Closed;
            // A dedicated label printer needs no sheet position, so the row and column inputs are
            // hidden; printing also skips SetPostion in that case.
            if (Settings.IsLabelPrinter)
            {
                RowID.Visibility = Visibility.Hidden;
                ColumnID.Visibility = Visibility.Hidden;
            }
        }

        private void LabalBag_Closed(object sender, EventArgs e)
        {
            // Skipped when the bag was never loaded or was empty, or when the user has already
            // been asked.
            if (!emptyBagQuestion) return;
            // The truncate runs only if the grid still holds rows and the user confirms; it
            // removes every row of LabelsBag, not only those shown.
            if (ItemsGrid._dataSource.Rows.Count > 0 && new IdeaMessage().Confirm("هل تود افراغ حقيبه الملصقات ؟ "))
            {
                IdeaBulkSql bulk = new IdeaBulkSql(false, false, true);
                if (bulk.OpenConnection())
                {
                    bulk.Exec(@"Truncate Table LabelsBag", "", "");
                    // The empty handler is attached before Execute, so it is in place when the
                    // batch reports back.
                    bulk.Results += (s5, e5) =>
                    {

                    };
                    bulk.Execute();
                }
            }
        }

        private void ItemsGrid_OnRowValueChanged(int rowID)
        {
            // Only rows with positive Packs are summed; if none match, Compute returns DBNull and
            // the count shows as empty text.
            if (loaded)
                LabelsCount._Text = ItemsGrid._dataSource.Compute("Sum(Packs)", "Packs > 0").ToString();
        }

        private void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            // Rows at index rowsfromDB or higher were not loaded from LabelsBag, so Enter is
            // cancelled on them.
            if (rowID >= rowsfromDB)
            {
                cancel = true;
            }
        }

        /// <summary>
        /// Returns false only when the bag query came back empty and the window closed itself; a
        /// connection failure still returns true. InvoID 0 loads the whole bag, any other value
        /// only rows with that InvID; LoadBagLabels false loads just the design list.
        /// </summary>
        public bool LoadLabels(long InvoID = 0, bool LoadBagLabels = true)
        {
            bool closed = false; // the answer comes before Execute returns: an empty bag closes the window before its caller could show it
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, false);
            if (bulk.OpenConnection())
            {
                // Queued first, so its table is Gets[0]; the bag query, when queued, becomes
                // Gets[1].
                bulk.Get(@"Select Name, ID from Labels", "", null, "", false, "", "", "");
                if (LoadBagLabels)
                {
                    // The join maps PCode to an item by subtracting 100000, e.g. PCode 100123
                    // matches Items.Id 123.
                    if (InvoID == 0)
                        bulk.Get(@"select ExpiryDate, LabelsBag.ID, InvID, Packs, PCode, LabelsBag.SalesPrice SalesPrice, LabelsBag.VendorID, ItemName, InvoiceMemo, InvoiceRefrence, VendorName, InvoiceRef2, EANBarCode, ItemMemo, LabelsBag.GuarantyInfo, ItemDescription, ItemCategory, LabelsBag.PartPrice, IsVatEnabled from LabelsBag Inner Join Items On LabelsBag.PCode-100000=Items.Id Order By LabelsBag.ID ASC", "", null, "", false, "", "", "");
                    else
                    {
                        bulk.Get($@"select ExpiryDate, LabelsBag.ID, InvID, Packs, PCode, LabelsBag.SalesPrice SalesPrice, LabelsBag.VendorID, ItemName, InvoiceMemo, InvoiceRefrence, VendorName, InvoiceRef2, EANBarCode, ItemMemo, LabelsBag.GuarantyInfo, ItemDescription, ItemCategory, LabelsBag.PartPrice, IsVatEnabled from LabelsBag Inner Join Items On LabelsBag.PCode-100000=Items.Id Where InvID={InvoID} Order By LabelsBag.ID ASC", "", null, "", false, "", "", "");

                    }
                }
                else
                {
                    emptyBagQuestion = false;
                }

                // The handler is attached after both Get calls and before Execute; any UI work
                // inside it goes through the Dispatcher.
                bulk.Results += (s, e) =>
                {
                    if (e.Result.IsSuccessful)
                    {
                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            loaded = false;
                            // Gets[1] is read only when LoadBagLabels is true, the one case where
                            // that query was queued.
                            if (LoadBagLabels && e.Result.Gets[1].Table.Rows.Count == 0)
                            {
                                new IdeaMessage().MessageBox(TranslateExtension.Translate("noLabelsFound"));
                                emptyBagQuestion = false;
                                loaded = true;
                                Close();
                                closed = true;
                                return;
                            }
                            else if (!LoadBagLabels)
                                emptyBagQuestion = false;
                            // With no designs, the design list, the grid and the label count are
                            // all left untouched.
                            if (e.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                this.LabelPrinting.IsChecked = true;
                                Dictionary<int, string> list = new Dictionary<int, string>();
                                int selectedIndex = -1;
                                // selectedIndex is taken as list.Count before Add, i.e. the index
                                // the new entry gets; if the third design matches TempleteID, the
                                // index is 2. A repeated ID in Labels makes Add throw.
                                for (int i = 0; i < e.Result.Gets[0].Table.Rows.Count; i++)
                                {
                                    var r = e.Result.Gets[0].Table.Rows[i];
                                    int id = int.Parse(r["ID"].ToString());
                                    if (id == TempleteID)
                                        selectedIndex = list.Count;
                                    list.Add(id, r["Name"].ToString());

                                }
                                // The list is bound to the Dictionary, so each item is a
                                // KeyValuePair of ID and name.
                                LabelDesginList.ItemsSource = list;
                                if (selectedIndex > -1)
                                    LabelDesginList.SelectedIndex = selectedIndex;
                                if (LoadBagLabels)
                                {
                                    // The grid is reset and rebuilt from the bag table on each
                                    // load, which replaces any earlier edits.
                                    ItemsGrid._Reset(false);
                                    ItemsGrid._InitializeEdit(e.Result.Gets[1].Table);
                                    for (int i = 0; i < ItemsGrid._Rows; i++)
                                    {
                                        ItemsGrid._SetCellValue(i, "SalesPrice", (ItemsGrid._GetCellValue(i, "SalesPrice")).ToDouble().ToString(IdeaSettings.NumberFormat));
                                        // Gross price is SalesPrice plus VAT when the row's
                                        // IsVatEnabled and Vat.OnSales are both true; e.g. 10 at
                                        // 15% gives 11.5, otherwise 10. It re-reads the SalesPrice
                                        // cell just formatted on the line above.
                                        ItemsGrid._SetCellValue(i, "SalesPriceWithVat", ((ItemsGrid._GetCellValue(i, "SalesPrice")).ToDouble() + ((ItemsGrid._GetCellValue(i, "IsVatEnabled")).ToBool() && Vat.OnSales ? (ItemsGrid._GetCellValue(i, "SalesPrice")).ToDouble() * Vat.VatPercent / 100 : 0)).ToString(IdeaSettings.NumberFormat));
                                    }
                                    // Recorded before the row removal below, as is the label count
                                    // on the next line.
                                    rowsfromDB = e.Result.Gets[1].Table.Rows.Count;
                                    LabelsCount._Text = ItemsGrid._dataSource.Compute("Sum(Packs)", "").ToString();
                                    ItemsGrid._dataSource.Rows.RemoveAt(ItemsGrid._dataSource.Rows.Count - 1);
                                }
                            }
                            loaded = true;
                        });
                    }
                };
                bulk.Execute("", "", false, true, false, null, "", 0, true);
            }
            else
                new IdeaMessage().MessageBox("Error \n Faild To Connect To Server");
            // closed is set inside the callback, so this result depends on when that callback has
            // run.
            return !closed;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Stops here when neither the settings nor the design list gave a design ID.
            if (TempleteID == 0)
            {
                new IdeaMessage().MessageBox("error in TempleteID");
                return;
            }
            bool succsses = false;
            // A failed LoadLabel for the chosen design ends the click without printing or closing.
            IdeaTemplatePrintingLabel printingLabel = new IdeaTemplatePrintingLabel(Settings.LabelsPrinter, Settings.IsLabelPrinter);
            if (!printingLabel.LoadLabel(TempleteID))
            {
                return;
            }
            for (int i = 0; i < ItemsGrid._dataSource.Rows.Count; i++)
            {

                // The Packs text is compared as a string, so only rows reading exactly "0" are
                // skipped.
                if (ItemsGrid._GetCellValue(i, "Packs") != "0")
                {
                    succsses = true;
                    List<labelItems> labelInfo = new List<labelItems>();
                    string ExpiryDate = ItemsGrid._GetCellValue(i, "ExpiryDate");
                    // An expiry that is missing, unparseable or earlier than now (an expiry of
                    // today at midnight counts as passed) gives a plain PCode barcode and no
                    // expiry item.
                    if (!string.IsNullOrEmpty(ExpiryDate) && DateTime.TryParse(ExpiryDate, out DateTime ExpiryDateTime) && ExpiryDateTime >= DateTime.Now)
                    {
                        string BarCode = ItemsGrid._GetCellValue(i, "PCode");
                        // The barcode is PCode followed by a two-digit month and the year minus
                        // 2000; PCode 100123 expiring March 2027 gives 1001230327, and the printed
                        // expiry reads 03-27.
                        string barcodeNew = BarCode + ExpiryDateTime.Month.ToString("D2") + (ExpiryDateTime.Year - 2000).ToString();
                        labelInfo.Add(new labelItems { Type = LabelItemType.barCode, data = barcodeNew });
                        labelInfo.Add(new labelItems { Type = LabelItemType.Expiry_Date, data = ExpiryDateTime.Month.ToString("D2") + "-" + (ExpiryDateTime.Year - 2000).ToString() });
                    }
                    else
                    {
                        labelInfo.Add(new labelItems { Type = LabelItemType.barCode, data = ItemsGrid._GetCellValue(i, "PCode") });
                    }
                    labelInfo.Add(new labelItems { Type = LabelItemType.ItemName, data = ItemsGrid._GetCellValue(i, "ItemName") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.Itemid, data = ItemsGrid._GetCellValue(i, "PCode") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.Price, data = ItemsGrid._GetCellValue(i, "SalesPrice") + Settings.CurrencySymbol });
                    labelInfo.Add(new labelItems { Type = LabelItemType.VendorName, data = ItemsGrid._GetCellValue(i, "VendorName") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.VendorID, data = ItemsGrid._GetCellValue(i, "VendorID") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.ItemMemo, data = ItemsGrid._GetCellValue(i, "ItemMemo") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.InvoiceMemo, data = ItemsGrid._GetCellValue(i, "InvoiceMemo") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.InvoiceRefrence, data = ItemsGrid._GetCellValue(i, "InvoiceRefrence") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.InvoiceRef2, data = ItemsGrid._GetCellValue(i, "InvoiceRef2") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.EANBarCode, data = ItemsGrid._GetCellValue(i, "EANBarCode") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.GuarantyInfo, data = ItemsGrid._GetCellValue(i, "GuarantyInfo") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.ItemDescription, data = ItemsGrid._GetCellValue(i, "ItemDescription") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.ItemCategory, data = ItemsGrid._GetCellValue(i, "ItemCategory") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.PartPrice, data = ItemsGrid._GetCellValue(i, "PartPrice") });
                    labelInfo.Add(new labelItems { Type = LabelItemType.PriceWithTax, data = ItemsGrid._GetCellValue(i, "SalesPriceWithVat") + Settings.CurrencySymbol });

                    // Packs is the count passed for this row's label data.
                    printingLabel.AddLabelData(labelInfo, int.Parse(ItemsGrid._GetCellValue(i, "Packs")));

                }

            }
            // Nothing is printed and the window stays open when every row has Packs of 0.
            if (succsses)
            {
                if (!Settings.IsLabelPrinter)
                {
                    printingLabel.SetPostion(RowID._Text.ToInt(), ColumnID._Text.ToInt());
                }
                printingLabel.Print();
                // Closing after printing still raises the empty-bag question, since
                // emptyBagQuestion stays true here.
                Close();

            }


        }

        private void LabelPrinting_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike ItemsGrid_OnRowValueChanged, this sums Packs over every row with no filter.
            LabelsCount._Text = ItemsGrid._dataSource.Compute("Sum(Packs)", "").ToString();
        }

        private void LabelPrinting_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void LabelDesginList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LabelDesginList.SelectedIndex > -1)
            {
                // The cast expects SelectedValue to be the int design ID from the bound
                // dictionary; it becomes the template used by the print button.
                TempleteID = (int)LabelDesginList.SelectedValue;
            }
        }
    }
}
