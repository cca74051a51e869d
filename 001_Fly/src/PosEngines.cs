/*
 * Runs several point-of-sale steps for the Pos window: it loads Work rows for chosen items into
 * the cache and announces them, checks a customer's sales limits from query results, spreads
 * payment amounts from the cash dialog into ticket fields, and opens a branch-stock dialog.
 * ProcessCash reads the ticket, branch type, title and cash dialog, rewrites the ticket's value
 * and reference fields in a fixed order, then calls ProcessPick and commits the shared bulk with
 * OnPickedResult attached. ReadCustomerInfo sets failingToContinue and shows a message when a
 * sales rule blocks the ticket.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Fly;
using Privemex.Framework;
using Newtonsoft.Json;
using Enginees;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Linq;
using Fly.Model;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Fly.ViewModel;
using MessageBox = Privemex.Framework.MessageBox;
using Path = System.Windows.Shapes.Path;

namespace Fly
{
    public partial class Pos
    {
        /// <summary>
        /// Expects itemsIdForWork as a comma-terminated id list, so the query drops its last
        /// character: "12,15," becomes "IN (12,15)". An empty string adds no query, but the batch
        /// still executes.
        /// </summary>
        private void WotkGet(string itemsIdForWork)
        {
            IdeaBulkSql _bulk;
            _bulk = new IdeaBulkSql();
            // Acts on the last result set only, and only when the batch succeeded and ids were
            // given; the rows update the work cache and are broadcast as JSON prefixed with
            // "works".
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
            if ( itemsIdForWork.Length > 0 )
            {
                _bulk.Get( "Select id, item_id, packs, units, " + IdeaAdo.FormatSelectDateTime( "exp_date", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS ) + " ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN (" + itemsIdForWork.Substring( 0, itemsIdForWork.Length - 1 ) + ")" );
            }
            // Runs even when no Get was queued; the Results handler's length check then stops it
            // from using an empty result list.
            _bulk.Execute();
        }

        /// <summary>
        /// Expects Gets[0] to hold the customer row and Gets[1] the totals row; on a failed result
        /// nothing is changed.
        /// </summary>
        private void ReadCustomerInfo(ResultsEventArgs e1)
        {
            if (e1.Result.IsSuccessful)
            {
                // Outstanding balance before this ticket, e.g. TotalBefore 500 and PaidBefore 200
                // give 300.
                totalBefore = e1.Result.Gets[1].Table.Rows[0]["TotalBefore"].ToDouble() - e1.Result.Gets[1].Table.Rows[0]["PaidBefore"].ToDouble();
                this.customerCredit = e1.Result.Gets[0].Table.Rows[0]["Credit"].ToDouble();
                _MayHaveSubCustomer = e1.Result.Gets[0].Table.Rows[0]["mayHaveSub"].ToBool();

                // Sales checks run in order; the first that fails sets failingToContinue, shows a
                // translated message for 10 and returns, so later checks are skipped.
                if (_Type == BranchTypeENUM.Sales)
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
                    // A CreditMaximumTicketVolume of zero or less means no per-ticket cap.
                    if (e1.Result.Gets[0].Table.Rows[0]["CreditMaximumTicketVolume"].ToDouble() > 0 && this.ticketTotal > e1.Result.Gets[0].Table.Rows[0]["CreditMaximumTicketVolume"].ToDouble())
                    {
                        this.failingToContinue = true;
                        Dispatcher.InvokeIfRequired(() =>
                        {
                            msg.MessageBox("salesTicketLimitWarning".Translate(), 10);
                        }, DispatcherPriority.Normal);
                        return;
                    }

					// Example: balance 300, credit 50 and ticketTotal 100 give 350, which fails
					// against a CreditLimit of 320; a limit of zero or less disables the check.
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

        /// <summary>
        /// Processes the financial transactions associated with a sale or customer transaction.
        /// This method handles cash, credit, card, and account payments, updating the ticket
        /// and records as necessary to reflect the transaction's details.
        /// </summary>
        /// <param name="cash">An object containing information about the payment, including cash received and discount.</param>
        private void ProcessCash( PosCashIn cash )
        {
            if ( _Type == BranchTypeENUM.Sales )
            {
                // If payment is CASH
                if ( cash.CashReceiveTextbox.Text.Length > 0 )
                {
                    // Cash typed: DocValue5 holds cash received and DocValue8 the discount.
                    // RemarkLine is cleared only here; otherwise the appends below add to its
                    // existing text.
                    this.ticket.DocValue5 = cash.CashReceiveTextbox.ToDouble();
                    this.ticket.DocValue8 = ( cash.DiscountText.ToDouble() );
                    this.ticket.RemarkLine = "";
                }
                // If payment is CREDIT
                else if ( partialLine != null )
                {
                    // No cash typed but a partial line exists: the line is converted and the
                    // received amount shown as credit plus discount.
                    ConvertToNormalLine( partialLine );
                    cash.AmountReceivedTextbox._Text = ticket.Credit + ticket.DocValue8;
                }
            }

            // Ticket Payment 
            bool me = (_Type == BranchTypeENUM.Sales) && ( ticket.Debit == 0 ) && ticket.DocDescription.StartsWith( "Tax Invoice" ) && !cash.MpesaOption.Value && !supplyFlag && !(SupplySales.IsChecked == true);

            // When the ticket would get the cash treatment below and the title starts with the
            // supply invoice text, the user is warned and the method returns before ProcessPick,
            // so nothing is committed.
            var expectedTitle = "Supply Invoice (KES)";
			if (me && title.Text.StartsWith(expectedTitle))
			{
				if (supplyFlag == false)
				{					
                    msg.MessageBox("This ticket type is only allowed for supply sales accounts. Please change the customer type to supply sales or change ticket type to sale.");
                    return;
				}
			}

            // Supply sale: debit plus discount moves into DocValue7 and Debit is zeroed, e.g.
            // Debit 1000 with discount 50 gives DocValue7 1050.
            if ( SupplySales.IsChecked == true )
            {
                ticket.DocValue7 = ticket.Debit + ticket.DocValue8; //supply sales debit into value 7 always
                ticket.Debit = 0; //supply sales credit all into paid always

			
				cash.AmountReceivedTextbox._Text = ticket.Credit + ticket.DocValue8;
                cash.AccountReceivedTextbox._Text = ticket.DocValue7; //supply sales credit into value 7

			}
		
			// Sales Tax Invoice with no debit, not MPESA and not supply: credit plus discount
			// moves into DocValue5, e.g. Credit 800 with discount 20 gives DocValue5 820 and
			// Credit 0.
			if (_Type == BranchTypeENUM.Sales && ticket.Debit == 0 && ticket.DocDescription.StartsWith("Tax Invoice") && cash.MpesaOption.Value == false && supplyFlag == false && !(SupplySales.IsChecked == true))
            {
                ticket.DocValue5 = ticket.Credit + ticket.DocValue8; //cash payments always into value 5
                ticket.Credit = 0; //cash payments always into value 5
                

                cash.CashReceiveTextbox._Text = ticket.DocValue5; //sales credit all into paid always
            }

			// Needs an exact title match; a non-MPESA supply-invoice ticket that passed the check
			// above gets the same DocValue7 treatment as a supply sale.
			if ( title.Text == "Supply Invoice (KES)" && cash.MpesaOption.Value == false && supplyFlag == false && !(SupplySales.IsChecked == true) )
            {
				ticket.DocValue7 = ticket.Debit + ticket.DocValue8; //supply sales debit into value 7 always
				ticket.Debit = 0; //supply sales credit all into paid always


				cash.AmountReceivedTextbox._Text = ticket.Credit + ticket.DocValue8;
				cash.AccountReceivedTextbox._Text = ticket.DocValue7; //supply sales credit into value 7

            }

			bool t = this.ticket.DocDescription.StartsWith("Tax Invoice");

			// Covers zero-debit sales tickets not handled at 143, namely those that are not Tax
			// Invoices or use MPESA, unless IsSupplySale is set.
			if ( _Type == BranchTypeENUM.Sales && ticket.Debit == 0 && !( t && cash.MpesaOption.Value == false ) && !this.IsSupplySale )
			{
				ticket.DocValue5= ticket.Credit + ticket.DocValue8; //cash payments always into value 5
				ticket.Credit = 0; //cash payments always into value 5


				cash.CashReceiveTextbox._Text = ticket.DocValue5; //sales credit all into paid always
			}


			// Credit the customer uses is stored in DocValue6 and taken off the ticket's Credit.
			if ( cash.CustomerReceiveCreditTextbox.Text.Length > 0 )
            {
                ticket.DocValue6 = cash.CustomerReceiveCreditTextbox.ToDouble();
                ticket.Credit -= cash.CustomerReceiveCreditTextbox.ToDouble();
            }
            // Payment options are checked in order and each overwrites DocPayMode, so card beats
            // cheque, cheque beats PayPal and PayPal beats MPESA when several are set.
            if ( cash.MpesaOption.Value == true )
            {
                ticket.DocPayMode = "MPESA";
                if (cash.MpesaBillReference.Text.Length > 0)
                {
                    ticket.DocRef1 = cash.MpesaText.Text;
                    ticket.DocRef2 = cash.MpesaBillReference.Text;
                }
                else
                {
                    ticket.DocRef1 = cash.MpesaText.Text;
                    ticket.DocRef2 = "";
                }
            }

            if ( cash.PayPalOption.Value == true )
            {
                ticket.DocPayMode = "PAYPAL";
                // PayPal takes its reference from the same MpesaText field.
                ticket.DocRef1 = cash.MpesaText.Text;
                ticket.DocDate = cash.PayPalDate.Value;
            }
            if ( cash.ChequeOption.Value == true )
            {
                ticket.DocPayMode = "CHEQUE";
                ticket.DocRef1 = cash.ChequeNumber.Text;
                ticket.DocDate = cash.ChequeDate.Value;
            }
            if ( cash.CardOptionAmount.Text.Length > 0 )
            {
                ticket.DocPayMode = "CARD";
                ticket.DocRef1 = cash.CardNumberVisaText.Text;
                // Builds a card reference from the formatted branch id, "***" and a timestamp;
                // "hh" is the 12-hour clock, so 2 am and 2 pm both give 02.
                ticket.DocRef2 = Settings.FormattedBranchID + "***" + DateTime.Now.ToString( "yyyyMMddhhmm" );
                cash.ProcessingText.Visibility = Visibility.Visible;
                cash.FlashTimer.Enabled = true;
                cash.FlashTimer.Interval = 1000;
                bool flashingOn = false;
                // Fires every second; the brush change is sent through the dispatcher, and the
                // captured flashingOn flag swaps the label between accent and normal foreground on
                // each tick.
                cash.FlashTimer.Elapsed += ( s1, e1 ) =>
                {
                    Dispatcher.InvokeIfRequired( () =>
                    {
                        if ( flashingOn )
                        {
                            cash.WarningLabel.Foreground = Extensions.ToBrush( IdeaSettings.ThemeCurrent.AccentColor1 );
                        }
                        else
                        {
                            cash.WarningLabel.Foreground = Extensions.ToBrush( IdeaSettings.ThemeCurrent.WindowForeground );
                        }
                    }, DispatcherPriority.Normal );
                    flashingOn = !flashingOn;

                };
            }

			// RemarkLine stores the sub-account as "&&"-separated fields: key, account name,
			// account id, then the amount key and amount; with no account chosen it records "None"
			// and 0.
			if (cash.AccountName.Value == ticket.DocPartyID && cash.AccountName.Value == Settings.BranchCurrent.Customer_SubCustomerID && cash.AccountReceivedTextbox.Text.Length > 0 )
			{
				ticket.RemarkLine += "CustomerSubAccount" + "&&" + cash.AccountName.Text + "&&" + cash.AccountName.Value + "&&";
				ticket.RemarkLine += "AmountToCustomerSubAccount" + "&&" + cash.AccountReceivedTextbox.Text + "&&";
			}
			else if ( cash.AccountName.Value != null )
            {
                ticket.RemarkLine += "CustomerSubAccount" + "&&" + cash.AccountName.Text + "&&" + cash.AccountName.Value + "&&";
                ticket.RemarkLine += "AmountToCustomerSubAccount" + "&&" + cash.AccountReceivedTextbox.Text + "&&";
            }
            else
            {
                ticket.RemarkLine += "CustomerSubAccount" + "&&" + "None" + "&&0&&";
            }

			// ProcessPick runs first; OnPickedResult is then attached to the shared bulk before
			// Commit.
			ProcessPick();

            bulk.Results += OnPickedResult;
            bulk.Commit();
        }

		/// <summary>
		/// Row indices are 1-based here, hence the -1. The focus calls run only after ShowDialog
		/// returns, when the window has closed.
		/// </summary>
		private void BranchesStockMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
            BranchesStockWindow BranchesStockWindow = new BranchesStockWindow();
            BranchesStockWindow.itemNameText._Text = SalesGrid._GetCellValue(SalesGrid._SelectedRow - 1, "ItemName");
			BranchesStockWindow.ShowDialog();
			BranchesStockWindow.stocksGrid.Focus();
			Keyboard.Focus( BranchesStockWindow.stocksGrid );
		}

		/// <summary>
		/// With no result sets no window opens; otherwise the grid is bound to the first table.
		/// </summary>
		private void ShowBranchesStock( ResultsEventArgs e1 )
		{
			if ( e1.Result.Gets.Count == 0 )
				return;

			BranchesStockWindow branchesStockWindow = new BranchesStockWindow();
			branchesStockWindow.itemNameText._Text = SalesGrid._GetCellValue( SalesGrid._SelectedRow - 1, "ItemName" );
			branchesStockWindow.stocksGrid._DataSource = e1.Result.Gets[0].Table;
			branchesStockWindow.ShowDialog();
			branchesStockWindow.stocksGrid.Focus();
			Keyboard.Focus( branchesStockWindow.stocksGrid );
		}
	}
}
