/*
 * Edits a credit customer in a WPF window. _Load reads the customer row, its telephones and all
 * category names in one batch and fills the form. SaveButton_Click checks the form, then inserts
 * or updates the customer and its telephones in one batch, choosing by whether _Id is 0. The three
 * discount values read at load are kept in fields so the save can tell whether a user without
 * discount rights changed them. After a successful save the in-memory Customers list is updated,
 * the customer is announced as JSON through IdeaSettings.Connection, and the window closes.
 * Category discounts are stored in one text column as "id:-:percent" entries, each ended by ":~:".
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public partial class CustomersCreditData : IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// Total, local and imported discounts as read by _Load. SaveButton_Click compares the
        /// edited values against these. If _Load has not run they keep their default of 0, so any
        /// non-zero discount counts as a change.
        /// </summary>
        private double loadedTotalDiscount;
        private double loadedLocalDiscount;
        private double loadedImportedDiscount;

        public CustomersCreditData()
        {
            InitializeComponent();

            // For Egypt the tax registration field is limited to 9 characters. Other countries
            // keep the control's own limit.
            if (Settings.Country == "Egypt")
            {
                TaxRegistrationNumber._MaxLength = 9;
            }

            // The column names given here are the keys that _SetCellValue and _GetCellValue use
            // later in this class. CategoryID has width 0, so it holds the id the save needs
            // without taking up visible space.
            CategoriesDiscount._AddColumn("categoryName", "CategoryName", 120);
            CategoriesDiscount._AddColumn("", "CategoryID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Left, false);
            CategoriesDiscount._AddColumn("discountPercent", "DiscountPercent", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center);
        }

        /// <summary>
        /// Focusing at Loaded priority puts the call after the window's layout has run, so the Name
        /// box can take focus when the window opens.
        /// </summary>
        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.InvokeIfRequired(() =>
            {
                Name.Focus();
            }, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// 0 means a new customer, and the save then inserts. Any other value is the Customers row
        /// ID that _Load reads and the save updates.
        /// </summary>
        public int _Id { get; set; }

        public IdeaBrowser _BrowserRef { get; set; }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal. Null becomes
        /// an empty string. For example O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private static string SqlNumber(string value)
        {
            return value.ToDouble().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns false when the connection cannot be opened, any query fails, or no customer row
        /// matches _Id. The value returned is whatever retResult holds when PleasewaitShow returns.
        /// </summary>
        public bool _Load()
        {
            var retResult = true;
            var bulk = new IdeaBulkSql(true, false, false);
            msg.PleasewaitShow(x =>
            {
                if (bulk.OpenConnection())
                {
                    // The handler reads results by position, so these three Get calls must stay in
                    // this order: customer, telephones, categories.
                    bulk.Get(string.Format(@"
Select Name, IsCreditCustomer, IsInsurance, MayHaveSub, Credit, CreditAddOnFees, CreditConditions, CreditLimit, CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, Discount,
	CreditPercentToPayAfterDiscount, BranchID, LocalLineDiscount, ImportedLineDiscount, IsVatEnabled, DisableSelling, TaxRegistrationNumber, CanExceedDiscount, OffersEnabled, HandleSalesAsCash,
    CanExceedBalancePaymentInSales, OnlyUseInOwnerBranch, CategoriesDiscount
    From Customers Where ID={0}
", _Id));

                    bulk.Get($"Select Id, Tel From CustomersTelephones Where CustomerID={_Id}");

                    // All categories are fetched so the ids stored in CategoriesDiscount can be
                    // shown by name in the grid.
                    bulk.Get("Select ID, Name From Categories");

                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            var customersTable = e1.Result.Gets[0].Table;
                            var telephonesTable = e1.Result.Gets[1].Table;
                            var cats = e1.Result.Gets[2].Table;

                            if (customersTable.Rows.Count > 0)
                            {
                                var dr = customersTable.Rows[0];
                                // The form controls are filled on the UI thread, because the
                                // Results handler may run on another thread.
                                this.Dispatcher.InvokeIfRequired(() =>
                                {
                                    Name._Text = dr["Name"].ToString();
                                    MayHaveSub.IsChecked = dr["MayHaveSub"].ToBool();
                                    IsVatEnabled.IsChecked = dr["IsVatEnabled"].ToBool();
                                    DisableSelling.IsChecked = dr["DisableSelling"].ToBool();
                                    IsInsurance.IsChecked = dr["IsInsurance"].ToBool();

                                    LocalDiscount._Text = dr["LocalLineDiscount"].ToString();
                                    ImportedDiscount._Text = dr["ImportedLineDiscount"].ToString();

                                    loadedTotalDiscount = dr["Discount"].ToDouble();
                                    loadedLocalDiscount = dr["LocalLineDiscount"].ToDouble();
                                    loadedImportedDiscount = dr["ImportedLineDiscount"].ToDouble();
                                    AddFixedFees._Text = dr["CreditAddOnFees"].ToString();

                                    ContractTerms.Text = dr["CreditConditions"].ToString();

                                    CreditLimit._Text = dr["CreditLimit"].ToString();
                                    TicketTotalLimit._Text = dr["CreditMaximumTicketVolume"].ToString();
                                    MinimumPaymentBeforeDiscount._Text = dr["CreditPercentToPayBeforeDiscount"].ToString();
                                    TotalDiscount._Text = dr["Discount"].ToString();
                                    MinimumPaymentAfterDiscount._Text = dr["CreditPercentToPayAfterDiscount"].ToString();
                                    TaxRegistrationNumber._Text = dr["TaxRegistrationNumber"].ToString();

                                    CanExceedDiscount.IsChecked = dr["CanExceedDiscount"].ToBool();
                                    OffersEnabled.IsChecked = dr["OffersEnabled"].ToBool();
                                    HandleSalesAsCash.IsChecked = dr["HandleSalesAsCash"].ToBool();
                                    CanExceedBalancePaymentInSales.IsChecked = dr["CanExceedBalancePaymentInSales"].ToBool();

                                    // The owner branch is filled in only if the stored BranchID
                                    // matches a branch in Settings.Branches. Otherwise OwnerBranch
                                    // stays empty, and a later save writes null for it.
                                    var branch = Settings.Branches.Where(o => o.ID.Equals(dr["BranchID"].ToInt()));
                                    if (branch.Any())
                                    {
                                        OwnerBranch._ID = e1.Result.Gets[0].Table.Rows[0]["BranchID"].ToInt();
                                        OwnerBranch._Text = branch.FirstOrDefault().BranchName;
                                    }

                                    OnlyUseInOwnerBranch.IsChecked = dr["OnlyUseInOwnerBranch"].ToBool();

                                    // Splitting "3:-:10:~:7:-:5:~:" on ":~:" gives "3:-:10" and
                                    // "7:-:5". RemoveEmptyEntries drops the empty piece after the
                                    // trailing separator, so the grid gets 2 rows.
                                    var categoryDiscounts = dr["CategoriesDiscount"].ToString().Split(new[] {":~:"}, StringSplitOptions.RemoveEmptyEntries);
                                    CategoriesDiscount._Rows = categoryDiscounts.Length;
                                    for (int i = 0; i < categoryDiscounts.Length; i++)
                                    {
                                        // categoryDiscount[0] is the category id and
                                        // categoryDiscount[1] is its percent. "3:-:10" gives id 3
                                        // with 10 percent.
                                        var categoryDiscount = categoryDiscounts[i].Split(new[] {":-:"}, StringSplitOptions.None);

                                        var catRow = cats.AsEnumerable().Where(row => row.Field<int>("ID") == categoryDiscount[0].ToInt());
                                        // If the id is not found in Categories, that grid row
                                        // keeps its size slot but no values are set in it.
                                        if (catRow.Any())
                                        {
                                            CategoriesDiscount._SetCellValue(i, "CategoryName", catRow.First().Field<string>("Name"));
                                            CategoriesDiscount._SetCellValue(i, "CategoryID", categoryDiscount[0]);
                                            CategoriesDiscount._SetCellValue(i, "DiscountPercent", categoryDiscount[1]);
                                        }
                                    }

                                    // Each telephone is added with its database Id. The save reads
                                    // those ids: a non-zero ID marks an existing number, and 0
                                    // marks a new one.
                                    foreach (DataRow row in telephonesTable.Rows)
                                    {
                                        Telephones.Add(row["Id"].ToInt(), row["Tel"].ToString());
                                    }
                                });
                            }
                            else
                            {
                                retResult = false;
                            }
                        }
                        else
                        {
                            retResult = false;
                        }
                    };


                    bulk.Execute();
                }
                else
                    retResult = false;
            }, x => { });
            return retResult;
        }

        /// <summary>
        /// One message helper is shared by the load wait dialog, the save wait dialog and the
        /// confirmation prompts.
        /// </summary>
        private readonly IdeaMessage msg = new IdeaMessage();
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks below run in order, and each one stops the save at its first failure,
            // before any database work starts.
            if (!Name.IsVaildated(controlsValidationEnum.sString, Name))
                return;


            if (OnlyUseInOwnerBranch.IsChecked == true)
            {
                if (!OwnerBranch.IsVaildated(controlsValidationEnum.sString, OwnerBranch))
                    return;
            }

            // At most one of the two minimum-payment percentages may be positive. For example, 20
            // before discount with 0 after is accepted, but 20 and 30 is rejected.
            if (MinimumPaymentBeforeDiscount._Text.ToDouble() > 0 && MinimumPaymentAfterDiscount._Text.ToDouble() > 0)
            {
                msg.MessageBox("customerDiscountBeforeAndAfterViolation".Translate());
                MinimumPaymentBeforeDiscount.Focus();
                return;
            }

            // Admins and users with CanModifyCustomerDiscounts skip this check. Any other user is
            // blocked if any of the three discounts differs from its loaded value.
            if (!Users.CurrentUser.IsAdmin)
            {
                if (!Users.CurrentUser.CanModifyCustomerDiscounts)
                {
                    if (loadedTotalDiscount != TotalDiscount._Text.ToDouble() || loadedLocalDiscount != LocalDiscount._Text.ToDouble() || loadedImportedDiscount != ImportedDiscount._Text.ToDouble())
                    {
                        msg.MessageBox("notAllowedModifyCustomerDiscount".Translate() ?? "");
                        return;
                    }
                }
            }

            if (HandleSalesAsCash.IsChecked == true && IsInsurance.IsChecked == true)
            {
                HandleSalesAsCash.Focus();
                msg.MessageBox("notAllowedToCheckInsuranceAndCashSales".Translate() ?? "");
                return;
            }

            // Cash-handled sales require the after-discount minimum payment to be exactly 100
            // percent.
            if ((HandleSalesAsCash.IsChecked == true) && MinimumPaymentAfterDiscount._Text.ToDouble() != 100)
            {
                MinimumPaymentAfterDiscount.Focus();
                msg.MessageBox("cashSalesMustPayFullAmount".Translate() ?? "");
                return;
            }

            // Builds the same encoding that _Load parses. Grid rows (3, 10) and (7, 5) become
            // "3:-:10:~:7:-:5:~:".
            var categoriesDiscount = "";
            for (int i = 0; i < CategoriesDiscount._Rows; i++)
            {
                categoriesDiscount += CategoriesDiscount._GetCellValue(i, "CategoryID") + ":-:" + CategoriesDiscount._GetCellValue(i, "DiscountPercent") + ":~:";
            }

            msg.PleasewaitShow(x =>
            {
                // The batch is built inside the dispatcher call because it reads form controls.
                // Execute runs only after every statement has been queued.
                var bulk = new IdeaBulkSql(true, false, true, "CreditCustomerSave");
                if (bulk.OpenConnection())
                {
                    this.Dispatcher.InvokeIfRequired(() =>
                    {
                        if (_Id == 0)
                        {
                            // The insert fixes IsCreditCustomer to 1 and Credit to 0. BranchID is
                            // written as null when the owner branch text is empty.
                            bulk.Exec(
                                string.Format(@"Insert Into Customers (
Name, IsCreditCustomer, IsInsurance, MayHaveSub, Credit, CreditAddOnFees, CreditConditions, CreditLimit, CreditMaximumTicketVolume, CreditPercentToPayBeforeDiscount, Discount, 
CreditPercentToPayAfterDiscount, BranchID, LocalLineDiscount, ImportedLineDiscount, IsVatEnabled, DisableSelling, TaxRegistrationNumber, CanExceedDiscount, OffersEnabled, HandleSalesAsCash,
CanExceedBalancePaymentInSales, OnlyUseInOwnerBranch, CategoriesDiscount)
Values ('{0}', 1, {1}, {2}, 0, {3}, '{4}', {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, '{15}', {16}, {17}, {18}, {19}, {20}, '{21}')", 
                                    SqlText(Name._Text), 
                                    IsInsurance.IsChecked == true ? 1 : 0, 
                                    MayHaveSub.IsChecked == true ? 1 : 0, 
                                    SqlNumber(AddFixedFees._Text), 
                                    SqlText(ContractTerms.Text), SqlNumber(CreditLimit._Text), SqlNumber(TicketTotalLimit._Text), 
                                    SqlNumber(MinimumPaymentBeforeDiscount._Text), SqlNumber(TotalDiscount._Text),
                                    SqlNumber(MinimumPaymentAfterDiscount._Text), OwnerBranch._Text.Length > 0 ? OwnerBranch._ID.ToString() : "null",
                                    SqlNumber(LocalDiscount._Text), SqlNumber(ImportedDiscount._Text), IsVatEnabled.IsChecked == true ? 1 : 0, DisableSelling.IsChecked == true ? "1" : "0", SqlText(TaxRegistrationNumber._Text),
                                    CanExceedDiscount.IsChecked == true ? "1" : "0", OffersEnabled.IsChecked == true ? "1" : "0", HandleSalesAsCash.IsChecked == true ? "1" : "0",
                                    CanExceedBalancePaymentInSales.IsChecked == true ? "1" : "0", OnlyUseInOwnerBranch.IsChecked == true ? "1" : "0", SqlText(categoriesDiscount)
                                ));

                            // The new customer's id is not known while these statements are
                            // queued, so each follow-up insert carries the <LastInsertedID> token
                            // instead of a number. Telephones are cut to their first 17
                            // characters; a 20-character number keeps its first 17.
                            foreach (var telephone in this.Telephones._Values.ToArray())
                            {
                                bulk.Then("Insert Into CustomersTelephones (CustomerID, Tel) Values (<LastInsertedID>, '" + SqlText(telephone.value.Substring(0, telephone.value.Length > 17 ? 17 : telephone.value.Length)) + "')");
                            }
                        }
                        else
                        {
                            // The update also sets IsActive=1 and does not touch IsCreditCustomer
                            // or Credit.
                            bulk.Exec(string.Format(@"Update Customers Set Name='{0}', IsInsurance={1}, MayHaveSub={2}, CreditAddOnFees={3}, CreditConditions='{4}', CreditLimit={5},
CreditMaximumTicketVolume={6}, CreditPercentToPayBeforeDiscount={7}, Discount={8}, CreditPercentToPayAfterDiscount={9}, LocalLineDiscount={10},
ImportedLineDiscount={11}, IsVatEnabled={12}, IsActive=1, DisableSelling={13}, TaxRegistrationNumber='{14}', CanExceedDiscount={15}, OffersEnabled={16}, HandleSalesAsCash={17},
CanExceedBalancePaymentInSales={18}, BranchID={19}, OnlyUseInOwnerBranch={20}, CategoriesDiscount='{21}' Where Id={22}",
                                SqlText(Name._Text), IsInsurance.IsChecked == true ? 1 : 0, MayHaveSub.IsChecked == true ? 1 : 0, SqlNumber(AddFixedFees._Text), SqlText(ContractTerms.Text), SqlNumber(CreditLimit._Text),
                                SqlNumber(TicketTotalLimit._Text), SqlNumber(MinimumPaymentBeforeDiscount._Text), SqlNumber(TotalDiscount._Text), SqlNumber(MinimumPaymentAfterDiscount._Text), SqlNumber(LocalDiscount._Text),
                                SqlNumber(ImportedDiscount._Text), IsVatEnabled.IsChecked == true ? 1 : 0, DisableSelling.IsChecked == true ? "1" : "0", SqlText(TaxRegistrationNumber._Text), CanExceedDiscount.IsChecked == true ? "1" : "0", 
                                OffersEnabled.IsChecked == true ? "1" : "0", HandleSalesAsCash.IsChecked == true ? "1" : "0", CanExceedBalancePaymentInSales.IsChecked == true ? "1" : "0",
                                OwnerBranch._Text.Length > 0 ? OwnerBranch._ID.ToString() : "null", OnlyUseInOwnerBranch.IsChecked == true ? "1" : "0", SqlText(categoriesDiscount), _Id));

                            // Numbers removed in the list box are deleted by their row ID.
                            foreach (var telephone in this.Telephones._Deleted)
                            {
                                bulk.Then(string.Format("Delete from CustomersTelephones Where ID={0}", telephone.ID));
                            }

                            // Only numbers with ID 0, meaning added in this session, are inserted.
                            // Existing numbers are left as they are.
                            foreach (var telephone in this.Telephones._Values)
                            {
                                if (telephone.ID == 0)
                                {
                                    bulk.Then(string.Format("Insert Into CustomersTelephones (CustomerID, Tel) Values ({0}, '{1}')", _Id, SqlText(telephone.value.Substring(0, telephone.value.Length > 17 ? 17 : telephone.value.Length))));
                                }
                            }
                        }
                        
                        bulk.Results += (s1, e1) =>
                        {
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                // On failure only an error message is shown, and the window stays
                                // open with the user's edits.
                                if (!e1.Result.IsSuccessful)
                                {
                                    msg.MessageBox("errorSavingData".Translate());
                                    return;
                                }

                                var added = 0;
                                var telephones = new List<Customers.TelephoneClass>() ;
                                foreach (var telephone in this.Telephones._Values.ToArray())
                                {
                                    added++;

                                    // A new number's RowID is taken from the follow-up exec
                                    // results by position. For a new customer with 3 numbers,
                                    // Then.Execs has 3 entries, and added 1, 2, 3 gives indexes
                                    // 3-1-3+1=0, 1 and 2: one per insert, in list order.
                                    telephones.Add(new Customers.TelephoneClass
                                    {
                                        Tel = telephone.value, 
                                        RowID = telephone.ID != 0 ? telephone.ID : e1.Result.Execs[0].Then.Execs[e1.Result.Execs[0].Then.Execs.Count - 1 - this.Telephones._Values.Count + added].LastInsertedID.ToInt()
                                    });
                                }

                                var addresses = new List<Customers.AddressClass>();
                                
                                // Rebuilds the category discounts from the grid as id to percent.
                                // Dictionary.Add throws if two rows share the same category id.
                                var categoriesDiscountNew = new Dictionary<int, double>();
                                for (var i = 0; i < CategoriesDiscount._Rows; i++)
                                {
                                    categoriesDiscountNew.Add(CategoriesDiscount._GetCellValue(i, "CategoryID").ToInt(), CategoriesDiscount._GetCellValue(i, "DiscountPercent").ToDouble());
                                }

                                // Only one calculation, built from the form fields, is sent with
                                // the customer.
                                var calculations = new List<Customers.CalculationClass>()
                                {
                                    new Customers.CalculationClass
                                    {
                                        Discount = TotalDiscount._Text.ToDouble(), LocalLineDiscount = LocalDiscount._Text.ToDouble(), ImportedLineDiscount = ImportedDiscount._Text.ToDouble(), 
                                        IsVatEnabled = IsVatEnabled.IsChecked == true, DisableSelling = DisableSelling.IsChecked == true, OffersEnabled = OffersEnabled.IsChecked == true, CanExceedBalancePaymentInSales = CanExceedBalancePaymentInSales.IsChecked == true, CanExceedDiscount = CanExceedDiscount.IsChecked == true,
                                        CreditLimit = CreditLimit._Text.ToDouble(), CreditAddOnFees = AddFixedFees._Text.ToDouble(), CreditConditions = ContractTerms.Text, CreditMaximumTicketVolume = TicketTotalLimit._Text.ToDouble(),
                                        CreditPercentToPayAfterDiscount = MinimumPaymentAfterDiscount._Text.ToDouble(), CreditPercentToPayBeforeDiscount = MinimumPaymentBeforeDiscount._Text.ToDouble(),
                                        HandleSalesAsCash = HandleSalesAsCash.IsChecked == true, MayHaveSub = MayHaveSub.IsChecked == true, CategoriesDiscount = categoriesDiscountNew
                                    }
                                };

                                // For an insert, the id comes from the first exec's
                                // LastInsertedID, which is the Customers insert.
                                var customer = new Customers.CustomerClass
                                {
                                    Id = _Id == 0 ? e1.Result.Execs[0].LastInsertedID.ToInt() : _Id,
                                    Name = Name._Text,
                                    IsDeliveryCustomer = false, IsCreditCustomer = true, IsInsurance = IsInsurance.IsChecked == true,
                                    
                                    TaxRegistrationNumber = TaxRegistrationNumber._Text,
                                    IsLoyaltyEnabled = false,
                                    BranchId = OwnerBranch._ID,
                                    Credit = 0,
                                    Addresses = addresses,
                                    Telephones = telephones,
                                    Calculations = calculations,
                                    OnlyUseInOwnerBranch = OnlyUseInOwnerBranch.IsChecked == true,
                                    IsActive = true
                                };

                                // The in-memory customer list is updated in place if the id is
                                // already there, and otherwise gets the new entry.
                                if (Customers.Exists(customer.Id))
                                    Customers.Update(customer, false);
                                else
                                    Customers.Add(customer);

                                var serializedCustomer = Newtonsoft.Json.JsonConvert.SerializeObject(customer);
                                // The customer is sent as "custm" followed by its JSON, with "*"
                                // as the target.
                                IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "custm" + serializedCustomer, "*");

                            
                                Close();
                            });
                        };

                        bulk.Execute();
                    });
                }
            }, x => {}); 
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// If the number already belongs to a known customer, setting IsCancel rejects the add, and
        /// the first match's name is shown. Focus moves to SaveButton in both cases.
        /// </summary>
        private void Telephones_OnNewValueAdd(object sender, IdeaListBox.ListBoxEventArgs e)
        {
            List<Customers.CustomerClass> customer;
            if (Customers.TryGetCustomer(Customers.SearchType.ByTelephone, e.Value, out customer))
            {
                var idea = new IdeaMessage();
                idea.MessageBox("This telephone number registered under customer name " + customer[0].Name);
                e.IsCancel = true;
            }

            SaveButton.Focus();
        }

        /// <summary>
        /// The grid itself is handed to the modal dialog, so the dialog can work on its rows
        /// directly.
        /// </summary>
        private void AddCategoryDiscount_Click(object sender, RoutedEventArgs e)
        {
            new CustomersCreditDataAddCategory()
            {
                _CategoriesDiscountGridRef = CategoriesDiscount
            }.ShowDialog();
        }

        /// <summary>
        /// Does nothing when the grid is empty or has no selected row. Otherwise it asks for
        /// confirmation, showing the selected category name.
        /// </summary>
        private void DeleteCategoryDiscount_Click(object sender, RoutedEventArgs e)
        {
            if (CategoriesDiscount._Rows <= 0)
                return;

            if (CategoriesDiscount._SelectedRow < 0)
                return;

            if (msg.Confirm("deleteConfirm".Translate() + "\n" + CategoriesDiscount._GetCellValue(CategoriesDiscount._SelectedRow, "CategoryName")))
            {
                CategoriesDiscount._DeleteRow(CategoriesDiscount._SelectedRow);
            }
        }

        /// <summary>
        /// Each new tab is named from the current tab count. With 2 tabs present, the new one is
        /// headed "T3".
        /// </summary>
        private void AddCalculation_Click(object sender, RoutedEventArgs e)
        {
            var tab = new TabItemBottom();
            tab.Header = $"T{CalculationsTab.Items.Count +1}";
            CalculationsTab.Items.Add(tab);
        }
    }
}
