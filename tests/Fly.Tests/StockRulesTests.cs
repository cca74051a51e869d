/*
 * Tests the SQL statements Functions.ItemWork queues in an IdeaBulkSql batch for store transfers,
 * purchases, stock adjustments and card-only records, then checks how ItemOperations and
 * ProfitMethods list their members, and how Offers.Init builds its offer list from a query answer.
 * ItemWork copies the static current user, branch and machine name into each statement, so every
 * stock test first calls Start. The tests read each statement's Kind and Sql through
 * Batch.Statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Privemex.Framework;
using Xunit;

namespace Fly.Tests
{
    /// <summary>Functions.ItemWork: the stock movements of store transfers, stock adjustment, purchases and item-card changes.</summary>
    public class StockRulesTests
    {
        /// <summary>
        /// The date is 14 May, yet the expected SQL says '2027/05/28', so any day of May 2027 maps
        /// to the same Work row.
        /// </summary>
        static readonly DateTime Expiry = new DateTime(2027, 5, 14);

        /// <summary>
        /// SalesRulesTests sets user 7 and branch 3 on the same statics, so these values must be
        /// set again inside each test rather than once for the class.
        /// </summary>
        static void Start()
        {
            Users.CurrentUser = new Users.UserClass { Id = 5 };
            Settings.BranchCurrent = new BranchesClass { ID = 2 };
            Settings.MachineName = "POS1";
        }

        [Fact]
        public void StoreTransferTakesTheStockOutOfOneStoreAndIntoTheOther()
        {
            // StoreTransfer's save in one step: 3 packs 4 units of item 30 expiring May 2027 from store 1 to store 2.
            Start();
            var bulk = new IdeaBulkSql(true, false, true);
            // Quantities are passed positive; the direction decides the sign, so Out with 3 packs
            // and 4 units becomes Packs+-3 and Units+-4.
            Functions.ItemWork(bulk, Functions.StockInOrOut.Out, 1, 30, 3, 4, 25, 18, ItemOperations.storeTransferOut, 10, Expiry);
            Functions.ItemWork(bulk, Functions.StockInOrOut.In, 2, 30, 3, 4, 25, 18, ItemOperations.storeTransferIn, 10, Expiry);

            var s = Batch.Statements(bulk);
            // Each stockable ItemWork call adds three statements: a Get that looks up the Work
            // row's Id, a Then that updates it (Where ID=<LastGet>[0]) and an Else that inserts
            // the row when none is found.
            Assert.Equal(new[] { "Get", "Then", "Else", "Get", "Then", "Else" }, s.Select(x => x.Kind));
            // One Work row per item, store and expiry month (kept on the 28th).
            Assert.Equal("Select Id From Work WITH (NOLOCK) Where Item_ID=30 and StoreID=1 And Exp_Date='2027/05/28'", s[0].Sql);
            Assert.StartsWith("Update Work Set Item_ID=30, Packs=Packs+-3, Units=Units+-4, StoreID=1, Exp_Date='2027/05/28', LastCostPrice=18, LastSalesPrice=25, LastOperation=151,", s[1].Sql);
            // The call passes no card or employee, so the row records LastCardID=Null and
            // LastEmployeeID=-1.
            Assert.EndsWith("LastCardID=Null, LastMachineName='POS1', LastUserID=5, LastBranchID=2, LastEmployeeID=-1 Where ID=<LastGet>[0]", s[1].Sql);
            // A new row is inserted with the same signed amounts, so stock taken from an empty
            // store starts at -3 packs and -4 units.
            Assert.EndsWith("Values (30, 1, -3, -4, '2027/05/28', 18, 25, 151, '<LocalTime>', Null, 'POS1', 5, 2, -1, '')", s[2].Sql);
            Assert.Equal("Select Id From Work WITH (NOLOCK) Where Item_ID=30 and StoreID=2 And Exp_Date='2027/05/28'", s[3].Sql);
            Assert.StartsWith("Update Work Set Item_ID=30, Packs=Packs+3, Units=Units+4, StoreID=2,", s[4].Sql);
            Assert.Contains("LastOperation=152,", s[4].Sql);
            Assert.EndsWith("Values (30, 2, 3, 4, '2027/05/28', 18, 25, 152, '<LocalTime>', Null, 'POS1', 5, 2, -1, '')", s[5].Sql);
        }

        [Fact]
        public void BatchNumbersNonExpiringItemsAndCardOnlyRecords()
        {
            Start();

            // Purchasesinvoice: a line with a batch number, received from supplier 40 by employee 9.
            var purchase = new IdeaBulkSql(false, true);
            // After Workable come the card (40), the employee (9), a user override (-1 keeps the
            // current user 5) and the batch number.
            Functions.ItemWork(purchase, Functions.StockInOrOut.In, 1, 30, 6, 0, 25, 18, ItemOperations.purchases, 10, Expiry, Workable: true, 40, 9, -1, "B'7");
            var s = Batch.Statements(purchase);
            Assert.Contains("LastCardID=40, LastMachineName='POS1', LastUserID=5, LastBranchID=2, LastEmployeeID=9, ", s[1].Sql);
            // The quote in B'7 is doubled. A new expiry replaces the batch list, an unseen batch
            // is appended after ':-:' (or stands alone when the list is empty), and a batch
            // already listed is kept as is.
            Assert.Contains("BatchNumbers=CASE WHEN Exp_Date<>'2027/05/28' THEN 'B''7' WHEN CHARINDEX('B''7', BatchNumbers)=0 THEN "
                + "CASE WHEN BatchNumbers IS NULL OR BatchNumbers='' THEN 'B''7' ELSE BatchNumbers+':-:B''7' END ELSE BatchNumbers END", s[1].Sql);
            Assert.EndsWith("Values (30, 1, 6, 0, '2027/05/28', 18, 25, 31, '<LocalTime>', 40, 'POS1', 5, 2, 9, 'B''7')", s[2].Sql);

            // StockAdjustment of an item without expiry: one Work row per item and store.
            var adjustment = new IdeaBulkSql(false, true);
            // This overload has no expiry, and its last argument 6 replaces the current user 5 as
            // LastUserID.
            Functions.ItemWork(adjustment, Functions.StockInOrOut.Out, 1, 31, 2, 0, 12, 8, ItemOperations.stockAdjustMinus, 1, true, 0, 9, 6);
            s = Batch.Statements(adjustment);
            Assert.Equal("Select Id From Work WITH (NOLOCK) Where Item_ID=31 and StoreID=1", s[0].Sql);
            Assert.StartsWith("Update Work Set Item_ID=31, Packs=Packs+-2, Units=Units+0, StoreID=1, Exp_Date=NULL,", s[1].Sql);
            Assert.Contains("LastUserID=6,", s[1].Sql);

            // Not workable: only the item card records the movement, beside the stock read from Work; Work is not touched.
            // ProductsModifyAverageCost (no expiry) and Purchasesinvoice's edit of an expiring item.
            var cost = new IdeaBulkSql(false, true);
            Functions.ItemWork(cost, Functions.StockInOrOut.In, 1, 30, 0, 0, 25, 21.5, ItemOperations.itemChangeAverageCost, 10, false, 0, 9);
            Functions.ItemWork(cost, Functions.StockInOrOut.Out, 1, 30, 5, 2, 25, 18, ItemOperations.purchaseEditReturnItem, 10, Expiry, Workable: false, 0, -1, -1, "");
            s = Batch.Statements(cost);
            // Without Workable, each call adds only a Get, which reads the item's stock, and a
            // Then that inserts the card row. There is no Else, because nothing is inserted into
            // Work.
            Assert.Equal(new[] { "Get", "Then", "Get", "Then" }, s.Select(x => x.Kind));
            Assert.DoesNotContain(s, x => x.Sql.Contains("Work Set") || x.Sql.Contains("Into Work"));
            Assert.Contains("WHERE items.id=30 GROUP BY Parts", s[0].Sql);
            // Here the cost 21.5 comes first, and the quantities are 0 because nothing moved. The
            // stock columns come from <LastGet>[0] and <LastGet>[1].
            Assert.EndsWith($"VALUES (21.5, Null, 30, {(int)ItemOperations.itemChangeAverageCost}, 0, 25, 0, '<LocalTime>', <LastGet>[0], <LastGet>[1], Null, 1, Null, Null , 'POS1' , 5,2,9)", s[1].Sql);
            // The Out direction stores the 5 packs and 2 units as -5 and -2.
            Assert.EndsWith($"VALUES (18, '2027/05/28', 30, {(int)ItemOperations.purchaseEditReturnItem}, -5, 25, -2, '<LocalTime>', <LastGet>[0], <LastGet>[1], Null, 1, Null, Null, 'POS1', 5, 2,-1)", s[3].Sql);
        }

        [Fact]
        public void ItemMovementListsEachOperationOnceAndTheProfitPickerNamesTheChosenMethod()
        {
            // ProductDataControl's Item Movement and the products operations report key each GetValues entry; the picker shows GetNames[id].
            var operations = new Dictionary<int, string>();
            // Dictionary.Add throws on a duplicate key, so two ItemOperations members sharing one
            // value would fail the test.
            foreach (int op in Enum.GetValues(typeof(ItemOperations))) operations.Add(op, ((ItemOperations)op).ToString());
            Assert.Equal("salesReturn", operations[2]);
            // GetNames is ordered by value, so indexing it by the value gives the right name only
            // while ProfitMethods numbers its members from 0 without gaps.
            Assert.Equal("fixedValue", Enum.GetNames(typeof(ProfitMethods))[(int)ProfitMethods.fixedValue]);
        }
    }

    /// <summary>Offers.Init: the offers the POS applies, from the OffersLoader query's answer.</summary>
    public class OffersLoaderTests
    {
        [Fact]
        public void LoadsEachActiveOfferOfThisBranchOnceWithItsScopeAndDiscount()
        {
            // With branch 2, row 1 (null Branches) and row 2 ('1,2') should load. Row 3 ('1,12')
            // must not, so the list has to be split rather than searched for the text 2. Row 4 is
            // inactive.
            Settings.BranchCurrent = new BranchesClass { ID = 2 };
            // The table as ItemsLoader.LoadItems receives it (Gets[12]), columns of CacheHandler's "OffersLoader".
            var answer = IdeaBulkSql.ReadAnswer(JObject.Parse(@"{ 'IsSuccessful': true, 'Gets': [ { 'Table': {
                'Columns': [ { 'Name': 'ID', 'Type': 'Int32' }, { 'Name': 'OfferName', 'Type': 'String' }, { 'Name': 'DateFrom', 'Type': 'String' }, { 'Name': 'DateTo', 'Type': 'String' },
                             { 'Name': 'Branches', 'Type': 'String' }, { 'Name': 'OfferScope', 'Type': 'Int32' }, { 'Name': 'ScopeID', 'Type': 'String' }, { 'Name': 'DiscountType', 'Type': 'Int32' },
                             { 'Name': 'OfferDiscountPercent', 'Type': 'Double' }, { 'Name': 'OfferMinimumQuantity', 'Type': 'Int32' }, { 'Name': 'LastPiecesCount', 'Type': 'Int32' },
                             { 'Name': 'Tarteeb', 'Type': 'Int32' }, { 'Name': 'ActiveTillStockLast', 'Type': 'Boolean' }, { 'Name': 'IsActive', 'Type': 'Boolean' } ],
                'Rows': [
                [ 1, 'Buy 3 pay 2', '2026/01/01 00:00:00', '2026/12/31 23:59:59', null, 0, '5,6', 1, 100.0, 3, 1, 1, false, true ],
                [ 2, 'Supplier week', '2026/03/01 00:00:00', '2026/03/08 00:00:00', '1,2', 1, '40', 0, 10.0, 1, 0, 2, true, true ],
                [ 3, 'Other branches', '2026/01/01 00:00:00', '2026/12/31 00:00:00', '1,12', 0, '5', 0, 5.0, 1, 0, 3, false, true ],
                [ 4, 'Stopped', '2026/01/01 00:00:00', '2026/12/31 00:00:00', '', 0, '5', 0, 5.0, 1, 0, 4, false, false ]
                ] } } ] }"));

            Offers.Init(answer.Gets[0].Table);

            // Offers.TryGetOffer needs ItemsLoader, whose IdeaMessage field cannot be made under Mono: read the loaded list.
            var offers = (List<Offers.OfferClass>)typeof(Offers).GetField("_Offers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(new[] { 1, 2 }, offers.Select(o => o.OfferID));
            // Scope 0 reads as Item and 1 as Supplier; discount type 1 reads as DiscountOnLast and
            // 0 as DiscountOnAll. ScopeID '5,6' becomes the ints 5 and 6.
            Assert.Equal("Item", offers[0].OfferScope);
            Assert.Equal(new[] { 5, 6 }, offers[0].ScopeIDs);
            Assert.Equal("DiscountOnLast", offers[0].DiscountType);
            Assert.Equal((3, 1, 100.0), (offers[0].OfferMinimumQuantity, offers[0].LastPiecesCount, offers[0].OfferDiscountPercent));
            // DateTo keeps its time of day, so the offer runs until 23:59:59 rather than ending at
            // midnight.
            Assert.Equal(new DateTime(2026, 12, 31, 23, 59, 59), offers[0].EndDate);
            Assert.Equal("Supplier", offers[1].OfferScope);
            Assert.Equal("DiscountOnAll", offers[1].DiscountType);
            Assert.Equal(new DateTime(2026, 3, 1), offers[1].StartDate);
            Assert.True(offers[1].ActiveTillStockLast);
        }
    }
}
