/*
 * Code-behind for a WPF MDI child window whose constructor only loads the layout defined in its
 * XAML.
 */
using Privemex.Framework;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for DebugModeStatus.xaml
    /// </summary>
    public partial class DebugModeStatus : Privemex.Framework.IdeaMdiChild
    {
        public DebugModeStatus()
        {
            InitializeComponent();
        }
    }
}
