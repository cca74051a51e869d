/*
 * Lists sales-return tickets sent from other branches to the current branch that are not yet
 * received, and opens a receive dialog for the one the user picks. When the window loads, the grid
 * columns are defined first and then LoadTransfers runs the query. The results event fills the
 * grid on the window's dispatcher. ReceiveButton_Click reads the selected row back out of the
 * grid, including zero-width columns that only carry data, and hands those values to a
 * PurchasesTransfersReceive dialog.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;


namespace Fly
{
    public partial class PurchasesTransfersFromWholesales : IdeaMdiChild
    {

        /// <summary>
        /// Message helper used to show the please-wait display while the query runs.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        public PurchasesTransfersFromWholesales()
        {
            InitializeComponent();
        }
        public void LoadTransfers()
        {
            // If the connection cannot be opened, the method does nothing and the grid keeps its
            // current rows.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, false, "", null);
            if (bulk.OpenConnection(false))
            {
                // The join on FromBranchID means BranchName and GUID describe the sending branch.
                // Rows are kept only if ToBranchID is the current branch, IsReceived=0 and
                // SalesReturn=1. Of the selected columns, only those copied into the grid below
                // are used.
                bulk.Get(string.Format(@"Select BranchesSalesTickets.ID TicketID, Branches.GUID BranchGUID, FromBranchID, BranchName, ToBranchID, IsDispatched, IsReceived, Taxable, PricingTypeID, SalesRepIDW, MethodOfPaymentID, InvoiceCode, InvoiceDate, ztime, Discount, PaidByCustomer, MachineName, CustomerType, SalesReturn, Collected, SalesRepID, xPaid, DiscountOnItems, PinNumber, CustomerID, xMemo, StoreId, zEndTime, SubTotal, Total , VatValue From Branches Inner Join BranchesSalesTickets On Branches.ID=BranchesSalesTickets.FromBranchID Where ToBranchID={0} AND IsReceived=0 AND SalesReturn=1", Settings.BranchCurrent.ID));

                msg.PleasewaitShow(q =>
                {
                    // The handler is attached before bulk.Execute() so the results are caught. If
                    // the result is unsuccessful, the grid is left unchanged.
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            // Grid updates are queued onto the window's dispatcher, so they run on
                            // the thread that owns the WPF controls.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                int i = 0;
                                var table = e1.Result.Gets[0].Table;
                                // The row count is set before filling cells by index. For example,
                                // 3 rows gives indices 0 to 2. With zero rows the loop is skipped
                                // and the grid becomes empty.
                                this.PurchasesGrid._Rows = table.Rows.Count;
                                foreach (DataRow dr in table.Rows)
                                {
                                    this.PurchasesGrid._SetCellValue(i, "InvoiceCode", dr["InvoiceCode"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "InvoiceDate", dr["InvoiceDate"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "Supplier", dr["BranchName"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "Total", dr["Total"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "TicketId", dr["TicketID"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "BranchGUID", dr["BranchGUID"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "SubTotal", dr["SubTotal"].ToString());
                                    this.PurchasesGrid._SetCellValue(i, "Vat", dr["VatValue"].ToString());

                                    i += 1;
                                }
                                // Selects the first row so the Receive button has a default
                                // target.
                                PurchasesGrid._SelectedRow = 0;
                            }));
                        }
                    };

                    bulk.Execute();
                }, w =>
                {

                });

                PurchasesGrid.Focus();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Column names here are the keys that _SetCellValue and _GetCellValue use.
            this.PurchasesGrid._AddColumn("invoiceCode", "InvoiceCode", 120, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.PurchasesGrid._AddColumn("invoiceDate", "InvoiceDate", 100, ColumnDataTypesEnum.simpleDate, TextAlignment.Center);
            this.PurchasesGrid._AddColumn("supplier", "Supplier", 250, ColumnDataTypesEnum.String, TextAlignment.Left);
            this.PurchasesGrid._AddColumn("total", "Total", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            // Width-0 columns hold the ticket id, branch GUID, subtotal and VAT. These values are
            // read back when receiving.
            this.PurchasesGrid._AddColumn("ticketId", "TicketId", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            this.PurchasesGrid._AddColumn("branchGUID", "BranchGUID", 0, ColumnDataTypesEnum.String, TextAlignment.Center);
            this.PurchasesGrid._AddColumn("subTotal", "SubTotal", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
            this.PurchasesGrid._AddColumn("vat", "Vat", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);

            // Loading happens after the columns exist, because cells are addressed by column name.
            LoadTransfers();

        }

        private void ReceiveButton_Click(object sender, RoutedEventArgs e)
        {

            // With an empty grid there is no selected row to read, so nothing happens.
            if (PurchasesGrid._Rows == 0) return;


            PurchasesTransfersReceive purchasesTransferssReceive = new PurchasesTransfersReceive();
            purchasesTransferssReceive._ticketId = PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "TicketId").ToInt();
            purchasesTransferssReceive._supplierGuid = PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "BranchGUID");
            purchasesTransferssReceive._invoiceRef = PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "InvoiceCode");
            // DateTime.Parse throws if the InvoiceDate cell text is not a parseable date.
            purchasesTransferssReceive._invoiceDate = DateTime.Parse(PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "InvoiceDate"));
            purchasesTransferssReceive._subTotal = PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "SubTotal").ToDouble();
            purchasesTransferssReceive._vat = PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "Vat").ToDouble();
            purchasesTransferssReceive._total = PurchasesGrid._GetCellValue(PurchasesGrid._SelectedRow, "Total").ToDouble();
            purchasesTransferssReceive.Owner = Application.Current.MainWindow;
            purchasesTransferssReceive.CallerWindow = this;
            // ShowDialog blocks until the receive dialog closes.
            purchasesTransferssReceive.ShowDialog();
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {

            // Re-runs the query, which replaces the row count and every cell with fresh results.
            LoadTransfers();
        }
    }
}
