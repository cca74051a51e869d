/*
 * Carries a receipt's type and that type's version as strings.
 */
using System.Security.Cryptography.X509Certificates;

namespace Fly
{
    public class ReceiptDocumentType
    {
        public string receiptType { get; set; }
        public string typeVersion { get; set; }
    }
}
