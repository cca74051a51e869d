using System.ComponentModel;

namespace Privemex.Framework
{
    public enum DatabaseTypesEnum
    {
        SqlServer,
        Sqlite,
        Barracuda
    }

    /// <summary>A grid column's data type: IdeaGrid and IdeaGridEditable give the column the type that the name's
    /// Description holds.</summary>
    public enum ColumnDataTypesEnum
    {
        [Description("System.String")] String,
        [Description("System.Int32")] intNumber,
        [Description("System.Int64")] longInt,
        [Description("System.Int64")] uint32Number, // ReportWindow puts every int, long and short column in it, negatives too
        [Description("System.Double")] doubleNumber,
        [Description("System.DateTime")] simpleDate,
        [Description("System.DateTime")] expiryDate,
        [Description("System.DateTime")] time,
        [Description("System.Boolean")] bit
    }

    /// <summary>The kind of an IdeaGridEditable column; callers look their cells up by it, so every name is its own kind.</summary>
    public enum ColumnType
    {
        Others, Barcode, Calendar, CheckBox, Code, Combo, ComboBox, DataColumn, Date, DateColumn, DateTime, DateTime1, Decimal,
        DecimalNumber, Disable, Editable, EditableWithChooser, Integer, IsReadOnly, ItemID, Label, Lock, MoneyView, NORMAL,
        NoEdit, None, Normal, Number, Numeric, NumericB, NumericC, NumericD, NumericTextBox, Packs, Price, Read, ReadOnly,
        RoundSearch, Search, Selector, Text, TextBlock, TextBox, TextBoxPlus, TextColumn, WholeNumber, Write, Yearly,
        comboBox, dataEditor, dataReadOnly, eInteger, eNumeric, ePositiveInteger, ePrice, eReadOnlyString, eString,
        numericUpDown, text, textBoxNumeric, typeCheckBox, typeDate, typeDecimal, typeDouble, typeIDSelectoPack,
        typeIDSelector, typeString
    }

    /// <summary>String (0) is free text with spaces: a box with no rule set takes it.</summary>
    public enum RulesEnum
    {
        String,
        String_Capital,
        numbers_Int,
        numbers_Long,
        numbers_Double,
        dateTime_dd_mm_yyyy,
        dateTime_mm_yyyy,
        dateTime_Hh_Mm
    }

    public enum controlsValidationEnum
    {
        sString,
        sNumeric,
        sDate,
        sEmail
    }

    public enum DateTimeFormatEnum
    {
        yyyy_mm,
        yyyy_mm_dd,
        HH_MM,
        HH_MM_SS,
        HH_MM_SS_NNN,
        yyyy_mm_dd_HH_MM,
        yyyy_mm_dd_HH_MM_SS,
        yyyy_mm_dd_HH_MM_SS_NNN
    }

    /// <summary>The kind of a label element, stored as its number in LabelItems.ItemType: the numbers are those the
    /// stored designs use (the dosing label writes 0 drug name, 4 pharmacist, 12 patient, 14 dose, 15 dispense date).
    /// barCode is the interleaved 2 of 5 barcode, drawn in the I2of5 font; Bar_Code is a text line of its own.</summary>
    public enum LabelItemType
    {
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
        EANBarCode = 20
    }

    public enum TemplateTextAlignment { Left, Center, Right }

    public enum TemplatePagesDefinition { All, FirstPage, LastPage, EveryPage }

    public enum ChartsTypesEnum { Bar, Line, Pie }

    public enum WindowStartupSizeEnum { Normal, FillWidth, FillHeight, FillWidthAndHeight }

    /// <summary>The TYPE of a MENUITEMS/SUBMENUITEMS row of the .loader; Code rows (6) hold a method body that IdeaMdiParentMenuCommands compiles.</summary>
    public enum MenuTypes { Separator = 0, MdiChildWindow = 1, Browser = 2, SubMenu = 3, ExitApplication = 4, Code = 6 }

    public enum LanguagesEnum { English, Arabic }

    public enum WhenBulkCompleteResultEnum { AllSuccess, OneOrMoreSuccess, AllFailed }
}

namespace Privemex.Framework
{
    /// <summary>
    /// What an announcement carries: a list of cache identifiers to reload, a message to show,
    /// changed data ("works", "items", "custm", "users" + JSON) or a call-center notice ("callc|...").
    /// </summary>
    public enum AnnouncementsEnum
    {
        RefreshCache,
        Message,
        CallCenter,
        Insert
    }
}
