/*
 * Edits a menu made of categories, each holding items placed on a rows-by-columns grid of buttons,
 * and stores the whole menu as one JSON document in a DataStore row. _Load reads the row for _Id,
 * deserializes it into the shared menu field, fills the name and size fields, draws the grid and
 * builds one category button per category in Tarteeb order; the Loaded handler then shows the
 * first category, or for a new record (_Id 0) creates a starting category. currentCatGUID records
 * which category the grid shows: FillItems paints the grid from it, and each grid button's click
 * handler writes the edited cell back into it. SaveButton_Click serializes menu and inserts or
 * updates the row.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Fly
{
    public partial class MenuData : IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// Shared helper for the please-wait wrapper and the translated message boxes used by
        /// loading and saving.
        /// </summary>
        private readonly IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// In-memory model read and changed by every handler; SaveButton_Click serializes exactly
        /// this object, so an edit persists only once it is written here.
        /// </summary>
        private Menus.MenuClass menu;
        /// <summary>
        /// The layer and adorner currently attached, kept so the previous adorner can be removed
        /// before one is added to another category button.
        /// </summary>
        private AdornerLayer? _currentAdornerLayer;
        private Adorner? _currentAdorner;
        /// <summary>
        /// Counts category buttons added so far; AddNewCategory uses it as the new category's
        /// Tarteeb, so after loading three categories the next one gets 3.
        /// </summary>
        int categoriesCount = 0;
        /// <summary>
        /// Guid of the category the grid shows; empty means none, and FillItems then finds no
        /// category and leaves the grid untouched.
        /// </summary>
        string currentCatGUID = "";
        public MenuData()
        {
            InitializeComponent();
            menu = new Menus.MenuClass();
            // Start with an empty list so a new menu can add categories without a null list.
            menu.Categories = new List<Menus.MenuCategoriesClass>();
        }

        #region IBrowserDataWindow Members
        public int _Id { get; set; }
        public IdeaBrowser _BrowserRef { get; set; }
        #endregion
        public bool _Load()
        {
            bool result = false;
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);

            if (bulk.OpenConnection())
            {
                // Reads the one DataStore row for this record; only the Data column is used below.
                bulk.Get($"SELECT ID, Name, StoreGUID, Data, Type, LastEditBranchID, LastEditUserID, LastEditEmployeeID, DateModified, IsActive FROM DataStore Where ID={_Id}");
                string lastErrorMessage = "";
                // The first callback registers the results handler and runs the query; the second
                // shows any error message the handler captured.
                msg.PleasewaitShow((PleaseWaitWindow q) =>
                {
                    bulk.Results += (object? s1, ResultsEventArgs e1) =>
                    {
                        // On failure the error is kept for the second callback, and result stays
                        // false with menu unchanged.
                        if (!e1.Result.IsSuccessful) { lastErrorMessage = e1.Result.LastErrorMessage; return; }
                        // Success is reported even when no row matches the Id; the menu then stays
                        // empty.
                        result = true;
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            // Data holds the JSON written by SaveButton_Click; the deserialized
                            // object replaces menu entirely, including its Categories list.
                            menu = JsonConvert.DeserializeObject<Menus.MenuClass>(e1.Result.Gets[0].Table.Rows[0]["Data"].ToString()!)!;
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                MenuName._Text = menu.Name;
                                MenuCols._Text = menu.Columns.ToString();
                                MenuRows._Text = menu.Rows.ToString();
                                // The size fields are filled first because DrawItemsGrid reads the
                                // row and column counts from MenuRows and MenuCols text, not from
                                // menu.
                                DrawItemsGrid();
                                // Only the buttons follow Tarteeb order; the order of
                                // menu.Categories itself is not changed.
                                foreach (var c in menu.Categories.OrderBy(x => x.Tarteeb))
                                {
                                    // Tag carries the category Guid, which the click handler and
                                    // FillItems use to find the category in menu.
                                    Button btnCat = new Button
                                    {
                                        Height = 80,
                                        Style = null,
                                        Background = c.BackColor.HexToBrush(),
                                        BorderBrush = c.ForeColor.HexToBrush(),
                                        Margin = new Thickness(0, 0, 18, 5),
                                        Content = new TextBlock { Text = c.Name, Background = Brushes.Transparent, Foreground = c.ForeColor.HexToBrush() },
                                        Tag = c.Guid
                                    };
                                    btnCat.Background = c.BackColor.HexToBrush();
                                    btnCat.BorderBrush = c.ForeColor.HexToBrush();
                                    btnCat.Content = new TextBlock { Text = c.Name, Background = Brushes.Transparent, Foreground = c.ForeColor.HexToBrush() };
                                    // The first category in Tarteeb order becomes current,
                                    // matching the first button the Loaded handler picks.
                                    if (currentCatGUID.Length == 0) currentCatGUID = c.Guid;
                                    btnCat.Click += (s4, e4) =>
                                    {
                                        currentCatGUID = btnCat.Tag.ToString()!;
                                        FillItems(btnCat.Tag.ToString()!);
                                        // Removing the old adorner first keeps a single adorner on
                                        // the category buttons.
                                        if (_currentAdornerLayer != null && _currentAdorner != null)
                                        {
                                            _currentAdornerLayer.Remove(_currentAdorner);
                                        }
                                        // GetAdornerLayer returns null when no adorner layer
                                        // exists above the button; then no adorner is added.
                                        _currentAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(btnCat);
                                        if (_currentAdornerLayer != null)
                                        {
                                            _currentAdorner = new MyAdorner(btnCat, menu);
                                            _currentAdornerLayer.Add(_currentAdorner);
                                        }
                                    };
                                    // When a category button unloads, its category is dropped from
                                    // menu by Guid and the adorner is attached to the first
                                    // remaining button.
                                    btnCat.Unloaded += (s, e) =>
                                    {
                                        menu.Categories.RemoveAll(c => c.Guid == btnCat.Tag.ToString());
                                        var first = CategoriesPanel.Children.OfType<Button>().FirstOrDefault();
                                        if (first != null)
                                        {
                                            _currentAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(first);
                                            if (_currentAdornerLayer != null)
                                            {
                                                _currentAdorner = new MyAdorner(first, menu);
                                                _currentAdornerLayer.Add(_currentAdorner);
                                            }
                                        }
                                    };
                                    CategoriesPanel.Children.Add(btnCat);
                                    // Keeps categoriesCount in step so a category added later gets
                                    // the next Tarteeb.
                                    categoriesCount++;
                                }
                            });
                        }
                    };
                    bulk.Execute();
                }, (PleaseWaitWindow q) =>
                {
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                });
            }

            return result;
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // New record: create a default category and draw an empty grid with whatever size the
            // fields hold.
            if (_Id == 0)
            {
                AddNewCategory();
                DrawItemsGrid();
            }
            // Existing record: paint the grid from the first category button in the panel, if
            // there is one, and adorn that button.
            if (_Id != 0)
            {
                var fb = CategoriesPanel.Children.OfType<Button>().FirstOrDefault();
                if (fb != null)
                {
                    FillItems(fb.Tag.ToString()!);
                    _currentAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(fb!);
                    if (_currentAdornerLayer != null)
                    {
                        _currentAdorner = new MyAdorner(fb, menu);
                        _currentAdornerLayer.Add(_currentAdorner);
                    }
                }
            }
        }

        /// <summary>
        /// A grid button's background is set only when its cell has an item, so an empty cell keeps
        /// the colour it had before; its text is always cleared.
        /// </summary>
        private void FillItems(string CatGUID)
        {
            var curCategory = menu.Categories.FirstOrDefault(c => c.Guid == CatGUID);
            if (curCategory == null)
            {
                return;
            }
            foreach (var child in MenuItemsGrid.Children)
            {
                if (child is Button btn)
                {
                    int curCol = Grid.GetColumn(btn);
                    int curRow = Grid.GetRow(btn);
                    // Items are matched by Row and Col; if two share a cell, the first in the list
                    // wins.
                    var item = curCategory.Items.FirstOrDefault(
                       q => q.Row == curRow &&
                    q.Col == curCol
                    );
                    if (item != null)
                    {
                        btn.Background = item.BackColor.HexToBrush();
                    }

                    if (btn.Content is StackPanel sp)
                    {
                        foreach (var child2 in sp.Children)
                        {
                            if (child2 is TextBlock tb)
                            {
                                // Clearing every TextBlock first keeps text from the previously
                                // shown category out of empty cells.
                                tb.Text = "";
                                if (item != null)
                                {
                                    if (tb.Name == "NameTextBlock")
                                    {
                                        tb.Text = item.Name;
                                        // The ItemID kept in Tag is read back by the grid click
                                        // handler to look up the item and to store its id.
                                        tb.Tag = item.ItemID;
                                        tb.Foreground = item.ForeColor.HexToBrush();
                                    }
                                    else
                                    if (tb.Name == "PriceTextBlock")
                                    {
                                        // The price is looked up by ItemID rather than stored in
                                        // the menu; if the lookup fails the price text stays
                                        // empty.
                                        if (ItemsLoader.TryGetItem(item.ItemID.ToString(), false, out var itemClass))
                                        {
                                            tb.Text = itemClass.SalesPrice.ToString();
                                            tb.Foreground = item.ForeColor.HexToBrush();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// Builds a category with white background, black text, a short Guid, a translated name and
        /// no items, makes it current, adds its button and moves the adorner onto it.
        /// </summary>
        private void AddNewCategory()
        {
            Menus.MenuCategoriesClass tile = new Menus.MenuCategoriesClass();
            tile.Tarteeb = categoriesCount;
            tile.BackColor = Brushes.White.BrushToHex();
            tile.ForeColor = Brushes.Black.BrushToHex();
            tile.Guid = Engines.GetGuidShort();
            tile.Name = "category".Translate();
            tile.Items = new();
            Button btnCat = new Button
            {
                Height = 80,
                Style = null,
                Background = tile.BackColor.HexToBrush(),
                BorderBrush = tile.ForeColor.HexToBrush(),
                Margin = new Thickness(0, 0, 18, 0),
                Content = new TextBlock { Text = tile.Name, Background = Brushes.Transparent, Foreground = tile.ForeColor.HexToBrush() },
                Tag = tile.Guid
            };

            btnCat.Background = tile.BackColor.HexToBrush();
            btnCat.BorderBrush = tile.ForeColor.HexToBrush();
            btnCat.Content = new TextBlock { Text = tile.Name, Background = Brushes.Transparent, Foreground = tile.ForeColor.HexToBrush() };
            currentCatGUID = tile.Guid;

            // The category is added before FillItems so the lookup finds it; with no items it
            // clears every cell's text, and when called before DrawItemsGrid the grid has no
            // buttons to touch.
            menu.Categories.Add(tile);
            FillItems(btnCat.Tag.ToString()!);
            btnCat.Click += (s1, e1) =>
            {
                currentCatGUID = btnCat.Tag.ToString()!;
                FillItems(btnCat.Tag.ToString()!);
                if (_currentAdornerLayer != null && _currentAdorner != null)
                {
                    _currentAdornerLayer.Remove(_currentAdorner);
                }
                _currentAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(btnCat);
                if (_currentAdornerLayer != null)
                {
                    _currentAdorner = new MyAdorner(btnCat, menu);
                    _currentAdornerLayer.Add(_currentAdorner);
                }
            };
            btnCat.Unloaded += (s, e) =>
            {
                menu.Categories.RemoveAll(c => c.Guid == btnCat.Tag.ToString());
                var first = CategoriesPanel.Children.OfType<Button>().FirstOrDefault();
                if (first != null)
                {
                    _currentAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(first);
                    if (_currentAdornerLayer != null)
                    {
                        _currentAdorner = new MyAdorner(first, menu);
                        _currentAdornerLayer.Add(_currentAdorner);
                    }
                }
            };
            CategoriesPanel.Children.Add(btnCat);
            categoriesCount++;
            // The newly added button becomes the adorned one.
            if (_currentAdornerLayer != null && _currentAdorner != null)
            {
                _currentAdornerLayer.Remove(_currentAdorner);
            }

            _currentAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(btnCat);
            if (_currentAdornerLayer != null)
            {
                _currentAdorner = new MyAdorner(btnCat, menu);
                _currentAdornerLayer.Add(_currentAdorner);
            }
        }
        /// <summary>
        /// Rebuilds the grid from the size fields with equal star-sized rows and columns, one
        /// button per cell; for 3 rows and 4 columns that is 12 buttons, each holding a name and a
        /// price TextBlock.
        /// </summary>
        private void DrawItemsGrid()
        {
            // Clearing discards the old cell buttons and their handlers, so contents must be
            // repainted with FillItems afterwards.
            MenuItemsGrid.Children.Clear();
            MenuItemsGrid.RowDefinitions.Clear();
            MenuItemsGrid.ColumnDefinitions.Clear();
            for (int i = 0; i < MenuRows._Text.ToInt(); i++)
            {
                MenuItemsGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            for (int i = 0; i < MenuCols._Text.ToInt(); i++)
            {
                MenuItemsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }
            for (int r = 0; r < MenuRows._Text.ToInt(); r++)
            {
                for (int c = 0; c < MenuCols._Text.ToInt(); c++)
                {
                    StackPanel sp = new StackPanel();
                    sp.Orientation = Orientation.Vertical;
                    sp.Margin = new Thickness(5);
                    // FillItems finds these TextBlocks by their Name values, so the names must
                    // stay as written.
                    TextBlock textBlock = new TextBlock
                    {
                        Name = "NameTextBlock",
                        Text = "",
                        Foreground = Brushes.Black,
                        Background = Brushes.Transparent,
                        TextAlignment = TextAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                    };
                    TextBlock priceTextBlock = new TextBlock
                    {
                        Name = "PriceTextBlock",
                        Text = "",
                        Foreground = Brushes.Black,
                        Background = Brushes.Transparent,
                        TextAlignment = TextAlignment.Center,
                    };
                    sp.Children.Add(textBlock);
                    sp.Children.Add(priceTextBlock);
                    Button btn = new Button
                    {
                        Content = sp,
                        Style = null,
                        Margin = new Thickness(0, 0, c == MenuCols._Text.ToInt() - 1 ? 0 : 0, r == MenuRows._Text.ToInt() - 1 ? 0 : 0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Background = Brushes.White,
                        BorderBrush = Brushes.Black,
                    };
                    // Opens MenuItemData modally with a reference to this button, then builds the
                    // cell's item from the button and its name TextBlock.
                    btn.Click += (s, e) =>
                    {
                        MenuItemData mw = new MenuItemData();
                        mw._buttonRef = btn;
                        mw.Owner = System.Windows.Application.Current.MainWindow;

                        // The dialog is prefilled only when the cell already shows a name.
                        if (textBlock.Text.Length > 0)
                        {
                            if (ItemsLoader.TryGetItem(textBlock.Tag.ToString()!, false, out var item))
                            {
                                mw.ItemName.Tag = item.ID;
                                mw.ItemName._Text = item.Name;
                                mw.Description._Text = textBlock.Text;
                            }
                        }
                        // ShowDialog blocks, so the values read below come from btn and textBlock
                        // as they stand after the dialog closes, not from the dialog itself.
                        mw.ShowDialog();
                        var itemClass = new Menus.MenuItemsClass();
                        itemClass.ItemID = textBlock.Tag.ToInt();
                        itemClass.Name = textBlock.Text;
                        itemClass.BackColor = btn.Background.BrushToHex();
                        itemClass.ForeColor = textBlock.Foreground.BrushToHex();
                        itemClass.Col = Grid.GetColumn(btn);
                        itemClass.Row = Grid.GetRow(btn);
                        // The cell is written into the current category; if no category matches
                        // currentCatGUID the edit is dropped.
                        var curCategory = menu.Categories.FirstOrDefault(c => c.Guid == currentCatGUID);
                        if (curCategory == null)
                        {
                            return;
                        }
                        var item2 = curCategory.Items.FirstOrDefault(
                            q => q.Row == itemClass.Row &&
                        q.Col == itemClass.Col
                        );
                        // Any item already at this cell is replaced; the category is removed and
                        // re-added, so it moves to the end of the list, while its Tarteeb and thus
                        // its button order stay the same.
                        menu.Categories.Remove(curCategory);
                        if (item2 != null)
                        {
                            curCategory.Items.Remove(item2);
                        }
                        curCategory.Items.Add(itemClass);
                        menu.Categories.Add(curCategory);
                    };
                    Grid.SetRow(btn, r);
                    Grid.SetColumn(btn, c);
                    MenuItemsGrid.Children.Add(btn);
                }
            }
        }

        private void AddCategory_Click(object sender, RoutedEventArgs e)
        {
            AddNewCategory();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved unless the menu name passes validation.
            if (!Engines.IsVaildated(MenuName, default(controlsValidationEnum), MenuName))
                return;
            // Saving is refused with no categories, or with a single category that has no items;
            // two or more categories save even if all are empty.
            if (menu.Categories.Count == 0)
            {
                msg.MessageBox("nothingToSave".Translate());
                return;
            }
            if (menu.Categories.Count == 1)
            {
                if (menu.Categories[0].Items.Count == 0)
                {
                    msg.MessageBox("nothingToSave".Translate());
                    return;
                }
            }
            // Header values are copied from the controls into menu so the JSON and the Name column
            // agree.
            menu.Name = MenuName._Text;
            menu.Columns = MenuCols._Text.ToInt();
            menu.Rows = MenuRows._Text.ToInt();
            menu.IsActive = true;
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, true);
            if (bulk.OpenConnection())
            {
                // Single quotes are doubled to fit inside SQL string literals, so "Chef's" becomes
                // "Chef''s"; the JSON gets the same treatment below.
                string safeName = (menu.Name ?? "").Replace("'", "''");
                if (_Id == 0)
                {
                    // A Guid is created only on insert; an update keeps the one loaded with the
                    // JSON.
                    menu.GUID = Guid.NewGuid();
                    var data2 = JsonConvert.SerializeObject(menu, Formatting.None).Replace("'", "''");
                    bulk.Exec($@"INSERT INTO DataStore (Name, StoreGUID, Data, Type, LastEditBranchID, LastEditUserID, LastEditEmployeeID, DateModified, IsActive) VALUES ('{safeName}', '{menu.GUID}', '{data2}', 'Menus', {Settings.BranchCurrent.ID}, {Users.CurrentUser.Id}, Null, '<LocalTime>', 1)");
                }
                else
                {
                    var data2 = JsonConvert.SerializeObject(menu, Formatting.None).Replace("'", "''");
                    bulk.Exec($@"UPDATE DataStore SET Name='{safeName}', StoreGUID='{menu.GUID}', Data='{data2}', Type='Menus', LastEditBranchID={Settings.BranchCurrent.ID}, LastEditUserID={Users.CurrentUser.Id}, LastEditEmployeeID=Null, DateModified='<LocalTime>', IsActive=1 Where ID={_Id}");
                }
                string lastErrorMessage = "";
                msg.PleasewaitShow((PleaseWaitWindow q) =>
                {
                    bulk.Results += (object? s1, ResultsEventArgs e1) =>
                    {
                        if (!e1.Result.IsSuccessful) { lastErrorMessage = e1.Result.LastErrorMessage; return; }

                        // The window closes only on success; on failure it stays open and the
                        // second callback shows the error.
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            Close();
                        });
                    };
                    bulk.Execute();
                }, (PleaseWaitWindow q) =>
                {
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                });
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Changing rows or columns redraws the grid and repaints the current category; items
        /// outside the new size stay in menu but have no cell to show in.
        /// </summary>
        private void MenuRowsCols__TextChanged(string NewText)
        {
           DrawItemsGrid();
           FillItems(currentCatGUID);
        }
    }
}
