/*
 * Prints a grid of labels from a design stored in the Labels and LabelItems tables. LoadLabel
 * reads the page, label and gap sizes plus one layout entry per item type. AddLabelData queues the
 * text sets to print, one queue entry per label. Print configures the printer and starts the job;
 * pd_PrintPage then draws each queued set into the next grid cell, removes it, and asks for more
 * pages while any remain. drawText places each string by alignment and angle, and Get2of5I2 turns
 * digits into text for a barcode font.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using FontStyle = System.Drawing.FontStyle;

namespace Fly.windows
{
    public class IdeaTemplatePrintingLabel
    {
        /// <summary>
        /// Values match the Alignment column of LabelItems, which is cast directly to this enum
        /// when drawing.
        /// </summary>
        private enum textAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2
        }
        /// <summary>
        /// Layout of one item type on a label: its offset inside the label, font, alignment,
        /// rotation angle and the text to draw. Example starts as the design's sample data and is
        /// overwritten with real data during printing.
        /// </summary>
        public class LabelSettingType
        {
            public LabelItemType ItemType;
            public double dblX;
            public double dblY;
            public string FontName;
            public double FontSize;
            public bool FontBold;
            public float Alignment;
            public double Angle;
            public string Example;
            public bool HighLight;
        }
        PrintDocument pd = new PrintDocument();
        /// <summary>
        /// Holds one layout per item type, so a later LabelItems row with the same type replaces an
        /// earlier one.
        /// </summary>
        Dictionary<LabelItemType, LabelSettingType> LabelData = new Dictionary<LabelItemType, LabelSettingType>();
        float PageWidth;
        float PageHeight;
        float LabelWidth;
        float LabelHeight;
        float HGap;
        float VGap;
        float TopMargin;
        float LeftMargin;
        int Rows;
        int Columns;
        int ID;
        /// <summary>
        /// Queue of labels still to print, each a list of typed values. pd_PrintPage consumes it
        /// from the front, one entry per grid cell.
        /// </summary>
        List<List<labelItems>> LabelItems = new List<List<labelItems>>();
        string PrinterName;
        bool ISLabelPrinter = false;
        int CurrentRow = 0;
        int CurrentColumn = 0;
        int pagesCount = 0;
        float leftMargin = 0;
        float topMargin = 0;
        /// <summary>
        /// Set by SetPostion for sheet printers. The row counts from zero while the column is used
        /// as one-based, and both are cleared after the first printed row.
        /// </summary>
        private int StartingRow = 0;
        private int StartingColumn = 0;
        int currentPage = 1;
        public IdeaTemplatePrintingLabel(string PrinterName, bool IsLabelPrinter)
        {
            ISLabelPrinter = IsLabelPrinter;
            this.PrinterName = PrinterName;
        }
        /// <summary>
        /// Both queries run in one batch inside the please-wait wrapper. The Results handler copies
        /// row 0 of Labels into the size fields and each LabelItems row into LabelData. The result
        /// is true when no error message has been recorded by the time the method returns; if the
        /// connection does not open, nothing is read and the message stays empty.
        /// </summary>
        public bool LoadLabel(int LabelID)
        {
            string lastErrorMessage = "";
            IdeaMessage m = new IdeaMessage();
            IdeaBulkSql getLabels = new IdeaBulkSql(true, true, false, "");
            if (getLabels.OpenConnection())
            {
                getLabels.Get("select * from Labels where ID = " + LabelID); //Get Label Properties And Settings
                getLabels.Get("SELECT * FROM LabelItems WHERE LabelID = " + LabelID); //Get Label Settings For Each Item
                m.PleasewaitShow((s) =>
                {
                    // Subscribed before Execute so the batch result is not missed.
                    getLabels.Results += (s1, e1) =>
                    {
                        // A failed batch only records its message; the final handler shows it and
                        // the method returns false.
                        if (e1.Result.IsSuccessful == false)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        Engines.InvokeIfRequired(Dispatcher.CurrentDispatcher, () =>
                        {
                            //Get Label Properties And Settings
                            var LabelPros = e1.Result.Gets[0].Table;
                            // A missing Labels row is reported through the same message path as a
                            // failed query.
                            if (LabelPros.Rows.Count > 0)
                            {
                                ID = LabelID;
                                var Row = LabelPros.Rows[0];
                                // Sizes are parsed with float.Parse in the current culture.
                                PageHeight = float.Parse(Row["PgHeight"].ToString());
                                PageWidth = float.Parse(Row["PgWidth"].ToString());
                                HGap = float.Parse(Row["HGap"].ToString());
                                VGap = float.Parse(Row["VGap"].ToString());
                                LabelWidth = float.Parse(Row["Width"].ToString());
                                LabelHeight = float.Parse(Row["Height"].ToString());
                                TopMargin = float.Parse(Row["TopMargin"].ToString());
                                LeftMargin = float.Parse(Row["LeftMargin"].ToString());
                                Columns = int.Parse(Row["HorizontalCount"].ToString());
                                Rows = int.Parse(Row["VerticalCount"].ToString());
                                //Get Label Settings For Each Item
                                var LabelItems = e1.Result.Gets[1].Table;
                                if (LabelItems.Rows.Count > 0)
                                {
                                    foreach (DataRow lRow in LabelItems.Rows)
                                    {
                                        LabelSettingType lab = new LabelSettingType();
                                        lab.Alignment = int.Parse(lRow["Alignment"].ToString());
                                        lab.Angle = int.Parse(lRow["Angle"].ToString());
                                        lab.Example = lRow["ExampleData"].ToString();
                                        lab.FontBold = lRow["FontBold"].ToBool();
                                        lab.FontName = lRow["FontName"].ToString();
                                        lab.FontSize = float.Parse(lRow["FontSize"].ToString());
                                        lab.ItemType = (LabelItemType)int.Parse(lRow["ItemType"].ToString());
                                        lab.dblX = float.Parse(lRow["X"].ToString());
                                        lab.dblY = float.Parse(lRow["Y"].ToString());
                                        if (LabelData.ContainsKey(lab.ItemType))
                                        {
                                            LabelData[lab.ItemType] = lab;
                                        }
                                        else
                                        {
                                            LabelData.Add(lab.ItemType, lab);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lastErrorMessage = TranslateExtension.Translate("labelDesignNotFound");
                                return;
                            }
                        });
                    };
                    //Execute Query After Listening to Results Event
                    getLabels.Execute("", "", false, true);
                },
                (e2) =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                });
            }
            if (lastErrorMessage.Length > 0) return false; else return true;
        }

        /// <summary>
        /// Rejected on label printers, which always fill from the first cell. Row must be below
        /// Rows, while Column may equal Columns because pd_PrintPage subtracts one from it. For
        /// example, SetPostion(2, 3) on a 10-row sheet starts at row index 7 and column index 2.
        /// </summary>
        public void SetPostion(int Row, int Column)
        {
            if (ISLabelPrinter)
            {
                new IdeaMessage().MessageBox("can't set postion on label printer");
                return;
            }
            if (Row >= Rows || Column > Columns)
            {
                new IdeaMessage().MessageBox("invaild Postion");
                return;
            }
            StartingRow = Row;
            StartingColumn = Column;
        }

        /// <summary>
        /// Page units are millimetres, and drawText multiplies coordinates by 10 before drawing. A
        /// cell's x is its column index times (LabelWidth + VGap) plus the item's X and LeftMargin;
        /// its y is its row index times (LabelHeight + HGap) plus Y and TopMargin.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            e.Graphics.PageUnit = GraphicsUnit.Millimeter;
            // Label printers fill rows top to bottom and columns left to right on every page.
            if (ISLabelPrinter) //for Single Columns Printers
            {
                for (int j = 0; j < Rows; j++) //each row
                {
                    for (int i = 0; i < Columns; i++)
                    {
                        // Cells past the end of the queue are skipped, but the loops still run to
                        // the end of the grid.
                        if (LabelItems.Count == 0) continue;
                        List<labelItems> cur = LabelItems[0];
                        foreach (var k in LabelData.Values)
                        {
                            // Copies the matching value into the layout's Example, so a type
                            // missing from this label keeps the text of the previous label or the
                            // design sample.
                            foreach (var item in cur) //set items testxt
                            { if (item.Type == k.ItemType) { k.Example = item.data; break; } }
                            Font font = new Font(k.FontName, (float)k.FontSize, k.FontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point, (byte)178);
                            if (k.ItemType == LabelItemType.barCode)
                            {
                                // Barcode items use a fixed barcode font and the digits converted
                                // by Get2of5I2 instead of the design's font name.
                                Font font2 = new Font("I2of5PF2", (float)k.FontSize, k.FontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point, (byte)178);
                                drawText(e.Graphics, Get2of5I2(k.Example), (textAlignment)k.Alignment, font2, (float)(i * (LabelWidth + VGap) + k.dblX + LeftMargin), (float)(j * (LabelHeight + HGap) + (float)k.dblY + TopMargin), (float)k.Angle);
                            }
                            else
                                drawText(e.Graphics, k.Example, (textAlignment)k.Alignment, font, (float)(i * (LabelWidth + VGap) + k.dblX + LeftMargin), (float)(j * (LabelHeight + HGap) + (float)k.dblY + TopMargin), (float)k.Angle);
                        }


                        // Removing the printed entry is what advances the queue between cells and
                        // pages.
                        LabelItems.RemoveAt(0);
                    }
                }
            }
            else
            {
                // Sheet printers visit rows from the highest index down to zero, starting
                // StartingRow rows before the last one and at column StartingColumn - 1.
                for (int j = (StartingRow == 0 ? Rows - 1 : Rows - 1 - StartingRow); j >= 0; j--) //each row
                {
                    for (int i = (StartingColumn == 0 ? 0 : StartingColumn - 1); i < Columns; i++)
                    {
                        if (LabelItems.Count == 0) continue;
                        List<labelItems> cur = LabelItems[0];
                        foreach (var k in LabelData.Values)
                        {
                            foreach (var item in cur) //set items testxt
                            { if (item.Type == k.ItemType) { k.Example = item.data; break; } }
                            // On sheet printers every item that is not a barcode uses Arial Narrow
                            // rather than the design font.
                            Font font = new Font("Arial Narrow", (float)k.FontSize, k.FontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point, (byte)178);
                            if (k.ItemType == LabelItemType.barCode)
                            {
                                Font font2 = new Font("I2of5PF2", (float)k.FontSize, k.FontBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point, (byte)178);
                                drawText(e.Graphics, Get2of5I2(k.Example), (textAlignment)k.Alignment, font2, ((i * (LabelWidth + VGap) + (float)k.dblX + LeftMargin)), ((j * (LabelHeight + HGap) + (float)k.dblY) + TopMargin), (float)(k.Angle));
                            }
                            else
                                drawText(e.Graphics, k.Example, (textAlignment)k.Alignment, font, (float)(i * (LabelWidth + VGap) + k.dblX + LeftMargin), (float)(j * (LabelHeight + HGap) + k.dblY + TopMargin), (float)k.Angle);
                        }
                        LabelItems.RemoveAt(0);
                    }
                    // Cleared after the first visited row, so only that row is shortened and every
                    // later row and page starts at its first cell.
                    StartingColumn = 0; //if started in the middle, row goes back to 0
                    StartingRow = 0; //if started in the middle, row goes back to 0
                }
            }
            // HasMorePages makes the print system raise PrintPage again, so the queue drains
            // across as many pages as it needs.
            if (LabelItems.Count > 0) e.HasMorePages = true; else e.HasMorePages = false;

        }
        /// <summary>
        /// Right alignment puts the text's right edge LabelWidth beyond x1, Center centres it
        /// within LabelWidth starting at x1, and Left starts at x1. With LabelWidth 5, x1 2 and a
        /// text width of 20, x is 50, 35 or 20 respectively. Rotated text ignores alignment and is
        /// turned about (x1, y1).
        /// </summary>
        private void drawText(Graphics g, string txt, textAlignment alignment, Font font, float x1, float y1, float Angel = 0)
        {
            float centerx = ((LabelWidth * 10) - g.MeasureString(txt, font).Width) / 2;
            float x = alignment == textAlignment.Right ? (LabelWidth - leftMargin) * 10 - g.MeasureString(txt, font).Width + (x1 * 10)
            : alignment == textAlignment.Center ? centerx + (x1 * 10) : (x1 - leftMargin) * 10;
            if (Angel == 0)
                g.DrawString(txt, font, Brushes.Black, x, (y1 - topMargin) * 10);
            else if (Angel > 0)
            {
                float rotateAtX = x1 * 10;
                float rotateAtY = y1 * 10;

                g.TranslateTransform(rotateAtX, rotateAtY); //apply rotation at x,y is middle of text
                // RotateTransform turns clockwise for positive values, so negating the angle turns
                // the text counter-clockwise.
                g.RotateTransform(-Angel);
                g.TranslateTransform(-rotateAtX, -rotateAtY);
                g.DrawString(txt, font, Brushes.Black, (x1 - leftMargin) * 10, (y1 - topMargin) * 10);
                g.ResetTransform(); //reset the transform unless all labels will rotate
            }
        }
        /// <summary>
        /// With an empty printer name, the document keeps its default settings and no paper size is
        /// applied. Otherwise StandardPrintController prints without a progress dialog, and label
        /// printers get a custom paper size. PaperSize takes hundredths of an inch, so *100/2.54
        /// converts centimetres; a width of 10 becomes 393 after truncation.
        /// </summary>
        public void Print()
        {
            if (PrinterName != "") //Printer name empty means default printer
            {
                StandardPrintController standardPrintController = new StandardPrintController();
                pd.PrintController = standardPrintController;
                PrinterSettings ps = new PrinterSettings();
                ps.PrinterName = PrinterName;
                //Prepare paper Size
                float pw = PageWidth * 100 / 2.54f;
                float ph = PageHeight * 100 / 2.54f;
                if (ISLabelPrinter)
                {
                    ps.DefaultPageSettings.PaperSize = new PaperSize("FlyPages", (int)pw, (int)ph);
                }
                // Validity is checked after the name is set, so an unknown printer stops here
                // before any page is produced.
                if (ps.IsValid == false) { new IdeaMessage().MessageBox("couldn't found printer name :" + PrinterName); return; }
                ps.DefaultPageSettings.Landscape = false;
                pd.PrinterSettings = ps;
            }
            pd.PrintPage += pd_PrintPage;
            try
            {
                // Exceptions from the print system are shown as a message and not rethrown.
                pd.Print();
            }
            catch (Exception ex)
            {
                new IdeaMessage().MessageBox("Error printing\n" + ex.Message);
            }


        }

        /// <summary>
        /// The same list instance is queued count times, so each copy prints one label with
        /// identical data.
        /// </summary>
        public void AddLabelData(List<labelItems> label, int count)
        {
            for (int i = 0; i < count; i++)
            {
                LabelItems.Add(label);
            }

        }

        /// <summary>
        /// Keeps only the digits of ICode, left-pads them with a zero to an even count of at most
        /// 254, and encodes each digit pair as one character: pairs 0–90 add 32 and 91–99 add 100.
        /// The result is wrapped in braces. For example, "123" becomes "0123", whose pairs 01 and
        /// 23 give characters 33 and 55, so the output is "{!7}".
        /// </summary>
        public string Get2of5I2(string ICode)
        {
            //   'form 2 of 5 (Interleaved 2 of 5)
            char num;
            int numeral = 0;
            string code;
            int check;
            code = ICode; check = 0;
            string Left = null; int numLength = 0;
            string currentChar = null;
            int iCountDigit = 0;
            string num2 = null;
            int numLength2 = 0; char checkChar = ' ';
            int i = 0;
            Left = "";
            numLength = code.Length;
            for (i = 0; i <= numLength - 1; i++)
            {
                currentChar = code.Substring(i, 1);
                // Non-digit characters are dropped, so "12-34" is encoded as "1234".
                if (currentChar[0] <= '9' & currentChar[0] >= '0') { Left = Left + currentChar; }
            }
            num2 = Left;
            numLength2 = num2.Length;
            if (check == 1)
            {
                if (numLength2 > 253) { num2 = num2.Substring(0, 253); }
                if ((((double)num2.Length) % 2) == 0) { num2 = "0" + num2; }
                int odd = 0; int c = 0; int cChar = 0; currentChar = ""; iCountDigit = 0;
                odd = 1; c = 0;
                for (i = num2.Length - 1; i >= 0; i += -1)
                {
                    currentChar = num2.Substring(i, 1); iCountDigit = Convert.ToInt32(currentChar) - 48;
                    if (odd == 1) { c = c + (iCountDigit * 3); odd = 0; } else { c = c + iCountDigit; odd = 1; }
                }
                if ((c % 10) == 0) { cChar = Convert.ToInt32("0"); } else { cChar = 10 - (c % 10) + Convert.ToInt32("0"); }
                checkChar = Convert.ToChar(cChar);
            }
            else
            {
                if (numLength2 > 254) { num2 = num2.Substring(0, 254); }
                if (((double)num2.Length % 2) == 1) { num2 = "0" + num2; }
            }
            // checkChar is a space here, which makes the length odd; the pair loop stops at Length
            // - 2, so this last character is never encoded.
            num2 = num2 + checkChar;
            Left = "";
            for (i = 0; i <= num2.Length - 2; i += 2)
            {
                numeral = Convert.ToInt32(num2.Substring(i, 2));
                if (numeral <= 90 & numeral >= 0)
                    numeral += 32;
                else if (numeral <= 99 & numeral >= 91)
                    numeral += 100;
                else
                    numeral = -1;
                num = Convert.ToChar(numeral);
                Left = Left + num;
            }
            Left = "{" + Left + "}";
            return Left;
        }
    }
}
