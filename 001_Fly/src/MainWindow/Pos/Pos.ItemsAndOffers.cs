/*
 * Handles a cashier pressing Enter in a sales grid cell, and recalculates promotional offers
 * across the grid rows. The Enter handler branches on the edited column's identifier. Price edits
 * are checked against discount caps, cost floors and return rules before VAT and cost are
 * recomputed. Discount edits are checked against user permissions and item caps. Barcode entries
 * either settle a delivery ticket or fill a whole row from the item catalogue and then call
 * CalculateOffers. CalculateOffers expands the rows after lastRowWithOffer into one entry per pack
 * and passes matching subsets to ApplyOffer, which writes the discounts and moves lastRowWithOffer
 * forward; ResetTicket clears that marker together with the rest of the per-ticket state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Privemex.Framework;
using Xceed.Wpf.Toolkit;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Pos.xaml
    /// </summary>
    public partial class Pos : IdeaMdiChild, iAcceptCustomer, IPosWindow
    {
        #region "GridEvents"
        /// <summary>
        /// Runs when Enter is pressed in a cell: rowID and ColumnID locate the cell, and text is
        /// the typed value. Setting cancel to true reports refusal to the caller, and most refusals
        /// also restore the cell or show a message first.
        /// </summary>
        private void SalesGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {



            // Only IdeaTextColumn columns are processed; any other column type passes through with
            // cancel left untouched.
            if (SalesGrid.Columns[ColumnID] is IdeaTextColumn)
            {
                switch ((SalesGrid.Columns[ColumnID] as IdeaTextColumn).columnIdentifier)
                {

                    // Both price columns share one path, and every restore below writes the
                    // catalogue price into the SalesPrice cell, whichever column was edited.
                    case "SalesPrice":
                    case "SalesPriceWithVat":

                        ItemClass item;
                        // The item is found through the row's ItemID cell; if it is not in the
                        // catalogue, the edit is refused without a message.
                        if (!ItemsLoader.TryGetItem(SalesGrid._GetCellValue(rowID, "ItemID"), false, out item))
                        { cancel = true; return; }
                         // Both values are rounded to two decimals before comparing, so entering
                         // the catalogue price again (for example 12.5 against 12.50) leaves the
                         // switch at once and skips every check and the VAT and cost
                         // recalculation.
                         if (text.ToDouble().ToString("0.00") == item.SalesPrice.ToString("0.00")) break;

                        // A price change needs either the item's own VariableSalesPrice flag or
                        // the global setting. Otherwise the catalogue price is put back and the
                        // edit is refused silently.
                        if (!item.VariableSalesPrice && //if one item is locked price
                            !Settings.VariableSalespriceAllProducts //if settings global lock option is off
                            )
                            {
                            SalesGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString("0.00"), false);
                            SalesGrid.Focus();
                            cancel = true;
                            return;
                        }


                        // Insurance customers skip the discount cap, the return rule and the
                        // below-cost check entirely.
                        if (!_InsuranceCustomer)
                        {
                            // Discount is the percentage reduction from the catalogue price: a
                            // catalogue price of 100 and a typed 85 give (100-85)/100*100 = 15,
                            // and a price above catalogue gives a negative value. A catalogue
                            // price of 0 makes the division yield infinity or NaN.
                            double Discount = ((item.SalesPrice - Extensions.ToDouble(text)) /
                                               item.SalesPrice) * 100;

                            // Percent Limitation Rule
                            double MaxAllowedDiscount = !item.MaximumAllowedDiscount.HasValue
                                ? Settings.MaximumDiscount
                                : item.MaximumAllowedDiscount.ToDouble();


                            // A per-item cap can only tighten the global maximum. An item cap of
                            // 30 with a global maximum of 20 becomes 20, a cap of 10 stays 10, and
                            // a missing cap uses the global value.
                            if (MaxAllowedDiscount > Settings.MaximumDiscount)
                                MaxAllowedDiscount = Settings.MaximumDiscount;

                            // For sales, a discount above the cap is refused with a message that
                            // shows the cap. For returns, a price above catalogue (a negative
                            // discount) is refused silently. Other sale types skip both rules.
                            switch (_Type)
                            {
                                case SalesTypeEnum.Sales:
                                    if (Discount > MaxAllowedDiscount)
                                    {
                                        SalesGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString("0.00"), false);
                                        SalesGrid.Focus();
                                        msg.MessageBox($"{"discountItemMaximumDiscount".Translate()}\n{MaxAllowedDiscount}%", 10);
                                        cancel = true;
                                        return;
                                    }

                                    break;
                                case SalesTypeEnum.Return:
                                    if (Discount < 0)
                                    {
                                        SalesGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString("0.00"), false);
                                        SalesGrid.Focus();
                                        cancel = true;
                                        return;
                                    }

                                    break;
                            }



                            // Selling Below Cost
                            if (!Settings.CanSellBelowCost && Extensions.ToDouble(text) < item.AverageCost)
                            {
                                // Reached when selling below cost is disallowed and the typed
                                // price is under the item's average cost. The catalogue price is
                                // restored and a warning is shown.
                                SalesGrid._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString("0.00"), false);
                                SalesGrid.Focus();
                                msg.MessageBox(
                                    ("sellingBelowCostWarnning".Translate()) ?? "", 10);
                                cancel = true;
                                return;
                            }
                        }


                        // VAT is recomputed for the typed price before the Egypt branch below
                        // reads the row's Vat cell.
                        VatCalculation(rowID, text.ToDouble(), item);

                        // An exact match with the catalogue price keeps the existing CostPrice.
                        // The rounded comparison above already catches most such entries.
                        if (text.ToDouble() == item.SalesPrice) break;
                        var price = text.ToDouble();
                        // When Country is "Egypt", the row's Vat value is subtracted first, so
                        // cost is derived from the price net of VAT.
                        if (Settings.Country == "Egypt")
                            price = price -  _SalesGrid._GetCellValue(rowID, "Vat").ToDouble();
                            
                        // CostPrice is rebuilt from the new price using the item's profit rule,
                        // and any other ProfitMethod value leaves it unchanged. With
                        // percentageOfPrice and a ProfitValue of 10, a price of 99.99 gives
                        // 99.99*90/100 = 89.991; with fixedValue and a ProfitValue of 5, a price
                        // of 50 gives 45.
                        switch (item.ProfitMethod)
                        {
                            // For margin, the cost is calculated as follows:
                            // 1- we consider discount % = 100-profit%
                            // 2- convert the value after discount to % from sales price using simple calc (ie 89.91 is 89.91% of 99.99)
                            // 3- convert the % back to absolute value
                            case (int)ProfitMethods.percentageOfPrice:
                                SalesGrid._SetCellValue(rowID, "CostPrice",
                                    ((price * (100 - item.ProfitValue)) / 100).ToString());
                                break;

                            // For fixed, the cost is "SalesPrice - Profit"
                            case (int)ProfitMethods.fixedValue:
                                SalesGrid._SetCellValue(rowID, "CostPrice", (price - item.ProfitValue).ToString());
                                break;
                        }

                        break;

                    // The Discount column holds a line discount percentage.
                    case "Discount":
                        // Check if the discount allowed by the user and system settings
                        if (!Users.CurrentUser.IsAdmin &&
                            !Users.CurrentUser.CanGiveDiscountForNonCustomerSales &&
                            _Customer == null && Extensions.ToDouble(text) > 0)
                        {
                            // Non-admin users without the non-customer discount permission cannot
                            // give a positive discount when no customer is selected; zero is still
                            // accepted.
                            msg.MessageBox("notAllowedDiscountNonCustomerSales".Translate(), 10);
                            cancel = true;
                            return;
                        }

                        //if the customer can exceed (admins accounting)
                        if (_Customer != null && _Customer.Calculations[0].CanExceedDiscount) break;

                        // A customer whose first calculation entry allows exceeding has already
                        // left the switch above, skipping even the item caps. For everyone else, a
                        // sales discount above the global maximum is refused without a message,
                        // while returns skip this check.
                        if (Extensions.ToDouble(text) > Settings.MaximumDiscount &&
                            _Type == SalesTypeEnum.Sales)
                        {
                            cancel = true;
                            break;
                        }

                        // check if it's maximum discount item or not

                        ItemClass Discountitem;
                        // The per-item cap is checked unless the customer is an insurance
                        // customer. A missing cap counts as 100, which leaves only the global
                        // check above in force.
                        if (!_InsuranceCustomer && ItemsLoader.TryGetItem(SalesGrid._GetCellValue(rowID, "ItemID"),
                                false, out Discountitem, true))
                        {
                            var lineDiscountPercent = Extensions.ToDouble(text);
                            if (lineDiscountPercent > (Discountitem.MaximumAllowedDiscount ?? 100))
                            {
                                msg.MessageBox($"{"discountItemMaximumDiscount".Translate()}\n{Discountitem.MaximumAllowedDiscount}%", 10);
                                cancel = true;
                                return;

                            }

                            break;

                        }

                        break;
                    // An empty entry opens the search dialog. A nonzero selected ID replaces text
                    // and is written into the Barcode cell, so processing continues as if that ID
                    // had been typed.
                    case "Barcode":


                        if (text.Length == 0)
                        {
                            var searchWind = new IdeaSearchControle();
                            searchWind.Owner = Application.Current.MainWindow;
                            searchWind.ShowDialog();
                            if (searchWind._SelectedID != 0)
                            {
                                text = searchWind._SelectedID.ToString();
                                SalesGrid._SetCellValue(rowID, "Barcode", text);
                                
                            }

                        }
                        
                        // A 14-character code starting with "11" is read as a delivery ticket ID
                        // from its remaining 12 characters, not as an item. The cell is cleared
                        // and cancel is set before parsing, so every outcome of this branch
                        // refuses the entry, and a non-numeric remainder returns without a
                        // message.
                        if (text.Length == 14 && text.StartsWith("11"))
                        {
                            SalesGrid._SetCellValue(rowID, ColumnID, "");
                            cancel = true;
                            long ticketID = 0;
                            if (!long.TryParse(text.Substring(2), out ticketID)) return;

                            // The query result arrives through the Results handler, subscribed
                            // after Get and before Execute. The checks below read ticket right
                            // after Execute returns, so they depend on the handler having filled
                            // it by then. If the connection fails, ticket stays an empty table and
                            // the not-found message is shown.
                            var dbinstanceselect = new IdeaBulkSql();
                            DataTable ticket = new DataTable();
                            if (dbinstanceselect.OpenConnection())
                            {
                                dbinstanceselect.Get($"Select Total, PaidByCustomer, DeliveryChargeValue, Collected, CustomerID From PosTickets Where ID={ticketID}");
                                dbinstanceselect.Results += (object s3, ResultsEventArgs e3) =>
                                {
                                    ticket = e3.Result.Gets[0].Table;
                                };

                                dbinstanceselect.Execute();
                            }

                            if (ticket.Rows.Count == 0)
                            {
                                msg.MessageBox("salesNotFound".Translate(), 10);
                                break;
                            }

                            // A ticket whose Collected flag is already set is rejected.
                            if (ticket.Rows[0]["Collected"].ToBool())
                            {
                                msg.MessageBox("alreadyReceived".Translate(), 10);
                                break;
                            }

                            // Expected cash is Total + DeliveryChargeValue - PaidByCustomer, for
                            // example 200 + 15 - 50 = 165, and the same amount is posted as cash
                            // in below. Declining here stops before the drawer opens.
                            if (msg.Confirm(
                                    "sureToFinalizeDeliverySales".Translate() + "\n" +
                                    $"{"expectedCash".Translate()}: {ticket.Rows[0]["Total"].ToDouble() + ticket.Rows[0]["DeliveryChargeValue"].ToDouble() - ticket.Rows[0]["PaidByCustomer"].ToDouble()}") == false) break;

                            //open cash drawer
                            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);

                            //update sales 
                            //update cash
                            var dbinstance = new IdeaBulkSql(true, false, true);
                            // The statements go into one instance with Execute called last. First
                            // the ticket is marked paid in full and collected, with the shift cash
                            // account and the first card's account. Next its call-centre order ID
                            // is looked up and passed through the <LastGet> placeholder to set
                            // that order's status to 4 and its end time. Finally the cash-in is
                            // recorded. If the connection fails nothing is written, although the
                            // drawer has already been opened.
                            if (dbinstance.OpenConnection())
                            {
                                dbinstance.Exec(
                                    $"Update PosTickets Set PaidByCustomer=Total, XPaid=Total, Collected=1, PaymentAccountID={Settings.ShiftCashUpdateInAccountNo}, PaymentCardID={CreditCards.getAllCards()[0].AccountID}, PaymentByCardAmount=0 Where ID={ticketID}");
                                dbinstance.Get($"Select CallcenterOrderID From PosTickets Where ID={ticketID} AND CallcenterOrderID IS NOT NULL");
                                dbinstance.Then("Update CallCenterTickets Set OrderStatus=4, DateEnded='<LocalTime>' Where ID=<LastGet>[0]");
                                Functions.UpdateCash(dbinstance, Settings.ShiftCashUpdateInAccountNo,
                                    ticket.Rows[0]["Total"].ToDouble() + ticket.Rows[0]["DeliveryChargeValue"].ToDouble() - ticket.Rows[0]["PaidByCustomer"].ToDouble(),
                                    (int)CashOperations.DeliverySalesEnd,
                                    Users.CurrentUser.Id,
                                    ticket.Rows[0]["CustomerID"].ToInt(), -1,
                                    null, Functions.CashInOrOut.In, null, 0, 0);
                                dbinstance.Execute();
                            }
                            break;
                        }

                        ItemClass item2;
                        // Any other text is looked up as an item code. Unknown codes refuse the
                        // entry without a message.
                        if (ItemsLoader.TryGetItem(text, true, out item2))
                        {
                            // Items flagged FreezeSelling can only be sold by admins.
                            if (!Users.CurrentUser.IsAdmin && item2.FreezeSelling)
                            {
                                msg.MessageBox("freezedItemWarning".Translate(), 10);
                                cancel = true;
                                break;
                            }

                            // Cost starts at the average cost. An item with percentage-of-price
                            // profit at 100 gets cost 0, which is what the margin formula above
                            // gives: price*(100-100)/100.
                            var cost = item2.AverageCost;
                            if (item2.ProfitMethod == (int)ProfitMethods.percentageOfPrice && item2.ProfitValue == 100)
                                cost = 0;

                            var isReceipe = false;
                            List<RecipesClass> recipes;
                            // A recipe item's cost is summed from its ingredient lines, each
                            // costing CostPrice × (Packs + Units/Parts); for example 4.00 × (1 +
                            // 6/12) = 6.00. Recipe items also skip the stock check below.
                            if (Recipes.TryGetRecipe(text.ToInt(), out recipes))
                            {
                                isReceipe = true;
                                cost = 0;
                                foreach (var singleRecipe in recipes)
                                    cost += singleRecipe.CostPrice * (singleRecipe.Packs +
                                                                      (singleRecipe.Units /
                                                                       singleRecipe.Parts.ToDouble()));
                            }

                            //we don't advise sellers to a quanitity more than the available in store
                            if (!isReceipe && _Type == SalesTypeEnum.Sales && !item2.ServiceItem)
                            {
                                // Stock is checked only for non-service items in sales. Quantities
                                // are measured in packs, Packs + Units/Parts summed over the
                                // item's stock rows in the default store; for example 3 packs and
                                // 6 units with 12 parts gives 3.5.
                                double qunatityinStore;
                                qunatityinStore = ItemsLoader.work.Compute(
                                        $"Sum(Packs)+(Sum(Units)/{item2.Parts})",
                                        $"item_id={item2.ID} And StoreID={Settings.DefaultStore}")
                                    .ToDouble();
                                double neededQuantity;
                                // neededQuantity sums the same pack measure over every grid row
                                // holding this item.
                                neededQuantity = SalesGrid._dataSource.Compute($"Sum(Packs)+(Sum(Units)/{item2.Parts})", $"ItemID={item2.ID}").ToDouble();
                                neededQuantity += 1; // because here this item row didn't have quantity yet 
                                // If one more pack would exceed a positive stock and the item is
                                // divisible (Parts > 1), the row is pre-filled with one pack and
                                // the quantity dialog opens so the cashier can choose units
                                // instead. After it closes, the chosen Packs and Units are copied
                                // into item2 so the row filling below keeps them, and
                                // neededQuantity is recomputed without the extra pack.
                                if (neededQuantity > qunatityinStore && qunatityinStore > 0 && item2.Parts > 1)
                                {
                                    SalesGrid._SetCellValue(rowID, "ItemID", item2.ID.ToString(), false);
                                    SalesGrid._SetCellValue(rowID, "Parts", item2.Parts.ToString(), false);
                                    SalesGrid._SetCellValue(rowID, "Packs", "1", false);
                                    SalesGrid._SetCellValue(rowID, "Units", "0", false);
                                    var posQty = new PosQuantity();
                                    posQty.ItemName.Text = item2.Name;
                                    posQty.SalesPrice = item2.SalesPrice;
                                    posQty.Parts = item2.Parts;
                                    posQty.Row = rowID;
                                    posQty.PosInstance = this;
                                    posQty.PacksTextBox.Text = "1";
                                    posQty.UnitsTextBox.Text = "0";
                                    posQty.ShowDialog();


                                    item2.Packs = SalesGrid._GetCellValue(rowID, "Packs").ToInt();
                                    item2.Units = SalesGrid._GetCellValue(rowID, "Units").ToInt();
                                    neededQuantity = SalesGrid._dataSource.Compute($"Sum(Packs)+(Sum(Units)/{item2.Parts})", $"ItemID={item2.ID}").ToDouble();
                                }

                                // A shortfall that remains, or stock of zero or less, or an item
                                // with Parts of 1, leads here. Users without permission are
                                // refused; other users must confirm before the sale continues.
                                if (neededQuantity > qunatityinStore)
                                {
                                    // checking for stock permessions
                                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanSellZeroStockItems)
                                    {
                                        msg.MessageBox("notEnoughStock".Translate(), 10);
                                        cancel = true;
                                        break;
                                    }


                                    if (msg.Confirm(
                                            "notEnoughStock".Translate() + "\n" +
                                            "continueConfirmation".Translate()) == false)
                                    {
                                        cancel = true;
                                        break;
                                    }


                                }
                            }

                            // Non-admins without the override permission cannot return items
                            // flagged DisableSalesReturns.
                            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanAcceptSalesReturnsForNonReturnables &&
                                item2.DisableSalesReturns &&
                                _Type == SalesTypeEnum.Return)
                            {
                                msg.MessageBox("disabledReturnsWarnning".Translate(), 10);
                                cancel = true;
                                break;
                            }


                            #region Grid Values
                            // From here the row is filled from the catalogue. Packs and Units come
                            // from item2, which the quantity dialog above may have changed.
                            SalesGrid._SetCellValue(rowID, "BarCode", item2.ID.ToString(), false);
                            SalesGrid._SetCellValue(rowID, "ItemName", item2.Name, false);
                            SalesGrid._SetCellValue(rowID, "ItemID", item2.ID.ToString(), false);
                            SalesGrid._SetCellValue(rowID, "Parts", item2.Parts.ToString(), false);
                            SalesGrid._SetCellValue(rowID, "Expirable", item2.Expirable.ToString(), false);

                            SalesGrid._SetCellValue(rowID, "Packs", item2.Packs.ToString(), false);
                            SalesGrid._SetCellValue(rowID, "Units", item2.Units.ToString(), false);

                            // VAT is computed from the catalogue sales price, not from any typed
                            // price.
                            VatCalculation(rowID, item2.SalesPrice, item2);

                            // MaximumAllowedDiscountPercent: with no customer, it is the item cap
                            // or else the global maximum. With a customer, the base percentage is
                            // the imported or local line discount, replaced by a category entry
                            // for the item's category if one exists. Insurance customers get
                            // exactly that percentage. Others get the item cap if set, otherwise
                            // the larger of the customer percentage and the global maximum, so a
                            // customer percentage of 25 with a global maximum of 20 gives 25.
                            if (_Customer == null)
                            {
                                SalesGrid._SetCellValue(rowID, "MaximumAllowedDiscountPercent",
                                    (item2.MaximumAllowedDiscount ?? Settings.MaximumDiscount).ToString());
                            }
                            else
                            {
                                var cusDiscountPercent =
                                    item2.IsImported == true
                                        ? _Customer.Calculations[0].ImportedLineDiscount
                                        : _Customer.Calculations[0].LocalLineDiscount;

                                // Override if package has category discount

                                if (_Customer.Calculations[0]
                                    .CategoriesDiscount != null
                                    )
                                {
                                    double packDiscount;
                                    if (_Customer.Calculations[0].CategoriesDiscount.TryGetValue(item2.CategoryID,
                                            out packDiscount))
                                        cusDiscountPercent = packDiscount;
                                }



                                if (_Customer.IsInsurance)
                                {
                                    SalesGrid._SetCellValue(rowID, "MaximumAllowedDiscountPercent", cusDiscountPercent.ToString());
                                }
                                else
                                {

                                    SalesGrid._SetCellValue(rowID, "MaximumAllowedDiscountPercent",
                                        (item2.MaximumAllowedDiscount ??
                                        Math.Max(cusDiscountPercent, Settings.MaximumDiscount)).ToString());
                                }

                            }




                            // Rsd Sending???
                            if (Settings.CloudUserClaims.Rsd && item2.GTIN != null)
                            {
                                // Runs when the Rsd claim is on and the item has a GTIN. The GTIN
                                // and any batch and serial numbers are copied into the row.
                                SalesGrid._SetCellValue(rowID, "GTIN", item2.GTIN, false);
                                if (item2.BatchNumber != null) SalesGrid._SetCellValue(rowID, "BN", item2.BatchNumber, false);
                                if (item2.SerialNumber != null) SalesGrid._SetCellValue(rowID, "SN", item2.SerialNumber, false);

                            }

                            // Expiry is stored as year and month only.
                            if (item2.Expirable)
                                SalesGrid._SetCellValue(rowID, "ExpiryDate",
                                    item2.ExpiryDate.ToString("yyyy/MM"), false);
                            // CostPrice holds the average, zero or recipe cost worked out above.
                            SalesGrid._SetCellValue(rowID, "CostPrice", cost.ToString(), false);

                            double workPacks;
                            double workUnits;

                            // WorkPacks and Workunits show stock in the default store as separate
                            // pack and unit totals. Workunits is written only when positive;
                            // otherwise the cell keeps its previous content.
                            workPacks = ItemsLoader.work
                                .Compute("Sum(Packs)", "item_id = " + item2.ID.ToString() + " and StoreID =" + Settings.DefaultStore.ToString()).ToDouble();
                            workUnits = ItemsLoader.work
                                .Compute("Sum(units) ", "item_id = " + item2.ID.ToString() + " and StoreID =" + Settings.DefaultStore.ToString()).ToDouble();
                            SalesGrid._SetCellValue(rowID, "WorkPacks", workPacks.ToString(), false);
                            if (workUnits > 0)
                                SalesGrid._SetCellValue(rowID, "Workunits", workUnits.ToString(), false);

                            SalesGrid._SetCellValue(rowID, "ServiceItem", item2.ServiceItem.ToString());


                            // update row discount percent
                            if (_Customer != null)
                            {
                                // The row's Discount starts at the same customer percentage as
                                // above. Non-insurance customers are capped by the item maximum
                                // (100 if unset), so a customer percentage of 15 with an item cap
                                // of 10 gives 10. With no customer, the discount is 0.
                                var cusDiscountPercent =
                                    item2.IsImported == true
                                        ? _Customer.Calculations[0].ImportedLineDiscount
                                        : _Customer.Calculations[0].LocalLineDiscount;

                                // Override if package has category discount
                                double packDiscount;
                                if (_Customer.Calculations[0].CategoriesDiscount != null)
                                    if (_Customer.Calculations[0]
                                        .CategoriesDiscount.TryGetValue(item2.CategoryID, out packDiscount))
                                        cusDiscountPercent = packDiscount;

                                if (_InsuranceCustomer)
                                    SalesGrid._SetCellValue(rowID, "Discount", cusDiscountPercent.ToString());
                                else
                                {
                                    SalesGrid._SetCellValue(rowID, "Discount",
                                        Math.Min((item2.MaximumAllowedDiscount ?? 100),
                                            cusDiscountPercent).ToString());
                                }

                            }
                            else
                            {
                                SalesGrid._SetCellValue(rowID, "Discount", "0");
                            }


                            // The supplier, category and department IDs are read back by
                            // CalculateOffers, and clearing OfferID lets it assign offers afresh.
                            SalesGrid._SetCellValue(rowID, "SupplierID", item2.SupplierID.ToString());

                            SalesGrid._SetCellValue(rowID, "CategoryID", item2.CategoryID.ToString());
                            SalesGrid._SetCellValue(rowID, "DepartmentID", item2.DepartmentID.ToString());
                            SalesGrid._SetCellValue(rowID, "OfferID", "");
                            CalculateOffers();
                            #endregion
                        }
                        else
                        {
                            cancel = true;
                            break;
                        }
                        break;
                }

            }

        }
        #endregion

        #region "Offers"
        /// <summary>
        /// Stops at the first offer that ApplyOffer accepts and shows that offer's ID and name in
        /// the Offer field. Return sales, and credit customers whose first calculation entry
        /// disables offers, get no offers.
        /// </summary>
        private void CalculateOffers()
        {
            // lastRowWithOffer marks the last row already taken by an offer. Values below -1 are
            // raised to -1 so the scan starts at row 0.
            if (lastRowWithOffer < -1) lastRowWithOffer = -1;
            if (_Type == SalesTypeEnum.Return) return;

            // Must use IF to not compete ewrong offsers to item
            if (_Customer != null && _Customer.IsCreditCustomer && !_Customer.Calculations[0].OffersEnabled) return;

            // CALCULATE BEST OFFER MATCH
            // We need a list of items
            var offerItems = new List<itemsForOffer>();

            // If last disco applied is the same as row inserted - Then don't calcualte offers! 
            if (lastRowWithOffer > -1 && SalesGrid._GetCellValue(lastRowWithOffer + 1, "ItemID") == SalesGrid._GetCellValue(lastRowWithOffer, "ItemID")) lastRowWithOffer = -1;

            // Insert items into array for easier processing
            for (var a = lastRowWithOffer + 1; a < SalesGrid._Rows; a++)
            {
                // The scan starts after lastRowWithOffer, unless the row after that marker holds
                // the same item, in which case the marker was reset above so repeated rows of one
                // item can join an offer together. Rows with an empty Total are skipped. Each pack
                // becomes one entry, so a row with 3 packs adds three entries and a row holding
                // only units adds none.
                if (string.IsNullOrEmpty(SalesGrid._GetCellValue(a, "Total"))) continue;

                // Insert an item multiple times depending on quantity
                for (var q = 0;
                    q < Extensions.ToInt(SalesGrid._GetCellValue(a, "Packs"));
                    q++)
                {
                    offerItems.Add(
                        new itemsForOffer
                        {
                            row = a,
                            itemsID = Extensions.ToInt(SalesGrid._GetCellValue(a, "ItemID")),
                            supplierID = Extensions.ToInt(SalesGrid._GetCellValue(a, "SupplierID")),
                            departmentID = Extensions.ToInt(SalesGrid._GetCellValue(a, "DepartmentID")),
                            categoryID = Extensions.ToInt(SalesGrid._GetCellValue(a, "CategoryID")),
                            salesPrice = Extensions.ToDouble(SalesGrid._GetCellValue(a, "SalesPrice"))
                        });
                }
            }


            // CALCULATE THE DISCOUNTS
            foreach (var t in offerItems)
                // Get the apllicable offers for this item
                if (Offers.TryGetOffer(t.itemsID, out var items))
                    foreach (var offer in items)
                        switch (offer.OfferScope)
                        {
                            // The "Item" scope matches entries whose item ID is in the offer's
                            // ScopeIDs, ordered priciest first, and ApplyOffer counts and picks
                            // entries in that order. Offers are looked up for every entry, so the
                            // same offer can be tried more than once, and unknown scope values are
                            // ignored.
                            case "Item":
                                var offerItemsForThisScope =
                                    offerItems.Where(p => offer.ScopeIDs.Contains(p.itemsID))
                                        .OrderByDescending(q => q.salesPrice);
                                if (ApplyOffer(offerItemsForThisScope, offer))
                                {
                                    // Display offer name
                                    Offer.Tag = offer.OfferID;
                                    Offer._Text = offer.OfferName;
                                    return;
                                }

                                break;
                            // The "Supplier" scope matches on supplier ID instead, with the same
                            // ordering and early return.
                            case "Supplier":
                                var offerSuppliersForThisScope =
                                    offerItems.Where(p => offer.ScopeIDs.Contains(p.supplierID))
                                        .OrderByDescending(q => q.salesPrice);
                                if (ApplyOffer(offerSuppliersForThisScope, offer))
                                {
                                    // Display offer name
                                    Offer.Tag = offer.OfferID;
                                    Offer._Text = offer.OfferName;
                                    return;
                                }

                                break;
                        }
        }


        /// <returns> Return true if offer is applied</returns>
        private bool ApplyOffer(IEnumerable<itemsForOffer> suspectItems, Offers.OfferClass offer)
        {
            // Reset Item Discount
            for (var p = lastRowWithOffer + 1; p < SalesGrid._Rows; p++)
                if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(p, "Salesprice")))
                {
                    // Before the offer's terms are checked, every priced row after
                    // lastRowWithOffer gets its default discount back and its OfferID cleared. The
                    // default is the customer's imported or local line discount, replaced by any
                    // category entry and capped by the item maximum unless insured, or 0 without a
                    // customer. This way an offer that fails leaves no earlier offer discount
                    // behind.
                    var lineDiscount = 0d;
                    if (_Customer != null && ItemsLoader.TryGetItem(SalesGrid._GetCellValue(p, "ItemID"), false, out ItemClass lineItem))
                    {
                        lineDiscount = lineItem.IsImported == true
                            ? _Customer.Calculations[0].ImportedLineDiscount
                            : _Customer.Calculations[0].LocalLineDiscount;
                        if (_Customer.Calculations[0].CategoriesDiscount != null &&
                            _Customer.Calculations[0].CategoriesDiscount.TryGetValue(lineItem.CategoryID, out double packDiscount))
                            lineDiscount = packDiscount;
                        if (!_InsuranceCustomer)
                            lineDiscount = Math.Min(lineItem.MaximumAllowedDiscount ?? 100, lineDiscount);
                    }
                    SalesGrid._SetCellValue(p, "Discount", lineDiscount.ToString());
                    SalesGrid._SetCellValue(p, "OfferID", "");
                }

            // Process Offer Terms
            if (suspectItems.Count() >= offer.OfferMinimumQuantity)
                switch (offer.DiscountType)
                {
                    // Only the first OfferMinimumQuantity entries (the priciest) are walked, from
                    // the last of them back to the first. The final LastPiecesCount of them get
                    // the offer percentage, and the others get 0 but still carry the OfferID. With
                    // a minimum of 3 and LastPiecesCount of 1, entries 0 and 1 get 0 and entry 2
                    // gets the percentage.
                    case "DiscountOnLast":
                        for (var d = offer.OfferMinimumQuantity - 1;
                            d >= 0;
                            d--)
                        {
                            // Before a discounted entry is written, its row quantity in packs
                            // (Packs + Units/Parts) is compared with LastPiecesCount; for example
                            // 2 packs against a LastPiecesCount of 1 fails. On failure a message
                            // is queued through the dispatcher, that row's discount and OfferID
                            // are cleared and false is returned. Rows written earlier in this loop
                            // keep their values.
                            if (d >= offer.OfferMinimumQuantity - offer.LastPiecesCount)
                            {
                                //if qty of last item is already ((exceeded min packs and units) + 1) then do not apply offer
                                if ((SalesGrid._GetCellValue(suspectItems.ElementAt(d).row, "Packs")
                                         .ToDouble() +
                                     SalesGrid._GetCellValue(suspectItems.ElementAt(d).row, "Units")
                                         .ToDouble() /
                                     SalesGrid._GetCellValue(suspectItems.ElementAt(d).row, "Parts")
                                         .ToDouble()) > offer.LastPiecesCount)
                                {
                                    Engines.InvokeIfRequired(this.Dispatcher, () => msg.MessageBox("OfferLastQntExceeded".Translate(), 10),
                                        DispatcherPriority.Normal);
                                    SalesGrid._SetCellValue(suspectItems.ElementAt(d).row, "Discount", "0");
                                    SalesGrid._SetCellValue(suspectItems.ElementAt(d).row, "OfferID", "");
                                    return false;
                                }

                                SalesGrid._SetCellValue(suspectItems.ElementAt(d).row, "Discount",
                                    offer.OfferDiscountPercent.ToString());
                                SalesGrid._SetCellValue(suspectItems.ElementAt(d).row, "OfferID",
                                    offer.OfferID.ToString());
                                // If I didn't write this multiple rows with the same iterm might not be included in the offer
                                lastRowWithOffer = Math.Max(lastRowWithOffer,
                                    suspectItems.ElementAt(d).row);
                            }
                            else
                            {
                                SalesGrid._SetCellValue(suspectItems.ElementAt(d).row, "Discount", "0");
                                SalesGrid._SetCellValue(suspectItems.ElementAt(d).row, "OfferID", offer.OfferID.ToString());
                                // If I didn't write this multiple rows with the same iterm might not be included in the offer
                                lastRowWithOffer = Math.Max(lastRowWithOffer,
                                    suspectItems.ElementAt(d).row);
                            }
                        }

                        return true;
                    // Every matching entry's row gets the offer percentage, not just the minimum
                    // count.
                    case "DiscountOnAll":
                        foreach (var item in suspectItems)
                        {
                            SalesGrid._SetCellValue(item.row, "Discount",
                                offer.OfferDiscountPercent.ToString());
                            SalesGrid._SetCellValue(item.row, "OfferID", offer.OfferID.ToString());
                            // If I didn't write this multiple rows with the same iterm might not be included in the offer
                            lastRowWithOffer = Math.Max(lastRowWithOffer, item.row);
                        }

                        return true;
                }

            // Reached when there are too few matching entries or the DiscountType is unknown,
            // after the discount reset above has already run.
            return false;
        }
        #endregion

        /// <summary>
        /// Starts a fresh ticket. It issues a new GUID, clears the customer, delivery, payment,
        /// rewards and offer state, points the payment account back at the shift cash account and
        /// switches the panels to the no-customer view. lastRowWithOffer returns to -1 so the next
        /// CalculateOffers scans from row 0.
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
            _VatTotal = 0;
            _CallcenterTicketID = 0;
            _CallcenterOfficerID = 0;
            _PaymentAccountID = Settings.ShiftCashUpdateInAccountNo;
            _paymentCardID = 0;
            _paymentInCashAmount = 0;
            _paymentByCardAmount = 0;
            _SubCustomerID = null;
            rewardsCanPayAmount = 0;
            // The voucher and sales collections are emptied in place rather than replaced with new
            // ones.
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
            // A Tag of -1 with empty text leaves the Offer field showing no offer.
            Offer.Tag = -1;
            Offer._Text = "";
            _OfferTotal = 0;
            _OfferDiscount = 0;
            lastRowWithOffer = -1;

            TotalTextbox._Text = string.Format(IdeaSettings.NumberFormat, 0);

            // The grid is reset and then re-initialised for editing. Focus is queued at Loaded
            // priority so it is applied after the grid has finished reloading.
            SalesGrid._Reset();
            SalesGrid._InitializeEdit();
            
            
            // Reset focus to the initial location once the grid is loaded
            this.SalesGrid.Dispatcher.BeginInvoke(new Action(() => this.SalesGrid.Focus()), DispatcherPriority.Loaded);
        }
    }
}
