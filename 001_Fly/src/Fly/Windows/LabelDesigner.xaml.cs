/*
 * Lets the user browse, preview, import, export, create, edit, delete and pick a default among
 * label designs stored in the Labels and LabelItems tables. Loading fills the DesignsList grid and
 * selects the row whose Id matches Settings.LabelDesign. Selecting a row builds an IdeaLabelViewr
 * for that Id, which reads the design and its items from the database and draws them as a single
 * page. That page is written to a temporary XPS file and shown in the viewer. Import and export
 * share a plain-text format with ":=:" between fields: one header line for the label, then one
 * line per item.
 */
using System;
using System.Data;
using System.Windows;
using System.Text;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.IO;
using Privemex.Framework;
using System.Linq;
using System.Drawing;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Media;
using System.Collections.Generic;

namespace Fly
{
    /// <summary>
    /// Interaction logic for LabelDesigner.xaml
    /// </summary>
    public partial class LabelDesigner : IdeaMdiChild
    {
        /// <summary>
        /// Most recent paginator built by PreviewLabel, kept public so other windows can reach the
        /// design that is currently shown.
        /// </summary>
        public IdeaLabelViewr Lastpaginator;
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// XPS package behind the current preview; it stays open while the viewer shows it and is
        /// closed only when the next preview replaces it.
        /// </summary>
        XpsDocument previewXps;

        public LabelDesigner()
        {
            InitializeComponent();

            this.Loaded += LabelDesgin_Loaded;
        }


        private void LabelDesgin_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid's column keys ("designs", "id") and header captions differ from the query's
            // column names; later code reads cells by the captions "Name" and "Id".
            DesignsList._AddColumn("designs", "Name", 500, ColumnDataTypesEnum.String);
            DesignsList._AddColumn("id", "Id", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);

            // Each preview leaves a FlyPrintPreview*.xps file in the temp folder. Any error, such
            // as a file still held open by another running instance, is ignored so the window
            // still loads.
            try  // delete the residual xps files if exist in temp
            {
                string sPattern = "FlyPrintPreview*.xps";
                string[] sFoundFiles = Directory.GetFiles(Path.GetTempPath(), sPattern);
                foreach (string s in sFoundFiles)
                {
                    File.Delete(s);
                }
            }
            catch (Exception)
            {
            }

            // The design list is loaded behind the please-wait message, not directly in the Loaded
            // handler.
            new IdeaMessage().PleasewaitShow(n => { load(); },
                                          n => { },
                                          null,
                                          "",
                                          false,
                                          false,
                                          100);
        }

        /// <summary>
        /// Queries every design and binds the result to the grid. It then marks the current default
        /// row with a translated " - default" suffix and selects that row. Other handlers call it
        /// again after any change, so the marker and the selection are rebuilt each time.
        /// </summary>
        private void load()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            int selecteddefaultindex = 0;
            if (bulk.OpenConnection())
            {
                bulk.Get(@"select Name, Id from Labels");
                // Subscribed before Execute is called, so the handler is in place before results
                // can be raised.
                bulk.Results += (s2, e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        // Grid updates go through the Dispatcher so they run on the UI thread
                        // whatever thread raises Results.
                        Dispatcher.BeginInvoke((Action)delegate ()
                        {
                            DesignsList._DataSource = e2.Result.Gets[0].Table;

                            // If no Id matches the default, index 0 is used. If several match, the
                            // last one wins. For example, with Ids 3, 7, 9 and LabelDesign 7 the
                            // index becomes 1.
                            for (int i = 0; i < e2.Result.Gets[0].Table.Rows.Count; i++)
                            {
                                if (int.Parse(e2.Result.Gets[0].Table.Rows[i]["ID"].ToString()) == Settings.LabelDesign)
                                {
                                    selecteddefaultindex = i;
                                }
                            }

                            // The suffix is written into the grid cell only, not into the
                            // database, so the next load starts from the stored name again.
                            DesignsList._SetCellValue(selecteddefaultindex, "Name", DesignsList._GetCellValue(selecteddefaultindex, "Name") + " - " + "default".Translate());
                            DesignsList._SelectedRow = selecteddefaultindex;


                        });
                    }
                };

                bulk.Execute("", "", false, true, false, null, "", 20, true);
            }
            else
            {
                new IdeaMessage().MessageBox("Error \n Faild To Connect To Server", 10);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a quoted SQL string literal by doubling each single quote, so it's becomes
        /// 'it''s'. A null value becomes the empty literal ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Returns an invariant-culture number literal, or NULL when parsing fails. Only a sign, a
        /// decimal point and surrounding spaces are allowed: " -1.5 " gives -1.5, while "1,5" and
        /// "" give NULL. This matches the invariant formatting that ExportLabel writes.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            if (decimal.TryParse(value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.CultureInfo.InvariantCulture, out number))
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Reads a .fld file written by ExportLabel. It inserts the header as a new Labels row and
        /// each later line as a LabelItems row of that label, then reloads the list.
        /// </summary>
        private void ImportLabel_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".fld"; // Required file extension 
            dialog.Filter = "fld Files (*.fld)|*.fld"; // Optional file extension filter

            var result = dialog.ShowDialog();
            if (result == true)
            {
                string fileName = dialog.FileName;
                Encoding encoding = Encoding.GetEncoding(1252);
                string[] lines = File.ReadAllLines(fileName, Encoding.Default);
                if (bulk.OpenConnection())
                {
                    // Header field order is Name, Width, Height, TopMargin, LeftMargin, HGap,
                    // VGap, HorizontalCount, VerticalCount, PgWidth, PgHeight, LabelType. Indexes
                    // 0 to 10 are used, and LabelType is always inserted as 1. A header with fewer
                    // than 11 fields throws IndexOutOfRangeException.
                    string[] details = lines[0].Split(new string[] { ":=:" }, StringSplitOptions.None);
                    bulk.Exec("INSERT INTO dbo.Labels (Height, HGap, HorizontalCount, LabelType, LeftMargin, Name, PgHeight, PgWidth, TopMargin, VerticalCount, VGap, Width) VALUES(" +
                        SqlNumber(details[2]) + ", " + SqlNumber(details[5]) + ", " + SqlNumber(details[7]) + ", 1, " + SqlNumber(details[4]) + ", " + SqlText(details[0]) + ", " + SqlNumber(details[10]) + ", " + SqlNumber(details[9]) + ", "
                        + SqlNumber(details[3]) + ", " + SqlNumber(details[8]) + ", " + SqlNumber(details[6]) + ", " + SqlNumber(details[1]) + " )");

                    // Item field order is ItemType, X, Y, Alignment, FontName, FontSize, FontBold,
                    // Angle, ExampleData. Lines with five or fewer fields, such as a trailing
                    // blank line, are skipped.
                    for (int i = 1; i < lines.Count(); i++)
                    {
                        string[] itemdetails = lines[i].Split(new string[] { ":=:" }, StringSplitOptions.None);
                        // LabelID is written as the <LastInsertedID> token, not a number, because
                        // the new label's Id does not exist yet when these statements are built.
                        // The items are chained with Then after the Exec that inserts the label.
                        if (itemdetails.Length > 5)
                            bulk.Then("INSERT INTO dbo.LabelItems (Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y) VALUES("
                                + SqlNumber(itemdetails[3]) + ", " + SqlNumber(itemdetails[7]) + ", " + SqlText(itemdetails[8]) + "," + (itemdetails[6].ToBool() ? "1" : "0") + ", " + SqlText(itemdetails[4]) +
                                ", " + SqlNumber(itemdetails[5]) + ", " + SqlNumber(itemdetails[0]) + ", <LastInsertedID>, " + SqlNumber(itemdetails[1]) + ", " + SqlNumber(itemdetails[2]) + ")");
                    }
                    bulk.Execute();
                    load();
                }
            }
        }
        /// <summary>
        /// Stores the selected design's Id both in the running Settings and in the ini file under
        /// [Labels] LabelDesign. It then reloads so the " - default" marker moves to the new row.
        /// </summary>
        private void SetAsDefault_Click(object sender, RoutedEventArgs e)
        {
            if (DesignsList._Rows == 0)
                return;

            int id = DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt();

            Settings.LabelDesign = id;          // save in app
            IdeaIni iniFile = new IdeaIni(IdeaSettings.IniPath);
            iniFile.WriteSetting("Labels", "LabelDesign", id);      // save in file

            load();
        }

        /// <summary>
        /// Opens the element editor for the selected design. TemplateID is set before init so the
        /// editor starts with the right design.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (DesignsList._Rows == 0)
                return;
            int id = DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt();
            LabelElements ew = new LabelElements();
            ew.TemplateID = id;
            ew.init(this);
            ew.Show();

        }

        /// <summary>
        /// Each change of selection rebuilds the preview from the database for the selected Id.
        /// </summary>
        private void DesignsList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

            int TempleteID = DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt();
            PreviewLabel(TempleteID);

        }

        /// <summary>
        /// Builds the paginator, writes its page into a new temp XPS file and shows it. The old
        /// package is closed only after the viewer has switched to the new document.
        /// </summary>
        internal void PreviewLabel(int templeteID)
        {
            IdeaLabelViewr p = new IdeaLabelViewr(templeteID);
            // Zoom is in percent, so the small label page is shown three times enlarged.
            viewer.Zoom = 300;
            // The setter ignores the value given. It recomputes _pageSize in pixels from
            // LabelWidth and LabelHeight, so it must run after the constructor has filled those
            // fields.
            p.PageSize = new System.Windows.Size(0, 0);
            Lastpaginator = p;
            // A short GUID plus the template Id keeps the name unique, for example
            // FlyPrintPreview-(xyz)-5.xps. This stops two instances or two previews from writing
            // to the same file.
            XpsDocument doc = new XpsDocument(Path.GetTempPath() + string.Format("FlyPrintPreview-({0})-{1}.xps", Engines.GetGuidShort(), templeteID), FileAccess.ReadWrite); // unique name to allow multiple users
            {
                System.Windows.Xps.XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
                writer.Write(p);
                viewer.Document = doc.GetFixedDocumentSequence();
                previewXps?.Close();
                previewXps = doc;
            }

        }

        /// <summary>
        /// After the modal editor closes, the list is reloaded and the preview shows whichever row
        /// load selected, which is the default design.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            Window ew = new LabelEditWindow();
            ew.Owner = App.Current.MainWindow;
            ew.ShowDialog();
            load();
            int TempleteID = DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt();
            PreviewLabel(TempleteID);

        }

        /// <summary>
        /// Edits the selected design in a modal window, then reloads and previews the same Id. The
        /// selection itself moves back to the default row after load.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (DesignsList._Rows == 0)
                return;

            int TempleteID = DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt();
            LabelEditWindow ew = new LabelEditWindow();
            ew.Load(TempleteID);
            ew.Owner = App.Current.MainWindow;
            ew.ShowDialog();
            load();
            PreviewLabel(TempleteID);

        }

        /// <summary>
        /// After confirmation, removes the label row and its item rows in one batch, then reloads
        /// the list behind the please-wait message once results arrive.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (DesignsList._Rows == 0)
                return;
            if (!new IdeaMessage().Confirm("deleteSelected".Translate(), false))
                return;
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection())
            {
                bulk.Exec(string.Format("Delete From Labels Where Id={0}", DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt()));
                bulk.Exec(string.Format("Delete From LabelItems WHERE LabelID={0}", DesignsList._GetCellValue(DesignsList._SelectedRow, "Id").ToInt()));
                bulk.Results += (s1, e1) =>
                {
                    new IdeaMessage().PleasewaitShow(n => { load(); },
                                                     n => { },
                                                     null,
                                                     "",
                                                     false,
                                                     false,
                                                     100);
                };
                bulk.Execute();
            }
        }

        /// <summary>
        /// Writes the selected design to a .fld file in the same field order that ImportLabel
        /// reads, so an exported file can be imported again.
        /// </summary>
        private void ExportLabel_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(false);
            if (bulk.OpenConnection())
            {
                bulk.Get("SELECT Name, Width, Height, HGap, HorizontalCount, LabelType, LeftMargin, PgHeight, PgWidth, TopMargin, VerticalCount, VGap From Labels WHERE id=" + DesignsList._GetCellValue(DesignsList._SelectedRow, "Id"));
                bulk.Get("SELECT Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, X, Y FROM LabelItems WHERE LabelID=" + DesignsList._GetCellValue(DesignsList._SelectedRow, "Id"));
                // The two queries run inside the please-wait action; Results builds the text, and
                // only the save dialog is moved to the UI thread.
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                                   {
                                       StringBuilder output = new StringBuilder();
                                       System.Data.DataRow row = e1.Result.Gets[0].Table.Rows[0];
                                       // FormattableString.Invariant writes decimals with '.',
                                       // matching SqlNumber's invariant parse on import. For
                                       // example, a width of 5.5 is written as 5.5 under every
                                       // culture.
                                       output.Append(FormattableString.Invariant($"{row["Name"]}:=:{row["Width"]}:=:{row["Height"]}:=:{row["TopMargin"]}:=:{row["LeftMargin"]}:=:{row["HGap"]}:=:{row["VGap"]}:=:{row["HorizontalCount"]}:=:{row["VerticalCount"]}:=:{row["PgWidth"]}:=:{row["PgHeight"]}:=:{row["LabelType"]}\r\n"));
                                       foreach (System.Data.DataRow row1 in e1.Result.Gets[1].Table.Rows)
                                           output.Append(FormattableString.Invariant($"{row1["ItemType"]}:=:{row1["X"]}:=:{row1["Y"]}:=:{row1["Alignment"]}:=:{row1["FontName"]}:=:{row1["FontSize"]}:=:{row1["FontBold"]}:=:{row1["Angle"]}:=:{row1["ExampleData"]}\r\n"));
                                       
                                       Engines.InvokeIfRequired(Dispatcher, delegate ()
                                       {
                                           var dialog = new SaveFileDialog();
                                           dialog.DefaultExt = ".fld"; // Required file extension 
                                           dialog.Filter = "Fly Label Design (*.fld)|*.fld"; // Optional file extension filter
                                           var result = dialog.ShowDialog();
                                           if (result == true)
                                           {
                                               // Saved as UTF-8, and the user can cancel the dialog
                                               // without writing anything.
                                               File.WriteAllText(dialog.FileName, output.ToString(), Encoding.UTF8);
                                           }
                                       });
                                   };
                    bulk.Execute("", "", false, true, false, null, "", 0, true);
                }, q => { });
            }
        }

        /// <summary>
        /// Paginator that draws one label design as a single page. The constructor loads the
        /// label's size and items, and GetPage lays each item out in centimetre coordinates
        /// converted to 96-dpi pixels.
        /// </summary>
        public class IdeaLabelViewr : DocumentPaginator
        {
            /// <summary>
            /// Label size in centimetres, taken from the Labels row; it stays 0 when the template
            /// is not found.
            /// </summary>
            public float LabelWidth;
            public float LabelHeight;
            /// <summary>
            /// Keyed by item type, so each type is drawn at most once. A later row of the same type
            /// replaces an earlier one.
            /// </summary>
            public Dictionary<LabelItemType, IdeaTemplatePrintingLabel.LabelSettingType> LabelData = new Dictionary<LabelItemType, IdeaTemplatePrintingLabel.LabelSettingType>();
            private System.Windows.Size _pageSize;

            public IdeaLabelViewr(int LabelID)
            {
                IdeaBulkSql bulk = new IdeaBulkSql(true);
                if (bulk.OpenConnection())
                {
                    // The Id is an int, so concatenating it into the SQL text gives a plain
                    // number.
                    bulk.Get(@"select * from Labels where ID = " + LabelID.ToString());
                    bulk.Get(@"SELECT * FROM LabelItems WHERE LabelID = " + LabelID.ToString());
                    bulk.Results += (s, e) =>
                    {
                        DataTable dtlabels = e.Result.Gets[0].Table;
                        // If no row is found, the user sees a message and LabelData stays empty,
                        // so the page shows only a zero-size border.
                        if (dtlabels.Rows.Count > 0)
                        {
                            DataRow row = dtlabels.Rows[0];
                            LabelWidth = float.Parse(row["Width"].ToString());
                            LabelHeight = float.Parse(row["Height"].ToString());
                            DataTable dt = e.Result.Gets[1].Table;
                            if (dt.Rows.Count > 0)
                            {
                                foreach (DataRow r in dt.Rows)
                                {
                                    IdeaTemplatePrintingLabel.LabelSettingType st = new IdeaTemplatePrintingLabel.LabelSettingType();
                                    st.Alignment = int.Parse(r["Alignment"].ToString());
                                    st.Angle = int.Parse(r["Angle"].ToString());
                                    st.Example = r["ExampleData"].ToString();
                                    st.FontBold = r["FontBold"].ToBool();
                                    st.FontName = r["FontName"].ToString();
                                    st.FontSize = float.Parse(r["FontSize"].ToString());
                                    st.ItemType = (LabelItemType)int.Parse(r["ItemType"].ToString());
                                    st.dblX = float.Parse(r["X"].ToString());
                                    st.dblY = float.Parse(r["Y"].ToString());
                                    if (LabelData.ContainsKey(st.ItemType))
                                    {
                                        LabelData[st.ItemType] = st;
                                    }
                                    else
                                    {
                                        LabelData.Add(st.ItemType, st);
                                    }

                                }

                            }

                        }
                        else
                        {
                            new IdeaMessage().MessageBox("couldn't found template");
                        }
                    };
                    bulk.Execute("", "", false, true, false, null, "", 0, true);
                }
            }

            double yPosition;
            int startRow;
            int endRow;
            double growCloumnBy;
            MainWindow _callerRefrence;

            /// <summary>
            /// The page count is fixed, so it is always valid and no background pagination is
            /// needed.
            /// </summary>
            public override bool IsPageCountValid
            {
                get
                {
                    return true;
                }
            }

            public override int PageCount
            {
                get
                {
                    return 1; // we only one page
                }
            }

            /// <summary>
            /// The getter returns centimetres, which GetPage multiplies by dpi / 2.54. The setter
            /// stores pixels in _pageSize: a 5 cm width gives 5 * 96 / 2.54 ≈ 188.98 px.
            /// </summary>
            public override System.Windows.Size PageSize
            {
                get
                {
                    return new System.Windows.Size(this.LabelWidth, this.LabelHeight);
                }
                set
                {
                    // cm to pixel
                    this._pageSize = new System.Windows.Size(this.LabelWidth * 96f / 2.54, this.LabelHeight * 96f / 2.54);
                }
            }

            public override IDocumentPaginatorSource Source
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Draws a black border the size of the label, then each item in LabelData. Positions
            /// are centimetres times 96 / 2.54. Rotated items go through DrawRotatedString and the
            /// others through DrawText. The page uses _pageSize for its size, bleed box and content
            /// box.
            /// </summary>
            public override DocumentPage GetPage(int pageNumber)
            {
                float dpiX;
                float dpiY;
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // Fixed at 96, the WPF device-independent pixel unit, so the layout does not
                    // depend on the screen.
                    dpiX = 96f;
                    dpiY = 96f;
                }
                System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();

                using (System.Windows.Media.DrawingContext ctx = drawingVisual.RenderOpen())
                {
                    ctx.DrawRectangle(System.Windows.Media.Brushes.Transparent, new System.Windows.Media.Pen
                    {
                        Brush = System.Windows.Media.Brushes.Black,
                    }, new System.Windows.Rect(0, 0, this.PageSize.Width * dpiX / 2.54, this.PageSize.Height * dpiY / 2.54));
                    foreach (IdeaTemplatePrintingLabel.LabelSettingType st in this.LabelData.Values)
                    {
                        System.Windows.Media.FormattedText ft = GetFormattedText(st.Example, st.FontName, st.FontSize, st.FontBold, false, false, st.HighLight);
                        // Bar codes are drawn as the Get2of5I2 encoding of the example data in the
                        // named bar-code font. The text of ordinary items is drawn as it is.
                        if (st.ItemType == LabelItemType.barCode)
                        {
                            ft = this.GetFormattedText(this.Get2of5I2(st.Example), "I2of5PF2 I2of5", st.FontSize, st.FontBold, false, false, st.HighLight);
                        }
                        // An alignment value outside 0 to 2 is not drawn at all when rotated, but
                        // falls back to left alignment when not rotated.
                        if (st.Angle != 0)
                        {
                            switch ((textAlignment)st.Alignment)
                            {
                                case textAlignment.Center:
                                    // Center places the anchor halfway between the item's X and
                                    // the right edge. On a 10 cm label with X = 2 cm, x = (10 - 2)
                                    // / 2 + 2 = 6 cm ≈ 226.77 px.
                                    this.DrawRotatedString(ctx, ft, st.Angle, new System.Windows.Point(((this.PageSize.Width - st.dblX) / 2 + st.dblX) * dpiX / 2.54, st.dblY * dpiY / 2.54), System.Windows.TextAlignment.Center, System.Windows.VerticalAlignment.Top, System.Windows.TextAlignment.Center);
                                    break;
                                case textAlignment.Right:
                                    this.DrawRotatedString(ctx, ft, st.Angle, new System.Windows.Point(st.dblX * dpiX / 2.54, st.dblY * dpiY / 2.54), System.Windows.TextAlignment.Right, System.Windows.VerticalAlignment.Top, System.Windows.TextAlignment.Right);
                                    break;
                                case textAlignment.Left:
                                    this.DrawRotatedString(ctx, ft, st.Angle, new System.Windows.Point(st.dblX * dpiX / 2.54, st.dblY * dpiY / 2.54), System.Windows.TextAlignment.Left, System.Windows.VerticalAlignment.Top, System.Windows.TextAlignment.Left);

                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Unrotated text is anchored at the computed point. FormattedText's
                            // alignment decides whether the text grows right, left or both ways
                            // from it.
                            switch ((textAlignment)st.Alignment)
                            {
                                case textAlignment.Center:
                                    ft.TextAlignment = System.Windows.TextAlignment.Center;
                                    ctx.DrawText(ft, new System.Windows.Point(((this.PageSize.Width - st.dblX) / 2 + st.dblX) * dpiX / 2.54, st.dblY * dpiY / 2.54));
                                    break;
                                case textAlignment.Right:
                                    ft.TextAlignment = System.Windows.TextAlignment.Right;
                                    ctx.DrawText(ft, new System.Windows.Point(st.dblX * dpiX / 2.54, st.dblY * dpiY / 2.54));
                                    break;
                                default:
                                    ft.TextAlignment = System.Windows.TextAlignment.Left;
                                    ctx.DrawText(ft, new System.Windows.Point(st.dblX * dpiX / 2.54, st.dblY * dpiY / 2.54));
                                    break;
                            }
                        }




                    }
                }

                return new DocumentPage(drawingVisual, this._pageSize, new System.Windows.Rect(this._pageSize), new System.Windows.Rect(this._pageSize));
            }

            /// <summary>
            /// Keeps only the digits of ICode and pads the digit string with a leading 0 when its
            /// length is odd. It then maps each two-digit pair to one character and wraps the
            /// result in braces. Pairs 00 to 90 become codes 32 to 122, and 91 to 99 become 191 to
            /// 199. For example, "1234" gives pairs 12 → 44 ',' and 34 → 66 'B', so the result is
            /// "{,B}". "12a3" first becomes "123", then "0123", which gives "{!7}".
            /// </summary>
            public string Get2of5I2(string ICode)
            {
                char chrCode38 = '\0';
                int intICodeASCII = 0;
                string strResult = null;
                int intCheck = 0;
                int intLen = 0;
                string strvalue = null;
                int intArg = 0;
                string strTemp2 = null;
                int intTemp2Len = 0;
                char chrcheck = ' ';
                int i = 0;
                strResult = "";
                intLen = ICode.Length;
                // Any character outside '0' to '9', including letters and spaces, is dropped here.
                for (i = 0; i <= intLen - 1; i++)
                {
                    strvalue = ICode.Substring(i, 1);
                    if (strvalue[0] >= '0' && strvalue[0] <= '9')
                    {
                        strResult = strResult + strvalue;
                    }
                }

                strTemp2 = strResult;
                intTemp2Len = strTemp2.Length;

                bool is2of5with2Digit = intCheck == 1 ? true : false;
                if (is2of5with2Digit)
                {
                    if (intTemp2Len > 253)
                    {
                        strTemp2 = strTemp2.Substring(0, 253);
                    }
                    if ((strTemp2.Length % 2) == 0)
                    {
                        strTemp2 = "0" + strTemp2;
                    }
                    int a = 1;
                    int sum = 0;
                    int check = 0;
                    strvalue = "";
                    intArg = 0;
                    a = 1;
                    sum = 0;
                    for (i = strTemp2.Length - 1; i >= 0; i += -1)
                    {
                        strvalue = strTemp2.Substring(i, 1);
                        intArg = System.Convert.ToInt32(strvalue) - 48; //ASC("0")=48
                        if (a == 1)
                        {
                            sum = sum + 3 * intArg;
                            a = 0;
                        }
                        else
                        {
                            sum = sum + 1 * intArg;
                            a = 1;
                        }
                    }

                    if ((sum % 10) == 0)
                    {
                        check = System.Convert.ToInt32("0");
                    }
                    else
                    {
                        check = 10 - (sum % 10) + System.Convert.ToInt32("0");
                    }

                    chrcheck = System.Convert.ToChar(check);
                }
                else
                {
                    // At most 254 digits are kept, so the pair loop produces at most 127
                    // characters.
                    if (intTemp2Len > 254)
                    {
                        strTemp2 = strTemp2.Substring(0, 254);
                    }
                    if ((strTemp2.Length % 2) == 1)
                    {
                        strTemp2 = "0" + strTemp2;
                    }
                }
                // Because the padded digit string has even length, this extra character is always
                // last and unpaired. The loop bound Length - 1 stops before it.
                strTemp2 = strTemp2 + chrcheck.ToString();
                strResult = "";
                for (i = 0; i < strTemp2.Length - 1; i += 2)
                {
                    // Both characters of each pair are digits at this point, so the parsed value
                    // is 0 to 99.
                    intICodeASCII = System.Convert.ToInt32(strTemp2.Substring(i, 2));
                    if (intICodeASCII <= 90 & intICodeASCII >= 0)
                    {
                        intICodeASCII = intICodeASCII + 32;
                    }
                    else if (intICodeASCII <= 99 & intICodeASCII >= 91)
                    {
                        intICodeASCII = intICodeASCII + 100;
                    }
                    else
                    {
                        intICodeASCII = -1;
                    }
                    chrCode38 = System.Convert.ToChar(intICodeASCII);
                    strResult = strResult + chrCode38.ToString();
                }

                strResult = "{" + strResult + "}";
                return strResult;
            }

            /// <summary>
            /// Draws text rotated by angle degrees counter-clockwise on screen, WPF's clockwise
            /// rotation being negated. The rotated box is placed against origin according to halign
            /// and valign. Three transforms are pushed and popped in matching order: the first
            /// centres the text on 0,0, the second rotates it there, and the third moves it to
            /// origin.
            /// </summary>
            public void DrawRotatedString(System.Windows.Media.DrawingContext drawing_context, System.Windows.Media.FormattedText text, double angle, System.Windows.Point origin, System.Windows.TextAlignment text_align, System.Windows.VerticalAlignment valign, System.Windows.TextAlignment halign)
            {
                text.TextAlignment = text_align;
                // OverhangLeading is subtracted so that any overhang before the first glyph's
                // alignment edge is not counted in the width used for centring.
                double width = text.Width - text.OverhangLeading;
                double height = text.Height;

                // Translate so 0, 0 is on the text's left center.
                System.Windows.Media.TranslateTransform move_to_left_center = new System.Windows.Media.TranslateTransform();
                move_to_left_center.Y = -height / 2;
                // Left and Justify text starts at x = 0, Right text ends at x = 0 and Center text
                // is centred on 0. Each offset therefore moves the text's midpoint onto the origin
                // before rotating.
                if ((text_align == System.Windows.TextAlignment.Left) || (text_align == System.Windows.TextAlignment.Justify))
                {
                    move_to_left_center.X = -width / 2;
                }
                else if (text_align == System.Windows.TextAlignment.Right)
                {
                    move_to_left_center.X = width / 2;
                }
                else
                {
                    move_to_left_center.X = 0;
                }

                // Rotate the point around the text's left center.
                System.Windows.Media.RotateTransform rotate_at_origin = new System.Windows.Media.RotateTransform(-angle);
                // Only the size of the rotated bounds is used below. Their position does not
                // affect Width and Height.
                System.Windows.Rect rect = new System.Windows.Rect(0, 0, width, height);
                if (text_align == System.Windows.TextAlignment.Center)
                {
                    rect.X -= width / 2;
                }
                else if (text_align == System.Windows.TextAlignment.Right)
                {
                    rect.X -= width;
                }
                System.Windows.Rect bounds = rotate_at_origin.TransformBounds(rect);
                System.Windows.Media.TranslateTransform move_to_origin = new System.Windows.Media.TranslateTransform(origin.X, origin.Y);
                // Shifting by half the rotated bounds puts the box's left or right edge, and its
                // top or bottom edge, on origin. For a 100 × 20 text at 90°, the bounds are 20 ×
                // 100, so Left/Top moves the centre by (10, 50).
                if (halign == System.Windows.TextAlignment.Left)
                {
                    move_to_origin.X += bounds.Width / 2;
                }
                else if (halign == System.Windows.TextAlignment.Right)
                {
                    move_to_origin.X -= bounds.Width / 2;
                }

                if (valign == System.Windows.VerticalAlignment.Top)
                {
                    move_to_origin.Y += bounds.Height / 2;
                }
                else if (valign == System.Windows.VerticalAlignment.Bottom)
                {
                    move_to_origin.Y -= bounds.Height / 2;
                }

                // Pushed outermost first, so at draw time the last-pushed centring runs first,
                // then the rotation, then the move to origin.
                drawing_context.PushTransform(move_to_origin);
                drawing_context.PushTransform(rotate_at_origin);
                drawing_context.PushTransform(move_to_left_center);

                drawing_context.DrawText(text, new System.Windows.Point(0, 0));

                // Restore the saved transformations.
                drawing_context.Pop();
                drawing_context.Pop();
                drawing_context.Pop();
            }
            /// <summary>
            /// Builds text in the named font family at FontSize, starting regular and upright;
            /// bold, italic and underline are applied to the whole string afterwards. Highlighted
            /// items are drawn red and others black, and the current culture is used for shaping.
            /// </summary>
            private System.Windows.Media.FormattedText GetFormattedText(string text, string FontName, double FontSize, bool FontBold = false, bool FontItalic = false, bool FontUnderline = false, bool highlight = false)
            {
                System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(FontName);
                System.Windows.Media.FormattedText ft = new System.Windows.Media.FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface(fontFamily, new System.Windows.FontStyle(), FontWeights.Regular, FontStretches.Normal),
                    FontSize,
                    highlight ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Black);
                if (FontBold)
                    ft.SetFontWeight(System.Windows.FontWeights.Bold);
                if (FontItalic)
                    ft.SetFontStyle(System.Windows.FontStyles.Italic);

                if (FontUnderline)
                    ft.SetTextDecorations(System.Windows.TextDecorations.Underline);
                return ft;
            }

            /// <summary>
            /// These values match the integers stored in LabelItems.Alignment: 0 is left, 1 is
            /// center and 2 is right.
            /// </summary>
            enum textAlignment
            {
                Left = 0,
                Center = 1,
                Right = 2
            }
        }

    }
}
