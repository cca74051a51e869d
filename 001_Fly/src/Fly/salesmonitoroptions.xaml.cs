/*
 * Options window whose code only loads its XAML-defined components, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

using Privemex.Framework;
using OfficeOpenXml.Style;
using OfficeOpenXml;
namespace Fly
{
    public partial class SalesMonitorOptions : IdeaWindow
    {
        public SalesMonitorOptions()
        {
            InitializeComponent();
        }
    }
}
