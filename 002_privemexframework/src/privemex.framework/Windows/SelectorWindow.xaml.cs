/*
 * Shows a selectable list of rows in a grid and writes the chosen row's id and name into
 * IdeaMessage's static SelectorRetId and SelectorRetName. Each LoadCategories overload builds the
 * grid columns, narrows a DataTable by active flag, filter, excluded IDs or one forced ID, and
 * remembers in SelectRow which row to preselect. When exactly one row is left, the loaders set the
 * return values at once. The database loaders register a Results handler on IdeaBulkSql, call
 * Execute, and then check the closed flag. IdeaWindow_Loaded binds the table and wires
 * type-to-search, and Enter or the Select button writes the result and closes; in list mode,
 * entered by reading ListGrid, the second column's value goes to IdeaMessage.SelectReturn instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Privemex.Framework
{
    /// <summary>
    /// Interaction logic for SelectorWindow.xaml
    /// </summary>
    public partial class SelectorWindow : IdeaWindow
    {
        /// <summary>
        /// Position of the ID column, both in each row's ItemArray and among the grid columns; it
        /// chooses which column is typed longInt or hidden and which cell is returned as
        /// SelectorRetId.
        /// </summary>
        int IdIndex;
        /// <summary>
        /// Position of the column whose value is returned as SelectorRetName.
        /// </summary>
        int NameIndex;
        /// <summary>
        /// Search column names split on '|'; only the first entry is used, as SearchColumnName.
        /// </summary>
        List<string> SearchColumnList = new List<string>();
        string SearchColumnName;
        bool HideID;
        /// <summary>
        /// Rows left after all narrowing steps; the grid binds to this table either in a loader or
        /// in IdeaWindow_Loaded.
        /// </summary>
        DataTable AllDataTable;
        /// <summary>
        /// Grid row index to preselect; it stays 0 unless SelectedID is found among several rows.
        /// </summary>
        int SelectRow;
        /// <summary>
        /// Name of a column whose value 1 marks a row as active; an empty string turns active
        /// filtering off.
        /// </summary>
        string IsActiveColumn;

        IdeaMessage msg = new IdeaMessage();

        /// <summary>The grid filled by IdeaMessage's list selectors (text, index); the chosen index goes to IdeaMessage.SelectReturn.</summary>
        internal IdeaGrid ListGrid { get { listMode = true; return datagrid; } }
        /// <summary>
        /// Becomes true the first time ListGrid is read; IdeaWindow_Loaded and SelectButton_Click
        /// change their behaviour on it.
        /// </summary>
        bool listMode;
        /// <summary>
        /// Lets a loader see, right after Execute, whether the window has already been closed, for
        /// example by ShowNoRecordsAndClose.
        /// </summary>
        bool closed;

        public SelectorWindow()
        {
            InitializeComponent();
            // Subscribed in the constructor so closed tracks the whole life of the window.
            Closed += (s1, e1) => closed = true;
        }

        /// <summary>
        /// Reads the browser definition for BrowserIdentifier and builds the columns. It then takes
        /// its rows from DataTableToUseOnTheFly if that is given, otherwise from the browser's
        /// cache file, otherwise from the database. Returns false when the loader connection fails,
        /// the identifier is unknown, captions and alignments differ in count, or a narrowing step
        /// leaves nothing.
        /// </summary>
        internal bool LoadCategories(IdeaDataSourceClass DataSource, string BrowserIdentifier, DataTable DataTableToUseOnTheFly, int SelectedID = 0, List<int> ExcludedIDs = null, 
                                     int GetOnlyOneId = 0, string ResultSelectFilter = "")
        {
            // Browser definitions come from a local Sqlite file beside the current directory,
            // named after the application; for an application named "Shop" the path is
            // ".\Shop.loader".
            IdeaDataSourceClass LoaderDataSource = new IdeaDataSourceClass();
            LoaderDataSource.DatabaseType = DatabaseTypesEnum.Sqlite;
            LoaderDataSource.SqliteDbPath = (".\\" + Engines.GetApplicationName + ".loader");

            bool Succeeded = false;
            DataTable LoadedDataTable;
            using (IdeaAdo LoaderAdo = new IdeaAdo(LoaderDataSource, out Succeeded, true, false, 10))
            {
                if (!Succeeded)
                {
                    msg.MessageBox("LoaderDataSource Connection failed", 10);
                    return false;
                }

                // The 22 selected columns are later read by position, so their order matters: 1
                // Title, 4 captions, 5 table, 6 select columns, 7 where clause, 8 IdIndex, 11
                // search columns, 13 active column, 14 alignments, 17 OtherSQL, 18 NameIndex, 19
                // excluded tables, 20 order-by clause, 21 HideID. Single quotes in the identifier
                // are doubled to keep it inside the SQL string literal.
                LoadedDataTable = LoaderAdo.FindDataTable("Select Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, " +
                                                            "NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, NameIndex, " +
                                                            "BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID " +
                                                            "From BROWSERS Where Identifier = '" + (BrowserIdentifier ?? "").Replace("'", "''") + "'", false);
            }

            // Only the first matching row is used afterwards.
            if (LoadedDataTable.Rows.Count == 0)
            {
                msg.MessageBox("Browser Identifier " + BrowserIdentifier + " not found", 10);
                return false;
            }

            // int.Parse throws if the stored index is not a whole number.
            IdIndex = int.Parse(LoadedDataTable.Rows[0].ItemArray[8].ToString());
            NameIndex = int.Parse(LoadedDataTable.Rows[0].ItemArray[18].ToString());
            // For example, "Name|Code" makes SearchColumnName "Name". Split always returns at
            // least one element, so an empty value gives an empty SearchColumnName.
            SearchColumnList = LoadedDataTable.Rows[0].ItemArray[11].ToString().Split('|').ToList();
            SearchColumnName = SearchColumnList[0];
            IsActiveColumn = LoadedDataTable.Rows[0]["IsActiveColumnName"].ToString();

            // Each '|' entry must be a TextAlignment name; "Left|Center" gives [Left, Center], and
            // any other word makes Enum.Parse throw.
            List<TextAlignment> ColumnsAlignment = new List<string>(LoadedDataTable.Rows[0].ItemArray[14].ToString().Split('|').AsEnumerable()).ConvertAll(x => (TextAlignment)(Enum.Parse(typeof(TextAlignment), x)));
            List<string> ColumnsCaptions = new List<string>(LoadedDataTable.Rows[0].ItemArray[4].ToString().Split('|').AsEnumerable());

            // Each caption takes its alignment from the same index, so the two lists must have the
            // same length.
            if (ColumnsCaptions.Count != ColumnsAlignment.Count)
            {
                msg.MessageBox("Selector: ColumnsCaptions.Count NOT EQUAL TO ColumnsAlignment.Count", 10);
                return false;
            }

            HideID = LoadedDataTable.Rows[0].ItemArray[21].ToBool();
            int indx = 0;
            // Columns are added in caption order, so a caption's position is the column index used
            // by IdIndex and NameIndex. With HideID, the ID column is still added but with width
            // 0, which keeps _GetCellValue(…, IdIndex) working in SelectButton_Click.
            foreach (string ColumnsCaption in ColumnsCaptions)
            {
                if (HideID && indx == IdIndex)
                {
                    if(indx == 0)
                    {
                        // This only warns; the column is still added hidden and loading continues.
                        msg.MessageBox("using ID column in index 0 with HideID=1 is not a proper use", 10);
                    }
                    datagrid._AddColumn(ColumnsCaption, ColumnsCaption, 0, ColumnDataTypesEnum.longInt, ColumnsAlignment[indx], false, false, null, TextWrapping.NoWrap, null, null);
                    indx++;
                }
                else
                {
                    datagrid._AddColumn(ColumnsCaption, ColumnsCaption, 100, indx == IdIndex ? ColumnDataTypesEnum.longInt : ColumnDataTypesEnum.String, ColumnsAlignment[indx], true, true, null, TextWrapping.NoWrap, null, null);
                    indx++;
                }
            }

            // The title comes from position 1 and is passed through Translate.
            Title = LoadedDataTable.Rows[0].ItemArray[1].ToString().Translate();

            // On-the-fly path. It narrows in this order: active rows, ResultSelectFilter, one
            // forced ID, excluded IDs. It never binds the grid; IdeaWindow_Loaded binds
            // AllDataTable later.
            if (DataTableToUseOnTheFly != null)
            {
                AllDataTable = DataTableToUseOnTheFly;
                if (IsActiveColumn.Length > 0)
                {
                    // A DataTable.Select expression such as "IsActive=1"; unlike the database
                    // path, rows where this column is NULL are dropped here.
                    DataRow[] ActiveRows = DataTableToUseOnTheFly.Select(IsActiveColumn + "=1");
                    if (ActiveRows.Length == 0)
                    {
                        msg.MessageBox("noRecords".Translate(), 10);
                        return false;
                    }
                    // CopyToDataTable makes a new table, so the following filters work on a copy
                    // rather than on the caller's table.
                    AllDataTable = ActiveRows.CopyToDataTable();
                }

                if (ResultSelectFilter.Length > 0)
                {
                    DataRow[] FilteredRows = AllDataTable.Select(ResultSelectFilter);
                    if (FilteredRows.Length == 0)
                    {
                        msg.MessageBox("noRecords".Translate(), 10);
                        return false;
                    }
                    AllDataTable = FilteredRows.CopyToDataTable();
                }

                if (GetOnlyOneId != 0)
                {
                    // The filter names the column "ID" literally rather than using IdIndex, so the
                    // source table needs a column with that name.
                    DataRow[] SelectedRows = AllDataTable.Select("ID=" + GetOnlyOneId);
                    // Exactly one match sets the return values and returns true without the window
                    // being shown; zero or several matches close the window and return false.
                    if (SelectedRows.Length == 1)
                    {                        
                        AllDataTable = SelectedRows.CopyToDataTable();
                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                        return true;
                    }
                    else
                    {
                        // Dispatcher.Invoke runs Close on the window's own thread and waits for it
                        // to finish.
                        Dispatcher.Invoke(() => 
                        {                            
                            Close();
                        });
                        return false;
                    }
                }

                if (ExcludedIDs != null && ExcludedIDs.Count > 0)
                {
                    DataRow[] RemainingRows = AllDataTable.Select("ID NOT IN (" + ExcludedIDs.ToConcatenatedString(false, ",") + ")");
                    if (RemainingRows.Length == 0)
                    {
                        // Unlike the other narrowing steps, this one returns false without showing
                        // a message.
                        return false;
                    }
                    AllDataTable = RemainingRows.CopyToDataTable();
                }

                // With several rows and a SelectedID, the matching row becomes SelectRow; with one
                // row, the return values are set now and the method still returns true.
                if (AllDataTable.Rows.Count > 0)
                {
                    if (AllDataTable.Rows.Count > 1 && SelectedID != 0)
                    {
                        DataRow[] SelectedRows = AllDataTable.Select("ID=" + SelectedID);
                        if (SelectedRows.Length != 0)
                        {
                            SelectRow = AllDataTable.Rows.IndexOf(SelectedRows[0]);
                        }
                    }
                    else if (AllDataTable.Rows.Count == 1)
                    {
                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                    }
                }
                else
                {
                    if(AllDataTable.Rows.Count == 1)
                    {
                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                    }
                }

                // on the fly
                return true;
            }

            // if no cache file we fallback to retriving the data from the DB
            if (!File.Exists(IdeaSettings.CacheFolder + @"\" + BrowserIdentifier + ".cache"))
            {
                // Database path, used when no "<identifier>.cache" file exists in
                // IdeaSettings.CacheFolder.
                IdeaBulkSql MyBulkSql = new IdeaBulkSql(false, false, false, "");
                if (MyBulkSql.OpenConnection())
                {
                    // Adds the active column to the stored where clause, treating NULL as active.
                    // For example, "Type=2" with active column "IsActive" gives "Type=2 AND
                    // (IsActive=1 OR IsActive IS NULL)"; with an empty where clause, only the
                    // parenthesised part remains.
                    string WhereClause = LoadedDataTable.Rows[0].ItemArray[7].ToString() + (LoadedDataTable.Rows[0].ItemArray[13].ToString().Length > 0 ?
                                        (LoadedDataTable.Rows[0].ItemArray[7].ToString().Length > 0 ? " AND " : "") +
                                        "(" + LoadedDataTable.Rows[0].ItemArray[13].ToString() + "=1 OR " + LoadedDataTable.Rows[0].ItemArray[13].ToString() + " IS NULL)" : "");

                    List<string> BarracudaTablesExcludedFromCache = null;
                    if (LoadedDataTable.Rows[0].ItemArray[19].ToString().Length > 0)
                    {
                        BarracudaTablesExcludedFromCache = new List<string>(LoadedDataTable.Rows[0].ItemArray[19].ToString().Split('|').AsEnumerable());
                    }

                    string BarracudaOrderByClauseAfterUpdate = LoadedDataTable.Rows[0].ItemArray[20].ToString();
                    string OtherSQL = LoadedDataTable.Rows[0].ItemArray[17].ToString();

                    // Select columns are stored '|'-separated and are joined with commas here. For
                    // example, "ID|Name" on table Items gives "Select ID,Name, IsActive From Items
                    // Where … " followed by OtherSQL.
                    MyBulkSql.Get("Select " + LoadedDataTable.Rows[0].ItemArray[6].ToString().Replace('|', ',') +
                           (IsActiveColumn.Length > 0 ? ", " + IsActiveColumn : "") + " " +
                           "From " + LoadedDataTable.Rows[0].ItemArray[5].ToString() + (WhereClause.Length > 0 ? " Where " + WhereClause : "") + " " + OtherSQL, BrowserIdentifier,
                           BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate);

                    // Any grid update in this handler goes through Dispatcher, so the grid is only
                    // touched on the window's thread.
                    MyBulkSql.Results += (s1, e1) =>
                    {
                        // An unsuccessful result is ignored here: no message is shown and the
                        // window is not closed.
                        if (e1.Result.IsSuccessful)
                        {
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                AllDataTable = e1.Result.Gets[0].Table;

                                // No active filter is needed here because the SQL already
                                // restricts rows on the active column.
                                if (ResultSelectFilter.Length > 0)
                                {
                                    DataRow[] FilteredResultRows = AllDataTable.Select(ResultSelectFilter);
                                    if (FilteredResultRows.Length == 0)
                                    {
                                        ShowNoRecordsAndClose();
                                        return;
                                    }
                                    AllDataTable = FilteredResultRows.CopyToDataTable();
                                }

                                // A single match sets the return values without closing the
                                // window; any other count closes it.
                                if (GetOnlyOneId != 0)
                                {
                                    DataRow[] SelectedRows = AllDataTable.Select("ID=" + GetOnlyOneId);
                                    if(SelectedRows.Length == 1)
                                    {                                        
                                        AllDataTable = SelectedRows.CopyToDataTable();
                                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                                        return;
                                    }
                                    else
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            Close();
                                        });
                                        return;
                                    }
                                }

                                // Excluded IDs that leave nothing show the no-records message and
                                // close the window.
                                if (ExcludedIDs != null && ExcludedIDs.Count > 0)
                                {
                                    DataRow[] RemainingResultRows = AllDataTable.Select("ID NOT IN (" + ExcludedIDs.ToConcatenatedString(false, ",") + ")");
                                    if (RemainingResultRows.Length == 0)
                                    {
                                        ShowNoRecordsAndClose();
                                        return;
                                    }
                                    AllDataTable = RemainingResultRows.CopyToDataTable();
                                }

                                // Same preselect and single-row rules as the on-the-fly path; the
                                // grid is then bound asynchronously.
                                if (AllDataTable.Rows.Count > 0)
                                {
                                    if (AllDataTable.Rows.Count > 1 && SelectedID != 0)
                                    {
                                        DataRow[] SelectedRows = AllDataTable.Select("ID=" + SelectedID);
                                        if (SelectedRows.Length != 0)
                                        {
                                            SelectRow = AllDataTable.Rows.IndexOf(SelectedRows[0]);
                                        }
                                    }
                                    else if (AllDataTable.Rows.Count == 1)
                                    {
                                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                                    }

                                    // BeginInvoke queues the binding on the UI thread rather than
                                    // waiting for it.
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        datagrid._AutoColumnSize = true;
                                        datagrid._AutoColumnAligment = true;
                                        datagrid._DataSource = AllDataTable;
                                        datagrid._SelectedRow = SelectRow;
                                    }));
                                }
                                else
                                {
                                    if (AllDataTable.Rows.Count == 1)
                                    {
                                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // A successful query that returns no rows shows the message and
                                // closes the window.
                                ShowNoRecordsAndClose();
                            }
                        }
                    };
                    // If the handler has closed the window by the time Execute returns, the loader
                    // reports false.
                    MyBulkSql.Execute("", "", false);
                    if (closed) return false;
                }                
            }
            else
            {
                // Cache path. It narrows in a different order from the other paths:
                // ResultSelectFilter, forced ID, excluded IDs, then active rows.
                bool isSuccessful = false;
                // isSuccessful is only consulted when deciding whether to preselect SelectedID.
                AllDataTable = IdeaBuf.GetDataTableFromCache(BrowserIdentifier, out isSuccessful);

                if (ResultSelectFilter.Length > 0)
                {
                    DataRow[] FilteredRows = AllDataTable.Select(ResultSelectFilter);
                    if (FilteredRows.Count() == 0)
                    {
                        msg.MessageBox("noRecords".Translate(), 10);
                        // Here Close is called directly on the calling thread.
                        Close();
                        return false;
                    }
                    AllDataTable = FilteredRows.CopyToDataTable();
                }

                if (GetOnlyOneId != 0)
                {
                    DataRow[] SelectedRows = AllDataTable.Select("ID=" + GetOnlyOneId);
                    if (SelectedRows.Length == 1)
                    {                        
                        AllDataTable = SelectedRows.CopyToDataTable();
                        IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                        IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                        // Unlike the other paths, this one closes the window even when the single
                        // forced row is found.
                        Close();
                        return true;
                    }
                    else
                    {
                        Close();
                        return false;
                    }
                }

                if (ExcludedIDs != null && ExcludedIDs.Count > 0)
                {
                    DataRow[] RemainingRows = AllDataTable.Select("ID NOT IN (" + ExcludedIDs.ToConcatenatedString(false, ",") + ")");
                    if (RemainingRows.Count() == 0)
                    {
                        // Returns false without a message, as does an empty active filter below.
                        return false;
                    }
                    AllDataTable = RemainingRows.CopyToDataTable();
                }

                if (IsActiveColumn.Length > 0)
                {
                    DataRow[] ActiveRows = AllDataTable.Select(IsActiveColumn + "=1");
                    if (!ActiveRows.Any())
                    {
                        return false;
                    }
                    AllDataTable = ActiveRows.CopyToDataTable();
                }

                // A single remaining row sets the return values and returns before the grid is
                // bound; IdeaWindow_Loaded binds it later.
                if (isSuccessful && AllDataTable.Rows.Count > 1 && SelectedID != 0)
                {
                    DataRow[] SelectedRows = AllDataTable.Select("ID=" + SelectedID);
                    if (SelectedRows.Length != 0)
                    {
                        SelectRow = AllDataTable.Rows.IndexOf(SelectedRows[0]);
                    }
                }
                else if (AllDataTable.Rows.Count == 1)
                {
                    IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                    IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                    return true;
                }

                // With several rows the grid is bound synchronously here, and again in
                // IdeaWindow_Loaded.
                datagrid._DataSource = AllDataTable;
                datagrid._SelectedRow = SelectRow;
            }

            return true;
        }

        /// <summary>
        /// Caller-supplied definition. The IdIndex and NameIndex parameters hide the fields of the
        /// same names, so the fields are set through this. SearchColumnName is split on '|' and its
        /// first entry is used.
        /// </summary>
        internal bool LoadCategories(IdeaDataSourceClass DataSource, List<string> ColumnsCaptions, List<TextAlignment> ColumnsAlignment, 
                                        string TableOrJoin, string SelectColumns, string WhereClause, string OtherClause, int IdIndex, int NameIndex, string SearchColumnName,
                                        string IsActiveColumnName, bool HideID = false, int SelectedID = 0, List<int> ExcludedIDs = null)
        {
            this.IdIndex = IdIndex;
            this.NameIndex = NameIndex;
            SearchColumnList = SearchColumnName.Split('|').ToList();
            this.SearchColumnName = SearchColumnList[0];
            IsActiveColumn = IsActiveColumnName;

            IdeaBulkSql MyBulkSql = new IdeaBulkSql(true, false);

            if (ColumnsCaptions.Count != ColumnsAlignment.Count)
            {
                msg.MessageBox("Selector: ColumnsCaptions.Count NOT EQUAL TO ColumnsAlignment.Count", 10);
                return false;
            }

            // Same column rules as the browser overload: the ID column is typed longInt, and with
            // HideID it is given width 0.
            int indx = 0;
            foreach (string ColumnsCaption in ColumnsCaptions)
            {
                if (HideID && indx == this.IdIndex)
                {
                    if (indx == 0)
                    {
                        msg.MessageBox("using ID column in index 0 with HideID=1 is not a proper use", 10);
                    }
                    datagrid._AddColumn(ColumnsCaption, ColumnsCaption, 0, ColumnDataTypesEnum.longInt, ColumnsAlignment[indx], false, false, null, TextWrapping.NoWrap, null, null);
                    indx++;
                }
                else
                {
                    datagrid._AddColumn(ColumnsCaption, ColumnsCaption, 100, indx == this.IdIndex ? ColumnDataTypesEnum.longInt : ColumnDataTypesEnum.String,
                                        ColumnsAlignment[indx], true, true, null, TextWrapping.NoWrap, null, null);
                    indx++;
                }
            }

            if (MyBulkSql.OpenConnection())
            {
                // The SQL is built from the given parts, e.g. "Select ID,Name from Items Where X "
                // + OtherClause. The active column is only added to the select list; no active
                // filter is applied.
                MyBulkSql.Get("Select " + SelectColumns + (IsActiveColumn.Length > 0 ? ", " + IsActiveColumn : "") +
                              " from " + TableOrJoin + (WhereClause.Length > 0 ? " Where " + WhereClause : "") + " " + OtherClause, "");

                MyBulkSql.Results += (s1, e1) =>
                {
                    AllDataTable = e1.Result.Gets[0].Table;

                    // Excluded IDs that leave nothing show the no-records message and close the
                    // window.
                    if (ExcludedIDs != null && ExcludedIDs.Count > 0)
                    {
                        DataRow[] RemainingResultRows = AllDataTable.Select("ID NOT IN (" + ExcludedIDs.ToConcatenatedString(false, ",") + ")");
                        if (RemainingResultRows.Length == 0)
                        {
                            ShowNoRecordsAndClose();
                            return;
                        }
                        AllDataTable = RemainingResultRows.CopyToDataTable();
                    }

                    // An empty result shows no message and leaves the grid empty.
                    if (AllDataTable.Rows.Count > 0)
                    {
                        if (AllDataTable.Rows.Count > 1 && SelectedID != 0)
                        {
                            DataRow[] SelectedRows = AllDataTable.Select("ID=" + SelectedID);
                            if (SelectedRows.Length != 0)
                            {
                                SelectRow = AllDataTable.Rows.IndexOf(SelectedRows[0]);
                            }
                        }
                        else if (AllDataTable.Rows.Count == 1)
                        {
                            IdeaMessage.SelectorRetId = int.Parse(AllDataTable.Rows[0].ItemArray[IdIndex].ToString());
                            IdeaMessage.SelectorRetName = AllDataTable.Rows[0].ItemArray[NameIndex].ToString();
                        }

                        // Binding is queued on the UI thread because the Results handler may be
                        // raised elsewhere.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            datagrid._AutoColumnSize = true;
                            datagrid._AutoColumnAligment = true;
                            datagrid._DataSource = AllDataTable;
                            datagrid._SelectedRow = SelectRow;
                        }));
                    }
                };
                MyBulkSql.Execute("", "", false);
                // Reports false if the handler has already closed the window.
                if (closed) return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each item's Name and Id into a two-column table and hands it to the DataTable
        /// overload. An empty list shows the no-records message and returns false.
        /// </summary>
        internal bool LoadCategories(List<IBrowserable> BrowsableData, int SelectedID = 0, List<int> ExcludedIDs = null)
        {
            if (BrowsableData.Count == 0)
            {
                msg.MessageBox("noRecords".Translate(), 10);
                return false;
            }

            DataTable DatSourceDataTable = new DataTable();
            DatSourceDataTable.Columns.Add("Name", typeof(string));
            DatSourceDataTable.Columns.Add("Id", typeof(int));

            foreach (IBrowserable row in BrowsableData)
            {
                DataRow newRow = DatSourceDataTable.NewRow();
                newRow["Name"] = row.Name;
                newRow["Id"] = row.Id;
                DatSourceDataTable.Rows.Add(newRow);
            }

            // Name sits at index 0 and is both the returned name and the search column; Id sits at
            // index 1 and is returned as the id. The ID column stays visible.
            return LoadCategories(DatSourceDataTable, new List<string>() { "Name", "ID" }, new List<TextAlignment>() { TextAlignment.Left, TextAlignment.Center }, 1, 0, "Name", false, SelectedID, ExcludedIDs);
        }

        /// <summary>
        /// Uses the caller's table as it is. It applies no active or result filter, and it binds
        /// the grid itself instead of leaving that to IdeaWindow_Loaded.
        /// </summary>
        internal bool LoadCategories(DataTable DataTableSource, List<string> ColumnsCaptions, List<TextAlignment> ColumnsAlignment,
                                    int IdIndex, int NameIndex, string SearchColumnName, bool HideID, int SelectedID = 0, List<int> ExcludedIDs = null)
        {
            this.IdIndex = IdIndex;
            this.NameIndex = NameIndex;
            this.SearchColumnName = SearchColumnName;
            // Stored before the null check, so AllDataTable is null when the check fails.
            AllDataTable = DataTableSource;

            if(AllDataTable == null)
            {
                msg.MessageBox("SelectorWindow.LoadCategories() Error: Table was not initialized", 10);
                return false;
            }

            if (AllDataTable.Rows.Count == 0)
            {
                msg.MessageBox("noRecords".Translate(), 10);
                return false;
            }

            if (ExcludedIDs != null && ExcludedIDs.Count > 0)
            {
                // Leaves the caller's table untouched and replaces AllDataTable with a filtered
                // copy.
                DataRow[] RemainingRows = AllDataTable.Select("ID NOT IN (" + ExcludedIDs.ToConcatenatedString(false, ",") + ")");
                if (RemainingRows.Count() == 0)
                {
                    msg.MessageBox("noRecords".Translate(), 10);
                    return false;
                }
                AllDataTable = RemainingRows.CopyToDataTable();
            }

            if (ColumnsCaptions.Count != ColumnsAlignment.Count)
            {
                msg.MessageBox("SelectorWindow.LoadCategories() Error: ColumnsCaptions.Count NOT EQUAL TO ColumnsAlignment.Count", 10);
                return false;
            }

            int indx = 0;
            foreach (string ColumnsCaption in ColumnsCaptions)
            {
                if (HideID && indx == this.IdIndex)
                {
                    if (indx == 0)
                    {
                        msg.MessageBox("SelectorWindow.LoadCategories() Error: Using ID column in index 0 with HideID=1 is not a proper use", 10);
                    }
                    datagrid._AddColumn(ColumnsCaption, ColumnsCaption, 0, ColumnDataTypesEnum.longInt, ColumnsAlignment[indx], false, false, null, TextWrapping.NoWrap, null, null);
                    indx++;
                }
                else
                {
                    datagrid._AddColumn(ColumnsCaption, ColumnsCaption, 100, indx == this.IdIndex ? ColumnDataTypesEnum.longInt : ColumnDataTypesEnum.String,
                                        ColumnsAlignment[indx], true, true, null, TextWrapping.NoWrap, null, null);
                    indx++;
                }
            }

            // With several rows and a SelectedID, only SelectRow is recorded here;
            // IdeaWindow_Loaded applies it to the grid.
            if (AllDataTable.Rows.Count > 1 && SelectedID != 0)
            {
                DataRow[] SelectedRows = AllDataTable.Select("ID=" + SelectedID);
                if (SelectedRows.Length != 0)
                {
                    SelectRow = AllDataTable.Rows.IndexOf(SelectedRows[0]);
                }
            }
            else if (AllDataTable.Rows.Count == 1)
            {
                // The table is bound first because the return values are read back through
                // datagrid._DataSource.
                datagrid._DataSource = AllDataTable;
                IdeaMessage.SelectorRetId = int.Parse(datagrid._DataSource.Rows[0].ItemArray[this.IdIndex].ToString());
                IdeaMessage.SelectorRetName = datagrid._DataSource.Rows[0].ItemArray[this.NameIndex].ToString();
            }

            datagrid._AutoColumnSize = true;
            datagrid._DataSource = AllDataTable;

            return true;
        }

        /// <summary>
        /// Shows the no-records message and closes the window through the window's Dispatcher, so
        /// the Results handlers can call it.
        /// </summary>
        private void ShowNoRecordsAndClose()
        {
            Engines.InvokeIfRequired(Dispatcher, new Action(() =>
            {
                msg.MessageBox("noRecords".Translate(), 10);
                Close();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Filters the grid's DefaultView to rows whose ColumnName contains the text typed into
        /// lblSearch.
        /// </summary>
        private void SearchDataGrid(string ColumnName)
        {
            // If the typed text contains a character such as [ ] ( ) * . | ? ^ or $, the last
            // character is dropped and the filter is left as it was; for example, "ab." becomes
            // "ab".
            if (Engines.IsRegexMatchExists(lblSearch.Content.ToString(), @"[\[\]\{\}\(\)\\\+\*\$\.\|\?\^]+"))
            {
                lblSearch.Content = lblSearch.Content.ToString().Substring(0, lblSearch.Content.ToString().Length - 1);
                return;
            }

            // With no rows there is nothing to search, so the typed text is cleared.
            if (datagrid._DataSource.Rows.Count == 0)
            {
                lblSearch.Content = "";
                return;
            }

            // For column Name and text "ab", the filter is "Name like '%ab%'". The text input
            // handler clears the search on a single quote, which keeps quotes out of this literal.
            datagrid._DataSource.DefaultView.RowFilter = ColumnName + " like '%" + lblSearch.Content + "%'";

            // A character that leaves no match is taken back: "abz" with no matching row returns
            // to "ab" and is filtered again. Only one character is removed.
            if (datagrid._DataSource.DefaultView.Count == 0 && lblSearch.Content.ToString().Length > 0)
            {
                lblSearch.Content = lblSearch.Content.ToString().Substring(0, lblSearch.Content.ToString().Length - 1);
                datagrid._DataSource.DefaultView.RowFilter = ColumnName + " like '%" + lblSearch.Content + "%'";
            }

            // After each search the first visible row is selected.
            datagrid._SelectedRow = 0;
        }

        private void cmdExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // In list mode IdeaMessage has already filled the grid, so only the search column is
            // taken from the grid's first column.
            if (!listMode) datagrid._DataSource = AllDataTable; else SearchColumnName = datagrid._DataSource.Columns[0].ColumnName;
            datagrid._AllowSorting = true;
            datagrid._AutoColumnSize = true;
            datagrid._SelectedRow = SelectRow;

            // Backspace removes the last search character and Delete clears the search; both then
            // filter again.
            PreviewKeyDown += new KeyEventHandler((object sender1, KeyEventArgs e1) =>
            {
                switch (e1.Key)
                {
                    case Key.Back:

                        if (lblSearch.Content.ToString().Length == 0) return;

                        lblSearch.Content = lblSearch.Content.ToString().Substring(0, lblSearch.Content.ToString().Length - 1);
                        SearchDataGrid(SearchColumnName);
                        break;

                    case Key.Delete:

                        lblSearch.Content = "";
                        SearchDataGrid(SearchColumnName);
                        break;
                }
            });

            PreviewTextInput += new TextCompositionEventHandler((object sender3, TextCompositionEventArgs e3) =>
            {
                // This skips "*" and also an empty text, because every string contains the empty
                // string.
                if ("*".Contains(e3.Text))
                {
                    return;
                }

                // A single quote clears the search instead of being added, since it would end the
                // RowFilter's string literal.
                if (e3.Text.Contains("'"))
                {
                    lblSearch.Content = "";
                    SearchDataGrid(SearchColumnName);
                    return;
                }

                lblSearch.Content += e3.Text;
                SearchDataGrid(SearchColumnName);
            });

            // Inside the grid, Tab is swallowed and Enter acts like the Select button.
            datagrid.PreviewKeyDown += new KeyEventHandler((object sender2, KeyEventArgs e2) =>
            {
                switch (e2.Key)
                {
                    case Key.Tab:

                        e2.Handled = true;
                        break;

                    case Key.Enter:

                        SelectButton_Click(sender2, e2);
                        e2.Handled = true;
                        break;
                }
            });
        }

        /// <summary>
        /// Writes the selected row into IdeaMessage and closes the window; it does nothing when the
        /// grid has no rows.
        /// </summary>
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (datagrid._Rows == 0)
            {
                return;
            }
            if (listMode)
            {
                // In list mode, the value in column 1 of the selected row is returned as an int.
                IdeaMessage.SelectReturn = datagrid._GetCellValue(datagrid._SelectedRow, 1).ToInt();
                Close();
                return;
            }
            // int.Parse throws if the cell in the ID column does not hold a whole number.
            IdeaMessage.SelectorRetId = int.Parse(datagrid._GetCellValue(datagrid._SelectedRow, IdIndex));
            IdeaMessage.SelectorRetName = datagrid._GetCellValue(datagrid._SelectedRow, NameIndex);
            Close();
        }
    }
}
