/*
 * Keeps every menu in a static, process-wide store keyed by Id, and defines the menu, category and
 * item records that the editors change. Add, Update and Delete keep three views in step: the Id
 * dictionary, a dictionary of menus added or changed, and a list of the same menus as
 * IBrowserable. Delete also sets a flag recording that a deletion happened. Sync returns true
 * without reading or changing any of this state.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;

namespace Fly
{
    public class Menus
    {
        private static bool MenusDeleted = false;
        private static Dictionary<int, MenuClass> allMenus = new Dictionary<int, MenuClass>();
        /// <summary>
        /// Holds menus that were added or updated; a menu leaves it only when deleted.
        /// </summary>
        private static Dictionary<int, MenuClass> MenusUpdated = new Dictionary<int, MenuClass>();
        /// <summary>
        /// Mirrors allMenus as a list; Update moves a changed menu to its end.
        /// </summary>
        public static List<IBrowserable> MenusList = new List<IBrowserable>();


        private static DateTime lastSyncDate;

        public static Dictionary<int, MenuClass> AllMenus
        {
            get { return allMenus; }
        }

        /// <summary>
        /// On a miss, matchedMenu is null and the result is false.
        /// </summary>
        public static bool TryGetMenu(int MenuID, out MenuClass matchedMenu)
        {
            matchedMenu = null;
            if (allMenus.TryGetValue(MenuID, out var menu))
            {
                matchedMenu = menu;
                return true;
            }
            return false;
        }

        public static bool Exists(int MenuId)
        {
            return allMenus.ContainsKey(MenuId);
        }
        public static void Add(MenuClass Menu)
        {
            // Dictionary.Add throws on an Id already present; since allMenus is written first, a
            // duplicate Id leaves all three collections unchanged.
            allMenus.Add(Menu.Id, Menu);
            MenusUpdated.Add(Menu.Id, Menu);

            MenusList.Add(Menu);
        }

        /// <summary>
        /// Returns false and changes nothing when the Id is unknown; otherwise it replaces the
        /// entry in both dictionaries and re-adds the list entry.
        /// </summary>
        public static bool Update(MenuClass updatedMenu, bool UseUpdatedCredit = false)
        {
            if (allMenus.ContainsKey(updatedMenu.Id))
            {
                allMenus[updatedMenu.Id] = updatedMenu;
                if (MenusUpdated.ContainsKey(updatedMenu.Id))
                {
                    MenusUpdated[updatedMenu.Id] = updatedMenu;
                }
                else
                {
                    MenusUpdated.Add(updatedMenu.Id, updatedMenu);
                }
                // Removes the first list entry with this Id and then appends, so with menus 1, 2,
                // 3 listed, an update of 1 leaves 2, 3, 1.
                var
                    exCm = MenusList.FirstOrDefault(p => p.Id == updatedMenu.Id);

                if (exCm != null)
                {
                    MenusList.Remove(exCm);
                }

                MenusList.Add(updatedMenu);

                return true;
            }
            return false;
        }

        public static bool Delete(int MenuId)
        {
            // The result reports only whether allMenus held the Id; the flag is set even when
            // nothing was removed.
            var result = allMenus.Remove(MenuId);

            MenusUpdated.Remove(MenuId);
            MenusDeleted = true;

            MenusList.RemoveAll(p => p.Id == MenuId);

            return result;
        }
        public static bool Sync()
        {
            return true;
        }

        public class MenuClass : IBrowserable
        {
            public int Id { get ; set ; }
            public string Name { get; set; }
            public int Rows { get; set; }
            public int Columns { get; set; }
            public bool IsActive { get; set; }

            public Guid GUID { get; set; }  

            /// <summary>
            /// Category records; MyAdorner finds one by comparing its Guid with a button's Tag
            /// string.
            /// </summary>
            public List<MenuCategoriesClass> Categories { get; set; }
        }
        public class MenuCategoriesClass
        {
            public string Name { get; set; }
            public string Guid { get; set; }
            public int Tarteeb { get; set; }
            /// <summary>
            /// Colors kept as hex strings, written by BrushToHex in MyAdorner.
            /// </summary>
            public string ForeColor { get; set; }
            public string BackColor { get; set; }
            public List<MenuItemsClass> Items { get; set; }
        }

        public class MenuItemsClass
        {
            public long ItemID { get; set; } 
            public string Name { get; set; }
            public int Row { get; set; }
            public int Col { get; set; }
            public string ForeColor { get; set; }
            public string BackColor { get; set; }
        }
    }
}
