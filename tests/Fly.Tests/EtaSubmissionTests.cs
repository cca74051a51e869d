/*
 * Submits e-receipts through ElectronicReceiptEG to an EtaApiServer started on a free loopback
 * port, which answers both token requests and receipt submissions. The constructor starts the
 * server and points the Settings identity and API URLs at it; Dispose stops it. xUnit builds a new
 * instance for each test, so every test gets its own server and freshly set URLs. Receipt builds a
 * two-line sale and seals it with a uuid from Serialize and Sha256. The tests call RegisterPOS for
 * a token and pass it to SignSalesTickets with the receipt texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using EtaApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fly.Tests
{
    /// <summary>E-receipts through ElectronicReceiptEG, against the stand-in of the ETA's identity and API servers on this machine.</summary>
    public class EtaSubmissionTests : IDisposable
    {
        readonly EtaApiServer server;

        public EtaSubmissionTests()
        {
            // Port 0 lets the system pick an unused port. The listener is stopped at once so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Only client id pos-client with secret pos-secret is registered, which matches
            // PosClient's default secret.
            server = new EtaApiServer(url + "/", new Dictionary<string, string> { ["pos-client"] = "pos-secret" });
            server.Start();
            // Both settings get the same base URL because one server answers both roles.
            Settings.EtaPreprodIdentityUrl = Settings.EtaPreprodApiUrl = url;
        }

        public void Dispose() => server.Stop();

        /// <summary>
        /// Every client uses device serial POS-0001, the same deviceSerialNumber the receipt's
        /// seller carries. Only the secret varies.
        /// </summary>
        static ElectronicReceiptEG PosClient(string secret = "pos-secret") => new ElectronicReceiptEG("Windows", "POS-0001", "pos-client", secret);

        /// <summary>A sale of two lines, built as Pos.geteReceiptJSON builds it: uuid = SHA-256 of the ETA serialization with uuid "".</summary>
        static string Receipt(string number, Action<SalesReceipt> alter = null)
        {
            // Each line is (code, name, quantity, price, discount percent). Panadol: sale 2 × 25 =
            // 50, discount 10% = 5, net 45, tax round(45 × 0.14, 5) = 6.3, total 51.3. Vitamin C:
            // sale 40, net 40, tax 5.6, total 45.6.
            var items = new[] { ("1001", "Panadol", 2.0, 25.0, 10.0), ("1002", "Vitamin C", 1.0, 40.0, 0.0) }.Select(l =>
            {
                var (code, name, quantity, price, discount) = l;
                double sale = quantity * price, off = sale * discount / 100, net = sale - off, tax = Math.Round(net * 0.14, 5);
                return new ReceiptItemData
                {
                    internalCode = code, description = name, itemType = "EGS", itemCode = "EG-100200300-" + code, unitType = "CS",
                    quantity = quantity, unitPrice = price, totalSale = sale, netSale = net, total = net + tax, valueDifference = 0,
                    itemDiscountData = new List<ReceiptItemDiscountData> { new ReceiptItemDiscountData { description = "null", amount = 0 } },
                    commercialDiscountData = new List<ReceiptCommercialDiscountData> { new ReceiptCommercialDiscountData { description = "discount", amount = off }, new ReceiptCommercialDiscountData { description = "extraDiscount", amount = 0 } },
                    taxableItems = new List<ReceiptRTaxableItem> { new ReceiptRTaxableItem { taxType = "T1", subType = "V009", rate = 14, amount = tax } },
                };
            }).ToList();
            // The totals sum the lines: totalSales 90, totalCommercialDiscount 5, T1 tax 11.9,
            // netAmount 85, totalAmount 96.9. uuid starts empty so the hash is taken over the
            // receipt with uuid "".
            var receipt = new SalesReceipt
            {
                header = new ReceiptHeader { currency = "EGP", dateTimeIssued = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), receiptNumber = number, uuid = "", previousUUID = "", orderdeliveryMode = "", sOrderNameCode = "" },
                documentType = new ReceiptDocumentType { receiptType = "S", typeVersion = "1.2" },
                seller = new ElectronicReceiptClasses.Seller { rin = "100200300", companyTradeName = "Fly Pharmacy", branchCode = "0", deviceSerialNumber = "POS-0001", activityCode = "4773",
                    branchAddress = new ElectronicReceiptClasses.BranchAddress { country = "EG", governate = "Alexandria", regionCity = "Alexandria", street = "Sample Street", buildingNumber = "1" } },
                buyer = new ElectronicReceiptClasses.Buyer { type = "P", id = "", name = "Cash Customer", mobileNumber = "01200000000", paymentNumber = number },
                itemData = items,
                paymentMethod = "C",
                totalSales = items.Sum(i => i.totalSale),
                totalCommercialDiscount = items.Sum(i => i.commercialDiscountData.Sum(d => d.amount)),
                taxTotals = new List<ReceiptRTaxTotal> { new ReceiptRTaxTotal { taxType = "T1", amount = items.Sum(i => i.taxableItems[0].amount) } },
                beneficiary = new ReceiptBeneficiary { rate = 1, amount = 1 },
                contractor = new ReceiptContractor { name = "Test_1", rate = 1, amount = 1 },
                extraReceiptDiscountData = new List<ReceiptExtraReceiptDiscountData> { new ReceiptExtraReceiptDiscountData { description = "TotalDiscount", amount = 0 } },
                netAmount = items.Sum(i => i.netSale),
                totalAmount = items.Sum(i => i.total),
            };
            // alter runs before hashing. A changed total therefore still carries a matching uuid,
            // and the server has to reject it on the totals themselves.
            alter?.Invoke(receipt);
            // Parsing numbers as decimal and leaving dates as strings keeps each number and the
            // issue time as SerializeObject wrote them, instead of turning them into double or
            // DateTime values.
            var parsing = new JsonSerializerSettings { FloatFormatHandling = FloatFormatHandling.String, FloatParseHandling = FloatParseHandling.Decimal, DateFormatHandling = DateFormatHandling.IsoDateFormat, DateParseHandling = DateParseHandling.None };
            // The uuid is the lower-case hex SHA-256 of Serialize's flattened text. The receipt is
            // then serialized again with that uuid, and this is the text that gets sent.
            receipt.header.uuid = Sha256(Serialize(JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(receipt), parsing)));
            return JsonConvert.SerializeObject(receipt);
        }

        /// <summary>Engines.GetSha256Hash (whose class needs WPF): UTF-8, lower-case hex.</summary>
        static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>The callers' SerializeToken: "NAME" then value, names upper-cased, values quoted, arrays as "NAME" then "NAME"+element.</summary>
        static string Serialize(JToken token)
        {
            if (token is JObject o)
                return string.Concat(o.Properties().Select(p =>
                {
                    // Worked example: {"a":1,"b":["x"]} becomes "A""1""B""B""x". Each array
                    // element is preceded by its property's name again.
                    string name = "\"" + p.Name.ToUpper() + "\"";
                    return name + (p.Value is JArray a ? string.Concat(a.Select(e => name + Serialize(e))) : Serialize(p.Value));
                }));
            // Strings go through JsonConvert.ToString, which quotes and escapes them.
            if (token.Type == JTokenType.String) return JsonConvert.ToString(token.Value<string>());
            // Other non-null values are quoted as their text. Nulls and any other token add
            // nothing.
            return token is JValue && token.Type != JTokenType.Null ? "\"" + token.Value<string>() + "\"" : "";
        }

        [Fact]
        public void RegisterPosGetsATokenForTheRegisteredClientOnly()
        {
            // The right secret gives a token of the form "Bearer " followed by a non-empty value.
            Assert.True(PosClient().RegisterPOS(out string token));
            Assert.StartsWith("Bearer ", token);
            Assert.True(token.Length > "Bearer ".Length);

            Assert.False(PosClient("wrong-secret").RegisterPOS(out string refusal));
            // A wrong secret is refused, and the out string carries the server's invalid_client
            // error.
            Assert.Contains("invalid_client", refusal);

            // An identity server that answers with no body (here a path the stand-in does not serve): refused, not a crash.
            Settings.EtaPreprodIdentityUrl += "/nowhere";
            Assert.False(PosClient().RegisterPOS(out refusal));
            Assert.StartsWith("Unauthorized", refusal);
        }

        [Fact]
        public void WellFormedReceiptIsAccepted()
        {
            var pos = PosClient();
            Assert.True(pos.RegisterPOS(out string token));
            string receipt = Receipt("R-0001");

            // The token and the list of receipt texts go in one call. The result reports the
            // submission and each receipt's outcome.
            var result = pos.SignSalesTickets(token, new List<string> { receipt });

            Assert.True(result.IsSuccess, result.ErrorMessage);
            Assert.False(string.IsNullOrEmpty(result.SubmissionID));
            Assert.Equal("R-0001", Assert.Single(result.AcceptedReceipts).ReceiptNumber);
            // The server kept the receipt as sent, so its compact text equals the string Receipt
            // returned.
            Assert.Equal(receipt, Assert.Single(server.Receipts).ToString(Formatting.None));
        }

        [Fact]
        public void ReceiptsBreakingTheRulesAreRejectedWithTheReason()
        {
            var pos = PosClient();
            Assert.True(pos.RegisterPOS(out string token));
            // The total is raised by 10 before hashing, so the uuid matches but the totals don't
            // add up.
            string badTotal = Receipt("R-0002", r => r.totalAmount += 10);
            // The text is changed after hashing, so the totals still add up but the uuid no longer
            // matches the content.
            string altered = Receipt("R-0003").Replace("Cash Customer", "Another Customer");

            var result = pos.SignSalesTickets(token, new List<string> { badTotal, altered });

            Assert.False(result.IsSuccess);
            Assert.Empty(result.AcceptedReceipts);
            // Rejections come back in the order the receipts were sent, each with a message naming
            // the failed field.
            Assert.Equal(new[] { "R-0002", "R-0003" }, result.RejectedReceipts.Select(r => r.ReceiptNumber));
            Assert.Contains("totalAmount", result.RejectedReceipts[0].ErrorMessage);
            Assert.Contains("uuid", result.RejectedReceipts[1].ErrorMessage);

            // One good and one bad receipt: the submission goes through and still tells which receipt was rejected, and why.
            var mixed = pos.SignSalesTickets(token, new List<string> { Receipt("R-0004"), Receipt("R-0005", r => r.totalAmount += 10) });
            // With one receipt accepted IsSuccess is true, so callers must still read
            // RejectedReceipts to learn about the rest.
            Assert.True(mixed.IsSuccess, mixed.ErrorMessage);
            Assert.Equal("R-0004", Assert.Single(mixed.AcceptedReceipts).ReceiptNumber);
            var rejected = Assert.Single(mixed.RejectedReceipts);
            Assert.Equal("R-0005", rejected.ReceiptNumber);
            Assert.Contains("totalAmount", rejected.ErrorMessage);
        }
    }
}
