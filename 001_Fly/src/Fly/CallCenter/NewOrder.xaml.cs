/*
 * Builds a new call-center order ticket or edits a stored one. A customer arrives through
 * _ActivateCustomer, or through Load when _Id is nonzero, and sets the order-level and per-line
 * discount percentages; a parent customer, if chosen, replaces them. Items are entered in an
 * editable grid whose calculated columns give line totals, and every row change runs Calculate to
 * refresh subtotal, discount, total and the customer's minimum payment. CalculateOffers and
 * ApplyOffer rewrite row discounts for promotional offers and share lastRowWithOffer as a scan
 * cursor. SaveTicket validates the form, then writes the ticket and its item lines in one
 * IdeaBulkSql batch and closes the window. IdeaWindow_Loaded must create the grid columns before
 * Load fills them.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly.CallCenter
{
    /// <summary>
    /// Interaction logic for NewOrder.xaml
    /// </summary>
    public partial class NewOrder : IdeaWindow, iAcceptCustomer
    {
        /// <summary>
        /// Ordinal 0 is delivery and 1 is collect-from-branch; OrderType._ID holds this number and
        /// SaveTicket writes it straight into CustomerCollectFromBranch, so a collect ticket stores
        /// 1 and Load reads it back as true.
        /// </summary>
        enum OrderTypesEnum { delivery, collectFromBranch }
        /// <summary>
        /// Net delivery charge taken from the DeliveryCharges "Value" column, before VAT. The
        /// DeliveryCharge text box shows it with VAT added when Settings.DeliveryChargeEnableVat is
        /// set: a value of 10 with VatPercent 14 shows 10*14/100+10 = 11.40.
        /// </summary>
        private double _DeliveryCharge;
        /// <summary>
        /// Line discount percent for items flagged IsImported; each use caps it by the item's
        /// MaximumAllowedDiscount.
        /// </summary>
        private double _ImportedLineDiscount;
        /// <summary>
        /// Line discount percent for items not flagged IsImported, capped in the same way as the
        /// imported one.
        /// </summary>
        private double _LocalLineDiscount;
        /// <summary>
        /// Order-level discount percent applied to the subtotal in Calculate and saved as
        /// DiscountPercent.
        /// </summary>
        private double _TotalDiscount;
        /// <summary>
        /// When positive, Calculate sets the minimum payment to this percent of the subtotal plus
        /// the delivery charge.
        /// </summary>
        private double _CreditPercentToPayBeforeDiscount;
        /// <summary>
        /// When positive, Calculate sets the minimum payment to this percent of the discounted
        /// subtotal plus the delivery charge. It is checked after the before-discount percent, so
        /// it wins when both are positive.
        /// </summary>
        private double _CreditPercentToPayAfterDiscount;


        /// <summary>
        /// Customer the order belongs to; null until _ActivateCustomer or Load sets it, which is
        /// why CalculateOffers and HasParentCustomer_Unchecked test for null.
        /// </summary>
        internal Customers.CustomerClass _Customer { get; set; }

        /// <summary>
        /// Never assigned, so it keeps the default value delivery; it only tells the OrderType
        /// selector which enum to list.
        /// </summary>
        private OrderTypesEnum orderTypes;
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// CallCenterItems row IDs of loaded lines the user removed; SaveTicket deletes them in one
        /// statement, and only when editing an existing ticket.
        /// </summary>
        List<int> deletedIDs = new List<int>();

       
        /// <summary>
        /// Customer ID of the parent customer; 0 means none is chosen.
        /// </summary>
        private int _ParentCustomer;
        /// <summary>
        /// Grid index of the last row already taken by an offer. CalculateOffers and ApplyOffer
        /// only look at rows after it, so rows in an applied offer are not offered again; -1 means
        /// start at row 0.
        /// </summary>
        int lastRowWithOffer = -1;
        /// <summary>
        /// True while Load ticks HasParentCustomer, so HasParentCustomer_Checked does not open the
        /// parent selector for a parent already stored on the ticket.
        /// </summary>
        private bool loadingProgress;

        /// <summary>
        /// Sum of TotalNoDiscount over rows carrying an OfferID, refreshed by Calculate.
        /// </summary>
        public double _OfferTotal { get; set; }
        /// <summary>
        /// Sum of DiscountOnItems over rows carrying an OfferID, refreshed by Calculate.
        /// </summary>
        public double _OfferDiscount { get; set; }

        public NewOrder()
        {
            InitializeComponent();

            _DeliveryCharge = 0.00;
            // Both selectors list rows straight from these settings tables.
            DeliveryChargeSelector._DataTableToUseOnTheFly = Settings.DeliveryCharges;
            OrderChannel._DataTableToUseOnTheFly = Settings.SalesChannels;

            // The charge row is reached by position (_ID - 1), so this relies on the charge with
            // ID n sitting at row n-1 of Settings.DeliveryCharges. The same indexing recurs
            // wherever a branch default charge is applied.
            DeliveryChargeSelector._ID = Settings.BranchCurrent.DefaultDeliveryChargeID;
            DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
            _DeliveryCharge = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Value"].ToDouble();
            // Display text includes VAT when enabled; _DefaultValueIfNull gives the box the same
            // value when it is left empty.
            DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
            DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);

            // Escape is routed through the Exit button so the same save or discard prompts run as
            // for a click.
            PreviewKeyDown += new KeyEventHandler((s1, e1) =>
            {
                if (e1.Key == Key.Escape)
                {
                    ExitButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    e1.Handled = true;
                }
            });
        }
        /// <summary>
        /// ID of the CallCenterTickets row being edited; 0 means a new ticket, which decides
        /// between insert and update in SaveTicket and whether Load runs.
        /// </summary>
        internal long _Id { get; set; }
        /// <summary>
        /// Written to the ticket's OfficerID column on insert and on update.
        /// </summary>
        internal int _OfficerID { get; set; }
        private int _CustomerID { get; set; }
        /// <summary>
        /// Delivery branch as stored when the ticket was loaded; Branch__OnAfterSelect compares new
        /// choices against it.
        /// </summary>
        private int _LoadedBranchID { get; set; }

        /// <summary>
        /// Reads the ticket header and its lines in one batch behind a please-wait box. The results
        /// handler moves to the UI thread, sets the customer and discounts, branch, delivery
        /// charge, channel, order type, address, phones and memo, then hands the lines to the grid.
        /// </summary>
        public void Load()
        {
            msg.PleasewaitShow(n =>
           {
               IdeaBulkSql bulk = new IdeaBulkSql(true);

               if (bulk.OpenConnection())
               {
                   // The right join keeps the ticket row even when it has no matching parent
                   // customer; ParentCustomerName is then empty, so the parent branch below is
                   // skipped. A null DeliveryChargeID reads as 1.
                   bulk.Get($"Select CustomerID, Customers.Name CustomerName, TicketCreationUserID, TicketLastEditUserID, CustomerCollectFromBranch, " +
                       $"DeliveryBranchID, SubTotal, DiscountPercent, DeliveryCharges, VatValue, Total, DateStarted, DateEnded, OrderStatus, Memo, Isnull(CallCenterTickets.DeliveryChargeID, 1) DeliveryChargeID, ChannelID, ParentCustomerID, ParentCustomer.Name ParentCustomerName From Customers ParentCustomer Right Join " +
                       $"(Customers Inner Join CallCenterTickets On Customers.Id=CustomerID) On ParentCustomer.ID=ParentCustomerID Where CallCenterTickets.ID={_Id}");

                   // Id is aliased to LoadedID so each grid row keeps its CallCenterItems key;
                   // SaveTicket updates rows that have it and inserts rows that do not.
                   bulk.Get($@"Select Id LoadedID, ItemID, Packs, Units, Bonus, SalesPrice, CostPrice, Discount, ExtraDiscount, CardID, StoreID, VatPercent, Parts, LineMemo From CallCenterItems Where TicketID={_Id} Order By ID ASC");

                   bulk.Results += new ResultsEventHandler((s1, e1) =>
                   {
                       // Grid row index paired with each loaded line when filling in item names.
                       int i = 0;
                       Engines.InvokeIfRequired(Dispatcher, () =>
                       {
                           // On a failed query nothing in the window is filled.
                           if (!e1.Result.IsSuccessful) return;

                           DataRow ticket = e1.Result.Gets[0].Table.Rows[0];

                           _CustomerID = ticket["CustomerID"].ToInt();
                           Customers.CustomerClass customer;
                           // If the customer is no longer in the Customers cache, the handler
                           // stops here and the rest of the form stays empty.
                           if (!Customers.TryGetCustomer(_CustomerID, out customer)) return;

                           _Customer = customer;
                           // Line discounts start from the customer's first calculation entry; a
                           // parent customer below overrides them.
                           _ImportedLineDiscount = _Customer.Calculations[0].ImportedLineDiscount;
                           _LocalLineDiscount = _Customer.Calculations[0].LocalLineDiscount;
                           CustomerEdit.Visibility = Visibility.Visible;

                           // Set before ticking HasParentCustomer so HasParentCustomer_Checked
                           // returns early instead of opening the selector.
                           loadingProgress = true;
                           if (ticket["ParentCustomerName"].ToString().Length > 0)
                           {
                               _ParentCustomer = ticket["ParentCustomerID"].ToInt();
                               ParentCustomer._Text = ticket["ParentCustomerName"].ToString();
                               Customers.CustomerClass parentCustomer;
                               // A stored parent missing from the cache is cleared and the handler
                               // returns, leaving the rest of the form unfilled.
                               if (!Customers.TryGetCustomer(_ParentCustomer, out parentCustomer))
                               {
                                   _ParentCustomer = 0;
                                   ParentCustomer._Text = "";
                                   return;
                               }
                               // The parent's discounts and credit percents replace the
                               // customer's, matching what SelectParentCustomer_Click does.
                               _TotalDiscount = parentCustomer.Calculations[0].Discount;
                               _ImportedLineDiscount = parentCustomer.Calculations[0].ImportedLineDiscount; ;
                               _LocalLineDiscount = parentCustomer.Calculations[0].LocalLineDiscount;
                               _CreditPercentToPayBeforeDiscount = parentCustomer.Calculations[0].CreditPercentToPayBeforeDiscount;
                               _CreditPercentToPayAfterDiscount = parentCustomer.Calculations[0].CreditPercentToPayAfterDiscount;
                               HasParentCustomer.IsChecked = true;
                           }
                           loadingProgress = false;

                           Customer._Text = ticket["CustomerName"].ToString();
                           // Set after the parent block, so the percent saved on the ticket
                           // replaces the parent's order discount while the parent's line
                           // discounts remain.
                           _TotalDiscount = ticket["DiscountPercent"].ToDouble();


                           string branchName = Settings.Branches.Where(o => o.ID.Equals(ticket["DeliveryBranchID"].ToInt())).FirstOrDefault().BranchName;
                           Branch._ID = ticket["DeliveryBranchID"].ToInt();
                           Branch._Text = branchName;
                           // Kept so Branch__OnAfterSelect can ask before the delivery branch of a
                           // saved ticket is changed.
                           _LoadedBranchID = ticket["DeliveryBranchID"].ToInt();

                           // Looked up by ID, not by position; when no row matches, the selector
                           // keeps the branch default set in the constructor.
                           DataRow[] drChargess = Settings.DeliveryCharges.Select($"ID={ticket["DeliveryChargeID"]}");

                           if (drChargess.Length > 0)
                           {
                               _DeliveryCharge = drChargess[0]["Value"].ToDouble();
                               DeliveryChargeSelector._ID = drChargess[0]["ID"].ToInt();
                               DeliveryChargeSelector._Text = drChargess[0]["Name"].ToString();
                               DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                               // The address's charge ID is kept in the Tag so
                               // OrderType__OnAfterSelect can restore it when switching back to
                               // delivery.
                               AddressDetails.Tag = ticket["DeliveryChargeID"];
                           }
                            
                           // Shows the amount saved on the ticket, which can differ from the
                           // selected charge row; it is formatted with a fixed "0.00" instead of
                           // NumberFormat.
                           DeliveryCharge._Text = ticket["DeliveryCharges"].ToDouble().ToString("0.00");

                           if (ticket["ChannelID"].ToString().Length > 0)
                           {
                               DataRow[] drC = Settings.SalesChannels.Select($"ID={ticket["ChannelID"]}");
                               if (drC.Length > 0)
                               {
                                   OrderChannel._ID = ticket["ChannelID"].ToInt();
                                   OrderChannel._Text = drC[0]["Name"].ToString();
                               }
                           }

                           // Collect-from-branch tickets show no charge and no selected charge
                           // row, the same state OrderType__OnAfterSelect sets for that type.
                           if (ticket["CustomerCollectFromBranch"].ToBool())
                           {
                               OrderType._ID = (int)OrderTypesEnum.collectFromBranch;
                               OrderType._Text = OrderTypesEnum.collectFromBranch.ToString().Translate();
                               OrderType._IsFlashing = true;
                               _DeliveryCharge = 0.00;
                               DeliveryChargeSelector._ID = 0;
                               DeliveryChargeSelector._Text = "";
                               DeliveryCharge._Text = "0.00";
                               DeliveryCharge._DefaultValueIfNull = "0.00";
                           }

                           // Only the first address is shown; an empty address text is what later
                           // blocks the delivery order type.
                           if (_Customer.Addresses.Count > 0)
                           {
                               Customers.AddressClass address = _Customer.Addresses[0];
                               AddressDetails._Text = "no.".Translate() + " " + address.Building + " " + "street".Translate() + " " +
                                   address.Street + " - " + address.District + "\n" + "floor".Translate() + " " +
                                   address.Floor + " - " + "appartment".Translate() + " " + address.Apartment + "\n" +
                                   address.ExtraAddressInformation;
                           }

                           // Joins the phone numbers one per line and trims the last newline:
                           // "111\n222\n" becomes "111\n222".
                           string tels = "";
                           foreach (Customers.TelephoneClass tel in _Customer.Telephones)
                           {
                               tels += tel.Tel + "\n";
                           }
                           if (tels.Length > 0) tels = tels.Substring(0, tels.Length - 1);
                           Telephones._Text = tels;
                           OrderMemo._Text = ticket["Memo"].ToString();
                           // The loaded lines become the grid's data; the item name is not stored
                           // with them, so it is filled per row next.
                           DataTable dt = e1.Result.Gets[1].Table;
                           Items._InitializeEdit(dt, false,false,200);
                           foreach (DataRow dr in e1.Result.Gets[1].Table.Rows)
                           {
                               // Takes the first cached item whose ID matches the line's ItemId;
                               // rows are visited in the query's ID order, the same order the grid
                               // received.
                               ItemClass item = ItemsLoader.items.Values.Where(p => p.ID == dr["ItemId"].ToInt()).ToList<ItemClass>()[0];
                               Items._SetCellValue(i, "itemName", item.Name);
                               i++;
                           }
                           // Puts the edit box on the last grid row, first column, ready for the
                           // next item.
                           Items._MoveTextBox(Items._Rows - 1, 0);
                       });
                   });
                   bulk.Execute();
               }
           });
        }
        /// <summary>
        /// Defines every grid column before anything is loaded, since the calculated columns and
        /// all _GetCellValue calls refer to these names, then sets the default order type and calls
        /// Load when editing an existing ticket.
        /// </summary>
        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {


            // Item code column; pressing Enter in it is handled in Items_OnUserPressEnter to look
            // the item up.
            Items._AddColumn("itemId", "ItemId", 90, ColumnDataTypesEnum.longInt, ColumnType.dataEditor, TextAlignment.Center, null, null, true, true);
            Items._AddColumn("itemName", "ItemName", 300, ColumnDataTypesEnum.String, ColumnType.dataReadOnly, TextAlignment.Left, null, null, false, true);
            // Sales price is a combo box cell, so a price can be changed per line.
            Items._AddColumn("salesPrice", "SalesPrice", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.comboBox, TextAlignment.Center, null, null, false, false, false, false, 0);
            // Parts is hidden (width 0) yet divides Units in every quantity formula: a quantity is
            // Packs + Units/Parts.
            Items._AddColumn("parts", "Parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false, false, false, false, 1);
            Items._AddColumn("packs", "Packs", 70, ColumnDataTypesEnum.intNumber, ColumnType.numericUpDown, TextAlignment.Center, null, null, true, true);
            Items._AddColumn("units", "Units", 40, ColumnDataTypesEnum.intNumber, ColumnType.textBoxNumeric, TextAlignment.Center, null, null, true);
            // Line discount percent; it is rewritten by item entry, reCalculate and the offer
            // code.
            Items._AddColumn("discount", "Discount", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, false, false, false, 0);
            // Hidden CallCenterItems key for lines that came from Load; empty for lines added in
            // this session.
            Items._AddColumn("loadedId", "LoadedId", 0, ColumnDataTypesEnum.intNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, true);
            Items._AddColumn("VatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false, false);
            Items._AddColumn("Vat", "Vat", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false);
            // Hidden per-item discount ceiling, filled from the item or from
            // Settings.MaximumDiscount.
            Items._AddColumn("", "MaximumAllowedDiscountPercent", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, true);


            // Worked example for the four formulas: Packs 2, Units 3, Parts 6, SalesPrice 12,
            // Discount 10 and VatPercent 14 give quantity 2.5, TotalNoDiscount 30, DiscountOnItems
            // 3, Total 27 and TotalVat 3.78.
            Items._AddCalculatedColumn("TotalNoDiscount", "TotalNoDiscount", "(Packs+Units/parts)*SalesPrice", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false);
            Items._AddCalculatedColumn("DiscountOnItems", "DiscountOnItems", "(Packs+Units/parts)*SalesPrice*Discount/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false);
            Items._AddCalculatedColumn("TotalVat", "TotalVat", "(Packs+Units/parts)*SalesPrice*(100-Discount)/100*VatPercent/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false);
            // Total is the only calculated column shown, and it excludes VAT; Calculate sums it
            // into the subtotal.
            Items._AddCalculatedColumn("total", "Total", "(Packs+Units/Parts)*SalesPrice*(100-Discount)/100", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, false);

            // Supplier, category and department are copied into hidden columns so CalculateOffers
            // can match offers without reloading the item.
            Items._AddColumn("", "SupplierID", 0, ColumnDataTypesEnum.intNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, true);
            Items._AddColumn("", "CategoryID", 0, ColumnDataTypesEnum.intNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, true);
            Items._AddColumn("", "DepartmentID", 0, ColumnDataTypesEnum.intNumber, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, true);
            // A non-empty OfferID marks a row as part of an offer; Calculate filters on
            // OfferID<>'' for the offer sums.
            Items._AddColumn("", "OfferID", 0, ColumnDataTypesEnum.String, ColumnType.dataReadOnly, TextAlignment.Center, null, null, true, true);

            // Enter drives item lookup and offers; value changes and deletions both refresh
            // totals.
            Items.OnUserPressEnter += Items_OnUserPressEnter;
            Items.OnRowValueChanged += Items_OnRowValueChanged;
            Items.OnRowDeleted += Items_OnRowDeleted;
            Items.ColumnHeaderHeight = 50;
            Items.MinRowHeight = 36;
            // NaN lets each row grow to its content above MinRowHeight.
            Items.RowHeight = Double.NaN;


            // Repeats the display set in the constructor, now that the window is loaded.
            DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);

            // The type selector starts on delivery; _ActivateCustomer or Load can switch it to
            // collect-from-branch.
            OrderType._EnumToUseOnTheFly = orderTypes;
            OrderType._ID = (int)OrderTypesEnum.delivery;
            OrderType._Text = OrderTypesEnum.delivery.ToString().Translate();

            Customer.Focus();
            // Load runs only after the columns above exist, because it hands loaded rows to the
            // grid.
            if (_Id != 0)
                Load();
        }

        /// <summary>
        /// A deleted row changes the sums, so totals are recomputed.
        /// </summary>
        private void Items_OnRowDeleted()
        {
            Calculate();
        }

        /// <summary>
        /// Any cell change recomputes totals.
        /// </summary>
        private void Items_OnRowValueChanged(int rowID)
        {
            Calculate();
        }
               
        /// <summary>
        /// Validates the Enter key per column: ItemId fills the row from the item cache, Discount
        /// is checked against the global and per-item ceilings, and Packs or Units clear the row's
        /// offer and re-run offers. Setting cancel refuses the entry.
        /// </summary>
        private void Items_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            if (Items.Columns[ColumnID] is IdeaTextColumn && (Items.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "ItemId")
            {

                // An empty item code opens the search dialog; closing it with no selection (ID 0)
                // refuses the entry.
                if (text.Length == 0)
                {
                    IdeaSearchControle itemSearch = new IdeaSearchControle();
                    itemSearch.Owner = Application.Current.MainWindow;
                    itemSearch.ShowDialog();
                    if (itemSearch._SelectedID == 0)
                    {
                        cancel = true;
                        return;
                    }
                    else
                    {
                        text = itemSearch._SelectedID.ToString();
                        Items._SetCellValue(rowID, "ItemId", text);
                    }
                }

                ItemClass item;

                // The row is filled only when the code resolves in ItemsLoader; an unknown code
                // refuses the entry.
                if (ItemsLoader.TryGetItem(text, false, out item))
                {
                    Items._SetCellValue(rowID, "ItemId", item.ID.ToString());
                    Items._SetCellValue(rowID, "ItemName", item.Name);
                    Items._SetCellValue(rowID, "SalesPrice", item.SalesPrice.ToString());
                    Items._SetCellValue(rowID, "Parts", item.Parts.ToString());
                    Items._SetCellValue(rowID, "Packs", item.Packs.ToString());
                    Items._SetCellValue(rowID, "Units", item.Units.ToString());
                    // Items without their own ceiling fall back to the global
                    // Settings.MaximumDiscount.
                    Items._SetCellValue(rowID, "MaximumAllowedDiscountPercent", (item.MaximumAllowedDiscount ?? Settings.MaximumDiscount).ToString());
                    // Variable-price items ask for a price; an empty answer keeps the item's list
                    // price.
                    if (item.VariableSalesPrice)
                    {
                        string price = msg.InputBox(
                            "salesprice".Translate(),
                            $"{item.SalesPrice}", RulesEnum.numbers_Double, 100);
                        if (price.Length > 0)
                        {
                            Items._SetCellValue(rowID, "SalesPrice", price);
                        }
                    }

                    // VatPercent is the global rate only when the item is VAT-enabled and VAT
                    // applies to sales, otherwise 0.
                    Items._SetCellValue(rowID, "VatPercent", ((item.IsVatEnabled && Vat.OnSales) ? Vat.VatPercent : 0).ToString());
                    // Vat uses the item's default quantity and list price: Packs 1, Units 0, Parts
                    // 1, price 50 at 14% gives 1*50*14/100 = 7.
                    Items._SetCellValue(rowID, "Vat", ((item.Packs + item.Units / (double)item.Parts) * ((item.IsVatEnabled && Vat.OnSales) ? (item.SalesPrice * Vat.VatPercent / 100) : 0)).ToString());
                    
                    // The line discount is the customer's imported or local percent capped by the
                    // item ceiling; a null ceiling counts as 100, so with a ceiling of 5 and a
                    // customer percent of 8 the row gets 5.
                    if (item.IsImported == true)
                    {
                       Items._SetCellValue(rowID, "Discount", Math.Min((item.MaximumAllowedDiscount ?? 100).ToDouble(), _ImportedLineDiscount).ToString());
                    }
                    else
                    {
                        Items._SetCellValue(rowID, "Discount", Math.Min((item.MaximumAllowedDiscount ?? 100).ToDouble(), _LocalLineDiscount).ToString());
                    }

                    Items._SetCellValue(rowID, "SupplierID", item.SupplierID.ToString());
                    Items._SetCellValue(rowID, "CategoryID", item.CategoryID.ToString());
                    Items._SetCellValue(rowID, "DepartmentID", item.DepartmentID.ToString());
                    // A new item starts outside any offer, then offers are evaluated again over
                    // the unclaimed rows.
                    Items._SetCellValue(rowID, "OfferID", "");
                    CalculateOffers();
                }
                else
                    cancel = true;
            }
            else if (Items.Columns[ColumnID] is IdeaTextColumn && (Items.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "Discount")
            {
                // A typed discount is refused first against the global maximum, then against the
                // item's own ceiling with a message showing that ceiling.
                if (text.ToDouble() > Settings.MaximumDiscount)
                {
                    cancel = true;
                    return;
                }

                ItemClass item;
                if (ItemsLoader.TryGetItem(Items._GetCellValue(rowID, "ItemID"), false, out item, true) && (text.ToDouble() > (item.MaximumAllowedDiscount ?? 100)))
                {
                    msg.MessageBox($"{"discountItemMaximumDiscount".Translate()}\n{item.MaximumAllowedDiscount}%", (int)MessageBoxWindowTimeOut.shortTimeOut);
                    cancel = true;
                    return;
                }
            }
            else if (Items.Columns[ColumnID] is IdeaTextColumn &&
                (((Items.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "Packs")
                || ((Items.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "Units")))
            {
                // Changing a quantity invalidates the row's offer mark, because offers count
                // packs.
                Items._SetCellValue(rowID, "OfferID", "");
                CalculateOffers();
            }
                
        }
        /// <summary>
        /// Derives the footer figures from the grid: subtotal, order discount, total with delivery,
        /// offer sums and the customer's minimum payment. Every grid change, delivery-charge change
        /// and reCalculate ends here.
        /// </summary>
        private void Calculate()
        {
            // An empty grid shows zeros and leaves the minimum payment and offer sums unchanged.
            if (Items._dataSource.Rows.Count == 0)
            {
                SubTotal._Text = "0.00";
                Discount._Text = "0.00";
                Total._Text = "0.00";
                return;
            }

            // Subtotal sums the per-line Total column, which is after line discounts and before
            // VAT.
            SubTotal._Text = Items._dataSource.Compute("Sum(Total)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
            // Order discount = subtotal * _TotalDiscount / 100, for example 200 at 5% gives 10.
            Discount._Text = (SubTotal._Text.ToDouble() * _TotalDiscount / 100).ToString();
            // Total adds the displayed delivery charge, which may include VAT: 200 - 10 + 11.40 =
            // 201.40.
            Total._Text = (SubTotal._Text.ToDouble() - Discount._Text.ToDouble() + DeliveryCharge._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
            _OfferDiscount = Items._dataSource.Compute("Sum(DiscountOnItems)", "OfferID<>''").ToDouble();
            _OfferTotal = Items._dataSource.Compute("Sum(TotalNoDiscount)", "OfferID<>''").ToDouble();

            // Default minimum payment: with a parent customer only the delivery charge, otherwise
            // the whole total; the credit percents below can replace it.
            CustomerMinimumPayment._Text = HasParentCustomer.IsChecked == true ? DeliveryCharge._Text : Total._Text;
            if (_CreditPercentToPayBeforeDiscount > 0)
            {
                // Before-discount rule: subtotal 200 at 50% with delivery 11.40 gives 100 + 11.40
                // = 111.40.
                CustomerMinimumPayment._Text = (SubTotal._Text.ToDouble() * _CreditPercentToPayBeforeDiscount / 100 + DeliveryCharge._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
            }
            if (_CreditPercentToPayAfterDiscount > 0)
            {
                // After-discount rule: (200 - 10) at 100% plus 11.40 gives 201.40.
                // _ActivateCustomer sets this percent to 100, so without a parent the payment
                // equals the total.
                CustomerMinimumPayment._Text = ((SubTotal._Text.ToDouble() - Discount._Text.ToDouble()) * _CreditPercentToPayAfterDiscount / 100 + DeliveryCharge._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
            }

        }

    
        /// <summary>
        /// Validates customer, branch, channel, address against order type, delivery charge, items
        /// and parent, returning at the first failure. It then queues the ticket insert or update
        /// plus one statement per line, and commits and executes behind a please-wait box.
        /// </summary>
        private void SaveTicket()
        {
            if (!Engines.IsVaildated(Customer, controlsValidationEnum.sString, Customer)) return;
            if (!Engines.IsVaildated(Branch, controlsValidationEnum.sString, Branch)) return;

            // With exactly one sales channel it is picked automatically; with more the user must
            // choose; with none the channel is saved as NULL.
            if (OrderChannel._Text.Length == 0 && Settings.SalesChannels.Rows.Count == 1)
            {
                OrderChannel._ID = Settings.SalesChannels.Rows[0]["ID"].ToInt();
                OrderChannel._Text = Settings.SalesChannels.Rows[0]["Name"].ToString();
            }
            if(Settings.SalesChannels.Rows.Count > 1)
            {
                if (!Engines.IsVaildated(OrderChannel, controlsValidationEnum.sString, OrderChannel)) return;
            }

            // A delivery order without an address is switched to collect-from-branch and the save
            // stops, so the user must review and save again.
            if (AddressDetails._Text.Length == 0 && OrderType._ID == (int)OrderTypesEnum.delivery)
            {
                OrderType._ID = (int)OrderTypesEnum.collectFromBranch;
                OrderType._Text = OrderTypesEnum.collectFromBranch.ToString().Translate();
                msg.MessageBox("customerHasNoDeliveryAddress".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                OrderType._IsFlashing = true ;
                return;
            }

            // Collect-from-branch orders must carry a zero delivery charge.
            if (DeliveryCharge._Text.ToDouble() > 0 && OrderType._ID == (int)OrderTypesEnum.collectFromBranch)
            {
                msg.MessageBox("noDeliveryChargesWhenCollectFromBranch".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                DeliveryCharge.Focus();
                return;
            }

            // A grid of one row or fewer counts as having no items.
            if (Items._Rows <= 1)
            {
                Items.Focus();
                msg.MessageBox("noItemsAdded".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                return;
            }

            if (HasParentCustomer.IsChecked == true && !Engines.IsVaildated(ParentCustomer, controlsValidationEnum.sString, ParentCustomer, SelectParentCustomer)) return;

            IdeaBulkSql bulk = new IdeaBulkSql(true, hidePb: false);
            if (bulk.OpenConnection())
            {
                // New ticket: the header insert comes first and each line insert uses the literal
                // token <LastInsertedID> for its TicketID. '<LocalTime>' is likewise left as
                // literal text for DateStarted. Single quotes in the memo are doubled so the SQL
                // literal stays closed.
                if (_Id == 0)
                {
                    bulk.Exec("Insert Into CallCenterTickets (CustomerID, TicketCreationUserID, TicketLastEditUserID, CustomerCollectFromBranch, " +
                        $"DeliveryBranchID, SubTotal, DiscountPercent, DeliveryChargeID, DeliveryCharges, VatValue, Total, DateStarted, DateEnded, " +
                        "OrderStatus, Memo, OfficerID, ChannelID, ParentCustomerID) " +
                        $"Values ({_CustomerID}, {Users.CurrentUser.Id}, {Users.CurrentUser.Id}, {OrderType._ID}, {Branch._ID}, {SubTotal._Text.ToDouble()}, {_TotalDiscount}, " +
                        $"{DeliveryChargeSelector._ID}, {DeliveryCharge._Text.ToDouble()}, 0, {Total._Text.ToDouble()}, '<LocalTime>', Null, 0, '{OrderMemo._Text.Replace("'", "''")}', {_OfficerID}, " +
                        $"{(OrderChannel._Text.Length > 0 ?  OrderChannel._ID.ToString() : "NULL")}, {(HasParentCustomer.IsChecked == true ? _ParentCustomer.ToString() : "Null")})");   

                    // Only rows with a computed Total are written; Bonus, ExtraDiscount and
                    // VatPercent are 0, CostPrice and StoreID Null, and CardID is the customer ID.
                    for (int i = 0; i < Items._Rows; i++)
                    {
                        if (Items._GetCellValue(i, "Total").Length > 0)
                        {
                            bulk.Then("Insert Into CallCenterItems (ItemID, TicketID, Packs, Units, Bonus, SalesPrice, CostPrice, Discount, ExtraDiscount, CardID, StoreID, VatPercent, Parts, LineMemo) " +
                                $"Values ({Items._GetCellValue(i, "ItemID").ToInt()}, <LastInsertedID>, {Items._GetCellValue(i, "Packs").ToInt()}, {Items._GetCellValue(i, "Units").ToInt()}, 0, {Items._GetCellValue(i, "SalesPrice").ToDouble()}, Null, {Items._GetCellValue(i, "Discount").ToDouble()}, " +
                                $"0, {_CustomerID}, Null, 0, {Items._GetCellValue(i, "Parts").ToInt()}, '')");
                        }
                    }
                }
                else
                {
                    // Editing resets OrderStatus to 0 and clears RefuseReason, so a saved edit
                    // returns the ticket to its initial status.
                    bulk.Exec($"Update CallCenterTickets Set CustomerID={_CustomerID}, TicketLastEditUserID={Users.CurrentUser.Id}, CustomerCollectFromBranch={OrderType._ID}, " +
                        $"DeliveryBranchID={Branch._ID}, SubTotal={SubTotal._Text.ToDouble()}, DiscountPercent={_TotalDiscount}, DeliveryChargeID={DeliveryChargeSelector._ID}, DeliveryCharges={DeliveryCharge._Text.ToDouble()}, " +
                        $"VatValue={0}, Total={Total._Text.ToDouble()}, Memo='{OrderMemo._Text.Replace("'", "''")}', OfficerID={_OfficerID}, OrderStatus=0, RefuseReason='', ChannelID={(OrderChannel._Text.Length > 0 ? OrderChannel._ID.ToString() : "NULL")}, " +
                        $"ParentCustomerID={(HasParentCustomer.IsChecked == true ? _ParentCustomer.ToString() : "Null")} Where ID={_Id}");
                    // Removed loaded lines go in one IN list built from deletedIDs.
                    if (deletedIDs.Count > 0)
                        bulk.Exec("Delete From CallCenterItems Where ID IN (" + deletedIDs.ToConcatenatedString(false) + ")");

                    for (int i = 0; i < Items._Rows; i++)
                    {
                        if (Items._GetCellValue(i, "Total").Length > 0)
                        {
                            // Rows that came from the database keep their key and are updated in
                            // place; rows added in this session are inserted under the existing
                            // ticket ID.
                            if (Items._GetCellValue(i, "LoadedId").Length > 0)
                            {
                                bulk.Exec($"Update CallCenterItems Set ItemID={Items._GetCellValue(i, "ItemID").ToInt()}, Packs={Items._GetCellValue(i, "Packs").ToInt()}, Units={Items._GetCellValue(i, "Units").ToInt()}, " +
                                    $"Bonus={0}, SalesPrice={Items._GetCellValue(i, "SalesPrice").ToDouble()}, CostPrice=Null, Discount={Items._GetCellValue(i, "Discount").ToDouble()}, ExtraDiscount=0, CardID={_CustomerID}, " +
                                    $"StoreID=Null, VatPercent=0, Parts={Items._GetCellValue(i, "Parts").ToInt()}, LineMemo='' Where Id={Items._GetCellValue(i, "LoadedId").ToInt()}");
                            }
                            else
                            {
                                bulk.Exec($"Insert Into CallCenterItems (ItemID, TicketID, Packs, Units, Bonus, SalesPrice, CostPrice, Discount, ExtraDiscount, CardID, StoreID, VatPercent, Parts, LineMemo) "+
                                    $"Values ({Items._GetCellValue(i, "ItemID").ToInt()}, {_Id}, {Items._GetCellValue(i, "Packs").ToInt()}, {Items._GetCellValue(i, "Units").ToInt()}, {0}, {Items._GetCellValue(i, "SalesPrice").ToDouble()}, " +
                                    $"Null, {Items._GetCellValue(i, "Discount").ToDouble()}, {0}, {_CustomerID}, Null, {0}, {Items._GetCellValue(i, "Parts").ToInt()}, '')");
                            }
                        }
                    }


                }

                // The results handler runs after the batch: on success it stores a new ticket's
                // ID, notifies the delivery branch, refreshes an open officer window and closes
                // this one.
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += new ResultsEventHandler((s1, e1) =>
                       {
                           if (!e1.Result.IsSuccessful) return;

                           Engines.InvokeIfRequired(Dispatcher, () =>
                           {
                               BranchesClass bc = Settings.Branches.Where(o => o.ID.Equals(Branch._ID)).FirstOrDefault();
                               if (bc != null)
                               {
                                   if (_Id == 0)
                                   {
                                       // For a new ticket the ID is the LastInsertedID of the
                                       // first Exec, which is the header insert.
                                       _Id = e1.Result.Execs[0].LastInsertedID;
                                   }
                                   // Announcement text is "callc|<ticket id>|<customer name>",
                                   // with " - <parent name>" appended when a parent is chosen,
                                   // sent to the branch's login name.
                                   IdeaSettings.Connection.Announce(AnnouncementsEnum.CallCenter, $"callc|{_Id}|{Customer._Text + (HasParentCustomer.IsChecked == true ? " - " + ParentCustomer._Text : "")}", bc.LoginName);
                               }
                               IdeaMdiChild child;
                               // When the call-center officer window is already open, its grid is
                               // refreshed from the first query result of this batch.
                               if (((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready("callCenterSystem".Translate(), out child, false)))
                               {
                                   (child as CallCenterOfficer).PoppulateGrid(e1.Result.Gets[0].Table);
                               }
                               this.Close();
                           });
                           return;

                       });
                    bulk.Commit();

                    // The cache refresh is queued on the same bulk object before Execute runs the
                    // whole batch.
                    CacheHandler.RefreshCache(bulk, new string[] { "callCenterLoader" }, RebuildCache: false, SaveToDisk: true);
                    bulk.Execute("", "callCenterLoader", false, false);
                });


            }
        }
        /// <summary>
        /// Opens the phone lookup dialog and hands it this window as _ref; _ActivateCustomer is the
        /// iAcceptCustomer member it can call back.
        /// </summary>
        private void SelectCustomer_Click(object sender, RoutedEventArgs e)
        {
            CustomerFindByTel customerDialog = new CustomerFindByTel() { _ref = this };
            customerDialog.ShowDialog();
        }
        /// <summary>
        /// Makes the customer current: copies their discounts, sets credit percents to 0 and 100 so
        /// the minimum payment equals the total, fills phones, order type, delivery charge, branch
        /// and address, then re-discounts existing rows. A customer missing from the cache changes
        /// nothing.
        /// </summary>
        public void _ActivateCustomer(int CustomerId, CustomerType customerType)
        {
            Customers.CustomerClass customer;
            if (!Customers.TryGetCustomer(CustomerId, out customer)) return;

            _Customer = customer;
            _CustomerID = CustomerId;

            _TotalDiscount = _Customer.Calculations[0].Discount;
            _ImportedLineDiscount = _Customer.Calculations[0].ImportedLineDiscount;
            _LocalLineDiscount = _Customer.Calculations[0].LocalLineDiscount;
            _CreditPercentToPayBeforeDiscount = 0.00;
            _CreditPercentToPayAfterDiscount = 100.00;
            string tels = "";
            foreach (Customers.TelephoneClass tel in _Customer.Telephones)
            {
                tels += tel.Tel + "\n";
            }
            if (tels.Length > 0) tels = tels.Substring(0, tels.Length - 1);

            // Non-delivery customers, and customers without addresses, are forced to
            // collect-from-branch with a zero charge.
            if (!_Customer.IsDeliveryCustomer || _Customer.Addresses.Count == 0)
            {
                OrderType._ID = (int)OrderTypesEnum.collectFromBranch;
                OrderType._Text = OrderTypesEnum.collectFromBranch.ToString().Translate();
                OrderType._IsFlashing = true;
                _DeliveryCharge = 0.00;
                DeliveryCharge._Text = "0.00";
                DeliveryCharge._DefaultValueIfNull = "0.00";
            }

            Telephones._Text = tels;
            Customer._Text = _Customer.Name;
            CustomerEdit.Visibility = Visibility.Visible;


            // First pass at the charge: the current branch's default, replaced by the first
            // address's own charge ID when that ID exists in the table.
            if (_Customer.Addresses.Count > 0)
            {
                DeliveryChargeSelector._ID = Settings.BranchCurrent.DefaultDeliveryChargeID;
                if (_Customer.Addresses[0].DeliveryChargeId > 0)
                {
                    DataRow[] dr = Settings.DeliveryCharges.Select($"ID={_Customer.Addresses[0].DeliveryChargeId}");
                    if (dr.Any())
                    {
                        DeliveryChargeSelector._ID = dr[0]["ID"].ToInt();
                    }
                }
                DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
                _DeliveryCharge = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Value"].ToDouble();
                DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
            }
                

            // Second pass for the first address: when its charge ID is found, name, value and
            // display text are set from that row, and the ID is kept in AddressDetails.Tag for
            // OrderType__OnAfterSelect.
            if (_Customer.Addresses.Count > 0)
            {
                int addressId = 0;
                if (_Customer.Addresses[addressId].DeliveryChargeId > 0)
                {
                    DataRow[] dr = Settings.DeliveryCharges.Select($"ID={_Customer.Addresses[addressId].DeliveryChargeId}");
                    if (dr.Length > 0)
                    {
                        DeliveryChargeSelector._ID = dr[0]["ID"].ToInt();
                        DeliveryChargeSelector._Text = dr[0]["Name"].ToString();
                        _DeliveryCharge = dr[0]["Value"].ToDouble();
                        DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                        DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                    }
                    AddressDetails.Tag = _Customer.Addresses[addressId].DeliveryChargeId;
                }
            }

            // Cleared here and refilled only when an address exists; an empty text is what later
            // blocks the delivery type.
            AddressDetails._Text = "";
       
            // The customer's home branch becomes the delivery branch. When the first address has
            // no charge of its own, that branch's default charge replaces the selector and
            // _DeliveryCharge, while the displayed charge text keeps its earlier value.
            var branch = Settings.Branches.Where(o => o.ID.Equals(_Customer.BranchId));
            if (branch.Any())
            {
                Branch._ID = branch.FirstOrDefault().ID;
                Branch._Text = branch.FirstOrDefault().BranchName;
                if (_Customer.Addresses.Count == 0 || !(_Customer.Addresses[0].DeliveryChargeId > 0))
                {
                    DeliveryChargeSelector._ID = branch.FirstOrDefault().DefaultDeliveryChargeID;
                    DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
                    _DeliveryCharge = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Value"].ToDouble();
                }
            }

            if (_Customer.Addresses.Count > 0)
            {
                // An address's preferred branch overrides the home branch but leaves the delivery
                // charge unchanged.
                if (_Customer.Addresses[0].PreferedBranchId != null)
                {
                    var branch2 = Settings.Branches.Where(o => o.ID.Equals(_Customer.Addresses[0].PreferedBranchId));
                    if (branch2.Any())
                    {
                        Branch._ID = branch2.FirstOrDefault().ID;
                        Branch._Text = branch2.FirstOrDefault().BranchName;
                    }
                }

                int addressId = 0;
                Customers.AddressClass address = _Customer.Addresses[addressId];
                AddressDetails._Text = "no.".Translate() + " " + address.Building + " " + "street".Translate() + " " +
                    address.Street + " - " + address.District + "\n" + "floor".Translate() + " " +
                    address.Floor + " - " + "appartment".Translate() + " " + address.Apartment + "\n" +
                    address.ExtraAddressInformation;
            }

            // Rows entered before the customer was chosen get this customer's line discounts, and
            // the totals refresh.
            reCalculate();
            Items.Focus();
            Items._InitializeEdit( null);
        }
        /// <summary>
        /// Minus voids a row after asking for its 1-based number; F5 shows the selected item's
        /// stock across all branches.
        /// </summary>
        private void Items_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = true;
                    // Nothing is voided on an empty grid or when no row is selected.
                    if (Items._Rows <= 1) return;
                    if (Items._SelectedRow == 0) return;

                    // The prompt suggests the selected row number (at least 1); the answer is read
                    // as a 1-based row number.
                    string rowIDString = msg.InputBox("voidItemConfirm".Translate(), $"{(Items._SelectedRow < 1 ? 1 : Items._SelectedRow)}");
                    int rowNumber;
                    if (rowIDString.Length > 0 && int.TryParse(rowIDString, out rowNumber))
                    {
                        int rowIndex = rowNumber - 1;
                        bool offers = false;
                        // When the row belonged to an offer, all offer state is reset and offers
                        // are rebuilt from row 0; otherwise the cursor steps back one row before
                        // offers are re-run.
                        if(Items._GetCellValue(rowIndex, "OfferID").Length > 0)
                        {
                            offers = true;
                        }
                        // Loaded rows are remembered so SaveTicket deletes them from
                        // CallCenterItems.
                        if (Items._GetCellValue(rowIDString.ToInt() - 1, "LoadedId").Length > 0)
                            deletedIDs.Add(Items._GetCellValue(rowIDString.ToInt() - 1, "LoadedId").ToInt());
                        if (Items._DeleteRow(rowIndex))
                        {
                            if (offers)//recalculate offers
                            {
                                Offer.Tag = -1;
                                Offer._Text = "";
                                _OfferTotal = 0;
                                _OfferDiscount = 0;
                                lastRowWithOffer = -1;
                                CalculateOffers();
                            }
                            else
                            {
                                lastRowWithOffer--;
                                CalculateOffers();
                            }
                        }
                    }
                    break;
                // Builds one SELECT per branch database, joined by UNION ALL, summing stock from
                // Work while excluding hidden stores. Loose units are folded into packs: Packs 3,
                // Units 14, Parts 6 gives 3 + floor(14/6) = 5 packs and 14 - 2*6 = 2 units. The
                // selected row is treated as 1-based (_SelectedRow - 1).
                case Key.F5:
                    e.Handled = true;
                    if (Items._Rows <= 1) return;
                    if (Items._SelectedRow <= 0) return;

                    StringBuilder sb = new StringBuilder();
                    foreach (var branch in Settings.Branches)
                    {
                        if (sb.Length > 0) sb.Append(" UNION ALL ");
                        sb.Append("SELECT Isnull(Sum(Packs), 0)+Floor(Isnull(Sum(Units), 0)/Parts) TotalPacks, Isnull(Sum(Units), 0)-(Floor(Isnull(Sum(Units), 0)/Parts)*Parts) TotalUnits, '" + branch.BranchName + "' BranchName FROM " + branch.Database + "..Work With (NOLOCK) Inner Join Items With (NOLOCK) On Work.Item_Id=Items.ID WHERE item_id=" + Items._GetCellValue(Items._SelectedRow - 1, "ItemID").ToInt() +
                            " AND StoreId NOT IN (SELECT id FROM " + branch.Database + "..Stores WHERE Hidden=1) Group By Parts");
                    }
                    IdeaBulkSql bulk = new IdeaBulkSql();
                    if (bulk.OpenConnection())
                    {
                        // Wrapping the union in an outer select returns every branch as one table
                        // for the stock window.
                        bulk.Get("Select Z.* From (" + sb.ToString() + ") As Z");
                        bulk.Results += new ResultsEventHandler((s1, e1) =>
                        {
                            if(e1.Result.IsSuccessful)
                            {
                                Engines.InvokeIfRequired(this.Dispatcher, () =>
                                {
                                    if (e1.Result.Gets.Count == 0) return;
                                    // The stock window shows the selected item's name and the
                                    // per-branch rows, and takes keyboard focus on its grid.
                                    BranchesStockWindow f = new BranchesStockWindow() { itemNameText = { _Text = Items._GetCellValue(Items._SelectedRow - 1, "ItemName") }, stocksGrid = { _DataSource = e1.Result.Gets[0].Table }, };
                                    f.ShowDialog();
                                    f.stocksGrid.Focus();
                                    Keyboard.Focus(f.stocksGrid);
                                });
                                return;
                            }
                        });
                        bulk.Execute();
                    }
                    break;
            }
        }
        /// <summary>
        /// Checks the chosen branch's stock for every row with Packs and lists the rows that are
        /// short, or reports that all are available. Nothing happens when no branch is selected.
        /// </summary>
        private void CheckAvailability_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            BranchesClass bc = Settings.Branches.Where(o => o.ID == Branch._ID).FirstOrDefault();
            if (bc == null) return;

            // Comma-separated item IDs for the IN list; the trailing comma is trimmed, and an
            // empty list stops with a message.
            string items = "";
            for (int i = 0; i < Items._Rows; i++)
            {
                if (Items._GetCellValue(i, "Packs").Length > 0)
                {
                    items += Items._GetCellValue(i, "ItemId").ToInt() + ",";
                }
            }
            if (items.Length > 0) items = items.Substring(0, items.Length - 1);
            if (items.Length == 0)
            {
                msg.MessageBox("noItemsAdded".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                return;
            }

            if (bulk.OpenConnection())
            {
                // Stock per item is summed as fractional packs (Packs + Units/Parts as float) from
                // the branch's Work table, excluding hidden stores.
                bulk.Get("Select Item_ID, Isnull(Sum(Packs+Units/Cast(Parts As Float)), 0) Qnt " +
                    $"From {bc.Database}..Work With (NOLOCK) Inner Join Items With (NOLOCK) On Work.Item_ID=Items.ID " +
                    $"Where Item_ID In ({items}) AND StoreId NOT IN (SELECT id FROM {bc.Database}..Stores With (NOLOCK) WHERE Hidden=1) Group By Item_ID");

                msg.PleasewaitShow(q =>
                {
                    bulk.Results += new ResultsEventHandler((s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful) return;

                        DataTable dt = e1.Result.Gets[0].Table;
                        string notAvailable = "";
                        Engines.InvokeIfRequired(this.Dispatcher, () =>
                        {
                            for (int i = 0; i < Items._Rows; i++)
                            {
                                if (Items._GetCellValue(i, "Packs").Length > 0)
                                {
                                    DataRow[] row = dt.Select("Item_ID=" + Items._GetCellValue(i, "ItemId"));
                                    if (row.Length > 0)
                                    {
                                        // Each row is compared on its own against the item's total
                                        // stock. Packs 1, Units 3, Parts 6 needs 1.5; stock 1.2
                                        // adds "[ 1.2 ] - name", and an item with no stock row is
                                        // listed with 0.
                                        if ((Items._GetCellValue(i, "Packs").ToDouble() + Items._GetCellValue(i, "Units").ToDouble() / Items._GetCellValue(i, "Parts").ToDouble()) > row[0]["Qnt"].ToDouble())
                                            notAvailable += string.Format("[ {0} ] - {1}\n", row[0]["Qnt"], Items._GetCellValue(i, "ItemName"));
                                    }
                                    else
                                    {
                                        notAvailable += "[ 0 ] - " + Items._GetCellValue(i, "ItemName") + "\n";
                                    }
                                }
                            }

                            if (notAvailable.Length > 0)
                            {
                                // The first message lists the short rows; the second is shown when
                                // none are short.
                                msg.MessageBox("اصناف رصيدها غير كافي" + "\n" + notAvailable, (int)MessageBoxWindowTimeOut.shortTimeOut);
                                return;
                            }

                            msg.MessageBox("الكمية المطلوبة متاحة بالفرع", (int)MessageBoxWindowTimeOut.shortTimeOut);
                        });
                    });
                    bulk.Execute();
                }, null);
            }
        }

        /// <summary>
        /// Tries to apply at most one offer to rows after lastRowWithOffer. Each row with a Total
        /// adds one entry per pack (loose units are ignored), so a row with Packs 3 adds three
        /// entries pointing at that row. For each entry's item, its offers are tried in order with
        /// scope candidates sorted by price, highest first. The first success names the offer in
        /// the Offer label and returns.
        /// </summary>
        private void CalculateOffers()
        {
            // Clamps the cursor, since voiding a row can step it below -1.
            if (lastRowWithOffer < -1) lastRowWithOffer = -1;
            // Credit customers whose first calculation disables offers get none; cash customers
            // and an unset customer still get offers.
            if ((_Customer != null) && _Customer.IsCreditCustomer && !_Customer.Calculations[0].OffersEnabled)
                return;

            List<itemsForOffer> itemsList = new List<itemsForOffer>();

            //loops throug grid items 
            for (int i = lastRowWithOffer + 1; i < Items._Rows; i++)
            {
                if (!String.IsNullOrEmpty(Items._GetCellValue(i, "Total")))
                {
                    //add each pack item to items for offer 
                    for (int j = 0; j < Items._GetCellValue(i, "Packs").ToInt(); j++)
                    {
                        itemsList.Add(new itemsForOffer()
                        {
                            row = i,
                            itemsID = Items._GetCellValue(i, "ItemID").ToInt(),
                            supplierID = Items._GetCellValue(i, "SupplierID").ToInt(),
                            departmentID = Items._GetCellValue(i, "DepartmentID").ToInt(),
                            categoryID = Items._GetCellValue(i, "CategoryID").ToInt(),
                            salesPrice = Items._GetCellValue(i, "SalesPrice").ToDouble()
                        });
                    }

                }
            }

            foreach (var item in itemsList)
            {
                List<Offers.OfferClass> offersList;
                if (Offers.TryGetOffer(item.itemsID, out offersList))
                {
                    foreach (Offers.OfferClass offer in offersList)
                    {
                        // Only "Item" and "Supplier" scopes are matched, on item ID and supplier
                        // ID; any other scope is passed over.
                        switch (offer.OfferScope)
                        {
                            case "Item":
                                var itemScopeCandidates = itemsList.Where(p => offer.ScopeIDs.Contains(p.itemsID)).OrderByDescending(q => q.salesPrice).AsEnumerable();
                                if (ApplyOffer(itemScopeCandidates, offer))
                                {
                                    Offer.Tag = offer.OfferID;
                                    Offer._Text = offer.OfferName;
                                    return;
                                }
                                break;
                            case "Supplier":
                                var supplierScopeCandidates = itemsList.Where(p => offer.ScopeIDs.Contains(p.supplierID)).OrderByDescending(q => q.salesPrice).AsEnumerable();
                                if (ApplyOffer(supplierScopeCandidates, offer))
                                {
                                    Offer.Tag = offer.OfferID;
                                    Offer._Text = offer.OfferName;
                                    return;
                                }
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// First resets every row after lastRowWithOffer to its normal customer line discount and
        /// clears its OfferID. Then, when there are at least OfferMinimumQuantity candidates,
        /// writes the offer's discount and ID onto the candidates' rows, moves lastRowWithOffer
        /// past them and returns true; otherwise it returns false.
        /// </summary>
        private bool ApplyOffer(IEnumerable<itemsForOffer> suspectItems, Offers.OfferClass offer)
        {
            for (int i = lastRowWithOffer + 1; i < Items._Rows; i++)
            {
                if (!String.IsNullOrEmpty(Items._GetCellValue(i, "Salesprice")))
                {
                    ItemClass lineItem;
                    Items._SetCellValue(i, "Discount", ItemsLoader.TryGetItem(Items._GetCellValue(i, "ItemId"), false, out lineItem)
                        ? Math.Min((lineItem.MaximumAllowedDiscount ?? 100).ToDouble(), lineItem.IsImported == true ? _ImportedLineDiscount : _LocalLineDiscount).ToString()
                        : "0");
                    Items._SetCellValue(i, "OfferID", "");
                }
            }

            if (suspectItems.Count() >= offer.OfferMinimumQuantity)
            {
                // DiscountOnLast walks the first OfferMinimumQuantity candidates from the cheapest
                // end; only the last LastPiecesCount positions get the offer percent, and the rest
                // are marked with 0%. With minimum 3, last 1 and prices 100, 80, 60, the 60 row
                // gets the percent and the other two get 0.
                if (offer.DiscountType == "DiscountOnLast")
                {
                    for (int i = offer.OfferMinimumQuantity - 1; i >= 0; i--)
                    {
                        if (i >= offer.OfferMinimumQuantity - offer.LastPiecesCount)
                        {
                            // When a discounted row's quantity (Packs + Units/Parts) is more than
                            // LastPiecesCount, the user is told, that row is reset to no discount
                            // and no offer, and the offer fails; rows already written in this loop
                            // keep their marks.
                            if (Items._GetCellValue(suspectItems.ElementAt(i).row, "Packs").ToDouble() + Items._GetCellValue(suspectItems.ElementAt(i).row, "Units").ToDouble() / Items._GetCellValue(suspectItems.ElementAt(i).row, "Parts").ToDouble() > offer.LastPiecesCount)
                            {
                                Engines.InvokeIfRequired(Dispatcher, () =>
                                {
                                   msg.MessageBox("OfferLastQntExceeded".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                                });
                                Items._SetCellValue(suspectItems.ElementAt(i).row, "Discount", "0");
                                Items._SetCellValue(suspectItems.ElementAt(i).row, "OfferID", "");
                                return false;
                            }
                            Items._SetCellValue(suspectItems.ElementAt(i).row, "Discount", offer.OfferDiscountPercent.ToString());
                            Items._SetCellValue(suspectItems.ElementAt(i).row, "OfferID", offer.OfferID.ToString());
                            lastRowWithOffer = Math.Max(lastRowWithOffer, suspectItems.ElementAt(i).row);
                        }
                        else
                        {
                            Items._SetCellValue(suspectItems.ElementAt(i).row, "Discount", "0");
                            Items._SetCellValue(suspectItems.ElementAt(i).row, "OfferID", offer.OfferID.ToString());
                            lastRowWithOffer = Math.Max(lastRowWithOffer, suspectItems.ElementAt(i).row);
                        }
                    }
                    return true;
                }
                else if (offer.DiscountType == "DiscountOnAll")
                {
                    // DiscountOnAll gives every candidate's row the offer percent, including
                    // candidates beyond the minimum quantity.
                    foreach (var item in suspectItems)
                    {
                        Items._SetCellValue(item.row, "Discount", offer.OfferDiscountPercent.ToString());
                        Items._SetCellValue(item.row, "OfferID", offer.OfferID.ToString());
                        lastRowWithOffer = Math.Max(lastRowWithOffer, item.row);
                    }
                    return true;
                }
            }
            return false;
        }
    
        /// <summary>
        /// Any edit of the delivery charge amount refreshes the totals.
        /// </summary>
        private void DeliveryCharge__TextChanged(string NewText)
        {
            Calculate();
        }
        /// <summary>
        /// Applies the chosen charge row: stores its net value, shows it with VAT when enabled, and
        /// refreshes totals. An ID not in the table changes nothing.
        /// </summary>
        private void DeliveryChargeSelector__OnAfterSelect(int SelectedID)
        {
            DataRow[] dr = Settings.DeliveryCharges.Select(string.Format("ID={0}", SelectedID));

            if (dr.Length > 0)
            {
                _DeliveryCharge = dr[0]["Value"].ToDouble();
                DeliveryChargeSelector._ID = dr[0]["ID"].ToInt();
                DeliveryChargeSelector._Text = dr[0]["Name"].ToString();
                DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                Calculate();
            }
        }
        /// <summary>
        /// Switching to delivery needs an address; it applies charge ID 1, then the address charge
        /// kept in AddressDetails.Tag. Switching to collect clears the charge. Only the collect
        /// path reaches the Calculate call at the end.
        /// </summary>
        private void OrderType__OnAfterSelect(int SelectedID)
        {
            if (SelectedID == (int)OrderTypesEnum.delivery)
            {
                // Without an address the selection is turned back to collect-from-branch and
                // flashed.
                if (AddressDetails._Text.Length == 0)
                {
                    OrderType._ID = (int)OrderTypesEnum.collectFromBranch;
                    OrderType._Text = OrderTypesEnum.collectFromBranch.ToString().Translate();
                    msg.MessageBox("customerHasNoDeliveryAddress".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                    OrderType._IsFlashing = true;
                    return;
                }
                else
                {
                    // Charge ID 1 is the fallback; if the table has no such row, the previous
                    // _DeliveryCharge is shown instead.
                    DataRow[] dr1 = Settings.DeliveryCharges.Select("ID=1");
                    if (dr1.Length > 0)
                    {
                        _DeliveryCharge = dr1[0]["Value"].ToDouble();
                        DeliveryChargeSelector._ID = 1;
                        DeliveryChargeSelector._Text = dr1[0]["Name"].ToString();
                    }
                    DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                    DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);

                    //get and load the customer charge if any ... i.e. AddressDetails

                    DataRow[] dr2 = AddressDetails.Tag != null ? Settings.DeliveryCharges.Select($"ID={AddressDetails.Tag}") : new DataRow[0];

                    if (dr2.Length > 0)
                    {
                        _DeliveryCharge = dr2[0]["Value"].ToDouble();
                        DeliveryChargeSelector._ID = dr2[0]["ID"].ToInt();
                        DeliveryChargeSelector._Text = dr2[0]["Name"].ToString();
                        DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                        DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                    }
                    OrderType._IsFlashing = false;
                    return;
                }
            }
            else
            {
                // Flashing marks the non-default order type.
                OrderType._IsFlashing = true;
                _DeliveryCharge = 0.00;
                DeliveryChargeSelector._ID = 0;
                DeliveryChargeSelector._Text = "";
                DeliveryCharge._Text = "0.00";
                DeliveryCharge._DefaultValueIfNull = "0.00";
            }
            Calculate();
        }
        /// <summary>
        /// A newly chosen branch brings its default delivery charge. For a saved ticket moved away
        /// from its loaded branch, the user must confirm: refusing restores the loaded branch and
        /// its default charge, and accepting notifies the loaded branch with "callc|&lt;customer
        /// name&gt;".
        /// </summary>
        private void Branch__OnAfterSelect(int SelectedID)
        {
            BranchesClass branch = Settings.Branches.Where(o => o.ID.Equals(SelectedID)).FirstOrDefault();
            DeliveryChargeSelector._ID = branch.DefaultDeliveryChargeID;
            DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
            _DeliveryCharge = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Value"].ToDouble();
            DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
            DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);

            // New tickets have no loaded branch to protect.
            if (_Id == 0) return;

            //edit mode and the branch has changed then there is a security issue
            if (SelectedID != _LoadedBranchID)
            {
                BranchesClass branch2 = Settings.Branches.Where(o => o.ID.Equals(_LoadedBranchID)).FirstOrDefault();
                if (!msg.Confirm("areYouSureToChangeBranch".Translate()))
                {
                    Branch._ID = _LoadedBranchID;
                    Branch._Text= branch2.BranchName;                    
                    DeliveryChargeSelector._ID = branch2.DefaultDeliveryChargeID;
                    DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
                    _DeliveryCharge = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Value"].ToDouble();
                    DeliveryCharge._Text = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                    DeliveryCharge._DefaultValueIfNull = Settings.DeliveryChargeEnableVat ? (_DeliveryCharge * Vat.VatPercent / 100 + _DeliveryCharge).ToString(IdeaSettings.NumberFormat) : _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                    return;
                }
                IdeaSettings.Connection.Announce(AnnouncementsEnum.CallCenter, $"callc|{Customer._Text}", branch2.LoginName);
            }
        }
        /// <summary>
        /// With more than one grid row the user picks save-and-exit (SaveTicket closes the window
        /// on success) or confirms leaving without saving; otherwise the window just closes.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (Items._Rows > 1)
            {
                if (new IdeaMessage().Confirm("saveAndExit".Translate(), true))
                {
                    SaveTicket();
                }
                else if (new IdeaMessage().Confirm("exitWithoutSaving".Translate(), false))
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }
        /// <summary>
        /// Opens the customer editor, then reloads name, first address and phones from the cache.
        /// Discounts, branch and delivery charge are not refreshed.
        /// </summary>
        private void CustomerEdit_Click(object sender, RoutedEventArgs e)
        {
            CustomerData customerView = new CustomerData() { _Id = _CustomerID };
            customerView._Load();
            customerView.ShowDialog();
            Customers.CustomerClass customer;
            if (Customers.TryGetCustomer(_CustomerID, out customer))
            {
                Customer._Text = customer.Name;
                if (customer.Addresses.Count > 0)
                {
                    AddressDetails._Text = "no.".Translate() + " " + customer.Addresses[0].Building + " " + "street".Translate() + " " +
                        customer.Addresses[0].Street + " - " + customer.Addresses[0].District + "\n" + "floor".Translate() + " " +
                        customer.Addresses[0].Floor + " - " + "appartment".Translate() + " " + customer.Addresses[0].Apartment + "\n" +
                        customer.Addresses[0].ExtraAddressInformation;
                }
                // Phones are replaced only when the customer still has any, so removing all
                // numbers keeps the old text.
                if (customer.Telephones.Count > 0)
                {
                    string tels = "";
                    foreach (Customers.TelephoneClass tel in customer.Telephones)
                    {
                        tels += tel.Tel + "\n";
                    }
                    if (tels.Length > 0) tels = tels.Substring(0, tels.Length - 1);
                    Telephones._Text = tels;
                }
            }
        }
        /// <summary>
        /// Offers credit customers with any calculation allowing sub-customers. The current parent
        /// is cleared before the selector opens, so cancelling leaves no parent. A chosen parent's
        /// discounts and credit percents replace the current ones and the rows are re-discounted.
        /// </summary>
        private void SelectParentCustomer_Click(object sender, RoutedEventArgs e)
        {
            var parentCustomers = Customers.AllCustomers.Values.Where(c => c.IsCreditCustomer && c.Calculations.Any(calc => calc.MayHaveSub == true)).ToList();

            if (parentCustomers.Count == 0)
            {
                msg.MessageBox("customerNotFound".Translate(), (int)MessageBoxWindowTimeOut.shortTimeOut);
                return;
            }
            _ParentCustomer = 0;
            ParentCustomer._Text = "";

            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("ID", typeof(int));
            foreach (Customers.CustomerClass customer in parentCustomers)
            {
                var dr = dt.NewRow();
                dr["Name"] = customer.Name;
                dr["ID"] = customer.Id;
                dt.Rows.Add(dr);
            }

            int returnId;
            string returnString;

            // The selector lists Name and ID and returns the chosen row's ID and name; it returns
            // false when nothing is picked.
            if (msg.Selector(dt, "parentCustomer", new List<string>() { "Name", "ID" }, new List<TextAlignment>() { TextAlignment.Left, TextAlignment.Center }, IdIndex: 1, NameIndex: 0, out returnId, out returnString, "NAME", false))
            {
                _ParentCustomer = returnId;
                ParentCustomer._Text = returnString;

                Customers.CustomerClass parentCustomer;
                // A selected ID that is not in the cache clears the choice again, which makes
                // HasParentCustomer_Checked untick the box.
                if (!Customers.TryGetCustomer(_ParentCustomer, out parentCustomer))
                {
                    _ParentCustomer = 0;
                    ParentCustomer._Text = "";
                    return;
                }
                _TotalDiscount = parentCustomer.Calculations[0].Discount;
                _ImportedLineDiscount = parentCustomer.Calculations[0].ImportedLineDiscount; ;
                _LocalLineDiscount = parentCustomer.Calculations[0].LocalLineDiscount;
                _CreditPercentToPayBeforeDiscount = parentCustomer.Calculations[0].CreditPercentToPayBeforeDiscount;
                _CreditPercentToPayAfterDiscount = parentCustomer.Calculations[0].CreditPercentToPayAfterDiscount;
                reCalculate();
            }
        }
        /// <summary>
        /// Ticking the box opens the parent selector through its button; if no parent results, the
        /// box is unticked, which runs HasParentCustomer_Unchecked.
        /// </summary>
        private void HasParentCustomer_Checked(object sender, RoutedEventArgs e)
        {
            if (loadingProgress) return;

            SelectParentCustomer.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            if (ParentCustomer._Text.Length == 0)
            {
                HasParentCustomer.IsChecked = false;
                return;
            }
        }
        /// <summary>
        /// Removing the parent restores the customer's own discounts and the 0/100 credit percents
        /// set in _ActivateCustomer, then re-discounts the rows.
        /// </summary>
        private void HasParentCustomer_Unchecked(object sender, RoutedEventArgs e)
        {
            _ParentCustomer = 0;
            ParentCustomer._Text = "";
            if (_Customer == null) return;
            _TotalDiscount = _Customer.Calculations[0].Discount;
            _ImportedLineDiscount = _Customer.Calculations[0].ImportedLineDiscount;
            _LocalLineDiscount = _Customer.Calculations[0].LocalLineDiscount;
            _CreditPercentToPayBeforeDiscount = 0;
            _CreditPercentToPayAfterDiscount = 100;
            reCalculate();
        }
        /// <summary>
        /// Rewrites each row's discount from the current imported or local percent capped by the
        /// item ceiling, then refreshes totals. It also overwrites offer discounts on those rows
        /// while their OfferID stays set.
        /// </summary>
        private void reCalculate()
        {
            for(int i = 0; i < Items._Rows; i++)
            {
                ItemClass item;
                
                if (Items._GetCellValue(i, "Total").Length > 0 && ItemsLoader.TryGetItem(Items._GetCellValue(i, "ItemId"), false, out item))
                {
                    if (item.IsImported == true)
                    {
                        Items._SetCellValue(i, "Discount", Math.Min((item.MaximumAllowedDiscount ?? 100).ToDouble(), _ImportedLineDiscount).ToString());
                    }
                    else
                    {
                        Items._SetCellValue(i, "Discount", Math.Min((item.MaximumAllowedDiscount ?? 100).ToDouble(), _LocalLineDiscount).ToString());
                    }
                }
            }
            Calculate();

        }

        /// <summary>
        /// One entry per pack of a grid row for offer matching; row points back to the grid line,
        /// and the IDs and price are copied from that row's hidden and price columns.
        /// </summary>
        private class itemsForOffer
        {
            internal int itemsID;
            internal int supplierID;
            internal int categoryID;
            internal int departmentID;
            internal int row;
            internal double salesPrice;
        }

    }
}
