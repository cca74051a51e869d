/*
 * Plain settable data classes for a receipt header, covering issue time, numbering, identifiers,
 * currency and weights; the returns variant adds one field.
 */
namespace Fly
{
    public class ReceiptHeaderReturns : ReceiptHeader
    {
        /// <summary>
        /// The only member beyond the ReceiptHeader properties it inherits.
        /// </summary>
        public string referenceUUID { get; set; }
    }

    public class ReceiptHeader
    {
        public string dateTimeIssued { get; set; }
        public string receiptNumber { get; set; }
        public string uuid { get; set; }
        public string previousUUID { get; set; }

        public string currency { get; set; }
        public double exchangeRate { get; set; }
        public string sOrderNameCode { get; set; }
        public string orderdeliveryMode { get; set; }
        public double grossWeight { get; set; }
        public double netWeight { get; set; }
    }
}
