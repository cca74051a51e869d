/*
 * Saves the ticket shown in the sales window. It first checks the customer, the branch, any
 * call-centre order and the cashier mode, and stops with a message on the first rule that fails.
 * It can then fetch e-receipt signing data and turn consumed reward sales into a voucher. Next it
 * queues one IdeaBulkSql batch: a PosTickets row shaped by customer type, linked call-centre and
 * signed-receipt rows, item rows, stock movements and cash or card postings. The batch is
 * committed behind a please-wait dialog, and its outcome is handled by OnTicketSaved, which
 * updates caches, prints and notifies, then resets or closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Privemex.Framework;
using static Privemex.Framework.BulkSqlResult;
using Newtonsoft.Json;
using static Privemex.Framework.TranslateExtension;

namespace Fly {
    public partial class Pos : iAcceptCustomer, IPosWindow {
        /// <summary>
        /// Validation runs first, in a fixed order, and each failed rule returns false after
        /// showing a message. Only the credit check for a missing customer ID also resets the
        /// ticket; the others leave the grid untouched so the user can correct it. Once the main
        /// connection opens, the method returns the value of correct without waiting on the
        /// database. The success or failure of the batch is handled later in OnTicketSaved, not in
        /// the return value.
        /// </summary>
        public bool SaveTicket() {
            // When the setting makes a customer mandatory, a ticket with no selected customer is
            // refused before any other work is done.
            if (Settings.MustSelectCustomersInSales && this._Customer == null) {
                msg.MessageBox(TranslateExtension.Translate("mustSelectCustomersInSales"), 10);
                return false;
            }
            // The branch rule applies only to credit and credit-insurance sales with a selected
            // customer. Cash sales to the same customer pass regardless of branch.
            if (this._Customer != null && (this._CustomerType == CustomerType.Credit || this._CustomerType == CustomerType.CreditInsurance)) {
                int? customerBranchId = this._Customer.BranchId;
                // A customer flagged OnlyUseInOwnerBranch is accepted only when BranchId has a
                // value equal to the current branch ID. For example, BranchId 3 at branch 5 is
                // refused, and so is a null BranchId.
                if (!(customerBranchId.HasValue && customerBranchId.Value == Settings.BranchCurrent.ID) && this._Customer.OnlyUseInOwnerBranch) {
                    msg.MessageBox(TranslateExtension.Translate("customerNotBelongToThisBranch"), 10);
                    return false;
                }
            }
            // The total is derived as subtotal plus the VAT read from the textbox, minus the
            // discount on the total. For example, 100 + 14 − 10 gives 104. The delivery charge is
            // not included here; it is added separately where needed, as in the call-centre
            // comparison below.
            this._Total = this._SubTotal + this.VatTotalTextbox._Text.ToDouble() - this._DiscountOnTotal;
            // A ticket loaded from a call-centre order must match that order exactly, in both
            // directions, before it can be saved.
            if (this._CallcenterTicketID != 0) {
                // Holds the distinct item IDs of the grid rows that are filled in. The reverse
                // check below uses it to find ordered items that are missing from the grid.
                List<int> gridItemIds = new List<int>();
                for (int index = 0; index < this.SalesGrid._Rows; ++index) {
                    // A row with an empty Total cell counts as blank and is skipped. Every grid
                    // pass in this method uses the same test, so blank rows never reach the
                    // database.
                    if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(index, "Total"))) {
                        if (!gridItemIds.Contains(this.SalesGrid._GetCellValue(index, "ItemID").ToInt()))
                            gridItemIds.Add(this.SalesGrid._GetCellValue(index, "ItemID").ToInt());
                        // Every item in the grid must be one of the ordered items. The first extra
                        // item is reported with its ID and name, and the save stops.
                        if (!this._OrderItems.Contains(this.SalesGrid._GetCellValue(index, "ItemID").ToInt())) {
                            msg.MessageBox(TranslateExtension.Translate("theItem") + "\n" + this.SalesGrid._GetCellValue(index, "ItemID") + " - " + this.SalesGrid._GetCellValue(index, "ItemName") + "\n" + TranslateExtension.Translate("wasNotFoundInTheSentOrder"), 10);
                            return false;
                        }
                    }
                }
                // Every ordered item must also appear in the grid. An ordered ID is reported only
                // if ItemsLoader can resolve it, because the message needs the item's name;
                // unresolvable IDs pass this check.
                foreach (int itemId in this._OrderItems) {
                    ItemClass item;
                    if (!gridItemIds.Contains(itemId) && ItemsLoader.TryGetItem(itemId.ToString(), false, out item, false, false, 0, false, false, false)) {
                        msg.MessageBox(string.Format("{0}\n{1} - {2}\n{3}", TranslateExtension.Translate("theItem"), itemId, item.Name, TranslateExtension.Translate("wasOrderedButNotFound")), 10);
                        return false;
                    }
                }
                // Both sides are rounded to two decimals by formatting and parsing again before
                // comparing. For example, an order total of 115.004 becomes 115.00 and matches a
                // ticket total of 104 plus a delivery charge of 11.
                if (this._CallcenterOrderTotal.ToString("0.00").ToDouble() != (this._Total + this._DeliveryCharge).ToString("0.00").ToDouble()) {
                    msg.MessageBox(TranslateExtension.Translate("callcenterOrderTotalNotMatched") ?? "", 10);
                    return false;
                }
            }
            // Separate-cashier mode and offline mode cannot be combined. The check sits before any
            // database work.
            if (Settings.SeparateCashier && IdeaSettings.OfflineMode) {
                msg.MessageBox("can not use offline mode with Separate Cashier", 10);
                return false;
            }
            // A credit ticket without a customer ID is refused and the ticket is reset, so the
            // entered lines are lost.
            if (this._CustomerType == CustomerType.Credit || this._CustomerType == CustomerType.CreditInsurance) {
                if (this._CustomerID == 0) {
                    msg.MessageBox("Error Saving Sales", 10);
                    this.ResetTicket();
                    return false;
                }
            }
            // When no e-receipt is produced, the empty strings below are still written into the
            // ReceiptCode and ReceiptUUID columns. signingDate keeps the logical time.
            string eReceiptUUID = "";
            string eReceiptSigned = "";
            string InvoiceCode = "";
            DateTime signingDate = IdeaSettings.LogicalTime;
            // Because && binds tighter than ||, Cash and HomeDelivery qualify with no setting.
            // CallcenterBranchCollect, CallcenterDelivery, Credit and CreditInsurance each need
            // their own EReceipt setting. Signing also needs the EReceiptEG claim and a sale, not
            // a return. The same condition is repeated where the signed receipt row is queued, so
            // the two must change together.
            if (this._CustomerType == CustomerType.Cash || this._CustomerType == CustomerType.CallcenterBranchCollect && Settings.EReceiptForCashSales || this._CustomerType == CustomerType.HomeDelivery || this._CustomerType == CustomerType.CallcenterDelivery && Settings.EReceiptForDeliverySales || this._CustomerType == CustomerType.Credit && Settings.EReceiptForCreditSales || this._CustomerType == CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales)
                if (Settings.CloudUserClaims.EReceiptEG && this._Type == SalesTypeEnum.Sales)
                    this.geteReceiptJSON(out eReceiptUUID, out eReceiptSigned, out InvoiceCode, out signingDate);
            // voucherId stays 0 unless the reward voucher insert reports success; a zero leaves
            // the voucher out of usedVouchers.
            long voucherId = 0L;
            string usedVouchers = "";
            bool correct = true;
            // Rewards are redeemed only for cash and home-delivery tickets that have both an
            // amount the rewards can pay and at least one consumed earlier sale.
            if (this.rewardsCanPayAmount > 0.0 && this.consumedSales.Count > 0 && (this._CustomerType == CustomerType.Cash || this._CustomerType == CustomerType.HomeDelivery)) {
                // The voucher uses its own batch, separate from the ticket batch, so the voucher
                // ID can be known before the ticket row that lists it is built.
                IdeaBulkSql vBulk = new IdeaBulkSql(true, false, true, "", null);
                if (vBulk.OpenConnection(false)) {
                    // Inserts a voucher that is already marked consumed (Consumed=1) by this
                    // ticket's GUID. It has a random 15-character code, the reward amount as its
                    // value, and an expiry set RewardExpirationInMonthes months ahead. The
                    // <LocalTime> token is a placeholder in the SQL text, not SQL syntax.
                    vBulk.Exec("Insert Into Vouchers (Guid, VoucherCode, CustomerId, VoucherType, Value, CreationTime, CreationCloudLogin, CreationUserLogin, RedeemBefore, Consumed, ConsumedInSaleGuid, ConsumptionTime, ConsumptionBranchId, DateModified) Values (NewID(), '" + Engines.GetRandomString(15) + "', " + this._CustomerID + ", 0, " + this.rewardsCanPayAmount + ", '<LocalTime>', '" + EscapeSqlText(IdeaSettings.CloudUser.Login) + "', '" + EscapeSqlText(Users.CurrentUser.Name) + "', " + "DATEADD(month, " + Settings.RewardExpirationInMonthes + ", '<LocalTime>'), 1, '" + this._TicketGUID + "', '<LocalTime>', " + Settings.BranchCurrent.ID + ", '<LocalTime>')", "", "");
                    // Queued with Then after the voucher insert, so <LastInsertedID> can refer to
                    // that insert. All consumed sales are flagged as redeemed against the new
                    // voucher in one IN list.
                    vBulk.Then("Update PosTickets Set Redeemed=1, RedemptionVoucherId=<LastInsertedID> Where Id In (" + string.Join(",", this.consumedSales.ToArray()) + ")");
                    msg.PleasewaitShow(pleasewait => {
                        // the voucher made of the redeemed sales pays this ticket: its ID joins the used vouchers below
                        vBulk.Results += (s1, e1) => {
                            // The voucher is the first Exec of this batch, so Execs[0] carries its
                            // new ID. On failure the handler leaves voucherId at 0.
                            if (e1.Result.IsSuccessful)
                                voucherId = e1.Result.Execs[0].LastInsertedID;
                        };
                        // Sends the voucher batch and the redemption update together inside the
                        // please-wait action.
                        vBulk.Execute();
                    }, n => { }, null, "", false, false, 100);
                }
            }
            // Builds the comma list stored in PaidUsingVouchers. For example, consumed vouchers 12
            // and 15 plus a new voucher 40 give "12,15,40"; with no consumed vouchers it is just
            // "40".
            if (this.consumedVouchers.Count > 0)
                usedVouchers = string.Join(",", this.consumedVouchers.ToArray());
            if (voucherId != 0L)
                usedVouchers += string.Format("{0}{1}", this.consumedVouchers.Count > 0 ? "," : "", voucherId);
            // Opens the main batch, tagged "PosSave". If the connection cannot be opened, the
            // method returns false at the end without queuing anything.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true, "PosSave", null);
            if (bulk.OpenConnection(true)) {
                // Default type for credit tickets: CreditInsurance when the customer is an
                // insurance customer, otherwise Credit. The credit case below may override it, and
                // the credit payment posting reads the final value.
                int ticketCustomerType = this._InsuranceCustomer ? (int)CustomerType.CreditInsurance : (int)CustomerType.Credit;
                // Each case queues the single PosTickets insert as the first Exec of the batch.
                // Every later Then statement and the receipt printing rely on that row being
                // first. Amounts are multiplied by 1 for sales and −1 for returns; for example, a
                // return with subtotal 50 stores −50. SalesReturn is 1 for a sale and 2 for a
                // return.
                switch (this._CustomerType) {
                    case CustomerType.Cash:
                    case CustomerType.CallcenterBranchCollect:
                        // Collect-from-branch path: the row is written with CustomerType 8,
                        // PaidByCustomer and xPaid 0 and Collected 0, plus the call-centre,
                        // channel, delivery-charge and collected-from-branch columns.
                        if (this._CustomerCollectFromBranch.GetValueOrDefault() == true && this._CustomerCollectFromBranch.HasValue) {
                            // Optional values become SQL literals: a pin of −1 becomes null and a
                            // customer ID of 0 becomes an empty string literal. Call-centre IDs of
                            // 0 and missing nullable IDs become Null.
                            string pin = this.pinNumber == -1 ? "null" : this.pinNumber.ToString();
                            string customerId = this._CustomerID != 0 ? this._CustomerID.ToString() : "''";
                            // The offer ID is taken from the Offer control's Tag only when the
                            // control shows text; otherwise null is written.
                            string offerId = this.Offer._Text.Length != 0 ? this.Offer.Tag.ToString() : "null";
                            string callcenterOrderId = this._CallcenterTicketID != 0 ? this._CallcenterTicketID.ToString() : "Null";
                            string callcenterOfficerId = this._CallcenterOfficerID != 0 ? this._CallcenterOfficerID.ToString() : "Null";
                            string channelId = this._ChannelID.HasValue ? this._ChannelID.ToString() : "Null";
                            string deliveryChargeId = this._DeliveryChargeID.HasValue ? this._DeliveryChargeID.ToString() : "Null";
                            string collectedFromBranch = this._CustomerCollectFromBranch.HasValue ? (this._CustomerCollectFromBranch.Value ? "1" : "0") : "Null";
                            bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, CallcenterOrderID, CallcenterOfficerID, ChannelID, DeliveryChargeID, CustomerCollectedFromBranch) Values("
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._SubTotal) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnTotal) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.VatTotalTextbox._Text.ToDouble()) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._Total) + ", 0, 0, '"
                                + this._TicketGUID + "','<LocalTime>', '" + Settings.MachineName + "', 8, "
                                + (this._Type == SalesTypeEnum.Sales ? "1" : "2") + ", 0, " + Users.CurrentUser.Id + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnItems) + ", " + pin + ", '"
                                + EscapeSqlText(this._Memo) + "', " + Settings.DefaultStore + ", '<LocalTime>', " + customerId + ", "
                                + this.rewardsCanPayAmount + ", '" + usedVouchers + "', " + this._PaymentAccountID + ", "
                                + this._paymentCardID + ", " + this._paymentByCardAmount + ", <ServerCache>[CurrentShiftIDFor_"
                                + Settings.ShiftCashUpdateInAccountNo + "], " + offerId + ", '" + InvoiceCode + "', '" + eReceiptUUID + "', "
                                + callcenterOrderId + ", " + callcenterOfficerId + ", " + channelId + ", " + deliveryChargeId + ", " + collectedFromBranch + ")", "", "");
                        }
                        else {
                            // Ordinary cash path. Without a separate cashier, PaidByCustomer
                            // equals the signed total, the row is typed Cash and Collected is 1.
                            // With a separate cashier, PaidByCustomer is 0, the type is
                            // UncollectedSales and Collected is 0, leaving collection to the
                            // cashier.
                            string pin = this.pinNumber == -1 ? "null" : this.pinNumber.ToString();
                            string customerId = this._CustomerID != 0 ? this._CustomerID.ToString() : "''";
                            string offerId = this.Offer._Text.Length != 0 ? this.Offer.Tag.ToString() : "null";
                            string channelId = this._ChannelID.HasValue ? this._ChannelID.ToString() : "Null";
                            // xPaid stores the signed amount tendered, not the total. For example,
                            // a total of 104 paid with 200 stores PaidByCustomer 104 and xPaid
                            // 200.
                            bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID) Values("
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._SubTotal) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnTotal) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.VatTotalTextbox._Text.ToDouble()) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._Total) + ", "
                                + (Settings.SeparateCashier ? 0.0 : (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._Total) + ", "
                                + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._Tendered) + ", '"
                                + this._TicketGUID + "','<LocalTime>', '" + Settings.MachineName + "', " + (Settings.SeparateCashier ? (int)CustomerType.UncollectedSales : (int)CustomerType.Cash) + ", "
                                + (this._Type == SalesTypeEnum.Sales ? "1" : "2") + ", " + (Settings.SeparateCashier ? 0 : 1) + ", "
                                + Users.CurrentUser.Id + ", " + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnItems) + ", "
                                + pin + ", '" + EscapeSqlText(this._Memo) + "', " + Settings.DefaultStore + ", '<LocalTime>', " + customerId + ", "
                                + this.rewardsCanPayAmount + ", '" + usedVouchers + "', " + this._PaymentAccountID + ", "
                                + this._paymentCardID + ", " + this._paymentByCardAmount + ", <ServerCache>[CurrentShiftIDFor_"
                                + Settings.ShiftCashUpdateInAccountNo + "], " + offerId + ", '" + InvoiceCode + "', '" + eReceiptUUID + "', " + channelId + ")", "", "");
                        }
                        // All cash and branch-collect tickets end here with exactly one PosTickets
                        // insert queued.
                        break;
                    // Credit and insurance tickets record the new balance, sub-customer, delivery
                    // charge and call-centre links. The stored type may be re-chosen from the
                    // customer's settings and the order's origin.
                    case CustomerType.Credit:
                    case CustomerType.CreditInsurance: {
                        // When the customer's first Calculations entry says to handle sales as
                        // cash, the row is stored as Cash, or as UncollectedSales under a separate
                        // cashier. It becomes HomeDelivery if a delivery charge is set.
                        if (this._Customer.Calculations[0].HandleSalesAsCash.GetValueOrDefault()) {
                            ticketCustomerType = !Settings.SeparateCashier ? (int)CustomerType.Cash : (int)CustomerType.UncollectedSales;
                            if (this._DeliveryChargeID.HasValue)
                                ticketCustomerType = (int)CustomerType.HomeDelivery;
                        }
                        // Later assignments win. A call-centre order with a delivery charge
                        // becomes CallcenterDelivery. One without a delivery charge, or any ticket
                        // collected from the branch, becomes CallcenterBranchCollect, overriding
                        // the cash handling above.
                        if (this._DeliveryChargeID.HasValue && this._CallcenterTicketID > 0)
                            ticketCustomerType = (int)CustomerType.CallcenterDelivery;
                        if ((!this._DeliveryChargeID.HasValue && this._CallcenterTicketID > 0) || this._CustomerCollectFromBranch == true)
                            ticketCustomerType = (int)CustomerType.CallcenterBranchCollect;
                        string pin = this.pinNumber == -1 ? "null" : this.pinNumber.ToString();
                        string offerId = this.Offer._Text.Length != 0 ? this.Offer.Tag.ToString() : "null";
                        string subCustomerId = this._SubCustomerID.HasValue ? this._SubCustomerID.ToString() : "NULL";
                        string deliveryChargeId = this._DeliveryChargeID.HasValue ? this._DeliveryChargeID.ToString() : "Null";
                        // Delivered is Null only when there is neither a delivery charge nor a
                        // collect-from-branch value; otherwise it starts at 0.
                        string delivered = !this._DeliveryChargeID.HasValue && !this._CustomerCollectFromBranch.HasValue ? "Null" : "0";
                        string callcenterOrderId = this._CallcenterTicketID != 0 ? this._CallcenterTicketID.ToString() : "Null";
                        string callcenterOfficerId = this._CallcenterOfficerID != 0 ? this._CallcenterOfficerID.ToString() : "Null";
                        string channelId = this._ChannelID.HasValue ? this._ChannelID.ToString() : "Null";
                        string collectedFromBranch = this._CustomerCollectFromBranch.HasValue ? (this._CustomerCollectFromBranch.Value ? "1" : "0") : "Null";
                        // Total includes _Fees. PaidByCustomer and xPaid are the amount paid minus
                        // the delivery charge, or 0 under a separate cashier. CreditMustPay takes
                        // paid minus delivery in every mode; for example, 120 paid with a 20
                        // delivery charge gives 100. Collected is 1 only when the type resolved to
                        // Cash.
                        bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, NewBalance , ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, PaidByVouchers, xMemo, StoreId, zEndTime, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, SubCustomerID, DeliveryChargeValue, DeliveryChargeID, Delivered, CreditMustPay, CallcenterOrderID, CallcenterOfficerID, ChannelID, CustomerCollectedFromBranch) values("
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._SubTotal) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnTotal) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.VatTotalTextbox._Text.ToDouble()) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * (this._Total + this._Fees)) + ", "
                            + (Settings.SeparateCashier ? 0.0 : this._PaidByCustomer - this._DeliveryCharge) + ", "
                            + (Settings.SeparateCashier ? 0.0 : this._PaidByCustomer - this._DeliveryCharge) + ", '"
                            + this._TicketGUID + "'," + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._NewDepit) + ", '<LocalTime>', '"
                            + Settings.MachineName + "', " + ticketCustomerType + ", " + (this._Type == SalesTypeEnum.Sales ? "1" : "2") + ", "
                            + (ticketCustomerType == (int)CustomerType.Cash ? "1" : "0") + ", " + Users.CurrentUser.Id + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnItems) + ", " + pin + ", "
                            + this._CustomerID + ", " + this.rewardsCanPayAmount + ", '" + EscapeSqlText(this._Memo) + "', "
                            + Settings.DefaultStore + ", '<LocalTime>', " + this._PaymentAccountID + ", " + this._paymentCardID + ", "
                            + this._paymentByCardAmount + ", <ServerCache>[CurrentShiftIDFor_" + Settings.ShiftCashUpdateInAccountNo + "], "
                            + offerId + ", '" + InvoiceCode + "', '" + eReceiptUUID + "', " + subCustomerId + ", " + this._DeliveryCharge + ", "
                            + deliveryChargeId + ", " + delivered + ", " + (this._PaidByCustomer - this._DeliveryCharge) + ", "
                            + callcenterOrderId + ", " + callcenterOfficerId + ", " + channelId + ", " + collectedFromBranch + ")", "", "");
                        // Under a separate cashier, a paid credit ticket with no delivery charge,
                        // no collect-from-branch value and a type other than UncollectedSales adds
                        // an uncollected cashier row. The row carries the paid amount and the
                        // remaining balance and is linked to the ticket through <LastInsertedID>.
                        if (Settings.SeparateCashier && this._PaidByCustomer != 0.0) {
                            if (!this._DeliveryChargeID.HasValue) {
                                if (!this._CustomerCollectFromBranch.HasValue && ticketCustomerType != (int)CustomerType.UncollectedSales)
                                    bulk.Then("INSERT INTO PosSeparateCashierCredit (Amount, Collected, CustomerID, RemainOnAccount, TicketID, GUID, DateModified)" + string.Format("VALUES({0}, 0, {1}, {2}, <LastInsertedID>, '{3}', GetDate())", this._PaidByCustomer, this._CustomerID, this._NewDepit, this._TicketGUID));
                            }
                        }
                        // Credit tickets end here with the ticket row and at most one cashier row
                        // queued.
                        break;
                    }
                    // Delivery tickets store the negated payment as PaidByCustomer. For example, a
                    // sale with 30 paid stores −30, and a return with 30 paid stores 30. xPaid is
                    // 0, Delivered starts at 0, and the stored type depends only on whether a
                    // call-centre order is linked.
                    case CustomerType.HomeDelivery:
                    case CustomerType.CallcenterDelivery: {
                        string pin = this.pinNumber == -1 ? "null" : this.pinNumber.ToString();
                        string callcenterOrderId = this._CallcenterTicketID != 0 ? this._CallcenterTicketID.ToString() : "Null";
                        string callcenterOfficerId = this._CallcenterOfficerID != 0 ? this._CallcenterOfficerID.ToString() : "Null";
                        string offerId = this.Offer._Text.Length != 0 ? this.Offer.Tag.ToString() : "null";
                        string channelId = this._ChannelID.HasValue ? this._ChannelID.ToString() : "Null";
                        string deliveryChargeId = this._DeliveryChargeID.HasValue ? this._DeliveryChargeID.ToString() : "Null";
                        bulk.Exec("Insert into PosTickets (SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, DeliveryBoyID, PaidByVouchers, PaidUsingVouchers, CallcenterOrderID, CallcenterOfficerID, DeliveryChargeValue, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID, DeliveryChargeID, Delivered) values("
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._SubTotal) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnTotal) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.VatTotalTextbox._Text.ToDouble()) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._Total) + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * -this._PaidByCustomer) + ", 0, '"
                            + this._TicketGUID + "','<LocalTime>', '" + Settings.MachineName + "', " + (this._CallcenterTicketID == 0 ? (int)CustomerType.HomeDelivery : (int)CustomerType.CallcenterDelivery) + ", "
                            + (this._Type == SalesTypeEnum.Sales ? "1" : "2") + ", 0, " + Users.CurrentUser.Id + ", "
                            + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnItems) + ", " + pin + ", "
                            + this._CustomerID + ", '" + EscapeSqlText(this._Memo) + "', " + Settings.DefaultStore + ", '<LocalTime>', "
                            + this._DeliveryBoyID + ", " + this.rewardsCanPayAmount + ", '" + usedVouchers + "', "
                            + callcenterOrderId + ", " + callcenterOfficerId + ", " + this._DeliveryCharge + ", <ServerCache>[CurrentShiftIDFor_"
                            + Settings.ShiftCashUpdateInAccountNo + "], " + offerId + ", '" + InvoiceCode + "', '" + eReceiptUUID + "', "
                            + channelId + ", " + deliveryChargeId + ", 0)", "", "");
                        // Delivery tickets also record the delivery boy and the voucher columns,
                        // which the credit row does not.
                        break;
                    }
                    // A saved sale stores the sale name in subCustomer and the window's own
                    // CustomerType value. The string.Format placeholders map in order to the
                    // columns listed; PaidByCustomer is 0 under a separate cashier.
                    case CustomerType.SavedSales:
                        bulk.Exec("Insert into PosTickets (SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, subCustomer, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, ShiftID, OfferID, ReceiptCode, ReceiptUUID) " + string.Format("values({0}, {1}, {2}, {3}, {4}, 0, '{5}', '{6}', '<LocalTime>', '{7}', {8}, {9}, 0, {10}, {11}, {12}, {13}, '{14}', {15}, '<LocalTime>', <ServerCache>[CurrentShiftIDFor_{16}], {17}, '{18}', '{19}')", (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._SubTotal, (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnTotal, (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.VatTotalTextbox._Text.ToDouble(), (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._Total, Settings.SeparateCashier ? 0.0 : (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._PaidByCustomer, this._TicketGUID, EscapeSqlText(this._SaleName), Settings.MachineName, (int)this._CustomerType, this._Type == SalesTypeEnum.Sales ? "1" : "2", Users.CurrentUser.Id, (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._DiscountOnItems, this.pinNumber == -1 ? "null" : this.pinNumber.ToString(), this._CustomerID, EscapeSqlText(this._Memo), Settings.DefaultStore, Settings.ShiftCashUpdateInAccountNo, this.Offer._Text.Length == 0 ? "null" : this.Offer.Tag.ToString(), InvoiceCode, eReceiptUUID), "", "");
                        // Customer types with no case here queue no PosTickets insert.
                        break;
                }
                // A linked call-centre order is updated with the new ticket ID through
                // <LastInsertedID>, the ticket total without the delivery charge, and OrderStatus
                // 3.
                if (this._CallcenterTicketID != 0)
                    bulk.Then("Update CallCenterTickets Set SalesID=<LastInsertedID>, ActualSalesTotal=" + this._Total + ", OrderStatus=3 Where ID=" + this._CallcenterTicketID);
                // Uses the same eligibility test as the signing step above, so a signed receipt
                // row is queued exactly when signing data was requested. The signing date is
                // written with the invariant culture as year/month/day and 24-hour time.
                if ((this._CustomerType == CustomerType.Cash || this._CustomerType == CustomerType.CallcenterBranchCollect && Settings.EReceiptForCashSales || this._CustomerType == CustomerType.HomeDelivery || this._CustomerType == CustomerType.CallcenterDelivery && Settings.EReceiptForDeliverySales || this._CustomerType == CustomerType.Credit && Settings.EReceiptForCreditSales || this._CustomerType == CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales) && Settings.CloudUserClaims.EReceiptEG && this._Type == SalesTypeEnum.Sales)
                    bulk.Then("INSERT INTO PosTicketsSigned (TicketID, TaxAuthorityUUID, TicketSigned, IsReceipt, InvoiceCode, SigningDate) VALUES (<LastInsertedID>, '" + eReceiptUUID + "', '" + EscapeSqlText(eReceiptSigned) + "', 1, '" + InvoiceCode + "', '" + signingDate.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "')");
                // A comma-terminated list of item IDs whose Work rows are re-read after the commit
                // to refresh the local stock cache.
                string itemsIdForWork = "";
                // First pass over the grid: one PosItems row per filled line, plus ingredient rows
                // for recipe items, and last-sold stamps in ItemsWork.
                for (int index = 0; index < this.SalesGrid._Rows; ++index) {
                    if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(index, "Total"))) {
                        double itemCostPrice = this.SalesGrid._GetCellValue(index, "CostPrice").ToDouble();
                        bool recipeHandled = false;
                        List<RecipesClass> recipes;
                        // For a recipe item, the cost is rebuilt from its ingredients as CostPrice
                        // × (Packs + Units / Parts). For example, an ingredient costing 10 with
                        // Packs 1, Units 2 and Parts 4 adds 10 × 1.5 = 15. Each ingredient gets
                        // its own row with IsContent 1, and its quantities are scaled by the Packs
                        // cell of the sold line only.
                        if (Recipes.TryGetRecipe(this.SalesGrid._GetCellValue(index, "ItemID").ToInt(), out recipes)) {
                            itemCostPrice = 0.0;
                            foreach (RecipesClass recipesClass in recipes) {
                                itemCostPrice += recipesClass.CostPrice * (recipesClass.Packs + recipesClass.Units / recipesClass.Parts.ToDouble());
                                bulk.Then("Insert Into PosItems (TicketID, ItemID, Packs, Units, SalesPrice, IsContent, Cost, Discount, VatPercent, Parts) Values (<LastInsertedID>, " + recipesClass.RecipeItemID + ", " + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.SalesGrid._GetCellValue(index, "Packs").ToDouble() * recipesClass.Packs) + ", " + ((this._Type == SalesTypeEnum.Sales ? 1 : -1) * this.SalesGrid._GetCellValue(index, "Packs").ToInt() * recipesClass.Units) + ", " + recipesClass.SalesPrice + ", 1, " + recipesClass.CostPrice + ", 0, 0, " + recipesClass.Parts + ")");
                                bulk.Then("Update ItemsWork Set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " + (Settings.ReorderEnableViaSales ? ", ReOrderVisible=1, ReorderDifficult=0" : "") + ", DateModified='<LocalTime>' Where ItemID = " + recipesClass.RecipeItemID);
                            }
                            // If an ingredient has 0 units over 0 parts, 0/0 makes the cost NaN.
                            // The cost then falls back to 0.8 × the sales price; for example, 50
                            // gives 40. The computed cost is written back to the grid so the stock
                            // pass below uses the same value.
                            if (double.IsNaN(itemCostPrice))
                                itemCostPrice = this.SalesGrid._GetCellValue(index, "SalesPrice").ToDouble() * 0.8;
                            this.SalesGrid._SetCellValue(index, "CostPrice", itemCostPrice.ToString(), false);
                            recipeHandled = true;
                        }
                        // The same NaN fallback covers lines without a recipe whose CostPrice cell
                        // yields NaN.
                        if (double.IsNaN(itemCostPrice))
                            itemCostPrice = this.SalesGrid._GetCellValue(index, "SalesPrice").ToDouble() * 0.8;
                        // Every filled line, including recipe items, gets its own PosItems row
                        // with signed packs and units. Any expiry day is stored as the 28th of its
                        // month, and an empty expiry is written as an empty string. SalesPrice,
                        // Discount, VatPercent and Parts are inserted as the raw cell text.
                        bulk.Then("Insert Into PosItems (TicketID, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, ItemsOfferID) Values (<LastInsertedID>, " + this.SalesGrid._GetCellValue(index, "ItemID") + ", " + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.SalesGrid._GetCellValue(index, "Packs").ToDouble()).ToString() + ", " + ((this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this.SalesGrid._GetCellValue(index, "Units").ToDouble()).ToString() + ", '" + (this.SalesGrid._GetCellValue(index, "ExpiryDate").Length > 0 ? DateTime.Parse(this.SalesGrid._GetCellValue(index, "ExpiryDate")).ToString("yyyy/MM/28") : "") + "', " + this.SalesGrid._GetCellValue(index, "SalesPrice") + ", 0, " + itemCostPrice + ", " + this.SalesGrid._GetCellValue(index, "Discount") + ", 0, '', " + this.SalesGrid._GetCellValue(index, "VatPercent") + ", " + this.SalesGrid._GetCellValue(index, "Parts") + ", " + (this.SalesGrid._GetCellValue(index, "OfferID").Length == 0 ? "null" : this.SalesGrid._GetCellValue(index, "OfferID")) + ")");
                        // The reorder flags are set here only for lines without a recipe, because
                        // the ingredients of recipe lines already received them when their rows
                        // were queued.
                        bulk.Then("Update itemsWork set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " + (Settings.ReorderEnableViaSales && !recipeHandled ? ", ReOrderVisible=1, ReorderDifficult=0" : "") + ", DateModified='<LocalTime>' Where ItemID=" + this.SalesGrid._GetCellValue(index, "ItemID"));
                    }
                }
                // Second pass: stock movements through Functions.ItemWork, out of the default
                // store for sales and back in for returns.
                for (int index1 = 0; index1 < this.SalesGrid._Rows; ++index1) {
                    if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(index1, "Total"))) {
                        // The ServiceItem and Expirable cells must hold text that bool.Parse
                        // accepts. Service items are not workable, so they are left out of the
                        // stock-refresh list.
                        bool workable = !bool.Parse(this.SalesGrid._GetCellValue(index1, "ServiceItem"));
                        List<RecipesClass> RecipesClassList;
                        // For a recipe line, each ingredient moves stock and is added to the
                        // refresh list. workable is then cleared, so the sold item itself still
                        // gets an ItemWork call, flagged not workable, and is not added to the
                        // list.
                        if (Recipes.TryGetRecipe(this.SalesGrid._GetCellValue(index1, "ItemID").ToInt(), out RecipesClassList)) {
                            foreach (RecipesClass recipesClass in RecipesClassList) {
                                itemsIdForWork = itemsIdForWork + string.Format("{0},", recipesClass.RecipeItemID);
                                // For an expirable ingredient, the latest ExpiryDate among the
                                // cached Work rows for that item and store is used. A far-future
                                // default applies when no row matches or the top value is empty.
                                if (recipesClass.IsExpirable) {
                                    DateTime expiryDate = new DateTime(2099, 12, 31);
                                    DataRow[] dataRowArray = ItemsLoader.work.Select(string.Format("Item_ID={0} and StoreID={1}", recipesClass.RecipeItemID, Settings.DefaultStore));
                                    if (dataRowArray.Length != 0) {
                                        DataTable dataTable = dataRowArray.CopyToDataTable<DataRow>();
                                        DataView dataView = dataTable.DefaultView;
                                        dataView.Sort = "ExpiryDate DESC";
                                        DataTable table = dataView.ToTable();
                                        if (table.Rows[0]["ExpiryDate"].ToString().Length > 0)
                                            expiryDate = DateTime.Parse(table.Rows[0]["ExpiryDate"].ToString());
                                    }
                                    Functions.ItemWork(bulk, this._Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, recipesClass.RecipeItemID, this.SalesGrid._GetCellValue(index1, "Packs").ToInt() * recipesClass.Packs, this.SalesGrid._GetCellValue(index1, "Packs").ToInt() * recipesClass.Units, recipesClass.SalesPrice, recipesClass.CostPrice, this._Type == SalesTypeEnum.Sales ? ItemOperations.salesOfIngredients : ItemOperations.salesReturnOfIngredients, recipesClass.Parts, expiryDate, workable, this._CustomerID, this.pinNumber, -1, "");
                                }
                                else
                                    Functions.ItemWork(bulk, this._Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, recipesClass.RecipeItemID, this.SalesGrid._GetCellValue(index1, "Packs").ToInt() * recipesClass.Packs, this.SalesGrid._GetCellValue(index1, "Packs").ToInt() * recipesClass.Units, recipesClass.SalesPrice, recipesClass.CostPrice, this._Type == SalesTypeEnum.Sales ? ItemOperations.salesOfIngredients : ItemOperations.salesReturnOfIngredients, recipesClass.Parts, workable, this._CustomerID, this.pinNumber, -1);
                            }
                            workable = false;
                        }
                        if (workable)
                            itemsIdForWork += string.Format("{0},", this.SalesGrid._GetCellValue(index1, "ItemID").ToInt());
                        if (bool.Parse(this.SalesGrid._GetCellValue(index1, "Expirable")))
                            Functions.ItemWork(bulk, this._Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(this.SalesGrid._GetCellValue(index1, "ItemID")), int.Parse(this.SalesGrid._GetCellValue(index1, "Packs")), int.Parse(this.SalesGrid._GetCellValue(index1, "Units")), this.SalesGrid._GetCellValue(index1, "SalesPrice").ToDouble(), this.SalesGrid._GetCellValue(index1, "CostPrice").ToDouble(), this._Type == SalesTypeEnum.Sales ? ItemOperations.sales : ItemOperations.salesReturn, this.SalesGrid._GetCellValue(index1, "Parts").ToInt(), DateTime.Parse(this.SalesGrid._GetCellValue(index1, "ExpiryDate")), workable, this._CustomerID, this.pinNumber, -1, "");
                        else
                            Functions.ItemWork(bulk, this._Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(this.SalesGrid._GetCellValue(index1, "ItemID")), int.Parse(this.SalesGrid._GetCellValue(index1, "Packs")), int.Parse(this.SalesGrid._GetCellValue(index1, "Units")), this.SalesGrid._GetCellValue(index1, "SalesPrice").ToDouble(), this.SalesGrid._GetCellValue(index1, "CostPrice").ToDouble(), this._Type == SalesTypeEnum.Sales ? ItemOperations.sales : ItemOperations.salesReturn, this.SalesGrid._GetCellValue(index1, "Parts").ToInt(), workable, this._CustomerID, this.pinNumber, -1);
                    }
                }
                // Queues the cash and card postings. They receive the <FirstInsertedID> token
                // while the ticket row is the first Exec of the batch. Each posting passes the
                // combined discount on total and on items under the SalesDiscount operation.
                switch (this._CustomerType) {
                    case CustomerType.Cash:
                        // Cash postings are skipped entirely under a separate cashier. A
                        // collect-from-branch value of true also skips them, while null or false
                        // continues to the postings.
                        if (!Settings.SeparateCashier) {
                            bool? collectFromBranch = this._CustomerCollectFromBranch;
                            if (collectFromBranch.HasValue) {
                                if (!(collectFromBranch.GetValueOrDefault() == false & collectFromBranch.HasValue))
                                    break;
                            }
                            // Cash and card parts of the payment are posted separately, and a zero
                            // amount skips its posting. Sales post money in and returns post money
                            // out.
                            if (this._paymentInCashAmount != 0.0)
                                Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, this._paymentInCashAmount, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, this._CustomerID, this.pinNumber, null, this._Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>", this._DiscountOnTotal + this._DiscountOnItems, (int)CashOperations.SalesDiscount);
                            if (this._paymentByCardAmount != 0.0)
                                Functions.UpdateCards(bulk, this._paymentCardID, this._paymentByCardAmount, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, this._CustomerID, this.pinNumber, null, this._Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>");
                        }
                        break;
                    // Only plain Credit tickets that were paid are posted here, and only when
                    // there is no delivery charge and no separate cashier. CreditInsurance and the
                    // call-centre types post nothing in this switch.
                    case CustomerType.Credit:
                        if (!Settings.SeparateCashier && this._PaidByCustomer != 0.0) {
                            if (!this._DeliveryChargeID.HasValue) {
                                // The operation follows the stored ticket type. For example, a
                                // customer handled as cash without delivery is stored as Cash, so
                                // CashSalesPayment is posted instead of CreditSalesPayment.
                                int cashOperation = (int)CashOperations.CreditSalesPayment;
                                if (ticketCustomerType == (int)CustomerType.Cash || ticketCustomerType == (int)CustomerType.CallcenterBranchCollect)
                                    cashOperation = (int)CashOperations.CashSalesPayment;
                                if (ticketCustomerType == (int)CustomerType.HomeDelivery || ticketCustomerType == (int)CustomerType.CallcenterDelivery)
                                    cashOperation = (int)CashOperations.DeliverySalesPayment;
                                if (this._paymentInCashAmount != 0.0)
                                    Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, this._paymentInCashAmount, cashOperation, Users.CurrentUser.Id, this._CustomerID, this.pinNumber, null, this._Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>", this._DiscountOnTotal + this._DiscountOnItems, (int)CashOperations.SalesDiscount);
                                if (this._paymentByCardAmount != 0.0)
                                    Functions.UpdateCards(bulk, this._paymentCardID, this._paymentByCardAmount, cashOperation, Users.CurrentUser.Id, this._CustomerID, this.pinNumber, null, this._Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>");
                            }
                        }
                        break;
                    // Saved sales post the signed amount paid in cash, in for sales and out for
                    // returns.
                    case CustomerType.SavedSales:
                        if (this._PaidByCustomer != 0.0)
                            Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._PaidByCustomer, (int)CashOperations.SavedSalesPayment, Users.CurrentUser.Id, this._CustomerID, this.pinNumber, null, this._Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>", this._DiscountOnTotal + this._DiscountOnItems, (int)CashOperations.SalesDiscount);
                        break;
                    // Home-delivery sales post the signed payment with the direction reversed: Out
                    // for a sale and In for a return. This pairs with the negated PaidByCustomer
                    // stored on the ticket row.
                    case CustomerType.HomeDelivery:
                        if (this._PaidByCustomer != 0.0)
                            Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, (this._Type == SalesTypeEnum.Sales ? 1.0 : -1.0) * this._PaidByCustomer, (int)CashOperations.DeliverySalesPayment, Users.CurrentUser.Id, this._CustomerID, this.pinNumber, null, this._Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.Out : Functions.CashInOrOut.In, "<FirstInsertedID>", this._DiscountOnTotal + this._DiscountOnItems, (int)CashOperations.SalesDiscount);
                        break;
                }
                // In offline mode only a message is shown and the queued batch is never committed.
                if (IdeaSettings.OfflineMode)
                    MessageBox.Show("currently disabled");
                else
                    msg.PleasewaitShow(pleasewait => {
                        // The handler is attached before Commit and Execute so the batch results
                        // reach OnTicketSaved.
                        bulk.Results += OnTicketSaved;
                        bulk.Commit();
                        // The trailing comma is trimmed before use; for example, "12,15," becomes
                        // "12,15". The Work rows read here feed the stock cache refresh in
                        // OnTicketSaved.
                        if (itemsIdForWork.Length > 0)
                            bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                        // The batch is executed with a query for the ticket ID by GUID, tagged
                        // "unCollectedSales" only under a separate cashier.
                        bulk.Execute("Select ID From PosTickets WITH (NOLOCK) Where GUID='" + this._TicketGUID + "'", Settings.SeparateCashier ? "unCollectedSales" : "");
                    }, n => { }, null, "", false, false, 100);

                // after the save: the stock of the sold items, the call-centre order, the receipt, Roboost and RSD, then a new ticket
                void OnTicketSaved(object s6, ResultsEventArgs e6) {
                    // Batch results are handled on the window's dispatcher, because the handler
                    // touches the grid, the dialogs and the window itself.
                    Dispatcher.InvokeIfRequired(() => {
                    // On an aborted batch, the user is asked whether to clear the items. The
                    // message includes a call-centre note when an order is linked, and the
                    // question text is kept as written. Yes resets a sale or closes a return
                    // window. No assigns a fresh _TicketGUID, so the next save attempt is written
                    // under a new GUID.
                    if (e6.Result.Abort) {
                        string callCenterOrder = "";
                        if (_CallcenterTicketID != 0)
                            callCenterOrder = $"{Translate("callcenterOrderCanceledOrTransfered")}\n{Translate("or")}\n";
                        if (new IdeaMessage().Confirm($"{callCenterOrder}{Translate("bulkOperationExecutedBefore")}\nهل تود تصفير الأصناف؟", true)) {
                            if (_Type == SalesTypeEnum.Sales)
                                ResetTicket();
                            else Close();
                            return;
                        }
                        else _TicketGUID = Engines.GetGuid();
                    }

                    if (e6.Result.IsSuccessful) {
                        // Only a successful batch continues. The last Get table refreshes the
                        // local Work cache and is announced as JSON to the current branch login,
                        // so other instances receive the new stock.
                        if (itemsIdForWork.Length > 0 && e6.Result.Gets[e6.Result.Gets.Count - 1].Table.Rows.Count > 0) {
                            CacheHandler.UpdateWorkLoader(e6.Result.Gets[e6.Result.Gets.Count - 1].Table);
                            string workItems = JsonConvert.SerializeObject(e6.Result.Gets[e6.Result.Gets.Count - 1].Table) ?? "";
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + workItems, Settings.BranchCurrent.LoginName);
                        }

                        // A linked call-centre order triggers a cache refresh announced to "*".
                        // Any open order-notification child window is also closed.
                        if (_CallcenterTicketID != 0) {
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*");
                            if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(Translate("callCenterOrderNotify"), out IdeaMdiChild mdiChild))
                                mdiChild.Close();
                        }

                        // A receipt is printed when the setting for the ticket's group is on:
                        // cash-like, delivery or credit. The ticket ID comes from Execs[0] because
                        // the ticket row is the first Exec.
                        if ((Settings.ReceiptPrintingCashEnabled && (_CustomerType == CustomerType.Cash || _CustomerType == CustomerType.CallcenterBranchCollect || _CustomerType == CustomerType.UncollectedSales)) ||
                            (Settings.ReceiptPrintingDeliveryEnabled && (_CustomerType == CustomerType.HomeDelivery || _CustomerType == CustomerType.CallcenterDelivery)) ||
                            (Settings.ReceiptPrintingCreditEnabled && (_CustomerType == CustomerType.Credit || _CustomerType == CustomerType.CreditInsurance)))
                            Printing.SalesReceipt(e6.Result.Execs[0].LastInsertedID, Settings.SalesReceiptTemplate);

                        // The Roboost claim sends delivery tickets, and any ticket with both a
                        // delivery charge and a sub-customer, to the external endpoint. The
                        // sub-customer is preferred over the main customer.
                        if (Settings.CloudUserClaims.Roboost) {
                            if ((_CustomerType == CustomerType.HomeDelivery || _CustomerType == CustomerType.CallcenterDelivery) || (_DeliveryChargeID != null && _SubCustomerID != null)) {
                                // The ready time is the batch's local time with seconds set to 00
                                // and a literal "Z" appended.
                                string roboostReadyTime = e6.Result.LocalTime.ToString("yyyy-MM-ddTHH:mm:00Z");
                                int customerID = _SubCustomerID.HasValue ? _SubCustomerID.ToInt() : _CustomerID;

                                // A customer that cannot be found, or has no address, gets a
                                // message and nothing is posted. The rest of the handler still
                                // runs.
                                if (!Customers.TryGetCustomer(customerID, out Customers.CustomerClass selectedCustomer)) {
                                    msg.MessageBox($"{Translate("customerNotFound")}");
                                }
                                else if (selectedCustomer.Addresses.Count == 0) {
                                    msg.MessageBox($"{Translate("customerHasNoDeliveryAddress")}");
                                }
                                else {
                                // Phone numbers are joined with " - " and the trailing separator
                                // is cut, so two numbers give "first - second".
                                string telephones = "";
                                foreach (Customers.TelephoneClass item in selectedCustomer.Telephones) {
                                    telephones += $"{item.Tel} - ";
                                }
                                if (telephones.Length > 0)
                                    telephones = telephones.Substring(0, telephones.Length - 3);

                                // Order Items
                                string items = "", skills = "";
                                // The item lines are built as JSON by hand. Rows with an empty
                                // SalesPrice are skipped, and each quantity is Packs + Units /
                                // Parts; for example, 2 packs and 3 units of 6 parts give 2.5.
                                // Prices are parsed in the current culture and written
                                // invariantly, so the decimal separator is a point. Names
                                // containing "[SKILL]" are also sent as skills.
                                for (int i = 0; i < SalesGrid._Rows; i++) {
                                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "SalesPrice"))) {
                                        items += $"{{\"ProductID\": \"{SalesGrid._GetCellValue(i, "ItemID")}\", \"ProductName\": \"{Functions.JsonText(SalesGrid._GetCellValue(i, "ItemName"))}\", \"UnitPrice\": {double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")).ToString(CultureInfo.InvariantCulture)}, " +
                                            $"\"Quantity\": {(SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble()).ToString(CultureInfo.InvariantCulture)}, \"Note\": \"\", \"IsTopPriority\": false}},";
                                        if (SalesGrid._GetCellValue(i, "ItemName").IsRegexMatchExists(@"\[SKILL\]"))
                                            skills += $"{{\"Code\": \"{SalesGrid._GetCellValue(i, "ItemID")}\", \"Name\": \"{Functions.JsonText(SalesGrid._GetCellValue(i, "ItemName"))}\"}},";
                                    }
                                }
                                // The trailing commas are trimmed; an empty list stays empty and
                                // yields [] in the JSON.
                                if (items.Length > 0)
                                    items = items.Substring(0, items.Length - 1);
                                if (skills.Length > 0)
                                    skills = skills.Substring(0, skills.Length - 1);
                                // Order Items

                                string roboostJSON = "{\"APIKey\": \"" + Settings.RoboostAPIKey + "\"," +
                                    $"\"ID\": \"{Settings.BranchCurrent.ID}-{e6.Result.Execs[0].LastInsertedID}\"," +
                                    $"\"StoreCode\": \"{Settings.BranchCurrent.ID}\"," +
                                    $"\"OrderNumber\":\"{Settings.BranchCurrent.ID}-{e6.Result.Execs[0].LastInsertedID}\",\"Date\": \"{roboostReadyTime}\"," +
                                    $"\"Total\": {(_Total + _DeliveryCharge).ToString(CultureInfo.InvariantCulture)},\"BalanceDue\": {(_Total + _DeliveryCharge).ToString(CultureInfo.InvariantCulture)}," +
                                    $"\"PaymentMethodID\": 1,\"Note\": \"{Functions.JsonText(_Memo ?? "")}\",\"IsTopPriority\": false,\"Discount\": 0,\"DeliveryFees\": {_DeliveryCharge.ToString(CultureInfo.InvariantCulture)}," +
                                    $"\"TaxAmount\": 0,\"DeliveryVerificationCode\": \"\",\"CallbackUrl\": \"\",\"Status\": 0," +
                                    $"\"Customer\": {{\"ID\": \"{customerID}\",\"Name\": \"{Functions.JsonText(selectedCustomer.Name)}\",\"Mobile\": \"{Functions.JsonText(telephones)}\"," +
                                    $"\"Address\": {{\"Latitude\": 0,\"Longitude\": 0,\"District\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].District) + "\",\"Street\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Street) + "\",\"Building\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Building) + "\",\"Floor\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Floor) + "\"," +
                                    "\"Apartment\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Apartment) + "\",\"Landmark\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].ExtraAddressInformation) + "\",\"Note\": \"\"},\"Note\": \"\"}," +
                                    $"\"Items\": [{items}],\"Skills\": [{skills}]" + "}";

                                // Just above, the payload is assembled. It uses "branch-ticket" as
                                // both ID and OrderNumber, the total plus the delivery charge as
                                // Total and BalanceDue, and only the first address with zero
                                // coordinates. The POST to /Integration/Post runs on a background
                                // task with a 10-second timeout, so the UI is not blocked. Its
                                // outcome only shows a balloon notification, and the saved ticket
                                // is not affected.
                                Task.Run(() => {
                                    try {
                                        var client = new RestSharp.RestClient(Settings.RoboostBaseURL);
                                        client.Timeout = 10000;
                                        RestSharp.RestRequest request = new RestSharp.RestRequest("/Integration/Post", RestSharp.Method.POST);
                                        request.AddHeader("Content-Type", "application/json");
                                        request.AddParameter("application/json", roboostJSON, RestSharp.ParameterType.RequestBody);
                                        RestSharp.IRestResponse response = client.Execute(request);
                                        if (response.StatusCode == HttpStatusCode.OK) {
                                            dynamic jsonObj = JsonConvert.DeserializeObject(response.Content);
                                            // A success balloon needs an HTTP 200 whose Success
                                            // value compares equal to "true". Otherwise the
                                            // returned Message, or the status code and body, is
                                            // shown.
                                            if (jsonObj["Success"] == "true")
                                                msg.BalloonNotify($"{Translate("success")}", $"{Translate("doneSuccessfully")}", 5, IdeaMessage.DialogIcons.info);
                                            else msg.BalloonNotify($"{Translate("error")}", string.Format("{0}", jsonObj["Message"]), 15, IdeaMessage.DialogIcons.error);
                                        }
                                        else msg.BalloonNotify($"{Translate("error")}", "ResponseStatus was not successful\n" + response.StatusCode.ToString() + "\n" + response.Content, 15, IdeaMessage.DialogIcons.error);
                                    }
                                    catch (Exception) { msg.BalloonNotify($"{Translate("error")}", "Roboost Communication Error\nOr Service is not reachable", 5, IdeaMessage.DialogIcons.error); }
                                    // Any exception from the request or parsing is caught and
                                    // shown as a communication error balloon.
                                    return;
                                });
                                }
                            }
                        }

                        #region RSD Sales Notification
                        // The RSD notification runs when both the Rsd claim and RSDIsEnabled are
                        // set. Sales use the sale service and returns use the cancel service, each
                        // with its own product type.
                        if (Settings.CloudUserClaims.Rsd && Settings.RSDIsEnabled) {
                            if (_Type == SalesTypeEnum.Sales) {
                                List<RSD.PharmacySaleService.product> rsdProducts = new List<RSD.PharmacySaleService.product>();
                                for (int i = 0; i < SalesGrid._Rows; i++) {
                                    // Only lines with a GTIN are sent. The expiry is attached,
                                    // with XDSpecified true, only when the line is expirable and
                                    // its ExpiryDate parses.
                                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "GTIN"))) {
                                        if (SalesGrid._GetCellValue(i, "Expirable").ToBool() && DateTime.TryParse(SalesGrid._GetCellValue(i, "ExpiryDate") ?? "", out DateTime dt)) {
                                            rsdProducts.Add(new RSD.PharmacySaleService.product() { GTIN = SalesGrid._GetCellValue(i, "GTIN"), BN = SalesGrid._GetCellValue(i, "BN"), SN = SalesGrid._GetCellValue(i, "SN"), XDSpecified = true, XD = dt });
                                        }
                                        else rsdProducts.Add(new RSD.PharmacySaleService.product() { GTIN = SalesGrid._GetCellValue(i, "GTIN"), BN = SalesGrid._GetCellValue(i, "BN"), SN = SalesGrid._GetCellValue(i, "SN"), XDSpecified = false });
                                    }
                                }

                                if (rsdProducts.Count > 0) {
                                    Task.Run(() => {
                                        // The notification runs on a background task with the
                                        // ticket ID and the current time, and only when at least
                                        // one product qualified.
                                        RSDSalesNotify(rsdProducts.ToArray(), e6.Result.Execs[0].LastInsertedID, DateTime.Now, "0000000000000", "0000000000000", "0000000000000");
                                    });
                                }
                            }
                            else {
                                List<RSD.PharmacySaleCancelService.product> rsdProducts = new List<RSD.PharmacySaleCancelService.product>();
                                for (int i = 0; i < SalesGrid._Rows; i++) {
                                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "GTIN"))) {
                                        if (SalesGrid._GetCellValue(i, "Expirable").ToBool() && DateTime.TryParse(SalesGrid._GetCellValue(i, "ExpiryDate") ?? "", out DateTime dt)) {
                                            rsdProducts.Add(new RSD.PharmacySaleCancelService.product() { GTIN = SalesGrid._GetCellValue(i, "GTIN"), BN = SalesGrid._GetCellValue(i, "BN"), SN = SalesGrid._GetCellValue(i, "SN"), XDSpecified = true, XD = dt });
                                        }
                                        else rsdProducts.Add(new RSD.PharmacySaleCancelService.product() { GTIN = SalesGrid._GetCellValue(i, "GTIN"), BN = SalesGrid._GetCellValue(i, "BN"), SN = SalesGrid._GetCellValue(i, "SN"), XDSpecified = false });
                                    }
                                }

                                // Returns send the collected products to the cancel notification
                                // on a background task, keyed by the same ticket ID.
                                if (rsdProducts.Count > 0) {
                                    Task.Run(() => {
                                        RSDSalesCancelNotify(rsdProducts.ToArray(), e6.Result.Execs[0].LastInsertedID, "0000000000000");
                                    });
                                }
                            }
                        }
                        #endregion

                        // After a successful save, a sale starts a fresh ticket and a return
                        // closes its window.
                        if (_Type == SalesTypeEnum.Sales)
                            ResetTicket();
                        else Close();
                    }
                    }, DispatcherPriority.Normal);
                }
            }
            else {
                // Reached only when the main connection cannot be opened; nothing has been queued,
                // and no message is shown here.
                return false;
            }
            // correct is returned as initialised; no step of this method changes it.
            return correct;
        }

        /// <summary>
        /// Doubles every single quote so the value can be placed inside a quoted SQL literal; for
        /// example, it's becomes it''s. A null value is returned as null. It is used for the memo,
        /// the login and user names, the sale name and the signed receipt text.
        /// </summary>
        private static string EscapeSqlText(string value) {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
