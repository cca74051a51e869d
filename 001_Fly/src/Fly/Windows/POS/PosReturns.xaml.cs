/*
 * Records a sales return against an earlier point-of-sale ticket. LoadSales fetches the original
 * ticket header and its sold lines into ItemsGrid, and the user enters how many packs and units
 * come back. Each row value change reruns Calculate, which refreshes the subtotal, discount, VAT
 * and total from the grid's calculated columns. The Enter-key checks, ValidateItems and
 * ValidateReturnQuantity keep returned quantities within what was sold less earlier returns, and
 * they apply the per-item and per-user return permissions. FinishButton_Click adds the period and
 * offer rules and collects reasons through a PosReturnsEnd dialog; it can also build and hash an
 * electronic receipt with geteReceiptJSON and SerializeToken. It then queues one bulk batch that
 * inserts a negative-valued ticket with its lines, moves stock back in, posts cash out and marks
 * the original ticket, using the fields that LoadSales and Calculate filled.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows;
using System.Windows.Controls;
using Extensions = Privemex.Framework.Extensions;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosReturns.xaml
    /// </summary>
    public partial class PosReturns : Privemex.Framework.IdeaMdiChild
    {
        /// <summary>
        /// Shared message helper behind every message box, confirmation, input box and wait screen
        /// in this window.
        /// </summary>
        private IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Holds the loaded sale's CustomerType as an int. It decides the VAT on delivery in
        /// Calculate, the rounding of the displayed total, whether a credit share is computed, and
        /// which of the three PosTickets inserts is used.
        /// </summary>
        int _CustomerType = 0;
        /// <summary>
        /// Sum of the grid's DiscountOnItems column, which is the line discounts on the quantities
        /// being returned. It is kept positive here and stored negated. It feeds the credit share
        /// and the receipt's commercial discount, but not _Total, because the Total column is
        /// already net of it.
        /// </summary>
        double _DiscountOnItems = 0;
        /// <summary>
        /// Sum of the grid's Total column, which is after line discounts and before VAT and the
        /// ticket-level discount.
        /// </summary>
        double _SubTotal = 0;
        /// <summary>
        /// The returned amount after the ticket-level discount and with VAT added. It is not
        /// rounded; only its displayed text is.
        /// </summary>
        double _Total = 0;
        /// <summary>
        /// The original ticket's Total. A return may not exceed it, an offer sale must match it,
        /// and matching it in the rounded display marks a full return, which may refund the
        /// delivery charge.
        /// </summary>
        double _TotalLoaded = 0;
        /// <summary>
        /// Derived at load from the original ticket's Discount divided by its SubTotal, so a
        /// partial return loses the same share. For example, a discount of 15 on a subtotal of 300
        /// gives 5 percent, and 0 when SubTotal is 0.
        /// </summary>
        double _CustomerDiscountPercent = 0;
        double _DiscountOnTotal = 0;
        /// <summary>
        /// Created once per window and written into the new return ticket as GUID. The last query
        /// of the save batch looks the ticket up by it.
        /// </summary>
        string _TicketGUID;
        /// <summary>
        /// Credit terms copied from the loaded ticket's customer row. The add-on fee plus one of
        /// the two percents gives the customer's share of a credit or insurance return.
        /// </summary>
        double _CreditAddOnFees = 0;
        /// <summary>
        /// The before-discount percent wins over the after-discount percent when
        /// _PaidByCreditCustomer is computed. For _PaidByBuyer the after-discount percent is
        /// applied last and wins.
        /// </summary>
        double _CreditPercentToPayBeforeDiscount = 0;
        double _CreditPercentToPayAfterDiscount = 0;
        /// <summary>
        /// Starts as the configured charge with ID 1 and is replaced by the loaded ticket's
        /// DeliveryChargeValue. It adds VAT on home-delivery returns and can be refunded on a full
        /// return.
        /// </summary>
        double _DeliveryCharge = 0;
        /// <summary>
        /// Set equal to _Total at the start of FinishButton_Click and stored negated as xPaid for
        /// ordinary customer types.
        /// </summary>
        double _Tendered = 0;
        /// <summary>
        /// Customer's share of a credit or insurance return. It stays zero until FinishButton_Click
        /// computes it, and it is the cash paid out for those types.
        /// </summary>
        double _PaidByCreditCustomer = 0;

        /// <summary>
        /// Routing values copied unchanged from the original ticket into the return ticket, so the
        /// return keeps the same channel, delivery charge and call-centre links. A zero _ChannelID
        /// is written as SQL Null.
        /// </summary>
        int _ChannelID = 0;
        int _DeliverychargeID = 0;
        bool _CustomerCollectedFromBranch = false;
        /// <summary>
        /// When non-zero on a delivery-type return, the linked CallCenterTickets row is also marked
        /// returned.
        /// </summary>
        int _CallcenterOrderID = 0; 
        int _CallcenterOfficerID = 0;
        /// <summary>
        /// Written only by the delivery-type insert; zero becomes SQL Null.
        /// </summary>
        private int _DeliveryBoyID { get; set; }
        /// <summary>
        /// When non-zero, FinishButton_Click allows only a full return.
        /// </summary>
        private int _OfferID { get; set; }
        /// <summary>
        /// When non-zero, it is stored on the return and makes CreditMustPay take the negated
        /// _PaidByBuyer; zero is written as NULL.
        /// </summary>
        int _SubCustomerID = 0;

        /// <summary>
        /// This class never sets these two values. They are read only after the PosReturnsEnd
        /// dialog, which receives this window as _ParentRef, returns true. A null reason text is
        /// stored as an empty memo, and single quotes are doubled before it goes into the SQL text.
        /// </summary>
        internal string _ReturnReasons { get; set; }
        internal double _ReturnDeliveryCharge { get; set; }

        /// <summary>
        /// The original sale's tax receipt UUID as text; a database null reads as an empty string.
        /// When it is non-empty, an electronic return receipt is built with this value as its
        /// referenceUUID.
        /// </summary>
        string _SalesReceiptUUID = null;

        public PosReturns()
        {
            InitializeComponent();

            _TicketGUID = Engines.GetGuid();
            _DeliveryCharge = 0;

            // Default delivery charge taken from the settings row with ID 1; it stays 0 when that
            // row is absent. LoadSales overwrites it with the ticket's own charge.
            DataRow[] _res = Settings.DeliveryCharges.Select("ID=1");
            if (_res.Length > 0)
            {
                _DeliveryCharge = _res[0]["Value"].ToDouble();
            }

            // Cells are later read by the second argument (for example "ReturnPacks") or by column
            // position. Packs and Units show what was sold. The accent-coloured ReturnPacks and
            // ReturnUnits hold what comes back now, and ReturnedQnt holds what came back before.
            ItemsGrid._AddColumn("itemID", "ItemID", 60, ColumnDataTypesEnum.longInt, ColumnType.eNumeric, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("itemName", "ItemName", 280, ColumnDataTypesEnum.String, ColumnType.eString, TextAlignment.Left, null, null, false, true);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.ePrice, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.ePositiveInteger, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("units", "Units", 40, ColumnDataTypesEnum.intNumber, ColumnType.eInteger, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("packs", "ReturnPacks", 60, ColumnDataTypesEnum.intNumber, ColumnType.ePositiveInteger, TextAlignment.Center, Extensions.ToBrush(IdeaSettings.ThemeCurrent.AccentColor2), null, true, true, false, false, 0);
            ItemsGrid._AddColumn("units", "ReturnUnits", 40, ColumnDataTypesEnum.intNumber, ColumnType.eInteger, TextAlignment.Center, Extensions.ToBrush(IdeaSettings.ThemeCurrent.AccentColor2), null, true, false, false, false, 0);
            // Parts is the number of units in one pack. Throughout the file, quantities are turned
            // into packs as Packs + Units / Parts.
            ItemsGrid._AddColumn("parts", "parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("qnt", "ReturnedQnt", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ePositiveInteger, TextAlignment.Center, Extensions.ToBrush(IdeaSettings.ThemeCurrent.AccentColor2), null, true, true, false, false, 0);
            ItemsGrid._AddColumn("discount", "Discount", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null, true);
            // LoadedDiscount keeps the sold discount percent, so the Enter check on the Discount
            // column can refuse a lower value.
            ItemsGrid._AddColumn("discount", "LoadedDiscount", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("expiryDate", "ExpiryDate", 60, ColumnDataTypesEnum.simpleDate, ColumnType.eReadOnlyString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("Vat", "Vat", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            // The calculated columns work on the returned pack quantity q = ReturnPacks +
            // ReturnUnits / parts. With 2 packs and 6 units, 12 parts, price 10 and discount 5: q
            // = 2.5, TotalNoDiscount 25, DiscountOnItems 1.25 and Total 23.75. With VatPercent 14,
            // TotalVat is 3.325.
            ItemsGrid._AddCalculatedColumn("TotalNoDiscount", "TotalNoDiscount", "(ReturnPacks+ReturnUnits/parts)*SalesPrice", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null);
            ItemsGrid._AddCalculatedColumn("DiscountOnItems", "DiscountOnItems", "(ReturnPacks+ReturnUnits/parts)*SalesPrice*Discount/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null);
            ItemsGrid._AddCalculatedColumn("TotalVat", "TotalVat", "(ReturnPacks+ReturnUnits/parts)*SalesPrice*(100-Discount)/100*VatPercent/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null);
            ItemsGrid._AddCalculatedColumn("Total", "Total", "(ReturnPacks+ReturnUnits/parts)*SalesPrice*(100-Discount)/100", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.eReadOnlyString, TextAlignment.Center, null, null);
            ItemsGrid._AddColumn("Expirable", "Expirable", 0, ColumnDataTypesEnum.bit, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("ServiceItem", "ServiceItem", 0, ColumnDataTypesEnum.bit, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("Container", "Container", 0, ColumnDataTypesEnum.intNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            ItemsGrid._AddColumn("Cost", "Cost", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            // Identifies the original sold line; saving adds the returned quantity to that line's
            // ReturnedQnt.
            ItemsGrid._AddColumn("posItemsID", "PosItemsID", 0, ColumnDataTypesEnum.intNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);
            // Copied into the return line as a whole number, or as Null when the cell is empty.
            ItemsGrid._AddColumn("", "ItemsOfferID", 0, ColumnDataTypesEnum.intNumber, ColumnType.eString, TextAlignment.Center, null, null, false, true);

            ItemsGrid.MinRowHeight = 36;
            ItemsGrid.RowHeight = double.NaN;
            ItemsGrid.OnUserPressEnter += ItemsGrid_OnUserPressEnter;
            // Any row value change recomputes the totals, so the textboxes and the total fields
            // follow the grid.
            ItemsGrid.OnRowValueChanged += (RowID) =>
            {
                Calculate();
            };
            // Stops the editor from moving into column 6 for items whose pack has a single part.
            ItemsGrid.OntextBoxMoving += this.ItemsGrid_OntextBoxMoving;
        }

        /// <summary>
        /// Recomputes the return totals from the grid. _SubTotal is the sum of line totals after
        /// line discounts, and the customer discount is that percent of _SubTotal. VAT is the sum
        /// of line VAT plus, for home delivery with delivery VAT enabled, VAT on the delivery
        /// charge. _Total = _SubTotal - discount + VAT, so a subtotal of 100, a percent of 10 and
        /// VAT of 14 give 104. Line VAT is taken on the amount before the ticket-level discount.
        /// </summary>
        private void Calculate()
        {
            _SubTotal = ItemsGrid._dataSource.Compute("Sum(Total)", "").ToDouble();
            SubTotalTextbox._Text = _SubTotal.ToString(IdeaSettings.NumberFormat);

            _DiscountOnItems = ItemsGrid._dataSource.Compute("Sum(DiscountOnItems)", "").ToDouble();
            _DiscountOnTotal = _SubTotal * _CustomerDiscountPercent / 100;
            DiscountTextbox._Text = _DiscountOnTotal.ToString(IdeaSettings.NumberFormat);

            // Delivery VAT uses the global Vat.VatPercent rather than any line's rate, and it
            // applies only to CustomerType.HomeDelivery.
            double _TotalVat = ItemsGrid._dataSource.Compute("Sum(TotalVat)", "").ToDouble() + (_CustomerType == (int)CustomerType.HomeDelivery && Settings.DeliveryChargeEnableVat ? _DeliveryCharge * Vat.VatPercent / 100 : 0);
            VatTotalTextbox._Text = _TotalVat.ToString(IdeaSettings.NumberFormat);

            // Only the displayed text is rounded below. FinishButton_Click later compares that
            // text with the rounded loaded total to detect a full return.
            _Total = _SubTotal - _DiscountOnTotal + _TotalVat;

            // Credit and insurance returns show the exact total, which the after-discount credit
            // share later reads back from this textbox. Other types show it rounded by Engines.Fix
            // with Settings.SalesTotalRounding.
            if (_CustomerType == (int)CustomerType.Credit || _CustomerType == (int)CustomerType.CreditInsurance)
            {
                TotalTextbox._Text = _Total.ToString(IdeaSettings.NumberFormat);
            }
            else
            {
                TotalTextbox._Text = Engines.Fix(_Total, Settings.SalesTotalRounding).ToString(IdeaSettings.NumberFormat);
            }

        }

        /// <summary>
        /// Checks one row: requested packs + units / Parts + 0.99 × ReturnedQnt must not exceed
        /// sold Packs + Units / Parts, so earlier returns count at 99 percent. With 10 parts, 2
        /// packs sold and 1 already returned, asking for 1 pack gives 1.99 and is accepted, while 1
        /// pack and 5 units gives 2.49 and is rejected. On rejection both return cells are zeroed
        /// and the editor moves to column 5. A message, which includes the earlier returned amount
        /// when it is non-zero, is then shown and false is returned.
        /// </summary>
        private bool ValidateReturnQuantity(int rowID, int returnPacks, int returnUnits)
        {
            if (returnPacks + returnUnits.ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble() + ItemsGrid._GetCellValue(rowID, "ReturnedQnt").ToDouble() * 0.99 > ItemsGrid._GetCellValue(rowID, "Packs").ToInt() + ItemsGrid._GetCellValue(rowID, "Units").ToDouble() / ItemsGrid._GetCellValue(rowID, "Parts").ToDouble())
            {
                ItemsGrid._SetCellValue(rowID, "ReturnPacks", "0", false);
                ItemsGrid._SetCellValue(rowID, "ReturnUnits", "0", false);
                ItemsGrid._MoveTextBox(rowID, 5);
                var returnedQuantity = ItemsGrid._GetCellValue(rowID, "ReturnedQnt").ToDouble();
                string message = "exceededSoldQuantity".Translate();
                if (returnedQuantity > 0)
                {
                    // The earlier returned quantity is shown in packs with two decimals.
                    message += "\n" + "posReturnFoundPreviousReturn".Translate() + ItemsGrid._GetCellValue(rowID, "ReturnedQnt").ToDouble().ToString("0.00");
                }
                msg.MessageBox(message, 10);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the value being committed in an editable column; setting cancel rejects it.
        /// Columns 5 and 6 run the same permission and quantity checks, each passing its typed text
        /// and reading the other column from the selected row. Column 9 is compared with
        /// LoadedDiscount. Columns 7, 8 and any others are accepted as typed.
        /// </summary>
        private void ItemsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            switch (ColumnID)
            {
                case 5:
                    {
                        // A zero entry skips every check, so clearing a quantity is accepted.
                        if (text.ToInt() == 0)
                        {
                            break;
                        }
                        // Non-admins without the non-returnables right cannot return an item
                        // flagged DisableSalesReturns; here the cell is also reset to 0. Items
                        // that ItemsLoader cannot find skip this permission check.
                        if (ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(rowID, "ItemID"), false, out var _Item))
                        {
                            if (!Users.CurrentUser.IsAdmin)
                            {
                                if (!Users.CurrentUser.CanAcceptSalesReturnsForNonReturnables)
                                {
                                    if (_Item.DisableSalesReturns)
                                    {
                                        msg.MessageBox("disabledReturnsWarnning".Translate(), 10);
                                        ItemsGrid._SetCellValue(rowID, ColumnID, "0");
                                        cancel = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // The typed text is the packs argument, and the units come from column 6
                        // of the selected row.
                        if (!ValidateReturnQuantity(rowID, text.ToInt(), ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 6).ToInt()))
                        {
                            cancel = true;
                            break;
                        }

                        break;
                    }
                case 6:
                    {
                        if (text.ToInt() == 0)
                        {
                            break;
                        }
                        // Same permission rule as column 5, but only the edit is cancelled; the
                        // cell is not reset.
                        if (ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(rowID, "ItemID"), false, out var _Item))
                        {
                            if (!Users.CurrentUser.IsAdmin)
                            {
                                if (!Users.CurrentUser.CanAcceptSalesReturnsForNonReturnables)
                                {
                                    if (_Item.DisableSalesReturns)
                                    {
                                        msg.MessageBox("disabledReturnsWarnning".Translate(), 10);
                                        cancel = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Here the typed text is the units argument, and the packs come from
                        // column 5 of the selected row.
                        if (!ValidateReturnQuantity(rowID, ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 5).ToInt(), text.ToInt()))
                        {
                            cancel = true;
                            break;
                        }

                        break;
                    }
                case 9:
                    {
                        // A line's discount may be raised but not set below the sold discount; an
                        // equal value is accepted.
                        if (text.ToDouble() < ItemsGrid._GetCellValue(rowID, "LoadedDiscount").ToDouble())
                        {
                            msg.MessageBox("posReturnDiscountLessThanSold".Translate(), 10);
                            cancel = true;
                            break;
                        }

                        break;
                    }
                case 7:
                case 8:
                    break;
            }
        }

        private void ItemsGrid_OntextBoxMoving(int rowID, int ColumnID, ref bool cancel)
        {
            // Cancels the move when the target is column 6 and Parts reads exactly "1", meaning
            // the pack has a single part.
            if (ColumnID == 6 && ItemsGrid._GetCellValue(rowID, "Parts") == "1")
            {
                cancel = true;
            }
        }

        /// <summary>
        /// Queues two queries on one bulk connection, the ticket header and its sold lines, and
        /// runs them under the wait screen; the result handler applies them on the UI thread. The
        /// header query right-joins employee, user, customer and sub-customer onto PosTickets, so a
        /// missing link still returns the ticket. It also derives DiscountPercent and
        /// DaysSinceSelling. The lines query leaves out IsContent = 1 rows, such as the ingredient
        /// lines FinishButton_Click writes, and orders by line ID.
        /// </summary>
        internal void LoadSales(int ticketID)
        {
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                bulk.Get("SELECT PosTickets.ID SalesID, Employees.Name EmployeeName, Users.Login UserLogin, CustomerID, Customers.Name CustomerName, CASE WHEN SubTotal=0 THEN 0 ELSE PosTickets.Discount/SubTotal*100 END DiscountPercent, " + IdeaAdo.FormatSelectDateTime("ztime", DateTimeFormatEnum.yyyy_mm_dd) + " ztime, DateDiff(day, ztime, GetDate()) DaysSinceSelling, CustomerType, " +
                    "SalesReturn, PaidByCustomer, PaidByVouchers, PaymentByCardAmount, Customers.CreditPercentToPayBeforeDiscount, Customers.CreditPercentToPayAfterDiscount, Customers.CreditAddOnFees, DeliveryChargeValue, Total, DeliveryBoyID, OfferID, ReceiptUUID, " +
                    "ChannelID, DeliverychargeID, CustomerCollectedFromBranch, CallcenterOrderID, CallcenterOfficerID, SubCustomerID, SubCustomer.Name SubCustomer, Delivered, CreditMustPay, ReceiptUUID " +
                    string.Format("FROM Customers SubCustomer Right Join (Customers Right Join (Users Right Join (Employees Right Join PosTickets On Employees.ID=PosTickets.PinNumber) ON Users.ID=PosTickets.SalesRepID) On Customers.ID=PosTickets.CustomerID) ON SubCustomer.ID=PosTickets.SubCustomerID Where PosTickets.ID={0}", ticketID));
                bulk.Get(string.Format("SELECT ItemID, Items.Name ItemName, Packs, Units, Items.Parts, ExpDate ExpiryDate, Expiry Expirable, PosItems.SalesPrice, Discount LoadedDiscount, Discount, PosItems.ExtraDiscount, Isnull(VatPercent, 0) VatPercent, Cost, IsContent, ServiceItem, PosItems.ID PosItemsID, Isnull(ReturnedQnt, 0) ReturnedQnt, ItemsOfferID FROM Items INNER JOIN PosItems ON Items.ID=posItems.ItemID WHERE TicketID={0} AND IsContent!=1 Order By PosItems.Id ASC", ticketID));

                // The result handler is attached before Execute runs, so it is in place when the
                // results arrive.
                msg.PleasewaitShow(n =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        // On failure only an error message is shown; unlike the two refusals
                        // below, NewButton is not made visible again here.
                        if (!e1.Result.IsSuccessful)
                        {
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                msg.MessageBox("errorLoading".Translate(), 10);
                            });
                            return;
                        }

                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            // When no ticket matches, a message is shown and NewButton comes back
                            // so another ID can be entered.
                            if (e1.Result.Gets[0].Table.Rows.Count == 0)
                            {
                                msg.MessageBox("noRecords".Translate(), 10);
                                NewButton.Visibility = Visibility.Visible;
                                return;
                            }

                            // Only tickets with SalesReturn 1 are accepted. Tickets saved by this
                            // window carry SalesReturn 2, so a return cannot itself be returned
                            // here.
                            if (e1.Result.Gets[0].Table.Rows[0]["SalesReturn"].ToInt() != 1)
                            {
                                msg.MessageBox("فقط المبيعات هي المتاح ارجعها وليس المرتجعات", 10);
                                NewButton.Visibility = Visibility.Visible;
                                return;
                            }

                            // Ticket-level values go into the fields before the grid is filled, so
                            // the first Calculate triggered by an edit already uses the loaded
                            // percent, customer type and delivery charge.
                            _CustomerDiscountPercent = e1.Result.Gets[0].Table.Rows[0]["DiscountPercent"].ToDouble();
                            _CreditAddOnFees = e1.Result.Gets[0].Table.Rows[0]["CreditAddOnFees"].ToDouble();
                            _CreditPercentToPayBeforeDiscount = e1.Result.Gets[0].Table.Rows[0]["CreditPercentToPayBeforeDiscount"].ToDouble();
                            _CreditPercentToPayAfterDiscount = e1.Result.Gets[0].Table.Rows[0]["CreditPercentToPayAfterDiscount"].ToDouble();

                            _CustomerType = e1.Result.Gets[0].Table.Rows[0]["CustomerType"].ToInt();
                            _DeliveryCharge = e1.Result.Gets[0].Table.Rows[0]["DeliveryChargeValue"].ToDouble();
                            _TotalLoaded = e1.Result.Gets[0].Table.Rows[0]["Total"].ToDouble();
                            
                            _DeliveryBoyID = e1.Result.Gets[0].Table.Rows[0]["DeliveryBoyID"].ToInt();
                            _OfferID = e1.Result.Gets[0].Table.Rows[0]["OfferID"].ToInt();
                            _ChannelID = e1.Result.Gets[0].Table.Rows[0]["ChannelID"].ToInt();
                            _DeliverychargeID = e1.Result.Gets[0].Table.Rows[0]["DeliverychargeID"].ToInt();
                            _CustomerCollectedFromBranch = e1.Result.Gets[0].Table.Rows[0]["CustomerCollectedFromBranch"].ToBool();
                            _CallcenterOrderID = e1.Result.Gets[0].Table.Rows[0]["CallcenterOrderID"].ToInt();
                            _CallcenterOfficerID = e1.Result.Gets[0].Table.Rows[0]["CallcenterOfficerID"].ToInt();
                            _SubCustomerID = e1.Result.Gets[0].Table.Rows[0]["SubCustomerID"].ToInt();
                            _SalesReceiptUUID = e1.Result.Gets[0].Table.Rows[0]["ReceiptUUID"].ToString();

                            SalesID._Text = e1.Result.Gets[0].Table.Rows[0]["SalesID"].ToString();
                            Employee._Text = e1.Result.Gets[0].Table.Rows[0]["EmployeeName"].ToString();
                            User._Text = e1.Result.Gets[0].Table.Rows[0]["UserLogin"].ToString();
                            // A ticket with a customer locks the Customer picker to that customer.
                            // With no customer the picker stays editable, and FinishButton_Click
                            // asks the dialog to collect customer details.
                            if (e1.Result.Gets[0].Table.Rows[0]["CustomerID"].ToInt() != 0)
                            {
                                Customer._ID = e1.Result.Gets[0].Table.Rows[0]["CustomerID"].ToInt();
                                Customer._Text = e1.Result.Gets[0].Table.Rows[0]["CustomerName"].ToString();
                                Customer._IsEnabled = false;
                            }
                            SellingDate._Text = e1.Result.Gets[0].Table.Rows[0]["zTime"].ToString();
                            DaysSinceSelling._Text = e1.Result.Gets[0].Table.Rows[0]["DaysSinceSelling"].ToString();
                            PaymentFromRewards._Text = e1.Result.Gets[0].Table.Rows[0]["PaidByVouchers"].ToDouble().ToString("0.00");
                            PaymentByCardAmount._Text = e1.Result.Gets[0].Table.Rows[0]["PaymentByCardAmount"].ToString();
                            // The delivery charge box appears only for tickets that carried a
                            // charge.
                            if (_DeliveryCharge > 0)
                            {
                                DeliveryChargeTextbox.Visibility = Visibility.Visible;
                                DeliveryChargeTextbox._Text = _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                            }

                            // TotalPayments adds the delivery charge to what the customer paid,
                            // and the cash part is what remains after vouchers and card. For
                            // example, paid 150, charge 10, vouchers 20 and card 40 give 160 and
                            // 100.
                            TotalPayments._Text = (e1.Result.Gets[0].Table.Rows[0]["PaidByCustomer"].ToDouble() + _DeliveryCharge).ToString(IdeaSettings.NumberFormat);
                            PaymentInCashAmount._Text = (TotalPayments._Text.ToDouble() - (PaymentFromRewards._Text.ToDouble() + PaymentByCardAmount._Text.ToDouble())).ToString();

                            // The grid is filled from the sold lines with new rows disallowed, and
                            // the editor starts on row 0, column 4.
                            ItemsGrid._DontAllowNewRow = true;
                            ItemsGrid._InitializeEdit(e1.Result.Gets[1].Table);
                            ItemsGrid._MoveTextBox(0, 4);
                            ItemsGrid.Focus();
                        }, System.Windows.Threading.DispatcherPriority.Loaded);
                    };
                    bulk.Execute();
                },
                n =>
                {
                });
            }
        }

        /// <summary>
        /// Fills every row's return columns with the sold Packs and Units, then recalculates once.
        /// It ignores ReturnedQnt, so on a ticket with earlier returns the later
        /// ValidateReturnQuantity pass in FinishButton_Click refuses those rows.
        /// </summary>
        private void ReturnAllItems_Click(object sender, RoutedEventArgs e)
        {
            for (int x = 0; x < ItemsGrid._Rows; x++)
            {
                ItemsGrid._SetCellValue(x, "ReturnPacks", ItemsGrid._GetCellValue(x, "Packs"), false);
                ItemsGrid._SetCellValue(x, "ReturnUnits", ItemsGrid._GetCellValue(x, "Units"), false);
            }

            Calculate();
        }

        /// <summary>
        /// Per-row check before saving. The returned packs (packs + units / parts) must not exceed
        /// the sold packs. Non-admins without the non-returnables right may not return any quantity
        /// of a DisableSalesReturns item. It stops at the first failing row and names that item.
        /// Earlier returns are not counted here; FinishButton_Click checks them afterwards.
        /// </summary>
        private bool ValidateItems()
        {
            for (int x = 0; x < ItemsGrid._Rows; x++)
            {
                double _SoldPacks = ItemsGrid._GetCellValue(x, "Packs").ToDouble() + ItemsGrid._GetCellValue(x, "Units").ToDouble() / ItemsGrid._GetCellValue(x, "parts").ToDouble();
                double _ReturnPacks = ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "parts").ToDouble();
                if (_ReturnPacks > _SoldPacks)
                {
                    msg.MessageBox(ItemsGrid._GetCellValue(x, "ItemName") + "\n" + "exceededSoldQuantity".Translate(), 10);
                    return false;
                }

                if (ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(x, "ItemID"), false, out var _Item))
                {
                    if (!Users.CurrentUser.IsAdmin)
                    {
                        if (!Users.CurrentUser.CanAcceptSalesReturnsForNonReturnables)
                        {
                            if (_Item.DisableSalesReturns)
                            {
                                if (_ReturnPacks > 0)
                                {
                                    msg.MessageBox(ItemsGrid._GetCellValue(x, "ItemName") + "\n" + "disabledReturnsWarnning".Translate(), 10);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the save rules in order and stops at the first failure: row quantities and
        /// permissions, the cap at the loaded total, the full-return rule for offers, the return
        /// period, earlier-return quantities and an employee ID. A total of zero or less closes
        /// without saving. After the PosReturnsEnd dialog is confirmed, all database work is queued
        /// on one bulk object and sent together. The window closes, and optionally prints, only
        /// when the batch reports success.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // Taken before any check, so it equals the _Total that is saved.
            _Tendered = _Total;

            if (!ValidateItems())
            {
                return;
            }

            // A return worth more than the original total by over 0.001 is stopped without a
            // message.
            if (_Total - _TotalLoaded > 0.001)
            {
                return;
            }

            // Sales made under an offer must come back whole. The total must be within 0.1 of the
            // loaded total, and every row's return packs and units must equal the sold text
            // exactly.
            if (_Total > 0 && _OfferID != 0)
            {
                if (Math.Abs(_TotalLoaded - _Total) > 0.1)
                {
                    msg.MessageBox("salesWithOfferMustReturnFully".Translate(), 10);
                    return;
                }

                for (int x = 0; x < ItemsGrid._Rows; x++)
                {
                    if (ItemsGrid._GetCellValue(x, "ReturnPacks") != ItemsGrid._GetCellValue(x, "Packs") || ItemsGrid._GetCellValue(x, "ReturnUnits") != ItemsGrid._GetCellValue(x, "Units"))
                    {
                        msg.MessageBox("salesWithOfferMustReturnFully".Translate(), 10);
                        return;
                    }
                }
            }

            if (_Total > 0)
            {
                int _ReturnEmployeeID = Users.CurrentUser.Id;
                // Past Settings.AcceptSalesReturnDuration days, a non-admin without the right
                // needs approval from a user who is admin or holds that right, and that user's ID
                // becomes _ReturnEmployeeID. Anyone who gets through without another user's
                // approval, admins included, must confirm instead.
                if (DaysSinceSelling._Text.ToInt() > Settings.AcceptSalesReturnDuration)
                {
                    if (!Users.CurrentUser.IsAdmin)
                    {
                        if (!Users.CurrentUser.CanAcceptSalesReturnsOlderThanAcceptedRange)
                        {
                            if (Functions.UserPermissionRequired("allowedReturnPeriodExceeded".Translate(), out Users.UserClass _User))
                            {
                                if (_User.IsAdmin || _User.CanAcceptSalesReturnsOlderThanAcceptedRange)
                                {
                                    _ReturnEmployeeID = _User.Id;
                                }
                                else
                                {
                                    msg.MessageBox("allowedReturnPeriodExceeded".Translate(), 10);
                                    return;
                                }
                            }
                            else
                            {
                                msg.MessageBox("allowedReturnPeriodExceeded".Translate(), 10);
                                return;
                            }
                        }
                    }

                    if (_ReturnEmployeeID == Users.CurrentUser.Id)
                    {
                        if (!msg.Confirm("allowedReturnPeriodExceeded".Translate() + "\n" + "areYouSure".Translate(), false))
                        {
                            return;
                        }
                    }
                }

                // Repeats the quantity check for every row, this time counting earlier returns. A
                // failing row has its return cells zeroed and stops the save.
                for (int x = 0; x < ItemsGrid._Rows; x++)
                {
                    if (!ValidateReturnQuantity(x, ItemsGrid._GetCellValue(x, 5).ToInt(), ItemsGrid._GetCellValue(x, 6).ToInt()))
                    {
                        return;
                    }
                }

                // A result of -1 aborts. A result of 0 is later written as SQL null in PinNumber
                // and in the call-centre ReturnEmployeeID.
                var _EmpID = Functions.GetEmployeeID();

                if (_EmpID == -1)
                    return;

                //Get reasons
                PosReturnsEnd returnsEnd = new PosReturnsEnd();
                returnsEnd._ParentRef = this;

                // For credit and insurance customers the dialog shows only the customer's share.
                // The before-discount share is fees + (subtotal + item discounts + VAT) × percent;
                // fees 5, subtotal 90, item discounts 10, VAT 14 and 20 percent give 5 + 114 × 0.2
                // = 27.8. Otherwise the share is the fees plus the displayed total times the
                // after-discount percent.
                if (_CustomerType == (int)CustomerType.CreditInsurance || _CustomerType == (int)CustomerType.Credit)
                {
                    //Calculate _PaidByCreditCustomer
                    if (_CreditPercentToPayBeforeDiscount>0)
                    {
                        _PaidByCreditCustomer = _CreditAddOnFees + (_SubTotal + _DiscountOnItems + VatTotalTextbox._Text.ToDouble()) * _CreditPercentToPayBeforeDiscount / 100;
                    }
                    else
                    {
                        _PaidByCreditCustomer = _CreditAddOnFees + (TotalTextbox._Text.ToDouble()) * _CreditPercentToPayAfterDiscount / 100;
                    }

                    returnsEnd.Total._Text = _PaidByCreditCustomer.ToString(IdeaSettings.NumberFormat);
                }
                else
                {
                    returnsEnd.Total._Text = TotalTextbox._Text;
                }

                // Every configured return reason is offered in the dialog.
                foreach (DataRow _Reason in Settings.SalesReturnsReasons.Rows)
                {
                    returnsEnd.ReasonsList._AddItem(_Reason["ID"].ToInt(), _Reason["Name"].ToString(), 5);
                }

                // With no customer on the ticket, the dialog is asked to collect customer details.
                if (Customer._ID == 0)
                {
                    returnsEnd._CollectCustomerInfo = true;
                }

                // A full return is detected when the displayed total matches the rounded loaded
                // total. It shows the delivery charge and adds it to the dialog's total, which
                // also replaces any credit share set above.
                if (TotalTextbox._Text == Engines.Fix(_TotalLoaded, Settings.SalesTotalRounding).ToString(IdeaSettings.NumberFormat) && _DeliveryCharge > 0)
                {
                    returnsEnd.DeliveryCharge.Visibility = Visibility.Visible;
                    returnsEnd.DeliveryCharge._Text = _DeliveryCharge.ToString(IdeaSettings.NumberFormat);
                    returnsEnd.Total._Text = (_Total + _DeliveryCharge).ToString(IdeaSettings.NumberFormat);
                }

                // Only a confirmed dialog continues; cancelling leaves the window open with
                // nothing saved.
                if (returnsEnd.ShowDialog() == true)
                {
                    // These stay empty unless an electronic receipt is built, in which case the
                    // insert stores empty ReceiptCode and ReceiptUUID.
                    string uuid = ""; string signedTicket = ""; string receiptCode = "";
                    DateTime signingDate = DateTime.Now;
                    // Electronic receipts apply to cash and home-delivery returns in every case.
                    // They apply to call-centre, credit and insurance returns only when the
                    // matching setting is on. The account must also hold the EReceiptEG claim, and
                    // the original sale must carry a receipt UUID.
                    if (_CustomerType == (int)CustomerType.Cash || (_CustomerType == (int)CustomerType.CallcenterBranchCollect && Settings.EReceiptForCashSales) || _CustomerType == (int)CustomerType.HomeDelivery || (_CustomerType == (int)CustomerType.CallcenterDelivery && Settings.EReceiptForDeliverySales) || (_CustomerType == (int)CustomerType.Credit && Settings.EReceiptForCreditSales) || (_CustomerType == (int)CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales))
                    {
                        if (Settings.CloudUserClaims.EReceiptEG && _SalesReceiptUUID.Length > 0)
                        {
                            geteReceiptJSON(out uuid, out signedTicket, out receiptCode, out signingDate);
                        }
                    }

                    // One bulk object queues the header insert and every follow-up statement; they
                    // are sent from the wait screen below.
                    IdeaBulkSql bulk = new IdeaBulkSql(true, false, true, "PosReturns");
                    if (bulk.OpenConnection())
                    {
                        // _PaidByBuyer feeds CreditMustPay only when a sub-customer is set. It
                        // starts at _Total without a sub-customer and at 0 with one; the
                        // before-discount percent and then the after-discount percent override it.
                        // For example, subtotal 200, ticket discount 20 and an after-discount
                        // percent of 30 give 54, stored as -54.
                        double _PaidByBuyer = 0;
                        if (_SubCustomerID > 0)
                        {
                            _PaidByBuyer = 0;
                        }
                        else
                        {
                            _PaidByBuyer = _Total;
                        }

                        if (_CreditPercentToPayBeforeDiscount > 0)
                        {
                            _PaidByBuyer = _SubTotal * _CreditPercentToPayBeforeDiscount / 100;
                        }

                        if (_CreditPercentToPayAfterDiscount > 0)
                        {
                            _PaidByBuyer = (_SubTotal - _DiscountOnTotal) * _CreditPercentToPayAfterDiscount / 100;
                        }

                        // Credit and insurance returns store the negated customer share as xPaid,
                        // and as PaidByCustomer unless a separate cashier is used, in which case
                        // PaidByCustomer is 0. Collected is 0, and Delivered is Null unless the
                        // sale had a delivery charge ID. All money values are negated, and
                        // SalesReturn is 2.
                        if (_CustomerType == (int)CustomerType.CreditInsurance || _CustomerType == (int)CustomerType.Credit)
                        {
                            bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, ParentSalesID, DeliveryChargeValue, ShiftID, OfferID, ChannelID, DeliverychargeID, CustomerCollectedFromBranch, CallcenterOrderID, CallcenterOfficerID, SubCustomerID, Delivered, CreditMustPay, ReceiptCode, ReceiptUUID) " +
                                string.Format("Values({0}, {1}, {2}, {3}, {4}, {5}, '{6}','<LocalTime>', '{7}', {8}, 2, 0, {9}, {10}, {11}, '{12}', {13}, '<LocalTime>', {14}, {15}, '{16}', {17}, {18}, <ServerCache>[CurrentShiftIDFor_{19}], {20}, {21}, {22}, {23}, {24}, {25}, {26}, {27}, {28}, '{29}', '{30}')", -_SubTotal, -_DiscountOnTotal, -VatTotalTextbox._Text.ToDouble(), -_Total, Settings.SeparateCashier ? 0 : -_PaidByCreditCustomer, -_PaidByCreditCustomer, _TicketGUID, Settings.MachineName, _CustomerType,
                                _ReturnEmployeeID, -_DiscountOnItems, _EmpID == 0 ? "null" : _EmpID.ToString(), (_ReturnReasons ?? "").Replace("'", "''"), Settings.DefaultStore, Customer._ID, 0, "", SalesID._Text.ToInt(), -_ReturnDeliveryCharge, Settings.ShiftCashUpdateInAccountNo, _OfferID, _ChannelID == 0 ? "Null" : _ChannelID.ToString(), _DeliverychargeID, _CustomerCollectedFromBranch ? 1 : 0, _CallcenterOrderID, _CallcenterOfficerID, _SubCustomerID == 0 ? "NULL" : _SubCustomerID.ToString(), _DeliverychargeID==0? "Null":"0", (_SubCustomerID == 0) ? "Null" : (-_PaidByBuyer).ToString(), receiptCode, uuid), "", "");
                            // Under a separate cashier a pending credit row is added for the
                            // customer's share. The condition excludes any delivery charge refund
                            // or delivery charge ID, so the _ReturnDeliveryCharge subtraction adds
                            // nothing there.
                            if (Settings.SeparateCashier && _PaidByCreditCustomer != 0 && _ReturnDeliveryCharge == 0 && _DeliverychargeID == 0)
                            {
                                bulk.Then(string.Format("INSERT INTO PosSeparateCashierCredit (Amount, Collected, CustomerID, RemainOnAccount, TicketID, GUID, DateModified) VALUES({0}, 0, {1}, {2}, <LastInsertedID>, '{3}', GetDate())", -_PaidByCreditCustomer - _ReturnDeliveryCharge, Customer._ID, "Null", _TicketGUID));
                            }
                        }
                        else if (_CustomerType == (int)CustomerType.HomeDelivery || _CustomerType == (int)CustomerType.CallcenterDelivery || _CustomerType == (int)CustomerType.CallcenterBranchCollect)
                        {
                            // Delivery-type returns store nothing as paid, set Collected and
                            // Delivered to 0 and keep the delivery boy. A linked call-centre order
                            // is marked Returned with OrderStatus 9.
                            bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, ParentSalesID, DeliveryChargeValue, ShiftID, DeliveryBoyID, OfferID, ChannelID, DeliverychargeID, CustomerCollectedFromBranch, CallcenterOrderID, CallcenterOfficerID, SubCustomerID, Delivered, CreditMustPay, ReceiptCode, ReceiptUUID) " +
                                string.Format("Values({0}, {1}, {2}, {3}, 0, 0, '{4}','<LocalTime>', '{5}', {6}, 2, {7}, {8}, {9}, {10}, '{11}', {12}, '<LocalTime>', {13}, {14}, '{15}', {16}, {17}, <ServerCache>[CurrentShiftIDFor_{18}], {19}, {20}, {21}, {22}, {23}, {24}, {25}, {26}, 0, {27}, '{28}', '{29}')", -_SubTotal, -_DiscountOnTotal, -VatTotalTextbox._Text.ToDouble(), -_Total, _TicketGUID, Settings.MachineName, _CustomerType,
                                0, _ReturnEmployeeID, -_DiscountOnItems, _EmpID == 0 ? "null" : _EmpID.ToString(), (_ReturnReasons ?? "").Replace("'", "''"), Settings.DefaultStore, Customer._ID, 0, "", SalesID._Text.ToInt(), -_ReturnDeliveryCharge, Settings.ShiftCashUpdateInAccountNo, _DeliveryBoyID == 0 ? "Null" : _DeliveryBoyID.ToString(), _OfferID, _ChannelID == 0 ? "Null" : _ChannelID.ToString(), _DeliverychargeID, _CustomerCollectedFromBranch ? 1 : 0, _CallcenterOrderID, _CallcenterOfficerID, _SubCustomerID == 0 ? "NULL" : _SubCustomerID.ToString(), (_SubCustomerID == 0) ? "Null" : (-_PaidByBuyer).ToString(), receiptCode, uuid), "", "");
                            if (_CallcenterOrderID != 0)
                            {
                                bulk.Then(string.Format("UPDATE CallCenterTickets SET Returned=1, OrderStatus=9, ReturnEmployeeID={0} WHERE ID={1}", _EmpID == 0 ? "null" : _EmpID.ToString(), _CallcenterOrderID));
                            }
                        }
                        else
                        {
                            // Other customer types: under a separate cashier the ticket is saved
                            // as CustomerType.UncollectedSales with nothing paid and Collected 0.
                            // Otherwise it keeps its type, PaidByCustomer is -_Total, xPaid is
                            // -_Tendered and Collected is 1.
                            bulk.Exec("Insert into PosTickets(SubTotal, Discount, VatValue, Total, PaidByCustomer, xPaid, GUID, ztime, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, DiscountOnItems, PinNumber, xMemo, StoreId, zEndTime, CustomerID, PaidByVouchers, PaidUsingVouchers, ParentSalesID, DeliveryChargeValue, ShiftID, OfferID, ChannelID, DeliverychargeID, CustomerCollectedFromBranch, CallcenterOrderID, CallcenterOfficerID, SubCustomerID, ReceiptCode, ReceiptUUID) " +
                                string.Format("Values({0}, {1}, {2}, {3}, {4}, {5}, '{6}','<LocalTime>', '{7}', {8}, 2, {9}, {10}, {11}, {12}, '{13}', {14}, '<LocalTime>', {15}, {16}, '{17}', {18}, {19}, <ServerCache>[CurrentShiftIDFor_{20}], {21}, {22}, {23}, {24}, {25}, {26}, {27}, '{28}', '{29}')", -_SubTotal, -_DiscountOnTotal, -VatTotalTextbox._Text.ToDouble(), -_Total,
                                Settings.SeparateCashier ? 0 : -_Total, -_Tendered, _TicketGUID, Settings.MachineName, (Settings.SeparateCashier ? (int)CustomerType.UncollectedSales : _CustomerType), (Settings.SeparateCashier ? 0 : 1), _ReturnEmployeeID, -_DiscountOnItems, _EmpID == 0 ? "null": _EmpID.ToString(), (_ReturnReasons ?? "").Replace("'", "''"), Settings.DefaultStore, Customer._ID, 0, "", SalesID._Text.ToInt(), -_ReturnDeliveryCharge, Settings.ShiftCashUpdateInAccountNo, _OfferID, _ChannelID == 0 ? "Null" : _ChannelID.ToString(), _DeliverychargeID, _CustomerCollectedFromBranch ? 1 : 0, _CallcenterOrderID, _CallcenterOfficerID, _SubCustomerID == 0 ? "NULL" : _SubCustomerID.ToString(), receiptCode, uuid), "", "");

                        }
                        // Appends the new return's ID and a comma to the original ticket's
                        // ReturnedIDs, so repeated partial returns build up a list.
                        bulk.Then("Update PosTickets Set ReturnedIDs=Isnull(ReturnedIDs, '')+'<LastInsertedID>,' Where Id=" + SalesID._Text.ToInt());
                        
                        if (_CustomerType == (int)CustomerType.Cash || (_CustomerType == (int)CustomerType.CallcenterBranchCollect && Settings.EReceiptForCashSales) || _CustomerType == (int)CustomerType.HomeDelivery || (_CustomerType == (int)CustomerType.CallcenterDelivery && Settings.EReceiptForDeliverySales) || (_CustomerType == (int)CustomerType.Credit && Settings.EReceiptForCreditSales) || (_CustomerType == (int)CustomerType.CreditInsurance && Settings.EReceiptForInsuranceSales))
                        {
                            if (Settings.CloudUserClaims.EReceiptEG)
                            {
                                if (_SalesReceiptUUID.Length > 0)
                                {
                                    // Written under the same conditions that filled uuid and
                                    // signedTicket above. The signing time uses the invariant
                                    // culture, so its text does not depend on machine settings.
                                    bulk.Then("INSERT INTO PosTicketsSigned (TicketID, TaxAuthorityUUID, TicketSigned, IsReceipt, InvoiceCode, SigningDate) VALUES (<LastInsertedID>, '" + uuid + "', '" + signedTicket.Replace("'", "''") + "', 1, '" + receiptCode + "', '" + signingDate.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                                }
                            }
                        }

                        // Writes one negative PosItems line for each row with a non-zero return,
                        // plus ingredient lines for recipe items, and adds the returned packs to
                        // the original line's ReturnedQnt.
                        for (int x = 0; x < ItemsGrid._Rows; x++)
                        {
                            if (ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble() != 0)
                            {

                                double _Cost = ItemsGrid._GetCellValue(x, "Cost").ToDouble();
                                // For a recipe item, the cost becomes the sum of each ingredient's
                                // cost times its packs. Each ingredient also gets an IsContent
                                // line whose packs and units are scaled by ReturnPacks only. The
                                // computed cost is written back to the grid, where the later stock
                                // step reads it.
                                if (Recipes.TryGetRecipe(ItemsGrid._GetCellValue(x, "ItemID").ToInt(), out var _Recipes))
                                {
                                    _Cost = 0;
                                    foreach (RecipesClass _Recipe in _Recipes)
                                    {
                                        _Cost += (_Recipe.CostPrice * (_Recipe.Packs + _Recipe.Units / _Recipe.Parts.ToDouble()));

                                        bulk.Then(("Insert Into PosItems (TicketID, ItemID, Packs, Units, SalesPrice, IsContent, Cost, Discount, VatPercent, Parts) " +
                                            string.Format("Values (<LastInsertedID>, {0}, {1}, {2}, {3}, 1, {4}, 0, 0, {5})", _Recipe.RecipeItemID, -1 * ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() * _Recipe.Packs, -1 * ItemsGrid._GetCellValue(x, "ReturnPacks").ToInt() * _Recipe.Units, _Recipe.SalesPrice, _Recipe.CostPrice, _Recipe.Parts)));
                                    }

                                    // A zero or NaN recipe cost falls back to 75 percent of the
                                    // sales price; a price of 40 gives 30.
                                    if (_Cost == 0 || double.IsNaN(_Cost))
                                    {
                                        _Cost = ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble() * 0.75;
                                    }
                                    ItemsGrid._SetCellValue(x, "Cost", _Cost.ToString(), false);
                                }

                                // Lines with zero cost also use 75 percent of the price for this
                                // PosItems row; for non-recipe rows the grid's Cost cell keeps its
                                // value.
                                if (_Cost == 0)
                                {
                                    _Cost = ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble() * 0.75;
                                }

                                // Stays Null unless the row has an offer line ID.
                                string _ItemsOfferID = "Null";
                                if (ItemsGrid._GetCellValue(x, "ItemsOfferID").Length > 0)
                                    _ItemsOfferID = ItemsGrid._GetCellValue(x, "ItemsOfferID").ToInt().ToString();
                                    
                                // Packs and units are negated. An expiry date is stored with its
                                // day set to 28 of the same month, and as an empty string when the
                                // row has none.
                                bulk.Then(("Insert Into PosItems (TicketID, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, HasGuaranteeInfo, SerialNumberID, VatPercent, Parts, ItemsOfferID) Values " +
                                    string.Format("(<LastInsertedID>, {0}, {1}, {2}, '{3}', {4}, 0, {5}, {6}, 0, '', {7}, {8}, {9})", 
                                    ItemsGrid._GetCellValue(x, "ItemID").ToInt(), -ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble(), -ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble(), ItemsGrid._GetCellValue(x, "ExpiryDate").Length > 0 ? DateTime.Parse(ItemsGrid._GetCellValue(x, "ExpiryDate")).ToString("yyyy/MM/28") : "", ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble(), _Cost, ItemsGrid._GetCellValue(x, "Discount").ToDouble(), ItemsGrid._GetCellValue(x, "VatPercent").ToDouble(), ItemsGrid._GetCellValue(x, "Parts").ToInt(), _ItemsOfferID)));
                                // ReturnedQnt grows by packs + units / parts. For example, 1 pack
                                // and 5 units with 10 parts adds 1.5, which ValidateReturnQuantity
                                // reads on the next return.
                                bulk.Then(string.Format("Update PosItems Set ReturnedQnt=Isnull(ReturnedQnt, 0)+{0} Where ID={1}", ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble(), ItemsGrid._GetCellValue(x, "PosItemsID").ToInt()));
                            }
                        }

                        // Second pass: for each returned row, puts stock back into the default
                        // store through Functions.ItemWork and collects the item IDs whose Work
                        // rows must be reloaded.
                        string itemsIdForWork = "";
                        for (int x = 0; x < ItemsGrid._Rows; x++)
                        {
                            if (ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble() != 0)
                            {
                                // Service items get false. The value is passed to ItemWork and
                                // decides whether the row's own item ID is queued for the Work
                                // reload.
                                bool _HandleServices = !bool.Parse(ItemsGrid._GetCellValue(x, "ServiceItem"));

                                // Recipe items return stock through their ingredients, each scaled
                                // by ReturnPacks, and every ingredient ID is queued for the
                                // reload. Afterwards _HandleServices is cleared, so the recipe
                                // item's own ID is not queued.
                                if (Recipes.TryGetRecipe(ItemsGrid._GetCellValue(x, "ItemID").ToInt(), out var _Recipes))
                                {
                                    foreach (RecipesClass _Recipe in _Recipes)
                                    {
                                        itemsIdForWork += string.Format("{0},", _Recipe.RecipeItemID);
                                        if (_Recipe.IsExpirable)
                                        {
                                            // For an expirable ingredient the batch date is the
                                            // latest ExpiryDate in the local Work cache for this
                                            // item and store. When there are no rows, or that
                                            // latest value is empty, a fixed far-future date is
                                            // used.
                                            var _ExpiryDate = new DateTime(2099, 12, 31);
                                            var _SelArr = ItemsLoader.work.Select(string.Format("Item_ID={0} and StoreID={1}", _Recipe.RecipeItemID, Settings.DefaultStore));
                                            if (_SelArr.Length > 0)
                                            {
                                                var _DataTable = _SelArr.CopyToDataTable();
                                                DataView _DataView = _DataTable.DefaultView;
                                                _DataView.Sort = "ExpiryDate DESC";
                                                _DataTable = _DataView.ToTable();
                                                if (_DataTable.Rows[0]["ExpiryDate"].ToString().Length>0)
                                                {
                                                    _ExpiryDate = DateTime.Parse(_DataTable.Rows[0]["ExpiryDate"].ToString());
                                                }
                                            }

                                            Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, _Recipe.RecipeItemID, ItemsGrid._GetCellValue(x, "ReturnPacks").ToInt() * _Recipe.Packs, ItemsGrid._GetCellValue(x, "ReturnPacks").ToInt() * _Recipe.Units, _Recipe.SalesPrice, _Recipe.CostPrice, ItemOperations.salesReturnOfIngredients, _Recipe.Parts, _ExpiryDate, _HandleServices, Customer._ID, _EmpID, _ReturnEmployeeID);
                                        }
                                        else
                                        {
                                            Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, _Recipe.RecipeItemID, ItemsGrid._GetCellValue(x, "ReturnPacks").ToInt() * _Recipe.Packs, ItemsGrid._GetCellValue(x, "ReturnPacks").ToInt() * _Recipe.Units, _Recipe.SalesPrice, _Recipe.CostPrice, ItemOperations.salesReturnOfIngredients, _Recipe.Parts, _HandleServices, Customer._ID, _EmpID, _ReturnEmployeeID);
                                        }
                                    }
                                    _HandleServices = false;
                                }

                                // The returned item itself goes back with its own expiry date when
                                // it is expirable. It reads the item ID and quantities by column
                                // position and the cost from the grid. Unlike the ingredient
                                // calls, it passes -1 as the last argument.
                                if (bool.Parse(ItemsGrid._GetCellValue(x, "Expirable")))
                                {
                                    Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemsGrid._GetCellValue(x, 0)), int.Parse(ItemsGrid._GetCellValue(x, 5)), int.Parse(ItemsGrid._GetCellValue(x, 6)), ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(x, "Cost").ToDouble(), ItemOperations.salesReturn, ItemsGrid._GetCellValue(x, "Parts").ToInt(), DateTime.Parse(ItemsGrid._GetCellValue(x, "ExpiryDate")), _HandleServices, Customer._ID, _EmpID, -1);
                                }
                                else
                                {
                                    Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, int.Parse(ItemsGrid._GetCellValue(x, 0)), int.Parse(ItemsGrid._GetCellValue(x, 5)), int.Parse(ItemsGrid._GetCellValue(x, 6)), ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble(), ItemsGrid._GetCellValue(x, "Cost").ToDouble(), ItemOperations.salesReturn, ItemsGrid._GetCellValue(x, "Parts").ToInt(), _HandleServices, Customer._ID, _EmpID, -1);
                                }

                                if (_HandleServices)
                                {
                                    itemsIdForWork += ItemsGrid._GetCellValue(x, "ItemID").ToInt() + ",";
                                }
                            }
                        }

                        // The displayed total plus any refunded delivery charge; this is the cash
                        // paid out for ordinary returns.
                        double _OldDebit = TotalTextbox._Text.ToDouble() + _ReturnDeliveryCharge - 0;
                        // Cash leaves the shift account only when there is no separate cashier:
                        // the customer share for credit types, nothing for delivery types, and
                        // _OldDebit for the rest.
                        if (!Settings.SeparateCashier)
                        {
                            if (_CustomerType == (int)CustomerType.CreditInsurance || _CustomerType == (int)CustomerType.Credit)
                            {
                                Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, _PaidByCreditCustomer, (int)CashOperations.CreditSalesPayment, _ReturnEmployeeID, Customer._ID, _EmpID, null, Functions.CashInOrOut.Out);
                            }
                            else if (_CustomerType == (int)CustomerType.HomeDelivery || _CustomerType == (int)CustomerType.CallcenterDelivery || _CustomerType == (int)CustomerType.CallcenterBranchCollect)
                            {

                            }
                            else
                            {
                                Functions.UpdateCash(bulk, Settings.ShiftCashUpdateInAccountNo, _OldDebit, (int)CashOperations.CashSalesPayment, _ReturnEmployeeID, Customer._ID, _EmpID, null, Functions.CashInOrOut.Out);
                            }
                        }
                        // Inside the wait screen, the result handler is attached before anything
                        // is sent. When IDs were collected, a Work select for them is queued after
                        // Commit, and the final Execute looks the new ticket up by its GUID.
                        msg.PleasewaitShow(n =>
                        {
                            bulk.Results += (s1, e1) =>
                            {
                                // A failed batch returns quietly and leaves the window open.
                                if (!e1.Result.IsSuccessful)
                                {
                                    return;
                                }

                                if (itemsIdForWork.Length > 0)
                                {
                                    // The last Get result is taken as the reloaded Work rows. It
                                    // updates the local cache and is announced to the branch as
                                    // JSON prefixed with "works".
                                    if (e1.Result.Gets[e1.Result.Gets.Count - 1].Table.Rows.Count > 0)
                                    {
                                        CacheHandler.UpdateWorkLoader(e1.Result.Gets[e1.Result.Gets.Count - 1].Table);

                                        string _WorkJSON = JsonConvert.SerializeObject(e1.Result.Gets[e1.Result.Gets.Count - 1].Table) ?? "";
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + _WorkJSON, Settings.BranchCurrent.LoginName);
                                    }
                                }

                                this.Dispatcher.InvokeIfRequired(() =>
                                {
                                    if (Settings.ReceiptPrintingCashEnabled)
                                    {
                                        // Execs[0] is the header insert, so its LastInsertedID is
                                        // the new return ticket printed as a receipt.
                                        Printing.SalesReceipt(e1.Result.Execs[0].LastInsertedID, Settings.SalesReceiptTemplate);
                                    }
                                    this.Close();
                                });

                            };
                            bulk.Commit();

                            if (itemsIdForWork.Length > 0)
                                bulk.Get("Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring(0, itemsIdForWork.Length - 1) + ")");

                            bulk.Execute("Select ID From PosTickets WITH (NOLOCK) Where GUID='" + _TicketGUID + "'", "", false, false);
                        },
                        n =>
                        {
                        });
                    }
                }
            }
            else
            {
                // A total of zero or less, such as a ticket with nothing marked for return, closes
                // the window without saving.
                this.Close();
            }
        }

        /// <summary>
        /// Asks for the sales ID and does nothing on an empty answer. NewButton stays hidden until
        /// LoadSales shows it again for an unusable ID.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            string _SalesID = msg.InputBox("supplySalesID".Translate());
            if (_SalesID.Length == 0)
            {
                return;
            }

            NewButton.Visibility = Visibility.Hidden;

            LoadSales(_SalesID.ToInt());
        }

        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set through the dispatcher, so it happens after the window has loaded.
            this.Dispatcher.InvokeIfRequired(() => NewButton.Focus());
        }

        /// <summary>
        /// Builds the electronic return receipt for the rows being returned. It returns its code, a
        /// uuid, its JSON carrying that uuid, and the signing time. The uuid is
        /// Engines.GetSha256Hash of the canonical text from SerializeToken, taken while header.uuid
        /// is still empty. The receipt is then serialized again with the uuid filled in. Rows whose
        /// item or tax code cannot be found are skipped with a message.
        /// </summary>
        private void geteReceiptJSON(out string uuid, out string signedJson, out string receiptCode, out DateTime signingDate)
        {
            // Prepare document
            signingDate = DateTime.Now;
            // The code is the local time as yyMMddHHmmss, a dash and five random characters in
            // upper case. It also serves as receiptNumber and as the buyer's paymentNumber.
            receiptCode = $"{signingDate:yyMMddHHmmss}-{Engines.GetRandomString(5).ToUpper()}";
            // The issue time is sent in UTC with a Z suffix, while signingDate stays local.
            string issuerDateTime = signingDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");

            ReceiptDocumentType receiptDocumentType = new ReceiptDocumentType()
            {
                receiptType = "R",
                typeVersion = "1.2"
            };
            // Default buyer for a sale without a customer. With a customer, the name and first
            // telephone number replace it.
            ReceiptBuyer receiptBuyer = new ReceiptBuyer()
            {
                type = "P",
                id = "",
                name = "Cash Customer",
                mobileNumber = "01200000000",
                paymentNumber = receiptCode
            };

            if (Customer._ID > 0)
            {
                string _CustomerMobileNumber = "01200000000";
                if (Customers.TryGetCustomer(Customer._ID, out var _Customer))
                {
                    if (_Customer.Telephones.Count > 0)
                    {
                        _CustomerMobileNumber = _Customer.Telephones[0].Tel;
                    }
                }
                receiptBuyer = new ReceiptBuyer()
                {
                    type = "P",
                    id = "",
                    name = Customer._Text,
                    mobileNumber = _CustomerMobileNumber,
                    paymentNumber = receiptCode
                };
            }

            List<ReceiptItemData> receiptItemData = new List<ReceiptItemData>();
            for (int x = 0; x < ItemsGrid._Rows; x++)
            {
                if (ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble() != 0)
                {
                    // A row whose item is not in ItemsLoader is skipped, with a message shown on
                    // the UI thread.
                    if (!ItemsLoader.TryGetItem(ItemsGrid._GetCellValue(x, "ItemID"), false, out var _Item))
                    {
                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox("itemNotFound".Translate() + "\nID:" + ItemsGrid._GetCellValue(x, "ItemID"), 10);
                        });
                        continue;
                    }

                    // Item code choice: ETaxItemCode when it is set; otherwise the item's
                    // international barcode Ref when one exists; otherwise ETaxBrickCode.
                    string ItemCode = _Item.ETaxBrickCode;

                    if (!String.IsNullOrEmpty(_Item.ETaxItemCode))
                    {
                        ItemCode = _Item.ETaxItemCode;
                    }

                    if (String.IsNullOrEmpty(_Item.ETaxItemCode))
                    {
                        DataRow[] _SelArr = ItemsLoader.internationalBarcode.Select($"ItemID={_Item.ID}");
                        if (_SelArr.Length > 0)
                        {
                            ItemCode = _SelArr[0]["Ref"].ToString();
                        }
                    }

                    // An item with no code of any kind is left out of the receipt lines.
                    if (String.IsNullOrEmpty(ItemCode))
                    {
                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox($"item: " + _Item.Name + " has no etax authority code", 10);
                        });
                        continue;
                    }

                    List<ReceiptRTaxableItem> taxableItems = new List<ReceiptRTaxableItem>();

                    // Line amounts use q = ReturnPacks + ReturnUnits / Parts and are rounded to
                    // three decimals by formatting and reparsing. For q 1.5, price 20, discount 10
                    // and VAT 14: totalSale 30, commercial discount 3, netSale 27, tax 3.78 and
                    // total 30.78.
                    taxableItems.Add(new ReceiptRTaxableItem
                    {
                        rate = ItemsGrid._GetCellValue(x, "VatPercent").ToDouble(),
                        taxType = "T1",
                        subType = "V009",
                        amount = ((ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble()) * ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble() * (100 - ItemsGrid._GetCellValue(x, "Discount").ToDouble()) / 100 * ItemsGrid._GetCellValue(x, "VatPercent").ToDouble() / 100).ToString("0.000").ToDouble()
                    });

                    receiptItemData.Add(new ReceiptItemData()
                    {
                        internalCode = ItemsGrid._GetCellValue(x, "ItemID"),
                        itemCode = ItemCode,
                        description = ItemsGrid._GetCellValue(x, "ItemName"),
                        unitType = "CS", // Case
                        itemType = "GS1",
                        quantity = (ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble()).ToString("0.000").ToDouble(),
                        itemDiscountData = new List<ReceiptItemDiscountData>()
                        {
                            new ReceiptItemDiscountData()
                            {
                                // The item discount is sent as zero; the line's percent discount
                                // goes into commercialDiscountData.
                                description = "null",
                                amount = 0
                            }
                        },
                        commercialDiscountData = new List<ReceiptCommercialDiscountData>()
                        {
                            new ReceiptCommercialDiscountData()
                            {
                                description = "discount",
                                amount = (ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble()) * ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble() * ItemsGrid._GetCellValue(x, "Discount").ToDouble() / 100
                            },
                            new ReceiptCommercialDiscountData()
                            {
                                description = "extraDiscount",
                                amount = 0
                            }
                        },
                        unitPrice = ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble(),
                        totalSale = ((ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble()) * ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble()).ToString("0.000").ToDouble(),
                        taxableItems = taxableItems,
                        netSale = ((ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble()) * ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble() * (100 - ItemsGrid._GetCellValue(x, "Discount").ToDouble()) / 100).ToString("0.000").ToDouble(),
                        total = ((ItemsGrid._GetCellValue(x, "ReturnPacks").ToDouble() + ItemsGrid._GetCellValue(x, "ReturnUnits").ToDouble() / ItemsGrid._GetCellValue(x, "Parts").ToDouble()) * ItemsGrid._GetCellValue(x, "SalesPrice").ToDouble() * (100 - ItemsGrid._GetCellValue(x, "Discount").ToDouble()) / 100 + taxableItems[0].amount).ToString("0.000").ToDouble(),
                        valueDifference = 0
                    });
                }
            }

            // Used only when the JSON is reparsed for hashing. Floats become decimals and dates
            // stay strings, so numbers and dates keep the text SerializeObject wrote.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                FloatFormatHandling = FloatFormatHandling.String,
                FloatParseHandling = FloatParseHandling.Decimal,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.None
            };

            // referenceUUID links this return to the original sale's receipt; uuid stays empty
            // until the hash is known.
            ReceiptHeaderReturns receiptHeaderReturns = new ReceiptHeaderReturns()
            {
                currency = "EGP",
                dateTimeIssued = issuerDateTime,
                receiptNumber = receiptCode,
                uuid = "",
                grossWeight = 0,
                netWeight = 0,
                exchangeRate = 0,
                previousUUID = "",
                referenceUUID = _SalesReceiptUUID,
                orderdeliveryMode = "",
                sOrderNameCode = ""
            };

            // totalSales is the pre-discount value (subtotal plus line discounts) and
            // totalCommercialDiscount is the line discounts. extraReceiptDiscountData holds the
            // ticket-level discount, netAmount the subtotal, and totalAmount the unrounded _Total.
            SalesReceipt receipt = new SalesReceipt()
            {
                header = receiptHeaderReturns,
                documentType = receiptDocumentType,
                seller = Settings.ReceiptSeller,
                buyer = receiptBuyer,
                itemData = receiptItemData,
                paymentMethod = "C",
                totalSales = (_SubTotal + _DiscountOnItems).ToString("0.000").ToDouble(),
                totalCommercialDiscount = (_DiscountOnItems).ToString("0.000").ToDouble(),
                totalItemsDiscount = 0,
                taxTotals = new List<ReceiptRTaxTotal>()
                {
                    new ReceiptRTaxTotal()
                    {
                        taxType = "T1",
                        amount = VatTotalTextbox._Text.ToDouble().ToString("0.000").ToDouble()
                    }
                },
                beneficiary = new ReceiptBeneficiary()
                {
                    rate = 1,
                    amount = 1
                },
                contractor = new ReceiptContractor()
                {
                    name = "Test_1",
                    rate = 1,
                    amount = 1
                },
                extraReceiptDiscountData = new List<ReceiptExtraReceiptDiscountData>()
                {
                    new ReceiptExtraReceiptDiscountData()
                    {
                        description = "TotalDiscount",
                        amount = _DiscountOnTotal.ToString("0.000").ToDouble()
                    }
                },
                netAmount = _SubTotal.ToString("0.000").ToDouble(),
                feesAmount = 0,
                totalAmount = _Total.ToString("0.000").ToDouble(),
            };

            // The hash is taken over the serialized receipt reparsed as a JObject, so the
            // canonical text follows the property order of the serialized classes.
            signedJson = JsonConvert.SerializeObject(receipt);
            var receiptJson = JsonConvert.DeserializeObject<JObject>(signedJson, jsonSerializerSettings);
            string signedCanonicalString = SerializeToken(receiptJson);
            uuid = Engines.GetSha256Hash(signedCanonicalString);
            receipt.header.uuid = uuid;
            signedJson = JsonConvert.SerializeObject(receipt);
        }

        /// <summary>
        /// Builds the canonical text for the uuid. Each property name is upper-cased and quoted,
        /// then followed by its value: numbers, booleans and dates become quoted text, strings are
        /// JSON-escaped, and nested objects recurse. Each array element is preceded by its property
        /// name again. {"a":1,"b":{"c":"x"},"l":[{"q":2}]} gives "A""1""B""C""x""L""L""Q""2".
        /// </summary>
        private string SerializeToken(JToken request)
        {
            string serialized = "";

            // For the root object, the result of the call on its first child is discarded. The
            // root's text comes from the object loop below, which covers all of its properties.
            if (request.Parent == null)
            {
                SerializeToken(request.First);
            }

            // Serialize property in document
            else if (request.Type == JTokenType.Property)
            {
                string name = ((JProperty)request).Name.ToUpper();
                serialized += $"\"{name}\"";

                foreach (var item in request)
                {
                    if (item.Type == JTokenType.Object)
                    {
                        serialized += SerializeToken(item);
                    }
                    // Value<string>() turns the number, boolean or date into text. Floats here are
                    // decimals because of the parse settings in geteReceiptJSON.
                    if (item.Type == JTokenType.Float || item.Type == JTokenType.Integer || item.Type == JTokenType.Boolean || item.Type == JTokenType.Date)
                    {
                        serialized += "\"" + item.Value<string>() + "\"";
                    }
                    if (item.Type == JTokenType.String)
                    {
                        serialized += JsonConvert.ToString(item.Value<string>());
                    }

                    // Array item in document
                    if (item.Type == JTokenType.Array)
                    {
                        // The property name is repeated before every element, so an array of two
                        // objects produces the name twice.
                        foreach (var arrayItem in item.Children())
                        {
                            serialized += $"\"{((JProperty)request).Name.ToUpper()}\"";
                            serialized += SerializeToken(arrayItem);
                        }
                    }
                }
            }

            // Serialize a document
            if (request.Type == JTokenType.Object)
            {
                // Only object and property children are serialized; an object's children are its
                // properties.
                foreach (JToken child in request.Children())
                {
                    if (child.Type == JTokenType.Object || child.Type == JTokenType.Property)
                    {
                        serialized += SerializeToken(child);
                    }
                }
            }
            return serialized;
        }
    }
}
