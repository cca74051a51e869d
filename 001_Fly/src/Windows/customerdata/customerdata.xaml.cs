/*
 * Lets the user create or edit one customer: name, loyalty and delivery flags, three discounts,
 * tax number, owning branch, one delivery address and a list of telephones. _Load reads the
 * customer, its addresses and its telephones in one batch and fills the controls. It also keeps
 * the loaded discounts, delivery charge and address row ID in fields. SaveButton_Click validates
 * the form and checks the user's discount and delivery-charge rights against those loaded values.
 * It then queues an insert or an update batch. On success it rebuilds the customer object from the
 * form and the generated IDs, updates the in-memory Customers store, announces the change and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using Newtonsoft.Json;

namespace Fly;

public partial class CustomerData : IBrowserDataWindow
{
    /// <summary>
    /// Row ID of the customer's address as loaded, or 0 when none was loaded; on save, 0 leads to
    /// an insert and anything else to an update of that row.
    /// </summary>
    private int loadedAddress;
    /// <summary>
    /// Discount values as read from the database, kept so that saving can tell whether a user
    /// without discount rights changed them; they stay 0 for a new customer.
    /// </summary>
    private double loadedTotalDiscount;
    private double loadedLocalDiscount;
    private double loadedImportedDiscount;
    /// <summary>
    /// Delivery charge ID as stored, where 0 means none; saving accepts this value even for users
    /// who may not change delivery charges.
    /// </summary>
    private int loadedDeliveryCharges;
    /// <summary>
    /// Customer ID to load or update; 0 means a new customer, and after a successful insert it is
    /// set to the generated ID.
    /// </summary>
    public int _Id { private get; set; }
    public IdeaBrowser _BrowserRef { get; set; }
    internal iAcceptCustomer _ParentForNewCustomer { get; set; }

    /// <summary>
    /// Makes text usable inside a single-quoted SQL literal by doubling every apostrophe; null
    /// becomes an empty literal, so O'Neil is written as 'O''Neil'.
    /// </summary>
    private static string SqlText(string value)
    {
        return (value ?? "").Replace("'", "''");
    }

    /// <summary>
    /// Re-renders a typed number with the invariant culture, so the SQL always gets a '.' decimal
    /// separator whatever the user's locale.
    /// </summary>
    private static string SqlNumber(string value)
    {
        return value.ToDouble().ToString(CultureInfo.InvariantCulture);
    }

    public bool _Load()
    {
        // Set only inside the Results handler, so this method returns true only if that handler
        // ran with a successful result before PleasewaitShow returned.
        var retResult = false;
        new IdeaMessage().PleasewaitShow(p =>
        {
            var bulk = new IdeaBulkSql(true, false, false, "");
            if (bulk.OpenConnection(false))
            {
                // The handler reads results by position: Gets[0] is this customer row, Gets[1] its
                // addresses and Gets[2] its telephones, in the order of these Get calls.
                bulk.Get($"Select Name, IsLoyalityEnabled, IsDeliveryCustomer, Discount, LocalLineDiscount, ImportedLineDiscount, TaxRegistrationNumber, BranchID From Customers Where ID={_Id}");
                bulk.Get($"Select Building, Street, District, Floor, Appartment, ExtraAddressInformation, City, PreferedBranchID, ID, Isnull(DeliveryChargeID, 0) DeliveryChargeID From CustomersAddresses Where CustomerID={_Id}");
                bulk.Get($"Select Id, Tel From CustomersTelephones Where CustomerID={_Id}");
                bulk.Results += (s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        // Results may arrive off the UI thread, so every control update is
                        // marshalled through the dispatcher.
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            CustomerName._Text = e1.Result.Gets[0].Table.Rows[0]["Name"].ToString();
                            TotalDiscount._Text = e1.Result.Gets[0].Table.Rows[0]["Discount"].ToString();
                            LocalDiscount._Text = e1.Result.Gets[0].Table.Rows[0]["LocalLineDiscount"].ToString();
                            ImportedDiscount._Text = e1.Result.Gets[0].Table.Rows[0]["ImportedLineDiscount"].ToString();
                            loadedTotalDiscount = e1.Result.Gets[0].Table.Rows[0]["Discount"].ToDouble();
                            loadedLocalDiscount = e1.Result.Gets[0].Table.Rows[0]["LocalLineDiscount"].ToDouble();
                            loadedImportedDiscount = e1.Result.Gets[0].Table.Rows[0]["ImportedLineDiscount"].ToDouble();
                            IsRewardsEnabled.IsChecked = e1.Result.Gets[0].Table.Rows[0]["IsLoyalityEnabled"].ToBool();
                            IsDeliveryCustomer.IsChecked = e1.Result.Gets[0].Table.Rows[0]["IsDeliveryCustomer"].ToBool();
                            TaxRegistrationNumber._Text = e1.Result.Gets[0].Table.Rows[0]["TaxRegistrationNumber"].ToString();
                            // The owning branch is shown only if its ID matches a known branch;
                            // otherwise the constructor's default of the current branch stays.
                            var branch = Settings.Branches.Where(o => o.ID.Equals(e1.Result.Gets[0].Table.Rows[0]["BranchID"].ToInt()));
                            if (branch.Any())
                            {
                                OwnerBranch._ID = e1.Result.Gets[0].Table.Rows[0]["BranchID"].ToInt();
                                OwnerBranch._Text = branch.FirstOrDefault().BranchName;
                            }
                            // Address fields load only for a delivery customer with at least one
                            // address row, and only the first row is used; otherwise loadedAddress
                            // stays 0.
                            if (e1.Result.Gets[0].Table.Rows[0]["IsDeliveryCustomer"].ToBool() && e1.Result.Gets[1].Table.Rows.Count > 0)
                            {
                                Building._Text = e1.Result.Gets[1].Table.Rows[0]["Building"].ToString();
                                Street._Text = e1.Result.Gets[1].Table.Rows[0]["Street"].ToString();
                                District._Text = e1.Result.Gets[1].Table.Rows[0]["District"].ToString();
                                Floor._Text = e1.Result.Gets[1].Table.Rows[0]["Floor"].ToString();
                                Appartment._Text = e1.Result.Gets[1].Table.Rows[0]["Appartment"].ToString();
                                ExtraAddressInformation._Text =
                                    e1.Result.Gets[1].Table.Rows[0]["ExtraAddressInformation"].ToString();
                                City._Text = e1.Result.Gets[1].Table.Rows[0]["City"].ToString();
                                var branch1 = Settings.Branches.Where(o =>
                                    o.ID.Equals(e1.Result.Gets[1].Table.Rows[0]["PreferedBranchID"].ToInt()));
                                if (branch1.Any())
                                {
                                    Branch._ID = branch1.FirstOrDefault().ID;
                                    Branch._Text = branch1.FirstOrDefault().BranchName;
                                }

                                // The selector first falls back to charge ID 1, read from row
                                // index ID-1 (ID 1 gives Rows[0]). A stored ID of 0 matches no
                                // charge row, so it shows as 1. Saving writes 1 back as 0, which
                                // keeps the round trip stable.
                                DeliveryChargeSelector._ID = 1;
                                DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
                                var deliveryCharges = Settings.DeliveryCharges.Select(string.Format("ID={0}", e1.Result.Gets[1].Table.Rows[0]["DeliveryChargeID"].ToInt()));
                                if (deliveryCharges.Any())
                                {
                                    DeliveryChargeSelector._ID = deliveryCharges[0]["ID"].ToInt();
                                    DeliveryChargeSelector._Text = deliveryCharges[0]["Name"].ToString();
                                }
                                loadedDeliveryCharges = e1.Result.Gets[1].Table.Rows[0]["DeliveryChargeID"].ToInt();
                                loadedAddress = e1.Result.Gets[1].Table.Rows[0]["ID"].ToInt();
                            }

                            foreach (DataRow rw in e1.Result.Gets[2].Table.Rows)
                            {
                                // Each telephone keeps its database ID, so saving can tell
                                // existing numbers (ID not 0) from numbers added in this session.
                                Telephones.Add(rw["Id"].ToInt(), rw["Tel"].ToString());
                            }
                        });
                        retResult = true;
                    }
                };
                bulk.Execute();
            }
        }, p => { });

        return retResult;
    }

    public CustomerData()
    {
        // The defaults below apply to a new customer; _Load overwrites them when an existing
        // customer is opened.
        InitializeComponent();
        DeliveryChargeSelector._DataTableToUseOnTheFly = Settings.DeliveryCharges;
        DeliveryChargeSelector._ID = 1;
        DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
        IsRewardsEnabled.IsChecked = Settings.RewardsEnableForNewCustomers;
        Branch._ID = Settings.BranchCurrent.ID;
        Branch._Text = Settings.BranchCurrent.BranchName;
        OwnerBranch._ID = Settings.BranchCurrent.ID;
        OwnerBranch._Text = Settings.BranchCurrent.BranchName;
        // With only one branch there is nothing to choose, so the preferred-branch selector is
        // hidden and keeps the current branch.
        if (Settings.Branches.Count == 1)
        {
            Branch.Visibility = Visibility.Collapsed;
        }
    }

    private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
    {
        CustomerName.Focus();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        var msg = new IdeaMessage();
        // Validation stops at the first failing control. Address fields are required only for
        // delivery customers, and ExtraAddressInformation and City are never required.
        if (!Engines.IsVaildated(CustomerName, controlsValidationEnum.sString, CustomerName)) return;
        if (IsDeliveryCustomer.IsChecked.GetValueOrDefault())
        {
            if (!Engines.IsVaildated(Building, controlsValidationEnum.sString, Building)) return;
            if (!Engines.IsVaildated(Street, controlsValidationEnum.sString, Street)) return;
            if (!Engines.IsVaildated(District, controlsValidationEnum.sString, District)) return;
            if (!Engines.IsVaildated(Floor, controlsValidationEnum.sString, Floor)) return;
            if (!Engines.IsVaildated(Appartment, controlsValidationEnum.sString, Appartment)) return;
            if (!Engines.IsVaildated(Branch, controlsValidationEnum.sString, Branch)) return;
        }

        // At least one telephone is required for both new and existing customers.
        if (Telephones._Values.Count == 0)
        {
            msg.MessageBox(TranslateExtension.Translate("mustSupplyValid") + " " + TelephonesLabel.Text);
            Telephones.Focus();
            return;
        }

        // Compares the parsed text against the loaded values. For a new customer the loaded values
        // are 0, so entering a discount of 5 is refused for a user without the admin or discount
        // right.
        if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanModifyCustomerDiscounts)
        {
            if (loadedTotalDiscount != TotalDiscount._Text.ToDouble() ||
                loadedLocalDiscount != LocalDiscount._Text.ToDouble() ||
                loadedImportedDiscount != ImportedDiscount._Text.ToDouble())
            {
                msg.MessageBox(TranslateExtension.Translate("notAllowedModifyCustomerDiscount"));
                return;
            }
        }

        // For users who may not change delivery charges, the selection is accepted only if it is
        // 1, equals the loaded charge or equals the chosen branch's default charge. The fallback
        // default is 1 when the branch is unknown. Example: loaded 0, selector 1 passes; loaded 2,
        // selector 4, branch default 3 is refused.
        if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanModifyDeliveryCharges)
        {
            int DefaultDeliveryChargeID = 1;
            var branch = Settings.Branches.Where(o => o.ID.Equals(Branch._ID));
            if (branch.Any())
            {
                DefaultDeliveryChargeID = branch.FirstOrDefault().DefaultDeliveryChargeID;
            }
            if (DeliveryChargeSelector._ID != 1 && loadedDeliveryCharges != DeliveryChargeSelector._ID && DeliveryChargeSelector._ID != DefaultDeliveryChargeID)
            {
                msg.MessageBox(TranslateExtension.Translate("notAllowedModifyDeliveryCharges"));
                return;
            }
        }

        var bulk = new IdeaBulkSql(true, false, true, "Customer Save");
        if (bulk.OpenConnection(false))
        {
            // A new customer has no ID yet, so the follow-up statements refer to it through the
            // <LastInsertedID> token instead of _Id.
            if (_Id == 0)
            {
                bulk.Exec(
                    $"Insert Into Customers (Name, IsLoyalityEnabled, IsDeliveryCustomer, Discount, LocalLineDiscount, ImportedLineDiscount, BranchID, TaxRegistrationNumber) Values ('{SqlText(CustomerName._Text)}', {(IsRewardsEnabled.IsChecked.GetValueOrDefault() ? 1 : 0)}, {(IsDeliveryCustomer.IsChecked.GetValueOrDefault() ? 1 : 0)}, {SqlNumber(TotalDiscount._Text)}, {SqlNumber(LocalDiscount._Text)}, {SqlNumber(ImportedDiscount._Text)}, {OwnerBranch._ID}, '{SqlText(TaxRegistrationNumber._Text)}')");
                if (IsDeliveryCustomer.IsChecked.GetValueOrDefault())
                {
                    // Charge ID 1 is stored as 0, mirroring how _Load turns 0 back into 1.
                    bulk.Then(
                        $"Insert Into CustomersAddresses (CustomerID, Building, Street, District, Floor, Appartment, ExtraAddressInformation, City, PreferedBranchID, DeliveryChargeID) Values (<LastInsertedID>, '{SqlText(Building._Text)}', '{SqlText(Street._Text)}', '{SqlText(District._Text)}', '{SqlText(Floor._Text)}', '{SqlText(Appartment._Text)}', '{SqlText(ExtraAddressInformation._Text)}', '{SqlText(City._Text)}', {Branch._ID}, {(DeliveryChargeSelector._ID == 1 ? 0 : DeliveryChargeSelector._ID)})");
                }

                // Telephones are cut to their first 17 characters before storing, so a
                // 20-character entry keeps characters 1 to 17; the in-memory copy built after
                // saving keeps the full text.
                foreach (var r in Telephones._Values.ToArray())
                {
                    bulk.Then(
                        $"Insert Into CustomersTelephones (CustomerID, Tel) Values (<LastInsertedID>, '{SqlText(r.value.Substring(0, r.value.Length > 17 ? 17 : r.value.Length))}')");
                }
            }
            else
            {
                // For an existing customer the address is inserted if none was loaded, updated by
                // its row ID if one was, and deleted for all rows of the customer when the
                // delivery flag is cleared.
                bulk.Exec(
                    $"Update Customers Set Name='{SqlText(CustomerName._Text)}', Discount={SqlNumber(TotalDiscount._Text)}, LocalLineDiscount={SqlNumber(LocalDiscount._Text)}, ImportedLineDiscount={SqlNumber(ImportedDiscount._Text)}, IsLoyalityEnabled={(IsRewardsEnabled.IsChecked.GetValueOrDefault() ? 1 : 0)}, IsDeliveryCustomer={(IsDeliveryCustomer.IsChecked.GetValueOrDefault() ? 1 : 0)}, TaxRegistrationNumber='{SqlText(TaxRegistrationNumber._Text)}', BranchID={OwnerBranch._ID} Where ID={_Id}");
                if (IsDeliveryCustomer.IsChecked.GetValueOrDefault())
                {
                    if (loadedAddress == 0)
                    {
                        bulk.Then($"Insert Into CustomersAddresses (CustomerID, Building, Street, District, Floor, Appartment, ExtraAddressInformation, City, PreferedBranchID, DeliveryChargeID) Values ({_Id}, '{SqlText(Building._Text)}', '{SqlText(Street._Text)}', '{SqlText(District._Text)}', '{SqlText(Floor._Text)}', '{SqlText(Appartment._Text)}', '{SqlText(ExtraAddressInformation._Text)}', '{SqlText(City._Text)}', {Branch._ID}, {(DeliveryChargeSelector._ID == 1 ? 0 : DeliveryChargeSelector._ID)})");
                    }
                    else
                    {
                        bulk.Then($"Update CustomersAddresses Set Building='{SqlText(Building._Text)}', Street='{SqlText(Street._Text)}', District='{SqlText(District._Text)}', Floor='{SqlText(Floor._Text)}', Appartment='{SqlText(Appartment._Text)}', ExtraAddressInformation='{SqlText(ExtraAddressInformation._Text)}', City='{SqlText(City._Text)}', PreferedBranchID={Branch._ID}, DeliveryChargeID={(DeliveryChargeSelector._ID == 1 ? 0 : DeliveryChargeSelector._ID)} Where ID={loadedAddress}");
                    }
                }
                else
                {
                    bulk.Then($"Delete From CustomersAddresses Where CustomerID={_Id}");
                }

                // Removed numbers are deleted by row ID, and only numbers with ID 0 (added here)
                // are inserted; existing numbers are not rewritten.
                foreach (var r in Telephones._Deleted)
                {
                    bulk.Then($"Delete from CustomersTelephones Where ID={r.ID}");
                }

                foreach (var r in Telephones._Values)
                {
                    if (r.ID == 0)
                    {
                        bulk.Then($"Insert Into CustomersTelephones (CustomerID, Tel) Values ({_Id}, '{SqlText(r.value.Substring(0, r.value.Length > 17 ? 17 : r.value.Length))}')");

                    }
                }
            }

            new IdeaMessage().PleasewaitShow(q =>
            {
                // The handler is attached before Execute, so the result is never missed, and it
                // works on the UI thread because it reads controls and closes the window.
                bulk.Results += (s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            //telephons
                            var i = 0;
                            // Builds the cached telephone list. Known numbers keep their ID, and
                            // new ones take LastInsertedID from the chained statements, counting
                            // back from the end. Example for a new delivery customer with two
                            // phones: the chain is [address, tel1, tel2], Count 3, so i=1 gives
                            // index 3-1-2+1=1 and i=2 gives index 2.
                            var listofTele = new List<Customers.TelephoneClass>();
                            foreach (var r in Telephones._Values.ToArray())
                            {
                                i = i + 1;
                                listofTele.Add(new Customers.TelephoneClass()
                                {
                                    Tel = r.value,
                                    RowID = (r.ID != 0
                                        ? r.ID
                                        : e1.Result.Execs[0].Then
                                            .Execs[e1.Result.Execs[0].Then.Execs.Count - 1 - Telephones._Values.Count + i]
                                            .LastInsertedID
                                            .ToInt())
                                });
                            }

                            //Address
                            var listOfAddress = new List<Customers.AddressClass>();
                            // For a newly inserted address the row ID comes from the first chained
                            // statement, which is the address insert whenever the delivery flag is
                            // set.
                            if (IsDeliveryCustomer.IsChecked.GetValueOrDefault())
                            {
                                listOfAddress.Add(new Customers.AddressClass()
                                {
                                    Building = Building._Text,
                                    Street = Street._Text,
                                    District = District._Text,
                                    Floor = Floor._Text,
                                    Apartment = Appartment._Text,
                                    ExtraAddressInformation = ExtraAddressInformation._Text,
                                    City = City._Text,
                                    DeliveryChargeId = DeliveryChargeSelector._ID == 1 ? 0 : DeliveryChargeSelector._ID,
                                    PreferedBranchId = Branch._ID,
                                    RowID =
                                        (loadedAddress == 0
                                            ? e1.Result.Execs[0].Then.Execs[0].LastInsertedID.ToInt()
                                            : loadedAddress)
                                });
                            }

                            //Calculations
                            var listOfCalucations = new List<Customers.CalculationClass>()
                            {
                                new Customers.CalculationClass()
                                {
                                    // Only the three discounts come from the form; the remaining
                                    // calculation settings are fixed values written for every
                                    // customer saved here.
                                    Discount = TotalDiscount._Text.ToDouble(),
                                    LocalLineDiscount = LocalDiscount._Text.ToDouble(),
                                    ImportedLineDiscount = ImportedDiscount._Text.ToDouble(),
                                    IsVatEnabled = true,
                                    DisableSelling = false,
                                    OffersEnabled = true,
                                    CanExceedBalancePaymentInSales = false,
                                    CanExceedDiscount = false,
                                    CreditLimit = 9999999,
                                    CreditAddOnFees = 0,
                                    CreditConditions = "",
                                    CreditMaximumTicketVolume = 9999999,
                                    CreditPercentToPayAfterDiscount = 100,
                                    CreditPercentToPayBeforeDiscount = 0,
                                    HandleSalesAsCash = false,
                                    MayHaveSub = false
                                }
                            };

                            //Customer
                            Customers.CustomerClass customer = new Customers.CustomerClass()
                            {
                                Id = _Id == 0 ? e1.Result.Execs[0].LastInsertedID.ToInt() : _Id,
                                Name = CustomerName._Text,
                                IsDeliveryCustomer = IsDeliveryCustomer.IsChecked.GetValueOrDefault(),
                                IsCreditCustomer = false,
                                IsLoyaltyEnabled = IsRewardsEnabled.IsChecked.GetValueOrDefault(),
                                IsInsurance = false,
                                TaxRegistrationNumber = TaxRegistrationNumber._Text,
                                BranchId = OwnerBranch._ID,
                                Credit = 0,
                                IsActive = true,
                                Addresses = listOfAddress,
                                Telephones = listofTele,
                                Calculations = listOfCalucations
                            };

                            // Keeps the in-memory Customers store in step with the database,
                            // replacing an existing entry or adding a new one.
                            if (Customers.Exists(customer.Id))
                            {
                                Customers.Update(customer, false);
                            }
                            else
                            {
                                Customers.Add(customer);
                            }

                            // Other connected clients receive the change as the JSON of the
                            // customer behind a "custm" prefix, sent with "*" as the target.
                            var data = JsonConvert.SerializeObject(customer); 
                            IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "custm"+data, "*");

                            // _Id is updated only after the customer object is built, because the
                            // expressions above still use _Id == 0 to detect an insert.
                            if (_Id == 0)
                            {
                                _Id = e1.Result.Execs[0].LastInsertedID.ToInt();
                            }

                            // The window that asked for a new customer, if any, receives the saved
                            // ID and activates it as a cash customer.
                            _ParentForNewCustomer?._ActivateCustomer(_Id, CustomerType.Cash);
                        });
                        // Closing is queued after the update work, so the store, the announcement
                        // and the parent notification are done before the window goes.
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            Close();
                        });
                    }
                    else
                    {
                        // On failure the window stays open with the form unchanged, so the user
                        // can try again.
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox(TranslateExtension.Translate("errorSavingData"));
                        });
                    }
                };
                bulk.Execute();
            }, q => { });
        }
    }

    private void ExitButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Telephones_OnNewValueAdd(object sender, IdeaListBox.ListBoxEventArgs e)
    {
        // A number already held by a customer in the Customers store is rejected, and the dialog
        // names that customer; setting IsCancel keeps it out of the list.
        if (Customers.TryGetCustomer(Customers.SearchType.ByTelephone, e.Value, out var cust))
        {
            new IdeaMessage().MessageBox("This telephone number registered under customer name " + cust[0].Name);
            e.IsCancel = true;
        }

        // Focus moves to Save whether or not the number was accepted.
        SaveButton.Focus();
    }

    private void Branch__OnAfterSelect(int SelectedID)
    {
        // Choosing a preferred branch resets the delivery charge to that branch's default, which
        // the permission check in SaveButton_Click always accepts.
        var brch = Settings.Branches.Where(o => o.ID.Equals(SelectedID));
        if (brch.Any())
        {
            DeliveryChargeSelector._ID = brch.FirstOrDefault().DefaultDeliveryChargeID;
            // The name is read by position, assuming charge ID n sits at row n-1; a default of 3
            // reads Rows[2].
            DeliveryChargeSelector._Text = Settings.DeliveryCharges.Rows[DeliveryChargeSelector._ID - 1]["Name"].ToString();
        }
    }
}
