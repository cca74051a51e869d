/*
 * Builds and prints sales documents from point-of-sale tickets stored in SQL Server. Each querying
 * method queues a ticket header query, an item-lines query and, where needed, a follow-up lookup
 * on one IdeaBulkSql batch, then collects the returned tables in a Results handler. SalesReceipt
 * reads those tables after Execute returns, while SalesInvoice fills its template inside the
 * handler on the UI dispatcher. The item query is chosen by
 * Settings.SalesTicketsPrintingItemsBehavior and, for receipts, also by whether Egyptian
 * VAT-inclusive prices apply. SaudiQRAdd builds the tag-length-value pieces that both printers
 * join into a Base64 QR payload when the country is Saudi Arabia.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Privemex.Framework;
using QRCoder;

namespace Fly
{
    public static class Printing
    {
        /// <summary>
        /// Shared message helper; SalesReceipt uses it to report a ticket that returned no header
        /// row.
        /// </summary>
        static IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// Loads one ticket's header, its summed item lines and its BranchesSalesTickets row into
        /// three tables, running against BranchAccount when one is given. It returns true only when
        /// the batch reports success. In that case the handler has also filled all three outputs.
        /// On a failed connection or an unsuccessful result, every output is null and the method
        /// returns false.
        /// </summary>
        static bool getTicket(long TicketID, out DataTable ticket, out DataTable items, out DataTable branchesSalesTicket, string BranchAccount = "")
        {
            // The lambda below writes to these locals, so they must be declared before the handler
            // is attached and copied to the out parameters only after Execute.
            bool result = false;
            DataTable mTicket = null, mItemsData = null, mBranchesSalesTicket = null;

            IdeaBulkSql Sql = new IdeaBulkSql(true, false, false, "", null);
            // When the connection cannot be opened nothing is queued, and the method falls through
            // with result false and null tables.
            if (Sql.OpenConnection())
            {
                // A TicketID of 0 is replaced by a subquery for max(id), so the most recent ticket
                // is loaded. Any other value is inlined as its numeric text. Column 29 of this
                // select, counted from zero, is PosTickets.GUID, which the branch lookup below
                // refers to.
                Sql.Get("select Ztime, Total, PosTickets.Discount TotalDiscount, PaidByCustomer, CustomerType, PosTickets.CustomerID, subCustomer, SalesReturn, CardsM.Title, Tel, CardsM.BuildingNum, CardsM.StreetName, CardsM.District, CardsM.floor, CardsM.Appartment, CardsM.AddressDetails, Collected, Case When WholeSales=1 Then CardsM.Name ELSE Customers.Name END CustomerName, CardsM.SalesRepID, PaymentMethods.Name, CardsPin.Name Employee, SalesTaxValue, MachineName, Users.Login UserName, InvoiceCode, IsNull(InvoiceDate, zTime), Isnull(ChargeValue, 0), (Select Name From Cards Where ID=CardsM.SalesRepID), SubTotal, PosTickets.GUID, IsTransfered, PosTickets.ID, VatValue, SubTotal+DiscountOnItems SubTotalNoDiscount, DiscountOnItems, IsNull(xPaid, PaidByCustomer) Paid, PaymentByCardAmount From Customers Right Join (Users Right Join (Cards CardsPin Right Join (PaymentMethods Right Join (PosTickets left join (Cards CardsM left join Telephones on CardsM.id = Telephones.customerID) on PosTickets.CustomerID=CardsM.id) On PaymentMethods.ID = CardsM.MethodOfPaymentID) On CardsPin.ID=PosTickets.PinNumber) On Users.ID=PosTickets.SalesRepID) ON Customers.ID=PosTickets.CustomerID Where PosTickets.id=" + (TicketID == 0 ? " (select max(id) from PosTickets)" : TicketID.ToString()));

                // Only the summed, name-ordered layout has an item query here; the other two
                // layouts just show a message and add no item query to the batch.
                switch (Settings.SalesTicketsPrintingItemsBehavior)
                {
                    case SalesTicketsPrintingItemsBehaviorEnum.BySumAlphabetOrdered:
                        // Lines are grouped by item, price, discounts and the other listed
                        // columns, so repeated scans of the same item at the same terms collapse
                        // into one row. Quantity is Packs plus Units divided by Parts, taking
                        // PosItems.Parts when set and Items.Parts otherwise. For example, 2 packs
                        // and 6 units with 12 parts gives 2.5, shown in QNT as "2:6". Each line
                        // total applies the line discount and then the extra discount as
                        // successive percentages.
                        Sql.Then("Select ROW_NUMBER() OVER(ORDER BY Items.Name ASC) AS RowNumber, Items.Name, Left(Items.Name, 22) ItemNameShort,  dbo.FormatNumber(PosItems.SalesPrice) SalesPrice, dbo.FormatNumber(PosItems.SalesPrice*(1+VatPercent/100)) SalesPriceWithVat, VatPercent, Case When sum(Units) = 0 then Cast(sum(Packs) as Varchar(6)) else Cast(sum(Packs) as Varchar(6)) + ':' + Cast(sum(Units) as Varchar(6)) End QNT, dbo.FormatNumber(PosItems.SalesPrice * (100 - IsNull(Discount, 0)) / 100 * (100 - IsNull(PosItems.ExtraDiscount, 0)) / 100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(PosItems.Parts, Items.Parts)))) LineTotalNoVat, dbo.FormatNumber(PosItems.SalesPrice*(VatPercent/100) * (100 - IsNull(Discount, 0)) / 100 * (100 - IsNull(PosItems.ExtraDiscount, 0)) / 100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(PosItems.Parts, Items.Parts)))) LineVat, dbo.FormatNumber(PosItems.SalesPrice*(1+VatPercent/100) * (100 - IsNull(Discount, 0)) / 100 * (100 - IsNull(PosItems.ExtraDiscount, 0)) / 100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(PosItems.Parts, Items.Parts)))) LineTotalWithVat, dbo.FormatNumber(IsNull(PosItems.Discount, 0)), dbo.FormatNumber(IsNull(PosItems.ExtraDiscount, 0)), dbo.FormatNumber(PosItems.SalesPrice*(100-Isnull(Discount, 0))/100 *(100-Isnull(PosItems.ExtraDiscount, 0))/100) SellingPrice, PosItems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, Items.ID, Bonus, Description, Isnull(PosItems.Parts, Items.Parts), IsNull(case when description='' then Items.Name else Description End, Items.Name), Case When ExpDate<'2000/01/01' Then '' Else " + IdeaAdo.FormatSelectDateTime("ExpDate", DateTimeFormatEnum.yyyy_mm_dd) + " End ExpiryDate, Sum(Packs), Sum(Units), ReceiptAlternativeName From PosItems inner join items on items.id=PosItems.ItemID " +
                                "Where TicketID=" + (TicketID == 0 ? " (select max(id) from PosTickets)" : TicketID.ToString()) + " And IsContent=0 " +
                                "Group by ItemID, Items.name, PosItems.SalesPrice, PosItems.Parts, Items.Parts, VatPercent, PosItems.ExtraDiscount, PosItems.Tax, Discount, PosItems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, Items.ID, Cost, SalesTaxPerPiece, Bonus, Description, ExpDate, ReceiptAlternativeName Order By Items.Name ASC");
                        break;
                    case SalesTicketsPrintingItemsBehaviorEnum.AsEntered:
                    case SalesTicketsPrintingItemsBehaviorEnum.AsEnteredAlphabetOrdered:
                        new IdeaMessage().MessageBox("Only SalesTicketsPrintingItemsBehaviorEnum.BySumAlphabetOrdered is allowed");
                        break;
                }

                // The <LastGet>[29] token lines up with column 29 of the header query, the ticket
                // GUID, so this reads the branch transfer row for the same ticket. NOLOCK reads
                // the row without waiting on other writers' locks.
                Sql.Then("Select IsReceived, Isnull(ReceiveSecretKey, '') ReceiveSecretKey From BranchesSalesTickets WITH (NOLOCK) Where GUID='<LastGet>[29]'");
                Sql.Results += (s, e) =>
                {
                    // An unsuccessful batch leaves result false and all three tables null.
                    if (!e.Result.IsSuccessful)
                        return;

                    result = true;
                    // The item and branch queries were added with Then, so their tables hang under
                    // the first Get's Then collection in the order they were queued: items first,
                    // branch row second.
                    mTicket = e.Result.Gets[0].Table;
                    mItemsData = e.Result.Gets[0].Then.Gets[0];
                    mBranchesSalesTicket = e.Result.Gets[0].Then.Gets[1];
                };
                // The last argument selects the account the batch runs against; an empty
                // BranchAccount uses the default connection.
                Sql.Execute(out int affected, out string results, "", "", false, 0, false, false, BranchAccount);
            }

            // Copying happens after Execute because out parameters cannot be assigned from inside
            // the lambda.
            ticket = mTicket;
            items = mItemsData;
            branchesSalesTicket = mBranchesSalesTicket;
            return result;
        }


        /// <summary>
        /// Prints or previews a thermal receipt for one ticket using TemplateFile. TicketID 0 means
        /// the latest ticket. SubAccountLogin picks another branch database unless it equals the
        /// current branch login. When printDateNullable is supplied, a "Printed:" line is added
        /// with that time. The method runs a three-query batch, picks a template page from the
        /// customer type, fills header, line and total tags, optionally adds an Egyptian e-receipt
        /// QR or a Saudi QR, and then prints.
        /// </summary>
        public static void SalesReceipt(long TicketID, string TemplateFile, string SubAccountLogin = "", DateTime? printDateNullable = null)
        {
            IdeaBulkSql Sql = new IdeaBulkSql(true, false, false, "", null);
            if (Sql.OpenConnection())
            {
                // Columns read by position later: 1 is CustomerName and 14 is PosTickets.ID, which
                // the item query reaches through <LastGet>[14]. Null DeliveryChargeID becomes -1,
                // so "> -1" later means a delivery charge is set.
                Sql.Get("Select CustomerType, CardsM.Name CustomerName, SubCustomer.Name SubCustomer, SalesReturn, CardsM.Title Title, Collected, Total, PosTickets.Discount TotalDiscount, ztime, IsNull(xPaid, PaidByCustomer) Paid, CardsPin.Name Employee, MachineName, Users.Login UserName, VatValue, posTickets.ID, SubTotal, CardsM.ID CustomerID, DiscountOnItems, SubTotal+DiscountOnItems SubTotalNoDiscount, PaidByCustomer, PaidByCustomer-PaymentByCardAmount-paidByVouchers PaidInCash, paidByVouchers, PaymentByCardAmount, CreditDebitCards.Name CreditCardName, DeliveryChargeValue, ReceiptUUID, ReceiptCode, SubCustomerID, Isnull(DeliveryChargeID, -1) DeliveryChargeID, ServiceCharge, TableID From Customers SubCustomer Right Join (CreditDebitCards Right Join (Users Right Join (Employees CardsPin Right Join (posTickets left join (Customers CardsM left join CustomersTelephones on CardsM.id = CustomersTelephones.customerID) on posTickets.CustomerID=CardsM.id) On CardsPin.Id=PosTickets.PinNumber) On Users.ID=PosTickets.SalesRepID) On CreditDebitCards.ID=PosTickets.PaymentCardID) ON SubCustomer.ID=PosTickets.SubCustomerID Where PosTickets.Id=" + (TicketID == 0 ? " (select max(id) from PosTickets)" : TicketID.ToString()));

                DataRowCollection Ticket = null;
                DataTable ItemsData = null;
                // Stays 0 unless PosSeparateCashierCredit holds a row for this ticket; a zero
                // amount is treated the same as no row.
                double separateCashierShouldPay = 0;

                switch (Settings.SalesTicketsPrintingItemsBehavior)
                {
                    case SalesTicketsPrintingItemsBehaviorEnum.BySumAlphabetOrdered:

                        // Egypt with VAT on sales, outside CafeFly, prints VAT-inclusive unit
                        // prices and line totals. Every other setup prints net prices. The same
                        // test is repeated for the subtotals further down, so both places must
                        // change together.
                        if (Settings.Country == "Egypt" && Vat.OnSales && !Settings.CloudUserClaims.CafeFly)
                        {
                            // VAT-inclusive variant of the summed query. A 100.00 price at 14
                            // percent shows as 114.00, and with a 10 percent line discount
                            // SalesPriceAfterDiscount becomes 102.60. Quantity is the ceiling of
                            // the fractional pack count, so 2.5 packs count as 3 toward the item
                            // total.
                            Sql.Get("select Case When (ReceiptAlternativeName is null or ReceiptAlternativeName = '') Then Left(Name, 18) Else Left(ReceiptAlternativeName, 18) End ItemName, Case When sum(Units) = 0 then Cast(sum(Packs) as Varchar(6)) else Cast(sum(Packs) as Varchar(6)) + ':' + Cast(sum(Units) as Varchar(6)) End Qnt, DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)), DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100) * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(posItems.Parts, Items.Parts)))) LineTotalNoDiscount, DBO.FormatNumber(IsNull(Discount, 0)) LineDiscountPercent, Cost*(Sum(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float))) LineCost, positems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, ItemID, Description, Isnull(posItems.Parts, Items.Parts) Parts, IsNull(case when description='' then Name else Description End, Name) ItemDescription, Isnull(PosItems.VatPercent, 0) VatPercent, DBO.FormatNumber(Isnull(PosItems.VatPercent, 0) * (Sum(Packs)+Sum(Cast(Units as Float))/Isnull(posItems.Parts, Items.Parts)) * PosItems.SalesPrice /100) LineVat, DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)*(100-PosItems.Discount)/100) SalesPriceAfterDiscount, DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)*(100-PosItems.Discount)/100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(posItems.Parts, Items.Parts)))) LineTotalAfterDiscount, CEILING(Sum(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float))) Quantity From vatTypes Right Join (posItems inner join items on items.id=posItems.ItemID) On vatTypes.ID=Items.VatID Where TicketID=<LastGet>[14] and IsContent=0 Group By Cost, ItemID, name, posItems.SalesPrice, Isnull(posItems.Parts, Items.Parts), Discount, positems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, ItemID, Description, IsVatEnabled, OnSales, PosItems.VatPercent, ReceiptAlternativeName ORDER BY NAME ASC");
                        }
                        else
                            Sql.Get("select Case When (ReceiptAlternativeName is null or ReceiptAlternativeName = '') Then Left(Name, 18) Else Left(ReceiptAlternativeName, 18) End ItemName, Case When sum(Units) = 0 then Cast(sum(Packs) as Varchar(6)) else Cast(sum(Packs) as Varchar(6)) + ':' + Cast(sum(Units) as Varchar(6)) End Qnt, DBO.FormatNumber(posItems.SalesPrice), DBO.FormatNumber(posItems.SalesPrice * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(posItems.Parts, Items.Parts)))) LineTotalNoDiscount, DBO.FormatNumber(IsNull(Discount, 0)) LineDiscountPercent, Cost*(Sum(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float))) LineCost, positems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, ItemID, Description, Isnull(posItems.Parts, Items.Parts) Parts, IsNull(case when description='' then Name else Description End, Name) ItemDescription, Isnull(PosItems.VatPercent, 0) VatPercent, DBO.FormatNumber(Isnull(PosItems.VatPercent, 0) * (Sum(Packs)+Sum(Cast(Units as Float))/Isnull(posItems.Parts, Items.Parts)) * PosItems.SalesPrice /100) LineVat, DBO.FormatNumber(PosItems.SalesPrice*(100-PosItems.Discount)/100) SalesPriceAfterDiscount, DBO.FormatNumber(posItems.SalesPrice*(100-PosItems.Discount)/100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(posItems.Parts, Items.Parts)))) LineTotalAfterDiscount, CEILING(Sum(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float))) Quantity From vatTypes Right Join (posItems inner join items on items.id=posItems.ItemID) On vatTypes.ID=Items.VatID Where TicketID=<LastGet>[14] and IsContent=0 Group By Cost, ItemID, name, posItems.SalesPrice, Isnull(posItems.Parts, Items.Parts), Discount, positems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, ItemID, Description, IsVatEnabled, OnSales, PosItems.VatPercent, ReceiptAlternativeName ORDER BY NAME ASC");
                        break;
                    case SalesTicketsPrintingItemsBehaviorEnum.AsEntered:
                    case SalesTicketsPrintingItemsBehaviorEnum.AsEnteredAlphabetOrdered:
                        // The per-line queries below read PosItems rows one by one without
                        // grouping. They differ only in sort order: entry order (PosItems.ID) for
                        // AsEntered, and item name otherwise.
                        if (Settings.Country == "Egypt" && Vat.OnSales && !Settings.CloudUserClaims.CafeFly)
                        {
                            // Same columns as the summed VAT-inclusive query but per row, with
                            // LineTotalNoDiscount formatted through IdeaAdo.FormatSelectDecimal
                            // instead of dbo.FormatNumber.
                            Sql.Get("Select " +
                                "Case When (ReceiptAlternativeName is null or ReceiptAlternativeName = '') Then Left(Name, 18) Else Left(ReceiptAlternativeName, 18) End ItemName, " +
                                "Case When Units = 0 then Cast(Packs as Varchar(6)) else Cast(Packs as Varchar(6)) + ':' + Cast(Units as Varchar(6)) End Qnt, " +
                                "DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)), " +
                                IdeaAdo.FormatSelectDecimal("posItems.SalesPrice*(1+PosItems.VatPercent/100) * (Packs + Units / Convert(Float, Isnull(posItems.Parts, Items.Parts)))", DatabaseTypesEnum.SqlServer) + " LineTotalNoDiscount, " +
                                "DBO.FormatNumber(IsNull(Discount, 0)) LineDiscountPercent, " +
                                "Cost*(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float)) LineCost, " +
                                "positems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, ItemID, Description, Isnull(posItems.Parts, Items.Parts), IsNull(case when description='' then Name else Description End, Name), " +
                                "Isnull(PosItems.VatPercent, 0) VatPercent, " +
                                "DBO.FormatNumber(Isnull(PosItems.VatPercent, 0) * (Packs+Cast(Units as Float)/Isnull(posItems.Parts, Items.Parts)) * PosItems.SalesPrice /100) LineVat, " +
                                "DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)*(100-PosItems.Discount)/100) SalesPriceAfterDiscount, " +
                                "DBO.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)*(100-PosItems.Discount)/100 * (Packs + Units / Convert(Float, Isnull(posItems.Parts, Items.Parts)))) LineTotalAfterDiscount, " +
                                "CEILING(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float)) Quantity From vatTypes Right Join (posItems inner join items on items.id=posItems.ItemID) On vatTypes.ID=Items.VatID Where TicketID=<LastGet>[14] and IsContent=0 " + (Settings.SalesTicketsPrintingItemsBehavior == SalesTicketsPrintingItemsBehaviorEnum.AsEntered ? "ORDER BY POSITEMS.ID ASC" : "ORDER BY NAME ASC"));
                        }
                        else
                        {
                            // Net-price per-line variant; its column order must match the tag
                            // array passed to TableData further down.
                            Sql.Get("select Case When (ReceiptAlternativeName is null or ReceiptAlternativeName = '') Then Left(Name, 18) Else Left(ReceiptAlternativeName, 18) End ItemName, Case When Units = 0 then Cast(Packs as Varchar(6)) else Cast(Packs as Varchar(6)) + ':' + Cast(Units as Varchar(6)) End Qnt, DBO.FormatNumber(posItems.SalesPrice), " +
                                IdeaAdo.FormatSelectDecimal("posItems.SalesPrice * (Packs + Units / Convert(Float, Isnull(posItems.Parts, Items.Parts)))", DatabaseTypesEnum.SqlServer) + " LineTotalNoDiscount, DBO.FormatNumber(IsNull(Discount, 0)) LineDiscountPercent, Cost*(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float)) LineCost, positems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, ItemID, Description, Isnull(posItems.Parts, Items.Parts), IsNull(case when description='' then Name else Description End, Name), Isnull(PosItems.VatPercent, 0) VatPercent, DBO.FormatNumber(Isnull(PosItems.VatPercent, 0) * (Packs+Cast(Units as Float)/Isnull(posItems.Parts, Items.Parts)) * PosItems.SalesPrice /100) LineVat, DBO.FormatNumber(PosItems.SalesPrice*(100-PosItems.Discount)/100) SalesPriceAfterDiscount, DBO.FormatNumber(posItems.SalesPrice*(100-PosItems.Discount)/100 * (Packs + Units / Convert(Float, Isnull(posItems.Parts, Items.Parts)))) LineTotalAfterDiscount, CEILING(Packs+Units/Cast(Isnull(posItems.Parts, Items.Parts) as float)) Quantity from vatTypes Right Join (posItems inner join items on items.id=posItems.ItemID) On vatTypes.ID=Items.VatID Where TicketID=<LastGet>[14] and IsContent=0 " + (Settings.SalesTicketsPrintingItemsBehavior == SalesTicketsPrintingItemsBehaviorEnum.AsEntered ? "ORDER BY POSITEMS.ID ASC" : "ORDER BY NAME ASC"));
                        }
                        break;
                }

                // Third query in the batch; its Amount, when present, overrides the credit paid
                // figure on credit receipts.
                Sql.Get("Select Amount From PosSeparateCashierCredit Where TicketID=" + (TicketID == 0 ? " (select max(id) from PosTickets)" : TicketID.ToString()));

                Sql.Results += (s, e) =>
                {
                    if (!e.Result.IsSuccessful)
                        return;

                    // The Gets index follows the order of the Get calls: 0 is the header, 1 the
                    // item lines and 2 the separate cashier amount.
                    Ticket = e.Result.Gets[0].Table.Rows;
                    ItemsData = e.Result.Gets[1].Table;

                    // Only the first row's Amount is used when several rows exist for the ticket.
                    if (e.Result.Gets[2].HasRecords)
                        separateCashierShouldPay = e.Result.Gets[2].Table.Rows[0]["Amount"].ToDouble();
                };
                // Passing an empty account when SubAccountLogin is the current branch keeps the
                // query on the local connection.
                Sql.Execute(out int affected, out string results, "", "", false, 0, false, false, SubAccountLogin == Settings.BranchCurrent.LoginName ? "" : SubAccountLogin);
                // Ticket stays null when the batch failed, and it is empty when the ID does not
                // exist; both cases end here with a message and no printout.
                if (Ticket == null || Ticket.Count == 0)
                {
                    msg.MessageBox("no sales found");
                    return;
                }

                int customerType = Ticket[0]["CustomerType"].ToInt();
                // Every template starts with the "Main" page; the switch below appends one page
                // chosen by customer type before InitTemplate is called.
                List<string> TemplatePageDefinition = new List<string>() { "Main" };

                // Settings.ReceiptLeftMarginAdjustment shifts the layout, and output goes to the
                // configured receipt printer.
                IdeaTemplatePrintingReceipt tmpl = new IdeaTemplatePrintingReceipt(Settings.ReceiptLeftMarginAdjustment)
                {
                    _PrinterToUse = Settings.ReceiptPrinter
                };

                string CustomerTel = "";
                List<Customers.AddressClass> addresses = null;

                // A sub-customer, when set, replaces the main customer for phone numbers,
                // addresses and the tax registration number.
                int customerId = Ticket[0]["CustomerID"].ToInt();
                if (Ticket[0]["SubCustomerID"].ToInt() > 0)
                    customerId = Ticket[0]["SubCustomerID"].ToInt();

                if (Customers.TryGetCustomer(customerId, out var customer))
                {
                    int i = 0;
                    addresses = customer.Addresses;
                    // Joins at most three phone numbers with "-". For example, "0101" and "0102"
                    // become "0101-0102-", and the trailing dash is cut below to give "0101-0102".
                    foreach (var x in customer.Telephones)
                    {
                        CustomerTel += x.Tel + "-";
                        i++;

                        if (i >= 3)
                            break;
                    }
                    if (CustomerTel.Length > 0)
                        CustomerTel = CustomerTel.Substring(0, CustomerTel.Length - 1);

                    // This tag is set before InitTemplate runs in the switch below.
                    tmpl.SingleData("<CustomerTaxRegNumber>", customer.TaxRegistrationNumber);
                }

                // Each case appends its page name and calls InitTemplate before setting any tag of
                // that page. A customer type not listed here gets no InitTemplate call.
                switch (customerType)
                {
                    case (int)CustomerType.Cash:
                    case (int)CustomerType.CallcenterBranchCollect:
                        TemplatePageDefinition.Add("Cash");
                        tmpl.InitTemplate(TemplateFile, TemplatePageDefinition);

                        // Saudi Arabia uses a fixed header text. Elsewhere the header joins a
                        // translated sale or return word, chosen from SalesReturn, with a takeaway
                        // or cash word chosen by the CafeFly claim.
                        if (Settings.Country == "Saudi Arabia")
                            tmpl.SingleData("<ReceiptHeader>", "فاتورة ضريبية مبسطة");
                        else
                            tmpl.SingleData("<ReceiptHeader>", (Ticket[0]["SalesReturn"].ToInt() == 1 ? "sale".Translate() : "return".Translate()) + " " + (Settings.CloudUserClaims.CafeFly ? "takeAway".Translate() : "cash".Translate()));

                        // Column 1 of the header row is CustomerName.
                        tmpl.SingleData("<CashCustomerName>", Ticket[0][1].ToString());
                        tmpl.SingleData("<CustomerTel>", CustomerTel);
                        if (Ticket[0]["SubCustomerID"].ToInt() > 0) tmpl.SingleData("<SubCustomerName>", Ticket[0]["SubCustomer"].ToString());
                        break;
                    case (int)CustomerType.Credit:
                    case (int)CustomerType.CreditInsurance:
                        TemplatePageDefinition.Add("Credit");
                        tmpl.InitTemplate(TemplateFile, TemplatePageDefinition);
                        tmpl.SingleData("<CreditCustomerName>", Ticket[0][1].ToString());
                        tmpl.SingleData("<CustomerTel>", CustomerTel);
                        if (Ticket[0]["SubCustomerID"].ToInt() > 0)
                        {
                            tmpl.SingleData("<SubCustomerName>", Ticket[0]["SubCustomer"].ToString());
                            // Credit receipts print the first stored address only when a
                            // sub-customer is set, a delivery charge exists (ID above -1) and the
                            // customer has at least one address.
                            if (Ticket[0]["DeliveryChargeID"].ToInt() > -1 && addresses != null && addresses.Count > 0)
                            {
                                tmpl.SingleData("<Address1>", "رقم " + addresses[0].Building + ", ش " + addresses[0].Street + ", " + addresses[0].District);
                                tmpl.SingleData("<Address2>", "الدور " + addresses[0].Floor + ", شقة " + addresses[0].Apartment);
                                tmpl.SingleData("<Address3>", addresses[0].ExtraAddressInformation ?? "");
                            }
                        }
                        // Formatted with two fixed decimals rather than IdeaSettings.NumberFormat.
                        tmpl.SingleData("<DeliveryCharge>", Ticket[0]["DeliveryChargeValue"].ToDouble().ToString("0.00"));
                        break;
                    case (int)CustomerType.HomeDelivery:
                    case (int)CustomerType.CallcenterDelivery:
                        TemplatePageDefinition.Add("HomeDelivery");
                        tmpl.InitTemplate(TemplateFile, TemplatePageDefinition);
                        // The title, when not empty, is prefixed to the name with " / " between
                        // them.
                        tmpl.SingleData("<HDCustomerName>", (Ticket[0]["Title"].ToString().Length > 0 ? Ticket[0]["Title"].ToString() + " / " : "") + Ticket[0]["CustomerName"].ToString());
                        tmpl.SingleData("<HDCustomerTel>", "ت: " + CustomerTel);
                        if (Ticket[0]["SubCustomerID"].ToInt() > 0) tmpl.SingleData("<SubCustomerName>", Ticket[0]["SubCustomer"].ToString());
                        if (addresses != null && addresses.Count > 0)
                        {
                            tmpl.SingleData("<Address1>", "رقم " + addresses[0].Building + ", ش " + addresses[0].Street + ", " + addresses[0].District);
                            tmpl.SingleData("<Address2>", "الدور " + addresses[0].Floor + ", شقة " + addresses[0].Apartment);
                            tmpl.SingleData("<Address3>", addresses[0].ExtraAddressInformation ?? "");
                        }
                        // Paid comes from xPaid and falls back to PaidByCustomer.
                        tmpl.SingleData("<MoneyOutSide>", Ticket[0]["Paid"].ToDouble().ToString(IdeaSettings.NumberFormat));
                        // Amount still to be collected on delivery: Total minus TotalDiscount
                        // minus Paid. For example, 100 - 10 - 50 gives 40.
                        tmpl.SingleData("<MoneyExpectedSide>", (Ticket[0]["Total"].ToDouble() - Ticket[0]["TotalDiscount"].ToDouble() - Ticket[0]["Paid"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                        // The barcode value is "11" followed by the ticket ID zero-padded to 12
                        // digits, so ID 345 becomes 11000000000345. That is 14 digits for any ID
                        // of up to 12 digits. The same text is printed under the barcode on the
                        // next line.
                        tmpl.SingleData("<DeliveryBarcode>", Engines.Get2of5I2("11" + Ticket[0]["ID"].ToInt().ToString("D12")));
                        tmpl.SingleData("<DeliveryTicketID>", "11" + Ticket[0]["ID"].ToInt().ToString("D12"));
                        tmpl.SingleData("<DeliveryCharge>", Ticket[0]["DeliveryChargeValue"].ToDouble().ToString("0.00"));
                        break;
                    case (int)CustomerType.DineIn:
                        TemplatePageDefinition.Add("DineIn");
                        tmpl.InitTemplate(TemplateFile, TemplatePageDefinition);
                        tmpl.SingleData("<ReceiptHeader>", (Ticket[0]["SalesReturn"].ToInt() == 1 ? "sale".Translate() : "return".Translate()) + " " + "dineIn".Translate());
                        tmpl.SingleData("<DineInCustomerName>", Ticket[0][1].ToString());
                        tmpl.SingleData("<CustomerTel>", CustomerTel);
                        // Service charge and table ID are printed as the raw column text, without
                        // number formatting.
                        tmpl.SingleData("<ServiceCharge>", Ticket[0]["ServiceCharge"].ToString());
                        tmpl.SingleData("<TableID>", Ticket[0]["TableID"].ToString());
                        break;
                    case (int)CustomerType.SavedSales:
                        // Saved sales use the "DelayedCash" page and set no customer-specific
                        // tags.
                        TemplatePageDefinition.Add("DelayedCash");
                        tmpl.InitTemplate(TemplateFile, TemplatePageDefinition);
                        break;
                    case (int)CustomerType.UncollectedSales:
                        TemplatePageDefinition.Add("Cash");
                        tmpl.InitTemplate(TemplateFile, TemplatePageDefinition);
                        // Uncollected sales reuse the Cash page with a fixed header instead of the
                        // translated sale or cash header.
                        tmpl.SingleData("<ReceiptHeader>", "مبيعات نقدية لم تسدد");
                        tmpl.SingleData("<CashCustomerName>", Ticket[0][1].ToString());
                        tmpl.SingleData("<CustomerTel>", CustomerTel);
                        if (Ticket[0]["SubCustomerID"].ToInt() > 0) tmpl.SingleData("<SubCustomerName>", Ticket[0]["SubCustomer"].ToString());
                        break;
                }

                // Unless the ticket is credit-insurance or the setting allows discounts on other
                // sales, the discount column is bound to the tag <LineDiscountPercentX> instead of
                // <LineDiscountPercent>, and no discount header is set.
                string tmplLineDiscountPercentTagName = "<LineDiscountPercentX>";
                if (customerType == (int)CustomerType.CreditInsurance || Settings.ReceiptPrintDiscountOnItemsNonInsuranceSales)
                {
                    tmplLineDiscountPercentTagName = "<LineDiscountPercent>";
                    tmpl.SingleData("<LineDiscountHeader>", "خصم");
                }

                // Tags are listed in the same order as the item query's columns. The numbered and
                // bare entries mark columns kept under a name, such as ItemID, which SubTableData
                // refers to below. The trailing Quantity column has no tag and is read only for
                // the item count.
                tmpl.TableData(new string[] { "<ItemName>", "<Qnt>", "<SalesPrice>", "<LineTotalNoDiscount>", tmplLineDiscountPercentTagName, "<LineCost>", "6-HasGuaranteeInfo", "7-SerialNumberID", "8-LineMemo", "9-GuarantyInfo", "ItemID", "<Description>", "<Parts>", "<ItemDescription>", "<VatPercent>", "<LineVat>", "<SalesPriceAfterDiscount>", "<LineTotalAfterDiscount>" },
                    ItemsData);

                if (Settings.SalesReceiptPrintProductDetails)
                {
                    foreach (DataRow itemRow in ItemsData.Rows)
                    {
                        // Rows with a non-empty Description get it as an extra sub-line, matched
                        // to the table row through the ItemID column.
                        if (itemRow["Description"].ToString().Length > 0)
                            tmpl.SubTableData("ItemID", itemRow["ItemID"].ToString(), "<ItemSubInformation>", new List<string>() { itemRow["Description"].ToString() });
                    }
                }

                tmpl.SingleData("<TicketID>", Ticket[0]["ID"].ToString());
                // The ticket time goes through DateTime.Parse on its string form, so it depends on
                // the current culture reading back what ToString produced.
                tmpl.SingleData("<Time>", DateTime.Parse(Ticket[0]["ztime"].ToString()).ToString("dd/MM/yyyy HH:mm"));
                if (printDateNullable != null)
                    tmpl.SingleData("<PrintTime>", string.Format("Printed: {0:yyyy/MM/dd hh:mmtt}", printDateNullable ?? DateTime.Now));

                // LineCost and Quantity are summed over the rows the item query returned, so with
                // summed layouts each grouped row counts once with its ceiling quantity.
                double totalCost = 0;
                int totalQuantity = 0;
                for (int i = 0; i < ItemsData.Rows.Count; i++)
                {
                    totalCost += ItemsData.Rows[i]["LineCost"].ToDouble();
                    totalQuantity += ItemsData.Rows[i]["Quantity"].ToInt();
                }

                tmpl.SingleData("<TotalCost>", totalCost.ToString(IdeaSettings.NumberFormat));

                // The VAT header shows the global Vat.VatPercent, not the per-line rates, and both
                // VAT tags are set only when the ticket's VAT is above zero.
                if (Ticket[0]["VatValue"].ToDouble() > 0)
                {
                    tmpl.SingleData("<VatHeader>", string.Format("{0} %{1}",
                        "vat".Translate(), Vat.VatPercent));
                    tmpl.SingleData("<VatValue>", Ticket[0]["VatValue"].ToDouble().ToString(IdeaSettings.NumberFormat));
                }

                // Cash shown equals PaidByCustomer minus the card amount, plus the delivery charge
                // when it was collected. For example, 150 - 50 + 20 gives 120.00.
                tmpl.SingleData("<PaidInCash>", (Ticket[0]["PaidByCustomer"].ToDouble() - Ticket[0]["PaymentByCardAmount"].ToDouble() + (Ticket[0]["Collected"].ToBool() ? Ticket[0]["DeliveryChargeValue"].ToDouble() : 0)).ToString("0.00"));
                // The voucher and card lines, and their headers, are filled only when their
                // amounts are positive, so templates leave those tags empty otherwise.
                if (Ticket[0]["paidByVouchers"].ToDouble() > 0)
                {
                    tmpl.SingleData("<PaidByVouchers>", Ticket[0]["paidByVouchers"].ToDouble().ToString("0.00"));
                    tmpl.SingleData("<PaidByVouchersHeader>", "paidByGiftPointsHeader".Translate());
                }
                if (Ticket[0]["PaymentByCardAmount"].ToDouble() > 0)
                {
                    tmpl.SingleData("<PaymentByCardAmount>", Ticket[0]["PaymentByCardAmount"].ToDouble().ToString("0.00"));
                    tmpl.SingleData("<CreditCardName>", Ticket[0]["CreditCardName"].ToString());
                }
                if (Settings.Country =="Egypt" && Vat.OnSales && !Settings.CloudUserClaims.CafeFly)
                {
                    // In the VAT-inclusive mode, VatValue is added to both subtotals so they match
                    // the VAT-inclusive line prices above.
                    tmpl.SingleData("<SubTotalNoDiscount>", (Ticket[0]["SubTotalNoDiscount"].ToDouble() + Ticket[0]["VatValue"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                    tmpl.SingleData("<SubTotal>", (Ticket[0]["SubTotal"].ToDouble() + Ticket[0]["VatValue"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                }
                else
                {
                    tmpl.SingleData("<SubTotalNoDiscount>", Ticket[0]["SubTotalNoDiscount"].ToDouble().ToString(IdeaSettings.NumberFormat));
                    tmpl.SingleData("<SubTotal>", Ticket[0]["SubTotal"].ToDouble().ToString(IdeaSettings.NumberFormat));
                }
                // Profit is Total minus the ticket discount minus the summed line costs computed
                // above.
                tmpl.SingleData("<TotalProfit>", (Ticket[0]["Total"].ToDouble() - Ticket[0]["TotalDiscount"].ToDouble() - totalCost).ToString(IdeaSettings.NumberFormat));

                // Item discounts and the ticket-level discount are printed together as one amount,
                // and only when their sum is positive.
                if (Ticket[0]["TotalDiscount"].ToDouble() + Ticket[0]["DiscountOnItems"].ToDouble() > 0)
                {
                    tmpl.SingleData("<Discount>", (Ticket[0]["TotalDiscount"].ToDouble() + Ticket[0]["DiscountOnItems"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                    tmpl.SingleData("<DiscountHeader>", "خصم");
                }
                // Delivery charge is added to the printed total.
                tmpl.SingleData("<Total>", (Ticket[0]["Total"].ToDouble() + Ticket[0]["DeliveryChargeValue"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                // Credit tickets fill <CreditPaidByCustomer>, using the separate cashier amount
                // when it is non-zero. All other types fill <PaidByCustomer> with Paid instead.
                if (customerType == (int)CustomerType.Credit || customerType == (int)CustomerType.CreditInsurance)
                {
                    if (separateCashierShouldPay != 0)
                        tmpl.SingleData("<CreditPaidByCustomer>", separateCashierShouldPay.ToString(IdeaSettings.NumberFormat));
                    else
                        tmpl.SingleData("<CreditPaidByCustomer>", Ticket[0]["PaidByCustomer"].ToDouble().ToString(IdeaSettings.NumberFormat));
                }
                else
                    tmpl.SingleData("<PaidByCustomer>", Ticket[0]["Paid"].ToDouble().ToString(IdeaSettings.NumberFormat));

                // Balance left equals Total plus delivery, minus Paid, minus vouchers, minus
                // delivery again when it was collected. For example, 200 + 20 - 150 - 10 - 20
                // gives 40 for a collected ticket.
                tmpl.SingleData("<Remains>", (Ticket[0]["Total"].ToDouble() + Ticket[0]["DeliveryChargeValue"].ToDouble() - Ticket[0]["Paid"].ToDouble() - Ticket[0]["paidByVouchers"].ToDouble() - (Ticket[0]["Collected"].ToBool() ? Ticket[0]["DeliveryChargeValue"].ToDouble() : 0)).ToString(IdeaSettings.NumberFormat));

                // Shows the number of printed rows and the summed ceiling quantities, for example
                // "Items/Quantity: 3/7".
                tmpl.SingleData("<NumberOfItems>", string.Format("Items/Quantity: {0}/{1}", ItemsData.Rows.Count, totalQuantity));
                tmpl.SingleData("<MachineName>", Ticket[0]["MachineName"].ToString());
                // Sold by shows the PIN employee name when there is one, otherwise the login of
                // the user stored as the sales rep.
                if (Ticket[0]["Employee"].ToString().Length > 0)
                    tmpl.SingleData("<SoldBy>", Ticket[0]["Employee"].ToString());
                else
                    tmpl.SingleData("<SoldBy>", Ticket[0]["UserName"].ToString());
                // The five footer lines come straight from settings.
                tmpl.SingleData("<ReceiptLine1>", Settings.ReceiptLine1);
                tmpl.SingleData("<ReceiptLine2>", Settings.ReceiptLine2);
                tmpl.SingleData("<ReceiptLine3>", Settings.ReceiptLine3);
                tmpl.SingleData("<ReceiptLine4>", Settings.ReceiptLine4);
                tmpl.SingleData("<ReceiptLine5>", Settings.ReceiptLine5);

                //Egypt EReceipt
                string r = Ticket[0]["ReceiptUUID"].ToString();
                // The QR is added only when the account claim, a stored receipt UUID and the
                // per-machine setting are all present.
                if (Settings.CloudUserClaims.EReceiptEG && r.Length > 0 && Settings.EReceiptPrintQRThisMachine)
                {
                    // The first 12 characters of ReceiptCode are read as yyMMddHHmmss in the
                    // invariant culture and treated as local time before conversion to UTC. A code
                    // shorter than 12 characters or a non-date prefix throws here.
                    var date = DateTime.ParseExact(Ticket[0]["ReceiptCode"].ToString().Substring(0, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture).ToUniversalTime();
                    
                    QRCodeGenerator qrGenerator = new QRCodeGenerator();
                    // The QR text combines the receipt UUID and the UTC time formatted with a
                    // trailing Z, using the lowest error-correction level.
                    QRCodeData qrCodeData = qrGenerator.CreateQrCode("https://invoicing.eta.gov.eg/receipts/search/" + r + "/share/" + date.ToString("yyyy-MM-ddTHH:mm:ssZ"), QRCodeGenerator.ECCLevel.L);
                    QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                    // Twenty pixels per module, black on white, without a quiet zone.
                    var qrCodeImage = qrCode.GetGraphic(20, System.Drawing.Color.Black, System.Drawing.Color.White, false);

                    // The numeric arguments are layout placement and size values passed to the
                    // template.
                    tmpl.AddImage(qrCodeImage, 2.2, 4.9, 3.6, 3.6, 5.5);
                    tmpl.SingleData("<EReceiptQR>", "scanElectronicReceipt".Translate());
                }

                //Saudi Arabia - ZATCA
                if (Settings.Country == "Saudi Arabia")
                {
                    // The payload joins five tag-length-value records, tags 1 to 5, in this order:
                    // firm name, VAT registration number, ticket time, total and VAT value.
                    // Numbers use IdeaSettings.NumberFormat.
                    var tV = SaudiQRAdd(1, Settings.FirmName).Concat(
                        SaudiQRAdd(2, Vat.VatRegistrationNumber)).Concat(
                        SaudiQRAdd(3, DateTime.Parse(Ticket[0]["ztime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ssZ"))).Concat(
                        SaudiQRAdd(4, Ticket[0]["Total"].ToDouble().ToString(IdeaSettings.NumberFormat))).Concat(
                        SaudiQRAdd(5, Ticket[0]["VatValue"].ToDouble().ToString(IdeaSettings.NumberFormat)));

                    // The joined bytes are Base64-encoded, and the QR encodes that text rather
                    // than the raw bytes.
                    var tVBase64 = Convert.ToBase64String(tV);
                    QRCodeGenerator qrGenerator = new QRCodeGenerator();
                    QRCodeData qrCodeData = qrGenerator.CreateQrCode(tVBase64, QRCodeGenerator.ECCLevel.L);
                    QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                    var qrCodeImage = qrCode.GetGraphic(20, System.Drawing.Color.Black, System.Drawing.Color.White, false);

                    // Placed slightly lower than the e-receipt image; both can be added when both
                    // conditions hold.
                    tmpl.AddImage(qrCodeImage, 2.2, 5, 3.6, 3.6, 5.5);
                }

                // Running inside the IDE, or holding left Shift while printing, shows a preview
                // instead of sending to the printer.
                if (Engines.IsRunningInIde || Keyboard.IsKeyDown(Key.LeftShift))
                    tmpl.preview();
                else
                    tmpl.print();
            }
        }

        /// <summary>
        /// Builds one record as a tag byte, a single length byte and the UTF-8 bytes of data. The
        /// length byte is the lowest byte of the byte count, so values are expected to stay within
        /// 255 UTF-8 bytes. For example, tag 1 with "AB" gives 01 02 41 42. A multi-byte character
        /// counts every one of its bytes in the length.
        /// </summary>
        static byte[] SaudiQRAdd(byte init, string data)
        {
            byte[] a = new byte[] { init };
            byte[] b = System.Text.Encoding.UTF8.GetBytes(data);
            // BitConverter.GetBytes uses the machine's byte order; index 0 is the low byte on
            // little-endian machines.
            byte[] c = new byte[] { BitConverter.GetBytes(b.Length)[0] };

            return a.Concat(c).Concat(b);
        }


        /// <summary>
        /// Opens a preview of a full-page sales invoice for InvoiceID using Template, on the
        /// reports printer. It queues header, summed item lines and branch transfer row in one
        /// batch. All template work happens inside the Results handler, marshalled to the WPF
        /// dispatcher. The AsEntered layouts stop with a message before anything executes.
        /// </summary>
        public static void SalesInvoice(string Template, int InvoiceID, string SubAccountLogin = "")
        {
            IdeaBulkSql Sql = new IdeaBulkSql(true, false, false, "", null);
            if (Sql.OpenConnection())
            {
                // Header columns are later read by position: 0 time, 1 Total, 5 CustomerID, 15
                // AddressDetails, 17 customer name, 19 payment method, 21 PIN employee, 22 sales
                // tax, 23 machine, 24 user login, 25 invoice code, 26 invoice date, 28 sales rep
                // name and 30 GUID. Adding or removing a column before any of these shifts them
                // all.
                Sql.Get("select Ztime, Total, PosTickets.Discount, PaidByCustomer, CustomerType, PosTickets.CustomerID, SubCustomer.Name SubCustomer, SalesReturn, CardsM.Title, Tel, CardsM.BuildingNum, CardsM.StreetName, CardsM.District, CardsM.floor, CardsM.Appartment, CardsM.AddressDetails, Collected, Case When WholeSales=1 Then CardsM.Name ELSE Customers.Name END, CardsM.SalesRepID, PaymentMethods.Name, 'Exchange Customer Name', CardsPin.Name, SalesTaxValue, MachineName, Users.Login, InvoiceCode, IsNull(InvoiceDate, zTime), Isnull(ChargeValue, 0), (Select Name From Cards Where ID=CardsM.SalesRepID), SubTotal, PosTickets.GUID, IsTransfered, VatValue, DiscountOnItems, PaidByCustomer-PaymentByCardAmount-paidByVouchers PaidInCash, paidByVouchers, PaymentByCardAmount, CreditDebitCards.Name CreditCardName, SubCustomerID From Customers SubCustomer Right Join (CreditDebitCards Right Join (Customers Right Join (Users Right Join (Cards CardsPin Right Join (PaymentMethods Right Join (PosTickets left join (Cards CardsM left join Telephones on CardsM.id = Telephones.customerID) on PosTickets.CustomerID=CardsM.id) On PaymentMethods.ID = CardsM.MethodOfPaymentID) On CardsPin.ID=PosTickets.PinNumber) On Users.ID=PosTickets.SalesRepID) ON Customers.ID=PosTickets.CustomerID) On CreditDebitCards.ID=PosTickets.PaymentCardID) On SubCustomer.ID=PosTickets.SubCustomerID " + $"Where PosTickets.id={InvoiceID}");

                switch (Settings.SalesTicketsPrintingItemsBehavior)
                {
                    case SalesTicketsPrintingItemsBehaviorEnum.BySumAlphabetOrdered:
                        // Grouped by item, price, discounts, expiry, batch number and the other
                        // listed columns, then ordered by name with a row number for the index
                        // column. Line totals apply the line discount and the extra discount as
                        // successive percentages. Quantity is Packs plus Units divided by Parts.
                        Sql.Then("Select ROW_NUMBER() OVER(ORDER BY Items.Name ASC) AS RowNumber, Case When (ReceiptAlternativeName is null or ReceiptAlternativeName = '') Then Name Else ReceiptAlternativeName End ItemName,  dbo.FormatNumber(PosItems.SalesPrice), dbo.FormatNumber(posItems.SalesPrice*(1+PosItems.VatPercent/100)) SalesPriceWithVat, dbo.FormatNumber(PosItems.SalesPrice*(VatPercent/100)) Vat, DBO.FormatNumber(Isnull(PosItems.VatPercent, 0) * (Sum(Packs)+Sum(Cast(Units as Float))/Isnull(posItems.Parts, Items.Parts)) * PosItems.SalesPrice /100) LineVatTotal, Case When sum(Units) = 0 then Cast(sum(Packs) as Varchar(6)) else Cast(sum(Packs) as Varchar(6)) + ':' + Cast(sum(Units) as Varchar(6)) End, dbo.FormatNumber(PosItems.SalesPrice * (100 - IsNull(Discount, 0)) / 100 * (100 - IsNull(PosItems.ExtraDiscount, 0)) / 100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(PosItems.Parts, Items.Parts)))), dbo.FormatNumber(IsNull(PosItems.Discount, 0)), dbo.FormatNumber(IsNull(PosItems.ExtraDiscount, 0)), dbo.FormatNumber(PosItems.SalesPrice*(100-Isnull(Discount, 0))/100 *(100-Isnull(PosItems.ExtraDiscount, 0))/100), dbo.FormatNumber(PosItems.SalesPrice*(100-Isnull(Discount, 0))/100*(100-Isnull(PosItems.ExtraDiscount, 0))/100 * (Sum(Packs) + sum(Units) / Convert(Float, Isnull(PosItems.Parts, Items.Parts)))), PosItems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, Items.ID, Bonus, Description, Isnull(PosItems.Parts, Items.Parts), IsNull(case when description='' then Items.Name else Description End, Items.Name), Case When ExpDate<'2000/01/01' Then '' Else " + IdeaAdo.FormatSelectDateTime("ExpDate", DateTimeFormatEnum.yyyy_mm_dd) + " End ExpiryDate, Sum(Packs), Sum(Units), BatchNumber From PosItems inner join items on items.id=PosItems.ItemID Where TicketID=" + InvoiceID.ToString() +
                                    " And IsContent=0 Group by ItemID, Items.name, PosItems.SalesPrice, PosItems.Parts, Items.Parts, PosItems.ExtraDiscount, PosItems.Tax, Discount, PosItems.HasGuaranteeInfo, SerialNumberID, LineMemo, Items.GuarantyInfo, Items.ID, Cost, SalesTaxPerPiece, Bonus, Description, ExpDate, ReceiptAlternativeName, VatPercent, BatchNumber Order By Items.Name ASC");
                        break;
                    case SalesTicketsPrintingItemsBehaviorEnum.AsEntered:
                    case SalesTicketsPrintingItemsBehaviorEnum.AsEnteredAlphabetOrdered:
                        new IdeaMessage().MessageBox("Only SalesTicketsPrintingItemsBehaviorEnum.BySumAlphabetOrdered is allowed");
                        // Unlike getTicket, this returns before Execute, so nothing is queried or
                        // printed for these layouts.
                        return;
                }

                // <LastGet>[30] lines up with column 30 of this header query, the ticket GUID,
                // counted from zero.
                Sql.Then("Select IsReceived, Isnull(ReceiveSecretKey, '') ReceiveSecretKey From BranchesSalesTickets WITH (NOLOCK) Where GUID='<LastGet>[30]'");
                Sql.Results += (s1, e1) =>
                {
                    if (!e1.Result.IsSuccessful)
                        return;

                    // The template and preview are built on the application's UI dispatcher,
                    // whichever thread raises Results.
                    Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                    {
                        // Only the first header row is used. With a successful but empty header
                        // result this indexing throws.
                        DataRow result = e1.Result.Gets[0].Table.Rows[0];

                        // The four numbers are constructor settings of the template printer.
                        IdeaTemplatePrinting printer = new IdeaTemplatePrinting(5, 3, 1, 1);

                        // When InitTemplate fails to load the "main" page, nothing is filled or
                        // previewed.
                        if (printer.InitTemplate(Template, "main"))
                        {
                            // Tags follow the item query's column order. By position, <CostPrice>
                            // receives the discounted unit price and <LineTotalWithTax> the
                            // discounted line total.
                            printer.InitData(new string[] { "<Index>", "<ItemName>", "<SalesPrice>", "<SalesPriceWithVat>", "<Vat>", "<LineVatTotal>", "<Qnt>", "<LineTotal>", "<LineDiscount>", "<LineExtraDiscount>", "<CostPrice>", "<LineTotalWithTax>", "13-HasGuaranteeInfo", "14-SerialNumberID", "15-LineMemo", "16-GuarantyInfo", "<ItemID>", "<Bonus>", "<Description>", "<Parts>", "<ItemDescription>", "<ExpiryDate>", "<Packs>", "<Units>", "<BatchNumber>" },
                                e1.Result.Gets[0].Then.Gets[0]);

                            // The receive secret key and its header are printed only when a
                            // BranchesSalesTickets row exists for the ticket's GUID.
                            if (e1.Result.Gets[0].Then.Gets[1].Rows.Count != 0)
                            {
                                string r = e1.Result.Gets[0].Then.Gets[1].Rows[0]["ReceiveSecretKey"].ToString();
                                printer.SingleData("<ReceiveSecretKeyHeader>", "receiveSecretKey".Translate());
                                printer.SingleData("<ReceiveSecretKey>", r);
                            }

                            string CustomerTel = ""; List<Customers.AddressClass> addresses = null;
                            string customerTaxRegNumber = "";
                            // A sub-customer replaces the main customer for phone, addresses and
                            // tax number, as on the receipt.
                            int customerId = result["CustomerID"].ToInt();
                            if (result["SubCustomerID"].ToInt() > 0)
                                customerId = result["SubCustomerID"].ToInt();

                            if (Customers.TryGetCustomer(customerId, out var customer))
                            {
                                int i = 0;
                                addresses = customer.Addresses;
                                foreach (var x in customer.Telephones)
                                {
                                    CustomerTel += x.Tel + "-";
                                    i++;

                                    if (i >= 3)
                                        break;
                                }
                                if (CustomerTel.Length > 0)
                                    CustomerTel = CustomerTel.Substring(0, CustomerTel.Length - 1);

                                customerTaxRegNumber = customer.TaxRegistrationNumber;
                            }

                            // These payment fields are passed as raw column text, without
                            // NumberFormat.
                            printer.SingleData("<PaidInCash>", result["PaidInCash"].ToString());
                            printer.SingleData("<PaidByVouchers>", result["paidByVouchers"].ToString());
                            printer.SingleData("<PaymentByCardAmount>", result["PaymentByCardAmount"].ToString());
                            printer.SingleData("<CreditCardName>", result["CreditCardName"].ToString());

                            printer.SingleData("<InvoiceID>", InvoiceID.ToString());
                            // Columns 25 and 26 are the invoice code and the invoice date, falling
                            // back to the ticket time when the date is null.
                            printer.SingleData("<InvoiceCode>", result[25].ToString());
                            printer.SingleData("<InvoiceDate>", DateTime.Parse(result[26].ToString()).ToString("yyyy/MM/dd"));
                            printer.SingleData("<FirmName>", Settings.FirmName);

                            // Column 17 is the wholesale card name or the customer name. A
                            // sub-customer name is appended with " - ".
                            string CustomerCaption = result[17].ToString();

                            if (result["SubCustomer"].ToString().Length > 0)
                                CustomerCaption += " - " + result["SubCustomer"].ToString();

                            printer.SingleData("<CustomerName>", CustomerCaption);
                            printer.SingleData("<CustomerTel>", CustomerTel);
                            printer.SingleData("<CustomerTaxRegNumber>", customerTaxRegNumber);
                            if (addresses != null && addresses.Count > 0)
                            {
                                printer.SingleData("<Address1>", "رقم " + addresses[0].Building + ", ش " + addresses[0].Street + ", " + addresses[0].District);
                                printer.SingleData("<Address2>", "الدور " + addresses[0].Floor + ", شقة " + addresses[0].Apartment);
                                printer.SingleData("<Address3>", addresses[0].ExtraAddressInformation ?? "");
                            }
                            // Besides the three structured address lines, the card's free-text
                            // address details are printed as one more tag.
                            printer.SingleData("<Address>", result[15].ToString());
                            printer.SingleData("<MethodOfPayment>", result[19].ToString());
                            printer.SingleData("<SalesRepName>", result[28].ToString());
                            // Unlike <Date> and <Time>, which come from the ticket, this is the
                            // moment the preview is built.
                            printer.SingleData("<DateTime>", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                            printer.SingleData("<Date>", DateTime.Parse(result[0].ToString()).ToString("yyyy/MM/dd"));
                            printer.SingleData("<Time>", DateTime.Parse(result[0].ToString()).ToString("HH:mm"));
                            // Empty and non-empty cases both print the column text as is.
                            printer.SingleData("<CustomerID>", result[5].ToString().Length == 0 ? "" : result[5].ToString());


                            // The gross subtotal adds item discounts back, and the total discounts
                            // add the ticket discount to item discounts. For example, a subtotal
                            // of 90 with 10 in item discounts and 5 ticket discount prints 100 and
                            // 15.
                            printer.SingleData("<SubTotalNoDiscount>", (result["SubTotal"].ToDouble() + result["DiscountOnItems"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                            printer.SingleData("<TotalDiscounts>", (result["DiscountOnItems"].ToDouble() + result["Discount"].ToDouble()).ToString(IdeaSettings.NumberFormat));
                            printer.SingleData("<SubTotal>", result["SubTotal"].ToDouble().ToString(IdeaSettings.NumberFormat));
                            printer.SingleData("<VatValue>", result["VatValue"].ToDouble().ToString(IdeaSettings.NumberFormat));

                            printer.SingleData("<Total>", double.Parse(result[1].ToString()).ToString(IdeaSettings.NumberFormat));
                            printer.SingleData("<paidByCustomer>", result["PaidByCustomer"].ToDouble().ToString(IdeaSettings.NumberFormat));


                            // Change is Total minus PaidByCustomer, so it is negative when the
                            // customer paid more than the total.
                            printer.SingleData("<restChange>", (result["Total"].ToDouble() - result["PaidByCustomer"].ToDouble()).ToString(IdeaSettings.NumberFormat));

                            // The extra discount line and its translated header appear only when
                            // the ticket-level discount is positive.
                            if (result["Discount"].ToDouble() > 0)
                            {
                                printer.SingleData("<TotalDiscount>", result["Discount"].ToDouble().ToString(IdeaSettings.NumberFormat));
                                printer.SingleData("<TotalDiscountHeadName>", "extraDiscount".Translate());
                            }

                            // Column 22 is SalesTaxValue, printed only when it is not null.
                            if (result[22].ToString().Length > 0)
                                printer.SingleData("<TotalSalesTax>", double.Parse(result[22].ToString()).ToString(IdeaSettings.NumberFormat));


                            // The PIN employee name is used when present; otherwise the user
                            // login.
                            if (result[21].ToString().Length > 0)
                                printer.SingleData("<SoldBy>", result[21].ToString());
                            else
                                printer.SingleData("<SoldBy>", result[24].ToString());

                            printer.SingleData("<MachineName>", result[23].ToString());

                            //Saudi Arabia - ZATCA
                            if (Settings.Country == "Saudi Arabia")
                            {
                                // Same five-record payload as the receipt, but the VAT field here
                                // is SalesTaxValue (column 22) rather than VatValue.
                                var tV = SaudiQRAdd(1, Settings.FirmName).Concat(
                                    SaudiQRAdd(2, Vat.VatRegistrationNumber)).Concat(
                                    SaudiQRAdd(3, DateTime.Parse(result[0].ToString()).ToString("yyyy-MM-ddTHH:mm:ssZ"))).Concat(
                                    SaudiQRAdd(4, double.Parse(result[1].ToString()).ToString(IdeaSettings.NumberFormat))).Concat(
                                    SaudiQRAdd(5, result[22].ToDouble().ToString(IdeaSettings.NumberFormat)));

                                var tVBase64 = Convert.ToBase64String(tV);
                                QRCodeGenerator qrGenerator = new QRCodeGenerator();
                                QRCodeData qrCodeData = qrGenerator.CreateQrCode(tVBase64, QRCodeGenerator.ECCLevel.L);
                                QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                                var qrCodeImage = qrCode.GetGraphic(20, System.Drawing.Color.Black, System.Drawing.Color.White, false);

                                // This overload takes no fifth layout value, unlike the receipt
                                // template.
                                printer.AddImage(qrCodeImage, 1.5, 1.5, 3, 3);
                            }

                            // Invoices go to the reports printer, not the receipt printer, and
                            // always open in preview.
                            printer._PrinterToUse = Settings.ReportsPrinter;
                            printer.Preview();
                        }
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                };

                // Execute raises Results, whose handler then queues the template work on the
                // dispatcher.
                Sql.Execute(out int affected, out string results, "", "", false, 0, false, false, SubAccountLogin == Settings.BranchCurrent.LoginName ? "" : SubAccountLogin);
            }
        }
    }
}
