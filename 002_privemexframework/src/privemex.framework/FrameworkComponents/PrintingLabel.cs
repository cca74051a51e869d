/*
 * Prints sheets of labels from a template stored in the Labels and LabelItems tables. The
 * constructor loads the page and grid geometry and one layout setting per item type. Callers queue
 * label contents with AddLabelData, may pick a starting cell with SetPostion, and then call
 * preview or Print. Both attach pd_PrintPage to the shared PrintDocument. That handler removes one
 * queued label per grid cell, draws each item through drawText (barcode items are first encoded by
 * Get2of5I2), and asks for another page while labels remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Privemex.Framework
{
    public class IdeaTemplatePrintingLabel
    {
        #region "Variables"

        /// <summary>
        /// Only the exact empty string skips printer setup in preview and Print; null still takes
        /// the branch that builds PrinterSettings.
        /// </summary>
        public string _PrinterToUse {get;set;}
        /// <summary>
        /// Shared by preview and Print; both reattach pd_PrintPage before use.
        /// </summary>
        PrintDocument pd = new PrintDocument();
        PrintPreviewDialog ppd = new PrintPreviewDialog();

        float PageWidth;
        float PageHeight;
        float LabelWidth;
        float LabelHeight;
        /// <summary>
        /// HGap is added per row and VGap per column in pd_PrintPage, in the same unit as the label
        /// size.
        /// </summary>
        float HGap;
        float VGap;
        float TopMargin;
        float LeftMargin;
        int Rows;
        int Columns;
        int ID;
        /// <summary>
        /// Chooses the fill order in pd_PrintPage and makes SetPostion refuse to run.
        /// </summary>
        bool ISLabelPrinter;

        int currentPage = 1;
        int CurrentRow = 0;
        int CurrentColumn = 0;
        int pagesCount = 0;
        /// <summary>
        /// These lowercase fields are separate from LeftMargin and TopMargin; they stay 0 in the
        /// code shown, so the subtractions in drawText remove nothing.
        /// </summary>
        float leftMargin = 0;
        float topMargin = 0;
        /// <summary>
        /// StartingRow counts rows up from the bottom row; StartingColumn is 1-based, and 0 also
        /// means the first column.
        /// </summary>
        int StartingRow = 0;
        int StartingColumn = 0;

        #endregion

        #region "Datatable"
        /// <summary>
        /// Layout of one item on a label; dblX and dblY are offsets from the label's corner, and
        /// Example holds the text to draw.
        /// </summary>
        public class LabelSettingType
        {
            public LabelItemType ItemType;
            public double dblX;
            public double dblY;
            public string FontName;
            public double FontSize;
            public bool FontBold;
            public int Alignment;
            public double Angle;
            public string Example;
            public bool HighLight;
        }

        /// <summary>
        /// One setting per item type; a later template row with the same ItemType replaces the
        /// earlier one.
        /// </summary>
        Dictionary<LabelItemType, LabelSettingType> LabelData = new Dictionary<LabelItemType, LabelSettingType>();
        /// <summary>
        /// Queue of labels still to print, each a list of typed values, consumed from index 0 by
        /// pd_PrintPage.
        /// </summary>
        List<List<labelItems>> LabelItems = new List<List<labelItems>>();
        #endregion

        #region "Enum"

        /// <summary>
        /// Matched by cast from the stored int Alignment: 0 Left, 1 Center, 2 Right; any other
        /// value falls to the left-aligned default in drawText.
        /// </summary>
        private enum textAlignment
        {
            Left,
            Center,
            Right
        }
        #endregion
        #region "Constructors"

        public IdeaTemplatePrintingLabel(int LabelID, bool IsLabelPrinter)
        {
            ISLabelPrinter = IsLabelPrinter;
            
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                bulk.Get("select * from Labels where ID = " + LabelID.ToString(), "");
                bulk.Get("SELECT * FROM LabelItems WHERE LabelID = " + LabelID.ToString(), "");
                // The handler is subscribed before Execute so it can receive both result sets:
                // Gets[0] holds the label row and Gets[1] its items. If no label row is found, a
                // message is shown and all geometry stays 0.
                bulk.Results += delegate(object s, ResultsEventArgs e)
                {
                    DataTable dtLabel = e.Result.Gets[0].Table;
                    if (dtLabel.Rows.Count > 0)
                    {
                        ID = LabelID;
                        DataRow dr = dtLabel.Rows[0];
                        PageHeight = float.Parse(dr["PgHeight"].ToString());
                        PageWidth = float.Parse(dr["PgWidth"].ToString());
                        HGap = float.Parse(dr["HGap"].ToString());
                        VGap = float.Parse(dr["VGap"].ToString());
                        LabelWidth = float.Parse(dr["Width"].ToString());
                        LabelHeight = float.Parse(dr["Height"].ToString());
                        TopMargin = float.Parse(dr["TopMargin"].ToString());
                        LeftMargin = float.Parse(dr["LeftMargin"].ToString());
                        Columns = int.Parse(dr["HorizontalCount"].ToString());
                        Rows = int.Parse(dr["VerticalCount"].ToString());

                        DataTable dtItems = e.Result.Gets[1].Table;
                        if (dtItems.Rows.Count > 0)
                        {
                            foreach (DataRow rowItem in dtItems.Rows)
                            {
                                LabelSettingType l = new LabelSettingType();
                                l.Alignment = int.Parse(rowItem["Alignment"].ToString());
                                l.Angle = int.Parse(rowItem["Angle"].ToString());
                                l.Example = rowItem["ExampleData"].ToString();
                                // Only the stored text "1" counts as bold; anything else,
                                // including "True", is regular.
                                l.FontBold = rowItem["FontBold"].ToString() == "1";
                                l.FontName = rowItem["FontName"].ToString();
                                l.FontSize = float.Parse(rowItem["FontSize"].ToString());
                                // The stored integer is cast straight to LabelItemType; no range
                                // check is made.
                                l.ItemType = (LabelItemType)int.Parse(rowItem["ItemType"].ToString());
                                l.dblX = float.Parse(rowItem["X"].ToString());
                                l.dblY = float.Parse(rowItem["Y"].ToString());

                                if (LabelData.ContainsKey(l.ItemType))
                                {
                                    LabelData[l.ItemType] = l;   
                                }
                                else
                                {
                                    LabelData.Add(l.ItemType, l);
                                }
                            }
                        }
                    }
                    else
                    {
                        new IdeaMessage().MessageBox("couldn't found template", 10);
                        return;
                    }

                };
                
                    bulk.Execute();

                
            }

        }

        #endregion

        #region "Functions"

        public void preview()
        {
            // A new dialog on each call, while pd is reused, so earlier page settings on pd carry
            // over when no printer name is given.
            ppd = new PrintPreviewDialog();
            if (_PrinterToUse != "")
            {
                var ps =          new PrinterSettings();
                ps.PrinterName = _PrinterToUse;
                ps.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // PaperSize takes hundredths of an inch, so the page size is treated as
                // centimetres: 21 / 2.54 * 100 = 826.77, truncated to 826.
                float mmw = this.PageWidth / 2.54f * 100;
                float mmh = this.PageHeight / 2.54f * 100;
                ps.DefaultPageSettings.PaperSize = new PaperSize("custom", (int)mmw, (int)mmh);
                ps.DefaultPageSettings.Landscape = false;
                pd.PrinterSettings = ps;

                
                // Checked only after the settings are assigned to pd, so a bad name returns early
                // but pd still holds that name.
                if (ps.IsValid == false)
                {
                    new IdeaMessage().MessageBox("printerNotFound: " + _PrinterToUse, 10);
                    return;
                }
            }
            ppd.Document = pd;
            // Removing first keeps repeated calls from attaching the handler twice; removing a
            // handler that is not attached does nothing.
            pd.PrintPage -= new PrintPageEventHandler(pd_PrintPage);
            pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
            ppd.Show();
        }

        public void SetPostion(int Row,int Column)
        {
            if (ISLabelPrinter == true)
            {
                new IdeaMessage().MessageBox("can't set postion on label printer", 10);
                return;
            }
            // Row must be below Rows, but Column may equal Columns, because the column is 1-based
            // in pd_PrintPage.
            if (Row >= this.Rows || Column > this.Columns)
            {
                new IdeaMessage().MessageBox("invaild Postion", 10);
                return;
            }
            
            StartingRow = Row;
            StartingColumn = Column;


        }
        /// <summary>
        /// With the page unit in millimetres, positions are built in template units and multiplied
        /// by 10 in drawText. Each grid cell removes the front label from the queue, so one preview
        /// or print run empties it.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {

            

            e.Graphics.PageUnit = GraphicsUnit.Millimeter;
            if (ISLabelPrinter == true)
            {
                // Label-printer mode fills from the top row down and left to right.
                for (int row = 0; row < Rows; row++)
                {
                    for (int col = 0; col < Columns; col++)
                    {
                        if (LabelItems.Count == 0)
                        {
                            // Exits only the column loop; the remaining rows still run, but each
                            // breaks at once.
                            break;
                        }

                        List<labelItems> CurrentItem = LabelItems[0];
                        #region "Settings"
                        foreach (LabelSettingType ItemSetting in this.LabelData.Values)
                        {
                            //Get Data
                            foreach (labelItems item in CurrentItem)
                            {
                                if (item.Type == ItemSetting.ItemType)
                                {
                                    // Writes into the shared setting, so an item type missing from
                                    // this label keeps the previous label's value, or the
                                    // template's ExampleData for the first label.
                                    ItemSetting.Example = item.data;
                                    break;
                                }
                            }

                            // The font name is fixed here; the template's FontName is not used.
                            Font Font = new System.Drawing.Font(
                              "Arial Narrow", (float)ItemSetting.FontSize, ItemSetting.FontBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 178);

                            if (ItemSetting.ItemType == LabelItemType.barCode)
                            {
                                Font Font2 = new System.Drawing.Font(
                                   "I2of5PF2", (float)ItemSetting.FontSize, ItemSetting.FontBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 178);

                                // Cell origin plus item offset: col 1 with LabelWidth 6.5, VGap
                                // 0.3, dblX 0.5 and LeftMargin 0.8 gives 6.8 + 0.5 + 0.8 = 8.1,
                                // which drawText turns into 81 mm.
                                drawText(e.Graphics, Get2of5I2(ItemSetting.Example), (textAlignment)ItemSetting.Alignment, Font2, col * (LabelWidth + VGap) + (float)ItemSetting.dblX + LeftMargin, row * (LabelHeight + HGap) + (float)ItemSetting.dblY + TopMargin, (float)ItemSetting.Angle);
                            }
                            else
                            {
                                drawText(e.Graphics, ItemSetting.Example, (textAlignment)ItemSetting.Alignment, Font, col * (LabelWidth + VGap) + (float)ItemSetting.dblX + LeftMargin, row * (LabelHeight + HGap) + (float)ItemSetting.dblY + TopMargin, (float)ItemSetting.Angle);
                            }
                        }
                        #endregion
                        // List.Remove drops the first matching reference, which is index 0, even
                        // when AddLabelData queued the same list several times.
                        LabelItems.Remove(CurrentItem);
                        
                    }
                }

            }
            else
            {
                // Sheet mode fills from the bottom row upward. With Rows 8 and StartingRow 2 it
                // starts at row 5; StartingRow 0 gives the same formula's result, Rows - 1.
                for (int row = StartingRow== 0 ? Rows - 1 : Rows - 1 - StartingRow; row >= 0; row--)
                {
                    // StartingColumn 3 starts at index 2; 0 and 1 both start at index 0.
                    for (int col = StartingColumn == 0 ?  0: StartingColumn - 1; col < Columns; col++)
                    {
                        if (LabelItems.Count == 0)
                        {
                            break;
                        }

                        List<labelItems> CurrentItem = LabelItems[0];
                        #region "Settings"
                        foreach (LabelSettingType ItemSetting in this.LabelData.Values)
                        {
                            //Get Data
                            foreach (labelItems item in CurrentItem)
                            {
                                if (item.Type == ItemSetting.ItemType)
                                {
                                    ItemSetting.Example = item.data;
                                    break;
                                }
                            }

                            Font Font = new System.Drawing.Font(
                              "Arial Narrow", (float)ItemSetting.FontSize, ItemSetting.FontBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 178);

                            if (ItemSetting.ItemType == LabelItemType.barCode)
                            {
                                Font Font2 = new System.Drawing.Font(
                                   "I2of5PF2", (float)ItemSetting.FontSize, ItemSetting.FontBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 178);

                                drawText(e.Graphics, Get2of5I2(ItemSetting.Example), (textAlignment)ItemSetting.Alignment, Font2, col * (LabelWidth + VGap) + (float)ItemSetting.dblX + LeftMargin, row * (LabelHeight + HGap) + (float)ItemSetting.dblY + TopMargin, (float)ItemSetting.Angle);
                            }
                            else
                            {
                                drawText(e.Graphics, ItemSetting.Example, (textAlignment)ItemSetting.Alignment, Font, col * (LabelWidth + VGap) + (float)ItemSetting.dblX + LeftMargin, row * (LabelHeight + HGap) + (float)ItemSetting.dblY + TopMargin, (float)ItemSetting.Angle);
                            }
                        }
                        #endregion
                        LabelItems.Remove(CurrentItem);
                    }
                    // Cleared after the first row so that later rows and later pages start at
                    // column 0 and the bottom row.
                    StartingColumn = 0;
                    StartingRow = 0;
                }
            }
            // Any label left over asks the framework for another page, which calls this handler
            // again.
            if (LabelItems.Count > 0) 
            {
                e.HasMorePages = true;
                return;
            }
            else
            {
                e.HasMorePages = false;
            }
            
                
           
        }
        /// <summary>
        /// Converts template units to millimetres by multiplying by 10 and places the text by
        /// alignment; the alignment applies only when Angel is 0.
        /// </summary>
        void drawText(Graphics g, string txt, textAlignment alignment, Font font, float x1, float y1, float Angel = 0)
        {

            // Offset that centres the text within one label width: LabelWidth 6 and a 20 mm text
            // width give (60 - 20) / 2 = 20.
            float defX = ((this.LabelWidth * 10) - g.MeasureString(txt, font).Width) / 2;
            float x;
            switch (alignment)
            {
                case textAlignment.Left:
                    x = (x1 - leftMargin) * 10;
                    break;
                case textAlignment.Right:
                    // The text ends at x1 * 10 plus the label width, so it is right-aligned
                    // against a label-wide box that starts at x1.
                    x = ((LabelWidth - leftMargin) * 10 )- g.MeasureString(txt, font).Width + (x1 * 10);
                    break;
                case textAlignment.Center:
                    x = defX + (x1*10);
                    break;
                default:
                    x = (x1 - leftMargin) * 10;
                    break;
            }


            // Only zero and positive angles are drawn; a negative value matches neither branch and
            // draws nothing.
            if (Angel == 0)
            {
                g.DrawString(txt, font, Brushes.Black, x, (y1 - topMargin) * 10);

            }
            else if (Angel > 0)
            {
                float xpos = x1 * 10;
                float ypos =  y1 * 10;
                // Rotates around the anchor point (x1, y1) in millimetres, and the text is drawn
                // at that same point, so it pivots on its own top-left corner.
                g.TranslateTransform(xpos, ypos);
                g.RotateTransform(-Angel);
                g.TranslateTransform(-xpos, -ypos);
                g.DrawString(txt, font, Brushes.Black, (x1 - leftMargin) * 10, (y1 - topMargin) * 10);

                // Clears the rotation so later items are drawn upright; this also drops any
                // transform set before the call.
                g.ResetTransform();
            }

        }

        public void Print()
        {

            // Same printer setup as preview, with the same early return when the printer name is
            // not valid.
            if (_PrinterToUse != "")
            {
                var ps = new PrinterSettings();
                ps.PrinterName = _PrinterToUse;
                ps.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                float mmw = this.PageWidth / 2.54f * 100;
                float mmh = this.PageHeight / 2.54f * 100;
                ps.DefaultPageSettings.PaperSize = new PaperSize("custom", (int)mmw, (int)mmh);
                ps.DefaultPageSettings.Landscape = false;
                pd.PrinterSettings = ps;


                if (ps.IsValid == false)
                {
                    new IdeaMessage().MessageBox("printerNotFound: " + _PrinterToUse, 10);
                    return;
                }
            }
            pd.PrintPage -= new PrintPageEventHandler(pd_PrintPage);
            pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
            pd.Print();
        }

        /// <summary>
        /// Queues the same list reference count times, so later changes to that list affect every
        /// queued copy; a count of 0 or less queues nothing.
        /// </summary>
        public void AddLabelData(List<labelItems> label,int count)
        {
        
            for (int i = 0; i < count; i++)
            {
                LabelItems.Add(label);
            }

        }

        /// <summary>
        /// Turns a string into the text drawn with the I2of5PF2 font. Non-digits are dropped, an
        /// odd count gets a leading zero, and each digit pair becomes one character, wrapped in
        /// braces. For example, "A12-345" gives "12345", then "012345", then pairs 01, 23 and 45,
        /// giving 33, 55 and 77, so the result is "{!7M}". An empty input gives "{}", and null
        /// throws at .Length.
        /// </summary>
        public string Get2of5I2(string ICode)
        {
            int i = 0;
            System.Char chrAppend = new System.Char();
            int intCheck = 0;
            string strCha = null;
            int intCode = 0;
            char ch = ' ';
            string strForCode = null;
           
            string strCha1 = null;
            int intLen = 0;
            


            strForCode = ICode;

            strCha = "";
            intCode = strForCode.Length;

            for (i = 0; i <= intCode - 1; i++)
            {
                strCha1 = strForCode.Substring(i, 1);
                if (strCha1[0] >= '0' && strCha1[0] <= '9')
                {
                    strCha += strCha1;
                }
            }


            strForCode = strCha;



            intLen = strForCode.Length;

            // Limits the digits to 254 before padding, so at most 127 pairs are encoded.
            if (intLen > 254)
            {
                strForCode = strForCode.Substring(0, 254);
            }
            if (strForCode.Length % 2 == 1)
            {
                strForCode = "0" + strForCode;
            }

            // The appended space makes the length odd, and the loop below stops before it, so it
            // is never part of a pair.
            strForCode = strForCode + ch;
            strCha = "";


            for (i = 0; i < (strForCode.Length - 1); i += 2)
            {
                intCheck = Convert.ToInt32(strForCode.Substring(i, 2));

                // Two digits always lie between 0 and 99: 0 to 90 are shifted by 32 and 91 to 99
                // by 100, so 90 becomes 122 and 91 becomes 191.
                if (intCheck <= 90 & intCheck >= 0)
                {
                    intCheck = intCheck + 32;
                }
                else if (intCheck <= 99 & intCheck >= 91)
                {
                    intCheck = intCheck + 100;
                }
                else
                {
                    intCheck = -1;
                }

                chrAppend = Convert.ToChar(intCheck);
                strCha += chrAppend.ToString();
            }

            strCha = "{" + strCha + "}";
            return strCha;

        }
        #endregion
    }
}
