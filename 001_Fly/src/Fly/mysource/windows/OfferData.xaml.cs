/*
 * Adds or edits one discount offer in the Offers table. An offer has a name, an optional date/time
 * window, a set of branches, a scope (a list of items or one supplier), a discount type and its
 * numbers. _Load reads the row for _Id and fills the controls on the UI thread. SaveButton_Click
 * validates the input, builds a single insert or update, commits, refreshes the OffersLoader cache
 * in the same batch, and closes the window when no error came back. The product grid always ends
 * with one empty entry row. Items reach the grid by pressing Enter in its Barcode column or
 * through the Excel import, and rows added either way get an X cell that deletes the row with that
 * ItemID.
 */
using Privemex.Framework;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Engines = Privemex.Framework.Engines;

namespace Fly
{
    /// <summary>
    /// Interaction logic for OfferData.xaml
    /// </summary>
    public partial class OfferData : IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// 0 means a new offer: the constructor's Loaded handler then lists every branch checked,
        /// and Save inserts instead of updating.
        /// </summary>
        public int _Id { private get; set; }
        public IdeaBrowser _BrowserRef { private get; set; }
        IdeaMessage msg = new IdeaMessage();
        public OfferData()
        {
            InitializeComponent();
            // Column order is Barcode, ItemName, ItemID and Delete; the code elsewhere reaches the
            // Delete column as index 3, and ItemID has width 0.
            ProductsGrid._AddColumn("itemID", "Barcode", 60, ColumnDataTypesEnum.String, ColumnType.DataColumn, TextAlignment.Center, null, null, true, true);
            ProductsGrid._AddColumn("itemName", "ItemName", 200, ColumnDataTypesEnum.String, ColumnType.DataColumn, TextAlignment.Left, null, null, false,
                false, true);
            ProductsGrid._AddColumn("", "ItemID", 0, ColumnDataTypesEnum.longInt, ColumnType.DataColumn, TextAlignment.Left, null, null, false, true);
            ProductsGrid._AddColumn("", "Delete", 32, ColumnDataTypesEnum.String, ColumnType.DataColumn, TextAlignment.Center, null, null, false, true);
            ProductsGrid.IsReadOnly = false;
            ProductsGrid._InitializeEdit(null, false, false, 200);
            // When an existing offer's grid becomes visible, the edit box moves to the last row,
            // which is the empty entry row after the loaded items.
            ProductsGrid.IsVisibleChanged += (s6, e6) =>
            {
                if ((bool)e6.NewValue && _Id != 0)
                {
                    ProductsGrid._MoveTextBox(ProductsGrid._Rows - 1, 0);
                }
            };
            ProductsGrid.OnUserPressEnter += ProductsGrid_OnUserPressEnter;
            this.Loaded += (s1, e1) =>
            {
                Engines.InvokeIfRequired(this.Dispatcher, () =>
                {
                    OfferName.Focus();
                }, System.Windows.Threading.DispatcherPriority.Loaded);
                // A new offer starts with every branch checked; for an existing offer, _Load
                // builds the branch list from the stored row instead.
                if (_Id == 0) // add new
                {
                    foreach (var b in Settings.Branches)
                    {
                        BranchesList._AddItem(b.ID, b.BranchName, 0, true);
                    }
                }
            };
        }

        /// <summary>
        /// Both dates must be given or both left empty. Year 1 marks "no date", and Save turns that
        /// into Null. Empty times default to 00:00 and 23:59, and these defaults are written back
        /// into the time boxes. The start time gets ":00" seconds and the end time ":59". For
        /// example, an empty TimeFrom and a TimeTo of "18:30" give a start at 00:00:00 and an end
        /// at 18:30:59.
        /// </summary>
        bool ValidateDates(out DateTime Date1, out DateTime Date2)
        {
            Date1 = new DateTime(1, 1, 1);
            Date2 = new DateTime(1, 1, 1);
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                if (!DateTime.TryParse(DateFrom._Text, out Date1))
                {
                    msg.MessageBox("التاريخ المدخل غير صالح");
                    DateFrom.Focus();
                    return false;
                }
                if (!string.IsNullOrEmpty(DateTo._Text))
                {
                    // This parse only checks that DateTo is valid; Date2 is set with its time
                    // further down.
                    if (!DateTime.TryParse(DateTo._Text, out DateTime d))
                    {
                        msg.MessageBox("التاريخ المدخل غير صالح");
                        DateTo.Focus();
                        return false;
                    }
                }
                else
                {
                    msg.MessageBox("يجب ادخال التاريخ الثاني");
                    DateTo.Focus();
                    return false;
                }
            }
            // This is the mirror check for a filled DateTo with an empty or invalid DateFrom; when
            // both are valid it passes through.
            if (!string.IsNullOrEmpty(DateTo._Text))
            {
                if (!DateTime.TryParse(DateTo._Text, out Date2))
                {
                    msg.MessageBox("التاريخ المدخل غير صالح");
                    DateTo.Focus();
                    return false;
                }
                if (!string.IsNullOrEmpty(DateFrom._Text))
                {
                    if (!DateTime.TryParse(DateFrom._Text, out DateTime d))
                    {
                        msg.MessageBox("التاريخ المدخل غير صالح");
                        DateFrom.Focus();
                        return false;
                    }
                }
                else
                {
                    msg.MessageBox("يجب ادخال التاريخ الأول");
                    DateFrom.Focus();
                    return false;
                }
            }
            if (string.IsNullOrEmpty(TimeFrom._Text))
            {
                TimeFrom._Text = "00:00";
            }
            if (string.IsNullOrEmpty(TimeTo._Text))
            {
                TimeTo._Text = "23:59";
            }
            // A filled DateFrom here means DateTo is filled too, because the checks above returned
            // otherwise; both are parsed again with their times.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                if (!DateTime.TryParse($"{DateFrom._Text} {TimeFrom._Text}:00", out Date1))
                {
                    msg.MessageBox("الوقت المدخل غير صالح");
                    TimeFrom.Focus();
                    return false;
                }
                if (!DateTime.TryParse($"{DateTo._Text} {TimeTo._Text}:59", out Date2))
                {
                    msg.MessageBox("الوقت المدخل غير صالح");
                    TimeTo.Focus();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The query runs inside PleasewaitShow. The first lambda executes the batch and its
        /// handler fills the controls, then the second lambda shows any error the handler stored in
        /// lastErrorMessage.
        /// </summary>
        public bool _Load()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);
            if (bulk.OpenConnection(false))
            {
                bulk.Get($"SELECT OfferName, DateFrom, DateTo, Branches, OfferScope, ScopeID, DiscountType, OfferDiscountPercent, " +
                    $"OfferMinimumQuantity, LastPiecesCount, Tarteeb, DateModified, IsActive, ActiveTillStockLast " +
                    $"From Offers Where ID={_Id} Order By OfferMinimumQuantity DESC, Tarteeb Desc, ID Desc");
                string lastErrorMessage = "";
                msg.PleasewaitShow((q) =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            var dr = e1.Result.Gets[0].Table.Rows[0];
                            // Branches is stored as comma-separated branch IDs; an empty value
                            // means the offer applies to all branches.
                            var offerBranches = dr["Branches"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            Engines.InvokeIfRequired(this.Dispatcher, () =>
                            {
                                foreach (var b in Settings.Branches)
                                {
                                    // Every branch is added checked when the stored list is empty
                                    // or names as many IDs as there are branches; otherwise all
                                    // start unchecked and the loop below checks only the stored
                                    // ones, e.g. "2,5" checks branches 2 and 5.
                                    BranchesList._AddItem(b.ID, b.BranchName, 0, offerBranches.Length == 0 || offerBranches.Length == Settings.Branches.Count);
                                }
                                foreach (var t in offerBranches)
                                {
                                    BranchesList._SetItemChecked(t.ToInt());
                                }
                                // An empty DateFrom means the offer has no date window; when
                                // DateFrom is set, DateTo is read as well, because Save writes
                                // both or neither.
                                if (dr["DateFrom"].ToString().Length > 0)
                                {
                                    DateFrom._Text = DateTime.Parse(dr["DateFrom"].ToString()).ToString("dd/MM/yyyy");
                                    TimeFrom._Text = DateTime.Parse(dr["DateFrom"].ToString()).ToString("HH:mm");
                                    DateTo._Text = DateTime.Parse(dr["DateTo"].ToString()).ToString("dd/MM/yyyy");
                                    TimeTo._Text = DateTime.Parse(dr["DateTo"].ToString()).ToString("HH:mm");
                                }
                                OfferName._Text = dr["OfferName"].ToString();
                                switch (dr["OfferScope"].ToInt())
                                {
                                    case (int)Offers.OfferScopesEnum.Item:
                                        ProductRadio.IsChecked = true;
                                        // For item scope, ScopeID holds comma-separated item IDs.
                                        // The grid gets one row per ID plus the empty entry row,
                                        // and acc advances only for IDs that ItemsLoader finds.
                                        // For example, "10,11,12" with 11 unknown gives 4 rows, of
                                        // which rows 0 and 1 are filled.
                                        var products = dr["ScopeID"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        ProductsGrid._Rows = products.Length + 1;
                                        int acc = 0;
                                        foreach (var p in products)
                                        {
                                            if (ItemsLoader.TryGetItem(p, false, out ItemClass ic))
                                            {
                                                ProductsGrid._SetCellValue(acc, "Barcode", p, false);
                                                ProductsGrid._SetCellValue(acc, "ItemName", ic.Name, false);
                                                ProductsGrid._SetCellValue(acc, "ItemID", ic.ID.ToString(), false);
                                                acc++;
                                            }
                                        }
                                        break;
                                    case (int)Offers.OfferScopesEnum.Supplier:
                                        SupplierRadio.IsChecked = true;
                                        // For supplier scope, ScopeID is one supplier ID, looked
                                        // up in the loaded suppliers table; if it is not found,
                                        // the selector stays empty.
                                        var supprow = ItemsLoader.suppliers.Select($"ID={dr["ScopeID"]}").FirstOrDefault();
                                        if (supprow != null)
                                        {
                                            SupplierSelector._ID = supprow["ID"].ToInt();
                                            SupplierSelector._Text = supprow["Name"].ToString();
                                        }
                                        break;
                                }
                                switch (dr["DiscountType"].ToInt())
                                {
                                    case (int)Offers.DiscountTypesEnum.DiscountOnAll:
                                        DiscountOnAllRadio.IsChecked = true;
                                        break;
                                    case (int)Offers.DiscountTypesEnum.DiscountOnLast:
                                        DiscountOnLastRadio.IsChecked = true;
                                        break;
                                }
                                // These three numbers are shown as stored; a Null value in the row
                                // appears as empty text.
                                DiscountPercent._Text = dr["OfferDiscountPercent"].ToString();
                                MinimumOfferQuantity._Text = dr["OfferMinimumQuantity"].ToString();
                                LastQuantityToDiscount._Text = dr["LastPiecesCount"].ToString();
                                IsActiveCheck.IsChecked = dr["IsActive"].ToBool();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    };
                    bulk.Execute("", "", false, true);
                }, (q) =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// Turns a box's text into an SQL value: numeric text is returned as it is, while empty or
        /// non-numeric text becomes the literal Null, e.g. "15" gives 15 and "abc" gives Null.
        /// </summary>
        static string SqlNumber(string text)
        {
            return !string.IsNullOrEmpty(text) && Engines.IsNumeric(text) ? text : "Null";
        }

        /// <summary>
        /// Checks run in order (name, dates, scope), and the first failure stops the save.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Engines.IsVaildated(OfferName, controlsValidationEnum.sString, OfferName))
            {
                return;
            }
            if (!ValidateDates(out DateTime Date1, out DateTime Date2))
            {
                return;
            }
            // With only two or fewer... fewer than 2 rows, the grid holds nothing but the empty
            // entry row, so an item-scoped offer would have no items.
            if (ProductRadio.IsChecked == true && ProductsGrid._Rows < 2)
            {
                msg.MessageBox("mustSupplyAtLeastOneItem".Translate());
                return;
            }
            if (SupplierRadio.IsChecked == true)
            {
                if (!Engines.IsVaildated(SupplierSelector, controlsValidationEnum.sString, SupplierSelector))
                {
                    return;
                }
            }
            string checkedList = "";
            // When every branch is checked, checkedList stays empty, which _Load reads back as all
            // branches; checking none also gives an empty list and so reloads as all checked.
            if (BranchesList._GetCheckedItems.Count != Settings.Branches.Count) // implying we have a subset, not the full stack
            {
                foreach (var v in BranchesList._GetCheckedItems)
                {
                    checkedList += v.Id + ",";
                }
                if (checkedList.Length > 0)
                {
                    checkedList = checkedList.Substring(0, checkedList.Length - 1);
                }
            }
            string products = "";
            // The last row is the empty entry row and is skipped, e.g. ItemIDs 10 and 12 above it
            // give "10,12".
            for (int a = 0; a < ProductsGrid._Rows - 1; a++)
            {
                products = products + ProductsGrid._GetCellValue(a, "ItemID") + ",";
            }
            if (products.Length > 0)
            {
                products = products.Substring(0, products.Length - 1);
            }
            // Single quotes are doubled so the name fits inside the quoted SQL literal.
            string offerName = OfferName._Text.Replace("'", "''");
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, true);
            if (bulk.OpenConnection(false))
            {
                if (_Id == 0) // add new
                {
                    // A year-1 date is written as Null. Scope is Item, Supplier or -1 when neither
                    // radio is set, and ScopeID is the product list, the supplier ID or "-1" to
                    // match. Any discount type other than DiscountOnAll is saved as
                    // DiscountOnLast, and ActiveTillStockLast and Tarteeb are always 0.
                    bulk.Exec($"INSERT INTO Offers (OfferName, DateFrom, DateTo, Branches, OfferScope, ScopeID, DiscountType, OfferDiscountPercent, OfferMinimumQuantity, LastPiecesCount, ActiveTillStockLast, Tarteeb, IsActive) " +
                        $"Values ('{offerName}', {(Date1.Year == 1 ? "Null" : $"'{Date1.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'")}, {(Date2.Year == 1 ? "Null" : $"'{Date2.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'")}, '{checkedList}', {(ProductRadio.IsChecked == true ? (int)Offers.OfferScopesEnum.Item : SupplierRadio.IsChecked == true ? (int)Offers.OfferScopesEnum.Supplier : -1)}, '{(ProductRadio.IsChecked == true ? products : SupplierRadio.IsChecked == true ? SupplierSelector._ID.ToString() : "-1")}', {(DiscountOnAllRadio.IsChecked == true ? (int)Offers.DiscountTypesEnum.DiscountOnAll : (int)Offers.DiscountTypesEnum.DiscountOnLast)}, {SqlNumber(DiscountPercent._Text)}, {SqlNumber(MinimumOfferQuantity._Text)}, {SqlNumber(LastQuantityToDiscount._Text)}, 0, 0, {(IsActiveCheck.IsChecked == true ? 1 : 0)})");
                }
                else
                {
                    // The update writes the same values as the insert to the row with ID _Id.
                    bulk.Exec($"Update Offers Set OfferName='{offerName}', DateFrom={(Date1.Year == 1 ? "Null" : $"'{Date1.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'")}, DateTo={(Date2.Year == 1 ? "Null" : $"'{Date2.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'")}, Branches='{checkedList}', OfferScope={(ProductRadio.IsChecked == true ? (int)Offers.OfferScopesEnum.Item : SupplierRadio.IsChecked == true ? (int)Offers.OfferScopesEnum.Supplier : -1)}, ScopeID='{(ProductRadio.IsChecked == true ? products : SupplierRadio.IsChecked == true ? SupplierSelector._ID.ToString() : "-1")}', DiscountType={(DiscountOnAllRadio.IsChecked == true ? (int)Offers.DiscountTypesEnum.DiscountOnAll : (int)Offers.DiscountTypesEnum.DiscountOnLast)}, OfferDiscountPercent={SqlNumber(DiscountPercent._Text)}, OfferMinimumQuantity={SqlNumber(MinimumOfferQuantity._Text)}, LastPiecesCount={SqlNumber(LastQuantityToDiscount._Text)}, ActiveTillStockLast=0, Tarteeb=0, IsActive={(IsActiveCheck.IsChecked == true ? 1 : 0)} Where ID={_Id}");
                }
                string lastErrorMessage = "";
                msg.PleasewaitShow((q) =>
                {
                    // This handler only records the error message; the completion lambda decides
                    // between showing it and closing.
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                    };
                    // The commit and the OffersLoader cache refresh are added to the same batch
                    // before it runs, so the cache is loaded after the offer is written.
                    bulk.Commit();
                    CacheHandler.RefreshCache(bulk, new[] { "OffersLoader" }, false);
                    bulk.Execute("", "*OffersLoader", false, false);
                }, (q) =>
                {
                    // The window closes only when no error message was recorded; otherwise it
                    // stays open with the user's input.
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                    else
                    {
                        this.Close();
                    }
                });
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reads codes from column A of the first worksheet, starting at row 1, and keeps those
        /// that ItemsLoader knows. The grid is rebuilt as the existing items, then the imported
        /// ones, then one empty entry row. For example, 2 items already in the grid and 3 codes
        /// with 1 unknown give 2 + 2 + 1 = 5 rows.
        /// </summary>
        private void ImportFromExcel_Click(object sender, RoutedEventArgs e)
        {
            var filedlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Excel Files|*.xlsx;*.xls",
                Title = "Select an Excel file",
                DefaultExt = ".xlsx",
                Multiselect = false
            };
            if (filedlg.ShowDialog() != true)
            {
                return;
            }
            try
            {
                // Load existing Excel file
                using (ExcelPackage package = new ExcelPackage(new System.IO.FileInfo(filedlg.FileName)))
                {
                    // Access the first worksheet
                    ExcelWorksheet worksheet = package.Workbook.Worksheets.FirstOrDefault();

                    // A workbook with no worksheet shows a message and leaves the grid as it was.
                    if (worksheet == null)
                    {
                        MessageBox.Show("No worksheet found in the Excel file.");
                        return;
                    }
                    int row = 1; // Start from beginning till end
                    List<string> codesList = new List<string>();
                    // Reading stops at the first empty cell in column A, so rows below a gap are
                    // not imported.
                    while (worksheet.Cells[row, 1].Value != null)
                    {
                        if (ItemsLoader.TryGetItem((worksheet.Cells[row, 1].Value).ToString(), false, out ItemClass ic))
                        {
                            // The ID and name are packed into one string with ":-:" as a separator
                            // and split again when the grid is filled.
                            codesList.Add($"{ic.ID}:-:{ic.Name}");
                        }
                        row++;
                    }
                    // When no code was recognised, the grid stays unchanged and no message is
                    // shown.
                    if (codesList.Count == 0)
                    {
                        return;
                    }
                    List<string> existingCodes = new List<string>();
                    // Existing rows with an ItemID are read before _Rows is changed, then written
                    // back first, in the same order.
                    for (int a = 0; a < ProductsGrid._Rows; a++)
                    {
                        if (!string.IsNullOrEmpty(ProductsGrid._GetCellValue(a, "ItemID")))
                        {
                            existingCodes.Add(ProductsGrid._GetCellValue(a, "ItemID") + ":-:" + ProductsGrid._GetCellValue(a, "ItemName"));
                        }
                    }
                    ProductsGrid._Rows = existingCodes.Count + codesList.Count + 1;
                    for (int a = 0; a < existingCodes.Count; a++)
                    {
                        var barItem = existingCodes[a].Split(new[] { ":-:" }, StringSplitOptions.None);
                        // The Barcode cell is filled with the item ID, the same value as the
                        // ItemID cell.
                        ProductsGrid._SetCellValue(a, "Barcode", barItem[0], false);
                        ProductsGrid._SetCellValue(a, "ItemName", barItem[1], false);
                        ProductsGrid._SetCellValue(a, "ItemID", barItem[0], false);
                        // The X block carries the item ID in Tag; clicking it deletes the row
                        // whose ItemID matches.
                        var delRowTxtBlk = new System.Windows.Controls.TextBlock()
                        {
                            Text = "X",
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Tag = barItem[0]
                        };
                        delRowTxtBlk.MouseUp += (s4, e4) =>
                        {
                            DeleteRowByItemID((s4 as System.Windows.Controls.TextBlock).Tag.ToString());
                        };
                        // Index 3 is the Delete column.
                        ProductsGrid._SetCellValue(a, 3, delRowTxtBlk);
                    }
                    for (int a = 0; a < codesList.Count; a++)
                    {
                        var barItem = codesList[a].Split(new[] { ":-:" }, StringSplitOptions.None);
                        ProductsGrid._SetCellValue(existingCodes.Count + a, "Barcode", barItem[0], false);
                        ProductsGrid._SetCellValue(existingCodes.Count + a, "ItemName", barItem[1], false);
                        ProductsGrid._SetCellValue(existingCodes.Count + a, "ItemID", barItem[0], false);
                        var delRowTxtBlk = new System.Windows.Controls.TextBlock()
                        {
                            Text = "X",
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Tag = barItem[0]
                        };
                        delRowTxtBlk.MouseUp += (s4, e4) =>
                        {
                            DeleteRowByItemID((s4 as System.Windows.Controls.TextBlock).Tag.ToString());
                        };
                        ProductsGrid._SetCellValue(existingCodes.Count + a, 3, delRowTxtBlk);
                    }
                    MessageBox.Show("done".Translate());
                    ProductsGrid.Focus();
                    // After the import, the edit box moves to the trailing empty row so entry can
                    // go on there.
                    ProductsGrid._MoveTextBox(ProductsGrid._Rows - 1, 0);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while opening or reading the file is shown as a message,
                // and the grid keeps whatever was written up to that point.
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the first row whose ItemID cell equals itemID and stops there.
        /// </summary>
        private void DeleteRowByItemID(string itemID)
        {
            for (int ii = 0; ii < ProductsGrid._Rows; ii++)
            {
                if (ProductsGrid._GetCellValue(ii, "ItemID") == itemID)
                {
                    ProductsGrid._DeleteRow(ii);
                    break;
                }
            }
        }

        /// <summary>
        /// Resets the grid to a single empty entry row and puts the edit box in its Barcode cell.
        /// </summary>
        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            ProductsGrid._SelectedRow = 0;
            ProductsGrid._Rows = 1;
            ProductsGrid._SetCellValue(0, "Barcode", "", false);
            ProductsGrid._SetCellValue(0, "ItemName", "", false);
            ProductsGrid._SetCellValue(0, "ItemID", "", false);
            ProductsGrid.Focus();
            ProductsGrid._MoveTextBox(0, 0);
        }

        private void ItemsReport_Click(object sender, RoutedEventArgs e)
        {
            // A single row is only the empty entry row, so there is nothing to report.
            if (ProductsGrid._Rows == 1)
            {
                return;
            }
            DataTable dt = new DataTable();
            dt.Columns.Add("ItemID", typeof(long));
            dt.Columns.Add("ItemName", typeof(string));

            // Rows with a null ItemID, such as the entry row, are skipped; ItemID is read as long,
            // matching the longInt type given to that column.
            foreach (var r in ProductsGrid._dataSource.AsEnumerable().Where(row => !row.IsNull("ItemID"))
                                    .Select(row => new { ItemID = row.Field<long>("ItemID"), ItemName = row.Field<string>("ItemName") }))
            {
                var nr = dt.NewRow();
                nr["ItemID"] = r.ItemID;
                nr["ItemName"] = r.ItemName;
                dt.Rows.Add(nr);
            }
            // The offer window is closed before the report is shown, and the report is titled with
            // the offer name.
            this.Close();
            IdeaReport report = new IdeaReport();
            report.ShowReport(new List<string>() { "Id", "Name" }, dt, OfferName._Text);
        }

        /// <summary>
        /// Acts only on Enter in the Barcode column. Empty text opens the item search dialog, and a
        /// chosen ID replaces the text. A known item fills ItemID, ItemName and an X delete cell;
        /// an unknown one sets cancel and returns.
        /// </summary>
        private void ProductsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            if ((ProductsGrid.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "Barcode")
            {
                if (text.Length == 0)
                {
                    IdeaSearchControle browser = new IdeaSearchControle
                    {
                        Owner = Application.Current.MainWindow,
                    };
                    browser.ShowDialog();
                    // A _SelectedID of 0 means no item was picked, so the text stays empty and the
                    // lookup below finds nothing.
                    if (browser._SelectedID != 0)
                    {
                        text = browser._SelectedID.ToString();
                        ProductsGrid._SetCellValue(rowID, "Barcode", text, false);
                    }
                }
                if (ItemsLoader.TryGetItem(text, false, out ItemClass ic, CheckStockAvailability: false))
                {
                    ProductsGrid._SetCellValue(rowID, "ItemID", ic.ID.ToString(), false);
                    ProductsGrid._SetCellValue(rowID, "ItemName", ic.Name, false);
                    // Here Tag holds ic.ID itself, so the click handler compares its ToString with
                    // the ItemID text.
                    var delRowTxtBlk = new System.Windows.Controls.TextBlock()
                    {
                        Text = "X",
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Tag = ic.ID
                    };
                    delRowTxtBlk.MouseUp += (s4, e4) =>
                    {
                        for (int ii = 0; ii < ProductsGrid._Rows; ii++)
                        {
                            if (ProductsGrid._GetCellValue(ii, "ItemID") == (s4 as System.Windows.Controls.TextBlock).Tag.ToString())
                            {
                                ProductsGrid._DeleteRow(ii);
                                break;
                            }
                        }
                    };
                    ProductsGrid._SetCellValue(rowID, 3, delRowTxtBlk);
                }
                else
                {
                    // cancel is set to report the unknown code back to the grid, and no cells are
                    // filled.
                    cancel = true;
                    return;
                }
            }
        }
    }
}
