/*
 * Renders each printed page of a template report into a WPF DrawingVisual for a DocumentPaginator,
 * taking all layout and data from the IdeaTemplatePrinting object passed to the constructor.
 * GetPage either draws a header band, a slice of tableData records and vertical grid lines, or,
 * when the caller holds a _dataTable, hands off to DrawFromDataTable, which prints each data-table
 * value at its matching OutText position and can add sub-table rows under a row. Both paths also
 * draw the images, computed out-texts, lines or rectangles and fixed in-texts whose Pages setting
 * matches the page. Template positions are in centimetres and become 96-per-inch
 * device-independent units through the factor 96 / 2.54. The yPosition field is a running vertical
 * cursor shared by the drawing helpers, so GetPage resets it and the helpers depend on the order
 * they are called in.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Privemex.Framework;

// ReSharper disable once CheckNamespace
namespace Privemex.Framework
{
    /// <summary>
    ///     Derived DocumentPaginator class for flow document print pagination
    ///     using a DrawingVisual object to render text and graphics
    /// </summary>
    public class IdeaPaginator : DocumentPaginator
    {
        /// <summary>
        /// Size set through the PageSize setter; GetPage uses it for column scaling, the grid-line
        /// bottom and the returned DocumentPage, while the PageSize getter reports the caller's
        /// value instead.
        /// </summary>
        private Size _pageSize;
        /// <summary>
        /// Vertical cursor in device-independent units: DrawDataHeader sets it to the bottom of the
        /// header band, each record row adds rowHeight, and DrawGridLines reads the final value to
        /// decide how far the column lines reach.
        /// </summary>
        private double yPosition;
        /// <summary>
        /// Half-open row range [startRow, endRow) for the current page, kept in fields so the
        /// "records" out-text can report endRow - startRow.
        /// </summary>
        private int startRow;
        private int endRow;
        /// <summary>
        /// Supplies page count, size, margins, fonts, paddings, table headers and rows, the data
        /// table and sub-tables, and every image, line and text element drawn.
        /// </summary>
        private readonly IdeaTemplatePrinting _callerRefrence;
        /// <summary>
        /// Horizontal scale applied to every header and field width so the table fills the space
        /// between the margins; GetPage keeps it at 1 or more.
        /// </summary>
        private double growCloumnBy;

        /// <summary>
        /// The page count is known up front from the caller, so pagination is reported as complete.
        /// </summary>
        public override bool IsPageCountValid => true;

        /// <summary>
        /// Read from the caller on every access; GetPage compares against the same value to decide
        /// which page is the last one.
        /// </summary>
        public override int PageCount => _callerRefrence.PageCount;

        public override Size PageSize
        {
            get => _callerRefrence.PageSize;
            set => _pageSize = value;
        }

        /// <summary>
        /// No IDocumentPaginatorSource backs this paginator; pages exist only as the visuals built
        /// in GetPage.
        /// </summary>
        public override IDocumentPaginatorSource Source => null;

        public IdeaPaginator(IdeaTemplatePrinting callerRefrence)
        {
            // Only the reference is stored; nothing is measured until GetPage runs.
            _callerRefrence = callerRefrence;
        }

        /// <summary>
        /// Builds one page: on the tableData path it draws header, records and grid lines first,
        /// then images, out-texts, lines and in-texts, so later items paint over earlier ones.
        /// Negative page numbers become page 0; a page past the end gives an empty row range.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            // The field still holds the value left by the previous page, so the cursor must start
            // again at the top.
            yPosition = 0;
            if (pageNumber < 0) pageNumber = 0;
            // A loaded data table takes a separate layout path with no header band and no grid
            // lines.
            if (_callerRefrence._dataTable != null)
                return DrawFromDataTable(pageNumber);

            // Sum of the template header widths, the table's unscaled width.
            var totalTableSize = 0.0;
            foreach (var header in _callerRefrence.tableHeader)
                totalTableSize += header.Width;

            // Width between the margins divided by the table width. Example: a 793.7-unit page
            // with 2 cm margins on both sides leaves 793.7 - 4 * 96 / 2.54 = 642.5; with headers
            // summing to 400 the factor is about 1.61.
            growCloumnBy = (_pageSize.Width - (_callerRefrence.LeftMargin + _callerRefrence.RightMargin) * 96.0 / 2.54) / totalTableSize;
            // A table wider than the page keeps its template widths instead of shrinking.
            if (growCloumnBy < 1) growCloumnBy = 1;
            // Example: rowsPerPage 20 on page index 2 gives rows 40 up to but not including 60,
            // cut back to the row count on the last page.
            startRow = pageNumber * _callerRefrence.rowsPerPage;
            endRow = startRow + _callerRefrence.rowsPerPage;
            if (endRow > _callerRefrence.tableData.Count) endRow = _callerRefrence.tableData.Count;

            // Everything on the page is recorded into this visual; leaving the using block closes
            // the DrawingContext so the content is committed before the page is returned.
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // The header has to run before the records because it sets yPosition to the top of
                // the first record row.
                DrawDataHeader(dc, _callerRefrence.LeftMargin * 96.0 / 2.54, _callerRefrence.TopMargin * 96.0 / 2.54);
                DrawDataRecords(dc, startRow, endRow, _callerRefrence.LeftMargin * 96.0 / 2.54);

                // Grid lines come after the records because their bottom depends on how far
                // yPosition moved.
                DrawGridLines(dc);

                // An image is drawn when its Pages setting is All, FirstPage on page 0, or
                // LastPage on page PageCount - 1.
                foreach (var image in _callerRefrence.Images)
                    if (image.Pages == TemplatePagesDefinition.All ||
                        image.Pages == TemplatePagesDefinition.FirstPage && pageNumber == 0 ||
                        image.Pages == TemplatePagesDefinition.LastPage && pageNumber == _callerRefrence.PageCount - 1)
                    {
                        // Converts the GDI+ bitmap to a WPF image by saving it as BMP into memory.
                        MemoryStream memstr = new MemoryStream();
                        image.bitmap.Save(memstr, ImageFormat.Bmp);
                        var bi = new BitmapImage();
                        bi.BeginInit();
                        // Saving leaves the stream at its end; rewinding lets BitmapImage read the
                        // image from the start.
                        memstr.Seek(0, SeekOrigin.Begin);
                        bi.StreamSource = memstr;
                        bi.EndInit();
                        // Left, Top, Width and Height are in centimetres; for example Left 1 cm
                        // lands at about 37.8 units.
                        dc.DrawImage(bi, new Rect(image.Left * 96.0 / 2.54, image.Top * 96.0 / 2.54, image.Width * 96.0 / 2.54, image.Height * 96.0 / 2.54));
                    }

                foreach (var inOutText in _callerRefrence.OutText)
                {
                    // Negated form of the image page test: skip unless the element is for All
                    // pages, FirstPage on page 0 or LastPage on the last page.
                    if (inOutText.Pages != TemplatePagesDefinition.All && (inOutText.Pages != TemplatePagesDefinition.FirstPage || pageNumber != 0) && (inOutText.Pages != TemplatePagesDefinition.LastPage || pageNumber != _callerRefrence.PageCount - 1)) continue;

                    // A '<' marks a placeholder: the text from the first '<' to the first '>',
                    // brackets included, is looked up in singleData and replaced inside the
                    // identifier by its value, keeping the surrounding text.
                    if (inOutText.Identifier.Contains('<'))
                    {
                        var startFrom = inOutText.Identifier.IndexOf('<');
                        var endTo = inOutText.Identifier.IndexOf('>');
                        var identifierInText = inOutText.Identifier.Substring(startFrom, endTo - startFrom + 1);
                        // The key is lower-cased before lookup, so singleData entries with
                        // upper-case keys never match; the Replace still uses the placeholder as
                        // written. An unknown placeholder blanks the whole output text.
                        if (_callerRefrence.singleData.Keys.Contains(identifierInText.ToLower()))
                        {
                            var val = _callerRefrence.singleData[identifierInText.ToLower()];

                            // Example: identifier "Total: <sum>" with singleData["<sum>"] = "42"
                            // gives OutData "Total: 42".
                            inOutText.OutData = inOutText.Identifier.Replace(identifierInText, val);
                        }
                        else
                            inOutText.OutData = "";

                        // These overrides run after the lookup and replace its result:
                        // "pagenumber" prints e.g. "page 3 of 5" for page index 2 of 5, and
                        // "records" prints e.g. "count 20 of 57"; when both words appear the
                        // records text is kept.
                        if (inOutText.Identifier.ToLower().Contains("pagenumber"))
                            inOutText.OutData = "page " + (pageNumber + 1).ToString() + " of " + _callerRefrence.PageCount;

                        if (inOutText.Identifier.ToLower().Contains("records"))
                            inOutText.OutData = "count " + (endRow - startRow).ToString() + " of " + _callerRefrence.tableData.Count;
                    }

                    // A new parser for every element; it is used only for arithmetic identifiers.
                    var mt = new MathParser();

                    // Identifiers containing "ERROR" are skipped, so nothing is drawn for them.
                    if (!inOutText.Identifier.Contains("ERROR"))
                    {
                        // Any operator character, including a '-' inside a placeholder name, sends
                        // the element to the calculator, which evaluates the identifier with
                        // spaces removed rather than OutData.
                        if (inOutText.Identifier.Contains('+') || inOutText.Identifier.Contains('-') || inOutText.Identifier.Contains('/') || inOutText.Identifier.Contains('*') || inOutText.Identifier.Contains('^'))
                        {
                            var formattedText = GetFormattedText(mt.Calculate(inOutText.Identifier.Replace(" ", ""), out _, false).ToString(), inOutText.FontName, inOutText.FontSize, inOutText.FontBold, inOutText.FontItalic);


                            // Anchors: Center uses the midpoint of Left and Width, Right uses
                            // Width as the right edge, Left uses Left; the FormattedText alignment
                            // centres or right-aligns the text about that x. Example: Left 2 cm,
                            // Width 10 cm centres the text on 6 cm, about 226.8 units.
                            switch (inOutText.Alignment)
                            {
                                case TemplateTextAlignment.Center:
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    dc.DrawText(formattedText, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                case TemplateTextAlignment.Right:
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    dc.DrawText(formattedText, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                default:
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    dc.DrawText(formattedText, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                            }
                        }
                        else
                        {
                            // Non-arithmetic elements print OutData as resolved above; without a
                            // '<' placeholder this is whatever OutData already held.
                            var formattedText = GetFormattedText(inOutText.OutData, inOutText.FontName, inOutText.FontSize, inOutText.FontBold, inOutText.FontItalic);

                            switch (inOutText.Alignment)
                            {
                                case TemplateTextAlignment.Center:
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    dc.DrawText(formattedText, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                case TemplateTextAlignment.Right:
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    dc.DrawText(formattedText, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                default:
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    dc.DrawText(formattedText, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                            }
                        }
                    }
                }

                // Lines and rectangles share one list; the Rectangle flag picks the shape.
                foreach (var line in _callerRefrence.Lines)
                {
                    if (line.Pages != TemplatePagesDefinition.All && (line.Pages != TemplatePagesDefinition.FirstPage || pageNumber != 0) && (line.Pages != TemplatePagesDefinition.LastPage || pageNumber != _callerRefrence.PageCount - 1)) continue;

                    // Obaque fills a rectangle with FillColor unpacked by ColorConvert, otherwise
                    // the fill is transparent; plain lines ignore the fill.
                    Brush fillColor = line.Obaque ? new SolidColorBrush(ColorConvert(line.FillColor)) : Brushes.Transparent;
                    if (line.Rectangle)
                    {
                        // A Rect built from two corners contains both points, so X2, Y2 may lie
                        // left of or above X1, Y1.
                        dc.DrawRectangle(fillColor, new Pen(Brushes.Black, 1), new Rect(new Point(line.X1 * 96.0 / 2.54, line.Y1 * 96.0 / 2.54), new Point(line.X2 * 96.0 / 2.54, line.Y2 * 96.0 / 2.54)));
                    }
                    else
                    {
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(line.X1 * 96.0 / 2.54, line.Y1 * 96.0 / 2.54), new Point(line.X2 * 96.0 / 2.54, line.Y2 * 96.0 / 2.54));
                    }

                }
                //INTEXT
                foreach (var inOutText in _callerRefrence.InText)
                {
                    if (inOutText.Pages != TemplatePagesDefinition.All && (inOutText.Pages != TemplatePagesDefinition.FirstPage || pageNumber != 0) && (inOutText.Pages != TemplatePagesDefinition.LastPage || pageNumber != _callerRefrence.PageCount - 1)) continue;

                    // In-texts print their fixed Text and, unlike out-texts, also apply underline.
                    var formattedText = GetFormattedText(inOutText.Text, inOutText.FontName, inOutText.FontSize, inOutText.FontBold, inOutText.FontItalic, inOutText.FontUnderline);

                    // A nonzero angle goes through DrawRotatedString, where an alignment other
                    // than Left, Right or Center draws nothing; the unrotated switch falls back to
                    // Left instead.
                    if (inOutText.RotationAngle != 0)
                    {
                        switch (inOutText.Alignment)
                        {
                            case TemplateTextAlignment.Right:
                                DrawRotatedString(dc, formattedText, inOutText.RotationAngle, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54), TextAlignment.Right, VerticalAlignment.Top, TextAlignment.Right);
                                break;
                            case TemplateTextAlignment.Left:
                                DrawRotatedString(dc, formattedText, inOutText.RotationAngle, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54), TextAlignment.Left, VerticalAlignment.Top, TextAlignment.Left);
                                break;
                            case TemplateTextAlignment.Center:
                                DrawRotatedString(dc, formattedText, inOutText.RotationAngle, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54), TextAlignment.Center, VerticalAlignment.Top, TextAlignment.Center);
                                break;
                            default: break;
                        }
                    }
                    else
                    {



                        // Unrotated in-texts use the same anchors as out-texts.
                        switch (inOutText.Alignment)
                        {
                            case TemplateTextAlignment.Center:
                                formattedText.TextAlignment = TextAlignment.Center;
                                dc.DrawText(formattedText, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                break;
                            case TemplateTextAlignment.Right:
                                formattedText.TextAlignment = TextAlignment.Right;
                                dc.DrawText(formattedText, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                break;
                            default:
                                formattedText.TextAlignment = TextAlignment.Left;
                                dc.DrawText(formattedText, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                break;
                        }
                    }

                }
            }



            // The bleed box and the content box both cover the whole _pageSize.
            return new DocumentPage(visual, _pageSize, new Rect(_pageSize), new Rect(_pageSize));
        }

        /// <summary>
        /// Layout for a bound data table: no header band, no column scaling and no grid lines.
        /// Images, out-texts, lines and in-texts are drawn first and the records last, so row text
        /// lies on top of them.
        /// </summary>
        private DocumentPage DrawFromDataTable(int pageNumber)
        {
            startRow = pageNumber * _callerRefrence.rowsPerPage;
            endRow = startRow + _callerRefrence.rowsPerPage;

            // Cap to the data table's rows; past the last page the range is empty.
            if (endRow > _callerRefrence._dataTable.Data.Rows.Count) endRow = _callerRefrence._dataTable.Data.Rows.Count;

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {

                // Same page filter and bitmap conversion as in GetPage.
                foreach (var image in _callerRefrence.Images)
                    if (image.Pages == TemplatePagesDefinition.All ||
                        image.Pages == TemplatePagesDefinition.FirstPage && pageNumber == 0 ||
                        image.Pages == TemplatePagesDefinition.LastPage && pageNumber == _callerRefrence.PageCount - 1)
                    {
                        MemoryStream memstr = new MemoryStream();
                        image.bitmap.Save(memstr, ImageFormat.Bmp);
                        var bi = new BitmapImage();
                        bi.BeginInit();
                        memstr.Seek(0, SeekOrigin.Begin);
                        bi.StreamSource = memstr;
                        bi.EndInit();
                        dc.DrawImage(bi, new Rect(image.Left * 96.0 / 2.54, image.Top * 96.0 / 2.54, image.Width * 96.0 / 2.54, image.Height * 96.0 / 2.54));
                    }

                // Out-texts, lines and in-texts repeat GetPage's handling; only their order
                // relative to the records differs.
                foreach (var inOutText in _callerRefrence.OutText)
                {
                    if (inOutText.Pages != TemplatePagesDefinition.All && (inOutText.Pages != TemplatePagesDefinition.FirstPage || pageNumber != 0) && (inOutText.Pages != TemplatePagesDefinition.LastPage || pageNumber != _callerRefrence.PageCount - 1)) continue;

                    if (inOutText.Identifier.Contains('<'))
                    {
                        var startFrom = inOutText.Identifier.IndexOf('<');
                        var endTo = inOutText.Identifier.IndexOf('>');
                        var identifierInText = inOutText.Identifier.Substring(startFrom, endTo - startFrom + 1);
                        if (_callerRefrence.singleData.Keys.Contains(identifierInText.ToLower()))
                        {
                            var val = _callerRefrence.singleData[identifierInText.ToLower()];

                            inOutText.OutData = inOutText.Identifier.Replace(identifierInText, val);
                        }
                        else
                            inOutText.OutData = "";

                        if (inOutText.Identifier.ToLower().Contains("pagenumber"))
                            inOutText.OutData = "page " + (pageNumber + 1).ToString() + " of " + _callerRefrence.PageCount;

                        // The total here is tableData.Count, as in GetPage.
                        if (inOutText.Identifier.ToLower().Contains("records"))
                            inOutText.OutData = "count " + (endRow - startRow) + " of " + _callerRefrence.tableData.Count;
                    }

                    var mt = new MathParser();

                    if (!inOutText.Identifier.Contains("ERROR"))
                    {
                        if (inOutText.Identifier.Contains('+') || inOutText.Identifier.Contains('-') || inOutText.Identifier.Contains('/') || inOutText.Identifier.Contains('*') || inOutText.Identifier.Contains('^'))
                        {
                            var formattedText = GetFormattedText(mt.Calculate(inOutText.Identifier.Replace(" ", ""), out _, false).ToString(), inOutText.FontName, inOutText.FontSize, inOutText.FontBold, inOutText.FontItalic);

                            switch (inOutText.Alignment)
                            {
                                case TemplateTextAlignment.Center:
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    dc.DrawText(formattedText, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                case TemplateTextAlignment.Right:
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    dc.DrawText(formattedText, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                default:
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    dc.DrawText(formattedText, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                            }
                        }
                        else
                        {
                            var formattedText = GetFormattedText(inOutText.OutData, inOutText.FontName, inOutText.FontSize, inOutText.FontBold, inOutText.FontItalic);
                            switch (inOutText.Alignment)
                            {
                                case TemplateTextAlignment.Center:
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    dc.DrawText(formattedText, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                case TemplateTextAlignment.Right:
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    dc.DrawText(formattedText, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                                default:
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    dc.DrawText(formattedText, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                    break;
                            }
                        }
                    }
                }

                //Lines
                foreach (var line in _callerRefrence.Lines)
                {
                    if (line.Pages != TemplatePagesDefinition.All && (line.Pages != TemplatePagesDefinition.FirstPage || pageNumber != 0) && (line.Pages != TemplatePagesDefinition.LastPage || pageNumber != _callerRefrence.PageCount - 1)) continue;

                    Brush fillColor = (line.Obaque) ? new SolidColorBrush(ColorConvert(line.FillColor)) : Brushes.Transparent;
                    if (line.Rectangle)
                    {
                        dc.DrawRectangle(fillColor, new Pen(Brushes.Black, 1), new Rect(new Point(line.X1 * 96.0 / 2.54, line.Y1 * 96.0 / 2.54), new Point(line.X2 * 96.0 / 2.54, line.Y2 * 96.0 / 2.54)));
                    }
                    else
                    {
                        dc.DrawLine(new Pen(Brushes.Black, 1), new Point(line.X1 * 96.0 / 2.54, line.Y1 * 96.0 / 2.54), new Point(line.X2 * 96.0 / 2.54, line.Y2 * 96.0 / 2.54));
                    }

                }
                //INTEXT
                foreach (var inOutText in _callerRefrence.InText)
                {
                    if (inOutText.Pages != TemplatePagesDefinition.All && (inOutText.Pages != TemplatePagesDefinition.FirstPage || pageNumber != 0) && (inOutText.Pages != TemplatePagesDefinition.LastPage || pageNumber != _callerRefrence.PageCount - 1)) continue;
                    var formattedText = GetFormattedText(inOutText.Text, inOutText.FontName, inOutText.FontSize, inOutText.FontBold, inOutText.FontItalic, inOutText.FontUnderline);

                    if (inOutText.RotationAngle != 0)
                    {
                        switch (inOutText.Alignment)
                        {
                            case TemplateTextAlignment.Right:
                                DrawRotatedString(dc, formattedText, inOutText.RotationAngle, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54), TextAlignment.Right, VerticalAlignment.Top, TextAlignment.Right);
                                break;
                            case TemplateTextAlignment.Left:
                                DrawRotatedString(dc, formattedText, inOutText.RotationAngle, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54), TextAlignment.Left, VerticalAlignment.Top, TextAlignment.Left);
                                break;
                            case TemplateTextAlignment.Center:
                                DrawRotatedString(dc, formattedText, inOutText.RotationAngle, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54), TextAlignment.Center, VerticalAlignment.Top, TextAlignment.Center);
                                break;
                            default: break;
                        }
                    }
                    else
                    {

                        switch (inOutText.Alignment)
                        {
                            case TemplateTextAlignment.Center:
                                formattedText.TextAlignment = TextAlignment.Center;
                                dc.DrawText(formattedText, new Point((inOutText.Left + inOutText.Width) / 2 * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                break;
                            case TemplateTextAlignment.Right:
                                formattedText.TextAlignment = TextAlignment.Right;
                                dc.DrawText(formattedText, new Point(inOutText.Width * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                break;
                            default:
                                formattedText.TextAlignment = TextAlignment.Left;
                                dc.DrawText(formattedText, new Point(inOutText.Left * 96.0 / 2.54, inOutText.Top * 96.0 / 2.54));
                                break;
                        }
                    }

                }

                // Records start from the yPosition of 0 set in GetPage, so each row's offset is
                // added to every out-text's own Top.
                DrawDataTableRecords(dc, startRow, endRow, _callerRefrence.LeftMargin * 96.0 / 2.54);
            }



            return new DocumentPage(visual, _pageSize, new Rect(_pageSize), new Rect(_pageSize));

        }

        /// <summary>
        /// Draws data-table rows from startIndex to endIndex - 1. For each row, each identifier in
        /// _dataTable.Identifiers is matched against the OutText definitions, and the value at the
        /// same column position is printed at that definition's Left/Top, shifted down by
        /// yPosition. The position in Identifiers serves as the column index, so Identifiers has to
        /// list the columns in the data table's order.
        /// </summary>
        private void DrawDataTableRecords(DrawingContext dc, int startIndex, int endIndex,
                                                                                     double xPosition)
        {
            var currRow = 0;
            // Math.Min keeps the loop inside the table even when endIndex exceeds the row count.
            for (var i = startIndex; i < Math.Min(_callerRefrence._dataTable.Data.Rows.Count, endIndex); i++)
            {
                var fieldIndex = 0;
                var xPos = xPosition;
                currRow++;
                var hasSubTable = false;

                // Reset for every row; after a match it holds the sub-table to print under this
                // row.
                SubTableClass subInfo = null;
                foreach (var identifier in _callerRefrence._dataTable.Identifiers)
                {
                    // Only the first matching sub-table per row is kept; once one is found, later
                    // identifiers skip the search.
                    if (!hasSubTable)
                    {
                        // Identifiers carry one wrapping character on each side, so "<id>" names
                        // column "id"; a sub-table matches when it belongs to this identifier and
                        // its IdToFind equals the row's value in that column converted with
                        // ToLong.
                        subInfo = _callerRefrence._subTables.Find(Q => Q.MainTableColumnIdentifier.Equals(identifier) &&
                                                                       Q.IdToFind.Equals(_callerRefrence._dataTable.Data.Rows[i][identifier.Substring(1, identifier.Length - 2)].ToLong()));

                        if (subInfo != null)
                        {
                            // The match is confirmed by comparing the value's text with the text
                            // of IdToFind before the sub-table is used.
                            if (_callerRefrence._dataTable.Data.Rows[i][identifier.Substring(1, identifier.Length - 2)].ToString().Equals(subInfo.IdToFind.ToString()))
                            {
                                hasSubTable = true;
                            }
                        }
                    }

                    // Every out-text whose identifier equals this column's identifier receives the
                    // value, so one column can be printed in several places.
                    foreach (var currTextDef in _callerRefrence.OutText)
                    {
                        if (identifier == currTextDef.Identifier)
                        {
                            var valueToPrint = "";

                            // The row is indexed by position fieldIndex, not by column name.
                            valueToPrint = _callerRefrence._dataTable.Data.Rows[i][fieldIndex].ToString();

                            // Numbers containing a '.' get two decimals, e.g. "3.14159" becomes
                            // "3.14" and "2.5" becomes "2.50"; numbers without a '.' such as "12"
                            // stay as they are.
                            if (valueToPrint.IsNumeric() && valueToPrint.IsRegexMatchExists("\\."))
                                valueToPrint = valueToPrint.ToDouble().ToString("0.00");

                            // Row values use the caller's base font without bold, italic or
                            // underline, whatever the out-text definition says.
                            var formattedText1 = GetFormattedText(valueToPrint, _callerRefrence.FontName, _callerRefrence.FontSize, false, false, false);
                            switch (currTextDef.Alignment)
                            {
                                case TemplateTextAlignment.Center:
                                    formattedText1.TextAlignment = TextAlignment.Center;
                                    dc.DrawText(formattedText1, new Point((currTextDef.Left + currTextDef.Width) / 2 * 96.0 / 2.54, yPosition + (currTextDef.Top) * 96.0 / 2.54));
                                    break;
                                case TemplateTextAlignment.Right:
                                    formattedText1.TextAlignment = TextAlignment.Right;
                                    dc.DrawText(formattedText1, new Point(currTextDef.Width * 96.0 / 2.54, yPosition + (currTextDef.Top) * 96.0 / 2.54));
                                    break;
                                default:
                                    formattedText1.TextAlignment = TextAlignment.Left;
                                    dc.DrawText(formattedText1, new Point(currTextDef.Left * 96.0 / 2.54, yPosition + (currTextDef.Top) * 96.0 / 2.54));
                                    break;
                            }
                            xPos += currTextDef.Width * growCloumnBy;


                        }

                    }
                    // fieldIndex follows the identifier's position and is the column index read
                    // above.
                    fieldIndex++;
                }
                // Each data row moves the cursor down one rowHeight, whether or not any of its
                // columns matched an out-text.
                yPosition += _callerRefrence.rowHeight;

                // Sub-table rows are printed directly below the parent row and are not counted
                // against rowsPerPage, so each printed sub-row adds another rowHeight to the page.
                if (hasSubTable)
                {
                    hasSubTable = false;

                    // Finds the column position of the sub-table's key identifier to compare the
                    // row value once more, this time by index.
                    var tIndex = Array.FindIndex(_callerRefrence._dataTable.Identifiers, w => w.Equals(subInfo.MainTableColumnIdentifier));
                    if (subInfo.IdToFind.ToString() == _callerRefrence._dataTable.Data.Rows[i][tIndex].ToString())
                    {

                        foreach (System.Data.DataRow row in subInfo.Data.Rows)
                        {
                            var subFieldIndex = 0;
                            var printCount = false;
                            // Sub-table columns are matched to out-text definitions by identifier
                            // and read by position, like the main rows.
                            foreach (var currIdentifier in subInfo.Identifiers)
                            {
                                foreach (var currTextDef in _callerRefrence.OutText)
                                {
                                    if (currIdentifier == currTextDef.Identifier)
                                    {
                                        // The value comes from the sub-row at subFieldIndex, so
                                        // subInfo.Identifiers has to follow the sub-table's column
                                        // order.
                                        printElement(dc, row[subFieldIndex].ToString(), currTextDef);
                                        printCount = true;
                                    }

                                }
                                subFieldIndex++;
                            }
                            // A sub-row that matched no out-text leaves the cursor where it is, so
                            // unmatched rows leave no gap.
                            if (printCount)
                                yPosition += _callerRefrence.rowHeight;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Draws one sub-table value at an out-text definition's position shifted down by the
        /// current yPosition, in the caller's plain base font, placed the same way as main
        /// data-table values.
        /// </summary>
        private void printElement(DrawingContext dc, string valueToPrint, TemplateOutTextClass2 outExpress)
        {
            var formattedText1 = GetFormattedText(valueToPrint, _callerRefrence.FontName, _callerRefrence.FontSize, false, false, false);
            switch (outExpress.Alignment)
            {
                case TemplateTextAlignment.Center:
                    formattedText1.TextAlignment = TextAlignment.Center;
                    dc.DrawText(formattedText1, new Point((outExpress.Left + outExpress.Width) / 2 * 96.0 / 2.54, yPosition + (outExpress.Top) * 96.0 / 2.54));
                    break;
                case TemplateTextAlignment.Right:
                    formattedText1.TextAlignment = TextAlignment.Right;
                    dc.DrawText(formattedText1, new Point(outExpress.Width * 96.0 / 2.54, yPosition + (outExpress.Top) * 96.0 / 2.54));
                    break;
                default:
                    formattedText1.TextAlignment = TextAlignment.Left;
                    dc.DrawText(formattedText1, new Point(outExpress.Left * 96.0 / 2.54, yPosition + (outExpress.Top) * 96.0 / 2.54));
                    break;
            }
        }

        /// <summary>
        /// Draws a vertical line at each boundary between adjacent columns, skipping the right edge
        /// of the last one, so n headers give n - 1 lines running down from the top margin.
        /// Example: left margin 2 cm (75.6), widths 100, 200, 100 and factor 1.5 put lines at x
        /// 225.6 and 525.6.
        /// </summary>
        private void DrawGridLines(DrawingContext dc)
        {

            double xPosition = _callerRefrence.LeftMargin * 96.0 / 2.54;

            // Takes whichever y is further down the page, so lines reach at least the bottom
            // margin even on a short last page.
            var theY = (yPosition > _pageSize.Height - _callerRefrence.BottomMargin * 96.0 / 2.54) ? yPosition : _pageSize.Height - _callerRefrence.BottomMargin * 96.0 / 2.54;

            var lineCount = 0;
            foreach (var header in _callerRefrence.tableHeader)
            {
                lineCount++;
                // Skipping the last header keeps a line off the table's right edge.
                if (lineCount == _callerRefrence.tableHeader.Count)
                    continue;
                xPosition += header.Width * growCloumnBy;
                dc.DrawLine(new Pen { Brush = Brushes.Black }, new Point(xPosition, _callerRefrence.TopMargin * 96.0 / 2.54), new Point(xPosition, theY));
            }

        }



        /// <summary>
        /// Draws the header band at (x, y): a light-blue cell with bold text for each header, then
        /// a rule under the whole band, and leaves yPosition at the band's bottom for
        /// DrawDataRecords.
        /// </summary>
        private void DrawDataHeader(DrawingContext dc, double x, double y)
        {
            double firstXpos;
            firstXpos = x;
            double maxyPos = 0.0;

            foreach (var header in _callerRefrence.tableHeader)
            {
                var formattedText = GetFormattedText(header.Text, _callerRefrence.FontName, _callerRefrence.FontSize, true, false, false);


                // Cell height is the text height plus TopPadding above and below; cell width is
                // the scaled header width.
                dc.DrawRectangle(Brushes.LightBlue, null, new Rect(x, y, header.Width * growCloumnBy, formattedText.Height + _callerRefrence.TopPadding * 2));

                switch (header.Alignment)
                {
                    case TemplateTextAlignment.Center:
                        // Center and Right place the text by its measured width; Right and Left
                        // keep LeftPadding from the cell edge.
                        dc.DrawText(formattedText, new Point(x + (header.Width * growCloumnBy) / 2 - formattedText.Width / 2, y + _callerRefrence.TopPadding));
                        break;
                    case TemplateTextAlignment.Right:
                        dc.DrawText(formattedText, new Point(x + header.Width * growCloumnBy - formattedText.Width - _callerRefrence.LeftPadding, y + _callerRefrence.TopPadding));
                        break;
                    default:
                        dc.DrawText(formattedText, new Point(x + _callerRefrence.LeftPadding, y + _callerRefrence.TopPadding));
                        break;
                }


                x += header.Width * growCloumnBy;
                // Overwritten on every pass, so the band bottom comes from the last header's text
                // height; with no headers it stays 0 and the band bottom is 2 * TopPadding.
                maxyPos = y + formattedText.Height;
            }
            dc.DrawLine(
                                new Pen { Brush = Brushes.Black, Thickness = 1 },
                                new Point(firstXpos, (maxyPos + _callerRefrence.TopPadding * 2)),
                                new Point(x, (maxyPos + _callerRefrence.TopPadding * 2)));

            yPosition = maxyPos + _callerRefrence.TopPadding * 2;
        }

        /// <summary>
        /// Draws the tableData records whose Index lies in [startIndex, endIndex); selection uses
        /// each record's Index property, not its place in the list. Each field moves across by its
        /// scaled width and each record moves yPosition down by rowHeight.
        /// </summary>
        private void DrawDataRecords(DrawingContext dc, int startIndex, int endIndex,
    double xPosition)
        {

            var displayData = _callerRefrence.tableData.Where(s => s.Index >= startIndex && s.Index < endIndex).ToList();

            var currRow = 0;

            foreach (var currRecord in displayData)
            {
                var xPos = xPosition;
                currRow++;
                foreach (var field in currRecord.Fields)
                {
                    var formattedText = GetFormattedText(field.Text, _callerRefrence.FontName, field.FontSize, field.FontBold, field.FontItalic, field.FontUnderline);
                    // Even-numbered rows on the page (2nd, 4th, ...) get the AlternativeRowColor
                    // background; counting restarts on every page.
                    if (currRow % 2 == 0)
                        dc.DrawRectangle(new SolidColorBrush(_callerRefrence.AlternativeRowColor), null, new Rect(xPos, yPosition, field.Width * growCloumnBy, _callerRefrence.rowHeight));

                    switch (field.Alignment)
                    {
                        case TemplateTextAlignment.Center:
                            // Text sits TopPadding / 2 below the row top, half the padding used in
                            // the header.
                            dc.DrawText(formattedText, new Point(xPos + (field.Width * growCloumnBy) / 2 - formattedText.Width / 2, yPosition + _callerRefrence.TopPadding / 2));
                            break;
                        case TemplateTextAlignment.Right:
                            dc.DrawText(formattedText, new Point(xPos + field.Width * growCloumnBy - formattedText.Width - _callerRefrence.LeftPadding, yPosition + _callerRefrence.TopPadding / 2));
                            break;
                        default:
                            dc.DrawText(formattedText, new Point(xPos + _callerRefrence.LeftPadding, yPosition + _callerRefrence.TopPadding / 2));
                            break;
                    }
                    xPos += field.Width * growCloumnBy;


                }
                // One rowHeight per record, whatever the height of the drawn text.
                yPosition += _callerRefrence.rowHeight;

            }
        }

        /// <summary>
        /// Draws text rotated by angle degrees so that its rotated bounding box sits against origin
        /// as halign and valign direct. The text is shifted so its centre is at (0, 0), rotated
        /// about that centre, then moved to origin plus half the rotated box. Example: 100 × 20
        /// text at 90° has a 20 × 100 rotated box; Left and Top add 10 and 50, so the box's
        /// top-left corner lands on origin.
        /// </summary>
        public void DrawRotatedString
(DrawingContext drawing_context,
    FormattedText text, double angle, Point origin,
    TextAlignment text_align, VerticalAlignment valign, TextAlignment halign)
        {
            // The alignment changes where DrawText places the text relative to (0, 0), which the
            // translation below compensates for; the width leaves out the leading overhang.
            text.TextAlignment = text_align;

            // Translate so (0, 0) is at the center.
            // Rotate.
            // Measure the resulting bitmap.

            double wid = text.Width - text.OverhangLeading;
            double hgt = text.Height;

            // Translate so (0, 0) is at the text's center.
            var translate_transform = new TranslateTransform();
            // Left-aligned text extends right of 0 and moves back by wid / 2, right-aligned text
            // ends at 0 and moves forward by wid / 2, and centred text needs no horizontal shift,
            // so in each case the centre lands on (0, 0).
            translate_transform.Y = -hgt / 2;
            if (text_align == TextAlignment.Left ||
                text_align == TextAlignment.Justify)
            {
                translate_transform.X = -wid / 2;
            }
            else if (text_align == TextAlignment.Right)
            {
                translate_transform.X = wid / 2;
            }
            else // TextAlignment.Center
            {
                translate_transform.X = 0;
            }

            // Create a rotation transform.
            var rotate_transform = new RotateTransform(angle);

            // See how big the rotated bounding box will be.
            var text_rect =
                new Rect(0, 0, wid, hgt);
            // Only the size of the rotated bounds is used later, and that size is the same
            // wherever the rectangle sits before rotating.
            if (text_align == TextAlignment.Center)
                text_rect.X -= wid / 2;
            else if (text_align == TextAlignment.Right)
                text_rect.X -= wid;

            // TransformBounds gives the axis-aligned box around the rotated rectangle.
            var rotated_rect =
                rotate_transform.TransformBounds(text_rect);

            // Translate so we can see the entire bitmap.
            var move_to_visible_transform =
                new TranslateTransform(origin.X, origin.Y);
            // Half the rotated box puts the text right of or below origin for Left or Top, left of
            // or above it for Right or Bottom, and centred on it otherwise.
            if (halign == TextAlignment.Left)
                move_to_visible_transform.X += rotated_rect.Width / 2;
            else if (halign == TextAlignment.Right)
                move_to_visible_transform.X -= rotated_rect.Width / 2;
            if (valign == VerticalAlignment.Top)
                move_to_visible_transform.Y += rotated_rect.Height / 2;
            else if (valign == VerticalAlignment.Bottom)
                move_to_visible_transform.Y -= rotated_rect.Height / 2;

            // Apply the transformations.
            drawing_context.PushTransform(move_to_visible_transform);
            // Pushed transforms nest, so the last one pushed acts first: the text is centred, then
            // rotated, then moved into place.
            drawing_context.PushTransform(rotate_transform);
            drawing_context.PushTransform(translate_transform);

            // Draw the text.
            drawing_context.DrawText(text, new Point(0, 0));

            // One Pop per push restores the context for the rest of the page.
            drawing_context.Pop();
            drawing_context.Pop();
            drawing_context.Pop();
        }




        /// <summary>
        ///     Overloaded method that creates a FormattedText object with specified
        ///     font styles
        /// </summary>
        /// <param name="text"></param>
        /// <param name="FontName"></param>
        /// <param name="FontSize"></param>
        /// <param name="FontBold"></param>
        /// <param name="FontItalic"></param>
        /// <param name="FontUnderline"></param>
        /// <returns></returns>
        private FormattedText GetFormattedText(string text, string FontName, double FontSize, bool FontBold = false, bool FontItalic = false, bool FontUnderline = false)
        {
            // The text is black, left-to-right and uses the current culture; the style setters
            // below apply to the whole string.
            var ctext = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface(FontName),
                FontSize,
                System.Windows.Media.Brushes.Black);

            if (FontBold) ctext.SetFontWeight(FontWeights.Bold);
            if (FontItalic) ctext.SetFontStyle(FontStyles.Italic);
            if (FontUnderline) ctext.SetTextDecorations(TextDecorations.Underline);

            return ctext;
        }


        /// <summary>
        ///     Translates the drawing color formatting of the main window into
        ///     the corresponding color for use with the FormattedText objects
        /// </summary>
        /// <param name="LongColor"></param>
        /// <returns></returns>
        private Color ColorConvert(int LongColor)
        {
            // Unpacks a colour stored with red in the lowest byte, then green, then blue; for
            // non-negative input any higher byte is dropped. Example: 16711680 (0xFF0000) gives
            // red 0, green 0, blue 255, and 255 gives pure red.
            byte redColor;
            byte blueColor;
            byte greenColor;
            redColor = (byte)(LongColor % 256);

            var value2 = LongColor / 256;
            greenColor = (byte)(value2 % 256);

            value2 = value2 / 256;
            blueColor = (byte)(value2 % 256);

            return Color.FromRgb(redColor, greenColor, blueColor);
        }



    }
}
