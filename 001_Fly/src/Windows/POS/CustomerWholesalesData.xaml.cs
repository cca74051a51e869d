/*
 * An edit window for a wholesale customer card that an IdeaBrowser opens, and it needs _Id and
 * _BrowserRef set first. _Load reads the card, its payment method and sales rep names, and its
 * telephones in one batch, then fills the controls on the dispatcher. Save validates the required
 * fields, then inserts a card when _Id is 0 or updates it otherwise, and writes the telephone
 * changes. It re-reads the stored row through the cached customers query, copies it into
 * ItemsLoader.customersWholeSales, and hands the browser a fresh table from BrowserTable before
 * closing.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CustomerWholesalesData.xaml
    /// </summary>
    public partial class CustomerWholesalesData : Privemex.Framework.IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// 0 makes Save insert a new card; any other value is the Cards ID that _Load reads and
        /// Save updates.
        /// </summary>
        public int _Id { get; set; } = 0;
        /// <summary>
        /// Save reads its _Identifier in BrowserTable and assigns its _DataTableToUseOnTheFly, so
        /// it must be set before saving.
        /// </summary>
        public IdeaBrowser _BrowserRef { get; set; }
        /// <summary>
        /// Shared by _Load and Save to show the wait message while their batches run.
        /// </summary>
        private IdeaMessage msg = new IdeaMessage();

        public CustomerWholesalesData()
        {
            InitializeComponent();

            this.Loaded += (s1, e1) =>
            {
                // Focusing at Loaded priority waits until the window's controls are laid out.
                Dispatcher.InvokeIfRequired(() =>
                {
                    Nametext.Focus();
                }, System.Windows.Threading.DispatcherPriority.Loaded);
            };
        }

        /// <summary>The table the browser lists from now on: the BranchCustomers browser keeps to the customers attached to a branch (its WhereClause);
        /// with no active one left it gets none and lists them by its own query (IdeaBrowser.LoadData cannot copy no rows).</summary>
        private DataTable BrowserTable()
        {
            if (_BrowserRef._Identifier != "BranchCustomers") return ItemsLoader.customersWholeSales;
            // The view filter copies only branch-attached rows; for example, 10 cached customers
            // with 3 attached give a 3-row table.
            DataTable branchCustomers = new DataView(ItemsLoader.customersWholeSales, "AttachedBranchID Is Not Null", "", DataViewRowState.CurrentRows).ToTable();
            // If none of those 3 rows has IsActive=1, the browser gets null instead of the table.
            return branchCustomers.Select("IsActive=1").Length > 0 ? branchCustomers : null;
        }

        private static string SqlText(string text)
        {
            // Doubles each single quote and turns null into an empty string; for example, O'Neil
            // becomes O''Neil, which the callers place inside quotes.
            return (text ?? "").Replace("'", "''");
        }

        private static string SqlNumber(string text)
        {
            decimal number;
            // Parsing uses invariant culture with Number style, so "1,250.5" is written as 1250.5,
            // and empty or unparseable text is written as 0.
            if (decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out number))
                return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return "0";
        }

        public bool _Load()
        {
            bool result = false;
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);
            if (bulk.OpenConnection(false))
            {
                // The Then queries reference <LastGet>[5] and [6], which are MethodOfPaymentID and
                // SalesRepID in this column list, so reordering the columns changes what they look
                // up.
                bulk.Get(string.Format("SELECT AddressDetails, Credit, District, Name, PricingID, MethodOfPaymentID, SalesRepID, DistributionRepID, City, IsCustomer, Extra_Discount, Extra_Charge, LineDiscount, IsActive, Taxable, AttachedBranchID, TaxRegistrationNumber FROM Cards Where ID={0}", _Id));
                bulk.Then("Select Name From PaymentMethods Where ID=<LastGet>[5]");
                bulk.Then("Select Name From Cards Where ID=<LastGet>[6]");
                // A second top-level Get, read back below as Gets[1].
                bulk.Get(string.Format("Select ID, Tel From Telephones Where CustomerID={0}", _Id));
                msg.PleasewaitShow((q) =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            Dispatcher.InvokeIfRequired(() =>
                            {
                                MessageBox.Show(e1.Result.LastErrorMessage);
                            });
                            return;
                        }

                        // True only when a Cards row with this ID came back; the controls are
                        // filled only in that case.
                        result = (e1.Result.Gets[0].Table.Rows.Count > 0);
                        if (result)
                        {
                            Dispatcher.InvokeIfRequired(() =>
                            {
                                DataRow dr = e1.Result.Gets[0].Table.Rows[0];
                                Nametext._Text = dr["Name"].ToString();
                                LineDiscount._Text = dr["LineDiscount"].ToString();
                                ExtraDiscount._Text = dr["Extra_Discount"].ToString();
                                ExtraCharge._Text = dr["Extra_Charge"].ToString();

                                // The sale type name comes from the PricingID; First() throws if
                                // SaleingTypeDataTable has no row with that ID.
                                var thisSaleTypeDrs = Settings.SaleingTypeDataTable.Select($"ID={dr["PricingID"]}");

                                SalesType.Tag = dr["PricingID"].ToString();
                                SalesType.Text = thisSaleTypeDrs.First()["Type"].ToString();
                                // Then.Gets[0] holds the payment method name and Then.Gets[1] the
                                // sales rep name. An empty result leaves the control blank, and
                                // Save's validation then asks for a value.
                                if (e1.Result.Gets[0].Then.Gets[0].Rows.Count > 0)
                                {
                                    PaymentMethod._ID = dr["MethodOfPaymentID"].ToInt();
                                    PaymentMethod._Text = e1.Result.Gets[0].Then.Gets[0].Rows[0]["Name"].ToString();
                                }
                                if (e1.Result.Gets[0].Then.Gets[1].Rows.Count > 0)
                                {
                                    SalesDelegate._ID = dr["SalesRepID"].ToInt();
                                    SalesDelegate._Text = e1.Result.Gets[0].Then.Gets[1].Rows[0]["Name"].ToString();
                                }
                                VatEnabled.IsChecked = dr["Taxable"].ToBool();
                                Address.Text = dr["AddressDetails"].ToString();
                                District._Text = dr["District"].ToString();
                                City._Text = dr["City"].ToString();

                                foreach (DataRow tel in e1.Result.Gets[1].Table.Rows)
                                {
                                    // Loading the stored telephone IDs lets Save tell existing
                                    // numbers (nonzero ID) from numbers added in this session (ID
                                    // 0).
                                    TelephonesList.Add(tel["ID"].ToInt(), tel["Tel"].ToString());
                                }
                                
                                // A NULL AttachedBranchID prints as an empty string, so any text
                                // means a branch is set. It is shown only if that branch is among
                                // Settings.Branches.
                                if (dr["AttachedBranchID"].ToString().Length > 0)
                                {
                                    var _branch = Settings.Branches.Where(o => o.ID.Equals(dr["AttachedBranchID"].ToInt())).FirstOrDefault();
                                    if (_branch != null)
                                    {
                                        AttachedBranch._ID = dr["AttachedBranchID"].ToInt();
                                        AttachedBranch._Text = _branch.BranchName;
                                    }
                                }

                                TaxRegistrationNumber._Text = dr["TaxRegistrationNumber"].ToString();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    };

                    bulk.Execute("", "", false, true);
                }, q =>
                {

                });
            }
            return result;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each failed check returns before any SQL is built, so a save writes either
            // everything or nothing.
            if (!Nametext.IsVaildated(controlsValidationEnum.sString, Nametext)) return;
            if (!SalesType.IsVaildated(controlsValidationEnum.sString, SalesTypeTitle, SalesTypeButton)) return;
            if (!PaymentMethod.IsVaildated(controlsValidationEnum.sString, PaymentMethod)) return;
            if (!SalesDelegate.IsVaildated(controlsValidationEnum.sString, SalesDelegate)) return;
            if (!District.IsVaildated(controlsValidationEnum.sString, District)) return;
            if (!City.IsVaildated(controlsValidationEnum.sString, City)) return;

            if (_Id == 0)
            {
                var bulk = new IdeaBulkSql(true, true, true);
                if (bulk.OpenConnection(false))
                {
                    // An AttachedBranch._ID of 0 is stored as NULL, and an unchecked or
                    // indeterminate VAT box as 0. A new card starts with Credit and
                    // CreditAddOnFees at 0 and IsCustomer and IsActive at 1.
                    bulk.Exec("Insert Into Cards (Name, AddressDetails, Credit, District, PricingID, MethodOfPaymentID, SalesRepID, City, Extra_Discount, Extra_Charge, LineDiscount, CreditAddOnFees, Taxable, AttachedBranchID, TaxRegistrationNumber, IsCustomer, IsActive) Values " +
                        $"('{SqlText(Nametext._Text)}', '{SqlText(Address.Text)}', 0, '{SqlText(District._Text)}', {SalesType.Tag}, {PaymentMethod._ID}, {SalesDelegate._ID}, '{SqlText(City._Text)}', {SqlNumber(ExtraDiscount._Text)}, {SqlNumber(ExtraCharge._Text)}, {SqlNumber(LineDiscount._Text)}, 0, {(VatEnabled.IsChecked == true ? 1 : 0)}, {(AttachedBranch._ID == 0 ? "NULL" : AttachedBranch._ID.ToString())}, '{SqlText(TaxRegistrationNumber._Text)}', 1, 1)");
                    // Re-reads the new card through the cached customers query narrowed to the new
                    // ID, so the local cache gets the values exactly as the database stored them.
                    bulk.Then(CacheHandler.CacheIdentifiers["customersWholeSales"] + " And ID=<LastInsertedID>");

                    foreach (var tel in TelephonesList._Values)
                    {
                        // Each telephone is chained under the insert and takes the new card's ID
                        // through <LastInsertedID>.
                        bulk.Then($"INSERT INTO Telephones (CustomerID, Tel) Values (<LastInsertedID>, '{SqlText(tel.value)}')");
                    }

                    msg.PleasewaitShow((q) =>
                    {
                        bulk.Results += (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                Dispatcher.InvokeIfRequired(() =>
                                {
                                    MessageBox.Show(e1.Result.LastErrorMessage);
                                });
                                return;
                            }
                            
                            Dispatcher.InvokeIfRequired(() =>
                            {
                                DataRow dr = ItemsLoader.customersWholeSales.NewRow();
                                // The row returned by the cache query chained at the insert.
                                var dr2 = e1.Result.Execs[0].Then.Gets[0].Rows[0];//insert customer and get customer row
                                dr["id"] = dr2["id"];
                                dr["name"] = dr2["name"];
                                dr["City"] = dr2["City"];
                                dr["District"] = dr2["District"];
                                dr["Credit"] = 0;
                                dr["Extra_Charge"] = dr2["Extra_Charge"];
                                dr["Extra_Discount"] = dr2["Extra_Discount"];
                                dr["LineDiscount"] = dr2["LineDiscount"];
                                dr["CreditAddOnFees"] = dr2["CreditAddOnFees"];
                                dr["MethodOfPaymentID"] = dr2["MethodOfPaymentID"];
                                dr["PricingID"] = dr2["PricingID"];
                                dr["SalesRepID"] = dr2["SalesRepID"];
                                dr["Taxable"] = dr2["Taxable"];
                                dr["IsActive"] = 1;
                                dr["IsCustomer"] = 1;
                                dr["AddressDetails"] = dr2["AddressDetails"];
                                dr["AttachedBranchID"] = dr2["AttachedBranchID"];
                                dr["TaxRegistrationNumber"] = dr2["TaxRegistrationNumber"];
                                // Adding the row and then accepting changes leaves the cached
                                // table holding it as an unchanged row.
                                ItemsLoader.customersWholeSales.Rows.Add(dr);
                                ItemsLoader.customersWholeSales.AcceptChanges();
                                // The browser table is recomputed after the cache changes, so a
                                // BranchCustomers browser sees the new customer if it is attached
                                // to a branch.
                                _BrowserRef._DataTableToUseOnTheFly = BrowserTable();
                                this.Close();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        };

                        bulk.Execute("", "customersWholeSales");
                    }, q =>
                    {

                    });
                }
            }
            else
            {
                var bulk = new IdeaBulkSql(true, true, true);
                if (bulk.OpenConnection(false))
                {
                    bulk.Exec($"Update Cards Set Name='{SqlText(Nametext._Text)}', AddressDetails='{SqlText(Address.Text)}', District='{SqlText(District._Text)}', PricingID={SalesType.Tag}, MethodOfPaymentID={PaymentMethod._ID}, SalesRepID={SalesDelegate._ID}, City='{SqlText(City._Text)}', Extra_Discount={SqlNumber(ExtraDiscount._Text)}, Extra_Charge={SqlNumber(ExtraCharge._Text)}, LineDiscount={SqlNumber(LineDiscount._Text)}, CreditAddOnFees=0, Taxable={(VatEnabled.IsChecked == true ? 1 : 0)}, AttachedBranchID={(AttachedBranch._ID == 0 ? "NULL" : AttachedBranch._ID.ToString())}, TaxRegistrationNumber='{SqlText(TaxRegistrationNumber._Text)}'" +
                        $" Where ID={_Id}");

                    // Numbers removed in the list are deleted by their stored IDs.
                    foreach (var tel in TelephonesList._Deleted)
                    {
                        bulk.Exec($"Delete From Telephones Where ID={tel.ID}");
                    }
                    foreach (var tel in TelephonesList._Values)
                    {
                        // Only numbers added in this session (ID 0) are inserted, and existing
                        // numbers are left as they are.
                        if (tel.ID == 0)
                        {
                            bulk.Exec($"INSERT INTO Telephones (CustomerID, Tel) Values ({_Id}, '{SqlText(tel.value)}')");
                        }
                    }
                    // The writes are committed before the re-read is queued, so the Get below
                    // reads the updated card.
                    bulk.Commit();
                    bulk.Get($"{CacheHandler.CacheIdentifiers["customersWholeSales"]} And ID={_Id}");
                    msg.PleasewaitShow((q) =>
                    {
                        bulk.Results += (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                Dispatcher.InvokeIfRequired(() =>
                                {
                                    MessageBox.Show(e1.Result.LastErrorMessage);
                                });
                                return;
                            }
                            Dispatcher.InvokeIfRequired(() =>
                            {
                                var dr2 = e1.Result.Gets[0].Table.Rows[0];
                                // If the cache holds no row for this ID, nothing is copied, but
                                // the browser table is still refreshed and the window closes.
                                DataRow dr = ItemsLoader.customersWholeSales.Select($"ID={_Id}").FirstOrDefault();
                                if (dr != null)
                                {
                                    dr["id"] = dr2["id"];
                                    dr["name"] = dr2["name"];
                                    dr["City"] = dr2["City"];
                                    dr["District"] = dr2["District"];
                                    // Unlike the insert path, Credit is taken from the database so
                                    // the card's current balance is kept.
                                    dr["Credit"] = dr2["Credit"];
                                    dr["Extra_Charge"] = dr2["Extra_Charge"];
                                    dr["Extra_Discount"] = dr2["Extra_Discount"];
                                    dr["LineDiscount"] = dr2["LineDiscount"];
                                    dr["CreditAddOnFees"] = dr2["CreditAddOnFees"];
                                    dr["MethodOfPaymentID"] = dr2["MethodOfPaymentID"];
                                    dr["PricingID"] = dr2["PricingID"];
                                    dr["SalesRepID"] = dr2["SalesRepID"];
                                    dr["Taxable"] = dr2["Taxable"];
                                    dr["IsActive"] = 1;
                                    dr["IsCustomer"] = 1;
                                    dr["AddressDetails"] = dr2["AddressDetails"];
                                    dr["AttachedBranchID"] = dr2["AttachedBranchID"];
                                    dr["TaxRegistrationNumber"] = dr2["TaxRegistrationNumber"];

                                    ItemsLoader.customersWholeSales.AcceptChanges();
                                }

                                _BrowserRef._DataTableToUseOnTheFly = BrowserTable();
                                this.Close();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        };

                        bulk.Execute("", "customersWholeSales");
                    }, q =>
                    {

                    });

                }
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SalesTypeButton_Click(object sender, RoutedEventArgs e)
        {
            // On confirm, the chosen ID goes into SalesType.Tag, which Save writes into the SQL
            // text unquoted as PricingID, and the Type text is shown.
            if (new IdeaMessage().Selector(Settings.SaleingTypeDataTable, "اختيار نوع التسعير", new List<string>() { "ID", "Type" }, new List<TextAlignment>() { TextAlignment.Center, TextAlignment.Left }, 0, 1, out int _SelectedValue, out string _SelectedText, "Type"))
            {
                SalesType.Tag = _SelectedValue.ToString();
                SalesType.Text = _SelectedText;
                (Keyboard.FocusedElement as FrameworkElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
