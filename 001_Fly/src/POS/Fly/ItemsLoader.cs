/*
 * Loads the point-of-sale catalogue, stock and settings tables from the database, or from local
 * cache files when every live attempt fails and a cache file exists, and turns the item table into
 * an in-memory dictionary keyed by item ID. LoadItemsAsync drives LoadItems, whose result handler
 * fills the public static DataTables and Settings; FillItems must then run to build items from
 * itemsLoaded. TryGetItem resolves a scanned code to one of those items by its format, checks
 * expiry and stock against the work table, and asks the user through dialogs when a choice or
 * confirmation is needed. GetExpiryDate supplies the expiry when the code carries none. All state
 * is static, so every caller sees the same loaded tables and items.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Fly
{
    public static class ItemsLoader
    {
        /// <summary>
        /// Shared message helper used for every message box, confirmation, input box and selector
        /// raised by the lookups below.
        /// </summary>
        static IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Recipe rows kept from the last successful live load; FillItems passes them to
        /// Recipes.Init. The cache fallback does not assign it, so after a cache-only start it
        /// stays null unless an earlier live load set it.
        /// </summary>
        public static DataTable recipesDT = null;

        /// <summary>
        /// Item catalogue keyed by item ID, built by FillItems. TryGetItem hands back these same
        /// instances and writes Packs, Units, ExpiryDate and batch fields onto them, so each lookup
        /// overwrites whatever the previous lookup left on that item.
        /// </summary>
        public static Dictionary<int, ItemClass> items;
        /// <summary>
        /// Raw tables from the last load. work is the stock table queried by item, expiry, store
        /// and quantity; internationalBarcode maps a Ref barcode string to an ItemID.
        /// </summary>
        public static DataTable itemsLoaded, internationalBarcode, work, suppliers, telephones,
             cardsLoader, customersWholeSales, Currencies, EmpData, Stores, SettingsDT, SettingsGlobal, BranchesLoader;
        /// <summary>
        /// Refilled on every load: the live path reads the Name column, the cache path reads the
        /// first column by position.
        /// </summary>
        public static List<string> DosingNames = new List<string>();
        /// <summary>
        /// Set true by the live load's success handler and by FillItems; TryGetItem refuses lookups
        /// until it is true and items is built.
        /// </summary>
        public static bool IsLoaded { get; set; }

        /// <summary>
        /// Returns false with Item null on any rejection or cancelled prompt, and true with Item
        /// pointing at the shared dictionary entry otherwise. Codes longer than 16 characters are
        /// read as GS1 data; shorter ones must be digits and are routed by length. StoreID 0 means
        /// Settings.DefaultStore wherever a store filter is used.
        /// </summary>
        public static bool TryGetItem(string Barcode, bool SelectExpiryDate, out ItemClass Item, bool AllowExpired = false, bool CheckStockAvailability = false, int StoreID = 0, bool GetBatchNumber = false, bool ShowBatchNumbers = false, bool WarnningOfExpired = false)
        {
            int itemID;
            // Null or empty input is rejected quietly, before any load attempt.
            if (string.IsNullOrEmpty(Barcode))
            {
                Item = null;
                return false;
            }
            // The only automatic recovery: on the first call made while items is not built,
            // FillItems runs and the lookup is retried once with the same arguments. FillItems
            // reads itemsLoaded, so this helps only once a load has filled that table.
            if (!IsLoaded || items == null)
            {
                if (!itemFilledRetied)
                {
                    // Set before the call so the recursive retry cannot loop; the flag is never
                    // reset, so later calls that find items missing go straight to the message.
                    itemFilledRetied = true;
                    FillItems();
                    return TryGetItem(Barcode, SelectExpiryDate, out Item, AllowExpired, CheckStockAvailability: CheckStockAvailability, StoreID: StoreID, GetBatchNumber: GetBatchNumber, ShowBatchNumbers: ShowBatchNumbers, WarnningOfExpired: WarnningOfExpired);
                }
                msg.MessageBox("Items was not loaded yet");
                Item = null;
                return false;
            }
            // The GS1 branch returns on its own and never reaches the batch-number block after the
            // switch, since its batch comes from the scanned data.
            if (Barcode.Length > 16)
            {
                // The parsed ean is the key into internationalBarcode; batch, serial and GTIN are
                // copied onto the item further down.
                Privemex.Framework.Gs1Parser.Gs1Type gs = Privemex.Framework.Gs1Parser.Parse(Barcode);
                // Ref is matched as a quoted string and only the first matching row's ItemID is
                // used when a barcode is listed more than once.
                DataRow[] searchResuts = internationalBarcode.Select("Ref='" + gs.ean + "'");
                if (searchResuts.Length == 0)
                {
                    msg.MessageBox("EAN/UPC barcode was not found", 10);
                    Item = null;
                    return false;
                }
                itemID = searchResuts[0].Field<int>("ItemID");
                if (!items.TryGetValue(itemID, out Item))
                {
                    msg.MessageBox("EAN/UPC barcode was not found caseB", 10);
                    Item = null;
                    return false;
                }
                // A scanned pack always starts as one pack and no loose units.
                Item.Packs = 1;
                Item.Units = 0;

                Item.BatchNumber = gs.batchOrLot;
                Item.SerialNumber = gs.serialNumber;
                Item.GTIN = gs.gtin;

                // Expiry handling runs only for expirable items whose GS1 data carried an expiry.
                if (Item.Expirable && gs.expiryDate != null)
                {
                    DateTime ExpireDate;
                    // Builds a date from the first four characters as year and the two characters
                    // at index 5 as month, with the day fixed to 28 so it matches the yyyy/MM/28
                    // form every stock expiry query in work uses.
                    bool ParseSuccess = DateTime.TryParse($@"{gs.expiryDate.Substring(0, 4)}/{gs.expiryDate.Substring(5, 2)}/28", out ExpireDate);
                    if (!ParseSuccess)
                    {
                        // Clearing the parsed expiry lets the SelectExpiryDate check further down
                        // fall back to GetExpiryDate.
                        gs.expiryDate = null;
                    }
                    if (ParseSuccess)
                    {
                        Item.ExpiryDate = ExpireDate;
                        // Expiry is compared by month, against IdeaSettings.LogicalTime rather
                        // than the wall clock: both dates move to the last day of their month, so
                        // an item expiring in the current logical month still passes and only an
                        // earlier month counts as expired. Example: logical month 4 and expiry
                        // month 4 give equal dates and pass; expiry month 3 is rejected unless
                        // AllowExpired.
                        DateTime expireDateTime = new DateTime(Item.ExpiryDate.Year, Item.ExpiryDate.Month, DateTime.DaysInMonth(Item.ExpiryDate.Year, Item.ExpiryDate.Month));
                        DateTime day = IdeaSettings.LogicalTime;
                        DateTime currentDate = new DateTime(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month));
                        if (!AllowExpired && expireDateTime < currentDate)
                        {
                            msg.MessageBox(TranslateExtension.Translate("expiredProduct"));
                            Item = null;
                            return false;
                        }
                        // This confirmation is asked whenever WarnningOfExpired is set, whatever
                        // the date; declining cancels the scan.
                        if (WarnningOfExpired && !msg.Confirm(TranslateExtension.Translate("expiredProduct") + "\n" + TranslateExtension.Translate("areYouSure")))
                        {
                            Item = null;
                            return false;
                        }


                    }

                    // Stock rows with exactly the scanned expiry. None found means this expiry is
                    // not in stock, and outside silent mode the cashier must confirm to go on.
                    var workResults = work.Select($@"Item_ID={itemID} AND ExpiryDate=#{ExpireDate:yyyy/MM/28}#").ToArray();
                    if (workResults.Length == 0 && !Settings.SilentPOS)
                    {
                        if (!msg.Confirm(TranslateExtension.Translate("expiryDateNotFound") + "\n" + TranslateExtension.Translate("continueConfirmation")))
                        {
                            Item = null;
                            return false;
                        }
                    }

                    // Stock rows of this item that expire after day 28 of the current logical
                    // month and still hold a positive quantity, counted as packs plus units
                    // divided by the item's Parts, earliest expiry first.
                    var workResultsForExpiry = work.Select($@"Item_ID={itemID} AND ExpiryDate>'{IdeaSettings.LogicalTime.ToString("yyyy/MM/28")}' AND Packs+Units/{ Item.Parts}>0").OrderBy(p => p["ExpiryDate"]).ToArray();
                    // With CheckStockAvailability, a non-service item with no such row needs a
                    // confirmation; service items skip this check.
                    if (CheckStockAvailability && !Item.ServiceItem && workResultsForExpiry.Length == 0 && !msg.Confirm(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("continueConfirmation")))
                    {
                        Item = null;
                        return false;
                    }

                    // When the scanned expiry is in stock but another stocked row is earlier,
                    // PosExpiryLogicWindow shows the scanned date against the stocked rows; a
                    // false result from its dialog cancels the scan. Silent mode skips the dialog.
                    if (workResults.Length != 0 && workResultsForExpiry.Length != 0 && !Settings.SilentPOS)
                    {
                        DataRow expiry = workResultsForExpiry[0];
                        // The row's text is parsed back to a full date, so any expiry other than
                        // the earliest one in stock counts as different.
                        if (Item.ExpiryDate.CompareTo(DateTime.Parse(expiry["ExpiryDate"].ToString())) != 0)
                        {
                            if (!new PosExpiryLogicWindow { _scannedExpiry = Item.ExpiryDate, _workEntries = workResultsForExpiry }._ShowDialog())
                            {
                                Item = null;
                                return false;
                            }
                        }
                    }
                }
                // GS1 data without an expiry, or with one that failed to parse, lets the user pick
                // one through GetExpiryDate when SelectExpiryDate is set.
                if (SelectExpiryDate && Item.Expirable && gs.expiryDate == null && !GetExpiryDate(Item, AllowExpired, StoreID, ShowBatchNumbers))
                {
                    Item = null;
                    return false;
                }
                return true;
            }
            else
            {
                // Codes of 16 characters or fewer must be digits only; anything else is rejected
                // without a message.
                System.Text.RegularExpressions.Regex isNumeric = new System.Text.RegularExpressions.Regex("^[0-9]+$");
                if (!isNumeric.IsMatch(Barcode))
                {
                    Item = null;
                    return false;
                }
                // Short codes become six digits led by 1: "42" gives "1" + "00042" = "100042",
                // which the length-6 case reads as item ID 42.
                if (Barcode.Length < 6)
                {
                    Barcode = "1" + double.Parse(Barcode).ToString("00000");
                }
                // Lengths 7 to 9, 11 to 14 and 16 are international codes unless a 13-digit code
                // starts with the scale prefix; 10 is an internal code with expiry; 6 is an
                // internal item code; any other length, such as 15, is refused.
                switch (Barcode.Length)
                {

                    case 7:
                    case 8:
                    case 9:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 16:
                        // Scale label: after the prefix, the digits up to index 6 are the item ID,
                        // indices 7-8 the packs and 9-11 the units; the last digit is not read.
                        // With prefix setting "21", "2100042031500" gives item 42, 3 packs and 150
                        // units.
                        string scaleDigits = Settings.ScaleIdentificationDigits;
                        if (Barcode.Length == 13 && Barcode.Substring(0, scaleDigits.Length).CompareTo(scaleDigits) == 0)
                        {
                            itemID = int.Parse(Barcode.Substring(scaleDigits.Length, 7 - scaleDigits.Length));
                            if (items.TryGetValue(itemID, out Item))
                            {
                                // Quantities come from the label, where every other branch resets
                                // to one pack and no units.
                                Item.Packs = int.Parse(Barcode.Substring(7, 2));
                                Item.Units = int.Parse(Barcode.Substring(9, 3));
                                if (SelectExpiryDate && Item.Expirable && !GetExpiryDate(Item, AllowExpired, StoreID, ShowBatchNumbers))
                                {
                                    Item = null;
                                    return false;
                                }
                            }
                            else
                            {
                                msg.MessageBox(string.Format("Item ID:{0} was not found", itemID));
                                Item = null;
                                return false;
                            }
                        }
                        else
                        {
                            // Looked up as an international barcode in the Ref column; a row whose
                            // ItemID is missing from items gets its own message.
                            DataRow[] searchResuts = internationalBarcode.Select("Ref='" + Barcode + "'");
                            if (searchResuts.Length == 0)
                            {
                                msg.MessageBox("International barcode was not found", 10);
                                Item = null;
                                return false;
                            }
                            itemID = searchResuts[0].Field<int>("ItemID");
                            if (!items.TryGetValue(itemID, out Item))
                            {
                                msg.MessageBox("International barcode was not found in any product", 10);
                                Item = null;
                                return false;
                            }
                            Item.Packs = 1;
                            Item.Units = 0;
                            // Clearing BatchNumber lets the block after the switch look one up
                            // when GetBatchNumber is set.
                            Item.BatchNumber = null;

                            // This stock check counts any row of the item with a positive
                            // quantity, whatever its expiry or store.
                            if (CheckStockAvailability && work.Select($@"Item_ID={itemID} AND Packs+Units/{Item.Parts}>0").Length == 0 && !msg.Confirm(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("continueConfirmation")))
                            {
                                Item = null;
                                return false;
                            }
                            if (SelectExpiryDate && Item.Expirable && !GetExpiryDate(Item, AllowExpired, StoreID, ShowBatchNumbers))
                            {
                                Item = null;
                                return false;
                            }
                        }
                        break;
                    // Ten-digit internal code with expiry, day always 28. A leading 0 puts the
                    // item ID at indices 2-6, the month at 7 and a two-digit year at 8-9:
                    // "0012345625" gives item 12345, month 6, year 2000+25. Otherwise the item ID
                    // is at 1-5 and the month at 6-7: "1234560725" gives item 23456, month 7, year
                    // 2000+25. A month outside 1-12 makes the DateTime constructor throw.
                    case 10:/*form:0 itemID : 5 dateformate: 2 year:2 //ItemID<10000*/
                        itemID = int.Parse(Barcode.Substring(1, 5));
                        DateTime ExpiryDate;
                        if (Barcode.StartsWith("0"))
                        {
                            /*format:2 ,ItemID:5, Month:1, year :2 */
                            ExpiryDate = new DateTime(2000 + int.Parse(Barcode.Substring(8, 2)), int.Parse(Barcode.Substring(7, 1)), 28);
                            itemID = int.Parse(Barcode.Substring(2, 5));
                        }
                        else
                        {
                            //ItemID<100000
                            ExpiryDate = new DateTime(2000 + int.Parse(Barcode.Substring(8, 2)), int.Parse(Barcode.Substring(6, 2)), 28);
                        }

                        if (!items.TryGetValue(itemID, out Item))
                        {
                            msg.MessageBox(string.Format("Item ID:{0} was not found", itemID));
                            Item = null;
                            return false;
                        }
                        Item.Packs = 1;
                        Item.Units = 0;
                        Item.BatchNumber = null;


                        // Same month-level expiry, confirmation and stock logic as the GS1 branch,
                        // using the date read from the code. A non-expirable item skips all of it
                        // and keeps whatever ExpiryDate the shared instance already held.
                        if (Item.Expirable)
                        {
                            DateTime expireDateTime = new DateTime(ExpiryDate.Year, ExpiryDate.Month, DateTime.DaysInMonth(ExpiryDate.Year, ExpiryDate.Month));
                            DateTime day = IdeaSettings.LogicalTime;
                            DateTime currentDate = new DateTime(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month));
                            if (!AllowExpired && expireDateTime < currentDate)
                            {
                                msg.MessageBox(TranslateExtension.Translate("expiredProduct"));
                                Item = null;
                                return false;
                            }
                            if (WarnningOfExpired && !msg.Confirm(TranslateExtension.Translate("expiredProduct") + "\n" + TranslateExtension.Translate("areYouSure")))
                            {
                                Item = null;
                                return false;
                            }
                            // The expiry is written to the item only after both expiry checks have
                            // passed.
                            Item.ExpiryDate = ExpiryDate;

                            // Exact-expiry stock rows; outside silent mode an expiry with no stock
                            // row needs a confirmation to continue.
                            var workResults = work.Select($@"Item_ID={itemID} AND ExpiryDate=#{ExpiryDate:yyyy/MM/28}#").ToArray();
                            if (workResults.Length == 0 && !Settings.SilentPOS)
                            {
                                if (!msg.Confirm(TranslateExtension.Translate("expiryDateNotFound") + "\n" + TranslateExtension.Translate("continueConfirmation")))
                                {
                                    Item = null;
                                    return false;
                                }
                            }

                            // Stocked rows expiring after day 28 of the current logical month with
                            // positive quantity, earliest first, as in the GS1 branch.
                            var workResultsForExpiry = work.Select($@"Item_ID={itemID} AND ExpiryDate>'{IdeaSettings.LogicalTime.ToString("yyyy/MM/28")}' AND Packs+Units/{ Item.Parts}>0").OrderBy(p => p["ExpiryDate"]).ToArray();
                            if (CheckStockAvailability && !Item.ServiceItem && workResultsForExpiry.Length == 0 && !msg.Confirm(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("continueConfirmation")))
                            {
                                Item = null;
                                return false;
                            }

                            // Offers the expiry choice dialog only when the scanned expiry is
                            // stocked but not the earliest stocked one.
                            if (workResults.Length != 0 && workResultsForExpiry.Length != 0 && !Settings.SilentPOS)
                            {
                                DataRow row = workResultsForExpiry[0];
                                if (ExpiryDate.CompareTo(DateTime.Parse(row["ExpiryDate"].ToString())) != 0)
                                {
                                    if (!new PosExpiryLogicWindow { _scannedExpiry = ExpiryDate, _workEntries = workResultsForExpiry }._ShowDialog())
                                    {
                                        Item = null;
                                        return false;
                                    }

                                }

                            }
                        }
                        break;
                    // Six-digit internal code: the first digit is skipped and the next five are
                    // the item ID. An unknown ID returns false without any message.
                    case 6:
                        itemID = int.Parse(Barcode.Substring(1, 5));
                        if (!items.TryGetValue(itemID, out Item))
                        {
                            Item = null;
                            return false;
                        }
                        Item.Packs = 1;
                        Item.Units = 0;
                        Item.BatchNumber = null;
                        // With CheckStockAvailability, a non-service item with no stock row of
                        // positive quantity in any store needs a confirmation.
                        if (CheckStockAvailability && !Item.ServiceItem && work.Select($@"Item_ID={itemID} AND Packs+Units/{ Item.Parts}>0").Length == 0 && !msg.Confirm(TranslateExtension.Translate("notEnoughStock") + "\n" + TranslateExtension.Translate("continueConfirmation")))
                        {
                            Item = null;
                            return false;
                        }
                        if (SelectExpiryDate && Item.Expirable && !GetExpiryDate(Item, AllowExpired, StoreID, ShowBatchNumbers))
                        {
                            Item = null;
                            return false;
                        }
                        break;
                    default:
                        msg.MessageBox("Bad or malformed code");
                        Item = null;
                        return false;
                }

                // After a non-GS1 match, an expirable item still without a batch gets one from the
                // first stock row of its expiry in the chosen store that holds any quantity.
                if (Item.Expirable & GetBatchNumber && Item.BatchNumber == null)
                {
                    DataRow row = work.Select($@"Item_Id={Item.ID} AND Not (Packs=0 and Units=0) AND ExpiryDate=#{Item.ExpiryDate:yyyy/MM/28}# And StoreID={(StoreID == 0 ? Settings.DefaultStore : StoreID)}").FirstOrDefault();
                    if (row != null)
                    {
                        var fieldValue = row["BatchNumbers"].ToString();
                        if (fieldValue.Length > 0)
                        {
                            // BatchNumbers holds several batches joined by ":-:", empty pieces
                            // dropped. One batch is taken directly; several are offered in a
                            // selector and the chosen index is used. Cancelling the selector
                            // leaves BatchNumber null, yet the lookup still succeeds.
                            string[] batchNumbers = fieldValue.Split(new string[] { ":-:" }, StringSplitOptions.RemoveEmptyEntries);
                            int number;
                            if (batchNumbers.Length == 1)
                            {
                                Item.BatchNumber = batchNumbers[0];
                            }
                            else if (batchNumbers.Length > 1 && msg.Selector(batchNumbers.ToList(), "batchNumber", out number))
                            {
                                Item.BatchNumber = batchNumbers[number];
                            }
                        }
                    }

                }

                return true;
            }
        }

        /// <summary>
        /// Lets the user choose an expiry for Item, returning false when none is chosen or the
        /// choice is expired and not allowed. With no stock rows at all, or none for this item in
        /// the store with a non-null expiry and any quantity, it asks for typed text; otherwise it
        /// shows ExpiriesSelect over the matching rows, earliest first.
        /// </summary>
        private static bool GetExpiryDate(ItemClass Item, bool AllowExpired = false, int StoreID = 0, bool ShowBatchNumbers = false)
        {
            // Year 1 marks no choice: the dialog receives Item and is expected to set its
            // ExpiryDate, and a year still equal to 1 afterwards is read as cancelled.
            Item.ExpiryDate = new DateTime(1, 1, 1);
            if (work.Rows.Count == 0)
            {
                string expiry = msg.InputBox("Please supply a valid expiry date");
                // Only a seven-character answer is parsed; any other length, including an empty
                // reply, returns false.
                if (expiry.Length != 7)
                {
                    return false;
                }
                DateTime expiryDate;
                // A parsed date is still refused when its month is before the current logical
                // month and AllowExpired is false.
                if (DateTime.TryParse(expiry, out expiryDate))
                {
                    DateTime expireDateTime = new DateTime(expiryDate.Year, expiryDate.Month, DateTime.DaysInMonth(expiryDate.Year, expiryDate.Month));
                    DateTime day = IdeaSettings.LogicalTime;
                    DateTime currentDate = new DateTime(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month));
                    if (!AllowExpired && expireDateTime < currentDate)
                    {
                        msg.MessageBox(TranslateExtension.Translate("expiredProduct"));
                        return false;
                    }
                    Item.ExpiryDate = expiryDate;
                    return true;
                }

                return false;
            }
            // StoreID 0 falls back to Settings.DefaultStore; rows with both Packs and Units at
            // zero are left out.
            var results = work.Select($@"Item_Id={Item.ID} AND Not (Packs=0 and Units=0) AND ExpiryDate Is Not Null And StoreID={(StoreID == 0 ? Settings.DefaultStore : StoreID)}").OrderBy(p => p["ExpiryDate"]).ToArray();
            if (results.Length == 0)
            {
                // Same typed-entry path as above, for the case where the stock table has rows but
                // none fit this item and store.
                string expiry = msg.InputBox("Please supply a valid expiry date");
                if (expiry.Length != 7)
                {
                    return false;
                }
                DateTime expiryDate;
                if (DateTime.TryParse(expiry, out expiryDate))
                {
                    DateTime expireDateTime = new DateTime(expiryDate.Year, expiryDate.Month, DateTime.DaysInMonth(expiryDate.Year, expiryDate.Month));
                    DateTime day = IdeaSettings.LogicalTime;
                    DateTime currentDate = new DateTime(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month));
                    if (!AllowExpired && expireDateTime < currentDate)
                    {
                        msg.MessageBox(TranslateExtension.Translate("expiredProduct"));
                        return false;
                    }
                    Item.ExpiryDate = expiryDate;
                    return true;
                }

                return false;
            }

            // CopyToDataTable throws on an empty sequence, which the check above rules out.
            DataTable dt = results.CopyToDataTable();
            var win = new ExpiriesSelect();
            win._AllowExpired = AllowExpired;

            win.ExpiriesGrid._AddColumn("expiryDate", "ExpiryDate", 90, ColumnDataTypesEnum.simpleDate, TextAlignment.Left, true, false);
            win.ExpiriesGrid._AddColumn("packs", "Packs", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center);
            win.ExpiriesGrid._AddColumn("units", "Units", 50, ColumnDataTypesEnum.intNumber, TextAlignment.Center);


            if (ShowBatchNumbers)
            {
                // The window grows by the width of the added 400-wide batch column.
                win.Width += 400;
                win.ExpiriesGrid._AddColumn("batchNumbers", "BatchNumbers", 400, ColumnDataTypesEnum.String, TextAlignment.Left, true, false);
            }
            win.ExpiriesGrid._DataSource = dt;
            if (ShowBatchNumbers)
            {
                // Batches are stored joined by ":-:"; in the grid only they are shown joined by "
                // || ".
                for (int i = 0; i < win.ExpiriesGrid._Rows; i++)
                {
                    win.ExpiriesGrid._SetCellValue(i, "BatchNumbers", win.ExpiriesGrid._GetCellValue(i, "BatchNumbers").Replace(":-:", " || "));
                }
            }
            // Preselects the first row, which is the earliest expiry.
            win.ExpiriesGrid._SelectedRow = 0;
            win.ReturnItem = Item;
            win.Owner = Application.Current.MainWindow;
            // The outcome is read from Item.ExpiryDate rather than from the value ShowDialog
            // returns.
            win.ShowDialog();
            if (Item.ExpiryDate.Year == 1)
            {
                return false;
            }

            // The chosen date is checked again at month level, since the listed rows are not
            // filtered by date and can include expired stock.
            DateTime expireDate = new DateTime(Item.ExpiryDate.Year, Item.ExpiryDate.Month, DateTime.DaysInMonth(Item.ExpiryDate.Year, Item.ExpiryDate.Month));
            DateTime date = IdeaSettings.LogicalTime;
            DateTime currentDateTime = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
            if (!AllowExpired && expireDate < currentDateTime)
            {
                msg.MessageBox(TranslateExtension.Translate("expiredProduct"));
                return false;
            }
            return true;





        }

        /// <summary>
        /// Rebuilds items from every row of itemsLoaded, replacing the whole dictionary, then sets
        /// IsLoaded and initialises recipes when recipe rows are held. ToDictionary throws on a
        /// repeated ID and Field&lt;T&gt; throws when a non-nullable column holds DBNull, so one
        /// such row stops the build and the previous dictionary stays in place.
        /// </summary>
        public static void FillItems()
        {



            items = itemsLoaded.AsEnumerable().Select(i =>
            {
                int id = i.Field<int>("ID");
                // AverageCost falls back to 80% of SalesPrice when null or NaN: SalesPrice 50
                // gives 40. A CostPrice of 0 is stored as null and a null IsVatEnabled as false.
                // Every item starts as one pack, no units and zero Tax.
                ItemClass item = new ItemClass
                {
                    ID = i.Field<int>("ID"),
                    Name = i.Field<string>("Name"),
                    SalesPrice = i.Field<double>("SalesPrice"),
                    ChainSalesPrice = i.Field<double>("ChainSalesPrice"),
                    Packs = 1,
                    Units = 0,
                    AverageCost = (i.Field<double?>("AverageCost").HasValue && !double.IsNaN(i.Field<double>("AverageCost"))) ? i.Field<double>("AverageCost") : i.Field<double>("SalesPrice") * .8,
                    VariableSalesPrice = i.Field<bool>("VariableSalesPrice"),
                    Parts = i.Field<int>("Parts"),
                    Expirable = i.Field<bool>("Expirable"),
                    BarcodePrint = i.Field<bool>("Barcode"),
                    IsVatEnabled = i.Field<bool?>("IsVatEnabled") != null ? i.Field<bool>("IsVatEnabled") : false,
                    ContainerItem = i.Field<bool>("ContainerItem"),
                    ContentItem = i.Field<bool>("ContentItem"),
                    CostPrice = i.Field<double?>("CostPrice") == null ? null : i.Field<double?>("CostPrice") == 0 ? null : i.Field<double?>("CostPrice"),
                    Discount1 = i.Field<double?>("Discount1"),
                    Discount2 = i.Field<double?>("Discount2"),
                    ExtraDiscount = i.Field<double>("ExtraDiscount"),
                    CategoryID = i.Field<int>("form_id"),
                    CategoryName = i.Field<string>("CategoryName"),
                    LastVendor = i.Field<int?>("LastVendor"),
                    ServiceItem = i.Field<bool>("ServiceItem"),
                    ShowInStock = i.Field<bool>("ShowInStock"),
                    Tax = 0,
                    TradeDiscount = i.Field<double>("trade_discount"),
                    SupplierID = i.Field<int>("vendor_id"),
                    SupplierName = i.Field<string>("VendorName"),
                    xMemo = i.Field<string>("xMemo"),
                    HasSerialNumber = i.Field<bool>("HasSerialNumber"),
                    HasGuarantyInfo = i.Field<bool>("HasGuarantyInfo"),
                    GuarantyInfo = i.Field<string>("GuarantyInfo"),
                    Archived = i.Field<bool?>("Archived"),
                    ProfitMethod = i.Field<int>("ProfitMethod"),
                    ProfitValue = i.Field<double?>("ProfitMethodValue"),
                    LastPurchaseCost = i.Field<double?>("LastPurchaseCost"),
                    DepartmentID = i.Field<int>("MainCategoryID"),
                    DepartmentName = i.Field<string>("MainCategoryName"),
                    Description = i.Field<string>("DESCRIPTION"),
                    IsMedicine = i.Field<bool?>("IsMedicine"),
                    DisableSalesReturns = i.Field<bool>("DisableSalesReturns"),
                    IsImported = i.Field<bool?>("IsImported"),
                    IsActive = i.Field<bool?>("IsActive"),
                    ETaxBrickCode = i.Field<string>("ETaxBrickCode"),
                    ETaxItemCode = i.Field<string>("ETAXCode"),
                    FreezeSelling = i.Field<bool>("FreezedItem"),
                    ReceiptAlternativeName = i.Field<string>("ReceiptAlternativeName"),
                    MaximumAllowedDiscount = i.Field<double?>("MaximumAllowedDiscount")
                };
                // The anonymous pair carries the ID out as the ToDictionary key.
                return new { id, item };
            }).ToDictionary(
                k => k.id,
                v => v.item
                );

            // Setting IsLoaded here too means a cache-only start also enables TryGetItem.
            IsLoaded = true;
            if (recipesDT != null)
            {
                Recipes.Init(recipesDT);
            }
        }

        /// <summary>
        /// Rebuilds three lookup tables in Settings from delimited text in one settings row and
        /// copies API and sales-return fields. Each list holds records split by ":~:", empty
        /// records dropped, and each record's fields split by ":-:" with the ID first. The tables
        /// are created on first use and cleared on every call, so a reload replaces their rows.
        /// </summary>
        public static void LoadSettingsGlobal(DataRow FirstSettingsRow)
        {
            if (Settings.DeliveryCharges == null)
            {
                Settings.DeliveryCharges = new DataTable();
                Settings.DeliveryCharges.Columns.Add("name", typeof(string));
                Settings.DeliveryCharges.Columns.Add("value", typeof(double));
                Settings.DeliveryCharges.Columns.Add("id", typeof(int));

            }
            Settings.DeliveryCharges.Rows.Clear();
            // Delivery charge records are id, name, value: "1:-:Near:-:10:~:2:-:Far:-:25" adds two
            // rows with IDs 1 and 2 and values 10 and 25. A record with fewer than three fields
            // throws IndexOutOfRangeException.
            string[] deliveryChargeValues = FirstSettingsRow["DeliveryCharges"].ToString().Split(new string[] { ":~:" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in deliveryChargeValues)
            {
                // StringSplitOptions.None keeps empty fields, so field positions stay fixed even
                // when a name is blank.
                string[] itemDetails = item.Split(new[] { ":-:" }, StringSplitOptions.None);
                DataRow row = Settings.DeliveryCharges.NewRow();
                row["name"] = itemDetails[1];
                row["value"] = Extensions.ToDouble(itemDetails[2]);
                row["id"] = Extensions.ToInt(itemDetails[0]);
                Settings.DeliveryCharges.Rows.Add(row);
            }

            if (Settings.SalesChannels == null)
            {
                Settings.SalesChannels = new DataTable();
                Settings.SalesChannels.Columns.Add("name", typeof(string));
                Settings.SalesChannels.Columns.Add("id", typeof(int));
            }
            Settings.SalesChannels.Rows.Clear();
            // Sales channel records are id then name; any further fields are ignored.
            string[] salesChannelsValues = FirstSettingsRow["SalesChannels"].ToString().Split(new string[] { ":~:" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in salesChannelsValues)
            {
                string[] itemDetails = item.Split(new[] { ":-:" }, StringSplitOptions.None);
                DataRow row = Settings.SalesChannels.NewRow();
                row["name"] = itemDetails[1];
                row["id"] = Extensions.ToInt(itemDetails[0]);
                Settings.SalesChannels.Rows.Add(row);
            }

            Settings.RoboostAPIKey = FirstSettingsRow["RoboostAPIKey"].ToString();
            // Both fields start from the same column; the base form then drops what follows
            // ".app/" made of word characters and slashes, so a value ending in ".app/api/v1" ends
            // in ".app".
            Settings.RoboostAPIURL = Settings.RoboostBaseURL = FirstSettingsRow["RoboostAPIURL"].ToString();
            Settings.RoboostBaseURL = Engines.RegexReplace(Settings.RoboostBaseURL, @".app/[\w/]*", ".app");

            Settings.AcceptSalesReturnDuration = Extensions.ToInt(FirstSettingsRow["AcceptSalesReturnDuration"]);
            if (Settings.SalesReturnsReasons == null)
            {
                Settings.SalesReturnsReasons = new DataTable();
                Settings.SalesReturnsReasons.Columns.Add("name", typeof(string));
                Settings.SalesReturnsReasons.Columns.Add("id", typeof(int));
            }
            Settings.SalesReturnsReasons.Rows.Clear();
            // Return reasons use the same id-then-name record form as sales channels.
            string[] salesReturnsReasonsValues = FirstSettingsRow["SalesReturnsReasons"].ToString().Split(new string[] { ":~:" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in salesReturnsReasonsValues)
            {
                string[] itemDetails = item.Split(new[] { ":-:" }, StringSplitOptions.None);
                DataRow row = Settings.SalesReturnsReasons.NewRow();
                row["name"] = itemDetails[1];
                row["id"] = Extensions.ToInt(itemDetails[0]);
                Settings.SalesReturnsReasons.Rows.Add(row);
            }

        }
        /// <summary>
        /// Copies one settings row into static Settings fields: text columns through ToString,
        /// numbers and flags through the Extensions converters. Every column named here must exist
        /// in the row, since indexing a DataRow by an unknown column name throws.
        /// </summary>
        public static void LoadSettings(DataRow FirstSettingsRow)
        {
            Settings.FirmName = FirstSettingsRow["FirmName"].ToString();

            Settings.TaxRegistrationNumber = FirstSettingsRow["TaxRegistrationNumber"].ToString();
            Settings.TaxActivityCode = FirstSettingsRow["TaxActivityCode"].ToString();

            Settings.FirmTel = FirstSettingsRow["FirmTel"].ToString();
            Settings.TimeZone = FirstSettingsRow["TimeZone"].ToString();
            Settings.Country = FirstSettingsRow["Country"].ToString();

            Settings.MainCurrencyID = Extensions.ToInt(FirstSettingsRow["MainCurrencyID"].ToString());
            Settings.OpenHour = Extensions.ToInt(FirstSettingsRow["OpenHour"].ToString());
            Settings.CloseHour = Extensions.ToInt(FirstSettingsRow["CloseHour"].ToString());
            Settings.MaximumDiscount = Extensions.ToDouble(FirstSettingsRow["MaximumDiscount"].ToString());
            Settings.CanSellBelowCost = Extensions.ToBool(FirstSettingsRow["CanSellBelowCost"].ToString());
            Settings.VariableSalespriceAllProducts = Extensions.ToBool(FirstSettingsRow["VariableSalespriceAllProducts"].ToString());
            Settings.AllowedCashDiscount = Extensions.ToDouble(FirstSettingsRow["AllowedCashDiscount"].ToString());
            Settings.AllowedCreditDiscount = Extensions.ToDouble(FirstSettingsRow["AllowedCreditDiscount"].ToString());
            Settings.AllowedDeliveryDiscount = Extensions.ToDouble(FirstSettingsRow["AllowedDeliveryDiscount"].ToString());
            Settings.SalesTotalRounding = Extensions.ToDouble(FirstSettingsRow["SalesTotalRounding"].ToString());
            Settings.DeliveryChargeEnableVat = Extensions.ToBool(FirstSettingsRow["DeliveryChargeEnableVat"]);

            Settings.WholesalesAverageCostPlusProfitPercent = Extensions.ToDouble(FirstSettingsRow["WholesalesAverageCostPlusProfitPercent"]);

            Settings.EnableRewardTracking = Extensions.ToBool(FirstSettingsRow["EnableRewardTracking"]);
            Settings.RewardRedemptionPercentRate = Extensions.ToDouble(FirstSettingsRow["RewardRedemptionPercentRate"]);
            Settings.RewardExpirationInMonthes = Extensions.ToInt(FirstSettingsRow["RewardExpirationInMonthes"]);
            Settings.PurchaseMinimum = Extensions.ToDouble(FirstSettingsRow["PurchaseMinimum"]);
            Settings.RewardBlockDays = Extensions.ToInt(FirstSettingsRow["RewardBlockDays"]);
            Settings.RewardsEnableForNewCustomers = Extensions.ToBool(FirstSettingsRow["RewardsEnableForNewCustomers"]);
            Settings.ShiftCloseShowDifference = Extensions.ToBool(FirstSettingsRow["ShiftCloseShowDifference"]);
            Settings.ShiftClosePrintReport = Extensions.ToBool(FirstSettingsRow["ShiftClosePrintReport"]);

            Settings.RSDGlnID = FirstSettingsRow["GlnID"].ToString();
            Settings.RSDLogin = FirstSettingsRow["GlnLogin"].ToString();
            Settings.RSDPassword = FirstSettingsRow["GlnPassword"].ToString();
            Settings.RSDIsEnabled = Extensions.ToBool(FirstSettingsRow["RSDIsEnabled"]);
            Settings.SeparateCashier = Extensions.ToBool(FirstSettingsRow["SeparateCashier"]);
            Settings.UsePinNumber = Extensions.ToBool(FirstSettingsRow["UsePinNumberInSales"]);
            Settings.StoreTransferOnTwoSteps = Extensions.ToBool(FirstSettingsRow["StoreTransferOnTwoSteps"]);
            Settings.BatchNumberEnabled = Extensions.ToBool(FirstSettingsRow["BatchNumberEnabled"]);

            Settings.ClientID = FirstSettingsRow["ClientID"].ToString();
            Settings.ClientSecret1 = FirstSettingsRow["ClientSecret1"].ToString();
            Settings.ClientSecret2 = FirstSettingsRow["ClientSecret2"].ToString();
            Settings.TokenPin = FirstSettingsRow["TokenPin"].ToString();
            Settings.TokenType = FirstSettingsRow["TokenType"].ToString();
            Settings.TokenSubType = Extensions.ToInt(FirstSettingsRow["TokenSubType"]);
            Settings.DocumentVersion = FirstSettingsRow["DocumentVersion"].ToString();
            Settings.ProductionEnvironment = Extensions.ToBool(FirstSettingsRow["ProductionEnvironment"]);
            //ReceiptStuff
            Settings.ReceiptSerialNumber = FirstSettingsRow["ReceiptSerialNumber"].ToString();
            Settings.ReceiptClientID = FirstSettingsRow["ReceiptClientID"].ToString();
            Settings.ReceiptClientSecret = FirstSettingsRow["ReceiptClientSecret"].ToString();
            Settings.ReceiptBranchID = FirstSettingsRow["ReceiptBranchID"].ToString();
            Settings.ReceiptUseEANBarcode = Extensions.ToBool(FirstSettingsRow["ReceiptUseEANBarcode"]);
            Settings.ReceiptPrintDiscountOnItemsNonInsuranceSales = Extensions.ToBool(FirstSettingsRow["ReceiptPrintDiscountOnItemsNonInsuranceSales"]);

            Settings.FirmBuilding = FirstSettingsRow["FirmBuilding"].ToString();
            Settings.FirmStreet = FirstSettingsRow["FirmStreet"].ToString();
            Settings.FirmDistrict = FirstSettingsRow["FirmDistrict"].ToString();
            Settings.FirmCity = FirstSettingsRow["FirmCity"].ToString();
            Settings.FirmPostalCode = FirstSettingsRow["FirmPostalCode"].ToString();
            Settings.EReceiptForCashSales = Extensions.ToBool(FirstSettingsRow["EReceiptForCashSales"]);
            Settings.EReceiptForDeliverySales = Extensions.ToBool(FirstSettingsRow["EReceiptForDeliverySales"]);
            Settings.EReceiptForCreditSales = Extensions.ToBool(FirstSettingsRow["EReceiptForCreditSales"]);
            Settings.EReceiptForInsuranceSales = Extensions.ToBool(FirstSettingsRow["EReceiptForInsuranceSales"]);


            Settings.MustSelectCustomersInSales = Extensions.ToBool(FirstSettingsRow["MustSelectCustomersInSales"]);
            Settings.PreferPosCardsSalesEnd = Extensions.ToBool(FirstSettingsRow["PreferPosCardsSalesEnd"]);
            Settings.UsePinInSalesCashCollection = Extensions.ToBool(FirstSettingsRow["UsePinInSalesCashCollection"]);

            // Built after the firm, tax and receipt fields above because it reads them back from
            // Settings; moving it earlier would fill it with the previous load's values. Country,
            // floor and room are fixed values.
            Settings.ReceiptSeller = new ReceiptSeller
            {
                rin = Settings.TaxRegistrationNumber,
                companyTradeName = Settings.FirmName,
                branchCode = Settings.ReceiptBranchID,
                branchAddress = new ReceiptBranchAddress
                {
                    country = "EG",
                    governate = Settings.FirmCity,
                    regionCity = Settings.FirmDistrict,
                    street = Settings.FirmStreet,
                    buildingNumber = Settings.FirmBuilding,
                    postalCode = Settings.FirmPostalCode,
                    floor = "0",
                    room = "0",
                    landmark = "",
                    additionalInformation = ""
                },
                deviceSerialNumber = Settings.ReceiptSerialNumber,
                syndicateLicenseNumber = "",
                activityCode = Settings.TaxActivityCode
            };

            // Table layout and menu settings come from JSON text in one column; when
            // deserialisation yields null the previous values stay.
            CafeFlySettings.CafeFlySettingsClass cafeFlySettings = Newtonsoft.Json.JsonConvert.DeserializeObject<CafeFlySettings.CafeFlySettingsClass>(FirstSettingsRow["CafeFlySettings"].ToString());
            if (cafeFlySettings != null)
            {
                Settings.TableLayoutID = cafeFlySettings.TableLayoutID;
                Settings.TakeawayMenuID = cafeFlySettings.TakeawayMenuID;
                Settings.DeliveryMenuID = cafeFlySettings.DeliveryMenuID;
                Settings.DineinMenuID = cafeFlySettings.DineinMenuID;
                Settings.PreferCafeflyPOS = cafeFlySettings.PreferCafeflyPOS;
            }
        }

        /// <summary>
        /// Tries LoadItems up to three times on a thread-pool task, stopping at the first success.
        /// Only when all three fail and the items cache file exists are the tables restored from
        /// cache, with Settings and currency filled the same way as the live path and FillItems run
        /// at the end.
        /// </summary>
        public static async Task LoadItemsAsync()
        {
            int retryCount = 0;
            while (retryCount < 3)
            {
                // Awaiting each attempt keeps them sequential; on success the loop ends with
                // retryCount below 3.
                if (await System.Threading.Tasks.Task.Run(() => LoadItems())) break;
                retryCount++;
            }

            // When every attempt fails and no cache file exists, nothing is loaded and IsLoaded
            // keeps its earlier value.
            if (retryCount >= 3 && File.Exists($@"{IdeaSettings.CacheFolder}\itemsLoader.cache"))
            {
                bool cacheWasAValid;
                itemsLoaded = IdeaBuf.GetDataTableFromCache("itemsLoader", out cacheWasAValid);
                // Stock rows are read back ordered by ExpiryDate ascending.
                work = IdeaBuf.GetDataTableFromCache("workLoader", out cacheWasAValid, OrderByClause: "ExpiryDate ASC");
                internationalBarcode = IdeaBuf.GetDataTableFromCache("internationalBarcodeLoader", out cacheWasAValid);
                suppliers = IdeaBuf.GetDataTableFromCache("suppliersLoader", out cacheWasAValid);
                telephones = IdeaBuf.GetDataTableFromCache("telephonesLoader", out cacheWasAValid);

                DataTable dosing = IdeaBuf.GetDataTableFromCache("dosingloader", out cacheWasAValid);
                DosingNames.Clear();

                // The cached dosing table is read by column position, the live one by the Name
                // column.
                foreach (DataRow row in dosing.Rows)
                {
                    DosingNames.Add(row[0].ToString());
                }
                DataTable vatDT = IdeaBuf.GetDataTableFromCache("vatTypes", out cacheWasAValid);
                // VAT is taken only when exactly one row exists; columns 0 to 3 are read by
                // position, and bool.Parse accepts only True or False text, throwing on anything
                // else.
                if (vatDT.Rows.Count == 1)
                {
                    Vat.Name = vatDT.Rows[0][0].ToString();
                    Vat.VatRegistrationNumber = vatDT.Rows[0]["VatRegistrationNumber"].ToString();
                    Vat.VatPercent = double.Parse(vatDT.Rows[0][1].ToString());
                    Vat.OnPurchases = bool.Parse(vatDT.Rows[0][2].ToString());
                    Vat.OnSales = bool.Parse(vatDT.Rows[0][3].ToString());
                }

                cardsLoader = IdeaBuf.GetDataTableFromCache("cardsLoader", out cacheWasAValid);
                customersWholeSales = IdeaBuf.GetDataTableFromCache("customersWholeSales", out cacheWasAValid);

                // Only this path keeps the settings table in SettingsDT.
                SettingsDT = IdeaBuf.GetDataTableFromCache("settings", out cacheWasAValid);

                if (SettingsDT.Rows.Count > 0)
                {
                    LoadSettings(SettingsDT.Rows[0]);
                }

                DataTable currencyDT = IdeaBuf.GetDataTableFromCache("defultCurrency", out cacheWasAValid);
                if (currencyDT.Rows.Count > 0)
                {
                    DataRow c = currencyDT.Rows[0];
                    Settings.DefultCurrencyName = c["CurrencyName"].ToString();
                    Settings.CurrencySymbol = c["Symbol"].ToString();
                    Settings.CurrencyName = c["CurrencyName"].ToString();
                    Settings.CurrencyFractionsName = c["fraction"].ToString();

                }

                Currencies = IdeaBuf.GetDataTableFromCache("currencies", out cacheWasAValid);
                EmpData = IdeaBuf.GetDataTableFromCache("empData", out cacheWasAValid);

                // Only this path builds items itself; after a live load, items is built when
                // FillItems is called afterwards, which TryGetItem does once on its first lookup
                // if needed.
                FillItems();

            }
        }
        /// <summary>
        /// One live load: opens a connection, refreshes the named cached queries, executes them and
        /// copies each result into the static fields from the Results handler. Returns false when
        /// the connection does not open or the handler saw an unsuccessful result.
        /// </summary>
        public static bool LoadItems()
        {
            bool failedAttempt = false;
            IdeaBulkSql ib = new IdeaBulkSql(true, false, false, "ItemsLoader");

            if (ib.OpenConnection(false))
            {
                // The Results handler reads Gets by position in this list: index 0 is itemsLoader,
                // 1 workLoader, up to 15 Recipes. Adding, removing or reordering a name shifts
                // every later index the handler reads.
                CacheHandler.RefreshCache(ib, new string[]
                {
                "itemsLoader", "workLoader", "internationalBarcodeLoader", "suppliersLoader", "telephonesLoader",//1 5
                "dosingloader", "vatTypes", "cardsLoader", "settings", "defultCurrency",//6 10
                "currencies", "empData", "OffersLoader", "CreditCards" , "customersWholeSales", //11 15
                "Recipes", "branchIdentity", "branchesLoader", "stores", "settingsGlobal"
                }, Settings.RebuildCacheAtStartup);


                // Subscribed before Execute. failedAttempt is read after Execute, so the return
                // value reflects the handler only if Results is raised before Execute returns.
                ib.Results += delegate (object s5, ResultsEventArgs e5)
                {

                    if (e5.Result.IsSuccessful)
                    {
                        itemsLoaded = e5.Result.Gets[0].Table;
                        work = e5.Result.Gets[1].Table;
                        internationalBarcode = e5.Result.Gets[2].Table;
                        suppliers = e5.Result.Gets[3].Table;
                        telephones = e5.Result.Gets[4].Table;

                        DataTable dosing = e5.Result.Gets[5].Table;
                        DosingNames.Clear();

                        foreach (DataRow row in dosing.Rows)
                        {
                            DosingNames.Add(row["Name"].ToString());
                        }
                        DataTable vat = e5.Result.Gets[6].Table;
                        // Same single-row VAT rule as the cache path.
                        if (vat.Rows.Count == 1)
                        {
                            Vat.Name = vat.Rows[0][0].ToString();
                            Vat.VatRegistrationNumber = vat.Rows[0]["VatRegistrationNumber"].ToString();
                            Vat.VatPercent = double.Parse(vat.Rows[0][1].ToString());
                            Vat.OnPurchases = bool.Parse(vat.Rows[0][2].ToString());
                            Vat.OnSales = bool.Parse(vat.Rows[0][3].ToString());
                        }
                        cardsLoader = e5.Result.Gets[7].Table;

                        // Settings and currency are applied only when their tables have a row.
                        if (e5.Result.Gets[8].Table.Rows.Count > 0)
                        {
                            LoadSettings(e5.Result.Gets[8].Table.Rows[0]);
                        }
                        if (e5.Result.Gets[9].Table.Rows.Count > 0)
                        {
                            DataRow c = e5.Result.Gets[9].Table.Rows[0];
                            Settings.DefultCurrencyName = c["CurrencyName"].ToString();
                            Settings.CurrencySymbol = c["Symbol"].ToString();
                            Settings.CurrencyName = c["CurrencyName"].ToString();
                            Settings.CurrencyFractionsName = c["fraction"].ToString();
                        }
                        Currencies = e5.Result.Gets[10].Table;
                        EmpData = e5.Result.Gets[11].Table;

                        // Offers and credit cards go straight to their own Init methods instead of
                        // being kept in fields here.
                        Offers.Init(e5.Result.Gets[12].Table);
                        CreditCards.Init(e5.Result.Gets[13].Table);
                        customersWholeSales = e5.Result.Gets[14].Table;
                        // Recipes are only stored here; FillItems is what initialises them.
                        recipesDT = e5.Result.Gets[15].Table;
                        // IsLoaded becomes true before items is built, which is why TryGetItem
                        // also checks items for null.
                        IsLoaded = true;
                    }
                    else
                    {
                        failedAttempt = true;
                    }
                };
                ib.Execute();
                if (failedAttempt)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Plain data holder with public fields and no behaviour of its own.
        /// </summary>
        public class OfferItem
        {
            public int ItemID;
            public int MinmumQnt;
            public double Discount;
            public DateTime StartDate;
            public DateTime EndDate;
            public bool Enabled;
        }

        /// <summary>
        /// Guards the single automatic FillItems retry in TryGetItem; nothing in this class resets
        /// it.
        /// </summary>
        static bool itemFilledRetied = false;

    }
}
