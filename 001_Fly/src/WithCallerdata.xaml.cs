/*
 * Shows one known caller's call in a popup. Setting state hands the display to
 * NoCallarData.ShowState, StartCallAt prints the start time, and the close button leaves closing
 * to NoCallarData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static Fly.Notification;

namespace Fly
{
    /// <summary>The caller-ID popup for a known customer: name, number, address, rings and duration of the call.</summary>
    public partial class WithCallerdata : UserControl
    {
        CallState _state;
        DateTime _startCallAt;

        public string CustomerID { get; set; }

        public WithCallerdata()
        {
            InitializeComponent();
        }

        public CallState state
        {
            get { return _state; }
            set { _state = value; NoCallarData.ShowState(StateText, Frame, value); }
        }

        public DateTime StartCallAt
        {
            get { return _startCallAt; }
            // HH:mm:ss is the 24-hour clock, e.g. 14:05:09.
            set { _startCallAt = value; StartText.Text = value.ToString("HH:mm:ss"); }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => NoCallarData.Close(this);
    }
}
