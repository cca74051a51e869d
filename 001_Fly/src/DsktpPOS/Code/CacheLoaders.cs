/*
 * Keeps a table of named SQL select statements and uses it to build, save, refresh and reload
 * locally cached data tables. Init must run first, because every other method looks identifiers up
 * in CacheIdentifiers. The refresh methods hand each known query to an IdeaBulkSql batch or to
 * ServerCache, which writes <identifier>.cache and <identifier>.date files into
 * IdeaSettings.CacheFolder. Unknown identifiers have those files deleted instead. WatchCacheChange
 * watches the folder for writes to .cache files and queues each file's identifier. A background
 * loop then reloads the matching table into ItemsLoader or Settings and refreshes open windows on
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
	/// <summary>
	/// Static holder for the query table, the reload queue and the shared load flag; every member
	/// is shared across the UI thread, watcher events and the background reload task.
	/// </summary>
	public static class CacheHandler
	{
		//this selections of bulk will be dispatched to be executed on server
		//then get from the cloud to a datatable that will be stored to a json file
		//and returned stored in its list in the calling function
		#region Vars

		public static Dictionary<string, string> CacheIdentifiers = new Dictionary<string, string>();

		/// <summary>
		/// Holds the success result of the most recent IdeaBuf.GetDataTableFromCache call in the
		/// reload loop; each switch case overwrites it before reading it.
		/// </summary>
		private static bool isok;

        #endregion Vars
        /// <summary>
        /// Consumer loop that never returns: it takes identifiers from the queue one at a time and
        /// runs the action on each, so reloads happen one after another on a single thread.
        /// </summary>
        private static void UpdateBuf(IdeaQueue<string> que, Action<string> action)
        {
                // Reused for every dequeue; the out call replaces it each pass.
                string identifier = default;
                // The loop has no exit, so whatever thread runs it stays busy for the life of the
                // process.
                while (true)
                {
                        // When nothing is dequeued the loop simply tries again rather than running
                        // the action with a stale identifier.
                        if (!que.TryDequeue(out identifier, -1)) continue;
                        // Any exception from one reload is swallowed, so a bad or half-written
                        // cache file cannot stop later reloads.
                        try
                        {
                                action(identifier);
                        }
                        catch { }
                }
        }
        /// <summary>
        /// Queue shared by the watcher's Changed handler, which enqueues file names, and the
        /// UpdateBuf loop, which dequeues them.
        /// </summary>
        private static IdeaQueue<string> que = new IdeaQueue<string>(-1);

		/// <summary>
		/// Fills CacheIdentifiers; Dictionary.Add throws ArgumentException on a duplicate key, so a
		/// second call fails on "itemsLoader" and adds nothing more.
		/// </summary>
		public static void Init()
		{
                // The chain of right joins keeps every Items row even when it has no ItemsWork,
                // supplier, category or department row; those joined columns then come back NULL.
                // SalesPrice prefers the branch price, and plain SalesPrice is also returned as
                // ChainSalesPrice.
                CacheIdentifiers.Add("itemsLoader", "Select Items.Id, Items.Name, Isnull(BranchSalesPrice, SalesPrice) SalesPrice" +
                        ", dbo.GetItemCost(Items.Id) AverageCost" +
                        ", Isnull(VariableSalesPrice, 0) VariableSalesPrice, Parts, Expiry Expirable" +
                        ", Barcode, IsVatEnabled, ContainerItem, ContentItem, ItemsWork.CostPrice, Discount1, Discount2, ExtraDiscount" +
                        ", form_id, Categories.Name CategoryName, LastVendor, ServiceItem, ShowInStock, tax, trade_discount, vendor_id" +
                        ", Suppliers.Name VendorName, xMemo, Isnull(HasSerialNumber, 0) HasSerialNumber" +
                        ", Isnull(HasGuarantyInfo, 0) HasGuarantyInfo, GuarantyInfo, Items.Taxable, Archived, ProfitMethod" +
                        ", Isnull(ProfitMethodValue, 0) ProfitMethodValue, ItemsWork.LastPurchaseCost LastPurchaseCost" +
                        ", MainCategoryID, Departments.Name MainCategoryName, DESCRIPTION, IsMedicine, IsImported, items.IsActive, IsImported" +
                        ", DisableSalesReturns, Salesprice ChainSalesPrice, ETaxBrickCode, ETAXCode, Isnull(FreezedItem, 0) FreezedItem, ReceiptAlternativeName" +
                        ", MaximumAllowedDiscount" +
                        " From ItemsWork With (NOLOCK)" +
                        " Right Join (Departments With (NOLOCK) RIGHT JOIN (Categories With (NOLOCK)" +
                        " Right JOIN (Suppliers With (NOLOCK) Right JOIN Items With (NOLOCK) ON Suppliers.Id=Items.vendor_id) ON Categories.id = Items.form_id) ON Departments.id=Items.MainCategoryID) On ItemsWork.ItemID=Items.ID");

                // Alternative barcodes: each row links a reference string to an item ID.
                CacheIdentifiers.Add("internationalBarcodeLoader", "SELECT Id, ItemID, Ref FROM CrossRefrences With (NOLOCK)");
                // Stock rows by expiry. exp_date is formatted through IdeaAdo.FormatSelectDateTime
                // and aliased ExpiryDate, with the earliest expiry first. UpdateWorkLoader writes
                // the same column names into ItemsLoader.work, so both places must stay in step.
                CacheIdentifiers.Add("workLoader", "Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd)
                        + " ExpiryDate, StoreID, BatchNumbers from Work With (NOLOCK) Order By Exp_date ASC");

                // Supplier list without a filter, so inactive suppliers are included and carry
                // their IsActive value.
                CacheIdentifiers.Add("suppliersLoader", "Select ShortName, Name, Id, IsActive, Credit, GUID, EnablePurchasing From Suppliers With (NOLOCK)"); // suppliers

                // Takes every Telephones column, so the cached table's shape follows the database
                // table.
                CacheIdentifiers.Add("telephonesLoader", "Select * from Telephones"); // Telephones
                // Restricted to BranchIdentity.ID=1. The reload code reads this row by position: 0
                // BranchID, 2 BranchName, 3 UserLogin, 5 GUID and 6 DatabaseName. Reordering these
                // columns would fill the wrong BranchesClass fields.
                CacheIdentifiers.Add("branchIdentity", "Select BranchID, BranchIdentity.ID, Branches.BranchName, UserLogin, Branches.ID, GUID, DatabaseName, AllowedSuppliersIDs, DefaultDeliveryChargeID From BranchIdentity With (NOLOCK) Inner Join Branches With (NOLOCK) On BranchID=Branches.ID Where BranchIdentity.ID=1");
                // Dosing names with their IDs.
                CacheIdentifiers.Add("dosingloader", "Select Name, ID From Dosing With (NOLOCK)");
                // Only the VAT type with ID 1 is cached.
                CacheIdentifiers.Add("vatTypes", "Select VatName, VatPercent, OnPurchases, OnSales, ID, VatRegistrationNumber From VatTypes With (NOLOCK) Where ID=1"); // vat
                // FullAddress is assembled in SQL from address columns joined by the translated
                // labels for "No", "Street", "Floor" and "Appartment". Translate runs when Init
                // executes, so the labels are fixed in the language active at that moment. The
                // filter IsCustomer Is Null separates these cards from the wholesale customers
                // cached next.
                CacheIdentifiers.Add("cardsLoader", "SELECT '" + "No".Translate() + " ' + BuildingNum + ', " + "Street".Translate() + " ' + StreetName + ' [ ' + District + ' ] " + "Floor".Translate() + " ' + Floor + ', " + "Appartment".Translate() + " ' + Appartment FullAddress, AddressDetails, Appartment, BasicSalary, BirthDate, BuildingNum, CallerType, City, Credit, CreditAddOnFees, CreditConditions, CreditLimit, CreditMaximumTicketVolume, CreditPercentToPayAfterDiscount, CreditPercentToPayBeforeDiscount, DiscountRule, DistributionRepID, District, EmploymentStatus, Extra_Charge, Extra_Discount, FiringDate, Floor, Id, IDCard, InsuranceNo, IsCreditCustomer, IsCustomer, IsDeliveryBoy, IsDistributorRep, IsEmployee, IsHDCustomer, IsSalesRep, IsVendor, IsWaiter, JoiningDate, LastCallingDate, LastOrderDate, LastOrderValue, LineDiscount, Married, MayHaveSub, MethodOfPaymentID, Name, NameOnCheck, PricingID, SalesRepID, ShortName, StreetName, Title, PinNumber, IsCashCustomer, IsActive, IsPatient, Nationality, Taxable, Email, StartingTime, WorkingHours, WeeklyVacation, LastDeliveryTime , CreditPercentToPayIsVariable, AttachedBranchID, TaxRegistrationNumber FROM Cards With (NOLOCK) Where IsCustomer Is Null");
                // Cards marked IsCustomer=1. These are the complement of cardsLoader's IsCustomer
                // Is Null filter; cards with any other IsCustomer value fall into neither cache.
                CacheIdentifiers.Add("customersWholeSales", "SELECT Name, ID, AddressDetails, City, Credit, DistributionRepID, District, Extra_Charge, Extra_Discount, CreditAddOnFees, IsCustomer, LineDiscount, MethodOfPaymentID, PricingID, SalesRepID, IsActive, IsPatient, Taxable, AttachedBranchID, TaxRegistrationNumber FROM Cards With (NOLOCK) Where IsCustomer=1");
                // Single settings row with id=1. The reload code passes only Rows[0] to
                // ItemsLoader.LoadSettings.
                CacheIdentifiers.Add("settings", "Select FirmName, TaxRegistrationNumber, TaxActivityCode, FirmTel, TimeZone, Country, MainCurrencyID, OpenHour, CloseHour, ID, SalesTaxPercent, MaximumDiscount" +
		                ", CanSellBelowCost, VariableSalespriceAllProducts, AllowedCashDiscount, AllowedCreditDiscount" +
		                ", AllowedDeliveryDiscount, SalesTotalRounding, DeliveryCharge, DeliveryChargeEnableVat" +
		                ", WholesalesAverageCostPlusProfitPercent, EnableRewardTracking, RewardRedemptionPercentRate" +
		                ", RewardExpirationInMonthes, PurchaseMinimum, RewardBlockDays, RewardsEnableForNewCustomers" +
		                ", ShiftCloseShowDifference, ShiftClosePrintReport, GlnID, GlnLogin, GlnPassword, RSDIsEnabled" +
		                ", SeparateCashier, UsePinNumberInSales, StoreTransferOnTwoSteps, BatchNumberEnabled" +
		                ", ClientID, ClientSecret1, ClientSecret2, TokenPin, TokenType, DocumentVersion, ProductionEnvironment" +
		                ", ReceiptPosSerial, TokenSubType, ReceiptSerialNumber, ReceiptClientID, ReceiptClientSecret" +
		                ", FirmBuilding, FirmStreet, FirmDistrict, FirmCity, FirmPostalCode" +
		                ", EReceiptForCashSales, EReceiptForDeliverySales, EReceiptForCreditSales, EReceiptForInsuranceSales" +
		                ", ReceiptBranchID, MustSelectCustomersInSales, PreferPosCardsSalesEnd, ReceiptUseEANBarcode" +
		                ", UsePinInSalesCashCollection, ReceiptPrintDiscountOnItemsNonInsuranceSales, CafeFlySettings" +
		                " From Settings With (NOLOCK) Where id=1"); // settings

                // Only the currency with id 1.
                CacheIdentifiers.Add("defultCurrency", "select CurrencyName, Symbol, Name, fraction, ID from Currencies With (NOLOCK) where id = 1"); //  defaultCurrency

                // All currencies, including CurrentRate, which the single default-currency query
                // above does not select.
                CacheIdentifiers.Add("currencies", "select ID, CurrencyName, Symbol, Name, fraction, CurrentRate from Currencies With (NOLOCK)"); //  currencies

                // Employee ID, name and PinNumber only.
                CacheIdentifiers.Add("empData", "select ID, Name, PinNumber from Employees With (NOLOCK)"); // EmpData (employees)

                // The right join keeps active branches that have no headquarter money account,
                // leaving that name NULL. Rows are newest ID first. The reload code reads columns
                // 0 to 6 by position (name, login, ID, GUID, database, account ID, account name),
                // so their order must not change.
                CacheIdentifiers.Add("branchesLoader", "Select BranchName, UserLogin, Branches.ID, Branches.GUID, DatabaseName, headQuarterMoneyAccountID" +
		                ", CashAccounts.Name headQuarterMoneyAccountName, AllowedSuppliersIDs, DefaultDeliveryChargeID" +
		                " From CashAccounts With (NOLOCK) Right Join Branches With (NOLOCK)" +
		                " ON CashAccounts.ID=Branches.headQuarterMoneyAccountID Where Branches.IsActive=1 Order By Branches.ID DESC");

                // A NULL DateFrom becomes one day before query time and a NULL DateTo becomes one
                // year after it, both as 'yyyy/MM/dd HH:mm:ss' text. For example, an offer with no
                // end date, loaded on some day, is treated as ending a year from that load. Rows
                // are ordered by Tarteeb, then ID.
                CacheIdentifiers.Add("OffersLoader", "SELECT ID, OfferName, format(Isnull(DateFrom, dateadd(Day, -1, Getdate())), 'yyyy/MM/dd HH:mm:ss') DateFrom, Format(IsNull(DateTo, dateadd(Year, 1, Getdate())), 'yyyy/MM/dd HH:mm:ss') DateTo" +
		                ", Branches, OfferScope, ScopeID, DiscountType, OfferDiscountPercent, OfferMinimumQuantity" +
		                ", LastPiecesCount, Tarteeb, ActiveTillStockLast, IsActive FROM Offers With (NOLOCK) Order By Tarteeb ASC, ID ASC"); // Items offers

                // All stores, including hidden and inactive ones, with their flags.
                CacheIdentifiers.Add("stores", "Select Name, ID, Hidden, IsActive From Stores With (NOLOCK)"); // Stores

                // Keeps tickets started within the last day, plus tickets started 1 to 14 days ago
                // whose OrderStatus is not 4. A ticket started three days ago with status 4 is
                // dropped; the same ticket with status 2 is kept. The right join to ParentCustomer
                // keeps customers without a parent.
                CacheIdentifiers.Add("callCenterLoader", "Select CallCenterTickets.Id, CustomerID, Customers.Name CustomerName" +
		                ", CallCenterTickets.ID OrderNumber, TicketCreationUserID, TicketLastEditUserID, OfficerID" +
		                ", CustomerCollectFromBranch, DeliveryBranchID, SubTotal" +
		                ", CallCenterTickets.DiscountPercent Discount, DeliveryCharges, VatValue" +
		                ", Total, " + IdeaAdo.FormatSelectDateTime("DateStarted", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " DateStarted" +
		                ", " + IdeaAdo.FormatSelectDateTime("DateEnded", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " DateEnded" +
		                ", OrderStatus, Memo, RefuseReason, ParentCustomer.Name ParentCustomerName From Customers ParentCustomer"
		                + " Right Join (Customers" +
		                " Inner Join CallCenterTickets With (NOLOCK) On Customers.Id=CallCenterTickets.CustomerID) ON ParentCustomer.ID=ParentCustomerID" +
		                " Where (DateStarted > DATEADD(day, -1, GETDATE()))" +
		                " OR (DateStarted BETWEEN DATEADD(day, -14, GETDATE()) AND DATEADD(day, -1, GETDATE()) AND OrderStatus NOT IN (4))" +
		                " Order By CallCenterTickets.Id Desc"); // load calls for call center officer if its on

                // Only active customers. Guid is selected as the constant '' for every row rather
                // than read from a column.
                CacheIdentifiers.Add("customersLoader", "Select Id, '' Guid, Name, Discount, IsLoyalityEnabled," +
		                " Login, Password, Email, IsDeliveryCustomer, IsCreditCustomer, IsInsurance, IsWebCustomer" +
		                ", IsActive, MayHaveSub, Credit, CreditAddOnFees, CreditConditions, CreditLimit" +
		                ", CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, CreditPercentToPayAfterDiscount" +
		                ", BranchID, LocalLineDiscount, ImportedLineDiscount, IsVatEnabled, Title, DisableSelling, TaxRegistrationNumber" +
		                ", CanExceedDiscount, OffersEnabled, CanExceedBalancePaymentInSales" +
		                ", HandleSalesAsCash, OnlyUseInOwnerBranch From Customers With (NOLOCK) Where IsActive=1"); // customers data

                // Phone numbers keyed by CustomerID; one customer can have several rows.
                CacheIdentifiers.Add("customersTelephonesLoader", "Select Tel, CustomerID, Id From CustomersTelephones With (NOLOCK)"); // CustomersTelephonesLoader

                // A NULL DeliveryChargeID is returned as 1.
                CacheIdentifiers.Add("customersAddressesLoader", "Select Id, CustomerID, Building, Street, District, Floor, Appartment" +
		                ", ExtraAddressInformation, City, PreferedBranchID, Isnull(DeliveryChargeID, 1) DeliveryChargeID From CustomersAddresses With (NOLOCK)"); // customersAddressesLoader 

                // Active cards only. The inner join drops cards whose AccountID matches no cash
                // account.
                CacheIdentifiers.Add("CreditCards", "Select CreditDebitCards.ID, CreditDebitCards.Name, AccountID, CashAccounts.Name AccountName, TransactionFees, TransactionInterest" +
		                " From CashAccounts With (NOLOCK) Inner Join CreditDebitCards" +
		                " With (NOLOCK) On CashAccounts.ID=CreditDebitCards.AccountID Where CreditDebitCards.IsActive=1"); // Credit/Debit cards information for payment

                // User rights by ID, including the Passwd and HashedPassword columns.
                CacheIdentifiers.Add("UsersLoader", "Select ID, Login, Admin, Passwd, HashedPassword, CanChangeItem, CanSellCash" +
                        ", CanSellCredit, CanSellHD, CanEditPurchases, CanSaveSales, CanCancelSales, CanEditWholeSales" +
                        ", CanShowItemsCost, CanShowMoneyMoves, CanShowAccountsMoves, CanSellZeroStockItems" +
                        ", CanSellMultipleExpiries, CanModifyStockCountTotal, SalesMonitorTotalsAreVisible" +
                        ", CanPrintSalesReceiptAfter24Hours, CanGiveDiscountForNonCustomerSales, CanDispatchZeroStockItemsNonSales" +
                        ", CanModifyCustomerDiscounts, CanModifyDeliveryCharges, CanAcceptSalesReturnsOlderThanAcceptedRange, IsActive" +
                        " From Users With (NOLOCK) Order By ID ASC"); // UserLoader

                // Same as UsersLoader except that the Passwd column is left out.
                CacheIdentifiers.Add("UsersLoader2", "Select ID, Login, Admin, HashedPassword, CanChangeItem, CanSellCash" +
                        ", CanSellCredit, CanSellHD, CanEditPurchases, CanSaveSales, CanCancelSales, CanEditWholeSales" +
                        ", CanShowItemsCost, CanShowMoneyMoves, CanShowAccountsMoves, CanSellZeroStockItems" +
                        ", CanSellMultipleExpiries, CanModifyStockCountTotal, SalesMonitorTotalsAreVisible" +
                        ", CanPrintSalesReceiptAfter24Hours, CanGiveDiscountForNonCustomerSales, CanDispatchZeroStockItemsNonSales" +
                        ", CanModifyCustomerDiscounts, CanModifyDeliveryCharges, CanAcceptSalesReturnsOlderThanAcceptedRange, IsActive" +
                        " From Users With (NOLOCK) Order By ID ASC"); // UserLoader

                // Per-user menu permissions: one row per menu item and user pair with its
                // IsEnabled flag.
                CacheIdentifiers.Add("UsersMenusLoader", "SELECT MenuItemID, UserID, IsEnabled, ID FROM UsersAllowence With (NOLOCK)"); // UsersMenusLoader

                // Recipe lines linking a master item to each ingredient item with pack and unit
                // quantities.
                CacheIdentifiers.Add("Recipes", "SELECT ID, MasterItemID, IngredientItemID, Packs, Units FROM Recipes With (NOLOCK)"); // RecipesLoader

                // Single global settings row with ID 1. Columns ending in 1 are renamed without
                // the suffix, and Rows[0] is what ItemsLoader.LoadSettingsGlobal receives.
                CacheIdentifiers.Add("settingsGlobal", "Select DeliveryCharges1 DeliveryCharges, SalesChannels1 SalesChannels, RoboostAPIKey, RoboostAPIURL" +
		                ", AcceptSalesReturnDuration, SalesReturnsReasons1 SalesReturnsReasons, ID" +
		                " From SettingsGlobal With (NOLOCK) Where ID=1");
	        }

		/// <summary>
		/// Merges changed stock rows into the in-memory ItemsLoader.work table by id. Matching rows
		/// are overwritten and unknown ids are appended. The products window is then reloaded if it
		/// is open.
		/// </summary>
		public static void UpdateWorkLoader(DataTable newUpdates)
		{
			// An empty update returns before taking the lock or touching the UI.
			if (newUpdates.Rows.Count == 0) return;

                // ItemsLoader.work is only modified while IdeaBulkSql.locker is held; the UI
                // refresh below runs after the lock is released.
                lock (IdeaBulkSql.locker)
                {
                        // Incoming rows are applied in order, so a later row with the same id
                        // overwrites an earlier one.
                        foreach (DataRow row in newUpdates.Rows)
                        {
                                // The check is on the incoming table, so it is the same for every
                                // row. If that table has no ID column, every row is skipped, but
                                // AcceptChanges and the window refresh still run.
                                if (row.Table.Columns.Contains("ID"))
                                {
                                        // Builds a filter such as "ID=42" for an incoming id of
                                        // 42. FirstOrDefault gives null when no row matches, which
                                        // leads to the insert branch.
                                        DataRow rowDB = ItemsLoader.work.Select(string.Format("ID={0}", row["id"])).FirstOrDefault();
                                        if (rowDB != null)
                                        {
                                                rowDB["item_id"] = row["item_id"];
                                                rowDB["packs"] = row["packs"];
                                                rowDB["units"] = row["units"];
                                                rowDB["ExpiryDate"] = row["ExpiryDate"];
                                                rowDB["StoreID"] = row["StoreID"];
                                                // BatchNumbers is copied only when the incoming
                                                // table carries it; otherwise the cached value is
                                                // kept.
                                                if (row.Table.Columns.Contains("BatchNumbers")) rowDB["BatchNumbers"] = row["BatchNumbers"];
                                        }
                                        else
                                        {
                                                // New rows get only these columns; any other column
                                                // in ItemsLoader.work keeps its default.
                                                DataRow row2 = ItemsLoader.work.NewRow();
                                                row2["id"] = row["id"];
                                                row2["item_id"] = row["item_id"];
                                                row2["packs"] = row["packs"];
                                                row2["units"] = row["units"];
                                                row2["ExpiryDate"] = row["ExpiryDate"];
                                                row2["StoreID"] = row["StoreID"];
                                                if (row.Table.Columns.Contains("BatchNumbers")) row2["BatchNumbers"] = row["BatchNumbers"];
                                                ItemsLoader.work.Rows.Add(row2);
                                        }
                                }
                        }
                        // Marks all rows of ItemsLoader.work as unchanged, so these edits will not
                        // show up as pending changes afterwards.
                        ItemsLoader.work.AcceptChanges();
                }

                // Window access must happen on the UI thread, so the refresh goes through the
                // application dispatcher.
                Engines.InvokeIfRequired(Application.Current.Dispatcher, () => 
		        {
			        // Compares the main window's direct base type only; a window that derives from
			        // IdeaMdiParent through another class does not match.
			        if (Application.Current.MainWindow.GetType().BaseType == typeof(IdeaMdiParent))
			        {
				        ((IdeaMdiParent)Application.Current.MainWindow).IsLoadedAlready("products".Translate(), out IdeaMdiChild productsWindow, false);
				        // Nothing is reloaded when the products window is not open.
				        if (productsWindow != null)
					        ((Products2)productsWindow).Load();
                                }
                        });
        }

		/// <summary>
		/// For each identifier found in the table, ServerCache builds the cache on the server and
		/// returns it. A non-empty result is written to &lt;identifier&gt;.cache and the server
		/// time to &lt;identifier&gt;.date, both on the UI thread. Writing the .cache file fires
		/// the folder watcher, which reloads the table. Identifiers not in the table have both
		/// files removed.
		/// </summary>
		public static void BuildServerCacheAndSaveLocally(string[] Identifiers)
		{
			// Identifiers are handled one at a time; a failed build skips only that identifier.
			foreach (string ident in Identifiers)
			{
				// Lookup is by exact key, so casing must match (for example "UsersLoader", not
				// "usersloader").
				if (CacheIdentifiers.ContainsKey(ident))
				{
					// serverTime is only used when the build reports success.
					if (ServerCache.BuildServerCache(ident, CacheIdentifiers[ident], out DateTime serverTime))
					{
						// An empty buffer writes neither file, so any older cache and date files
						// stay as they were.
						string cacheBuff = ServerCache.GetFromServerCache(ident);
						if (cacheBuff.Length > 0)
							Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
						{
							// The .cache file is written before the .date file, so the watcher can
							// queue a reload before the new date is on disk.
							System.IO.File.WriteAllText(IdeaSettings.CacheFolder + "\\" + ident + ".cache", cacheBuff);
							System.IO.File.WriteAllText(IdeaSettings.CacheFolder + "\\" + ident + ".date", serverTime.ToFormatedString(true));
						});
					}
				}
				else //delete cache if not needed anymore
					Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
				{
					// The .date file is only removed when a .cache file exists; File.Delete does
					// not throw when the file is already missing.
					if (System.IO.File.Exists(IdeaSettings.CacheFolder + "\\" + ident + ".cache"))
					{
						System.IO.File.Delete(IdeaSettings.CacheFolder + "\\" + ident + ".cache");
						System.IO.File.Delete(IdeaSettings.CacheFolder + "\\" + ident + ".date");
					}
				});
			}
		}

		/// <summary>
		/// Registers each known query and its identifier with the bulk through WhenAllSuccessThen.
		/// Unknown identifiers get their cache files deleted right away instead of being
		/// registered.
		/// </summary>
		public static void RefreshCacheWhenAllSucceed(IdeaBulkSql bulk, string[] Identifiers)
		{
			// Each identifier is registered separately; order follows the array.
			foreach (string ident in Identifiers)
			{
				// Same exact-key lookup as the other refresh methods.
				if (CacheIdentifiers.ContainsKey(ident))
				{
					// The query text and identifier are both handed over; the bulk decides when
					// they run.
					bulk.WhenAllSuccessThen(CacheIdentifiers[ident], ident);
				}
				else
					Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
				{
					// Same cleanup as in BuildServerCacheAndSaveLocally: .date goes only together
					// with an existing .cache.
					if (System.IO.File.Exists(IdeaSettings.CacheFolder + "\\" + ident + ".cache"))
					{
						System.IO.File.Delete(IdeaSettings.CacheFolder + "\\" + ident + ".cache");
						System.IO.File.Delete(IdeaSettings.CacheFolder + "\\" + ident + ".date");
					}
				});
			}
		}

		/// <summary>
		/// Adds each known query to the bulk with bulk.Get. The identifier is passed as the name
		/// only when SaveToDisk is true. RebuildCache is forwarded unchanged. Unknown identifiers
		/// have their cache files removed.
		/// </summary>
		public static void RefreshCache(IdeaBulkSql bulk, string[] Identifiers, bool RebuildCache = false, bool SaveToDisk = true)
		{
			// Each identifier adds at most one Get to the bulk.
			foreach (string ident in Identifiers)
			{
				if (CacheIdentifiers.ContainsKey(ident))
				{
					// With SaveToDisk false, an empty name is passed instead of the identifier.
					bulk.Get(CacheIdentifiers[ident], SaveToDisk ? ident : "", rebuildCache: RebuildCache);
				}
				else
					Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
				{
					// Removal of cache files for identifiers no longer in the table.
					if (System.IO.File.Exists(IdeaSettings.CacheFolder + "\\" + ident + ".cache"))
					{
						System.IO.File.Delete(IdeaSettings.CacheFolder + "\\" + ident + ".cache");
						System.IO.File.Delete(IdeaSettings.CacheFolder + "\\" + ident + ".date");
					}
				});
			}
		}

		//this will watch the cache folder and on a changed cache file, it will load it.
		public static void WatchCacheChange()
		{
			// The watcher lives only in this method's scope and reports writes to .cache files.
			System.IO.FileSystemWatcher watcher = new System.IO.FileSystemWatcher();
			// A null CacheFolder is replaced with an empty string before being set as the path.
			watcher.Path = System.IO.Path.Combine(IdeaSettings.CacheFolder ?? "");
			// Only last-write changes are reported, not creations or renames.
			watcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
			// The filter limits events to .cache files, so writing .date files never queues a
			// reload.
			watcher.Filter = "*.cache";

                        // Starts the single consumer loop on a thread-pool thread. Calling
                        // WatchCacheChange again would start a second consumer and a second
                        // watcher on the same queue.
                        Task.Run(() => { UpdateBuf(CacheHandler.que, identifier =>
                        {
                                // Only the names with a case below are reloaded. For example,
                                // changes to "currencies", "defultCurrency" or "UsersLoader" files
                                // fall through and do nothing here.
                                switch (identifier)
                                {
                                        case "workLoader":
                                                // The whole table reference is replaced, even when
                                                // the read failed; only the window refresh depends
                                                // on isok.
                                                ItemsLoader.work = IdeaBuf.GetDataTableFromCache("workLoader", out isok);
                                                if (isok) Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                                                {
                                                        if (Application.Current.MainWindow.GetType().BaseType == typeof(IdeaMdiParent))
                                                        {
                                                                ((IdeaMdiParent)Application.Current.MainWindow).IsLoadedAlready("products".Translate(), out IdeaMdiChild productsWindow, false);
                                                                if (productsWindow != null)
                                                                        ((Products2)productsWindow).Load();
                                                        }
                                                });
                                                break;
                                        case "itemsLoader":
                                                // The new items table is assigned first. FillItems
                                                // runs only after a successful read, and the
                                                // products window refresh follows it.
                                                ItemsLoader.itemsLoaded = IdeaBuf.GetDataTableFromCache("itemsLoader", out isok);
                                                if (isok)
                                                {
                                                        ItemsLoader.FillItems();
                                                        Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                                                        {
                                                                if (Application.Current.MainWindow.GetType().BaseType == typeof(IdeaMdiParent))
                                                                {
                                                                        ((IdeaMdiParent)Application.Current.MainWindow).IsLoadedAlready("products".Translate(), out IdeaMdiChild productsWindow, false);
                                                                        if (productsWindow != null)
                                                                                ((Products2)productsWindow).Load();
                                                                }
                                                        });
                                                }
                                                break;
                                        case "empData":
                                                // The table is replaced without a success check.
                                                ItemsLoader.EmpData = IdeaBuf.GetDataTableFromCache("empData", out isok);
                                                break;
                                        case "cardsLoader":
                                                // The table is replaced without a success check.
                                                ItemsLoader.cardsLoader = IdeaBuf.GetDataTableFromCache("cardsLoader", out isok);
                                                break;
                                        case "customersWholeSales":
                                                // The table is replaced without a success check.
                                                ItemsLoader.customersWholeSales = IdeaBuf.GetDataTableFromCache("customersWholeSales", out isok);
                                                break;
                                        case "suppliersLoader":
                                                // The table is replaced without a success check.
                                                ItemsLoader.suppliers = IdeaBuf.GetDataTableFromCache("suppliersLoader", out isok);
                                                break;
                                        case "telephonesLoader":
                                                // The table is replaced without a success check.
                                                ItemsLoader.telephones = IdeaBuf.GetDataTableFromCache("telephonesLoader", out isok);
                                                break;
                                        case "internationalBarcodeLoader":
                                                // The table is replaced without a success check.
                                                ItemsLoader.internationalBarcode = IdeaBuf.GetDataTableFromCache("internationalBarcodeLoader", out isok);
                                                break;
                                        case "stores":
                                                ItemsLoader.Stores = IdeaBuf.GetDataTableFromCache("stores", out isok);
                                                // The default store is rechecked only after a
                                                // successful stores load.
                                                if (isok) Settings.CheckDefaultStore();
                                                break;
                                        case "branchIdentity":
                                                DataTable identity = IdeaBuf.GetDataTableFromCache("branchIdentity", out isok);
                                                // Uses the row count instead of isok. Fields are
                                                // read by position (0, 2, 3, 5, 6) and by name for
                                                // the last two, matching the branchIdentity query's
                                                // column order.
                                                if (identity.Rows.Count > 0)
                                                        Settings.BranchCurrent = new BranchesClass { ID = identity.Rows[0][0].ToInt(), BranchName = identity.Rows[0][2].ToString(), LoginName = identity.Rows[0][3].ToString(), BranchGUID = identity.Rows[0][5].ToString(), Database = identity.Rows[0][6].ToString(), AllowedSuppliers = identity.Rows[0]["AllowedSuppliersIDs"].ToString(), DefaultDeliveryChargeID = identity.Rows[0]["DefaultDeliveryChargeID"].ToInt() };
                                                break;
                                        case "branchesLoader":
                                                // BranchesLoader is replaced first, then possibly
                                                // narrowed below.
                                                ItemsLoader.BranchesLoader = IdeaBuf.GetDataTableFromCache("branchesLoader", out isok);
                                                if (isok)
                                                {
                                                        // For an independent cloud user whose current branch
                                                        // is known, the branch list is cut down to that one
                                                        // branch. If the branch is missing, Clone yields an
                                                        // empty table with the same columns, which leaves
                                                        // Settings.Branches empty.
                                                        if (Settings.CloudUserClaims.Independent && Settings.BranchCurrent.ID != 0)
                                                        {
                                                                DataRow[] branchRows = ItemsLoader.BranchesLoader.Select($"ID={Settings.BranchCurrent.ID}");
                                                                ItemsLoader.BranchesLoader = branchRows.Length > 0 ? branchRows.CopyToDataTable() : ItemsLoader.BranchesLoader.Clone();
                                                        }
                                                        // The branch list is rebuilt from scratch.
                                                        // BranchCurrent is swapped for the fresh object when
                                                        // IDs match, picking up the latest name, login and
                                                        // account. This only happens when BranchCurrent.ID
                                                        // was already set, for example by an earlier
                                                        // branchIdentity load.
                                                        Settings.Branches.Clear();
                                                        foreach (DataRow dr in ItemsLoader.BranchesLoader.Rows)
                                                        {
                                                                var bcls = new BranchesClass { ID = dr[2].ToInt(), BranchName = dr[0].ToString(), LoginName = dr[1].ToString(), BranchGUID = dr[3].ToString(), Database = dr[4].ToString(), headQuarterMoneyAccountID = dr[5].ToInt(), headQuarterMoneyAccountName = dr[6].ToString(), AllowedSuppliers = dr["AllowedSuppliersIDs"].ToString(), DefaultDeliveryChargeID = dr["DefaultDeliveryChargeID"].ToInt() };
                                                                if (Settings.BranchCurrent.ID == dr[2].ToInt())
                                                                        Settings.BranchCurrent = bcls;
                                                                Settings.Branches.Add(bcls);
                                                        }
                                                } else break;
                                                break;
                                        case "settings":
                                                ItemsLoader.SettingsDT = IdeaBuf.GetDataTableFromCache("settings", out isok);
                                                // Only the first row is applied, and only when the
                                                // table has rows.
                                                if (ItemsLoader.SettingsDT.Rows.Count > 0) ItemsLoader.LoadSettings(ItemsLoader.SettingsDT.Rows[0]);
                                                break;
                                        case "settingsGlobal":
                                                ItemsLoader.SettingsGlobal = IdeaBuf.GetDataTableFromCache("settingsGlobal", out isok);
                                                // Only the first row is applied, and only when the
                                                // table has rows.
                                                if (ItemsLoader.SettingsGlobal.Rows.Count > 0) ItemsLoader.LoadSettingsGlobal(ItemsLoader.SettingsGlobal.Rows[0]);
                                                break;
                                        case "callCenterLoader":
                                                // Users without the CallCenter claim skip this case
                                                // entirely, so the file is not even read.
                                                if (!Settings.CloudUserClaims.CallCenter) break;
                                                DataTable dt = IdeaBuf.GetDataTableFromCache("callCenterLoader", out isok, "", "ID DESC");
                                                if (isok) Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                                                {
                                                        // Refreshes the call center grid only when that
                                                        // window is open and its search text is empty; while
                                                        // a search is typed in, the grid is left as it is.
                                                        if (Application.Current.MainWindow is IdeaMdiParent mdiParent && mdiParent.IsLoadedAlready("callCenterSystem".Translate(), out IdeaMdiChild res)
                                                        && (res as CallCenterOfficer).searchLabel._Text.Length == 0) (res as CallCenterOfficer).PoppulateGrid(dt); // refresh grid if open.
                                                });
                                                break;
                                        case "OffersLoader":
                                                // Offers.Init receives the table whether or not the
                                                // read succeeded.
                                                Offers.Init(IdeaBuf.GetDataTableFromCache("OffersLoader", out isok));
                                                break;
                                }
                        }); });

            // Runs on a watcher thread. FileSystemWatcher can raise Changed more than once for a
            // single write, so the same name may be queued several times, and each copy reloads
            // the table again. The 200 ms pause happens before queueing.
            watcher.Changed += (s1, e1) =>
            {
                    System.Threading.Thread.Sleep(200);
                    try
                    {
                            // During shutdown Application.Current can be null, and then nothing is
                            // queued.
                            if (Application.Current == null) return;
                            Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                            {
                                    // Strips the 6-character ".cache" suffix from the watched file
                                    // name, for example "workLoader.cache" becomes "workLoader".
                                    var name = e1.Name.Substring(0, e1.Name.Length - 6);
                                    // Enqueueing is marshalled to the UI thread; the dequeue and
                                    // reload still happen on the background loop.
                                    CacheHandler.que.Enqueue(name);
                            });
                    }
                    catch { }
            };
            // Events only start flowing once this is set, so the consumer loop is already running
            // before the first change is reported.
            watcher.EnableRaisingEvents = true;
        }
}
}
