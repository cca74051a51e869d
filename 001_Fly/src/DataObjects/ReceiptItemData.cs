/*
 * Describes one receipt line: identifying codes, unit, quantity and price, several stored totals,
 * and lists of discounts and taxable items. No total is derived from another here, so whoever
 * fills the object keeps them consistent.
 */
using System;
using System.Collections.Generic;

namespace Fly
{
    public class ReceiptItemData
    {
        
        public String internalCode { get; set; }
       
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
        /// These lists start as null, not empty, so they must be assigned before items are added.
        /// </summary>
        public List<ReceiptCommercialDiscountData> commercialDiscountData { get; set; }
       
        public List<ReceiptItemDiscountData> itemDiscountData { get; set; }
       
        public double valueDifference { get; set; }
        
        public List<ReceiptRTaxableItem> taxableItems { get; set; }
    }
}
