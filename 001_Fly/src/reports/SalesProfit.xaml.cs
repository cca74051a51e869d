/*
 * Validates a date, time and sales-type filter, then builds a SQL Server query for sales profit.
 * It hands that query to ReportsFunctions.showReport with column captions, the selected branches,
 * a title and a date subtitle. ShowReportButton_Click does all the work in order: it checks that
 * both dates are present and parse, fills default times and derives the dt1 to dt2 range. It then
 * turns the checkboxes into a WHERE prefix and chooses between a per-item query and a per-ticket
 * grouped query. Any failed check shows an error, focuses the offending control and returns before
 * a report is shown.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Privemex.Framework;
using System.Windows.Controls;

namespace Fly
{
    public partial class SalesProfit : IdeaMdiChild
    {
        public SalesProfit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wraps its arguments in a SQL CASE expression as text, e.g. ("a=1", "x", "y") gives "case
        /// when a=1 Then x Else y End".
        /// </summary>
        private string AdjustIIF(string iif, string value1, string value2)
        {
            return ("case when " + iif + " Then " + value1 + " Else " + value2 + " End");
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime dt1;
            DateTime dt2;
            string whereCondition;

            // The two date fields must be filled together: a From date without a To date is
            // rejected here, and each given date must parse.
            if (!string.IsNullOrEmpty(this.DateFrom._Text))
            {
                DateTime _temp;
                if (!DateTime.TryParse(this.DateFrom._Text, out _temp))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.error);
                    this.DateFrom.Focus();

                    return;
                }

                if (!string.IsNullOrEmpty(this.DateTo._Text))
                {
                    if (!DateTime.TryParse(this.DateTo._Text, out _temp))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.error);
                        this.DateTo.Focus();

                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني", IdeaMessage.DialogIcons.error);
                    this.DateTo.Focus();

                    return;
                }
            }

            // Mirrors the check above from the To side, so a To date without a From date is
            // rejected.
            if (!string.IsNullOrEmpty(this.DateTo._Text))
            {
                DateTime _temp;
                if (!DateTime.TryParse(this.DateTo._Text, out _temp))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.error);
                    this.DateTo.Focus();

                    return;
                }

                if (!string.IsNullOrEmpty(this.DateFrom._Text))
                {
                    if (!DateTime.TryParse(this.DateFrom._Text, out _temp))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.error);
                        this.DateFrom.Focus();

                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول", IdeaMessage.DialogIcons.error);
                    this.DateFrom.Focus();

                    return;
                }
            }

            // Blank times default to the whole day and are written back into the controls, so they
            // stay visible on screen after the report.
            if (string.IsNullOrEmpty(this.TimeFrom._Text)) this.TimeFrom._Text = "00:00";
            if (string.IsNullOrEmpty(this.TimeTo._Text)) this.TimeTo._Text = "23:59";

            if (!string.IsNullOrEmpty(this.DateFrom._Text))
            {
                // DateTo is known to be filled here, because the checks above reject one date
                // without the other. Seconds are appended so whole minutes are covered: From gets
                // :00, and a To time of 23:59 becomes 23:59:59, which makes the last minute
                // inclusive.
                if (!DateTime.TryParse(this.DateFrom._Text + " " + this.TimeFrom._Text + ":00", out dt1))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", IdeaMessage.DialogIcons.error);
                    this.TimeFrom.Focus();

                    return;
                }
                if (!DateTime.TryParse(this.DateTo._Text + " " + this.TimeTo._Text + ":59", out dt2))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", IdeaMessage.DialogIcons.error);
                    this.TimeTo.Focus();

                    return;
                }
            }
            else
            {
                // With no dates entered, the range runs from midnight one year ago to 23:59:59
                // today; formatting and parsing the string back drops the time of day.
                DateTime now = DateTime.Now;
                now = now.AddYears(-1);
                dt1 = DateTime.Parse(now.ToString("yyyy/MM/dd 00:00:00"));
                now = DateTime.Now;
                dt2 = DateTime.Parse(now.ToString("yyyy/MM/dd 23:59:59"));
            }

            whereCondition = "";

            // At least one of the six sales-type boxes must be checked, which guarantees
            // customerType is non-empty whenever chkSalesType3 is unchecked.
            if (this.chkSalesType.IsChecked == false && this.chkSalesType1.IsChecked == false && this.chkSalesType2.IsChecked == false &&
                this.chkSalesType3.IsChecked == false && this.chkSalesType4.IsChecked == false && this.chkSalesType5.IsChecked == false)
            {
                new IdeaMessage().MessageBox("لم يتم اختيار نوع المبيعات", IdeaMessage.DialogIcons.error);
                this.chkSalesType.Focus();

                return;
            }

            string customerType = "";

            // Each box adds its CustomerType codes to a comma list: chkSalesType gives 1 and 5,
            // chkSalesType1 gives 2, chkSalesType2 gives 3, chkSalesType5 gives 9, and
            // chkSalesType4 gives 4 and 8. Checking chkSalesType and chkSalesType2 gives "1,5,3".
            if (this.chkSalesType.IsChecked == true) customerType += customerType.Length > 0 ? ",1,5" : "1,5";
            if (this.chkSalesType1.IsChecked == true) customerType += customerType.Length > 0 ? ",2" : "2";
            if (this.chkSalesType2.IsChecked == true) customerType += customerType.Length > 0 ? ",3" : "3";
            if (this.chkSalesType5.IsChecked == true) customerType += customerType.Length > 0 ? ",9" : "9";
            if (this.chkSalesType4.IsChecked == true) customerType += customerType.Length > 0 ? ",4,8" : "4,8";

            // chkSalesType3 selects WholeSales=1 rows, ORed with any chosen types; with only that
            // box checked, the condition is the wholesale test alone.
            if (this.chkSalesType3.IsChecked == true)
            {
                if (customerType.Length > 0)
                {
                    whereCondition = "(CustomerType In (" + customerType + ") Or WholeSales=1) AND ";
                }
                else
                {
                    whereCondition = "WholeSales=1 AND ";
                }
            }
            else
            {
                // Without chkSalesType3, wholesale rows are excluded, so "1,5,3" yields
                // "CustomerType In (1,5,3) AND (WholeSales=0 OR WholeSales Is Null) AND ". The
                // trailing AND lets the condition sit directly before IsContent=0 in both queries.
                whereCondition = "CustomerType In (" + customerType + ") AND (WholeSales=0 OR WholeSales Is Null) AND ";
            }


            // Gives a per-item report, with one row per PosItems line showing quantity, prices
            // after discounts, cost and profit; the subtitle appears only when a From date was
            // entered. Both queries label CustomerType with a translated name and split code 2
            // into credit or wholesale by WholeSales. Both also bound zTime by dt1 and dt2 through
            // IdeaAdo.FormatFullDate.
            if (this.chkByItems.IsChecked == true)
            {
                // Quantity is Packs plus Units over Parts, with Parts taken from PosItems or else
                // from Items, so 2 packs and 6 units at 12 parts is 2.5. The line price applies
                // the item discount and then the ticket discount, spread by
                // PosTickets.Discount/SubTotal: price 100, item discount 10 and ticket discount 9
                // on subtotal 90 give 100*90/100*(100-10)/100 = 81. Profit is that price times
                // quantity minus quantity times Cost. A zero SubTotal skips the ticket discount,
                // and a zero SalesPrice gives a 0 percent discount.
                ReportsFunctions.showReport(new List<string>() { "salesId", "operation", "date", "time", "itemId", "itemName", "salesPrice", "salesPriceAfterDiscount", "discountPercent", "costPrice", "packs", "units", "*total", "*totalCost", "*profit", "customerName", "subCustomer", "offerName", "department", "category", "supplier", "branch", "user", "employee" },
                    this.BranchesCombo._SelectedBranches, "تقرير ارباح المبيعات بالاصناف", (DateFrom._Text.Length > 0 ? ("From " + dt1.ToString() + " To " + dt2.ToString()) : ""),

                    "SELECT TicketId, Case When CustomerType=1 or CustomerType=5 Then '" + "cash".Translate() + "' When Customertype=3 then '" + "homeDelivery".Translate() + "' When Customertype=4 then '" + "CallcenterDelivery".Translate() + "' When Customertype=8 then '" + "collectFromBranch".Translate() + "' When Customertype=9 then '" + "CreditInsurance".Translate() + "' When CustomerType=2 And (WholeSales=0 OR WholeSales Is Null) Then '" + "credit".Translate() + "' When CustomerType=2 And (WholeSales=1) Then '" + "wholeSales".Translate() + "' Else 'نقدية غير مسددة' End SalesType, Convert(Varchar(10), ztime, 111) TicketDate, Convert(VarChar(5), ztime, 108) TicketTime, ItemID, items.name, positems.SalesPrice, (positems.SalesPrice*(100-PosItems.Discount)/100)*Case When SubTotal=0 Then 1 Else (100-PosTickets.Discount/SubTotal*100)/100 End SalesPriceAfterDiscount, Case When PosItems.SalesPrice=0 Then 0 Else (positems.SalesPrice*PosItems.Discount/100)/positems.SalesPrice*100+((PosItems.SalesPrice-(positems.SalesPrice*PosItems.Discount/100))*Case When SubTotal=0 Then 1 Else (PosTickets.Discount/SubTotal*100) End/100)/positems.SalesPrice*100 End DiscountPercent, Cost, Packs, Units, (Packs+Units/Cast(IsNull(PosItems.Parts, Items.Parts) as Float))*positems.SalesPrice*(100-PosItems.Discount)/100*Case When SubTotal=0 Then 1 Else (100-PosTickets.Discount/SubTotal*100)/100 End SalesValue, (Packs+Units/Cast(IsNull(PosItems.Parts, Items.Parts) as Float))*PosItems.Cost CostValue, (Packs+Units/Cast(IsNull(PosItems.Parts, Items.Parts) as Float))*positems.SalesPrice*(100-PosItems.Discount)/100*Case When SubTotal=0 Then 1 Else (100-PosTickets.Discount/SubTotal*100)/100 End - (Packs+Units/Cast(IsNull(PosItems.Parts, Items.Parts) as Float))*PosItems.Cost Profit, Case When WholeSales=1 Then CustomerCard.Name Else Customers.Name END CustomerName, SubCustomers.Name, Offers.OfferName, departments.Name DepartmentName, Categories.name CategoryName, Suppliers.Name SupplierName, '<branchName>' BranchName, Users.Login UserName, Employees.Name EmployeeName " +
                    "FROM Offers Right Join (Customers SubCustomers Right JOIN (Cards CustomerCard Right Join (Employees With (NOLOCK) Right Join (Users Right Join (Customers With (NOLOCK) Right Join (Suppliers With (NOLOCK) INNER JOIN (Categories With (NOLOCK) INNER join (Departments With (NOLOCK) INNER JOIN Items With (NOLOCK) ON departments.ID = Items.MainCategoryID) ON Categories.id=Items.form_id) ON Suppliers.Id=Items.vendor_id INNER JOIN (PosItems INNER Join PosTickets On PosItems.TIcketId=Postickets.Id) ON items.Id = posItems.ItemID) On Customers.ID=PosTickets.CustomerID) On Users.ID=PosTickets.SalesRepID) On Employees.ID=PosTickets.PinNumber) ON CustomerCard.Id=PosTickets.CustomerID) ON SubCustomers.ID=SubCustomerID) ON Offers.ID=ItemsOfferId WHERE " + whereCondition + " IsContent=0 AND zTime >= " + IdeaAdo.FormatFullDate(dt1, DatabaseTypesEnum.SqlServer) +
                    " And zTime <= " + IdeaAdo.FormatFullDate(dt2, DatabaseTypesEnum.SqlServer));
            }
            else
            {
                // Gives a per-ticket report grouped by ticket. Cost sums (Packs + Bonus +
                // Units/Parts)*Cost over the ticket's items, so bonus quantities add cost, and
                // profit is Total minus that cost. SubTotal is shown with DiscountOnItems added
                // back. DiscountPercent is both discounts over that gross amount: 5 on items, 10
                // on the ticket and SubTotal 85 give 15/90*100 ≈ 16.7. A zero SubTotal or Total
                // yields 0 percent instead of dividing.
                ReportsFunctions.showReport(new List<string>() { "salesId", "salesType", "date", "time", "*subTotal", "*discountOnItems", "*discountOnTotal", "*vat", "*total", "discountPercent", "*totalCost", "*profit", "profitPercent", "customerName", "subCustomer", "offerName", "collected", "branch", "user", "employee" },
                    this.BranchesCombo._SelectedBranches, "salesProfit".Translate(), (DateFrom._Text.Length > 0 ? ("From " + dt1.ToString() + " To " + dt2.ToString()) : ""),
                    "Select PosTickets.Id TicketId, Case When CustomerType=1 or CustomerType=5 Then '" + "cash".Translate() + "' When Customertype=3 then '" + "homeDelivery".Translate() + "' When Customertype=4 then '" + "CallcenterDelivery".Translate() + "' When Customertype=8 then '" + "collectFromBranch".Translate() + "' When Customertype=9 then '" + "CreditInsurance".Translate() + "' When CustomerType=2 And (WholeSales=0 OR WholeSales Is Null) Then '" + "credit".Translate() + "' When CustomerType=2 And (WholeSales=1) Then '" + "wholeSales".Translate() + "' Else 'نقدية غير مسددة' End SalesType, Convert(Varchar(10), ztime, 111) TicketDate, Convert(VarChar(5), ztime, 108) TicketTime, Isnull(SubTotal, 0)+DiscountOnItems SubTotal, DiscountOnItems, PosTickets.Discount, VatValue, Total, CASE WHEN SubTotal=0 THEN 0 ELSE (PosTickets.Discount+DiscountOnItems) / (SubTotal+DiscountOnItems) * 100 END DiscountPercent, sum((Packs + Isnull(Bonus, 0) + Units / Convert(Float, IsNull(PosItems.Parts, Items.Parts))) * Cost) TotalCost, Total-(sum((Packs+Isnull(Bonus, 0)+Units/Convert(Float, IsNull(PosItems.Parts, Items.Parts)))*Cost)) TotalProfit, Case When Total = 0 Then 0 else (Total-(sum((Packs+Isnull(Bonus, 0)+Units/Convert(Float, IsNull(PosItems.Parts, Items.Parts)))*Cost)))/Total * 100 END ProfitPercent, Case When WholeSales=1 Then CustomerCard.Name Else Customers.Name END CustomerName, SubCustomers.Name, Offers.OfferName, Case When Collected=1 Then 'مسددة' Else 'غير مسددة' End IsCollected, '<branchName>' BranchName, Users.Login UserName, Employees.Name EmployeeName " +
                    "From Customers SubCustomers Right Join (Offers Right Join (Cards CustomerCard Right Join (Employees With (NOLOCK) Right Join (Users Right Join (Customers With (NOLOCK) Right Join (Items With (NOLOCK) Inner Join (PosItems Inner Join PosTickets On PosItems.TicketID = PosTickets.ID) On Items.ID = PosItems.ItemID) On Customers.ID = PosTickets.CustomerID) On Users.ID=PosTickets.SalesRepID) On Employees.ID=PosTickets.PinNumber) ON CustomerCard.Id=PosTickets.CustomerID) On Offers.ID=PosTickets.OfferID) ON SubCustomers.ID=SubCustomerID Where " + whereCondition + " IsContent=0 AND zTime>=" + IdeaAdo.FormatFullDate(dt1, DatabaseTypesEnum.SqlServer) +
                    " And zTime<=" + IdeaAdo.FormatFullDate(dt2, DatabaseTypesEnum.SqlServer) + " Group by PosTickets.Id, CustomerType, zTime, DiscountOnItems, VatValue, SubTotal, PosTickets.Total, PosTickets.Discount, SalesReturn, Customers.Name, Collected, WholeSales, Users.Login, Employees.Name, CustomerCard.Name, SubCustomers.Name, Offers.OfferName");
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
