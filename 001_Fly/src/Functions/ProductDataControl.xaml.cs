/*
 * Drives a WPF form for creating or editing one stock item together with its barcodes and recipe
 * ingredients. Load(ID) queues three queries in one IdeaBulkSql batch, fills the fields and keeps
 * snapshots of the name, price, parts, cost and maximum discount. When no ID has been set, the
 * Loaded handler fetches the first free item ID instead. Text-changed handlers keep derived
 * percentages and costs in step while the user types. Savebtn_Click validates the form and builds
 * one batch of INSERT or UPDATE statements, plus item-card entries for fields that differ from the
 * snapshots; on success it refreshes the in-memory ItemsLoader caches, announces the item,
 * barcodes and recipes as JSON, and closes the host window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Privemex.Framework;
using Newtonsoft.Json;

namespace Fly {
    public partial class ProductDataControl : UserControl {
        /// <summary>
        /// Item being edited, or 0 for a new item. Load sets it, CopyItem resets it to 0, and
        /// Savebtn_Click branches on it between the UPDATE path and the INSERT path.
        /// </summary>
        private int _ID;
        /// <summary>
        /// Name as read by Load; Save compares NameTxt against it to decide whether to log
        /// itemNameModified.
        /// </summary>
        private string loadedName;
        /// <summary>
        /// Sales price as read by Load, or the branch price when that override applies; Save logs
        /// itemChangeSalesPrice when SalesPricetxt differs from it.
        /// </summary>
        private double loadedProductSalesPrice;
        /// <summary>
        /// Parts count from Load, compared in Save to decide whether to log itemPartsModified.
        /// </summary>
        private int loadedParts;
        /// <summary>
        /// Cost as Load derived it from the mode the item was stored in; Save rebuilds the cost for
        /// the current tab and logs itemChangeCostprice on any difference.
        /// </summary>
        private double loadedCostprice;
        /// <summary>
        /// Null when the stored MaximumAllowedDiscount was empty, so Save can tell a missing limit
        /// apart from a limit of 0.
        /// </summary>
        private double? loadedMaximumAllowedDiscount;
        /// <summary>
        /// Recipes.ID values of loaded ingredient rows removed in the grid, which Save deletes.
        /// Rows added in this session never enter the list because their LoadedID is empty.
        /// </summary>
        List<int> deletedRecipes = new List<int>();

        /// <summary>
        /// Builds the recipe grid columns once. The column identifiers must match the aliases in
        /// Load's recipe query and the names read back in Save and DeleteButton_Click.
        /// </summary>
        public ProductDataControl() {
            InitializeComponent();
            // Assigning the control's own visibility shows the branch price button only for a
            // chain master with more than one branch.
            if (IdeaSettings.CloudUser.IsChainMaster && Settings.Branches.Count > 1)
                BranchesSalesprice.Visibility = this.Visibility;
            RecipeGrid._AddColumn(caption: "ingredientName", columnIdentifier: "IngredientName", width: 200, dataType: ColumnDataTypesEnum.String, align: TextAlignment.Left);
            // Zero width keeps IngredientID, Parts and LoadedID in the grid's data, where the
            // Total expression and Save read them, while leaving them out of view.
            RecipeGrid._AddColumn(caption: "", columnIdentifier: "IngredientID", width: 0, dataType: ColumnDataTypesEnum.intNumber, align: TextAlignment.Left);
            RecipeGrid._AddColumn(caption: "", columnIdentifier: "Parts", width: 0, dataType: ColumnDataTypesEnum.intNumber, align: TextAlignment.Left);
            RecipeGrid._AddColumn(caption: "packs", columnIdentifier: "Packs", width: 55, dataType: ColumnDataTypesEnum.intNumber, align: TextAlignment.Center);
            RecipeGrid._AddColumn(caption: "units", columnIdentifier: "Units", width: 55, dataType: ColumnDataTypesEnum.intNumber, align: TextAlignment.Center);
            RecipeGrid._AddColumn(caption: "costPrice", columnIdentifier: "CostPrice", width: 70, dataType: ColumnDataTypesEnum.doubleNumber, align: TextAlignment.Center);
            // The grid computes Total from the other columns. For example, a line of 2 packs and 0
            // units at a cost of 10 gives (2+0/Parts)*10 = 20. Load and DeleteButton_Click sum
            // this column into RecipeTotalCost.
            RecipeGrid._AddCalculatedColumn(caption: "total", columnIdentifier: "Total", expression: "(Packs+Units/Parts)*CostPrice", width: 90, dataType: ColumnDataTypesEnum.doubleNumber, align: TextAlignment.Center);
            // LoadedID holds Recipes.ID for rows read from the database and is empty for rows
            // added in this session. Save inserts only the empty ones, and DeleteButton_Click
            // records only the filled ones.
            RecipeGrid._AddColumn(caption: "", columnIdentifier: "LoadedID", width: 0, dataType: ColumnDataTypesEnum.intNumber, align: TextAlignment.Center);
            ProfitMethod._EnumToUseOnTheFly = ProfitMethods.averageCost;

        }

        #region Control Loader
        /// <summary>
        /// Runs when the control is shown: it wires the field handlers and, for a new item (_ID
        /// still 0), asks the server for the first free ID. For an existing item, Load has to be
        /// called before this event; otherwise a free ID is fetched and shown.
        /// </summary>
        private void ProductData_Loaded(object sender, RoutedEventArgs e) {
            if (_ID == 0) {
                IdeaMessage n = new IdeaMessage();
                IdeaBulkSql sqlComm = new IdeaBulkSql(true, true);
                if (sqlComm.OpenConnection(false)) {
                    sqlComm.Get("[Items]Select DBO.GetFirstFreeItemID()");

                    // The query runs under a please-wait window. The result handler writes the ID
                    // into IDtxt through the dispatcher, and an empty result leaves IDtxt as it
                    // was.
                    n.PleasewaitShow(delegate(PleaseWaitWindow w) {

                        sqlComm.Results += delegate(object s1, ResultsEventArgs e1) {
                            // A failed query shows the server's error text and leaves the ID box
                            // unchanged.
                            if (!e1.Result.IsSuccessful) {
                                Engines.InvokeIfRequired(Dispatcher, () => MessageBox.Show(e1.Result.LastErrorMessage));
                                return;
                            }
                            if (e1.Result.Gets[0].Table.Rows.Count > 0) {
                                Engines.InvokeIfRequired(Dispatcher, () => { IDtxt._Text = e1.Result.Gets[0].Table.Rows[0][0].ToString(); });
                            }
                        };
                        sqlComm.Execute();
                    }, delegate(PleaseWaitWindow wnd) { });
                }
            }

            // Focus lands on the name box so typing can start at once; Load does the same after
            // its data arrives.
            NameTxt.Focus();
            NameTxt.SelectAll();

            // Templates are applied first so that the inner Textbox parts, which the handlers
            // below attach to, exist.
            SalesDiscountTab.ApplyTemplate();
            GomalDiscountValue.ApplyTemplate();
            DelegateDiscountValue.ApplyTemplate();

            // For business types other than StoreFly, the cost-by-value option is preselected.
            if (Settings.BusinessType != BusinessTypes.StoreFly) {
                CostIsByValue.IsSelected = true;
            }

            // Typing a wholesale price fills in its percentage: a price of 100 and a value of 90
            // give (100-90)/100*100 = 10. For StoreFly, DataLoaded works the other way, from
            // percentage to value.
            GomalDiscountValue.Textbox.TextChanged += delegate(object s, TextChangedEventArgs e1) {
                GomalDiscountPercent._Text =
                    ((SalesPricetxt._Text.ToDouble() - GomalDiscountValue._Text.ToDouble()) / SalesPricetxt._Text.ToDouble() * 100).ToString();
            };

            // Same calculation for the second discount pair, value to percentage against the
            // current sales price.
            DelegateDiscountValue.Textbox.TextChanged += delegate(object s, TextChangedEventArgs e1) {
                DelegateDiscountPercent._Text =
                    ((SalesPricetxt._Text.ToDouble() - DelegateDiscountValue._Text.ToDouble()) / SalesPricetxt._Text.ToDouble() * 100).ToString();
            };

            // Turns the open item into a template for a new one. Field values stay, the barcode
            // list is cleared and _ID becomes 0, so Save takes the INSERT path.
            CopyItem.MouseDown += delegate(object s, MouseButtonEventArgs e1) {
                BCodeTab.Visibility = Visibility.Hidden;
                OptionTab.Visibility = Visibility.Hidden;
                IngredientsTab.Visibility = Visibility.Hidden;
                otherTab.Visibility = Visibility.Hidden; 
                IDtxt._IsReadOnly = false;
                EanCodeList._Values.Clear();
                _ID = 0;
                if (ItemsLoader.items.Count > 0) {
                    // Proposes the highest cached ID plus one, so 250 becomes 251; with an empty
                    // cache the ID box keeps its current text.
                    IDtxt._Text = (ItemsLoader.items.Values.Max(p => p.ID) + 1).ToString();
                }
                MainTab.SelectedIndex = 0;
                NameTxt.Focus();
                // The copy starts with an average cost of 0 and a gain rate of 100.
                AvgCosPriceTxt._Text = "0";
                GainRateTxt.Text = "100";
            };
            // The item card and purchase history reports can also be opened with F8 and F9 in
            // UserControl_PreviewKeyDown.
            ItemMovement.MouseDown += (s, e1) => { itemMovement(); };
            PurchaseMovement.MouseDown += (s, e1) => { purchaseMovement(); };
            // Sets the item's stock to zero in the Work table in one batch. It stamps the last
            // operation as stockAdjustResetQuantity, together with prices, machine, user, branch
            // and employee. Only admins may run it, and only after confirming.
            ClearQnt.MouseDown += delegate(object s, MouseButtonEventArgs e1) {
                IdeaMessage msg = new IdeaMessage();

                if (!Users.CurrentUser.IsAdmin) {
                    msg.MessageBox("يجب ان تكون مشرف لتتمكن من استخدام هذه الخاصية", 0xa);
                    return;
                }
                if (msg.Confirm("متأكد من تصفير الكمية الموجودة بالمخزن لهذا الصنف\n" + NameTxt._Text + "\nالكمية الموجودة بالمخزن ستتحول الى صفر؟")) {
                    IdeaBulkSql sqlComm = new IdeaBulkSql(true, false, true);
                    if (sqlComm.OpenConnection(false)) {
                        // GetEmployeeID returns -1 when no employee is chosen, and the reset is
                        // then dropped.
                        int employeeID = Functions.GetEmployeeID();
                        if (employeeID == -1) {
                            return;
                        }
                        // The current average cost and sales price are stored as the last prices
                        // of this reset.
                        sqlComm.Exec(string.Format("Update Work Set Packs=0, Units=0, LastCostPrice={0}, LastSalesPrice={1}, " +
                                "LastOperation={2}, LastOperationTime='<LocalTime>', LastCardID=Null, LastMachineName='{3}', LastUserID={4}, LastBranchID={5}, LastEmployeeID={6} Where item_id={7}",
                                new object[] { AvgCosPriceTxt._Text.ToDouble(), SalesPricetxt._Text.ToDouble(), (int)ItemOperations.stockAdjustResetQuantity, Settings.MachineName, Users.CurrentUser.Id, Settings.BranchCurrent.ID, employeeID, IDtxt._Text.ToInt() }));

                        // The outcome message is shown on the UI thread through BeginInvoke; the
                        // handler is attached before the batch is executed.
                        sqlComm.Results += delegate(object s2, ResultsEventArgs e2) {
                            this.Dispatcher.BeginInvoke(
                                       new Action(delegate {
                                           if (e2.Result.IsSuccessful) {
                                               msg.MessageBox("تم تصفير الصنف بنجاح", 0xa);
                                           }
                                           else {
                                               msg.MessageBox(e2.Result.LastErrorMessage, 0xa);
                                           }
                                       }));
                        };
                        sqlComm.Commit();
                        // The workLoader cache refresh is queued on the same batch, and Execute
                        // names workLoader as well.
                        CacheHandler.RefreshCache(sqlComm, new string[] { "workLoader" });
                        sqlComm.Execute("", "workLoader", false, false, false, null, "", 0);
                    }
                }
            };

            LastCostPricetext.ApplyTemplate();
            CostDiscountPerc.ApplyTemplate();
            DiscountPerc.ApplyTemplate();
            ShowReportbyVendor.ApplyTemplate();
            SalesPricetxt.ApplyTemplate();
            Extadiscounttext.ApplyTemplate();
            taxtext.ApplyTemplate();
            discounttext.ApplyTemplate();
            LastCostPricetext.ApplyTemplate();

            // All five price and discount boxes share one handler that recomputes the derived cost
            // or margin through CalculatePercent.
            SalesPricetxt.Textbox.TextChanged += new TextChangedEventHandler(Textbox_TextChanged);
            Extadiscounttext.Textbox.TextChanged += new TextChangedEventHandler(Textbox_TextChanged);
            taxtext.Textbox.TextChanged += new TextChangedEventHandler(Textbox_TextChanged);
            discounttext.Textbox.TextChanged += new TextChangedEventHandler(Textbox_TextChanged);
            LastCostPricetext.Textbox.TextChanged += new TextChangedEventHandler(Textbox_TextChanged);

            // The two report checkboxes exclude each other, and checking either one clears the
            // vendor chosen in ShowReportbyVendor.
            ShowInreportChkbox.Checked += delegate {
                ShowInPublicReport.IsChecked = false;
                ShowReportbyVendor._ID = 0;
                ShowReportbyVendor._Text = "";
            };
            ShowInPublicReport.Checked += delegate {
                ShowInreportChkbox.IsChecked = false;
                ShowReportbyVendor._ID = 0;
                ShowReportbyVendor._Text = "";
            };
            // The guaranty text box is visible only while its checkbox is checked.
            HasGuarantyInfochk.Checked += delegate { GuarantyInfotxt.Visibility = Visibility.Visible; };
            HasGuarantyInfochk.Unchecked += delegate { GuarantyInfotxt.Visibility = Visibility.Hidden; };
            // Any positive last cost typed in switches the sales type tab to cost by value. Text
            // that does not parse counts as 0 and changes nothing.
            LastCostPricetext.Textbox.TextChanged += delegate {
                Double newvalue;
                Double.TryParse(LastCostPricetext.Textbox.Text, out newvalue);

                if (newvalue > 0 && SalesTypeTab.SelectedIndex != 1) {
                    SalesTypeTab.SelectedIndex = 1;
                }
            };
            // Checks and normalises each barcode before the list accepts it. Setting IsCancel
            // rejects the entry; otherwise the possibly shortened code is written back into
            // e2.Value, so the list stores that form.
            EanCodeList.OnNewValueAdd += delegate(object s2, IdeaListBox.ListBoxEventArgs e2) {

                string newBarCode = e2.Value;

                // Codes of three characters or fewer are rejected outright.
                if (newBarCode.Length <= 3) {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("invalidBarcode"), 0xa);
                    e2.IsCancel = true;
                    return;
                }
                else if (newBarCode.Substring(0, Settings.ScaleIdentificationDigits.Length) == Settings.ScaleIdentificationDigits) {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("invalidBarcode"), 0xa);
                    e2.IsCancel = true;
                    return;
                }
                else if (newBarCode.Substring(0, 2) == "01" && newBarCode.Length >= 16) {
                    newBarCode = newBarCode.Substring(2, 14);
                    if (newBarCode.StartsWith("0")) {
                        newBarCode = newBarCode.Substring(1, 13);
                    }
                }
                // After trimming, only lengths 7, 8, 9 and 11 to 17 are accepted. A length of 10,
                // anything shorter than 7 and anything longer than 17 is rejected.
                switch (newBarCode.Length) {
                    case 0:
                        e2.IsCancel = true;
                        return;
                    case 7:
                    case 8:
                    case 9:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                        break;
                    default:
                        new IdeaMessage().MessageBox(TranslateExtension.Translate("invalidBarcode"), 0xa);
                        e2.IsCancel = true;
                        return;
                }
                // Refuses a code already present in the cached barcode table. Single quotes are
                // doubled, as the DataTable filter syntax requires.
                if (ItemsLoader.internationalBarcode.Select("ref = '" + EscapeQuotes(newBarCode) + "'").Count<DataRow>() > 0) {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("EanCodeAlreadyRegistered"), 0xa);
                    e2.IsCancel = true;
                    return;
                }
                // The list receives the trimmed form, which is what Save later inserts.
                e2.Value = newBarCode;
            };
        }

        /// <summary>
        /// Opens the item card report: every ItemCards row of this item, newest first, with the
        /// stock position after each movement. It runs through the dispatcher and does nothing when
        /// the ID box is empty.
        /// </summary>
        private void itemMovement() {
            Engines.InvokeIfRequired(Dispatcher, delegate {
                string itemIdString = IDtxt._Text;
                if (itemIdString.Length == 0) return;

                // Convert the enum to Dictionary<type>
                Dictionary<int, string> operationList = new Dictionary<int, string>();
                // Maps each ItemOperations value to its name; the map is handed to ShowReport with
                // the rows, whose third column is the Operation code.
                foreach (int op in Enum.GetValues(typeof(ItemOperations))) {
                    operationList.Add(op, ((ItemOperations)op).ToString());
                }
                //Create columns titles
                List<string> columnsTitles = new List<string> { "date", "time", "operation", "packs", "units", "salesPrice", "*totalSalesValue",
                                                "costPrice", "*totalCost", "expiryDate", "storeStock", "account", "store", "allStoresStock", "userName", "employeeName", "machine" };


                IdeaReport report = new IdeaReport();
                // Quantities are valued as Packs + Units/Parts packs, so 2 packs and 6 units of a
                // 12-part item at a price of 10 is 2.5*10 = 25. Stock columns print 'packs :
                // units' (such as '3 : 5') unless Parts is 1, when only the packs show. The Right
                // Join chain keeps every ItemCards row even when its card, store, user or employee
                // is missing. The account column takes its name from WholeSalesCustomer for
                // operations 4-14, Exchange for 91-110, Branches for 171-200, Suppliers for 31-60
                // and Customers otherwise.
                string sqlCommand = "Select Convert(Varchar(10), ztime, 111), Convert(VarChar(5), ztime, 108), Operation, Packs, Units, " +
                    "ItemCards.SalesPrice, Isnull((Packs+Units/Cast(Items.Parts As Float))*ItemCards.SalesPrice, 0) TotalSales, ItemCards.CostPrice, " +
                    "Isnull((Packs+Units/Cast(Items.Parts As Float))*ItemCards.CostPrice, 0) TotalCost, Convert(varchar(7),ExpiryDate , 111), " +
                                    "Convert(varchar, StoreNewPacks) + (Case When Items.Parts=1 then '' Else ' : ' + Convert(varchar, StoreNewUnits) END), " +
                                    "Case When (Operation Between 4 AND 14) then WholeSalesCustomer.Name Else Case When (Operation Between 91 AND 110) then Exchange.Name Else Case When (Operation Between 171 AND 200) then Branches.BranchName Else Case When (Operation Between 31 AND 60) then Suppliers.Name Else Customers.Name End End End End, Stores.Name, Convert(varchar, NewPacks) + (Case When Items.Parts=1 then '' Else ' : ' + Convert(varchar, NewUnits) END), Users.Login, Employees.Name, MachineName, zTime z1 " +
"From Cards WholeSalesCustomer Right Join (Employees Right Join (Users Right Join (Branches Right Join (Exchange Right Join (Stores Right Join (Customers Right Join (Suppliers Right Join (Items Right Join ItemCards On Items.ID = ItemCards.ItemID) On Suppliers.ID=ItemCards.CardID) On Customers.ID=ItemCards.CardID) On Stores.ID=ItemCards.StoreID) On Exchange.ID=ItemCards.CardID) On Branches.ID=ItemCards.CardID) On Users.ID=ItemCards.UserID) On Employees.ID = ItemCards.EmployeeID) On WholeSalesCustomer.Id=ItemCards.CardID " +
                                    "Where ItemID=" + itemIdString.ToInt() + " Order by ItemCards.ID desc";
                report.ShowReport(columnsTitles, sqlCommand, "كارت الصنف لـ  " + NameTxt._Text, "", true, 2, operationList);

            }, DispatcherPriority.Normal);

        }

        /// <summary>
        /// Opens the purchase history of this item across purchase invoices, newest invoice first,
        /// leaving out lines whose Packs+Units+Bonus is 0. Exceptions raised while building or
        /// showing the report appear in a message box.
        /// </summary>
        private void purchaseMovement() {
            try {
                Engines.InvokeIfRequired(Dispatcher, delegate {
                    string itemIdString = IDtxt._Text;
                    if (itemIdString.Length == 0) return;

                    //Create columns titles
                    List<string> columnsTitles = new List<string>{"invoiceNumber", "invoiceDate", "supplier" , "*packs", "*Units", "*Bonus", "salesPrice", 
                                            "discount", "extraDiscount" , "unitCost","*totalSalesValue", "*totalCost","netDiscount", "expiryDate"};

                    // NetDiscount compares the sales value, bonus included, with the cost value,
                    // bonus excluded. For example, 10 packs plus 2 bonus at a price of 10 and a
                    // cost of 8 gives (120-80)/120*100 = 33.33.
                    string sqlCommand = "Select inv_code, Convert(varchar(10), inv_date, 111), Suppliers.name, packs, units, bonus, sprice, DBO.FormatNumber(purchaseitems.trade_discount), " +
                        "DBO.FormatNumber(purchaseitems.ExtraDiscount), DBO.FormatNumber(PurchaseItems.CostPrice) as UnitCost, " +
                        "DBO.FormatNumber((Packs+Bonus+Units/Cast(Parts as Float)) * PurchaseItems.sprice) As TotalSalesValue, " +
                        "DBO.FormatNumber((Packs+Units/Cast(Parts as Float)) * PurchaseItems.CostPrice) as TotalCost, " +
                        "DBO.FormatNumber((((Packs+Bonus+Units/Cast(Parts as Float)) * PurchaseItems.sprice) - " +
                        "((Packs+Units/Cast(Parts as Float)) * PurchaseItems.CostPrice)) / ((Packs+Bonus+Units/Cast(Parts as Float)) * PurchaseItems.sprice) * 100 ) as NetDiscount, " +
                        "Convert(varchar(7), ExpiryDate, 111) " +
                        "From items inner join (Suppliers inner join (PurchaseInvoices inner join PurchaseItems on PurchaseItems.inv_id = PurchaseInvoices.id) on PurchaseInvoices.vendor_id = Suppliers.id) " +
                        "on items.id=purchaseitems.Item_ID where Item_ID=" + itemIdString.ToInt() + " and Packs+Units+bonus <> 0 order by PurchaseInvoices.ID Desc";

                    IdeaReport report = new IdeaReport();
                    report.ShowReport(columnsTitles, sqlCommand, "حركة مشتريات هذا الصنف  " + NameTxt._Text, "", true);
                }, DispatcherPriority.Normal);
            }
            catch (Exception ex) {
                new IdeaMessage().MessageBox(ex.ToString(), 0xa);
            }

        }

        #endregion Control Loader

        #region Functions
        /// <summary>
        /// Loads item ID into the form. It sets _ID at once, then queues the item, barcode and
        /// recipe queries in one batch and applies the results on the UI thread when the batch
        /// returns. The loaded* fields taken here are what Save compares against to decide which
        /// change entries to write.
        /// </summary>
        public void Load(int ID) {
            _ID = ID;

            IdeaBulkSql sqlComm = new IdeaBulkSql(true);
            // The imported flag is collapsed for business types other than StoreFly.
            if (Settings.BusinessType != BusinessTypes.StoreFly) {
                IsImported.Visibility = Visibility.Collapsed;
            }

            // ItemsWork is right-joined so that the item row comes back even without an ItemsWork
            // row; its cost, limits and average cost are then null.
            String loadQuery = "SELECT items.ID, items.Name, DESCRIPTION, Departments.Name DepartmentsName, Categories.name Categoriesname, Suppliers.Name SuppliersName, MainCategoryID, form_id, vendor_id, SalesPrice, barcode, expiry, IsVatEnabled, Parts, trade_discount, ExtraDiscount, tax, IW.CostPrice, ReorderDifficult, VendorIDBag, BeforeExpired, ServiceItem, VariableSalesPrice, Archived, FreezedItem, HasSerialNumber, HasGuarantyInfo, GuarantyInfo, DiscountIsByValue, Discount1, Discount2, ShowInStock, ContainerItem, ContentItem, ProfitMethod, ProfitMethodValue, IW.Minimum, IW.Maximum, IW.ReOrderVisible, IW.OrderSize, s2.Name VendorBagName, IW.AverageCost AverageCost, IsImported, DisableSalesReturns, ETAXCODE, ReceiptAlternativeName, MaximumAllowedDiscount, BranchSalesPrice " +
                    "FROM ItemsWork as IW Right JOIN items on ItemID=Items.ID left join Departments on Departments.ID = MainCategoryID left join Suppliers on Suppliers.ID = vendor_id left join Categories on Categories.ID = form_id left join Suppliers as s2 on s2.ID = VendorIDBag where items.ID = " + ID.ToString();

            String loadCrossRefrencesQuery = "select * from CrossRefrences where itemID = " + ID.ToString();
            // Results are read back by position: Gets[0] is the item row, Gets[1] its barcodes and
            // Gets[2] its recipe lines. The order of these three Get calls must therefore stay as
            // it is.
            if (sqlComm.OpenConnection(true)) {
                sqlComm.Get(loadQuery);
                sqlComm.Get(loadCrossRefrencesQuery);
                // Column aliases match the RecipeGrid identifiers, and Recipes.ID comes back as
                // LoadedID so that rows read here can be told apart from rows added later.
                String loadRecipesQuery = String.Format("SELECT IngredientItemID IngredientID, Name IngredientName, Parts, Packs, Units, dbo.GetItemCost(IngredientItemID) CostPrice, Recipes.ID LoadedID " +
                                                    "FROM Recipes INNER JOIN (Itemswork Right JOIN Items ON Itemswork.ItemID=Items.ID) ON Recipes.IngredientItemID=Items.ID WHERE MasterItemID={0} " +
                                                    "ORDER BY Recipes.ID ASC", ID);
                sqlComm.Get(loadRecipesQuery);
                sqlComm.Results += delegate(object s, ResultsEventArgs e) {
                    // Results are applied on the UI thread at Loaded priority.
                    this.Dispatcher.BeginInvoke(new Action(delegate {
                        if (!e.Result.IsSuccessful) {
                            new IdeaMessage().MessageBox("Error in ProductDataControl.Load()\n" + e.Result.LastErrorMessage, 0xa);
                            return;
                        }
                        else if (e.Result.Gets[0].Table.Rows.Count == 0) {
                            return;
                        }

                        this.AverageCostPanel.Visibility = Visibility.Visible; //can change cost average

                        //Recipes
                        RecipeGrid._DataSource = e.Result.Gets[2].Table;
                        double totalCost;
                        // Sum(Total) over no rows yields DBNull, whose text does not parse.
                        // totalCost then stays 0 and RecipeTotalCost keeps its earlier text.
                        if (Double.TryParse(RecipeGrid._DataSource.Compute("Sum(Total)", "").ToString(), out totalCost)) {
                            this.RecipeTotalCost._Text = totalCost.ToString("0.00");
                        }

                        // With ingredients present, the cost-by-value tab is selected and the
                        // recipe total is copied into the last cost. LastCostPricetext and
                        // SalesTypeTab are both set again from the item row further down, and
                        // those later values are the ones that remain.
                        if (e.Result.Gets[2].Table.Rows.Count > 0) {
                            this.SalesTypeTab.SelectedIndex = 1;
                            this.LastCostPricetext._Text = totalCost.ToString("0.000");
                        }


                        DataRow row = e.Result.Gets[0].Table.Rows[0];
                        IDtxt._Text = row["ID"].ToString();
                        NameTxt._Text = row["Name"].ToString();
                        loadedName = row["Name"].ToString();
                        DescriptionTxt._Text = row["DESCRIPTION"].ToString();

                        Departmenttxt._Text = row["DepartmentsName"].ToString();
                        Departmenttxt._ID = row["MainCategoryID"].ToInt();
                        Categorytxt._Text = row["Categoriesname"].ToString();
                        Categorytxt._ID = row["form_id"].ToInt();
                        Suppliertxt._Text = row["SuppliersName"].ToString();
                        Suppliertxt._ID = row["vendor_id"].ToInt();
                        // The snapshot follows whichever price is shown, so Save compares against
                        // the branch price when that override is active.
                        SalesPricetxt._Text = row["SalesPrice"].ToString();
                        this.loadedProductSalesPrice = row["SalesPrice"].ToDouble();
                        // An Independent user with a stored BranchSalesPrice sees that price in
                        // place of the shared item price.
                        if (row["BranchSalesPrice"].ToString().Length > 0 && Settings.CloudUserClaims.Independent) {
                            SalesPricetxt._Text = row["BranchSalesPrice"].ToString();
                            this.loadedProductSalesPrice = row["BranchSalesPrice"].ToDouble();
                        }

                        SetCheckValue(PrintLabels, row["barcode"].ToBool());
                        SetCheckValue(Expirable, row["expiry"].ToBool());
                        SetCheckValue(EnableVatCheck, row["IsVatEnabled"].ToBool());
                        SetCheckValue(IsImported, row["IsImported"].ToBool());
                        SetCheckValue(DisableSalesReturnsCheckbox, row["DisableSalesReturns"].ToBool());

                        partstxt._Text = row["Parts"].ToString();
                        this.loadedParts = row["Parts"].ToInt(); ;
                        discounttext._Text = row["trade_discount"].ToString();
                        Extadiscounttext._Text = row["ExtraDiscount"].ToString();
                        taxtext._Text = row["tax"].ToString();
                        LastCostPricetext._Text = row["CostPrice"].ToString();
                        // Margin of the stored cost over the sales price: a price of 100 and a
                        // cost of 80 give 20.
                        CostDiscountPerc._Text =
                            ((row["SalesPrice"].ToDouble() - row["CostPrice"].ToDouble()) / row["SalesPrice"].ToDouble() * 100).ToString(IdeaSettings.NumberFormat);
                        // Items stored by value snapshot the stored cost. The others snapshot the
                        // price less both discounts: 100 with 10 and 5 percent gives 100*0.90*0.95
                        // = 85.5.
                        if (row["DiscountIsByValue"].ToBool()) {
                            this.loadedCostprice = row["CostPrice"].ToDouble();
                            SalesTypeTab.SelectedIndex = 1;
                        }
                        else {
                            this.loadedCostprice =
                                row["SalesPrice"].ToDouble() * ((100 - row["trade_discount"].ToDouble()) / 100) * ((100 - row["ExtraDiscount"].ToDouble()) / 100);
                            SalesTypeTab.SelectedIndex = 0;
                        }

                        // ReorderDifficult drives ShowInPublicReport, and ReOrderVisible below
                        // drives ShowInreportChkbox; Save writes them back to the same columns.
                        SetCheckValue(ShowInPublicReport, row["ReorderDifficult"].ToBool());
                        ShowReportbyVendor._Text = row["VendorBagName"].ToString();
                        ShowReportbyVendor._ID = row["VendorIDBag"].ToInt();


                        //Misc
                        AvgCosPriceTxt._Text = row["AverageCost"].ToDouble().ToString(IdeaSettings.NumberFormat);
                        // Gain rate of the sales price over the average cost: a price of 100 and
                        // an average of 80 give 20.
                        GainRateTxt.Text = ((row["SalesPrice"].ToDouble() - row["AverageCost"].ToDouble()) /
                            row["SalesPrice"].ToDouble() * 100).ToString(IdeaSettings.NumberFormat);
                        this.BeforeExpired.Text = row["BeforeExpired"].ToString();

                        this.BeforeExpired.Text = row["BeforeExpired"].ToString();
                        SetCheckValue(ServiceItem, row["ServiceItem"].ToBool());
                        SetCheckValue(VariableSalesPrice, row["VariableSalesPrice"].ToBool());

                        SetCheckValue(Archived, row["Archived"].ToBool());
                        SetCheckValue(FreezedItem, row["FreezedItem"].ToBool());

                        SetCheckValue(HasSerialNumber, row["HasSerialNumber"].ToBool());
                        SetCheckValue(HasGuarantyInfochk, row["HasGuarantyInfo"].ToBool());
                        this.GuarantyInfotxt.Text = row["GuarantyInfo"].ToString();

                        GomalDiscountPercent._Text = row["Discount1"].ToString();
                        DelegateDiscountPercent._Text = row["Discount2"].ToString();
                        SetCheckValue(ShowInStock, row["ShowInStock"].ToBool());
                        Minimum._Text = row["Minimum"].ToString();
                        Maximum._Text = row["Maximum"].ToString();
                        OrderSize._Text = row["OrderSize"].ToString();
                        SetCheckValue(ShowInreportChkbox, row["ReOrderVisible"].ToBool());

                        this.EtaxCode._Text = row["ETAXCODE"].ToString();
                        this.ReceiptAlternativeName._Text = row["ReceiptAlternativeName"].ToString();
                        this.MaximumAllowedDiscount._Text = row["MaximumAllowedDiscount"].ToString();
                        // The selector gets both the stored ID and its translated enum name. The
                        // value box is made visible only for percentageOfPrice and fixedValue,
                        // matching ProfitMethod__OnAfterSelect.
                        this.ProfitMethod._ID = row["ProfitMethod"].ToInt();
                        this.ProfitMethod._Text = TranslateExtension.Translate(((ProfitMethods)row["ProfitMethod"].ToInt()).ToString());
                        if (row["ProfitMethod"].ToInt() == (int)ProfitMethods.percentageOfPrice || row["ProfitMethod"].ToInt() == (int)ProfitMethods.fixedValue) {
                            this.ProfitValue._Text = row["ProfitMethodValue"].ToDouble().ToString("0.000");
                            this.ProfitValue.Visibility = System.Windows.Visibility.Visible;
                        }

                        this.loadedMaximumAllowedDiscount = null;
                        if (row["MaximumAllowedDiscount"].ToString().Length > 0) {
                            this.loadedMaximumAllowedDiscount = row["MaximumAllowedDiscount"].ToDouble();
                        }

                        // Barcodes enter the list with their CrossRefrences ID, which Save uses to
                        // skip re-inserting them and to delete removed ones.
                        foreach (DataRow drow in e.Result.Gets[1].Table.Rows) {
                            EanCodeList.Add(drow["ID"].ToInt(), drow["ref"].ToString());
                        }
                        // DataLoaded locks the ID box and derives the wholesale values once the
                        // fields hold the stored data.
                        DataLoaded();
                        NameTxt.Focus();
                        NameTxt.SelectAll();
                    }), DispatcherPriority.Loaded);
                };
                sqlComm.Execute();
            }
        }

        /// <summary>
        /// Checks the form before saving and returns false at the first failure, after showing a
        /// message and focusing the field. It can also change the form: parts are raised to 1, and
        /// barcodes in the list may be rewritten.
        /// </summary>
        public bool Validate() {
            // Runs before any check, so a blank or zero parts count is saved as 1 even when a
            // later check fails.
            if (this.partstxt._Text.ToInt() == 0) {
                this.partstxt._Text = "1";
            }
            if (Settings.ItemsReadOnly) {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("ItemsEditNotAllowed"), 0xa);
                return false;
            }
            // Trade discounts above 99 percent are rejected; 99 itself passes.
            if (discounttext._Text.ToDouble() > 99) {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("discountExceeded"), 0xa);
                discounttext.SelectAll();
                discounttext.Focus();
                return false;
            }
            // IDs longer than five characters are refused.
            if (IDtxt._Text.Length > 5) {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("itemIdExceedFive"), 0xa);
                IDtxt.Focus();
                return false;
            }
            //Wholesales discounts
            if (Settings.CloudUserClaims.WholeSales) {
                if (GomalDiscountPercent._Text.ToDouble() < 0 || DelegateDiscountPercent._Text.ToDouble() < 0 || DelegateDiscountPercent._Text.ToDouble() > Settings.MaximumDiscount || GomalDiscountPercent._Text.ToDouble() > Settings.MaximumDiscount) {
                    MainTab.SelectedIndex = 4;
                    GomalDiscountPercent.Focus();
                    GomalDiscountPercent.SelectAll();
                    new IdeaMessage().MessageBox("Wholesales discount have invaild value", 0xa);
                    return false;
                }
            }

            //Max. Allowd Discount on Sales Point
            if (this.MaximumAllowedDiscount._Text.Length > 0) {
                if (!Engines.IsVaildated(this.MaximumAllowedDiscount, controlsValidationEnum.sNumeric, this.MaximumAllowedDiscount))
                    return false;
                if (this.MaximumAllowedDiscount._Text.ToDouble() > Settings.MaximumDiscount) {
                    new IdeaMessage().MessageBox(TranslateExtension.Translate("exceededMaximumAllowedDiscount"), 0xa);
                    MainTab.SelectedIndex = 4;
                    this.MaximumAllowedDiscount.Focus();
                    this.MaximumAllowedDiscount.SelectAll();
                    return false;
                }
            }
            foreach (IdeaListBox.values item in this.EanCodeList._Values.ToArray()) {
                if (item.value.Length >= 16 && item.value.StartsWith("01")) {
                    item.value = item.value.Substring(3, 13);
                }
            }
            // The profit value is checked only while visible; a collapsed box is saved as NULL.
            if (this.ProfitValue.Visibility != System.Windows.Visibility.Collapsed) {
                if (!Engines.IsVaildated(this.ProfitValue, controlsValidationEnum.sNumeric, this.ProfitValue))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Finishes setup after Load fills the fields. It locks the ID box and, for StoreFly,
        /// derives the wholesale prices from the stored percentages: a price of 100 with 10 percent
        /// gives 90.
        /// </summary>
        public void DataLoaded() {
            IDtxt._IsReadOnly = true;
            LastCostPricetext.ApplyTemplate();

            if (Settings.BusinessType == BusinessTypes.StoreFly) {
                SalesDiscountTab.SelectedIndex = 1;
                GomalDiscountValue._Text = (SalesPricetxt._Text.ToDouble() - ((SalesPricetxt._Text.ToDouble() * GomalDiscountPercent._Text.ToDouble()) / 100)).ToString();
                DelegateDiscountValue._Text = (SalesPricetxt._Text.ToDouble() - ((SalesPricetxt._Text.ToDouble() * DelegateDiscountPercent._Text.ToDouble()) / 100)).ToString();
            }
            this.ShowInreportChkbox.Checked += delegate {
                ShowInPublicReport.IsChecked = false;
                ShowReportbyVendor._ID = 0;
                ShowReportbyVendor._Text = "";
            };
            this.ShowInPublicReport.Checked += delegate {
                ShowInreportChkbox.IsChecked = false;
                ShowReportbyVendor._ID = 0;
                ShowReportbyVendor._Text = "";
            };
            this.HasGuarantyInfochk.Checked += delegate { GuarantyInfotxt.Visibility = Visibility.Visible; };
            this.HasGuarantyInfochk.Unchecked += delegate { GuarantyInfotxt.Visibility = Visibility.Hidden; };

        }

        /// <summary>
        /// Enter moves focus to the next control, as Tab does. The key is marked handled only when
        /// focus actually moved; otherwise Enter keeps its usual effect.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            switch (e.Key) {
                case Key.Return:
                    UIElement element = Keyboard.FocusedElement as UIElement;
                    if (element != null) {
                        if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)) == true) {
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Doubles single quotes for SQL and DataTable filter literals, so O'Neil becomes O''Neil.
        /// Null passes through as null.
        /// </summary>
        private static string EscapeQuotes(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion Functions

        #region Calculations

        /// <summary>
        /// Recomputes the derived figure for the current sales type tab. On tab 0, cost as
        /// discounts off the price, DiscountPerc receives the resulting cost: a price of 100 with
        /// trade 10 and extra 5 gives 85.5. On tab 1, cost by value, CostDiscountPerc receives the
        /// margin: a price of 100 and a cost of 80 give 20.
        /// </summary>
        void CalculatePercent() {
            if (SalesTypeTab.SelectedIndex == 0) {
                double DiscountVal = SalesPricetxt._Text.ToDouble() * (100 - discounttext._Text.ToDouble()) / 100 * (100 - Extadiscounttext._Text.ToDouble()) / 100;
                DiscountPerc._Text = DiscountVal.ToString(IdeaSettings.NumberFormat);
            }
            else {
                CostDiscountPerc._Text = ((SalesPricetxt._Text.ToDouble() - LastCostPricetext._Text.ToDouble()) / SalesPricetxt._Text.ToDouble() * 100).ToString(IdeaSettings.NumberFormat);
            }
        }

        void Textbox_TextChanged(object sender, TextChangedEventArgs e) {
            CalculatePercent();
        }

        #endregion Calculations

        #region Cliskings

        /// <summary>
        /// Saves the form in one IdeaBulkSql batch. After the permission, Validate, required-field
        /// and employee checks, it queues UPDATEs when _ID is above 0 and INSERTs otherwise, plus
        /// barcode, recipe and item-card statements. The Results handler then refreshes
        /// ItemsLoader, announces the change and closes the host.
        /// </summary>
        private void Savebtn_Click(object sender, RoutedEventArgs e) {

            // Users who are neither admins nor allowed to change items are stopped before anything
            // is queued.
            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanChangeItem) {
                new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeeded"), 0xa);
                return;
            }
            if (!Validate()) return;
            // Every element under grid that is marked IdeaField.Required must be filled; the first
            // empty one stops the save.
            foreach (DependencyObject child in GetLogicalChildCollection<DependencyObject>(grid)) {
                if (IdeaField.GetRequired(child)) {
                    if (!VaildElementString(child))
                        return;
                }
            }
            int employeeID = -1;
            employeeID = Functions.GetEmployeeID();
            // GetEmployeeID returns -1 when no employee is chosen, and the save is then dropped.
            if (employeeID == -1) {
                return;
            }
            IdeaBulkSql SqlComm = new IdeaBulkSql(true, true, true, "ItemSave");
            if (SqlComm.OpenConnection(false)) {
                // These two statements keep ItemsWork in step with the Items database before any
                // update. Rows are added for items that lack one and dropped for items that no
                // longer exist, so the later UPDATE ... WHERE ItemID finds its row.
                SqlComm.Exec("[Work]INSERT INTO itemswork (itemID) SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items WHERE ID NOT IN (SELECT itemID FROM itemswork)");
                SqlComm.Exec("[Work]DELETE FROM itemswork WHERE ItemID NOT IN (SELECT id FROM " + IdeaSettings.CloudUserFull.ItemsDB + "..Items)");

                // Removed barcodes are deleted by their CrossRefrences ID. Any deletion marks the
                // barcodes as changed, which drives the itemEANModified entry and the cache
                // rebuild.
                bool eanModified = EanCodeList._Deleted.Count > 0;
                foreach (IdeaListBox.values item in EanCodeList._Deleted) {
                    eanModified = true;
                    SqlComm.Exec(String.Format("Delete from CrossRefrences Where ID={0}", item.ID));

                }

                if (_ID > 0)         //edit mode 
                {
                    #region EDIT
                    #region Updating the queries

                    // Independent users write the sales price to ItemsWork.BranchSalesPrice and
                    // leave Items.SalesPrice alone, while others write Items.SalesPrice. Apart
                    // from that, the two branches write the same columns, and DiscountIsByValue is
                    // 1 exactly when tab 1 is selected.
                    if (Settings.CloudUserClaims.Independent) {
                        SqlComm.Exec(String.Format("Update Items Set Name= '{0}', DESCRIPTION='{1}',  MainCategoryID={2}, " +
                            "form_id={3}, vendor_id={4}, barcode={5}, expiry={6}, IsVatEnabled={7}, IsImported={8}, Parts={9}, trade_discount={10}, " +
                                        "ExtraDiscount={11}, tax={12}, BeforeExpired={13}, ServiceItem={14}, VariableSalesPrice={15}, Archived={16}, " +
                                        "FreezedItem={17}, HasSerialNumber={18}, HasGuarantyInfo={19}, GuarantyInfo='{20}',  ",
                                        new object[] { EscapeQuotes(NameTxt._Text), EscapeQuotes(DescriptionTxt._Text), Departmenttxt._ID,
                                        Categorytxt._ID, Suppliertxt._ID, GetCheckValue(PrintLabels),
                                        GetCheckValue(Expirable), GetCheckValue(EnableVatCheck), GetCheckValue(IsImported), partstxt._Text.ToDouble(), discounttext._Text.ToDouble(),
                                        this.Extadiscounttext._Text.ToDouble(), taxtext._Text.ToDouble(),
                                        BeforeExpired.Text.ToDouble(), GetCheckValue(ServiceItem), GetCheckValue(VariableSalesPrice),
                                        GetCheckValue(Archived), GetCheckValue(FreezedItem), GetCheckValue(HasSerialNumber), GetCheckValue(HasGuarantyInfochk),
                                        EscapeQuotes(GuarantyInfotxt.Text)

                                        })
                                        + String.Format("DiscountIsByValue={0}, Discount1={1}, Discount2={2}, ShowInStock={3}, DisableSalesReturns={4}, ETAXCODE='{5}', ReceiptAlternativeName='{6}', MaximumAllowedDiscount={7}, ProfitMethod={8}, DateModified='<LocalTime>' Where ID={9}",
                                        new object[]{
                                        this.SalesTypeTab.SelectedIndex == 0? "0" : "1", 
                                        GomalDiscountPercent._Text.ToDouble(), DelegateDiscountPercent._Text.ToDouble(), GetCheckValue(ShowInStock),
                                        GetCheckValue(DisableSalesReturnsCheckbox), EscapeQuotes(this.EtaxCode._Text), EscapeQuotes(this.ReceiptAlternativeName._Text),
                                        this.MaximumAllowedDiscount._Text.Length >0? this.MaximumAllowedDiscount._Text.ToDouble().ToString() : "NULL", this.ProfitMethod._ID,
                                        _ID
                                        }));
                        // CostPrice is NULL on tab 0, where the cost comes from the discounts.
                        // Empty order size, minimum and maximum become NULL rather than 0. The
                        // format string ends with 'Where Itemid = ', and the ID is appended after
                        // formatting.
                        SqlComm.Exec(String.Format("Update Itemswork Set BranchSalesPrice={0}, CostPrice={1}, OrderSize = {2}, Minimum={3}, Maximum={4}, ReOrderVisible={5}, " +
                            "ReorderDifficult= {6}, VendorIDBag={7}, ReorderDateRank='<LocalTime>', ProfitMethodValue={8}, DateModified='<LocalTime>' Where Itemid = ",
                                             new object[]{
                                         SalesPricetxt._Text.ToDouble(),
                                         SalesTypeTab.SelectedIndex == 0 ? "Null" : LastCostPricetext._Text.ToDouble().ToString(),
                                         OrderSize._Text.Length == 0 ? "Null" : OrderSize._Text.ToDouble().ToString(),
                                         Minimum._Text.Length == 0 ? "Null" : Minimum._Text.ToDouble().ToString(),
                                         Maximum._Text.Length == 0 ? "Null" : Maximum._Text.ToDouble().ToString(),
                                         GetCheckValue(ShowInreportChkbox),
                                         GetCheckValue(ShowInPublicReport),
                                         ShowReportbyVendor._ID, 
                                         ProfitValue.Visibility == Visibility.Collapsed? "Null" : ProfitValue._Text.ToDouble().ToString()

                                         }) + _ID.ToString());
                    }
                    else {
                        SqlComm.Exec(String.Format("Update Items Set Name= '{0}', DESCRIPTION='{1}', MainCategoryID={2}, " +
                            "form_id={3}, vendor_id={4}, SalesPrice={5}, barcode={6}, expiry={7}, IsVatEnabled={8}, IsImported={9}, Parts={10}, trade_discount={11}, " +
                                        "ExtraDiscount={12}, tax={13}, BeforeExpired={14}, ServiceItem={15}, VariableSalesPrice={16}, Archived={17}, " +
                                        "FreezedItem={18}, HasSerialNumber={19}, HasGuarantyInfo={20},  GuarantyInfo='{21}',  ",
                                        new object[] { EscapeQuotes(NameTxt._Text), EscapeQuotes(DescriptionTxt._Text), Departmenttxt._ID,
                                        Categorytxt._ID, Suppliertxt._ID, SalesPricetxt._Text.ToDouble(), GetCheckValue(PrintLabels),
                                        GetCheckValue(Expirable), GetCheckValue(EnableVatCheck), GetCheckValue(IsImported), partstxt._Text.ToDouble(), discounttext._Text.ToDouble(),
                                        this.Extadiscounttext._Text.ToDouble(), taxtext._Text.ToDouble(),
                                        BeforeExpired.Text.ToDouble(), GetCheckValue(ServiceItem), GetCheckValue(VariableSalesPrice),
                                        GetCheckValue(Archived), GetCheckValue(FreezedItem), GetCheckValue(HasSerialNumber), GetCheckValue(HasGuarantyInfochk),
                                        EscapeQuotes(GuarantyInfotxt.Text)

                                        })
                                        + String.Format("DiscountIsByValue={0}, Discount1={1}, Discount2={2}, ShowInStock={3}, DisableSalesReturns={4}, ETAXCODE='{5}', ReceiptAlternativeName='{6}', MaximumAllowedDiscount={7}, ProfitMethod={8}, DateModified='<LocalTime>' Where ID={9}",
                                        new object[]{
                                        this.SalesTypeTab.SelectedIndex == 0? "0" : "1", 
                                        GomalDiscountPercent._Text.ToDouble(), DelegateDiscountPercent._Text.ToDouble(), GetCheckValue(ShowInStock),
                                        GetCheckValue(DisableSalesReturnsCheckbox), EscapeQuotes(this.EtaxCode._Text), EscapeQuotes(this.ReceiptAlternativeName._Text),
                                        this.MaximumAllowedDiscount._Text.Length >0? this.MaximumAllowedDiscount._Text.ToDouble().ToString() : "NULL", this.ProfitMethod._ID,
                                        _ID
                                        }));
                        SqlComm.Exec(String.Format("Update Itemswork Set CostPrice={0}, OrderSize={1}, Minimum={2}, Maximum={3}, ReOrderVisible = {4}, " +
                            "ReorderDifficult= {5}, VendorIDBag={6}, ReorderDateRank='<LocalTime>', ProfitMethodValue={7}, DateModified='<LocalTime>' Where Itemid = ",
                                             new object[]{
                                         SalesTypeTab.SelectedIndex == 0 ? "Null" : LastCostPricetext._Text.ToDouble().ToString(),
                                         OrderSize._Text.Length == 0? "Null": OrderSize._Text.ToDouble().ToString(),
                                         Minimum._Text.Length == 0? "Null": Minimum._Text.ToDouble().ToString(),
                                         Maximum._Text.Length == 0? "Null": Maximum._Text.ToDouble().ToString(),
                                         GetCheckValue(ShowInreportChkbox),
                                         GetCheckValue(ShowInPublicReport),
                                         ShowReportbyVendor._ID,
                                         ProfitValue.Visibility == Visibility.Collapsed? "Null" : ProfitValue._Text.ToDouble().ToString()

                                         }) + _ID.ToString());
                    }

                    // Only barcodes new in this session (ID 0) are inserted, since loaded ones
                    // already have rows.
                    foreach (IdeaListBox.values itembarcode in EanCodeList._Values) {
                        if (itembarcode.ID == 0) {
                            eanModified = true;
                            SqlComm.Exec(String.Format("Insert Into CrossRefrences (Ref, itemID, DateModified) values ('{0}', {1}, '<LocalTime>')", EscapeQuotes(itembarcode.value), _ID));
                        }
                    }

                    // Queued recipe deletions run first; any of them marks the recipes as changed
                    // for the cache rebuild.
                    bool recipeModified = deletedRecipes.Count > 0;
                    foreach (int id in deletedRecipes) {
                        recipeModified = true;
                        SqlComm.Exec(String.Format("Delete From Recipes Where ID={0}", id));
                    }
                    // Rows with an empty LoadedID were added in this session and are inserted.
                    // Loaded rows are never updated, only deleted through deletedRecipes.
                    for (int i = 0; i < RecipeGrid._Rows; i++) {
                        if (RecipeGrid._GetCellValue(i, "LoadedID").Length == 0) {
                            recipeModified = true;
                            SqlComm.Exec(String.Format("INSERT INTO Recipes (MasterItemID, IngredientItemID, Packs, Units, DateModified) VALUES ({0}, {1}, {2}, " +
                            "{3}, '<LocalTime>')", _ID, RecipeGrid._GetCellValue(i, "IngredientID").ToInt(), RecipeGrid._GetCellValue(i, "Packs").ToInt(), RecipeGrid._GetCellValue(i, "Units").ToInt()));
                        }
                    }
                    #endregion

                    // This is the only Get in an edit batch, so its result is Gets[0] in the
                    // handler below.
                    SqlComm.Get(String.Format("Select ETaxBrickCode From Categories Where ID={0}", Categorytxt._ID));

                    // Each difference from the Load snapshots adds an item-card entry through
                    // Functions.ItemWork, with zero packs and units and the matching
                    // ItemOperations value, all in the same batch.
                    if (NameTxt._Text != this.loadedName) {
                        Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(), ItemOperations.itemNameModified, this.partstxt._Text.ToInt(), false, 0, employeeID);
                    }
                    if (SalesPricetxt._Text.ToDouble() != this.loadedProductSalesPrice) {
                        Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(), ItemOperations.itemChangeSalesPrice, this.partstxt._Text.ToInt(), false, 0, employeeID);
                    }
                    if (partstxt._Text.ToInt() != this.loadedParts) {
                        Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(),
                                ItemOperations.itemPartsModified, this.partstxt._Text.ToInt(), false, 0, employeeID);
                    }
                    if (eanModified) {
                        Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(),
                            ItemOperations.itemEANModified, this.partstxt._Text.ToInt(), false, 0, employeeID);
                    }
                    // A limit entered where none was stored counts as a change; otherwise the
                    // stored and entered values are compared.
                    if (this.loadedMaximumAllowedDiscount == null) {
                        if (this.MaximumAllowedDiscount._Text.Length > 0) {
                            Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(),
                                ItemOperations.itemMaximumAllowedDiscountChanged, this.partstxt._Text.ToInt(), false, 0, employeeID);
                        }
                    }
                    else if (this.loadedMaximumAllowedDiscount != this.MaximumAllowedDiscount._Text.ToDouble()) {
                        Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(),
                                ItemOperations.itemMaximumAllowedDiscountChanged, this.partstxt._Text.ToInt(), false, 0, employeeID);
                    }
                    // On tab 0 the current cost is rebuilt from the price and both discounts and
                    // compared with the snapshot. On tab 1 the typed last cost is compared
                    // directly.
                    if (SalesTypeTab.SelectedIndex == 0) {
                        if (this.loadedCostprice != SalesPricetxt._Text.ToDouble() * (100 - discounttext._Text.ToDouble()) / 100 * (100 - Extadiscounttext._Text.ToDouble()) / 100) {
                            Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(),
                                    ItemOperations.itemChangeCostprice, this.partstxt._Text.ToInt(), false, 0, employeeID);
                        }
                    }
                    else {
                        if (this.loadedCostprice != LastCostPricetext._Text.ToDouble()) {
                            Functions.ItemWork(SqlComm, Functions.StockInOrOut.Out, Settings.DefaultStore, _ID, 0, 0, SalesPricetxt._Text.ToDouble(), AvgCosPriceTxt._Text.ToDouble(),
                                    ItemOperations.itemChangeCostprice, this.partstxt._Text.ToInt(), false, 0, employeeID);
                        }
                    }
                    // Runs the batch under a please-wait window. The handler acts only on success,
                    // so a failed edit leaves the form open with its values.
                    new IdeaMessage().PleasewaitShow(delegate(PleaseWaitWindow w) {
                        SqlComm.Results += delegate(object s, ResultsEventArgs e) {
                            if (e.Result.IsSuccessful) {
                                this.Dispatcher.BeginInvoke(
                                    new Action(delegate {

                                        // The cached item is replaced with one built from the
                                        // form; it takes ETaxBrickCode from its category when the
                                        // category has one.
                                        ItemClass item = BuildItem();
                                        if (e.Result.Gets[0].HasRecords) {
                                            item.ETaxBrickCode = e.Result.Gets[0].Table.Rows[0]["ETaxBrickCode"].ToString();
                                        }
                                        ItemsLoader.items[IDtxt._Text.ToInt()] = item;

                                        // The announcement is 'items' + item JSON + ':=:' +
                                        // barcode JSON + ':=:' + recipe JSON. An empty barcode or
                                        // recipe section leaves nothing between the separators, so
                                        // the message always carries both separators.
                                        String ItemJsonAnnounce = JsonConvert.SerializeObject(item) + ":=:";

                                        List<EanClass> modifiedEan = new List<EanClass>();
                                        // When barcodes changed, every cached row for this item is
                                        // removed and rebuilt from the list, and the whole list is
                                        // announced.
                                        if (eanModified) {
                                            foreach (DataRow row in ItemsLoader.internationalBarcode.Select("ItemID=" + IDtxt._Text.ToInt())) {
                                                ItemsLoader.internationalBarcode.Rows.Remove(row);
                                            }
                                            foreach (IdeaListBox.values item1 in EanCodeList._Values) {
                                                EanClass ean = new EanClass();
                                                ean.ItemId = IDtxt._Text.ToInt();
                                                ean.Ean = item1.value;
                                                modifiedEan.Add(ean);
                                                DataRow newean = ItemsLoader.internationalBarcode.NewRow();
                                                newean["ItemID"] = IDtxt._Text.ToInt();
                                                newean["Ref"] = item1.value;
                                                ItemsLoader.internationalBarcode.Rows.Add(newean);
                                            }
                                        }

                                        List<RecipesClass> modifiedRecipes = new List<RecipesClass>();
                                        // Cached recipes for this item are replaced. Each line
                                        // takes its parts, price and average cost from the cached
                                        // ingredient, and ingredients missing from the items cache
                                        // are left out of both the cache and the announcement.
                                        if (recipeModified) {
                                            Recipes.DeleteItemRecipe(IDtxt._Text.ToInt());

                                            for (int i = 0; i < RecipeGrid._Rows; i++) {
                                                ItemClass ingredientItem;
                                                if (ItemsLoader.TryGetItem(RecipeGrid._GetCellValue(i, "IngredientID"), false, out ingredientItem)) {
                                                    RecipesClass rc = new RecipesClass() {
                                                        MasterItemID = _ID,
                                                        RecipeItemID = RecipeGrid._GetCellValue(i, "IngredientID").ToInt(),
                                                        Packs = RecipeGrid._GetCellValue(i, "Packs").ToInt(),
                                                        Units = RecipeGrid._GetCellValue(i, "Units").ToInt(),
                                                        Parts = ingredientItem.Parts,
                                                        SalesPrice = ingredientItem.SalesPrice,
                                                        CostPrice = ingredientItem.AverageCost
                                                    };
                                                    modifiedRecipes.Add(rc);
                                                }
                                            }
                                            Recipes.AddItemRecipe(modifiedRecipes);
                                        }
                                        if (modifiedEan.Count > 0) {
                                            ItemJsonAnnounce += JsonConvert.SerializeObject(modifiedEan);
                                        }
                                        ItemJsonAnnounce += ":=:";
                                        if (modifiedRecipes.Count > 0) {
                                            ItemJsonAnnounce += JsonConvert.SerializeObject(modifiedRecipes);
                                        }
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "items" + ItemJsonAnnounce);

                                        // A ProductDataWindow host gets DialogResult true. The
                                        // host is then closed according to the base type of its
                                        // window, and an MDI host closes this control's parent
                                        // child.
                                        if (this.Parent.GetType() == typeof(ProductDataWindow)) {
                                            ((ProductDataWindow)Parent).DialogResult = true;
                                        }
                                        Window window = Window.GetWindow(this);
                                        if (window != null) {
                                            if (window.GetType().BaseType == typeof(IdeaWindow)) {
                                                ((IdeaWindow)window).Close();
                                            }
                                            else if (window.GetType().BaseType == typeof(IdeaMdiParent)) {
                                                ((IdeaMdiChild)this.Parent).Close();
                                            }
                                            else if (window.GetType().BaseType == typeof(Window)) {
                                                window.Close();
                                            }
                                            else {
                                                MessageBox.Show("Parent window type is undefined");
                                            }
                                        }
                                    }));
                            }
                        };
                        SqlComm.Execute("", "", false, false, false, new List<String>() { "Items", "CrossRefrences", "Recipes" }, "", 0);
                    }, delegate(PleaseWaitWindow w) { });

                }
                    #endregion EDIT
                else {
                    #region New Item
                    // The item ID is not taken from IDtxt. Every statement names the item through
                    // <LastGet>[0], and the handler reads the GetFirstFreeItemID result back into
                    // IDtxt. IsActive is written as 1, and ContainerItem and ContentItem as 0.
                    string loadQuery = "INSERT INTO Items (ID, Name, DESCRIPTION, MainCategoryID, form_id, vendor_id, SalesPrice, barcode, expiry, IsVatEnabled, " +
                        "Parts, trade_discount, ExtraDiscount, tax,BeforeExpired, ServiceItem, VariableSalesPrice, Archived, FreezedItem, HasSerialNumber, HasGuarantyInfo, GuarantyInfo, " +
                        "DiscountIsByValue, Discount1, Discount2, ShowInStock, IsActive, ContainerItem, ContentItem, ProfitMethod, IsImported, DisableSalesReturns, ETAXCODE, ReceiptAlternativeName, MaximumAllowedDiscount, DateModified)" +
                                        String.Format("VALUES(<LastGet>[0], '{0}','{1}', {2}, {3}, {4}, {5},{6}, {7}, {8}, " +
                                        "{9}, {10}, {11}, {12}, ",

                                        new object[] {EscapeQuotes(NameTxt._Text), EscapeQuotes(DescriptionTxt._Text), Departmenttxt._ID,
                                        Categorytxt._ID, Suppliertxt._ID, SalesPricetxt._Text.ToDouble(), GetCheckValue(PrintLabels),
                                        GetCheckValue(Expirable), GetCheckValue(EnableVatCheck),
                                        partstxt._Text.ToDouble(), discounttext._Text.ToDouble(),
                                        this.Extadiscounttext._Text.ToDouble(), this.taxtext._Text.ToDouble()}) +
                                        String.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, '{7}', ",
                                        new object[]{BeforeExpired.Text.ToDouble(), GetCheckValue(ServiceItem), GetCheckValue(VariableSalesPrice),
                                        GetCheckValue(Archived), GetCheckValue(FreezedItem), GetCheckValue(HasSerialNumber), GetCheckValue(HasGuarantyInfochk),
                                        EscapeQuotes(GuarantyInfotxt.Text)}) +
                                        String.Format("{0}, {1}, {2}, {3}, {4}, 0,0, {5}, {6}, {7}, '{8}', '{9}', {10}, '<LocalTime>')",
                                        new object[]{this.SalesTypeTab.SelectedIndex == 0? "0" : "1", GomalDiscountPercent._Text.ToDouble(), DelegateDiscountPercent._Text.ToDouble(), GetCheckValue(ShowInStock),
                                        1, this.ProfitMethod._ID, GetCheckValue(this.IsImported), GetCheckValue(DisableSalesReturnsCheckbox), EscapeQuotes(this.EtaxCode._Text), EscapeQuotes(this.ReceiptAlternativeName._Text),
                                        this.MaximumAllowedDiscount._Text.Length >0? this.MaximumAllowedDiscount._Text.ToDouble().ToString() : "NULL"});

                    // This Get must come first: its result is Gets[0], and the category lookup
                    // further down is Gets[1].
                    SqlComm.Get("[Items]Select DBO.GetFirstFreeItemID()");
                    SqlComm.Exec(loadQuery);
                    // ItemsWork starts with the typed average cost, a NULL cost on tab 0,
                    // ReOrderVisible set to 1 and ReorderDifficult set to 0.
                    SqlComm.Exec("Insert Into Itemswork (ItemID, CostPrice, AverageCost, DateModified, ProfitMethodValue, ReorderDateRank, ReOrderVisible, ReorderDifficult) VALUES (<LastGet>[0], "
                        + (this.SalesTypeTab.SelectedIndex == 0 ? "Null" : LastCostPricetext._Text.ToDouble().ToString()) + ", " + AvgCosPriceTxt._Text.ToDouble() + ", '<LocalTime>', "
                        + (this.ProfitValue.Visibility == System.Windows.Visibility.Collapsed ? "Null" : this.ProfitValue._Text.ToDouble().ToString() ) + ", '<LocalTime>', 1, 0)");

                    // An itemCreated card with zero quantities at the default store opens the
                    // item's card history.
                    SqlComm.Exec("INSERT INTO ItemCards(CostPrice, ExpiryDate, ItemID, Operation, Packs, SalesPrice, Units, ztime, NewPacks, NewUnits, CardID, StoreID, StoreNewPacks, StoreNewUnits, MachineName, UserID, BranchID, EmployeeID, DateModified) VALUES " +
                        String.Format("({0}, Null, <LastGet>[0], {1}, 0, {2}, 0, '<LocalTime>', 0, 0, Null, {3}, 0, 0, '{4}', {5}, {6}, {7}, '<LocalTime>')", new object[] { AvgCosPriceTxt._Text.ToDouble(), (int)ItemOperations.itemCreated, SalesPricetxt._Text.ToDouble(), Settings.DefaultStore, Settings.MachineName, Users.CurrentUser.Id, Settings.BranchCurrent.ID, employeeID }));

                    foreach (IdeaListBox.values itembarcode in EanCodeList._Values) {
                        SqlComm.Exec("Insert Into CrossRefrences (Ref, itemID, DateModified) values ('" + EscapeQuotes(itembarcode.value) + "', <LastGet>[0], '<LocalTime>')");
                    }

                    for (int i = 0; i < RecipeGrid._Rows; i++) {
                        SqlComm.Exec("INSERT INTO Recipes (MasterItemID, IngredientItemID, Packs, Units, DateModified) VALUES (<LastGet>[0], " + RecipeGrid._GetCellValue(i, "IngredientID").ToInt() + ", " + RecipeGrid._GetCellValue(i, "Packs").ToInt() +
                            ", " + RecipeGrid._GetCellValue(i, "Units").ToInt() + ", '<LocalTime>')");
                    }
                    // Second Get of the batch, read as Gets[1] in the handler.
                    SqlComm.Get(String.Format("Select ETaxBrickCode From Categories Where ID={0}", Categorytxt._ID));
                    new IdeaMessage().PleasewaitShow(delegate(PleaseWaitWindow w) {
                        SqlComm.Results += delegate(object s, ResultsEventArgs e) {
                            this.Dispatcher.BeginInvoke(
                                new Action(delegate {
                                    if (e.Result.IsSuccessful) {
                                        // IDtxt takes the ID the server handed out, and the cache
                                        // entry is added or replaced under that ID.
                                        IDtxt._Text = e.Result.Gets[0].Table.Rows[0][0].ToString();
                                        ItemClass item = BuildItem();
                                        if (e.Result.Gets[1].HasRecords) {
                                            item.ETaxBrickCode = e.Result.Gets[1].Table.Rows[0]["ETaxBrickCode"].ToString();
                                        }
                                        if (!ItemsLoader.items.ContainsKey(IDtxt._Text.ToInt())) {
                                            ItemsLoader.items.Add(IDtxt._Text.ToInt(), item);
                                        }
                                        else {
                                            ItemsLoader.items[IDtxt._Text.ToInt()] = item;
                                        }
                                        String ItemJsonAnnounce = JsonConvert.SerializeObject(item) + ":=:";
                                        List<EanClass> modifiedEan = new List<EanClass>();

                                        // Every barcode in the list is new for a new item, so all
                                        // of them go into the cache and the announcement.
                                        foreach (IdeaListBox.values item1 in EanCodeList._Values) {
                                            EanClass ean = new EanClass();
                                            ean.ItemId = IDtxt._Text.ToInt();
                                            ean.Ean = item1.value;
                                            modifiedEan.Add(ean);

                                            DataRow newean = ItemsLoader.internationalBarcode.NewRow();
                                            newean["ItemID"] = IDtxt._Text.ToInt();
                                            newean["Ref"] = item1.value;
                                            ItemsLoader.internationalBarcode.Rows.Add(newean);
                                        }

                                        List<RecipesClass> modifiedRecipes = new List<RecipesClass>();
                                        // Recipe lines are cached and announced only for
                                        // ingredients found in the items cache, as in the edit
                                        // path.
                                        for (int i = 0; i < RecipeGrid._Rows; i++) {
                                            ItemClass ingredientItem;
                                            if (ItemsLoader.TryGetItem(RecipeGrid._GetCellValue(i, "IngredientID"), false, out ingredientItem)) {
                                                RecipesClass rc = new RecipesClass() {
                                                    MasterItemID = IDtxt._Text.ToInt(),
                                                    RecipeItemID = RecipeGrid._GetCellValue(i, "IngredientID").ToInt(),
                                                    Packs = RecipeGrid._GetCellValue(i, "Packs").ToInt(),
                                                    Units = RecipeGrid._GetCellValue(i, "Units").ToInt(),
                                                    Parts = ingredientItem.Parts,
                                                    SalesPrice = ingredientItem.SalesPrice,
                                                    CostPrice = ingredientItem.AverageCost
                                                };
                                                modifiedRecipes.Add(rc);
                                            }
                                        }
                                        Recipes.AddItemRecipe(modifiedRecipes);


                                        if (modifiedEan.Count > 0) {
                                            ItemJsonAnnounce += JsonConvert.SerializeObject(modifiedEan);
                                        }
                                        ItemJsonAnnounce += ":=:";
                                        if (modifiedRecipes.Count > 0) {
                                            ItemJsonAnnounce += JsonConvert.SerializeObject(modifiedRecipes);
                                        }
                                        IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "items" + ItemJsonAnnounce);

                                        if (this.Parent.GetType() == typeof(ProductDataWindow)) {
                                            ((ProductDataWindow)Parent).DialogResult = true;
                                        }
                                        // Closes the host window by its base type, as the edit
                                        // path does.
                                        if (System.Windows.Window.GetWindow(this).GetType().BaseType == typeof(IdeaWindow)) {
                                            ((IdeaWindow)System.Windows.Window.GetWindow(this)).Close();
                                        }
                                        else if (System.Windows.Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent)) {
                                            ((IdeaMdiChild)this.Parent).Close();
                                        }
                                        else if (System.Windows.Window.GetWindow(this).GetType().BaseType == typeof(System.Windows.Window)) {
                                            System.Windows.Window.GetWindow(this).Close();
                                        }
                                        else {
                                            MessageBox.Show("Parent window type is undefined");
                                        }
                                    }
                                    else {
                                        // A primary key clash offers a retry. On confirmation, the
                                        // ID box is raised by one and the whole save runs again
                                        // from the top by raising Click; otherwise focus returns
                                        // to the ID box.
                                        if (e.Result.LastErrorMessage.Contains("Violation of PRIMARY KEY constraint")) {
                                            if (new IdeaMessage().Confirm(TranslateExtension.Translate("invalidProductID"), true)) {
                                                IDtxt._Text = (IDtxt._Text.ToInt() + 1).ToString();
                                                Savebtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                            }
                                            else {
                                                IDtxt.Focus();
                                            }
                                        }
                                    }
                                }));
                        };
                        SqlComm.Execute("", "", false, false, false, new List<String>() { "Items" }, "", 0);
                    }, delegate(PleaseWaitWindow w) { });
                }
                #endregion New Item
            }
        }

        /// <summary>
        /// Builds the ItemClass that Save caches and announces, from the form fields plus the
        /// cached copy of the item when one exists.
        /// </summary>
        internal ItemClass BuildItem() {
            // Stays null unless the profit method takes a percentage or a fixed value.
            double? profitValue = null;
            if (this.ProfitMethod._ID == (int)ProfitMethods.percentageOfPrice || this.ProfitMethod._ID == (int)ProfitMethods.fixedValue) {
                profitValue = this.ProfitValue._Text.ToDouble();
            }

            //Get item from items loader
            ItemClass origItem;
            bool exists = ItemsLoader.TryGetItem(IDtxt._Text, false, out origItem);
            // Cost for an item that is not yet cached: the last cost on tab 1, otherwise the price
            // less the trade discount only. For example, 100 with 10 percent gives 90.
            double cost = this.SalesTypeTab.SelectedIndex == 1 ? LastCostPricetext._Text.ToDouble() : SalesPricetxt._Text.ToDouble() * (100 - discounttext._Text.ToDouble()) / 100;
            // A cached item keeps its cached average cost unless the form's average cost is above
            // 0 and below the sales price. With a cached cost of 7, a form value of 8 and a price
            // of 10, the result is 8; a form value of 12 keeps 7.
            if (exists) {
                cost = origItem.AverageCost;
                if (AvgCosPriceTxt._Text.ToDouble() > 0) {
                    if (AvgCosPriceTxt._Text.ToDouble() < SalesPricetxt._Text.ToDouble()) {
                        cost = AvgCosPriceTxt._Text.ToDouble();                    
                    }
                }
            }
            // An empty maximum discount becomes 100 in the cache, while the database gets NULL.
            // Packs 1 and Units 0 are fixed, and ChainSalesPrice copies the shown sales price.
            ItemClass item = new ItemClass() {
                ID = IDtxt._Text.ToInt(),
                Name = NameTxt._Text,
                Description = DescriptionTxt._Text,
                DepartmentID = Departmenttxt._ID,
                DepartmentName = Departmenttxt._Text,
                CategoryID = Categorytxt._ID,
                CategoryName = Categorytxt._Text,
                SupplierID = Suppliertxt._ID,
                SupplierName = Suppliertxt._Text,
                SalesPrice = SalesPricetxt._Text.ToDouble(),
                BarcodePrint = PrintLabels.IsChecked ?? false,
                Expirable = Expirable.IsChecked ?? false,
                IsVatEnabled = EnableVatCheck.IsChecked ?? false,
                Parts = partstxt._Text.ToInt(),
                TradeDiscount = discounttext._Text.ToDouble(),
                ExtraDiscount = Extadiscounttext._Text.ToDouble(),
                Tax = taxtext._Text.ToDouble(),
                ServiceItem = ServiceItem.IsChecked ?? false,
                VariableSalesPrice = VariableSalesPrice.IsChecked ?? false,
                Archived = false, //currently we dont use this property
                HasSerialNumber = HasSerialNumber.IsChecked ?? false,
                HasGuarantyInfo = HasGuarantyInfochk.IsChecked ?? false,
                GuarantyInfo = GuarantyInfotxt.Text,
                LastVendor = null,
                LastPurchaseCost = null,
                IsImported = IsImported.IsChecked ?? false,
                ProfitMethod = this.ProfitMethod._ID,
                ProfitValue = profitValue,
                ContainerItem = false,
                ContentItem = false,
                Discount1 = GomalDiscountPercent._Text.ToDouble(),
                Discount2 = DelegateDiscountPercent._Text.ToDouble(),
                ShowInStock = ShowInStock.IsChecked ?? false,
                IsMedicine = null,
                DisableSalesReturns = DisableSalesReturnsCheckbox.IsChecked ?? false,
                ChainSalesPrice = SalesPricetxt._Text.ToDouble(),
                AverageCost = cost,
                CostPrice = null,
                Packs = 1,
                Units = 0,
                ETaxItemCode = this.EtaxCode._Text,
                FreezeSelling = this.FreezedItem.IsChecked ?? false,
                ReceiptAlternativeName = this.ReceiptAlternativeName._Text,
                MaximumAllowedDiscount = this.MaximumAllowedDiscount._Text.Length > 0 ? this.MaximumAllowedDiscount._Text.ToDouble() : 100,
                IsActive = true
            };

            // updatedProduct is the same object as item, so the assignments below change item
            // itself. Any profit method ID above 1 overwrites ProfitValue from the text, and tab 1
            // sets CostPrice to the last cost; otherwise CostPrice stays null.
            ItemClass updatedProduct = item;

            if (this.ProfitMethod._ID > 1) {
                updatedProduct.ProfitValue = this.ProfitValue._Text.ToDouble();
            }
            if (this.SalesTypeTab.SelectedIndex == 1) {
                updatedProduct.CostPrice = LastCostPricetext._Text.ToDouble();
            }
            return updatedProduct;
        }

        /// <summary>
        /// Turns a checkbox into the 0 or 1 written into SQL; an indeterminate (null) box counts as
        /// 0.
        /// </summary>
        private byte GetCheckValue(CheckBox chk) {
            if (chk.IsChecked == true)
                return 1;
            else
                return 0;
        }

        private void SetCheckValue(CheckBox chk, Boolean value) {
            chk.IsChecked = value;
        }

        #endregion Cliskings

        #region Find Childrens

        /// <summary>
        /// Collects every logical descendant of parent that is a T, depth first in logical-tree
        /// order; Save uses it to find the required fields under grid.
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(object parent) where T : DependencyObject {
            List<T> logicalCollection = new List<T>();
            GetLogicalChildCollection<T>(parent as DependencyObject, logicalCollection);
            return logicalCollection;
        }

        /// <summary>
        /// Recurses into every DependencyObject child whether or not it matched T, so matches
        /// nested inside non-matching containers are still found. Children that are not
        /// DependencyObjects, such as plain text content, are skipped.
        /// </summary>
        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject {
            System.Collections.IEnumerable children = LogicalTreeHelper.GetChildren(parent);

            foreach (object child in children) {
                if (child is DependencyObject) {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T) {
                        logicalCollection.Add(child as T);
                    }

                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        #endregion Find Childrens

        #region Vaildations

        /// <summary>
        /// Checks one required element by its type. The first type test that matches decides, and
        /// elements of any other type pass. On failure it shows a message, tries to focus the
        /// element (focus errors are swallowed) and returns false.
        /// </summary>
        private bool VaildElementString(DependencyObject child) {
            if (child is TextBox) {
                if (String.IsNullOrEmpty((child as TextBox).Text)) {
                    new IdeaMessage().MessageBox("Please fill All Data", 0xA);
                    try {
                        (child as TextBox).Focus();
                    }
                    catch {
                    }
                    return false;
                }
            }
            else if (child is IdeaTextbox) {
                // IdeaTextbox reports its own validity through IamValied instead of being tested
                // for empty text.
                if (!(child as IdeaTextbox).IamValied) {
                    new IdeaMessage().MessageBox("Please fill All Data", 0xA);
                    try {
                        (child as IdeaTextbox).Focus();
                    }
                    catch {
                    }
                    return false;
                }
            }
            else if (child is IdeaTextBoxControl) {
                (child as IdeaTextBoxControl).ApplyTemplate();
                if ((child as IdeaTextBoxControl)._Text.Length == 0) {
                    // The message names the field by its _Title.
                    new IdeaMessage().MessageBox((child as IdeaTextBoxControl)._Title + " is Required ", 0xA);
                    try {
                        (child as IdeaTextBoxControl).Focus();
                    }
                    catch {
                    }
                    return false;
                }
            }
            else if (child is IdeaSelectorControl) {
                (child as IdeaSelectorControl).ApplyTemplate();
                if (String.IsNullOrEmpty((child as IdeaSelectorControl)._Text)) {
                    new IdeaMessage().MessageBox((child as IdeaSelectorControl)._Title + " is Required ", 0xA);
                    try {
                        (child as IdeaSelectorControl).Focus();
                    }
                    catch {
                    }
                    return false;
                }
            }
            else if (child is PasswordBox) {
                if (String.IsNullOrEmpty((child as PasswordBox).Password)) {
                    new IdeaMessage().MessageBox("Please fill All Data", 0xA);
                    try {
                        (child as PasswordBox).Focus();
                    }
                    catch {
                    }
                    return false;
                }
            }
            return true;
        }

        #endregion Vaildations

        #region Exit Button

        /// <summary>
        /// Closes the host the same way a successful save does, choosing the close call by the base
        /// type of the window; an MDI host closes this control's parent child.
        /// </summary>
        private void ExitBtn_Click(object sender, RoutedEventArgs e) {
            if (System.Windows.Window.GetWindow(this).GetType().BaseType == typeof(IdeaWindow)) {
                ((IdeaWindow)System.Windows.Window.GetWindow(this)).Close();
            }
            else if (System.Windows.Window.GetWindow(this).GetType().BaseType == typeof(IdeaMdiParent)) {
                ((IdeaMdiChild)this.Parent).Close();
            }
            else if (System.Windows.Window.GetWindow(this).GetType().BaseType == typeof(System.Windows.Window)) {
                System.Windows.Window.GetWindow(this).Close();
            }
            else {
                MessageBox.Show("Parent window type is undefined");
            }
        }

        #endregion Exit Button

        #region Key Presses

        /// <summary>
        /// Only a new item's ID can be unlocked by double-click; for a loaded item, DataLoaded
        /// keeps it read-only.
        /// </summary>
        private void IDtxt_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this._ID == 0) {
                IDtxt._IsReadOnly = false;
                IDtxt.Focus();
                IDtxt.SelectAll();
            }
        }

        /// <summary>
        /// F8 opens the item card report and F9 the purchase history. Focus returns to the name
        /// box, and the key is marked handled.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.F8) {
                itemMovement();
                NameTxt.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.F9) {
                purchaseMovement();
                NameTxt.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the average cost dialog modally, handing it this control as _parentRef.
        /// </summary>
        private void ChangeAverageCost_Click(object sender, RoutedEventArgs e) {
            var wind = new ProductsModifyAverageCost { _parentRef = this };
            wind.ShowDialog();
        }

        /// <summary>
        /// Opens the branch price dialog only for an item already in the items cache, passing its
        /// ID and chain sales price; an item not yet saved opens nothing.
        /// </summary>
        private void BranchesSalesprice_Click(object sender, System.Windows.RoutedEventArgs e) {
            ItemClass item;
            if (ItemsLoader.TryGetItem(this.IDtxt._Text, false, out item)) {
                var wind = new ProductBranchesSalesprice { _ID = item.ID, _Salesprice = item.ChainSalesPrice };
                wind.ShowDialog();
            }
        }

        #endregion Key Presses

        #region Recipe

        /// <summary>
        /// Opens the ingredient dialog modally over the main window, with this control as
        /// ParentRef.
        /// </summary>
        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            var wind = new ProductRecipe { ParentRef = this, Owner = System.Windows.Application.Current.MainWindow };
            wind.ShowDialog();
        }

        /// <summary>
        /// Removes the selected recipe line and does nothing when there are no rows or no
        /// selection. A line read from the database (numeric LoadedID) is also queued in
        /// deletedRecipes so that Save deletes its row; a line added in this session is only
        /// dropped from the grid.
        /// </summary>
        private void DeleteButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (RecipeGrid._Rows == 0) return;
            if (RecipeGrid._SelectedRow < 0) return;
            int id;
            if (int.TryParse(RecipeGrid._GetCellValue(RecipeGrid._SelectedRow, "LoadedID"), out id)) {
                RecipeGrid._DeleteRow(RecipeGrid._SelectedRow);
                this.deletedRecipes.Add(id);
            }
            else {
                RecipeGrid._DeleteRow(RecipeGrid._SelectedRow);
            }

            this.RecipeTotalCost._Text = RecipeGrid._DataSource.Compute("Sum(Total)", "").ToDouble().ToString("0.00"); // DBNull (0) once the last ingredient is gone
        }

        /// <summary>
        /// Shows the profit value box, titled percent or value, for percentageOfPrice and
        /// fixedValue. Any other method clears and collapses it, so Validate skips it and Save
        /// writes NULL.
        /// </summary>
        private void ProfitMethod__OnAfterSelect(int SelectedID) {
            switch (SelectedID) {
                case (int)ProfitMethods.percentageOfPrice:
                    this.ProfitValue._Title = TranslateExtension.Translate("percent");
                    this.ProfitValue.Visibility = System.Windows.Visibility.Visible;
                    break;
                case (int)ProfitMethods.fixedValue:
                    this.ProfitValue._Title = TranslateExtension.Translate("value");
                    this.ProfitValue.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    this.ProfitValue._Text = "";
                    this.ProfitValue.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }
        #endregion Recipe

    }

}
