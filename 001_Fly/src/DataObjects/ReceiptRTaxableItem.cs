/*
 * One item tax: type, subtype, amount and rate, stored without any calculation linking them.
 */
namespace Fly
{
    #region ***ReceiptRTaxableItem***

    public class ReceiptRTaxableItem
    {
        public string taxType { get; set; }


        public string subType { get; set; }


        public double amount { get; set; }


        public double rate { get; set; }

    }

    #endregion
}
