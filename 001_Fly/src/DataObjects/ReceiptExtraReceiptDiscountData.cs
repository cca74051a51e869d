/*
 * Mirrors the other discount records: an amount plus a description, nothing computed.
 */
namespace Fly
{
    #region ***ReceiptExtraReceiptDiscountData***
 
    public class ReceiptExtraReceiptDiscountData
    {
       
        public double amount { get; set; }
       
        public string description { get; set; }
    }
    #endregion
}
