using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;
using System.Windows.Threading;

namespace Fly
{
    public partial class CafeFlyPOSMenu : IdeaWindow
    {
        internal CafeFlyPOS _ref { get; set; }

        public CafeFlyPOSMenu()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_ref != null)
                _ref.Close();
            this.Close();
        }

        private void TakeAway_Click(object sender, RoutedEventArgs e)
        {
            _ref._CustomerType = CustomerType.Cash;
            _ref._LoadMenu(Settings.TakeawayMenuID);
            _ref.TableID.Visibility = Visibility.Collapsed;
            _ref.SelectTableButton.Visibility = Visibility.Collapsed;
            _ref._ServiceChargePercent = 0;
            this.Close();
        }

        private void Delivery_Click(object sender, RoutedEventArgs e)
        {
            _ref.CustomerGrid.Visibility = Visibility.Visible;
            _ref._CustomerType = CustomerType.HomeDelivery;
            _ref._LoadMenu(Settings.DeliveryMenuID);
            _ref.TableID.Visibility = Visibility.Collapsed;
            _ref.SelectTableButton.Visibility = Visibility.Collapsed;
            _ref._ServiceChargePercent = 0;
            new CustomerFindByTel() { _ref = _ref }.ShowDialog();
            this.Close();
        }

        private void DineIn_Click(object sender, RoutedEventArgs e)
        {
            _ref._CustomerType = CustomerType.DineIn;
            _ref._LoadMenu(Settings.DineinMenuID);
            _ref.TableID.Visibility = Visibility.Visible;
            _ref.SelectTableButton.Visibility = Visibility.Visible;
            _ref._ServiceChargePercent = 25;
            this.Close();
            new TableSelect(TableSelect.TablesSelectorEnum.free) { _ref = _ref }.ShowDialog();
        }

        private void OpenTable_Click(object sender, RoutedEventArgs e)
        {
            _ref._CustomerType = CustomerType.DineIn;
            _ref._LoadMenu(Settings.DineinMenuID);
            _ref.TableID.Visibility = Visibility.Visible;
            _ref.SelectTableButton.Visibility = Visibility.Visible;
            _ref._ServiceChargePercent = 25;
            this.Close();
            new TableSelect(TableSelect.TablesSelectorEnum.occupied) { _ref = _ref }.ShowDialog();
        }

        private void PrintCheck_Click(object sender, RoutedEventArgs e)
        {
            IdeaMessage msg = new IdeaMessage();
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);

            if (bulk.OpenConnection())
            {
                bulk.Get($"SELECT ID, TableID, Total FROM PosTickets WHERE Collected=0 AND CustomerType={(int)CustomerType.DineIn}");

                var lastErrorMessage = "";
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += ((s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful == false)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }

                        Engines.InvokeIfRequired(Dispatcher, () => {
                            int id;
                            string pleaseWaitMessage;
                            if (msg.Selector(e1.Result.Gets[0].Table, "selectTable", new List<string>() { "tableID", "Total", "ID" },
                                    new List<TextAlignment> { TextAlignment.Left, TextAlignment.Center, TextAlignment.Center },
                                    2, 0, out id, out pleaseWaitMessage, "TableID") == true)
                            {
                                Printing.SalesReceipt(id, Settings.SalesReceiptTemplate);
                            }
                        });
                    });
                    bulk.Execute();
                },
                q =>
                {
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                });
            }
        }

        private void CollectDineIn_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
