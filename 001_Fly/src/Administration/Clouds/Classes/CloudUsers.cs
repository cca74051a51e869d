/*
 * Holds a set of independent boolean switches, one per feature name, each false until set.
 */
namespace Fly
{
    public class CloudUserCustomClaims
    {
        public bool WholeSales { get; set; }
        public bool DeliveryFly { get; set; }
        public bool CallCenter { get; set; }
        public bool EInvoiceEG { get; set; }
        public bool EReceiptEG { get; set; }
        public bool Rsd { get; set; }
        public bool Roboost { get; set; }

        public bool Independent { get; set; }
        public bool CafeFly { get; set; }
    }
}
