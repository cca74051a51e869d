using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privemex.Framework
{
    /// <summary>
    /// A batch of SQL statements for the shop's database, run by the Barracuda server in one round trip.
    /// Statements are added with Get (a query whose table comes back), Exec (a command), Then/Else (chained to the
    /// statement before them: run when it found records or succeeded, or when it did not) and the When... statements
    /// (run after the batch, judged by all its Gets); Execute sends the batch over IdeaSettings.Connection
    /// and the answer comes back through the Results event. Each Execute takes the statements and the Results handlers
    /// added since the one before: a window that keeps one IdeaBulkSql sends each action's statements once, to that action's handlers.
    /// Placeholders such as &lt;LastGet&gt;[n], &lt;LastInsertedID&gt;, &lt;LocalTime&gt; and &lt;ServerCache&gt;[name] are the server's to fill.
    /// </summary>
    public class IdeaBulkSql : IDisposable
    {
        /// <summary>Taken while the local cache files are read or written.</summary>
        public static readonly object locker = new object();

        static int lastRequestId;
        static readonly ConcurrentDictionary<int, IdeaBulkSql> pending = new ConcurrentDictionary<int, IdeaBulkSql>();
        static readonly HashSet<IdeaTcpClient> listeningTo = new HashSet<IdeaTcpClient>();

        internal class Statement
        {
            public string Kind;
            public string Sql;
            public string Cache = "";
            public List<string> ExcludedTables = new List<string>();
            public string OrderBy = "";
            public bool RebuildCache;
            public string UpdateString = "";
            public string ServerCacheName = "";
            public string ServerCacheValue = "";
        }

        readonly List<Statement> statements = new List<Statement>();
        List<Statement> sent = new List<Statement>();
        ResultsEventHandler sentResults;
        System.Windows.Threading.Dispatcher dispatcher;
        readonly bool showErrors, hidePb, useTransaction;
        readonly IdeaTcpClient connection;
        readonly ManualResetEvent answered = new ManualResetEvent(false);
        int requestId;
        bool waiting;
        BulkSqlResult lastResult;
        static readonly object serialized = new object();
        string serverFunctionAnswer;
        readonly ConcurrentDictionary<int, Tuple<List<Statement>, ResultsEventHandler, System.Windows.Threading.Dispatcher>> batches
            = new ConcurrentDictionary<int, Tuple<List<Statement>, ResultsEventHandler, System.Windows.Threading.Dispatcher>>();

        public event ResultsEventHandler Results;

        /// <summary>The name of the batch in the server's log, e.g. "PosSave".</summary>
        public string Tag { get; set; }
        public string LastErrorMessage { get; private set; } = "";
        public int Count => statements.Count;

        /// <param name="showErrors">Show the server's error to the user when the batch fails.</param>
        /// <param name="hidePb">Run without showing the wait cursor (background work, or under a PleaseWaitWindow).</param>
        /// <param name="useTransaction">Run the batch in one transaction: all of it is saved or none.</param>
        /// <param name="identifier">The name of the batch in the server's log.</param>
        /// <param name="connection">Another connection than IdeaSettings.Connection.</param>
        public IdeaBulkSql(bool showErrors = true, bool hidePb = false, bool useTransaction = false, string identifier = "", IdeaTcpClient connection = null)
        {
            this.showErrors = showErrors;
            this.hidePb = hidePb;
            this.useTransaction = useTransaction;
            this.connection = connection;
            Tag = identifier ?? "";
        }

        IdeaTcpClient Connection => connection ?? IdeaSettings.Connection;

        /// <summary>Makes sure the connection to the Barracuda server is up.</summary>
        public bool OpenConnection(bool silent = false)
        {
            bool connected = Connection != null && Connection.ReConnect();
            if (!connected)
            {
                LastErrorMessage = "ConnectionFailed";
                if (showErrors && !silent) ShowError();
            }
            return connected;
        }

        public void CloseConnection()
        {
            if (connection != null) connection.Disconnect();
        }

        /// <summary>
        /// A query; its table comes back in Result.Gets. With a cacheIdentifier the table is also kept in the local cache:
        /// the server renews it when one of the query's tables changes (but for tablesExcludedFromCache), sorted by
        /// orderByClauseAfterUpdate; rebuildCache makes it start again from the whole table. serverCacheName keeps
        /// serverCacheValue (e.g. &lt;LastGet&gt;[0]) on the server for later batches.
        /// </summary>
        public void Get(string sql, string cacheIdentifier = "", List<string> tablesExcludedFromCache = null, string orderByClauseAfterUpdate = "",
                        bool rebuildCache = false, string updateString = "", string serverCacheName = "", string serverCacheValue = "")
        {
            statements.Add(new Statement
            {
                Kind = "Get", Sql = sql, Cache = cacheIdentifier ?? "", ExcludedTables = tablesExcludedFromCache ?? new List<string>(),
                OrderBy = orderByClauseAfterUpdate ?? "", RebuildCache = rebuildCache, UpdateString = updateString ?? "",
                ServerCacheName = serverCacheName ?? "", ServerCacheValue = serverCacheValue ?? ""
            });
        }

        /// <summary>A command; serverCacheName keeps serverCacheValue (e.g. &lt;InsertedID&gt;) on the server for later batches.</summary>
        public void Exec(string sql, string serverCacheName = "", string serverCacheValue = "")
        {
            statements.Add(new Statement { Kind = "Exec", Sql = sql, ServerCacheName = serverCacheName ?? "", ServerCacheValue = serverCacheValue ?? "" });
        }

        /// <summary>Runs when the statement before it found records or succeeded.</summary>
        public void Then(string sql) => Add("Then", sql);

        /// <summary>Runs when the statement before it found no records or failed.</summary>
        public void Else(string sql) => Add("Else", sql);

        public void WhenAllSuccessThen(string sql, string cacheIdentifier = "")
            => statements.Add(new Statement { Kind = "WhenAllSuccessThen", Sql = sql, Cache = cacheIdentifier ?? "" });

        public void WhenAllFailedThen(string sql) => Add("WhenAllFailedThen", sql);

        public void WhenOneOrMoreSuccessThen(string sql) => Add("WhenOneOrMoreSuccessThen", sql);

        /// <summary>Saves what the transaction did so far; what comes after starts a new one.</summary>
        public void Commit() => Add("Commit", "");

        public void Reset() => statements.Clear();

        void Add(string kind, string sql) => statements.Add(new Statement { Kind = kind, Sql = sql });

        /// <summary>
        /// Sends the batch and waits for the answer, which comes through Results on this thread before Execute returns
        /// (with async, Execute returns at once and Results comes later, on the caller's dispatcher when it has one, else on
        /// the connection's thread). Nothing is run when abortIfExists finds records (Result.Abort). The caches named in
        /// refreshCaches are renewed from the server after a successful batch, or built again from their tables with
        /// rebuildCaches. changedTables names the tables the batch changes, carried in its request. With serialize,
        /// batches of this program run one after the other.
        /// </summary>
        public bool Execute(string abortIfExists = "", string refreshCaches = "", bool rebuildCaches = false, bool silent = false, bool async = false,
                            List<string> changedTables = null, string subAccountCloudLogin = "", int timeoutInSeconds = 0, bool serialize = false, IdeaTcpClient via = null)
        {
            if (!serialize) return Send(abortIfExists, refreshCaches, rebuildCaches, subAccountCloudLogin, timeoutInSeconds, !async, silent, via, changedTables);
            lock (serialized) return Send(abortIfExists, refreshCaches, rebuildCaches, subAccountCloudLogin, timeoutInSeconds, true, silent, via, changedTables);
        }

        /// <summary>Sends the batch and waits for the answer (with async, returns at once); affected is the number of rows the Execs changed.</summary>
        public bool Execute(out int affected, out string results, string abortIfExists = "", string refreshCaches = "", bool silent = false,
                            int timeoutInSeconds = 0, bool async = false, bool serialize = false, string SubAccountCloudLogin = "",
                            string serverCacheName = "", bool flush = false, bool getSchemaFirst = false, IdeaTcpClient via = null, bool sync = true)
        {
            bool ok = Execute(abortIfExists, refreshCaches, false, silent, async, null, SubAccountCloudLogin ?? "", timeoutInSeconds, serialize, via);
            affected = lastResult == null ? 0 : lastResult.Execs.Sum(x => x.RowsAffected);
            results = lastResult == null ? LastErrorMessage : lastResult.LastErrorMessage;
            return ok;
        }

        /// <summary>Sends the batch with a time-out in seconds.</summary>
        public bool Execute(int timeoutInSeconds) => Execute("", "", false, false, false, null, "", timeoutInSeconds);

        /// <summary>Runs a function of the Barracuda server and returns its answer, "" when there is none.</summary>
        public string ExecuteServerFunction(string functionName, bool showErrors = false, List<string> args = null, int timeoutInMilliseconds = 60000)
        {
            requestId = Interlocked.Increment(ref lastRequestId);
            var request = new JObject
            {
                ["Id"] = requestId, ["Function"] = functionName, ["Args"] = new JArray((args ?? new List<string>()).ToArray()),
                ["Login"] = IdeaSettings.CloudUser?.Login ?? "", ["Token"] = IdeaSettings.Token ?? ""
            };
            serverFunctionAnswer = "";
            answered.Reset();
            waiting = true;
            if (!Transmit("func:" + request.ToString(Formatting.None), Connection)) return "";
            answered.WaitOne(timeoutInMilliseconds);
            pending.TryRemove(requestId, out _);
            if (showErrors && serverFunctionAnswer.Length == 0) { LastErrorMessage = "serverFunctionFailed"; ShowError(); }
            return serverFunctionAnswer;
        }

        bool Send(string abortIfExists, string refreshCaches, bool rebuildCaches, string subAccount, int timeoutInSeconds, bool wait, bool silent, IdeaTcpClient via,
                  List<string> changedTables)
        {
            requestId = Interlocked.Increment(ref lastRequestId);
            string request = BuildRequest(abortIfExists, refreshCaches, rebuildCaches, subAccount, timeoutInSeconds, IdeaSettings.LogicalTime,
                                          IdeaSettings.CloudUser?.Login ?? "", IdeaSettings.Token ?? "", changedTables);
            answered.Reset();
            lastResult = null;
            waiting = wait;
            dispatcher = wait ? null : System.Windows.Threading.Dispatcher.FromThread(Thread.CurrentThread);
            if (!hidePb) ShowBusy(true);
            if (!wait) batches[requestId] = Tuple.Create(sent, sentResults, dispatcher);
            if (!Transmit("bulk:" + request, via ?? Connection))
            {
                batches.TryRemove(requestId, out _);
                OnAnswer(new BulkSqlResult { IsSuccessful = false, LastErrorMessage = "ConnectionFailed", LocalTime = IdeaSettings.LogicalTime }, silent);
                return false;
            }
            if (!wait) return true;
            if (answered.WaitOne(timeoutInSeconds > 0 ? timeoutInSeconds * 1000 : 60000))
                OnAnswer(lastResult, silent);
            else
            {
                pending.TryRemove(requestId, out _);
                OnAnswer(new BulkSqlResult { IsSuccessful = false, LastErrorMessage = "timeOut", LocalTime = IdeaSettings.LogicalTime }, silent);
            }
            return lastResult.IsSuccessful;
        }

        bool Transmit(string message, IdeaTcpClient via)
        {
            if (via == null) return false;
            Listen(via);
            pending[requestId] = this;
            via.Send(message);
            return true;
        }

        static void Listen(IdeaTcpClient via)
        {
            lock (listeningTo)
            {
                if (!listeningTo.Add(via)) return;
                via.MessageReceived += (s1, e1) => Received(Encoding.UTF8.GetString(e1.Message));
            }
        }

        /// <summary>Hands a server message ("bulk:" or "func:" + JSON with the request's Id) to the batch that asked.</summary>
        internal static void Received(string message)
        {
            if (message.Length < 5) return;
            string kind = message.Substring(0, 5);
            if (kind != "bulk:" && kind != "func:") return;
            JObject answer = JObject.Parse(message.Substring(5));
            int id = (int)answer["Id"];
            if (!pending.TryRemove(id, out IdeaBulkSql bulk)) return;
            if (bulk.waiting && id == bulk.requestId)
            {
                if (kind == "func:") bulk.serverFunctionAnswer = (string)answer["Result"] ?? "";
                else bulk.lastResult = ReadAnswer(answer);
                bulk.answered.Set();
            }
            else if (kind == "bulk:") bulk.AnswerLater(id, ReadAnswer(answer));
        }

        void AnswerLater(int id, BulkSqlResult result)
        {
            if (!batches.TryRemove(id, out var batch)) return;
            Action answer = () => Answer(result, false, batch.Item1, batch.Item2);
            if (batch.Item3 != null) batch.Item3.BeginInvoke(answer);
            else answer();
        }

        internal void OnAnswer(BulkSqlResult result, bool silent)
        {
            lastResult = result;
            Answer(result, silent, sent, sentResults);
        }

        /// <summary>Gives an answer to the batch it belongs to (its statements and Results handlers), leaving those of a later batch alone.</summary>
        void Answer(BulkSqlResult result, bool silent, List<Statement> batch, ResultsEventHandler handlers)
        {
            LastErrorMessage = result.LastErrorMessage;
            if (result.IsSuccessful && batch.Any(x => x.Kind == "Get" && x.Cache.Length > 0)) SaveToCache(result, batch);
            if (!hidePb) ShowBusy(false);
            if (!result.IsSuccessful && showErrors && !silent) ShowError();
            handlers?.Invoke(this, new ResultsEventArgs(result));
        }

        /// <summary>The batch as the server reads it. The statements and the Results handlers added so far are taken for it: the next batch starts empty.</summary>
        internal string BuildRequest(string abortIfExists, string refreshCaches, bool rebuildCaches, string subAccount, int timeoutInSeconds, DateTime localTime,
                                     string login, string token, List<string> changedTables = null)
        {
            sent = statements.ToList();
            statements.Clear();
            sentResults = Results;
            Results = null;
            var request = new JObject
            {
                ["Id"] = requestId,
                ["Identifier"] = Tag,
                ["Login"] = login,
                ["SubAccount"] = subAccount ?? "",
                ["Token"] = token,
                ["Transaction"] = useTransaction,
                ["AbortIfExists"] = abortIfExists ?? "",
                ["RefreshCaches"] = refreshCaches ?? "",
                ["RebuildCaches"] = rebuildCaches,
                ["Timeout"] = timeoutInSeconds,
                ["LocalTime"] = localTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["ChangedTables"] = new JArray((changedTables ?? new List<string>()).ToArray()),
                ["Statements"] = JArray.FromObject(sent)
            };
            return request.ToString(Formatting.None);
        }

        /// <summary>Reads the server's answer: a table for each Get, the Execs with their last inserted ID, each with its Then results.</summary>
        internal static BulkSqlResult ReadAnswer(JObject answer)
        {
            var result = new BulkSqlResult
            {
                IsSuccessful = (bool?)answer["IsSuccessful"] ?? false,
                Abort = (bool?)answer["Abort"] ?? false,
                LastErrorMessage = (string)answer["LastErrorMessage"] ?? "",
                LocalTime = ReadTime(answer["LocalTime"]),
                ServerTime = ReadTime(answer["ServerTime"])
            };
            foreach (JToken get in answer["Gets"] ?? new JArray())
                result.Gets.Add(new BulkSqlResult.GetResultMini { Table = ReadTable(get["Table"]), Then = ReadThen(get["Then"]) });
            foreach (JToken exec in answer["Execs"] ?? new JArray())
                result.Execs.Add(ReadExec(exec));
            if (Enum.TryParse((string)answer["WhenAllComplete"] ?? "", out WhenBulkCompleteResultEnum complete))
                result.WhenAllComplete.BulkCompleteResult = complete;
            return result;
        }

        static BulkSqlResult.ExecResultMini ReadExec(JToken exec) => new BulkSqlResult.ExecResultMini
        {
            RowsAffected = (int?)exec["RowsAffected"] ?? 0,
            LastInsertedID = (long?)exec["LastInsertedID"] ?? 0,
            Then = ReadThen(exec["Then"])
        };

        static BulkSqlResult.ThenResult ReadThen(JToken then)
        {
            var result = new BulkSqlResult.ThenResult();
            if (then == null || then.Type != JTokenType.Object) return result;
            foreach (JToken get in then["Gets"] ?? new JArray()) result.Gets.Add(ReadTable(get));
            foreach (JToken exec in then["Execs"] ?? new JArray()) result.Execs.Add(ReadExec(exec));
            return result;
        }

        /// <summary>
        /// A table as the server sends it: its columns with their .NET types (as SQL Server gives them: Int32, Int64,
        /// Double, Decimal, String, Boolean, DateTime, Guid...) and its rows as arrays of values, null for DBNull.
        /// </summary>
        static DataTable ReadTable(JToken table)
        {
            var result = new DataTable();
            if (table == null || table.Type != JTokenType.Object) return result;
            foreach (JToken column in table["Columns"] ?? new JArray())
            {
                // A repeated name gets an X (Name, NameX, NameXX...), as the stock count reads the store name of its
                // "Items.Name, ..., Stores.Name" queries (StockCountResult.Fill): each value keeps its index.
                string name = (string)column["Name"];
                while (result.Columns.Contains(name)) name += "X";
                result.Columns.Add(name, Type.GetType("System." + (string)column["Type"]) ?? typeof(string));
            }
            foreach (JToken row in table["Rows"] ?? new JArray())
            {
                var values = new object[result.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    JToken value = row[i];
                    values[i] = value == null || value.Type == JTokenType.Null ? DBNull.Value : value.ToObject(result.Columns[i].DataType);
                }
                result.Rows.Add(values);
            }
            return result;
        }

        static DateTime ReadTime(JToken time)
            => time == null || time.Type == JTokenType.Null ? DateTime.MinValue : DateTime.Parse(time.ToString(), CultureInfo.InvariantCulture);

        void SaveToCache(BulkSqlResult result, List<Statement> batch)
        {
            var gets = batch.Where(x => x.Kind == "Get").ToList();
            for (int i = 0; i < gets.Count && i < result.Gets.Count; i++)
                if (gets[i].Cache.Length > 0)
                    lock (locker)
                    {
                        string path = System.IO.Path.Combine(IdeaSettings.CacheFolder, gets[i].Cache);
                        System.IO.File.WriteAllText(path + ".cache", IdeaBuf.ToIdeaBuf(result.Gets[i].Table), Encoding.UTF8);
                        System.IO.File.WriteAllText(path + ".date", result.ServerTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                    }
        }

        /// <summary>Shows the error on the application's dispatcher: a batch may run on a pool thread (PleaseWaitWindow), whose dispatcher never runs.</summary>
        void ShowError()
        {
            string message = LastErrorMessage.Translate();
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null) new IdeaMessage().MessageBox(message);
            else dispatcher.BeginInvoke(new Action(() => new IdeaMessage().MessageBox(message)));
        }

        static void ShowBusy(bool busy)
        {
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                System.Windows.Input.Mouse.OverrideCursor = busy ? System.Windows.Input.Cursors.Wait : null));
        }

        public void Dispose()
        {
            pending.TryRemove(requestId, out _);
            answered.Dispose();
        }
    }
}
