/*
 * Backs a WPF window for creating and editing discount offers: a header with a name and a start
 * and end date and time, and a grid of items, each with a discount percentage and a minimum
 * quantity. A new offer starts from NewButton, which shows the header, and then Button_Click
 * validates the header and builds the item grid; an existing offer is picked in SearchButton_Click
 * and filled in by Load. vailded parses the header text into the shared DateFrom1 and DateTo1
 * fields, which Button_Click and SaveButton_Click read right after calling it. SaveButton_Click
 * queues SQL statements on one IdeaBulkSql batch, inserting when LoadedID is 0 and updating
 * otherwise, and closes the window once the batch reports success.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for OffersAndDiscounts.xaml
    /// </summary>
    public partial class OffersAndDiscounts : IdeaMdiChild
    {
        List<int> DeletedIDs = new List<int>();

        /// <summary>
        /// The header stays hidden until NewButton or Load shows it. The dates default to today
        /// through tomorrow as day/month/year text, which vailded later parses back.
        /// </summary>
        public OffersAndDiscounts()
        {
            InitializeComponent();
            HeaderGrid.Visibility = Visibility.Hidden;
            DateFrom._Text = DateTime.Now.ToString("dd/MM/yyyy");
            DateTo._Text = DateTime.Now.AddDays(1).ToString("dd/MM/yyyy");
        }
        /// <summary>
        /// Stays 0 while a new offer is built. Load sets it to the offer's ID, and SaveButton_Click
        /// uses it to choose between INSERT and UPDATE and as the TicketID of the item rows.
        /// </summary>
        int LoadedID = 0;
        /// <summary>
        /// The full end and start of the offer, written by vailded from the date and time boxes;
        /// they hold current values only after vailded has returned true.
        /// </summary>
        DateTime DateTo1;
        DateTime DateFrom1;
        /// <summary>
        /// Shows a message, focuses the field at fault and returns false, or returns true once both
        /// dates and times parse. It also writes defaults into empty time boxes and sets DateFrom1
        /// and DateTo1, so callers must run it before reading those fields.
        /// </summary>
        public bool vailded()
        {
            if (string.IsNullOrEmpty(OfferName._Text))
            {
                OfferName.Focus();
                new IdeaMessage().MessageBox("ادخل اسم العرض");
                return false;
            }
            // Filling either date requires the other to be filled and parseable too; this block
            // and the next check that rule from each side.
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                DateTime Result1;
                if (!DateTime.TryParse(DateFrom._Text, out Result1) )
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                    DateFrom.Focus();
                    return false;
                }
                else
                {
                    if (string.IsNullOrEmpty(DateTo._Text))
                    {
                        new IdeaMessage().MessageBox("يجب ادخال التاريخ الثاني");
                        DateTo.Focus();
                        return false;
                    }
                    else
                    {
                        DateTime Result2;
                        if (!DateTime.TryParse(DateTo._Text, out Result2))
                        {
                            new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                            DateTo.Focus();
                            return false;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(DateTo._Text))
            {
                DateTime Result;
                if (!DateTime.TryParse(DateTo._Text, out Result))
                {
                    new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                    DateTo.Focus();
                    return false;
                }
                else
                {
                    if (string.IsNullOrEmpty(DateFrom._Text))
                    {
                        new IdeaMessage().MessageBox("يجب ادخال التاريخ الأول");
                        DateFrom.Focus();
                        return false;
                    }
                    else
                    {
                        DateTime Result2;
                        if (!DateTime.TryParse(DateFrom._Text, out Result2))
                        {
                            new IdeaMessage().MessageBox("التاريخ المدخل غير صالح");
                            DateFrom.Focus();
                            return false;
                        }
                    }
                }
            }
            // Empty times widen the range to the whole day, with 00:00 for the start and 23:59 for
            // the end.
            if (string.IsNullOrEmpty(TimeFrom._Text))
                TimeFrom._Text = "00:00";
            if (string.IsNullOrEmpty(TimeTo._Text))
                TimeTo._Text = "23:59";
            if (!string.IsNullOrEmpty(DateFrom._Text))
            {
                // Seconds are appended to each time, so the end falls on the last second of its
                // minute: a TimeTo of 23:59 becomes "<date> 23:59:59" and a TimeFrom of 08:30
                // becomes "<date> 08:30:00".
                if (!DateTime.TryParse(DateFrom._Text + " " + TimeFrom._Text + ":00", out DateFrom1))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح");
                    TimeFrom.Focus();
                    return false;
                }
                if (!DateTime.TryParse(DateTo._Text + " " + TimeTo._Text + ":59", out DateTo1))
                {
                    new IdeaMessage().MessageBox("الوقت المدخل غير صالح");
                    TimeTo.Focus();
                    return false;
                }
            }
            else
            {
                new IdeaMessage().MessageBox("يجب ادخال تاريخ بدا العرض");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts a new offer. After validation and a check that the start is not after the end, it
        /// disables the header and gives the grid its columns with no initial data table.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (vailded())
            {
                if (DateFrom1 > DateTo1)
                {
                    new IdeaMessage().MessageBox("تاريخ بدايه العرض اكبر من تاريخ انتهائه");
                    return;
                }
                HeaderGrid.IsEnabled = false;
                ItemGrid._AddColumn("كود الصنف", "Code", 90, ColumnDataTypesEnum.intNumber, ColumnType.EditableWithChooser, TextAlignment.Center, null, null, true, true);
                ItemGrid._AddColumn("اسم الصنف", "ItemName", 220, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Left, null, null);
                ItemGrid._AddColumn("سعر البيع", "SalesPrice", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null);
                ItemGrid._AddColumn("نسبه الخصم", "DiscountPerc", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, true);
                ItemGrid._AddColumn("اقل كميه", "MinmumQnt", 90, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, true,false,false, 1);
                // The discounted price is computed per row from two other columns: a SalesPrice of
                // 200 with a DiscountPerc of 15 gives 200 - (200 / 100 * 15) = 170.
                ItemGrid._AddCalculatedColumn("السعر بعد الخصم", "PriceAfterDiscount", "SalesPrice - (SalesPrice / 100 * DiscountPerc)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center);
                // Entering an item code goes through ItemGrid_OnUserPressEnter, which fills in the
                // name, the price and the default discount.
                ItemGrid.OnUserPressEnter += ItemGrid_OnUserPressEnter;
                ItemGrid._InitializeEdit(null, false, false, 200, true);
                this.SaveButton.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Fetches an offer's header and its item rows in one batch and, on success, fills the
        /// header and builds the grid. The grid setup matches Button_Click, plus a zero-width ID
        /// column that holds each item row's database key, which SaveButton_Click uses to update
        /// existing rows instead of inserting them.
        /// </summary>
        void Load(int ID)
        {
            LoadedID = ID;
            IdeaBulkSql BS = new IdeaBulkSql(true);
            if (BS.OpenConnection(true))
            {
                // First query: the header row, with the start and end also selected as hours and
                // minutes for the two time boxes.
                BS.Get("select  Name,  StartDate, EndDate , " + IdeaAdo.FormatSelectDateTime("StartDate", DateTimeFormatEnum.HH_MM, DatabaseTypesEnum.SqlServer) + " TimeFrom , " + IdeaAdo.FormatSelectDateTime("EndDate", DateTimeFormatEnum.HH_MM, DatabaseTypesEnum.SqlServer) + " TimeTo  from DiscountOffers where id =" + ID.ToString());
                // Second query: the offer's items, with columns aliased to the grid's field names
                // (ItemID as Code, Discount as DiscountPerc).
                BS.Get("select  ID, ItemID Code, StartDate, EndDate, Discount DiscountPerc, MinmumQnt from DiscountOffersItems where TicketID =" + ID.ToString());
                BS.Results += (s, e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        // Controls are touched only inside Dispatcher.BeginInvoke, so the results
                        // handler is not assumed to run on the UI thread.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.HeaderGrid.Visibility = Visibility.Visible;
                            this.NewButton.Visibility = this.SearchButton.Visibility = Visibility.Collapsed;
                            // Gets[0] holds the header query; its first row fills the form.
                            DataRow row = e2.Result.Gets[0].Table.Rows[0];
                            OfferName._Text = row["Name"].ToString();
                            DateFrom._Text = DateTime.Parse(row["StartDate"].ToString()).ToString("dd/MM/yyyy");
                            TimeFrom._Text = row["TimeFrom"].ToString();
                            DateTo._Text = DateTime.Parse(row["EndDate"].ToString()).ToString("dd/MM/yyyy");
                            TimeTo._Text = row["TimeTo"].ToString();
                            ItemGrid._AddColumn("كود الصنف", "Code", 90, ColumnDataTypesEnum.intNumber, ColumnType.EditableWithChooser, TextAlignment.Center, null, null, true, true);
                            ItemGrid._AddColumn("اسم الصنف", "ItemName", 220, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Left, null, null);
                            ItemGrid._AddColumn("سعر البيع", "SalesPrice", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null);
                            ItemGrid._AddColumn("نسبه الخصم", "DiscountPerc", 90, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null,true,true);
                            ItemGrid._AddColumn("اقل كميه", "MinmumQnt", 90, ColumnDataTypesEnum.intNumber, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, true, false, false, 1);
                            ItemGrid._AddCalculatedColumn("السعر بعد الخصم", "PriceAfterDiscount", "SalesPrice - (SalesPrice / 100 * DiscountPerc)", 80, ColumnDataTypesEnum.doubleNumber, ColumnType.ReadOnly, TextAlignment.Center);
                            ItemGrid._AddColumn("LoadedID", "ID", 0, ColumnDataTypesEnum.String, ColumnType.ReadOnly, TextAlignment.Center, null, null, true, true);
                            ItemGrid.OnUserPressEnter += ItemGrid_OnUserPressEnter;
                            ItemGrid.OnUserPressMinus += ItemGrid_OnUserPressMinus;
                            // The item table from Gets[1] becomes the grid's data source.
                            ItemGrid._InitializeEdit(e2.Result.Gets[1].Table, false, false, 200, true);
                            this.SaveButton.Visibility = Visibility.Visible;
                            // The grid already exists, so the start button that would add its
                            // columns again is disabled.
                            StartButton.IsEnabled = false;
                            DeletedIDs = new List<int>();
                            // Names and prices are not selected with the items, so each row is
                            // completed from ItemsLoader. A code it cannot find leaves SalesPrice
                            // empty, and the save loop stops at such a row.
                            for (int i = 0; i < ItemGrid._dataSource.Rows.Count; i++)
                            {
                                
                                string ItemCode = ItemGrid._GetCellValue(i, "Code");
                                if (!string.IsNullOrEmpty(ItemCode))
                                {
                                    ItemClass Item;
                                    if (ItemsLoader.TryGetItem(ItemCode, false, out Item))
                                    {
                                        ItemGrid._SetCellValue(i, "ItemName", Item.Name, false);
                                        ItemGrid._SetCellValue(i, "SalesPrice", Item.SalesPrice.ToString(), false);
                                    }
                                }
                            }
                            // Marks every loaded row Unchanged, so at save time only rows added
                            // afterwards show as Added.
                            foreach (DataRow row2 in ItemGrid._dataSource.Rows)
                                row2.AcceptChanges();
                        }));

                    }
                };
                BS.Execute();

            }
        }

        private void ItemGrid_OnUserPressMinus(int rowID)
        {

        }

        /// <summary>
        /// Turns grid text into a number literal for the SQL text. It parses with the current
        /// culture and prints with the invariant one, so "12,5" in a comma-decimal culture becomes
        /// "12.5"; blank or unparseable text becomes NULL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            if (!string.IsNullOrWhiteSpace(value) && decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Acts only on the editable chooser column, the item code. It fills the row from the item
        /// list, or sets cancel when the code is unknown or already used in this offer.
        /// </summary>
        private void ItemGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            if ((ItemGrid.Columns[ColumnID] is IdeaTextColumn) && ((ItemGrid.Columns[ColumnID] as IdeaTextColumn).columnType == ColumnType.EditableWithChooser))
            {
                // An empty code opens the item search dialog. A chosen ID of 0 means nothing was
                // picked, and the empty text then fails the lookup below.
                if (text.Length == 0)
                {
                    IdeaSearchControle controle = new IdeaSearchControle();
                    controle.Owner = Application.Current.MainWindow;
                    controle.ShowDialog();
                    if (controle._SelectedID != 0)
                    {
                        text = controle._SelectedID.ToString();
                        ItemGrid._SetCellValue(rowID, "Code", text, false);
                    }
                }
                ItemClass Item;
                if (ItemsLoader.TryGetItem(text, false, out Item))
                {
                    // A row counts as an earlier entry only once its SalesPrice is filled, which
                    // this handler does just below, so a row entered for the first time does not
                    // match itself.
                    if (ItemGrid._dataSource.Select("code = " + Item.ID.ToString() + " and SalesPrice > 0").Count() > 0)
                    {
                        new IdeaMessage().MessageBox("لا يمكن ادخال الصنف فى العرض مرتين");
                        cancel = true; return;
                    }
                    ItemGrid._SetCellValue(rowID, "ItemName", Item.Name, false);
                    ItemGrid._SetCellValue(rowID, "SalesPrice", Item.SalesPrice.ToString(), false);
                    // Each new row starts with the discount typed in the header's DiscountPerc
                    // box.
                    ItemGrid._SetCellValue(rowID, "DiscountPerc", DiscountPerc._Text, false);
                }
                else
                    cancel = true;
            }
        }

        /// <summary>
        /// Asks for confirmation only when the grid has rows; an empty grid closes at once.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (ItemGrid._Rows > 0)
            {
                if (new IdeaMessage().Confirm("هل تريد الخروج دون حفظ البيانات"))
                {
                    Close();
                }
            }
            else
                Close();
        }

        /// <summary>
        /// Shows the header for a new offer and hides the New and Search buttons, so only one offer
        /// is open in the window.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            this.HeaderGrid.Visibility = Visibility.Visible;
            this.NewButton.Visibility = this.SearchButton.Visibility = Visibility.Collapsed;
            OfferName.Focus();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Enter acts like Tab across the form's fields.
            if (e.Key == Key.Return)
            {
                // الحصول على العنصر القادر على استقبال التركيز حاليًا
                var element = Keyboard.FocusedElement as UIElement;

                // نقل التركيز إلى العنصر التالي
                if (element != null && element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                {
                    // إذا تم نقل التركيز بنجاح، يتم تعطيل المعالجة الافتراضية للمفتاح
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Writes the offer and its items as one batch: an insert for a new offer, or an update of
        /// the header plus per-row inserts and updates for a loaded one.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e1)
        {
            // Validation runs again because it rereads the header boxes. For a loaded offer the
            // header stays enabled, so DateFrom1 and DateTo1 pick up any edited dates.
            if (!vailded())
                return;
            if (DateFrom1 > DateTo1)
            {
                new IdeaMessage().MessageBox("تاريخ بدايه العرض اكبر من تاريخ انتهائه");
                return;
            }
            if (ItemGrid._Rows > 0)
            {
                IdeaBulkSql BS = new IdeaBulkSql(true, false, true);
                if (BS.OpenConnection(true))
                {
                    if (LoadedID == 0)
                    {
                        // The header is inserted first; the item inserts queued after it with Then
                        // use the <LastInsertedID> token as their TicketID, so they must follow
                        // this statement.
                        BS.Exec(string.Format("INSERT INTO DiscountOffers (zTime, StartDate, EndDate, UserID, MachineName, Name) " +
                        "VALUES ('<LocalTime>', {0}, {1}, {2}, '{3}','{4}')",
                        IdeaAdo.FormatFullDate(DateFrom1, DatabaseTypesEnum.SqlServer),
                        IdeaAdo.FormatFullDate(DateTo1, DatabaseTypesEnum.SqlServer),
                        Users.CurrentUser.Id,
                        Settings.MachineName,
                        OfferName._Text.Replace("'", "''")));
                        // Rows are written in grid order up to the first row without a SalesPrice;
                        // rows after it are not written. Every item takes the header's dates and
                        // Enabled = 1.
                        for (int i = 0; i < ItemGrid._Rows; i++)
                        {
                            
                            if (string.IsNullOrEmpty(ItemGrid._GetCellValue(i, "SalesPrice")))
                                break;
                            BS.Then("Insert Into DiscountOffersItems (TicketID, MinmumQnt, ItemID, StartDate, EndDate, Discount, Enabled) Values " +
                                    "(<LastInsertedID>, " + SqlNumber(ItemGrid._GetCellValue(i, "MinmumQnt")) + ", " + SqlNumber(ItemGrid._GetCellValue(i, "Code")) + ", " + IdeaAdo.FormatFullDate(DateFrom1, DatabaseTypesEnum.SqlServer) + ", " + IdeaAdo.FormatFullDate(DateTo1, DatabaseTypesEnum.SqlServer) + ", " + SqlNumber(ItemGrid._GetCellValue(i, "DiscountPerc")) + ",1)");
                        }
                        // The handler is attached before Execute, and it closes the window only
                        // when the batch reports success, so a failed save leaves the form open.
                        BS.Results += (s, e) =>
                        {
                            if (e.Result.IsSuccessful)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Close();
                                }));
                            }
                        };
                        BS.Commit();
                        CacheHandler.RefreshCache(BS, new string[] { "discountOffersItems" });
                        BS.Execute("", "discountOffersItems", false);
                        return;
                    }
                    else
                    {
                        // The id for the WHERE clause is appended after string.Format, so LoadedID
                        // ends the statement.
                        BS.Exec(string.Format("UPDATE DiscountOffers SET StartDate = {0},EndDate = {1},UserID = {2},MachineName = '{3}',Name = '{4}' where id = ",
                            IdeaAdo.FormatFullDate(DateFrom1, DatabaseTypesEnum.SqlServer),
                        IdeaAdo.FormatFullDate(DateTo1, DatabaseTypesEnum.SqlServer),
                        Users.CurrentUser.Id,
                        Settings.MachineName,
                        OfferName._Text.Replace("'", "''")) + LoadedID);

                        for (int i = 0; i < ItemGrid._dataSource.Rows.Count; i++)
                        {
                            if (string.IsNullOrEmpty(ItemGrid._GetCellValue(i, "SalesPrice")))
                                break;
                            // Rows in states with no case here, such as Deleted, queue nothing.
                            switch (ItemGrid._dataSource.Rows[i].RowState)
                            {
                                case DataRowState.Added:
                                    BS.Then("Insert Into DiscountOffersItems (TicketID, MinmumQnt, ItemID, StartDate, EndDate, Discount, Enabled) Values " +
                                    "(" + LoadedID + ", " + SqlNumber(ItemGrid._GetCellValue(i, "MinmumQnt")) + ", " + SqlNumber(ItemGrid._GetCellValue(i, "Code"))  + ", " + IdeaAdo.FormatFullDate(DateFrom1, DatabaseTypesEnum.SqlServer) + ", " + IdeaAdo.FormatFullDate(DateTo1, DatabaseTypesEnum.SqlServer) + ", " + SqlNumber(ItemGrid._GetCellValue(i, "DiscountPerc")) + ",1)");
                                    break;
                                // Unchanged rows are rewritten as well, so changed header dates
                                // reach every item. A row with an empty ID cell has no database
                                // row yet and is inserted under LoadedID instead.
                                case DataRowState.Unchanged:
                                case DataRowState.Modified:
                                    if (ItemGrid._GetCellValue(i, "ID") == "")
                                    {
                                        BS.Then("Insert Into DiscountOffersItems (TicketID, MinmumQnt, ItemID, StartDate, EndDate, Discount, Enabled) Values " +
                                    "(" + LoadedID + ", " + SqlNumber(ItemGrid._GetCellValue(i, "MinmumQnt")) + ", " + SqlNumber(ItemGrid._GetCellValue(i, "Code")) + ", " + IdeaAdo.FormatFullDate(DateFrom1, DatabaseTypesEnum.SqlServer) + ", " + IdeaAdo.FormatFullDate(DateTo1, DatabaseTypesEnum.SqlServer) + ", " + SqlNumber(ItemGrid._GetCellValue(i, "DiscountPerc")) + ",1)");
                                    }
                                    else
                                        BS.Then("UPDATE dbo.DiscountOffersItems SET MinmumQnt = " + SqlNumber(ItemGrid._GetCellValue(i, "MinmumQnt")) + " , ItemID = " + SqlNumber(ItemGrid._GetCellValue(i, "Code")) + ",StartDate = " + IdeaAdo.FormatFullDate(DateFrom1, DatabaseTypesEnum.SqlServer) + ",EndDate = "
                                            + IdeaAdo.FormatFullDate(DateTo1, DatabaseTypesEnum.SqlServer) + ",Discount = " + SqlNumber(ItemGrid._GetCellValue(i, "DiscountPerc")) + " where id = "+SqlNumber(ItemGrid._GetCellValue(i, "ID")));
                                    break;
                            }
                        }
                        BS.Results += (s, e) =>
                        {
                            if (e.Result.IsSuccessful)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Close();
                                }));
                            }
                        };
                        BS.Commit();
                        CacheHandler.RefreshCache(BS, new string[] { "discountOffersItems" });
                        BS.Execute("", "discountOffersItems", false);
                        return;
                    }
                }
            }
            else
            {
                // With no item rows nothing is saved; the user can only confirm leaving the
                // window.
                if (new IdeaMessage().Confirm("لا يوجد اصناف للحفظ عل تود الخروج", false))
                    Close();
            }
        }

        /// <summary>
        /// Lists every offer with its full start and end and, once one is picked, passes its ID to
        /// Load.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            IdeaBulkSql BS = new IdeaBulkSql(true);
            if (BS.OpenConnection(true))
            {
                BS.Get("select  Name, " + IdeaAdo.FormatSelectDateTime("StartDate", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " StartDate," +
                    "" + IdeaAdo.FormatSelectDateTime("EndDate", DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) + " EndDate, ID from DiscountOffers");
                BS.Results += (s, e2) =>
                {
                    if (e2.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // When no offers exist, nothing is shown.
                            if (e2.Result.Gets[0].Table.Rows.Count > 0)
                            {
                                IdeaMessage Msg = new IdeaMessage();
                                int selectedID;
                                string secondaryValue;
                                // Selector shows the offers and, when it returns true, gives the
                                // chosen row's ID through selectedID.
                                if (Msg.Selector(e2.Result.Gets[0].Table, "نتيجه البحث عن العروض",
                                    new List<string> { "Name", "StartDate","EndDate", "ID" }, new List<TextAlignment> { TextAlignment.Left, TextAlignment.Center,TextAlignment.Center, TextAlignment.Center }, 3, 0, out selectedID, out secondaryValue, "Name"))
                                {
                                    Load(selectedID);
                                }
                            }
                        }));
                    }
                };
                BS.Execute();
            }

        }
    }
}
