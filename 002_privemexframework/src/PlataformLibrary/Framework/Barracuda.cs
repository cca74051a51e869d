/*
 * Renews the signed-in user's cloud token over a TCP exchange, and turns pipe-separated claim
 * strings into typed objects. RefreshToken connects and sends a public key computed from a random
 * 32-character private key. It answers the server's public key with the current token,
 * AES-encrypted under a secret computed from both keys. A later reply carrying new tokens is
 * verified as a JWT, checked against the current login and written to the SQLite authentication
 * file. GetPublicKey and GetSecretKey share the static p and g values. CloudUserStruct and
 * CloudUserFullStruct are the shapes the decoded token payloads are read into.
 */
using Jose;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;

namespace Privemex.Framework {
    /// <summary>
    /// Shape of the full-token payload; JavaScriptSerializer fills it by matching JSON member names
    /// to these property names, which is why the parameterless constructor is kept.
    /// </summary>
    public class CloudUserFullStruct {

        public string ItemsDB { get; set; }
        public string WorkDB { get; set; }

        public CloudUserFullStruct() { }
    }

    /// <summary>
    /// Shape of the short token payload; Login is compared with the expected user, and during login
    /// MachineKey is compared with this machine's ID and the expiry dates with the logical time.
    /// </summary>
    public class CloudUserStruct {
        public string Login { get; set; }
        public string MachineKey { get; set; }
        public bool IsChainMaster { get; set; }
        public string[] ExcludedBranches { get; set; }
        public DateTime AccountExpiryDate { get; set; }
        public DateTime TokenExpiryDate { get; set; }
        public string CustomClaims { get; set; }
        public string MasterLogin { get; set; }

        public CloudUserStruct() { }

    }


    public static class Barracuda {
        static IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// p is the modulus and g the XOR operand in both key functions; changing either changes
        /// every key this class sends or computes.
        /// </summary>
        private static int p = 17, g = 13;

        /// <summary>
        /// Maps each private-key character through Engines.PermuteSearch, reduces it mod p, XORs it
        /// with g, maps the result back through Engines.Permutate and joins the pieces with '|',
        /// giving one piece per character.
        /// </summary>
        private static string GetPublicKey(string PrivateKey) {
            StringBuilder retVal = new StringBuilder();
            foreach (char ch in PrivateKey) {
                int x = Engines.PermuteSearch(ch.ToString());
                // In C# ^ is bitwise XOR, not a power: if PermuteSearch gives 20, then 20 % 17 = 3
                // and 13 ^ 3 = 14 (1101 XOR 0011 = 1110).
                int y = g ^ (x % p);
                retVal.Append(Engines.Permutate(y));
                retVal.Append("|");
            }
            // Drops the trailing '|'; an empty private key would make Length - 1 negative and
            // Substring throw.
            return retVal.ToString().Substring(0, retVal.Length - 1);
        }
        /// <summary>
        /// Pairs the i-th '|'-separated piece of the server key with the i-th private-key
        /// character: server value XOR (private value mod p), mapped back through Permutate.
        /// </summary>
        private static string GetSecretKey(string PrivateKey, string ServerPublic) {
            StringBuilder retVal = new StringBuilder();
            char[] privChr = PrivateKey.ToCharArray();
            string[] pubChr = ServerPublic.Split('|');
            // Needs at least 32 server pieces and 32 private characters, or the indexing throws;
            // extra pieces are ignored.
            for (int i = 0; i < 32; i++) {
                retVal.Append(Engines.Permutate(Engines.PermuteSearch(pubChr[i].ToString()) ^ (Engines.PermuteSearch(privChr[i].ToString()) % p)));
            }
            // Keeps only the first 32 characters, the length used as the AES key bytes; a shorter
            // total makes Substring throw.
            return retVal.ToString().Substring(0, 32);
        }

        /// <summary>
        /// Returns right after sending the opening message; the rest happens in the MessageReceived
        /// handler as replies arrive, so callers get no result from this method.
        /// </summary>
        public static void RefreshToken() {
            IdeaCrypto crypto = new IdeaCrypto();
            IdeaTcpClient cl = new IdeaTcpClient(0, null, true);
            string secretKey, privateKey, postData;
            // Port 8004 with twice the configured timeout; when the connection fails a translated
            // loginFailed message is shown and nothing is sent.
            if (cl.Connect(IdeaSettings.MasterDataSource.BarracudaAddress, 8004, IdeaSettings.MasterDataSource.BarracudaConnectionTimeout * 2)) {
                secretKey = "";
                privateKey = Engines.GetRandomString(32);
                string publicKey = GetPublicKey(privateKey);
                // Attached before the opening send so the server's first reply cannot arrive
                // unhandled; the two-character prefix picks the step, and a message shorter than
                // two characters makes Substring throw.
                cl.MessageReceived += (s1, e1) => {
                    string incomming = Encoding.ASCII.GetString(e1.Message);
                    switch (incomming.Substring(0, 2)) {
                        case "1:":
                            string serverPublic = incomming.Substring(2);
                            secretKey = GetSecretKey(privateKey, serverPublic);
                            postData = IdeaSettings.Token;
                            // Answers with "3:" followed by the current IdeaSettings.Token,
                            // encrypted with the 32-character secret as key and a fresh random
                            // 16-character value.
                            cl.Send(Encoding.ASCII.GetBytes("3:").Concat(crypto.EncryptAes(postData, Encoding.ASCII.GetBytes(secretKey), Encoding.ASCII.GetBytes(Engines.GetRandomString(16)))));
                            break;

                        case "2:":
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                // Shows the whole message, prefix included, decoded as UTF-8
                                // although the dispatch above used ASCII.
                                MessageBox.Show(Encoding.UTF8.GetString(e1.Message));
                            }));
                            break;

                        case "3:":
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                MessageBox.Show(incomming.Substring(2).Translate());
                            }));
                            break;

                        case "4:":
                            //save User Credentials to auth.file
                            string body = incomming.Substring(2);
                            // The body is "token:fullToken"; without a ':' the [1] index throws
                            // before the try below is reached.
                            string sToken = body.Split(':')[0], sTokenFull = body.Split(':')[1];
                            // secretKey stays empty until a "1:" reply is handled, so tokens
                            // arriving before the handshake are ignored.
                            if (secretKey.Length > 0) {
                                try {
                                    // Verifies and decodes the token with a key made of a fixed
                                    // prefix plus the lowercased current login; a bad signature
                                    // throws into the catch below.
                                    string xToken = Jose.JWT.Decode(sToken, Encoding.Default.GetBytes("<shared-secret>." + IdeaSettings.CloudUser.Login.ToLower()));
                                    JavaScriptSerializer jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                                    CloudUserStruct cloudUserAuth = jss.Deserialize<CloudUserStruct>(xToken);
                                    // Case-sensitive match against the current login; a token for
                                    // any other login is dropped without a message.
                                    if (cloudUserAuth.Login.CompareTo(IdeaSettings.CloudUser.Login) == 0) {
                                        if (System.IO.File.Exists(IdeaSettings.AuthenticationFile)) {
                                            // The file is deleted so the block below rebuilds it
                                            // with a fresh Tokens table holding the single row ID
                                            // 1.
                                            System.IO.File.Delete(IdeaSettings.AuthenticationFile);
                                        }
                                        if (!System.IO.File.Exists(IdeaSettings.AuthenticationFile)) {
                                            IdeaAdo.CreateSQLiteDb(IdeaSettings.AuthenticationFile, "<shared-secret>");
                                            IdeaDataSourceClass ds = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = IdeaSettings.AuthenticationFile, SqlitePassword = "<shared-secret>" };
                                            bool exsql;
                                            using (IdeaAdo ado = new IdeaAdo(ds, out exsql, false)) {
                                                ado.Execute("Create Table Tokens (ID Integer Primary Key, Login String, Password String, Token String, TokenFull String)");
                                                // Password is left out, so after a refresh the
                                                // Password column is null.
                                                ado.Execute("Insert Into Tokens (ID, Login, Token, TokenFull) Values (1, Null, Null, Null)");
                                            }
                                        }
                                        IdeaDataSourceClass ds1 = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = IdeaSettings.AuthenticationFile, SqlitePassword = "<shared-secret>" };
                                        bool exsql1;
                                        using (IdeaAdo ado = new IdeaAdo(ds1, out exsql1, false)) {
                                            // Single quotes are doubled so each value stays inside
                                            // its SQL string literal.
                                            ado.Execute("Update Tokens Set Login='" + IdeaSettings.CloudUser.Login.Replace("'", "''") + "', Token='" + sToken.Replace("'", "''") + "', TokenFull='" + sTokenFull.Replace("'", "''") + "' Where ID=1");
                                        }
                                        // Called once the new tokens are stored.
                                        IdeaSettings.IsTokenValid();
                                    }
                                } catch (Exception ex) {
                                    // Decode, deserialize and database errors all end here with
                                    // one translated message on the UI dispatcher.
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                        MessageBox.Show("tokenVerificationError".Translate());
                                    }));
                                }
                            }
                            break;
                        default:
                            break;
                    }
                };
                // Opens the handshake; the server's "1:" reply drives the next step.
                cl.Send("1:" + publicKey);
            } else msg.MessageBox("loginFailed".Translate(), 10);
        }



        /// <summary>
        /// T needs a public parameterless constructor for Activator. Example:
        /// "MaxUsers=5|IsDemo=True" sets an int MaxUsers to 5 and a bool IsDemo to true; unmatched
        /// keys and properties are left at their defaults.
        /// </summary>
        public static T InitializeCloudClaims<T>(string claims) {
            T retVal = (T)Activator.CreateInstance(typeof(T));
            Dictionary<string, string> claimsEat = new Dictionary<string, string>();
            // Lowercases the whole string, values included, so matching ignores case;
            // Boolean.Parse accepts "true" in any case.
            foreach (string chunk in claims.ToLower().Split('|')) {
                string[] mockup = chunk.Split('=');
                // Chunks with no '=' or more than one, such as "a=b=c", are skipped.
                if (mockup.Length == 2) {
                    // With duplicate keys the first value wins.
                    if (!claimsEat.ContainsKey(mockup[0])) claimsEat.Add(mockup[0], mockup[1]);
                }
            }
            System.Reflection.PropertyInfo[] piz = typeof(T).GetProperties();
            foreach (System.Reflection.PropertyInfo pi in piz) {
                if (claimsEat.ContainsKey(pi.Name.ToLower())) {
                    string valy = claimsEat[pi.Name.ToLower()];
                    try {
                        // Chosen by the property type's simple name, so nullable and other types
                        // fall through to default and stay unset.
                        switch (pi.PropertyType.Name) {
                            case "Int32":
                            case "Int64":
                                // Both widths go through int.Parse, so an Int64 claim must still
                                // fit in Int32 or it throws.
                                pi.SetValue(retVal, Convert.ChangeType(int.Parse(valy), pi.PropertyType));
                                break;
                            case "Boolean":
                                pi.SetValue(retVal, Boolean.Parse(valy));
                                break;
                            case "Single":
                            case "Double":
                                // Parsed as float first, so a Double claim keeps only single
                                // precision; float.Parse and DateTime.Parse use the current
                                // culture.
                                pi.SetValue(retVal, Convert.ChangeType(float.Parse(valy), pi.PropertyType));
                                break;
                            case "DateTime":
                                pi.SetValue(retVal, DateTime.Parse(valy));
                                break;
                            default:
                                break;
                        }
                    } catch (Exception x) {
                        // A bad value shows its parse error and leaves that property at its
                        // default; the remaining properties are still processed.
                        MessageBox.Show("Error while parsing CustomClaims\n" + x.Message);
                    }
                }
            }
            return retVal;
        }
    }
}
