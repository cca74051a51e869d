using Privemex.Framework;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public class ApiKeyData : IdeaWindow, System.Windows.Markup.IComponentConnector
    {
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaTextBoxControl Name;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaBranchesCombo BranchesCombo;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaCheckedListBox ClaimsList;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaTextBoxControl KeyExpiry;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button SaveButton;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button ExitButton;

        private bool _contentLoaded;

        public DataTable chainBranches { get; set; }

        public ApiKeys _ref { get; set; }

        public ApiKeyData()
        {
            InitializeComponent();
            this.Loaded += ApiKeyData_Loaded;
            BranchesCombo._OnAfterSelect += BranchesCombo__OnAfterSelect; // the XAML resource has no x:Class, so it cannot name the handler
        }

        private void BranchesCombo__OnAfterSelect()
        {
            showBranchClaims();
        }

        private void ApiKeyData_Loaded(object sender, RoutedEventArgs e)
        {
            showBranchClaims();
        }

        private void showBranchClaims()
        {
            ClaimsList.Items.Clear();
            if (chainBranches == null)
                return;
            DataRow branchClaims =
                        chainBranches.Select("Login='" + BranchesCombo._SelectedBranches[0].LoginName.ToLower().Replace("'", "''") + "'").FirstOrDefault();

            if (branchClaims != null)
            {
                foreach (string claimValue in branchClaims["customClaims"].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    ClaimsList._AddItem(0, claimValue, 5, false);
                }
            }

        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Engines.IsVaildated(Name, controlsValidationEnum.sString, Name))
                return;

            if (ClaimsList._GetCheckedItems.Count == 0)
            {
                MessageBox.Show("Please check a service to continue");
                ClaimsList.Focus();
                return;
            }

            if (!Engines.IsVaildated(KeyExpiry, controlsValidationEnum.sNumeric, KeyExpiry))
                return;

            int rowId = _ref.KeysGrid._Rows;
            _ref.KeysGrid._Rows++;

            _ref.KeysGrid._SetCellValue(rowId, "ID", (rowId + 1).ToString());
            _ref.KeysGrid._SetCellValue(rowId, "Name", Name._Text);
            _ref.KeysGrid._SetCellValue(rowId, "Key", Engines.GetGuid());
            _ref.KeysGrid._SetCellValue(rowId, "KeyExpiry", DateTime.Now.AddDays(KeyExpiry._Text.ToDouble()).ToString("yyyy/MM/dd"));
            _ref.KeysGrid._SetCellValue(rowId, "BranchName", BranchesCombo._SelectedBranches[0].LoginName);
            _ref.KeysGrid._SetCellValue(rowId, "ServiceName", ClaimsList._GetCheckedItems[0].Content.Split(new char[] { '=' })[0]);
            _ref.KeysGrid._SelectedRow = rowId;

            _ref.Save();

            this.Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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
            System.Uri resourceLocater = new System.Uri("/Fly;component/windows/apikeydata.xaml", System.UriKind.Relative);


            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {

                case 1:
                    this.Name = (Privemex.Framework.IdeaTextBoxControl)target;
                    return;
                case 2:
                    this.BranchesCombo = (Fly.IdeaBranchesCombo)target;
                    return;
                case 3:
                    this.ClaimsList = (Privemex.Framework.IdeaCheckedListBox)target;
                    return;
                case 4:
                    this.KeyExpiry = (Privemex.Framework.IdeaTextBoxControl)target;
                    return;
                case 5:
                    this.SaveButton = (System.Windows.Controls.Button)target;
                    this.SaveButton.Click += new System.Windows.RoutedEventHandler(this.SaveButton_Click);
                    return;
                case 6:
                    this.ExitButton = (System.Windows.Controls.Button)target;
                    this.ExitButton.Click += new System.Windows.RoutedEventHandler(this.ExitButton_Click);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
