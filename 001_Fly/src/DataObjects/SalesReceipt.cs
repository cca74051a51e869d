/*
 * Receipt subtype whose header property uses the plain ReceiptHeader type.
 */
namespace Fly
{
    public class SalesReceipt : Receipt
    {
        public ReceiptHeader header { get; set; }
    }
}
