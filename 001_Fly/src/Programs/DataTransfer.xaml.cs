/*
 * Copies data from an older local SQL Server database into the current account and offers a few
 * database maintenance actions. StartButton_Click reads connection settings from a chosen ini
 * file. On a background task it calls GetDataAsBulk table by table, and each call turns every
 * source row into a T-SQL INSERT written to FlatFile.dat, together with TRUNCATE, trigger and
 * identity-insert statements. The flat file is then compressed to DataFile.dat, which
 * UploadButton_Click later sends through IdeaSettings.Connection once a bulk connection check
 * succeeds. The lineEnd field is shared state: each Start click sets it before any statement is
 * generated, and every writer appends it.
 */
using Privemex.Framework;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace Fly
{
    /// <summary>
    /// Interaction logic for DataTransfer.xaml
    /// </summary>
    public partial class DataTransfer : IdeaMdiChild
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Shared helper for the start-date input box, the please-wait runs, confirmations and
        /// timed messages.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Text appended after every generated statement. It stays empty, so statements follow each
        /// other separated only by ';', unless the Start2 button began the run, which sets it to a
        /// newline.
        /// </summary>
        string lineEnd = "";
        public DataTransfer()
        {
            InitializeComponent();
            // Wires the DoWork handler. Anything starting this worker must pass a Tuple<bool?,
            // bool?> as its argument.
            worker.DoWork += worker_DoWork;
            
        }
        /// <summary>
        /// Lets the user pick an ini file and connect with its [DataBase] settings. On success it
        /// empties the itemswork table through a separate IdeaBulkSql connection; on failure it
        /// shows a message.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The cast throws InvalidCastException if the worker is started with any other
            // argument type.
            var parms = (Tuple<bool?, bool?>)e.Argument;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".ini";
            dlg.Filter = "ini Files (*.ini)|*.ini";
            dlg.InitialDirectory = @"C:\Program Files\PharmaFly Pharmacy\Ini\";
            if (dlg.ShowDialog() == true)
            {
                var ini = new IdeaIni(dlg.FileName);
                var serverName = ini.ReadSetting("DataBase", "ServerName");
                var sqlUserId = ini.ReadSetting("DataBase", "SqlUserID");
                var userPassword = ini.ReadSetting("DataBase", "UserPassword");
                var dataBaseName = ini.ReadSetting("DataBase", "DataBaseName");
                // The IdeaAdo constructor reports through the out flag whether the connection
                // described by the ini values could be opened.
                var myAdo = new IdeaAdo(new IdeaDataSourceClass
                {
                    DatabaseType = DatabaseTypesEnum.SqlServer,
                    UserName = sqlUserId,
                    DatabaseName = dataBaseName,
                    ServerName = serverName,
                    Password = userPassword
                }, out bool success);
                if (success)
                {
                    var oSql = new IdeaBulkSql(true);
                    if (oSql.OpenConnection())
                    {
                        // The statement is passed to Exec and then run by the Execute call that
                        // follows, the same Exec-then-Execute pattern used for the index rebuilds
                        // below.
                        oSql.Exec("TRUNCATE TABLE itemswork");
                        oSql.Execute();
                    }
                }
                else
                {
                    MessageBox.Show("Falid to Connecto To Local Server");
                }
            }
        }
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the year of this date is used later, as the January 1 cutoff for sales tickets
            // and purchase invoices. For example, 15/03/2021 gives the cutoff '2021/01/01
            // 00:00:00'. DateTime.TryParse uses the current culture, and a cancelled or unparsable
            // entry ends the click before anything else happens.
            if (!DateTime.TryParse(msg.InputBox("Enter Start Date", DateTime.Now.ToString("dd/MM/yyyy")), out DateTime startDate))
            {
                return;
            }
            bool isMainAccount = false;
            // Reset on every click so a previous Start2 run does not leave newlines in a plain
            // Start run.
            lineEnd = "";
            if (sender == Start2)
            {
                lineEnd = "\n";
            }
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".ini";
            dlg.Filter = "ini Files (*.ini)|*.ini";
            // Prefers the 32-bit Program Files ini folder and falls back to the 64-bit one. If
            // neither exists, the dialog opens at its default location.
            if (Directory.Exists(@"C:\Program Files (x86)\PharmaFly Pharmacy\Ini\")) {
                dlg.InitialDirectory = @"C:\Program Files (x86)\PharmaFly Pharmacy\Ini\";
            }
            else if (Directory.Exists(@"C:\Program Files\PharmaFly Pharmacy\Ini\"))
            {
                dlg.InitialDirectory = @"C:\Program Files\PharmaFly Pharmacy\Ini\";
            }
             
            if (dlg.ShowDialog() == true)
            {
                // The four [DataBase] keys give server, SQL login, password and database name for
                // the legacy source.
                var ini = new IdeaIni(dlg.FileName);
                var serverName = ini.ReadSetting("DataBase", "ServerName");
                var sqlUserId = ini.ReadSetting("DataBase", "SqlUserID");
                var userPassword = ini.ReadSetting("DataBase", "UserPassword");
                var dataBaseName = ini.ReadSetting("DataBase", "DataBaseName");
                // Built on the UI thread and captured by the background task below.
                var source = new IdeaDataSourceClass
                {
                    DatabaseType = DatabaseTypesEnum.SqlServer,
                    UserName = sqlUserId,
                    DatabaseName = dataBaseName,
                    ServerName = serverName,
                    Password = userPassword
                };
                
                // All reading and file writing runs off the UI thread. Every UI change inside goes
                // through Engines.InvokeIfRequired with this window's Dispatcher, and the button
                // panel is disabled until the run finishes or the connection fails.
                await Task.Run(() => {
                    IdeaElapsed elap = new IdeaElapsed();
                    elap.Start();
                    Engines.InvokeIfRequired(Dispatcher, () => {

                        ButtonsStack.IsEnabled = false;
                    });
                    // The IdeaAdo is disposed when the using block ends, after the whole flat file
                    // is written and compressed.
                    using (var myAdo = new IdeaAdo(source, out bool success, false, false, 180))
                    {
                        if (success)
                        {
                            Engines.InvokeIfRequired(Dispatcher, () => {

                                Log.Text += "Preparing data\n";
                            });
                            

                            // The relative name resolves against the process's current directory.
                            // StreamWriter replaces any earlier FlatFile.dat there.
                            using (StreamWriter outfile = new StreamWriter("FlatFile.dat"))
                            {
                                // Compares the database name parts before the last underscore. For
                                // example, "abc_items" and "abc_work" both give "abc", so the
                                // master-data block runs only when the items and work databases
                                // belong to the same account prefix. Each name must contain an
                                // underscore, or Substring(0, -1) throws.
                                if (IdeaSettings.CloudUserFull.ItemsDB.Substring(0, IdeaSettings.CloudUserFull.ItemsDB.LastIndexOf('_')) ==
                                    IdeaSettings.CloudUserFull.WorkDB.Substring(0, IdeaSettings.CloudUserFull.WorkDB.LastIndexOf('_')))
                                {
                                    isMainAccount = true;
                                    // Vendor cards go into Suppliers. Every supplier credit is
                                    // then reset to zero by the statement that follows.
                                    GetDataAsBulk(myAdo, outfile, "Cards", "ID, IsVendor, Name, NameOnCheck, ShortName, City, Email, IsActive", "Where IsVendor=1", "Suppliers");

                                    outfile.Write("UPDATE Suppliers Set Credit=0;" + lineEnd);
                                    // IsActive is appended as the constant 1 on every JobsType
                                    // row.
                                    GetDataAsBulk(myAdo, outfile, "JobsType", "Id, Name", "", "", true, null, "IsActive", "1");
                                    
                                    // BasicSalary, EmploymentStatus and Married are selected but
                                    // not inserted in place. Their values are captured per row and
                                    // substituted by name into the extra values. Each employee
                                    // insert therefore ends with quoted salary, GetDate(), quoted
                                    // status and quoted married flag for Salary, JoinDate, JobID
                                    // and IsMarried.
                                    GetDataAsBulk(myAdo, outfile, "Cards", "ID, Name, PinNumber, IsActive", "Where IsEmployee=1", "Employees",
                                        true, new List<string> { "BasicSalary", "EmploymentStatus", "Married" }, "Salary, JoinDate, JobID, IsMarried", "BasicSalary, GetDate(), EmploymentStatus, Married");
                                    GetDataAsBulk(myAdo, outfile, "vatTypes", "ID, VatName, VatPercent, IsActive, OnPurchases, OnSales");
                                    GetDataAsBulk(myAdo, outfile, "CrossRefrences", "ID,itemID, ref", "", "", true, null, "IsActive", "1");
                                    
                                    GetDataAsBulk(myAdo, outfile, "MainCategories", "ID,Name, IsActive, KitchenPrinter", "", "Departments");

                                    GetDataAsBulk(myAdo, outfile, "Categories", "ID,name, IsActive");
                                    var duplicateIds = "";
                                    // ROW_NUMBER partitioned by Id numbers each copy of an Id. Row
                                    // numbers above 1 therefore list every Items ID that occurs
                                    // more than once, with each extra copy returned.
                                    var rdr = myAdo.FindDataTable("WITH g AS (SELECT ID, ROW_NUMBER() OVER(PARTITION BY Id ORDER BY Id) AS row FROM Items) SELECT ID FROM g WHERE row > 1;");
                                    foreach (DataRow row in rdr.Rows)
                                    {
                                        // Builds a comma-separated list. For example, IDs 5 and 9
                                        // give "5,9,", and the trailing comma is cut off next.
                                        duplicateIds += string.Format("{0},", row["ID"]);
                                    }
                                    if (duplicateIds.Length > 0)
                                    {
                                        duplicateIds = duplicateIds.Substring(0, duplicateIds.Length - 1);
                                    }
                                    if (duplicateIds.Length > 0)
                                    {
                                        // NOT IN removes every row carrying a listed ID, including
                                        // its first copy. identityInsert is false here even though
                                        // ID is in the column list.
                                        GetDataAsBulk(myAdo, outfile, "Items", "Barcode, ContainerItem, ContentItem, Discount1, Discount2, expiry, ExtraDiscount, form_id, name, Parts, SalesPrice, ServiceItem, ShowInStock, tax, trade_discount, vendor_id, xMemo, VariableSalesPrice, FreezedItem, BeforeExpired, DiscountIsByValue, HasSerialNumber, HasGuarantyInfo, GuarantyInfo, UnitPrice, Manufactured, Taxable, FridgeItem, Archived, ProfitMethod, ProfitValue, MainCategoryID, DESCRIPTION, DateCreated, DateUpdated, NameOld, OldSalesPrice, IsMedicine, IsImported, ID, IsActive, IsVatEnabled, VatID ", "Where ID Not In (" + duplicateIds + ")", "", false);
                                    }
                                    else
                                    {
                                        GetDataAsBulk(myAdo, outfile, "Items", "Barcode, ContainerItem, ContentItem, Discount1, Discount2, expiry, ExtraDiscount, form_id, name, Parts, SalesPrice, ServiceItem, ShowInStock, tax, trade_discount, vendor_id, xMemo, VariableSalesPrice, FreezedItem, BeforeExpired, DiscountIsByValue, HasSerialNumber, HasGuarantyInfo, GuarantyInfo, UnitPrice, Manufactured, Taxable, FridgeItem, Archived, ProfitMethod, ProfitValue, MainCategoryID, DESCRIPTION, DateCreated, DateUpdated, NameOld, OldSalesPrice, IsMedicine, IsImported, ID, IsActive, IsVatEnabled, VatID ", "", "", false);
                                    }
                                    // These updates run after the item inserts and fill nulls left
                                    // by the source with default values.
                                    outfile.Write("UPDATE Items SET ProfitMethod=1 WHERE ProfitMethod IS NULL;" + lineEnd);
                                    outfile.Write("UPDATE Items SET MainCategoryID=1 WHERE MainCategoryID IS NULL;" + lineEnd);
                                    outfile.Write("UPDATE Items SET form_id=1 WHERE form_id IS NULL;" + lineEnd);
                                    outfile.Write("UPDATE Items SET vendor_id=1 WHERE vendor_id IS NULL;" + lineEnd);
                                    outfile.Write("UPDATE Items SET Parts=1 WHERE Parts IS NULL;" + lineEnd);
                                    outfile.Write("Update Items Set IsActive=1 Where IsActive Is Null;" + lineEnd);
                                    // Ingredients go into Recipes. IngItemID is captured per row
                                    // and written as IngredientItemID.
                                    GetDataAsBulk(myAdo, outfile, "Ingredients", "MasterItemID, Packs, Units", "", "Recipes", false,new List<string> { "IngItemID" }, "IngredientItemID", "IngItemID");
                                    outfile.Write("Truncate Table Offers;" + lineEnd);

                                    outfile.Write("Truncate Table Customers;" + lineEnd);
                                    outfile.Write("Truncate Table CustomersAddresses;" + lineEnd);
                                    outfile.Write("Truncate Table CustomersTelephones;" + lineEnd);
                                }
                                // Written in both branches. As an SQL line comment it does not
                                // change what executes and marks where the item section ends.
                                outfile.Write("--[[END OF ITEMS]]--" + lineEnd);
                                GetDataAsBulk(myAdo, outfile, "HandItemsCats", "ID, Name");
                                GetDataAsBulk(myAdo, outfile, "HandyItems", "ID, Division, GridCol, GridRow, ItemID, machinename, Name, BGColor");
                                // Every HandyItems Division is shifted up by one after the copy.
                                outfile.Write("UPDATE HandyItems SET Division+=1;" + lineEnd);
                                GetDataAsBulk(myAdo, outfile, "Labels", "ID, Height, HGap, HorizontalCount, LabelType, LeftMargin, Name, PgHeight, PgWidth, TopMargin, VerticalCount, VGap, Width");
                                GetDataAsBulk(myAdo, outfile, "LabelItems", "ID, Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y");
                                // Each cash account is inserted as active with a zero balance.
                                GetDataAsBulk(myAdo, outfile, "CashAccounts", "ID, Name, Type", "", "", true, null, "IsActive, Balance", "1, 0");
                                GetDataAsBulk(myAdo,outfile, "CashAccountsOthers", "DebitCredit, ID, Name, Postable, Status");
                                GetDataAsBulk(myAdo,outfile, "Exchange", "AccountID, FinalDiscount, ID, InDiscount, Name, OutDiscount, Settled, TerminationType", "", "", true, null, "IsActive", "1");
                                GetDataAsBulk(myAdo, outfile, "Stores", "ID, Name, Hidden", "", "", true, null, "IsActive", "1");
                                // Every copied shift is assigned AccountID 1.
                                GetDataAsBulk(myAdo, outfile, "Shifts", "Cash, Counted, ID, MachineName, zEndTime, zStartTime, UserID", "", "", true, null, "AccountID", "1");
                                // The expression "Isnull(IsActive, 1) IsActive" ends with the
                                // result column name, so the regex match in GetDataAsBulk captures
                                // it under the key IsActive. The word IsActive in the values
                                // template is then replaced by the quoted value, Passwd is written
                                // as an empty string, and the other new permission flags get fixed
                                // 0/1 values.
                                GetDataAsBulk(myAdo, outfile, "Users", "ID, login, Admin, CanChangeItem, CanSellCash, CanSellCredit, CanSellHD, CanEditPurchases, CanSaveSales, CanCancelSales, CanEditWholeSales, CanShowItemsCost, CanShowMoneyMoves, CanShowAccountsMoves, CanSellZeroStockItems, CanMakeSalesDiscount, CanExchange", "", "", true,
                                    new List<string> { "Isnull(IsActive, 1) IsActive" },
                                    "Passwd, IsActive, CanSellMultipleExpiries, CanModifyStockCountTotal, SalesMonitorTotalsAreVisible, CanPrintSalesReceiptAfter24Hours, CanGiveDiscountForNonCustomerSales, CanDispatchZeroStockItemsNonSales",
                                    "'', IsActive, 0, 0, 1, 0, 1, 0");
                                
                                // CashFlow is emptied with no rows copied into it.
                                outfile.Write("Truncate Table CashFlow;" + lineEnd);

                                // Fills ItemsWork from Items. ID is captured and inserted as
                                // ItemID, and ReOrderStatus is NULL. TruncateTable and
                                // HasUpdateTrigger are false, so no TRUNCATE or trigger statements
                                // are written for this table; the itemswork table is emptied only
                                // by worker_DoWork.
                                GetDataAsBulk(myAdo, outfile, "Items", "CostPrice, AverageCost, ReOrderVisible, ReOrderDateRank, VendorIDBag, Minimum, Maximum, OrderSize, LastSold, LastPurchased, LastPurchaseCost, LastCounted", "", "ItemsWork", false, new List<string> { "ID" }, "ItemID, ReOrderStatus", "ID, Null", true, "", false);

                                // These two statements align itemswork with the Items table of the
                                // account's items database, named with a three-part name. Missing
                                // item IDs are added, and rows whose item no longer exists are
                                // deleted.
                                outfile.Write("INSERT INTO itemswork (itemID) SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items WHERE ID NOT IN (SELECT itemID FROM itemswork);" + lineEnd);
                                outfile.Write("DELETE FROM itemswork WHERE ItemID NOT IN (SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items);" + lineEnd);

                                // The insert and update triggers on Work are disabled around the
                                // Work inserts and re-enabled after them. GetDataAsBulk separately
                                // disables and re-enables Work_update_trigger.
                                outfile.Write("ALTER TABLE Work DISABLE TRIGGER Work_Inserting;" + lineEnd);
                                outfile.Write("ALTER TABLE Work DISABLE TRIGGER Work_Updating;" + lineEnd);
                                // The join supplies each item's current CostPrice and SalesPrice,
                                // which are captured and substituted as LastCostPrice and
                                // LastSalesPrice. Each row is stamped with the transfer operation
                                // code, GetDate(), this machine's name and the current user's id.
                                GetDataAsBulk(myAdo, outfile, "Work Left Join Items On Work.Item_ID=Items.ID", "exp_date, item_id, packs, StoreID, units", "", "Work", false,
                                    new List<string> { "CostPrice", "SalesPrice" }, "LastCostPrice, LastSalesPrice, LastOperation, LastOperationTime, LastMachineName, LastUserID",
                                    "CostPrice, SalesPrice, " + (int)ItemOperations.transferFromLegacyFly + ", GetDate(), '" + Settings.MachineName + "', " + Users.CurrentUser.Id.ToString());
                                outfile.Write("ALTER TABLE Work ENABLE TRIGGER Work_Inserting;" + lineEnd);
                                outfile.Write("ALTER TABLE Work ENABLE TRIGGER Work_Updating;" + lineEnd);

                                // Emptied here before the copy, and GetDataAsBulk writes its own
                                // TRUNCATE for PosTickets too.
                                outfile.Write("Truncate Table PosTickets;" + lineEnd);
                                outfile.Write("Truncate Table PosItems;" + lineEnd);

                                // Keeps type 1 customer tickets dated after January 1 of the
                                // chosen year, plus all tickets of other customer types, in ID
                                // order. Total becomes SubTotal, and Total minus Discount becomes
                                // Total, through the aliases SubTotalX and TotalX.
                                GetDataAsBulk(myAdo, outfile, "posTickets", "ID, CustomerID, CustomerType, Discount, MachineName, PaidByCustomer, ChargePercent, ChargeValue, Collected, SalesRepID, SalesReturn, subCustomer, SubCustomerX, xPaid, zEndTime, ztime, PinNumber, NewBalance, xMemo, SalesTax, InvoiceCode, InvoiceDate, SalesRepIDW, MethodOfPaymentID, PricingTypeID, StoreID, Taxable, SalesTaxValue, VatValue, DiscountOnItems", $"Where (CustomerType=1 AND zTime>'{startDate.Year}/01/01 00:00:00') Or CustomerType!=1", "", true, new List<string> { "Total SubTotalX", "Total-Discount TotalX" }, "SubTotal, Total", "SubTotalX, TotalX", true, "Order By PosTickets.ID ASC");
                                // Selects only the items of the tickets kept above, by repeating
                                // the same filter. The join adds Items.Parts to each line.
                                GetDataAsBulk(myAdo, outfile, "Items Inner Join posItems On Items.ID=PosItems.ItemID", "Cost, Discount, ExpDate, PosItems.ExtraDiscount, PosItems.ID, IsContent, ItemID, Packs, PosItems.SalesPrice, PosItems.Tax, TicketID, Units, SerialNumberID, HasGuaranteeInfo, LineMemo, NewPacks, NewUnits, CardID, StoreID, StoreNewPacks, StoreNewUnits, SalesTaxPerPiece, Bonus, ReopenCode, Items.Parts", $"Where TicketID IN (Select ID From PosTickets Where (CustomerType=1 AND zTime>'{startDate.Year}/01/01 00:00:00') Or CustomerType!=1)", "PosItems", true, null, "", "", true, "Order By PosItems.ID ASC");

                                outfile.Write("Truncate Table PurchaseInvoices;" + lineEnd);
                                outfile.Write("Truncate Table PurchaseItems;" + lineEnd);
                                // Keeps invoices dated after January 1 of the chosen year and
                                // every unsettled invoice. The next call copies their items with
                                // the same filter.
                                GetDataAsBulk(myAdo, outfile, "PurchaseInvoices", "AmountAdjustment, applyonepercent, Discount, extracharge, extradiscount, ID, inv_code, inv_date, InvoiceType, OnePercentValue, Paid, SalesReturn, Settled, total, vendor_id, ztime, xMemo, StoreID, InvoiceRef2, TotalTaxless, CreatedBy, LastEditedBy, VatValue", $"Where Inv_Date>'{startDate.Year}/01/01 00:00:00' OR Settled=0", "", true, null, "", "", true, "Order By ID ASC");
                                GetDataAsBulk(myAdo, outfile, "PurchaseItems", "bonus, CostPrice, expirydate, ExtraDiscount, ID, inv_id, item_id, packs, Returned, sprice, tax, trade_discount, units, RowValue, VatPercent", $"Where Inv_ID IN (Select ID From PurchaseInvoices Where Inv_Date>'{startDate.Year}/01/01 00:00:00' OR Settled=0)", "", true, null, "", "", true, "Order By ID ASC");
                            }
                            // The flat file is deleted only when compression reports success.
                            // Otherwise it stays next to whatever the compression produced.
                            if (Engines.CompressFile("FlatFile.dat", "DataFile.dat"))
                            {
                                File.Delete("FlatFile.dat");
                            }
                            elap.Stop();
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                // The elapsed seconds are printed with no decimals.
                                Log.Text += string.Format("File creation done\nElapsed time: {0:0} [Seconds]\n", elap.ElapsedInSeconds);
                                ButtonsStack.IsEnabled = true;
                            });
                        }
                        else
                        {
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                MessageBox.Show("Falid to Connecto To Local Server");
                                ButtonsStack.IsEnabled = true;
                            });
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Reads one table or join and writes it to outfile as SQL. The SELECT lists Columns, then
        /// any ExtraSelectColumns, then applies the where and order clauses. The target name is
        /// NewTableName if given, otherwise TableName. Columns is reused verbatim as the INSERT
        /// column list, so its names must be valid in the target. The extra insert columns and
        /// values are appended unchanged to every row.
        /// </summary>
        private void GetDataAsBulk(IdeaAdo ado, StreamWriter outfile, string TableName, string Columns, string where = "", 
            string NewTableName = "", bool identityInsert = true, List<string> ExtraSelectColumns = null, string ExtraInsertColumns = "", 
            string ExtraInsertValues = "", bool TruncateTable = true, string orderByClause = "", bool HasUpdateTrigger = true)
        {
            // The DataTable is disposed when the method returns.
            using (var reader = ado.FindDataTable("select " + Columns + " " + (ExtraSelectColumns != null ? ", " + ExtraSelectColumns.ToConcatenatedString(false, ",") : "") + " from " + TableName + " " + where + " " + orderByClause))
            {
                if (TruncateTable)
                {
                    // Written even when the source returns no rows, so an empty source still
                    // empties the target.
                    outfile.Write("TRUNCATE TABLE " + (NewTableName.Length > 0 ? NewTableName : TableName) + ";" + lineEnd);
                }
                if (reader.Rows.Count > 0)
                {
                    // The trigger name is derived from the target name. For example, target
                    // Suppliers gives Suppliers_update_trigger.
                    if (HasUpdateTrigger)
                    {
                        outfile.Write("ALTER TABLE " + (NewTableName.Length > 0 ? NewTableName : TableName) + " DISABLE TRIGGER " + (NewTableName.Length > 0 ? NewTableName : TableName) + "_update_trigger;" + lineEnd);
                    }
                    if (identityInsert)
                    {
                        // The matching final OFF is written after the last row.
                        outfile.Write("SET IDENTITY_INSERT " + (NewTableName.Length > 0 ? NewTableName : TableName) + " OFF;" + lineEnd);
                        outfile.Write("SET IDENTITY_INSERT " + (NewTableName.Length > 0 ? NewTableName : TableName) + " ON;" + lineEnd);
                    }
                    var i = 0;
                    foreach (DataRow row in reader.Rows)
                    {
                        i++;
                        // A fresh copy of the template and capture dictionary per row, so
                        // substitutions never carry over to the next row.
                        var extraInsertColumnsVals = ExtraInsertValues;
                        var extraInsertColumns = new Dictionary<string, string>();
                        StringBuilder line = new StringBuilder();
                        line.Append("insert into " + (NewTableName.Length > 0 ? NewTableName : TableName) + " (" + Columns + (ExtraInsertColumns.Length > 0 ? ", " + ExtraInsertColumns : "") + ") Values ");
                        line.Append("(");
                        // Walks every result column, including extra select columns, in SELECT
                        // order, which keeps values aligned with the Columns list.
                        for (int j = 0; j < reader.Columns.Count; j++)
                        {
                            var isToBreak = false;
                            if (ExtraSelectColumns != null)
                            {
                                foreach (string selExtra in ExtraSelectColumns) {
                                    // The pattern matches an extra select expression that ends
                                    // with this column's caption. For example, "Total-Discount
                                    // TotalX" matches caption TotalX. A matched column is kept
                                    // quoted in the dictionary under its caption and left out of
                                    // the VALUES list.
                                    if (Engines.IsRegexMatchExists(selExtra, @".*" + reader.Columns[j].Caption + "$"))
                                    {
                                        extraInsertColumns.Add(reader.Columns[j].Caption, "'" + row[j].ToString() + "'" );
                                        isToBreak = true;
                                        break;

                                    }

                                }
                            }
                            if (!isToBreak)
                            {
                                // String values are quoted with any single quotes removed, so
                                // O'Brien is written as 'OBrien'. This branch comes before the
                                // null check, so a null string is written as ''.
                                if (reader.Columns[j].DataType == typeof(string))
                                {
                                    line.Append("'" + row[j].ToString().Replace("'", "") + "'");
                                }
                                else if (reader.Columns[j].DataType == typeof(DateTime))
                                {
                                    if (row[j] == DBNull.Value)
                                    {
                                        line.Append("NULL");
                                    }
                                    else
                                    {
                                        // Non-null dates are round-tripped through ToString and
                                        // DateTime.Parse, then formatted by IdeaAdo.FormatFullDate
                                        // for SQL Server.
                                        line.Append(IdeaAdo.FormatFullDate(DateTime.Parse(row[j].ToString()), DatabaseTypesEnum.SqlServer));
                                    }
                                }
                                else if (row[j] == DBNull.Value)
                                {
                                    // Nulls of any type other than string and DateTime are written
                                    // as NULL.
                                    line.Append("NULL");
                                }
                                else if (reader.Columns[j].DataType == typeof(bool))
                                {
                                    // Booleans are written as 1 or 0 for a bit column.
                                    if (bool.Parse(row[j].ToString()))
                                    {
                                        line.Append("1");
                                    }
                                    else
                                    {
                                        line.Append("0");
                                    }
                                }
                                else
                                {
                                    // Every remaining type is written as its ToString() text,
                                    // unquoted.
                                    line.Append(row[j].ToString());
                                }
                                line.Append(",");
                            }
                        }
                        // Removes the comma left after the last value.
                        line.Remove(line.Length - 1, 1);
                        if (extraInsertColumnsVals.Length > 0)
                        {
                            if (ExtraSelectColumns != null)
                            {
                                foreach (string selExtra in ExtraSelectColumns)
                                {
                                    var key = selExtra;
                                    // The key is the text after the last space, or the whole entry
                                    // when there is none. "Total-Discount TotalX" gives TotalX,
                                    // and "IngItemID" stays IngItemID.
                                    var spaceIndex = selExtra.LastIndexOf(' ');
                                    if (spaceIndex > -1)
                                    {
                                        key = selExtra.Substring(spaceIndex + 1);
                                    }
                                    if (!extraInsertColumns.ContainsKey(key))
                                    {
                                        // A missing key shows a message and is skipped, so its
                                        // name stays in the values text as written.
                                        MessageBox.Show(key + " not found in the collection " + extraInsertColumns.ToString());
                                        continue;
                                    }
                                    // Replace changes every occurrence, so entry order matters.
                                    // With "SubTotalX, TotalX" and captures '100' and '90',
                                    // SubTotalX is replaced first, giving "'100', TotalX", and
                                    // then "'100', '90'". Replacing TotalX first would also have
                                    // changed the tail of SubTotalX.
                                    extraInsertColumnsVals = extraInsertColumnsVals.Replace(key, extraInsertColumns[key]);
                                }
                            }
                            line.Append(", " + extraInsertColumnsVals);
                        }
                        line.Append(")");
                        outfile.Write(line.ToString() + ";" + lineEnd);
                        // i starts at 1, so the "--[]--" marker follows rows 3000, 6000 and so on.
                        if (i % 3000 == 0)
                        {
                            outfile.Write("--[]--" + lineEnd);
                        }
                    }
                    if (identityInsert)
                    {
                        outfile.Write("SET IDENTITY_INSERT " + (NewTableName.Length > 0 ? NewTableName : TableName) + " OFF;" + lineEnd);
                    }
                    // Re-enables the same trigger that was disabled before the rows.
                    if (HasUpdateTrigger)
                    {
                        outfile.Write("ALTER TABLE " + (NewTableName.Length > 0 ? NewTableName : TableName) + " ENABLE TRIGGER " + (NewTableName.Length > 0 ? NewTableName : TableName) + "_update_trigger;" + lineEnd);
                    }
                }
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes this MDI child window.
            Close();
        }

        private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to DataFile.dat in the application folder, the name the Start run
            // compresses to.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".dat";
            dlg.Filter = "dat Files (*.dat)|*.dat";
            dlg.InitialDirectory = Engines.GetApplicationFolder;
            dlg.FileName = "DataFile.dat";
            if (dlg.ShowDialog() == true)
            {
                // Runs off the UI thread with the buttons disabled. They are re-enabled in both
                // outcomes.
                await Task.Run(() =>
                {
                    bool goodToGo = false;
                    Engines.InvokeIfRequired(Dispatcher, () =>
                    {
                        ButtonsStack.IsEnabled = false;
                    });
                    // The Results handler is attached before Execute, because goodToGo is set only
                    // from it. If the connection does not open, goodToGo stays false and the
                    // locked-account message is shown.
                    var bulk = new IdeaBulkSql(true, true);
                    if (bulk.OpenConnection(false))
                    {
                        bulk.Results += (s1, e1) =>
                        {
                            var lastErrorMessage = e1.Result.LastErrorMessage;
                            goodToGo = e1.Result.IsSuccessful;
                        };
                        bulk.Execute(out int _, out string _);
                    }
                    if (goodToGo)
                    {
                        // The cache is cleared, then the chosen file is sent with the "ExecBulk"
                        // label.
                        Engines.ClearCache();
                        IdeaSettings.Connection.SendFile(dlg.FileName, "ExecBulk");
                        // Each progress report is appended to the log on the UI thread.
                        IdeaSettings.Connection._OnUploadProgress += (progressPercent) => {
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                Log.Text += string.Format("File Upload Percent %{0}\n", progressPercent);
                            });
                        };

                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            Log.Text += "File Upload done\n";
                            ButtonsStack.IsEnabled = true;
                        });
                    }
                    else
                    {
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            (new IdeaMessage()).MessageBox("Your account is temporarily locked for 10 minutes", 10);
                            ButtonsStack.IsEnabled = true;
                        });
                    }

                });
            }
        }

        private void CustomersImport_Click(object sender, RoutedEventArgs e)
        {
            // Opens the customers import window modally.
            new DataTransferCustomers().ShowDialog();
        }

        private void GetIndexesUsage_Click(object sender, RoutedEventArgs e)
        {
            // Lists index usage from sys.dm_db_index_usage_stats for each table, index and indexed
            // column. Seeks, scans, lookups and updates are summed, with the most used first. The
            // list gives the report's column names in the same order as the query.
            new IdeaReport().ShowReport(new List<string> { "tableName", "indexName","columnName","userSeek","userScan","userLookup","userUpdates","sumAll" }, "SELECT DISTINCT OBJECT_NAME(sis.OBJECT_ID) TableName, si.name AS IndexName, sc.Name AS ColumnName, sis.user_seeks, sis.user_scans, sis.user_lookups, sis.user_updates, sis.user_seeks+sis.user_scans+sis.user_lookups+sis.user_updates SumUserUsage FROM sys.dm_db_index_usage_stats sis INNER JOIN sys.indexes si ON sis.OBJECT_ID = si.OBJECT_ID AND sis.Index_ID = si.Index_ID INNER JOIN sys.index_columns sic ON sis.OBJECT_ID = sic.OBJECT_ID AND sic.Index_ID = si.Index_ID INNER JOIN sys.columns sc ON sis.OBJECT_ID = sc.OBJECT_ID AND sic.Column_ID = sc.Column_ID ORDER BY SumUserUsage DESC", "DBIndexesUsage");
        }

        private void RebuildDefragmentedIndexes_Click(object sender, RoutedEventArgs e)
        {
            // Two phases. A scan first collects a REBUILD statement for each index above 10
            // percent fragmentation. After a confirmation, all collected statements are run on a
            // second connection.
            List<string> indexes = new List<string>();
            var bulk = new IdeaBulkSql(true, true);
            if (bulk.OpenConnection(false)) {
                // Returns every named index in the current database with any fragmentation, its
                // page count, and the highest fragmentation first.
                bulk.Get(@"SELECT S.name as 'Schema', T.name as 'Table', I.name as 'Index', DDIPS.avg_fragmentation_in_percent fragmentation, DDIPS.page_count FROM sys.dm_db_index_physical_stats (DB_ID(), NULL, NULL, NULL, NULL) AS DDIPS INNER JOIN sys.tables T on T.object_id = DDIPS.object_id INNER JOIN sys.schemas S on T.schema_id = S.schema_id INNER JOIN sys.indexes I ON I.object_id = DDIPS.object_id AND DDIPS.index_id = I.index_id WHERE DDIPS.database_id = DB_ID() and I.name is not null AND DDIPS.avg_fragmentation_in_percent > 0 ORDER BY DDIPS.avg_fragmentation_in_percent desc");
                var lastErrorMessage = "";
                // The first delegate attaches the Results handler and runs the query. The second
                // shows any error the handler recorded.
                msg.PleasewaitShow(q => {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        foreach (DataRow row in e1.Result.Gets[0].Table.Rows)
                        {
                            // For example, an index at 35.2 percent gets "ALTER INDEX ... ON ...
                            // REBUILD", and one at 8 percent is left out.
                            if (row["fragmentation"].ToDouble() > 10.0) {
                                indexes.Add(string.Format("ALTER INDEX {0} ON {1} REBUILD", row["Index"], row["Table"]));
                            }
                        }
                    };
                    bulk.Execute("", "", false, true, false, null, "", 0, true);

                }, (q2) => {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                }, null);

            }
            // A failed scan returns from the handler before adding anything, so it also ends here
            // with the no-indexes message.
            if (indexes.Count == 0)
            {
                msg.MessageBox("No indexes require your attention", 10);
                return;
            }
            if (msg.Confirm(string.Format("indexes found: {0}, are sure to rebuild?", indexes.Count)) == true)
            {
                // Each rebuild statement is queued with Exec and all of them are run by the single
                // Execute below.
                var bulk2 = new IdeaBulkSql(true, true, true);
                if (bulk2.OpenConnection(false))
                {
                    foreach (var indexStatement in indexes)
                    {
                        bulk2.Exec(indexStatement);
                    }
                    var lastErrorMessage = "";
                    msg.PleasewaitShow(q => {
                        bulk2.Results += (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                lastErrorMessage = e1.Result.LastErrorMessage;
                                return;
                            }
                        };
                        bulk2.Execute();

                    }, (q2) => {
                        if (lastErrorMessage.Length > 0)
                        {
                            MessageBox.Show(lastErrorMessage);
                        }
                    }, null);

                }
            }
        }

        private void ToLegacyFly_Click(object sender, RoutedEventArgs e)
        {
            // Defaults to DataToOld.txt in the application folder.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "txt Files (*.txt)|*.txt";
            dlg.InitialDirectory = Engines.GetApplicationFolder;
            dlg.FileName = "DataToOld.txt";
            if (dlg.ShowDialog() == true)
            {
                var bulk2 = new IdeaBulkSql(true);
                if (bulk2.OpenConnection(false))
                {
                    // The text returned by the "generateLagacyDB" server function is written to
                    // the chosen file unchanged.
                    string result = bulk2.ExecuteServerFunction("generateLagacyDB", false, new List<string>());
                    File.WriteAllText(dlg.FileName, result);
                    MessageBox.Show("done");
                }
            }
        }

        private void LinkShiftsToCache_Click(object sender, RoutedEventArgs e) {
            // The name passed here is the label given to this bulk run.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, false, "Link Shifts To Cache");
            if (bulk.OpenConnection(false))
            {

                // Selects the newest shift ID for the account set in
                // Settings.ShiftCashUpdateInAccountNo. The label built from the account number,
                // for example CurrentShiftIDFor_3 for account 3, is passed along with
                // "<LastGet>[0]".
                bulk.Get(string.Format("SELECT Top 1 ID FROM Shifts WHERE AccountID={0} Order By ID DESC", Settings.ShiftCashUpdateInAccountNo), "", null, "", false, "", string.Format("CurrentShiftIDFor_{0}", Settings.ShiftCashUpdateInAccountNo), "<LastGet>[0]");
                bulk.Execute();
                // The same confirmation is shown whatever the outcome of Execute.
                MessageBox.Show("done".Translate());
            }
        }
    }
}
