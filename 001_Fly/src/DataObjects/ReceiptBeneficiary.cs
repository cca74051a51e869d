/*
 * Carries an amount and a rate as plain settable doubles, both defaulting to zero.
 */
namespace Fly
{
    #region ***ReceiptBeneficiary***

                public class ReceiptBeneficiary
                {
                     public double amount { get; set; }

                     public double rate { get; set; }
                }

    #endregion
}
