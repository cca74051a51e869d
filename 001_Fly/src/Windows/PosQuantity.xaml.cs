/*
 * Edits the quantity of one sales-grid row as whole packs plus loose units, where Parts is the
 * number of units per pack. Calculate turns packs and units into a money value using SalesPrice.
 * ByValueTextbox__TextChanged turns a typed value back into packs and units. Each TextChanged
 * handler recalculates only when its own box has keyboard focus, so values set in code do not feed
 * back. OK checks stock for items that are not service items, then writes Packs and Units back to
 * the row. The caller sets Row, Parts, SalesPrice and either _CafePosRef or PosInstance before
 * showing the window; _CafePosRef is used when both are set.
 */
using Privemex.Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Fly
{
    /// <summary>
    /// Interaction logic for PosQuantity.xaml
    /// </summary>
    public partial class PosQuantity : IdeaWindow
    {
        public PosQuantity()
        {
            InitializeComponent();

            this.Loaded += (s, e) =>
                {
                    // The value box is made visible only when Parts is exactly 1000.
                    if (Parts == 1000) ByValueTextbox.Visibility = Visibility.Visible;
                };

            // Activated fires each time the window gains focus, so the focus choice and the value
            // refresh repeat then too.
            this.Activated += (s, e) =>
                {
                    if(UnitsTextBox.IsEnabled)
                        UnitsTextBox.Focus();
                    else
                        PacksTextBox.Focus();
                    Calculate();
                };

            PacksTextBox.TextChanged += (s, e) =>
                {
                    // ByValueTextbox__TextChanged writes to this box while the value box has
                    // focus, so this check stops that write from recalculating the value.
                    if (Keyboard.FocusedElement == PacksTextBox)
                    {
                        Calculate();
                    }
                };

            UnitsTextBox.TextChanged += (s, e) =>
                {
                    if (Keyboard.FocusedElement == UnitsTextBox)
                    {
                        Calculate();
                    }
                };
        }

        private void Calculate()
        {
            // Quantity in packs times the pack price; for example, 2 packs and 250 units with
            // Parts 1000 and SalesPrice 10 give (2 + 0.25) * 10 = 22.5.
            ByValueTextbox._Text = ((PacksTextBox.Text.ToDouble() + UnitsTextBox.Text.ToDouble() / Parts) * SalesPrice).ToString();
        }

        #region Fields

        /// <summary>
        /// Price of one whole pack; a single unit costs SalesPrice / Parts.
        /// </summary>
        public double SalesPrice { get; set; }

        public int Parts { get; set; }
        public int Row { get; set; }

        public Pos PosInstance { get; set; }
       
        internal CafeFlyPOS _CafePosRef { get; set; }
        #endregion

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The texts are compared literally with "0", so empty boxes or "00" do not trigger the
            // shake.
            if (PacksTextBox.Text == "0" && UnitsTextBox.Text == "0")
            {
                this._ShakeWindow();
                return;
            }
            int itemID;
            var IsServiceItem = false;
            // With no cafe reference the Pos branch runs and dereferences PosInstance, which must
            // then be set.
            if (_CafePosRef != null)
            {
                itemID = _CafePosRef.SalesGrid._GetCellValue(Row, "ItemID").ToInt();

                ItemClass itemClass;
                if(ItemsLoader.TryGetItem(itemID.ToString(), false, out itemClass, false, false, 0, false, false, false))
                    IsServiceItem = itemClass.ServiceItem;

                if (!IsServiceItem)
                {
                    // The row's current quantity is subtracted so the cart total counts this row
                    // at its new amount, not both amounts; for example, a cart total of 3 packs
                    // with this row at 1, changed to 2, gives 3 + 2 - 1 = 4.
                    var lastQuantity = _CafePosRef.SalesGrid._GetCellValue(Row, "Packs").ToInt() + _CafePosRef.SalesGrid._GetCellValue(Row, "Units").ToInt() / (double)Parts;
                    // Stock in hand is the pack-equivalent sum of the item's rows for the default
                    // store, converted with this row's Parts.
                    var quantityInHand = ItemsLoader.work.Compute(string.Format("Sum(Packs)+(Sum(Units)/{0})", Parts), string.Format("item_id={0} And StoreID={1}", itemID, Settings.DefaultStore)).ToDouble();
                    var quantityinCart = _CafePosRef.SalesGrid._DataSource.Compute(string.Format("Sum(Packs)+(Sum(Units)/{0})", Parts), string.Format("ItemID={0}", itemID)).ToDouble() + PacksTextBox.Text.ToInt() + UnitsTextBox.Text.ToInt() / (double)Parts - lastQuantity;
                    // The stock check applies only when the sale type is Sales.
                    if (quantityinCart > quantityInHand && _CafePosRef._Type == SalesTypeEnum.Sales)
                    {
                        // Users who are neither admin nor allowed to sell zero-stock items are
                        // blocked; other users may confirm and continue.
                        if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanSellZeroStockItems)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("quantityInHand") + ": " + quantityInHand.ToIntegralDoubleIfNoFraction(), 10);
                            return;
                        }

                        if (!new IdeaMessage().Confirm(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("quantityInHand") + ": " + quantityInHand.ToIntegralDoubleIfNoFraction() + "\n" + TranslateExtension.Translate("continueConfirmation"), false))
                        {
                            return;
                        }
                    }
                }

                // Units must stay below the row's Parts; for example, with Parts 12, entering 12
                // units is rejected and must be entered as 1 pack.
                if (UnitsTextBox.Text.ToInt() >= _CafePosRef.SalesGrid._GetCellValue(Row, "Parts").ToInt())
                {
                    this._ShakeWindow();
                    return;
                }

                // Packs and Units are written only after all checks pass, and only then does the
                // window close.
                _CafePosRef.SalesGrid._SetCellValue(Row, "Packs", PacksTextBox.Text);
                _CafePosRef.SalesGrid._SetCellValue(Row, "Units", UnitsTextBox.Text);
                this.Close();
            }
            else
            {
                itemID = PosInstance._SalesGrid._GetCellValue(Row, "ItemID").ToInt();
                

                ItemClass itemClass;
                if(ItemsLoader.TryGetItem(itemID.ToString(), false, out itemClass, false, false, 0, false, false, false))
                    IsServiceItem = itemClass.ServiceItem;

                if (!IsServiceItem)
                {
                    var lastQuantity = PosInstance._SalesGrid._GetCellValue(Row, "Packs").ToInt() + PosInstance._SalesGrid._GetCellValue(Row, "Units").ToInt() / (double)Parts;
                    var quantityInHand = ItemsLoader.work.Compute(string.Format("Sum(Packs)+(Sum(Units)/{0})", Parts), string.Format("item_id={0} And StoreID={1}", itemID, Settings.DefaultStore)).ToDouble();
                    var quantityinCart = PosInstance.SalesGrid._dataSource.Compute(string.Format("Sum(Packs)+(Sum(Units)/{0})", Parts), string.Format("ItemID={0}", itemID)).ToDouble() + PacksTextBox.Text.ToInt() + UnitsTextBox.Text.ToInt() / (double)Parts - lastQuantity;
                    if (quantityinCart > quantityInHand && PosInstance._Type == SalesTypeEnum.Sales)
                    {
                        if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanSellZeroStockItems)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("quantityInHand") + ": " + quantityInHand.ToIntegralDoubleIfNoFraction(), 10);
                            return;
                        }

                        if (!new IdeaMessage().Confirm(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("quantityInHand") + ": " + quantityInHand.ToIntegralDoubleIfNoFraction() + "\n\n" + TranslateExtension.Translate("continueConfirmation"), false))
                        {
                            return;
                        }
                    }
                }

                if (UnitsTextBox.Text.ToInt() >= PosInstance._SalesGrid._GetCellValue(Row, "Parts").ToInt())
                {
                    this._ShakeWindow();
                    return;
                }

                // The same write as in the cafe branch, but through the Pos grid's setter with an
                // extra false argument.
                PosInstance._SalesGrid._SetCellValue(Row, "Packs", PacksTextBox.Text,false);
                PosInstance._SalesGrid._SetCellValue(Row, "Units", UnitsTextBox.Text,false);
                this.Close();
            }
        }

        /// <summary>
        /// This is the reverse of Calculate: the value divided by the unit price gives a unit
        /// count, which is floored into packs and leftover units. For example, 22.5 with SalesPrice
        /// 10 and Parts 1000 gives 2250 units, which is 2 packs and 250 units. Any fraction of a
        /// unit is dropped.
        /// </summary>
        private void ByValueTextbox__TextChanged(string NewText)
        {
            // Calculate also writes to this box, so only typing by the user converts the value
            // back.
            if (ByValueTextbox.Textbox.IsFocused)
            {
                double qty = ByValueTextbox._Text.ToDouble() / (SalesPrice / Parts);
                PacksTextBox.Text = Math.Floor(qty / Parts).ToString();
                UnitsTextBox.Text = Math.Floor(qty - (PacksTextBox.Text.ToDouble() * Parts)).ToString();
            }
        }
    }
}
