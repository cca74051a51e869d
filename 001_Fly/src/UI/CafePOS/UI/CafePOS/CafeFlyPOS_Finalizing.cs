/*
 * Finishes a point-of-sale ticket and starts the next one. The New button clears the current
 * ticket, checks in the cashier customer when no table is chosen, and opens the menu dialog. The
 * Save button stores the language choice and builds a notes memo from the edited grid rows. It
 * then queues every write for the sale (a state lookup, the SalesTable upsert, an account-history
 * update, and optional status and work-loader calls) on one DbTransactions object and runs them
 * together. Its Completed handler handles duplicate submissions, refreshes caches, prints, may
 * post delivery orders to an external service in the background, and then resets or closes the
 * window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using RestSharp;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;

namespace Fly
{
    public partial class CafeFlyPOS
    {
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Signals that a transaction is in progress before the ticket is touched; the
            // arguments name the PrintableID field.
            ToleranceHandlerV2(new ToleranceHandlerArgsV2(enToleranceCase.InTheMiddleOfTransaction, "", this, "PrintableID"));
            // A ticket linked to a call-center order is not cleared here. The user is notified and
            // the click ends, so ResetTicket below runs only for tickets with no call-center link.
            if (this._CallcenterTicketID != 0)
            {
                msg.BalloonNotify("PrintableID",
                    "CallcenterIDMustSetManuallyFirly",
                    3,
                    IdeaMessage.DialogIcons.info);
                return;
            }
            ResetTicket();
            this._CallcenterTicketID = 0;

            Customers.CustomerClass customer;
            // Only a ticket with no table (TableID 0) falls back to the cashier customer, and only
            // if that customer is found. The sale type then becomes Cashier, which later selects
            // the Collected state and the reset-and-reopen path after a save.
            if ((TableID == 0) && Customers.TryGetCustomer(Customers.Cashier, out customer))
            {
                CheckInCustomer(customer, _iCustomerStruct.Empty, default(DateTime), "");
                _Type = SaleTypes.Cashier;
            }

            ((Window)new CafeFlyPOSMenu { _ref = this }).ShowDialog();
        }

        /// <summary>
        /// Closes the window without saving anything.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region JSON

        /// <summary>
        /// Shape of the settings object read by json._Load and written by json._Save. Mode and
        /// LastTable are kept as loaded; only Language is changed by SaveButton_Click.
        /// </summary>
        class CafeFlyPOSMenuJSON
        {
            public int Language;
            public int Mode;
            public int LastTable;
        }

        /// <summary>
        /// Produces the escaped body of a JSON string literal, ready to place inside the quotes of
        /// the hand-built payloads below. JsonConvert.ToString wraps the text in quotes and escapes
        /// it, and Substring drops the two outer quotes. For example, a"b becomes "a\"b" and then
        /// a\"b. A null value becomes an empty string.
        /// </summary>
        private static string JsonText(object value)
        {
            string quoted = JsonConvert.ToString(Convert.ToString(value) ?? "");
            return quoted.Substring(1, quoted.Length - 2);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            P.NotesWindow_Loaded();

            int langIndex = Settings.Language;

            // Loads the stored settings. If none come back, a new object starts with all fields at
            // 0. In both cases Language is overwritten only when Settings.Language is 0 or 1; any
            // other index leaves the loaded value, or 0 for a new object.
            CafeFlyPOSMenuJSON something = json._Load<CafeFlyPOSMenuJSON>();
            if (something == null)
            {
                something = new CafeFlyPOSMenuJSON();
                something.Language = 0;
                something.Mode = 0;
                something.LastTable = 0;
                if (langIndex == 0)
                    something.Language = 0;
                if (langIndex == 1)
                    something.Language = 1;
            }
            else
            {
                if (langIndex == 0)
                    something.Language = 0;
                if (langIndex == 1)
                    something.Language = 1;
            }

            string jsonText = Newtonsoft.Json.JsonConvert.SerializeObject(something);
            this.json._Save(jsonText);

            // Builds the status text passed to ToleranceHandlerV2. Table 100 gets one suffix and
            // every other table gets the other.
            string orderStatus = "تم استلام";
            if (_TableID == 100)
            {
                orderStatus += "طلبية ديليفري جديدة";
            }
            else
            {
                orderStatus += "طلبية من داخل الصالة";
            }

            ToleranceHandlerV2(new ToleranceHandlerArgsV2(
                enToleranceCase.RecordSaved,
                orderStatus,
                this,
                "PrintableID",
                  "SalesTable"));
            // Every command added below is only queued on this object. Nothing is sent until
            // Execute at the end of the method, and the Completed handler reads results by
            // position, so the order of the Add calls matters.
            DbTransactions orderDbTransactions = new DbTransactions(Helper.EnFlyDatabase.FlySales);

            // Collects one line per recognized EmojiCaption value, plus any Note, but only for
            // pending rows that were changed. The memo is sent as @Memo to SalesTableStatusUpdate,
            // not to SalesTable.
            string customizeReceiptMemo = "";
            foreach (var item in SalesGrid.PendedRowStatus)
            {
                if (item.IsAnyChanged)
                {
                    string emojiCaption = SalesGrid._GetCellValue(item.RowIndex, "EmojiCaption");               
                    if (emojiCaption == "فرزة")
                    {
                        customizeReceiptMemo += "\n فرز " + SalesGrid._GetCellValue(item.RowIndex, "ItemName");
                    }
                   if (emojiCaption == "شوي")
                    {
                        customizeReceiptMemo += "\n شوي "+ SalesGrid._GetCellValue(item.RowIndex, "ItemName");
                    }
                    if (emojiCaption == "كت")
                    {
                        customizeReceiptMemo += "\n قطع "+ SalesGrid._GetCellValue(item.RowIndex, "ItemName");
                    }
                    if (emojiCaption == "لحم مفروم عرباوي")
                    {
                        customizeReceiptMemo += "جريش" + SalesGrid._GetCellValue(item.RowIndex, "ItemName");
                    }
                    if (emojiCaption == "حرق")
                    {
                        customizeReceiptMemo += "\n حرق" + SalesGrid._GetCellValue(item.RowIndex, "ItemName");
                    }
                    if (emojiCaption == "تتبيلة")
                    {
                        customizeReceiptMemo += "\n تتبيلة" + SalesGrid._GetCellValue(item.RowIndex, "ItemName");
                    }

                    if (SalesGrid._GetCellValue(item.RowIndex, "Note").Length != 0)
                    {
                        customizeReceiptMemo += "\n ملاحظة"+ " " + SalesGrid._GetCellValue(item.RowIndex, "ItemName") +": "+SalesGrid._GetCellValue(item.RowIndex, "Note");
                    }
                }
            }

            // The memo always gets a heading. One text is used when notes were collected and
            // another when there are none, so the memo sent is never empty.
            if (customizeReceiptMemo.Length != 0)
            {
                customizeReceiptMemo = "ملاحظات:\n" + customizeReceiptMemo;
            }
            else
            {
                customizeReceiptMemo = "بدون ملاحظات:\n";
            }

            // A sale not linked to the call center is always stored against the cashier customer.
            // A linked sale keeps its own _CustomerID (see @CustomerID).
            int alterCustomerID = Customers.Cashier;
            // The stored State of the recalled ticket is fetched only for tickets not linked to
            // the call center. @StateChanged below reads it through Get(1), and only when
            // _RecalledID is non-zero.
            if (_CallcenterTicketID == 0)
            {
                orderDbTransactions.AddBulkGet("select State from SalesTable where ID = '" + this._RecalledID + "'", null, null, 0);
            }

            // SalesTable
            orderDbTransactions.AddBulkExec(
                  "[SalesTable_AddOrEdit]",
                 CommandType.StoredProcedure,
                 new IDataParameter[]{
                    DbTransactions.Parameter("@ID",this._RecalledID,DbType.Int32),
                    DbTransactions.Parameter("@Type",(int) this._Type,DbType.Int32),
                    DbTransactions.Parameter("@DocumentNo",this._DocNo,DbType.String),
                    DbTransactions.Parameter("@DocumentDate",Settings.ServerTime,DbType.DateTime),
                    DbTransactions.Parameter("@BranchID",Settings.BranchID,DbType.Int32),
                    DbTransactions.Parameter("@DayID",Settings.PeriodId,DbType.Int32),
                    DbTransactions.Parameter("@CustomerID",_CallcenterTicketID != 0 ? this._CustomerID : alterCustomerID ,DbType.Int32),
                    DbTransactions.Parameter("@CustomerType",(int) this._CustomerType,DbType.Int32),
                    DbTransactions.Parameter("@SubCustomerID",this._SubCustomerID,DbType.Int32),
                    DbTransactions.Parameter("@SubCustomerName",this._SubCustomerName,DbType.String),
                    DbTransactions.Parameter("@CouponID",this._CouponID,DbType.Int32),
                    DbTransactions.Parameter("@BillingID",0,DbType.Int32),
                    DbTransactions.Parameter("@Memo", this._Memo + "-" + this.POSToolsPopup._ExtraAddressInformation + "-" + this.POSToolsPopup._SplitCount + "\n" + this.POSToolsPopup._AdditionalData ,DbType.String),
                    DbTransactions.Parameter("@CustomizedReceiptMemo",this.ReceiptMemoTextBox.Text,DbType.String),
                    DbTransactions.Parameter("@TableID",this._TableID,DbType.Int32),
                    DbTransactions.Parameter("@TableName",this._TableName.Length>0?this._TableName:null,DbType.String),
                    DbTransactions.Parameter("@GUID",this._TicketGUID,DbType.String),
                    // if cashier then state = collected else complete
                    DbTransactions.Parameter("@State",(this._Type==SaleTypes.Cashier?(int)DevSalesStates.Collected:(int)DevSalesStates.Complete)
                    ,DbType.Int32),
              DbTransactions.Parameter("@PrintCounter",this._PrintCounter,DbType.Int32),
              DbTransactions.Parameter("@StateChanged", this._RecalledID == 0 || ((DevSalesStates)Convert.ToInt32(orderDbTransactions.Get(1).Rows[0]["State"])) == DevSalesStates.NewSale
                                                         ? default(DateTime?)
                                                         : Settings.ServerTime
                                        ,DbType.DateTime),
              DbTransactions.Parameter("@StateChangerID",Settings.Cashier.ID,DbType.Int32),
              DbTransactions.Parameter("@CurUser",Settings.CurUser,DbType.Int32),
              DbTransactions.Parameter("@ReceiptDue",Math.Round((this._Total  + this._DeliveryCharge) - this._Paid / this._ExRate,Visitor.enRoundingDigit.Round_0),DbType.Double),
              DbTransactions.Parameter("@Paid",0,DbType.Double),
              DbTransactions.Parameter("@Discount",0,DbType.Double),
              DbTransactions.Parameter("@DiscountRatio",0,DbType.Double),
              DbTransactions.Parameter("@DiscountColor",this._DiscountColor,DbType.Double),
              DbTransactions.Parameter("@Tax",0,DbType.Double),
              DbTransactions.Parameter("@Total",(this._Total +this._DeliveryCharge) ,DbType.Double),
              DbTransactions.Parameter("@Cost",this._Cost,DbType.Double),
              DbTransactions.Parameter("@UsdPrice",0,DbType.Double),
              DbTransactions.Parameter("@DeliveryCharge",this._DeliveryCharge,DbType.Double),
              DbTransactions.Parameter("@CallcenterTicketID",this._CallcenterTicketID,DbType.Int32),
              DbTransactions.Parameter("@ContactTime",this._Type == SaleTypes.Order
                                                 && this._RecalledID == 0
                                                 && this._CallcenterTicketID == 0
                                                    ? Settings.ServerTime
                                                    : this._ContactTime,DbType.DateTime),
              DbTransactions.Parameter("@CallCost",this._CallCost,DbType.Double),
              DbTransactions.Parameter("@ShiftID",Settings.ShiftID,DbType.Int32),
              DbTransactions.Parameter("@AccountID",this._AccountID,DbType.Int32),
              DbTransactions.Parameter("@PreparationTime",this._PreparationTime,DbType.Int32),
              DbTransactions.Parameter("@ApplyKitchenFormat",this._ApplyKitchenFormat,DbType.Boolean),
              DbTransactions.Parameter("@DiscountPercent",this._DiscountPercent,DbType.Double),
              DbTransactions.Parameter("@DeliveryChargeID",this._DeliveryChargeID,DbType.Int32),
              DbTransactions.Parameter("@SurTotal",this._SurTotal,DbType.Double),
              DbTransactions.Parameter("@EmployeeID",Settings.BranchCurrent.EmployeeId,DbType.Int32),
                }, null, null, 0);

            // AccountHistory
            orderDbTransactions.AddBulkExec(
                "AccountHistoryUpdate",
                CommandType.StoredProcedure,
                new IDataParameter[]{
                   DbTransactions.Parameter("@id", this._CustomerID,DbType.Int32),
                }, null, null, 0);

            // Comma-separated list of the pending item IDs, for example "12,15,". In the Completed
            // handler it serves only as a non-empty flag deciding whether the work-loader cache is
            // refreshed.
            string itemsIdForWork = "";
            // A _Status of 0 queues no status or work-loader commands. Statuses 3 and 5 queue the
            // status update without item IDs. Any other status sends the pending rows as a
            // table-valued parameter to both procedures.
            if (this._Status == 0)
            {
            }
            else
            {
                DataTable itemsStatusDataTable = new DataTable();
                Type itemIDType = null, flagType = null, actionType = null, extraInfoType = null;
                if (_Status != 3 && _Status != 5)
                {
                    // The pending rows become a DataTable, and the ItemID column is renamed to ID.
                    // This renamed table is sent as the structured @WorkIDs and @ItemIDs
                    // parameters.
                    itemsStatusDataTable = SalesGrid.PendedToDataTable(out itemIDType, out flagType, out actionType, out extraInfoType);
                    itemsStatusDataTable.Columns["ItemID"].ColumnName = "ID";
                    foreach (DataRow workRow in itemsStatusDataTable.Rows)
                        itemsIdForWork += workRow["ID"] + ",";
                }

                // SalesTableStatusUpdate
                orderDbTransactions.AddBulkExec(
                    "SalesTableStatusUpdate",
                    CommandType.StoredProcedure,
                    new IDataParameter[]{
           DbTransactions.Parameter("@UserID",Settings.BranchCurrent.ID,DbType.Int32),
           DbTransactions.Parameter("@DateTime",Settings.ServerTime,DbType.DateTime),
           DbTransactions.Parameter("@Memo",customizeReceiptMemo,DbType.String),
          (_Status == 3 || _Status == 5 ? null :  DbTransactions.Parameter("@WorkIDs",itemsStatusDataTable,SqlDbType.Structured)),
            }, null, null, 0);

                // The work loader is queued only when item rows were sent. This matches the null
                // @WorkIDs case above.
                if (_Status != 3 && _Status != 5)
                {
                    // AddWorkLoader
                    orderDbTransactions.AddBulkExec(
                        "[AddWorkLoader]",
                        CommandType.StoredProcedure,
                        new IDataParameter[]{
           DbTransactions.Parameter("@TableName",this._TableName.Length>0?this._TableName:null,DbType.String),
           DbTransactions.Parameter("@ShiftID",Settings.ShiftID,DbType.Int32),
           DbTransactions.Parameter("@ItemIDs",itemsStatusDataTable,SqlDbType.Structured),
                }, null, null, 0);
                }
            }

            // Registers SalesTable as a source of the transaction under the same name.
            orderDbTransactions.AddSource(SalesTable, "SalesTable");
            orderDbTransactions.Cancelled += OrderTransaction_Cancelled;

            // Marks the failure as compensated, logs the exception type, and shows a generic
            // communication-error notice. Every exception type currently reaches the default
            // branch.
            orderDbTransactions.Excepted += (thisLambda, eLambda) =>
            {
                eLambda.Compensated = true;
                string exceptionMessage = "";

                Privemex.Framework.IdeaMessage.TypedException typedException = eLambda.ExceptionObject as Privemex.Framework.IdeaMessage.TypedException;
                json._write_to_logz("## Exception in Finalize with type: " + typedException.idm_ExceptionType + "\n");
                switch(typedException.idm_ExceptionType)
                {
                 default:
                        exceptionMessage = "Can't finish order due to a communication error. You may try again. If issue persists, please restart the machine";
                        break;
                }
                msg.BalloonNotify("Unable to save", exceptionMessage, 10, IdeaMessage.DialogIcons.attention);
            };

            // Runs after Execute finishes. Execs[0] is the SalesTable_AddOrEdit call, since it was
            // the first exec queued, so its LastInsertedID is the saved ticket's ID used for
            // printing and the external order ID.
            orderDbTransactions.Completed += (thisLambda, e6) =>
            {
                // An aborted result is reported as a bulk operation that already ran. Confirming
                // resets the ticket and reopens the menu for cashier sales, or closes the window
                // otherwise, and the handler ends. Declining assigns a new _TicketGUID, which goes
                // out as @GUID on the next save, and falls through to the success check.
                if (((ResultsEventArgs)e6).Result.Abort)
                {
                    string callMessage = "";
                    if (_CallcenterTicketID != 0)
                    {
                        callMessage = TranslateExtension.Translate("callcenterOrderCanceledOrTransfered") + "\n" + TranslateExtension.Translate("or") + "\n";
                    }


                    if (new IdeaMessage().Confirm(callMessage + TranslateExtension.Translate("bulkOperationExecutedBefore") + "\nهل تود تصفير الأصناف؟", true))
                    {
                        if (_Type == SaleTypes.Cashier)
                        {
                            ResetTicket();
                            ((Window)new CafeFlyPOSMenu { _ref = this }).ShowDialog();
                            return;
                        }
                        else
                        {
                            this.Close();
                            return;
                        }
                    }
                    else
                    {
                        _TicketGUID = Engines.GetGuid();
                    }
                }

                if (((ResultsEventArgs)e6).Result.IsSuccessful)
                {
                    // Only when item IDs were sent and the last Get result has rows is that table
                    // pushed into the work-loader cache. The same table is then announced to the
                    // current branch login as a serialized "works" insert.
                    if (itemsIdForWork.Length > 0 && ((ResultsEventArgs)e6).Result.Gets[((ResultsEventArgs)e6).Result.Gets.Count - 1].Table.Rows.Count > 0)
                    {
                        // update cache
                        CacheHandler.UpdateWorkLoader(((ResultsEventArgs)e6).Result.Gets[((ResultsEventArgs)e6).Result.Gets.Count - 1].Table);

                        string log = JsonConvert.SerializeObject(((ResultsEventArgs)e6).Result.Gets[((ResultsEventArgs)e6).Result.Gets.Count - 1].Table) ?? "";
                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + log, Settings.BranchCurrent.LoginName);
                    }

                    // trigger update callcenter site
                    if (_CallcenterTicketID != 0)
                    {
                        // update client
                        IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*");

                        // close any loaded instance of callcenter popup
                        IdeaMdiChild callCenterLoader;
                        if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(TranslateExtension.Translate("callCenterOrderNotify"), out callCenterLoader))
                        {
                            callCenterLoader.Close();
                        }
                    }

                    // A receipt is printed for the saved ticket's ID only when cash receipt
                    // printing is enabled in Settings.
                    if (Settings.ReceiptPrintingCashEnabled)
                        Printing.SalesReceipt(((BulkSqlResult.ExecResultMini)((ResultsEventArgs)e6).Result.Execs[0]).LastInsertedID, Settings.SalesReceiptTemplate, "");

                    // The external delivery order is posted only when this cloud claim is set. The
                    // ticket must also be a home or call-center delivery, or have both a delivery
                    // charge ID and a sub-customer ID.
                    if (Settings.CloudUserClaims.Roboost)
                    {
                        if (this._CustomerType == CustomerType.HomeDelivery
                            || this._CustomerType == CustomerType.CallcenterDelivery
                            || (this._DeliveryChargeID != null
                            && this._SubCustomerID != null))
                        {
                            // The timestamp is kept to the minute, with seconds fixed at 00 and a
                            // literal Z appended. For example, 14:37:52 local time becomes
                            // 2024-01-01T14:37:00Z, given that date.
                            string ticketTime = ((ResultsEventArgs)e6).Result.LocalTime.ToString("yyyy-MM-ddTHH:mm:00Z") ?? "";
                            int customerID = this._CustomerID;
                            // A sub-customer, when present, replaces the main customer as the
                            // recipient of the delivery.
                            if (this._SubCustomerID != null)
                                customerID = this._SubCustomerID.ToInt();

                            Customers.CustomerClass customer;
                            // If the customer is missing or has no address, the handler returns
                            // here. This also skips the reset or close at the end, so the ticket
                            // stays on screen after a successful save.
                            if (!Customers.TryGetCustomer(customerID.ToInt(), out customer))
                            {
                                msg.MessageBox(TranslateExtension.Translate("customerNotFound"), 10);
                                return;
                            }
                            if (customer.Addresses.Count == 0)
                            {
                                msg.MessageBox(TranslateExtension.Translate("customerHasNoDeliveryAddress"), 10);
                                return;
                            }

                            // Joins all telephone numbers with " - " and trims the final
                            // three-character separator. For example, 111 and 222 give "111 - 222
                            // - ", which becomes "111 - 222".
                            string telephones = "";
                            foreach(var telephone in customer.Telephones)
                            {
                                telephones += telephone.Tel + " - ";
                            }
                            if (telephones.Length > 0)
                                telephones = telephones.Substring(0, telephones.Length - 3);

                            string itemsJSON = "", skillsJSON = "";
                            // Only grid rows with a SalesPrice become items. SalesPrice is
                            // inserted unquoted as a JSON number. Quantity is Packs + Units /
                            // Parts, so 2 packs and 3 units of a 4-part item give 2.75.
                            for (int r = 0; r < this.SalesGrid._Rows; r++)
                            {
                                if (!string.IsNullOrEmpty(this.SalesGrid._GetCellValue(r, "SalesPrice")))
                                {
                                    itemsJSON += string.Format("{{\"ProductID\": \"{0}\", \"ProductName\": \"{1}\", \"UnitPrice\": {2}, \"Quantity\": {3}, \"Note\": \"\", \"IsTopPriority\": false}},",
                                        JsonText(this.SalesGrid._GetCellValue(r, "ItemID"))
                                        , JsonText(this.SalesGrid._GetCellValue(r, "ItemName"))
                                        , this.SalesGrid._GetCellValue(r, "SalesPrice")
                                        , this.SalesGrid._GetCellValue(r, "Packs").ToDouble() + (this.SalesGrid._GetCellValue(r, "Units").ToDouble() / this.SalesGrid._GetCellValue(r, "Parts").ToDouble()));

                                    // Skills
                                    if (Engines.IsRegexMatchExists(this.SalesGrid._GetCellValue(r, "ItemName"), @"\[SKILL\]"))
                                    {
                                        // Rows whose ItemName contains the [SKILL] tag are also
                                        // listed as skills, with the item ID as Code.
                                        skillsJSON += "{\"Code\": \"" + JsonText(this.SalesGrid._GetCellValue(r, "ItemID")) + "\", \"Name\": \"" + JsonText(this.SalesGrid._GetCellValue(r, "ItemName")) + "\"},";
                                    }
                                }
                            }

                            // Trim Json
                            if (itemsJSON.Length > 0)
                                itemsJSON = itemsJSON.Substring(0, itemsJSON.Length - 1);

                            // Trim Json
                            if (skillsJSON.Length > 0)
                                skillsJSON = skillsJSON.Substring(0, skillsJSON.Length - 1);

                            // ID and OrderNumber both have the form branchID-insertedID, for
                            // example 3-1045, and StoreCode is the branch ID. Total and BalanceDue
                            // are both _Total + _DeliveryCharge. Only the customer's first address
                            // is sent, with coordinates fixed at 0.
                            string roboostJSON =
                              "{\"APIKey\": \"" + JsonText(Settings.RoboostAPIKey) + "\","
                            + string.Format("\"ID\": \"{0}-{1}\","
                            + "\"StoreCode\": \"{2}\",", Settings.BranchCurrent.ID, ((BulkSqlResult.ExecResultMini)((ResultsEventArgs)e6).Result.Execs[0]).LastInsertedID, Settings.BranchCurrent.ID)
                            + string.Format("\"OrderNumber\":\"{0}-{1}\",\"Date\": \"{2}\"," , Settings.BranchCurrent.ID, ((BulkSqlResult.ExecResultMini)((ResultsEventArgs)e6).Result.Execs[0]).LastInsertedID, ticketTime)
                            + string.Format("\"Total\": {0},\"BalanceDue\": {1},", (this._Total + this._DeliveryCharge), (this._Total + this._DeliveryCharge))
                            + string.Format("\"PaymentMethodID\": 1,"
                            + "\"Note\": \"{0}\",\"IsTopPriority\": false,"
                            + "\"Discount\": 0,"
                            + "\"DeliveryFees\": {1},", JsonText(this._Memo??"") , this._DeliveryCharge)
                            + "\"TaxAmount\": 0,"
                            + "\"DeliveryVerificationCode\": \"\","
                            + "\"CallbackUrl\": \"\","
                            + "\"Status\": 0,"
                            + string.Format("\"Customer\": {{" +
                              "\"ID\": \"{0}\"," +
                              "\"Name\": \"{1}\"," +
                              "\"Mobile\": \"{2}\","
                            , customerID, JsonText(customer.Name), JsonText(telephones))
                            + "\"Address\": {"
                                + "\"Latitude\": 0,"
                                + "\"Longitude\": 0,"
                                + "\"District\": \"" + JsonText(customer.Addresses[0].District) + "\","
                                + "\"Street\": \"" + JsonText(customer.Addresses[0].Street) + "\","
                                + "\"Building\": \"" + JsonText(customer.Addresses[0].Building) + "\","
                                + "\"Floor\": \"" + JsonText(customer.Addresses[0].Floor) + "\","
                                + "\"Apartment\": \"" + JsonText(customer.Addresses[0].Apartment) + "\","
                                + "\"Landmark\": \"" + JsonText(customer.Addresses[0].ExtraAddressInformation) + "\","
                                + "\"Note\": \"\""
                              + "},"
                              + "\"Note\": \"\""
                            + "},"
                            + "\"Items\": [" + itemsJSON + "],"
                            + "\"Skills\": [" + skillsJSON + "]}";

                                // The POST runs on a background task, so the reset or close below
                                // happens without waiting for it. The outcome is shown only as a
                                // balloon notice.
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        var client = new RestClient(Settings.RoboostBaseURL);
                                        // Requests wait at most 10 seconds; a timeout or any
                                        // thrown error ends in the catch block's notice.
                                        client.Timeout = 10000;
                                        var request = new RestRequest("/Integration/Post", Method.POST).AddHeader("Content-Type", "application/json")
                                        .AddParameter("application/json", roboostJSON, ParameterType.RequestBody);
                                        var response = client.Execute(request);
                                        if (response.StatusCode == HttpStatusCode.OK)
                                        {
                                            dynamic JsonResult = JsonConvert.DeserializeObject(response.Content);
                                            // A 200 response is parsed for its Success flag. When
                                            // that flag is not "true", the service's Message is
                                            // shown. A non-200 response shows the status code and
                                            // the raw response body.
                                            if (JsonResult["Success"] == "true")
                                            {
                                                msg.BalloonNotify(TranslateExtension.Translate("success"),
                                TranslateExtension.Translate("doneSuccessfully")
                                ,       5,
                                        IdeaMessage.DialogIcons.info);
                                            }
                                            else
                                            {
                                                msg.BalloonNotify(TranslateExtension.Translate("error"),
                                $"{JsonResult["Message"]}"
                                ,       15,
                                        IdeaMessage.DialogIcons.attention);
                                            }
                                        }
                                        else
                                        {
                                            msg.BalloonNotify(TranslateExtension.Translate("error"),
                            "ResponseStatus was not successful\n" + response.StatusCode.ToString() + "\n" + response.Content,
                                           15,
                                                IdeaMessage.DialogIcons.attention);
                                        }

                                    }
                                    catch (Exception)
                                    {
                                        msg.BalloonNotify(TranslateExtension.Translate("error"),
"Roboost Communication Error\nOr Service is not reachable",
                                            5,
                                            IdeaMessage.DialogIcons.attention);
                                    }
                                });
                        }
                    }

                    // After a successful save, a cashier ticket is cleared and the menu is
                    // reopened for the next sale. Any other sale type closes the window.
                    if (_Type == SaleTypes.Cashier)
                    {
                        ResetTicket();
                        ((Window)new CafeFlyPOSMenu { _ref = this }).ShowDialog();
                    }
                    else
                    {
                        this.Close();
                    }
                }
            };
            // Sends all queued commands together. Results arrive only through the Excepted and
            // Completed handlers attached above, so those must be attached before this call.
            orderDbTransactions.Execute();
        }
        #endregion JSON End
    }
}
