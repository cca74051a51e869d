/*
 * Builds, signs and submits electronic invoices to a tax authority REST API, and queries the
 * status of each submitted invoice. The constructor stores issuer data and credentials, picks a
 * PKCS#11 library, and picks either the production or the preprod endpoints from Settings.
 * SignInvoices gets a bearer token through GetToken, then handles each invoice JSON in turn. For
 * each one it builds a canonical string with SerializeToken, signs it with SignWithCMS when the
 * document version is "1.0", and adds the result as a signature. It then posts all documents in
 * one batch and maps the accepted and rejected lists into SignedInvoicesResult. GetInvoiceStatus
 * reuses the same token flow to read one document by UUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Fly
{
    /// <summary>
    /// Each instance holds one issuer's configuration and the last access token. Calls that talk to
    /// the server refresh _AccessToken first, so no call order is needed between the public
    /// methods.
    /// </summary>
    internal class ElectronicInvoiceEG
    {
        #region fixed
        /// <summary>
        /// Token endpoint URL, built in the constructor as the configured identity base URL plus
        /// "/connect/token".
        /// </summary>
        private string _IDSrvBaseURL;
        /// <summary>
        /// Base URL for the document APIs; SignInvoices and GetInvoiceStatus append their own paths
        /// to it.
        /// </summary>
        private string _ApiBaseURL;
        private string _Issuer_ID;
        private string _Issuer_ActivityCode;
        private string _Issuer_Address_branchID;
        private string _Issuer_Name;
        private string _Issuer_Country;
        private string _Issuer_Governate;
        private string _Issuer_RegionCity;
        private string _Issuer_Street;
        private string _Issuer_BuildingNumber;
        private string _Issuer_PostalCode;
        private string _Issuer_Floor;
        private string _Issuer_Room;
        /// <summary>
        /// OAuth client credentials, sent as form fields by GetToken.
        /// </summary>
        private string _ClintID;
        private string _ClintSecret;
        /// <summary>
        /// PIN used by SignWithCMS to log in to the hardware token as the user.
        /// </summary>
        private string _TokenPin;
        private string _TokenType;
        private bool _EnvironmentIsProduction;
        /// <summary>
        /// Only the value "1.0" turns on the token check and signing; any other value sends
        /// documents without signatures.
        /// </summary>
        private string _DocTypeVersion;
        /// <summary>
        /// Written by checkTokenIsFound on each call; nothing else reads it.
        /// </summary>
        private bool _IsTokenFound;
        /// <summary>
        /// Native PKCS#11 module loaded by checkTokenIsFound and SignWithCMS, chosen by
        /// Settings.TokenSubType.
        /// </summary>
        private string _DllLibPath;
        /// <summary>
        /// Holds the full Authorization header value, including the "Bearer " prefix, or one of
        /// GetToken's error strings.
        /// </summary>
        private string _AccessToken;

        /// <summary>
        /// Shows translated message boxes.
        /// </summary>
        private Privemex.Framework.IdeaMessage msg = new Privemex.Framework.IdeaMessage();
        #endregion

        #region CONSTRCTOR

        /// <summary>
        /// Stores the parameters as given, without checks. The DLL and endpoints are fixed here, so
        /// changing Settings later does not affect an instance that already exists.
        /// </summary>
        internal ElectronicInvoiceEG(string Issuer_ID, string Issuer_ActivityCode, string Issuer_Address_branchID, string Issuer_Name, string Issuer_Country, string Issuer_Governate, string Issuer_RegionCity, string Issuer_Street, string Issuer_BuildingNumber, string Issuer_PostalCode, string Issuer_Floor, string Issuer_Room, string ClintID, string ClintSecret, string TokenPin, string TokenType, bool EnvironmentIsProduction = false, string DocTypeVersion = "1.0")
        {
            _Issuer_ActivityCode = Issuer_ActivityCode;
            _Issuer_ID = Issuer_ID;
            _Issuer_Address_branchID = Issuer_Address_branchID;
            _Issuer_Name = Issuer_Name;
            _Issuer_Country = Issuer_Country;
            _Issuer_Governate = Issuer_Governate;
            _Issuer_RegionCity = Issuer_RegionCity;
            _Issuer_Street = Issuer_Street;
            _Issuer_BuildingNumber = Issuer_BuildingNumber;
            _Issuer_PostalCode = Issuer_PostalCode;
            _Issuer_Floor = Issuer_Floor;
            _Issuer_Room = Issuer_Room;
            _ClintID = ClintID;
            _ClintSecret = ClintSecret;
            _TokenPin = TokenPin;
            _DocTypeVersion = DocTypeVersion;
            _TokenType = TokenType;
            _EnvironmentIsProduction = EnvironmentIsProduction;
            // A sub-type of 0 selects one PKCS#11 module, and every other value selects the other.
            if (Settings.TokenSubType == 0)
              _DllLibPath = "eps2003csp11.dll";
            else
              _DllLibPath = "SignatureP11.dll";

            // The environment flag picks which pair of Settings URLs is used for both the token
            // request and the API calls.
            if (_EnvironmentIsProduction)
            {
                _IDSrvBaseURL = Settings.EtaIdentityUrl + "/connect/token";
                _ApiBaseURL = Settings.EtaApiUrl;
            }
            else
            {
                _IDSrvBaseURL = Settings.EtaPreprodIdentityUrl + "/connect/token";
                _ApiBaseURL = Settings.EtaPreprodApiUrl;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Tax API will return submission UUID for the submitted batch of signed invoices.
        /// This UUID can be utilized to fetch a comprehensive data of this invoices submission,
        /// </summary>
        /// <param name="InvoicesJsonRaw">list of invoices, Every invoice object as described in Nafeza documentation </param>
        /// <param name="Result">output parameter, Returned structure contains list of internal invice ID attached with its UUID after validations</param>
        /// <returns>Returns true on full operation success and return false on any error</returns>
        public bool SignInvoices(List<string> InvoicesJsonRaw, out SignedInvoicesResult Result)
        {
            var BaseUrl = _ApiBaseURL + "/api/v1.0/documentsubmissions";
            Result = new SignedInvoicesResult();
            Result.Invoices = new List<ResultInvoices>();
            // check if token is found
            if (checkTokenIsFound() == false && _DocTypeVersion == "1.0")
            {
                // Only the signing document version needs a physical token, so the missing-token
                // message and early return apply only when the version is "1.0".
                msg.MessageBox(Privemex.Framework.TranslateExtension.Translate("taxAuthorityTokenNotFound"), 10);
                return false;
            }
            // accesss token
            _AccessToken = GetToken();
            // Only the retry-exhausted sentinel is checked here. The empty string and the
            // exception text that GetToken can also return go on as the Authorization header.
            if (_AccessToken == "Wrong AccessToken")
            {
                System.Windows.MessageBox.Show("\n    لايوجداتصال بالانترنت او بيانات الشركة بها خطأ   \n  \n      تأكد بانك قمت بتحديد البيئة المناسبة لبيانات الشركة   \n        ", "تنبية");
                return false;
            }

            // The batch body is built by hand as {"documents":[ ... ]}, with each invoice's JSON
            // text followed by ", ".
            string DocumentsJson = "{\"documents\":[";

            // Create JSON string with for payload post
            JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
            {
                FloatFormatHandling = FloatFormatHandling.String,
                FloatParseHandling = FloatParseHandling.Decimal,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.None
            };
            // The settings read numbers as decimal and leave dates as strings. The canonical
            // string then reproduces them as written, with no float rounding or date reformatting.
            foreach (var Inv in InvoicesJsonRaw)
            {
                // Parse invoice
                JObject invoice = JsonConvert.DeserializeObject<JObject>(Inv, JsonSerializerSettings);

                // serialize document according guide 
                string curSerializeValue = SerializeToken(invoice);

                // The signature must cover the canonical serialization of the invoice as received,
                // so it is computed before the "signatures" property is added.
                if (_DocTypeVersion == "1.0")
                {
                    // Sign invoice
                    var signature = SignWithCMS(curSerializeValue);

                    // Signature type "I" with the base64 CMS output as its value, or with an error
                    // sentinel from SignWithCMS.
                    JObject odSignature = new JObject(new JProperty("signatureType", "I"), new JProperty("value", signature));
                    // SignWithCMS reports failure by returning one of these three strings instead
                    // of a signature. Any of them stops the whole batch before anything is posted.
                    if (odSignature["value"].ToString() == "No slots found" || odSignature["value"].ToString() == "Certificate not found" || odSignature["value"].ToString() == "no device detected")
                    {
                        msg.MessageBox(Privemex.Framework.TranslateExtension.Translate("taxAuthorityTokenNotFound"), 10);
                        return false;
                    }
                    // Assign signatures
                    JArray signatures = new JArray { odSignature };
                    // Adds the signature array after serialization, so the posted document is the
                    // signed content plus this property.
                    invoice.Add("signatures", signatures);
                }

                // Concatenate Documents Json String
                DocumentsJson += $"{invoice}, ";
            }

            // Removes the trailing ", " left by the loop. With no invoices the text is only the
            // 14-character prefix, so nothing is cut and the body becomes {"documents":[]}.
            if (DocumentsJson.Length > 100)
            {
                DocumentsJson = DocumentsJson.Substring(0, DocumentsJson.Length - 2);
            }

            DocumentsJson += "]}";

            // Post
            try
            {
                var client = new RestClient(BaseUrl);
                // A timeout of -1 lets the post wait with no client-side limit.
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // _AccessToken already carries the "Bearer " prefix, so it is sent unchanged.
                request.AddHeader("Authorization", _AccessToken);
                request.AddParameter("application/json", DocumentsJson, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                // Completed means only that an HTTP response arrived. The status code is not
                // checked; the body's submissionId decides success.
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    dynamic deserializeObject = JsonConvert.DeserializeObject(response.Content);
                    // A missing submissionId is treated as a failed batch. The body then carries
                    // either a top-level error or a rejectedDocuments list.
                    if (deserializeObject["submissionId"] == null)
                    {
                        string ErrCompiled = deserializeObject["error"] == null ? "" : (string)deserializeObject["error"].Value;
                        // A resubmission of the same payload is reported with the server's own
                        // error text.
                        if (ErrCompiled.Contains("Request payload is identical to a previous payload"))
                        {
                            System.Windows.MessageBox.Show(ErrCompiled);
                            return false;
                        }
                        else
                        {
                            string StrRes = "لم تقبل الفواتير المرسلة\n";
                            // Builds one line per rejected document: internalId => first detail
                            // message -> its target. For example, "INV1 => Value is required ->
                            // issuer".
                            foreach (JObject Jt in (JArray)deserializeObject["rejectedDocuments"])
                            {
                                StrRes += Jt["internalId"].ToString() + " => " + Jt["error"]["details"][0]["message"].ToString() + " -> " + Jt["error"]["details"][0]["target"].ToString() + "\n";
                            }

                            System.Windows.MessageBox.Show(StrRes);
                            return false;
                        }
                    }
                    else
                    {
                        // Once a submissionId is present the method returns true, even if some
                        // documents were rejected. Callers must inspect each entry's status.
                        Result.submissionId = deserializeObject["submissionId"];
                        {
                            {
                                // Accepted documents get their server uuid and longId and are
                                // marked "Submitted", which means validation may still be pending.
                                foreach (JObject jt in (JArray)deserializeObject["acceptedDocuments"])
                                {
                                    ResultInvoices tmp = new ResultInvoices();
                                    tmp.uuid = jt["uuid"].ToString();
                                    tmp.longId = jt["longId"].ToString();
                                    tmp.internalId = jt["internalId"].ToString();
                                    tmp.status = "Submitted";
                                    Result.Invoices.Add(tmp);
                                }
                            }
                            {
                                // Rejected documents have no uuid or longId; only the internalId
                                // and the first detail message are kept.
                                foreach (JObject jt in (JArray)deserializeObject["rejectedDocuments"])
                                {
                                    ResultInvoices tmp = new ResultInvoices();
                                    tmp.internalId = jt["internalId"].ToString();
                                    tmp.status = "Invalid";
                                    tmp.errMessage = jt["error"]["details"][0]["message"].ToString();
                                    Result.Invoices.Add(tmp);
                                }
                            }
                            return true;
                        }
                    }
                }
                else
                {

                    // Reached when no HTTP response was received, such as on a connection failure.
                    System.Windows.MessageBox.Show("ResponseStatus was not successful");
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Post failed\n" + ex.Message);
                return false;
            }

        }


        /// <summary>
        /// Loads the PKCS#11 module and reports whether at least one slot holds a token. The
        /// library is disposed before returning, so no session stays open.
        /// </summary>
        private bool checkTokenIsFound()
        {

            Pkcs11InteropFactories factories = new Pkcs11InteropFactories();
            // Multi-threaded app type; the same library is loaded again later by SignWithCMS.
            using (IPkcs11Library pkcs11Library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, _DllLibPath, AppType.MultiThreaded))
            {
                // Get first available token
                ISlot slot = pkcs11Library.GetSlotList(SlotsType.WithTokenPresent).FirstOrDefault();
                if (slot == null)
                {
                    _IsTokenFound = false;
                }
                else
                {
                    _IsTokenFound = true;
                }
            }
            return _IsTokenFound;
        }
        /// <summary>
        /// The invoice status can be obtained by sending a GET request to the backend
        /// providing the invoice UUID as stated in the next HTTP request
        /// </summary>
        /// <param name="InvoiceUUID">the invoice UUID returned in SignInvoices method</param>
        /// <param name="InvoiceStatus">Enum of invoice status any of Submitted, Valid, Invalid, Error</param>
        /// <param name="ErrorMessageIfInvalid">if invoice status is Invalid , the returned string contains error message information</param>
        /// <returns>true if invoice found on ETA server, false if not</returns>
        internal bool GetInvoiceStatus(string InvoiceUUID, out InvoiceStatusEnum InvoiceStatus, out string ErrorMessageIfInvalid)
        {
            // Asks for the raw document by UUID; the JSON has a top-level status and
            // validationResults.validationSteps.
            var BaseUrl = _ApiBaseURL + "/api/v1.0/documents/" + InvoiceUUID + "/raw";
            var client = new RestClient(BaseUrl);
            client.Timeout = -1;
            // Set before any network call, so both out values are defined on every return path.
            InvoiceStatus = InvoiceStatusEnum.Error;
            ErrorMessageIfInvalid = "";
            // accesss token
            _AccessToken = GetToken();

            string resContent;

            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", _AccessToken);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("grant_type", "client_credentials");

            IRestResponse response = client.Execute(request);
            // Any status other than 200 OK returns false, and InvoiceStatus stays Error.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                if (response.Content != null) resContent = response.Content; else resContent = response.ResponseStatus.ToString();
            }
            else
            {
                return false;
            }

            // Expects a JSON object with a "status" field; a body that does not match throws out
            // of this method.
            JObject documentResponse = JsonConvert.DeserializeObject<JObject>(resContent);
            string status = documentResponse["status"].ToString();

            // Error texts are gathered for Invalid and also for Submitted, since steps can already
            // be marked Invalid while the overall status is still Submitted.
            if (status == "Invalid" || status == "Submitted")
            {
                // Keeps only the validation steps whose own status is "Invalid".
                IEnumerable<JToken> invalidSteps = (documentResponse["validationResults"]["validationSteps"] as JArray).Where(jt => (string)jt["status"] == "Invalid").AsEnumerable();

                foreach (JObject Jt in invalidSteps)
                {
                    // Takes the first inner error of each invalid step and puts each one on its
                    // own line.
                    ErrorMessageIfInvalid = ErrorMessageIfInvalid + Jt["error"]["innerError"][0]["error"].ToString() + "\n";
                }
            }
            // Maps the status text to the enum by member name, so "Valid" becomes Valid. If
            // nothing matches, TryParse leaves the default value 0, which is Submitted, and the
            // method still returns true.
            Enum.TryParse(status, out InvoiceStatus);
            return true;
        }
        #endregion

        #region Private Methodes
        /// <summary>
        /// Makes a detached CMS signature over the UTF-8 bytes of the canonical string and returns
        /// it as base64. On failure it returns a sentinel text that SignInvoices checks for.
        /// </summary>
        private string SignWithCMS(string serializedJson)
        {
            var jsonData = Encoding.UTF8.GetBytes(serializedJson);
            Pkcs11InteropFactories factories = new Pkcs11InteropFactories();
            // Opens the token only to check that a certificate exists after a PIN login. The
            // signing certificate itself is taken from the Windows store further down.
            using (IPkcs11Library pkcs11Library = factories.Pkcs11LibraryFactory.LoadPkcs11Library(factories, _DllLibPath, AppType.MultiThreaded))
            {
                // Get first available token
                ISlot slot = pkcs11Library.GetSlotList(SlotsType.WithTokenPresent).FirstOrDefault();

                // Check if any token is available
                if (slot == null)
                {
                    // No slot has a token present.
                    return "No slots found";
                }

                ITokenInfo tokenInfo = slot.GetTokenInfo();
                ISlotInfo slotInfo = slot.GetSlotInfo();

                // Open session
                using (ISession session = slot.OpenSession(SessionType.ReadOnly))
                {
                    // Logs in with the configured PIN; a wrong PIN throws from here, and
                    // SignInvoices does not catch it.
                    session.Login(CKU.CKU_USER, Encoding.UTF8.GetBytes(_TokenPin));
                    List<IObjectAttribute> searchTemplate = new List<IObjectAttribute>()
                    {
                        session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE),
                        session.Factories.ObjectAttributeFactory.Create(CKA.CKA_TOKEN, true),
                        session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                    };

                    // Search for a certificate
                    IObjectHandle foundObject = session.FindAllObjects(searchTemplate).FirstOrDefault();

                    // Check if a certificate has been found
                    if (foundObject == null)
                    {
                        // No X.509 certificate object is stored on the logged-in token.
                        return "Certificate not found";
                    }
                    // The current user's personal store is searched for a certificate whose issuer
                    // name contains Settings.TokenType; the first match is used.
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.MaxAllowed);
                    // A missing store certificate returns "no device detected".
                    var certCollection = store.Certificates.Find(X509FindType.FindByIssuerName, Settings.TokenType, false);
                    if (certCollection.Count == 0)
                        return "no device detected";
                    X509Certificate2 certificate = certCollection[0];
                    store.Close();
                    // Wraps the raw JSON bytes under the given content-type OID. Because of the
                    // true flag on the next line, the content itself is not embedded in the
                    // output.
                    ContentInfo dataToBeSigned = new
                        System.Security.Cryptography.Pkcs.ContentInfo(new Oid("1.2.840.113549.1.7.5"), jsonData);
                    // The true argument makes the signature detached, so the encoded output holds
                    // the signer data and certificate but not the invoice bytes.
                    SignedCms signedMessage = new SignedCms(dataToBeSigned, true);

                    // create signer using certificate
                    var essCertV2 = new Org.BouncyCastle.Asn1.Ess.EssCertIDv2(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(new Org.BouncyCastle.Asn1.DerObjectIdentifier("1.2.840.113549.1.9.16.2.47")), HashBytes(certificate.RawData));
                    var signingCertificateV2 = new Org.BouncyCastle.Asn1.Ess.SigningCertificateV2(new[] { essCertV2 });

                    // CmsSigner uses the private key linked to the store certificate;
                    // ComputeSignature throws if none can be reached.
                    var signer = new CmsSigner(certificate);
                    signer.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1");
                    // Only the signer's own certificate is embedded, not the chain above it.
                    signer.IncludeOption = X509IncludeOption.EndCertOnly;

                    // Signed attributes are the UTC signing time and the signing-certificate-v2
                    // structure; both are covered by the signature.
                    signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));
                    signer.SignedAttributes.Add(new AsnEncodedData(new Oid("1.2.840.113549.1.9.16.2.47"), signingCertificateV2.GetEncoded()));
                    signedMessage.ComputeSignature(signer);

                    // Base64 of the DER-encoded SignedCms, stored as the signature "value".
                    return Convert.ToBase64String(signedMessage.Encode());
                }
            }
        }

        /// <summary>
        /// SHA-256 digest of the input, used for the certificate hash in the ESS identifier.
        /// </summary>
        private byte[] HashBytes(byte[] input)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(input);
            }
        }

        /// <summary>
        /// Builds the canonical text to be signed. Each property name is upper-cased and quoted,
        /// dates, booleans and numbers are quoted as text, and strings are JSON-escaped. Array
        /// elements are each preceded by the array's name. For example, {"a":1,"b":[{"c":"x"}]}
        /// gives "A""1""B""B""C""x".
        /// </summary>
        private string SerializeToken(JToken request)
        {
            string Buffer = "";
            // For the root object, the result of this call is discarded. The text comes from the
            // object branch below, which also runs for the root.
            if (request.Parent == null)
            {
                SerializeToken(request.First);
            }
            else if (request.Type == JTokenType.Property)
            {
                // Names are upper-cased with ToUpper, which follows the current culture.
                string name = ((JProperty)request).Name.ToUpper();
                Buffer = Buffer + "\"" + name + "\"";

                foreach (JToken item in request)
                {
                    if (item.Type == JTokenType.Object)
                        Buffer += SerializeToken(item);

                    // Non-string scalars are quoted as their string value, with no escaping. Null
                    // tokens fall through every branch and add nothing.
                    if (item.Type == JTokenType.Date || item.Type == JTokenType.Boolean || item.Type == JTokenType.Float || item.Type == JTokenType.Integer)
                        Buffer = Buffer + "\"" + item.Value<string>() + "\"";

                    // JsonConvert.ToString adds the quotes and escapes, so "a\"b" stays escaped in
                    // the canonical text.
                    if (item.Type == JTokenType.String)
                        Buffer += JsonConvert.ToString(item.Value<string>());

                    // Each element is written as name then value, so a two-item array "x" gives
                    // "X"<item1>"X"<item2>.
                    if (item.Type == JTokenType.Array)
                        foreach (var JChild in item.Children())
                        {
                            Buffer = Buffer + "\"" + ((JProperty)request).Name.ToUpper() + "\"";
                            Buffer += SerializeToken(JChild);
                        }
                }
            }
            // Objects add their properties in document order, so the signed text follows the input
            // order and is not sorted.
            if (request.Type == JTokenType.Object)
            {
                foreach (JToken item in request.Children())
                {
                    if (item.Type == JTokenType.Object || item.Type == JTokenType.Property)
                        Buffer += SerializeToken(item);
                }
            }
            return Buffer;
        }

        /// <summary>
        /// Gets a client-credentials token. It returns "Bearer &lt;token&gt;" on success, "" when
        /// the response holds an error, "Wrong AccessToken" after ten attempts without a response,
        /// or an error text if an exception is thrown.
        /// </summary>
        private string GetToken()
        {
            try
            {
                // Counts attempts only while no HTTP response arrives at all. An error status with
                // a body ends the loop on the first try.
                int attempts = 0;
                IRestResponse response;
                do
                {
                    attempts++;
                    // The check runs before each request, so at most ten requests are sent and the
                    // eleventh pass returns the sentinel.
                    if (attempts > 10)
                    {
                        return "Wrong AccessToken";
                    }
                    // These ServicePointManager settings are global to the process and force TLS
                    // 1.2 for every later HTTP call.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.DefaultConnectionLimit = 9999;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    var client = new RestClient(_IDSrvBaseURL);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddParameter("grant_type", "client_credentials");
                    request.AddParameter("client_id", _ClintID);
                    request.AddParameter("client_secret", _ClintSecret);
                    response = client.Execute(request);
                }
                while (response.ResponseStatus != ResponseStatus.Completed);

                // Reads the body dynamically, so a missing access_token field gives "Bearer " with
                // nothing after it instead of an exception.
                dynamic deserialize = JsonConvert.DeserializeObject(response.Content);
                // error
                if (deserialize.error != null)

                {
                    if (deserialize.error != null)
                        System.Windows.MessageBox.Show(deserialize.error.ToString());
                    // Returns an empty string after showing the server's error.
                    return "";
                }

                var access_token = deserialize.access_token;

                // Prefixes the scheme so callers can use the value directly as the Authorization
                // header.
                return "Bearer " + access_token;
            }
            catch (Exception ex)
            {
                // The message is returned as if it were a token.
                return "Error .. please check the internet connection \n" + ex.Message + " ";
            }
        }
        #endregion


        #region DataManagment classes
        /// <summary>
        /// Names match the server's status strings for Enum.TryParse. Error is 99, so it is never
        /// the default value 0.
        /// </summary>
        internal enum InvoiceStatusEnum
        {
            Submitted, Valid, Invalid, Error = 99
        }
        /// <summary>
        /// Output of SignInvoices. It is filled only when the server returns a submissionId; on
        /// failure it stays with an empty Invoices list.
        /// </summary>
        internal class SignedInvoicesResult
        {
            public string submissionId { get; set; }
            public List<ResultInvoices> Invoices { get; set; }
        }

        /// <summary>
        /// One entry per accepted or rejected document. Status is "Submitted" or "Invalid"; only
        /// rejected entries have errMessage, and only accepted ones have uuid and longId.
        /// </summary>
        internal class ResultInvoices
        {
            internal string uuid { get; set; }
            internal string internalId { get; set; }
            internal string longId { get; set; }
            internal string status { get; set; }
            internal string errMessage { get; set; }
        }
        #endregion
    }
}
