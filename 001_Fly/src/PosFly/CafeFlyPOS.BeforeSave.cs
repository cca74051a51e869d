#pragma warning disable 162

namespace Fly
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;
    using System.Timers;
    using System.Collections.Generic;
    using System.Data;
    using Xceed.Wpf.Toolkit;
    using Newtonsoft.Json;
    using Privemex.Framework;
    using RestSharp;

    public partial class CafeFlyPOS : IdeaMdiChild, iAcceptCustomer, iAcceptTable, IPosWindow
    {
        bool ProcessBeforeSave()
        {
            // An empty sale stops here without any message.
            if (SalesGrid._Rows < 1)
                return false;

            // Delivery orders need a selected customer that still exists and has a delivery
            // address; _Customer is replaced by the record found by _CustomerID only after every
            // check passes, so a failed check leaves the held customer unchanged.
            if (_CustomerType == CustomerType.CallcenterDelivery || _CustomerType == CustomerType.HomeDelivery)
            {
                if (_Customer == null)
                {
                    msg.MessageBox("mustSelectCustomer".Translate(), IdeaMessage.DialogIcons.info);
                    return false;
                }
                Customers.CustomerClass newCustomer;
                if (!Customers.TryGetCustomer(_CustomerID, out newCustomer))
                {
                    msg.MessageBox("customerNotFound".Translate(), IdeaMessage.DialogIcons.info);
                    return false;
                }
                if (!_Customer.IsDeliveryCustomer)
                {
                    msg.MessageBox("customerHasNoDeliveryAddress".Translate(), IdeaMessage.DialogIcons.info);
                    return false;
                }
                if (_Customer.Addresses.Count == 0)
                {
                    msg.MessageBox("customerHasNoDeliveryAddress".Translate(), IdeaMessage.DialogIcons.info);
                    return false;
                }
                _Customer = newCustomer;
            }

            // Credit customers cannot use this path; the ?? turns a null translation into an empty
            // message.
            if (_Customer != null && _Customer.IsCreditCustomer)
            {
                msg.MessageBox("cashOrDeliverySalesNotAllowedForCreditCustomer".Translate() ?? "", IdeaMessage.DialogIcons.info);
                return false;
            }

            // The operator's employee ID is stored in pinNumber for the save; -1 stops the save
            // without a message here.
            pinNumber = Functions.GetEmployeeID();
            if (pinNumber == -1)
                return false;

            // The type is changed before the branches below, so branch-collect orders take the
            // PosCards path when cards are preferred.
            if (_CustomerCollectFromBranch == true)
                _CustomerType = CustomerType.CallcenterBranchCollect;

            if (_CustomerType == CustomerType.DineIn)
            {
                string tableName = TableID._Text; // the saved ticket starts the next one, which clears TableID
                if (SaveTicket())
                {
                    // Update Occupied Tables
                    if (Functions.GetServerCache("OccupiedTables", out string occupiedTablesRaw))
                    {
                        List<TableOnOrder> tables = JsonConvert.DeserializeObject<List<TableOnOrder>>(occupiedTablesRaw);

                        if (tables != null)
                        {
                            // Tables are matched by name; only the first match is flagged, and a
                            // table not yet listed is appended.
                            var matchedTables = tables.Where(t => t.Name == tableName).ToList();
                            if (matchedTables.Any())
                            {
                                matchedTables.First().IsOccupied = true;
                            }
                            else
                            {
                                tables.Add(new TableOnOrder { Name = tableName, IsOccupied = true });
                            }
                        }
                        else
                        {
                            // A cache that holds JSON null deserializes to null, so a new list is
                            // started with just this table.
                            tables = new List<TableOnOrder>();
                            tables.Add(new TableOnOrder { Name = tableName, IsOccupied = true });
                        }

                        string serialized = JsonConvert.SerializeObject(tables, Formatting.Indented);
                        Functions.WriteServerCache("OccupiedTables", serialized, 86400);
                    }



                    return true;
                }

                return false;
            }
            else if (Settings.PreferPosCardsSalesEnd && !Settings.SeparateCashier)
            {
                if (_CustomerType == CustomerType.Cash || _CustomerType == CustomerType.CallcenterBranchCollect)
                {
                    PosCards posCards = new PosCards();
                    posCards.Owner = Application.Current.MainWindow;

                    // Discount limits are checked only for sales with a non-zero total.
                    if (_TotalNoDiscount != 0 && _Type == SalesTypeEnum.Sales)
                    {
                        // discPer is the discount as a percent of the total outside offers, e.g.
                        // _TotalNoDiscount 200, _OfferTotal 50, _DiscountOnItems 20,
                        // _OfferDiscount 5 and a typed discount of 15 give (20 - 5 + 15) / 150 *
                        // 100 = 20; it is 0 when the whole total is on offer.
                        double discPer = (_TotalNoDiscount - _OfferTotal != 0) ? ((_DiscountOnItems - _OfferDiscount + Discount._Text.ToDouble()) / (_TotalNoDiscount - _OfferTotal)) * 100 : 0;

                        if (_Customer == null && discPer > Settings.MaximumDiscount)
                        {
                            (new IdeaMessage()).MessageBox("salesMaxDiscountExceeded".Translate() + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.info);
                            return false;
                        }
                        if (_Customer != null)
                        {
                            if (_CustomerDiscount.ToDouble() > _CustomerDiscount && _OfferTotal > 0)
                            {
                                (new IdeaMessage()).MessageBox("salesMaxDiscountExceeded".Translate() + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.info);
                                return false;
                            }

                            // The customer's limit is the largest of four values: the local and
                            // imported line discounts of the customer's first Calculations entry,
                            // the global maximum, and the customer's own discount. The customer
                            // must therefore have at least one Calculations entry.
                            double maxAllowedDisc = _Customer.Calculations[0].LocalLineDiscount;
                            maxAllowedDisc = Math.Max(maxAllowedDisc, _Customer.Calculations[0].ImportedLineDiscount);
                            maxAllowedDisc = Math.Max(Math.Max(maxAllowedDisc, Settings.MaximumDiscount), _CustomerDiscount);
                            // A 0.5% margin absorbs rounding, e.g. a 20% limit accepts up to
                            // 20.1%.
                            maxAllowedDisc = maxAllowedDisc * 1.005;

                            if (_CustomerDiscount.ToDouble() > _CustomerDiscount && _CustomerDiscount != 0 && discPer > maxAllowedDisc)
                            {
                                (new IdeaMessage()).MessageBox("salesMaxDiscountExceeded".Translate() + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.info);
                                return false;
                            }

                            if (_CustomerDiscount == 0 && discPer > maxAllowedDisc)
                            {
                                (new IdeaMessage()).MessageBox("salesMaxDiscountExceeded".Translate() + "\n" + Settings.MaximumDiscount.ToString() + "%", IdeaMessage.DialogIcons.info);
                                return false;
                            }
                        }

                        // This cap is in money: with no offer discount, the typed discount plus
                        // the item discounts must not pass _MaximumAllowedDiscount. The message
                        // shows what is left as a percent, e.g. (50 - 20) / 200 * 100 = 15.00%.
                        if (_OfferDiscount == 0 && Discount._Text.ToDouble() > 0 && Discount._Text.ToDouble() + _DiscountOnItems > _MaximumAllowedDiscount)
                        {
                            (new IdeaMessage()).MessageBox("exceedingAllowedDiscount".Translate() + "\n" + "allowedDiscount".Translate() + ": " + ((_MaximumAllowedDiscount - _DiscountOnItems) / _TotalNoDiscount * 100).ToString("0.00") + "%", IdeaMessage.DialogIcons.info);
                            return false;
                        }

                        // Above the allowed cash or delivery percent the cashier can still
                        // confirm, and declining cancels the save.
                        if (((_DiscountOnItems - _OfferDiscount + Discount._Text.ToDouble()) / (_TotalNoDiscount - _OfferTotal)) * 100 > (_CustomerType == CustomerType.Cash ? Settings.AllowedCashDiscount : Settings.AllowedDeliveryDiscount))
                            if (!(new IdeaMessage()).Confirm("exceedingAllowedDiscount".Translate() + "\n" + "allowedDiscount".Translate() + ": " + Settings.AllowedCashDiscount.ToString() + "%", false))
                                return false;
                    }

                    posCards.posRef = this;
                    posCards._discount = Discount._Text.ToDouble();
                    posCards._mustCollect = Total._Text.ToDouble();

                    // The drawer opens before the modal dialog, which blocks until it is closed;
                    // true is returned whatever was done in the dialog.
                    IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
                    posCards.ShowDialog();

                    return true;
                }
            }

            PosCashIn cash = new PosCashIn();
            cash.Owner = Application.Current.MainWindow;
            cash.posRef = this;
            // The dialog starts from the amount before the typed discount, e.g. Total 90 and
            // Discount 10 show 100.
            cash.Total._Text = (Total._Text.ToDouble() + Discount._Text.ToDouble()).ToString(IdeaSettings.NumberFormat);

            if (_Customer != null)
            {
                cash.Customer.Visibility = Visibility.Visible;
                cash.Details.Text = _Customer.Name ?? "";
                if (_Customer.IsCreditCustomer)
                {
                    cash.WarningLabel.Visibility = Visibility.Visible;
                    cash.WarningLabel.Text = "cashSalesToCreditCustomerWarning".Translate();
                    bool flashingOn = true;
                    // The timer fires on a pool thread every 500 ms, so the label's brush is set
                    // through the Dispatcher; each tick switches between the accent colour and the
                    // normal foreground.
                    System.Timers.Timer timer = new System.Timers.Timer(500);
                    timer.Elapsed += delegate
                    {
                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            if (flashingOn)
                                cash.WarningLabel.Foreground = (IdeaSettings.ThemeCurrent.AccentColor1).ToBrush();
                            else
                                cash.WarningLabel.Foreground = (IdeaSettings.ThemeCurrent.WindowForeground).ToBrush();
                        });
                        flashingOn = !flashingOn;
                    };
                    timer.Start();
                }
            }

            // A customer discount is shown read-only: its percent and value are filled in, and the
            // button that would change them is hidden.
            if (_CustomerDiscount > 0)
            {
                cash.DiscountButton.Visibility = Visibility.Hidden;
                cash.DiscountPercent._Text = _CustomerDiscount.ToString();
                cash.DiscountValue._Text = Discount._Text;
                cash.DiscountGrid.Visibility = Visibility.Visible;
            }
            else
            {
                cash.DiscountPercent._Text = "0";
                cash.DiscountGrid.Visibility = Visibility.Collapsed;
            }

            if (_DeliveryCharge > 0)
            {
                cash.DeliveryCharge._Text = Math.Max(_DeliveryCharge, this._DeliveryCharge).ToString();
                cash.DeliveryCharge.Visibility = Visibility.Visible;
            }

            cash.RewardsConsumedValue._Text = rewardsCanPayAmount.ToString();
            // The rewards row appears only when rewards can pay part of the sale.
            if (rewardsCanPayAmount > 0)
            {
                cash.RewardsGrid.Visibility = Visibility.Visible;
            }
            else
            {
                cash.RewardsGrid.Visibility = Visibility.Collapsed;
            }

            // Calculate runs after every field above is set, so the dialog's totals include the
            // discount, delivery charge and rewards.
            cash.Calculate();
            IdeaCashDrawer.OpenCashDrawer(Settings.CashDrawerPort);
            cash.ShowDialog();

            return true;
        }
    }
}
