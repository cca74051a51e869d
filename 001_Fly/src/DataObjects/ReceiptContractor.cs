/*
 * Records a name with an amount and a rate; the class computes nothing from them.
 */
namespace Fly
{
    #region ***ReceiptContractor***

                public class ReceiptContractor
                {
                    public string name { get; set; }

                    public double amount { get; set; }

                    public double rate { get; set; }
                }


    #endregion

}
