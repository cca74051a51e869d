/*
 * Checks the SQL that Functions.UpdateCash queues into an IdeaBulkSql. Batch.Statements reads it
 * back by serialising the batch with BuildRequest and listing each statement's Kind and Sql. Both
 * tests first set the static Settings for the shift cash account and the machine name, because the
 * generated SQL reads them. A transfer is two UpdateCash calls, one out of an account and one into
 * another, and the batch shows after which of them the shift's cash is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Privemex.Framework;
using Xunit;

namespace Fly.Tests
{
    /// <summary>
    /// Builds a request with empty arguments only to reach its Statements array; the request's
    /// other fields are ignored.
    /// </summary>
    static class Batch
    {
        /// <summary>The statements of a batch as the server receives them: (Kind, Sql).</summary>
        internal static List<(string Kind, string Sql)> Statements(IdeaBulkSql bulk)
            => JObject.Parse(bulk.BuildRequest("", "", false, "", 0, DateTime.Now, "", ""))["Statements"]
                .Select(s => ((string)s["Kind"], (string)s["Sql"])).ToList();
    }

    /// <summary>Functions.UpdateCash: what the cash windows write to cash accounts and the open shift.</summary>
    public class CashRulesTests
    {
        [Fact]
        public void CashTransferTakesFromOneAccountGivesToTheOtherAndKeepsTheShiftCash()
        {
            // CashTransfer.Save_Click between two accounts of this branch; account 1 holds the shift's cash.
            Settings.ShiftCashUpdateInAccountNo = 1;
            Settings.MachineName = "POS1";
            var bulk = new IdeaBulkSql(true, false, true);
            // Account 1 is the shift's cash account, so taking 250.5 from it queues the balance
            // decrease and then a Shifts update.
            Functions.UpdateCash(bulk, 1, 250.5, (int)CashOperations.CashTransferOut, 7, 3, 12, null, Functions.CashInOrOut.Out, null, 0, 0);
            // Account 4 is not the shift account, so this call adds only its increase: three
            // statements in all.
            Functions.UpdateCash(bulk, 4, 250.5, (int)CashOperations.CashTransferIn, 7, 3, 12, null, Functions.CashInOrOut.In, null, 0, 0);

            var s = Batch.Statements(bulk);
            Assert.Equal(new[] { "Exec", "Exec", "Exec" }, s.Select(x => x.Kind));
            // The null memo is written as an empty quoted string, and <LocalTime> stays a
            // placeholder rather than a client time.
            Assert.Equal("Update CashAccounts Set Balance -=250.5, LastDealerID=3, LastOperation=81, LastUserID=7, LastEmployeeId=12, LastzMemo='', "
                + "LastzTime='<LocalTime>', LastMachineName='POS1', LastTicketID=NULL Where ID=1", s[0].Sql);
            // The shift's Cash is copied from the account's new Balance inside the batch, and the
            // shift is named through the server cache key CurrentShiftIDFor_1.
            Assert.Equal("Update Shifts Set Cash=(Select Balance from CashAccounts WITH (NOLOCK) Where ID=1) Where id=<ServerCache>[CurrentShiftIDFor_1]", s[1].Sql);
            Assert.StartsWith("Update CashAccounts Set Balance +=250.5, LastDealerID=3, LastOperation=82,", s[2].Sql);
            Assert.EndsWith(" Where ID=4", s[2].Sql);

            // The same transfer on a machine whose decimal separator is a comma: the SQL still reads 250.5.
            var culture = CultureInfo.CurrentCulture;
            // The finally block puts the culture back so other tests in the process do not run
            // under de-DE.
            try
            {
                // de-DE prints 250.5 as 250,5, and a comma there would split the SET list, so the
                // amount has to be formatted independently of culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var comma = new IdeaBulkSql(true, false, true);
                Functions.UpdateCash(comma, 1, 250.5, (int)CashOperations.CashTransferOut, 7, 3, 12, null, Functions.CashInOrOut.Out, null, 0, 0);
                Assert.StartsWith("Update CashAccounts Set Balance -=250.5, LastDealerID=3,", Batch.Statements(comma)[0].Sql);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void AWithdrawalKeepsItsTypedMemoSafeInTheSql()
        {
            Settings.ShiftCashUpdateInAccountNo = 1;
            Settings.MachineName = "POS1";

            // CashOthers: the owner takes money, with a typed memo.
            var owner = new IdeaBulkSql(false, true);
            // This uses the shorter overload, with a zero dealer and employee.
            Functions.UpdateCash(owner, 9, 100, (int)CashOperations.OwnerTookMoney, 7, 0, 0, "Owner's rent", Functions.CashInOrOut.Out);
            var s = Batch.Statements(owner);
            // Account 9 is not the shift account, so no Shifts update follows.
            Assert.Single(s);
            Assert.Contains("Balance -=100,", s[0].Sql);
            // The apostrophe is doubled, the SQL escape that keeps the memo inside its quotes.
            Assert.Contains("LastzMemo='Owner''s rent'", s[0].Sql);
        }
    }
}
