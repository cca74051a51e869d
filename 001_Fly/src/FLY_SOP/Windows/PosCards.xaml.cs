/*
 * Collects payment for a ticket through a grid whose first row is cash and whose other rows are
 * the configured credit cards. On load, the amount due goes on the cash row. After each edit, the
 * rows are rebalanced so cash plus card rows add up to the amount due, and labels show the cash
 * entered, the card share and the change. Saving checks that the amounts cover the due amount and
 * that at most one card row is non-zero. It then writes the split either to the
 * ICanAcceptCardPayments target, which takes precedence, or to the POS window, and closes before
 * that target finalizes or saves the ticket.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for PosCards.xaml
    /// </summary>
    public partial class PosCards : IdeaWindow
    {
        /// <summary>
        /// POS window that receives the payment split, recalculates and saves the ticket when _ref
        /// is null.
        /// </summary>
        internal IPosWindow posRef { private get; set; }
        /// <summary>
        /// Discount written back to posRef on save, before posRef recalculates.
        /// </summary>
        internal double _discount { private get; set; }
        /// <summary>
        /// Amount due; it is turned positive on load and drives every rebalance and the save check.
        /// </summary>
        internal double _mustCollect { private get; set; }
        /// <summary>
        /// Passed only to _ref on save; posRef never receives it.
        /// </summary>
        internal int _collectionEmployeeID { get; set; }
        /// <summary>
        /// When set, this target takes precedence over posRef on save.
        /// </summary>
        internal ICanAcceptCardPayments _ref { private get; set; }
        IdeaMessage msg = new IdeaMessage();
        public PosCards ( )
        {
            InitializeComponent();

            // Column order matters: Amount is the second column, which the load handler reaches by
            // index 1. The three zero-width columns carry each row's card ID, account ID and
            // payment type.
            CardsGrid._AddColumn("type", "Name", 225, ColumnDataTypesEnum.String, ColumnType.Editable, TextAlignment.Left, null, null, false, true, false, false);
            CardsGrid._AddColumn("amount", "Amount", 140, ColumnDataTypesEnum.doubleNumber, ColumnType.Editable, TextAlignment.Center, null, null, true, true, false, false, "0.00");
            CardsGrid._AddColumn("", "CardID", 0, ColumnDataTypesEnum.intNumber, ColumnType.Editable, TextAlignment.Left, null, null, true, true, false, false);
            CardsGrid._AddColumn("", "AccountID", 0, ColumnDataTypesEnum.intNumber, ColumnType.Editable, TextAlignment.Left, null, null, true, true, false, false);
            CardsGrid._AddColumn("", "PaymentType", 0, ColumnDataTypesEnum.intNumber, ColumnType.Editable, TextAlignment.Left, null, null, true, true, false, false);
            CardsGrid._InitializeEdit(null, false, false, 200);

            // Row 0 is written without _AddNewRow and holds cash, with CardID 0 and the shift cash
            // account. Each card gets its own row from 1 on, with PaymentType 1.
            List<CreditCardClass> allCards = CreditCards.getAllCards();
            int rowID = 1;

            CardsGrid._SetCellValue(0, "Name", "cash".Translate(), false);
            CardsGrid._SetCellValue(0, "CardID", "0", false);
            CardsGrid._SetCellValue(0, "AccountID", Settings.ShiftCashUpdateInAccountNo.ToString(), false);
            CardsGrid._SetCellValue(0, "PaymentType", "0", false);
            foreach (CreditCardClass card in allCards)
            {
                CardsGrid._AddNewRow();
                CardsGrid._SetCellValue(rowID, "Name", card.Name, false);
                CardsGrid._SetCellValue(rowID, "CardID", card.ID.ToString(), false);
                CardsGrid._SetCellValue(rowID, "AccountID", card.AccountID.ToString(), false);
                CardsGrid._SetCellValue(rowID, "PaymentType", "1", false);
                rowID++;
            }
        }

        private void IdeaWindow_Loaded (object sender, RoutedEventArgs e)
        {
            // A negative due amount is collected as its absolute value, so -50 becomes 50.
            if (_mustCollect < 0) _mustCollect = -_mustCollect;

            Amount._Text = _mustCollect.ToString("0.00");
            CardsGrid._SetCellValue(0, "Amount", _mustCollect.ToString("0.00"), false);
            // Sum of all Amount cells; right after load this equals the due amount, since only the
            // cash row holds a value.
            Total._Text = CardsGrid._dataSource.Compute("Sum(Amount)", "").ToString();

            // Rebalances after every edit so the cash and card rows cover _mustCollect. Total
            // shows the cash entered, PaidByCards the card share, and Remains the change, which
            // flashes when positive.
            CardsGrid.OnRowValueChanged += new IdeaGridEditable.RowValueChanged((rowID) =>
            {
                Remains._IsFlashing = false;

                if (rowID == 0)
                {
                   
                    string cashAmount = CardsGrid._GetCellValue(0, "Amount");
                    // When cash is below the due amount, card rows are cleared and the shortfall
                    // goes to the first card row. For example, 60 cash on 100 due puts 40 on row
                    // 1, giving Total 60, PaidByCards 40 and Remains 0.
                    if ((cashAmount ?? "0").ToDouble() < _mustCollect && CardsGrid._Rows > 1)
                    {
                        for (int ii = 1; ii < CardsGrid._Rows; ii++)
                        {
                            if (ii != rowID) CardsGrid._SetCellValue(ii, "Amount", "0", true);
                        }
                        CardsGrid._SetCellValue(1, "Amount", (_mustCollect - cashAmount.ToDouble()).ToString("0.00"), true);
                        Total._Text = cashAmount.ToDouble().ToString("0.00");
                        PaidByCards._Text = (CardsGrid._dataSource.Compute("Sum(Amount)", "").ToDouble() - Total._Text.ToDouble()).ToString("0.00");
                        Remains._Text = (Total._Text.ToDouble() - CardsGrid._GetCellValue(0, "Amount").ToDouble()).ToString("0.00");
                        if (Remains._Text.ToDouble() > 0)
                        {
                            Remains._IsFlashing = true;
                        }
                        return;
                    }

                    // Cash at or above the due amount, or no card rows: cash is reset to the due
                    // amount minus the card rows, while Total keeps the entered figure. For
                    // example, 120 entered on 100 due with no cards gives cash 100, Total 120 and
                    // a flashing Remains of 20.
                    double otherColumAmount = CardsGrid._dataSource.Compute("Sum(Amount)", "").ToDouble() - cashAmount.ToDouble();
                    CardsGrid._SetCellValue(0, "Amount", (_mustCollect- otherColumAmount).ToString("0.00"), true);
                    Total._Text = cashAmount.ToDouble().ToString("0.00");                  
                }
                else
                {
                    //calc the other cells
                    string value = CardsGrid._GetCellValue(rowID, "Amount");
                    // A card row is capped at the due amount and the other card rows are zeroed,
                    // so only one card carries a value; cash takes the rest. For example, 30 on a
                    // card with 100 due leaves cash and Total at 70.
                    if (value.ToDouble() > _mustCollect)
                    {
                        CardsGrid._SetCellValue(rowID, "Amount", _mustCollect.ToString(), true);
                    }
                    for (int ii = 1; ii < CardsGrid._Rows; ii++)
                    {
                        if (ii != rowID) CardsGrid._SetCellValue(ii, "Amount", "0", true);
                    }
                    CardsGrid._SetCellValue(0, "Amount", (_mustCollect - CardsGrid._GetCellValue(rowID, "Amount").ToDouble()).ToString("0.00"), true);
                    Total._Text = CardsGrid._GetCellValue(0, "Amount").ToDouble().ToString("0.00");
                }
                PaidByCards._Text = (CardsGrid._dataSource.Compute("Sum(Amount)", "").ToDouble() - CardsGrid._GetCellValue(0, "Amount").ToDouble()).ToString("0.00");
                Remains._Text = (Total._Text.ToDouble() - CardsGrid._GetCellValue(0, "Amount").ToDouble()).ToString("0.00");
                if (Remains._Text.ToDouble() > 0)
                {
                    Remains._IsFlashing = true;
                }
            });
            CardsGrid.OnUserPressEnter += new IdeaGridEditable.UserPressEnter(CardsGrid_OnUserPressEnter);

            // Deferred to Loaded priority so the grid can take focus once rendered; it then places
            // the editor on the cash row's Amount cell.
            Engines.InvokeIfRequired(Dispatcher, () => 
            {
                CardsGrid.Focus();
                CardsGrid._MoveTextBox(0, 1); 
            }, DispatcherPriority.Loaded);
        }

        private void SaveButton_Click (object sender, RoutedEventArgs e)
        {
            // Card share rounded to two decimals through string formatting; the 0.01 tolerance
            // lets small rounding differences pass the shortfall check.
            double othersAmount = (CardsGrid._dataSource.Compute("Sum(Amount)", "").ToDouble() - CardsGrid._GetCellValue(0, "Amount").ToDouble()).ToString("0.00").ToDouble();
            if ((Total._Text.ToDouble().ToString("0.00").ToDouble() + othersAmount + 0.01f) < _mustCollect)
            {
                // On a shortfall, every row is put back to its state after load, with the full due
                // amount on cash.
                msg.MessageBox("collectedMustEqualToTotal".Translate(),10);
                for (int i = 0; i < CardsGrid._Rows; i++)
                {
                    CardsGrid._SetCellValue(i, "Amount", "0.00", false);
                }
                CardsGrid._SetCellValue(0, "Amount", _mustCollect.ToString("0.00"), false);
                return;
            }
            // Counts non-zero card rows. rowWithValue stays 0 when there are none, so the cash
            // row's CardID 0 and cash account are reported.
            int counter = 0;
            int rowWithValue = 0;
            for (int i = 1; i < CardsGrid._Rows; i++)
            {
                if (CardsGrid._GetCellValue(i, "Amount").ToDouble() != 0)
                {
                    counter++;
                    rowWithValue = i;
                }
            }
            // Only one card row may carry an amount.
            if (counter > 1)
            {
                msg.MessageBox("المسموح الان نوع واحد من طرق الدفع",10);
                return;
            }

            DialogResult = true;
            // The card amount is derived as the due amount minus cash rather than read from the
            // card row. Close runs before FinalizeTicket.
            if (_ref != null)
            {
                _ref._paymentAccountID = CardsGrid._GetCellValue(rowWithValue, "AccountID").ToInt();
                _ref._paymentCardID = CardsGrid._GetCellValue(rowWithValue, "CardID").ToInt();
                _ref._paymentByCardAmount = _mustCollect- CardsGrid._GetCellValue(0, "Amount").ToDouble();
                _ref._paymentInCashAmount = CardsGrid._GetCellValue(0, "Amount").ToDouble();
                _ref._collectionEmployeeID = _collectionEmployeeID;
                Close();
                _ref.FinalizeTicket();
                return;
            }
            // Discount and total are pushed into the POS window and recalculated before the
            // payment fields are set and the ticket is saved.
            if (posRef == null) return;
            posRef._DiscountOnTotal = _discount;
            posRef._Total = _mustCollect;
            posRef._DiscountOnTotal = _discount;

            posRef.Calculate(false);
            posRef._PaymentAccountID = CardsGrid._GetCellValue(rowWithValue, "AccountID").ToInt();
            posRef._paymentCardID = CardsGrid._GetCellValue(rowWithValue, "CardID").ToInt();
            posRef._paymentByCardAmount = _mustCollect - CardsGrid._GetCellValue(0, "Amount").ToDouble();
            posRef._paymentInCashAmount = CardsGrid._GetCellValue(0, "Amount").ToDouble();
            Close();
            posRef.SaveTicket();
        }

        private void CancelButton_Click (object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Enter in the grid moves focus to Save rather than saving directly.
        /// </summary>
        void CardsGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            SaveButton.Focus();
        }
    }
}
