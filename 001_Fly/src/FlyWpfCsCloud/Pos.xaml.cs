using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Privemex.Framework;

namespace Fly {
    public partial class Pos : iAcceptCustomer, IPosWindow {
        public bool SaveTicket() {
            Pos.SaveTicketState state = new Pos.SaveTicketState();
            state.owner = this;
            if (Settings.MustSelectCustomersInSales && Pos._Customer == null) {
                msg.MessageBox(TranslateExtension.Translate("mustSelectCustomersInSales"), 10);
                return false;
            }
            if (Pos._Customer != null && (Pos._CustomerType == CustomerType.Credit || Pos._CustomerType == CustomerType.CreditInsurance)) {
                int? customerBranchId = Pos._Customer.BranchId;
                if (!(customerBranchId.HasValue && customerBranchId.Value == Settings.BranchCurrent.ID) && Pos._Customer.OnlyUseInOwnerBranch) {
                    msg.MessageBox(TranslateExtension.Translate("customerNotBelongToThisBranch"), 10);
                    return false;
                }
            }
            Pos._Total = Pos._SubTotal + ((object)this.VatTotalTextbox._Text).ToDouble() - Pos._DiscountOnTotal;
            if (Pos._CallcenterTicketID != 0) {
                List<int> gridItemIds = new List<int>();
                for (int index = 0; index < this.SalesGrid._Rows; ++index) {
                    if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(index, "Total"))) {
                        if (!gridItemIds.Contains(((object)this.SalesGrid._GetCellValue(index, "ItemID")).ToInt()))
                            gridItemIds.Add(((object)this.SalesGrid._GetCellValue(index, "ItemID")).ToInt());
                        if (!Pos._OrderItems.Contains(((object)this.SalesGrid._GetCellValue(index, "ItemID")).ToInt())) {
                            msg.MessageBox(TranslateExtension.Translate("theItem") + "\n" + this.SalesGrid._GetCellValue(index, "ItemID") + " - " + this.SalesGrid._GetCellValue(index, "ItemName") + "\n" + TranslateExtension.Translate("wasNotFoundInTheSentOrder"), 10);
                            return false;
                        }
                    }
                }
                foreach (int itemId in Pos._OrderItems) {
                    ItemClass item;
                    if (!gridItemIds.Contains(itemId) && ItemsLoader.TryGetItem(itemId.ToString(), false, out item, false, false, 0, false, false, false)) {
                        msg.MessageBox(string.Format("{0}\n{1} - {2}\n{3}", TranslateExtension.Translate("theItem"), itemId, item.Name, TranslateExtension.Translate("wasOrderedButNotFound")), 10);
                        return false;
                    }
                }
                if (Pos._CallcenterOrderTotal.ToString("0.00").ToDouble() != (Pos._Total + Pos._DeliveryCharge).ToString("0.00").ToDouble()) {
                    msg.MessageBox(TranslateExtension.Translate("callcenterOrderTotalNotMatched") ?? "", 10);
                    return false;
                }
            }
            if (Settings.SeparateCashier && IdeaSettings.OfflineMode) {
                msg.MessageBox("can not use offline mode with Separate Cashier", 10);
                return false;
            }
            if (Pos._CustomerType == CustomerType.Credit || Pos._CustomerType == CustomerType.CreditInsurance) {
                if (Pos._CustomerID == 0) {
                    msg.MessageBox("Error Saving Sales", 10);
                    this.ResetTicket();
                    return false;
                }
            }
            string TaxAuthority = "";
            string QrData = "";
            string InvoiceCode = "";
            DateTime signingDate = IdeaSettings.LogicalTime;
            if (Pos._CustomerType == CustomerType.Cash || Pos._CustomerType == CustomerType.CallcenterBranchCollect && Settings.EReceiptForCashSales || Pos._CustomerType == CustomerType.HomeDelivery || Pos._CustomerType == CustomerType.CallcenterDelivery && Settings.EReceiptForDeliverySales || Pos._CustomerType == CustomerType.Credit && Settings.EReceiptForCreditSales || Pos._CustomerType == CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales)
                if (Settings.CloudUserClaims.EReceiptEG && Pos._Type == Pos.TicketType.Sale)
                    this.geteReceiptJSON(out TaxAuthority, out QrData, out InvoiceCode, out signingDate);
            state.voucherId = 0L;
            string usedVouchers = "";
            bool correct = true;
            if (this.rewardsCanPayAmount > 0.0 && this.consumedSales.Count > 0 && (Pos._CustomerType == CustomerType.Cash || Pos._CustomerType == CustomerType.HomeDelivery)) {
                Pos.VoucherSaveState voucherState = new Pos.VoucherSaveState();
                voucherState.ticketState = state;
                voucherState.vBulk = new IdeaBulkSql(true, false, true, "", (IdeaTcpClient)null);
                if (voucherState.vBulk.OpenConnection(false)) {
                    voucherState.vBulk.Exec("Insert Into Vouchers (Guid, VoucherCode, CustomerId, VoucherType, Value, CreationTime, CreationCloudLogin, CreationUserLogin, RedeemBefore, Consumed, ConsumedInSaleGuid, ConsumptionTime, ConsumptionBranchId, DateModified) Values (NewID(), '" + Engines.GetRandomString(15) + "', " + (object)Pos._CustomerID + ", 0, " + (object)this.rewardsCanPayAmount + ", '<LocalTime>', '" + EscapeSqlText(IdeaSettings.CloudUser.Login) + "', '" + EscapeSqlText(Users.CurrentUser.Name) + "', " + "DATEADD(month, " + (object)Settings.RewardExpirationInMonthes + ", '<LocalTime>'), 1, '" + Pos._TicketGUID + "', '<LocalTime>', " + (object)Settings.BranchCurrent.ID + ", '<LocalTime>')", "", "");
                    voucherState.vBulk.Then("Update PosTickets Set Redeemed=1, RedemptionVoucherId=<LastInsertedID> Where Id In (" + string.Join(",", (IEnumerable<int>)this.consumedSales.ToArray()) + ")");
                    msg.PleasewaitShow(new Action<PleaseWaitWindow>(voucherState.RunVoucherSave), (Action<PleaseWaitWindow>)(n => { }), (Action<PleaseWaitWindow>)null, "", false, false, 100);
                }
            }
            if (this.consumedVouchers.Count > 0)
                usedVouchers = string.Join(",", (IEnumerable<int>)this.consumedVouchers.ToArray());
            if (state.voucherId != 0L)
                usedVouchers += string.Format("{0}{1}", this.consumedVouchers.Count > 0 ? (object)"," : (object)"", (object)state.voucherId);
            state.bulk = new IdeaBulkSql(true, false, true, "PosSave", (IdeaTcpClient)null);
            if (state.bulk.OpenConnection(true)) {
                Pos.TicketSaveState saveState = new Pos.TicketSaveState();
                saveState.ticketState = state;
                int ticketCustomerType = this._InsuranceCustomer ? 9 : 2;
                switch (Pos._CustomerType) {
                    case CustomerType.Cash:
                    case CustomerType.CallcenterBranchCollect:
                        if (Pos._CustomerCollectFromBranch.GetValueOrDefault() == true && Pos._CustomerCollectFromBranch.HasValue) {
                            string pin = Pos.pinNumber == -1 ? "null" : Pos.pinNumber.ToString();
                            string customerId = Pos._CustomerID != 0 ? Pos._CustomerID.ToString() : "''";
                            string offerId = this.Offer._Text.Length != 0 ? ((FrameworkElement)this.Offer).Tag.ToString() : "null";
                            string callcenterOrderId = Pos._CallcenterTicketID != 0 ? Pos._CallcenterTicketID.ToString() : "Null";
                            string callcenterOfficerId = Pos._CallcenterOfficerID != 0 ? Pos._CallcenterOfficerID.ToString() : "Null";
                            string channelId = Pos._ChannelID.HasValue ? Pos._ChannelID.ToString() : "Null";
                            string deliveryChargeId = Pos._DeliveryChargeID.HasValue ? Pos._DeliveryChargeID.ToString() : "Null";
                            string collectedFromBranch = Pos._CustomerCollectFromBranch.HasValue ? (Pos._CustomerCollectFromBranch.Value ? "1" : "0") : "Null";
                            string day = "Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, CallcenterOrderID, CallcenterOfficerID, ChannelID, DeliveryChargeID, CustomerCollectedFromBranch) Values("
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._SubTotal) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnTotal) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.VatTotalTextbox._Text).ToDouble()) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._Total) + ", 0, 0, '"
                                + Pos._TicketGUID + "','<LocalTime>', '" + Settings.MachineName + "', 8, "
                                + (Pos._Type == Pos.TicketType.Sale ? "1" : "2") + ", 0, " + (object)Users.CurrentUser.Id + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnItems) + ", " + pin + ", '"
                                + EscapeSqlText(Pos._Memo) + "', " + (object)Settings.DefaultStore + ", '<LocalTime>', " + customerId + ", "
                                + (object)this.rewardsCanPayAmount + ", '" + usedVouchers + "', " + (object)Pos._PaymentAccountID + ", "
                                + (object)Pos._paymentCardID + ", " + (object)Pos._paymentByCardAmount + ", <ServerCache>[CurrentShiftIDFor_"
                                + (object)Settings.ShiftCashUpdateInAccountNo + "], " + offerId + ", '" + InvoiceCode + "', '" + TaxAuthority + "', "
                                + callcenterOrderId + ", " + callcenterOfficerId + ", " + channelId + ", " + deliveryChargeId + ", " + collectedFromBranch + ")";
                            saveState.ticketState.bulk.Exec(day, "", "");
                        }
                        else {
                            string pin = Pos.pinNumber == -1 ? "null" : Pos.pinNumber.ToString();
                            string customerId = Pos._CustomerID != 0 ? Pos._CustomerID.ToString() : "''";
                            string offerId = this.Offer._Text.Length != 0 ? ((FrameworkElement)this.Offer).Tag.ToString() : "null";
                            string channelId = Pos._ChannelID.HasValue ? Pos._ChannelID.ToString() : "Null";
                            string day = "Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID) Values("
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._SubTotal) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnTotal) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.VatTotalTextbox._Text).ToDouble()) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._Total) + ", "
                                + (object)(Settings.SeparateCashier ? 0.0 : (Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._Total) + ", "
                                + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._Tendered) + ", '"
                                + Pos._TicketGUID + "','<LocalTime>', '" + Settings.MachineName + "', " + (object)(Settings.SeparateCashier ? 5 : 1) + ", "
                                + (Pos._Type == Pos.TicketType.Sale ? "1" : "2") + ", " + (object)(Settings.SeparateCashier ? 0 : 1) + ", "
                                + (object)Users.CurrentUser.Id + ", " + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnItems) + ", "
                                + pin + ", '" + EscapeSqlText(Pos._Memo) + "', " + (object)Settings.DefaultStore + ", '<LocalTime>', " + customerId + ", "
                                + (object)this.rewardsCanPayAmount + ", '" + usedVouchers + "', " + (object)Pos._PaymentAccountID + ", "
                                + (object)Pos._paymentCardID + ", " + (object)Pos._paymentByCardAmount + ", <ServerCache>[CurrentShiftIDFor_"
                                + (object)Settings.ShiftCashUpdateInAccountNo + "], " + offerId + ", '" + InvoiceCode + "', '" + TaxAuthority + "', " + channelId + ")";
                            saveState.ticketState.bulk.Exec(day, "", "");
                        }
                        break;
                    case CustomerType.Credit:
                    case CustomerType.CreditInsurance: {
                        if (Pos._Customer.Calculations[0].HandleSalesAsCash.GetValueOrDefault()) {
                            ticketCustomerType = !Settings.SeparateCashier ? 1 : 5;
                            if (Pos._DeliveryChargeID.HasValue)
                                ticketCustomerType = 3;
                        }
                        if (Pos._DeliveryChargeID.HasValue && Pos._CallcenterTicketID > 0)
                            ticketCustomerType = 4;
                        if ((!Pos._DeliveryChargeID.HasValue && Pos._CallcenterTicketID > 0) || Pos._CustomerCollectFromBranch == true)
                            ticketCustomerType = 8;
                        string pin = Pos.pinNumber == -1 ? "null" : Pos.pinNumber.ToString();
                        string offerId = this.Offer._Text.Length != 0 ? ((FrameworkElement)this.Offer).Tag.ToString() : "null";
                        string subCustomerId = Pos._SubCustomerID.HasValue ? Pos._SubCustomerID.ToString() : "NULL";
                        string deliveryChargeId = Pos._DeliveryChargeID.HasValue ? Pos._DeliveryChargeID.ToString() : "Null";
                        string delivered = !Pos._DeliveryChargeID.HasValue && !Pos._CustomerCollectFromBranch.HasValue ? "Null" : "0";
                        string callcenterOrderId = Pos._CallcenterTicketID != 0 ? Pos._CallcenterTicketID.ToString() : "Null";
                        string callcenterOfficerId = Pos._CallcenterOfficerID != 0 ? Pos._CallcenterOfficerID.ToString() : "Null";
                        string channelId = Pos._ChannelID.HasValue ? Pos._ChannelID.ToString() : "Null";
                        string collectedFromBranch = Pos._CustomerCollectFromBranch.HasValue ? (Pos._CustomerCollectFromBranch.Value ? "1" : "0") : "Null";
                        saveState.ticketState.bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, NewBalance , ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, PaidByVouchers, xMemo, StoreId, zEndTime, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, SubCustomerID, DeliveryChargeValue, DeliveryChargeID, Delivered, CreditMustPay, CallcenterOrderID, CallcenterOfficerID, ChannelID, CustomerCollectedFromBranch) values("
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._SubTotal) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnTotal) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.VatTotalTextbox._Text).ToDouble()) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * (Pos._Total + Pos._Fees)) + ", "
                            + (object)(Settings.SeparateCashier ? 0.0 : Pos._PaidByCustomer - Pos._DeliveryCharge) + ", "
                            + (object)(Settings.SeparateCashier ? 0.0 : Pos._PaidByCustomer - Pos._DeliveryCharge) + ", '"
                            + Pos._TicketGUID + "'," + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._NewDepit) + ", '<LocalTime>', '"
                            + Settings.MachineName + "', " + (object)ticketCustomerType + ", " + (Pos._Type == Pos.TicketType.Sale ? "1" : "2") + ", "
                            + (ticketCustomerType == 1 ? "1" : "0") + ", " + (object)Users.CurrentUser.Id + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnItems) + ", " + pin + ", "
                            + (object)Pos._CustomerID + ", " + (object)this.rewardsCanPayAmount + ", '" + EscapeSqlText(Pos._Memo) + "', "
                            + (object)Settings.DefaultStore + ", '<LocalTime>', " + (object)Pos._PaymentAccountID + ", " + (object)Pos._paymentCardID + ", "
                            + (object)Pos._paymentByCardAmount + ", <ServerCache>[CurrentShiftIDFor_" + (object)Settings.ShiftCashUpdateInAccountNo + "], "
                            + offerId + ", '" + InvoiceCode + "', '" + TaxAuthority + "', " + subCustomerId + ", " + (object)Pos._DeliveryCharge + ", "
                            + deliveryChargeId + ", " + delivered + ", " + (object)(Pos._PaidByCustomer - Pos._DeliveryCharge) + ", "
                            + callcenterOrderId + ", " + callcenterOfficerId + ", " + channelId + ", " + collectedFromBranch + ")", "", "");
                        if (Settings.SeparateCashier && Pos._PaidByCustomer != 0.0) {
                            if (!Pos._DeliveryChargeID.HasValue) {
                                if (!Pos._CustomerCollectFromBranch.HasValue && ticketCustomerType != 5)
                                    saveState.ticketState.bulk.Then("INSERT INTO PosSeparateCashierCredit (Amount, Collected, CustomerID, RemainOnAccount, TicketID, GUID, DateModified)" + string.Format("VALUES({0}, 0, {1}, {2}, <LastInsertedID>, '{3}', GetDate())", (object)Pos._PaidByCustomer, (object)Pos._CustomerID, (object)Pos._NewDepit, (object)Pos._TicketGUID));
                            }
                        }
                        break;
                    }
                    case CustomerType.HomeDelivery:
                    case CustomerType.CallcenterDelivery: {
                        string pin = Pos.pinNumber == -1 ? "null" : Pos.pinNumber.ToString();
                        string callcenterOrderId = Pos._CallcenterTicketID != 0 ? Pos._CallcenterTicketID.ToString() : "Null";
                        string callcenterOfficerId = Pos._CallcenterOfficerID != 0 ? Pos._CallcenterOfficerID.ToString() : "Null";
                        string offerId = this.Offer._Text.Length != 0 ? ((FrameworkElement)this.Offer).Tag.ToString() : "null";
                        string channelId = Pos._ChannelID.HasValue ? Pos._ChannelID.ToString() : "Null";
                        string deliveryChargeId = Pos._DeliveryChargeID.HasValue ? Pos._DeliveryChargeID.ToString() : "Null";
                        saveState.ticketState.bulk.Exec("Insert into PosTickets (SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, DeliveryBoyID, PaidByVouchers, PaidUsingVouchers, CallcenterOrderID, CallcenterOfficerID, DeliveryChargeValue, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID, DeliveryChargeID, Delivered) values("
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._SubTotal) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnTotal) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.VatTotalTextbox._Text).ToDouble()) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._Total) + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * -Pos._PaidByCustomer) + ", 0, '"
                            + Pos._TicketGUID + "','<LocalTime>', '" + Settings.MachineName + "', " + (object)(Pos._CallcenterTicketID == 0 ? 3 : 4) + ", "
                            + (Pos._Type == Pos.TicketType.Sale ? "1" : "2") + ", 0, " + (object)Users.CurrentUser.Id + ", "
                            + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnItems) + ", " + pin + ", "
                            + (object)Pos._CustomerID + ", '" + EscapeSqlText(Pos._Memo) + "', " + (object)Settings.DefaultStore + ", '<LocalTime>', "
                            + (object)Pos._DeliveryBoyID + ", " + (object)this.rewardsCanPayAmount + ", '" + usedVouchers + "', "
                            + callcenterOrderId + ", " + callcenterOfficerId + ", " + (object)Pos._DeliveryCharge + ", <ServerCache>[CurrentShiftIDFor_"
                            + (object)Settings.ShiftCashUpdateInAccountNo + "], " + offerId + ", '" + InvoiceCode + "', '" + TaxAuthority + "', "
                            + channelId + ", " + deliveryChargeId + ", 0)", "", "");
                        break;
                    }
                    case CustomerType.SavedSales:
                        saveState.ticketState.bulk.Exec("Insert into PosTickets (SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, subCustomer, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, ShiftID, OfferID, ReceiptCode, ReceiptUUID) " + string.Format("values({0}, {1}, {2}, {3}, {4}, 0, '{5}', '{6}', '<LocalTime>', '{7}', {8}, {9}, 0, {10}, {11}, {12}, {13}, '{14}', {15}, '<LocalTime>', <ServerCache>[CurrentShiftIDFor_{16}], {17}, '{18}', '{19}')", (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._SubTotal), (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnTotal), (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.VatTotalTextbox._Text).ToDouble()), (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._Total), (object)(Settings.SeparateCashier ? 0.0 : (Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._PaidByCustomer), (object)Pos._TicketGUID, (object)EscapeSqlText(Pos._SaleName), (object)Settings.MachineName, (object)(int)Pos._CustomerType, Pos._Type == Pos.TicketType.Sale ? (object)"1" : (object)"2", (object)Users.CurrentUser.Id, (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._DiscountOnItems), (object)(Pos.pinNumber == -1 ? "null" : Pos.pinNumber.ToString()), (object)Pos._CustomerID, (object)EscapeSqlText(Pos._Memo), (object)Settings.DefaultStore, (object)Settings.ShiftCashUpdateInAccountNo, this.Offer._Text.Length == 0 ? (object)"null" : (object)((FrameworkElement)this.Offer).Tag.ToString(), (object)InvoiceCode, (object)TaxAuthority), "", "");
                        break;
                }
                if (Pos._CallcenterTicketID != 0)
                    saveState.ticketState.bulk.Then("Update CallCenterTickets Set SalesID=<LastInsertedID>, ActualSalesTotal=" + (object)Pos._Total + ", OrderStatus=3 Where ID=" + (object)Pos._CallcenterTicketID);
                if ((Pos._CustomerType == CustomerType.Cash || Pos._CustomerType == CustomerType.CallcenterBranchCollect && Settings.EReceiptForCashSales || Pos._CustomerType == CustomerType.HomeDelivery || Pos._CustomerType == CustomerType.CallcenterDelivery && Settings.EReceiptForDeliverySales || Pos._CustomerType == CustomerType.Credit && Settings.EReceiptForCreditSales || Pos._CustomerType == CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales) && Settings.CloudUserClaims.EReceiptEG && Pos._Type == Pos.TicketType.Sale)
                    saveState.ticketState.bulk.Then("INSERT INTO PosTicketsSigned (TicketID, TaxAuthorityUUID, TicketSigned, IsReceipt, InvoiceCode, SigningDate) VALUES (<LastInsertedID>, '" + TaxAuthority + "', '" + QrData + "', 1, '" + InvoiceCode + "', '" + signingDate.ToString("yyyy/MM/dd HH:mm:ss") + "')");
                saveState.itemsIdForWork = "";
                for (int index = 0; index < this.SalesGrid._Rows; ++index) {
                    if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(index, "Total"))) {
                        double paid = ((object)this.SalesGrid._GetCellValue(index, "CostPrice")).ToDouble();
                        bool postOrderItemToItemworkInThePostOrderItens = false;
                        List<RecipesClass> recipes;
                        if (Recipes.TryGetRecipe(((object)this.SalesGrid._GetCellValue(index, "ItemID")).ToInt(), out recipes)) {
                            paid = 0.0;
                            foreach (RecipesClass recipesClass in recipes) {
                                paid += recipesClass.CostPrice * (recipesClass.Packs + recipesClass.Units / ((object)recipesClass.Parts).ToDouble());
                                saveState.ticketState.bulk.Then("Insert Into PosItems (TicketID, ItemID, Packs, Units, SalesPrice, IsContent, Cost, Discount, VatPercent, Parts) Values (<LastInsertedID>, " + (object)recipesClass.RecipeItemID + ", " + (object)((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.SalesGrid._GetCellValue(index, "Packs")).ToDouble() * recipesClass.Packs) + ", " + (object)((Pos._Type == Pos.TicketType.Sale ? 1 : -1) * ((object)this.SalesGrid._GetCellValue(index, "Packs")).ToInt() * recipesClass.Units) + ", " + (object)recipesClass.SalesPrice + ", 1, " + (object)recipesClass.CostPrice + ", 0, 0, " + (object)recipesClass.Parts + ")");
                                saveState.ticketState.bulk.Then("Update ItemsWork Set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " + (Settings.ReorderEnableViaSales ? ", ReOrderVisible=1, ReorderDifficult=0" : "") + ", DateModified='<LocalTime>' Where ItemID = " + (object)recipesClass.RecipeItemID);
                            }
                            if (double.IsNaN(paid))
                                paid = ((object)this.SalesGrid._GetCellValue(index, "SalesPrice")).ToDouble() * 0.8;
                            this.SalesGrid._SetCellValue(index, "CostPrice", paid.ToString(), false);
                            postOrderItemToItemworkInThePostOrderItens = true;
                        }
                        if (double.IsNaN(paid))
                            paid = ((object)this.SalesGrid._GetCellValue(index, "SalesPrice")).ToDouble() * 0.8;
                        saveState.ticketState.bulk.Then("Insert Into PosItems (TicketID, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, ItemsOfferID) Values (<LastInsertedID>, " + this.SalesGrid._GetCellValue(index, "ItemID") + ", " + ((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.SalesGrid._GetCellValue(index, "Packs")).ToDouble()).ToString() + ", " + ((Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * ((object)this.SalesGrid._GetCellValue(index, "Units")).ToDouble()).ToString() + ", '" + (this.SalesGrid._GetCellValue(index, "ExpiryDate").Length > 0 ? DateTime.Parse(this.SalesGrid._GetCellValue(index, "ExpiryDate")).ToString("yyyy/MM/28") : "") + "', " + this.SalesGrid._GetCellValue(index, "SalesPrice") + ", 0, " + (object)paid + ", " + this.SalesGrid._GetCellValue(index, "Discount") + ", 0, '', " + this.SalesGrid._GetCellValue(index, "VatPercent") + ", " + this.SalesGrid._GetCellValue(index, "Parts") + ", " + (this.SalesGrid._GetCellValue(index, "OfferID").Length == 0 ? "null" : this.SalesGrid._GetCellValue(index, "OfferID")) + ")");
                        saveState.ticketState.bulk.Then("Update itemsWork set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " + (Settings.ReorderEnableViaSales && !postOrderItemToItemworkInThePostOrderItens ? ", ReOrderVisible=1, ReorderDifficult=0" : "") + ", DateModified='<LocalTime>' Where ItemID=" + this.SalesGrid._GetCellValue(index, "ItemID"));
                    }
                }
                for (int index1 = 0; index1 < this.SalesGrid._Rows; ++index1) {
                    if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(index1, "Total"))) {
                        bool NotProcess = !bool.Parse(this.SalesGrid._GetCellValue(index1, "ServiceItem"));
                        List<RecipesClass> RecipesClassList;
                        if (Recipes.TryGetRecipe(((object)this.SalesGrid._GetCellValue(index1, "ItemID")).ToInt(), out RecipesClassList)) {
                            foreach (RecipesClass recipesClass in RecipesClassList) {
                                saveState.itemsIdForWork = saveState.itemsIdForWork + string.Format("{0},", (object)recipesClass.RecipeItemID);
                                if (recipesClass.IsExpirable) {
                                    DateTime expiryDate = new DateTime(2099, 12, 31);
                                    DataRow[] dataRowArray = ItemsLoader.work.Select(string.Format("Item_ID={0} and StoreID={1}", (object)recipesClass.RecipeItemID, (object)Settings.DefaultStore));
                                    if (dataRowArray.Length != 0) {
                                        DataTable dataTable = dataRowArray.CopyToDataTable<DataRow>();
                                        DataView dataView = dataTable.DefaultView;
                                        dataView.Sort = "ExpiryDate DESC";
                                        DataTable table = dataView.ToTable();
                                        if (table.Rows[0]["ExpiryDate"].ToString().Length > 0)
                                            expiryDate = DateTime.Parse(table.Rows[0]["ExpiryDate"].ToString());
                                    }
                                    Functions.ItemWork(saveState.ticketState.bulk, Pos._Type == Pos.TicketType.Sale ? Functions.StockInOrOut.StockOut : Functions.StockInOrOut.StockIn, Settings.DefaultStore, recipesClass.RecipeItemID, ((object)this.SalesGrid._GetCellValue(index1, "Packs")).ToInt() * recipesClass.Packs, ((object)this.SalesGrid._GetCellValue(index1, "Packs")).ToInt() * recipesClass.Units, recipesClass.SalesPrice, recipesClass.CostPrice, Pos._Type == Pos.TicketType.Sale ? ItemOperations.PosContentOut : ItemOperations.PosContentReturn, recipesClass.Parts, expiryDate, NotProcess, Pos._CustomerID, Pos.pinNumber, -1, "");
                                }
                                else
                                    Functions.ItemWork(saveState.ticketState.bulk, Pos._Type == Pos.TicketType.Sale ? Functions.StockInOrOut.StockOut : Functions.StockInOrOut.StockIn, Settings.DefaultStore, recipesClass.RecipeItemID, ((object)this.SalesGrid._GetCellValue(index1, "Packs")).ToInt() * recipesClass.Packs, ((object)this.SalesGrid._GetCellValue(index1, "Packs")).ToInt() * recipesClass.Units, recipesClass.SalesPrice, recipesClass.CostPrice, Pos._Type == Pos.TicketType.Sale ? ItemOperations.PosContentOut : ItemOperations.PosContentReturn, recipesClass.Parts, NotProcess, Pos._CustomerID, Pos.pinNumber, -1);
                            }
                            NotProcess = false;
                        }
                        if (NotProcess)
                            saveState.itemsIdForWork += string.Format("{0},", (object)((object)this.SalesGrid._GetCellValue(index1, "ItemID")).ToInt());
                        if (bool.Parse(this.SalesGrid._GetCellValue(index1, "Expirable")))
                            Functions.ItemWork(saveState.ticketState.bulk, Pos._Type == Pos.TicketType.Sale ? Functions.StockInOrOut.StockOut : Functions.StockInOrOut.StockIn, Settings.DefaultStore, int.Parse(this.SalesGrid._GetCellValue(index1, "ItemID")), int.Parse(this.SalesGrid._GetCellValue(index1, "Packs")), int.Parse(this.SalesGrid._GetCellValue(index1, "Units")), ((object)this.SalesGrid._GetCellValue(index1, "SalesPrice")).ToDouble(), ((object)this.SalesGrid._GetCellValue(index1, "CostPrice")).ToDouble(), Pos._Type == Pos.TicketType.Sale ? ItemOperations.PosOut : ItemOperations.PosReturn, ((object)this.SalesGrid._GetCellValue(index1, "Parts")).ToInt(), DateTime.Parse(this.SalesGrid._GetCellValue(index1, "ExpiryDate")), NotProcess, Pos._CustomerID, Pos.pinNumber, -1, "");
                        else
                            Functions.ItemWork(saveState.ticketState.bulk, Pos._Type == Pos.TicketType.Sale ? Functions.StockInOrOut.StockOut : Functions.StockInOrOut.StockIn, Settings.DefaultStore, int.Parse(this.SalesGrid._GetCellValue(index1, "ItemID")), int.Parse(this.SalesGrid._GetCellValue(index1, "Packs")), int.Parse(this.SalesGrid._GetCellValue(index1, "Units")), ((object)this.SalesGrid._GetCellValue(index1, "SalesPrice")).ToDouble(), ((object)this.SalesGrid._GetCellValue(index1, "CostPrice")).ToDouble(), Pos._Type == Pos.TicketType.Sale ? ItemOperations.PosOut : ItemOperations.PosReturn, ((object)this.SalesGrid._GetCellValue(index1, "Parts")).ToInt(), NotProcess, Pos._CustomerID, Pos.pinNumber, -1);
                    }
                }
                switch (Pos._CustomerType) {
                    case CustomerType.Cash:
                        if (!Settings.SeparateCashier) {
                            bool? collectFromBranch = Pos._CustomerCollectFromBranch;
                            if (collectFromBranch.HasValue) {
                                collectFromBranch = Pos._CustomerCollectFromBranch;
                                bool notCollected = false;
                                if (!(collectFromBranch.GetValueOrDefault() == notCollected & collectFromBranch.HasValue))
                                    break;
                            }
                            if (Pos._paymentInCashAmount != 0.0)
                                Functions.UpdateCash(saveState.ticketState.bulk, Settings.ShiftCashUpdateInAccountNo, Pos._paymentInCashAmount, 1, Users.CurrentUser.Id, Pos._CustomerID, Pos.pinNumber, (string)null, Pos._Type == Pos.TicketType.Sale ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>", Pos._DiscountOnTotal + Pos._DiscountOnItems, 202);
                            if (Pos._paymentByCardAmount != 0.0)
                                Functions.UpdateCards(saveState.ticketState.bulk, Pos._paymentCardID, Pos._paymentByCardAmount, 1, Users.CurrentUser.Id, Pos._CustomerID, Pos.pinNumber, null, Pos._Type == Pos.TicketType.Sale ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>");
                        }
                        break;
                    case CustomerType.Credit:
                        if (!Settings.SeparateCashier && Pos._PaidByCustomer != 0.0) {
                            int? deliveryChargeId = Pos._DeliveryChargeID;
                            if (!deliveryChargeId.HasValue) {
                                int PaymentAccountBatchFor = 2;
                                if (ticketCustomerType == 1 || ticketCustomerType == 8)
                                    PaymentAccountBatchFor = 1;
                                if (ticketCustomerType == 3 || ticketCustomerType == 4)
                                    PaymentAccountBatchFor = 3;
                                if (Pos._paymentInCashAmount != 0.0)
                                    Functions.UpdateCash(saveState.ticketState.bulk, Settings.ShiftCashUpdateInAccountNo, Pos._paymentInCashAmount, PaymentAccountBatchFor, Users.CurrentUser.Id, Pos._CustomerID, Pos.pinNumber, (string)null, Pos._Type == Pos.TicketType.Sale ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>", Pos._DiscountOnTotal + Pos._DiscountOnItems, 202);
                                if (Pos._paymentByCardAmount != 0.0)
                                    Functions.UpdateCards(saveState.ticketState.bulk, Pos._paymentCardID, Pos._paymentByCardAmount, PaymentAccountBatchFor, Users.CurrentUser.Id, Pos._CustomerID, Pos.pinNumber, null, Pos._Type == Pos.TicketType.Sale ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>");
                            }
                        }
                        break;
                    case CustomerType.SavedSales:
                        if (Pos._PaidByCustomer != 0.0)
                            Functions.UpdateCash(saveState.ticketState.bulk, Settings.ShiftCashUpdateInAccountNo, (Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._PaidByCustomer, 7, Users.CurrentUser.Id, Pos._CustomerID, Pos.pinNumber, (string)null, Pos._Type == Pos.TicketType.Sale ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out, "<FirstInsertedID>", Pos._DiscountOnTotal + Pos._DiscountOnItems, 202);
                        break;
                    case CustomerType.HomeDelivery:
                        if (Pos._PaidByCustomer != 0.0)
                            Functions.UpdateCash(saveState.ticketState.bulk, Settings.ShiftCashUpdateInAccountNo, (Pos._Type == Pos.TicketType.Sale ? 1.0 : -1.0) * Pos._PaidByCustomer, 3, Users.CurrentUser.Id, Pos._CustomerID, Pos.pinNumber, (string)null, Pos._Type == Pos.TicketType.Sale ? Functions.CashInOrOut.Out : Functions.CashInOrOut.In, "<FirstInsertedID>", Pos._DiscountOnTotal + Pos._DiscountOnItems, 202);
                        break;
                }
                if (IdeaSettings.OfflineMode)
                    MessageBox.Show("currently disabled");
                else
                    msg.PleasewaitShow(new Action<PleaseWaitWindow>(saveState.RunTicketSave), (Action<PleaseWaitWindow>)(n => { }), (Action<PleaseWaitWindow>)null, "", false, false, 100);
            }
            else {
                return false;
            }
            return correct;
        }

        private static string EscapeSqlText(string value) {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
