/*
 * Lists a customer's point-of-sale tickets from the selected branches as candidate electronic
 * invoices, signs and submits the chosen ones, and keeps their tax status in step with the branch
 * databases. ShowButton_Click runs one unioned query per branch and turns each distinct ticket
 * into a grid row holding a prebuilt invoice JSON with an "InvCode-XXX" placeholder.
 * SignSelectedButton_Click relies on that grid: GetSelectedInvoices puts an internal ID in place
 * of the placeholder, ElectronicInvoiceEG signs the invoices, and the results are written back to
 * each ticket and to the shared counter. UpdateStatus_Click later polls tickets still marked
 * "Submitted". The lastSignedInvoice counter is loaded by Show and advanced during signing, so
 * Show must run before Sign.
 */
using Privemex.Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for EInvoiceWindow.xaml
    /// </summary>
    public partial class EInvoiceWindow : IdeaMdiChild
    {
        /// <summary>
        /// Last internal invoice sequence number. Show loads it from
        /// Settings.eInvoicesSignedCounter, GetSelectedInvoices raises it once per newly numbered
        /// ticket, and the signing step writes it back to the database.
        /// </summary>
        private long lastSignedInvoice = 0;
        private IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Held as fields because the date text boxes parse straight into them through out
        /// parameters, and the signing step never reads them.
        /// </summary>
        private DateTime DateTo1, DateFrom1;

        public EInvoiceWindow()
        {
            InitializeComponent();
            // In wholesale mode the customer picker browses a different customer list, and line
            // quantities later take the item's own Parts instead of the row's Parts.
            if (Settings.ETaxWholeSale)
            {
                this.Customer._BrowserIdentifier = "CustomersWholeSales";
            }
            // The first argument is the visible header and the second is the identifier that
            // _SetCellValue and _GetCellValue use. The zero-width columns hold data that later
            // steps read back, such as the invoice JSON, branch ID and grid index.
            this.TicketsGrid._AddColumn("id", "TicketId", 70, ColumnDataTypesEnum.longInt, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("date", "TicketDate", 85, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("time", "TicketTime", 60, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("branchName", "BranchName", 140, ColumnDataTypesEnum.String, TextAlignment.Center, true, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("operation", "SalesType", 115, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("value", "SubTotal", 65, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("discountOnItems", "DiscountOnItems", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("totalDiscount", "TotalDiscount", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("afterDiscount", "Total", 75, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "SoldBy", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "PaidByCustomer", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "Memo", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "VatValue", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "PaymentByCardAmount", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "DeliveryCharge", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            
            
            // ETAXInternalID holds the unpadded sequence number, for example "42". The signing
            // step finds a returned invoice's row by comparing this text with the integer value of
            // the padded ID the service sends back.
            this.TicketsGrid._AddColumn("IntID", "ETAXInternalID", 50, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "ETAXUUID", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "ETAXLONGID", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "BranchID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("", "ticketJSON", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            this.TicketsGrid._AddColumn("status", "ETAXStatus", 90, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // GridRow stores the row's own index so that rows found through DataTable.Select on
            // the data source can be mapped back to grid rows for _SetCellValue.
            this.TicketsGrid._AddColumn("", "GridRow", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);

            // The Sign checkbox marks rows to submit, and the handler below blocks ticking rows
            // that are already Submitted or Valid.
            this.TicketsGrid._AddCheckBoxColumn("S", "Sign", 36, true, false);
            this.TicketsGrid._OnCheckboxClicked += TicketsGrid_CheckboxClicked;

            this.PreviewKeyUp += ((s1, e1) =>
            {
                // Pressing J copies the selected row's invoice JSON for inspection. The copied
                // text still contains the "InvCode-XXX" placeholder, because numbering only
                // happens during signing.
                if (e1.Key == Key.J)
                {
                    if (this.TicketsGrid._Rows == 0)
                    { return; }
                    Clipboard.SetText(this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ticketJSON"));
                    MessageBox.Show("JSON copied to clipboard");
                }
            });
        }

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            // Both dates must pass the framework's validation and then parse. On a parse failure
            // the user sees a message and focus moves to the bad field.
            if (!Engines.IsVaildated(this.DateFrom, controlsValidationEnum.sString, this.DateFrom))
            {
                return;
            }
            if (!Engines.IsVaildated(this.DateTo, controlsValidationEnum.sString, this.DateTo))
            {
                return;
            }

            if (!this.DateFrom._TextTryParseDate(out this.DateFrom1))
            {
                this.msg.MessageBox(TranslateExtension.Translate("invalidDate"), 10);
                this.DateFrom.Focus();
                return;
            }
            if (!this.DateTo._TextTryParseDate(out this.DateTo1))
            {
                this.msg.MessageBox(TranslateExtension.Translate("invalidDate"), 10);
                this.DateTo.Focus();
                return;
            }

            // With only Signed ticked, the query keeps tickets that already have a tax status.
            // With only UnSigned ticked, it keeps tickets without one. With both ticked no filter
            // is added. With neither ticked, both boxes are switched on and, again, no filter is
            // added.
            string statusFilter = "";
            if (this.Signed.IsChecked == true && this.UnSigned.IsChecked == false)
            {
                statusFilter = "And ETAXStatus Is Not Null";
            }
            if (this.Signed.IsChecked == false && this.UnSigned.IsChecked == true)
            {
                statusFilter = "And ETAXStatus Is Null";
            }
            if (this.Signed.IsChecked == false && this.UnSigned.IsChecked == false)
            {
                this.Signed.IsChecked = true;
                this.UnSigned.IsChecked = true;
            }
            // Adds 23:59:59 so a date parsed at midnight covers its whole day, for example
            // 2024/05/10 00:00:00 becomes 2024/05/10 23:59:59. The field is parsed again on each
            // click, so the offset does not build up.
            DateTo1 = DateTo1.AddSeconds(86399);
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(true))
            {
                StringBuilder sb = new StringBuilder();
                // Builds one SELECT per selected branch against that branch's database and joins
                // them with UNION ALL. Each part stamps its rows with the branch name and ID, so
                // later steps can tell which database a ticket came from.
                foreach (var s1 in this.BranchesCombo._SelectedBranches)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" UNION ALL ");
                    }
                    // Returns one row per ticket line with a nonzero pack or unit count.
                    // Ticket-level totals repeat on every line, and the sales-type label is built
                    // in SQL from the translated words for SalesReturn and CustomerType.
                    // Apostrophes in the branch name are doubled to fit inside the SQL literal.
                    // Only tickets for the chosen customer inside the date range are kept, plus
                    // the status filter.
                    sb.Append("Select ItemID, Items.Name ItemName, Abs(Packs) Packs, Abs(Units) Units, PosItems.Parts, PosItems.SalesPrice, PosItems.Discount, Isnull(VatPercent, 0) VatPercent, PosTickets.GUID TicketGUID, POSTickets.ID TicketId, Convert(Varchar(10), ztime, 111) TicketDate, Convert(VarChar(5), ztime, 108) TicketTime, '" + s1.BranchName?.Replace("'", "''") + "' BranchName, Case When SalesReturn=1 Then '" + TranslateExtension.Translate("sales") + "' else '" + TranslateExtension.Translate("returns") + "' End + ' ' + Case When CustomerType=1 or CustomerType=5 Then '" + TranslateExtension.Translate("cash") + "' When Customertype=3 then '" + TranslateExtension.Translate("homeDelivery") + "' When Customertype=4 then '" + TranslateExtension.Translate("CallcenterDelivery") + "' When Customertype=9 then '" + TranslateExtension.Translate("CreditInsurance") + "' When CustomerType=2 And (WholeSales=0 OR WholeSales Is Null) Then '" + TranslateExtension.Translate("credit") + "' When CustomerType=2 And (WholeSales=1) Then '" + TranslateExtension.Translate("wholeSales") + "' Else 'نقدية غير مسددة' End SalesType, " + string.Format("Abs(SubTotal) SubTotal, Abs(PosTickets.Discount) TotalDiscount, PosItems.ExtraDiscount ExtraDiscount, Isnull(Abs(VatValue), 0) VatValue, Abs(Total) Total, IsNull(PaidByCustomer, 0) PaidByCustomer, xPaid, CustomerID, Isnull(subCustomer, '') SubCust, Isnull(Case When WholeSales=1 Then C3.Name Else C2.Name End, '') CustomerName, IsNull(Abs(DiscountOnItems), 0) DiscountOnItems, Employees.Name EmployeeName, PosTickets.xMemo Memo, Isnull(ChargeValue, 0) ChargeValue, WholeSales, PaidByVouchers, PaidUsingVouchers, PaymentByCardAmount, Abs(DeliveryChargeValue) DeliveryChargeValue, ETAXInternalID, ETAXUUID, ETAXLONGID, ETAXStatus, ETAXERROR, {0} BranchID, Case When WholeSales=1 Then C3.TaxRegistrationNumber Else C2.TaxRegistrationNumber End TaxRegistrationNumber, SalesReturn, zTime Z1 ", s1.ID) + "From Items Inner Join (PosItems Inner Join (Cards C3 Right Join (Employees Right Join (Customers as C2 Right Join " + s1.Database + "..POSTickets On C2.ID = POSTickets.CustomerID) On Employees.ID=PosTickets.PinNumber) On C3.Id=PosTickets.CustomerID) On PosItems.TicketID=PosTickets.ID) On Items.ID=PosItems.ItemID " + string.Format("Where (Packs<>0 Or Units<>0) AND CustomerID={0} AND zTIME Between '{1}' AND '{2}' {3}", new object[4]
                    {
                        this.Customer._ID,
                        this.DateFrom1.ToString("yyyy/MM/dd HH:mm:ss"),
                        this.DateTo1.ToString("yyyy/MM/dd HH:mm:ss"),
                        statusFilter
                    }));
                }
                // Wraps the union so the combined rows come back in ticket time order. This order
                // decides the grid order and therefore the order in which new internal IDs are
                // handed out.
                bulk.Get(string.Format("Select * From ({0}) As Z Order By Z.Z1 ASC", sb));
                // Second result set, read as Gets[1] in the handler below, supplies the starting
                // value for lastSignedInvoice.
                bulk.Get("Select eInvoicesSignedCounter From Settings Where ID=1");
                new IdeaMessage().PleasewaitShow(delegate (PleaseWaitWindow n)
                {
                    // The handler is attached inside the please-wait callback before Execute runs
                    // the two queued queries. The counter is read at once, and the grid work is
                    // sent to the UI dispatcher.
                    bulk.Results += (delegate (object s1, ResultsEventArgs e1)
                    {
                        lastSignedInvoice = e1.Result.Gets[1].Table.Rows[0]["eInvoicesSignedCounter"].ToLong();
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            // Reduces line rows to one entry per ticket. Anonymous types compare
                            // by value, so Distinct merges all lines that share a TicketID and
                            // GUID.
                            var counting = (from t in e1.Result.Gets[0].Table.AsEnumerable()
                                            select new
                                            {
                                                TicketID = t.Field<int>("TicketID"),
                                                TicketGUID = t.Field<string>("TicketGUID")
                                            }).Distinct();
                            this.TicketsGrid._Rows = counting.Count();
                            int i = 0;
                            foreach (var ticket in counting)
                            {
                                // Pulls back every line of the ticket. The ticket-level columns
                                // come from the first line, and the JSON line items come from all
                                // of them.
                                DataRow[] dr = e1.Result.Gets[0].Table.Select(string.Format("TicketID='{0}'", ticket.TicketID));
                                if (dr.Length > 0)
                                {
                                    this.TicketsGrid._SetCellValue(i, "TicketID", dr[0]["TicketId"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "TicketDate", dr[0]["TicketDate"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "TicketTime", dr[0]["TicketTime"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "BranchName", dr[0]["BranchName"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "SalesType", dr[0]["SalesType"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "SubTotal", dr[0]["SubTotal"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "DiscountOnItems", dr[0]["DiscountOnItems"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "TotalDiscount", dr[0]["TotalDiscount"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "VatValue", dr[0]["VatValue"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "Total", dr[0]["Total"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "SoldBy", dr[0]["EmployeeName"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "DeliveryChargeValue", dr[0]["DeliveryChargeValue"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "PaidByCustomer", dr[0]["PaidByCustomer"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "Memo", dr[0]["Memo"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "PaymentByCardAmount", dr[0]["PaymentByCardAmount"].ToString());

                                    this.TicketsGrid._SetCellValue(i, "BranchID", dr[0]["BranchID"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "ETAXInternalID", dr[0]["ETAXInternalID"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "ETAXUUID", dr[0]["ETAXUUID"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "ETAXLONGID", dr[0]["ETAXLONGID"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "ETAXStatus", dr[0]["ETAXStatus"].ToString());
                                    this.TicketsGrid._SetCellValue(i, "ETAXERROR", dr[0]["ETAXERROR"].ToString());
                                    // Each freshly loaded row starts unticked, whatever it was
                                    // before the reload.
                                    this.TicketsGrid._SetCellValue(i, "Sign", "False");



                                    string issuedTime; string invoiceJson;
                                    double tSalesTotal = 0, tDiscountTotal = 0, tExtraDiscountTotal = 0, tTotalAmount = 0;

                                    // The ticket's local time is converted to UTC and written with
                                    // a trailing Z, as required for dateTimeIssued.
                                    issuedTime = DateTime.Parse(dr[0]["Z1"].ToString()).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");


                                    // Builds the invoice header as literal text. Issuer fields
                                    // come from Settings and the receiver address is fixed. The
                                    // receiver type is "B" when the customer has a tax
                                    // registration number and "P" otherwise. documentType is "i"
                                    // when SalesReturn is 1 and "c" otherwise. internalID stays as
                                    // the "InvCode-XXX" placeholder until signing.
                                    invoiceJson = "{\"issuer\": " +
                                        "{\"address\": {" +
                                            "\"branchID\": \"0\"," +
                                            "\"country\": \"" + Settings.FirmCountry + "\"," +
                                            "\"governate\": \"" + Settings.FirmGovernate + "\"," +
                                            "\"regionCity\": \"" + Settings.FirmCity + "\"," +
                                            "\"street\": \"" + Settings.FirmStreetName + "\"," +
                                            "\"buildingNumber\": \"" + Settings.FirmBuildingNumber + "\"," +
                                            "\"postalCode\": \"" + Settings.FirmPostalCode + "\"," +
                                            "\"floor\": \"" + Settings.FirmFloor + "\"," +
                                            "\"room\": \"" + Settings.FirmRoomNumber + "\"," +
                                            "\"landmark\": \"_\"," +
                                            "\"additionalInformation\": \"\"},\"type\": \"B\",\"id\": \"" + Settings.TaxRegistrationNumber + "\"," +
                                        "\"name\": \"" + Settings.FirmName + "\"}," +
                                        "\"receiver\": {" +
                                        "\"address\": " +
                                        "{" +
                                        "\"country\": \"EG\"," +
                                        "\"governate\": \"Alex\"," +
                                        "\"regionCity\": \"Alex\"," +
                                        "\"street\": \"xxx\"," +
                                        "\"buildingNumber\": \"1\"," +
                                        "\"postalCode\": \"\"," +
                                        "\"floor\": \"1\"," +
                                        "\"room\": \"1\"," +
                                        "\"landmark\": \"\"," +
                                        "\"additionalInformation\": \"\"" +
                                        "}," +
                                        string.Format("\"type\": \"{0}\",\"id\": \"{1}\",\"name\": \"{2}\"" +
                                        "}},\"documentType\": \"{3}\",\"documentTypeVersion\": \"{4}\",\"dateTimeIssued\": \"{5}\"," +
                                        "\"taxpayerActivityCode\": \"{6}\",", dr[0]["TaxRegistrationNumber"].ToString().Length > 0 ? "B" : "P", dr[0]["TaxRegistrationNumber"], Functions.JsonText(this.Customer._Text),
                                        dr[0]["SalesReturn"].ToString() == "1" ? "i" : "c", Settings.DocumentVersion, issuedTime, Settings.TaxActivityCode) +
                                        "\"internalID\": \"InvCode-XXX\"," +
                                        "\"purchaseOrderReference\": \"\"," +
                                        "\"purchaseOrderDescription\": \"\"," +
                                        "\"salesOrderReference\": \"\"," +
                                        "\"salesOrderDescription\": \"\"," +
                                        "\"proformaInvoiceNumber\": \"\"," +
                                        "\"payment\": {" +
                                        "\"bankName\": \"\"," +
                                        "\"bankAddress\": \"\"," +
                                        "\"bankAccountNo\": \"\"," +
                                        "\"bankAccountIBAN\": \"\"," +
                                        "\"swiftCode\": \"\"," +
                                        "\"terms\": \"\"" +
                                        "},\"delivery\": {" +
                                        "\"approach\": \"\"," +
                                        "\"packaging\": \"\"," +
                                        "\"dateValidity\": \"\"," +
                                        "\"exportPort\": \"\"," +
                                        "\"countryOfOrigin\": \"EG\"," +
                                        "\"grossWeight\": 0.0," +
                                        "\"netWeight\": 0.0," +
                                        "\"terms\": \"\"},\"invoiceLines\": [";

                                    // Appends one invoiceLines entry per ticket line. If an item
                                    // cannot be loaded or has no authority code, a message is
                                    // shown and return leaves the whole dispatcher callback, so
                                    // this and any later tickets are not filled in.
                                    foreach (var r in dr)
                                    {
                                        if (!ItemsLoader.TryGetItem(r["ItemID"].ToString(), false, out var item))
                                        {
                                            Engines.InvokeIfRequired(Dispatcher, () =>
                                            {
                                                this.msg.MessageBox(string.Format("{0}\nID:{1}", TranslateExtension.Translate("itemNotFound"), r["ItemID"]), 10);
                                            });
                                            return;
                                        }
                                        // Packs plus units divided by units per pack. For example,
                                        // 2 packs and 3 units with 6 parts per pack give 2 + 3/6 =
                                        // 2.5.
                                        double quantity = r["Packs"].ToDouble() + r["Units"].ToDouble() / (Settings.ETaxWholeSale ?
                                            item.Parts.ToDouble() : r["Parts"].ToDouble());

                                        // Continuing the example at a sales price of 10, subTotal
                                        // = 2.5 × 10 = 25.
                                        double subTotal = quantity
                                            * r["Salesprice"].ToDouble();
                                        // The line discount is a percentage of subTotal: 10% of 25
                                        // = 2.5.
                                        double discAmount = subTotal * r["Discount"].ToDouble() / 100;

                                        // The extra discount applies to the amount left after the
                                        // line discount: 5% of (25 − 2.5) = 1.125.
                                        double extraDiscAmount = (subTotal - discAmount) * r["ExtraDiscount"].ToDouble() / 100;

                                        // VAT is charged on the amount after the line discount but
                                        // before the extra discount: 14% of 22.5 = 3.15, so the
                                        // total is 25 − 2.5 − 1.125 + 3.15 = 24.525.
                                        double totalForItem = subTotal - discAmount - extraDiscAmount +
                                            (subTotal - discAmount) * r["VatPercent"].ToDouble() / 100;

                                        tSalesTotal += subTotal;
                                        tDiscountTotal += discAmount;
                                        tExtraDiscountTotal += extraDiscAmount;
                                        tTotalAmount += totalForItem;

                                        // Picks the item code. It starts with the item's brick
                                        // code as GS1. An ETaxItemCode replaces it with "EG-<tax
                                        // registration>-<code>" as EGS. Without one, the item's
                                        // international barcode Ref, if any, replaces it as GS1.
                                        var itemAuthCode = item.ETaxBrickCode;
                                        var itemType = "GS1";
                                        if (!string.IsNullOrEmpty(item.ETaxItemCode))
                                        {
                                            itemAuthCode = "EG-" + Settings.TaxRegistrationNumber + "-" + item.ETaxItemCode;
                                            itemType = "EGS";
                                        }

                                        if (string.IsNullOrEmpty(item.ETaxItemCode))
                                        {
                                            DataRow[] dr1 = ItemsLoader.internationalBarcode.Select(string.Format("ItemID={0}", item.ID));
                                            if (dr1.Length > 0)
                                            {
                                                itemAuthCode = dr1[0]["Ref"].ToString();
                                                itemType = "GS1";
                                            }
                                        }

                                        // An empty code at this point means none of the three
                                        // sources gave a value.
                                        if (string.IsNullOrEmpty(itemAuthCode))
                                        {
                                            Engines.InvokeIfRequired(Dispatcher, () =>
                                            {
                                                this.msg.MessageBox("item: " + item.Name + " has no etax authority code", 10);
                                            });
                                            return;
                                        }
                                        // Amounts are written with five decimals and quantity is
                                        // rounded to five decimals first. The VAT amount here uses
                                        // the same base as totalForItem. Every entry ends with a
                                        // comma, which is trimmed after the loop.
                                        invoiceJson += $"{{\"internalCode\": \"{item.ID}\", \"description\": \"{Functions.JsonText(item.Name)}\", \"itemType\": \"{itemType}\", \"itemCode\": \"{itemAuthCode}\"," +
                                            $"\"unitType\": \"EA\", \"quantity\": {quantity.ToString("0.00000").ToDouble().ToIntegralDoubleIfNoFraction()}," +
                                                $"\"unitValue\": {{ \"currencySold\": \"EGP\", \"amountSold\": 0.0, \"currencyExchangeRate\": 0.0, \"amountEGP\": {r["SalesPrice"]:0.00000} }}," +
                                                $"\"salesTotal\": {subTotal:0.00000}, " +
                                                $"\"valueDifference\": 0.0," +
                                                $"\"totalTaxableFees\": 0.0, " +
                                                $"\"discount\": {{ \"rate\": {r["Discount"]:0.00000}, \"amount\": {discAmount:0.00000} }}," +
                                                $"\"netTotal\": {subTotal - discAmount:0.00000}, \"itemsDiscount\": {extraDiscAmount:0.00000}, " +
                                                $"\"taxableItems\": [ {{ \"taxType\": \"T1\", \"subType\": {(r["VatPercent"].ToDouble() > 0 ? "\"V009\"" : "\"V003\"")}, \"rate\": {r["VatPercent"]:0.00}," +
                                                $" \"amount\": {(subTotal - discAmount) * r["VatPercent"].ToDouble() / 100:0.00000}}}]," +
                                                $"\"total\":{totalForItem:0.00000}}},";
                                    }
                                    // Drops the trailing comma after the last line item so the
                                    // array closes as valid JSON. The ticket always has at least
                                    // one line at this point.
                                    invoiceJson = invoiceJson.Substring(0, invoiceJson.Length - 1);

                                    // Closes the document with ticket totals. netAmount is sales
                                    // minus line discounts, taxTotals and extraDiscountAmount come
                                    // from the ticket row, and totalAmount subtracts the ticket's
                                    // TotalDiscount from the summed line totals.
                                    invoiceJson = invoiceJson +
                                         $"],\"totalSalesAmount\": {tSalesTotal:0.00000}," +
                                            $"\"totalDiscountAmount\": {tDiscountTotal:0.00000}," +
                                            $"\"netAmount\": {(tSalesTotal - tDiscountTotal):0.00000}," +
                                            $"\"taxTotals\": [{{\"taxType\": \"T1\",\"amount\": {dr[0]["VatValue"]:0.00000}}}],\"extraDiscountAmount\": {dr[0]["TotalDiscount"]:0.00000},\"totalItemsDiscountAmount\": {tExtraDiscountTotal:0.00000},\"totalAmount\": {(tTotalAmount - dr[0]["TotalDiscount"].ToDouble()):0.00000}}}";

                                    this.TicketsGrid._SetCellValue(i, "ticketJSON", invoiceJson);
                                    this.TicketsGrid._SetCellValue(i, "GridRow", i.ToString());
                                    i++;
                                }
                            }
                            // Selects the first row and focuses the grid only when the query
                            // returned any lines.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                this.TicketsGrid._SelectedRow = 0;
                                this.TicketsGrid.Focus();
                            }
                        }, System.Windows.Threading.DispatcherPriority.Loaded);
                        return;
                    });
                    bulk.Execute("", "", false, true, false, null, "", 0, true);
                }, delegate (PleaseWaitWindow n)
                {

                });
            }
        }
       
        /// <summary>
        /// Returns the JSON of each ticked row with the placeholder replaced by a nine-digit
        /// zero-padded internal ID. A row that already has an ID reuses it, for example 42 becomes
        /// "000000042". Other rows take the next counter value, and that value is also written into
        /// the row so the signing results can be matched back to it.
        /// </summary>
        private List<string> GetSelectedInvoices()
        {

            var res = new List<string>();
            for (int i = 0; i < this.TicketsGrid._Rows; i++)
            {
                if (this.TicketsGrid._GetCellValue(i, "Sign").ToBool())
                {
                    string invoiceJson;
                    if (this.TicketsGrid._GetCellValue(i, "ETAXInternalID").Length > 0)
                    {
                        invoiceJson = this.TicketsGrid._GetCellValue(i, "ticketJSON").Replace("InvCode-XXX",
                                    String.Format("{0:000000000}", this.TicketsGrid._GetCellValue(i, "ETAXInternalID").ToLong()));
                        res.Add(invoiceJson);
                    }
                    else
                    {
                        lastSignedInvoice++;
                        this.TicketsGrid._SetCellValue(i, "ETAXInternalID", lastSignedInvoice.ToString());
                        invoiceJson = this.TicketsGrid._GetCellValue(i, "ticketJSON").Replace("InvCode-XXX",
                                    String.Format("{0:000000000}", lastSignedInvoice));
                        res.Add(invoiceJson);
                    }
                }
                
            }
            return res;
        }
        /// <summary>
        /// Reads the Sign flag from the grid's data source rather than through the cell accessors,
        /// and stops at the first ticked row.
        /// </summary>
        private bool AnyInvoiceSelected()
        {
            bool anyInvoice = false;
            foreach (DataRow dr1 in this.TicketsGrid._DataSource.Rows)
            {
                if (dr1["Sign"].ToBool())
                {
                    anyInvoice = true;
                    break;
                }
            }
            if (anyInvoice)
            {
                return true;
            }
            return false;
        }

        private void SignSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            // Two checks are made because GetSelectedInvoices reads the grid through a different
            // path from AnyInvoiceSelected.
            if (!AnyInvoiceSelected())
            {
                this.msg.MessageBox(TranslateExtension.Translate("mustSelectOneOperation"), 10);
                return;
            }

            List<string> invJson = GetSelectedInvoices();
            if (!invJson.Any())
            {
                this.msg.MessageBox(TranslateExtension.Translate("mustSelectOneOperation"), 10);
                return;
            }

            // The signing client is built from the firm and credential settings, with the
            // production flag choosing the target environment.
            var ElectronicInvoice = new ElectronicInvoiceEG(Settings.TaxRegistrationNumber, Settings.TaxActivityCode, "0",
                Settings.FirmName, Settings.FirmCountry, Settings.FirmGovernate, Settings.FirmCity, Settings.FirmStreetName,
                Settings.FirmStreetName, Settings.FirmPostalCode, Settings.FirmFloor, Settings.FirmRoomNumber,
                Settings.ClientID, Settings.ClientSecret1, Settings.TokenPin, Settings.TokenType,
                Settings.ProductionEnvironment, Settings.DocumentVersion);

            ElectronicInvoiceEG.SignedInvoicesResult result;
            // Grid and database changes happen only when SignInvoices reports success. The counter
            // raised in GetSelectedInvoices is saved only on this path.
            if (ElectronicInvoice.SignInvoices(invJson, out result))
            { 
                DataTable d = this.TicketsGrid._DataSource;
                IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
                if (bulk.OpenConnection(false)
                    )
                {
                    // Counts the invoices whose returned status is "Submitted", for the summary
                    // shown after the database writes.
                    int acceptedInvoices = 0;
                    foreach (var invoice in result.Invoices)
                    {
                        if (invoice.status == "Submitted")
                        {
                            acceptedInvoices++;
                        }

                        // The returned internalId is zero-padded, so ToInt turns "000000042" into
                        // 42 to match the unpadded value stored in the grid.
                        DataRow[] dr = d.Select(string.Format($"ETAXInternalID='{invoice.internalId.ToInt()}'"));
                        if (dr.Length > 0)
                        {
                            var tmpBranch = Settings.Branches.Where(o => o.ID.Equals(dr[0]["BranchID"]));
                            if (tmpBranch != null)
                            {
                                // GridRow, saved while loading, gives the grid index for the row
                                // found through DataTable.Select.
                                this.TicketsGrid._SetCellValue(dr[0]["GridRow"].ToInt(), "ETAXUUID", invoice.uuid);

                                this.TicketsGrid._SetCellValue(dr[0]["GridRow"].ToInt(), "ETAXStatus", invoice.status);

                                this.TicketsGrid._SetCellValue(dr[0]["GridRow"].ToInt(), "ETAXLONGID", invoice.longId);

                                // Queues an update of the ticket in its own branch database, found
                                // through the BranchID stored on the row. All text values pass
                                // through SqlText.
                                bulk.Exec($"Update {tmpBranch.FirstOrDefault().Database}..PosTickets Set ETAXInternalID='{SqlText(invoice.internalId)}', ETAXUUID='{SqlText(invoice.uuid)}', ETAXSTATUS='{SqlText(invoice.status)}', ETAXLONGID='{SqlText(invoice.longId)}' Where ID={dr[0]["TicketID"]}");
                            }
                        }
                    }
                    // Persists the counter so numbering carries on from here the next time the
                    // window loads.
                    bulk.Exec($"Update Settings Set eInvoicesSignedCounter={lastSignedInvoice}");

                    // After the queued updates run, the handler shows how many invoices were sent
                    // and accepted, then raises the Show click to reload the grid from the
                    // database.
                    bulk.Results += ((s1, e1) =>
                    {   
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            MessageBox.Show($"invoicesSent: {invJson.Count}\nacceptedInvoices{acceptedInvoices}");
                            this.ShowButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        });
                    });
                    bulk.Execute();
                }
            }
        }


        /// <summary>
        /// Converts the value to a string and doubles each single quote so it can sit inside a SQL
        /// string literal.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation only when some row is still ticked, since leaving then drops
            // that selection.
            if (AnyInvoiceSelected())
            {
                if (!this.msg.Confirm(TranslateExtension.Translate("exitWithoutSaving")))
                {
                    return;
                }
            }
            this.Close();
        }

        /// <summary>
        /// Polls the service for every row whose status is still "Submitted". For each answer, it
        /// stores the new status and any rejection reason in that ticket's branch database, matched
        /// by UUID, and shows the new status in the grid.
        /// </summary>
        private void UpdateStatus_Click(object sender, RoutedEventArgs e)
        {
            ElectronicInvoiceEG eInvoice = new ElectronicInvoiceEG(Settings.TaxRegistrationNumber, Settings.TaxActivityCode, "0",
                Settings.FirmName, Settings.FirmCountry, Settings.FirmGovernate, Settings.FirmCity, Settings.FirmStreetName,
                Settings.FirmStreetName, Settings.FirmPostalCode, Settings.FirmFloor, Settings.FirmRoomNumber,
                Settings.ClientID, Settings.ClientSecret1, Settings.TokenPin, Settings.TokenType,
                Settings.ProductionEnvironment, Settings.DocumentVersion);

            msg.PleasewaitShow(delegate (PleaseWaitWindow q)
            {
                // The loop runs on the UI dispatcher because it reads and writes grid cells for
                // every row.
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    for (int i = 0; i < this.TicketsGrid._Rows; i++)
                    {
                        if (this.TicketsGrid._GetCellValue(i, "ETAXStatus") == "Submitted")
                        {
                            if (eInvoice.GetInvoiceStatus(this.TicketsGrid._GetCellValue(i, "ETAXUUID"),
                                out ElectronicInvoiceEG.InvoiceStatusEnum invoiceStatus, out string rejectingReason))
                            {
                                IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
                                if (bulk.OpenConnection(false))
                                {
                                    // The branch database is found by comparing each branch ID as
                                    // text with the row's BranchID cell.
                                    bulk.Exec($"Update {Settings.Branches.FirstOrDefault(o => o.ID.ToString() == this.TicketsGrid._GetCellValue(i, "BranchID"))?.Database}..PosTickets Set ETAXSTATUS='{SqlText(invoiceStatus)}', ETAXERROR='{rejectingReason?.Replace("'", "''")}' Where ETAXUUID='{SqlText(this.TicketsGrid._GetCellValue(i, "ETAXUUID"))}'");
                                    
                                }
                                bulk.Execute();
                                this.TicketsGrid._SetCellValue(i, "ETAXStatus", $"{invoiceStatus}");
                            }
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }, delegate (PleaseWaitWindow q)
            {

            });
        }

        /// <summary>
        /// Builds the document's share address from the selected row's UUID and long ID, choosing
        /// the production or pre-production host, and opens it through the shell so the system's
        /// default handler loads it.
        /// </summary>
        private void OpenInvoice_Click(object sender, RoutedEventArgs e)
        {
            string url_;
            if (Settings.ProductionEnvironment)
            {
                url_ = "https://invoicing.eta.gov.eg/documents/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXUUID")
                + "/share/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXLONGID");
            }
            else
            {
                url_ = "https://preprod.invoicing.eta.gov.eg/documents/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXUUID")
                + "/share/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXLONGID");
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = url_,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Same shape as OpenInvoice_Click. Only the production host differs, while the
        /// pre-production address is the same one.
        /// </summary>
        private void DownloadPDF_Click(object sender, RoutedEventArgs e)
        {
            string url_;
            if (Settings.ProductionEnvironment)
            {
                url_ = "https://id.eta.gov.eg/documents/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXUUID")
                + "/share/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXLONGID");
            }
            else
            {
                url_ = "https://preprod.invoicing.eta.gov.eg/documents/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXUUID")
                + "/share/" + this.TicketsGrid._GetCellValue(this.TicketsGrid._SelectedRow, "ETAXLONGID");
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = url_,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Setting Cancel stops the Sign tick from taking effect, so a ticket already marked
        /// Submitted or Valid cannot be selected for signing again.
        /// </summary>
        private void TicketsGrid_CheckboxClicked(int Row, string ColumnIdentifier, ref bool Cancel)
        {
            if (ColumnIdentifier == "Sign")
            {
                if (this.TicketsGrid._GetCellValue(Row, "ETAXStatus") == "Submitted" || this.TicketsGrid._GetCellValue(Row, "ETAXStatus") == "Valid")
                {
                    MessageBox.Show("already signed");
                    Cancel = true;
                }
            }
        }
    }
}
