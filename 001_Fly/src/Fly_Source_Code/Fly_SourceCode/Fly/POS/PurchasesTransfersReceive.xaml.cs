/*
 * Receives a stock transfer ticket sent by another branch and books it locally as a purchase. On
 * construction it queues an insert that gives itemswork a row for every item ID in the items
 * database that lacks one. Once the window loads, LoadItems reads the ticket's lines, its receive
 * key and whether it is still unreceived, resolves or creates the supplier, and fills the grid.
 * SaveButton_Click works from the grid: it checks expiry dates, the receive key and an employee
 * ID, then queues the invoice, its items, cost and stock updates and the received flag into one
 * bulk. The supplierId and loadedTicketSecretKey fields carry data from loading to saving, and the
 * caller must set the ticket properties and CallerWindow before the window loads.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public partial class PurchasesTransfersReceive : IdeaWindow
    {
        public PurchasesTransfersReceive()
        {
            InitializeComponent();
            // Only ID values not already present in itemswork are inserted, so running this again
            // for each window adds rows only for items that have appeared since.
            IdeaBulkSql bulk1 = new IdeaBulkSql(true, true, true, "PurchasesTransfersReceive-ItemsWork");
            if (bulk1.OpenConnection())
            {
                bulk1.Exec("[Work]" +
                           "INSERT INTO itemswork (itemID) " +
                           "SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items " +
                           "WHERE ID NOT IN (SELECT itemID FROM itemswork)");
                // The handler is empty, so nothing is done with the outcome of this insert.
                bulk1.Results += ((object s1, ResultsEventArgs e1) =>
                                 {
                                 });
                bulk1.Execute();
            }
        }

        /// <summary>
        /// Filled in by the caller before the window loads; _ticketId selects the ticket in every
        /// query here, and the invoice fields below become the PurchaseInvoices row on save.
        /// </summary>
        public int _ticketId { get; set; }
        public string _supplierGuid { get; set; }
        public string _invoiceRef { get; set; }
        public DateTime _invoiceDate { get; set; }
        public double _subTotal { get; set; }
        public double _vat { get; set; }
        public double _total { get; set; }
        /// <summary>
        /// Only settable from outside; after a save or a repeated save it is used to reload the
        /// caller's transfer list before this window closes.
        /// </summary>
        public PurchasesTransfersFromWholesales CallerWindow { private get; set; }
        /// <summary>
        /// Becomes the ID of the matching supplier row, or of a newly inserted one, during
        /// LoadItems; it is then written as vendor_id and LastVendor on save, and stays 0 until
        /// set.
        /// </summary>
        int supplierId = 0;
        /// <summary>
        /// Filled from the ticket's ReceiveSecretKey during LoadItems and compared with the key the
        /// user types on save.
        /// </summary>
        string loadedTicketSecretKey = "";

        /// <summary>
        /// Batches three reads into one round trip; their results come back in Gets in the order
        /// they were added, so index 0 is the item lines, 1 the receive key and 2 the
        /// not-yet-received check.
        /// </summary>
        private void LoadItems()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, false);
            if (bulk.OpenConnection())
            {
                bulk.Get($@"Select ID, CardID, TicketID, Bonus, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, ExtraDiscount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts From BranchesSalesItems WITH (NOLOCK) Where TicketId={_ticketId}");
                bulk.Get($@"Select ReceiveSecretKey From BranchesSalesTickets WITH (NOLOCK) Where ID={_ticketId}");
                // Returns a row only while IsReceived is 0, so an empty result means the ticket
                // was already received.
                bulk.Get($@"Select Id From BranchesSalesTickets WITH (NOLOCK) Where Id={_ticketId} And IsReceived=0");
                bulk.Results += (object s1, ResultsEventArgs e1) =>
                                  {
                                      if (e1.Result.IsSuccessful)
                                      {
                                          // The key is stored before the UI work is dispatched; it
                                          // reads the first row of the second result.
                                          loadedTicketSecretKey = e1.Result.Gets[1].Table.Rows[0].ItemArray[0].ToString();
                                          // Grid and message work is posted to the window's
                                          // dispatcher at Loaded priority.
                                          Dispatcher.BeginInvoke(new Action(() =>
                                                                            {
                                                                                int row = 0;
                                                                                if (!e1.Result.Gets[2].HasRecords)
                                                                                {
                                                                                    // An already received ticket is reported and the
                                                                                    // window closes without filling the grid.
                                                                                    new IdeaMessage().MessageBox("alreadyReceived".Translate());
                                                                                    Close();
                                                                                    return;
                                                                                }

                                                                                DataTable dt = e1.Result.Gets[0].Table;
                                                                                // Single quotes are doubled because the GUID is
                                                                                // placed inside a DataTable.Select filter string.
                                                                                string safeSupplierGuid = _supplierGuid?.Replace("'", "''");
                                                                                DataRow[] rows = ItemsLoader.suppliers.Select("GUID='" + safeSupplierGuid + "'");
                                                                                // When the sending party is not yet a supplier, a
                                                                                // supplier row is created from the branch whose GUID
                                                                                // matches, with zero credit and marked active.
                                                                                if (rows.Length == 0)
                                                                                {
                                                                                    string vendorName = ItemsLoader.BranchesLoader.Select("GUID='" + safeSupplierGuid + "'")[0]["BranchName"].ToString();
                                                                                    IdeaBulkSql bulk1 = new IdeaBulkSql(true, false, false);
                                                                                    if (bulk1.OpenConnection())
                                                                                    {
                                                                                        bulk1.Exec("Insert Into Suppliers (Name, GUID, Credit, IsActive) Values ('" + vendorName.Replace("'", "''") + "', '" + safeSupplierGuid + "', 0, 1)");
                                                                                        bulk1.Results += (object s2, ResultsEventArgs e2) =>
                                                                                                          {
                                                                                                              // supplierId is assigned only when this insert's
                                                                                                              // results arrive, from the ID the insert reports.
                                                                                                              supplierId = ((BulkSqlResult.ExecResultMini)e2.Result.Execs[0]).LastInsertedID.ToInt();
                                                                                                          };
                                                                                        bulk1.Execute();
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    supplierId = rows[0]["ID"].ToInt();
                                                                                }

                                                                                // The grid is sized to the number of ticket lines
                                                                                // before each row index is filled in order.
                                                                                ItemsGrid._Rows = dt.Rows.Count;
                                                                                foreach (DataRow dr in dt.Rows)
                                                                                {
                                                                                    ItemClass ic = new ItemClass();
                                                                                    ItemsLoader.TryGetItem(dr["ItemID"].ToString(), false, out ic);
                                                                                    ItemsGrid._SetCellValue(row, "ItemId", dr["ItemID"].ToString());
                                                                                    ItemsGrid._SetCellValue(row, "ItemName", ic.Name);
                                                                                    ItemsGrid._SetCellValue(row, "SalesPrice", dr["SalesPrice"].ToString());
                                                                                    ItemsGrid._SetCellValue(row, "Packs", dr["Packs"].ToString());
                                                                                    ItemsGrid._SetCellValue(row, "Units", dr["Units"].ToString());

                                                                                    ItemsGrid._SetCellValue(row, "Expirable", ic.Expirable.ToString());
                                                                                    if (ic.Expirable)
                                                                                    {
                                                                                        // If the stored date does not parse, exp stays
                                                                                        // DateTime.MinValue and is shown as 01/0001; the
                                                                                        // save loop looks for year 1 to make the user supply
                                                                                        // a date.
                                                                                        DateTime.TryParse(dr["ExpDate"].ToString(), out DateTime exp);
                                                                                        ItemsGrid._SetCellValue(row, "ExpiryDate", exp.ToString("MM/yyyy"));
                                                                                    }

                                                                                    ItemsGrid._SetCellValue(row, "Bonus", dr["Bonus"].ToString());
                                                                                    ItemsGrid._SetCellValue(row, "Parts", dr["Parts"].ToString());
                                                                                    // Both discounts are applied in turn to the sales
                                                                                    // price; for example price 100, Discount 10 and
                                                                                    // ExtraDiscount 5 give 100 × 90/100 × 95/100 = 85.5.
                                                                                    double cost = dr["SalesPrice"].ToDouble() * (100 - dr["Discount"].ToDouble()) / 100 * (100 - dr["ExtraDiscount"].ToDouble()) / 100;
                                                                                    ItemsGrid._SetCellValue(row, "CostPrice", cost.ToString());
                                                                                    ItemsGrid._SetCellValue(row, "Discount", dr["Discount"].ToString());
                                                                                    ItemsGrid._SetCellValue(row, "ExtraDiscount", dr["ExtraDiscount"].ToString());
                                                                                    ItemsGrid._SetCellValue(row, "VatPercent", dr["VatPercent"].ToString());
                                                                                    row++;
                                                                                }

                                                                                ItemsGrid.Focus();
                                                                            }), DispatcherPriority.Loaded);
                                      }
                                  };
                bulk.Execute();
            }
        }

        #region WholesaleSales Window

        /// <summary>
        /// Columns must exist before LoadItems writes to them; the second argument is the name that
        /// _SetCellValue and _GetCellValue use.
        /// </summary>
        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ItemsGrid._AddColumn("itemId", "ItemId", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("itemName", "ItemName", 240, ColumnDataTypesEnum.String, TextAlignment.Left);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 70, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("Units", "Units", 40, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            // Columns with width 0 still hold values that the save path reads, such as Parts,
            // cost, discounts and VAT percent.
            ItemsGrid._AddColumn("expirable", "Expirable", 0, ColumnDataTypesEnum.bit, TextAlignment.Center);
            ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 70, ColumnDataTypesEnum.String, TextAlignment.Center);
            ItemsGrid._AddColumn("bonus", "Bonus", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("costPrice", "CostPrice", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("discount", "Discount", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("extraDiscount", "ExtraDiscount", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            // Loading runs inside the please-wait display.
            new IdeaMessage().PleasewaitShow(m =>
                                             {
                                                 LoadItems();
                                             });
        }

        /// <summary>
        /// Validation runs before anything is queued, and any failed check returns without writing.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();

            // Only expirable rows whose date has year 1 or earlier, meaning none was loaded,
            // prompt the user here.
            for (int i = 0; i < ItemsGrid._Rows; i++)
            {
                if (ItemsGrid._GetCellValue(i, "Expirable").ToBool())
                {
                    DateTime dt = DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate"));
                    if (dt.Year <= 1)
                    {
                        ItemsGrid._SelectedRow = i;
                        string mmyy = msg.InputBox("modifyExpiryDate".Translate() + "\n" + "itemName".Translate() + ":\n" + ItemsGrid._GetCellValue(i, "ItemName"), dt.ToString("MM/yyyy"), RulesEnum.dateTime_mm_yyyy, 100);
                        // Cancelling or entering fewer than 7 characters ends the whole save, not
                        // just this row.
                        if (mmyy.Length < 7)
                            return;
                        else if (DateTime.TryParse("28/" + mmyy, out DateTime result))
                        {
                            // The date is rejected when three days after the 28th is already past;
                            // for example "05/2020" gives 31 May 2020, which is before now.
                            if (result.AddDays(3) <= DateTime.Now)
                            {
                                msg.MessageBox("invalidDate".Translate());
                                return;
                            }
                            ItemsGrid._SetCellValue(i, "ExpiryDate", mmyy);
                        }
                        else
                            return;
                    }
                }
            }

            string secretKey = msg.InputBox("supplyReceiveSecretKey".Translate(), "", RulesEnum.String, 5);
            // The typed key is compared with the loaded one case-insensitively; a mismatch stops
            // the save.
            if (loadedTicketSecretKey.ToLower().CompareTo(secretKey.ToLower()) != 0)
            {
                msg.MessageBox("receiveSecretKeyMissmatched".Translate());
                return;
            }

            // A result of -1 stops the save, so pinNumber is a real employee ID from here on.
            int pinNumber = Functions.GetEmployeeID();
            if (pinNumber == -1)
                return;

            new IdeaMessage().PleasewaitShow(q =>
                               {
                                   // Every statement for this receipt is queued on this one bulk
                                   // and sent together by the Execute call further down.
                                   IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
                                   if (bulk.OpenConnection())
                                   {
                                       string itemsIdForWork = "";

                                       // The invoice goes in unsettled with the ticket's totals,
                                       // AmountAdjustment set to the total, and TotalTaxless set
                                       // to the subtotal.
                                       bulk.Exec($"Insert Into PurchaseInvoices (Settled, extracharge, extradiscount, AmountAdjustment, inv_code, inv_date, InvoiceType, SalesReturn, SubTotal, VatValue, Total, vendor_id, TotalTaxless, CreatedBy, LastEditEmplyeeID) " +
                                                 $"Values (0, 0, 0, {_total}, '{_invoiceRef?.Replace("'", "''")}', '{_invoiceDate.ToFormatedString()}', 0, 1, {_subTotal}, {_vat}, {_total}, {supplierId}, {_subTotal}, {Users.CurrentUser.Id}, {(pinNumber == -1 ? "null" : pinNumber.ToString())})");
                                       // Item rows are chained with Then after the invoice insert
                                       // and pass <LastInsertedID> as Inv_id, which links each row
                                       // to that invoice.
                                       for (int i = 0; i < ItemsGrid._Rows; i++)
                                       {
                                           if (ItemsGrid._GetCellValue(i, "Expirable").ToBool())
                                           {
                                               // Expirable rows also store their expiry as the 28th
                                               // of the entered month, in yyyy/MM/28 form.
                                               bulk.Then("INSERT INTO PurchaseItems (Packs, Units, Bonus, Sprice, CostPrice, ExpiryDate, Trade_discount, ExtraDiscount, Inv_id, Item_id, Tax, VatPercent) " +
                                                         "VALUES (" + ItemsGrid._GetCellValue(i, "Packs").ToInt() + ", " + ItemsGrid._GetCellValue(i, "Units").ToInt() + ", " + ItemsGrid._GetCellValue(i, "Bonus").ToInt() + ", " + ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble() + ", " + ItemsGrid._GetCellValue(i, "CostPrice").ToDouble() + ", '" + DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") + "', " + ItemsGrid._GetCellValue(i, "Discount").ToDouble() + ", " + ItemsGrid._GetCellValue(i, "ExtraDiscount").ToDouble() + ", <LastInsertedID>, " + ItemsGrid._GetCellValue(i, "ItemId").ToInt() + ", 0, " + ItemsGrid._GetCellValue(i, "VatPercent").ToDouble() + ")");
                                           }
                                           else
                                           {
                                               bulk.Then("INSERT INTO PurchaseItems (Packs, Units, Bonus, Sprice, CostPrice, Trade_discount, ExtraDiscount, Inv_id, Item_id, Tax, VatPercent) " +
                                                         "VALUES (" + ItemsGrid._GetCellValue(i, "Packs").ToInt() + ", " + ItemsGrid._GetCellValue(i, "Units").ToInt() + ", " + ItemsGrid._GetCellValue(i, "Bonus").ToInt() + ", " + ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble() + ", " + ItemsGrid._GetCellValue(i, "CostPrice").ToDouble() + ", " + ItemsGrid._GetCellValue(i, "Discount").ToDouble() + ", " + ItemsGrid._GetCellValue(i, "ExtraDiscount").ToDouble() + ", <LastInsertedID>, " + ItemsGrid._GetCellValue(i, "ItemId").ToInt() + ", 0, " + ItemsGrid._GetCellValue(i, "VatPercent").ToDouble() + ")");
                                           }
                                       }

                                       for (int i = 0; i < ItemsGrid._Rows; i++)
                                       {
                                           // Quantity counts whole packs plus loose units as a
                                           // fraction of a pack; for example 2 packs and 6 units
                                           // with 12 parts give 2 + 6/12 = 2.5.
                                           double quantity = double.Parse(ItemsGrid._GetCellValue(i, "Packs")) + double.Parse(ItemsGrid._GetCellValue(i, "Units")) / double.Parse(ItemsGrid._GetCellValue(i, "Parts"));
                                           // The new average cost comes from the database function
                                           // using this quantity, the cost price and the bonus;
                                           // the same statement also records the supplier and last
                                           // purchase cost, resets the reorder fields and stamps
                                           // the <LocalTime> token.
                                           bulk.Exec($@"Update Itemswork Set AverageCost=dbo.GetItemNewAverageCost2({ItemsGrid._GetCellValue(i, "ItemId").ToInt()}, {quantity}, {ItemsGrid._GetCellValue(i, "CostPrice").ToDouble()}, {ItemsGrid._GetCellValue(i, "Bonus").ToInt()}), LastVendor={supplierId}, ReOrderVisible=1, ReorderDifficult=0, ReOrderStatus=Null, LastPurchased='<LocalTime>', LastPurchaseCost={ItemsGrid._GetCellValue(i, "CostPrice").ToDouble()}, DateModified='<LocalTime>' Where itemID={ItemsGrid._GetCellValue(i, "ItemId").ToInt()}");

                                           // Expirable rows use the overload that also takes the
                                           // expiry date; both record an incoming purchase to the
                                           // default store.
                                           if (ItemsGrid._GetCellValue(i, "Expirable").ToBool())
                                               Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, ItemsGrid._GetCellValue(i, "ItemId").ToInt(), ItemsGrid._GetCellValue(i, "Packs").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchases, ItemsGrid._GetCellValue(i, "Parts").ToInt(), DateTime.Parse(ItemsGrid._GetCellValue(i, "ExpiryDate")), true, supplierId, pinNumber);
                                           else
                                               Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, ItemsGrid._GetCellValue(i, "ItemId").ToInt(), ItemsGrid._GetCellValue(i, "Packs").ToInt(), ItemsGrid._GetCellValue(i, "Units").ToInt(), ItemsGrid._GetCellValue(i, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(i, "CostPrice").ToDouble(), ItemOperations.purchases, ItemsGrid._GetCellValue(i, "Parts").ToInt(), true, supplierId, pinNumber);

                                           //Put the item id in the select command for itemswork
                                           itemsIdForWork += $"{ItemsGrid._GetCellValue(i, "ItemId").ToInt()},";
                                       }

                                       // Marking the ticket received is queued last, so the check
                                       // in LoadItems will report it as already received next
                                       // time.
                                       bulk.Exec($"Update BranchesSalesTickets Set IsReceived=1 Where ID={_ticketId}");

                                       msg.PleasewaitShow(m =>
                                                          {
                                                              Action act1 = null;
                                                              Action act2 = null;
                                                              // The handler is attached before the bulk is sent,
                                                              // so it sees the result of the whole batch.
                                                              bulk.Results += (object s1, ResultsEventArgs e1) =>
                                                                               {
                                                                                   // An aborted result shows the already-executed
                                                                                   // message, then reloads the caller's transfers and
                                                                                   // closes the window.
                                                                                   if (e1.Result.Abort)
                                                                                   {
                                                                                       // The action is created on first use and kept in
                                                                                       // act1, so the same delegate is posted if the
                                                                                       // handler runs again.
                                                                                       Dispatcher.BeginInvoke(act1 ?? (act1 = () =>
                                                                                                                              {
                                                                                                                                  msg.MessageBox("bulkOperationExecutedBefore".Translate());

                                                                                                                                  //Run transfers cashier with refresh
                                                                                                                                  CallerWindow.LoadTransfers();

                                                                                                                                  //Close this one
                                                                                                                                  Close();
                                                                                                                              }));
                                                                                   }
                                                                                   else if (e1.Result.IsSuccessful)
                                                                                   {
                                                                                       //Get current records which is modified
                                                                                       if (itemsIdForWork.Length > 0)
                                                                                       {
                                                                                           // The last Get result of the batch is used; when it
                                                                                           // has rows it updates the local work cache and is
                                                                                           // sent to other clients as JSON prefixed with
                                                                                           // "works".
                                                                                           if (e1.Result.Gets[e1.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                                                                           {
                                                                                               //Send only current records
                                                                                               CacheHandler.UpdateWorkLoader(e1.Result.Gets[e1.Result.Gets.Count - 1].Table);
                                                                                               var json = Newtonsoft.Json.JsonConvert.SerializeObject(e1.Result.Gets[e1.Result.Gets.Count - 1].Table);
                                                                                               IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + json, Settings.BranchCurrent.LoginName);
                                                                                           }
                                                                                       }

                                                                                       // On success the caller's transfers are reloaded and
                                                                                       // this window closes, whether or not any work rows
                                                                                       // came back.
                                                                                       Dispatcher.BeginInvoke(act2 ?? (act2 = () =>
                                                                                                                              {
                                                                                                                                  //Run transfers cashier with refresh
                                                                                                                                  CallerWindow.LoadTransfers();

                                                                                                                                  //Close this one
                                                                                                                                  Close();
                                                                                                                              }));
                                                                                   }
                                                                               };
                                                              // Commit is called after the handler is attached and
                                                              // before the Work query is queued.
                                                              bulk.Commit();

                                                              if (itemsIdForWork.Length > 0)
                                                              {
                                                                  // The trailing comma of the ID list is trimmed so
                                                                  // the list can go inside IN (...).
                                                                  bulk.Get($@"Select id, item_id, packs, units, {IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS)} ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN ({itemsIdForWork.Substring(0, itemsIdForWork.Length - 1)})");
                                                              }

                                                              // The last argument is the grid's row count but at
                                                              // least 20; for example 8 rows pass 20 and 35 rows
                                                              // pass 35.
                                                              bulk.Execute($"Select ID From BranchesSalesTickets Where IsReceived=1 AND ID={_ticketId}", "itemsLoader", false, false, false, null, "", ItemsGrid._Rows < 20 ? 20 : ItemsGrid._Rows);
                                                          }, q => { });
                                   }
                               }, m => { });

            // This cache refresh is started once PleasewaitShow returns and only when every check
            // above passed, and its results handler is empty.
            IdeaBulkSql cacheBulk = new IdeaBulkSql(false, true, false);
            if (cacheBulk.OpenConnection())
            {
                // Only the "itemsLoader" cache is named for refresh.
                CacheHandler.RefreshCache(cacheBulk, new string[] { "itemsLoader" }, false, true);
                cacheBulk.Results += (object s2, ResultsEventArgs e2) =>
                                     {
                                     };
                cacheBulk.Execute();
            }
        }

        #endregion WholesaleSales Window

        /// <summary>
        /// Changes the expiry date of the selected row after checking that the grid has rows and
        /// that the item is expirable.
        /// </summary>
        private void ModifyExpiryDate_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsGrid._Rows == 0)
                return;
            if (ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "Expirable").ToBool() == false)
            {
                // Items that are not expirable get a fixed message and are left unchanged.
                new IdeaMessage().MessageBox("الصنف لا ينطبق عليه تاريخ الصلاحية");
                return;
            }

            string mmyy = new IdeaMessage().InputBox("ExpiryDate".Translate(), ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "ExpiryDate"), RulesEnum.dateTime_mm_yyyy, 100);
            // Any input that is not exactly 7 characters, as in MM/yyyy, leaves the cell
            // unchanged.
            if (mmyy.Length != 7)
                return;
            else if (DateTime.Parse("28/" + mmyy) < DateTime.Now)
            {
                new IdeaMessage().MessageBox("expiredProduct".Translate());
                return;
            }
            // The cell keeps the MM/yyyy text, which is turned into the 28th of the month when the
            // purchase items are saved.
            ItemsGrid._SetCellValue(ItemsGrid._SelectedRow, "ExpiryDate", mmyy);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
