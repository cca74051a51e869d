/*
 * Validates a finished café sale and records it through one queued IdeaBulkSql batch. The batch
 * holds the ticket header, its item lines, the stock movements and the cash or card entries.
 * SaveTicket reads the window's shared state (customer type, totals, ticket GUID and the SalesGrid
 * rows), rejects inconsistent tickets, and may fetch an electronic receipt before it builds the
 * batch. DoPostTicket attaches a result handler before it commits and executes the batch. On
 * success that handler refreshes cached stock, prints the receipt and may pass delivery orders to
 * RoboostPost. StartNextTicket runs last and clears the window for the next sale.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Fly;
using Privemex.Framework;
using LiveCharts.Configurations;
using QRCoder;
using PrintDialog=System.Windows.Controls.PrintDialog;
using System.Net;
using Newtonsoft.Json;
using RestSharp;

namespace Fly
{
    public partial class CafeFlyPOS: IdeaMdiChild, iAcceptCustomer, iAcceptTable, IPosWindow
    {
        /// <summary>
        /// Makes text fit inside a single-quoted SQL literal by doubling every single quote. A null
        /// becomes an empty string. For example, it's becomes it''s. Every free-text value placed
        /// between quotes in the statements below passes through here.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns false when a check fails or when the batch connection cannot open. Otherwise it
        /// returns true once the batch has been handed to posting. The database result itself is
        /// handled later, in DoPostTicket's result handler, so true here does not report that the
        /// rows were stored.
        /// </summary>
        public bool SaveTicket()
        {
            // Delivery sales are rejected without a selected customer. The next check applies the
            // same rule to every sale type when the MustSelectCustomersInSales setting is on.
            if((_CustomerType == CustomerType.HomeDelivery || _CustomerType == CustomerType.CallcenterDelivery) && _Customer == null)
            {
                msg.MessageBox("mustSelectCustomersInSales".Translate(), 10);
                return false;
            }
            
            if (Settings.MustSelectCustomersInSales && _Customer == null)
            {
                msg.MessageBox("mustSelectCustomersInSales".Translate(), 10);
                return false;
            }
            
            // The grand total is derived before the call-center checks because the totals
            // comparison below needs it. For example, SubTotal 100, discount 10, service charge 12
            // and VAT 14 give 100 - 10 + 12 + 14 = 116. The delivery charge is not part of _Total
            // and is added separately wherever it is needed.
            _Total = _SubTotal - _DiscountOnTotal + _ServiceCharge + _VatTotal;
            // A sale created from a call-center order must match that order in both directions,
            // item set and total, before anything is written.
            if (_CallcenterTicketID != 0)
            {
                List<int> orderedItems = new List<int>();
                // Only grid rows with a Total value count as sale lines, so empty rows are skipped
                // here and in the loops further down. orderedItems ends up holding each sold
                // ItemID once. Any sold item that is missing from _OrderItems stops the save.
                for(int i = 0; i < SalesGrid._Rows; i++)
                {
                    if(!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                    {
                        if(!orderedItems.Contains(SalesGrid._GetCellValue(i, "ItemID").ToInt()))
                            orderedItems.Add(SalesGrid._GetCellValue(i, "ItemID").ToInt());
                        if(!_OrderItems.Contains(SalesGrid._GetCellValue(i, "ItemID").ToInt()))
                        {
                            msg.MessageBox("theItem".Translate() + "\n" + SalesGrid._GetCellValue(i, "ItemID") + " - " + SalesGrid._GetCellValue(i, "ItemName") + "\n" + "wasNotFoundInTheSentOrder".Translate(), 10);
                            return false;
                        }
                    }
                }
                // This is the reverse check: every ordered item must appear in the grid. An
                // ordered id that ItemsLoader cannot resolve is passed over without a message,
                // because the condition also needs TryGetItem to succeed.
                foreach(int itemID in _OrderItems)
                {
                    ItemClass item;
                    if(!(orderedItems.Contains(itemID)) && ItemsLoader.TryGetItem(itemID.ToString(), false, out item))
                    {
                        msg.MessageBox(string.Format("{0}\n{1} - {2}\n{3}",
                                                     "theItem".Translate(),
                                                     itemID,
                                                     item.Name,
                                                     "wasOrderedButNotFound".Translate()), 10);
                        return false;
                    }
                }
                // Both sides are rounded to two decimals by formatting and parsing back, so small
                // floating-point differences do not count. For example, an order total of 125.004
                // and a _Total of 110 plus a delivery charge of 15 both become 125.00 and pass.
                if(_CallcenterOrderTotal.ToString("0.00").ToDouble() != (_Total + _DeliveryCharge).ToString("0.00").ToDouble())
                {
                    msg.MessageBox($"{"callcenterOrderTotalNotMatched".Translate()}", 10);
                    return false;
                }
            }

            // Separate-cashier mode and offline mode are refused together before any batch is
            // built.
            if (Settings.SeparateCashier && IdeaSettings.OfflineMode)
            {
                msg.MessageBox("can not use offline mode with Separate Cashier", 10);
                return false;
            }
            
            // A credit sale with no customer id cannot be booked to an account. The ticket is
            // therefore reset as well as rejected, so the cashier starts again.
            if (_CustomerType == CustomerType.Credit || _CustomerType == CustomerType.CreditInsurance)
            {
                if (_CustomerID == 0)
                {
                    msg.MessageBox("Error Saving Sales", 10);
                    ResetTicket();
                    return false;
                }
            }


            // These defaults are written into the ReceiptCode and ReceiptUUID columns when no
            // electronic receipt is requested, so those columns get empty strings. The receipt
            // time defaults to the logical time.
            String eReceiptUUID_temp = "";
            String eReceiptSigned_temp = "";
            String eReceiptCode_temp = "";
            DateTime ReceiptTime_temp = IdeaSettings.LogicalTime;
            // The same set of sale types and settings is tested again when the signed-receipt row
            // is queued. That keeps the values fetched here and the row inserted later in step.
            if (_CustomerType == CustomerType.Cash || _CustomerType == CustomerType.CallcenterBranchCollect || _CustomerType == CustomerType.Cash ||
                (_CustomerType == CustomerType.DineIn && Settings.EReceiptForCashSales) ||
                (_CustomerType == CustomerType.HomeDelivery) ||
                ((_CustomerType == CustomerType.CallcenterDelivery) && Settings.EReceiptForDeliverySales) ||
                (_CustomerType == CustomerType.Credit && Settings.EReceiptForCreditSales) ||
                (_CustomerType == CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales))
            {
                // Electronic receipts are requested only for sales, never for returns, and only
                // when the cloud claim allows them. geteReceiptJSON fills all four temporaries.
                if (Settings.CloudUserClaims.EReceiptEG && _Type == SalesTypeEnum.Sales)
                {
                    geteReceiptJSON(out eReceiptUUID_temp, out eReceiptSigned_temp, out eReceiptCode_temp, out ReceiptTime_temp);
                 }

            }

            long voucherId = 0;
            string strVouchers = "";

            bool retValue = true;

            // When reward points pay part of a cash or home-delivery sale, a voucher row is
            // created for the redeemed amount. The new voucher is already marked consumed by this
            // ticket's GUID and expires RewardExpirationInMonthes months after local time.
            if(rewardsCanPayAmount>0 && consumedSales.Count>0)
            {
                if (_CustomerType == CustomerType.Cash || _CustomerType == CustomerType.HomeDelivery)
                {
                    IdeaBulkSql vBulk = new IdeaBulkSql();
                    if(vBulk.OpenConnection())
                    {
                        vBulk.Exec("Insert Into Vouchers (Guid, VoucherCode, CustomerId, VoucherType, Value, CreationTime, CreationCloudLogin, CreationUserLogin, RedeemBefore, Consumed, ConsumedInSaleGuid, ConsumptionTime, ConsumptionBranchId, DateModified) Values " +
                                                  string.Format("(NewID(), '{0}', {1}, 0, {2}, '<LocalTime>', '{3}', '{4}', DATEADD(month, {5}, '<LocalTime>'), 1, '{6}', '<LocalTime>', {7}, '<LocalTime>')", Engines.GetRandomString(15), _CustomerID, rewardsCanPayAmount, EscapeSqlLiteral(IdeaSettings.CloudUser.Login), EscapeSqlLiteral(Users.CurrentUser.Name), Settings.RewardExpirationInMonthes, _TicketGUID, Settings.BranchCurrent.ID));
                        
                        // The earlier tickets whose rewards were redeemed are flagged through the
                        // id list. For example, consumedSales holding 3 and 7 gives "Id In (3,7)".
                        // The <LastInsertedID> token is left for IdeaBulkSql to fill with the
                        // voucher row's id.
                        vBulk.Then("Update PosTickets Set Redeemed=1, RedemptionVoucherId=<LastInsertedID> Where Id In (" + String.Join(",", consumedSales) + ")");
                        // vBulk is a separate batch from the ticket's own and runs now, inside a
                        // please-wait, before the ticket batch is even created. Its outcome
                        // therefore does not depend on whether the ticket later saves.
                        msg.PleasewaitShow((pleasewait) =>
                        {
                            vBulk.Execute();
                        }, (pleasewait) =>
                        {
                        }, null, "", false, false, 100);
                    }
                }
            }
            
            // The voucher ids used as payment are stored as one comma-separated text column. For
            // example, vouchers 5 and 9 give "5,9".
            if (consumedVouchers.Count > 0)
            {
                strVouchers = String.Join(",", consumedVouchers);
            }

            if (voucherId != 0)
            {
                strVouchers += string.Format("{0}{1}", consumedVouchers.Count > 0 ? "," : "", voucherId);
            }
            
            // This is the ticket's main batch, and everything from here on is queued into it. When
            // OpenConnection fails, nothing is queued or posted and SaveTicket returns false.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true, "PosSave CafeFly");
            if (bulk.OpenConnection(true))
            {
                // This is the customer type written for credit-style sales. It starts as Credit or
                // CreditInsurance from the insurance flag and may be overridden in the credit
                // case. The cash-operation choice after the item loops reads it again.
                int customerTypeForDataEntry = _InsuranceCustomer ? (int)CustomerType.CreditInsurance : (int)CustomerType.Credit;

                // Each case queues exactly one PosTickets insert with Exec. All later Then
                // statements and ItemWork calls refer back to that row. Amounts are multiplied by
                // 1 for a sale and by -1 for a return, so a return with a SubTotal of 50 is stored
                // as -50. SalesReturn is 1 for a sale and 2 for a return.
                switch (_CustomerType)
                {
                    
                    case CustomerType.Cash:
                    case CustomerType.CallcenterBranchCollect:
                        // A cash sale collected from the branch is stored as
                        // CallcenterBranchCollect with nothing paid and not collected. It also
                        // carries the call-center, channel and delivery-charge ids. A missing id
                        // is written as SQL Null.
                        if (_CustomerCollectFromBranch == true)
                        {
                            // A customer id of 0 is written as an empty quoted string rather than
                            // a number. The shift id is left as the <ServerCache> token keyed by
                            // the shift cash account number, for the batch to resolve.
                            bulk.Exec(
                                "Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, CallcenterOrderID, CallcenterOfficerID, ChannelID, DeliveryChargeID, CustomerCollectedFromBranch) " +
                                "Values(" + string.Format("{0}, {1}, {2}, {3}, {4}, {5}, '{6}','<LocalTime>', '{7}', {8}, {9}, {10}, {11}, {12}, {13}, '{14}', {15}, '<LocalTime>', {16}, {17}, '{18}', {19}, {20}, {21}, <ServerCache>[CurrentShiftIDFor_{22}], {23}, '{24}', '{25}', {26}, {27}, {28}, {29}, {30})",
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _SubTotal,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnTotal,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * VatValue._Text.ToDouble(),
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Total,
                                    0,
                                    0,
                                    _TicketGUID,
                                    Settings.MachineName,
                                    (int)CustomerType.CallcenterBranchCollect,
                                    _Type == SalesTypeEnum.Sales ? "1" : "2",
                                    "0",
                                    Users.CurrentUser.Id,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnItems,
                                    (pinNumber == -1 ) ? "null" : pinNumber.ToString(),
                                    EscapeSqlLiteral(_Memo),
                                    Settings.DefaultStore,
                                    (_CustomerID != 0 ) ? _CustomerID.ToString() : "''",
                                    rewardsCanPayAmount,
                                    strVouchers,
                                    _paymentAccountID,
                                    _paymentCardID,
                                    _paymentByCardAmount,
                                    Settings.ShiftCashUpdateInAccountNo,
                                    Offer._Text.Length == 0 ? "null" : Offer.Tag.ToString(),
                                    eReceiptCode_temp,
                                    eReceiptUUID_temp,
                                    _CallcenterTicketID != 0 ? _CallcenterTicketID.ToString() : "Null",
                                    _CallcenterOfficerID != 0 ? _CallcenterOfficerID.ToString() : "Null",
                                    _ChannelID != null ? _ChannelID.ToString() : "Null",
                                    _DeliveryChargeID != null ? _DeliveryChargeID.ToString() : "Null",
                                    _CustomerCollectFromBranch != null ? ((_CustomerCollectFromBranch == true) ? "1" : "0") : "Null"));
                        }
                        else
                        {
                            // With a separate cashier, the sale is stored as UncollectedSales with
                            // PaidByCustomer 0 and Collected 0, so a cashier settles it later.
                            // Otherwise it is stored as Cash with the signed total paid, the
                            // signed tendered amount in xPaid, and Collected 1.
                            bulk.Exec(
                                "Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID) " +
                                "Values(" + string.Format("{0}, {1}, {2}, {3}, {4}, {5}, '{6}','<LocalTime>', '{7}', {8}, {9}, {10}, {11}, {12}, {13}, '{14}', {15}, '<LocalTime>', {16}, {17}, '{18}', {19}, {20}, {21}, <ServerCache>[CurrentShiftIDFor_{22}], {23}, '{24}', '{25}', {26})",
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _SubTotal,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnTotal,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * VatValue._Text.ToDouble(),
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Total,
                                    Settings.SeparateCashier ? 0 : (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Total,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Tendered,
                                    _TicketGUID,
                                    Settings.MachineName,
                                    Settings.SeparateCashier ? (int)CustomerType.UncollectedSales : (int)CustomerType.Cash,
                                    _Type == SalesTypeEnum.Sales ? "1" : "2",
                                    Settings.SeparateCashier ? "0" : "1",
                                    Users.CurrentUser.Id,
                                    (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnItems,
                                    (pinNumber == -1) ? "null" : pinNumber.ToString(),
                                    EscapeSqlLiteral(_Memo),
                                    Settings.DefaultStore,
                                    (_CustomerID != 0) ? _CustomerID.ToString() : "''",
                                    rewardsCanPayAmount,
                                    strVouchers,
                                    _paymentAccountID,
                                    _paymentCardID,
                                    _paymentByCardAmount,
                                    Settings.ShiftCashUpdateInAccountNo,
                                    Offer._Text.Length == 0 ? "null" : Offer.Tag.ToString(),
                                    eReceiptCode_temp,
                                    eReceiptUUID_temp,
                                    _ChannelID != null ? _ChannelID.ToString() : "Null"));




                        }
                        break;
                    case CustomerType.Credit:
                    case CustomerType.CreditInsurance:
                        // The type written for a credit sale is decided by overrides in order, and
                        // a later match wins. Cash handling turns it into Cash or
                        // UncollectedSales, or into HomeDelivery when there is a delivery charge.
                        // A call-center ticket with a delivery charge gives CallcenterDelivery.
                        // Collect-from-branch, or a call-center ticket without a delivery charge,
                        // gives CallcenterBranchCollect.
                        if (_Customer.Calculations[0].HandleSalesAsCash == true)
                        {
                            if (Settings.SeparateCashier)
                                customerTypeForDataEntry = (int)CustomerType.UncollectedSales;
                            else
                                customerTypeForDataEntry = (int)CustomerType.Cash;
                            if (_DeliveryChargeID != null)
                                customerTypeForDataEntry = (int)CustomerType.HomeDelivery;
                        }

                        if (_DeliveryChargeID != null && _CallcenterTicketID > 0)
                            customerTypeForDataEntry = (int)CustomerType.CallcenterDelivery;

                        if ((_DeliveryChargeID == null && _CallcenterTicketID > 0) || _CustomerCollectFromBranch == true)
                            customerTypeForDataEntry = (int)CustomerType.CallcenterBranchCollect;

                        // The stored total includes _Fees, and the paid amounts exclude the
                        // delivery charge. For example, a customer paying 150 with a delivery
                        // charge of 20 gives 130 in PaidByCustomer and xPaid, or 0 in both under a
                        // separate cashier. CreditMustPay is always 130. Collected is 1 only when
                        // the written type is Cash. Delivered is 0 for delivery or
                        // collect-from-branch tickets and Null otherwise.
                        bulk.Exec(
                            "Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, NewBalance , ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, PaidByVouchers, xMemo, StoreId, zEndTime, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, SubCustomerID, DeliveryChargeValue, DeliveryChargeID, Delivered, CreditMustPay, CallcenterOrderID, CallcenterOfficerID, ChannelID, CustomerCollectedFromBranch) " +
                            "values(" + string.Format("{0}, {1}, {2}, {3}, {4}, {5}, '{6}',{7}, '<LocalTime>', '{8}', {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, '{17}', {18}, '<LocalTime>', {19}, {20}, {21}, <ServerCache>[CurrentShiftIDFor_{22}], {23}, '{24}', '{25}', {26}, {27}, {28}, {29}, {30}, {31}, {32}, {33}, {34})",
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _SubTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * VatValue._Text.ToDouble(),
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * (_Total + _Fees),
                                Settings.SeparateCashier ? 0 : _PaidByCustomer - _DeliveryCharge,
                                Settings.SeparateCashier ? 0 : _PaidByCustomer - _DeliveryCharge,
                                _TicketGUID,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _NewDepit,
                                Settings.MachineName,
                                customerTypeForDataEntry,
                                _Type == SalesTypeEnum.Sales ? "1" : "2",
                                (customerTypeForDataEntry == (int)CustomerType.Cash) ? "1" : "0", // if the customer is a cash customer then no depit
                                Users.CurrentUser.Id,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnItems,
                                (pinNumber == -1) ? "null" : pinNumber.ToString(),
                                _CustomerID,
                                rewardsCanPayAmount,
                                EscapeSqlLiteral(_Memo),
                                Settings.DefaultStore,
                                _paymentAccountID,
                                _paymentCardID,
                                _paymentByCardAmount,
                                Settings.ShiftCashUpdateInAccountNo,
                                Offer._Text.Length == 0 ? "null" : Offer.Tag.ToString(),
                                eReceiptCode_temp,
                                eReceiptUUID_temp,
                                _SubCustomerID != null ? _SubCustomerID.ToString() : "NULL",
                                _DeliveryCharge,
                                _DeliveryChargeID != null ? _DeliveryChargeID.ToString() : "Null",
                                (_DeliveryChargeID != null || _CustomerCollectFromBranch != null) ? "0" : "Null",
                                _PaidByCustomer - _DeliveryCharge,
                                _CallcenterTicketID != 0 ? _CallcenterTicketID.ToString() : "Null",
                                _CallcenterOfficerID != 0 ? _CallcenterOfficerID.ToString() : "Null",
                                _ChannelID != null ? _ChannelID.ToString() : "Null",
                                _CustomerCollectFromBranch != null ? ((_CustomerCollectFromBranch == true) ? "1" : "0") : "Null"
                                ));

                        // Under a separate cashier, money paid on an ordinary credit sale is
                        // queued for the cashier as a pending amount linked to the new ticket.
                        // Delivery, collect-from-branch and uncollected-sale tickets are excluded.
                        if (Settings.SeparateCashier && _PaidByCustomer != 0)
                        {
                            if (_DeliveryChargeID == null && _CustomerCollectFromBranch == null && customerTypeForDataEntry != (int)CustomerType.UncollectedSales)
                            {
                                bulk.Then("INSERT INTO PosSeparateCashierCredit (Amount, Collected, CustomerID, RemainOnAccount, TicketID, GUID, DateModified)" +
                                          string.Format("VALUES({0}, 0, {1}, {2}, <LastInsertedID>, '{3}', GetDate())", _PaidByCustomer, _CustomerID, _NewDepit, _TicketGUID));
                            }
                        }
                        break;
                    case CustomerType.HomeDelivery:
                    case CustomerType.CallcenterDelivery:
                        // Delivery tickets start undelivered and uncollected, with xPaid 0.
                        // PaidByCustomer holds the negated signed amount, so a sale where the
                        // customer paid 40 stores -40. The written type is HomeDelivery unless a
                        // call-center ticket id is present.
                        bulk.Exec(
                            "Insert into PosTickets (SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, DeliveryBoyID, PaidByVouchers, PaidUsingVouchers, CallcenterOrderID, CallcenterOfficerID, DeliveryChargeValue, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID, DeliveryChargeID, Delivered) " +
                            "values(" + string.Format("{0}, {1}, {2}, {3}, {4}, 0, '{5}','<LocalTime>', '{6}', {7}, {8}, 0, {9}, {10}, {11}, {12}, '{13}', {14}, '<LocalTime>', {15}, {16}, '{17}', {18}, {19}, {20}, <ServerCache>[CurrentShiftIDFor_{21}], {22}, '{23}', '{24}', {25}, {26}, 0)",
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _SubTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * VatValue._Text.ToDouble(),
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Total,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * -_PaidByCustomer,
                                _TicketGUID,
                                Settings.MachineName,
                                (_CallcenterTicketID == 0) ? (int)CustomerType.HomeDelivery : (int)CustomerType.CallcenterDelivery,
                                _Type == SalesTypeEnum.Sales ? "1" : "2",
                                Users.CurrentUser.Id,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnItems,
                                (pinNumber == -1) ? "null" : pinNumber.ToString(),
                                _CustomerID,
                                EscapeSqlLiteral(_Memo),
                                Settings.DefaultStore,
                                _DeliveryBoyID,
                                rewardsCanPayAmount,
                                strVouchers,
                                _CallcenterTicketID != 0 ? _CallcenterTicketID.ToString() : "Null",
                                _CallcenterOfficerID != 0 ? _CallcenterOfficerID.ToString() : "Null",
                                _DeliveryCharge,
                                Settings.ShiftCashUpdateInAccountNo,
                                Offer._Text.Length == 0 ? "null" : Offer.Tag.ToString(),
                                eReceiptCode_temp,
                                eReceiptUUID_temp,
                                _ChannelID != null ? _ChannelID.ToString() : "Null",
                                _DeliveryChargeID != null ? _DeliveryChargeID.ToString() : "Null"
                                ));
                        break;
                    
                    // Dine-in tickets record the service-charge percent and amount and the table
                    // text from TableID. Nothing is marked paid or collected here.
                    case CustomerType.DineIn:
                        bulk.Exec(
                            "Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, PaymentAccountID, PaymentCardID, PaymentByCardAmount, ShiftID, OfferID, ReceiptCode, ReceiptUUID, ChannelID, DineInServiceChargePercent, ServiceCharge, TableID) " +
                            "Values(" + string.Format("{0}, {1}, {2}, {3}, 0, 0, '{4}','<LocalTime>', '{5}', {6}, {7}, 0, {8}, {9}, {10}, '{11}', {12}, '<LocalTime>', {13}, {14}, '{15}', {16}, {17}, {18}, <ServerCache>[CurrentShiftIDFor_{19}], {20}, '{21}', '{22}', {23}, {24}, {25}, '{26}')",
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _SubTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * VatValue._Text.ToDouble(),
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Total,
                                _TicketGUID,
                                Settings.MachineName,
                                (int)_CustomerType,
                                _Type == SalesTypeEnum.Sales ? "1" : "2",
                                Users.CurrentUser.Id,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnItems,
                                (pinNumber == -1) ? "null" : pinNumber.ToString(),
                                EscapeSqlLiteral(_Memo),
                                Settings.DefaultStore,
                                (_CustomerID != 0) ? _CustomerID.ToString() : "''",
                                rewardsCanPayAmount,
                                strVouchers,
                                _paymentAccountID,
                                _paymentCardID,
                                _paymentByCardAmount,
                                Settings.ShiftCashUpdateInAccountNo,
                                Offer._Text.Length == 0 ? "null" : Offer.Tag.ToString(),
                                eReceiptCode_temp,
                                eReceiptUUID_temp,
                                _ChannelID != null ? _ChannelID.ToString() : "Null",
                                _ServiceChargePercent,
                                _ServiceCharge,
                                EscapeSqlLiteral(TableID._Text)
                                ));
                        break;
                    // A saved sale stores _SaleName in the subCustomer column and, without a
                    // separate cashier, the signed amount paid.
                    case CustomerType.SavedSales:
                        bulk.Exec(
                            "Insert into PosTickets (SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, subCustomer, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, ShiftID, OfferID, ReceiptCode, ReceiptUUID) " +
                            "values(" + string.Format("{0}, {1}, {2}, {3}, {4}, 0, '{5}', '{6}', '<LocalTime>', '{7}', {8}, {9}, 0, {10}, {11}, {12}, {13}, '{14}', {15}, '<LocalTime>', <ServerCache>[CurrentShiftIDFor_{16}], {17}, '{18}', '{19}')",
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _SubTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnTotal,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * VatValue._Text.ToDouble(),
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _Total,
                                Settings.SeparateCashier ? 0 : (_Type == SalesTypeEnum.Sales ? 1 : -1) * _PaidByCustomer,
                                _TicketGUID,
                                EscapeSqlLiteral(_SaleName),
                                Settings.MachineName,
                                (int)CustomerType.SavedSales,
                                _Type == SalesTypeEnum.Sales ? "1" : "2",
                                Users.CurrentUser.Id,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _DiscountOnItems,
                                (pinNumber == -1) ? "null" : pinNumber.ToString(),
                                _CustomerID,
                                EscapeSqlLiteral(_Memo),
                                Settings.DefaultStore,
                                Settings.ShiftCashUpdateInAccountNo,
                                Offer._Text.Length == 0 ? "null" : Offer.Tag.ToString(),
                                eReceiptCode_temp,
                                eReceiptUUID_temp));


                        break;
                }

                // The originating call-center order is linked to the new ticket id and set to
                // status 3. ActualSalesTotal receives _Total without the delivery charge.
                if (_CallcenterTicketID != 0)
                {
                    bulk.Then(
                        string.Format("Update CallCenterTickets Set SalesID=<LastInsertedID>, ActualSalesTotal={0}, OrderStatus=3 Where ID={1}",
                            _Total, _CallcenterTicketID));
                }

                if (_CustomerType == CustomerType.Cash || _CustomerType == CustomerType.CallcenterBranchCollect ||
                    (_CustomerType == CustomerType.DineIn && Settings.EReceiptForCashSales) ||
                    (_CustomerType == CustomerType.HomeDelivery) ||
                    ((_CustomerType == CustomerType.CallcenterDelivery) && Settings.EReceiptForDeliverySales) ||
                    (_CustomerType == CustomerType.Credit && Settings.EReceiptForCreditSales) ||
                    (_CustomerType == CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales))
                {
                    if (Settings.CloudUserClaims.EReceiptEG && _Type == SalesTypeEnum.Sales)
                    {
                        // The signed receipt row is queued only under the same conditions that
                        // fetched it. It links to the new ticket through <LastInsertedID>, escapes
                        // only the signed document text, and formats the signing time as
                        // yyyy/MM/dd HH:mm:ss.
                        bulk.Then(
                            "INSERT INTO PosTicketsSigned (TicketID, TaxAuthorityUUID, TicketSigned, IsReceipt, InvoiceCode, SigningDate) VALUES (<LastInsertedID>, '"
                                + eReceiptUUID_temp + "', '"
                                + EscapeSqlLiteral(eReceiptSigned_temp) + "', 1, '"
                                + eReceiptCode_temp + "', '"
                                + ReceiptTime_temp.ToString("yyyy/MM/dd HH:mm:ss") + "')");
                    }
                }

                // This collects a comma-terminated list of item ids whose stock must be re-read
                // once the batch has run. For example, "12,15,". DoPostTicket trims the final
                // comma.
                string itemsIdForWork = "";
                // The first pass over the grid queues the PosItems lines and the ItemsWork sale
                // stamps. Stock movements come in the second pass, and this order leaves the
                // recalculated cost in the grid before that pass reads it.
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                    {
                        double itemCostPrice = SalesGrid._GetCellValue(i,"CostPrice").ToDouble();
                        bool handled = false;

                        List<RecipesClass> components;
                        // A recipe item is booked as its ingredients plus one line for the item
                        // itself. Each ingredient gets an IsContent=1 line whose quantities are
                        // the grid packs times the component's packs and units. The item's own
                        // line keeps IsContent 0.
                        if (Recipes.TryGetRecipe(SalesGrid._GetCellValue(i, "ItemID").ToInt(), out components))
                        {
                            itemCostPrice = 0;
                            foreach (RecipesClass component in components)
                            {
                                // The recipe's cost is the sum of each component's cost times its
                                // quantity in packs. For example, cost 20 with 1 pack and 3 units
                                // of 4 parts gives 20 × (1 + 3/4) = 35.
                                itemCostPrice += component.CostPrice *
                                                 (component.Packs + component.Units / component.Parts.ToDouble());
                                
                                bulk.Then("Insert Into PosItems (TicketID, ItemID, Packs, Units, SalesPrice, IsContent, Cost, Discount, VatPercent, Parts) " +
                                              string.Format("Values (<LastInsertedID>, {0}, {1}, {2}, {3}, 1, {4}, 0, 0, {5})",
                                                  component.RecipeItemID,
                                                  (_Type == SalesTypeEnum.Sales ? 1 : -1) * SalesGrid._GetCellValue(i, "Packs").ToDouble() *
                                                  component.Packs,
                                                  (_Type == SalesTypeEnum.Sales ? 1 : -1) * SalesGrid._GetCellValue(i, "Packs").ToInt() *
                                                  component.Units,
                                                  component.SalesPrice,
                                                  component.CostPrice,
                                                  component.Parts));
                                // Each ingredient is stamped as just sold. When the reorder
                                // setting is on, it is also made visible for reordering.
                                bulk.Then("Update ItemsWork Set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " +
                                          (Settings.ReorderEnableViaSales
                                              ? ", ReOrderVisible=1, ReorderDifficult=0"
                                              : "") +
                                          ", DateModified='<LocalTime>' Where ItemID = " +
                                          component.RecipeItemID);
                            }

                            // A cost that comes out as NaN, for example from 0/0 in a component's
                            // units over parts, falls back to 80% of the sales price. A price of
                            // 50 gives 40.
                            if (double.IsNaN(itemCostPrice))
                            {
                                itemCostPrice = SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * 0.80d;
                            }

                            // The summed cost is written back into the grid so that the second
                            // pass hands this cost, not the original cell value, to ItemWork.
                            SalesGrid._SetCellValue(i, "CostPrice", itemCostPrice.ToString());
                            handled = true;
                        }

                        if (double.IsNaN(itemCostPrice))
                        {
                            itemCostPrice = SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * 0.80d;
                        }
                        
                        // A non-empty expiry date is rewritten to the 28th of its month in
                        // yyyy/MM/28 form, and an empty one is stored as ''. Grid cells such as
                        // SalesPrice, Discount, VatPercent and Parts are pasted into the statement
                        // as raw text. An empty OfferID becomes null.
                        bulk.Then("Insert Into PosItems (TicketID, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, ItemsOfferID) " +
                          "Values (<LastInsertedID>, " + SalesGrid._GetCellValue(i, "ItemID") + ", " + ((_Type == SalesTypeEnum.Sales ? 1 : -1) * SalesGrid._GetCellValue(i, "Packs").ToDouble()) + ", " + ((_Type == SalesTypeEnum.Sales ? 1 : -1) * SalesGrid._GetCellValue(i, "Units").ToDouble()) + ", '" + (SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") + "', " + SalesGrid._GetCellValue(i, "SalesPrice") + ", " + 0 + ", " + itemCostPrice.ToString() + ", " + SalesGrid._GetCellValue(i, "Discount") + ", " + "0" + ", '', " + SalesGrid._GetCellValue(i, "VatPercent") + ", " + SalesGrid._GetCellValue(i, "Parts") + ", " + (SalesGrid._GetCellValue(i, "OfferID").Length == 0 ? "null" : SalesGrid._GetCellValue(i, "OfferID")) +  ")");

                        // handled suppresses the reorder flags on a recipe item's own row, because
                        // its ingredients already received them above.
                        bulk.Then("Update itemsWork set ReOrderDateRank='<LocalTime>', LastSold='<LocalTime>' " + (Settings.ReorderEnableViaSales && !handled ? ", ReOrderVisible=1, ReorderDifficult=0" : "") + ", DateModified='<LocalTime>' Where ItemID=" + SalesGrid._GetCellValue(i, "ItemID"));
                    }
                }

                // The second pass queues the stock movements through Functions.ItemWork. Stock
                // goes out for a sale and in for a return.
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                    {
                        // ServiceItem must hold "True" or "False", since bool.Parse throws on
                        // anything else. Service items neither join the stock refresh list nor
                        // pass true to ItemWork.
                        bool recipeAndNotService = !(bool.Parse(SalesGrid._GetCellValue(i, "ServiceItem")));

                        List<RecipesClass> components;
                        if (Recipes.TryGetRecipe(SalesGrid._GetCellValue(i, "ItemID").ToInt(), out components))
                        {
                            foreach (RecipesClass component in components)
                            {
                                itemsIdForWork += $"{component.RecipeItemID},";
                                if (component.IsExpirable == true)
                                {
                                    // Non-expirable stock needs no date, so this fixed far-future
                                    // value stands in when no stored date for the ingredient is
                                    // found.
                                    DateTime maxExpiryDate = new DateTime(2099, 12, 31);
                                    // The cached work rows for this ingredient in the default
                                    // store are sorted newest expiry first. The first row's date
                                    // is used when it is not empty.
                                    DataRow[] expiryDates =
                                        ItemsLoader.work.Select(string.Format("Item_ID={0} and StoreID={1}", component.RecipeItemID, Settings.DefaultStore));

                                    if (expiryDates.Length != 0)
                                    {
                                        DataTable sortedDates = expiryDates.CopyToDataTable();
                                        DataView dv = sortedDates.DefaultView;
                                        dv.Sort = "ExpiryDate DESC";
                                        sortedDates = dv.ToTable();
                                        if (sortedDates.Rows[0]["ExpiryDate"].ToString().Length > 0)
                                        {
                                            maxExpiryDate = DateTime.Parse(sortedDates.Rows[0]["ExpiryDate"].ToString());
                                        }
                                    }
                                    
                                    Functions.ItemWork(bulk, _Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, component.RecipeItemID, SalesGrid._GetCellValue(i, "Packs").ToInt() * component.Packs, SalesGrid._GetCellValue(i, "Packs").ToInt() * component.Units, component.SalesPrice, component.CostPrice, _Type == SalesTypeEnum.Sales ? Fly.ItemOperations.salesOfIngredients : Fly.ItemOperations.salesReturnOfIngredients, component.Parts, maxExpiryDate, recipeAndNotService, _CustomerID, pinNumber, -1, "");
                                }
                                else
                                {
                                    Functions.ItemWork(bulk, _Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, component.RecipeItemID, SalesGrid._GetCellValue(i, "Packs").ToInt() * component.Packs, SalesGrid._GetCellValue(i, "Packs").ToInt() * component.Units, component.SalesPrice, component.CostPrice, _Type == SalesTypeEnum.Sales ? Fly.ItemOperations.salesOfIngredients : Fly.ItemOperations.salesReturnOfIngredients, component.Parts, recipeAndNotService, _CustomerID, pinNumber, -1);
                                }
                            }

                            // Once a recipe's ingredients have been moved, the recipe item itself
                            // is not added to the refresh list, and ItemWork gets false for it
                            // below.
                            recipeAndNotService = false;
                        }

                        if (recipeAndNotService)
                        {
                            itemsIdForWork += $"{SalesGrid._GetCellValue(i, "ItemID").ToInt()},";
                        }

                        // The item's own movement is still queued for recipe items, with the flag
                        // above now false. An expirable row must hold a parseable ExpiryDate,
                        // because DateTime.Parse throws on an empty one. Packs, Units and ItemID
                        // go through int.Parse here.
                        if (bool.Parse(SalesGrid._GetCellValue(i, "Expirable")) == true)
                        {
                            Functions.ItemWork(bulk, _Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(SalesGrid._GetCellValue(i, "ItemID")), int.Parse(SalesGrid._GetCellValue(i, "Packs")), int.Parse(SalesGrid._GetCellValue(i, "Units")), SalesGrid._GetCellValue(i, "SalesPrice").ToDouble(), SalesGrid._GetCellValue(i, "CostPrice").ToDouble(), _Type == SalesTypeEnum.Sales ? Fly.ItemOperations.sales : Fly.ItemOperations.salesReturn, SalesGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")), recipeAndNotService, _CustomerID, pinNumber, -1, "");
                        }
                        else
                        {
                            Functions.ItemWork(bulk, _Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(SalesGrid._GetCellValue(i, "ItemID")), int.Parse(SalesGrid._GetCellValue(i, "Packs")), int.Parse(SalesGrid._GetCellValue(i, "Units")), SalesGrid._GetCellValue(i, "SalesPrice").ToDouble(), SalesGrid._GetCellValue(i, "CostPrice").ToDouble(), _Type == SalesTypeEnum.Sales ? Fly.ItemOperations.sales : Fly.ItemOperations.salesReturn, SalesGrid._GetCellValue(i, "Parts").ToInt(), recipeAndNotService, _CustomerID, pinNumber, -1);
                        }
                    }
                }

                // Cash and card entries are booked by customer type. Types with no case, such as
                // DineIn, CreditInsurance and CallcenterDelivery, book none here. Every call
                // passes the <FirstInsertedID> token along with the combined discount, which is
                // booked under SalesDiscount.
                switch (_CustomerType)
                {
                    case CustomerType.Cash:

                        // Money is booked at once only when no separate cashier collects it and
                        // the sale is not collected from the branch. The cash and card parts are
                        // booked separately, and only when they are non-zero.
                        if ((Settings.SeparateCashier == false) && (_CustomerCollectFromBranch != true))
                        {
                            if (_paymentInCashAmount != 0)
                            {
                                Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, _paymentInCashAmount, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, _CustomerID, pinNumber, null,
                                    (_Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out),
                                    "<FirstInsertedID>", _DiscountOnTotal + _DiscountOnItems, (int)CashOperations.SalesDiscount);
                            }

                            if (_paymentByCardAmount != 0)
                            {
                                Functions.UpdateCards(bulk,_paymentCardID, _paymentByCardAmount, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, _CustomerID, pinNumber, null,
                                    (_Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out),
                                    "<FirstInsertedID>");
                            }
                        }
                        break;
                     
                    case CustomerType.Credit:
                        // Credit sales book payment only when something was paid, no separate
                        // cashier exists and there is no delivery charge. The cash operation
                        // follows the written type. For example, a customer whose sales are
                        // handled as cash, without a separate cashier, is written as Cash and
                        // books CashSalesPayment.
                        if (Settings.SeparateCashier == false && _PaidByCustomer != 0 && _DeliveryChargeID == null)
                        {
                            int cashOperation = (int)CashOperations.CreditSalesPayment;
                            if (customerTypeForDataEntry == (int)CustomerType.Cash || customerTypeForDataEntry == (int)CustomerType.CallcenterBranchCollect) cashOperation = (int)CashOperations.CashSalesPayment;
                            if (customerTypeForDataEntry == (int)CustomerType.HomeDelivery || customerTypeForDataEntry == (int)CustomerType.CallcenterDelivery) cashOperation = (int)CashOperations.DeliverySalesPayment;
                            if (_paymentInCashAmount != 0)
                            {
                                Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, _paymentInCashAmount, cashOperation, Users.CurrentUser.Id, _CustomerID, pinNumber, null,
                                    (_Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out),
                                    "<FirstInsertedID>", _DiscountOnTotal + _DiscountOnItems, (int)CashOperations.SalesDiscount);
                            }

                            if (_paymentByCardAmount != 0)
                            {
                                Functions.UpdateCards(bulk, _paymentCardID, _paymentByCardAmount, cashOperation, Users.CurrentUser.Id, _CustomerID, pinNumber, null,
                                    (_Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out),
                                    "<FirstInsertedID>");
                            }
                        }
                        break;
                    
                    case CustomerType.SavedSales:
                        // A saved sale books the signed amount paid as one cash entry.
                        if (_PaidByCustomer != 0)
                        {
                            Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, (_Type == SalesTypeEnum.Sales ? 1 : -1) * _PaidByCustomer, (int)CashOperations.SavedSalesPayment, Users.CurrentUser.Id, _CustomerID, pinNumber, null,
                                (_Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.In : Functions.CashInOrOut.Out),
                                "<FirstInsertedID>", _DiscountOnTotal + _DiscountOnItems, (int)CashOperations.SalesDiscount);
                        }
                        break;

                    case CustomerType.HomeDelivery:
                        // The test is on _PaidByCustomer, but the amount booked is the signed cash
                        // part. The direction is Out for a sale and In for a return.
                        if (_PaidByCustomer != 0)
                        {
                            Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo,
                                (_Type == SalesTypeEnum.Sales ? 1 : -1) * _paymentInCashAmount, (int)CashOperations.DeliverySalesPayment, Users.CurrentUser.Id, _CustomerID,
                                pinNumber, null,
                                _Type == SalesTypeEnum.Sales ? Functions.CashInOrOut.Out : Functions.CashInOrOut.In, 
                                "<FirstInsertedID>", _DiscountOnTotal + _DiscountOnItems, (int)CashOperations.SalesDiscount);
                        }
                        break;
                    
                }

                // In offline mode the queued batch is never executed, and retValue stays true.
                if (IdeaSettings.OfflineMode)
                {
                    MessageBox.Show("currently disabled");
                }
                else
                {
                    // Posting runs under a please-wait window. The result handler that
                    // DoPostTicket attaches carries out every follow-up step.
                    msg.PleasewaitShow((pleasewait) =>
                    {
                        pleasewait.SetMessage("exportingTicket".Translate());
                        DoPostTicket(bulk, itemsIdForWork);
                    }, (pleasewait) =>
                    {
                    }, null, "", false, false, 100);
                }
            }
            else
            {
                retValue = false;
            }
            return retValue;
        }

        // What follows the saving of a ticket: sends the batch (once per ticket GUID), then refreshes the stock of the sold items,
        // prints the receipt, passes delivery orders to Roboost and starts the next ticket.
        private void DoPostTicket(IdeaBulkSql bulk, string itemsIdForWork)
        {
            // The handler is attached before Commit and Execute, so it is in place when results
            // arrive. Its body runs on the window's dispatcher because it touches UI state.
            bulk.Results += (s6, e6) =>
            {
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    // An aborted batch offers to discard the ticket and start a new one.
                    if (e6.Result.Abort)
                    {
                        string callCenterOrder = "";
                        if (_CallcenterTicketID != 0)
                        {
                            callCenterOrder = "callcenterOrderCanceledOrTransfered".Translate() + "\n" + "or".Translate() + "\n";
                        }
                        if (new IdeaMessage().Confirm(callCenterOrder + "bulkOperationExecutedBefore".Translate() + "\nهل تود تصفير الأصناف؟", true))
                        {
                            StartNextTicket();
                            return;
                        }
                        else
                        {
                            // When the cashier keeps the ticket, it gets a fresh GUID. A later
                            // save then is not matched by the GUID lookup that the batch was run
                            // with.
                            _TicketGUID = Engines.GetGuid();
                        }
                    }
                    if (e6.Result.IsSuccessful)
                    {
                        // The stock query is queued after Commit only when there are ids to
                        // refresh, and the handler expects it as the last entry in Gets. The
                        // length test ensures that entry is only read when that query was added. A
                        // non-empty table updates the local work cache and is broadcast to the
                        // branch's login as "works" followed by its JSON.
                        if (itemsIdForWork.Length > 0 && e6.Result.Gets[e6.Result.Gets.Count - 1].Table.Rows.Count > 0)
                        {
                            CacheHandler.UpdateWorkLoader(e6.Result.Gets[e6.Result.Gets.Count - 1].Table);
                            string serializedWorkTable = JsonConvert.SerializeObject(e6.Result.Gets[e6.Result.Gets.Count - 1].Table) ?? "";
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + serializedWorkTable, Settings.BranchCurrent.LoginName);
                        }
                        // A finished call-center sale tells every listener to refresh the
                        // call-center cache and closes the order-notification window if it is
                        // open.
                        if (_CallcenterTicketID != 0)
                        {
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*");
                            IdeaMdiChild window;
                            if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready("callCenterOrderNotify".Translate(), out window, false))
                            {
                                window.Close();
                            }
                        }
                        if (Settings.ReceiptPrintingCashEnabled)
                        {
                            // Execs[0] is the ticket insert queued first by SaveTicket, so its
                            // LastInsertedID is the new ticket's id.
                            Printing.SalesReceipt(e6.Result.Execs[0].LastInsertedID, Settings.SalesReceiptTemplate, "");
                        }
                        if (Settings.CloudUserClaims.Roboost)
                        {
                            // Home or call-center deliveries, and credit sales that carry both a
                            // delivery charge and a sub-customer, are passed on. The ticket id and
                            // the batch's local time go with them.
                            if (_CustomerType == CustomerType.HomeDelivery || _CustomerType == CustomerType.CallcenterDelivery || (_DeliveryChargeID != null && _SubCustomerID != null))
                            {
                                RoboostPost(e6.Result.Execs[0].LastInsertedID, e6.Result.LocalTime);
                            }
                        }
                        StartNextTicket();
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };

            bulk.Commit();
            if (itemsIdForWork.Length > 0)
            {
                // The trailing comma is removed before the ids go into the IN list. For example,
                // "12,15," becomes "12,15".
                bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
            }

            // For call-center sales, the query string carries two selects separated by '|': the
            // ticket by its GUID, and the order if it has status 5 or belongs to another delivery
            // branch.
            if (_CallcenterTicketID != 0)
            {
                bulk.Execute($"Select ID From PosTickets Where GUID='{_TicketGUID}'|" +
                    $"SELECT ID FROM CallCenterTickets WHERE (OrderStatus=5 OR DeliveryBranchID!={Settings.BranchCurrent.ID}) AND ID={_CallcenterTicketID}", Settings.SeparateCashier ? "unCollectedSales" : "", true);
            }
            else
            {
                bulk.Execute("Select ID From PosTickets Where GUID='" + _TicketGUID + "'", Settings.SeparateCashier ? "unCollectedSales" : "", true);
            }
        }

        // Empties the window and asks for the kind of the next sale, once the save that is running has ended.
        private void StartNextTicket()
        {
            // ApplicationIdle priority lets the current handler and pending UI work finish before
            // the window is reset and the sale-type menu opens.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ResetTicket();
                new CafeFlyPOSMenu { _ref = this }.ShowDialog();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        // Hands a delivery order to Roboost, the delivery service.
        private void RoboostPost(long ticketID, DateTime ticketTime)
        {
            // Seconds are fixed to 00, and the Z is literal text, so the ticket time is sent as
            // given, with no conversion.
            string roboostReadyTime = ticketTime.ToString("yyyy-MM-ddTHH:mm:00Z");
            // A sub-customer, when present, replaces the main customer as the one whose name,
            // phones and first address are sent.
            int customerID = _CustomerID;
            if (_SubCustomerID != null)
                customerID = _SubCustomerID.ToInt();

            Customers.CustomerClass customer;
            if (!Customers.TryGetCustomer(customerID, out customer))
            {
                msg.MessageBox("customerNotFound".Translate(), 10);
                return;
            }
            if (customer.Addresses.Count == 0)
            {
                msg.MessageBox("customerHasNoDeliveryAddress".Translate(), 10);
                return;
            }

            // All telephone numbers are joined with " - ", and the last three characters remove
            // the trailing separator. For example, two phones A and B give "A - B".
            string telephones = "";
            foreach (var telephone in customer.Telephones)
            {
                telephones += telephone.Tel + " - ";
            }
            if (telephones.Length > 0)
                telephones = telephones.Substring(0, telephones.Length - 3);

            string itemsJSON = "", skillsJSON = "";
            // Only grid rows with a SalesPrice are sent. Numbers are formatted with the invariant
            // culture, so decimals always use a point, although SalesPrice itself is read with
            // double.Parse in the current culture. The quantity is packs plus units over parts, so
            // 2 packs and 1 unit of 4 parts gives 2.25.
            for (int r = 0; r < SalesGrid._Rows; r++)
            {
                if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(r, "SalesPrice")))
                {
                    itemsJSON += string.Format(CultureInfo.InvariantCulture, "{{\"ProductID\": \"{0}\", \"ProductName\": \"{1}\", \"UnitPrice\": {2}, \"Quantity\": {3}, \"Note\": \"\", \"IsTopPriority\": false}},",
                        Functions.JsonText(SalesGrid._GetCellValue(r, "ItemID")),
                        Functions.JsonText(SalesGrid._GetCellValue(r, "ItemName")),
                        double.Parse(SalesGrid._GetCellValue(r, "SalesPrice")),
                        SalesGrid._GetCellValue(r, "Packs").ToDouble() + (SalesGrid._GetCellValue(r, "Units").ToDouble() / SalesGrid._GetCellValue(r, "Parts").ToDouble()));

                    // Items whose name contains the literal text [SKILL] are also listed as
                    // skills, keyed by their item id.
                    if (Engines.IsRegexMatchExists(SalesGrid._GetCellValue(r, "ItemName"), @"\[SKILL\]"))
                    {
                        skillsJSON += "{\"Code\": \"" + Functions.JsonText(SalesGrid._GetCellValue(r, "ItemID")) + "\", \"Name\": \"" + Functions.JsonText(SalesGrid._GetCellValue(r, "ItemName")) + "\"},";
                    }
                }
            }
            // Each entry was appended with a trailing comma, so the last character is dropped
            // before the list goes inside square brackets.
            if (itemsJSON.Length > 0)
                itemsJSON = itemsJSON.Substring(0, itemsJSON.Length - 1);
            if (skillsJSON.Length > 0)
                skillsJSON = skillsJSON.Substring(0, skillsJSON.Length - 1);

            // The order id and order number are the branch id and ticket id joined by a dash, for
            // example "4-1203". Total and BalanceDue both include the delivery charge: 110 plus 15
            // sends 125. Coordinates are sent as 0, and only the customer's first address is used.
            string roboostJSON = "{\"APIKey\": \"" + Functions.JsonText(Settings.RoboostAPIKey) + "\"," +
                "\"ID\": \"" + Settings.BranchCurrent.ID + "-" + ticketID + "\"," +
                "\"StoreCode\": \"" + Settings.BranchCurrent.ID + "\"," +
                "\"OrderNumber\":\"" + Settings.BranchCurrent.ID + "-" + ticketID + "\"," +
                "\"Date\": \"" + roboostReadyTime + "\"," +
                "\"Total\": " + (_Total + _DeliveryCharge).ToString(CultureInfo.InvariantCulture) + "," +
                "\"BalanceDue\": " + (_Total + _DeliveryCharge).ToString(CultureInfo.InvariantCulture) + "," +
                "\"PaymentMethodID\": 1," +
                "\"Note\": \"" + Functions.JsonText(_Memo ?? "") + "\"," +
                "\"IsTopPriority\": false," +
                "\"Discount\": 0," +
                "\"DeliveryFees\": " + _DeliveryCharge.ToString(CultureInfo.InvariantCulture) + "," +
                "\"TaxAmount\": 0," +
                "\"DeliveryVerificationCode\": \"\"," +
                "\"CallbackUrl\": \"\"," +
                "\"Status\": 0," +
                "\"Customer\": {" +
                    "\"ID\": \"" + customerID + "\"," +
                    "\"Name\": \"" + Functions.JsonText(customer.Name) + "\"," +
                    "\"Mobile\": \"" + Functions.JsonText(telephones) + "\"," +
                    "\"Address\": {" +
                        "\"Latitude\": 0," +
                        "\"Longitude\": 0," +
                        "\"District\": \"" + Functions.JsonText(customer.Addresses[0].District) + "\"," +
                        "\"Street\": \"" + Functions.JsonText(customer.Addresses[0].Street) + "\"," +
                        "\"Building\": \"" + Functions.JsonText(customer.Addresses[0].Building) + "\"," +
                        "\"Floor\": \"" + Functions.JsonText(customer.Addresses[0].Floor) + "\"," +
                        "\"Apartment\": \"" + Functions.JsonText(customer.Addresses[0].Apartment) + "\"," +
                        "\"Landmark\": \"" + Functions.JsonText(customer.Addresses[0].ExtraAddressInformation) + "\"," +
                        "\"Note\": \"\"" +
                    "}," +
                    "\"Note\": \"\"" +
                "}," +
                "\"Items\": [" + itemsJSON + "]," +
                "\"Skills\": [" + skillsJSON + "]" +
                "}";

            // The request runs on a pool thread so the till is not held up. A non-OK status, a
            // Success value other than "true", or any exception all end in an error balloon, and
            // none of them affects the saved ticket.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var client = new RestClient(Settings.RoboostBaseURL);
                    // The timeout is in milliseconds, so a call waits up to 10 seconds for the
                    // service.
                    client.Timeout = 10000;
                    var request = new RestRequest("/Integration/Post", Method.POST);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddParameter("application/json", roboostJSON, ParameterType.RequestBody);
                    IRestResponse response = client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        dynamic r = JsonConvert.DeserializeObject(response.Content);
                        // The body is parsed dynamically, and its Success field is compared with
                        // the text "true". Otherwise the service's own Message is shown.
                        if (r["Success"] == "true")
                        {
                            msg.BalloonNotify("success".Translate(), "doneSuccessfully".Translate(), 5);
                        }
                        else
                        {
                            msg.BalloonNotify("error".Translate(), $"{r["Message"]}", 15, IdeaMessage.DialogIcons.error);
                        }
                    }
                    else
                    {
                        msg.BalloonNotify("error".Translate(), "ResponseStatus was not successful\n" + response.StatusCode.ToString() + "\n" + response.Content, 15, IdeaMessage.DialogIcons.error);
                    }
                }
                catch (Exception)
                {
                    msg.BalloonNotify("error".Translate(), "Roboost Communication Error\nOr Service is not reachable", 5, IdeaMessage.DialogIcons.error);
                }
            });
        }
    }
}
