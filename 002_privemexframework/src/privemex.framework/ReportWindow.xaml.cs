/*
 * Shows a DataTable as an interactive report in an MDI child window, with a one-row totals grid
 * kept under the main grid. Callers set DataTable and HeaderCaptions before the window loads. Load
 * then turns the captions and column types into grid columns and copies the table into
 * OriginalDataTable. Every filter, column delete and duplicate merge rewrites OriginalDataTable
 * while WorkableDataTable is left unchanged, so Restore can rebuild the view from it. After each
 * change, populateTotal rebuilds the totals grid and checkDataForChart decides whether a chart can
 * be drawn. The current view can be exported to Excel, printed from a template, charted, or copied
 * to the clipboard as JSON.
 */
using Privemex.Framework;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Privemex.Framework
{
    public partial class ReportWindow : IdeaMdiChild
    {
        /// <summary>
        /// Shared message helper. Only CreateExcelFile uses it; the other handlers build their own
        /// local IdeaMessage.
        /// </summary>
        private IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// Attached flag that marks a grid column as summed in the totals row. It is registered
        /// with IdeaTextColumn as owner and defaults to false. Load sets it from a "*" in the
        /// caption, and RemoveDuplicates and populateTotal read it.
        /// </summary>
        public static readonly DependencyProperty TotalProperty = DependencyProperty.RegisterAttached("Total", typeof(bool), typeof(IdeaTextColumn), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Attached property holding each grid column's source DataType. Load sets it per column,
        /// and it defaults to string.
        /// </summary>
        public static readonly DependencyProperty DataTypeProperty = DependencyProperty.RegisterAttached("DataType", typeof(Type), typeof(IdeaTextColumn), new FrameworkPropertyMetadata(typeof(string)));

        /// <summary>
        /// When true, Load turns on the grid's automatic column sizing after it has filled the
        /// grid.
        /// </summary>
        public bool AutoSize { get; set; }
        /// <summary>
        /// Write-only input. No code in this class changes the table given here, so Load can always
        /// rebuild the full view from it.
        /// </summary>
        public DataTable DataTable { set => WorkableDataTable = value; }
        private DataTable WorkableDataTable;
        /// <summary>
        /// The working copy shown in the grid. Filters, column deletion and duplicate merging
        /// replace or change it, and Load resets it from WorkableDataTable.
        /// </summary>
        private DataTable OriginalDataTable;
        /// <summary>
        /// Captions matched by position to the table's columns. A "*" marks a totalled column and a
        /// "#" marks a highlighted one; Load strips both marks from the shown header. The list must
        /// not hold more entries than the table has columns.
        /// </summary>
        public System.Collections.Generic.List<string> HeaderCaptions { set => mHeaderCaptions = value; }
        private System.Collections.Generic.List<string> mHeaderCaptions;

        public static readonly DependencyProperty HeaderTitleProperty = DependencyProperty.Register("HeaderTitle", typeof(string), typeof(ReportWindow), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// The setter also copies the value into the window Title. WPF bindings and XAML set the
        /// dependency property directly, so Title only follows when this CLR setter is used.
        /// </summary>
        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set { SetValue(HeaderTitleProperty, value); Title = value; } }


        public static readonly DependencyProperty SubHeaderTitleProperty = DependencyProperty.Register("SubHeaderTitle", typeof(string), typeof(ReportWindow), new UIPropertyMetadata(string.Empty));
        public string SubHeaderTitle { get => (string)GetValue(SubHeaderTitleProperty); set => SetValue(SubHeaderTitleProperty, value); }


        /// <summary>
        /// With single selection by cell or row header, the handlers can treat SelectedCells[0] as
        /// the one chosen cell. Building the grid is deferred to the Loaded event, so DataTable and
        /// HeaderCaptions can be set after construction.
        /// </summary>
        public ReportWindow()
        {
            InitializeComponent();
            ReportDataGrid.SelectionMode = DataGridSelectionMode.Single;
            ReportDataGrid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
            Loaded += ReportDataGrid_Loaded;
        }

        /// <summary>
        /// Builds the grid, then disables both Excel commands when checkExcel finds no Excel
        /// registration. Last, it zeroes the margin of the grid's items presenter; any failure in
        /// that visual-tree lookup is ignored.
        /// </summary>
        private void ReportDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
            if (!checkExcel())
            {
                ToExcelCommand.IsEnabled = false;
                SaveToExcelCommand.IsEnabled = false;
            }
            try
            {
                ScrollViewer x = FindVisualChild<ScrollViewer>(this.ReportDataGrid);
                if (x != null)
                {
                    ((ItemsPresenter)x.Content).Margin = new Thickness(0, 0, 0, 0);
                }
            }
            catch { }
        }
        /// <summary>
        /// Rebuilding from WorkableDataTable discards every filter, deleted column and merge
        /// applied so far to OriginalDataTable.
        /// </summary>
        private void RestoreCommand_Click(object sender, RoutedEventArgs e)
        {
            Load();
        }

        /// <summary>
        /// Lets the user build a where clause over the shown columns and narrows OriginalDataTable
        /// to the rows that match. If nothing matches, the data is left as it is and a message is
        /// shown.
        /// </summary>
        private void AdvancedFilterCommand_Click(object sender, RoutedEventArgs e)
        {

            var columns = new System.Collections.Generic.List<ColumnInfo>();

            foreach (IdeaTextColumn item in this.ReportDataGrid.Columns)
            {
                // Binding paths are stored in brackets, e.g. "[Amount]"; removing the brackets
                // gives the DataTable column name.
                var itemName = ((Binding)item.Binding).Path.Path.Replace("[", "").Replace("]", "");
                // The HighLight column is left out of the filter choices.
                if (item.Title.CompareTo("HighLight") != 0)
                    columns.Add(new ColumnInfo() { Caption = item.Title, Name = itemName, DataType = this.OriginalDataTable.Columns[itemName].DataType });
            }

            // ShowDialog blocks until the dialog closes. An empty whereClause, such as after a
            // cancel, leaves the data unchanged.
            var af = new ReportAdvancedFilterWindow();
            af.columns = columns;
            af.ShowDialog();
            if (!string.IsNullOrEmpty(af.whereClause))
            {
                // The clause is tested first, so an empty result never reaches CopyToDataTable,
                // which throws on a row set with no rows.
                if (OriginalDataTable.Select(af.whereClause).Count() != 0)
                {
                    var msg = new IdeaMessage();
                    msg.PleasewaitShow((w) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The clause is evaluated again on the dispatcher and the result
                            // replaces the working table, so later filters narrow this result
                            // further.
                            OriginalDataTable = OriginalDataTable.Select(af.whereClause).CopyToDataTable();

                            this.ReportDataGrid._DataSource = OriginalDataTable;
                            this.ReportDataGrid.CanUserResizeColumns = true;
                            // Sorting stays off after each rebind, as it does in Load.
                            this.ReportDataGrid.CanUserSortColumns = false;
                            populateTotal();
                        }));
                    }, (w) => { });
                }
                else
                    MessageBox.Show("There is no data");
            }

        }

        /// <summary>
        /// Keeps only the rows whose value, in the selected cell's column, equals that cell's
        /// value. Example: selecting O'Neil in column Name builds the filter Name='O''Neil', with
        /// single quotes doubled as DataTable expression syntax requires.
        /// </summary>
        private void CellIncludeCommand_Click(object sender, RoutedEventArgs e)
        {
            var msg = new IdeaMessage();
            msg.PleasewaitShow((w) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Both guards run inside the queued action, so they test the grid as it is
                    // when the dispatcher gets to it.
                    if (this.ReportDataGrid.Items.Count == 0) return;
                    if (this.ReportDataGrid.SelectedCells.Count == 0) return;

                    var binding = (Binding)((System.Windows.Controls.DataGridBoundColumn)(this.ReportDataGrid.SelectedCells[0]).Column).Binding;

                    var data = ((System.Data.DataRowView)(this.ReportDataGrid.SelectedCells[0]).Item)[binding.Path.Path];

                    // The value is quoted as text whatever the column's type.
                    var filter = binding.Path.Path + "='" + data.ToString().Replace("'", "''") + "'";

                    // DBNull.Value prints as an empty string, so a null cell, or an empty text,
                    // turns the filter into an IS NULL test.
                    if (data.ToString().Length == 0)
                        filter = binding.Path.Path + " IS NULL";

                    DataRow[] dataRow;
                    // An expression the DataTable cannot evaluate ends the command with the data
                    // unchanged.
                    try
                    {
                        dataRow = this.OriginalDataTable.Select(filter);
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    // CopyToDataTable throws on an empty row set. An empty match therefore clears
                    // the rows instead, which keeps the columns for the grid and the totals row.
                    if (dataRow.Any())
                        OriginalDataTable = dataRow.CopyToDataTable();
                    else
                        OriginalDataTable.Rows.Clear();

                    this.ReportDataGrid._DataSource = OriginalDataTable;
                    this.ReportDataGrid.CanUserResizeColumns = true;
                    this.ReportDataGrid.CanUserSortColumns = false;
                    // When rows are left, the first cell becomes current so keyboard navigation
                    // starts at the top.
                    if (this.ReportDataGrid._DataSource.Rows.Count > 0)
                    {
                        this.ReportDataGrid._SelectedRow = 0;
                        this.ReportDataGrid._SelectedColumn = 0;
                        this.ReportDataGrid.SelectedIndex = this.ReportDataGrid._SelectedRow;
                        this.ReportDataGrid.CurrentCell = new DataGridCellInfo(this.ReportDataGrid.Items[this.ReportDataGrid._SelectedRow], this.ReportDataGrid.Columns[this.ReportDataGrid._SelectedColumn]);
                    }
                    populateTotal();
                }));
            }, (w) => { });
            this.ReportDataGrid.Focus();
        }

        /// <summary>
        /// The reverse of CellIncludeCommand_Click: keeps the rows whose value differs from the
        /// selected cell. Example: selecting Paid in Status gives Status&lt;&gt;'Paid' OR Status IS
        /// NULL. The extra IS NULL keeps null rows, which the comparison alone would not match. An
        /// empty cell keeps only non-null rows.
        /// </summary>
        private void CellExcludeCommand_Click(object sender, RoutedEventArgs e)
        {
            var msg = new IdeaMessage();
            msg.PleasewaitShow((w) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.ReportDataGrid.Items.Count == 0) return;
                    if (this.ReportDataGrid.SelectedCells.Count == 0) return;

                    var binding = (Binding)((DataGridBoundColumn)(this.ReportDataGrid.SelectedCells[0]).Column).Binding;

                    var data = ((DataRowView)(this.ReportDataGrid.SelectedCells[0]).Item)[binding.Path.Path];

                    var filter = binding.Path.Path + "<>'" + data.ToString().Replace("'", "''") + "' OR " + binding.Path.Path + " IS NULL";

                    if (data.ToString().Length == 0)
                        filter = binding.Path.Path + " IS NOT NULL";

                    var dataRow = this.OriginalDataTable.Select(filter);

                    if (dataRow.Any())
                        OriginalDataTable = dataRow.CopyToDataTable();
                    else
                        OriginalDataTable.Rows.Clear();

                    this.ReportDataGrid._DataSource = OriginalDataTable;
                    this.ReportDataGrid.CanUserResizeColumns = true;
                    this.ReportDataGrid.CanUserSortColumns = false;
                    if (this.ReportDataGrid._DataSource.Rows.Count > 0)
                    {
                        this.ReportDataGrid._SelectedRow = 0;
                        this.ReportDataGrid._SelectedColumn = 0;
                        this.ReportDataGrid.SelectedIndex = this.ReportDataGrid._SelectedRow;
                        this.ReportDataGrid.CurrentCell = new DataGridCellInfo(this.ReportDataGrid.Items[this.ReportDataGrid._SelectedRow], this.ReportDataGrid.Columns[this.ReportDataGrid._SelectedColumn]);
                    }
                    populateTotal();
                }));
            }, (w) => { });
            this.ReportDataGrid.Focus();
        }
        /// <summary>
        /// Removes the selected column from the grid, from OriginalDataTable and from the grid's
        /// data source, then refreshes chart availability and the totals.
        /// </summary>
        private void DeleteColumnCommand_Click(object sender, RoutedEventArgs e)
        {
            if (ReportDataGrid.Columns.Count <= 2) // no delete if there are only 2 columns
                return;
            if (this.ReportDataGrid.SelectedCells.Count == 0)
                return;

            // The pointer is read before removal, because removing a column shifts the later
            // columns left.
            var oldColIndex = this.ReportDataGrid._SelectedColumn;
            var colData = (DataGridBoundColumn)(this.ReportDataGrid.SelectedCells[0]).Column;
            this.ReportDataGrid.Columns.Remove(colData);
            var colName = ((Binding)colData.Binding).Path.Path.Replace("[", "").Replace("]", "");
            OriginalDataTable.Columns.Remove(colName);
            // _DataSource loses the column too, so the exports and the totals stop reading it. The
            // selection pointer then stays where it was if it is before the new last column;
            // otherwise it moves to the column before the last. Example: with five columns,
            // deleting index 3 leaves four; 3 < 3 fails, so the pointer becomes 2.
            ReportDataGrid._DataSource.Columns.Remove(colName);

            //recalculate pointer selectedcolumn
            if (oldColIndex < this.ReportDataGrid.Columns.Count - 1)
                this.ReportDataGrid._SelectedColumn = oldColIndex;
            else
                this.ReportDataGrid._SelectedColumn = this.ReportDataGrid.Columns.Count - 2;

            checkDataForChart();
            populateTotal();
            this.ReportDataGrid.Focus();
        }
        /// <summary>
        /// Writes the grid to a new .xlsx file with EPPlus inside the please-wait window. The file
        /// has one sheet, "General", with captions in row 1 and data from row 2. Every loop skips
        /// the last grid column. Each column's number format comes from the _DataSource column at
        /// the same index and its alignment from the grid column, so both must be in the same
        /// order.
        /// </summary>
        private void SaveToExcelFile(string fileName)
        {
            var msg = new IdeaMessage();
            msg.PleasewaitShow((q) =>
            {
                var file = new System.IO.FileInfo(fileName);

                // Deleting the file first makes EPPlus start a new workbook rather than load the
                // old one.
                if (file.Exists)
                    file.Delete();

                using (var pck = new OfficeOpenXml.ExcelPackage(file))
                {
                    // A single sheet named "General" holds the header row and every data row.
                    var ws = pck.Workbook.Worksheets.Add("General");

                    for (int c = 0; c < ReportDataGrid.Columns.Count - 1; c++)
                    {
                        ws.Cells[1, c + 1].Value = (((IdeaTextColumn)ReportDataGrid.Columns[c]).Title);
                        // Type names are compared as strings, so Single, Decimal, Int16 and dates
                        // all fall through to the text format.
                        var colType = this.ReportDataGrid._DataSource.Columns[c].DataType.Name;
                        switch (colType)
                        {
                            case "Double":
                                ws.Column(c + 1).Style.Numberformat.Format = "#,##0.00";  //if the data type is double just show 123123234112.00 ignore currency
                                break;

                            case "Int32":
                            case "Int64":
                                ws.Column(c + 1).Style.Numberformat.Format = "0";  //if the data type is int just show 123123234112, we don't want to convert it to text otherwise EXCEL will show a warning
                                break;

                            default:
                                ws.Column(c + 1).Style.Numberformat.Format = "@";  //anything else just show the text
                                break;
                        }

                        var textAlign = ((IdeaTextColumn)ReportDataGrid.Columns[c]).Alignment;
                        switch (textAlign)
                        {
                            case TextAlignment.Right:
                                ws.Column(c + 1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                break;
                            case TextAlignment.Center:
                                ws.Column(c + 1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                break;
                            default:
                                ws.Column(c + 1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                                break;
                        }
                    }

                    // Values are read back as shown text through _GetCellValue and converted
                    // again. Empty numeric cells are left blank rather than written as zero.
                    for (int r = 0; r < ReportDataGrid._Rows; r++)
                    {
                        for (int c = 0; c < ReportDataGrid.Columns.Count - 1; c++)
                        {
                            var colType = this.ReportDataGrid._DataSource.Columns[c].DataType.Name;
                            switch (colType)
                            {
                                case "Double":
                                    if (ReportDataGrid._GetCellValue(r, c).Length > 0)
                                        ws.Cells[r + 2, c + 1].Value = ReportDataGrid._GetCellValue(r, c).ToDouble();  //if the data type is double just show 123123234112.00 ignore currency
                                    break;

                                case "Int32":
                                case "Int64":
                                    if (ReportDataGrid._GetCellValue(r, c).Length > 0)
                                        ws.Cells[r + 2, c + 1].Value = ReportDataGrid._GetCellValue(r, c).ToInt();  //if the data type is int just show 123123234112, we don't want to convert it to text otherwise EXCEL will show a warning
                                    break;

                                default:
                                    // Text columns whose values pass IsNumeric are stored as
                                    // numbers; anything else is stored as text.
                                    if (ReportDataGrid._GetCellValue(r, c).IsNumeric())
                                        ws.Cells[r + 2, c + 1].Value = ReportDataGrid._GetCellValue(r, c).ToDouble();  //if the data type is double just show 123123234112.00 ignore currency
                                    else
                                        ws.Cells[r + 2, c + 1].Value = ReportDataGrid._GetCellValue(r, c).ToString();  //anything else just show the text
                                    break;
                            }
                        }
                    }

                    using (var range = ws.Cells[1, 1, 1, ReportDataGrid.Columns.Count - 1]) //We can't be greedy here, we need to use the columns count otherwise it will slow down usability
                    {
                        range.Style.Font.Bold = true;
                        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        range.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
                        range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.DarkBlue);
                        range.Style.Font.Color.SetColor(System.Drawing.Color.White);
                    }
                    ws.Cells[1, 1, 1, ReportDataGrid.Columns.Count - 1].AutoFilter = true; //Also only apply the autofilter to the columns we need, lets now be greedy below row 1
                    ws.Cells.AutoFitColumns(0);  //Autofit columns for all cells
                    pck.Save();
                }
            }, (q) => { });
        }
        /// <summary>
        /// Exports to a uniquely named file in the temp folder, then opens it with the program the
        /// shell associates with .xlsx.
        /// </summary>
        private void ToExcelCommand_Click(object sender, RoutedEventArgs e)
        {
            string fileName = Engines.GetTempFolder + Engines.GetGuidShort() + ".xlsx";
            SaveToExcelFile(fileName);
            Process.Start(fileName);
        }

        /// <summary>
        /// Lets the user pick a path; cancelling the dialog writes nothing.
        /// </summary>
        private void SaveToExcelCommand_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".xlsx",
                Filter = "Excel Files (*.xlsx)|*.xlsx"
            };

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                SaveToExcelFile(dlg.FileName);
            }
        }

        /// <summary>
        /// Prints the report grid and the totals grid through the Main and ReportFooter sections of
        /// ReportTemplate.tml. The placeholders &lt;name&gt;, &lt;date&gt; and &lt;reportTitle&gt;
        /// are filled from the two titles and the current local time.
        /// </summary>
        private void PrintCommand_Click(object sender, RoutedEventArgs e)
        {
            var win = new PrintWindow(ReportDataGrid, totalDG);
            win.Include("ReportTemplate.tml", "Main");
            win.Include("ReportTemplate.tml", "ReportFooter");
            win.SingleData("<name>", HeaderTitle);
            win.SingleData("<date>", DateTime.Now.ToString());
            win.SingleData("<reportTitle>", SubHeaderTitle);
            win.ShowDialog();
        }

        /// <summary>
        /// Collapses OriginalDataTable to one row per distinct value of the selected column. Each
        /// total column is summed per group and every other column is dropped. Example: rows
        /// (A,10), (A,5), (B,3), with the second column marked "*", become (A,15) and (B,3).
        /// </summary>
        private void RemoveDuplicatesCommand_Click(object sender, RoutedEventArgs e)
        {
            var msg = new IdeaMessage();
            msg.PleasewaitShow((w) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.ReportDataGrid.Items.Count == 0) return;
                    if (this.ReportDataGrid.SelectedCells.Count == 0) return;

                    DataGridCellInfo cell = this.ReportDataGrid.SelectedCells[0];

                    var dataColumn = (DataGridBoundColumn)cell.Column;

                    // Grouping by a summed column is refused, since its values are the ones being
                    // added up.
                    if (Convert.ToBoolean(dataColumn.GetValue(ReportWindow.TotalProperty))) //if there is aggregation, you can't do this
                        return;

                    var col = ((Binding)(dataColumn).Binding).Path.Path.Replace("[", "").Replace("]", "");

                    //get distinct datatable
                    OriginalDataTable = OriginalDataTable.DefaultView.ToTable(true, new string[] { col });

                    //perform aggregation for selected column
                    foreach (DataGridTextColumn column in ReportDataGrid.Columns)
                    {
                        // Each total column is added back empty, with the type it has in
                        // WorkableDataTable; the loop below fills in its group sums.
                        if (Convert.ToBoolean(column.GetValue(ReportWindow.TotalProperty)))
                        {
                            var groupCol = ((Binding)(column).Binding).Path.Path.Replace("[", "").Replace("]", "");
                            var newCol = new DataColumn(groupCol, WorkableDataTable.Columns[groupCol].DataType);
                            OriginalDataTable.Columns.Add(newCol);
                        }
                    }

                    //copy vertical data
                    foreach (DataRow row in OriginalDataTable.Rows)
                    {
                        foreach (DataColumn dataColumnCol in OriginalDataTable.Columns)
                        {
                            // The sums come from _DataSource, which still holds the rows from
                            // before the merge. They are filtered by the group key, with single
                            // quotes doubled.
                            if (!dataColumnCol.ColumnName.Equals(col))
                                row[dataColumnCol] = ReportDataGrid._DataSource.Compute("Sum(" + dataColumnCol.ColumnName + ")", col + "='" + row[col].ToString().Replace("'", "''") + "'");
                        }
                    }

                    //remove column that are not in data
                    var removeColumn = new System.Collections.Generic.List<DataGridBoundColumn>();

                    // Columns are only collected here and removed afterwards, so the loop's
                    // indices stay valid.
                    for (int c = 0; c < ReportDataGrid.Columns.Count; c++)
                    {
                        var col1 = ((DataGridBoundColumn)ReportDataGrid.Columns[c]);
                        col = ((Binding)col1.Binding).Path.Path.Replace("[", "").Replace("]", "");
                        if (!OriginalDataTable.Columns.Contains(col))
                            removeColumn.Add(col1);
                    }

                    //remove column after enumerated
                    foreach (var c in removeColumn)
                    {
                        ReportDataGrid._DataSource.Columns.Remove(((Binding)c.Binding).Path.Path.Replace("[", "").Replace("]", ""));
                        ReportDataGrid.Columns.Remove(c);
                    }

                    //change display index
                    dataColumn.DisplayIndex = 0;
                    // The key column has already moved to display position 0. The grid values are
                    // now reset and the merged table is bound.
                    ReportDataGrid._ResetDataValues();
                    ReportDataGrid._DataSource = OriginalDataTable;
                    ReportDataGrid.CanUserResizeColumns = true;
                    ReportDataGrid.CanUserSortColumns = false;

                    populateTotal();
                    checkDataForChart();
                }));
            }, (w) => { });
        }

        /// <summary>
        /// Plots one point per row, taking column 0 as the label and column 1 as the value. This
        /// relies on the shape of table that checkDataForChart looks for.
        /// </summary>
        private void ChartCommand_Click(object sender, RoutedEventArgs e)
        {
            var win = new ReportGraphWindow();

            foreach (DataRow dr in this.OriginalDataTable.Rows)
            {
                win.Columns._AddColumn(dr[0].ToString(), dr[1].ToDouble());
            }

            // Owned by the main window, so the chart dialog stays in front of the application.
            win.Owner = System.Windows.Application.Current.MainWindow;
            win.ShowDialog();
        }
        private void ExitCommand_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Keeps the totals grid scrolled in step with the report grid, so each total stays under
        /// its column.
        /// </summary>
        private void ReportDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange != 0)
            {
                ScrollViewer x = FindVisualChild<ScrollViewer>(this.totalDG);
                if (x != null)
                {
                    x.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
            }
        }

        /// <summary>
        /// Double-clicking a cell's text copies it to the clipboard and stops further handling of
        /// the click.
        /// </summary>
        private void ReportDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tb = e.OriginalSource as TextBlock;
            if (tb != null)
            {
                Clipboard.SetText(tb.Text);
                e.Handled = true;
            }

        }

        /// <summary>
        /// Reordering changes DisplayIndex, which populateTotal copies to the totals grid.
        /// </summary>
        private void ReportDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            populateTotal();
        }
        /// <summary>
        /// Sets the totals grid's margin to zero when the report grid's horizontal scrollbar is
        /// collapsed or visible. Any exception, such as when no ScrollViewer has been found yet, is
        /// ignored.
        /// </summary>
        private void ReportDataGrid_LayoutUpdated(object sender, EventArgs e)
        {
            this.Dispatcher.InvokeIfRequired(() =>
            {
                try
                {
                    var x = FindVisualChild<ScrollViewer>(ReportDataGrid);
                    var vs = x.ComputedVerticalScrollBarVisibility;
                    var hs = x.ComputedHorizontalScrollBarVisibility;
                    switch (hs)
                    {
                        case Visibility.Collapsed:
                            totalDG.Margin = new Thickness(0, 0, 0, 0);
                            break;
                        case Visibility.Visible:
                            totalDG.Margin = new Thickness(0, 0, 0, 0);
                            break;
                    }
                }
                catch { }
            });


        }
        /// <summary>
        /// Rebuilds the grid on the dispatcher from HeaderCaptions and WorkableDataTable, in column
        /// order. Int, long and short columns get a whole-number type, double columns a double
        /// type, and everything else the string type. Numbers, dates and booleans align right and
        /// other columns align left. A sample value that parses as a date, HH:mm or HH:mm:ss
        /// centres the column instead.
        /// </summary>
        private void Load()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The view's sort is cleared before the columns are reset, so rows show in table
                // order.
                this.ReportDataGrid._DataSource.DefaultView.Sort = "";
                this.ReportDataGrid._ResetColumn();
                for (int x = 0; x < mHeaderCaptions.Count; x++)
                {
                    String name = this.mHeaderCaptions[x].Replace("*", "").Replace("#", "");
                    ColumnDataTypesEnum type = this.WorkableDataTable.Columns[x].DataType == typeof(int) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(long) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(short) ?
                        ColumnDataTypesEnum.uint32Number : ColumnDataTypesEnum.String;

                    if (this.WorkableDataTable.Columns[x].DataType == typeof(double))
                        type = ColumnDataTypesEnum.doubleNumber;

                    TextAlignment textAlignment = this.WorkableDataTable.Columns[x].DataType == typeof(int) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(long) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(short) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(double) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(System.DateTime) ||
                        this.WorkableDataTable.Columns[x].DataType == typeof(bool) ?
                        TextAlignment.Right : TextAlignment.Left;

                    // The sample is the second row when there are several rows and the first row
                    // when there is exactly one. An empty table keeps the alignment chosen by
                    // type.
                    if (this.WorkableDataTable.Rows.Count > 1)
                    {
                        if (Engines.IsDate(this.WorkableDataTable.Rows[1].ItemArray[x].ToString()))
                        {

                            textAlignment = TextAlignment.Center;
                        }
                        string[] formats = { "HH:mm", "HH:mm:ss" };
                        if (DateTime.TryParseExact(this.WorkableDataTable.Rows[1].ItemArray[x].ToString(), formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime value))
                        {
                            textAlignment = TextAlignment.Center;
                        }
                    }
                    if (this.WorkableDataTable.Rows.Count == 1)
                    {
                        if (Engines.IsDate(this.WorkableDataTable.Rows[0].ItemArray[x].ToString()))
                        {

                            textAlignment = TextAlignment.Center;
                        }
                        string[] formats = { "HH:mm", "HH:mm:ss" };
                        if (DateTime.TryParseExact(this.WorkableDataTable.Rows[0].ItemArray[x].ToString(), formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime value))
                        {
                            textAlignment = TextAlignment.Center;
                        }
                    }

                    // Each column starts 80 wide. A "#" in the caption passes the theme's second
                    // accent brush; otherwise the brush is null.
                    this.ReportDataGrid._AddColumn(name, this.WorkableDataTable.Columns[x].ColumnName, 80, type, textAlignment, false, type == ColumnDataTypesEnum.String, null, TextWrapping.NoWrap, this.mHeaderCaptions[x].Contains("#") ? Extensions.ToBrush(IdeaSettings.ThemeCurrent.AccentColor2) : null);

                    // Records the source type on the column so other code can read it from the
                    // grid column itself.
                    this.ReportDataGrid.Columns[x].SetValue(ReportWindow.DataTypeProperty, this.WorkableDataTable.Columns[x].DataType);

                    // A "*" in the caption makes populateTotal sum this column and makes
                    // RemoveDuplicates treat it as a value column.
                    if (mHeaderCaptions[x].Contains("*"))
                        this.ReportDataGrid.Columns[x].SetValue(ReportWindow.TotalProperty, true);
                    else
                        this.ReportDataGrid.Columns[x].SetValue(ReportWindow.TotalProperty, false);
                }
                // The grid is bound to a copy, so later changes never reach WorkableDataTable.
                this.OriginalDataTable = this.WorkableDataTable.Copy();

                // If the grid has not loaded yet, the binding waits for its Loaded event.
                if (this.ReportDataGrid.IsLoaded)
                    this.ReportDataGrid._DataSource = this.OriginalDataTable;
                else
                    this.ReportDataGrid.Loaded += (s, e) =>
                    {
                        this.ReportDataGrid._DataSource = this.OriginalDataTable;
                    };

                populateTotal();
                checkDataForChart();
                // The record count shows the full source row count; no later filter in this class
                // updates it.
                totalRecords.Text = this.WorkableDataTable.Rows.Count.ToString();
                this.ReportDataGrid.CanUserResizeColumns = true;
                this.ReportDataGrid.CanUserSortColumns = false;
                if (this.AutoSize)
                {
                    this.ReportDataGrid._AutoColumnSize = true;
                }
                // When rows are present, the first cell is selected and the grid gets focus.
                if (this.ReportDataGrid._Rows > 0)
                {
                    this.ReportDataGrid._SelectedRow = 0;
                    this.ReportDataGrid._SelectedColumn = 0;
                    this.ReportDataGrid.Focus();
                }
            }));
        }
        /// <summary>
        /// Rebuilds the one-row totals grid beneath the report grid. Each totals column copies the
        /// binding and cell style of its report column. Its width is bound two-way to that column's
        /// width and its display position is copied, so each total stays lined up under its column.
        /// </summary>
        private void populateTotal()
        {
            totalDG.Columns.Clear();

            foreach (var item in this.ReportDataGrid.Columns)
            {
                totalDG.Columns.Add(new DataGridTextColumn
                {
                    CellStyle = ((DataGridBoundColumn)item).CellStyle,
                    Binding = ((DataGridBoundColumn)item).Binding,

                });
            }

            // The totals columns and report columns are indexed by the data source's column count,
            // so all three must have the same length.
            for (int x = 0; x < this.ReportDataGrid._DataSource.Columns.Count; x++)
            {
                var binding = new System.Windows.Data.Binding();
                binding.Mode = BindingMode.TwoWay;
                binding.Source = this.ReportDataGrid.Columns[x];
                binding.Path = new PropertyPath(DataGridColumn.WidthProperty);
                // The two-way binding means resizing a column in the report grid also resizes the
                // matching totals column.
                BindingOperations.SetBinding(totalDG.Columns[x], DataGridColumn.WidthProperty, binding);
                if (this.ReportDataGrid.Columns[x].DisplayIndex != -1)
                    totalDG.Columns[x].DisplayIndex = this.ReportDataGrid.Columns[x].DisplayIndex;
            }


            // The totals row uses OriginalDataTable's schema, so the copied bindings resolve
            // against it.
            DataTable totalTable = OriginalDataTable.Clone();
            DataRow workRow = totalTable.NewRow();

            foreach (System.Windows.Controls.DataGridBoundColumn column in ReportDataGrid.Columns)
            {
                if (Convert.ToBoolean(column.GetValue(ReportWindow.TotalProperty)))
                {
                    var col = ((Binding)(column).Binding).Path.Path.Replace("[", "").Replace("]", "");
                    if (OriginalDataTable.Columns.Contains(col))
                    {
                        // An empty table gives "0". A double or float column with one empty row
                        // gives 0, formatted with IdeaSettings.NumberFormat. Otherwise Sum is
                        // computed over every row, and only floating-point results are formatted.
                        if (OriginalDataTable.Rows.Count == 0)
                            workRow[col] = "0";
                        else if (OriginalDataTable.Columns[col].DataType == typeof(double) || OriginalDataTable.Columns[col].DataType == typeof(float))
                        {
                            if (OriginalDataTable.Rows.Count == 1 && OriginalDataTable.Rows[0][col].ToString().Length == 0)
                                workRow[col] = "0.00".ToDouble().ToString(IdeaSettings.NumberFormat);
                            else
                            {
                                var computeResult = OriginalDataTable.Compute("Sum(" + OriginalDataTable.Columns[col].ColumnName + ")", "");
                                workRow[col] = string.Format("{0:" + IdeaSettings.NumberFormat + "}", (computeResult == null ? 0 : computeResult).ToDouble());
                            }
                        }
                        else
                            workRow[col] = OriginalDataTable.Compute("Sum(" + OriginalDataTable.Columns[col].ColumnName + ")", "");
                    }
                    else
                        workRow[col] = ""; //the column is deleted

                }
            }

            totalTable.Rows.Add(workRow);
            // Binding to a new view replaces the old totals row in one step.
            totalDG.ItemsSource = totalTable.DefaultView;
        }

        /// <summary>
        /// Enables ChartCommand only when there are at most two data columns (three when the last
        /// column is HighLight) and they include at least one string column and one numeric column.
        /// No columns, or too many, disable it; in any other case the current state is left as it
        /// is.
        /// </summary>
        private void checkDataForChart()
        {
            //check if there are at most 2 columns besides the highlight column
            if (ReportDataGrid.Columns.Count == 0 ||
                ReportDataGrid.Columns.Count > (((IdeaTextColumn)ReportDataGrid.Columns[ReportDataGrid.Columns.Count - 1]).Title.Equals("HighLight") ? 3 : 2))
            {
                ChartCommand.IsEnabled = false;
                return;
            }

            var isFirstColumnString = false;
            var isSecondColumnDouble = false;

            // The flags only record that such types exist somewhere in OriginalDataTable, not
            // which position they are in.
            for (int i = 0; i < OriginalDataTable.Columns.Count; i++)
            {
                if (OriginalDataTable.Columns[i].DataType == typeof(int) ||
                    OriginalDataTable.Columns[i].DataType == typeof(short) ||
                    OriginalDataTable.Columns[i].DataType == typeof(int) ||
                    OriginalDataTable.Columns[i].DataType == typeof(long) ||
                    OriginalDataTable.Columns[i].DataType == typeof(double) ||
                    OriginalDataTable.Columns[i].DataType == typeof(float))
                {
                    isSecondColumnDouble = true;
                }
                if (OriginalDataTable.Columns[i].DataType == typeof(string))
                {
                    isFirstColumnString = true;
                }
            }

            if ((isFirstColumnString && isSecondColumnDouble))
            {
                ChartCommand.IsEnabled = true;
            }
        }
        /// <summary>
        /// Builds a workbook through Excel COM automation. Captions go in row 1, each item's values
        /// go in as text from row 2, and the totals row follows the data. Totals and headers are
        /// read before the please-wait work starts. Progress advances once per row, a cancel stops
        /// before the totals are written, saving is optional, and a save error is ignored.
        /// </summary>
        private void CreateExcelFile(string path, bool save = true)
        {
            var Totals = new System.Collections.Generic.List<string>();
            foreach (var item in (totalDG.ItemsSource as System.Data.DataView).Table.Rows[0].ItemArray)
            {
                Totals.Add(item.ToString());
            }

            var Headrs = new System.Collections.Generic.List<string>();
            for (int i = 0; i < ReportDataGrid.Columns.Count; i++)
            {
                // Each column header is taken to be a Grid whose first child is the TextBlock
                // holding the caption.
                Headrs.Add(((TextBlock)((Grid)ReportDataGrid.Columns[i].Header).Children[0]).Text);
            }

            var dataitems = ReportDataGrid.Items;

            msg.PleasewaitShow((PleaseWaitWindow p) =>
            {
                object missing = System.Reflection.Missing.Value;
                Microsoft.Office.Interop.Excel.Application oExcelApp = new Microsoft.Office.Interop.Excel.Application();
                oExcelApp.Visible = false;
                Microsoft.Office.Interop.Excel._Workbook newExcelDocument = oExcelApp.Workbooks.Add(""); //This will create a new Excel document
                Microsoft.Office.Interop.Excel._Worksheet worksheet = (Microsoft.Office.Interop.Excel._Worksheet)newExcelDocument.ActiveSheet;

                for (var C = 0; C < Headrs.Count; C++) { worksheet.Cells[1, C + 1] = Headrs[C]; }

                for (var Row = 0; Row <= dataitems.Count - 1; Row++)
                {
                    // PleaseWaitUpdate reports progress and returns false when the user cancels,
                    // which ends the export.
                    if (!p.PleaseWaitUpdate(Row)) return;
                    for (var Col = 0; Col <= Headrs.Count - 1; Col++)
                    {
                        worksheet.Cells[Row + 2, Col + 1] = ((DataRowView)dataitems[Row])[Col].ToString();
                    }
                }

                for (var i = 0; i < Totals.Count; i++)
                    worksheet.Cells[dataitems.Count + 2, i + 1] = Totals[i];

                oExcelApp.Visible = true;

                if (save) //default is true
                {
                    try
                    {
                        newExcelDocument.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    }
                    catch { }
                }
                oExcelApp.UserControl = false;

                // The document is closed after the optional save, with default arguments.
                newExcelDocument.Close(Type.Missing, Type.Missing, Type.Missing);
            }, StatusMessage: TranslateExtension.Translate("Open In Excel"), IsCancelable: true, ShowProgressBar: true, ProgressBarMaximum: ReportDataGrid.Items.Count);
        }
        /// <summary>
        /// Reports Excel as installed when HKEY_CLASSES_ROOT holds Excel.Application with a CurVer
        /// subkey. Both lookups open the same key.
        /// </summary>
        private bool checkExcel()
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Excel.Application");
            bool isInstalled = false;
            if (regKey == null) { return isInstalled; }

            Microsoft.Win32.RegistryKey xlVer = regKey.OpenSubKey("CurVer");
            Microsoft.Win32.RegistryKey xlVer64 = regKey.OpenSubKey("CurVer");
            if (xlVer != null || xlVer64 != null)
                isInstalled = true;
            return isInstalled;
        }
        /// <summary>
        /// Searches the visual tree depth-first and returns the first descendant of the requested
        /// type in pre-order, or null if none is found.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
                where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }

                childItem childOfChild = FindVisualChild<childItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        /// <summary>
        /// Json.NET serialises a DataTable as an array of row objects, and the result is wrapped as
        /// title and data. Example: one row with Name=A and Qty=2 gives data
        /// [{"Name":"A","Qty":2}].
        /// </summary>
        public static string GetJson(string title, DataTable dataTable)
        {
            var data = JsonConvert.SerializeObject(dataTable);
            var jsonObject = new JObject();
            jsonObject.Add("title", title);
            jsonObject.Add("data", JArray.Parse(data));

            return jsonObject.ToString();
        }

        /// <summary>
        /// Copies the grid's current data source to the clipboard as JSON, under a fixed title.
        /// </summary>
        private void aiReportsButton_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(GetJson("Sales Report", this.ReportDataGrid._DataSource));
        }
    }
}
