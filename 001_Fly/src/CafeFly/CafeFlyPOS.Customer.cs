/*
 * Turns the current sale or return into a hashed electronic-receipt JSON document, and runs the
 * customer, table and rewards actions of the point-of-sale window. geteReceiptJSON reads each grid
 * row, resolves the item and its tax code, and computes per-line amounts. It then serializes the
 * receipt, flattens it through SerializeToken into one canonical string, hashes that with SHA-256,
 * and writes the hash into the header uuid before serializing again. Customer handlers set or
 * reset _Customer, _CustomerID and the discount, offer and rewards state that the totals depend
 * on. Rewards handlers load redeemable tickets and vouchers through RedeemableSales and fill
 * rewardsCanPayAmount, consumedVouchers and consumedSales.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using QRCoder;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;
using System.Security.Policy;

namespace Fly
{
	public partial class CafeFlyPOS : IdeaMdiChild, iAcceptCustomer, iAcceptTable, IPosWindow
	{
		/// <summary>
		/// Builds the receipt for the whole grid and returns its uuid (the SHA-256 of the canonical
		/// text), the final JSON with that uuid filled in, the generated receipt number and the
		/// local signing time.
		/// </summary>
		private void geteReceiptJSON(out string uuid, out string signedJson, out string receiptCode, out DateTime signingDate)
		{
			signingDate = DateTime.Now;
			// Receipt number is the local time as twelve digits (two each for year, month, day,
			// hour, minute, second), a dash, then five random characters upper-cased; it doubles
			// as the buyer's paymentNumber.
			receiptCode = $"{signingDate:yyMMddHHmmss}-{Engines.GetRandomString(5).ToUpper()}";
			// The issued time is sent as UTC in ISO form with a literal Z, while signingDate stays
			// local.
			var dateTimeIssued = signingDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");

			var documentType = new ReceiptDocumentType
			{
				receiptType = _Type == SalesTypeEnum.Sales? "S" : "R",
				typeVersion = "1.2"
			};

			// Default buyer for walk-in sales, replaced below when a customer is attached.
			var buyer = new ReceiptBuyer
			{
				type = "P",
				id = "",
				name = "Cash Customer",
				mobileNumber = "01200000000",
				paymentNumber = receiptCode,
			};
			if (_Customer != null)
			{
				var mobilenum = "01200000000";
				// Only the first stored telephone is used; a customer with none keeps the default
				// mobile number.
				if (_Customer.Telephones.Count > 0)
				{
					mobilenum = _Customer.Telephones[0].Tel;
				}
				buyer = new ReceiptBuyer
				{
					type = "P",
					id = "",
					name = _Customer.Name,
					mobileNumber = mobilenum,
					paymentNumber = receiptCode
				};
			}


			var itemsdata = new List<ReceiptItemData>();
			// Rows whose Total cell is empty are skipped, so blank trailing rows never reach the
			// receipt.
			for (var i = 0; i < SalesGrid._Rows; i++)
			{
				if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
				{
					ItemClass item;
					// An item that cannot be resolved is reported and left out of itemData, while
					// the header totals below still come from the window fields.
					if (!ItemsLoader.TryGetItem(SalesGrid._GetCellValue(i, "ItemID"), false, out item, false, false, 0, false, false, false))
					{
						Engines.InvokeIfRequired(Dispatcher, () =>
						{
							msg.MessageBox("itemNotFound".Translate() + "\nID:" + SalesGrid._GetCellValue(i, "ItemID"));
						});
						continue;
					}

					// Code choice: a non-empty ETaxItemCode wins and yields an EGS code
					// "EG-<registration>-<item code>"; otherwise the brick code is used, replaced
					// by the first international barcode Ref when one exists, both typed GS1.
					var itemCode = item.ETaxBrickCode;
					var itemType = "GS1";

					if (!String.IsNullOrEmpty(item.ETaxItemCode))
					{
						itemCode = "EG-" + Settings.TaxRegistrationNumber + "-" + item.ETaxItemCode;
						itemType = "EGS";
					}

					if (String.IsNullOrEmpty(item.ETaxItemCode))
					{
						var barcodes = ItemsLoader.internationalBarcode.Select($"ItemID={item.ID}");
						if (barcodes.Length > 0)
						{
							itemCode = barcodes[0]["Ref"].ToString();
							itemType = "GS1";
						}
						
					}

					// Lines with no code from any source are reported and left out.
					if (String.IsNullOrEmpty(itemCode))
					{
						Engines.InvokeIfRequired(Dispatcher, () =>
						{
							msg.MessageBox("item: " + item.Name + " has no etax authority code");
						});
						continue;
					}

					var taxableitems = new List<ReceiptRTaxableItem>();

					// Worked example: Packs 2, Units 3, Parts 6 gives qty 2.5; price 40 gives 100;
					// Discount 10 percent gives 90; VatPercent 14 gives 12.6. The "0.00" format
					// then parse rounds the amount to two decimals.
					taxableitems.Add(new ReceiptRTaxableItem
					{
						rate = SalesGrid._GetCellValue(i, "VatPercent").ToDouble(),
						taxType = "T1",
						subType = "V009",
						amount = (
						(SalesGrid._GetCellValue(i, "Packs").ToDouble() +
							SalesGrid._GetCellValue(i, "Units").ToDouble() /
							SalesGrid._GetCellValue(i, "Parts").ToDouble()
						) * // qty
						SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * // price
						(100 - SalesGrid._GetCellValue(i, "Discount").ToDouble()) / 100 *
						SalesGrid._GetCellValue(i, "VatPercent").ToDouble() / 100).ToStringFormated("0.00").ToDouble()
					});

					// Same example: quantity 2.5, totalSale 100 (before discount), commercial
					// discount 10, netSale 90, total 90 + 12.6 = 102.6. Quantity is rounded to
					// five decimals; the discount amount is left unrounded.
					itemsdata.Add(
						new ReceiptItemData
						{
							internalCode = SalesGrid._GetCellValue(i, "ItemID").ToString(),
							itemCode = itemCode,
							description = SalesGrid._GetCellValue(i, "ItemName").ToString(),
							unitType = "CS",
							quantity = (SalesGrid._GetCellValue(i, "Packs").ToDouble() +
							SalesGrid._GetCellValue(i, "Units").ToDouble() /
							SalesGrid._GetCellValue(i, "Parts").ToDouble()).ToString("0.00000").ToDouble().ToIntegralDoubleIfNoFraction(),
							itemDiscountData = new List<ReceiptItemDiscountData> {
							new ReceiptItemDiscountData {
								description = "null",
								amount = 0
							}},
							itemType = itemType,
							commercialDiscountData = new List<ReceiptCommercialDiscountData> {
							new ReceiptCommercialDiscountData {
								description = "discount",
								amount = 
								(
								SalesGrid._GetCellValue(i, "Packs").ToDouble() +
								SalesGrid._GetCellValue(i, "Units").ToDouble() /
								SalesGrid._GetCellValue(i, "Parts").ToDouble()
								) * // qty
								SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * // price
								SalesGrid._GetCellValue(i, "Discount").ToDouble() / 100 // Discount
							},
							new ReceiptCommercialDiscountData {
								description = "extraDiscount",
								amount = 0
							}},
							unitPrice = SalesGrid._GetCellValue(i, "SalesPrice").ToDouble(),
							totalSale = ((
							SalesGrid._GetCellValue(i, "Packs").ToDouble() +
							SalesGrid._GetCellValue(i, "Units").ToDouble() /
							SalesGrid._GetCellValue(i, "Parts").ToDouble()
							) * // qty
							SalesGrid._GetCellValue(i, "SalesPrice").ToDouble()).ToStringFormated("0.00").ToDouble(),
							taxableItems = taxableitems,
							netSale = ((
							SalesGrid._GetCellValue(i, "Packs").ToDouble() +
							SalesGrid._GetCellValue(i, "Units").ToDouble() /
							SalesGrid._GetCellValue(i, "Parts").ToDouble()
							) * // qty
							SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * // price
							(100 - SalesGrid._GetCellValue(i, "Discount").ToDouble()) / 100)
							.ToStringFormated("0.00").ToDouble(),
							total = ((
							SalesGrid._GetCellValue(i, "Packs").ToDouble() +
							SalesGrid._GetCellValue(i, "Units").ToDouble() /
							SalesGrid._GetCellValue(i, "Parts").ToDouble()
							) * // qty
							SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * // price
							(100 - SalesGrid._GetCellValue(i, "Discount").ToDouble()) / 100 + // discount
							taxableitems[0].amount)
							.ToStringFormated("0.00").ToDouble(),
							valueDifference = 0
						});
				}
			}

			// Used only when reparsing for the hash: numbers come back as decimals and dates stay
			// plain strings, so the canonical text keeps values as the first serialization wrote
			// them instead of reformatting them.
			var jsonSettings = new JsonSerializerSettings
			{
				FloatFormatHandling = FloatFormatHandling.String,
				FloatParseHandling = FloatParseHandling.Decimal,
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				DateParseHandling = DateParseHandling.None
			};

			// The two branches differ only in the header type, where returns add a referenceUUID,
			// and in the tax total source: _VatTotal for sales, the VatValue text for returns.
			if (_Type == SalesTypeEnum.Sales)
			{

				var sh = new ReceiptHeader
				{
					currency = "EGP",
					dateTimeIssued = dateTimeIssued,
					receiptNumber = receiptCode,
					uuid = "",// dummy will be updated after serialization
					grossWeight = 0,
					netWeight = 0,
					exchangeRate = 0,
					previousUUID = "",
					orderdeliveryMode = "",
					sOrderNameCode = "",
				};

				// Receipt-level totals come from the window's running fields: totalSales adds item
				// discounts back onto _SubTotal, and each amount is rounded to two decimals.
				var r = new SalesReceipt
				{
					header = sh,
					documentType = documentType,
					seller = Settings.ReceiptSeller,
					buyer = buyer,
					itemData = itemsdata,
					paymentMethod = "C",

					totalSales = (_SubTotal + _DiscountOnItems).ToStringFormated("0.00").ToDouble(),
					totalCommercialDiscount = _DiscountOnItems.ToStringFormated("0.00").ToDouble(),
					totalItemsDiscount = 0,

					taxTotals = new List<ReceiptRTaxTotal>() {
					new ReceiptRTaxTotal
					{
						taxType = "T1",
						amount = _VatTotal.ToStringFormated("0.00").ToDouble()
					}
				},

					beneficiary = new ReceiptBeneficiary()
					{ rate = 1, amount = 1 },
					contractor = new ReceiptContractor()
					{ name = "Test_1", rate = 1, amount = 1 },

					extraReceiptDiscountData = new List<ReceiptExtraReceiptDiscountData> {
					new ReceiptExtraReceiptDiscountData
					{
						description = "TotalDiscount",
						amount=_DiscountOnTotal.ToStringFormated("0.00").ToDouble()
					}
				},

					netAmount = _SubTotal.ToStringFormated("0.00").ToDouble(),
					feesAmount = 0,
					totalAmount = _Total.ToStringFormated("0.00").ToDouble()
				};

				// Order matters: the hash is taken over the document while uuid is still empty,
				// then uuid is set and the object serialized again; any field changed after this
				// point would not be covered by the hash.
				signedJson = JsonConvert.SerializeObject(r);
				var jObj = JsonConvert.DeserializeObject<JObject>(signedJson, jsonSettings);
				var serialized = SerializeToken(jObj);
				uuid = serialized.GetSha256Hash();
				r.header.uuid = uuid;
				signedJson = JsonConvert.SerializeObject(r);
			}
			else
			{
				// Returns header carries a referenceUUID, set here to a fixed literal.
				var sh = new ReceiptHeaderReturns
				{
					currency = "EGP",
					dateTimeIssued = dateTimeIssued,
					receiptNumber = receiptCode,
					uuid = "",// dummy will be updated after serialization
					grossWeight = 0,
					netWeight = 0,
					exchangeRate = 0,
					previousUUID = "",
					referenceUUID = "628e41f2078ec450c168fcaff1a622b7c9b0339896b950b7c3ff46985e4f6fdc",
					orderdeliveryMode = "",
					sOrderNameCode = "",
				};


				var r = new SalesReceipt
				{
					header = sh,
					documentType = documentType,
					seller = Settings.ReceiptSeller,
					buyer = buyer,
					itemData = itemsdata,
					paymentMethod = "C",

					totalSales = (_SubTotal + _DiscountOnItems).ToStringFormated("0.00").ToDouble(),
					totalCommercialDiscount = _DiscountOnItems.ToStringFormated("0.00").ToDouble(),
					totalItemsDiscount = 0,

					taxTotals = new List<ReceiptRTaxTotal>() {
					new ReceiptRTaxTotal
					{
						// Returns take their tax total from the VatValue text box, parsed and
						// rounded, rather than from _VatTotal.
						taxType = "T1",
						amount = VatValue._Text.ToDouble().ToStringFormated("0.00").ToDouble()
					}
				},

					beneficiary = new ReceiptBeneficiary()
					{ rate = 1, amount = 1 },
					contractor = new ReceiptContractor()
					{ name = "Test_1", rate = 1, amount = 1 },

					extraReceiptDiscountData = new List<ReceiptExtraReceiptDiscountData> {
					new ReceiptExtraReceiptDiscountData
					{
						description = "TotalDiscount",
						amount=_DiscountOnTotal.ToStringFormated("0.00").ToDouble()
					}
				},

					netAmount = _SubTotal.ToStringFormated("0.00").ToDouble(),
					feesAmount = 0,
					totalAmount = _Total.ToStringFormated("0.00").ToDouble()
				};
				// Same serialize, canonicalize, hash and reserialize steps as the sales branch.
				signedJson = JsonConvert.SerializeObject(r);
				var jObj = JsonConvert.DeserializeObject<JObject>(signedJson, jsonSettings);
				var serialized = SerializeToken(jObj);

				uuid = serialized.GetSha256Hash();
				r.header.uuid = uuid;
				signedJson = JsonConvert.SerializeObject(r);
			}
		}

		/// <summary>
		/// Flattens a token into one string with no separators: each property name upper-cased and
		/// quoted, then its value; numbers and booleans are quoted, strings JSON-escaped, and array
		/// properties repeat the name before each element. Example: {"a":1,"b":[{"c":"x"}]} gives
		/// "A""1""B""B""C""x". A null value contributes only its name.
		/// </summary>
		private string SerializeToken(JToken request)
		{
			var retVal = "";

			if (request.Parent == null)
				SerializeToken(request.First);
			else if (request.Type == JTokenType.Property)
			{
				// As property
				var prop = ((JProperty)request).Name.ToUpper();
				retVal += "\"" + prop + "\"";

				foreach (var item in request)
				{
					if (item.Type == JTokenType.Object)
						retVal += SerializeToken(item);

					if ((item.Type == JTokenType.Integer) || (item.Type == JTokenType.Float) ||
					 (item.Type == JTokenType.Boolean) || (item.Type == JTokenType.Date))
						retVal += "\"" + item.Value<string>() + "\"";

					if (item.Type == JTokenType.String)
						retVal += JsonConvert.ToString(item.Value<string>());

					if (item.Type == JTokenType.Array)
					{
						foreach (var item2 in item.Children())
						{
							retVal += "\"" + ((JProperty)request).Name.ToUpper() + "\"";
							retVal += SerializeToken(item2);
						}
					}
				}
			}


			// Objects, the root included, are handled by walking their child properties and nested
			// objects in document order.
			if (request.Type == JTokenType.Object)
			{
				foreach (var item in request.Children())
				{
					if ((item.Type == JTokenType.Object) || (item.Type == JTokenType.Property))
						retVal += SerializeToken(item);

				}
			}
			return retVal;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Credit and credit-insurance customers need the creditCustomers menu item enabled before
		/// their edit dialog opens; other types open the regular customer dialog.
		/// </summary>
		private void EditCustomer_Click(object sender, RoutedEventArgs e)
		{
			if (this._CustomerType == CustomerType.Credit || _CustomerType == CustomerType.CreditInsurance)
			{
				if (!((IdeaMdiParent)Application.Current.MainWindow)._MenuItems["creditCustomers"].IsEnabled)
				{
					SalesGrid.Focus();
					msg.MessageBox("permissionNeeded".Translate());
					return;
				}
				CustomersCreditData ciw = new CustomersCreditData();
				ciw._Id = _CustomerID;
				ciw._Load();
				ciw.ShowDialog();
			}
			else
			{
				CustomerData ciw = new CustomerData();
				ciw._Id = _CustomerID;
				ciw._Load();
				ciw.ShowDialog();
			}
			// Reloads the customer after the dialog closes so an edited name shows at once; if the
			// lookup fails the previous _Customer is kept.
			Customers.CustomerClass cust;
			if (Customers.TryGetCustomer(_CustomerID, out cust))
			{
				_Customer = cust;
				Customer._Text = _Customer.Name;

			}

			SalesGrid._MoveTextBox(SalesGrid._SelectedRow, 0);
			SalesGrid.Focus();
		}
		/// <summary>
		/// Returns the window to a no-customer state: delivery charge falls back to the branch
		/// default, whose value is looked up in DeliveryCharges and stays 0 when that ID is
		/// missing.
		/// </summary>
		private void _ClearCustomer()
		{
			_Customer = null;
			_CustomerID = 0;
			_CustomerDiscount = 0;
			_Fees = 0;
			_CallcenterOfficerID = 0;
			_CallcenterTicketID = 0;
			_CallcenterOrderTotal = 0;

			_CustomerCollectFromBranch = null;
			_DeliveryChargeID = Settings.BranchCurrent.DefaultDeliveryChargeID;
			_DeliveryCharge = 0;
			var rows = Settings.DeliveryCharges.Select($"ID={_DeliveryChargeID}");
			if (rows.Length > 0)
				_DeliveryCharge = rows[0]["Value"].ToDouble();


			_Memo = "";
			Customer._Text = "";

			SalesGrid._MoveTextBox(SalesGrid._SelectedRow, 0);
			SalesGrid.Focus();


			rewardsCanPayAmount = 0;
			consumedVouchers.Clear();
			consumedSales.Clear();
			RewardsPayment._Text = "0";
			RewardsPayment.Visibility = Visibility.Collapsed;
			RewardsBalanceButton.Visibility = Visibility.Collapsed;
			VoucherPaymentButton.Visibility = Visibility.Collapsed;

			// Rows with a barcode get their Discount reset to 0, and every row loses its OfferID,
			// before offers are evaluated again.
			for (int r = 0; r < SalesGrid._Rows; r++)
			{
				if (SalesGrid._GetCellValue(r, "Barcode").Length > 0)
					SalesGrid._SetCellValue(r, "Discount", "0");

				SalesGrid._SetCellValue(r, "OfferID", "");
			}
			Offer.Tag = -1;
			Offer._Text = "";
			_OfferTotal = 0;
			_OfferDiscount = 0;
			lastRowWithOffer = -1;

			// CalculateOffers runs before Calculate(true), so the totals are computed after the
			// offers are re-evaluated on the cleared rows.
			CalculateOffers();
			Calculate(true);



			CustomerSelectedPanel.Visibility = Visibility.Collapsed;
			NoCustomerPanel.Visibility = Visibility.Visible;
		}

		private void ClearCustomer_Click(object sender, RoutedEventArgs e)
		{
			_ClearCustomer();
		}

		/// <summary>
		/// The find dialog is handed this window through _ref.
		/// </summary>
		private void FindCustomer_Click(object sender, RoutedEventArgs e)
		{
			SalesGrid.Focus();
			CustomerFindByTel ciw = new CustomerFindByTel();
			ciw._ref = this;
			ciw.ShowDialog();
		}

		/// <summary>
		/// The new-customer dialog gets this window through _ParentForNewCustomer.
		/// </summary>
		private void NewCustomer_Click(object sender, RoutedEventArgs e)
		{
			SalesGrid.Focus();
			CustomerData ciw = new CustomerData();
			ciw._ParentForNewCustomer = this;
			ciw.ShowDialog();
		}

		private void FindCreditCustomer_Click(object sender, RoutedEventArgs e)
		{
			SalesGrid.Focus();
			int selected;
			string selectedName;
			if (msg.Selector(Customers.CreditCustomersList, "CreditCustomers", out selected, out selectedName))
			{
				NoCustomerPanel.Visibility = Visibility.Collapsed;
				_ActivateCustomer(selected, CustomerType.Credit);
				// _ActivateCustomer may leave another customer active, so the type is set to
				// Credit only when the chosen ID was actually taken.
				if (_CustomerID == selected)
					_CustomerType = CustomerType.Credit;
			}
		}

		#region rewards
		/// <summary>
		/// Runs both queries in one batch. Ticket value is SubTotal-Discount-PaidByVouchers (0 when
		/// null); tickets qualify when unredeemed, at or above the purchase minimum or negative,
		/// and between RewardExpirationInMonthes months and RewardBlockDays days old. Vouchers must
		/// be unconsumed, active and not past RedeemBefore.
		/// </summary>
		private void RedeemableSales(out DataTable RedeemableSales, out DataTable Vouchers)
		{
			var redeemableSalesDt = new DataTable();
			var vouchersDt = new DataTable();

			var bs = new IdeaBulkSql();
			if (bs.OpenConnection())
			{
				bs.Get($"Select Id, Isnull(SubTotal-Discount-PaidByVouchers, 0) Total From PosTickets Where CustomerId={_CustomerID} And Redeemed=0 And (Total>={Settings.PurchaseMinimum} Or Total<0) And zTime Between DATEADD(month, {-1 * Settings.RewardExpirationInMonthes}, '<LocalTime>') And DATEADD(day, {-1 * Settings.RewardBlockDays}, '<LocalTime>') Order By ID ASC");
				bs.Get($"Select Id, Value Total From Vouchers Where CustomerId={_CustomerID} And Consumed=0 And RedeemBefore>=GetDate() And IsActive=1 Order By Id Asc");

				// Tables stay empty when the connection does not open or the batch result is not
				// successful; both come back ordered by Id, which sets the consumption order used
				// by VoucherPayment_Click.
				bs.Results += (s1, e1) =>
				{
					if (e1.Result.IsSuccessful)
					{
						redeemableSalesDt = e1.Result.Gets[0].Table;
						vouchersDt = e1.Result.Gets[1].Table;
					}
				};

				bs.Execute();
			}

			RedeemableSales = redeemableSalesDt;
			Vouchers = vouchersDt;
		}

		/// <summary>
		/// Loads balances in the background, then shows them on the UI thread. Example: ticket
		/// totals 250.7, rate 10, vouchers 20 show points 250 and currency 20 + floor(25.07) = 45.
		/// </summary>
		private void RewardsBalance_Click(object sender, RoutedEventArgs e)
		{
			SalesGrid.Focus();
			DataTable vouchersDt = null;
			DataTable salesTotalDt = null;

			msg.PleasewaitShow(
				n => RedeemableSales(out salesTotalDt, out vouchersDt),
				n => Engines.InvokeIfRequired(Dispatcher, () =>
					{
						var salesTotal = salesTotalDt.AsEnumerable().Sum(x => x.Field<double>("Total"));
						var vouchersTotal = vouchersDt.AsEnumerable().Sum(x => x.Field<double>("Total"));

						msg.MessageBox($"{"pointsAvailable".Translate()} = {Math.Floor(salesTotal)}" +
							(vouchersTotal > 0 ? $"\n{"unclaimedVouchers".Translate()} = {vouchersTotal}" : "") +
							$"\n{"currencyEquivalent".Translate()} = " +
							(vouchersTotal + Math.Floor(salesTotal * Settings.RewardRedemptionPercentRate / 100)), 120);

						SalesGrid.Focus();
					}
				),
				null);
		}

		/// <summary>
		/// Greedy fill up to the sale total: vouchers first by Id, then tickets at the redemption
		/// rate, each loop stopping at the first entry that would overshoot, so later smaller
		/// entries are not tried.
		/// </summary>
		private void VoucherPayment_Click(object sender, RoutedEventArgs e)
		{
			SalesGrid.Focus();

			rewardsCanPayAmount = 0;
			consumedSales.Clear();
			consumedVouchers.Clear();

			DataTable vouchersDt;
			DataTable salesTotalDt;

			var total = Total._Text.ToDouble();
			if (total == 0)
			{
				msg.MessageBox("No items added to sales");
				return;
			}

			RedeemableSales(out salesTotalDt, out vouchersDt);
			var salesPoints = salesTotalDt.AsEnumerable().Sum(x => x.Field<double>("Total"));
			var vouchersPoints = vouchersDt.AsEnumerable().Sum(x => x.Field<double>("Total"));

			if (salesPoints + vouchersPoints == 0)
			{
				msg.MessageBox("No rewards points found");
				return;
			}

			// Example: total 100, vouchers 30, 50, 40 take 30 and 50 (80) and stop at 40 because
			// 120 exceeds 100.
			foreach (DataRow voucher in vouchersDt.Rows)
			{
				if (total >= rewardsCanPayAmount + voucher["Total"].ToDouble())
				{
					rewardsCanPayAmount += voucher["Total"].ToDouble();
					consumedVouchers.Add(voucher["Id"].ToInt());
				}
				else
					break;
			}

			// Continuing: at rate 10 a ticket of 150 adds 15 (floor 95, fits); a next ticket of 80
			// would give floor 103, so the loop stops at 95.
			foreach (DataRow sale in salesTotalDt.Rows)
			{
				if (total >= Math.Floor(rewardsCanPayAmount + sale["Total"].ToDouble() * Settings.RewardRedemptionPercentRate / 100))
				{
					rewardsCanPayAmount += sale["Total"].ToDouble() * Settings.RewardRedemptionPercentRate / 100;
					consumedSales.Add(sale["Id"].ToInt());
				}
				else
					break;
			}

			// Nothing usable after flooring clears the selection and the rewards payment.
			if (Math.Floor(rewardsCanPayAmount) == 0)
			{
				msg.MessageBox("رصيد المكافآت لا يكفي او اجمالي هذه البيعة اقل من الرصيد المتاح");
				rewardsCanPayAmount = 0;
				consumedVouchers.Clear();
				consumedSales.Clear();
				RewardsPayment._Text = "0";
				return;
			}

			if (msg.Confirm($"سيتم استهلاك عدد {Math.Floor(rewardsCanPayAmount)} نقطة من نقاط المكافآت لسداد هذه البيعة", true))
			{
				SalesGrid.Focus();

				// Only the floored amount is applied and shown; the consumed Id lists still hold
				// every selected entry.
				rewardsCanPayAmount = Math.Floor(rewardsCanPayAmount);
				RewardsPayment._Text = rewardsCanPayAmount.ToString();
				Calculate(true);

			}
		}
		#endregion

		/// <summary>
		/// Choosing a table makes the sale dine-in and shows the table ID.
		/// </summary>
		public void _ActivateTable(string TableId)
		{
			_CustomerType = CustomerType.DineIn;
			TableID._Text = TableId;
		}

		private void SelectTableButton_Click(object sender, RoutedEventArgs e)
		{
			// The selector lists free tables only and reports back through _ref.
			TableSelect ts = new TableSelect(TableSelect.TablesSelectorEnum.free);
			ts._ref = this;
			ts.ShowDialog();
		}

		/// <summary>
		/// F2 and F3 raise the Click of the find-customer and new-customer buttons, so the
		/// shortcuts run the same handlers.
		/// </summary>
		private void IdeaMdiChild_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.F2:
					e.Handled = true;
					FindCustomer.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
					break;
				case Key.F3:
					e.Handled = true;
					NewCustomer.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
					break;
			}
		}
	}
}
