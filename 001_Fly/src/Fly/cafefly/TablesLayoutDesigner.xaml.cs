/*
 * Edits one dining-area table layout stored as a JSON list of Table records in a DataStore row.
 * Palette items are dragged onto the canvas, each becoming a Grid with a picture and an editable
 * number box. A left drag moves a table, a right click turns it a quarter, and a selection adorner
 * offers a delete button. _Load rebuilds the canvas from the row with ID _Id. SaveButton_Click
 * reads the grids back, using Grid.Tag for rotation, the number box Tag for the palette index and
 * the TranslateTransform for position. The anchor and adorner fields are shared, so only one table
 * is selected or dragged at a time.
 */
using Privemex.Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Fly
{
    public partial class TablesLayoutDesigner : IdeaWindow, IBrowserDataWindow
    {
        /// <summary>
        /// ID of the DataStore row being edited; 0 makes Save insert a new row instead of updating.
        /// </summary>
        public int _Id { get; set; }
        public IdeaBrowser _BrowserRef { get; set; }
        /// <summary>
        /// Loads the layout row and adds its tables to the canvas. r is set inside the Results
        /// handler, so the returned value reflects the query only if that handler has already run
        /// when the method returns.
        /// </summary>
        public bool _Load()
        {
            string lastErrorMessage;
            bool r = false;
            var bulk = new IdeaBulkSql(true, true, false);
            if (bulk.OpenConnection(false))
            {
                bulk.Get($"SELECT ID, Name, StoreGUID, Data, Type, LastEditBranchID, LastEditUserID, LastEditEmployeeID, DateModified, IsActive FROM DataStore Where ID={_Id}");
                lastErrorMessage = "";
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }
                        // r turns true on any successful query, even when no row matches and the
                        // canvas stays empty.
                        r = true;
                        if(e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            string data = e1.Result.Gets[0].Table.Rows[0]["Data"].ToString();
                            List<Table> tables = JsonConvert.DeserializeObject<List<Table>>(data);
                            Engines.InvokeIfRequired(Dispatcher, () =>
                            {
                                RoomName._Text = e1.Result.Gets[0].Table.Rows[0]["Name"].ToString();
                                foreach(var table in tables)
                                {
                                    var tbi = TableListBox.Items[table.TableType];
                                    if (tbi != null)
                                    {
                                        Image img = (tbi as ListBoxItem)?.Content as Image;
                                        if (img != null)
                                        {
                                            Point p = new Point { X = table.X, Y = table.Y };
                                            AddTableToCanvas(p, img, table.TableType, table.Name, table.IsRotated);
                                        }
                                    }
                                }
                            }, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    };
                    bulk.Execute();
                }, q =>
                {
                    if(lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }                    
                });                
            }
            return r;
        }
        /// <summary>
        /// anchorPoint is the last pointer position of a drag, taken relative to the window root;
        /// currentPoint is the position from the latest move.
        /// </summary>
        private Point anchorPoint;
        private Point currentPoint;
        /// <summary>
        /// The single adorner currently shown and its layer, removed before another table is
        /// selected.
        /// </summary>
        private AdornerLayer _currentAdornerLayer;
        private Adorner _currentAdorner;
        IdeaMessage msg = new IdeaMessage();
        public TablesLayoutDesigner()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Starts a drag with the selected palette item itself as the data, which
        /// DiningAreaCanvas_Drop looks for by its ListBoxItem type.
        /// </summary>
        private void TableListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && TableListBox.SelectedItem != null)
            {
                DragDrop.DoDragDrop(TableListBox, TableListBox.SelectedItem, DragDropEffects.Move);
            }
        }

        private void DiningAreaCanvas_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListBoxItem)))
            {
                ListBoxItem item = e.Data.GetData(typeof(ListBoxItem)) as ListBoxItem;
                if (item != null)
                {

                    Image img = item.Content as Image;
                    Point position = e.GetPosition(DiningAreaCanvas);
                    // A new table takes the palette SelectedIndex as its type and is numbered one
                    // past the canvas child count, e.g. with three tables already placed it is
                    // named "4"; the drop point becomes its top-left offset.
                    AddTableToCanvas(position, img, TableListBox.SelectedIndex, (DiningAreaCanvas.Children.Count + 1).ToString(), false);
                }
            }
        }

        /// <summary>
        /// Builds one editable table: a Grid with the picture and a number box, plus handlers for
        /// selecting, dragging, rotating and clamping it to the canvas.
        /// </summary>
        void AddTableToCanvas(Point position, Image image, int TableType, string TableNumber, bool IsRotated)
        {
            Grid grid = new Grid();
            Image i = new Image();
            TranslateTransform transform = new TranslateTransform();            
            int currentAngle = 0;
            i.Source = image.Source;
            i.Height = 80;
            // Keeps the palette image's aspect ratio at height 80, e.g. an image 60 wide and 40
            // high becomes 120 by 80.
            i.Width = (image.Width / image.Height) * i.Height;
            grid.Width = double.NaN;
            grid.Height = double.NaN;
            grid.Children.Add(i);
            grid.Tag = 0;

            if (IsRotated)
            {
                // A table loaded as rotated starts at 90 degrees with Tag 1; currentAngle is
                // captured by the right-click handler, so later turns continue from there.
                currentAngle = (currentAngle + 90) % 360;
                var rt = new RotateTransform(currentAngle);
                i.LayoutTransform = rt;
                grid.Tag = 1;
            }
            // The box Text becomes the table Name and its Tag carries TableType for Save to read
            // back; MaxLength limits names to three characters.
            IdeaTextbox tableNumberBox = new IdeaTextbox { 
                Text = TableNumber, 
                _DefaultValueIfNull = TableNumber,
                MaxLength = 3,
                FontWeight = FontWeights.Bold, 
                FontSize = 12,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                TextAlignment = System.Windows.TextAlignment.Center,
                Width = 32,
                Tag = TableType
            };
            grid.Children.Add(tableNumberBox);

            // Pressing on the picture records the anchor, captures the mouse so moves keep
            // arriving outside the picture, and moves the adorner to this grid.
            i.MouseLeftButtonDown += (sender, e) =>
            {
                anchorPoint = e.GetPosition(null);
                i.CaptureMouse();

                if (_currentAdornerLayer != null && _currentAdorner != null)
                {
                    _currentAdornerLayer.Remove(_currentAdorner);
                }

                _currentAdornerLayer = AdornerLayer.GetAdornerLayer(grid);
                if (_currentAdornerLayer != null)
                {
                    _currentAdorner = new TableAdorner(grid);
                    _currentAdornerLayer.Add(_currentAdorner);
                }
                e.Handled = true;
            };

            // Each right click turns the picture another 90 degrees, wrapping from 270 back to 0,
            // and flips the Tag, so the Tag is 1 after an odd number of turns.
            i.MouseRightButtonDown += (s, e) =>
            {
                currentAngle = (currentAngle + 90) % 360;
                var rt = new RotateTransform(currentAngle);
                i.LayoutTransform = rt;
                if(grid.Tag.ToInt() == 0)
                {
                    grid.Tag = 1;
                }
                else
                {
                    grid.Tag = 0;
                }
            };

            i.MouseMove += (sender, e) =>
            {
                // Moves count only while captured; the adorner is hidden during the drag and the
                // transform shifts by the pointer delta, e.g. anchor (100, 50) to (110, 45) moves
                // the table 10 right and 5 up.
                if (i.IsMouseCaptured)
                {
                    if (_currentAdornerLayer != null && _currentAdorner != null)
                    {
                        _currentAdornerLayer.Remove(_currentAdorner);
                    }
                    currentPoint = e.GetPosition(null);
                    transform.X += currentPoint.X - anchorPoint.X;
                    transform.Y += currentPoint.Y - anchorPoint.Y;
                    anchorPoint = currentPoint;
                }
            };

            i.MouseLeftButtonUp += (sender, e) =>
            {
                if (i.IsMouseCaptured)
                {
                    // The right and bottom edges are clamped before the left and top, so a table
                    // larger than the canvas ends at 0; e.g. canvas 800 wide, grid 120 wide, X 750
                    // becomes 680.
                    i.ReleaseMouseCapture();

                    // Ensure the grid stays within canvas boundaries
                    if (transform.X + grid.ActualWidth > DiningAreaCanvas.ActualWidth)
                    {
                        transform.X = DiningAreaCanvas.ActualWidth - grid.ActualWidth;
                    }

                    if (transform.Y + grid.ActualHeight > DiningAreaCanvas.ActualHeight)
                    {
                        transform.Y = DiningAreaCanvas.ActualHeight - grid.ActualHeight;
                    }

                    if (transform.X < 0)
                    {
                        transform.X = 0;
                    }

                    if (transform.Y < 0)
                    {
                        transform.Y = 0;
                    }
                    // Handling the release keeps DiningAreaCanvas_MouseLeftButtonUp from removing
                    // the adorner after a click on the table.
                    e.Handled = true;
                }
            };
            transform.X = position.X;
            transform.Y = position.Y;
            i.Tag = transform;
            grid.RenderTransform = transform;
            DiningAreaCanvas.Children.Add(grid);            
        }

        /// <summary>
        /// Rebuilds the Table list from the canvas and writes it as JSON; a failed room-name check
        /// or an empty canvas returns without saving.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            string lastErrorMessage;
            if (!Engines.IsVaildated(RoomName, controlsValidationEnum.sString, RoomName))
            {
                return;
            }
            List<Table> tables = new List<Table>();
            foreach (var child in DiningAreaCanvas.Children)
            {
                if (child is Grid grid)
                {                    
                    Image image = null;
                    IdeaTextbox textbox = null;
                    // Only grids holding both an Image and an IdeaTextbox and placed by a
                    // TranslateTransform are saved; if a grid held several of either, the last one
                    // found is used.
                    foreach(var innerChild in grid.Children)
                    {
                        var img = innerChild as Image;
                        if(img != null)
                        {
                            image = img;
                        }
                        var itb = innerChild as IdeaTextbox;
                        if(itb != null)
                        {
                            textbox = itb;
                        }
                    }
                    if (grid.RenderTransform is TranslateTransform transform && image != null && textbox != null)
                    {                        
                        bool IsRotated = false;
                        if (grid.Tag.ToInt() == 1)
                        {
                            IsRotated = true;
                        }                        
                        tables.Add(new Table
                        {
                            X = transform.X,
                            Y = transform.Y,
                            Name = textbox.Text,
                            TableType = textbox.Tag.ToInt(),
                            IsRotated = IsRotated
                        });
                    }
                }
            }
            if (tables.Count == 0)
                return;
            var data = JsonConvert.SerializeObject(tables, Newtonsoft.Json.Formatting.None);
            // Single quotes are doubled because the name and the JSON are placed inside quoted SQL
            // literals.
            var roomName = (RoomName._Text ?? "").Replace("'", "''");
            var sqlData = data.Replace("'", "''");
            var bulk = new IdeaBulkSql(true, true, true);
            if (bulk.OpenConnection(false))
            {
                // _Id 0 inserts a new row with a fresh StoreGUID; otherwise the existing row is
                // updated in place.
                if(_Id == 0)
                {
                    bulk.Exec($"INSERT INTO DataStore (Name, StoreGUID, Data, Type, LastEditBranchID, LastEditUserID, LastEditEmployeeID, DateModified, IsActive) VALUES ('{roomName}', '{Guid.NewGuid()}', '{sqlData}', 'Tabls', {Settings.BranchCurrent.ID}, {Users.CurrentUser.Id}, Null, '<LocalTime>', 1)");
                }
                else
                {
                    bulk.Exec($"UPDATE DataStore SET Name='{roomName}', Data='{sqlData}', LastEditBranchID={Settings.BranchCurrent.ID}, LastEditUserID={Users.CurrentUser.Id}, LastEditEmployeeID=Null, DateModified='<LocalTime>', IsActive=1 Where ID={_Id}");
                }
                lastErrorMessage = "";
                // The window closes only when the work finishes without a stored error; on failure
                // it stays open, so the layout on the canvas is kept.
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += (s1, e1) =>
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }                        
                    };
                    bulk.Execute();
                }, q =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                    else
                    {
                        Engines.InvokeIfRequired(Dispatcher, () => this.Close(), System.Windows.Threading.DispatcherPriority.Normal);
                    }
                });
            }
        }
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Releasing on empty canvas hides the selection; releases that end a drag on a table are
        /// handled earlier and do not reach here.
        /// </summary>
        private void DiningAreaCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_currentAdornerLayer != null && _currentAdorner != null)
            {
                _currentAdornerLayer.Remove(_currentAdorner);
            }
        }
    }

    /// <summary>
    /// Selection marker for a table grid: an orange frame drawn around it and a small delete button
    /// beside its bottom-right corner.
    /// </summary>
    public class TableAdorner : Adorner
    {
        /// <summary>
        /// Holding the button in a VisualCollection and exposing it through VisualChildrenCount and
        /// GetVisualChild is what lets WPF render it and hit-test it.
        /// </summary>
        private VisualCollection visualChildren;
        private Button deleteButton = new Button { Width = 20, Height = 28, FontSize = 8, Content = "x", ToolTip = "delete".Translate() };

        public TableAdorner(FrameworkElement targetElement) : base(targetElement)
        {
            visualChildren = new VisualCollection(this);
            deleteButton.Click += (sender2, e2) =>
            {
                // Delete removes the grid from its parent, which must be a Canvas; a removed table
                // is not saved, because Save walks only the canvas children.
                var ccontrol = (Canvas)targetElement.Parent;
                ccontrol.Children.Remove(targetElement);
            };
            visualChildren.Add(deleteButton);
        }
        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }
        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            var rec = new Rect(AdornedElement.RenderSize);

            // Places the button 2 pixels right of the grid with its bottom aligned to the grid's
            // bottom, e.g. a 120 by 80 grid gets the button at (122, 52).
            deleteButton.Arrange(new Rect(rec.Right + 2, rec.Bottom - deleteButton.Height, deleteButton.Width, deleteButton.Height));

            return finalSize;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            var rec = new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRectangle(null, new Pen(Brushes.DarkOrange, 2), rec);
        }
    }
}
