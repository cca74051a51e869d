using Privemex.Framework;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    public class BranchTransfersReport : IdeaMdiChild, System.Windows.Markup.IComponentConnector
    {
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaTextBoxControl DateFrom;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaTextBoxControl DateTo;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaCheckedListBox StatusList;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button ShowReportButton;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button ExitButton;

        private bool _contentLoaded;

        public BranchTransfersReport()
        {
            InitializeComponent();
            this.Loaded += (s1, e1) =>
            {
                StatusList._AddItem(0, "transferStatus0".Translate(), 5, true);
                StatusList._AddItem(1, "transferStatus1".Translate(), 5, true);
                StatusList._AddItem(2, "transferStatus2".Translate(), 5, true);
            };
        }

        private void ShowReportButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime From, To;

            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                DateTime d;

                if (!DateTime.TryParse(DateFrom._Text, out d))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    DateFrom.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(DateTo._Text))
                {
                    DateTime d1;

                    if (!DateTime.TryParse(DateTo._Text, out d1))
                    {
                        new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                        DateTo.Focus();
                        return;
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني", 10);
                    DateTo.Focus();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(DateTo._Text))
            {
                DateTime d;

                if (!DateTime.TryParse(DateTo._Text, out d))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                    DateTo.Focus();
                    return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(DateFrom._Text))
                    {
                        DateTime d1;

                        if (!DateTime.TryParse(DateFrom._Text, out d1))
                        {
                            new IdeaMessage().MessageBox("التاريخ المدخل غير صالح", 10);
                            DateFrom.Focus();
                            return;
                        }
                    }
                    else
                    {
                        new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول", 10);
                        DateFrom.Focus();
                        return;
                    }
                }
            }

            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                DateTime FromTime, ToTime;
                if (!DateTime.TryParse(DateFrom._Text + " 00:00:00", out FromTime))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    return;
                }
                if (!DateTime.TryParse(DateTo._Text + " 23:59:59", out ToTime))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح", 10);
                    return;
                }
                From = FromTime;
                To = ToTime;
            }
            else
            {
                From = DateTime.Parse(DateTime.Now.AddYears(-100).ToString("yyyy/MM/dd 00:00:00"));
                To = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd 23:59:59"));
            }

            string StatusIn = "";
            List<checkedListReturnClass> checkedItems = StatusList._GetCheckedItems;
            if (checkedItems.Count == 0)
            {
                new IdeaMessage().MessageBox("nothing selected", 10);
                return;
            }
            else
            {
                if (checkedItems.Count < 3)
                {
                    foreach (checkedListReturnClass item in checkedItems)
                    {
                        StatusIn += string.Format("{0},", item.Id);
                    }
                    if (StatusIn.Length > 0)
                    {
                        StatusIn = StatusIn.Substring(0, StatusIn.Length - 1);
                    }
                }
            }


            string reportTitle = "branchTransfersReport".Translate();

            new IdeaReport().ShowReport(new List<string>()
{
                    "id",
                    "date",
                    "fromBranch",
                    "toBranch",
                    "transferCode",
                    "numberOfItems",
                    "status",
                    "lastEditDate",
                    "lastEditTime",
                    "*costValue",
                    "*salesValue",
                    "userLastEdited",
                    "employeeLastEdited"
                }, @"SELECT BranchTransfers.ID,
Format(DATE, 'yyyy/MM/dd') [Date],
BranchFrom.BranchName [From],
BranchTo.BranchName [To],
TransferGuid,
NumberOfItems,
Case When Status=0 Then '" + "transferStatus0".Translate() + @"'
When Status=1 Then '" + "transferStatus1".Translate() + @"'
When Status=2 Then '" + "transferStatus2".Translate() + @"'
END,
Format(zTime, 'yyyy/MM/dd') LastEditDate,
Format(zTime, 'HH:mm:ss') LastEditTime,
CostValue,
SalesValue,
Users.Login LastUserName,
Employees.Name LastEmployeeName FROM
Employees RIGHT JOIN(Users RIGHT JOIN
(Branches BranchTo INNER JOIN 
 (Branches BranchFrom INNER JOIN BranchTransfers ON
BranchFrom.ID= FromBranchID) ON BranchTo.ID = ToBranchID) ON
Users.ID = LastEditUserID) ON Employees.ID = LastEditEmplyeeID
Where Date Between '" + From.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + @"' And '" + To.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + @"'
 " + (StatusIn.Length > 0 ? "And Status IN (" + StatusIn + ")" : "") + @" " + (IdeaSettings.CloudUser.IsChainMaster ? "" : string.Format("AND (FromBranchID={0} OR ToBranchID={1})", Settings.BranchCurrent.ID, Settings.BranchCurrent.ID)) + @" Order By ID DESC"
                , reportTitle, "", true, 0, null, "", false, DatabaseTypesEnum.Barracuda, "");
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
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
            System.Uri resourceLocater = new System.Uri("/Fly;component/branchtransfersreport.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {

                case 1:
                    this.DateFrom = (IdeaTextBoxControl)target;
                    return;
                case 2:
                    this.DateTo = (IdeaTextBoxControl)target;
                    return;
                case 3:
                    this.StatusList = (IdeaCheckedListBox)target;
                    return;

                case 4:
                    this.ShowReportButton = (System.Windows.Controls.Button)target;
                    this.ShowReportButton.Click += new System.Windows.RoutedEventHandler(this.ShowReportButton_Click);
                    return;

                case 5:
                    this.ExitButton = (System.Windows.Controls.Button)target;
                    this.ExitButton.Click += new System.Windows.RoutedEventHandler(this.ExitButton_Click);
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
