using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Privemex.Framework
{
    /// <summary>
    /// Finds an item by part of its name or barcode in the local items cache ("itemsLoader"); with _StoreID set,
    /// only items that have stock rows in that store ("workLoader"). The chosen item is _SelectedID / _SelectedName, 0 when none.
    /// </summary>
    public partial class IdeaSearchControle : IdeaWindow
    {
        public int _StoreID { get; set; }
        public int _SelectedID { get; private set; }
        public string _SelectedName { get; private set; } = "";
        DataTable items;

        public IdeaSearchControle()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ItemsGrid._AddColumn("ID", "Id", 0, ColumnDataTypesEnum.longInt, TextAlignment.Center);
            ItemsGrid._AddColumn("name".Translate(), "Name", 350, ColumnDataTypesEnum.String, TextAlignment.Left);
            ItemsGrid._AddColumn("barcode".Translate(), "Barcode", 150, ColumnDataTypesEnum.String, TextAlignment.Left);
            ItemsGrid._AddColumn("salesPrice".Translate(), "SalesPrice", 100, ColumnDataTypesEnum.doubleNumber, TextAlignment.Right);
            DataTable cache = IdeaBuf.GetDataTableFromCache("itemsLoader", out bool ok);
            items = new DataTable();
            foreach (string column in new[] { "Id", "Name", "Barcode", "SalesPrice" }) items.Columns.Add(column);
            if (ok)
            {
                var inStore = _StoreID == 0 ? null : IdeaBuf.GetDataTableFromCache("workLoader", out bool workOk).AsEnumerable()
                    .Where(r => r["StoreID"].ToInt() == _StoreID).Select(r => r["item_id"].ToInt()).ToHashSet();
                foreach (DataRow row in cache.Rows)
                    if (inStore == null || inStore.Contains(row["Id"].ToInt()))
                        items.Rows.Add(row["Id"], row["Name"], row["Barcode"], row["SalesPrice"]);
            }
            ItemsGrid._DataSource = items;
            SearchText.Focus();
        }

        private void SearchText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (items == null) return;
            string text = SearchText.Text.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]");
            ItemsGrid._DataSource.DefaultView.RowFilter = text.Length == 0 ? "" : $"Name LIKE '%{text}%' OR Barcode LIKE '%{text}%'";
        }

        private void SearchText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down) { ItemsGrid.Focus(); e.Handled = true; }
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsGrid._Rows == 0) return;
            _SelectedID = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "Id").ToInt();
            _SelectedName = ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, "Name");
            Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
