/*
 * Shows a modal grid of check records from a caller-supplied table and lets the user open one for
 * editing. ShowDialog(DataTable) defines the grid columns, binds the table and blocks until the
 * window closes. The edit button refuses rows from another branch or rows carrying a GUID before
 * handing the selected row to CheckEdit.
 */
using Fly;
using Privemex.Framework;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ChecksCalenderDay.xaml
    /// </summary>
    public partial class ChecksCalenderDay : IdeaWindow
    {
        public ChecksCalenderDay()
        {
            InitializeComponent();
        }

        public void ShowDialog(DataTable table)
        {
            ChecksGrid._AddColumn("beneficiary", "BenefeciaryName", 200, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
            ChecksGrid._AddColumn("amount", "Amount", 100, ColumnDataTypesEnum.doubleNumber);
            ChecksGrid._AddColumn("date", "DueDate", 100, ColumnDataTypesEnum.simpleDate);
            ChecksGrid._AddColumn("checkNumber", "checkNumber", 80);
            ChecksGrid._AddColumn("account", "Name", 120);
            // GUID, ID, Type and AccountID get zero width; the edit handler still reads GUID from
            // its column.
            ChecksGrid._AddColumn("GUID", "GUID", 0);
            ChecksGrid._AddColumn("ID", "ID", 0);
            ChecksGrid._AddColumn("Type", "Type", 0);
            ChecksGrid._AddColumn("AccountID", "AccountID", 0);
            ChecksGrid._AddColumn("branch", "BranchName", 155, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
            ChecksGrid._AddColumn("memo", "zMemo", 200, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);

            ChecksGrid._DataSource = table;

            // Calls the base ShowDialog with no arguments, so this method returns only after the
            // window closes.
            ShowDialog();
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (ChecksGrid._GetCellValue(ChecksGrid._SelectedRow, "BranchName") != Settings.BranchCurrent.BranchName)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("checkEditBranchViolation"), 10);
                return;
            }

            // A non-empty GUID blocks editing with a fixed, untranslated message.
            if (ChecksGrid._GetCellValue(ChecksGrid._SelectedRow, "GUID").Length > 0)
            {
                new IdeaMessage().MessageBox("لتعديل شيك مرتبط بمطالبة يتم تعديله من شاشة المطالبات", 10);
                return;
            }

            if (ChecksGrid.SelectedIndex > -1)
            {
                CheckEdit Edit = new CheckEdit();
                // The row comes from the bound table at the grid's selected index, not from
                // _SelectedRow.
                Edit.Load(ChecksGrid._DataSource.Rows[ChecksGrid.SelectedIndex]);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
