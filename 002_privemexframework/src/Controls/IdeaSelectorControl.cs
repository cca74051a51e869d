/*
 * Lets the user pick one record and shows its ID and text: the button, or Return in the ID box,
 * opens a selector dialog through IdeaMessage.Selector. A successful pick sets _ID and _Text,
 * updates the template's text blocks, raises _OnAfterSelect and moves keyboard focus on, while a
 * cancelled one raises _OnEscapeWithNoSelect. OpenSelector picks its source in a fixed order: an
 * IBrowserable list, then an enum, then a browser identifier (optionally over a supplied
 * DataTable), and last a query built from table, columns and clauses. Template parts are found in
 * OnApplyTemplate, which must run before the button, ID box or selector can be used. _IsFlashing
 * drives a half-second timer that alternates the text colour.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Privemex.Framework
{
    public class IdeaSelectorControl : UserControl
    {
        private TextBlock Label;
        public TextBlock Textbox;
        IdeaTextbox IdTextbox;
        private Button button;
        /// <summary>
        /// Backing field for _ID; _Clear resets it to 0.
        /// </summary>
        private int mID = 0;
        /// <summary>
        /// Filled from the Selector calls' out parameters; selectedText is also what OpenSelector
        /// returns on the enum, identifier and query paths, so a cancelled enum pick returns
        /// whatever it held before.
        /// </summary>
        private int selectedId;
        private string selectedText = "";

        public delegate void AfterSelect(int SelectedID);
        public event IdeaSelectorControl.AfterSelect _OnAfterSelect;

        public delegate void EscapeWithNoSelect();
        public event IdeaSelectorControl.EscapeWithNoSelect _OnEscapeWithNoSelect;

        public static readonly DependencyProperty _ButtonVisibilityProperty =
            DependencyProperty.Register("_ButtonVisibility", typeof(Visibility), typeof(IdeaSelectorControl), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty _FontFamilyProperty =
            DependencyProperty.Register("_FontFamily", typeof(FontFamily), typeof(IdeaSelectorControl));
        public static readonly DependencyProperty _TextProperty =
                    DependencyProperty.Register("_Text", typeof(string), typeof(IdeaSelectorControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty _IdTextboxVisibilityProperty =
            DependencyProperty.Register("_IdTextboxVisibility", typeof(Visibility), typeof(IdeaSelectorControl), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Optional sources read only by OpenSelector and the Return handler; the private getters
        /// mean callers can set them but not read them back.
        /// </summary>
        public DataTable _DataTableToUseOnTheFly { private get; set; }
        public Enum _EnumToUseOnTheFly { private get; set; }
        public List<IBrowserable> _BrowserableOnTheFly { private get; set; }

        public static readonly DependencyProperty _TitleProperty =
               DependencyProperty.Register("_Title", typeof(string), typeof(IdeaSelectorControl), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty _TextAlignmentProperty =
                    DependencyProperty.Register("_TextAlignment", typeof(TextAlignment), typeof(IdeaSelectorControl));
        /// <summary>
        /// The default brush is built once, when the type's static fields initialise, from the
        /// theme current at that moment, so later theme changes do not alter this default.
        /// </summary>
        public static readonly DependencyProperty _ForegroundProperty =
                    DependencyProperty.Register("_Foreground", typeof(Brush), typeof(IdeaSelectorControl),
                    new UIPropertyMetadata(new SolidColorBrush(IdeaSettings.ThemeCurrent.WindowForeground)));


        public static readonly DependencyProperty _FontSizeProperty =
                DependencyProperty.Register("_FontSize", typeof(double), typeof(IdeaSelectorControl));


        public static readonly DependencyProperty _FontWeightProperty =
                DependencyProperty.Register("_FontWeight", typeof(FontWeight), typeof(IdeaSelectorControl));

        public string _ColumnsTitles { get; set; }

        private System.Collections.Generic.List<System.Windows.TextAlignment> ColumnsAlignment { get; set; }
        public string _ColumnsAlignment { get; set; }
        public string _TableName { get; set; }
        public string _SelectColumns { get; set; }
        public string _WhereClause { get; set; }
        public string _OtherClause { get; set; }
        public int _ExcludedId { get; set; }
        public string _ResultSelectFilter { get; set; }

        public int _NameColumnIndex { get; set; }
        public int _IDColumnIndex { get; set; }

        public bool _HorizontalPlacement { get; set; }

        /// <summary>
        /// True once any non-empty text is set; _ID is not consulted.
        /// </summary>
        public bool IamValied => !string.IsNullOrEmpty(_Text);

        /// <summary>
        /// The setter keeps the template's ID box in step; before OnApplyTemplate the box is null
        /// and only the field changes, and OnApplyTemplate does not copy the ID across afterwards.
        /// </summary>
        public int _ID
        {
            get { return mID; }
            set
            {
                mID = value;
                if (IdTextbox != null)
                {
                    IdTextbox.Text = value.ToString();
                }
            }
        }
        public Visibility _ButtonVisibility
        {
            get { return (Visibility)GetValue(_ButtonVisibilityProperty); }
            set { SetValue(_ButtonVisibilityProperty, value); }
        }
        public FontFamily _FontFamily
        {
            get { return (FontFamily)GetValue(_FontFamilyProperty); }
            set { SetValue(_FontFamilyProperty, value); }
        }
        /// <summary>
        /// The setter also writes the template text block; values set through binding or SetValue
        /// bypass this setter and do not write Textbox directly.
        /// </summary>
        public string _Text
        {
            get { return (string)GetValue(_TextProperty); }
            set
            {
                if (Textbox != null)
                {
                    Textbox.Text = value;
                }
                SetValue(_TextProperty, value);
            }
        }
        public Visibility _IdTextboxVisibility
        {
            get { return (Visibility)GetValue(_IdTextboxVisibilityProperty); }
            set { SetValue(_IdTextboxVisibilityProperty, value); }
        }

        public string _Title
        {
            get { return (string)GetValue(_TitleProperty); }
            set { SetValue(_TitleProperty, value); }
        }

        public TextAlignment _TextAlignment
        {
            get { return (TextAlignment)GetValue(_TextAlignmentProperty); }
            set { SetValue(_TextAlignmentProperty, value); }
        }

        public Brush _Foreground
        {
            get { return (Brush)GetValue(_ForegroundProperty); }
            set { SetValue(_ForegroundProperty, value); }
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

        public static readonly DependencyProperty _HeightTextboxProperty =
                DependencyProperty.Register("_HeightTextbox", typeof(double), typeof(IdeaSelectorControl), new UIPropertyMetadata(double.NaN));

        public double _HeightTextbox
        {
            get { return (double)GetValue(_HeightTextboxProperty); }
            set { SetValue(_HeightTextboxProperty, value); }
        }

        public static readonly DependencyProperty _IsEnabledProperty =
                DependencyProperty.Register("_IsEnabled", typeof(bool), typeof(IdeaSelectorControl));

        /// <summary>
        /// The value is mirrored onto the template button when it exists; OnApplyTemplate copies it
        /// again, so the constructor's true still reaches the button.
        /// </summary>
        public bool _IsEnabled
        {
            get { return (bool)GetValue(_IsEnabledProperty); }
            set
            {
                if (button != null)
                {
                    button.IsEnabled = value;
                }
                SetValue(_IsEnabledProperty, value);
            }
        }

        /// <summary>
        /// Created on the first switch to true and disposed on the switch back; its Elapsed handler
        /// runs on a thread-pool thread, hence the dispatcher calls around each Textbox change.
        /// </summary>
        System.Timers.Timer flashingTimer;
        public static readonly DependencyProperty _IsFlashingProperty =
                DependencyProperty.Register("_IsFlashing", typeof(bool), typeof(IdeaSelectorControl),
                    new PropertyMetadata(false, new PropertyChangedCallback(FlashingChanged)));
        /// <summary>
        /// Routes changes made through SetValue, bindings or styles into the setter's timer logic;
        /// the setter's own SetValue then finds the value unchanged, so this callback does not fire
        /// again.
        /// </summary>
        private static void FlashingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IdeaSelectorControl)d)._IsFlashing = (bool)e.NewValue;
        }

        public bool _IsFlashing
        {
            get { return (bool)GetValue(_IsFlashingProperty); }
            set
            {
                SetValue(_IsFlashingProperty, value);
                if (value == true)
                {
                    if (flashingTimer == null)
                    {
                        // Captured by the Elapsed handler and flipped on every tick, so ticks
                        // alternate the accent and normal foreground; setting true while a timer
                        // already runs starts nothing new.
                        bool flashingOn = true;
                        flashingTimer = new System.Timers.Timer(500);//0.5 sec
                        flashingTimer.Elapsed += (s1, e1) =>
                        {
                            Dispatcher.InvokeIfRequired(() =>
                            {
                                if (flashingOn)
                                {
                                    Textbox.Foreground = IdeaSettings.ThemeCurrent.AccentColor1.ToBrush();
                                }
                                else
                                {
                                    Textbox.Foreground = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush();
                                }

                            });

                            flashingOn = !flashingOn;

                        };
                        flashingTimer.Start();
                    }
                }
                else
                {
                    // Turning flashing off restores the normal foreground and releases the timer,
                    // so a later true builds a fresh one.
                    Dispatcher.InvokeIfRequired(() =>
                    {
                        Textbox.Foreground = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush();
                        Textbox.Refresh();
                    });
                    if (flashingTimer != null)
                    {
                        flashingTimer.Stop();
                        flashingTimer.Dispose();
                        flashingTimer = null;
                    }
                }
            }
        }


        public void _ShowSelector()
        {
            // Raising the routed Click event runs Button_Click just as a real click would; the
            // template must already be applied.
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        public string _BrowserIdentifier { get; set; }

        /// <summary>
        /// Points the default style key at this type, so its template comes from the style
        /// registered for IdeaSelectorControl.
        /// </summary>
        static IdeaSelectorControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaSelectorControl),
                new FrameworkPropertyMetadata(typeof(IdeaSelectorControl)));
        }

        public IdeaSelectorControl()
        {
            _IsEnabled = true;
            Height = double.NaN;
        }


        /// <summary>
        /// The ID box ends up blank rather than showing the "0" that _ID's setter writes into it.
        /// </summary>
        public void _Clear()
        {
            _ID = 0;
            _Text = "";
            if (IdTextbox != null)
            {
                IdTextbox.Text = "";
            }
        }

        /// <summary>
        /// Every part is used without a null check, so the template must supply MainTempGrid, text,
        /// label, Button and IdTextbox.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var maingrid = GetTemplateChild("MainTempGrid") as Grid;

            Textbox = GetTemplateChild("text") as TextBlock;
            Label = GetTemplateChild("label") as TextBlock;
            button = GetTemplateChild("Button") as Button;
            IdTextbox = GetTemplateChild("IdTextbox") as IdeaTextbox;
            // Return in this box is taken by IdTextbox_PreviewKeyDown as a lookup, so the box's
            // own Return behaviour is switched off.
            IdTextbox._ReturnKeyMovesFocus = false;
            IdTextbox.PreviewKeyDown += IdTextbox_PreviewKeyDown;
            button.Click += Button_Click;
            Textbox.Text = _Text;
            // The horizontal layout puts the label beside the field: the first column is fixed at
            // 130 and the label moves to row 1, spanning one column.
            if (_HorizontalPlacement == true)
            {
                maingrid.ColumnDefinitions.First().Width = new GridLength(130);
                Label.VerticalAlignment = VerticalAlignment.Center;
                Label.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetRow(Label, 1);
                Grid.SetColumnSpan(Label, 1);
            }
            button.IsEnabled = _IsEnabled;
            // Any filter assigned before the template is applied is cleared here.
            _ResultSelectFilter = "";
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Return with a typed ID and a browser identifier asks Selector to resolve that number,
        /// taking the record and moving focus on success and changing nothing on failure. Return in
        /// an empty box opens the full selector. Return with text but no identifier is marked
        /// handled and does nothing. Other keys pass through.
        /// </summary>
        private void IdTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(IdTextbox.Text))
                {
                    if (!string.IsNullOrEmpty(_BrowserIdentifier))
                    {
                        // The typed text, converted with ToInt, goes in as the lookup value, and
                        // no excluded IDs are passed, unlike the button path.
                        if (msg.Selector(IdeaSettings.MasterDataSource, _BrowserIdentifier, out selectedId, out selectedText,
                                _DataTableToUseOnTheFly, _ID, null, IdTextbox.Text.ToInt(), _ResultSelectFilter))
                        {
                            _ID = selectedId;
                            _Text = selectedText;
                            IdTextbox.Text = selectedId.ToString();
                            Textbox.Text = selectedText;
                            _OnAfterSelect?.Invoke(_ID);
                            var uie = Keyboard.FocusedElement as FrameworkElement;
                            uie?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    OpenSelector();
                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Each path that opens a dialog updates the same state on success; since every path sets
        /// _ID, its setter also rewrites the ID box even where the box is not set again explicitly.
        /// </summary>
        string OpenSelector()
        {
            IdeaMessage msg = new IdeaMessage();
            if (_BrowserableOnTheFly != null)
            {
                string str = "";
                int newid = 0;

                if (msg.Selector(_BrowserableOnTheFly, "select", out newid, out str, _ID))
                {
                    _ID = newid;
                    _Text = str;
                    IdTextbox.Text = _ID.ToString();
                    Textbox.Text = str;
                    _OnAfterSelect?.Invoke(_ID);
                    var uie = Keyboard.FocusedElement as FrameworkElement;
                    uie?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    _OnEscapeWithNoSelect?.Invoke();
                }
                return str;
            }
            else
            if (_EnumToUseOnTheFly != null)
            {
                int selectedIndex = 0;
                if (msg.Selector(_EnumToUseOnTheFly, "select", out selectedIndex))
                {
                    // The selected index is looked up in Enum.GetNames, which orders names by
                    // underlying value, and translated for display; for an enum A, B, C with
                    // values 0, 1, 2, index 2 shows the translation of C. The index, not the
                    // enum's value, becomes _ID.
                    string[] names = Enum.GetNames(_EnumToUseOnTheFly.GetType());
                    selectedText = names[selectedIndex].Translate();
                    _ID = selectedIndex;
                    _Text = selectedText;
                    IdTextbox.Text = selectedIndex.ToString();
                    Textbox.Text = selectedText;
                    _OnAfterSelect?.Invoke(_ID);
                    var uie = Keyboard.FocusedElement as FrameworkElement;
                    uie?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    _OnEscapeWithNoSelect?.Invoke();
                }

                return selectedText;
            }
            else
            if ((_DataTableToUseOnTheFly != null) &&
                (string.IsNullOrEmpty(_BrowserIdentifier)))
            {
                // Without an identifier the table has no headers, alignments or return columns, so
                // no dialog opens; the note appears only when Engines.IsRunningInIde is true.
                if (Engines.IsRunningInIde)
                {
                    MessageBox.Show("Programmer Note: When using _DataTableToUseOnTheFly you must add _BrowserIdentifier for the purpose of headers, alignments, retID and retName");
                }
                return "";
            }
            else
            if (!string.IsNullOrEmpty(_BrowserIdentifier))
            {
                if (msg.Selector(IdeaSettings.MasterDataSource, _BrowserIdentifier, out selectedId, out selectedText,
                             _DataTableToUseOnTheFly, _ID, _ExcludedId == 0 ? null : new List<int>() { _ExcludedId }, 0, _ResultSelectFilter))
                {
                    _ID = selectedId;
                    _Text = selectedText;
                    IdTextbox.Text = selectedId.ToString();
                    Textbox.Text = selectedText;
                    _OnAfterSelect?.Invoke(_ID);
                    var uie = Keyboard.FocusedElement as FrameworkElement;
                    uie?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    _OnEscapeWithNoSelect?.Invoke();
                }
                return selectedText;
            }

            // Titles and alignments are both '|'-separated and should line up one to one; each
            // alignment must parse as a TextAlignment name, so "Left|Right" gives Left then Right,
            // and _ColumnsAlignment must be set whenever _ColumnsTitles is.
            if (_ColumnsTitles != null)
            {
                List<string> Columns = _ColumnsTitles.Split('|').ToList();
                ColumnsAlignment = (new System.Collections.Generic.List<string>(_ColumnsAlignment.Split(new char[] { '|' }))).ConvertAll(x => (TextAlignment)Enum.Parse(typeof(TextAlignment), x));

                if (msg.Selector(IdeaSettings.MasterDataSource, _Title, Columns, ColumnsAlignment, _TableName, _SelectColumns, _WhereClause, _OtherClause,
                    _IDColumnIndex, _NameColumnIndex, out selectedId, out selectedText, "NAME", "IsActive", false, 0, null))
                {
                    _ID = selectedId;
                    _Text = selectedText;
                    Textbox.Text = selectedText;
                    _OnAfterSelect?.Invoke(_ID);
                    var uie = Keyboard.FocusedElement as FrameworkElement;
                    uie.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    _OnEscapeWithNoSelect?.Invoke();
                }

                return selectedText;
            }

            // Reached when no source is configured: no dialog opens and neither event is raised.
            return "";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenSelector();
        }

        /// <summary>
        /// The ID box gets focus when it is visible, otherwise the button if the template has
        /// supplied one; any exception reaching this call is ignored.
        /// </summary>
        public void Focus()
        {
            try
            {
                Application.Current.Dispatcher.InvokeIfRequired(() =>
                {
                    if (_IdTextboxVisibility == Visibility.Visible)
                        IdTextbox.Focus();
                    else
                    if (button != null)
                        button.Focus();
                });
            }
            catch
            {

            }
        }
    }
}
