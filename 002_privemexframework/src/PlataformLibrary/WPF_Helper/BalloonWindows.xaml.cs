/*
 * Code-behind for a window that closes itself when its close label receives a mouse-up, and
 * carries an integer operation id its caller can set.
 */
using System.Windows;
using System.Windows.Input;

namespace Privemex.Framework {
    /// <summary>
    /// Interaction logic for BalloonWindows.xaml
    /// </summary>
    public partial class BalloonWindows : Window {
        public int _OperationId { get; set; }

        public BalloonWindows() : base() {
            InitializeComponent();
        }

        private void CloseLabel_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            Close();
        }


    }

}
