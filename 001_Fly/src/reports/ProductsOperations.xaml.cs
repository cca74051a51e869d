/*
 * A report window that validates a date and time range and builds a SQL Server WHERE clause from
 * the operation-type checkboxes and an optional single item. It then passes the query to
 * ReportsFunctions.showReport, together with the column headers, the selected branches and a map
 * from operation codes to names. ShowReportButton_Click does all of this in one pass and returns
 * early, after showing an attention message, at the first invalid input. The SellectAll handlers
 * keep the ten operation checkboxes in step with the master box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;
using System.Data.SqlClient;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ProductsOperations.xaml
    /// </summary>
    public partial class ProductsOperations : IdeaMdiChild
    {
        public ProductsOperations()
        {
            InitializeComponent();
            // Gives the Item selector the table held in ItemsLoader.itemsLoaded before the user
            // can pick an item; ShowReportButton_Click later validates this control when
            // SpecifyItem is checked.
            Item._DataTableToUseOnTheFly = ItemsLoader.itemsLoaded;

        }

        /// <summary>
        /// Wraps a condition and two values into a SQL CASE expression. For example,
        /// AdjustIIF("Parts=1", "''", "'x'") gives "case when Parts=1 Then '' Else 'x' End".
        /// </summary>
        private string AdjustIIF(string iif, string value1, string value2)
        {
            return "case when " + iif + " Then " + value1 + " Else " + value2 + " End";
        }
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<int, String> operationNames;


            DateTime date1, date2;

            // The two date fields must be filled together or left empty together. This block and
            // the mirror block below cover a From date without a To date, and the reverse, and
            // check each filled date on its own.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                DateTime tempDateFrom;

                if (!DateTime.TryParse(DateFrom._Text, out tempDateFrom))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.attention);

                    this.DateFrom.Focus();

                    return;
                }

                if (!string.IsNullOrEmpty(DateTo._Text))
                {
                    DateTime tempDateTo;

                    if (!DateTime.TryParse(DateTo._Text, out tempDateTo))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.attention);

                        this.DateTo.Focus();

                        return;
                    }
                }

                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني", IdeaMessage.DialogIcons.attention);

                    this.DateTo.Focus();

                    return;
                }

            }

            if (!string.IsNullOrEmpty(DateTo._Text))
            {
                DateTime tempDateTo;

                if (!DateTime.TryParse(DateTo._Text, out tempDateTo))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.attention);

                    this.DateTo.Focus();

                    return;
                }

                if (!string.IsNullOrEmpty(DateFrom._Text))
                {
                    DateTime tempDateFrom;

                    if (!DateTime.TryParse(DateFrom._Text, out tempDateFrom))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", IdeaMessage.DialogIcons.attention);

                        this.DateFrom.Focus();

                        return;
                    }
                }

                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول", IdeaMessage.DialogIcons.attention);

                    this.DateFrom.Focus();

                    return;
                }
            }


            // Empty times default to the whole day. With the ":00" and ":59" suffixes added below,
            // the range becomes 00:00:00 to 23:59:59.
            if (string.IsNullOrEmpty(TimeFrom._Text))
            {
                TimeFrom._Text = "00:00";
            }

            if (string.IsNullOrEmpty(TimeTo._Text))
            {
                TimeTo._Text = "23:59";
            }



            // Reaching here with an empty DateFrom means both dates were left empty, so the else
            // branch rejects the request. A time typed with seconds, such as "10:30:15", becomes
            // "10:30:15:00" and fails to parse.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {


                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out date1))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", IdeaMessage.DialogIcons.attention);

                    this.TimeFrom.Focus();

                    return;
                }




                if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out date2))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", IdeaMessage.DialogIcons.attention);

                    this.TimeTo.Focus();

                    return;
                }

            }

            else
            {
                new IdeaMessage().MessageBox("يجب تحديد الفترة الزمنية لإظهار التقرير", IdeaMessage.DialogIcons.attention);

                this.DateFrom.Focus();

                return;

            }

            // Engines.IsVaildated decides whether the chosen item is acceptable. On failure the
            // method returns without a message of its own.
            if (Convert.ToBoolean(SpecifyItem.IsChecked) && !Engines.IsVaildated(Item))
            {
                return;
            }


            string whereClause = "";


            // Each checked box appends " OR Operation Between a AND b". The code ranges run
            // without gaps from 1 to 240. When SellectAll is checked, no operation filter is added
            // at all. If SellectAll.IsChecked is null, the boxes are skipped too, and the check
            // below does not fire because it tests for false.
            if (SellectAll.IsChecked == false)
            {
                if (chkSales.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 1 AND 30 ";
                }

                if (chkPurchases.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 31 AND 60 ";
                }
                if (chkStockAdjust.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 61 AND 80 ";
                }

                if (chkCount.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 81 AND 90 ";
                }

                if (chkExchange.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 91 AND 110 ";
                }
                if (chkProductsModify.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 111 AND 150 ";
                }
                if (chkTransfers.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 151 AND 170 ";
                }
                if (chkBranchTransfers.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 171 AND 200 ";
                }
                if (chkNegativeItems.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 201 AND 220 ";
                }

                if (cmdManufact.IsChecked ?? false)
                {
                    whereClause += " OR Operation Between 221 AND 240 ";
                }
            }

            // This case occurs only when SellectAll is unchecked and none of the ten boxes is
            // checked.
            if (whereClause.Length == 0 && SellectAll.IsChecked == false)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("mustSelectOneOperation"), IdeaMessage.DialogIcons.attention);
                return;
            }


            // Substring(3) drops the leading " OR". For example, Sales plus Purchases gives "Where
            // ( Operation Between 1 AND 30  OR Operation Between 31 AND 60 ) And zTime >= ... And
            // zTime <= ...". Either branch starts with "Where", which the "AND ItemID=" suffix
            // added later relies on.
            if (whereClause.Length > 0)
            {
                whereClause = "Where (" + whereClause.Substring(3) + ") And zTime >= " + IdeaAdo.FormatFullDate(date1, DatabaseTypesEnum.SqlServer) + " And zTime <= " + IdeaAdo.FormatFullDate(date2, DatabaseTypesEnum.SqlServer);
            }
            else
            {
                whereClause = "Where zTime >= " + IdeaAdo.FormatFullDate(date1, DatabaseTypesEnum.SqlServer) + " And zTime <= " + IdeaAdo.FormatFullDate(date2, DatabaseTypesEnum.SqlServer);
            }

            operationNames = new Dictionary<int, string>();

            // Maps every ItemOperations value to its enum name, keyed by the integer stored in the
            // Operation column. showReport receives this map. Add throws if two enum members share
            // a value.
            foreach (ItemOperations operation in Enum.GetValues(typeof(ItemOperations)))
            {
                operationNames.Add((int)operation, operation.ToString());
            }

            // The headers line up in order with the first 23 columns of the query: "account"
            // matches RelatedPartyName and "storeStock" matches StoreQNT. The 24th column,
            // zTimeGlobal, has no header and is used for the sort order passed to showReport.
            // Adding or moving a column means changing both lists together.
            List<string> headers = new List<string>
            {
                "itemId",
                "itemName",
                "date",
                "time",
                "operation",
                "packs",
                "units",
                "salesPrice",
                "*totalSalesValue",
                "costPrice",
                "*totalCost",
                "expiryDate",
                "storeStock",
                "account",
                "allStoresStock",
                "department",
                "category",
                "currentStock",
                "branch",
                "store",
                "userName",
                "employeeName",
                "machine"
            };






            List<BranchesClass> selectedBranches = BranchesCombo._SelectedBranches;

            string reportTitle = TranslateExtension.Translate("productsOperations");
            string reportSubTitle = string.Empty;
            // All joins hang off ItemCards. CostPrice falls back to Itemswork.AverageCost when the
            // card cost is null or not positive. Totals convert to packs, e.g. Packs 2, Units 6,
            // Parts 12 gives 2.5 × price. RelatedPartyName chooses the table joined on CardID by
            // operation range. CurrentStock sums WORK and carries units into packs: Packs 3 and
            // Units 14 with Parts 12 give "4 : 2". BranchName is the literal text '<branchName>'.
            string query = @"Select ItemID, Items.Name ItemName, Convert(Varchar(10), ztime, 111) OperationDate, Convert(VarChar(5), ztime, 108) OperationTime, Operation, Packs, Units, ItemCards.SalesPrice, (Packs+Units/Cast(Items.Parts As Float))*ItemCards.SalesPrice TotalSales, Case When ItemCards.CostPrice>0 And ItemCards.CostPrice Is Not Null then ItemCards.CostPrice Else (Select AverageCost from Itemswork Where Itemswork.Itemid=Items.ID) End CostPrice, (Packs+Units/Cast(Items.Parts As Float))*Case When ItemCards.CostPrice>0 And ItemCards.CostPrice Is Not Null then ItemCards.CostPrice Else (Select AverageCost from Itemswork Where Itemswork.Itemid=Items.ID) End TotalCost, Convert(varchar(7),ExpiryDate , 111) ExpiryDate, Convert(varchar, StoreNewPacks) + (Case When Items.Parts=1 then '' Else ' : ' + Convert(varchar, StoreNewUnits) END) StoreQNT, Case When (Operation Between 4 AND 14) then WholeSalesCustomer.Name Else Case When (Operation Between 91 AND 110) then Exchange.Name Else Case When (Operation Between 171 AND 200) then Branches.BranchName Else Case When (Operation Between 31 AND 60) then Suppliers.Name Else Customers.Name End End End End RelatedPartyName, Convert(varchar, NewPacks) + (Case When Items.Parts=1 then '' Else ' : ' + Convert(varchar, NewUnits) END) AllStoresQNT, Departments.Name, Categories.Name, (SELECT Isnull(CAST(sum([WORK].Packs)+FLOOR(sum([WORK].Units)/CAST(Items.Parts AS FLOAT)) AS VARCHAR(12))+CASE WHEN Items.Parts>1 THEN ' : ' + CAST(Sum([WORK].units)-(FLOOR(sum([WORK].Units)/CAST(Items.Parts AS FLOAT)))*Items.Parts AS VARCHAR(5)) ELSE '' END, '0') FROM WORK WHERE ITEM_ID=Items.ID) CurrentStock, '<branchName>' BranchName, Stores.Name StoreName, Users.Login UserLogin, Employees.Name EmployeeName, MachineName, zTime zTimeGlobal From Cards WholeSalesCustomer Right Join (Employees With (NOLOCK) Right Join (Users Right Join (Branches With (NOLOCK) Right Join (Exchange Right Join (Stores Right Join (Customers With (NOLOCK) Right Join (Suppliers With (NOLOCK) Right Join ((Departments With (NOLOCK) Inner Join (Categories With (NOLOCK) Inner Join Items With (NOLOCK) On Categories.ID=Items.Form_ID) On Departments.ID=Items.MainCategoryID) Right Join ItemCards On Items.ID = ItemCards.ItemID) On Suppliers.ID=ItemCards.CardID) On Customers.ID=ItemCards.CardID) On Stores.ID=ItemCards.StoreID) On Exchange.ID=ItemCards.CardID) On Branches.ID=ItemCards.CardID) On Users.ID=ItemCards.UserID) On Employees.Id=ItemCards.EmployeeID) On WholeSalesCustomer.Id=ItemCards.CardID ";



            // The optional item filter is appended after the date condition. Results are ordered
            // by zTimeGlobal descending.
            ReportsFunctions.showReport(headers, selectedBranches, reportTitle, reportSubTitle, query + whereClause + " " + (Convert.ToBoolean(SpecifyItem.IsChecked) ? string.Format("AND ItemID={0}", Item._ID) : ""), "zTimeGlobal desc", 4, operationNames);



        }

        /// <summary>
        /// Only the ten boxes are changed here. Unchecking a single box afterwards leaves
        /// SellectAll checked, and while it stays checked the individual boxes are ignored when the
        /// report is built.
        /// </summary>
        private void SellectAll_Checked(object sender, RoutedEventArgs e)
        {
            chkSales.IsChecked = true;
            chkPurchases.IsChecked = true;
            chkStockAdjust.IsChecked = true;
            chkCount.IsChecked = true;
            chkExchange.IsChecked = true;
            chkProductsModify.IsChecked = true;
            chkTransfers.IsChecked = true;
            chkBranchTransfers.IsChecked = true;
            chkNegativeItems.IsChecked = true;
            cmdManufact.IsChecked = true;
        }

        /// <summary>
        /// Clears all ten boxes at once. If the report is requested in this state without checking
        /// any box again, it is refused with the mustSelectOneOperation message.
        /// </summary>
        private void SellectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            chkSales.IsChecked = false;
            chkPurchases.IsChecked = false;
            chkStockAdjust.IsChecked = false;
            chkCount.IsChecked = false;
            chkExchange.IsChecked = false;
            chkProductsModify.IsChecked = false;
            chkTransfers.IsChecked = false;
            chkBranchTransfers.IsChecked = false;
            chkNegativeItems.IsChecked = false;
            cmdManufact.IsChecked = false;
        }


    }

}
