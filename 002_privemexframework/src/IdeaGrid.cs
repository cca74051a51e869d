/*
 * Extends the WPF DataGrid so that its contents live in a private DataTable, bound through that
 * table's DefaultView. Callers read and write cells by row index plus either a column index or a
 * column identifier. Columns come from one of two paths. The builder methods (_AddColumn,
 * _AddCheckBoxColumn, _AddCalculatedColumn) add a grid column and a matching DataColumn in the
 * same order and set UsingBuilder, so a later _DataSource assignment copies rows into those
 * columns. Without builder columns, _DataSource adopts the caller's table and auto-generates
 * columns. RowID and ColumnID hold the current position: CurrentCellChanged writes them, while
 * focus handling, keyboard shortcuts and the index accessors read them. Whenever the view has a
 * RowFilter or Sort, row indexes refer to view order rather than table order.
 */
using Privemex.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Button = System.Windows.Controls.Button;
using DataGrid = System.Windows.Controls.DataGrid;
using Binding = System.Windows.Data.Binding;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;

namespace Privemex.Framework
{
    public class IdeaGrid : DataGrid
    {
        //Variables
        public delegate void CheckboxClicked(int Row, String ColumnIdentifier, ref bool Cancel);
        /// <summary>
        /// Raised from two places: the mouse-up handler when the stored column is an
        /// IdeaCheckBoxColumn, and the Space key handler for the first checkbox column added.
        /// </summary>
        public event CheckboxClicked _OnCheckboxClicked;

        /// <summary>
        /// Receives the changed row's position in the table's Rows collection, not its position in
        /// the filtered or sorted view.
        /// </summary>
        public delegate void RowValueChanged(int rowID);
        public event RowValueChanged _OnRowValueChanged;
        /// <summary>
        /// Backing fields for the brush properties whose getters return a plain field rather than a
        /// dependency property value: _RowForeground, _HeaderBackground, _HeaderForeground and
        /// _GridBackground.
        /// </summary>
        Brush RowForeGround, HeaderBackground, headerForeground, Gridbackground;
        /// <summary>
        /// Stored column position, returned by _SelectedColumn. CurrentCellChanged fills it with
        /// the column's DisplayIndex, and other code then uses it as an index into Columns.
        /// </summary>
        int ColumnID = new int();
        /// <summary>
        /// Stored row position, returned by _SelectedRow. It is written by CurrentCellChanged, by
        /// the _SelectedRow setter once a row container exists, and reset to 0 by Refoucse.
        /// </summary>
        int RowID = new int();
        /// <summary>
        /// Set to true by every builder method. It decides whether _DataSource copies incoming rows
        /// into the existing columns (true) or replaces the table (false); only the replacement
        /// branch sets it back to false.
        /// </summary>
        Boolean UsingBuilder = false;
        /// <summary>
        /// The table shown by the grid. The constructor replaces this initializer's table with a
        /// fresh one and attaches RowChanged to that instance; a table adopted through the
        /// non-builder branch of _DataSource is not subscribed there.
        /// </summary>
        DataTable _dataSource = new DataTable();
        DataTable _rowsToUpdat = new DataTable();
        /// <summary>
        /// Snapshot of the rows as they stood at the end of the last _DataSource assignment,
        /// holding a copy of each row's values in a table of the same schema.
        /// </summary>
        DataTable _rowsToSave = new DataTable();
        int _rows;
        /// <summary>
        /// Backing value for _AutoColumnAligment; it is re-applied whenever a table is adopted and
        /// again after auto-generation.
        /// </summary>
        Boolean _autoColumnAligment =false;

        //DependencyProperty
        public static readonly DependencyProperty AlternatRowProperty =
            DependencyProperty.Register("_AlterRowColorIsActive", typeof(bool), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._AlterRowColorIsActive = (bool)e.NewValue)
            );

        /// <summary>
        /// Default LightGray. The change callback forwards the brush to _AlterRowColor only while
        /// alternation is active, so a value set while it is off stays stored here but does not
        /// reach AlternatingRowBackground.
        /// </summary>
        public static readonly DependencyProperty AlternatRowColorProperty =
        DependencyProperty.Register("_AlterRowColor ", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) =>
            {
                // Alternation is tested before forwarding the brush, because the _AlterRowColor
                // setter itself drops values while alternation is off.
                if (((IdeaGrid)d)._AlterRowColorIsActive)
                    ((IdeaGrid)d)._AlterRowColor = (Brush)e.NewValue;
            }));

        /// <summary>
        /// Change callback forwards to _RowBackground, which copies the brush into the grid's
        /// RowBackground.
        /// </summary>
        public static readonly DependencyProperty DefultRowColorProperty =
        DependencyProperty.Register("_RowBackground", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._RowBackground = (Brush)e.NewValue));

        /// <summary>
        /// Change callback forwards to _RowForeground, which sets the whole grid's Foreground. The
        /// CLR getter returns the field, not this property's value.
        /// </summary>
        public static readonly DependencyProperty RowForegroundProperty =
        DependencyProperty.Register("_RowForeground", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._RowForeground = (Brush)e.NewValue));

        /// <summary>
        /// Change callback forwards to _HeaderBackground. That setter layers a new style over the
        /// existing row-header and column-header styles on every change.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
        DependencyProperty.Register("_HeaderBackground", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._HeaderBackground = (Brush)e.NewValue));

        /// <summary>
        /// Change callback forwards to _HeaderForeground. Like the background, each change adds
        /// another layer over the existing header styles.
        /// </summary>
        public static readonly DependencyProperty HeaderForegroundProperty =
        DependencyProperty.Register("_HeaderForeground", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._HeaderForeground = (Brush)e.NewValue));

        /// <summary>
        /// Change callback forwards to _GridBackground, which sets Background on the grid itself.
        /// </summary>
        public static readonly DependencyProperty GridBackgroundProperty =
        DependencyProperty.Register("_GridBackground", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._GridBackground = (Brush)e.NewValue));
  
       /// <summary>
       /// Default Blue. Changing it replaces the grid-wide CellStyle. Builder columns carry their
       /// own CellStyle, created with the value current when the column was added, so set this
       /// before adding columns.
       /// </summary>
       public static readonly DependencyProperty SelectedCellBackgroundColorProperty =
        DependencyProperty.Register("_SelectedCellBackgroundColor", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.Blue, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._SelectedCellBackgroundColor = (Brush)e.NewValue));
       /// <summary>
       /// Default Black. Changing it layers a selected-foreground trigger onto every existing
       /// column's CellStyle; builder columns added later take the value current at their creation.
       /// </summary>
       public static readonly DependencyProperty SelectedCellForegroundColorProperty =
        DependencyProperty.Register("_SelectedCellForegroundColor", typeof(Brush), typeof(IdeaGrid),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender,
            (d, e) => ((IdeaGrid)d)._SelectedCellForegroundColor = (Brush)e.NewValue));

        // Constructor
        public IdeaGrid()
        {
            _initialThems();

            // Columns come from the builder methods. The non-builder branch of _DataSource turns
            // auto-generation back on.
            AutoGenerateColumns = false;
            this.RowHeight = 36;
            IsReadOnly = true;
            this.Visibility = Visibility.Visible;
            // Built-in sorting is off. Header clicks instead sort the DefaultView in the mouse-up
            // handler, and only when _AllowSorting is true.
            CanUserSortColumns = false;
            // Only column headers are shown, so the 1-based numbers that LoadingRow writes into
            // row headers stay hidden unless this is changed.
            HeadersVisibility = DataGridHeadersVisibility.Column;

            AutoGeneratedColumns += IdeaGrid_AutoGeneratedColumns;
            this.PreviewMouseUp += new MouseButtonEventHandler(IdeaGrid_PreviewMouseUp);
            CurrentCellChanged += new EventHandler<EventArgs>(IdeaGrid_CurrentCellChanged);

            // Numbers each row as it is loaded; see the handler.
            LoadingRow += new EventHandler<DataGridRowEventArgs>(IdeaGrid_LoadingRow);
            // Focus entering the grid re-applies the stored RowID/ColumnID as the current and
            // selected cell.
            this.GotKeyboardFocus += IdeaGrid_GotKeyboardFocus;
            this.PreviewKeyDown += IdeaGrid_PreviewKeyDown;
            SelectedCellsChanged += IdeaGrid_SelectedCellsChanged;
            Loaded += IdeaGrid_Loaded;
            // Replaces the field-initializer table so that the RowChanged subscription on the next
            // line belongs to the instance actually bound later.
            _dataSource = new DataTable();
            _dataSource.RowChanged += new DataRowChangeEventHandler(_dataSource_RowChanged);


            // With Tab navigation set to Once, Tab enters the grid once and the next Tab leaves
            // it; arrow keys are contained so they never move focus out of the grid.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Once);
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Contained);
            KeyboardNavigation.SetIsTabStop(this, true);

        }

        //Events
        private void _dataSource_RowChanged(object s1, DataRowChangeEventArgs e1)
        {
            // DataRowCollection.IndexOf gives the row's table position, or -1 if the row is not in
            // this table.
            this._OnRowValueChanged?.Invoke(((DataTable)s1).Rows.IndexOf(e1.Row));
        }

        void IdeaGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Without columns, indexing Columns by _SelectedColumn below would fail.
            if (Columns.Count == 0)
                return;
            // Checks the stored column, not the column under the pointer. Builder columns set
            // CanUserReorder false, which keeps the stored DisplayIndex equal to the collection
            // index used here.
            if (Columns[_SelectedColumn] is IdeaCheckBoxColumn && !(e.OriginalSource as DependencyObject is DataGridColumnHeader))
            {
                string columnIdentifier = (Columns[_SelectedColumn] as IdeaCheckBoxColumn).columnIdentifier;
                Boolean cancel = false;
                // The row index passed is the stored RowID, which CurrentCellChanged has already
                // updated for the click.
                this._OnCheckboxClicked?.Invoke(_SelectedRow, columnIdentifier, ref cancel);
                if (cancel)
                {
                    e.Handled = true;
                    return;
                }
            }
            
            // _AllowSorting is a plain auto-property and starts false, so header sorting is off
            // until a caller enables it.
            if (!_AllowSorting)
                return;
            DependencyObject source = e.OriginalSource as DependencyObject;
            // Climbs the visual tree from the element that was clicked to the nearest cell or
            // column header; reaching the root yields null and ends the handler.
            while (source != null && !(source is DataGridCell) && !(source is DataGridColumnHeader))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            if (source == null)
                return;
            if (source is DataGridColumnHeader)
            {

                DataGridColumnHeader header = (source as DataGridColumnHeader);
                // Requires a bound column with a Binding. Square brackets are removed from the
                // binding path, for example "[Name]" becomes "Name", so the result can be used as
                // a DataView sort column.
                var sortColumn = ((header.Column as DataGridBoundColumn).Binding as System.Windows.Data.Binding).Path.Path.Replace("[","").Replace("]", "");
                // if the sort direction  is Ascending change it to Descending
                if (header.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                {
                    // Only an Ascending header flips to Descending; an unsorted or Descending
                    // header goes to Ascending. Repeated clicks therefore run none → ASC → DESC →
                    // ASC.
                    header.Column.SetValue(DataGridColumn.SortDirectionProperty, ListSortDirection.Descending);
                    // A non-empty Sort makes _IsFilterd true, so from now on every index-based
                    // accessor addresses rows in the sorted view order.
                    _DataSource.DefaultView.Sort = sortColumn + " DESC";
                }
                else// else change it to Ascending
                {
                    header.Column.SetValue(DataGridColumn.SortDirectionProperty, ListSortDirection.Ascending);
                    _DataSource.DefaultView.Sort = sortColumn + " ASC";
                }
            }
        }

        void IdeaGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            // Assigning the property to itself runs its setter, which adds the selected-foreground
            // trigger to every column, including the newly generated ones.
            this._SelectedCellForegroundColor = this._SelectedCellForegroundColor;
        }

        void IdeaGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, restores the selection from RowID: the whole row in FullRow mode, otherwise
            // keyboard focus on the stored cell.
            if (SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                // Null when the row container is not realized. In that case the SelectedItem
                // already set through SelectedIndex is kept.
                var row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(_SelectedRow);
                this.SelectedItems.Clear();
                SelectedIndex = _SelectedRow;
                SelectedItem = row != null ? row.Item : SelectedItem;
                this.SelectedItems.Add(SelectedItem);
            }
            else
            {
                if (this.Items.Count > 0 && Columns.Count > 0)
                {
                    // Needs both items and columns. RowID and ColumnID are 0 at first, so a fresh
                    // grid focuses the top-left cell.
                    var cell = GetDataGridCell(new DataGridCellInfo(this.Items[_SelectedRow], Columns[_SelectedColumn]));

                    if (cell != null)
                    {
                        Keyboard.Focus(cell);
                        cell.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// Sends the selection back to the first row and first column. The fields are zeroed first,
        /// so the _SelectedRow and _SelectedColumn reads below both return 0 and the cell looked up
        /// is (0,0), matching CurrentCell.
        /// </summary>
        private void Refoucse()
        {
            ColumnID = 0; RowID = 0;
            if (SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                var row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(_SelectedRow);
                this.SelectedItems.Clear();
                SelectedIndex = _SelectedRow;
                SelectedItem = row;
                this.SelectedItems.Add(SelectedItem);
            }
            else
            {
                if (this.Items.Count > 0 && Columns.Count > 0)
                {
                    // GetDataGridCell returns null when the row is virtualized; in that case the
                    // grid itself is focused instead, below.
                    var cell = GetDataGridCell(new DataGridCellInfo(this.Items[_SelectedRow], Columns[_SelectedColumn]));
                    Keyboard.Focus(cell);
                    CurrentCell = new DataGridCellInfo(Items[0], Columns[0]);
                    this.SelectedCells.Clear();
                    this.SelectedCells.Add(new DataGridCellInfo(Items[0], Columns[0]));
                    if (cell != null)
                    {
                        cell.Focus();
                    }
                    else
                        this.Focus();
                }
            }
        }
         
        private void IdeaGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the cell container through its content: the generated content's Parent is the
        /// DataGridCell. It returns null for a column-less info or when the content is not
        /// generated, for example when the row is scrolled out of view.
        /// </summary>
        private DataGridCell GetDataGridCell(DataGridCellInfo cellInfo)
        {
            if (cellInfo.Column == null)
                return null;
            var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null)
                return (DataGridCell)cellContent.Parent;
            else return null;
        }
        /// <summary>
        /// Depth-first walk of the visual tree that yields each matching element before its own
        /// descendants; a null root yields nothing. The Enter key uses it to search a window for
        /// buttons.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
    where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree and returns the first ancestor of type T, or null once it
        /// passes the root without finding one.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            //we've reached the end of the tree
            if (parentObject == null) return null;
            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }

        private void IdeaGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key handling needs at least one item and one column, because every branch indexes
            // Items or Columns.
            if (this.Items.Count > 0 && Columns.Count > 0)
            {

                switch (e.Key)
                {

                    case Key.Space:
                        {
                            // Space always acts on the first checkbox column ever added, whichever
                            // column is selected, and only if that column was created clickable.
                            if (firstCheckBoxColumn != null && firstCheckBoxColumn.isclickable)
                            {
                                Boolean cancel = false;
                                this._OnCheckboxClicked?.Invoke(_SelectedRow, firstCheckBoxColumn.columnIdentifier, ref cancel);
                                if (cancel)
                                {
                                    e.Handled = true;
                                    return;
                                }
                                // Compares the cell's string form. "False" becomes "True", while
                                // anything else, including "True" and DBNull (which reads as an
                                // empty string), becomes "False".
                                if (this._GetCellValue(_SelectedRow, firstCheckBoxColumn.columnIdentifier) == "False")
                                {
                                    this._SetCellValue(_SelectedRow, firstCheckBoxColumn.columnIdentifier, "True");
                                }
                                else
                                {
                                    this._SetCellValue(_SelectedRow, firstCheckBoxColumn.columnIdentifier, "False");
                                }
                            }
                        }
                        break;
                    case Key.Enter:
                        // Enter searches the containing Window depth-first and raises Click on the
                        // first button that is both IsDefault and enabled. With no such button, or
                        // no window ancestor, the key is left unhandled.
                        foreach (Button b in FindVisualChildren<Button>(FindParent<Window>(this)))
                        {
                            if (b.IsDefault && b.IsEnabled)
                            {
                                b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                e.Handled = true;
                                break;
                            }
                        }
                        break;
                    case Key.Tab:
                        {
                            // Moves the current cell to the last column of the stored row. In Cell
                            // mode it then focuses whatever PredictFocus reports to the right, if
                            // anything; the key is not marked handled.
                            CurrentCell = new DataGridCellInfo(this.Items[_SelectedRow], Columns[Columns.Count - 1]);
                            if (SelectionUnit == DataGridSelectionUnit.Cell)
                            {
                                DependencyObject o= this.PredictFocus(FocusNavigationDirection.Right);
                                if(o!=null)
                                    (o as UIElement).Focus();
                            }
                        }
                        break;
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                        // Arrow keys pull keyboard focus onto the first selected cell. Because the
                        // key is not handled here, the built-in grid navigation still runs
                        // afterwards.
                        if (SelectedCells.Count > 0 )
                            Keyboard.Focus(this.GetDataGridCell(SelectedCells.First()));
                        break;
                }
            }
        }

        void IdeaGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Re-applies the stored row and column, so focus returning to the grid restores the
            // previous cell selection.
            _MoveTextBox(RowID, ColumnID);
        }
        private void IdeaGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (CurrentCell.Column != null)
            {
                // The row comes from the current item's position in Items (view order); the column
                // is its DisplayIndex.
                var row = Items.IndexOf(CurrentItem);
                var column = CurrentCell.Column.DisplayIndex;
                ColumnID = column;
                // IndexOf returns -1 when CurrentItem is not in Items; the row then falls back to
                // the last index, for example 4 when there are 5 items.
                if (row == -1)
                    RowID = (Items.Count - 1);
                else
                    RowID = row;
            }
        }

        void IdeaGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based: the row at index 0 shows 1. Only rows being loaded are
            // renumbered, which is why _DeleteRowCurrent renumbers realized rows itself.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        private void ideaDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (DataGridColumn c in Columns)
            {
                if (c is IdeaCustomControle)
                {
                    IdeaCustomControle k = c as IdeaCustomControle;
                    if (k.Stretch)
                    {
                        c.Width = new DataGridLength(k.BeginStretchWidth, DataGridLengthUnitType.Star);
                    }
                }
            }
        }

        //Properties
        public Boolean _AlterRowColorIsActive
        {
            get { return (Boolean)GetValue(AlternatRowProperty); }
            set
            {
                SetValue(AlternatRowProperty, value);
                // AlternationCount 2 alternates between RowBackground and
                // AlternatingRowBackground; 0 turns alternation off.
                if (value)
                    AlternationCount = 2;
                else AlternationCount = 0;
            }
        }
        public double _HeaderRowHeight
        {
            get { return this.ColumnHeaderHeight; }
            set { this.ColumnHeaderHeight = value; }
        }
        public Brush _AlterRowColor
        {
            get { return (Brush)GetValue(AlternatRowColorProperty); }
            set
            {
                // While alternation is off the assignment is dropped entirely, so set
                // _AlterRowColorIsActive to true before assigning the brush.
                if (_AlterRowColorIsActive == true)
                {
                    SetValue(AlternatRowColorProperty, value);
                    AlternatingRowBackground = value;
                }
            }
        }
        /// <summary>
        /// Stores the brush in the dependency property and applies it as the RowBackground of every
        /// row.
        /// </summary>
        public Brush _RowBackground
        {
            get { return (Brush)GetValue(DefultRowColorProperty); }
            set
            {
                SetValue(DefultRowColorProperty, value);
                this.RowBackground = value;
            }
        }
        /// <summary>
        /// Applies to the whole grid's Foreground, not only to rows; the getter returns the last
        /// brush assigned here.
        /// </summary>
        public Brush _RowForeground
        {
            get { return this.RowForeGround; }
            set { this.RowForeGround = value; this.Foreground = value; }
        }

        public Brush _HeaderBackground
        {
            get { return this.HeaderBackground; }
            set
            {

                // Each assignment wraps the previous RowHeaderStyle and ColumnHeaderStyle through
                // BasedOn instead of replacing them, so repeated changes stack layers, with the
                // newest setter winning.
                this.HeaderBackground = value;
                Style rw = new Style();
                rw.Setters.Add(new Setter(Control.BackgroundProperty, value));
                if (this.RowHeaderStyle != null)
                    rw.BasedOn = this.RowHeaderStyle;
                this.RowHeaderStyle = rw;

                // A builder column copies ColumnHeaderStyle into its own HeaderStyle when it is
                // added, and a column's HeaderStyle takes precedence, so header colours set after
                // adding columns do not reach those columns.
                Style st = new Style(typeof(DataGridColumnHeader));
                st.Setters.Add(new Setter(Control.BackgroundProperty, value));
                st.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
                // The border brush is looked up with FindResource under the key "DataGridBorder",
                // which throws if that resource cannot be found from this grid.
                st.Setters.Add(new Setter(Control.BorderBrushProperty, (SolidColorBrush)FindResource("DataGridBorder")));
                if (this.ColumnHeaderStyle != null)
                    st.BasedOn = this.ColumnHeaderStyle;
                this.ColumnHeaderStyle = st;
            }
        }
        /// <summary>
        /// Same layering as _HeaderBackground, but for the foreground; it reaches only columns
        /// added after the assignment.
        /// </summary>
        public Brush _HeaderForeground
        {
            get { return headerForeground; }
            set
            {
                this.headerForeground = value;
                Style rw = new Style();
                rw.Setters.Add(new Setter(Control.ForegroundProperty, value));
                if (this.RowHeaderStyle != null)
                    rw.BasedOn = this.RowHeaderStyle;
                this.RowHeaderStyle = rw;

                Style st = new Style(typeof(DataGridColumnHeader));
                st.Setters.Add(new Setter(Control.ForegroundProperty, value));
                if (this.ColumnHeaderStyle != null)
                    st.BasedOn = this.ColumnHeaderStyle;
                this.ColumnHeaderStyle = st;
            }
        }

        /// <summary>
        /// Sets the grid's own Background and remembers the brush for the getter.
        /// </summary>
        public Brush _GridBackground
        {
            get { return Gridbackground; }
            set { this.Background = value; Gridbackground = value; }
        }

        public Brush _SelectedCellBackgroundColor
        {
            get { return (Brush)GetValue(SelectedCellBackgroundColorProperty); }
            set
            {
                SetValue(SelectedCellBackgroundColorProperty, value);
                // Replaces the grid-wide CellStyle with a single IsSelected trigger; unlike the
                // foreground setter it does not build on the previous style.
                Style dgCellStyle = new Style();
                dgCellStyle.TargetType = typeof(DataGridCell);
                Trigger trigColour = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
                trigColour.Setters.Add(new Setter(Control.BackgroundProperty, value));
                dgCellStyle.Triggers.Add(trigColour);
                this.CellStyle = dgCellStyle;

            }
        }
        public Brush _SelectedCellForegroundColor
        {
            get { return (Brush)GetValue(SelectedCellForegroundColorProperty); }
            set
            {
                SetValue(SelectedCellForegroundColorProperty, value);
                // The foreground trigger is layered onto each existing column's CellStyle through
                // BasedOn, so earlier alignment and colour setters on that column survive.
                if (Columns.Count > 0)
                {
                    foreach (DataGridColumn c in this.Columns)
                    {
                        Style dgCellStyle = new Style();
                        dgCellStyle.TargetType = typeof(DataGridCell);
                        Trigger trigColour = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
                        trigColour.Setters.Add(new Setter(Control.ForegroundProperty, value));
                        dgCellStyle.Triggers.Add(trigColour);
                        if (c.CellStyle != null)
                            dgCellStyle.BasedOn = c.CellStyle;
                        c.CellStyle = dgCellStyle;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the last value read by a _GetCellValue overload. When a lookup assigns nothing,
        /// the overload returns this previous value.
        /// </summary>
        public string CellContent { get; private set; }
        public Boolean _AllowSorting { get; set; }

        /// <summary>
        /// The row count is the table's row count, not the number of visible rows after a filter.
        /// </summary>
        public int _Rows
        {
            get { return _dataSource.Rows.Count; }
            set
            {
                // Resizing needs columns; with none, a message box is shown and nothing changes.
                if (this.Columns.Count < 1)
                {
                    System.Windows.MessageBox.Show("There is no columns");
                    return;
                }
                // The resize is handed to Engines.InvokeIfRequired along with this grid's
                // Dispatcher.
                Engines.InvokeIfRequired(Dispatcher, () =>
                {
                    // Shrinking removes rows from the end: 5 rows set to 3 removes indexes 4 and
                    // then 3. Growing adds blank rows from NewRow, so each column's DefaultValue
                    // applies; 3 set to 5 adds two rows.
                    if (_dataSource.Rows.Count > value)
                    {
                        for (int i = (_dataSource.Rows.Count - 1); i >= value; i--)
                            _dataSource.Rows.Remove(_dataSource.Rows[i]);
                    }
                    else if (_dataSource.Rows.Count < value)
                    {
                        for (int i = _dataSource.Rows.Count; i < value; i++)
                        {
                            DataRow r = _dataSource.NewRow();
                            _dataSource.Rows.Add(r);
                        }
                    }
                }, DispatcherPriority.Normal);
                _rows = value;
            }
        }

        /// <summary>
        /// Depth-first search that returns the first visual descendant of type T, or null.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        private DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    /* if the row has been virtualized away, call its ApplyTemplate() method 
                     * to build its visual tree in order for the DataGridCellsPresenter
                     * and the DataGridCells to be created */
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        /* bring the column into view
                         * in case it has been virtualized away */
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }
        /// <summary>
        /// Reads the stored row. The setter ignores an empty grid or an out-of-range value: with 10
        /// items, 12 or -1 changes nothing.
        /// </summary>
        public int _SelectedRow
        {
            get { return RowID; ; }
            set
            {
                if (this.Items.Count == 0)
                    return;
                if (value < 0 || value > this.Items.Count - 1)
                    return;
                var item = Items[value];
                ScrollIntoView(item);
                UpdateLayout();
                this.Focus();
                this.SelectedItem = item;
                // If the row container is not realized after the first scroll, it scrolls again
                // before checking.
                if (!(ItemContainerGenerator.ContainerFromIndex(value) is DataGridRow))
                {
                    ScrollIntoView(item);

                    ItemContainerGenerator.ContainerFromIndex(value);
                }
                // RowID is updated only when a row container exists for the index; otherwise the
                // item stays selected but the stored row keeps its old value.
                if (ItemContainerGenerator.ContainerFromIndex(value) is DataGridRow)
                    RowID = value;

            }
        }
        /// <summary>
        /// Values past the end are clamped to the last column: with 4 columns, 9 becomes 3. In Cell
        /// mode the target cell becomes the current cell, the only selected cell and the keyboard
        /// focus; this needs at least one item, because Items[_SelectedRow] is read.
        /// </summary>
        public int _SelectedColumn
        {
            get { return ColumnID; }
            set
            {
                if (Columns.Count <= value)
                    value = Columns.Count - 1;
                if (SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    this.Focus();
                    CurrentCell = new DataGridCellInfo(Items[_SelectedRow], Columns[value]);
                    this.SelectedCells.Clear();
                    this.SelectedCells.Add(CurrentCell);
                    Keyboard.Focus(GetDataGridCell(SelectedCells.First()));

                }
                ColumnID = value;

            }
        }

        public Boolean _AutoColumnAligment
        {
            get
            {
                return _autoColumnAligment;
            }
            set
            {
                // Pairs grid columns with table columns by position (counter). String-typed table
                // columns get left-aligned cells and headers; every other type is centered.
                if (value)
                {
                    // Adjust Content
                    int counter = 0;
                    foreach (DataGridColumn c in this.Columns)
                    {
                        if (value)
                        {
                            // Relies on the table having at least as many columns as the grid, in
                            // the same order, as the builder methods keep them.
                            if (_dataSource.Columns[counter].DataType == typeof(string))
                            {
                                Style rw = new Style { TargetType = typeof(DataGridCell) };
                                if (c.CellStyle != null)
                                    rw.BasedOn = c.CellStyle;
                                rw.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, TextAlignment.Left));
                                c.CellStyle = rw;

                                // The new header style is based on the column's current
                                // HeaderStyle, so each application adds another layer over it.
                                Style clmstyle = new Style(typeof(DataGridColumnHeader), c.HeaderStyle);
                                clmstyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Left));
                                c.HeaderStyle = clmstyle;
                            }
                            else
                            {
                                Style rw = new Style { TargetType = typeof(DataGridCell) };
                                rw.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, TextAlignment.Center));
                                if (c.CellStyle != null)
                                    rw.BasedOn = c.CellStyle;
                                c.CellStyle = rw;

                                Style clmstyle = new Style(typeof(DataGridColumnHeader), c.HeaderStyle);
                                clmstyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center));
                                c.HeaderStyle = clmstyle;

                            }
                        }
                        counter++;
                    }
                }

                // Refoucse runs even when the value is false, so any assignment to this property
                // moves the selection back to the first row and column.
                _autoColumnAligment = value;
                Refoucse();
            }
        }
         
        public Boolean _columnsSizeFitContent = false;
        /// <summary>
        /// Setting true freezes every column at its measured width; the flag is stored immediately,
        /// but the work runs later on the dispatcher.
        /// </summary>
        public Boolean _ColumnsSizeFitContent
        {
            get
            {
                return _columnsSizeFitContent;
            }
            set
            {
                // Deferred to Loaded priority so that rows have been laid out. Scrolling to the
                // last item and back lets the columns measure rows at both ends before their
                // ActualWidth is copied in as a fixed width.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {

                    if (value && this.Items.Count > 0)
                    {
                        ScrollIntoView(Items[Items.Count - 1]);
                        UpdateLayout();
                        foreach (DataGridColumn c in Columns)
                        {
                            // Assigning a double makes this a fixed pixel width, so later content
                            // changes no longer resize the column.
                            c.Width = c.ActualWidth;
                        }
                        ScrollIntoView(Items[0]);
                        UpdateLayout();
                    }
                }));
                _columnsSizeFitContent = value;
            }
        }

        public Boolean _autoColumnSize = false;

        /// <summary>
        /// The flag changes only inside the deferred callback, so the getter returns the old value
        /// until the dispatcher has run it.
        /// </summary>
        public Boolean _AutoColumnSize
        {
            get { return _autoColumnSize; }
            set
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    int counter = 0;
                    foreach (DataGridColumn c in this.Columns)
                    {
                        // True lets every column size itself to its header and cells (Auto); false
                        // freezes each column at its current ActualWidth.
                        if (value)
                        {
                            c.Width = DataGridLength.Auto;
                        }
                        else
                        {
                            c.Width = c.ActualWidth;
                        }
                        counter++;
                    }

                    _autoColumnSize = value;
                }));
            }
        }
         

        /// <summary>
        /// Returns the backing table, which is not always the object last assigned: in builder mode
        /// the incoming rows are copied into the grid's own table.
        /// </summary>
        public DataTable _DataSource
        {
            get { return this._dataSource; }
            set
            {
                try
                {
                    // A null table, or the table already in use, is ignored.
                    if (value == null || value == this._dataSource)
                        return;
                    // Builder mode: the columns stay as they are, the current rows are cleared and
                    // each incoming row is copied in. Values are matched by columnIdentifier and
                    // written at the grid column's position, which is why builders add grid and
                    // table columns in the same order.
                    if (UsingBuilder)
                    {
                        this.AutoGenerateColumns = false;
                        _ResetDataValues();
                        foreach (DataRow r in value.Rows)
                        {
                            DataRow row2 = this._dataSource.NewRow();
                            for (int i = 0; i < Columns.Count; i++)
                            {
                                if (Columns[i] is IdeaCustomControle)
                                {
                                    String header = (Columns[i] as IdeaCustomControle).columnIdentifier;
                                    // An incoming table without a column's identifier leaves that
                                    // cell at its DefaultValue.
                                    if (value.Columns.Contains(header))
                                        row2[i] = (r[header]);
                                }
                            }
                            _dataSource.Rows.Add(row2);
                        }
                        // Adds the hidden HighLight column (width 0, default 0) only if no text
                        // column already has that title, so repeated assignments do not add it
                        // twice; rows copied above get its default.
                        Boolean high = false;
                        foreach (DataGridColumn k in this.Columns)
                        {
                            if (k.GetType() == typeof(IdeaTextColumn) && (k as IdeaTextColumn).Title.CompareTo("HighLight") == 0)
                            {
                                high = true;
                                break;
                            }
                        }
                        if (!high)
                            _AddColumn("HighLight", "HighLight", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, 0);
                    }
                    else
                    {
                        // Non-builder mode clears the rows and columns of the previous backing
                        // table, even if that table was supplied by an earlier caller, and removes
                        // all grid columns.
                        _ResetColumn();
                        this.AutoGenerateColumns = true;

                        // The caller's table itself becomes the backing store, so edits through
                        // the grid, and the HighLight column added below, change that table.
                        this._dataSource = value;
                        this.ItemsSource = this._dataSource.DefaultView;
                        // The alignment and size settings are applied now and again after columns
                        // are generated. Auto-generation happens after this point, so the handler
                        // below is what reaches the generated columns.
                        _AutoColumnAligment = _autoColumnAligment;
                        _AutoColumnSize = _autoColumnSize;
                        AutoGeneratedColumns += delegate 
                        {
                            _AutoColumnAligment = _autoColumnAligment;
                            _AutoColumnSize = _autoColumnSize;
                        };
                        _AddColumn("HighLight", "HighLight", 0, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false, 0);
                        // _AddColumn above sets UsingBuilder to true; resetting it keeps the next
                        // assignment on this replacement path.
                        UsingBuilder = false;
                    }
                    // Re-applies fit-content sizing to the new content; that work itself is
                    // deferred to the dispatcher.
                    _ColumnsSizeFitContent = _columnsSizeFitContent;
                    // Clone copies the schema only, and the rows are then added from their
                    // ItemArray values.
                    _rowsToSave = _dataSource.Clone();
                    foreach (DataRow r in _dataSource.Rows)
                    {
                        _rowsToSave.Rows.Add(r.ItemArray);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is reported with a message box queued at Background priority,
                    // and the grid is left in whatever partial state it had reached.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                   System.Windows.MessageBox.Show("Error in IdeaGrid._DataSource()\n" + ex.Message)));
                }
            }
        }
        void _initialThems()
        {
           
        }
        /// <summary>
        /// Marks or unmarks a row by writing "1" or "0" into the HighLight column that _DataSource
        /// adds. A row index at or past the item count is ignored.
        /// </summary>
        public void _HighLighRow(int RowID, Boolean IsEnabled)
        {
            if (this.Items.Count <= RowID)
                return;
            this._SetCellValue(RowID, "HighLight", IsEnabled ? "1" : "0");
        }

        public void _RestoerColumnsStyles()
        {
            foreach (DataGridColumn c in this.Columns)
            {
                if (c is IdeaCustomControle)
                {
                    // Builder columns return to their BeginStretchWidth as a fixed pixel width;
                    // other columns size to their cells.
                    c.Width = (DataGridLength)(c as IdeaCustomControle).BeginStretchWidth;
                }
                else
                {
                    c.Width = (DataGridLength.SizeToCells);
                }
            }
        }

        /// <summary>
        /// True whenever the default view has a RowFilter or a Sort. Index-based accessors then
        /// look rows up through DefaultView, so index 0 means the first visible row, not the first
        /// table row.
        /// </summary>
        private Boolean _IsFilterd
        {
            get
            {
                if (string.IsNullOrEmpty(this._dataSource.DefaultView.RowFilter) && string.IsNullOrEmpty(this._dataSource.DefaultView.Sort))
                    return false;
                else return true;
            }
        }

        /// <summary>
        /// The column index addresses the table's columns. DBNull converts to an empty string. In
        /// filtered mode the grid-column check is skipped.
        /// </summary>
        public string _GetCellValue(Int32 rowId, Int32 ColumnId)
        {
            if (_IsFilterd)
            {
                var row = this._dataSource.DefaultView[rowId].Row;
                this.CellContent = row[ColumnId].ToString();
            }
            else
                if (this.Columns[ColumnId] != null && this._dataSource.Rows[rowId] != null)
                {
                    DataRow row = this._dataSource.Rows[rowId];
                    this.CellContent = row[ColumnId].ToString();
                }
            return CellContent;
        }
        /// <summary>
        /// Looks up the column by identifier. Any exception is swallowed and the previous
        /// CellContent is returned, and a missing identifier shows a message box.
        /// </summary>
        public string _GetCellValue(Int32 rowId, string Identifier)
        {
            try
            {
                if (this._dataSource.Columns.Contains(Identifier))
                {


                    int index = this._dataSource.Columns.IndexOf(this._dataSource.Columns[Identifier]);
                    if (_IsFilterd)
                    {
                        var row = this._dataSource.DefaultView[rowId].Row;
                        this.CellContent = row[index].ToString();
                    }
                    else
                        if (this.Columns[index] != null && this._dataSource.Rows[rowId] != null)
                    {
                        DataRow row = this._dataSource.Rows[rowId];
                        this.CellContent = row[index].ToString();
                    }
                }
                else
                    System.Windows.MessageBox.Show("Column ID Not Found: " + Identifier);
            }
            catch { }
            return CellContent;
        }

        /// <summary>
        /// Replaces the cell's visual Content with the element; the DataRow value is not touched.
        /// The row is scrolled into view if needed, so this call can move the grid's scroll
        /// position.
        /// </summary>
        public void _SetCellValue(Int32 rowId, int ColumnId, UIElement elemnt)
        {
            if (this._dataSource.Rows.Count <= rowId) return;
            if (this.Columns[ColumnId] == null) return;
            try
            {
                GetCell(rowId, ColumnId).Content = elemnt;
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("datagrid set cell value\n" + ex.Message); }



        }
        /// <summary>
        /// Returns the cell's current visual content as a UIElement. It gives null for a row past
        /// the table's count, for a failure while reaching the cell, or for content that is not a
        /// UIElement.
        /// </summary>
        public void _GetCellValue(Int32 rowId, int ColumnId, out UIElement elemnt)
        {
            if (this._dataSource.Rows.Count <= rowId)
            {
                elemnt = null;
                return;
            }
            if (this.Columns[ColumnId] == null)
            {
                elemnt = null;
                return;
            }
            try
            {
                elemnt = GetCell(rowId, ColumnId).Content as UIElement;
            }
            catch (Exception ex) { System.Windows.MessageBox.Show("datagrid get value\n" + ex.Message); elemnt = null; }



        }

        /// <summary>
        /// Makes the given position current and selected. Negative arguments are ignored and
        /// arguments past the end are clamped: with 10 rows, row 15 becomes 9.
        /// </summary>
        public void _MoveTextBox(int rowId, int columnIndex)
        {
            if (rowId < 0)
                return;
            if (columnIndex < 0)
                return;
            if (rowId >= _Rows)
                rowId = this._Rows - 1;
            if (columnIndex >= this.Columns.Count)
                columnIndex = this.Columns.Count - 1;
            try
            {
                if (this.Items.Count > 0)
                {

                    // In Cell mode the cell becomes current and the only selected cell; in FullRow
                    // mode the row is selected by index. RowID and ColumnID then follow through
                    // CurrentCellChanged.
                    if (SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        CurrentCell = new DataGridCellInfo(Items[rowId], Columns[columnIndex]);
                        this.SelectedCells.Clear();
                        this.SelectedCells.Add(new DataGridCellInfo(Items[rowId], Columns[columnIndex]));
                    }
                    else
                    {
                        this.SelectedIndex = (rowId);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        
        /// <summary>
        /// Filters the view to rows whose column contains the search text, and reports the number
        /// of visible rows and the table's total row count.
        /// </summary>
        public void _SearchGrid(string ColumnName, IdeaTextBoxControl SearchControl, out Int32 VisibleCount, out int OriginalDataCount)
        {
            OriginalDataCount = _DataSource.Rows.Count;
            // Empty text clears the filter, so every row is visible, and selects the first row.
            if (SearchControl._Text.Length == 0)
            {
                _DataSource.DefaultView.RowFilter = string.Empty;
                VisibleCount = OriginalDataCount;
                _SelectedRow = 0;
                return;
            }
            // With an empty table the last typed character is removed from the search box and 0 is
            // reported.
            if (_DataSource.DefaultView.Table.Rows.Count == 0)
            {
                SearchControl._Text = SearchControl._Text.Substring(0, SearchControl._Text.Length - 1);
                VisibleCount = 0;
                return;
            }
            try
            {
                // A LIKE with wildcards on both sides matches the text anywhere in the column, for
                // example "ab" becomes like '%ab%'. Only the search text is escaped; ColumnName is
                // inserted as given.
                _DataSource.DefaultView.RowFilter = ColumnName + " like '%" + EscapeLikeValue(SearchControl._Text) + "%'";
                VisibleCount = _DataSource.DefaultView.Count;
                // If the new character leaves no match, it is removed from the search box and the
                // filter is rebuilt from the shorter text. Typing "abx" with no match therefore
                // reverts to "ab" and shows its matches.
                if (_DataSource.DefaultView.Count == 0)
                {
                    SearchControl._Text = SearchControl._Text.Substring(0, SearchControl._Text.Length - 1);
                    _DataSource.DefaultView.RowFilter = ColumnName + " like '%" + EscapeLikeValue(SearchControl._Text) + "%'";
                    VisibleCount = _DataSource.DefaultView.Count;
                }
                _SelectedRow = 0;
            }
            catch (Exception rx) { VisibleCount = 0; System.Windows.MessageBox.Show("Error in IdeaBrowser.searchDatagrid: \n" + rx.Message); }
        }

        /// <summary>
        /// Escapes text for a DataView LIKE pattern: wildcard and bracket characters are wrapped in
        /// brackets and single quotes are doubled, so "50%" becomes "50[%]" and "O'Neil" becomes
        /// "O''Neil".
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        // "[" becomes "[[]" and "]" becomes "[]]", so each character is matched
                        // literally.
                        sb.Append('[').Append(ch).Append(']');
                        break;
                    case '\'':
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Shows several lines of text in one cell as visual content, one TextBlock per string,
        /// stacked and vertically centered; the DataRow value is not changed.
        /// </summary>
        public void _SetCellValue(int rowId, string identifier, TextAlignment textAlignment, params string[] lines)
        {
            UserControl container = new UserControl();
            StackPanel sp = new StackPanel();
            sp.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            foreach (String l in lines)
            {
                TextBlock text = new TextBlock();
                System.Windows.Data.Binding b = new System.Windows.Data.Binding();
                b.Mode = System.Windows.Data.BindingMode.OneWay;
                // Each line binds its Foreground to the container, and the overload called below
                // binds the container to the cell, so the text follows the selected-cell
                // foreground.
                b.Source = container;
                b.Path = new PropertyPath(TextBlock.ForegroundProperty);
                BindingOperations.SetBinding(text, TextBlock.ForegroundProperty, b);
                text.Text = l;
                text.TextAlignment = textAlignment;
                text.Margin = new Thickness(2, 0, 2, 0);
                sp.Children.Add(text);
            }
            container.Content = sp;
            _SetCellValue(rowId, identifier, container);
        }

        /// <summary>
        /// Places an element into the cell found by identifier. A row past the table's end is
        /// reported through IdeaMessage and ignored.
        /// </summary>
        public void _SetCellValue(Int32 rowId, string identifier, UIElement elemnt)
        {
            if (rowId > _dataSource.Rows.Count - 1)
            {
                new IdeaMessage().MessageBox("Programmer note: IdeaGrid._SetCellValue() rowId > _dataSource.Rows.Count - 1", 10);
                return;
            }

            // Columns[identifier] is null for an unknown identifier, so an unknown column does
            // nothing here.
            if (null != this._dataSource.Columns[identifier] && this._dataSource.Rows[rowId] != null)
            {
                if (this._dataSource.Columns.Contains(identifier))
                {
                    // The table column's index is used as the grid column index, which holds only
                    // while both collections are in the same order.
                    int index = this._dataSource.Columns.IndexOf(this._dataSource.Columns[identifier]);
                    try
                    {
                        // Binds a UserControl's Foreground one-way to the cell's Foreground, so
                        // the cell style's IsSelected trigger also recolours the element.
                        var c = GetCell(rowId, index);
                        System.Windows.Data.Binding b = new System.Windows.Data.Binding();
                        b.Mode = System.Windows.Data.BindingMode.OneWay;
                        b.Source = c;
                        b.Path = new PropertyPath(UserControl.ForegroundProperty);

                        // Elements that are not UserControls are placed without this binding and
                        // keep their own foreground.
                        if (elemnt is UserControl)
                            BindingOperations.SetBinding((elemnt as UserControl), UserControl.ForegroundProperty, b);
                        c.Content = elemnt; }
                    catch (Exception ex) { if (Engines.IsRunningInIde) System.Windows.MessageBox.Show("datagrid set cell value\n" + ex.Message); }
                }
                else { if (Engines.IsRunningInIde) System.Windows.MessageBox.Show("Column ID Not Found"); }
            }
        }
        /// <summary>
        /// Writes text into the table by column index, through the view row when _IsFilterd. The
        /// write raises RowChanged and thus _OnRowValueChanged. Failures, such as text the column
        /// type does not accept, show a message only when Engines.IsRunningInIde is true.
        /// </summary>
        public void _SetCellValue(Int32 rowId, int ColumnId, string text)
        {
            if (_IsFilterd)
            {
                var row = this._dataSource.DefaultView[rowId].Row;
                try { row[ColumnId] = text; }
                catch (Exception ex) { if (Engines.IsRunningInIde) System.Windows.MessageBox.Show("datagrid set cell value\n" + ex.Message); }
            }
            else
                if (this.Columns[ColumnId] != null && this._dataSource.Rows[rowId] != null)
            {
                DataRow row = this._dataSource.Rows[rowId];
                try
                {
                    row[ColumnId] = text;
                }
                catch (Exception ex) { if (Engines.IsRunningInIde) System.Windows.MessageBox.Show("datagrid set cell value\n" + ex.Message); }
            }
        }
       
        /// <summary>
        /// Writes text into the table by column identifier. The range check uses the table count,
        /// but when _IsFilterd the row is taken from the view, so the index then means the visible
        /// position.
        /// </summary>
        public void _SetCellValue(Int32 rowId, string Identifier, string text)
        {
            if (rowId > _dataSource.Rows.Count - 1)
            {
                new IdeaMessage().MessageBox("Programmer note: IdeaGrid._SetCellValue() rowId > _dataSource.Rows.Count - 1", 10);
                return;
            }

            if (null != this._dataSource.Columns[Identifier] && this._dataSource.Rows[rowId] != null)
            {
                if (this._dataSource.Columns.Contains(Identifier))
                {
                    int index = this._dataSource.Columns.IndexOf(this._dataSource.Columns[Identifier]);
                    DataRow row = this._dataSource.Rows[rowId];
                    if (_IsFilterd)
                        row = this._dataSource.DefaultView[rowId].Row;
                    try
                    {
                        row[index] = text;
                    }
                    catch (Exception ex) { if (Engines.IsRunningInIde) System.Windows.MessageBox.Show("datagrid set cell value\n" + ex.Message); }
                }
                else { if (Engines.IsRunningInIde) System.Windows.MessageBox.Show("Column ID Not Found"); }
            }
        }
        /// <summary>
        /// Removes all rows but keeps the columns and their grid columns.
        /// </summary>
        public void _ResetDataValues()
        {
            this._dataSource.Clear();
        }
        /// <summary>
        /// Removes rows, grid columns and table columns, returning the grid to an empty schema.
        /// </summary>
        public void _ResetColumn()
        {
            this._dataSource.Clear();
            this.Columns.Clear();
            this._dataSource.Columns.Clear();
        }
        /// <summary>
        /// Removes the stored column from both the table and the grid at the same index, and
        /// refuses when exactly one column remains. For example, with 4 columns and column 2
        /// selected, index 2 is removed and the selection moves to 1.
        /// </summary>
        public Boolean _DeleteColumnCurrent()
        {
            if ((this.Columns.Count - 1) != 0)
            {
                this._dataSource.Columns.RemoveAt(_SelectedColumn);
                this.Columns.Remove(Columns[_SelectedColumn]);
                if (_SelectedColumn > 0)
                    _SelectedColumn--;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes the column at Index from both collections. The selection steps one column left
        /// whenever it is above 0, whichever column was removed.
        /// </summary>
        public Boolean _DeleteColumn(Int32 Index)
        {
            if ((this.Columns.Count - 1) != 0)
            {
                this._dataSource.Columns.RemoveAt(Index);
                this.Columns.Remove(Columns[Index]);
                if (_SelectedColumn > 0)
                    _SelectedColumn--;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks up the index of the identifier in the table and removes that position from both
        /// collections; an unknown identifier shows a message and returns false.
        /// </summary>
        public Boolean _DeleteColumn(string Identifier)
        {
            if ((this.Columns.Count - 1) != 0)
            {
                if (this._dataSource.Columns.Contains(Identifier))
                {
                    int index = this._dataSource.Columns.IndexOf(this._dataSource.Columns[Identifier]);
                    this._dataSource.Columns.RemoveAt(index);
                    this.Columns.Remove(Columns[index]);
                    if (_SelectedColumn > 0)
                        _SelectedColumn--;
                    return true;
                }
                else
                    System.Windows.MessageBox.Show("Column ID Not Found");

            }
            return false;
        }
        /// <summary>
        /// Removes the stored row: the view row when _IsFilterd, otherwise the table row at the
        /// same index.
        /// </summary>
        public Boolean _DeleteRowCurrent()
        {
            this._dataSource.Rows.Remove(_IsFilterd ? this._dataSource.DefaultView[RowID].Row : this._dataSource.Rows[RowID]);
            // Moves the selection up one row unless it was already on the first row.
            if (RowID > 0)
                _SelectedRow -= 1;

            // Rows that stay realized are not reloaded, so their 1-based header numbers are
            // refreshed here by hand.
            for (int i = 0; i < this.Items.Count; i++)
            {
                DataGridRow row = (DataGridRow)this.ItemContainerGenerator.ContainerFromItem(this.Items[i]);
                if (row != null)
                {
                    row.Header = i + 1;
                }
            }
            // The result is false in every case, whether or not a row was removed.
            return false;
        }
        /// <summary>
        /// Moves the selection before removing the row at Index (table order) and returns true.
        /// With 5 rows, Index 2 keeps selection 2 (the next row slides up) and Index 4 selects 3;
        /// with 1 row, Index 0 selects 0.
        /// </summary>
        public Boolean _DeleteRow(Int32 Index)
        {
            if (Index < _dataSource.Rows.Count - 1)
                this._SelectedRow = Index;
            else if (Index > 0 && Index < _dataSource.Rows.Count)
                this._SelectedRow = Index - 1;
            else if (Index == 0 && _dataSource.Rows.Count > 0)
                this._SelectedRow = 0;
            else if (_dataSource.Rows.Count > 0)
                this._SelectedRow = 0;
            this._dataSource.Rows.RemoveAt(Index);
            return true;
        }
         
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {

            DataGridColumnHeader header = sender as DataGridColumnHeader;
            if (header != null)
            {
                if (header.Column.IsReadOnly)
                {
                    header.Column.Header = header.Column.Header + " *";
                    header.Column.IsReadOnly = false;
                }
                else
                {
                    header.Column.Header = header.Column.Header.ToString().Replace(" *", "");
                    header.Column.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Builds a new row from values given in grid column order and adds it to the table.
        /// </summary>
        public void AddDataWithNewRow(params object[] param)
        {
            int columnCount = this.Columns.Count;
            DataRow data = _dataSource.NewRow();
            // With no values, a blank row with every column's DefaultValue is added.
            if (param.Count() == 0)
            {
                _dataSource.Rows.Add(data);
                return;
            }
            // Extra values are ignored: 3 columns and 5 values fill only the first 3. Columns
            // without a value keep their DefaultValue.
            for (int i = 0; i < Math.Min(columnCount, param.Count()); i++)
            {
                try
                {
                    // Text columns convert by their declared type. A value that fails to parse
                    // shows a message and returns before the row is added, so nothing is stored.
                    if (Columns[i] is IdeaTextColumn)
                    {
                        ColumnDataTypesEnum t = (Columns[i] as IdeaTextColumn).colDataType;
                        switch (t)
                        {
                            case ColumnDataTypesEnum.bit:
                                bool r;
                                // Boolean.TryParse accepts only "True" or "False" in any letter
                                // case, so "1" is rejected.
                                if (Boolean.TryParse(param[i].ToString(), out r))
                                    data[i] = (r);
                                else

                                { System.Windows.MessageBox.Show("Column number :" + i + " must be Boolean Type"); return; }
                                break;
                            case ColumnDataTypesEnum.doubleNumber:
                                double s;
                                if (Double.TryParse(param[i].ToString(), out s))
                                    data[i] = (s);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be double Type"); return; }

                                break;
                            case ColumnDataTypesEnum.simpleDate:
                            case ColumnDataTypesEnum.expiryDate:
                            case ColumnDataTypesEnum.time:

                                // Date and time columns use Convert.ToDateTime. Exceptions here
                                // and elsewhere in the loop are caught per value, reported, and
                                // the loop continues with the next column.
                                data[i] = Convert.ToDateTime(param[i]);
                                break;
                            case ColumnDataTypesEnum.intNumber:
                                int q;
                                if (int.TryParse(param[i].ToString(), out q))
                                    data[i] = (q);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be int Type"); return; }

                                break;
                            case ColumnDataTypesEnum.longInt:
                                long longValue;
                                if (long.TryParse(param[i].ToString(), out longValue))
                                    data[i] = (longValue);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be long Type"); return; }

                                break;
                            default:
                                data[i] = (param[i]);
                                break;
                        }
                    }
                    else if (Columns[i] is IdeaCheckBoxColumn)
                    {
                        var c = Columns[i];

                        Boolean parse;
                        // Checkbox columns need a Boolean value; a parse failure also abandons the
                        // whole row.
                        if (Boolean.TryParse(param[i].ToString(), out parse))
                            data[i] = (parse);
                        else
                        { System.Windows.MessageBox.Show("Column number :" + i + " must be Boolean Type"); return; }
                    }
                    else data[i] = (param[i]);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            _dataSource.Rows.Add(data);
        }
        /// <summary>
        /// Writes values, in grid column order, into an existing table row with the same
        /// conversions as AddDataWithNewRow.
        /// </summary>
        public void AddDataToRow(int Rowindex, params object[] param)
        {
            int columnCount = this.Columns.Count;
            // The index addresses table order, not the filtered or sorted view.
            DataRow data = _dataSource.Rows[Rowindex];
            if (data == null)
            {
                System.Windows.MessageBox.Show("this Row index didn't found");
                return;
            }
            // Each assignment takes effect immediately, so a parse failure part way through leaves
            // the earlier columns already changed. Checkbox columns here are assigned without
            // parsing.
            for (int i = 0; i < Math.Min(columnCount, param.Count()); i++)
            {
                try
                {
                    if (Columns[i] is IdeaTextColumn)
                    {
                        ColumnDataTypesEnum t = (Columns[i] as IdeaTextColumn).colDataType;
                        switch (t)
                        {
                            case ColumnDataTypesEnum.bit:
                                Boolean r;
                                if (Boolean.TryParse(param[i].ToString(), out r))
                                    data[i] = (r);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be Boolean Type"); return; }

                                break;
                            case ColumnDataTypesEnum.doubleNumber:
                                double s;
                                if (Double.TryParse(param[i].ToString(), out s))
                                    data[i] = (s);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be double Type"); return; }

                                break;
                            case ColumnDataTypesEnum.simpleDate:
                            case ColumnDataTypesEnum.expiryDate:
                            case ColumnDataTypesEnum.time:
                                data[i] = Convert.ToDateTime(param[i]);
                                break;
                            case ColumnDataTypesEnum.intNumber:
                                int q;
                                if (int.TryParse(param[i].ToString(), out q))
                                    data[i] = (q);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be int Type"); return; }

                                break;
                            case ColumnDataTypesEnum.longInt:
                                long longValue;
                                if (long.TryParse(param[i].ToString(), out longValue))
                                    data[i] = (longValue);
                                else
                                { System.Windows.MessageBox.Show("Column number :" + i + " must be long Type"); return; }

                                break;
                            default:
                                data[i] = (param[i]);
                                break;
                        }
                    }
                    else data[i] = (param[i]);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds a text column to the grid and a DataColumn with the same identifier to the table,
        /// and marks the grid as builder-driven.
        /// </summary>
        public void _AddColumn(string caption, string columnIdentifier, int width = 100, ColumnDataTypesEnum dataType = ColumnDataTypesEnum.String,
            TextAlignment align = TextAlignment.Left, Boolean AutoResponsive = false, Boolean HeaderAutoContentWidth = false, object DefaultValue = null,
            TextWrapping wrapping = TextWrapping.NoWrap, Brush BGColor = null, Brush ForegroundColor = null)
        {
            UsingBuilder = true;
            IdeaTextColumn column = new IdeaTextColumn();
            // Captions are passed through TranslateExtension.Translate except "HighLight", whose
            // title must stay exact for the _DataSource check.
            column.Title = (caption =="HighLight")?caption:TranslateExtension.Translate(caption);
            column.Width = (DataGridLength)width;
            column.columnIdentifier = columnIdentifier;
            column.IsReadOnly = true;
            column.colDataType = dataType;
            column.CanUserReorder = false;
            column.CanUserResize = true;
            column.CanUserSort = true;
            column.Alignment = align;

            // Remembers the requested width for _RestoerColumnsStyles and for stretch behaviour.
            column.BeginStretchWidth = width;
            if (AutoResponsive == true)
            {
                column.BeginStretchWidth = width;
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                column.Stretch = AutoResponsive;
            }
            // Auto width overrides the star width chosen for AutoResponsive. Width 0 hides the
            // column but it keeps its place in both collections.
            if (HeaderAutoContentWidth)
            {
                column.Width = DataGridLength.Auto;
            }
            if (width == 0)
            {
                column.Visibility = Visibility.Hidden;
            }

            // The display format depends on the type: dd/MM/yyyy, MM/yyyy, HH:mm:ss,
            // IdeaSettings.NumberFormat, or a plain number.
            Binding binding = new Binding(columnIdentifier);
            switch (dataType)
            {
                case ColumnDataTypesEnum.simpleDate:
                    binding.StringFormat = ("dd/MM/yyyy");
                    break;
                case ColumnDataTypesEnum.expiryDate:
                    binding.StringFormat = ("MM/yyyy");
                    break;
                case ColumnDataTypesEnum.time:
                    binding.StringFormat = ("HH:mm:ss");
                    break;
                case ColumnDataTypesEnum.doubleNumber:
                    binding.StringFormat = (IdeaSettings.NumberFormat);
                    break;
                case ColumnDataTypesEnum.intNumber:
                    binding.StringFormat = ("{0}");
                    break;
                default:
                    break;
            }
            // Values are formatted with the "ar-EG" culture regardless of the current UI culture.
            binding.ConverterCulture = new System.Globalization.CultureInfo("ar-EG");

            // The binding is one-way; values change only through the table.
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            column.Binding = binding;

            // The cell style sets text alignment plus optional fixed colours, and adds IsSelected
            // triggers that hold the selection brushes as they are at this call.
            Style gridCellStyle = new Style();
            gridCellStyle.TargetType = typeof(DataGridCell);
            gridCellStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextAlignmentProperty, align));
            if (wrapping != TextWrapping.NoWrap)
                column.TextWrapping = wrapping;
            if (column.CellStyle != null)
                gridCellStyle.BasedOn = column.CellStyle;

            Trigger triggureBG = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            triggureBG.Setters.Add(new Setter(Control.BackgroundProperty, this._SelectedCellBackgroundColor));

            Trigger triggureFG = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            triggureFG.Setters.Add(new Setter(Control.ForegroundProperty, this._SelectedCellForegroundColor));

            if (BGColor != null)
                gridCellStyle.Setters.Add(new Setter(Control.BackgroundProperty, BGColor));   
            if (ForegroundColor != null)
                gridCellStyle.Setters.Add(new Setter(Control.ForegroundProperty, ForegroundColor));

            gridCellStyle.Triggers.Add(triggureBG);
            gridCellStyle.Triggers.Add(triggureFG);
            column.CellStyle = gridCellStyle;

            // The header alignment is found by the TextAlignment member name, so align must be
            // Left, Right or Center; Justify has no HorizontalAlignment counterpart and makes
            // Enum.Parse throw.
            Style colStyle = new Style(typeof(DataGridColumnHeader));
            colStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty,
                Enum.Parse(typeof(HorizontalAlignment), Enum.GetName(typeof(TextAlignment), align), true)));
            if (this.ColumnHeaderStyle != null)
                colStyle.BasedOn = this.ColumnHeaderStyle;
            column.HeaderStyle = colStyle;

            // The table column type name comes from GetSystemDataType, that is from the enum
            // member's Description or its name, resolved with Type.GetType.
            DataColumn dataSourceColumn = new DataColumn(columnIdentifier);
            dataSourceColumn.DataType = System.Type.GetType(GetSystemDataType(dataType));
            dataSourceColumn.DefaultValue = DefaultValue;
            // The table column is added just before the grid column, so both collections grow in
            // step and share indexes.
            this._dataSource.Columns.Add(dataSourceColumn);
            this.Columns.Add(column);
            // Re-binding the view after each new column lets the grid pick up the changed schema.
            this.ItemsSource = _dataSource.DefaultView;

        }
        /// <summary>
        /// The first checkbox column added; the Space key toggles this one.
        /// </summary>
        IdeaCheckBoxColumn firstCheckBoxColumn;
        /// <summary>
        /// Adds a Boolean checkbox column to the grid and the table.
        /// </summary>
        public void _AddCheckBoxColumn(string caption, string columnIdentifier, int width = 40, Boolean Isclickable = false, Boolean DefaultValue = false)
        {
            UsingBuilder = true;
            IdeaCheckBoxColumn column = new IdeaCheckBoxColumn();
            column.Header = caption;
            column.isclickable = Isclickable;
            column.columnIdentifier = columnIdentifier;
            column.CanUserReorder = false;
            column.CanUserResize = false;
            column.CanUserSort = false;
            column.Width = (DataGridLength)width;
            // A clickable column is editable and bound two-way, so clicks write straight into the
            // table; otherwise it is read-only and bound one-way.
            column.IsReadOnly = !Isclickable;
            column.colDataType = ColumnDataTypesEnum.bit;

            if (width == 0)
            {
                column.Visibility = Visibility.Hidden;
            }

            Style colStyle = new Style(typeof(DataGridColumnHeader));
            colStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Center));
            if (this.ColumnHeaderStyle != null)
                colStyle.BasedOn = this.ColumnHeaderStyle;
            column.HeaderStyle = colStyle;
            Binding b = new Binding(columnIdentifier);
            if (Isclickable)
            {
                b.Mode = System.Windows.Data.BindingMode.TwoWay;
            }
            else
            {
                b.Mode = System.Windows.Data.BindingMode.OneWay;
            }
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            column.Binding = b;

            // The table column is typed bool, with DefaultValue filling new and resized rows.
            DataColumn dataSourceColumn = new DataColumn(columnIdentifier, typeof(bool));
            dataSourceColumn.DefaultValue = DefaultValue;
            this._dataSource.Columns.Add(dataSourceColumn);

            if (firstCheckBoxColumn == null)
                firstCheckBoxColumn = column;
            this.Columns.Add(column);
            this.ItemsSource = _dataSource.DefaultView;
        }
        /// <summary>
        /// Adds a column whose values the DataTable computes from the expression over other columns
        /// of the same row.
        /// </summary>
        public void _AddCalculatedColumn(string caption, string columnIdentifier, String expression, int width, ColumnDataTypesEnum dataType, TextAlignment align = TextAlignment.Center, Boolean AutoResponsive = false, Boolean AutoContentWidth = false)
        {
            UsingBuilder = true;
            IdeaTextColumn column = new IdeaTextColumn();
            column.Title = (caption == "HighLight") ? caption : TranslateExtension.Translate(caption);
            column.Width = (DataGridLength)width;
            column.columnIdentifier = columnIdentifier;
            column.IsReadOnly = true;
            column.colDataType = dataType;
            column.isInitiallyEditable = false;
            column.CanUserReorder = false;
            column.CanUserResize = true;
            column.CanUserSort = true;
            column.Alignment = align;
            // BeginStretchWidth is set only for AutoResponsive columns here.
            if (AutoResponsive == true)
            {
                column.BeginStretchWidth = width;
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                column.Stretch = AutoResponsive;
            }
            if (AutoContentWidth)
            {
                column.Width = DataGridLength.Auto;
            }
            if (width == 0)
            {
                column.Visibility = Visibility.Hidden;
            }

            // Only numeric formats are applied. There is no date format and no fixed culture,
            // unlike _AddColumn.
            Binding binding = new Binding(columnIdentifier);
            switch (dataType)
            {
                case ColumnDataTypesEnum.doubleNumber:
                    binding.StringFormat = (IdeaSettings.NumberFormat);
                    break;
                case ColumnDataTypesEnum.intNumber:
                    binding.StringFormat = ("{0}");
                    break;
                default:
                    break;
            }
            binding.Mode = BindingMode.OneWay;
            column.Binding = binding;

            Style gridCellStyle = new Style();
            gridCellStyle.TargetType = typeof(DataGridCell);
            gridCellStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextAlignmentProperty, align));
            if (column.CellStyle != null)
                gridCellStyle.BasedOn = column.CellStyle;

            Trigger triggureBG = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            triggureBG.Setters.Add(new Setter(Control.BackgroundProperty, this._SelectedCellBackgroundColor));

            Trigger triggureFG = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            triggureFG.Setters.Add(new Setter(Control.ForegroundProperty, this._SelectedCellForegroundColor));

            gridCellStyle.Triggers.Add(triggureBG);
            gridCellStyle.Triggers.Add(triggureFG);
            column.CellStyle = gridCellStyle;

            Style colStyle = new Style(typeof(DataGridColumnHeader));
            colStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty,
                  Enum.Parse(typeof(HorizontalAlignment), Enum.GetName(typeof(TextAlignment), align), true)));
            if (this.ColumnHeaderStyle != null)
                colStyle.BasedOn = this.ColumnHeaderStyle;
            column.HeaderStyle = colStyle;

            // The DataColumn constructor with an expression makes this a computed column.
            DataColumn dataSourceColumn = new DataColumn(columnIdentifier, System.Type.GetType(GetSystemDataType(dataType)), expression);
            this._dataSource.Columns.Add(dataSourceColumn);

            this.Columns.Add(column);
            this.ItemsSource = _dataSource.DefaultView;
        }

        /// <summary>
        /// Gets the type name for a column type: the Description attribute text of the enum member
        /// if it has one, otherwise the member's own name.
        /// </summary>
        private static string GetSystemDataType(System.Enum value)
        {
            System.ComponentModel.DescriptionAttribute[] attributes =
                (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
        /// <summary>
        /// Depth-first search for the first visual descendant of type T; it returns null when none
        /// exists.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = IdeaGrid.GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }


        /// <summary>
        /// Gets the row container for an index. If the row is not realized, layout is updated and
        /// the item scrolled into view before trying again; the result can still be null.
        /// </summary>
        private DataGridRow GetRow(int index)
        {
            DataGridRow row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                UpdateLayout();
                ScrollIntoView(Items[index]);
                row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }
        /// <summary>
        /// Finds the cell at a column position within a realized row. If the cells presenter is
        /// missing, the cell is scrolled into view first; if it is still missing, null is returned.
        /// </summary>
        private DataGridCell GetCell(DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                if (presenter == null)
                {
                    ScrollIntoView(row, Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }

                if (presenter == null)
                    return null;

                // The position counts columns in the presenter's order.
                return presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
            }
            return null;
        }
        /// <summary>
        /// Composes GetRow and GetCell; callers such as _SetCellValue rely on the scrolling they do
        /// to reach off-screen cells.
        /// </summary>
        private DataGridCell GetCell(int row, int column)
        {
            return GetCell(GetRow(row), column);

        }
    }

}
