/*
 * Handles the Pos window's preview key presses and turns single keys into sale commands: printing
 * and flagging receipts, branch stock lookups, line discounts, profit display, cash, delivery,
 * credit and saved checkouts, exchange postings, voiding, item cancelling, quantities, uncoded
 * items and fast-moving item picks. Most commands act on the SalesGrid, where the item lines come
 * first and the last row is where new input goes, so line n is read at row n-1. Checkouts fill a
 * modal dialog (PosCards, PosCashIn, PosCredit2 or POSSave) and hand it this window through
 * posRef. Database work goes through IdeaBulkSql batches whose Results events feed
 * ReadCustomerInfo, ShowBranchesStock and the stock cache refresh in WotkGet. Mouse clicks and
 * keys reach the same code by building a KeyEventArgs and calling Pos_PreviewKeyDown again.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privemex.Framework;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Web;
using Newtonsoft.Json;
using RestSharp;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Data;

namespace Fly
{
	public partial class Pos :  IdeaMdiChild, iAcceptCustomer, IPosWindow
	{
        // the state of the sale being finished by the keys below
        PosCashIn cash;
        /// <summary>
        /// The credit checkout dialog that the R key builds and fills with the minimum payment,
        /// previous sales and the customer balance.
        /// </summary>
        PosCredit2 credit;
        /// <summary>
        /// The batch that the K key builds: one ticket insert, its item rows and the stock
        /// movements. It runs inside the please-wait callback.
        /// </summary>
        IdeaBulkSql _bulk;
        /// <summary>
        /// The customer's Credit column as read by ReadCustomerInfo. It is subtracted from the
        /// outstanding total in the credit limit test and shown as the balance in PosCredit2.
        /// </summary>
        double customerCredit;
        /// <summary>
        /// The customer's uncollected, non-wholesale ticket totals minus what was already paid on
        /// them, as set by ReadCustomerInfo. The R key resets it to 0 before each query.
        /// </summary>
        double totalBefore;
        /// <summary>
        /// The ticket total taken from TotalTextbox before the credit query, so ReadCustomerInfo
        /// can compare it with CreditMaximumTicketVolume and CreditLimit.
        /// </summary>
        double ticketTotal;
        /// <summary>
        /// Visibility phase of the flashing credit warning in PosCashIn. The 500 ms timer flips it
        /// on each tick.
        /// </summary>
        bool flashingOn;
        /// <summary>
        /// Set by ReadCustomerInfo when a credit limit or a selling block refuses the sale. The R
        /// key clears it before the query and checks it after Execute.
        /// </summary>
        bool failingToContinue;
        /// <summary>
        /// Comma-terminated item IDs of the posted exchange lines, for example "12,40,". WotkGet
        /// drops the last comma before putting the list in its IN clause.
        /// </summary>
        string itemsIdForWork = "";
        /// <summary>
        /// The text of the void-item prompt (a one-based line number) and its zero-based row index.
        /// </summary>
        string strGetIndex = "";
        int CancelIndex;

		/// <summary>
		/// Ctrl combinations pass through untouched. Each command marks e.Handled only after its
		/// own guards pass, so a key that fails a guard such as "cursor not on the input row" still
		/// types into the grid.
		/// </summary>
		void Pos_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            UIElement _FocusedElement; IdeaTextbox _FocusedTextBox;
            // Letter and function keys may not steal keystrokes the cashier is typing into the
            // first cell. Operator keys skip this test, so they always reach the command switch
            // below.
            switch (e.Key)
            {
                case Key.Add:
                case Key.Subtract:
                case Key.Multiply:
                case Key.Divide:
                case Key.OemMinus:
                case Key.OemPlus:
                case Key.Oem2:
                case Key.D8:
                    break;
                default:
                    // Reads the control in column 0 of the selected row. If it is an IdeaTextbox
                    // with partly selected text, for example "12" with nothing selected, the key
                    // is left to the textbox. An empty box (0 of 0 selected) or a fully selected
                    // one lets the command run.
                    SalesGrid._GetCellValue(SalesGrid._SelectedRow, 0, out _FocusedElement);
                    _FocusedTextBox = _FocusedElement as IdeaTextbox;
                    if (_FocusedTextBox != null)
                    {
                        if (_FocusedTextBox.SelectionLength != _FocusedTextBox.Text.Length)
                            return;
                    }
                    break;
            }

            switch (e.Key)
            {
                // Print Receipt
                case Key.F5:
                    // Shift+F5 is left unhandled for other handlers. The plain key asks for
                    // confirmation before printing.
                    if (Keyboard.IsKeyDown(Key.LeftShift)|| Keyboard.IsKeyDown(Key.RightShift))
                    {
                        break;
                    }

                    e.Handled = true;
                    if (!msg.Confirm(TranslateExtension.Translate("printReceiptConfirm"), true))
                    {
                        break;
                    }

                    Printing.SalesReceipt(0, Settings.SalesReceiptTemplate, "");

                    // With the EReceiptEG claim, the newest ticket (the highest ID in PosTickets)
                    // is flagged ReceiptMust=1, but only when it already has a ReceiptUUID.
                    if (Settings.CloudUserClaims.EReceiptEG)
                    {
                        IdeaBulkSql bulk = new IdeaBulkSql(false, false, false);
                        {
                            bulk.Exec
                            (
                                @"UPDATE PosTickets SET ReceiptMust=1 WHERE ID=(SELECT TOP 1 ID FROM PosTickets ORDER BY ID DESC) AND Len(ReceiptUUID)>0", // Query
                                "", // Name
                                ""  // Tag
                            );

                            bulk.Execute();
                            bulk = null;
                        }
                    }

                    break;

                // Mark Ticket as Receipt to Send to Tax Authorities
                case Key.F6:
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        break;
                    }

                    e.Handled = true;
                    // F6 flags the newest ticket without the ReceiptUUID condition that F5 uses.
                    // It does nothing unless the EReceiptEG claim is set.
                    if (!Settings.CloudUserClaims.EReceiptEG)
                    {
                        break;
                    }

                    if (!msg.Confirm("markLastReceiptToSendToTaxAuthorities", false))
                    {
                        break;
                    }

                    {
                        IdeaBulkSql bulk = new IdeaBulkSql(false, false, false);
                        {
                            bulk.Exec
                            (
                                @"UPDATE PosTickets SET ReceiptMust=1 WHERE ID=(SELECT TOP 1 ID FROM PosTickets ORDER BY ID DESC)", // Query
                                "", // Name
                                ""  // Tag
                            );

                            bulk.Execute();
                            bulk = null;
                        }
                    }

                    break;

                // Call All Branches
                case Key.F8:
                    if (Keyboard.IsKeyDown(Key.LeftShift)||Keyboard.IsKeyDown(Key.RightShift))
                    {
                        break;
                    }

                    e.Handled = true;
                    // The branch stock lookup is skipped for independent installs, when the grid
                    // has no item lines, and when the cursor is on the first row, because the item
                    // is read from the row above the cursor.
                    if (Settings.CloudUserClaims.Independent)
                    {
                        break;
                    }

                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedRow <= 0)
                    {
                        break;
                    }

                    StringBuilder itemsOrderByUnion = new StringBuilder();
                    {
                        foreach (BranchesClass branch in Settings.Branches)
                        {
                            if (itemsOrderByUnion.Length > 0)
                            {
                                itemsOrderByUnion.Append(" UNION ALL ");
                            }

                            // One SELECT per branch database, joined with UNION ALL. Units are
                            // folded into packs per Parts group: with Parts=10, 3 packs and 25
                            // units give TotalPacks 3+2=5 and TotalUnits 25-20=5. Stores marked
                            // Hidden are left out. Quotes in branch names are doubled.
                            itemsOrderByUnion.Append
                            (
                                  "SELECT " +
                                  "Isnull(Sum(Packs), 0)+Floor(Isnull(Sum(Units), 0)/Parts) TotalPacks, " +
                                  "Isnull(Sum(Units), 0)-(Floor(Isnull(Sum(Units), 0)/Parts)*Parts) TotalUnits, " +
                                  "'" + (branch.BranchName ?? "").Replace("'", "''") + "' BranchName " +
                                  "FROM " + branch.Database + @"..Work With (NOLOCK) " +
                                  "Inner Join Items With (NOLOCK) " +
                                  "On Work.Item_Id=Items.ID " +
                                  "WHERE item_id=" + Extensions.ToLong(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemID")) +
                                  " AND StoreId NOT IN (SELECT id FROM " + branch.Database + @"..Stores WHERE Hidden=1) " +
                                  "Group By Parts"
                            );
                        }

                        // If the connection cannot be opened, F8 shows nothing. The Results
                        // handler is attached before Execute so it sees the outcome of this batch.
                        IdeaBulkSql bulk = new IdeaBulkSql(false, false, false);
                        if (bulk.OpenConnection(false))
                        {
                            bulk.Get(String.Format("Select Z.* From ({0}) As Z", itemsOrderByUnion), "", null, "", false, "", "", "");
                            bulk.Results += new ResultsEventHandler(Bulk_BranchesResult);
                            bulk.Execute("", "", false, true);
                        }
                    }
                    break;

                // Memo
                case Key.M:
                    e.Handled = true;
                    // The memo kept in _Memo is later written to the xMemo column when the K key
                    // posts an exchange ticket.
                    _Memo = new IdeaMessage().InputBox("ادخل مذكره البيع ", _Memo, RulesEnum.String, 2000);
                    break;

                // Discount
                case Key.D:
                    e.Handled = true;

                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedColumn != 0)
                    {
                        break;
                    }

                    // Users who are not admins and lack CanGiveDiscountForNonCustomerSales may
                    // only give line discounts when a customer is attached.
                    if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanGiveDiscountForNonCustomerSales && _Customer == null)
                    {
                        msg.MessageBox(TranslateExtension.Translate("notAllowedDiscountNonCustomerSales"), 10);
                        break;
                    }

                    // The prompt opens with the line's current Discount. An empty answer cancels
                    // and leaves the cell unchanged.
                    string strDiscount = new IdeaMessage().InputBox(TranslateExtension.Translate("enterLineDiscount"), SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Discount"), RulesEnum.numbers_Double, 100);
                    if (strDiscount.Length <= 0)
                    {
                        break;
                    }
                    else
                    {
                        // A customer whose first Calculations entry has CanExceedDiscount skips
                        // both the global and the per-item maximums.
                        if (_Customer != null && _Customer.Calculations[0].CanExceedDiscount)
                        {
                            SalesGrid._SetCellValue(SalesGrid._SelectedRow - 1, "Discount", strDiscount, false);
                            break;
                        }

                        // The global MaximumDiscount applies only to sales tickets, so returns
                        // pass this test.
                        if (Extensions.ToDouble(strDiscount) > Settings.MaximumDiscount && _Type == SalesTypeEnum.Sales)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded"), 10);
                            break;
                        }

                        // For non-insurance customers the item's own MaximumAllowedDiscount caps
                        // the line. A null cap counts as 100. With a cap of 15, an entry of 20 is
                        // refused and "15%" is shown.
                        if (_InsuranceCustomer == false)
                        {
                            ItemClass tempItem;
                            if (ItemsLoader.TryGetItem(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemID"), false, out tempItem))
                            {
                                if (Extensions.ToDouble(strDiscount) > (tempItem.MaximumAllowedDiscount ?? 100))
                                {
                                    msg.MessageBox(TranslateExtension.Translate("discountItemMaximumDiscount") + "\n" + tempItem.MaximumAllowedDiscount + "%", 10);
                                    break;
                                }
                            }
                        }
                    }

                    SalesGrid._SetCellValue(SalesGrid._SelectedRow - 1, "Discount", strDiscount, false);
                    break;

                // Profit
                case Key.Y:
                    e.Handled = true;
                    {
                        if (SalesGrid._Rows <= 1)
                        {
                            break;
                        }

                        if (SalesGrid._SelectedRow <= 0)
                        {
                            break;
                        }

                        // Profit shows cost prices, so users who are not admins need
                        // CanShowItemsCost.
                        if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanShowItemsCost)
                        {
                            new IdeaMessage().MessageBox(TranslateExtension.Translate("permissionNeeded"), 10);
                            break;
                        }

                        // Shift+Y adds the CostPrice and SalesPrice cells of every grid row for
                        // the whole ticket. Plain Y reports only the line above the cursor.
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            double cost = 0;
                            double price = 0;

                            for (int i = 0; i < SalesGrid._Rows; i++)
                            {
                                cost += Extensions.ToDouble(SalesGrid._GetCellValue(i, "CostPrice"));
                                price += Extensions.ToDouble(SalesGrid._GetCellValue(i, "SalesPrice"));
                            }

                            // Margin as a share of price: cost 80 against price 100 gives 100 - 80
                            // = 20%.
                            double profitPercent = 100 - (cost / price) * 100;

                            new IdeaMessage().MessageBox(string.Format("{0}\n{1}: {2}\n{3}: {4}\n===========\n{5}: {6}\n{7}: {8:n2}", TranslateExtension.Translate("ticketSalesProfit"), TranslateExtension.Translate("salesprice"), price, TranslateExtension.Translate("costprice"), cost, TranslateExtension.Translate("profit"), price - cost, TranslateExtension.Translate("percent"), profitPercent), 10);
                        }
                        else
                        {
                            string itemId = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemID");
                            string itemName = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemName");
                            string salesPrice = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "SalesPrice");
                            string costPrice = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "CostPrice");

                            double profitPercent = 100 - Extensions.ToDouble(costPrice) / Extensions.ToDouble(salesPrice) * 100;

                            new IdeaMessage().MessageBox(string.Format("{0}\n{1}\n{2}: {3}\n{4}: {5}\n===========\n{6}: {7}\n{8}: {9:n2}", TranslateExtension.Translate("itemSalesProfit"), itemName, TranslateExtension.Translate("salesprice"), salesPrice, TranslateExtension.Translate("costprice"), costPrice, TranslateExtension.Translate("profit"), Extensions.ToDouble(salesPrice) - Extensions.ToDouble(costPrice), TranslateExtension.Translate("percent"), profitPercent), 10);
                        }
                    }
                    break;

                // Cash
                case Key.C:
                    // Checkout keys (C, H, R, S and K) only act when the cursor is in column 0 of
                    // a row whose Total cell is empty, meaning the input row and not an item line.
                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedColumn != 0)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "Total")))
                    {
                        break;
                    }

                    e.Handled = true;

                    // Callcenter delivery tickets are redirected: the "h" keystroke comes back
                    // into this handler as Key.H and runs the delivery checkout.
                    if (_CustomerType == CustomerType.CallcenterDelivery)
                    {
                        System.Windows.Forms.SendKeys.SendWait("h");
                        break;
                    }

                    if (_Customer != null && _Customer.IsCreditCustomer)
                    {
                        msg.MessageBox(TranslateExtension.Translate("cashOrDeliverySalesNotAllowedForCreditCustomer") ?? "", 10);
                        break;
                    }

                    // A return of -1 from GetEmployeeID means no employee PIN was given, and the
                    // checkout stops. The PIN stays in pinNumber for the dialog that follows.
                    pinNumber = Functions.GetEmployeeID();
                    if (pinNumber == -1)
                    {
                        break;
                    }

                    // The customer type is set before the discount checks below, so a refused
                    // discount leaves it at Cash or CallcenterBranchCollect.
                    if (_CustomerCollectFromBranch == true)
                    {
                        _CustomerType = CustomerType.CallcenterBranchCollect;
                    }
                    else
                    {
                        _CustomerType = CustomerType.Cash;
                    }

                    // When card checkout is preferred and no separate cashier is configured,
                    // PosCards replaces PosCashIn. Discount limits are checked here, before that
                    // dialog opens.
                    if (Settings.PreferPosCardsSalesEnd==true && Settings.SeparateCashier==false)
                    {
						PosCards posCards = new PosCards();
						posCards.Owner = Application.Current.MainWindow;

						if (_TotalNoDiscount != 0 && _Type == SalesTypeEnum.Sales)
                        {
                            // The ticket's discount percent with offer lines left out: with a
                            // gross total of 1000, offers worth 200, 50 on items, 10 from offers
                            // and 40 on the ticket, the result is (50-10+40)/(1000-200)*100 = 10%.
                            // A zero base gives 0.
                            double totalDiscountPercentAfterLineDiscount = (_TotalNoDiscount - _OfferTotal != 0) ? ((_DiscountOnItems - _OfferDiscount + Extensions.ToDouble(DiscountTextbox._Text)) / (_TotalNoDiscount - _OfferTotal)) * 100 : 0;

                            if (_Customer == null && totalDiscountPercentAfterLineDiscount > Settings.MaximumDiscount)
                            {
                                new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount + "%", 10);
                                break;
                            }
                            else if (_Customer != null)
                            {
                                if (Extensions.ToDouble(_CustomerDiscount) > _CustomerDiscount && _OfferTotal > 0)
                                {
                                    new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount + "%", 10);
                                    break;
                                }
                                else
                                {
                                    // The ceiling is the largest of the customer's local and
                                    // imported line discounts, the global maximum and the customer
                                    // discount, plus a 0.5% margin. A ceiling of 10 becomes 10.05.
                                    double maxPossibleDiscount = Math.Max(_Customer.Calculations[0].LocalLineDiscount, _Customer.Calculations[0].ImportedLineDiscount);
                                    maxPossibleDiscount = Math.Max(Math.Max(maxPossibleDiscount, Settings.MaximumDiscount), _CustomerDiscount) * 1.005;

                                    if (Extensions.ToDouble(_CustomerDiscount) > _CustomerDiscount && _CustomerDiscount != 0 && totalDiscountPercentAfterLineDiscount > maxPossibleDiscount)
                                    {
                                        new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount + "%", 10);
                                        break;
                                    }

                                    if (_CustomerDiscount == 0 && totalDiscountPercentAfterLineDiscount > maxPossibleDiscount)
                                    {
                                        new IdeaMessage().MessageBox(TranslateExtension.Translate("salesMaxDiscountExceeded") + "\n" + Settings.MaximumDiscount + "%", 10);
                                        break;
                                    }
                                }
                            }

                            // _MaximumAllowedDiscount is an amount, not a percent. The message
                            // turns the remainder into a percent: a ceiling of 120 with 50 already
                            // on items and a total of 1000 shows 7.00%.
                            if (_OfferDiscount == 0 && Extensions.ToDouble(DiscountTextbox._Text) > 0 && Extensions.ToDouble(DiscountTextbox._Text) + _DiscountOnItems > _MaximumAllowedDiscount)
                            {
                                new IdeaMessage().MessageBox(TranslateExtension.Translate("exceedingAllowedDiscount") + "\n" + TranslateExtension.Translate("allowedDiscount") + ": " + ((_MaximumAllowedDiscount - _DiscountOnItems) / _TotalNoDiscount * 100).ToString("0.00") + "%", 10);
                                break;
                            }
                            else
                            {
                                // Past the cash or delivery allowance, the cashier may still
                                // confirm and continue. Declining stops the checkout.
                                if (totalDiscountPercentAfterLineDiscount > (_CustomerType == CustomerType.Cash ? Settings.AllowedCashDiscount : Settings.AllowedDeliveryDiscount))
                                {
                                    if (!new IdeaMessage().Confirm(TranslateExtension.Translate("exceedingAllowedDiscount") + "\n" + TranslateExtension.Translate("allowedDiscount") + ": " + Settings.AllowedCashDiscount + "%", false))
                                    {
                                        break;
                                    }
                                }
                            }
                        }

						posCards.posRef = this;

						// PosCards gets the ticket discount and the amount to collect from the
						// window's text boxes. The cash drawer opens before the modal dialog
						// shows.
						posCards._discount = Extensions.ToDouble(DiscountTextbox._Text);
						posCards._mustCollect = Extensions.ToDouble(TotalTextbox._Text);

                        IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
						posCards.ShowDialog();
						break;
					}

					cash = new PosCashIn();
                    cash.Owner = Application.Current.MainWindow;

                    cash.posRef = this;
                    // PosCashIn gets the gross total, the net total plus the ticket discount: 90
                    // with 10 discount is shown as 100, and the dialog's Calculate works from
                    // there.
                    cash.Total._Text = (Extensions.ToDouble(TotalTextbox._Text) + Extensions.ToDouble(DiscountTextbox._Text)).ToString(IdeaSettings.NumberFormat);

                    if (_Customer != null)
                    {
                        cash.Customer.Visibility = Visibility.Visible;
                        cash.Details.Text = (_Customer.Name) ?? "";

                        if (_Customer.IsCreditCustomer)
                        {
                            cash.WarningLabel.Visibility = Visibility.Visible;
                            cash.WarningLabel.Text = TranslateExtension.Translate("cashSalesToCreditCustomerWarning");

                            // The warning blinks through a System.Timers.Timer. Its Elapsed runs
                            // off the UI thread, so each 500 ms tick goes through the dispatcher
                            // before it touches the label.
                            flashingOn = true;
                            System.Timers.Timer timer = new System.Timers.Timer(500);
                            timer.Elapsed += (Object sender1, System.Timers.ElapsedEventArgs e1) =>
                            {
                                Engines.InvokeIfRequired(this.Dispatcher, () =>
                                {
                                    if (flashingOn)
                                    {
                                        cash.WarningLabel.Visibility = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        cash.WarningLabel.Visibility = Visibility.Visible;
                                    }

                                    flashingOn = !flashingOn;
                                });
                            };
                            timer.Start();
                        }
                    }

                    // A fixed customer discount is shown and its button hidden, so the cashier
                    // cannot enter a different one. With no customer discount the discount area is
                    // collapsed and its percent set to 0.
                    if (_CustomerDiscount > 0)
                    {
                        cash.DiscountButton.Visibility = Visibility.Hidden;
                        cash.DiscountPercent._Text = _CustomerDiscount.ToString();
                        cash.DiscountValue._Text = DiscountTextbox._Text;
                        cash.DiscountGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cash.DiscountPercent._Text = "0";
                        cash.DiscountGrid.Visibility = Visibility.Collapsed;
                    }

                    // The rewards amount is always written into the dialog, but its area is shown
                    // only when the amount is above zero.
                    cash.RewardsConsumedValue._Text = rewardsCanPayAmount.ToString();

                    if (rewardsCanPayAmount > 0)
                    {
                        cash.RewardsGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cash.RewardsGrid.Visibility = Visibility.Collapsed;
                    }

                    // Calculate runs after every field is filled, because it works from the values
                    // set above.
                    cash.Calculate();

                    IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
                    cash.ShowDialog();
                    break;

                // home delivery
                case Key.H:
                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedColumn != 0)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "Total")))
                    {
                        break;
                    }

                    e.Handled = true;
                    // Branch-collect tickets are sent back to the cash path as a "c" keystroke.
                    // There C sets the type to CallcenterBranchCollect.
                    if (_CustomerCollectFromBranch == true)
                    {
                        System.Windows.Forms.SendKeys.SendWait("c");
                        break;
                    }

                    if (_Customer == null)
                    {
                        msg.MessageBox(TranslateExtension.Translate("mustSelectCustomer"), 10);
                        break;
                    }

                    // The customer is reloaded from the Customers cache by _CustomerID and
                    // replaces _Customer, so the checks and the address below use the cached
                    // record.
                    Customers.CustomerClass tempCustomer;
                    if (!Customers.TryGetCustomer(_CustomerID, out tempCustomer))
                    {
                        msg.MessageBox(TranslateExtension.Translate("customerNotFound"), 10);
                        break;
                    }

                    _Customer = tempCustomer;

                    if (_Customer.IsCreditCustomer)
                    {
                        msg.MessageBox(TranslateExtension.Translate("cashOrDeliverySalesNotAllowedForCreditCustomer"), 10);
                        break;
                    }

                    if (!_Customer.IsDeliveryCustomer)
                    {
                        msg.MessageBox(TranslateExtension.Translate("customerHasNoDeliveryAddress"), 10);
                        break;
                    }

                    string adds = "";
                    string street = "";
                    // Only the first address is used. It becomes a single line of building,
                    // street, district, floor and apartment, and any extra information goes on a
                    // line of its own.
                    if (_Customer.Addresses.Count == 0)
                    {
                        msg.MessageBox(TranslateExtension.Translate("customerHasNoDeliveryAddress"), 10);
                        break;
                    }
                    else
                    {
                        street = TranslateExtension.Translate("no.") + " " + _Customer.Addresses[0].Building + " " + TranslateExtension.Translate("street") + " " + _Customer.Addresses[0].Street + " [ " + _Customer.Addresses[0].District + " ] " + TranslateExtension.Translate("floor") + " " + _Customer.Addresses[0].Floor + " " + TranslateExtension.Translate("appartment") + " " + _Customer.Addresses[0].Apartment;

                        adds = _Customer.Addresses[0].ExtraAddressInformation == null ? "" : _Customer.Addresses[0].ExtraAddressInformation;
                    }

                    pinNumber = Functions.GetEmployeeID();
                    if (pinNumber == -1)
                    {
                        break;
                    }

                    // A ticket without a callcenter ID becomes HomeDelivery. One that came from
                    // the callcenter becomes CallcenterDelivery.
                    if(_CallcenterTicketID == 0)
                    {
                        _CustomerType = CustomerType.HomeDelivery;
                    }
                    else
                    {
                        _CustomerType = CustomerType.CallcenterDelivery;
                    }
                    
                    // Phone numbers are joined with " - " and the trailing separator is cut: "0100
                    // - 0122 - " becomes "0100 - 0122". With no phones the string stays empty.
                    string tels = "";
                    foreach (Customers.TelephoneClass tel in _Customer.Telephones)
                    {
                        tels = tels + tel.Tel + " - ";
                    }

                    if (tels.Length > 0)
                    {
                        tels = tels.Substring(0, tels.Length - 3);
                    }

                    cash = new PosCashIn();
                    cash.Owner = Application.Current.MainWindow;
                    
                    cash.posRef = this;
                    
                    cash.Total._Text = (Extensions.ToDouble(TotalTextbox._Text) + Extensions.ToDouble(DiscountTextbox._Text)).ToString(IdeaSettings.NumberFormat);
                    
                    cash.Customer.Visibility = Visibility.Visible;
                    
                    cash.Details.Text = _Customer.Name +
                        "\n" +
                        street +
                        (adds.Length > 0 ? "\n" + adds : "") + "\n" +
                        tels;
                    
                    cash.Title = TranslateExtension.Translate("delivery");
                    // VAT is added to the delivery charge only when DeliveryChargeEnableVat is set
                    // and VAT applies to sales. A charge of 20 at 14% shows 22.8. The Math.Max
                    // keeps the result from falling below the bare charge.
                    cash.DeliveryCharge._Text = Math.Max(_DeliveryCharge + (Settings.DeliveryChargeEnableVat ? _DeliveryCharge * (Vat.OnSales ? Vat.VatPercent / 100.0 : 0) : 0), _DeliveryCharge).ToString();
                    cash.DeliveryCharge.Visibility = Visibility.Visible;
                    
                    if (_CustomerDiscount > 0)
                    {
                        cash.DiscountButton.Visibility = Visibility.Hidden;
                        cash.DiscountPercent._Text = _CustomerDiscount.ToString();
                        cash.DiscountValue._Text = DiscountTextbox._Text;
                        cash.DiscountGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cash.DiscountPercent._Text = "0";
                        cash.DiscountGrid.Visibility = Visibility.Collapsed;
                    }

                    cash.RewardsConsumedValue._Text = rewardsCanPayAmount.ToString();
                    if (rewardsCanPayAmount > 0)
                    {
                        cash.RewardsGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cash.RewardsGrid.Visibility = Visibility.Collapsed;
                    }

                    cash.Calculate();
                    
                    IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
                    cash.ShowDialog();
                    break;

                // credit
                case Key.R:
                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedColumn != 0)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "Total")))
                    {
                        break;
                    }

                    e.Handled = true;
                    // The balance fields are reset so a failed or skipped query leaves zeros in
                    // the dialog and does not carry values from an earlier customer.
                    totalBefore = 0;
                    customerCredit = 0;

                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (_Customer == null)
                    {
                        msg.MessageBox(TranslateExtension.Translate("mustSelectCustomer"), 10);
                        break;
                    }

                    if (_Customer.IsCreditCustomer == false)
                    {
                        msg.MessageBox(TranslateExtension.Translate("notCreditCustomer"), 10);
                        break;
                    }

                    // Customers flagged OnlyUseInOwnerBranch can only buy on credit in the branch
                    // that owns them, and this is checked only for the Credit and CreditInsurance
                    // types.
                    if (_Customer != null && (_CustomerType == CustomerType.Credit || _CustomerType == CustomerType.CreditInsurance))
                    {
                        // main customer
                        if (_Customer.BranchId != Settings.BranchCurrent.ID && _Customer.OnlyUseInOwnerBranch==true)
                        {
                            msg.MessageBox(TranslateExtension.Translate("customerNotBelongToThisBranch"), 10);
                            break;
                        }
                    }

                    failingToContinue = false;

                    ticketTotal = Extensions.ToDouble(TotalTextbox._Text);
                    
                    // Two reads in one batch. ReadCustomerInfo depends on their order: Gets[0] is
                    // the customer row and Gets[1] holds the uncollected ticket totals. If the
                    // connection fails, both are skipped and the sale goes on with zero balances.
                    IdeaBulkSql creditBulk = new IdeaBulkSql(true, false, false);
                    if (creditBulk.OpenConnection(false))
                    {
                        creditBulk.Get
                        (
                            "Select Credit, DisableSelling, CreditMaximumTicketVolume, CreditLimit, MayHaveSub From Customers Where ID=" + _CustomerID,
                            "", // Name
                            null  // Tag
                        );

                        creditBulk.Get
                        (
                            "Select " +
                            "Isnull(Sum(Total), 0) TotalBefore, " + // Alias names must be 'TotalBefore' and 'PaidBefore'
                            "Isnull(Sum(PaidByCustomer), 0) PaidBefore " +
                            "From PosTickets Where CustomerID=" + _CustomerID + " And Collected=0 And (WholeSales=0 OR WholeSales IS NULL)",
                            "", // Name
                            null  // Tag
                        );

                        creditBulk.Results += new ResultsEventHandler(Bulk_CreditResult);
                        creditBulk.Execute();
                        creditBulk = null;
                    }

                    // failingToContinue is read right after Execute, so the limit checks in
                    // ReadCustomerInfo only stop the sale if the Results handler has run by then.
                    if (failingToContinue)
                    {
                        break;
                    }

                    pinNumber = Functions.GetEmployeeID();
                    if (pinNumber == -1)
                    {
                        break;
                    }

                    credit = new PosCredit2();
                    credit.posRef = this;
                    
                    credit.Total._Text = Extensions.ToDouble(TotalTextbox._Text).ToString();
                    credit.Name._Text = (_Customer.Name) ?? "";

                    credit.ContractTerms.Content = _Customer.Calculations[0].CreditConditions ?? "";

                    // The minimum payment is the add-on fee plus a percent either of the gross
                    // total including VAT or of the net total. For example, a fee of 5 and 10% of
                    // a net total of 200 gives 25.
                    if (_Customer.Calculations[0].CreditPercentToPayBeforeDiscount > 0)
                    {
                        credit._MinimumPayment = _Customer.Calculations[0].CreditAddOnFees + (_TotalNoDiscount + Extensions.ToDouble(VatTotalTextbox._Text)) * _Customer.Calculations[0].CreditPercentToPayBeforeDiscount / 100.0;
                    }
                    else
                    {
						credit._MinimumPayment = _Customer.Calculations[0].CreditAddOnFees + Extensions.ToDouble(TotalTextbox._Text) * _Customer.Calculations[0].CreditPercentToPayAfterDiscount / 100.0;
                    }

					credit.CustomerMinimumPayment._Text = credit._MinimumPayment.ToString(IdeaSettings.NumberFormat) ?? "";

                    // _MayHaveSubCustomer comes from the mayHaveSub column read by
                    // ReadCustomerInfo. When set, the sub-customer area opens, and a known
                    // sub-customer is preselected along with its delivery settings.
                    if (_MayHaveSubCustomer == true)
                    {
                        credit._HaveSubCustomer = true;
                        credit.SubCustomerGrid.Visibility = Visibility.Visible;

                        if (_SubCustomerID > 0 && Customers.TryGetCustomer(Extensions.ToInt(_SubCustomerID), out Customers.CustomerClass subCustomer))
                        {
                            credit._ActivateCustomer(Extensions.ToInt(_SubCustomerID), _CustomerType);

                            if (_CustomerCollectFromBranch==true)
                            {
                                credit.DeliverToCustomer.IsEnabled = false;
                            }

                            // Delivery is preselected when there is a delivery charge or a
                            // delivery charge ID. The charge is always shown with two decimals.
                            if (_DeliveryCharge>0 || _DeliveryChargeID!=null)
                            {
                                credit._SubCustomerDeliveryChargeID = _DeliveryChargeID;

								credit.DeliverToCustomer.IsChecked = true;
                                credit.DeliverToCustomer.Visibility = Visibility.Visible;
							}

							credit.DeliveryCharge._Text = _DeliveryCharge.ToString("0.00");
                        }
                    }

                    // The paid amount starts at the minimum payment and falls back to it when the
                    // field is left empty. CalculateNewDepit runs after every field is filled.
                    credit.Paid.Text = credit.CustomerMinimumPayment._Text;
                    credit.Paid._DefaultValueIfNull = credit.CustomerMinimumPayment._Text;
                    credit.PreviousSales._Text = totalBefore.ToString(IdeaSettings.NumberFormat);
                    credit.CustomerBalance._Text = customerCredit.ToString(IdeaSettings.NumberFormat);
                    
                    credit.CalculateNewDepit();

                    IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
                    credit.ShowDialog();
                    break;

                // Save
                case Key.S:
                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedColumn != 0)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "Total")))
                    {
                        break;
                    }

                    e.Handled = true;

                    // Return tickets and credit customers cannot be saved, and users who are not
                    // admins need CanSaveSales.
                    if (_Type == SalesTypeEnum.Return)
                    {
                        msg.MessageBox(TranslateExtension.Translate("savingReturnsIsNotAllowed"), 10);
                        break;
                    }

                    if (_Customer != null && _Customer.IsCreditCustomer)
                    {
                        msg.MessageBox(TranslateExtension.Translate("noSaveSalesForCreditCustomer"), 10);
                        break;
                    }

                    if (Users.CurrentUser.IsAdmin == false && Users.CurrentUser.CanSaveSales == false)
                    {
                        msg.MessageBox(TranslateExtension.Translate("permissionNeededToSaveSales"), 10);
                        break;
                    }

                    pinNumber = Functions.GetEmployeeID();
                    if (pinNumber == -1)
                    {
                        break;
                    }

                    // The type is set to SavedSales before POSSave opens, which receives this
                    // window and the ticket total.
                    _CustomerType = CustomerType.SavedSales;

                    POSSave posSave = new POSSave();
                    posSave.Owner = Application.Current.MainWindow;
                    posSave.posRef = this;

                    posSave.TotalTextbox.Text = TotalTextbox._Text;
                    
                    IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
                    posSave.ShowDialog();
                    break;

                // Exchange
                case Key.K:
                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedColumn != 0)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(SalesGrid._SelectedRow, "Total")))
                    {
                        break;
                    }

                    e.Handled = true;

                    if (Users.CurrentUser.IsAdmin == false && Users.CurrentUser.CanExchange == false)
                    {
                        msg.MessageBox(TranslateExtension.Translate("permissionNeeded"), 10);
                        break;
                    }

                    pinNumber = Functions.GetEmployeeID();
                    if (pinNumber == -1)
                    {
                        break;
                    }

                    // The exchange batch lives in the _bulk field, so the please-wait callback
                    // below can run it after the insert statements are queued.
                    _bulk = new IdeaBulkSql(true, false, true);

                    IdeaMessage msgex = new IdeaMessage();
                    int ExchangeID; string ExchangeName;
                    // The target exchange is picked from the master data "Exchange" list.
                    // Cancelling the picker, or a failed connection, ends the command before
                    // anything is queued.
                    bool selected = msgex.Selector(IdeaSettings.MasterDataSource, "Exchange", out ExchangeID, out ExchangeName);
                    if (!selected)
                    {
                        break;
                    }

                    if (!_bulk.OpenConnection(true))
                    {
                        break;
                    }

                    // The discount on items is posted as 0 for exchange tickets.
                    double discountOnItems = 0;
                    if (_Type == SalesTypeEnum.Sales)
                    {
                        // Sales are posted with positive amounts and SalesReturn 1. The return
                        // branch below posts the same columns with negated amounts and SalesReturn
                        // 2. CustomerID is empty and quotes in the memo are doubled.
                        _bulk.Exec
                        (
                            @"Insert into PosTicketsx" +
                            "(ExchangeID" +
                            ",ztime" +
                            ", Discount" +
                            ", PaidByCustomer" +
                            ", MachineName" +
                            ", CustomerType" +
                            ", SalesReturn" +
                            ", SalesRepID" +
                            ", xPaid" +
                            ", DiscountOnItems" +
                            ", PinNumber" +
                            ", CustomerID" +
                            ", xMemo" +
                            ", StoreId" +
                            ", Total" +
                            ") " +
                            @"values" +
                            "(" + ExchangeID.ToString() +
                            ",'" +
                            "<LocalTime>" +
                            "', " +
                            _DiscountOnTotal +
                            ", 0" +
                            ", '" +
                            Settings.MachineName +
                            "', " +
                            "6" +
                            ", 1" +
                            ", " +
                            Users.CurrentUser.Id +
                            ", " +
                            _Tendered +
                            ", " +
                            discountOnItems +
                            ", " +
                            (pinNumber == -1 ? "null" : pinNumber.ToString()) +
                            ", " +
                            "''" +
                            ", '" +
                            (_Memo ?? "").Replace("'", "''") +
                            "', " +
                            Settings.DefaultStore +
                            ", " +
                            Extensions.ToDouble(TotalTextbox._Text) +
                            ")",
                            "", // Name
                            ""  // Tag
                        );
                    }
                    else
                    {
                        _bulk.Exec
                        (
                            @"Insert into PosTicketsx" +
                            "(ExchangeID" +
                            ",ztime" +
                            ", Discount" +
                            ", PaidByCustomer" +
                            ", MachineName" +
                            ", CustomerType" +
                            ", SalesReturn" +
                            ", SalesRepID" +
                            ", xPaid" +
                            ", DiscountOnItems" +
                            ", PinNumber" +
                            ", CustomerID" +
                            ", xMemo" +
                            ", StoreId" +
                            ", Total" +
                            ") " +
                            @"values" +
                            "(" + ExchangeID.ToString() +
                            ",'" +
                            "<LocalTime>" +
                            "', " +
                            (-1 * _DiscountOnTotal) +
                            ", 0" +
                            ", '" +
                            Settings.MachineName +
                            "', " +
                            "6" +
                            ", 2" +
                            ", " +
                            Users.CurrentUser.Id +
                            ", " +
                            (-1 * _Tendered) +
                            ", " +
                            (-1 * discountOnItems) +
                            ", " +
                            (pinNumber == -1 ? "null" : pinNumber.ToString()) +
                            ", " +
                            "''" +
                            ", '" +
                            (_Memo ?? "").Replace("'", "''") +
                            "', " +
                            Settings.DefaultStore +
                            ", " +
                            (-1 * Extensions.ToDouble(TotalTextbox._Text)) +
                            ")",
                            "", // Name
                            ""  // Tag
                        );
                    }

                    // Only rows with a Total are item lines. Each line is chained with Then after
                    // the ticket insert and names its ticket through the <LastInsertedID> token.
                    for (int i = 0; i < SalesGrid._Rows; i++)
                    {
                        if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                        {
                            double cost = Extensions.ToDouble(SalesGrid._GetCellValue(i, "CostPrice"));
                            double extra = 0;

                            if (_Type == SalesTypeEnum.Sales)
                            {
                                // The expiry date is stored as the 28th of its month and year, so
                                // the 15th of a month becomes the 28th of that month. With no
                                // expiry date the column gets an empty string.
                                _bulk.Then
                                (
                                    "Insert Into PosItemsx (TicketID, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, HasGuaranteeInfo, SerialNumberID, Parts) Values (<LastInsertedID>, " +
                                    Extensions.ToLong(SalesGrid._GetCellValue(i, "ItemID")) + ", " +
                                    Extensions.ToLong(SalesGrid._GetCellValue(i, "Packs")) + ", " +
                                    Extensions.ToLong(SalesGrid._GetCellValue(i, "Units")) + ", '" +
                                    (SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") + "', " +
                                    Extensions.ToDouble(SalesGrid._GetCellValue(i, "SalesPrice")) + ", 0, " +
                                    cost + ", " +
                                    extra + ", 0, " +
                                    "'', " +
                                    Extensions.ToLong(SalesGrid._GetCellValue(i, "Parts")) + ")"
                                );

                            }
                            else
                            {
                                // Returns negate Packs and Units but keep SalesPrice and Cost
                                // positive.
                                _bulk.Then
                                (
                                    "Insert Into PosItemsx (TicketID, ItemID, Packs, Units, ExpDate, SalesPrice, IsContent, Cost, Discount, HasGuaranteeInfo, SerialNumberID, Parts) Values (<LastInsertedID>, " +
                                    Extensions.ToLong(SalesGrid._GetCellValue(i, "ItemID")) + ", " +
                                    (-1 * Extensions.ToLong(SalesGrid._GetCellValue(i, "Packs"))) + ", " +
                                    (-1 * Extensions.ToLong(SalesGrid._GetCellValue(i, "Units"))) + ", '" +
                                    (SalesGrid._GetCellValue(i, "ExpiryDate").Length > 0 ? DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")).ToString("yyyy/MM/28") : "") + "', " +
                                    Extensions.ToDouble(SalesGrid._GetCellValue(i, "SalesPrice")) + ", 0, " +
                                    cost + ", " +
                                    extra + ", 0, " +
                                    "'', " +
                                    Extensions.ToLong(SalesGrid._GetCellValue(i, "Parts")) + ")"
                                );
                            }
                        }
                    }


                    itemsIdForWork = "";

                    for (int i = 0; i < SalesGrid._Rows; i++)
                    {
                        if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                        {
                            // These conversions use int.Parse, double.Parse and bool.Parse, which
                            // throw FormatException on an empty or non-numeric cell.
                            double cost = double.Parse(SalesGrid._GetCellValue(i, "CostPrice"));
                            double extra = 0;

                            // Stock leaves the default store for sales and comes back in for
                            // returns. Expirable items also pass their expiry date, so the
                            // movement lands on that batch.
                            if (bool.Parse(SalesGrid._GetCellValue(i, "Expirable")) == true)
                            {
                                Functions.ItemWork
                                    (
                                    _bulk,
                                    _Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In,
                                    Settings.DefaultStore,
                                    int.Parse(SalesGrid._GetCellValue(i, "ItemID")),
                                    int.Parse(SalesGrid._GetCellValue(i, "Packs")),
                                    int.Parse(SalesGrid._GetCellValue(i, "Units")),
                                    double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")),
                                    cost,
                                    _Type == SalesTypeEnum.Sales ? ItemOperations.sales : ItemOperations.salesReturn,
                                    Extensions.ToInt(SalesGrid._GetCellValue(i, "Parts")),
                                    DateTime.Parse(SalesGrid._GetCellValue(i, "ExpiryDate")),
                                    true,
                                    ExchangeID,
                                    -1,
                                    -1,
                                    ""
                                    );
                            }
                            else
                            {
                                Functions.ItemWork
                                    (
                                    _bulk,
                                    _Type == SalesTypeEnum.Sales ? Functions.StockInOrOut.Out : Functions.StockInOrOut.In,
                                    Settings.DefaultStore,
                                    int.Parse(SalesGrid._GetCellValue(i, "ItemID")),
                                    int.Parse(SalesGrid._GetCellValue(i, "Packs")),
                                    int.Parse(SalesGrid._GetCellValue(i, "Units")),
                                    double.Parse(SalesGrid._GetCellValue(i, "SalesPrice")),
                                    cost,
                                    _Type == SalesTypeEnum.Sales ? ItemOperations.sales : ItemOperations.salesReturn,
                                    Extensions.ToInt(SalesGrid._GetCellValue(i, "Parts")),
                                    true,
                                    ExchangeID,
                                    -1,
                                    -1
                                    );
                            }

                            // Each posted item ID is added once per line, so an item on two lines
                            // appears twice. The IN clause in WotkGet accepts that.
                            itemsIdForWork = itemsIdForWork + SalesGrid._GetCellValue(i, "ItemID") + ",";
                        }
                    }

                    
                    // The queued batch runs behind a please-wait message. WotkGet, passed as the
                    // second callback, then reloads stock rows for the posted items and shares
                    // them with other clients.
                    msg.PleasewaitShow(pwx => { _bulk.Execute(); }, pwy => { WotkGet(itemsIdForWork); });

                    // A sales window is reset for the next ticket. A return window closes.
                    if (_Type == SalesTypeEnum.Sales)
                    {
                        ResetTicket();
                    }
                    else
                    {
                        this.Close();
                    }

                    break;

                // Void Ticket
                case Key.X:
                    // Voiding needs Shift+X. A plain X is left to the grid as typed text.
                    if (!Keyboard.IsKeyDown(Key.LeftShift)&& !Keyboard.IsKeyDown(Key.RightShift))
                    {
                        break;
                    }

                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    e.Handled = true;
                    
                    if (Users.CurrentUser.IsAdmin == false && Users.CurrentUser.CanCancelSales == false)
                    {
                        msg.MessageBox(TranslateExtension.Translate("permissionNeededToCancelSales"), 10);
                        break;
                    }
                    
                    if (msg.Confirm(TranslateExtension.Translate("VoidSalesConfirm"), false) == true)
                    {
                        ResetTicket();

                        // Rows are deleted from the last item line back to the first, so each
                        // index stays valid. The final row, where new input goes, is kept: with 4
                        // rows, rows 2, 1 and 0 are removed.
                        for (int i = SalesGrid._Rows - 2; i >= 0; i--)
                        {
                            SalesGrid._DeleteRow(i);
                        }
                    }
                    break;

                // Cancel Item
                case Key.Subtract:
                case Key.OemMinus:
                    e.Handled = true;

                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedRow == 0)
                    {
                        break;
                    }

                    if (Users.CurrentUser.IsAdmin == false && Users.CurrentUser.CanCancelSales == false)
                    {
                        msg.MessageBox(TranslateExtension.Translate("permissionNeededToCancelSales"), 10);
                        break;
                    }

                    // The prompt asks for a one-based line number and defaults to the line above
                    // the cursor, or to 1 at the top.
                    strGetIndex = msg.InputBox(TranslateExtension.Translate("voidItemConfirm"), (SalesGrid._SelectedRow < 1 ? 1 : SalesGrid._SelectedRow) + "", RulesEnum.numbers_Int, 100);
                    if (strGetIndex.Length > 0)
                    {
                        CancelIndex = int.Parse(strGetIndex) - 1;
                        bool wasAnOffer = false;

                        // Whether the line came from an offer is read before deletion, because the
                        // row is gone afterwards.
                        if (SalesGrid._GetCellValue(CancelIndex, "OfferID").Length > 0)
                        {
                            wasAnOffer = true;
                        }

                        if (SalesGrid._DeleteRow(CancelIndex) == false)
                        {
                            break;
                        }

                        // Removing an offer line clears all offer state and recalculates offers
                        // from the start. Removing any other line shifts the remembered offer row
                        // up by one before recalculating.
                        if (wasAnOffer == true)
                        {
                            Offer.Tag = -1;
                            Offer._Text = "";
                            _OfferTotal = 0;
                            _OfferDiscount = 0;
                            lastRowWithOffer = -1;
                            CalculateOffers();
                        }
                        else
                        {
                            lastRowWithOffer--;
                            CalculateOffers();
                        }
                    }
                    break;

                case Key.Oem2:
                    // Shift plus the main keyboard's Oem2 key acts as the keypad "/". Without
                    // Shift the key is left unhandled.
                    if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    {
                        break;
                    }

                    // Key.Divide, like Oem2, is exempt from the focused-text test at the top, so
                    // the re-entry reaches the uncoded sales command.
                    Engines.InvokeIfRequired(this.Dispatcher, () =>
                    {
                        e.Handled = true;
                        RaiseKeypadDivide(this, e);
                    });
                    break;

                // Quantity
                case Key.Add:
                case Key.OemPlus:
                    e.Handled = true;

                    if (SalesGrid._Rows <= 1)
                    {
                        break;
                    }

                    if (SalesGrid._SelectedRow == 0)
                    {
                        break;
                    }

                    // PosQuantity edits the line above the cursor (Row = selected row - 1). It
                    // gets its price, its parts per pack and this window so it can write the new
                    // quantity back.
                    PosQuantity sq = new PosQuantity();

                    sq.ItemName.Text = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemName");
                    sq.SalesPrice = double.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "SalesPrice"));
                    sq.Parts = int.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Parts"));
                    sq.Row = SalesGrid._SelectedRow - 1;
                    sq.PosInstance = this;

                    if (bool.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Expirable")) == true)
                    {
                        // Stock batches with a nonzero quantity for this item. When there is
                        // exactly one, packs may be edited even by users without
                        // CanSellMultipleExpiries.
                        DataRow[] work = ItemsLoader.work.Select("Item_ID=" + Extensions.ToLong(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemID")) + " And (Packs <> 0 or Units <> 0)");
                        // An expirable item sold in parts starts at one unit. An expirable
                        // single-part item opens only for admins, for users with
                        // CanSellMultipleExpiries, or when there is one batch. Otherwise the
                        // ExpirableOnePart message is shown.
                        if (int.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Parts")) > 1)
                        {
                            sq.PacksTextBox.Text = "0"; sq.UnitsTextBox.Text = "1";
                            sq.PacksTextBox.IsEnabled = (Users.CurrentUser.IsAdmin == true || Users.CurrentUser.CanSellMultipleExpiries == true || work.Length == 1) ? true : false;

                            sq.ShowDialog();
                        }
                        else
                        {
                            if (Users.CurrentUser.IsAdmin == true || Users.CurrentUser.CanSellMultipleExpiries == true || work.Length == 1)
                            {
                                sq.PacksTextBox.Text = "1"; sq.UnitsTextBox.Text = "0";
                                sq.UnitsTextBox.IsEnabled = false;
                                sq.PacksTextBox.IsEnabled = (Users.CurrentUser.IsAdmin == true || Users.CurrentUser.CanSellMultipleExpiries == true || work.Length == 1) ? true : false;

                                sq.ShowDialog();
                            }
                            else
                            {
                                msg.MessageBox(TranslateExtension.Translate("ExpirableOnePart"), 10);
                            }
                        }
                    }
                    else
                    {
                        if (int.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Parts")) > 1)
                        {
                            // For a multi-part item still at its initial 1 pack and 0 units, the
                            // dialog proposes 1 unit instead. Any other quantity is shown as it
                            // stands.
                            if (int.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Packs")) == 1 && int.Parse(SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Units")) == 0)
                            {
                                sq.PacksTextBox.Text = "0";
                                sq.UnitsTextBox.Text = "1";
                            }
                            else
                            {
                                sq.PacksTextBox.Text = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Packs");
                                sq.UnitsTextBox.Text = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Units");
                            }
                        }
                        else
                        {
                            // Single-part items are counted in packs only, so units are fixed at 0
                            // and locked.
                            sq.PacksTextBox.Text = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "Packs");
                            sq.UnitsTextBox.Text = "0";
                            sq.UnitsTextBox.IsEnabled = false;
                        }

                        sq.ShowDialog();
                    }

                    // Offers are recalculated after every quantity dialog, changed or not.
                    CalculateOffers();
                    break;

                // uncoded sales button
                case Key.Divide:
                    e.Handled = true;

                    // Non-admins cannot add uncoded items to a return ticket.
                    if (_Type == SalesTypeEnum.Return && Users.CurrentUser.IsAdmin == false)
                    {
                        msg.MessageBox(TranslateExtension.Translate("disabledReturnsWarnning"), 10);
                        break;
                    }

                    ItemClass tempItemz;
                    // The uncoded item is the item with ID "1". If it is frozen, only admins may
                    // sell it. If it is not found, the dialog opens without this check.
                    if (ItemsLoader.TryGetItem("1", false, out tempItemz))
                    {
                        if (Users.CurrentUser.IsAdmin == false && tempItemz.FreezeSelling == true)
                        {
                            msg.MessageBox(TranslateExtension.Translate("freezedItemWarning"), 10);
                            break;
                        }
                    }

					PosUncodedSales uncoded = new PosUncodedSales();
					uncoded.Owner = Application.Current.MainWindow;

					// The uncoded sales dialog gets the selected row itself, not the row above it
					// as the other line commands use.
					uncoded._Row = SalesGrid._SelectedRow;
                    uncoded._PosInstance = this;

                    uncoded.ShowDialog();

                    break;

                // Fast moving itemsCR
                case Key.Multiply:
                    e.Handled = true;

                    PosFastMovingItems fastMovingItems = new PosFastMovingItems();

                    // An ID of 0 means nothing was picked.
                    int itemID = fastMovingItems.OpenSelector();
                    if (itemID == 0)
                    {
                        break;
                    }
                    // The picked ID is written into the Barcode cell and a Return key press is
                    // raised on that cell, so the grid's own barcode entry adds the item.
                    SalesGrid._SetCellValue(SalesGrid._SelectedRow, "Barcode", itemID.ToString(), false);
                    KeyEventArgs enter = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(SalesGrid), 0, Key.Return);
                    enter.RoutedEvent = Keyboard.PreviewKeyDownEvent;
                    // important to set source so we don't get a null reference exception!
                    enter.Source = SalesGrid._GetDataGridCell(SalesGrid._SelectedRow, 0);
                    // raise the event on the dataGrid instance
                    SalesGrid.RaiseEvent(enter);
                    // Offers are recalculated after the pick. The Shift+8 path below does not do
                    // this.
                    CalculateOffers();
                    break;

                case Key.D8:
                    //shift+8 = *
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        e.Handled = true;

                        PosFastMovingItems fastMovingSelector = new PosFastMovingItems();

                        int selectedItemID = fastMovingSelector.OpenSelector();
                        if (selectedItemID == 0)
                        {
                            break;
                        }
                        SalesGrid._SetCellValue(SalesGrid._SelectedRow, "Barcode", selectedItemID.ToString(), false);
                        KeyEventArgs enterKey = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(SalesGrid), 0, Key.Return);
                        enterKey.RoutedEvent = Keyboard.PreviewKeyDownEvent;
                        // important to set source so we don't get a null reference exception!
                        enterKey.Source = SalesGrid._GetDataGridCell(SalesGrid._SelectedRow, 0);
                        // raise the event on the dataGrid instance
                        SalesGrid.RaiseEvent(enterKey);

                        break;
                    }
                    // A plain 8 is left unhandled so the digit types normally.
                    break;
                default:
                    break;
            }
        }

        // F8: the stock of the selected item in every branch
        void Bulk_BranchesResult(object sender, ResultsEventArgs e)
        {
            // ShowBranchesStock builds and shows a window, so it runs through the window's
            // dispatcher and not on the thread that raised the event.
            Dispatcher.InvokeIfRequired(() => ShowBranchesStock(e), DispatcherPriority.Normal);
        }

        // R: the customer's balance and limits, read before PosCredit2 opens
        void Bulk_CreditResult(object sender, ResultsEventArgs e)
        {
            // Only reads the two result tables. Stopping the sale is left to the R key through
            // failingToContinue.
            ReadCustomerInfo(e);
        }

        // Shift+"/" on the main keyboard: the "/" of the keypad, the sale of an uncoded item at the price the cashier enters
        void RaiseKeypadDivide(object sender, KeyEventArgs e)
        {
            // Copies the device, source, timestamp and routed event of the original press but
            // changes the key to Divide. The handler is called directly, so no other handler sees
            // this press, and its Handled result is copied back to the original event.
            KeyEventArgs divide = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Divide);
            divide.RoutedEvent = e.RoutedEvent;
            Pos_PreviewKeyDown(sender, divide);
            e.Handled = divide.Handled;
        }

        private void WotkGet(string itemsIdForWork)
        {
            // This local batch hides the _bulk field, so it is separate from the exchange batch
            // that has just run.
            IdeaBulkSql _bulk;
            _bulk = new IdeaBulkSql();
            // Uses the last Get of the batch as the Work rows. These update the local stock cache
            // and are announced to other clients of the branch as "works" followed by the rows as
            // JSON. Nothing happens when the batch fails or no IDs were given.
            _bulk.Results += ( s6, e6 ) =>
            {
                if ( e6.Result.IsSuccessful && itemsIdForWork.Length > 0 )
                {
                    if ( e6.Result.Gets[e6.Result.Gets.Count - 1].Table.Rows.Count > 0 )
                    {
                        CacheHandler.UpdateWorkLoader( e6.Result.Gets[e6.Result.Gets.Count - 1].Table );
                        string json = JsonConvert.SerializeObject( e6.Result.Gets[e6.Result.Gets.Count - 1].Table ) ?? "";
                        IdeaSettings.Connection.Announce( AnnouncementsEnum.Insert, "works" + json, Settings.BranchCurrent.LoginName );
                    }
                }
            };

            _bulk.Commit();
            // The trailing comma of the ID list is cut, so "12,40," becomes IN (12,40). With no
            // IDs no query is added.
            if ( itemsIdForWork.Length > 0 )
            {
                _bulk.Get( "Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime( "exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS ) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring( 0, itemsIdForWork.Length - 1 ) + ")" );
            }
            // Execute runs even with an empty ID list. The Results handler then does nothing
            // because the list is empty.
            _bulk.Execute();
        }

        /// <summary>
        /// Reads the batch built by the R key. If it fails, the balances stay at their reset zeros
        /// and the sale is not stopped.
        /// </summary>
        private void ReadCustomerInfo(ResultsEventArgs e1)
        {
            if (e1.Result.IsSuccessful)
            {
                // The outstanding amount is the total of uncollected tickets minus what was paid
                // on them: tickets of 900 with 200 paid give 700.
                totalBefore = e1.Result.Gets[1].Table.Rows[0]["TotalBefore"].ToDouble() - e1.Result.Gets[1].Table.Rows[0]["PaidBefore"].ToDouble();
                this.customerCredit = e1.Result.Gets[0].Table.Rows[0]["Credit"].ToDouble();
                _MayHaveSubCustomer = e1.Result.Gets[0].Table.Rows[0]["mayHaveSub"].ToBool();

                // Selling blocks and limits are tested only for sales tickets. Each refusal sets
                // failingToContinue, shows its message through the dispatcher and returns without
                // running the tests after it.
                if (_Type == SalesTypeEnum.Sales)
                {
                    if (e1.Result.Gets[0].Table.Rows[0]["DisableSelling"].ToBool())
                    {
                        this.failingToContinue = true;
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox("customerSellingIsDisabled".Translate(), 10);
                        }, DispatcherPriority.Normal);
                        return;
                    }
                    // A CreditMaximumTicketVolume of 0 means no cap on a single ticket.
                    if (e1.Result.Gets[0].Table.Rows[0]["CreditMaximumTicketVolume"].ToDouble() > 0 && this.ticketTotal > e1.Result.Gets[0].Table.Rows[0]["CreditMaximumTicketVolume"].ToDouble())
                    {
                        this.failingToContinue = true;
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox("salesTicketLimitWarning".Translate(), 10);
                        }, DispatcherPriority.Normal);
                        return;
                    }

					// The limit covers outstanding tickets less credit plus this ticket: 700 - 100
					// + 500 = 1100 exceeds a limit of 1000. A limit of 0 means no limit.
					if (e1.Result.Gets[0].Table.Rows[0]["CreditLimit"].ToDouble() > 0 && (totalBefore - customerCredit + this.ticketTotal) > e1.Result.Gets[0].Table.Rows[0]["CreditLimit"].ToDouble())
                    {
                        this.failingToContinue = true;
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox("creditLimitWarning".Translate(), 10);
                        }, DispatcherPriority.Normal);
                        return;
                    }                    
                }
            }
        }

		// the "F8 Branches Stock" label: what F8 does (the query of every branch, then ShowBranchesStock)
		private void BranchesStockMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
            // Builds an F8 KeyDown and calls the key handler directly. The Ctrl and Shift tests
            // there still read the live keyboard, so a click made with Ctrl or Shift held does
            // nothing.
            KeyEventArgs f8 = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(this), 0, Key.F8);
            f8.RoutedEvent = Keyboard.KeyDownEvent;
            Pos_PreviewKeyDown(this, f8);
		}

		private void ShowBranchesStock( ResultsEventArgs e1 )
		{
			// An empty result list means the batch returned nothing to show, so no window opens.
			if ( e1.Result.Gets.Count == 0 )
				return;

			// The item name is taken from the line above the cursor, the same row whose ItemID
			// went into the F8 query. The first result table fills the grid, one row per branch
			// and Parts group.
			BranchesStockWindow branchesStockWindow = new BranchesStockWindow();
			branchesStockWindow.itemNameText._Text = SalesGrid._GetCellValue( SalesGrid._SelectedRow - 1, "ItemName" );
			branchesStockWindow.stocksGrid._DataSource = e1.Result.Gets[0].Table;
			branchesStockWindow.ShowDialog();
			branchesStockWindow.stocksGrid.Focus();
			Keyboard.Focus( branchesStockWindow.stocksGrid );
		}
    }
}
