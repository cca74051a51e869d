/*
 * A window that receives a purchase return sent by another branch: it loads the returned ticket's
 * items into a grid, lets the user fix expiry dates, and then books the return locally. On load,
 * the columns are defined and LoadItems runs three queries in one batch. Those queries fetch the
 * items, the ticket's receive key and whether the ticket is still unreceived. They also resolve or
 * create the supplier record. Receive_Click builds one transaction that copies the ticket and
 * items into the current branch's PosTickets and PosItems with negated amounts, marks the ticket
 * received and adds stock per grid row. It then refreshes the cached Work rows and the caller's
 * list.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Threading;
using static Fly.Functions;
using Forms = System.Windows.Forms;


namespace Fly
{
    /// <summary>
    /// Interaction logic for PurchaseReturnsFromBranchesReceive.xaml
    /// </summary>
    public partial class PurchaseReturnsFromBranchesReceive : IdeaWindow
    {
        /// <summary>
        /// Window that opened this one. Receive_Click reads the ticket, supplier GUID and source
        /// branch from its selected row, and calls its LoadTransfers after success or abort, so it
        /// must be set before the window is shown.
        /// </summary>
        public PurchaseReturnsFromBranches CallerWindow { private get; set; }
        /// <summary>
        /// Ticket whose items LoadItems displays. Receive_Click takes the ticket ID from
        /// CallerWindow's selected row instead, so both are expected to point at the same ticket.
        /// </summary>
        public int _ticketId { get; set; }
        public string _supplierGuid { get; set; }
        public string _invoiceRef { get; set; }
        public DateTime _invoiceDate { get; set; }
        public double _subTotal { get; set; }
        public double _vat { get; set; }
        public double _total { get; set; }

        /// <summary>
        /// Filled from the ticket's ReceiveSecretKey when the items load, before the grid is filled
        /// on the UI thread.
        /// </summary>
        string loadedTicketSecretKey = "";

        IdeaMessage msg = new IdeaMessage();

        public PurchaseReturnsFromBranchesReceive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set either from the cached supplier row or, when no supplier matches the GUID, from the
        /// insert's result callback, so it may still be 0 just after LoadItems returns.
        /// </summary>
        int supplierId = 0;

        void LoadItems()
        {
            // Queues three queries that come back together; the handler addresses them by
            // position, so Gets[0] is items, Gets[1] the secret key and Gets[2] the
            // still-unreceived check, and their order must be kept.
            var bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(false))
            {
                bulk.Get($"Select ID, CardID, TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts From BranchesSalesItems WITH (NOLOCK) Where TicketId={_ticketId}");
                bulk.Get($"Select ReceiveSecretKey From BranchesSalesTickets WITH (NOLOCK) Where ID={_ticketId}");
                bulk.Get($"Select Id From BranchesSalesTickets WITH (NOLOCK) Where Id={_ticketId} And IsReceived=0");

                bulk.Results += (s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {

                        // Runs on the results callback, not the UI thread; only this plain field
                        // write happens here, and grid work is marshalled through the Dispatcher
                        // below.
                        loadedTicketSecretKey = e1.Result.Gets[1].Table.Rows[0].ItemArray[0].ToString();
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            int row = 0;

                            // The third query returns a row only while IsReceived is 0, so an
                            // empty result means the ticket was already taken in and the window
                            // closes without filling the grid.
                            if (!e1.Result.Gets[2].HasRecords)
                            {
                                new IdeaMessage().MessageBox(TranslateExtension.Translate("alreadyReceived"), 10);
                                base.Close();
                                return;
                            }

                            var table = e1.Result.Gets[0].Table;

                            // A GUID that is not a known supplier is looked up as a branch, and a
                            // supplier named after that branch is inserted with zero credit and
                            // active status.
                            var supplierRows = ItemsLoader.suppliers.Select($"GUID='{EscapeQuotes(_supplierGuid)}'");

                            if (supplierRows.Length == 0)
                            {
                                string branchName = ItemsLoader.BranchesLoader.Select($"GUID='{EscapeQuotes(_supplierGuid)}'")[0]["BranchName"].ToString();
                                IdeaBulkSql bulk1 = new IdeaBulkSql(true);
                                if (bulk1.OpenConnection(false))
                                {
                                    bulk1.Exec($"Insert Into Suppliers (Name, GUID, Credit, IsActive) Values ('{branchName.Replace("'", "''")}', '{EscapeQuotes(_supplierGuid)}', 0, 1)");
                                    bulk1.Results += (s2, e2) =>
                                    {
                                        supplierId = e2.Result.Execs[0].LastInsertedID.ToInt();
                                    };
                                    bulk1.Execute();
                                }
                            }
                            else
                            {
                                supplierId = supplierRows[0]["ID"].ToInt();
                            }

                            // The row count is set before the loop, and the counter advances even
                            // for skipped items. Each grid row therefore matches the query row of
                            // the same index, and an unknown item leaves a blank row.
                            ReturnsGrid._Rows = table.Rows.Count;
                            foreach (DataRow tableRow in table.Rows)
                            {
                                ItemClass item = new ItemClass();

                                if (!ItemsLoader.TryGetItem(tableRow["ItemID"].ToString(), false, out item))
                                {
                                    // Disabling Receive blocks booking a ticket that contains an
                                    // item missing from the local item cache; the user is told to
                                    // reload items.
                                    Receive.IsEnabled = false;
                                    msg.MessageBox("item ID: " + tableRow["ItemID"].ToString() + " not found\nTry to reload items", 10);
                                    row++;
                                    continue;
                                }

                                ReturnsGrid._SetCellValue(row, "ItemId", tableRow["ItemID"].ToString());
                                ReturnsGrid._SetCellValue(row, "ItemName", item.Name);
                                ReturnsGrid._SetCellValue(row, "SalesPrice", tableRow["SalesPrice"].ToString());
                                ReturnsGrid._SetCellValue(row, "Packs", tableRow["Packs"].ToString());
                                ReturnsGrid._SetCellValue(row, "Units", tableRow["Units"].ToString());
                                ReturnsGrid._SetCellValue(row, "Expirable", item.Expirable.ToString());
                                if (item.Expirable)
                                {
                                    // When the date fails to parse, expDate stays
                                    // DateTime.MinValue and is shown as 01/0001.
                                    DateTime.TryParse(tableRow["ExpDate"].ToString(), out DateTime expDate);
                                    ReturnsGrid._SetCellValue(row, "ExpiryDate", expDate.ToString("MM/yyyy"));
                                }
                                ReturnsGrid._SetCellValue(row, "Bonus", tableRow["Bonus"].ToString());
                                ReturnsGrid._SetCellValue(row, "Parts", tableRow["Parts"].ToString());
                                // Cost is the sales price after applying both discounts in
                                // sequence. For example, a price of 100 with Discount 10 and
                                // ExtraDiscount 5 gives 100 × 90/100 = 90, then 90 × 95/100 =
                                // 85.5.
                                var costPrice = tableRow["SalesPrice"].ToDouble() * (100 - tableRow["Discount"].ToDouble()) / 100 * (100 - tableRow["ExtraDiscount"].ToDouble()) / 100;
                                ReturnsGrid._SetCellValue(row, "CostPrice", costPrice.ToString());
                                ReturnsGrid._SetCellValue(row, "Discount", tableRow["Discount"].ToString());
                                ReturnsGrid._SetCellValue(row, "ExtraDiscount", tableRow["ExtraDiscount"].ToString());
                                ReturnsGrid._SetCellValue(row, "VatPercent", tableRow["VatPercent"].ToString());

                                row++;
                            }

                            ReturnsGrid.Focus();
                        }), DispatcherPriority.Loaded);
                    }
                };

                // The Results handler is attached above before Execute runs, so the batch's
                // outcome reaches it.
                bulk.Execute("", "", false, true, false, null, "", 0);
            }
        }

        private static string EscapeQuotes(string value) => (value ?? "").Replace("'", "''");

        /// <summary>
        /// The second argument of each column is the key that _SetCellValue and _GetCellValue use,
        /// so it must match the names in LoadItems and Receive_Click. Zero-width columns hold
        /// values Receive_Click needs, such as Expirable, Parts, CostPrice and the discounts.
        /// </summary>
        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReturnsGrid._AddColumn("itemId", "ItemId", 70, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("itemName", "ItemName", 240, ColumnDataTypesEnum.String, TextAlignment.Left);
            ReturnsGrid._AddColumn("salesPrice", "SalesPrice", 70, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("Units", "Units", 40, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("expirable", "Expirable", 0, ColumnDataTypesEnum.bit, TextAlignment.Center);
            ReturnsGrid._AddColumn("expiryDate", "ExpiryDate", 70, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("bonus", "Bonus", 50, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("costPrice", "CostPrice", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("discount", "Discount", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("extraDiscount", "ExtraDiscount", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);

            // Columns are created first because LoadItems fills cells by column key.
            new IdeaMessage().PleasewaitShow(m1 =>
            {
                LoadItems();
            }, null, null);
        }

        private void Receive_Click(object sender, RoutedEventArgs e)
        {
            // A store must be chosen, because stock is added to Store and its ID is written on the
            // new ticket.
            if (!Engines.IsVaildated(Store, controlsValidationEnum.sString, Store))
                return;

            int pinNumber = -1;

            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);

            var guid = CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "SupplierGUID");
            var sup = ItemsLoader.suppliers.Select("Guid='" + EscapeQuotes(guid) + "'").FirstOrDefault();

            // The source branch gives the database holding its purchase invoice, and the wholesale
            // customer attached to that branch supplies the customer, sales rep, payment method
            // and pricing IDs. All three lookups must succeed before anything is written.
            var customerBranch = ItemsLoader.BranchesLoader.Select($"ID='{CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "FromBranchID").ToInt()}'").FirstOrDefault();
            var customer = ItemsLoader.customersWholeSales.Select($"AttachedBranchId={CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "FromBranchID").ToInt()}").FirstOrDefault();

            if (sup == null || customerBranch == null || customer == null)
            {
                msg.MessageBox(TranslateExtension.Translate("errorLoading"), 10);
                return;
            }

            // -1 means no employee was identified, and receiving is abandoned.
            pinNumber = GetEmployeeID();
            if (pinNumber == -1)
                return;

            if (bulk.OpenConnection(false))
            {
                msg.PleasewaitShow(lpp =>
                {
                    // Copies the branch ticket as a return ticket (SalesReturn 2, CustomerType 2),
                    // with Total, SubTotal and VatValue negated so the amounts offset a sale. The
                    // Guid column is carried over from the source ticket.
                    bulk.Exec($"Insert Into {Settings.BranchCurrent.Database}..PosTickets (Collected, CustomerID, CustomerType, Discount, MachineName, PaidByCustomer, SalesRepID, SalesReturn, Total, ztime, zEndTime, xPaid, DiscountOnItems, PinNumber, xMemo, InvoiceCode, InvoiceDate, SalesRepIDW, MethodOfPaymentID, PricingTypeID, StoreID, Taxable, SubTotal, VatValue, WholeSales, Guid, IsDispatched, IsTransfered, Redeemed) " +
                        $"Select 0, {customer["Id"]}, 2, Discount, '{Settings.MachineName}', 0, {Users.CurrentUser.Id}, 2, -Total, '<LocalTime>', '<LocalTime>', 0, 0, {(pinNumber == -1 ? "Null" : pinNumber.ToString())}, '', InvoiceCode, '<LocalTime>', {customer["SalesRepId"]}, {customer["MethodOfPaymentId"]}, {customer["PricingId"]}, {Store._ID}, 0, -SubTotal, -VatValue, 1, Guid, 1, 1, 0 From BranchesSalesTickets WITH (NOLOCK) " +
                        $"Where ID={CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "TicketId").ToInt()}");

                    // TicketID is given as the <LastInsertedId> token rather than a number, so
                    // this statement must stay directly after the ticket insert. Packs and Units
                    // are negated to match the negative ticket.
                    bulk.Exec($"Insert Into {Settings.BranchCurrent.Database}..PosItems (ExpDate, IsContent, ItemID, Packs, SalesPrice, TicketID, Units, Cost, Discount, ExtraDiscount, Tax, HasGuaranteeInfo, CardID, Bonus, ReopenCode, VatPercent, Parts, SerialNumberID) " +
                        $"Select ExpDate, IsContent, ItemID, -Packs, SalesPrice, <LastInsertedId>, -Units, Cost, Discount, ExtraDiscount, 0, HasGuaranteeInfo, {customer["Id"]}, Bonus, 1, VatPercent, Parts, 0 " +
                        $"From BranchesSalesItems Where TicketID={CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "TicketId").ToInt()}");

                    // Setting IsReceived makes the check in LoadItems reject this ticket later,
                    // and the final query of this batch looks for this flag.
                    bulk.Exec($"Update BranchesSalesTickets Set IsReceived=1 Where ID={CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "TicketId").ToInt()}");

                    // Locks the matching purchase invoice in the sending branch's own database,
                    // found by the return GUID stored in InvoiceRef2.
                    bulk.Exec($"Update {customerBranch["DatabaseName"]}..PurchaseInvoices Set IsEditable=0 Where InvoiceRef2='{EscapeQuotes(CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "PuchaseReturnGuid"))}'");

                    string itemsIdForWork = "";
                    // Only rows with an ItemId are stocked in, so blank rows left by unknown items
                    // are skipped. Expirable rows pass the parsed MM/yyyy expiry date to ItemWork
                    // as well.
                    for (int row = 0; row < ReturnsGrid._Rows; row++)
                    {
                        if (!string.IsNullOrEmpty(ReturnsGrid._GetCellValue(row, "ItemId")))
                        {
                            if (ReturnsGrid._GetCellValue(row, "Expirable").ToBool())
                            {
                                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Store._ID,
                                        ReturnsGrid._GetCellValue(row, "ItemId").ToInt(),
                                        ReturnsGrid._GetCellValue(row, "Packs").ToInt(), ReturnsGrid._GetCellValue(row, "Units").ToInt(),
                                        ReturnsGrid._GetCellValue(row, "SalesPrice").ToDouble(),
                                        ReturnsGrid._GetCellValue(row, "CostPrice").ToDouble(),
                                        ItemOperations.WholeSalesBranchReturn,
                                        ReturnsGrid._GetCellValue(row, "Parts").ToInt(),
                                        DateTime.Parse(ReturnsGrid._GetCellValue(row, "ExpiryDate")),
                                        true, customer["Id"].ToInt(), pinNumber, -1);
                            }
                            else
                            {
                                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Store._ID,
                                    ReturnsGrid._GetCellValue(row, "ItemId").ToInt(),
                                    ReturnsGrid._GetCellValue(row, "Packs").ToInt(), ReturnsGrid._GetCellValue(row, "Units").ToInt(),
                                    ReturnsGrid._GetCellValue(row, "SalesPrice").ToDouble(),
                                    ReturnsGrid._GetCellValue(row, "CostPrice").ToDouble(),
                                    ItemOperations.WholeSalesBranchReturn,
                                    ReturnsGrid._GetCellValue(row, "Parts").ToInt(),
                                    true, customer["Id"].ToInt(), pinNumber, -1);
                            }
                        }
                        // A comma is appended for every row, so the list is non-empty whenever the
                        // grid has rows.
                        itemsIdForWork += ReturnsGrid._GetCellValue(row, "ItemId") + ",";
                    }

                    bulk.Results += (s1, e1) =>
                    {
                        // An aborted result is reported as a batch already executed; the caller's
                        // list is reloaded and this window closes.
                        if (e1.Result.Abort)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                msg.MessageBox(TranslateExtension.Translate("bulkOperationExecutedBefore"), 10);
                                CallerWindow.LoadTransfers();
                                base.Close();
                            }));
                        }

                        if (e1.Result.IsSuccessful)
                        {

                            // When the Work query was queued it is the last Get, and its rows
                            // refresh the local work cache and are announced as a "works" insert
                            // under the current branch's login name.
                            if (itemsIdForWork.Length > 0 && e1.Result.Gets[e1.Result.Gets.Count - 1].Table.Rows.Count > 0)
                            {
                                CacheHandler.UpdateWorkLoader(e1.Result.Gets[e1.Result.Gets.Count - 1].Table);

                                var jsonStr = JsonConvert.SerializeObject(e1.Result.Gets[e1.Result.Gets.Count - 1].Table) ?? "";
                                IdeaSettings.Connection.Announce(Privemex.Framework.AnnouncementsEnum.Insert, "works" + jsonStr, Settings.BranchCurrent.LoginName);
                            }

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                CallerWindow.LoadTransfers();
                                base.Close();
                            }));
                        }
                    };

                    // Commit follows all the queued writes, and the Work query and final check are
                    // added after it.
                    bulk.Commit();

                    if (itemsIdForWork.Length > 0)
                    {
                        // Substring drops the trailing comma. For example, "12,15," becomes
                        // "12,15" for the IN list.
                        bulk.Get($"Select id, item_id, packs, units, {IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS)} ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN ({itemsIdForWork.Substring(0, itemsIdForWork.Length - 1)})");
                    }

                    // The final query confirms the ticket is now flagged as received. The last
                    // argument is the grid row count, with a floor of 20.
                    bulk.Execute($"Select ID From BranchesSalesTickets WITH (NOLOCK) Where IsReceived=1 AND ID={CallerWindow.ReturnsGrid._GetCellValue(CallerWindow.ReturnsGrid._SelectedRow, "TicketId").ToInt()}", "", false, false, false, null, "", ReturnsGrid._Rows < 20 ? 20 : ReturnsGrid._Rows);
                });
            }

        }

        private void ModifyExpiryDate_Click(object sender, RoutedEventArgs e)
        {
            if (ReturnsGrid._Rows == 0)
                return;

            // Only rows marked Expirable can have their expiry changed.
            if (!ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "Expirable").ToBool())
            {
                new IdeaMessage().MessageBox("الصنف لا ينطبق عليه تاريخ الصلاحية", 10);
                return;
            }

            // The input is taken in MM/yyyy form, prefilled with the current cell; an empty answer
            // cancels.
            string expDate = new IdeaMessage().InputBox(TranslateExtension.Translate("ExpiryDate"), ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "ExpiryDate"), RulesEnum.dateTime_mm_yyyy);
            if (expDate.Length == 0)
                return;
            // Prefixing day 28 turns MM/yyyy into a full date, so a month whose 28th has already
            // passed counts as expired and is refused. The cell keeps the MM/yyyy text that
            // Receive_Click later parses.
            if (DateTime.Parse("28/" + expDate) < DateTime.Now)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("expiredProduct"), 10);
                return;
            }

            ReturnsGrid._SetCellValue(ReturnsGrid._SelectedRow, "ExpiryDate", expDate);
        }

        /// <summary>
        /// Closes without writing anything; all changes happen only in Receive_Click.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
