/*
 * Drives a WPF clock display from IdeaSettings.LogicalTime. A one-second DispatcherTimer rewrites
 * the hours, minutes, AM/PM and day line, and toggles the colon's visibility each tick so it
 * blinks. The Loaded handler fills the same fields once so nothing stays blank during the first
 * second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Privemex.Framework
{
    /// <summary>
    /// Interaction logic for IdeaClock.xaml
    /// </summary>
    public partial class IdeaClock : UserControl
    {
        public IdeaClock()
        {
            InitializeComponent();

            // DispatcherTimer ticks on the UI thread, so the handler can set the text elements
            // directly.
            var dispatcherTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 1)
            };
            dispatcherTimer.Tick += (s2, e2) =>
            {
                var time = IdeaSettings.LogicalTime;
                // Hours above 12 are reduced by 12 and zero-padded, so 15 shows 03, 12 stays 12
                // and 0 shows 00. Invariant culture keeps AM/PM and the month names in English.
                HoursText.Text = time.Hour > 12 ? (time.Hour - 12).ToString("00") : time.Hour.ToString("00");
                MinutesText.Text = time.Minute.ToString("00");
                PmAmText.Text = time.ToString("tt", System.Globalization.CultureInfo.InvariantCulture);
                DayText.Text = time.DayOfWeek + ", " + time.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture) + " " + time.Day;
                ColonText.Visibility = ColonText.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            };
            dispatcherTimer.Start();

            this.Loaded += (s1, e1) =>
            {
                var time = IdeaSettings.LogicalTime;
                HoursText.Text = time.Hour > 12 ? (time.Hour - 12).ToString("00") : time.Hour.ToString("00");
                MinutesText.Text = time.Minute.ToString("00");
                PmAmText.Text = time.ToString("tt", System.Globalization.CultureInfo.InvariantCulture);
                DayText.Text = time.DayOfWeek + ", " + time.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture) + " " + time.Day;
            };
        }
    }
}
