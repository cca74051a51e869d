/*
 * Window for editing the rows of the browsers table in a local SQLite file. On load it reads the
 * whole table into a combo box, and each selection copies one row's columns into the text fields.
 * The save button writes the fields back with a single UPDATE keyed on ID, then reloads the table
 * and keeps the same selection. The preview button builds the UI from the current XAML and code
 * text and shows it in a modal window.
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
       /// The path is relative to the current directory and is made of the application name plus
       /// ".loader".
       /// </summary>
       IdeaDataSourceClass datasrc = new IdeaDataSourceClass() {  SqliteDbPath = ".\\" + Engines.GetApplicationName + ".loader", DatabaseType = DatabaseTypesEnum.Sqlite };
        DataTable Data;
        public IdeaBrowserDataBuilder()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
           bool aaa;
            // The out flag reporting whether the database opened is not checked before the query
            // runs.
            IdeaAdo datast = new IdeaAdo(datasrc, out aaa, false, false, 10);
            Data = datast.FindDataTable("select * from browsers", false);
            IDCombo.ItemsSource = Data.DefaultView;
            // Selecting index 0 raises SelectionChanged, which fills the fields with the first
            // row.
            IDCombo.SelectedIndex = 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            // The preview uses the text currently in the editors, not the saved row, with the
            // fixed arguments "test" and "Departments"; nothing is shown if no UI was produced.
            IdeaBrowserData aa = new IdeaBrowserData("test", "Departments", xmlcode.Text, ccode.Text);
            if (aa.UI == null) return;
            IdeaWindow kk = new IdeaWindow();
            kk.Content = aa.UI;
            kk.ShowDialog();
        }

        private void IDCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IDCombo.SelectedIndex > -1)
            {
                DataRowView a = (DataRowView)IDCombo.SelectedItem;
                ccode.Text =a["BrowserDataCode"].ToString() ;
                xmlcode.Text = a["BrowserDataXaml"].ToString();
                IDnumtxt._Text = a["ID"].ToString();
                IDtxt._Text = a["Identifier"].ToString();
                Titletxt._Text = a["Title"].ToString();
                Widthtxt._Text = a["Width"].ToString();
                Heighttxt._Text = a["Height"].ToString();
                ColumnsTitletxt._Text = a["ColumnsTitlesList"].ToString();
                Tabletxt._Text = a["TableName"].ToString();
                SelectColumntxt._Text = a["SelectColumns"].ToString();
                Wheretxt._Text = a["WhereClause"].ToString();
                idIndexTxt._Text = a["IdIndex"].ToString();
                NotToDeleteWhenList._Text = a["NotToDeleteWhenList"].ToString();
                ExtraRowsFromOtherTablesToDeleteList._Text = a["ExtraRowsFromOtherTablesToDeleteList"].ToString();
               SearchColumnName._Text = a["SearchColumnName"].ToString();
                IsActiveColumnName._Text = a["IsActiveColumnName"].ToString();
                ColumnsAlignment._Text = a["ColumnsAlignment"].ToString();
                BrowserDataTableName._Text = a["BrowserDataTableName"].ToString();
            }
            else
            {
                // With no selection, every field is cleared in one chained assignment.
                xmlcode.Text = ccode.Text = IDnumtxt._Text = IDtxt._Text = Titletxt._Text = Widthtxt._Text = Heighttxt._Text
                    = ColumnsTitletxt._Text = Tabletxt._Text = SelectColumntxt._Text = Wheretxt._Text = idIndexTxt._Text
                    = NotToDeleteWhenList._Text = ExtraRowsFromOtherTablesToDeleteList._Text = SearchColumnName._Text
                    = IsActiveColumnName._Text = ColumnsAlignment._Text = BrowserDataTableName._Text = "";
            }
        }
               
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            bool aaa;
            IdeaAdo datast = new IdeaAdo(datasrc,out aaa,false,false,10);
            if (IDCombo.SelectedIndex > -1)
            {
                // The statement is built by concatenation: text values have single quotes doubled,
                // and numeric fields go through SqlNumber, so unparsable numbers are written as
                // NULL.
                string aa = "update browsers set BrowserDataCode = '" + ccode.Text.Replace("'", "''") + "',BrowserDataXaml = '" + xmlcode.Text.Replace("'", "''")
                    + "', Title ='" + SqlText(Titletxt._Text) + "',Width = " + SqlNumber(Widthtxt._Text) + " ,Height= " + SqlNumber(Heighttxt._Text) + " , ColumnsTitlesList='" + SqlText(ColumnsTitletxt._Text) + "',TableName='" + SqlText(Tabletxt._Text) 
                    + "',SelectColumns='" + SqlText(SelectColumntxt._Text) + "',WhereClause='" + SqlText(Wheretxt._Text) + "',IdIndex=" + SqlNumber(idIndexTxt._Text) + " ,NotToDeleteWhenList='" + SqlText(NotToDeleteWhenList._Text)
                    + "',ExtraRowsFromOtherTablesToDeleteList='" + SqlText(ExtraRowsFromOtherTablesToDeleteList._Text) + "',SearchColumnName='" + SqlText(SearchColumnName._Text) + "',IsActiveColumnName='" + SqlText(IsActiveColumnName._Text) 
                    + "',ColumnsAlignment='" + SqlText(ColumnsAlignment._Text) + "',BrowserDataTableName='" + SqlText(BrowserDataTableName._Text) + "' where ID = " + SqlNumber(IDnumtxt._Text);
                datast.Execute(aa, false);
            // Replacing ItemsSource resets the selection, so the index is saved first and restored
            // after the reload.
            int kk = IDCombo.SelectedIndex;
                 Data = datast.FindDataTable("select * from browsers", false);
                IDCombo.ItemsSource = Data.DefaultView;
                IDCombo.SelectedIndex = kk;
                MessageBox.Show("Saved Complete");
            }

        }

        /// <summary>
        /// A null value becomes an empty string, and each ' becomes '' so the text stays inside a
        /// SQL string literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Parses with invariant culture and NumberStyles.Number, so thousands separators and a
        /// sign are accepted: "1,200.50" gives "1200.50", while "abc" or "" gives the literal NULL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
    }
}
