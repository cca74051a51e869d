/*
 * A window that only loads its XAML-defined layout in its constructor; it keeps no state and has
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ProductDataWindow.xaml
    /// </summary>
    public partial class ProductDataWindow : IdeaWindow
    {
        public ProductDataWindow()
        {
            InitializeComponent();
        }
    }
}
