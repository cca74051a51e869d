/*
 * Builds and prints a receipt from a plain-text template. InitTemplate chooses and reads the
 * template file, and ParseLines turns the records of the requested sections into lines, fixed
 * texts, field texts, wrapped texts and images. Callers then supply values through SingleData,
 * TableData, SubTableData and AddImage, and finally call print or preview, which both hook
 * pd_PrintPage. That handler lays out one page in millimetres from template coordinates in
 * centimetres, centred on a 7.9 cm strip by printerMargin. Items with AfterFillTOP of zero or less
 * are drawn first at fixed spots, then every table row with its sub-table lines, then the
 * remaining items below the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Privemex.Framework
{
    /// <summary>
    /// All parsed items and supplied data live in instance lists that are only ever added to, so
    /// one instance serves one receipt; calling InitTemplate or TableData again appends to what is
    /// there and every later page draws the lot.
    /// </summary>
    public class IdeaTemplatePrintingReceipt
    {
        /// <summary>
        /// Extra horizontal shift in centimetres, added to every x position after leftMargin has
        /// been taken off; it is set only by the constructor.
        /// </summary>
        private float leftMarginAdjustment;
        private readonly IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Values for field items, keyed by the lowercased identifier, so lookups ignore case; the
        /// first value stored for a key wins.
        /// </summary>
        private readonly Dictionary<string, string> singleData = new Dictionary<string, string>();

        private readonly List<TemplateLinesClass2> LinesList = new List<TemplateLinesClass2>();

        private readonly List<TemplateInTextClass2> InTextList = new List<TemplateInTextClass2>();

        private readonly List<TemplateOutTextClass2> OutTextList = new List<TemplateOutTextClass2>();
        /// <summary>
        /// Items from "multiline" records; they have the same shape as OutTextList items but are
        /// word-wrapped, may get a frame, and take values only from singleData, never from tables.
        /// </summary>
        private readonly List<TemplateOutTextClass2> MultiLineList = new List<TemplateOutTextClass2>();
        private readonly List<TemplateImagesClass2> ImagesList = new List<TemplateImagesClass2>();
        /// <summary>
        /// One entry per TableData call; rows of later tables continue below the rows of earlier
        /// ones on the same page.
        /// </summary>
        private readonly List<tableDataClass> DataTableList = new List<tableDataClass>();
        private readonly List<subTableDataClass> SubTables = new List<subTableDataClass>();

        private readonly PrintDocument pd = new PrintDocument();
        private readonly PrintPreviewDialog ppd = new PrintPreviewDialog();

        /// <summary>
        /// Section names whose records ParseLines keeps; it must be non-null before ParseLines
        /// runs, and records before any Section line carry the section "" and are kept only when
        /// the list holds "".
        /// </summary>
        private List<string> Sections;
        public string _PrinterToUse { get; set; }

        /// <summary>
        /// printerMargin recomputes this at the start of every page, so a value set from outside is
        /// replaced before anything is drawn.
        /// </summary>
        public float leftMargin { get; set; }

        public float topMargin { get; set; }
        /// <summary>
        /// Height in centimetres of one data row, measured from the first cell drawn on a page and
        /// then reused for every row and as the gap above a sub-table.
        /// </summary>
        private float lineHeight;
        private float lastTop; //Enresure multi lines do not overwrite previous lines
        /// <summary>
        /// Position of the current identifier within the table's identifiers, used as the column
        /// index when no column has the identifier's name.
        /// </summary>
        private int columnIndex;
        private int idIndex;
        /// <summary>
        /// Lowest top, in centimetres, reached by fixed items and data cells; rows are placed below
        /// it and, after all tables, it is added to lastTop.
        /// </summary>
        private float MaxTOP;

        /// <summary>
        /// A positive adjustment moves the whole layout right and a negative one left, in
        /// centimetres.
        /// </summary>
        public IdeaTemplatePrintingReceipt(float LeftMarginAdjustment = 0.0f)
        {
            this.leftMarginAdjustment = LeftMarginAdjustment;
        }

        /// <summary>
        /// Returns false only when the template file is missing; malformed records make ParseLines
        /// throw instead.
        /// </summary>
        public bool InitTemplate(string TempleteFilesName, List<string> Sections)
        {
            this.Sections = Sections;

            // Select Template
            if (TempleteFilesName.Contains(","))
            {
                // With several comma-separated names the user picks one through msg.Selector; if
                // the selector returns false, the whole comma string is looked up as the file
                // name.
                var temp = TempleteFilesName.Split(',').ToList();
                if (msg.Selector(temp, "selectTemplate", out var index)) TempleteFilesName = temp[index];
            }

            // Both template folders are resolved against the current working directory.
            var TempleteFilesNamePath = "Templates//" + TempleteFilesName;
            if (!File.Exists(TempleteFilesNamePath))
            {
                // The warning is sent through the WPF application dispatcher so it appears on the
                // UI thread, which needs System.Windows.Application.Current to exist.
                Engines.InvokeIfRequired(
                    System.Windows.Application.Current.Dispatcher, () =>
                    {
                        new IdeaMessage().MessageBox("Template file: " + TempleteFilesName + "\nwas not found", 10);
                    }, DispatcherPriority.Normal
                );
                return false;
            }

            // A TemplatesCustom file of the same name replaces the base file, but it is only
            // looked for once the base file exists in Templates.
            if (File.Exists("TemplatesCustom//" + TempleteFilesName))
                TempleteFilesNamePath = "TemplatesCustom//" + TempleteFilesName;
            // Parsed items are appended to the lists, so a second call adds to the items of the
            // first.
            var Lines = File.ReadAllLines(TempleteFilesNamePath, Encoding.UTF8);
            ParseLines(Lines);
            return true;
        }

        public void preview()
        {
            // Without a printer name, pd keeps its existing settings, which on first use are those
            // of the default printer.
            if (_PrinterToUse != null)
            {
                var ps = new PrinterSettings();
                // Zero margins let the template coordinates, shifted only by leftMargin, decide
                // where things land on the paper.
                ps.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                ps.PrinterName = _PrinterToUse;
                pd.PrinterSettings = ps;
                if (!ps.IsValid)
                {
                    new IdeaMessage().MessageBox("printerNotFound:" + _PrinterToUse, 10);
                    return;
                }
            }

            // Removing before adding leaves exactly one handler however often preview or print is
            // called, so the page is not drawn twice per event.
            pd.PrintPage -= pd_PrintPage;
            pd.PrintPage += pd_PrintPage;
            ppd.Document = pd;
            // Show opens the preview without blocking and returns at once; the dialog raises
            // PrintPage itself when it renders.
            ppd.Show();
        }

        public void print()
        {
            if (_PrinterToUse != null)
            {
                var ps = new PrinterSettings();
                ps.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                ps.PrinterName = _PrinterToUse;
                pd.PrinterSettings = ps;
                if (!ps.IsValid)
                {
                    new IdeaMessage().MessageBox("printerNotFound:" + _PrinterToUse, 10);
                    return;
                }
            }

            pd.PrintPage -= pd_PrintPage;
            pd.PrintPage += pd_PrintPage;
            // Sends the page straight to the printer with no dialog.
            pd.Print();
        }

        /// <summary>
        /// Each identifier names field items (matched with exact case) and, with its first and last
        /// characters removed, a column of data; the order of identifiers also gives the fallback
        /// column positions.
        /// </summary>
        public void TableData(string[] identifiers, DataTable data)
        {
            var newTable = new tableDataClass();
            newTable.identifiers = identifiers;
            newTable.data = data;
            DataTableList.Add(newTable);
        }

        /// <summary>
        /// Attaches fixed text lines under every row whose value for MainTableFindIdentifier equals
        /// FindValue, laid out like the OutText item named by Identifier; DataLines needs at least
        /// one entry because its first line is measured for spacing.
        /// </summary>
        public void SubTableData(string MainTableFindIdentifier, string FindValue, string Identifier,
            List<string> DataLines)
        {
            // A second registration with the same identifier and value is dropped, so the first
            // one wins.
            if (SubTables.Any(q=>q.mainTableFindIdentifier== MainTableFindIdentifier && q.findValue== FindValue )) return;
            var newSubtable = new subTableDataClass()
            {
                mainTableFindIdentifier = MainTableFindIdentifier,
                findValue = FindValue,
                identifier = Identifier,
                dataLines = DataLines
            };
            SubTables.Add(newSubtable);
        }

        private class tableDataClass
        {
            public string[] identifiers;
            public DataTable data;
        }

        private class subTableDataClass
        {
            public string mainTableFindIdentifier;
            public string findValue;
            public string identifier;
            public List<string> dataLines;
        }

        /// <summary>
        /// Resets the per-page layout state so each print or preview starts from the top, then
        /// draws in a fixed order; every position is template centimetres times ten because
        /// PageUnit is millimetres.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            printerMargin(e);
            lastTop = 0;
            MaxTOP = 0;
            idIndex = 0;
            lineHeight = 0;
            e.Graphics.PageUnit = GraphicsUnit.Millimeter;
            // Pre-fill pass for items whose AfterFillTOP is zero or less; lastTop is still zero
            // here, so y is max(0, AfterFillTOP) plus Top, and a negative AfterFillTOP also passes
            // the later nonzero check and is drawn a second time.
            foreach (var item in MultiLineList) //Pre Fill
            {
                if (item.AfterFillTOP > 0) continue;

                // OutData is not cleared first, so with no matching key the item keeps the text it
                // had on an earlier page, or null, which drawTextMultiline treats as empty.
                if (singleData.ContainsKey(item.Identifier.ToLower()))
                    item.OutData = singleData[item.Identifier.ToLower()];
                var font = new Font(item.FontName, item.FontSize, item.FontBold ? FontStyle.Bold : FontStyle.Regular,
                    GraphicsUnit.Point, 178);
                var y = drawTextMultiline(e.Graphics, item.OutData, item.Alignment, font, item.Left,
                    Math.Max(lastTop, item.AfterFillTOP) + item.Top, item.Width, item.Height);
                // Frame width is Width minus Left because Width holds the right edge; its height
                // is the returned bottom minus the top.
                if (item.DrawRectAround)
                    //Calc Y
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black, 0.5f), item.Left * 10, item.Top * 10,
                        (item.Width - item.Left) * 10,
                        (float) y - item.Top * 10);
            }

            foreach (var item in LinesList) //Pre Fill
            {
                if (item.AfterFillTOP > 0) continue;
                // The Rectangle flag draws an outline box from (X1,Y1) to (X2,Y2); otherwise a
                // straight line joins the two points.
                if (item.Rectangle)
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black, 0.1f),
                        (item.X1 - leftMargin + leftMarginAdjustment) * 10, (item.Y1 - topMargin) * 10,
                        (item.X2 - item.X1) * 10, (item.Y2 - item.Y1) * 10);
                else
                    e.Graphics.DrawLine(new Pen(Brushes.Black, 0.1f),
                        (item.X1 - leftMargin + leftMarginAdjustment) * 10, (item.Y1 - topMargin) * 10,
                        (item.X2 - leftMargin + leftMarginAdjustment) * 10, (item.Y2 - topMargin) * 10);
                // Only Y1 counts, so the bottom edge of a box does not push the data rows down.
                if (item.Y1 > MaxTOP) MaxTOP = item.Y1;
            }

            //InText
            foreach (var item in InTextList)
            {
                if (item.AfterFillTOP > 0) continue;
                var font = new Font(item.FontName, item.FontSize, item.FontBold ? FontStyle.Bold : FontStyle.Regular,
                    GraphicsUnit.Point, 178);
                drawText(e.Graphics, item.Text, item.Alignment, font, item.Left, item.Top, item.Width, item.Height);

                // Fixed texts raise MaxTOP by their top, not their bottom, so rows start at the
                // last fixed item's top plus each cell's own Top.
                if (item.Top > MaxTOP) MaxTOP = item.Top;
            }

            //OutText
            foreach (var item in OutTextList)
            {
                if (item.AfterFillTOP > 0) continue;
                // Cleared first so a field with no singleData value prints empty rather than a
                // value left from an earlier page.
                item.OutData = "";
                if (singleData.ContainsKey(item.Identifier.ToLower()))
                    item.OutData = singleData[item.Identifier.ToLower()];
                var font = new Font(item.FontName, item.FontSize, item.FontBold ? FontStyle.Bold : FontStyle.Regular,
                    GraphicsUnit.Point, 178);

                drawText(e.Graphics, item.OutData, item.Alignment, font, item.Left, item.Top, item.Width, item.Height);

                if (item.Top > MaxTOP) MaxTOP = item.Top;
            }

            //Images
            foreach (var item in ImagesList)
            {
                if (item.AfterFillTOP > 0) continue;
                var o = item.bitmap;
                // A Width or Height of -1 is derived from the other side to keep the aspect ratio:
                // a 200×100 pixel bitmap with Height 2 and Width -1 gets 2/100*200 = 4 cm and is
                // drawn 40×20 mm; images never change MaxTOP.
                e.Graphics.DrawImage(item.bitmap,
                    new Rectangle((int) ((item.Left - leftMargin + leftMarginAdjustment) * 10),
                        (int) ((item.Top - topMargin) * 10),
                        (int) ((item.Width == -1
                                   ? item.Height / o.Height * o.Width
                                   : item.Width) *
                               10),
                        (int) ((item.Height == -1
                                   ? item.Width / o.Width * o.Height
                                   : item.Height) *
                               10)), 0, 0,
                    o.Width, o.Height,
                    GraphicsUnit.Pixel);
            }

            //Loaded Reports
            foreach (var datatable in DataTableList)
            {
                idIndex = 0;
                // lastTop is reset only at page start, so each table's rows continue below those
                // of the previous table.
                for (var i = idIndex; i < datatable.data.Rows.Count; i++)
                {
                    float subTableOffset = 0;
                    columnIndex = 0;
                    foreach (var readIdentifier in datatable.identifiers)
                    {
                        foreach (var item in OutTextList)
                            if (readIdentifier == item.Identifier)
                            {
                                // Identifiers are expected to be wrapped in one character on each
                                // side, so "<price>" reads the column "price"; an identifier
                                // shorter than two characters throws here.
                                var checkName = readIdentifier.Substring(1, readIdentifier.Length - 2);
                                var font = new Font(item.FontName, item.FontSize,
                                    item.FontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point, 178);

                                var DataOut = "";
                                // With no column of that name the value is read by position, so
                                // the third identifier reads the third column.
                                if (datatable.data.Columns.Contains(checkName))
                                    DataOut = datatable.data.Rows[i][checkName].ToString();
                                else //Ignore Column Name
                                    DataOut = datatable.data.Rows[i][columnIndex].ToString();
                                // MeasureString gives millimetres, so dividing by ten gives
                                // centimetres and 0.9 tightens the spacing: a 5 mm tall cell gives
                                // rows 0.45 cm apart.
                                if (lineHeight == 0) lineHeight = e.Graphics.MeasureString(DataOut, font).Height / 10.0f * 0.9f;
                                // The cell's y is max(MaxTOP, AfterFillTOP) plus the item's Top
                                // plus the height of all rows drawn so far.
                                drawText(e.Graphics, DataOut, item.Alignment, font, item.Left,
                                    Math.Max(MaxTOP, item.AfterFillTOP) + item.Top + lastTop, item.Width, item.Height);

                                // When AfterFillTOP is at most MaxTOP and Top is positive this
                                // always holds, so each drawn cell raises MaxTOP by its Top: with
                                // MaxTOP 5 and Top 0.3, two cells leave MaxTOP at 5.6 and the next
                                // cell starts 0.3 lower.
                                if (MaxTOP < Math.Max(MaxTOP, item.AfterFillTOP) + item.Top)
                                    MaxTOP = Math.Max(MaxTOP, item.AfterFillTOP) + item.Top;
                            }

                        columnIndex++;
                    }

                    // Build SubTables
                    foreach (var sub in SubTables)
                    {
                        var mainTabIndex =
                            Array.IndexOf(datatable.identifiers, sub.mainTableFindIdentifier);


                        // Sub-tables whose main identifier is not among this table's identifiers
                        // are skipped.
                        if (mainTabIndex != -1)
                        {
                            var readIdentifier = datatable.identifiers[mainTabIndex];
                            var checkName = readIdentifier;
                            // Unlike the cell loop, the wrapping characters are stripped only when
                            // the identifier contains "<", so a plain column name also works.
                            if (readIdentifier.Contains("<"))
                                checkName = readIdentifier.Substring(1, readIdentifier.Length - 2);

                            var DataOut = "";
                            if (datatable.data.Columns.Contains(checkName))
                                DataOut = datatable.data.Rows[i][checkName].ToString();
                            else //Ignore Column Name
                                DataOut = datatable.data.Rows[i][mainTabIndex].ToString();

                            // The match is an exact comparison of the cell's ToString text with
                            // findValue, so numbers and dates must be given in the same format the
                            // DataTable produces.
                            if (readIdentifier == sub.mainTableFindIdentifier && DataOut == sub.findValue)
                            {
                                // Only the first OutText item with the sub-table's identifier
                                // supplies font and position.
                                var subItem = OutTextList.Where(item => item.Identifier == sub.identifier).ToList();
                                if (subItem.Count > 0)
                                {
                                    // One row height is added before the first line, so the
                                    // sub-table starts one line below its row.
                                    subTableOffset += lineHeight;
                                    var font = new Font(subItem[0].FontName, subItem[0].FontSize,
                                        subItem[0].FontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point,
                                        178);
                                    // Spacing between sub-table lines comes from its first line,
                                    // with the same millimetre-to-centimetre and 0.9 scaling as
                                    // rows.
                                    var subLineHeight =
                                        e.Graphics.MeasureString(sub.dataLines[0], font).Height / 10.0f *
                                        0.9f;
                                    foreach (var DataOut2 in sub.dataLines)
                                    {
                                        drawText(e.Graphics, DataOut2, subItem[0].Alignment, font, subItem[0].Left,
                                            Math.Max(MaxTOP, subItem[0].AfterFillTOP) + subItem[0].Top + lastTop +
                                            subTableOffset,
                                            subItem[0].Width, subItem[0].Height);
                                        if (MaxTOP < Math.Max(MaxTOP, subItem[0].AfterFillTOP) + subItem[0].Top)
                                            MaxTOP = Math.Max(MaxTOP, subItem[0].AfterFillTOP) + subItem[0].Top;

                                        subTableOffset += subLineHeight;
                                    }

                                    // Leaves the offset at the last line's position: with
                                    // lineHeight 0.5, subLineHeight 0.4 and three lines drawn at
                                    // +0.5, +0.9 and +1.3, the offset reaches 1.7 and drops back
                                    // to 1.3.
                                    subTableOffset -= subLineHeight;
                                }
                            }
                        }
                    }


                    // Moves the next row below this row and its sub-table: in the example above
                    // lastTop grows by 1.3 + 0.5 = 1.8 cm.
                    lastTop += subTableOffset + lineHeight;
                    idIndex++;
                }
            }


            // Afterwards lastTop holds the total row height plus MaxTOP, the base for the
            // post-fill pass: rows of 1.8 cm under a MaxTOP of 6 give 7.8.
            lastTop += MaxTOP;


            //MultiLineList
            foreach (var item in MultiLineList) //Fill
            {
                // Post-fill pass for items with nonzero AfterFillTOP, placed at max(lastTop,
                // AfterFillTOP) plus Top, so AfterFillTOP is a minimum start when data is short:
                // with Top 0.5 and AfterFillTOP 10, lastTop 7.8 gives 10.5 and lastTop 12 gives
                // 12.5.
                if (item.AfterFillTOP == 0) continue;

                if (singleData.ContainsKey(item.Identifier.ToLower()))
                    item.OutData = singleData[item.Identifier.ToLower()];
                var font = new Font(item.FontName, item.FontSize, item.FontBold ? FontStyle.Bold : FontStyle.Regular,
                    GraphicsUnit.Point, 178);
                var y = drawTextMultiline(e.Graphics, item.OutData, item.Alignment, font, item.Left,
                    Math.Max(lastTop, item.AfterFillTOP) + item.Top, item.Width, item.Height);

                // The frame starts at the same shifted top as the text, and its height comes out
                // as the wrapped line count times the line height.
                if (item.DrawRectAround)
                    //Calc Y
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black, 0.5f),
                        (item.Left - leftMargin + leftMarginAdjustment) * 10,
                        (Math.Max(lastTop, item.AfterFillTOP) + item.Top) *
                        10,
                        (item.Width - item.Left) * 10,
                        (float) y - (item.Top + Math.Max(lastTop, item.AfterFillTOP)) * 10);
            }

            //End For Multilines

            //Lines
            foreach (var item in LinesList)
            {
                // Both ends of the line or box are moved down by the same base, so its shape is
                // unchanged.
                if (item.AfterFillTOP == 0) continue;
                if (item.Rectangle)
                    e.Graphics.DrawRectangle(new Pen(Brushes.Black, 0.1f),
                        (item.X1 - leftMargin + leftMarginAdjustment) * 10,
                        (Math.Max(lastTop, item.AfterFillTOP) + item.Y1 - topMargin) * 10,
                        (item.X2 - item.X1) * 10, (item.Y2 - item.Y1) * 10);
                else
                    e.Graphics.DrawLine(new Pen(Brushes.Black, 0.1f),
                        (item.X1 - leftMargin + leftMarginAdjustment) * 10,
                        (Math.Max(lastTop, item.AfterFillTOP) + item.Y1 - topMargin) * 10,
                        (item.X2 - leftMargin + leftMarginAdjustment) * 10,
                        (Math.Max(lastTop, item.AfterFillTOP) + item.Y2 - topMargin) * 10);
            }

            //InText
            foreach (var item in InTextList)
            {
                if (item.AfterFillTOP == 0) continue;
                var font = new Font(item.FontName, item.FontSize, item.FontBold ? FontStyle.Bold : FontStyle.Regular,
                    GraphicsUnit.Point, 178);
                drawText(e.Graphics, item.Text, item.Alignment, font, item.Left,
                    Math.Max(lastTop, item.AfterFillTOP) + item.Top, item.Width, item.Height);
            }

            //OutText
            foreach (var item in OutTextList)
            {
                // Here OutData is not cleared, so a missing key keeps whatever value the item held
                // before.
                if (item.AfterFillTOP == 0) continue;
                if (singleData.ContainsKey(item.Identifier.ToLower()))
                    item.OutData = singleData[item.Identifier.ToLower()];
                var font = new Font(item.FontName, item.FontSize, item.FontBold ? FontStyle.Bold : FontStyle.Regular,
                    GraphicsUnit.Point, 178);

                drawText(e.Graphics, item.OutData, item.Alignment, font, item.Left,
                    Math.Max(lastTop, item.AfterFillTOP) + item.Top, item.Width, item.Height);
            }

            //Images
            foreach (var item in ImagesList)
            {
                if (item.AfterFillTOP == 0) continue;
                var o = item.bitmap;
                e.Graphics.DrawImage(item.bitmap,
                    new Rectangle((int) ((item.Left - leftMargin + leftMarginAdjustment) * 10),
                        (int) ((Math.Max(lastTop, item.AfterFillTOP) + item.Top - topMargin) * 10),
                        (int) ((item.Width == -1
                                   ? item.Height / o.Height * o.Width
                                   : item.Width) *
                               10),
                        (int) ((item.Height == -1
                                   ? item.Width / o.Width * o.Height
                                   : item.Height) *
                               10)), 0, 0,
                    o.Width, o.Height,
                    GraphicsUnit.Pixel);
            }


            // The whole receipt goes on one page; anything past the bottom of the page is not
            // continued on another.
            e.HasMorePages = false;
        }

        /// <summary>
        /// PaperSize.Width is in hundredths of an inch, turned into centimetres; the margin centres
        /// the 7.9 cm strip: 315 gives 8.001 cm and a margin of about 0.05 cm, and with Abs a 7.5
        /// cm paper gives 0.2 cm.
        /// </summary>
        private void printerMargin(PrintPageEventArgs e)
        {
            var pageWidth = e.PageSettings.PaperSize.Width / 100.0f;
            pageWidth *= 2.54f; //Inch to cm
            var realWidth = 7.9f;
            leftMargin =
                Math.Abs(
                    (pageWidth - realWidth) / 2);
            // Vertical positions are used as given in the template.
            topMargin = 0;
        }

        /// <summary>
        /// x2 is the right edge of the box and y2 is not used; text is placed by alignment but
        /// neither wrapped nor clipped. Centre example: x1 1, x2 7, leftMargin 0.05 and text 20 mm
        /// wide give 9.5 + (60 - 20) / 2 = 29.5 mm.
        /// </summary>
        private void drawText(Graphics g, string txt, TemplateTextAlignment alignment, Font font, float x1, float y1,
            float x2, float y2)
        {
            var x = (x1 - leftMargin) * 10;
            switch (alignment)
            {
                case TemplateTextAlignment.Left:
                    x = (x1 - leftMargin) * 10;
                    break;
                case TemplateTextAlignment.Right:
                    x = (x2 - leftMargin) * 10 - g.MeasureString(txt, font).Width;
                    break;
                case TemplateTextAlignment.Center:
                    x = (x1 - leftMargin) * 10 + ((x2 - leftMargin) * 10 - (x1 - leftMargin) * 10 -
                                                  g.MeasureString(txt, font).Width) / 2;
                    break;
            }


            // leftMarginAdjustment is added after alignment, so it shifts the text without
            // changing how it is aligned.
            g.DrawString(txt, font, Brushes.Black, x + leftMarginAdjustment * 10, (y1 - topMargin) * 10);
        }

        /// <summary>
        /// Wraps text greedily inside the box from x1 to x2, draws it and returns the bottom of the
        /// last line in millimetres for framing.
        /// </summary>
        private double drawTextMultiline(Graphics g, string txt, TemplateTextAlignment alignment, Font font, float x1,
            float y1, float x2, float y2)
        {
            var x = ((x1 - leftMargin) * 10) + leftMarginAdjustment * 10;
            var y = (y1 - topMargin) * 10;
            var width = (x2 - x1) * 10;
            txt = txt ?? "";
            // Only single spaces split words; newlines are not line breaks.
            var words = txt.Split(' ');
            var currentLine = new StringBuilder();
            var wrappedLines = new List<string>();
            // Height of the whole string, which for text without newlines is one line height; it
            // is also the step between drawn lines.
            var lineHeight = g.MeasureString(txt, font).Height;

            // Iterate through the words to fit them into lines within the specified width
            foreach (var word in words)
            {
                var testLine = currentLine.Length == 0 ? word : $"{currentLine} {word}";
                var testLineSize = g.MeasureString(testLine, font);

                // A word is appended while the line still fits; a word wider than the box gets its
                // own line unbroken and runs past the right edge.
                if (testLineSize.Width <= width)
                {
                    currentLine.Append(currentLine.Length == 0 ? word : " " + word);
                }
                else
                {
                    wrappedLines.Add(currentLine.ToString());
                    currentLine.Clear().Append(word);
                }
            }

            // The last line is always added, so empty text still yields one empty line and a
            // result one line tall.
            wrappedLines.Add(currentLine.ToString()); // Add the last line

            // Draw the wrapped lines
            foreach (var line in wrappedLines)
            {
                var tempX = x;
                if (alignment == TemplateTextAlignment.Center)
                {
                    var lineSize = g.MeasureString(line, font);
                    // Centres each line within the box width; Right places its end at the box's
                    // right edge.
                    tempX += (width - lineSize.Width) / 2;
                }
                else if (alignment == TemplateTextAlignment.Right)
                {
                    var lineSize = g.MeasureString(line, font);
                    tempX += width - lineSize.Width;
                }

                g.DrawString(line, font, Brushes.Black, tempX, y);
                y += lineHeight;
            }

            // Example: y1 of 2 cm, a 4 mm line height and three lines give 20 + 12 = 32 mm.
            return (y1 - topMargin) * 10 + lineHeight * wrappedLines.Count; // Return the total text height
        }


        /// <summary>
        /// Keys are stored lowercased; a repeated key keeps its first value, and the warning
        /// appears only when running in the IDE.
        /// </summary>
        public void SingleData(string Key, string Value)
        {
            if (!singleData.ContainsKey(Key.ToLower()))
            {
                singleData.Add(Key.ToLower(), Value);
                return;
            }

            if (Engines.IsRunningInIde)
                MessageBox.Show("The key: " + Key + " already exist");
        }

        /// <summary>
        /// A missing file is ignored without notice, so the receipt prints without the image.
        /// </summary>
        public void AddImage(string imagePath, double left, double top, double width, double height,
            double AfterFillTOP = 0.0)
        {
            var newImage = new TemplateImagesClass2();
            if (!File.Exists(imagePath)) return;
            var bitmap = new Bitmap(imagePath);
            AddImage(bitmap, left, top, width, height, AfterFillTOP);
        }

        /// <summary>
        /// Position and size are in template centimetres, with -1 allowed for Width or Height; an
        /// AfterFillTOP of zero puts the image in the pre-fill pass.
        /// </summary>
        public void AddImage(Bitmap bitmap, double left, double top, double width, double height,
            double AfterFillTOP = 0.0)
        {
            var newImage = new TemplateImagesClass2();
            newImage.bitmap = bitmap;
            newImage.Left = left;
            newImage.Top = top;
            newImage.Width = width;
            newImage.Height = height;
            newImage.AfterFillTOP = AfterFillTOP;
            ImagesList.Add(newImage);
        }

        /// <summary>
        /// Each record is a type name followed by fields separated by ":=:"; a record with too few
        /// fields or a bad number throws and stops the parse.
        /// </summary>
        private void ParseLines(string[] Lines)
        {
            var section = "";

            foreach (var LineTemp in Lines)
            {
                // Lines starting with an apostrophe and empty lines are skipped; lines with only
                // spaces are not.
                if (LineTemp.StartsWith("'") || LineTemp.Length < 1) continue;
                var fields = LineTemp.Split(new[] {":=:"}, StringSplitOptions.None);
                // Section and EndSection compare with exact case, while record types below are
                // matched lowercased; the Section line itself matches no record case and adds
                // nothing.
                if (fields[0] == "Section")
                    section = fields[1];
                if (fields[0] == "EndSection")
                    section = "";

                // Keeps only records in sections the caller asked for.
                if (!Sections.Contains(section))
                {
                    continue;
                }

                switch (fields[0].ToLower())
                {
                    // Fields: X1, Y1, X2, Y2, rectangle flag, Obaque, FillColor, AfterFillTOP;
                    // bool.Parse accepts only True or False in any case, and int.Parse uses the
                    // current culture.
                    case "line":
                        var newLinesItems = new TemplateLinesClass2();
                        newLinesItems.SectionName = section;
                        newLinesItems.X1 = float.Parse(fields[1], CultureInfo.InvariantCulture);
                        newLinesItems.Y1 = float.Parse(fields[2], CultureInfo.InvariantCulture);
                        newLinesItems.X2 = float.Parse(fields[3], CultureInfo.InvariantCulture);
                        newLinesItems.Y2 = float.Parse(fields[4], CultureInfo.InvariantCulture);
                        newLinesItems.Rectangle = bool.Parse(fields[5]);
                        newLinesItems.Obaque = bool.Parse(fields[6]);
                        newLinesItems.FillColor = int.Parse(fields[7]);
                        newLinesItems.AfterFillTOP = float.Parse(fields[8], CultureInfo.InvariantCulture);
                        LinesList.Add(newLinesItems);
                        continue;
                    // Fields: Left, Top, right edge, Height, alignment, literal text, font name,
                    // size, bold, italic, underline, rotation angle, AfterFillTOP.
                    case "intext":
                        var newInTextItem = new TemplateInTextClass2();
                        newInTextItem.SectionName = section;
                        newInTextItem.Left = float.Parse(fields[1], CultureInfo.InvariantCulture);
                        newInTextItem.Top = float.Parse(fields[2], CultureInfo.InvariantCulture);
                        newInTextItem.Width = float.Parse(fields[3], CultureInfo.InvariantCulture);
                        newInTextItem.Height = float.Parse(fields[4], CultureInfo.InvariantCulture);
                        // "right" and "center" match in any case; any other value gives Left
                        // alignment.
                        newInTextItem.Alignment =
                            fields[5].ToLower().CompareTo("right") == 0
                                ? TemplateTextAlignment.Right
                                : fields[5].ToLower().CompareTo("center") == 0
                                    ? TemplateTextAlignment.Center
                                    : TemplateTextAlignment.Left;
                        newInTextItem.Text = fields[6];
                        newInTextItem.FontName = fields[7];
                        newInTextItem.FontSize = float.Parse(fields[8], CultureInfo.InvariantCulture);
                        newInTextItem.FontBold = bool.Parse(fields[9]);
                        newInTextItem.FontItalic = bool.Parse(fields[10]);
                        newInTextItem.FontUnderline = bool.Parse(fields[11]);
                        newInTextItem.RotationAngle = double.Parse(fields[12], CultureInfo.InvariantCulture);
                        newInTextItem.AfterFillTOP = float.Parse(fields[13], CultureInfo.InvariantCulture);
                        InTextList.Add(newInTextItem);
                        continue;
                    // Both record types share the first eleven fields; the identifier in field 6
                    // ties the item to singleData keys or table identifiers.
                    case "outtext":
                    case "multiline":
                        var newTemplateOutText = new TemplateOutTextClass2();
                        newTemplateOutText.SectionName = section;
                        newTemplateOutText.Left = float.Parse(fields[1], CultureInfo.InvariantCulture);
                        newTemplateOutText.Top = float.Parse(fields[2], CultureInfo.InvariantCulture);
                        newTemplateOutText.Width = float.Parse(fields[3], CultureInfo.InvariantCulture);
                        newTemplateOutText.Height = float.Parse(fields[4], CultureInfo.InvariantCulture);
                        newTemplateOutText.Alignment =
                            fields[5].ToLower().CompareTo("right") == 0
                                ? TemplateTextAlignment.Right
                                : fields[5].ToLower().CompareTo("center") == 0
                                    ? TemplateTextAlignment.Center
                                    : TemplateTextAlignment.Left;
                        newTemplateOutText.Identifier = fields[6];
                        newTemplateOutText.FontName = fields[7];
                        newTemplateOutText.FontSize = float.Parse(fields[8], CultureInfo.InvariantCulture);
                        newTemplateOutText.FontBold = bool.Parse(fields[9]);
                        newTemplateOutText.FontItalic = bool.Parse(fields[10]);
                        // outtext has AfterFillTOP in field 11; multiline has the frame flag there
                        // and AfterFillTOP in field 12.
                        if (fields[0].ToLower() == "outtext")
                        {
                            newTemplateOutText.AfterFillTOP = float.Parse(fields[11], CultureInfo.InvariantCulture);
                            OutTextList.Add(newTemplateOutText);
                        }
                        else
                        {
                            newTemplateOutText.DrawRectAround = fields[11].ToBool();
                            newTemplateOutText.AfterFillTOP = float.Parse(fields[12], CultureInfo.InvariantCulture);
                            MultiLineList.Add(newTemplateOutText);
                        }

                        break;
                    case "image":
                        // The path is relative to the working directory; a missing image is
                        // skipped so the template still loads.
                        if (File.Exists(fields[1]))
                        {
                            var newTemplateImage = new TemplateImagesClass2();
                            var orininalImage = new Bitmap(fields[1]);
                            newTemplateImage.bitmap = orininalImage;
                            newTemplateImage.Left = float.Parse(fields[2], CultureInfo.InvariantCulture);
                            newTemplateImage.Top = float.Parse(fields[3], CultureInfo.InvariantCulture);
                            newTemplateImage.Width = float.Parse(fields[4], CultureInfo.InvariantCulture);
                            newTemplateImage.Height = float.Parse(fields[5], CultureInfo.InvariantCulture);
                            newTemplateImage.AfterFillTOP = float.Parse(fields[6], CultureInfo.InvariantCulture);
                            ImagesList.Add(newTemplateImage);
                        }

                        break;
                }
            }
        }

        #region Nested type: TemplateImagesClass2

        private class TemplateInTextClass2
        {
            internal float Left, Top, Width, Height;
            internal TemplateTextAlignment Alignment;
            internal string Text, FontName;
            internal float FontSize;
            internal bool FontBold, FontItalic, FontUnderline;
            internal double RotationAngle;
            internal string SectionName;
            public float AfterFillTOP { get; set; }
        }

        /// <summary>
        /// Shared by outtext and multiline records; OutData is filled during printing and keeps its
        /// value from one page to the next.
        /// </summary>
        private class TemplateOutTextClass2
        {
            /// <summary>
            /// Width is the right edge of the box in centimetres, not a width.
            /// </summary>
            internal float Left, Top, Width, Height;
            internal TemplateTextAlignment Alignment;
            internal string Identifier, FontName;
            internal float FontSize;
            internal bool FontBold, FontItalic;
            internal string OutData;
            internal string SectionName;
            internal bool DrawRectAround;
            public float AfterFillTOP { get; set; }
        }

        /// <summary>
        /// Coordinates are doubles in centimetres; -1 in Width or Height means it is computed from
        /// the bitmap's aspect ratio.
        /// </summary>
        private class TemplateImagesClass2
        {
            internal Bitmap bitmap;
            internal double Left, Top, Width, Height;
            internal string SectionName;

            internal double AfterFillTOP { get; set; }
        }

        #endregion

        /// <summary>
        /// Endpoints of a line, or opposite corners of a box, in template centimetres.
        /// </summary>
        private class TemplateLinesClass2
        {
            protected internal float X1, Y1, X2, Y2;

            protected internal bool Rectangle, Obaque;
            protected internal int FillColor;
            internal string SectionName;
            public float AfterFillTOP { get; set; }
        }
    }
}
