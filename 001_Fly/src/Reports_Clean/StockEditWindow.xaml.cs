/*
 * Edits the per-expiry stock rows of one item in one store as a modal dialog and saves the changes
 * to the Work table. Load sets up columns, reads the item's Work rows, fills the grid and accepts
 * the loaded rows, so that only user edits and added dates count as changes; it then calls
 * ShowDialog. SaveButton_Click checks the user's right to change the total value and the row
 * count. It writes an Insert for each added row and an Update for each modified one, then re-reads
 * the item's Work rows to refresh the cache and announce them. The caller reads the public
 * modified flag and the grid's after columns once the dialog has closed.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System.Data;
using System.Linq;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for StockEditWindow.xaml
    /// </summary>
    public partial class StockEditWindow : IdeaWindow
    {
        /// <summary>
        /// Set when any row produces SQL and reset on a failed save. StockCountResult only copies
        /// quantities back when this is true after the dialog closes.
        /// </summary>
        public bool modified = false;

        private IdeaMessage msg = new IdeaMessage();
        public StockEditWindow()
		{
			InitializeComponent();
			this.Owner = Application.Current.MainWindow;
		}
        /// <summary>
        /// loadedCount plus addedCount must equal the grid's row count at save time; Load and
        /// AddDate_Click keep them in step.
        /// </summary>
        int loadedCount = 0;
        int addedCount = 0;
        ItemClass item;
        int StoreID;

		public void Load(int itemid,int _StoreID)
		{
            StoreID = _StoreID;
            // The item supplies the name, Parts, SalesPrice, AverageCost, Expirable and ID used
            // throughout the window.
            ItemsLoader.TryGetItem(itemid.ToString(), false, out item);
            ItemName._Text = item.Name;
            workGrid._AddColumn("expiryDate", "EXP", 85, ColumnDataTypesEnum.simpleDate, ColumnType.DateColumn, System.Windows.TextAlignment.Center, null, null, false, false, true, false, null);
            workGrid._AddColumn("packsBefore", "Qntbefor", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.TextColumn, TextAlignment.Center);
            workGrid._AddColumn("unitsBefore", "Partbefor", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.TextColumn, TextAlignment.Center);

            workGrid._AddColumn("packsAfter", "QntAfter", 70, ColumnDataTypesEnum.doubleNumber, ColumnType.TextColumn, TextAlignment.Center, null, null, true, true, false, false, 0);
            // The two flags that packsAfter sets to true are true here only when the item has more
            // than one part per pack.
            workGrid._AddColumn("unitsAfter", "PartAfter", 50, ColumnDataTypesEnum.doubleNumber, ColumnType.TextColumn, TextAlignment.Center, null, null, item.Parts > 1, item.Parts > 1, false, false, 0);

            // Save reads rows by position: 0 expiry, 3 packs after, 4 units after, 5 Work ID.
            workGrid._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.TextColumn, TextAlignment.Center, null, null, true, true, false, false, null);
            workGrid._AddColumn("", "SalesPrice", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.CheckBox, TextAlignment.Center, null, null, true, true, false, false, null);
            // The item's price and Parts are written into the expression text. For example, price
            // 10, Parts 4, 2 packs and 2 parts give 10 * (2 + 0.5) = 25.
            workGrid._AddCalculatedColumn("", "TotalBefore", $"{item.SalesPrice}*(Qntbefor+Partbefor/{item.Parts})", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.CheckBox, TextAlignment.Center);
            workGrid._AddCalculatedColumn("", "TotalAfter", $"{item.SalesPrice}*(QntAfter+PartAfter/{item.Parts})", 0, ColumnDataTypesEnum.doubleNumber, ColumnType.CheckBox, TextAlignment.Center);
            // Items without expiry cannot get a new date row.
            if(!item.Expirable)
            {
                AddDate.Visibility = Visibility.Hidden;  
            }

            DataTable work =null;
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(false))
            {
                // Rows come ordered by expiry date, earliest first, so the grid lists them in that
                // order.
                bulk.Get("SELECT ID, Item_id, Isnull(Packs, 0) Packs, Isnull(Units, 0) Units, Exp_date ExpiryDate, StoreID FROM dbo.Work "+
                    $"WHERE item_id={itemid} AND StoreID={StoreID} Order By ExpiryDate ASC");
                new IdeaMessage().PleasewaitShow((n) =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (e1.Result.Gets[0].HasRecords)
                        {
                            // work stays null when there are no records or the query does not run,
                            // and then no rows are loaded.
                            work = e1.Result.Gets[0].Table;
                        }

                    };
                    bulk.Execute("", "", false, true, false, null, "", 0, true);

                }, (n) => { });
            }
            // Any cell change recomputes both totals as two-decimal text; Save compares these
            // texts.
            workGrid.OnRowValueChanged += (rowID) =>
            {
                TotalBefore._Text = workGrid._dataSource.Compute("Sum(TotalBefore)","").ToDouble().ToString("0.00");
                TotalAfter._Text = workGrid._dataSource.Compute("Sum(TotalAfter)", "").ToDouble().ToString("0.00");
            };
            workGrid.OnUserPressEnter += WorkGrid_OnUserPressEnter;
            
            // New rows can only come from AddDate_Click, which keeps addedCount in step.
            workGrid._DontAllowNewRow = true;
            workGrid._InitializeEdit(null, false, false, 200, true);
            if (work != null)
            {
                loadedCount = work.Rows.Count;
                for (int i = 0; i < work.Rows.Count; i++)
                {
                    // The first record is written into row index 0, and later ones are appended.
                    // Before and after columns start with the same packs and units.
                    if (i == 0)
                    {
                        workGrid.AddDataToRow(0, work.Rows[i]["ExpiryDate"], work.Rows[i]["packs"], work.Rows[i]["units"], work.Rows[i]["packs"], work.Rows[i]["units"], work.Rows[i]["id"]);
                    }
                    else
                    {
                        workGrid.AddDataWithNewRow(work.Rows[i]["ExpiryDate"], work.Rows[i]["packs"], work.Rows[i]["units"], work.Rows[i]["packs"], work.Rows[i]["units"], work.Rows[i]["id"]);
                    }
                }
            }
           
            // Accepting changes marks the loaded rows Unchanged, so Save's RowState switch only
            // sees rows the user edited (Modified) or added by date (Added).
            foreach (DataRow item in workGrid._dataSource.Rows)
            {
                item.AcceptChanges();
            }
            
            // ShowDialog blocks, so Load returns to its caller only after the window closes.
            ShowDialog();
        }

        /// <summary>
        /// Pressing Enter in the last editable after-column of the last row moves focus to Save.
        /// That column is QntAfter (3) when Parts is 1 and PartAfter (4) otherwise. BeginInvoke
        /// queues the focus change to run after the current key handling.
        /// </summary>
        private void WorkGrid_OnUserPressEnter(int rowID, int ColumnID, string text, ref bool cancel)
        {
            if (rowID == workGrid._dataSource.Rows.Count-1)
            {
                if (ColumnID == (item.Parts == 1 ? 3 : 4))
                {
                    Dispatcher.BeginInvoke(new System.Action(()=>
                    {
                        SaveButton.Focus();
                    }));

                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Without admin rights or the count-total permission, the formatted totals must match,
            // e.g. "25.00" and "25.00", so quantities can only be shifted between expiry rows.
            if (!Users.CurrentUser.IsAdmin && !Users.CurrentUser.CanModifyStockCountTotal && TotalBefore._Text.CompareTo(TotalAfter._Text) != 0)
            {
                msg.MessageBox(TranslateExtension.Translate("CanModifyStockCountTotalError"));
                return;
            }
            // A count mismatch means rows appeared or vanished other than through loading and
            // AddDate, and the save is refused.
            if (loadedCount + addedCount != workGrid._dataSource.Rows.Count)
            {
                msg.MessageBox(TranslateExtension.Translate("errorSavingData"));
                return;
            }
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            if (bulk.OpenConnection(false))
            {
                // The trailing comma is cut when this list is used in the re-select query.
                string itemsIdForWork = $"{item.ID},";
                for (int i = 0; i < workGrid._dataSource.Rows.Count; i++)
                {
                    DataRow dr = workGrid._dataSource.Rows[i];
                    switch (dr.RowState)
                    {
                        case DataRowState.Detached:
                            break;
                        case DataRowState.Unchanged:
                            break;
                        case DataRowState.Added:
                            modified = true;
                            // Added rows come from AddDate and have no Work ID, so they are
                            // inserted with their after quantities and expiry date.
                            bulk.Exec("Insert Into Work (Item_ID, Packs, Units, Exp_Date, StoreID, LastUserID, LastOperation, LastCostPrice, LastSalesPrice, LastOperationTime, LastMachineName, LastBranchID, LastEmployeeId, LastCardID) " +
                                $"Values ({item.ID},{dr[3]},{dr[4]},{IdeaAdo.FormatSimpleDate(System.DateTime.Parse(dr[0].ToString()))},{StoreID}, {Users.CurrentUser.Id}, {(int)ItemOperations.countInventory}, " +
                                $"{item.AverageCost}, {item.SalesPrice}, '<LocalTime>', '{Settings.MachineName}', {Settings.BranchCurrent.ID}, -1, Null)");
                            break;
                        case DataRowState.Deleted:
                            break;
                        case DataRowState.Modified:
                            modified = true;
                            // Modified rows update the existing Work record named by the ID
                            // column.
                            bulk.Exec($"Update Work Set Packs={dr[3]}, Units={dr[4]}, LastUserID={Users.CurrentUser.Id}, LastOperation={(int)ItemOperations.countInventory}, " +
                                $"LastCostPrice={item.AverageCost}, LastSalesPrice={item.SalesPrice}, LastOperationTime='<LocalTime>', LastMachineName='{Settings.MachineName}', LastBranchID={Settings.BranchCurrent.ID}, LastEmployeeId=-1, LastCardID=Null " +
                                $"Where ID={dr[5]}");
                            break;
                        default:
                            break;
                    }
                }
                // With no changed rows nothing is sent, and the window stays open with modified
                // still false.
                if (modified)
                {
                    msg.PleasewaitShow((n) =>
                    {
                        
                        bulk.Results += (s1, e1) =>
                        {
                            // The result handler runs on the window's dispatcher. On failure it
                            // clears modified and leaves the window open. On success it feeds the
                            // refreshed rows to the cache and announcement, then closes.
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                if (!e1.Result.IsSuccessful)
                                {
                                    modified = false;
                                    return;
                                }
                                if (e1.Result.IsSuccessful && itemsIdForWork.Length > 0 && e1.Result.Gets.Last().Table.Rows.Count > 0)
                                {
                                    CacheHandler.UpdateWorkLoader(e1.Result.Gets.Last().Table);
                                    var jsonData = JsonConvert.SerializeObject(e1.Result.Gets.Last().Table)??"";
                                    IdeaSettings.Connection.Announce(AnnouncementsEnum.Insert, "works" + jsonData, Settings.BranchCurrent.LoginName);
                                }
                                this.Close();
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        };
                        // The re-select is queued after the writes, so Gets.Last() in the handler
                        // holds the item's Work rows as saved.
                        bulk.Commit();
                        if (itemsIdForWork.Length > 0)
                        {
                            bulk.Get(
                            $@"Select id, item_id, packs, units, {IdeaAdo.FormatSelectDateTime("exp_date", DateTimeFormatEnum.yyyy_mm_dd)} ExpiryDate, StoreID, BatchNumbers from Work WITH (NOLOCK) Where Item_ID IN ({itemsIdForWork.Substring(0, itemsIdForWork.Length - 1)})");
                        }
                        bulk.Execute();
                    }, (n) => { });
                }
            }
        }

        private void AddDate_Click(object sender, RoutedEventArgs e)
        {
            // The entered month and year get day 28 appended, a day every month has, before
            // parsing.
            string date = new IdeaMessage().InputBox("Add Date", "12/2017", RulesEnum.dateTime_mm_yyyy);
            if (date.Length == 0)
            {
                return;
            }
            if (System.DateTime.TryParse(date+"/28",out var dat))
            {
                // Only dates not yet passed are accepted; for example, a month whose 28th is
                // already behind today is rejected.
                if (System.DateTime.Now <= dat)
                {
                    // The new row has zero before and after quantities and no Work ID, so Save
                    // treats it as an insert.
                    workGrid.AddDataWithNewRow(dat, 0, 0, 0, 0);
                    addedCount++;
                }
                else
                {
                    return;
                }
            }
        }
    }
}
