/*
 * Edits the rows of the browsers table kept in a SQLite loader file named after the application
 * with a .loader extension. When the window loads, all rows are bound to a combo box, and choosing
 * a row copies its columns into the code editors and text fields. Save writes the fields back with
 * an UPDATE keyed by ID and then rebinds the combo. Test builds an IdeaBrowserData from the
 * current XAML and code text and previews it in a modal window.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Privemex.Framework
{
    /// <summary>
    /// Interaction logic for IdeaBrowserDataBuilder.xaml
    /// </summary>
    public partial class IdeaBrowserDataBuilder : IdeaWindow
    {

       /// <summary>
       /// Points at the loader database relative to the working directory; every connection in this
       /// window is opened from it.
       /// </summary>
       IdeaDataSourceClass datasrc = new IdeaDataSourceClass() {  SqliteDbPath = ".\\" + Engines.GetApplicationName + ".loader", DatabaseType = DatabaseTypesEnum.Sqlite };
        /// <summary>
        /// Rows of the browsers table, reloaded and rebound to IDCombo on load and after each save.
        /// </summary>
        DataTable Data;
        public IdeaBrowserDataBuilder()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
           bool isConnected;
            IdeaAdo loaderAdo = new IdeaAdo(datasrc, out isConnected, false, false, 10);
            Data = loaderAdo.FindDataTable("select * from browsers", false);
            IDCombo.ItemsSource = Data.DefaultView;
            // Selecting index 0 raises SelectionChanged, which fills the fields from the first
            // row.
            IDCombo.SelectedIndex = 0;
        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            
            // The fixed "test" and "Departments" arguments serve only this preview, and when UI is
            // null no window is opened.
            IdeaBrowserData browserData = new IdeaBrowserData("test", "Departments", xmlcode.Text, ccode.Text);
            if (browserData.UI == null) return;
            IdeaWindow previewWindow = new IdeaWindow();
            previewWindow.Content = browserData.UI;
            previewWindow.ShowDialog();
        }

        private void IDCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 means no row is selected, so every field is cleared instead of read.
            if (IDCombo.SelectedIndex > -1)
            {
                DataRowView row = (DataRowView)IDCombo.SelectedItem;
                ccode.Text =row["BrowserDataCode"].ToString() ;
                xmlcode.Text = row["BrowserDataXaml"].ToString();
                IDnumtxt._Text = row["ID"].ToString();
                IDtxt._Text = row["Identifier"].ToString();
                Titletxt._Text = row["Title"].ToString();
                Widthtxt._Text = row["Width"].ToString();
                Heighttxt._Text = row["Height"].ToString();
                ColumnsTitletxt._Text = row["ColumnsTitlesList"].ToString();
                Tabletxt._Text = row["TableName"].ToString();
                SelectColumntxt._Text = row["SelectColumns"].ToString();
                Wheretxt._Text = row["WhereClause"].ToString();
                idIndexTxt._Text = row["IdIndex"].ToString();
                NotToDeleteWhenList._Text = row["NotToDeleteWhenList"].ToString();
                ExtraRowsFromOtherTablesToDeleteList._Text = row["ExtraRowsFromOtherTablesToDeleteList"].ToString();
               SearchColumnName._Text = row["SearchColumnName"].ToString();
                IsActiveColumnName._Text = row["IsActiveColumnName"].ToString();
                ColumnsAlignment._Text = row["ColumnsAlignment"].ToString();
                BrowserDataTableName._Text = row["BrowserDataTableName"].ToString();
            }
            else
            {
                xmlcode.Text = ccode.Text = IDnumtxt._Text = IDtxt._Text = Titletxt._Text = Widthtxt._Text = Heighttxt._Text
                    = ColumnsTitletxt._Text = Tabletxt._Text = SelectColumntxt._Text = Wheretxt._Text = idIndexTxt._Text
                    = NotToDeleteWhenList._Text = ExtraRowsFromOtherTablesToDeleteList._Text = SearchColumnName._Text
                    = IsActiveColumnName._Text = ColumnsAlignment._Text = BrowserDataTableName._Text = "";
            }
        }
               
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            bool isConnected;
            IdeaAdo loaderAdo = new IdeaAdo(datasrc,out isConnected,false,false,10);
            if (IDCombo.SelectedIndex > -1)
            {
                // Text values are embedded as SQL literals with single quotes doubled, and numeric
                // values go through SqlNumber. The code and XAML editors use the same doubling
                // inline. The row is matched on the ID field, so an empty or non-numeric ID
                // produces "where ID = NULL", which matches no row.
                string updateSql = "update browsers set BrowserDataCode = '" + ccode.Text.Replace("'", "''") + "',BrowserDataXaml = '" + xmlcode.Text.Replace("'", "''")
                    + "', Title ='" + SqlText(Titletxt._Text) + "',Width = " + SqlNumber(Widthtxt._Text) + " ,Height= " + SqlNumber(Heighttxt._Text) + " , ColumnsTitlesList='" + SqlText(ColumnsTitletxt._Text) + "',TableName='" + SqlText(Tabletxt._Text) 
                    + "',SelectColumns='" + SqlText(SelectColumntxt._Text) + "',WhereClause='" + SqlText(Wheretxt._Text) + "',IdIndex=" + SqlNumber(idIndexTxt._Text) + " ,NotToDeleteWhenList='" + SqlText(NotToDeleteWhenList._Text)
                    + "',ExtraRowsFromOtherTablesToDeleteList='" + SqlText(ExtraRowsFromOtherTablesToDeleteList._Text) + "',SearchColumnName='" + SqlText(SearchColumnName._Text) + "',IsActiveColumnName='" + SqlText(IsActiveColumnName._Text) 
                    + "',ColumnsAlignment='" + SqlText(ColumnsAlignment._Text) + "',BrowserDataTableName='" + SqlText(BrowserDataTableName._Text) + "' where ID = " + SqlNumber(IDnumtxt._Text);
                loaderAdo.Execute(updateSql, false);
            // Rebinding ItemsSource resets the selection, so the index is saved first and restored
            // after reloading.
            int selectedIndex = IDCombo.SelectedIndex;
                 Data = loaderAdo.FindDataTable("select * from browsers", false);
                IDCombo.ItemsSource = Data.DefaultView;
                IDCombo.SelectedIndex = selectedIndex;
                MessageBox.Show("Saved Complete");
            }

        }

        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns the value in invariant form for use as an unquoted SQL number, or the literal
        /// NULL when it does not parse. Example: "1,250.5" parses under NumberStyles.Number and
        /// gives "1250.5", while "abc" or an empty field gives NULL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
    }
}
