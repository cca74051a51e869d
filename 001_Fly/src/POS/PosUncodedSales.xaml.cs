using Privemex.Framework;
using System.Windows;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// The sale of an item that has no code (POS key "/"): the cashier enters its price, and the row of the POS
    /// takes the uncoded item (ID 1) at that price.
    /// </summary>
    public partial class PosUncodedSales : IdeaWindow
    {
        public PosUncodedSales()
        {
            InitializeComponent();
        }

        /// <summary>The row of the POS grid that takes the item.</summary>
        public int _Row { get; set; }

        public Pos _PosInstance { get; set; }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SalesPrice.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            double price = SalesPrice._Text.ToDouble();
            if (price <= 0)
            {
                this._ShakeWindow();
                return;
            }
            this.Close();

            // the uncoded item goes into the row as if its code was scanned (the same checks as any item) ...
            IdeaGridEditable grid = _PosInstance.SalesGrid;
            grid._SetCellValue(_Row, "Barcode", "1", false);
            KeyEventArgs enter = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(grid), 0, Key.Return);
            enter.RoutedEvent = Keyboard.PreviewKeyDownEvent;
            enter.Source = grid._GetDataGridCell(_Row, 0);
            grid.RaiseEvent(enter);

            // ... and then takes the entered price
            if (grid._GetCellValue(_Row, "ItemID") != "1" || !ItemsLoader.TryGetItem("1", false, out ItemClass item))
                return;
            _PosInstance.VatCalculation(_Row, price, item);
            _PosInstance.Calculate();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
