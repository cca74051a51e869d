/*
 * Runs the cash-payment step of a point-of-sale sale: it shows the total, an optional discount,
 * any delivery charge and rewards, and works out the amount tendered and the change. Text-changed
 * and lost-focus handlers keep the discount value, discount percent, totals and change in step,
 * and each change passes through Calculate. Function keys map to the on-screen buttons. Saving
 * checks the delivery charge, the discount limits and the tendered amount, writes the results back
 * into the shared posRef window, closes this window and asks posRef to save the ticket. The card
 * button runs the same discount checks and passes the sale on to the card-payment window instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for POSCashIn.xaml
    /// </summary>
    public partial class PosCashIn : IdeaWindow
    {
        /// <summary>
        /// The owning sale window that this dialog reads from and writes into. It must be set
        /// before the window loads, because the Loaded handler, the key handler and every button
        /// handler use it without a null check.
        /// </summary>
        internal IPosWindow posRef { private get; set; }
        /// <summary>
        /// One shared message helper for the permission warnings. The discount-limit checks create
        /// their own IdeaMessage instead.
        /// </summary>
        private IdeaMessage msg = new IdeaMessage();

        public PosCashIn()
        {
            this.InitializeComponent();
            this.KeyDown += PosCashIn_KeyDown;
            // Sizing to content height lets the window shrink when the Loaded handler collapses
            // the tendered, change or delivery rows.
            SizeToContent = SizeToContent.Height;

            // Any change to the delivery charge goes straight into the payable total, so the
            // totals are worked out again at once.
            DeliveryCharge._TextChanged += delegate { Calculate(); };
        }

        /// <summary>
        /// Rebuilds the payable chain from the visible fields: total, minus the discount, plus
        /// delivery, rounded with Settings.SalesTotalRounding. Rewards are taken off after that
        /// rounding. It then resets the tendered field to the full amount due, so any amount typed
        /// there before is replaced.
        /// </summary>
        public void Calculate()
        {
            // Example: total 100, discount 10 and delivery 5 give Fix(95, rounding, true), which
            // is then formatted with IdeaSettings.NumberFormat.
            TotalAfterDiscount._Text = Engines.Fix(Privemex.Framework.Extensions.ToDouble(this.Total._Text) - Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) + Privemex.Framework.Extensions.ToDouble(this.DeliveryCharge._Text), Settings.SalesTotalRounding, true).ToString(IdeaSettings.NumberFormat);
            // Rewards are subtracted after rounding, so AfterRewards is not passed through
            // Engines.Fix again.
            AfterRewards._Text = (Privemex.Framework.Extensions.ToDouble(this.TotalAfterDiscount._Text) - Privemex.Framework.Extensions.ToDouble(this.RewardsConsumedValue._Text)).ToString(IdeaSettings.NumberFormat);
            Tendered._Text = AfterRewards._Text;
            // The tendered field falls back to the amount due when it is left empty.
            Tendered._DefaultValueIfNull = AfterRewards._Text;
            Tendered.SelectAll();
        }

        /// <summary>
        /// Works out a discount that brings the total down to a rounded amount. It behaves in one
        /// of two ways, depending on whether the discount panel is already open.
        /// </summary>
        private void FixTheChange()
        {
            // When the panel is closed, the discount is simply the gap between the total and
            // Fix(total, rounding, false). Clicking DiscountButton first opens the panel.
            if (DiscountGrid.Visibility == Visibility.Collapsed)
            {
                DiscountButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                double fixedValue = Engines.Fix(Privemex.Framework.Extensions.ToDouble(this.Total._Text), Settings.SalesTotalRounding, false);
                this.DiscountValue._Text = (Privemex.Framework.Extensions.ToDouble(this.Total._Text) - fixedValue).ToString(IdeaSettings.NumberFormat);
                // Raising LostFocus runs the handler that turns the new value into
                // DiscountPercent. That percent change then works out the value again and calls
                // Calculate.
                DiscountValue.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));

                this.Tendered.Focus();
                this.Tendered.SelectAll();
                return;
            }

            // With no percent entered, only the raw total is rounded. Otherwise the total after
            // the current discount is rounded using the true flag.
            if (Privemex.Framework.Extensions.ToDouble(this.DiscountPercent._Text) == 0)
            {
                TotalAfterDiscount._Text = Engines.Fix(Privemex.Framework.Extensions.ToDouble(this.Total._Text), Settings.SalesTotalRounding, false).ToString(IdeaSettings.NumberFormat);
            }
            else
            {
                TotalAfterDiscount._Text = Engines.Fix(Privemex.Framework.Extensions.ToDouble(this.Total._Text) - Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text), Settings.SalesTotalRounding, true).ToString(IdeaSettings.NumberFormat);
            }

            // The discount value is taken back from the rounded result, so total minus discount
            // matches TotalAfterDiscount exactly.
            this.DiscountValue._Text = (Privemex.Framework.Extensions.ToDouble(this.Total._Text) - Privemex.Framework.Extensions.ToDouble(this.TotalAfterDiscount._Text)).ToString(IdeaSettings.NumberFormat);
            this.DiscountValue.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));

            Tendered.Focus();
            Tendered.SelectAll();
        }

        /// <summary>
        /// Sets which controls are visible for the customer type and wires up the discount and
        /// change handlers. The handlers that use posRef are added here, after posRef has been
        /// assigned, and not in the constructor.
        /// </summary>
        private void PosCashIn_Loaded(object sender, RoutedEventArgs e)
        {
            // With a separate cashier for cash customers, or for collect-from-branch orders, no
            // cash is taken here, so the tendered and change fields are hidden.
            if ((Settings.SeparateCashier && posRef._CustomerType == CustomerType.Cash) || posRef._CustomerCollectFromBranch == true)
            {
                Tendered.Visibility = System.Windows.Visibility.Collapsed;
                Remains.Visibility = System.Windows.Visibility.Collapsed;
                this.Remains.Visibility = Visibility.Collapsed;
            }

            // Card payment is not offered with a separate cashier, for delivery orders or for
            // branch collection. The F5 handler also checks that this button is visible.
            if (Settings.SeparateCashier == true || posRef._CustomerType == CustomerType.HomeDelivery || posRef._CustomerType == CustomerType.CallcenterDelivery || posRef._CustomerCollectFromBranch == true)
            {
                this.CardsButton.Visibility = System.Windows.Visibility.Hidden;
                this.CardsKeyLabel.Visibility = System.Windows.Visibility.Hidden;
            }

            // Editing the percent works out the value again as total × percent / 100, then
            // recalculates. Example: total 200 at 5 gives a discount value of 10.
            DiscountPercent._TextChanged += delegate(string text)
              {
                  DiscountValue._Text = (double.Parse(Total._Text) * double.Parse(DiscountPercent._Text) / 100).ToString(IdeaSettings.NumberFormat);
                  Calculate();
              };

            // Leaving the value field works out the percent again, to five decimals, so a typed
            // amount and the percent stay consistent. A zero total gives 0.00 instead of a
            // division by zero.
            DiscountValue.LostFocus += delegate(object s2, RoutedEventArgs e2)
            {
                if (Privemex.Framework.Extensions.ToDouble(this.Total._Text) == 0)
                {
                    DiscountPercent._Text = "0.00";
                }
                else
                {
                    DiscountPercent._Text = (Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) / Privemex.Framework.Extensions.ToDouble(this.Total._Text) * 100).ToString("0.00000");
                }
            };
            // The change is the amount tendered minus the amount due after rewards. It is negative
            // while too little has been tendered.
            Tendered._TextChanged += delegate(string s)
              {
                  Remains._Text = (double.Parse(Tendered._Text) - double.Parse(AfterRewards._Text)).ToString(IdeaSettings.NumberFormat);
              };
            // A delivery person can be chosen only for delivery orders, and only when that feature
            // is turned on in Settings.
            if (posRef._CustomerType == CustomerType.HomeDelivery || posRef._CustomerType == CustomerType.CallcenterDelivery)
            {
                if (Settings.DeliveryBoysEnabled)
                {
                    DeliveryBoyFrame.Visibility = Visibility.Visible;
                }
            }
            Tendered.Focus();
        }

        /// <summary>
        /// Keyboard shortcuts: F2 toggles the discount panel, F3 rounds through FixTheChange, F4
        /// applies the default discount, F5 opens card payment and F8 saves.
        /// </summary>
        private void PosCashIn_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // While the discount grid is disabled, every shortcut is ignored, F8 included.
            if (!DiscountGrid.IsEnabled)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.F2:
                    // F2, F3, F4 and the discount button all apply the same permission check: an
                    // admin or a permitted user may discount anything, but others may only
                    // discount sales that have a customer.
                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanGiveDiscountForNonCustomerSales && posRef._Customer == null)
                    {
                        msg.MessageBox(TranslateExtension.Translate("notAllowedDiscountNonCustomerSales"), IdeaMessage.DialogIcons.attention);
                        return;
                    }
                    this.DiscountButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;

                case Key.F3:
                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanGiveDiscountForNonCustomerSales && posRef._Customer == null)
                    {
                        msg.MessageBox(TranslateExtension.Translate("notAllowedDiscountNonCustomerSales"), IdeaMessage.DialogIcons.attention);
                        return;
                    }
                    FixTheChange();
                    break;

                case Key.F4:
                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanGiveDiscountForNonCustomerSales && posRef._Customer == null)
                    {
                        msg.MessageBox(TranslateExtension.Translate("notAllowedDiscountNonCustomerSales"), IdeaMessage.DialogIcons.attention);
                        return;
                    }
                    // Applies Settings.DefaultDiscount to the total and rounds the result. The
                    // discount value is whatever the rounding leaves. Example: total 100 at 10%
                    // gives Fix(90, rounding, true). If that returns 90, the discount is 10.
                    double tmpAfterDiscount = Engines.Fix(double.Parse(Total._Text) - double.Parse(Total._Text) * Settings.DefaultDiscount / 100.0, Settings.SalesTotalRounding, true);
                    DiscountValue._Text = (double.Parse(Total._Text) - tmpAfterDiscount).ToString(IdeaSettings.NumberFormat);
                    // Setting the percent fires its text-changed handler, which works out the
                    // value again from this percent and calls Calculate.
                    DiscountPercent._Text = (double.Parse(DiscountValue._Text) / double.Parse(Total._Text) * 100).ToString("0.00000");
                    DiscountGrid.Visibility = Visibility.Visible;
                    break;
                case Key.F5:
                    if (Settings.SeparateCashier == true || this.CardsButton.Visibility != Visibility.Visible)
                    {
                        return;
                    }

                    this.CardsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case Key.F8:
                    // F8 runs the same path as clicking Save, with all of its checks.
                    SaveButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
            }
        }

        /// <summary>
        /// Toggles the discount panel. Closing it resets the percent and value to 0.00, and the
        /// percent handler then recalculates the totals without a discount.
        /// </summary>
        private void DiscountButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanGiveDiscountForNonCustomerSales && posRef._Customer == null)
            {
                msg.MessageBox(TranslateExtension.Translate("notAllowedDiscountNonCustomerSales"), IdeaMessage.DialogIcons.attention);
                return;
            }

            if (DiscountGrid.Visibility == Visibility.Collapsed)
            {
                DiscountGrid.Visibility = Visibility.Visible;
                DiscountPercent.Focus();
            }
            else
            {
                DiscountPercent._Text = DiscountValue._Text = "0.00";
                DiscountGrid.Visibility = Visibility.Collapsed;

                Tendered.SelectAll();
                Tendered.Focus();
            }
        }
        /// <summary>
        /// Confirms a cash payment. Each failed check shows a message or resets a field and
        /// returns, leaving the window open. Only when every check passes are the values written
        /// into posRef and the ticket saved.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // For delivery orders the charge may not be lower than the minimum held in
            // posRef._DeliveryCharge. It is restored to that minimum and the totals are worked out
            // again.
            if (Privemex.Framework.Extensions.ToDouble(this.DeliveryCharge._Text) < posRef._DeliveryCharge)
            {
                if (posRef._CustomerType == CustomerType.HomeDelivery || posRef._CustomerType == CustomerType.CallcenterDelivery)
                {
                    msg.MessageBox(TranslateExtension.Translate("deliveryChargeIsLessThanMinimumAllowed") + "\n" + posRef._DeliveryCharge + " " + Settings.CurrencySymbol,
                        IdeaMessage.DialogIcons.attention);
                    this.DeliveryCharge._Text = Math.Max(posRef._DeliveryCharge, posRef._DeliveryCharge).ToString();
                    DeliveryCharge.Visibility = Visibility.Visible;
                    Calculate();
                    Tendered.Focus();
                    return;
                }
            }

            // Brings DiscountPercent into line with a value that may have been typed without
            // leaving the field, before the limits are checked.
            DiscountValue.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent, this.DiscountValue));
            // Discount limits apply only to sales with a non-zero undiscounted total, so returns
            // skip them.
            if (posRef._TotalNoDiscount != 0 && posRef._Type == SalesTypeEnum.Sales)
            {
                //validate discount wrt max discount
                double discountPercent = 0;
                if (posRef._TotalNoDiscount - posRef._OfferTotal != 0)
                {
                    // Offer items and their discounts are left out of the percentage. Example:
                    // line discounts 20, offer discount 5, this discount 10, undiscounted total
                    // 200 and offer total 50 give (20−5+10)/150×100 ≈ 16.67%.
                    discountPercent = (posRef._DiscountOnItems - posRef._OfferDiscount + Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text)) / (posRef._TotalNoDiscount - posRef._OfferTotal) * 100;
                }
                // Walk-in sales are capped at Settings.MaximumDiscount.
                if (posRef._Customer == null)
                {
                    if (discountPercent > Settings.MaximumDiscount)
                    {
                        new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString("0.00") + "%", IdeaMessage.DialogIcons.attention);
                        return;
                    }
                }
                else
                {
                    // When offers are present, a customer may not be given more than their own
                    // discount percent.
                    if (Privemex.Framework.Extensions.ToDouble(this.DiscountPercent._Text) > posRef._CustomerDiscount)
                    {
                        if (posRef._OfferTotal > 0)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                            return;
                        }
                    }
                    // Reads the first entry of the customer's Calculations list, so that list must
                    // not be empty here.
                    double finalMaxDiscount = Math.Max(posRef._Customer.Calculations[0].LocalLineDiscount, posRef._Customer.Calculations[0].ImportedLineDiscount);
                    // The cap is the largest of the line discounts, the system maximum and the
                    // customer discount, plus 0.5% of itself. Example: a largest value of 10 gives
                    // 10.05.
                    finalMaxDiscount = Math.Max(Math.Max(finalMaxDiscount, Settings.MaximumDiscount), posRef._CustomerDiscount) * 1.005;

                    if (Privemex.Framework.Extensions.ToDouble(this.DiscountPercent._Text) > posRef._CustomerDiscount && posRef._CustomerDiscount != 0)
                    {
                        if (discountPercent > finalMaxDiscount)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                            return;
                        }
                    }
                    // A customer with no discount of their own is always checked against the
                    // combined cap.
                    if (posRef._CustomerDiscount == 0)
                    {
                        if (discountPercent > finalMaxDiscount)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                            return;
                        }
                    }
                }

                // Checks the absolute amount against posRef._MaximumAllowedDiscount. The message
                // shows the percent still allowed, which is (maximum − line discounts) /
                // undiscounted total × 100.
                if (posRef._DiscountOnItems - posRef._OfferDiscount + Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) > posRef._MaximumAllowedDiscount)
                {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("exceedingAllowedDiscount") + "\n" +
                                                 TranslateExtension.Translate("allowedDiscount") + ": " +
                                                 ((posRef._MaximumAllowedDiscount - posRef._DiscountOnItems) /
                                                  posRef._TotalNoDiscount * 100).ToString("0.00") + "%",
                                                 IdeaMessage.DialogIcons.attention);
                    return;
                }
                if ((posRef._OfferDiscount == 0) && (Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) > 0) && (Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) + posRef._DiscountOnItems > posRef._MaximumAllowedDiscount))
                {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("exceedingAllowedDiscount") + "\n" + 
                        TranslateExtension.Translate("allowedDiscount") + ": " + ((posRef._MaximumAllowedDiscount - posRef._DiscountOnItems) / posRef._TotalNoDiscount * 100).ToString("0.00") + "%", 
                        IdeaMessage.DialogIcons.attention);
                    return;
                }
            }

            // Too little tendered: the field is reset to the amount due and the save stops, so the
            // cashier has to confirm again.
            if (Privemex.Framework.Extensions.ToDouble(this.Tendered._Text) < Privemex.Framework.Extensions.ToDouble(this.AfterRewards._Text))
            {
                Tendered._Text = AfterRewards._Text;
                this.Tendered.SelectAll();
                return;
            }

            if (posRef._CustomerType == CustomerType.HomeDelivery || posRef._CustomerType == CustomerType.CallcenterDelivery || posRef._CustomerType == CustomerType.CallcenterBranchCollect)
            {
                if (posRef._Type == SalesTypeEnum.Return)
                {
                    // Delivery and call-centre returns need the tendered amount to match the
                    // amount due to two decimals.
                    if (Privemex.Framework.Extensions.ToDouble(this.Tendered._Text).ToString("0.00") != Privemex.Framework.Extensions.ToDouble(this.AfterRewards._Text).ToString("0.00"))
                    {
                        Tendered._Text = AfterRewards._Text;
                        Tendered.SelectAll();
                        return;
                    }
                }
            }

            if (posRef._CustomerType == CustomerType.HomeDelivery || posRef._CustomerType == CustomerType.CallcenterDelivery)
            {
                if (Settings.DeliveryBoysEnabled)
                {
                    // Only when delivery people are enabled must one be chosen before saving.
                    if (Engines.IsVaildated(DeliveryBoy, controlsValidationEnum.sString, DeliveryBoy, DeliveryBoy) == false)
                    {
                        return;
                    }
                }
            }

            posRef._DiscountOnTotal = Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text);
            // The sale total and the cash amount leave out the delivery charge, which is stored on
            // its own for delivery orders.
            posRef._Total = Privemex.Framework.Extensions.ToDouble(this.TotalAfterDiscount._Text) - Privemex.Framework.Extensions.ToDouble(this.DeliveryCharge._Text);
            posRef._paymentInCashAmount = Privemex.Framework.Extensions.ToDouble(this.TotalAfterDiscount._Text) - Privemex.Framework.Extensions.ToDouble(this.DeliveryCharge._Text);
            // posRef works out its own figures again from the new discount and total before the
            // tendered amount is recorded.
            posRef.Calculate(false);
            posRef._Tendered = double.Parse(Tendered._Text);
            if (posRef._CustomerType == CustomerType.HomeDelivery || posRef._CustomerType == CustomerType.CallcenterDelivery)
            {
                // For delivery orders the paid and cash amounts are taken from the change field.
                posRef._PaidByCustomer = Privemex.Framework.Extensions.ToDouble(this.Remains._Text);
                posRef._paymentInCashAmount = Privemex.Framework.Extensions.ToDouble(this.Remains._Text);
                posRef._DeliveryBoyID = DeliveryBoy._ID;
                // For returns the delivery charge is stored as negative.
                posRef._DeliveryCharge = (posRef._Type == SalesTypeEnum.Return ? -1 : 1) * Privemex.Framework.Extensions.ToDouble(this.DeliveryCharge._Text);
            }

            posRef._PaymentAccountID = Settings.ShiftCashUpdateInAccountNo;
            // The window closes before SaveTicket is called on the sale window.
            this.Close();
            posRef.SaveTicket();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hands the payment over to the card window after the same discount checks as Save, with
        /// one extra confirmation step. Unlike Save, it does not check the delivery charge or the
        /// delivery person.
        /// </summary>
        private void CardsButton_Click(object sender, RoutedEventArgs e)
        {
            PosCards cardsWindow = new PosCards();
            // As in Save, this syncs DiscountPercent before the checks read it.
            DiscountValue.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent, this.DiscountValue));
            if (posRef._TotalNoDiscount != 0 && posRef._Type == SalesTypeEnum.Sales)
            {
                //validate discount wrt max discount
                double discountPercent = (posRef._TotalNoDiscount - posRef._OfferTotal != 0) ? (posRef._DiscountOnItems - posRef._OfferDiscount + Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text)) / (posRef._TotalNoDiscount - posRef._OfferTotal) * 100 : 0;
                if (posRef._Customer == null)
                {
                    if (discountPercent > Settings.MaximumDiscount)
                    {
                        new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                        return;
                    }
                }
                else
                {
                    if (Privemex.Framework.Extensions.ToDouble(this.DiscountPercent._Text) > posRef._CustomerDiscount)
                    {
                        if (posRef._OfferTotal > 0)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                            return;
                        }
                    }
                    double finalMaxDiscount = Math.Max(posRef._Customer.Calculations[0].LocalLineDiscount, posRef._Customer.Calculations[0].ImportedLineDiscount);
                    finalMaxDiscount = Math.Max(Math.Max(finalMaxDiscount, Settings.MaximumDiscount), posRef._CustomerDiscount) * 1.005;

                    if (Privemex.Framework.Extensions.ToDouble(this.DiscountPercent._Text) > posRef._CustomerDiscount && posRef._CustomerDiscount != 0)
                    {
                        if (discountPercent > finalMaxDiscount)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                            return;
                        }
                    }
                    if (posRef._CustomerDiscount == 0)
                    {
                        if (discountPercent > finalMaxDiscount)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.attention);
                            return;
                        }
                    }
                }

                if (posRef._OfferDiscount == 0 && Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) > 0 && Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text) + posRef._DiscountOnItems > posRef._MaximumAllowedDiscount)
                {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("exceedingAllowedDiscount") + "\n" + TranslateExtension.Translate("allowedDiscount") + ": " + ((posRef._MaximumAllowedDiscount - posRef._DiscountOnItems) / posRef._TotalNoDiscount * 100).ToString("0.00") + "%",
                        IdeaMessage.DialogIcons.attention);
                    return;
                }
                // Above AllowedCashDiscount for cash customers, or AllowedDeliveryDiscount
                // otherwise, the cashier is asked to confirm. The prompt is shown only when the
                // limit is exceeded, and declining it cancels the handover.
                if ((posRef._DiscountOnItems - posRef._OfferDiscount + Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text)) / (posRef._TotalNoDiscount - posRef._OfferTotal) * 100 > ((posRef._CustomerType == CustomerType.Cash) ? Settings.AllowedCashDiscount : Settings.AllowedDeliveryDiscount) && new IdeaMessage().Confirm(TranslateExtension.Translate("exceedingAllowedDiscount") + "\n" + TranslateExtension.Translate("allowedDiscount") + ": " + ((posRef._CustomerType == CustomerType.Cash) ? Settings.AllowedCashDiscount : Settings.AllowedDeliveryDiscount).ToString() + "%", false) == false)
                {
                    return;
                }
            }

            // Tendering less than is due resets the field and stops, just as in Save.
            if (Privemex.Framework.Extensions.ToDouble(this.Tendered._Text) < Privemex.Framework.Extensions.ToDouble(this.AfterRewards._Text))
            {
                Tendered._Text = AfterRewards._Text;
                Tendered.SelectAll();
                return;
            }

            cardsWindow.posRef = this.posRef;
            cardsWindow._discount = Privemex.Framework.Extensions.ToDouble(this.DiscountValue._Text);
            // The amount to collect is the amount due after rewards, rounded to two decimals
            // through a string round-trip.
            cardsWindow._mustCollect = Privemex.Framework.Extensions.ToDouble(Privemex.Framework.Extensions.ToDouble(this.AfterRewards._Text).ToString("0.00"));
            // This window closes first. The card window then takes over the sale modally, using
            // the same posRef.
            this.Close();
            cardsWindow.ShowDialog();
        }
    }
}
