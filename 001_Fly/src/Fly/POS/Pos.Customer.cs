/*
 * Chooses, clears and edits the sale's customer in the POS window, and lets part of the sale be
 * paid from loyalty rewards. _ActivateCustomer and _ClearCustomer both reset the reward and offer
 * state, set each grid row's discount for the new customer, then call CalculateOffers and
 * Calculate so the totals follow. RedeemableSales batches two queries for redeemable past sales
 * and open vouchers. RewardsBalance_Click shows their sums, and VoucherPayment_Click takes
 * vouchers and then sales in order while they fit under the ticket total, filling
 * rewardsCanPayAmount, consumedVouchers and consumedSales.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    public partial class Pos : IdeaMdiChild, iAcceptCustomer, IPosWindow
    {
        #region " Functions "

        private void open_Click(object sender, RoutedEventArgs e)
        {
            Window wnd = new PosOptions();
            wnd.Owner = App.Current.MainWindow;
            wnd.ShowDialog();
        }

        /// <summary>
        /// F2, F3 and F4 press the find, new and credit-customer buttons by raising their Click
        /// events; F6 is marked handled with no action, and F5 is left for other handlers.
        /// </summary>
        private void IdeaMdiChild_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F5:
                    break;
                case System.Windows.Input.Key.F6:
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.F2:
                    e.Handled = true;
                    FindCustomer.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case System.Windows.Input.Key.F3:
                    e.Handled = true;
                    NewCustomer.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                case System.Windows.Input.Key.F4:
                    e.Handled = true;
                    FindCreditCustomer.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the window to a cash sale with no customer: customer, call-centre and reward
        /// fields are zeroed, the delivery charge goes back to the branch default, and rows with a
        /// barcode get a line discount of 0.
        /// </summary>
        private void _ClearCustomer()
        {
            this._Customer = null;
            this._CustomerID = 0;
            this._CustomerDiscount = 0;
            this._CustomerType = CustomerType.Cash;
            this._Fees = 0.0;
            this._CallcenterOfficerID = 0;
            this._CallcenterTicketID = 0;
            this._CallcenterOrderTotal = 0.0;
            this._CustomerCollectFromBranch = null;
            // _DeliveryCharge stays 0 when the default ID matches no row in DeliveryCharges.
            this._DeliveryChargeID = Settings.BranchCurrent.DefaultDeliveryChargeID;
            this._DeliveryCharge = 0.0;
            DataRow[] deliveryCharges = Settings.DeliveryCharges.Select($"ID={this._DeliveryChargeID}");
            if (deliveryCharges.Length > 0)
            {
                this._DeliveryCharge = deliveryCharges[0]["Value"].ToDouble();
            }
            this._Memo = "";
            this.Customer._Text = "";
            this.SalesGrid._MoveTextBox(this.SalesGrid._SelectedRow, 0);
            this.SalesGrid.Focus();
            rewardsCanPayAmount = 0;
            consumedVouchers.Clear();
            consumedSales.Clear();
            RewardsPayment._Text = "0";
            RewardsPayment.Visibility = Visibility.Hidden;
            RewardsBalanceButton.Visibility = Visibility.Hidden;
            VoucherPaymentButton.Visibility = Visibility.Hidden;
            for (int i = 0; i < this.SalesGrid._Rows; i++)
            {
                if (this.SalesGrid._GetCellValue(i, "Barcode").Length > 0)
                {
                    this.SalesGrid._SetCellValue(i, "Discount", "0", DisableRowValueChanged: true);
                }
                // Offer links are cleared on every row, barcode or not, so CalculateOffers below
                // starts from scratch.
                this.SalesGrid._SetCellValue(i, "OfferID", "", false);
            }
            this.Offer.Tag = (-1);
            this.Offer._Text = "";
            this._OfferTotal = 0;
            this._OfferDiscount = 0;
            this.lastRowWithOffer = -1;
            this.CalculateOffers();
            // Offers are recalculated before the totals, so Calculate works from the cleared offer
            // state.
            this.Calculate(RecalculateDiscountOnTotal: true);
            this.CustomerSelectedPanel.Visibility = Visibility.Hidden;
            this.NoCustomerPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// When the ID is unknown, or a credit customer from another branch has
        /// OnlyUseInOwnerBranch set, the method returns early and only shows the no-customer panel;
        /// the customer fields keep their previous values.
        /// </summary>
        public void _ActivateCustomer(int CustomerId, CustomerType customerType)
        {
            Customers.CustomerClass c;
            if (Customers.TryGetCustomer(CustomerId, out c) == false)
            {
                this.NoCustomerPanel.Visibility = Visibility.Visible;
                this.CustomerSelectedPanel.Visibility = Visibility.Hidden;
                return;
            }
            if (c != null && (customerType == CustomerType.Credit || customerType == CustomerType.CreditInsurance) &&
                c.BranchId != Settings.BranchCurrent.ID && c.OnlyUseInOwnerBranch)
            {
                this.NoCustomerPanel.Visibility = Visibility.Visible;
                this.CustomerSelectedPanel.Visibility = Visibility.Hidden;
                msg.MessageBox(TranslateExtension.Translate("customerNotBelongToThisBranch"), 10);
                return;
            }
            this._Customer = c;
            this._CustomerID = CustomerId;
            this._InsuranceCustomer = this._Customer.IsInsurance;
            // Discount and fee terms come from Calculations[0], so a customer is expected to have
            // at least one calculation entry.
            this._CustomerDiscount = this._Customer.Calculations[0].Discount;
            this._CustomerType = customerType;
            this._Fees = this._Customer.Calculations[0].CreditAddOnFees;
            this.Customer._Text = this._Customer.Name;
            this.SalesGrid._MoveTextBox(this.SalesGrid._SelectedRow, 0); //do not remove or else, when selecting a row in grid and then selecting a customer, the new data filled in new price calculation will not be applied to the row, we have to call the move function in order to put focus on other text box (for example name text box) and the fill the new value
            this.SalesGrid.Focus();

            rewardsCanPayAmount = 0;
            consumedVouchers.Clear();
            consumedSales.Clear();
            RewardsPayment._Text = "0";
            // The delivery charge changes only for customers with an address: it starts from the
            // branch default, and the first address's charge wins when its ID is found.
            if (this._Customer.Addresses.Count > 0)
            {
                // A default ID above the row count is reset to 1 and written back to the branch
                // settings; the row is then picked by position, so ID 3 reads Rows[2].
                if (Settings.BranchCurrent.DefaultDeliveryChargeID > Settings.DeliveryCharges.Rows.Count)
                    Settings.BranchCurrent.DefaultDeliveryChargeID = 1;
                this._DeliveryChargeID = Settings.BranchCurrent.DefaultDeliveryChargeID;
                this._DeliveryCharge = Settings.DeliveryCharges.Rows[Settings.BranchCurrent.DefaultDeliveryChargeID - 1]["Value"].ToDouble();
                if (this._Customer.Addresses[0].DeliveryChargeId > 0)
                {
                    DataRow[] deliveryCharge = Settings.DeliveryCharges.Select($"ID={this._Customer.Addresses[0].DeliveryChargeId}");
                    if (deliveryCharge.Length > 0)
                    {
                        this._DeliveryChargeID = deliveryCharge[0]["ID"].ToInt();
                        this._DeliveryCharge = deliveryCharge[0]["Value"].ToDouble();
                    }
                }
            }
            // Reward controls appear only when reward tracking is on and the customer is
            // loyalty-enabled.
            if (Settings.EnableRewardTracking == true && this._Customer.IsLoyaltyEnabled == true)
            {
                RewardsPayment.Visibility = Visibility.Visible;
                RewardsBalanceButton.Visibility = Visibility.Visible;
                VoucherPaymentButton.Visibility = Visibility.Visible;
            }
            else
            {
                RewardsPayment.Visibility = Visibility.Hidden;
                RewardsBalanceButton.Visibility = Visibility.Hidden;
                VoucherPaymentButton.Visibility = Visibility.Hidden;
            }
            for (int i = 0; i < this.SalesGrid._Rows; i++)
            {
                this.SalesGrid._SetCellValue(i, "OfferID", "", false);
                ItemClass item;
                // Only rows whose barcode resolves to an item get a new discount; other rows keep
                // theirs.
                if (this.SalesGrid._GetCellValue(i, "Barcode").Length > 0 && ItemsLoader.TryGetItem(this.SalesGrid._GetCellValue(i, "Barcode"), false, out item, false, false, 0, false, false,false))
                {
                    double discountPercentage;
                    double relatedCategoryDiscount;
                    // Base rate is the imported or local line discount; a category entry for the
                    // item's category replaces it.
                    discountPercentage = item.IsImported == true ? this._Customer.Calculations[0].ImportedLineDiscount : this._Customer.Calculations[0].LocalLineDiscount;
                    if (this._Customer.Calculations[0].CategoriesDiscount != null && this._Customer.Calculations[0].CategoriesDiscount.TryGetValue(item.CategoryID, out relatedCategoryDiscount))
                        discountPercentage = relatedCategoryDiscount;
                    // Insurance customers get exactly the customer rate as both maximum and
                    // discount. Others get the item's own maximum, or the larger of the rate and
                    // Settings.MaximumDiscount when the item has none, and a discount of the rate
                    // capped by the item's maximum: rate 12 with item maximum 10 gives 10, and
                    // with no item maximum gives 12.
                    if (this._Customer.IsInsurance)
                        this.SalesGrid._SetCellValue(i, "MaximumAllowedDiscountPercent", discountPercentage.ToString(), DisableRowValueChanged: true);
                    else
                        this.SalesGrid._SetCellValue(i, "MaximumAllowedDiscountPercent",
                            (item.MaximumAllowedDiscount == null ? Math.Max(discountPercentage, Settings.MaximumDiscount) : item.MaximumAllowedDiscount).ToString(), DisableRowValueChanged: true);
                    if (this._InsuranceCustomer)
                        this.SalesGrid._SetCellValue(i, "Discount", discountPercentage.ToString(), DisableRowValueChanged: true);
                    else
                    {
                        this.SalesGrid._SetCellValue(i, "Discount",
                        Math.Min((item.MaximumAllowedDiscount == null ? 100d : item.MaximumAllowedDiscount).ToDouble(), discountPercentage).ToString(), DisableRowValueChanged: true);
                    }
                }
            }
            this.Offer.Tag = (-1);
            this.Offer._Text = "";
            this._OfferTotal = 0;
            this._OfferDiscount = 0;
            this.lastRowWithOffer = -1;
            this.CalculateOffers();
            // Same reset and recalculation as in _ClearCustomer, so offers are chosen again under
            // the new discounts.
            this.Calculate(RecalculateDiscountOnTotal: true);
            this.CustomerSelectedPanel.Visibility = Visibility.Visible;
            this.NoCustomerPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Balances are fetched on a please-wait worker, then shown on the dispatcher: points are
        /// the floored sum of sale totals, and the money value is vouchers plus floor(points × rate
        /// / 100), so 250.7 points at rate 10 with 20 in vouchers shows 250 points and 45.
        /// </summary>
        private void RewardsBalance_Click(object sender, RoutedEventArgs e)
        {
            SalesGrid.Focus();
            IdeaMessage msg = new IdeaMessage();
            DataTable vouchersDt = null;
            DataTable salesTotalDt = null;
            msg.PleasewaitShow((pw) =>
            {
                RedeemableSales(out salesTotalDt, out vouchersDt);
            }
            , (pw) =>
            {
                this.Dispatcher.InvokeIfRequired(() =>
                {
                    double total = salesTotalDt.AsEnumerable().Sum(x => x.Field<double>("Total"));
                    double vouchers = vouchersDt.AsEnumerable().Sum(x => x.Field<double>("Total"));
                    msg.MessageBox($"{TranslateExtension.Translate("pointsAvailable")} = {Math.Floor(total)}" +
                        $"{(vouchers > 0 ? $"\n{TranslateExtension.Translate("unclaimedVouchers")} = {vouchers}" : "")}" +
                        $"\n{TranslateExtension.Translate("currencyEquivalent")} = {vouchers + Math.Floor(total * Settings.RewardRedemptionPercentRate / 100)}", 120);
                    this.SalesGrid.Focus();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            , null);
        }

        /// <summary>
        /// Runs both queries in one batch and hands back their tables; if the connection or batch
        /// fails, both outputs are empty tables, so the callers' sums come to 0.
        /// </summary>
        private void RedeemableSales(out DataTable RedeemableSales, out DataTable Vouchers)
        {
            DataTable redeemableSalesDt = new DataTable();
            DataTable vouchersDt = new DataTable();
            IdeaBulkSql queries = new Privemex.Framework.IdeaBulkSql(true, false, false, "");
            if (queries.OpenConnection(false))
            {
                // Each row's total is subtotal minus discount minus the part paid by vouchers.
                // Tickets count when unredeemed, at least PurchaseMinimum or negative, and dated
                // between RewardExpirationInMonthes months and RewardBlockDays days before local
                // time, so very recent sales wait out the block period.
                queries.Get($"Select Id, Isnull(SubTotal-Discount-PaidByVouchers, 0) Total From PosTickets Where CustomerId={_CustomerID} And Redeemed=0 And (Total>={Settings.PurchaseMinimum} Or Total<0) And zTime Between DATEADD(month, {Settings.RewardExpirationInMonthes * -1}, '<LocalTime>') And DATEADD(day, {Settings.RewardBlockDays * -1}, '<LocalTime>') Order By ID ASC");
                // Vouchers must be active, unconsumed and not past RedeemBefore, and are taken
                // oldest ID first.
                queries.Get($"Select Id, Value Total From Vouchers Where CustomerId={_CustomerID} And Consumed=0 And RedeemBefore>=GetDate() And IsActive=1 Order By Id Asc");
                queries.Results += new ResultsEventHandler((s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        redeemableSalesDt = e1.Result.Gets[0].Table;
                        vouchersDt = e1.Result.Gets[1].Table;
                    }
                });
                queries.Execute();
            }
            RedeemableSales = redeemableSalesDt;
            Vouchers = vouchersDt;
        }

        private void VoucherPayment_Click(object sender, RoutedEventArgs e)
        {
            SalesGrid.Focus();
            // The reward payment is rebuilt from scratch on each click.
            rewardsCanPayAmount = 0;
            consumedSales.Clear();
            consumedVouchers.Clear();
            DataTable toRedeemDt;
            DataTable vouchersDt;
            double ticketTotal = TotalTextbox._Text.ToDouble();
            // A zero ticket total stops before any query is run.
            if (ticketTotal == 0)
            {
                msg.MessageBox("No items added to sales");
                return;
            }
            RedeemableSales(out toRedeemDt, out vouchersDt);
            if (toRedeemDt.AsEnumerable().Sum(x => x.Field<double>("Total")) +
                vouchersDt.AsEnumerable().Sum(x => x.Field<double>("Total")) == 0)
            {
                msg.MessageBox("No rewards points found");
                return;
            }
            // Vouchers are added at full value until the next one would take the amount past the
            // ticket total; the first one that does not fit ends the loop, even if a later,
            // smaller one would fit.
            foreach (DataRow dr in vouchersDt.Rows)
            {
                if (ticketTotal < rewardsCanPayAmount + dr["Total"].ToDouble())
                    break;
                rewardsCanPayAmount += dr["Total"].ToDouble();
                consumedVouchers.Add(dr["Id"].ToInt());
            }
            // Each sale then adds Total × rate / 100, checked on the floored sum: with ticket 100,
            // vouchers 60 and rate 10, sales of 300 and 200 add 30, then stop, because 60 + 30 +
            // 20 = 110.
            foreach (DataRow dr in toRedeemDt.Rows)
            {
                if (ticketTotal < Math.Floor(rewardsCanPayAmount + dr["Total"].ToDouble() * Settings.RewardRedemptionPercentRate / 100))
                    break;
                rewardsCanPayAmount += dr["Total"].ToDouble() * Settings.RewardRedemptionPercentRate / 100;
                consumedSales.Add(dr["Id"].ToInt());
            }
            // A floored amount of zero clears the selection and puts 0 back in RewardsPayment.
            if (Math.Floor(rewardsCanPayAmount) == 0)
            {
                msg.MessageBox("رصيد المكافآت لا يكفي او اجمالي هذه البيعة اقل من الرصيد المتاح");
                rewardsCanPayAmount = 0;
                consumedVouchers.Clear();
                consumedSales.Clear();
                RewardsPayment._Text = "0";
            }
            else
            {
                if (msg.Confirm($"سيتم استهلاك عدد {Math.Floor(rewardsCanPayAmount)} نقطة من نقاط المكافآت لسداد هذه البيعة", true) == true)
                {
                    SalesGrid.Focus();
                    // On confirmation the amount is floored before it is shown and totals are
                    // recalculated; if declined, rewardsCanPayAmount and both ID lists keep the
                    // values chosen above.
                    rewardsCanPayAmount = Math.Floor(rewardsCanPayAmount);
                    RewardsPayment._Text = rewardsCanPayAmount.ToString();
                    Calculate(true);
                }
            }
        }

        private void FindCustomer_Click(object sender, RoutedEventArgs e)
        {
            SalesGrid.Focus();
            Window wnd = new CustomerFindByTel() { _ref = this };
            wnd.ShowDialog();
        }

        private void NewCustomer_Click(object sender, RoutedEventArgs e)
        {
            SalesGrid.Focus();
            Window wnd = new CustomerData() { _ParentForNewCustomer = this };
            wnd.ShowDialog();
        }

        private void FindCreditCustomer_Click(object sender, RoutedEventArgs e)
        {
            SalesGrid.Focus();
            // The panel check shows whether _ActivateCustomer accepted the customer; _CustomerType
            // is set to Credit again only in that case.
            if (msg.Selector(Customers.CreditCustomersList, "CreditCustomers", out int custID, out string custName) == true)
            {
                this.NoCustomerPanel.Visibility = Visibility.Hidden;
                this._ActivateCustomer(custID, CustomerType.Credit);
                if (this.CustomerSelectedPanel.Visibility == Visibility.Visible)
                    this._CustomerType = CustomerType.Credit;
            }
        }

        private void ClearCustomer_Click(object sender, RoutedEventArgs e)
        {
            this._ClearCustomer();
        }

        private void EditCustomer_Click(object sender, RoutedEventArgs e)
        {
            // Credit customers open the credit editor, which requires the creditCustomers menu
            // item to be enabled; all others open CustomerData.
            if (_CustomerType == CustomerType.Credit || _CustomerType == CustomerType.CreditInsurance)
            {
                if (((IdeaMdiParent)App.Current.MainWindow)._MenuItems["creditCustomers"].IsEnabled == false)//i.e. only new ticket user privilege
                {
                    SalesGrid.Focus();
                    msg.MessageBox(TranslateExtension.Translate("permissionNeeded"));
                    return;
                }
                CustomersCreditData wnd = new CustomersCreditData() { _Id = this._CustomerID };
                wnd._Load();
                wnd.ShowDialog();
            }
            else
            {
                CustomerData wnd = new CustomerData() { _Id = this._CustomerID, _ParentForNewCustomer = this };
                wnd._Load();
                wnd.ShowDialog();
            }
            // After the dialog closes, the customer is read again so an edited name shows;
            // discounts and the delivery charge are not recomputed here.
            if (Customers.TryGetCustomer(this._CustomerID, out Customers.CustomerClass customer))
            {
                this._Customer = customer;
                this.Customer._Text = this._Customer.Name;
            }
            this.SalesGrid._MoveTextBox(this.SalesGrid._SelectedRow, 0); //do not remove or else, when selecting a row in grid and then selecting a customer, the new data filled in new price calculation will not be applied to the row, we have to call the move function in order to put focus on other text box (for example name text box) and the fill the new value
            this.SalesGrid.Focus();
        }
    }
    #endregion
}
