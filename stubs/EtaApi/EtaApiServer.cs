// Stand-in for the Egyptian Tax Authority's identity and invoicing API servers (id[.preprod].eta.gov.eg and
// api[.preprod].invoicing.eta.gov.eg), which cannot be had here. On one HttpListener prefix it serves exactly what Fly's
// ElectronicReceiptEG and ElectronicInvoiceEG call, and does their work:
//   POST /connect/token                  form grant_type=client_credentials, client_id, client_secret -> 200 access_token;
//                                        an unknown client or wrong secret -> 400 {"error":"invalid_client"}.
//   POST /api/v1/receiptsubmissions      Bearer; {"receipts":[...]}   -> 202 {submissionId, acceptedDocuments, rejectedDocuments}
//   POST /api/v1.0/documentsubmissions   Bearer; {"documents":[...]}  -> the same, with a top-level "error" text when no
//                                        document was accepted; a payload identical to one of the last 10 minutes -> 422
//                                        {"error":"Request payload is identical to a previous payload ..."} (the texts
//                                        ElectronicInvoiceEG.SignInvoices reads).
//   GET  /api/v1.0/documents/{uuid}/raw  Bearer; the stored document with its status and validation steps.
// submissionId is null when nothing was accepted; a rejected entry carries error.details[0].{message,target}.
// Receipts are rejected unless header.receiptNumber, uuid and dateTimeIssued are given, uuid is the SHA-256 (hex) of the
// ETA serialization of the receipt with uuid "", there is an item, and the totals add up (to 0.01): totalSales,
// totalCommercialDiscount and netAmount are the items' sums, taxTotals per taxType the items' taxableItems, and
// totalAmount = netAmount + taxTotals + feesAmount - totalItemsDiscount - extraReceiptDiscountData; a return (receiptType
// R) must give as header.referenceUUID the uuid of a receipt accepted before.
// Documents are rejected without issuer.id, receiver.type, documentType (I/C/D), documentTypeVersion (0.9/1.0),
// dateTimeIssued, internalID or invoiceLines, or when their uuid (SHA-256 of the serialization without signatures) was
// already submitted; the accepted are validated at once, Valid or Invalid: a 1.0 document needs an issuer signature
// ("I", base64; the CMS itself is not verified), and the totals add up as for receipts (totalSalesAmount,
// totalDiscountAmount, netAmount, totalItemsDiscountAmount, taxTotals; totalAmount = netAmount + taxTotals
// - totalItemsDiscountAmount - extraDiscountAmount).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EtaApi
{
    public sealed class EtaApiServer : IDisposable
    {
        static readonly JsonSerializerSettings Parsing = new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None };
        const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
        readonly HttpListener listener = new HttpListener();
        readonly string root;
        readonly Dictionary<string, string> clients;
        readonly object gate = new object();
        /// <summary>
        /// Issued tokens, payload hashes, receipts and documents are held only in this object's
        /// memory, so each new server starts with none of them, unlike the ETA services, which keep
        /// what was accepted.
        /// </summary>
        readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        readonly Dictionary<string, DateTime> payloads = new Dictionary<string, DateTime>();
        readonly List<JObject> receipts = new List<JObject>();
        readonly HashSet<string> acceptedReceipts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, JObject> documents = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        Thread loop;

        /// <param name="prefix">e.g. http://127.0.0.1:5080/ ; the identity and the API are both served under it.</param>
        /// <param name="clients">client_id -> client_secret of the registered POS devices and taxpayer systems.</param>
        public EtaApiServer(string prefix, IDictionary<string, string> clients)
        {
            if (!prefix.EndsWith("/")) prefix += "/";
            listener.Prefixes.Add(prefix);
            root = new Uri(prefix).AbsolutePath.TrimEnd('/');
            this.clients = new Dictionary<string, string>(clients);
        }

        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
        /// <summary>Every receipt received, as sent, in order.</summary>
        public IList<JObject> Receipts { get { lock (gate) return receipts.ToList(); } }
        /// <summary>The accepted documents by uuid, as the raw read returns them ("document" is the document as sent).</summary>
        public IDictionary<string, JObject> Documents { get { lock (gate) return new Dictionary<string, JObject>(documents); } }

        public void Start()
        {
            listener.Start();
            loop = new Thread(Serve) { IsBackground = true, Name = "EtaApiServer" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Close();
            loop?.Join(2000);
        }

        public void Dispose() => Stop();

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                try { Handle(ctx); }
                catch (Exception e) { try { Send(ctx.Response, (500, new JObject { ["error"] = Fault("InternalError", e.Message, null) })); } catch { } }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var rq = ctx.Request;
            string path = rq.Url.AbsolutePath;
            if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) path = path.Substring(root.Length);
            path = path.TrimEnd('/').ToLowerInvariant();
            string body;
            using (var reader = new StreamReader(rq.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            bool post = rq.HttpMethod == "POST";
            Match read = Regex.Match(path, @"^/api/v1\.0/documents/([^/]+)/raw$");

            if (post && path == "/connect/token") Send(ctx.Response, IssueToken(body));
            else if (!Authorized(rq.Headers["Authorization"])) { ctx.Response.AddHeader("WWW-Authenticate", "Bearer"); Send(ctx.Response, (401, null)); }
            else if (post && path == "/api/v1/receiptsubmissions") Send(ctx.Response, SubmitReceipts(body));
            else if (post && path == "/api/v1.0/documentsubmissions") Send(ctx.Response, SubmitDocuments(body, ctx.Response));
            else if (rq.HttpMethod == "GET" && read.Success) Send(ctx.Response, ReadDocument(read.Groups[1].Value));
            else Send(ctx.Response, (404, null));
        }

        (int, JToken) IssueToken(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                form[Unescape(pair[0])] = Unescape(pair[1]);
            form.TryGetValue("grant_type", out string grant);
            form.TryGetValue("client_id", out string id);
            form.TryGetValue("client_secret", out string secret);
            if (grant != "client_credentials") return (400, new JObject { ["error"] = "unsupported_grant_type" });
            if (id == null || !clients.TryGetValue(id, out string known) || known != secret) return (400, new JObject { ["error"] = "invalid_client" });
            string token = NewId(48);
            lock (gate) tokens[token] = DateTime.UtcNow + TokenLifetime;
            return (200, new JObject { ["access_token"] = token, ["expires_in"] = (int)TokenLifetime.TotalSeconds, ["token_type"] = "Bearer", ["scope"] = "InvoicingAPI" });
        }

        bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return false;
            lock (gate) return tokens.TryGetValue(header.Substring(7).Trim(), out DateTime expires) && expires > DateTime.UtcNow;
        }

        (int, JToken) SubmitReceipts(string body)
        {
            if (!(Parse(body)?["receipts"] is JArray list) || list.Count == 0) return BadStructure("receipts");
            var accepted = new JArray();
            var rejected = new JArray();
            foreach (var receipt in list.Select(t => t as JObject ?? new JObject()))
            {
                lock (gate) receipts.Add(receipt);
                var (message, target) = CheckReceipt(receipt);
                string uuid = Text(receipt.SelectToken("header.uuid")), reference = Text(receipt.SelectToken("header.referenceUUID"));
                lock (gate)
                {
                    if (message == null && Text(receipt.SelectToken("documentType.receiptType")) == "R" && !acceptedReceipts.Contains(reference ?? ""))
                        (message, target) = ("header.referenceUUID is not the uuid of a receipt accepted before", "header.referenceUUID");
                    if (message == null) acceptedReceipts.Add(uuid);
                }
                var entry = new JObject { ["uuid"] = receipt.SelectToken("header.uuid"), ["receiptNumber"] = receipt.SelectToken("header.receiptNumber") };
                if (message == null) entry["longId"] = NewId(40);
                else entry["error"] = Rejection(Text(entry["receiptNumber"]), message, target);
                (message == null ? accepted : rejected).Add(entry);
            }
            return (202, Submission(accepted.Count > 0 ? NewId(26) : null, accepted, rejected));
        }

        static (string, string) CheckReceipt(JObject r)
        {
            foreach (var field in new[] { "header.receiptNumber", "header.uuid", "header.dateTimeIssued" })
                if (string.IsNullOrWhiteSpace(Text(r.SelectToken(field)))) return ($"{field} is required", field);
            var blank = (JObject)r.DeepClone();
            blank["header"]["uuid"] = "";
            if (!string.Equals(Sha256(Serialize(blank)), Text(r.SelectToken("header.uuid")), StringComparison.OrdinalIgnoreCase))
                return ("header.uuid is not the SHA-256 of the serialized receipt", "header.uuid");
            if (!(r["itemData"] is JArray items) || items.Count == 0) return ("itemData must hold at least one item", "itemData");
            return Totals(r, "itemData", new[] { ("totalSales", "totalSale"), ("totalCommercialDiscount", "commercialDiscountData[*].amount"), ("netAmount", "netSale") },
                Num(r["netAmount"]) + Num(r["feesAmount"]) - Num(r["totalItemsDiscount"]) - Sum(r, "extraReceiptDiscountData[*].amount"),
                "netAmount + taxTotals + feesAmount - totalItemsDiscount - extraReceiptDiscountData");
        }

        (int, JToken) SubmitDocuments(string body, HttpListenerResponse response)
        {
            if (!(Parse(body)?["documents"] is JArray list) || list.Count == 0) return BadStructure("documents");
            string payload = Sha256(body);
            lock (gate)
            {
                if (payloads.TryGetValue(payload, out DateTime at) && DateTime.UtcNow - at < TimeSpan.FromMinutes(10))
                {
                    response.AddHeader("Retry-After", ((int)(at.AddMinutes(10) - DateTime.UtcNow).TotalSeconds + 1).ToString(CultureInfo.InvariantCulture));
                    return (422, new JObject { ["error"] = "Request payload is identical to a previous payload submitted within last 10 minutes" });
                }
                payloads[payload] = DateTime.UtcNow;
            }
            string submissionId = NewId(26);
            var accepted = new JArray();
            var rejected = new JArray();
            foreach (var doc in list.Select(t => t as JObject ?? new JObject()))
            {
                string internalId = Text(doc["internalID"]);
                var unsigned = (JObject)doc.DeepClone();
                unsigned.Remove("signatures");
                string uuid = Sha256(Serialize(unsigned)), longId = NewId(40);
                var (message, target) = CheckStructure(doc);
                lock (gate)
                {
                    if (message == null && documents.ContainsKey(uuid)) (message, target) = ("A document with the same uuid was already submitted", "uuid");
                    if (message != null) { rejected.Add(new JObject { ["internalId"] = internalId, ["error"] = Rejection(internalId, message, target) }); continue; }
                    var steps = new JArray(Step("Signature validator", CheckSignature(doc)), Step("Totals validator", Totals(doc, "invoiceLines",
                        new[] { ("totalSalesAmount", "salesTotal"), ("totalDiscountAmount", "discount.amount"), ("netAmount", "netTotal"), ("totalItemsDiscountAmount", "itemsDiscount") },
                        Num(doc["netAmount"]) - Num(doc["totalItemsDiscountAmount"]) - Num(doc["extraDiscountAmount"]),
                        "netAmount + taxTotals - totalItemsDiscountAmount - extraDiscountAmount")));
                    string status = steps.All(s => Text(s["status"]) == "Valid") ? "Valid" : "Invalid";
                    documents[uuid] = new JObject
                    {
                        ["uuid"] = uuid, ["submissionUUID"] = submissionId, ["longId"] = longId, ["internalId"] = internalId,
                        ["typeName"] = doc["documentType"], ["typeVersionName"] = doc["documentTypeVersion"], ["status"] = status,
                        ["dateTimeIssued"] = doc["dateTimeIssued"], ["dateTimeReceived"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        ["validationResults"] = new JObject { ["status"] = status, ["validationSteps"] = steps },
                        ["document"] = doc.ToString(Formatting.None),
                    };
                }
                accepted.Add(new JObject { ["uuid"] = uuid, ["longId"] = longId, ["internalId"] = internalId });
            }
            var answer = Submission(accepted.Count > 0 ? submissionId : null, accepted, rejected);
            if (accepted.Count == 0) answer["error"] = "None of the submitted documents was accepted";
            return (202, answer);
        }

        static (string, string) CheckStructure(JObject doc)
        {
            foreach (var field in new[] { "issuer.id", "receiver.type", "documentType", "documentTypeVersion", "dateTimeIssued", "internalID" })
                if (string.IsNullOrWhiteSpace(Text(doc.SelectToken(field)))) return ($"{field} is required", field);
            if (!new[] { "I", "C", "D" }.Contains(Text(doc["documentType"]).ToUpperInvariant())) return ("documentType must be I, C or D", "documentType");
            if (!new[] { "0.9", "1.0" }.Contains(Text(doc["documentTypeVersion"]))) return ("documentTypeVersion must be 0.9 or 1.0", "documentTypeVersion");
            if (!(doc["invoiceLines"] is JArray lines) || lines.Count == 0) return ("invoiceLines must hold at least one line", "invoiceLines");
            return (null, null);
        }

        static (string, string) CheckSignature(JObject doc)
        {
            if (Text(doc["documentTypeVersion"]) != "1.0") return (null, null);
            var signature = doc.SelectTokens("signatures[*]").FirstOrDefault(s => Text(s.SelectToken("signatureType")) == "I");
            try { if (signature != null && Convert.FromBase64String(Text(signature.SelectToken("value"))).Length > 0) return (null, null); }
            catch (Exception) { }
            return ("A 1.0 document must carry the issuer's signature (signatureType I, a base64 CMS value)", "signatures");
        }

        /// <summary>The line sums that the totals must equal, the tax totals per type, and totalAmount = rest + taxTotals.</summary>
        static (string, string) Totals(JObject d, string lines, (string Total, string Line)[] sums, decimal totalLessTaxes, string rule)
        {
            foreach (var (total, line) in sums)
                if (Off(Num(d[total]), Sum(d, $"{lines}[*].{line}"))) return ($"{total} is not the sum of the {lines}' {line}", total);
            var lineTaxes = d.SelectTokens($"{lines}[*].taxableItems[*]").ToLookup(t => Text(t.SelectToken("taxType")), t => Num(t.SelectToken("amount")));
            var taxTotals = d.SelectTokens("taxTotals[*]").ToLookup(t => Text(t.SelectToken("taxType")), t => Num(t.SelectToken("amount")));
            foreach (var type in lineTaxes.Select(g => g.Key).Union(taxTotals.Select(g => g.Key)))
                if (Off(taxTotals[type].Sum(), lineTaxes[type].Sum())) return ($"taxTotals {type} is not the sum of the {lines}' taxableItems {type}", "taxTotals");
            if (Off(Num(d["totalAmount"]), totalLessTaxes + taxTotals.SelectMany(g => g).Sum())) return ($"totalAmount is not {rule}", "totalAmount");
            return (null, null);
        }

        (int, JToken) ReadDocument(string uuid)
        {
            lock (gate)
                return documents.TryGetValue(uuid, out JObject doc) ? (200, doc.DeepClone()) : (404, new JObject { ["error"] = Fault("NotFound", "Document not found", uuid) });
        }

        /// <summary>The ETA's serialization for hashing and signing: "NAME" then the value for each property, names upper-cased,
        /// values quoted, objects flattened, arrays as "NAME" followed by "NAME" and the element for each element.</summary>
        public static string Serialize(JToken t)
        {
            switch (t)
            {
                case JObject o:
                    return string.Concat(o.Properties().Select(p =>
                    {
                        string name = "\"" + p.Name.ToUpperInvariant() + "\"";
                        return name + (p.Value is JArray a ? string.Concat(a.Select(e => name + Serialize(e))) : Serialize(p.Value));
                    }));
                case JValue v when v.Type == JTokenType.Null: return "";
                case JValue v when v.Type == JTokenType.String: return JsonConvert.ToString((string)v);
                case JValue v: return "\"" + Text(v) + "\"";
                default: return "";
            }
        }

        public static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        static JObject Step(string name, (string Message, string Target) failure) => new JObject
        {
            ["name"] = name, ["status"] = failure.Message == null ? "Valid" : "Invalid",
            ["error"] = failure.Message == null ? null : new JObject
            {
                ["errorCode"] = "Invalid", ["error"] = failure.Message, ["propertyPath"] = failure.Target,
                ["innerError"] = new JArray(new JObject { ["errorCode"] = "Invalid", ["error"] = failure.Message, ["propertyPath"] = failure.Target }),
            },
        };

        static JObject Submission(string id, JArray accepted, JArray rejected) =>
            new JObject { ["submissionId"] = id, ["acceptedDocuments"] = accepted, ["rejectedDocuments"] = rejected };

        static JObject Rejection(string target, string message, string property) =>
            Fault("ValidationError", "Validation Error", target, new JArray(Fault("Invalid", message, property)));

        static JObject Fault(string code, string message, string target, JArray details = null) =>
            new JObject { ["code"] = code, ["message"] = message, ["target"] = target, ["details"] = details ?? new JArray() };

        static (int, JToken) BadStructure(string list) =>
            (400, new JObject { ["error"] = Fault("BadStructure", $"The body must be {{\"{list}\":[...]}} with at least one entry", list) });

        static void Send(HttpListenerResponse response, (int Status, JToken Body) reply)
        {
            byte[] bytes = reply.Body == null ? new byte[0] : Encoding.UTF8.GetBytes(reply.Body.ToString(Formatting.None));
            response.StatusCode = reply.Status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static JObject Parse(string body) { try { return JsonConvert.DeserializeObject<JObject>(body, Parsing); } catch (JsonException) { return null; } }
        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
        static string Text(JToken t) => t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : t?.ToString(Formatting.None);
        static decimal Num(JToken t) { try { return t is JValue v && v.Value != null ? Convert.ToDecimal(v.Value, CultureInfo.InvariantCulture) : 0m; } catch (Exception) { return 0m; } }
        static decimal Sum(JToken d, string path) => d.SelectTokens(path).Sum(Num);
        static bool Off(decimal a, decimal b) => Math.Abs(a - b) > 0.01m;

        static string NewId(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return new string(bytes.Select(b => Alphabet[b % Alphabet.Length]).ToArray());
        }
    }
}
