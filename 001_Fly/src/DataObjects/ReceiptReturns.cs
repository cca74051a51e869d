/*
 * Receipt subtype whose header property is typed for returns.
 */
namespace Fly
{
    public class ReturnsReceipt : Receipt
    {
        public ReceiptHeaderReturns header { get; set; }
    }
}
