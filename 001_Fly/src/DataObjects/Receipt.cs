/*
 * Defines the body shared by sales and return receipts: document type, seller, buyer, item lines,
 * totals, discounts, taxes, payment method, contractor and beneficiary. SalesReceipt and
 * ReturnsReceipt each derive from it and add only a header. Every member is a plain settable
 * property with no checks. Lists stay null until assigned, and no total here is computed from the
 * item lines.
 */
using System.Collections.Generic;

namespace Fly
{
    /// <summary>
    /// Message that is used to send a cash receipt (sale and/or return cash receipt).
    /// </summary>
    public class Receipt
    {
        
        public ReceiptDocumentType documentType { get; set; }
        
        public ReceiptSeller seller { get; set; }

        
        public ReceiptBuyer buyer { get; set; }

        
        public List<ReceiptItemData> itemData { get; set; }

        
        public double totalSales { get; set; }

        
        public double totalCommercialDiscount { get; set; }

        
        public double totalItemsDiscount { get; set; }

        
        public List<ReceiptExtraReceiptDiscountData> extraReceiptDiscountData
        {
            get; set;
        }

        
        public double netAmount { get; set; }

        
        public double feesAmount { get; set; }
        
        public double totalAmount { get; set; }
       
        public List<ReceiptRTaxTotal> taxTotals { get; set; }
       
        public string paymentMethod { get; set; }
       
        public ReceiptContractor contractor { get; set; }
       
        public ReceiptBeneficiary beneficiary { get; set; }
    }
}
