/*
 * Shows a menu of point-of-sale actions, and most of its handlers close the menu before opening
 * something else. Saved sales tickets open as a modal dialog owned by the main window. Close
 * cashier adds at most one canvas child with a given title, reusing one that is already loaded.
 * Pending call-center orders are read from the database and offered in a selector, and the chosen
 * order opens on the main canvas.
 */
using Privemex.Framework;
using System.Data;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosOptions.xaml
    /// </summary>
    public partial class PosOptions : IdeaWindow
    {
        public PosOptions()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SavedSalesTickets_Click(object sender, RoutedEventArgs e)
        {
            // The menu is closed first because ShowDialog below blocks until the saved-tickets
            // dialog is dismissed.
            this.Close();

            Window x = new POSSaveEnd
            {
                Owner = Application.Current.MainWindow
            };
            x.ShowDialog();
        }

        private void CloseCashierButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The cast assumes the application's main window is the MainWindow type, since its
            // canvas and child lookup are used next.
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            var closeCashier = new CloseCashier();
            // The new instance is built only to read its Title; loaded children are matched by
            // that title, so a second click brings the existing one forward instead of adding a
            // duplicate.
            var loadedChilds = mainWindow.GetLoadedChilds(closeCashier.Title);
            if (loadedChilds.Count == 0)
            {
                mainWindow._MainCanvas.Children.Add(closeCashier);
            }
            else
            {
                loadedChilds[0].BringToFront(false);
            }
        }

        private void OpenCashDrawerButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
        }

        private void PendingCallcenterOrdersButton_Click(object sender, RoutedEventArgs e)
        {
            var lastErrorMessage = "";
            var m = new IdeaMessage();
            DataTable Dt = null;
            var bulk = new IdeaBulkSql(true, true);

            if (bulk.OpenConnection(false))
            {
                // Lists the current branch's call-center tickets whose status is 0, 1, 2 or 6,
                // with the customer name, newest ticket first.
                bulk.Get(string.Format("SELECT CallCenterTickets.ID ID, Name, Total FROM Customers INNER JOIN CallCenterTickets ON customers.Id=CallCenterTickets.CustomerID WHERE DeliveryBranchID={0} AND OrderStatus IN (0, 1, 2, 6) Order By CallCenterTickets.ID DESC",
                    Settings.BranchCurrent.ID), "", null, "", true);

                lastErrorMessage = "";

                // The first callback wires the result handler and runs the query; the second shows
                // any error text the handler captured.
                m.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful == false)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        else
                        {
                            // Dt is set only when at least one row came back, so an empty result
                            // is treated the same as a failed query.
                            if (e1.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                Dt = e1.Result.Gets[0].Table;
                            }
                        }
                    };
                    bulk.Execute("", "", false, true, false, null, "", 0);
                }, (q) =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                });
            }

            // Dt is still null if the connection did not open, the query failed, or no orders were
            // found; all three cases show the same no-records message.
            if (Dt == null)
            {
                IdeaMessage m1 = new IdeaMessage();
                m1.MessageBox("noRecords".Translate(), 10);
                return;
            }

            if (Dt != null)
            {
                // The selector shows the ID, Name and Total columns; only when it returns true is
                // id the chosen order's ID, which is passed to the notify window added to the main
                // canvas.
                if (m.Selector(Dt, "selectOrder", new System.Collections.Generic.List<string> { "ID", "Name", "Total" }, new System.Collections.Generic.List<TextAlignment> { TextAlignment.Center, TextAlignment.Left, TextAlignment.Center }, 0, 1, out int id, out _, "NAME"))
                {
                    this.Close();
                    var win = new CallCenterOrderNotify { _CallCenterOrderID = id };
                    (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(win);
                }
            }
        }
    }
}
