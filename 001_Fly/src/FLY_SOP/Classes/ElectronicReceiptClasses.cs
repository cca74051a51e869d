/*
 * Nested plain data classes describe an electronic receipt and the reply to submitting one.
 * Receipt is the root: it holds a Header, a DocumentType, a Seller whose location is a
 * BranchAddress, a Buyer, a list of ItemData lines that each carry their own RTaxableItem list, a
 * receipt-level RTaxTotal list, and Contractor and Beneficiary parts. ReceiptResponse is a
 * separate flat record of identifiers, a hash and error fields. The classes hold no logic, so
 * totals and tax amounts are computed and filled in elsewhere.
 */
using System.Collections.Generic;

namespace Fly
{
    /// <summary>
    /// The outer class only groups the nested types and has no members of its own, so code names
    /// them as ElectronicReceiptClasses.Receipt and so on.
    /// </summary>
    public class ElectronicReceiptClasses
    {
        /// <summary>
        /// Dates, identifiers and codes are all plain strings, so no format is checked here;
        /// exchangeRate and the two weights are doubles that stay 0 when left unset.
        /// </summary>
        public class Header
        {
            public string dateTimeIssued { get; set; }
            public string receiptNumber { get; set; }
            public string uuid { get; set; }
            public string previousUUID { get; set; }
            public string referenceUUID { get; set; }
            public string referenceOldUUID { get; set; }
            public string currency { get; set; }
            public double exchangeRate { get; set; }
            public string sOrderNameCode { get; set; }
            public string orderdeliveryMode { get; set; }
            public double grossWeight { get; set; }
            public double netWeight { get; set; }
        }

        public class DocumentType
        {
            public string receiptType { get; set; }
            public string typeVersion { get; set; }
        }

        public class BranchAddress
        {
            public string country { get; set; }
            public string governate { get; set; }
            public string regionCity { get; set; }
            public string street { get; set; }
            public string buildingNumber { get; set; }
            public string postalCode { get; set; }
            public string floor { get; set; }
            public string room { get; set; }
            public string landmark { get; set; }
            public string additionalInformation { get; set; }
        }

        public class Seller
        {
            public string rin { get; set; }
            public string companyTradeName { get; set; }
            public string branchCode { get; set; }
            /// <summary>
            /// Seller holds the address by reference, and it stays null unless a BranchAddress is
            /// assigned.
            /// </summary>
            public BranchAddress branchAddress { get; set; }
            public string deviceSerialNumber { get; set; }
            public string syndicateLicenseNumber { get; set; }
            public string activityCode { get; set; }
        }

        public class Buyer
        {
            public string type { get; set; }
            public string id { get; set; }
            public string name { get; set; }
            public string mobileNumber { get; set; }
            public string paymentNumber { get; set; }
        }

        public class RTaxableItem
        {
            public string taxType { get; set; }
            public string subType { get; set; }
            public double amount { get; set; }
            public double rate { get; set; }
        }

        /// <summary>
        /// One receipt line. The money fields are doubles with no rounding and no consistency check
        /// between quantity, unitPrice, netSale, totalSale and total.
        /// </summary>
        public class ItemData
        {
            public string internalCode { get; set; }
            public string description { get; set; }
            public string itemType { get; set; }
            public string itemCode { get; set; }
            public string unitType { get; set; }
            public double quantity { get; set; }
            public double unitPrice { get; set; }
            public double netSale { get; set; }
            public double totalSale { get; set; }
            public double total { get; set; }
            /// <summary>
            /// Discounts are bare lists of amounts with no type or reason per entry, and all three
            /// lists on a line start as null rather than empty.
            /// </summary>
            public List<double> commercialDiscount { get; set; }
            public List<double> itemDiscount { get; set; }
            public double valueDifference { get; set; }
            public List<RTaxableItem> taxableItems { get; set; }
        }

        public class RTaxTotal
        {
            public string taxType { get; set; }
            public double amount { get; set; }
        }

        public class Contractor
        {
            public string name { get; set; }
            public double amount { get; set; }
            public double rate { get; set; }
        }

        public class Beneficiary
        {
            public double amount { get; set; }
            public double rate { get; set; }
        }

        /// <summary>
        /// Root object tying the parts together. Totals such as totalSales, netAmount and
        /// totalAmount are stored values, not derived from itemData, so whoever fills the object
        /// must keep them in step with the lines.
        /// </summary>
        public class Receipt
        {
            public Header header { get; set; }
            public DocumentType documentType { get; set; }
            public Seller seller { get; set; }
            public Buyer buyer { get; set; }
            public List<ItemData> itemData { get; set; }
            public double totalSales { get; set; }
            public double totalCommercialDiscount { get; set; }
            public double totalItemsDiscount { get; set; }
            /// <summary>
            /// Like the per-item discounts, this is a list of bare doubles that is null until
            /// assigned.
            /// </summary>
            public List<double> extraReceiptDiscount { get; set; }
            public double netAmount { get; set; }
            public double feesAmount { get; set; }
            public double totalAmount { get; set; }
            public List<RTaxTotal> taxTotals { get; set; }
            public string paymentMethod { get; set; }
            public double adjustment { get; set; }
            public Contractor contractor { get; set; }
            public Beneficiary beneficiary { get; set; }
        }

        /// <summary>
        /// Success fields (submissionId, longId, uuid, hashKey) and error fields share one type,
        /// and every member is a string, including statusCode and requestTime.
        /// </summary>
        public class ReceiptResponse
        {
            public string receiptNumber { get; set; }
            public string submissionId { get; set; }
            public string longId { get; set; }
            public string uuid { get; set; }
            public string hashKey { get; set; }
            public string errorCode { get; set; }
            public string erroeMessage { get; set; }
            public string errorTarget { get; set; }
            public string errorDetailsMessage { get; set; }
            public string errorDetailsTarget { get; set; }
            public string ProperityPath { get; set; }
            public string statusCode { get; set; }
            public string Code { get; set; }
            public string requestTime { get; set; }
        }
    }
}
