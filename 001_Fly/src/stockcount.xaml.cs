/*
 * Runs a stock-count wizard driven by Step (0 to 3), where Step N shows the panel Step(N+1). On
 * load, active categories are read into CategList. Next then moves through four stages: choosing
 * categories, loading the distinct item names for them, picking a start item, then picking an end
 * item. The last stage runs a grouped stock query and hands its table to StockCountResult.
 * Previous walks the panels back. State passes between steps through Step, categoryIds,
 * storeFilter, ItemsList and the shared IdeaBulkSql instance bulk.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Data;
using System.ComponentModel;

namespace Fly
{
    /// <summary>
    /// Interaction logic for StockCount.xaml
    /// </summary>
    public partial class StockCount : IdeaMdiChild
    {
        public StockCount()
        {
            InitializeComponent();
            // Categories are loaded in the Loaded event rather than in the constructor, so the
            // lists and the dispatcher are ready when results arrive.
            Loaded += StockCount_Loaded;

        }

        /// <summary>
        /// Uses its own IdeaBulkSql, separate from the wizard's shared bulk. If the connection does
        /// not open, or the query fails, CategList is never assigned and stays null.
        /// </summary>
        private void StockCount_Loaded(object sender, RoutedEventArgs e)
        {
            var sql = new IdeaBulkSql(true);
            if (sql.OpenConnection(false))
            {
                // The handler is attached before Get and Execute are called, so it is already in
                // place when the query's results are raised.
                sql.Results += (s1, e1) =>
                {

                    if (e1.Result.IsSuccessful)
                    {
                        // The list is rebuilt on the window's dispatcher because the
                        // ObservableCollection is bound to ListCategory, a UI control.
                        Engines.InvokeIfRequired(this.Dispatcher, () =>
                        {
                            CategList = new ObservableCollection<CListItem>();
                            foreach (System.Data.DataRow row in e1.Result.Gets[0].Table.Rows)
                            {
                                CategList.Add(new CListItem
                                {
                                     Name = row["Name"].ToString(),
                                     ID = row["ID"].ToInt()
                                });
                            }

                            ListCategory.ItemsSource = CategList;
                        }, System.Windows.Threading.DispatcherPriority.Normal);
                    }
                };
                sql.Get("SELECT Name, ID FROM Categories WHERE IsActive=1 Order By Name ASC");
                sql.Execute();
                
            }
        }


        /// <summary>
        /// Comma-separated IDs of the checked categories, built in step 1 and reused by the final
        /// query in step 3, for example "3,7,12".
        /// </summary>
        string categoryIds = "";
        /// <summary>
        /// Either empty or " and StoreID = n". It is appended to both item queries, so the chosen
        /// store limits both the name list and the final counts.
        /// </summary>
        string storeFilter = "";
        /// <summary>
        /// Shared by the item-name query in step 1 and the final query in step 3.
        /// </summary>
        IdeaBulkSql bulk = new IdeaBulkSql(true);
        /// <summary>
        /// Current wizard stage, from 0 to 3. Nextbtn increments it only when a stage succeeds, and
        /// Previbtn decrements it.
        /// </summary>
        int Step = 0;
        public ObservableCollection<CListItem> CategList;
        /// <summary>
        /// Distinct item names from step 1. Listitem and Listitem2 are both bound to this same
        /// collection, so the start and end items come from one list.
        /// </summary>
        public ObservableCollection<CListItem> ItemsList;
        #region StepFunction

        /// <summary>
        /// Space flips IsChecked on the first selected category. Because CListItem raises
        /// PropertyChanged, a checkbox bound to it updates at once.
        /// </summary>
        private void ListBoxItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Space && ListCategory.SelectedItems != null)
            {
                (ListCategory.SelectedItems[0] as CListItem).IsChecked = !(ListCategory.SelectedItems[0] as CListItem).IsChecked;
            }

        }

        /// <summary>
        /// Checks every category in CategList. The CheckBox_Checked and Unchecked_Checked pair act
        /// as select-all and clear-all.
        /// </summary>
        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (CListItem child in CategList)
            {
                child.IsChecked = true;
            }
        }
        private void Unchecked_Checked(object sender, RoutedEventArgs e)
        {
            foreach (CListItem child in CategList)
            {
                child.IsChecked = false;
            }
        }
        /// <summary>
        /// Reverses Nextbtn one stage at a time. From Step 1 the button is disabled, because Step 0
        /// has no earlier stage. Step 0 has no case here, so the button does nothing there.
        /// </summary>
        private void Previbtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            switch (Step)
            {
                case 1:
                    Step2.Visibility = Visibility.Hidden;
                    Step1.Visibility = Visibility.Visible;
                    this.Previbtn.IsEnabled = false;
                    Step -= 1;
                    break;
                case 2:
                    Step3.Visibility = Visibility.Hidden;
                    Step2.Visibility = Visibility.Visible;
                    // The list is bound to ItemsList again, which refreshes it after going back.
                    Listitem.ItemsSource = ItemsList;
                    Step -= 1;
                    break;
                case 3:
                    Step4.Visibility = Visibility.Hidden;
                    Step3.Visibility = Visibility.Visible;
                    Listitem2.ItemsSource = ItemsList;
                    Step -= 1;
                    break;


            }
        }

        private void Closebtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reports Work rows whose Packs or Units are below zero, for items with Expiry=1. The
        /// Arabic headers follow the selected columns in order: item code, item name, sale price,
        /// packs, units, expiry date, category, store. The title reads "list of items with negative
        /// balances". Exp_Date is formatted as yyyy-mm-dd.
        /// </summary>
        private void NegativeStockReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var report = new IdeaReport();

            report.ShowReport(
                  new List<string> { "كود الصنف", "اسم الصنف", "سعر البيع", "العبوات", "الوحدات", "تاريخ الصلاحية", "الفئة", "المخزن" },
                  @"Select Items.ID, Items.Name, SalesPrice, Packs, Units, " + IdeaAdo.FormatSelectDateTime("Exp_Date", DateTimeFormatEnum.yyyy_mm_dd) + @", Categories.Name, Stores.Name 
From Categories Inner Join (Stores Inner join (Items Right Join [Work] On Items.ID=[Work].Item_ID) On Stores.ID=[Work].StoreID) On Categories.ID=Items.Form_ID 
Where (Packs < 0 Or Units < 0) And Expiry=1",
                  "قائمة بأصناف لها ارصدة سالبة");

        }
        /// <summary>
        /// Advances the wizard one stage. Each case checks its input first. On failure it shows a
        /// message and returns without changing Step, so the user stays on the current page.
        /// </summary>
        private void Nextbtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IEnumerable<CListItem> ItemsChecked;
            string ssql1;
            switch (Step)
            {
                case 0://To Item List

                    Step1.Visibility = Visibility.Hidden;
                    Step2.Visibility = Visibility.Visible;
                    if (ListCategory.Items.Count > 0)
                    {
                        ListCategory.SelectedItem = ListCategory.Items[0];
                        // UpdateLayout makes the list generate its item containers, so
                        // ContainerFromItem can return the ListBoxItem to focus. The result may
                        // still be null, and that case is checked.
                        ListCategory.UpdateLayout();
                        ListBoxItem LBI = (ListBoxItem)ListCategory.ItemContainerGenerator.ContainerFromItem(ListCategory.SelectedItem);
                        if (LBI != null)
                            LBI.Focus();
                    }
                    // Enabled here because from Step 1 onward there is a stage to go back to.
                    this.Previbtn.IsEnabled = true;
                    Step += 1;

                    
                    break;
                case 1://To Item1 List
                    // The error message reads "at least one category must be selected".
                    ItemsChecked = CategList.Where(p => p.IsChecked);
                    if (ItemsChecked.Count() < 1)
                    {
                        new IdeaMessage().MessageBox("يجب اختيار فئه واحده على الاقل ", IdeaMessage.DialogIcons.error);
                        return;
                    }
                    else
                    {
                        // Builds the ID list with a trailing comma and then trims it. For example,
                        // IDs 3 and 7 give "3,7," and then "3,7". At least one category is checked
                        // at this point, so the Substring length is never negative.
                        categoryIds = "";
                        foreach (CListItem child in ItemsChecked)
                            categoryIds = categoryIds + child.ID.ToString() + ",";
                        categoryIds = categoryIds.Substring(0, categoryIds.Length - 1);
                        storeFilter = "";
                        // IsChecked is a nullable bool, so it is compared with true. An unchecked
                        // or indeterminate state leaves storeFilter empty.
                        if (OneStore.IsChecked == true)
                            storeFilter = " and StoreID = " + Store._ID.ToString();
                        // Selects the distinct names of items in the chosen categories that have
                        // nonzero packs or units. When Datefrom has text, the query keeps only
                        // items never counted or last counted before that date, and the text must
                        // parse with DateTime.Parse.
                        ssql1 = "select distinct Name from work inner join items on work.item_id=items.id " +
                                   "inner join itemswork on itemswork.ItemID = items.ID" +
                                       " where (form_id in ( " + categoryIds + ") ) and not (packs=0 and units=0) " + (Datefrom.Text.Length > 0 ? "And (itemswork.LastCounted Is Null Or itemswork.LastCounted < " + IdeaAdo.FormatFullDate(DateTime.Parse(Datefrom.Text), DatabaseTypesEnum.SqlServer) + ")" : "") + " " + storeFilter + " order by name";

                        // If the connection does not open, the panels and Step stay unchanged.
                        if (bulk.OpenConnection(true))
                        {
                            bulk.Get(ssql1);
                            new IdeaMessage().PleasewaitShow(k =>
                            {
                                #region Result;
                                // The handler rebuilds ItemsList from the first column of the
                                // result, which is the item name. These items have no ID, so
                                // CListItem.ID stays 0.
                                bulk.Results += (s1, e1) =>
                                {
                                    if (e1.Result.IsSuccessful)
                                    {
                                        ItemsList = new ObservableCollection<CListItem>();
                                        foreach (System.Data.DataRow row in e1.Result.Gets[0].Table.Rows)
                                        {
                                            ItemsList.Add(new CListItem
                                            {
                                                Name = row[0].ToString()
                                            });
                                        }
                                    }
                                };
                                #endregion
                                bulk.Execute();
                            }, k => { });

                            // After the query, the item panel is shown and bound to ItemsList.
                            Step2.Visibility = Visibility.Hidden;
                            Step3.Visibility = Visibility.Visible;
                            Listitem.ItemsSource = ItemsList;

                            if (Listitem.Items.Count > 0)
                            {
                                Listitem.SelectedItem = Listitem.Items[0];
                                Listitem.UpdateLayout();
                                ListBoxItem LBI = (ListBoxItem)Listitem.ItemContainerGenerator.ContainerFromItem(Listitem.SelectedItem);
                                LBI.Focus();
                            }
                            Step += 1;
                        }
                        break;
                    }


                case 2://To Item End List
                    // A SelectedIndex of -1 means no start item is chosen. The message reads
                    // "please choose the item the count will start with".
                    if (Listitem.SelectedIndex == -1)
                    {
                        new IdeaMessage().MessageBox("يرجا اختيار الصنف الذي ستبداء به الجرد ", IdeaMessage.DialogIcons.error);
                        return;
                    }
                    else
                    {
                        Step3.Visibility = Visibility.Hidden;
                        Step4.Visibility = Visibility.Visible;
                        // The end-item list reuses the same ItemsList as the start-item list.
                        Listitem2.ItemsSource = ItemsList;
                        if (Listitem2.Items.Count > 0)
                        {
                            Listitem2.SelectedItem = Listitem2.Items[0];
                            Listitem2.UpdateLayout();
                            ListBoxItem LBI = (ListBoxItem)Listitem2.ItemContainerGenerator.ContainerFromItem(Listitem2.SelectedItem);
                            LBI.Focus();
                        }
                        Step += 1;

                    }
                    break;

                case 3://To Result
                    // The message reads "please choose the item the count will end with".
                    if (Listitem2.SelectedIndex == -1)
                    {
                        new IdeaMessage().MessageBox("يرجا اختيار الصنف الذي ستنهي به الجرد ", IdeaMessage.DialogIcons.error);
                        return;
                    }
                    // Returns one row per item and store. Packs and Units are summed over the
                    // other columns, and null ID3 or ID5 become 0. The name range is inclusive and
                    // compared as SQL strings, with single quotes doubled. For example, start
                    // "Apple" and end "Milk" include "Bread" but not "Oil". If the end sorts
                    // before the start, the result is empty. The category, stock, date and store
                    // filters match step 1.
                    var ssql = "select distinct items.id, Items.Name, " +
                                      "SalesPrice, sum(Packs), sum(Units), Tax, Trade_Discount, ExtraDiscount, " +
                                      "Parts, Expiry, BarCode, StoreID" +
                                  ", Stores.Name, itemswork.LastCounted, Isnull(ID3, 0), Isnull(ID5, 0) from Stores Inner Join " +
                                  "([work] inner join items on [work].item_id=items.id " +
                                  "inner join itemswork on itemswork.ItemID = items.ID) " +
                                 "On Stores.ID = [Work].StoreID" +
                                      " where (form_id  in ( " + categoryIds + ")) and Items.Name >= '" + (Listitem.SelectedValue as CListItem).Name.Replace("'", "''") + "' " +
                                      "and Items.Name <= '" + (Listitem2.SelectedValue as CListItem).Name.Replace("'", "''") + "' and not (Packs = 0 and Units = 0) " + 
                                      (Datefrom.Text.Length > 0 ? "And (itemswork.LastCounted Is Null Or itemswork.LastCounted < " + IdeaAdo.FormatFullDate(DateTime.Parse(Datefrom.Text), DatabaseTypesEnum.SqlServer) + ")" : "") + " " + storeFilter +
                                     @" Group by items.id, Items.Name, SalesPrice, Tax, Trade_Discount, ExtraDiscount, Parts, Expiry, 
BarCode, StoreID, Stores.Name, itemswork.LastCounted, ID3, ID5 order by Items.Name";
                    if (bulk.OpenConnection(true))
                    {
                        bulk.Get(ssql);
                        new IdeaMessage().PleasewaitShow(k =>
                        {
                            #region Results
                            bulk.Results += (s1, e1) =>
                            {
                                if (e1.Result.IsSuccessful)
                                {
                                    // The table is handled through the dispatcher, so
                                    // StockCountResult is created on the UI thread. The wizard
                                    // closes after Fill.
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        var countStockResult = new StockCountResult();
                                        countStockResult.Fill(e1.Result.Gets[0].Table);

                                        this.Close();
                                    }));

                                }
                            };
                            #endregion
                            bulk.Execute();
                        }, k => { });
                    }
                    break;


            }
        }

        #endregion
    }

    /// <summary>
    /// Row model for the category and item lists. Name and IsChecked raise PropertyChanged so bound
    /// controls refresh, while ID does not raise it. ID is filled only for categories, from the
    /// Categories query.
    /// </summary>
    public class CListItem : INotifyPropertyChanged
    {
        private bool _IsChecked;
        private string _Name;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public System.Windows.Input.ICommand SelectCommand
        {
            get
            {
                return null;
            }
        }

        private System.Windows.Input.ICommand selectCommand;

        /// <summary>
        /// For categories this holds Categories.ID, which is what step 1 joins into categoryIds.
        /// </summary>
        public int ID
        {
            get;
            set;
        }
    }
}
