/*
 * Holds a single item-level discount as an amount and its description.
 */
namespace Fly
{
    #region ***ReceiptItemDiscountData***
   
    public class ReceiptItemDiscountData
    {

        public double amount { get; set; }

        public string description { get; set; }

    }
    #endregion
}
