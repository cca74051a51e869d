/*
 * Prepares item data for the tax authority's EGS registration as .xlsx workbooks, and records the
 * outcome back in the database. Two handlers query the database through IdeaBulkSql and wait
 * behind the shared IdeaMessage spinner. In the Results callback they split the rows into
 * workbooks of at most 1000 source rows each, saved in a chosen folder. The registration query
 * also fills ItemsGrid, whose rows SendToTaxAuthority_Click later writes to one chosen file.
 * UpdateProducsEGS_Click works the other way: it reads item codes from an uploaded sheet and sets
 * ETaxCode on each matched item, which removes those items from later registration exports.
 */
using Privemex.Framework;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Fly
{
    // RegisterEGS.xaml.cs
    // Window for registering items under the tax authority's EGS scheme: exports unregistered
    // items to .xlsx files, marks items listed in an uploaded .xlsx as registered, and
    // generates GS1 code usage .xlsx files.
    public partial class RegisterEGS : IdeaWindow
    {
        // Shared dialog/loading-spinner helper instance used by several button handlers.
        IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// Sets up the grid columns that LoadItemsButton_Click's query result is bound to. The grid
        /// starts empty, so SendToTaxAuthority_Click does nothing until that load has run.
        /// </summary>
        public RegisterEGS()
        {
            InitializeComponent();

            // UI column definitions for the items grid.
            ItemsGrid._AddColumn("id", "ID", 50, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("name", "Name", 200, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("description", "Description", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            ItemsGrid._AddColumn("GpcCode", "ETaxBrickCode", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.Loaded += (s, e) =>
            {
            };
        }

        /// <summary>
        /// Export items not yet registered (no '622%' GS1 reference and no ETaxCode) to one or
        /// more .xlsx files, 1000 source rows per file. Only items whose ETaxBrickCode has
        /// 8 digits are written.
        /// </summary>
        private void LoadItemsButton_Click(object sender, RoutedEventArgs e)
        {
            // The folder chosen here receives every chunk file. Cancelling, or an empty path, ends
            // the handler before any database work starts.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Select a folder";
                dialog.ShowNewFolderButton = true;
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // Capture into a local so the Action lambda below does not keep
                // referencing the using-block variable after ShowDialog/Dispose.
                string selectedPath = dialog.SelectedPath;
                if (selectedPath.Length == 0)
                {
                    return;
                }

                // Query all active items not already registered with the tax EGS system.
                IdeaBulkSql ib = new IdeaBulkSql(true, true, false, "", null);
                // The query is only queued by Get and runs at Execute inside the spinner callback.
                // If the connection cannot be opened, nothing happens and no message is shown.
                if (ib.OpenConnection(false))
                {
                    // Keeps items that have no cross-reference starting with 622 and a null or
                    // empty ETAXCode, and that appear in Work, have a LastSold value, or are
                    // service items. DISTINCT collapses the repeats that the joins to itemsWork
                    // and CrossRefrences can produce for one item.
                    ib.Get(@"SELECT DISTINCT i.id ID, i.name NAME, i.DESCRIPTION DESCRIPTION, c.ETaxBrickCode ETaxBrickCode " +
                            "FROM (Categories c INNER JOIN (itemsWork iw INNER join Items i ON iw.itemID=i.ID) ON c.id=i.form_id) LEFT JOIN CrossRefrences r ON i.ID = r.ItemID " +
                            "WHERE NOT EXISTS (SELECT 1 FROM CrossRefrences r2 WHERE r2.ItemID = i.ID AND r2.ref LIKE '622%') AND (i.ETAXCode IS NULL OR i.ETAXCode='') AND (i.id IN (SELECT DISTINCT Item_ID FROM Work) OR iw.LastSold IS NOT NULL OR i.ServiceItem=1)",
                           "", null, "", false, "", "", "");
                    // strError is shared by two callbacks: the Results handler writes the failure
                    // text, and the completion callback shows it once the wait ends.
                    string strError = "";
                    msg.PleasewaitShow(q =>
                    {
                        // Attached before Execute so it is in place when the result arrives. It
                        // both fills the grid and writes the workbooks, so a failed query leaves
                        // the grid unchanged and writes no files.
                        ib.Results += (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                strError = e1.Result.LastErrorMessage;
                                return;
                            }
                            Dispatcher.InvokeIfRequired(() => ItemsGrid._DataSource = e1.Result.Gets[0].Table); // the rows Send To Tax Authority writes
                            // With zero rows the grid is bound to the empty table, and no file is
                            // written or deleted.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                // Split into chunks of 1000 rows per workbook.
                                int rowsPerFile = 1000;
                                int firstRow;
                                int fileNumber;

                                fileNumber = 1;
                                // Example: 2,500 rows give three files, covering rows 0–999,
                                // 1000–1999 and 2000–2499. firstRow steps by rowsPerFile until it
                                // passes the row count.
                                for (firstRow = 0; firstRow < e1.Result.Gets[0].Table.Rows.Count; firstRow += rowsPerFile)
                                {
                                    // The file name is the master login, then the suffix and a
                                    // three-digit number, so the first file ends in
                                    // _EGS_Registeration_001.xlsx.
                                    FileInfo fi = new FileInfo(string.Format("{0}\\{1}_EGS_Registeration_{2:000}.xlsx", selectedPath, IdeaSettings.CloudUser.MasterLogin, fileNumber));
                                    // ExcelPackage on an existing file would load that workbook,
                                    // and adding a second DataEntry sheet would then fail, so an
                                    // old file is removed first.
                                    if (fi.Exists)
                                    {
                                        fi.Delete(); // overwrite behavior when file already exists
                                    }

                                    using (ExcelPackage pck = new ExcelPackage(fi))
                                    {
                                        //Create the worksheet
                                        ExcelWorksheet worksheet = pck.Workbook.Worksheets.Add("DataEntry");

                                        //Add the headers
                                        worksheet.Cells[1, 1].Value = "CodeType";
                                        worksheet.Cells[1, 2].Value = "ItemCode";
                                        worksheet.Cells[1, 3].Value = "CodeName";
                                        worksheet.Cells[1, 4].Value = "CodeName2Ar";
                                        worksheet.Cells[1, 5].Value = "Description";
                                        worksheet.Cells[1, 6].Value = "DescriptionAr";
                                        worksheet.Cells[1, 7].Value = "ActiveFrom";
                                        worksheet.Cells[1, 8].Value = "ActiveTo";
                                        worksheet.Cells[1, 9].Value = "GPCItemLinked";
                                        worksheet.Cells[1, 10].Value = "EGSRelatedCode";
                                        // Columns 7 and 8 receive DateTime values below, so this
                                        // format controls how ActiveFrom and ActiveTo display.
                                        worksheet.Column(7).Style.Numberformat.Format = "dd/mm/yyyy";
                                        worksheet.Column(8).Style.Numberformat.Format = "dd/mm/yyyy";

                                        // Left alignment is set on whole columns. Row 1 is
                                        // restyled to CenterContinuous further down, and that cell
                                        // style is what the header shows.
                                        for (int icol = 1; icol <= 10; icol++)
                                        {
                                            worksheet.Column(icol).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                                        }

                                        // Write the chunked slice of source rows (8-digit ETaxBrickCode only).
                                        int row = 2;
                                        // row counts written lines separately from i, so skipped
                                        // source rows leave no gap. A chunk whose rows all fail
                                        // the length test still produces a file holding only the
                                        // header.
                                        for (int i = firstRow; i < firstRow + rowsPerFile; i++)
                                        {
                                            // Only the last chunk can run past the table's end.
                                            // There the loop stops early, e.g. at i = 2500 in the
                                            // example above.
                                            if (i >= e1.Result.Gets[0].Table.Rows.Count)
                                            {
                                                break;
                                            }
                                            DataRow dr = e1.Result.Gets[0].Table.Rows[i];
                                            // The test is on string length, so any 8-character
                                            // value passes. A null brick code converts to an empty
                                            // string and is skipped. Columns 6 and 10 are never
                                            // filled.
                                            if (dr["ETaxBrickCode"].ToString().Length == 8)
                                            {
                                                worksheet.Cells[row, 1].Value = "EGS";
                                                worksheet.Cells[row, 2].Value = dr["ID"].ToString();
                                                worksheet.Cells[row, 3].Value = dr["NAME"].ToString();
                                                // CodeName2Ar repeats the same name, because the
                                                // query selects no second name.
                                                worksheet.Cells[row, 4].Value = dr["NAME"].ToString();
                                                worksheet.Cells[row, 5].Value = dr["DESCRIPTION"].ToString();
                                                // ActiveFrom is 1 January of the year the export
                                                // runs. ActiveTo is a constant.
                                                worksheet.Cells[row, 7].Value = new DateTime(DateTime.Now.Year, 1, 1);
                                                worksheet.Cells[row, 8].Value = new DateTime(2099, 1, 1);
                                                worksheet.Cells[row, 9].Value = dr["ETaxBrickCode"].ToString();
                                                row++;
                                            }
                                        }

                                        // Styles the ten header cells as white bold text on a dark
                                        // blue fill.
                                        using (ExcelRange rng = worksheet.Cells[1, 1, 1, 10])
                                        {
                                            rng.Style.Font.Bold = true;
                                            rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                            rng.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
                                            rng.Style.Fill.BackgroundColor.SetColor(Color.DarkBlue);
                                            rng.Style.Font.Color.SetColor(Color.White);
                                        }

                                        // Puts filter drop-downs on the header row across all ten
                                        // columns.
                                        worksheet.Cells[1, 1, 1, 10].AutoFilter = true;

                                        // Fits every column to its content, headers included, with
                                        // no minimum width.
                                        worksheet.Cells.AutoFitColumns(0);

                                        // Writes the package to fi. The using block disposes it
                                        // before the next chunk's file is created.
                                        pck.Save();
                                    }
                                    // Numbers follow chunk order, so files from an earlier, larger
                                    // export remain on disk if the new export needs fewer files.
                                    fileNumber++;
                                }
                            }
                        };
                        ib.Execute("", "", false, true, false, null, "", 0, true);
                    }, q =>
                    {
                        // Runs after the work callback. It reports only the query failure text
                        // captured by the Results handler.
                        if (strError.Length > 0)
                        {
                            System.Windows.MessageBox.Show(strError);
                        }
                    });
                }
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Save the currently loaded ItemsGrid rows to a single .xlsx file in the EGS registration
        /// format. Unlike LoadItemsButton_Click this writes a single fixed file (no row limit)
        /// using the rows already displayed in the grid.
        /// </summary>
        private void SendToTaxAuthority_Click(object sender, RoutedEventArgs e)
        {
            // _Rows stays 0 until LoadItemsButton_Click binds a non-empty result, so an unloaded
            // window exits here before any dialog opens.
            if (ItemsGrid._Rows == 0)
            {
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xlsx";
            dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            // The chosen path is captured before the spinner starts. A local IdeaMessage is used
            // here rather than the shared field.
            string path = dlg.FileName;
            IdeaMessage msg = new IdeaMessage();
            msg.PleasewaitShow(q =>
            {
                FileInfo fi = new FileInfo(path);
                // Deleted for the same reason as in the chunked export: a loaded workbook would
                // already hold a DataEntry sheet.
                if (fi.Exists)
                {
                    fi.Delete(); // overwrite behavior when file already exists
                }

                using (ExcelPackage pck = new ExcelPackage(fi))
                {
                    //Create the worksheet
                    ExcelWorksheet worksheet = pck.Workbook.Worksheets.Add("DataEntry");

                    //Add the headers
                    worksheet.Cells[1, 1].Value = "CodeType";
                    worksheet.Cells[1, 2].Value = "ItemCode";
                    worksheet.Cells[1, 3].Value = "CodeName";
                    worksheet.Cells[1, 4].Value = "CodeName2Ar";
                    worksheet.Cells[1, 5].Value = "Description";
                    worksheet.Cells[1, 6].Value = "DescriptionAr";
                    worksheet.Cells[1, 7].Value = "ActiveFrom";
                    worksheet.Cells[1, 8].Value = "ActiveTo";
                    worksheet.Cells[1, 9].Value = "GPCItemLinked";
                    worksheet.Cells[1, 10].Value = "EGSRelatedCode";
                    worksheet.Column(7).Style.Numberformat.Format = "dd/mm/yyyy";
                    worksheet.Column(8).Style.Numberformat.Format = "dd/mm/yyyy";

                    for (int icol = 1; icol <= 10; icol++)
                    {
                        worksheet.Column(icol).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    }

                    int row = 2;
                    // Unlike the chunked export, every grid row goes into one sheet with no
                    // 1000-row split. Cells are read by column name through _GetCellValue, and the
                    // same 8-character rule on ETaxBrickCode applies.
                    for (int i = 0; i < ItemsGrid._Rows; i++)
                    {
                        if (ItemsGrid._GetCellValue(i, "ETaxBrickCode").Length == 8)
                        {
                            worksheet.Cells[row, 1].Value = "EGS";
                            worksheet.Cells[row, 2].Value = ItemsGrid._GetCellValue(i, "ID");
                            worksheet.Cells[row, 3].Value = ItemsGrid._GetCellValue(i, "Name");
                            worksheet.Cells[row, 4].Value = ItemsGrid._GetCellValue(i, "Name");
                            worksheet.Cells[row, 5].Value = ItemsGrid._GetCellValue(i, "Description");
                            worksheet.Cells[row, 7].Value = new DateTime(DateTime.Now.Year, 1, 1);
                            worksheet.Cells[row, 8].Value = new DateTime(2099, 1, 1);
                            worksheet.Cells[row, 9].Value = ItemsGrid._GetCellValue(i, "ETaxBrickCode");
                            row++;
                        }
                    }

                    using (ExcelRange rng = worksheet.Cells[1, 1, 1, 10])
                    {
                        rng.Style.Font.Bold = true;
                        rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        rng.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
                        rng.Style.Fill.BackgroundColor.SetColor(Color.DarkBlue);
                        rng.Style.Font.Color.SetColor(Color.White);
                    }

                    worksheet.Cells[1, 1, 1, 10].AutoFilter = true;

                    worksheet.Cells.AutoFitColumns(0);

                    pck.Save();
                }
            }, q =>
            {
            });
        }


        /// <summary>
        /// Read item codes from column 2 of an uploaded .xlsx and mark each matching item as
        /// registered by copying its own ID into ETaxCode.
        /// </summary>
        private void UpdateProducsEGS_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Excel Files|*.xlsx;*.xls",
                Title = "Select an Excel file",
                DefaultExt = ".xlsx",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }

            // An exception from opening or reading the file, or from item lookup, is caught below
            // and shown as a message box before any update is queued.
            try
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(openFileDialog.FileName)))
                {
                    // Use the first worksheet in the file.
                    ExcelWorksheet worksheet = package.Workbook.Worksheets.FirstOrDefault();
                    if (worksheet == null)
                    {
                        System.Windows.MessageBox.Show("No worksheet found in the Excel file.");
                        return;
                    }

                    // Reading starts at row 1, so a header cell is looked up like any code and
                    // counts only if it resolves to an item. The loop stops at the first empty
                    // cell in column 2, so rows after a blank are ignored.
                    int rowIndex = 1;
                    string itemIds = "";

                    // Read column 2 (item code) of each row until the first empty cell, building a
                    // comma-joined list of matching item IDs for the bulk-update statement.
                    while (worksheet.Cells[rowIndex, 2].Value != null)
                    {
                        ItemClass item;
                        // Codes that TryGetItem cannot resolve are skipped silently. Column 2 is
                        // where both exports write the item code.
                        if (ItemsLoader.TryGetItem(worksheet.Cells[rowIndex, 2].Value.ToString(), false, out item, false, false, 0, false, false, false))
                        {
                            // Example: items 12 and 34 give "12,34,". A code that appears twice
                            // adds its ID twice, which the IN list still matches once.
                            itemIds = $"{itemIds}{item.ID},";
                        }
                        rowIndex++;
                    }

                    // No resolved items means no update and no message.
                    if (itemIds.Length == 0)
                    {
                        return;
                    }

                    // Remove trailing comma
                    itemIds = itemIds.Substring(0, itemIds.Length - 1);

                    // Copy each matched item's own ID into ETaxCode in one statement.
                    IdeaBulkSql ib = new IdeaBulkSql(true, true, true, "", null);
                    if (ib.OpenConnection(false))
                    {
                        // Setting ETaxCode to the item's own ID makes the item fail the ETAXCode
                        // IS NULL OR empty test in LoadItemsButton_Click's query, so it drops out
                        // of later registration exports.
                        ib.Exec($"Update Items Set ETaxCode=ID Where ID IN ({itemIds})", "", "");
                        string strError = "";
                        // The same shared-strError pattern as the exports: the handler records a
                        // failure, and the completion callback displays it.
                        msg.PleasewaitShow(q =>
                        {
                            ib.Results += (s1, e1) =>
                            {
                                if (!e1.Result.IsSuccessful)
                                {
                                    strError = e1.Result.LastErrorMessage;
                                    return;
                                }
                            };
                            ib.Execute();
                        }, q =>
                        {
                            if (strError.Length > 0)
                            {
                                System.Windows.MessageBox.Show(strError);
                            }
                        });
                        // The translated "done" message is shown only when strError is empty at
                        // this point.
                        if (strError.Length == 0)
                        {
                            new IdeaMessage().MessageBox(Privemex.Framework.TranslateExtension.Translate("done"), 10);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show($"Error: {exp.Message}");
            }
        }

        /// <summary>
        /// Generate .xlsx files (1000 rows max per file) of items carrying a GS1 code
        /// (ref LIKE '622%'), using the CodeType/ItemCode/Comment columns.
        /// </summary>
        private void GenerateCodesUsageExcelFiles_Click(object sender, RoutedEventArgs e)
        {
            // As in the registration export, cancelling or an empty path ends the handler before
            // any database work.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "Select a folder";
                dialog.ShowNewFolderButton = true;
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // Capture into a local so the Action lambda below does not keep
                // referencing the using-block variable after ShowDialog/Dispose.
                string selectedPath = dialog.SelectedPath;
                if (selectedPath.Length == 0)
                {
                    return;
                }

                // Query all GS1-referenced items.
                IdeaBulkSql ib = new IdeaBulkSql(true, true, false, "", null);
                if (ib.OpenConnection(false))
                {
                    // Each cross-reference starting with 622 yields one row, so an item with
                    // several such refs appears several times. Unlike the registration query,
                    // there is no DISTINCT and no activity filter.
                    ib.Get(@"SELECT Items.id, name, ref FROM items INNER join CrossRefrences ON items.ID=CrossRefrences.itemID WHERE ref LIKE '622%'", "", null, "", false, "", "", "");
                    string strError = "";
                    msg.PleasewaitShow(q =>
                    {
                        ib.Results += (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                strError = e1.Result.LastErrorMessage;
                                return;
                            }
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                // Split into chunks of 1000 rows per workbook.
                                int rowsPerFile = 1000;
                                int firstRow;
                                int fileNumber;

                                fileNumber = 1;
                                for (firstRow = 0; firstRow < e1.Result.Gets[0].Table.Rows.Count; firstRow += rowsPerFile)
                                {
                                    // Numbers use two digits here, e.g. _GS1_Usage_01.xlsx. File
                                    // 100 widens to _100.
                                    FileInfo fi = new FileInfo(string.Format("{0}\\{1}_GS1_Usage_{2:00}.xlsx", selectedPath, IdeaSettings.CloudUser.MasterLogin, fileNumber));
                                    if (fi.Exists)
                                    {
                                        fi.Delete(); // overwrite behavior when file already exists
                                    }

                                    using (ExcelPackage pck = new ExcelPackage(fi))
                                    {
                                        //Create the worksheet
                                        ExcelWorksheet worksheet = pck.Workbook.Worksheets.Add("DataEntry");

                                        //Add the headers
                                        worksheet.Cells[1, 1].Value = "CodeType";
                                        worksheet.Cells[1, 2].Value = "ItemCode";
                                        worksheet.Cells[1, 3].Value = "Comment";

                                        for (int icol = 1; icol <= 3; icol++)
                                        {
                                            worksheet.Column(icol).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                                        }

                                        // Write the 'ref' column (GS1 code) to the ItemCode field.
                                        int row = 2;
                                        // No row is filtered out, so every file except the last
                                        // holds exactly 1000 data rows.
                                        for (int i = firstRow; i < firstRow + rowsPerFile; i++)
                                        {
                                            if (i >= e1.Result.Gets[0].Table.Rows.Count)
                                            {
                                                break;
                                            }
                                            DataRow dr = e1.Result.Gets[0].Table.Rows[i];

                                            worksheet.Cells[row, 1].Value = "GS1";
                                            // ItemCode holds the cross-reference code rather than
                                            // the item ID, and Comment holds the item name.
                                            worksheet.Cells[row, 2].Value = dr["ref"].ToString();
                                            worksheet.Cells[row, 3].Value = dr["name"].ToString();
                                            row++;
                                        }

                                        // Header styling matches the registration files but covers
                                        // only the three columns used here.
                                        using (ExcelRange rng = worksheet.Cells[1, 1, 1, 3])
                                        {
                                            rng.Style.Font.Bold = true;
                                            rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                            rng.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
                                            rng.Style.Fill.BackgroundColor.SetColor(Color.DarkBlue);
                                            rng.Style.Font.Color.SetColor(Color.White);
                                        }

                                        worksheet.Cells[1, 1, 1, 3].AutoFilter = true;

                                        worksheet.Cells.AutoFitColumns(0);

                                        pck.Save();
                                    }
                                    fileNumber++;
                                }
                            }
                        };
                        // Runs the queued Get, which fires the Results handler above that writes
                        // the files.
                        ib.Execute("", "", false, true, false, null, "", 0, true);
                    }, q =>
                    {
                        // Shows the failure text recorded by the Results handler, if any. A
                        // successful run ends silently.
                        if (strError.Length > 0)
                        {
                            System.Windows.MessageBox.Show(strError);
                        }
                    });
                }
            }
        }
    }
}
