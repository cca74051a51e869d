/*
 * A TextBox that enforces its rule while typing and moves focus by keyboard. _Rule filters typed
 * characters, and once the control is initialized it also caps MaxLength and sets upper case. The
 * minus key flips the sign of numeric text, and Enter and the arrow keys move focus unless the box
 * is multi-line. A default text refills an emptied box, and on losing focus numeric text is
 * reformatted by _DefaultFormat.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Privemex.Framework
{
	public class IdeaTextboxB : TextBox
	{
		public IdeaTextboxB()
		{
			// Rule and mode are applied in Initialized, after XAML has set the properties. XAML
			// sets dependency properties directly, so the CLR setters below do not run for it.
			this.Initialized += (s2, e2) =>
			{
				if (_MultiLine)
				{
					this._ArrowKeysMovesFocus = false; this._ReturnKeyMovesFocus = false;
					this.AcceptsReturn = true;
					this.TextWrapping = TextWrapping.Wrap;
					this.VerticalContentAlignment = VerticalAlignment.Top;

					MaxLines = 99; //for forcing rows on text box via maxlength
				}
				else
				{
					// Single-line boxes get Enter and arrow focus moves unless the markup set
					// them.
					if (this.ReadLocalValue(ArrowKeysMovesFocusProperty) == DependencyProperty.UnsetValue) { this._ArrowKeysMovesFocus = true; }
					if (this.ReadLocalValue(ReturnKeyMovesFocusProperty) == DependencyProperty.UnsetValue) { this._ReturnKeyMovesFocus = true; }
				}

				if (_Rule == RulesEnum.String_Capital)
				{ CharacterCasing = System.Windows.Controls.CharacterCasing.Upper; }

				// Numeric rules cap the length one digit below the digit count of the type's
				// maximum, so accepted text always fits. long.MaxValue has 19 digits, giving 18,
				// and int.MaxValue has 10, giving 9. A MaxLength of 0 (no limit) becomes that cap,
				// and MaxLength 12 with numbers_Int becomes 9.
				switch (this._Rule)
				{
					case RulesEnum.numbers_Double:
						{ MaxLength = Math.Min(MaxLength == 0 ? long.MaxValue.ToString().Length - 1 : MaxLength, long.MaxValue.ToString().Length - 1); }
						break;

					case RulesEnum.numbers_Int:
						{ MaxLength = Math.Min(MaxLength == 0 ? int.MaxValue.ToString().Length - 1 : MaxLength, int.MaxValue.ToString().Length - 1); }
						break;

					case RulesEnum.numbers_Long:
						{ MaxLength = Math.Min(MaxLength == 0 ? long.MaxValue.ToString().Length - 1 : MaxLength, long.MaxValue.ToString().Length - 1); }
						break;
				}
			};
		}

		public static readonly DependencyProperty RuleProperty = DependencyProperty.Register("_Rule", typeof(RulesEnum), typeof(IdeaTextboxB), new PropertyMetadata(RulesEnum.String));

		public RulesEnum _Rule
		{
			set
			{
				this.SetValue(RuleProperty, value);
				if (value == RulesEnum.String_Capital)
				{ CharacterCasing = System.Windows.Controls.CharacterCasing.Upper; }
			}
			get { return (RulesEnum)this.GetValue(RuleProperty); }
		}

		public static readonly DependencyProperty DefaultValueIfNullProperty = DependencyProperty.Register("_DefaultValueIfNull", typeof(string), typeof(IdeaTextboxB), new PropertyMetadata(string.Empty));

		public string _DefaultValueIfNull
		{
			set
			{
				this.SetValue(DefaultValueIfNullProperty, value);
				// Setting a default fills the box at once if it is empty.
				if (Text.Length == 0) { Text = _DefaultValueIfNull; }
			}
			get { return (string)this.GetValue(DefaultValueIfNullProperty); }
		}

#pragma warning disable 219

		public static readonly DependencyProperty _MultiLineProperty = DependencyProperty.Register("_MultiLine", typeof(bool), typeof(IdeaTextboxB));

		public bool _MultiLine
		{
			set { this.SetValue(_MultiLineProperty, value); }
			get { return (bool)this.GetValue(_MultiLineProperty); }
		}

		public static readonly DependencyProperty AutoMoveFocusWhenMaxLengthReachedProperty = DependencyProperty.Register("_AutoMoveFocusWhenMaxLengthReached", typeof(bool), typeof(IdeaTextboxB), new PropertyMetadata(false));

		public bool _AutoMoveFocusWhenMaxLengthReached
		{
			set { SetValue(AutoMoveFocusWhenMaxLengthReachedProperty, value); }
			get { return (bool)base.GetValue(AutoMoveFocusWhenMaxLengthReachedProperty); }
		}

		public static readonly DependencyProperty DefaultFormatProperty = DependencyProperty.Register("_DefaultFormat", typeof(string), typeof(IdeaTextboxB), new PropertyMetadata(string.Empty));

		public string _DefaultFormat
		{
			set { SetValue(DefaultFormatProperty, value); }
			get { return (string)base.GetValue(DefaultFormatProperty); }
		}

		public static readonly DependencyProperty AllowNegativeProperty = DependencyProperty.Register("_AllowNegative", typeof(bool), typeof(IdeaTextboxB), new PropertyMetadata(false));

		public bool _AllowNegative
		{
			set { SetValue(AllowNegativeProperty, value); }
			get { return (bool)base.GetValue(AllowNegativeProperty); }
		}

		public static readonly DependencyProperty ReturnKeyMovesFocusProperty = DependencyProperty.Register("_ReturnKeyMovesFocus", typeof(bool), typeof(IdeaTextboxB), new PropertyMetadata(true));

		public bool _ReturnKeyMovesFocus
		{
			set { SetValue(ReturnKeyMovesFocusProperty, value); }
			get { return (bool)base.GetValue(ReturnKeyMovesFocusProperty); }
		}

		public static readonly DependencyProperty ArrowKeysMovesFocusProperty = DependencyProperty.Register("_ArrowKeysMovesFocus", typeof(bool), typeof(IdeaTextboxB), new PropertyMetadata(true));

		public bool _ArrowKeysMovesFocus
		{
			set { SetValue(ArrowKeysMovesFocusProperty, value); }
			get { return (bool)base.GetValue(ArrowKeysMovesFocusProperty); }
		}

		#pragma warning restore 219

		private void FocusNext(KeyEventArgs e) => (e.OriginalSource as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

		private void FocusPrevious(KeyEventArgs e) => (e.OriginalSource as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));

		/// <summary>
		/// Read once per control, from the current culture, when the control is created.
		/// </summary>
		private readonly string DecimalSeperator = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			// Focus paints the theme's accent colour and selects the text; losing focus clears the
			// background.
			this.Background = IdeaSettings.ThemeCurrent.AccentColor2.ToBrush();
			this.SelectAll();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			this.Background = System.Windows.Media.Brushes.Transparent;

			if (this._DefaultFormat.Length > 0 && Text.Length > 0)
			{
				// Only int and double rules are reformatted, and only text that parses as decimal.
				// For example, format N2 turns 1234.5 into 1,234.50 under a culture with comma
				// grouping.
				if (this._Rule == RulesEnum.numbers_Int || this._Rule == RulesEnum.numbers_Double)
				{ if (decimal.TryParse(Text, out decimal value)) { Text = string.Format("{0:" + this._DefaultFormat + "}", value); } }
			}

			base.OnLostFocus(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			// An emptied box gets its default back with all text selected, so the next key
			// replaces it. With default 0, deleting everything leaves a selected 0.
			if (Text.Length == 0 && this._DefaultValueIfNull.Length > 0)
			{
				Text = this._DefaultValueIfNull;
				this.SelectAll();
			}

			// The caret at MaxLength means the box has just filled. Focus then moves on, wrapping
			// past the last control, or else the last character is selected so another key
			// overwrites it. Example: with MaxLength 4, typing the fourth digit selects that
			// digit.
			if (this.SelectionStart == this.MaxLength)
			{
				if (this._AutoMoveFocusWhenMaxLengthReached)
				{
					TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
					request.Wrapped = true;
					this.MoveFocus(request);
				}
				else if (this.SelectionStart != 0)
				{ this.SelectionStart = this.MaxLength - 1; this.SelectionLength = 1; }
			}

			base.OnTextChanged(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					if (this._ArrowKeysMovesFocus) { FocusPrevious(e); e.Handled = true; }
					break;

				case Key.Down:
					if (this._ArrowKeysMovesFocus) { FocusNext(e); e.Handled = true; }
					break;

				// Return in a single-line box is always swallowed, and moves focus only when
				// _ReturnKeyMovesFocus is set; the return statement skips the base call.
				case Key.Return:
					if (this._ReturnKeyMovesFocus && !this._MultiLine) { FocusNext(e); }
					if (!this._MultiLine) { e.Handled = true; }
					return;

				// End is always swallowed; in a full box it selects the last character instead of
				// moving the caret.
				case Key.End:
					if (Text.Length == MaxLength && Text.Length != 0) { this.SelectionStart = MaxLength - 1; this.SelectionLength = 1; }
					e.Handled = true;
					return;
			}

			// The minus key toggles the sign instead of typing a minus. The character itself is
			// then refused by OnPreviewTextInput, which accepts no minus under numeric rules. Zero
			// is left as it is.
			if (e.Key == Key.OemMinus && _AllowNegative && Text.Length > 0)
			{
				if (_Rule == RulesEnum.numbers_Int || _Rule == RulesEnum.numbers_Double)
				{
					if (double.Parse(Text) == 0) { e.Handled = true; return; }
					// The caret follows the added or removed sign: 12 with the caret at 1 becomes
					// -12 with the caret at 2, and toggling back returns it to 1.
					var index = this.SelectionStart;
					Text = (-1 * decimal.Parse(Text)).ToString();
					if (double.Parse(Text) < 0 && index < Text.Length) { this.SelectionStart = index + 1; }
					else if (double.Parse(Text) > 0 && index > 1) { this.SelectionStart = index - 1; }
					else { this.SelectionStart = Text.Length; }
				}
			}
			base.OnPreviewKeyDown(e);
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			switch (this._Rule)
			{
				case RulesEnum.numbers_Int:
					if (!("1234567890".Contains(e.Text)))
					{ e.Handled = true; }
					break;

				// Doubles accept digits and the culture's decimal separator, with the separator
				// only once.
				case RulesEnum.numbers_Double:
					if (!("1234567890" + this.DecimalSeperator).Contains(e.Text))
					{ e.Handled = true; }
					else if (e.Text.CompareTo(this.DecimalSeperator) == 0 && Text.ToString().Contains(this.DecimalSeperator))
					{ e.Handled = true; }
					break;
			}
		}
	}
}
