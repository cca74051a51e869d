/*
 * Builds the electronic receipt for the sale or return on screen and hashes it into its uuid.
 * geteReceiptJSON reads the SalesGrid rows, the chosen customer and the window's running totals
 * into receipt objects, then serializes them. It parses that JSON back and passes it to
 * SerializeToken, and hashes the flattened text with SHA-256. The hash is written into the header
 * and the receipt is serialized again, so uuid is empty when hashed and filled in the JSON handed
 * back. SalesGrid_OntextBoxMoving separately blocks editing of price cells for items whose price
 * may not change.
 */
using static Fly.Customers;
using Privemex.Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Printing;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

#pragma warning disable 1591

namespace Fly
{
    /// <summary>
    /// Interaction logic for Pos.xaml
    /// </summary>
    public partial class Pos : IdeaMdiChild, iAcceptCustomer, IPosWindow
    {

        /// <summary>
        /// Returns through out parameters. The receipt code serves as both receiptNumber and the
        /// buyer's paymentNumber, and signingDate is the one local time that both the code and the
        /// UTC dateTimeIssued come from.
        /// </summary>
        private void geteReceiptJSON(out string uuid, out string signedJson, out string receiptCode, out DateTime signingDate)
        {

            signingDate = DateTime.Now;
            // The code is the local time as twelve digits (yyMMddHHmmss), a hyphen and five random
            // characters in upper case.
            receiptCode = string.Format("{0:yyMMddHHmmss}-{1}", signingDate, Engines.GetRandomString(5).ToUpper());
            // dateTimeIssued is UTC to the second with a literal Z, while receiptCode keeps local
            // time.
            string DateTimeIssued = signingDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Sales give receipt type S; every other sales type is treated as a return, R, here
            // and in the branch below.
            var documentType = new ReceiptDocumentType { receiptType = _Type == SalesTypeEnum.Sales ? "S" : "R", typeVersion = "1.2" };
            // With no customer chosen, the buyer is a placeholder cash customer.
            var receiptBuyer = new ReceiptBuyer { type = "P", id = "", name = "Cash Customer", mobileNumber = "01200000000", paymentNumber = receiptCode };
            if (_Customer != null)
            {
                string ph = "01200000000";
                // Only the customer's first telephone is used; with none, the placeholder number
                // stays.
                if (_Customer.Telephones.Count > 0)
                {
                    ph = _Customer.Telephones[0].Tel;
                }
                receiptBuyer = new ReceiptBuyer { type = "P", id = "", name = _Customer.Name, mobileNumber = ph, paymentNumber = receiptCode };
            }
            var itemdata = new List<ReceiptItemData>();
            for (var i = 0; i < SalesGrid._Rows; i++)
            {
                // Rows whose Total cell is empty are not sale lines and are skipped.
                if (!string.IsNullOrEmpty(SalesGrid._GetCellValue(i, "Total")))
                {
                    ItemClass product;
                    // An item missing from the cache is reported on the UI thread and left out of
                    // the receipt. The receipt totals further down are taken from the window's
                    // fields, not summed from these lines.
                    if (!ItemsLoader.TryGetItem(SalesGrid._GetCellValue(i, "ItemID"), false, out product))
                    {
                        Engines.InvokeIfRequired(Dispatcher, () => msg.MessageBox(TranslateExtension.Translate("itemNotFound") + "\nID:" + SalesGrid._GetCellValue(i, "ItemID")), DispatcherPriority.Normal);
                        continue;
                    }
                    // With an ETaxItemCode, the code is EG-, the tax registration number, a hyphen
                    // and that code, typed EGS. Otherwise the first international barcode row for
                    // the item is used as GS1, and failing that the item's brick code, also GS1.
                    string itemCode = product.ETaxBrickCode;
                    string ItemType = "GS1";
                    if (!string.IsNullOrEmpty(product.ETaxItemCode))
                    {
                        itemCode = "EG-" + Settings.TaxRegistrationNumber + "-" + product.ETaxItemCode;
                        ItemType = "EGS";
                    }
                    if (string.IsNullOrEmpty(product.ETaxItemCode))
                    {
                        DataRow[] ibarcode = ItemsLoader.internationalBarcode.Select(string.Format("ItemID={0}", product.ID));
                        if (ibarcode.Length > 0)
                        {
                            itemCode = ibarcode[0]["Ref"].ToString();
                            ItemType = "GS1";
                        }
                    }

                    // An item with none of the three codes is reported and skipped.
                    if (string.IsNullOrEmpty(itemCode))
                    {
                        Engines.InvokeIfRequired(Dispatcher, () => msg.MessageBox("item: " + product.Name + " has no etax authority code"), DispatcherPriority.Normal);
                        continue;
                    }

                    List<ReceiptRTaxableItem> taxableItems = new List<ReceiptRTaxableItem>();
                    // Line tax is quantity × price × (100 − discount%) / 100 × VAT% / 100, rounded
                    // to five decimals by formatting and reparsing. Example: Packs 2, Units 3,
                    // Parts 6 give quantity 2.5; at price 10, discount 10 and VAT 14 the net is
                    // 22.5 and the tax 3.15.
                    taxableItems.Add(new ReceiptRTaxableItem { rate = SalesGrid._GetCellValue(i, "VatPercent").ToDouble(), taxType = "T1", subType = "V009", amount = ((SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble()) * SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * (100 - SalesGrid._GetCellValue(i, "Discount").ToDouble()) / 100 * SalesGrid._GetCellValue(i, "VatPercent").ToDouble() / 100).ToStringFormated("0.00000").ToDouble() });

                    // Quantity counts whole packs plus loose units as a fraction of a pack (Units
                    // / Parts).
                    double quant = SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble();
                    // The same worked line gives totalSale 25, commercial discount 2.5, netSale
                    // 22.5 and total 25.65 (net plus tax). itemDiscountData always carries one
                    // zero entry, and extraDiscount is always zero.
                    itemdata.Add(new ReceiptItemData
                    {
                        internalCode = SalesGrid._GetCellValue(i, "ItemID").ToString(),
                        itemCode = itemCode,
                        description = SalesGrid._GetCellValue(i, "ItemName").ToString(),
                        unitType = "CS",
                        itemType = ItemType,
                        quantity = quant.ToString("0.00000").ToDouble().ToIntegralDoubleIfNoFraction(),
                        itemDiscountData = new List<ReceiptItemDiscountData> { new ReceiptItemDiscountData { description = "null", amount = 0 } },
                        commercialDiscountData = new List<ReceiptCommercialDiscountData> { new ReceiptCommercialDiscountData { description = "discount", amount = (SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble()) * SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * SalesGrid._GetCellValue(i, "Discount").ToDouble() / 100 }, new ReceiptCommercialDiscountData { description = "extraDiscount", amount = 0 } },
                        unitPrice = SalesGrid._GetCellValue(i, "SalesPrice").ToDouble().ToStringFormated("0.00000").ToDouble(),
                        totalSale = ((SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble()) * SalesGrid._GetCellValue(i, "SalesPrice").ToDouble()).ToStringFormated("0.00000").ToDouble(),
                        taxableItems = taxableItems,
                        netSale = ((SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble()) * SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * (100 - SalesGrid._GetCellValue(i, "Discount").ToDouble()) / 100).ToStringFormated("0.00000").ToDouble(),
                        total = ((SalesGrid._GetCellValue(i, "Packs").ToDouble() + SalesGrid._GetCellValue(i, "Units").ToDouble() / SalesGrid._GetCellValue(i, "Parts").ToDouble()) * SalesGrid._GetCellValue(i, "SalesPrice").ToDouble() * (100 - SalesGrid._GetCellValue(i, "Discount").ToDouble()) / 100 + taxableItems[0].amount).ToStringFormated("0.00000").ToDouble(),
                        valueDifference = 0
                    });
                }
            }// end of For for itemData


            // These settings are used only when reading the serialized receipt back for hashing.
            // Floats are parsed as decimal, so numbers keep the digits Json.NET wrote instead of
            // being reformatted as double. Dates are not parsed, so dateTimeIssued stays a string
            // token.
            var serializerSettings = new JsonSerializerSettings
            {
                FloatFormatHandling = FloatFormatHandling.String,
                FloatParseHandling = FloatParseHandling.Decimal,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.None
            };

            if (_Type == SalesTypeEnum.Sales)
            {

                var headerNormal = new ReceiptHeader { currency = "EGP", dateTimeIssued = DateTimeIssued, receiptNumber = receiptCode, uuid = "", grossWeight = 0, netWeight = 0, exchangeRate = 0, previousUUID = "", orderdeliveryMode = "", sOrderNameCode = "" };

                var receiptNormal = new SalesReceipt
                {
                    header = headerNormal,
                    documentType = documentType,
                    seller = Settings.ReceiptSeller,
                    buyer = receiptBuyer,
                    itemData = itemdata,
                    paymentMethod = "C",
                    totalSales = (_SubTotal + _DiscountOnItems).ToStringFormated("0.00000").ToDouble(),
                    totalCommercialDiscount = _DiscountOnItems.ToStringFormated("0.00000").ToDouble(),
                    totalItemsDiscount = 0,
                    taxTotals = new List<ReceiptRTaxTotal>(1) { new ReceiptRTaxTotal { taxType = "T1", amount = _VatTotal.ToStringFormated("0.00000").ToDouble() } },
                    beneficiary = new ReceiptBeneficiary { rate = 1, amount = 1 },
                    contractor = new ReceiptContractor { name = "Test_1", rate = 1, amount = 1 },
                    extraReceiptDiscountData = new List<ReceiptExtraReceiptDiscountData> { new ReceiptExtraReceiptDiscountData { description = "TotalDiscount", amount = _DiscountOnTotal.ToStringFormated("0.00000").ToDouble() } },
                    netAmount = _SubTotal.ToStringFormated("0.00000").ToDouble(),
                    feesAmount = 0,
                    totalAmount = _Total.ToStringFormated("0.00000").ToDouble(),
                };
                // The hash is taken over the receipt while uuid is still empty. The object is then
                // serialized again with uuid set, so this first JSON only feeds the hash.
                signedJson = JsonConvert.SerializeObject(receiptNormal);
                JObject obj = JsonConvert.DeserializeObject<JObject>(signedJson, serializerSettings);
                string res = SerializeToken(obj);
                // GetSha256Hash runs over the flattened text from SerializeToken, not over the
                // JSON itself.
                uuid = Engines.GetSha256Hash(res);
                receiptNormal.header.uuid = uuid;
                signedJson = JsonConvert.SerializeObject(receiptNormal);
            }
            else
            {
                // The return header adds referenceUUID, set here to a fixed value.
                var headerReturned = new ReceiptHeaderReturns { currency = "EGP", dateTimeIssued = DateTimeIssued, receiptNumber = receiptCode, uuid = "", grossWeight = 0, netWeight = 0, exchangeRate = 0, previousUUID = "", referenceUUID = "628e41f2078ec450c168fcaff1a622b7c9b0339896b950b7c3ff46985e4f6fdc", orderdeliveryMode = "", sOrderNameCode = "" };

                var receiptReturned = new SalesReceipt
                {
                    header = headerReturned,
                    documentType = documentType,
                    seller = Settings.ReceiptSeller,
                    buyer = receiptBuyer,
                    itemData = itemdata,
                    paymentMethod = "C",
                    totalSales = (_SubTotal + _DiscountOnItems).ToStringFormated("0.00").ToDouble(), //taxjson
                    totalCommercialDiscount = _DiscountOnItems.ToStringFormated("0.00").ToDouble(),//taxjson
                    totalItemsDiscount = 0,
                    taxTotals = new List<ReceiptRTaxTotal>(1) { new ReceiptRTaxTotal { taxType = "T1", amount = VatTotalTextbox._Text.ToDouble().ToStringFormated("0.00").ToDouble() } },
                    beneficiary = new ReceiptBeneficiary { rate = 1, amount = 1 },
                    contractor = new ReceiptContractor { name = "Test_1", rate = 1, amount = 1 },
                    extraReceiptDiscountData = new List<ReceiptExtraReceiptDiscountData> { new ReceiptExtraReceiptDiscountData { description = "TotalDiscount", amount = _DiscountOnTotal.ToStringFormated("0.00").ToDouble() } },
                    netAmount = _SubTotal.ToStringFormated("0.00").ToDouble(),//taxjson
                    feesAmount = 0,
                    totalAmount = _Total.ToStringFormated("0.00").ToDouble()//taxjson
                };
                // Same hash-then-reserialize order as the sales branch.
                signedJson = JsonConvert.SerializeObject(receiptReturned);
                JObject objR = JsonConvert.DeserializeObject<JObject>(signedJson, serializerSettings);
                string resR = SerializeToken(objR);
                uuid = Engines.GetSha256Hash(resR);
                receiptReturned.header.uuid = uuid;
                signedJson = JsonConvert.SerializeObject(receiptReturned);

            }


        }

        /// <summary>
        /// Flattens a JSON token for hashing: each property becomes its upper-cased name in quotes
        /// followed by its value, with no separators. Example: {"a":1,"b":{"c":"x"},"d":[{"e":2}]}
        /// gives "A""1""B""C""x""D""D""E""2".
        /// </summary>
        private string SerializeToken(JToken request)
        {
            string serializedJson = "";
            // For the root, the result of this call is discarded; the root's properties are walked
            // by the Object branch below.
            if (request.Parent is null)
            {
                SerializeToken(request.First);
            }
            else if (request.Type == JTokenType.Property)
            {
                var objName = ((JProperty)request).Name.ToUpper();
                serializedJson += $"\"{objName}\"";

                foreach (var item in request)
                {
                    if (item.Type == JTokenType.Object)
                    {
                        serializedJson += SerializeToken(item);
                    }
                    // Numbers, booleans and dates are written as their text in quotes. A value of
                    // any other type, such as null, adds nothing after the name.
                    if (item.Type == JTokenType.Integer || item.Type == JTokenType.Float || item.Type == JTokenType.Boolean || item.Type == JTokenType.Date)
                    {
                        serializedJson += $"\"{item.Value<string>()}\"";
                    }
                    if (item.Type == JTokenType.String)
                    {
                        // Strings go through JsonConvert.ToString, which quotes and escapes them.
                        serializedJson += JsonConvert.ToString(item.Value<string>());
                    }
                    if (item.Type == JTokenType.Array)
                    {
                        // Each array element is preceded by the array property's name again. In
                        // "D""D""E""2" above, the first D is the property itself and the second
                        // precedes the element.
                        foreach (var jarr in item.Children())
                        {
                            serializedJson += $"\"{((JProperty)(request)).Name.ToUpper()}\"";
                            serializedJson += SerializeToken(jarr);
                        }
                    }

                }
            }


            // Objects, the root included, contribute their properties concatenated in document
            // order.
            if (request.Type == JTokenType.Object)
            {
                foreach (var childitem in request.Children())
                {
                    if (childitem.Type == JTokenType.Object || childitem.Type == JTokenType.Property)
                    {
                        serializedJson += SerializeToken(childitem);
                    }
                }
            }

            return serializedJson;
        }

        /// <summary>
        /// Cancels moving into the SalesPrice or SalesPriceWithVat cell unless the row's item has a
        /// variable sales price or the setting makes every price variable. A row whose item is not
        /// in the cache is cancelled too.
        /// </summary>
        private void SalesGrid_OntextBoxMoving(int rowID, int ColumnID, ref bool cancel)
        {
            if (SalesGrid.Columns[ColumnID] is IdeaTextColumn)
            {
                if ((SalesGrid.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "SalesPrice" || (SalesGrid.Columns[ColumnID] as IdeaTextColumn).columnIdentifier == "SalesPriceWithVat")
                {
                    ItemClass product;
                    if (!ItemsLoader.TryGetItem(SalesGrid._GetCellValue(rowID, "ItemID"), false, out product))
                    {
                        cancel = true;
                        return;
                    }
                    if (!product.VariableSalesPrice && !Settings.VariableSalespriceAllProducts)
                    {
                        cancel = true;
                    }
                }
            }
        }

        private class itemsForOffer
        {
            internal int itemsID;
            internal int supplierID;
            internal int categoryID;
            internal int departmentID;
            internal int row;
            internal double salesPrice;
        }

    }
}
#pragma warning restore 1591
