/*
 * Checks the filters on a sales report window and turns them into SQL text for one of five
 * reports. ShowReportButton_Click checks dates, times, sale/return, sales type and payment status
 * in that order. It stops at the first problem with a message and moves focus to that control, and
 * it adds each passed condition to one shared WHERE fragment. The report checkbox that wins puts
 * that fragment into its query. The per-customer summary is unioned across branches and shown
 * through IdeaReport, while the item, category and invoice queries go to
 * ReportsFunctions.showReport with the selected branches. Two selector buttons set CustomerID and
 * the customer label, which the filter reads later, and the other Checked handlers show, hide or
 * uncheck related controls.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Sales.xaml
    /// </summary>
    public partial class Sales : IdeaMdiChild
    {
        /// <summary>
        /// Holds the id from the most recent customer selector. The filter uses it only when
        /// lblCustomerName has text, so the label, not this value, decides whether a customer
        /// condition is added.
        /// </summary>
        int CustomerID = 0;

        public Sales()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds extraFilter step by step, with every condition ending in a four-character "and "
        /// connector, then picks one report by checkbox precedence: client-accumulated, then
        /// by-items (accumulated or detailed), then by-categories, and otherwise the invoice list.
        /// Any failed check shows a message, focuses the control and returns before a query is
        /// built.
        /// </summary>
        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {

            // The two date blocks are symmetric. If either date box has text, both must be filled
            // and both must parse. If both are empty, the range falls back to the last year
            // further down.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                DateTime dt;
                if (!DateTime.TryParse(DateFrom._Text, out dt))
                {
                    (new IdeaMessage()).MessageBox("التاريخ المدخل غير صالح", 10);
                    DateFrom.Focus();
                    return;
                }

                if (!string.IsNullOrEmpty(DateTo._Text))
                {
                    if (!DateTime.TryParse(DateTo._Text, out dt))
                    {
                        (new IdeaMessage()).MessageBox("التاريخ المدخل غير صالح", 10);
                        DateTo.Focus();
                        return;
                    }
                }
                else
                {
                    (new IdeaMessage()).MessageBox("يجب ادخال التاريخ الثاني", 10);
                    DateTo.Focus();
                    return;
                }
            }

            // This block repeats the pairing rule from the other side, so a filled DateTo with an
            // empty DateFrom is rejected here with its own message.
            if (!string.IsNullOrEmpty(DateTo._Text))
            {
                DateTime dt;
                if (!DateTime.TryParse(DateTo._Text, out dt))
                {
                    (new IdeaMessage()).MessageBox("التاريخ المدخل غير صالح", 10);
                    DateTo.Focus();
                    return;
                }

                if (!string.IsNullOrEmpty(DateFrom._Text))
                {
                    if (!DateTime.TryParse(DateFrom._Text, out dt))
                    {
                        (new IdeaMessage()).MessageBox("التاريخ المدخل غير صالح", 10);
                        DateFrom.Focus();
                        return;
                    }
                }
                else
                {
                    (new IdeaMessage()).MessageBox("يجب ادخال التاريخ الأول", 10);
                    DateFrom.Focus();
                    return;
                }
            }

            // Empty time boxes get defaults written back into the controls, so the user sees the
            // times that were used. A full day is covered when no times are typed.
            if (string.IsNullOrEmpty(TimeFrom._Text))
                TimeFrom._Text = "00:00";
            if (string.IsNullOrEmpty(TimeTo._Text))
                TimeTo._Text = "23:59";

            DateTime d1, d2;
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                // The start time gets ":00" appended. For example, TimeFrom "08:30" becomes
                // "08:30:00" on DateFrom.
                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out d1))
                {
                    (new IdeaMessage()).MessageBox("الوقت المدخل غير صالح", 10);
                    TimeFrom.Focus();
                    return;
                }
                // The end time gets ":59" appended, so the whole last minute is included. TimeTo
                // "17:45" becomes "17:45:59", and the default "23:59" becomes "23:59:59". The
                // DateFrom check above means DateTo is also filled and valid here.
                if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out d2))
                {
                    (new IdeaMessage()).MessageBox("الوقت المدخل غير صالح", 10);
                    TimeTo.Focus();
                    return;
                }
            }
            else
            {
                // With no dates entered, the range runs from midnight one year ago to 23:59:59
                // today. The round trip through ToString and Parse sets the time part, and Parse
                // depends on the current culture reading the "yyyy/MM/dd HH:mm:ss" shape.
                d1 = DateTime.Now.AddYears(-1);
                d1 = DateTime.Parse(d1.ToString("yyyy/MM/dd 00:00:00"));
                d2 = DateTime.Now;
                d2 = DateTime.Parse(d2.ToString("yyyy/MM/dd 23:59:59"));
            }


            // The time range is always the first condition, so extraFilter is never empty. The
            // later " Where " prefix and the " AND IsContent=0" suffixes in the item and category
            // queries rely on that.
            string extraFilter =
                " zTime >= " + IdeaAdo.FormatFullDate(d1, DatabaseTypesEnum.SqlServer) +
                " And zTime <= " + IdeaAdo.FormatFullDate(d2, DatabaseTypesEnum.SqlServer) + " and ";

            // At least one of sales or returns must be ticked. When both are ticked, no
            // SalesReturn condition is added and both kinds are reported. SalesReturn 1 is sales
            // and 2 is returns, matching the labels in the report CASE expressions.
            if (chkSales.IsChecked == false && chkReturns.IsChecked == false)
            {
                (new IdeaMessage()).MessageBox("لم يتم اختيار نوع التقرير اذا كان مبيعات او مرتجعات", 10);
                chkSales.Focus();
                return;
            }
            else
            {
                // Only the one-sided choices narrow the query: sales only gives SalesReturn=1, and
                // returns only gives SalesReturn=2.
                if (chkSales.IsChecked == true && chkReturns.IsChecked == false)
                    extraFilter += " SalesReturn=1 and ";
                else if (chkSales.IsChecked == false && chkReturns.IsChecked == true)
                    extraFilter += " SalesReturn=2 and ";
            }

            //no type selected
            if (chkSalesType.IsChecked == false && chkSalesType1.IsChecked == false && chkSalesType2.IsChecked == false &&
                chkSalesType3.IsChecked == false && chkSalesType4.IsChecked == false && chkSalesType5.IsChecked == false)
            {
                (new IdeaMessage()).MessageBox("لم يتم اختيار نوع المبيعات", 10);
                chkSalesType.Focus();
                return;
            }

            // Collects the CustomerType codes for the ticked sales-type boxes as a comma list for
            // an IN clause. The leading comma is added only after the first entry. For example,
            // chkSalesType and chkSalesType4 give "1,5,4, 8", and chkSalesType1 with chkSalesType2
            // gives "2,3 ". Types 1 and 5 are the ones the report CASE labels with the cash key.
            string selectedSalesType = "";

            if (chkSalesType.IsChecked == true)
                selectedSalesType += (selectedSalesType.Length > 0 ? ",1,5 " : "1,5");

            if (chkSalesType1.IsChecked == true)
                selectedSalesType += (selectedSalesType.Length > 0 ? ",2 " : "2");

            if (chkSalesType2.IsChecked == true)
                selectedSalesType += (selectedSalesType.Length > 0 ? ",3 " : "3");
            // chkSalesType4 adds two codes at once. Stray spaces in the list are harmless inside
            // the SQL IN list.
            if (chkSalesType4.IsChecked == true)
                selectedSalesType += (selectedSalesType.Length > 0 ? "," : "") +
                    "4, 8";
            if (chkSalesType5.IsChecked == true)
                selectedSalesType += (selectedSalesType.Length > 0 ? ",9 " : "9");


            // chkSalesType3 is not a CustomerType code and works on the WholeSales flag. Alone, it
            // keeps only WholeSales=1 tickets. With other types, it widens the IN list with an OR
            // on WholeSales=1.
            if (chkSalesType3.IsChecked == true)
            {
                if (selectedSalesType.Length > 0)
                    extraFilter += "(CustomerType In (" + selectedSalesType + ") Or WholeSales=1) AND ";
                else
                    extraFilter += "WholeSales=1 AND ";
            }
            else
            {
                // When chkSalesType3 is unchecked, the "no type selected" check above guarantees
                // that one of the other boxes is ticked. The IN list is therefore never empty
                // here. Wholesale tickets (WholeSales=1) are excluded, and a NULL flag counts as
                // non-wholesale.
                extraFilter += "CustomerType In (" + selectedSalesType + ") AND (WholeSales=0 OR WholeSales Is Null) AND ";
            }


            // The customer condition is keyed on the label text, not on CustomerID being non-zero.
            // The id is written as a plain integer, and the column is qualified as
            // PosTickets.CustomerID because several joined tables have a CustomerID.
            if (lblCustomerName.Text.Length > 0)
                extraFilter = extraFilter + "PosTickets.CustomerID = " + CustomerID.ToString() + " And ";

            // Paid status works like the sales/returns pair. At least one box is required, and
            // ticking both adds no Collected condition. The error focus goes to chkSales, not to
            // the paid boxes.
            if (chkPaid.IsChecked == false && chkUnpaid.IsChecked == false)
            {
                (new IdeaMessage()).MessageBox("يجب تحديد حالة السداد مسددة / غير مسددة", 10);
                chkSales.Focus();
                return;
            }
            else
            {
                if (chkPaid.IsChecked == true && chkUnpaid.IsChecked == false)
                    extraFilter += " Collected=1 and ";
                else if (chkPaid.IsChecked == false && chkUnpaid.IsChecked == true)
                    extraFilter += " Collected=0 and ";
            }

            // Every appended piece ends in "and ", "And " or "AND ", so cutting the last four
            // characters removes only the final connector. For example, "... Collected=1 and "
            // ends as "... Collected=1 ". The result is then prefixed with " Where ".
            if (extraFilter.Length > 0)
                extraFilter = " Where " + extraFilter.Substring(0, extraFilter.Length - 4);

            IdeaReport r = new IdeaReport();

            // The client-accumulated summary is built here as raw SQL, one SELECT per selected
            // branch joined by UNION ALL, and shown through IdeaReport rather than
            // ReportsFunctions.
            if (chkClientAccumelated.IsChecked == true)
            {
                List<string> headersValue;

                // The header list must match the SELECT columns in number and order. The wholesale
                // variant has three more headers for District, City and the sales rep name, and
                // the same Settings.CloudUserClaims.WholeSales flag adds those three columns in
                // the SELECT and GROUP BY below.
                if (Settings.CloudUserClaims.WholeSales)
                {
                    headersValue = new List<string>() {
                        "نوعية البيع",
                        "اسم العميل",
                        "*المجموع",
                        "*الخصم",
                        "*المدفوع",
                        "*الباقى",

                        "المنطقة",
                        "المدينة",
                        "مندوب البيع",

                        "branch",
                        "store",
                        "بواسطة",
                        "المستخدم"
                    };
                }
                else
                {
                    headersValue = new List<string>() {
                        "نوعية البيع",
                        "اسم العميل",
                        "*المجموع",
                        "*الخصم",
                        "*المدفوع",
                        "*الباقى",

                        "branch",
                        "store",
                        "بواسطة",
                        "المستخدم"
                    };
                }

                StringBuilder selectBuilder = new StringBuilder();

                // Each branch gets its own SELECT with tables written as Database..Table, so one
                // statement reads several branch databases. The branch name goes in as a literal
                // with single quotes doubled, so a name containing an apostrophe still gives valid
                // SQL.
                foreach (BranchesClass branch in BranchesCombo._SelectedBranches)
                {
                    if (selectBuilder.Length > 0)
                        selectBuilder.Append(" UNION ALL ");

// The sales-type label comes from CustomerType and WholeSales. Type 2 splits into credit and
// wholesale on the flag, and unmatched types fall to the Arabic literal. Discount is negated for
// sales. Remains adds the discount back for returns: for Total 100, Discount 10 and paid 50, a
// sale leaves 100-10-50=40 and a return leaves 100+10-50=60. Grouping by customer type, names,
// SalesReturn, machine, user and store gives one row per combination of these.
selectBuilder.Append("select Case " +
                        "When CustomerType=1 or CustomerType=5 Then '" + ("cash".Translate()) + "' " +
                        "When Customertype=3 then '" + ("homeDelivery".Translate()) + "' " +
                        "When Customertype=4 then '" + ("CallcenterDelivery".Translate()) + "' " +
                        "When Customertype=9 then '" + ("CreditInsurance".Translate()) + "' " +
                        "When CustomerType=2 And (WholeSales=0 OR WholeSales Is Null) Then '" + ("credit".Translate()) + "' " +
                        "When CustomerType=2 And (WholeSales=1) Then '" + ("wholeSales".Translate()) + "' " +
                        "Else 'نقدية غير مسددة' End SalesType, " +
                        "Case When WholeSales=1 Then Cards.Name Else Customers.Name END CustomerName, " +
                        "Sum(Total) Total, " +
                        "Case When SalesReturn=1 Then (-1*Sum(posTickets.Discount)) Else Sum(posTickets.Discount) End DiscountValue, " +
                        "Sum(PaidByCustomer) PaidByCustomerValue, " +
                        "Sum(Total-Case When SalesReturn=1 Then posTickets.Discount Else (-1*posTickets.Discount) End-PaidByCustomer) Remains" +
                        (Settings.CloudUserClaims.WholeSales ? ", Cards.District, Cards.City, CardsSR.Name" : "") +
                        ", '" + (branch.BranchName ?? "").Replace("'", "''") + "' BranchName" +
                        ", Stores.Name StoreName, MachineName, Users.Login UserLogin From " +
                        (branch.Database + "..Stores Right Join (") +
                        (branch.Database + "..Cards CardsSR Right Join (" +
                        branch.Database + "..Users Right Join (" + branch.Database + "..Cards Right Join ((CustomersAddresses With (NOLOCK) Right Join Customers With (NOLOCK) On CustomersAddresses.CustomerID=Customers.ID) " +
                        "Right Join " + branch.Database + "..posTickets On Customers.ID=" + branch.Database + "..PosTickets.CustomerID) " +
                        "On " + branch.Database + "..Cards.ID=" + branch.Database + "..PosTickets.CustomerID) " +
                        "On " + branch.Database + "..Users.ID=" + branch.Database + "..PosTickets.SalesRepID) " +
                        "On CardsSR.ID=" + branch.Database + "..PosTickets.SalesRepIDW) " +
                        "On " + branch.Database + "..Stores.ID=PosTickets.StoreID ") +
                        extraFilter +
                        " Group By CustomerType, WholeSales, Customers.Name, Cards.Name, SalesReturn" +
                        (Settings.CloudUserClaims.WholeSales ? ", Cards.District, Cards.City, CardsSR.Name" : "") +
                        ", MachineName, Users.Login, Stores.Name");
                }

                // Wrapping the union in a derived table Z lets one ORDER BY sort the combined rows
                // of all branches by customer name.
                string sql = "Select Z.* From (" + selectBuilder.ToString() + ") As Z " +
                    " Order by Z.CustomerName ASC";

                // The header list built above is passed with the SQL. The other arguments are
                // fixed literals for this report.
                r.ShowReport(headersValue, sql, "", "", true, 0, null, "", false, DatabaseTypesEnum.Barracuda, "");
            }
            else if (chkByItems.IsChecked == true)
            {
                // The accumulated item report groups sold lines per item, price and discount. The
                // same item sold at two prices therefore shows as two rows.
                if (chkAccumulated.IsChecked == true)
                {
                    List<string> headersValue = new List<string>() { 
                        "itemId", 
                        "itemName",
                        "packs", 
                        "units",
                        "qnt",
                        "salesPrice", 
                        "discountPercent", 
                        "*total",
                        "currentStock", 
                        "supplier",
                        "department", 
                        "category", 
                        "branch"
                    };

                    // Parts is the line's Parts, or the item's when the line has none. With Parts
                    // 12, Packs 2 and Units 30: PKS = 2 + bigint(2.5) = 4, UTS = 30 - 2*12 = 6,
                    // and QNT = 4.5. At price 10 with discount 20, SalesTotal = 4.5*10*80/100 =
                    // 36. CurrentStock sums WORK rows for the item: packs 5, units 14 and parts 12
                    // give "6 : 2", or "0" when there are none. The '<branchName>' literal and the
                    // branch list are passed together to showReport.
                    ReportsFunctions.showReport(
                        headersValue,
                        BranchesCombo._SelectedBranches,
                        ("salesReport").Translate(),
                        "",

                        //sqlQuery
                        "Select Items.ID, Items.Name ItemName, " +
                        "Sum(PosItems.Packs + Convert(Bigint, PosItems.Units/ Cast(Isnull(PosItems.Parts, Items.Parts) as Float))) PKS, " +
                        "Sum(PosItems.Units - Convert(BigInt, PosItems.Units/ Cast(Isnull(PosItems.Parts, Items.Parts) as Float)) * Isnull(PosItems.Parts, Items.Parts)) UTS, " +
                        "Sum(Packs+Units/Cast(Isnull(PosItems.Parts, Items.Parts) As Float)) QNT, " +
                        "PosItems.SalesPrice SalesPrice, " +
                        "PosItems.Discount Discount, " +
                        "Sum((PosItems.Packs + PosItems.Units / Cast(Isnull(PosItems.Parts, Items.Parts) as Float))*posItems.SalesPrice*(100-PosItems.Discount)/100)" +
                        " SalesTotal, " +
                        "(SELECT Isnull(" +
                        "Format(sum([WORK].Packs)+FLOOR(sum([WORK].Units)/CAST(Isnull(PosItems.Parts, Items.Parts) AS FLOAT)), '0')+CASE WHEN Isnull(PosItems.Parts, Items.Parts)>1 THEN ' : ' + Format(Sum([WORK].units)-(FLOOR(sum([WORK].Units)/CAST(Isnull(PosItems.Parts, Items.Parts) AS FLOAT)))*Isnull(PosItems.Parts, Items.Parts), '0') ELSE '' END" +
                        ", '0')" +
                        " FROM WORK WHERE ITEM_ID=Items.ID) CurrentStock, " +
                        "Suppliers.Name SupplierName, Departments.Name DepartmentName, Categories.Name CategoryName, " +
                        "'<branchName>' BranchName " +
                        "From Customers With (NOLOCK) Right Join " +
                        "(Departments With (NOLOCK) Right Join (Categories With (NOLOCK) Right Join (Suppliers With (NOLOCK) Right Join (items With (NOLOCK) inner join (PosItems inner join PosTickets on PosItems.TicketID = postickets.id) on items.id=positems.itemID) " +
                        "On Suppliers.ID = Items.Vendor_Id) On Categories.ID=Items.Form_ID) On Departments.ID=Items.MainCategoryID) On Customers.ID = PosTickets.CustomerID " +
                        extraFilter + " AND IsContent=0 " +
                        "Group By Items.ID, Items.Name, PosItems.Parts, Items.Parts, PosItems.SalesPrice, PosItems.Discount, Suppliers.Name, Departments.Name, Categories.Name",
                        "ItemName ASC",
                        0, null);
                }
                else
                {
                    // Each header lines up with a SELECT column in order. The trailing zTime
                    // column Z1 has no header of its own and is there for the "Z1 DESC" ordering,
                    // which lists the newest tickets first.
                    List<string> headersValue = new List<string>() { 
                        "id", 
                        "itemId", 
                        "itemName", 
                        "packs", 
                        "units",
                        "qnt",
                        "expiryDate",
                        "salesPrice",
                        "discountPercent", 
                        "*total", 
                        "*vatTotal",
                        "*totalWithVat",
                        "sales",
                        "salesType",
                        "customerName", 
                        "subCustomer", 
                        "offerName", 
                        "date", 
                        "time", 
                        "department", 
                        "category",
                        "currentStock", 
                        "memo", 
                        "branch", 
                        "store",
                        "machine", 
                        "user",
                        "soldBy",
                        "callcenterOfficer"
                    };

                    // This is one row per sold line with no grouping. An ExpDate in year 1900
                    // shows as empty, and other dates are cut to year/month by the first seven
                    // characters of style 111. vatTotal applies VatPercent to the discounted line
                    // total. For example, a net of 36 at 15 percent gives 5.4. For returns with a
                    // ParentSalesID, the memo is prefixed with the translated "returnFrom" text
                    // and the parent ticket id.
                    ReportsFunctions.showReport(
                        headersValue,
                        BranchesCombo._SelectedBranches,
                        ("salesReport").Translate(),
                        "",

                        //sqlQuery
                        "Select Postickets.id TicketID, " +
                        "Items.ID ItemsID, Items.Name ItemName, " +
                        "Packs, Units, Packs+Units/Cast(Isnull(PosItems.Parts, Items.Parts) As Float) QNT, " +
                        "Case When datepart(year, ExpDate)=1900 THEN NULL Else Convert(Varchar(7), ExpDate, 111) End ExpiryDate, " +
                        "PosItems.SalesPrice SalesPrice, PosItems.Discount, " +
                        "DBO.FormatNumber((Packs+Units/Cast(Isnull(PosItems.Parts, Items.Parts) as Float))*posItems.SalesPrice*(100-PosItems.Discount)/100) SalesTotal, " +
                        "DBO.FormatNumber((Packs+Units/Cast(Isnull(PosItems.Parts, Items.Parts) as Float))*posItems.SalesPrice*(100-PosItems.Discount)/100*VatPercent/100) vatTotal, " +
                        "DBO.FormatNumber((Packs+Units/Cast(Isnull(PosItems.Parts, Items.Parts) as Float))*posItems.SalesPrice*(100-PosItems.Discount)/100*(VatPercent/100+1)) totalWithVat, " +
                        "Case When SalesReturn=1 Then '" + ("sales".Translate()) + "' else '" + ("returns".Translate()) + "' End SalesReturn, " +
                        "Case When CustomerType=1 or CustomerType=5 Then '" + ("cash".Translate()) + "' " +
                        "When Customertype=3 then '" + ("homeDelivery".Translate()) + "' " +
                        "When Customertype=4 then '" + ("CallcenterDelivery".Translate()) + "' " +
                        "When Customertype=9 then '" + ("CreditInsurance".Translate()) + "' " +
                        "When CustomerType=2 And (WholeSales=0 OR WholeSales Is Null) Then '" + ("credit".Translate()) + "' " +
                        "When CustomerType=2 And (WholeSales=1) Then '" + ("wholeSales".Translate()) + "' " +
                        "Else 'نقدية غير مسددة' End SalesType, " +
                        "Case When WholeSales=1 Then CustomerCard.Name Else Customers.Name END CustomerName, " +
                        "SubCustomer.Name, Offers.OfferName, " +
                        "Convert(Varchar(10), ztime, 111) TicketDate, " +
                        "Convert(VarChar(5), ztime, 108) TicketTime, Departments.Name DepartmentName, Categories.Name CategoryName, " +
                        "(SELECT Isnull(" +
                        "Format(sum([WORK].Packs)+FLOOR(sum([WORK].Units)/CAST(Items.Parts AS FLOAT)), '0')+CASE WHEN Items.Parts>1 THEN ' : ' + Format(Sum([WORK].units)-(FLOOR(sum([WORK].Units)/CAST(Items.Parts AS FLOAT)))*Items.Parts, '0') ELSE '' END"
                        + ", '0') FROM WORK WHERE ITEM_ID=ITEMS.ID) CurrentStock, " +
                        "(Case When SalesReturn=2 AND ParentSalesID Is Not Null Then '" + ("returnFrom".Translate()) + ": '+Cast(ParentSalesID As Varchar) + ' - '  + PosTickets.xMemo ELSE PosTickets.xMemo END) xMemo, " +
                        "'<branchName>' BranchName, " +
                        "Stores.Name StoreName, MachineName, Users.Login, IsNull(Employees.Name, '') EmployeeName, " +
                        "CallCenterEmp.Name, " +
                        "zTime Z1 From " +

                        "Customers SubCustomer Right Join (Offers Right Join (Employees CallCenterEmp With (NOLOCK) Right Join (Cards CardsSR Right Join (Stores Right Join (Employees With (NOLOCK) " +
                        "RIGHT JOIN (Users Right Join ((CustomersAddresses With (NOLOCK) " +
                        "Right Join Customers With (NOLOCK) On CustomersAddresses.CustomerID=Customers.Id) " +
                        "Right Join (Cards CustomerCard Right Join " +
                        "(Departments With (NOLOCK) Inner Join (Categories With (NOLOCK) Inner Join " +
                        "(Items With (NOLOCK) inner join (PosItems inner join PosTickets on PosItems.TicketID = Postickets.id) on Items.id=Positems.itemID) On Categories.ID = Items.Form_ID) On Departments.ID=Items.MainCategoryID) On CustomerCard.ID=Postickets.CustomerID) " +
                        "On Customers.ID = PosTickets.CustomerID) On Users.ID = PosTickets.SalesRepID) ON Employees.ID=POSTICKETS.PINNUMBER) " +
                        "On Stores.ID=PosTickets.StoreID) On CardsSR.ID=PosTickets.SalesRepIDW) On CallCenterEmp.ID=PosTickets.CallcenterOfficerID) On Offers.ID=ItemsOfferID) " +
                        "ON SubCustomer.ID=PosTickets.SubCustomerID " +

                        extraFilter + " AND IsContent=0",
                        "Z1 DESC",
                        0, null);
                }
            }
            else if (chkByCategories.IsChecked == true)
            {
                // The category report sums quantity times sales price per department and category.
                // Unlike the item reports, it does not apply the line discount. The inner joins
                // drop items that have no category or department.
                List<string> headersValue = new List<string>() { 
                    "department", 
                    "category",
                    "*total", 
                    "branch"
                };

                ReportsFunctions.showReport(
                    headersValue,
                    BranchesCombo._SelectedBranches,
                    ("salesReport").Translate(),
                    "",

                    //sqlQuery
                    "Select Departments.Name DepartmentName, Categories.Name CategoryName, " +
                    "Sum((Packs + Units / Cast(Isnull(PosItems.Parts, Items.Parts) as Float)) * posItems.SalesPrice) as xTotal, " +
                    "'<branchName>' BranchName " +
                    "From Departments With (NOLOCK) Inner Join (Categories With (NOLOCK) Inner Join " +
                    "(items With (NOLOCK) inner join (PosItems inner join PosTickets on PosItems.TicketID = postickets.id) on items.id=positems.itemID) " +
                    "On Categories.ID = Items.Form_ID) On Departments.ID=Items.MainCategoryID " +
                    extraFilter + " AND IsContent=0 " +
                    "Group by Departments.Name, Categories.Name",
                    "DepartmentName ASC, CategoryName ASC",
                    0, null);
            }
            else
            {
                // Maps sales channel ids to names from Settings.SalesChannels and passes the map
                // to showReport together with the ChannelID column in the query. Dictionary.Add
                // throws if two rows share an id.
                Dictionary<int, string> salesChannels = new Dictionary<int, string>();
                foreach (DataRow channelRow in Settings.SalesChannels.Rows)
                    salesChannels.Add(channelRow["id"].ToInt(), channelRow["name"].ToString());

                // These headers follow the invoice SELECT columns in order, ending with
                // "orderChannel" for ChannelID. Z1 again has no header and only orders the rows.
                List<string> headersValue = new List<string>() { 
                    "id", 
                    "invoiceCode", 
                    "sales", 
                    "salesType",
                    "customerName", 
                    "subCustomer", 
                    "date", 
                    "time",
                    "الوقت بالدقائق لانهاء العملية",
                    "*subTotal", 
                    "*discountOnItems",
                    "*discountOnTotal",
                    "*vat", 
                    "*total",
                    "*paidByCustomer", 
                    "*remains",
                    "*paidInCash", 
                    "*paidByVouchers",
                    "*paidByCards",
                    "creditDebitCardName",
                    "offerName",
                    "deliveryBoy",
                    "*deliveryCharge",
                    "branch", 
                    "store",
                    "machine", 
                    "user",
                    "soldBy",
                    "callcenterOfficer",
                    "collectionEmployee",
                    "memo",
                    "receiptSent",
                    "orderChannel"
                };


                // Duration is the number of minutes from zTime to zEndTime, and it is 0 when there
                // is no end time. SubTotal adds DiscountOnItems back onto SubTotal, with a NULL
                // SubTotal taken as 0. PaidInCash is what remains after card and voucher payments:
                // paid 100, card 30 and vouchers 20 give 50. Only this report labels CustomerType
                // 8, and the invoice code column takes InvoiceCode for wholesale tickets and
                // ReceiptCode otherwise.
                ReportsFunctions.showReport(
                    headersValue,
                    BranchesCombo._SelectedBranches,
                    ("salesReport").Translate(),
                    "",

                    //sqlQuery
                    "select PosTickets.ID TicketID, Case When WholeSales=1 Then InvoiceCode ELSE ReceiptCode END, Case When SalesReturn=1 Then '" + ("sales".Translate()) + "' else '" + ("returns".Translate()) + "' End SalesOrReturns, " +
                    "Case When CustomerType=1 or CustomerType=5 Then '" + ("cash".Translate()) + "' " +
                    "When Customertype=3 then '" + ("homeDelivery".Translate()) + "' " +
                    "When Customertype=4 then '" + ("CallcenterDelivery".Translate()) + "' " +
                    "When Customertype=8 then '" + ("collectFromBranch".Translate()) + "' " +
                    "When Customertype=9 then '" + ("CreditInsurance".Translate()) + "' " +
                    "When CustomerType=2 And (WholeSales=0 OR WholeSales Is Null) Then '" + ("credit".Translate()) + "' " +
                    "When CustomerType=2 And (WholeSales=1) Then '" + ("wholeSales".Translate()) + "' " +
                    "Else 'نقدية غير مسددة' End SalesType, " +
                    "Case When WholeSales=1 Then CustomerCard.Name Else Customers.Name END CustomerName, SubCustomer.Name, " +
                    "Convert(Varchar(10), ztime, 111) 'date', " +
                    "Convert(Varchar(5), ztime, 108) 'time', " +
                    "DateDiff(minute, zTime, Isnull(zEndTime, zTime)) Duration, " +
                    "Isnull(SubTotal, 0)+DiscountOnItems SubTotal, DiscountOnItems, PosTickets.Discount, VatValue, Total, PaidByCustomer, " +
                    "Isnull(Total-PaidByCustomer, 0) Remains, " +
                    "PaidByCustomer-PaymentByCardAmount-paidByVouchers PaidInCash, paidByVouchers, " +
                    "PaymentByCardAmount, CreditDebitCards.Name CreditDebitCard, Offers.OfferName, " +
                    "CardsDeliveryBoy.Name DeliveryBoyName, DeliveryChargeValue, " +
                    "'<branchName>' BranchName, Stores.Name StoreName, MachineName, Users.Login, IsNull(Employees.Name, '') EmployeeName, " +
                    "CallCenterEmp.Name, CollectionEmployee.Name, " +
                    "(Case When SalesReturn=2 AND ParentSalesID Is Not Null Then '" + ("returnFrom".Translate()) + ": '+Cast(ParentSalesID As Varchar) + ' - '  + xMemo ELSE xMemo END) xMemo, receiptSent, ChannelID, " +
                    "zTime Z1 From Employees CollectionEmployee Right Join (Customers SubCustomer " +
                    "Right Join (CreditDebitCards Right Join (Offers Right Join (Employees CallCenterEmp With (NOLOCK) Right Join (Cards CustomerCard Right Join (Stores Right Join (Cards CardsDeliveryBoy With (NOLOCK) " +
                    "Right Join (Employees With (NOLOCK) Right Join (Users Right Join " +
                    "(Customers With (NOLOCK) Right Join posTickets On Customers.ID = PosTickets.CustomerID) " +
                    "On Users.ID = PosTickets.SalesRepID) On Employees.ID=PosTickets.PinNumber) On CardsDeliveryBoy.Id=PosTickets.DeliveryBoyId) " +
                    "On Stores.ID = PosTickets.StoreId) ON CustomerCard.Id=PosTickets.CustomerID) On CallCenterEmp.ID=PosTickets.CallcenterOfficerID) On Offers.ID=PosTickets.OfferID) On CreditDebitCards.ID=PosTickets.PaymentCardID) On SubCustomer.ID=PosTickets.SubCustomerID) " +
                    "On CollectionEmployee.ID=CollectionEmployeeID " +
                    extraFilter,
                    "Z1 DESC",
                    30, salesChannels);
            }
        }

        /// <summary>
        /// Opens the selector on the "CreditCustomers2" source and stores its id and name. The
        /// label text then decides whether the customer filter is applied.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            int selectedId = 0;
            string selectedName = "";
            IdeaMessage msg = new IdeaMessage();

            msg.Selector(IdeaSettings.MasterDataSource, "CreditCustomers2", out selectedId, out selectedName, null, 0, null, 0);

            CustomerID = selectedId;
            lblCustomerName.Text = selectedName;
        }

        /// <summary>
        /// Does the same as the credit-customer button with the "Customers" source. Both buttons
        /// overwrite the same CustomerID and label, so the last choice wins.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            int selectedId = 0;
            string selectedName = "";
            IdeaMessage msg = new IdeaMessage();

            msg.Selector(IdeaSettings.MasterDataSource, "Customers", out selectedId, out selectedName, null, 0, null, 0);

            CustomerID = selectedId;
            lblCustomerName.Text = selectedName;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Wraps an SQL expression in dbo.FormatNumber, for example "Total" becomes
        /// "dbo.FormatNumber(Total)".
        /// </summary>
        private string AdjustSelectDecimal(string value)
        {
            return "dbo.FormatNumber(" + value + ")";
        }

        /// <summary>
        /// Builds an SQL CASE from three fragments. For example, ("a=1", "x", "y") gives "case when
        /// a=1 Then x Else y End". The fragments are joined as given, so each must already be valid
        /// SQL.
        /// </summary>
        private string AdjustIIF(string iif, string value1, string value2)
        {
            return "case when " + iif + " Then " + value1 + " Else " + value2 + " End";
        }

        /// <summary>
        /// The null checks in these Checked handlers return early when the controls they change are
        /// not created yet, which can happen while InitializeComponent is still loading the XAML.
        /// This handler only hides the client-accumulated box and never shows it again.
        /// </summary>
        private void chkSalesType_Checked(object sender, RoutedEventArgs e)
        {
            if (chkClientAccumelated == null)
                return;

            if (chkSalesType.IsChecked == true)
                chkClientAccumelated.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Makes by-items and by-categories mutually exclusive. Choosing items also resets
        /// "accumulated" to unchecked and shows it, because that option refines only the item
        /// report.
        /// </summary>
        private void chkByItems_Checked(object sender, RoutedEventArgs e)
        {
            if (chkAccumulated == null || chkByCategories == null)
                return;

            if (chkByItems.IsChecked == true)
            {
                chkByCategories.IsChecked = false;
                chkAccumulated.IsChecked = false;
                chkAccumulated.Visibility = Visibility.Visible;
            }
            else
            {
                chkAccumulated.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Choosing categories unchecks by-items and hides "accumulated", since the category report
        /// ignores it. Leaving categories shows it again.
        /// </summary>
        private void chkByCategories_Checked(object sender, RoutedEventArgs e)
        {
            if (chkAccumulated == null || chkByItems == null)
                return;

            if (chkByCategories.IsChecked == true)
            {
                chkByItems.IsChecked = false;
                chkAccumulated.Visibility = Visibility.Hidden;
            }
            else
            {
                chkAccumulated.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows prePaidbtn only while chkSalesType1 is ticked.
        /// </summary>
        private void chkSalesType1_Checked(object sender, RoutedEventArgs e)
        {
            if (prePaidbtn == null)
                return;

            if (chkSalesType1.IsChecked == true)
                prePaidbtn.Visibility = Visibility.Visible;
            else
                prePaidbtn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows deliverybtn only while chkSalesType2 is ticked. chkSalesType2 adds CustomerType 3
        /// to the filter, which the report CASE labels with the homeDelivery key.
        /// </summary>
        private void chkSalesType2_Checked(object sender, RoutedEventArgs e)
        {
            if (deliverybtn == null)
                return;

            if (chkSalesType2.IsChecked == true)
                deliverybtn.Visibility = Visibility.Visible;
            else
                deliverybtn.Visibility = Visibility.Hidden;
        }
    }
}
