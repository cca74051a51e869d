/*
 * Builds a settlement for one supplier: the user picks purchase invoices in InvoGrid, records
 * payments in TransGrid, and the form stores both as a PurchaseMotalabt record with linked
 * invoices and PurchaseMotalabtPayment rows. LoadVendor fills InvoGrid for a new settlement, and
 * Load reopens a saved one by ID. Every checkbox, amount, payment or discount change then runs
 * Calc to refresh the totals. Button_Draft stores the record without moving money; Button_Save
 * checks balances, marks invoices settled and debits supplier credit, cash accounts or checks by
 * payment type, and DeletePayment_Click reverses one saved payment. Loadedid, MotalabatName,
 * IsCompleted and gridLoaded are shared by these handlers and decide whether they insert or
 * update.
 */
using System;
using System.Data;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Privemex.Framework;

namespace Fly
{
    public partial class PurchaseSettlement : IdeaMdiChild
    {
        /// <summary>
        /// Gates the RowChanged-driven Calc. Load and LoadVendor set it to false before binding
        /// tables and back to true afterwards, so setting cells during a load does not recalculate
        /// row by row.
        /// </summary>
        bool gridLoaded = false;
        /// <summary>
        /// ID of the PurchaseMotalabt row being edited; 0 means a new settlement. Draft and Save
        /// insert when it is 0 and update otherwise, and Button_Click_4 only touches the database
        /// when it is non-zero.
        /// </summary>
        int Loadedid = 0;


        /// <summary>
        /// Supplier Credit as read when the supplier was loaded; ApplyBalance_Click and the save
        /// checks read the Balance text box instead.
        /// </summary>
        double supplierCredit = 0;
        /// <summary>
        /// Mirrors isComleted of a loaded settlement. While true, Load hides the editing buttons
        /// and Draft/Save only close the form; Button_Edit clears it.
        /// </summary>
        bool IsCompleted = false;
        public PurchaseSettlement()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("purchaseSettlement"); // SupplierOptions and MotalabatBrowser look for an open settlement by this title
            // Width-0 columns hold keys and flags the code reads by field name: ID for invoice
            // updates, MotalabtID for the link, SalesReturn for OpenInvo_Click.
            InvoGrid._AddColumn("MotalabtID", "MotalabtID", 0, ColumnDataTypesEnum.intNumber,TextAlignment.Center, false, false, null);
            InvoGrid._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null);
            InvoGrid._AddColumn("invoiceCode", "inv_code", 100, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            InvoGrid._AddColumn("Date", "inv_date", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center, false, false);
            InvoGrid._AddColumn("Value", "total", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            // Calc totals this AmountAdjustment field rather than total, and ModifyAmount_Click
            // edits it, so the payable amount per invoice can differ from the invoice value.
            InvoGrid._AddColumn("Amount", "AmountAdjustment", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            InvoGrid._AddColumn("SalesReturn", "SalesReturn", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);

            if (load)
            {
                InvoGrid._AddCheckBoxColumn(TranslateExtension.Translate("Pay"), "Pay", 0, false, true);
            }
            else
            {
                InvoGrid._AddCheckBoxColumn(TranslateExtension.Translate("Pay"), "Pay", 40, true, false);

            }
            InvoGrid._AddColumn("memo", "xMemo", 80, ColumnDataTypesEnum.String, TextAlignment.Left, false, false);

            // Field order matters because ApplyBalance_Click adds rows positionally: type, cID,
            // AccountID, Account, Date, Value. The type codes follow the switches below: 0 is
            // supplier credit, 1 and 3 are cash accounts via Functions.UpdateCash, and 2 is a
            // check.
            TransGrid._AddColumn("type", "type", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false);
            TransGrid._AddColumn("cID", "cID", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            TransGrid._AddColumn("AccountID", "AccountID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false);
            TransGrid._AddColumn("Account", "Account", 280, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            TransGrid._AddColumn("Date", "Date", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center, false, false);
            TransGrid._AddColumn("Value", "Value", 100, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            // Bound to the stored ID. DeletePayment_Click treats an empty ID as a row added in
            // this session that has no database record to reverse.
            TransGrid._AddColumn("LoadedID", "ID", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            // For check payments (type 2), this GUID is written into both PurchaseMotalabtPayment
            // and Checks, which is how DeletePayment_Click finds the check again.
            TransGrid._AddColumn("GUID", "GUID", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);


            Loaded += PurchaseSettlement_Loaded;
            // Recalculates totals when any invoice row changes, for example a Pay tick, but only
            // once gridLoaded is true.
            InvoGrid._DataSource.RowChanged += _DataSource_RowChanged;
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' SQL literal; for example,
        /// O'Neil becomes O''Neil. Null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void _DataSource_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (gridLoaded)
                Calc();
        }

        string MotalabatName = "";
        bool load;

        /// <summary>
        /// Reopens a saved settlement in one batch with three queries: the header joined to its
        /// supplier, its payments, and the invoices linked to it. The Results handler runs the UI
        /// work through Dispatcher.BeginInvoke because it touches controls.
        /// </summary>
        public void Load(int id)
        {
            gridLoaded = false;
            load = true;
            IdeaBulkSql Bulk = new IdeaBulkSql(false);
            if (Bulk.OpenConnection(true))
            {
                Bulk.Get("Select PurchaseMotalabt.ID, PurchaseMotalabt.Name, Suppliers.ID As VendorID, Suppliers.Credit, PurchaseMotalabt.isComleted, Discount From PurchaseMotalabt Inner Join Suppliers On Suppliers.Id=PurchaseMotalabt.VendorID Where PurchaseMotalabt.id={0}".FormatString(id));
                // Columns are aliased to the TransGrid field names (Name As Account, Ammount As
                // Value, c_ID As cID) so the table can be bound directly.
                Bulk.Get("Select ID, GUID, Type, Name As Account, Ammount As Value, AccountID, c_ID as cID, Date from PurchaseMotalabtPayment Where MotalabtID={0}".FormatString(id));
                Bulk.Get("Select ID, MotalabtID, inv_code, total, AmountAdjustment, xMemo,SalesReturn from PurchaseInvoices where MotalabtID={0}".FormatString(id));


                new IdeaMessage().PleasewaitShow(new Action<PleaseWaitWindow>(delegate
                {

                    Bulk.Results += (s1, e) =>
                    {
                        // Reads row 0 without checking, so the id passed in must exist and must
                        // join to an existing supplier.
                        DataRow MainInfo = e.Result.Gets[0].Table.Rows[0];
                        Dispatcher.BeginInvoke(new Action(delegate
                        {
                            // Positional indices follow the first query's select list: 0 ID, 1
                            // Name, 2 VendorID, 3 Credit, 4 isComleted.
                            Loadedid = int.Parse(MainInfo[0].ToString());
                            MotalabatName = MainInfo[1].ToString();
                            Discount._Text = MainInfo["Discount"].ToString();
                            // The supplier name comes from the ItemsLoader.suppliers table; First
                            // throws if that table has no row with this ID.
                            DataRow supplier = ItemsLoader.suppliers.Select("ID={0}".FormatString(MainInfo[2].ToInt())).First();
                            supplierCredit = supplier["Credit"].ToDouble();
                            Supplier._IsEnabled = false;
                            Supplier._ID = MainInfo[2].ToInt();
                            Supplier._Text = supplier["Name"].ToString();
                            // The Balance box shows Credit from the query just run, while
                            // supplierCredit above comes from the ItemsLoader table.
                            Balance._Text = MainInfo[3].ToDouble().ToString(IdeaSettings.NumberFormat);
                            IsCompleted = Convert.ToBoolean(MainInfo[4].ToString());

                            TransGrid._DataSource = e.Result.Gets[1].Table;
                            InvoGrid._DataSource = e.Result.Gets[2].Table;
                            // Every invoice of a saved settlement is ticked so that Calc's "Pay =
                            // true" filter counts them all; gridLoaded is still false here, so
                            // these edits do not each trigger Calc.
                            for (int i = 0; i < InvoGrid._Rows; i++)
                            {
                                InvoGrid._SetCellValue(i, "Pay", "True");
                            }
                            gridLoaded = true;
                            Calc();
                            // A completed settlement is shown read-only; only the Edit button
                            // stays available to turn it back into a draft.
                            if (IsCompleted)
                            {
                                DeleteButton.Visibility = Visibility.Hidden;
                                AddButton.Visibility = Visibility.Hidden;
                                Savebutton.Visibility = Visibility.Hidden;
                                SaveDbutton.Visibility = Visibility.Hidden;
                                ApplyBalance.Visibility = Visibility.Hidden;
                                EditButton.Visibility = Visibility.Visible;
                            }
                            InvoGrid.Focus();
                            InvoGrid._SelectedRow = 0;
                            return;

                        }));
                        return;
                    };
                    Bulk.Execute();
                    return;
                }), null, null, "", false, false);
            }
        }

        private void PurchaseSettlement_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                Supplier.Focus();
            }),
            System.Windows.Threading.DispatcherPriority.Loaded);
        }
        /// <summary>
        /// Starts a new settlement for a supplier. It loads only invoices that are unsettled and
        /// not attached to any settlement, with SalesReturn descending so rows flagged 1 come
        /// first, plus the supplier's name and credit.
        /// </summary>
        public void LoadVendor(int vendorID)
        {
            gridLoaded = false;
            var Bulk = new IdeaBulkSql(true);
            DataTable supplierDT = new DataTable();
            if (Bulk.OpenConnection(true))
            {


                Bulk.Get("Select ID, inv_code, Total, MotalabtID, inv_date, xMemo, AmountAdjustment, SalesReturn From PurchaseInvoices Where Settled=0 And MotalabtID Is Null And Vendor_id={0} Order By SalesReturn DESC".FormatString(vendorID));
                Bulk.Get("Select Name, Credit From Suppliers Where ID={0}".FormatString(vendorID));
                new IdeaMessage().PleasewaitShow(new Action<PleaseWaitWindow>(delegate
                {
                    Bulk.Results += (s, e2) =>
                    {
                        // Read before the success check, but only used inside the success branch.
                        supplierDT = e2.Result.Gets[1].Table;
                        if (e2.Result.IsSuccessful)
                        {
                            Dispatcher.BeginInvoke(new Action(delegate {

                                InvoGrid._DataSource = e2.Result.Gets[0].Table;
                                gridLoaded = true;
                                Supplier._ID = vendorID;
                                Supplier._Text = supplierDT.Rows[0]["Name"].ToString();
                                supplierCredit = supplierDT.Rows[0]["Credit"].ToDouble();
                                Balance._Text = supplierCredit.ToString(IdeaSettings.NumberFormat);
                                InvoGrid._SelectedRow = 0;
                                return;
                            }));
                        }
                        return;
                    };
                    Bulk.Execute();
                    return;
                }), null, null, "", false, false);
                // Returning here keeps the connection-failure message below for the case where
                // OpenConnection fails.
                return;
            }
            new IdeaMessage().MessageBox("Faild To Connect To Server");
        }

        private void Supplier__OnAfterSelect(int SelectedID)
        {
            LoadVendor(SelectedID);
        }
        /// <summary>
        /// Escaping the supplier picker without a choice empties the invoice grid and clears the
        /// supplier.
        /// </summary>
        private void Supplier__OnEscapeWithNoSelect()
        {
            InvoGrid._ResetDataValues();
            Supplier._Clear();
        }
        /// <summary>
        /// Adds a type 0 payment taken from supplier credit, capped at the smaller of the credit
        /// and the unpaid remainder. Example: Balance 500, Total 800, TotalPayment 600 gives a cap
        /// of 200; entering 250 is refused, and entering 150 adds a row.
        /// </summary>
        private void ApplyBalance_Click(object sender, RoutedEventArgs e)
        {
            double availableCredit;
            // An unparsable Balance leaves availableCredit at 0, which leads to the no-credit
            // message.
            double.TryParse(Balance._Text, out availableCredit);
            double invoiceTotal = double.Parse(Total._Text);
            double currentPayment = double.Parse(TotalPayment._Text);
            if (availableCredit > 0)
            {
                // Compares against Total, not TotalAfterDiscount. The cap is 0 or less when no
                // invoice is ticked or payments already cover the total, and that case shows the
                // select-invoice message.
                double maxAmountToPay = Math.Min(availableCredit, invoiceTotal - currentPayment);
                if (maxAmountToPay > 0)
                {
                    string data = new IdeaMessage().InputBox("Enter Value toy take from vendor credit", maxAmountToPay.ToString(), RulesEnum.numbers_Double, 100);
                    // An empty reply is treated as a cancel and adds nothing.
                    if (data != "")
                    {
                        if (double.Parse(data) <= maxAmountToPay)
                        {
                            // Values follow TransGrid column order: type 0, cID 0, AccountID 0, a
                            // fixed account label, today's date, and the amount. ID and GUID stay
                            // empty, so the row counts as unsaved.
                            TransGrid.AddDataWithNewRow(new object[] { 0,
                                                             0,
                                                             0,
                                                             "من حساب العميل",
                                                             DateTime.Now,
                                                             double.Parse(data) });
                            Calc();
                        }
                        else
                        {
                            new IdeaMessage().MessageBox("value you Entered bigger then credit need");
                        }
                    }
                }
                else
                {
                    new IdeaMessage().MessageBox("Please select invoice before applying payments");
                }
            }
            else
            {
                new IdeaMessage().MessageBox("No credit in Account");
            }

        }

        /// <summary>
        /// Ticks every invoice and recalculates once at the end.
        /// </summary>
        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < InvoGrid._Rows; i++)
            {
                InvoGrid._SetCellValue(i, "Pay", "true");
            }
            Calc();
        }

        /// <summary>
        /// Unticks every invoice, so Calc's invoice total drops to 0.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < InvoGrid._Rows; i++)
            {
                InvoGrid._SetCellValue(i, "Pay", "false");
            }
            Calc();
        }

        /// <summary>
        /// Lets the user overwrite AmountAdjustment of the selected invoice. Input that does not
        /// parse as a double is ignored; valid input is stored as typed, then totals are
        /// recalculated.
        /// </summary>
        private void ModifyAmount_Click(object sender, RoutedEventArgs e)
        {
            if (InvoGrid._Rows == 0)
                return;

            string result = new IdeaMessage().InputBox("Write a Value ", InvoGrid._GetCellValue(InvoGrid._SelectedRow, "AmountAdjustment"));
            double data;
            if (double.TryParse(result.ToString(), out data))
            {
                InvoGrid._SetCellValue(InvoGrid._SelectedRow, "AmountAdjustment", result);
                Calc();
            }
        }

        /// <summary>
        /// Recomputes the summary boxes from both grids. Example: ticked invoices with
        /// AmountAdjustment 300 and 200, Discount 50, payments of 400 give Total 500.00,
        /// TotalAfterDiscount 450.00 and TotalPayment 400.00. Sum over no rows yields DBNull, whose
        /// empty text fails TryParse and leaves 0.
        /// </summary>
        public void Calc()
        {
            // Returns early while TransGrid has no columns, since Compute on its table would have
            // nothing to sum.
            if (TransGrid.Columns.Count == 0)
                return;
            double totalPayment;
            double.TryParse(TransGrid._DataSource.Compute("Sum(Value)", "").ToString(), out totalPayment);
            // Formatted with "0.00" because ApplyBalance_Click and Button_Save parse this text
            // back with double.Parse.
            TotalPayment._Text = totalPayment.ToString("0.00");
            double invoicesTotal;
            double.TryParse(InvoGrid._DataSource.Compute("Sum(AmountAdjustment)", "Pay = true").ToString(), out invoicesTotal);
            Total._Text = invoicesTotal.ToString("0.00");
            // Discount is parsed from its own text each time, so an edit to it takes effect on the
            // next Calc; the discount handlers below trigger one.
            TotalAfterDiscount._Text = (Total._Text.ToDouble() - Discount._Text.ToDouble()).ToString("0.00");
            // Shows the same payment sum as TotalPayment, but in the application number format for
            // display.
            TotalPayments._Text = (TransGrid._DataSource.Compute("Sum(Value)", "").ToDouble()).ToString(IdeaSettings.NumberFormat);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Removes the selected payment. A row with no stored ID is just dropped. A saved row is
        /// deleted from PurchaseMotalabtPayment and its effect reversed by type: credit back to the
        /// supplier (0), cash back into the account (1, 3), or the collected check amount back to
        /// its account and the check rows deleted (2).
        /// </summary>
        private void DeletePayment_Click(object sender, RoutedEventArgs e)
        {
            if (TransGrid._DataSource.Rows.Count > 0)
            {
                int SelectedRow = TransGrid._SelectedRow;
                if (TransGrid._GetCellValue(SelectedRow, "ID").ToString().Length == 0)
                {
                    TransGrid._DeleteRow(TransGrid._SelectedRow);
                    Calc();
                }
                else
                {
                    Byte type = byte.Parse(TransGrid._GetCellValue(SelectedRow, "type"));
                    double value = double.Parse(TransGrid._GetCellValue(SelectedRow, "Value"));
                    string AccountID = TransGrid._GetCellValue(SelectedRow, "AccountID");
                    var Bulk = new IdeaBulkSql(true, false, true);
                    if (Bulk.OpenConnection(false))
                    {
                        Bulk.Exec("Delete From PurchaseMotalabtPayment Where ID=" + TransGrid._GetCellValue(SelectedRow, "ID"));
                        switch (type)
                        {
                            case 0:
                                Bulk.Exec("Update Suppliers Set Credit+={0} Where ID={1}".FormatString(value, Supplier._ID));
                                break;
                            case 1:
                                {


                                    Functions.UpdateCash(Bulk, AccountID.ToInt(), value, (int)CashOperations.PurchaseSettlement, Users.CurrentUser.Id, Supplier._ID, 0,
                                          MotalabatName, Functions.CashInOrOut.In, null, 0, 0);
                                    break;
                                }
                            case 2:
                                {
                                    Bulk.Get("select id,AccountID,Amount from Checks where GUID = '" + TransGrid._GetCellValue(SelectedRow, "GUID") + "' and Collected=1");
                                    // <LastGet>[2] and <LastGet>[1] refer to Amount and AccountID
                                    // of the check selected on the previous line.
                                    Bulk.Then("update CashAccounts set Balance += <LastGet>[2], LastUserID = " + Users.CurrentUser.Id + ", LastzMemo='', LastOperation = 82, LastzTime='<LocalTime>' where ID = <LastGet>[1]");
                                    Bulk.Exec("Delete From Checks where GUID='" + TransGrid._GetCellValue(SelectedRow, "GUID") + "'");
                                    break;
                                }
                            case 3:
                                {

                                    Functions.UpdateCash(Bulk, AccountID.ToInt(), value, (int)CashOperations.PurchaseSettlement, Users.CurrentUser.Id, Supplier._ID, 0,
                                          MotalabatName, Functions.CashInOrOut.In, null, 0, 0);

                                    break;
                                }
                        }

                        new IdeaMessage().PleasewaitShow(new Action<PleaseWaitWindow>(delegate
                        {
                            Bulk.Results += (s1, e1) =>
                            {

                                Engines.InvokeIfRequired(Dispatcher, new Action(delegate
                                {
                                    Calc();

                                }), System.Windows.Threading.DispatcherPriority.Normal);
                                return;
                            };
                            Bulk.Execute();

                        }), new Action<PleaseWaitWindow>(delegate
                        {
                        }), null, "", false, false);

                        // The grid row is removed after the batch has been handed to the wait
                        // window; Calc runs again in the Results handler and at the end.
                        TransGrid._DeleteRow(TransGrid._SelectedRow);
                    }
                }
            }
            Calc();
        }

        /// <summary>
        /// Payments can only be added once a supplier is chosen; the modal AddPayment dialog
        /// receives this form.
        /// </summary>
        private void AddPayment_Click(object sender, RoutedEventArgs e)
        {

            if (Supplier._Text.Length == 0)
            {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("mustSelectSupplier"));
            }
            else
            {
                Window addPayment = new AddPayment(this);
                addPayment.Owner = Application.Current.MainWindow;
                addPayment.ShowDialog();
            }
        }

        /// <summary>
        /// Stores the settlement as a draft (isComleted 0) without changing supplier credit, cash
        /// accounts, checks or invoice Settled flags. The name is asked for only if none is set
        /// yet, and a cancelled prompt stops the save.
        /// </summary>
        private void Button_Draft(object sender, RoutedEventArgs e)
        {
            if (IsCompleted)
            {
                Close();
                return;
            }

            if (String.IsNullOrEmpty(MotalabatName))
            {
                MotalabatName = new IdeaMessage().InputBox("ادخل وصف للمطالبة");
            }
            if (String.IsNullOrEmpty(MotalabatName))
            {
                return;
            }
            IdeaBulkSql Bulk = new IdeaBulkSql(true, false, true);
            if (Bulk.OpenConnection(true))
            {
                // A new settlement gets a header insert, and each following statement refers to
                // its new key through <LastInsertedID> because no ID exists on the client yet.
                if (Loadedid == 0)
                {
                    Bulk.Exec("insert into PurchaseMotalabt (Name,VendorID,isComleted,zTime,Discount) Values (N'" + SqlText(MotalabatName) + "'," + Supplier._ID.ToString() + ", 0, '<LocalTime>'," + Discount._Text + ")");
                    for (int i = 0; i < InvoGrid._Rows; i++)
                    {
                        if (InvoGrid._GetCellValue(i, "Pay").ToBool())
                        {
                            // Only ticked invoices are linked to the new draft.
                            Bulk.Then("update PurchaseInvoices set MotalabtID = <LastInsertedID> where id =" + InvoGrid._GetCellValue(i, "ID"));
                        }
                    }
                    for (int i = 0; i < TransGrid._Rows; i++)
                    {


                        Bulk.Then("INSERT INTO " +
                     "PurchaseMotalabtPayment (MotalabtID, Type, Name, Ammount, AccountID, DATE, c_ID, z_Time) " +
                     "VALUES (<LastInsertedID>, " + TransGrid._GetCellValue(i, "type") + ", '" + SqlText(TransGrid._GetCellValue(i, "Account")) + "', " + TransGrid._GetCellValue(i, "Value") + ", " +
                     TransGrid._GetCellValue(i, "AccountID") + ", " + IdeaAdo.FormatFullDate(DateTime.Parse(TransGrid._GetCellValue(i, "Date"))) + ", 0, '<LocalTime>')");
                    }
                }
                else
                {
                    // For an existing draft the name is updated and all its payment rows are
                    // deleted and re-inserted from the grid, so stored payment IDs change after
                    // every draft save.
                    Bulk.Exec("update PurchaseMotalabt set Name = N'" + SqlText(MotalabatName) + "' where id =" + Loadedid.ToString());
                    Bulk.Exec("delete from PurchaseMotalabtPayment where MotalabtID = " + Loadedid.ToString());
                    for (int i = 0; i < TransGrid._Rows; i++)
                    {

                        Bulk.Exec("INSERT INTO PurchaseMotalabtPayment (GUID, MotalabtID, Type, Name, Ammount, AccountID, [DATE], c_ID, z_Time) " +
                                          "VALUES (" +
                                          "'" + TransGrid._GetCellValue(i, "GUID") + "', " +
                                          "" + Loadedid.ToString() + ", " +
                                          "" + TransGrid._GetCellValue(i, "type") + ", " +
                                          "'" + SqlText(TransGrid._GetCellValue(i, "Account")) + "', " +
                                          "" + TransGrid._GetCellValue(i, "Value") + ", " +
                                          "" + TransGrid._GetCellValue(i, "AccountID") + ", " +
                                          "" + IdeaAdo.FormatFullDate(DateTime.Parse(TransGrid._GetCellValue(i, "Date"))) + ", " +
                                          "0, '<LocalTime>')");
                    }
                }
                // The form closes when the batch reports results.
                Bulk.Results += (s, e2) =>
                {
                    Dispatcher.BeginInvoke(new Action(delegate
                    {
                        Close();
                        return;
                    }));

                    return;
                };
                Bulk.Execute();

            }
        }

        /// <summary>
        /// Completes the settlement in two batches. The first reads data to check for invoices
        /// already in another settlement, cash account balances and supplier credit. If those
        /// checks pass, the second writes the settled record, moves money for each payment, credits
        /// any overpayment to the supplier and closes.
        /// </summary>
        private void Button_Save(object sender, RoutedEventArgs e)
        {
            if (IsCompleted)
            {
                Close();
                return;
            }

            // Comma list of ticked invoice IDs, e.g. "12,15,"; the trailing comma is cut off with
            // Substring before use.
            string idss = "";
            for (int i = 0; i < InvoGrid._Rows; i++)
            {

                if (InvoGrid._GetCellValue(i, "Pay").ToBool())
                    idss += InvoGrid._GetCellValue(i, "ID") + ",";
            }
            // The name is always prompted here, prefilled with the current one; an empty reply
            // cancels the save.
            MotalabatName = new IdeaMessage().InputBox("ادخل وصف للمطالبة", MotalabatName, RulesEnum.String, 200);
            if (String.IsNullOrEmpty(MotalabatName))
            {
                return;
            }

            // Payments must cover the discounted total. Example: TotalAfterDiscount 450 with
            // TotalPayment 400 is refused; 500 is accepted and 50 becomes overpayment.
            if (double.Parse(TotalPayment._Text) < double.Parse(TotalAfterDiscount._Text))
            {
                new IdeaMessage().MessageBox("لم يتم سداد مبلغ الفاتور بالكامل لا يمكن الحفظ");
                return;
            }
            IdeaBulkSql Bulk = new IdeaBulkSql(true);
            if (Bulk.OpenConnection(false))
            {
                if (idss.Length > 0)
                    Bulk.Get("Select ID From PurchaseInvoices Where MotalabtID>0 and ID IN (" + idss.Substring(0, idss.Length - 1) + ")");
                else
                    Bulk.Get("Select ID From PurchaseInvoices Where id=0");

                idss = "";
                for (int i = 0; i < TransGrid._Rows; i++)
                {
                    if (TransGrid._GetCellValue(i, "type") == "1" || TransGrid._GetCellValue(i, "type") == "3")
                    {
                        idss += TransGrid._GetCellValue(i, "AccountID") + ",";
                    }
                }
                if (idss.Length > 0)
                    Bulk.Get("select id,Balance from CashAccounts where id in (" + idss.Substring(0, idss.Length - 1) + ")");
                else
                    Bulk.Get("select id,Balance from CashAccounts where id = 0");
                // Gets[2] holds the supplier credit, with null read as 0.
                Bulk.Get("select isNull(credit,0) from suppliers where id = " + Supplier._ID.ToString());
                bool InvoOK = true;
                Bulk.Results += (s2, e2) =>
                {
                    if (InvoGrid._Rows > 0)
                    {

                        // For a new settlement, any ticked invoice already linked to a settlement
                        // blocks the save. A loaded settlement skips this check, since its own
                        // invoices already carry its MotalabtID.
                        if (e2.Result.Gets[0].Table.Rows.Count == 0 || Loadedid != 0)
                        {
                            // The balance checks only run when the supplier row was found.
                            if (e2.Result.Gets[2].Table.Rows.Count != 0)
                            {
                                for (int i = 0; i < TransGrid._Rows; i++)
                                {
                                    if (TransGrid._GetCellValue(i, "type") == "1" || TransGrid._GetCellValue(i, "type") == "3")
                                    {

                                        // Sums every payment drawn from the same account, so rows
                                        // of 300 and 400 against an account holding 600 fail at
                                        // 700 even though each alone fits.
                                        var x = TransGrid._DataSource.Compute("Sum(Value)", "AccountID =" + TransGrid._GetCellValue(i, "AccountID"));
                                        // The first match of the account query gives the account's
                                        // Balance at column 1, which is compared with the summed
                                        // draw.
                                        if (!string.IsNullOrEmpty(x.ToString()) && double.Parse(x.ToString()) > double.Parse(e2.Result.Gets[1].Table.Select("id=" + TransGrid._GetCellValue(i, "AccountID"))[0][1].ToString()))
                                        {
                                            Dispatcher.BeginInvoke(new Action(delegate
                                            {
                                                new IdeaMessage().MessageBox("الرصيد المسحوب من حساب " + TransGrid._GetCellValue(i, "Account") + " اكبر من المبلغ الموجود");
                                            }));
                                            InvoOK = false;
                                            break;
                                        }
                                    }

                                }


                                // All type 0 rows together must not exceed the supplier's credit
                                // from Gets[2].
                                var x1 = TransGrid._DataSource.Compute("Sum(Value)", "type = 0");
                                if (!string.IsNullOrEmpty(x1.ToString()) && double.Parse(x1.ToString()) > double.Parse(e2.Result.Gets[2].Table.Rows[0][0].ToString()))
                                {
                                    Dispatcher.BeginInvoke(new Action(delegate
                                    {
                                        new IdeaMessage().MessageBox("الرصيد المسحوب من حساب العميل اكبر من المبلغ الموجود");
                                    }));
                                    InvoOK = false;
                                    return;
                                }

                            }

                        }
                        else
                        {
                            Dispatcher.BeginInvoke(new Action(delegate
                            {
                                // Names only the first conflicting invoice ID returned by the
                                // query.
                                new IdeaMessage().MessageBox("فاتوره رقم " + e2.Result.Gets[0].Table.Rows[0][0].ToString() + " موجود بمطالبه اخري ");
                            }));
                            InvoOK = false;
                        }
                    }
                    return;
                };
                Bulk.Execute();
                // Any failed check stops the save before the second batch is built.
                if (!InvoOK)
                    return;

                if (InvoOK)
                {
                    double invoiceTotal = double.Parse(TotalAfterDiscount._Text);
                    // Non-negative here because of the payment check above; a positive value is
                    // added to supplier credit at the end.
                    double overpayment = double.Parse(TotalPayment._Text) - invoiceTotal;

                    var Bulk1 = new IdeaBulkSql(true, false, true);
                    if (Bulk1.OpenConnection(false))
                    {
                        if (Loadedid == 0)
                        {
                            // The new header is stored with isComleted 1, and each ticked invoice
                            // is linked and marked Settled through <LastInsertedID>.
                            Bulk1.Exec("insert into PurchaseMotalabt (Name,VendorID,isComleted,zTime,Discount) Values (N'" + SqlText(MotalabatName) + "'," + Supplier._ID.ToString() + ", 1, '<LocalTime>'," + Discount._Text + ")");
                            for (int i = 0; i < InvoGrid._Rows; i++)
                            {
                                if (InvoGrid._GetCellValue(i, "Pay").ToBool())
                                {
                                    Bulk1.Then("update PurchaseInvoices set MotalabtID = <LastInsertedID>,Settled = 1 where id =" + InvoGrid._GetCellValue(i, "ID"));
                                }
                            }
                            for (int i = 0; i < TransGrid._Rows; i++)
                            {
                                Bulk1.Then("INSERT INTO " +
                                    "PurchaseMotalabtPayment (GUID,MotalabtID, Type, Name, Ammount, AccountID, [DATE], c_ID, z_Time) VALUES ('" + TransGrid._GetCellValue(i, "GUID") + "', <LastInsertedID>, " + TransGrid._GetCellValue(i, "type") + ", '" +
                                    SqlText(TransGrid._GetCellValue(i, "Account")) + "', " + TransGrid._GetCellValue(i, "Value") + ", " + TransGrid._GetCellValue(i, "AccountID") + ", " + IdeaAdo.FormatFullDate(DateTime.Parse(TransGrid._GetCellValue(i, "Date"))) + ", 0, '<LocalTime>')");
                            }
                        }
                        else
                        {

                            // For an existing settlement, all of its invoices are unlinked first,
                            // then every invoice row in the grid is relinked and marked settled
                            // whether or not it is ticked.
                            Bulk1.Exec("Update PurchaseInvoices Set Settled=0, MotalabtID=Null Where MotalabtID={0}".FormatString(Loadedid));
                            Bulk1.Exec("Update PurchaseMotalabt set isComleted = 1,Discount = " + Discount._Text + ",Name = N'" + SqlText(MotalabatName) + "' where id =" + Loadedid.ToString());
                            for (int i = 0; i < InvoGrid._Rows; i++)
                            {
                                Bulk1.Exec("Update PurchaseInvoices Set Settled=1, MotalabtID={0} Where id={1}".FormatString(Loadedid, InvoGrid._GetCellValue(i, "ID")));
                            }

                            Bulk1.Exec("delete from PurchaseMotalabtPayment where MotalabtID = " + Loadedid.ToString());
                            for (int i = 0; i < TransGrid._Rows; i++)
                            {
                                Bulk1.Exec("INSERT INTO dbo.PurchaseMotalabtPayment" +
                                     " (GUID, MotalabtID, Type, Name, Ammount, AccountID, [DATE], c_ID, z_Time)" +
                                     " VALUES ('" + TransGrid._GetCellValue(i, "GUID") + "'," + Loadedid.ToString() + ", " + TransGrid._GetCellValue(i, "type") + ", '" + SqlText(TransGrid._GetCellValue(i, "Account")) + "'," +
                                     " " + TransGrid._GetCellValue(i, "Value") + ", " + TransGrid._GetCellValue(i, "AccountID") + ", " + IdeaAdo.FormatFullDate(DateTime.Parse(TransGrid._GetCellValue(i, "Date"))) + ", 0, '<LocalTime>')");
                            }
                        }
                        // Moves money once per payment row: type 0 lowers supplier credit, 1 and 3
                        // take cash out through Functions.UpdateCash, and 2 inserts a Checks row
                        // carrying the payment GUID and the check number from cID.
                        for (int i = 0; i < TransGrid._Rows; i++)
                        {
                            byte type = byte.Parse(TransGrid._GetCellValue(i, "type"));
                            double value = double.Parse(TransGrid._GetCellValue(i, "Value"));
                            string AccountID = TransGrid._GetCellValue(i, "AccountID");
                            switch (type)
                            {

                                case 0:
                                    {
                                        Bulk1.Exec("update suppliers set Credit -= " + value + " where ID = " + Supplier._ID.ToString());
                                        break;
                                    }

                                case 1:
                                    {
                                        Functions.UpdateCash(Bulk1, AccountID.ToInt(), value, (int)CashOperations.PurchaseSettlement, Users.CurrentUser.Id, Supplier._ID, 0,
                                             MotalabatName, Functions.CashInOrOut.Out, null, 0, 0);
                                        break;
                                    }

                                case 2:
                                    {
                                        DateTime dateTime = DateTime.Parse(TransGrid._GetCellValue(i, "Date"));
                                        Bulk1.Exec("Insert into Checks (AccountId, GUID, Amount, Benefeciary, checkNumber, DueDate, type, zTime, zMemo) " +
                                         "values (" + AccountID.ToString() + ", '" + TransGrid._GetCellValue(i, "GUID") + "', " + value + ", " + Supplier._ID + ", '" + SqlText(TransGrid._GetCellValue(i, "cID")) +
                                         "', " + IdeaAdo.FormatFullDate(dateTime) + " , 555" +
                                         ", '<LocalTime>', '" + SqlText(MotalabatName) + "')");

                                        break;
                                    }
                                case 3:
                                    {
                                        Functions.UpdateCash(Bulk1, AccountID.ToInt(), value, (int)CashOperations.PurchaseSettlement, Users.CurrentUser.Id, Supplier._ID, 0,
                                             MotalabatName, Functions.CashInOrOut.Out, null, 0, 0);
                                        break;
                                    }
                            }
                        }
                        // Payment beyond the discounted total stays with the supplier as credit,
                        // starting from 0 when Credit is null.
                        if (overpayment > 0)
                        {
                            Bulk1.Exec("update suppliers set Credit = Isnull(Credit, 0) + " + overpayment + " where ID = " + Supplier._ID.ToString());
                        }
                        Bulk1.Commit();


                        // Refreshes the suppliersLoader cache on the same batch after the credit
                        // updates above.
                        CacheHandler.RefreshCache(Bulk1, new string[] { "suppliersLoader" });
                        Bulk1.Results += (s1, e1) =>
                        {
                        };
                        Bulk1.Execute();
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Turns a completed settlement back into a draft. isComleted is cleared and ticked
        /// invoices lose Settled but keep their MotalabtID. Payment rows and the balance movements
        /// made by Button_Save are not touched. The editing buttons come back.
        /// </summary>
        private void Button_Edit(object sender, RoutedEventArgs e)
        {
            if (IsCompleted)
            {
                if (new IdeaMessage().Confirm(TranslateExtension.Translate("changeStatusToDraft"), false))
                {
                    var Bulk = new IdeaBulkSql(true);
                    if (Bulk.OpenConnection(true))
                    {
                        Bulk.Exec("Update PurchaseMotalabt Set isComleted=0 where id={0}".FormatString(Loadedid));
                        for (int i = 0; i < InvoGrid._Rows; i++)
                        {
                            if (InvoGrid._GetCellValue(i, "Pay").ToBool())
                            {
                                Bulk.Then("Update PurchaseInvoices Set Settled=0 Where ID=" + InvoGrid._GetCellValue(i, "ID"));
                            }
                        }
                        Bulk.Results += (s1, e1) =>
                        {
                        };
                        Bulk.Execute();
                        EditButton.Visibility = Visibility.Hidden;
                        DeleteButton.Visibility = Visibility.Visible;
                        AddButton.Visibility = Visibility.Visible;
                        SaveDbutton.Visibility = Visibility.Visible;
                        Savebutton.Visibility = Visibility.Visible;
                        ApplyBalance.Visibility = Visibility.Visible;
                        IsCompleted = false;
                        return;
                    }
                    new IdeaMessage().MessageBox("Faild To Connect To Server");
                }
            }
        }

        /// <summary>
        /// Removes the selected invoice. For a new settlement it only leaves the grid; for a loaded
        /// one the invoice is first detached in the database, and the row is removed when the batch
        /// reports results.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (InvoGrid._DataSource.Rows.Count > 0)
            {
                if (Loadedid == 0)
                {
                    InvoGrid._DeleteRow(InvoGrid._SelectedRow);
                }
                else
                {
                    IdeaBulkSql Bulk = new IdeaBulkSql();
                    if (Bulk.OpenConnection(false))
                    {

                        Bulk.Exec("update PurchaseInvoices set Settled=0, MotalabtID=Null where id =" + InvoGrid._GetCellValue(InvoGrid._SelectedRow, "ID"));
                        Bulk.Results += (s, e2) =>
                        {
                            Dispatcher.BeginInvoke(new Action(delegate
                            {
                                InvoGrid._DeleteRow(InvoGrid._SelectedRow);
                                return;
                            }));

                            return;
                        };
                        Bulk.Execute();
                    }
                }
            }
            Calc();
        }


        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

            var x = InvoGrid._DataSource.Select("Pay = true");

        }

        /// <summary>
        /// Recalculates when the discount box loses focus as well as on each text change, so
        /// TotalAfterDiscount follows the discount.
        /// </summary>
        private void Discount_LostFocus(object sender, RoutedEventArgs e)
        {
            Calc();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Discount__TextChanged(string NewText)
        {
            Calc();
        }

        /// <summary>
        /// Opens the selected invoice by its SalesReturn flag: "1" opens Purchasesinvoice, anything
        /// else opens PurchasesReturn. Nothing opens when a window with that title is already
        /// loaded.
        /// </summary>
        private void OpenInvo_Click(object sender, RoutedEventArgs e)
        {
            if (InvoGrid._Rows == 0)
                return;
            if (InvoGrid._GetCellValue(InvoGrid._SelectedRow, "SalesReturn") == "1")
            {
                Purchasesinvoice Invo = new Purchasesinvoice();
                if (!(Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(Invo.Title))
                {
                    Invo.LoadInvo("", 0, "", InvoGrid._GetCellValue(InvoGrid._SelectedRow, "ID"));
                    (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(Invo);
                }
            }
            else
            {
                Fly.PurchasesReturn Invo = new Fly.PurchasesReturn();
                if (!(Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready(Invo.Title))
                {
                    // After PurchasesReturn's Loaded, which resets the header and rebuilds the grid (as SupplierOptions loads PurchaseSettlement)
                    string id = InvoGrid._GetCellValue(InvoGrid._SelectedRow, "ID");
                    // The ID was copied into a local above, so the load uses the row selected at
                    // click time even if the selection changes before Loaded fires.
                    Invo.Loaded += (s2, e2) => Invo.LoadInvo("", 0, "", id);
                    (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(Invo);
                }
            }
        }
    }
}
