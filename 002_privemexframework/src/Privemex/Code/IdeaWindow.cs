/*
 * Provides a borderless, transparent WPF base window that stores its position and size per window
 * title under the current user's registry, and draws its own header, close button and resize edges
 * from named template parts. The constructor wires the lifetime handlers. On SourceInitialized the
 * window reads its saved geometry. On Loaded it collects the logical children into elemnts and
 * focuses the first one with TabIndex 0. Dragging and resizing write the geometry back.
 * OnApplyTemplate hooks the close label, the resize rectangles and Enter/Escape, and the key
 * handler reads the same elemnts list, so it only finds buttons after Loaded has filled it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Privemex.Framework
{
    public class IdeaWindow : Window
    {
        /// <summary>
        /// Used only by the close label, to ask for exit confirmation when the window is an
        /// IdeaMdiParent or a direct subclass of it.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Filled once in the Loaded handler with the window's logical children, then searched by
        /// the Enter/Escape handler; until Loaded runs it is empty, so those keys fire no button.
        /// </summary>
        List<UIElement> elemnts = new List<UIElement>();
        /// <summary>
        /// Reopened with CreateSubKey and closed again around each read or write; it is not kept
        /// open between uses.
        /// </summary>
        RegistryKey key;
        /// <summary>
        /// Geometry read from the registry in SourceInitialized; xLeft of -1 is the default used
        /// when no position was saved and means "center the window".
        /// </summary>
        double xLeft, xTop, xWidth, xHeight;

        /// <summary>
        /// Numeric values matter: ResizeWindow adds them to 61440 to build the message parameter,
        /// so Top (3) sends 61443.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        private HwndSource _hwndSource;

        /// <summary>
        /// Points DefaultStyleKey at IdeaWindow so the theme style for this type supplies the
        /// template whose named parts OnApplyTemplate looks up.
        /// </summary>
        static IdeaWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaWindow),
                 new FrameworkPropertyMetadata(typeof(IdeaWindow)));
        }

        /// <summary>
        /// Read in OnApplyTemplate, so it must be set before the template is applied; when false
        /// the close label and circle are hidden instead of wired.
        /// </summary>
        public bool _AllowClose { get; set; }
        /// <summary>
        /// Controls both whether the resize rectangles get handlers in OnApplyTemplate and whether
        /// the saved width and height are restored on SourceInitialized.
        /// </summary>
        public bool _Resizable { get; set; }
        /// <summary>
        /// These four wrap the WPF MinWidth/MinHeight/MaxWidth/MaxHeight properties and add no
        /// logic of their own.
        /// </summary>
        public double _MinimumWidth { get { return MinWidth; } set { MinWidth = value; } }
        public double _MinimumHeight {  get { return MinHeight; } set { MinHeight = value; } }
        public double _MaximumWidth { get { return MaxWidth; } set { MaxWidth = value; } }
        public double _MaximumHeight { get { return MaxHeight; } set { MaxHeight = value; } }
        /// <summary>
        /// When true, OnApplyTemplate collapses the template part named HeaderPanel.
        /// </summary>
        public bool _HideHeader { get; set; }

        public IdeaWindow()
        {
            _AllowClose = true;
            _Resizable = true;
            // WPF allows AllowsTransparency only together with WindowStyle.None, and both must be
            // set before the window is shown, which is why they are set here.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;

            this.SourceInitialized += (s3, e3) =>
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // Clears only the WS_SYSMENU bit from the current style and keeps every other bit,
                // so the native system menu is removed once the handle exists.
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            };

            this.MouseDown += (sender7, e7) =>
            {
                // A press anywhere that no child handled starts a window drag; marking it handled
                // stops it from bubbling further.
                if (e7.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e7.Handled = true;
                }
            };

            this.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                // Runs on every left-button release inside the window and pulls it back inside the
                // virtual screen. For example, with VirtualScreenWidth 1920, Width 400 and Left
                // 1700, Left becomes 1520. The top edge is clamped to 0.
                if ((this.Left + this.Width) > SystemParameters.VirtualScreenWidth)
                { this.Left = SystemParameters.VirtualScreenWidth - this.Width; }

                if ((this.Top + this.Height) > SystemParameters.VirtualScreenHeight)
                { this.Top = SystemParameters.VirtualScreenHeight - this.Height; }

                if (this.Left < SystemParameters.VirtualScreenLeft)
                { this.Left = SystemParameters.VirtualScreenLeft; }

                if (this.Top < 0)
                { this.Top = 0; }

                // The position is saved as strings under Title + "W-Left" and Title + "W-Top", so
                // a window titled "Sales" uses "SalesW-Left"; windows with the same title share
                // saved values.
                this.key = Registry.CurrentUser.CreateSubKey(@"Privemex Software\Windows Settings");
                this.key.SetValue(this.Title + "W-Left", this.Left, RegistryValueKind.String);
                this.key.SetValue(this.Title + "W-Top", this.Top, RegistryValueKind.String);
                this.key.Close();
            };

            this.Initialized += (s4, e4) =>
            {
                try
                {
                    // Only direct subclasses of IdeaWindow are given the visible main window as
                    // Owner; deeper subclasses are left unowned.
                    if(this.GetType().BaseType == typeof(IdeaWindow))
                    {
                        if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                        { this.Owner = Application.Current.MainWindow; }
                    }
                }
                catch (Exception) { }
            };
            
            this.SourceInitialized += (s4, e4) =>
            {
                // The event is set and then immediately waited on, so WaitOne returns at once and
                // the rest of the handler continues on the same thread.
                ManualResetEvent WaitFor = new ManualResetEvent(false);
                this.key = Registry.CurrentUser.CreateSubKey(@"Privemex Software\Windows Settings");
                    // MDI parents read their geometry directly; every other window runs the same
                    // steps through Dispatcher.Invoke, which called from the window's own thread
                    // runs synchronously before the handler returns.
                    if (this.GetType() == typeof(IdeaMdiParent) || this.GetType().BaseType == typeof(IdeaMdiParent))
                    {
                        // Values were written as strings, so they are turned back to numbers with
                        // double.Parse; the defaults are 400 for width and height, -1 for left and
                        // 0 for top.
                        this.xWidth = double.Parse(this.key.GetValue(this.Title + "W-Width", 400).ToString());
                        this.xHeight = double.Parse(this.key.GetValue(this.Title + "W-Height", 400).ToString());
                        this.xLeft = double.Parse(this.key.GetValue(this.Title + "W-Left", -1).ToString());
                        this.xTop = double.Parse(this.key.GetValue(this.Title + "W-Top", 0).ToString());
                        this.key.Close();

                        WaitFor.Set();
                        WaitFor.WaitOne();
                        WaitFor.Reset();

                        // Saved size is applied only to resizable windows, so fixed windows keep
                        // the size given in their markup.
                        if (_Resizable == true)
                        {
                            this.Width = xWidth;
                            this.Height = xHeight;
                        }

                        // With no saved left the window is centered; a saved position is applied
                        // only when WindowStartupLocation is Manual, so a window declared as
                        // centered stays centered.
                        if (this.xLeft == -1)
                        { this.WindowStartupLocation = WindowStartupLocation.CenterScreen; }
                        else if (this.WindowStartupLocation == WindowStartupLocation.Manual)
                        { this.Left = this.xLeft; this.Top = this.xTop; }
                    }
                    else
                    {
                        // Same steps as the MDI branch above, marshalled through the window's
                        // dispatcher.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.xWidth = double.Parse(this.key.GetValue(this.Title + "W-Width", 400).ToString());
                            this.xHeight = double.Parse(this.key.GetValue(this.Title + "W-Height", 400).ToString());
                            this.xLeft = double.Parse(this.key.GetValue(this.Title + "W-Left", -1).ToString());
                            this.xTop = double.Parse(this.key.GetValue(this.Title + "W-Top", 0).ToString());
                            this.key.Close();

                            WaitFor.Set();
                            WaitFor.WaitOne();
                            WaitFor.Reset();

                            if (_Resizable == true)
                            {
                                this.Width = xWidth;
                                this.Height = xHeight;
                            }

                            if (this.xLeft == -1)
                            { this.WindowStartupLocation = WindowStartupLocation.CenterScreen; }
                            else if (this.WindowStartupLocation == WindowStartupLocation.Manual)
                            { this.Left = this.xLeft; this.Top = this.xTop; }
                        }));
                    }
            };

            this.Loaded += (s1, e1) =>
                {
                    IdeaChildControls childCtrls = new IdeaChildControls();
                    // Fills elemnts through IdeaChildControls; the list is later reused by the key
                    // handler.
                    childCtrls.GetLogicalChildCollection(this, elemnts);
                    foreach (var elmt in elemnts)
                    {
                        // Types are compared exactly with GetType, so subclasses of these controls
                        // are not matched. The first matching control with TabIndex 0 gets focus,
                        // and break stops the search there.
                        if (elmt.GetType() == typeof(IdeaTextBoxControl) || elmt.GetType() == typeof(IdeaTextbox) || elmt.GetType() == typeof(TextBox) || elmt.GetType() == typeof(Button) || elmt.GetType() == typeof(RadioButton) || elmt.GetType() == typeof(CheckBox))
                        {
                            if (((System.Windows.Controls.Control)elmt).TabIndex == 0)
                            {
                                // Focus is deferred at Loaded priority, so it runs after the
                                // current layout pass instead of inside the Loaded handler.
                                this.Dispatcher.BeginInvoke((Action)(() => { ((Control)elmt).Focus(); Keyboard.Focus((Control)elmt); }), DispatcherPriority.Loaded);
                                break;
                            }
                        }
                        else if (elmt.GetType() == typeof(IdeaGrid))
                        {
                            // Grids must also be Focusable to win the initial focus; otherwise the
                            // search goes on to later elements.
                            if (((System.Windows.Controls.Control)elmt).TabIndex == 0)
                            {
                                if (((System.Windows.Controls.Control)elmt).Focusable == true)
                                {
                                    IdeaGrid grd = (IdeaGrid)elmt;
                                    // Besides focusing, IdeaGrid has its _SelectedRow set to 0 so
                                    // the first row starts selected.
                                    this.Dispatcher.BeginInvoke((Action)(() => { grd.Focus(); Keyboard.Focus(grd); grd._SelectedRow = 0; }), DispatcherPriority.Loaded);
                                    break;
                                }
                            }
                        }
                        else if (elmt.GetType() == typeof(IdeaGridEditable))
                        {
                            if (((System.Windows.Controls.Control)elmt).TabIndex == 0)
                            {
                                if (((System.Windows.Controls.Control)elmt).Focusable == true)
                                {
                                    IdeaGridEditable grd = (IdeaGridEditable)elmt;
                                    this.Dispatcher.BeginInvoke((Action)(() => { grd.Focus(); Keyboard.Focus(grd); }), DispatcherPriority.Loaded);
                                    break;
                                }
                            }
                        }
                    }
                };
        }

        /// <summary>
        /// Shakes the window sideways, as a refused entry (wrong password or PIN, a quantity not allowed) does
        /// </summary>
        public void _ShakeWindow() => Extensions._ShakeWindow(this);

        /// <summary>
        /// Queues Code on the window's dispatcher without waiting; Priority defaults to Normal.
        /// </summary>
        public void StartDispatcher(System.Action Code, DispatcherPriority Priority = System.Windows.Threading.DispatcherPriority.Normal)
        {
            this.Dispatcher.BeginInvoke(Code, Priority);
        }

        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name; "as" gives null if a part is missing or of
            // another type.
            var closeLabel = this.GetTemplateChild("CloseLabel") as System.Windows.Controls.Label;
            var closeCircle = this.GetTemplateChild("CloseCircle") as System.Windows.Shapes.Ellipse;

            if (this._HideHeader == true)
            {
                Grid hdrPanel = this.GetTemplateChild("HeaderPanel") as System.Windows.Controls.Grid;
                hdrPanel.Visibility = Visibility.Collapsed;
            }

            if (_Resizable == true)
            {

                // Every Rectangle child of resizeGrid becomes a resize handle, and its Name picks
                // the direction in the two handlers below.
                var resizeGrid = this.GetTemplateChild("resizeGrid") as System.Windows.Controls.Grid;
                if (resizeGrid != null)
                {
                    foreach (var i in resizeGrid.Children)
                    {
                        var resizeRectangle = i as System.Windows.Shapes.Rectangle;
                        if (resizeRectangle != null)
                        {
                            resizeRectangle.PreviewMouseDown += ResizeRectangle_PreviewMouseDown;
                            resizeRectangle.MouseMove += ResizeRectangle_MouseMove;
                        }
                    }
                }
            }

            if (this._AllowClose == true)
            {
                if (closeLabel != null)
                {
                    closeLabel.PreviewMouseLeftButtonDown += (s1, e1) =>
                    {
                        // Closing an MDI parent first asks for confirmation with the translated
                        // "ExitConfirm" text; any other window closes at once.
                        if (this.GetType() == typeof (IdeaMdiParent) || this.GetType().BaseType == typeof(IdeaMdiParent))
                        {
                            if (msg.Confirm(TranslateExtension.Translate("ExitConfirm"), false) == true)
                            {
                                this.Close();
                            }
                        }
                        else
                        {
                            this.Close();
                        }
                    };
                }
            }
            else
            {
                closeLabel.Visibility = Visibility.Hidden;
                closeCircle.Visibility = Visibility.Hidden;
            }

                    // This handler is added each time the template is applied.
                    this.PreviewKeyDown += (sender, e) =>
                    {
                        IdeaChildControls childCtrls = new IdeaChildControls();

                        switch (e.Key)
                        {
                            case Key.Return:
                                {
                                    // Find the Button controls that are default or focused and trigger the Click event
                                    foreach (var elmt in this.elemnts)
                                    {
                                        if (elmt.GetType() == typeof(Button))
                                        {
                                            // A button fires if it is enabled and either focused,
                                            // or the default button while focus is not on another
                                            // Button. Every matching button in elemnts fires, and
                                            // the key is marked handled only when one did.
                                            if (((Button)elmt).IsEnabled == true && (((Button)elmt).IsFocused == true || (((Button)elmt).IsDefault == true && !(Keyboard.FocusedElement is Button))))
                                            {
                                                ((Button)elmt).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                                e.Handled = true;
                                            }
                                        }
                                    }
                                    break;
                                }

                            case Key.Escape:
                                {
                                    // Find the Button control with the IsCancel = true and tigger the Click event
                                    foreach (var elmt in this.elemnts)
                                    {
                                        if (elmt.GetType() == typeof(Button))
                                        {
                                            // Every enabled Cancel button in elemnts gets a Click.
                                            if (((Button)elmt).IsCancel == true && ((Button)elmt).IsEnabled == true)
                                            {
                                                ((Button)elmt).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                            }
                                        }
                                    }
                                    // Escape is marked handled even when no Cancel button was
                                    // found.
                                    e.Handled = true;
                                    break;
                                }
                        }
                    };

            base.OnApplyTemplate();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Subscribes before calling base so the handler is attached before the native window
            // is created.
            this.SourceInitialized += OnSourceInitialized;
            base.OnInitialized(e);
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // Keeps the HwndSource whose handle ResizeWindow sends its messages to; it is null
            // until the source is initialized.
            this._hwndSource = (HwndSource)HwndSource.FromVisual((Visual)sender);
        }

        private void ResizeWindow(ResizeDirection direction)
        {
            // The parameter is 61440 plus the direction, e.g. BottomRight (8) gives 61448.
            // SendMessage waits until the window has handled the message, so the Width and Height
            // saved below are read after that.
            SendMessage(_hwndSource.Handle, 0x112, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
            this.key = Registry.CurrentUser.CreateSubKey(@"Privemex Software\Windows Settings");
            // The size is saved as strings under Title + "W-Width" and "W-Height", the keys that
            // SourceInitialized reads back.
            this.key.SetValue(this.Title + "W-Width", this.Width, RegistryValueKind.String);
            this.key.SetValue(this.Title + "W-Height", this.Height, RegistryValueKind.String);
            this.key.Close();
        }

        private void ResizeRectangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = sender as Rectangle;
            // Rectangle names that are not listed do nothing; the cursor is set to match the edge
            // before the resize starts.
            switch (rectangle.Name)
            {
                case "top":
                    Cursor = Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Top);
                    break;
                case "bottom":
                    Cursor = Cursors.SizeNS;
                    ResizeWindow(ResizeDirection.Bottom);
                    break;
                case "left":
                    Cursor = Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Left);
                    break;
                case "right":
                    Cursor = Cursors.SizeWE;
                    ResizeWindow(ResizeDirection.Right);
                    break;
                case "topLeft":
                    Cursor = Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.TopLeft);
                    break;
                case "topRight":
                    Cursor = Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.TopRight);
                    break;
                case "bottomLeft":
                    Cursor = Cursors.SizeNESW;
                    ResizeWindow(ResizeDirection.BottomLeft);
                    break;
                case "bottomRight":
                    Cursor = Cursors.SizeNWSE;
                    ResizeWindow(ResizeDirection.BottomRight);
                    break;
                default:
                    break;
            }
        }

        private void ResizeRectangle_MouseMove(object sender, MouseEventArgs e)
        {
            // Change cursor on mouse over
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Leaves the cursor alone while the left button is held, so it does not change in
                // the middle of a resize or drag.
                return;
            }

            Rectangle rectangle = sender as Rectangle;
            // Uses the same name-to-cursor mapping as ResizeRectangle_PreviewMouseDown, so
            // hovering shows the cursor that a press on that edge would use.
            switch (rectangle.Name)
            {
                case "top":
                    Cursor = Cursors.SizeNS;
                    break;
                case "bottom":
                    Cursor = Cursors.SizeNS;
                    break;
                case "left":
                    Cursor = Cursors.SizeWE;
                    break;
                case "right":
                    Cursor = Cursors.SizeWE;
                    break;
                case "topLeft":
                    Cursor = Cursors.SizeNWSE;
                    break;
                case "topRight":
                    Cursor = Cursors.SizeNESW;
                    break;
                case "bottomLeft":
                    Cursor = Cursors.SizeNESW;
                    break;
                case "bottomRight":
                    Cursor = Cursors.SizeNWSE;
                    break;
                default:
                    break;
            }
        }
    }
}
