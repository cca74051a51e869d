using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosItemNameCell.xaml
    /// </summary>
    public partial class PosItemNameCell : UserControl
    {
        public PosItemNameCell()
        {
            InitializeComponent();
        }
    }
}
