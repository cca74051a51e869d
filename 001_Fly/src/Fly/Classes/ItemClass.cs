/*
 * Holds one stock item as public fields covering identity, prices, quantities, discounts,
 * category, department and supplier links, and flags for expiry, VAT, serial and guaranty
 * tracking. It has no methods or checks, so whatever fills it must set every field it needs.
 */
using System;

namespace Fly
{
    public class ItemClass
    {
        public int ID;
        public string Name;
        public double SalesPrice;
        public double ChainSalesPrice;
        /// <summary>
        /// The reports below count stock as Packs plus Units divided by Parts from columns of the
        /// same names, so 2 packs and 5 units with Parts of 10 count as 2.5 packs. This class does
        /// none of that arithmetic itself.
        /// </summary>
        public int Packs;
        public int Units;
        public DateTime ExpiryDate;
        public string BatchNumber;
        public string SerialNumber;
        public string GTIN;
        public double AverageCost;
        public bool VariableSalesPrice;
        public int Parts;
        public bool Expirable;
        public bool BarcodePrint;
        public bool IsVatEnabled;
        public bool ContainerItem;
        public bool ContentItem;
        /// <summary>
        /// The nullable fields can hold null to mean no value, where the plain ones fall back to
        /// zero or false.
        /// </summary>
        public double? CostPrice;
        public double? Discount1;
        public double? Discount2;
        public double ExtraDiscount;
        public int CategoryID;
        public string CategoryName;
        public int? LastVendor;
        public bool ServiceItem;
        public bool ShowInStock;
        public double? Tax;
        public double TradeDiscount;
        public int SupplierID;
        public string SupplierName;
        public string xMemo;
        public bool HasSerialNumber;
        public bool HasGuarantyInfo;
        public string GuarantyInfo;
        public bool? Archived;
        public int ProfitMethod;
        public double? ProfitValue;
        public double? LastPurchaseCost;

        public int DepartmentID;
        public string DepartmentName;

        public string Description;
        public bool? IsMedicine;
        public bool? IsImported;
        public bool DisableSalesReturns;
        public bool? IsActive;
        public bool FreezeSelling;
        public string ETaxBrickCode;
        public string ETaxItemCode;
        public string ReceiptAlternativeName;
        public double? MaximumAllowedDiscount;
    }
}
