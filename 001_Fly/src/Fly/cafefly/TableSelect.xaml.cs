/*
 * Shows the saved dining-area layout as a read-only map from which one table is picked. DrawTables
 * reads the occupied-table list from the server cache entry "OccupiedTables" and loads the layout
 * JSON from the DataStore row whose ID is Settings.TableLayoutID. It then draws each table through
 * AddTableToCanvas, disabling the tables the selector mode rules out. A click on an enabled table
 * hands its name to _ref._ActivateTable and closes the window, so _ref must be set before the user
 * clicks. RefreshTablesWithOrders rebuilds the cached occupied list from open dine-in tickets and
 * then redraws.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fly
{
    public partial class TableSelect : IdeaWindow
    {        
        /// <summary>
        /// Drives the please-wait dialog that wraps each database round trip.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Chooses which tables stay clickable: all leaves every table enabled, occupied disables
        /// the free ones, and free disables the occupied ones.
        /// </summary>
        public enum TablesSelectorEnum
        {
            all,
            occupied,
            free
        };
        public TableSelect(TablesSelectorEnum tablesType)
        {
            InitializeComponent();
            _tablesType = tablesType;
            this.Loaded += (s, e) =>
            {
                DrawTables();
            };
        }

        /// <summary>
        /// Receiver of the chosen table; only its setter is reachable from outside, and the click
        /// handler in AddTableToCanvas calls it directly, so it must be assigned before any table
        /// is clicked.
        /// </summary>
        internal iAcceptTable _ref { private get; set; }

        private TablesSelectorEnum _tablesType
        {
            get;set;
        }

        private void DrawTables()
        {            
            string lastErrorMessage;
            // A missing cache entry becomes an empty string, which deserializes to null; the
            // occupied == null branch below then draws every table as free.
            if (!Functions.GetServerCache("OccupiedTables", out string occupiedstr))
            {
                occupiedstr = "";
            }
            var occupied = JsonConvert.DeserializeObject<List<TableOnOrder>>(occupiedstr);
            var bulk = new IdeaBulkSql(true, true, false);
            if (bulk.OpenConnection(false))
            {
                bulk.Get($"SELECT ID, Name, StoreGUID, Data, Type, LastEditBranchID, LastEditUserID, LastEditEmployeeID, DateModified, IsActive FROM DataStore Where ID={Settings.TableLayoutID}");
                lastErrorMessage = "";
                // The first callback runs the query; the second shows any error the results
                // handler stored in lastErrorMessage.
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            string data = e1.Result.Gets[0].Table.Rows[0]["Data"].ToString();
                            List<Table> tables = JsonConvert.DeserializeObject<List<Table>>(data);
                            // Canvas changes are marshalled onto the window's dispatcher, because
                            // the Results handler may be raised off the UI thread.
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                // Clearing first lets a redraw after RefreshTablesWithOrders
                                // replace the old tables instead of stacking copies on top of
                                // them.
                                DiningAreaCanvas.Children.Clear();
                                foreach (var table in tables)
                                {
                                    // TableType is an index into the palette list box, and that
                                    // item's image becomes the table's picture, so the palette
                                    // order must match the one used when the layout was designed.
                                    var tbi = TableListBox.Items[table.TableType];
                                    if (tbi != null)
                                    {
                                        Image img = (tbi as ListBoxItem)?.Content as Image;
                                        if (img != null)
                                        {
                                            if (occupied != null)
                                            {
                                                // A table counts as occupied when a cached entry has
                                                // the same Name and IsOccupied true; cached names
                                                // come from the ticket TableID text, so "5" matches
                                                // a layout table named "5".
                                                if (occupied.Where(t => t.Name == table.Name && t.IsOccupied == true).ToList().Count > 0)
                                                {
                                                    Point occupiedPoint = new Point { X = table.X, Y = table.Y };
                                                    // The last argument means disabled: in free mode an
                                                    // occupied table is disabled, while in occupied and
                                                    // all modes it stays clickable.
                                                    AddTableToCanvas(occupiedPoint, img, table.TableType, table.Name, table.IsRotated, _tablesType == TablesSelectorEnum.free ? true : false);
                                                }
                                                else
                                                {
                                                    Point position = new Point { X = table.X, Y = table.Y };
                                                    // Free tables are disabled only in occupied mode; in
                                                    // all mode both branches pass false, so every table
                                                    // is clickable.
                                                    AddTableToCanvas(position, img, table.TableType, table.Name, table.IsRotated, _tablesType == TablesSelectorEnum.occupied ? true : false);
                                                }
                                            }
                                            else
                                            {
                                                Point position = new Point { X = table.X, Y = table.Y };
                                                AddTableToCanvas(position, img, table.TableType, table.Name, table.IsRotated, _tablesType == TablesSelectorEnum.occupied ? true : false);
                                            }
                                        }
                                    }
                                }
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    };
                    bulk.Execute();
                }, q =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                });
            }
        }        
        /// <summary>
        /// Builds one table as a Grid holding the picture, its name and, when disabled, a large X.
        /// Here IsOccupied means not selectable: it also greys the picture and withholds the click
        /// handler.
        /// </summary>
        void AddTableToCanvas(Point position, Image image, int TableType, string TableNumber, bool IsRotated, bool IsOccupied)
        {
            Grid grid = new Grid();
            Image i = new Image();
            TranslateTransform transform = new TranslateTransform();
            int currentAngle = 0;
            if (IsOccupied)
            {
                // Only bitmap sources can be converted to grayscale; any other source is shown
                // unchanged.
                if (image.Source is BitmapSource originalBitmap)
                {
                    FormatConvertedBitmap convertedBitmap = new FormatConvertedBitmap();
                    convertedBitmap.BeginInit();
                    convertedBitmap.Source = originalBitmap;
                    convertedBitmap.DestinationFormat = PixelFormats.Gray8; // Convert to grayscale
                    convertedBitmap.EndInit();
                    i = new Image
                    {
                        Source = convertedBitmap,
                        Width = image.Width,
                        Height = image.Height,
                        Stretch = image.Stretch,
                        HorizontalAlignment = image.HorizontalAlignment,
                        VerticalAlignment = image.VerticalAlignment,
                    };
                }
                else
                {
                    i.Source = image.Source;
                }
            }
            else
            {
                i.Source = image.Source;
            }
            i.Height = 80;
            
            // Width keeps the palette image's aspect ratio at a fixed height of 80, e.g. a 120 by
            // 60 image becomes 160 by 80.
            i.Width = (image.Width / image.Height) * i.Height;
            grid.Width = double.NaN;
            grid.Height = double.NaN;
            grid.Children.Add(i);
            // Tag records rotation, 0 for upright and 1 for a quarter turn, matching the layout
            // designer.
            grid.Tag = 0;
            grid.ToolTip = TableNumber;

            if (IsRotated)
            {
                // currentAngle starts at 0, so a rotated table is always drawn at 90 degrees; a
                // LayoutTransform lets the grid take the rotated size.
                currentAngle = (currentAngle + 90) % 360;
                var rt = new RotateTransform(currentAngle);
                i.LayoutTransform = rt;                
                grid.Tag = 1;
            }
            TextBlock tableNumber = new TextBlock { 
                Text = TableNumber, 
                FontWeight = FontWeights.Bold, 
                FontSize = 12,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                TextAlignment = System.Windows.TextAlignment.Center,
                Width = 32,
                Tag = TableType
            };
            TextBlock occupied = new TextBlock
            {
                Text = "X",
                FontWeight = FontWeights.UltraLight,
                FontSize = 60,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                TextAlignment = System.Windows.TextAlignment.Center,
                Width = double.NaN
            };
            grid.Children.Add(tableNumber);
            if(IsOccupied)
                grid.Children.Add(occupied);
            // Only enabled tables get a click handler; it passes the table's name and marks the
            // event handled before closing.
            if(!IsOccupied)
                grid.MouseLeftButtonDown += (s, e) =>
                {
                    _ref._ActivateTable(tableNumber.Text);
                    e.Handled = true;
                    this.Close();
                };                     

            // The grid is placed by a TranslateTransform from the canvas origin using the saved X
            // and Y, not by Canvas.Left and Top.
            transform.X = position.X;
            transform.Y = position.Y;
            i.Tag = transform;
            grid.RenderTransform = transform;
            DiningAreaCanvas.Children.Add(grid);
        }

        

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // When the receiver is a CafeFlyPOS window, cancelling closes it too, not just this
            // selector.
            if(_ref is CafeFlyPOS CafeFlyPOS)
            {
                CafeFlyPOS.Close();
            }
            this.Close();
        }

        /// <summary>
        /// Rebuilds the occupied list from dine-in tickets with Collected=0, stores it under the
        /// cache key DrawTables reads (passing 86400 as the lifetime argument), and redraws from
        /// that cache.
        /// </summary>
        private void RefreshTablesWithOrders_Click(object sender, RoutedEventArgs e)
        {
            string lastErrorMessage;
            var bulk = new IdeaBulkSql(true, true, false);
            if (bulk.OpenConnection(false))
            {
                bulk.Get($"SELECT ID, TableID FROM PosTickets WHERE Collected=0 AND CustomerType={(int)CustomerType.DineIn}");
                lastErrorMessage = "";
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        // A failed query leaves the cache untouched and skips the redraw; the
                        // error is shown by the second please-wait callback.
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        else
                        {
                            // Each ticket row yields one entry named by its TableID, so a table
                            // with two open tickets appears twice, which the Count > 0 test in
                            // DrawTables tolerates.
                            List<TableOnOrder> occupied = new List<TableOnOrder>();
                            foreach (DataRow row in e1.Result.Gets[0].Table.Rows)
                            {
                                occupied.Add(new TableOnOrder
                                {
                                    Name = row["TableID"].ToString(),
                                    IsOccupied = true
                                });
                            }
                            var serdata = JsonConvert.SerializeObject(occupied, Newtonsoft.Json.Formatting.Indented);
                            Functions.WriteServerCache("OccupiedTables", serdata, 86400);
                            // DrawTables opens its own connection and please-wait dialog, and
                            // rereads the cache just written.
                            DrawTables();
                        }                        
                    };
                    bulk.Execute();
                }, q =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                });
            }
        }
    }
    /// <summary>
    /// One table of a saved layout, stored as an element of the JSON array in DataStore.Data; X and
    /// Y are the canvas translation and TableType is the palette index.
    /// </summary>
    public class Table
    {
        public string Name { get; set; }
        public double X { get; set; } // X-coordinate
        public double Y { get; set; } // Y-coordinate
        public int TableType { get; set; }
        public bool IsRotated { get; set; }
        
    }
    /// <summary>
    /// Cache entry for a table with an open ticket; here only Name and IsOccupied are filled in.
    /// </summary>
    public class TableOnOrder : Table
    {
        public bool IsOccupied { get; set; }
        public int LastOrderID { get; set; }
    }
}
