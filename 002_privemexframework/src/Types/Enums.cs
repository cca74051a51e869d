/*
 * Enums shared by the framework and its programs. Several declare base members numbered from 0,
 * then aliases reusing those numbers, so Enum.Parse of any spelling yields the base value and
 * switches or comparisons see only that. Since several names share a value, Enum.ToString may
 * return any of them; code needing a stable name must go by the value. LabelItemType and MenuTypes
 * carry explicit numbers.
 */
using System.ComponentModel;

namespace Privemex.Framework
{
    // Each meaning is declared once, under the name the framework's own code switches on;
    // the other spellings that callers use are aliases of it.

    public enum DatabaseTypesEnum
    {
        /// <summary>
        /// SqlServer is 0, so an unset DatabaseTypesEnum field means SqlServer.
        /// </summary>
        SqlServer,
        Sqlite,
        Barracuda,
        MsSql = SqlServer, Mssql = SqlServer, mssql = SqlServer, Mssql2000 = SqlServer, mssqlDefault = SqlServer,
        SQL = SqlServer, SQLSERVER = SqlServer, SQLServer = SqlServer, SQL_SERVER = SqlServer, Sql2012 = SqlServer,
        /// <summary>
        /// Of all the aliases, only SqlServer2012 takes Barracuda's value (2); every other one,
        /// Mysql and mysql included, is SqlServer (0).
        /// </summary>
        SqlDatabase = SqlServer, SqlServer2010And = SqlServer, SqlServer2012 = Barracuda, SqlServerDB = SqlServer,
        Standerd = SqlServer, Mysql = SqlServer, mysql = SqlServer
    }

    /// <summary>A grid column's data type: IdeaGrid and IdeaGridEditable give the column the type that the name's
    /// Description holds (every name has one, since ToString() may return any name of a value).</summary>
    public enum ColumnDataTypesEnum
    {
        /// <summary>
        /// Base members run from String 0 to bit 8; each alias must carry the same Description as
        /// the member it equals, since ToString may return the alias's name and the grid reads that
        /// name's Description.
        /// </summary>
        [Description("System.String")] String,
        [Description("System.Int32")] intNumber,
        [Description("System.Int64")] longInt,
        /// <summary>
        /// uint32Number is a value of its own (3), not an alias of longInt, so value comparisons
        /// tell them apart though both Descriptions give System.Int64.
        /// </summary>
        [Description("System.Int64")] uint32Number, // ReportWindow puts every int, long and short column in it, negatives too
        [Description("System.Double")] doubleNumber,
        [Description("System.DateTime")] simpleDate,
        [Description("System.DateTime")] expiryDate,
        [Description("System.DateTime")] time,
        [Description("System.Boolean")] bit,
        [Description("System.Int64")] id = longInt,
        [Description("System.String")] notNumericStringSimple = String, [Description("System.String")] Text = String,
        [Description("System.String")] text = String, [Description("System.String")] TEXT = String,
        [Description("System.String")] txt = String, [Description("System.String")] TString = String,
        [Description("System.String")] TypeString = String, [Description("System.String")] StringType = String,
        [Description("System.String")] @string = String, [Description("System.String")] _String = String,
        [Description("System.String")] cdtString = String, [Description("System.String")] ctString = String,
        [Description("System.String")] eString = String, [Description("System.String")] dataTypeString = String,
        [Description("System.String")] ColumnString = String, [Description("System.String")] Varchar = String,
        [Description("System.String")] varchar = String, [Description("System.String")] NonNumericType = String,
        [Description("System.String")] @object = String, [Description("System.String")] Enumeration = String,
        [Description("System.String")] Bold = String, [Description("System.String")] DoNotExport = String,
        [Description("System.String")] NoChange = String, [Description("System.String")] TextOrDate = String,
        [Description("System.Int32")] Int = intNumber, [Description("System.Int32")] INT = intNumber,
        [Description("System.Int32")] Int32 = intNumber, [Description("System.Int32")] int32 = intNumber,
        [Description("System.Int32")] Integer = intNumber, [Description("System.Int32")] integer = intNumber,
        /// <summary>
        /// Integer32 equals String (0), so its column is typed System.String, unlike the Int names
        /// around it.
        /// </summary>
        [Description("System.String")] Integer32 = String,
        [Description("System.Int32")] IntegerType = intNumber,
        [Description("System.Int32")] IntegerNumericType = intNumber, [Description("System.Int32")] _Int = intNumber,
        [Description("System.Int32")] eInteger = intNumber, [Description("System.Int32")] int0 = intNumber,
        [Description("System.Int32")] Whole = intNumber, [Description("System.Int32")] ColumnInteger = intNumber,
        [Description("System.Int32")] AutoIncrement = intNumber,
        // their callers hold whole numbers only (order numbers; packs and units of transfers and expiries)
        [Description("System.Int32")] dataTypeNumeric = intNumber, [Description("System.Int32")] TNumeric = intNumber,
        [Description("System.Int32")] ColumnNumber = intNumber,
        [Description("System.Int64")] Long = longInt, [Description("System.Int64")] Int64 = longInt,
        [Description("System.Int64")] ctLong = longInt, [Description("System.Int64")] dataTypeLong = longInt,
        [Description("System.Int64")] eLong = longInt,
        /// <summary>
        /// Decimal, Money and every other name in this group are doubleNumber (4), so their columns
        /// hold System.Double.
        /// </summary>
        [Description("System.Double")] Double = doubleNumber, [Description("System.Double")] @double = doubleNumber,
        [Description("System.Double")] Decimal = doubleNumber, [Description("System.Double")] decimal4 = doubleNumber,
        [Description("System.Double")] TDecimal = doubleNumber, [Description("System.Double")] _Decimal = doubleNumber,
        [Description("System.Double")] TypeDecimal = doubleNumber,
        [Description("System.Double")] TypeDouble = doubleNumber,
        [Description("System.Double")] DoubleType = doubleNumber,
        [Description("System.Double")] DecimalNumericType = doubleNumber,
        [Description("System.Double")] Float = doubleNumber, [Description("System.Double")] Money = doubleNumber,
        [Description("System.Double")] Currency = doubleNumber, [Description("System.Double")] Amount = doubleNumber,
        [Description("System.Double")] dataTypeCurrency = doubleNumber,
        [Description("System.Double")] Numeric = doubleNumber, [Description("System.Double")] numeric = doubleNumber,
        [Description("System.Double")] NumericType = doubleNumber,
        [Description("System.Double")] Number = doubleNumber,
        [Description("System.Double")] num = doubleNumber, [Description("System.Double")] RealNumbers = doubleNumber,
        [Description("System.Double")] Percent2 = doubleNumber, [Description("System.Double")] eDouble = doubleNumber,
        [Description("System.Double")] ColumnDouble = doubleNumber,
        [Description("System.DateTime")] Date = simpleDate, [Description("System.DateTime")] DateType = simpleDate,
        [Description("System.DateTime")] TypeDate = simpleDate,
        [Description("System.DateTime")] ColumnDate = simpleDate,
        [Description("System.DateTime")] DateTime = simpleDate, [Description("System.DateTime")] _DateTime = simpleDate,
        [Description("System.DateTime")] TDatetime = simpleDate,
        [Description("System.DateTime")] eDateTime = simpleDate,
        [Description("System.DateTime")] ColumnDatetime = simpleDate,
        /// <summary>
        /// Monthyear is expiryDate's only alias; it is still a DateTime column, set apart from
        /// simpleDate by its value alone.
        /// </summary>
        [Description("System.DateTime")] Monthyear = expiryDate,
        [Description("System.Boolean")] Bool = bit, [Description("System.Boolean")] Boolean = bit,
        [Description("System.Boolean")] boolean = bit, [Description("System.Boolean")] eBool = bit
    }

    /// <summary>The kind of an IdeaGridEditable column; callers look their cells up by it, so every name is its own kind.</summary>
    public enum ColumnType
    {
        /// <summary>
        /// Numbered 0 upwards in the order written, so inserting or reordering a name shifts every
        /// later number; Others, being 0, is what an unset field holds.
        /// </summary>
        Others, Barcode, Calendar, CheckBox, Code, Combo, ComboBox, DataColumn, Date, DateColumn, DateTime, DateTime1, Decimal,
        DecimalNumber, Disable, Editable, EditableWithChooser, Integer, IsReadOnly, ItemID, Label, Lock, MoneyView, NORMAL,
        NoEdit, None, Normal, Number, Numeric, NumericB, NumericC, NumericD, NumericTextBox, Packs, Price, Read, ReadOnly,
        RoundSearch, Search, Selector, Text, TextBlock, TextBox, TextBoxPlus, TextColumn, WholeNumber, Write, Yearly,
        comboBox, dataEditor, dataReadOnly, eInteger, eNumeric, ePositiveInteger, ePrice, eReadOnlyString, eString,
        numericUpDown, text, textBoxNumeric, typeCheckBox, typeDate, typeDecimal, typeDouble, typeIDSelectoPack,
        typeIDSelector, typeString
    }

    /// <summary>String (0, also noRule and ALL) is free text with spaces: a box with no rule set takes it.</summary>
    public enum RulesEnum
    {
        String,
        String_Capital,
        numbers_Int,
        numbers_Long,
        numbers_Double,
        dateTime_dd_mm_yyyy,
        dateTime_mm_yyyy,
        dateTime_Hh_Mm,
        noRule = String, ALL = String, All = String,
        /// <summary>
        /// NoRules, NoRules_, None, OnlyLetters, NoChildrenPasswords and RequireNumber are all 0,
        /// so a box given any of them gets the same value as one given String.
        /// </summary>
        NoRules = noRule, NoRules_ = noRule, None = noRule, text = String, OnlyLetters = String,
        NoChildrenPasswords = noRule, RequireNumber = noRule,
        /// <summary>
        /// Integer and WholeNumber are numbers_Int (2); no alias reaches numbers_Long,
        /// String_Capital, dateTime_dd_mm_yyyy or dateTime_Hh_Mm.
        /// </summary>
        Integer = numbers_Int, WholeNumber = numbers_Int,
        Numeric = numbers_Double, numeric = numbers_Double, DecimalNumbers = numbers_Double, DecimalOnly = numbers_Double,
        OnlyDecimal = numbers_Double, numbersAndDotOnly = numbers_Double,
        /// <summary>
        /// These four all take dateTime_mm_yyyy (6), not dateTime_dd_mm_yyyy (5).
        /// </summary>
        ExpDate = dateTime_mm_yyyy, DateOnly = dateTime_mm_yyyy, ShortDate = dateTime_mm_yyyy, Month_Year = dateTime_mm_yyyy
    }

    public enum controlsValidationEnum
    {
        /// <summary>
        /// Four base checks, sString 0 to sEmail 3; a field left unset is sString.
        /// </summary>
        sString,
        sNumeric,
        sDate,
        sEmail,
        /// <summary>
        /// Every alias on these lines is sString: Required and NonMandatory, Zero and NotEmpty
        /// reach the check with one value, so it cannot act on any difference between them.
        /// </summary>
        All = sString, TextBox = sString, SetRedBorderOnEmpty = sString, NoEmpty = sString, EmptiessCheck = sString,
        IsNotZeroID = sString, Required = sString, required = sString, leaveEmptyAlert = sString, Empty = sString,
        empty = sString, IDNotNull = sString, IdeaSelectors = sString, Mandatory = sString, MustNotBEmpty = sString,
        NotEmpty = sString, Null = sString, Zero = sString, Light = sString, NonMandatory = sString,
        /// <summary>
        /// Invaild_Number, NumberScale and PositiveDoubleOnly are sNumeric (1); Date and
        /// MandatoryDate are sDate (2).
        /// </summary>
        Invaild_Number = sNumeric, NumberScale = sNumeric,
        Date = sDate, PositiveDoubleOnly = sNumeric, MandatoryDate = sDate,
        Email = sEmail
    }

    public enum DateTimeFormatEnum
    {
        /// <summary>
        /// Base formats run from yyyy_mm 0 to yyyy_mm_dd_HH_MM_SS_NNN 7; an enum value carries only
        /// its number, so the alias a caller picks never changes how it is handled.
        /// </summary>
        yyyy_mm,
        yyyy_mm_dd,
        HH_MM,
        HH_MM_SS,
        HH_MM_SS_NNN,
        yyyy_mm_dd_HH_MM,
        yyyy_mm_dd_HH_MM_SS,
        yyyy_mm_dd_HH_MM_SS_NNN,
        /// <summary>
        /// LongDate, dayMonthYearSlashes and every other name here are yyyy_mm_dd (1), handled
        /// exactly as Date.
        /// </summary>
        Date = yyyy_mm_dd, DateFormat = yyyy_mm_dd, DateOnly = yyyy_mm_dd, ShortDate = yyyy_mm_dd, SimpleDate = yyyy_mm_dd,
        date = yyyy_mm_dd, dateshort = yyyy_mm_dd, Day = yyyy_mm_dd, dayMonthYearSlashes = yyyy_mm_dd,
        dayMonthYearSlashesB = yyyy_mm_dd, eDateMinus = yyyy_mm_dd, LongDate = yyyy_mm_dd,
        Time = HH_MM, TimeOnly = HH_MM, TimeFormat = HH_MM, time = HH_MM,
        /// <summary>
        /// IsoDateTime, DateTimeSql, datetimeMonthNamed and the rest of this group equal
        /// yyyy_mm_dd_HH_MM_SS (6); only DateTimeEpocString takes the form with NNN (7).
        /// </summary>
        DateTime = yyyy_mm_dd_HH_MM_SS, TimeAndSec = yyyy_mm_dd_HH_MM_SS, Full = yyyy_mm_dd_HH_MM_SS, DateTimeSql = yyyy_mm_dd_HH_MM_SS,
        IsoDateTime = yyyy_mm_dd_HH_MM_SS, SortableDateTimeFormat = yyyy_mm_dd_HH_MM_SS, YMDTH = yyyy_mm_dd_HH_MM_SS,
        yyyyMMddHHmmss = yyyy_mm_dd_HH_MM_SS, mysqlDefault = yyyy_mm_dd_HH_MM_SS, DateTimeWord = yyyy_mm_dd_HH_MM_SS,
        datetimeMonthNamed = yyyy_mm_dd_HH_MM_SS, ddJanyyyyhhmmsstt = yyyy_mm_dd_HH_MM_SS, eMulti = yyyy_mm_dd_HH_MM_SS,
        DateTimeEpocString = yyyy_mm_dd_HH_MM_SS_NNN
    }

    /// <summary>The kind of a label element, stored as its number in LabelItems.ItemType: the numbers are those the
    /// stored designs use (the dosing label writes 0 drug name, 4 pharmacist, 12 patient, 14 dose, 15 dispense date).
    /// barCode is the interleaved 2 of 5 barcode, drawn in the I2of5 font; Bar_Code is a text line of its own.</summary>
    public enum LabelItemType
    {
        /// <summary>
        /// Renumbering a member would change what every saved design shows; a new kind needs the
        /// next free number, 21.
        /// </summary>
        ItemName = 0,
        barCode = 1,
        Price = 2,
        PriceWithTax = 3,
        Bar_Code = 4,
        PartPrice = 5,
        Expiry_Date = 6,
        ItemDescription = 7,
        ItemCategory = 8,
        ItemMemo = 9,
        Itemid = 10,
        VendorID = 11,
        Customer_Name = 12,
        VendorName = 13,
        Price_After_Discount = 14,
        Text = 15,
        InvoiceMemo = 16,
        InvoiceRefrence = 17,
        InvoiceRef2 = 18,
        GuarantyInfo = 19,
        EANBarCode = 20,
        /// <summary>
        /// BarCode, Barcode and I2of5 all equal 1, so each gives the I2of5-font barcode, never
        /// Bar_Code (4) or EANBarCode (20).
        /// </summary>
        BarCode = barCode, Barcode = barCode, I2of5 = barCode,
        Name = ItemName, ExpiryDate = Expiry_Date
    }

    /// <summary>
    /// Left, All, Bar and Normal are 0 in their enums, so each is what an unset field of that type
    /// holds.
    /// </summary>
    public enum TemplateTextAlignment { Left, Center, Right }

    public enum TemplatePagesDefinition { All, FirstPage, LastPage, EveryPage }

    public enum ChartsTypesEnum { Bar, Line, Pie }

    public enum WindowStartupSizeEnum { Normal, FillWidth, FillHeight, FillWidthAndHeight }

    /// <summary>The TYPE of a MENUITEMS/SUBMENUITEMS row of the .loader; Code rows (6) hold a method body that IdeaMdiParentMenuCommands compiles.</summary>
    public enum MenuTypes { Separator = 0, MdiChildWindow = 1, Browser = 2, SubMenu = 3, ExitApplication = 4, Code = 6, TableMenu = SubMenu }

    /// <summary>
    /// English is 0, so an unset language is English.
    /// </summary>
    public enum LanguagesEnum { English, Arabic }

    /// <summary>
    /// AllSuccess is 0: a new WhenAllCompleteResult reports AllSuccess until BulkCompleteResult is
    /// set.
    /// </summary>
    public enum WhenBulkCompleteResultEnum { AllSuccess, OneOrMoreSuccess, AllFailed }
}

namespace Privemex.Framework
{
    /// <summary>
    /// What an announcement carries: a list of cache identifiers to reload, a message to show,
    /// changed data ("works", "items", "custm", "users" + JSON) or a call-center notice ("callc|...").
    /// The many spellings that senders use are aliases of the kind that MainWindow handles.
    /// </summary>
    public enum AnnouncementsEnum
    {
        /// <summary>
        /// Base kinds RefreshCache 0, Message 1, CallCenter 2, Insert 3; no alias equals Message,
        /// so only that exact name yields 1.
        /// </summary>
        RefreshCache,
        Message,
        CallCenter,
        Insert,
        /// <summary>
        /// Cache_Refresh, reload and Refill are Insert (3), while Mini, NewConnection,
        /// UpdateOperation and CacheHandler are RefreshCache (0): the value, not the sender's
        /// spelling, decides the kind.
        /// </summary>
        Cache_Refresh = Insert, Mini = RefreshCache, NewConnection = RefreshCache, UpdateOperation = RefreshCache,
        CacheHandler = RefreshCache, reload = Insert, Refill = Insert, UsersChanged = Insert, SendTicket = Insert,
        Data_Modified = Insert, SaveUpdate = Insert, NewCardData = Insert, DataUpdate = Insert, Channel_1 = Insert,
        SkiwiSpecific = Insert, IdeaRefreshData = Insert, Updated_Settings = Insert, UpdateTable = Insert,
        ReloadIds = Insert, Connection = Insert, decimalFormat = Insert, Post = Insert, Cache = Insert, DBChanged = Insert,
        Work = Insert, UpdateStockQntProvider = Insert, CustomerExists = Insert, CLIENTS_NOTIFICATION = Insert,
        /// <summary>
        /// Enum.Parse is case-sensitive by default, so "message" gives CallCenter (2) while
        /// "Message" gives Message (1).
        /// </summary>
        message = CallCenter, tickets = CallCenter
    }
}
