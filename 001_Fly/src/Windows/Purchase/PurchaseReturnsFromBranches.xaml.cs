/*
 * Lists purchase return tickets sent to the current branch that are not yet received and opens a
 * receive dialog for the selected one. The Loaded handler first defines the grid columns, then
 * runs LoadTransfers under a wait message. LoadTransfers queries the tickets and fills the grid on
 * the UI thread once the result arrives. The zero-width columns carry the ticket id, supplier
 * GUID, amounts and other values that Receive_Click reads back from the selected row. The dialog
 * receives them together with this window as its caller.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Windows;

namespace Fly
{
    public partial class PurchaseReturnsFromBranches : IdeaMdiChild
    {
        public PurchaseReturnsFromBranches()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Public and self-contained, so it can be called again to reload the list. Nothing is
        /// shown if the connection does not open.
        /// </summary>
        public void LoadTransfers()
        {
            var bulkSql = new IdeaBulkSql(true);



            if (bulkSql.OpenConnection())
            {

                // Joins Branches on FromBranchID to get the sending branch name. It filters to
                // tickets addressed to the current branch with IsReceived 0 and SalesReturn 2.
                // Only a subset of the selected columns is copied into the grid.
                bulkSql.Get(string.Format("Select BranchesSalesTickets.ID TicketID, " +
                                          "SupplierGUID, "+
                                          "FromBranchID, "+
                                          "BranchName, "+
                                          "ToBranchID, "+
                                          "IsDispatched, "+
                                          "IsReceived, "+
                                          "Taxable, "+
                                          "PricingTypeID, "+
                                          "SalesRepIDW, "+
                                          "MethodOfPaymentID, "+
                                          "InvoiceCode, "+
                                          "InvoiceDate, "+
                                          "ztime, "+
                                          "Discount, "+
                                          "PaidByCustomer, " +
                                          "MachineName, "+
                                          "CustomerType, "+
                                          "SalesReturn, "+
                                          "Collected, "+
                                          "SalesRepID, "+
                                          "xPaid, "+
                                          "DiscountOnItems,"+
                                          "PinNumber, "+
                                          "CustomerID, "+
                                          "xMemo, "+
                                          "StoreId, "+
                                          "zEndTime,"+
                                          "SubTotal, "+
                                          "Total , "+
                                          "VatValue,"+
                                          "BranchesSalesTickets.Guid Guid From Branches Inner Join BranchesSalesTickets On Branches.ID=BranchesSalesTickets.FromBranchID Where ToBranchID={0} AND IsReceived=0 AND SalesReturn=2",Settings.BranchCurrent.ID));
                // Attached before Execute so the result of the single query is handled. A failed
                // result leaves the grid as it was.
                bulkSql.Results += (s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        // The grid is filled through the dispatcher because the result may arrive
                        // off the UI thread.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            var index = 0;
                            DataTable table = e1.Result.Gets[0].Table;

                            // The row count is set first so that each data row can be written at
                            // the same index.
                            ReturnsGrid._Rows = table.Rows.Count;
                            foreach (DataRow row in table.Rows)
                            {
                                ReturnsGrid._SetCellValue(index, "InvoiceCode", row["InvoiceCode"].ToString());
                                ReturnsGrid._SetCellValue(index, "InvoiceDate", row["InvoiceDate"].ToString());
                                // The Customer column shows the name of the branch the return came
                                // from.
                                ReturnsGrid._SetCellValue(index, "Customer", row["BranchName"].ToString());
                                ReturnsGrid._SetCellValue(index, "Total", row["Total"].ToString());
                                ReturnsGrid._SetCellValue(index, "TicketId", row["TicketID"].ToString());
                                ReturnsGrid._SetCellValue(index, "SupplierGUID", row["SupplierGUID"].ToString());
                                ReturnsGrid._SetCellValue(index, "SubTotal", row["SubTotal"].ToString());
                                ReturnsGrid._SetCellValue(index, "Vat", row["VatValue"].ToString());
                                ReturnsGrid._SetCellValue(index, "StoreId", row["StoreId"].ToString());
                                ReturnsGrid._SetCellValue(index, "FromBranchID", row["FromBranchID"].ToString());
                                // The ticket's own Guid is stored under the PuchaseReturnGuid
                                // column name as it is spelled there.
                                ReturnsGrid._SetCellValue(index, "PuchaseReturnGuid", row["Guid"].ToString());
                                index++;
                            }

                            // The first row is selected so that Receive_Click has a row to read
                            // after loading.
                            ReturnsGrid._SelectedRow = 0;
                        }));
                    }
                };


                bulkSql.Execute();


            }
        }

        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            ReturnsGrid._AddColumn("invoiceCode", "InvoiceCode", 120);
            ReturnsGrid._AddColumn("invoiceDate", "InvoiceDate", 100, ColumnDataTypesEnum.simpleDate, TextAlignment.Center);
            ReturnsGrid._AddColumn("customer", "Customer", 250);
            ReturnsGrid._AddColumn("total", "Total", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            // Columns with width 0 carry values for Receive_Click rather than for display.
            ReturnsGrid._AddColumn("ticketId", "TicketId", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("supplierGUID", "SupplierGUID", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            ReturnsGrid._AddColumn("subTotal", "SubTotal", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("vat", "Vat", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("storeId", "StoreId", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("fromBranchID", "FromBranchID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            ReturnsGrid._AddColumn("puchaseReturnGuid", "PuchaseReturnGuid", 0, ColumnDataTypesEnum.String);


            // Loading runs inside the wait message so the user sees progress while the query runs.
            new IdeaMessage().PleasewaitShow(m => LoadTransfers());

        }

        private void Receive_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the list is empty.
            if (ReturnsGrid._Rows == 0)
                return;

            new PurchaseReturnsFromBranchesReceive
            {
                // The text cells are converted back to typed values, and the invoice date is
                // parsed with DateTime.Parse under the current culture. The dialog is modal and
                // owned by the main window.
                _ticketId = ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "TicketId").ToInt(),
                _supplierGuid = ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "SupplierGUID"),
                _invoiceRef = ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "InvoiceCode"),
                _invoiceDate = DateTime.Parse(ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "InvoiceDate")),
                _subTotal = ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "SubTotal").ToDouble(),
                _vat = ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "Vat").ToDouble(),
                _total = ReturnsGrid._GetCellValue(ReturnsGrid._SelectedRow, "Total").ToDouble(),
                Owner = Application.Current.MainWindow,
                CallerWindow = this
            }.ShowDialog();
        }

        /// <summary>
        /// Closes without any check, since this window holds no unsaved input.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
