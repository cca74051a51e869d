/*
 * A WPF user control that acts as a movable child window inside a Canvas hosted by an
 * IdeaMdiParent window. When its template is applied it finds that window and canvas, records the
 * default button, and wires mouse handlers that drag it through one shared TranslateTransform. It
 * also restores its position, keyed by Title, from the current user's registry and saves the
 * position again after each drag. BringToFront raises its z-index above its siblings, marks it as
 * the parent's front child, runs the refresh callbacks and focuses the first control with TabIndex
 * 0. OnApplyTemplate must run first, because Close and BringToFront do nothing while the canvas
 * reference is still null.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Privemex.Framework
{
    public class IdeaMdiChild : UserControl
    {
        /// <summary>
        /// These four properties pass straight through to MinWidth, MinHeight, MaxWidth and
        /// MaxHeight, so setting one changes the layout limits at once.
        /// </summary>
        public double _MinimumWidth
        {
            get { return this.MinWidth; }
            set { this.MinWidth = value; }
        }
        public double _MinimumHeight
        {
            get { return this.MinHeight; }
            set { this.MinHeight = value; }
        }
        public double _MaximumWidth
        {
            get { return this.MaxWidth; }
            set { this.MaxWidth = value; }
        }
        public double _MaximumHeight
        {
            get { return this.MaxHeight; }
            set { this.MaxHeight = value; }
        }
        /// <summary>
        /// Set in OnApplyTemplate only when the direct visual or logical parent is exactly Canvas,
        /// since the GetType comparison does not match subclasses.
        /// </summary>
        Canvas _parentCanvas;

        /// <summary>
        /// Holds the hosting window only if it is an IdeaMdiParent; otherwise OnApplyTemplate
        /// returns before wiring anything, and _parentCanvas stays null.
        /// </summary>
        IdeaMdiParent _parentWindow;
        public bool _Movable { get; set; }
        public bool _AllowClose { get; set; }
        public bool _IfLoadedWhenRequestedFocus { get; set; }
        /// <summary>
        /// Filled by OnApplyTemplate with the first logical child of exact type Button whose
        /// IsDefault is true.
        /// </summary>
        public Button _DefaultButton { get; set; }

        /// <summary>
        /// Chooses, in OnApplyTemplate, both the start position and whether width and/or height are
        /// bound to the canvas.
        /// </summary>
        public WindowStartupSizeEnum _WindowStartupSize { get; set; }

        /// <summary>
        /// Called from BringToFront on the dispatcher, while _RefreshDataAsync is started on the
        /// thread pool; both run only when the child is visible and refresh is not suppressed.
        /// </summary>
        public Action _RefreshData;
        public Func<Task> _RefreshDataAsync;

        public bool _HideHeader { get; set; }
        public event EventHandler Closing;
        protected void OnClosing()
        {
            // Handlers receive a null sender and null arguments, so they cannot tell from the
            // event which child is closing.
            if (Closing != null) Closing(null, null);
        }
        static IdeaMdiChild()
        {
            // Makes the control use the theme style keyed to IdeaMdiChild, whose template supplies
            // the HeaderPanel, CloseLabel and CloseCircle parts looked up in OnApplyTemplate.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaMdiChild), new FrameworkPropertyMetadata(typeof(IdeaMdiChild)));
        }

        /// <summary>
        /// Title is also the prefix of the registry value names that store the position, so
        /// children with equal titles share one saved position.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(IdeaMdiChild));

        #region Contructor
        /// <summary>
        /// Holds the drag offset and is applied as RenderTransform, so moving never changes
        /// Canvas.Left or Canvas.Top; the clamping code adds those separately.
        /// </summary>
        private TranslateTransform transform = new TranslateTransform();
        public IdeaMdiChild()
        {
            // The control is not focusable until BringToFront sets it, and cycling Tab and arrow
            // navigation keeps keyboard focus inside this child.
            this.Focusable = false;

            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
            _AllowClose = true;
            _Movable = true;
            this.Loaded += (s, e) =>
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }

        #endregion

        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public void Close()
        {
            if (_parentCanvas == null)
                return;
            // After the removal, another child is raised only if more than one element is left.
            // Example: closing childB from [background, childA, childB] leaves two, and the
            // backward loop finds childA at index 1; if only [childA] remains, nothing is raised.
            if (_parentCanvas.Children.Count < 1)
                return;
            OnClosing();

            _parentCanvas.Children.Remove(this);

            if (_parentCanvas.Children.Count > 1)
            {
                for (int i = _parentCanvas.Children.Count - 1; i >= 0; i--)
                {
                    // Matches the exact type or a direct subclass only; deeper subclasses are
                    // passed over, and the first match from the top index wins.
                    if (_parentCanvas.Children[i].GetType() == typeof(IdeaMdiChild) || _parentCanvas.Children[i].GetType().BaseType == typeof(IdeaMdiChild))
                    {
                        (_parentCanvas.Children[i] as IdeaMdiChild).BringToFront();
                        return;
                    }
                }
            }
        }


        public override void OnApplyTemplate()
        {
            _parentWindow = Window.GetWindow(this) as IdeaMdiParent;

            if (_parentWindow == null)
                return;
            if (this.VisualParent.GetType() == typeof(Canvas))
                _parentCanvas = (Canvas)this.VisualParent;
            else if (this.Parent.GetType() == typeof(Canvas))
                _parentCanvas = (Canvas)this.Parent;

            // Hides the template's header grid when the header is not wanted.
            if (_HideHeader == true)
            {
                Grid gridHeader = this.GetTemplateChild("HeaderPanel") as Grid;
                gridHeader.Visibility = Visibility.Collapsed;
            }
            IdeaChildControls ideaChildControls = new IdeaChildControls();
            List<UIElement> listElements = new List<UIElement>();
            // Collects the logical descendants into listElements, which the loop below scans for
            // the default button.
            ideaChildControls.GetLogicalChildCollection<UIElement>(this, listElements);
            foreach (var element in listElements)
            {
                if (element.GetType() == typeof(Button))
                    if ((element as Button).IsDefault)
                    {
                        _DefaultButton = (element as Button);
                        break;
                    }
            }
            // Raised and focused here, before the saved position is applied further down.
            BringToFront();

            // PreviewMouseDown tunnels from the window down, so a click on any inner control
            // raises this child before that control handles the click.
            this.PreviewMouseDown += (s3, e3) =>
            {
                if (this != _parentWindow._FrontChild)
                    BringToFront();
            };

            // The anchor is taken relative to the window root, and capturing the mouse keeps
            // MouseMove arriving even when the pointer leaves the child.
            this.MouseLeftButtonDown += (sender, e) =>
            {
                if (_Movable)
                {
                    anchorPoint = e.GetPosition(null);
                    this.CaptureMouse();
                    e.Handled = true;
                }
            };

            this.MouseMove += (sender, e) =>
            {
                if (this.IsMouseCaptured)
                {
                    currentPoint = e.GetPosition(null);
                    // Adds the movement since the last event. Example: anchor (100,50), pointer at
                    // (110,45): X grows by 10, Y shrinks by 5, and the anchor becomes (110,45).
                    transform.X = transform.X + (currentPoint.X - anchorPoint.X);
                    transform.Y = transform.Y + (currentPoint.Y - anchorPoint.Y);

                    anchorPoint = currentPoint;
                }
            };

            this.MouseLeftButtonUp += (sender, e) =>
            {
                if (this.IsMouseCaptured)
                {
                    this.ReleaseMouseCapture();
                    // On release the offset is clamped into the canvas. Example: canvas width 800,
                    // Left 0, ActualWidth 300, X 600: 600+300 is over 800, so X becomes 500; the
                    // left and top checks then keep the offset from going negative.
                    if (transform.X + Canvas.GetLeft(this) + this.ActualWidth > _parentCanvas.ActualWidth)
                    {
                        transform.X = _parentCanvas.ActualWidth - this.ActualWidth;
                    }
                    if (transform.Y + Canvas.GetTop(this) + this.ActualHeight > _parentCanvas.ActualHeight)
                    {
                        transform.Y = _parentCanvas.ActualHeight - this.ActualHeight;
                    }
                    if (transform.X + Canvas.GetLeft(this) < 0)
                    {
                        transform.X = 0;
                    }
                    if (transform.Y + Canvas.GetTop(this) < 0)
                    {
                        transform.Y = 0;
                    }
                    // Stores the clamped offsets as strings under the current user's key;
                    // OnApplyTemplate reads them back by the same Title-based names.
                    RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Privemex Software\\Windows Settings");
                    registryKey.SetValue(Title + "-Left", transform.X, RegistryValueKind.String);
                    registryKey.SetValue(Title + "-Top", transform.Y, RegistryValueKind.String);
                    registryKey.Close();
                    e.Handled = true;
                }
            };

            // With closing disallowed, both the close label and its circle are hidden; otherwise a
            // left click on the label calls Close.
            Label closeButton = this.GetTemplateChild("CloseLabel") as Label;
            if (!_AllowClose)
            {
                (this.GetTemplateChild("CloseCircle") as Ellipse).Visibility = Visibility.Hidden;
                closeButton.Visibility = Visibility.Hidden;
            }
            if (closeButton != null)
            {
                closeButton.MouseLeftButtonDown += (sender, e) =>
                {
                    this.Close();
                };
            }


            RegistryKey subKey = Registry.CurrentUser.CreateSubKey("Privemex Software\\Windows Settings");
            // A missing value defaults to -1, which the Normal case treats as "no saved position".
            double savedLeft = double.Parse(subKey.GetValue(Title + "-Left", -1).ToString());
            double savedTop = double.Parse(subKey.GetValue(Title + "-Top", -1).ToString());
            subKey.Close();
            Binding _widthBinding = new Binding();
            Binding _heightBinding = new Binding();

            switch (_WindowStartupSize)
            {
                case WindowStartupSizeEnum.Normal:
                    // With nothing saved, the control is measured and arranged against the canvas
                    // size to obtain ActualHeight. It is centred if Width is set explicitly,
                    // otherwise placed at the top left. Example: canvas 1000x700, Width 400,
                    // ActualHeight 300 gives X 300, Y 200.
                    if (savedLeft == -1)
                    {
                        this.Measure(new Size(_parentCanvas.ActualWidth, _parentCanvas.ActualHeight));
                        this.Arrange(new Rect(0, 0, this.ActualWidth, this.ActualHeight));
                        if (double.IsNaN(this.Width))
                        {
                            transform.X = 0;
                            transform.Y = 0;
                        }
                        else
                        {
                            transform.X = (_parentCanvas.ActualWidth - this.Width) / 2;
                            transform.Y = (_parentCanvas.ActualHeight - this.ActualHeight) / 2;
                        }
                    }
                    else
                    {
                        // A saved coordinate is dropped to 0 if it lies beyond the canvas size
                        // minus 200. Example: canvas width 1000 and saved left 850 is over 800, so
                        // X becomes 0.
                        transform.X = savedLeft > _parentCanvas.ActualWidth - 200 ? 0 : savedLeft;
                        transform.Y = savedTop > _parentCanvas.ActualHeight - 200 ? 0 : savedTop;
                    }
                    break;
                // The top is pinned to 0, and Height is bound one way to the nearest Canvas
                // ancestor's ActualHeight, so the child follows canvas resizes.
                case WindowStartupSizeEnum.FillHeight:
                    transform.X = savedLeft > _parentCanvas.ActualWidth - 200 ? 0 : savedLeft;
                    transform.Y = 0;

                    _heightBinding.Mode = BindingMode.OneWay;
                    _heightBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                   typeof(Canvas), 1);
                    _heightBinding.Path = new PropertyPath("ActualHeight");
                    this.SetBinding(HeightProperty, _heightBinding);
                    break;
                // The left is pinned to 0, and Width tracks the nearest Canvas ancestor's
                // ActualWidth.
                case WindowStartupSizeEnum.FillWidth:
                    transform.X = 0;
                    transform.Y = savedTop > _parentCanvas.ActualHeight - 200 ? 0 : savedTop;

                    _widthBinding.Mode = BindingMode.OneWay;
                    _widthBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                       typeof(Canvas), 1);
                    _widthBinding.Path = new PropertyPath("ActualWidth");
                    this.SetBinding(WidthProperty, _widthBinding);
                    break;
                // Both offsets are 0, and width and height both track the canvas, so the child
                // covers it.
                case WindowStartupSizeEnum.FillWidthAndHeight:
                    transform.X = 0;
                    transform.Y = 0;

                    _widthBinding.Mode = BindingMode.OneWay;
                    _widthBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                       typeof(Canvas), 1);
                    _widthBinding.Path = new PropertyPath("ActualWidth");
                    this.SetBinding(WidthProperty, _widthBinding);

                    _heightBinding.Mode = BindingMode.OneWay;
                    _heightBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                   typeof(Canvas), 1);
                    _heightBinding.Path = new PropertyPath("ActualHeight");
                    this.SetBinding(HeightProperty, _heightBinding);
                    break;


            }
            try
            {
                // The transform is assigned only after the offsets are computed, so the child
                // first renders at the restored position.
                this.RenderTransform = transform;
            }
            catch
            {
            }

            base.OnApplyTemplate();

        }

        private Point anchorPoint;
        private Point currentPoint;

        public int _AllowedCopies { get; set; }

        public void BringToFront(bool DontRefresh = false)
        {
            if (_parentCanvas == null)
                return;
            // The child itself is made focusable and given keyboard focus through the dispatcher
            // before any inner control is chosen.
            Engines.InvokeIfRequired(this.Dispatcher, () =>
             {
                 try
                 {
                     this.Focusable = true;
                     Keyboard.Focus(this);

                 }
                 catch (Exception)
                 {

                 }
             }, DispatcherPriority.Normal);

            if (_RefreshDataAsync != null && !DontRefresh && this.Visibility == Visibility.Visible)
                Task.Run(() => _RefreshDataAsync());
            Engines.InvokeIfRequired(this.Dispatcher, () =>
            {
                if (_RefreshData != null && !DontRefresh && this.Visibility == Visibility.Visible)
                    _RefreshData();
            }, DispatcherPriority.Normal);
            // With fewer than two children, or when this child is already in front, the z-order
            // and the inner focus are left alone; the refresh calls above have already run.
            if (_parentCanvas.Children.Count < 2)
                return;
            if (_parentWindow._FrontChild == this)
                return;
            _parentWindow._FrontChild = this;
            // Takes the highest z-index among the other children plus one. Example: siblings at 0,
            // 3 and 5 put this child at 6, so z-indices keep growing with each switch.
            Int32 highestIndex = _parentCanvas.Children.OfType<UIElement>().Where(x => x != this).Select(x => Canvas.GetZIndex(x)).Max();
            Canvas.SetZIndex(this, highestIndex + 1);

            IdeaChildControls IdeaChildControls = new IdeaChildControls();
            List<UIElement> listElements = new List<UIElement>();
            IdeaChildControls.GetLogicalChildCollection<UIElement>(this, listElements);

            // Only the first matching element in list order gets focus, and WPF's default TabIndex
            // is Int32.MaxValue, so only controls explicitly set to 0 qualify.
            foreach (var element in listElements)
            {
                // Listed controls are forced focusable before the check, so among these types only
                // TabIndex decides.
                if (element.GetType() == typeof(IdeaTextBoxControl) || element.GetType() == typeof(IdeaTextbox) || element.GetType() == typeof(TextBox) || element.GetType() == typeof(Button) || element.GetType() == typeof(RadioButton) || element.GetType() == typeof(CheckBox))
                {
                    try
                    {
                        (element as Control).Focusable = true;
                    }
                    catch
                    {
                    }
                    if ((element as Control).TabIndex == 0 && (element as Control).Focusable)
                    {
                        // Focus is deferred to Loaded priority, so it is applied after pending
                        // layout work.
                        Engines.InvokeIfRequired(this.Dispatcher, () =>
                        {
                            if (element.GetType() == typeof(IdeaTextBoxControl))
                            {
                                (element as IdeaTextBoxControl).Focus();
                                Keyboard.Focus(element as IdeaTextBoxControl);
                            }
                            else
                            {
                                (element as Control).Focus();
                                Keyboard.Focus(element as Control);
                            }
                        }, DispatcherPriority.Loaded);

                        break;

                    }
                }
                else if (element.GetType() == typeof(ListBox))
                {
                    if ((element as Control).TabIndex == 0 && (element as Control).Focusable)
                    {

                        // An empty ListBox receives focus itself; otherwise the first item is
                        // selected if none is. UpdateLayout is called so the item container
                        // exists, and that container is focused.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if ((element as ListBox).Items.Count > 0)
                            {

                                if ((element as ListBox).SelectedItem == null)
                                    (element as ListBox).SelectedItem = (element as ListBox).Items[0];

                                (element as ListBox).UpdateLayout();
                                ((element as ListBox).ItemContainerGenerator.ContainerFromItem((element as ListBox).SelectedItem) as ListBoxItem)?.Focus();
                            }
                            else
                            {
                                (element as Control).Focus();
                                Keyboard.Focus(element as Control);
                            }
                        }), DispatcherPriority.Loaded);


                        break;

                    }
                }
                else if (element.GetType() == typeof(IdeaGrid))
                {
                    // IdeaGrid and IdeaGridEditable are focused the same way, deferred to Loaded
                    // priority, and the scan stops at the first match.
                    if ((element as IdeaGrid).TabIndex == 0 && (element as IdeaGrid).Focusable)
                    {
                        IdeaGrid grid = (IdeaGrid)element;

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            grid.Focus();

                            Keyboard.Focus(grid);
                        }), DispatcherPriority.Loaded);

                        break;
                    }
                }
                else if (element.GetType() == typeof(IdeaGridEditable))
                {

                    if ((element as IdeaGridEditable).TabIndex == 0 && (element as IdeaGridEditable).Focusable)
                    {
                        IdeaGridEditable grid = (IdeaGridEditable)element;

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            grid.Focus();

                            Keyboard.Focus(grid);
                        }), DispatcherPriority.Loaded);
                        break;
                    }

                }
            }
        }

    }
}
