/*
 * Reloads the point-of-sale menu from the server and rebuilds the category buttons, turns the
 * sales grid into ticket rows (table tickets) or an order post (cafe tickets), posts finished
 * tickets, and adds free "offer_" lines for deals. Voucher and rewards payments set up their
 * amounts and then reuse the normal Save_Click path. DoPostTicket queues its work on one
 * IdeaBulkSql and handles the outcome in a Results handler on the UI thread. That handler also
 * refreshes Work stock, prints, notifies call-center clients and may send the order to the
 * delivery endpoint at Settings.RoboostBaseURL. SalesGrid is the working copy of the ticket lines,
 * read by SaveTicket, DoPostTicket and DoDealOffer. SalesTable, MenuTable, StockItemTable, _Total
 * and _TicketGUID are state shared with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Net;
using Privemex.Framework;
using static Fly.Menus;
using static Fly.Customers;
using Newtonsoft.Json;
using RestSharp;

namespace Fly
{
    public partial class CafeFlyPOS : IdeaMdiChild, iAcceptCustomer, iAcceptTable, IPosWindow
    {
        /// <summary>
        /// A snapshot of one real sales-grid line for DoDealOffer. row keeps the grid index so the
        /// deal code can read Packs, Units and Parts back from that line.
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

        /// <summary>
        /// Runs Member_POS.MenuData inside a please-wait and reads the first row's Data column as
        /// menu JSON into the shared menu field. It then rebuilds the category buttons and the
        /// items grid. A reported failure is shown in a message box once the please-wait call has
        /// returned.
        /// </summary>
        public void ReFillMenu()
        {
            using (IdeaBulkSql bulk = new IdeaBulkSql())
            {
                Boolean result = false;
                // Filled only by the Results handler when the call fails. It stays empty on
                // success and on an empty result, so no message box appears in those cases.
                string lastErrorMessage = "";

                msg.ShowPleaseWait("Reloading Menu", Settings.DebugModeEnabled, new PleaseWaitConfigs(q =>
                {
                    // Subscribed before bulk.Execute further down, so the handler is in place when
                    // results arrive.
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            result = true;
                            // Only row 0 of the first Get is used. When the query returns no rows,
                            // the existing menu and buttons stay as they were.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                string a = e1.Result.Gets[0].Table.Rows[0]["Data"].ToString();
                                menu = JsonConvert.DeserializeObject<MenuClass>(a);

                                // Button and grid changes go through the Dispatcher because the
                                // Results handler is not assumed to run on the UI thread.
                                Engines.InvokeIfRequired(Dispatcher,
                               () =>
                               {
                                   // Clearing first means a reload replaces the category buttons
                                   // instead of adding a second set.
                                   CategoriesPanel.Children.Clear();

                                   DrawItemsGrid();

                                   // Categories are ordered by Tarteeb ascending. For example,
                                   // values 3, 1, 2 produce buttons in the order 1, 2, 3.
                                   foreach (MenuCategoriesClass cat in menu.Categories.OrderBy((t) => { return t.Tarteeb; }).ToList())
                                   {
                                       // Tag holds the category Guid. The Click handler passes it
                                       // to FillItems to show that category's items.
                                       Button b = new Button() { Height = 80, Style = null, Background = cat.BackColor.HexToBrush(), BorderBrush = cat.ForeColor.HexToBrush(), Margin = new Thickness(0, 0, 0, 0), Content = new TextBlock() { Text = cat.Name, Background = System.Windows.Media.Brushes.Transparent, Foreground = cat.ForeColor.HexToBrush() }, Tag = cat.Guid };
                                       b.Background = cat.BackColor.HexToBrush();
                                       b.BorderBrush = cat.ForeColor.HexToBrush();
                                       b.Content = new TextBlock() { Text = cat.Name, Background = System.Windows.Media.Brushes.Transparent, Foreground = cat.ForeColor.HexToBrush() };

                                       // b is declared inside the loop, so each handler captures
                                       // its own button and loads its own category.
                                       b.Click += (s4, e4) =>
                                       {
                                           FillItems(b.Tag.ToString());
                                       };

                                       CategoriesPanel.Children.Add(b);
                                   }
                                   // After the rebuild, the first button's category is shown. With
                                   // no categories, the items area stays as DrawItemsGrid left it.
                                   Button first = CategoriesPanel.Children.OfType<Button>().FirstOrDefault();
                                   if (first != null)
                                   {
                                       FillItems(first.Tag.ToString());
                                   }
                               },
                               System.Windows.Threading.DispatcherPriority.Normal
                               );
                            }
                        }
                        else
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                        }
                    };
                    bulk.Execute("Member_POS.MenuData", "Data", false, true, false, null, "Member_POS.2025", 0, true);
                }, "DoSaveOrder"), channelName: "Default");

                if (lastErrorMessage.Length > 0)
                {
                    MessageBox.Show(lastErrorMessage);
                }
            }
        }

        /// <summary>
        /// Puts the whole payable rewards amount into RewardsPayment and then runs the ordinary
        /// save. The save therefore treats that amount as part of the payment.
        /// </summary>
        private void DoPayRewardsBalance()
        {
            //Set Reward Payment
            RewardsPayment.Text = rewardsCanPayAmount.ToString();
            Save_Click(null, null);
        }

        /// <summary>
        /// Opens the voucher dialog with this window as its parent. It continues only when the
        /// dialog reports ok, then records the voucher, reduces the cash amount, looks up the
        /// credit customer and saves.
        /// </summary>
        private void DoVoucherPayment()
        {
            v _voucherWin = new v() { par = this };
            _voucherWin.ShowDialog();
            if (_voucherWin.ok == true)
            {
                long voucherId = 0;
                // vBulk reuses the window's _Conn and _Transaction, so the voucher work shares the
                // same connection and transaction as the rest of the ticket save.
                using (IdeaBulkSql vBulk = new IdeaBulkSql() { _Conn = _Conn, _Transaction = _Transaction })
                {
                    // Receives vBulk together with the voucher id, name, mobile, total, the
                    // customer number from Sale_Edit.hdnfCN, the dialog's pp value and the ticket
                    // GUID. On false, ok is reset and the method returns before anything is
                    // executed or saved.
                    if (SalesToVouchers.SaveSalesToVouchers(_voucherWin.txtVId.Text, _voucherWin.txtUName.Text, _voucherWin.txtMob.Text, _voucherWin.txtVTot.Text, vBulk, Sale_Edit.hdnfCN.Text, _voucherWin.pp, _TicketGUID) == false)
                    {
                        _voucherWin.ok = false;
                        return;
                    }

                    msg.ShowPleaseWait("", Settings.DebugModeEnabled, new PleaseWaitConfigs(n =>
                    {
                        vBulk.Results += (s3, e3) =>
                        {
                            // The voucher id is the first Exec's inserted ID. Cash due drops by
                            // the voucher total: for example, 100 in cash with a 30 voucher leaves
                            // 70.
                            voucherId = e3.Result.Execs[0].LastInsertedID;

                            _paymentInCashAmount -= _voucherWin.txtVTot.Text.ToDouble();
                        };
                        vBulk.Execute();
                    }));

                    // These two calls come after the please-wait block, so the customer lookup and
                    // the save follow the voucher execution.
                    FindCreditCustomer_Click(null, null);

                    Save_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Copies the screen fields into the ticket fields and refuses an empty grid. For table
        /// tickets it maps grid lines onto SalesTable rows; for cafe tickets it calls
        /// eclipse_OrderPost. It returns false only for an empty grid or a failed cafe call. The
        /// table path does no database work here.
        /// </summary>
        public bool SaveTicket()
        {
            CafeFlyPOS wnd = this;

            _CustomerName = CustomerName.Text;
            _DriverID = driverID;
            _CustomerAddress = CustomerAddress.Text;
            // ReservationID text that is empty or not a number leaves the previous _ReservationID
            // unchanged.
            if (int.TryParse(ReservationID.Text, out int parsedReservationID)) _ReservationID = parsedReservationID;
            // Walk-in customer types are saved under the general POS customer.
            if (wnd._CustomerType == CustomerType.NonCustomer || wnd._CustomerType == CustomerType.NonCustomerExtern) wnd._CustomerID = Settings.GeneralPOSCustomerID;

            if (SalesGrid._Rows == 0)
            {
                wnd.msg.BalloonNotify(TranslateExtension.Translate("integrity"), TranslateExtension.Translate("ticketHasNoItems"));
                return false;
            }

            // Reuses existing SalesTable rows in grid order and appends rows only when there are
            // more items than rows. For example, with 3 rows and 2 items, rows 0 and 1 are
            // rewritten and row 2 becomes a Delete. With 4 items, rows 0 to 2 are rewritten and
            // one row is added.
            if (wnd._Type == PosType.Table)
            {
                //table save

                int saleTableItemsCounter = 0;
                int salesGridCounter = 0;

                // Grid rows with an empty ItemID are skipped, and neither counter advances for
                // them.
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    if (SalesGrid._GetCellValue(i, "ItemID") != "")
                    {
                        salesGridCounter++;
                        if (saleTableItemsCounter < SalesTable.Rows.Count)
                        {
                            SalesTable.Rows[saleTableItemsCounter]["id"] = SalesGrid._GetCellValue(i, "ItemRID");
                        }
                        else
                        {
                            // A new row gets the ticket as parent_id and InsertOrUpdate as its
                            // action. Reused rows keep the action they already had.
                            DataRow newRow = SalesTable.NewRow();
                            newRow["parent_id"] = wnd._TicketID;
                            newRow["action_type"] = TicketActionType.InsertOrUpdate;
                            newRow["id"] = SalesGrid._GetCellValue(i, "ItemRID");
                            SalesTable.Rows.Add(newRow);
                        }
                        // item_orderno is the 1-based position among real items, so blank grid
                        // rows leave no gaps.
                        SalesTable.Rows[saleTableItemsCounter]["item_orderno"] = salesGridCounter;
                        SalesTable.Rows[saleTableItemsCounter]["item_id"] = SalesGrid._GetCellValue(i, "ItemID");
                        SalesTable.Rows[saleTableItemsCounter]["packs"] = SalesGrid._GetCellValue(i, "Packs");
                        SalesTable.Rows[saleTableItemsCounter]["units"] = SalesGrid._GetCellValue(i, "Units");
                        SalesTable.Rows[saleTableItemsCounter]["salesprice"] = SalesGrid._GetCellValue(i, "SalesPrice");
                        SalesTable.Rows[saleTableItemsCounter]["purchaseprice"] = SalesGrid._GetCellValue(i, "PurchasePrice");

                        // Lines with packs multiply ItemTotal by MaxUnits; otherwise ItemTotal is
                        // multiplied by Units. For example, ItemTotal 5 with Units 3 and no packs
                        // gives 15.
                        if (Extensions.ToDouble(SalesGrid._GetCellValue(i, "Packs")) > 0)
                        {
                            SalesTable.Rows[saleTableItemsCounter]["Total"] = Extensions.ToDouble(SalesGrid._GetCellValue(i, "ItemTotal")) * Extensions.ToDouble(SalesGrid._GetCellValue(i, "MaxUnits"));
                        }
                        else
                        {
                            SalesTable.Rows[saleTableItemsCounter]["Total"] = Extensions.ToDouble(SalesGrid._GetCellValue(i, "ItemTotal")) * Extensions.ToDouble(SalesGrid._GetCellValue(i, "Units"));
                        }
                        // print_flag is set only when per-line printing is on, the line's
                        // ItemYellow is 1, and Printing has no record of this ticket item as
                        // printed.
                        if (Settings.ReceiptPrintingOnItemLineEnabled && Convert.ToInt32(SalesGrid._GetCellValue(i, "ItemYellow")) == 1 && !Printing.CheckIfTicketItemIsPrinted(Extensions.ToInt(wnd._TicketID), Extensions.ToInt(SalesGrid._GetCellValue(i, "ItemID")), Extensions.ToInt(SalesGrid._GetCellValue(i, "ItemRID"))))
                        {
                            SalesTable.Rows[saleTableItemsCounter]["print_flag"] = 1;
                        }
                        saleTableItemsCounter++;
                    }
                }

                // Rows left over from a longer earlier ticket are kept in the table but marked
                // with the Delete action.
                for (int i = saleTableItemsCounter; i < SalesTable.Rows.Count; i++)
                {
                    SalesTable.Rows[i]["action_type"] = TicketActionType.Delete;
                }
            }

            // Cafe tickets call eclipse_OrderPost with Link() on the shared connection and
            // transaction. On failure the server message appears as a balloon and the save reports
            // false.
            if (wnd._Type == PosType.Cafe)
            {
                //cafe save

                using (IdeaBulkSql bulk = new IdeaBulkSql() { _Conn = _Conn, _Transaction = _Transaction })
                {
                    if (bulk.Call("eclipse_OrderPost", Link(), null, null, false, false) == false)
                    {
                        wnd.msg.BalloonNotify(TranslateExtension.Translate("error"), bulk.LastErrorMessage);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Lists the items whose stock needs a Work reload, then queues Commit, the optional Work
        /// query and the ticket-ID query on one bulk inside a please-wait. The Results handler then
        /// handles an abort, stock and call-center updates, printing, the delivery post, and
        /// finally the cafe reset or the window close.
        /// </summary>
        private void DoPostTicket()
        {
            CafeFlyPOS wnd = this;
            using (IdeaBulkSql bulk = new IdeaBulkSql())
            {
                // A comma-terminated list such as "12,15,". The trailing comma is cut off when the
                // IN clause is built.
                string itemsIdForWork = "";
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    Boolean workIsNeeded = false;
                    // The filter is built from the grid text, so it matches MenuTable rows by the
                    // line's numeric ItemID.
                    DataRow[] itemMenuRow = MenuTable.Select("ItemID = " + SalesGrid._GetCellValue(i, "ItemID") + "");
                    for (int x = 0; x < itemMenuRow.Count(); x++)
                    {
                        // Stock rows of the same supplier are checked for the menu row's
                        // department, item and category. A matching row with a non-empty ru_id
                        // marks the item as needing work.
                        DataRow[] itemSupplierRow = StockItemTable.Select("sl_id = " + itemMenuRow[x]["SupplierID"] + "");
                        for (int y = 0; y < itemSupplierRow.Count(); y++)
                        {
                            if (ListEngines.GetIndex(itemSupplierRow[y], "sl_id") == Convert.ToInt32(itemMenuRow[0]["SupplierID"]) && ListEngines.GetIndex(itemSupplierRow[y], "dep_id") == Convert.ToInt32(itemMenuRow[x]["DepartmentID"]) && ListEngines.GetIndex(itemSupplierRow[y], "it_id") == Convert.ToInt32(itemMenuRow[x]["ItemID"]) && Convert.ToInt32(ListEngines.GetIndex(itemMenuRow[x], "CategoryID")) == Convert.ToInt32(itemSupplierRow[y]["group_id"]) && ListEngines.GetIndex(itemSupplierRow[y], "dp_id") == Convert.ToInt32(itemMenuRow[0]["DepartmentID"]))
                            {
                                if (itemSupplierRow[y]["ru_id"].ToString() != "") workIsNeeded = true;
                            }
                        }
                        // workIsNeeded is not reset between menu rows, so an item can be appended
                        // more than once. Repeats are harmless inside an IN list.
                        if (workIsNeeded == true) itemsIdForWork += itemMenuRow[0]["ItemID"] + ",";
                    }
                }

                msg.ShowPleaseWait("", Settings.DebugModeEnabled, new PleaseWaitConfigs(n =>
                {
                    bulk.Results += new ResultsEventHandler((s6, e6) =>
                    {
                        Engines.InvokeIfRequired(Dispatcher,
                            () =>
                            {
                                // Abort leads to a confirmation, with extra text when the ticket
                                // came from the call center. Yes resets a cafe ticket (and reopens
                                // the menu) or closes the window. No gives the ticket a new GUID
                                // and goes on to the success check.
                                if (e6.Result.Abort)
                                {
                                    string callCenterOrder = "";
                                    if (wnd._CallcenterTicketID != 0)
                                    {
                                        callCenterOrder = TranslateExtension.Translate("callcenterOrderCanceledOrTransfered") + "\n" + TranslateExtension.Translate("or") + "\n";
                                    }
                                    if (new IdeaMessage().Confirm(callCenterOrder + TranslateExtension.Translate("bulkOperationExecutedBefore") + "\nهل تود تصفير الأصناف؟", true))
                                    {
                                        if (wnd._Type == PosType.Cafe)
                                        {
                                            wnd.ResetTicket();
                                            new CafeFlyPOSMenu { _ref = this }.ShowDialog();
                                        }
                                        else
                                        {
                                            wnd.Close();
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        wnd._TicketGUID = Engines.GetGuid();
                                    }
                                }
                                if (e6.Result.IsSuccessful)
                                {
                                    if (itemsIdForWork.Length > 0)
                                    {
                                        // The handler reads the last Get as the Work rows and only
                                        // does so when items were listed. The rows update the
                                        // local work cache and are announced as "works" followed
                                        // by their JSON, addressed to the branch login name.
                                        if (e6.Result.Gets[e6.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                        {
                                            CacheHandler.UpdateWorkLoader(e6.Result.Gets[e6.Result.Gets.Count - 1].Table);
                                            string serializedWorkTable = JsonConvert.SerializeObject(e6.Result.Gets[e6.Result.Gets.Count - 1].Table) ?? "";
                                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + serializedWorkTable, Settings.BranchCurrent.LoginName);
                                        }
                                    }
                                    // For call-center tickets, every client is told to refresh
                                    // callCenterLoader, and an open call-center notification
                                    // window is closed.
                                    if (wnd._CallcenterTicketID != 0)
                                    {
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*");
                                        IdeaMdiChild window;

                                        if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(TranslateExtension.Translate("callCenterOrderNotify"), out window, false))
                                        {
                                            window.Close();
                                        }
                                    }
                                    // The receipt is printed for the first Exec's inserted ID.
                                    if (Settings.ReceiptPrintingCashEnabled)
                                    {
                                        Printing.SalesReceipt(e6.Result.Execs[0].LastInsertedID, Settings.SalesReceiptTemplate);
                                    }
                                    // The delivery post needs the Roboost claim. Since && binds
                                    // tighter than ||, the ticket must be home delivery,
                                    // call-center delivery, or have both a delivery charge and a
                                    // sub-customer.
                                    if (Settings.CloudUserClaims.Roboost)
                                    {
                                        if (wnd._CustomerType == CustomerType.HomeDelivery || wnd._CustomerType == CustomerType.CallcenterDelivery || wnd._DeliveryChargeID != null && wnd._SubCustomerID != null)
                                        {
                                            // The server's local time is truncated to the minute
                                            // with a literal Z suffix; for example, 14:37:52
                                            // becomes T14:37:00Z.
                                            string roboostReadyTime = e6.Result.LocalTime.ToString("yyyy-MM-ddTHH:mm:00Z");
                                            int subCustomerID = wnd._CustomerID;
                                            if (wnd._SubCustomerID != null)
                                            {
                                                subCustomerID = wnd._SubCustomerID.ToInt();
                                            }
                                            // A missing customer or a customer with no address
                                            // shows a message and leaves the handler. This also
                                            // skips the cafe reset and the window close further
                                            // down.
                                            if (!Customers.Customers.TryGetCustomer(subCustomerID.ToInt(), out CustomerClass customer))
                                            {
                                                wnd.msg.MessageBox(TranslateExtension.Translate("customerNotFound"), 10);
                                                return;
                                            }
                                            if (customer.Addresses.Count == 0)
                                            {
                                                wnd.msg.MessageBox(TranslateExtension.Translate("customerHasNoDeliveryAddress"), 10);
                                                return;
                                            }

                                            // Phones are joined with " - " and the last separator
                                            // is removed, so phones A and B give "A - B".
                                            string customerPhone = "";
                                            foreach (TelephoneClass t in customer.Telephones)
                                            {
                                                customerPhone += t.Tel + " - ";
                                            }
                                            if (customerPhone.Length > 0) customerPhone = customerPhone.Substring(0, customerPhone.Length - 3);

                                            //items
                                            string jsonItems = "";
                                            string jsonSkills = "";
                                            // Rows with an empty SalesPrice are skipped. Quantity
                                            // is Packs + Units / Parts; for example, 1 pack and 3
                                            // units with 6 parts gives 1.5.
                                            for (int i = 0; i < wnd.SalesGrid._Rows; i++)
                                            {
                                                if (!string.IsNullOrEmpty(wnd.SalesGrid._GetCellValue(i, "SalesPrice")))
                                                {

                                                    jsonItems += "{\"ProductID\": \"" + wnd.SalesGrid._GetCellValue(i, "ItemID")
                                                    + "\", \"ProductName\": \"" + Functions.JsonText(wnd.SalesGrid._GetCellValue(i, "ItemName"))
                                                    + "\", \"UnitPrice\": " + wnd.SalesGrid._GetCellValue(i, "SalesPrice")
                                                    + ", \"Quantity\": " + (wnd.SalesGrid._GetCellValue(i, "Packs").ToDouble() + (wnd.SalesGrid._GetCellValue(i, "Units").ToDouble() / wnd.SalesGrid._GetCellValue(i, "Parts").ToDouble()))
                                                    + ", \"Note\": \"" + "" + "\", \"IsTopPriority\": false},";

                                                    // Lines whose name contains "[SKILL]" are sent both
                                                    // as an item and as a skill.
                                                    if (wnd.SalesGrid._GetCellValue(i, "ItemName").IsRegexMatchExists("\\[SKILL\\]"))
                                                    {
                                                        jsonSkills += "{\"Code\": \"" + wnd.SalesGrid._GetCellValue(i, "ItemID")
                                                        + "\", \"Name\": \"" + Functions.JsonText(wnd.SalesGrid._GetCellValue(i, "ItemName")) + "\"},";
                                                    }
                                                }
                                            }
                                            // Each object was written with a trailing comma, so
                                            // the last comma is removed before the array brackets
                                            // are added.
                                            if (jsonItems.Length > 0)
                                            {
                                                jsonItems = jsonItems.Substring(0, jsonItems.Length - 1);
                                            }
                                            if (jsonSkills.Length > 0)
                                            {
                                                jsonSkills = jsonSkills.Substring(0, jsonSkills.Length - 1);
                                            }

                                            // The JSON is built by concatenation. Text values go
                                            // through Functions.JsonText, while grid and total
                                            // numbers are inserted as written. ID and OrderNumber
                                            // are the branch ID and the inserted ticket ID, so
                                            // branch 4 and ticket 1207 give "4-1207". Total and
                                            // BalanceDue both equal _Total + _DeliveryCharge.
                                            string roboostJSON = "{\"APIKey\": \"" + Settings.RoboostAPIKey + "\"," +
                                            "\"ID\": \"" + Settings.BranchCurrent.ID + "-" + e6.Result.Execs[0].LastInsertedID + "\"," +
                                            "\"StoreCode\": \"" + Settings.BranchCurrent.ID + "\"," +
                                            "\"OrderNumber\":\"" + Settings.BranchCurrent.ID + "-" + e6.Result.Execs[0].LastInsertedID + "\"," +
                                            "\"Date\": \"" + roboostReadyTime + "\"," +
                                            "\"Total\": " + (wnd._Total + wnd._DeliveryCharge) + "," +
                                            "\"BalanceDue\": " + (wnd._Total + wnd._DeliveryCharge) + "," +
                                            "\"PaymentMethodID\": 1," +
                                            "\"Note\": \"" + Functions.JsonText(wnd._Memo ?? "") + "\"," +
                                            "\"IsTopPriority\": false," +
                                            "\"Discount\": 0," +
                                            "\"DeliveryFees\": " + wnd._DeliveryCharge + "," +
                                            "\"TaxAmount\": 0," +
                                            "\"DeliveryVerificationCode\": \"\"," +
                                            "\"CallbackUrl\": \"\"," +
                                            "\"Status\": 0," +
                                            "\"Customer\": {" +
                                                "\"ID\": \"" + subCustomerID + "\"," +
                                                "\"Name\": \"" + Functions.JsonText(customer.Name) + "\"," +
                                                "\"Mobile\": \"" + Functions.JsonText(customerPhone) + "\"," +
                                                "\"Address\": {" +
                                                    "\"Latitude\": 0," +
                                                    "\"Longitude\": 0," +
                                                    "\"District\": \"" + Functions.JsonText(customer.Addresses[0].District) + "\"," +
                                                    "\"Street\": \"" + Functions.JsonText(customer.Addresses[0].Street) + "\"," +
                                                    "\"Building\": \"" + Functions.JsonText(customer.Addresses[0].Building) + "\"," +
                                                    "\"Floor\": \"" + Functions.JsonText(customer.Addresses[0].Floor) + "\"," +
                                                    "\"Apartment\": \"" + Functions.JsonText(customer.Addresses[0].Apartment) + "\"," +
                                                    "\"Landmark\": \"" + Functions.JsonText(customer.Addresses[0].ExtraAddressInformation) + "\"," +
                                                    "\"Note\": \"" + "" + "\"" +
                                                "}," +
                                                "\"Note\": \"" + "" + "\"" +
                                            "}," +
                                            "\"Items\": [" + jsonItems + "]," +
                                            "\"Skills\": [" + jsonSkills + "]" +
                                            "}";

                                            // The post runs on a thread-pool task with a 10-second
                                            // timeout. The UI handler therefore continues to the
                                            // reset or close without waiting for it, and the task
                                            // reports its outcome through balloons.
                                            System.Threading.Tasks.Task.Run(() =>
                                            {
                                                try
                                                {
                                                    var client = new RestClient(Settings.RoboostBaseURL);
                                                    client.Timeout = 10000;
                                                    var request = new RestRequest("/Integration/Post", Method.POST);
                                                    request.AddHeader("Content-Type", "application/json");
                                                    request.AddParameter("application/json", roboostJSON, ParameterType.RequestBody);
                                                    IRestResponse response = client.Execute(request);
                                                    // A 200 response is parsed and its Success value
                                                    // compared with "true", showing Message otherwise.
                                                    // Any other status shows the code and the body, and
                                                    // any exception shows a fixed communication message.
                                                    if (response.StatusCode == HttpStatusCode.OK)
                                                    {
                                                        dynamic r = JsonConvert.DeserializeObject(response.Content);

                                                        if (r["Success"] == "true")
                                                        {
                                                            wnd.msg.BalloonNotify(TranslateExtension.Translate("success"), TranslateExtension.Translate("doneSuccessfully"), 5);
                                                        }
                                                        else
                                                        {
                                                            wnd.msg.BalloonNotify(TranslateExtension.Translate("error"), $"{r["Message"]}", 15, Privemex.Framework.IdeaMessage.DialogIcons.error);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        wnd.msg.BalloonNotify(TranslateExtension.Translate("error"), "ResponseStatus was not successful\n" + response.StatusCode.ToString() + "\n" + response.Content, 15, Privemex.Framework.IdeaMessage.DialogIcons.error);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    wnd.msg.BalloonNotify(TranslateExtension.Translate("error"), "Roboost Communication Error\nOr Service is not reachable", 5, Privemex.Framework.IdeaMessage.DialogIcons.error);
                                                }


                                            });
                                        }
                                    }


                                    // The success path ends here: a cafe ticket is reset and the
                                    // menu dialog opened for the next order, and other ticket
                                    // types close the window.
                                    if (wnd._Type == PosType.Cafe)
                                    {
                                        wnd.ResetTicket();
                                        new CafeFlyPOSMenu { _ref = this }.ShowDialog();
                                    }
                                    else
                                    {
                                        wnd.Close();
                                    }
                                }
                            },
                            System.Windows.Threading.DispatcherPriority.Normal);
                    });

                    // Commit is queued before the Work query and the ticket lookup, and the
                    // Results handler above receives the combined outcome.
                    bulk.Commit();

                    if (itemsIdForWork.Length > 0)
                    {
                        // The Work query covers only the listed items, with the trailing comma
                        // removed from the list.
                        bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");
                    }

                    if (wnd._CallcenterTicketID != 0)
                    {
                        // Two statements are separated by "|". The first reads the ticket ID by
                        // GUID. The second finds the call-center ticket if it has OrderStatus 5 or
                        // a delivery branch other than this one.
                        bulk.Execute($"Select ID From PosTickets Where GUID='{wnd._TicketGUID}'|" +
                            $"SELECT ID FROM CallCenterTickets WHERE (OrderStatus=5 OR DeliveryBranchID!={Settings.BranchCurrent.ID}) AND ID={wnd._CallcenterTicketID}", Settings.SeparateCashier ? "unCollectedSales" : "");
                    }
                    else
                    {
                        bulk.Execute("Select ID From PosTickets Where GUID='" + wnd._TicketGUID + "'", Settings.SeparateCashier ? "unCollectedSales" : "");
                    }
                }, "Save Ticket"));
            }
        }

        /// <summary>
        /// Hands out _Offer free units across the ticket's lines. It first removes earlier "offer_"
        /// lines, then gives each line at most its own unit count until the allowance runs out.
        /// Free units either go onto an existing zero-priced offer line or onto a new line priced
        /// at 0.
        /// </summary>
        private void DoDealOffer(IDictionary<String, SupplierMenuClass> itemsByItemSupplierCategoryDepartment, IEnumerable<Stock> stkItems)
        {
            List<itemsForOffer> itemsForOffer = new List<itemsForOffer>();
            for (int i = 0; i < SalesGrid._Rows; i++)
            {
                if (SalesGrid._GetCellValue(i, "ItemID") != "")
                {
                    itemsForOffer.Add(new itemsForOffer()
                    {
                        row = i,
                        itemsID = int.Parse(SalesGrid._GetCellValue(i, "ItemID")),
                        categoryID = int.Parse(SalesGrid._GetCellValue(i, "CategoryID")),
                        supplierID = int.Parse(SalesGrid._GetCellValue(i, "SupplierID")),
                        departmentID = int.Parse(SalesGrid._GetCellValue(i, "DepartmentID")),
                        salesPrice = double.Parse(SalesGrid._GetCellValue(i, "SalesPrice"))
                    });
                }
            }

            // When _Offer is 0, the grid is left exactly as it is.
            if (Math.Abs(_Offer) > 0)
            {
                //here we remove all added offer resulted from previos calculations before recalculating
                List<int> toBeRemoved = new List<int>();
                // Indexes are collected first and removed from last to first so that each removal
                // leaves the remaining indexes valid. For example, rows 2 and 5 are removed as 5
                // and then 2.
                for (int i = 0; i < SalesGrid._Rows; i++)
                {
                    if (SalesGrid._GetCellValue(i, "ItemName").StartsWith("offer_"))
                    {
                        toBeRemoved.Add(i);
                    }
                }
                toBeRemoved.Reverse();
                for (int i = 0; i < toBeRemoved.Count; i++)
                {
                    SalesGrid._RemoveRow(toBeRemoved[i]);
                }

                double sumOfOfferUnits = 0;
                // Each ID in the semicolon list is checked in turn. The snapshot is sorted
                // cheapest first while the IDs are present in the ticket, and the loop stops at
                // the first ID that is missing. When the first ID is absent, no sorting happens.
                String[] tarteebItemsId = Settings.OrderOfferOnId.Split(';');
                foreach (String id in tarteebItemsId)
                {
                    if (itemsForOffer.Select(c => c.itemsID).Contains(int.Parse(id)))
                    {
                        itemsForOffer = itemsForOffer.OrderBy(c => c.salesPrice).ToList();
                    }
                    else
                    {
                        break; //this means that the items to be given as offer is not existing and we skip this trick
                    }
                }

                // The allowance still to hand out. It starts at _Offer and drops by each grant.
                int offerRemainderCounter = _Offer;
                foreach (itemsForOffer r in itemsForOffer)
                {
                    // counter is the line's unit count. When both Packs and Parts parse it is
                    // packs × parts + units; otherwise it is Units alone. For example, 2 packs of
                    // 6 plus 1 unit gives 13.
                    double counter = 0;
                    double thePiecesInPack = 1;
                    if (double.TryParse(SalesGrid._GetCellValue(r.row, "Packs"), out double thePacks) && double.TryParse(SalesGrid._GetCellValue(r.row, "Parts"), out thePiecesInPack))
                    {
                        counter = thePacks * thePiecesInPack;
                        counter += double.Parse(SalesGrid._GetCellValue(r.row, "Units"));
                    }
                    else
                    {
                        counter = double.Parse(SalesGrid._GetCellValue(r.row, "Units"));
                    }

                    if (offerRemainderCounter == 0)
                    {
                        break;
                    }

                    if (counter == 0)
                    {
                        continue;
                    }

                    // Each line gets the smaller of its unit count and the allowance. For example,
                    // 13 units with 5 remaining gives 5.
                    int offerUnitsForItem = 0;
                    if (counter <= offerRemainderCounter)
                    {
                        offerUnitsForItem = (int)counter;
                    }
                    else if (counter > offerRemainderCounter)
                    {
                        offerUnitsForItem = offerRemainderCounter;
                    }

                    // Because offerUnitsForItem never exceeds counter, each pass grants
                    // offerUnitsForItem units and subtracts them from the allowance.
                    for (int y = offerUnitsForItem; y > 0; y -= (int)counter)
                    {
                        sumOfOfferUnits = y;
                        if (counter < y)
                        {
                            sumOfOfferUnits = counter;
                        }
                        offerRemainderCounter -= (int)sumOfOfferUnits;

                        // An existing offer line with ItemID set and price 0 takes the extra
                        // units, so one free line can collect grants from several items.
                        bool freeItemAlreadyAdded = false;
                        for (int i = 0; i < SalesGrid._Rows; i++)
                        {
                            if (SalesGrid._GetCellValue(i, "ItemID") != "" && SalesGrid._GetCellValue(i, "ItemName").StartsWith("offer_") && SalesGrid._GetCellValue(i, "SalesPrice").ToDecimal() == 0)
                            {
                                SalesGrid._SetCellValue(i, "Units", Extensions.ToString(SalesGrid._GetCellValue(i, "Units").ToInt() + sumOfOfferUnits));
                                freeItemAlreadyAdded = true;
                                break;
                            }
                        }

                        if (!freeItemAlreadyAdded)
                        {
                            int rowsBeforeOffer = SalesGrid._Rows;
                            // The key is "item:supplier:department:category". The line's item is
                            // added only when both its purchase and sales prices are present, and
                            // a positive purchase price is copied onto the new row.
                            if (itemsByItemSupplierCategoryDepartment.TryGetValue($"{r.itemsID}:{r.supplierID}:{r.departmentID}:{r.categoryID}", out var sk))
                            {
                                if (sk.Purchase.Length > 0 && sk.Sales.Length > 0)
                                {
                                    SalesGrid._AddRow(sk.ItemID.ToString(), sk.Sales);

                                    if (itemsByItemSupplierCategoryDepartment.TryGetValue($"{r.itemsID}:{r.supplierID}:{r.departmentID}:{r.categoryID}", out var itemItems))
                                    {
                                        if (itemItems.Purchase.ToDecimal() > 0)
                                        {
                                            SalesGrid._SetCellValue(SalesGrid._Rows - 1, "PurchasePrice", itemItems.Purchase);
                                        }
                                    }
                                }
                            }
                            // The outer loop ends after its first ID, so only the first dummy item
                            // is tried. Its menu row must match the line's department, supplier
                            // and category. The stock row then supplies it_tag as the price and
                            // INV as the purchase price.
                            String[] tarteebItemsDummy = Settings.ItemIDForDummyOffer.Split(';');
                            foreach (String id in tarteebItemsDummy)
                            {
                                DataRow[] itemMenuRow = MenuTable.Select("ItemID = " + id + "");
                                for (int x = 0; x < itemMenuRow.Count(); x++)
                                {
                                    if (int.Parse(ListEngines.GetIndex(itemMenuRow[x], "DepartmentID").ToString()) == int.Parse(SalesGrid._GetCellValue(r.row, "DepartmentID")) && int.Parse(ListEngines.GetIndex(itemMenuRow[x], "SupplierID").ToString()) == int.Parse(SalesGrid._GetCellValue(r.row, "SupplierID")) && int.Parse(ListEngines.GetIndex(itemMenuRow[x], "CategoryID").ToString()) == int.Parse(SalesGrid._GetCellValue(r.row, "CategoryID")))
                                    {
                                        for (int l = 0; l < StockItemTable.Rows.Count; l++)
                                        {
                                            if (StockItemTable.Rows[l]["it_id"].ToInt() == id.ToInt() && StockItemTable.Rows[l]["dep_id"].ToInt() == r.departmentID)
                                            {
                                                SalesGrid._AddRow(ListEngines.GetIndex(itemMenuRow[x], "itemID").ToString(), Extensions.ToDouble(StockItemTable.Rows[l]["it_tag"]).ToString());
                                                SalesGrid._SetCellValue(SalesGrid._Rows - 1, "PurchasePrice", StockItemTable.Rows[l]["INV"].ToString());
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                                break;
                            }
                            SetColor();
                            // No row was added, so this item's loop stops without changing totals
                            // or cell values.
                            if (SalesGrid._Rows == rowsBeforeOffer)
                            {
                                break;
                            }
                            // The "offer_" name marks this row for removal at the next
                            // recalculation and for merging in later passes.
                            SalesGrid._SetCellValue(SalesGrid._Rows - 1, "ItemName", "offer_");
                            _Total += Extensions.ToDo(SalesGrid._GetCellValue(SalesGrid._Rows - 1, "ItemTotal"), sumOfOfferUnits - (counter == 1 ? 0 : 1));
                            SalesGrid._SetCellValue(SalesGrid._Rows - 1, "Total", _Total.ToString());
                            SalesGrid._SetCellValue(SalesGrid._Rows - 1, "SalesPrice", "0");
                            // For single-unit lines the free row holds the units directly with a
                            // zero total. Otherwise the units are split by pack size; for example,
                            // 13 units at 6 per pack gives 2 packs and 1 unit.
                            if (counter == 1)
                            {
                                SalesGrid._SetCellValue(SalesGrid._Rows - 1, "ItemTotal", "0");
                                SalesGrid._SetCellValue(SalesGrid._Rows - 1, "Packs", "0");
                                SalesGrid._SetCellValue(SalesGrid._Rows - 1, "Units", sumOfOfferUnits.ToString());
                            }
                            else
                            {
                                SalesGrid._SetCellValue(SalesGrid._Rows - 1, "Packs", Convert.ToString(Math.Floor(sumOfOfferUnits / thePiecesInPack)));
                                SalesGrid._SetCellValue(SalesGrid._Rows - 1, "Units", Convert.ToString(sumOfOfferUnits % thePiecesInPack));
                            }
                            Engines.RefreshCells(SalesGrid._Grid);
                        }
                    }
                }
            }
        }
    }
}
