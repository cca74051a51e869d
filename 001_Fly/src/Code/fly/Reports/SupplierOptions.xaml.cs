/*
 * Shows one supplier's name, credit, unpaid total and indebtedness, and offers buttons that open
 * related reports and windows for that supplier. Load must be called first: it stores supplierID
 * and fills the figures, with the unpaid sum arriving later through an asynchronous query. Every
 * other handler reads the stored supplierID, which stays 0 if Load was never called with a
 * positive ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for SupplierOptions.xaml
    /// </summary>
    public partial class SupplierOptions : IdeaMdiChild
    {
        /// <summary>
        /// Set only by Load and used by every button handler to filter its query or window.
        /// </summary>
        int supplierID;

        public SupplierOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load supplier information based on the provided supplier ID.
        /// Sets the supplier's name and credit value and calculates unpaid and indebtedness values.
        /// </summary>
        /// <param name="ID">
        /// The supplier's unique identifier used to retrieve the supplier's information.
        /// </param>
        public void Load(int ID)
        {
            // Zero or negative IDs are ignored, leaving the fields and supplierID unchanged.
            if (ID > 0)
            {
                supplierID = ID;
                // Looks the supplier up in the in-memory suppliers table rather than querying the
                // database, so nothing is shown if that table lacks the ID.
                var row = ItemsLoader.suppliers.Select("id = " + ID).FirstOrDefault();
                if (row != null)
                {
                    SupName.Text = row["Name"].ToString();
                    // An empty Credit cell, such as a DBNull, is treated as 0 before being
                    // formatted.
                    Credit._Text = double.Parse(row["Credit"].ToString().Length == 0 ? "0" : row["Credit"].ToString()).ToString(IdeaSettings.NumberFormat);

                    IdeaBulkSql bulk = new IdeaBulkSql();
                    if (bulk.OpenConnection())
                    {
                        // Sums the adjusted amounts of this supplier's unsettled purchase
                        // invoices, and SUM yields NULL when there are none.
                        bulk.Get("select sum(AmountAdjustment) from PurchaseInvoices where Settled = 0 and vendor_id = " + ID, "", null, "", false, "", "", "");
                        bulk.Results += new ResultsEventHandler((s, e) =>
                        {
                            // The results callback touches UI controls, so the update is
                            // dispatched to the window's thread.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (e.Result.Gets[0].Table.Rows.Count > 0)
                                {
                                    string unpaid = e.Result.Gets[0].Table.Rows[0][0].ToString();
                                    // A NULL sum converts to an empty string, which is shown as 0.
                                    Unpaid._Text = double.Parse(unpaid.Length == 0 ? "0" : unpaid).ToString(IdeaSettings.NumberFormat);
                                    // Computed from the formatted text, not from the raw values.
                                    // For example, an unpaid total of 1500 and a credit of 200
                                    // give an indebtedness of 1300.
                                    Indebtedness._Text = (Unpaid._Text.ToDouble() - Credit._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);
                                }
                            }));
                        });
                        bulk.Execute();
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PurchaseSettlement_Click(object sender, RoutedEventArgs e)
        {
            PurchaseSettlement pur = new PurchaseSettlement();
            // Opens the settlement window only if one with the same title isn't already open.
            // Otherwise this new instance is discarded and nothing happens.
            if (!(Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(pur.Title))
            {
                pur.Loaded += (s, e2) =>
                {
                    // The vendor is loaded in the Loaded handler, so it runs after the window is
                    // added to the canvas below.
                    pur.LoadVendor(supplierID);
                };

                (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(pur);
            }
        }

        private void PaidReport_Click(object sender, RoutedEventArgs e)
        {
            // Combines checks made out to the supplier with cash-flow rows of operation 21 for the
            // same dealer. Sorting by the yyyy/mm/dd date text and then the hh:mm text gives
            // newest first.
            new IdeaReport().ShowReport(
                new List<string>() { "التاريخ", "الوقت", "*القيمة" },
                "Select Convert(Varchar(10), ztime, 111), " +
                "Convert(Varchar(5), ztime, 108), " +
                "dbo.FormatNumber(amount) " +
                "from Checks " +
                "Where Benefeciary =" + supplierID + " Union All " +
                "Select Convert(Varchar(10), ztime, 111), " +
                "Convert(Varchar(5), ztime, 108), " +
                "dbo.FormatNumber(amount) " +
            "From Cashflow " +
            "where DealerID=" + supplierID +
            " and (Operation = 21) " +
            "ORDER BY 1 desc, 2 desc", " تقرير مدفوعات " + SupName.Text);
        }

        private void ItemsReport_Click(object sender, RoutedEventArgs e)
        {
            // Lists every item whose supplier is this one, one row per item, and the GROUP BY is
            // needed because stock is summed across [work] rows.
            new IdeaReport().ShowReport(
                new List<string>() { "itemId", "itemName", "salesPrice", "supplier", "discount", "extraDiscount", "vatEnabled", "department", "category", "useCostPrice", "lastCostPrice", "parts", "currentStock", "averageCost", "profitPercent", "enableExpirationDate", "printBarcode", "imported", "eanBarcode" },
                "select items.id, " +
                "items.name, " +
                "items.SalesPrice, " +
                "suppliers.name, " +
                "trade_discount, " +
                "ExtraDiscount, " +
                "Case When IsVatEnabled=1 Then 'Yes' Else 'No' End, " +
                "Departments.Name, " +
                "Categories.name, " +
                "Case When CostPrice Is Null Then 'No' Else 'Yes' End, " +
                "CostPrice, " +
                "Parts, " +
                "Cast(sum(isnull([work].packs, 0)) as varchar(9)) + ':' + Cast(sum(isnull([work].Units, 0)) as Varchar(9)), " +
                "dbo.FormatNumber(IsNull(AverageCost, 0)), " +
                "dbo.FormatNumber(Case When SalesPrice=0 then 100 Else (SalesPrice - Isnull(AverageCost, 0)) / SalesPrice * 100 End) , " +
                "Case When Expiry=0 Then 'No' Else 'Yes' End, " +
                "Case When Barcode=0 Then 'No' Else 'Yes' End, " +
                "Case When IsImported=1 Then 'Yes' Else 'No' End, " +
                "(SELECT STUFF((SELECT ', ' + ref FROM CrossRefrences WHERE itemid=items.id FOR XML PATH('')),1,1,'')) " +
                "From [work] " +
                "right join (Departments Right Join (categories Right join (suppliers Right join (ItemsWork Right Join items On ItemsWork.ItemId=Items.ID) on items.vendor_id=suppliers.id) on items.form_id=Categories.ID) On Departments.ID=Items.MainCategoryID) on [work].item_id=items.id " +
                "where Suppliers.id= " + supplierID +
                " Group by items.id, items.name, items.SalesPrice, suppliers.name, Parts, Departments.Name, Categories.name, CostPrice, trade_discount, ExtraDiscount, IsVatEnabled, VatID, AverageCost, Expiry, Barcode, IsImported", Settings.FirmName, TranslateExtension.Translate("productsReport"), true);
        }

        private void MotalabatButton_Click(object sender, RoutedEventArgs e)
        {
            var mtlWindow = new MotalabatBrowser();

            // The supplier picker is preset with ID and name before Load, so the browser opens
            // already filtered to this supplier.
            mtlWindow.Supplier._ID = supplierID;
            mtlWindow.Supplier._Text = SupName.Text;
            mtlWindow.Load(supplierID);
        }
    }
}
