/*
 * Signs a user in or registers a new account against the TCP service on port 8004, reporting every
 * outcome through events instead of return values. Both methods send a public key made from a
 * random private key, and on the server's public-key reply send their pipe-joined form data
 * AES-encrypted under the derived secret, tagged "4:" for login and "6:" for registration. Login
 * verifies the returned JWTs; unless told not to save, it stores the user in IdeaSettings and the
 * credentials in the SQLite authentication file, and raises _OnLoginSuccess only after the machine
 * and expiry checks pass. Register blocks its caller until a reply arrives or a one-minute timeout
 * passes.
 */
using Jose;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;

namespace Privemex.Framework {
    public class IdeaAuthenticate {

        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Same p and g as Barracuda; the key functions below compute exactly what Barracuda's do,
        /// so the two sets must change together.
        /// </summary>
        private int p = 17, g = 13;

        /// <summary>
        /// Raised with the raw token and full-token strings once the token is verified and, when
        /// saving, the checks pass and the row is written.
        /// </summary>
        public delegate void LoginSuccess(string Token, string TokenFull);
        public event LoginSuccess _OnLoginSuccess;

        /// <summary>
        /// Raised instead of a message box when the server refuses with SubscriptionExpired.
        /// </summary>
        public delegate void AccountExpired(string LoginName);
        public event AccountExpired _OnAccountExpired;

        /// <summary>
        /// Receives the server's refusal text untranslated.
        /// </summary>
        public delegate void LoginRefused(string Reason);
        public event LoginRefused _OnLoginRefused;

        public delegate void RegisterSuccess();
        public event RegisterSuccess _OnRegisterSuccess;

        public delegate void RegisterFailed();
        public event RegisterFailed _OnRegisterFailed;

        /// <summary>
        /// For each private-key character: PermuteSearch value mod p, XOR g, mapped back by
        /// Permutate, joined with '|'.
        /// </summary>
        private string GetPublicKey(string PrivateKey) {
            StringBuilder retVal = new StringBuilder();
            foreach (char ch in PrivateKey) {
                int x = Engines.PermuteSearch(ch.ToString());
                int y = g ^ (x % p);
                retVal.Append(Engines.Permutate(y));
                retVal.Append("|");
            }
            return retVal.ToString().Substring(0, retVal.Length - 1);
        }
        /// <summary>
        /// Needs 32 '|' pieces from the server and 32 private characters; the result is cut to the
        /// 32 characters used as the AES key.
        /// </summary>
        private string GetSecretKey(string PrivateKey, string ServerPublic) {
            StringBuilder retVal = new StringBuilder();
            char[] privChr = PrivateKey.ToCharArray();
            string[] pubChr = ServerPublic.Split('|');
            for (int i = 0; i < 32; i++) {
                retVal.Append(Engines.Permutate(Engines.PermuteSearch(pubChr[i].ToString()) ^ (Engines.PermuteSearch(privChr[i].ToString()) % p)));
            }
            return retVal.ToString().Substring(0, 32);
        }

        /// <summary>
        /// Returns right after sending the opening message; results come later through the events
        /// raised from the MessageReceived handler.
        /// </summary>
        public void Login(string LoginName, string Password, bool OnlyGetTokenDontSave = false) {
            IdeaCrypto crypto = new IdeaCrypto();
            IdeaTcpClient cl = new IdeaTcpClient(0, null, true);
            string secretKey, privateKey, postData;
            if (cl.Connect(IdeaSettings.MasterDataSource.BarracudaAddress, 8004, IdeaSettings.MasterDataSource.BarracudaConnectionTimeout * 2)) {
                secretKey = "";
                privateKey = Engines.GetRandomString(32);
                string publicKey = GetPublicKey(privateKey);
                // The machine ID is appended after the handshake, so the encrypted text becomes
                // "login|password|machineId".
                postData = LoginName + "|" + Password + "|";
                cl.MessageReceived += (s1, e1) => {
                    string incomming = Encoding.ASCII.GetString(e1.Message);
                    switch (incomming.Substring(0, 2)) {
                        case "1:":
                            string serverPublic = incomming.Substring(2);
                            secretKey = GetSecretKey(privateKey, serverPublic);
                            string mid = Engines.GetMachineID();
                            postData += mid;
                            // "4:" marks a login request, where Barracuda's refresh uses "3:".
                            cl.Send(Encoding.ASCII.GetBytes("4:").Concat(crypto.EncryptAes(postData, Encoding.ASCII.GetBytes(secretKey), Encoding.ASCII.GetBytes(Engines.GetRandomString(16)))));
                            break;

                        case "2:":
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                MessageBox.Show(Encoding.UTF8.GetString(e1.Message));
                            }));
                            break;

                        case "3:":
                            // Returns without a message box, leaving the reaction to
                            // _OnAccountExpired handlers.
                            if (incomming.Substring(2) == "SubscriptionExpired") {
                                //Trial Expired
                                _OnAccountExpired?.Invoke(LoginName);
                                return;
                            }
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                MessageBox.Show(incomming.Substring(2).Translate());
                            }));
                            // Raised on the handler's own thread, while the message box above is
                            // only queued to the UI dispatcher.
                            _OnLoginRefused?.Invoke(incomming.Substring(2));
                            break;

                        case "4:":
                            //save User Credentials to auth.file
                            string body = incomming.Substring(2);
                            // Body is "token:fullToken"; without a ':' this throws outside the
                            // try.
                            string sToken = body.Split(':')[0], sTokenFull = body.Split(':')[1];
                            if (secretKey.Length > 0) {
                                try {
                                    // Key is a fixed prefix plus the lowercased login being signed
                                    // in, not the stored one.
                                    string xToken = Jose.JWT.Decode(sToken, Encoding.Default.GetBytes("<shared-secret>." + LoginName.ToLower()));
                                    JavaScriptSerializer jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                                    CloudUserStruct cloudUserAuth = jss.Deserialize<CloudUserStruct>(xToken);
                                    // Case-insensitive here, so "Ann" and "ann" match, unlike the
                                    // exact comparison used by token refresh.
                                    if (cloudUserAuth.Login.ToLower().CompareTo(LoginName.ToLower()) == 0) {
                                        // With OnlyGetTokenDontSave set, nothing is stored or
                                        // checked and _OnLoginSuccess fires straight after the
                                        // login match.
                                        if (!OnlyGetTokenDontSave) {
                                            //save User Predefines and connections
                                            IdeaSettings.CloudUser = cloudUserAuth;
                                            string xTokenFull = Jose.JWT.Decode(sTokenFull, Encoding.Default.GetBytes("<shared-secret>." + LoginName.ToLower()));
                                            IdeaSettings.CloudUserFull = jss.Deserialize<CloudUserFullStruct>(xTokenFull);
                                            bool exsql;
                                            // On first run the row is inserted with the
                                            // credentials; an existing file is kept and only
                                            // updated further down.
                                            if (!System.IO.File.Exists(IdeaSettings.AuthenticationFile)) {
                                                IdeaAdo.CreateSQLiteDb(IdeaSettings.AuthenticationFile, "<shared-secret>");
                                                IdeaDataSourceClass ds = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = IdeaSettings.AuthenticationFile, SqlitePassword = "<shared-secret>" };
                                                using (IdeaAdo ado = new IdeaAdo(ds, out exsql, false)) {
                                                    ado.Execute("Create Table Tokens (ID Integer Primary Key, Login String, Password String, Token String, TokenFull String)");
                                                    // A null Password is stored as an empty string;
                                                    // single quotes are doubled to stay inside the SQL
                                                    // literals.
                                                    ado.Execute("Insert Into Tokens (ID, Login, Password, Token, TokenFull) Values (1, '" + LoginName.Replace("'", "''") + "', '" + (Password ?? "").Replace("'", "''") + "', '" + sToken.Replace("'", "''") + "', '" + sTokenFull.Replace("'", "''") + "')");
                                                }
                                            }
                                            // A token issued for another machine ends the login
                                            // silently: CloudUser is already set and the file may
                                            // exist, but the row is not updated and no event
                                            // fires.
                                            if (Engines.GetMachineID() != cloudUserAuth.MachineKey) {
                                                return;
                                            }
                                            // Compared against IdeaSettings.LogicalTime rather
                                            // than the clock; an expired account gets a message
                                            // box and no success event.
                                            if (cloudUserAuth.AccountExpiryDate.CompareTo(IdeaSettings.LogicalTime) < 0) {
                                                Engines.InvokeIfRequired(Dispatcher.CurrentDispatcher, new Action(() => {
                                                    MessageBox.Show("Cloud Account Expired");
                                                }), DispatcherPriority.Normal);
                                                return;
                                            }
                                            // Caps the stored user's token expiry at the account
                                            // expiry: a token valid to 30 June on an account
                                            // ending 1 June is treated as ending 1 June.
                                            if (cloudUserAuth.TokenExpiryDate.CompareTo(cloudUserAuth.AccountExpiryDate) > 0) {
                                                IdeaSettings.CloudUser.TokenExpiryDate = cloudUserAuth.AccountExpiryDate;
                                            }

                                            IdeaDataSourceClass ds1 = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = IdeaSettings.AuthenticationFile, SqlitePassword = "<shared-secret>" };
                                            using (IdeaAdo ado = new IdeaAdo(ds1, out exsql, false)) {
                                                // Overwrites row 1 on every successful saving login,
                                                // so only the latest user's credentials are kept.
                                                ado.Execute("Update Tokens Set Login='" + LoginName.Replace("'", "''") + "', Password='" + (Password ?? "").Replace("'", "''") + "', Token='" + sToken.Replace("'", "''") + "', TokenFull='" + sTokenFull.Replace("'", "''") + "' Where ID=1");
                                            }
                                        }
                                        _OnLoginSuccess?.Invoke(sToken, sTokenFull);
                                    }
                                } catch (Exception ex) {
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                        // Any decode, deserialize or database error is shown with
                                        // its exception text and raises no event.
                                        MessageBox.Show("tokenVerificationError".Translate() + " OR \n" + ex.Message);
                                    }));
                                }
                            }
                            break;

                        default:
                            break;
                    }
                };
                cl.Send("1:" + publicKey);
            } else msg.MessageBox("loginFailed".Translate(), 10);

        }

        /// <summary>
        /// Blocks the calling thread for up to 60 seconds; the outcome is reported through
        /// _OnRegisterSuccess or _OnRegisterFailed.
        /// </summary>
        public void Register(IdeaWindow WindowRef, string Login, string Password, string BusinessName, string Country, string City, int TimeZoneOffset, string ResponsiblePerson, string Email, string Telephone, string MasterUser) {
            IdeaCrypto crypto = new IdeaCrypto();
            IdeaTcpClient cl = new IdeaTcpClient(0, null, true);
            string secretKey, privateKey, postData;
            // Released by either server reply so the wait below ends early.
            ManualResetEvent WaitForMessageEvent = new ManualResetEvent(false);
            if (cl.Connect(IdeaSettings.MasterDataSource.BarracudaAddress, 8004, IdeaSettings.MasterDataSource.BarracudaConnectionTimeout * 2)) {
                secretKey = "";
                privateKey = Engines.GetRandomString(32);
                string publicKey = GetPublicKey(privateKey);
                // Field order differs from the parameter order: ResponsiblePerson, Email,
                // Telephone and MasterUser come before TimeZoneOffset, which is last.
                postData = Login + "|" + Password + "|" + BusinessName + "|" + Country + "|" + City + "|" + ResponsiblePerson + "|" + Email + "|" + Telephone + "|" + MasterUser + "|" + TimeZoneOffset.ToString() + "|";
                cl.MessageReceived += (s1, e1) => {
                    string incomming = Encoding.ASCII.GetString(e1.Message);
                    switch (incomming.Substring(0, 2)) {
                        case "1:":
                            string serverPublic = incomming.Substring(2);
                            secretKey = GetSecretKey(privateKey, serverPublic);
                            // "6:" marks a registration request.
                            cl.Send(Encoding.ASCII.GetBytes("6:").Concat(crypto.EncryptAes(postData, Encoding.ASCII.GetBytes(secretKey), Encoding.ASCII.GetBytes(Engines.GetRandomString(16)))));
                            break;

                        case "2:":
                            // Set before the message box is queued, so a UI-thread caller is
                            // released first and the box and _OnRegisterFailed run afterwards.
                            WaitForMessageEvent.Set();
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                MessageBox.Show(Encoding.UTF8.GetString(e1.Message));
                                _OnRegisterFailed?.Invoke();
                            }));
                            break;

                        case "3:":
                            WaitForMessageEvent.Set();
                            // Success is raised only when the handshake has run, so a "3:"
                            // arriving before a "1:" reply ends the wait with no event.
                            if (secretKey.Length > 0) {
                                _OnRegisterSuccess?.Invoke();
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                };
                cl.Send("1:" + publicKey);

                // Waits at most 60000 ms; on timeout no event fires. Reset returns the event to
                // unsignalled once the wait ends.
                WaitForMessageEvent.WaitOne(60000); WaitForMessageEvent.Reset();
            } else msg.MessageBox("loginFailed".Translate(), 10);

        }

    }
}
