/*
 * A WPF TabControl subtype that keeps all tab behavior from its base class.
 */
using System.Windows.Controls;
using System.Windows;

namespace Privemex.Framework
{
	public class TabControlBottom : TabControl
    {
        static TabControlBottom()
        {
        }
    }
}
