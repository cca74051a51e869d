using Privemex.Framework;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public class ApiKeys : IdeaWindow, System.Windows.Markup.IComponentConnector
    {
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaGrid KeysGrid;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button AddButton;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button DeleteButton;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button Close;

        private bool _contentLoaded;

        public DataTable chainBranches { get; set; }

        IdeaMessage msg = new IdeaMessage();

        public ApiKeys()
        {
            InitializeComponent();

            KeysGrid._AddColumn("name", "Name", 100, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            KeysGrid._AddColumn("key", "Key", 0, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            KeysGrid._AddColumn("keyExpiry", "KeyExpiry", 120, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            KeysGrid._AddColumn("branch", "BranchName", 100, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            KeysGrid._AddColumn("service", "ServiceName", 100, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            KeysGrid._AddColumn("id", "ID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);

            this.Loaded += (s, e) =>
            {
                loadKeys();
            };

        }
        internal void Save()
        {
            string result = "";
            for (int i = 0; i < KeysGrid._Rows; i++)
            {
                result += KeysGrid._GetCellValue(i, "ID") + ":-:" + KeysGrid._GetCellValue(i, "Name") + ":-:" + KeysGrid._GetCellValue(i, "Key") + ":-:" + KeysGrid._GetCellValue(i, "KeyExpiry") + ":-:" + KeysGrid._GetCellValue(i, "BranchName") + ":-:" + KeysGrid._GetCellValue(i, "ServiceName") + ":~:";
            }

            IdeaBulkSql upbulk = new IdeaBulkSql(true, true, true, "", null);
            if (upbulk.OpenConnection(false))
            {
                upbulk.Exec("Update SettingsGlobal Set ApiKeys='" + result.Replace("'", "''") + "'", "", "");
                string lastErrorMessage = "";
                msg.PleasewaitShow((PleaseWaitWindow q) =>
                {
                    upbulk.Results += (object s1, ResultsEventArgs e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                    };
                    upbulk.Execute();
                }, delegate (PleaseWaitWindow q)
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                }, null, "", false, false, 100);
            }
        }

        void loadKeys()
        {
            RestClient r = new RestClient("https://" + IdeaSettings.MasterDataSource.BarracudaAddress + ":4430");
            r.Timeout = 3000;
            RestRequest request;

            request = new RestRequest("/api/chainInfo", Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("login", IdeaSettings.CloudUser.Login, ParameterType.HttpHeader);
            IRestResponse response = r.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                return;
            }
            chainBranches = new DataTable();
            chainBranches.Columns.Add("login", typeof(string));
            chainBranches.Columns.Add("allowedCopies", typeof(int));
            chainBranches.Columns.Add("signUpDate", typeof(DateTime));
            chainBranches.Columns.Add("subscriptionEnds", typeof(DateTime));
            chainBranches.Columns.Add("timeZone", typeof(int));
            chainBranches.Columns.Add("customClaims", typeof(string));
            chainBranches.Columns.Add("lastAccessedTime", typeof(DateTime));

            foreach (string resp in response.Content.Split(new string[] { ":~:" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] row = resp.Split(new string[] { ":-:" }, StringSplitOptions.None);
                DataRow newRow = chainBranches.NewRow();
                newRow["login"] = row[0].ToString();
                newRow["allowedCopies"] = row[1].ToInt();
                newRow["signUpDate"] = DateTime.Parse(row[2]);
                newRow["subscriptionEnds"] = DateTime.Parse(row[3]);
                newRow["timeZone"] = row[4].ToInt();
                newRow["customClaims"] = row[5].ToString();

                DateTime last;
                if (DateTime.TryParse(row[6], out last))
                {
                    if (last.Year != 1)
                        newRow["lastAccessedTime"] = last;
                }

                chainBranches.Rows.Add(newRow);
            }

            IdeaBulkSql msbulk = new IdeaBulkSql(true, true, false, "", null);
            if (msbulk.OpenConnection(false))
            {
                msbulk.Get("SELECT ApiKeys From SettingsGlobal Where ID=1", "", null, "", false, "", "", "");

                string lastErrorMessage = "";
                msg.PleasewaitShow((PleaseWaitWindow q) =>
                {
                    msbulk.Results += (object s1, ResultsEventArgs e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            DataTable apiKeyDT = new DataTable();
                            apiKeyDT.Columns.Add("name", typeof(string));
                            apiKeyDT.Columns.Add("key", typeof(string));
                            apiKeyDT.Columns.Add("keyExpiry", typeof(string));
                            apiKeyDT.Columns.Add("serviceName", typeof(string));
                            apiKeyDT.Columns.Add("branchName", typeof(string));
                            apiKeyDT.Columns.Add("id", typeof(int));

                            foreach (string resaponse in e1.Result.Gets[0].Table.Rows[0]["ApiKeys"].ToString().Split(new string[] { ":~:" }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string[] row = resaponse.Split(new string[] { ":-:" }, StringSplitOptions.None);
                                DataRow newRow = apiKeyDT.NewRow();
                                newRow["name"] = row[1].ToString();
                                newRow["key"] = row[2].ToString();
                                newRow["keyExpiry"] = DateTime.Parse(row[3]).ToString("yyyy/MM/dd");
                                newRow["serviceName"] = row[5].ToString();
                                newRow["branchName"] = row[4].ToString();
                                newRow["id"] = row[0].ToInt();

                                apiKeyDT.Rows.Add(newRow);
                            }
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                KeysGrid._DataSource = apiKeyDT;
                            }, DispatcherPriority.Normal);
                        }
                    };
                    msbulk.Execute("", "", false, true, false, null, "", 0, true);
                }, delegate (PleaseWaitWindow q)
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                }, null, "", false, false, 100);
            }

        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var win = new ApiKeyData();
            win.chainBranches = chainBranches;
            win._ref = this;
            win.ShowDialog();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (KeysGrid._Rows == 0 || KeysGrid._SelectedRow < 0)
                return;
            if (!msg.Confirm("deleteSelected".Translate()))
                return;
            KeysGrid._DeleteRow(KeysGrid._SelectedRow);
            Save();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Fly;component/windows/apikeys.xaml", System.UriKind.Relative);


            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {

                case 1:
                    this.KeysGrid = (Privemex.Framework.IdeaGrid)target;
                    return;
                case 2:
                    this.AddButton = (System.Windows.Controls.Button)target;
                    this.AddButton.Click += new System.Windows.RoutedEventHandler(this.AddButton_Click);
                    return;
                case 3:
                    this.DeleteButton = (System.Windows.Controls.Button)target;
                    this.DeleteButton.Click += new System.Windows.RoutedEventHandler(this.DeleteButton_Click);
                    return;
                case 4:
                    this.Close = (System.Windows.Controls.Button)target;
                    this.Close.Click += new System.Windows.RoutedEventHandler(this.Close_Click);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
