/*
 * Draws a semicircular gauge on a WPF canvas: an outer arc, an optional gradient band inside it,
 * evenly spaced labelled ticks from Minimum to Maximum, a filled pointer rotated to Value, a thin
 * line toward OldValue and a round knob at the centre. The dependency properties are registered
 * with AffectsRender, so any change to them triggers OnRender, which rebuilds every shape from
 * ActualWidth and ActualHeight. Coerce callbacks clamp Value and OldValue into the range and keep
 * Minimum and Maximum apart. The changed callbacks re-run the coercion of the counterpart bound.
 * The offset fields and the colour array, set in the constructor, are the only state shared with
 * OnRender outside the properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privemex.Framework
{
    /// <summary>
    /// Used only as a drawing surface: the shown code adds no child elements, and everything is
    /// painted in OnRender.
    /// </summary>
    public class IdeaSpeedo : Canvas
    {
        #region Gauge

        /// <summary>
        /// Margins that shrink the radius. The left and right offsets are subtracted together when
        /// width limits the radius, and the top offset when height does. The bottom offset is added
        /// to the fixed 50-unit band below the centre.
        /// </summary>
        private double leftOffset;
        private double bottomOffset;
        private double rightOffset;
        private double topOffset;

        // The Array is Contains All Color that is Appear On each Arc
        // Default contains 3 Colors
        // User can also Change it from outside
        private Color[] colorsOfArc;
        /// <summary>
        /// Stores the array reference as given. OnRender reads indices 0, 1 and 2 as the left,
        /// middle and right gradient stops, so while the inner arc is visible the array needs at
        /// least three entries.
        /// </summary>
        public Color[] ColorsOfArc
        {
            get { return colorsOfArc; }
            set { colorsOfArc = value; }
        }

        /// <summary>
        /// Registration names match the underscore-prefixed wrapper properties below. Minimum
        /// defaults to 0 and Maximum to 100, and each is coerced against the other.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("_Minimum", typeof(double), typeof(IdeaSpeedo), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, MinimumPropertyChanged, CoerceMinimum));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("_Maximum", typeof(double), typeof(IdeaSpeedo), new FrameworkPropertyMetadata((double)100, FrameworkPropertyMetadataOptions.AffectsRender, MaximumPropertyChanged, CoerceMaximum));
        /// <summary>
        /// Number of labelled ticks, counting both ends; the default of 5 gives labels 0, 25, 50,
        /// 75, 100 on the default range.
        /// </summary>
        public static readonly DependencyProperty TictProperty = DependencyProperty.Register("_Tict", typeof(int), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender, TictPropertyChanged));
        /// <summary>
        /// Binds two-way by default. CoerceCurrent clamps it into the Minimum..Maximum range before
        /// it is stored.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("_Value", typeof(double), typeof(IdeaSpeedo), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CurrentValuePropertyChanged, CoerceCurrent));
        /// <summary>
        /// The default -0.999 is the exact value OnRender compares against to skip drawing the
        /// old-value line.
        /// </summary>
        public static readonly DependencyProperty OldValueProperty = DependencyProperty.Register("_OldValue", typeof(double), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(-0.999, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OldValuePropertyChanged, CoerceOld));
        /// <summary>
        /// Defaults to 110 and is coerced against IndicatorSize by CoerceIndicatorLength.
        /// </summary>
        public static readonly DependencyProperty IndicatorLengthProperty = DependencyProperty.Register("_IndicatorLength", typeof(int), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(110, FrameworkPropertyMetadataOptions.AffectsRender, IndicatorLengthPropertyChanged, CoerceIndicatorLength));
        /// <summary>
        /// One value drives three sizes: the half-width of the pointer base, the knob radius, and,
        /// divided by 5, the old-value line thickness.
        /// </summary>
        public static readonly DependencyProperty IndicatorSizeProperty = DependencyProperty.Register("_IndicatorSize", typeof(int), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(15, FrameworkPropertyMetadataOptions.AffectsRender, IndicatorSizePropertyChanged));
        /// <summary>
        /// How far ticks reach inward from the outer arc. It also insets labels and shortens
        /// pointers that would pass the arc.
        /// </summary>
        public static readonly DependencyProperty TicktLengthProperty = DependencyProperty.Register("_TicktLength", typeof(int), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(15, FrameworkPropertyMetadataOptions.AffectsRender, TicktLengthPropertyChanged));
        /// <summary>
        /// How far inside the outer arc the inner band's endpoints sit.
        /// </summary>
        public static readonly DependencyProperty DistanceBetweenArcsProperty = DependencyProperty.Register("_DistanceBetweenArcs", typeof(int), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(50, FrameworkPropertyMetadataOptions.AffectsRender, DistanceBetweenArcsPropertyChanged));
        public static readonly DependencyProperty InternalArcVisibilityProperty = DependencyProperty.Register("_InternalArcVisibility", typeof(Boolean), typeof(IdeaSpeedo), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, InternalArcVisibilityPropertyChanged));


        /// <summary>
        /// The wrappers go through GetValue and SetValue, so every assignment passes through the
        /// registered coerce and changed callbacks.
        /// </summary>
        public double _Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
        public double _Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }
        public int _Tict
        {
            get
            {
                return (int)GetValue(TictProperty);
            }
            set
            {
                SetValue(TictProperty, value);
            }
        }

        public double _Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public double _OldValue
        {
            get
            {
                return (double)GetValue(OldValueProperty);
            }
            set
            {
                SetValue(OldValueProperty, value);
            }
        }

        public int _IndicatorLength
        {
            get
            {
                return (int)GetValue(IndicatorLengthProperty);
            }
            set
            {
                SetValue(IndicatorLengthProperty, value);
            }
        }

        public int _IndicatorSize
        {
            get
            {
                return (int)GetValue(IndicatorSizeProperty);
            }
            set
            {
                SetValue(IndicatorSizeProperty, value);
            }
        }

        public int _TicktLength
        {
            get
            {
                return (int)GetValue(TicktLengthProperty);
            }
            set
            {
                SetValue(TicktLengthProperty, value);
            }
        }

        public int _DistanceBetweenArcs
        {
            get
            {
                return (int)GetValue(DistanceBetweenArcsProperty);
            }
            set
            {
                SetValue(DistanceBetweenArcsProperty, value);
            }
        }

        public Boolean _InternalArcVisibility
        {
            get
            {
                return (Boolean)GetValue(InternalArcVisibilityProperty);
            }
            set
            {
                SetValue(InternalArcVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Re-runs CoerceMaximum on Maximum's own base value against the new Minimum. For example,
        /// a Maximum set to -5 while Minimum was 0 is shown as 10. Once Minimum drops to -20,
        /// re-coercion lets the stored -5 apply.
        /// </summary>
        private static void MinimumPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            o.CoerceValue(MaximumProperty);
            o.SetCurrentValue(MinimumProperty, (double)e.NewValue);
        }

        private static void TictPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            o.SetCurrentValue(TictProperty, (int)e.NewValue);
        }

        /// <summary>
        /// Mirror of the Minimum callback: re-coerces Minimum's base value against the new Maximum,
        /// so a Minimum earlier forced to 0 can take its set value once Maximum grows past it.
        /// </summary>
        private static void MaximumPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            o.CoerceValue(MinimumProperty);
            o.SetCurrentValue(MaximumProperty, (double)e.NewValue);
        }

        /// <summary>
        /// Re-coerces both bounds first, so the range check below uses up-to-date limits.
        /// </summary>
        private static void CurrentValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                o.CoerceValue(MinimumProperty);
                o.CoerceValue(MaximumProperty);
                // An in-range value is kept as the new value. Anything outside the bounds is
                // replaced by Minimum, not clamped to the nearer bound.
                if (((IdeaSpeedo)o)._Value >= ((IdeaSpeedo)o)._Minimum && ((IdeaSpeedo)o)._Value <= ((IdeaSpeedo)o)._Maximum)
                {
                    ((IdeaSpeedo)o)._Value = (double)e.NewValue;
                }
                else
                {
                    ((IdeaSpeedo)o)._Value = ((IdeaSpeedo)o)._Minimum;
                }
            }
        }
        /// <summary>
        /// When the old value is inside the range it is kept. Otherwise Minimum is re-coerced.
        /// Maximum is re-coerced in both cases.
        /// </summary>
        private static void OldValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                if (((IdeaSpeedo)o)._OldValue >= ((IdeaSpeedo)o)._Minimum && ((IdeaSpeedo)o)._OldValue <= ((IdeaSpeedo)o)._Maximum)
                {
                    ((IdeaSpeedo)o)._OldValue = (double)e.NewValue;
                }
                else
                {
                    o.CoerceValue(MinimumProperty);
                }
                o.CoerceValue(MaximumProperty);
            }
        }

        private static void IndicatorLengthPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                o.SetCurrentValue(IndicatorLengthProperty, (int)e.NewValue);
            }
        }

        private static void IndicatorSizePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                o.SetCurrentValue(IndicatorSizeProperty, (int)e.NewValue);
            }
        }
        private static void TicktLengthPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                o.SetCurrentValue(TicktLengthProperty, (int)e.NewValue);
            }
        }

        private static void DistanceBetweenArcsPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                o.SetCurrentValue(DistanceBetweenArcsProperty, (int)e.NewValue);
            }
        }

        private static void InternalArcVisibilityPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if ((IdeaSpeedo)o != null)
            {
                o.SetCurrentValue(InternalArcVisibilityProperty, (Boolean)e.NewValue);
            }
        }

        /// <summary>
        /// Clamps into Minimum..Maximum, checking Minimum first. With the default 0..100, 130
        /// becomes 100 and -5 becomes 0.
        /// </summary>
        private static object CoerceCurrent(DependencyObject d, object value)
        {
            IdeaSpeedo N = (IdeaSpeedo)d;
            var converted = (double)value;
            if (converted < N._Minimum)
            {
                converted = N._Minimum;
            }
            if (converted > N._Maximum)
            {
                converted = N._Maximum;
            }
            return converted;
        }
        /// <summary>
        /// Same clamp as CoerceCurrent. The -0.999 metadata default does not pass through here
        /// unless OldValue is set, so it can stay below the range as the no-old-value marker.
        /// </summary>
        private static object CoerceOld(DependencyObject d, object value)
        {
            IdeaSpeedo N = (IdeaSpeedo)d;
            var converted = (double)value;
            if (converted < N._Minimum)
            {
                converted = N._Minimum;
            }
            if (converted > N._Maximum)
            {
                converted = N._Maximum;
            }
            return converted;
        }

        /// <summary>
        /// A Minimum above Maximum is reset to 0 rather than to Maximum. With Maximum 100, setting
        /// 150 yields 0.
        /// </summary>
        private static object CoerceMinimum(DependencyObject d, object value)
        {
            IdeaSpeedo N = (IdeaSpeedo)d;
            var converted = (double)value;
            if (converted > N._Maximum)
            {
                converted = 0;
            }
            return converted;
        }
        /// <summary>
        /// A Maximum below Minimum becomes Minimum + 10. With Minimum 20, setting 5 yields 30.
        /// </summary>
        private static object CoerceMaximum(DependencyObject d, object value)
        {
            IdeaSpeedo N = (IdeaSpeedo)d;
            var converted = (double)value;
            if (converted < N._Minimum)
            {
                converted = N._Minimum + 10;
            }
            return converted;
        }
        /// <summary>
        /// A length shorter than IndicatorSize becomes IndicatorSize + 20. With size 15, a
        /// requested 10 yields 35.
        /// </summary>
        private static object CoerceIndicatorLength(DependencyObject d, object value)
        {
            IdeaSpeedo N = (IdeaSpeedo)d;
            var converted = (int)value;
            if (converted < N._IndicatorSize)
            {
                converted = N._IndicatorSize + 20;
            }
            return converted;
        }


        /// <summary>
        /// Hooks resizing before any rendering and sets the default margins and colours that
        /// OnRender relies on.
        /// </summary>
        public IdeaSpeedo()
        {
            SizeChanged += (CanvasOnSizeChanged);
            ClipToBounds = true;
            // A transparent rather than null background makes the whole canvas area take part in
            // hit testing.
            Background = Brushes.Transparent;
            leftOffset = 5;
            bottomOffset = 0;
            rightOffset = 5;
            topOffset = 5;
            colorsOfArc = new Color[] { Colors.Yellow, Colors.Green, Colors.Red };
        }

        /// <summary>
        /// OnRender derives centre and radius from ActualWidth and ActualHeight, so a resize must
        /// force a full redraw.
        /// </summary>
        private void CanvasOnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {

            base.OnRender(dc);
            // The centre sits horizontally in the middle and 50 + bottomOffset above the bottom
            // edge, leaving room below the half circle.
            var CoordinateForCenterX = ActualWidth / 2;
            var CoordinateForCenterY = ActualHeight - (50 + bottomOffset);
            // Screen y grows downward, so angle π points left, 0 points right and -π/2 points
            // straight up. The upper half circle spans these three.
            double Angle2 = Math.PI;
            double Angle1 = 0;
            double Angle3 = -Math.PI / 2;
            // Multiplied later by 10 * 18 / Tict, this becomes 180 * (Max - Value) / (Max - Min)
            // degrees, so Tict cancels out. On 0..100, a Value of 25 gives 135.
            double tortalMinutes = (_Tict * ((_Maximum - _Value) / (_Maximum - _Minimum)));
            double OldTotalMinute1 = (_Tict * ((_Maximum - _OldValue) / (_Maximum - _Minimum)));
            double OldTotalMinute2 = (OldTotalMinute1) * 10 * ((double)18 / (double)_Tict);
            // The constant equals π/180, so degrees become a negative radian angle. On 0..100, an
            // OldValue of 25 gives 135 degrees, about -2.356, pointing up and to the left.
            var oldAngle = -0.017453292519943295 * (OldTotalMinute2);
            // The radius is taken from whichever is smaller, half-width or centre height, minus
            // the margins, falling back to the margin sum when the result would be negative. For
            // example, width 300 and height 250 give centre (150, 200), and since 150 < 200 the
            // radius is 150 - 10 = 140.
            var radius = CoordinateForCenterX < CoordinateForCenterY ?
                CoordinateForCenterX - (rightOffset + leftOffset) < 0 ? rightOffset + leftOffset : CoordinateForCenterX - (rightOffset + leftOffset)
                : CoordinateForCenterY - topOffset < 0 ? topOffset : CoordinateForCenterY - topOffset;
            #region Arc
            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure();
            var arcSegment = new ArcSegment();

            pathFigure.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pathFigure);
            // The arc runs clockwise from the left point to the right point, which on screen
            // passes over the top.
            pathFigure.StartPoint = new Point(CoordinateForCenterX + radius * Math.Cos(Angle2),
                                              CoordinateForCenterY + radius * Math.Sin(Angle2));
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = new Point(CoordinateForCenterX + radius * Math.Cos(Angle1),
                                         CoordinateForCenterY + radius * Math.Sin(Angle1));
            arcSegment.Size = new Size(radius, radius);
            dc.DrawGeometry(null, new Pen(Brushes.Black, 2), pathGeometry);
            #endregion

            #region InnerArc
            if (_InternalArcVisibility)
            {
                var pathGeometry1 = new PathGeometry();
                var pathFigure1 = new PathFigure();
                var arcSegment1 = new ArcSegment();
                arcSegment1.SweepDirection = SweepDirection.Clockwise;
                pathFigure1.Segments.Add(arcSegment1);
                pathGeometry1.Figures.Add(pathFigure1);
                // The endpoints sit radius - DistanceBetweenArcs from the centre.
                pathFigure1.StartPoint = new Point(CoordinateForCenterX + (radius - _DistanceBetweenArcs) * Math.Cos(Angle2),
                                                  CoordinateForCenterY + (radius - _DistanceBetweenArcs) * Math.Sin(Angle2));
                arcSegment1.Point = new Point(CoordinateForCenterX + (radius - _DistanceBetweenArcs) * Math.Cos(Angle1),
                                             CoordinateForCenterY + (radius - _DistanceBetweenArcs) * Math.Sin(Angle1));
                // If radius / 2 is too small to span the endpoints, WPF scales the ellipse up
                // until it fits. For example, radius 140 and distance 50 put the endpoints 90 from
                // the centre. The requested size is 70, so the band is drawn as a half circle of
                // radius 90.
                arcSegment1.Size = new Size((radius) / 2, (radius) / 2);
                var linearGradintBrush = new LinearGradientBrush();
                // Relative start (0, 0) and end (1, 0) run the gradient horizontally across the
                // band's bounds, so the colours change from left to right.
                linearGradintBrush.StartPoint = new Point(0, 0);
                linearGradintBrush.EndPoint = new Point(1, 0);

                linearGradintBrush.GradientStops.Add(new GradientStop(colorsOfArc[0], 0.0));
                linearGradintBrush.GradientStops.Add(new GradientStop(colorsOfArc[1], 0.5));
                linearGradintBrush.GradientStops.Add(new GradientStop(colorsOfArc[2], 1.0));
                // The 25-unit pen is centred on the path, so the band extends 12.5 units on each
                // side of the inner arc.
                dc.DrawGeometry(null, new Pen(linearGradintBrush, 25), pathGeometry1);
            }
            #endregion

            // A is the label value and starts at Minimum. B is the value step between ticks. C
            // counts down from Tict in steps of B2, reaching 0 on the last tick. With Tict 5 on
            // 0..100: B = 25, B2 = 1.25, C = 5, 3.75, 2.5, 1.25, 0.
            var A = _Minimum;
            double B = (_Maximum - _Minimum) / (_Tict - 1);
            double B2 = Convert.ToDouble(_Tict) / (_Tict - 1);
            double C = Convert.ToDouble(_Tict);
            // Runs exactly Tict times. A Tict of zero or less draws no ticks or labels.
            for (double t = _Tict; t > 0; t--)
            {
                #region Extra Calculation
                // Gives C * 180 / Tict degrees: 180 on the first pass (left end) and 0 on the last
                // (right end), e.g. 180, 135, 90, 45, 0 for Tict 5.
                var tortalMinutes2 = (C * 10) * ((double)18 / (double)_Tict);
                var angle2 = -0.017453292519943295 * tortalMinutes2;
                // Labels show the value rounded to a whole number. On 0..10 with Tict 4, the steps
                // of 3.33 are labelled 0, 3, 7, 10.
                var str = Convert.ToString(Math.Round(A));
                FormattedText text = new FormattedText(str,
                                                    System.Globalization.CultureInfo.CreateSpecificCulture("en-US"),
                                                    System.Windows.FlowDirection.LeftToRight,
                                                    new Typeface("Arial"),
                                                    18,
                                                    Brushes.Black
                                                    );
                #endregion

                #region Text and Ticks
                // An exact floating-point match with -π/2 puts the label straight above the
                // centre. Its top edge sits at the tick's inner end, centred on its width.
                if (angle2 == Angle3)
                {
                    dc.DrawText(text, new Point(CoordinateForCenterX + (radius) * Math.Cos(Angle3) - text.Width / 2,
                                               CoordinateForCenterY +(radius - _TicktLength) * Math.Sin(Angle3)));
                    dc.DrawLine(new Pen(Brushes.Black, 2), new Point(CoordinateForCenterX + (radius) * Math.Cos(Angle3),
                                                                     CoordinateForCenterY + (radius) * Math.Sin(Angle3)),
                                                            new Point(CoordinateForCenterX + (radius) * Math.Cos(Angle3),
                                                                      CoordinateForCenterY +(radius - _TicktLength) * Math.Sin(Angle3)));
                }
                else if (A == _Minimum)
                {
                    // Left end: the label starts at the tick's inner end and is lifted 10 units.
                    // The tick is tilted up 5 units at its inner end. Because A starts equal to
                    // Minimum, the first tick lands here unless the top branch matched.
                    dc.DrawText(text, new Point(CoordinateForCenterX + (radius - _TicktLength) * Math.Cos(Angle2),
                                               CoordinateForCenterY + (radius) * Math.Sin(Angle2) - 10));
                    dc.DrawLine(new Pen(Brushes.Black, 2), new Point(CoordinateForCenterX + (radius) * Math.Cos(Angle2),
                                                                     CoordinateForCenterY + (radius) * Math.Sin(Angle2)),
                                                           new Point(CoordinateForCenterX + +(radius - _TicktLength) * Math.Cos(Angle2),
                                                                     CoordinateForCenterY + (radius) * Math.Sin(Angle2) - 5));
                }
                else if (Math.Round(A) == _Maximum)
                {
                    // Right end: rounding absorbs drift from repeatedly adding B. Subtracting the
                    // text width right-aligns the label to the tick's inner end, keeping it inside
                    // the arc.
                    dc.DrawText(text, new Point(CoordinateForCenterX + (radius - _TicktLength) * Math.Cos(Angle1) - text.Width,
                                               CoordinateForCenterY + (radius) * Math.Sin(Angle1) - 10));
                    dc.DrawLine(new Pen(Brushes.Black, 2), new Point(CoordinateForCenterX + (radius) * Math.Cos(Angle1),
                                                                     CoordinateForCenterY + (radius) * Math.Sin(Angle1)),
                                                           new Point(CoordinateForCenterX + +(radius - _TicktLength) * Math.Cos(Angle1),
                                                                     CoordinateForCenterY + (radius) * Math.Sin(Angle1) - 5));
                }
                else
                {
                    // Other ticks: radial lines of length TicktLength, with the label's top edge
                    // at the inner end, centred horizontally.
                    dc.DrawText(text, new Point(CoordinateForCenterX + (radius - _TicktLength) * Math.Cos(angle2) - text.Width / 2,
                                               CoordinateForCenterY + (radius - _TicktLength) * Math.Sin(angle2)));
                    dc.DrawLine(new Pen(Brushes.Black, 2), new Point(CoordinateForCenterX + (radius) * Math.Cos(angle2),
                                                                     CoordinateForCenterY + (radius) * Math.Sin(angle2)),
                                                           new Point(CoordinateForCenterX + (radius - _TicktLength) * Math.Cos(angle2),
                                                                     CoordinateForCenterY + (radius - _TicktLength) * Math.Sin(angle2)));
                }
                #endregion
                // Both counters advance together, so the label value and the angle stay paired for
                // the next tick.
                A = A + B;
                C = C - B2;
            }

            // OldValue still holding its metadata default means no previous value was set, so the
            // old-value line is skipped.
            if (_OldValue != -0.999)
            {
                #region Motion Indicator
                Pen pen = new Pen();
                pen.Brush = Brushes.Black;
                pen.EndLineCap = PenLineCap.Triangle;
                pen.StartLineCap = PenLineCap.Round;
                // Integer division: size 15 gives a thickness of 3, and size 12 gives 2.
                pen.Thickness = _IndicatorSize / 5;

                var pathGeometry2 = new PathGeometry();
                var pathFigure2 = new PathFigure();
                var polyLinesegment1 = new PolyLineSegment();
                pathFigure2.Segments.Add(polyLinesegment1);
                pathGeometry2.Figures.Add(pathFigure2);
                pathFigure2.StartPoint = new Point(CoordinateForCenterX,
                                                      CoordinateForCenterY);
                // The path starts and first steps at the centre, so the visible line runs from the
                // centre to the single end point.
                polyLinesegment1.Points.Add(new Point(CoordinateForCenterX,
                                             CoordinateForCenterY));
                // Half the indicator length, using integer division, when it fits inside the
                // radius, otherwise radius / 2 - TicktLength. Length 110 and radius 140 give 55.
                polyLinesegment1.Points.Add(new Point(CoordinateForCenterX + (_IndicatorLength > radius ? radius / 2 - _TicktLength : _IndicatorLength / 2) * Math.Cos(oldAngle),
                                             CoordinateForCenterY + (_IndicatorLength > radius ? radius / 2 - _TicktLength : _IndicatorLength / 2) * Math.Sin(oldAngle)));

                dc.DrawGeometry(Brushes.Black, pen,
                  pathGeometry2);
                #endregion
            }

            #region Current Value Indicator
            // The pointer is built as a closed triangle pointing straight up, with base corners
            // IndicatorSize left and right of the centre. It is then rotated into place.
            var pathGeometry3 = new PathGeometry();
            var pathFigure3 = new PathFigure();
            pathFigure3.IsClosed = true;
            var polyLinesegment2 = new PolyLineSegment();
            pathFigure3.Segments.Add(polyLinesegment2);
            pathFigure3.StartPoint = new Point(CoordinateForCenterX - _IndicatorSize,
                                      CoordinateForCenterY);
            // The tip is IndicatorLength above the centre, or radius - TicktLength when the length
            // exceeds the radius, so it stays inside the ticks.
            polyLinesegment2.Points.Add(new Point(CoordinateForCenterX + (_IndicatorLength > radius ? radius - _TicktLength : _IndicatorLength) * Math.Cos(Angle3),
                                         CoordinateForCenterY + (_IndicatorLength > radius ? radius - _TicktLength : _IndicatorLength) * Math.Sin(Angle3)));
            polyLinesegment2.Points.Add(new Point(CoordinateForCenterX + _IndicatorSize,
                                         CoordinateForCenterY));

            pathGeometry3.Figures.Add(pathFigure3);


            var transform1 = new RotateTransform();
            transform1.CenterX = CoordinateForCenterX;
            transform1.CenterY = CoordinateForCenterY;
            // Positive angles rotate clockwise. This yields -90 (left) at Minimum, 0 (up) at
            // mid-range and 90 (right) at Maximum. On 0..100, a Value of 25 gives 90 - 135 = -45,
            // matching the 25 tick.
            transform1.Angle = 90 - tortalMinutes * 10 * ((double)18 / (double)_Tict);

            // The rotation applies only between this push and the Pop below. Without the Pop, the
            // knob and any later drawing would be rotated too.
            dc.PushTransform(transform1);

            var b1 = new SolidColorBrush();
            // Alpha 100 of 255 leaves the pointer fill partly see-through, so the band and ticks
            // show behind it.
            b1.Color = Color.FromArgb(100, 50, 120, 150);
            dc.DrawGeometry(b1,
             new Pen(Brushes.Black, 2), pathGeometry3);
            dc.Pop();

            #endregion

            #region Knob
            // Drawn last so the knob covers the pointer base and the start of the old-value line,
            // with radius IndicatorSize.
            dc.DrawEllipse(Brushes.Chocolate,
                   new Pen(Brushes.Black, 2),
                   new Point(CoordinateForCenterX, CoordinateForCenterY), _IndicatorSize, _IndicatorSize);
            #endregion

        }

        #endregion
    }
}
