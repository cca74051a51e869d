/*
 * A WPF TextBox that screens and reshapes input according to the rule in _Rule (numeric, date/time
 * or string kinds), records in IamValied whether the current text passes that rule, and lets
 * Return and the arrow keys move focus between fields. Typed characters are first screened in
 * OnPreviewTextInput, then OnTextChanged checks the resulting text, trims characters that break a
 * parse, inserts ':' or '/' at fixed lengths and sets IamValied. The OnPreviewKeyDown override
 * runs before the textBox_KeyDown instance handler, so keys it marks handled never reach that
 * handler. On losing focus the control can restore the last Enter-committed text, pull focus back
 * when invalid, and apply _DefaultFormat to double values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Privemex.Framework
{
    public class IdeaTextbox : TextBox
    {
        /// <summary>
        /// Backing store for IamValied; OnTextChanged rewrites it on each text change, and
        /// OnLostFocus reads it to decide whether to pull focus back.
        /// </summary>
        private bool _valid = false;
        #region "Properties"
        /// <summary>
        /// When true, OnTextChanged moves focus to the next element once the caret reaches
        /// MaxLength; otherwise it selects the last character so the next keystroke overwrites it.
        /// </summary>
        public bool _AutoMoveFocusWhenMaxLengthReached { get; set; }
        /// <summary>
        /// Forced to false in the Initialized handler when _MultiLine is set, so Up and Down keep
        /// moving between lines.
        /// </summary>
        public bool _ArrowKeysMovesFocus { get; set; } = true;
        public bool _AllowNegative { get; set; }
        /// <summary>
        /// Read by OnLostFocus: when IamValied is false, focus is queued to come back to this box.
        /// </summary>
        public bool _DontMoveIfNotVaildated {get;set;}
        /// <summary>
        /// A .NET numeric format string such as "N2"; OnLostFocus applies it only under the
        /// numbers_Double rule and only when the text parses as a double.
        /// </summary>
        public string _DefaultFormat { get; set; }
        /// <summary>
        /// Turns on commit-by-Enter mode: OnGotFocus clears the box, Return stores the text in
        /// PreviousText, and OnLostFocus puts PreviousText back, so leaving without Return reverts
        /// to the last committed value.
        /// </summary>
        public bool _CommitByPressEnter { get; set; }
        public Boolean IamValied 
        {
            get {return _valid;}
            set { _valid = value;}
        }
        #endregion
        #region "Dependency Props"
        #region "ReturnKeyMovesFocus"
        /// <summary>
        /// Defaults to true, so Return moves focus unless markup turns it off; the callback writes
        /// the new value back through the CLR wrapper.
        /// </summary>
        public static readonly DependencyProperty _ReturnKeyMovesFocusProperty = DependencyProperty.Register("_ReturnKeyMovesFocus", typeof(bool), typeof(IdeaTextbox), new UIPropertyMetadata(true, new PropertyChangedCallback(OnReturnKey)));
        private static void OnReturnKey(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IdeaTextbox)._ReturnKeyMovesFocus = bool.Parse(e.NewValue.ToString());
        }
        public bool _ReturnKeyMovesFocus
        {
            get { return (bool)GetValue(_ReturnKeyMovesFocusProperty); }
            set { SetValue(_ReturnKeyMovesFocusProperty, value); }
        }
        #endregion
        #region "DefaultValueIfNull"
        /// <summary>
        /// Text that OnTextChanged puts back, fully selected, whenever the box becomes empty.
        /// </summary>
        public static readonly DependencyProperty _DefaultValueIfNullProperty
                = DependencyProperty.Register("_DefaultValueIfNull", typeof(string), typeof(IdeaTextbox));

        public string _DefaultValueIfNull
        {
            get { return (string)GetValue(_DefaultValueIfNullProperty); }
            set { SetValue(_DefaultValueIfNullProperty, value); }
        }
        #endregion
        #region "MultiLine"
        /// <summary>
        /// Read once in the Initialized handler to switch the box into wrapping, Return-accepting
        /// mode and to turn off focus movement by Return and arrow keys.
        /// </summary>
        public static readonly DependencyProperty _MultiLineProperty
        = DependencyProperty.Register("_MultiLine", typeof(bool), typeof(IdeaTextbox));

        public bool _MultiLine
        {
            get { return (bool)GetValue(_MultiLineProperty); }
            set { SetValue(_MultiLineProperty, value); }
        }
        #endregion
        #region "Rule"
        /// <summary>
        /// Selects which screening and validation path OnPreviewTextInput and OnTextChanged take.
        /// </summary>
        public static readonly DependencyProperty _RuleProperty
        = DependencyProperty.Register("_Rule", typeof(RulesEnum), typeof(IdeaTextbox));

        public RulesEnum _Rule
        {
            get { return (RulesEnum)GetValue(_RuleProperty); }
            set { SetValue(_RuleProperty, value); }
        }
        #endregion
        #endregion
        static IdeaTextbox()
        {
            // Makes the default style be looked up by this type rather than by TextBox's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaTextbox), new FrameworkPropertyMetadata(typeof(IdeaTextbox)));
        }
        /// <summary>
        /// Last text committed with Return while _CommitByPressEnter is on; OnLostFocus writes it
        /// back into Text.
        /// </summary>
        String PreviousText = "";   
        public IdeaTextbox()
        {
            if (!string.IsNullOrEmpty(_DefaultValueIfNull))
            {
                Text = _DefaultValueIfNull;
            }
            // These instance handlers run after the class's own overrides for the same events.
            this.PreviewTextInput += OnPreviewTextInput;
            this.TextChanged += OnTextChanged;
            this.PreviewKeyDown += textBox_KeyDown;
            // Deferred to Initialized because markup assigns _Rule and _MultiLine after the
            // constructor runs.
            this.Initialized += (s2, e2) =>
            {
                if (_Rule == RulesEnum.String_Capital)
                {
                    this.CharacterCasing = System.Windows.Controls.CharacterCasing.Upper;
                }
                if (_MultiLine)
                {
                    this._ArrowKeysMovesFocus = false;
                    this._ReturnKeyMovesFocus = false;
                    this.AcceptsReturn = true;
                    this.TextWrapping = System.Windows.TextWrapping.Wrap;
                    this.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                    this.MaxLines = 99;
                }
                     
                switch (_Rule)
                {
                    case RulesEnum.numbers_Double:
                        // Caps length at one digit fewer than long.MaxValue has:
                        // "9223372036854775807" is 19 characters, so the cap is 18. A MaxLength of
                        // 0 (no limit) or 25 becomes 18; a MaxLength of 10 stays 10.
                        this.MaxLength = Math.Min(this.MaxLength == 0 ? long.MaxValue.ToString().Length - 1 : this.MaxLength, long.MaxValue.ToString().Length - 1);
                        break;

                    case RulesEnum.numbers_Int:
                        // int.MaxValue is "2147483647" (10 characters), so the cap is 9; any run
                        // of 9 digits fits in an int, so digit-only input never fails int.TryParse
                        // for overflow.
                        this.MaxLength = Math.Min(this.MaxLength == 0 ? int.MaxValue.ToString().Length - 1 : this.MaxLength, int.MaxValue.ToString().Length - 1);
                        break;

                    case RulesEnum.numbers_Long:
                        this.MaxLength = Math.Min(this.MaxLength == 0 ? long.MaxValue.ToString().Length - 1 : this.MaxLength, long.MaxValue.ToString().Length - 1);
                        break;
                }
            };
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        // Multi-line boxes keep Return so AcceptsReturn can insert a line break;
                        // returning here also skips base handling and leaves the key unhandled for
                        // textBox_KeyDown.
                        if (this._ReturnKeyMovesFocus == false || this._MultiLine==true )
                            return;
                        // Stored here because e.Handled below stops textBox_KeyDown from seeing
                        // this Return.
                        if (_CommitByPressEnter == true)
                        {
                            PreviousText = this.Text;
                        }
                        // Marked handled so the Return does not also reach the TextBox or the
                        // instance handler after focus has moved.
                        this.FocusNext(e);
                        e.Handled = true;
                        return;
                    }
                case Key.Up:
                    if (this._ArrowKeysMovesFocus)
                    {
                        this.FocusPrevious(e);
                        e.Handled = true;
                    }
                    break;
                case Key.Down:
                    if (this._ArrowKeysMovesFocus)
                    {
                        this.FocusNext(e);
                        e.Handled = true;
                    }
                    break;
                 
            }
            base.OnPreviewKeyDown(e);
        }
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Backspace key-up returns without calling the base handler.
                case Key.Back:
                    return;
                case Key.End:
                    #region "Jump to end code"
                    // Acts only when the box is full, e.g. MaxLength 5 and text "12345": End then
                    // selects index 4, one character long, so the next digit replaces the last
                    // one.
                    if (this.Text.Length != MaxLength || this.Text.Length==0)
                        return;
                    this.SelectionStart = this.MaxLength - 1;
                    this.SelectionLength = 1;
                    return;
                    #endregion
            }
            base.OnPreviewKeyUp(e);
        }

        private void FocusNext(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // Focus is moved from the element that raised the key event, which is the inner
            // element when the event came from inside the template.
            UIElement keyboardFocus = e.OriginalSource as UIElement;
            keyboardFocus.MoveFocus(tRequest);
        }
        private void FocusPrevious(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
            UIElement keyboardFocus = e.OriginalSource as UIElement;
            keyboardFocus.MoveFocus(tRequest);
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Clearing on entry means the user always types a fresh value in commit-by-Enter mode;
            // the old value survives in PreviousText.
            if (this._CommitByPressEnter == true)
            {
                this.Text = "";
            }
            this.SelectAll();
            base.OnGotFocus(e);
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (this._CommitByPressEnter == true)
            {
                // Restores the committed value, discarding whatever was typed since the last
                // Return.
                this.Text = PreviousText;
            }
            if (this.IamValied==false)
            {
                if (_DontMoveIfNotVaildated == true)
                {
                    // Queued at Background priority so Focus runs after the current focus change
                    // has finished; calling it directly here would be overridden by the move still
                    // in progress.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        this.Focus();
                    }));
                }
                IamValied = false;
            }
            if (string.IsNullOrEmpty(this._DefaultFormat) == false)
            {
                if (string.IsNullOrEmpty(this.Text) == false)
                {
                    double value;
                    // Example: _DefaultFormat "N2" and text "1234.5" become "1,234.50" under a
                    // culture using ',' for groups and '.' for decimals; the new Text passes
                    // through OnTextChanged again.
                    if (this._Rule == RulesEnum.numbers_Double && double.TryParse(this.Text, out value))
                    {
                        this.Text = string.Format("{0:" + this._DefaultFormat + "}", value);
                    }
                }
            }
            // Any exception from the base handler is caught and dropped here.
            try
            {
                base.OnLostFocus(e);
            }
            catch
            {
            }
        }
        private void textBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (_CommitByPressEnter == true)
                    {
                        PreviousText = this.Text;
                    }
                    break;
                case Key.Back:
                    // Removes the separator together with the digit before it, e.g. "12/" becomes
                    // "1"; deleting only the '/' would leave length 2, and OnTextChanged would
                    // append '/' again at once.
                    if (this._Rule == RulesEnum.dateTime_mm_yyyy || this._Rule == RulesEnum.dateTime_dd_mm_yyyy)
                    {
                        if (this.Text.EndsWith("/"))
                        {
                            Text = this.Text.Substring(0, Math.Max(0, this.Text.Length - 2));
                            this.CaretIndex = this.Text.Length;
                            e.Handled = true;
                        }
                    }
                    if (this._Rule == RulesEnum.dateTime_Hh_Mm)
                    {
                        if (this.Text.EndsWith(":"))
                        {
                            // Same two-character removal for the time rule, e.g. "09:" becomes
                            // "0".
                            Text = this.Text.Substring(0, this.Text.Length - 2);
                            this.CaretIndex = this.Text.Length;
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Space:
                    // Space is blocked for every rule except the two string rules.
                    if (_Rule == RulesEnum.String_Capital || _Rule==RulesEnum.String)
                        return;
                    e.Handled = true;
                    break;
            }
        }
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // An emptied box is refilled with the default and selected, so typing replaces it.
            if (string.IsNullOrEmpty(_DefaultValueIfNull)==false && string.IsNullOrEmpty(Text)==true)
            {
                this.Text = _DefaultValueIfNull;
                this.SelectAll();
            }
            switch (this._Rule)
            {
                case RulesEnum.numbers_Double:
                case RulesEnum.numbers_Int:
                case RulesEnum.numbers_Long:
                    // OnPreviewTextInput drops a typed '-' for the Int and Double rules, so the
                    // sign reaches this point only through text that bypassed that screening.
                    // Removing it raises TextChanged again, and that nested call does the
                    // validation; hence the return.
                    if (this._AllowNegative == false && this.Text.Contains("-") == true)
                    {
                        this.Text = Text.Replace("-", "");
                        this.SelectAll();
                        return;
                    }
                    if (_AllowNegative == true )
                    {
                        // Text already starting with '-' returns here, before the parse checks
                        // below, so IamValied is not recomputed for it.
                        if (this.Text.StartsWith("-")==true)
                            return;
                        if (this.Text.EndsWith("-") == true)
                        {
                            // A sign added at the end is moved to the front, e.g. "12-" becomes
                            // "-12".
                            this.Text = "-"+Text.Replace("-", "");
                            this.CaretIndex = this.Text.Length;
                            return;
                        }
                    }

                    
                    break;

            }
            TextBox textBox;
            textBox = sender as TextBox;
            if (_Rule == RulesEnum.numbers_Int)
            {
                int result;
                IamValied =
                    int.TryParse(textBox.Text, out result);
                if (!IamValied)
                {
                    // The last character is dropped when the text no longer parses, e.g. "12a"
                    // becomes "12"; the assignment raises TextChanged again, and that pass
                    // revalidates the shorter text. Empty text fails the parse, so IamValied is
                    // false when the box is empty.
                    textBox.Text = textBox.Text.Substring(0, Math.Max(0, textBox.Text.Length - 1));
                    textBox.CaretIndex = textBox.Text.Length;
                }
            }
            else if (_Rule == RulesEnum.numbers_Double)
            {
                double result;
                IamValied =
                    double.TryParse(textBox.Text, out result);
                if (!IamValied)
                {
                    textBox.Text = textBox.Text.Substring(0, Math.Max(0, textBox.Text.Length - 1));
                    textBox.CaretIndex = textBox.Text.Length;
                }
            }
            else if (_Rule == RulesEnum.numbers_Long)
            {
                long result;
                IamValied =
                    long.TryParse(textBox.Text, out result);
                if (!IamValied)
                {
                    textBox.Text = textBox.Text.Substring(0, Math.Max(0, textBox.Text.Length - 1));
                    textBox.CaretIndex = textBox.Text.Length;
                }
            }
            else if (_Rule == RulesEnum.dateTime_Hh_Mm)
            {
                // Over-long time text is parsed loosely and rewritten as five-character "HH:mm";
                // when the parse fails, t stays at DateTime's default and the text becomes
                // "00:00".
                if (textBox.Text.Length > 5)
                {
                    DateTime t;
                    DateTime.TryParse(textBox.Text, out t);
                    textBox.Text = t.ToString("HH:mm");
                }
                if (textBox.Text.Length > 5)
                {
                    IamValied = true;
                    textBox.Text = textBox.Text.Substring(0, Math.Max(0, textBox.Text.Length - 1));
                    textBox.CaretIndex = textBox.Text.Length;
                }
                else { this.IamValied = false; }
                // After two digits, e.g. "09", a colon is appended to give "09:".
                if (textBox.Text.Length == 2)
                {
                    textBox.Text += ":";
                    textBox.CaretIndex = textBox.Text.Length;
                }
                if (textBox.Text.Length == 5)
                {
                    System.DateTime parsedDate;

                    // Strict invariant check, e.g. "23:59" passes and selects its last digit,
                    // while "25:00" fails.
                    if (System.DateTime.TryParseExact(textBox.Text, "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
                    {
                        textBox.Select(textBox.Text.Length - 1, 1);
                        IamValied = true;
                    }
                    else
                    {
                        // Setting Text runs this handler again, and that nested pass marks "00:00"
                        // valid; the assignment below runs afterwards, so the box ends up invalid
                        // and fully selected.
                        textBox.Text = "00:00";
                        textBox.SelectAll();
                        IamValied = false;
                    }
                }
            }
            else if (_Rule == RulesEnum.dateTime_mm_yyyy)
            {
                // An eighth character is trimmed; the trimmed seven-character text is checked
                // again below.
                if (textBox.Text.Length > 7)
                {
                    IamValied = true;
                    textBox.Text = textBox.Text.Substring(0, Math.Max(0, textBox.Text.Length - 1));
                    textBox.CaretIndex = textBox.Text.Length;
                }
                else { this.IamValied = false; }
                if (textBox.Text.Length == 2)
                {
                    textBox.Text += "/";
                    textBox.CaretIndex = textBox.Text.Length;
                }
                // Only the full "MM/yyyy" form can be valid, e.g. "07/2024" passes and "13/2024"
                // fails; lengths 3 to 6 stay invalid.
                if (textBox.Text.Length == 7)
                {
                    System.DateTime parsedDate;

                    if (System.DateTime.TryParseExact(textBox.Text, "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
                    {
                        textBox.Select(textBox.Text.Length - 1, 1);
                        IamValied = true;
                    }
                    else
                    {
                        textBox.SelectAll();
                        IamValied = false;
                    }
                }
            }
            else if (_Rule == RulesEnum.dateTime_dd_mm_yyyy)
            {
                if (textBox.Text.Length > 10)
                {
                    textBox.Text = textBox.Text.Substring(0, Math.Max(0, textBox.Text.Length - 1));
                    textBox.CaretIndex = textBox.Text.Length;
                }
                // Separators go in after the day and after the month: "31" becomes "31/", and
                // "31/12" becomes "31/12/".
                if (textBox.Text.Length == 2 || textBox.Text.Length == 5)
                {
                    textBox.Text += "/";
                    textBox.CaretIndex = textBox.Text.Length;
                }
                if (textBox.Text.Length == 10)
                {
                    System.DateTime parsedDate;

                    // Checks the calendar as well as the shape, so "31/02/2020" fails and the text
                    // is selected for retyping.
                    if (System.DateTime.TryParseExact(textBox.Text, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
                    {
                        textBox.Select(textBox.Text.Length - 1, 1);
                        IamValied = true;
                    }
                    else
                    {
                        textBox.SelectAll();
                        IamValied = false;
                    }
                }
                else { this.IamValied = false; }
            }
            else
            {
                // String rules and any other rule without a check count as always valid.
                this.IamValied = true;
            }
            // With MaxLength 4 and text "1234", the caret sits at 4, which triggers this branch.
            if (this.SelectionStart == this.MaxLength)
            {
                if (this._AutoMoveFocusWhenMaxLengthReached)
                {
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true });
                }
                else
                {
                    // Keeps the branch from firing when MaxLength is 0 (no limit) and the caret is
                    // at the start.
                    if (this.SelectionStart != 0)
                    {
                        this.SelectionStart = this.MaxLength - 1;
                        this.SelectionLength = 1;
                    }
                }
            }
        }
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input is rejected when Engines.IsRegexMatchExists returns true for a character class
            // of single quote, double quote and comma.
            if (Engines.IsRegexMatchExists(e.Text, "['\",]") == true)
            {
                e.Handled = true;
                return;
            }
            switch (_Rule)
            {
                case RulesEnum.numbers_Double:
                    string separator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                    // Digits and the current culture's decimal separator are accepted, with only
                    // one separator: with '.' as separator, "12" then "." is allowed, but a second
                    // "." is dropped.
                    if (("1234567890" + separator).Contains(e.Text) == false || (e.Text == separator && Text.Contains(separator)))
                    {
                        e.Handled = true;
                    }
                    break;
                case RulesEnum.numbers_Int:
                // The date and time rules take digits only; the ':' and '/' separators come from
                // OnTextChanged.
                case RulesEnum.dateTime_Hh_Mm:
                case RulesEnum.dateTime_mm_yyyy:
                case RulesEnum.dateTime_dd_mm_yyyy:
                    // numbers_Long has no case here, so any character gets through; OnTextChanged
                    // then drops any trailing character that breaks long.TryParse.
                    if ("1234567890".Contains(e.Text) == false)
                    {
                        e.Handled = true;
                    }
                    break;
            }
        }
    }
}
