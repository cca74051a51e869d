/*
 * Shows six months of sales for one product across the branches picked in BranchesCombo, both as a
 * grid of packs and units per month and as a line chart, along with the product's current stock.
 * Grid row i, chart point i and Labels[i] all stand for the month i months before now, so index 0
 * is the current month. A product is chosen through the search dialog. LoadItem then zeroes the
 * display and queues a monthly-sales query and a stock query in one bulk batch, and a Results
 * handler writes both back on the UI thread. Changing branches reloads the last product.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Newtonsoft.Json;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ProductConsumption.xaml
    /// </summary>
    public partial class ProductConsumption :IdeaMdiChild
    {
        /// <summary>
        /// ID of the product on screen; 0 means none has been chosen yet, and a branch change then
        /// does nothing.
        /// </summary>
        private int lastSelectedProductsId;

        public ProductConsumption()
        {
            InitializeComponent();
            
            // The month column is coloured with the theme accent colour so it reads as a row
            // header.
            this.ConsumptionsGrid._AddColumn("month", "RowHeader", 100, ColumnDataTypesEnum.String, TextAlignment.Right, false, false, null, TextWrapping.NoWrap, Privemex.Framework.Extensions.ToBrush(IdeaSettings.ThemeCurrent.AccentColor2), null);
            this.ConsumptionsGrid._AddColumn("packs", "Packs", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.ConsumptionsGrid._AddColumn("units", "Units", 50, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            this.ConsumptionsGrid.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            // Six rows, one per month; LoadItem and the Loaded handler address them by index 0 to
            // 5.
            this.ConsumptionsGrid._Rows = 6;
            // Six chart points start at zero; LoadItem later replaces each entry by index, so the
            // count must stay at six to match the grid.
            ConsumptionValues = new ChartValues<ObservableValue>
            {
                new ObservableValue(0),
                new ObservableValue(0),
                new ObservableValue(0),
                new ObservableValue(0),
                new ObservableValue(0),
                new ObservableValue(0),
            };
        }

        
        /// <summary>
        /// Bound from the XAML through DataContext; SeriesCollection, Labels and YFormatter are set
        /// in IdeaMdiChild_Loaded.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public ChartValues<ObservableValue> ConsumptionValues { get; set; }
        public string[] Labels { get;  set; }
        public Func<double, string> YFormatter { get; set; }

        
        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            this.ConsumptionsGrid.Focusable = false; 
            YFormatter = value => value.ToString("N");
            Labels = new string[6];
            for (int i =0; i <= 5; i++)
            {
                // Month names are formatted and translated, and the grid row and the chart label
                // share index i.
                this.ConsumptionsGrid._SetCellValue(i, "RowHeader", string.Format("{0:MMMM}", DateTime.Now.AddMonths(-i)).Translate());
                Labels[i] = string.Format("{0:MMMM}", DateTime.Now.AddMonths(-i)).Translate();
            }
            SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Values = ConsumptionValues
                }
            };
            // DataContext is set after the chart properties are filled, so the bindings read the
            // finished values.
            DataContext = this;
            this.SelectProduct.Focus();
        }

        private void BranchesCombo__OnAfterSelect()
        {
            if (lastSelectedProductsId == 0)
                return;
            ItemClass item = null;
            // Reloads the product so its figures cover the newly selected branches.
            if (ItemsLoader.TryGetItem(lastSelectedProductsId.ToString(), false, out item, false, false, 0, false, false, false) == true)
            {
                this.SelectProduct.Focus();
                LoadItem(item);
            }
        }

        public void LoadItem(ItemClass item)
        {

            this.ProductName._Text = item.Name;
            this.lastSelectedProductsId = item.ID;

            IdeaBulkSql sqlProduction = new IdeaBulkSql(false, false, false, "");

            // Everything is reset to zero first, so months without sales, and a result that is not
            // successful, show 0.
            this.PacksTextbox._Text = "0";
            this.UnitsTextbox._Text = "0";
            for (int i = 0; i <= 5; i++)
            {
                this.ConsumptionsGrid._SetCellValue(i, "Packs", "0");
                this.ConsumptionsGrid._SetCellValue(i, "Units", "0");

            }

            string sql = "";
            StringBuilder sb = new StringBuilder();
 
            // One sub-query is built per selected branch database and joined with UNION ALL. Each
            // sums the item's Packs and Units per month and per pack size, from the first day of
            // the month five months before '<LocalTime>' up to '<LocalTime>', which spans six
            // calendar months. The month is the 'yyyy-mm' text produced by convert style 121.
            foreach (var branch in this.BranchesCombo._SelectedBranches)
            {
                if (sb.Length > 0) sb.Append(" UNION ALL ");
                sb.Append(string.Format(@"Select convert(varchar(7), ztime, 121) MonthYear, sum(isnull(Packs, 0)) Packs, sum(isnull(Units, 0)) Units, Positems.Parts Parts From {0}..PosItems inner join {1}..PosTickets on PosItems.TicketID = PosTickets.Id Where ItemID={2} and ztime Between DateAdd(m, DateDiff(m, 0, '<LocalTime>') - 5, 0) And '<LocalTime>' Group by Convert(varchar(7), ztime, 121), Positems.Parts", branch.Database, branch.Database, item.ID));
            }
            // The outer query adds the branch results into one row per month.
            sql = "Select Z.MonthYear MonthYear, Sum(Z.Packs), Sum(Z.Units) From (" + sb.ToString() + ") As Z Group By MonthYear";
            // Results are read as Gets[0] (monthly sales) and Gets[1] (stock), in the order the
            // two Get calls are made.
            if (sqlProduction.OpenConnection(false) == true)
            {
                sqlProduction.Get(sql, "", null);
                sb.Clear();
                foreach (var branch in this.BranchesCombo._SelectedBranches)
                {
                    if (sb.Length > 0) sb.Append(" UNION All ");
                    // Stock per branch comes from Work, skipping stores flagged Hidden, with loose
                    // units folded into whole packs by Parts; e.g. Parts 6, 2 packs and 15 units
                    // gives 4 packs and 3 units. Quotes in branch names are doubled for the SQL
                    // literal.
                    sb.Append(string.Format(@"SELECT Isnull(Sum(Packs), 0)+Floor(Isnull(Sum(Units), 0)/Parts) Packs, Isnull(Sum(Units), 0)-(Floor(Isnull(Sum(Units), 0)/Parts)*Parts) Units, '{0}' BranchName FROM {1}..Work With (NOLOCK) Inner Join Items With (NOLOCK) On Work.Item_Id=Items.ID WHERE item_id={2} AND StoreId NOT IN (SELECT id FROM {3}..Stores With (NOLOCK) WHERE Hidden=1) Group By Parts", (branch.BranchName ?? "").Replace("'", "''"), branch.Database, item.ID, branch.Database));
                }
                sql = "Select Sum(Z.Packs) Packs, Sum(Z.Units) Units From (" + sb.ToString() + ") As Z";

                sqlProduction.Get(sql, "", null);
                // The handler is attached before Execute, so it is in place when results return;
                // the grid and text boxes are updated through the dispatcher.
                sqlProduction.Results += delegate (object s1, ResultsEventArgs e1)
                {
                    if (e1.Result.IsSuccessful == false)
                        return;
                    Engines.InvokeIfRequired(this.Dispatcher, delegate
                    {
                        foreach (DataRow row in e1.Result.Gets[0].Table.Rows)
                        {
                            var currentMonth = DateTime.Now;
                            DateTime date;
                            // A month text that fails to parse leaves date at its default value,
                            // which matches no row.
                            DateTime.TryParse(row[0].ToString(), out date);

                            for (int i = 0; i <= 5; i++)
                            {
                                
                                // Finds the grid row whose month and year equal the result's
                                // month, i months back from now.
                                if (currentMonth.AddMonths(-i).Month == date.Month && currentMonth.AddMonths(-i).Year == date.Year)
                                {
                                    // Loose units are folded into packs again using item.Parts,
                                    // because summing across branches can leave more than a pack's
                                    // worth of units.
                                    this.ConsumptionsGrid._SetCellValue(i, "Packs", (row[1].ToDouble() + Math.Floor(row[2].ToDouble() / item.Parts)).ToString("0"));
                                    this.ConsumptionsGrid._SetCellValue(i, "Units", (row[2].ToDouble() - (Math.Floor(row[2].ToDouble() / item.Parts)) * item.Parts).ToString("0"));
                                }
                            }
                        }
                        for (int i = 0; i <= 5; i++)
                        {
                            // Each chart point is packs plus units as a fraction of a pack; e.g. 4
                            // packs and 3 units with Parts 6 plots 4.5.
                            ConsumptionValues[i] = new ObservableValue(this.ConsumptionsGrid._GetCellValue(i,"Packs").ToDouble() + this.ConsumptionsGrid._GetCellValue(i, "Units").ToDouble() / item.Parts);
                        }

                        // The stock total is normalised again after summing branches: 15 units
                        // with Parts 6 gives hold 2, which adds 2 packs and leaves 3 units.
                        if (e1.Result.Gets[1].Table.Rows.Count > 0)
                        {
                            int packs = e1.Result.Gets[1].Table.Rows[0][0].ToInt();
                            int units = e1.Result.Gets[1].Table.Rows[0][1].ToInt();

                            int hold = (Math.Floor((double)(units / item.Parts))).ToInt();

                            packs += hold; units -= (hold * item.Parts);

                            PacksTextbox._Text = packs.ToString();
                            UnitsTextbox._Text = units.ToString();

                        }

                    });
                };
                sqlProduction.Execute();
            }
        }

        private void SelectProduct_Click(object sender, RoutedEventArgs e)
        {
            IdeaSearchControle searchProduct = new IdeaSearchControle();
            searchProduct.Owner = App.Current.MainWindow;
            searchProduct.ShowDialog();
            
            ItemClass item = null;

            // A _SelectedID of 0 means the dialog was closed without choosing a product.
            if (searchProduct._SelectedID != 0 && ItemsLoader.TryGetItem(searchProduct._SelectedID.ToString(), false, out item, false, false, 0, false, false, false) == true)
            {
                this.ProductName._Text = item.Name;
                this.lastSelectedProductsId = item.ID;
                LoadItem(item);
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ConsumptionsGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // The grid is display-only: any focus it gets is dropped and sent back to the product
            // button.
            this.ConsumptionsGrid.UnselectAllCells();
            this.SelectProduct.Focus();
        }
    }
}
