/*
 * A WPF TabItem subtype whose static constructor performs no type initialization.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;

namespace Privemex.Framework
{
    public class TabItemTop : TabItem
    {
        static TabItemTop()
        {
        }
    }
}
