/*
 * Builds a WPF data-entry form at run time from a definition stored in a local SQLite loader
 * database. OpenBrowser looks up a row by identifier. The constructor fills a C# source template
 * with that row's class name and custom code, compiles it in memory with CodeDom, and creates the
 * resulting UserControl with the row's XAML and main table name. The generated control shows the
 * XAML with Save and Close buttons, loads a record through IdeaBulkSql when given a positive ID,
 * and saves through an INSERT or UPDATE built from its controls' IdeaField table and column
 * settings. _ID must be set after construction and before the control loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;

namespace Privemex.Framework
{
    /// <summary>
    /// Each instance owns one compiled control: the constructor produces obj and UI, and _ID
    /// forwards the record ID to it. Instances are normally created through OpenBrowser, which also
    /// sets _ID. If compilation fails, obj and UI stay null.
    /// </summary>
    public class IdeaBrowserData
    {
        /// <summary>
        /// Snapshot of the assemblies loaded in the AppDomain when the first instance was built. It
        /// is shared by all instances and used as the compiler's reference list. It is never
        /// refreshed, so assemblies loaded later, including forms compiled afterwards, are not in
        /// it.
        /// </summary>
        private static Assembly[] assemblies;
        /// <summary>
        /// Backing value of _ID. 0 means no record, which the generated control treats as a new
        /// entry on Save.
        /// </summary>
        int _id;
        /// <summary>
        /// The compiled control, held as dynamic so _ID can be set on it without a compile-time
        /// type. It is null when compilation reported errors.
        /// </summary>
        private dynamic obj;
        /// <summary>
        /// The same object as obj, cast to UserControl so callers can host it. It stays null if the
        /// constructor returned early on compile errors.
        /// </summary>
        public UserControl UI;
        
        /// <summary>
        /// Looks up a form definition by identifier, compiles it, and returns its UserControl with
        /// LoadID as the record to work on. It returns null when no definition exists or
        /// compilation failed. A LoadID above 0 makes the control load that record when shown; 0
        /// opens it empty for a new entry.
        /// </summary>
        public static UserControl OpenBrowser(string Identifer, int LoadID)
        {
            // Opens the loader database, a SQLite file in the current directory named after the
            // application with a .loader extension; for an application named Shop the path is
            // .\Shop.loader.
            IdeaAdo ado = new IdeaAdo(new IdeaDataSourceClass() { SqliteDbPath = @".\" + Engines.GetApplicationName + ".loader", DatabaseType = DatabaseTypesEnum.Sqlite }, out bool _, false, false, 10);
            // The identifier is embedded as a quoted SQL literal, so each single quote is doubled
            // and null becomes an empty string; for example Sales'Q1 becomes 'Sales''Q1'. The
            // column order in the select matters because the row is read by index below.
            var table = ado.FindDataTable("select Identifier,BrowserDataTableName,BrowserDataXaml,BrowserDataCode from browsers where Identifier = '" + (Identifer ?? "").Replace("'", "''") + "'");
            // If several rows share the identifier, only the first is used.
            if (table.Rows.Count > 0)
            {
                // Passes the columns by position as identifier, main table name, XAML and custom
                // code, matching the constructor's parameter order. The object initializer runs
                // after the constructor has compiled and created the control, so setting _ID here
                // reaches the generated instance before it is hosted and loaded. If compilation
                // failed, UI is null and null is returned.
                return new IdeaBrowserData(table.Rows[0][0].ToString(),table.Rows[0][1].ToString(), table.Rows[0][2].ToString(), table.Rows[0][3].ToString()){_ID = LoadID }.UI;
            }
            else
            {
                // Reports the missing identifier to the user; the method then falls through to
                // return null.
                new IdeaMessage().MessageBox("can't found Identifer = " + Identifer);
            }
            return null;
        }
        /// <summary>
        /// The record the form works on. The generated control keeps its own copy: its Loaded
        /// handler loads the record only when the value is above 0. Save inserts a new row when the
        /// value is 0 and otherwise updates the row whose ID equals it. For a new row, list-box
        /// items are queued with a &lt;LastInsertedID&gt; placeholder as foreign key; for an
        /// existing row, with this ID.
        /// </summary>
        public int _ID { get { return _id; } 
            set
            {
                // The local copy is kept even when there is no compiled control to forward it to.
                _id = value;
                // obj is dynamic, so _ID on the generated class is bound at run time. The null
                // check covers a failed compile, where the constructor returned before creating
                // obj.
                if (obj != null)
                    obj._ID = value;
             }
        }




        /// <summary>
        /// Source of the generated form. Its constructor wraps the stored XAML in a Grid declaring
        /// the WPF XAML namespaces, parses it into row 0, and adds Save and Close buttons in an
        /// auto-height row 1. Load groups controls by IdeaField table, main table first. It queries
        /// the main table by ID and other tables by foreign key. Only the first result table sets
        /// every control; later ones fill only empty text boxes, selectors and list boxes. Save
        /// doubles single quotes in text values and parses dates as en-GB dd/MM/yyyy.
        /// </summary>
        string SourceTemplate = @"using Privemex.Framework;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace Privemex.Controles
{
    public class {0} : UserControl
    {
        Privemex.Framework.IdeaMessage msg = new Privemex.Framework.IdeaMessage();
        private Grid grid;
        private int _id = 0;
        private string SaveToTable;
        public int _ID
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }
        public {0}(string Xaml, string DBTableName)
        {
           
            string vGrid = @""<Grid xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>"" + Xaml + ""  </Grid>"";
            StringReader xamlstr = new StringReader(vGrid);

            SaveToTable = DBTableName;
            grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            XmlReader xmlReader = XmlReader.Create(xamlstr);
            var e = XamlReader.Load(xmlReader);
            grid.Children.Add((UIElement)e);
            Button btnSave = new Button();
            btnSave.Content = TranslateExtension.Translate(""save"");

            btnSave.Click += btnSave_Click;
            Grid.SetRow(btnSave, 1);
            btnSave.Width = 120;
            btnSave.Height = 60;
            btnSave.Margin = new Thickness(0, 10, 100, 0);
            btnSave.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            //btnSave.IsDefault = true;
            grid.Children.Add(btnSave);

            Button btnClose = new Button();
            btnClose.Content = TranslateExtension.Translate(""close"");

            btnClose.Click += btnClose_Click;
            Grid.SetRow(btnClose, 1);
            btnClose.Width = 90;
            btnClose.Height = 60;
            btnClose.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            btnClose.Margin = new Thickness(0, 10, 0, 0);
            grid.Children.Add(btnClose);
            btnClose.IsCancel = true;
            this.Content = grid;

            this.Loaded += new RoutedEventHandler((s2, e2) =>
              {
                  Dispatcher.BeginInvoke(new Action(() =>
                  {
                   try{
                      if (_ID > 0)
                      {
                          Load(_ID);
                      }
                      else
                      {
                          //grid.Focus();
                          //grid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                      }
                    }
                    catch (Exception ex) { MessageBox.Show(ex.ToString()); }

                  }), System.Windows.Threading.DispatcherPriority.Loaded);

                  var WindowLoaded = GetType().GetMethod(""WindowLoaded"");
                  if (WindowLoaded != null)
                  {
                    WindowLoaded.Invoke(this, null);
                  }

                  //grid.Focus();
                  //grid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
              });
        }
    


        //custome code here

        {1}




        //loadMethod
        private int Load(int value)
        {
            int valu = 0;
            string stcolumn = """";

            var mycontrole = GetLogicalChildCollection<UIElement>(grid);

            var output = mycontrole.GroupBy(kvp => IdeaField.GetDbTableName(kvp)).OrderBy(group => !string.Equals(group.Key, SaveToTable, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(group => group.Key,
                            group => group.Select(kvp => kvp).ToList());

            IdeaBulkSql bulk = new IdeaBulkSql(true, true);
            if (bulk.OpenConnection())
            {
                string query = """";
                foreach (var controle in output)
                {
                    if (string.IsNullOrEmpty(controle.Key))
                        continue;
                    stcolumn = """";
                    foreach (var cont in controle.Value)
                    {
                        if (IdeaField.GetDbTableName(cont).ToLower() == controle.Key.ToLower())
                        {
                            stcolumn += IdeaField.GetDbColumnName(cont) + "","";
                            if (!string.IsNullOrEmpty(IdeaField.GetLoadedFromTableName(cont)))
                            {
                                stcolumn += ""(SELECT "" + IdeaField.GetLoadedFromColumnName(cont) + "" FROM "" + IdeaField.GetLoadedFromTableName(cont) + "" WHERE ID = TBN."" + IdeaField.GetDbColumnName(cont) + "" ) "" + IdeaField.GetLoadedFromTableName(cont) + IdeaField.GetLoadedFromColumnName(cont) + cont.PersistId + "","";
                            }
}
                    }
                    if (stcolumn.Length > 1)
                        stcolumn = stcolumn.Substring(0, stcolumn.Length - 1);

                    query = ""select "" + stcolumn + "" from "" + controle.Key + "" TBN where ID ="" + value;
                    if (controle.Key.ToLower() != SaveToTable.ToLower())
                    {
                        query = ""select * from "" + controle.Key + "" where "" + IdeaField.GetforeignkeyName(controle.Value[0]) + "" = "" + value;
                    }
                    bulk.Get(query);
                }

                bulk.Results += new ResultsEventHandler((s1, e1) =>
                {
    Dispatcher.BeginInvoke(new Action(() =>
    {
        for (int itable = 0; itable < e1.Result.Gets.Count; itable++)
          {
            DataTable table = e1.Result.Gets[itable].Table;
            if (table.Rows.Count > 0)
            {
                foreach (var controle in output)
                {
                    foreach (var controle2 in controle.Value)
                    {
                        var dbcolumnname = IdeaField.GetDbColumnName(controle2);
                        if (table.Columns.Contains(dbcolumnname))
                        {
                            if (itable == 0)
                            {

                            if (controle2 is IdeaTextBoxControl)
                                (controle2 as IdeaTextBoxControl)._Text = (controle2 as IdeaTextBoxControl)._Rule == RulesEnum.dateTime_dd_mm_yyyy && table.Rows[0][dbcolumnname] is DateTime ? ((DateTime)table.Rows[0][dbcolumnname]).ToString(""dd/MM/yyyy"", System.Globalization.CultureInfo.InvariantCulture) : table.Rows[0][dbcolumnname].ToString();
                           else if (controle2 is IdeaSelectorControl)
                            {
                                string txtid = IdeaField.GetLoadedFromTableName(controle2) + IdeaField.GetLoadedFromColumnName(controle2) + controle2.PersistId;
                                if (!string.IsNullOrEmpty(txtid))
                                    (controle2 as IdeaSelectorControl)._Text = table.Rows[0][txtid].ToString();
                                if (!string.IsNullOrEmpty(table.Rows[0][dbcolumnname].ToString()))
                                    (controle2 as IdeaSelectorControl)._ID = int.Parse(table.Rows[0][dbcolumnname].ToString());
                            }
                          else  if (controle2 is TextBox || controle2 is IdeaTextbox)
                                (controle2 as TextBox).Text = controle2 is IdeaTextbox && (controle2 as IdeaTextbox)._Rule == RulesEnum.dateTime_dd_mm_yyyy && table.Rows[0][dbcolumnname] is DateTime ? ((DateTime)table.Rows[0][dbcolumnname]).ToString(""dd/MM/yyyy"", System.Globalization.CultureInfo.InvariantCulture) : table.Rows[0][dbcolumnname].ToString();
                          else  if (controle2 is PasswordBox)
                                (controle2 as PasswordBox).Password = table.Rows[0][dbcolumnname].ToString();
                           else if (controle2 is CheckBox)
                                (controle2 as CheckBox).IsChecked = table.Rows[0][dbcolumnname].ToString().ToLower() == ""1"" ? true : table.Rows[0][dbcolumnname].ToString().ToLower() == ""true"" ? true : false;
                           else if (controle2 is TabControl)
                                {
                                int index = 0;
                                int.TryParse(table.Rows[0][dbcolumnname].ToString(), out index);
                                (controle2 as TabControl).SelectedIndex = index;
                                }
                          else  if (controle2 is IdeaListBox)
                            {
                                for (int i = 0; i < table.Rows.Count; i++)
                                {
                                    (controle2 as IdeaListBox).Add(int.Parse(table.Rows[i][""ID""].ToString()), table.Rows[i][dbcolumnname].ToString());
                                }
                            }
                            }
                            else { 

                          if (controle2 is IdeaTextBoxControl)
                            {
                               if((controle2 as IdeaTextBoxControl)._Text.Length == 0)
                                  (controle2 as IdeaTextBoxControl)._Text = table.Rows[0][dbcolumnname].ToString();
                            }
                          else if (controle2 is TextBox || controle2 is IdeaTextbox)
                            {
                               if((controle2 as TextBox).Text.Length == 0)
                                  (controle2 as TextBox).Text = table.Rows[0][dbcolumnname].ToString();
                            }
                          if (controle2 is IdeaSelectorControl)
                            {
                                string txtid = IdeaField.GetLoadedFromTableName(controle2) + IdeaField.GetLoadedFromColumnName(controle2) + controle2.PersistId;
                                if (!string.IsNullOrEmpty(txtid))
                                    (controle2 as IdeaSelectorControl)._Text = table.Rows[0][txtid].ToString();
                                if (!string.IsNullOrEmpty(table.Rows[0][dbcolumnname].ToString()))
                                    (controle2 as IdeaSelectorControl)._ID = int.Parse(table.Rows[0][dbcolumnname].ToString());
                            }
                           else if (controle2 is IdeaListBox)
                            {
                                for (int i = 0; i < table.Rows.Count; i++)
                                {
                                    (controle2 as IdeaListBox).Add(int.Parse(table.Rows[i][""ID""].ToString()), table.Rows[i][dbcolumnname].ToString());
                                }
                            }
                                  }
                        }
                        valu = value;
                    }
                }

                var Loaded = GetType().GetMethod(""DataLoaded"");
                if (Loaded != null)
                {
                    Loaded.Invoke(this, null);
                }

            }
        }
        //grid.Focus();
        //grid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
    }));
    //bulk.CloseConnection();
});
                bulk.Execute("""", """", false, true);
            }
            else
            {
                msg.MessageBox(TranslateExtension.Translate(""ConnectionFailed""));
            }

            return valu;
        }


        private bool VaildElementString(DependencyObject child)
        {
            if (child is TextBox)
            {
                if (string.IsNullOrEmpty((child as TextBox).Text))
                {
                    new IdeaMessage().MessageBox(""Please fill All Data"");
                    try {
                        (child as TextBox).Focus();
                    } catch {}
                    return false;
                }
            }
            else if (child is IdeaTextbox)
            {
                if (!(child as IdeaTextbox).IamValied)
                {
                    new IdeaMessage().MessageBox(""Please fill All Data"");
                    try {
                        (child as IdeaTextbox).Focus();
                    } catch {}
                    return false;
                }
            }
            else if (child is IdeaTextBoxControl)
            {
                (child as IdeaTextBoxControl).ApplyTemplate();
                if (!(child as IdeaTextBoxControl).Textbox.IamValied)
                {
                    new IdeaMessage().MessageBox((child as IdeaTextBoxControl)._Title + "" is Required "");
                    try {
                        (child as IdeaTextBoxControl).Focus();
                    } catch {}
                    return false;
                }
            }
            else if (child is IdeaSelectorControl)
            {
                (child as IdeaSelectorControl).ApplyTemplate();
                if (string.IsNullOrEmpty((child as IdeaSelectorControl)._Text))
                {
                    new IdeaMessage().MessageBox((child as IdeaSelectorControl)._Title + "" is Required "");
                    try {
                        (child as IdeaSelectorControl).Focus();
                    } catch {}
                    return false;
                }
            }
            else if (child is PasswordBox)
            {
                if (string.IsNullOrEmpty((child as PasswordBox).Password))
                {
                    new IdeaMessage().MessageBox(""Please fill All Data"");
                    try {
                        (child as PasswordBox).Focus();
                    } catch {}
                    return false;
                }
            }
            return true;
        }

        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace(""'"", ""''"");
        }



        void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var validator = GetType().GetMethod(""Validate"");
                if (validator != null)
                {
                    if (!(bool)validator.Invoke(this, null))
                    {
                        return;
                    }
                }
                List<string> thens = new List<string>();
                IdeaChildControls childs = new IdeaChildControls();


                //var Required = IdeaField.GetRequired(controle);
                //var foreignkeyName = IdeaField.GetforeignkeyName(controle);

                if (_ID == 0) //Add New
                {
                    StringBuilder insert = new StringBuilder();
                    StringBuilder values = new StringBuilder();
                    insert.Append(""Insert Into "" + SaveToTable + ""("");
                    foreach (DependencyObject child in GetLogicalChildCollection<DependencyObject>(grid))
                    {
                        string columnName = IdeaField.GetDbColumnName(child);
                        string tableName = IdeaField.GetDbTableName(child);
                        if (columnName.Length > 0 && tableName.Length > 0)
                        {
                            if (IdeaField.GetRequired(child))
                            {
                                if (!VaildElementString(child))
                                {
                                    return;
                                }
                            }

                            switch (child.GetType().Name)
                            {
                                case ""TextBox"":
                                if (tableName != SaveToTable)
                                                continue;
                                    insert.Append(columnName + "","");
                                    values.Append(""'"" + SqlText((child as TextBox).Text) + ""',"");
                                    break;
                                case ""IdeaTextbox"":
                                    insert.Append(columnName + "","");
                                    if ((child as IdeaTextbox)._Rule == RulesEnum.dateTime_dd_mm_yyyy)
                                    {
                                        values.Append("""" + IdeaAdo.FormatFullDate(DateTime.Parse((child as IdeaTextbox).Text, new System.Globalization.CultureInfo(""en-GB"")), DatabaseTypesEnum.SqlServer) + "","");
                                    }
                                    else
                                        values.Append(""'"" + SqlText((child as IdeaTextbox).Text) + ""',"");
                                    break;
                                case ""PasswordBox"":
                                    insert.Append(columnName + "","");
                                    values.Append(""'"" + SqlText((child as PasswordBox).Password) + ""',"");
                                    break;
                                case ""IdeaTextBoxControl"":
                                    insert.Append(columnName + "","");
                                    if ((child as IdeaTextBoxControl)._Rule == RulesEnum.dateTime_dd_mm_yyyy)
                                    {
                                        values.Append("""" + IdeaAdo.FormatFullDate(DateTime.Parse((child as IdeaTextBoxControl)._Text, new System.Globalization.CultureInfo(""en-GB"")), DatabaseTypesEnum.SqlServer) + "","");
                                    }
                                    else
                                     values.Append(""'"" + SqlText((child as IdeaTextBoxControl)._Text) + ""',"");
                                    break;
                                case ""CheckBox"":
                                    insert.Append(columnName + "","");
                                    values.Append(((((child as CheckBox).IsChecked ?? false) ? 1 : 0)) + "","");
                                    break;
                                case ""TabControl"":
                                    insert.Append(columnName + "","");
                                    values.Append(((child as TabControl).SelectedIndex.ToString()) + "","");
                                    break;
                                case ""TabControlBottom"":
                                    insert.Append(columnName + "","");
                                    values.Append(((child as TabControl).SelectedIndex.ToString()) + "","");
                                    break;
                                case ""TabControlTop"":
                                    insert.Append(columnName + "","");
                                    values.Append(((child as TabControl).SelectedIndex.ToString()) + "","");
                                    break;
                                case ""IdeaSelectorControl"":
                                    insert.Append(columnName + "","");
                                    values.Append(""'"" + ((child as IdeaSelectorControl)._ID) + ""',"");
                                    break;
                                case ""IdeaListBox"":
                                    //assemble the Insert and Delete statement to be injected to the bulk after the main statement if it was changed
                                    foreach (var item in (child as IdeaListBox)._Deleted)
                                    {
                                        thens.Add(""delete from "" + tableName + "" where id = "" + item.ID + "" ; "");
                                    }
                                    foreach (var item in (child as IdeaListBox)._Values)
                                    {
                                        if (item.ID != 0)
                                            continue;
                                        if (_ID > 0)
                                            thens.Add(""insert into "" + tableName + ""("" + columnName + "","" + IdeaField.GetforeignkeyName(child) + "") Values('"" + SqlText(item.value) + ""',"" + _ID + ""); "");
                                        else
                                            thens.Add(""insert into "" + tableName + ""("" + columnName + "","" + IdeaField.GetforeignkeyName(child) + "") Values('"" + SqlText(item.value) + ""', <LastInsertedID>); "");
                                    }
                                    break;

                                default:
                                    MessageBox.Show(child.GetType().BaseType.Name + "" was not handled in BrowserData.Save"");
                                    return;
                            }
                        }
                    }
                    insert.Remove(insert.Length - 1, 1);
                    values.Remove(values.Length - 1, 1);
                    insert.Append("") Values("" + values.ToString() + "")"");

                    IdeaBulkSql bulk = new IdeaBulkSql(true, true);
                    if (bulk.OpenConnection())
                    {
                        bulk.Exec(insert.ToString());
                        foreach (string s in thens)
                        {
                            bulk.Then(s);
                        }
                        bulk.Results += new ResultsEventHandler((s2, e2) =>
                        {
                            if (e2.Result.IsSuccessful)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent))
                                    {
                                        ((IdeaMdiChild)this.Parent).Close();
                                    }
                                    else
                                    {
                                    Window.GetWindow(this).Close();
                                    }

                                    var afterSaving = GetType().GetMethod(""AfterSaving"");
                                    if (afterSaving != null)
                                    {
                                        afterSaving.Invoke(this, null);
                                    }

                                }));
                            }
                            else
                            {
                                MessageBox.Show(""Error:\n"" + e2.Result.LastErrorMessage);
                            }

                            //bulk.CloseConnection();
                        });


                        var beforeBulkExecute = GetType().GetMethod(""BeforeBulkExecute"", new Type[] { typeof(IdeaBulkSql) });
                        if (beforeBulkExecute != null)
                        {
                            beforeBulkExecute.Invoke(this, new object[] { bulk });
                        }


                        bulk.Execute();
                    }


                }
                else //Update
                {

                    StringBuilder update = new StringBuilder();

                    update.Append(""Update "" + SaveToTable + "" Set "");
                    int updateSize = update.Length;
                    foreach (DependencyObject child in GetLogicalChildCollection<DependencyObject>(grid))
                    {
                        string columnName = IdeaField.GetDbColumnName(child);
                        string tableName = IdeaField.GetDbTableName(child);
                        if (columnName.Length > 0 && tableName.Length > 0)
                        {
                            if (IdeaField.GetRequired(child))
                            {
                                if (!VaildElementString(child))
                                {
                                    return;
                                }
                            }

                            switch (child.GetType().Name)
                            {
                                case ""TextBox"":
                                 if (tableName != SaveToTable)
                                                continue;
                                    update.Append(columnName + ""  = '"" + SqlText((child as TextBox).Text) + ""',"");
                                    break;
                                case ""IdeaTextbox"":
                                    if ((child as IdeaTextbox)._Rule == RulesEnum.dateTime_dd_mm_yyyy)
                                    {
                                        update.Append(columnName + "" = "" + IdeaAdo.FormatFullDate(DateTime.Parse((child as IdeaTextbox).Text, new System.Globalization.CultureInfo(""en-GB"")), DatabaseTypesEnum.SqlServer) + "","");
                                    }
                                    else
                                        update.Append(columnName + ""  = '"" + SqlText((child as IdeaTextbox).Text) + ""',"");
                                    break;
                                case ""PasswordBox"":
                                    update.Append(columnName + ""  = '"" + SqlText((child as PasswordBox).Password) + ""',"");
                                    break;
                                case ""IdeaTextBoxControl"":
                                    if ((child as IdeaTextBoxControl)._Rule == RulesEnum.dateTime_dd_mm_yyyy)
                                    {
                                        update.Append(columnName + "" = "" + IdeaAdo.FormatFullDate(DateTime.Parse((child as IdeaTextBoxControl)._Text, new System.Globalization.CultureInfo(""en-GB"")), DatabaseTypesEnum.SqlServer) + "","");
                                    }
                                    else
                                        update.Append(columnName + ""  = '"" + SqlText((child as IdeaTextBoxControl)._Text) + ""',"");

                                    break;
                                case ""CheckBox"":
                                    update.Append(columnName + "" = "" + ((((child as CheckBox).IsChecked ?? false) ? 1 : 0)) + "","");
                                    break;
                                case ""TabControl"":
                                    update.Append(columnName + "" = "" + ((child as TabControl).SelectedIndex.ToString()) + "","");
                                    break;
                                case ""TabControlBottom"":
                                    update.Append(columnName + "" = "" + ((child as TabControl).SelectedIndex.ToString()) + "","");
                                    break;
                                case ""TabControlTop"":
                                    update.Append(columnName + "" = "" + ((child as TabControl).SelectedIndex.ToString()) + "","");
                                    break;
                                case ""IdeaSelectorControl"":
                                    update.Append(columnName + "" = '"" + ((child as IdeaSelectorControl)._ID) + ""',"");
                                    break;
                                case ""IdeaListBox"":
                                    //assemble the Insert and Delete statement to be injected to the bulk after the main statement if it was changed
                                    foreach (var item in (child as IdeaListBox)._Deleted)
                                    {
                                        thens.Add(""delete from "" + tableName + "" where id = "" + item.ID + "" ; "");
                                    }
                                    foreach (var item in (child as IdeaListBox)._Values)
                                    {
                                        if (item.ID != 0)
                                            continue;
                                        if (_ID > 0)
                                            thens.Add(""insert into "" + tableName + ""("" + columnName + "","" + IdeaField.GetforeignkeyName(child) + "") Values('"" + SqlText(item.value) + ""',"" + _ID + ""); "");
                                        else
                                            thens.Add(""insert into "" + tableName + ""("" + columnName + "","" + IdeaField.GetforeignkeyName(child) + "") Values('"" + SqlText(item.value) + ""', <LastInsertedID>); "");
                                    }
                                    break;

                                default:
                                    MessageBox.Show(child.GetType().BaseType.Name + "" was not handled in BrowserData.Save"");
                                    return;
                            }
                        }
                    }

                    if (updateSize == update.Length)
                    {
                        MessageBox.Show(TranslateExtension.Translate(""cannotSave""));
                        return;
                    }

                    update.Remove(update.Length - 1, 1);
                    update.Append("" Where ID = "" + _ID);

                    IdeaBulkSql bulk = new IdeaBulkSql(true, true);
                    if (bulk.OpenConnection())
                    {
                        bulk.Exec(update.ToString());
                        foreach (string s in thens)
                        {
                            bulk.Then(s);
                        }
                        bulk.Results += new ResultsEventHandler((s2, e2) =>
                        {
                            if (e2.Result.IsSuccessful)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                   if (Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent))
                                    {
                                        ((IdeaMdiChild)this.Parent).Close();
                                    }
                                    else
                                    {
                                    Window.GetWindow(this).Close();
                                    }
                                    var afterSaving = GetType().GetMethod(""AfterSaving"");
                                    if (afterSaving != null)
                                    {
                                        afterSaving.Invoke(this, null);
                                    }

                                }));
                            }
                            else
                            {
                                MessageBox.Show(""Error:\n"" + e2.Result.LastErrorMessage);
                            }
                            //bulk.CloseConnection();
                        });

                        var beforeBulkExecute = GetType().GetMethod(""BeforeBulkExecute"", new Type[] { typeof(IdeaBulkSql) });
                        if (beforeBulkExecute != null)
                        {
                            beforeBulkExecute.Invoke(this, new object[] { bulk });
                        }

                        bulk.Execute();
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }

        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent))
            {
                ((IdeaMdiChild)this.Parent).Close();
            }
            else
            {
            Window.GetWindow(this).Close();
            }
           
        }





         public static List<T> GetLogicalChildCollection<T>(object parent) where T : DependencyObject
        {
            List<T> logicalCollection = new List<T>();
            GetLogicalChildCollection(parent as DependencyObject, logicalCollection);
            return logicalCollection;
        }

        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(parent);
            foreach (object child in children)
            {
                if (child is DependencyObject)
                {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T)
                    {
                        logicalCollection.Add(child as T);
                    }
                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        public T FindByName<T>(string childName) where T : DependencyObject
        {

            return FindChild<T>(grid, childName);
        }
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;
            if (parent is TabControlBottom)
            {

            }
            T foundChild = null;

            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (!(child is DependencyObject))
                    continue;

                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>((DependencyObject)child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }






    }
}

    ";
        /// <summary>
        /// Compiles the template, filled with Identifer and CodeMethods, into an in-memory assembly
        /// and creates the control from it with Xaml and MainDBTableName. Compiler errors are shown
        /// in one message box per entry and leave obj and UI null. Exceptions from the reference
        /// setup are shown, but compilation still goes ahead.
        /// </summary>
        public IdeaBrowserData(string Identifer, string MainDBTableName, string Xaml,string CodeMethods)
        {

            // Each constructor call compiles and loads a new assembly, so opening the same form
            // twice produces two separate generated types.
            CSharpCodeProvider c = new CSharpCodeProvider();
            CompilerParameters cp = new CompilerParameters();

            // The result is loaded straight into the current AppDomain, so CompiledAssembly can be
            // used without writing a file.
            cp.GenerateInMemory = true;
            // Builds a class library; the generated source has no entry point.
            cp.GenerateExecutable = false;
            // load all assemblies to compile the CompileAssemblyFromSource
            if (assemblies == null)
            {
                // Filled on first construction only; later instances reuse this list instead of
                // reading the AppDomain again.
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
            }
            // Every assembly in the snapshot is offered to the compiler, so the custom code can
            // use any type the running application already has loaded.
            for (int i = 0; i < assemblies.Length; i++)
            {
                // Each assembly has its own try, so one unreadable Location does not stop the rest
                // from being added. Reading Location throws for dynamic assemblies, and those are
                // skipped by the empty catch.
                try
                {
                    Assembly loadedAssembly = assemblies[i];
                    // The compiler takes references as file paths, hence Location rather than the
                    // Assembly object.
                    cp.ReferencedAssemblies.Add(loadedAssembly.Location);
                }
                catch (Exception)
                {
                }
            }

            // Both explicit references share one try, so if the first throws, the second is not
            // attempted. The error is shown and compilation continues with the references gathered
            // so far.
            try
            {
                // The framework DLL is named by bare file name, not through a loaded assembly's
                // Location. The generated code needs its types, such as IdeaField, IdeaBulkSql and
                // IdeaMessage.
                cp.ReferencedAssemblies.Add("Privemex.Framework.dll");
                // Loads the System.Runtime facade by its full assembly name and references its
                // file. This lets the compiler resolve types that other referenced assemblies
                // expose through that facade.
                cp.ReferencedAssemblies.Add(Assembly.Load("System.Runtime, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a").Location);
            }
            catch (Exception ex)
            {
                // Shows the full exception text. Compilation is still attempted, and any missing
                // reference then surfaces as compiler errors below.
                MessageBox.Show(ex.ToString());
            }
               

            // Uses String.Replace rather than string.Format because the template is full of
            // literal braces. {0} becomes the class and constructor name, so Identifer must be a
            // valid C# identifier: Customers yields a class named Customers in the template's
            // namespace. {1} inserts CodeMethods as class members. Public methods there named
            // WindowLoaded, DataLoaded, Validate (returning bool), BeforeBulkExecute(IdeaBulkSql)
            // or AfterSaving are found by reflection and called during load and save.
            string source = SourceTemplate.Replace("{0}",Identifer).Replace("{1}",CodeMethods);


            // The whole form is compiled as a single source unit, and the results carry both
            // errors and warnings.
            CompilerResults cr = c.CompileAssemblyFromSource(cp, new string[] { source });

            // Errors also holds warnings, so a non-empty collection alone does not mean the build
            // failed.
            if (cr.Errors.Count > 0)
            {
                // Each entry gets its own modal box, so many errors mean many dialogs to dismiss
                // before the method continues.
                foreach (CompilerError ce in cr.Errors)
                {
                   // The text is the entry's ToString followed by the line number, error number
                   // and message, joined with no separators.
                   MessageBox.Show(ce.ToString() + ce.Line + ce.ErrorNumber + ce.ErrorText);
                }
                // Only real errors abort. Returning here leaves obj and UI null, so OpenBrowser
                // returns null and the _ID setter forwards nothing. A build with only warnings
                // falls through and creates the control.
                if (cr.Errors.HasErrors)
                    return;
            }


           

            // Creates the generated class by namespace-qualified name, which must match the
            // namespace written in the template; case is ignored. The arguments go to the
            // generated constructor (Xaml, DBTableName), which parses the XAML immediately. A
            // parse or constructor failure comes back wrapped in a TargetInvocationException and
            // is not caught here.
            obj = cr.CompiledAssembly.CreateInstance(
        "Privemex.Controles." + Identifer,   // class name
        true,       // ignore case
        BindingFlags.CreateInstance,
        null,       // binder
        new object[] { Xaml, MainDBTableName },// args
        null,       // culture
        null);      // activation attributes
            // The template declares the class as a UserControl subclass, so this cast holds for
            // any successfully compiled form. UI and obj refer to the same instance.
            UI = (UserControl)obj;

           

        }


    }
}
