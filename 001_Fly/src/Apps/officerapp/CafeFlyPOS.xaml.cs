/*
 * Runs a point-of-sale window: a sales grid whose calculated columns derive line quantity,
 * discount, VAT and totals, plus a menu loaded as JSON from the DataStore table. Keyboard
 * shortcuts void a line (minus) or open a quantity dialog (plus), and activating a customer
 * reapplies that customer's line discounts and delivery charge. Each of these paths ends by
 * clearing or adjusting the shared offer state (Offer control, _OfferTotal, _OfferDiscount,
 * lastRowWithOffer) and then calling CalculateOffers before Calculate(true). On load, the menu is
 * fetched and the grid columns are defined before ResetTicket runs and the menu dialog opens.
 */
using Privemex.Framework;
using System;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Forms;
using Newtonsoft.Json;
using RestSharp;
using Xceed.Wpf.Toolkit;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CafeFlyPOS.xaml
    /// </summary>
    public partial class CafeFlyPOS : IdeaMdiChild, iAcceptCustomer, iAcceptTable, IPosWindow
    {
        internal double _ServiceChargePercent { get; set; }
        internal int _CallcenterOfficerID { get; set; }
        internal int _CallcenterTicketID { get; set; }
        internal double _CallcenterOrderTotal { get; set; }
        internal string _Memo { get; set; }
        private bool _MayHaveSubCustomer { get; set; }
        public double _Tendered { get; set; }

        internal int _CustomerID { get; set; }
        internal bool _InsuranceCustomer { get; set; }
        public double _CustomerDiscount { get; set; }
        public SalesTypeEnum _Type { get; set; }

        public CustomerType _CustomerType { get; set; }
        public Customers.CustomerClass _Customer { get; set; }
        public double _DiscountOnItems { get; set; }
        public double _OfferTotal { get; set; }
        public double _OfferDiscount { get; set; }
        public double _SubTotal { get; set; }
        /// <summary>
        /// Setting this also writes the value into the Discount control's text, so assigning it
        /// keeps the on-screen figure in step with the stored value.
        /// </summary>
        public double _DiscountOnTotal
        {
            get
            {
                return discountOnTotal;
            }
            set
            {
                discountOnTotal = value;
                Discount._Text = discountOnTotal.ToString();
            }
        }
        public double _ServiceCharge { get; set; }
        public double _TotalNoDiscount { get; set; }
        public double _DeliveryCharge { get; set; }
        public double _VatTotal { get; set; }
        public int _paymentAccountID { get; set; }
        public int _paymentCardID { get; set; }
        public double _paymentInCashAmount { get; set; }
        public double _paymentByCardAmount { get; set; }
        public double _Total { get; set; }
        public double _PaidByCustomer { get; set; }
        public double _NewDepit { get; set; }
        public string _SaleName { get; set; }
        public double _Fees { get; set; }
        public int _DeliveryBoyID { get; set; }
        /// <summary>
        /// Nullable: it stays null until a customer with at least one address is activated, at
        /// which point it is set from the branch default or the address.
        /// </summary>
        public int? _DeliveryChargeID { get; set; }
        internal int? _ChannelID { get; set; }

        public bool? _CustomerCollectFromBranch { get; set; }
        internal int? _SubCustomerID { get; set; }
        internal List<int> _OrderItems { get; set; }
        public double _MaximumAllowedDiscount { get; set; }

        public int _PaymentAccountID { get; set; }

        private IdeaMessage msg = new IdeaMessage();
        private Menus.MenuClass menu;
        private string _TicketGUID;

        /// <summary>
        /// Both lists are cleared whenever a customer is activated, so vouchers and sales consumed
        /// for one customer never carry over to the next.
        /// </summary>
        private List<int> consumedVouchers = new List<int>();
        private List<int> consumedSales = new List<int>();

        private double discountOnTotal;
        private double rewardsCanPayAmount;

        /// <summary>
        /// Row index of the last line tied to an offer; -1 means no such row. Deleting a line
        /// without an offer lowers it by one, and deleting an offer line or changing customer
        /// resets it to -1.
        /// </summary>
        private int lastRowWithOffer = -1;
        private int pinNumber = -1;
        public CafeFlyPOS()
        {
            InitializeComponent();
            menu = new Menus.MenuClass();
            menu.Categories = new List<Menus.MenuCategoriesClass>();

            // Any edited cell value triggers a full recalculation of the ticket totals.
            SalesGrid._OnRowValueChanged += (rowID) =>
            {
                Calculate(true);
            };
            // PreviewKeyUp tunnels from the window down, so these shortcuts are seen before the
            // focused grid editor gets the key.
            this.PreviewKeyUp += (s, e) =>
            {
                switch (e.Key)
                {
                    case Key.Subtract:
                    case Key.OemMinus:
                        {
                            // Marking the event handled stops the minus key from also being
                            // processed by the control that has focus.
                            e.Handled = true;
                            if (SalesGrid._Rows < 1)
                                return;

                            if (SalesGrid._SelectedRow < 0)
                                return;

                            // Only admins or users with the cancel-sales right may void a line;
                            // anyone else gets a message that closes after a timeout.
                            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanCancelSales)
                            {
                                msg.MessageBox("permissionNeededToCancelSales".Translate(), 10);
                                return;
                            }

                           
                            // The prompt is prefilled with the selected row as a 1-based number,
                            // e.g. selected index 2 shows "3"; an empty answer cancels the void.
                            string rowStr = msg.InputBox("voidItemConfirm".Translate(), (SalesGrid._SelectedRow < 0 ? 1 : SalesGrid._SelectedRow + 1).ToString(), RulesEnum.numbers_Double, 100);
                            if (rowStr.Length > 0)
                            {
                                // Converts the 1-based number the user typed back to the grid's
                                // zero-based index.
                                var row = int.Parse(rowStr) - 1;
                                var hasOffer = false;
                                // The offer flag has to be read before the delete, because the
                                // row's cells are gone afterwards.
                                if (SalesGrid._GetCellValue(row, "OfferID").Length > 0)
                                    hasOffer = true;

                                // Offer and total state is only touched when the grid reports that
                                // the row was actually removed.
                                if (SalesGrid._DeleteRow(row))
                                {
                                    if (hasOffer)
                                    {
                                        // Removing a line that belonged to an offer clears all
                                        // offer state, and offers are then evaluated again from
                                        // scratch over the remaining rows.
                                        Offer.Tag = -1;
                                        Offer._Text = "";
                                        _OfferTotal = 0;
                                        _OfferDiscount = 0;
                                        lastRowWithOffer = -1;
                                        CalculateOffers();
                                        Calculate(true);
                                    }
                                    else
                                    {
                                        // With no offer on the removed line, the marker is only
                                        // shifted down by one before offers and totals are
                                        // recomputed.
                                        lastRowWithOffer -= 1;
                                        CalculateOffers();
                                        Calculate(true);
                                    }
                                }
                            }
                        }
                        break;


                    case Key.Add:
                    case Key.OemPlus:
                        // Nothing happens without rows or a selection, because the dialog is
                        // filled from the selected row's cells.
                        if (SalesGrid._Rows < 1 || SalesGrid._SelectedRow < 0)
                            break;
                        // The dialog receives the selected line's name, price, parts and row
                        // index, plus this window as _CafePosRef. double.Parse and int.Parse
                        // expect those cells to hold numeric text.
                        var wndQuantity = new PosQuantity
                        {
                            ItemName = { Text = SalesGrid._GetCellValue(SalesGrid._SelectedRow, "ItemName") },
                            SalesPrice = double.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "SalesPrice")),
                            Parts = int.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "Parts")),
                            Row = SalesGrid._SelectedRow,
                            _CafePosRef = this,
                        };
                        wndQuantity.ShowDialog();
                        break;
                }
            };

            // Runs in this order: load the takeaway menu, define the grid columns, reset the
            // ticket, then show the menu picker modally. ResetTicket therefore sees a fully built
            // grid.
            Loaded += (s, e) =>
            {
                _LoadMenu(Settings.TakeawayMenuID);
                SalesGrid.ColumnHeaderHeight = 65;
                // A width of 0 keeps a column hidden while it still carries data that formulas and
                // other code read by name.
                SalesGrid._AddColumn("Barcode", "Barcode", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                SalesGrid._AddColumn("units", "Units", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("itemName", "ItemName", 324, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left, true);
                // Which price column is entered and which is derived depends on the country
                // setting and the claim. In one case the VAT-inclusive price is stored and
                // SalesPrice is computed as SalesPriceWithVat-Vat. Otherwise SalesPrice is stored
                // and the inclusive price is computed as SalesPrice+Vat.
                if (Settings.Country == "Egypt")
                {
                    if (!Settings.CloudUserClaims.CafeFly)
                    {
                        SalesGrid._AddColumn(Vat.OnSales ? "salesPriceWithVat" : "salesPrice", "SalesPriceWithVat", 75, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                        SalesGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                        SalesGrid._AddColumn("vat", "Vat", Vat.OnSales ? 50 : 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                        SalesGrid._AddCalculatedColumn("salesPrice", "SalesPrice", "SalesPriceWithVat-Vat", Vat.OnSales ? 0 : 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                    }
                    else
                    {
                        SalesGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                        SalesGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                        SalesGrid._AddColumn("vat", "Vat", Vat.OnSales ? 50 : 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                        SalesGrid._AddCalculatedColumn("salesPriceWithVat", "SalesPriceWithVat", "SalesPrice+Vat", Vat.OnSales ? 0 : 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                    }
                }
                else
                {
                    SalesGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                    SalesGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                    SalesGrid._AddColumn("vat", "Vat", Vat.OnSales ? 50 : 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                    SalesGrid._AddCalculatedColumn("salesPriceWithVat", "SalesPriceWithVat", "SalesPrice+Vat", Vat.OnSales ? 0 : 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                }
                SalesGrid._AddColumn("parts", "parts", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("discount", "Discount", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("expiryDate", "ExpiryDate", 0, ColumnDataTypesEnum.simpleDate, System.Windows.TextAlignment.Left);
                // Per-item discount cap in percent, filled in when a customer is activated and
                // used by the MaximumAllowedDiscount formula below.
                SalesGrid._AddColumn("", "MaximumAllowedDiscountPercent", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);

                // Every formula counts quantity as Packs+Units/parts. Example: Packs 2, Units 3,
                // parts 6, SalesPrice 10, Discount 10, VatPercent 14 gives quantity 2.5,
                // TotalNoDiscount 25, DiscountOnItems 2.5, Total 22.5 and TotalVat 3.15.
                SalesGrid._AddCalculatedColumn("", "MaximumAllowedDiscount", "(Packs+Units/parts)*SalesPrice*MaximumAllowedDiscountPercent/100", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                SalesGrid._AddCalculatedColumn("TotalNoDiscount", "TotalNoDiscount", "(Packs+Units/parts)*SalesPrice", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                SalesGrid._AddCalculatedColumn("DiscountOnItems", "DiscountOnItems", "(Packs+Units/parts)*SalesPrice*Discount/100", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                // VAT is worked out on the price after the line discount, not on the gross amount.
                SalesGrid._AddCalculatedColumn("TotalVat", "TotalVat", "(Packs+Units/parts)*SalesPrice*(100-Discount)/100*VatPercent/100", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                SalesGrid._AddCalculatedColumn("Total", "Total", "(Packs+Units/parts)*SalesPrice*(100-Discount)/100", 90, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);

                SalesGrid._AddColumn("", "ItemID", 0, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("Expirable", "Expirable", 0, ColumnDataTypesEnum.bit, System.Windows.TextAlignment.Left);
                // Unit price after the line discount, e.g. 10 at 10% gives 9.
                SalesGrid._AddCalculatedColumn("SealsPricseAfterDiscount", "SealsPricseAfterDiscount", "SalesPrice*(100-Discount)/100", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                SalesGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("WorkUnits", "WorkUnits", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("ServiceItem", "ServiceItem", 0, ColumnDataTypesEnum.bit, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("Container", "Container", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("CostPrice", "CostPrice", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Center);
                SalesGrid._AddColumn("SerialID", "SerialID", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("SerialData", "SerialData", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("HasGuaranteeInformation", "HasGuaranteeInformation", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);

                SalesGrid._AddColumn("TotalPacks", "TotalPacks", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("TotalUnits", "TotalUnits", 0, ColumnDataTypesEnum.doubleNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("", "GTIN", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("", "BN", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("", "SN", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("", "SupplierID", 0, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("", "CategoryID", 0, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Left);
                SalesGrid._AddColumn("", "DepartmentID", 0, ColumnDataTypesEnum.intNumber, System.Windows.TextAlignment.Left);
                // Held as text: an empty value means the line is not part of an offer, which is
                // how the void handler tells offer lines apart.
                SalesGrid._AddColumn("", "OfferID", 0, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                SalesGrid.MinRowHeight = 36;
                // NaN row height lets rows grow to fit wrapped item names, while rows never drop
                // below MinRowHeight.
                SalesGrid.RowHeight = Double.NaN;
                ResetTicket();

                var WndMenu = new CafeFlyPOSMenu();
                WndMenu._ref = this;
                WndMenu.ShowDialog();
            };
        }
        /// <summary>
        /// Reads one DataStore row by ID and deserializes its Data column (index 3) into the menu,
        /// then refills the menu display on the UI thread. result is only set to true inside the
        /// Results handler, when a record exists and its Data is not null.
        /// </summary>
        internal bool _LoadMenu(int MenuID)
        {
            var result = false;
            var bulk = new IdeaBulkSql(true, true, false);

            if (bulk.OpenConnection())
            {
                bulk.Get(@"SELECT ID, Name, StoreGUID, Data, Type, LastEditBranchID, LastEditUserID, LastEditEmployeeID, DateModified, IsActive FROM DataStore Where ID=" + MenuID);
                var lastErrorMessage = "";
                // The first callback wires the result handler and runs the query. The second
                // reports any error and hides the wait window, or otherwise retitles it.
                msg.PleasewaitShow(app =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            var dataTable = e1.Result.Gets[0].Table;
                            // A successful query with no records is reported using the result's
                            // last error message. A record with null Data sets no error and leaves
                            // result false.
                            if (e1.Result.Gets[0].HasRecords)
                            {
                                if (!dataTable.Rows[0].IsNull(3))
                                {
                                    menu = JsonConvert.DeserializeObject<Menus.MenuClass>(dataTable.Rows[0][3].ToString());
                                    result = true;
                                    // The Results handler may run off the UI thread, so ReFillMenu
                                    // is sent through the window's Dispatcher.
                                    Engines.InvokeIfRequired(Dispatcher, ReFillMenu);
                                }
                            }
                            else
                            {
                                lastErrorMessage = e1.Result.LastErrorMessage.Translate();
                            }
                        }
                        else
                            lastErrorMessage = e1.Result.LastErrorMessage.Translate();
                    };
                    bulk.Execute();
                }, app =>
                {
                    if (!string.IsNullOrEmpty(lastErrorMessage))
                    {
                        msg.MessageBox(lastErrorMessage, IdeaMessage.DialogIcons.error);
                        app.Hide();
                    }
                    else
                    {
                        app.Title = "Menu Loaded";
                    }
                });
            }
            return result;
        }
        /// <summary>
        /// The grid is made visible before the lookup, so an unknown customer ID leaves the panel
        /// shown but changes nothing else. All discounts and fees come from the customer's first
        /// Calculations entry.
        /// </summary>
        public void _ActivateCustomer(int CustomerId, CustomerType customerType)
        {
            CustomerGrid.Visibility = Visibility.Visible;
            if (!Customers.TryGetCustomer(CustomerId, out var customer))
            {
                return;
            }

            _Customer = customer;
            _CustomerID = CustomerId;
            _InsuranceCustomer = _Customer.IsInsurance;
            _CustomerDiscount = _Customer.Calculations[0].Discount;
            _Fees = _Customer.Calculations[0].CreditAddOnFees;
            Customer._Text = _Customer.Name;
            SalesGrid._MoveTextBox(SalesGrid._SelectedRow, 0);
            SalesGrid.Focus();

            // Rewards and voucher state belong to the previous customer and are reset before the
            // new customer's options are shown.
            rewardsCanPayAmount = 0;
            consumedVouchers.Clear();
            consumedSales.Clear();
            RewardsPayment._Text = "0";
            // A delivery charge is only set for customers with at least one address; others keep
            // whatever charge was set before.
            if (_Customer.Addresses.Count > 0)
            {
                // A branch default ID larger than the number of delivery-charge rows is reset to 1
                // in the shared settings. The ID is then used as a 1-based row position, e.g. 3
                // rows and a default of 5 give ID 1 and row 0.
                if (Settings.BranchCurrent.DefaultDeliveryChargeID > Settings.DeliveryCharges.Rows.Count)
                    Settings.BranchCurrent.DefaultDeliveryChargeID = 1;
                _DeliveryChargeID = Settings.BranchCurrent.DefaultDeliveryChargeID;
                _DeliveryCharge = Settings.DeliveryCharges.Rows[Settings.BranchCurrent.DefaultDeliveryChargeID - 1]["Value"].ToDouble();
                // A charge on the first address overrides the branch default, but only when a
                // delivery-charge row with that ID exists.
                if (_Customer.Addresses[0].DeliveryChargeId > 0)
                {
                    var dataRows = Settings.DeliveryCharges.Select($"ID={_Customer.Addresses[0].DeliveryChargeId}");
                    if (dataRows.Length != 0)
                    {
                        _DeliveryChargeID = dataRows[0]["ID"].ToInt();
                        _DeliveryCharge = dataRows[0]["Value"].ToDouble();
                    }
                }
            }

            // Reward and voucher buttons appear only when reward tracking is on globally and the
            // customer has loyalty enabled.
            if (Settings.EnableRewardTracking && _Customer.IsLoyaltyEnabled)
            {
                RewardsPayment.Visibility = Visibility.Visible;
                RewardsBalanceButton.Visibility = Visibility.Visible;
                VoucherPaymentButton.Visibility = Visibility.Visible;
            }
            else
            {
                RewardsPayment.Visibility = Visibility.Collapsed;
                RewardsBalanceButton.Visibility = Visibility.Collapsed;
                VoucherPaymentButton.Visibility = Visibility.Collapsed;
            }


            // Every line loses its offer link. Lines whose barcode resolves to an item then get a
            // new discount cap and discount; lines with no barcode or an unknown one keep their
            // current discount.
            for (var i = 0; i < SalesGrid._Rows; i++)
            {
                SalesGrid._SetCellValue(i, "OfferID", "");
                if (SalesGrid._GetCellValue(i, "Barcode").Length > 0)
                {
                    if (!ItemsLoader.TryGetItem(SalesGrid._GetCellValue(i, "Barcode"), false, out var pricing))
                    {
                        continue;
                    }

                    // The cap is the item's own maximum when set. Otherwise it is the larger of
                    // the global maximum and the customer's imported or local line discount, e.g.
                    // global 5 and local 8 give 8.
                    SalesGrid._SetCellValue(i, "MaximumAllowedDiscountPercent",
                                            (pricing.MaximumAllowedDiscount ??
                                             Math.Max(Settings.MaximumDiscount, (pricing.IsImported == true
                                                                                ? _Customer.Calculations[0]
                                                                                      .ImportedLineDiscount
                                                                                : _Customer.Calculations[0]
                                                                                      .LocalLineDiscount))).ToString());
                    // Insurance customers get their full line discount, with no item cap applied,
                    // and the loop moves to the next row.
                    if (_InsuranceCustomer)
                    {
                        if (pricing.IsImported == true)
                        {
                            SalesGrid._SetCellValue(i, "Discount",
                                                    _Customer.Calculations[0].ImportedLineDiscount.ToString());
                        }
                        else
                        {
                            SalesGrid._SetCellValue(i, "Discount",
                                                    _Customer.Calculations[0].LocalLineDiscount.ToString());
                        }


                        continue;
                    }

                    // Other customers get their line discount limited by the item's maximum,
                    // treated as 100 when unset. For example, an item maximum of 10 and a customer
                    // discount of 15 give 10.
                    if (pricing.IsImported == true)
                    {
                        SalesGrid._SetCellValue(i, "Discount",
                                                Math.Min(pricing.MaximumAllowedDiscount ?? 100,
                                                         _Customer.Calculations[0].ImportedLineDiscount)
                                                    .ToString());
                    }
                    else
                    {
                        SalesGrid._SetCellValue(i, "Discount",
                                                Math.Min(pricing.MaximumAllowedDiscount ?? 100,
                                                         _Customer.Calculations[0].LocalLineDiscount)
                                                    .ToString());
                    }
                }
            }

            // Line discounts have just changed, so any offer is cleared and offers are evaluated
            // again before totals are recalculated.
            Offer.Tag = -1;
            Offer._Text = "";
            _OfferTotal = 0;
            _OfferDiscount = 0;
            lastRowWithOffer = -1;
            CalculateOffers();
            Calculate(true);
            // The customer panel is shown only after a customer was found and applied.
            CustomerSelectedPanel.Visibility = Visibility.Visible;
            NoCustomerPanel.Visibility = Visibility.Collapsed;
        }
    }
}
