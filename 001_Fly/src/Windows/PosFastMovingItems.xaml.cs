/*
 * Presents fast-moving sale items as buttons in a tab control, with one tab per category and a 6×6
 * grid per tab. Each item button is placed at the stored column and row, and every empty cell gets
 * a blank button. Category and item tables come from the cache, or from a query when either is
 * missing. Focusing a button records its item id in selectedid and clicking an item button closes
 * the window, so OpenSelector returns the chosen id after the modal dialog ends. Digit keys 1–6
 * switch tabs, and each tab change moves keyboard focus to the button in that grid's top-left
 * cell.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static Privemex.Framework.Extensions;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosFastMovingItems.xaml
    /// </summary>
    public partial class PosFastMovingItems : IdeaWindow
    {
        /// <summary>
        /// Holds the item id returned by OpenSelector, with 0 meaning no item. Button focus, item
        /// clicks and Button_Close all write it.
        /// </summary>
        int selectedid;
        /// <summary>
        /// ShowDialog blocks until the window closes, so the value returned is whatever selectedid
        /// was last set to. Button_Close returns 0, while Button_Click returns the id of the last
        /// focused button.
        /// </summary>
        public int OpenSelector()
        {
            this.ShowDialog();
            return this.selectedid;
        }

        public PosFastMovingItems()
        {
            InitializeComponent();
            BuildUI();
            Loaded += PosFastMovingItems_Loaded;
            PreviewKeyDown += FastSalesItems_PreviewKeyDown;
            // SelectionChanged is subscribed after BuildUI, so tabs added during the build do not
            // reach MainTabe_SelectionChanged.
            MainTabe.SelectionChanged += MainTabe_SelectionChanged;
        }

        void BuildUI()
        {
            Boolean catsCached, itemsCached;
            // The out flags report whether each table was found in the cache under these keys.
            DataTable cats = IdeaBuf.GetDataTableFromCache("FastMovingCats", out catsCached);
            DataTable items = IdeaBuf.GetDataTableFromCache("FastMovingItems", out itemsCached);

            // If either table is missing from the cache, both tables are queried again.
            if (!catsCached || !itemsCached)
            {
                var bulk = new IdeaBulkSql(true, false, false, "", null);
                if (bulk.OpenConnection())
                {
                    bulk.Get("SELECT ID, Name FROM HandItemsCats order by id", "FastMovingCats");
                    bulk.Get("SELECT BGColor, Division, GridCol, GridRow, ID, ItemID, Name FROM HandyItems order by Division, GridCol", "FastMovingItems");

                    // The handler replaces the captured locals cats and items, taking Gets[0] and
                    // Gets[1] in the order of the two Get calls. On an unsuccessful result they
                    // keep their cached values.
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            return;
                        }
                        cats = e1.Result.Gets[0].Table;
                        items = e1.Result.Gets[1].Table;
                    };
                    bulk.Execute();
                }
            }

            // Each category row produces one tab: column 0 is the category id used to filter
            // items, and column 1 is the tab header.
            for (var i = 0; i < cats.Rows.Count; i++)
            {
                DataRow r = cats.Rows[i];

                var itemsGrid = (Grid)Resources["Griditems"];
                var tab = new TabItemBottom() { Header = r[1].ToString(), Content = itemsGrid };
                MainTabe.Items.Add(tab);    


                if (items.Rows.Count > 0)
                {
                    // The filter matches the item's Division to the category id; a category with
                    // id 3 yields the filter "Division=3". Item columns follow the SELECT order: 0
                    // BGColor, 1 Division, 2 GridCol, 3 GridRow, 4 ID, 5 ItemID, 6 Name.
                    DataRow[] foundRows = items.Select("Division=" + r[0].ToString());
                    foreach (var itemRow in foundRows)
                    {
                        var PriceStack = new StackPanel();
                        PriceStack.Orientation = Orientation.Vertical;
                        PriceStack.Margin = new Thickness(5);

                        // Add TextBlock for Name
                        var nameTextBlock = new TextBlock
                        {
                            Name = "NameTextBlock",
                            Text = itemRow[6].ToString(),        // Display the item name
                            Foreground = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush(),
                            Background = Brushes.Transparent,
                            TextAlignment = TextAlignment.Center,
                            TextWrapping=TextWrapping.Wrap
                        };
                        PriceStack.Children.Add(nameTextBlock);
                        // The price line is added only when ItemsLoader finds the product by its
                        // ItemID; otherwise the button shows just the name.
                        if(ItemsLoader.TryGetItem(itemRow[5].ToString(), false, out ItemClass product))
                        {
                            var priceTextBlock = new TextBlock
                            {
                                Name = "PriceTextBlock",
                                Text = product.SalesPrice.ToString("0.00"),       // Display the item price
                                Foreground = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush(),
                                Background = Brushes.Transparent,
                                TextAlignment = TextAlignment.Center
                            };
                            PriceStack.Children.Add(priceTextBlock);
                        }

                        // Create a Button and set its Content to the StackPanel
                        var btn = new Button
                        {
                            Content = PriceStack,  // Display text and price in the button
                            Style = null,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Tag = itemRow[5].ToString(),                   // Store the item ID in Tag
                            Background = IdeaSettings.ThemeCurrent.AccentColor3.ToBrush()
                        };

                        btn.Click += btn_Click;
                        // Focus highlights the button and stores its Tag (the ItemID text) as
                        // selectedid. This lets moving focus alone change what OpenSelector
                        // returns, and a non-numeric Tag would make int.Parse throw.
                        btn.GotFocus += (s, e) =>
                        {
                            btn.Background = IdeaSettings.ThemeCurrent.AccentColor2.ToBrush();
                            selectedid = 0;
                            if (btn.Tag == null)
                            {
                                return;
                            }
                            if (!String.IsNullOrEmpty(btn.Tag.ToString()))
                            {
                                selectedid = int.Parse(btn.Tag.ToString());
                            }
                        };

                        btn.LostFocus += (s, e) =>
                        {
                            btn.Background = IdeaSettings.ThemeCurrent.AccentColor3.ToBrush();
                        };

                        // Set the position of the button in the grid
                        Grid.SetColumn(btn, int.Parse(itemRow[2].ToString()));
                        Grid.SetRow(btn, int.Parse(itemRow[3].ToString()));

                        // Add the button to the grid
                        itemsGrid.Children.Add(btn);
                    }
                }
                // All 36 cells of the 6×6 grid are checked. Any cell without a Button receives a
                // blank one, so row 0, column 0 always holds a button afterwards.
                for (var icol = 0; icol < 6; icol++)
                {
                    for (var irow = 0; irow < 6; irow++)
                    {
                        // A cell counts as occupied only if some child at that row and column is a
                        // Button; other elements there do not count.
                        var elements = itemsGrid.Children.Cast<UIElement>().Where(e2 => Grid.GetRow(e2) == irow && Grid.GetColumn(e2) == icol);
                        var gridcellisempty = true;
                        
                        foreach (var ctrl in elements)
                        {
                            if (ctrl is Button)
                            {
                                gridcellisempty = false;
                                break;
                            }
                        }
                        if (gridcellisempty)
                        {
                            // Blank buttons get no Tag and no Click handler. Focusing one
                            // therefore resets selectedid to 0, and clicking it does nothing.
                            var btn = new Button
                            {                               
                                Style = null,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Background = IdeaSettings.ThemeCurrent.AccentColor3.ToBrush(),
                                BorderBrush = Brushes.Black
                            };

                            btn.GotFocus += (s, e) =>
                            {
                                btn.Background = IdeaSettings.ThemeCurrent.AccentColor2.ToBrush();
                                selectedid = 0;
                                if (btn.Tag == null)
                                {
                                    return;
                                }
                                if (!String.IsNullOrEmpty(btn.Tag.ToString()))
                                {
                                    selectedid = int.Parse(btn.Tag.ToString());
                                }
                            };

                            btn.LostFocus += (s, e) =>
                            {
                                btn.Background = IdeaSettings.ThemeCurrent.AccentColor3.ToBrush();
                            };

                            // Set the position of the button in the grid
                            Grid.SetColumn(btn, icol);
                            Grid.SetRow(btn, irow);

                            // Add the button to the grid
                            itemsGrid.Children.Add(btn);
                        }
                    }
                }

                // The button in row 0, column 0 is stored in the grid's Tag for
                // MainTabe_SelectionChanged to focus. If several buttons share that cell, the last
                // one in Children wins.
                foreach (UIElement element in itemsGrid.Children)
                {
                    if (Grid.GetRow(element) == 0 && Grid.GetColumn(element) == 0 && element is Button)
                    {
                        itemsGrid.Tag = element;
                    }
                }
            }
        }

        private void PosFastMovingItems_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MainTabe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the newly selected tab's Grid content and the top-left button that BuildUI
            // stored in the grid's Tag.
            if ((e.AddedItems[0] as TabItemBottom).Content is Grid grid)
            {
                if (grid.Tag is Button firstButton)
                {
                    // Dispatcher ensures the button is updated and focused after the UI is fully loaded
                    this.MainTabe.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        firstButton.Focus();  // Focus on the first button
                        Keyboard.Focus(firstButton);  // Ensure keyboard focus
                    }), DispatcherPriority.Loaded);
                }
            }
        }

        private void FastSalesItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys 1–6 on the main row or the numeric keypad select tabs 0–5; for example,
            // pressing 3 selects the third tab. The key is not marked handled, so it keeps
            // routing.
            switch (e.Key)
            {
                case Key.D1:
                case Key.NumPad1:
                    MainTabe.SelectedIndex= 0;
                    break;
                case Key.D2:
                case Key.NumPad2:
                    MainTabe.SelectedIndex = 1;
                    break;
                case Key.D3:
                case Key.NumPad3:
                    MainTabe.SelectedIndex = 2;
                    break;
                case Key.D4:
                case Key.NumPad4:
                    MainTabe.SelectedIndex = 3;
                    break;
                case Key.D5:
                case Key.NumPad5:
                    MainTabe.SelectedIndex = 4;
                    break;
                case Key.D6:
                case Key.NumPad6:
                    MainTabe.SelectedIndex = 5;
                    break;
            }
        }

        void bulk_Results(object sender, ResultsEventArgs e)
        {
            if (e.Result.IsSuccessful)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                }));
            }
        }

        /// <summary>
        /// Only item buttons use this handler. A usable Tag becomes the selected id and closes the
        /// window; otherwise selectedid is reset to 0 and the window stays open.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b.Tag != null && !String.IsNullOrEmpty(b.Tag.ToString()))
            {
                selectedid = int.Parse(b.Tag.ToString());
                Close();
            }
            else
            {
                selectedid = 0;
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // selectedid is left as it is, so OpenSelector returns the id of the last focused
            // button.
            Close();
        }
        private void Button_Close(object sender, RoutedEventArgs e)
        {
            // Clearing the selection before closing makes OpenSelector return 0.
            selectedid = 0;
            this.Close();
        }
    }
}
