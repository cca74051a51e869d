/*
 * Edits one row of the Labels table through a window of text fields. Load remembers the row ID,
 * queries that row and copies its columns into the fields on the UI thread. Saving turns each
 * field into a SQL literal with SqlNumber or SqlText. It sends an INSERT when no row was loaded,
 * or an UPDATE of the loaded ID otherwise, and closes the window once the command reports back.
 */
using Privemex.Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Threading;

namespace Fly
{
    public partial class LabelEditWindow : IdeaWindow
    {
        /// <summary>
        /// Zero means no row was loaded, so Save inserts a new row; Load sets it to the ID of the
        /// row being edited.
        /// </summary>
        int LoadedID = 0;

        public LabelEditWindow()
        {
            InitializeComponent();
        }

        public void Load(int LabelID)
        {
            LoadedID = LabelID;

            IdeaBulkSql SqlSend = new IdeaBulkSql(true, false, false);

            if (SqlSend.OpenConnection(false) == true)
            {
                SqlSend.Get("select * from Labels where ID = "+ LabelID, "");

                // The handler is attached before Execute is called, so it is in place when the
                // query's results are raised.
                SqlSend.Results += (s, e) =>
                {
                    // The fields are filled through the window's dispatcher so the controls are
                    // set on the UI thread.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DataTable Table = e.Result.Gets[0].Table;

                        if (Table.Rows.Count > 0)
                        {
                            DataRow Row = Table.Rows[0];

                            Width._Text = Row["Width"].ToString();
                            Height._Text= Row["Height"].ToString();
                            PageHeight._Text= Row["PgHeight"].ToString();
                            PageWidth._Text= Row["PgWidth"].ToString();
                            TopGap._Text = Row["TopMargin"].ToString();
                            LeftGap._Text = Row["LeftMargin"].ToString();
                            // Columns and Rows map to HorizontalCount and VerticalCount, while
                            // RowsGap and ColumnsGap take HGap and VGap; Save writes them back
                            // with the same pairing.
                            Columns._Text = Row["HorizontalCount"].ToString();
                            Rows._Text = Row["VerticalCount"].ToString();
                            RowsGap._Text = Row["HGap"].ToString();
                            ColumnsGap._Text = Row["VGap"].ToString();
                            Name._Text = Row["Name"].ToString();
                        }
                        else
                        {
                            new IdeaMessage().MessageBox("couldn't found template", 10);
                        }
                    }));
                };

                SqlSend.Execute();
            }
        }

        /// <summary>
        /// Parses with the invariant culture and prints the number back in invariant form, so
        /// "1.50" stays "1.50". Text that does not parse, such as "" or "12,5" (Float allows no
        /// thousands separator), becomes an unquoted SQL NULL.
        /// </summary>
        static string SqlNumber(string Text)
        {
            decimal Value;

            if (decimal.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out Value))
                return Value.ToString(CultureInfo.InvariantCulture);

            return "NULL";
        }

        /// <summary>
        /// Doubles each single quote so the value sits inside a quoted SQL string: "O'Neil" becomes
        /// "O''Neil", and null becomes an empty string.
        /// </summary>
        static string SqlText(string Text)
        {
            return (Text ?? "").Replace("'", "''");
        }

        void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql SqlSend = new IdeaBulkSql(true, false, true);

            string sTemp;

            if (SqlSend.OpenConnection(true) == true)
            {
                if(LoadedID == 0)
                {
                    // LabelType is written as 1 only on insert; an update leaves it unchanged.
                    sTemp = "INSERT INTO Labels (Height, HGap, HorizontalCount, LabelType, LeftMargin, Name, PgHeight, PgWidth, TopMargin, VerticalCount, VGap, Width) ";
                    sTemp += "VALUES (" + SqlNumber(Height._Text) + ", " + SqlNumber(RowsGap._Text) +  ", " + SqlNumber(Columns._Text) + ", 1, " + SqlNumber(LeftGap._Text) + ", '" + SqlText(Name._Text) + "', " + SqlNumber(PageHeight._Text) + ", " + SqlNumber(PageWidth._Text) + ", " + SqlNumber(TopGap._Text) + ", " + SqlNumber(Rows._Text) + ", " + SqlNumber(ColumnsGap._Text) + ", " + SqlNumber(Width._Text) + ")";
                }
                else
                {
                    sTemp = $"UPDATE Labels SET Height={SqlNumber(Height._Text)}, HGap={SqlNumber(RowsGap._Text)}, HorizontalCount={SqlNumber(Columns._Text)}, LeftMargin={SqlNumber(LeftGap._Text)}, Name='{SqlText(Name._Text)}', PgHeight={SqlNumber(PageHeight._Text)}, PgWidth={SqlNumber(PageWidth._Text)}, TopMargin={SqlNumber(TopGap._Text)}, VerticalCount={SqlNumber(Rows._Text)}, VGap={SqlNumber(ColumnsGap._Text)}, Width={SqlNumber(Width._Text)} Where ID={LoadedID}";
                }

                SqlSend.Exec(sTemp, "","");

                // Once the command reports results, Close is passed to Engines.InvokeIfRequired
                // with the window's dispatcher.
                SqlSend.Results += (s1, e1) =>
                {
                    Engines.InvokeIfRequired(Dispatcher, 
                        () =>
                        {
                            Close();
                        }
                        , System.Windows.Threading.DispatcherPriority.Normal);
                };

                SqlSend.Execute();
            }
        }

        /// <summary>
        /// Closes without saving, so any edits in the fields are dropped.
        /// </summary>
        void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
