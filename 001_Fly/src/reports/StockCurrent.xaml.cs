/*
 * Builds stock-valuation reports for the selected branches, picked by three radio options and
 * narrowed by the item, category and hidden-store filters. Options 1 and 2 each assemble one SQL
 * query inline and pass it to ReportsFunctions.showReport; the two differ only in how unit cost is
 * derived. Option 3 goes through StockValue2, which can show a report from the database function
 * DetailedStockReport or, in Silent mode, read a single number from SilentStockReport and return
 * it. HiddenStoreSQL is static, so every instance of this window shares the same store exclusion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using Newtonsoft.Json.Linq;


namespace Fly
{
    /// <summary>
    /// Interaction logic for StockCurrent.xaml
    /// </summary>


    public partial class StockCurrent : IdeaMdiChild
    {
        /// <summary>
        /// Zero means no filter; a nonzero value adds an equality condition ahead of the quantity
        /// test in the WHERE clause, e.g. 5 gives "Items.Id=5 And  (Packs &lt;&gt; 0 or Units
        /// &lt;&gt; 0)".
        /// </summary>
        public int FilterItemID = 0;
        public int FilterCategoryID = 0;

        /// <summary>
        /// Appended directly after "StoreID Not In ", so a non-empty value must carry its own
        /// parenthesised list, such as "(3,4)"; when it is empty, no store condition is added.
        /// </summary>
        public static string HiddenStoreSQL = "";


        /// <summary>
        /// Detailed_Cumulative shows a report and returns 0; Silent shows nothing and returns the
        /// scalar computed by the database.
        /// </summary>
        public enum ReportType
        {
            Detailed_Cumulative,
            Silent
        }
        

        public StockCurrent()
        {
            


            InitializeComponent();

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            // If none of the three options is checked, nothing happens.
            if (Option1.IsChecked == true)
            {
                // The sixteen column keys must stay in the same order as the sixteen SELECT
                // columns: S2 is the profit percent, S1 the last supplier, and the final subquery
                // joins the item's CrossRefrences values with commas, with STUFF dropping the
                // first comma. Quantity is Packs plus Units divided by Parts as a float, so 2
                // packs and 6 units with Parts 12 gives 2.5 rather than the 2 that integer
                // division would give. Cost uses AverageCost when it is not null; otherwise it
                // takes the net-of-tax price through both discounts and adds the tax back, so
                // price 100, tax 10 and discounts 20 and 5 give 90*0.8*0.95+10 = 78.4.
                ReportsFunctions.showReport(new List<string> { "ID", "name", "salesPrice", "packs", "units", "qnt", "supplier"
                                                , "category", "*salesValue", "*costValue", "*profit", "profitPercent", "lastSupplier"
                                                , "branch", "store", "eanBarcode" }, // Columns Order
    BranchesCombo._SelectedBranches,
    "تقرير المخزون بالمنشأة بحساب متوسط سعر التكلفة - " + DateTime.Now.ToString("dd/MM/yyyy"),
    "",
    "select items.id, items.name ItemName, items.SalesPrice, sum(packs) Packs, sum(units) Units, sum(Packs+Units/Cast(Parts as Float)) QNT, Suppliers.name SupplierName, Categories.name CategoryName,  dbo.FormatNumber(sum(SalesPrice * (packs + Units / Cast(Parts as float)))) as 'TotalSalesValue', dbo.FormatNumber(Sum(Isnull(ItemsWork.AverageCost, (SalesPrice-Tax)*(100-Trade_Discount)/100*(100-ExtraDiscount)/100+Tax) * (packs + Units / Cast(Parts as float)))) as 'CostValue', dbo.FormatNumber((sum(SalesPrice * (packs + Units / Cast(Parts as Float)))) - Sum(Isnull(ItemsWork.AverageCost, (SalesPrice-Tax)*(100-Trade_Discount)/100*(100-ExtraDiscount)/100+Tax) * (packs + Units / Cast(Parts as float)))) as 'AvgProfit', dbo.FormatNumber(Case When SalesPrice = 0 then 0 Else (SalesPrice-Isnull(ItemsWork.AverageCost, (SalesPrice-Tax)*(100-Trade_Discount)/100*(100-ExtraDiscount)/100+Tax))/SalesPrice*100 End) S2, IsNull(LastSupplier.Name, '-') S1, '<branchName>' BranchName, Stores.Name StoreName, (SELECT STUFF((SELECT ', ' + ref FROM CrossRefrences WHERE itemid=items.id FOR XML PATH('')),1,1,'')) From Suppliers LastSupplier With (NOLOCK) Right Join (ItemsWork Right Join (Stores Inner Join (Work inner join (Suppliers With (NOLOCK) Right Join (Categories With (NOLOCK) Right join items With (NOLOCK) on Categories.id=items.form_id) on items.vendor_id=Suppliers.id) on work.item_id=items.id) On Stores.ID = Work.StoreID) On ItemsWork.ItemID=Items.ID) ON LastSupplier.ID=ItemsWork.LastVendor Where " +
    (FilterItemID == 0 ? "" : ("Items.Id=" + this.FilterItemID + " And ")) +
    (FilterCategoryID != 0 ? "Items.Form_id=" + this.FilterCategoryID + " And " : "") +
    " (Packs <> 0 or Units <> 0) " +
    (HiddenStoreSQL.Length > 0 ? "And StoreID Not In " + HiddenStoreSQL : "") +
    " Group by items.id, items.name, items.SalesPrice, Suppliers.name, Categories.name, ItemsWork.AverageCost, trade_discount, ExtraDiscount, LastSupplier.Name, Stores.Name, Items.Tax",
    "ItemName asc", 0, null);
        
            
            
            
            } else if (Option2.IsChecked == true)
            {
                // Same shape as the average-cost query, except that cost is ItemsWork.CostPrice,
                // and a zero or null CostPrice falls back to the sales price after both discounts
                // with no tax adjustment: 100*0.8*0.95 = 76. Because CostPrice is grouped on,
                // items with different CostPrice values appear on separate rows.
                ReportsFunctions.showReport(new List<string> { "ID", "name", "salesPrice", "packs", "units", "qnt", "supplier"
                                                , "category", "*salesValue", "*costValue", "*profit", "profitPercent", "lastSupplier"
                                                , "branch", "store", "eanBarcode" }, // Columns Order
    BranchesCombo._SelectedBranches,
    "تقرير المخزون بالمنشأة بالخصم الاساسى - اخر سعر شراء - " + DateTime.Now.ToString("dd/MM/yyyy"),
    "",
    "select items.id, items.name ItemName, items.SalesPrice, sum(packs) Packs, sum(units) Units, sum(Packs+Units/Cast(Parts as Float)) QNT, Suppliers.name SupplierName, Categories.name CategoryName,  dbo.FormatNumber(sum(SalesPrice * (packs + Units / Cast(Parts as float)))) as 'TotalSalesValue', dbo.FormatNumber(Sum(Case When ItemsWork.CostPrice=0 OR ItemsWork.CostPrice Is Null Then SalesPrice*(100-Trade_Discount)/100*(100-ExtraDiscount)/100 Else ItemsWork.CostPrice End*(Packs+Units/Cast(Parts as float)))) " +
        " as 'CostValue', dbo.FormatNumber((sum(SalesPrice * (packs + Units / Cast(Parts as Float)))) - Sum(Case When ItemsWork.CostPrice=0 OR ItemsWork.CostPrice Is Null Then SalesPrice*(100-Trade_Discount)/100*(100-ExtraDiscount)/100 Else ItemsWork.CostPrice End*(Packs+Units/Cast(Parts as float)))) as 'AvgProfit', dbo.FormatNumber(Case When SalesPrice=0 then 0 Else (SalesPrice-Case When ItemsWork.CostPrice=0 OR ItemsWork.CostPrice Is Null Then SalesPrice*(100-Trade_Discount)/100*(100-ExtraDiscount)/100 Else ItemsWork.CostPrice End)/SalesPrice*100 End) S2 , IsNull(LastSupplier.Name, '-') LastSupplier, '<branchName>' BranchName, Stores.Name, (SELECT STUFF((SELECT ', ' + ref FROM CrossRefrences WHERE itemid=items.id FOR XML PATH('')),1,1,'')) From Suppliers LastSupplier With (NOLOCK) Right Join (ItemsWork Right Join (Stores Inner Join (Work inner join (Suppliers With (NOLOCK) Right Join (Categories With (NOLOCK) Right join Items With (NOLOCK) on Categories.id=items.form_id) on items.vendor_id=Suppliers.id) on Work.item_id=items.id) On Stores.ID = Work.StoreID) On ItemsWork.ItemID=Items.ID) ON LastSupplier.ID=ItemsWork.LastVendor where " +
    (FilterItemID == 0 ? "" : ("Items.Id=" + this.FilterItemID + " And ")) +
    (FilterCategoryID != 0 ? "Items.Form_id=" + this.FilterCategoryID + " And " : "") +
    " (Packs <> 0 or Units <> 0) " +
    (HiddenStoreSQL.Length > 0 ? "And StoreID Not In " + HiddenStoreSQL : "") +
    " Group by items.id, items.name, items.SalesPrice, ItemsWork.CostPrice, Suppliers.name, Categories.name, trade_discount, ExtraDiscount, LastSupplier.Name, Stores.Name, Items.Tax",
    "ItemName asc", 0, null);
        
            
            
            
            } else if (Option3.IsChecked == true)
            {

                // The return value is ignored here because this mode always returns 0.
                StockValue2(ItemID: this.FilterItemID, CategoryID: this.FilterCategoryID, reportType: ReportType.Detailed_Cumulative);


            


            }
          

        }

        /// <summary>
        /// ItemID and CategoryID are concatenated into the function call text, with 0 passed
        /// through as is.
        /// </summary>
        public double StockValue2(long ItemID = 0, int CategoryID = 0, ReportType reportType = ReportType.Silent)
        {

            double TotalReturn = 0;
            switch (reportType)
            {

                case ReportType.Detailed_Cumulative:
                    IdeaMessage theMessage = new IdeaMessage();


                    // The report is built inside the please-wait callback, and the completion
                    // callback does nothing.
                    theMessage.PleasewaitShow(
                            pleaseWait =>
                            {

                                IdeaReport r = new IdeaReport();
                                // The ten headers label the columns returned by
                                // DetailedStockReport in order; entries starting with * are
                                // flagged the same way as in the inline reports.
                                var Header = new List<string> { "كود الصنف", "اسم الصنف", "سعر البيع", "الكمية", "*القيمة البيعية" ,"*التكلفة", "*المكسب المتوقع", "نسبة الربح", "الشركة المصنعة / الموزع الاساسى", "المخزن" };
                                r.ShowReport(Header //Columns Header
                                                    ,
                                @"select * from dbo.DetailedStockReport(" + ItemID + "," + CategoryID + ")"
                                                    , "صيدليه"//Header
                                                    ,
                                "تقرير المخزون حسب اخر فواتير للمشتريات  - " + DateTime.Now.ToString("dd/MM/yyyy"));//Title


                            },
    pleaseWait =>
    {
        // Action to perform after processing

    }
);

                    break;

                case ReportType.Silent:

                    // If the connection cannot be opened, TotalReturn stays at 0 and that is what
                    // gets returned.
                    IdeaBulkSql Sql = new IdeaBulkSql();
                    if (Sql.OpenConnection())
                    {

                        Sql.Get(@"select dbo.SilentStockReport(" + ItemID + "," + CategoryID + ")");
                        // The handler is attached before Execute so that it receives the result.
                        // It is the only code that writes TotalReturn.
                        Sql.Results += delegate (object sender, ResultsEventArgs e)
                        {

                           
                            // Reads the first cell of the first row of the first result table as
                            // text and parses it. An empty or non-numeric value makes Double.Parse
                            // throw inside the handler.
                            TotalReturn = Double.Parse(e.Result.Gets[0].Table.Rows[0][0].ToString());
                            

                        };

                        Sql.Execute();
                    }


                    break;
            }
            // Returns 0 unless the Silent handler has already assigned a value.
            return TotalReturn;
        }


        
    }
}
