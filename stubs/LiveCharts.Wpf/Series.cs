// Small replacement for LiveCharts.Wpf 0.9, written for Fly: the series (line, column, pie) and the axis.
// They hold data and settings only; the chart they are added to (Charts.cs) draws them and is told to redraw
// whenever one of their properties or their values change. Only the members Fly's code and XAML use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Definitions.Charts;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf
{
    /// <summary>Base of every series: a title, the values and how their labels look.</summary>
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty TitleProperty = Register(nameof(Title), typeof(string), null);
        public static readonly DependencyProperty ValuesProperty = Register(nameof(Values), typeof(IChartValues), null);
        public static readonly DependencyProperty LabelPointProperty = Register(nameof(LabelPoint), typeof(Func<ChartPoint, string>), null);
        public static readonly DependencyProperty DataLabelsProperty = Register(nameof(DataLabels), typeof(bool), false);
        public static readonly DependencyProperty ForegroundProperty = Register(nameof(Foreground), typeof(Brush), null);

        private static DependencyProperty Register(string name, Type type, object defaultValue) =>
            DependencyProperty.Register(name, type, typeof(Series), new PropertyMetadata(defaultValue, (d, e) => ((Series)d).OnSettingChanged()));

        /// <summary>Shown in the legend and handed to LabelPoint through ChartPoint.SeriesView.</summary>
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        /// <summary>The values plotted (any ChartValues&lt;T&gt; of numbers or ObservableValue).</summary>
        public IChartValues Values { get => (IChartValues)GetValue(ValuesProperty); set => SetValue(ValuesProperty, value); }
        /// <summary>Builds the text of a data label; when null the value itself is shown.</summary>
        public Func<ChartPoint, string> LabelPoint { get => (Func<ChartPoint, string>)GetValue(LabelPointProperty); set => SetValue(LabelPointProperty, value); }
        /// <summary>Whether the value of each point is written on the chart.</summary>
        public bool DataLabels { get => (bool)GetValue(DataLabelsProperty); set => SetValue(DataLabelsProperty, value); }
        /// <summary>Brush of this series' data labels (the chart picks one when null).</summary>
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

        private IChartView _chart;
        private IChartValues _watched;

        /// <summary>Set by the chart that shows this series; values are watched only while it is set.</summary>
        internal IChartView Chart
        {
            get => _chart;
            set { _chart = value; WatchValues(); }
        }

        private void OnSettingChanged()
        {
            WatchValues();
            _chart?.Redraw();
        }

        private void WatchValues()
        {
            var wanted = _chart != null ? Values : null;
            if (ReferenceEquals(wanted, _watched)) return;
            if (_watched != null) _watched.CollectionChanged -= OnValuesChanged;
            _watched = wanted;
            if (_watched != null) _watched.CollectionChanged += OnValuesChanged;
        }

        private void OnValuesChanged(object sender, NotifyCollectionChangedEventArgs e) => _chart?.Redraw();
    }

    /// <summary>Points joined by a line, drawn by CartesianChart.</summary>
    public class LineSeries : Series { }

    /// <summary>One bar per value, drawn by CartesianChart.</summary>
    public class ColumnSeries : Series { }

    /// <summary>One slice of a PieChart; the slice's size is the sum of its values.</summary>
    public class PieSeries : Series { }

    /// <summary>An axis of a CartesianChart: the texts under the points (X) or the formatting of the scale (Y).</summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels),
            typeof(IList<string>), typeof(Axis), new PropertyMetadata(null, (d, e) => ((Axis)d).Chart?.Redraw()));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(nameof(LabelFormatter),
            typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null, (d, e) => ((Axis)d).Chart?.Redraw()));

        /// <summary>Text for the point at each index (X axis).</summary>
        public IList<string> Labels { get => (IList<string>)GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
        /// <summary>Formats a value of the scale (Y axis) or an index without a label (X axis).</summary>
        public Func<double, string> LabelFormatter { get => (Func<double, string>)GetValue(LabelFormatterProperty); set => SetValue(LabelFormatterProperty, value); }

        internal IChartView Chart { get; set; }
    }

    /// <summary>The axes of one direction of a CartesianChart (the chart uses the first).</summary>
    public class AxesCollection : ObservableCollection<Axis> { }
}
