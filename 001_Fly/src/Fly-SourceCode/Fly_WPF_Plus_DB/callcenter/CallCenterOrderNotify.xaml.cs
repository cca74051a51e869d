/*
 * Shows one call-center ticket and lets the user either pass it to a new point-of-sale window or
 * refuse it. On load, one batched query reads the ticket header, the customer's addresses and
 * telephones, and the ticket's item lines. The result handler copies header values into the
 * underscored properties and fills the on-screen fields through the dispatcher. The sell and
 * refuse handlers each update the ticket's OrderStatus and announce a cache refresh. The sell
 * handler then copies the stored properties into the new Pos window, so it depends on the load
 * handler having completed first.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CallCenterOrderNotify.xaml
    /// </summary>
    public partial class CallCenterOrderNotify : IdeaMdiChild
    {
        /// <summary>
        /// Must be set before the window loads, because every query and both status updates filter
        /// on this ticket ID.
        /// </summary>
        public int _CallCenterOrderID { get; set; }
        public int _CustomerID { get; set; }
        /// <summary>
        /// Zero when the customer has no parent, since the null from the join converts here; a
        /// positive value makes the sell handler bill the parent instead.
        /// </summary>
        public int _ParentCustomerID { get; set; }
        internal int _OfficerID { get; set; }
        internal double _DeliveryCharges { get; set; }
        internal int _DeliveryChargeID { get; set; }
        internal int _ChannelID { get; set; }
        internal double _OrderTotal { get; set; }
        internal bool _CustomerCollectFromBranch { get; set; }
        /// <summary>
        /// Distinct item IDs in ticket line order; the sell handler hands this list to Pos.
        /// </summary>
        internal List<int> _OrderItems { get; set; }
        private IdeaMessage msg = new IdeaMessage();
        
        public CallCenterOrderNotify()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("callCenterOrderNotify"); // the POS closes this window by this title once the order is sold

            ItemsGrid._AddColumn("itemID", "ItemID", 55, ColumnDataTypesEnum.longInt, TextAlignment.Center, false);
            ItemsGrid._AddColumn("itemName", "ItemName", 240, ColumnDataTypesEnum.String, TextAlignment.Left, false);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false);
            ItemsGrid._AddColumn("packs", "Packs", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false);
            ItemsGrid._AddColumn("units", "Units", 40, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false);
            ItemsGrid._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false);
            ItemsGrid._AddColumn("discount", "Discount", 45, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false);
            // Units count as a fraction of a pack. With Packs 2, Units 3, Parts 6, SalesPrice 10
            // and Discount 10, this gives (2+3/6)*10*90/100 = 22.5.
            ItemsGrid._AddCalculatedColumn("Total", "Total", "(Packs+Units/parts)*SalesPrice*(100-Discount)/100", 65, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);

            this.Loaded += CallCenterOrderNotify_Loaded;
        }

        private void CallCenterOrderNotify_Loaded(object sender, RoutedEventArgs e)
        {
            // The query structure fixes the result indexes used below: Gets[0] is the header, its
            // Then.Gets[0] holds addresses and Then.Gets[1] holds telephones, and Gets[1] holds
            // the item lines.
            IdeaBulkSql bs = new IdeaBulkSql(true);
            if (bs.OpenConnection())
            {
                // The right join keeps the ticket row when there is no parent customer, so the
                // parent columns come back null. ISNULL defaults DeliveryChargeID to 1 and
                // ChannelID to 0.
                bs.Get(string.Format("Select CustomerID, Customers.Name CustomerName, ParentCustomer.Name ParentCustomerName, ParentCustomer.ID ParentCustomerID, " +
                    "TicketCreationUserID, TicketLastEditUserID, CustomerCollectFromBranch, DeliveryBranchID, SubTotal, DiscountPercent, DeliveryCharges, VatValue, Total, DateStarted, DateEnded, OrderStatus, Memo, OfficerID, Isnull(CallCenterTickets.DeliveryChargeID, 1) DeliveryChargeID, Isnull(ChannelID, 0) ChannelID " +
                    "From Customers ParentCustomer Right JOIN (Customers Inner Join CallCenterTickets On Customers.Id=CustomerID) On ParentCustomer.ID=ParentCustomerID Where CallCenterTickets.ID={0}", _CallCenterOrderID));
                // The <LastGet>[0] placeholder takes the first column of the header query, which
                // is CustomerID. Both chained queries therefore read the ticket's customer.
                bs.Then("Select Building, Street, District, Floor, Appartment, ExtraAddressInformation, City, PreferedBranchID, Branches.BranchName BranchName, CustomersAddresses.ID CustomersAddressesID, CustomersAddresses.DeliveryChargeID DeliveryChargeID " +
                    "From Branches Right Join CustomersAddresses On Branches.ID=CustomersAddresses.PreferedBranchID " +
                    "Where CustomerID=<LastGet>[0]");
                bs.Then("Select Tel From CustomersTelephones Where CustomerID=<LastGet>[0]");
                // Ordering by line ID keeps the grid and _OrderItems in entry order.
                bs.Get(string.Format("Select CallCenterItems.Id LoadedID, ItemID, Items.Name ItemName, Packs, Units, Bonus, CallCenterItems.SalesPrice, CostPrice, CallCenterItems.Discount Discount, CallCenterItems.ExtraDiscount, CardID, StoreID, VatPercent, CallCenterItems.Parts, LineMemo " +
                    "From Items Inner Join CallCenterItems On Items.ID=CallCenterItems.ItemID Where TicketID={0} Order By CallCenterItems.ID ASC", _CallCenterOrderID));
                // UI writes in this handler go through Dispatcher.InvokeIfRequired, so the handler
                // may run off the UI thread.
                bs.Results += (s1, e1) =>
                {
                    // Only the first header row is read; a ticket ID with no row leaves the table
                    // empty and Rows[0] throws.
                    DataRow header = e1.Result.Gets[0].Table.Rows[0];


                    _CustomerID = header["CustomerID"].ToInt();
                    _ParentCustomerID = header["ParentCustomerID"].ToInt();
                    _OrderTotal = header["Total"].ToDouble();
                    string tels = "";
                    foreach (DataRow dr in e1.Result.Gets[0].Then.Gets[1].Rows)
                    {
                        tels += $"{dr["Tel"]}\n";
                    }
                    // Drops the trailing newline, so numbers 111 and 222 give "111\n222".
                    if (tels.Length > 0) tels = tels.Substring(0, tels.Length - 1);

                    string address1 = "";
                    string address2 = "";
                    _CustomerCollectFromBranch = header["CustomerCollectFromBranch"].ToBool();

                    // Collect-from-branch orders skip the address lookup and leave both address
                    // lines empty.
                    if (!_CustomerCollectFromBranch)
                    {
                        DataTable dtAdd = e1.Result.Gets[0].Then.Gets[0];
                        Customers.CustomerClass cust;
                        if (!Customers.TryGetCustomer(_CustomerID, out cust))
                        {
                            msg.MessageBox(TranslateExtension.Translate("customerNotFound"));
                            return;
                        }
                        // When the cached customer has no addresses but the database has some,
                        // only the first database address is added and written back with
                        // Customers.Update.
                        if (cust.Addresses.Count == 0 && dtAdd.Rows.Count > 0)
                        {
                            cust.Addresses.Add(new Customers.AddressClass
                            {
                                Building = dtAdd.Rows[0]["Building"].ToString(),
                                Street = dtAdd.Rows[0]["Street"].ToString(),
                                District = dtAdd.Rows[0]["District"].ToString(),
                                Floor = dtAdd.Rows[0]["Floor"].ToString(),
                                Apartment = dtAdd.Rows[0]["Appartment"].ToString(),
                                ExtraAddressInformation = dtAdd.Rows[0]["ExtraAddressInformation"].ToString(),
                                City = dtAdd.Rows[0]["City"].ToString(),
                                PreferedBranchId = dtAdd.Rows[0]["PreferedBranchID"].ToInt(),
                                DeliveryChargeId = dtAdd.Rows[0]["DeliveryChargeID"].ToInt()
                            });
                            Customers.Update(cust);
                        }
                        // Without a delivery address, the handler stops here. The officer, charge,
                        // channel and item properties keep their defaults, and the display is
                        // never filled.
                        if(dtAdd.Rows.Count==0)
                        {
                            Dispatcher.InvokeIfRequired(() =>
                            {
                                msg.MessageBox(TranslateExtension.Translate("customerHasNoDeliveryAddress"));
                                // This return only leaves the dispatched lambda; the return after
                                // it ends the handler.
                                return;
                            });
                            return;
                        }    
                        // Only the first address row is shown; the extra information goes on a
                        // second line.
                        address1 = $"{TranslateExtension.Translate("no.")} {dtAdd.Rows[0]["Building"]} {TranslateExtension.Translate("street")} {dtAdd.Rows[0]["Street"]} [ {dtAdd.Rows[0]["District"]} ] {TranslateExtension.Translate("floor")} {dtAdd.Rows[0]["Floor"]} {TranslateExtension.Translate("appartment")} {dtAdd.Rows[0]["Appartment"]}";
                        address2 = $"{dtAdd.Rows[0]["ExtraAddressInformation"]}";
                    }

                    _OfficerID = header["OfficerID"].ToInt();
                    _DeliveryChargeID = header["DeliveryChargeID"].ToInt();
                    _DeliveryCharges = header["DeliveryCharges"].ToDouble();
                    _ChannelID = header["ChannelID"].ToInt();

                    _OrderItems = new List<int>();
                    foreach(DataRow dr in e1.Result.Gets[1].Table.Rows)
                    {
                        // Contains keeps each ID once, so an item on two ticket lines appears once
                        // in the list.
                        if (!_OrderItems.Contains(dr["ItemID"].ToInt()))
                            _OrderItems.Add(dr["ItemID"].ToInt());
                    }    

                    Dispatcher.InvokeIfRequired(() =>
                    {
                        // Appends " - " and the parent name only when the parent name is
                        // non-empty.
                        Customer._Text = header["CustomerName"].ToString() + (header["ParentCustomerName"].ToString().Length > 0 ? " - " + header["ParentCustomerName"].ToString() : "");

                        DeliveryAddress._Text = address1 + (address2.Length > 0 ?"\n" : "") + address2;
                        Telephones._Text = tels;

                        DeliveryChargeText._Text = _DeliveryCharges.ToString("0.00");
                        TotalText._Text = _OrderTotal.ToString("0.00");

                        if (_CustomerCollectFromBranch)
                        {
                            OrderType._Text = TranslateExtension.Translate("collectFromBranch");
                            OrderType._IsFlashing = true;
                        }
                        else
                        {
                            OrderType._Text = TranslateExtension.Translate("delivery");
                            OrderType._IsFlashing = false;
                        }
                        // Looks up the officer's name by ID in the loaded employee table; if no
                        // row matches, the field keeps its current text.
                        DataRow[] foundRow = ItemsLoader.EmpData.Select("ID = " + _OfficerID.ToString());
                        if (foundRow.Length != 0)
                        {
                            CallcenterOfficer._Text = foundRow[0]["Name"].ToString();
                        }
                        Memo._Text = header["Memo"].ToString();
                        // Binding the item table lets the grid compute its Total column from the
                        // loaded columns.
                        ItemsGrid._DataSource = e1.Result.Gets[1].Table;
                    });
                };
                bs.Execute();
            }
        }

        /// <summary>
        /// The ticket is set to status 2 and the refresh is announced before the Pos window is
        /// filled from this window's properties.
        /// </summary>
        private void SalesRegister_Click(object sender, RoutedEventArgs e)
        {
            var pos = new Pos();

            IdeaBulkSql bs = new IdeaBulkSql(true);
            if (bs.OpenConnection())
            {
                bs.Exec(string.Format("Update CallCenterTickets Set OrderStatus=2 Where ID={0}", _CallCenterOrderID));
                bs.Results += (s1, e1) => { IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*"); };
                bs.Execute();
            }

            (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(pos);

            pos.SalesGrid._InitializeEdit();
            // A sub-customer order is billed to the parent as a credit customer, with the ticket's
            // customer kept as the sub-customer. Otherwise the customer type follows the
            // collect-from-branch flag.
            if (_ParentCustomerID > 0)
            {
                pos._ActivateCustomer(_ParentCustomerID, CustomerType.Credit);
                pos._SubCustomerID = _CustomerID;
            }
            else
            {
                if (_CustomerCollectFromBranch)
                    pos._ActivateCustomer(_CustomerID, CustomerType.CallcenterBranchCollect);
                else
                    pos._ActivateCustomer(_CustomerID, CustomerType.CallcenterDelivery);
            }
            pos._CallcenterOfficerID = _OfficerID;
            pos._CallcenterTicketID = _CallCenterOrderID;
            pos._CallcenterOrderTotal = _OrderTotal;
            pos._Memo=Memo._Text;
            pos._DeliveryCharge = _DeliveryCharges;
            // Starts as null and becomes the stored ID only when it is positive. A zero ID, which
            // also results when loading stopped early, leaves Pos with no charge ID.
            pos._DeliveryChargeID = null;
            if (_DeliveryChargeID > 0) pos._DeliveryChargeID = _DeliveryChargeID;
            pos._ChannelID = _ChannelID;
            pos._CustomerCollectFromBranch = _CustomerCollectFromBranch;
            // Passes the same list instance, not a copy.
            pos._OrderItems = _OrderItems;
            
        }

        private void RefuseOrder_Click(object sender, RoutedEventArgs e)
        {
            // The reason is trimmed, so blank or whitespace-only input cancels without touching
            // the ticket.
            string refuseReason = msg.InputBox(TranslateExtension.Translate("refuseReason"), "", RulesEnum.String).Trim();
            if (refuseReason.Length == 0) return;

            IdeaBulkSql bs = new IdeaBulkSql(true);
            if (bs.OpenConnection())
            {
                // Single quotes are doubled for the SQL literal, so O'Neil is stored from
                // 'O''Neil'; status 6 records the refusal together with the reason.
                bs.Exec(string.Format("Update CallCenterTickets Set OrderStatus=6, RefuseReason='{0}' Where ID={1}", refuseReason.Replace("'", "''"), _CallCenterOrderID));
                bs.Results += (s1, e1) => { IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "callCenterLoader", "*"); };
                bs.Execute();
            }
            // The window closes even if the connection could not be opened.
            Close();
        }


        /// <summary>
        /// Closes without changing the ticket's status.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
