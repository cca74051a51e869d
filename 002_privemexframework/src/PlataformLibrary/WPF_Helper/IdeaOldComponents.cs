using Jose;
using System.Windows;
using System.Windows.Controls;

namespace Privemex.Framework {
}
