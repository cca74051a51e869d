/*
 * Shows and edits a product's average cost. On load it reads the stored cost through a bulk SQL
 * batch, falling back to a discounted sales price when none is stored, and looks up the item
 * record. On accept it queues a cost update, a stock record and, if chosen, an update of sales
 * line costs, then commits and runs the batch. On success it refreshes the parent control,
 * replaces the cached item and announces it.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ProductsModifyAverageCost.xaml
    /// </summary>
    public partial class ProductsModifyAverageCost : IdeaWindow
    {
        /// <summary>
        /// Supplies the item ID and receives the new cost; it must be set before the window loads,
        /// since both handlers read its ID field.
        /// </summary>
        public ProductDataControl _parentRef { private get; set; }
        /// <summary>
        /// Item record looked up on load; Accept refuses to save while it is null.
        /// </summary>
        private ItemClass item;
        private IdeaMessage msg = new IdeaMessage();
        public ProductsModifyAverageCost()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection())
            {
                // With no stored average cost the query uses the sales price after both discounts,
                // e.g. price 200 with 10 and 5 percent gives 200*90/100*95/100 = 171.
                bulk.Get("Select DBO.FormatNumber(Isnull(AverageCost, SalesPrice*(100-Trade_discount)/100*(100-ExtraDiscount)/100)) AverageCost From Items Inner Join ItemsWork ON Items.ID=ItemsWork.ItemID " +
                    "Where ItemId=" + _parentRef.IDtxt._Text.ToInt());

                msg.PleasewaitShow(pleaseWait =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            // UI changes are marshalled onto the window's dispatcher.
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                if (e1.Result.Gets[0].HasRecords)
                                {
                                    AverageCost._Text = e1.Result.Gets[0].Table.Rows[0]["AverageCost"].ToString();
                                    // Keeping the loaded value as the default lets Accept detect
                                    // an unchanged cost.
                                    AverageCost._DefaultValueIfNull = e1.Result.Gets[0].Table.Rows[0]["AverageCost"].ToString();
                                }
                                AverageCost.Focus();
                            });
                        }
                    };
                    bulk.Execute();
                });
            }

            // This lookup runs even when the connection fails to open.
            ItemsLoader.TryGetItem(_parentRef.IDtxt._Text, false, out item);
        }


        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            // Text that parses to the same number closes the window without saving.
            if (AverageCost._Text.ToDouble() == AverageCost._DefaultValueIfNull.ToDouble())
            {
                this.Close();
                return;
            }
            int emp;
            // A result of -1 stops the save without a message.
            if ((emp = Functions.GetEmployeeID()) == -1)
                return;
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            if (item == null)
            {
                msg.MessageBox("item load failed");
                return;
            }
            if (bulk.OpenConnection())
            {
                // Invariant culture keeps a dot decimal separator in the SQL text whatever the
                // user's locale.
                string cost = AverageCost._Text.ToDouble().ToString(CultureInfo.InvariantCulture);
                int itemId = _parentRef.IDtxt._Text.ToInt();

                bulk.Exec("Update ItemsWork Set AverageCost=" + cost + " Where ItemId=" + itemId);

                // Receives the same batch object before Commit and Execute run.
                Functions.ItemWork(bulk, Functions.StockInOrOut.In, Settings.DefaultStore, _parentRef.IDtxt._Text.ToInt(), 0, 0, item.SalesPrice, AverageCost._Text.ToDouble(), ItemOperations.itemChangeAverageCost, item.Parts, false, 0, emp);

                if (ApplyOnSales.IsChecked == true)
                {
                    bulk.Exec("Update PosItems Set Cost=" + cost + " Where ItemID=" + itemId);
                }


                msg.PleasewaitShow(pleaseWait =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                // The parent gets the new cost before BuildItem, so the rebuilt
                                // item carries it.
                                _parentRef.AvgCosPriceTxt._Text = AverageCost._Text;

                                var it = _parentRef.BuildItem();
                                ItemsLoader.items[_parentRef.IDtxt._Text.ToInt()] = it;

                                // The serialized item is followed by a fixed separator in the
                                // announcement payload.
                                var itemstring = JsonConvert.SerializeObject(it) + ":=::=:";
                                IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "items" + itemstring, IdeaSettings.CloudUser.Login);

                                this.Close();
                            });
                        }
                    };
                    bulk.Commit();
                    bulk.Execute();
                });
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
