/*
 * Holds the POS configuration as static fields, with no instances needed. Init reads most of them
 * from the ini file at IdeaSettings.IniPath, each read giving a default when the key is absent,
 * and rebuilds the sale-type lookup table. CheckDefaultStore ties DefaultStore and StoreName to
 * the cached stores table and rewrites the ini when the stored ID no longer exists.
 * WatchSettingsChange re-runs IdeaSettings.Initialize and then Init whenever an ini file in the
 * application folder is written. Listeners hear of changes through GlobalPropertyChanged, which
 * only FirmName and StoreName raise.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Fly
{
    /// <summary>
    /// All state is static, so every part of the program shares one copy, and each Init call
    /// overwrites the fields it reads in place. Fields that Init does not read keep whatever value
    /// they already had.
    /// </summary>
    public class Settings
    {
        #region GlobalPropertyChanged
        /// <summary>
        /// Starting with an empty delegate means the event always has at least one handler, so
        /// OnGlobalPropertyChanged can invoke it without a null check even before anyone
        /// subscribes.
        /// </summary>
        public static event PropertyChangedEventHandler GlobalPropertyChanged = delegate (object s, PropertyChangedEventArgs e) { };
        /// <summary>
        /// The event is static, so there is no instance to pass as sender; typeof(Settings) is
        /// passed instead, and handlers tell the changed setting apart only by PropertyName.
        /// </summary>
        private static void OnGlobalPropertyChanged(string propertyName)
        {
            GlobalPropertyChanged(typeof(Settings), new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region POS singletone properties
        /// <summary>
        /// Built eagerly so readers never see null, even before any sign-in fills in the claims.
        /// </summary>
        public static CloudUserCustomClaims CloudUserClaims = new CloudUserCustomClaims();

        /// <summary>
        /// Only these two properties raise GlobalPropertyChanged. A listener is notified on every
        /// assignment, even when the new value equals the old one, because the setter does not
        /// compare the two.
        /// </summary>
        private static string _FirmName; public static string FirmName { get { return _FirmName; } set { _FirmName = value; OnGlobalPropertyChanged("FirmName"); } }
        private static string _StoreName; public static string StoreName { get { return _StoreName; } set { _StoreName = value; OnGlobalPropertyChanged("StoreName"); } }
        public static BusinessTypes BusinessType;
        private static IdeaIni ini = null;
        public static string FirmTel;

        public static string TimeZone;
        /// <summary>
        /// Starts at 0 but Init replaces it with the ini value, which defaults to 1;
        /// CheckDefaultStore may then move it to the first known store.
        /// </summary>
        public static int DefaultStore = 0;
        public static string Country;//EG
        internal static string TaxRegistrationNumber;
        internal static string TaxActivityCode;
        public static string DefultCurrencyName;// EGP
        public static string CurrencySymbol;// EGP
        public static string CurrencyName;//جنية
        public static string CurrencyFractionsName;//قرش
        public static int MainCurrencyID;
        // Hours
        public static int OpenHour;
        public static int CloseHour;
        public static string MachineName;
        public static string ScaleIdentificationDigits;
        public static double DefaultDiscount;
        public static int ShiftCashUpdateInAccountNo;
        public static int CountedCashPostToAccountNo;
        public static int MoneyLeftInCashDrawer;
        public static int AllowedPurchasingValidityMonthes;
        public static bool AutomaticPurchaseInvoiceNumber;
        public static float CurrencyFractionDivided;
        public static int LabelDesign;
        public static int DosingDesign;
        public static int CheckDesign;
        public static bool LabelsEnabled;
        public static string ReceiptLine1;
        public static string ReceiptLine2;
        public static string ReceiptLine3;
        public static string ReceiptLine4;
        public static string ReceiptLine5;
        public static string ReceiptLine6;
        public static bool ReceiptPrintingCashEnabled;
        public static bool ReceiptPrintingCreditEnabled;
        public static bool ReceiptPrintingDeliveryEnabled;
        public static string ReceiptPrinter;
        public static float ReceiptLeftMarginAdjustment;
        public static bool ReceiptPrintDiscountOnItemsNonInsuranceSales;
        public static string LabelsPrinter;
        public static bool IsLabelPrinter;
        public static string ReportsPrinter;
        public static string CashDrawerPort;
        /// <summary>
        /// Both are created non-null, so code can enumerate Branches or read BranchCurrent before
        /// anything has loaded them.
        /// </summary>
        public static List<BranchesClass> Branches = new List<BranchesClass>();
        public static BranchesClass BranchCurrent = new BranchesClass();
        public static string HiddenStoreSql = "";
        public static long UserLogLastID;
        // ReOrder
        public static double mSalesAnalysisDays;
        public static double mStockFactorDays;
        public static double mShelfFactorDays;
        public static int DaysToConsiderReOrderingItemAgain;
        public static int HoursToAllowForTheItemToArrive;
        public static bool DisableReorderChecking;
        public static bool ReorderEnableViaSales;
        public static bool UsePinNumber;
        public static bool StoreTransferOnTwoSteps;
        public static bool BatchNumberEnabled;
        public static bool SeparateCashier;
        public static bool ItemsReadOnly;
        // Delivery
        public static int AlertTimeOut;
        public static int allowAlertClosureAfter;
        public static int anonymousNumberAlertTimeOut;
        public static string AreaCode;
        public static bool DeliveryFlyEnabled;
        public static bool CheckForUpdate;
        public static bool CloudUserSignedOut = false;
        /// <summary>
        /// Filled by Init with one row per sale type; it is replaced rather than cleared, so code
        /// that kept the old reference keeps the old table.
        /// </summary>
        public static DataTable SaleingTypeDataTable;
        public static bool ItemsSearchSmart;
        public static bool ItemsSearchInCenter;
        public static string SalesInvoiceTemplate;
        public static string WholeSalesInvoiceTemplate;
        public static string SalesReceiptTemplate;
        public static SalesTicketsPrintingItemsBehaviorEnum SalesTicketsPrintingItemsBehavior;
        //POS Settings - Sales
        public static double MaximumDiscount;
        public static bool CanSellBelowCost;
        public static bool VariableSalespriceAllProducts;
        public static double AllowedCashDiscount;
        public static double AllowedCreditDiscount;
        public static double AllowedDeliveryDiscount;
        public static double SalesTotalRounding;
        public static bool DeliveryChargeEnableVat;
        internal static bool SalesReceiptPrintProductDetails;
        internal static bool MustSelectCustomersInSales;
        internal static bool PreferPosCardsSalesEnd;
        internal static bool UsePinInSalesCashCollection;
        public static double WholesalesAverageCostPlusProfitPercent;
        public static bool DeliveryBoysEnabled;
        internal static int ProductsSearchCharactersCount;
        internal static bool CallCenterClientEnabled;
        internal static bool EnableRewardTracking;
        internal static double RewardRedemptionPercentRate;
        internal static int RewardExpirationInMonthes;
        internal static double PurchaseMinimum;
        internal static int RewardBlockDays;
        internal static bool RewardsEnableForNewCustomers;
        internal static bool RebuildCacheAtStartup;
        internal static bool SilentPOS;

        internal static bool ShiftCloseShowDifference;
        internal static bool ShiftClosePrintReport;

        internal static string RSDGlnID;
        internal static string RSDLogin;
        internal static string RSDPassword;
        internal static bool RSDIsEnabled;

        internal static string FirmCountry;
        internal static string FirmGovernate;
        internal static string FirmStreetName;
        internal static string FirmBuildingNumber;
        internal static string FirmFloor;
        internal static string FirmRoomNumber;

        internal static long ChainLastSerial;
        internal static long BranchLastSerial;


        internal static string ClientID;
        internal static string ClientSecret1;
        internal static string ClientSecret2;
        internal static string TokenPin;
        internal static string TokenType;
        internal static int TokenSubType;
        internal static string DocumentVersion;
        internal static bool ProductionEnvironment;
        // The ETA's identity and API servers (production, preprod): [ETA] in the ini, the ETA's addresses by default.
        internal static string EtaIdentityUrl, EtaApiUrl, EtaPreprodIdentityUrl, EtaPreprodApiUrl;

        internal static string ReceiptPosSerial;
        internal static string ReceiptSerialNumber;
        internal static string ReceiptClientID;
        internal static string ReceiptClientSecret;
        internal static string ReceiptBranchID;
        internal static bool ReceiptUseEANBarcode;

        internal static bool EReceiptForCashSales;
        internal static bool EReceiptForDeliverySales;
        internal static bool EReceiptForCreditSales;
        internal static bool EReceiptForInsuranceSales;
        internal static bool EReceiptPrintQRThisMachine;

        #region Branch
        internal static string FirmBuilding;
        internal static string FirmStreet;
        internal static string FirmDistrict;
        internal static string FirmCity;
        internal static string FirmPostalCode;
        #endregion

        internal static DataTable DeliveryCharges;
        internal static DataTable SalesChannels;
        internal static DataTable SalesReturnsReasons;

        internal static bool ETaxWholeSale;


        internal static bool DebugMode;


        internal static ReceiptSeller ReceiptSeller;

        internal static string RoboostAPIKey;
        internal static string RoboostAPIURL;
        internal static string RoboostBaseURL;
        internal static int AcceptSalesReturnDuration;

        #region RestoAPI
        internal static int TableLayoutID;
        internal static int TakeawayMenuID;
        internal static int DeliveryMenuID;
        internal static int DineinMenuID;
        #endregion

        internal static string ClientConnectionName;
        internal static string ClientIP;
        #endregion

        internal static bool ForceUpdateDB;
        internal static int CustomersSearchCharacters;
        internal static bool PreferCafeflyPOS;

        /// <summary>
        /// Returns the control character with code 1 followed by the literal "cache:", with nothing
        /// else appended.
        /// </summary>
        private static string buildServerCache()
        {
            var buff = new StringBuilder();
            buff.Append(((char)1).ToString());
            buff.Append("cache:");

            return buff.ToString();
        }
        /// <summary>
        /// Reads every ini-backed setting in one pass. It runs at startup and again from the
        /// watcher in WatchSettingsChange. Order matters in two places: the ini object must exist
        /// before any read, and DefaultStore must be read before CheckDefaultStore validates it.
        /// </summary>
        public static void Init()
        {
            // A new reader is created on every call, so a re-run after IdeaSettings.Initialize
            // picks up a changed IniPath.
            ini = new IdeaIni(IdeaSettings.IniPath);
            Settings.FirmCountry = ini.ReadSetting("General", "FirmCountry", "EG");
            Settings.FirmGovernate = ini.ReadSetting("General", "FirmGovernate", "Alexandria");
            Settings.FirmCity = ini.ReadSetting("General", "FirmCity", "Alexandria");
            Settings.FirmStreetName = ini.ReadSetting("General", "FirmStreetName", "Sample Street");
            Settings.FirmBuildingNumber = ini.ReadSetting("General", "FirmBuildingNumber", "1");
            Settings.FirmPostalCode = ini.ReadSetting("General", "FirmPostalCode", "21411");
            Settings.FirmFloor = ini.ReadSetting("General", "FirmFloor", "1");
            Settings.FirmRoomNumber = ini.ReadSetting("General", "FirmRoomNumber", "101");
            Settings.ETaxWholeSale = ini.ReadSetting("General", "ETaxWholeSale", false);
            // Trailing slashes are trimmed so callers can append paths that begin with '/' without
            // producing a double slash; a configured value ending in '/' therefore loses that
            // slash.
            Settings.EtaIdentityUrl = ini.ReadSetting("ETA", "IdentityUrl", "https://id.eta.gov.eg").TrimEnd('/');
            Settings.EtaApiUrl = ini.ReadSetting("ETA", "ApiUrl", "https://api.invoicing.eta.gov.eg").TrimEnd('/');
            Settings.EtaPreprodIdentityUrl = ini.ReadSetting("ETA", "PreprodIdentityUrl", "https://id.preprod.eta.gov.eg").TrimEnd('/');
            Settings.EtaPreprodApiUrl = ini.ReadSetting("ETA", "PreprodApiUrl", "https://api.preprod.invoicing.eta.gov.eg").TrimEnd('/');

            Settings.DebugMode = ini.ReadSetting("Settings", "DebugMode", false);
            // The name is cut to its first five characters, so "FrontDesk" becomes "Front"; names
            // of five characters or fewer are kept unchanged.
            Settings.MachineName = ini.ReadSetting("settings", "MachineName", "POS");
            if (Settings.MachineName.Length > 5)
            {
                Settings.MachineName = Settings.MachineName.Substring(0, 5);
            }
            Settings.DefaultStore = ini.ReadSetting("settings", "DefaultStore", 1);
            Settings.EReceiptPrintQRThisMachine = ini.ReadSetting("Printing", "EReceiptPrintQRThisMachine", true);

            // Runs only after DefaultStore has been read just above. It does nothing if the stores
            // table has not been loaded yet, which is why it is also called again later.
            CheckDefaultStore();
            // The stored integer is cast straight to the enum with no range check, so the ini must
            // hold the numeric value of a BusinessTypes member.
            Settings.BusinessType = (BusinessTypes)ini.ReadSetting("settings", "BusinessType", (int)Fly.BusinessTypes.Pharmafly);
            Settings.CashDrawerPort = ini.ReadSetting("settings", "CashDrawerPort", "");
            Settings.ItemsReadOnly = ini.ReadSetting("settings", "ItemsReadOnly", false);
            Settings.ScaleIdentificationDigits = ini.ReadSetting("POS", "ScaleIdentificationDigits", "2");
            Settings.DefaultDiscount = ini.ReadSetting("POS", "DefaultDiscount", 5);

            Settings.ReceiptPrintingCashEnabled = ini.ReadSetting("POS", "ReceiptPrintingCashEnabled", false);
            Settings.ReceiptPrintingCreditEnabled = ini.ReadSetting("POS", "ReceiptPrintingCreditEnabled", false);
            Settings.ReceiptPrintingDeliveryEnabled = ini.ReadSetting("POS", "ReceiptPrintingDeliveryEnabled", false);
            Settings.SalesReceiptPrintProductDetails = ini.ReadSetting("POS", "SalesReceiptPrintProductDetails", false);

            Settings.ShiftCashUpdateInAccountNo = ini.ReadSetting("Cash", "ShiftCashUpdateInAccountNo", 1);
            Settings.CountedCashPostToAccountNo = ini.ReadSetting("Cash", "CountedCashPostToAccountNo", 2);
            Settings.MoneyLeftInCashDrawer = ini.ReadSetting("Cash", "MoneyLeftInCashDrawer", 0);
            Settings.CurrencyName = ini.ReadSetting("Cash", "CurrencyName", "جنيه");
            Settings.CurrencyFractionsName = ini.ReadSetting("Cash", "CurrencyFractionsName", "قرشا");
            Settings.CurrencyFractionDivided = ini.ReadSetting("Cash", "CurrencyFractionDivided", 100);
            Settings.CurrencySymbol = ini.ReadSetting("Cash", "CurrencySymbol", "LE");

            Settings.ReceiptPrinter = ini.ReadSetting("Printing", "ReceiptPrinter", "");
            // The value is read as text and parsed with float.Parse under the current culture.
            // Text that cannot be parsed throws FormatException, and every setting after this line
            // is then left unread.
            Settings.ReceiptLeftMarginAdjustment = float.Parse(ini.ReadSetting("Printing", "ReceiptLeftMarginAdjustment", "-0.1"));
            Settings.LabelsPrinter = ini.ReadSetting("Printing", "LabelsPrinter", "");
            Settings.ReportsPrinter = ini.ReadSetting("Printing", "ReportsPrinter", "");
            Settings.IsLabelPrinter = ini.ReadSetting("Printing", "IsLabelPrinter", true);
            
            Settings.LabelDesign = ini.ReadSetting("Labels", "LabelDesign", 0);
            Settings.CheckDesign = ini.ReadSetting("Labels", "CheckDesign", 0);
            Settings.LabelsEnabled = ini.ReadSetting("Labels", "LabelsEnabled", true);

            // Each receipt line passes through ToUtf8 after reading, including the defaults, so
            // stored and default text are handled the same way.
            Settings.ReceiptLine1 = ini.ReadSetting("ReceiptPrint", "ReceiptLine1", "صيدلية").ToUtf8();
            Settings.ReceiptLine2 = ini.ReadSetting("ReceiptPrint", "ReceiptLine2", "").ToUtf8();
            Settings.ReceiptLine3 = ini.ReadSetting("ReceiptPrint", "ReceiptLine3", "توصيل الطلبات مجانا").ToUtf8();
            Settings.ReceiptLine4 = ini.ReadSetting("ReceiptPrint", "ReceiptLine4", "5555555").ToUtf8();
            Settings.ReceiptLine5 = ini.ReadSetting("ReceiptPrint", "ReceiptLine5", "مع تمنياتنا بدوام الصحة والعافية").ToUtf8();

            Settings.AllowedPurchasingValidityMonthes = ini.ReadSetting("Purchasing", "AllowedPurchasingValidityMonthes", 9);
            Settings.AutomaticPurchaseInvoiceNumber = ini.ReadSetting("Purchasing", "AutomaticPurchaseInvoiceNumber", false);

            // ReOrder
            Settings.mSalesAnalysisDays = ini.ReadSetting("ReOrder", "SalesAnalysisDays", 150);
            Settings.mShelfFactorDays = ini.ReadSetting("ReOrder", "ShelfFactorDays", 15);
            Settings.mStockFactorDays = ini.ReadSetting("ReOrder", "StockFactorDays", 30);
            // Defaults to true, so reorder checking is off unless the ini turns it on.
            Settings.DisableReorderChecking = ini.ReadSetting("ReOrder", "DisableReorderChecking", true);
            Settings.HoursToAllowForTheItemToArrive = ini.ReadSetting("ReOrder", "HoursToAllowForTheItemToArrive", 24);
            Settings.DaysToConsiderReOrderingItemAgain = ini.ReadSetting("ReOrder", "DaysToConsiderReOrderingItemAgain", 4);
            Settings.ReorderEnableViaSales = ini.ReadSetting("ReOrder", "ReorderEnableViaSales", false);

            //Delivery
            Settings.AlertTimeOut = ini.ReadSetting("Delivery", "alertTimeOut", 1200);
            Settings.allowAlertClosureAfter = ini.ReadSetting("Delivery", "allowAlertClosureAfter", 5);
            Settings.anonymousNumberAlertTimeOut = ini.ReadSetting("Delivery", "anonymousNumberAlertTimeOut", 180);
            Settings.AreaCode = ini.ReadSetting("Delivery", "AreaCode", "03");
            Settings.DeliveryFlyEnabled = ini.ReadSetting("Delivery", "DeliveryFlyEnabled", true);

            //Update 
            Settings.CheckForUpdate = ini.ReadSetting("settings", "CheckForUpdate", true);
            Settings.ForceUpdateDB = ini.ReadSetting("Settings", "ForceUpdateDB", false);
            Settings.ItemsSearchSmart = ini.ReadSetting("settings", "ItemsSearchSmart", false);
            Settings.ItemsSearchInCenter = ini.ReadSetting("settings", "ItemsSearchInCenter", false);
            Settings.SalesInvoiceTemplate = ini.ReadSetting("Templates", "SalesInvoiceTemplate", "SalesInvoice.tml");
            Settings.WholeSalesInvoiceTemplate = ini.ReadSetting("Templates", "WholeSalesInvoiceTemplate", "WholeSalesInvoice.tml");
            Settings.SalesReceiptTemplate = ini.ReadSetting("Templates", "SalesReceiptTemplate", "SalesReceiptLineDiscount.tml");
            // As with BusinessType, the stored number is cast to the enum; with no key the default
            // member is used.
            Settings.SalesTicketsPrintingItemsBehavior = (SalesTicketsPrintingItemsBehaviorEnum)ini.ReadSetting("Printing", "SalesTicketsPrintingItemsBehavior", (int)SalesTicketsPrintingItemsBehaviorEnum.BySumAlphabetOrdered);

            //Extra
            Settings.DeliveryBoysEnabled = ini.ReadSetting("POS", "DeliveryBoysEnabled", false);
            Settings.ProductsSearchCharactersCount = ini.ReadSetting("Settings", "ProductsSearchCharactersCount", 1);
            Settings.CallCenterClientEnabled = ini.ReadSetting("POS", "CallCenterClientEnabled", false);
            Settings.RebuildCacheAtStartup = ini.ReadSetting("Settings", "RebuildCacheAtStartup", true);
            Settings.SilentPOS = ini.ReadSetting("POS", "SilentPOS", false);
           

            // A new table is built on each Init. Columns added by name only are string-typed,
            // which is why the IDs below are stored as text such as "0" rather than numbers.
            Settings.SaleingTypeDataTable = new DataTable();
            Settings.SaleingTypeDataTable.Columns.Add("Type");
            Settings.SaleingTypeDataTable.Columns.Add("ID");

            // Rows are added in ID order 0 to 3, and the display text of each row comes from
            // TranslateExtension.Translate at load time. A language change therefore shows up only
            // after the next Init.
            DataRow drowz = SaleingTypeDataTable.NewRow();
            drowz[0] = TranslateExtension.Translate("endUserSalesprice");//سعر القطاعى
            drowz[1] = "0";
            SaleingTypeDataTable.Rows.Add(drowz);

            drowz = SaleingTypeDataTable.NewRow();
            drowz[0] = TranslateExtension.Translate("wholeSalesPrice");//بيع الجملة
            drowz[1] = "1";
            SaleingTypeDataTable.Rows.Add(drowz);

            drowz = SaleingTypeDataTable.NewRow();
            drowz[0] = TranslateExtension.Translate("distributionPrice");// التوزيع
            drowz[1] = "2";
            SaleingTypeDataTable.Rows.Add(drowz);
            drowz = SaleingTypeDataTable.NewRow();
            drowz[0] = TranslateExtension.Translate("averageCostPlusProfit");
            drowz[1] = "3";
            SaleingTypeDataTable.Rows.Add(drowz);
            // Read after the sale-type table has been built, so it is still set even though it
            // sits outside the grouped reads above.
            Settings.CustomersSearchCharacters = ini.ReadSetting("Settings", "CustomersSearchCharacters", 3);
        }

        /// <summary>DefaultStore must be one of the stores (else the first one) and StoreName its name: from Init, and again when the stores table arrives (CacheHandler).</summary>
        internal static void CheckDefaultStore()
        {
            // Until the stores table is cached, both DefaultStore and StoreName stay as they are.
            if (ItemsLoader.Stores != null)
            {
                // The filter is built from an integer, so it is always a plain numeric comparison.
                // If no row matches, for example DefaultStore 7 with stores 1 and 3, the first row
                // (store 1) is used instead.
                DataRow drow = ItemsLoader.Stores.Select("ID=" + DefaultStore.ToString()).FirstOrDefault();
                if (drow == null)
                {
                    // With an empty stores table drow stays null, so neither DefaultStore nor
                    // StoreName changes.
                    drow = ItemsLoader.Stores.Rows.Count > 0 ? ItemsLoader.Stores.Rows[0] : null;
                    if (drow != null)
                    {
                        Settings.DefaultStore = drow["ID"].ToString().ToInt();
                        // The fallback ID is written back through a fresh ini object, so the next
                        // Init reads a store that exists and does not fall back again.
                        new IdeaIni(IdeaSettings.IniPath).WriteSetting("Settings", "DefaultStore", drow["ID"].ToString());
                    }
                }
                // This is reached both for a direct match and for the fallback, so StoreName
                // always follows the chosen row. Setting it raises GlobalPropertyChanged.
                if (drow != null)
                {
                    StoreName = drow["name"].ToString();
                }
            }
        }
        /// <summary>
        /// Creating an instance gives no state of its own, since every member is static.
        /// </summary>
        public Settings()
        { }

        /// <summary>
        /// Each call creates and starts another watcher. Calling it twice means every ini write
        /// reloads the settings twice.
        /// </summary>
        public static void WatchSettingsChange()
        {
            var watch = new FileSystemWatcher();
            // Only the application folder is watched, and subfolders are not, since
            // IncludeSubdirectories keeps its default.
            watch.Path = Engines.GetApplicationFolder;
            watch.NotifyFilter = NotifyFilters.LastWrite;
            // Any file matching *.ini in that folder triggers a reload, not just the settings
            // file.
            watch.Filter = "*.ini";
            // FileSystemWatcher raises this handler on a thread-pool thread, so Init and any
            // GlobalPropertyChanged handlers run off the UI thread. One save can also raise
            // several Changed events, so Init may run more than once per edit.
            watch.Changed += (object s1, FileSystemEventArgs e1) =>
            {
                // IdeaSettings is re-initialised first because Init reads IdeaSettings.IniPath
                // when it opens the file.
                IdeaSettings.Initialize();
                Init();
            };
            // No events are raised until this flag is set, so the handler above is attached before
            // watching starts.
            watch.EnableRaisingEvents = true;
        }
    }
}
