/*
 * Settles a supplier's open purchase invoices held in a chosen branch and records the payments
 * made against them. Choosing a supplier, or changing branch, loads that branch's unsettled
 * invoices and the supplier's credit. The user ticks invoices in InvoGrid and adds payment rows to
 * TransGrid, either through the AddPayment window (which is handed this form) or from supplier
 * credit. Calculate refreshes the totals after each tick, discount edit, payment add or delete.
 * Saving queues the settlement header, the invoice links, the payment rows, the clearing-account
 * movement and each payment's own effect on one bulk batch, and closes the form on success; Load
 * reopens a saved settlement.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PurchasesSettlementBranch.xaml
    /// </summary>
    public partial class PurchasesSettlementBranch : IdeaMdiChild, IAcceptPayments
    {
        #region Data members

        /// <summary>
        /// ID of the settlement opened through Load; 0 means a new settlement, and SaveButton_Click
        /// uses it to choose between insert and edit.
        /// </summary>
        int Loadedid = 0;
        readonly IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Settlement description: it is prompted for on save, with the current value as the
        /// default, and used as the memo of every cash movement written here.
        /// </summary>
        string MotalabatName = "";

        #endregion


        #region Contructor

        public PurchasesSettlementBranch()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("purchasesSettlementBranch"); // MotalabatBrowser looks for an open branch settlement by this title

            Loaded += (s, e) =>
            {
                // Focus is queued at Loaded priority so it runs after layout has finished, once
                // the supplier box can accept it.
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        Supplier.Focus();
                    }), DispatcherPriority.Loaded);
            };

            // Columns with width 0 carry keys and flags that the code reads but that are not meant
            // to be seen, such as IDs, SalesReturn and the payment type.
            InvoGrid._AddColumn("MotalabtID", "MotalabtID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            InvoGrid._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            InvoGrid._AddColumn("invoiceCode", "inv_code", 100, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            InvoGrid._AddColumn("Date", "inv_date", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            InvoGrid._AddColumn("Value", "total", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            InvoGrid._AddColumn("Amount", "AmountAdjustment", 80, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            InvoGrid._AddColumn("SalesReturn", "SalesReturn", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            // Ticking Pay marks an invoice for this settlement; Calculate totals only ticked rows,
            // and the save links only their IDs.
            InvoGrid._AddCheckBoxColumn("Pay".Translate(), "Pay", 40, true, false);
            InvoGrid._AddColumn("memo", "xMemo", 80, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);

            // TransGrid column order (type, cID, AccountID, Account, Date, Value, ID, GUID) is the
            // positional order that AddDataWithNewRow callers must follow.
            TransGrid._AddColumn("type", "type", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            TransGrid._AddColumn("cID", "cID", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            TransGrid._AddColumn("AccountID", "AccountID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);

            TransGrid._AddColumn("Account", "Account", 280, ColumnDataTypesEnum.String, TextAlignment.Center, true, false, null, TextWrapping.NoWrap, null, null);

            TransGrid._AddColumn("Date", "Date", 80, ColumnDataTypesEnum.simpleDate, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            TransGrid._AddColumn("Value", "Value", 100, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);

            // Bound to the database ID field; rows added in this form leave it empty, and
            // DeletePayment_Click uses that to tell unsaved rows from stored ones.
            TransGrid._AddColumn("LoadedID", "ID", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            TransGrid._AddColumn("GUID", "GUID", 0, ColumnDataTypesEnum.String, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
            
            // Any change to an invoice row, such as ticking Pay, recalculates the totals.
            InvoGrid._DataSource.RowChanged += _DataSource_RowChanged;

        }

        void _DataSource_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            Calculate();
        }

        /// <summary>
        /// Adds a payment row based on parameters
        /// </summary>
        public void AddPayment(double Amount, DateTime TransactionDate, string AccountID, string AccountName, string PaymentType = "1", string CheckNumber = "")
        {
            // Values are passed in TransGrid column order, with ID left null so the row counts as
            // unsaved. Only cheques (type "2") get a short GUID, which later ties the payment row
            // to its Checks record on save and on delete.
            TransGrid.AddDataWithNewRow(PaymentType, CheckNumber, AccountID, AccountName, TransactionDate.ToString("yyyy/MM/dd"), Amount, null, PaymentType == "2" ? Engines.GetGuidShort() : null);
        }

        /// <summary>
        /// Public method to allow calculation of payments from outside class
        /// </summary>
        public new void CalculatePayments()
        {
            Calculate();
        }



        /// <summary>
        /// Change selected branch
        /// </summary>
        void BranchesCombo__OnAfterSelect()
        {
            // Reloads only when a supplier is already chosen, so the invoices come from the newly
            // selected branch.
            if (Supplier._Text.Length > 0)
                LoadSupplier(Supplier._ID);
        }
        #endregion


        #region Private methods


        /// <summary>
        /// Click on add payment button
        /// </summary>
        void AddPayment_Click(object sender, RoutedEventArgs e)
        {
            // A supplier must be chosen first, because the payment window adds rows that are saved
            // against Supplier._ID.
            if (Supplier._Text.Length == 0)
            {
                new IdeaMessage().MessageBox("mustSelectSupplier".Translate());
                return;
            }

            Window w = new AddPayment(this)
            {
                Owner = Application.Current.MainWindow
            };

            w.ShowDialog();
        }

        /// <summary>
        /// Do calculations on purchase invoices and payments
        /// </summary>
        void Calculate()
        {
            // Returns while TransGrid has no columns yet, since Compute over a missing Value
            // column would fail.
            if (TransGrid.Columns.Count == 0)
                return;

            double val;
            // Compute returns DBNull when there are no payment rows; TryParse then fails and
            // leaves val at 0, so the total shows 0.00.
            double.TryParse(TransGrid._DataSource.Compute("Sum(Value)", "").ToString(), out val);
            TotalPayment._Text = val.ToString("0.00");

            double totalPaymenet;
            // Only ticked invoices count. For example, ticked rows with adjustments 100 and 50
            // give 150.00, and a discount of 10 makes TotalAfterDiscount 140.00.
            double.TryParse(InvoGrid._DataSource.Compute("Sum(AmountAdjustment)", "Pay = true").ToString(), out totalPaymenet);
            Total._Text = totalPaymenet.ToString("0.00");

            TotalAfterDiscount._Text = (Total._Text.ToDouble() - Discount._Text.ToDouble()).ToString("0.00");

            TotalPayments._Text = TransGrid._DataSource.Compute("Sum(Value)", "").ToDouble().ToString(IdeaSettings.NumberFormat);
        }

        void DeletePayment_Click(object sender, RoutedEventArgs e)
        {
            // An unsaved row (empty ID) is only removed from the grid. A stored row is deleted
            // from PurchaseMotalabtPayment, and its effect is reversed by type, mirroring what the
            // save applied.
            if (TransGrid._DataSource.Rows.Count > 0)
            {
                int selectedRow = TransGrid._SelectedRow;
                if (TransGrid._GetCellValue(selectedRow, "ID").ToString().Length == 0)
                {
                    TransGrid._DeleteRow(TransGrid._SelectedRow);
                    Calculate();
                    return;
                }

                byte Type = byte.Parse(TransGrid._GetCellValue(selectedRow, "type"));
                double val = double.Parse(TransGrid._GetCellValue(selectedRow, "Value"));
                string accountID = TransGrid._GetCellValue(selectedRow, "AccountID");

                IdeaBulkSql bulk = new IdeaBulkSql();
                if (bulk.OpenConnection())
                {
                    bulk.Exec("Delete From PurchaseMotalabtPayment Where ID=" + TransGrid._GetCellValue(selectedRow, "ID").ToInt());

                    switch (Type)
                    {
                        case 0:
                            // Type 0 was paid from supplier credit (saving subtracts it), so the
                            // amount is given back to Credit.
                            bulk.Exec(string.Format("Update Suppliers Set Credit+={0} Where ID={1}", val, Supplier._ID));
                            break;
                        case 1:
                            // Cash payments (type 1) were taken out of the account on save; this
                            // records the same amount coming back in.
                            Functions.UpdateCash(bulk, AccountID: accountID.ToInt(), Amount: val, OprationID: (int)CashOperations.PurchaseSettlement, UserID: Users.CurrentUser.Id, DealerID: Supplier._ID, InOrOut: Functions.CashInOrOut.In, Memo: MotalabatName);
                            break;
                        case 2:
                            // A cheque is found by its GUID. The account balance is restored only
                            // for a collected cheque, with <LastGet>[1] and [2] taking the
                            // AccountID and Amount from that lookup, and the Checks row is then
                            // removed whether or not it was collected.
                            bulk.Get("select id,AccountID,Amount from Checks where GUID = '" + TransGrid._GetCellValue(selectedRow, "GUID").Replace("'", "''") + "' and Collected=1");
                            bulk.Then("update CashAccounts set Balance += <LastGet>[2], LastUserID = " + Users.CurrentUser.Id + ", LastzMemo='', LastOperation = " + ((int)CashOperations.PurchaseSettlement) + ", LastzTime='<LocalTime>' where ID = <LastGet>[1]");
                            bulk.Exec("Delete From Checks where GUID='" + TransGrid._GetCellValue(selectedRow, "GUID").Replace("'", "''") + "'");
                            break;
                        case 3:
                            Functions.UpdateCash(bulk, AccountID: accountID.ToInt(), Amount: val, OprationID: (int)CashOperations.PurchaseSettlement, UserID: Users.CurrentUser.Id, DealerID: Supplier._ID, InOrOut: Functions.CashInOrOut.In, Memo: MotalabatName);
                            break;
                    }

                    new IdeaMessage().PleasewaitShow(q =>
                    {
                        // The handler is attached before Execute so the totals are recomputed on
                        // the UI thread once the batch returns.
                        bulk.Results += (s1, e1) =>
                        {
                            Engines.InvokeIfRequired(Dispatcher,
                                () =>
                                {
                                    Calculate();
                                });
                        };

                        bulk.Execute();

                    }, q => { }, null, "", false, false);



                    // The grid row is removed after the batch is started; the final Calculate
                    // below refreshes the totals right away.
                    TransGrid._DeleteRow(TransGrid._SelectedRow);
                }
            }

            Calculate();
        }

        /// <summary>
        /// Load supplier
        /// </summary>
        void LoadSupplier(int vendorID)
        {
            IdeaBulkSql bulk = new IdeaBulkSql();
            // Only the first selected branch is used; its login is passed to Execute below so the
            // queries run against that branch.
            string branchLogin = BranchesCombo._SelectedBranches[0].LoginName;
            // Both grids are cleared before loading, so a failed load or a missing clearing
            // account leaves no stale invoices or payments.
            InvoGrid._ResetDataValues();
            TransGrid._ResetDataValues();

            if (bulk.OpenConnection())
            {
                // Gets[0]: invoices that are neither settled nor attached to a settlement, with
                // sales returns first.
                bulk.Get(string.Format("Select ID, inv_code, Total, MotalabtID, inv_date, xMemo, AmountAdjustment, SalesReturn " +
                                       "From PurchaseInvoices " +
                                       "Where Settled=0 And MotalabtID Is Null And Vendor_id={0} " +
                                       "Order By SalesReturn DESC", vendorID));

                // Gets[1]: the supplier's name and credit, read for the balance shown.
                bulk.Get(string.Format("Select Name, Credit From Suppliers Where ID={0}", vendorID));

                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            Engines.InvokeIfRequired(Dispatcher,
                                () =>
                                {
                                    MessageBox.Show(e1.Result.LastErrorMessage);
                                });
                            return;
                        }
                        DataTable supplierDT = e1.Result.Gets[1].Table;
                        Engines.InvokeIfRequired(Dispatcher,
                            () =>
                            {
                                // The selected branch must be in Settings.Branches and linked to a
                                // clearing money account, because the save moves the whole payment
                                // out of that account; otherwise the invoices are not shown.
                                var bc = Settings.Branches.Where(o => o.ID == BranchesCombo._SelectedBranches[0].ID).FirstOrDefault();
                                if (bc == null)
                                    return;

                                if (bc.headQuarterMoneyAccountID == 0 || bc.headQuarterMoneyAccountName.Length == 0)
                                {
                                    msg.MessageBox($"Branch {bc.BranchName} not linked to a clearing money account");
                                    return;
                                }

                                InvoGrid._DataSource = e1.Result.Gets[0].Table;
                                // The supplier's credit as of this load; ApplyBalance_Click limits
                                // payments from credit to this value.
                                Balance._Text = supplierDT.Rows[0]["Credit"].ToDouble().ToString(IdeaSettings.NumberFormat);
                                BranchClearingAccount._ID = bc.headQuarterMoneyAccountID;
                                BranchClearingAccount._Text = bc.headQuarterMoneyAccountName;
                            });
                    };

                    int linesAffected;
                    string query;

                    bulk.Execute(out linesAffected, out query, "", "", false, 0, false, false, branchLogin, "", true, false, null, true);
                }, q => { });

            }
            InvoGrid.Focus();
            if (InvoGrid._Rows > 0)
            {
                InvoGrid._SelectedRow = 0;
            }
        }

        void Supplier__OnAfterSelect(int SelectedID)
        {
            LoadSupplier(SelectedID);
        }

        /// <summary>
        /// Reset supplier grid
        /// </summary>
        void Supplier__OnEscapeWithNoSelect()
        {
            InvoGrid._ResetDataValues();
            Supplier._Clear();
        }

        /// <summary>
        /// Recalculate values after discount insertion
        /// </summary>
        void Discount__TextChanged(string NewText)
        {
            Calculate();
        }
        void ApplyBalance_Click(object sender, RoutedEventArgs e)
        {
            double availableCredit;
            // A balance that does not parse counts as 0 and ends in the no-credit message.
            double.TryParse(Balance._Text, out availableCredit);
            double invoiceTotal = double.Parse(Total._Text);
            double currentPayment = double.Parse(TotalPayment._Text);
            if (availableCredit > 0)
            {
                // The credit payment can cover at most the unpaid part of the ticked invoices.
                // Example: credit 200, total 150, payments 50 gives min(200, 100) = 100.
                double maxAmountToPay = Math.Min(availableCredit, invoiceTotal - currentPayment);
                if (maxAmountToPay > 0)
                {
                    var res = msg.InputBox("Enter Value toy take from vendor credit", maxAmountToPay.ToString(), RulesEnum.String, 100);
                    // An empty answer is treated as a cancel and adds nothing.
                    if (res != "")
                    {
                        if (double.Parse(res) <= maxAmountToPay)
                        {
                            // Added as type 0 with no account, which makes the save subtract the
                            // amount from Suppliers.Credit and a delete add it back.
                            TransGrid.AddDataWithNewRow(0, 0, 0, "من حساب العميل", DateTime.Now, double.Parse(res));
                            Calculate();
                        }
                        else
                            msg.MessageBox("value you Entered bigger then credit need", 10);
                    }
                }
                else
                    msg.MessageBox("Please select invoice before applying payments", 10);
            }
            else
                msg.MessageBox("No credit in Account", 10);

        }
        #endregion



        #region Public Methods
        /// <summary>
        /// Fill invoice data when needing to open for edit or view
        /// </summary>
        /// <param name="id"></param>
        /// <param name="branchID"></param>
        public void Load(int id, int branchID)
        {
            // Set before the branch check, so the save takes the edit path even if the branch
            // lookup fails.
            Loadedid = id;

            BranchesClass b = Settings.Branches.Where(o => o.ID.Equals(branchID)).FirstOrDefault();
            if (b == null)
            {
                MessageBox.Show("Branch was not found");
                return;
            }

            // The clearing account comes from the settlement's own branch, not from BranchesCombo.
            BranchClearingAccount._ID = b.headQuarterMoneyAccountID;
            BranchClearingAccount._Text = b.headQuarterMoneyAccountName;

            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection(true))
            {
                // Gets[0]: the settlement header joined with its supplier; the code below reads it
                // by position (1 Name, 2 VendorID, 3 Credit, 4 isComleted).
                bulk.Get(string.Format("Select PurchaseMotalabt.ID, PurchaseMotalabt.Name, Suppliers.ID As VendorID, Suppliers.Credit, PurchaseMotalabt.isComleted, Discount " +
                                       "From PurchaseMotalabt Inner Join Suppliers On Suppliers.Id=PurchaseMotalabt.VendorID Where PurchaseMotalabt.id={0}", id));

                // Gets[1]: stored payments, aliased to TransGrid field names (Account, Value, cID)
                // so the table binds directly.
                bulk.Get(string.Format("Select ID, GUID, Type, Name As Account, Ammount As Value, AccountID, c_ID as cID, Date from PurchaseMotalabtPayment Where MotalabtID={0}", id));
                // Gets[2]: the linked invoices, read from the branch's own database via the
                // database name prefix.
                bulk.Get(string.Format("Select ID, MotalabtID, inv_code, total, AmountAdjustment, xMemo, SalesReturn From {0}..PurchaseInvoices Where MotalabtID={1}", b.Database, id));

                bulk.Results += (s, e) =>
                {
                    DataRow maininfo = e.Result.Gets[0].Table.Rows[0];

                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        MotalabatName = maininfo[1].ToString();
                        Discount._Text = maininfo["Discount"].ToString();

                        DataRow dr = ItemsLoader.suppliers.Select(string.Format("ID={0}", maininfo[2].ToInt())).First();
                        Supplier._IsEnabled = false;
                        Supplier._ID = maininfo[2].ToInt();
                        Supplier._Text = dr["Name"].ToString();
                        Balance._Text = maininfo[3].ToDouble().ToString(IdeaSettings.NumberFormat);

                        TransGrid._DataSource = e.Result.Gets[1].Table;
                        InvoGrid._DataSource = e.Result.Gets[2].Table;

                        // Every loaded invoice already belongs to this settlement, so all are
                        // ticked, which makes Calculate and a later save include them.
                        for (int i = 0; i < InvoGrid._Rows; i++)
                        {
                            InvoGrid._SetCellValue(i, "Pay", "True");
                        }

                        Calculate();

                        // The save always writes isComleted as 1, so a settlement reopened after
                        // saving is read-only, with its add, delete, save and credit buttons
                        // hidden.
                        if (Convert.ToBoolean(maininfo[4].ToString()))
                        {
                            DeleteButton.Visibility = Visibility.Collapsed;
                            AddButton.Visibility = Visibility.Collapsed;
                            SaveButton.Visibility = Visibility.Collapsed;
                            ApplyBalance.Visibility = Visibility.Collapsed;
                        }
                    }));
                };

                bulk.Execute("", "", false, true, false, null, "", 0, true);

            }
        }
        #endregion

        #region Save/Exit buttons
        void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            string invoicesIDS = "";
            // Collects the ticked invoice IDs, for example 12 and 15 giving "12,15," and then
            // "12,15" once the trailing comma is cut, for the IN list below.
            for (int i = 0; i < InvoGrid._Rows; i++)
            {
                if (InvoGrid._GetCellValue(i, "Pay").ToBool())
                {
                    invoicesIDS += InvoGrid._GetCellValue(i, "ID").ToInt() + ",";
                }
            }
            if (invoicesIDS.Length > 0)
            {
                invoicesIDS = invoicesIDS.Substring(0, invoicesIDS.Length - 1);
            }
            MotalabatName = new IdeaMessage().InputBox("ادخل وصف للمطالبة", MotalabatName, RulesEnum.String);

            // An empty description cancels the save.
            if (string.IsNullOrEmpty(MotalabatName))
            {
                return;
            }
            // The payments must cover the total after discount; a shortfall blocks the save.
            if (double.Parse(TotalPayment._Text) < double.Parse(TotalAfterDiscount._Text))
            {
                new IdeaMessage().MessageBox("لم يتم سداد مبلغ الفاتور بالكامل لا يمكن الحفظ", 10);
                return;
            }

            //Calculate total payments from native variables 
            double invTotal = double.Parse(TotalAfterDiscount._Text);
            // Any excess is kept as supplier credit further down. Example: payments 160 against
            // 140 gives 20.
            double overpayment = double.Parse(TotalPayment._Text) - invTotal;


            // Every statement below is queued on this one bulk object, and Commit is called once
            // all of them are added, before Execute runs.
            IdeaBulkSql bulk = new IdeaBulkSql(true);

            if (bulk.OpenConnection())
            {
                if (Loadedid == 0)
                {
                    //New Purchase settlement 
                    bulk.Exec(string.Format("Insert into PurchaseMotalabt (Name, VendorID, isComleted, zTime, Discount, BranchID) Values ('{0}', {1}, 1, '<LocalTime>', {2}, {3})", MotalabatName.Replace("'", "''"), Supplier._ID, Discount._Text.ToDouble(), BranchesCombo._SelectedBranches[0].ID));
                    // <LastInsertedID> links the ticked invoices in the branch database to the new
                    // header, and MotalabatBranchID records the branch doing the settlement.
                    if (invoicesIDS.Length > 0)
                    {
                        bulk.Then(string.Format("Update {0}..PurchaseInvoices Set MotalabtID=<LastInsertedID>, MotalabatBranchID={1}, Settled=1 Where ID IN ({2})", BranchesCombo._SelectedBranches[0].Database, Settings.BranchCurrent.ID, invoicesIDS));
                    }
                    // Each payment row is stored with the same <LastInsertedID> reference and the
                    // server's <LocalTime>; quotes in the GUID and account name are doubled for
                    // SQL.
                    for (int i = 0; i < TransGrid._Rows; i++)
                    {
                        //0: باشر
                        //1: كاش
                        //2: شيك
                        //3: ميداني
                        bulk.Then("INSERT INTO PurchaseMotalabtPayment " +
                            "(GUID, MotalabtID, Type, Name, Ammount, AccountID, [DATE], c_ID, z_Time) VALUES " +
                            "('" + TransGrid._GetCellValue(i,"GUID").Replace("'", "''") + "', <LastInsertedID>, " + TransGrid._GetCellValue(i, "type").ToInt() + ", '" + TransGrid._GetCellValue(i, "Account").Replace("'", "''") + "', " +
                                                                    TransGrid._GetCellValue(i, "Value").ToDouble() + ", " +
                                                                  TransGrid._GetCellValue(i, "AccountID").ToInt() + ", " +
                                                                 IdeaAdo.FormatFullDate(DateTime.Parse(TransGrid._GetCellValue(i, "Date"))) + ", 0, " +
                                                                 "'<LocalTime>')");
                    }
                }
                else
                {
                    //Edit Purchase settlement 
                    bulk.Exec(string.Format("Update PurchaseInvoices Set Settled=0, MotalabtID=Null, MotalabatBranchID=Null Where MotalabtID={0}", Loadedid));
                    // In edit mode the invoices are first released from this settlement, and the
                    // header is updated, before the ticked invoices are linked again below.
                    bulk.Exec(string.Format("Update PurchaseMotalabt Set IsComleted=1, Discount={0}, Name='{1}' Where Id={2}", Discount._Text.ToDouble(), MotalabatName.Replace("'", "''"), Loadedid));
                    if (invoicesIDS.Length > 0)
                    {
                        bulk.Then(string.Format("Update {0}..PurchaseInvoices Set MotalabtID={1}, MotalabatBranchID={2}, Settled=1 Where ID IN ({3})", BranchesCombo._SelectedBranches[0].Database, Loadedid, Settings.BranchCurrent.ID, invoicesIDS));
                    }

                    // The old payment rows are deleted and re-inserted from the grid, so the grid
                    // becomes the full payment list.
                    bulk.Exec(string.Format("Delete From PurchaseMotalabtPayment Where MotalabtID={0}", Loadedid));

                    for (int i = 0; i < TransGrid._Rows; i++)
                    {
                        bulk.Exec("INSERT INTO PurchaseMotalabtPayment " +
                            "(GUID, MotalabtID, Type, Name, Ammount, AccountID, [DATE], c_ID, z_Time) VALUES " +
                            "('" + TransGrid._GetCellValue(i, "GUID").Replace("'", "''") +
                            "'," + Loadedid + ", " + TransGrid._GetCellValue(i, "type").ToInt() + ", '" + TransGrid._GetCellValue(i, "Account").Replace("'", "''") + "', " +
                                                                    TransGrid._GetCellValue(i, "Value").ToDouble() + ", " +
                                                                  TransGrid._GetCellValue(i, "AccountID").ToInt() + ", " +
                                                                 IdeaAdo.FormatFullDate(DateTime.Parse(TransGrid._GetCellValue(i, "Date"))) + ", 0, " +
                                                                 "'<LocalTime>')");
                    }
                }


                //Update Clearing Account
                Functions.UpdateCash(bulk, AccountID: BranchClearingAccount._ID, Amount: TotalPayment._Text.ToDouble(), OprationID: (int)CashOperations.PurchaseSettlementForOtherBranch, UserID: Users.CurrentUser.Id, DealerID: Supplier._ID, InOrOut: Functions.CashInOrOut.Out, Memo: MotalabatName);

                //Update payments
                for (int i = 0; i < TransGrid._Rows; i++)
                {
                    // Each payment type has a matching reversal in DeletePayment_Click, and the
                    // two must stay in step.
                    byte Type = byte.Parse(TransGrid._GetCellValue(i, "type"));
                    double val = double.Parse(TransGrid._GetCellValue(i, "Value"));
                    string accountID = TransGrid._GetCellValue(i, "AccountID");

                    switch (Type)
                    {
                        case 0:
                            //Directly remove amount from current balance
                            bulk.Exec(string.Format("Update Suppliers Set Credit-={0} Where ID={1}", val, Supplier._ID));
                            break;
                        case 1:
                            //Cash
                            Functions.UpdateCash(bulk, AccountID: accountID.ToInt(), Amount: val, OprationID: (int)CashOperations.PurchaseSettlementForOtherBranch, UserID: Users.CurrentUser.Id, DealerID: Supplier._ID, InOrOut: Functions.CashInOrOut.Out, Memo: MotalabatName);
                            break;
                        case 2:
                            //Cheque, need to register it in Checks Table to be collected later
                            DateTime DueDate = DateTime.Parse(TransGrid._GetCellValue(i, "Date"));
                            // The cheque's GUID ties this Checks row to its payment row, so a
                            // later delete can find and remove it; the row Date is used as the due
                            // date and cID as the cheque number.
                            bulk.Exec("Insert into Checks (AccountId, GUID, Amount, Benefeciary, checkNumber, DueDate, type, zTime) " +
                                      "values (" + accountID.ToInt() + ", '" + TransGrid._GetCellValue(i, "GUID").Replace("'", "''") + "', " + val + ", " + Supplier._ID + ", '" + TransGrid._GetCellValue(i, "cID").Replace("'", "''") + "', " + IdeaAdo.FormatFullDate(DueDate) + " , " + (int)CashOperations.PurchaseSettlement + ", '<LocalTime>')");
                            break;
                        case 3:
                            //POST_DATED_CHEQUE 
                            Functions.UpdateCash(bulk, AccountID: accountID.ToInt(), Amount: val, OprationID: (int)CashOperations.PurchaseSettlementForOtherBranch, UserID: Users.CurrentUser.Id, DealerID: Supplier._ID, InOrOut: Functions.CashInOrOut.Out, Memo: MotalabatName);

                            break;
                    }

                }

                // Only a positive excess is added, with Isnull so a null Credit counts as 0.
                if (overpayment > 0)
                    bulk.Exec(string.Format("Update Suppliers Set Credit=Isnull(Credit, 0) + {0} Where ID={1}", overpayment, Supplier._ID));


                //Save all data in DB
                bulk.Commit();


                // Queued so that the cached supplier list, including the credit values, is
                // refreshed along with the batch.
                CacheHandler.RefreshCache(bulk, new[] { "suppliersLoader" }, false, true);

                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            Engines.InvokeIfRequired(Dispatcher,
                                () =>
                                {
                                    MessageBox.Show(e1.Result.LastErrorMessage);
                                });
                            return;
                        }

                        // The form closes only after a successful run; on failure it stays open
                        // and shows the error.
                        Engines.InvokeIfRequired(Dispatcher,
                            () =>
                            {
                                Close();
                            });
                    };

                    int linesAffected;
                    string query;
                    bulk.Execute(out linesAffected, out query, "", "suppliersLoader", false, 0, false, false, "", "", false, false, null, true);

                }, q => { });


            }
        }

        void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

    }
}
