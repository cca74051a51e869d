/*
 * Brings an existing SQL Server schema up to the shape the program expects. It builds a long batch
 * of DDL and data statements and hands them to one IdeaBulkSql object. Upgrade opens the
 * connection and passes every statement through Exec, or through a Get/Else pair for conditional
 * work. Only after all of them are handed over does it call Execute, inside a please-wait window.
 * The static string builders wrap each change in an existence check against OBJECT_ID, COL_LENGTH
 * or sys.indexes, so most statements do nothing when the object is already in place. Some
 * statements carry a [Work] or [Items] tag in front of the SQL text.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Privemex.Framework;
using System.Data.SqlClient;
namespace Fly {
    /// <summary>
    /// Stateless apart from the shared message helper; every builder returns plain SQL text and
    /// only Upgrade and CreateTableDateModifiedTrigger touch an IdeaBulkSql instance.
    /// </summary>
    public static class UpgradeDB {
        /// <summary>
        /// Order inside this method matters: tables are created before columns are added to them,
        /// old indexes are dropped before replacements are created, and ReorderRemarks is dropped
        /// and recreated before its trigger is attached.
        /// </summary>
        public static void Upgrade() {
            #region Bulk Execution
            // When OpenConnection returns false, nothing is handed to the bulk object, Execute is
            // never called and no please-wait window is shown.
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection()) {
                bulk.Exec(AlterTableAddCol("CashAccounts", "LastEmployeeId", "Bigint"));
                bulk.Exec(AlterTableAddCol("CashAccounts", "LastMachineName", "Varchar(5)"));
                bulk.Exec(AlterTableAddCol("BranchesSalesTickets", "DateModified", "DATETIME"), "", "");
                bulk.Exec(AlterTableAddCol("BranchesSalesItems", "DateModified", "DATETIME"), "", "");
                // The true argument makes CreateTable put the [Items] tag in front of the guarded
                // CREATE TABLE text, unlike the untagged column changes around it.
                bulk.Exec(CreateTable("CallCenterTickets", "ID BIGINT IDENTITY, CustomerID BIGINT, TicketCreationUserID BIGINT, TicketLastEditUserID BigInt, CustomerCollectFromBranch BIT, DefferedDeliveryTime DATETIME, DeliveryBranchID BIGINT, DeliveryBoyID BIGINT, SubTotal FLOAT, DiscountPercent Float, DeliveryCharges FLOAT, VatValue FLOAT, Total FLOAT, DateStarted DATETIME, DateEnded DATETIME, OrderStatus BIGINT, Memo VARCHAR(1000), DateModified DATETIME", true));
                bulk.Exec(CreateTable("CallCenterItems", "ID BIGINT IDENTITY, ItemID BIGINT, TicketID BIGINT, ExpiryDate DATETIME, Packs BIGINT, Units BIGINT, Bonus BIGINT, SalesPrice FLOAT, CostPrice FLOAT, Discount FLOAT, ExtraDiscount FLOAT, CardID BIGINT, StoreID BIGINT, VatPercent FLOAT, Parts INT, LineMemo VARCHAR (200), DateModified DATETIME", true));
                // "Default 0 With Values" fills the new column with 0 in every existing row
                // instead of leaving it NULL, so old tickets read as not redeemed.
                bulk.Exec(AlterTableAddCol("PosTickets", "Redeemed", "Bit Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("PosTickets", "RedemptionVoucherId", "Bigint"));
                bulk.Exec(AlterTableAddCol("PosTickets", "PaidUsingVouchers", "Varchar(255)"));
                bulk.Exec(AlterTableAddCol("PosTickets", "PaidByVouchers", "Float"));
                // VoucherCode is declared Unique, so two vouchers can never share a code once this
                // table exists.
                bulk.Exec(CreateTable("Vouchers", "ID Bigint Identity, Guid UniqueIdentifier, VoucherCode Varchar(15) Unique, CustomerId BigInt, VoucherType Int, Value Float, CreationTime DateTime, CreationCloudLogin Varchar(100), CreationUserLogin Varchar(100), RedeemBefore DateTime, Consumed Bit, ConsumptionTime DateTime, ConsumedInSaleGuid UniqueIdentifier, ConsumptionBranchId BigInt, DateModified DATETIME, IsActive Bit Default 1", true));
                bulk.Exec(AlterTableAddCol("Settings", "EnableRewardTracking", "Bit Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Settings", "RewardRedemptionPercentRate", "Float Default 5 With Values"));
                bulk.Exec(AlterTableAddCol("Settings", "RewardExpirationInMonthes", "Bigint Default 24 With Values"));
                bulk.Exec(AlterTableAddCol("Settings", "PurchaseMinimum", "Float Default 10 With Values"));
                bulk.Exec(AlterTableAddCol("Settings", "RewardBlockDays", "BigInt Default 1 With Values"));
                bulk.Exec(AlterTableAddCol("Settings", "RewardsEnableForNewCustomers", "Bit Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "Credit", "FLOAT Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "CreditAddOnFees", "FLOAT Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "CreditConditions", "VARCHAR(6000)"));
                bulk.Exec(AlterTableAddCol("Customers", "CreditLimit", "FLOAT Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "CreditMaximumTicketVolume", "FLOAT Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "CreditPercentToPayAfterDiscount", "FLOAT Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "CreditPercentToPayBeforeDiscount", "FLOAT Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "MayHaveSub", "Bit Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "LocalLineDiscount", "Float Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "ImportedLineDiscount", "Float Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "IsVatEnabled", "Bit Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Customers", "BranchID", "Bigint"));
                // Guarded by OBJECT_ID, so an existing CashTransfers table keeps its current
                // columns and is not reshaped by this column list.
                bulk.Exec(CreateTable("CashTransfers", "Id BigInt Identity, FromBranch BigInt, FromAccount BigInt, ToBranch BigInt, ToAccount BigInt, Amount Float, UserID BigInt, zTime DateTime, MachineName Varchar(6), IsReceived Bit Default 0, DateModified DATETIME", true));
                bulk.Exec(AlterTableAddCol("Customers", "Title", "Varchar(25)"));
                bulk.Exec(AlterTableAddCol("ItemCards", "EmployeeId", "BigInt"));
                bulk.Exec(AlterTableAddCol("Work", "LastEmployeeId", "BigInt"));
                // Resizes the column to VARCHAR(255) on every run; unlike the AlterTableAddCol
                // calls, there is no existence check around it.
                bulk.Exec("ALTER TABLE Branches ALTER COLUMN BranchName VARCHAR(255)");
                bulk.Exec("ALTER TABLE Branches ALTER COLUMN DatabaseName VARCHAR(255)");
                bulk.Exec("ALTER TABLE Branches ALTER COLUMN UserLogin VARCHAR(255)");
                // Each drop goes through the dropColumnWithConstraints procedure only when
                // COL_LENGTH finds the column, so repeated runs skip columns already removed.
                bulk.Exec(AlterTableDropCol("Branches", "Enabled"));
                bulk.Exec(AlterTableDropCol("Branches", "DefaultStoreID"));
                bulk.Exec(AlterTableDropCol("Branches", "DefaultStoreName"));
                bulk.Exec(AlterTableDropCol("Branches", "BranchGUID"));
                bulk.Exec(AlterTableDropCol("Branches", "IsSelfBranch"));
                bulk.Exec(AlterTableDropCol("Branches", "IpAddress"));
                bulk.Exec(AlterTableAddCol("Branches", "headQuarterMoneyAccountID", "BigInt"));
                // Per inserted Work row, the old quantity is taken as 0, so the logged difference
                // equals the new packs and units. Store and all-store totals are normalised by
                // Parts. For example, with Parts=10, 3 packs and 25 units, floor(25/10)=2 gives 5
                // packs and 25-20=5 units. A negative unit count borrows one pack into Parts
                // units, then folds whole packs back. The totals are shifted by the same -1 pack,
                // +Parts units before the ItemCards ledger row is written.
                bulk.Exec($"[Work]ALTER TRIGGER Work_Inserting ON Work AFTER INSERT AS" + @"
			        DECLARE @packsOld BIGINT;
			        DECLARE @packsNew BIGINT;
			        DECLARE @packsDiff BIGINT;
			        DECLARE @units BIGINT;
			        DECLARE @unitsOld BIGINT;
			        DECLARE @unitsNew BIGINT;
			        DECLARE @expiryDate DATETIME;
			        DECLARE @itemID BIGINT;
			        DECLARE @storeID BIGINT;
			        DECLARE @costPrice FLOAT;
			        DECLARE @salesPrice FLOAT;
			        DECLARE @operation INT;
			        DECLARE @operationTime DATETIME;
			        DECLARE @cardID BIGINT;
			        DECLARE @machineName VARCHAR(5);
			        DECLARE @userID BIGINT;
			        DECLARE @storePacks BIGINT;
			        DECLARE @storeUnits BIGINT;
			        DECLARE @allPacks BIGINT;
			        DECLARE @allUnits BIGINT;
			        DECLARE @parts BIGINT;
			        DECLARE @workID BIGINT;
			        DECLARE @branchID BIGINT;
			        DECLARE @employeeID BIGINT;
			        SET @packsOld=0;
			        SET @unitsOld=0;
			        DECLARE workCursor CURSOR LOCAL FAST_FORWARD FOR SELECT i.ID, i.Packs, i.Units, i.Exp_Date, i.StoreID, i.Item_ID, i.LastCostPrice, i.LastSalesPrice, i.LastOperation, i.LastOperationTime, i.LastCardID, i.LastMachineName, i.LastUserID, i.LastBranchID, i.LastEmployeeID from inserted i;
			        OPEN workCursor;
			        FETCH NEXT FROM workCursor INTO @workID, @packsNew, @unitsNew, @expiryDate, @storeID, @itemID, @costPrice, @salesPrice, @operation, @operationTime, @cardID, @machineName, @userID, @branchID, @employeeID;
			        WHILE @@FETCH_STATUS = 0
			        BEGIN
			        SET @packsDiff = @packsNew - @packsOld;
			        SET @units = @unitsNew - @unitsOld;
			        SELECT @parts=Parts, @storePacks=sum(packs)+floor(sum(units)/Parts), @storeUnits=sum(Units)-floor(sum(units)/Parts)*parts FROM " + IdeaSettings.CloudUserFull.ItemsDB + @"..items LEFT JOIN Work ON items.id=work.item_id WHERE item_id=@itemID AND StoreID=@storeID GROUP BY Parts
			        SELECT @allPacks=sum(packs)+floor(sum(units)/Parts), @allUnits=sum(Units)-floor(sum(units)/Parts)*parts FROM " + IdeaSettings.CloudUserFull.ItemsDB + @"..items LEFT JOIN Work ON items.id=work.item_id WHERE item_id=@itemID GROUP BY Parts
			        IF @unitsNew < 0
			        BEGIN
			        UPDATE Work set Packs -=1, Units+=@parts Where id=@workID
			        UPDATE Work SET packs+=floor(units/@parts), units-=floor(Units/@parts)*@parts Where id=@workID
			        SET @storePacks=@storePacks-1
			        SET @storeUnits=@storeUnits+@parts
			        SET @allPacks=@allPacks-1
			        SET @allUnits=@allUnits+@parts
			        END
			        INSERT INTO dbo.ItemCards (CostPrice, ExpiryDate, ItemID, Operation, Packs, SalesPrice, Units, ztime, NewPacks, NewUnits, CardID, StoreID, StoreNewPacks, StoreNewUnits, MachineName, UserID, BranchID, EmployeeID) VALUES (@costPrice, @expiryDate, @itemID, @operation, @packsDiff, @salesPrice, @units, @operationTime, @allPacks, @allUnits, @cardID, @storeID, @storePacks, @storeUnits, @machineName, @userID, @branchID, @employeeID);
			        FETCH NEXT FROM workCursor INTO @workID, @packsNew, @unitsNew, @expiryDate, @storeID, @itemID, @costPrice, @salesPrice, @operation, @operationTime, @cardID, @machineName, @userID, @branchID, @employeeID;
			        END
			        CLOSE workCursor;
			        DEALLOCATE workCursor;", "", "");
                // Skips the whole body when the UPDATE statement sets DateModified. Otherwise it
                // pairs inserted and deleted rows on ID, so the logged change is new minus old.
                // For example, 5 packs becoming 3 logs -2. It then applies the same Parts
                // normalisation, negative-unit borrow and ItemCards insert as the insert trigger.
                bulk.Exec($"[Work]ALTER TRIGGER Work_Updating ON Work AFTER UPDATE " + @"
                    AS IF NOT UPDATE(DateModified)
                    BEGIN
                    DECLARE @packsOld BIGINT;
                    DECLARE @packsNew BIGINT;
                    DECLARE @packsDiff BIGINT;
                    DECLARE @units BIGINT;
                    DECLARE @unitsOld BIGINT;
                    DECLARE @unitsNew BIGINT;
                    DECLARE @expiryDate DATETIME;
                    DECLARE @itemID BIGINT;
                    DECLARE @storeID BIGINT;
                    DECLARE @costPrice FLOAT;
                    DECLARE @salesPrice FLOAT;
                    DECLARE @operation INT;
                    DECLARE @operationTime DATETIME;
                    DECLARE @cardID BIGINT;
                    DECLARE @machineName VARCHAR(5);
                    DECLARE @userID BIGINT;
                    DECLARE @storePacks BIGINT;
                    DECLARE @storeUnits BIGINT;
                    DECLARE @allPacks BIGINT;
                    DECLARE @allUnits BIGINT;
                    DECLARE @parts BIGINT;
                    DECLARE @workID BIGINT;
                    DECLARE @branchID BIGINT;
                    DECLARE @employeeID BIGINT;

                    DECLARE workCursor CURSOR LOCAL FAST_FORWARD FOR SELECT d.Packs, d.Units, i.ID, i.Packs, i.Units, i.Exp_Date, i.StoreID, i.Item_ID, i.LastCostPrice, i.LastSalesPrice, i.LastOperation, i.LastOperationTime, i.LastCardID, i.LastMachineName, i.LastUserID, i.LastBranchID, i.LastEmployeeID from inserted i INNER JOIN deleted d ON d.ID=i.ID;
                    OPEN workCursor;
                    FETCH NEXT FROM workCursor INTO @packsOld, @unitsOld, @workID, @packsNew, @unitsNew, @expiryDate, @storeID, @itemID, @costPrice, @salesPrice, @operation, @operationTime, @cardID, @machineName, @userID, @branchID, @employeeID;
                    WHILE @@FETCH_STATUS = 0
                    BEGIN
                    SET @packsDiff = @packsNew - @packsOld;
                    SET @units = @unitsNew - @unitsOld;
                    SELECT @parts=Parts, @storePacks=sum(packs)+floor(sum(units)/Parts), @storeUnits=sum(Units)-floor(sum(units)/Parts)*parts FROM " + IdeaSettings.CloudUserFull.ItemsDB + @"..items LEFT JOIN Work ON items.id=work.item_id WHERE item_id=@itemID AND StoreID=@storeID GROUP BY Parts;
                    SELECT @allPacks=sum(packs)+floor(sum(units)/Parts), @allUnits=sum(Units)-floor(sum(units)/Parts)*parts FROM " + IdeaSettings.CloudUserFull.ItemsDB + @"..items LEFT JOIN Work ON items.id=work.item_id WHERE item_id=@itemID GROUP BY Parts;
                    IF @unitsNew < 0
                    BEGIN
                    UPDATE Work set Packs -=1, Units+=@parts Where id=@workID
                    UPDATE Work SET packs+=floor(units/@parts), units-=floor(Units/@parts)*@parts Where id=@workID
                    SET @storePacks=@storePacks-1
                    SET @storeUnits=@storeUnits+@parts
                    SET @allPacks=@allPacks-1
                    SET @allUnits=@allUnits+@parts
                    END
                    INSERT INTO dbo.ItemCards (CostPrice, ExpiryDate, ItemID, Operation, Packs, SalesPrice, Units, ztime, NewPacks, NewUnits, CardID, StoreID, StoreNewPacks, StoreNewUnits, MachineName, UserID, BranchID, EmployeeID) VALUES (@costPrice, @expiryDate, @itemID, @operation, @packsDiff, @salesPrice, @units, @operationTime, @allPacks, @allUnits, @cardID, @storeID, @storePacks, @storeUnits, @machineName, @userID, @branchID, @employeeID);
                    FETCH NEXT FROM workCursor INTO @packsOld, @unitsOld, @workID, @packsNew, @unitsNew, @expiryDate, @storeID, @itemID, @costPrice, @salesPrice, @operation, @operationTime, @cardID, @machineName, @userID, @branchID, @employeeID;
                    END
                    CLOSE workCursor;
                    DEALLOCATE workCursor;
                    END;", "", "");
                // With no itemswork rows, cost is the sales price after two percentage discounts.
                // For example, 100 with Trade_discount 10 and ExtraDiscount 5 gives 100*90/100=90,
                // then 90*95/100=85.5. Otherwise ProfitMethod chooses how cost is found: 0 uses
                // AverageCost, falling back to the discounted price when it is NULL or 0. 1 uses
                // LastPurchaseCost, 2 uses SalesPrice minus Profitvalue, and 3 removes Profitvalue
                // percent. Any other method value leaves the CASE, and so the result, NULL.
                bulk.Exec("[Work]" + AlterFunctionScalar("GetItemCost", "@ItemID BigInt", @"Declare @WorkCount Bigint = (select count(*) from itemswork where ItemID = @ItemID)
If @WorkCount = 0 
Select @result=SalesPrice*(100-Trade_discount)/100*(100-ExtraDiscount)/100 From " + IdeaSettings.CloudUserFull.ItemsDB + @".DBO.Items Where id=@ItemID
else
Select @result=Case When ProfitMethod=0 then CASE WHEN itemswork.AverageCost IS NULL OR itemswork.AverageCost=0 THEN SalesPrice*(100-Trade_discount)/100*(100-ExtraDiscount)/100 ELSE itemswork.AverageCost END Else Case When ProfitMethod=1 then LastPurchaseCost Else Case When ProfitMethod=2 then SalesPrice-Profitvalue Else Case When ProfitMethod=3 then SalesPrice*(100-Profitvalue)/100 End End End End From " + IdeaSettings.CloudUserFull.ItemsDB + @".DBO.Items inner join itemswork on itemswork.ItemID = Items.ID Where Items.ID=@ItemID", "FLOAT"), "", "");
                // Weighted average where the bonus quantity enlarges the divisor but adds no cost.
                // For example, 10 on hand at 5 plus 10 bought at 8 with 5 bonus gives
                // (50+80)/25=5.2. On-hand quantity counts loose units as fractions of Parts, and a
                // negative stock is treated as 0. When the combined quantity is 0 or less, the
                // stored average is returned unchanged, which avoids dividing by zero.
                bulk.Exec("[Work]" + AlterFunctionScalar("GetItemNewAverageCost2", "@itemid INT, @NewQnt FLOAT, @NewCost FLOAT, @Bonus INT", @"
DECLARE @AvgCost FLOAT = (SELECT ISNULL(AverageCost, 0) FROM itemswork WHERE ItemID = @itemid)
DECLARE @OldQnt FLOAT = (SELECT ISNULL(sum(packs + units / CAST(Items.parts AS FLOAT)), 0) FROM " + IdeaSettings.CloudUserFull.ItemsDB + @".DBO.Items LEFT JOIN Work ON Work.item_id = Items.ID WHERE Items.ID = @itemid)
IF @OldQnt< 0
SET @OldQnt = 0;
DECLARE @AllQnt FLOAT = (@OldQnt + @NewQnt + @Bonus);
DECLARE @NewAvgCost FLOAT;
IF @AllQnt<= 0
return @AvgCost;
SET @NewAvgCost = ((@OldQnt * @AvgCost) + (@NewQnt * @NewCost)) / @AllQnt;
return @NewAvgCost;
", "FLOAT"), "", "");
                bulk.Exec(AlterTableAddCol("Shifts", "IsReceived", "bit default 0 With Values"));
                bulk.Exec(AlterTableAddCol("PosTickets", "ShiftID", "Bigint"));
                bulk.Exec(AlterTableAddCol("BranchTransfers", "IsCleared", "Bit default 0 With Values"));
                // Descending defaults to true, so this produces the index
                // Items_Non_SalesPrice_DESC on SalesPrice DESC.
                bulk.Exec(CreateIndexNonClustered("Items", "SalesPrice"));
                // In the list overload the third argument is ForceOnItemsData, not a sort
                // direction; false here means no [Items] tag, and the columns carry no ASC/DESC.
                bulk.Exec(CreateIndexNonClustered("Items", new System.Collections.Generic.List<string>() { "expiry", "DateCreated" }, false));
                bulk.Exec(CreateIndexNonClustered("ItemsWork", "ItemID"));
                bulk.Exec(CreateIndexNonClustered("ItemCards", "ItemID"));
                bulk.Exec(CreateIndexNonClustered("ItemCards", "Operation"));
                bulk.Exec(CreateIndexNonClustered("ItemCards", "ZTime"));
                bulk.Exec(CreateIndexNonClustered("ItemCards", new System.Collections.Generic.List<string>() { "ItemID", "Operation", "ZTime" }, false));
                bulk.Exec(CreateIndexNonClustered("CrossRefrences", "ItemID"));
                bulk.Exec(CreateIndexNonClustered("CrossRefrences", "Ref"));
                // Old Work indexes are removed by name before the composite replacement is built.
                bulk.Exec("DROP INDEX IF EXISTS Work_Non_Exp_Date ON work");
                bulk.Exec("DROP INDEX IF EXISTS Work_Non_Item_ID ON work");
                bulk.Exec("DROP INDEX IF EXISTS Work_Non_StoreID ON work");
                // This name is the same one the three-column Work index near the end of this
                // method gets, so each run drops it here and the later call rebuilds it.
                bulk.Exec("DROP INDEX IF EXISTS Work_MultiNon_Item_ID_StoreID_Exp_Date ON work");
                bulk.Exec(CreateIndexNonClustered("Work", new System.Collections.Generic.List<string>() { "Item_ID", "Packs", "Units", "Exp_Date", "StoreID" }, false));
                bulk.Exec(CreateIndexNonClustered("PosTickets", "CustomerType"));
                bulk.Exec(CreateIndexNonClustered("PosTickets", "Collected"));
                bulk.Exec(CreateIndexNonClustered("PosTickets", "zTime"));
                bulk.Exec(CreateIndexNonClustered("PosTickets", "CustomerID"));
                bulk.Exec(CreateIndexNonClustered("PosTickets", "GUID"));
                bulk.Exec(CreateIndexNonClustered("PosItems", "TicketID"));
                bulk.Exec(CreateIndexNonClustered("PosItems", "ItemID"));
                bulk.Exec(CreateIndexNonClustered("PosSeparateCashierCredit", "TicketID"));
                bulk.Exec(CreateIndexNonClustered("CustomersTelephones", "CustomerID"));
                bulk.Exec(CreateIndexNonClustered("CustomersAddresses", "CustomerID"));
                bulk.Exec(CreateIndexNonClustered("PurchaseInvoices", "Inv_Code"));
                bulk.Exec(CreateIndexNonClustered("PurchaseInvoices", "Inv_Date"));
                bulk.Exec(CreateIndexNonClustered("PurchaseInvoices", "Vendor_ID"));
                bulk.Exec(CreateIndexNonClustered("PurchaseItems", "Inv_ID"));
                bulk.Exec(CreateIndexNonClustered("PurchaseItems", "Item_ID"));
                bulk.Exec(CreateIndexNonClustered("UsersLogging", "MachineName"));
                bulk.Exec(CreateIndexNonClustered("UsersLogging", "UserID"));
                bulk.Exec(AlterTableDropCol("Items", "Minimum"));
                bulk.Exec(AlterTableDropCol("Items", "Maximum"));
                bulk.Exec(AlterTableDropCol("Items", "OrderSize"));
                bulk.Exec(AlterTableDropCol("Items", "ReOrderVisible"));
                bulk.Exec(AlterTableDropCol("Items", "ReOrderDateRank"));
                bulk.Exec(AlterTableDropCol("Items", "ReorderStatus"));
                bulk.Exec(AlterTableDropCol("Items", "LastPOFrom"));
                bulk.Exec(AlterTableDropCol("Items", "LastOrderTime"));
                bulk.Exec(AlterTableDropCol("Items", "LastSold"));
                bulk.Exec(AlterTableDropCol("Items", "CostPrice"));
                bulk.Exec(AlterTableDropCol("Items", "AverageCost"));
                bulk.Exec(AlterTableAddCol("PurchaseInvoices", "IsEditable", "bit default 1 with values"));
                bulk.Exec(AlterTableAddCol("Branches", "AllowedSuppliersIDs", "Varchar(255)"));
                bulk.Exec(AlterTableAddCol("BranchTransfers", "LastEditUserID", "BigInt"));
                bulk.Exec(AlterTableAddCol("BranchTransfers", "LastEditEmplyeeID", "BigInt"));
                bulk.Exec(AlterTableAddCol("PurchaseInvoices", "LastEditEmplyeeID", "BigInt"));
                bulk.Exec(AlterTableAddCol("Customers", "DisableSelling", "Bit Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("VatTypes", "VatRegistrationNumber", "Varchar(100)"));
                //POS Returns
                bulk.Exec(CreateTable("PosReturnReasons", "ID Bigint Identity, Reason Varchar(255)"));
                // Same Get/Else pairing as CreateTableDateModifiedTrigger: the Get probes for an
                // existing reason row and the Else carries the insert of a single default reason.
                bulk.Get("Select Top 1 Id From PosReturnReasons");
                bulk.Else("Insert Into PosReturnReasons (Reason) Values ('الصنف تالف')");
                bulk.Exec(AlterTableAddCol("PosTickets", "ParentSalesID", "Bigint"));
                bulk.Exec(AlterTableAddCol("PosTickets", "ReturnedIDs", "Varchar(255)"));
                // Without "With Values", existing rows of this nullable column stay NULL; the 0
                // default applies only to rows inserted later.
                bulk.Exec(AlterTableAddCol("PosItems", "ReturnedQnt", "Float Default 0"));
                // Runs immediately while the batch is still being built, not through the bulk
                // object. It writes the receipt template to the ini file and to the in-memory
                // setting.
                if (Settings.Country == "Saudi Arabia") {
                    IdeaIni ini = new IdeaIni(IdeaSettings.IniPath);
                    ini.WriteSetting("Templates", "SalesReceiptTemplate", "SalesReceipt.tml");
                    Settings.SalesReceiptTemplate = "SalesReceipt.tml";
                }
                // FormatNumber scalar function
                bulk.Exec(AlterFunctionScalar("FormatNumber", "@Column float", "select @result=convert(numeric(36,2),@Column)", "Float"));
                bulk.Exec(AlterTableDropCol("Items", "LastCounted"));
                // Default constraints must go before their columns can be changed or dropped, so
                // each is dropped only when OBJECT_ID finds it with type 'D'.
                bulk.Exec(@"IF (OBJECT_ID('dbo.DF_itemswork_ReOrderStatus', 'D') IS NOT NULL) BEGIN ALTER TABLE itemswork DROP DF_itemswork_ReOrderStatus; END;");
                bulk.Exec(@"IF (OBJECT_ID('dbo.DF_itemswork_LastPOFrom', 'D') IS NOT NULL) BEGIN ALTER TABLE itemswork DROP DF_itemswork_LastPOFrom; END;");
                // Turns empty-string ReorderStatus values into NULL so code can test one empty
                // state.
                bulk.Exec(@"Update Itemswork Set ReorderStatus=Null Where Len(ReorderStatus)=0");
                
                // CreateTable does nothing when Vouchers already exists, so a table made with
                // fewer columns only gains these through the separate COL_LENGTH-guarded
                // additions.
                bulk.Exec(AlterTableAddCol("Vouchers", "Guid", "UniqueIdentifier"));
                bulk.Exec(AlterTableAddCol("Vouchers", "RedeemBefore", "DateTime"));
                bulk.Exec(AlterTableAddCol("Vouchers", "Consumed", "Bit"));
                bulk.Exec(AlterTableAddCol("Vouchers", "CustomerID", "BigInt"));
                bulk.Exec(AlterTableAddCol("Vouchers", "VoucherCode", "Varchar(15) Unique"));
                bulk.Exec(AlterTableAddCol("Vouchers", "VoucherType", "Int"));
                bulk.Exec(AlterTableAddCol("Vouchers", "CreationTime", "DateTime"));
                bulk.Exec(AlterTableAddCol("Vouchers", "CreationCloudLogin", "Varchar(100)"));
                bulk.Exec(AlterTableAddCol("Vouchers", "CreationUserLogin", "Varchar(100)"));
                bulk.Exec(AlterTableAddCol("Vouchers", "ConsumedInSaleGuid", "UniqueIdentifier"));
                bulk.Exec(AlterTableAddCol("Vouchers", "ConsumptionTime", "DateTime"));
                bulk.Exec(AlterTableAddCol("Vouchers", "ConsumptionBranchId", "BigInt"));

                bulk.Exec(CreateIndexNonClustered("Customers", "IsActive"));
                bulk.Exec(CreateIndexNonClustered("BranchTransfers", "Status"));
                bulk.Exec(CreateIndexNonClustered("BranchTransfers", "TOBranchID"));
                bulk.Exec(CreateIndexNonClustered("BranchesSalesItems", "TicketID"));
                bulk.Exec(CreateIndexNonClustered("PurchaseMotalabt", "VendorID"));
                bulk.Exec(CreateIndexNonClustered("PurchaseMotalabt", "isComleted"));
                bulk.Exec(CreateIndexNonClustered("PurchaseMotalabtPayment", "MotalabtID"));
                // List overload: the index name joins the column names with underscores, and the
                // column list joins them with commas, all in ascending order.
                bulk.Exec(CreateIndexNonClustered("PosTickets", new System.Collections.Generic.List<string> { "zTime", "SalesReturn", "CustomerType", "WholeSales" }, false));
                bulk.Exec("DROP INDEX IF EXISTS Work_Non_ItemID ON Work");
                bulk.Exec("DROP INDEX IF EXISTS Work_Non_ExpDate ON Work");
                bulk.Exec(CreateIndexNonClustered("Work", new System.Collections.Generic.List<string> { "Item_ID", "StoreID", "Exp_Date" }, false));

                //Labels GUID Support
                bulk.Exec(AlterTableAddCol("Labels", "GUID", "UniqueIdentifier Default NewID() With Values"));

                bulk.Exec(AlterTableAddCol("Suppliers", "GlnID", "Varchar(25)"));

                //TicketsSigned
                bulk.Exec(CreateTable("PosTicketsSigned", "ID Bigint Identity, TicketID Bigint, TaxAuthorityUUID Varchar(40), TicketSigned Varchar(4000), SigningDate DateTime"));

                //Cards
                bulk.Exec(AlterTableAddCol("PosTickets", "PaymentCardID", "Int"));
                // The account number is read from Settings when the SQL text is built and baked
                // into the default. Existing tickets get that value, and later inserts without the
                // column get the same fixed number.
                bulk.Exec(AlterTableAddCol("PosTickets", "PaymentAccountID", $"Int Default {Settings.ShiftCashUpdateInAccountNo} With Values"));
                bulk.Exec(AlterTableAddCol("PosTickets", "PaymentByCardAmount", "Float Default 0"));
                bulk.Exec(AlterTableAddCol("Shifts", "CardsAmount", "Float Default 0 With Values"));
                bulk.Exec(AlterTableAddCol("Shifts", "CardsCount", "Bigint Default 0 With Values"));
                bulk.Exec(AlterTableDropCol("PosTickets", "PaymentMethod"));

                bulk.Exec(AlterTableAddCol("CallCenterTickets", "OfficerID", "Int"));
                bulk.Exec(AlterTableAddCol("CallCenterTickets", "SalesID", "Int"));
                bulk.Exec(AlterTableAddCol("CallCenterTickets", "ActualSalesTotal", "Float"));

                bulk.Exec(AlterTableAddCol("PosTickets", "CallcenterOrderID", "Bigint Default Null"));
                bulk.Exec(AlterTableAddCol("PosTickets", "CallcenterOfficerID", "Bigint Default Null"));

                //ReOrder
                bulk.Exec($"[Work]INSERT INTO itemswork (itemID) SELECT id FROM {IdeaSettings.CloudUserFull.ItemsDB}..Items WHERE ID NOT IN (SELECT itemID FROM Itemswork);");
                bulk.Exec($"[Work]DELETE FROM itemswork WHERE ItemID NOT IN (SELECT id FROM {IdeaSettings.CloudUserFull.ItemsDB}..Items);");
                // A ReorderRemarks table that still has a Name column is dropped, so the next
                // CreateTable rebuilds it with the Remark column.
                bulk.Exec("IF COL_LENGTH('ReorderRemarks', 'Name') IS NOT NULL BEGIN Drop Table ReorderRemarks END");
                bulk.Exec(CreateTable("ReorderRemarks", "ID Bigint Identity, Remark Varchar(255), IsActive Bit Default 1, DateModified DATETIME Default GetDate()"));
                // Must follow the CreateTable above, because the trigger is defined on this table
                // and updates its DateModified column.
                CreateTableDateModifiedTrigger(bulk, "ReorderRemarks");

                bulk.Exec("ALTER TABLE CustomersAddresses ALTER COLUMN Street VARCHAR(255)");

                //Transfers and Purchases GUIDs
                bulk.Exec(AlterTableAddCol("BranchTransfers", "GUID", "UniqueIdentifier"));
                bulk.Exec(AlterTableAddCol("PurchaseInvoices", "GUID", "UniqueIdentifier"));
                // The first delegate subscribes an empty Results handler and then calls Execute;
                // the second delegate is empty.
                msg.PleasewaitShow(delegate(PleaseWaitWindow p) {
                    bulk.Results += delegate (object s, ResultsEventArgs e) {
                    };
                    bulk.Execute();
                }, delegate(PleaseWaitWindow p) {
                });
            }
            #endregion Bulk Execution
        }
        /// <summary>
        /// Shared by every call to Upgrade for showing the please-wait window.
        /// </summary>
        private static IdeaMessage msg = new IdeaMessage();
        public static string AlterFunctionScalar(string FunctionName, string Arguments, string FunctionBody, string ReturnSqlDataType) {
            string creation = "";
            creation += "ALTER Function " + FunctionName + " (" + Arguments + ")\n";
            creation += "RETURNS " + ReturnSqlDataType + "\n";
            creation += "BEGIN\n";
            creation += "Declare @result " + ReturnSqlDataType + "\n";
            creation += FunctionBody + "\n";
            creation += "RETURN @result;\n";
            creation += "End;";
            return creation;
        }
        /// <summary>
        /// Same wrapper as AlterFunctionScalar but emits CREATE FUNCTION, which SQL Server rejects
        /// when the function already exists.
        /// </summary>
        public static string CreateFunctionScalar(string FunctionName, string Arguments, string FunctionBody, string ReturnSqlDataType) {
            string creation = "";
            creation += "Create Function " + FunctionName + " (" + Arguments + ")\n";
            creation += "RETURNS " + ReturnSqlDataType + "\n";
            creation += "BEGIN\n";
            creation += "Declare @result " + ReturnSqlDataType + "\n";
            creation += FunctionBody + "\n";
            creation += "RETURN @result;\n";
            creation += "End;";
            return creation;
        }
        /// <summary>
        /// Tabs in the column list are turned into spaces. With ForceOnItemsData, the [Items] tag
        /// is put in front of the OBJECT_ID-guarded CREATE TABLE text.
        /// </summary>
        internal static string CreateTable(string TableName, string CreateTableColumns, bool ForceOnItemsData = false) {
            return (ForceOnItemsData ? "[Items]" : "") + "IF OBJECT_ID ('" + TableName + "') IS NULL BEGIN CREATE TABLE " + TableName + " (" + CreateTableColumns.Replace('\t', ' ') + ") END;\n";
        }
        /// <summary>
        /// Queues a sys.triggers lookup for TableName_update_trigger, followed by the CREATE
        /// TRIGGER text as its Else. The trigger stamps DateModified on inserted or updated rows by
        /// Id. When there are no inserted rows, meaning a delete, it copies each deleted ID with
        /// the table name and time into zDeletedRows. The table must therefore have Id and
        /// DateModified columns, and zDeletedRows must exist. ForceOnItemsData tags only the
        /// lookup.
        /// </summary>
        internal static void CreateTableDateModifiedTrigger(IdeaBulkSql bulk, string TableName, bool ForceOnItemsData = false) {
            bulk.Get((ForceOnItemsData ? "[Items]" : "") + "SELECT * FROM sys.triggers WHERE Name='" + TableName + "_update_trigger'");
            bulk.Else(@"Create TRIGGER " + TableName + @"_update_trigger ON " + TableName + @" FOR INSERT, UPDATE, DELETE AS BEGIN 
SET NOCOUNT ON;
IF EXISTS (SELECT 1 FROM inserted)
BEGIN
	Update " + TableName + @" Set DateModified=GetDate() Where Id IN (Select Id from Inserted);
END
			
IF NOT EXISTS (SELECT 1 FROM inserted) --DELETED
BEGIN
	DECLARE @id BIGINT;
	SELECT @id=ID FROM DELETED;
	IF EXISTS (SELECT 1 FROM DELETED)
	BEGIN
		INSERT INTO zDeletedRows (TableName, DeletedID, DateModified) SELECT '" + TableName + @"', ID, getdate() FROM DELETED;
	END
END
END");
        }
        /// <summary>
        /// Produces a drop guarded by OBJECT_ID, so a missing table is not an error.
        /// </summary>
        internal static string DropTable(string TableName, bool ForceOnItemsData = false) {
            return (ForceOnItemsData ? "[Items]" : "") + "IF OBJECT_ID ('" + TableName + "') IS NOT NULL BEGIN Drop Table " + TableName + " End";
        }
        /// <summary>
        /// COL_LENGTH returns NULL when the column is absent. For example,
        /// ("Customers","Title","Varchar(25)") yields IF COL_LENGTH('Customers', 'Title') IS NULL
        /// BEGIN ALTER TABLE Customers ADD Title Varchar(25) END.
        /// </summary>
        internal static string AlterTableAddCol(string TableName, string ColumnName, string ColumnType) {
            return "IF COL_LENGTH('" + TableName + "', '" + ColumnName + "') IS NULL BEGIN ALTER TABLE " + TableName + " ADD " + ColumnName + " " + ColumnType + " END";
        }
        /// <summary>
        /// Drops only when COL_LENGTH finds the column, and hands the table and column names to the
        /// dbo.dropColumnWithConstraints procedure.
        /// </summary>
        internal static string AlterTableDropCol(string TableName, string ColumnName) {
            return "IF COL_LENGTH('" + TableName + "', '" + ColumnName + "') IS NOT NULL BEGIN EXECUTE dbo.dropColumnWithConstraints '" + TableName + "', '" + ColumnName + "' END";
        }
        /// <summary>
        /// The index name encodes the table, column and direction. For example,
        /// ("ItemCards","ZTime") gives ItemCards_Non_ZTime_DESC. The existence check looks the name
        /// up in sys.indexes across all tables.
        /// </summary>
        public static string CreateIndexNonClustered(string TableName, string ColumnName, bool Descending = true, bool ForceOnItemsData = false) {
            string indexNonClustered = TableName + "_Non_" + ColumnName + (Descending ? "_DESC" : "_ASC");
            return (ForceOnItemsData ? "[Items]" : "") + "IF NOT EXISTS(SELECT * FROM sys.indexes WHERE Name = '" + indexNonClustered + "') CREATE NONCLUSTERED INDEX[" + indexNonClustered + "] ON " + TableName + "(" + ColumnName + " " + (Descending ? "DESC" : "ASC") + ")";
        }
        /// <summary>
        /// The name is built from the column names joined with "_". For example, Work with Item_ID,
        /// StoreID and Exp_Date gives Work_MultiNon_Item_ID_StoreID_Exp_Date, indexed on those
        /// columns in list order.
        /// </summary>
        public static string CreateIndexNonClustered(string TableName, System.Collections.Generic.List<string> ColumnsNames, bool ForceOnItemsData = false) {
            string indexNonClustered = TableName + "_MultiNon_" + ColumnsNames.ToConcatenatedString(false, "_");
            return (ForceOnItemsData ? "[Items]" : "") + "IF NOT EXISTS(SELECT * FROM sys.indexes WHERE Name='" + indexNonClustered + "') CREATE NONCLUSTERED INDEX[" + indexNonClustered + "] ON " + TableName + "(" + ColumnsNames.ToConcatenatedString(false, ", ") + ")";
        }
    }
}
