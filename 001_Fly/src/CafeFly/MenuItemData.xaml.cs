/*
 * Edits a menu item button: links it to a stock item, sets the shown description and price, and
 * previews text and background colors on the button while they are picked. The button's Content is
 * expected to be a StackPanel whose TextBlocks carry the text; the ones named NameTextBlock and
 * PriceTextBlock get the description and the formatted price. The item comes from ItemName.Tag at
 * load or from the search dialog in FindItem_Click, and Save does nothing until one is found.
 * Cancel puts back the foreground and background captured at load, and text is only written by
 * Save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    public partial class MenuItemData : IdeaWindow
    {
        internal Button _buttonRef { get; set; }
        private Brush fColor;
        private Brush bColor;
        /// <summary>
        /// Item picked for the button; stays null until a lookup succeeds, which blocks Save.
        /// </summary>
        private ItemClass item;
        public MenuItemData()
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                // Tag holds the item ID, set by FindItem_Click or by the caller before the window
                // loads.
                if (this.ItemName.Tag != null)
                {
                    ItemsLoader.TryGetItem(this.ItemName.Tag.ToString(), false, out item);
                }
                if (_buttonRef.Content is StackPanel sp)
                {
                    // Only the first TextBlock's foreground is kept; Cancel later gives this one
                    // brush to every TextBlock.
                    foreach (var b in sp.Children)
                    {
                        if (b is TextBlock t)
                        {
                            fColor = t.Foreground;
                            break;
                        }
                    }
                }
                bColor = _buttonRef.Background;
                if (fColor is SolidColorBrush)
                {
                    ColorFore.SelectedColor = (fColor as SolidColorBrush).Color;
                }
                if (bColor is SolidColorBrush)
                {
                    ColorBack.SelectedColor = (bColor as SolidColorBrush).Color;
                }
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ItemName.IsVaildated(default(controlsValidationEnum), ItemName))
            {
                return;
            }
            if (!Description.IsVaildated(default(controlsValidationEnum), Description))
            {
                return;
            }
            // Both fields can pass validation with no item chosen; the dialog then stays open
            // without a message.
            if (item == null)
            {
                return;
            }
            if (_buttonRef.Content is StackPanel sp)
            {
                foreach (var a in sp.Children)
                {
                    if (a is TextBlock t)
                    {
                        t.Foreground = ColorFore.SelectedColor.Value.ToBrush();
                        if (t.Name.Equals("NameTextBlock"))
                        {
                            t.Text = Description._Text;
                            // The ID goes on the TextBlock's Tag, so the button keeps its link to
                            // the item.
                            t.Tag = item.ID;
                        }
                        else if (t.Name.Equals("PriceTextBlock"))
                        {
                            // Format "0.00" shows two decimals, so a price of 12.5 becomes "12.50"
                            // and 3 becomes "3.00".
                            t.Text = item.SalesPrice.ToString("0.00");
                        }
                    }
                }
            }
            _buttonRef.Background = ColorBack.SelectedColor.Value.ToBrush();
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only colors are restored, because the preview handler changes colors but never text.
            if (_buttonRef.Content is StackPanel sp)
            {
                foreach (var a in sp.Children)
                {
                    if (a is TextBlock t)
                    {
                        t.Foreground = fColor;
                    }
                }
            }
            _buttonRef.Background = bColor;
            this.Close();
        }

        private void FindItem_Click(object sender, RoutedEventArgs e)
        {
            var search = new IdeaSearchControle();
            search.Owner = Application.Current.MainWindow;
            search.ShowDialog();
            // A zero _SelectedID is treated as no choice, leaving the fields and item as they
            // were.
            if (search._SelectedID != 0)
            {
                if (ItemsLoader.TryGetItem(search._SelectedID.ToString(), false, out item))
                {
                    ItemName.Tag = item.ID;
                    ItemName._Text = item.Name;
                    // Math.Min keeps Substring in range: a 55-character name gives its first 40
                    // characters, and a 12-character name is copied whole.
                    Description._Text = item.Name.Substring(0, Math.Min(40, item.Name.Length));
                    Description.Focus();
                }

            }
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (ColorBack == null || ColorFore == null || _buttonRef == null)
            {
                return;
            }
            // Each change sets both colors, so moving one picker also re-applies the other
            // picker's current value.
            if (ColorBack.SelectedColor != null && ColorFore.SelectedColor != null)
            {
                _buttonRef.Background = ColorBack.SelectedColor.Value.ToBrush();
                if (_buttonRef.Content is StackPanel sp)
                {
                    foreach (var a in sp.Children)
                    {
                        if (a is TextBlock t)
                        {
                            t.Foreground = ColorFore.SelectedColor.Value.ToBrush();
                        }
                    }
                }
            }
        }
    }
}
