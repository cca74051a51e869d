/*
 * Main window of the point-of-sale client. Its constructor closes the splash window, runs a modal
 * login and ends the process when no user results, then logs the sign-in, adds the header widgets
 * and subscribes to the shared server connection. Server announcements and instructions update the
 * in-memory items, barcodes, recipes, customers, users and work loader, and refresh open windows
 * by passing UI work to the Dispatcher. When delivery telephony is licensed and enabled, modem
 * line events go through addCall and the AdClass_ handlers into the CallersLog table, the call log
 * grids and the notification side window. Sync copies changed and deleted server rows into a
 * SQLite cache file named after the login.
 */
using Privemex.Framework;
using static Privemex.Framework.BulkSqlResult;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;


namespace Fly
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : IdeaMdiParent
    {
        /// <summary>
        /// Splash window passed to the constructor. It is closed before the login dialog opens, so
        /// the modal login is the only window on screen.
        /// </summary>
        System.Windows.Window _splashWindow;
        /// <summary>
        /// Connection indicator on the right menu canvas. Its _On flag follows the connection's
        /// Connected and Disconnected events and is read again once the window has loaded.
        /// </summary>
        public IdeaLed Led;
        /// <summary>
        /// Small label beside the LED. It shows the connection's PingTimeout each time a message
        /// arrives and starts at "0".
        /// </summary>
        TextBlock PingTimeoutLabel;
        /// <summary>
        /// Telephony object. It is created on Loaded only in delivery mode, and its events drive
        /// the AdClass_ handlers further down.
        /// </summary>
        ad101Class AdClass;

        /// <summary>
        /// Copies firm and store name changes from Settings into the header text blocks.
        /// BeginInvoke queues the work on the UI thread, so the event may be raised from any
        /// thread. Property names other than the two handled here are ignored.
        /// </summary>
        private void HandleGlobalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.PropertyName)
                {
                    case "FirmName":
                        this.FirmName.Text = Settings.FirmName;
                        break;
                    case "StoreName":
                        this.StoreName.Text = Settings.StoreName;
                        break;
                }
                
            }));
        }
        /// <summary>
        /// Shared side window that lists incoming calls. It is sized and shown on Loaded in
        /// delivery mode and closed together with this window.
        /// </summary>
        public static Notification NotificationWindow = new Notification();

        /// <summary>
        /// Reused for the closing warning, the wait dialog on exit and the theme confirmation.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// Last CallersLog ID inserted for each modem line, indexed 0 to 3 like Line1 to Line4.
        /// addCall fills a slot from the insert result, and the missed-call and incoming hang-up
        /// handlers use it as the WHERE key of their update. A slot holds 0 until that line's first
        /// insert result arrives.
        /// </summary>
        private long[] modemLinesLastInsertedID = new long[4];
        /// <summary>
        /// Call log child window shared by every handler here. Its incoming and outgoing grids get
        /// their columns on Loaded.
        /// </summary>
        public static CallLogger calllog = new CallLogger();

        Dictionary<string, string> syncDictionary = new Dictionary<string, string>();
        /// <summary>
        /// 
        /// </summary>
        /// <param name="splashWindow"></param>
        public MainWindow(System.Windows.Window splashWindow)
        {
            // InitializeComponent runs first so that the named XAML elements used below exist:
            // header text blocks, canvases, the popup and its combos.
            InitializeComponent();
            Settings.GlobalPropertyChanged += HandleGlobalPropertyChanged;

            this.KeyDown += new KeyEventHandler((s1, e1) =>
            {
                // F2 pressed while Left Shift and the Caps Lock key are both held adds a
                // DebugModeStatus child. Each press adds another instance, and in debug mode the
                // announcement handler writes into one of them when IsLoadedAlready finds it.
                if (e1.Key == Key.F2 && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.Capital))
                {
                    _MainCanvas.Children.Add(new DebugModeStatus());
                }
            });

            // Menu visibility rules that run whenever the base raises _MenuBuilt. These rules only
            // collapse or disable entries; none of them makes an entry visible again.
            _MenuBuilt += () =>
            {
                if (Settings.DeliveryBoysEnabled == false)
                    _MenuItems["DeliveryBoys"].Visibility = System.Windows.Visibility.Collapsed;

                // Branch entries are hidden for a single-branch setup or an independent account.
                // For example, Branches.Count equal to 1 hides them even when the account is the
                // chain master.
                if (Settings.Branches.Count == 1 || Settings.CloudUserClaims.Independent)
                {
                    _MenuItems["Branches"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["BranchTransfer1"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["BranchTransfer2"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["BranchTransfer3"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuSeparators["BTSeparator"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["branchCustomers"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["purchasesTransfersFromWholesales"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuSeparators["purchasesTransfersFromWholesalesSep"].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Cash transfer and settlement entries remain only for the chain master account.
                if (IdeaSettings.CloudUser.IsChainMaster == false)
                {
                    _MenuItems["shiftsCashTransfer"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["BranchTransfersSettlement"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["PurchasesSettlementBranch"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuSeparators["PurchasesSettlementBranchSep"].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Sales menus and table layouts are kept only when the CafeFly claim is set.
                if (Settings.CloudUserClaims.CafeFly == false)
                {
                    _MenuItems["SalesMenus"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["TablesLayouts"].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Without the wholesale claim, the whole wholeSale menu is disabled item by item
                // and then collapsed, but only when that menu exists. The separate
                // wholesaleCustomerPayment item is collapsed in every case.
                if (Settings.CloudUserClaims.WholeSales == false)
                {
                    if (_Menu.ContainsKey("wholeSale"))
                    {
                        foreach (var item in _Menu["wholeSale"].Items)
                        {
                            // This compares exact types, so separators and any other item types
                            // are left untouched.
                            if (item.GetType() == typeof(MenuItem))
                            {
                                ((MenuItem)item).IsEnabled = false;
                            }
                        }
                        _Menu["wholeSale"].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    _MenuItems["wholesaleCustomerPayment"].Visibility = System.Windows.Visibility.Collapsed;
                }

                // The call center menu stays when either the license claim or the local client
                // setting enables it. Only when both are false is it disabled and hidden.
                if (Settings.CloudUserClaims.CallCenter == false && Settings.CallCenterClientEnabled == false)
                {
                    if (_Menu.ContainsKey("callCenter"))
                    {
                        foreach (var item in _Menu["callCenter"].Items)
                        {
                            if (item.GetType() == typeof(MenuItem))
                            {
                                ((MenuItem)item).IsEnabled = false;
                            }
                        }
                        _Menu["callCenter"].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                // sep001 is shared by the two electronic document items, so it disappears as soon
                // as either claim is off.
                if (Settings.CloudUserClaims.EReceiptEG == false)
                {
                    _MenuSeparators["sep001"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["electronicReceiptsEG"].Visibility = System.Windows.Visibility.Collapsed;
                }
                if (Settings.CloudUserClaims.EInvoiceEG == false)
                {
                    _MenuSeparators["sep001"].Visibility = System.Windows.Visibility.Collapsed;
                    _MenuItems["salesInvoiceSigningEG"].Visibility = System.Windows.Visibility.Collapsed;
                }
                // With two-step store transfer off, the receive entry is hidden, and the key is
                // looked up only when it is present.
                if (Settings.StoreTransferOnTwoSteps == false && _MenuItems.ContainsKey("StoreTransferReceive"))
                    _MenuItems["StoreTransferReceive"].Visibility = System.Windows.Visibility.Collapsed;
            };
            // The LED is given a fixed 24x24 size here because its margin is computed from Width
            // further down.
            Led = new IdeaLed();
            Led.Width = 24;
            Led.Height = 24;
            _splashWindow = splashWindow;
            _splashWindow.Close();
            LoginWindow login = new LoginWindow();
            login.ShowDialog();
            // If there is still no current user after the login dialog, the process exits with
            // code 0 and nothing below runs.
            if (Users.CurrentUser == null)
            {
                System.Environment.Exit(0);
                return;
            }
            else
            {
                // The signed-in name is copied into IdeaSettings before any database work below.
                IdeaSettings.UserName = Users.CurrentUser.Name;
                // The login record is written on a background task, so the window can appear
                // without waiting for the database.
                var loginLogTask = new Task(() =>
                {
                    IdeaBulkSql bulk = new IdeaBulkSql(false, true, false, "AfterLogin");
                    if (bulk.OpenConnection() == true)
                    {
                        // The machine name has its single quotes doubled, and a null name becomes
                        // an empty string. The time column gets the <LocalTime> token instead of a
                        // client timestamp.
                        bulk.Exec("Insert Into UsersLogging (UserID, TimeIn, MachineName) Values (" + Users.CurrentUser.Id.ToString() + ", '<LocalTime>', '" + (Settings.MachineName ?? "").Replace("'", "''") + "')");

                        // The handler is attached before Execute is called, so it receives the
                        // result of this batch.
                        bulk.Results += (s1, e1) =>
                        {
                            if (e1.Result.IsSuccessful)
                            {
                                // Execs[0] is the insert above, the only Exec in this batch. Its
                                // LastInsertedID is the new UsersLogging row ID, kept in
                                // Settings.UserLogLastID.
                                Settings.UserLogLastID = ((ExecResultMini)e1.Result.Execs[0]).LastInsertedID;
                            }

                            if (e1.Result.IsSuccessful)
                            {
                                // Days truncates the TimeSpan. With expiry 4 days 23 hours after
                                // the server time, Days is 4 and the warning shows. At 5 days 1
                                // hour it is 5 and no warning shows. An account that has already
                                // expired gives a negative value and also shows the warning.
                                if ((IdeaSettings.CloudUser.AccountExpiryDate.Subtract(e1.Result.LocalTime).Days <= 4))
                                {
                                    // InvokeIfRequired moves the modal warning onto this window's
                                    // Dispatcher when needed. The warning is given the server's
                                    // local time from the result rather than the machine clock.
                                    Engines.InvokeIfRequired(this.Dispatcher, new Action(() =>
                                    {
                                        CloudExpirationWarning exp = new CloudExpirationWarning();
                                        exp.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        exp._serverTime = e1.Result.LocalTime;
                                        exp.ShowDialog();
                                    }));
                                }
                            }

                        };
                        bulk.Execute("", "", false, true, false, null, "", 0, true);
                    }
                });
                loginLogTask.Start();

                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                VersionText.Text = ver.Major + "." + ver.Minor.ToString("00") + "." + ver.Revision.ToString("00");
                BarracudaLogin.Text = IdeaSettings.CloudUser.Login;
                UserLogin.Text = Users.CurrentUser.Name;
                // The admin flag and menu permissions feed the base class's menu building. A users
                // announcement for this same user replaces them later.
                _UserIsAdmin = Users.CurrentUser.IsAdmin;
                _UserMenuPermission = Users.CurrentUser.Menus;

                // The window is shown after login and before the header buttons are added. The
                // update check is started once, right after.
                Show();
                UpdateClass.FindUpdateSilent();

                Ellipse infoEllipse = new Ellipse();
                infoEllipse.Width = 20;
                infoEllipse.Height = 20;
                infoEllipse.Fill = IdeaSettings.ThemeCurrent.AccentColor1.ToBrush();
                infoEllipse.Stroke = IdeaSettings.ThemeCurrent.WindowForeground.ToBrush();
                infoEllipse.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                infoEllipse.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // Profile button that opens the UiSettings popup. It starts at canvas width minus
                // 42, for example 958 on a 1000-pixel canvas.
                var infoDropDown = new Button()
                {
                    Style = null,
                    Background = Brushes.Transparent,
                    BorderBrush = Brushes.Transparent,
                    Padding = new Thickness(0),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(_TopMostCanvas.ActualWidth - 42, 10, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Content = new System.Windows.Controls.Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Fly;component/Images/profile.png")), Width = 30, Height = 30 },
                };

                // Calculator button, placed at canvas width minus 74 at first, which is 32 pixels
                // left of the profile button.
                var calculatorButton = new Button()
                {
                    Style = null,
                    Background = Brushes.Transparent,
                    BorderBrush = Brushes.Transparent,
                    Padding = new Thickness(0),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(_TopMostCanvas.ActualWidth - 74, 10, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    ToolTip = TranslateExtension.Translate("calculator") + "     Ctrl+Shift+Y",
                    Content = new System.Windows.Controls.Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Fly;component/Images/calculator.png")), Width = 30, Height = 30 },
                };
                calculatorButton.Click += (s1, e1) =>
                {
                    // A Calculator is added only when IsLoadedAlready returns false for the
                    // translated calculator title.
                    if (IsLoadedAlready(TranslateExtension.Translate("calculator")) == false)
                    {
                        _MainCanvas.Children.Add(new Calculator());
                    }
                };

                // The settings popup is anchored to the profile button.
                UiSettings.PlacementTarget = infoDropDown;

                infoDropDown.Click += (s1, e1) =>
                {
                    // The popup contents are refreshed on every open: the expiry date as
                    // dd/MM/yyyy, the current language index and a rebuilt theme list.
                    CloudStatus._Text = IdeaSettings.CloudUser.AccountExpiryDate.ToString("dd/MM/yyyy");
                    LanguageCombo.SelectedIndex = (int)IdeaSettings.DefaultLanguage;
                    // i stays -1 when the current theme is not among IdeaSettings.Themes, which
                    // leaves the combo with no selection.
                    int i = -1;
                    ThemeCombo.Items.Clear();
                    foreach (ThemeClass theme in IdeaSettings.Themes)
                    {
                        // Items.Add returns the new index, which records the current theme's
                        // position.
                        int y = ThemeCombo.Items.Add(theme.Name);
                        if (theme == IdeaSettings.ThemeCurrent)
                        {
                            i = y;
                        }
                    }
                    ThemeCombo.SelectedIndex = i;
                       // IsOpen is set last. The two SelectionChanged handlers act only while the
                       // popup is open, so the selections made above do not write any settings.
                       UiSettings.IsOpen = true;
                };

                // On resize, both buttons are placed again using offsets of 46 and 82. These
                // differ from the 42 and 74 used at creation; a 1000-pixel canvas gives 954 and
                // 918.
                _TopMostCanvas.SizeChanged += (s1, e1) => {
                    infoDropDown.Margin = new Thickness(_TopMostCanvas.ActualWidth - 46, 10, 0, 0);
                    calculatorButton.Margin = new Thickness(_TopMostCanvas.ActualWidth - 82, 10, 0, 0);
                };
                _TopMostCanvas.Children.Add(infoDropDown);
                _TopMostCanvas.Children.Add(calculatorButton);

                // With the 24-pixel LED, the left margin is 240 - 24 = 216, so the LED's right
                // edge sits at 240.
                Led.Margin = new Thickness(240 - Led.Width, 1, 0, 0);
                _MenuRightCanvas.Children.Add(Led);
            }
            // The ping label is created after the login branch, 26 pixels wide at left 215, just
            // before the LED.
            PingTimeoutLabel = new TextBlock();
            PingTimeoutLabel.Width = 26;
            PingTimeoutLabel.TextAlignment = System.Windows.TextAlignment.Center;
            PingTimeoutLabel.FontSize = 9;
            PingTimeoutLabel.Foreground = Brushes.White;
            PingTimeoutLabel.Text = "0";
            PingTimeoutLabel.Margin = new Thickness(215, 7, 0, 0);
            _MenuRightCanvas.Children.Add(PingTimeoutLabel);

            
            // LED changes are queued through BeginInvoke, so these connection events may fire on
            // any thread.
            IdeaSettings.Connection.Disconnected += (s5, e5) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Led._On = false;
                }));
            };

            IdeaSettings.Connection.Connected += (s5, e5) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Led._On = true;
                }));
                // On every connect, an empty batch is executed through a fresh bulk once its
                // connection opens. The affected count and results are discarded.
                IdeaBulkSql bulk = new IdeaBulkSql(true, false, false, "Empty Bulk On First Connect");
                if (bulk.OpenConnection() == true)
                {
                    int affected;
                    string results;
                    bulk.Execute(out affected, out results, "", "");
                }

            };
            // Every received message refreshes the ping label with the connection's current
            // PingTimeout value.
            IdeaSettings.Connection.MessageReceived += (s6, e6) => {
                Dispatcher.BeginInvoke(new Action(() => {
                    PingTimeoutLabel.Text = IdeaSettings.Connection.PingTimeout.ToString();
                }));


            };

            // The handler is async, so the connection does not wait for the delayed cache refresh
            // or for the Task.Run reload further down.
            IdeaSettings.Connection.AnnounceReceived += async (object s7, AnnounceReceivedEventArgs e7) =>
            {
                // In debug mode, each announcement message is inserted at the top of a loaded
                // DebugModeStatus list, so the newest is first.
                if (Settings.DebugMode) { Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                {
                    if(IsLoadedAlready("DebugModeStatus", out IdeaMdiChild debugModeWin, false))
                        ((DebugModeStatus)debugModeWin).ItemsList.Items.Insert(0,e7.Message);
                })); }
                switch (e7.Type)
                {
                    case AnnouncementsEnum.RefreshCache:
                        // The message is a '|' separated list of cache identifiers, for example
                        // "unCollectedSales|a|b".
                        string[] idents = e7.Message.Split('|');
                        // The unCollectedSales marker only calls IsLoadedAlready for that window
                        // and is then dropped from the list. "unCollectedSales|a|b" therefore
                        // refreshes a and b.
                        if (e7.Message.StartsWith("unCollectedSales"))
                        {
                            Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                            {
                                ((IdeaMdiParent)System.Windows.Application.Current.MainWindow).IsLoadedAlready(TranslateExtension.Translate("unCollectedSales"));
                            }));
                            idents = idents.SubArray(1, idents.Length - 1);
                        }
                        // A message that holds only the marker leaves zero identifiers and ends
                        // the handler here.
                        if (idents.Length == 0) return;
                        // Each receiving client waits a random delay from GetRandomNumber(3, 30)
                        // seconds before refreshing, so the clients that get the same announcement
                        // do not reload at the same moment.
                        await Task.Delay(TimeSpan.FromSeconds(Engines.GetRandomNumber(3, 30))).ContinueWith((_) =>
                        {
                            IdeaBulkSql bulk = new IdeaBulkSql(false, true);
                            if (bulk.OpenConnection())
                            {
                                CacheHandler.RefreshCache(bulk, idents);
                                bulk.Results += (s1, e1) => { };
                                // An empty Results handler is attached first, and Execute runs
                                // only when RefreshCache queued at least one statement.
                                if (bulk.Count > 0) bulk.Execute("", "", true, true, false, null, "", 0, false);
                            }
                        });
                        break;
                    // A plain text announcement is shown in a standard message box on the UI
                    // thread.
                    case AnnouncementsEnum.Message:
                        Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                        {
                 System.Windows.MessageBox.Show(e7.Message);
                        }));
                        break;
                    case AnnouncementsEnum.Insert:
                        {
                            // A message whose serial is below the stored serial plus 5 skips the
                            // cache reload, but its payload is still applied. For example, stored
                            // 100 and incoming 103 give 105 > 103, so the reload is skipped;
                            // incoming 106 is not skipped. The stored serial is replaced in either
                            // case, and chain and branch serials are tracked separately.
                            bool skipCacheRefresh = false;
                            if (e7.IsChainSerialization)
                            {
                                if (Settings.ChainLastSerial + 5 > e7.MessageSerial) skipCacheRefresh = true;
                                Settings.ChainLastSerial = e7.MessageSerial;
                            }
                            else
                            {
                                if (Settings.BranchLastSerial + 5 > e7.MessageSerial) skipCacheRefresh = true;
                                Settings.BranchLastSerial = e7.MessageSerial;
                            }

                            // The first five characters name the payload kind and the rest is
                            // JSON. An unknown kind applies nothing and adds no cache identifiers.
                            string dataType = e7.Message.Substring(0, 5);
                            if (dataType == "works")
                            {
                                // For "works", the JSON is a DataTable handed whole to
                                // UpdateWorkLoader.
                                CacheHandler.UpdateWorkLoader(JsonConvert.DeserializeObject<DataTable>(e7.Message.Substring(5)));
                            }
                            else if (dataType == "items")
                            {
                                // An items payload has three ":=:" separated parts: item JSON,
                                // barcode list JSON and recipe list JSON. An empty second or third
                                // part leaves the existing barcodes or recipes untouched.
                                var parts = e7.Message.Substring(5).Split(new[] { ":=:" }, StringSplitOptions.None);
                                ItemClass item = JsonConvert.DeserializeObject<ItemClass>(parts[0]);
                                if (parts[1].Length > 0)
                                {
                                    // Barcodes are replaced rather than merged. The rows for this
                                    // ItemID are removed before the new list is added, so a
                                    // repeated message does not duplicate them.
                                    DataRow[] rws = ItemsLoader.internationalBarcode.Select(string.Format("ItemID={0}", item.ID));
                                    for (int i = 0; i < rws.Length; i++)
                                    {
                                        ItemsLoader.internationalBarcode.Rows.Remove(rws[i]);
                                    }
                                    foreach (EanClass newEanClass in JsonConvert.DeserializeObject<List<EanClass>>(parts[1]))
                                    {
                                        DataRow row = ItemsLoader.internationalBarcode.NewRow();
                                        row["ItemID"] = newEanClass.ItemId;
                                        row["Ref"] = newEanClass.Ean;
                                        ItemsLoader.internationalBarcode.Rows.Add(row);
                                    }
                                }
                                if (parts[2].Length > 0)
                                {
                                    Recipes.DeleteItemRecipe(item.ID);
                                    // The item's recipe is deleted and then rebuilt from the list
                                    // in the message.
                                    Recipes.AddItemRecipe(JsonConvert.DeserializeObject<List<RecipesClass>>(parts[2]));
                                }
                                // An existing item is replaced whole. When the change came from
                                // another login, the local AverageCost is kept, and for an
                                // independent account the local SalesPrice is kept as well.
                                // Example: a price change sent by another login keeps this
                                // client's cost and takes the new price unless the account is
                                // independent.
                                if (ItemsLoader.items.ContainsKey(item.ID))
                                {
                                    if (ItemsLoader.TryGetItem(item.ID.ToString(), false, out ItemClass currentItem))
                                    {
                                        if (e7.SenderLogin != IdeaSettings.CloudUser.Login)
                                        { 
                                            item.AverageCost = currentItem.AverageCost;
                                            if (Settings.CloudUserClaims.Independent == true) item.SalesPrice = currentItem.SalesPrice;
                                        }
                                    }
                                    ItemsLoader.items[item.ID] = item;
                                }
                                else
                                {
                                    ItemsLoader.items.Add(item.ID, item);
                                }

                                // After the cache change, a loaded products window is reloaded on
                                // the UI thread. The BaseType check requires the application's
                                // main window to derive directly from IdeaMdiParent.
                                Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                                {
                                    if (System.Windows.Application.Current.MainWindow.GetType().BaseType == typeof(IdeaMdiParent))
                                    {
                                        IdeaMdiParent parent = (IdeaMdiParent)System.Windows.Application.Current.MainWindow;
                                        parent.IsLoadedAlready(TranslateExtension.Translate("products"), out IdeaMdiChild productsWin, false);
                                        if (productsWin != null)
                                        {
                                            ((Products2)productsWin).Load();
                                        }
                                    }
                                }));
                            }
                            else if (dataType == "custm")
                            {
                                // Customers and users are updated in place when their Id exists
                                // and are added otherwise.
                                Customers.CustomerClass customer = JsonConvert.DeserializeObject<Customers.CustomerClass>(e7.Message.Substring(5));

                                if (Customers.Exists(customer.Id))
                                {
                                    Customers.Update(customer, false);
                                }
                                else
                                {
                                    Customers.Add(customer);
                                }
                            }
                            else if (dataType == "users")
                            {
                                Users.UserClass user = JsonConvert.DeserializeObject<Users.UserClass>(e7.Message.Substring(5));

                                if (Users.Exists(user.Id))
                                {
                                    Users.Update(user);
                                }
                                else
                                {
                                    Users.Add(user);
                                }

                                // When the updated user is the signed-in one, the admin flag and
                                // menu permissions are replaced and the menu is rebuilt.
                                if (user.Id == Users.CurrentUser.Id)
                                {
                                    _UserIsAdmin = user.IsAdmin;
                                    _UserMenuPermission = user.Menus;
                                    BuildMenu();
                                }
                            }

                            // Only the works and users payloads map to cache identifiers. Changes
                            // to items and custm trigger no reload here.
                            if (skipCacheRefresh == false)
                            {
                                List<string> cacheIdents = new List<string>();
                                switch (dataType)
                                {
                                    case "works":
                                        cacheIdents.Add("workLoader");
                                        break;
                                    case "users":
                                        cacheIdents.Add("UsersLoader");
                                        cacheIdents.Add("UsersMenusLoader");
                                        break;
                                }
                                if (cacheIdents.Count > 0)
                                {
                                    // The reload runs on the thread pool with RebuildCache off,
                                    // and this handler awaits it before returning.
                                    await Task.Run(() =>
                                    {
                                        IdeaBulkSql bulk = new IdeaBulkSql(false, true);
                                        if (bulk.OpenConnection())
                                        {
                                            CacheHandler.RefreshCache(bulk, cacheIdents.ToArray(), RebuildCache: false);
                                            bulk.Results += (s1, e1) => { };
                                            bulk.Execute("", "", false, true, false, null, "", 0, true);
                                        }
                                    });
                                }
                            }
                        }
                        break;
           
                    // Call center announcements use the same five-character prefix scheme as
                    // Insert, without the serial check.
                    case AnnouncementsEnum.CallCenter:
                        {
                            string dataType = e7.Message.Substring(0, 5);
                            if (dataType == "items")
                            {
                                var parts = e7.Message.Substring(5).Split(new[] { ":=:" }, StringSplitOptions.None);
                                ItemClass item = JsonConvert.DeserializeObject<ItemClass>(parts[0]);
                                if (parts[1].Length > 0)
                                {
                                    DataRow[] rws = ItemsLoader.internationalBarcode.Select(string.Format("ItemID={0}", item.ID));
                                    for (int i = 0; i < rws.Length; i++)
                                    {
                                        ItemsLoader.internationalBarcode.Rows.Remove(rws[i]);
                                    }
                                    foreach (EanClass newEanClass in JsonConvert.DeserializeObject<List<EanClass>>(parts[1]))
                                    {
                                        DataRow row = ItemsLoader.internationalBarcode.NewRow();
                                        row["ItemID"] = newEanClass.ItemId;
                                        row["Ref"] = newEanClass.Ean;
                                        ItemsLoader.internationalBarcode.Rows.Add(row);
                                    }
                                }
                                if (parts[2].Length > 0)
                                {
                                    Recipes.DeleteItemRecipe(item.ID);
                                    Recipes.AddItemRecipe(JsonConvert.DeserializeObject<List<RecipesClass>>(parts[2]));
                                }
                                if (ItemsLoader.items.ContainsKey(item.ID))
                                {
                                    // Unlike the Insert path, there is no sender check here. An
                                    // existing item always keeps its local AverageCost, and also
                                    // its SalesPrice when the account is independent.
                                    if (ItemsLoader.TryGetItem(item.ID.ToString(), false, out ItemClass currentItem))
                                    {
                                        item.AverageCost = currentItem.AverageCost;
                                        if (Settings.CloudUserClaims.Independent == true) item.SalesPrice = currentItem.SalesPrice;
                                    }
                                    ItemsLoader.items[item.ID] = item;
                                }
                                else
                                {
                                    ItemsLoader.items.Add(item.ID, item);
                                }

                                Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                                {
                                    if (System.Windows.Application.Current.MainWindow.GetType().BaseType == typeof(IdeaMdiParent))
                                    {
                                        IdeaMdiParent parent = (IdeaMdiParent)System.Windows.Application.Current.MainWindow;
                                        parent.IsLoadedAlready(TranslateExtension.Translate("products"), out IdeaMdiChild productsWin, false);
                                        if (productsWin != null)
                                        {
                                            ((Products2)productsWin).Load();
                                        }
                                    }
                                }));
                            }
                            else if (dataType == "works")
                            {
                                // Work loader data is applied directly, and no cache reload
                                // follows in this branch.
                                CacheHandler.UpdateWorkLoader(JsonConvert.DeserializeObject<DataTable>(e7.Message.Substring(5)));
                            }
                            else if (dataType == "callc")
                            {
                                // callc messages are split on '|' across the whole text, prefix
                                // included. Two parts mean a cancelled order, with parts2[1] as
                                // the balloon text. Three parts mean a new order, with parts2[1]
                                // as the order ID and parts2[2] as the text. Any other count shows
                                // nothing.
                                var parts2 = e7.Message.Split('|');
                                Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                                {
                                    IdeaMessage msgBox = new IdeaMessage();

                                    if (parts2.Length == 2)
                                    {
                                        // Different sounds mark a cancellation (doorbell2) and a
                                        // new order (doorbell4).
                                        var bell = new SoundPlayer(Properties.Resources.doorbell2);
                                        bell.Play();
                                        msgBox.BalloonNotify(TranslateExtension.Translate("callCenterOrderCancel"), parts2[1], 0, IdeaMessage.DialogIcons.error, Colors.Red);
                                    }

                                    if (parts2.Length == 3)
                                    {
                                        var bell = new SoundPlayer(Properties.Resources.doorbell4);
                                        bell.Play();
                                        // The order ID is passed as the balloon's operation ID.
                                        // The accept button receives it back and opens
                                        // CallCenterOrderNotify for that order.
                                        msgBox.BalloonNotify(TranslateExtension.Translate("callCenterOrder"), parts2[2], 0, IdeaMessage.DialogIcons.attention, null, null, true, TranslateExtension.Translate("accept"), TranslateExtension.Translate("close"), parts2[1].ToInt());
                                        msgBox._OnBalloonPositiveButtonClick += (int OperationId, out bool Cancel) =>
                                        {
                                            CallCenterOrderNotify callcenterordernotifyWindow = new CallCenterOrderNotify();
                                            callcenterordernotifyWindow._CallCenterOrderID = OperationId;
                                            ((IdeaMdiParent)System.Windows.Application.Current.MainWindow)._MainCanvas.Children.Add(callcenterordernotifyWindow);
                                            Cancel = false;
                                        };
                                        msgBox._OnBalloonNegativeButtonClick += (int OperationId, out bool Cancel) =>
                                        {
                                            Cancel = false;
                                        };
                                    }
                                }));
                            }
                        }
                        break;
                }

                
                 
            };
            IdeaSettings.Connection.OnInstructionReceived += (string operation) =>
            {

                string[] parts = operation.Split('\u0001');
                switch (parts[0])
                {
                    case "uplod":
                       
                        Engines.InvokeIfRequired(base.Dispatcher, new Action(() =>
                        {
                            // Upload progress lines are appended to the DataImport window's log
                            // only while that window is loaded; otherwise they are dropped.
                            if (IsLoadedAlready("DataImport", out IdeaMdiChild im, false) == true)
                            {
                                TextBox log = ((DataTransfer)im).Log;
                                log.Text += parts[1] + "\n";
                                log.ScrollToEnd();
                            }
                        }));
                        break;
                        
                    case "anoun":
                        // Call announcements from other clients are handled only when the local
                        // delivery setting is on.
                        if (!Settings.DeliveryFlyEnabled) //DeliveryFly only
                            break;
                        string[] data = parts[1].Split('|');
                        Engines.InvokeIfRequired(base.Dispatcher, new Action(() =>
                        {
                            // The argument is "phone|line|time" as built by addCall. The time part
                            // is ignored, so the call gets the local time minus one second.
                            // Announcing and logging are both off, so only the client whose modem
                            // took the call writes CallersLog, and the message is not sent out
                            // again.
                            addCall(data[0], data[1].ToInt(), null, false, false);
                        }));
                        break;
                    case "ident":
                        {
                            // The argument is "connectionName|address". An address of the form
                            // host:port keeps only the part before the first colon.
                            string[] clientParts = parts[1].Split('|');
                            Settings.ClientConnectionName = clientParts[0];
                            if (clientParts[1].Contains(":"))
                            {
                                Settings.ClientIP = clientParts[1].Split(':')[0];
                            }
                            else
                            {
                                Settings.ClientIP = clientParts[1];
                            }
                            Engines.InvokeIfRequired(base.Dispatcher, new Action(() =>
                            {
                                // The connection status text shows the name and address on two
                                // lines.
                                this.ConnectionStatus.Text = Settings.ClientConnectionName + "\n" + Settings.ClientIP;
                            }));
                            break;
                        }

                        
                }
            };

        }

        /// <summary>
        /// Delivery telephony is set up only when both the DeliveryFly license claim and the local
        /// setting are on; otherwise the delivery status grid is hidden. The connection status and
        /// the admin-only button are then set at Loaded priority.
        /// </summary>
        private void IdeaMdiParent_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.CloudUserClaims.DeliveryFly /*Via license*/ && Settings.DeliveryFlyEnabled /*Via local client setting*/)
            {
                calllog.IncomingGrid._AddColumn("date", "Date", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.IncomingGrid._AddColumn("time", "Time", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.IncomingGrid._AddColumn("PhoneNumber", "PhoneNumber", 120, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.IncomingGrid._AddColumn("caller", "CustomerName", 220, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                calllog.IncomingGrid._AddColumn("duration", "Duration", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.IncomingGrid._AddColumn("line", "Line", 40, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.IncomingGrid._AddColumn("rings", "Rings", 45, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.IncomingGrid._AddColumn("answerd", "Answerd", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                // The ztime column has width 0 and holds each row's DateTime.Now. Both views sort
                // on it in descending order, so the newest call is on top.
                calllog.IncomingGrid._AddColumn("ztime", "ztime", 0, ColumnDataTypesEnum.simpleDate, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap);
                calllog.IncomingGrid._DataSource.DefaultView.Sort = "[ztime] DESC";

                // The notification window receives the incoming grid. addCall later gives it the
                // grid row index of each new call.
                NotificationWindow.InitIncomigGrid(calllog.IncomingGrid);


                calllog.OutGoingGrid._AddColumn("date", "Date", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.OutGoingGrid._AddColumn("time", "Time", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.OutGoingGrid._AddColumn("phoneNumber", "PhoneNumber", 180, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.OutGoingGrid._AddColumn("caller", "CustomerName", 260, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Left);
                calllog.OutGoingGrid._AddColumn("duration", "Duration", 80, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.OutGoingGrid._AddColumn("line", "Line", 40, ColumnDataTypesEnum.String, System.Windows.TextAlignment.Center);
                calllog.OutGoingGrid._AddColumn("ztime", "ztime", 0, ColumnDataTypesEnum.simpleDate, System.Windows.TextAlignment.Center, false, false, null, System.Windows.TextWrapping.NoWrap);
                calllog.OutGoingGrid._DataSource.DefaultView.Sort = "[ztime] DESC";


                // The notification window fills the right edge of the work area at full height.
                // For example, a 1920-wide work area and a 300-wide window give Left 1620.
                NotificationWindow.Top = SystemParameters.WorkArea.Top;
                NotificationWindow.Left = SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width - NotificationWindow.Width;
                NotificationWindow.Height = SystemParameters.WorkArea.Height;
                NotificationWindow.Show();
                _MainCanvas.Children.Add(calllog);
                // D pressed with either Shift key adds the shared call log back to the canvas when
                // it is not already there.
                this.KeyDown += (object s, KeyEventArgs e1) =>
                {
                    if (e1.Key == Key.D)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (_MainCanvas.Children.Contains(calllog) == false)
                            {
                                _MainCanvas.Children.Add(calllog);
                            }
                        }
                    }
                };
                // The task only hands the ad101Class creation back to the Dispatcher, so the
                // object is built and its events are subscribed on the UI thread.
                var t1 = new Task(() =>
                 {
                     Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                     {
                         AdClass = new ad101Class(this, Settings.AreaCode, true);
                         AdClass.LineStatus += AdClass_LineStatus;
                         AdClass.lineOnOff += AdClass_lineOnOff;
                         AdClass.hookOn += AdClass_hookOn;
                         AdClass.incommingCall += AdClass_incommingCall;
                         AdClass.ringing += AdClass_ringing;
                         AdClass.answerCall += AdClass_answerCall;
                         AdClass.missedCall += AdClass_missedCall;

                         AdClass.hangUpOutgoing += AdClass_hangUpOutgoing;
                         AdClass.hangUpIncomming += AdClass_hangUpIncomming;
                         AdClass.dialingOutProgress += AdClass_dialingOutProgress;
                     }));
                 });

                t1.Start();
            }
            else
            {
                DeliveryStatusGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Queued at Loaded priority. The LED then reflects the connection state at that moment
            // rather than waiting for the next Connected or Disconnected event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Led._On = IdeaSettings.Connection.isConnected();
                this.ConnectionStatus.Text = Settings.ClientConnectionName + "\n" + Settings.ClientIP;
                // The connected-clients button is shown only to admins, and only on the chain
                // master or in a single-branch setup.
                if (IdeaSettings.CloudUser.IsChainMaster || Settings.Branches.Count == 1)
                {
                    if (Users.CurrentUser.IsAdmin)
                    {
                        ShowConnected.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }), DispatcherPriority.Loaded);
        }


        private void IdeaMdiParent_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any POS window with more than one sales grid row blocks closing: it is brought
            // forward, its grid is focused and a message is shown. A POS window with exactly one
            // row is removed from the canvas, and one with zero rows is left alone.
            if (IsLoadedAlready(typeof(Pos), out List<IdeaMdiChild> posWins, false))
            {
                foreach (IdeaMdiChild posWin in posWins)
                {
                    if (((Pos)posWin).SalesGrid._Rows == 1)
                    {
                        _MainCanvas.Children.Remove(((Pos)posWin));
                    }
                    if (((Pos)posWin).SalesGrid._Rows > 1)
                    {
                        ((Pos)posWin).BringToFront(false);
                        ((Pos)posWin).SalesGrid.Focus();
                        e.Cancel = true;
                        msg.MessageBox(TranslateExtension.Translate("mustClearSalesBeforeExit"), 10);
                        return;
                    }
                }
            }


            // Users and customers are saved through the wait dialog before the call log and
            // notification windows are closed.
            msg.PleasewaitShow((pleasewait) =>
            {
                Users.Save(false);
                Customers.Save(false);
            }, (o) =>
            {
            }, null, "", false, false, 100);
            calllog.Close();
            NotificationWindow.Close();
        }

        private void AdClass_dialingOutProgress(int lineIndex, string phoneNumberPart)
        {
       
        }

        /// <summary>
        /// The number is cut to 13 characters before the insert, the notification update and the
        /// grid row. For example, a 15-digit number keeps its first 13.
        /// </summary>
        private void AdClass_hangUpOutgoing(int lineIndex, string phoneNumber, DateTime callStartTime, DateTime callEndTime, int callDurationInSeconds)
        {
            if (phoneNumber.Length > 13)
            {
                phoneNumber = phoneNumber.Substring(0, 13);
            }
            var bulk = new IdeaBulkSql(false, false, true, "DeliveryFly Call");
            if (bulk.OpenConnection())
            {

                // Outgoing rows get IsIncoming 0, IsMissed 0 and no rings, with the start time
                // formatted by IdeaAdo.FormatFullDate for SQL Server. Their ID is not kept,
                // because outgoing calls receive no later update.
                bulk.Exec("Insert into CallersLog (DateCalled, PhoneNumber, IsIncoming, IsMissed, NumberOfRings, DurationInSeconds, ModemLine) Values (" + IdeaAdo.FormatFullDate(callStartTime, DatabaseTypesEnum.SqlServer) + ", '" + phoneNumber.Replace("'", "''") + "', 0, 0, 0, " + callDurationInSeconds.ToString() + ", " + lineIndex.ToString() + ")");
                bulk.Execute();
            }

            NotificationWindow.UpdateStatus(phoneNumber, lineIndex, Notification.CallState.End);

            string customerName = "";
            List<Customers.CustomerClass> foundCustomers;
            // The first customer matching the phone number supplies the name; with no match the
            // column stays empty.
            if (Customers.TryGetCustomer(Customers.SearchType.ByTelephone, phoneNumber, out foundCustomers) == true)
            {
                customerName = foundCustomers[0].Name;
            }
            // The time uses hh, a 12-hour clock with no AM/PM marker. A duration of 125 seconds
            // shows as 00:02:05. The last value fills the hidden ztime sort column.
            calllog.OutGoingGrid.AddDataWithNewRow(new object[] { callStartTime.ToShortDateString(),
                callStartTime.ToString("hh:mm:ss"),
                phoneNumber,
                customerName,
                TimeSpan.FromSeconds(callDurationInSeconds).ToString(),
                lineIndex.ToString(),
                DateTime.Now});
        }

        private void AdClass_missedCall(int lineIndex, string phoneNumber, DateTime callStartTime, int numberOfRings)
        {
            try
            {
                // The notification is updated before the database, so it changes even when the
                // connection fails to open.
                NotificationWindow.UpdateStatus(phoneNumber, lineIndex, Notification.CallState.MissedCall);

                var bulk = new IdeaBulkSql(false, true, true, "Deliveryfly Missedcall");
                if (bulk.OpenConnection())
                {
                    // Marks the row inserted by addCall for this line as missed, with zero
                    // duration. lineIndex must be in the range 0 to 3 to index the array.
                    bulk.Exec(String.Format("update CallersLog Set IsMissed=1, DurationInSeconds=0, NumberOfRings={0} Where ID={1}", numberOfRings, modemLinesLastInsertedID[lineIndex]));
                    bulk.Execute();
                }

            }
            catch (Exception ex)
            {
                // Exceptions are shown in full in a message box and are not passed back to the
                // telephony object.
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void AdClass_answerCall(int lineIndex, string phoneNumber, int ringsCount)
        {
            // Answering only updates the notification; the database row is completed at hang-up.
            NotificationWindow.UpdateStatus(phoneNumber, lineIndex, Notification.CallState.Answerd);
        }

        private void AdClass_hangUpIncomming(int lineIndex, string phoneNumber, DateTime callStartTime, DateTime callEndTime, int callDurationInSeconds, int numberOfRings)
        {
            try
            {
                // The notification gets the final state and duration first. The line's CallersLog
                // row is then completed with IsMissed 0, the duration and the ring count.
                NotificationWindow.UpdateStatus(phoneNumber, lineIndex, Notification.CallState.End);
                NotificationWindow.UpdateDuration(phoneNumber, lineIndex, callDurationInSeconds);
                var bulk = new IdeaBulkSql(false, true, true);
                if (bulk.OpenConnection())
                {
                    bulk.Exec(String.Format("update CallersLog Set IsMissed=0, DurationInSeconds={0}, NumberOfRings={1} Where ID={2}", callDurationInSeconds, numberOfRings.ToString(), modemLinesLastInsertedID[lineIndex]));
                    bulk.Execute();
                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void AdClass_ringing(int lineIndex, string phoneNumber, int numberOfRings)
        {
            try
            {
                // Ring counts go only to the notification window and are saved at hang-up or on a
                // missed call.
                NotificationWindow.UpdateRings(phoneNumber, lineIndex, numberOfRings);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        private void AdClass_incommingCall(int lineIndex, string phoneNumber, DateTime callStartTime)
        {
            // Incoming modem calls go through addCall on the UI thread with announcing and logging
            // both on.
            Engines.InvokeIfRequired(Dispatcher, new Action(() =>
            {
                addCall(phoneNumber, lineIndex, callStartTime);
            }));
        }

        private void AdClass_hookOn(int lineIndex, bool isHangup, int Identifier)
        {
            
        }

        private void AdClass_lineOnOff(int lineIndex, bool isON)
        {
            // Line indexes 0 to 3 colour Line1 to Line4 green when on and red when off. Other
            // indexes are ignored.
            switch (lineIndex)
            {
                case 0:
                    Line1.Fill = isON ? Brushes.Green : Brushes.Red;
                    break;
                case 1:
                    Line2.Fill = isON ? Brushes.Green : Brushes.Red;
                    break;
                case 2:
                    Line3.Fill = isON ? Brushes.Green : Brushes.Red;
                    break;
                case 3:
                    Line4.Fill = isON ? Brushes.Green : Brushes.Red;
                    break;
            }
        }

        private void AdClass_LineStatus(int LineIndex, string Status)
        {
        }

        
        /// <summary>
        /// Registers one call. It optionally announces the call to other clients, adds a row to the
        /// incoming grid, raises a notification (with the customer's first address when one is
        /// known), plays the delivery sound and optionally inserts a CallersLog row whose ID is
        /// stored for the line.
        /// </summary>
        private void addCall(string phoneNumber, int modemLine, DateTime? callStartTimeX = null, bool anounceToConnectedClients = true, bool logToDatabase=true)
        {
            try
            {
                // A missing start time becomes the current time minus one second.
                DateTime callStartTime = callStartTimeX ?? DateTime.Now.AddSeconds(-1);


                if (anounceToConnectedClients)
                {
                    IdeaSettings.Connection.Send("\u0001anoun\u0001" + IdeaSettings.CloudUser.Login + "\u0001" + String.Format("{0}|{1}|{2}", phoneNumber, modemLine, callStartTime.ToString("yyyy/MM/dd HH:mm:ss")));
                }

                string customerName = "";
                List<Customers.CustomerClass> foundCustomers;
                if (Customers.TryGetCustomer(Customers.SearchType.ByTelephone, phoneNumber,out foundCustomers) == true)
                {
                    customerName = foundCustomers[0].Name;
                    calllog.IncomingGrid.AddDataWithNewRow(new object[] { callStartTime.ToShortDateString(),
                    callStartTime.ToString("hh:mm:ss"),
                    phoneNumber,
                    customerName,
                    "",
                    modemLine.ToString(),
                    "",
                    "",
                    DateTime.Now});
                    // The index passed to the notification is the last grid row, clamped to 0 for
                    // an empty grid. For example, 5 rows give index 4.
                    var newRow = Math.Max(calllog.IncomingGrid._Rows - 1, 0);
                    if (foundCustomers[0].Addresses.Count > 0)
                    {
                        // The address is the first address's Building, Street, District, Floor and
                        // Apartment joined with '|'. A customer with no addresses sends an empty
                        // string.
                        NotificationWindow.AddNotificationWithData(phoneNumber, modemLine, callStartTime, customerName, foundCustomers[0].Addresses[0].Building + "|" + foundCustomers[0].Addresses[0].Street + "|" + foundCustomers[0].Addresses[0].District + "|" + foundCustomers[0].Addresses[0].Floor + "|" + foundCustomers[0].Addresses[0].Apartment, foundCustomers[0].Id.ToString(), newRow);
                    }
                    else
                    {
                        NotificationWindow.AddNotificationWithData(phoneNumber, modemLine, callStartTime, customerName, "", foundCustomers[0].Id.ToString(), newRow);
                    }
                } else
                {
                    calllog.IncomingGrid.AddDataWithNewRow(new object[] { callStartTime.ToShortDateString(),
                    callStartTime.ToString("hh:mm:ss"),
                    phoneNumber,
                    customerName,
                    "",
                    modemLine.ToString(),
                    "",
                    "",
                    DateTime.Now});
                    var newRow = Math.Max(calllog.IncomingGrid._Rows - 1, 0);
                    // An unknown number gets a notification without a name or customer ID; the
                    // grid's name column stays empty.
                    NotificationWindow.AddNotification(phoneNumber, modemLine, callStartTime, newRow);
                }
                SoundPlayer player = new SoundPlayer(Properties.Resources.deliveryfly);
                player.Play();
                
                if (logToDatabase)
                {
                    var bulk = new IdeaBulkSql(false, false, true);
                    if (bulk.OpenConnection())
                    {
                        // The 13-character cut applies only to the database insert. The grid and
                        // notification have already received the full number.
                        if (phoneNumber.Length > 13)
                        {
                            phoneNumber = phoneNumber.Substring(0, 13);
                        }
                        bulk.Exec("Insert into CallersLog (PhoneNumber, DateCalled, IsIncoming, ModemLine) Values ('" + phoneNumber.Replace("'", "''") + "', '<LocalTime>', 1, " + modemLine.ToString() + ")");
                        // The insert result stores the new row's ID for this modem line, and the
                        // missed and hang-up handlers update that row later. A failed insert
                        // leaves the slot's previous value.
                        bulk.Results += (s1, e1) =>
                        {
                            if (e1.Result.IsSuccessful)
                            {
                                modemLinesLastInsertedID[modemLine] = ((ExecResultMini)e1.Result.Execs[0]).LastInsertedID;
                            }
                        };
                        bulk.Execute();
                    }

                }
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Queues schema changes on the given bulk without executing it. It creates a stored
        /// procedure, then for each base table reworks the DateModified, ServerID and ModifiedBy
        /// columns and the related triggers.
        /// </summary>
        private void CleanSchemaOneTimeUse(IdeaBulkSql bulk)
        {
            // The procedure repeatedly picks one default constraint bound to @table.@column and
            // drops it until none remain (@@ROWCOUNT 0). It then drops the column, but only when
            // COL_LENGTH shows the column exists.
            bulk.Exec("CREATE PROCEDURE dropColumnWithConstraints @table NVARCHAR(100), @column NVARCHAR(100)" + "\r\n" +
"AS" + "\r\n" +
"DECLARE @SQL NVARCHAR(300)\r\n" +
"\t\t" + "\r\n" +
"WHILE 1=1" + "\r\n" +
"BEGIN" + "\r\n" +
"\tSELECT TOP 1 @sql = N'alter table '+@table+' drop constraint ['+dc.NAME+N']'" + "\r\n" +
"\tfrom sys.default_constraints dc" + "\r\n" +
"\tJOIN sys.columns c" + "\r\n" +
"\t\tON c.default_object_id = dc.object_id" + "\r\n" +
"\tWHERE " + "\r\n" +
"\t\tdc.parent_object_id = OBJECT_ID(@table) AND c.name = @column" + "\r\n" +
"\tIF @@ROWCOUNT = 0 BREAK" + "\r\n" +
"\tEXEC (@sql)" + "\r\n" +
"END" + "\r\n" +
"SET @sql = 'IF COL_LENGTH(''' + @table + ''', ''' + @column + ''') IS NOT NULL BEGIN ALTER TABLE ' + @table + ' DROP COLUMN ' + @column + ' END';" + "\r\n" +
"EXEC (@sql)" + "\r\n");



            // The Then statements follow this Get and name their table through the <LastGet>[0]
            // token. DateModified is dropped and added again with a GETDATE() default filled into
            // existing rows (WITH VALUES). ServerID and ModifiedBy are dropped, the DateModified
            // trigger is altered and the update trigger is dropped.
            bulk.Get("SELECT TABLE_NAME FROM information_schema.tables WHERE TABLE_TYPE='BASE TABLE'");
            bulk.Then("EXEC dropColumnWithConstraints <LastGet>[0], DateModified");
            bulk.Then("Alter Table <LastGet>[0] ADD DateModified DATETIME DEFAULT GETDATE() WITH VALUES");
            bulk.Then("EXEC dropColumnWithConstraints <LastGet>[0], ServerID");
            bulk.Then("EXEC dropColumnWithConstraints <LastGet>[0], ModifiedBy");
            bulk.Then("ALTER TRIGGER <LastGet>[0]_DateModified_trigger ON <LastGet>[0] FOR UPDATE AS BEGIN Update <LastGet>[0] Set DateModified=GetDate() Where Id IN (Select Id from Inserted);END");
            bulk.Then("DROP TRIGGER <LastGet>[0]_update_trigger");
        }

        /// <summary>
        /// One table to sync: the destination name, the server SELECT without a WHERE clause, the
        /// key column, and the watermarks read from and written to _SyncSettings.
        /// </summary>
        internal class syncClass
        {
            internal string destinationTable { get; set; }
            /// <summary>
            /// Server query text up to, but not including, WHERE. Sync appends the change filter
            /// and the ORDER BY.
            /// </summary>
            internal string destinationTableSelect { get; set; }
            /// <summary>
            /// Key column name. An empty value is replaced by "id" before the queries are built.
            /// </summary>
            internal string idColumn { get; set; }
            /// <summary>
            /// Highest key already synced. Rows with a greater key are inserted, and the others are
            /// updated.
            /// </summary>
            internal int lastSyncID { get; set; }
            internal DateTime lastSyncDate { get; set; }
        }

        /// <summary>
        /// Pulls changed and deleted rows for each syncClass entry from the server into the SQLite
        /// file named after the login plus .Cache. The file and its tables are created on first
        /// use. Returns false when the cache cannot be opened or the server result is not
        /// successful; when the server connection does not open, nothing sets the flag and true is
        /// returned.
        /// </summary>
        internal bool Sync(List<syncClass> syncList)
        {
            bool isSuccessful = true;
            // The file sits in the working directory. All of its tables are created only when the
            // file is missing.
            if (File.Exists(@".\" + IdeaSettings.CloudUser.Login + ".Cache") == false)
            {
                IdeaAdo.CreateSQLiteDb(@".\" + IdeaSettings.CloudUser.Login + ".Cache", "");
                using (var dbCreator = new IdeaAdo(new IdeaDataSourceClass() { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = @".\" + IdeaSettings.CloudUser.Login + ".Cache" }, out bool connected, false, false, 10))
                {
                    if (connected == false) { System.Windows.MessageBox.Show("Error Opening Cache DB"); return false; }
                    // _SyncSettings keeps one row per table (TableName is UNIQUE), holding the
                    // date and key watermarks.
                    dbCreator.Execute("CREATE TABLE _SyncSettings (ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, TableName VARCHAR(100) UNIQUE, LastSyncDate DATETIME, LastSyncID INTEGER)", false, 180);
                    dbCreator.Execute("CREATE TABLE Users (ID INTEGER PRIMARY KEY NOT NULL, login VARCHAR(25) NOT NULL, passwd VARCHAR(100), Admin BIT, CanChangeItem BIT DEFAULT ((1)), CanSellCash BIT, CanSellCredit BIT, CanSellHD BIT, CanEditPurchases BIT, CanSaveSales BIT, CanCancelSales BIT, CanEditWholeSales BIT, CanShowItemsCost BIT, CanShowMoneyMoves BIT, CanShowAccountsMoves BIT, IsActive BIT DEFAULT ((1)), CanSellZeroStockItems BIT DEFAULT ((1)), CanMakeSalesDiscount BIT DEFAULT ((1)), CanExchange BIT, CanSellMultipleExpiries BIT DEFAULT ((1)), CanModifyStockCountTotal BIT, SalesMonitorTotalsAreVisible BIT DEFAULT ((1)), CanPrintSalesReceiptAfter24Hours BIT, CanGiveDiscountForNonCustomerSales BIT, CanDispatchZeroStockItemsNonSales BIT, DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE UsersAllowence (ID INTEGER PRIMARY KEY NOT NULL, MenuItemID INTEGER, UserID INTEGER, IsEnabled BIT, DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Branches (ID INTEGER PRIMARY KEY NOT NULL, BranchName VARCHAR (255), UserLogin VARCHAR (255), GUID NVARCHAR (38), DatabaseName VARCHAR (255), headQuarterMoneyAccountID BIGINT, headQuarterMoneyAccountName VARCHAR (50), AllowedSuppliersIDs VARCHAR (255), DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE BranchIdentity (ID INTEGER PRIMARY KEY NOT NULL, BranchID BIGINT, BranchName VARCHAR (255), UserLogin VARCHAR (255), GUID NVARCHAR (38), DatabaseName VARCHAR (255), AllowedSuppliersIDs VARCHAR (255), DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Stores (ID INTEGER PRIMARY KEY NOT NULL, Name VARCHAR(255),Hidden BIT DEFAULT ((0)), DateModified DATETIME, IsActive BIT)", false, 180);
                    dbCreator.Execute("CREATE TABLE Items (ID BIGINT PRIMARY KEY, _ID BIGINT, Name VARCHAR (255), SalesPrice FLOAT, AverageCost FLOAT, VariableSalesPrice BIT, Parts BIGINT, Expirable BIT, Barcode BIT, IsVatEnabled BIT, ContainerItem BIT, ContentItem BIT, CostPrice FLOAT, Discount1 FLOAT, Discount2 FLOAT, ExtraDiscount FLOAT, form_id BIGINT, CategoryName VARCHAR (25), LastVendor BIGINT, ServiceItem BIT, ShowInStock BIT, tax FLOAT, trade_discount FLOAT, vendor_id BIGINT, VendorName VARCHAR (255), xMemo VARCHAR (4000), HasSerialNumber BIT, HasGuarantyInfo BIT, GuarantyInfo VARCHAR (200), Taxable BIT, Archived BIT, ProfitMethod BIGINT, ProfitValue FLOAT, LastPurchaseCost FLOAT, MainCategoryID BIGINT, MainCategoryName VARCHAR (50), DESCRIPTION VARCHAR (500), IsMedicine BIT, IsImported BIT, IsActive BIT, DisableSalesReturns BIT, ChainSalesPrice FLOAT, ETaxBrickCode VARCHAR (12), ETAXCode VARCHAR (14), FreezedItem BIT, ReceiptAlternativeName VARCHAR (30), MaximumAllowedDiscount FLOAT, DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE CrossRefrences (ID INTEGER PRIMARY KEY NOT NULL, ItemID BIGINT, Ref VARCHAR (16), DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Suppliers(ID INTEGER PRIMARY KEY NOT NULL, ShortName VARCHAR(5), Name VARCHAR(255), IsActive BIT, Credit FLOAT, GUID NVARCHAR(38), DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Settings (ID INTEGER PRIMARY KEY NOT NULL, FirmName VARCHAR (100), TaxRegistrationNumber VARCHAR (100), TaxActivityCode VARCHAR (14), FirmTel VARCHAR (100), TimeZone VARCHAR (255), Country VARCHAR (100), MainCurrencyID BIGINT, OpenHour BIGINT, CloseHour BIGINT, SalesTaxPercent FLOAT, MaximumDiscount FLOAT, AllowedCashDiscount FLOAT, AllowedCreditDiscount FLOAT, AllowedDeliveryDiscount FLOAT, SalesTotalRounding FLOAT, DeliveryCharge FLOAT, DeliveryChargeEnableVat BIT, WholesalesAverageCostPlusProfitPercent FLOAT, EnableRewardTracking BIT, RewardRedemptionPercentRate FLOAT, RewardExpirationInMonthes BIGINT, PurchaseMinimum FLOAT, RewardBlockDays BIGINT, RewardsEnableForNewCustomers BIT, ShiftCloseShowDifference BIT, ShiftClosePrintReport BIT, GlnID VARCHAR (25), GlnLogin VARCHAR (25), GlnPassword VARCHAR (25), RSDIsEnabled BIT, SeparateCashier BIT, UsePinNumberInSales BIT, StoreTransferOnTwoSteps BIT, ClientID VARCHAR (40), ClientSecret1 VARCHAR (40), ClientSecret2 VARCHAR (40), TokenPin VARCHAR (40), TokenType VARCHAR (40), DocumentVersion VARCHAR (12), ProductionEnvironment BIT, ReceiptPosSerial VARCHAR (40), DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Currencies (ID INTEGER PRIMARY KEY NOT NULL, CurrencyName NVARCHAR (100), CurrentRate  FLOAT, Symbol NVARCHAR (3), Name NVARCHAR (25), fraction NVARCHAR (25), DateModified DATETIME, IsActive BIT, IsDefult BIT)", false, 180);
                    dbCreator.Execute("CREATE TABLE Customers (ID INTEGER PRIMARY KEY NOT NULL, GUID UNIQUEIDENTIFIER, Name VARCHAR (255), Discount FLOAT, IsLoyalityEnabled BIT, Login VARCHAR (255), Password VARCHAR (255), BranchID BIGINT, Email VARCHAR (255), IsDeliveryCustomer BIT, IsCreditCustomer BIT, IsWebCustomer BIT, DateModified DATETIME, IsActive BIT, Credit FLOAT, CreditAddOnFees FLOAT, CreditConditions VARCHAR (6000), CreditLimit FLOAT, CreditMaximumTicketVolume FLOAT, CreditPercentToPayAfterDiscount FLOAT, CreditPercentToPayBeforeDiscount FLOAT, MayHaveSub BIT, LocalLineDiscount FLOAT, ImportedLineDiscount FLOAT, IsVatEnabled BIT, Title VARCHAR (25), DisableSelling BIT, TaxRegistrationNumber VARCHAR (14), IsInsurance BIT, OldCustomerID BIGINT, CanExceedDiscount BIT, OffersEnabled BIT)", false, 180);
                    dbCreator.Execute("CREATE TABLE CustomersAddresses (ID INTEGER PRIMARY KEY NOT NULL, CustomerID BIGINT, Building VARCHAR (25), Street VARCHAR (255), District VARCHAR (25), Floor VARCHAR (25), Appartment VARCHAR (25), ExtraAddressInformation VARCHAR (255), City VARCHAR (25), PreferedBranchID BIGINT, DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE CustomersTelephones (ID INTEGER PRIMARY KEY NOT NULL, CustomerID BIGINT, Tel VARCHAR (17), DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Recipes (ID INTEGER PRIMARY KEY NOT NULL, MasterItemID BIGINT, IngredientItemID BIGINT, Packs BIGINT, Units BIGINT, DateModified DATETIME)", false, 180);
                    dbCreator.Execute("CREATE TABLE Offers (ID INTEGER PRIMARY KEY NOT NULL, OfferName VARCHAR (100), DateFrom DATETIME, DateTo DATETIME, Branches VARCHAR (500), OfferScope INT, ScopeID VARCHAR (600), DiscountType INT, OfferDiscountPercent FLOAT, OfferMinimumQuantity INT, LastPiecesCount INT, Tarteeb INT, DateModified DATETIME, IsActive BIT, ActiveTillStockLast BIT)", false, 180);
                    dbCreator.Execute("CREATE TABLE CreditDebitCards (ID INTEGER PRIMARY KEY NOT NULL, Name VARCHAR (100), AccountID BIGINT, AccountName VARCHAR (50), TransactionFees FLOAT, TransactionInterest FLOAT)", false, 180);
                    dbCreator.Execute("CREATE TABLE Employees (ID INTEGER PRIMARY KEY NOT NULL, Name NVARCHAR (250), JoinDate DATETIME, Salary FLOAT, JobID BIGINT, IDNumber NVARCHAR (250), PinNumber INT, Address NVARCHAR (250), BirthDate DATETIME, IsMarried BIT, Insurancenumber NVARCHAR (255), Emergencynumber NVARCHAR (255), City NVARCHAR (255), DateModified DATETIME, IsActive BIT)", false, 180);
                }
            }
            // The Results handler below writes through this connection and calls CommitTransaction
            // on it at the end.
            using (var db = new IdeaAdo(new IdeaDataSourceClass() { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = @".\" + IdeaSettings.CloudUser.Login + ".Cache" }, out bool connected, false, true, 10))
            {
                if (connected == false) { System.Windows.MessageBox.Show("Error Opening Cache DB"); return false; }
                IdeaBulkSql remoteBulk = new IdeaBulkSql(true, true);
                if (remoteBulk.OpenConnection())
                {
                    for (int i = 0; i < syncList.Count; i++)
                    {
                        // Defaults for a table that has never been synced: key 0 and a date 100
                        // years back, so the first pull takes every row.
                        syncList[i].lastSyncID = 0;
                        syncList[i].lastSyncDate = DateTime.Now.AddYears(-100);
                        DataTable localTable = db.FindDataTable("Select LastSyncDate, LastSyncID From _SyncSettings Where TableName='" + syncList[i].destinationTable + "'");
                        if (localTable.Rows.Count > 0)
                        {
                            syncList[i].lastSyncID = localTable.Rows[0]["LastSyncID"].ToInt();
                            // The stored date string is parsed back with DateTime.Parse, using the
                            // current culture.
                            syncList[i].lastSyncDate = DateTime.Parse(localTable.Rows[0]["LastSyncDate"].ToString());
                        }

                        if (localTable.Rows.Count == 0)
                        {
                            // A new settings row starts at -1 with a fixed early date, but this
                            // run keeps the in-memory defaults set above.
                            db.Execute("Insert Into _SyncSettings (TableName, LastSyncDate, LastSyncID) Values ('" + syncList[i].destinationTable + "', '2000-12-31 23:59:59', -1)");
                        }
                        // idColumn must not be null here because its Length is read; an empty
                        // value means "id".
                        if (syncList[i].idColumn.Length == 0)
                        {
                            syncList[i].idColumn = "id";
                        }

                        // Example: select "Select * From Items", table Items, key id, watermark
                        // date D and key 50 give "Select * From Items Where Items.DateModified >
                        // 'D' OR Items.id>50 Order By Items.id ASC", with D written as yyyy/MM/dd
                        // HH:mm:ss.
                        remoteBulk.Get(String.Format("{0} Where {1}.DateModified > '{2:yyyy/MM/dd HH:mm:ss}' OR {3}.{4}>{5} Order By {6}.{7} ASC", syncList[i].destinationTableSelect, syncList[i].destinationTable, syncList[i].lastSyncDate, syncList[i].destinationTable, syncList[i].idColumn, syncList[i].lastSyncID, syncList[i].destinationTable, syncList[i].idColumn));

                        // The second Get for each table returns one comma-separated string of IDs
                        // deleted since the same date, for example "4,9,12". FOR XML PATH builds
                        // the string and STUFF removes the leading comma; when nothing matches,
                        // the value is NULL.
                        remoteBulk.Get(String.Format("SELECT STUFF((SELECT ',' + CAST(DeletedID AS VARCHAR) FROM zDeletedRows WHERE TableName='{0}' AND DateModified>'{1:yyyy/MM/dd HH:mm:ss}' FOR XML PATH('')),1,1,'')",syncList[i].destinationTable, syncList[i].lastSyncDate));
                    }
                    remoteBulk.Results += (s1, e1) =>
                    {
                        // Any failed result clears the flag and applies nothing. The error text is
                        // shown only when running inside the IDE.
                        if (e1.Result.IsSuccessful == false)
                        {
                            isSuccessful = false;
                            if (Engines.IsRunningInIde)
                            {
                                Engines.InvokeIfRequired(Dispatcher, new Action(() =>
                                {
                                    System.Windows.MessageBox.Show("Error: " + e1.Result.LastErrorMessage);
                                }));
                            }
                            return;
                        }

                        int mSquence = -1;
                        int insertCount = 0;
                        int updateCount = 0;

                        int currentMainResult = 0;
                        // Gets come in pairs, in the order they were queued. Index i holds the
                        // changed rows of syncList[i/2] and i+1 holds its deleted IDs, so
                        // currentMainResult advances once per pair.
                        for (int i = 0; i < e1.Result.Gets.Count; i = i + 2)
                        {
                            mSquence = -1;
                            insertCount = 0;
                            // mSquence and insertCount restart for each table, but updateCount
                            // keeps adding up across tables.
                            for (int r = 0; r < e1.Result.Gets[i].Table.Rows.Count; r++)
                            {
                                string insertString = "Insert Into " + syncList[currentMainResult].destinationTable + " (";
                                string valueString = ") VALUES (";
                                string updateString = "Update " + syncList[currentMainResult].destinationTable + " SET ";
                                string pkfilter = "Where ";
                                for (int c = 0; c < e1.Result.Gets[i].Table.Columns.Count; c++)
                                {
                                    string rowValue = e1.Result.Gets[i].Table.Rows[r][c].ToString();
                                    // Boolean columns arrive as the text "True" or "False" and are
                                    // written as 1 and 0. Any other value that equals those
                                    // strings is converted too.
                                    if (rowValue.CompareTo("True") == 0) rowValue = "1";
                                    if (rowValue.CompareTo("False") == 0) rowValue = "0";
                                    // The key column is matched case-insensitively. Its value
                                    // becomes mSquence (-1 when it is not an integer) and the
                                    // update filter, and it stays out of the SET list.
                                    if (e1.Result.Gets[i].Table.Columns[c].ColumnName.ToLower() == syncList[currentMainResult].idColumn.ToLower())
                                    {
                                        if (int.TryParse(rowValue, out mSquence) == false)
                                        {
                                            mSquence = -1;
                                        }
                                        insertString += syncList[currentMainResult].idColumn + ", ";
                                        valueString += rowValue + ", ";
                                        pkfilter += syncList[currentMainResult].idColumn + "=" + rowValue;
                                    }
                                    else
                                    {
                                        insertString += e1.Result.Gets[i].Table.Columns[c].ColumnName + ", ";
                                        updateString += e1.Result.Gets[i].Table.Columns[c].ColumnName + "=";
                                        switch (e1.Result.Gets[i].Table.Columns[c].DataType.Name)
                                        {
                                            // Strings are quoted, with single quotes doubled.
                                            // Dates are reformatted to yyyy/MM/dd HH:mm:ss when
                                            // they parse, then quoted. Other types go in unquoted,
                                            // and an empty value (DBNull) is written as NULL.
                                            case "String":
                                                rowValue = rowValue.Replace("'", "''");
                                                valueString += "'" + rowValue + "', ";
                                                updateString += "'" + rowValue + "', ";
                                                break;
                                            case "DateTime":
                                                if (rowValue.Length > 0 && DateTime.TryParse(rowValue, out DateTime mDate))
                                                {
                                                    rowValue = mDate.ToString("yyyy/MM/dd HH:mm:ss");
                                                }
                                                valueString += "'" + rowValue + "', ";
                                                updateString += "'" + rowValue + "', ";
                                                break;
                                            default:
                                                if (rowValue.Length == 0) rowValue = "NULL";
                                                valueString += rowValue + ", ";
                                                updateString += rowValue + ", ";
                                                break;
                                        }
                                    }
                                }
                                // A row whose key is above the stored lastSyncID is new and is
                                // inserted; otherwise it updates an existing row. Example: with
                                // lastSyncID 50, row 51 is inserted and row 12 is updated.
                                if (mSquence > syncList[currentMainResult].lastSyncID)
                                {
                                    // Substring drops the trailing ", " that the column loop
                                    // leaves on both lists.
                                    db.Execute(insertString.Substring(0, insertString.Length - 2) + valueString.Substring(0, valueString.Length - 2) + ")");
                                    insertCount++;
                                }
                                else
                                {
                                    db.Execute(updateString.Substring(0, updateString.Length - 2) + " " + pkfilter);
                                    updateCount++;
                                }
                            }
                            //Update Sync Info of cuyrrent table
                            if (insertCount > 0)
                            {
                                // Rows arrive in ascending key order, so after the loop mSquence
                                // holds the last row's key, which becomes the new high mark. With
                                // no inserts the old mark stays.
                                syncList[currentMainResult].lastSyncID = mSquence;
                            }
                            // The date watermark is the server time of this result, not the newest
                            // DateModified seen in the rows.
                            int count1 = db.Execute(String.Format("Update _SyncSettings Set LastSyncDate='{0}', LastSyncID={1} Where TableName='{2}'", e1.Result.ServerTime.ToString("yyyy-MM-dd HH:mm:ss"), syncList[currentMainResult].lastSyncID, syncList[currentMainResult].destinationTable));

                            // Handle Deleted Rows
                            if (e1.Result.Gets[i + 1].Table.Rows.Count > 0)
                            {
                                // The single cell holds the comma list from the STUFF query. An
                                // empty string deletes nothing.
                                string deletedIds = e1.Result.Gets[i + 1].Table.Rows[0][0].ToString();
                                if (deletedIds.Length > 0)
                                {
                                    db.Execute("Delete From " + syncList[currentMainResult].destinationTable + " Where ID IN (" + deletedIds + ")");
                                }
                            }

                            currentMainResult++;
                        }
                        // All inserts, updates, deletes and watermark writes are committed
                        // together at the end of the handler.
                        db.CommitTransaction();
                    };
                    // Execute is called after the handler is attached, and isSuccessful is read
                    // once it returns.
                    remoteBulk.Execute("", "", false, true, false, null, "", 0, true);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Runs Sync on the thread pool and passes its result back to the awaiting caller.
        /// </summary>
        internal async Task<bool> SyncAsync(List<syncClass> syncList)
        {
            return await Task.Run(() =>
           {
               return Sync(syncList);
           });
        }
        private async void IdeaMdiParent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void DropButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same settings popup that the profile button opens.
            UiSettings.IsOpen = true;
        }

        /// <summary>
        /// Hover colour is the theme's window background lightened by a factor of 0.92; MouseLeave
        /// restores the plain background.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Background = IdeaSettings.ThemeCurrent.WindowBackground.ToColorLighter(0.92).ToBrush();
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Background = IdeaSettings.ThemeCurrent.WindowBackground.ToBrush();
        }

        /// <summary>
        /// Acts only while the popup is open. The index is stored as a LanguagesEnum, written to
        /// the INI file as DefaultLanguage, and applied to translation before the menu is rebuilt.
        /// </summary>
        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(this.UiSettings.IsOpen)
            {
                IdeaSettings.DefaultLanguage = (LanguagesEnum)LanguageCombo.SelectedIndex;
                new IdeaIni(IdeaSettings.IniPath).WriteSetting("Settings", "DefaultLanguage", LanguageCombo.SelectedIndex);
                TranslateExtension.Language = (LanguagesEnum)LanguageCombo.SelectedIndex;
                this.BuildMenu();
            }
        }

        /// <summary>
        /// Acts only while the popup is open and asks for confirmation, with No focused by default.
        /// </summary>
        private void ThemeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.UiSettings.IsOpen)
            {
                if (msg.Confirm(TranslateExtension.Translate("changeThemeConfirm") + "\n" + TranslateExtension.Translate("changeThemeInfo"), focusOnYes: false) == true)
                {
                    // FindAll(...)[0] takes the first theme whose name matches the selected text.
                    ThemeClass theme = IdeaSettings.Themes.FindAll(themex => themex.Name == ThemeCombo.SelectedValue.ToString())[0];
                    // The theme's Id is saved as DefaultTheme in the INI file before the popup
                    // closes.
                    new IdeaIni(IdeaSettings.IniPath).WriteSetting("Settings", "DefaultTheme", theme.Id);
                    UiSettings.IsOpen = false;
                    // The application restarts only when _MainCanvas has at most one child.
                    // Otherwise only the setting is saved.
                    if(_MainCanvas.Children.Count <= 1)
                    {
                        // A new process is started from the application assembly's location before
                        // this one shuts down.
                        System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
                        System.Windows.Application.Current.Shutdown();
                    }
                    

                }
            }
        }

        private void ShowConnected_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the connection does not open.
            IdeaBulkSql bulk = new IdeaBulkSql(true, false);
            if (bulk.OpenConnection())
            {
                UiSettings.IsOpen = false;
                string clients = bulk.ExecuteServerFunction("getConnectedClients");
                // The server function returns rows separated by ":=:", and empty entries are
                // dropped. Each row is "branch|connectionName|address|version|user".
                string[] rows = clients.Split(new[] { ":=:" }, StringSplitOptions.RemoveEmptyEntries);
                DataTable c = new DataTable();
                c.Columns.Add("Branch", typeof(string));
                c.Columns.Add("ConnectionName", typeof(string));
                c.Columns.Add("IP", typeof(string));
                c.Columns.Add("Version", typeof(string));
                c.Columns.Add("User", typeof(string));
                foreach (var row in rows)
                {
                    var data = row.Split('|');
                    var newRow = c.NewRow();
                    newRow["Branch"] = data[0];
                    newRow["ConnectionName"] = data[1];
                    // An address of the form host:port keeps only the part before the first colon.
                    newRow["IP"] = data[2].Split(':')[0];
                    newRow["Version"] = data[3];
                    newRow["User"] = data[4];
                    c.Rows.Add(newRow);

                }
                IdeaReport rpt = new IdeaReport();
                // Report column keys are listed in the same order as the DataTable columns above.
                rpt.ShowReport(new List<string>() { "branch", "connectionName", "ip", "version", "user" }, c, TranslateExtension.Translate("connectedClientsReport"));
            }
        }
    }
}
