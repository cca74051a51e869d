using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Privemex.Framework;
using Xunit;

namespace Fly.Tests
{
    /// <summary>
    /// The WPF-free rules a POS/café sale, a return and a delivery collection are saved with: the cash and stock statements
    /// SaveTicket adds to its batch (Functions.UpdateCash, Functions.ItemWork, called with the window's arguments), and the
    /// offers the POS looks up (Offers.Init from the OffersLoader cache).
    /// </summary>
    public class SalesRulesTests
    {
        static JToken[] Statements(IdeaBulkSql bulk)
            => JObject.Parse(bulk.BuildRequest("", "", false, "", 0, DateTime.Now, "", ""))["Statements"].ToArray();

        static string Sql(JToken statement) => (string)statement["Sql"];

        static SalesRulesTests()
        {
            Settings.MachineName = "POS1";
            Settings.ShiftCashUpdateInAccountNo = 4;
            Settings.DefaultStore = 2;
            Settings.BranchCurrent = new BranchesClass { ID = 3 };
            Users.CurrentUser = new Users.UserClass { Id = 7 };
        }

        [Fact]
        public void CashSaleAndItsReturnMoveTheShiftCashAndRecordTheDiscount()
        {
            // Pos.SaveTicket, cash customer: paid 90 in cash, 10 given as discounts (on total + on items), ticket not yet numbered.
            var sale = new IdeaBulkSql(false, true);
            Functions.UpdateCash(sale, Settings.ShiftCashUpdateInAccountNo, 90, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, 15, 3, null, Functions.CashInOrOut.In, "<FirstInsertedID>", 10, (int)CashOperations.SalesDiscount);
            var s = Statements(sale);
            Assert.Equal(3, s.Length);
            Assert.StartsWith("Update CashAccounts Set Balance +=90, LastDealerID=15, LastOperation=1, LastUserID=7, LastEmployeeId=3,", Sql(s[0]));
            Assert.EndsWith("LastMachineName='POS1', LastTicketID=<FirstInsertedID> Where ID=4", Sql(s[0]));
            Assert.Equal("Update Shifts Set Cash=(Select Balance from CashAccounts WITH (NOLOCK) Where ID=4) Where id=<ServerCache>[CurrentShiftIDFor_4]", Sql(s[1]));
            Assert.Equal("INSERT INTO CashDeductions (Amount, DealerID, Operation, UserID, ztime, EmployeeID, TicketID) VALUES (-10, 15, 202, 7, '<LocalTime>', 3, <FirstInsertedID>)", Sql(s[2]));

            // The same ticket returned: the cash leaves the drawer and the discount comes back.
            var refund = new IdeaBulkSql(false, true);
            Functions.UpdateCash(refund, Settings.ShiftCashUpdateInAccountNo, 90, (int)CashOperations.CashSalesPayment, Users.CurrentUser.Id, 15, 3, null, Functions.CashInOrOut.Out, "<FirstInsertedID>", 10, (int)CashOperations.SalesDiscount);
            s = Statements(refund);
            Assert.StartsWith("Update CashAccounts Set Balance -=90,", Sql(s[0]));
            Assert.StartsWith("INSERT INTO CashDeductions", Sql(s[2]));
            Assert.Contains("VALUES (10, 15, 202,", Sql(s[2]));

            // No discount: no deduction row. Cash put in another account than the shift's: the shift is left alone.
            var plain = new IdeaBulkSql(false, true);
            Functions.UpdateCash(plain, Settings.ShiftCashUpdateInAccountNo, 50, (int)CashOperations.CashSalesPayment, 7, 0, -1, null, Functions.CashInOrOut.In, "<FirstInsertedID>", 0, (int)CashOperations.SalesDiscount);
            Functions.UpdateCash(plain, 9, 50, (int)CashOperations.Exchange, 7, 0);
            s = Statements(plain);
            Assert.Equal(new[] { "Update CashAccounts", "Update Shifts", "Update CashAccounts" }, s.Select(x => Sql(x).Substring(0, Sql(x).IndexOf(' ', 7))));
            Assert.EndsWith("Where ID=9", Sql(s[2]));
        }

        [Fact]
        public void SaleTakesStockFromTheSoldExpiryAndAReturnBringsItBack()
        {
            var expiry = new DateTime(2027, 5, 15);

            // Pos.SaveTicket, expirable line: 2 packs 3 units of item 1001 out of the default store, 15 = customer, 3 = PIN employee.
            var sale = new IdeaBulkSql(false, true);
            Functions.ItemWork(sale, Functions.StockInOrOut.Out, Settings.DefaultStore, 1001, 2, 3, 25, 18, ItemOperations.sales, 10, expiry, true, 15, 3, -1, "");
            var s = Statements(sale);
            Assert.Equal(new[] { "Get", "Then", "Else" }, s.Select(x => (string)x["Kind"]));
            Assert.Equal("Select Id From Work WITH (NOLOCK) Where Item_ID=1001 and StoreID=2 And Exp_Date='2027/05/28'", Sql(s[0]));
            Assert.Equal("Select Id From Work WITH (NOLOCK) Where Packs=0 And Units=0", (string)s[0]["UpdateString"]);
            Assert.StartsWith("Update Work Set Item_ID=1001, Packs=Packs+-2, Units=Units+-3, StoreID=2, Exp_Date='2027/05/28', LastCostPrice=18, LastSalesPrice=25, LastOperation=1,", Sql(s[1]));
            Assert.Contains("LastUserID=7, LastBranchID=3, LastEmployeeID=3 Where ID=<LastGet>[0]", Sql(s[1]));
            Assert.Contains("Values (1001, 2, -2, -3, '2027/05/28', 18, 25, 1,", Sql(s[2]));

            // Returned: back into the same expiry, as a sales return.
            var back = new IdeaBulkSql(false, true);
            Functions.ItemWork(back, Functions.StockInOrOut.In, Settings.DefaultStore, 1001, 2, 3, 25, 18, ItemOperations.salesReturn, 10, expiry, true, 15, 3, -1, "");
            s = Statements(back);
            Assert.StartsWith("Update Work Set Item_ID=1001, Packs=Packs+2, Units=Units+3,", Sql(s[1]));
            Assert.Contains("LastOperation=2,", Sql(s[1]));

            // Non-expirable line: one work row per item and store.
            var plain = new IdeaBulkSql(false, true);
            Functions.ItemWork(plain, Functions.StockInOrOut.Out, Settings.DefaultStore, 1002, 1, 0, 40, 30, ItemOperations.sales, 1, true, 15, 3, -1);
            s = Statements(plain);
            Assert.Equal("Select Id From Work WITH (NOLOCK) Where Item_ID=1002 and StoreID=2", Sql(s[0]));
            Assert.StartsWith("Update Work Set Item_ID=1002, Packs=Packs+-1, Units=Units+0, StoreID=2, Exp_Date=NULL,", Sql(s[1]));

            // Service items (SaveTicket passes Workable = !ServiceItem): no stock moves, the item card records what was sold.
            foreach (var withExpiry in new[] { true, false })
            {
                var service = new IdeaBulkSql(false, true);
                if (withExpiry)
                    Functions.ItemWork(service, Functions.StockInOrOut.Out, Settings.DefaultStore, 1003, 2, 1, 25, 18, ItemOperations.sales, 10, expiry, false, 15, 3, -1, "");
                else
                    Functions.ItemWork(service, Functions.StockInOrOut.Out, Settings.DefaultStore, 1003, 2, 1, 25, 18, ItemOperations.sales, 10, false, 15, 3, -1);
                s = Statements(service);
                Assert.Equal(new[] { "Get", "Then" }, s.Select(x => (string)x["Kind"]));
                Assert.DoesNotContain(s, x => Sql(x).Contains("Work Set") || Sql(x).Contains("Into Work"));
                Assert.Contains("INSERT INTO", Sql(s[1]));
                Assert.Contains(", 1003, 1, -2, 25, -1, '<LocalTime>', <LastGet>[0], <LastGet>[1], 15, 2,", Sql(s[1]));
            }
        }
    }
}
