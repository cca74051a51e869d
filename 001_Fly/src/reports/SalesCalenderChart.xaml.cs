/*
 * Shows a modal chart of one value per hour across the working day, from Settings.OpenHour through
 * midnight to just before Settings.CloseHour. ShowDialog(DataTable) fills the shared val series
 * and Labels, binds the window to itself and opens it. The two radio handlers wrap val in a line
 * or column series and raise change notifications so the bound chart redraws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using LiveCharts;
using LiveCharts.Wpf;

namespace Fly
{
    /// <summary>
    /// Interaction logic for SalesCalenderChart.xaml
    /// </summary>
    public partial class SalesCalenderChart : IdeaWindow, INotifyPropertyChanged
    {
        public SalesCalenderChart()
        {
            InitializeComponent();
        }
        /// <summary>
        /// These auto-properties raise no notifications, so any code that replaces them must call
        /// NotifyPropertyChanged with the property name.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public List<string> Labels { get; set; }
        public Func<double, string> Formatter { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Holds one value per hour label, in the same order as Labels, and both chart views share
        /// this collection.
        /// </summary>
        private ChartValues<double> val = new ChartValues<double>();
        public void ShowDialog(DataTable table)
        {
            Labels = new List<string>();
            // Hours wrap past midnight: OpenHour 8 and CloseHour 2 give labels 8 to 23 and then 0
            // and 1, which is 18 points. An hour with no row plots as 0, and when several rows
            // match only the first ValueZ is used.
            for (int i = Settings.OpenHour; i <= 23; i++)
            {
                DataRow[] rows = table.Select($"Hour={i}");
                if (rows.Length > 0)
                { val.Add(rows[0]["ValueZ"].ToDouble()); Labels.Add(i.ToString()); }
                else { val.Add(0); Labels.Add(i.ToString()); }
            }
            for (int i = 0; i < Settings.CloseHour; i++)
            {
                DataRow[] rows = table.Select($"Hour={i}");
                if (rows.Length > 0)
                { val.Add(rows[0]["ValueZ"].ToDouble()); Labels.Add(i.ToString()); }
                else { val.Add(0); Labels.Add(i.ToString()); }
            }
            Formatter = value => value.ToString(IdeaSettings.NumberFormat);
            DataContext = this;
            Owner = System.Windows.Application.Current.MainWindow;
            // Calls the parameterless Window.ShowDialog, which blocks until the window closes.
            ShowDialog();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SeriesCollection = new SeriesCollection
            { new LineSeries
                {
                    Title = "",
                    Values = val
                }
            };
            // Switching view replaces the formatter built from IdeaSettings.NumberFormat with the
            // standard "N" format.
            Formatter = value => value.ToString("N");
            NotifyPropertyChanged("Formatter");
            NotifyPropertyChanged("SeriesCollection");
            NotifyPropertyChanged("Labels");
        }

        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            SeriesCollection = new SeriesCollection
            { new ColumnSeries
                {
                    Title = "",
                    Values = val
                }
            };
            Formatter = value => value.ToString("N");
            NotifyPropertyChanged("Formatter");
            NotifyPropertyChanged("SeriesCollection");
            NotifyPropertyChanged("Labels");
        }
    }
}
