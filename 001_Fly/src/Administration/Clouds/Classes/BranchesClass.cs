/*
 * Holds one branch's settings as public fields; the cashier monitor uses Database to prefix table
 * names in its shift query and LoginName to pick which branch a correction runs against.
 */
namespace Fly
{
    public class BranchesClass
    {
        public int ID;
        public string LoginName;
        public string BranchName;
        public string Database;
        public string BranchGUID;
        public int headQuarterMoneyAccountID;
        public string headQuarterMoneyAccountName;
        public string AllowedSuppliers;
        public int DefaultDeliveryChargeID;
    }
}
