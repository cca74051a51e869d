using System.Windows;

namespace Fly
{
    /// <summary>Shown while the program loads; MainWindow closes it.</summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
