/*
 * Gives shared helpers for several jobs: modal prompts that get a user or an employee PIN, HTTPS
 * calls on port 4430 of the configured BarracudaAddress host for user info and a named cache, a
 * ClickOnce update check, and SQL builders for cash accounts, shifts and stock rows. UpdateCards,
 * UpdateCash and ItemWork run nothing themselves; they append statements to the IdeaBulkSql batch
 * the caller passes in, so several calls on one batch travel together. The SQL text carries
 * placeholders such as <LocalTime>, <LastGet>[n] and <ServerCache>[...], which are not filled
 * here. NegativeItemsAdjustment owns its own batch. It reads Work rows with negative stock and
 * calls ItemWork to move quantities between expiry rows of the same item and store.
 */
using Fly;
using Privemex.Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using Timer = System.Threading.Timer;
using System.Deployment.Application;




namespace Fly
{
    public static class Functions
    {
        /// <summary>A text as it stands between the quotes of a JSON string: quotes, backslashes and line breaks escaped.</summary>
        internal static string JsonText(object value)
        {
            // JsonConvert.ToString wraps the text in double quotes and escapes it, and Substring
            // strips those two outer quotes. For example, a"b becomes "a\"b" and then a\"b. A null
            // value goes through Convert.ToString as an empty string, so the result is empty.
            string quoted = JsonConvert.ToString(Convert.ToString(value) ?? "");
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Opens the permission dialog modally over the main window, with the message shown in its
        /// warning text. The dialog's _User field decides the result: null gives false and a new
        /// empty UserClass, so callers never receive a null user.
        /// </summary>
        public static bool UserPermissionRequired(string StatusMessage, out Users.UserClass user)
        {
            UserPermissionRequired UPR=new UserPermissionRequired();
            UPR.Owner=Application.Current.MainWindow;
            UPR.WarnningText.Text = StatusMessage;
            UPR.ShowDialog();
            if (UPR._User == null)
            {
                user=new Users.UserClass();
                 return false;

            }

            else
            {
                user = UPR._User;
                return true;
            }
            
        }

        /// <summary>The employee who collects a sale: 0 when collections ask for no PIN, -1 when the PIN was not given.</summary>
        public static int GetCollectionEmployeeID() => Settings.UsePinInSalesCashCollection ? GetEmployeeID() : 0;

        /// <summary>
        /// Returns 0 when PINs are off, and -1 when no employee data is loaded or when the PIN
        /// window returns -1. Any other value is the pinNumber the PIN window returns.
        /// </summary>
        public static int GetEmployeeID()
        {
            IdeaMessage msg = new IdeaMessage();
            // This early return lets callers treat 0 as "no PIN asked", which is different from
            // -1, "PIN asked but not obtained".
            if (!Settings.UsePinNumber) return 0;
            int EmployeeId = -1;
            if (Settings.UsePinNumber)
            {
                // The PIN window opens only when ItemsLoader.EmpData holds employee rows.
                // Otherwise the user sees a message for 10 and the method returns -1 without
                // opening the window.
                if (ItemsLoader.EmpData.Rows.Count > 0)
                {
                    PinWindow PW = new PinWindow();
                    PW.Owner = Application.Current.MainWindow;
                    PW.ShowDialog();
                    // The window reports -1 when no PIN came back, and EmployeeId then stays at
                    // its starting -1.
                    if (PW.pinNumber != -1)
                        EmployeeId = PW.pinNumber;
                }
                else
                {
                    msg.MessageBox("لا يوجد بيانات موظفين", 10);
                    return -1;
                }
            }
            return EmployeeId;
        }

        /// <summary>
        /// Posts the cloudLogin header to /api/userInfo and, only on HTTP 200, parses the body with
        /// the untyped JsonConvert.DeserializeObject, which yields a JToken. Any other status gives
        /// null and false.
        /// </summary>
        public static bool GetCloudUserInformation(string CloudLogin, out object UserInformation)
        {
            // These ServicePointManager settings apply to the whole process, not only to this
            // client, so each call here also changes them for every later HTTP connection. The
            // same four settings are repeated in every cache method below.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // The callback accepts a server certificate only when the platform reports no SSL
            // policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            RestSharp.RestClient client = new RestSharp.RestClient("https://" + IdeaSettings.MasterDataSource.BarracudaAddress + ":4430");
            client.Timeout = -1;
            RestSharp.RestRequest request = new RestSharp.RestRequest("/api/userInfo", RestSharp.Method.POST);
            request.AddHeader("cloudLogin", CloudLogin);
            IdeaElapsed elasped = new IdeaElapsed();
            elasped.Start();
            RestSharp.IRestResponse loginResponse = client.Execute(request);
            if (loginResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                elasped.Stop();
                UserInformation = JsonConvert.DeserializeObject(loginResponse.Content);
                return true;
            }
            UserInformation=null;
            return false;
        }

        /// <summary>
        /// Reads the named cache through GET /api/readCache, with the token and the cache name in
        /// the query string and a 3000 ms timeout. Result always holds the response body. Only HTTP
        /// 200 returns true, so on failure Result holds the server's error text, or an empty body
        /// when no response arrived.
        /// </summary>
        public static bool GetServerCache(string CacheIdentifier,out string Result)
        {

          
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                RestSharp.RestClient client = new RestSharp.RestClient("https://" + IdeaSettings.MasterDataSource.BarracudaAddress + ":4430");
                client.Timeout = 3000;
                RestSharp.RestRequest request = new RestSharp.RestRequest("/api/readCache", RestSharp.Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("token", IdeaSettings.Token, RestSharp.ParameterType.QueryString);
                request.AddParameter("cacheName", CacheIdentifier, RestSharp.ParameterType.QueryString);
                RestSharp.IRestResponse response = client.Execute(request);
                
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    Result = response.Content;

                    return true;
                }
            Result = response.Content;
            return false ;
        }

        /// <summary>
        /// Writes DataToSave as the raw JSON request body under cacheName. TimeToLiveInSeconds is
        /// sent as validityInSeconds, and its default of 0 is sent as it stands. Only HTTP 200
        /// returns true.
        /// </summary>
        public static bool WriteServerCache(string CacheIdentifier,string DataToSave,int TimeToLiveInSeconds=0)
        {

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            RestSharp.RestClient client = new RestSharp.RestClient("https://" + IdeaSettings.MasterDataSource.BarracudaAddress + ":4430");
            client.Timeout = 3000;
            RestSharp.RestRequest request = new RestSharp.RestRequest("/api/writeCache", RestSharp.Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("token", IdeaSettings.Token, RestSharp.ParameterType.QueryString);
            request.AddParameter("cacheName", CacheIdentifier, RestSharp.ParameterType.QueryString);
            request.AddParameter("validityInSeconds", TimeToLiveInSeconds, RestSharp.ParameterType.QueryString);
            request.AddParameter("application/json", DataToSave, RestSharp.ParameterType.RequestBody);
            RestSharp.IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {

                return true;
            }
            // A failed write shows the response body in a blocking message box before returning
            // false, so this method must be called on a thread that can show UI.
            System.Windows.MessageBox.Show(response.Content);
            return false;
        }

        /// <summary>
        /// Returns the response body on HTTP 200. On any other status it shows the body in a
        /// message box and returns "", so a caller cannot tell a failure from a successful delete
        /// that returned an empty body.
        /// </summary>
        public static string DeleteServerCache(string CacheIdentifier)
        {

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            RestSharp.RestClient client = new RestSharp.RestClient("https://" + IdeaSettings.MasterDataSource.BarracudaAddress + ":4430");
            client.Timeout = 3000;
            RestSharp.RestRequest request = new RestSharp.RestRequest("/api/deleteCache", RestSharp.Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("token", IdeaSettings.Token, RestSharp.ParameterType.QueryString);
            request.AddParameter("cacheName", CacheIdentifier, RestSharp.ParameterType.QueryString);
            RestSharp.IRestResponse response = client.Execute(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return response.Content;
            }
            System.Windows.MessageBox.Show(response.Content);
            return "";
        }

        /// <summary>
        /// Downloads the ClickOnce deployment manifest from the current deployment's
        /// UpdateLocation. It then compares the version on the first assemblyIdentity element with
        /// the running deployment version. ApplicationDeployment.CurrentDeployment throws when the
        /// application was not deployed through ClickOnce.
        /// </summary>
        public static bool CheckForUpdateAvailable()
        {
            System.Uri uri = ApplicationDeployment.CurrentDeployment.UpdateLocation;
            var wc = new WebClient { Encoding = Encoding.UTF8 };
            string xmlContents = wc.DownloadString(uri);

            // The string we download is garbage before the '<' character, so we need to get rid of it...
            int indexOfXmlStart = xmlContents.IndexOfAny(new char[] { '<' });
            // If the download holds no '<' at all, IndexOfAny returns -1 and Substring throws
            // ArgumentOutOfRangeException before any XML parsing starts.
            xmlContents = xmlContents.Substring(indexOfXmlStart);

            XmlDocument doc = new XmlDocument();
            // With a null XmlResolver, LoadXml does not fetch external DTDs or entities named in
            // the manifest.
            doc.XmlResolver = null;
            doc.LoadXml(xmlContents);
            XmlNodeList list = doc.GetElementsByTagName("assemblyIdentity");
            if (list == null || list.Count == 0)
            {
                throw new XmlException("Could not read the xml manifest file, which is required to check if an update is available.");
            }

            System.Version xmlVersion = new System.Version(list[0].Attributes["version"].Value);

            return (xmlVersion > ApplicationDeployment.CurrentDeployment.CurrentVersion);
        }

        /// <summary>
        /// The direction of a cash movement. It chooses += or -= on balances and the sign of
        /// deduction rows.
        /// </summary>
        public enum CashInOrOut { In, Out }


        /// <summary>
        /// Queues the balance, fee and shift statements for a card payment on the caller's batch.
        /// If CardID is unknown, it shows a message and queues nothing.
        /// </summary>
        public static void UpdateCards(IdeaBulkSql bulk, int CardID, double Amount, int OprationID, int UserID,int DealerID, int EmployeeId = -1, string Memo = null, CashInOrOut InOrOut = CashInOrOut.In, string TicketID = null)

        {

            CreditCardClass card;
            if (!CreditCards.getCard(CardID, out card))
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox(TranslateExtension.Translate("cardNotFound"),10);
                return;
            }

            // The fee is a percentage plus a fixed amount, and it is taken off the amount in both
            // directions. For example, Amount 100, TransactionInterest 2 and TransactionFees 1
            // give a fee of 100*2/100+1 = 3, so 97 moves.
            double FeesAmmount = Amount * card.TransactionInterest / 100 + card.TransactionFees;
            Amount -= FeesAmmount;
            // Numbers use the invariant culture so the SQL always gets a '.' decimal point, such
            // as 97.5, whatever the machine's locale is. Single quotes in Memo are doubled to keep
            // the string literal intact. A null Memo becomes '', and a null TicketID becomes the
            // NULL literal.
            bulk.Exec($"Update CashAccounts Set Balance{(InOrOut == CashInOrOut.In ? "+=" : "-=")}{Amount.ToString(CultureInfo.InvariantCulture)}, LastDealerID={DealerID}, LastOperation={OprationID}, LastUserID={UserID}, LastEmployeeId={EmployeeId}, LastzMemo='{Memo?.Replace("'", "''")}', LastzTime='<LocalTime>', LastMachineName='{Settings.MachineName}', LastTicketID={TicketID??"NULL"} Where ID={card.AccountID}");

            // The fee row is always stored as a negative amount, for example -3, whichever way the
            // cash moved. No row is written when the computed fee is zero or less.
            if (FeesAmmount > 0)
            {
                bulk.Exec($"INSERT INTO CashDeductions (Amount, DealerID, Operation, UserID, ztime, EmployeeID, TicketID) VALUES ({(-FeesAmmount).ToString(CultureInfo.InvariantCulture)}, {DealerID}, {(int)CashOperations.CreditCardsTransactionCost}, {UserID}, '<LocalTime>', {EmployeeId}, {TicketID??"NULL"})");
            }
            // The Shifts update must come after the CashAccounts update, because its Cash subquery
            // reads the balance that statement just changed. Cash is refreshed only when the
            // card's account is the shift cash account. CardsAmount uses the net amount after
            // fees.
            bulk.Exec($"Update Shifts Set {(Settings.ShiftCashUpdateInAccountNo == card.AccountID ? $"Cash=(Select Balance from CashAccounts WITH (NOLOCK) Where ID={card.AccountID}), " : "")} CardsAmount{(InOrOut == CashInOrOut.In ? "+=" : "-=")}{Amount.ToString(CultureInfo.InvariantCulture)}, CardsCount+=1 Where id=<ServerCache>[CurrentShiftIDFor_{Settings.ShiftCashUpdateInAccountNo}]");

        }

        /// <summary>
        /// Queues an account balance change and, when it applies, a shift cash refresh and a
        /// deduction row on the caller's batch.
        /// </summary>
        public static void UpdateCash(IdeaBulkSql bulk, int AccountID, double Amount, int OprationID, int UserID, int DealerID, int EmployeeId = -1, string Memo = null, CashInOrOut InOrOut = CashInOrOut.In, string TicketID=null , double ExtraDeduction =0,int DeductionOperationID= 0)
        {

            // Renders as Balance += or Balance -=, followed by the invariant-culture amount. The
            // Last* columns record who changed the account, when and from which machine.
            bulk.Exec($"Update CashAccounts Set Balance {(InOrOut == CashInOrOut.In ? "+" : "-")}={Amount.ToString(CultureInfo.InvariantCulture)}, LastDealerID={DealerID}, LastOperation={OprationID}, LastUserID={UserID}, LastEmployeeId={EmployeeId}, LastzMemo='{Memo?.Replace("'", "''")}', LastzTime='<LocalTime>', LastMachineName='{Settings.MachineName}', LastTicketID={TicketID??"NULL"} Where ID={AccountID}");

            // Only the account named in Settings.ShiftCashUpdateInAccountNo feeds Shifts.Cash. The
            // shift row is found through the <ServerCache> placeholder keyed by that same account
            // number.
            if (AccountID == Settings.ShiftCashUpdateInAccountNo)
            {
                bulk.Exec($"Update Shifts Set Cash=(Select Balance from CashAccounts WITH (NOLOCK) Where ID={AccountID}) Where id=<ServerCache>[CurrentShiftIDFor_{Settings.ShiftCashUpdateInAccountNo}]");
            }
            // The deduction sign opposes the direction: with ExtraDeduction 5, an In movement
            // stores -5 and an Out movement stores 5. A zero ExtraDeduction writes no row.
            if (ExtraDeduction!=0)
                bulk.Exec($"INSERT INTO CashDeductions (Amount, DealerID, Operation, UserID, ztime, EmployeeID, TicketID) VALUES ({((InOrOut==CashInOrOut.In ?-1:1 )*ExtraDeduction).ToString(CultureInfo.InvariantCulture)}, {DealerID}, {DeductionOperationID}, {UserID}, '<LocalTime>', {EmployeeId}, {TicketID??"NULL"})");

        }

        /// <summary>
        /// Does the same as the overload above, but first puts DependencyExec on the batch. The
        /// balance and shift statements are then added with Then, while the deduction insert is
        /// still added with Exec.
        /// </summary>
        public static void UpdateCash(IdeaBulkSql bulk, string DependencyExec, int AccountID, double Ammount, int OprationID, int UserID, int DealerID, int EmployeeId = -1, string Memo = null, CashInOrOut InOrOut = CashInOrOut.In, string TicketID = null, double ExtraDeduction = 0, int DeductionOperationID = 0)
        {
            bulk.Exec(DependencyExec);
            // The amount here is not reduced by ExtraDeduction. The deduction is recorded only as
            // its own CashDeductions row below.
            bulk.Then($"Update CashAccounts Set Balance{(InOrOut == CashInOrOut.In ? "+" : "-") }={ Ammount.ToString(CultureInfo.InvariantCulture)}, LastDealerID={DealerID} , LastOperation={OprationID}, LastUserID={UserID}, LastEmployeeId={EmployeeId}, LastzMemo='{Memo?.Replace("'", "''")}' , LastzTime='<LocalTime>', LastMachineName='{Settings.MachineName}', LastTicketID={TicketID??"NULL"} Where ID={AccountID}");
            if (AccountID == Settings.ShiftCashUpdateInAccountNo)
            {
                bulk.Then($"Update Shifts Set Cash=(Select Balance from CashAccounts WITH (NOLOCK) Where ID={AccountID}) Where ID=<ServerCache>[CurrentShiftIDFor_{Settings.ShiftCashUpdateInAccountNo}]");
            }

            if (ExtraDeduction != 0)
                bulk.Exec($"INSERT INTO CashDeductions (Amount, DealerID, Operation, UserID, ztime, EmployeeID, TicketID) VALUES ({((InOrOut == CashInOrOut.In ? -1 : 1) * ExtraDeduction).ToString(CultureInfo.InvariantCulture)}, {DealerID}, {DeductionOperationID}, {UserID}, '<LocalTime>', {EmployeeId}, {TicketID??"NULL"})");

        }
        /// <summary>
        /// Builds a T-SQL CASE expression. For example, AdjustIIF("Qty&gt;0", "1", "0") gives "case
        /// when Qty&gt;0 Then 1 Else 0 End". The values are inserted as given, so a caller must
        /// quote any string literals itself.
        /// </summary>
        public static string AdjustIIF(string iif, string value1, string value2)
        {
            return "case when " + iif + $" Then {value1} Else {value2} End";
        }
        /// <summary>
        /// The direction of a stock movement. Out turns the packs and units passed to ItemWork into
        /// negative deltas.
        /// </summary>
        public enum StockInOrOut { In, Out }

        /// <summary>
        /// Queues the stock statements for a movement in one item and store, with the expiry kept
        /// per month and an optional batch number. If Workable is false, it writes only an
        /// ItemCards history row. Otherwise it updates or inserts the Work row that matches the
        /// item, the store and the expiry month.
        /// </summary>
        public static void ItemWork(IdeaBulkSql bulk, StockInOrOut inOrOut, int StoreID, int ItemID, int Packs, int Units,
            double SalesPrice, double CostPrice, ItemOperations Operation, int Parts,DateTime ExpiryDate,
            bool Workable = true, int CardID = 0,int EmployeeId=-1,int UserID=-1, string BatchNumber="")
        {
            // A UserID of -1 means "not given", and the current user's Id is used instead.
            if (UserID == -1)
                UserID = Users.CurrentUser.Id;

            // The counts become signed deltas: Packs 3 with Out becomes -3, which is added to
            // Work.Packs. A negative count passed with Out therefore raises stock, as
            // NegativeItemsAdjustment relies on.
            Packs *= inOrOut == StockInOrOut.Out ? -1 : 1;
            Units *= inOrOut == StockInOrOut.Out ? -1 : 1;

            // Non-workable items only get an ItemCards row. Its NewPacks and NewUnits come from
            // the Get below.
            if (!Workable)
            {
                // Totals all Work rows of the item and carries whole packs out of the units. With
                // Parts 10, summed packs 2 and summed units 25, the result is 2+2 = 4 packs and
                // 25-20 = 5 units. Isnull turns an item with no Work rows into 0 and 0.
                bulk.Get(
                    $"SELECT Isnull(Sum(packs) + floor(Sum(units) / Parts), 0), " +
                    $"Isnull(Sum(Units) - floor(Sum(units) / Parts) * Parts, 0) " +
                    $"FROM Items WITH (NOLOCK) LEFT JOIN Work WITH (NOLOCK) ON items.id=work.item_id " +
                    $"WHERE items.id={ItemID} " +
                    $"GROUP BY Parts");

                // <LastGet>[0] and <LastGet>[1] stand for the two totals selected by the Get
                // above, so this insert must come straight after it. The expiry is written as day
                // 28 of its month, and a CardID of 0 is stored as Null.
                bulk.Then(
                    "INSERT INTO dbo.ItemCards(" +
                    "CostPrice, " +
                    "ExpiryDate, " +
                    "ItemID, " +
                    "Operation, " +
                    "Packs, " +
                    "SalesPrice, " +
                    "Units, " +
                    "ztime, " +
                    "NewPacks, " +
                    "NewUnits, " +
                    "CardID, " +
                    "StoreID, " +
                    "StoreNewPacks, " +
                    "StoreNewUnits," +
                    "MachineName," +
                    "UserID," +
                    "BranchID," +
                    "EmployeeID"+
                    ") VALUES " +
                    $"({CostPrice.ToString(CultureInfo.InvariantCulture)}, '{ExpiryDate.ToString("yyyy/MM/28", CultureInfo.InvariantCulture)}', {ItemID}, {(int)Operation}, {Packs}, {SalesPrice.ToString(CultureInfo.InvariantCulture)}, {Units}, '<LocalTime>', <LastGet>[0], <LastGet>[1], {((CardID == 0) ? "Null" : $"{CardID}")}, {StoreID}, Null, Null, '{Settings.MachineName}', {UserID}, {Settings.BranchCurrent.ID},{EmployeeId})");

                return;
            }

            // Every expiry is stored as day 28 of its month, so any two dates in the same month
            // match the same Work row. The last argument passes a second query for Work rows whose
            // Packs and Units are both zero.
            bulk.Get($"Select Id From Work WITH (NOLOCK) Where Item_ID={ItemID} and StoreID={StoreID} And Exp_Date='{ExpiryDate.ToString("yyyy/MM/28", CultureInfo.InvariantCulture)}'",
                "", null, "", false, $"Select Id From Work WITH (NOLOCK) Where Packs=0 And Units=0");

            // The batch number is escaped once here because it appears several times in the SQL
            // below.
            string EscapedBatchNumber = BatchNumber.Replace("'", "''");

            // An empty batch number leaves BatchNumbers untouched on update. The insert below then
            // stores an empty string.
            if (BatchNumber.Length == 0)
            {
                bulk.Then($"" +
                "Update Work " +
                $"Set Item_ID={ItemID}, " +
                $"Packs=Packs+{Packs}, " +
                $"Units=Units+{Units}, " +
                $"StoreID={StoreID}, " +
                $"Exp_Date='{ExpiryDate.ToString("yyyy/MM/28", CultureInfo.InvariantCulture)}', " +
                $"LastCostPrice={CostPrice.ToString(CultureInfo.InvariantCulture)}, " +
                $"LastSalesPrice={SalesPrice.ToString(CultureInfo.InvariantCulture)}, " +
                $"LastOperation={(int)Operation}, " +
                $"LastOperationTime='<LocalTime>', " +
                $"LastCardID={(CardID == 0 ? "Null" : $"{CardID}")}, " +
                $"LastMachineName='{Settings.MachineName}', " +
                $"LastUserID={UserID}, " +
                $"LastBranchID={Settings.BranchCurrent.ID}, " +
                $"LastEmployeeID={EmployeeId} " +
                $"Where ID=<LastGet>[0]"
                );
               
            }
            else
            {
                // SQL Server evaluates every SET expression against the row's values before the
                // update, so this CASE compares against the old Exp_Date even though Exp_Date is
                // reassigned above. A different expiry month replaces the list with the new batch.
                // A batch text not yet found is appended with ':-:', so "A1" plus "B2" becomes
                // "A1:-:B2". A batch text already found keeps the list unchanged.
                bulk.Then($"" +
                   "Update Work " +
                   $"Set Item_ID={ItemID}, " +
                   $"Packs=Packs+{Packs}, " +
                   $"Units=Units+{Units}, " +
                   $"StoreID={StoreID}, " +
                   $"Exp_Date='{ExpiryDate.ToString("yyyy/MM/28", CultureInfo.InvariantCulture)}', " +
                   $"LastCostPrice={CostPrice.ToString(CultureInfo.InvariantCulture)}, " +
                   $"LastSalesPrice={SalesPrice.ToString(CultureInfo.InvariantCulture)}, " +
                   $"LastOperation={(int)Operation}, " +
                   $"LastOperationTime='<LocalTime>', " +
                   $"LastCardID={(CardID == 0 ? "Null" : $"{CardID}")}, " +
                   $"LastMachineName='{Settings.MachineName}', " +
                   $"LastUserID={UserID}, " +
                   $"LastBranchID={Settings.BranchCurrent.ID}, " +
                   $"LastEmployeeID={EmployeeId}, " +
                   $"BatchNumbers=CASE WHEN Exp_Date<>'{ExpiryDate.ToString("yyyy/MM/28", CultureInfo.InvariantCulture)}' THEN '{EscapedBatchNumber}' WHEN CHARINDEX('{EscapedBatchNumber}', BatchNumbers)=0 THEN CASE WHEN BatchNumbers IS NULL OR BatchNumbers='' THEN '{EscapedBatchNumber}' ELSE BatchNumbers+':-:{EscapedBatchNumber}' END ELSE BatchNumbers END " +
                   $"Where ID=<LastGet>[0]"
                   );
            }

            // This insert is the Else paired with the update above, used when the lookup yields no
            // row to update. The new row starts from the signed deltas, for example -3 packs for
            // an Out of 3.
            bulk.Else(
                $"Insert Into Work (Item_ID, StoreID, Packs, Units, Exp_Date, LastCostPrice, LastSalesPrice, LastOperation, LastOperationTime, LastCardID, LastMachineName, LastUserID, LastBranchID, LastEmployeeID, BatchNumbers) " +
                $"Values ({ItemID}, {StoreID}, {Packs}, {Units}, '{ExpiryDate.ToString("yyyy/MM/28", CultureInfo.InvariantCulture)}', {CostPrice.ToString(CultureInfo.InvariantCulture)}, {SalesPrice.ToString(CultureInfo.InvariantCulture)}, {(int)Operation}, '<LocalTime>', {(CardID == 0 ? "Null" : $"{CardID}")}, '{Settings.MachineName}', {UserID}, {Settings.BranchCurrent.ID}, {EmployeeId}, '{EscapedBatchNumber}')"
                );
          }



        /// <summary>
        /// Does the same as the expiry overload, but for stock kept without expiry or batch. The
        /// Work row is matched on item and store only, Exp_Date is forced to NULL, and the
        /// ItemCards ExpiryDate is written as Null.
        /// </summary>
        public static void ItemWork(IdeaBulkSql bulk, StockInOrOut inOrOut, int StoreID, int ItemID, int Packs, int Units,
            double SalesPrice, double CostPrice, ItemOperations Operation, int Parts, bool Workable = true, int CardID = 0,int EmployeeId=-1,int UserID=-1)
        {
            if (UserID == -1)
                UserID = Users.CurrentUser.Id;
         

            Packs *= inOrOut == StockInOrOut.Out ? -1 : 1;
            Units *= inOrOut == StockInOrOut.Out ? -1 : 1;

            if (!Workable)
            {
                bulk.Get(
                    $"SELECT Isnull(Sum(packs) + floor(Sum(units) / Parts), 0), " +
                    $"Isnull(Sum(Units) - floor(Sum(units) / Parts) * Parts, 0) " +
                    $"FROM Items WITH (NOLOCK) LEFT JOIN Work WITH (NOLOCK) ON Items.id=Work.item_id " +
                    $"WHERE items.id={ItemID} " +
                    $"GROUP BY Parts");

                bulk.Then(
                    "INSERT INTO ItemCards(" +
                    "CostPrice, " +
                    "ExpiryDate, " +
                    "ItemID, " +
                    "Operation, " +
                    "Packs, " +
                    "SalesPrice, " +
                    "Units, " +
                    "ztime, " +
                    "NewPacks, " +
                    "NewUnits, " +
                    "CardID, " +
                    "StoreID, " +
                    "StoreNewPacks, " +
                    "StoreNewUnits," +
                    "MachineName," +
                    "UserID," +
                    "BranchID," +
                    "EmployeeID"+
                    ") VALUES " +
                    $"({CostPrice.ToString(CultureInfo.InvariantCulture)}, Null, {ItemID}, {(int)Operation}, {Packs}, {SalesPrice.ToString(CultureInfo.InvariantCulture)}, {Units}, '<LocalTime>', <LastGet>[0], <LastGet>[1], {((CardID == 0) ? "Null" : $"{CardID}")}, {StoreID}, Null, Null , '{Settings.MachineName}' , {UserID},{Settings.BranchCurrent.ID},{EmployeeId})");





                return;
            }

            // Without an expiry in the filter, a single Work row per item and store is the target,
            // whatever Exp_Date it holds.
            bulk.Get($"Select Id From Work WITH (NOLOCK) Where Item_ID={ItemID} and StoreID={StoreID}",
                "", null, "", false, $"Select Id From Work WITH (NOLOCK) Where Packs=0 And Units=0");

            // Exp_Date=NULL clears any expiry the matched row carried, whether that row came from
            // the item and store lookup or from the query for empty rows.
            bulk.Then(
                "Update Work Set " +
                $"Item_ID={ItemID}, " +
                $"Packs=Packs+{Packs}, " +
                $"Units=Units+{Units}, " +
                $"StoreID={StoreID}, " +
                $"Exp_Date=NULL, " +
                $"LastCostPrice={CostPrice.ToString(CultureInfo.InvariantCulture)}, " +
                $"LastSalesPrice={SalesPrice.ToString(CultureInfo.InvariantCulture)}, " +
                $"LastOperation={(int)Operation}, " +
                $"LastOperationTime='<LocalTime>', " +
                $"LastCardID={(CardID == 0 ? "Null" : $"{CardID}")}, " +
                $"LastMachineName='{Settings.MachineName}', " +
                $"LastUserID={UserID}, " +
                $"LastBranchID={Settings.BranchCurrent.ID}, " +
                $"LastEmployeeID={EmployeeId} "+
                $"Where ID=<LastGet>[0]");
            // The insert leaves out Exp_Date and BatchNumbers, so those columns get their table
            // defaults.
            bulk.Else(
                $"Insert Into Work " +
                $"(Item_ID, StoreID, Packs, Units, LastCostPrice, LastSalesPrice, LastOperation, " +
                $"LastOperationTime, LastCardID, LastMachineName, LastUserID, LastBranchID, LastEmployeeID) " +
                $"Values ({ItemID}, {StoreID}, {Packs}, {Units}, {CostPrice.ToString(CultureInfo.InvariantCulture)}, {SalesPrice.ToString(CultureInfo.InvariantCulture)}, {(int)Operation}, " +
                $"'<LocalTime>', {(CardID == 0 ? "Null" : $"{CardID}")}, '{Settings.MachineName}', {UserID},{Settings.BranchCurrent.ID},{EmployeeId})");
          
          
        }




        
       /// <summary>
       /// Opens its own IdeaBulkSql batch and loads Work rows with negative packs or units for
       /// items flagged Expiry=1, either for all such items or only for ItemID. For each negative
       /// row it looks at the other Work rows of the same item and store. It then queues paired
       /// ItemWork calls that move quantity between expiry rows, and it ends by reloading all Work
       /// rows into "workLoader".
       /// </summary>
       public static void NegativeItemsAdjustment(int ItemID = -1)
        {
          IdeaBulkSql bulk = new IdeaBulkSql();
          // The Results handler sets items only on a successful result. A failed read leaves items
          // null, so the Rows check below would throw.
          if (bulk.OpenConnection(true))
          {
             DataTable items = null;
             DataTable Work = null;
             // Positional columns are used later: 0 Items.ID, 2 Parts, 4 the Work row ID, 5 Packs,
             // 6 Units, 7 Exp_Date, 8 StoreID. The Right Join keeps each Work row even when it has
             // no matching item.
             bulk.Get("Select Items.ID, Items.Name, Parts, SalesPrice, [Work].ID, Packs, Units, Exp_Date, StoreID From Items Right Join [Work] On Items.ID=[Work].Item_ID " +
                          "Where (Packs < 0 Or Units < 0) And Expiry=1" + (ItemID == -1 ? "" : " And Items.ID=" + ItemID));
             bulk.Results += (s, e) =>
             {
                if (e.Result.IsSuccessful)
                    items = e.Result.Gets[0].Table;
             };
             bulk.Execute();
               
               // Nothing is queued or reloaded when no negative rows are found.
               if (items.Rows.Count > 0)
               {

                    if (bulk.OpenConnection())
                    {
                        StringBuilder ItemsID = new StringBuilder();
                        foreach (DataRow row in items.Rows)
                        {
                            ItemsID.Append(row[0] + ",");
                        }

                        // The IDs are joined with a trailing comma, which the Substring removes.
                        // For IDs 5 and 7, "5,7," becomes "5,7".
                        string Where = ItemsID.ToString();
                        // The filter keeps every non-empty Work row, and the negative rows
                        // themselves are included. In the Work table, column 0 is ID, 1 Packs, 2
                        // Units, 3 Exp_Date, 4 StoreID and 5 Item_ID.
                        bulk.Get("Select ID, Packs, Units, Exp_Date, StoreID,Item_ID From [Work] " +
                            "Where Item_ID in (" + Where.Substring(0, Where.Length - 1) + ") and (Packs<>0 Or Units<>0)");
                        bulk.Results += (s, e) =>
                        {
                            if (e.Result.IsSuccessful)
                                Work = e.Result.Gets[0].Table;
                        };
                        bulk.Execute();
                    }
                    int counter = 0;
                    
                    // Every ItemWork call in the loop adds statements to this one batch. The final
                    // Get and Execute run them together.
                    if (bulk.OpenConnection(true))
                    {
                        foreach (DataRow row in items.Rows)
                        {
                            // Picks the Work rows of this item and store, with the earliest expiry
                            // first. Because the negative row is among them, a count of 1 means
                            // the negative row stands alone.
                            DataRow[] workDataRow = Work.Select("Item_ID=" + row["ID"] + " And StoreID=" + row["StoreID"], "Exp_Date ASC");
                            switch (workDataRow.Count())
                            {
                                // A lone row whose pack total is zero or below, and whose expiry
                                // is more than a month in the past, is zeroed out. An Out of its
                                // own negative counts adds them back: Packs -3 goes out as -3,
                                // which becomes +3.
                                case 1:
                                    if (((workDataRow[0]["Packs"].ToInt() + (workDataRow[0]["Units"].ToInt() / row["Parts"].ToInt())) <= 0) && workDataRow[0]["Exp_Date"].ToString().Length != 0 && DateTime.Parse(workDataRow[0]["Exp_Date"].ToString()) < DateTime.Now.AddMonths(-1))
                                    {
                                        ItemWork(bulk, StockInOrOut.Out, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[0]["Packs"].ToInt(),
                                        workDataRow[0]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment32, row["Parts"].ToInt(),
                                        DateTime.Parse(workDataRow[0]["Exp_Date"].ToString()));
                                        counter++;
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                case 2:
                                    // Each total is packs plus whole packs from units, using
                                    // integer division. With Parts 10, Packs 1 and Units 25, the
                                    // total is 1+2 = 3.
                                    int firstPacks = (workDataRow[0]["Packs"].ToInt() + (workDataRow[0]["Units"].ToInt() / row["Parts"].ToInt()));
                                    int secondPacks = (workDataRow[1]["Packs"].ToInt() + (workDataRow[1]["Units"].ToInt() / row["Parts"].ToInt()));
                                    // This branch is taken when the later-expiring row holds more.
                                    // The first row's counts are moved onto the second row's
                                    // expiry, but only when the combined total is not negative.
                                    if (secondPacks > firstPacks)
                                    {
                                        // A first row with no expiry is folded into the second row
                                        // and then deleted. For example, first -2 and second 5
                                        // give an In of -2 on the second row, leaving 3.
                                        if (workDataRow[0]["Exp_Date"].ToString().Length == 0)
                                        {
                                            if (secondPacks + firstPacks >= 0)
                                            {
                                                ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[0]["Packs"].ToInt(),
                                                workDataRow[0]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                DateTime.Parse(workDataRow[1]["Exp_Date"].ToString()));
                                                bulk.Exec("Delete from [Work] where id=" + workDataRow[0][0]);
                                                counter++;
                                                break;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // A first row with an expiry is zeroed by an Out of
                                            // its own counts. The same counts then go In at the
                                            // second row's expiry, and this happens only when that
                                            // expiry is still in the future.
                                            if (DateTime.Parse(workDataRow[1]["Exp_Date"].ToString()) > DateTime.Now && secondPacks + firstPacks >= 0)
                                            {
                                                ItemWork(bulk, StockInOrOut.Out, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[0]["Packs"].ToInt(),
                                                  workDataRow[0]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                  DateTime.Parse(workDataRow[0]["Exp_Date"].ToString()));
                                                ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[0]["Packs"].ToInt(),
                                                                workDataRow[0]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                                DateTime.Parse(workDataRow[1]["Exp_Date"].ToString()));
                                                counter++;
                                                break;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In this branch the first row holds at least as much as
                                        // the second. Its expiry-less counts are folded into the
                                        // second row, and then the first row is deleted.
                                        if (workDataRow[0]["Exp_Date"].ToString().Length == 0)
                                        {
                                            if (secondPacks + firstPacks >= 0)
                                            {
                                                ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[0]["Packs"].ToInt(),
                                                 workDataRow[0]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                 DateTime.Parse(workDataRow[1]["Exp_Date"].ToString()));
                                                bulk.Exec("Delete from [Work] where id=" + workDataRow[0][0]);
                                                counter++;
                                                break;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // The second row's counts are moved onto the first
                                            // row's expiry, but only when that expiry is still in
                                            // the future and the combined total is not negative.
                                            if (DateTime.Parse(workDataRow[0]["Exp_Date"].ToString()) > DateTime.Now && secondPacks + firstPacks >= 0)
                                            {
                                                ItemWork(bulk, StockInOrOut.Out, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[1]["Packs"].ToInt(),
                                                workDataRow[1]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                DateTime.Parse(workDataRow[1]["Exp_Date"].ToString()));
                                                ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), workDataRow[1]["Packs"].ToInt(),
                                                workDataRow[1]["Units"].ToInt(), row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                DateTime.Parse(workDataRow[0]["Exp_Date"].ToString()));
                                                counter++;
                                                break;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                // Three or more rows reach this branch. The loop looks for one
                                // target row that takes the negative row's quantity, and a break
                                // inside it leaves only the for loop.
                                default:
                                    bool Workadjusted = false;

                                    for (int i = 0; i < workDataRow.Count(); i++)
                                    {
                                       
                                        Workadjusted = false;
                                        // When the negative row has the latest expiry, matched on
                                        // the last row's Exp_Date, the quantity moves to the row
                                        // just before it.
                                        if ((i == workDataRow.Count() - 1) & row[7].Equals(workDataRow[i][3]))
                                        {
                                            Workadjusted = true;
                                            int adjustPacks;
                                            int adjustUnits;
                                            // Moves no more than the smaller side holds. With the
                                            // negative at -2 packs and the target at 5, adjust is
                                            // -2: the target drops to 3 and the negative reaches
                                            // 0. With -8 against 5, adjust is -5: the target
                                            // becomes 0 and the negative stays at -3.
                                            if (Math.Abs(row[5].ToDouble() + (row[6].ToDouble() / row[2].ToDouble())) >
                                            Math.Abs(workDataRow[i - 1][1].ToDouble() + (workDataRow[i - 1][2].ToDouble() / row[2].ToDouble())))
                                            {
                                                adjustPacks = -workDataRow[i - 1][1].ToInt();
                                                adjustUnits = -workDataRow[i - 1][2].ToInt();

                                            }
                                            else
                                            {
                                                adjustPacks = row[5].ToInt();
                                                adjustUnits = row[6].ToInt();
                                            }
                                            // The In adds the signed adjust to the target row's
                                            // expiry. The Out at the negative row's expiry flips
                                            // the sign, so it cancels that same amount there.
                                            ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), adjustPacks,
                                                  adjustUnits, row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                  DateTime.Parse(workDataRow[i - 1]["Exp_Date"].ToString()));
                                            ItemWork(bulk, StockInOrOut.Out, row["StoreID"].ToInt(), row["ID"].ToInt(), adjustPacks,
                                                adjustUnits, row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                DateTime.Parse(row[7].ToString()));
                                            counter++;
                                            break;
                                        }

                                        // Both expiries must be present because the casts to
                                        // DateTime below would throw on an empty value.
                                        if (workDataRow[i]["Exp_Date"].ToString().Length != 0 && row[7].ToString().Length != 0)
                                        {
                                            // A later row is chosen only when its expiry is still
                                            // in the future and has the same calendar month number
                                            // as the negative row's expiry.
                                            if (!Workadjusted && (DateTime)row[7] < (DateTime)workDataRow[i][3] && !(row[4] == workDataRow[i][0])
                                             && (DateTime)row[7] < (DateTime)workDataRow[i][3] && (DateTime)workDataRow[i][3] > DateTime.Now
                                             && ((DateTime)row[7]).Month == ((DateTime)workDataRow[i][3]).Month)
                                            {
                                                Workadjusted = true;
                                                int adjustPacks;
                                                int adjustUnits;
                                                if (Math.Abs(row[5].ToDouble() + (row[6].ToDouble() / row[2].ToDouble())) >
                                                Math.Abs(workDataRow[i][1].ToDouble() + (workDataRow[i][2].ToDouble() / row[2].ToDouble())))
                                                {
                                                    adjustPacks = -workDataRow[i][1].ToInt();
                                                    adjustUnits = -workDataRow[i][2].ToInt();

                                                }
                                                else
                                                {
                                                    adjustPacks = row[5].ToInt();
                                                    adjustUnits = row[6].ToInt();
                                                }
                                                ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), adjustPacks,
                                                  adjustUnits, row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                  DateTime.Parse(workDataRow[i]["Exp_Date"].ToString()));
                                                ItemWork(bulk, StockInOrOut.Out, row["StoreID"].ToInt(), row["ID"].ToInt(), adjustPacks,
                                                adjustUnits, row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                                DateTime.Parse(row[7].ToString()));
                                                counter++;
                                                break;

                                            }


                                        }
                                        
                                    }
                                    // Falls back to the latest-expiring row when the loop found no
                                    // target, provided that row expires after the negative row and
                                    // is still in the future.
                                    if (!Workadjusted && !(row[4] == workDataRow[workDataRow.Count() - 1][0]) && row[7].ToString().Length != 0 && workDataRow[workDataRow.Count() - 1]["Exp_Date"].ToString().Length != 0 && (DateTime)row[7] < (DateTime)workDataRow[workDataRow.Count() - 1][3]
                                         && (DateTime)workDataRow[workDataRow.Count() - 1][3] > DateTime.Now)
                                    {
                                        int adjustPacks;
                                        int adjustUnits;
                                        if (Math.Abs(row[5].ToDouble() + (row[6].ToDouble() / row[2].ToDouble())) >
                                        Math.Abs(workDataRow[workDataRow.Count() - 1][1].ToDouble() + (workDataRow[workDataRow.Count() - 1][2].ToDouble() / row[2].ToDouble())))
                                        {
                                            adjustPacks = -workDataRow[workDataRow.Count() - 1][1].ToInt();
                                            adjustUnits = -workDataRow[workDataRow.Count() - 1][2].ToInt();

                                        }
                                        else
                                        {
                                            adjustPacks = row[5].ToInt();
                                            adjustUnits = row[6].ToInt();
                                        }
                                        ItemWork(bulk, StockInOrOut.In, row["StoreID"].ToInt(), row["ID"].ToInt(), adjustPacks,
                                          adjustUnits, row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                          DateTime.Parse(workDataRow[workDataRow.Count() - 1]["Exp_Date"].ToString()));
                                        ItemWork(bulk, StockInOrOut.Out, row["StoreID"].ToInt(), row["ID"].ToInt(), adjustPacks,
                                        adjustUnits, row["SalesPrice"].ToDouble(), 0, ItemOperations.negativeItemAdjustment31, row["Parts"].ToInt(),
                                        DateTime.Parse(row[7].ToString()));
                                        counter++;
                                        break;

                                    }
                                  

                                    break;

                            }

                        }
                        // Reloads every Work row, ordered by expiry, under the name "workLoader"
                        // in the same execution that carries the queued adjustments.
                        bulk.Get("Select id, item_id, packs, units, exp_date ExpiryDate, StoreID, BatchNumbers from work Order By Exp_date ASC", "workLoader");
                        bulk.Execute();
                    }
                    
    
               }


          }


          
        }
    }
}
