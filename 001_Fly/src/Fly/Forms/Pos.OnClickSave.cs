/*
 * Saves the current sale as one batched database request, then runs the follow-up work when the
 * batch answers. OnClickSave builds an optional IS_USER_DEFINED_WORK query over the grid's item
 * IDs and chains it with the order inserts, a USER_ID lookup and a work-status update, with the
 * local handler tmsc for the result. tmsc runs on the dispatcher: it handles an aborted batch, and
 * on success it announces work items, prints a receipt, posts delivery orders over HTTP in the
 * background and reports GTIN rows through RSDSalesNotify or RSDSalesCancelNotify, before
 * resetting or closing the window.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Privemex.Framework;
using static Privemex.Framework.BulkSqlResult;
using Newtonsoft.Json;
using static Privemex.Framework.TranslateExtension;

namespace Fly {
    public partial class Pos {
        public void OnClickSave() {
            try {
                // itemsIdForWork collects each grid ItemID as a quoted SQL list item, with single
                // quotes doubled, so A'B becomes 'A''B'.
                string itemsIdForWork = ""; string Parameters = "";
                for (int i = 0; i <= SalesGrid.DataGrid.Items.Count - 1; i++)
                    itemsIdForWork += $" '{SalesGrid[SalesGridExtensions.IndexOf(SalesGrid.UnsavedColumns, nameof(SalesGrid.ItemID)), i].ToStr().Replace("'", "''")}', ";
                // Removes the trailing comma and spaces the loop leaves, so two items give " 'A',
                // 'B'".
                itemsIdForWork = itemsIdForWork.TrimEnd().TrimEnd(',');
                // With no rows, Parameters stays empty; tmsc checks itemsIdForWork.Length before
                // using the work rows, so their result is read only when this query was built.
                if (itemsIdForWork.Length > 0)
                    Parameters = $"SELECT IS_USER_DEFINED_WORK FROM ITEMS WHERE [ID] IN ({itemsIdForWork})";

                // Result callback for the batch; it reads the window's fields when the result
                // arrives, not when the batch was started.
                void tmsc(object s6, ResultsEventArgs e6) {
                    // Everything in the callback runs through the dispatcher because it touches
                    // controls and window state.
                    Dispatcher.InvokeIfRequired(() => {
                    // An aborted batch raises the bulkOperationExecutedBefore prompt; confirming
                    // resets an original ticket or closes any other type, while declining keeps
                    // the items, issues a new _TicketGUID and falls through to the success checks
                    // below.
                    if (e6.Result.Abort) {
                        string ooa = "";
                        // Call-centre orders add a note to the prompt that the order may have been
                        // cancelled or transferred.
                        if (_CallcenterTicketID != 0)
                            ooa = $"{Translate("callcenterOrderCanceledOrTransfered")}\n{Translate("or")}\n";
                        if (new IdeaMessage().Confirm($"{ooa}{Translate("bulkOperationExecutedBefore")}\nهل تود تصفير الأصناف؟", true)) {
                            if (_Type == TransferType.Original)
                                ResetTicket();
                            else Close();
                            return;
                        }
                        else _TicketGUID = Engines.GetGuid();
                    }

                    if (e6.Result.IsSuccessful) {
                        // The work rows are cached and announced only when the items query was
                        // built and the last Get returned rows.
                        if (itemsIdForWork.Length > 0 && e6.Result.Gets[e6.Result.Gets.Count - 1].Table.Rows.Count > 0) {
                            CacheHandler.UpdateWorkLoader(e6.Result.Gets[e6.Result.Gets.Count - 1].Table);
                            string workItems = JsonConvert.SerializeObject(e6.Result.Gets[e6.Result.Gets.Count - 1].Table) ?? "";
                            // The table is sent as JSON with a "works" prefix to the current
                            // branch's login name.
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + workItems, Settings.BranchCurrent.LoginName);
                        }

                        // For call-centre orders, every listener ("*") is sent callCenterLoader,
                        // and an open callCenterOrderNotify child window is closed.
                        if (_CallcenterTicketID != 0) {
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Message, "callCenterLoader", "*");
                            if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(Translate("callCenterOrderNotify"), out IdeaMdiChild mdiChild))
                                mdiChild.Close();
                        }

                        // A receipt prints when the flag for the customer's group is on: cash,
                        // branch collect and uncollected share the cash flag, the two delivery
                        // types the delivery flag, and the two credit types the credit flag. The
                        // first Exec's LastInsertedID serves as the sale's ID here and in both
                        // notifications below.
                        if ((Settings.ReceiptPrintingCashEnabled && (_CustomerType == CustomerType.Cash || _CustomerType == CustomerType.CallcenterBranchCollect || _CustomerType == CustomerType.UncollectedSales)) ||
                            (Settings.ReceiptPrintingDeliveryEnabled && (_CustomerType == CustomerType.HomeDelivery || _CustomerType == CustomerType.CallcenterDelivery)) ||
                            (Settings.ReceiptPrintingCreditEnabled && (_CustomerType == CustomerType.Credit || _CustomerType == CustomerType.CreditInsurance)))
                            Printing.SalesReceipt(((ExecResultMini)e6.Result.Execs[0]).LastInsertedID, Settings.SalesReceiptTemplate);

                        // Delivery-type orders, or any order with both a delivery charge and a
                        // sub-customer, are posted to Settings.RoboostBaseURL.
                        if (Settings.CloudUserClaims.Roboost) {
                            if ((_CustomerType == CustomerType.HomeDelivery || _CustomerType == CustomerType.CallcenterDelivery) || (_DeliveryChargeID != null && _SubCustomerID != null)) {
                                // Seconds are zeroed and a literal Z is appended, so 14:05:41
                                // local time is sent as T14:05:00Z.
                                string ord_date = e6.Result.LocalTime.ToString("yyyy-MM-ddTHH:mm:00Z");
                                // The sub-customer, when set, is the one whose name, phones and
                                // address are sent.
                                int dso_id = _SubCustomerID.HasValue ? _SubCustomerID.ToInt() : _CustomerID;

                                // A customer that is not found, or has no address, skips the post
                                // but still reaches the serial-reporting block through the
                                // rsdNotification label.
                                if (!Customers.TryGetCustomer(dso_id.ToInt(), out Customers.CustomerClass selectedCustomer)) {
                                    msg.MessageBox($"{Translate("customerNotFound")}");
                                    goto rsdNotification;
                                }
                                if (selectedCustomer.Addresses.Count == 0) {
                                    msg.MessageBox($"{Translate("customerHasNoDeliveryAddress")}");
                                    goto rsdNotification;
                                }
                                string TEL = "";
                                foreach (Customers.TelephoneClass item in selectedCustomer.Telephones) {
                                    TEL += $"{item.Tel} - ";
                                }
                                // Phones are joined with " - "; the substring drops the last
                                // three-character separator, so two phones give "A - B".
                                if (TEL.Length > 0)
                                    TEL = TEL.Substring(0, TEL.Length - 3);

                                // Order Items
                                string items = "", skills = "";
                                // Rows without a SalesPrice are left out. Quantity is whole packs
                                // plus units as a fraction of a pack: 2 packs, 3 units and 10
                                // parts give 2.3.
                                for (int i = 0; i < SalesGrid._Rows; i++) {
                                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, $"{nameof(SalesPrice)}"))) {
                                        items += $"{{\"ProductID\": \"{Functions.JsonText(SalesGrid._GetCellValue(i, $"{nameof(ItemID)}"))}\", \"ProductName\": \"{Functions.JsonText(SalesGrid._GetCellValue(i, $"{nameof(ItemName)}"))}\", \"UnitPrice\": {SalesGrid._GetCellValue(i, $"{nameof(SalesPrice)}")}, " +
                                            $"\"Quantity\": {(SalesGrid._GetCellValue(i, $"{nameof(Packs)}").ToDouble() + SalesGrid._GetCellValue(i, $"{nameof(Units)}").ToDouble() / SalesGrid._GetCellValue(i, $"{nameof(Parts)}").ToDouble())}, \"Note\": \"\", \"IsTopPriority\": false}},";
                                        // Items whose name contains the [SKILL] marker are also
                                        // listed under Skills.
                                        if (SalesGrid._GetCellValue(i, $"{nameof(ItemName)}").IsRegexMatchExists(@"\[SKILL\]"))
                                            skills += $"{{\"Code\": \"{Functions.JsonText(SalesGrid._GetCellValue(i, $"{nameof(ItemID)}"))}\", \"Name\": \"{Functions.JsonText(SalesGrid._GetCellValue(i, $"{nameof(ItemName)}"))}\"}},";
                                    }
                                }
                                // Drops the trailing comma each loop leaves so both JSON arrays
                                // are well formed.
                                if (items.Length > 0)
                                    items = items.Substring(0, items.Length - 1);
                                if (skills.Length > 0)
                                    skills = skills.Substring(0, skills.Length - 1);
                                // Order Items

                                string roboostJSON = "{\"APIKey\": \"" + Settings.RoboostAPIKey + "\"," +
                                    $"\"ID\": \"{Settings.BranchCurrent.ID}-{((ExecResultMini)e6.Result.Execs[0]).LastInsertedID}\"," +
                                    $"\"StoreCode\": \"{Settings.BranchCurrent.ID}\"," +
                                    $"\"OrderNumber\":\"{Settings.BranchCurrent.ID}-{((ExecResultMini)e6.Result.Execs[0]).LastInsertedID}\",\"Date\": \"{ord_date}\"," +
                                    $"\"Total\": {_Total + _DeliveryCharge},\"BalanceDue\": {_Total + _DeliveryCharge}," +
                                    $"\"PaymentMethodID\": 1,\"Note\": \"{Functions.JsonText(_Memo ?? "")}\",\"IsTopPriority\": false,\"Discount\": 0,\"DeliveryFees\": {_DeliveryCharge}," +
                                    $"\"TaxAmount\": 0,\"DeliveryVerificationCode\": \"\",\"CallbackUrl\": \"\",\"Status\": 0," +
                                    $"\"Customer\": {{\"ID\": \"{dso_id}\",\"Name\": \"{Functions.JsonText(selectedCustomer.Name)}\",\"Mobile\": \"{Functions.JsonText(TEL)}\"," +
                                    $"\"Address\": {{\"Latitude\": 0,\"Longitude\": 0,\"District\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].District) + "\",\"Street\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Street) + "\",\"Building\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Building) + "\",\"Floor\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Floor) + "\"," +
                                    "\"Apartment\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].Apartment) + "\",\"Landmark\": \"" + Functions.JsonText(selectedCustomer.Addresses[0].ExtraAddressInformation) + "\",\"Note\": \"\"},\"Note\": \"\"}," +
                                    $"\"Items\": [{items}],\"Skills\": [{skills}]" + "}";

                                // The post runs off the UI thread with a ten-second timeout; its
                                // outcome appears only as a balloon notice and does not change the
                                // saved sale.
                                Task.Run(() => {
                                    try {
                                        var client = new RestSharp.RestClient(Settings.RoboostBaseURL);
                                        client.Timeout = 10000;
                                        RestSharp.RestRequest request = new RestSharp.RestRequest("/Integration/Post", RestSharp.Method.POST);
                                        request.AddHeader("Content-Type", "application/json");
                                        request.AddParameter("application/json", roboostJSON, RestSharp.ParameterType.RequestBody);
                                        RestSharp.IRestResponse response = client.Execute(request);
                                        // Success needs HTTP 200 and a Success field equal to
                                        // "true"; otherwise the body's Message, or the status and
                                        // content, is shown.
                                        if (response.StatusCode == HttpStatusCode.OK) {
                                            dynamic jsonObj = JsonConvert.DeserializeObject(response.Content);
                                            if (jsonObj["Success"] == "true")
                                                msg.BalloonNotify($"{Translate("success")}", $"{Translate("doneSuccessfully")}", 5, IdeaMessage.DialogIcons.info);
                                            else msg.BalloonNotify($"{Translate("error")}", string.Format("{0}", jsonObj["Message"]), 15, IdeaMessage.DialogIcons.error);
                                        }
                                        else msg.BalloonNotify($"{Translate("error")}", "ResponseStatus was not successful\n" + response.StatusCode.ToString() + "\n" + response.Content, 15, IdeaMessage.DialogIcons.error);
                                    }
                                    catch (Exception) { msg.BalloonNotify($"{Translate("error")}", "Roboost Communication Error\nOr Service is not reachable", 5, IdeaMessage.DialogIcons.error); }
                                    return;
                                });
                            }
                        }

                        // Reached by falling through or by the goto above, so serial reporting
                        // runs even when the post was skipped.
                        rsdNotification:
                        #region RSD Sales Notification
                        if (Settings.CloudUserClaims.Rsd && Settings.RSDIsEnabled) {
                            // An original sale goes to the sale service; any other transfer type
                            // goes to the cancel service.
                            if (_Type == TransferType.Original) {
                                // Only rows with a GTIN are reported; the expiry date is sent,
                                // with XDSpecified true, only when the row is Expirable and its
                                // ExpiryDate parses.
                                List<RSD.PharmacySaleService.product> rsdProducts = new List<RSD.PharmacySaleService.product>();
                                for (int i = 0; i < SalesGrid._Rows; i++) {
                                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, $"{nameof(GTIN)}"))) {
                                        if (SalesGrid._GetCellValue(i, $"{nameof(Expirable)}").ToBool() && DateTime.TryParse(SalesGrid._GetCellValue(i, $"{nameof(ExpiryDate)}") ?? "", out DateTime dt)) {
                                            rsdProducts.Add(new RSD.PharmacySaleService.product() { GTIN = SalesGrid._GetCellValue(i, $"{nameof(GTIN)}"), BN = SalesGrid._GetCellValue(i, $"{nameof(BN)}"), SN = SalesGrid._GetCellValue(i, $"{nameof(SN)}"), XDSpecified = true, XD = dt });
                                        }
                                        else rsdProducts.Add(new RSD.PharmacySaleService.product() { GTIN = SalesGrid._GetCellValue(i, $"{nameof(GTIN)}"), BN = SalesGrid._GetCellValue(i, $"{nameof(BN)}"), SN = SalesGrid._GetCellValue(i, $"{nameof(SN)}"), XDSpecified = false });
                                    }
                                }

                                // Sent on a worker thread with the current time; nothing is sent
                                // when no row has a GTIN.
                                if (rsdProducts.Count > 0) {
                                    Task.Run(() => {
                                        RSDSalesNotify(rsdProducts.ToArray(), ((ExecResultMini)e6.Result.Execs[0]).LastInsertedID, DateTime.Now, "0000000000000", "0000000000000", "0000000000000");
                                    });
                                }
                            }
                            else {
                                List<RSD.PharmacySaleCancelService.product> rsdProducts = new List<RSD.PharmacySaleCancelService.product>();
                                for (int i = 0; i < SalesGrid._Rows; i++) {
                                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, $"{nameof(GTIN)}"))) {
                                        if (SalesGrid._GetCellValue(i, $"{nameof(Expirable)}").ToBool() && DateTime.TryParse(SalesGrid._GetCellValue(i, $"{nameof(ExpiryDate)}") ?? "", out DateTime dt)) {
                                            rsdProducts.Add(new RSD.PharmacySaleCancelService.product() { GTIN = SalesGrid._GetCellValue(i, $"{nameof(GTIN)}"), BN = SalesGrid._GetCellValue(i, $"{nameof(BN)}"), SN = SalesGrid._GetCellValue(i, $"{nameof(SN)}"), XDSpecified = true, XD = dt });
                                        }
                                        else rsdProducts.Add(new RSD.PharmacySaleCancelService.product() { GTIN = SalesGrid._GetCellValue(i, $"{nameof(GTIN)}"), BN = SalesGrid._GetCellValue(i, $"{nameof(BN)}"), SN = SalesGrid._GetCellValue(i, $"{nameof(SN)}"), XDSpecified = false });
                                    }
                                }

                                if (rsdProducts.Count > 0) {
                                    Task.Run(() => {
                                        RSDSalesCancelNotify(rsdProducts.ToArray(), ((ExecResultMini)e6.Result.Execs[0]).LastInsertedID, "0000000000000");
                                    });
                                }
                            }
                        }
                        #endregion

                        // Final step of every successful save, including when the post or
                        // reporting was skipped: an original ticket is cleared for the next sale,
                        // while other types close the window.
                        if (_Type == TransferType.Original)
                            ResetTicket();
                        else Close();
                    }
                    }, DispatcherPriority.Normal);
                }

                // Batch order: items query, main order insert, USER_ID lookup, sales insert,
                // work-status update. Both total-discount values are sent as 0 when chbDiscount is
                // unchecked.
                FlyDB.DB().Get(Parameters)
                           .Bulk.Add(TicketsTranslator.Insert_Order_MainEntity(_TicketID, _CustomerID, _SubCustomerID, _SubCustomerName, _CustomerType, _NetTotal, _DiscountReasonID, _DeliveryCharge, _DeliveryChargeID, _ServiceCharge, _ServiceChargeID,
                    !chbDiscount.IsChecked.ToBool() ? 0 : _TotalDiscount, !chbDiscount.IsChecked.ToBool() ? 0 : _TotalDiscountP, _OfferID, _OfferName, _OfferDiscount, _OfferDiscountP,
                    _Total, _TotalCash, _TotalVisa, _TotalCustomer, _TotalQAhly, _TotalVodafone, _ItemsCount, _SumTotalPacks, _SumTotalUnits, _SumTotalTaxPercent, _SumTotalTaxes, _Memo)).Bulk
                           .Add($"SELECT USER_ID FROM TICKETS WHERE [ID] = {_TicketID}").Bulk.Add(TicketsTranslator.Insert_Order_SalesEntity(_TicketID))
                           .Bulk.Add(TicketsTranslator.Update_Work_Status(_TicketID)).Result(tmsc).Execute();
            }
            catch (Exception x) {
                // Catches only errors raised while building or starting the batch; tmsc runs later
                // on the dispatcher, outside this try.
                new IdeaMessage().BalloonNotify($"{Translate("saveError")}", $"{x.Message}", 15, IdeaMessage.DialogIcons.error);
            }
        }
    }
}
