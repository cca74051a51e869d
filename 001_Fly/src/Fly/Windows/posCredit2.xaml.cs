/*
 * Finishes a credit sale or return. It shows the totals, takes the amount paid, an optional
 * sub-customer and an optional delivery charge, and keeps the customer's new debit up to date.
 * Every control change ends by calling CalculateNewDepit. Save writes the payment, delivery and
 * sub-customer values back into posRef and calls SaveTicket, while the cards button writes most of
 * the same values and then hands over to PosCards. Sub-customer details come from three batched
 * queries whose asynchronous result handler updates the shared fields _SubCustomerID and
 * _SubCustomerDeliveryChargeID and the controls through the dispatcher.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosCredit2.xaml
    /// </summary>
    public partial class PosCredit2 : IdeaWindow, iAcceptCustomer
    {
        /// <summary>
        /// Callers assign this, but only this window reads it. Most handlers dereference it without
        /// checking, so it must be set before the user can act. They read the sale's discounts,
        /// customer and type from it and write the payment fields back into it.
        /// </summary>
        internal Pos posRef { private get; set; }
        /// <summary>
        /// The base minimum the customer must pay. The current delivery charge is added on top of
        /// it to give CustomerMinimumPayment and Save's lower limit.
        /// </summary>
        internal double _MinimumPayment { get; set; }

        /// <summary>
        /// Set only when the sub-customer queries succeed. Save and the cards button copy it to
        /// posRef.
        /// </summary>
        internal int? _SubCustomerID { get; set; }
        /// <summary>
        /// Null means no charge has been chosen yet, and DeliverToCustomer_Checked then falls back
        /// to charge ID 1. It is kept when delivery is unchecked, so checking the box again
        /// restores the chosen charge.
        /// </summary>
        internal int? _SubCustomerDeliveryChargeID { get; set; }
        /// <summary>
        /// When true, the load handler focuses the sub-customer selector and Save refuses to
        /// continue until a sub-customer name is shown.
        /// </summary>
        internal Boolean _HaveSubCustomer { get; set; }
        readonly IdeaMessage msg = new IdeaMessage();

        public PosCredit2()
        {
            InitializeComponent();
            // Delivery starts off and hidden, with a zero charge. It only becomes visible after a
            // delivery customer that has an address is activated.
            DeliverToCustomer.IsChecked = false;
            DeliverToCustomer.Visibility = Visibility.Collapsed;
            DeliveryCharge._Text = "0.00";
            DeliveryCharge._DefaultValueIfNull = "0.00";

            // The selector lists the same Settings.DeliveryCharges table that every handler below
            // searches by ID.
            DeliveryChargeSelector._DataTableToUseOnTheFly = Settings.DeliveryCharges;
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.SeparateCashier)
            {
                CardsButton.Visibility = Visibility.Collapsed;
            }

            // Focus is queued at Loaded priority so it runs once the window's controls are ready
            // to take it.
            Engines.InvokeIfRequired(Dispatcher,(() =>
            {
                if (_HaveSubCustomer)
                {
                    SelectSubCustomer.Focus();
                }
                else
                {
                    Paid.Focus();
                }
            }), DispatcherPriority.Loaded);
        }

        private void PaidByCustomer__TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The text can change while posRef is still unassigned, and CalculateNewDepit reads
            // posRef._Type.
            if (posRef != null)
            {
                CalculateNewDepit();
            }
        }

        /// <summary>
        /// New debit = previous sales − customer balance + sign × (total + delivery − paid), where
        /// sign is −1 for returns. Example: 500 − 100 + (200 + 10 − 50) = 560 for a sale; the same
        /// figures for a return give 400 − 160 = 240.
        /// </summary>
        internal void CalculateNewDepit()
        {
            NewSalesTotal._Text = (
                    (PreviousSales._Text.ToDouble()) - (CustomerBalance._Text.ToDouble()) +
                    ((posRef._Type == SalesTypeEnum.Return ? -1 : 1) *
                     ((Total._Text.ToDouble()) + (DeliveryCharge._Text.ToDouble()) -
                      (Paid.Text.ToDouble())))
                )
                .ToString();
        }

        /// <summary>
        /// The checks run in order: discount limits, which apply only to sales with a nonzero
        /// undiscounted total; a required sub-customer; paid at least minimum plus delivery; and
        /// paid no more than total plus delivery unless the customer allows it. Each failed check
        /// returns before posRef is touched.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (posRef._TotalNoDiscount != 0 && posRef._Type == SalesTypeEnum.Sales)
            {
                // Discount percent = ((item discount − offer discount) + total discount) /
                // (undiscounted total − offer total) × 100. Example: ((30 − 10) + 20) / (500 −
                // 100) × 100 = 10%. This hard block applies only to customers with no own
                // discount, no line discounts and no permission to exceed.
                if (!posRef._Customer.Calculations[0].CanExceedDiscount && posRef._CustomerDiscount == 0 &&
                    (posRef._Customer.Calculations[0].LocalLineDiscount == 0) &&
                    (posRef._Customer.Calculations[0].ImportedLineDiscount == 0) &&
                    (((posRef._DiscountOnItems - posRef._OfferDiscount) + posRef._DiscountOnTotal) /
                     (posRef._TotalNoDiscount - posRef._OfferTotal) * 100) >
                    Math.Max(Settings.MaximumDiscount, posRef._CustomerDiscount))
                {
                    new IdeaMessage().MessageBox(
                        "salesMaxDiscountExceeded".Translate() + "\n" +
                        Math.Max(Settings.MaximumDiscount, posRef._CustomerDiscount) + "%", 10);
                    return;
                }

                // A second, softer limit: going above AllowedCreditDiscount only asks for
                // confirmation, and saving continues if the user agrees.
                if ((((posRef._DiscountOnItems - posRef._OfferDiscount) + posRef._DiscountOnTotal) /
                     (posRef._TotalNoDiscount - posRef._OfferTotal) * 100) > Settings.AllowedCreditDiscount &&
                    !new IdeaMessage().Confirm("exceedingAllowedDiscount".Translate() + "\n" +
                                               "allowedDiscount".Translate() + ": " +
                                               Settings.AllowedCreditDiscount + "%", false))
                {
                    return;
                }
            }

            if (_HaveSubCustomer && (SubCustomer._Text.Length == 0))
            {
                SelectSubCustomer.Focus();
                msg.MessageBox("mustSelectSubCustomer".Translate(), 10);
                return;
            }

            // The minimum is formatted with NumberFormat and parsed back, so the comparison uses
            // the rounded value the user sees. When Paid is too low it is reset to minimum plus
            // delivery.
            if (Paid.Text.ToDouble() < _MinimumPayment.ToString(IdeaSettings.NumberFormat).ToDouble() + DeliveryCharge._Text.ToDouble())
            {
                this._ShakeWindow();
                
                Paid.Text = (_MinimumPayment + DeliveryCharge._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
                Paid._DefaultValueIfNull = Paid.Text;
                Paid.Focus();
                return;
            }

            // Overpaying is blocked only for customers without CanExceedBalancePaymentInSales.
            // Paid is then reset to minimum plus delivery rather than to the total.
            if (!posRef._Customer.Calculations[0].CanExceedBalancePaymentInSales && Paid.Text.ToDouble() > Total._Text.ToDouble() + DeliveryCharge._Text.ToDouble())
            {
                this._ShakeWindow();

                Paid.Text = (_MinimumPayment + DeliveryCharge._Text.ToDouble()).ToString("0.00");
                Paid._DefaultValueIfNull = Paid.Text;
                Paid.Focus();
                msg.MessageBox("notAllowedExceedBalancePaymentInSales".Translate(), 10);
                return;
            }
           
            posRef._SubCustomerID = _SubCustomerID;
            // The delivery fields are cleared first, so that an unchecked box leaves posRef with
            // no charge even if one was set before.
            posRef._DeliveryCharge = 0;
            posRef._DeliveryChargeID = null;
            if (DeliverToCustomer.IsChecked == true)
            {
                posRef._DeliveryCharge = DeliveryCharge._Text.ToDouble();
                posRef._DeliveryChargeID = _SubCustomerDeliveryChargeID;
            }

            // _PaidByCustomer takes the sign of the sale type and is negative for returns, while
            // the cash amount stays positive.
            posRef._PaidByCustomer = Paid.Text.ToDouble() * (posRef._Type == SalesTypeEnum.Return ? -1 : 1);
            posRef._paymentInCashAmount = Paid.Text.ToDouble();
            posRef._NewDepit = NewSalesTotal._Text.ToDouble();

            // If SaveTicket returns false, the window stays open so the user can adjust the values
            // and try again.
            if (posRef.SaveTicket())
            {
                Close();
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Applies the same discount checks as Save. The minimum check compares against
        /// CustomerMinimumPayment, which already includes delivery. There is no sub-customer or
        /// overpayment check, and the cash amount is not written here.
        /// </summary>
        private void CardsButton_Click(object sender, RoutedEventArgs e)
        {
            PosCards poscards = new PosCards();

            if (posRef._TotalNoDiscount != 0 && posRef._Type == SalesTypeEnum.Sales)
            {
                if (!posRef._Customer.Calculations[0].CanExceedDiscount && posRef._CustomerDiscount == 0 &&
                    (posRef._Customer.Calculations[0].LocalLineDiscount == 0) &&
                    (posRef._Customer.Calculations[0].ImportedLineDiscount == 0) &&
                    (((posRef._DiscountOnItems - posRef._OfferDiscount) + posRef._DiscountOnTotal) /
                     (posRef._TotalNoDiscount - posRef._OfferTotal) * 100) >
                    Math.Max(Settings.MaximumDiscount, posRef._CustomerDiscount))
                {
                    new IdeaMessage().MessageBox(
                        "salesMaxDiscountExceeded".Translate() + "\n" +
                        Math.Max(Settings.MaximumDiscount, posRef._CustomerDiscount) + "%", 10);
                    return;
                }

                if ((((posRef._DiscountOnItems - posRef._OfferDiscount) + posRef._DiscountOnTotal) /
                     (posRef._TotalNoDiscount - posRef._OfferTotal) * 100) > Settings.AllowedCreditDiscount &&
                    !new IdeaMessage().Confirm("exceedingAllowedDiscount".Translate() + "\n" +
                                               "allowedDiscount".Translate() + ": " +
                                               Settings.AllowedCreditDiscount + "%", false))
                {
                    return;
                }
            }

            if (Paid.Text.ToDouble() < CustomerMinimumPayment._Text.ToDouble())
            {
                this._ShakeWindow();

                Paid.Text = CustomerMinimumPayment._Text;
                Paid._DefaultValueIfNull = Paid.Text;
                Paid.Focus();
                return;
            }

            posRef._PaidByCustomer = Paid.Text.ToDouble() * (posRef._Type == SalesTypeEnum.Return ? -1 : 1);
            posRef._NewDepit = NewSalesTotal._Text.ToDouble();

            posRef._SubCustomerID = _SubCustomerID;
            if (DeliverToCustomer.IsChecked == true)
            {
                posRef._DeliveryCharge = DeliveryCharge._Text.ToDouble();
                posRef._DeliveryChargeID = _SubCustomerDeliveryChargeID;
            }

            poscards.posRef = posRef;
            poscards._discount = posRef._DiscountOnTotal;
            // Formatting with "0.00" and parsing back rounds the amount to collect to two
            // decimals.
            poscards._mustCollect = Paid.Text.ToDouble().ToString("0.00").ToDouble();

            // This window closes before PosCards opens modally, so the card window alone completes
            // the sale.
            Close();
            poscards.ShowDialog();
        }

        private void SelectSubCustomer_Click(object sender, RoutedEventArgs e)
        {
            // The finder receives this window as _ref. _ActivateCustomer is this window's
            // iAcceptCustomer member that loads the chosen sub-customer.
            CustomerFindByTel fndCstTel = new CustomerFindByTel {_ref = this};
            fndCstTel.ShowDialog();
        }

        /// <summary>
        /// Queues three queries on one connection and runs them together. Their results arrive in
        /// the handler as Gets[0] for addresses, Gets[1] for telephones and Gets[2] for the
        /// customer row, in the order they were added. If the connection cannot be opened, nothing
        /// changes.
        /// </summary>
        public void _ActivateCustomer(int CustomerId, CustomerType customerType)
        {
            IdeaBulkSql CustomerDetailSearch = new IdeaBulkSql(true);

            if (CustomerDetailSearch.OpenConnection(false))
            {
                // Isnull maps a missing charge to ID 1. The check further down treats 1 as "no
                // specific charge", so such an address preselects nothing.
                CustomerDetailSearch.Get(
                    string.Format(
                        "Select Building, Street, District, Floor, Appartment, ExtraAddressInformation, City, " +
                        "Isnull(DeliveryChargeID, 1) DeliveryChargeID From CustomersAddresses Where CustomerID={0}",
                        CustomerId));
                CustomerDetailSearch.Get(
                    string.Format("Select Tel From CustomersTelephones Where CustomerID={0}", CustomerId));
                // The cached customer loader SQL is extended with " AND Id=…", so it must already
                // end in a condition that AND can follow.
                CustomerDetailSearch.Get(CacheHandler.CacheIdentifiers["customersLoader"] +
                                         string.Format(" AND Id={0}", CustomerId));

                CustomerDetailSearch.Results += ((s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        _SubCustomerID = CustomerId;
                        // Cleared so that a charge from a previously activated sub-customer cannot
                        // carry over.
                        _SubCustomerDeliveryChargeID = null;

                        var customerTels = "";
                        foreach (DataRow row in e1.Result.Gets[1].Table.Rows)
                        {
                            customerTels += string.Format("{0}\n", row["Tel"]);
                        }

                        if (customerTels.Length > 0)
                        {
                            customerTels = customerTels.Substring(0, customerTels.Length - 1);
                        }

                        // A customer who is not a delivery customer, or who has no address, falls
                        // back to charge ID 1, and delivery is hidden and zeroed.
                        if (!e1.Result.Gets[2].Table.Rows[0]["IsDeliveryCustomer"].ToBool() ||
                            e1.Result.Gets[0].Table.Rows.Count == 0)
                        {
                            _SubCustomerDeliveryChargeID = 1;

                            Engines.InvokeIfRequired(Dispatcher, (() =>
                            {
                                DeliverToCustomer.IsChecked = false;
                                DeliverToCustomer.Visibility = Visibility.Collapsed;
                                DeliveryCharge._Text = "0.00";
                                DeliveryCharge._DefaultValueIfNull = "0.00";
                            }));
                        }

                        // Control updates are marshalled to the UI thread because the result
                        // handler may run elsewhere. Only the first address row is used.
                        Engines.InvokeIfRequired(Dispatcher, (() =>
                        {
                            SubCustomer._Text = e1.Result.Gets[2].Table.Rows[0]["Name"].ToString();
                            if (e1.Result.Gets[2].Table.Rows[0]["IsDeliveryCustomer"].ToBool() &&
                                e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                DeliverToCustomer.Visibility = Visibility.Visible;
                                DataRow rw = e1.Result.Gets[0].Table.Rows[0];
                                // Only IDs above 1 preselect a charge. Because the ID was nulled
                                // above, the inner null check passes here. Example: an address
                                // with charge 3 that exists in DeliveryCharges fills the selector,
                                // sets Paid to minimum plus charge and recalculates the debit.
                                if (rw["DeliveryChargeID"].ToInt() > 1)
                                {
                                    DataRow[] foundRows1 = Settings.DeliveryCharges.Select(string.Format("ID={0}",
                                        rw["DeliveryChargeID"].ToInt()));
                                    if (foundRows1.Length != 0)
                                    {
                                        if (_SubCustomerDeliveryChargeID == null)
                                        {
                                            _SubCustomerDeliveryChargeID = foundRows1[0]["ID"].ToInt();
                                            DataRow[] foundRows = Settings.DeliveryCharges.Select(string.Format("ID={0}",
                                                _SubCustomerDeliveryChargeID));

                                            if (foundRows.Any())
                                            {
                                                DeliveryChargeSelector._ID = foundRows[0]["ID"].ToInt();
                                                DeliveryChargeSelector._Text = foundRows[0]["Name"].ToString();
                                                var value = foundRows[0]["Value"].ToDouble();

                                                // With VAT enabled, the charge becomes value + value
                                                // × VatPercent / 100. Example: 20 with 14% gives
                                                // 22.8.
                                                DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ?
                                                    ((value * Vat.VatPercent / 100) + value).ToString(IdeaSettings.NumberFormat) : value.ToString(IdeaSettings.NumberFormat);
                                                CustomerMinimumPayment._Text = (_MinimumPayment +
                                                                                DeliveryCharge._Text.ToDouble()).ToString(
                                                    "0.00");
                                                Paid.Text = CustomerMinimumPayment._Text;
                                                Paid._DefaultValueIfNull = Paid.Text;
                                                CalculateNewDepit();
                                                // The box is only ticked after the window has
                                                // loaded. During earlier activation its state is
                                                // left as it is.
                                                if (IsLoaded)
                                                {
                                                    DeliverToCustomer.IsChecked = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // If no specific charge was assigned but delivery is already
                                // ticked, this reapplies the default charge through the Checked
                                // handler.
                                if (_SubCustomerDeliveryChargeID == null && DeliverToCustomer.IsChecked == true)
                                {
                                    DeliverToCustomer_Checked(null, null);
                                }

                                // Builds a three-line address: building and street with district,
                                // then floor and apartment, then the extra information.
                                DeliveryAddress._Text = string.Format(
                                    "{0} {1} {2} {3} - {4}\n{5} {6} - {7} {8}\n{9}",
                                    "no.".Translate(),
                                    rw["Building"],
                                    "street".Translate(),
                                    rw["Street"],
                                    rw["District"],
                                    "floor".Translate(),
                                    rw["Floor"],
                                    "appartment".Translate(),
                                    rw["Appartment"],
                                    rw["ExtraAddressInformation"]);
                            }
                            Paid.Focus();
                        }));
                    }
                    else
                    {
                        // On a failed query the error is shown and the sub-customer fields keep
                        // their reset values.
                        MessageBox.Show(e1.Result.LastErrorMessage);
                    }
                });

                CustomerDetailSearch.Execute();
            }
        }

        /// <summary>
        /// A manual pick replaces the chosen charge ID and recalculates the charge, minimum, Paid
        /// and debit. An ID that is not in the table changes nothing.
        /// </summary>
        private void DeliveryChargeSelector__OnAfterSelect(int SelectedID)
        {
            DataRow[] foundRows = Settings.DeliveryCharges.Select(string.Format("ID={0}", SelectedID));
            if (foundRows.Length != 0)
            {
                _SubCustomerDeliveryChargeID = foundRows[0]["ID"].ToInt();
                var value = foundRows[0]["Value"].ToDouble();

                DeliveryChargeSelector._ID = foundRows[0]["ID"].ToInt();
                DeliveryChargeSelector._Text = foundRows[0]["Name"].ToString();
                DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ?
                    ((value * Vat.VatPercent / 100) + value).ToString(IdeaSettings.NumberFormat) : value.ToString(IdeaSettings.NumberFormat);
                CustomerMinimumPayment._Text = (_MinimumPayment + DeliveryCharge._Text.ToDouble()).ToString("0.00");
                Paid.Text = CustomerMinimumPayment._Text;
                Paid._DefaultValueIfNull = Paid.Text;
                CalculateNewDepit();
                Paid.Focus();
            }
        }

        /// <summary>
        /// Uses the chosen charge ID, or ID 1 when none is chosen. If that row is missing from
        /// DeliveryCharges, nothing is updated.
        /// </summary>
        private void DeliverToCustomer_Checked(object sender, RoutedEventArgs e)
        {
            DataRow[] foundRows = Settings.DeliveryCharges.Select(string.Format("ID={0}", 1));
            if (_SubCustomerDeliveryChargeID != null)
                foundRows = Settings.DeliveryCharges.Select(string.Format("ID={0}", _SubCustomerDeliveryChargeID));

            if (foundRows.Any())
            {
                if (_SubCustomerDeliveryChargeID == null)
                {
                    _SubCustomerDeliveryChargeID = 1;
                }

                var value = foundRows[0]["Value"].ToDouble();

                DeliveryChargeSelector._ID = foundRows[0]["ID"].ToInt();
                DeliveryChargeSelector._Text = foundRows[0]["Name"].ToString();
                DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ?
                    ((value * Vat.VatPercent / 100) + value).ToString(IdeaSettings.NumberFormat) : value.ToString(IdeaSettings.NumberFormat);
                DeliveryCharge._DefaultValueIfNull = "0";
                CustomerMinimumPayment._Text = (_MinimumPayment +
                                                DeliveryCharge._Text.ToDouble()).ToString("0.00");
                Paid.Text = CustomerMinimumPayment._Text;
                Paid._DefaultValueIfNull = Paid.Text;
                CalculateNewDepit();
                Paid.Focus();
            }
        }

        /// <summary>
        /// Zeroes the charge and returns the minimum and Paid to _MinimumPayment.
        /// _SubCustomerDeliveryChargeID is left as it is.
        /// </summary>
        private void DeliverToCustomer_Unchecked(object sender, RoutedEventArgs e)
        {
            DeliveryCharge._Text = "0.00";
            DeliveryCharge._DefaultValueIfNull = "0.00";
            CustomerMinimumPayment._Text = (_MinimumPayment).ToString("0.00");
            Paid.Text = CustomerMinimumPayment._Text;
            Paid._DefaultValueIfNull = Paid.Text;
            CalculateNewDepit();
            Paid.Focus();
        }

        /// <summary>
        /// Any edit of the charge overwrites Paid with the new minimum, discarding whatever amount
        /// was typed before.
        /// </summary>
        private void DeliveryCharge__TextChanged(string NewText)
        {
            CustomerMinimumPayment._Text = (_MinimumPayment + DeliveryCharge._Text.ToDouble()).ToString("0.00");
            Paid.Text = CustomerMinimumPayment._Text;
            Paid._DefaultValueIfNull = Paid.Text;
            CalculateNewDepit();
        }

        /// <summary>
        /// Opens an empty customer form with delivery off and the discount, branch and rewards
        /// sections hidden. The form's result is not applied here, so the new customer must still
        /// be chosen through SelectSubCustomer.
        /// </summary>
        private void AddNewSubCustomer_Click(object sender, RoutedEventArgs e)
        {
            CustomerData customerData = new CustomerData();
            customerData.IsDeliveryCustomer.IsChecked = false;
            customerData.DiscountsPanel.Visibility = Visibility.Collapsed;
            customerData.OwnerBranch.Visibility = Visibility.Collapsed;
            customerData.IsRewardsEnabled.Visibility = Visibility.Collapsed;
            customerData.ShowDialog();
        }
    }
}
