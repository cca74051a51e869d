/*
 * Handles the POS window's escape and options buttons: escape closes a ticket with at most one
 * grid row at once, and otherwise opens PosEnd as a modal dialog owned by the main window, with
 * this Pos as its parent.
 */
using Privemex;
using Privemex.Framework;


using QRCoder;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ColorConverter = System.Windows.Media.ColorConverter;


namespace Fly
{
    public partial class Pos : IdeaMdiChild, iAcceptCustomer, IPosWindow
    {

        private void EscapeButton_Click(object sender, RoutedEventArgs e)
        {
            if (SalesGrid._Rows <= 1) { this.Close(); return; }

            PosEnd _cancel = new PosEnd();
            _cancel.Owner = Application.Current.MainWindow;
            _cancel._parent = this;
            _cancel.ShowDialog();      
        }

        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
