/*
 * Gets an OAuth access token for a POS device and submits batches of receipt JSON to an e-receipt
 * submission API, turning the reply into a SubmissionResult. The constructor picks the preprod or
 * production identity and API URLs from Settings and keeps them with the device credentials.
 * Callers first call RegisterPOS to get a bearer header value, then pass it to SignSalesTickets.
 * SignSalesTickets wraps the tickets into a single request body and hands it to PostReceipt, which
 * splits the reply into accepted and rejected receipts.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Data;
using System.Collections.Generic;
using Privemex.Framework;

namespace Fly
{
    class ElectronicReceiptEG
    {
        // Egyptian E-Receipt Connection Properties
        private string _Os;
        private string _PosSerialNumber;
        private string _PosClintId;
        private string _PosClintSecret;
        private bool _IsProduction;




        // Egypt E-Receipt Connection URLs
        private string _IDSrvBaseURL;
        private string _ApiBaseURL;
        /// <summary>
        /// Both URLs start as preprod and are replaced together only when IsProduction is true.
        /// Leaving that argument out therefore targets preprod.
        /// </summary>
        internal ElectronicReceiptEG(string Os,string PosSerialNumber, string ClientID, string ClientSecret, bool IsProduction = false)
        {
            _Os = Os;
            _PosSerialNumber = PosSerialNumber;
            this._PosClintId = ClientID;
            this._PosClintSecret = ClientSecret;
            this._IsProduction = IsProduction;
            this._IDSrvBaseURL = Settings.EtaPreprodIdentityUrl + "/connect/token";
            this._ApiBaseURL = Settings.EtaPreprodApiUrl;

            if (this._IsProduction)
            {
                this._IDSrvBaseURL = Settings.EtaIdentityUrl + "/connect/token";
                this._ApiBaseURL = Settings.EtaApiUrl;
            }
        }

        internal bool RegisterPOS(out string AccessToken)
        {
            // These ServicePointManager settings are process-wide, so calling RegisterPOS also
            // changes TLS and the connection limit for every other HTTP call in the process.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            
            
            RestClient client = new RestClient(_IDSrvBaseURL);
            client.Timeout = -1;
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("posserial", _PosSerialNumber);
            request.AddHeader("pososversion", _Os);
            request.AddHeader("presharedkey", "");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            // This is an OAuth2 client-credentials grant sent as form fields. The POS serial and
            // OS version travel as extra headers.
            request.AddParameter("grant_type", "client_credentials");
            request.AddParameter("client_id", this._PosClintId);
            request.AddParameter("client_secret", this._PosClintSecret);
            IRestResponse response = client.Execute(request);

            // On success the out value is a complete Authorization header value; for example,
            // token abc gives "Bearer abc".
            if (response.StatusCode == HttpStatusCode.OK) //Success
            {
                dynamic Result = JsonConvert.DeserializeObject(response.Content);
                AccessToken = "Bearer " + Result.access_token;
                return true;
            }
            else //failed
            {
                // On failure the out value holds the status description, a newline and the body's
                // "error" field if the body parses. Callers must check the return value before
                // using it as a token.
                string Error = "";
                try
                {
                    dynamic Result = JsonConvert.DeserializeObject(response.Content);
                    if (Result != null) Error = Convert.ToString(Result.error);
                }
                catch (Exception) { }
                AccessToken = $"{response.StatusDescription}\n{Error}";
                return false;
            }
        }

        internal SubmissionResult SignSalesTickets(string AccessToken, List<string> SalesTickets)
        {
            // Tickets are inserted as raw text inside {"receipts":[...]}, so each must already be
            // a serialized JSON receipt.
            string StrSalesTickets = "{\"receipts\":[" + SalesTickets.ToConcatenatedString(false, ", ");
            StrSalesTickets += "]}";

            return PostReceipt(AccessToken, StrSalesTickets);
        }

        public List<Receipt> ReceiptBind(DataTable dt)
        {
            List<Receipt> receipts = new List<Receipt>();
            return receipts;
        }

        private SubmissionResult PostReceipt(string AccessToken, string JsonReceiptData)
        {
            string URL = _ApiBaseURL + "/api/v1/receiptsubmissions";
            // Both lists are created before the request, so callers can enumerate them even when
            // submission fails.
            SubmissionResult ret = new SubmissionResult();
            ret.AcceptedReceipts = new List<ReceiptReturnClass>();
            ret.RejectedReceipts = new List<ReceiptReturnClass>();
            try
            {
                RestClient client = new RestClient(URL);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", AccessToken);
                request.AddParameter("application/json", JsonReceiptData, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);

                // Both 200 and 202 are parsed as a submission reply. A submissionId means the
                // batch was taken, though single receipts may still be rejected.
                if (response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.OK)
                {
                    dynamic Result = JsonConvert.DeserializeObject(response.Content);
                    if (Result["submissionId"] != null)
                    {
                        ret.IsSuccess = true;
                        ret.SubmissionID = Result["submissionId"].Value.ToString();
                        foreach (var ReceiptNumber in Result["acceptedDocuments"])
                        {
                            ret.AcceptedReceipts.Add(new ReceiptReturnClass()
                            {
                                ReceiptNumber = ReceiptNumber["receiptNumber"].Value
                            });
                        }
                        if (Result["rejectedDocuments"] != null)
                        {
                            foreach (var ReceiptNumber in Result["rejectedDocuments"])
                            {
                                // Only the first entry in error.details is kept as the rejection
                                // message.
                                ret.RejectedReceipts.Add(new ReceiptReturnClass()
                                {
                                    ReceiptNumber = ReceiptNumber["receiptNumber"].Value,
                                    ErrorMessage = ReceiptNumber["error"]["details"][0]["message"].Value
                                });
                            }
                        }
                    }
                    else
                    {
                        // With no submissionId the whole batch counts as failed, and per-receipt
                        // errors are read from rejectedDocuments.
                        ret.IsSuccess = false;
                        foreach (var ReceiptNumber in Result["rejectedDocuments"])
                        {
                            ret.RejectedReceipts.Add(new ReceiptReturnClass()
                            {
                                ReceiptNumber = ReceiptNumber["receiptNumber"].Value,
                                ErrorMessage = ReceiptNumber["error"]["details"][0]["message"].Value
                            });
                        }
                    }
                }
                else
                {
                    // Any other status returns the raw response body as ErrorMessage and leaves
                    // both receipt lists empty.
                    ret.IsSuccess = false;
                    ret.ErrorMessage = response.Content;
                }
                return ret;
            }
            catch (Exception eX)
            {
                // Any exception, from the network or from reading an unexpected reply shape, is
                // reported with the same connectivity message.
                ret.IsSuccess = false;
                ret.ErrorMessage = "Submission Failed, Check your net connection";
                return ret;
            }
        }

        /// <summary>
        /// Outcome for one receipt; ErrorMessage is set only for rejected receipts.
        /// </summary>
        internal class ReceiptReturnClass
        {
            internal string ReceiptNumber;
            internal string ErrorMessage;
        }
        /// <summary>
        /// IsSuccess is true only when the reply carried a submissionId. ErrorMessage is set only
        /// for non-200/202 statuses or exceptions.
        /// </summary>
        internal class SubmissionResult
        {
            internal bool IsSuccess;
            internal string SubmissionID;
            internal string ErrorMessage;
            internal List<ReceiptReturnClass> AcceptedReceipts;
            internal List<ReceiptReturnClass> RejectedReceipts;
        }
    }
}
