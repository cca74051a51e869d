/*
 * A modal window that lists expiry entries as date, packs and units. Rows whose date matches the
 * scanned expiry get a moving arrow and are selected. The caller must set _workEntries and
 * _scannedExpiry before calling _ShowDialog, because the Loaded handler reads both, and the return
 * value tells whether Accept was pressed.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public partial class PosExpiryLogicWindow : IdeaWindow
    {
        /// <summary>
        /// Set only by the two buttons, so closing the window another way leaves it false.
        /// </summary>
        private bool accepted;
        internal DataRow[] _workEntries { private get; set; }
        internal DateTime _scannedExpiry { private get; set; }

        public PosExpiryLogicWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Blocks until the window closes, then reports the choice.
        /// </summary>
        internal bool _ShowDialog()
        {
            ShowDialog();
            return accepted;
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Grid._AddColumn("expiryDate", "ExpiryDate", 100, ColumnDataTypesEnum.simpleDate);
            Grid._AddColumn("packs", "Packs", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            Grid._AddColumn("units", "Units", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            Grid._AddColumn("S", "Visual", 50, ColumnDataTypesEnum.String, TextAlignment.Center);
            // One grid row per entry, in the same order.
            Grid._Rows = _workEntries.Length;

            for (var q=0; q<_workEntries.Length; q++)
            {
                // Only whole days of difference count, so dates 10 hours apart give Days 0 and
                // match, while dates 30 hours apart give 1 and do not.
                if (DateTime.Parse(_workEntries[q]["ExpiryDate"].ToString()).Subtract(_scannedExpiry).Days == 0)
                {
                    var usercontrol = new UserControl();
                    var textBlock = new TextBlock();
                    usercontrol.Content = textBlock;
                    textBlock.FontSize = 24;
                    textBlock.FontWeight = FontWeights.Bold;
                    textBlock.Text = "◄"; 
                    // Each 100 ms tick toggles the left margin between 15 and 0 so the arrow
                    // appears to move. Elapsed fires off the UI thread, so the change goes through
                    // the dispatcher.
                    var timer = new Timer{Interval = 100};
                    var alt = true;
                    timer.Elapsed += (s1, e1) => Dispatcher.InvokeIfRequired(() =>
                    {
                        if (alt)
                        {
                            textBlock.Margin = new Thickness(15, 0, 0, 0);
                            alt = false;
                        }
                        else
                        {
                            textBlock.Margin = new Thickness(0, 0, 0, 0);
                            alt = true;
                        }
                    });
                    timer.Start();
                    // Disposing the timer when the window closes stops the ticks that would
                    // otherwise keep touching the closed window.
                    Closed += (s2, e2) => timer.Dispose();
                    Grid._SetCellValue(q, "Visual", usercontrol);
                    // When several rows match, the last one stays selected.
                    Grid._SelectedRow = q;
                }

                Grid._SetCellValue(q, "ExpiryDate", _workEntries[q]["ExpiryDate"].ToString());
                Grid._SetCellValue(q, "Packs", _workEntries[q]["Packs"].ToString());
                Grid._SetCellValue(q, "Units", _workEntries[q]["Units"].ToString());
            }
        }

        /// <summary>
        /// The window shakes each time it is activated, not only the first time.
        /// </summary>
        private void IdeaWindow_Activated(object sender, EventArgs e)
        {
            this._ShakeWindow();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            accepted = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            accepted = false;
            Close();
        }
    }
}
