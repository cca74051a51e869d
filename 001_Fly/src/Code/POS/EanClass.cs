/*
 * Holds an item id paired with a string code in two public fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Privemex.Framework;

namespace Fly
{
    internal class EanClass
    {
        public int ItemId;
        public string Ean;
    }
}
