/*
 * Covers IdeaBulkSql from both ends. Statements queued through Get, Exec and the conditional calls
 * are serialised by BuildRequest into a JSON request. A server answer parsed by ReadAnswer goes to
 * OnAnswer, which raises Results with a BulkSqlResult. The answer tests subscribe to Results and
 * build a request before calling OnAnswer. The cases cover statement order and request fields,
 * typed tables and chained results, refusals and aborts, Execute without a connection, and one
 * batch object reused for a second action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Privemex.Framework;
using Xunit;

namespace Fly.Tests
{
    public class IdeaBulkSqlTests
    {
        [Fact]
        public void ABatchBuiltAsTheBrowserDeletesSerialisesInOrder()
        {
            // IdeaBrowser's delete: look for the record's uses, then deactivate or delete it.
            var sql = new IdeaBulkSql(true, true, true, "BrowserDelete");
            sql.Get("Select ID From PosItems Where ItemID=7");
            sql.WhenOneOrMoreSuccessThen("Update Items Set IsActive=0 Where ID=7");
            sql.WhenAllFailedThen("Delete from Items Where ID=7");
            // The extra arguments become ServerCacheName and ServerCacheValue on this statement,
            // index 3. CurrentShiftIDFor_1 is the key the cash SQL reads as
            // <ServerCache>[CurrentShiftIDFor_1].
            sql.Exec("Insert Into Shifts (AccountID) Values (1)", "CurrentShiftIDFor_1", "<InsertedID>");
            // Then follows this Exec and uses <LastInsertedID>, the placeholder for that insert's
            // ID.
            sql.Then("Update Shifts Set Cash=0 Where ID=<LastInsertedID>");
            sql.Commit();
            // Commit counts as a statement, making six.
            Assert.Equal(6, sql.Count);

            // In order, the arguments fill AbortIfExists, RefreshCaches, RebuildCaches,
            // SubAccount, a number, LocalTime, Login and a token; the number and the token are not
            // read back here.
            JObject request = JObject.Parse(sql.BuildRequest("Select 1 Where 0=1", "itemsLoader", true, "branch2", 20,
                new DateTime(2026, 12, 10, 9, 30, 0), "shop1", "token1"));

            Assert.Equal("BrowserDelete", (string)request["Identifier"]);
            Assert.True((bool)request["Transaction"]);
            Assert.Equal("shop1", (string)request["Login"]);
            Assert.Equal("branch2", (string)request["SubAccount"]);
            Assert.Equal("Select 1 Where 0=1", (string)request["AbortIfExists"]);
            Assert.Equal("itemsLoader", (string)request["RefreshCaches"]);
            Assert.True((bool)request["RebuildCaches"]);
            // LocalTime is serialised as yyyy-MM-dd HH:mm:ss in 24-hour time.
            Assert.Equal("2026-12-10 09:30:00", (string)request["LocalTime"]);
            var kinds = request["Statements"].Select(x => (string)x["Kind"]).ToArray();
            Assert.Equal(new[] { "Get", "WhenOneOrMoreSuccessThen", "WhenAllFailedThen", "Exec", "Then", "Commit" }, kinds);
            Assert.Equal("CurrentShiftIDFor_1", (string)request["Statements"][3]["ServerCacheName"]);
            Assert.Equal("<InsertedID>", (string)request["Statements"][3]["ServerCacheValue"]);
        }

        [Fact]
        public void AnAnswerComesBackThroughResultsWithTablesIdsAndChainedResults()
        {
            var bulk = new IdeaBulkSql(false, true);
            BulkSqlResult received = null;
            // Results is how the answer reaches the caller; received stays null if it is never
            // raised.
            bulk.Results += (s, e) => received = e.Result;
            // A request is built, with nothing queued, before the answer is delivered.
            bulk.BuildRequest("", "", false, "", 0, DateTime.Now, "", "");

            // Columns carry a name and a type name, so ReadAnswer builds typed columns: Int32
            // cells read with Field<int> and the ISO date text becomes a DateTime. The third table
            // repeats ID and IsImported.
            bulk.OnAnswer(IdeaBulkSql.ReadAnswer(JObject.Parse(@"{
                'Id': 1, 'IsSuccessful': true, 'ServerTime': '2026-12-10 09:30:05', 'LocalTime': '2026-12-10 09:30:00',
                'Gets': [ { 'Table': { 'Columns': [ { 'Name': 'ID', 'Type': 'Int32' }, { 'Name': 'Name', 'Type': 'String' }, { 'Name': 'Expiry', 'Type': 'DateTime' } ],
                                       'Rows': [ [ 5, 'Panadol', '2027-06-30T00:00:00' ], [ 6, null, null ] ] } },
                          { 'Table': { 'Columns': [ { 'Name': 'ID', 'Type': 'Int32' } ], 'Rows': [] } },
                          { 'Table': { 'Columns': [ { 'Name': 'ID', 'Type': 'Int32' }, { 'Name': 'IsImported', 'Type': 'Boolean' }, { 'Name': 'ID', 'Type': 'Int32' }, { 'Name': 'IsImported', 'Type': 'Boolean' } ],
                                       'Rows': [ [ 1, true, 2, false ] ] } } ],
                'Execs': [ { 'RowsAffected': 1, 'LastInsertedID': 1207, 'Then': { 'Gets': [ { 'Columns': [ { 'Name': 'Total', 'Type': 'Double' } ], 'Rows': [ [ 12 ] ] } ],
                                                                                  'Execs': [ { 'RowsAffected': 3, 'LastInsertedID': 0 } ] } } ],
                'WhenAllComplete': 'OneOrMoreSuccess' }")), true);

            Assert.True(received.IsSuccessful);
            Assert.True(received.Gets[0].HasRecords);
            Assert.Equal("Panadol", received.Gets[0].Table.Rows[0]["Name"]);
            Assert.Equal(5, received.Gets[0].Table.Rows[0].Field<int>("ID"));
            Assert.Equal(new DateTime(2027, 6, 30), received.Gets[0].Table.Rows[0].Field<DateTime>("Expiry"));
            // A JSON null becomes DBNull.Value, as in any ADO.NET DataTable.
            Assert.Equal(DBNull.Value, received.Gets[0].Table.Rows[1]["Name"]);
            // An empty Rows array gives HasRecords false.
            Assert.False(received.Gets[1].HasRecords);
            // The start's itemsLoader repeats IsImported and branchIdentity two ID columns: they load, each value at its index,
            // the repeat named with an X as the stock count reads its second Name (NameX).
            Assert.Equal(new object[] { 1, true, 2, false }, received.Gets[2].Table.Rows[0].ItemArray);
            // The repeated ID is renamed IDX because a DataTable cannot hold two columns with one
            // name, yet each value keeps its index.
            Assert.Equal("IDX", received.Gets[2].Table.Columns[2].ColumnName);
            Assert.Equal(1207, received.Execs[0].LastInsertedID);
            // Top-level Gets wrap each table in a Table property, while a Then block's Gets are
            // bare tables; both shapes are read.
            Assert.Equal(12.0, received.Execs[0].Then.Gets[0].Rows[0].Field<double>("Total"));
            Assert.Equal(3, received.Execs[0].Then.Execs[0].RowsAffected);
            Assert.Equal(WhenBulkCompleteResultEnum.OneOrMoreSuccess, received.WhenAllComplete.BulkCompleteResult);
            // ServerTime is parsed from the answer's text, not taken from the local clock.
            Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 5), received.ServerTime);
        }

        [Fact]
        public void ARefusedOrAbortedBatchIsNotSuccessful()
        {
            var bulk = new IdeaBulkSql(false, true);
            BulkSqlResult received = null;
            bulk.Results += (s, e) => received = e.Result;
            bulk.BuildRequest("", "", false, "", 0, DateTime.Now, "", "");

            // The message is copied to both the result and the batch's LastErrorMessage, and Gets
            // is an empty list rather than null.
            bulk.OnAnswer(IdeaBulkSql.ReadAnswer(JObject.Parse("{ 'Id': 2, 'IsSuccessful': false, 'LastErrorMessage': 'subscriptionRequired' }")), true);
            Assert.False(received.IsSuccessful);
            Assert.Equal("subscriptionRequired", received.LastErrorMessage);
            Assert.Equal("subscriptionRequired", bulk.LastErrorMessage);
            Assert.Empty(received.Gets);

            // Abort is reported separately from IsSuccessful; here both are true.
            bulk.OnAnswer(IdeaBulkSql.ReadAnswer(JObject.Parse("{ 'Id': 3, 'IsSuccessful': true, 'Abort': true }")), true);
            Assert.True(received.Abort);
        }

        [Fact]
        public void WithNoConnectionTheBatchFailsThroughResults()
        {
            // With the null final argument there is no connection to send through.
            var bulk = new IdeaBulkSql(false, true, false, "", null);
            BulkSqlResult received = null;
            bulk.Results += (s, e) => received = e.Result;
            bulk.Get("Select 1");
            // Failure shows three ways: Execute returns false, affected is 0 and message is
            // ConnectionFailed. Results is still raised, with an unsuccessful result.
            Assert.False(bulk.Execute(out int affected, out string message));
            Assert.False(received.IsSuccessful);
            Assert.Equal("ConnectionFailed", message);
            Assert.Equal(0, affected);
        }

        [Fact]
        public void AKeptBatchSendsEachActionsStatementsOnceToItsOwnHandlers()
        {
            // Remarks (Remarks.xaml.cs) keeps one IdeaBulkSql: it loads the remarks, then the user adds one.
            var bulk = new IdeaBulkSql(false, true);
            var answered = new List<string>();
            // The first action is this Get and the Results handler subscribed below.
            bulk.Get("select ID,Remark from Remarks");
            bulk.Results += (s, e) => answered.Add("load");
            bulk.BuildRequest("", "", false, "", 0, DateTime.Now, "", "");
            // After this answer the sent Get is gone: the next request holds only the new Exec.
            bulk.OnAnswer(new BulkSqlResult { IsSuccessful = true }, true);

            // <LocalTime> stays a placeholder in the queued SQL, as in the cash statements.
            bulk.Exec("insert into Remarks (Remark,zTime) values ('Call the supplier','<LocalTime>')");
            // A second subscription; answered shows each answer reaching only its own action's
            // handler, load then add, with no handler run twice.
            bulk.Results += (s, e) => answered.Add("add");
            JObject request = JObject.Parse(bulk.BuildRequest("", "", false, "", 0, DateTime.Now, "", ""));
            bulk.OnAnswer(new BulkSqlResult { IsSuccessful = true }, true);

            Assert.Equal(new[] { "Exec" }, request["Statements"].Select(x => (string)x["Kind"]));
            Assert.Equal(new[] { "load", "add" }, answered);
        }
    }
}
