/*
 * Builds printable report pages from a plain-text template plus data supplied by the caller, then
 * hands them to a paginator for preview or printing. InitTemplate reads template lines into lists
 * of fixed texts, data-bound texts, images and lines, while InitData, TableData, SingleData,
 * InsertSubTable and AddImage fill the data side. GetPagesCount derives row height, rows per page
 * and page count from the font and from either the first data-bound column's template box or the
 * page margins. Preview and Print each call GetPagesCount and then create a fresh IdeaPaginator
 * over this instance, so the template and data must be loaded before either is called.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Printing;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.IO;
using System.Linq;

namespace Privemex.Framework
{
    public class IdeaTemplatePrinting
    {
        #region Private Variables
        /// <summary>
        /// Recreated on every Preview and Print call and given a reference to this instance.
        /// </summary>
        IdeaPaginator paginator;
        /// <summary>
        /// Set once in the constructor; Print compares its width and height to choose the page
        /// orientation.
        /// </summary>
        internal Size PageSize;
        /// <summary>
        /// PageCount, rowsPerPage and rowHeight are computed by GetPagesCount and keep their
        /// previous values until it runs.
        /// </summary>
        internal int PageCount;
        internal int rowsPerPage;
        internal double rowHeight;
        /// <summary>
        /// GetPagesCount multiplies the margins by 96 and divides by 2.54, so they are read as
        /// centimetres and turned into 1/96-inch WPF units.
        /// </summary>
        internal double TopMargin;
        internal double BottomMargin;
        internal double LeftMargin;
        internal double RightMargin;
        internal Color AlternativeRowColor;
        internal string FontName;
        internal double FontSize;
        /// <summary>
        /// GetPagesCount adds TopPadding once to each row height and twice to the header row.
        /// </summary>
        internal double LeftPadding;
        internal double TopPadding;
        /// <summary>
        /// Set by InitData; when it is non-null, GetPagesCount uses it instead of tableData.
        /// </summary>
        internal TableDataClass _dataTable;
        internal List<ReportRecord> tableData = new List<ReportRecord>();
        internal List<TemplateInTextClass2> tableHeader = new List<TemplateInTextClass2>();
        IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// Keys are stored lower-cased by SingleData.
        /// </summary>
        internal Dictionary<string, string> singleData = new Dictionary<string, string>();
        /// <summary>
        /// Lines, Images, InText and OutText are filled by InitTemplate in the order the template
        /// lists them; Images can also be filled through AddImage.
        /// </summary>
        internal List<TemplateLinesClass2> Lines = new List<TemplateLinesClass2>();
        internal List<TemplateImagesClass2> Images = new List<TemplateImagesClass2>();
        internal List<TemplateInTextClass2> InText = new List<TemplateInTextClass2>();
        internal List<TemplateOutTextClass2> OutText = new List<TemplateOutTextClass2>();
        internal List<SubTableClass> _subTables = new List<SubTableClass>();
        #endregion

        #region Public Variables

        /// <summary>
        /// Preview() refuses to open without this name, while Preview(PageRange, int) fills it with
        /// the default printer when it is empty.
        /// </summary>
        public string _PrinterToUse { get; set; }

        #endregion Public Variables



        #region Constructor
        /// <summary>
        /// Every argument has a default; the colour is nullable because a Color struct cannot be a
        /// constant default, and null becomes LightGray.
        /// </summary>
        public IdeaTemplatePrinting(double topMargin = 5.0, double bottomMargin = 3.0, double leftMargin = 1.0, double rightMargin = 1.0, Color? alternativeRowColor = null, string fontName = "Segoe UI", double fontSize = 12, double leftPadding = 2.0, double topPadding = 10)
        {
            // The page size is fixed here in WPF units, whatever paper the chosen printer uses.
            PageSize = new System.Windows.Size(822.8571428571428, 1122.51968503937);
            TopMargin = topMargin;
            BottomMargin = bottomMargin;
            LeftMargin = leftMargin;
            RightMargin = rightMargin;
            AlternativeRowColor = alternativeRowColor == null ? Colors.LightGray : (Color)alternativeRowColor;
            FontName = fontName;
            FontSize = fontSize;
            LeftPadding = leftPadding;
            TopPadding = topPadding;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Replaces both lists by reference; GetPagesCount counts these rows only when InitData has
        /// not set a DataTable.
        /// </summary>
        internal void TableData(List<TemplateInTextClass2> TableHeaders, List<ReportRecord> TableData)
        {
            tableHeader = TableHeaders;
            tableData = TableData;
        }

        /// <summary>
        /// Each call appends a new entry, with no check for an existing entry that has the same
        /// column identifier and id.
        /// </summary>
        public void InsertSubTable(string tableColumnIdentifier, Int64 idToFind, string[] identifiers, System.Data.DataTable subTable)
        {
            _subTables.Add(new SubTableClass { MainTableColumnIdentifier = tableColumnIdentifier, IdToFind = idToFind, Identifiers = identifiers, Data = subTable });
        }

        /// <summary>
        /// Each template line is split on ":=:" and its first field is a case-insensitive keyword.
        /// Lines before any "section" line, and lines inside the section named by SectionName, are
        /// processed, and all others are skipped. Returns true at the matching endsection or at end
        /// of file, and false only when the file is missing. Numeric or boolean fields that fail to
        /// parse throw.
        /// </summary>
        public bool InitTemplate(string TemplateFile, string SectionName = "main")
        {
            string TemplateLine;
            //Check if user supplied assumption (more than one template file) using comma delimiter
            if (TemplateFile.Contains(","))
            {
                // With commas in the name the user picks one file; if Selector returns false, the
                // whole comma-joined string stays as the file name.
                List<string> FilesName = TemplateFile.Split(',').ToList();
                int index;
                if (msg.Selector(FilesName, "selectTemplate", out index))
                {
                    TemplateFile = FilesName[index];
                }
            }


            // The standard copy must exist for loading to continue, and a same-named file under
            // TemplatesCustom then replaces it as the source.
            string path = "Templates//" + TemplateFile;
            string Section = "";
            //Check if file exist


            if (!File.Exists(path))
            {

                Engines.InvokeIfRequired(System.Windows.Application.Current.Dispatcher,
                    new System.Action(() =>
                    {
                        msg.MessageBox("Template file: " + TemplateFile + "\nwas not found", 10);
                    }
                ), System.Windows.Threading.DispatcherPriority.Normal);
                return false;
            }
            if (File.Exists("TemplatesCustom//" + TemplateFile))
                path = "TemplatesCustom//" + TemplateFile;
            using (FileStream fs = File.OpenRead(path))
            using (StreamReader s = new StreamReader(fs, System.Text.Encoding.UTF8, true, 1024))
            {
                while ((TemplateLine = s.ReadLine()) != null)
                {

                    // Example: "line:=:1:=:2:=:10:=:2:=:false:=:true:=:0:=:everypage" gives
                    // fields[0] = "line" followed by eight values read by position; keywords not
                    // listed in the switch are ignored.
                    string[] fields = TemplateLine.Split(new string[] { ":=:" }, StringSplitOptions.None);
                    // The section name is updated before the filter, so the section line itself is
                    // tested against the new name.
                    if (fields[0].ToLower() == "section")
                        Section = fields[1];
                    if (Section.ToLower() == SectionName.ToLower() || Section == "")
                    {
                        switch (fields[0].ToLower())
                        {
                            case "endsection":
                                // Only an endsection naming the active section ends parsing; one
                                // naming any other section is skipped.
                                if (Section.ToLower() == fields[1].ToLower())
                                {
                                    return true;
                                }
                                else
                                    continue;
                            case "include":
                                // The included file's "main" section is added to the same lists,
                                // its result is ignored, and parsing of this file then resumes.
                                InitTemplate(fields[1], "main");
                                break;
                            case "intext":
                                TemplateInTextClass2 inT = new TemplateInTextClass2();
                                inT.Left = double.Parse(fields[1], CultureInfo.InvariantCulture);
                                inT.Top = double.Parse(fields[2], CultureInfo.InvariantCulture);
                                inT.Width = double.Parse(fields[3], CultureInfo.InvariantCulture);
                                inT.Height = double.Parse(fields[4], CultureInfo.InvariantCulture);
                                // Any alignment other than left, right or center falls back to
                                // Left.
                                inT.Alignment = fields[5].ToLower().CompareTo("left") == 0 ? TemplateTextAlignment.Left : fields[5].ToLower().CompareTo("right") == 0 ? TemplateTextAlignment.Right : fields[5].ToLower().CompareTo("center") == 0 ? TemplateTextAlignment.Center : TemplateTextAlignment.Left;
                                // Fixed text is run through TranslateExtension.Translate before it
                                // is stored.
                                inT.Text = TranslateExtension.Translate(fields[6]);
                                inT.FontName = fields[7];
                                inT.FontSize = double.Parse(fields[8], CultureInfo.InvariantCulture);
                                inT.FontBold = bool.Parse(fields[9]);
                                inT.FontItalic = bool.Parse(fields[10]);
                                inT.FontUnderline = bool.Parse(fields[11]);
                                inT.RotationAngle = double.Parse(fields[12], CultureInfo.InvariantCulture);
                                // Only "firstpage" and "lastpage" are recognised; any other value
                                // means every page.
                                inT.Pages = fields[13].ToLower().CompareTo("firstpage") == 0 ? TemplatePagesDefinition.FirstPage : fields[13].ToLower().CompareTo("lastpage") == 0 ? TemplatePagesDefinition.LastPage : TemplatePagesDefinition.EveryPage;
                                InText.Add(inT);
                                break;
                            case "outtext":
                                TemplateOutTextClass2 outT = new TemplateOutTextClass2();
                                outT.Left = double.Parse(fields[1], CultureInfo.InvariantCulture);
                                outT.Top = double.Parse(fields[2], CultureInfo.InvariantCulture);
                                outT.Width = double.Parse(fields[3], CultureInfo.InvariantCulture);
                                outT.Height = double.Parse(fields[4], CultureInfo.InvariantCulture);
                                outT.Alignment = fields[5].ToLower().CompareTo("left") == 0 ? TemplateTextAlignment.Left : fields[5].ToLower().CompareTo("right") == 0 ? TemplateTextAlignment.Right : fields[5].ToLower().CompareTo("center") == 0 ? TemplateTextAlignment.Center : TemplateTextAlignment.Left;
                                // GetPagesCount matches this Identifier against the column names
                                // given to InitData.
                                outT.Identifier = fields[6];
                                outT.FontName = fields[7];
                                outT.FontSize = double.Parse(fields[8], CultureInfo.InvariantCulture);
                                outT.FontBold = bool.Parse(fields[9]);
                                outT.FontItalic = bool.Parse(fields[10]);
                                outT.Pages = fields[11].ToLower().CompareTo("firstpage") == 0 ? TemplatePagesDefinition.FirstPage : fields[11].ToLower().CompareTo("lastpage") == 0 ? TemplatePagesDefinition.LastPage : TemplatePagesDefinition.EveryPage;
                                OutText.Add(outT);
                                break;
                            case "image":
                                //INT FilePath :=:Left :=:Top :=:Width :=:Height :=:Page"
                                if (!File.Exists(fields[1]))
                                    continue;
                                TemplateImagesClass2 img = new TemplateImagesClass2();
                                img.bitmap = new System.Drawing.Bitmap(fields[1]);
                                img.Left = double.Parse(fields[2], CultureInfo.InvariantCulture);
                                img.Top = double.Parse(fields[3], CultureInfo.InvariantCulture);
                                img.Width = double.Parse(fields[4], CultureInfo.InvariantCulture);
                                img.Height = double.Parse(fields[5], CultureInfo.InvariantCulture);
                                img.Pages = fields[6].ToLower().CompareTo("firstpage") == 0 ? TemplatePagesDefinition.FirstPage : fields[6].ToLower().CompareTo("lastpage") == 0 ? TemplatePagesDefinition.LastPage : TemplatePagesDefinition.EveryPage;
                                Images.Add(img);
                                break;
                            case "line":
                                TemplateLinesClass2 line = new TemplateLinesClass2();
                                line.X1 = double.Parse(fields[1], CultureInfo.InvariantCulture);
                                line.Y1 = double.Parse(fields[2], CultureInfo.InvariantCulture);
                                line.X2 = double.Parse(fields[3], CultureInfo.InvariantCulture);
                                line.Y2 = double.Parse(fields[4], CultureInfo.InvariantCulture);
                                line.Rectangle = bool.Parse(fields[5]);
                                line.Obaque = bool.Parse(fields[6]);
                                // FillColor is parsed as a plain integer with the current culture,
                                // unlike the coordinates.
                                line.FillColor = int.Parse(fields[7]);
                                line.Pages = fields[8].ToLower().CompareTo("firstpage") == 0 ? TemplatePagesDefinition.FirstPage : fields[8].ToLower().CompareTo("lastpage") == 0 ? TemplatePagesDefinition.LastPage : TemplatePagesDefinition.EveryPage;
                                Lines.Add(line);
                                break;
                        }
                    }

                }
            }
            // Reached at end of file when no matching endsection appeared, including when the
            // requested section was never found.
            return true;
        }

        /// <summary>
        /// Replaces any earlier table; the identifiers name the columns in order and drive the
        /// template lookup in GetPagesCount.
        /// </summary>
        public void InitData(string[] identifiers, System.Data.DataTable data)
        {
            _dataTable = new TableDataClass { Identifiers = identifiers, Data = data };
        }

        public void GetPagesCount()
        {

            int firstColumnIndex;
            //Get the number of rows per page per main table.
            double RemainHeight;
            if (_dataTable != null)
            {
                firstColumnIndex = -1;
                // The search follows the order of the identifiers, so the first column that has an
                // OutText box decides the table area.
                for (int i = 0; i < _dataTable.Identifiers.Count(); i++)
                {
                    if (OutText.Find(p => p.Identifier == _dataTable.Identifiers[i]) != null)
                    {
                        firstColumnIndex = i;
                        break;
                    }
                }
                // With no match, a message is shown and the method returns before the row and page
                // values are set.
                if (firstColumnIndex == -1)
                {
                    System.Windows.MessageBox.Show("Template file must contain at least one Identifier for the supplied TableDate");
                    return;
                }
                TemplateOutTextClass2 TopTextTemplate = OutText.Where(p => p.Identifier == _dataTable.Identifiers[firstColumnIndex]).First();
                // That box's Height minus its Top, converted from centimetres to WPF units, is the
                // vertical space the rows may fill.
                RemainHeight = ((TopTextTemplate.Height - TopTextTemplate.Top) * 96) / 2.54;
            }
            else
                RemainHeight = (PageSize.Height - ((TopMargin + BottomMargin) * 96) / 2.54);

            // Example: with RemainHeight 600, an "A" height of 16 and TopPadding 10, the header
            // takes 16 + 20 = 36 and leaves 564; rowHeight is 26, and rowsPerPage is (int)(564 /
            // 26) = 21.
            RemainHeight -= (GetFormattedText("A", FontName, FontSize, false, false, false).Height + (TopPadding * 2));
            rowHeight = this.GetFormattedText("A", FontName, FontSize, false, false, false).Height + TopPadding;
            // Math.Max keeps at least one row per page, so the divisions below never divide by
            // zero.
            rowsPerPage = Math.Max(1, (int)(RemainHeight / rowHeight));
            //Get the number of pages per main table.
            if (_dataTable != null)
            {
                // Ceiling division: 45 rows at 21 per page gives 2 full pages plus 1 for the
                // remainder, so 3.
                PageCount = _dataTable.Data.Rows.Count / rowsPerPage;
                if (_dataTable.Data.Rows.Count % rowsPerPage > 0)
                    PageCount++;
            }
            else
            {
                PageCount = tableData.Count / rowsPerPage;
                if (tableData.Count % rowsPerPage > 0)
                    PageCount++;
            }
            // An empty table still produces one page, so the template itself prints.
            if (PageCount == 0) PageCount = 1;



        }

        /// <summary>
        /// If no printer name is set, the name from a new PrinterSettings (the system default
        /// printer) is stored in _PrinterToUse and reused by later calls.
        /// </summary>
        public void Preview(PageRange pageRange, int copies)
        {
            GetPagesCount();
            paginator = new IdeaPaginator(this);
            paginator.PageSize = PageSize;
            Engines.InvokeIfRequired(System.Windows.Application.Current.Dispatcher,
             new System.Action(() =>
             {
                 if (string.IsNullOrEmpty(_PrinterToUse))
                 {
                     _PrinterToUse = new System.Drawing.Printing.PrinterSettings().PrinterName;
                 }

                 new PrintPreviewForm(_PrinterToUse, copies, pageRange, paginator).Show();
             }
         ), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void Preview()
        {
            GetPagesCount();
            paginator = new IdeaPaginator(this);
            paginator.PageSize = PageSize;
            Engines.InvokeIfRequired(System.Windows.Application.Current.Dispatcher,
           new System.Action(() =>
            {

                // Null and empty names both show the note and return without a preview, though the
                // page count has already been computed.
                if (_PrinterToUse == null)
                {
                    msg.MessageBox("Programmer Note: please use _PrinterToUse property to send printer name for printing", 10);
                    return;
                }
                if (_PrinterToUse.Length == 0)
                {
                    msg.MessageBox("Programmer Note: please use _PrinterToUse property to send printer name for printing", 10);

                    return;

                }

                // The preview covers every page from 1 to PageCount and uses one copy.
                new PrintPreviewForm(_PrinterToUse, 1, new PageRange(1, PageCount), paginator).Show();
            }
        ), System.Windows.Threading.DispatcherPriority.Normal);
        }


        /// <summary>
        /// Prints directly without showing the dialog, which only carries the queue and ticket;
        /// printerName must name a queue on the local print server.
        /// </summary>
        public void Print(string printerName, PageRange pageRange, int copies)
        {
            GetPagesCount();
            paginator = new IdeaPaginator(this);
            paginator.PageSize = PageSize;
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            printDialog.PrintQueue = new LocalPrintServer().GetPrintQueue(printerName);
            printDialog.PrintTicket.CopyCount = copies;
            // With the size set in the constructor, height exceeds width, so Portrait is chosen.
            if (PageSize.Width > PageSize.Height)
            {
                printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            }
            else
            {
                printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
            }
            // The requested range is applied by wrapping the paginator, and "Test" is the job name
            // passed to PrintDocument.
            PageRangePaginator pagePaginator = new PageRangePaginator(paginator, pageRange);
            printDialog.PrintDocument(pagePaginator, "Test");
        }
        /// <summary>
        /// Keys are made case-insensitive by lower-casing; on a duplicate a message is shown and
        /// the first value is kept.
        /// </summary>
        public void SingleData(string Key, string Value)
        {
            if (!singleData.ContainsKey(Key.ToLower()))
                this.singleData.Add(Key.ToLower(), Value);
            else
                System.Windows.MessageBox.Show("The key: " + Key + " already exist");
        }

        /// <summary>
        /// When the file does not exist, nothing is added and no message is shown.
        /// </summary>
        public void AddImage(string imagePath, double left, double top, double width, double height, TemplatePagesDefinition page = TemplatePagesDefinition.EveryPage)
        {
            if (File.Exists(imagePath))
            {

                AddImage(new System.Drawing.Bitmap(imagePath), left, top, width, height, page);
            }


        }

        /// <summary>
        /// Keeps the caller's bitmap object itself, with coordinates stored as given, in the same
        /// list that template image lines fill.
        /// </summary>
        public void AddImage(System.Drawing.Bitmap bitmap, double left, double top, double width, double height, TemplatePagesDefinition page = TemplatePagesDefinition.EveryPage)
        {
            var image = new TemplateImagesClass2();

            image.bitmap = bitmap;
            image.Left = left;
            image.Top = top;
            image.Width = width;
            image.Height = height;
            image.Pages = page;
            Images.Add(image);


        }

        /// <summary>
        /// Measures text with the current culture, left-to-right flow and a black brush, applying
        /// bold, italic and underline to the whole string; GetPagesCount measures "A" with it to
        /// get one line height.
        /// </summary>
        private FormattedText GetFormattedText(string text, string FontName, double FontSize, bool FontBold = false, bool FontItalic = false, bool FontUnderline = false)
        {

            FormattedText f = new FormattedText(text,
                                    CultureInfo.CurrentCulture,
                                    System.Windows.FlowDirection.LeftToRight,
                                    new Typeface(FontName),
                                    FontSize,
                                    System.Windows.Media.Brushes.Black);


            if (FontBold)
                f.SetFontWeight(System.Windows.FontWeights.Bold);
            if (FontItalic)
                f.SetFontStyle(System.Windows.FontStyles.Italic);
            if (FontUnderline)
                f.SetTextDecorations(System.Windows.TextDecorations.Underline);
            return f;
        }

        #endregion
    }
}
