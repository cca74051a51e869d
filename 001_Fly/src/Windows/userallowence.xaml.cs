/*
 * Edits which menu items one user may use. On Loaded it reads that user's UsersAllowence rows,
 * then builds a checkable copy of the application menu from the Menus, MENUITEMS and SUBMENUITEMS
 * tables of a local Sqlite file, keeping only menus and items the main window currently shows.
 * Each leaf item's Name holds "m" plus its menu item ID, and its Tag keeps its starting check
 * state. On save, each item whose check state differs from its Tag queues an INSERT or DELETE. The
 * user's rows are then read back, stored through Users, applied to the main window's menu when the
 * edited user is the current one, and announced over the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using Privemex.Framework;
using Newtonsoft.Json;

namespace Fly
{
    /// <summary>
    /// Interaction logic for UserAllowence.xaml
    /// </summary>
    public partial class UserAllowence : IdeaWindow
    {
        /// <summary>
        /// The user whose permissions are edited; both the load query and every save statement use
        /// it, so it must be set before the window loads.
        /// </summary>
        public int UserID { get; set; }

        public UserAllowence()
        {
            InitializeComponent();
            // The menu is built on Loaded, not in the constructor, so a UserID assigned after
            // construction but before showing is already in place.
            Loaded += UserAllowence_Loaded;
        }


        /// <summary>
        /// Fills MainMenu with one header per visible top-level menu, holding leaves, separators
        /// and nested submenus, each leaf checked according to the user's allowance rows.
        /// </summary>
        private void UserAllowence_Loaded(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            IdeaDataSourceClass dataSource = new IdeaDataSourceClass();
            dataSource.DatabaseType = DatabaseTypesEnum.Sqlite;
            // The Sqlite database is a file in the current directory, named after the application
            // with a ".loader" extension.
            dataSource.SqliteDbPath = @".\" + Engines.GetApplicationName + ".loader";
            DataTable allow = null;

            // Allowance rows come through IdeaBulkSql's Results event rather than the Sqlite
            // source; while allow is null or empty, every item starts unchecked.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, false, "");
            if (bulk.OpenConnection(true))
            {
                bulk.Results += (s2, e2) =>
                    {
                        // Gets[0] is the result of the single Get queued just below.
                        allow = e2.Result.Gets[0].Table;
                    };
                bulk.Get("SELECT MenuItemID, UserID, IsEnabled FROM UsersAllowence Where UserID=" + UserID);
                bulk.Execute();
            }


            // result tells whether the Sqlite connection opened; when it is false, MainMenu stays
            // empty.
            using (IdeaAdo adoEvent = new IdeaAdo(dataSource, out bool result))
            {
                if (result)
                {
                    DataTable Menus = adoEvent.FindDataTable("Select ID, Name, Identifier from Menus Where IsVisible=1 order By Tarteeb, ID ASC");
                    DataTable MenuItems = adoEvent.FindDataTable("Select MENUID, NAME, GESTUREKEY, GESTURECONTROL, GESTURESHIFT, GESTUREALT, GESTUREWIN, ICONASSET, TYPE, TYPEIDENTIFIER, IDENTIFIER, ID, IsCheckable From MENUITEMS Where Type Is Not Null AND IsVisible=1 Order By Id ASC");
                    // All visible typed submenu rows are read once and filtered per parent in
                    // memory, not queried again for every nested item.
                    DataTable SubMenus = adoEvent.FindDataTable("Select MENUID, NAME, GESTUREKEY, GESTURECONTROL, GESTURESHIFT, GESTUREALT, GESTUREWIN, ICONASSET, TYPE, TYPEIDENTIFIER, IDENTIFIER, ID, IsCheckable From SUBMENUITEMS Where Type Is Not Null AND IsVisible=1 Order By Id ASC");
                    foreach (DataRow Menu in Menus.Rows)
                    {
                        // A top-level menu is kept only while the main window's own menu with the
                        // same Identifier is visible.
                        if (((MainWindow)System.Windows.Application.Current.MainWindow)._Menu[Menu["Identifier"].ToString()].IsVisible)
                        {
                            MenuItem menuHeader = new MenuItem();
                            menuHeader.Header = Menu.ItemArray[1].ToString().Translate();
                            // Column positions used below follow this select list: 1 is NAME, 8 is
                            // TYPE and 11 is ID. This query does not exclude a null TYPE, so such
                            // rows are skipped by the empty-TYPE check further down.
                            DataTable tmp = adoEvent.FindDataTable($"Select MENUID, NAME, GESTUREKEY, GESTURECONTROL, GESTURESHIFT, GESTUREALT, GESTUREWIN, ICONASSET, TYPE, TYPEIDENTIFIER, IDENTIFIER, ID From MENUITEMS Where IsVisible=1 AND MENUID={Menu.ItemArray[0].ToString()} Order By Id ASC");
                            foreach (DataRow subMenu in tmp.Rows)
                            {
                                // The condition short-circuits: rows with an empty Identifier or
                                // TYPE "0" are kept without consulting _MenuItems; any other row
                                // needs the main window's item with that Identifier to be Visible.
                                if (subMenu["Identifier"].ToString().Length == 0
                                     || subMenu["TYPE"].ToString() == "0"
                                     || ((MainWindow)System.Windows.Application.Current.MainWindow)._MenuItems[subMenu["Identifier"].ToString()].Visibility == Visibility.Visible)
                                {

                                    bool isAllowed = false;
                                    if (allow != null && allow.Rows.Count > 0)
                                    {
                                        // Finds this item's allowance row by its ID. Only the
                                        // first match counts, and its IsEnabled text goes through
                                        // bool.Parse, so "True" gives a checked item.
                                        DataRow[] rows = allow.Select($"MenuItemID={subMenu[11].ToString()}");
                                        if (rows.Length > 0)
                                        {
                                            isAllowed = bool.Parse(rows[0].ItemArray[2].ToString());
                                        }
                                    }
                                    if (subMenu.ItemArray[8].ToString().Length != 0)
                                    {
                                        // TYPE picks the shape: SubMenu gives a nested header
                                        // filled from SUBMENUITEMS rows whose MENUID equals this
                                        // item's ID, Separator gives a Separator, and any other
                                        // value gives a checkable leaf.
                                        if (int.Parse(subMenu.ItemArray[8].ToString()) == (int)MenuTypes.SubMenu)
                                        {
                                            MenuItem subMenuItem = new MenuItem() { Header = subMenu[1].ToString().Translate() };
                                            DataRow[] subMenuRows = SubMenus.Select($"MENUID = {subMenu.ItemArray[11].ToString()}");
                                            if (subMenuRows.Count() > 0)
                                            {
                                                foreach (DataRow subsubmenu in subMenuRows.CopyToDataTable().Rows)
                                                {
                                                    // Each nested child is looked up in allow by its own
                                                    // ID, the same way as top-level items.
                                                    bool subItemAllowed = false;
                                                    if (allow != null && allow.Rows.Count > 0)
                                                    {
                                                        DataRow[] rows = allow.Select($"MenuItemID={subsubmenu[11].ToString()}");
                                                        if (rows.Length > 0)
                                                        {
                                                            subItemAllowed = bool.Parse(rows[0].ItemArray[2].ToString());
                                                        }
                                                    }
                                                    if (int.Parse(subsubmenu.ItemArray[8].ToString()) ==
                                                        (int)MenuTypes.Separator)
                                                    {
                                                        subMenuItem.Items.Add(new Separator());
                                                    }
                                                    else
                                                    {
                                                        MenuItem menuItem = NewMenu(subsubmenu[1].ToString().Translate(), subsubmenu[11].ToInt(), subItemAllowed);
                                                        subMenuItem.Items.Add(menuItem);
                                                    }
                                                }
                                            }
                                            // The nested header is added even when no child rows
                                            // matched.
                                            menuHeader.Items.Add(subMenuItem);
                                        }
                                        else if (int.Parse(subMenu.ItemArray[8].ToString()) == (int)MenuTypes.Separator)
                                        {
                                            menuHeader.Items.Add(new Separator());
                                        }
                                        else
                                        {
                                            MenuItem menuItem = NewMenu(subMenu[1].ToString().Translate(), subMenu[11].ToInt(), isAllowed);
                                            menuHeader.Items.Add(menuItem);
                                        }
                                    }
                                }
                            }
                            MainMenu.Items.Add(menuHeader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The "m" prefix keeps Name a valid element name and lets SaveButton_Click take the ID
        /// back with Substring(1); ID 42 gives "m42". Tag holds the starting state so that only
        /// changed items are saved.
        /// </summary>
        private MenuItem NewMenu(string Header, int MenuID, bool IsChecked)
        {
            return new MenuItem()
            {
                Header = Header,
                Name = "m" + MenuID,
                Tag = IsChecked,
                IsCheckable = true,
                IsChecked = IsChecked
            };
        }



        /// <summary>
        /// Closes without saving, so any check changes are discarded.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Walks MainMenu two levels deep, matching the shape built on load, and queues one
        /// statement for each item whose check state changed.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true, "");
            if (bulk.OpenConnection(false))
            {
                bulk.Results += (s1, e1) =>
                    {
                        // The handler's work is posted through Dispatcher.BeginInvoke, so the
                        // window and the main menu are touched on the UI thread whichever thread
                        // raises Results.
                        Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (!e1.Result.IsSuccessful)
                                    {
                                        // On failure the window stays open, so the user can try
                                        // again.
                                        new IdeaMessage().MessageBox("errorSavingData".Translate());
                                        return;
                                    }
                                    // When the user is not found, nothing is stored or announced,
                                    // but the window still closes.
                                    if (Users.TryGetUser(UserID, out Users.UserClass user))
                                    {
                                        System.Collections.Generic.List<Privemex.Framework.UserMenuPermission> pm = new System.Collections.Generic.List<Privemex.Framework.UserMenuPermission>();
                                        // Gets[0] is the SELECT queued at the end of this method;
                                        // the INSERT and DELETE statements add no entries here.
                                        foreach (DataRow row in e1.Result.Gets[0].Table.Rows)
                                        {
                                            Privemex.Framework.UserMenuPermission userMenuPermission = new Privemex.Framework.UserMenuPermission()
                                            {
                                                MenuItemID = row["MenuItemID"].ToInt(),
                                                IsEnabled = row["IsEnabled"].ToBool(),
                                                RowID = row["ID"].ToInt()
                                            };
                                            pm.Add(userMenuPermission);
                                        }
                                        // Menus is replaced entirely by the rows read back, so it
                                        // matches the table after the changes.
                                        user.Menus = pm;
                                        if (Users.Exists(UserID))
                                        { Users.Update(user); }
                                        else
                                        { Users.Add(user); }
                                        // The live menu is rebuilt at once only when the edited
                                        // user is the signed-in one; other users' changes are only
                                        // stored and announced.
                                        if (user.Id == Users.CurrentUser.Id)
                                        {
                                            if (Application.Current.MainWindow is IdeaMdiParent mdi)
                                            {
                                                mdi._UserMenuPermission = user.Menus;
                                                mdi.BuildMenu();
                                            }
                                        }
                                        // The serialized user is announced as an Insert whose text
                                        // starts with "users", under the cloud login.
                                        string us = JsonConvert.SerializeObject(user);
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "users" + us, IdeaSettings.CloudUser.Login);
                                    }
                                    Close();
                                }));
                    };
                foreach (MenuItem menu in MainMenu.Items)
                {
                    foreach (Object entry in menu.Items)
                    {
                        // The exact type check skips Separator entries.
                        if (entry.GetType() == typeof(MenuItem))
                        {
                            MenuItem subMenu = (MenuItem)entry;
                            // An item with children is a nested submenu whose MenuItem children
                            // are compared; an item without children is compared as a leaf itself.
                            if (subMenu.Items.Count > 0)
                            {
                                foreach (Object subEntry in subMenu.Items)
                                {
                                    if (subEntry.GetType() == typeof(MenuItem))
                                    {
                                        MenuItem menuItem = (MenuItem)subEntry;
                                        // Tag holds the starting state. For example, Tag false and
                                        // now checked queues an INSERT with IsEnabled 1, while Tag
                                        // true and now unchecked queues a DELETE, so an unchecked
                                        // item is stored as no row at all.
                                        if (menuItem.IsChecked != menuItem.Tag.ToBool())
                                        {
                                            if (menuItem.IsChecked)
                                            {
                                                // Substring(1) strips the "m" that NewMenu put
                                                // before the ID.
                                                bulk.Exec("INSERT INTO UsersAllowence (MenuItemID, UserID, IsEnabled) VALUES (" + menuItem.Name.Substring(1) + ", " + UserID + ", 1)");
                                            }
                                            else
                                            {
                                                bulk.Exec("DELETE FROM UsersAllowence WHERE MenuItemID=" + menuItem.Name.Substring(1) + " AND UserID=" + UserID);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Leaves directly under a header follow the same insert and delete
                                // rule as nested ones.
                                MenuItem menuItem = (MenuItem)entry;
                                if (menuItem.IsChecked
                                    != menuItem.Tag.ToBool())
                                {
                                    if (menuItem.IsChecked)
                                    {
                                        bulk.Exec("INSERT INTO UsersAllowence (MenuItemID, UserID, IsEnabled) VALUES (" + menuItem.Name.Substring(1) + ", " + UserID + ", 1)");
                                    }
                                    else
                                    {
                                        bulk.Exec("DELETE FROM UsersAllowence WHERE MenuItemID=" + menuItem.Name.Substring(1) + " AND UserID=" + UserID);
                                    }
                                }
                            }
                        }
                    }
                }

                // When any statement was queued, a read-back of the user's rows is appended and
                // the batch runs, and the Results handler closes the window. With no changes, the
                // window closes at once.
                if (bulk.Count > 0) { bulk.Get($"SELECT ID, MenuItemID, IsEnabled FROM UsersAllowence WHERE UserID={UserID.ToString()}"); bulk.Execute(); }
                else { Close(); }
            }
        }
    }
}
