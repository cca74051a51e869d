// Small replacement for LiveCharts 0.9, written for Fly: the core part (what the real product ships as the
// LiveCharts assembly): value collections, series collection, chart points and the legend position.
// Only the types and members Fly uses; the internal helpers below keep the namespaces Fly imports
// (LiveCharts.Configurations, LiveCharts.Definitions.Charts) present and do real work for the charts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using LiveCharts.Defaults;
using LiveCharts.Definitions.Series;

namespace LiveCharts
{
    /// <summary>The values of one series. Charts watch it for changes.</summary>
    public interface IChartValues : IList, INotifyCollectionChanged { }

    /// <summary>Observable list of series values (numbers or <see cref="ObservableValue"/>). A change of an item
    /// that reports INotifyPropertyChanged is passed on as a Replace notification, so charts redraw.</summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        protected override void InsertItem(int index, T item) { Watch(item); base.InsertItem(index, item); }
        protected override void SetItem(int index, T item) { Unwatch(this[index]); Watch(item); base.SetItem(index, item); }
        protected override void RemoveItem(int index) { Unwatch(this[index]); base.RemoveItem(index); }
        protected override void ClearItems()
        {
            foreach (var item in this)
                if (item is INotifyPropertyChanged n) n.PropertyChanged -= OnItemChanged;
            base.ClearItems();
        }

        private void Watch(T item)
        {
            if (item is INotifyPropertyChanged n) { n.PropertyChanged -= OnItemChanged; n.PropertyChanged += OnItemChanged; }
        }

        // Stops watching only when no other slot holds the same item.
        private void Unwatch(T item)
        {
            if (!(item is INotifyPropertyChanged n)) return;
            int count = 0;
            foreach (var x in this) if (EqualityComparer<T>.Default.Equals(x, item)) count++;
            if (count <= 1) n.PropertyChanged -= OnItemChanged;
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            int i = IndexOf((T)sender);
            if (i >= 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, i));
        }
    }

    /// <summary>The series a chart shows.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView> { }

    /// <summary>One point handed to a series' LabelPoint function.</summary>
    public class ChartPoint
    {
        internal ChartPoint(ISeriesView seriesView, double y) { SeriesView = seriesView; Y = y; }
        public ISeriesView SeriesView { get; }
        public double Y { get; }
    }

    /// <summary>Where a chart draws its legend.</summary>
    public enum LegendLocation { None, Top, Bottom, Left, Right }
}

namespace LiveCharts.Defaults
{
    /// <summary>A value that tells the chart when it changes.</summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double _value;
        public ObservableValue(double value) { _value = value; }

        public double Value
        {
            get => _value;
            set { _value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

namespace LiveCharts.Definitions.Series
{
    /// <summary>What a chart and its callers see of a series.</summary>
    public interface ISeriesView
    {
        string Title { get; }
        IChartValues Values { get; set; }
    }
}

namespace LiveCharts.Definitions.Charts
{
    /// <summary>The chart a series or an axis belongs to; they ask it to redraw when they change.</summary>
    internal interface IChartView
    {
        void Redraw();
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>Turns one item of a values list into the number the chart plots (NaN when it is not a number).</summary>
    internal static class ValueMapper
    {
        internal static double Y(object item)
        {
            switch (item)
            {
                case null: return double.NaN;
                case ObservableValue o: return o.Value;
                case double d: return d;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var p) ? p : double.NaN;
                case IConvertible c:
                    try { return c.ToDouble(CultureInfo.InvariantCulture); }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException) { return double.NaN; }
                default: return double.NaN;
            }
        }
    }
}
