/*
 * Lets a user view and edit the application's settings and writes them back to memory, the local
 * ini file and the database. The Loaded handler shows option panels according to the user's cloud
 * claims and copies the current Settings and Vat values into the controls. The save handler copies
 * the controls back into those objects, writes printer, language and drawer choices to the ini
 * file, and sends the SQL updates through one IdeaBulkSql. When the bulk reports its results, the
 * save handler announces a cache refresh and closes the window. The delivery-charge, sales-channel
 * and return-reason grids are edited only in memory until a save turns them into delimited
 * strings, while credit cards are deleted directly in the database and reloaded into their grid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Drawing.Printing;
using System.Windows.Controls;
using Privemex.Framework;
using System.IO.Ports;
using System.Windows.Media;
using System.Windows.Threading;

namespace Fly
{
    public partial class SettingsWindow : IdeaMdiChild
    {
	    /// <summary>
	    /// One message helper shared by every handler for selectors, input boxes, confirmations,
	    /// message boxes and the please-wait runner.
	    /// </summary>
	    IdeaMessage msg = new IdeaMessage();
	    /// <summary>
	    /// Set once the cards grid columns exist, so that repeated calls to PoppulateCardsDf fill
	    /// rows without adding the columns again.
	    /// </summary>
	    bool cardsGridColumnsDone = false;
	    #region IdeaMdiChild Members
	
	    /// <summary>
	    /// Only defines grid columns; data is bound later in IdeaMdiChild_Loaded, so the columns
	    /// must exist before that handler assigns the data sources.
	    /// </summary>
	    public SettingsWindow()
	    {
		    this.InitializeComponent();
		    //Delivery Charges
		    DeliveryChargesGrid._AddColumn("id", "ID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
		    // The "id" column above has width 0, so the user sees only the name and value; the
		    // save handler still reads the ID column to rebuild the table.
		    DeliveryChargesGrid._AddColumn("name", "Name", 180, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
		    // The column keys here are lowercase ("value"), while reads and writes elsewhere use
		    // the captions ("Value", "Name", "ID").
		    DeliveryChargesGrid._AddColumn("value", "Value", 60, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
		    //Sales Channels
		    OrderReferalChannelsGrid._AddColumn("id", "ID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
		    // Sales channels carry only an id and a name; their IDs are generated in
		    // AddReferalChannel_Click as one above the largest existing ID.
		    OrderReferalChannelsGrid._AddColumn("name", "Name", 180, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
		    //  Sales Returns Reasons
		    SalesReturnsReasonsGrid._AddColumn("id", "ID", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
		    // Same id-plus-name layout as the sales channels, filled in the same way when a reason
		    // is added.
		    SalesReturnsReasonsGrid._AddColumn("name", "Name", 180, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
	    }
	
	    #endregion

	    /// <summary>
	    /// Escapes text for a single-quoted SQL literal by doubling every apostrophe, and turns
	    /// null into an empty string so String.Format never prints nothing in its place.
	    /// </summary>
	    private static string SqlText(string value)
	    {
		    // Example: "Joe's" becomes "Joe''s", which the server reads back as Joe's; text
		    // without apostrophes is returned unchanged.
		    return value == null ? "" : value.Replace("'", "''");
	    }
	
	    private void Button_Click(object sender, RoutedEventArgs e)
	    {
		    // Closes without saving; values typed into the controls are dropped because nothing is
		    // copied into Settings until SaveButton_Click runs.
		    this.Close();
	    }
	
	    private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
	    {
		    // The wholesale panel is the only one that is collapsed when a claim is missing; the
		    // branches below only make panels visible and never hide them.
		    if (!Settings.CloudUserClaims.WholeSales)
		    {
			    WholesalesSetting.Visibility = Visibility.Collapsed;
		    }
		    // A panel shown for one claim stays visible even if a later claim check is false,
		    // because no branch sets Visibility back.
		    if (Settings.CloudUserClaims.EInvoiceEG)
		    {
			    EtaSettingsEG.Visibility = Visibility.Visible;
		    }
		    if (Settings.CloudUserClaims.Rsd)
		    {
			    RsdSettingsSA.Visibility = Visibility.Visible;
		    }
		    if (Settings.CloudUserClaims.EReceiptEG)
		    {
			    EReceiptEGSettingsEG.Visibility = Visibility.Visible;
		    }
		    // The shared item-codes panel is needed by either Egyptian e-invoice or e-receipt, so
		    // it shows when at least one of the two claims is true.
		    if (Settings.CloudUserClaims.EInvoiceEG || Settings.CloudUserClaims.EReceiptEG)
		    {
			    ETaxItemsCodesEG.Visibility = Visibility.Visible;
		    }
		    if (Settings.CloudUserClaims.CafeFly)
		    {
			    CafeflySettings.Visibility = Visibility.Visible;
		    }
		    // The combo index has to line up with the numeric values of the language enum, because
		    // the save handler casts SelectedIndex back to LanguagesEnum.
		    LanguageCombo.SelectedIndex = (int)IdeaSettings.DefaultLanguage;

		    // Printer and drawer names come straight from Settings; the selector buttons below are
		    // the usual way to change them.
		    ReportsPrinter.Text = Settings.ReportsPrinter;
		    ReceiptPrinter.Text = Settings.ReceiptPrinter;
		    LabelPrinter.Text = Settings.LabelsPrinter;
		    CasherDrawer.Text = Settings.CashDrawerPort;
		    // The currency name is only displayed here; MainCurrency_Click opens a currency
		    // browser and does not write this text itself.
		    MainCurrency.Text = Settings.DefultCurrencyName;
		    FrimName._Text = Settings.FirmName;
            TaxRegistrationNumber._Text = Settings.TaxRegistrationNumber;
            TaxActivityCode._Text = Settings.TaxActivityCode;
            BuildingNumber._Text = Settings.FirmBuilding;
            Street._Text = Settings.FirmStreet;
            District._Text = Settings.FirmDistrict;
            City._Text = Settings.FirmCity;
            PostalCode._Text = Settings.FirmPostalCode;
            FrimTel._Text = Settings.FirmTel;
		    TimeZone.Text = Settings.TimeZone;
		    Country.Text = Settings.Country;
		    // Hours are shown as plain text and are parsed back with ToInt on save, so non-numeric
		    // text is handled by that extension.
		    OpenHour._Text = Settings.OpenHour.ToString();
		    CloseHour._Text = Settings.CloseHour.ToString();

		    // VAT values live in the separate Vat object and are written to the VatTypes row with
		    // ID 1 on save.
		    VatRegistrationNumber._Text = Vat.VatRegistrationNumber;
		    VatPercent._Text = Vat.VatPercent.ToString();
		    onSales.IsChecked = Vat.OnSales;
		    onPurchases.IsChecked = Vat.OnPurchases;

		    //Sales Setting
            MaximumDiscount._Text = Settings.MaximumDiscount.ToString();
		    // Nullable checkboxes get plain bools here; on save they are read with "?? false" or
		    // "== true", so an indeterminate box is stored as false.
		    CanSellBelowCost.IsChecked = Settings.CanSellBelowCost;
		    VariableSalespriceAllProducts.IsChecked = Settings.VariableSalespriceAllProducts;
            AllowedCashDiscount._Text = Settings.AllowedCashDiscount.ToString();
            AllowedCreditDiscount._Text = Settings.AllowedCreditDiscount.ToString();
			AllowedDeliveryDiscount._Text = Settings.AllowedDeliveryDiscount.ToString();
		    SalesTotalRounding._Text = Settings.SalesTotalRounding.ToString();
		    DeliveryChargeEnableVat.IsChecked = Settings.DeliveryChargeEnableVat;
		    SalesReceiptPrintProductDetails.IsChecked = Settings.SalesReceiptPrintProductDetails;
		    MustSelectCustomersInSales.IsChecked = Settings.MustSelectCustomersInSales;
		    PreferPosCardsSalesEnd.IsChecked = Settings.PreferPosCardsSalesEnd;

		    //Resell
            WholesalesAverageCostPlusProfitPercent._Text = Settings.WholesalesAverageCostPlusProfitPercent.ToString();

            //Rewards
		    EnableRewardTracking.IsChecked = Settings.EnableRewardTracking;
		    RewardRedemptionPercentRate._Text = Settings.RewardRedemptionPercentRate.ToString();
		    RewardExpirationInMonthes._Text = Settings.RewardExpirationInMonthes.ToString();
		    PurchaseMinimum._Text = Settings.PurchaseMinimum.ToString();
		    RewardBlockDays._Text = Settings.RewardBlockDays.ToString();
		    RewardsEnableForNewCustomers.IsChecked = Settings.RewardsEnableForNewCustomers;

		    //Cashier
		    ShiftCloseShowDifference.IsChecked = Settings.ShiftCloseShowDifference;
		    ShiftClosePrintReport.IsChecked = Settings.ShiftClosePrintReport;
		    SeparateCachier.IsChecked = Settings.SeparateCashier;
		    UsePinNumber.IsChecked = Settings.UsePinNumber;

		    //Store
		    StoreTransferOnTwoSteps.IsChecked = Settings.StoreTransferOnTwoSteps;

		    //Item
		    BatchNumberEnabled.IsChecked = Settings.BatchNumberEnabled;

		    //Delivery Charges
		    DeliveryChargesGrid._DataSource = Settings.DeliveryCharges; DeliveryChargesGrid._SelectedRow = 0;

		    //  Sales Channels
		    OrderReferalChannelsGrid._DataSource = Settings.SalesChannels; 	OrderReferalChannelsGrid._SelectedRow = 0;

		    //Sales Returns Reasons
		    SalesReturnsReasonsGrid._DataSource = Settings.SalesReturnsReasons; SalesReturnsReasonsGrid._SelectedRow = 0;

		    // These three flags are loaded after the grids, but on save they go into the same
		    // Settings update as the cashier options.
		    UsePinInSalesCashCollection.IsChecked = Settings.UsePinInSalesCashCollection;
		    ReceiptPrintDiscountOnItemsNonInsuranceSales.IsChecked = Settings.ReceiptPrintDiscountOnItemsNonInsuranceSales;
            DeliveryFlyEnabled.IsChecked = Settings.DeliveryFlyEnabled;

            // Fills the cards grid from the in-memory CreditCards list and adds its columns on the
            // first call.
            PoppulateCardsDf();

            // Focus is queued at Loaded priority so it runs after the window has finished its
            // layout; calling Focus directly in this handler could act before the controls are
            // ready.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                #region Action()

                // FrimName is the first field the user lands on when the window opens.
                FrimName.Focus();

                #endregion
            }), DispatcherPriority.Loaded);
	    }
	
	    /// <summary>
	    /// Everything happens only if the connection opens; when it fails, neither the in-memory
	    /// Settings, the ini file nor the database is changed, and the window stays open.
	    /// </summary>
	    private void SaveButton_Click(object sender, RoutedEventArgs e)
	    {
		    // The first Exec calls only queue statements; nothing is sent until Execute at the end
		    // of this block, after the Results handler is attached.
		    IdeaBulkSql b = new IdeaBulkSql(true, false, true);
		    if(b.OpenConnection(true))
		    {//I used this bulk because exec may by used in the same time
			    // Settings is updated in memory first, and the SQL below is built from these
			    // updated values, so this copy must come before the String.Format.
			    Settings.FirmName = FrimName._Text;
                Settings.TaxRegistrationNumber = TaxRegistrationNumber._Text;
                Settings.TaxActivityCode = TaxActivityCode._Text;
                Settings.FirmBuilding = BuildingNumber._Text;
                Settings.FirmStreet = Street._Text;
                Settings.FirmDistrict = District._Text;
                Settings.FirmCity = City._Text;
                Settings.FirmPostalCode = PostalCode._Text;
                Settings.FirmTel = FrimTel._Text;
			    Settings.TimeZone = TimeZone.Text;
			    Settings.Country = Country.Text;
			    Settings.OpenHour = OpenHour._Text.ToInt();
			    Settings.CloseHour = CloseHour._Text.ToInt();

			    // A maximum discount above 100 percent is replaced by 20 in the textbox itself, so
			    // the user sees the corrected value and the same number reaches Settings and the
			    // database. Example: entering 150 stores 20, while 100 is kept as is.
			    if(MaximumDiscount._Text.ToDouble() > 100)
				    MaximumDiscount._Text = "20";

			    Settings.MaximumDiscount = MaximumDiscount._Text.ToDouble();
			    // Two null-handling forms are used here, "?? false" and "== true"; both turn an
			    // unchecked or indeterminate box into false.
			    Settings.CanSellBelowCost = CanSellBelowCost.IsChecked ?? false;
			    Settings.VariableSalespriceAllProducts = VariableSalespriceAllProducts.IsChecked ?? false;
			    Settings.MustSelectCustomersInSales = (MustSelectCustomersInSales.IsChecked == true);
                Settings.AllowedCashDiscount = AllowedCashDiscount._Text.ToDouble();
                Settings.AllowedCreditDiscount = AllowedCreditDiscount._Text.ToDouble();
                Settings.AllowedDeliveryDiscount = AllowedDeliveryDiscount._Text.ToDouble();
			    Settings.SalesTotalRounding = SalesTotalRounding._Text.ToDouble();
			    Settings.DeliveryChargeEnableVat = DeliveryChargeEnableVat.IsChecked ?? false;
			    Settings.SalesReceiptPrintProductDetails = (SalesReceiptPrintProductDetails.IsChecked == true);
			    Settings.PreferPosCardsSalesEnd = (PreferPosCardsSalesEnd.IsChecked == true);

			    // The VAT fields are copied into Vat here and are also read again from the
			    // controls when the VatTypes update is built.
			    Vat.VatRegistrationNumber = VatRegistrationNumber._Text;
			    Vat.VatPercent = VatPercent._Text.ToDouble();
			    Vat.OnPurchases = (onPurchases.IsChecked == true);
			    Vat.OnSales = (onSales.IsChecked == true);

			    Settings.DefultCurrencyName = MainCurrency.Text;

			    Settings.WholesalesAverageCostPlusProfitPercent = WholesalesAverageCostPlusProfitPercent._Text.ToDouble();

			    Settings.EnableRewardTracking = (EnableRewardTracking.IsChecked == true);
			    Settings.RewardRedemptionPercentRate = RewardRedemptionPercentRate._Text.ToDouble();
			    Settings.RewardExpirationInMonthes = RewardExpirationInMonthes._Text.ToInt();
			    Settings.PurchaseMinimum = PurchaseMinimum._Text.ToDouble();
			    Settings.RewardBlockDays = RewardBlockDays._Text.ToInt();
			    Settings.RewardsEnableForNewCustomers = (RewardsEnableForNewCustomers.IsChecked == true);

			    //Cashier
			    Settings.ShiftCloseShowDifference = (ShiftCloseShowDifference.IsChecked == true);
			    Settings.ShiftClosePrintReport = (ShiftClosePrintReport.IsChecked == true);
			    Settings.SeparateCashier = (SeparateCachier.IsChecked == true);
			    Settings.UsePinNumber = (UsePinNumber.IsChecked == true);
			    Settings.UsePinInSalesCashCollection = (UsePinInSalesCashCollection.IsChecked == true);
			    Settings.ReceiptPrintDiscountOnItemsNonInsuranceSales = (ReceiptPrintDiscountOnItemsNonInsuranceSales.IsChecked == true);
                Settings.DeliveryFlyEnabled = (DeliveryFlyEnabled.IsChecked == true);

			    //Store
			    Settings.StoreTransferOnTwoSteps = (StoreTransferOnTwoSteps.IsChecked == true);

			    //Item
			    Settings.BatchNumberEnabled = (BatchNumberEnabled.IsChecked == true);


			    // The ini file keeps machine-local choices such as language, printers and the cash
			    // drawer port, alongside the shared database settings.
			    IdeaIni i = new IdeaIni(IdeaSettings.IniPath);
			    // Changes the language in memory at once; the window's own text is not
			    // re-translated by this line.
			    IdeaSettings.DefaultLanguage = (LanguagesEnum)LanguageCombo.SelectedIndex;
			    i.WriteSetting("settings", "DefaultLanguage", LanguageCombo.SelectedIndex);

			    Settings.ReportsPrinter = ReportsPrinter.Text;
			    i.WriteSetting("Printing", "ReportsPrinter", ReportsPrinter.Text);

			    Settings.ReceiptPrinter = ReceiptPrinter.Text;
			    i.WriteSetting("Printing", "ReceiptPrinter", ReceiptPrinter.Text);

			    Settings.LabelsPrinter = LabelPrinter.Text;
			    i.WriteSetting("Printing", "LabelsPrinter", LabelPrinter.Text);

			    Settings.CashDrawerPort = CasherDrawer.Text;
			    i.WriteSetting("settings", "CashDrawerPort", CasherDrawer.Text);
                // SalesReceiptPrintProductDetails and DeliveryFlyEnabled go only to the ini file
                // and not into the Settings UPDATE below, so they are kept per machine.
                i.WriteSetting("Pos", "SalesReceiptPrintProductDetails", Settings.SalesReceiptPrintProductDetails);
                i.WriteSetting("Delivery", "DeliveryFlyEnabled", Settings.DeliveryFlyEnabled);

			    //Delivery Charges
			    string DcString = "";
			    // Each grid row becomes "id:-:name:-:value:~:". Example: rows (1, Local, 10) and
			    // (2, Far, 25.5) give "1:-:Local:-:10:~:2:-:Far:-:25.5:~:".
			    for(int c1 = 0;c1 < DeliveryChargesGrid._Rows;c1++)
			    {
				    DcString += DeliveryChargesGrid._GetCellValue(c1, "ID") + ":-:"
							     + DeliveryChargesGrid._GetCellValue(c1, "Name") + ":-:"
							     + DeliveryChargesGrid._GetCellValue(c1, "Value") + ":~:";
			    }
			    // The table is cleared and rebuilt from the string, so its contents match the grid
			    // exactly, including rows that were deleted or reordered.
			    Settings.DeliveryCharges.Rows.Clear();
			    // RemoveEmptyEntries drops the empty piece after the final ":~:"; an empty grid
			    // gives an empty string and leaves the table with no rows.
			    foreach(string s1 in DcString.Split(new string[]{":~:"}, StringSplitOptions.RemoveEmptyEntries))
			    {
				    // Field positions are fixed: 0 is id, 1 is name, 2 is value, matching the
				    // order in which the loop above joined them.
				    string[] fields = s1.Split(new string[]{":-:"}, StringSplitOptions.None);
				    DataRow row = Settings.DeliveryCharges.NewRow();
				    row["id"] = fields[0].ToInt();
				    row["name"] = fields[1];
				    row["value"] = fields[2].ToDouble();
				    Settings.DeliveryCharges.Rows.Add(row);
			    }

			    //Sales Channels
			    string ChannelsString = "";
			    // Sales channels use the same separators but only two fields per row,
			    // "id:-:name:~:".
			    for(int c1 = 0;c1 < OrderReferalChannelsGrid._Rows;c1++)
			    {
				    ChannelsString += OrderReferalChannelsGrid._GetCellValue(c1, "ID") + ":-:"
							        + OrderReferalChannelsGrid._GetCellValue(c1, "Name") + ":~:";
			    }
			    // The channel table is rebuilt the same way, so an ID taken away from the grid no
			    // longer appears in memory after the save.
			    Settings.SalesChannels.Rows.Clear();
			    foreach(String s1 in ChannelsString.Split(new string[]{":~:"}, StringSplitOptions.RemoveEmptyEntries))
			    {
				    string[] fields = s1.Split(new string[]{":-:"}, StringSplitOptions.None);
				    DataRow row = Settings.SalesChannels.NewRow();
				    row["id"] = fields[0].ToInt();
				    row["name"] = fields[1];
				    Settings.SalesChannels.Rows.Add(row);
			    }

			    //Sales Returns Reasons
			    string ReasonsString = "";
			    // Return reasons use the same two-field format as the channels.
			    for(int c1 = 0; c1 < SalesReturnsReasonsGrid._Rows; c1++)
			    {
				    ReasonsString += SalesReturnsReasonsGrid._GetCellValue(c1, "ID") + ":-:" + SalesReturnsReasonsGrid._GetCellValue(c1, "Name") + ":~:";
			    }
			    // The reasons table is also rebuilt, which is the only place the grid's in-memory
			    // deletions reach Settings.
			    Settings.SalesReturnsReasons.Rows.Clear();
			    foreach(String s1 in ReasonsString.Split(new string[]{":~:"}, StringSplitOptions.RemoveEmptyEntries))
			    {
				    string[] fields = s1.Split(new string[]{":-:"}, StringSplitOptions.None);
				    DataRow row = Settings.SalesReturnsReasons.NewRow();
				    row["id"] = fields[0].ToInt();
				    row["name"] = fields[1];
				    Settings.SalesReturnsReasons.Rows.Add(row);
			    }

			    // InvariantCulture makes numbers such as 12.5 print with a dot whatever the
			    // regional format is, so the server reads them as numbers; text values go through
			    // SqlText and sit inside quotes, and booleans are sent as 1 or 0. This statement
			    // has no WHERE clause, so every row in Settings gets these values.
			    b.Exec(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Update Settings set FirmName='{0}', FirmBuilding='{1}', FirmStreet='{2}', FirmDistrict='{3}', FirmCity='{4}', FirmPostalCode='{5}', TaxRegistrationNumber='{6}', TaxActivityCode='{7}', FirmTel ='{8}', TimeZone = '{9}', Country = '{10}' ,  OpenHour = {11}, CloseHour ={12}, MaximumDiscount={13}, AllowedCashDiscount={14}, AllowedCreditDiscount={15}, AllowedDeliveryDiscount={16}, SalesTotalRounding={17}, DeliveryChargeEnableVat={18}, WholesalesAverageCostPlusProfitPercent={19}, EnableRewardTracking={20}, RewardsEnableForNewCustomers={21}, RewardRedemptionPercentRate={22}, RewardExpirationInMonthes={23}, PurchaseMinimum={24}, RewardBlockDays={25}, ShiftCloseShowDifference={26}, ShiftClosePrintReport={27}, SeparateCashier={28}, UsePinNumberInSales={29}, StoreTransferOnTwoSteps={30}, BatchNumberEnabled={31}, CanSellBelowCost={32}, VariableSalespriceAllProducts={33}, MustSelectCustomersInSales={34}, PreferPosCardsSalesEnd={35}, UsePinInSalesCashCollection={36}, ReceiptPrintDiscountOnItemsNonInsuranceSales={37}, DateModified=GetDate()"
                        , SqlText(Settings.FirmName)
                        , SqlText(Settings.FirmBuilding)
                        , SqlText(Settings.FirmStreet)
                        , SqlText(Settings.FirmDistrict)
                        , SqlText(Settings.FirmCity)
                        , SqlText(Settings.FirmPostalCode)
                        , SqlText(Settings.TaxRegistrationNumber)
                        , SqlText(Settings.TaxActivityCode)
						, SqlText(FrimTel._Text)
						, SqlText(Settings.TimeZone)
						, SqlText(this.Country.Text)
						, Settings.OpenHour
						, Settings.CloseHour
						, Settings.MaximumDiscount
						, Settings.AllowedCashDiscount
						, Settings.AllowedCreditDiscount
						, Settings.AllowedDeliveryDiscount
						, Settings.SalesTotalRounding
						, Settings.DeliveryChargeEnableVat ? 1 : 0
						, Settings.WholesalesAverageCostPlusProfitPercent
						, EnableRewardTracking.IsChecked == true ? 1 : 0
						, RewardsEnableForNewCustomers.IsChecked == true ? 1 : 0
						, Settings.RewardRedemptionPercentRate
						, Settings.RewardExpirationInMonthes
						, Settings.PurchaseMinimum
						, Settings.RewardBlockDays
						, ShiftCloseShowDifference.IsChecked == true ? 1 : 0
						, ShiftClosePrintReport.IsChecked == true ? 1 : 0
						, SeparateCachier.IsChecked == true ? 1 : 0
						, UsePinNumber.IsChecked == true ? 1 : 0
						, StoreTransferOnTwoSteps.IsChecked == true ? 1 : 0
						, BatchNumberEnabled.IsChecked == true ? 1 : 0
						, CanSellBelowCost.IsChecked == true ? 1 : 0
						, VariableSalespriceAllProducts.IsChecked == true ? 1 : 0
						, MustSelectCustomersInSales.IsChecked == true ? 1 : 0
						, PreferPosCardsSalesEnd.IsChecked == true ? 1 : 0
						, UsePinInSalesCashCollection.IsChecked == true ? 1 : 0
						, ReceiptPrintDiscountOnItemsNonInsuranceSales.IsChecked == true ? 1 : 0));
			    // The delimited grid strings built above are stored as text in SettingsGlobal,
			    // with apostrophes in names doubled by SqlText.
			    b.Exec("Update SettingsGlobal Set deliveryCharges1='" + SqlText(DcString) + "', SalesChannels1='" + SqlText(ChannelsString) + "', SalesReturnsReasons1='" + SqlText(ReasonsString) + "', DateModified=GetDate()");
			    // Only the VAT type with ID 1 is updated; its percent is formatted with
			    // InvariantCulture like the settings above.
			    b.Exec(String.Format(System.Globalization.CultureInfo.InvariantCulture, "UPDATE VatTypes SET VatPercent = {0}, VatRegistrationNumber='{1}', OnPurchases = {2}, OnSales = {3}, DateModified=GetDate() WHERE ID=1", Vat.VatPercent, SqlText(VatRegistrationNumber._Text), (onPurchases.IsChecked == true) ? 1 : 0, (onSales.IsChecked == true) ? 1 : 0));

			    // The handler is attached before Execute so it cannot miss the result; it runs on
			    // whatever thread the bulk uses, hence the dispatcher hop.
			    b.Results += delegate(object s2, ResultsEventArgs e2)
			    {
				    // Moves to the window's UI thread, because Close and the announcement must not
				    // run on a background thread.
				    Engines.InvokeIfRequired(this.Dispatcher, delegate
				    {
					    // Asks the connection to announce a settingsGlobal cache refresh, so other
					    // parts that cache these values can reload them.
					    IdeaSettings.Connection.Announce(AnnouncementsEnum.RefreshCache, "settingsGlobal", "*");
					    // The window closes only after the result arrives, so a save that never
					    // reports back leaves the window open.
					    this.Close();
				    }, DispatcherPriority.Normal);
			    };
			    // Sends all queued Exec statements as one batch labelled "settings".
			    b.Execute("", "settings", false, false);
		    }
	    }
	
	    /// <summary>
	    /// Lists every installed printer with a running index starting at 0, lets the user pick
	    /// one, and stores its name as the receipt printer.
	    /// </summary>
	    private void ReceiptSelect_Click(object sender, RoutedEventArgs e)
	    {
		    int c = 0;
		    DataTable dt = new DataTable();
		    dt.Columns.Add(new DataColumn("Printer"));
		    dt.Columns.Add(new DataColumn("ID"));
		    // PrinterSettings.InstalledPrinters lists the printer names Windows reports on this
		    // machine; when there are none, the selector receives an empty table.
		    foreach(string prt in PrinterSettings.InstalledPrinters)
		    {
			    dt.Rows.Add(prt, c);
			    c++;
		    }
		    int row;
		    string returnedvalue;
		    // The selector returns the value of the "Printer" column of the chosen row in
		    // returnedvalue, which is why that column name is passed last.
		    if(msg.Selector(dt, "Receipt Printer".Translate(), new System.Collections.Generic.List<string>{"Printer", "ID"}, new System.Collections.Generic.List<TextAlignment>{TextAlignment.Left, TextAlignment.Center}
			    , 1, 0, out row, out returnedvalue, "Printer"))
		    {
			    // After a pick, focus moves to the next control, so keyboard entry continues
			    // through the form.
			    ReceiptPrinter.Text = returnedvalue;
			    ((FrameworkElement)Keyboard.FocusedElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		    }
		    else
		    {
			    // Cancelling the selector clears the field rather than keeping the previous
			    // printer, so a save after cancelling stores an empty name.
			    ReceiptPrinter.Text = "";
		    }
	    }
	
	    /// <summary>
	    /// Same flow as the receipt printer, but the result goes to the labels printer field.
	    /// </summary>
	    private void LabelsSelect_Click(object sender, RoutedEventArgs e)
	    {
		    int c = 0;
		    DataTable dt = new DataTable();
		    dt.Columns.Add(new DataColumn("Printer"));
		    dt.Columns.Add(new DataColumn("ID"));
		    foreach(string prt in PrinterSettings.InstalledPrinters)
		    {
			    dt.Rows.Add(prt, c);
			    c++;
		    }
		    int row;
		    string returnedvalue;
		    if(msg.Selector(dt, "Labels Printer".Translate(), new System.Collections.Generic.List<string>{"Printer", "ID"}, new System.Collections.Generic.List<TextAlignment>{TextAlignment.Left, TextAlignment.Center}
			    , 1, 0, out row, out returnedvalue, "Printer"))
		    {
			    LabelPrinter.Text = returnedvalue;
			    ((FrameworkElement)Keyboard.FocusedElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		    }
		    else
		    {
			    // Cancelling clears the labels printer as well.
			    LabelPrinter.Text = "";
		    }
	    }
	
	    /// <summary>
	    /// Same flow again, storing the chosen name as the reports printer.
	    /// </summary>
	    private void A4PrinterSelect_Click(object sender, RoutedEventArgs e)
	    {
		    int c = 0;
		    DataTable dt = new DataTable();
		    dt.Columns.Add(new DataColumn("Printer"));
		    dt.Columns.Add(new DataColumn("ID"));
		    foreach(string prt in PrinterSettings.InstalledPrinters)
		    {
			    dt.Rows.Add(prt, c);
			    c++;
		    }
		    int row;
		    string returnedvalue;
		    if(msg.Selector(dt, "Reports Printer".Translate(), new System.Collections.Generic.List<string>{"Printer", "ID"}, new System.Collections.Generic.List<TextAlignment>{TextAlignment.Left, TextAlignment.Center}
			    , 1, 0, out row, out returnedvalue, "Printer"))
		    {
			    ReportsPrinter.Text = returnedvalue;
			    ((FrameworkElement)Keyboard.FocusedElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		    }
		    else
		    {
			    // As with the other printers, a cancelled selection leaves this field empty.
			    ReportsPrinter.Text = "";
		    }
	    }
	
	    /// <summary>
	    /// Builds the country list from every specific culture's region, so the same country can
	    /// appear more than once when several cultures share it, such as English and Spanish in the
	    /// United States.
	    /// </summary>
	    private void CountrySelect_Click(object sender, RoutedEventArgs e)
	    {
		    int c = 0;
		    DataTable dt = new DataTable();
		    dt.Columns.Add(new DataColumn("Country"));
		    dt.Columns.Add(new DataColumn("ID"));
		    foreach(System.Globalization.CultureInfo CurrentCulture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures))
		    {
			    System.Globalization.RegionInfo RegionalInfo = new System.Globalization.RegionInfo(CurrentCulture.Name);
			    // The counter is incremented before the row is added, so country IDs start at 1,
			    // while the printer and port lists start at 0.
			    c++;
			    dt.Rows.Add(RegionalInfo.EnglishName, c);
		    }
		    int row;
		    string returnedvalue;
		    if(msg.Selector(dt, "Country".Translate(), new System.Collections.Generic.List<string>{"Country", "ID"}, new System.Collections.Generic.List<TextAlignment>{TextAlignment.Left, TextAlignment.Center}
			    , 1, 0, out row, out returnedvalue, "Country"))
		    {
			    // Stores the English region name; the save handler writes this text as is, quoted,
			    // to the Country column.
			    Country.Text = returnedvalue;
			    ((FrameworkElement)Keyboard.FocusedElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		    }
		    else
		    {
			    Country.Text = "";
		    }
	    }
	
	    /// <summary>
	    /// Lists the system time zones with their standard UTC offset and lets the user pick one by
	    /// display name.
	    /// </summary>
	    private void TimeZone_Click(object sender, RoutedEventArgs e)
	    {
		    int c = 0;
		    DataTable dt = new DataTable();
		    dt.Columns.Add(new DataColumn("Zone"));
		    dt.Columns.Add(new DataColumn("UTC"));
		    dt.Columns.Add(new DataColumn("ID"));
		    foreach(TimeZoneInfo CurrentZone in TimeZoneInfo.GetSystemTimeZones())
		    {
			    c++;
			    // BaseUtcOffset.Hours keeps only whole hours and ignores daylight saving. Example:
			    // a +05:30 zone shows 5 and a -03:30 zone shows -3.
			    dt.Rows.Add(CurrentZone.DisplayName, CurrentZone.BaseUtcOffset.Hours, c);
		    }
		    int row;
		    string returnedvalue;
		    // The value 2 here, in place of 1 in the other selectors, goes with the extra UTC
		    // column; the returned value is taken from the "Zone" column.
		    if(msg.Selector(dt, "TimeZone".Translate(), new System.Collections.Generic.List<string>{"Zone", "UTC", "ID"}, new System.Collections.Generic.List<TextAlignment>{TextAlignment.Left, TextAlignment.Center, TextAlignment.Center}
			    , 2, 0, out row, out returnedvalue, "Zone"))
		    {
			    // The display name itself becomes the stored TimeZone setting.
			    TimeZone.Text = returnedvalue;
			    ((FrameworkElement)Keyboard.FocusedElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		    }
		    else
		    {
			    TimeZone.Text = "";
		    }
	    }
	
	    /// <summary>
	    /// Offers the serial ports reported by SerialPort.GetPortNames, indexed from 0, as the cash
	    /// drawer port.
	    /// </summary>
	    private void CasherDrwaer_Click(object sender, RoutedEventArgs e)
	    {
		    int c = 0;
		    DataTable dt = new DataTable();
		    dt.Columns.Add(new DataColumn("COM"));
		    dt.Columns.Add(new DataColumn("ID"));
		    foreach(string prt in SerialPort.GetPortNames())
		    {
			    dt.Rows.Add(prt, c);
			    c++;
		    }
		    int row;
		    string returnedvalue;
		    if(msg.Selector(dt, "CasherDrwaer".Translate(), new System.Collections.Generic.List<string>{"COM", "ID"}, new System.Collections.Generic.List<TextAlignment>{TextAlignment.Left, TextAlignment.Center}
			    , 1, 0, out row, out returnedvalue, "COM"))
		    {
			    // The chosen port name is written to Settings and to the ini file under "settings"
			    // when the user saves.
			    CasherDrawer.Text = returnedvalue;
			    ((FrameworkElement)Keyboard.FocusedElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		    }
		    else
		    {
			    // Cancelling clears the port, as with the printers.
			    CasherDrawer.Text = "";
		    }
	    }
	
	    /// <summary>
	    /// Opens the currencies browser in a modal window owned by the main window; when no browser
	    /// is returned, nothing opens.
	    /// </summary>
	    private void MainCurrency_Click(object sender, RoutedEventArgs e)
	    {
            var browser = IdeaBrowserData.OpenBrowser("currencies", 1);
            if (browser == null) return;
            new IdeaWindow()
            {
                Content = browser,
                SizeToContent = SizeToContent.Height,
                Title = "defaultCurrency".Translate(),
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow
            }.ShowDialog();
	    }
	
	    /// <summary>
	    /// Lets Up, Down and Enter move between controls, and marks the key as handled so the
	    /// control does not also act on it.
	    /// </summary>
	    private void DeliveryChargeEnableVat_PreviewKeyUp(object sender, KeyEventArgs e)
	    {
		    switch(e.Key)
		    {
						    // Up moves focus to the previous control in tab order.
						    case Key.Up: //UP
								    {
									    ((UIElement)e.OriginalSource).MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
									    e.Handled = true;
									    break;
								    }
						    // Down moves focus to the next control.
						    case Key.Down: //Down
								    {
									    ((UIElement)e.OriginalSource).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
									    e.Handled = true;
									    break;
								    }
						    // Enter behaves like Down, so the user can step through the fields
						    // with the Enter key.
						    case Key.Return: //Enter Up
								    {
									    ((UIElement)e.OriginalSource).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
									    e.Handled = true;
									    break;
								    }
		    }
	    }

        
	    /// <summary>
	    /// Opens the Egyptian e-invoice settings dialog modally; its button is visible only with
	    /// the EInvoiceEG claim.
	    /// </summary>
	    private void EtaSettingsEG_Click(object sender, RoutedEventArgs e)
	    {
            ETASettingsEG win1 = new ETASettingsEG();
            win1.ShowDialog();
	    }

	    /// <summary>
	    /// Opens the RSD settings dialog modally; its button is visible only with the Rsd claim.
	    /// </summary>
	    private void RsdSettingsSA_Click(object sender, RoutedEventArgs e)
	    {
            RSDSettings win1 = new RSDSettings();
            win1.ShowDialog();
	    }
	
	    #region Items Delivery Chargs
	    /// <summary>
	    /// A _Row of -1 tells the DeliveryChargeData dialog to add a new row, and _Ref gives it
	    /// this window so it can change the grid here.
	    /// </summary>
	    private void AddDC_Click(object sender, RoutedEventArgs e)
	    {
                new DeliveryChargeData()
                {
                    _Row = -1,
                    _Ref = this
                }.ShowDialog();
	    }

	    /// <summary>
	    /// Opens the same dialog for the selected row, prefilled with its current name and value.
	    /// </summary>
	    private void EditDC_Click(object sender, RoutedEventArgs e)
	    {
                new DeliveryChargeData()
                {
                    // The row index, not the ID, is passed, so the dialog edits the row at that
                    // position.
                    _Row = DeliveryChargesGrid._SelectedRow,
                    Name = { _Text = DeliveryChargesGrid._GetCellValue(DeliveryChargesGrid._SelectedRow, "Name") },
                    Value = { _Text = DeliveryChargesGrid._GetCellValue(DeliveryChargesGrid._SelectedRow, "Value") },
                    _Ref = this
                }.ShowDialog();
	    }

	    /// <summary>
	    /// Deletes the selected delivery charge from the grid only if no customer address refers to
	    /// its ID; the database changes only when the settings are saved.
	    /// </summary>
	    private void DelDC_Click(object sender, RoutedEventArgs e)
	    {
		    bool deletable = true;
		    // Row 0 is protected and can never be deleted, so at least one delivery charge
		    // remains.
		    if(DeliveryChargesGrid._SelectedRow == 0)
		    {
			    msg.MessageBox("youAreNotAllowedToDeleteFirstItem".Translate(), 10); return;
		    }
		    // This bulk is opened only to read, so the query runs before anything is removed.
		    IdeaBulkSql b = new IdeaBulkSql(true, true, false);
		    if(b.OpenConnection(false))
		    {
			    // Looks for customer addresses that use the selected charge's ID; even one match
			    // blocks the delete.
			    b.Get("SELECT Id FROM CustomersAddresses WHERE DeliveryChargeID=" + DeliveryChargesGrid._GetCellValue(DeliveryChargesGrid._SelectedRow, "ID").ToInt());
			    // The query runs inside the please-wait runner, and the Results handler clears the
			    // flag that is checked after it.
			    msg.PleasewaitShow(q =>
						    {
							    b.Results += delegate (object s1, ResultsEventArgs e1)
							    {
								    // A failed query returns early and leaves deletable true, so
								    // the delete can go on when the check could not be made.
								    if(!e1.Result.IsSuccessful) return;
								    if(e1.Result.Gets[0].Table.Rows.Count > 0) deletable = false;
							    };
							    b.Execute("", "", false, true);
						    });
		    }
		    // If the connection did not open, this flag is still true and the usage check is
		    // skipped.
		    if(!deletable)
		    {
			    msg.MessageBox("selectedItemUsedCannotDelete".Translate(), 10); return;
		    }
		    // Even after the check passes, the user must confirm; only the grid row is removed
		    // here.
		    if(msg.Confirm("deleteSelected".Translate(), false))
		    {
			    DeliveryChargesGrid._DeleteRow(DeliveryChargesGrid._SelectedRow);
		    }
	    }
	    #endregion

	    #region  Sales Channels (Confirmation)
	    /// <summary>
	    /// Adds a channel with a trimmed name; an empty or all-space entry adds nothing.
	    /// </summary>
	    private void AddReferalChannel_Click(object sender, RoutedEventArgs e)
	    {
		    	    String s = msg.InputBox("enterValue".Translate(), "", RulesEnum.String, 50).Trim();
			    if(s.Length > 0)
			    {
                    // The grid grows by one row first, and newRow keeps the old count, which is
                    // the index of the new empty row.
                    int newRow = OrderReferalChannelsGrid._Rows; OrderReferalChannelsGrid._Rows += 1;
                    // The new ID is one more than the largest existing ID, so deletions don't
                    // cause reuse of a lower number. Example: IDs 1, 2 and 5 give 6; an empty grid
                    // gives 1. The loop stops before newRow, so the new empty row is not read.
                    int maxId = 0; for(int c1 = 0; c1 < newRow; c1++) maxId = Math.Max(maxId, OrderReferalChannelsGrid._GetCellValue(c1, "ID").ToInt());
                    OrderReferalChannelsGrid._SetCellValue(newRow, "ID", (maxId + 1).ToString());
				    OrderReferalChannelsGrid._SetCellValue(newRow, "Name", s);
				    // The new row is selected so the user sees it at once.
				    OrderReferalChannelsGrid._SelectedRow = newRow;
			    }
	    }
	
	    private void EditReferalChannel_Click(object sender, RoutedEventArgs e)
	    {
		    // With no rows there is nothing selected to edit.
		    if(OrderReferalChannelsGrid._Rows == 0) return;
		    // The input box starts with the current name, and a blank result leaves the name
		    // unchanged.
		    String s = msg.InputBox("enterValue".Translate(), OrderReferalChannelsGrid._GetCellValue(OrderReferalChannelsGrid._SelectedRow, "Name"), RulesEnum.String, 50).Trim();
		    if(s.Length > 0)
		    {
			    OrderReferalChannelsGrid._SetCellValue(OrderReferalChannelsGrid._SelectedRow, "Name", s);
		    }
	    }
	
	    /// <summary>
	    /// Deletes a sales channel from the grid only when no POS ticket uses its ID, with the same
	    /// rules as for delivery charges.
	    /// </summary>
	    private void DelReferalChannel_Click(object sender, RoutedEventArgs e)
	    {
		    if(OrderReferalChannelsGrid._Rows == 0) return;
		    // As with delivery charges, the first channel can never be deleted.
		    if(OrderReferalChannelsGrid._SelectedRow == 0)
		    {
		        msg.MessageBox("youAreNotAllowedToDeleteFirstItem".Translate(), 10); return;
		    }
		    bool deletable = true;
		    IdeaBulkSql b = new IdeaBulkSql(true, true, false);
		    if(b.OpenConnection(false))
		    {
			    // Checks PosTickets for the selected channel's ID; any match keeps the channel.
			    b.Get("SELECT Id FROM PosTickets WHERE ChannelID=" + OrderReferalChannelsGrid._GetCellValue(OrderReferalChannelsGrid._SelectedRow, "ID").ToInt());
			    msg.PleasewaitShow(q =>
						    {
							    b.Results += delegate (object s1, ResultsEventArgs e1)
							    {
								    // A failed query leaves deletable true, as in the
								    // delivery-charge check.
								    if(!e1.Result.IsSuccessful) return;
								    if(e1.Result.Gets[0].Table.Rows.Count > 0) deletable = false;
							    };
							    b.Execute("", "", false, true);
						    });
		    }
		    // The usage check is also skipped when the connection cannot open.
		    if(!deletable)
		    {
			    msg.MessageBox("selectedItemUsedCannotDelete".Translate(), 10); return;
		    }
		    if(msg.Confirm("deleteSelected".Translate(), false))
		    {
			    // Removes only the grid row; the channel leaves the database when the settings are
			    // saved.
			    OrderReferalChannelsGrid._DeleteRow(OrderReferalChannelsGrid._SelectedRow);
		    }
	    }
	    #endregion
	
	    #region Cards
	    /// <summary>
	    /// Reloads the cards grid from the in-memory CreditCards list; it is called on load and
	    /// after each add, edit or delete.
	    /// </summary>
	    private void PoppulateCardsDf()
	    {
		    // The three columns are added only on the first call, keyed by the flag set just
		    // below.
		    if(!cardsGridColumnsDone)
		    {
			    CardsGrid._AddColumn ("name", "Name", 100, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
			    CardsGrid._AddColumn("accountName", "AccountName", 100, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
			    CardsGrid._AddColumn ("id", "ID", 40, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, null, TextWrapping.NoWrap, null, null);
		    }
		    cardsGridColumnsDone = true;
			
		    // The row count is set from CreditCards.count before filling, and each card from
		    // getAllCards is written into the next row in order.
		    CardsGrid._Rows = CreditCards.count;
		    int index1 = 0;
		    foreach(CreditCardClass c1 in CreditCards.getAllCards())
		    {
			    CardsGrid._SetCellValue(index1, "Name", c1.Name);
				    CardsGrid._SetCellValue(index1, "AccountName", c1.AccountName);
				    CardsGrid._SetCellValue(index1, "ID", c1.ID.ToString());
				    index1++;
			    }
			    // Selecting row 0 after each refresh means a later edit or delete acts on the
			    // first card unless the user picks another.
			    CardsGrid._SelectedRow = 0;
	    }
	
	    /// <summary>
	    /// Opens the card dialog modally and then reloads the grid from CreditCards, so the list
	    /// shows whatever the dialog saved.
	    /// </summary>
	    private void AddCard_Click(object sender, RoutedEventArgs e)
	    {
		    new CardsData().ShowDialog();
					    PoppulateCardsDf();
				    }
	
	    /// <summary>
	    /// Edits the selected card by its ID and reloads the grid afterwards.
	    /// </summary>
	    private void EditCard_Click(object sender, RoutedEventArgs e)
	    {
		    CardsData cd = new CardsData();
			// The card is found by the hidden ID column, not by its row position.
			cd._Id = CardsGrid._GetCellValue(CardsGrid._SelectedRow, "ID").ToInt();
			    cd._Load();//We don't use Plugin load because GridSource is not in memory
			    cd.ShowDialog();
					    PoppulateCardsDf();
				    }
	
	    /// <summary>
	    /// Deletes a card straight from the database after confirmation, then reloads the card
	    /// cache and the grid.
	    /// </summary>
	    private void DeleteCard_Click(object sender, RoutedEventArgs e)
	    {
		    // The first card can never be deleted.
		    if(CardsGrid._SelectedRow == 0) { msg.MessageBox("youAreNotAllowedToDeleteFirstItem".Translate(), 10); return; }
			    // The confirmation shows the card's name, so the user can check which card is
			    // about to go.
			    if(!msg.Confirm("deleteConfirm".Translate() + "\n" + CardsGrid._GetCellValue(CardsGrid._SelectedRow, "Name"), false)) return;
			    IdeaBulkSql bulk1 = new IdeaBulkSql(true, true, true);
			    if(bulk1.OpenConnection(false))
			    {
				    // Unlike the other lists, cards are deleted from the database at once and not
				    // on save.
				    bulk1.Exec("Delete From CreditDebitCards Where ID=" + CardsGrid._GetCellValue(CardsGrid._SelectedRow, "ID").ToInt());
				    // The cache query for credit cards is queued after the delete in the same
				    // batch, so the reloaded list no longer contains the deleted card.
				    bulk1.Get(CacheHandler.CacheIdentifiers["CreditCards"]);
			        String lastErrorMessage = "";
			        msg.PleasewaitShow(q =>
				                                {
						        bulk1.Results += (s1, e1) =>
						        {
							        if(e1.Result.IsSuccessful)
							        {
								        // CreditCards is rebuilt from the fresh table before the
								        // grid is refilled on the UI thread.
								        CreditCards.Init(e1.Result.Gets[0].Table);
								        Engines.InvokeIfRequired(this.Dispatcher, () => { PoppulateCardsDf(); }, DispatcherPriority.Normal);
							        }
							        else
							        {
								        // Failures are kept in a local variable and shown by the
								        // second callback passed to PleasewaitShow.
								        lastErrorMessage = e1.Result.LastErrorMessage;
							        }
						        };
						        bulk1.Execute();
					        }
                    , q =>
			                                {
				                                // The message box appears only when an error was
				                                // captured; a successful delete shows nothing.
				                                if(lastErrorMessage.Length > 0) MessageBox.Show(lastErrorMessage);
			                                });
			    }
	    }
	    #endregion
	
	    #region Sales Returns Reasons
	    /// <summary>
	    /// Adds a return reason with the same max-plus-one ID rule as the sales channels. Example:
	    /// IDs 3 and 4 give 5.
	    /// </summary>
	    private void AddsalesReturnsReasons_Click(object sender, RoutedEventArgs e)
	    {
		    string s = msg.InputBox("enterValue".Translate(), "", RulesEnum.String, 50).Trim();
		    if(s.Length > 0)
		    {
                // newRow keeps the old row count, which is the index of the row just added.
                int newRow = SalesReturnsReasonsGrid._Rows; SalesReturnsReasonsGrid._Rows += 1;
                int maxId = 0; for(int c1 = 0; c1 < newRow; c1++) maxId = Math.Max(maxId, SalesReturnsReasonsGrid._GetCellValue(c1, "ID").ToInt());
                SalesReturnsReasonsGrid._SetCellValue(newRow, "ID", (maxId + 1).ToString());
			    SalesReturnsReasonsGrid._SetCellValue(newRow, "Name", s);
			    SalesReturnsReasonsGrid._SelectedRow = newRow;
		    }
	    }
	
	    /// <summary>
	    /// Renames the selected reason; a blank entry changes nothing.
	    /// </summary>
	    private void EditsalesReturnsReasons_Click(object sender, RoutedEventArgs e)
	    {
		    // Returns early on an empty grid, since there is no selected row to read.
		    if(SalesReturnsReasonsGrid._Rows == 0) return;
		    string s = msg.InputBox("enterValue".Translate(), SalesReturnsReasonsGrid._GetCellValue(SalesReturnsReasonsGrid._SelectedRow, "Name"), RulesEnum.String, 50).Trim();
		    if(s.Length > 0)
		    {
			    SalesReturnsReasonsGrid._SetCellValue(SalesReturnsReasonsGrid._SelectedRow, "Name", s);
		    }
	    }
	
	    /// <summary>
	    /// Deletes a reason from the grid without any usage check; only row 0 is protected, and the
	    /// database changes on save.
	    /// </summary>
	    private void DelsalesReturnsReasons_Click(object sender, RoutedEventArgs e)
	    {
		    if(SalesReturnsReasonsGrid._Rows == 0) return;
		    if(SalesReturnsReasonsGrid._SelectedRow == 0)
		    {
			    msg.MessageBox("youAreNotAllowedToDeleteFirstItem".Translate(), 10); return;
		    }
		    if(msg.Confirm("deleteSelected".Translate(), false))
		    {
			    // The row leaves the grid now and leaves SettingsGlobal when the settings are
			    // saved.
			    SalesReturnsReasonsGrid._DeleteRow(SalesReturnsReasonsGrid._SelectedRow);
		    }
	    }
	    #endregion

        /// <summary>
        /// Opens the Egyptian e-receipt settings dialog modally; its button is visible only with
        /// the EReceiptEG claim.
        /// </summary>
        private void EReceiptEGSettingsEG_Click(object sender, RoutedEventArgs e)
        {
            ElectronivReceiptEGSettings win1 = new ElectronivReceiptEGSettings();
            win1.ShowDialog();
        }

        /// <summary>
        /// Opens the API keys dialog modally; this button is not tied to any claim in the Loaded
        /// handler.
        /// </summary>
        private void ApiKeysButton_Click(object sender, RoutedEventArgs e)
        {
            ApiKeys win1 = new ApiKeys();
            win1.ShowDialog();
        }

        /// <summary>
        /// Opens RegisterEGS modally from the item-codes button, which shows when either Egyptian
        /// e-invoice or e-receipt is enabled.
        /// </summary>
        private void ETaxItemsCodesEG_Click(object sender, RoutedEventArgs e)
        {
		    new RegisterEGS().ShowDialog();
        }

        /// <summary>
        /// Opens the CafeFly settings dialog modally; its button is visible only with the CafeFly
        /// claim.
        /// </summary>
        private void CafeflySettings_Click(object sender, RoutedEventArgs e)
        {
            new CafeFlySettings().ShowDialog();
        }
    }
}
