/*
 * Edits a menu category button's caption and colors in a dialog, previewing color changes on the
 * button as they are picked. The Loaded handler reads the current caption, foreground and
 * background from the button in _buttonRef, which must be set before the window loads, and keeps
 * them so Cancel can put them back. A color picker change rebuilds the button's TextBlock and
 * background straight away. Save validates the name and writes the typed caption, while Cancel
 * restores the state captured at load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    public partial class MenuCategoryData : IdeaWindow
    {
        /// <summary>
        /// Button being edited; its Content is read as a TextBlock when the window loads.
        /// </summary>
        internal Button _buttonRef { get; set; }
        private Brush fColor;
        private Brush bColor;
        private string oldText;
        public MenuCategoryData()
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                if (_buttonRef.Content is TextBlock t)
                {
                    CategoryName._Text = t.Text;
                }
                // Captured before the pickers are set, so Cancel can restore these original
                // brushes even after previews have replaced them.
                fColor = (_buttonRef.Content as TextBlock).Foreground;
                bColor = _buttonRef.Background;
                if (fColor is SolidColorBrush)
                {
                    ColorFore.SelectedColor = (fColor as SolidColorBrush).Color;
                }
                if (bColor is SolidColorBrush)
                {
                    ColorBack.SelectedColor = (bColor as SolidColorBrush).Color;
                }
                // Taken after the text box is filled, so Cancel restores the caption as it was
                // when the dialog opened.
                oldText = CategoryName._Text;
                this.Dispatcher.InvokeIfRequired(() => CategoryName.Focus(), DispatcherPriority.Loaded);
            };

        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // On a failed check the dialog stays open and the button is not changed by Save.
            if (!CategoryName.IsVaildated(default(controlsValidationEnum), CategoryName))
            {
                return;
            }
            // When either picker is empty the caption is not written and the dialog just closes,
            // leaving whatever preview was last applied.
            if (ColorBack.SelectedColor != null && ColorFore.SelectedColor != null)
            {
                _buttonRef.Content = new TextBlock()
                {
                    Text = CategoryName._Text,
                    Foreground = ColorFore.SelectedColor.Value.ToBrush()
                };
                _buttonRef.Background = ColorBack.SelectedColor.Value.ToBrush();
            }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Content is replaced by a new TextBlock rather than edited, matching how previews and
            // Save also swap in new TextBlocks.
            _buttonRef.Content = new TextBlock()
            {
                Text = oldText,
                Foreground = fColor
            };
            _buttonRef.Background = bColor;
            this.Close();
        }

        /// <summary>
        /// Sets the name box's foreground from a Windows Forms color dialog, converting its color
        /// to a WPF brush; nothing happens if the dialog is cancelled.
        /// </summary>
        private void TestDeleteLater_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();

            if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CategoryName._Foreground = colorDlg.Color.ToMediaColor().ToBrush();
            }
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            // Returns early while a picker or the target button is still null, such as for a
            // change raised before the window is fully set up.
            if (ColorBack == null || ColorFore == null || _buttonRef == null)
            {
                return;
            }
            if (ColorBack.SelectedColor != null && ColorFore.SelectedColor != null)
            {
                _buttonRef.Content = new TextBlock()
                {
                    Text = CategoryName._Text,
                    Foreground = ColorFore.SelectedColor.Value.ToBrush()
                };
                _buttonRef.Background = ColorBack.SelectedColor.Value.ToBrush();
            }
        }
    }
}
