/*
 * Runs a point-of-sale window built around an editable sales grid. The constructor defines the
 * grid's columns, and its calculated-column expressions derive each row's quantity, discount, VAT
 * and total from the cells the cashier edits. When the window loads, it wires grid events so that
 * every edit or deletion calls Calculate. Calculate sums those derived columns into the
 * ticket-level fields and textboxes. VatCalculation fills one row's price and VAT cells from an
 * item. The totals, discounts, customer settings and grid reference are shared state that other
 * code reads and sets through the window's properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using static Fly.Customers;
using Privemex.Framework;

namespace Fly
{
    public partial class Pos : IdeaMdiChild, iAcceptCustomer, IPosWindow
    {
        internal int _CallcenterOfficerID { get; set; }
        internal int _CallcenterTicketID { get; set; }
        internal double _CallcenterOrderTotal { get; set; }

        public CustomerType _CustomerType { get; set; }

        public bool? _CustomerCollectFromBranch { get; set; }
        public double _DeliveryCharge { get; set; }
        public SalesTypeEnum _Type { get; set; }

        public CustomerClass _Customer { get; set; }

        public double _TotalNoDiscount { get; set; }
        public double _DiscountOnItems { get; set; }
        public double _OfferTotal { get; set; }
        public double _OfferDiscount { get; set; }
        public double _CustomerDiscount { get; set; }

        internal string _Memo { get; set; }

        /// <summary>
        /// Backing field for _DiscountOnTotal. Its setter also pushes the value into
        /// DiscountTextbox, so any assignment shows on screen at once.
        /// </summary>
        double discountOnTotal;
        public double _DiscountOnTotal
        {
            get
            {
                return discountOnTotal;
            }
            set
            {
                discountOnTotal = value;
                // The text is written here without IdeaSettings.NumberFormat. Calculate rewrites
                // it with the format afterwards.
                DiscountTextbox._Text = discountOnTotal.ToString();
            }
        }
        public double _MaximumAllowedDiscount { get; set; }

        private bool _MayHaveSubCustomer { get; set; }

        public double _paymentInCashAmount { get; set; }

        public double _Tendered { get; set; }
        public double _SubTotal { get; set; }
        public double _Total { get; set; }
        public int _PaymentAccountID { get; set; }
        public double _PaidByCustomer { get; set; }
        public int _DeliveryBoyID { get; set; }

        public int _paymentCardID { get; set; }
        public double _paymentByCardAmount { get; set; }
        internal int _CustomerID { get; set; }

        string _TicketGUID;

        internal bool _InsuranceCustomer { get; set; }
        public IdeaGridEditable _SalesGrid { get; set; }
        public double _NewDepit { get; set; }

        public string _SaleName { get; set; }
        public double _Fees { get; set; }
        public int? _DeliveryChargeID { get; set; }
        internal int? _ChannelID { get; set; }
        internal int? _SubCustomerID { get; set; }

        List<int> consumedVouchers = new List<int>();
        List<int> consumedSales = new List<int>();
        IdeaMessage msg = new IdeaMessage();
        int lastRowWithOffer = -1;
        int pinNumber = -1;
        double rewardsCanPayAmount = 0;
        internal List<int> _OrderItems { get; set; }
        internal double _VatTotal { get; set; }

        public Pos()
        {
            InitializeComponent();
            SalesGrid.ColumnHeaderHeight = 65;
            // Independent cloud users never see the branch stock label.
            if (Settings.CloudUserClaims.Independent)
                BranchesStockLabel.Visibility = Visibility.Collapsed;
            // The delivery charge starts at 0 and only takes the Value of the DeliveryCharges row
            // with ID 1 when that row exists. Calculate uses it for delivery VAT on home-delivery
            // tickets.
            _DeliveryCharge = 0;
            DataRow[] rowDelivery = Settings.DeliveryCharges.Select("ID=1");
            if (rowDelivery.Length != 0)
                _DeliveryCharge = rowDelivery[0]["Value"].ToDouble();
            // Each window instance gets its own ticket GUID when it is created.
            _TicketGUID = Engines.GetGuid();
            _SalesGrid = SalesGrid;

            // The second argument is the column name that the calculated expressions below and the
            // Compute calls in Calculate refer to. Renaming a column means updating those strings
            // as well.
            SalesGrid._AddColumn("Barcode", "Barcode", 100, ColumnDataTypesEnum.String, ColumnType.Text,
               TextAlignment.Center, null, null, true, true, false, false);
            SalesGrid._AddColumn("itemName", "ItemName", 324, ColumnDataTypesEnum.String, ColumnType.ReadOnly,
                        TextAlignment.Left, null, null, false, false, true, false);

            // When Settings.Country is "Egypt", the editable price column is SalesPriceWithVat and
            // SalesPrice is derived as SalesPriceWithVat-Vat. Otherwise SalesPrice is edited and
            // SalesPriceWithVat is derived as SalesPrice+Vat. Whichever way, the Vat column and
            // the derived price column get width 0 when Vat.OnSales is off.
            if (Settings.Country == "Egypt")
            {
                SalesGrid._AddColumn((Vat.OnSales ? "salesPriceWithVat" : "salesPrice"), "SalesPriceWithVat", 75, ColumnDataTypesEnum.doubleNumber, ColumnType.Decimal,
                        TextAlignment.Center, null, null, true, true, false, false);
                SalesGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                                   TextAlignment.Center, null, null, false, false, false, false);
                SalesGrid._AddColumn("vat", "Vat", (Vat.OnSales ? 50 : 0), ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false, false, false);
                SalesGrid._AddCalculatedColumn("salesPrice", "SalesPrice", "SalesPriceWithVat-Vat", (Vat.OnSales ? 60 : 0), ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false);
            }
            else
            {
                SalesGrid._AddColumn("salesPrice", "SalesPrice", 60, ColumnDataTypesEnum.doubleNumber, ColumnType.Decimal,
                        TextAlignment.Center, null, null, true, true, false, false);
                SalesGrid._AddColumn("vatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                                   TextAlignment.Center, null, null, false, false, false, false);
                SalesGrid._AddColumn("vat", "Vat", (Vat.OnSales ? 50 : 0), ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false, false, false);
                SalesGrid._AddCalculatedColumn("salesPriceWithVat", "SalesPriceWithVat", "SalesPrice+Vat", (Vat.OnSales ? 70 : 0), ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false);
            }

            SalesGrid._AddColumn("packs", "Packs", 60, ColumnDataTypesEnum.intNumber, ColumnType.Integer,
                   TextAlignment.Center, null, null, false, false, false, false);
            SalesGrid._AddColumn("units", "Units", 40, ColumnDataTypesEnum.intNumber, ColumnType.Number,
                    TextAlignment.Center, null, null, false, false, false, false);
            // The calculated columns divide Units by parts to turn loose units into fractional
            // packs. For example, 2 packs and 3 units with parts 6 give a quantity of 2.5.
            SalesGrid._AddColumn("parts", "parts", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, true, false, false, false, 1);
            SalesGrid._AddColumn("discount", "Discount", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, true, false, false, false, 0);
            SalesGrid._AddColumn("expiryDate", "ExpiryDate", 60, ColumnDataTypesEnum.simpleDate, ColumnType.Date,
                   TextAlignment.Center, null, null, false, false, false, false);

            // This per-row percent feeds MaximumAllowedDiscount. A quantity of 2.5 at price 100
            // with 10 percent gives 25, and Calculate sums these into _MaximumAllowedDiscount.
            SalesGrid._AddColumn("", "MaximumAllowedDiscountPercent", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                                TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddCalculatedColumn("", "MaximumAllowedDiscount", "(Packs+Units/parts)*SalesPrice*MaximumAllowedDiscountPercent/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false);

            // Gross row value before discount: 2.5 × 100 = 250.
            SalesGrid._AddCalculatedColumn("TotalNoDiscount", "TotalNoDiscount", "(Packs+Units/parts)*SalesPrice", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false);

            // Discount is a percent, so a 10 percent discount on that row gives 250 × 10 / 100 =
            // 25.
            SalesGrid._AddCalculatedColumn("DiscountOnItems", "DiscountOnItems", "(Packs+Units/parts)*SalesPrice*Discount/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                        TextAlignment.Center, null, null, false, false);

            // Row VAT is taken from VatPercent on the discounted value, not from the Vat cell.
            // With VatPercent 14, it is 225 × 14 / 100 = 31.5. A VatPercent of 0 set by
            // VatCalculation makes it 0.
            SalesGrid._AddCalculatedColumn("TotalVat", "TotalVat", "(Packs+Units/parts)*SalesPrice*(100-Discount)/100*VatPercent/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                       TextAlignment.Center, null, null, false, false);

            // Net row total after the item discount: 250 × 90 / 100 = 225. Calculate sums this
            // column into _SubTotal.
            SalesGrid._AddCalculatedColumn("Total", "Total", "(Packs+Units/parts)*SalesPrice*(100-Discount)/100", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.Date,    //Date read only
                        TextAlignment.Center, null, null, false, false);

            // ItemID and the other width-0 columns below carry item data alongside the visible
            // columns.
            SalesGrid._AddColumn("", "ItemID", 0, ColumnDataTypesEnum.intNumber, ColumnType.Text,
                    TextAlignment.Center, null, null, true, true, false, false);
            SalesGrid._AddColumn("Expirable", "Expirable", 0, ColumnDataTypesEnum.bit, ColumnType.ReadOnly,
                   TextAlignment.Center, null, null, true, false, false, false);

            // Per-unit price after the item discount: 100 at 10 percent gives 90.
            SalesGrid._AddCalculatedColumn("SealsPricseAfterDiscount", "SealsPricseAfterDiscount", "SalesPrice*(100-Discount)/100", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.Date,//Date read only
                       TextAlignment.Center, null, null, false, false);


            SalesGrid._AddColumn("WorkPacks", "WorkPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, true, false, false, false);
            SalesGrid._AddColumn("WorkUnits", "WorkUnits", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("ServiceItem", "ServiceItem", 0, ColumnDataTypesEnum.bit, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("Container", "Container", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("CostPrice", "CostPrice", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly,
                    TextAlignment.Center, null, null, false, false, false, false);

            SalesGrid._AddColumn("SerialID", "SerialID", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("SerialData", "SerialData", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("HasGuaranteeInformation", "HasGuaranteeInformation", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("TotalPacks", "TotalPacks", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("TotalUnits", "TotalUnits", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, false, false, false);

            SalesGrid._AddColumn("", "GTIN", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly,
                   TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddColumn("", "BN", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly,
                   TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddColumn("", "SN", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly,
                   TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddColumn("", "SupplierID", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddColumn("", "CategoryID", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddColumn("", "DepartmentID", 0, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid._AddColumn("", "OfferID", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly,
                     TextAlignment.Center, null, null, true, true, false, false);

            SalesGrid.MinRowHeight = 36;
            SalesGrid.RowHeight = double.NaN;
            // ResetTicket runs only after every column has been added to the grid.
            ResetTicket();
        }

        /// <summary>
        /// Loaded reads _Type, so the sales type must be set between construction and loading for
        /// this check to see it.
        /// </summary>
        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            // CafeFly users who prefer that screen get the window swapped out for a CafeFlyPOS on
            // the main canvas for sales. The early return skips all of the grid wiring below.
            if (Settings.CloudUserClaims.CafeFly && Settings.PreferCafeflyPOS && _Type == SalesTypeEnum.Sales)
            {
                (Application.Current.MainWindow as MainWindow)._MainCanvas.Children.Remove(this);
                Close();
                (Application.Current.MainWindow as MainWindow)._MainCanvas.Children.Add(new CafeFlyPOS());
                return;
            }

            // Handlers are attached on load rather than in the constructor, so a window swapped
            // out above never receives grid events.
            SalesGrid.OnUserPressEnter += SalesGrid_OnUserPressEnter;
            SalesGrid.OnRowValueChanged += SalesGrid_OnRowValueChanged;
            // Deleting a row recalculates with the default flag, so the discount on the total is
            // recomputed from the customer discount.
            SalesGrid.OnRowDeleted += () => Calculate();
            SalesGrid.OntextBoxMoving += SalesGrid_OntextBoxMoving;
            KeyDown += Pos_PreviewKeyDown;
            // If the item cache is not loaded, a message is shown with the argument 10 and the
            // window is closed.
            if (!ItemsLoader.IsLoaded)
            {
                msg.MessageBox("Items was not loaded yet, please check your net connection", 10);
                Close();
            }

            // BeginInvoke queues grid edit initialisation on the dispatcher instead of running it
            // inside this handler.
            Dispatcher.BeginInvoke(new Action(() => SalesGrid._InitializeEdit(null, false, false)));
        }

        /// <summary>
        /// All ticket totals are recomputed from scratch by summing the grid's calculated columns
        /// with DataTable.Compute. Calling it twice gives the same result unless the grid or the
        /// discount fields change in between.
        /// </summary>
        public void Calculate(bool RecalculateDiscountOnTotal = true)
        {
            _MaximumAllowedDiscount = SalesGrid._dataSource.Compute("Sum(MaximumAllowedDiscount)", "").ToDouble();
            _TotalNoDiscount = SalesGrid._dataSource.Compute("Sum(TotalNoDiscount)", "").ToDouble();
            _DiscountOnItems = SalesGrid._dataSource.Compute("Sum(DiscountOnItems)", "").ToDouble();
            // Offer figures sum only the rows whose OfferID is not the empty string.
            _OfferDiscount = SalesGrid._dataSource.Compute("Sum(DiscountOnItems)", "OfferID<>''").ToDouble();
            _OfferTotal = SalesGrid._dataSource.Compute("Sum(TotalNoDiscount)", "OfferID<>''").ToDouble();


            _SubTotal = SalesGrid._dataSource.Compute("Sum(Total)", "").ToDouble();
            SubTotalTextbox._Text = _SubTotal.ToString(IdeaSettings.NumberFormat);
            // Passing false keeps a _DiscountOnTotal set elsewhere. Otherwise the customer
            // discount applies only when no offer rows contribute a positive total. For example, a
            // subtotal of 225 with a 5 percent customer discount gives 11.25, and any positive
            // _OfferTotal gives 0.
            if (RecalculateDiscountOnTotal)
                _DiscountOnTotal = _SubTotal * (_OfferTotal > 0 ? 0 : _CustomerDiscount) / 100;
            DiscountTextbox._Text = _DiscountOnTotal.ToString(IdeaSettings.NumberFormat);
            // Home-delivery tickets with delivery VAT enabled add VAT on the delivery charge: a
            // charge of 20 at 14 percent adds 2.8. The delivery charge itself is not added to
            // _Total here.
            _VatTotal = SalesGrid._dataSource.Compute("Sum(TotalVat)", "").ToDouble() + (_CustomerType == CustomerType.HomeDelivery && Settings.DeliveryChargeEnableVat ? _DeliveryCharge * Vat.VatPercent / 100 : 0);
            VatTotalTextbox._Text = _VatTotal.ToString(IdeaSettings.NumberFormat);

            // Credit customers keep the unrounded total. Every other customer type is passed
            // through Fix with Settings.SalesTotalRounding. For example, 225 - 11.25 + 31.5 =
            // 245.25 before that step.
            if (_CustomerType == CustomerType.Credit)
                _Total = _SubTotal - _DiscountOnTotal + _VatTotal;
            else
                _Total = (_SubTotal - _DiscountOnTotal + _VatTotal).Fix(Settings.SalesTotalRounding);
            TotalTextbox._Text = _Total.ToString(IdeaSettings.NumberFormat);
        }

        /// <summary>
        /// Any cell change in a row triggers a full recalculation; the row ID itself is not used.
        /// </summary>
        private void SalesGrid_OnRowValueChanged(int rowID)
        {
            Calculate();
        }

        /// <summary>
        /// Writes one row's price, Vat and VatPercent cells from the given price and item. VAT is
        /// only non-zero when the item has VAT enabled and Vat.OnSales is on.
        /// </summary>
        internal void VatCalculation(int rowID, double salesPrice, ItemClass item)
        {
            double vat = 0;
            // In the Egypt branch the price already includes VAT, so VAT is extracted from it. At
            // 14 percent, 114 gives 114 / 1.14 = 100 without VAT, so the Vat cell gets 14 and the
            // calculated SalesPrice shows 100.
            if (Settings.Country == "Egypt")
            {
                if (item.IsVatEnabled && Vat.OnSales)
                {
                    double salesPriceNoVat = salesPrice / (1 + Vat.VatPercent / 100);
                    vat = salesPrice - salesPriceNoVat;
                }
                SalesGrid._SetCellValue(rowID, "SalesPriceWithVat", salesPrice.ToString(), false);
                SalesGrid._SetCellValue(rowID, "Vat", vat.ToString(), false);
            }
            else
            {
                if (item.IsVatEnabled && Vat.OnSales)
                {
                    // Outside Egypt, VAT is added on top of the price, so 100 at 14 percent gives
                    // 14 per pack.
                    vat = salesPrice * Vat.VatPercent / 100;
                }
                SalesGrid._SetCellValue(rowID, "SalesPrice", salesPrice.ToString(), false);
                // The Vat cell holds the per-pack VAT times the item's fractional quantity. For
                // example, 2 packs plus 3 units with Parts 6 give 2.5 × 14 = 35. The double cast
                // keeps Units / Parts from doing integer division.
                SalesGrid._SetCellValue(rowID, "Vat", ((item.Packs + item.Units / (double)item.Parts) * vat).ToString(), false);
            }
            // VatPercent is written as 0 when the item has no VAT or Vat.OnSales is off, which
            // makes the row's TotalVat column 0.
            SalesGrid._SetCellValue(rowID, "VatPercent", (item.IsVatEnabled && Vat.OnSales ? Vat.VatPercent : 0).ToString(), false);
        }
    }
}
