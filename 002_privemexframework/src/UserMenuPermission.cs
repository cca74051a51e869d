/*
 * Holds whether one menu item is enabled, tagged with a row ID.
 */
namespace Privemex.Framework
{
   public class UserMenuPermission
    {
        public int MenuItemID { get; set; }
        public bool IsEnabled { get; set; }
        public int RowID { get; set; }
    }
}
