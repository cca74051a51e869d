/*
 * Builds and shows a stock expiry report for the selected branches. On load, the year and month
 * lists are filled and set to today. The show button adds optional category, vendor and store
 * filters to that year and month. It then builds one query per selected branch against that
 * branch's database, joins the queries with UNION ALL and passes the result to IdeaReport with the
 * grid column keys.
 */
namespace Fly
{
    using Privemex.Framework;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Expiry : IdeaMdiChild
    {
        public string HiddenStoreSQL = "";

        public Expiry()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(ExpiryReport_Loaded);
        }

        private void ExpiryReport_Loaded(object sender, RoutedEventArgs e)
        {
            // Offers the current year and the 99 after it, 100 entries in all, with the current
            // year preselected.
            for (int i = DateTime.Now.Year; i < DateTime.Now.Year + 100; i++)
            {
                if (DateTime.Now.Year == i)
                {
                    YearCombo.Items.Add(new ComboBoxItem() { Content = i, IsSelected = true });
                }
                else
                {
                    YearCombo.Items.Add(new ComboBoxItem() { Content = i });
                }
            }
            // Months 1 to 12 as plain ints, with the current month preselected.
            for (int i = 1; i < 13; i++)
            {
                if (DateTime.Now.Month == i)
                {
                    MonthCombo.Items.Add(new ComboBoxItem() { Content = i, IsSelected = true });
                }
                else
                {
                    MonthCombo.Items.Add(new ComboBoxItem() { Content = i });
                }
            }
        }

        private void ShowReport_Click(object sender, RoutedEventArgs e)
        {
            // Content holds the boxed int added at load, so a direct (int) cast recovers it.
            int year = (int)(YearCombo.SelectedValue as ComboBoxItem).Content;
            int month = (int)(MonthCombo.SelectedValue as ComboBoxItem).Content;
            // The cutoff is always the 28th of the chosen month, e.g. 2025 and 3 give '2025/3/28';
            // it follows exp_date <= in the query, so stock expiring up to that day is listed.
            string whereFilter = "'" + year + "/" + month + "/28' and ";

            // A picker only filters when its text is non-empty, and then its _ID is compared.
            if (MainCat._Text.Length > 0)
                whereFilter += "MainCategoryID =" + MainCat._ID + " and ";
            if (Cat._Text.Length > 0)
                whereFilter += "Categories.id =" + Cat._ID + " and ";
            if (Vendor._Text.Length > 0)
                whereFilter += "Suppliers.id =" + Vendor._ID + " and ";
            if (Store._Text.Length > 0)
                whereFilter += "StoreID =" + Store._ID + " and ";
            // Drops the trailing 'and ' (4 chars) left by the last piece, e.g. "'2025/3/28' and "
            // becomes "'2025/3/28' ".
            whereFilter = whereFilter.Substring(0, whereFilter.Length - 4);

            System.Text.StringBuilder strB = new System.Text.StringBuilder();
            foreach (BranchesClass branch in BranchesCombo._SelectedBranches)
            {
                // Every branch after the first is preceded by UNION ALL, so all branch rows stack
                // into one set.
                if (strB.Length > 0)
                    strB.Append(" UNION ALL ");

                // Quantity in packs is Packs + Units/Parts, cast to float to avoid integer
                // division: 2 packs and 3 units with 6 parts give 2.5, which at a sales price of
                // 10 is 25. Cost comes from each branch's own GetItemCost. Only Expiry=1 items
                // with non-zero stock are kept. Varchar(7) of style 111 keeps yyyy/mm, and the
                // logical date moves back by BeforeExpired months.
                strB.Append("Select items.id, items.name ItemName, Description, Convert(Varchar(7), exp_date, 111) ExpiryDate, Items.SalesPrice, "
                    // Average cost formula
                    + branch.Database + ".DBO.GetItemCost(Items.Id) " + "AverageCost"
                    + ", Packs, Units, (Packs+Units/Cast(Items.Parts as float))*Items.SalesPrice SalesValue, (Packs+Units/Cast(Items.Parts as float))*" + branch.Database + ".DBO.GetItemCost(Items.Id) CostValue, Suppliers.Name SupplierName, Departments.Name DepartmentName, Categories.Name CategoryName, '" + branch.BranchName + "' BranchName"
                    + ", Stores.Name StoreName, Convert(Varchar(7), DateAdd(MONTH, -Items.BeforeExpired, exp_date), 111) LogicalExpiryDate" // Logical Expiry columns
                    + " from Departments With (NOLOCK) Inner Join (Categories With (NOLOCK) Inner Join (" + branch.Database + "..Stores Inner Join (" + branch.Database + "..work inner join (items With (NOLOCK) inner join Suppliers With (NOLOCK) on items.vendor_id=Suppliers.id) on items.id=" + branch.Database + "..Work.item_id) On " + branch.Database + "..Stores.ID = " + branch.Database + "..Work.StoreID) On Categories.Id=Items.Form_ID) ON Departments.ID=Items.MainCategoryID Where Expiry=1 And (" + branch.Database + "..work.Packs <> 0 or " + branch.Database + "..Work.units <> 0) And " + branch.Database + "..Work.exp_date <= " + whereFilter);
            }
            // Wrapping the union lets one ORDER BY sort all branches together, by item name and
            // then by logical expiry.
            string sqlquery = "Select Z.* From (" + strB.ToString() + ") As Z Order by Z.ItemName, Z.LogicalExpiryDate";

            // The keys follow the 16 select columns in the same order.
            List<string> gridcolumns = new List<string> { "ID", "itemName", "description", "expiryDate", "salesPrice", "averageCost", "packs", "units", "*salesValue", "*costValue", "supplier", "department", "category", "branch", "store", "logicalExpiryDate" };
            IdeaReport xreport = new IdeaReport();
            xreport.ShowReport(gridcolumns, sqlquery, "expiredProductsReport".Translate(), "");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
