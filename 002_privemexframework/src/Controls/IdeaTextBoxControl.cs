/*
 * A WPF control that shows a title next to a text value and switches between an editable
 * IdeaTextbox and a read-only bordered TextBlock according to _IsReadOnly. The template parts are
 * looked up in OnApplyTemplate, which the constructor triggers right away. Until they exist, _Text
 * keeps the value in storedvalueText, and OnApplyTemplate then pushes it into whichever element is
 * active. The read-only setter and its change callback cooperate so the text survives each mode
 * switch. In read-only mode a 500 ms timer can make the text flash, and the dd/MM/yyyy rule adds a
 * calendar popup that writes the chosen date into the textbox.
 */
using Privemex;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;


namespace Privemex.Framework
{
    /// <summary>
    /// IdeaTextBoxControl - User Control
    /// </summary>
    public class IdeaTextBoxControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Template parts assigned in OnApplyTemplate; they stay null until the template is
        /// applied, which is why _Text and several setters check for null first.
        /// </summary>
        private System.Windows.Controls.TextBlock Label;
        System.Windows.Controls.TextBlock Textblock;
        public IdeaTextbox Textbox;
        ColumnDefinition SizeColumn;

        /// <summary>
        /// Most of these properties are registered without metadata, so they hold their type
        /// defaults (0, false, null) unless set; this class reads only _ReturnKeyMovesFocus, _Rule,
        /// _IsReadOnly and _IsFlashing.
        /// </summary>
        public static readonly DependencyProperty _FontFamilyProperty = DependencyProperty.Register("_FontFamily", typeof(FontFamily), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _FontSizeProperty = DependencyProperty.Register("_FontSize", typeof(double), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _FontWeightProperty = DependencyProperty.Register("_FontWeight", typeof(FontWeight), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _MaxLengthProperty = DependencyProperty.Register("_MaxLength", typeof(int), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _ReturnKeyMovesFocusProperty = DependencyProperty.Register("_ReturnKeyMovesFocus", typeof(bool), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _TitleProperty = DependencyProperty.Register("_Title", typeof(string), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _TitleTextAlignmentProperty = DependencyProperty.Register("_TitleTextAlignment", typeof(System.Windows.TextAlignment), typeof(IdeaTextBoxControl));
        /// <summary>
        /// The change callback reroutes value changes made through bindings or styles into the CLR
        /// setter, so the timer logic runs however the property is set.
        /// </summary>
        public static readonly DependencyProperty _IsFlashingProperty = DependencyProperty.Register("_IsFlashing", typeof(bool), typeof(IdeaTextBoxControl),
                                                                            new PropertyMetadata(false, new PropertyChangedCallback(FlashingChanged)));
        /// <summary>
        /// The callback carries the displayed text from the previously active element to the newly
        /// active one.
        /// </summary>
        public static readonly DependencyProperty _IsReadOnlyProperty = DependencyProperty.Register("_IsReadOnly", typeof(bool), typeof(IdeaTextBoxControl),
                                                                            new PropertyMetadata(false, new PropertyChangedCallback(ReadonlyChanged)));
        public static readonly DependencyProperty _MultiLineProperty = DependencyProperty.Register("_MultiLine", typeof(bool), typeof(IdeaTextBoxControl));
        /// <summary>
        /// NaN is WPF's "auto" size, so by default the textbox height follows its content.
        /// </summary>
        public static readonly DependencyProperty _HeightTextboxProperty = DependencyProperty.Register("_HeightTextbox", typeof(double), typeof(IdeaTextBoxControl), new UIPropertyMetadata(double.NaN));
        public static readonly DependencyProperty _RuleProperty = DependencyProperty.Register("_Rule", typeof(RulesEnum), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _TextAlignmentProperty = DependencyProperty.Register("_TextAlignment", typeof(System.Windows.TextAlignment), typeof(IdeaTextBoxControl));
        public static readonly DependencyProperty _DefaultValueIfNullProperty = DependencyProperty.Register("_DefaultValueIfNull", typeof(string), typeof(IdeaTextBoxControl));
        /// <summary>
        /// The default brush is built once, when the type is initialized, so later theme changes do
        /// not alter this default and all instances share the same brush object.
        /// </summary>
        public static readonly DependencyProperty _ForegroundProperty = DependencyProperty.Register("_Foreground", typeof(System.Windows.Media.Brush), typeof(IdeaTextBoxControl),
                                                                new UIPropertyMetadata(new SolidColorBrush(IdeaSettings.ThemeCurrent.WindowForeground)));


        /// <summary>
        /// Raised with the textbox's new text, and only while the control is editable, because the
        /// handler is attached only in that mode.
        /// </summary>
        public event TextChanged _TextChanged;
        public delegate void TextChanged(string NewText);

        private System.Windows.Controls.Border Bordertext;
        

        static IdeaTextBoxControl()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaTextBoxControl), new FrameworkPropertyMetadata(typeof(IdeaTextBoxControl)));
        }


        /// <summary>
        /// Each 500 ms tick swaps the colour once, so one full on/off cycle takes one second.
        /// </summary>
        System.Timers.Timer flashingTimer = new System.Timers.Timer(500);
        /// <summary>
        /// Keeps the last subscribed lambda so it can be removed before a new one is added; without
        /// this, each true assignment would stack another toggling handler.
        /// </summary>
        System.Timers.ElapsedEventHandler flashingHandler;
        /// <summary>
        /// Buffer for the text while the template parts do not exist yet.
        /// </summary>
        string storedvalueText = "";
        public IdeaTextBoxControl()
        {
            // Stored as a local value; OnApplyTemplate copies it to the inner textbox, but only in
            // editable mode.
            this._ReturnKeyMovesFocus = true;

            this.Height = double.NaN;

            // Building the template here makes the parts exist right after construction;
            // OnApplyTemplate then reads whatever _IsReadOnly, _Rule and the layout properties
            // hold at this moment.
            this.ApplyTemplate();
        }

        public FontFamily _FontFamily
        {
            get { return (FontFamily)GetValue(_FontFamilyProperty); }
            set { SetValue(_FontFamilyProperty, value); }
        }

        public double _FontSize
        {
            get { return (double)GetValue(_FontSizeProperty); }
            set { SetValue(_FontSizeProperty, value); }
        }

        public FontWeight _FontWeight
        {
            get { return (FontWeight)GetValue(_FontWeightProperty); }
            set { SetValue(_FontWeightProperty, value); }
        }
        public int _MaxLength
        {
            get { return (int)GetValue(_MaxLengthProperty); }
            set { SetValue(_MaxLengthProperty, value); }
        }

        public bool _ReturnKeyMovesFocus
        {
            get { return (bool)GetValue(_ReturnKeyMovesFocusProperty); }
            set { SetValue(_ReturnKeyMovesFocusProperty, value); }
        }
        public string _Title
        {
            get { return (string)GetValue(_TitleProperty); }
            set { SetValue(_TitleProperty, value); }
        }
        public System.Windows.TextAlignment _TitleTextAlignment
        {
            get { return (System.Windows.TextAlignment)GetValue(_TitleTextAlignmentProperty); }
            set { SetValue(_TitleTextAlignmentProperty, value); }
        }
        public bool _IsFlashing
        {
            get { return (bool)GetValue(_IsFlashingProperty); }
            set
            {
                SetValue(_IsFlashingProperty, value);
                if (value)
                {
                    // Captured per call, so the first tick after each start paints the accent
                    // colour.
                    bool flashingOn = true;

                    flashingTimer.Elapsed -= flashingHandler;
                    flashingTimer.Elapsed += flashingHandler = (s1, e1) =>
                    {
                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the brush
                        // change goes through Engines.InvokeIfRequired with the control's
                        // Dispatcher.
                        Engines.InvokeIfRequired(Dispatcher, () =>
                        {
                            if (flashingOn)
                            {
                                Textblock.Foreground = IdeaSettings.ThemeCurrent.AccentColor1.ToBrush();
                            }
                            else
                            {
                                Textblock.Foreground = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush();
                            }
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                        // Flipped on the timer thread after handing off the paint, ready for the
                        // next tick.
                        flashingOn = !flashingOn;
                    };

                    flashingTimer.Start();
                }
                else
                {
                    // Stopping restores the theme's window foreground, not the _Foreground value.
                    Textblock.Foreground = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush();
                    flashingTimer.Stop();
                }
            }
        }
        private static void FlashingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IdeaTextBoxControl)d)._IsFlashing = (bool)e.NewValue;
        }
        /// <summary>
        /// When this runs, the property already holds the new value, so _Text would read from the
        /// new element; the old text is therefore read directly from the element that was active
        /// before (Textblock when the old value was true).
        /// </summary>
        private static void ReadonlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IdeaTextBoxControl me = d as IdeaTextBoxControl;
            string oldText = (bool)e.OldValue ? me.Textblock?.Text : me.Textbox?.Text;
            me._IsReadOnly = (bool)e.NewValue;
            // A null result (both parts missing) leaves storedvalueText untouched. Example:
            // switching to read-only with "abc" in the textbox writes "abc" into the TextBlock.
            if (oldText != null) me._Text = oldText;


        }
        public bool _IsReadOnly
        {
            get { return (bool)GetValue(_IsReadOnlyProperty); }
            set
            {
               // When called directly, this reads from the element active before the switch; when
               // called from ReadonlyChanged, the value is already new and this is a plain
               // re-write.
               string storedtext= _Text;

                SetValue(_IsReadOnlyProperty, value);

                // Before the template is applied, only the property value changes; OnApplyTemplate
                // sets the visibilities later.
                if (Textbox == null) return;
                if (value)
                {
                    this.Textbox.Visibility = Visibility.Collapsed;
                    this.Textblock.Visibility = Visibility.Visible;
                    Bordertext.Visibility = Visibility.Visible;
                    // Detaching here means edits can no longer raise _TextChanged while the
                    // textbox is hidden.
                    this.Textbox.TextChanged -= Textbox_TextChanged;
                }
                else
                {
                    this.Textbox.Visibility = Visibility.Visible;
                    this.Textblock.Visibility = Visibility.Collapsed;
                    Bordertext.Visibility = Visibility.Collapsed;
                    // Removing before adding keeps a single subscription when editable mode is set
                    // repeatedly.
                    this.Textbox.TextChanged -= Textbox_TextChanged;
                    this.Textbox.TextChanged += Textbox_TextChanged;
                }
                _Text = storedtext;
            }
        }

        private void Textbox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _TextChanged?.Invoke(Textbox.Text);
        }

        public bool _MultiLine
        {
            get { return (bool)GetValue(_MultiLineProperty); }
            set { SetValue(_MultiLineProperty, value); }
        }


        public double _HeightTextbox
        {
            get { return (double)GetValue(_HeightTextboxProperty); }
            set { SetValue(_HeightTextboxProperty, value); }
        }

        public RulesEnum _Rule
        {
            get { return (RulesEnum)GetValue(_RuleProperty); }
            set { SetValue(_RuleProperty, value); }
        }
        public System.Windows.TextAlignment _TextAlignment
        {
            get { return (System.Windows.TextAlignment)GetValue(_TextAlignmentProperty); }
            set { SetValue(_TextAlignmentProperty, value); }
        }
        public string _DefaultValueIfNull
        {
            get { return (string)GetValue(_DefaultValueIfNullProperty); }
            set { SetValue(_DefaultValueIfNullProperty, value); }
        }

        public System.Windows.Media.Brush _Foreground
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(_ForegroundProperty);
            }
            set
            {
                SetValue(_ForegroundProperty, value);
            }
        }

        /// <summary>
        /// Runs on the application dispatcher. It makes the textbox focusable if needed and gives
        /// it both keyboard and logical focus; any exception is swallowed, and nothing happens
        /// before the template exists.
        /// </summary>
        public void Focus()
        {
            try
            {
                Engines.InvokeIfRequired(System.Windows.Application.Current.Dispatcher, () =>
                {
                    if (Textbox == null) return;

                    if (Textbox.Focusable == false)
                        Textbox.Focusable = true;

                    Keyboard.Focus(Textbox);
                    Textbox.Focus();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch { }
        }

        public void SelectAll()
        {
            try
            {
                if (Textbox != null)
                {
                    Textbox.SelectAll();
                }
            }
            catch { }
        }
        /// <summary>
        /// Plain CLR properties read only in OnApplyTemplate, so they affect layout only if set
        /// before the template is applied.
        /// </summary>
        public bool _HorizontalPlacement { get; set; }
        /// <summary>
        /// Zero means the text column takes the remaining space as a star column; any other value
        /// is a fixed pixel width.
        /// </summary>
        public double _TextWidth { get; set; } = 0;

        public bool _HideTextboxBorder { get; set; } = false;

        /// <summary>
        /// Looks up the named template parts and uses them without null checks, so the template
        /// must supply every part used here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var thisGrid = this.GetTemplateChild("MainTempGrid") as System.Windows.Controls.Grid;

            Textbox = this.GetTemplateChild("text") as IdeaTextbox;
            Textblock = this.GetTemplateChild("textblo") as System.Windows.Controls.TextBlock;
            Label = this.GetTemplateChild("label") as System.Windows.Controls.TextBlock;
            Bordertext = this.GetTemplateChild("Bordertext") as System.Windows.Controls.Border;
            var btDate = this.GetTemplateChild("DateButton") as System.Windows.Controls.Button;
            SizeColumn = this.GetTemplateChild("SizeColumn") as System.Windows.Controls.ColumnDefinition;

            if (this._IsReadOnly)
            {
                this.Textbox.Visibility = Visibility.Collapsed;
                this.Textblock.Visibility = Visibility.Visible;
                // In read-only mode, _HideTextboxBorder suppresses the surrounding border instead
                // of the textbox border.
                if (!_HideTextboxBorder) Bordertext.Visibility = Visibility.Visible;
            }
            else
            {
                Textbox._ReturnKeyMovesFocus = _ReturnKeyMovesFocus;
                this.Textbox.Visibility = Visibility.Visible;
                if (_HideTextboxBorder) this.Textbox.BorderThickness = new Thickness(0);

                this.Textblock.Visibility = Visibility.Collapsed;
                Bordertext.Visibility = Visibility.Collapsed;

                // Same remove-then-add pattern as the _IsReadOnly setter, so applying the template
                // twice does not double the event.
                this.Textbox.TextChanged -= Textbox_TextChanged;
                this.Textbox.TextChanged += Textbox_TextChanged;
            }

            Textbox._ArrowKeysMovesFocus = true;
            Textbox._DontMoveIfNotVaildated = false;
            // Moves any text set before the template existed into the now-active element.
            _Text = storedvalueText;

            // Moves the label into row 1 beside the field. The first column sizes to the label
            // when the control is right-aligned, otherwise it is fixed at 130 pixels.
            if (_HorizontalPlacement)
            {
                if (HorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                {
                    thisGrid.ColumnDefinitions.First().Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                }
                else
                {
                    thisGrid.ColumnDefinitions.First().Width = new System.Windows.GridLength(130);
                }
                Label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                Label.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Grid.SetRow(Label, 1);
                Grid.SetColumnSpan(Label, 1);
            }

            if (_TextWidth != 0)
            {
                SizeColumn.Width = new GridLength(_TextWidth, GridUnitType.Pixel); 
            }
            else
            {
                SizeColumn.Width = new GridLength(1, GridUnitType.Star);
            }

            // For the date rule, shows the date button and builds one calendar popup per template
            // application; the popup's lifetime is tied to the handlers below.
            if (_Rule == RulesEnum.dateTime_dd_mm_yyyy)
            {
                btDate.Visibility = Visibility.Visible;

                var calendar = new Calendar();
                calendar.FirstDayOfWeek = DayOfWeek.Saturday;
                calendar.SelectedDate = DateTime.Now;

                // Writing uses this pattern, and _TextTryParseDate reads the day, month and year
                // back by these character positions.
                var format = "dd/MM/yyyy";

                var popup = new Popup();
                popup.Child = calendar;
                popup.PlacementTarget = Textbox;
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                popup.StaysOpen = false;

                btDate.Click += (s3, e3) =>
                {
                    // Aligns the popup's right edge with the textbox's right edge. The width is at
                    // least 170, since the calendar's ActualWidth is 0 before it has been laid
                    // out. Example: offset X 10, width 200, unmeasured calendar gives 10 + 200 -
                    // 170 = 40.
                    popup.PlacementRectangle = new Rect(VisualTreeHelper.GetOffset(Textbox).X + Textbox.ActualWidth - Math.Max(calendar.ActualWidth, 170), VisualTreeHelper.GetOffset(Textbox).Y, 0, Textbox.ActualHeight);

                    // The button toggles the popup, so a second click closes it; focus goes to the
                    // calendar once the popup is open.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        popup.IsOpen = !popup.IsOpen;
                        calendar.Focus();

                    }));
                };

                // Keeps the popup open when focus moves into the calendar's own buttons or items,
                // and closes it for any other focus loss.
                Textbox.LostFocus += (s, e) =>
                {
                    var el = Keyboard.FocusedElement;
                    if (el is CalendarButton || el is CalendarDayButton || el is CalendarItem)
                        return;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        popup.IsOpen = false;
                    }));
                };

                // Writes the picked date in dd/MM/yyyy, moves focus to the next element, then
                // closes the popup.
                calendar.SelectedDatesChanged += (sender, e) =>
                {
                    Textbox.Text = calendar.SelectedDate.Value.ToString(format);
                    Textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        popup.IsOpen = false;
                    }));
                };

                // Each time the popup opens, it hooks window moves and resizes. Nudging
                // HorizontalOffset by one pixel and back makes the popup recompute its position so
                // it follows the window.
                popup.Opened += (sender, e) =>
                {
                    var window = Window.GetWindow(this);
                    if (window != null)
                    {
                        window.LocationChanged += (sender2, args) =>
                        {
                            var offset = popup.HorizontalOffset;
                            popup.HorizontalOffset = offset + 1;
                            popup.HorizontalOffset = offset;
                        };
                        window.SizeChanged += (sender3, e2) =>
                        {
                            var offset = popup.HorizontalOffset;
                            popup.HorizontalOffset = offset + 1;
                            popup.HorizontalOffset = offset;
                        };
                    }
                };
            }
        }

        /// <summary>
        /// Succeeds only under the date rule. The textbox text (or the buffered text before the
        /// template exists) is trimmed and must have at least 10 characters. Characters 6–9, 3–4
        /// and 0–1 are rearranged from dd/MM/yyyy into yyyy/MM/dd and then parsed with
        /// DateTime.TryParse using the current culture; anything past the tenth character is
        /// ignored.
        /// </summary>
        public bool _TextTryParseDate(out DateTime Date)
        {
            if (_Rule== RulesEnum.dateTime_dd_mm_yyyy)
            {
                var dateText = ((Textbox == null ? storedvalueText : Textbox.Text) ?? "").Trim();
                if (dateText.Length < 10)
                {
                    Date = DateTime.MinValue;
                    return false;
                }
                dateText = dateText.Substring(6, 4) + "/" + dateText.Substring(3, 2) + "/" + dateText.Substring(0, 2);
                return DateTime.TryParse(dateText, out Date);
            }
            Date = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Reads and writes whichever element matches _IsReadOnly, and falls back to
        /// storedvalueText when that element does not exist yet.
        /// </summary>
        public string _Text
        {
            get
            {
                if (_IsReadOnly)
                {
                    if (Textblock != null) return Textblock.Text;
                }
                else
                {
                    if (Textbox != null) return Textbox.Text;
                }
                return storedvalueText;


            }
            set
            {
                if (_IsReadOnly)
                {
                    if (Textblock != null)
                    {
                        Textblock.Text = value;
                    }
                    else
                    {
                        storedvalueText = value;
                    }
                }
                else
                {
                    if (Textbox != null)
                    {
                        Textbox.Text = value;
                    }
                    else
                    {
                        storedvalueText = value;
                    }
                }
            }
        }
    }
}
