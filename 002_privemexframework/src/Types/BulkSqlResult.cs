using System;
using System.Collections.Generic;
using System.Data;

namespace Privemex.Framework
{
    public delegate void ResultsEventHandler(object sender, ResultsEventArgs e);

    public class ResultsEventArgs : EventArgs
    {
        public ResultsEventArgs(BulkSqlResult result) { Result = result; }
        public BulkSqlResult Result { get; }
    }

    /// <summary>
    /// The Barracuda server's answer to one IdeaBulkSql batch: a table for every Get and a result for every Exec,
    /// in the order they were added, each with the results of the statements chained to it with Then or Else.
    /// </summary>
    public class BulkSqlResult
    {
        public bool IsSuccessful { get; set; }
        /// <summary>True when the batch's abort query found records and nothing was run.</summary>
        public bool Abort { get; set; }
        public string LastErrorMessage { get; set; } = "";
        /// <summary>The client's time sent with the batch, which the server put in place of &lt;LocalTime&gt;.</summary>
        public DateTime LocalTime { get; set; }
        public DateTime ServerTime { get; set; }
        public List<GetResultMini> Gets { get; set; } = new List<GetResultMini>();
        public List<ExecResultMini> Execs { get; set; } = new List<ExecResultMini>();
        public WhenAllCompleteResult WhenAllComplete { get; set; } = new WhenAllCompleteResult();

        public class GetResultMini
        {
            public DataTable Table { get; set; } = new DataTable();
            public bool HasRecords => Table != null && Table.Rows.Count > 0;
            public ThenResult Then { get; set; } = new ThenResult();
        }

        public class ExecResultMini
        {
            public int RowsAffected { get; set; }
            public long LastInsertedID { get; set; }
            public ThenResult Then { get; set; } = new ThenResult();
        }

        /// <summary>The results of the statements chained with Then/Else to one Get or Exec.</summary>
        public class ThenResult
        {
            public List<DataTable> Gets { get; set; } = new List<DataTable>();
            public List<ExecResultMini> Execs { get; set; } = new List<ExecResultMini>();
        }

        /// <summary>Which of the conditional statements (WhenAll.../WhenOneOrMore...) ran, judged by the batch's Gets.</summary>
        public class WhenAllCompleteResult
        {
            public WhenBulkCompleteResultEnum BulkCompleteResult { get; set; }
        }
    }
}
