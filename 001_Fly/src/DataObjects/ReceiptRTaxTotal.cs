/*
 * Holds one tax total as a tax-type string and an amount.
 */
namespace Fly
{
    #region ***ReceiptRTaxTotal***

    public class ReceiptRTaxTotal
    {

        public string taxType { get; set; }

        public double amount { get; set; }
    }

    #endregion
}
