/*
 * Converts between DataTables and the Idea Buffer text format, and reads cached buffers from disk.
 * A buffer starts with a header of column entries, each a type marker, a name and a column index.
 * Then comes a "\x01~" separator and a body of rows, each a run of "index|value" cells closed by
 * an extra \x01, so rows split on "\x01\x01". ToIdeaBuf writes this form, GetDataTable parses it
 * into typed columns while merging update rows and dropping deleted ids, and GetObject maps it
 * onto properties of a class keyed by the id column. GetDataTableFromCache reads a .cache file
 * under IdeaBulkSql.locker, hands its text to GetDataTable and optionally sorts the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

namespace Privemex.Framework
{
    /// <summary>
    /// Helper static Class to convert Sql Server Results to Idea Buffer format which can be inserted in IdeaTills Database
    /// Also provides the ability to return results from Cache (Local File) without the need to fetch from Server
    /// </summary>
    public static class IdeaBuf
    {
        /// <summary>
        /// Shared message helper, used in this class only to report an update row that carries no
        /// id.
        /// </summary>
        static IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// This function is only called from within privemex.framework not to be called from out-side
        /// </summary>
        /// <param name="CacheIdentifier">The identifier passed to GetCacheName() Function</param>
        /// <param name="IsSuccessful">Returned as True if Success</param>
        /// <param name="UpdateString">The Update section of Idea Buffer to apply before returning the results to the caller</param>
        /// <param name="OrderByClause">The Order By Caluse to apply before returning the results to the caller</param>
        /// <param name="DeletedRows">Deleted Rows to apply before returning the results to the caller</param> 
        /// <returns>DataTable of Results for the Caching Object</returns>
        public static DataTable GetDataTableFromCache(string CacheIdentifier, out bool IsSuccessful
            , string UpdateString = "", string OrderByClause = "", string DeletedRows = "")
        {
            // The cache file is CacheFolder\<identifier>.cache; a missing file is reported as
            // failure with an empty, column-less table rather than an exception.
            if (!System.IO.File.Exists(IdeaSettings.CacheFolder + "\\" + CacheIdentifier + ".cache"))
            {
                IsSuccessful = false;
                return new DataTable();
            }
            bool IsSuccessfulConvertion;
            string rtn = "";
            try
            {
                // Locking IdeaBulkSql.locker serializes this read with every other block that
                // locks the same object.
                lock (IdeaBulkSql.locker)
                {
                    rtn = System.IO.File.ReadAllText(IdeaSettings.CacheFolder + "\\" + CacheIdentifier + ".cache", System.Text.Encoding.UTF8);
                }
            }
            catch (System.IO.IOException ex)
            {
                // Any read failure, I/O or otherwise, becomes IsSuccessful = false with an empty
                // table; the exception itself is discarded.
                IsSuccessful = false;
                return new DataTable();
            }
            catch (Exception Ex)
            {
                IsSuccessful = false;
                return new DataTable();
            }
            // Update rows and deleted ids are applied during parsing, so the sort below sees the
            // merged result.
            DataTable rtnDataTable = IdeaBuf.GetDataTable(rtn, out IsSuccessfulConvertion, UpdateString, DeletedRows);
            // Sorting is skipped for an empty table; when it runs, DefaultView.Sort takes a column
            // list such as "userid DESC" and ToTable copies the rows into a new table in that
            // order.
            if (OrderByClause.Length > 0 && rtnDataTable.Rows.Count > 0) // Apply the Order By Clause sent to IdeaBulkSql.Get()
            {
                DataView view = rtnDataTable.DefaultView;
                view.Sort = OrderByClause; // this is typed ie userid DESC or userid ASC
                DataTable sortedTable = view.ToTable();
                // IsSuccessful mirrors the parse result; sorting does not change it.
                IsSuccessful = IsSuccessfulConvertion;
                return sortedTable;
            }
            IsSuccessful = IsSuccessfulConvertion;
            return rtnDataTable;
        }

        /// <summary>
        /// To Convert row results of T Object (Generic) to Dictionairy
        /// Each [Dictionairy Item] equals to one Row With it's I.D
        /// </summary>
        /// <typeparam name="T">Is to define Type of Class</typeparam>
        /// <param name="IdeaBuf"> The Idea Buffer to convert to T Object Dictionary</param>
        /// <param name="IsSuccessful">returned as true if the conversion was Success</param>
        /// <returns>Dictionary</returns>
        /// <remarks>
        /// Conversion ex : 
        ///     Dictionary<int, ProductsStructure> products = IdeaBuf.GetObject<ProductsStructure>(productsbuf, out IsSuccessFul);
        /// </remarks>
        public static Dictionary<int, T> GetObject<T>(string IdeaBuf, out bool IsSuccessful) where T : class, new()
        {
            // Header index of the column named id; it stays -1 when there is none, so no cell
            // matches it and every row gets the key -1.
            int ID = -1;    // To store the Primary Key that identifies one row
            Dictionary<int, T> RtnClass = new Dictionary<int, T>();
            Dictionary<string, PropertyInfo> DictinoryPropsInfo = new Dictionary<string, PropertyInfo>();
            Dictionary<int, string> RtnColumnNamesFromIndex = new Dictionary<int, string>();

            if (IdeaBuf.Length == 0)
            {
                IsSuccessful = false;
                return RtnClass;
            }
            PropertyInfo[] props = typeof(T).GetProperties();

            // Splits header from body; header entries are separated by \x01 and look like "#id:0".
            string[] RtnValues = IdeaBuf.Split(new string[] { "\x01~" }, StringSplitOptions.None);
            string[] Props = RtnValues[0].Split(new char[] { (char)1 });
            int ColnNum = 0;
            foreach (string prp in Props)
            {
                // The whole entry is lowercased so names match property names case-insensitively;
                // the first character is the type marker and is dropped, and the part after ':' is
                // the column index. Unnamed columns become col0, col1 and so on, counting only
                // unnamed ones.
                string[] PropValue = prp.ToLower().Split(new char[] { ':' });
                string ColnName = PropValue[0];
                ColnName = ColnName.Substring(1);
                if (ColnName.Length == 0)
                {
                    ColnName = "col" + ColnNum.ToString();
                    ColnNum++;
                }
                if (ColnName.CompareTo("id") == 0)
                {
                    ID = int.Parse(PropValue[1]);
                }
                // Both maps use Add, so two header entries with the same index or the same
                // lowercased name throw ArgumentException out of this method.
                RtnColumnNamesFromIndex.Add(PropValue[1].ToInt(), ColnName);
                // PInfo stays null when T has no property with the column's name; the null is
                // still stored so the lookup by name below finds an entry.
                PropertyInfo PInfo = null;
                foreach (PropertyInfo pr in props)
                {
                    if (pr.Name.ToLower().CompareTo(ColnName) == 0)
                    {
                        PInfo = pr;
                        break;
                    }
                }
                DictinoryPropsInfo.Add(ColnName, PInfo);
            }
            // Rows end in "\x01\x01"; RemoveEmptyEntries drops the empty piece after the last row.
            string[] Rows = RtnValues[1].Split(new string[] { "\x01\x01" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string Row in Rows)
            {
                int RowID = -1;
                T tobj = new T();

                // Cells split only on the first '|', so a value may itself contain '|'. Cells left
                // out of the buffer leave the property at its default from new T().
                foreach (string CR in Row.Split(new char[] { (char)1 }))
                {
                    string[] ColnValue = CR.Split(new char[] { '|' }, 2);
                    int Indx = int.Parse(ColnValue[0]);

                    // The id cell both fills its property and supplies the dictionary key.
                    if (Indx == ID)
                    {
                        RowID = ColnValue[1].ToInt();
                    }
                    string ColnName = RtnColumnNamesFromIndex[Indx];
                    PropertyInfo propField = DictinoryPropsInfo[ColnName];
                    try
                    {
                        // Conversion is chosen by the property's CLR type name; unlisted types
                        // such as string receive the raw text. Any exception while assigning,
                        // including a null PInfo for an unmatched column, shows a message box and
                        // continues with the next cell.
                        switch (propField.PropertyType.Name)
                        {
                            case "Int32":
                            case "Int64":
                                propField.SetValue(tobj, ColnValue[1].ToInt());
                                break;
                            case "Boolean":
                                propField.SetValue(tobj, ColnValue[1].ToBool());
                                break;
                            case "Single":
                                // Single goes through double and is narrowed with a cast.
                                propField.SetValue(tobj, (float)ColnValue[1].ToDouble());
                                break;
                            case "Double":
                                propField.SetValue(tobj, ColnValue[1].ToDouble());
                                break;
                            case "DateTime":
                                propField.SetValue(tobj, DateTime.Parse(ColnValue[1]));
                                break;
                            default:
                                propField.SetValue(tobj, ColnValue[1]);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error while parsing CustomClaims\n" + ex.Message);
                    }
                }
                // A second row with the same RowID, including -1 for rows without an id cell,
                // makes Add throw.
                RtnClass.Add(RowID, tobj);
            }
            IsSuccessful = true;
            return RtnClass;
        }

        /// <summary>
        /// Return the Idea Buff as a Datatable with Row Status DeleteRow, Normal, NewRow and Updated Rows
        /// </summary>
        /// <param name="IdeaBuf">the Idea Buff string to convert into DataTable</param>
        /// <param name="IsSuccessful">returned as true if the conversion completed Success</param>
        /// <param name="UpdateBuf">the Updated rows to apply and set when calling IdeaBulkSql.SaveImidate</param>
        /// <param name="DeletedRows">the Deleted rows to apply and set when calling IdeaBulkSql.SaveImidate</param>
        /// <returns></returns>
        public static DataTable GetDataTable(string IdeaBuf, out bool IsSuccessful, string UpdateBuf = "", string DeletedRows = "")
        {
            // Holds the row being parsed so the error message in the catch can show it.
            string lastRow = "";
            DataTable RtnTable = new DataTable();
            // An empty buffer is reported on the UI dispatcher through InvokeIfRequired and fails
            // with an empty table.
            if (IdeaBuf.Length == 0)
            {
                Engines.InvokeIfRequired(Application.Current.Dispatcher, (Action)delegate
                {
                    new IdeaMessage().MessageBox("Error in IdeaBuf.GetDataTable()\nEmpty IdeaBuf string", 10);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                IsSuccessful = false;
                return RtnTable;
            }

            try
            {
                // Removes each cell whose value is 1900-01-01 00:00:00 together with its index and
                // trailing \x01, so those columns stay DBNull in the rows.
                IdeaBuf = Engines.RegexReplace(IdeaBuf, @"\d+\|1900-01-01 00:00:00\x01", "");
                // Makes the buffer end with \x01. For a buffer with no rows, "#id:0\x01~" gains
                // one \x01; the body becomes "\x01", which holds no "\x01\x01" and yields no rows.
                if (IdeaBuf.Substring(IdeaBuf.Length - 2).CompareTo(((char)1) + "" + ((char)1)) != 0)
                {
                    IdeaBuf += ((char)1);
                }

                // Header index of the id column, -1 if absent; it is used to match update rows and
                // deleted ids to body rows.
                int ColnIndexIDOnly = -1;
                // Deleted ids come as a '|' separated list and are compared as raw text with the
                // id cell, e.g. "3|7" removes rows whose id cell reads 3 or 7.
                string[] DeletedRowsA = DeletedRows.Split(new char[] { '|' });

                string[] StructuresRows = IdeaBuf.Split(new string[] { "\x01~" }, StringSplitOptions.None);

                int ColnCounter = 0;
                foreach (string col in StructuresRows[0].Split(new char[] { (char)1 }))
                {
                    string[] ColnameType = col.Split(new char[] { ':' });
                    string ColName = ColnameType[0];

                    // The first character of the name is the type marker that ToIdeaBuf writes: #
                    // int, ^ bool, $ string, @ DateTime, % double; anything else becomes string.
                    char ct = char.Parse(ColName.Substring(0, 1));
                    Type coltype = typeof(string);
                    switch (ct)
                    {
                        case '#': coltype = typeof(int);
                            break;
                        case '^': coltype = typeof(bool);
                            break;
                        case '$': coltype = typeof(string);
                            break;
                        case '@': coltype = typeof(DateTime);
                            break;
                        case '%': coltype = typeof(double);
                            break;
                        default: coltype = typeof(string);
                            break;
                    }
                    ColName = ColName.Substring(1);
                    // Unnamed columns become col0, col1 and so on, counting only the unnamed ones.
                    if (ColName.Length == 0)
                    {
                        ColName = "col" + ColnCounter.ToString();
                        ColnCounter++;
                    }

                    if (ColName.ToLower().CompareTo("id") == 0)
                    {
                        ColnIndexIDOnly = int.Parse(ColnameType[1]);
                    }
                    // Columns are added in header order, so the index after ':' is taken as the
                    // column's position; every cell addresses its column by that position.
                    RtnTable.Columns.Add(ColName, coltype);
                }

                Dictionary<int, DataRow> UpdatesRowsOnly = new Dictionary<int, DataRow>();
                // Merging updates or deletions needs an id column; when it is missing, a developer
                // note is shown only when running in the IDE and processing continues.
                if (UpdateBuf.Length > 0 || DeletedRows.Length > 0)     // we are updating the row
                {
                    if (ColnIndexIDOnly == -1 && Engines.IsRunningInIde)
                    {
                        MessageBox.Show("Programmer Note:\nPlease use ID Column in your bulk.Get() Sql statement which uses [Caching]");
                    }
                }

                if (UpdateBuf.Length > 0)   // we are updating the row
                {
                    // Only the body of UpdateBuf is read; its cells are placed by index into this
                    // table's columns, so it must share the main buffer's column layout.
                    string[] Rows = UpdateBuf.Split(new string[] { "\x01~" }, StringSplitOptions.None)[1].Split(new string[] { "\x01\x01" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string Row in Rows)
                    {
                        DataRow drw = RtnTable.NewRow();
                        string[] ClmnValues = Row.Split(new char[] { (char)1 });
                        int UpID = -1;

                        foreach (string ClmnValue in ClmnValues)
                        {
                            string[] Clmn_Value = ClmnValue.Split(new char[] { '|' }, 2);
                            int ClmnIndx = int.Parse(Clmn_Value[0]);
                            // The text is assigned to a typed column, relying on the DataRow to
                            // convert it to the column's type.
                            drw[ClmnIndx] = Clmn_Value[1];
                            if (ClmnIndx == ColnIndexIDOnly)
                            {
                                UpID = int.Parse(Clmn_Value[1]);
                            }
                        }
                        // Update rows are held by id until their body row is found. An update row
                        // without an id cell posts a message to the dispatcher and returns the
                        // table with columns but no rows. Two update rows with the same id make
                        // Add throw, which the catch turns into failure.
                        if (UpID != -1)
                        {
                            UpdatesRowsOnly.Add(UpID, drw);
                        }
                        else
                        {
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                            {
                                msg.MessageBox("most propable we have a update that has no ID column in the IdeaBuf", 180);
                            });
                            IsSuccessful = false;
                            return RtnTable;
                        }
                    }
                }
                // A body with no row terminator, as with an empty result, adds no original rows;
                // leftover update rows are still appended below.
                if (StructuresRows[1].Contains("\x01\x01")) // hppens when we have error or empty db
                {
                    string[] Rows = StructuresRows[1].Split(new string[] { "\x01\x01" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string Row in Rows)
                    {
                        lastRow = Row;
                        int UpID = -1;
                        DataRow drw = RtnTable.NewRow();
                        bool SkipAddingRow = false;

                        foreach (string ClmnValue in Row.Split(new char[] { (char)1 }))
                        {
                            string[] Clmn_Value = ClmnValue.Split(new char[] { '|' }, 2);
                            int ClmnIndx = int.Parse(Clmn_Value[0]);

                            // On the id cell, an id in the deleted list marks the row to be
                            // skipped, and an id with a pending update ends the cell loop because
                            // the update row replaces this one. Cells read before the id cell were
                            // written to drw but are then discarded.
                            if (ClmnIndx == ColnIndexIDOnly)
                            {
                                if (DeletedRowsA.Contains(Clmn_Value[1])) SkipAddingRow = true;  // Check if we have deleted rows

                                if (UpdatesRowsOnly.ContainsKey(int.Parse(Clmn_Value[1])))
                                {
                                    UpID = int.Parse(Clmn_Value[1]);
                                    break;
                                }
                            }

                            // DateTime cells are rewritten to suit the current culture's short
                            // date pattern before assignment.
                            if (drw.Table.Columns[ClmnIndx].DataType == typeof(DateTime))
                            {
                                System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
                                string DateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                // A value that does not end in a letter is cut to 19 characters,
                                // the length of "yyyy-MM-dd HH:mm:ss", dropping any fractional
                                // seconds.
                                if (!Regex.IsMatch(Clmn_Value[1], @"\p{L}\.?\s*$")) Clmn_Value[1] = Clmn_Value[1].Substring(0, 19);
                                // Values containing '-' are parsed exactly as yyyy-MM-dd HH:mm:ss
                                // and reformatted through ToFormatedString(false) when the
                                // culture's short date pattern has no '-'.
                                if (Clmn_Value[1].Contains("-") && !DateFormat.Contains("-"))
                                {
                                    Clmn_Value[1] = DateTime.ParseExact(Clmn_Value[1], "yyyy-MM-dd HH:mm:ss", c).ToFormatedString(false);
                                }
                                else if (DateFormat.ToLower().StartsWith("m"))
                                {
                                    // For month-first cultures, a four-digit year starting with 2
                                    // is moved to the front: "12/31/2023 10:00:00" becomes
                                    // "2023/12/31 10:00:00".
                                    Match matchYrs = Regex.Match(Clmn_Value[1], @"\/(?<year>2\d{3})\s+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                                    if (matchYrs.Success)
                                    {
                                        Clmn_Value[1] = matchYrs.Groups["year"].Value + "/" + Clmn_Value[1].Replace("/" + matchYrs.Groups["year"].Value, "");
                                    }
                                }
                            }
                            drw[ClmnIndx] = Clmn_Value[1];
                        }
                        // A deleted row is not added even if it also has an update, and that
                        // update is still discarded below. Otherwise an updated row is replaced in
                        // place by its update row, keeping the body's order.
                        if (!SkipAddingRow)
                        {
                            if (UpID == -1)
                            {
                                RtnTable.Rows.Add(drw);
                            }
                            else
                            {
                                RtnTable.Rows.Add(UpdatesRowsOnly[UpID]);
                            }
                        }
                        if (UpID != -1)
                        {
                            UpdatesRowsOnly.Remove(UpID);
                        }
                    }
                }
                // Updates whose id never appeared in the body are appended at the end as new rows.
                foreach (DataRow drw in UpdatesRowsOnly.Values)
                {
                    RtnTable.Rows.Add(drw);
                }
                IsSuccessful = true;
                return RtnTable;
            }
            catch (Exception Ex)
            {
                // Any parse error yields IsSuccessful = false and whatever columns and rows were
                // built so far; the message with the last row text is shown only when running in
                // the IDE.
                if (Engines.IsRunningInIde)
                {
                    Engines.InvokeIfRequired(Application.Current.Dispatcher, (Action)delegate
                    {
                        new IdeaMessage().MessageBox("Error in IdeaBuf.GetDataTable()\n" + Ex.Message + "\n" + lastRow, 10);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
                IsSuccessful = false;
                return RtnTable;
            }
        }

        /// <summary>
        /// Return a datatable as an IdeaBuf String
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns>A string represent Idea Buffer</returns>
        public static string ToIdeaBuf(DataTable dataTable)
        {
            // A null table gives an empty string, which GetDataTable and GetObject treat as
            // failure.
            if (dataTable == null)
            {
                return "";
            }

            int noname = 0;
            int colsnumber = 0;
            System.Text.StringBuilder Cols = new System.Text.StringBuilder();
            System.Text.StringBuilder Rows;

            foreach (DataColumn cols in dataTable.Columns)
            {
                string ColnType;
                // This marker mapping mirrors GetDataTable's. Types other than int, double,
                // string, DateTime and bool are written with the string marker, so a long column,
                // for example, reads back as string.
                if (cols.DataType == typeof(int)) ColnType = "#";
                else if (cols.DataType == typeof(double)) ColnType = "%";
                else if (cols.DataType == typeof(string)) ColnType = "$";
                else if (cols.DataType == typeof(DateTime)) ColnType = "@";
                else if (cols.DataType == typeof(bool)) ColnType = "^";
                else ColnType = "$";

                // Unnamed columns are renamed on the passed table itself.
                if (cols.ColumnName == "")
                {
                    cols.ColumnName = "col" + noname.ToString();
                    noname++;
                }

                // Each earlier column with the same name appends one "X", and the change is made
                // on the passed table too.
                for (int j = 0; j < colsnumber; j++)
                {
                    if (cols.ColumnName.CompareTo(dataTable.Columns[j].ColumnName) == 0)
                    {
                        cols.ColumnName = cols.ColumnName + "X";
                    }
                }

                // Header entry example: an int column id at position 0 becomes "#id:0\x01".
                Cols.Append(string.Format("{0}{1}:{2}\x01", ColnType, cols.ColumnName, colsnumber));
                colsnumber++;
            }

            Cols.Append("~");   // This is a Seperator between structre and rows
            Rows = new System.Text.StringBuilder();
            foreach (DataRow rows in dataTable.Rows)
            {
                for (int k = 0; k < colsnumber; k++)
                {
                    // Values are written with ToString in the current culture; empty strings and
                    // DBNull both give empty text and are skipped, so they read back as DBNull.
                    string rowstr = rows[k].ToString();
                    if (rowstr.Length > 0)
                    {
                        Rows.Append(string.Format("{0}|{1}\x01", k, rowstr));
                    }
                }
                // The extra \x01 closes the row and forms the "\x01\x01" separator. A table with
                // id 5 and name "abc" yields "#id:0\x01$name:1\x01~0|5\x011|abc\x01\x01".
                Rows.Append("\x01");
            }
            Cols.Append(Rows.ToString());
            return Cols.ToString();
        }
    }
}
