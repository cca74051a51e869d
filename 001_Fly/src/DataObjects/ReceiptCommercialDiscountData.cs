/*
 * Pairs a discount amount with its description; neither is checked or required.
 */
namespace Fly
{
    #region ***ReceiptCommercialDiscountData***

    public class ReceiptCommercialDiscountData
    {
        public double amount { get; set; }

        public string description { get; set; }
    }

    #endregion
}
