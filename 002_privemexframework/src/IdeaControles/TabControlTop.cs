/*
 * A WPF TabControl subtype that keeps the base tab behavior unchanged.
 */
using System.Windows.Controls;
using System.Windows;

namespace Privemex.Framework
{
    public class TabControlTop : TabControl
    {

        /// <summary>
        /// Defers to TabControl's parameterless constructor and adds no setup of its own.
        /// </summary>
        public TabControlTop()
            : base()
        {

        }

        static TabControlTop()
        {
        }
    }
}
