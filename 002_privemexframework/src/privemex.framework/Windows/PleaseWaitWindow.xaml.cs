using System;
using System.Threading.Tasks;
using System.Windows;

namespace Privemex.Framework
{
    /// <summary>
    /// IdeaMessage.PleasewaitShow's window: runs TaskToDO away from the UI thread while it is shown,
    /// then OnComplete (or OnCancel when the user cancelled) on the UI thread, and closes.
    /// </summary>
    public partial class PleaseWaitWindow : IdeaWindow
    {
        public Action<PleaseWaitWindow> TaskToDO { get; set; }
        public Action<PleaseWaitWindow> OnComplete { get; set; }
        public Action<PleaseWaitWindow> OnCancel { get; set; }
        bool cancelled;

        public PleaseWaitWindow()
        {
            InitializeComponent();
            _AllowClose = false;
        }

        /// <summary>Shows the window while the task runs.</summary>
        public void Start()
        {
            ContentRendered += (s1, e1) =>
            {
                Task.Run(() => TaskToDO?.Invoke(this)).ContinueWith(t => Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (cancelled) OnCancel?.Invoke(this);
                    else if (t.IsFaulted) new IdeaMessage().MessageBox(t.Exception.GetBaseException().Message, IdeaMessage.DialogIcons.error);
                    else OnComplete?.Invoke(this);
                    Close();
                })));
            };
            ShowDialog();
        }

        /// <summary>Moves the progress bar, and the status text when one is given; false once the user cancelled.</summary>
        public bool PleaseWaitUpdate(int progress, string status = null)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Progress.Value = Math.Min(progress, Progress.Maximum);
                if (status != null) StatusText.Text = status;
            }));
            return !cancelled;
        }

        public void SetMessage(string status)
        {
            Dispatcher.BeginInvoke(new Action(() => StatusText.Text = status));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            cancelled = true;
            CancelButton.IsEnabled = false;
        }
    }
}
