// Small replacement for LiveCharts.Wpf 0.9, written for Fly: the chart controls (CartesianChart, PieChart).
// Each is a FrameworkElement that draws its series itself in OnRender: a value scale with grid lines, X labels,
// columns, lines with markers, pie slices, optional data labels and a legend. No animation, no tooltips.
// The chart redraws whenever its SeriesCollection, a series, a series' values or an axis change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Charts;

[assembly: XmlnsDefinition("http://lvcharts.net", "LiveCharts.Wpf")]

namespace LiveCharts.Wpf
{
    /// <summary>What both charts share: the series, the legend, keeping series and axes attached, text drawing.</summary>
    public abstract class Chart : FrameworkElement, IChartView
    {
        private static readonly Color[] Palette =
        {
            Color.FromRgb(0x1E, 0x88, 0xE5), Color.FromRgb(0xE5, 0x39, 0x35), Color.FromRgb(0x43, 0xA0, 0x47),
            Color.FromRgb(0xFF, 0xA0, 0x00), Color.FromRgb(0x8E, 0x24, 0xAA), Color.FromRgb(0x00, 0xAC, 0xC1),
            Color.FromRgb(0xF4, 0x51, 0x1E), Color.FromRgb(0x6D, 0x4C, 0x41), Color.FromRgb(0xD8, 0x1B, 0x60),
            Color.FromRgb(0x54, 0x6E, 0x7A),
        };

        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series),
            typeof(SeriesCollection), typeof(Chart), new PropertyMetadata(null, OnOwnedCollectionReplaced));
        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(nameof(LegendLocation),
            typeof(LegendLocation), typeof(Chart), new FrameworkPropertyMetadata(LegendLocation.None, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>The series shown; a new chart starts with an empty collection (XAML adds to it).</summary>
        public SeriesCollection Series { get => (SeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        /// <summary>Where the legend (a colour box and the title of each series) is drawn; None draws none.</summary>
        public LegendLocation LegendLocation { get => (LegendLocation)GetValue(LegendLocationProperty); set => SetValue(LegendLocationProperty, value); }

        // Series and axes this chart shows: the chart is their logical parent, so they inherit its DataContext
        // (Fly binds Axis.Labels / Axis.LabelFormatter to the window's properties).
        private List<FrameworkElement> _owned = new List<FrameworkElement>();

        internal Chart()
        {
            // Drawn left to right also inside right-to-left (Arabic) windows; WPF mirrors nothing here.
            FlowDirection = FlowDirection.LeftToRight;
            SetValue(SeriesProperty, new SeriesCollection());
        }

        internal virtual IEnumerable<Axis> OwnedAxes() => Enumerable.Empty<Axis>();

        internal abstract void RenderPlot(DrawingContext dc, Rect area, List<Series> shown);

        protected static void OnOwnedCollectionReplaced(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            if (e.OldValue is INotifyCollectionChanged oldList) oldList.CollectionChanged -= chart.OnOwnedCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newList) newList.CollectionChanged += chart.OnOwnedCollectionChanged;
            chart.SyncOwned();
        }

        private void OnOwnedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => SyncOwned();

        private void SyncOwned()
        {
            var now = new List<FrameworkElement>();
            if (Series != null)
                foreach (var s in Series.OfType<Series>()) if (!now.Contains(s)) now.Add(s);
            foreach (var a in OwnedAxes()) if (a != null && !now.Contains(a)) now.Add(a);
            foreach (var old in _owned.Where(o => !now.Contains(o))) Release(old);
            foreach (var fe in now.Where(o => !_owned.Contains(o))) Adopt(fe);
            _owned = now;
            Redraw();
        }

        private void Adopt(FrameworkElement fe)
        {
            if (fe is Series s) s.Chart = this;
            if (fe is Axis a) a.Chart = this;
            if (fe.Parent == null) AddLogicalChild(fe);
        }

        private void Release(FrameworkElement fe)
        {
            if (fe is Series s && ReferenceEquals(s.Chart, this)) s.Chart = null;
            if (fe is Axis a && ReferenceEquals(a.Chart, this)) a.Chart = null;
            if (fe.Parent == this) RemoveLogicalChild(fe);
        }

        protected override IEnumerator LogicalChildren => _owned.Where(o => o.Parent == this).ToList().GetEnumerator();

        void IChartView.Redraw() => Redraw();

        internal void Redraw()
        {
            if (Dispatcher.CheckAccess()) InvalidateVisual();
            else Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override Size MeasureOverride(Size availableSize) =>
            new Size(double.IsInfinity(availableSize.Width) ? 300 : 0, double.IsInfinity(availableSize.Height) ? 200 : 0);

        protected override void OnRender(DrawingContext dc)
        {
            var area = new Rect(0, 0, ActualWidth, ActualHeight);
            if (area.Width < 1 || area.Height < 1) return;
            dc.DrawRectangle(Brushes.Transparent, null, area);
            var shown = _owned.OfType<Series>().Where(s => s.Visibility == Visibility.Visible).ToList();
            dc.PushClip(new RectangleGeometry(area));
            var plot = DrawLegend(dc, area, shown);
            if (plot.Width > 4 && plot.Height > 4) RenderPlot(dc, plot, shown);
            dc.Pop();
        }

        /// <summary>Colour of a series: by its place among the chart's series.</summary>
        internal Color ColorOf(Series s)
        {
            int i = _owned.OfType<Series>().ToList().IndexOf(s);
            return Palette[Math.Max(0, i) % Palette.Length];
        }

        internal Brush TextBrush => TextElement.GetForeground(this) ?? Brushes.Black;

        internal Brush Faded(double opacity)
        {
            var b = TextBrush.CloneCurrentValue();
            b.Opacity = opacity;
            return b;
        }

        internal FormattedText Text(string s, Brush brush) =>
            new FormattedText(s ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(TextElement.GetFontFamily(this), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                TextElement.GetFontSize(this), brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);

        internal static string LabelOf(Series s, double value, Func<double, string> fallback) =>
            s.LabelPoint != null ? s.LabelPoint(new ChartPoint(s, value)) : fallback(value);

        internal static double[] Numbers(Series s) => s.Values.Cast<object>().Select(ValueMapper.Y).ToArray();

        internal static bool IsNumber(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

        // Draws the legend at LegendLocation and returns the room left for the plot.
        private Rect DrawLegend(DrawingContext dc, Rect area, List<Series> shown)
        {
            var loc = LegendLocation;
            var items = shown.Where(s => !string.IsNullOrEmpty(s.Title)).ToList();
            if (loc == LegendLocation.None || items.Count == 0) return area;
            var texts = items.Select(s => Text(s.Title, TextBrush)).ToList();
            double lineH = texts.Max(t => t.Height) + 4, gap = 12;
            double ItemW(int i) => 14 + texts[i].Width;

            if (loc == LegendLocation.Top || loc == LegendLocation.Bottom)
            {
                var rows = new List<List<int>> { new List<int>() };
                double used = 0;
                for (int i = 0; i < items.Count; i++)
                {
                    if (rows[rows.Count - 1].Count > 0 && used + ItemW(i) > area.Width) { rows.Add(new List<int>()); used = 0; }
                    rows[rows.Count - 1].Add(i);
                    used += ItemW(i) + gap;
                }
                double h = rows.Count * lineH;
                double y = loc == LegendLocation.Top ? area.Top : area.Bottom - h;
                foreach (var row in rows)
                {
                    double x = area.Left + Math.Max(0, (area.Width - (row.Sum(i => ItemW(i) + gap) - gap)) / 2);
                    foreach (int i in row) { DrawLegendItem(dc, items[i], texts[i], x, y, lineH); x += ItemW(i) + gap; }
                    y += lineH;
                }
                double rest = Math.Max(0, area.Height - h - 4);
                return loc == LegendLocation.Top ? new Rect(area.Left, area.Bottom - rest, area.Width, rest) : new Rect(area.Left, area.Top, area.Width, rest);
            }
            else
            {
                double w = Enumerable.Range(0, items.Count).Max(ItemW) + 8;
                double x = loc == LegendLocation.Left ? area.Left + 4 : area.Right - w;
                double y = area.Top + Math.Max(0, (area.Height - items.Count * lineH) / 2);
                for (int i = 0; i < items.Count; i++) { DrawLegendItem(dc, items[i], texts[i], x, y, lineH); y += lineH; }
                double rest = Math.Max(0, area.Width - w - 4);
                return loc == LegendLocation.Left ? new Rect(area.Right - rest, area.Top, rest, area.Height) : new Rect(area.Left, area.Top, rest, area.Height);
            }
        }

        private void DrawLegendItem(DrawingContext dc, Series s, FormattedText text, double x, double y, double lineH)
        {
            dc.DrawRectangle(new SolidColorBrush(ColorOf(s)), null, new Rect(x, y + (lineH - 10) / 2, 10, 10));
            dc.DrawText(text, new Point(x + 14, y + (lineH - text.Height) / 2));
        }
    }

    /// <summary>Columns and lines over a value scale (Y) and one slot per value index (X).</summary>
    public class CartesianChart : Chart
    {
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(nameof(AxisX),
            typeof(AxesCollection), typeof(CartesianChart), new PropertyMetadata(null, OnOwnedCollectionReplaced));
        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(nameof(AxisY),
            typeof(AxesCollection), typeof(CartesianChart), new PropertyMetadata(null, OnOwnedCollectionReplaced));

        /// <summary>X axes; the first one's Labels name the slots.</summary>
        public AxesCollection AxisX { get => (AxesCollection)GetValue(AxisXProperty); set => SetValue(AxisXProperty, value); }
        /// <summary>Y axes; the first one's LabelFormatter writes the scale.</summary>
        public AxesCollection AxisY { get => (AxesCollection)GetValue(AxisYProperty); set => SetValue(AxisYProperty, value); }

        public CartesianChart()
        {
            SetValue(AxisXProperty, new AxesCollection());
            SetValue(AxisYProperty, new AxesCollection());
        }

        internal override IEnumerable<Axis> OwnedAxes() =>
            (AxisX ?? Enumerable.Empty<Axis>()).Concat(AxisY ?? Enumerable.Empty<Axis>());

        internal override void RenderPlot(DrawingContext dc, Rect area, List<Series> shown)
        {
            var series = shown.Where(s => (s is LineSeries || s is ColumnSeries) && s.Values != null).ToList();
            var data = series.Select(Numbers).ToList();
            int n = data.Count == 0 ? 0 : data.Max(d => d.Length);
            // Only the first X axis and the first Y axis are read, and every series is drawn
            // against them, whereas LiveCharts lets a series scale on another axis through
            // ScalesXAt and ScalesYAt.
            var xAxis = AxisX?.FirstOrDefault();
            Func<double, string> yFormat = AxisY?.FirstOrDefault()?.LabelFormatter ?? (v => v.ToString(CultureInfo.CurrentCulture));

            // Scale: always includes 0, widened to round steps.
            double min = 0, max = 0;
            // The range comes from the values alone; in LiveCharts an axis MinValue or MaxValue,
            // when set, fixes that end of the range instead.
            foreach (var v in data.SelectMany(d => d).Where(IsNumber)) { min = Math.Min(min, v); max = Math.Max(max, v); }
            if (max - min <= 0) max = min + 1;
            double raw = (max - min) / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), norm = raw / mag;
            double step = (norm <= 1 ? 1 : norm <= 2 ? 2 : norm <= 5 ? 5 : 10) * mag;
            double lo = Math.Floor(min / step) * step, hi = Math.Ceiling(max / step) * step;
            int ticks = (int)Math.Round((hi - lo) / step);

            var brush = TextBrush;
            var yTexts = Enumerable.Range(0, ticks + 1).Select(k => Text(yFormat(Math.Round(lo + k * step, 10)), brush)).ToList();
            double lineH = Text("0", brush).Height;
            double left = area.Left + yTexts.Max(t => t.Width) + 8;
            var plot = new Rect(left, area.Top + lineH / 2, Math.Max(0, area.Right - 8 - left), Math.Max(0, area.Height - lineH * 1.5 - 6));
            if (plot.Width < 4 || plot.Height < 4) return;
            double Y(double v) => plot.Bottom - (v - lo) / (hi - lo) * plot.Height;

            var gridPen = new Pen(Faded(0.2), 1);
            for (int k = 0; k <= ticks; k++)
            {
                double y = Y(lo + k * step);
                dc.DrawLine(gridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                dc.DrawText(yTexts[k], new Point(plot.Left - 6 - yTexts[k].Width, y - yTexts[k].Height / 2));
            }
            dc.DrawLine(new Pen(Faded(0.5), 1), plot.TopLeft, plot.BottomLeft);
            if (n == 0) return;

            double slot = plot.Width / n, zeroY = Y(Math.Max(lo, Math.Min(hi, 0)));
            double X(int i) => plot.Left + slot * (i + 0.5);

            // X labels, thinned out when they would overlap.
            var xTexts = Enumerable.Range(0, n).Select(i => Text(XLabel(xAxis, i), brush)).ToList();
            int every = Math.Max(1, (int)Math.Ceiling((xTexts.Max(t => t.Width) + 6) / slot));
            for (int i = 0; i < n; i += every)
                dc.DrawText(xTexts[i], new Point(X(i) - xTexts[i].Width / 2, plot.Bottom + 4));

            var columns = Enumerable.Range(0, series.Count).Where(j => series[j] is ColumnSeries).ToList();
            double colW = slot * 0.8 / Math.Max(1, columns.Count);
            for (int c = 0; c < columns.Count; c++)
            {
                var s = series[columns[c]];
                var fill = new SolidColorBrush(ColorOf(s));
                var values = data[columns[c]];
                for (int i = 0; i < values.Length; i++)
                {
                    if (!IsNumber(values[i])) continue;
                    double x = plot.Left + slot * i + slot * 0.1 + c * colW, y = Y(values[i]);
                    dc.DrawRectangle(fill, null, new Rect(x + colW * 0.05, Math.Min(y, zeroY), Math.Max(1, colW * 0.9), Math.Abs(zeroY - y)));
                    if (s.DataLabels) DrawPointLabel(dc, s, values[i], x + colW / 2, Math.Min(y, zeroY), yFormat);
                }
            }

            foreach (int j in Enumerable.Range(0, series.Count).Where(j => series[j] is LineSeries))
            {
                var s = series[j];
                var color = ColorOf(s);
                var points = Enumerable.Range(0, data[j].Length).Where(i => IsNumber(data[j][i]))
                    .Select(i => new Point(X(i), Y(data[j][i]))).ToList();
                if (points.Count == 0) continue;
                if (points.Count > 1)
                {
                    var under = new StreamGeometry();
                    using (var g = under.Open())
                    {
                        g.BeginFigure(new Point(points[0].X, zeroY), true, true);
                        g.PolyLineTo(points, false, true);
                        g.LineTo(new Point(points[points.Count - 1].X, zeroY), false, true);
                    }
                    dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(0x30, color.R, color.G, color.B)), null, under);
                    // Points are joined by straight segments, whereas a LiveCharts LineSeries
                    // curves them by default (LineSmoothness 0.7).
                    var line = new StreamGeometry();
                    using (var g = line.Open())
                    {
                        g.BeginFigure(points[0], false, false);
                        g.PolyLineTo(points.Skip(1).ToList(), true, true);
                    }
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(color), 2) { LineJoin = PenLineJoin.Round }, line);
                }
                var markerPen = new Pen(new SolidColorBrush(color), 1.5);
                foreach (var p in points) dc.DrawEllipse(Brushes.White, markerPen, p, 3, 3);
                if (s.DataLabels)
                    foreach (int i in Enumerable.Range(0, data[j].Length).Where(i => IsNumber(data[j][i])))
                        DrawPointLabel(dc, s, data[j][i], X(i), Y(data[j][i]) - 4, yFormat);
            }
        }

        private static string XLabel(Axis axis, int i)
        {
            var labels = axis?.Labels;
            if (labels != null && i < labels.Count) return labels[i];
            return axis?.LabelFormatter != null ? axis.LabelFormatter(i) : i.ToString(CultureInfo.CurrentCulture);
        }

        private void DrawPointLabel(DrawingContext dc, Series s, double value, double x, double top, Func<double, string> format)
        {
            var t = Text(LabelOf(s, value, format), s.Foreground ?? TextBrush);
            dc.DrawText(t, new Point(x - t.Width / 2, top - t.Height - 1));
        }
    }

    /// <summary>One slice per series, sized by the sum of the series' values, clockwise from the top.</summary>
    public class PieChart : Chart
    {
        internal override void RenderPlot(DrawingContext dc, Rect area, List<Series> shown)
        {
            var slices = shown.Where(s => s.Values != null)
                .Select(s => (series: s, value: Numbers(s).Where(v => IsNumber(v) && v > 0).Sum())).ToList();
            double total = slices.Sum(x => x.value);
            var center = new Point(area.Left + area.Width / 2, area.Top + area.Height / 2);
            double r = Math.Min(area.Width, area.Height) / 2 - 4;
            if (r < 4) return;
            if (total <= 0) { dc.DrawEllipse(null, new Pen(Faded(0.3), 1), center, r, r); return; }

            var edge = new Pen(Brushes.White, 1.5);
            var labels = new List<(Series series, double value, double angle)>();
            double angle = -90;
            foreach (var (s, value) in slices)
            {
                if (value <= 0) continue;
                double sweep = value / total * 360;
                var fill = new SolidColorBrush(ColorOf(s));
                if (sweep >= 359.99) dc.DrawEllipse(fill, edge, center, r, r);
                else
                {
                    var g = new StreamGeometry();
                    using (var c = g.Open())
                    {
                        c.BeginFigure(center, true, true);
                        c.LineTo(At(center, r, angle), true, true);
                        c.ArcTo(At(center, r, angle + sweep), new Size(r, r), 0, sweep > 180, SweepDirection.Clockwise, true, true);
                    }
                    dc.DrawGeometry(fill, edge, g);
                }
                if (s.DataLabels) labels.Add((s, value, angle + sweep / 2));
                angle += sweep;
            }
            foreach (var (s, value, mid) in labels)
            {
                var t = Text(LabelOf(s, value, v => v.ToString("#,0.##", CultureInfo.CurrentCulture)), s.Foreground ?? Brushes.White);
                var p = At(center, r * 0.62, mid);
                dc.DrawText(t, new Point(p.X - t.Width / 2, p.Y - t.Height / 2));
            }
        }

        private static Point At(Point c, double r, double degrees)
        {
            double a = degrees * Math.PI / 180;
            return new Point(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
        }
    }
}
