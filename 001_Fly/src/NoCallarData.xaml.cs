using Privemex.Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Fly.Notification;

namespace Fly
{
    /// <summary>The caller-ID popup for a number that no customer has: the number, the rings and the call's state.</summary>
    public partial class NoCallarData : UserControl
    {
        CallState _state;
        DateTime _startCallAt;

        public NoCallarData()
        {
            InitializeComponent();
        }

        public CallState state
        {
            get { return _state; }
            set { _state = value; ShowState(StateText, Frame, value); }
        }

        public DateTime StartCallAt
        {
            get { return _startCallAt; }
            set { _startCallAt = value; StartText.Text = value.ToString("HH:mm:ss"); }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close(this);

        /// <summary>Shows a call's state in its popup: its name and the frame's colour.</summary>
        internal static void ShowState(TextBlock text, Border frame, CallState state)
        {
            text.Text = state.ToString().Translate();
            frame.BorderBrush = state == CallState.InComing ? Brushes.Orange : state == CallState.Answerd ? Brushes.Green : state == CallState.MissedCall ? Brushes.Red : Brushes.Gray;
        }

        /// <summary>Takes a caller-ID popup off the notification list.</summary>
        internal static void Close(object popup)
        {
            NWindow notification = Notifications.FirstOrDefault(n => n.Window == popup);
            if (notification != null) Notifications.Remove(notification);
        }
    }
}
