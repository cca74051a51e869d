/*
 * Shows a one-page-at-a-time preview of a chosen page range from an IdeaPaginator, then sends that
 * range to a named printer. Each page shown is first written as its own small XPS file in the
 * user's temp folder and loaded into the viewer from that file. The temp file name is kept per
 * form, and a static copy of it lets the next form delete the file left by the previous one. Next
 * and Previous rewrite the file with a neighbouring page. Print fills in a PrintDialog's queue and
 * ticket and prints the full FromPage–ToPage range.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Xps.Packaging;
using System.Printing;

namespace Privemex.Framework
{
    /// <summary>
    /// Interaction logic for PrintPreviewForm.xaml
    /// </summary>
    public partial class PrintPreviewForm : IdeaWindow
    {
        /// <summary>
        /// Page number now in the viewer; each navigation click reads it back from pageNumberTxt,
        /// so a number the user typed becomes the starting point.
        /// </summary>
        int _currentPage;

        #region Dependency Properties
        public int FromPage
        {
            get { return (int)GetValue(FromPageProperty); }
            set { SetValue(FromPageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FromPage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FromPageProperty =
            DependencyProperty.Register("FromPage", typeof(int), typeof(PrintPreviewForm), new UIPropertyMetadata(1));



        public int ToPage
        {
            get { return (int)GetValue(ToPageProperty); }
            set { SetValue(ToPageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ToPage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ToPageProperty =
            DependencyProperty.Register("ToPage", typeof(int), typeof(PrintPreviewForm), new UIPropertyMetadata(1));

        #endregion

        private int NoOfCopies;
        string Printer;
        /// <summary>
        /// Source of every page: the preview renders single-page slices of it and the print path
        /// uses the FromPage–ToPage slice.
        /// </summary>
        IdeaPaginator Paginator;

        private string dummyFile = "foofoo.xps";
        /// <summary>
        /// Static, so all forms share it: it holds the temp file name of the last preview that was
        /// written without error, letting the next form remove that file.
        /// </summary>
        private static string dummyFileOld = "foofoo.xps";


        public PrintPreviewForm(string printername, int copies, PageRange range, IdeaPaginator paginator)
        {
            InitializeComponent();
            // Each form gets its own random name so two open previews do not write to the same
            // temp file.
            this.dummyFile = Engines.GetRandomString(6) + ".xps";
            Printer = printername;
            NoOfCopies = copies;
            Paginator = paginator;
            FromPage = range.PageFrom;
            ToPage = range.PageTo;
            _currentPage = FromPage;
            // Clears the file left by the previous form before this one writes its own.
            if (System.IO.File.Exists(System.IO.Path.GetTempPath() + PrintPreviewForm.dummyFileOld))
            {
                try
                {
                    System.IO.File.Delete(System.IO.Path.GetTempPath() + PrintPreviewForm.dummyFileOld);
                }
                catch (Exception)
                {
                    // If the old file cannot be deleted, this form falls back to a GUID-based name
                    // instead of the random one.
                    this.dummyFile = Engines.GetGuidShort() + ".xps";

                }
            }

            try
            {
                // Path.GetTempPath ends with a directory separator, so appending the bare file
                // name gives a full path.
                using (XpsDocument doc = new XpsDocument(System.IO.Path.GetTempPath() + this.dummyFile, System.IO.FileAccess.ReadWrite))
                {
                    System.Windows.Xps.XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(doc);
                    // Only the first page of the range is rendered here; for a range of 3–7 the
                    // preview opens on page 3.
                    PageRangePaginator ps = new PageRangePaginator(Paginator, new PageRange(FromPage, FromPage));
                    xpsdw.Write(ps);
                    viewer.Document = doc.GetFixedDocumentSequence();
                    doc.Close();
                }
                // Recorded only after the write has succeeded, so a failed preview does not become
                // the file the next form tries to delete.
                PrintPreviewForm.dummyFileOld = this.dummyFile;
            }
            catch (Exception ex)
            {
                // The error is reported and construction carries on, so the window still opens.
                MessageBox.Show("Error PrintPreview:\n" + ex.Message);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeds the page box that Next and Previous read back.
            pageNumberTxt.Text = FromPage.ToString();
            ZoomComboBox.SelectedIndex = 2;
        }

        #region Event Handlers

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            PrintDialog pd = new PrintDialog();
            PageRangePaginator ps = null;

            msg.PleasewaitShow(new Action<PleaseWaitWindow>(z =>
            {
                Engines.InvokeIfRequired(this.Dispatcher,delegate ()
                {
                    try
                    {
                        // A name with a backslash is split at its last one into server and queue;
                        // for example, "\\srv\Laser" gives server "\\srv" and queue "Laser".
                        if (Printer.Contains(@"\"))
                        {
                            int index = Printer.LastIndexOf(@"\");
                            string server = Printer.Substring(0, index);
                            string queue = Printer.Substring(index + 1);
                            PrintServer printServer = new PrintServer(server);
                            pd.PrintQueue = new PrintQueue(printServer, queue);
                        }
                        else
                        {
                            // A name without a backslash is looked up on the local print server.
                            PrintServer printServer = new LocalPrintServer();
                            pd.PrintQueue = printServer.GetPrintQueue(Printer);
                        }
                        pd.PrintTicket.CopyCount = NoOfCopies;
                        // A page whose width equals its height counts as portrait.
                        if (Paginator.PageSize.Width > Paginator.PageSize.Height)
                        {
                            pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                        }
                        else
                        {
                            pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
                        }
                        // Printing covers the full selected range, not only the page shown in the
                        // preview.
                        ps = new PageRangePaginator(Paginator, new PageRange(FromPage, ToPage));

                    }
                    catch (Exception xe)
                    {
                        MessageBox.Show("Error while printing\n" + xe.Message);
                        // Returning here leaves ps null and keeps the window open.
                        return;
                    }

                    this.Close();
                }
                , System.Windows.Threading.DispatcherPriority.Normal);

            }), new Action<PleaseWaitWindow>(z =>
            {
            }), null);
            // Printing happens only if the setup block assigned ps; an exception there leaves it
            // null, and nothing is sent.
            if (ps != null)
            {
                pd.PrintDocument(ps, "Fly printing");
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            _currentPage = Convert.ToInt32(pageNumberTxt.Text);
            // At ToPage the click does nothing, so navigation never goes past the end of the
            // range.
            if (_currentPage != ToPage)
            {
                _currentPage++;
                // The same temp file is deleted and rewritten for each page; if it cannot be
                // deleted, a GUID-based name is used for this and later pages.
                if (System.IO.File.Exists(System.IO.Path.GetTempPath() + this.dummyFile))
                {
                    try
                    {
                        System.IO.File.Delete(System.IO.Path.GetTempPath() + this.dummyFile);
                    }
                    catch (Exception)
                    {
                        this.dummyFile = Engines.GetGuidShort() + ".xps";
                    }

                }

                using (XpsDocument doc = new XpsDocument(System.IO.Path.GetTempPath() + this.dummyFile, System.IO.FileAccess.ReadWrite))
                {
                    System.Windows.Xps.XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(doc);
                    PageRangePaginator ps = new PageRangePaginator(Paginator, new PageRange(_currentPage, _currentPage));
                    xpsdw.Write(ps);
                    viewer.Document = doc.GetFixedDocumentSequence();
                    doc.Close();
                    // The box is updated only after the new page has been written and loaded.
                    pageNumberTxt.Text = _currentPage.ToString();
                }
            }
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            _currentPage = Convert.ToInt32(pageNumberTxt.Text);
            // At FromPage the click does nothing, so navigation never goes before the start of the
            // range.
            if (_currentPage != FromPage)
            {
                _currentPage--;
                if (System.IO.File.Exists(System.IO.Path.GetTempPath() + this.dummyFile))
                {
                    try
                    {
                        System.IO.File.Delete(System.IO.Path.GetTempPath() + this.dummyFile);
                    }
                    catch (Exception)
                    {
                        this.dummyFile = Engines.GetGuidShort() + ".xps";
                    }

                }
                using (XpsDocument doc = new XpsDocument(System.IO.Path.GetTempPath() + this.dummyFile, System.IO.FileAccess.ReadWrite))
                {
                    System.Windows.Xps.XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(doc);
                    PageRangePaginator ps = new PageRangePaginator(Paginator, new PageRange(_currentPage, _currentPage));
                    xpsdw.Write(ps);
                    viewer.Document = doc.GetFixedDocumentSequence();
                    doc.Close();
                    pageNumberTxt.Text = _currentPage.ToString();
                }
            }
        }
        #endregion

        private void ZoomComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected value is read as a number and used directly as the viewer's zoom.
            viewer.Zoom = Convert.ToDouble(ZoomComboBox.SelectedValue);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
