-- =====================================================================================
-- Fly.loader.sql - text source of Fly.loader, the SQLite data file Fly opens as .\Fly.loader
--
-- Build (from 001_Fly, no password):
--   python3 -c "import sqlite3; sqlite3.connect('Fly.loader').executescript(open('Fly.loader.sql', encoding='utf-8').read())"
-- The script drops and re-creates its tables, so it can also run over an existing Fly.loader.
--
-- Readers:
--   MENUS, MENUITEMS, SUBMENUITEMS ... IdeaMdiParent.BuildMenu / BuildMenuItems, Windows/userallowence.xaml.cs,
--                                      IdeaMdiParentMenuCommands.Load (IdeaMdiParentMenuCommands.cs, rows of TYPE 6: cashOthersDeposit)
--   BROWSERS ......................... IdeaMdiParent.BrowserInsert, SelectorWindow.LoadCategories, IdeaBrowserData.OpenBrowser
--   BrowserButtons ................... IdeaBrowserButtons.Load (buttons added to a browser whose Identifier is BrowserID)
--   Themes ........................... IdeaSettings.LoadThemes (ini [Settings] DefaultTheme = Themes.Id)
--   Translations ..................... TranslateExtension.Translate(key) (English / Arabic; an unknown key is shown as it is)
--
-- MENUITEMS.TYPE (enum MenuTypes): 0 Separator, 1 MdiChildWindow (TYPEIDENTIFIER = XAML path relative to the
-- Fly project, without .xaml), 2 Browser (TYPEIDENTIFIER = BROWSERS.Identifier), 3 SubMenu, 4 ExitApplication, 6 Code.
-- Every MENUS row and every MENUITEMS row has a unique Identifier: MainWindow and UserAllowence index
-- _Menu[...], _MenuItems[...] and _MenuSeparators[...] by them. MENUITEMS.ID is unique across MENUITEMS and
-- SUBMENUITEMS because UsersAllowence.MenuItemID refers to it. Rows with IsVisible=0 are kept but not shown.
-- NAME, BROWSERS.Title and every BROWSERS.ColumnsTitlesList entry are Translations keys.
-- No text here contains an apostrophe: several translations are pasted into SQL string literals by the code.
-- =====================================================================================

BEGIN TRANSACTION;

DROP TABLE IF EXISTS MENUS;
DROP TABLE IF EXISTS MENUITEMS;
DROP TABLE IF EXISTS SUBMENUITEMS;
DROP TABLE IF EXISTS BROWSERS;
DROP TABLE IF EXISTS BrowserButtons;
DROP TABLE IF EXISTS Themes;
DROP TABLE IF EXISTS Translations;

-- Tables as IdeaMdiParent.BuildMenu creates them.
CREATE TABLE MENUS (ID Integer NOT NULL, NAME TEXT, TARTEEB INTEGER DEFAULT 0, IsVisible Bit, Identifier TEXT UNIQUE, PRIMARY KEY(ID) );
CREATE TABLE MENUITEMS (ID INTEGER NOT NULL, MENUID INTEGER, NAME TEXT, GESTUREKEY TEXT, GESTURECONTROL BIT DEFAULT 0, GESTURESHIFT BIT DEFAULT 0, GESTUREALT BIT DEFAULT 0, GESTUREWIN BIT DEFAULT 0, ICONASSET REAL, TYPE INTEGER, TYPEIDENTIFIER TEXT, IsVisible Bit DEFAULT 1, Identifier TEXT UNIQUE, IsCheckable Bit DEFAULT 0, MyMemo TEXT, PRIMARY KEY(ID) );
CREATE TABLE SUBMENUITEMS (ID INTEGER NOT NULL, MENUID INTEGER, NAME TEXT, GESTUREKEY TEXT, GESTURECONTROL BIT DEFAULT 0, GESTURESHIFT BIT DEFAULT 0, GESTUREALT BIT DEFAULT 0, GESTUREWIN BIT DEFAULT 0, ICONASSET REAL, TYPE INTEGER, TYPEIDENTIFIER TEXT, IsVisible Bit DEFAULT 1, Identifier TEXT UNIQUE, IsCheckable Bit DEFAULT 0, PRIMARY KEY(ID) );
-- BROWSERS: BuildMenu's statement ends with "String AddEditWindow Default ''", which SQLite reads as a column
-- named String of type AddEditWindow; BrowserInsert selects a column named AddEditWindow, so the last column
-- is written here as AddEditWindow (of type String).
CREATE TABLE BROWSERS (ID Integer NOT NULL, Identifier Text, Title Text, Width Integer, Height Integer, ColumnsTitlesList Text, TableName Text, SelectColumns Text, WhereClause Text, IdIndex Integer, NotToDeleteWhenList Text, ExtraRowsFromOtherTablesToDeleteList Text, SearchColumnName Text, BrowserDataXaml text, IsActiveColumnName text DEFAULT 'IsActive', ColumnsAlignment TEXT, BrowserDataTableName TEXT, BrowserDataCode TEXT, OtherSQL Text, NameIndex INTEGER, BarracudaTablesExcludedFromCache TEXT, BarracudaOrderByClauseAfterUpdate TEXT, HideID bit default 0, AddEditWindow String Default '', PRIMARY KEY(ID) );
CREATE TABLE BrowserButtons (ID INTEGER, BrowserID TEXT, ButtonIdentifer TEXT, ButtonXaml TEXT, ButtonCode TEXT, Tarteeb INTEGER, PRIMARY KEY(ID));
CREATE TABLE Themes (Id INTEGER, Name TEXT UNIQUE, ApplicationBackground TEXT, WindowBackground TEXT, WindowForeground TEXT, WindowForegroundNegative TEXT, Accent1 TEXT, Accent2 TEXT, Accent3 TEXT, IsActive INTEGER NOT NULL DEFAULT 1, PRIMARY KEY(Id));
CREATE TABLE Translations (Key TEXT PRIMARY KEY, English TEXT, Arabic TEXT);


-- =====================================================================================
-- MENUS: the top menus, in TARTEEB order. The Identifier is the key of _Menu.
-- =====================================================================================
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (1, 'menuSales', 1, 1, 'sales');  -- Selling at the counter, returns, delivery, monitoring, e-receipts
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (2, 'menuWholesale', 2, 1, 'wholeSale');  -- Wholesale
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (3, 'menuPurchases', 3, 1, 'purchases');  -- Purchasing and suppliers
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (4, 'menuStock', 4, 1, 'stock');  -- Products, counting, transfers, labels, offers
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (5, 'menuCustomers', 5, 1, 'customers');  -- Customer lists
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (6, 'menuCash', 6, 1, 'cash');  -- Shifts, cash accounts, cheques, customer payments
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (7, 'menuReports', 7, 1, 'reports');  -- Reports
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (8, 'menuCallCenter', 8, 1, 'callCenter');  -- Call center
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (9, 'menuAdministration', 9, 1, 'administration');  -- Settings, users, branches, master data, cloud account, data transfer
INSERT INTO MENUS (ID, NAME, TARTEEB, IsVisible, Identifier) VALUES (10, 'menuTools', 10, 1, 'tools');  -- Everyday tools and exit

-- =====================================================================================
-- MENUITEMS: ID = menu ID * 100 + position (items are shown in ID order). No item but the calculator has a shortcut
-- (GESTUREKEY NULL, GESTURE* 0: the POS and the grids use the function keys) or an icon (ICONASSET NULL);
-- IsCheckable is 0 (it only matters for TYPE 6).
-- =====================================================================================

-- ---- 1. menuSales (MENUS.Identifier sales): Selling at the counter, returns, delivery, monitoring, e-receipts
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (101, 1, 'pos', 'pos', 1, 'src/Fly/Pos', 1, 'Fly.Pos - retail/pharmacy POS; swaps itself for CafeFlyPOS when the CafeFly claim and PreferCafeflyPOS are on');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (102, 1, 'AcceptReturn', 'salesReturns', 1, 'src/Fly/Windows/POS/PosReturns', 1, 'Fly.PosReturns - SalesMonitor checks _MenuItems["AcceptReturn"].IsEnabled');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (103, 1, 'homeDeliveryOrders', 'homeDeliveryOrders', 1, 'src/Windows/PosDeliveryEnd', 1, 'Fly.PosDeliveryEnd');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (104, 1, 'unCollectedSales', 'unCollectedSales', 1, 'src/UnCollectedSales', 1, 'Fly.UnCollectedSales - separate cashier');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (105, 1, 'salesSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (106, 1, 'salesMonitor', 'salesMonitor', 1, 'src/reports/SalesMonitor', 1, 'Fly.SalesMonitor');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (107, 1, 'salesSep2', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (108, 1, 'DeliveryBoys', 'deliveryBoys', 2, 'DeliveryBoys', 1, 'hidden by MainWindow when DeliveryBoysEnabled=false');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (109, 1, 'exchangeAccounts', 'exchangeAccounts', 2, 'Exchange', 1, 'exchange partners; button "Settle" opens Fly.ExchangeWindow');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (110, 1, 'sep001', '', 0, NULL, 1, 'hidden by MainWindow without the EReceiptEG or EInvoiceEG claim');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (111, 1, 'electronicReceiptsEG', 'electronicReceiptsEG', 1, 'src/Fly/etaxeseg/ElectronicReceiptWindow', 1, 'Fly.ElectronicReceiptWindow - needs the EReceiptEG claim');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (112, 1, 'salesInvoiceSigningEG', 'salesInvoiceSigningEG', 1, 'src/Fly/Windows/eInvoiceWindow', 1, 'Fly.EInvoiceWindow - needs the EInvoiceEG claim');

-- ---- 2. menuWholesale (MENUS.Identifier wholeSale): Wholesale (MainWindow disables and hides _Menu["wholeSale"] without the WholeSales claim)
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (201, 2, 'wholesaleInvoice', 'wholesaleInvoice', 1, 'src/Fly/Codes/Windows.Custom/PosGomla', 1, 'Fly.PosGomla');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (202, 2, 'wholesaleCustomers', 'wholesaleCustomers', 2, 'CustomersWholeSales', 1, 'Cards with IsCustomer=1; edit window Fly.CustomerWholesalesData');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (203, 2, 'wholesaleSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (204, 2, 'purchaseReturnsFromBranches', 'purchaseReturnsFromBranches', 1, 'src/Windows/Purchase/PurchaseReturnsFromBranches', 1, 'Fly.PurchaseReturnsFromBranches - head office / wholesale side');

-- ---- 3. menuPurchases (MENUS.Identifier purchases): Purchasing and suppliers
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (301, 3, 'purchaseInvoice', 'purchaseInvoice', 1, 'src/Fly/Purchases_Pages/Purchasesinvoice', 1, 'Fly.Purchasesinvoice');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (302, 3, 'purchaseReturn', 'purchasesReturn', 1, 'src/PurchaseReturn', 1, 'Fly.PurchasesReturn');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (303, 3, 'purchaseInvoice2', 'purchaseInvoice2', 1, 'src/PurchasesInvoice2', 0, 'Fly.PurchasesInvoice2 - unfinished second version (no save): kept hidden');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (304, 3, 'purchasesSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (305, 3, 'purchaseSettlement', 'purchaseSettlement', 1, 'src/PurchaseSettlement', 1, 'Fly.PurchaseSettlement');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (306, 3, 'PurchasesSettlementBranchSep', '', 0, NULL, 1, 'hidden by MainWindow when not chain master');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (307, 3, 'PurchasesSettlementBranch', 'purchasesSettlementBranch', 1, 'src/Forms/PurchasesSettlementBranch', 1, 'Fly.PurchasesSettlementBranch - chain master only');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (308, 3, 'purchasesSep2', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (309, 3, 'deficiencies', 'deficiencies', 1, 'src/reports/Reorder', 1, 'Fly.Deficiencies - reorder / shortages');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (310, 3, 'ProductConsumption', 'productConsumption', 1, 'src/productconsumption', 1, 'Fly.ProductConsumption - ReorderResult checks _MenuItems["ProductConsumption"].IsEnabled');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (311, 3, 'purchasesSep3', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (312, 3, 'purchasesTransfersFromWholesales', 'purchasesTransfersFromWholesales', 1, 'src/PurchasesTransfersFromWholesales', 1, 'Fly.PurchasesTransfersFromWholesales - branch side');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (313, 3, 'purchasesTransfersFromWholesalesSep', '', 0, NULL, 1, 'hidden by MainWindow with one branch or Independent');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (314, 3, 'suppliers', 'suppliers', 2, 'Suppliers', 1, 'button "Options" opens Fly.SupplierOptions');

-- ---- 4. menuStock (MENUS.Identifier stock): Products, counting, transfers, labels, offers
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (401, 4, 'products', 'products', 1, 'src/presentationLayer/productions2', 1, 'Fly.Products2 - found by title "products"');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (402, 4, 'categories', 'categories', 2, 'Categories', 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (403, 4, 'departments', 'departments', 2, 'Departments', 1, 'main categories');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (404, 4, 'stores', 'stores', 2, 'Stores', 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (405, 4, 'stockSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (406, 4, 'countInventory', 'countInventory', 1, 'src/stockcount', 1, 'Fly.StockCount - ReorderResult checks _MenuItems["countInventory"].IsEnabled');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (407, 4, 'stockAdjustment', 'stockAdjustment', 1, 'src/StockAdjustment', 1, 'Fly.StockAdjustment');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (408, 4, 'storeTransfer', 'storeTransfer', 1, 'src/GUI/Configuration/StoreTransfer', 1, 'Fly.StoreTransfer');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (409, 4, 'StoreTransferReceive', 'storeTransferReceive', 1, 'src/Fly/Windows/StoreTransferReceive', 1, 'Fly.StoreTransferReceive - hidden unless StoreTransferOnTwoSteps');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (410, 4, 'stockSep2', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (411, 4, 'BranchTransfer1', 'branchTransfer1', 1, 'src/Programs/BranchTransfer1', 1, 'Fly.BranchTransfer1 - create/edit/print');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (412, 4, 'BranchTransfer2', 'branchTransfer2', 1, 'src/Fly/BranchTransfer2', 1, 'Fly.BranchTransfer2 - dispatch');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (413, 4, 'BranchTransfer3', 'branchTransfer3', 1, 'src/Fly/Window/BranchTransfer3', 1, 'Fly.BranchTransfer3 - receive');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (414, 4, 'BranchTransfersSettlement', 'branchTransfersSettlement', 1, 'src/Fly/Windows/BranchTransfersSettlement', 1, 'Fly.BranchTransfersSettlement - chain master only');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (415, 4, 'BTSeparator', '', 0, NULL, 1, 'hidden with the branch transfers');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (416, 4, 'labelPrint', 'labelPrint', 1, 'src/Windows/LabelPrint', 1, 'Fly.LabelPrint');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (417, 4, 'labelDesigner', 'labelDesigner', 1, 'src/Fly/Windows/LabelDesigner', 1, 'Fly.LabelDesigner');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (418, 4, 'stockSep3', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (419, 4, 'offersAndDiscounts', 'offersAndDiscounts', 1, 'src/Fly/OffersAndDiscounts', 1, 'Fly.OffersAndDiscounts');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (420, 4, 'offers', 'offers', 2, 'Offers', 1, 'edit window Fly.OfferData');

-- ---- 5. menuCustomers (MENUS.Identifier customers): Customer lists
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (501, 5, 'retailCustomers', 'retailCustomers', 2, 'Customers', 1, 'edit window Fly.CustomerData; button "Options" opens Fly.CustomerOptions');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (502, 5, 'creditCustomers', 'creditCustomers', 2, 'CreditCustomers2', 1, 'Pos and CafeFlyPOS check _MenuItems["creditCustomers"].IsEnabled; edit window Fly.CustomersCreditData');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (503, 5, 'branchCustomers', 'branchCustomers', 2, 'BranchCustomers', 1, 'wholesale customers that are branches; hidden by MainWindow with one branch or Independent');

-- ---- 6. menuCash (MENUS.Identifier cash): Shifts, cash accounts, cheques, customer payments
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (601, 6, 'closeCashier', 'closeCashier', 1, 'src/net_core_/Windows/CloseCashier', 1, 'Fly.CloseCashier');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (602, 6, 'cashierMonitor', 'Cashier Monitor', 1, 'src/reports/CashierMonitorWindow', 1, 'Fly.CashierMonitorWindow');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (603, 6, 'shiftsCashTransfer', 'shiftsCashTransfer', 1, 'src/modWindows/ShiftsCashTransfer', 1, 'Fly.ShiftsCashTransfer - chain master only');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (604, 6, 'cashSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (605, 6, 'expensesAndRevenues', 'expensesAndRevenues', 1, 'src/Windows/Cash/ExpensesAndRevenues', 1, 'Fly.ExpensesAndRevenues');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (606, 6, 'cashTransfer', 'cashTransfer', 1, 'src/Windows/CashTransfer', 1, 'Fly.CashTransfer');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (607, 6, 'cashOthers', 'cashOthers', 1, 'src/Cash/CashOthers', 1, 'Fly.Cash.CashOthers');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (608, 6, 'checksCalender', 'checksCalender', 1, 'src/Windows/Checks/ChecksCalender', 1, 'Fly.ChecksCalender');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (609, 6, 'cashSep2', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (610, 6, 'creditCustomerPayment', 'creditCustomerPayment', 1, 'src/CreditCustomerPayment', 1, 'Fly.CreditCustomerPayment');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (611, 6, 'wholesaleCustomerPayment', 'wholesaleCustomerPayment', 1, 'src/Windows/WholesaleCustomerPayment', 1, 'Fly.WholesaleCustomerPayment - hidden without the WholeSales claim');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (612, 6, 'cashOthersDeposit', 'cashOthersDeposit', 6, '(Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(new Fly.Cash.CashOthers { type = 1, Title = menuItem.Header.ToString() });', 1, 'code row (compiled by IdeaMdiParentMenuCommands.Load): Fly.Cash.CashOthers with type 1, the owner deposits (CashAccountsOthers with DebitCredit 1); the cashOthers row opens it with type -1');

-- ---- 7. menuReports (MENUS.Identifier reports): Reports
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (701, 7, 'salesReport', 'salesReport', 1, 'src/reports/Sales', 1, 'Fly.Sales');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (702, 7, 'salesProfit', 'salesProfit', 1, 'src/reports/SalesProfit', 1, 'Fly.SalesProfit');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (703, 7, 'salesCalendar', 'salesCalendar', 1, 'src/Fly/reports/SalesCalendar', 1, 'Privemex.Framework.SalesCalendar (class in the Fly assembly)');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (704, 7, 'dashboard', 'dashboard', 1, 'src/Reporting/Dashboard', 1, 'Fly.Dashboard');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (705, 7, 'purchasesVsSales', 'purchasesVsSales', 1, 'src/reports/purchasesvssales', 1, 'Fly.PurchasesVsSales');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (706, 7, 'reportsSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (707, 7, 'purchasesReport', 'purchasesReport', 1, 'src/Fly/reports/Purchases', 1, 'Fly.Purchases');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (708, 7, 'reportsSep2', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (709, 7, 'stockCurrent', 'stockCurrent', 1, 'src/reports/StockCurrent', 1, 'Fly.StockCurrent');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (710, 7, 'productsOperations', 'productsOperations', 1, 'src/reports/ProductsOperations', 1, 'Fly.ProductsOperations');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (711, 7, 'expiry', 'expiredProductsReport', 1, 'src/Fly/reports/Expiry', 1, 'Fly.Expiry');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (712, 7, 'goodsNotSoldFor', 'goodsNotSoldFor', 1, 'src/Windows/ReportsReplenishment', 1, 'Fly.GoodsNotSoldFor');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (713, 7, 'goodsMightGetExpired', 'goodsMightGetExpired', 1, 'src/Windows/ReportsReplenishmentForecast', 1, 'Fly.GoodsMightGetExpired');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (714, 7, 'reportsSep3', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (715, 7, 'cashFlow', 'cashFlowReport', 1, 'src/CashierDesktop/reports/cashflow', 1, 'Fly.CashFlow');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (716, 7, 'otherCashReport', 'otherCashReport', 1, 'src/Code/fly/Reports/OtherCashReport', 1, 'Fly.OtherCashReport');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (717, 7, 'spendings', 'spendingsReport', 1, 'src/Desktop/Fly/Reports/Spendings', 1, 'Fly.Spendings');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (718, 7, 'shiftsReport', 'shiftsReport', 1, 'src/Fly/reports/ShiftsReport', 1, 'Fly.ShiftsReport');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (719, 7, 'reportsSep4', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (720, 7, 'attendanceReport', 'attendanceReport', 1, 'src/Fly/reports/AttendanceReport', 1, 'Fly.AttendanceReport');

-- ---- 8. menuCallCenter (MENUS.Identifier callCenter): Call center (MainWindow disables and hides _Menu["callCenter"] without the CallCenter claim and CallCenterClientEnabled)
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (801, 8, 'callCenterOfficer', 'callCenterSystem', 1, 'src/Fly/CallCenter/CallCenterOfficer', 1, 'Fly.CallCenterOfficer - found by title "callCenterSystem"');

-- ---- 9. menuAdministration (MENUS.Identifier administration): Settings, users, branches, master data, cloud account, data transfer
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (901, 9, 'settings', 'settings', 1, 'src/Fly/Windows/SettingsWindow', 1, 'Fly.SettingsWindow');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (902, 9, 'users', 'users', 2, 'Users', 1, 'edit window Fly.UserData; button "Menu permissions" opens Fly.UserAllowence');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (903, 9, 'employees', 'employees', 2, 'Employees', 1, 'employees who sign operations with their PIN');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (904, 9, 'Branches', 'branches', 2, 'Branches', 1, 'hidden by MainWindow with one branch or Independent');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (905, 9, 'currencies', 'currencies', 2, 'currencies', 1, 'SettingsWindow opens currency 1 through IdeaBrowserData.OpenBrowser("currencies", 1)');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (906, 9, 'SalesMenus', 'salesMenus', 2, 'SalesMenus', 1, 'cafe sale menus, edit window Fly.MenuData; hidden without the CafeFly claim');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (907, 9, 'TablesLayouts', 'tablesLayouts', 2, 'TablesLayouts', 1, 'cafe floor plans, edit window Fly.TablesLayoutDesigner; hidden without the CafeFly claim');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (908, 9, 'adminSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (909, 9, 'barracudaAccountSettings', 'barracudaAccountSettings', 1, 'src/Fly/barracudaaccountsettings', 1, 'Fly.BarracudaAccountSettings');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (910, 9, 'dataTransfer', 'dataTransfer', 1, 'src/Programs/DataTransfer', 1, 'Fly.DataTransfer');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (911, 9, 'bulkTest', 'bulkTest', 1, 'src/Fly/Development/DeleteMe/_BulkTest', 0, 'Fly._BulkTest - developer tool: kept hidden');

-- ---- 10. menuTools (MENUS.Identifier tools): Everyday tools and exit
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, GESTUREKEY, GESTURECONTROL, GESTURESHIFT, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (1001, 10, 'calculator', 'calculator', 'Y', 1, 1, 1, 'src/Windows/Calculator', 1, 'Fly.Calculator - also on the MainWindow toolbar, whose tooltip names Ctrl+Shift+Y');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (1002, 10, 'attendance', 'attendance', 1, 'src/Fly/Windows/Attendance', 1, 'Fly.Attendance - clock in / clock out');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (1003, 10, 'newReminder', 'newReminder', 1, 'src/Fly/Windows/ReminderAdd', 1, 'Fly.NewReminder');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (1004, 10, 'remarks', 'remarks', 1, 'src/Fly/Windows/Remarks', 1, 'Fly.Remarks - notes shown in the status-bar ticker');
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (1005, 10, 'toolsSep1', '', 0, NULL, 1, NULL);
INSERT INTO MENUITEMS (ID, MENUID, Identifier, NAME, TYPE, TYPEIDENTIFIER, IsVisible, MyMemo) VALUES (1006, 10, 'exitApplication', 'exit', 4, NULL, 1, 'asks "ExitConfirm" and closes the program');

-- =====================================================================================
-- SUBMENUITEMS: none. (A TYPE 3 row would need an empty Identifier: BuildMenuItems does not put sub-menus in
-- _MenuItems, and UserAllowence indexes _MenuItems for every MENUITEMS row of TYPE other than 0 that has one.)
-- =====================================================================================

-- =====================================================================================
-- BROWSERS: lists and pickers. SelectColumns, ColumnsTitlesList, ColumnsAlignment (TextAlignment names),
-- SearchColumnName, NotToDeleteWhenList and ExtraRowsFromOtherTablesToDeleteList are '|' separated.
-- IdeaBrowser runs: Select <SelectColumns>, <BrowserDataTableName>.<IsActiveColumnName> From <TableName>
--   [Where <WhereClause>] <OtherSQL>; the grid finds each column by its title, so a title is the column's name.
-- Delete: when one of the NotToDeleteWhenList queries (+ the ID) finds a row, the row is only made inactive
-- (IsActive=0); otherwise it is deleted with the ExtraRowsFromOtherTablesToDeleteList statements (+ the ID).
-- AddEditWindow: XAML path of the IdeaWindow that implements IBrowserDataWindow for the table.
-- Columns are those the program's own SQL reads from these tables (cache loaders, data windows).
-- =====================================================================================

-- Customers: Retail / home-delivery customers. Code: Selector "Customers" (reports/Sales.xaml.cs, reports/SalesMonitor.xaml.cs). Columns from customersLoader, CustomersTelephones.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (1, 'Customers', 'retailCustomers', 500, 550, 'Name|ID|Tel|Discount', 'Customers', 'Name|ID|(Select Top 1 Tel From CustomersTelephones Where CustomerID=Customers.ID) Tel|Discount', 'IsNull(IsCreditCustomer, 0)=0', 1, 'Select Top 1 ID From PosTickets Where CustomerID=', 'Delete From CustomersTelephones Where CustomerID=|Delete From CustomersAddresses Where CustomerID=', 'Name|Tel', '', 'IsActive', 'Left|Center|Left|Right', 'Customers', '', '', 0, '', '', 0, 'src/Windows/customerdata/customerdata');

-- CreditCustomers2: Credit (account / insurance) customers. Code: Selector "CreditCustomers2" (reports/Sales.xaml.cs, reports/SalesMonitor.xaml.cs); menu item creditCustomers.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (2, 'CreditCustomers2', 'creditCustomers', 500, 550, 'Name|ID|Credit|CreditLimit|Discount', 'Customers', 'Name|ID|Credit|CreditLimit|Discount', 'IsCreditCustomer=1', 1, 'Select Top 1 ID From PosTickets Where CustomerID=', 'Delete From CustomersTelephones Where CustomerID=', 'Name', '', 'IsActive', 'Left|Center|Right|Right|Right', 'Customers', '', '', 0, '', '', 0, 'src/Fly/Windows/CustomersCreditData');

-- CustomersWholeSales: Wholesale customers. Code: eInvoiceWindow.Customer._BrowserIdentifier; columns as the customersWholeSales cache (CustomerWholesalesData puts that table in the browser after saving).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (3, 'CustomersWholeSales', 'wholesaleCustomers', 500, 550, 'Name|ID|City|District|Credit|TaxRegistrationNumber', 'Cards', 'Name|ID|City|District|Credit|TaxRegistrationNumber', 'IsCustomer=1', 1, 'Select Top 1 ID From PosTickets Where WholeSales=1 And CustomerID=', 'Delete From Telephones Where CustomerID=', 'Name|City', '', 'IsActive', 'Left|Center|Left|Left|Right|Left', 'Cards', '', '', 0, '', '', 0, 'src/Windows/POS/CustomerWholesalesData');

-- BranchCustomers: Wholesale customers attached to a branch (Cards.AttachedBranchID): menu item branchCustomers.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (4, 'BranchCustomers', 'branchCustomers', 500, 550, 'Name|ID|City|District|Credit|TaxRegistrationNumber', 'Cards', 'Name|ID|City|District|Credit|TaxRegistrationNumber', 'IsCustomer=1 And AttachedBranchID Is Not Null', 1, 'Select Top 1 ID From PosTickets Where WholeSales=1 And CustomerID=', 'Delete From Telephones Where CustomerID=', 'Name|City', '', 'IsActive', 'Left|Center|Left|Left|Right|Left', 'Cards', '', '', 0, '', '', 0, 'src/Windows/POS/CustomerWholesalesData');

-- Suppliers: Suppliers. Code: Selector "Suppliers" (Fly/reports/Purchases.xaml.cs). Columns from suppliersLoader; the form writes IsActive=1 as the code's own inserts do (PurchaseReturnsFromBranchesReceive).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (5, 'Suppliers', 'suppliers', 500, 550, 'Name|ID|ShortName|Credit', 'Suppliers', 'Name|ID|ShortName|Credit', '', 1, 'Select Top 1 ID From PurchaseInvoices Where vendor_id=|Select Top 1 ID From Items Where vendor_id=', '', 'Name|ShortName', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Supplier name" />
  <TextBox idea:IdeaField.DbTableName="Suppliers" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <Label Content="Short name" />
  <TextBox idea:IdeaField.DbTableName="Suppliers" idea:IdeaField.DbColumnName="ShortName" />
  <CheckBox Content="Enable purchasing" IsChecked="True" Margin="0,10,0,0" idea:IdeaField.DbTableName="Suppliers" idea:IdeaField.DbColumnName="EnablePurchasing" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Suppliers" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center|Left|Right', 'Suppliers', '', '', 0, '', '', 0, '');

-- DeliveryBoys: Delivery staff (Cards.IsDeliveryBoy; PosTickets.DeliveryBoyId joins Cards). Code: Selector "DeliveryBoys" (Windows/PosDeliveryEnd.xaml.cs); menu item DeliveryBoys. The form writes IsDeliveryBoy=1.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (6, 'DeliveryBoys', 'deliveryBoys', 400, 500, 'Name|ID', 'Cards', 'Name|ID', 'IsDeliveryBoy=1', 1, 'Select Top 1 ID From PosTickets Where DeliveryBoyId=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Name" />
  <TextBox idea:IdeaField.DbTableName="Cards" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Cards" idea:IdeaField.DbColumnName="IsDeliveryBoy" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Cards" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center', 'Cards', '', '', 0, '', '', 0, '');

-- Exchange: Exchange partners. Code: Selector "Exchange" (POS/Pos.cs, key K). The form writes Name, which ProductsOperations, ProductDataControl and cashflow read (DataTransfer copies Exchange.Name).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (7, 'Exchange', 'exchangeAccounts', 400, 500, 'Name|ID|InDiscount|OutDiscount', 'Exchange', 'Name|ID|InDiscount|OutDiscount', '', 1, 'Select Top 1 ID From PosTicketsX Where ExchangeID=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Name" />
  <TextBox idea:IdeaField.DbTableName="Exchange" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <Label Content="In discount %" />
  <TextBox idea:IdeaField.DbTableName="Exchange" idea:IdeaField.DbColumnName="InDiscount" Text="0" />
  <Label Content="Out discount %" />
  <TextBox idea:IdeaField.DbTableName="Exchange" idea:IdeaField.DbColumnName="OutDiscount" Text="0" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Exchange" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center|Right|Right', 'Exchange', '', '', 0, '', '', 0, '');

-- Categories: Item categories (Items.form_id). Code: Selector "Categories" (reports/Reorder.xaml.cs).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (8, 'Categories', 'categories', 400, 500, 'Name|ID', 'Categories', 'Name|ID', '', 1, 'Select Top 1 ID From Items Where form_id=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Category name" />
  <TextBox idea:IdeaField.DbTableName="Categories" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <Label Content="E-Tax brick code" />
  <TextBox idea:IdeaField.DbTableName="Categories" idea:IdeaField.DbColumnName="ETaxBrickCode" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Categories" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center', 'Categories', '', '', 0, '', '', 0, '');

-- Departments: Main categories (Items.MainCategoryID).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (9, 'Departments', 'departments', 400, 500, 'Name|ID', 'Departments', 'Name|ID', '', 1, 'Select Top 1 ID From Items Where MainCategoryID=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Department name" />
  <TextBox idea:IdeaField.DbTableName="Departments" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Departments" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center', 'Departments', '', '', 0, '', '', 0, '');

-- Stores: Stores (warehouses) of the branch. Columns from the stores cache.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (10, 'Stores', 'stores', 400, 500, 'Name|ID', 'Stores', 'Name|ID', '', 1, 'Select Top 1 ID From Work Where StoreID=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Store name" />
  <TextBox idea:IdeaField.DbTableName="Stores" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <CheckBox Content="Hidden" Margin="0,10,0,0" idea:IdeaField.DbTableName="Stores" idea:IdeaField.DbColumnName="Hidden" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Stores" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center', 'Stores', '', '', 0, '', '', 0, '');

-- Offers: Item offers used by the POS (Offers engine). Columns from OffersLoader.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (11, 'Offers', 'offers', 600, 550, 'OfferName|ID|DateFrom|DateTo', 'Offers', 'OfferName|ID|DateFrom|DateTo', '', 1, '', '', 'OfferName', '', 'IsActive', 'Left|Center|Center|Center', 'Offers', '', 'Order By Tarteeb ASC, ID ASC', 0, '', '', 0, 'src/Fly/mysource/windows/OfferData');

-- Users: Program users. Columns from UsersLoader.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (12, 'Users', 'users', 400, 500, 'Login|ID', 'Users', 'Login|ID', '', 1, 'Select Top 1 ID From PosTickets Where SalesRepID=', 'Delete From UsersAllowence Where UserID=', 'Login', '', 'IsActive', 'Left|Center', 'Users', '', '', 0, '', '', 0, 'src/Fly/Windows/UserData');

-- Employees: Employees (PIN prompt, attendance). Columns from the empData cache.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (13, 'Employees', 'employees', 400, 500, 'Name|ID', 'Employees', 'Name|ID', '', 1, 'Select Top 1 ID From Attendance Where EmpID=|Select Top 1 ID From PosTickets Where PinNumber=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Employee name" />
  <TextBox idea:IdeaField.DbTableName="Employees" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <Label Content="PIN number" />
  <TextBox idea:IdeaField.DbTableName="Employees" idea:IdeaField.DbColumnName="PinNumber" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Employees" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center', 'Employees', '', '', 0, '', '', 0, '');

-- Branches: Branches of the chain: menu item Branches. Columns from branchesLoader.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (14, 'Branches', 'branches', 600, 500, 'BranchName|ID|UserLogin|DatabaseName', 'Branches', 'BranchName|ID|UserLogin|DatabaseName', '', 1, 'Select Top 1 ID From BranchTransfers Where FromBranchID=|Select Top 1 ID From BranchTransfers Where ToBranchID=', '', 'BranchName', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Branch name" />
  <TextBox idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="BranchName" idea:IdeaField.Required="True" />
  <Label Content="User login" />
  <TextBox idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="UserLogin" />
  <Label Content="Database name" />
  <TextBox idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="DatabaseName" />
  <idea:IdeaSelectorControl _Title="Head quarter money account" _ColumnsTitles="Name|ID" _ColumnsAlignment="Left|Center" _TableName="CashAccounts" _SelectColumns="Name, ID" _WhereClause="" _NameColumnIndex="0" _IDColumnIndex="1"
                            idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="headQuarterMoneyAccountID" idea:IdeaField.LoadedFromTableName="CashAccounts" idea:IdeaField.LoadedFromColumnName="Name" />
  <Label Content="Allowed suppliers IDs (comma separated)" />
  <TextBox idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="AllowedSuppliersIDs" />
  <Label Content="Default delivery charge number" />
  <TextBox idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="DefaultDeliveryChargeID" Text="1" />
  <CheckBox IsChecked="True" Visibility="Collapsed" idea:IdeaField.DbTableName="Branches" idea:IdeaField.DbColumnName="IsActive" />
</StackPanel>', 'IsActive', 'Left|Center|Left|Left', 'Branches', '', '', 0, '', '', 0, '');

-- currencies: Currencies. Code: IdeaBrowserData.OpenBrowser("currencies", 1) (SettingsWindow.MainCurrency_Click) edits currency 1 through BrowserDataXaml; columns from the currencies cache.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (15, 'currencies', 'currencies', 400, 500, 'CurrencyName|ID|Symbol|fraction|CurrentRate', 'Currencies', 'CurrencyName|ID|Symbol|fraction|CurrentRate', '', 1, '', '', 'CurrencyName', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Currency name" />
  <TextBox idea:IdeaField.DbTableName="Currencies" idea:IdeaField.DbColumnName="CurrencyName" idea:IdeaField.Required="True" />
  <Label Content="Symbol" />
  <TextBox idea:IdeaField.DbTableName="Currencies" idea:IdeaField.DbColumnName="Symbol" MaxLength="3" />
  <Label Content="Unit name" />
  <TextBox idea:IdeaField.DbTableName="Currencies" idea:IdeaField.DbColumnName="Name" MaxLength="25" />
  <Label Content="Fraction name" />
  <TextBox idea:IdeaField.DbTableName="Currencies" idea:IdeaField.DbColumnName="fraction" MaxLength="25" />
  <Label Content="Exchange rate" />
  <TextBox idea:IdeaField.DbTableName="Currencies" idea:IdeaField.DbColumnName="CurrentRate" />
</StackPanel>', 'IsActive', 'Left|Center|Center|Left|Right', 'Currencies', '', '', 0, '', '', 0, '');

-- SalesMenus: Cafe sale menus (DataStore rows of Type 'Menus', written by MenuData): menu item SalesMenus.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (16, 'SalesMenus', 'salesMenus', 500, 500, 'Name|ID|DateModified', 'DataStore', 'Name|ID|DateModified', 'Type=''Menus''', 1, '', '', 'Name', '', 'IsActive', 'Left|Center|Center', 'DataStore', '', '', 0, '', '', 0, 'src/Fly/cafefly/menudata');

-- TablesLayouts: Cafe table layouts (DataStore rows of Type 'Tabls', written by TablesLayoutDesigner): menu item TablesLayouts.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (17, 'TablesLayouts', 'tablesLayouts', 500, 500, 'Name|ID|DateModified', 'DataStore', 'Name|ID|DateModified', 'Type=''Tabls''', 1, '', '', 'Name', '', 'IsActive', 'Left|Center|Center', 'DataStore', '', '', 0, '', '', 0, 'src/Fly/cafefly/TablesLayoutDesigner');

-- CashAccounts: Cash, bank and branch clearing accounts (Type 0 cash, 1 bank, else branch clearing). Code: pickers Account, FromCashAccount, ToCashAccount, ToBranchCashAccount (CashTransfer hands it that branch list), AccountNum; columns as CashTransfer.ToBranch__OnAfterSelect reads the table.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (18, 'CashAccounts', 'cashAccounts', 400, 500, 'Name|Type|ID', 'CashAccounts', 'Name|Case When Type=0 Then ''Cash'' Else Case When Type=1 Then ''Bank'' Else ''Branch Clearing'' End End Type|ID', '', 2, 'Select Top 1 AccountID From CashFlow Where AccountID=|Select Top 1 ID From Shifts Where AccountID=|Select Top 1 ID From CreditDebitCards Where AccountID=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Account name" />
  <TextBox idea:IdeaField.DbTableName="CashAccounts" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <Label Content="Type" />
  <TabControl idea:IdeaField.DbTableName="CashAccounts" idea:IdeaField.DbColumnName="Type">
    <TabItem Header="Cash" />
    <TabItem Header="Bank" />
    <TabItem Header="Branch clearing" />
  </TabControl>
</StackPanel>', 'IsActive', 'Left|Left|Center', 'CashAccounts', '', '', 0, '', '', 0, '');

-- PaymentMethods: Payment methods of wholesale customers (Cards.MethodOfPaymentID). Code: pickers PaymentMethod (PosGomla, CustomerWholesalesData), whose queries name only Name and ID of this table (so no IsActive column).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (19, 'PaymentMethods', 'paymentMethods', 400, 500, 'Name|ID', 'PaymentMethods', 'Name|ID', '', 1, '', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Payment method" />
  <TextBox idea:IdeaField.DbTableName="PaymentMethods" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
</StackPanel>', '', 'Left|Center', 'PaymentMethods', '', '', 0, '', '', 0, '');

-- SalesDelegates: Sales delegates of wholesale customers (Cards.IsSalesRep; Cards.SalesRepID and PosTickets.SalesRepIDW join Cards). Code: picker SalesDelegate (CustomerWholesalesData reads its name from Cards).
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (20, 'SalesDelegates', 'salesDelegates', 400, 500, 'Name|ID', 'Cards', 'Name|ID', 'IsSalesRep=1', 1, 'Select Top 1 ID From Cards Where SalesRepID=|Select Top 1 ID From PosTickets Where SalesRepIDW=', '', 'Name', '<StackPanel xmlns:idea="clr-namespace:Privemex.Framework;assembly=Privemex.Framework" Margin="10">
  <Label Content="Name" />
  <TextBox idea:IdeaField.DbTableName="Cards" idea:IdeaField.DbColumnName="Name" idea:IdeaField.Required="True" />
  <CheckBox Content="Sales delegate" IsChecked="True" idea:IdeaField.DbTableName="Cards" idea:IdeaField.DbColumnName="IsSalesRep" />
</StackPanel>', 'IsActive', 'Left|Center', 'Cards', '', '', 0, '', '', 0, '');

-- CreditDebitCards: Credit and debit cards the shop accepts (the CreditCards cache). Code: picker Credit (SelectCreditCard, whose ID goes to Functions.UpdateCards); edit window Fly.CardsData.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (21, 'CreditDebitCards', 'creditDebitCards', 500, 500, 'Name|ID|TransactionFees|TransactionInterest', 'CreditDebitCards', 'Name|ID|TransactionFees|TransactionInterest', '', 1, 'Select Top 1 ID From PosTickets Where PaymentCardID=', '', 'Name', '', 'IsActive', 'Left|Center|Right|Right', 'CreditDebitCards', '', '', 0, '', '', 0, 'src/Fly/Windows/CardsData');

-- DeliveryCharges: Headers of Settings.DeliveryCharges (name, value, id; read from the settings, no table of its own). Code: pickers DeliveryChargeSelector (NewOrder, customerdata, posCredit2) hand it that table.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (22, 'DeliveryCharges', 'deliveryCharges', 400, 400, 'name|value|id', '', 'name|value|id', '', 2, '', '', 'name', '', '', 'Left|Right|Center', '', '', '', 0, '', '', 0, '');

-- SalesChannels: Headers of Settings.SalesChannels (name, id; read from the settings, no table of its own). Code: picker OrderChannel (NewOrder) hands it that table.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (23, 'SalesChannels', 'salesChannels', 400, 400, 'name|id', '', 'name|id', '', 1, '', '', 'name', '', '', 'Left|Center', '', '', '', 0, '', '', 0, '');

-- Items: Headers of ItemsLoader.itemsLoaded (the itemsLoader cache: Id, Name, SalesPrice first), inactive items too. Code: picker Item (ProductsOperations) hands it that table.
INSERT INTO BROWSERS (ID, Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow) VALUES (24, 'Items', 'items', 500, 550, 'Id|Name|SalesPrice', '', 'Id|Name|SalesPrice', '', 0, '', '', 'Name', '', '', 'Center|Left|Right', '', '', '', 1, '', '', 0, '');

-- =====================================================================================
-- BrowserButtons: extra buttons of a browser (BrowserID = BROWSERS.Identifier). IdeaBrowserButtons.Load compiles
-- every ButtonCode as "public static void <ButtonIdentifer>(DataRow SelectedRow)" (usings: Privemex.Framework,
-- System, System.Data, System.Windows, ...). SelectedRow is the browser's row, so SelectedRow["ID"] is the ID column.
-- The windows are loaded by XAML path, as the menu does, so the compiled code needs no Fly type: it still
-- compiles when one of these windows is left out of the build.
-- =====================================================================================

-- Suppliers -> SuppliersOptions: Fly.SupplierOptions (public Load(int)): items/paid reports, claims, settlement of the selected supplier
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (1, 'Suppliers', 'SuppliersOptions', '<Button Content="Options" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    IdeaMdiChild window = (IdeaMdiChild)Application.LoadComponent(new Uri("src/Code/fly/Reports/SupplierOptions.xaml", UriKind.Relative));
    ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(window);
    window.GetType().GetMethod("Load", new Type[] { typeof(int) }).Invoke(window, new object[] { Convert.ToInt32(SelectedRow["ID"]) });
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- CreditCustomers2 -> CreditCustomersOptions: Fly.CreditCustomerOptions (public Load(int)): statements and reports of the selected credit customer
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (2, 'CreditCustomers2', 'CreditCustomersOptions', '<Button Content="Options" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    IdeaMdiChild window = (IdeaMdiChild)Application.LoadComponent(new Uri("src/Windows/CreditCustomerOptions.xaml", UriKind.Relative));
    ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(window);
    window.GetType().GetMethod("Load", new Type[] { typeof(int) }).Invoke(window, new object[] { Convert.ToInt32(SelectedRow["ID"]) });
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- CustomersWholeSales -> WholesaleCustomersOptions: Fly.CustomerWholesalesOptions (public Load(int)): sales and payments of the selected wholesale customer
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (3, 'CustomersWholeSales', 'WholesaleCustomersOptions', '<Button Content="Options" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    IdeaMdiChild window = (IdeaMdiChild)Application.LoadComponent(new Uri("src/Desktop/Fly/Windows/CustomerWholesalesOptions.xaml", UriKind.Relative));
    ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(window);
    window.GetType().GetMethod("Load", new Type[] { typeof(int) }).Invoke(window, new object[] { Convert.ToInt32(SelectedRow["ID"]) });
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- BranchCustomers -> BranchCustomersOptions: Fly.CustomerWholesalesOptions for a branch customer
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (4, 'BranchCustomers', 'BranchCustomersOptions', '<Button Content="Options" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    IdeaMdiChild window = (IdeaMdiChild)Application.LoadComponent(new Uri("src/Desktop/Fly/Windows/CustomerWholesalesOptions.xaml", UriKind.Relative));
    ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(window);
    window.GetType().GetMethod("Load", new Type[] { typeof(int) }).Invoke(window, new object[] { Convert.ToInt32(SelectedRow["ID"]) });
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- Customers -> CustomersOptions: Fly.CustomerOptions (IdeaWindow, _Id): sales of the selected customer
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (5, 'Customers', 'CustomersOptions', '<Button Content="Options" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    Window window = (Window)Application.LoadComponent(new Uri("src/Windows/CustomerOptions.xaml", UriKind.Relative));
    window.GetType().GetProperty("_Id").SetValue(window, Convert.ToInt32(SelectedRow["ID"]), null);
    window.Owner = Application.Current.MainWindow;
    window.ShowDialog();
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- Exchange -> ExchangeSettle: Fly.ExchangeWindow (public Load(int)): discounts and settlement of the selected exchange account
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (6, 'Exchange', 'ExchangeSettle', '<Button Content="Settle" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    IdeaMdiChild window = (IdeaMdiChild)Application.LoadComponent(new Uri("src/Fly/exchangewindow.xaml", UriKind.Relative));
    ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(window);
    window.GetType().GetMethod("Load", new Type[] { typeof(int) }).Invoke(window, new object[] { Convert.ToInt32(SelectedRow["ID"]) });
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- Users -> UsersMenuAllowance: Fly.UserAllowence (IdeaWindow, UserID): which menu items the selected user may open
INSERT INTO BrowserButtons (ID, BrowserID, ButtonIdentifer, ButtonXaml, ButtonCode, Tarteeb) VALUES (7, 'Users', 'UsersMenuAllowance', '<Button Content="Menu permissions" MinWidth="90" Margin="5,0,0,0" />', 'try
{
    Window window = (Window)Application.LoadComponent(new Uri("src/Windows/userallowence.xaml", UriKind.Relative));
    window.GetType().GetProperty("UserID").SetValue(window, Convert.ToInt32(SelectedRow["ID"]), null);
    window.Owner = Application.Current.MainWindow;
    window.ShowDialog();
}
catch (Exception ex) { new IdeaMessage().MessageBox((ex.InnerException ?? ex).Message, 10); }', 1);

-- =====================================================================================
-- Themes: Wheat as BuildMenu inserts it.
-- =====================================================================================
INSERT INTO Themes (Id, Name, ApplicationBackground, WindowBackground, WindowForeground, WindowForegroundNegative, Accent1, Accent2, Accent3, IsActive) VALUES (1, 'Wheat', '#E8E8E8', '#E8E8E8', '#000000', '#FFFFFF', '#FF1010', '#8BC24A', '#FEC107', 1);  -- the theme BuildMenu creates

-- =====================================================================================
-- Translations: Key, English, Arabic. Keys are case-sensitive.
-- =====================================================================================

-- ---- menus and lists of this file (menu NAMEs, browser Titles, column titles)
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuSales', 'Sales', 'المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuWholesale', 'Wholesale', 'الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuPurchases', 'Purchases', 'المشتريات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuStock', 'Stock', 'المخزون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuCustomers', 'Customers', 'العملاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuCash', 'Cash', 'الخزينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuReports', 'Reports', 'التقارير');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuCallCenter', 'Call Center', 'الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuAdministration', 'Administration', 'الإدارة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('menuTools', 'Tools', 'أدوات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('pos', 'Point of Sale', 'نقطة البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesReturns', 'Customer Returns', 'مرتجعات المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('homeDeliveryOrders', 'Home Delivery Orders', 'طلبات التوصيل للمنازل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryBoys', 'Delivery Staff', 'مندوبو التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exchangeAccounts', 'Exchange Accounts', 'حسابات التبادل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('electronicReceiptsEG', 'E-Receipts (Tax Authority)', 'الإيصالات الإلكترونية (مصلحة الضرائب)');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesInvoiceSigningEG', 'E-Invoices (Tax Authority)', 'الفواتير الإلكترونية (مصلحة الضرائب)');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wholesaleInvoice', 'Wholesale Invoices', 'فواتير الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wholesaleCustomers', 'Wholesale Customers', 'عملاء الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchaseReturnsFromBranches', 'Returns from Branches', 'مرتجعات الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchaseInvoice', 'Purchase Invoice', 'فاتورة مشتريات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchaseInvoice2', 'Purchase Invoice (new version)', 'فاتورة مشتريات (الإصدار الجديد)');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchaseSettlement', 'Supplier Settlement', 'تسوية حسابات الموردين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchasesSettlementBranch', 'Branch Supplier Settlement', 'تسوية مشتريات الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deficiencies', 'Shortages and Reorder', 'النواقص وإعادة الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('productConsumption', 'Product Consumption', 'استهلاك الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchasesTransfersFromWholesales', 'Purchases from the Wholesale Company', 'مشتريات واردة من شركة الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('suppliers', 'Suppliers', 'الموردين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('categories', 'Categories', 'المجموعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('departments', 'Departments', 'الأقسام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('stores', 'Stores', 'المخازن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('countInventory', 'Stock Count', 'جرد المخزون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('stockAdjustment', 'Stock Adjustment', 'تسوية المخزون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('storeTransfer', 'Store Transfer', 'التحويل بين المخازن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('storeTransferReceive', 'Receive Store Transfers', 'استلام تحويلات المخازن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchTransfer1', 'Branch Transfers', 'التحويلات بين الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchTransfer2', 'Dispatch Branch Transfers', 'صرف التحويلات إلى الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchTransfer3', 'Receive Branch Transfers', 'استلام التحويلات من الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchTransfersSettlement', 'Clear Branch Transfers', 'تسوية التحويلات بين الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('labelPrint', 'Print Labels', 'طباعة الملصقات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('labelDesigner', 'Label Designer', 'تصميم الملصقات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('offersAndDiscounts', 'Offers and Discounts', 'العروض والخصومات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('offers', 'Item Offers', 'عروض الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('retailCustomers', 'Retail and Delivery Customers', 'عملاء التجزئة والتوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('creditCustomers', 'Credit Customers', 'عملاء الآجل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchCustomers', 'Branch Customers', 'عملاء الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('closeCashier', 'Close Shift', 'إغلاق الوردية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('shiftsCashTransfer', 'Collect Branch Shift Cash', 'تحصيل نقدية ورديات الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expensesAndRevenues', 'Expenses and Revenues', 'المصروفات والإيرادات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashTransfer', 'Cash Transfer', 'تحويل نقدية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashOthers', 'Deposits and Withdrawals', 'الإيداع والسحب على المنشأة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('checksCalender', 'Cheques Calendar', 'أجندة الشيكات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('creditCustomerPayment', 'Credit Customer Payments', 'تحصيل من عملاء الآجل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wholesaleCustomerPayment', 'Wholesale Customer Payments', 'تحصيل من عملاء الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesCalendar', 'Sales Calendar', 'تقويم المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('dashboard', 'Sales Dashboard', 'لوحة المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchasesVsSales', 'Purchases and Sales', 'المشتريات والمبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchasesReport', 'Purchases Report', 'تقرير المشتريات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('stockCurrent', 'Current Stock', 'الرصيد الحالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('goodsNotSoldFor', 'Goods Not Sold for a Period', 'أصناف لم تبع منذ فترة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('goodsMightGetExpired', 'Goods Expected to Expire', 'أصناف متوقع انتهاء صلاحيتها');
INSERT INTO Translations (Key, English, Arabic) VALUES ('otherCashReport', 'Deposits and Withdrawals Report', 'تقرير الإيداع والسحب على المنشأة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('shiftsReport', 'Shifts Report', 'تقرير الورديات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('attendanceReport', 'Attendance Report', 'تقرير الحضور والانصراف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('settings', 'Settings', 'الإعدادات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('users', 'Users', 'المستخدمين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('employees', 'Employees', 'الموظفين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branches', 'Branches', 'الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('currencies', 'Currencies', 'العملات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesMenus', 'Sales Menus', 'قوائم البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tablesLayouts', 'Tables Layouts', 'تخطيط الطاولات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('barracudaAccountSettings', 'Cloud Account', 'الحساب السحابي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('dataTransfer', 'Data Transfer', 'نقل البيانات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('bulkTest', 'Bulk SQL Test', 'اختبار الأوامر المجمعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('attendance', 'Attendance', 'الحضور والانصراف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('newReminder', 'New Reminder', 'تذكير جديد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('remarks', 'Ticker Notes', 'ملاحظات الشريط');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Name', 'Name', 'الاسم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ID', 'ID', 'الكود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Tel', 'Telephone', 'التليفون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Discount', 'Discount %', 'الخصم %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CreditLimit', 'Credit Limit', 'حد الائتمان');
INSERT INTO Translations (Key, English, Arabic) VALUES ('City', 'City', 'المدينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('District', 'District', 'الحي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TaxRegistrationNumber', 'Tax Registration No.', 'رقم التسجيل الضريبي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ShortName', 'Short Name', 'الاسم المختصر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InDiscount', 'Incoming Discount %', 'خصم الوارد %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('OutDiscount', 'Outgoing Discount %', 'خصم الصادر %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('OfferName', 'Offer', 'العرض');
INSERT INTO Translations (Key, English, Arabic) VALUES ('DateFrom', 'From', 'من');
INSERT INTO Translations (Key, English, Arabic) VALUES ('DateTo', 'To', 'إلى');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Login', 'Login', 'اسم المستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('BranchName', 'Branch', 'الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('UserLogin', 'Cloud Login', 'حساب السحابة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('DatabaseName', 'Database', 'قاعدة البيانات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CurrencyName', 'Currency', 'العملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Symbol', 'Symbol', 'الرمز');
INSERT INTO Translations (Key, English, Arabic) VALUES ('fraction', 'Fraction', 'الكسر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CurrentRate', 'Exchange Rate', 'سعر الصرف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('DateModified', 'Last Modified', 'آخر تعديل');

-- ---- code: framework (002_privemexframework)
INSERT INTO Translations (Key, English, Arabic) VALUES ('ExitConfirm', 'Do you want to exit the program?', 'هل تريد الخروج من البرنامج؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Open In Excel', 'Open In Excel', 'فتح في إكسل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('UndeleteConfirm', 'Restore the selected record?', 'هل تريد استرجاع السجل المحدد؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('UnDelete', 'Restore', 'استرجاع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Delete', 'Delete', 'حذف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('name', 'Name', 'الاسم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('barcode', 'Barcode', 'الباركود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesPrice', 'Sales Price', 'سعر البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('yes', 'Yes', 'نعم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('no', 'No', 'لا');
INSERT INTO Translations (Key, English, Arabic) VALUES ('allItemsChecked', 'All items', 'كل العناصر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tokenVerificationError', 'The cloud sign-in could not be verified.', 'تعذر التحقق من تسجيل الدخول السحابي.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('loginFailed', 'Sign-in failed.', 'فشل تسجيل الدخول.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('prepare', 'Preparing', 'جاري تجهيز');
INSERT INTO Translations (Key, English, Arabic) VALUES ('preparingData', 'Preparing data...', 'جاري تجهيز البيانات...');
INSERT INTO Translations (Key, English, Arabic) VALUES ('gridLimitConfirm', 'The number is very large. Do you want to keep it?', 'الرقم كبير جدا. هل تريد الإبقاء عليه؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('searchCaption', 'Search by {0}:', 'بحث بـ {0}:');

-- ---- code: the start (App.xaml.cs)
INSERT INTO Translations (Key, English, Arabic) VALUES ('subscriptionRequired', 'The cloud subscription could not be confirmed. The program will close.', 'تعذر التأكد من الاشتراك السحابي. سيتم إغلاق البرنامج.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cloudLogin', 'Cloud account login:', 'اسم الدخول للحساب السحابي:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cloudPassword', 'Cloud account password:', 'كلمة مرور الحساب السحابي:');

-- ---- window titles that the code looks windows up by (IsLoadedAlready(x.Title)) and that no menu NAME gives
INSERT INTO Translations (Key, English, Arabic) VALUES ('productCard', 'Item Card', 'بطاقة الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('supplierClaims', 'Supplier Claims', 'مطالبات الموردين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('reorderResult', 'Reorder Result', 'نتيجة إعادة الطلب');

-- ---- code: main window
INSERT INTO Translations (Key, English, Arabic) VALUES ('calculator', 'Calculator', 'الآلة الحاسبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('unCollectedSales', 'Uncollected Sales', 'مبيعات لم تحصل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('products', 'Products', 'الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callCenterOrderCancel', 'Call-center order cancelled', 'تم إلغاء طلب الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callCenterOrder', 'New call-center order', 'طلب جديد من الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('accept', 'Accept', 'قبول');
INSERT INTO Translations (Key, English, Arabic) VALUES ('close', 'Close', 'إغلاق');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustClearSalesBeforeExit', 'Finish or clear the open sales before you exit.', 'يجب إنهاء أو مسح المبيعات المفتوحة قبل الخروج.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('changeThemeConfirm', 'Change the program colors?', 'هل تريد تغيير ألوان البرنامج؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('changeThemeInfo', 'The program will restart to apply the new colors.', 'سيعاد تشغيل البرنامج لتطبيق الألوان الجديدة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cloudAccountExpiresSoon', 'The cloud account expires in', 'ينتهي الحساب السحابي خلال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('days', 'days', 'يوم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('accountExpiryDate', 'Account expiry date', 'تاريخ انتهاء الحساب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ok', 'OK', 'موافق');
INSERT INTO Translations (Key, English, Arabic) VALUES ('update', 'Update', 'تحديث');
INSERT INTO Translations (Key, English, Arabic) VALUES ('updateInstalledRestart', 'An update was installed. Restart the program to use it.', 'تم تثبيت تحديث. أعد تشغيل البرنامج لاستخدامه.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('connectedClientsReport', 'Connected Computers', 'الأجهزة المتصلة');

-- ---- code: purchases
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectedSupplierNotEnabledForPurchasing', 'Purchasing from the selected supplier is not enabled.', 'الشراء من المورد المحدد غير مفعل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('finish', 'Finish', 'إنهاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notEnoughStock', 'Not enough stock.', 'الرصيد غير كاف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('bulkOperationExecutedBefore', 'This operation was already saved.', 'تم حفظ هذه العملية من قبل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('nonEditablePurchaseInvoice', 'This purchase invoice cannot be edited.', 'لا يمكن تعديل فاتورة المشتريات هذه.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('profitPercent', 'Profit %', 'نسبة الربح %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Pay', 'Pay', 'سداد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSelectSupplier', 'Select a supplier first.', 'يجب اختيار المورد أولا.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('changeStatusToDraft', 'Return this settlement to draft?', 'هل تريد إعادة هذه التسوية إلى مسودة؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('batchNumberNotValid', 'The batch number is not valid.', 'رقم التشغيلة غير صحيح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noPurchaseInvoicesFound', 'No purchase invoices were found.', 'لا توجد فواتير مشتريات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchases', 'Purchases', 'المشتريات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchasesReturn', 'Purchase Returns', 'مرتجع المشتريات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('alreadyReceived', 'Already received.', 'تم الاستلام من قبل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('modifyExpiryDate', 'Change the expiry date', 'تعديل تاريخ الصلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('itemName', 'Item name', 'اسم الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invalidDate', 'The date is not valid.', 'التاريخ غير صحيح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('supplyReceiveSecretKey', 'Enter the receiving secret code:', 'أدخل الرقم السري للاستلام:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiveSecretKeyMissmatched', 'The receiving secret code does not match.', 'الرقم السري للاستلام غير مطابق.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ExpiryDate', 'Expiry Date', 'تاريخ الصلاحية');

-- ---- code: stock and products
INSERT INTO Translations (Key, English, Arabic) VALUES ('expiredProduct', 'This item is expired.', 'هذا الصنف منتهي الصلاحية.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('areYouSure', 'Are you sure?', 'هل أنت متأكد؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invalidBarcode', 'The barcode is not valid.', 'الباركود غير صحيح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('EanCodeAlreadyRegistered', 'This barcode is already registered for another item.', 'هذا الباركود مسجل لصنف آخر.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ItemsEditNotAllowed', 'You are not allowed to edit items.', 'غير مسموح لك بتعديل الأصناف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountExceeded', 'The discount is higher than allowed.', 'الخصم أكبر من المسموح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('itemIdExceedFive', 'The item code must not be longer than 5 digits.', 'يجب ألا يزيد كود الصنف عن 5 أرقام.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exceededMaximumAllowedDiscount', 'The maximum allowed discount was exceeded.', 'تم تجاوز أقصى خصم مسموح به.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('permissionNeeded', 'You do not have permission for this operation.', 'ليس لديك صلاحية لهذه العملية.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invalidProductID', 'This item code is already used. Use the next free code?', 'كود الصنف مستخدم من قبل. هل تريد استخدام الكود التالي؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('percent', 'Percent', 'النسبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('value', 'Value', 'القيمة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('recipeCostExceededParentSalesprice', 'The cost of the recipe is higher than the sales price of the item.', 'تكلفة المكونات أكبر من سعر بيع الصنف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('failedToDeleteProduct', 'The item could not be deleted.', 'تعذر حذف الصنف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CanModifyStockCountTotalError', 'You are not allowed to change the total counted quantity.', 'غير مسموح لك بتغيير إجمالي الكمية المجرودة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchSalespriceLimitViolation', 'The branch sales price is outside the allowed range:', 'سعر بيع الفرع خارج النطاق المسموح:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('errorLoading', 'Error while loading the data.', 'حدث خطأ أثناء تحميل البيانات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('youAreNotAllowedToDeleteFirstItem', 'You are not allowed to delete the first item.', 'غير مسموح لك بحذف الصنف الأول.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wouldYouLikeToSave', 'Do you want to save?', 'هل تريد الحفظ؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CantPrintBeforeDispatch', 'The transfer cannot be printed before it is dispatched.', 'لا يمكن طباعة التحويل قبل صرفه.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('printLabelForNoBarcodeProductConfirm', 'Print labels for items without a barcode?', 'هل تريد طباعة ملصقات للأصناف التي ليس لها باركود؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noLabelsFound', 'No labels were found.', 'لا توجد ملصقات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('labelDesignNotFound', 'The label design was not found.', 'تصميم الملصق غير موجود.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('default', 'Default', 'الافتراضي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('delivered', 'Received', 'تم الاستلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receivePending', 'Waiting to be received', 'في انتظار الاستلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiveConfirm', 'Confirm receiving?', 'هل تريد تأكيد الاستلام؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiveDone', 'Received', 'تم الاستلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectTransferToPrint', 'Select the transfer to print', 'اختر التحويل المراد طباعته');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferStatus0', 'Created', 'تم الإنشاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferStatus1', 'Dispatched', 'تم الصرف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferStatus2', 'Received', 'تم الاستلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchTransfersReport', 'Branch Transfers Report', 'تقرير التحويلات بين الفروع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noCheckedRows', 'No rows are checked.', 'لم يتم تحديد أي صفوف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('productsReport', 'Products Report', 'تقرير الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('productsOperations', 'Product Movements', 'حركة الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expiredProductsReport', 'Expired Products', 'الأصناف منتهية الصلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('quantityInHand', 'Quantity in stock', 'الكمية بالمخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('category', 'Category', 'مجموعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('nothingToSave', 'There is nothing to save.', 'لا يوجد ما يتم حفظه.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('delete', 'Delete', 'حذف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exchangeOut', 'Exchange out', 'تبادل صادر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exchangeIn', 'Exchange in', 'تبادل وارد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('alreadyExists', 'already exists.', 'موجود من قبل.');

-- ---- code: customers
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSelectCustomersInSales', 'A customer must be selected for every sale.', 'يجب اختيار عميل لكل عملية بيع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('loginNotValid', 'The login name is not valid.', 'اسم الدخول غير صحيح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('PasswordConfirmNotMatch', 'The password and its confirmation do not match.', 'كلمة المرور وتأكيدها غير متطابقين.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('doneSuccessfully', 'Done successfully.', 'تمت العملية بنجاح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerSalesStatement', 'Customer Sales Statement', 'كشف مبيعات العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerNotFound', 'The customer was not found.', 'العميل غير موجود.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerHasNoDeliveryAddress', 'The customer has no delivery address.', 'لا يوجد عنوان توصيل لهذا العميل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSupplyValid', 'Enter a valid', 'يجب إدخال قيمة صحيحة في');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notAllowedModifyCustomerDiscount', 'You are not allowed to change the customer discount.', 'غير مسموح لك بتعديل خصم العميل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notAllowedModifyDeliveryCharges', 'You are not allowed to change the delivery charges.', 'غير مسموح لك بتعديل رسوم التوصيل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerDiscountBeforeAndAfterViolation', 'Enter the minimum payment either before or after the discount, not both.', 'أدخل الحد الأدنى للسداد قبل الخصم أو بعد الخصم وليس الاثنين معا.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notAllowedToCheckInsuranceAndCashSales', 'A customer cannot be an insurance customer and be handled as cash sales at the same time.', 'لا يمكن أن يكون العميل عميل تأمين ويعامل كمبيعات نقدية في نفس الوقت.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashSalesMustPayFullAmount', 'A customer handled as cash sales must pay the full amount.', 'العميل الذي يعامل كمبيعات نقدية يجب أن يسدد المبلغ بالكامل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deleteConfirm', 'Delete?', 'هل تريد الحذف؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSelectSubCustomer', 'Select the sub-customer.', 'يجب اختيار العميل الفرعي.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notAllowedExceedBalancePaymentInSales', 'The payment may not be more than the balance of the sale.', 'غير مسموح بأن يزيد المدفوع عن المتبقي من الفاتورة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paymentsReport', 'Payments Report', 'تقرير المدفوعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('No', 'No.', 'رقم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Street', 'Street', 'شارع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Floor', 'Floor', 'الدور');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Appartment', 'Apartment', 'شقة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cardNotFound', 'The card was not found.', 'الكارت غير موجود.');

-- ---- code: cash
INSERT INTO Translations (Key, English, Arabic) VALUES ('credit', 'Credit', 'آجل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cash', 'Cash', 'نقدي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSelectBranch', 'Select a branch.', 'يجب اختيار الفرع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSetupBranchHQCashAccount', 'The head-office cash account of the branch must be set up.', 'يجب إعداد حساب خزينة المركز الرئيسي للفرع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noEntrySupplied', 'Nothing was entered.', 'لم يتم إدخال أي بيانات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exitWithoutSaving', 'Exit without saving?', 'هل تريد الخروج بدون حفظ؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Counted cash: ', 'Counted cash: ', 'النقدية المعدودة: ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expectedCash', 'Expected cash', 'النقدية المتوقعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('countedCash', 'Counted cash', 'النقدية المعدودة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('difference', 'Difference', 'الفرق');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Cashier Monitor', 'Cashier Monitor', 'متابعة الكاشير');
INSERT INTO Translations (Key, English, Arabic) VALUES ('checkEditBranchViolation', 'A cheque can only be edited in the branch that issued it.', 'لا يمكن تعديل الشيك إلا من الفرع الذي أصدره.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashFlowReport', 'Cash Flow', 'حركة الخزينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('spendingsReport', 'Expenses Report', 'تقرير المصروفات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paidByCards', 'Paid by cards', 'المدفوع بالكروت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('count', 'Count', 'العدد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('modifyCountedForbid', 'The counted cash of this shift cannot be changed.', 'لا يمكن تعديل النقدية المعدودة لهذه الوردية.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('newValue', 'New value:', 'القيمة الجديدة:');

-- ---- code: sales / POS
INSERT INTO Translations (Key, English, Arabic) VALUES ('theItem', 'The item', 'الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wasNotFoundInTheSentOrder', 'was not found in the order that was sent.', 'غير موجود في الطلب المرسل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wasOrderedButNotFound', 'was ordered but is not in the sale.', 'مطلوب في الطلب ولكنه غير موجود في الفاتورة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callcenterOrderTotalNotMatched', 'The sale total does not match the call-center order total.', 'إجمالي الفاتورة لا يطابق إجمالي طلب الكول سنتر.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exportingTicket', 'Sending the sale...', 'جاري إرسال الفاتورة...');
INSERT INTO Translations (Key, English, Arabic) VALUES ('itemNotFound', 'The item was not found.', 'الصنف غير موجود.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesMonitor', 'Sales Monitor', 'متابعة المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerSellingIsDisabled', 'Selling to this customer is stopped.', 'البيع لهذا العميل موقوف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesTicketLimitWarning', 'The sale is above the maximum allowed for this customer.', 'قيمة الفاتورة أكبر من الحد المسموح لهذا العميل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('creditLimitWarning', 'The customer credit limit is exceeded.', 'تم تجاوز حد الائتمان للعميل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('printReceiptConfirm', 'Print the receipt?', 'هل تريد طباعة الإيصال؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notAllowedDiscountNonCustomerSales', 'A discount is not allowed on sales without a customer.', 'غير مسموح بالخصم على مبيعات بدون عميل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('enterLineDiscount', 'Enter the item discount %:', 'أدخل نسبة خصم الصنف %:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesMaxDiscountExceeded', 'The maximum sales discount is exceeded.', 'تم تجاوز أقصى خصم مسموح على المبيعات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountItemMaximumDiscount', 'The maximum discount for this item is', 'أقصى خصم مسموح لهذا الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ticketSalesProfit', 'Sale profit', 'ربح الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesprice', 'Sales price', 'سعر البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('costprice', 'Cost price', 'سعر التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('profit', 'Profit', 'الربح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('itemSalesProfit', 'Item profit', 'ربح الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashOrDeliverySalesNotAllowedForCreditCustomer', 'Cash or delivery sales are not allowed for a credit customer.', 'غير مسموح بالبيع النقدي أو التوصيل لعميل آجل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exceedingAllowedDiscount', 'The discount is higher than allowed.', 'الخصم أكبر من المسموح.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('allowedDiscount', 'Allowed discount', 'الخصم المسموح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashSalesToCreditCustomerWarning', 'Warning: cash sale to a credit customer.', 'تنبيه: بيع نقدي لعميل آجل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSelectCustomer', 'Select a customer.', 'يجب اختيار العميل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('no.', 'No.', 'رقم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('street', 'Street', 'شارع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('floor', 'Floor', 'الدور');
INSERT INTO Translations (Key, English, Arabic) VALUES ('appartment', 'Apartment', 'شقة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('delivery', 'Delivery', 'توصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('notCreditCustomer', 'This is not a credit customer.', 'هذا العميل ليس عميل آجل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerNotBelongToThisBranch', 'This customer does not belong to this branch.', 'هذا العميل لا يتبع هذا الفرع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('savingReturnsIsNotAllowed', 'A return cannot be saved for later.', 'لا يمكن حفظ المرتجع لاستكماله لاحقا.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noSaveSalesForCreditCustomer', 'A credit customer sale cannot be saved for later.', 'لا يمكن حفظ فاتورة عميل آجل لاستكمالها لاحقا.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('permissionNeededToSaveSales', 'You do not have permission to save sales for later.', 'ليس لديك صلاحية حفظ الفواتير لاستكمالها لاحقا.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('permissionNeededToCancelSales', 'You do not have permission to cancel sales.', 'ليس لديك صلاحية إلغاء الفواتير.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('VoidSalesConfirm', 'Cancel this whole sale?', 'هل تريد إلغاء الفاتورة بالكامل؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('voidItemConfirm', 'Number of the line to delete:', 'رقم السطر المراد حذفه:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ExpirableOnePart', 'Only one expiry date of this item can be sold at a time.', 'لا يمكن بيع أكثر من تاريخ صلاحية لهذا الصنف في نفس السطر.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('disabledReturnsWarnning', 'Returns are not allowed for you.', 'غير مسموح لك بعمل مرتجع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('freezedItemWarning', 'Selling this item is stopped.', 'بيع هذا الصنف موقوف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expiryDateNotFound', 'The expiry date was not found.', 'تاريخ الصلاحية غير موجود.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('continueConfirmation', 'Do you want to continue?', 'هل تريد الاستمرار؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('OfferLastQntExceeded', 'The last quantity of the offer is exceeded; the offer discount was removed.', 'تم تجاوز الكمية المتبقية من العرض وتم إلغاء خصم العرض.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('sellingBelowCostWarnning', 'Warning: selling below cost.', 'تنبيه: البيع بأقل من سعر التكلفة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesNotFound', 'The sale was not found.', 'الفاتورة غير موجودة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('sureToFinalizeDeliverySales', 'Finish this delivery sale?', 'هل تريد إنهاء فاتورة التوصيل؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('pointsAvailable', 'Available points', 'النقاط المتاحة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('unclaimedVouchers', 'Unclaimed vouchers', 'قسائم لم تستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('currencyEquivalent', 'Equivalent in money', 'ما يعادلها نقدا');
INSERT INTO Translations (Key, English, Arabic) VALUES ('saveError', 'Error while saving', 'خطأ أثناء الحفظ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('collectedMustEqualToTotal', 'The collected amount must equal the total.', 'يجب أن يساوي المبلغ المحصل الإجمالي.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryChargeIsLessThanMinimumAllowed', 'The delivery charge is less than the minimum allowed:', 'رسوم التوصيل أقل من الحد الأدنى المسموح:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('integrity', 'Check', 'مراجعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ticketHasNoItems', 'The sale has no items.', 'الفاتورة لا تحتوي على أصناف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('showAll', 'Show all', 'عرض الكل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiptMarkedForSendWarnning', 'This receipt is already marked to be sent to the tax authority.', 'هذا الإيصال محدد بالفعل للإرسال إلى مصلحة الضرائب.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('returns', 'Returns', 'مرتجعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('returnFrom', 'Return of sale', 'مرتجع من فاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('posMonitorOptions', 'Sales Monitor Options', 'خيارات متابعة المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exit', 'Exit', 'خروج');
INSERT INTO Translations (Key, English, Arabic) VALUES ('permissionNeededToPrintReceiptAfter24H', 'You do not have permission to print a receipt older than 24 hours.', 'ليس لديك صلاحية طباعة إيصال مر عليه أكثر من 24 ساعة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('exceededSoldQuantity', 'The return is more than the sold quantity.', 'كمية المرتجع أكبر من الكمية المباعة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('posReturnFoundPreviousReturn', 'Already returned before: ', 'تم إرجاع كمية من قبل: ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('posReturnDiscountLessThanSold', 'The return discount is less than the discount of the sale.', 'خصم المرتجع أقل من خصم البيع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesWithOfferMustReturnFully', 'Items sold with an offer must be returned in full.', 'الأصناف المباعة بعرض يجب إرجاعها بالكامل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('allowedReturnPeriodExceeded', 'The allowed return period is over.', 'انتهت المدة المسموح فيها بالمرتجع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('supplySalesID', 'Enter the sale number:', 'أدخل رقم الفاتورة:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('sales', 'Sales', 'المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('homeDelivery', 'Home delivery', 'توصيل للمنازل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CallcenterDelivery', 'Call-center delivery', 'توصيل الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CreditInsurance', 'Insurance', 'تأمين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wholeSales', 'Wholesale', 'جملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesProfit', 'Sales Profit', 'أرباح المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesReport', 'Sales Report', 'تقرير المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Delivery Sales', 'Delivery Sales', 'مبيعات التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Credit Sales', 'Credit Sales', 'المبيعات الآجلة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Cash Sales', 'Cash Sales', 'المبيعات النقدية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('others', 'Others', 'أخرى');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountedSales', 'Discounted sales', 'مبيعات بخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('freshSales', 'Sales without discount', 'مبيعات بدون خصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountValue', 'Discount value', 'قيمة الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalValue', 'Total value', 'القيمة الإجمالية');

-- ---- code: receipts and invoices (print templates)
INSERT INTO Translations (Key, English, Arabic) VALUES ('sale', 'Sale', 'بيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('return', 'Return', 'مرتجع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('takeAway', 'Take away', 'تيك أواي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('dineIn', 'Dine in', 'صالة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('vat', 'VAT', 'ضريبة القيمة المضافة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paidByGiftPointsHeader', 'Paid by reward points', 'مدفوع بنقاط المكافآت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('scanElectronicReceipt', 'Scan for the electronic receipt', 'امسح الكود للإيصال الإلكتروني');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiveSecretKey', 'Receiving secret code', 'الرقم السري للاستلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('extraDiscount', 'Extra discount', 'خصم إضافي');

-- ---- code: wholesale
INSERT INTO Translations (Key, English, Arabic) VALUES ('errorSavingSales', 'The sale was not saved.', 'لم يتم حفظ الفاتورة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('printSalesInvoiceConfirm', 'Print the sales invoice?', 'هل تريد طباعة فاتورة البيع؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wholeSalesReceivedByRecipient', 'This invoice was already received by the branch and cannot be changed.', 'تم استلام هذه الفاتورة من الفرع ولا يمكن تعديلها.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('endUserSalesprice', 'Retail price', 'سعر القطاعي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wholeSalesPrice', 'Wholesale price', 'سعر الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('distributionPrice', 'Distribution price', 'سعر التوزيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('averageCostPlusProfit', 'Average cost plus profit', 'متوسط التكلفة مضافا إليه الربح');

-- ---- code: call center
INSERT INTO Translations (Key, English, Arabic) VALUES ('callcenterOrderCanceledOrTransfered', 'The call-center order was cancelled or moved to another branch', 'تم إلغاء طلب الكول سنتر أو تحويله لفرع آخر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('or', 'or', 'أو');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callCenterOrderNotify', 'Call-Center Orders', 'طلبات الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('collectFromBranch', 'Collect from branch', 'استلام من الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('refuseReason', 'Reason for refusing:', 'سبب الرفض:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchCollect', 'Collect from branch', 'استلام من الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cancelConfirm', 'Cancel this order?', 'هل تريد إلغاء هذا الطلب؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noDeliveryChargesWhenCollectFromBranch', 'No delivery charge when the customer collects from the branch.', 'لا توجد رسوم توصيل عند الاستلام من الفرع.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noItemsAdded', 'No items were added.', 'لم يتم إضافة أصناف.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callCenterSystem', 'Call Center', 'الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('areYouSureToChangeBranch', 'Change the branch of this order?', 'هل تريد تغيير فرع هذا الطلب؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('saveAndExit', 'Save and exit?', 'هل تريد الحفظ والخروج؟');

-- ---- code: general results
INSERT INTO Translations (Key, English, Arabic) VALUES ('success', 'Success', 'تم بنجاح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('error', 'Error', 'خطأ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('done', 'Done.', 'تم.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('loadingData', 'Loading data', 'جاري تحميل البيانات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noRecords', 'No records were found.', 'لا توجد بيانات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('errorSavingData', 'Error while saving the data.', 'حدث خطأ أثناء حفظ البيانات.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SavingFailed', 'Saving failed.', 'فشل الحفظ.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ConnectionFailed', 'Could not connect to the server.', 'تعذر الاتصال بالخادم.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userNotFound', 'The user was not found.', 'المستخدم غير موجود.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('wrongPassword', 'Wrong password.', 'كلمة المرور غير صحيحة.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('noOtherAdminsFound', 'At least one other administrator is needed.', 'يجب وجود مدير آخر على الأقل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deleteSelected', 'Delete the selected record?', 'هل تريد حذف السجل المحدد؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectedItemUsedCannotDelete', 'The selected item is in use and cannot be deleted.', 'العنصر المحدد مستخدم ولا يمكن حذفه.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('enterValue', 'Enter a value:', 'أدخل القيمة:');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSelectOneOperation', 'Select at least one operation.', 'يجب اختيار عملية واحدة على الأقل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSupplyAtLeastOneItem', 'Add at least one item.', 'يجب إضافة صنف واحد على الأقل.');

-- ---- code: settings
INSERT INTO Translations (Key, English, Arabic) VALUES ('Receipt Printer', 'Receipt Printer', 'طابعة الإيصالات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Labels Printer', 'Labels Printer', 'طابعة الملصقات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Reports Printer', 'Reports Printer', 'طابعة التقارير');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Country', 'Country', 'الدولة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TimeZone', 'Time Zone', 'المنطقة الزمنية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CasherDrwaer', 'Cash Drawer Port', 'منفذ درج النقدية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('defaultCurrency', 'Main Currency', 'العملة الأساسية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('taxAuthorityTokenNotFound', 'The tax authority signing token was not found.', 'لم يتم العثور على التوكن الخاص بالتوقيع الإلكتروني.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('changeCloudPasswordWarnning', 'All computers will need the new cloud password. Continue?', 'ستحتاج كل الأجهزة إلى كلمة المرور السحابية الجديدة. هل تريد الاستمرار؟');
INSERT INTO Translations (Key, English, Arabic) VALUES ('pleaseSupplyOperationPassword', 'Enter the operation password:', 'أدخل كلمة مرور العملية:');

-- ---- code: attendance
INSERT INTO Translations (Key, English, Arabic) VALUES ('attAlreadyClockedIn', 'Already clocked in.', 'تم تسجيل الحضور من قبل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('attAlreadyClockedOut', 'Already clocked out.', 'تم تسجيل الانصراف من قبل.');

-- ---- translated through a variable: messages of the data batches (IdeaBulkSql.LastErrorMessage), the Barracuda server and the code IdeaBrowserData compiles
INSERT INTO Translations (Key, English, Arabic) VALUES ('timeOut', 'The server did not answer in time.', 'لم يرد الخادم في الوقت المحدد.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('serverFunctionFailed', 'The server could not run the operation.', 'تعذر على الخادم تنفيذ العملية.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('barracudaRefused', 'The cloud server refused the request.', 'رفض الخادم السحابي الطلب.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('signInRefused', 'The cloud server refused the sign-in.', 'رفض الخادم السحابي تسجيل الدخول.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('registrationRefused', 'The cloud server refused the registration.', 'رفض الخادم السحابي التسجيل.');
INSERT INTO Translations (Key, English, Arabic) VALUES ('save', 'Save', 'حفظ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cannotSave', 'There is nothing to save.', 'لا توجد بيانات للحفظ.');

-- ---- translated through a variable: CustomerType (SalesMonitor, ElectronicReceiptWindow)
INSERT INTO Translations (Key, English, Arabic) VALUES ('Cash', 'Cash', 'نقدي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Credit', 'Credit', 'آجل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('HomeDelivery', 'Home delivery', 'توصيل للمنازل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('UncollectedSales', 'Uncollected', 'غير محصلة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SavedSales', 'Saved', 'محفوظة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CallcenterBranchCollect', 'Call-center, collect from branch', 'كول سنتر استلام من الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('DineIn', 'Dine in', 'صالة');

-- ---- translated through a variable: Notification.CallState (caller-ID popups, NoCallarData.ShowState)
INSERT INTO Translations (Key, English, Arabic) VALUES ('OutGoing', 'Outgoing call', 'مكالمة صادرة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InComing', 'Incoming call', 'مكالمة واردة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Answerd', 'Answered', 'تم الرد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('MissedCall', 'Missed call', 'مكالمة فائتة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('End', 'Ended', 'انتهت');

-- ---- translated through a variable: CallCenterOfficer.OrderStatusEnum
INSERT INTO Translations (Key, English, Arabic) VALUES ('newOrder', 'New order', 'طلب جديد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchReceivedOrder', 'Received by the branch', 'استلمه الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('preparingOrder', 'Being prepared', 'جاري التجهيز');
INSERT INTO Translations (Key, English, Arabic) VALUES ('delivering', 'On the way', 'جاري التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderDelivered', 'Delivered', 'تم التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderCancelled', 'Cancelled', 'ملغي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchRefusedOrder', 'Refused by the branch', 'رفضه الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('returned', 'Returned', 'مرتجع');

-- ---- translated through a variable: ProfitMethods (item card)
INSERT INTO Translations (Key, English, Arabic) VALUES ('averageCost', 'Average cost', 'متوسط التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastPurchaseCost', 'Last purchase cost', 'آخر سعر شراء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('percentageOfPrice', 'Percentage of the price', 'نسبة من السعر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('fixedValue', 'Fixed value', 'قيمة ثابتة');
-- the enum's other names for the same values (Enum.ToString may give either; the selector lists every name)
INSERT INTO Translations (Key, English, Arabic) VALUES ('percentageFromBasePrice', 'Percentage of the price', 'نسبة من السعر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('valueFromBasePrice', 'Fixed value', 'قيمة ثابتة');

-- ---- translated through a variable: month names (PurchasesVsSales, ProductConsumption translate CultureInfo month names)
INSERT INTO Translations (Key, English, Arabic) VALUES ('January', 'January', 'يناير');
INSERT INTO Translations (Key, English, Arabic) VALUES ('February', 'February', 'فبراير');
INSERT INTO Translations (Key, English, Arabic) VALUES ('March', 'March', 'مارس');
INSERT INTO Translations (Key, English, Arabic) VALUES ('April', 'April', 'أبريل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('May', 'May', 'مايو');
INSERT INTO Translations (Key, English, Arabic) VALUES ('June', 'June', 'يونيو');
INSERT INTO Translations (Key, English, Arabic) VALUES ('July', 'July', 'يوليو');
INSERT INTO Translations (Key, English, Arabic) VALUES ('August', 'August', 'أغسطس');
INSERT INTO Translations (Key, English, Arabic) VALUES ('September', 'September', 'سبتمبر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('October', 'October', 'أكتوبر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('November', 'November', 'نوفمبر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('December', 'December', 'ديسمبر');

-- ---- translated through a variable: ElectronicReceiptEGSendOptions list items (IdeaCheckedComboBox translates them)
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashSales', 'Cash sales', 'المبيعات النقدية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliverySales', 'Delivery sales', 'مبيعات التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('creditSales', 'Credit sales', 'المبيعات الآجلة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiptPrintedSales', 'Sales with a printed receipt', 'المبيعات المطبوع لها إيصال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('randomSalesSatisfyPurchasePercent', 'Random sales up to the purchases percentage', 'مبيعات عشوائية بنسبة المشتريات');

-- ---- translated through a variable: report titles (IdeaReport.ShowReport translates its title)
INSERT INTO Translations (Key, English, Arabic) VALUES ('DBIndexesUsage', 'Database Index Usage', 'استخدام فهارس قاعدة البيانات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callcenterReport', 'Call-Center Orders Report', 'تقرير طلبات الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('goodsMightGetExpiredReport', 'Goods Expected to Expire', 'أصناف متوقع انتهاء صلاحيتها');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Sales Profit Analysis ', 'Sales Profit Analysis', 'تحليل أرباح المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('تقرير مدفوعات', 'Payments Report', 'تقرير مدفوعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('تقرير المبيعات - بالأصناف - مجمعة للعميل ', 'Sales by Item for the Customer', 'تقرير المبيعات - بالأصناف - مجمعة للعميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('تقرير حضور الموظفين', 'Employee Attendance Report', 'تقرير حضور الموظفين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('صيدليه', 'Pharmacy', 'صيدلية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('قائمة بأصناف لها ارصدة سالبة', 'Items with Negative Stock', 'قائمة بأصناف لها ارصدة سالبة');

-- ---- translated through a variable: titles of selection windows (IdeaMessage.Selector translates its title)
INSERT INTO Translations (Key, English, Arabic) VALUES ('select', 'Select', 'اختيار');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customers', 'Customers', 'العملاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CreditCustomers', 'Credit Customers', 'عملاء الآجل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectExpenseAccount', 'Select the expense account', 'اختر حساب المصروف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('batchNumber', 'Batch number', 'رقم التشغيلة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Select Vendor', 'Select Supplier', 'اختر المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectTransfer', 'Select the transfer', 'اختر التحويل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Select Transction', 'Select the transfer', 'اختر التحويل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectOrder', 'Select the order', 'اختر الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Select From Cach', 'Select a saved draft', 'اختر من المسودات المحفوظة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectCustomer', 'Select the customer', 'اختر العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('parentCustomer', 'Main customer', 'العميل الرئيسي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectTable', 'Select the table', 'اختر الطاولة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Account', 'Account', 'الحساب');  -- also the caption of the account column of the supplier settlements
INSERT INTO Translations (Key, English, Arabic) VALUES ('Ingredient', 'Select the ingredient', 'اختر المكون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('selectTemplate', 'Select the print template', 'اختر نموذج الطباعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اختيار نوع الفاتوره', 'Select the invoice type', 'اختيار نوع الفاتوره');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اختيار نوع التسعير', 'Select the price list', 'اختيار نوع التسعير');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نتيجه البحث عن فواتير المشتريات', 'Purchase invoices found', 'نتيجه البحث عن فواتير المشتريات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نتيجه البحث عن العروض', 'Offers found', 'نتيجه البحث عن العروض');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نتيجه البحث عن مستند ', 'Documents found', 'نتيجه البحث عن مستند ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('masterLogin', 'Master account', 'الحساب الرئيسي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('chainMaster', 'Chain master', 'الفرع الرئيسي للسلسلة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tokenExpiryDate', 'Token expiry date', 'تاريخ انتهاء الرمز');
INSERT INTO Translations (Key, English, Arabic) VALUES ('claims', 'Licensed features', 'الخصائص المرخصة');

-- =====================================================================================
-- Captions the framework translates: every literal caption the code passes to a grid column, a selection
-- window or a report (LoaderTests.EveryTranslatedKeyHasBothTexts finds them). Hidden columns (width 0) too.
-- IdeaGrid._AddCheckBoxColumn (unlike IdeaGridEditable's) shows its caption untranslated; its captions have rows
-- all the same (ط and ن of ReorderResult are only such captions), as the test does not tell the grid kinds apart.
-- =====================================================================================

-- ---- grid column captions (IdeaGrid and IdeaGridEditable _AddColumn / _AddCalculatedColumn / _AddCheckBoxColumn translate their caption)
INSERT INTO Translations (Key, English, Arabic) VALUES ('account', 'Account', 'الحساب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('AccountID', 'Account ID', 'كود الحساب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('accountName', 'Account Name', 'اسم الحساب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('afterDiscount', 'After Discount', 'بعد الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Amount', 'Amount', 'المبلغ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('amount', 'Amount', 'المبلغ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('answerd', 'Answered', 'تم الرد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('AverageCost', 'Average Cost', 'متوسط التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Balance', 'Balance', 'الرصيد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Barcode', 'Barcode', 'الباركود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('batchNumbers', 'Batch Numbers', 'أرقام التشغيلات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('beneficiary', 'Beneficiary', 'المستفيد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Bonus', 'Bonus', 'البونص');
INSERT INTO Translations (Key, English, Arabic) VALUES ('bonus', 'Bonus', 'البونص');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Branch', 'Branch', 'الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branch', 'Branch', 'الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Branche', 'Branch', 'الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchGUID', 'Branch GUID', 'المعرف الفريد للفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('branchName', 'Branch', 'الفرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('caller', 'Caller', 'المتصل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cardnum', 'Card Number', 'رقم البطاقة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('categoryName', 'Category', 'المجموعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('checkNumber', 'Cheque Number', 'رقم الشيك');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cID', 'Cheque No.', 'رقم الشيك');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Code', 'Code', 'الكود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('code', 'Code', 'الكود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Container', 'Container', 'حاوية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Cost', 'Cost', 'التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Cost price', 'Cost Price', 'سعر التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CostPrice', 'Cost Price', 'سعر التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('costPrice', 'Cost Price', 'سعر التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CostPriceCopy', 'Original Cost Price', 'سعر التكلفة الأصلي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('costValue', 'Cost Value', 'قيمة التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('counted', 'Counted', 'المعدود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Countedqnt', 'Counted Quantity', 'الكمية المجرودة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customer', 'Customer', 'العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('CustomerID', 'Customer ID', 'كود العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerID', 'Customer ID', 'كود العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerName', 'Customer Name', 'اسم العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('customerType', 'Customer Type', 'نوع العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Date', 'Date', 'التاريخ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('date', 'Date', 'التاريخ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryBoy', 'Delivery Staff', 'مندوب التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryBoyID', 'Delivery Staff ID', 'كود مندوب التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryBoyName', 'Delivery Staff', 'مندوب التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryCharge', 'Delivery Charge', 'رسوم التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('description', 'Description', 'الوصف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('designs', 'Designs', 'التصميمات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discount', 'Discount', 'الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('DiscountOnItems', 'Discount on Items', 'الخصم على الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountOnItems', 'Discount on Items', 'الخصم على الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountPercent', 'Discount %', 'نسبة الخصم %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('dt', 'Expiry Month', 'شهر الصلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('duration', 'Duration', 'المدة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('EANBarCode', 'EAN Barcode', 'باركود EAN');
INSERT INTO Translations (Key, English, Arabic) VALUES ('elements', 'Elements', 'العناصر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('EmployeeAndUser', 'Employee / User', 'الموظف / المستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('employeeLastEdited', 'Last Edited by (Employee)', 'الموظف صاحب آخر تعديل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('endDate', 'End Date', 'تاريخ النهاية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('endTime', 'End Time', 'وقت النهاية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expected', 'Expected', 'المتوقع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expectedCardsCount', 'Expected Card Payments', 'عدد مدفوعات البطاقات المتوقع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expectedCardsValue', 'Expected Card Value', 'قيمة مدفوعات البطاقات المتوقعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expectedPay', 'Expected Payment', 'المبلغ المتوقع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expenseID', 'Expense ID', 'كود المصروف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expenseName', 'Expense', 'المصروف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Expirable', 'Has Expiry Date', 'له تاريخ صلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expirable', 'Has Expiry Date', 'له تاريخ صلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Expiry Date', 'Expiry Date', 'تاريخ الصلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('expiryDate', 'Expiry Date', 'تاريخ الصلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Extra %', 'Extra Discount %', 'خصم إضافي %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('extra%', 'Extra Discount %', 'خصم إضافي %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ExtraDiscount', 'Extra Discount', 'خصم إضافي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('fromBranchID', 'From Branch ID', 'كود الفرع المحول منه');
INSERT INTO Translations (Key, English, Arabic) VALUES ('FullQnt', 'Full Quantity', 'الكمية الكاملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('GainValue', 'Gain Value', 'قيمة المكسب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('GpcCode', 'GPC Code', 'كود GPC');
INSERT INTO Translations (Key, English, Arabic) VALUES ('GuarantyInfo', 'Guarantee Information', 'بيانات الضمان');
INSERT INTO Translations (Key, English, Arabic) VALUES ('GUID', 'GUID', 'المعرف الفريد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('guid', 'GUID', 'المعرف الفريد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('HasGuaranteeInformation', 'Has Guarantee Information', 'له بيانات ضمان');
INSERT INTO Translations (Key, English, Arabic) VALUES ('id', 'ID', 'الكود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('index', 'No.', 'الرقم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ingredientName', 'Ingredient', 'المكون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InHand', 'In Stock', 'الموجود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('IntID', 'Internal ID', 'الكود الداخلي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InvID', 'Invoice ID', 'كود الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invoiceCode', 'Invoice Code', 'كود الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invoiceDate', 'Invoice Date', 'تاريخ الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InvoiceMemo', 'Invoice Memo', 'ملاحظات الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InvoiceRef2', 'Invoice Reference 2', 'مرجع الفاتورة 2');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InvoiceRefrence', 'Invoice Reference', 'مرجع الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('IsVatEnabled', 'VAT Applies', 'خاضع للضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ItemCategory', 'Item Category', 'مجموعة الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ItemDescription', 'Item Description', 'وصف الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ItemID', 'Item ID', 'كود الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('itemID', 'Item ID', 'كود الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('itemId', 'Item ID', 'كود الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ItemMemo', 'Item Memo', 'ملاحظات الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ItemName', 'Item Name', 'اسم الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('key', 'Key', 'المفتاح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('keyExpiry', 'Key Expiry', 'انتهاء المفتاح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastPurchaseCostPercent', 'Last Purchase Cost Profit %', 'نسبة الربح على آخر سعر شراء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastVendor', 'Last Supplier', 'آخر مورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('line', 'Line', 'الخط');
INSERT INTO Translations (Key, English, Arabic) VALUES ('LineVat', 'Line VAT', 'ضريبة السطر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('LoadedID', 'Loaded ID', 'الكود المحمل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('loadedId', 'Loaded ID', 'الكود المحمل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('LoadedItemID', 'Loaded Item ID', 'كود الصنف المحمل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('LoadedPacks', 'Loaded Packs', 'العبوات المحملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Loadedreturn', 'Loaded Return', 'المرتجع المحمل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('LoadedreturnID', 'Loaded Return ID', 'كود المرتجع المحمل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('LoadedUnits', 'Loaded Units', 'الوحدات المحملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('M', 'Memo', 'ملاحظة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Memo', 'Memo', 'ملاحظات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('memo', 'Memo', 'ملاحظات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('moneyAccountName', 'Cash Account', 'حساب الخزينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('month', 'Month', 'الشهر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('MotalabtID', 'Claim ID', 'كود المطالبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('mustSend', 'Must Be Sent', 'يجب إرساله');
INSERT INTO Translations (Key, English, Arabic) VALUES ('officer', 'Officer', 'الموظف المسؤول');
INSERT INTO Translations (Key, English, Arabic) VALUES ('OP', 'Operation', 'العملية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('operation', 'Operation', 'العملية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderAge', 'Order Age', 'عمر الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderNumber', 'Order No.', 'رقم الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderStatus', 'Order Status', 'حالة الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderType', 'Order Type', 'نوع الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Packs', 'Packs', 'العبوات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('packs', 'Packs', 'العبوات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('packsAfter', 'Packs After', 'العبوات بعد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('packsBefore', 'Packs Before', 'العبوات قبل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paidByCustomer', 'Paid by Customer', 'المدفوع من العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('PartPrice', 'Unit Price', 'سعر الجزء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Parts', 'Units per Pack', 'عدد الأجزاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('parts', 'Units per Pack', 'عدد الأجزاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('PatchNumber', 'Batch Number', 'رقم التشغيلة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('PCode', 'Product Code', 'كود المنتج');
INSERT INTO Translations (Key, English, Arabic) VALUES ('PhoneNumber', 'Phone Number', 'رقم التليفون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('phoneNumber', 'Phone Number', 'رقم التليفون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('posItemsID', 'Sale Line ID', 'كود سطر البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Product Name', 'Product Name', 'اسم الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('puchaseReturnGuid', 'Purchase Return GUID', 'المعرف الفريد لمرتجع الشراء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Qnt', 'Quantity', 'الكمية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('qnt', 'Quantity', 'الكمية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('quantity', 'Quantity', 'الكمية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('rate', 'Rate', 'سعر الصرف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('remains', 'Remaining', 'المتبقي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('remark', 'Remark', 'ملاحظة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('rest', 'Remaining', 'الباقي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('rings', 'Rings', 'عدد الرنات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('S', 'S', 'ح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Sales Price', 'Sales Price', 'سعر البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SalesPrice', 'Sales Price', 'سعر البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SalesPriceCopy', 'Original Sales Price', 'سعر البيع الأصلي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SalesPriceWithVat', 'Sales Price with VAT', 'سعر البيع شامل الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesPriceWithVat', 'Sales Price with VAT', 'سعر البيع شامل الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SalesReturn', 'Returns', 'المرتجعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesType', 'Sales Type', 'نوع البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesValue', 'Sales Value', 'القيمة البيعية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SealsPricseAfterDiscount', 'Sales Price after Discount', 'سعر البيع بعد الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('sent', 'Sent', 'تم الإرسال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SerialData', 'Serial Data', 'بيانات السيريال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('SerialID', 'Serial ID', 'رقم السيريال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('service', 'Service', 'الخدمة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ServiceItem', 'Service Item', 'صنف خدمي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('soldBy', 'Sold by', 'البائع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('soldByAndDeliveryBoy', 'Sold by / Delivery Staff', 'البائع / مندوب التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('startDate', 'Start Date', 'تاريخ البداية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('startTime', 'Start Time', 'وقت البداية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Status', 'Status', 'الحالة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('status', 'Status', 'الحالة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('storeID', 'Store ID', 'كود المخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('storeId', 'Store ID', 'كود المخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('subTotal', 'Subtotal', 'الإجمالي قبل الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('sunbject', 'Subject', 'الموضوع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('supplier', 'Supplier', 'المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('supplierGUID', 'Supplier GUID', 'المعرف الفريد للمورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tax', 'Tax', 'الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ticketId', 'Sale ID', 'كود الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Time', 'Time', 'الوقت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('time', 'Time', 'الوقت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('timeStamp', 'Time Stamp', 'وقت التسجيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('toBranchID', 'To Branch ID', 'كود الفرع المحول إليه');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ToOrder', 'To Order', 'المطلوب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tot', 'Total', 'الإجمالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Total', 'Total', 'الإجمالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('total', 'Total', 'الإجمالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Total Cost', 'Total Cost', 'إجمالي التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalAndDiscount', 'Total / Discount', 'الإجمالي / الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TotalCost', 'Total Cost', 'إجمالي التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalCost', 'Total Cost', 'إجمالي التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalDiscount', 'Total Discount', 'إجمالي الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TotalNoDiscount', 'Total before Discount', 'الإجمالي قبل الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TotalPacks', 'Total Packs', 'إجمالي العبوات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TotalUnits', 'Total Units', 'إجمالي الوحدات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TotalVat', 'Total VAT', 'إجمالي الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferDate', 'Transfer Date', 'تاريخ التحويل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferID', 'Transfer ID', 'رقم التحويل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Type', 'Type', 'النوع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('type', 'Type', 'النوع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Units', 'Units', 'الوحدات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('units', 'Units', 'الوحدات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('unitsAfter', 'Units After', 'الوحدات بعد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('unitsBefore', 'Units Before', 'الوحدات قبل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userName', 'User Name', 'اسم المستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Value', 'Value', 'القيمة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Vat', 'VAT', 'الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('VatPercent', 'VAT %', 'نسبة الضريبة %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('vatPercent', 'VAT %', 'نسبة الضريبة %');
INSERT INTO Translations (Key, English, Arabic) VALUES ('VatValue', 'VAT Value', 'قيمة الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('vatValue', 'VAT Value', 'قيمة الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('VendorID', 'Supplier ID', 'كود المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('VendorName', 'Supplier', 'المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('WorkPacks', 'Stock Packs', 'العبوات بالمخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('WorkUnits', 'Stock Units', 'الوحدات بالمخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Workunits', 'Stock Units', 'الوحدات بالمخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('x', 'x', 'x');
INSERT INTO Translations (Key, English, Arabic) VALUES ('zEndTime', 'Shift End', 'نهاية الوردية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('zStartTime', 'Shift Start', 'بداية الوردية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ztime', 'Time', 'الوقت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اخر سعر تكلفه', 'Last Cost Price', 'آخر سعر تكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اخر سعر شراء', 'Last Purchase Price', 'آخر سعر شراء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اسم الصنف', 'Item Name', 'اسم الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اقل كميه', 'Minimum Quantity', 'أقل كمية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الاجزاء', 'Units', 'الأجزاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('التكلفه الجديده', 'New Cost', 'التكلفة الجديدة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('السعر', 'Price', 'السعر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('السعر بعد الخصم', 'Price after Discount', 'السعر بعد الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('القيمه البيعيه', 'Sales Value', 'القيمة البيعية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الكميه بعد', 'Quantity After', 'الكمية بعد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الكميه قبل', 'Quantity Before', 'الكمية قبل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الكود', 'Code', 'الكود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المتوسط', 'Average', 'المتوسط');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المخزن', 'Store', 'المخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المطلوب', 'To Order', 'المطلوب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الموجود', 'In Stock', 'الموجود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('سعر البيع', 'Sales Price', 'سعر البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('سعر البيع الجديد', 'New Sales Price', 'سعر البيع الجديد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('سعر البيع الحالى', 'Current Sales Price', 'سعر البيع الحالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ط', 'Ord', 'ط');
INSERT INTO Translations (Key, English, Arabic) VALUES ('كود', 'Code', 'كود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('كود الصنف', 'Item Code', 'كود الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ن', 'Rare', 'ن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نسبه الخصم', 'Discount %', 'نسبة الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نسبه الربح', 'Profit %', 'نسبة الربح');

-- ---- column captions of selection windows (IdeaMessage.Selector: SelectorWindow adds each caption as a grid column)
INSERT INTO Translations (Key, English, Arabic) VALUES ('COM', 'COM Port', 'منفذ COM');
INSERT INTO Translations (Key, English, Arabic) VALUES ('dateCreated', 'Date Created', 'تاريخ الإنشاء');
INSERT INTO Translations (Key, English, Arabic) VALUES ('district', 'District', 'الحي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('EndDate', 'End Date', 'تاريخ النهاية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('fromBranch', 'From Branch', 'من فرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('fromStore', 'From Store', 'من مخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InvoiceCode', 'Invoice Code', 'كود الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('InvoiceID', 'Invoice ID', 'رقم الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('n', 'No.', 'م');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Printer', 'Printer', 'الطابعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiveStatus', 'Receive Status', 'حالة الاستلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('StartDate', 'Start Date', 'تاريخ البداية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tableID', 'Table', 'الطاولة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('toBranch', 'To Branch', 'إلى فرع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('toStore', 'To Store', 'إلى مخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferCode', 'Transfer Code', 'كود التحويل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('transferId', 'Transfer ID', 'رقم التحويل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('UTC', 'UTC Offset', 'فرق التوقيت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Vendor', 'Supplier', 'المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Vendor Name', 'Supplier Name', 'اسم المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Zone', 'Time Zone', 'المنطقة الزمنية');

-- ---- report column captions (IdeaReport.ShowReport and ReportsFunctions.showReport: ReportWindow adds each caption, less its * and #, as a grid column)
INSERT INTO Translations (Key, English, Arabic) VALUES ('Account Name', 'Account Name', 'اسم الحساب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('accountCredit', 'Account Credit', 'رصيد الحساب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('allStoresStock', 'Stock in All Stores', 'رصيد كل المخازن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('attendanceTimeOut', 'Time Out', 'وقت الانصراف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('averageCostPercent', 'Average Cost Profit %', 'نسبة الربح على متوسط التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callcenterOfficer', 'Call-Center Officer', 'موظف الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashAccountName', 'Cash Account', 'حساب الخزينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('collected', 'Collected', 'تم التحصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('collectionEmployee', 'Collected by', 'موظف التحصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('columnName', 'Column', 'العمود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('connectionName', 'Connection', 'الاتصال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Counted', 'Counted', 'المعدود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('creditDebitCardName', 'Card', 'البطاقة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('currentStock', 'Current Stock', 'الرصيد الحالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('day', 'Day', 'اليوم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('department', 'Department', 'القسم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Difference', 'Difference', 'الفرق');
INSERT INTO Translations (Key, English, Arabic) VALUES ('discountOnTotal', 'Discount on Total', 'الخصم على الإجمالي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('eanBarcode', 'EAN Barcode', 'باركود EAN');
INSERT INTO Translations (Key, English, Arabic) VALUES ('employee', 'Employee', 'الموظف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Employee Name', 'Employee Name', 'اسم الموظف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('employeeName', 'Employee Name', 'اسم الموظف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('enableExpirationDate', 'Has Expiry Date', 'له تاريخ صلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('End Date', 'End Date', 'تاريخ النهاية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('End Time', 'End Time', 'وقت النهاية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Expected', 'Expected', 'المتوقع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Id', 'ID', 'الكود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('imported', 'Imported', 'مستورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Indebtedness', 'Indebtedness', 'المديونية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('indexName', 'Index', 'الفهرس');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invoiceId', 'Invoice ID', 'رقم الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('invoiceNumber', 'Invoice Number', 'رقم الفاتورة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('ip', 'IP Address', 'عنوان IP');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastCostPrice', 'Last Cost Price', 'آخر سعر تكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastEditDate', 'Last Edit Date', 'تاريخ آخر تعديل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastEditTime', 'Last Edit Time', 'وقت آخر تعديل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastOrderTime', 'Last Ordered', 'آخر طلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastSold', 'Last Sold', 'آخر بيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('lastSupplier', 'Last Supplier', 'آخر مورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('logicalExpiryDate', 'Logical Expiry Date', 'تاريخ الصلاحية المحسوب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('machine', 'Computer', 'الجهاز');
INSERT INTO Translations (Key, English, Arabic) VALUES ('nearestExpiryDate', 'Nearest Expiry Date', 'أقرب تاريخ صلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('netDiscount', 'Net Discount', 'صافي الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('newBalance', 'New Balance', 'الرصيد الجديد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('numberOfItems', 'Number of Items', 'عدد الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('offerName', 'Offer', 'العرض');
INSERT INTO Translations (Key, English, Arabic) VALUES ('operationID', 'Operation ID', 'رقم العملية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('orderChannel', 'Order Channel', 'قناة الطلب');
INSERT INTO Translations (Key, English, Arabic) VALUES ('overStock', 'Overstock', 'الزيادة في المخزون');
INSERT INTO Translations (Key, English, Arabic) VALUES ('overStockCostValue', 'Overstock Cost Value', 'قيمة تكلفة الزيادة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('overStockSalesValue', 'Overstock Sales Value', 'القيمة البيعية للزيادة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paid', 'Paid', 'المدفوع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paidByVouchers', 'Paid by Vouchers', 'المدفوع بالقسائم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paidInCash', 'Paid in Cash', 'المدفوع نقدا');
INSERT INTO Translations (Key, English, Arabic) VALUES ('printBarcode', 'Print Barcode', 'طباعة الباركود');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchaseFirstEntryBy', 'Entered by', 'أدخلها');
INSERT INTO Translations (Key, English, Arabic) VALUES ('purchaseLastEditBy', 'Last Edited by', 'آخر تعديل بواسطة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('receiptSent', 'Receipt Sent', 'تم إرسال الإيصال');
INSERT INTO Translations (Key, English, Arabic) VALUES ('returnEmployee', 'Return Employee', 'موظف المرتجع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesExpectations', 'Expected Sales', 'المبيعات المتوقعة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesID', 'Sale ID', 'كود البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesId', 'Sale ID', 'كود البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesPriceAfterDiscount', 'Sales Price after Discount', 'سعر البيع بعد الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Start Date', 'Start Date', 'تاريخ البداية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('Start Time', 'Start Time', 'وقت البداية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('store', 'Store', 'المخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('storeStock', 'Store Stock', 'رصيد المخزن');
INSERT INTO Translations (Key, English, Arabic) VALUES ('subCustomer', 'Sub-customer', 'العميل الفرعي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('sumAll', 'Total Usage', 'إجمالي الاستخدام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('supplierTotal', 'Supplier Total', 'إجمالي المورد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('tableName', 'Table', 'الجدول');
INSERT INTO Translations (Key, English, Arabic) VALUES ('timeIn', 'Time In', 'وقت الحضور');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalCostValue', 'Total Cost Value', 'إجمالي قيمة التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalCostWithVat', 'Total Cost with VAT', 'إجمالي التكلفة شامل الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalSalesNoVat', 'Total Sales without VAT', 'إجمالي البيع بدون ضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalSalesValue', 'Total Sales Value', 'إجمالي القيمة البيعية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalSalesValueWithVat', 'Total Sales with VAT', 'إجمالي البيع شامل الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalSalesVat', 'Sales VAT', 'ضريبة البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('totalWithVat', 'Total with VAT', 'الإجمالي شامل الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('unitCost', 'Unit Cost', 'تكلفة الوحدة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('unPaidTotal', 'Unpaid', 'غير المسدد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('useCostPrice', 'Use Cost Price', 'يستخدم سعر التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('user', 'User', 'المستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('User Name', 'User Name', 'اسم المستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userLastEdited', 'Last Edited by (User)', 'المستخدم صاحب آخر تعديل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userLookup', 'Lookups', 'عمليات الاستعلام');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userScan', 'Scans', 'عمليات المسح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userSeek', 'Seeks', 'عمليات البحث');
INSERT INTO Translations (Key, English, Arabic) VALUES ('userUpdates', 'Updates', 'عمليات التحديث');
INSERT INTO Translations (Key, English, Arabic) VALUES ('vatEnabled', 'VAT Applies', 'خاضع للضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('vatTotal', 'VAT Total', 'إجمالي الضريبة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('version', 'Version', 'الإصدار');
INSERT INTO Translations (Key, English, Arabic) VALUES ('اسم العميل', 'Customer Name', 'اسم العميل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الباقى', 'Remaining', 'الباقي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('التاريخ', 'Date', 'التاريخ');
INSERT INTO Translations (Key, English, Arabic) VALUES ('التكلفة', 'Cost', 'التكلفة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الخصم', 'Discount', 'الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الربحية', 'Profit', 'الربحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الشركة المصنعة / الموزع الاساسى', 'Manufacturer / Main Distributor', 'الشركة المصنعة / الموزع الأساسي');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الصنف', 'Item', 'الصنف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('العبوات', 'Packs', 'العبوات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('العملية', 'Operation', 'العملية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الفئة', 'Category', 'الفئة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('القيمة', 'Value', 'القيمة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('القيمة البيعية', 'Sales Value', 'القيمة البيعية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('القيمة بدون خصم', 'Value before Discount', 'القيمة بدون خصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('القيمة بعد الخصم', 'Value after Discount', 'القيمة بعد الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الكمية', 'Quantity', 'الكمية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المجموع', 'Total', 'المجموع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المدفوع', 'Paid', 'المدفوع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المدينة', 'City', 'المدينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المستخدم', 'User', 'المستخدم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المكسب المتوقع', 'Expected Profit', 'المكسب المتوقع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المنتسب 1', 'Affiliate 1', 'المنتسب 1');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المنتسب 2', 'Affiliate 2', 'المنتسب 2');
INSERT INTO Translations (Key, English, Arabic) VALUES ('المنطقة', 'Area', 'المنطقة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الوحدات', 'Units', 'الوحدات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الوقت', 'Time', 'الوقت');
INSERT INTO Translations (Key, English, Arabic) VALUES ('الوقت بالدقائق لانهاء العملية', 'Minutes to Complete', 'الوقت بالدقائق لإنهاء العملية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('بواسطة', 'By', 'بواسطة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('تاريخ البيع', 'Sale Date', 'تاريخ البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('تاريخ الصلاحية', 'Expiry Date', 'تاريخ الصلاحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('تكلفة الأصناف', 'Cost of Items', 'تكلفة الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('حالة السداد', 'Payment Status', 'حالة السداد');
INSERT INTO Translations (Key, English, Arabic) VALUES ('كود البيع', 'Sale ID', 'كود البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('مندوب البيع', 'Sales Rep', 'مندوب البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نسبة الخصم', 'Discount %', 'نسبة الخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نسبة الربح', 'Profit %', 'نسبة الربح');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نسبة الربحية', 'Profit %', 'نسبة الربحية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('نوعية البيع', 'Sales Type', 'نوعية البيع');

-- ---- pickers: titles of the CashAccounts ... Items browsers and the CreditDebitCards column titles
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashAccounts', 'Cash Accounts', 'حسابات الخزينة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('paymentMethods', 'Payment Methods', 'طرق الدفع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesDelegates', 'Sales Delegates', 'مندوبو المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('creditDebitCards', 'Credit and Debit Cards', 'بطاقات الائتمان والخصم');
INSERT INTO Translations (Key, English, Arabic) VALUES ('deliveryCharges', 'Delivery Charges', 'رسوم التوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesChannels', 'Sales Channels', 'قنوات البيع');
INSERT INTO Translations (Key, English, Arabic) VALUES ('items', 'Items', 'الأصناف');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TransactionFees', 'Transaction Fees', 'رسوم العملية');
INSERT INTO Translations (Key, English, Arabic) VALUES ('TransactionInterest', 'Transaction Interest %', 'نسبة فائدة العملية');

-- ---- menu name of the cash menu's code item cashOthersDeposit
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashOthersDeposit', 'Owner Deposits', 'تمويل من صاحب المنشأة');

-- ---- SalesCalendar sales-type and display-type choices
INSERT INTO Translations (Key, English, Arabic) VALUES ('allSales', 'All sales', 'كل المبيعات');
INSERT INTO Translations (Key, English, Arabic) VALUES ('insuranceSales', 'Insurance sales', 'مبيعات التأمين');
INSERT INTO Translations (Key, English, Arabic) VALUES ('callCenterSales', 'Call-center sales', 'مبيعات الكول سنتر');
INSERT INTO Translations (Key, English, Arabic) VALUES ('cashAndDeliverySales', 'Cash and delivery sales', 'المبيعات النقدية والتوصيل');
INSERT INTO Translations (Key, English, Arabic) VALUES ('nonWholesaleSales', 'Sales without wholesale', 'المبيعات بدون الجملة');
INSERT INTO Translations (Key, English, Arabic) VALUES ('salesCount', 'Number of sales', 'عدد الفواتير');

COMMIT;
