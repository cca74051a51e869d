/*
 * Shows a browsable list of point-of-sale tickets and, for the selected ticket, its items and
 * payment details, with reprinting, labels, returns and an e-invoice payload built from it. The
 * filter dialog leads to MonitorNew, which builds one SQL text (a union over every selected branch
 * in the normal case), keeps it in FullQuery with a "[0]" placeholder, and runs it with that
 * placeholder removed. bulk_Results fills TicketsGrid from the rows, collects the ticket IDs, then
 * runs a second query that loads their items into TicketItems and selects a row. getselected reads
 * TicketItems and the hidden grid columns to fill ItemsGrid and the payment panel. Scrolling near
 * the bottom reruns FullQuery with an ID limit in place of "[0]" and appends older tickets through
 * the same bulk_Results path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Privemex.Framework;


namespace Fly
{
    public partial class SalesMonitor : IdeaMdiChild
    {

        /// <summary>
        /// Set from the server result's LocalTime on each successful load; the receipt reprint uses
        /// it as "now" for its 24-hour check, so that check doesn't depend on the workstation
        /// clock.
        /// </summary>
        DateTime _localTime = DateTime.Now;
        /// <summary>
        /// Cached items per ticket ID, filled by the second query in bulk_Results and read by
        /// getselected and the dosing-label printer. MonitorNew clears it, but scroll paging only
        /// adds to it.
        /// </summary>
        readonly Dictionary<long, List<POSItems>> TicketItems = new Dictionary<long, List<POSItems>>();
        /// <summary>
        /// Comma-separated ticket IDs of the latest batch, with a trailing comma that is cut off
        /// before the IDs go into the items query's IN list.
        /// </summary>
        StringBuilder TicketIDs = new StringBuilder();
        /// <summary>
        /// Row limit used as TOP in each per-branch query, so a union over three branches can
        /// return up to 3000 rows. It is also compared with the grid row count to decide whether to
        /// reselect the first row.
        /// </summary>
        int MaxCount = 1000;
        /// <summary>
        /// Last query text, still holding the "[0]" marker so scroll paging can splice in an extra
        /// ID condition later.
        /// </summary>
        string FullQuery = "";
        /// <summary>
        /// Tells scroll paging whether to insert its condition with " And " (a WHERE already
        /// exists) or with " Where ".
        /// </summary>
        bool hasWhereClause = false;
        /// <summary>
        /// Public so a caller can turn off the filter dialog that Loaded would otherwise open, and
        /// run MonitorNew itself instead.
        /// </summary>
        public bool openFilter = true;
        /// <summary>
        /// Paging gate: cleared when a scroll page is requested and set again once a batch has been
        /// added to the grid. An empty page leaves it false, so no further pages are asked for.
        /// </summary>
        bool isOk = true;

        /// <summary>
        /// The numbers are compared directly with the CustomerType column in SQL (CustomerType =
        /// (int)SalesType). Wholesales is handled through its own flag column, and none adds no
        /// type filter.
        /// </summary>
        public enum SalesTypesEnum
        {
            none = 0,
            CashSales = 1,
            CreditSales = 2,
            HomeDeliverySales = 3,
            ExchangeFly = 9,
            Quotation = 8,
            Wholesales = 10
        }

        /// <summary>
        /// One grouped item line of a ticket, as loaded by the items query. Only Dosing raises
        /// PropertyChanged, so only edits to it reach bound views; the dosing window receives these
        /// same objects.
        /// </summary>
        public class POSItems : INotifyPropertyChanged
        {
            public string Name { get; set; }
            public double Packs { get; set; }
            public double Uints { get; set; }
            public double SalesPrice { get; set; }
            public double Parts { get; set; }
            public long TicketID { get; set; }
            public double Discount { get; set; }
            public double ExtraDiscount { get; set; }
            public double VatPercent { get; set; }
            public double LineVat { get; set; }
            private string _Dosing;
            public string Dosing
            {
                get { return _Dosing; }
                set
                {
                    _Dosing = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(Dosing)));
                }
            }
            public string ExpiryDate { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }


        /// <summary>
        /// Column creation order fixes the numeric indexes that bulk_Results writes
        /// (Row[0]..Row[18]) and getselected reads, so any column added or reordered here has to be
        /// matched there.
        /// </summary>
        public SalesMonitor()
            : base()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("salesMonitor"); // the customer option windows reuse this window, finding it by this title

            TicketsGrid._AddColumn("id", "TicketId", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            TicketsGrid._AddColumn("date", "Date", 85, ColumnDataTypesEnum.String, TextAlignment.Center);
            TicketsGrid._AddColumn("time", "Time", 60, ColumnDataTypesEnum.String, TextAlignment.Center);
            TicketsGrid._AddColumn("operation", "SalesType", 115, ColumnDataTypesEnum.String, TextAlignment.Center);

            // Both branches add SubTotal, Discount and Total, so the column indexes stay the same
            // whatever the user's rights; only the width and the payment panel's visibility
            // change.
            if (Users.CurrentUser.IsAdmin || Users.CurrentUser.SalesMonitorTotalsAreVisible)
            {
                TicketsGrid._AddColumn("value", "SubTotal", 65, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
                TicketsGrid._AddColumn("discount", "Discount", 50, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
                TicketsGrid._AddColumn("afterDiscount", "Total", 75, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
                PaymentPanel.Visibility = Visibility.Visible;
            }
            else
            {
                // Zero-width columns still carry the values that getselected reads back by name
                // for the detail panel.
                TicketsGrid._AddColumn("", "SubTotal", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
                TicketsGrid._AddColumn("", "Discount", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
                TicketsGrid._AddColumn("", "Total", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
                TicketsGridColumn.Width = new GridLength(355);
                PaymentPanel.Visibility = Visibility.Collapsed;
            }

            // These zero-width columns hold ticket values used only by the detail panel and the
            // buttons, read by header name through _GetCellValue.
            TicketsGrid._AddColumn("", "CustomerName", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            TicketsGrid._AddColumn("", "SoldBy", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            TicketsGrid._AddColumn("", "PaidByCustomer", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            TicketsGrid._AddColumn("", "Memo", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            TicketsGrid._AddColumn("", "xPaid", 0, ColumnDataTypesEnum.String, TextAlignment.Left);
            TicketsGrid._AddColumn("", "VatValue", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            TicketsGrid._AddColumn("", "CustomerType", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            TicketsGrid._AddColumn("", "PaidByVouchers", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            TicketsGrid._AddColumn("", "PaidUsingVouchers", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            TicketsGrid._AddColumn("", "PaymentByCardAmount", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            TicketsGrid._AddColumn("", "ETAXUUID", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            TicketsGrid._AddColumn("", "DeliveryCharge", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);

            // ItemsGrid columns are filled by index in getselected: 0 name, 1 price, 2 packs, 3
            // units, 4 discount, 5 line value, 6 quantity text, 7 VAT percent, 8 line VAT.
            ItemsGrid._AddColumn("itemName", "Name", 185, ColumnDataTypesEnum.String, TextAlignment.Left);
            ItemsGrid._AddColumn("salesPrice", "SalesPrice", 55, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("packs", "Packs", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("units", "Units", 45, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("discount", "Discount", 50, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("total", "SalesValue", 65, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("FullQnt", "FullQnt", 0, ColumnDataTypesEnum.String, TextAlignment.Center);   
            ItemsGrid._AddColumn("VatPercent", "VatPercent", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ItemsGrid._AddColumn("LineVat", "LineVat", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            // The filter dialog opens on load, not in the constructor, so that the window is in
            // place before the modal dialog shows.
            Loaded += (s, e) => { if (openFilter) OpenFilterWindow(); };
        }

        /// <summary>
        /// A zero ExchangeID, CustomerID, ItemID or SalesReturn means "no filter", as does -1 for
        /// SalesManPin and StoreID. The grids and the item cache are reset first, so each call
        /// starts a new view rather than adding to the old one.
        /// </summary>
        public void MonitorNew(SalesTypesEnum SalesType, long CustomerID, long ItemID, long ExchangeID = 0,
            float SalesReturn = 0, long SalesManPin = -1, long StoreID = -1)

        {
            try
            {
                ItemsGrid._ResetDataValues();
                TicketsGrid._ResetDataValues();
                TicketItems.Clear();

                // Each condition ends with " And " (five characters), which is trimmed once at the
                // end. For example, CustomerID 7 alone gives "CustomerID = 7 And ", which becomes
                // "Where CustomerID = 7".
                string where = "";
                if (ExchangeID != 0)
                    where = "ExchangeId=" + ExchangeID + " And ";
                if (CustomerID != 0)
                    where = where + "CustomerID = " + CustomerID + " And ";
                if (ItemID != 0)
                    where = where + "ItemId = " + ItemID + " And ";
                if (SalesReturn != 0)
                    where = where + "SalesReturn = " + SalesReturn + " And ";
                // Wholesale tickets are picked by their flag. Every other type except none also
                // needs Wholesales to be null, so wholesale tickets don't show up under cash or
                // credit.
                if (SalesType == SalesTypesEnum.Wholesales)
                {
                    where += "Wholesales = 1 And ";
                }
                else
                {
                    if (SalesType != SalesTypesEnum.none)
                    {
                        where = where + "CustomerType = " + (int)SalesType + " And Wholesales is null And ";
                    }
                }
                // The PinNumber column is qualified with POSTicketsX when an exchange is being
                // viewed and with POSTickets otherwise, matching the table each query reads.
                if (SalesManPin != -1)
                {
                    where = where + "PosTickets" + (ExchangeID != 0 ? "X" : "") + ".PinNumber = " + SalesManPin + " And ";
                }
                if (StoreID != -1)
                {
                    where = where + "PosTickets.StoreId = " + StoreID + " And ";
                }
                // Cuts the trailing " And " from the condition list, leaving an empty string when
                // no filter was given.
                if (where.Length > 0)
                    where = "Where " + where.Substring(0, where.Length - 5);

                // Computed before "[0]" is added, so it reflects only the filters built above.
                hasWhereClause = where.Length > 0;
                // Quotations are read from the POSTicketsX table without per-branch databases. Its
                // date and time columns are raw ztime values rather than formatted text.
                if (SalesType == SalesTypesEnum.Quotation)
                {
                    FullQuery = "select top " + MaxCount.ToString() +
                        " POSTicketsX.ID, ztime, ztime, CustomerType, SalesReturn, Total, IsNull(PosTicketsX.Discount, 0) , CustomerID, subCustomer, " +
                        "Name, 0, 0, 0, IsNull(xMemo, ''), 0, 0, WholeSales" +
                        " from" +
                        " (Cards Right Join POSTicketsX On Cards.ID = POSTicketsX.CustomerID) " + where +
                        "[0] order by POSTicketsX.ID DESC";
                }
                else
                    if (ExchangeID != 0)
                {
                    // With an item filter the ticket joins positemsX and is grouped by ticket, so
                    // a ticket that holds the item on several lines still appears once.
                    if (ItemID != 0)
                    {
                        // {1} is the translated "returnFrom" label and {2}{3} are the WHERE text
                        // and the "[0]" marker, which stays in FullQuery for paging.
                        FullQuery = String.Format("select DISTINCT top {0} POSTicketsX.ID, Convert(Varchar(10), ztime, 111), Convert(VarChar(5), ztime, 108), CustomerType, SalesReturn, Total, ISNULL(PosTicketsX.Discount, 0) " +
                            ", CustomerID, subCustomer, Name, 0, 0, 0, (Case When SalesReturn=2 AND ParentSalesID Is Not Null Then '{1}: '+Cast(ParentSalesID As Varchar) + ' - ' END) + xMemo xMemo, 0, 0, WholeSales from positemsX With (NOLOCK) inner join " +
                            "(Cards With (NOLOCK) Right Join POSTicketsX With (NOLOCK) On Cards.ID = POSTicketsX.CustomerID) " +
                            "on positemsX.TicketID = POSTicketsX.ID {2}{3} Group By POSTicketsX.ID, ztime, VatValue, CustomerType, " +
                            "SalesReturn, Total, ISNULL(PosTicketsX.Discount, 0), CustomerID, subCustomer, Cards.Name, " +
                            "xMemo, WholeSales Order by POSTicketsX.ID DESC",
                            MaxCount, TranslateExtension.Translate("returnFrom"), where, "[0]");
                    }
                    else
                    {
                        FullQuery = String.Format("select DISTINCT top {0} POSTicketsX.ID, Convert(Varchar(10), ztime, 111), Convert(VarChar(5), ztime, 108), CustomerType, SalesReturn, Total, ISNULL(PosTicketsX.Discount, 0) " +
                            ", CustomerID, subCustomer, Name, 0, 0, 0, (Case When SalesReturn=2 AND ParentSalesID Is Not Null Then '{1}: '+Cast(ParentSalesID As Varchar) + ' - ' END) + xMemo xMemo, 0, 0, WholeSales from " +
                            "(Cards With (NOLOCK) Right Join POSTicketsX With (NOLOCK) On Cards.ID = POSTicketsX.CustomerID) " +
                            "{2}{3} order by POSTicketsX.ID DESC",
                         MaxCount, TranslateExtension.Translate("returnFrom"), where, "[0]");
                    }
                }
                else
                {

                    // In the normal path one SELECT is built per selected branch and they are
                    // glued together with UNION ALL. Each branch's tables are reached through that
                    // branch's database name (item.Database + "..").
                    StringBuilder bigSQL = new StringBuilder();

                    foreach (var item in BranchesCombo._SelectedBranches)
                    {
                        if (bigSQL.Length > 0)
                            bigSQL.Append(" UNION ALL ");
                        if (ItemID != 0)
                        {
                            // Memo gets a prefix when a return (SalesReturn=2) has a parent sale:
                            // parent 512 gives "<returnFrom>: 512 - " followed by the memo.
                            // CustomerName comes from Cards for wholesale tickets and from
                            // Customers otherwise. zTime is exposed as Z1 for the outer ordering.
                            bigSQL.Append(String.Format("select DISTINCT top {0} POSTickets.ID, Convert(Varchar(10), ztime, 111) TicketDate, Convert(VarChar(5), ztime, 108) TicketTime" +
                                ", CustomerType, SalesReturn, SubTotal, PosTickets.Discount, Isnull(VatValue, 0) VatValue, Total, IsNull(PaidByCustomer, 0) PaidByCustomer, xPaid, CustomerID" +
                                ", SubCustomer.Name SubCust, Isnull(Case When WholeSales=1 Then C3.Name Else C2.Name End, '') CustomerName, IsNull(DiscountOnItems, 0) DiscountOnItems" +
                                ", Employees.Name, (Case When SalesReturn=2 AND ParentSalesID Is Not Null Then '{1}: '+Cast(ParentSalesID As Varchar) + ' - ' + xMemo ELSE xMemo END) Memo" +
                                ", Isnull(ChargeValue, 0) ChargeValue, WholeSales, '{2}' BranchName, PaidByVouchers, PaidUsingVouchers, PaymentByCardAmount, ETAXUUID, DeliveryChargeValue, zTime Z1 " +
                                "From Customers SubCustomer Right Join (Cards C3 With (NOLOCK) Right Join (Employees With (NOLOCK) Right Join ({3}..Positems With (NOLOCK) inner join (Customers As C2 With (NOLOCK) " +
                                "Right Join {4}..POSTickets With (NOLOCK) On C2.ID = POSTickets.CustomerID) on PosItems.TicketID = POSTickets.ID) " +
                                "On Employees.ID=PosTickets.PinNumber) On C3.Id=PosTickets.CustomerID) On SubCustomer.ID=PosTickets.SubCustomerID {5}[0] " +
                                "Order by POSTickets.ID DESC", MaxCount, TranslateExtension.Translate("returnFrom"), item.BranchName, item.Database, item.Database, where));
                        }
                        else
                        {
                            bigSQL.Append(String.Format("select DISTINCT top {0} POSTickets.ID, Convert(Varchar(10), ztime, 111) TicketDate, Convert(VarChar(5), ztime, 108) TicketTime" +
                                ", CustomerType, SalesReturn, SubTotal, PosTickets.Discount, Isnull(VatValue, 0) VatValue, Total, IsNull(PaidByCustomer, 0) PaidByCustomer, xPaid, CustomerID" +
                                ", SubCustomer.Name SubCust, Isnull(Case When WholeSales=1 Then C3.Name Else C2.Name End, '') CustomerName, IsNull(DiscountOnItems, 0) DiscountOnItems" +
                                ", Employees.Name, (Case When SalesReturn=2 AND ParentSalesID Is Not Null Then '{1}: '+Cast(ParentSalesID As Varchar) + ' - ' + xMemo ELSE xMemo END) Memo" +
                                ", Isnull(ChargeValue, 0) ChargeValue, WholeSales, '{2}' BranchName, PaidByVouchers, PaidUsingVouchers, PaymentByCardAmount, ETAXUUID, DeliveryChargeValue, zTime Z1 from " +
                                "Customers SubCustomer Right Join (Cards C3 With (NOLOCK) Right Join (Employees With (NOLOCK) Right Join (Customers as C2 With (NOLOCK) Right Join {3}..POSTickets With (NOLOCK) On C2.ID = POSTickets.CustomerID) " +
                                "On Employees.ID=PosTickets.PinNumber) On C3.Id=PosTickets.CustomerID) On SubCustomer.ID=PosTickets.SubCustomerID {4}[0] order by POSTickets.ID DESC", MaxCount, TranslateExtension.Translate("returnFrom"), item.BranchName, item.Database, where));
                        }
                    }
                    // Wrapping the union lets the rows be ordered newest first across all branches
                    // by ztime (Z1), since each branch's own ORDER BY only sorts within that
                    // branch.
                    FullQuery = "Select Z.* From (" + bigSQL.ToString() + ") As Z ORDER BY Z.Z1 DESC";
                }

                // OpenConnection(true) is used only here; if the connection can't be opened the
                // monitor window closes, since it has nothing to show.
                IdeaBulkSql bulk = new IdeaBulkSql(false, false, false, "PosMonitor");
                if (bulk.OpenConnection(true))
                {
                    // The initial run drops the "[0]" marker; FullQuery itself keeps it for
                    // Head_ScrollChanged.
                    bulk.Get(FullQuery.Replace("[0]", ""));
                    // The handler is attached before Execute, and both the first load and scroll
                    // pages end up in bulk_Results.
                    bulk.Results += bulk_Results;
                    bulk.Execute();
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }


        }
        /// <summary>
        /// Turns a ticket result set into grid rows, then starts the items query for exactly those
        /// tickets. Grid work goes through the window's Dispatcher, since the result may arrive
        /// away from the UI thread.
        /// </summary>
        private void bulk_Results(object sender, ResultsEventArgs e)
        {
            try
            {
                if (e.Result.IsSuccessful)
                {
                    // Kept for the 24-hour reprint rule in Button_Click_2.
                    _localTime = e.Result.LocalTime;
                    // An empty first result closes the monitor and removes it from the main canvas
                    // before showing "noRecords". Scroll pages never get here with zero rows,
                    // because their own handler returns before calling this method.
                    if (e.Result.Gets[0].Table.Rows.Count == 0)
                    {
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            try
                            {
                                Close();
                                ((Application.Current.MainWindow as IdeaMdiParent)._MainCanvas).Children.Remove(this);
                            }
                            catch
                            {
                            }
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("noRecords"), 10);
                        }, DispatcherPriority.Normal);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            DataTable Table = e.Result.Gets[0].Table;

                            // A fresh list per batch, so a scroll page's items query asks only for
                            // the tickets it just added.
                            TicketIDs = new StringBuilder();

                            for (int i = 0; i < Table.Rows.Count; i++)
                            {
                                // Table column positions follow the per-branch query's SELECT
                                // order: 0 ID, 1 date, 2 time, 3 CustomerType, 4 SalesReturn, 5
                                // SubTotal, 6 Discount, 7 VatValue, 8 Total, 9 PaidByCustomer, 10
                                // xPaid, 13 CustomerName, 15 employee name, 16 Memo.
                                DataRow Row = TicketsGrid._DataSource.NewRow();
                                Row[0] = Table.Rows[i][0];
                                TicketIDs.Append(Table.Rows[i][0]?.ToString() + ",");
                                Row[1] = Table.Rows[i][1].ToString();
                                Row[2] = Table.Rows[i][2].ToString();
                                // SalesReturn 1 is shown as a sale and any other value as a
                                // return. The translated name of the ticket's CustomerType is then
                                // appended, unless the WholeSales flag replaces the whole text.
                                string SalesType = (int.Parse(Table.Rows[i][4].ToString()) == 1 ? TranslateExtension.Translate("sales") + " " : TranslateExtension.Translate("returns") + " ");
                                int customerType = int.Parse(Table.Rows[i][3].ToString());
                                if (Table.Rows[i]["WholeSales"].ToBool())
                                    SalesType = TranslateExtension.Translate("wholeSales");
                                else
                                    SalesType += TranslateExtension.Translate(((CustomerType)customerType).ToString());
                                if (Table.Rows[i][17].ToString() == "True")
                                    SalesType = "مبيعات جملة";
                                Row[3] =  SalesType;
                                // When SubTotal comes back empty it is rebuilt as Total minus
                                // Discount. For example, Total 90 and Discount 10 give 80.
                                Row[4] = double.Parse(Table.Rows[i][5].ToString().Length == 0 ? (Table.Rows[i][8].ToDouble() - Table.Rows[i][6].ToDouble()).ToString() : Table.Rows[i][5].ToString());
                                Row[5] = double.Parse(Table.Rows[i][6].ToString());
                                Row[6] = double.Parse(Table.Rows[i][8].ToString());
                                // A sub-customer name is joined to the main name as "Main - Sub"
                                // when one exists.
                                string CardName = Table.Rows[i][13].ToString();
                                if (Table.Rows[i]["SubCust"].ToString().Length > 0)
                                    CardName += " - " + Table.Rows[i]["SubCust"].ToString();
                                Row[7] = CardName;
                                Row[8] = Table.Rows[i][15].ToString();
                                Row[9] = Table.Rows[i][9].ToString();
                                Row[10] = Table.Rows[i][16].ToString();
                                Row[11] = Table.Rows[i][10].ToString();
                                Row[12] = Table.Rows[i][7].ToString();
                                Row[13] = Table.Rows[i][3].ToString();
                                Row[14] = Table.Rows[i]["PaidByVouchers"].ToString();
                                Row[15] = Table.Rows[i]["PaidUsingVouchers"].ToString();
                                Row[16] = Table.Rows[i]["PaymentByCardAmount"].ToString();
                                Row[17] = Table.Rows[i]["ETAXUUID"].ToString();
                                Row[18] = Table.Rows[i]["DeliveryChargeValue"].ToDouble();

                                TicketsGrid._DataSource.Rows.Add(Row);
                            }
                            // Reopens the paging gate that Head_ScrollChanged closed before
                            // requesting this batch.
                            isOk = true;
                            if (Table.Rows.Count > 0)
                            {
                                // "105,104,103," is trimmed to "105,104,103" for the IN list. The
                                // same ID list is sent to every selected branch's PosItems table.
                                string ticketIds = TicketIDs.ToString();
                                StringBuilder bigSQL = new StringBuilder();

                                foreach (var item in BranchesCombo._SelectedBranches)
                                {
                                    if (bigSQL.Length > 0)
                                        bigSQL.Append(" UNION ALL ");
                                    // Lines are summed per name, price, parts, ticket, discount,
                                    // extra discount and VAT, so repeated scans of the same item
                                    // show as one line. IsContent = 0 leaves out rows flagged as
                                    // contents. Parts falls back to the item's own Parts when the
                                    // line has none.
                                    bigSQL.Append("Select name, sum(packs) Packs, sum(units) Units, Positems.SalesPrice, Isnull(PosItems.parts, Items.Parts) Parts, TicketID TicketID, Positems.Discount Discount, ISNULL(Positems.ExtraDiscount, 0) ExtraDiscount, " +
                                        "Isnull(VatPercent, 0) VatPrcent, Max(ExpDate) ExpDate From Items With (NOLOCK) inner join " + item.Database + "..Positems With (NOLOCK) on Positems.ItemID=Items.ID Where ticketID IN (" + ticketIds.Substring(0, ticketIds.Length - 1) + ") And IsContent = 0 " +
                                        "Group by name, positems.SalesPrice, PosItems.parts, Items.Parts, TicketID, Positems.Discount, Positems.ExtraDiscount, VatPercent");
                                }
                                // Ordering by TicketID keeps each ticket's lines together, though
                                // the dictionary below groups them anyway.
                                string fullQuery2 = "Select Z.* From (" + bigSQL.ToString() + ") As Z Order By Z.TicketID DESC";
                                IdeaBulkSql itemsBulk = new IdeaBulkSql(false, false, false, "PosMonitor-Items");
                                if (itemsBulk.OpenConnection(false))
                                {
                                    itemsBulk.Get(fullQuery2);
                                    // Runs when the items arrive: it fills TicketItems, then moves
                                    // to the UI thread to focus the grid and show the selected
                                    // ticket's lines.
                                    itemsBulk.Results += delegate (object s, ResultsEventArgs e2)
                                    {
                                        if (e2.Result.IsSuccessful == false)
                                        {
                                            new Privemex.Framework.IdeaMessage().MessageBox(TranslateExtension.Translate("errorLoading"), 10);
                                        }
                                        else
                                        {
                                            DataTable Table2 = e2.Result.Gets[0].Table;

                                            // Values are read by position: 0 name, 1 packs, 2
                                            // units, 3 price, 4 parts, 5 ticket, 6 discount, 7
                                            // extra discount, 8 VAT percent. ExpDate is read by
                                            // name.
                                            for (int i = 0; i < Table2.Rows.Count; i++)
                                            {
                                                POSItems posItem = new POSItems();
                                                posItem.Name = Table2.Rows[i][0].ToString();
                                                posItem.Packs = double.Parse(Table2.Rows[i][1].ToString());
                                                posItem.Uints = double.Parse(Table2.Rows[i][2].ToString());
                                                posItem.SalesPrice = double.Parse(Table2.Rows[i][3].ToString());
                                                posItem.Parts = double.Parse(Table2.Rows[i][4].ToString());
                                                posItem.TicketID = long.Parse(Table2.Rows[i][5].ToString());
                                                posItem.Discount = double.Parse(Table2.Rows[i][6].ToString());
                                                posItem.ExtraDiscount = double.Parse(Table2.Rows[i][7].ToString());
                                                posItem.VatPercent = double.Parse(Table2.Rows[i][8].ToString());
                                                // VAT per line is the quantity in packs times price
                                                // times percent, with no discount applied. For
                                                // example, 2 packs and 5 of 10 parts at price 50
                                                // with 14% gives 2.5 × 7 = 17.5.
                                                posItem.LineVat = (posItem.Packs + (posItem.Uints / posItem.Parts)) * (Table2.Rows[i][3].ToString().ToDouble() * Table2.Rows[i][8].ToString().ToDouble() / 100);
                                                // Only year and month of the latest expiry in the
                                                // group are kept; a null ExpDate gives an empty
                                                // string.
                                                posItem.ExpiryDate = Table2.Rows[i]["ExpDate"].ToString().Length > 0 ? DateTime.Parse(Table2.Rows[i]["ExpDate"].ToString()).ToString("yyyy/MM") : "";
                                                // Creates the ticket's list the first time it is
                                                // seen, then appends the line.
                                                if (TicketItems.ContainsKey(posItem.TicketID))
                                                {
                                                    TicketItems[posItem.TicketID].Add(posItem);
                                                }
                                                else
                                                {
                                                    TicketItems.Add(posItem.TicketID, new List<POSItems>());
                                                    TicketItems[posItem.TicketID].Add(posItem);
                                                }
                                            }
                                            Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                TicketsGrid.Focus();
                                                // The first row is selected only while the grid
                                                // holds no more than MaxCount rows. After a scroll
                                                // page pushes it past 1000, the user's current
                                                // selection is left alone.
                                                if (MaxCount >= TicketsGrid._Rows)
                                                    TicketsGrid._SelectedRow=0;
                                                getselected();
                                            }));
                                        }
                                    };
                                }
                                itemsBulk.Execute();
                            }

                        }));

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Requests the next older page when the list is scrolled past 90% of its height; for an
        /// extent of 1000 that means an offset above 900.
        /// </summary>
        private void Head_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (isOk == false)
                return;
            if (e.VerticalOffset > e.ExtentHeight - (e.ExtentHeight / 10))
            {
                IdeaBulkSql bulk = new IdeaBulkSql(false, false, false, "PosMonitor-Scroll");
                // The smallest TicketId in the grid is the bound for the next page, so the page
                // holds tickets with lower IDs only.
                var min = TicketsGrid._DataSource.Compute("min([TicketId])", "");
                // Paging stops once the lowest loaded ticket ID is 500 or less.
                if (int.Parse(min.ToString()) <= 500)
                    return;
                if (bulk.OpenConnection(false))
                {
                    // Swaps "[0]" for the ID condition, joined with And or Where depending on
                    // whether filters already produced a WHERE clause.
                    string fullQuery2 = hasWhereClause ? FullQuery.Replace("[0]", " And POSTickets.ID < " + min) : FullQuery.Replace("[0]", " Where POSTickets.ID < " + min);
                    bulk.Get(fullQuery2);
                    // An empty successful page returns here and never reaches bulk_Results, so the
                    // window isn't closed and isOk stays false, which stops any further paging.
                    bulk.Results += (s2, e2) => { if (e2.Result.IsSuccessful && e2.Result.Gets[0].Table.Rows.Count == 0) return; bulk_Results(s2, e2); };
                    // Closed before Execute so that scroll events fired while the page loads don't
                    // start duplicate requests.
                    isOk = false;
                    bulk.Execute();
                }
            }
        }

        private void Head_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            getselected();
        }
        /// <summary>
        /// Fills ItemsGrid and the detail text boxes from the selected ticket row and the cached
        /// items. It does nothing while nothing is selected.
        /// </summary>
        private void getselected()
        {
            if (TicketsGrid.SelectedIndex > -1 && TicketsGrid.SelectedItem != null)
            {
                long TicketID = long.Parse(((DataRowView)TicketsGrid.SelectedItem)[0].ToString());
                // Items are rebuilt only when the ticket's lines are already cached. Until then
                // ItemsGrid keeps its previous contents, and the detail boxes below are still
                // refreshed.
                if (TicketItems.ContainsKey(TicketID))
                {
                    ItemsGrid._ResetDataValues();
                    foreach (POSItems item in TicketItems[TicketID])
                    {
                        DataRow Row = ItemsGrid._DataSource.NewRow();
                        Row[0] = item.Name;
                        Row[1] = item.SalesPrice;
                        Row[2] = item.Packs;
                        Row[3] = item.Uints;
                        Row[4] = item.Discount;
                        // Line value is quantity times price, reduced by the discount and then by
                        // the extra discount. For example, 2.5 packs at 40 with 10% and 5% gives
                        // 100 × 0.9 × 0.95 = 85.5.
                        Row[5] = (item.Packs + (item.Uints / item.Parts)) * item.SalesPrice * (100 - item.Discount) / 100 * (100 - item.ExtraDiscount) / 100;
                        // Quantity text shows "packs:units" when loose units exist, such as "2:5",
                        // and just the packs otherwise.
                        Row[6] = item.Uints > 0 ? item.Packs + ":" + item.Uints : item.Packs.ToString();
                        Row[7] = item.VatPercent;
                        Row[8] = item.LineVat;
                        ItemsGrid._DataSource.Rows.Add(Row);
                    }
                }
                this.CustomerNameText._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "CustomerName");
                this.SoldByText._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "SoldBy");
                this.Memo.Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "Memo");
                this.SubTotalTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "SubTotal").ToDouble().ToString(IdeaSettings.NumberFormat);
                this.DiscountTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "Discount").ToDouble().ToString(IdeaSettings.NumberFormat);
                this.VatTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "VatValue").ToDouble().ToString(IdeaSettings.NumberFormat);
                this.TotalTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "Total").ToDouble().ToString(IdeaSettings.NumberFormat);
                // The delivery charge box is shown only when the charge is non-zero; otherwise it
                // is reset to "0.00" and hidden.
                double deliveryCharge = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "DeliveryCharge").ToDouble();
                if (deliveryCharge != 0)
                {
                    this.DeliveryChargeTextbox._Text = deliveryCharge.ToString(IdeaSettings.NumberFormat);
                    this.DeliveryChargeTextbox.Visibility = Visibility.Visible;
                }
                else
                {
                    this.DeliveryChargeTextbox._Text = "0.00";
                    this.DeliveryChargeTextbox.Visibility = Visibility.Collapsed;
                }
                this.RewardsUsedTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "PaidByVouchers").ToDouble().ToString(IdeaSettings.NumberFormat);
                this.PaymentByCardAmount._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "PaymentByCardAmount").ToDouble().ToString(IdeaSettings.NumberFormat);
                // The e-tax panel appears only for tickets that have an ETAXUUID.
                if (TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "ETAXUUID").Length > 0)
                {
                    ETaxPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    ETaxPanel.Visibility = Visibility.Collapsed;
                }
                // CustomerType 1 (the CashSales value) takes the tendered amount from xPaid; other
                // types use PaidByCustomer.
                if (TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "CustomerType").ToInt() == 1)
                {
                    this.TenderedTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "xPaid").ToDouble().ToString(IdeaSettings.NumberFormat);
                    // Change is tendered minus what is still owed after vouchers. For example,
                    // tendered 200, total 170 and vouchers 20 give 200 − 150 = 50.
                    this.ChangeTextbox._Text = (TenderedTextbox._Text.ToDouble() - (TotalTextbox._Text.ToDouble() - RewardsUsedTextbox._Text.ToDouble())).ToString(IdeaSettings.NumberFormat);
                }
                else
                {
                    this.TenderedTextbox._Text = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "PaidByCustomer").ToDouble().ToString(IdeaSettings.NumberFormat);
                    this.ChangeTextbox._Text = (TenderedTextbox._Text.ToDouble() - (TotalTextbox._Text.ToDouble() - RewardsUsedTextbox._Text.ToDouble())).ToString(IdeaSettings.NumberFormat);
                }
            }
        }
        /// <summary>
        /// Builds a modal filter dialog in code, then calls MonitorNew with the options chosen. It
        /// is opened on load, by the options button and after every branch selection.
        /// </summary>
        private async void OpenFilterWindow()
        {
            IdeaWindow win = new IdeaWindow();
            win.Title = TranslateExtension.Translate("posMonitorOptions");
            win.Width = 300;
            win.SizeToContent = SizeToContent.Height;
            StackPanel Filters = new StackPanel();

            // All radio buttons share group "r", so exactly one mode is checked, starting with
            // "all sales".
            RadioButton MonitorAllSelector = new RadioButton() { GroupName = "r", Content = "متابعه كل المبيعات", IsChecked = true, };
            MonitorAllSelector.Margin = new Thickness(0, 0, 0, 5);
            Filters.Children.Add(MonitorAllSelector);

            RadioButton CashSelector = new RadioButton() { GroupName = "r", Content = "متابعه المبيعات النقديه " };
            CashSelector.Margin = new Thickness(0, 0, 0, 5);
            Filters.Children.Add(CashSelector);

            RadioButton CreditSelector = new RadioButton() { GroupName = "r", Content = "متابعه المبيعات الأجله " };
            CreditSelector.Margin = new Thickness(0, 0, 0, 5);
            Filters.Children.Add(CreditSelector);

            RadioButton WholesalesSelector = new RadioButton() { GroupName = "r", Content = "متابعه المبيعات الجملة " };
            WholesalesSelector.Margin = new Thickness(0, 0, 0, 5);
            Filters.Children.Add(WholesalesSelector);

            RadioButton DeliverySelector = new RadioButton() { GroupName = "r", Content = "متابعه مبيعات توصيل الطلبات " };
            DeliverySelector.Margin = new Thickness(0, 0, 0, 25);
            Filters.Children.Add(DeliverySelector);

            // Shared by both customer radio buttons, so the customer picked last is the one used.
            int CustomerID = 0;
            RadioButton TrackdCustomerSelector = new RadioButton() { GroupName = "r", Content = "متابعه مبيعات عميل أجل " };
            TrackdCustomerSelector.Margin = new Thickness(0, 0, 0, 5);
            Filters.Children.Add(TrackdCustomerSelector);
            // Checking this option opens a credit-customer picker at once. Cancelling (result 0)
            // unchecks it, so a customer mode never runs without a customer.
            TrackdCustomerSelector.Checked += (e, x) =>
            {
                int result = 0;
                string recordData = "";
                IdeaMessage msg = new IdeaMessage();
                msg.Selector(IdeaSettings.MasterDataSource, "CreditCustomers2", out result, out recordData);
                CustomerID = result;
                if (result == 0)
                    TrackdCustomerSelector.IsChecked = false;
            };

            RadioButton TrackdCustomerDeliverySelector = new RadioButton() { GroupName = "r", Content = "متابعه مبيعات عميل توصيل طلبات " };
            TrackdCustomerDeliverySelector.Margin = new Thickness(0, 0, 0, 5);
            Filters.Children.Add(TrackdCustomerDeliverySelector);
            TrackdCustomerDeliverySelector.Checked += (e, x) =>
            {
                int result = 0;
                string recordData = "";
                IdeaMessage msg = new IdeaMessage();
                msg.Selector(IdeaSettings.MasterDataSource, "Customers", out result, out recordData);
                CustomerID = result;
                if (result == 0)
                    TrackdCustomerDeliverySelector.IsChecked = false;
            };

            // Zero means no item filter. It is set by the picker and reset when the box is
            // unchecked.
            int ItemID = 0;
            CheckBox TrackOneItemsSales = new CheckBox() { Content = "متابعه مبيعات صنف" };
            TrackOneItemsSales.Margin = new Thickness(0, 30, 0, 5);
            Filters.Children.Add(TrackOneItemsSales);
            TextBlock itemName = new TextBlock();
            itemName.Visibility = Visibility.Collapsed;
            itemName.Margin = new Thickness(20, 0, 0, 0);
            Filters.Children.Add(itemName);
            // The item search opens as soon as the box is checked. With no selection the box is
            // unchecked again; otherwise the chosen name is shown under it.
            TrackOneItemsSales.Checked += (s1, e1) =>
            {
                IdeaSearchControle search = new IdeaSearchControle();
                search.ShowDialog();
                ItemID = search._SelectedID;
                if (ItemID == 0)
                    TrackOneItemsSales.IsChecked = false;
                else
                {
                    itemName.Text = search._SelectedName;
                    itemName.Visibility = Visibility.Visible;
                }
            };
            TrackOneItemsSales.Unchecked += (s1, e1) =>
            {
                ItemID = 0;
                itemName.Text = "";
                itemName.Visibility = Visibility.Collapsed;
            };

            // Set only by the exit button. Closing the dialog in any other way still runs the
            // query with the current choices.
            bool exit = false;

            WrapPanel wp = new WrapPanel() { Margin = new Thickness(0, 25, 0, 0) };

            Button OkBT = new Button() { Content = TranslateExtension.Translate("salesMonitor"), Margin = new Thickness(0), Width = 120, Height = 60, IsDefault = true };
            OkBT.Click += (e, s) => { win.Close(); };
            Button CancelBT = new Button() { Content = TranslateExtension.Translate("exit"), Margin = new Thickness(5, 0, 0, 0), Width = 90, Height = 60, IsCancel = true };
            // Exit closes both the dialog and the monitor window.
            CancelBT.Click += (e, s) => { exit = true; win.Close(); Close(); };
            wp.Children.Add(OkBT);
            wp.Children.Add(CancelBT);

            Filters.Children.Add(wp);

            win.Content = Filters;

            MonitorAllSelector.Focus();
            win.ShowInTaskbar = false;
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();

            // Code after ShowDialog runs only once the modal dialog has closed.
            if (exit) return;
            // The options button stays disabled for three seconds after a query starts, which
            // Options_Click also checks. The helper task is started without being awaited, so the
            // query goes ahead at once.
            OptionsButton.IsEnabled = false;
            async Task EnableOptionsButtonLater()
            {
                await Task.Delay(3000);
                OptionsButton.IsEnabled = true;
            }
            EnableOptionsButtonLater();

            // Customer modes pass SalesTypesEnum.none, so the only filter is the chosen customer
            // plus any item.
            if (MonitorAllSelector.IsChecked == true)
                MonitorNew(SalesTypesEnum.none, 0, ItemID);
            else if (WholesalesSelector.IsChecked == true)
                MonitorNew(SalesTypesEnum.Wholesales, 0, ItemID);
            else if (CashSelector.IsChecked == true)
                MonitorNew(SalesTypesEnum.CashSales, 0, ItemID);
            else if (CreditSelector.IsChecked == true)
                MonitorNew(SalesTypesEnum.CreditSales, 0, ItemID);
            else if (DeliverySelector.IsChecked == true)
                MonitorNew(SalesTypesEnum.HomeDeliverySales, 0, ItemID);
            else if (TrackdCustomerSelector.IsChecked == true || TrackdCustomerDeliverySelector.IsChecked == true)
                MonitorNew(SalesTypesEnum.none, CustomerID, ItemID);
        }

        /// <summary>
        /// Returns while the button is in its three-second disabled period.
        /// </summary>
        private void Options_Click(object sender, RoutedEventArgs e)
        {
            if (OptionsButton.IsEnabled == false)
                return;
            OpenFilterWindow();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reprints the selected ticket's receipt. A ticket older than 24 hours needs admin rights
        /// or the matching permission.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (TicketsGrid.SelectedIndex > -1 && TicketsGrid.SelectedItem != null)
            {
                // Time has only hours and minutes, so ":59" takes the ticket to the end of its
                // minute. A ticket stamped 25 hours before _localTime is blocked for users without
                // either right.
                if (_localTime.Subtract(DateTime.Parse(TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "Date") + " " + TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "Time") + ":59")).TotalHours > 24 && Users.CurrentUser.IsAdmin == false && Users.CurrentUser.CanPrintSalesReceiptAfter24Hours == false)
                {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeededToPrintReceiptAfter24H"), 10);
                    return;
                }

                // Uses the first selected branch's login name for the print, together with the
                // server time from the last load.
                Printing.SalesReceipt(TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, 0).ToLong(), Settings.SalesReceiptTemplate, BranchesCombo._SelectedBranches[0].LoginName, _localTime);
                // When the e-receipt claim is on, the ticket is flagged ReceiptMust=1, but only if
                // it already has a ReceiptUUID.
                if (Settings.CloudUserClaims.EReceiptEG)
                {
                    var bulk = new IdeaBulkSql(false, false);
                    bulk.Exec("UPDATE PosTickets SET ReceiptMust=1 WHERE ID=" + TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, 0).ToLong() + " AND Len(ReceiptUUID)>0");
                    bulk.Execute();
                }
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

        }




        /// <summary>
        /// Sends the selected ticket's cached items to the dosing window. The objects added are the
        /// same POSItems instances, so Dosing edits made there stay on the cached items.
        /// </summary>
        private void printPatientInstructionsLabels_Click(object sender, RoutedEventArgs e)
        {
            if (TicketsGrid.SelectedIndex > -1 && TicketsGrid.SelectedItem != null)
            {
                long TicketID = long.Parse(((DataRowView)TicketsGrid.SelectedItem)[0].ToString());
                if (TicketItems.ContainsKey(TicketID))
                {
                    DosingPrintWindow dosingWindow = new DosingPrintWindow();
                    dosingWindow.Items = new ObservableCollection<POSItems>();
                    foreach (var item in TicketItems[TicketID])
                    {
                        dosingWindow.Items.Add(item);
                    }
                    dosingWindow.ShowDialog();
                }
            }
            else
            {
                new Privemex.Framework.IdeaMessage().MessageBox("من فضلك قم باختيار فاتوره", 10);
            }
        }

        /// <summary>
        /// Prints the full invoice for the selected row's ticket ID through the first selected
        /// branch's login name.
        /// </summary>
        private void PrintFullInvoice_Click(object sender, RoutedEventArgs e)
        {

            int id= TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, 0).ToInt();
            Printing.SalesInvoice(Settings.SalesInvoiceTemplate, id, BranchesCombo._SelectedBranches[0].LoginName);
        }

        /// <summary>
        /// Each branch selection reopens the filter dialog through the Dispatcher, so the tickets
        /// are reloaded for the new branches.
        /// </summary>
        private void BranchesCombo__OnAfterSelect()
        {
            Engines.InvokeIfRequired(Dispatcher, () =>
            {
                OpenFilterWindow();
            }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// Builds an e-invoice JSON text for one ticket from its PosTickets row and its PosItems.
        /// invoice is assigned only inside the Results handler and is returned at the end of the
        /// method.
        /// </summary>
        string GetInvoiceJson(long ticketID)
        {
            string invoice = "";
            IdeaMessage msg = new IdeaMessage();
            IdeaBulkSql bulk = new IdeaBulkSql(true, false);
            if (bulk.OpenConnection(false))
            {
                // The ETAXUUID Is Null condition makes an already-signed ticket return no rows,
                // which the handler reports as "Already Signed".
                bulk.Get($"SELECT Collected, CustomerID, CustomerType, Discount, id, MachineName, PaidByCustomer, SalesRepID, SalesReturn, subCustomer, Total, ztime, zEndTime, xPaid, ChargePercent, ChargeValue, DiscountOnItems, SubCustomerX, PinNumber, NewBalance, xMemo, SalesTax, InvoiceCode, InvoiceDate, SalesRepIDW, MethodOfPaymentID, PricingTypeID, StoreID, Taxable, SalesTaxValue, SubTotal, ServiceCharge, Table_ID, WaiterId, NumberOfPersons, ApplyMinimumCharge, CollectedX, PrintedOnce, DeliveryBoyId, ReopenCount, DateModified, DiscountPercent, VatValue, WholeSales, Guid, DineInServiceChargePercent, DeliveryChargeValue, IsDispatched, IsTransfered, Redeemed, RedemptionVoucherId, PaidUsingVouchers, PaidByVouchers, ShiftID, ParentSalesID, ReturnedIDs, PaymentByCardAmount FROM PosTickets Where ID={ticketID} AND ETAXUUID Is Null");
                bulk.Get($"SELECT ExpDate, id, IsContent, ItemID, Packs, SalesPrice, TicketID, Units, Cost, Discount, ExtraDiscount, Tax, SerialNumberID, HasGuaranteeInfo, LineMemo, NewPacks, NewUnits, CardID, StoreID, StoreNewPacks, StoreNewUnits, SalesTaxPerPiece, Bonus, ReopenCode, DateModified, VatPercent, Parts, ReturnedQnt FROM PosItems Where TicketID={ticketID}");
                bulk.Results += (s1, e1) =>
                {
                    if (!e1.Result.IsSuccessful)
                        return;
                    if (e1.Result.Gets[0].Table.Rows.Count == 0)
                        Engines.InvokeIfRequired(Dispatcher, () => msg.MessageBox("Already Signed", 10), DispatcherPriority.Normal);
                    else
                    {
                        DataRow PosTicketsRow = e1.Result.Gets[0].Table.Rows[0];
                        // Stops with a message when the ticket's customer isn't found, since the
                        // receiver name comes from it.
                        if (!Customers.TryGetCustomer(PosTicketsRow["CustomerID"].ToInt(), out Customers.CustomerClass Customer))
                        {
                            Engines.InvokeIfRequired(Dispatcher, () => msg.MessageBox(TranslateExtension.Translate("customerNotFound"), 10), DispatcherPriority.Normal);
                            return;
                        }
                        // Issue time is converted to UTC and formatted with a trailing Z.
                        string dateTimeIssued = DateTime.Parse(PosTicketsRow["ztime"].ToString()).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                        // Issuer fields come from Settings and the receiver name from the customer
                        // record. The text stays open at "invoiceLines": [ so the loop can append
                        // lines.
                        invoice = $"{{\"issuer\": {{\"address\": {{\"branchID\": \"0\",\"country\": \"{Settings.FirmCountry}\",\"governate\": \"{Settings.FirmGovernate}\",\"regionCity\": \"{Settings.FirmCity}\",\"street\": \"{Settings.FirmStreetName}\",\"buildingNumber\": \"{Settings.FirmBuildingNumber}\",\"postalCode\": \"{Settings.FirmPostalCode}\",\"floor\": \"{Settings.FirmFloor}\",\"room\": \"{Settings.FirmRoomNumber}\",\"landmark\": \"_\",\"additionalInformation\": \"\"}},\"type\": \"B\",\"id\": \"{Settings.TaxRegistrationNumber}\",\"name\": \"{Settings.FirmName}\"}},\"receiver\": {{\"address\": {{\"country\": \"EG\",\"governate\": \"Alex\",\"regionCity\": \"Alex\",\"street\": \"xxx\",\"buildingNumber\": \"1\",\"postalCode\": \"\",\"floor\": \"1\",\"room\": \"1\",\"landmark\": \"\",\"additionalInformation\": \"\"}},\"type\": \"P\",\"id\": \"\",\"name\": \"{Customer.Name}\"}},\"documentType\": \"i\",\"documentTypeVersion\": \"0.9\",\"dateTimeIssued\": \"{dateTimeIssued}\",\"taxpayerActivityCode\": \"{Settings.TaxActivityCode}\",\"internalID\": \"{PosTicketsRow["ID"]}\",\"purchaseOrderReference\": \"\",\"purchaseOrderDescription\": \"\",\"salesOrderReference\": \"\",\"salesOrderDescription\": \"\",\"proformaInvoiceNumber\": \"\",\"payment\": {{\"bankName\": \"\",\"bankAddress\": \"\",\"bankAccountNo\": \"\",\"bankAccountIBAN\": \"\",\"swiftCode\": \"\",\"terms\": \"\"}},\"delivery\": {{\"approach\": \"\",\"packaging\": \"\",\"dateValidity\": \"\",\"exportPort\": \"\",\"countryOfOrigin\": \"EG\",\"grossWeight\": 0.0,\"netWeight\": 0.0,\"terms\": \"\"}},\"invoiceLines\": [";
                        double totalSalesAmount = 0;
                        double totalDiscountAmount = 0;
                        // A missing item clears the invoice and leaves the handler, so a partial
                        // document is never kept.
                        foreach (DataRow TicketRow in e1.Result.Gets[1].Table.Rows)
                        {
                            if (!ItemsLoader.TryGetItem(TicketRow["ItemID"].ToString(), false, out ItemClass Item))
                            {
                                Engines.InvokeIfRequired(Dispatcher, () => msg.MessageBox($"{TranslateExtension.Translate("itemNotFound")}\nID:{TicketRow["ItemID"]}", 10), DispatcherPriority.Normal);
                                invoice = "";
                                return;
                            }
                            // Line quantity is packs plus units over parts, times the sales price.
                            // For example, 3 packs and 6 of 12 parts at 20 gives 70.
                            double total = (TicketRow["Packs"].ToDouble() + TicketRow["Units"].ToDouble() / TicketRow["Parts"].ToDouble()) * TicketRow["Salesprice"].ToDouble();
                            // Discount is a percentage of the line total, so 10% of 70 gives 7 and
                            // a net of 63.
                            double discount = total * TicketRow["Discount"].ToDouble() / 100;
                            totalSalesAmount += total;
                            totalDiscountAmount += discount;
                            string invoiceLine = $"{{\"internalCode\": \"{Item.ID}\", \"description\": \"{Item.Name}\", \"itemType\": \"GS1\", \"itemCode\": \"{Item.ETaxBrickCode}\"," +
                                $"\"unitType\": \"EA\", \"quantity\": {TicketRow["Packs"].ToDouble() + TicketRow["Units"].ToDouble() / TicketRow["Parts"].ToDouble()}," +
                                $"\"unitValue\": {{ \"currencySold\": \"EGP\", \"amountSold\": 0.0, \"currencyExchangeRate\": 0.0, \"amountEGP\": { TicketRow["SalesPrice"].ToDouble() } }}," +
                                $"\"salesTotal\": {total}, \"valueDifference\": 0.0,\"totalTaxableFees\": 0.0, \"discount\": {{ \"rate\": { TicketRow["Discount"].ToDouble().ToString("0.00") }, \"amount\": {discount.ToString("0.00")} }}," +
                                $"\"netTotal\": {(total - discount).ToString("0.00")}, \"itemsDiscount\": 0.0, \"taxableItems\": [ {{ \"taxType\": \"T1\", \"subType\": \"V003\", \"rate\": 0.0, \"amount\": 0.0 }}]," +
                                $"\"total\":{(total - discount).ToString("0.00")}}},";
                            invoice += invoiceLine;
                        }
                        // Removes the comma that follows the last line before the array is closed.
                        invoice = invoice.Substring(0, invoice.Length - 1);
                        // The total is sales minus line discounts minus the ticket-level Discount,
                        // which is also reported as extraDiscountAmount. Tax comes straight from
                        // the ticket's VatValue.
                        invoice += $"],\"totalSalesAmount\": {totalSalesAmount},\"totalDiscountAmount\": {totalDiscountAmount},\"netAmount\": {(totalSalesAmount - totalDiscountAmount)},\"taxTotals\": [{{\"taxType\": \"T1\",\"amount\": {PosTicketsRow["VatValue"]}}}],\"extraDiscountAmount\": {PosTicketsRow["Discount"]},\"totalItemsDiscountAmount\": 0.0,\"totalAmount\": {(totalSalesAmount - totalDiscountAmount - PosTicketsRow["Discount"].ToDouble())}}}";
                    }
                };
                bulk.Execute();
            }
            return invoice;
        }

        /// <summary>
        /// Shows the selected ticket's ETAXUUID in a message box.
        /// </summary>
        private void SignInvoice_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            string json = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "ETAXUUID");
            msg.MessageBox(TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "ETAXUUID"), 10);
        }

        /// <summary>
        /// Shows, in a message box, a document address built from the selected ticket's ETAXUUID.
        /// </summary>
        private void ETaxLink_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            msg.MessageBox("https://preprod.invoicing.eta.gov.eg/documents/" + TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "ETAXUUID"), 10);
        }

        /// <summary>
        /// Opens the returns screen for the selected ticket. It needs a total above zero, the main
        /// window as the MDI parent and an enabled AcceptReturn menu item.
        /// </summary>
        private void AcceptReturn_Click(object sender, RoutedEventArgs e)
        {
            TicketsGrid.Focus();

            if (TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, "Total").ToDouble() <= 0)
             return;

            IdeaMdiParent mdiParent = null;

            if (Application.Current.MainWindow is IdeaMdiParent mdiParent1)
                mdiParent = mdiParent1;

            if (mdiParent == null)
                return;

            // The menu item's enabled state is used as the permission check for accepting returns.
            if(!mdiParent._MenuItems["AcceptReturn"].IsEnabled)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeeded"),10);
                return;
            }
            int ticketId = TicketsGrid._GetCellValue(TicketsGrid._SelectedRow, 0).ToInt();
            PosReturns pr= new PosReturns();
            pr.LoadSales(ticketId);
            // The returns screen is loaded with this sale and its New button hidden, so it works
            // only on the chosen ticket.
            pr.NewButton.Visibility = Visibility.Hidden;
            mdiParent._MainCanvas.Children.Add(pr);
        }
    }
}
