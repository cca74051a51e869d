/*
 * Turns the columns and rows of a DataGrid, plus an optional totals grid, into records for an
 * IdeaTemplatePrinting report, then lets the user pick printer, orientation, page range and
 * copies. The constructor hands the report the header and row lists while they are still empty. On
 * load, InitData fills those same list objects from the grids, and the summed column widths decide
 * whether portrait, landscape or neither can hold the table. Changing orientation resets the
 * report's page size and page count, and both the page-range check and the default "to" page use
 * that count. Print and Preview pass the chosen range and copy count to the report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Printing;

namespace Privemex.Framework
{
    /// <summary>
    /// Interaction logic for PrintWindow.xaml
    /// </summary>
    public partial class PrintWindow : IdeaWindow
    {
        DataGrid tableData;
        DataGrid Totalgrid;
        /// <summary>
        /// Header cells and row records; these list objects are given to the report in the
        /// constructor and filled later by InitData.
        /// </summary>
        List<TemplateInTextClass2> header = new List<TemplateInTextClass2>();
        List<ReportRecord> Data = new List<ReportRecord>();
        IdeaTemplatePrinting report;
        IdeaMessage msg;

        public PrintWindow(DataGrid dg, DataGrid Totals = null)
        {
            Totalgrid = Totals;
            InitializeComponent();
            tableData = dg;



            report = new IdeaTemplatePrinting(5, 3, 1, 1, null, "Segoe UI", 12, 2, 10);
            // Called before InitData runs, so the lists passed are still empty at this point.
            report.TableData(header, Data);

        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            msg = new IdeaMessage();
            InitData();
            // Preselects the machine's default queue by its full name.
            printerCombo.SelectedItem = LocalPrintServer.GetDefaultPrintQueue().FullName;
            // Portrait is tried first, so landscape is picked only when the table is too wide for
            // portrait.
            if (isPortrait())
            {
                portraitRadio.IsChecked = true;
            }
            else if (isLandscap())
            {
                landscapRadio.IsChecked = true;
            }
            else
            {
                msg.MessageBox("Data is too large for portrait / landscap page ");
                // The close is queued on the dispatcher rather than called inside the Loaded
                // handler; the return skips selecting All Pages.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Close();
                }));
                return;
            }
            // Starts in all-pages mode, which disables the from/to fields through
            // PrintRadio_Checked.
            printAllRadio.IsChecked = true;

        }

        #region Events

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing Portrait for a table that is too wide offers to switch to landscape; if the
            // user declines, portrait stays checked.
            if ((sender as RadioButton).Content.Equals("Portrait"))
            {
                if (!isPortrait())
                {
                    if (msg.Confirm("Data is too large for portrait page\nDo you like to choose a landscape?"))
                    {
                        landscapRadio.IsChecked = true;
                    }
                }
            }
            if (portraitRadio.IsChecked == true)
            {
                // These sizes equal 21 * 96 / 2.54 and 29.7 * 96 / 2.54, the same page extents
                // that isPortrait and isLandscap convert.
                report.PageSize = new Size(793.7007874015748, 1122.51968503937);
            }
            else if (landscapRadio.IsChecked == true)
            {
                report.PageSize = new Size(1122.51968503937, 793.7007874015748);
            }
            // The count must be recomputed after every page size change, because the range checks
            // and toTxt both read PageCount.
            report.GetPagesCount();
            toTxt.Text = report.PageCount.ToString();
            pageCountLbl.Content = "Total Page Count is " + report.PageCount.ToString();
        }

        private void PrintRadio_Checked(object sender, RoutedEventArgs e)
        {
            // The radio buttons are told apart by their displayed text, so the "All Pages" caption
            // must match exactly.
            if ((sender as RadioButton).Content.Equals("All Pages"))
            {
                Enable(false);
            }
            else
            {
                Enable(true);
            }
        }

        private void toTxt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IdeaTextbox tb = (sender as IdeaTextbox);
            if (!string.IsNullOrEmpty(tb.Text))
            {
                // A "to" value above the page count, or below the "from" value, is replaced by the
                // page count. For example, with 5 pages and from = 3, entering 2 or 9 resets the
                // box to 5.
                if (Convert.ToInt32(tb.Text) > report.PageCount)
                {
                    MessageBox.Show("Value cannot be greater than " + report.PageCount.ToString());
                    tb.Text = report.PageCount.ToString();
                }
                else if (Convert.ToInt32(tb.Text) < Convert.ToInt32(fromTxt.Text))
                {
                    MessageBox.Show("Value Cannot be less than " + fromTxt.Text);
                    tb.Text = report.PageCount.ToString();
                }
            }
            else
            {
                // An empty box is given the page count as its fallback value.
                tb._DefaultValueIfNull = report.PageCount.ToString();
            }
        }

        private void fromTxt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IdeaTextbox tb = (sender as IdeaTextbox);
            // Only the upper bound is checked here; the "to" field's handler enforces from ≤ to.
            if (!string.IsNullOrEmpty(tb.Text) && Convert.ToInt32(tb.Text) > report.PageCount)
            {
                MessageBox.Show("Value Cannot be greater than " + report.PageCount.ToString());
                tb.Text = report.PageCount.ToString();
            }
        }

        private void previewBtn_Click(object sender, RoutedEventArgs e)
        {
            // The window closes before the preview opens, so the preview form takes over from this
            // dialog.
            this.Close();
            if (printAllRadio.IsChecked == true)
            {
                report._PrinterToUse = printerCombo.SelectedValue.ToString();
                // In all-pages mode the range is always 1 to PageCount, whatever the from/to boxes
                // hold.
                report.Preview(new PageRange(1, report.PageCount), Convert.ToInt32(copiesTxt.Text));
            }
            else
            {
                report._PrinterToUse = printerCombo.SelectedValue.ToString();
                report.Preview(new PageRange(Convert.ToInt32(fromTxt.Text), Convert.ToInt32(toTxt.Text)), Convert.ToInt32(copiesTxt.Text));
            }
        }

        private void printBtn_Click(object sender, RoutedEventArgs e)
        {
            if (printAllRadio.IsChecked == true)
            {
                report.Print(printerCombo.SelectedValue.ToString(), new PageRange(1, report.PageCount), Convert.ToInt32(copiesTxt.Text));
            }
            else
            {
                report.Print(printerCombo.SelectedValue.ToString(), new PageRange(Convert.ToInt32(fromTxt.Text), Convert.ToInt32(toTxt.Text)), Convert.ToInt32(copiesTxt.Text));
            }
            // Unlike preview, the window closes only after the print call returns.
            this.Close();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Width is the sum of column widths in device-independent units, compared with the page
        /// width left after margins (in cm) converted at 96 per 2.54. For example, with margins
        /// totalling 2, the limit is (21 − 2) × 96 / 2.54 ≈ 718.1, so 750 units of columns do not
        /// fit.
        /// </summary>
        private bool isPortrait()
        {
            double width = 0;
            foreach (DataGridColumn column in tableData.Columns)
            {
                width += column.ActualWidth;
            }
            if (width > ((21 - (report.LeftMargin + report.RightMargin)) * 96) / 2.54)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same test against the wider extent; with margins totalling 2, the limit is (29.7 − 2) ×
        /// 96 / 2.54 ≈ 1046.9, so the 750-unit table fits here.
        /// </summary>
        private bool isLandscap()
        {
            double width = 0;
            foreach (DataGridColumn column in tableData.Columns)
            {
                width += column.ActualWidth;
            }
            if (width > ((29.7 - (report.LeftMargin + report.RightMargin)) * 96) / 2.54)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void InitData()
        {
            foreach (DataGridColumn column in tableData.Columns)
            {
                TemplateInTextClass2 c = new TemplateInTextClass2();
                // Every column header must be a Grid whose first child is a TextBlock, and every
                // column must be an IdeaTextColumn, or these casts fail.
                c.Text = (((column.Header as Grid).Children[0]) as TextBlock).Text;
                c.Width = column.ActualWidth;
                c.Height = tableData.ColumnHeaderHeight;
                // Center maps to Center and Left to Left; any other alignment, such as Right or
                // Justify, is printed right-aligned.
                if (((column) as IdeaTextColumn).Alignment == TextAlignment.Center)
                {
                    c.Alignment = TemplateTextAlignment.Center;
                }
                else
                {
                    c.Alignment = ((column) as IdeaTextColumn).Alignment == TextAlignment.Left ? TemplateTextAlignment.Left : TemplateTextAlignment.Right;
                }
                header.Add(c);
            }

            for (int i = 0; i < tableData.Items.Count; i++)
            {
                List<TemplateInTextClass2> fields = new List<TemplateInTextClass2>();
                DataRowView dataRow = (tableData.Items[i] as DataRowView);
                foreach (DataGridTextColumn column in tableData.Columns)
                {
                    TemplateInTextClass2 cl = new TemplateInTextClass2();
                    // The binding path with brackets stripped names the DataRowView column; for
                    // example, "[Amount]" becomes "Amount".
                    cl.Text = dataRow[((System.Windows.Data.Binding)column.Binding).Path.Path.Replace("[", "").Replace("]", "")].ToString();
                    cl.FontItalic = false;
                    cl.FontBold = false;
                    cl.FontUnderline = false;
                    cl.FontSize = 11;
                    cl.Width = column.ActualWidth;
                    if ((column as IdeaTextColumn).Alignment == TextAlignment.Center)
                    {
                        cl.Alignment = TemplateTextAlignment.Center;
                    }
                    else
                    {
                        cl.Alignment = (column as IdeaTextColumn).Alignment == TextAlignment.Left ? TemplateTextAlignment.Left : TemplateTextAlignment.Right;
                    }
                    fields.Add(cl);
                }

                ReportRecord rc = new ReportRecord();
                rc.Fields = fields;
                rc.Index = i;
                Data.Add(rc);
            }
            if (Totalgrid != null)
            {

                for (int i = 0; i < Totalgrid.Items.Count; i++)
                {
                    List<TemplateInTextClass2> fields = new List<TemplateInTextClass2>();
                    DataRowView dataRow = (Totalgrid.Items[i] as DataRowView);
                    foreach (DataGridTextColumn column in Totalgrid.Columns)
                    {
                        TemplateInTextClass2 cl = new TemplateInTextClass2();
                        string field = ((System.Windows.Data.Binding)column.Binding).Path.Path.Replace("[", "").Replace("]", "");
                        // A totals column whose field is missing from the row's table is skipped,
                        // so a totals record can have fewer fields than there are columns.
                        if (dataRow.Row.Table.Columns.Contains(field))
                        {
                            cl.Text = dataRow[field].ToString();
                            cl.FontItalic = false;
                            cl.FontBold = true;
                            cl.FontUnderline = false;
                            cl.FontSize = 14;
                            cl.Width = column.ActualWidth;
                            cl.Alignment = TemplateTextAlignment.Center;
                            fields.Add(cl);
                        }
                    }

                    ReportRecord rc = new ReportRecord();
                    rc.Fields = fields;
                    // Totals indexes continue after the body rows; with 40 data rows, the first
                    // totals row gets index 40.
                    rc.Index = tableData.Items.Count + i;
                    Data.Add(rc);
                }

            }
        }

        /// <summary>
        /// Forwards to the report; sectionName defaults to "main".
        /// </summary>
        public void Include(string templatePath, string sectionName = "main")
        {
            report.InitTemplate(templatePath, sectionName);
        }

        public void SingleData(string key, string value)
        {
            report.SingleData(key, value);
        }

        /// <summary>
        /// Enables or disables the from/to labels and boxes together, which PrintRadio_Checked uses
        /// to switch between all-pages and range mode.
        /// </summary>
        private void Enable(bool isEnabled)
        {
            fromLbl.IsEnabled = isEnabled;
            fromTxt.IsEnabled = isEnabled;
            toLbl.IsEnabled = isEnabled;
            toTxt.IsEnabled = isEnabled;
        }

        #endregion
    }
}
