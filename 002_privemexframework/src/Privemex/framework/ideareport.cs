/*
 * Loads tabular report data and shows it in a ReportWindow placed on the main MDI canvas. The
 * three ShowReport overloads each take data from a different source: a server function whose
 * delimited reply carries a serialized table, a ready DataTable, or an SQL query. The query runs
 * either through a bulk connection or against a SQLite file. The loading overloads do their work
 * inside a please-wait dialog and report problems through IdeaMessage boxes, while every path
 * builds the window through the application dispatcher. Before display, a table can pass through
 * SwithValues, which replaces integer codes in one column with translated text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Privemex.Framework
{
    public class IdeaReport
    {
        /// <summary>
        /// Shared message helper used by the query-based overload; the server-function overload
        /// declares a local instance that shadows it.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        


        public IdeaReport()
        {
        }
        /// <summary>
        /// Holds the most recently created report window; each ShowReport call replaces it with a
        /// new instance.
        /// </summary>
        public ReportWindow reportWindow;

        /// <summary>
        /// Returns a copy of table in which column ColumnIndex becomes a string column, and each
        /// cell holding a positive integer that is a key of Values is replaced by that entry's
        /// translated text. The type is changed on the empty clone first, because a DataColumn's
        /// DataType can only be changed before the table holds rows. Rows are imported one at a
        /// time, so result.Rows[i] lines up with table.Rows[i].
        /// </summary>
        private DataTable SwithValues(DataTable table, int ColumnIndex, Dictionary<int, string> Values)
        {
            DataTable result = table.Clone();

            result.Columns[ColumnIndex].DataType = typeof(String);
            if (table.Columns.Count >= ColumnIndex)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow dr = table.Rows[i];
                    result.ImportRow(dr);
                    int intValue;
                    // Empty or non-numeric cells parse to 0 and are left as imported. Example: a
                    // cell "3" with Values {3: "paid"} becomes "paid".Translate(), while "0", "-2"
                    // or "abc" stay unchanged.
                    int.TryParse(dr[ColumnIndex].ToString(), out intValue);

                    if (intValue > 0)//handle column type is numric
                    {
                        if (Values.ContainsKey(intValue))
                             result.Rows[i][ColumnIndex] = Values[intValue].Translate();
                    }
                }
            }

            return result;
            
        }

        /// <summary>
        /// Runs a named server function, parses its reply into a DataTable and hands that table to
        /// the DataTable overload. The timeout is given in seconds and passed on in milliseconds,
        /// so 60 becomes 60000. If the connection cannot be opened, nothing is shown.
        /// </summary>
        public void ShowReport(string serverFunctionName, string reportTitle, List<string> headerCaptions, List<string> serverFunctionArgs = null, int serverFunctionTimeoutInSeconds = 60, string reportSubTitle = "", bool AutoSize = true, int SwitchValuesColumnIndex = 0, Dictionary<int,string> SwitchValuesDictionary = null,bool IsRightToLeft=false)
        {
            IdeaMessage msg = new IdeaMessage();
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                DataTable dt = null;
                string errorMsg = "";
                // The worker reports back only through the captured dt and errorMsg, and both are
                // inspected once PleasewaitShow returns.
                msg.PleasewaitShow((r) =>
                {
                    // The reply is split on a separator made of the \x0001 control character
                    // followed by '|'. The third field is either the marker "error", with the
                    // message in the fourth, or the serialized table.
                    string[] resultRecord = bulk.ExecuteServerFunction(serverFunctionName, false, serverFunctionArgs, serverFunctionTimeoutInSeconds * 1000).Split(new string[] { "\x0001" + "|" }, StringSplitOptions.None);
                    if (resultRecord.Length >= 3)
                    {
                        if (resultRecord[2] == "error")
                        {
                            errorMsg = resultRecord[3];
                            return;
                        }
                        else
                        {
                            bool isSuccessful;
                            dt = IdeaBuf.GetDataTable(resultRecord[2], out isSuccessful);
                            if (!isSuccessful)
                            {
                                errorMsg = "errorParsingDatatable";
                                return;
                            }
                            if (dt.Rows.Count == 0)
                            {
                                errorMsg = "noRecords".Translate();
                                return;
                            }
                        }
                    }
                }, (r) => { },null, "prepare".Translate() + " " + reportTitle.Translate());

                // An error message takes priority. A null dt with no message means the reply had
                // fewer than three fields.
                if (errorMsg.Length > 0)
                {
                    msg.MessageBox(errorMsg);
                    return;
                }

                if (dt == null)
                {
                    msg.MessageBox("noRecords".Translate());
                    return;
                }
                ShowReport(headerCaptions, dt, reportTitle.Translate(), reportSubTitle, AutoSize, SwitchValuesColumnIndex, SwitchValuesDictionary, IsRightToLeft);
            }
        }
        /// <summary>
        /// Builds and shows the report window on the dispatcher thread, since ReportWindow and the
        /// main canvas are WPF objects. Substitution runs only when a dictionary is given, and
        /// right-to-left applies to both the main grid and the totals grid. The main window must be
        /// an IdeaMdiParent for the cast to succeed.
        /// </summary>
        public void ShowReport(List<string> HeaderCaptions, DataTable dataTable, string reportTitle, string reportSubTitle = "", bool AutoSize = true, int SwitchValuesColumnIndex = 0, Dictionary<int,string> SwitchValuesDictionary = null,bool IsRightToLeft = false)
        {
            Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
            {
                reportWindow = new ReportWindow();
                if (SwitchValuesDictionary != null)
                {
                    dataTable = SwithValues(dataTable, SwitchValuesColumnIndex, SwitchValuesDictionary);
                }
                reportWindow.DataTable = dataTable;
                reportWindow.HeaderCaptions = HeaderCaptions;
                reportWindow.HeaderTitle = reportTitle;
                reportWindow.SubHeaderTitle = reportSubTitle;
                reportWindow.AutoSize = AutoSize;
                if (IsRightToLeft)
                {
                    reportWindow.ReportDataGrid.FlowDirection = FlowDirection.RightToLeft;
                    reportWindow.totalDG.FlowDirection = FlowDirection.RightToLeft;
                }
                ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(reportWindow);
                
            },System.Windows.Threading.DispatcherPriority.Normal);
        }
 
        /// <summary>
        /// Runs sqlQuery and shows the result. With the Barracuda type, the query goes through a
        /// bulk connection and the method returns before the SQLite code is reached. Any other type
        /// opens the SQLite file at DataBasePath with an empty password. In both paths
        /// PleaseWaitUpdate is called with rising step numbers, and a false return abandons the
        /// remaining steps.
        /// </summary>
        public void ShowReport(List<string> HeaderCaptions, string sqlQuery, string reportTitle, string reportSubTitle = "", bool AutoSize = true, int SwitchValuesColumnIndex = 0, Dictionary<int,string> SwitchValuesDictionary = null, string SubAccountCloudLogin = "", bool IsRightToLeft = false, DatabaseTypesEnum DatabaseType = DatabaseTypesEnum.Barracuda, string DataBasePath = "")
        {
            if (DatabaseType == DatabaseTypesEnum.Barracuda)
            {
                //this will create a bulk connection 
                IdeaBulkSql bulk = new IdeaBulkSql(true, true);
                // Set inside the worker and read in the completion callback, which then shows the
                // load error on the dispatcher.
                bool connectionFailed = false;
                msg.PleasewaitShow((w) =>
                {
                    if (bulk.OpenConnection())
                    {
                        w.PleaseWaitUpdate(1);
                        // Get queues the query, and the Results handler is attached before Execute
                        // so that it is in place when results are raised.
                        bulk.Get(sqlQuery);
                        bulk.Results += (s, e) =>
                        {
                           
                            // A failed result, or one with no result sets, ends here after
                            // LastErrorMessage is shown. Only the first result set is used to
                            // build the report.
                            if (!e.Result.IsSuccessful || e.Result.Gets.Count == 0)
                            {
                                Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                                {
                                    msg.MessageBox("Error in IdeaReport.ShowReport():" + e.Result.LastErrorMessage);
                                }, System.Windows.Threading.DispatcherPriority.Normal);
                                return;
                            }
                            // The window is built through BeginInvoke on the dispatcher because
                            // the Results handler may run off the UI thread.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var res = e.Result.Gets[0];
                                if (!w.PleaseWaitUpdate(3))
                                { return; }
                                // An empty first result set shows the translated no-records
                                // message instead of an empty window.
                                if (res.Table.Rows.Count == 0)
                                {
                                    msg.MessageBox("noRecords".Translate());
                                    return;
                                }
                                reportWindow = new ReportWindow();
                                if (SwitchValuesDictionary != null)
                                {
                                    res.Table = SwithValues(res.Table, SwitchValuesColumnIndex, SwitchValuesDictionary);
                                }
                                if (!w.PleaseWaitUpdate(4))
                                { return; }
                                reportWindow.DataTable = res.Table;
                                reportWindow.HeaderCaptions = HeaderCaptions;
                                reportWindow.HeaderTitle = reportTitle;
                                reportWindow.SubHeaderTitle = reportSubTitle;
                                reportWindow.AutoSize = AutoSize;
                                if (IsRightToLeft)
                                {
                                    reportWindow.ReportDataGrid.FlowDirection = FlowDirection.RightToLeft;
                                    reportWindow.totalDG.FlowDirection = FlowDirection.RightToLeft;
                                }
                                if (!w.PleaseWaitUpdate(5))
                                { return; }
                                ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(reportWindow);
                            }), System.Windows.Threading.DispatcherPriority.Normal);
                        };
                       
                        if (!w.PleaseWaitUpdate(2))
                        { return; }
                        
                        // Runs the queued query synchronously under the given sub-account login,
                        // and results arrive through the handler attached above.
                        bulk.Execute(out int affected,out string results, SubAccountCloudLogin: SubAccountCloudLogin,sync:true);

                    }
                    else
                    {
                        connectionFailed = true;
                    }
                }, (w) =>
                {
                    if (connectionFailed)
                    {
                        Engines.InvokeIfRequired(Application.Current.Dispatcher, () =>
                        {
                            msg.MessageBox("errorLoading".Translate());

                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                }, null, "preparingData".Translate(), true);
                return;
            }

            msg.PleasewaitShow((w) =>
            {
                // All SQLite work runs in a dispatcher callback, and the using block disposes the
                // IdeaAdo whether the report is shown or abandoned.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IdeaDataSourceClass fileDataSource = new IdeaDataSourceClass();

                    fileDataSource.DatabaseType = DatabaseTypesEnum.Sqlite;
                        fileDataSource.SqliteDbPath= DataBasePath;
                        fileDataSource.SqlitePassword = "";
                        using (IdeaAdo ado = new IdeaAdo(fileDataSource, out bool isOK,false,false))
                        {
                        // isOK reports whether the database could be opened; when it is false, a
                        // message box is shown and nothing else happens.
                        if (isOK==false)
                        {
                            new IdeaMessage().MessageBox("لم يتم العثور على قاعد البيانات");
                            return;
                        }
                            if (!w.PleaseWaitUpdate(1))
                            { return; }
                            DataTable reportTable = ado.FindDataTable(sqlQuery,false);
                            // Unlike the bulk path, an empty result returns without any message.
                            if (reportTable.Rows.Count == 0)
                            {
                                return;
                            }
                            if (!w.PleaseWaitUpdate(2))
                            { return; }
                            reportWindow = new ReportWindow();
                            if (SwitchValuesDictionary != null)
                            {
                                reportTable = SwithValues(reportTable, SwitchValuesColumnIndex, SwitchValuesDictionary);
                            }
                            if (!w.PleaseWaitUpdate(3))
                            { return; }
                            reportWindow.DataTable = reportTable;
                            reportWindow.HeaderCaptions = HeaderCaptions;
                            reportWindow.HeaderTitle = reportTitle;
                            reportWindow.SubHeaderTitle = reportSubTitle;
                            reportWindow.AutoSize = AutoSize;
                            if (IsRightToLeft)
                            {
                                reportWindow.ReportDataGrid.FlowDirection = FlowDirection.RightToLeft;
                                reportWindow.totalDG.FlowDirection = FlowDirection.RightToLeft;
                            }
                            if (!w.PleaseWaitUpdate(4))
                            { return; }
                            ((IdeaMdiParent)Application.Current.MainWindow)._MainCanvas.Children.Add(reportWindow);

                        }
                }));

            }, (w) =>
            {

            }, null, "preparingData".Translate(), true);
        }
     
    }
}
