/*
 * A WPF TabItem subtype that keeps the base tab header and content behavior.
 */
using System.Windows.Controls;
using System.Windows;

namespace Privemex.Framework
{
    public class TabItemBottom : TabItem
    {
        static TabItemBottom()
        {
        }
    }
}
