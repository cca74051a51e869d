/*
 * Lists records in two grids, one for active rows and one for rows whose active flag is 0, and
 * lets the user add, edit, delete or restore them and type to filter. The constructors only store
 * settings. OnApplyTemplate finds the template parts, wires the buttons and the parent window's
 * key and text input, and registers a Loaded handler that builds columns through _Load. LoadData
 * takes rows from one of three sources, in order: a DataTable set on _DataTableToUseOnTheFly, an
 * IBrowserable list, or an asynchronous IdeaBulkSql query that falls back to cache files when no
 * connection opens. Typed text builds up in searchLabel, and searchDataGrid turns it into a
 * RowFilter on the grid whose tab is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using Brushes = System.Windows.Media.Brushes;

namespace Privemex.Framework
{
    /// <summary>
    /// Rows come from a template whose named parts are fetched in OnApplyTemplate. Every data and
    /// event method below expects those parts to be present.
    /// </summary>
    public class IdeaBrowser : System.Windows.Controls.UserControl
    {

        // Events
        public delegate void ItemDeletedEventHandler(string BrowserIdentifier, int DeletedItemId, bool? IsAciveState);
        /// <summary>
        /// Raised only when the browser holds an IBrowserable list. The restore path passes true.
        /// The delete path passes null when the bulk result reports AllFailed, and false otherwise.
        /// </summary>
        public static event ItemDeletedEventHandler ItemDeleted;

        /// <summary>
        /// Shared helper for the error boxes and the delete or restore confirmations shown by this
        /// control.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        // Fields
        IdeaElapsed elap;
        Button addButton;
        Button editButton;
        Button deleteButton;
        Button exitButton;
        Label searchCaption;
        Label searchLabel;
        /// <summary>
        /// Shows rows whose active flag is 1, or all rows when isActiveColumnName is empty.
        /// </summary>
        IdeaGrid datagrid;
        /// <summary>
        /// Shows rows whose active flag is 0. When tab2 is selected, search, edit, the delete
        /// button (which then restores) and custom buttons all act on this grid.
        /// </summary>
        IdeaGrid datagridDeleted;
        TabControlBottom tabcontrol;
        TabItemBottom tab2;
        StackPanel stackAddButton;
        TextBlock timeoutLabel;
        TextBlock rowsCount;

        IdeaDataSourceClass dataSource;
        /// <summary>
        /// When non-null, LoadData builds its table from these items instead of querying, and _Load
        /// skips the column-count check.
        /// </summary>
        List<IBrowserable> browserablesData;

        /// <summary>
        /// Fallback row that LoadData selects when the remembered selection has become -1, which
        /// happens after loading an empty table.
        /// </summary>
        public int SelectedRow
        {
            get { return selectedRow; }
            set { selectedRow = value; }
        }

        /// <summary>
        /// identifier is the key for the SQL cache, the cache file names and the custom-button
        /// lookup. browserDataTableName is the table that delete and restore statements update.
        /// </summary>
        string identifier, title, tableName, browserDataTableName;
        /// <summary>
        /// Must have as many entries as headerCaptions and columnsAlignment, or _Load shows an
        /// error and stops.
        /// </summary>
        List<string> selectedColumns;
        List<TextAlignment> columnsAlignment;
        string whereClause;
        /// <summary>
        /// Zero-based column that holds the record ID. Edit and delete parse this cell as an int,
        /// and the column is typed longInt when built.
        /// </summary>
        int idIndex;
        /// <summary>
        /// Each non-empty entry is an SQL prefix to which the selected ID is appended. These run as
        /// checks before a delete and decide whether the row is flagged inactive or removed.
        /// </summary>
        List<string> notToDeleteWhen;
        List<string> headerCaptions;
        /// <summary>
        /// Each entry has the selected ID appended and runs together with the hard delete of the
        /// main row.
        /// </summary>
        List<string> extraRowsFromOtherTablesToBeDeleted;
        /// <summary>
        /// searchColumnName is the column the filter currently searches. F6 cycles it through
        /// searchColumnList.
        /// </summary>
        string searchColumnName;
        List<string> searchColumnList = new List<string>();
        /// <summary>
        /// Appended verbatim after the optional WHERE clause of the generated SELECT.
        /// </summary>
        string otherSQL;
        string browserDataXaml;
        string browserDataCode;
        int browserDataWidth;
        /// <summary>
        /// An empty value hides the deleted tab, keeps the flag column out of the query and sends
        /// every row to the active grid.
        /// </summary>
        string isActiveColumnName;
        List<string> barracudaTablesExcludedFromCache;
        string barracudaOrderByClauseAfterUpdate;
        bool hideID;
        /// <summary>
        /// When non-empty, add and edit load "&lt;value&gt;.xaml" as an IdeaWindow instead of
        /// building an IdeaBrowserData form.
        /// </summary>
        string addEditWindow;

        /// <summary>
        /// Write-only from outside. Once set, LoadData splits this table by the flag column and
        /// never queries.
        /// </summary>
        public DataTable _DataTableToUseOnTheFly { private get; set; }
        public string _Identifier { get { return identifier; } }
        protected internal static bool ignoreClickFocusHandle = false;

        // Constructors
        static IdeaBrowser()
        {
            // Points the default style key at this type, so the control's template is found by
            // type. OnApplyTemplate depends on the named parts in that template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaBrowser), new FrameworkPropertyMetadata(typeof(IdeaBrowser)));
        }

        /// <summary>
        /// Copies every setting from a BrowserObject, including its own data source.
        /// </summary>
        public IdeaBrowser(BrowserObject browserObject)
        {
            InitBrowser(browserObject.Identifier, browserObject.Title, browserObject.DataSource, browserObject.HeaderCaptions,
                browserObject.ColumnsAlignment, browserObject.TableName, browserObject.BrowserDataTableName, browserObject.SelectedColumns,
                browserObject.WhereClause, browserObject.IdIndex, browserObject.BrowserDataXaml, browserObject.BrowserDataCode,
                browserObject.BrowserDataWidth, browserObject.IsActiveColumnName, browserObject.SearchColumnName, browserObject.NotToDeleteWhen,
                browserObject.ExtraRowsFromOtherTablesToBeDeleted, browserObject.OtherSQL, browserObject.BarracudaTablesExcludedFromCache,
                browserObject.BarracudaOrderByClauseAfterUpdate, browserObject.HideID, browserObject.AddEditWindow);
        }

        /// <summary>
        /// Uses IdeaSettings.MasterDataSource as the data source.
        /// </summary>
        public IdeaBrowser(string Identifier, string Title, List<string> HeaderCaptions, List<TextAlignment> ColumnsAlignment,
            string TableName, string BrowserDataTableName, List<string> SelectedColumns, string WhereClause, int IdIndex, string BrowserDataXaml,
            string BrowserDataCode = "", int BrowserDataWidth = 500, string IsActiveColumnName = "IsActive", string SearchColumnName = "Name",
            List<string> NotToDeleteWhen = null, List<string> ExtraRowsFromOtherTablesToBeDeleted = null, string OtherSQL = "",
            List<string> BarracudaTablesExcludedFromCache = null, string BarracudaOrderByClauseAfterUpdate = "",
            bool HideID = false, string AddEditWindow = "")
        {
            InitBrowser(Identifier, Title, IdeaSettings.MasterDataSource, HeaderCaptions, ColumnsAlignment, TableName,
                BrowserDataTableName, SelectedColumns, WhereClause, IdIndex, BrowserDataXaml, BrowserDataCode, BrowserDataWidth,
                IsActiveColumnName, SearchColumnName, NotToDeleteWhen, ExtraRowsFromOtherTablesToBeDeleted, OtherSQL,
                BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow);
        }

        /// <summary>
        /// List-backed browser with fixed "Name" and "ID" captions and the ID at index 1. The SQL
        /// settings (tableName, selectedColumns, whereClause, title) are left unset here, and the
        /// list branch of LoadData does not read them.
        /// </summary>
        public IdeaBrowser(string Identifier, ref List<IBrowserable> BrowserData,string DataTableName, 
            string AddEditWindow = "", List<string> NotToDeleteWhen = null, List<string> ExtraRowsFromOtherTablesToBeDeleted = null, bool HideID = false)
        {
            elap = new IdeaElapsed();
            elap.Start();
            identifier = Identifier;
            browserablesData = BrowserData;
            idIndex = 1;
            isActiveColumnName = "IsActive";
            notToDeleteWhen = NotToDeleteWhen;
            headerCaptions = new List<string>() { "Name", "ID" };
            columnsAlignment = new List<TextAlignment>() { TextAlignment.Left, TextAlignment.Center };
            browserDataTableName = DataTableName;
            // Replaced with an empty list because the delete handler enumerates it without a null
            // check.
            if (ExtraRowsFromOtherTablesToBeDeleted == null) { ExtraRowsFromOtherTablesToBeDeleted = new List<string>(); }
            extraRowsFromOtherTablesToBeDeleted = ExtraRowsFromOtherTablesToBeDeleted;
            searchColumnName = "Name";
            searchColumnList.Add(searchColumnName);
            hideID = HideID;
            browserDataXaml = "";
            browserDataCode = "";
            addEditWindow = AddEditWindow;
        }

        /// <summary>
        /// Same as the MasterDataSource constructor, but the data source and OtherSQL are passed
        /// explicitly.
        /// </summary>
        public IdeaBrowser(string Identifier, string Title, List<string> HeaderCaptions, List<TextAlignment> ColumnsAlignment,
            string TableName, string BrowserDataTableName, List<string> SelectedColumns, string WhereClause, string OtherSQL, 
            int IdIndex, string BrowserDataXaml, string BrowserDataCode, int BrowserDataWidth, string IsActiveColumnName, string SearchColumnName,
            List<string> NotToDeleteWhen, List<string> ExtraRowsFromOtherTablesToBeDeleted, IdeaDataSourceClass DataSource,
            List<string> BarracudaTablesExcludedFromCache = null, string BarracudaOrderByClauseAfterUpdate = "", bool HideID = false, string AddEditWindow = "")
        {
            InitBrowser(Identifier, Title, DataSource, HeaderCaptions, ColumnsAlignment, TableName,
                BrowserDataTableName, SelectedColumns, WhereClause, IdIndex, BrowserDataXaml, BrowserDataCode, BrowserDataWidth,
                IsActiveColumnName, SearchColumnName, NotToDeleteWhen, ExtraRowsFromOtherTablesToBeDeleted, OtherSQL,
                BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow);
        }

        /// <summary>
        /// Shared by the three SQL-oriented constructors. The timer starts here, so the first
        /// "Loaded in" figure covers the time from construction to the arrival of data.
        /// </summary>
        private void InitBrowser(string Identifier, string Title, IdeaDataSourceClass DataSource, List<string> HeaderCaptions, List<TextAlignment> ColumnsAlignment,
            string TableName, string BrowserDataTableName, List<string> SelectedColumns, string WhereClause, int IdIndex, string BrowserDataXaml, 
            string BrowserDataCode, int BrowserDataWidth, string IsActiveColumnName, string SearchColumnName, List<string> NotToDeleteWhen,
            List<string> ExtraRowsFromOtherTablesToBeDeleted, string OtherSQL, List<string> BarracudaTablesExcludedFromCache,
            string BarracudaOrderByClauseAfterUpdate, bool HideID, string AddEditWindow)
        {
            elap = new IdeaElapsed();
            elap.Start();
            identifier = Identifier;
            title = Title;
            dataSource = DataSource;
            tableName = TableName;
            browserDataTableName = BrowserDataTableName;
            selectedColumns = SelectedColumns;
            whereClause = WhereClause;
            idIndex = IdIndex;
            browserDataXaml = BrowserDataXaml;
            browserDataCode = BrowserDataCode;
            browserDataWidth = BrowserDataWidth;
            isActiveColumnName = IsActiveColumnName;
            notToDeleteWhen = NotToDeleteWhen;
            headerCaptions = HeaderCaptions;
            columnsAlignment = ColumnsAlignment;
            extraRowsFromOtherTablesToBeDeleted = ExtraRowsFromOtherTablesToBeDeleted;

            // A '|' separated list gives several searchable columns, and the first one is active.
            // For example "Name|Code" gives ["Name","Code"] and starts with "Name".
            searchColumnList = SearchColumnName.Split('|').ToList();
            searchColumnName = searchColumnList[0];
            otherSQL = OtherSQL;
            barracudaTablesExcludedFromCache = BarracudaTablesExcludedFromCache;
            barracudaOrderByClauseAfterUpdate = BarracudaOrderByClauseAfterUpdate;
            hideID = HideID;
            addEditWindow = AddEditWindow;
            
        }

        public IdeaDataSourceClass _DataSource
        {
            get { return this.dataSource; }
            set { this.dataSource = value; }
        }

        /// <summary>
        /// Called with BuildColumns true by the Loaded handler. Add, edit, delete and restore call
        /// it with BuildColumns false, which only reloads data. RebuildCache is passed through to
        /// LoadData.
        /// </summary>
        private void _Load(bool BuildColumns = true, bool loadData = true, bool RebuildCache = false)
        {
            if (browserablesData == null)
            {
                // Example: three captions but two selected columns means an error box appears and
                // no columns or data are built.
                if (headerCaptions.Count != selectedColumns.Count || selectedColumns.Count != columnsAlignment.Count)
                {
                    msg.MessageBox("Browser: HeaderCaptions.Count NOT EQUAL TO SelectedColumns.Count", (int)Privemex.Framework.MessageTypes.ErrorOK);
                    return;
                }
            }

            if (BuildColumns)
            {
                // colCounter is the zero-based column index, compared with idIndex to find the ID
                // column.
                int colCounter = 0;
                foreach (var item in headerCaptions)
                {
                    // A hidden ID column is added to the active grid with width 0 and both
                    // trailing flags false, and the loop moves on without adding it to the deleted
                    // grid.
                    if (hideID && colCounter == idIndex)
                    {
                        // Warns when the ID is configured as the first column while hidden.
                        if (colCounter == 0) { msg.MessageBox("using ID column in index 0 with HideID=1 is not a proper use"); }
                        datagrid._AddColumn(item, item, 0, ColumnDataTypesEnum.longInt, columnsAlignment[colCounter], false, false);
                        colCounter++;
                        continue;
                    }
                    // Visible columns are 100 wide. Only the column at idIndex is typed longInt,
                    // and all others are String.
                    datagrid._AddColumn(item, item, 100, colCounter == idIndex ? ColumnDataTypesEnum.longInt : ColumnDataTypesEnum.String, columnsAlignment[colCounter], true);
                    // The deleted grid receives the same columns only when an active-flag column
                    // is configured.
                    if (isActiveColumnName.Length > 0)
                    {
                        datagridDeleted._AddColumn(item, item, 100, colCounter == idIndex ? ColumnDataTypesEnum.longInt : ColumnDataTypesEnum.String, columnsAlignment[colCounter], true);
                    }
                    colCounter++;
                }
            }
            // The "searchCaption" translation is a format string that receives the translated name
            // of the search column.
            string translatedColumnTitle = TranslateExtension.Translate(searchColumnName);
            searchCaption.Content = string.Format(TranslateExtension.Translate("searchCaption"), translatedColumnTitle);

            // For browsers without an IBrowserable list, the Loaded handler passes loadData false,
            // so rows appear only once LoadData is called.
            if (loadData) { LoadData(RebuildCache); }
            if (BuildColumns) { datagrid._SelectedRow = 0; }
            if (isActiveColumnName.Length > 0)
            {
                if (BuildColumns) { datagridDeleted._SelectedRow = 0; }
            }
        }

        /// <summary>
        /// Returns without doing anything before the template has supplied the grid. Each branch
        /// restores the previous selection and updates the timing and row-count labels.
        /// </summary>
        public void LoadData(bool RebuildCache = false)
        {
            if (datagrid == null)
            {
                return;
            }
            // The selection is remembered so that it survives a reload. For example, row 7 with a
            // new table of 5 rows is clamped to 4, and an empty table gives -1, which falls back
            // to SelectedRow.
            int selected = datagrid._SelectedRow;
            if (_DataTableToUseOnTheFly != null)
            {
                // Filters with a DataTable expression such as "IsActive=1", so the flag column
                // must exist in the supplied table.
                DataRow[] activeRows = _DataTableToUseOnTheFly.Select(isActiveColumnName + "=1");
                // Clone keeps the schema without rows, so the grid keeps its columns even when no
                // row is active.
                allDataTable = activeRows.Length > 0 ? activeRows.CopyToDataTable() : _DataTableToUseOnTheFly.Clone();
                datagrid._DataSource = allDataTable;
                // The deleted grid is replaced only when inactive rows exist. Otherwise it keeps
                // whatever it showed before.
                if (_DataTableToUseOnTheFly.Select(isActiveColumnName + "=0").Length > 0)
                {
                    datagridDeleted._DataSource = _DataTableToUseOnTheFly.Select(isActiveColumnName + "=0").CopyToDataTable();
                }

                elap.Stop();
                timeoutLabel.Text = "Loaded in: " + elap.ElapsedInSeconds.ToString("0.00") + "S";
                // DefaultView.Count respects the current RowFilter, while Rows.Count is the
                // unfiltered total. Example: "Showing 3 out of 20".
                int shownRows = datagrid._DataSource.DefaultView.Count;
                rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                datagrid.Focus();
                if (selected > datagrid._DataSource.Rows.Count - 1) { selected = datagrid._DataSource.Rows.Count - 1; }
                datagrid._SelectedRow = (selected == -1 ? SelectedRow : selected);
                return;
            }
            // Builds a three-column table (Name, Id, IsActive) from the items. The list
            // constructor sets isActiveColumnName to "IsActive", which matches the column filtered
            // below.
            if (browserablesData != null)
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Id", typeof(int));
                dt.Columns.Add("IsActive", typeof(bool));
                foreach (IBrowserable item in browserablesData)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = item.Name;
                    dr["Id"] = item.Id;
                    dr["IsActive"] = item.IsActive;
                    dt.Rows.Add(dr);
                }
                allDataTable = dt;
                DataRow[] isActive = dt.Select(isActiveColumnName + "=1");
                if (isActive.Length > 0)
                {
                    datagrid._DataSource = isActive.CopyToDataTable();
                }
                else
                {
                    // With no active items, the current source is emptied in place, which keeps
                    // its columns for the grid.
                    datagrid._DataSource.Clear();
                }
                DataRow[] isDeleted = dt.Select(isActiveColumnName + "=0");
                if (isDeleted.Length > 0)
                {
                    datagridDeleted._DataSource = isDeleted.CopyToDataTable();
                }
                else
                {
                    datagridDeleted._DataSource.Clear();
                }

                elap.Stop();
                timeoutLabel.Text = "Loaded in: " + elap.ElapsedInSeconds.ToString("0.00") + "S";
                int shownRows = datagrid._DataSource.DefaultView.Count;
                rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                datagrid.Focus();
                if (selected > datagrid._DataSource.Rows.Count - 1) { selected = datagrid._DataSource.Rows.Count - 1; }
                datagrid._SelectedRow = (selected == -1 ? SelectedRow : selected);
                return;
            }
            // The Results handler is attached before the query is queued and executed, so it is in
            // place when the result arrives.
            IdeaBulkSql sql = new IdeaBulkSql();
            if (sql.OpenConnection(true))
            {
                sql.Results += (sender1, e1) =>
                {
                    // A failed query leaves both grids with their previous rows.
                    if (!e1.Result.IsSuccessful) { return; }
                    // Grid updates are posted to the control's dispatcher at Loaded priority, and
                    // the remembered selection is captured by the closure.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (isActiveColumnName.Length > 0)
                        {
                            // When a result lacks the flag column, this identifier's cache files
                            // are deleted and the load is retried once.
                            if (!e1.Result.Gets[0].Table.Columns.Contains(isActiveColumnName))
                            {
                                if(Engines.IsRunningInIde) { MessageBox.Show("IsRunningInIde MSG: Caught the IsActive column not found error"); }
                                // Only the .cache file's existence is checked before both the
                                // .cache and .date files are removed.
                                if (File.Exists(IdeaSettings.CacheFolder + "\\" + identifier + ".cache"))
                                {
                                    File.Delete(IdeaSettings.CacheFolder + "\\" + identifier + ".cache");
                                    File.Delete(IdeaSettings.CacheFolder + "\\" + identifier + ".date");
                                }
                                // loadDataTried is never reset, so at most one retry happens over
                                // the browser's lifetime.
                                if(!loadDataTried) { LoadData(false); }
                                loadDataTried = true;
                                return;
                            }
                            // A non-empty result is split by the flag: value 1 goes to the active
                            // grid and value 0 to the deleted grid. An empty side resets its grid.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                if (e1.Result.Gets[0].Table.Select(isActiveColumnName + " = 1 ").Count() > 0)
                                {
                                    allDataTable = e1.Result.Gets[0].Table.Select(isActiveColumnName + " = 1 ").CopyToDataTable();
                                    datagrid._DataSource = allDataTable;
                                }
                                else { datagrid._ResetDataValues(); }
                                if (isActiveColumnName.Length > 0)
                                {
                                    if (e1.Result.Gets[0].Table.Select(isActiveColumnName + " = 0 ").Count() > 0)
                                    {
                                        DataTable deletedTable = e1.Result.Gets[0].Table.Select(isActiveColumnName + " = 0 ").CopyToDataTable();
                                        // Auto sizing is turned on before the source is assigned
                                        // so that columns fit the deleted rows.
                                        datagridDeleted._AutoColumnSize = true;
                                        datagridDeleted._DataSource = deletedTable;
                                    }
                                    else { datagridDeleted._ResetDataValues(); }
                                }
                            }
                            else
                            {
                                // An empty result still leaves its schema in allDataTable, while
                                // both grids are reset.
                                allDataTable = e1.Result.Gets[0].Table;
                                datagrid._ResetDataValues();
                                datagridDeleted._ResetDataValues();
                            }
                        }
                        else
                        {
                            // Without a flag column, the whole result goes to the active grid
                            // unfiltered.
                            allDataTable = e1.Result.Gets[0].Table;
                            datagrid._DataSource = allDataTable;
                        }
                        elap.Stop();
                        timeoutLabel.Text = "Loaded in: " + elap.ElapsedInSeconds.ToString("0.00") + "S";
                        int shownRows = datagrid._DataSource.DefaultView.Count;
                        rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                        datagrid.Focus();
                        if (selected > datagrid._DataSource.Rows.Count - 1) { selected = datagrid._DataSource.Rows.Count - 1; }
                        datagrid._SelectedRow = (selected == -1 ? SelectedRow : selected);
                    }), System.Windows.Threading.DispatcherPriority.Loaded);
                };
                // The flag column is appended after the selected columns, qualified by
                // browserDataTableName when one is set. Example: columns [Name,ID], flag
                // "IsActive", table "Items", no where clause, otherSQL "Order by Name" gives
                // "Select Name,ID, Items.IsActive from Items Order by Name".
                sql.Get("Select " + string.Join(",", selectedColumns) + (isActiveColumnName.Length > 0 ? ", " + 
                    (browserDataTableName.Length > 0 ? browserDataTableName + "." : "") + isActiveColumnName : "") +
                    " from " + tableName + (whereClause.Length > 0 ? " Where " + whereClause : "") + " " + otherSQL
                    ,identifier, barracudaTablesExcludedFromCache, barracudaOrderByClauseAfterUpdate, RebuildCache);
                // Runs the queued Get. The Results handler above fires when it completes.
                sql.Execute("", "", false, true);
            }
            else
            {
                // With no connection and no cache file for this identifier, the browser closes its
                // host by raising the exit button's click.
                if (!File.Exists(IdeaSettings.CacheFolder + "\\" + identifier + ".cache"))
                {
                    elap.Stop();
                    exitButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return;
                }
                // Reads the cache on the dispatcher. The deleted rows come from a separate cache
                // entry named "<identifier>DeletedOps".
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    bool isSuccessful;
                    allDataTable = IdeaBuf.GetDataTableFromCache(identifier, out isSuccessful);
                    datagrid._AutoColumnSize = true;
                    datagrid._DataSource = allDataTable;
                    datagrid._SelectedRow = 0;
                    if (isActiveColumnName.Length > 0)
                    {
                        DataTable deletedTable = IdeaBuf.GetDataTableFromCache(identifier + "DeletedOps", out isSuccessful);
                        datagridDeleted._AutoColumnSize = true;
                        datagridDeleted._DataSource = deletedTable;
                        datagridDeleted._SelectedRow = 0;
                    }
                    elap.Stop();
                    timeoutLabel.Text = "Loaded from cache in: " + elap.ElapsedInSeconds.ToString("0.00") + "S";
                    int shownRows = datagrid._DataSource.DefaultView.Count;
                    rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                }));

            }
        }

                /// <summary>
                /// Builds a LIKE filter from the text in searchLabel for the grid of the selected
                /// tab. When the text would leave no match, the last character is dropped. Example:
                /// rows "Apple" and "Apricot"; typing "Apx" matches nothing, so the label returns
                /// to "Ap" and both rows show.
                /// </summary>
                private void searchDataGrid(string ColumnName)
        {
            IdeaGrid selDatagrid;
            if(tab2.IsSelected)
            {
                selDatagrid = datagridDeleted;
            }
            else
            {
                selDatagrid = datagrid;
            }
            
            // Empty search text clears the filter and shows every row.
            if (searchLabel.Content.ToString().Length == 0)
            {
                selDatagrid._DataSource.DefaultView.RowFilter = string.Empty;
                int shownRows = selDatagrid._DataSource.DefaultView.Count;
                rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                selDatagrid._SelectedRow = 0;
                return;
            }
            // With no rows to search, the character just typed is removed at once. The check above
            // guarantees the text is not empty here.
            if (selDatagrid._DataSource.DefaultView.Table.Rows.Count == 0) { searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1); return; }
            // Characters [ ] { } ( ) \ + * $ . | ? ^ are rejected. Since this runs after each
            // keystroke, removing the last character undoes the offending one.
            if (Engines.IsRegexMatchExists(searchLabel.Content.ToString(), "[\\[\\]\\{\\}\\(\\)\\\\\\+\\*\\$\\.\\|\\?\\^]+")) { searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1); return; }
            try
            {
                // Single quotes are doubled for the filter literal, so O'Neil becomes 'O''Neil'.
                selDatagrid._DataSource.DefaultView.RowFilter = ColumnName + " like '%" + searchLabel.Content.ToString().Replace("'", "''") + "%'";
                int shownRows = selDatagrid._DataSource.DefaultView.Count;
                rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                // When the new text matches nothing, one character is removed and the shorter
                // filter is applied again.
                if (selDatagrid._DataSource.DefaultView.Count == 0)
                {
                    searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1);
                    selDatagrid._DataSource.DefaultView.RowFilter = ColumnName + " like '%" + searchLabel.Content.ToString().Replace("'", "''") + "%'";
                    shownRows = selDatagrid._DataSource.DefaultView.Count;
                    rowsCount.Text = "Showing " + shownRows.ToString() + " out of " + datagrid._DataSource.Rows.Count.ToString();
                }
                selDatagrid._SelectedRow = 0;
            }
            catch (Exception ex)
            {
                // Reports filter errors, for example a search column that is missing from the
                // table.
                MessageBox.Show("Error in IdeaBrowser.searchDatagrid: \n" + ex.Message);
            }
        }

        /// <summary>
        /// The table LoadData last assigned as the full or active data set.
        /// </summary>
        private DataTable allDataTable;
        /// <summary>
        /// Backing field for SelectedRow. The add and edit handlers store the current row here.
        /// </summary>
        private int selectedRow;
        /// <summary>
        /// Marks that the missing-flag-column retry in LoadData has already run.
        /// </summary>
        private bool loadDataTried;
        /// <summary>
        /// First custom button added for this browser. Return clicks it.
        /// </summary>
        private Button firstDefaultButton;
        /// <summary>
        /// The key and text handlers attach to parentWindow, which is read once here, so this
        /// relies on the control already sitting in a window and having a parent.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var parentWindow = Window.GetWindow(this);
            searchLabel = this.GetTemplateChild("searchLabel") as Label;
            searchCaption = this.GetTemplateChild("SearchCaption") as Label;
            datagrid = this.GetTemplateChild("datagrid") as IdeaGrid;
            tabcontrol = this.GetTemplateChild("tabcontrol") as TabControlBottom;
            timeoutLabel = this.GetTemplateChild("TimeoutLabel") as TextBlock;
            rowsCount = this.GetTemplateChild("RowsCount") as TextBlock;
            datagridDeleted = this.GetTemplateChild("datagridDeleted") as IdeaGrid;
            tab2 = this.GetTemplateChild("tab2") as TabItemBottom;
            stackAddButton = this.GetTemplateChild("stackButton") as StackPanel;

            // Swaps the delete button's caption between Delete and UnDelete when the tab changes.
            tabcontrol.SelectionChanged += new SelectionChangedEventHandler(Tabcontrol_SelectionChanged);
            addButton = this.GetTemplateChild("addButton") as Button;
            editButton = this.GetTemplateChild("editButton") as Button;
            deleteButton = this.GetTemplateChild("deleteButton") as Button;
            exitButton = this.GetTemplateChild("exitButton") as Button;

            if (addButton != null)
            {
                // Does nothing once the control is detached from any window. After the dialog
                // closes, data is reloaded without rebuilding columns, the search is reapplied and
                // the row is reselected.
                addButton.Click += (senderAdd, eAdd) =>
                {
                    if (Window.GetWindow(this) == null) { return; }
                    // This local shadows the SelectedRow property and holds the row to restore
                    // after the reload.
                    int SelectedRow = datagrid._SelectedRow;
                    if (addEditWindow.Length > 0)
                    {
                        // Loads "<addEditWindow>.xaml" and hands it this browser through
                        // IBrowserDataWindow. ShowDialog blocks until the window closes, so the
                        // reload sees any saved changes.
                        IdeaWindow win = (IdeaWindow)Application.LoadComponent(new Uri(addEditWindow + ".xaml", UriKind.Relative));
                        ((win as IBrowserDataWindow)._BrowserRef) = this;
                        win.ShowDialog();
                        _Load(false, true);
                        searchDataGrid(searchColumnName);
                        datagrid._SelectedRow = SelectedRow;
                    }
                    else
                    {
                        // Without a custom window, an IdeaBrowserData form is built from the
                        // stored xaml and code strings. A null UI aborts the add.
                        if (browserDataXaml.Length == 0)
                        {
                            MessageBox.Show("browserDataXaml was not set");
                            return;
                        }
                        IdeaBrowserData browserData = new IdeaBrowserData(identifier, browserDataTableName, browserDataXaml, browserDataCode);
                        if (browserData.UI == null) { return; }
                        // Fixed width from browserDataWidth, height fitted to the content, owned
                        // by the main window, with a translated title.
                        IdeaWindow window = new IdeaWindow()
                        {
                            Content = browserData.UI,
                            ShowInTaskbar = false,
                            Width = browserDataWidth,
                            _Resizable = false,
                            SizeToContent = SizeToContent.Height,
                            Title = TranslateExtension.Translate(title),
                            Owner = Application.Current.MainWindow
                        };
                        window.ShowDialog();
                        selectedRow = datagrid._SelectedRow;
                        _Load(false, true);
                        searchDataGrid(searchColumnName);
                        datagrid._SelectedRow = SelectedRow;
                    }
                };
            }

            if (editButton != null)
            {
                // The ID is read from the idIndex cell of the current tab's grid. An empty grid or
                // an unparsable ID leaves the handler without action.
                editButton.Click += (senderEdit, eEdit) =>
                {
                    if (Window.GetWindow(this) == null) { return; }
                    int SelectedRow = datagrid._SelectedRow;
                    int id;
                    if (tab2.IsSelected)
                    {
                        if (datagridDeleted._Rows == 0) { return; }
                        if (!Int32.TryParse(datagridDeleted._GetCellValue(datagridDeleted._SelectedRow, idIndex), out id)) { id = -1; }
                    }
                    else
                    {
                        if (datagrid._Rows == 0) { return; }
                        if (!Int32.TryParse(datagrid._GetCellValue(datagrid._SelectedRow, idIndex), out id)) { id = -1; }
                    }
                    if (id == -1) { return; }
                    if (addEditWindow.Length > 0)
                    {
                        IdeaWindow win = (IdeaWindow)Application.LoadComponent(new Uri(addEditWindow + ".xaml", UriKind.Relative));
                        // The loaded window must implement IBrowserDataWindow. _Id and _BrowserRef
                        // are set before its _Load, and a false result closes the window without
                        // showing it.
                        if ((typeof(IBrowserDataWindow)).IsAssignableFrom(win.GetType()) == false) 
                        { MessageBox.Show("Programmer NOTE: AddEdit BrowserData Windows doesn't implement IBrowser"); return; }
                        (win as IBrowserDataWindow)._Id = id;
                        ((win as IBrowserDataWindow)._BrowserRef) = this;
                        if((win as IBrowserDataWindow)._Load() == false) { win.Close(); win = null; return; }
                        win.ShowDialog();
                        selectedRow = datagrid._SelectedRow;
                        _Load(false, true);
                        searchDataGrid(searchColumnName);
                        datagrid._SelectedRow = SelectedRow;
                    }
                    else
                    {
                        if (browserDataXaml.Length == 0)
                        {
                            MessageBox.Show("browserDataXaml was not set");
                            return;
                        }
                        IdeaBrowserData browserData = new IdeaBrowserData(identifier, browserDataTableName, browserDataXaml, browserDataCode);
                        if (browserData.UI == null) { return; }
                        // The form receives the ID of the record to edit before it is shown.
                        browserData._ID = id;
                        IdeaWindow window = new IdeaWindow()
                        {
                            Content = browserData.UI,
                            ShowInTaskbar = false,
                            Width = browserDataWidth,
                            _Resizable = false,
                            SizeToContent = SizeToContent.Height,
                            Title = TranslateExtension.Translate(title),
                            Owner = Application.Current.MainWindow
                        };
                        window.ShowDialog();
                        _Load(false, true);
                        searchDataGrid(searchColumnName);
                        datagrid._SelectedRow = SelectedRow;
                        datagrid.Focus();
                    }
                };
            }
            if (deleteButton != null)
            {
                // On the deleted tab this restores the row, and on the active tab it deletes it.
                // In an MDI host, the child is brought to the front first.
                deleteButton.Click += (senderDelete, eDelete) =>
                {
                    if (Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent))
                    {
                        (this.Parent as IdeaMdiChild).BringToFront(true);
                    }
                    int selectedID;
                    if (tab2.IsSelected)
                    {
                        if (datagridDeleted._Rows == 0) { return; }
                        // A selection past the last row is clamped to the last row, and the click
                        // ends there. Example: row 5 of 5 rows becomes row 4.
                        if (datagridDeleted._SelectedRow > datagridDeleted._DataSource.Rows.Count - 1) { datagridDeleted._SelectedRow = datagridDeleted._DataSource.Rows.Count - 1; return; }
                        if (!Int32.TryParse(datagridDeleted._GetCellValue(datagridDeleted._SelectedRow, idIndex), out selectedID)) { selectedID = -1; }
                        // Restoring sets the flag back to 1 and raises ItemDeleted with true for
                        // list-backed browsers.
                        if (msg.Confirm(TranslateExtension.Translate("UndeleteConfirm"), false))
                        {
                            IdeaBulkSql sql = new IdeaBulkSql(true);
                            if (sql.OpenConnection())
                            {
                                sql.Exec("Update " + browserDataTableName + " Set " + isActiveColumnName + "=1 Where ID=" + selectedID.ToString(), "", "");
                                sql.Results += (s2, e2) =>
                                {
                                    if (!e2.Result.IsSuccessful) { return; }
                                    if (browserablesData != null)
                                    {
                                        ItemDeleted?.Invoke(identifier, selectedID, true);
                                    }
                                    // The reload is posted to the dispatcher and does not rebuild
                                    // the cache.
                                    Dispatcher.BeginInvoke(new Action(() => { _Load(false , true); }));
                                };
                                sql.Execute();
                            }
                            else
                            {
                                msg.MessageBox(TranslateExtension.Translate("ConnectionFailed"), (int)MessageTypes.ErrorOK); return;
                            }
                        }
                    }
                    else
                    {
                        // Active tab: the user must confirm, and an ID that could not be parsed
                        // stops the delete.
                        if (datagrid._Rows == 0) { return; }
                        if (datagrid._SelectedRow > datagrid._DataSource.Rows.Count - 1) { datagrid._SelectedRow = datagrid._DataSource.Rows.Count - 1; return; }
                        if (!Int32.TryParse(datagrid._GetCellValue(datagrid._SelectedRow, idIndex), out selectedID)) { selectedID = -1; }
                        if (selectedID == -1) { return; }
                        if (!msg.Confirm(TranslateExtension.Translate("deleteSelected"), false)) { return; }

                        IdeaBulkSql sql = new IdeaBulkSql(true);
                        if (sql.OpenConnection())
                        {
                            // Counts the check queries queued from notToDeleteWhen.
                            int count = 0;
                            if (notToDeleteWhen != null)
                            {
                                foreach (string item in notToDeleteWhen)
                                {
                                    if (item.Length > 0)
                                    {
                                        count++;
                                        // The selected ID is appended to each prefix. For example,
                                        // an entry ending "Where ParentID=" with ID 42 gives
                                        // "...Where ParentID=42".
                                        sql.Get(item + selectedID.ToString());
                                    }
                                }
                            }
                            // With checks queued, WhenOneOrMoreSuccessThen receives the update
                            // that sets the flag to 0. WhenAllFailedThen receives the delete of
                            // the main row and of each extra row.
                            if (count > 0)
                            {
                                sql.WhenOneOrMoreSuccessThen("Update " + browserDataTableName + " Set " + isActiveColumnName + "=0 Where ID=" + selectedID.ToString());
                                sql.WhenAllFailedThen("Delete from " + browserDataTableName + " Where ID=" + selectedID.ToString());
                                foreach (string item in extraRowsFromOtherTablesToBeDeleted)
                                {
                                    sql.WhenAllFailedThen(item + selectedID);
                                }
                            }
                            else
                            {
                                // Without checks, the main row and every extra row are deleted
                                // directly.
                                sql.Exec("Delete from " + browserDataTableName + " Where ID=" + selectedID.ToString(), "", "");
                                foreach (string item in extraRowsFromOtherTablesToBeDeleted)
                                {
                                    sql.Exec(item + selectedID, "", "");
                                }
                            }
                            sql.Results += (s3, e3) =>
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // An unsuccessful bulk run raises no event and causes no
                                    // reload.
                                    if (!e3.Result.IsSuccessful) { return; }
                                    if (browserablesData != null)
                                    {
                                        bool AllFailed = false;
                                        // AllFailed is reported as null, meaning the row was
                                        // removed. Any other outcome is reported as false.
                                        if (e3.Result.WhenAllComplete.BulkCompleteResult == WhenBulkCompleteResultEnum.AllFailed)
                                        {
                                            AllFailed = true;
                                        }
                                        if (AllFailed)
                                        {
                                            ItemDeleted?.Invoke(identifier, selectedID, null);
                                        }
                                        else
                                        {
                                            ItemDeleted?.Invoke(identifier, selectedID, false);
                                        }
                                    }
                                    // Reloads with RebuildCache true.
                                    _Load(false, true, true);
                                }));
                            };

                            sql.Execute();
                        }
                        else
                        {
                            msg.MessageBox(TranslateExtension.Translate("ConnectionFailed"), (int)MessageTypes.ErrorOK); return;
                        }
                    }
                };
            }

            if (exitButton != null)
            {
                // Closes the host according to the window's immediate base type: an IdeaWindow
                // subclass, an IdeaMdiParent (which closes the MDI child), or a plain Window
                // subclass. Any other base type only shows a message.
                exitButton.Click += (senderExit, eExit) =>
                {
                    if (Window.GetWindow(this).GetType().BaseType == typeof(IdeaWindow))
                    {
                        (Window.GetWindow(this) as IdeaWindow).Close();
                        return;
                    }
                    if (Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent))
                    {
                        (this.Parent as IdeaMdiChild).Close();
                        return;
                    }
                    if (Window.GetWindow(this).GetType().BaseType == typeof(Window))
                    {
                        Window.GetWindow(this).Close();
                        return;
                    }
                    MessageBox.Show("Parent window type is undefined");
                };
            }
            // Without a flag column, there are no deleted rows to show.
            if(isActiveColumnName.Length == 0)
            {
                tab2.Visibility = Visibility.Collapsed;
            }

            // Attached to the window's PreviewKeyDown, so keys reach the browser before the
            // focused grid handles them.
            KeyEventHandler KeyDownEventHandle = null;
            // In an MDI host, keys act only while this child is the front child, and the handler
            // is removed when the child closes.
            if(this.Parent.GetType() == typeof(IdeaMdiChild))
            {
                var parentChild1 = (IdeaMdiChild)this.Parent;
                KeyDownEventHandle = (s0, e0) =>
                    {
                        if ((parentWindow as IdeaMdiParent)._FrontChild != parentChild1) { return; }
                        switch (e0.Key)
                        {
                            // Delete clears the search text and the filter.
                            case Key.Delete:
                                searchLabel.Content = "";
                                searchDataGrid(searchColumnName);
                                break;
                            // Insert or F3 adds. Handled stops the key from going further.
                            case Key.Insert:
                            case Key.F3:
                                addButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                e0.Handled = true;
                                break;
                            case Key.F2:
                            case Key.F4:
                                editButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                e0.Handled = true;
                                break;
                            // Backspace removes one character and refilters. The text input
                            // handler ignores the backspace character.
                            case Key.Back:
                                if (searchLabel.Content.ToString().Length > 0)
                                    searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1);
                                searchDataGrid(searchColumnName);
                                break;
                            // Return clicks the first custom button when one exists.
                            case Key.Return:
                                if (firstDefaultButton != null)
                                {
                                    firstDefaultButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                }
                                e0.Handled = true;
                                break;
                            // F6 cycles the search column. Example: ["Name","Code"] with "Code"
                            // active gives index 2, which wraps to 0 and selects "Name". The
                            // caption uses the matching header caption, so the column must appear
                            // in headerCaptions.
                            case Key.F6:
                                int indexOfCol = searchColumnList.IndexOf(searchColumnName) + 1;
                                if (indexOfCol >= searchColumnList.Count) { indexOfCol = 0; }
                                searchLabel.Content = "";
                                searchColumnName = searchColumnList[indexOfCol];
                                searchDataGrid(searchColumnName);
                                indexOfCol = headerCaptions.IndexOf(searchColumnName);
                                if (indexOfCol == -1)
                                {
                                    msg.MessageBox(searchColumnName + "was not found in the ColumnsTitlesList");
                                    break;
                                }
                                string headerCaption = TranslateExtension.Translate(headerCaptions[indexOfCol]);

                                searchCaption.Content = string.Format(TranslateExtension.Translate("searchCaption"), headerCaption);
                                break;
                        }
                    };
                parentWindow.PreviewKeyDown += KeyDownEventHandle;
                parentChild1.Closing += (s9, e9) =>
                {
                    if(KeyDownEventHandle != null)
                    parentWindow.PreviewKeyDown -= KeyDownEventHandle;
                };
            }
            else
            {
                // Outside MDI, the same keys work except F6, and add and edit keys do not mark the
                // event handled.
                KeyDownEventHandle = (s0, e0) =>
                    {
                        switch (e0.Key)
                        {
                            case Key.Delete:
                                searchLabel.Content = "";
                                searchDataGrid(searchColumnName);
                                break;
                            case Key.Insert:
                            case Key.F3:
                                addButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                break;
                            case Key.F2:
                            case Key.F4:
                                editButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                break;
                            case Key.Back:
                                if (searchLabel.Content.ToString().Length > 0)
                                    searchLabel.Content = searchLabel.Content.ToString().Substring(0, searchLabel.Content.ToString().Length - 1);
                                searchDataGrid(searchColumnName);
                                break;
                            case Key.Return:
                                if (firstDefaultButton != null) { firstDefaultButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }
                                e0.Handled = true;
                                break;
                        }
                    }
                ;
                parentWindow.PreviewKeyDown += KeyDownEventHandle;
                // Detaches the key handler when the window closes.
                parentWindow.Closing += (s6, e6) =>
                {
                    if (KeyDownEventHandle != null)
                    {
                        parentWindow.PreviewKeyDown -= KeyDownEventHandle;
                    }
                };
            }
            // Typed characters are appended to the search text and filtered at once. "*".Contains
            // also returns true for empty text, so both "*" and "" are ignored.
            if(this.Parent.GetType() == typeof(IdeaMdiChild))
            {
                var parentChild = (IdeaMdiChild)this.Parent;
                parentWindow.PreviewTextInput += (s1, e1) =>
                    {
                        if ("*".Contains(e1.Text)) return;
                        // Input goes only to the MDI child that is in front.
                        if ((parentWindow as IdeaMdiParent)._FrontChild != parentChild) { return; }
                        // The backspace character is skipped because the Back key handler already
                        // trims the text.
                        if (e1.Text != "\x08")
                        {
                            searchLabel.Content += e1.Text;
                            searchDataGrid(searchColumnName);
                        }
                    };
            }
            else
            {
                parentWindow.PreviewTextInput += (s1, e1) =>
                    {
                        if ("*".Contains(e1.Text)) return;
                        if (e1.Text != "\x08")
                        {
                            searchLabel.Content += e1.Text;
                            searchDataGrid(searchColumnName);
                        }
                    };
            }

            // Custom buttons registered for this identifier, matched case-insensitively and added
            // in tarteeb order.
            foreach (var item in IdeaBrowserButtons.BrowserButtonsArray.Values.Where(p => p.BrowserID.ToLower() == identifier.ToLower()).OrderBy(p=>p.tarteeb))
            {
                // A button still attached elsewhere loses its click handlers and is detached from
                // its StackPanel, so it can be reused here with a new handler.
                if (item.Button.Parent != null)
                {
                    Engines.RemoveRoutedEventHandlers(item.Button, Button.ClickEvent);
                    (item.Button.Parent as StackPanel).Children.Remove(item.Button);
                }
                if (item.Button.Parent == null)
                {
                    
                    // Passes the DataRow behind the selected row of the current tab's grid as the
                    // only argument. Nothing happens when the grid has no items.
                    item.Button.Click += ( s2,  e2) =>
                        {
                            IdeaGrid dtg;
                            if (tab2.IsSelected)
                            {
                                dtg = datagridDeleted;
                            }
                            else
                            {
                                dtg = datagrid;
                            }
                            if (dtg.Items.Count > 0)
                                item.Method?.Invoke(null, new object[] { (dtg.Items[dtg._SelectedRow] as DataRowView).Row });
                        }
                    ;
                }
                if(firstDefaultButton == null)
                {
                    firstDefaultButton = item.Button;
                }
                stackAddButton.Children.Add(item.Button);
            }


            // Builds columns on Loaded. Only list-backed browsers also load data here. Sorting and
            // auto sizing are then enabled on both grids.
            this.Loaded += ( s2,  e2) =>
                {
                    if (datagrid != null)
                    {
                        if (browserablesData == null)
                        {
                            _Load(true, false);
                        }
                        else
                        {
                            _Load(true);
                        }

                        datagrid._AllowSorting = true;
                        datagrid._AutoColumnSize = true;
                        datagridDeleted._AllowSorting = true;
                        datagridDeleted._AutoColumnSize = true;
                        datagrid._SelectedRow = 0;
                    }
                };

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Auto-sizes the grid that becomes visible and sets the delete button's caption for its
        /// mode.
        /// </summary>
        private void Tabcontrol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(tab2.IsSelected)
            {
                datagridDeleted._AutoColumnSize = true;
                deleteButton.Content = TranslateExtension.Translate("UnDelete");
            }
            else
            {
                datagrid._AutoColumnSize = true;
                deleteButton.Content = TranslateExtension.Translate("Delete");
            }
        }


    }
}
