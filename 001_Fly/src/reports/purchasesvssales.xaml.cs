/*
 * Shows each month's sales total, purchase total and purchases as a percentage of sales for one
 * chosen year and the branches picked in the branch combo, with yearly totals, a pie of the two
 * totals and a line chart. The Loaded handler fills the year list, builds the chart series over
 * two twelve-slot value lists and selects the newest year, which triggers _load. _load queries
 * every selected branch database in one batch. On the dispatcher, it writes the results into named
 * text blocks, then reads those texts back to compute percentages, totals and chart values.
 * Changing the year or the branch selection, or calling the refresh hook, reruns _load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Privemex.Framework;
using System.Windows.Threading;
using System.Globalization;
using System.ComponentModel;
using Newtonsoft.Json;
using static Fly.Purchases;
using static Privemex.Framework.Extensions;
using System.Data;
using System.Text.RegularExpressions;
using LiveCharts;
using LiveCharts.Wpf;
namespace Fly
{
    /// <summary>
    /// Interaction logic for PurchasesVsSales.xaml
    /// </summary>

    public partial class PurchasesVsSales : IdeaMdiChild, INotifyPropertyChanged
    {
        /// <summary>
        /// The chart binds to these through DataContext, but these auto-properties raise no change
        /// notice themselves, so Loaded calls NotifyPropertyChanged after setting them.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public List<string> labels { get; set; }
        public Func<double, string> formatter { get; set; }
        /// <summary>
        /// One slot per month, with index 0 for January; Loaded adds the twelve zeros and _load
        /// overwrites them in place, so the line series bound to them update without being rebuilt.
        /// </summary>
        private ChartValues<double> values = new ChartValues<double>();
        private ChartValues<double> purchaseValues = new ChartValues<double>();

        public PurchasesVsSales()
        {
            InitializeComponent();

        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void _load()
        {
            double totalSales = 0;
            double totalPurchases = 0;

            // Clears all twelve months first so that a month missing from the new results does not
            // keep figures from the previous year or branch choice.
            for (int x = 1; x <= 12; x++)
            {
                ((IdeaTextblock)FindName("sales" + x)).Text = "0";
                ((IdeaTextblock)FindName("purchases" + x)).Text = "0";
                ((IdeaTextblock)FindName("percent" + x)).Text = "0";
            }
            IdeaBulkSql sql = new IdeaBulkSql(true);
            if (sql.OpenConnection(true))
            {
                StringBuilder summary = new StringBuilder();
                StringBuilder summaryPurchases = new StringBuilder();
                // Each selected branch adds one query against its own database, joined by UNION
                // ALL, so the same month can appear once per branch until the outer query sums it.
                foreach (BranchesClass branche in BranchesCombo._SelectedBranches)
                {
                    if (summary.Length > 0)
                    {
                        summary.Append(" UNION ALL ");
                        summaryPurchases.Append(" UNION ALL ");
                    }
                    summary.Append("select sum(Total) Total, month(ztime) Month From " + branche.Database + "..POSTickets where year(ztime)=" + Year.SelectedValue + " Group by month(ztime)");
                    summaryPurchases.Append("select sum(AmountAdjustment) Total, month(inv_date) Month From " + branche.Database + "..PurchaseInvoices Where year(inv_date) = " + Year.SelectedValue + " Group by month(inv_date)");

                }
                // The order of these two calls fixes the result order: Gets[0] holds sales and
                // Gets[1] holds purchases, as the handler below expects.
                sql.Get("Select Sum(Z.Total) Total, Month From (" + summary.ToString() + ") As Z Group By Z.Month Order By Z.Month");
                sql.Get("Select Sum(Z.Total) Total, Month From (" + summaryPurchases.ToString() + ") As Z Group By Z.Month Order By Z.Month");
                // The handler is attached before Execute so it is in place when results arrive,
                // and all its UI work is marshalled through the dispatcher.
                sql.Results += delegate (object s1, ResultsEventArgs e1)
                {
                    Engines.InvokeIfRequired(this.Dispatcher, new Action(() =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            // sales
                            foreach (DataRow dr in e1.Result.Gets[0].Table.Rows)
                            {
                                // The month number picks the target block, so month 3 fills
                                // sales3; a month with no matching element is skipped.
                                var item = ((IdeaTextblock)this.FindName("sales" + dr["month"]));
                                if (item != null)
                                    item.Text = dr["Total"].ToDouble().ToString("0");
                            }
                            //purchases
                            foreach (DataRow dr in e1.Result.Gets[1].Table.Rows)
                            {
                                var item = ((IdeaTextblock)this.FindName("purchases" + dr["month"]));
                                if (item != null)
                                    item.Text = dr["Total"].ToDouble().ToString("0");
                            }
                            for (int x = 1; x <= 12; x++)
                            {
                                var eSales = ((IdeaTextblock)this.FindName("sales" + x));
                                var ePurchases = ((IdeaTextblock)this.FindName("purchases" + x));
                                var ePercent = ((IdeaTextblock)this.FindName("percent" + x));
                                // A month whose sales text is "0" keeps percent "0" instead of
                                // dividing by zero. Values are read back from the rounded text, so
                                // sales 2000 and purchases 1500 give 75.
                                if (eSales.Text.CompareTo("0") != 0)
                                {
                                    ePercent.Text = ((ePurchases.Text.ToDouble() / eSales.Text.ToDouble() * 100).ToString("0"));
                                }
                                // Totals add the rounded monthly texts, so they can differ
                                // slightly from the sum of the raw query values.
                                totalSales += eSales.Text.ToDouble();
                                totalPurchases += ePurchases.Text.ToDouble();
                                values[x - 1] = eSales.Text.ToDouble();
                                purchaseValues[x - 1] = ePurchases.Text.ToDouble();
                            }
                            salesTotal.Text = totalSales.ToString("0");
                            purchasesTotal.Text = totalPurchases.ToString("0");
                            if (totalSales == 0)
                            {
                                percentTotal.Text = "0";
                            }
                            else
                            {
                                percentTotal.Text = (totalPurchases / totalSales * 100).ToString("0");
                            }
                            if (totalPurchases == 0 && totalSales == 0)
                            {
                                TotalsPie.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                TotalsPie.Visibility = Visibility.Visible;
                            }
                            TotalsPie.Series[0].Values = new ChartValues<int> { totalSales.ToInt() };
                            TotalsPie.Series[1].Values = new ChartValues<int> { totalPurchases.ToInt() };
                            // This is derived from the rounded percent text: totals of 24000 sales
                            // and 18000 purchases give a percent of 75, so this shows 25.
                            TotalProfitPercent.Text = (100 - percentTotal.Text.ToInt()).ToString();
                        }
                    }), DispatcherPriority.Normal);


                };
                sql.Execute();
            }
            else
            {
                // Without a connection nothing can be shown, so the window closes.
                this.Close();
            }
        }

        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            labels = new List<string>();
            DataContext = this;

            // Years run from the current one down to 2003, so index 0 is the current year.
            for (int x = DateTime.Now.Year; x >= 2003; x--)
            {
                Year.Items.Add(x);
            }
            // This is subscribed before SelectedIndex is set below, so that assignment already
            // triggers the first _load.
            Year.SelectionChanged += delegate (object s1, SelectionChangedEventArgs e1)
            {
                _load();
            };
            _RefreshData = delegate ()
            {
                _load();
            };

            SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "sales".Translate(),
                    Values =values,
                    Foreground = IdeaSettings.ThemeCurrent.AccentColor1.ToBrush()
                },
                new LineSeries
                {
                    Title = "purchases".Translate(),
                    Values =purchaseValues,
                    Foreground = IdeaSettings.ThemeCurrent.AccentColor3.ToBrush()
                },

            };
            // The twelve zeros must exist before the first _load, because _load assigns values[x -
            // 1] rather than adding entries.
            for (int x = 1; x <= 12; x++)
            {
                labels.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(x).Translate());
                values.Add(0);
                purchaseValues.Add(0);

            }
            Year.SelectedIndex = 0;
            formatter = value => value.ToString("0");

            // DataContext was set before these properties got their values, so the bindings are
            // told to read them again.
            NotifyPropertyChanged("formatter");
            NotifyPropertyChanged("SeriesCollection");
            NotifyPropertyChanged("labels");

        }

        /// <summary>
        /// Reloads for the new branch selection, keeping the currently chosen year.
        /// </summary>
        private void BranchesCombo__OnAfterSelect()
        {
            _load();
        }

        private void IdeaMdiChild_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
