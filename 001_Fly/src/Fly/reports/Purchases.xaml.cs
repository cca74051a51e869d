/*
 * Builds a purchases report across the selected branches in one of four shapes chosen by check
 * boxes: accumulated per item, per invoice line, accumulated per vendor, or a plain invoice list.
 * The vendor radio button fills VendorID through a selector dialog, and the check-box handlers
 * keep the mode boxes consistent. On show, the date fields are validated and a shared WHERE clause
 * is built from vendor, date range and settlement state. One query per branch is then joined with
 * UNION ALL, wrapped for ordering and passed with the grid column keys to IdeaReport.
 */
namespace Fly
{
    using Privemex.Framework;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Purchases : IdeaMdiChild
    {

        /// <summary>
        /// Selected supplier id. A value of 0 means no vendor filter, and the id is passed back to
        /// the selector as the current choice.
        /// </summary>
        private int VendorID;

        public Purchases()
        {
            this.InitializeComponent();
        }

        private void chkByItems_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers calls made while the XAML is still loading and chkAccumulated
            // does not exist yet. Accumulation applies only to the by-items report, so the box is
            // shown only while that report is chosen.
            if (this.chkAccumulated != null)
            {
                if (this.chkByItems.IsChecked == true)
                {
                    this.chkAccumulated.Visibility = Visibility.Visible;
                }
                else
                {
                    this.chkAccumulated.Visibility = Visibility.Hidden;
                }
            }
        }

        private void chkVendAccum_Checked(object sender, RoutedEventArgs e)
        {
            if (this.chkByItems != null)
            {
                if (this.chkVendAccum.IsChecked == true)
                {
                    // The report checks chkByItems before chkVendAccum, so it must be cleared here
                    // or the vendor totals report could never be reached.
                    this.chkByItems.IsChecked = false;
                    this.chkByItems.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.chkByItems.Visibility = Visibility.Visible;
                }
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            int selectedID = 0;
            string selectedName = "";
            IdeaMessage message = new IdeaMessage();
            // Opens a supplier picker that starts at the current VendorID; its outputs overwrite
            // the stored id and the label.
            message.Selector(IdeaSettings.MasterDataSource, "Suppliers", out selectedID, out selectedName, null, this.VendorID, null, 0, "");
            this.VendorID = selectedID;
            this.Vendorlabel.Text = selectedName;
            // An id of 0 means nothing was picked, so the all-vendors option is checked again.
            if (this.VendorID == 0)
            {
                this.AllVendoers.IsChecked = true;
            }
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime fromDate;
            DateTime toDate;
            DateTime parsedDate;

            // The two blocks check the dates from both sides: if either date is entered, the other
            // is required and both must parse. Otherwise a message is shown, the faulty field gets
            // focus and no report is built.
            if (!string.IsNullOrEmpty(this.DateFrom._Text))
            {
                if (!DateTime.TryParse(this.DateFrom._Text, out parsedDate))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    this.DateFrom.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(this.DateTo._Text))
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني", 10);
                    this.DateTo.Focus();
                    return;
                }
                if (!DateTime.TryParse(this.DateTo._Text, out parsedDate))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    this.DateTo.Focus();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(this.DateTo._Text))
            {
                if (!DateTime.TryParse(this.DateTo._Text, out parsedDate))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    this.DateTo.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(this.DateFrom._Text))
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول", 10);
                    this.DateFrom.Focus();
                    return;
                }
                if (!DateTime.TryParse(this.DateFrom._Text, out parsedDate))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    this.DateFrom.Focus();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(this.DateFrom._Text))
            {
                // The appended times make the range cover whole days, from midnight of the first
                // date to 23:59 of the second.
                if (!DateTime.TryParse(this.DateFrom._Text + " 00:00:00", out fromDate))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    return;
                }
                if (!DateTime.TryParse(this.DateTo._Text + " 23:59:00", out toDate))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    return;
                }
            }
            else
            {
                // Without dates, the range runs from midnight one year ago to 23:59:59 today.
                fromDate = DateTime.Parse(DateTime.Now.AddYears(-1).ToString("yyyy/MM/dd 00:00:00"));
                toDate = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd 23:59:59"));
            }

            string condition = "";
            // Each piece ends with 'and ' so the pieces can be chained; the last one is trimmed
            // below.
            if (this.VendorID > 0)
            {
                condition = "PurchaseInvoices.vendor_id = " + this.VendorID.ToString() + " and ";
            }
            // The date range is added only when dates were entered; fromDate is parsed again here
            // from the same text.
            if (this.DateFrom._Text.Length > 1 && DateTime.TryParse(this.DateFrom._Text + " 00:00:00", out fromDate))
            {
                // toDate was set in the validated block above.
                condition += " inv_date >= " + IdeaAdo.FormatFullDate(fromDate, DatabaseTypesEnum.SqlServer)
                    + " And inv_date <= " + IdeaAdo.FormatFullDate(toDate, DatabaseTypesEnum.SqlServer) + " and ";
            }

            // Only a single checked box filters: unsettled only gives Settled = 0, and settled
            // only gives 1 or -1. Both checked means no filter. Neither checked is treated as
            // both, and the boxes are re-checked to show it.
            if (this.chkNotSettled.IsChecked == true && this.chkSettled.IsChecked == false)
            {
                condition += "Settled = 0 and ";
            }
            else if (this.chkNotSettled.IsChecked == false && this.chkSettled.IsChecked == true)
            {
                condition += "(Settled = 1 or Settled = -1) and ";
            }
            else if (this.chkNotSettled.IsChecked == false && this.chkSettled.IsChecked == false)
            {
                this.chkNotSettled.IsChecked = true;
                this.chkSettled.IsChecked = true;
            }

            if (condition.Length > 0)
            {
                // Removes the final 'and ' and adds Where, e.g. 'PurchaseInvoices.vendor_id = 5
                // and ' becomes ' Where PurchaseInvoices.vendor_id = 5 '. An empty condition
                // leaves every branch query unfiltered.
                condition = " Where " + condition.Substring(0, condition.Length - 4);
            }

            List<string> gridColumns;
            string sqlQuery;
            StringBuilder unionQuery = new StringBuilder();

            // By-items wins over vendor accumulation when both are set, and the plain invoice list
            // is the fallback.
            if (this.chkByItems.IsChecked == true)
            {
                if (this.chkAccumulated.IsChecked == true)
                {
                    gridColumns = new List<string> { "itemId", "itemName", "*packs", "*units", "*bonus", "salesPrice", "*totalSalesValue", "*totalCostValue", "department", "category", "supplier", "branch" };
                    foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
                    {
                        if (unionQuery.Length > 0)
                            unionQuery.Append(" UNION ALL ");

                        // Groups per item and branch. TotalSalesValue is sprice times the summed
                        // packs, bonus and units converted to packs. Cost sums each line's
                        // CostPrice times its packs and units, without bonus. Float casts avoid
                        // integer division of Units by Parts.
                        unionQuery.Append("Select items.ID ItemId, Items.Name ItemName, sum(Packs) Packs, sum(Units) UTS, Sum(Bonus) BNS, Sprice, SPrice*(Sum(Packs)+Sum(Bonus)+Sum(Units)/Cast(Parts as Float)) TotalSalesValue, Sum(CostPrice*(Packs+Units/Cast(Parts as Float))) TotalCostValue, Departments.Name Department, Categories.Name CategotyName, Suppliers.Name Supllier, '" + branch.BranchName + "' Branch"
                            + " From Departments With (NOLOCK) Inner join (Categories With (NOLOCK) Inner Join (Suppliers With (NOLOCK) Inner Join (Items With (NOLOCK) inner join (" + branch.Database + "..PurchaseItems inner join " + branch.Database + "..PurchaseInvoices on PurchaseItems.inv_id = PurchaseInvoices.id) on items.id=PurchaseItems.item_id) On Suppliers.ID = Items.Vendor_id) On Categories.ID = Items.Form_Id) On Departments.Id=Items.MainCategoryId "
                            + condition + " Group by items.ID, items.Name, sprice, parts, Suppliers.Name, Categories.Name, Departments.Name");
                    }
                    sqlQuery = "Select Z.* From (" + unionQuery.ToString() + ") As Z ORDER BY Z.ItemName";
                }
                else
                {
                    // The keys follow the select columns below in the same order.
                    gridColumns = new List<string> { "invoiceId", "supplier", "itemId", "itemName", "*packs", "*units", "*bonus", "expiryDate", "salesPrice", "salesPriceWithVat", "costPrice", "*totalSalesNoVat", "*totalSalesVat", "*totalSalesValueWithVat", "*totalCost", "*vat", "*totalCostWithVat", "profitPercent", "departments", "category", "branch", "purchaseFirstEntryBy", "purchaseLastEditBy", "employeeLastEdited" };

                    // When the country setting is Egypt, the shown price carries no VAT. Otherwise
                    // VAT-enabled items get a factor of 1 + VatPercent/100 if VAT applies to sales
                    // (15 gives 1.15), or 1 if it does not.
                    string salesPriceFactor = Settings.Country == "Egypt"
                        ? "1"
                        : string.Format("(Case When Items.IsVatEnabled=1 Then {0} Else 1 End)", Vat.OnSales ? 1d + Vat.VatPercent / 100d : 1d);
                    // Rate used for the VAT part of sales, e.g. 0.15 for 15, or 0 when sales carry
                    // no VAT.
                    double salesVatRate = Vat.OnSales ? Vat.VatPercent / 100d : 0d;

                    foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
                    {
                        if (unionQuery.Length > 0)
                            unionQuery.Append(" UNION ALL ");

                        // One row per purchase line. Line costs come from PurchaseItemLineCost,
                        // cost VAT uses the line's own VatPercent, and sales totals use quantity
                        // in packs including bonus. ProfitPercent is (sales - cost) / sales * 100,
                        // and 0 when the quantity is 0 so nothing is divided by zero: 2.5 packs at
                        // 10 with a cost of 20 gives 20. The right joins keep lines whose creator,
                        // editor or employee is missing.
                        unionQuery.Append("Select PurchaseInvoices.inv_code, Suppliers.name SupplierName, items.ID ItemId, Items.Name ItemName, Packs, Units, Bonus, Isnull(Convert(Varchar(7), expirydate, 111), '') ExpiryDate, sprice, "
                            + salesPriceFactor + " * sprice SalesPrice, DBO.PurchaseItemUnitCost(PurchaseItems.ID) PackCost, "
                            + string.Format("(Packs+Bonus+Units/Cast(Parts as Float))*sprice TotalSaleNoVat, (Packs+Bonus+Units/Cast(Parts as Float))*(Case When Items.IsVatEnabled=1 Then {0} Else 0 End) * sprice totalSalesVat, (Packs+Bonus+Units/Cast(Parts as Float))*{1} * sprice SalesTotal, ", salesVatRate, salesPriceFactor)
                            + "DBO.PurchaseItemLineCost(PurchaseItems.ID) CostTotal, DBO.PurchaseItemLineCost(PurchaseItems.ID)*PurchaseItems.VatPercent/100 Vat, DBO.PurchaseItemLineCost(PurchaseItems.ID)+DBO.PurchaseItemLineCost(PurchaseItems.ID)*PurchaseItems.VatPercent/100 totalCostWithVat"
                            + ", CASE WHEN Packs+Bonus+Units/Cast(Parts as Float)=0 THEN 0 ELSE (((Packs+Bonus+Units/Cast(Parts as Float))*sprice)-DBO.PurchaseItemLineCost(PurchaseItems.ID))/((Packs+Bonus+Units/Cast(Parts as Float))*sprice)*100 END ProfitPercent"
                            + ", Departments.Name departmentName, Categories.Name categoryName, '" + branch.BranchName + "' BranchName, UCreated.Login UserCrated, UEdit.Login UserUpdated, Employees.Name, PurchaseItems.id PurchaseId"
                            + " From Employees Right Join (" + branch.Database + "..Users UEdit Right Join (" + branch.Database + "..Users UCreated Right Join (Departments With (NOLOCK) Inner Join (Categories With (NOLOCK) Inner Join (Suppliers With (NOLOCK) inner join (items With (NOLOCK) inner join (" + branch.Database + "..PurchaseItems inner join " + branch.Database + "..PurchaseInvoices on PurchaseItems.inv_id = PurchaseInvoices.id) on items.id=PurchaseItems.item_id) on Suppliers.ID = PurchaseInvoices.Vendor_ID) On Categories.ID=Items.Form_ID) On Departments.ID=Items.MainCategoryID) On UCreated.Id = PurchaseInvoices.CreatedBy) On UEdit.Id = PurchaseInvoices.LastEditedBy) ON Employees.ID=PurchaseInvoices.LastEditEmplyeeID "
                            + condition);
                    }
                    // Highest purchase line id first.
                    sqlQuery = "Select Z.* From (" + unionQuery.ToString() + ") As Z ORDER BY Z.PurchaseId DESC";
                }
            }
            else if (this.chkVendAccum.IsChecked == true)
            {
                gridColumns = new List<string> { "supplier", "*total", "*supplierTotal", "*vat", "*accountCredit", "*Indebtedness", "branch" };
                foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
                {
                    if (unionQuery.Length > 0)
                        unionQuery.Append(" UNION ALL ");

                    // Groups per supplier and credit. VAT of returns (SalesReturn=2) is negated,
                    // and Indebt is the summed AmountAdjustment minus the supplier Credit. The
                    // right join keeps invoices with no matching supplier.
                    unionQuery.Append("Select Suppliers.name Suplier, Sum(Total) Total, Sum(AmountAdjustment) AmountAdjustment, Sum(Case When SalesReturn=2 Then -1 Else 1 End*VatValue) Vat, Credit, Sum(AmountAdjustment)-Credit Indebt, '" + branch.BranchName + "' BranchName"
                        + " From Suppliers With (NOLOCK) right join " + branch.Database + "..PurchaseInvoices on Suppliers.id=PurchaseInvoices.vendor_id "
                        + condition + " Group by Suppliers.name, Credit");
                }
                // Largest total first across all branches.
                sqlQuery = "Select Z.* From (" + unionQuery.ToString() + ") As Z ORDER BY Z.Total DESC";
            }
            else
            {
                gridColumns = new List<string> { "invoiceId", "invoiceDate", "operation", "supplier", "*total", "*supplierTotal", "*vat", "branch", "purchaseFirstEntryBy", "purchaseLastEditBy", "employeeLastEdited" };
                foreach (BranchesClass branch in this.BranchesCombo._SelectedBranches)
                {
                    if (unionQuery.Length > 0)
                        unionQuery.Append(" UNION ALL ");

                    // One row per invoice. SalesReturn=1 is labelled as a purchase and any other
                    // value as a return, and return VAT is negated.
                    unionQuery.Append("Select inv_code, Convert(Varchar(10), inv_Date, 111) InvoiceDate, Case When SalesReturn=1 Then '" + "purchases".Translate() + "' Else '" + "purchasesReturn".Translate() + "' End Operation"
                        + ", Suppliers.name SupplierName, Total, AmountAdjustment, (Case When SalesReturn=2 Then -1 Else 1 End) * VatValue Vat, '" + branch.BranchName + "' Branch, UCreated.Login UserCreated, UEdit.Login LastEditBy, Employees.Name, PurchaseInvoices.Id PurchaseId"
                        + " From Employees Right Join (" + branch.Database + "..Users UEdit Right Join (" + branch.Database + "..Users UCreated Right Join (Suppliers With (NOLOCK) right join " + branch.Database + "..PurchaseInvoices on Suppliers.id=PurchaseInvoices.vendor_id) On UCreated.Id = PurchaseInvoices.CreatedBy) On UEdit.Id = PurchaseInvoices.LastEditedBy) On Employees.ID=PurchaseInvoices.LastEditEmplyeeID "
                        + condition);
                }
                sqlQuery = "Select Z.* From (" + unionQuery.ToString() + ") As Z ORDER BY Z.PurchaseId DESC";
            }

            // The date range is added to the title only when a from date was typed.
            string reportTitle = "تقرير مشتريات" + (this.DateFrom._Text.Length > 0 ? " من " + fromDate.ToShortDateString() + " الى " + toDate.ToShortDateString() : "");
            new IdeaReport().ShowReport(gridColumns, sqlQuery, "صيدليه", reportTitle);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
