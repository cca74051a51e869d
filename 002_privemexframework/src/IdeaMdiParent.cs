/*
 * Hosts child windows on a canvas inside this WPF window's template and builds the main menu from
 * a local SQLite file. OnApplyTemplate fetches the template parts. It routes Enter and Escape to
 * the buttons of the front child, wires the maximize and minimize labels, and builds the menu when
 * _InitUi is set. BuildMenu creates the database file and its tables when the file is missing,
 * then reads the visible menus, items and sub-items. BuildMenuItems turns each row into a MenuItem
 * bound to its own RoutedCommand, whose handler is WindowCommand, BrowserCommand, CodeCommand or
 * ExitCommand. Row identifiers are recorded in _Menu, _MenuItems and _MenuSeparators, and
 * _MenuBuilt fires afterwards. The IsLoadedAlready overloads and GetLoadedChilds scan the canvas
 * so that commands can focus, refresh or replace open children instead of stacking new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Data;
using System.Timers;
using System.Xml.Serialization;
using System.Management;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Privemex.Framework
{
    /// <summary>
    /// The template must contain canvases named MainCanvas, MenuRightCanvas and TopMostCanvas,
    /// because OnApplyTemplate sets ClipToBounds on each of them directly. The MainMenu part is
    /// needed whenever the menu is built or Escape is pressed.
    /// </summary>
    public class IdeaMdiParent : IdeaWindow
    {
        /// <summary>
        /// Signature of _MenuBuilt, which takes no arguments.
        /// </summary>
        public delegate void MenuBuiltEventHandler();
        /// <summary>
        /// Raised at the end of BuildMenu, also when the second database open fails and no menu was
        /// added. It is not raised when first-run creation of the file fails.
        /// </summary>
        public event MenuBuiltEventHandler _MenuBuilt;

        /// <summary>
        /// Backing field for _FrontChild. It is only ever assigned through that property's setter.
        /// </summary>
        private IdeaMdiChild frontChild;
        /// <summary>
        /// Shared helper used by ExitCommand for the confirmation and by BrowserInsert for its
        /// messages.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Top-level menus keyed by the Identifier column of MENUS. Only rows with a non-empty
        /// identifier are added, and the first row wins when identifiers repeat.
        /// </summary>
        public Dictionary<String, MenuItem> _Menu { get; private set; }
        /// <summary>
        /// Items from both MENUITEMS and SUBMENUITEMS, keyed by Identifier. A later row reusing a
        /// key is disabled and not stored.
        /// </summary>
        public Dictionary<String, MenuItem> _MenuItems { get; private set; }
        /// <summary>
        /// Separators keyed by Identifier. Keys are checked against _MenuItems too, so one key
        /// names at most one item or separator.
        /// </summary>
        public Dictionary<String, Separator> _MenuSeparators { get; private set; }
        /// <summary>
        /// Backing dependency property for _SubTitle, registered with an empty-string default so it
        /// can take part in binding and styling.
        /// </summary>
        public static readonly DependencyProperty _SubTitleProperty =
            DependencyProperty.Register("_SubTitle", typeof(string), typeof(IdeaMdiParent), new PropertyMetadata(String.Empty));
        /// <summary>
        /// Created by BuildMenu. BrowserInsert opens this same source, so BuildMenu must have run
        /// before any browser is inserted.
        /// </summary>
        private IdeaDataSourceClass LoaderDataSource;


        static IdeaMdiParent()
        {
            // Makes WPF look up the default style keyed by this type, which is where the template
            // parts named in OnApplyTemplate come from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaMdiParent), new FrameworkPropertyMetadata(typeof(IdeaMdiParent)));
        }

        public IdeaMdiParent()
        {
            // The dictionaries are created here so lookups work, and return nothing, even if
            // BuildMenu never runs.
            this._Menu = new Dictionary<String, MenuItem>();
            this._MenuItems = new Dictionary<String, MenuItem>();
            this._MenuSeparators = new Dictionary<String, Separator>();
        }

        /// <summary>
        /// Each of these canvases is filled from the template in OnApplyTemplate and is null before
        /// then.
        /// </summary>
        public Canvas _TopMostCanvas { get; set; }//For popupWindows
        /// <summary>
        /// Only the direct children of this canvas are searched by IsLoadedAlready, GetLoadedChilds
        /// and WindowCommand.
        /// </summary>
        public Canvas _MainCanvas { get; set; }
        public Canvas _MenuRightCanvas { get; set; }
        /// <summary>
        /// Set only from the template. _AddMenu does nothing while it is still null.
        /// </summary>
        private Menu _MainMenu { get; set; }

        /// <summary>
        /// When true, every Browser, MdiChildWindow and Code item is built enabled whatever
        /// _UserMenuPermission says.
        /// </summary>
        public bool _UserIsAdmin { get; set; }
        /// <summary>
        /// Read by BuildMenuItems, so it must be assigned before BuildMenu runs. A null or empty
        /// list leaves every permission-checked item disabled for non-admin users.
        /// </summary>
        public List<UserMenuPermission> _UserMenuPermission { get; set; }
        public IdeaMdiChild _FrontChild
        {
            get { return this.frontChild; }
            // Leaves exactly one IsDefault button among the canvas children: the one on the new
            // front child. The value must not be null, because its _DefaultButton is read after
            // the loop.
            set
            {
                this.frontChild = value;
                //Incase any child other than login or primary loaded, disable all IsDefault else
                foreach (IdeaMdiChild item in _MainCanvas.Children.OfType<IdeaMdiChild>().ToList())
                {
                    if (item._DefaultButton != null)
                    {
                        item._DefaultButton.IsDefault = false;
                    }
                }

                if (frontChild._DefaultButton != null)
                {
                    frontChild._DefaultButton.IsDefault = true;
                }
            }
        }

        /// <summary>
        /// Must be true before the template is applied, or OnApplyTemplate skips building the menu
        /// and BuildMenu has to be called later.
        /// </summary>
        public bool _InitUi { get; set; }

        public string _SubTitle
        {
            get { return (string)GetValue(_SubTitleProperty); }
            set { SetValue(_SubTitleProperty, value); }
        }

        /// <summary>
        /// Runs when WPF applies the template. It fetches the parts first, because the key handler,
        /// BuildMenu and the label handlers all use them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            //Main menu
            _MainMenu = this.GetTemplateChild("MainMenu") as Menu;
            //Main Content

            _MainCanvas = this.GetTemplateChild("MainCanvas") as Canvas;
            _MenuRightCanvas = this.GetTemplateChild("MenuRightCanvas") as Canvas;
            _TopMostCanvas = this.GetTemplateChild("TopMostCanvas") as Canvas;

            this._MainCanvas.ClipToBounds = true;
            this._MenuRightCanvas.ClipToBounds = true;
            this._TopMostCanvas.ClipToBounds = true;

            // PreviewKeyDown fires on the window before the focused control sees the key, so Enter
            // and Escape are redirected to the front child's buttons. A fresh IdeaChildControls
            // walker is made on every key press.
            this.PreviewKeyDown += new KeyEventHandler((sender, e) =>
            {
                IdeaChildControls childs = new IdeaChildControls();
                // With fewer than two elements on the main canvas, every key passes through
                // without being handled.
                if (_MainCanvas.Children.Count < 2)
                {
                    return;
                }
                switch (e.Key)
                {
                    // Walks the canvas descendants to find the front child. It then clicks that
                    // child's first Button that is default, visible and enabled, and marks the key
                    // handled. The inner break stops at the first such button, but the outer walk
                    // carries on.
                    case Key.Return: //ENTER

                        foreach (object child in (childs.GetChildren(_MainCanvas, 5)))
                        {
                            // Matches IdeaMdiChild itself or a direct subclass only, so a class
                            // two levels below IdeaMdiChild is never treated as a child window
                            // here.
                            if (child.GetType() == typeof(IdeaMdiChild) || child.GetType().BaseType == typeof(IdeaMdiChild))
                            {
                                IdeaMdiChild FoundMdiChild = (IdeaMdiChild)child;

                                if (FoundMdiChild == this._FrontChild)
                                {
                                    foreach (object descendant in childs.GetChildren(FoundMdiChild, 5))
                                    {
                                        // Exact type comparison, so classes derived from Button
                                        // are never clicked.
                                        if (descendant.GetType() == typeof(Button))
                                        {
                                            if (((Button)descendant).IsDefault && ((Button)descendant).IsVisible && ((Button)descendant).IsEnabled)
                                            {
                                                ((Button)descendant).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                                e.Handled = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Escape first closes the first open top-level submenu and returns without
                    // marking the key handled. Only when no submenu is open does it click the
                    // front child's first enabled cancel button, with no visibility check.
                    case Key.Escape:
                        foreach (MenuItem item in this._MainMenu.Items)
                        {
                            if (item.IsSubmenuOpen)
                            {
                                item.IsSubmenuOpen = false;
                                return;
                            }
                        }

                        foreach (object child in (childs.GetChildren(_MainCanvas, 5)))
                        {
                            if (child.GetType() == typeof(IdeaMdiChild) || child.GetType().BaseType == typeof(IdeaMdiChild))
                            {
                                IdeaMdiChild FoundMdiChild = (IdeaMdiChild)child;

                                if (FoundMdiChild == this._FrontChild)
                                {
                                    foreach (object descendant in childs.GetChildren(FoundMdiChild, 5))
                                    {
                                        if (descendant.GetType() == typeof(Button))
                                        {
                                            if (((Button)descendant).IsCancel && ((Button)descendant).IsEnabled)
                                            {
                                                ((Button)descendant).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Marked handled even when no cancel button was found, so Escape never
                        // goes on to other handlers once it reaches this point.
                        e.Handled = true;
                        break;
                }
            });

            // The menu is built only here or by an explicit BuildMenu call.
            if (_InitUi)
            {
                BuildMenu();
            }

            // JustBorder is captured by the maximize handler and is used without a check whenever
            // MaximizeLabel exists.
            Border JustBorder = this.GetTemplateChild("JustBorder") as Border;
            Label MaximizeLabel = this.GetTemplateChild("MaximizeLabel") as Label;
            Label MinimizeLabel = this.GetTemplateChild("MinimizeLabel") as Label;
            if (MaximizeLabel != null)
            {
                MaximizeLabel.PreviewMouseLeftButtonDown += (s2, e2) =>
                {
                    // Toggles between maximized and normal. The border margin is 0 when maximized
                    // and 0,0,5,5 when normal. On restore the window is centred on the primary
                    // screen: a 1920-wide screen and a 1000-wide window give Left = 960 - 500 =
                    // 460.
                    if (this.WindowState == WindowState.Normal)
                    {
                        JustBorder.Margin = new Thickness(0);
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        JustBorder.Margin = new Thickness(0, 0, 5, 5);
                        this.WindowState =WindowState.Normal;
                        this.Left = System.Windows.SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
                        this.Top = System.Windows.SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
                    }
                };
            }
            if (MinimizeLabel != null)
            {
                MinimizeLabel.PreviewMouseLeftButtonDown += (s2, e2) =>
                {
                    this.WindowState = WindowState.Minimized;
                };
            }

            base.OnApplyTemplate();

        }
        /// <summary>
        /// Reads the menu from "&lt;application name&gt;.loader", a path relative to the current
        /// working directory. It rebuilds _MainMenu and the lookup dictionaries, and then raises
        /// _MenuBuilt.
        /// </summary>
        public void BuildMenu()
        {
            LoaderDataSource = new IdeaDataSourceClass();
            LoaderDataSource.DatabaseType = DatabaseTypesEnum.Sqlite;
            LoaderDataSource.SqliteDbPath = ".\\" + Engines.GetApplicationName + ".loader";
            // First run: creates the SQLite file, the MENUS, MENUITEMS, SUBMENUITEMS, BROWSERS,
            // BrowserButtons and Themes tables, and one Themes row. If the new file cannot be
            // opened, a message is shown and the method returns without building or raising
            // _MenuBuilt.
            if (!File.Exists(".\\" + Engines.GetApplicationName + ".loader"))
            {
                IdeaAdo.CreateSQLiteDb(".\\" + Engines.GetApplicationName + ".loader");
                bool ok0;
                using (IdeaAdo ado = new IdeaAdo(LoaderDataSource, out ok0))
                {
                    if (!ok0)
                    {
                        new IdeaMessage().MessageBox(".loader file is not exist");
                        return;
                    }
                    // Column order matters. BuildMenuItems and BrowserInsert read the query
                    // results by position, not by name.
                    ado.Execute("CREATE TABLE MENUS (ID Integer NOT NULL, NAME TEXT, TARTEEB INTEGER DEFAULT 0, IsVisible Bit, Identifier TEXT UNIQUE, PRIMARY KEY(ID) )", false, 180);
                    ado.Execute("CREATE TABLE MENUITEMS (ID INTEGER NOT NULL, MENUID INTEGER, NAME TEXT, GESTUREKEY TEXT, GESTURECONTROL BIT DEFAULT 0, GESTURESHIFT BIT DEFAULT 0, GESTUREALT BIT DEFAULT 0, GESTUREWIN BIT DEFAULT 0, ICONASSET REAL, TYPE INTEGER, TYPEIDENTIFIER TEXT, IsVisible Bit DEFAULT 1, Identifier TEXT UNIQUE, IsCheckable Bit DEFAULT 0, MyMemo TEXT, PRIMARY KEY(ID) )", false, 180);
                    ado.Execute("CREATE TABLE SUBMENUITEMS (ID INTEGER NOT NULL, MENUID INTEGER, NAME TEXT, GESTUREKEY TEXT, GESTURECONTROL BIT DEFAULT 0, GESTURESHIFT BIT DEFAULT 0, GESTUREALT BIT DEFAULT 0, GESTUREWIN BIT DEFAULT 0, ICONASSET REAL, TYPE INTEGER, TYPEIDENTIFIER TEXT, IsVisible Bit DEFAULT 1, Identifier TEXT UNIQUE, IsCheckable Bit DEFAULT 0, PRIMARY KEY(ID) )", false, 180);
                    ado.Execute("CREATE TABLE BROWSERS (ID Integer NOT NULL, Identifier Text, Title Text, Width Integer, Height Integer, ColumnsTitlesList Text, TableName Text, SelectColumns Text, WhereClause Text, IdIndex Integer, NotToDeleteWhenList Text, ExtraRowsFromOtherTablesToDeleteList Text, SearchColumnName Text, BrowserDataXaml text, IsActiveColumnName text DEFAULT 'IsActive', ColumnsAlignment TEXT, BrowserDataTableName TEXT, BrowserDataCode TEXT, OtherSQL Text, NameIndex INTEGER, BarracudaTablesExcludedFromCache TEXT, BarracudaOrderByClauseAfterUpdate TEXT, HideID bit default 0, AddEditWindow String Default '', PRIMARY KEY(ID) )", false, 180);
                    ado.Execute("CREATE TABLE BrowserButtons (ID INTEGER, BrowserID TEXT, ButtonIdentifer TEXT, ButtonXaml TEXT, ButtonCode TEXT, Tarteeb INTEGER, PRIMARY KEY(ID))", false, 180);
                    ado.Execute("CREATE TABLE Themes (Id INTEGER, Name TEXT UNIQUE, ApplicationBackground TEXT, WindowBackground TEXT, WindowForeground TEXT, WindowForegroundNegative TEXT, Accent1 TEXT, Accent2 TEXT, Accent3 TEXT, IsActive INTEGER NOT NULL DEFAULT 1, PRIMARY KEY(Id))", false, 180);
                    ado.Execute("INSERT INTO Themes (Id, Name, ApplicationBackground, WindowBackground, WindowForeground, WindowForegroundNegative, Accent1, Accent2, Accent3, IsActive) VALUES ('1', 'Wheat', '#E8E8E8', '#E8E8E8', '#000000', '#FFFFFF', '#FF1010', '#8BC24A', '#FEC107', '1');", false, 180);
                }
            }
            bool ok;
            using (IdeaAdo ado = new IdeaAdo(LoaderDataSource, out ok))
            {
                if (ok)
                {
                    // Everything is cleared first so a repeated call rebuilds the menu rather than
                    // appending to it.
                    _MainMenu.Items.Clear();
                    _Menu.Clear();
                    _MenuItems.Clear();
                    _MenuSeparators.Clear();

                    // Menus are ordered by TARTEEB, then ID, and items by ID. Items whose TYPE is
                    // NULL are skipped entirely.
                    DataTable SubMenu = ado.FindDataTable("Select ID, Name, Identifier from Menus Where IsVisible=1 order By Tarteeb, ID ASC", false);
                    DataTable SubMenuItem = ado.FindDataTable("Select MENUID, NAME, GESTUREKEY, GESTURECONTROL, GESTURESHIFT, GESTUREALT, GESTUREWIN, ICONASSET, TYPE, TYPEIDENTIFIER, IDENTIFIER, ID, IsCheckable From MENUITEMS Where Type Is Not Null AND IsVisible=1 Order By Id ASC", false);
                    // The whole sub-item table is passed down, and BuildMenuItems filters it by
                    // each SubMenu row's ID.
                    DataTable SubSubMenuItem = ado.FindDataTable("Select MENUID, NAME, GESTUREKEY, GESTURECONTROL, GESTURESHIFT, GESTUREALT, GESTUREWIN, ICONASSET, TYPE, TYPEIDENTIFIER, IDENTIFIER, ID, IsCheckable From SUBMENUITEMS Where Type Is Not Null AND IsVisible=1 Order By Id ASC", false);
                    foreach (DataRow mItem in SubMenu.Rows)
                    {
                        MenuItem menu = new MenuItem();
                        menu.Header = mItem.ItemArray[1].ToString().Translate();
                        menu.Focusable = false;
                        // Rows are picked by the menu's ID. Clone supplies an empty table with the
                        // same columns when nothing matches, because CopyToDataTable throws on an
                        // empty row array.
                        DataRow[] subRows = SubMenuItem.Select("MENUID=" + mItem.ItemArray[0].ToString());
                        DataTable subChilds = subRows.Length > 0 ? subRows.CopyToDataTable() : SubMenuItem.Clone();
                        BuildMenuItems(menu, subChilds, SubSubMenuItem, this._UserMenuPermission);
                        // Column 2 is the menu's Identifier.
                        if (mItem.ItemArray[2].ToString().Length > 0) //Controlled Command
                        {
                            if (!this._Menu.ContainsKey(mItem.ItemArray[2].ToString()))
                            {
                                this._Menu.Add(mItem.ItemArray[2].ToString(), menu);
                            }
                        }
                        _MainMenu.Items.Add(menu);
                    }
                }
            }

            if (_MenuBuilt != null)
            {
                _MenuBuilt();
            }
        }
        /// <summary>
        /// Looks for this exact instance among the direct canvas children and brings it to front if
        /// found. Equality is by reference, so a child of another type is never matched.
        /// </summary>
        public bool IsLoadedAlready(IdeaMdiChild mdiChild)
        {
            foreach (FrameworkElement xObj in _MainCanvas.Children)
            {
                if (xObj.GetType() == typeof(IdeaMdiChild) || xObj.GetType().BaseType == typeof(IdeaMdiChild))
                {
                    if ((IdeaMdiChild)xObj == mdiChild)
                    {
                        ((IdeaMdiChild)xObj).BringToFront(false);
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Convenience overload that brings the match to front and discards the reference.
        /// </summary>
        public bool IsLoadedAlready(String mdiChildTitle)
        {
            IdeaMdiChild refChild;
            return this.IsLoadedAlready(mdiChildTitle, out refChild, true);
        }
        /// <summary>
        /// Matches by Title. Every match is made focusable and, when BringToFront is true, brought
        /// to front; the out reference holds the last match. As a side effect, every other child
        /// window on the canvas is made non-focusable.
        /// </summary>
        public bool IsLoadedAlready(String mdiChildTitle, out IdeaMdiChild MdiChildRef, bool BringToFront = true)
        {
            bool Result = false;
            IdeaMdiChild RefChild = null;

            foreach (FrameworkElement xObj in _MainCanvas.Children)
            {
                if (xObj.GetType() == typeof(IdeaMdiChild) || xObj.GetType().BaseType == typeof(IdeaMdiChild))
                {
                    if (((IdeaMdiChild)xObj).Title == mdiChildTitle)
                    {
                        ((IdeaMdiChild)xObj).Focusable = true;
                        if (BringToFront)
                        {
                            ((IdeaMdiChild)xObj).BringToFront(false);
                        }
                        RefChild = (IdeaMdiChild)xObj;
                        Result = true;
                    }
                    else
                    {
                        ((IdeaMdiChild)xObj).Focusable = false;
                    }
                }
            }

            MdiChildRef = RefChild;
            return Result;
        }
        /// <summary>
        /// Matches children whose runtime type equals mdiChildType exactly. Non-matching children
        /// are made non-focusable. MdiChildRef is null, not an empty list, when nothing matched.
        /// </summary>
        public bool IsLoadedAlready(Type mdiChildType, out List<IdeaMdiChild> MdiChildRef, bool BringToFront = true)
        {
            MdiChildRef = new List<IdeaMdiChild>();

            foreach (FrameworkElement xObj in _MainCanvas.Children)
            {
                if (xObj.GetType() == typeof(IdeaMdiChild) || xObj.GetType().BaseType == typeof(IdeaMdiChild))
                {
                    if (xObj.GetType() == mdiChildType)
                    {
                        ((IdeaMdiChild)xObj).Focusable = true;
                        if (BringToFront)
                        {
                            ((IdeaMdiChild)xObj).BringToFront(false);
                        }
                        MdiChildRef.Add((IdeaMdiChild)xObj);
                    }
                    else
                    {
                        ((IdeaMdiChild)xObj).Focusable = false;
                    }
                }
            }
            if (MdiChildRef.Count == 0)
            {
                MdiChildRef = null;
                return false;
            }
            return true;
        }
        public List<IdeaMdiChild> GetLoadedChilds(string mdiChildTitle)
        {
            // OfType matches subclasses at any depth, unlike the type test in IsLoadedAlready.
            return this._MainCanvas.Children.OfType<IdeaMdiChild>().Where(p => p.Title == mdiChildTitle).ToList();
        }
        /// <summary>
        /// Closes the window only after the translated "ExitConfirm" prompt returns true.
        /// </summary>
        private void ExitCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (msg.Confirm("ExitConfirm".Translate(), false) == true)
            {
                this.Close();
            }
            else
            {
                return;
            }

        }
        /// <summary>
        /// The parameter is a MenuItem when the command comes from a key gesture, because
        /// NewCommand's InputBinding passes the item. It is the Identifier string when the command
        /// comes from a click. Either way the registered entry in MenusCommandsArray is looked up
        /// and its method invoked.
        /// </summary>
        private void CodeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string Item;
            MenuItem mitem = null;
            if (e.Parameter.GetType() == typeof(MenuItem))
            {
                Item = ((MenuItem)e.Parameter).CommandParameter.ToString();
                mitem = (MenuItem)e.Parameter;
            }
            else
            {
                Item = e.Parameter.ToString();
                if (IdeaMdiParentMenuCommands.MenusCommandsArray.ContainsKey(Item))
                {
                    // For a string parameter the MenuItem is taken from the entry, which
                    // BuildMenuItems filled in while building the menu.
                    mitem = IdeaMdiParentMenuCommands.MenusCommandsArray[Item].Menu;
                }
            }
            if (IdeaMdiParentMenuCommands.MenusCommandsArray.ContainsKey(Item))
            {
                if (mitem != null)
                {
                    // Invoked with a null target, so the registered method must be static and take
                    // the MenuItem as its single argument.
                    IdeaMdiParentMenuCommands.MenusCommandsArray[Item].Method.Invoke(null, new object[] { mitem });
                }
                else
                {
                    System.Windows.MessageBox.Show("could not retrieve menuItem in CodeCommand");
                }
            }
            else
            {
                System.Windows.MessageBox.Show("can't found " + Item);
            }
        }
        /// <summary>
        /// Loads "&lt;name&gt;.xaml" as an IdeaMdiChild. It then adds it to the canvas or, once the
        /// copy limit is reached, cycles, focuses, refreshes or replaces the open copies that share
        /// its title.
        /// </summary>
        private void WindowCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string MdiChildName = "";//Url child form
            try
            {
                // A MenuItem parameter without a CommandParameter comes from a key gesture on an
                // item whose TYPEIDENTIFIER was empty.
                if (e.Parameter == null || (e.Parameter is MenuItem && ((MenuItem)e.Parameter).CommandParameter == null))
                {
                    System.Windows.MessageBox.Show("WindowCommand Error: TypeIdentifier was not set");
                    return;
                }
                if (e.Parameter.GetType() == typeof(MenuItem))
                {
                    MdiChildName = ((MenuItem)e.Parameter).CommandParameter.ToString();
                }
                else
                {
                    MdiChildName = e.Parameter.ToString();
                }
                // A missing resource throws IOException, which the catch below reports. Any other
                // exception, such as a XAML root that is not an IdeaMdiChild, propagates.
                IdeaMdiChild newWindow = (IdeaMdiChild)Application.LoadComponent(new Uri(MdiChildName + ".xaml", UriKind.Relative));
                // An empty Title is replaced by the menu header, so copies opened from the same
                // menu item share a title and are counted together.
                if (string.IsNullOrEmpty(newWindow.Title) && (e.Parameter as MenuItem ?? e.OriginalSource as MenuItem) is MenuItem menuItem) newWindow.Title = menuItem.Header.ToString();
                List<IdeaMdiChild> instances = this.GetLoadedChilds(newWindow.Title);
                // A copy is added while the open count is at most _AllowedCopies. With
                // _AllowedCopies = 1, a second copy is added when one is open, and a third request
                // goes to the branch below.
                if (instances.Count <= newWindow._AllowedCopies)
                {
                    _MainCanvas.Children.Add(newWindow);
                }
                else
                {
                    // When no child is in front, the freshly loaded window is simply not added.
                    if (_FrontChild != null)
                    {
                        if (instances.Contains(_FrontChild))
                        {
                            // Cycles through the open copies. With _AllowedCopies = 2, three
                            // copies open and the front at index 1, index 2 is brought forward.
                            // With the front at index 2, the index resets to -1 and copy 0 comes
                            // forward. Because the index is below _AllowedCopies and Count is
                            // above it, index + 1 is always in range.
                            int itemControl = instances.IndexOf(_FrontChild);
                            if (itemControl >= newWindow._AllowedCopies)
                            {
                                itemControl = -1;
                            }
                            var child = instances.ElementAt(itemControl + 1);
                            // When the front child is the first copy, the second copy is the one
                            // that is focused, refreshed or replaced.
                            if (itemControl != 0)
                            {
                                child.BringToFront(false);
                            }
                            else if (newWindow._IfLoadedWhenRequestedFocus)
                            {
                                child.BringToFront(false);
                                newWindow.Close();
                                newWindow = null;
                            }
                            else
                            {
                                if (child._RefreshDataAsync != null)
                                {
                                    // The async refresh is started on the thread pool and not
                                    // awaited, so any failure in it goes unobserved here.
                                    Task.Run(() =>
                                    {
                                        return child._RefreshDataAsync();
                                    });
                                }
                                else if (child._RefreshData != null)
                                {
                                    child._RefreshData();
                                }
                                else
                                {
                                    // A copy with no refresh delegate is closed and replaced by
                                    // the newly loaded window.
                                    child.Close();
                                    _MainCanvas.Children.Add(newWindow);
                                }
                            }
                        }
                        else
                        {
                            // The front child is not one of the copies, so the first copy is
                            // brought forward and then focused, refreshed or replaced by the same
                            // rules.
                            instances[0].BringToFront(false);
                            if (newWindow._IfLoadedWhenRequestedFocus)
                            {
                                newWindow.Close();
                                newWindow = null;
                            }
                            else
                            {
                                if (instances[0]._RefreshDataAsync != null)
                                {
                                    Task.Run(() =>
                                    {
                                        return instances[0]._RefreshDataAsync();
                                    });
                                }
                                else if (instances[0]._RefreshData != null)
                                {
                                    instances[0]._RefreshData();
                                }
                                else
                                {
                                    instances[0].Close();
                                    _MainCanvas.Children.Add(newWindow);
                                }

                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                System.Windows.MessageBox.Show("Error:\nReource [" + MdiChildName + ".xaml] not found");
            }
        }
        /// <summary>
        /// Loads a BROWSERS row by Identifier, with quotes doubled to keep the SQL literal intact.
        /// It reuses an open holder whose title matches and which has a refresh delegate. Otherwise
        /// it builds an IdeaBrowser from the row and adds a new holder to the canvas.
        /// </summary>
        public void BrowserInsert(string Identifier)
        {
            bool ok;
            DataTable BrowserDt;
            using (IdeaAdo ado = new IdeaAdo(LoaderDataSource, out ok))
            {
                if (!ok)
                {
                    msg.MessageBox("LoaderDataSource Connection failed");
                    return;
                }
                // Result positions: 0 Identifier, 1 Title, 2 Width, 3 Height, 4 ColumnsTitlesList,
                // 5 TableName, 6 SelectColumns, 7 WhereClause, 8 IdIndex, 9 NotToDeleteWhenList,
                // 10 ExtraRowsFromOtherTablesToDeleteList, 11 SearchColumnName, 12
                // BrowserDataXaml, 13 IsActiveColumnName, 14 ColumnsAlignment, 15
                // BrowserDataTableName, 16 BrowserDataCode, 17 OtherSQL, 18–21 the remaining
                // columns in query order.
                BrowserDt = ado.FindDataTable("Select Identifier, Title, Width, Height, ColumnsTitlesList, TableName, SelectColumns, WhereClause, IdIndex, NotToDeleteWhenList, ExtraRowsFromOtherTablesToDeleteList, SearchColumnName, BrowserDataXaml, IsActiveColumnName, ColumnsAlignment, BrowserDataTableName, BrowserDataCode, OtherSQL, BarracudaTablesExcludedFromCache, BarracudaOrderByClauseAfterUpdate, HideID, AddEditWindow From BROWSERS Where Identifier = '" + (Identifier ?? "").Replace("'", "''") + "'", false);
            }

            if (BrowserDt.Rows.Count == 0)
            {
                msg.MessageBox("Browser Identifier " + Identifier + " not found");
                return;
            }
            IdeaMdiChild LoadedBrowserHolder;
            // The matching holder is also brought to front here. A match without either refresh
            // delegate falls through and a second holder is created.
            if (this.IsLoadedAlready(BrowserDt.Rows[0].ItemArray[1].ToString().Translate(), out LoadedBrowserHolder))
            {
                if (LoadedBrowserHolder._RefreshDataAsync != null)
                {
                    Task.Run(() =>
                    {
                        return LoadedBrowserHolder._RefreshDataAsync();
                    });
                    return;
                }
                else if (LoadedBrowserHolder._RefreshData != null)
                {
                    LoadedBrowserHolder._RefreshData();
                    return;
                }
            }

            // Each '|'-separated part must parse as a TextAlignment name. For example,
            // "Left|Right|Center" gives three alignments, while an empty column throws.
            List<TextAlignment> colAlignments = new List<string>(BrowserDt.Rows[0].ItemArray[14].ToString().Split('|').AsEnumerable()).ConvertAll(x => (TextAlignment)Enum.Parse(typeof(TextAlignment), x));

            // Stays null when the column is empty, rather than becoming an empty list.
            List<string> tablesExcludedFromCache = null;
            if (BrowserDt.Rows[0].ItemArray[18].ToString().Length > 0)
            {
                tablesExcludedFromCache = new List<string>(BrowserDt.Rows[0].ItemArray[18].ToString().Split('|').AsEnumerable());
            }

            // Column 10 drops empty parts but column 9 keeps them, so an empty column 9 becomes a
            // list holding one empty string while an empty column 10 becomes an empty list.
            // Columns 2 and 8 must hold integers for int.Parse.
            IdeaBrowser Browser = new IdeaBrowser(
                BrowserDt.Rows[0].ItemArray[0].ToString(),
                BrowserDt.Rows[0].ItemArray[1].ToString(),
                new List<string>(BrowserDt.Rows[0].ItemArray[4].ToString().Split('|')
                .AsEnumerable()), colAlignments,
                BrowserDt.Rows[0].ItemArray[5].ToString(),
                BrowserDt.Rows[0].ItemArray[15].ToString(),
                new List<string>(BrowserDt.Rows[0].ItemArray[6].ToString().Split('|').AsEnumerable()),
                BrowserDt.Rows[0].ItemArray[7].ToString(),
                BrowserDt.Rows[0].ItemArray[17].ToString(),
                int.Parse(BrowserDt.Rows[0].ItemArray[8].ToString()),
                BrowserDt.Rows[0].ItemArray[12].ToString(),
                BrowserDt.Rows[0].ItemArray[16].ToString(),
                int.Parse(BrowserDt.Rows[0].ItemArray[2].ToString()),
                BrowserDt.Rows[0].ItemArray[13].ToString(),
                BrowserDt.Rows[0].ItemArray[11].ToString(),
                new List<string>(BrowserDt.Rows[0].ItemArray[9].ToString().Split('|').AsEnumerable()),
                new List<string>(BrowserDt.Rows[0].ItemArray[10].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)), IdeaSettings.MasterDataSource,
                tablesExcludedFromCache, BrowserDt.Rows[0].ItemArray[19].ToString(), BrowserDt.Rows[0].ItemArray[20].ToBool(), BrowserDt.Rows[0].ItemArray[21].ToString());
            Browser.SelectedRow = 0;
            IdeaMdiChild browserHolder = new IdeaMdiChild();
            browserHolder.Content = Browser;
            browserHolder.Title = BrowserDt.Rows[0].ItemArray[1].ToString().Translate();
            // A NaN width lets the holder size to its content. The height comes from column 3.
            browserHolder.Width = double.NaN;
            browserHolder.Height = int.Parse(BrowserDt.Rows[0].ItemArray[3].ToString());
            // Data is loaded on Loaded, and the refresh delegate is only assigned then. Until the
            // holder has loaded once, BrowserInsert finds no delegate for it.
            browserHolder.Loaded += (s1, e1) =>
            {
                Browser.LoadData(false);
                browserHolder._RefreshDataAsync = async () =>
                {
                    await Task.Run(() =>
                    {
                        Browser.LoadData(false);
                    });
                };
            };
            _MainCanvas.Children.Add(browserHolder);

        }
        /// <summary>
        /// Like CodeCommand, receives either the MenuItem from a key gesture or the TYPEIDENTIFIER
        /// from a click, and hands its string form to BrowserInsert.
        /// </summary>
        private void BrowserCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string TypeIdentifier = "";
            if (e.Parameter == null)
            {
                System.Windows.MessageBox.Show("BrowserCommand Error: TypeIdentifier was not set");
                return;
            }
            if (e.Parameter.GetType() == typeof(MenuItem))
            {
                TypeIdentifier = ((MenuItem)e.Parameter).CommandParameter.ToString();
            }
            else
            {
                TypeIdentifier = e.Parameter.ToString();
            }
            BrowserInsert(TypeIdentifier);
        }
        /// <summary>
        /// Code-built menu alternative to BuildMenu. The new menu becomes lastMenu, so the
        /// _AddMenuItem calls that follow append into it. Nothing happens before the template is
        /// applied.
        /// </summary>
        public void _AddMenu(string MenuText)
        {
            if (_MainMenu != null)
            {
                MenuItem Menu = new MenuItem();
                Menu.Header = MenuText;
                _MainMenu.Items.Add(Menu);
                this.lastMenu = Menu;
            }
        }
        MenuItem lastMenu;
        /// <summary>
        /// The window name becomes the command parameter, so WindowCommand loads a fresh instance
        /// from "&lt;name&gt;.xaml" on each use. Nothing is added until an _AddMenu call has
        /// succeeded.
        /// </summary>
        public void _AddMenuItemWindow(string MenuText, string MdiChildWindowName, string MenuIconPath = null, KeyGesture kg = null)
        {
            IdeaMdiChild NewChildWindow;
            if (lastMenu != null)
            {
                NewChildWindow = (IdeaMdiChild)Application.LoadComponent(new Uri(MdiChildWindowName + ".xaml", UriKind.Relative));
                lastMenu.Items.Add(NewMenu(MenuText, WindowCommand, null, MenuIconPath, kg, MdiChildWindowName));
            }
        }
        /// <summary>
        /// The given instance itself becomes the command parameter.
        /// </summary>
        public void _AddMenuItemWindow(string MenuText, IdeaMdiChild MdiChildWindow, string MenuIconPath = null, KeyGesture kg = null)
        {
            if (lastMenu != null)
            {
                lastMenu.Items.Add(NewMenu(MenuText, WindowCommand, null, MenuIconPath, kg, MdiChildWindow));
            }
        }
        /// <summary>
        /// The browser object becomes the command parameter. BrowserCommand takes its ToString
        /// value as the browser Identifier.
        /// </summary>
        public void _AddMenuItemBrowser(string MenuText, BrowserObject browserObject, string MenuIconPath = null, KeyGesture kg = null)
        {
            if (lastMenu != null)
            {
                lastMenu.Items.Add(NewMenu(MenuText, BrowserCommand, null, MenuIconPath, kg, browserObject));
            }
        }
        public void _AddMenuItemExit(string MenuText, string MenuIconPath = null, KeyGesture kg = null)
        {
            if (lastMenu != null)
            {
                lastMenu.Items.Add(NewMenu(MenuText, ExitCommand, null, MenuIconPath, kg, true));
            }
        }
        /// <summary>
        /// Overwritten on every NewMenu call, so it only ever holds the most recently created
        /// command.
        /// </summary>
        RoutedCommand CustomCommand;
        /// <summary>
        /// Each item gets its own RoutedCommand, bound on this window to the given handler, with
        /// the parameter that handler receives on a click.
        /// </summary>
        private MenuItem NewMenu(string Header, ExecutedRoutedEventHandler CommandExecuted, string MenuName = null, string MenuIconPath = null, KeyGesture kg = null, object commandParameter = null)
        {
            MenuItem subItem = new MenuItem();
            subItem.Header = Header;
            if (MenuName != null)
            {
                subItem.Name = MenuName;
            }
            if (MenuIconPath != null)
            {
                subItem.Icon = new Image { Source = new BitmapImage(new Uri(MenuIconPath, UriKind.Relative)) };
            }

            if (kg != null)
            {
                // Display text only. With Control and Shift and Key S, Modifiers.ToString() gives
                // "Control, Shift", which becomes "Ctrl+Shift+S"; with no modifiers the text is
                // just "S".
                subItem.InputGestureText = kg.Modifiers.ToString().CompareTo("None") == 0 ? kg.Key.ToString() : kg.Modifiers.ToString().Replace(", ", "+").Replace("Control", "Ctrl") + "+" + kg.Key.ToString();
            }
            CustomCommand = new RoutedCommand();

            if (kg != null)
            {
                // With a gesture, the window also gets an InputBinding, and the handler then
                // receives the MenuItem rather than commandParameter.
                subItem.Command = NewCommand(subItem, CustomCommand, CommandExecuted, kg, commandParameter);

            }
            else
            {
                subItem.Command = NewCommand(subItem, CustomCommand, CommandExecuted);
            }
            subItem.CommandParameter = commandParameter;

            return subItem;
        }
        /// <summary>
        /// Binds the command on the window and adds a window-level key gesture whose parameter is
        /// the MenuItem. This lets the gesture work while the menu is closed.
        /// </summary>
        private ICommand NewCommand(MenuItem menuItem, ICommand command, ExecutedRoutedEventHandler executed, KeyGesture kg, object commandParameter = null)
        {
            CommandBinding CustomCommandBinding = new CommandBinding(command, executed);
            this.CommandBindings.Add(CustomCommandBinding);
            CustomCommandBinding.CanExecute += (s1, e1) =>
            {
                // CanExecute is only set when the item sits inside another MenuItem. A disabled
                // parent or a collapsed item blocks it; otherwise it follows the item's own
                // IsEnabled.
                DependencyObject doParent = menuItem.Parent;
                if (doParent.GetType() == typeof(MenuItem))
                {
                    if ((!((MenuItem)doParent).IsEnabled) || (menuItem.Visibility == Visibility.Collapsed))
                    {
                        e1.CanExecute = false;
                        return;
                    }
                    e1.CanExecute = menuItem.IsEnabled;
                }
            };

            InputBinding CustomInputBinding;
            CustomInputBinding = new InputBinding(command, kg);
            CustomInputBinding.CommandParameter = menuItem;
            this.InputBindings.Add(CustomInputBinding);
            return command;
        }
        /// <summary>
        /// Overload used for items with no gesture: only the command binding is added.
        /// </summary>
        private ICommand NewCommand(MenuItem menuItem, ICommand command, ExecutedRoutedEventHandler executed)
        {
            CommandBinding CustomCommandBinding;
            CustomCommandBinding = new CommandBinding(command, executed);
            this.CommandBindings.Add(CustomCommandBinding);

            return command;
        }

        /// <summary>
        /// Builds the items of one menu from rows whose positions are 0 MENUID, 1 NAME, 2
        /// GESTUREKEY, 3–6 the Control, Shift, Alt and Win flags, 8 TYPE, 9 TYPEIDENTIFIER, 10
        /// IDENTIFIER, 11 ID and 12 IsCheckable. Rows with an identifier are registered in
        /// _MenuItems or _MenuSeparators.
        /// </summary>
        private void BuildMenuItems(MenuItem M, DataTable dt, DataTable SubSubMenu, List<UserMenuPermission> allowence)
        {
            foreach (DataRow drSub in dt.Rows)
            {
                KeyGesture Kg = null;
                if (drSub[2].ToString().Length > 0)
                {
                    // The key name is parsed ignoring case. Columns 3–6 are cast straight to bool,
                    // so they must not be NULL when a key is set.
                    Key cKey = (Key)Enum.Parse(typeof(Key), drSub[2].ToString(), true);
                    Kg = new KeyGesture(cKey, (((bool)drSub[3] == true) ? ModifierKeys.Control : ModifierKeys.None) | (((bool)drSub[4] == true) ? ModifierKeys.Shift : ModifierKeys.None) | (((bool)drSub[5] == true) ? ModifierKeys.Alt : ModifierKeys.None) | (((bool)drSub[6] == true) ? ModifierKeys.Windows : ModifierKeys.None));
                }
                bool Allowed = false;
                // Permission defaults to denied. It is granted only by an entry whose MenuItemID
                // equals the row's ID and whose IsEnabled is true.
                if (allowence != null && allowence.Count > 0)
                {
                    UserMenuPermission um = allowence.Where(p => p.MenuItemID == drSub[11].ToInt()).FirstOrDefault();
                    if (um != null)
                    {
                        Allowed = um.IsEnabled;
                    }
                }
                MenuItem addedItem = null;
                Separator addedSeparator = null;
                switch ((MenuTypes)int.Parse(drSub.ItemArray[8].ToString()))
                {
                    case MenuTypes.Separator:
                        Separator mSep = new Separator();
                        addedSeparator = mSep;
                        M.Items.Add(mSep);
                        break;
                    case MenuTypes.ExitApplication:
                        MenuItem xItem = NewMenu(drSub[1].ToString().Translate(), ExitCommand, ((drSub[10] == null) ? null : drSub[10].ToString()), null, Kg);
                        addedItem = xItem;
                        M.Items.Add(xItem);
                        break;
                    case MenuTypes.Browser:
                        // Without permission the item is shown disabled, with no handler, no
                        // gesture and no parameter.
                        if (!this._UserIsAdmin && !Allowed)
                        {
                            MenuItem bMenuItem = NewMenu(drSub[1].ToString().Translate(), null, ((drSub[10] == null) ? null : drSub[10].ToString()), null, null);
                            addedItem = bMenuItem;
                            bMenuItem.IsEnabled = false;
                            M.Items.Add(bMenuItem);
                        }
                        else
                        {
                            // An empty TYPEIDENTIFIER leaves the parameter null, which
                            // WindowCommand and BrowserCommand report as "TypeIdentifier was not
                            // set".
                            MenuItem bMenuItem = NewMenu(drSub[1].ToString().Translate(), BrowserCommand, ((drSub[10] == null) ? null : drSub[10].ToString()), null, Kg, ((drSub[9].ToString().Length > 0) ? drSub[9] : null));
                            addedItem = bMenuItem;
                            M.Items.Add(bMenuItem);
                        }
                        break;
                    case MenuTypes.MdiChildWindow:
                        if (!this._UserIsAdmin && !Allowed)
                        {
                            MenuItem wMenuItem = NewMenu(drSub[1].ToString().Translate(), null, ((drSub[10] == null) ? null : drSub[10].ToString()), null, null);
                            addedItem = wMenuItem;
                            wMenuItem.IsEnabled = false;
                            M.Items.Add(wMenuItem);
                        }
                        else
                        {
                            MenuItem wMenuItem = NewMenu(drSub[1].ToString().Translate(), WindowCommand, ((drSub[10] == null) ? null : drSub[10].ToString()), null, Kg, ((drSub[9].ToString().Length > 0) ? drSub[9] : null));
                            addedItem = wMenuItem;
                            M.Items.Add(wMenuItem);
                        }
                        break;
                    case MenuTypes.Code:
                        // A Code row without an Identifier shows a deferred message and returns,
                        // which also skips every later row of this table.
                        if (drSub[10].ToString().Length == 0)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                System.Windows.MessageBox.Show("Developer Note: MenuType.CodeCommand must have Identifier");
                            }));
                            return;
                        }
                        if (!this._UserIsAdmin && !Allowed)
                        {
                            MenuItem cMenuItem = NewMenu(drSub[1].ToString().Translate(), null, ((drSub[10] == null) ? null : drSub[10].ToString()), null, null, null);
                            // The item is linked to its command entry even when disabled, so code
                            // holding the entry can still reach the item.
                            if (IdeaMdiParentMenuCommands.MenusCommandsArray.ContainsKey(drSub[10].ToString())) IdeaMdiParentMenuCommands.MenusCommandsArray[drSub[10].ToString()].Menu = cMenuItem;
                            cMenuItem.IsEnabled = false;
                            addedItem = cMenuItem;
                            M.Items.Add(cMenuItem);
                        }
                        else
                        {
                            MenuItem cMenuItem;
                            // Checkable items are always built without a gesture; a gesture on
                            // such a row only triggers the warning.
                            if ((drSub[12]).ToBool())
                            {
                                if (Kg != null)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        System.Windows.MessageBox.Show("IsCheckable menuItem having gesture not allowed");
                                    }));
                                }
                                cMenuItem = NewMenu(drSub[1].ToString().Translate(), CodeCommand, ((drSub[10] == null) ? null : drSub[10].ToString()), null, null, drSub[10].ToString());
                            }
                            else
                            {
                                // The Identifier is the click parameter that CodeCommand looks up
                                // in MenusCommandsArray.
                                cMenuItem = NewMenu(drSub[1].ToString().Translate(), CodeCommand, ((drSub[10] == null) ? null : drSub[10].ToString()), null, Kg, drSub[10].ToString());
                            }

                            if (IdeaMdiParentMenuCommands.MenusCommandsArray.ContainsKey(drSub[10].ToString())) IdeaMdiParentMenuCommands.MenusCommandsArray[drSub[10].ToString()].Menu = cMenuItem;
                            cMenuItem.IsCheckable = (drSub[12]).ToBool();
                            addedItem = cMenuItem;
                            M.Items.Add(cMenuItem);
                        }
                        break;
                    // Children come from SUBMENUITEMS rows whose MENUID equals this row's ID. The
                    // recursive call passes no sub-sub table, so nesting stops at this level, and
                    // the submenu item itself is not registered in _MenuItems.
                    case MenuTypes.SubMenu:
                        MenuItem menu = new MenuItem();
                        menu.Header = drSub[1].ToString().Translate();
                        DataRow[] drSubSub = SubSubMenu != null ? SubSubMenu.Select("MENUID = " + drSub.ItemArray[11].ToString()) : new DataRow[0];
                        if (drSubSub.Count() > 0)
                        {
                            DataTable dtSub = drSubSub.CopyToDataTable();
                            BuildMenuItems(menu, dtSub, null, allowence);
                        }
                        M.Items.Add(menu);
                        break;
                }
                // Registration is first-wins. If MENUITEMS and SUBMENUITEMS both use one
                // identifier, the later item is disabled and a warning is queued on the
                // dispatcher, and only the first is kept.
                if (drSub[10].ToString().Length > 0)
                {
                    if (addedItem != null || addedSeparator != null)
                    {
                        if (this._MenuItems.ContainsKey(drSub[10].ToString()) || this._MenuSeparators.ContainsKey(drSub[10].ToString()))
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (addedItem != null)
                                {
                                    addedItem.IsEnabled = false;
                                }
                                System.Windows.MessageBox.Show("Found duplicate SubMenukey " + drSub[10].ToString());
                            }));
                        }
                        else if (addedSeparator == null)
                        {
                            this._MenuItems.Add(drSub[10].ToString(), addedItem);
                        }
                        else
                        {
                            this._MenuSeparators.Add(drSub[10].ToString(), addedSeparator);
                        }
                    }
                }
            }
        }
    }

}
