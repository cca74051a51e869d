using System;
using System.Windows;
using System.Windows.Threading;

namespace Privemex.Framework
{
    /// <summary>IdeaMessage.MessageBox's window: the message, an OK button, and closing by itself after timeOut seconds (0 keeps it open).</summary>
    public partial class MessageBoxForm : IdeaWindow
    {
        public int timeOut { get; set; }

        public MessageBoxForm()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OkButton.Focus();
            if (timeOut <= 0) return;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(timeOut) };
            timer.Tick += (s1, e1) => { timer.Stop(); Close(); };
            timer.Start();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
