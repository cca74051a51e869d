/*
 * Shows the call-center order board in an MDI child window: it loads pending tickets through a
 * bulk SQL cache loader, fills a grid with one row per ticket and refreshes the order ages every
 * two minutes. Typing anywhere in the window builds a customer-name search string that filters the
 * grid live. Buttons open dialogs to create or edit orders and customers, cancel a ticket in the
 * database, notify the delivery branch through an announcement, and open a report over all
 * tickets. Edit, cancel and notify all act on the grid's selected row, and its hidden columns hold
 * the raw status and full timestamps those actions and the timer read back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Privemex.Framework;
using System.Linq;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fly.CallCenter;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CallCenterOfficer.xaml
    /// </summary>
    public partial class CallCenterOfficer : IdeaMdiChild
    {
        /// <summary>
        /// Integer codes stored in the OrderStatus column: newOrder is 0 and the next six names
        /// count up to branchRefusedOrder = 6, then returned jumps to 9. The member names double as
        /// translation keys for the status column.
        /// </summary>
        enum OrderStatusEnum
        {
            newOrder,
            branchReceivedOrder,
            preparingOrder,
            delivering,
            orderDelivered,
            orderCancelled,
            branchRefusedOrder,
            returned = 9
        }

        /// <summary>
        /// Shared helper for message boxes, confirmations and the please-wait overlay used by the
        /// load and cancel flows.
        /// </summary>
        readonly IdeaMessage msg = new();

        /// <summary>
        /// Holds the most recent table returned by the pending-orders loader.
        /// </summary>
        DataTable _loadedOrders;

        // Constructor
        public CallCenterOfficer()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("callCenterSystem"); // NewOrder and the cache loaders refresh this window, finding it by this title

            PreviewTextInput += CallCenterOfficer_PreviewTextInput;
            PreviewKeyDown += CallCenterOfficer_PreviewKeyDown;

            // Setup Datagrid
            OrdersGrid.MinRowHeight = 50;
            OrdersGrid._AddColumn("customerName", "CustomerName", 240, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("orderNumber", "OrderNumber", 90, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("orderType", "OrderType", 100, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // Width-0 column holding the raw status number; the timer, edit and cancel code test
            // this instead of the translated text.
            OrdersGrid._AddColumn("", "OrderStatusInt", 0, ColumnDataTypesEnum.longInt, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("orderStatus", "OrderStatus", 140, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("amount", "Amount", 100, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("startDate", "StartDate", 110, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("startTime", "StartTime", 80, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // Hidden full start timestamp, parsed back by the age timer to recompute OrderAge.
            OrdersGrid._AddColumn("", "StartTimeFull", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // Hidden end timestamp, left empty while the order is still open so the timer measures
            // age up to the current time.
            OrdersGrid._AddColumn("", "EndTimeFull", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("orderAge", "OrderAge", 90, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("officer", "Officer", 120, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("branch", "Branch", 120, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("deliveryBoy", "DeliveryBoy", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("memo", "Memo", 300, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            OrdersGrid._AddColumn("refuseReason", "RefuseReason", 200, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
        }

        #region Search
        private void CallCenterOfficer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete clears the whole search string; Backspace drops its last character. Both
            // re-run the search.
            switch (e.Key)
            {
                case Key.Delete:
                    searchLabel._Text = "";
                    searchDataGrid("CustomerName");
                    break;
                case Key.Back:
                    if (searchLabel._Text.Length > 0)
                    {
                        searchLabel._Text = searchLabel._Text.Substring(0, searchLabel._Text.Length - 1);
                    }
                    searchDataGrid("CustomerName");
                    break;
            }
        }

        private void CallCenterOfficer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Backspace can also arrive as "\b" text; skipping it stops it being appended, since
            // PreviewKeyDown already trims the string for that key.
            if (e.Text != "\b")
            {
                searchLabel._Text += e.Text;
                searchDataGrid("CustomerName");
            }
        }


        // Search on DataGrid
        private void searchDataGrid(string ColumnName)
        {
            // Focus moves to the grid so typed characters keep reaching this window's preview
            // handlers.
            OrdersGrid.Focus();
            try
            {
                // Searches the CustomerName column for the label's text; both out results are
                // discarded.
                OrdersGrid._SearchGrid("CustomerName", searchLabel, out _, out _);
            }
            catch (Exception ex)
            {
                // On a failed search the last typed character is removed, so the label reverts to
                // the last text that searched without error.
                searchLabel._Text = searchLabel._Text.Substring(0, searchLabel._Text.Length - 1);
                MessageBox.Show("Error in IdeaBrowser.searchDatagrid: \n" + ex.Message);
            }
        }
        #endregion

        // Inject data in grid
        internal void PoppulateGrid(DataTable dt)
        {
            // Grid row index, kept in step with the DataTable row order.
            int ix = 0;
            // Sizing the grid first makes row indexes 0 to Count-1 valid for the _SetCellValue
            // calls below.
            OrdersGrid._Rows = dt.Rows.Count;

            // Set all cells values
            foreach (DataRow dr in dt.Rows)
            {
                DateTime dateTimeStart = DateTime.Parse(dr["DateStarted"].ToString());
                // An empty DateEnded means the order is still open, so its age runs to now.
                DateTime dateTimeEnd = dr["DateEnded"].ToString().Length == 0 ? DateTime.Now : DateTime.Parse(dr["DateEnded"].ToString());
                // The first configured branch is the fallback name when DeliveryBranchID matches
                // no branch.
                string delBranch = Settings.Branches.FirstOrDefault().BranchName;
                var query = Settings.Branches.Where(o => o.ID.Equals(dr["DeliveryBranchID"].ToInt()));
                if (query.Any()) { delBranch = query.FirstOrDefault().BranchName; }

                string operatorName = "";
                // The officer name starts as the user who last edited the ticket; a nonzero
                // OfficerID found in the employee table overrides it.
                if (Users.TryGetUser(dr["TicketLastEditUserID"].ToInt(), out var usr))
                {
                    operatorName = usr.Name;
                }
                if (dr["OfficerID"].ToInt() != 0)
                {
                    var foundRows = ItemsLoader.EmpData.Select($"ID={dr["OfficerID"]}");
                    if (foundRows.Length > 0) { operatorName = foundRows[0]["Name"].ToString(); }
                }

                // A parent customer is appended after " - ", giving "Name - ParentName"; without
                // one only the name shows.
                OrdersGrid._SetCellValue(ix, "CustomerName", dr["CustomerName"] + (dr["ParentCustomerName"].ToString().Length > 0 ? " - " + dr["ParentCustomerName"] : ""));
                OrdersGrid._SetCellValue(ix, "OrderNumber", dr["OrderNumber"].ToString());
                OrdersGrid._SetCellValue(ix, "OrderType", dr["CustomerCollectFromBranch"].ToBool() ? TranslateExtension.Translate("branchCollect") : TranslateExtension.Translate("delivery"));
                OrdersGrid._SetCellValue(ix, "OrderStatusInt", dr["OrderStatus"].ToString());
                // The status code is cast to the enum and its member name is used as the
                // translation key, e.g. 5 becomes "orderCancelled". A code with no member, such as
                // 7, yields "7" as the key. A null translation becomes an empty cell.
                OrdersGrid._SetCellValue(ix, "OrderStatus", TranslateExtension.Translate(((OrderStatusEnum)dr["OrderStatus"].ToInt()).ToString()) ?? "");
                OrdersGrid._SetCellValue(ix, "Amount", dr["Total"].ToString());
                OrdersGrid._SetCellValue(ix, "StartDate", dateTimeStart.ToString("yyyy/MM/dd"));
                OrdersGrid._SetCellValue(ix, "StartTime", dateTimeStart.ToString("HH:mm:ss"));
                OrdersGrid._SetCellValue(ix, "StartTimeFull", dateTimeStart.ToString("yyyy/MM/dd HH:mm:ss"));
                // EndTimeFull is written only for ended orders, which keeps it empty for open ones
                // as the timer expects.
                if (dr["DateEnded"].ToString().Length > 0)
                {
                    OrdersGrid._SetCellValue(ix, "EndTimeFull", dateTimeEnd.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                // Age in whole minutes: started 10:00:00 and still open at 10:47:40 gives 47.67
                // minutes, shown as "48".
                OrdersGrid._SetCellValue(ix, "OrderAge", dateTimeEnd.Subtract(dateTimeStart).TotalMinutes.ToString("0"));
                OrdersGrid._SetCellValue(ix, "Officer", operatorName);
                OrdersGrid._SetCellValue(ix, "Branch", delBranch);
                OrdersGrid._SetCellValue(ix, "Memo", dr["Memo"].ToString());
                OrdersGrid._SetCellValue(ix, "RefuseReason", dr["RefuseReason"].ToString());
                ix++;
            }
            OrdersGrid.Focus();
        }

        private async Task LoadPendingOrdersAsync()
        {
            // Runs the synchronous loader on a thread-pool thread; grid changes inside it go back
            // through the dispatcher.
            await Task.Run(() => LoadPendingOrders());
        }
        private void LoadPendingOrders()
        {
            // The loader only proceeds when the connection opens; otherwise the method does
            // nothing.
            IdeaBulkSql bulk = new(true, false);
            if (bulk.OpenConnection())
            {
                // Queues the "callCenterLoader" cache query on this bulk object, and Execute below
                // runs it.
                CacheHandler.RefreshCache(bulk, new string[] { "callCenterLoader" }, true, true);
                msg.PleasewaitShow(q =>
                {
                    // The Results handler is attached before Execute so it is in place when the
                    // results come back.
                    bulk.Results += (s1, e1) =>
                    {
                        // Results can arrive off the UI thread, so the grid is updated through the
                        // window's Dispatcher.
                        Engines.InvokeIfRequired(Dispatcher, () =>
                                {
                                    searchLabel._Text = "";
                                    // The search text and row filter are cleared so a previous
                                    // search does not hide freshly loaded rows.
                                    OrdersGrid._DataSource.DefaultView.RowFilter = string.Empty;
                                    // The first result set holds the ticket rows the grid is built
                                    // from.
                                    _loadedOrders = e1.Result.Gets[0].Table;
                                    PoppulateGrid(e1.Result.Gets[0].Table);
                                });
                    };
                    bulk.Execute("", "", false, true, false, null, "", 15);
                }, q => { });
            }
        }

        private async void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            // Update datagrid times
            System.Timers.Timer aTimer = new();
            // Every tick recomputes OrderAge for rows that are not delivered or cancelled. An
            // ended row recomputes to the same value because its EndTimeFull is fixed.
            aTimer.Elapsed += async (s1, e1) =>
            {
                // The Elapsed handler runs off the UI thread, so the grid work is marshalled to
                // the Dispatcher.
                await Task.Run(() => Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                // The loop runs over DefaultView, so only rows visible under the
                                // current search filter are updated.
                                for (int i = 0; i < OrdersGrid._DataSource.DefaultView.Count; i++)
                                {
                                    int orderStatus = OrdersGrid._GetCellValue(i, "OrderStatusInt").ToInt();
                                    // Status 4 (delivered) and 5 (cancelled) are skipped; all
                                    // other statuses keep aging.
                                    if (orderStatus is not (int)OrderStatusEnum.orderDelivered and not (int)OrderStatusEnum.orderCancelled)
                                    {
                                        DateTime dateTimeStart = DateTime.Parse(OrdersGrid._GetCellValue(i, "StartTimeFull"));
                                        DateTime dateTimeEnd = OrdersGrid._GetCellValue(i, "EndTimeFull").Length == 0 ? DateTime.Now : DateTime.Parse(OrdersGrid._GetCellValue(i, "EndTimeFull"));
                                        OrdersGrid._SetCellValue(i, "OrderAge", dateTimeEnd.Subtract(dateTimeStart).TotalMinutes.ToString("0"));
                                    }
                                }
                            }));
            };
            // The interval is in milliseconds: 120 * 1000 ticks every two minutes. The first load
            // runs right after the timer starts.
            aTimer.Interval = 120 * 1000;
            aTimer.Start();
            await LoadPendingOrdersAsync();
        }

        #region Buttons
        // Exit button clicked
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // New Order (Customer)

        private void NewOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // -1 from GetEmployeeID is treated as no employee, and no dialog opens.
            int _OfficerID = Functions.GetEmployeeID();
            if (_OfficerID == -1) { return; }

            NewOrder frmNewOrder = new()
            {
                _OfficerID = _OfficerID,
                Owner = Application.Current.MainWindow
            };

            // This handler does not reload the grid after the dialog closes, unlike editing a
            // customer or an order.
            frmNewOrder.ShowDialog();
        }

        // New Customer (Cash)
        private void NewCutomerButton_Click(object sender, RoutedEventArgs e)
        {
            CustomerData frmData = new();
            frmData.ShowDialog();

            // Reloads synchronously on the UI thread once the customer dialog closes.
            LoadPendingOrders();
        }

        // Edit Order
        private void EditOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid has no selected row to read.
            if (OrdersGrid._Rows == 0)
            {
                return;
            }

            // Delivered orders cannot be edited. Every other status, cancelled included, reaches
            // the dialog.
            if (OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "OrderStatusInt").ToInt() == (int)OrderStatusEnum.orderDelivered)
            {
                msg.MessageBox("Order already delivered!", 10);
                return;
            }

            int operatorID = Functions.GetEmployeeID();
            if (operatorID == -1) { return; }

            NewOrder frmNewOrder = new()
            {
                _Id = OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "orderNumber").ToInt(),
                _OfficerID = operatorID,
                Owner = Application.Current.MainWindow
            };
            frmNewOrder.ShowDialog();

            // Reloads after the edit dialog closes so the grid shows the saved ticket.
            LoadPendingOrders();
        }

        // Refresh
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadPendingOrdersAsync();
        }
        #endregion

        #region Form Keydowns
        // Form PreviewKeyDown
        private void IdeaMdiChild_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F6)
            {
                // Marking the key handled keeps F6 from reaching other handlers; the New Customer
                // button's Click event is raised so its handler runs.
                e.Handled = true;
                NewCutomerButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                return;
            }
        }
        #endregion

        // Notify Branch
        private void NotifyBranch_Click(object sender, RoutedEventArgs e)
        {
            // If no orders listed, return
            if (OrdersGrid._Rows == 0) { return; }
            // Find the branch
            var br = Settings.Branches.Where(o => o.BranchName.Equals(OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "Branch"))).FirstOrDefault();
            // The branch is matched by the display name in the row's Branch cell; if no name
            // matches, no announcement is sent.
            if (br == null) { return; }

            // Notify the branch of the order
            IdeaSettings.Connection.Announce(Privemex.Framework.AnnouncementsEnum.CallCenter, "callc|" + OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "OrderNumber") + "|" + OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "CustomerName"),
                br.LoginName);
        }

        // Callcenter report
        private void CallcenterReport_Click(object sender, RoutedEventArgs e)
        {
            // Maps sales-channel IDs to names for ShowReport alongside the query. A repeated ID
            // makes Dictionary.Add throw.
            Dictionary<int, string> salesChannels = new();
            foreach (DataRow dr in Settings.SalesChannels.Rows)
            {
                salesChannels.Add(dr["id"].ToInt(), dr["name"].ToString());
            }
            // The 19 header keys match the 19 selected columns one for one and in the same order,
            // so adding a column needs a header at the same position.
            List<string> headers = new() { "orderNumber", "customerName", "branch", "orderType", "orderStatus", "officer",
            "*subTotal","*discount","*deliveryCharge", "*total", "startDate", "startTime","endTime", "refuseReason",
            "salesID", "returned", "returnEmployee", "orderChannel", "memo"
            };
            IdeaReport rpt = new();
            // Inner joins keep only tickets with a matching customer and delivery branch. The
            // right joins keep those tickets even with no officer, return employee or parent
            // customer. Status 5 and any code not listed fall to 'Order Canceled', and the newest
            // ticket comes first.
            rpt.ShowReport(headers,
                "Select CallCenterTickets.Id OrderNumber, " +
                "Case When ParentCustomer.Name Is NULL Then Customers.Name ELSE Customers.Name + ' - ' + ParentCustomer.Name END CustomerName, " +
                "Branches.BranchName DeliveryBranch, " +
                "Case When CustomerCollectFromBranch=1 Then '" + TranslateExtension.Translate("branchCollect") + "' ELSE '" + TranslateExtension.Translate("delivery") + "' END, " +
                "CASE WHEN OrderStatus=0 THEN 'New Order' " +
                "WHEN OrderStatus=1 THEN 'Branch Received Order' " +
                "WHEN OrderStatus=2 THEN 'Preparing Order' " +
                "WHEN OrderStatus=3 THEN 'Delivering Order' " +
                "WHEN OrderStatus=4 THEN 'Delivered' " +
                "WHEN OrderStatus=6 THEN 'BranchRefusedOrder' " +
                "WHEN OrderStatus=9 THEN 'Returned' " +
                "ELSE 'Order Canceled' " +
                "END, " +
                "EmployeeOfficer.Name callCenterOficer, " +
                "SubTotal, " +
                "CallCenterTickets.DiscountPercent Discount, " +
                "DeliveryCharges, " +
                "Total, " +
                $"{IdeaAdo.FormatSelectDateTime("DateStarted", DateTimeFormatEnum.yyyy_mm_dd)}, " +
                $"{IdeaAdo.FormatSelectDateTime("DateStarted", DateTimeFormatEnum.HH_MM)}, " +
                $"{IdeaAdo.FormatSelectDateTime("DateEnded", DateTimeFormatEnum.HH_MM)}, " +
                "RefuseReason, SalesID, Case When Returned=1 Then 'Yes' Else '' End, ReturnEmployee.Name, ChannelID, Memo " +
                "From " +
                "Customers ParentCustomer " +
                "Right JOIN (Employees ReturnEmployee RIGHT JOIN (Employees EmployeeOfficer RIGHT JOIN (Branches INNER JOIN (Customers Inner Join CallCenterTickets On Customers.Id = CallCenterTickets.CustomerID) " +
                "ON Branches.ID=CallCenterTickets.DeliveryBranchID) ON EmployeeOfficer.ID=CallCenterTickets.OfficerID) ON ReturnEmployee.ID=CallCenterTickets.ReturnEmployeeID) " +
                "On ParentCustomer.ID=ParentCustomerID " +
                "Order By CallCenterTickets.Id DESC",
                "callcenterReport", "", true, 17, salesChannels);
        }

        private void CancelOrder_Click(object sender, RoutedEventArgs e)
        {
            // Same guards as editing: a row must exist and delivered orders are refused before any
            // employee or confirmation prompt.
            if (OrdersGrid._Rows == 0) { return; }

            if (OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "OrderStatusInt").ToInt() == (int)OrderStatusEnum.orderDelivered)
            {
                msg.MessageBox("Order already delivered!", 10);
                return;
            }

            int operatorID = Functions.GetEmployeeID();
            if (operatorID == -1) { return; }

            if (!msg.Confirm(TranslateExtension.Translate("cancelConfirm"))) { return; }

            IdeaBulkSql bulk = new(true, false, true);
            if (bulk.OpenConnection())
            {
                // Records the current user as last editor, the chosen employee as officer, status
                // 5, and a fixed refuse reason. The ticket ID comes from the selected row as an
                // integer.
                bulk.Exec($"Update CallCenterTickets Set TicketLastEditUserID={Users.CurrentUser.Id}, OfficerID={operatorID}, OrderStatus={(int)OrderStatusEnum.orderCancelled}, RefuseReason='canceledByUser' Where ID={OrdersGrid._GetCellValue(OrdersGrid._SelectedRow, "orderNumber").ToInt()}");
                // The update is committed before the cache refresh is queued, so the refresh reads
                // the cancelled state.
                bulk.Commit();

                CacheHandler.RefreshCache(bulk, new string[] { "callCenterLoader" }, false, true);

                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        // On success only the selected row's two status cells are changed to
                        // cancelled; the grid is not reloaded.
                        if (e1.Result.IsSuccessful)
                        {
                            OrdersGrid._SetCellValue(OrdersGrid._SelectedRow, "OrderStatusInt", ((int)OrderStatusEnum.orderCancelled).ToString());
                            OrdersGrid._SetCellValue(OrdersGrid._SelectedRow, "OrderStatus", TranslateExtension.Translate(OrderStatusEnum.orderCancelled.ToString()));
                        }
                    };
                    bulk.Execute("", "callCenterLoader");
                });
            }
        }
    }
}
