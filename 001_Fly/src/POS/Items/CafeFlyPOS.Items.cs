/*
 * Runs the menu, ticket and offer logic of a point-of-sale window. ReFillMenu builds one button
 * per category and a fixed grid of item buttons. FillItems then labels each grid cell from the
 * chosen category, and clicking a labelled cell calls insertItem. insertItem checks freezing,
 * stock and returns, appends a row to SalesGrid, works out its VAT and discount, and then runs
 * CalculateOffers, which hands groups of lines to ApplyOffer. The lastRowWithOffer field is shared
 * by these offer methods and by ResetTicket, and it marks the rows that an offer has already
 * taken. Calculate turns the grid's column sums into the discount, service charge, VAT and total
 * shown on screen.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Privemex.Framework.TranslateExtension;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CafeFlyPOS.xaml
    /// </summary>
    public partial class CafeFlyPOS : IdeaMdiChild, iAcceptCustomer, iAcceptTable, IPosWindow
    {
        /// <summary>
        /// Builds a menu.Rows by menu.Columns grid of equal star-sized buttons. Each button holds a
        /// name block and a price block that FillItems fills in later. The lookup in FillItems
        /// finds these blocks by their Name, so the names set here must not change.
        /// </summary>
        private void DrawItemsGrid()
        {
            MenuItemsGrid.Children.Clear();
            MenuItemsGrid.RowDefinitions.Clear();
            MenuItemsGrid.ColumnDefinitions.Clear();

            for (int i = 0; i < menu.Rows; i++)
            {
                MenuItemsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
            for (int i = 0; i < menu.Columns; i++)
            {
                MenuItemsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            for (int row = 0; row < menu.Rows; row++)
            {
                for (int column = 0; column < menu.Columns; column++)
                {
                    StackPanel sp = new StackPanel()
                    {
                        Orientation = Orientation.Vertical,
                        Margin = new Thickness(5)
                    };
                    TextBlock NameTextBlock = new TextBlock()
                    {
                        Name = "NameTextBlock",
                        Text = "",
                        Foreground = Brushes.Black,
                        Background = Brushes.Transparent,
                        TextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.Wrap
                    };
                    TextBlock PriceTextBlock = new TextBlock()
                    {
                        Name = "PriceTextBlock",
                        Text = "",
                        Foreground = Brushes.Black,
                        Background = Brushes.Transparent,
                        TextAlignment = TextAlignment.Center
                    };
                    sp.Children.Add(NameTextBlock);
                    sp.Children.Add(PriceTextBlock);
                    Button button = new Button()
                    {
                        Content = sp,
                        Style = null,
                        Margin = new Thickness(0, 0, column == menu.Columns - 1 ? 0 : 0, row == menu.Rows - 1 ? 0 : 0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                        Background = Brushes.White,
                        BorderBrush = Brushes.Black
                    };
                    button.Click += (s, e) =>
                    {
                        // FillItems sets the name's Text and Tag together. A cell with no item in
                        // the current category has empty text, so the length check stops the click
                        // before it reads a Tag that may be missing or left over from an earlier
                        // category.
                        if (NameTextBlock.Text.Length > 0 && int.TryParse(NameTextBlock.Tag.ToString(), out int ID))
                        {
                            insertItem(ID);
                        }
                    };
                    Grid.SetRow(button, row);
                    Grid.SetColumn(button, column);
                    MenuItemsGrid.Children.Add(button);
                }
            }
        }
        /// <summary>
        /// Rebuilds the category buttons and the item grid from menu, then shows the items of the
        /// first category.
        /// </summary>
        public void ReFillMenu()
        {
            CategoriesPanel.Children.Clear();

            DrawItemsGrid();

            // Categories are ordered by Tarteeb, and each button's Tag keeps the category Guid
            // that FillItems looks up when the button is clicked.
            foreach (Menus.MenuCategoriesClass cat in menu.Categories.OrderBy((t) => { return t.Tarteeb; }).ToList())
            {
                Button b = new Button() { Height = 80, Style = null, Background = cat.BackColor.HexToBrush(), BorderBrush = cat.ForeColor.HexToBrush(), Margin = new Thickness(0, 0, 0, 0), Content = new TextBlock() { Text = cat.Name, Background = System.Windows.Media.Brushes.Transparent, Foreground = cat.ForeColor.HexToBrush() }, Tag = cat.Guid };
                b.Background = cat.BackColor.HexToBrush();
                b.BorderBrush = cat.ForeColor.HexToBrush();
                b.Content = new TextBlock() { Text = cat.Name, Background = System.Windows.Media.Brushes.Transparent, Foreground = cat.ForeColor.HexToBrush() };

                b.Click += (s4, e4) =>
                {
                    FillItems(b.Tag.ToString());
                };

                CategoriesPanel.Children.Add(b);
            }
            // The first category is filled straight away, so the grid does not stay blank. With no
            // categories the grid keeps its empty buttons.
            Button first = CategoriesPanel.Children.OfType<Button>().FirstOrDefault();
            if (first != null)
            {
                FillItems(first.Tag.ToString());
            }
        }
        /// <summary>
        /// Matches each grid button to the category item with the same Row and Col. An unknown Guid
        /// leaves the grid as it is.
        /// </summary>
        private void FillItems(string CatGUID)
        {
            var category = menu.Categories.FirstOrDefault(c => c.Guid == CatGUID);
            if (category == null)
            {
                return;
            }

            foreach (var child in MenuItemsGrid.Children)
            {
                if (child is Button button)
                {
                    int column = Grid.GetColumn(button);
                    int row = Grid.GetRow(button);
                    Menus.MenuItemsClass item = category.Items.FirstOrDefault(q => q.Row == row && q.Col == column);
                    if (item != null)
                    {
                        // Only cells that have an item get new colours. Empty cells keep the
                        // colours they already had and only lose their text.
                        button.Background = item.BackColor.HexToBrush();
                    }

                    if (button.Content is StackPanel sp)
                    {
                        foreach (var child1 in sp.Children)
                        {
                            if (child1 is TextBlock tb)
                            {
                                tb.Text = "";
                                if (item != null)
                                {
                                    tb.Foreground = item.ForeColor.HexToBrush();
                                    if (tb.Name == "NameTextBlock")
                                    {
                                        tb.Text = item.Name;
                                        // ItemID is kept in the name block's Tag, because the
                                        // button's click handler reads it from there.
                                        tb.Tag = item.ItemID;
                                    }
                                    else if (tb.Name == "PriceTextBlock")
                                    {
                                        // The price comes from ItemsLoader and not from the menu
                                        // entry. If the item cannot be found, the price block
                                        // stays empty.
                                        if(ItemsLoader.TryGetItem((item.ItemID).ToString(), false, out ItemClass i))
                                        {
                                            tb.Text = i.SalesPrice.ToString();
                                        }
                                    }
                                }
                            }
                        } 
                    }
                }
            }
        }
        /// <summary>
        /// Starts a new ticket. It gets a fresh GUID, puts every amount and id back to its default
        /// and sets cash customer type, with payment going to the shift's cash account. It also
        /// empties the used voucher and sale lists and the grid, and hides the customer and rewards
        /// panels.
        /// </summary>
        public void ResetTicket()
        {
            _TicketGUID = Engines.GetGuid();
            _DeliveryChargeID = null;
            _DeliveryCharge = 0;
            _ChannelID = null;
            _CustomerCollectFromBranch = null;
            _CustomerID = 0;
            _InsuranceCustomer = false;
            _DeliveryBoyID = 0;
            _CustomerDiscount = 0;
            _DiscountOnTotal = 0;
            _Fees = 0;
            _NewDepit = 0;
            _PaidByCustomer = 0;
            _SaleName = "";
            _Tendered = 0;
            _Memo = "";
            _VatTotal = 0; //must be reset as vat depends sometimes on selected customer.
            _CallcenterTicketID = 0;
            _CallcenterOfficerID = 0;
            _CustomerType = CustomerType.Cash;
            _paymentAccountID = Settings.ShiftCashUpdateInAccountNo;
            _paymentCardID = 0;
            _paymentInCashAmount = 0;
            _paymentByCardAmount = 0;
            _SubCustomerID = null;
            rewardsCanPayAmount = 0;
            consumedVouchers.Clear();
            consumedSales.Clear();
            RewardsPayment._Text = "0";

            _Customer = null;
            Customer._Text = "";
            RewardsBalanceButton.Visibility = Visibility.Collapsed;
            VoucherPaymentButton.Visibility = Visibility.Collapsed;
            RewardsPayment.Visibility = Visibility.Collapsed;
            CustomerSelectedPanel.Visibility = Visibility.Collapsed;
            NoCustomerPanel.Visibility = Visibility.Visible;
            // Offer.Tag -1 and lastRowWithOffer -1 mean no offer is applied, so the next offer
            // scan starts again from row 0.
            Offer.Tag = -1;
            Offer._Text = "";
            _OfferTotal = 0;
            _OfferDiscount = 0;
            lastRowWithOffer = -1;
            SubTotal._Text = VatValue._Text = ServiceCharge._Text = Total._Text = string.Format(IdeaSettings.NumberFormat, 0);
            TableID._Text="";

            SalesGrid._Rows = 0;
            // Focus is queued at Loaded priority, so it runs after the cleared grid has been laid
            // out.
            SalesGrid.Dispatcher.BeginInvoke(new Action(() => { SalesGrid.Focus(); }),
                            System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Rebuilds the ticket totals from DataTable.Compute sums over SalesGrid's columns. Pass
        /// false to keep a discount on total that was set elsewhere. Rows with a non-empty OfferID
        /// make up the offer totals.
        /// </summary>
        public void Calculate(bool RecalculateDiscountOnTotal = true)
        {
            _MaximumAllowedDiscount = SalesGrid._DataSource.Compute("Sum(MaximumAllowedDiscount)", "").ToDouble();
            _TotalNoDiscount = SalesGrid._DataSource.Compute("Sum(TotalNoDiscount)", "").ToDouble();
            _DiscountOnItems = SalesGrid._DataSource.Compute("Sum(DiscountOnItems)", "").ToDouble();
            _OfferDiscount = SalesGrid._DataSource.Compute("Sum(DiscountOnItems)", "OfferID<>''").ToDouble();
            _OfferTotal = SalesGrid._DataSource.Compute("Sum(TotalNoDiscount)", "OfferID<>''").ToDouble();

            _SubTotal = SalesGrid._DataSource.Compute("Sum(Total)", "").ToDouble();
            SubTotal._Text = _SubTotal.ToString(IdeaSettings.NumberFormat);

            double salesServiceVatAmount = 0;
            double salesDiscountVatAmount = 0;

            if (_Customer != null)
            {
                if (RecalculateDiscountOnTotal)
                {
                    // A customer's percentage discount on the total applies only when no line
                    // belongs to an offer. For example, a subtotal of 200 with a 10 percent
                    // customer discount gives 20, and with an offer line present it gives 0.
                    _DiscountOnTotal = _SubTotal * ((_OfferTotal > 0 ? 0.0 : _Customer.Calculations[0].Discount) / 100);
                }
                _ServiceCharge = _SubTotal * _ServiceChargePercent / 100;
                salesServiceVatAmount = _ServiceCharge * ((Vat.OnSales ? Vat.VatPercent : 0) / 100);
                salesDiscountVatAmount = _DiscountOnTotal * ((Vat.OnSales ? Vat.VatPercent : 0) / 100);
                // A delivery customer's delivery charge adds VAT only when the setting for VAT on
                // delivery charges is on.
                _VatTotal = SalesGrid._DataSource.Compute("Sum(TotalVat)", "").ToDouble() + ((_Customer.IsDeliveryCustomer && Settings.DeliveryChargeEnableVat) ? _DeliveryCharge * (Vat.VatPercent / 100) : 0);
                // VAT on the service charge is added, and VAT on the discount taken off, only when
                // the lines already carry VAT. For example, subtotal 200, discount 20, service 12
                // percent gives 24, and with no line VAT the total before rounding is 204.
                if (_VatTotal != 0)
                {
                    _VatTotal = _VatTotal + salesServiceVatAmount - salesDiscountVatAmount;
                }

                // Credit and insurance customers keep the exact total. Other customers' totals go
                // through Engines.Fix with the sales rounding setting.
                if (_Customer.IsCreditCustomer || _Customer.IsInsurance)
                {
                    _Total = _SubTotal - _DiscountOnTotal + _ServiceCharge + _VatTotal;
                }
                else
                {
                    _Total = Engines.Fix((_SubTotal - _DiscountOnTotal) + _ServiceCharge + _VatTotal, Settings.SalesTotalRounding);
                }
            }
            else
            {
                if (RecalculateDiscountOnTotal)
                {
                    // With no customer this always comes out as zero, so no discount on total is
                    // applied.
                    _DiscountOnTotal = _SubTotal * ((_OfferTotal > 0 ? 0 : 0) / 100);
                }
                _ServiceCharge = _SubTotal * _ServiceChargePercent / 100;
                salesServiceVatAmount = _ServiceCharge * ((Vat.OnSales ? Vat.VatPercent : 0) / 100);
                salesDiscountVatAmount = _DiscountOnTotal * ((Vat.OnSales ? Vat.VatPercent : 0) / 100);
                _VatTotal = SalesGrid._DataSource.Compute("Sum(TotalVat)", "").ToDouble();
                if (_VatTotal != 0)
                {
                    _VatTotal = _VatTotal + salesServiceVatAmount - salesDiscountVatAmount;
                }
                _Total = Engines.Fix((_SubTotal - _DiscountOnTotal) + _ServiceCharge + _VatTotal, Settings.SalesTotalRounding);
            }

            Discount._Text = _DiscountOnTotal.ToString(IdeaSettings.NumberFormat);
            ServiceCharge._Text = _ServiceCharge.ToStringFormated("0.00");
            ServiceCharge.ToolTip = "ServiceVat: " + salesServiceVatAmount.ToStringFormated("0.000");
            VatValue._Text = _VatTotal.ToString(IdeaSettings.NumberFormat);
            Total._Text = _Total.ToString(IdeaSettings.NumberFormat);
        }

        /// <summary>
        /// Appends one line for the item to SalesGrid after the item is found and passes the
        /// freeze, stock and return checks. It then fills in VAT, cost, stock, discount and
        /// grouping columns, and re-runs the offer scan. An item id that ItemsLoader cannot find
        /// does nothing.
        /// </summary>
        private void insertItem(int ItemID)
        {
            if (ItemsLoader.TryGetItem(ItemID.ToString(), false, out ItemClass i))
            {
                if (Users.CurrentUser.IsAdmin == false && i.FreezeSelling == true)
                {
                    msg.MessageBox(Translate("freezedItemWarning"));
                    return;
                }

                double _costPrice = i.AverageCost;

                // An item whose profit is 100 percent of price is given zero cost.
                if (i.ProfitMethod == (int)ProfitMethods.percentageOfPrice && i.ProfitValue == 100)
                {
                    _costPrice = 0;
                }

                bool recipeExists = false;

                // A recipe item's cost is the sum of each ingredient's cost times its quantity in
                // packs. For example, 1 pack and 3 units of a 4-part ingredient counts as 1.75
                // packs.
                if (Recipes.TryGetRecipe(ItemID, out List<RecipesClass> r))
                {
                    recipeExists = true;
                    _costPrice = 0;
                    foreach (var recipeItem in r)
                    {
                        _costPrice += recipeItem.CostPrice * (recipeItem.Packs + (recipeItem.Units / recipeItem.Parts.ToDouble()));
                    }
                }
                // The stock check covers only sales of stocked, non-recipe, non-service items. It
                // compares the default store's quantity with what the ticket already holds plus
                // one more.
                if (!recipeExists)
                {
                    if (_Type == SalesTypeEnum.Sales && !i.ServiceItem)
                    {
                        double itemTotalInStock = ItemsLoader.work.Compute($"Sum(Packs)+(Sum(Units)/{i.Parts})", $"item_id={i.ID} And StoreID={Settings.DefaultStore}").ToDouble();
                        double itemTotalInTable = SalesGrid._DataSource.Compute($"Sum(Packs)+(Sum(Units)/{i.Parts})", $"ItemID={i.ID}").ToDouble();
                        if (itemTotalInTable + 1 > itemTotalInStock)
                        {
                            // Users without admin rights or zero-stock permission are stopped.
                            // Others may go on after confirming.
                            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanSellZeroStockItems)
                            {
                                msg.MessageBox(Translate("notEnoughStock"));
                                return;
                            }
                            else if (!msg.Confirm(Translate("notEnoughStock") + "\n" + Translate("continueConfirmation")))
                            {
                                return;
                            }
                        }
                    }
                }
                if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanAcceptSalesReturnsForNonReturnables && i.DisableSalesReturns && _Type == SalesTypeEnum.Return)
                {
                    msg.MessageBox(Translate("disabledReturnsWarnning"));
                    return;
                }
                // The new line goes at the end and becomes the selected row, and each later call
                // writes to this row index.
                int row = SalesGrid._Rows;
                SalesGrid._Rows++;
                SalesGrid._SelectedRow = row;
                SalesGrid._SetCellValue(row, "BarCode", i.ID.ToString());
                SalesGrid._SetCellValue(row, "ItemName", i.Name);
                SalesGrid._SetCellValue(row, "ItemID", i.ID.ToString());
                SalesGrid._SetCellValue(row, "Parts", i.Parts.ToString());
                SalesGrid._SetCellValue(row, "Expirable", i.Expirable.ToString());
                SalesGrid._SetCellValue(row, "Packs", i.Packs.ToString());
                SalesGrid._SetCellValue(row, "Units", i.Units.ToString());
                VatCalculation(row, i.SalesPrice, i);
                if (_Customer == null)
                {
                    SalesGrid._SetCellValue(row, "MaximumAllowedDiscountPercent", i.MaximumAllowedDiscount == null ? Settings.MaximumDiscount.ToString() : i.MaximumAllowedDiscount.ToString());
                }
                else
                {
                    // When the item has no own limit, the maximum line discount is the larger of
                    // the general setting and the customer's imported or local line discount.
                    SalesGrid._SetCellValue(row, "MaximumAllowedDiscountPercent", (i.MaximumAllowedDiscount == null ? Math.Max(Settings.MaximumDiscount, (i.IsImported == true ? _Customer.Calculations[0].ImportedLineDiscount : _Customer.Calculations[0].LocalLineDiscount)) : i.MaximumAllowedDiscount).ToString());
                }
                if (Settings.CloudUserClaims.Rsd)
                {
                    if (i.GTIN != null)
                    {
                        SalesGrid._SetCellValue(row, "GTIN", i.GTIN);
                        if (i.BatchNumber != null)
                        {
                            SalesGrid._SetCellValue(row, "BN", i.BatchNumber);
                        }
                        if (i.SerialNumber != null)
                        {
                            SalesGrid._SetCellValue(row, "SN", i.SerialNumber);
                        }
                    }
                }
                if (i.Expirable)
                {
                    SalesGrid._SetCellValue(row, "ExpiryDate", i.ExpiryDate.ToString("yyyy/MM"));
                }
                SalesGrid._SetCellValue(row, "CostPrice", _costPrice.ToString());
                // Stock in the default store is copied onto the line. Units are written only when
                // positive.
                double.TryParse(ItemsLoader.work.Compute("Sum(Packs)", $"item_id = {i.ID} and StoreID ={Settings.DefaultStore}").ToString(), out double WorkPacks);
                double.TryParse(ItemsLoader.work.Compute("Sum(units) ", $"item_id = {i.ID} and StoreID ={Settings.DefaultStore}").ToString(), out double Workunits);
                SalesGrid._SetCellValue(row, "WorkPacks", WorkPacks.ToString());
                if (Workunits > 0)
                {
                    SalesGrid._SetCellValue(row, "Workunits", Workunits.ToString());
                }
                SalesGrid._SetCellValue(row, "ServiceItem", i.ServiceItem.ToString());
                if (_Customer != null)
                {
                    // Insurance customers get their full line discount. Other customers' line
                    // discount is capped at the item's maximum, or at 100 when it has none.
                    if (_Customer.IsInsurance)
                    {
                        if (i.IsImported == true)
                        {
                            SalesGrid._SetCellValue(row, "Discount", _Customer.Calculations[0].ImportedLineDiscount.ToString());
                        }
                        else
                        {
                            SalesGrid._SetCellValue(row, "Discount", _Customer.Calculations[0].LocalLineDiscount.ToString());
                        }
                    }
                    else
                    {
                        if (i.IsImported == true)
                        {
                            SalesGrid._SetCellValue(row, "Discount", Math.Min(i.MaximumAllowedDiscount ?? 100, _Customer.Calculations[0].ImportedLineDiscount).ToString());
                        }
                        else
                        {
                            SalesGrid._SetCellValue(row, "Discount", Math.Min(i.MaximumAllowedDiscount ?? 100, _Customer.Calculations[0].LocalLineDiscount).ToString());
                        }
                    }
                }
                else
                {
                    SalesGrid._SetCellValue(row, "Discount", "0");
                }
                //at the time of sale we will get the actual offer throught CalculateOffers method
                SalesGrid._SetCellValue(row, "SupplierID", i.SupplierID.ToString());
                SalesGrid._SetCellValue(row, "CategoryID", i.CategoryID.ToString());
                SalesGrid._SetCellValue(row, "DepartmentID", i.DepartmentID.ToString());
                SalesGrid._SetCellValue(row, "OfferID", "");
                // OfferID is cleared before the scan, so this line starts out with no offer.
                CalculateOffers();

            }
        }

        //Offers
        private void CalculateOffers()
        {
            // Brings any value below -1 back to -1, so the scan never starts before row 0.
            if (lastRowWithOffer < -1)
            {
                lastRowWithOffer = -1;
            }
            // Credit customers whose account has offers turned off get no offer scan.
            if (_Customer != null && _Customer.IsCreditCustomer && !_Customer.Calculations[0].OffersEnabled)
            {
                return;//if customer is credit and his account is not attached to the offers then ignore calculation of offer
            }
            List<itemsForOffer> suspectItems = new List<itemsForOffer>();
            // Only rows after the last row taken by an offer and with a Total are scanned. Each
            // row adds one entry for each whole pack, so a row of 3 packs counts as three pieces.
            for (int i = lastRowWithOffer + 1; i < SalesGrid._Rows; i++)
            {
                if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                {
                    for (int j = 0; j < SalesGrid._GetCellValue(i, "Packs").ToInt(); j++)
                    {
                        suspectItems.Add(new itemsForOffer()
                        {
                            row = i,
                            itemsID = SalesGrid._GetCellValue(i, "ItemID").ToInt(),
                            supplierID = SalesGrid._GetCellValue(i, "SupplierID").ToInt(),
                            departmentID = SalesGrid._GetCellValue(i, "DepartmentID").ToInt(),
                            categoryID = SalesGrid._GetCellValue(i, "CategoryID").ToInt(),
                            salesPrice = SalesGrid._GetCellValue(i, "SalesPrice").ToDouble()
                        });
                    }
                }
            }
            // Offers are looked up by each piece's item id. The first offer that applies sets the
            // ticket's offer label and ends the scan.
            foreach (itemsForOffer suspectOffer in suspectItems)
            {
                if (Offers.TryGetOffer(suspectOffer.itemsID, out List<Offers.OfferClass> offers))
                {
                    foreach (var offer in offers)
                    {
                        switch (offer.OfferScope)
                        {
                            case "Item":
                                var items = from p in suspectItems
                                            where offer.ScopeIDs.Contains(p.itemsID)
                                            orderby p.salesPrice descending
                                            select p;
                                // An Item-scope offer groups pieces whose item id is in its scope,
                                // with the dearest pieces first.
                                if (ApplyOffer(items, offer))
                                {
                                    Offer.Tag = offer.OfferID;
                                    Offer._Text = offer.OfferName;
                                    return;//once one applies on a set of items then this set is no more relative in calculation
                                }
                                break;
                            case "Supplier":
                                items = from p in suspectItems
                                        where offer.ScopeIDs.Contains(p.supplierID)
                                        orderby p.salesPrice descending
                                        select p;
                                // A Supplier-scope offer groups pieces by supplier id in the same
                                // way. Offers with any other scope are skipped.
                                if (ApplyOffer(items, offer))
                                {
                                    Offer.Tag = offer.OfferID;
                                    Offer._Text = offer.OfferName;
                                    return;//once one applies on a set of items then this set is no more relative in calculation
                                }
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies one offer to its pieces, ordered by descending price. It returns true when the
        /// offer's discounts were written, and false when there are too few pieces or a discounted
        /// line holds too much quantity.
        /// </summary>
        private bool ApplyOffer(IEnumerable<itemsForOffer> suspectItems, Offers.OfferClass offer)
        {
            // This if controls the whole loop below. When there are enough pieces, every free row
            // first gets its customer line discount back and its OfferID cleared, so an earlier
            // offer's marks do not stay behind.
            if (suspectItems.Count() >= offer.OfferMinimumQuantity)
            for (int i = lastRowWithOffer + 1; i < SalesGrid._Rows; i++)
            {
                if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Salesprice")))
                {
                    double lineDiscount = 0;
                    if (_Customer != null && ItemsLoader.TryGetItem(SalesGrid._GetCellValue(i, "ItemID"), false, out ItemClass lineItem))
                    {
                        lineDiscount = lineItem.IsImported == true ? _Customer.Calculations[0].ImportedLineDiscount : _Customer.Calculations[0].LocalLineDiscount;
                        if (!_Customer.IsInsurance)
                            lineDiscount = Math.Min(lineItem.MaximumAllowedDiscount ?? 100, lineDiscount);
                    }
                    SalesGrid._SetCellValue(i, "Discount", lineDiscount.ToString());
                    SalesGrid._SetCellValue(i, "OfferID", "");
                }
            }
            if (suspectItems.Count() >= offer.OfferMinimumQuantity)
            {
                if (offer.DiscountType == "DiscountOnLast")
                {
                    // Goes through the first OfferMinimumQuantity pieces. The last LastPiecesCount
                    // of them get the offer percent, and the others get 0 but still carry the
                    // OfferID. For example, minimum 3 and last count 1 discounts the cheapest of
                    // the three dearest pieces.
                    for (int j = offer.OfferMinimumQuantity - 1; j >= 0; j--)
                    {
                        if (j >= offer.OfferMinimumQuantity - offer.LastPiecesCount)
                        {
                            // A discounted line whose quantity in packs is more than
                            // LastPiecesCount shows a warning, and that line gets no discount and
                            // no offer.
                            if (SalesGrid._GetCellValue(suspectItems.ElementAt(j).row, "Packs").ToDouble() + (SalesGrid._GetCellValue(suspectItems.ElementAt(j).row, "Units").ToDouble() / SalesGrid._GetCellValue(suspectItems.ElementAt(j).row, "Parts").ToDouble()) > offer.LastPiecesCount)
                            {
                                this.Dispatcher.InvokeIfRequired(() => msg.MessageBox(Translate("OfferLastQntExceeded")), System.Windows.Threading.DispatcherPriority.Normal);
                                SalesGrid._SetCellValue(suspectItems.ElementAt(j).row, "Discount", "0");
                                SalesGrid._SetCellValue(suspectItems.ElementAt(j).row, "OfferID", "");
                                return false;
                            }
                            else
                            {
                                SalesGrid._SetCellValue(suspectItems.ElementAt(j).row, "Discount", offer.OfferDiscountPercent.ToString());
                                SalesGrid._SetCellValue(suspectItems.ElementAt(j).row, "OfferID", offer.OfferID.ToString());
                                // Every row marked by an offer moves lastRowWithOffer forward, so
                                // later scans skip it.
                                lastRowWithOffer = Math.Max(lastRowWithOffer, suspectItems.ElementAt(j).row);
                            }
                        }
                        else
                        {
                            SalesGrid._SetCellValue(suspectItems.ElementAt(j).row, "Discount", "0");
                            SalesGrid._SetCellValue(suspectItems.ElementAt(j).row, "OfferID", offer.OfferID.ToString());
                            lastRowWithOffer = Math.Max(lastRowWithOffer, suspectItems.ElementAt(j).row);
                        }
                    }
                    return true;
                }
                else if (offer.DiscountType == "DiscountOnAll")
                {
                    // DiscountOnAll gives the offer percent to every piece in the group, however
                    // many there are above the minimum.
                    foreach (itemsForOffer suspectItem in suspectItems)
                    {
                        SalesGrid._SetCellValue(suspectItem.row, "Discount", offer.OfferDiscountPercent.ToString());
                        SalesGrid._SetCellValue(suspectItem.row, "OfferID", offer.OfferID.ToString());
                        lastRowWithOffer = Math.Max(lastRowWithOffer, suspectItem.row);
                    }
                    return true;
                }
            }
            return false;
        }
        //Vat Calculation should be fired when change billToCustomer, delete item, or relevant other code
        internal void VatCalculation(int rowID, double salesPrice, ItemClass item)
        {
            double vatValue = 0;
            if (Settings.Country == "Egypt")
            {
                if (Settings.CloudUserClaims.CafeFly == false)
                {
                    if (item.IsVatEnabled && Vat.OnSales)
                    {
                        // An inclusive price divided by one plus the rate gives the net price, and
                        // the difference is the VAT. For example, 114 at 14 percent gives 100 net
                        // and 14 VAT.
                        double price = salesPrice / (1 + (Vat.VatPercent / 100)); // Sales Price Exclusive Vat.
                        vatValue = salesPrice - price;
                    }
                    SalesGrid._SetCellValue(rowID, "SalesPriceWithVat", salesPrice.ToString());
                    SalesGrid._SetCellValue(rowID, "Vat", vatValue.ToString());
                }
                else
                {
                    if (item.IsVatEnabled && Vat.OnSales)
                    {
                        vatValue = salesPrice * Vat.VatPercent / 100;
                    }
                    SalesGrid._SetCellValue(rowID, "SalesPrice", salesPrice.ToString());
                    // Quantity is packs plus units over parts. For example, 2 packs and 6 of 12
                    // parts is 2.5, so 14 VAT per pack gives 35.
                    SalesGrid._SetCellValue(rowID, "Vat", ((item.Packs + (item.Units / (double)item.Parts)) * vatValue).ToString());
                }
            }
            else
            {
                if (item.IsVatEnabled && Vat.OnSales)
                {
                    vatValue = salesPrice * Vat.VatPercent / 100;
                }
                SalesGrid._SetCellValue(rowID, "SalesPrice", salesPrice.ToString());
                SalesGrid._SetCellValue(rowID, "Vat", ((item.Packs + (item.Units / (double)item.Parts)) * vatValue).ToString());
	        }
            // A line without VAT records 0 percent, whichever branch was taken above.
            SalesGrid._SetCellValue(rowID, "VatPercent", ((item.IsVatEnabled && Vat.OnSales ? Vat.VatPercent : 0)).ToString());

        }

        /// <summary>
        /// Saves only a ticket with lines. Credit customers are refused here, and the customer
        /// types listed all go through ProcessBeforeSave. Any other type does nothing.
        /// </summary>
        private void Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SalesGrid._Rows > 0)
            {
                if (_Customer != null && _Customer.IsCreditCustomer)
                {
                    msg.MessageBox(Translate("cashOrDeliverySalesNotAllowedForCreditCustomer") ?? "");
                    return;
                }
                switch (_CustomerType)
                {
                    case CustomerType.Cash:
                    case CustomerType.HomeDelivery:
                    case CustomerType.CallcenterDelivery:
                    case CustomerType.CallcenterBranchCollect:
                        ProcessBeforeSave();
                        break;
                    case CustomerType.DineIn:
                        ProcessBeforeSave();
                        break;
                }
            }
        }

        /// <summary>
        /// One entry for each pack on a ticket line, holding what CalculateOffers needs to match
        /// offer scopes and order pieces by price.
        /// </summary>
        private class itemsForOffer
        {
            public int itemsID;
            public int supplierID;
            public int categoryID;
            public int departmentID;
            public int row;
            public double salesPrice;
        }
    }
}
