/*
 * A WPF DataGrid that keeps its values in a private DataTable and drives a keyboard-first
 * data-entry flow over it. Columns are created in pairs: a grid column and a DataColumn with the
 * same identifier, appended at the same index. _InitializeEdit is then called once to load rows,
 * bind ItemsSource to the table's DefaultView, wire the table's row events and add a hidden
 * HighLight column. While editing, PreparingCellForEdit records the current cell in RowID and
 * ColumnID, and PreviewKeyDown turns Tab into Return. Return and the arrow keys go through
 * keyboardDataGridNavigation, which moves right past read-only cells and can add a row at the end;
 * host handlers can veto each step through ref cancel flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;


namespace Privemex.Framework
{
    /// <summary>
    /// Index-based accessors read _dataSource.Rows[row][i] for grid column i, so they depend on
    /// grid column i and DataTable column i describing the same field. The _Add*Column helpers keep
    /// that pairing by adding to both collections. _AddTempleteColumn adds only a grid column, so
    /// DataTable indices for columns added after it no longer line up with grid indices.
    /// </summary>
    public class IdeaGridEditable : DataGrid
    {

        #region DataGridExtention Delegates

        /// <summary>
        /// Delegates that carry a ref bool cancel let a subscriber veto the step: the handler sets
        /// cancel to true and the grid checks the flag right after the call. For UserPressEnter, a
        /// true flag marks the key handled and stops all further processing of that Return press.
        /// </summary>
        public delegate void UserPressEnter(int rowID, int ColumnID, string text, ref bool cancel);
        /// <summary>
        /// For the plus key the flag works the other way round: a true value does not block
        /// anything. Instead it makes the end of PreviewKeyDown synthesize a key press through
        /// keybd_event.
        /// </summary>
        public delegate void UserPressPluse(int rowID, int ColumnID, string text, ref bool cancel);
        public delegate void UserPressMinus(int rowID);
        public delegate void RowValueChanged(int rowID);
        public delegate void RowDeleted();
        public delegate void RowDeleteing(int rowID);
        public delegate void NewRowAdded(int newRowID);
        public delegate void RowSaved(int rowID, int ticketID);
        public delegate void RowUpdated(int rowID, int ticketID);
        public delegate void AfterTicketSaving(int TickedID);
        public delegate void AfterTicketUpdating(int TickedID);
        public delegate void BeforeNewRowAdded(int OldRowID, ref bool cancel);
        public delegate void BeforeMoveToNextRow(int OldRowID, ref bool cancel);
        public delegate void TextBoxMoving(int rowID, int ColumnID, ref bool cancel);
        public delegate void BeforeTextBoxMove(int rowID, int ColumnID, string text, ref bool cancel);
        public delegate void AfterTextBoxMove(int rowID, int ColumnID, string text);
        public delegate void UserChooseExpireDate(DateTime Expirydate);
        public delegate void ItemInjected(int InjectionRow);
        public delegate void LoadedRowLoaded(int LodedRow);
        #endregion

        #region Grid depenceny properties
        /// <summary>
        /// Registered under the CLR property's own name with a default of true. The callback pushes
        /// the new value through the _AlterRowColorIsActive setter so that AlternationCount follows
        /// it. The setter's SetValue then stores an equal value, and WPF raises no second change
        /// callback for an equal value, so this does not loop.
        /// </summary>
        public static readonly DependencyProperty AlternatRowProperty =
              DependencyProperty.Register(nameof(_AlterRowColorIsActive),
                                          typeof(bool),
                                          typeof(IdeaGridEditable),
                                          new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender,
                                          (d, e) =>
                                          {
                                              ((IdeaGridEditable)d)._AlterRowColorIsActive = (bool)e.NewValue;
                                          }));
        /// <summary>
        /// The callback copies the brush into AlternatingRowBackground only while alternation is
        /// active. If it is inactive, the property still holds the new brush but the visible
        /// alternate color stays as it was.
        /// </summary>
        public static readonly DependencyProperty AlternatRowColorProperty =
             DependencyProperty.Register("_AlterRowColor ",
                                         typeof(Brush),
                                         typeof(IdeaGridEditable),
                                         new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
                                        (d, e) =>
                                        {
                                            if (((IdeaGridEditable)d)._AlterRowColorIsActive)
                                            {
                                                ((IdeaGridEditable)d)._AlterRowColor = (Brush)e.NewValue;
                                            }
                                        }));
        /// <summary>
        /// Property-changed callbacks run only on a change, never for the default value. So the Red
        /// default here is not pushed into RowBackground until something assigns this property.
        /// </summary>
        public static readonly DependencyProperty DefultRowColorProperty =
            DependencyProperty.Register("_RowBackground",
                                        typeof(Brush),
                                        typeof(IdeaGridEditable),
                                        new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender,
                                        (d, e) =>
                                        {
                                            ((IdeaGridEditable)d)._RowBackground = (Brush)e.NewValue;
                                        }));
        /// <summary>
        /// The callbacks for the foreground, header and grid background properties forward to
        /// setters that store the brush in plain fields. Reading the CLR property returns that
        /// field, not GetValue of the dependency property.
        /// </summary>
        public static readonly DependencyProperty RowForegroundProperty =
            DependencyProperty.Register("_RowForeground",
                                        typeof(Brush),
                                        typeof(IdeaGridEditable),
                                        new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
                                        (d, e) =>
                                        {
                                            ((IdeaGridEditable)d)._RowForeground = (Brush)e.NewValue;
                                        }));
        /// <summary>
        /// Each change goes through _HeaderBackground, which wraps the current row and column
        /// header styles in new ones, so repeated changes build up a BasedOn chain.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("_HeaderBackground",
                                        typeof(Brush),
                                        typeof(IdeaGridEditable),
                                        new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
                                        (d, e) =>
                                        {
                                            ((IdeaGridEditable)d)._HeaderBackground = (Brush)e.NewValue;
                                        }));
        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register("_HeaderForeground",
                                        typeof(Brush),
                                        typeof(IdeaGridEditable),
                                        new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
                                        (d, e) =>
                                        {
                                            ((IdeaGridEditable)d)._HeaderForeground = (Brush)e.NewValue;
                                        }));
        public static readonly DependencyProperty GridBackgroundProperty =
        DependencyProperty.Register("_GridBackground",
                                    typeof(Brush),
                                    typeof(IdeaGridEditable),
                                    new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender,
                                    (d, e) =>
                                    {
                                        ((IdeaGridEditable)d)._GridBackground = (Brush)e.NewValue;
                                    }));
        /// <summary>
        /// Each change rebuilds the grid-level CellStyle through _SelectedCellColor and replaces
        /// the previous one outright.
        /// </summary>
        public static readonly DependencyProperty SelectedCellColorProperty =
            DependencyProperty.Register("_SelectedCellColor",
                                        typeof(Brush),
                                        typeof(IdeaGridEditable),
                                        new FrameworkPropertyMetadata(Brushes.Blue, FrameworkPropertyMetadataOptions.AffectsRender,
                                        (d, e) =>
                                        {
                                            ((IdeaGridEditable)d)._SelectedCellColor = (Brush)e.NewValue;
                                        }));
        /// <summary>
        /// Forwarded to _SelectedCellForegroundColor. That setter styles only the columns that
        /// exist at the time, so columns added later do not get the selected foreground.
        /// </summary>
        public static readonly DependencyProperty SelectedCellForegroundColorProperty =
        DependencyProperty.Register("_SelectedCellForegroundColor",
                                    typeof(Brush),
                                    typeof(IdeaGridEditable),
                                    new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender,
                                    (d, e) =>
                                    {
                                        ((IdeaGridEditable)d)._SelectedCellForegroundColor = (Brush)e.NewValue;
                                    }));
        #endregion

        /// <summary>
        /// Runs once per type, before any instance is created.
        /// </summary>
        static IdeaGridEditable()
        {
            // Makes WPF look up this control's default style by the IdeaGridEditable type key
            // instead of the inherited DataGrid key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaGridEditable), new FrameworkPropertyMetadata(typeof(IdeaGridEditable)));
        }

        #region Colors

        /// <summary>
        /// Backing fields for brush properties that are not read from their dependency properties;
        /// each setter writes here and also to the matching DataGrid property.
        /// </summary>
        Brush RowForeGround;
        Brush HeaderBackground;
        Brush headerForeground;
        Brush Gridbackground;
        #endregion
        #region DataGrid Accessors

        /// <summary>
        ///  Set the alternat Row color if active
        /// </summary>
        public bool _AlterRowColorIsActive
        {
            // Reads the dependency property, so the default of true applies until something sets
            // it.
            get { return (bool)GetValue(AlternatRowProperty); }
            set
            {
                SetValue(AlternatRowProperty, value);
                // An AlternationCount of 2 gives rows the index pattern 0,1,0,1, so rows 1, 3, 5
                // and so on get AlternatingRowBackground. A count of 0 turns alternation off and
                // the alternate brush is not used.
                if (value)
                {
                    this.AlternationCount = 2;
                }
                else
                {
                    this.AlternationCount = 0;
                }
            }
        }
        /// <summary>
        ///  Set the alternat Row color
        /// </summary>
        public Brush _AlterRowColor
        {
            get { return (Brush)GetValue(AlternatRowColorProperty); }
            set
            {
                // While alternation is off, the assignment is dropped completely: neither the
                // dependency property nor AlternatingRowBackground changes.
                if (_AlterRowColorIsActive)
                {
                    SetValue(AlternatRowColorProperty, value);
                    this.AlternatingRowBackground = value;
                }
            }
        }

        /// <summary>
        /// Set the defult Row's Background color
        /// </summary>
        public Brush _RowBackground
        {
            get { return (Brush)GetValue(DefultRowColorProperty); }
            set
            {
                SetValue(DefultRowColorProperty, value);
                // Uses base.RowBackground because this class names its own wrapper _RowBackground;
                // both the dependency property and the DataGrid's row brush get the same value.
                base.RowBackground = value;
            }
        }
        /// <summary>
        ///  Set the defult Row's Foreground color
        /// </summary>
        public Brush _RowForeground
        {
            get { return RowForeGround; }
            set
            {
                RowForeGround = value;
                this.Foreground = value;
            }
        }
        /// <summary>
        /// Set the Headers Row's Background color
        /// </summary>
        public Brush _HeaderBackground
        {
            get { return HeaderBackground; }
            set
            {
                // Writes the plain backing field and leaves the HeaderBackgroundProperty
                // dependency property unchanged.
                this.HeaderBackground = value;
                // A style is sealed once it is applied and cannot take new setters, so a new style
                // is built each time. It is BasedOn the current RowHeaderStyle so that setters
                // from earlier calls, such as a header foreground, stay in effect.
                var style1 = new Style();
                style1.Setters.Add(new Setter(Control.BackgroundProperty, value));
                if (RowHeaderStyle != null)
                {
                    style1.BasedOn = this.RowHeaderStyle;
                }
                this.RowHeaderStyle = style1;
                // The same layering is done for column headers. After n header color changes,
                // ColumnHeaderStyle is a chain n styles deep.
                var style = new Style();
                style.Setters.Add(new Setter(Control.BackgroundProperty, value));
                if (ColumnHeaderStyle != null)
                {
                    style.BasedOn = ColumnHeaderStyle;
                }
                this.ColumnHeaderStyle = style;
            }
        }
        /// <summary>
        ///  Set the Headers Row's Foreground color
        /// </summary>
        public Brush _HeaderForeground
        {
            get { return headerForeground; }
            set
            {
                this.headerForeground = value;
                // Mirrors _HeaderBackground for the foreground. Because both setters layer on
                // whatever style is current, setting background and then foreground keeps both
                // colors.
                var style2 = new Style();
                style2.Setters.Add(new Setter(Control.ForegroundProperty, value));
                if (RowHeaderStyle != null)
                {
                    style2.BasedOn = this.RowHeaderStyle;
                }
                this.RowHeaderStyle = style2;
                var style = new Style();
                style.Setters.Add(new Setter(Control.ForegroundProperty, value));
                if (ColumnHeaderStyle != null)
                {
                    style.BasedOn = this.ColumnHeaderStyle;
                }
                this.ColumnHeaderStyle = style;
            }
        }

       /// <summary>
       /// Set the Grid background color
       /// </summary>
        public Brush _GridBackground
        {
            get { return this.Gridbackground; }
            set
            {
                Gridbackground = value;
                // The brush is stored in the field for the getter and in Background for display.
                this.Background = value;

            }
        }
        /// <summary>
        ///  Set the focused cell's background color
        /// </summary>
        public Brush _SelectedCellColor
        {
            get { return (Brush)GetValue(SelectedCellColorProperty); }
            set
            {
                SetValue(SelectedCellColorProperty, value);
                // Only the selected state is styled. A trigger on IsSelected sets the cell
                // background, and unselected cells keep their normal look.
                Style style = new Style { TargetType = typeof(DataGridCell) };
                Trigger t1 = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
                t1.Setters.Add(new Setter(BackgroundProperty, value));
                style.Triggers.Add(t1);
                // A column's own CellStyle takes precedence over the grid's CellStyle. This brush
                // therefore shows only on columns that have no CellStyle of their own, and several
                // helpers in this class give columns their own CellStyle.
                this.CellStyle = style;
            }

        }
        /// <summary>
        ///  Set the focused cell's Foreground color
        /// </summary>
        public Brush _SelectedCellForegroundColor
        {
            get { return (Brush)GetValue(SelectedCellForegroundColorProperty); }
            set
            {
                SetValue(SelectedCellForegroundColorProperty, value);
                // Applied per column, with each new style BasedOn the column's current CellStyle
                // so that alignment or click-handling setters survive. Only the columns present
                // now are changed.
                if (Columns.Count() > 0)
                {
                    foreach (var item in Columns)
                    {
                        Style style = new Style { TargetType = typeof(DataGridCell) };
                        Trigger t1 = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
                        t1.Setters.Add(new Setter(ForegroundProperty, value));
                        style.Triggers.Add(t1);
                        if (item.CellStyle != null)
                            style.BasedOn = item.CellStyle;
                        item.CellStyle = style;
                    }
                }
            }

        }

        /// <summary>
        /// Get or Set the head height.
        /// </summary>
        public double _HeaderRowHeight
        {
            // A plain alias for ColumnHeaderHeight.
            get { return ColumnHeaderHeight; }
            set { ColumnHeaderHeight = value; }
        }

        /// <summary>
        /// Set if the arrow keeyboard will accept the edit or closing edit
        /// </summary>
        public bool _ArrowKeysAcceptEdit { get; set; }
        /// <summary>
        ///  Get the Current Cell content its depend on Enter keypress Event
        /// </summary>
        public string CellContent { get; private set; }

        /// <summary>
        ///  Set if user can click on any cell and will automatichly enter edit mode
        /// </summary>
        public bool _EnableClickonCell { get; set; }


        /// <summary>
        ///  Determain how many row will inject in the grid
        /// </summary>
        public int _Rows
        {
            // Counts DataTable rows, which includes the empty trailing row that _InitializeEdit
            // adds when AddEmptyRowAtEndOfGrid is true.
            get { return _dataSource.Rows.Count; }
            set
            {
                // With no columns there is no schema for rows, so the call shows a message and
                // leaves the table as it was.
                if (Columns.Count() < 1)
                {
                    MessageBox.Show("There is no columns");
                    return;
                }
                _rows = value;
                // Replaces every row with value blank rows whose cells take each DataColumn's
                // DefaultValue. For example, a value of 3 leaves exactly 3 rows. If
                // _InitializeEdit has already wired the table events, each NewRow raises
                // TableNewRow and each Add raises RowChanged, so subscribers hear about every
                // generated row.
                _dataSource.Rows.Clear();
                for (int i = 0; i < _rows; i++)
                {
                    DataRow dr = _dataSource.NewRow();
                    _dataSource.Rows.Add(dr);
                }
            }
        }
        /// <summary>
        ///  Get and Set the Current Row destination 
        /// </summary>
        public int _SelectedRow
        {

            // Returns RowID, which PreparingCellForEdit overwrites whenever a cell enters edit
            // mode, so after editing it reflects the edited row rather than the last value
            // assigned here.
            get { return RowID; }
            set
            {
                // With no items there is nothing to select, and RowID keeps its old value.
                if (Items.Count == 0)
                {
                    return;
                }
                // Values past the end are clamped to the last item. For example, with 5 items a
                // value of 9 becomes 4. Negative values are not clamped.
                if (this.Items.Count <= value)
                {
                    value = this.Items.Count - 1;
                }
                // Only full-row mode moves the visible selection here. In cell mode only RowID
                // changes, and _SelectedColumn uses it when it builds CurrentCell, so set the row
                // before the column.
                if (this.SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    this.Focus();
                    this.SelectedItem = Items[value];
                }
                RowID = value;

            }
        }
        /// <summary>
        ///   Get and Set the Current Column destination 
        /// </summary>
        public int _SelectedColumn
        {
            get { return ColumnID; }
            set
            {
                // Clamps to the last column in the same way as the row setter; for example, with 4
                // columns a value of 7 becomes 3.
                if (Columns.Count <= value)
                {
                    value = Columns.Count - 1;
                }
                if (SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    this.Focus();
                    // Builds the current cell from _SelectedRow, so this needs at least one item
                    // and a valid RowID.
                    this.CurrentCell = new DataGridCellInfo(this.Items[_SelectedRow], Columns[value]);
                    this.SelectedCells.Clear();
                    this.SelectedCells.Add(CurrentCell);
                    // GetDataGridCell returns null when the row's container has not been
                    // generated, such as a virtualized row that is off screen.
                    Keyboard.Focus(GetDataGridCell(SelectedCells.FirstOrDefault()));
                }

                ColumnID = value;
            }
        }

        /// <summary>
        ///  Set all colums to be aligend to left or center or right.
        /// </summary>
        public bool _AutoColumnAligment
        {
            get { return _autoColumnAligment; }
            set
            {
                // Only true applies styles. Assigning false records the flag but does not remove
                // alignment styles that were added earlier.
                if (value)
                {
                    int Counter = 0;
                    foreach (var item in Columns)
                    {
                        if (value)
                        {
                            // Looks up the DataTable column by the same index as the grid column.
                            // String columns are aligned left and all others centered; for
                            // example, a text name column goes left while an int quantity column
                            // is centered.
                            if (_dataSource.Columns[Counter].DataType == typeof(string))
                            {
                                Style styleText = new Style { TargetType = typeof(DataGridCell) };

                                // BasedOn keeps earlier cell setters, such as a background or a
                                // click handler, while adding the alignment setter.
                                if (item.CellStyle != null)
                                    styleText.BasedOn = item.CellStyle;
                                styleText.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
                                item.CellStyle = styleText;

                                Style headerStyle = new Style(typeof(DataGridColumnHeader));
                                headerStyle.Setters.Add(new Setter(DataGridColumnHeader.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
                                // Header styles are replaced rather than layered, so any earlier
                                // HeaderStyle on the column is lost.
                                item.HeaderStyle = headerStyle;

                            }
                            else
                            {
                                Style styleText = new Style { TargetType = typeof(DataGridCell) };
                                styleText.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                                if (item.CellStyle != null)
                                    styleText.BasedOn = item.CellStyle;
                                item.CellStyle = styleText;
                                Style headerStyle = new Style(typeof(DataGridColumnHeader));
                                headerStyle.Setters.Add(new Setter(DataGridColumnHeader.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                                item.HeaderStyle = headerStyle;
                            }
                        }
                        Counter++;
                    }
                }
                _autoColumnAligment = value;
            }
        }
        /// <summary>
        ///  Set all colums to be resize it self automaticly.
        /// </summary>
        public bool _AutoColumnSize
        {
            get { return _autoColumnSize; }
            set
            {
                // Gives every column a star width of 1, so all columns share the available width
                // equally. Assigning false leaves existing widths as they are.
                int Counter = 0;
                foreach (var item in Columns)
                {
                    if (value)
                        item.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    Counter++;
                }
                _autoColumnSize = value;
            }
        }

        /// <summary>
        /// When true, pressing Enter at the last cell of the last row does not call AddNew; focus
        /// goes to the current position instead.
        /// </summary>
        public bool _DontAllowNewRow { get; set; }
        #endregion

        #region Fields        

        /// <summary>
        /// One-shot flag set by the name-based _SetCellValue overload. The next RowChanged that
        /// finds an OnRowValueChanged subscriber swallows that notification and clears the flag. It
        /// is set even when no write happens, and it stays set while there are no subscribers.
        /// </summary>
        private bool _disableRowValueChanged = false;


        /// <summary>
        /// Current cell position. ColumnID comes from the column's DisplayIndex, which matches the
        /// collection index because column reordering is disabled.
        /// </summary>
        private int ColumnID;
        private int RowID;
        /// <summary>
        /// The table the grid is bound to through DefaultView. Sorting is disabled, so row index i
        /// in the table is item i in Items, apart from a pending new item or placeholder at the
        /// end.
        /// </summary>
        public DataTable _dataSource;


        /// <summary>
        /// Holds the last row count requested through _Rows.
        /// </summary>
        private int _rows;
        private bool _autoColumnAligment = false;
        private bool _autoColumnSize = false;
        /// <summary>
        /// Computed by _InitializeEdit from the columns' IsReadOnly flags. For columns [read-only,
        /// read-only, editable, editable, read-only], first is 2 and last is 3.
        /// </summary>
        private int firstEditableColumnIndex = 0;
        private int lastEditableColumnIndex = 0;

        /// <summary>
        /// Isinit stops _InitializeEdit from running twice until _Reset clears it. firstbuild and
        /// initialColumn decide whether the per-column header and stretch setup runs again.
        /// </summary>
        private bool Isinit = false;
        private bool firstbuild = false;
        private bool initialColumn = false;
        #endregion

        #region Events
        /// <summary>
        /// Every event is null-checked before it is raised, so unsubscribed events are simply
        /// skipped.
        /// </summary>
        public event TextBoxMoving OntextBoxMoving;
        public event BeforeTextBoxMove OnBeforeTextBoxMove;
        public event AfterTextBoxMove OnAfterTextBoxMove;
        public event UserPressEnter OnUserPressEnter;
        public event UserPressPluse OnUserPressPluse;
        public event UserPressMinus OnUserPressMinus;
        public event RowValueChanged OnRowValueChanged;
        public event RowDeleted OnRowDeleted;
        public event RowDeleteing OnRowDeleting;
        public event NewRowAdded OnNewRowAdded;
        public event BeforeNewRowAdded OnBeforeNewRowAdded;
        public event BeforeMoveToNextRow OnBeforeMoveToNextRow;
        public event LoadedRowLoaded OnLoadedRowLoaded;




        #endregion
        /// <summary>
        /// Replaced in _InitializeEdit by clones of _dataSource, which copy its columns but no
        /// rows.
        /// </summary>
        private DataTable _rowsToUpdat = new DataTable();
        private DataTable _rowsToSave = new DataTable();
        /// <summary>
        /// Turns off user sorting, reordering, resizing and row add or delete, so that row order
        /// and column order stay fixed and index-based access stays valid. Rows are added only
        /// through this class's own navigation and methods.
        /// </summary>
        public IdeaGridEditable()
        {
            CanUserSortColumns = false;
            CanUserReorderColumns = false;
            CanUserDeleteRows = false;
            CanUserAddRows = false;
            CanUserResizeRows = false;
            CanUserResizeColumns = false;
            CanSelectMultipleItems = false;
            AutoGenerateColumns = false;
            RowHeight = 36;
            // Cell selection is the mode the navigation code is written for; most helpers take a
            // separate path or do nothing in FullRow mode.
            SelectionUnit = DataGridSelectionUnit.Cell;
            #region Binding Event handeling
            this.PreparingCellForEdit += MyDataGrid_PreparingCellForEdit;
            this.CellEditEnding += MyDataGrid_CellEditEnding;
            this.PreviewKeyDown += MyDataGrid_PreviewKeyDown;
            this.SelectedCellsChanged += MyDataGrid_SelectedCellsChanged;
            this.LoadingRow += IdeaGridEditable_LoadingRow;
            this.LostFocus += MyDataGrid_LostFocus;
            this.SizeChanged += ideaDataGrid_SizeChanged;
            this.GotKeyboardFocus += IdeaGridEditable_GotKeyboardFocus;


            // Starts with no columns. The _Add*Column helpers fill in the schema before
            // _InitializeEdit binds the view and wires the table events.
            _dataSource = new DataTable();
            MouseDown += IdeaGridEditable_MouseDown;
            // Tab enters the grid once, and arrow-key focus movement stays inside the grid instead
            // of leaving at its edges.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Once);
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Contained);
            KeyboardNavigation.SetIsTabStop(this, true);
            ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
            Loaded += (s1, e1) =>
            {

            };

            #endregion
        }
        void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {

        }
        private void IdeaGridEditable_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click that lands on the grid's own surface rather than a cell or row pulls focus
            // to the grid itself. GotKeyboardFocus then moves that focus on to the current cell.
            if (!(Keyboard.FocusedElement is DataGridCell || Keyboard.FocusedElement is DataGridRow))
            {
                Focus();
                e.Handled = true;
            }
        }
        private void IdeaGridEditable_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When the grid itself, or anything other than a cell, textbox, checkbox or row,
            // receives focus and rows exist, the current cell is reselected from RowID and
            // ColumnID.
            if (_dataSource.Rows.Count > 0 || Items.Count > 0)
            {
                if (!(Keyboard.FocusedElement is DataGridCell || Keyboard.FocusedElement is IdeaTextbox || Keyboard.FocusedElement is CheckBox || Keyboard.FocusedElement is DataGridRow))
                {
                    _MoveTextBox(RowID, ColumnID);
                    e.Handled = true;
                }
            }
        }

        private void ideaDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void MyDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (e.AddedCells.Count > 0)
            {
                // Hides the new-item placeholder when the newly selected cell is not on the last
                // item, unless an add is pending. For example, with 5 items, selecting index 3
                // gives 5-3=2, so the placeholder is removed; index 4 gives 1, so it stays.
                if (Items.Count - Items.IndexOf(e.AddedCells[0].Item) != 1)
                {
                    IEditableCollectionView editableCollectionView = Items;
                    if (editableCollectionView != null && !editableCollectionView.IsAddingNew)
                    {
                        editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                    }
                }
            }

            // Commits any edit and clears the selection, then queues BeginEdit on the dispatcher
            // so that it runs after the selection change has finished. This is what puts each
            // newly selected cell straight into edit mode.
            CommitEdit();
            this.SelectedCells.Clear();
            this.Dispatcher.BeginInvoke(new Action(() =>
             {
                 BeginEdit();
             }));
        }
        private void IdeaGridEditable_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show 1-based numbers, so index 0 shows 1. Headers are set only as rows
            // load, and _DeleteRow renumbers realized rows after a removal.
            e.Row.Header = e.Row.GetIndex() + 1;
            if (OnLoadedRowLoaded != null)
                OnLoadedRowLoaded(e.Row.GetIndex());
        }
        /// <summary>
        /// LostFocus is a bubbling routed event, so this also runs when a textbox inside a cell
        /// loses focus, not only when the grid as a whole does. Any exception in here is swallowed.
        /// </summary>
        private void MyDataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                IEditableCollectionView editableCollectionView = Items;
                // Only runs with more than one item. A grid holding a single row or only the
                // placeholder skips this cleanup.
                if (editableCollectionView != null && Items.Count > 1)
                {
                    var col = Columns[_SelectedColumn] as IdeaTextColumn;
                    var cell = GetDataGridCell(new DataGridCellInfo(Items[_SelectedRow], Columns[_SelectedColumn]));
                    // An editor textbox left empty is refilled, with the column's DefaultValue if
                    // it has one, or else with the value still stored in the table, which restores
                    // the pre-edit value. Subscribers are then told that the row changed.
                    if (cell != null && cell.Content is IdeaTextbox && (cell.Content as IdeaTextbox).Text.Length == 0)
                    {
                        if (col.DefaultValue != null)
                        {
                            _SetCellValue(_SelectedRow, _SelectedColumn, col.DefaultValue.ToString());
                        }
                        else
                        {
                            _SetCellValue(_SelectedRow, _SelectedColumn, _dataSource.Rows[_SelectedRow][_SelectedColumn].ToString());
                        }
                        if (OnRowValueChanged != null)
                        {
                            OnRowValueChanged(_SelectedRow);
                        }

                    }
                    // A pending added item is committed only when no edit is open, and the
                    // placeholder is then hidden so that leaving the grid does not leave an empty
                    // add row.
                    if (!editableCollectionView.IsEditingItem)
                    {
                        editableCollectionView.CommitNew();
                    }
                    editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reports RowID, the current edit position, instead of the index of the row that actually
        /// changed. A value written by code to another row is therefore reported against the
        /// current row.
        /// </summary>
        void _dataSource_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (OnRowValueChanged != null)
            {
                if (_disableRowValueChanged)
                {
                    _disableRowValueChanged = false;
                    return;
                }
                OnRowValueChanged(RowID);
            }
        }
        void _dataSource_Changing(object sender, DataRowChangeEventArgs e)
        {
        }
        /// <summary>
        /// Raised after a DataRow is deleted; the handler receives no index.
        /// </summary>
        void _dataSource_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            if (OnRowDeleted != null)
            {
                OnRowDeleted();
            }
        }
        /// <summary>
        /// Suppressed in read-only mode, and otherwise reports RowID, the current position, rather
        /// than the row being deleted.
        /// </summary>
        void _dataSource_RowDeleting(object sender, DataRowChangeEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }
            if (OnRowDeleting != null)
            {
                OnRowDeleting(RowID);
            }
        }
        /// <summary>
        /// TableNewRow fires when NewRow creates a row, before it is added. The reported index is
        /// Items.Count - 1 at that moment; with 4 items it is 3.
        /// </summary>
        private void _dataSource_TableNewRow(object sender, DataTableNewRowEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }
            if (OnNewRowAdded != null)
            {
                OnNewRowAdded(this.Items.Count - 1);
            }
        }

        #region Key events


        /// <summary>
        /// Handles keys in a fixed order: Tab becomes Return, then end-of-grid Return, minus, Enter
        /// validation, plus, Home, then navigation. After that, every key that is not cancelled
        /// puts the grid back into edit mode.
        /// </summary>
        protected void MyDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                // The Tab press is swallowed and replayed as a synthetic Return PreviewKeyDown
                // through InputManager. This handler runs again for that Return, so Tab and Enter
                // share one path.
                var returnKeyArgs = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual((Visual)sender), 0, Key.Return) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
                InputManager.Current.ProcessInput(returnKeyArgs);
            }
            // Return on the last item at the last editable column shows the placeholder at the
            // end, so that navigation can add a new item.
            if (e.Key == Key.Return && RowID == Items.Count - 1 && ColumnID == lastEditableColumnIndex)
            {
                IEditableCollectionView editableCollectionView = Items;
                if (editableCollectionView != null)
                {
                    editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
                }
            }
            // The minus keys notify subscribers only; they cannot cancel or change the key
            // handling.
            if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                if (OnUserPressMinus != null) OnUserPressMinus(RowID);
            }
            bool cancel = false;

            if (e.Key == Key.Return && Items.Count != 0)
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                // The cast yields null for columns that are not IdeaTextColumn, such as checkbox
                // columns. The numeric check below tests for null, and the default-value fill
                // depends on the cell holding an IdeaTextbox.
                var col = Columns[ColumnID] as IdeaTextColumn;
                if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    // An unnamed cell gets a name from Engines.GetRandomString(8). A cell that
                    // already has a name keeps it on later presses.
                    if (cell.Name == null || cell.Name.Length == 0)
                        cell.Name = Engines.GetRandomString(8);
                    if (cell.Content is IdeaTextbox)
                    {
                        IdeaTextbox txt = cell.Content as IdeaTextbox;
                        CellContent = txt.Text;
                        // An empty entry in a column with a DefaultValue gets that default written
                        // into the textbox and committed before the Enter handler sees
                        // CellContent. For content that is not an IdeaTextbox, CellContent keeps
                        // the value set by the last edit start or end.
                        if (CellContent.Length == 0 && col.DefaultValue != null)
                        {
                            CellContent = col.DefaultValue.ToString();
                            txt.Text = CellContent;
                            cell.Content = txt;
                            CommitEdit(DataGridEditingUnit.Cell, false);
                            if (OnRowValueChanged != null)
                                OnRowValueChanged(_SelectedRow);
                        }
                    }
                }
                if (CellContent == null)
                {
                    return;
                }
                if (col != null && (col.colDataType == ColumnDataTypesEnum.intNumber || col.colDataType == ColumnDataTypesEnum.longInt || col.colDataType == ColumnDataTypesEnum.doubleNumber))
                {
                    // Numeric entries longer than 9 characters need confirmation. "1234567890" has
                    // 10 characters and prompts, and the count includes signs and separators, so
                    // "-12345678.5" counts 11. Declining marks the key handled and stops here.
                    if (CellContent.Length > 9)
                    {
                        if (!new IdeaMessage().Confirm("gridLimitConfirm".Translate(), false))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }

                if (this.OnUserPressEnter != null)
                {
                    // Subscribers get the row, the column and the entered text, and can stop all
                    // further handling of this Return.
                    this.OnUserPressEnter(this.RowID, this.ColumnID, this.CellContent, ref cancel);
                }
                if (cancel)
                {
                    e.Handled = true;
                    return;
                }
            }

            bool Cutomcancel = false;
            // The plus key is either numpad Add or Shift with the main-row plus key.
            if (e.Key == Key.Add || ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && e.Key == Key.OemPlus))
            {

                if (this.OnUserPressPluse != null)
                {
                    this.OnUserPressPluse(this.RowID, this.ColumnID, this.CellContent, ref Cutomcancel);
                }

            }
            if (e.Key == Key.Home && SelectionUnit == DataGridSelectionUnit.Cell)
            {
                // Home jumps to the first editable column of the current row, opens it for editing
                // and selects its text. This needs the cell's container to be realized.
                var cell = GetDataGridCell(new DataGridCellInfo(Items[this._SelectedRow], Columns[firstEditableColumnIndex]));
                cell.Focus();
                cell.IsEditing = true;
                if (cell.Content is IdeaTextbox)
                    (cell.Content as IdeaTextbox).SelectAll();
            }
            if (!(cancel))
            {
                // Only Return, Up and Down reach the navigation routine; other keys fall through
                // to BeginEdit.
                if (e.Key == Key.Return || e.Key == Key.Up || e.Key == Key.Down)
                {
                    keyboardDataGridNavigation(this, e, false);
                }
                // Moving up hides the placeholder, commits, and cancels any pending added item, so
                // that an empty row started at the bottom is discarded when the user leaves it
                // upward.
                if (e.Key == Key.Up && _dataSource.Rows.Count != 0)
                {
                    IEditableCollectionView editableCollectionView = Items;
                    if (editableCollectionView != null)
                    {
                        editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                        this.CommitEdit();
                        if (editableCollectionView.CanRemove)
                        {
                            editableCollectionView.CancelNew();
                        }
                    }
                }
            }
            else
                e.Handled = true;
            // Escape is marked handled so the DataGrid's own Escape handling, which would cancel
            // the edit, does not run.
            if (e.Key == Key.Escape)
                e.Handled = true;

            // After every key that is not stopped, the current cell goes back into edit mode,
            // which keeps typing always aimed at a cell editor.
            if (!IsReadOnly)
            {
                BeginEdit();
            }
            if (Cutomcancel)
            {
                // Sends a synthesized key down, waits 100 ms on the UI thread, then sends the
                // key-up (flag 2). The keystroke goes to whichever window has focus and comes back
                // through this handler as a new key event.
                keybd_event(13, 0, 0, 0);
                Thread.Sleep(100);
                keybd_event(13, 0, 2, 0);
            }
        }

        /// <summary>
        /// The Win32 keybd_event function puts synthetic keystrokes into the system input queue,
        /// not into a particular control.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        /// <summary>
        /// Subscribers get the row index, the column DisplayIndex and the text about to be
        /// committed. Setting cancel keeps the cell in edit mode by cancelling the DataGrid's
        /// commit.
        /// </summary>
        public void MyDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }

            // A TextBox editor supplies its live text. Other editors, such as a checkbox, fall
            // back to the table value at RowID and ColumnID, which is still the pre-commit value.
            CellContent = e.EditingElement is TextBox ? (e.EditingElement as TextBox).Text : _GetCellValue(RowID, ColumnID);

            bool cancel = false;
            if (OnBeforeTextBoxMove != null)
            {
                OnBeforeTextBoxMove(e.Row.GetIndex(), e.Column.DisplayIndex, CellContent, ref cancel);
            }
            if (cancel)
            {
                e.Cancel = true;
            }
        }
        protected void MyDataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // This is where RowID and ColumnID are kept up to date. Every cell that enters edit
            // mode, by key, click or code, becomes the current position.
            RowID = e.Row.GetIndex();
            ColumnID = e.Column.DisplayIndex;
            // Reads the stored value, so CellContent holds the text before editing until Enter or
            // CellEditEnding refreshes it.
            CellContent = _GetCellValue(RowID, ColumnID);
            if (OnAfterTextBoxMove != null)
            {
                OnAfterTextBoxMove(e.Row.GetIndex(), e.Column.DisplayIndex, CellContent);
            }
        }

        /// <summary>
        /// The first stage decides whether the open edit is committed or cancelled; the second
        /// moves focus for Up, Down or Enter. Passing move as true makes any key behave like Enter.
        /// Callers in this class pass false.
        /// </summary>
        private void keyboardDataGridNavigation(DataGrid dg, KeyEventArgs e, bool move)
        {
            try
            {
                // With no rows the method returns inside the try, skipping the final e.Handled, so
                // the DataGrid still sees the key.
                if (_Rows == 0)
                    return;
                // Return commits. Up or Down commits, after filling an empty textbox with the
                // column default, only when _ArrowKeysAcceptEdit is true. Otherwise the edit is
                // cancelled, and text typed before an arrow key is discarded.
                if (e.Key == Key.Return || move)
                {
                    CommitEdit();
                }
                else if (_ArrowKeysAcceptEdit && (e.Key == Key.Up || e.Key == Key.Down))
                {
                    var col = Columns[_SelectedColumn] as IdeaTextColumn;
                    DependencyObject dep = (DependencyObject)e.OriginalSource;

                    // iteratively traverse the visual tree
                    while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    if (dep == null)
                        return;
                    DataGridCell cell = dep as DataGridCell;
                    // The cell is committed once, then the empty textbox is given the default, and
                    // the grid commits again so that the default reaches the table.
                    CommitEdit(DataGridEditingUnit.Cell, false);
                    if (cell.Content is IdeaTextbox)
                    {
                        IdeaTextbox txt = cell.Content as IdeaTextbox;
                        CellContent = txt.Text;
                        if (CellContent.Length == 0 && col.DefaultValue != null)
                        {
                            CellContent = col.DefaultValue.ToString();
                            txt.Text = CellContent;
                            cell.Content = txt;
                        }
                    }
                    CommitEdit();

                }
                else
                    CancelEdit();
                // When moving down, the placeholder is hidden if the view can remove items, so the
                // pointer does not land on an add row.
                if (e.Key == Key.Down)
                {
                    IEditableCollectionView editableCollectionView = Items;
                    if (Items.Count > Items.CurrentPosition && editableCollectionView != null && editableCollectionView.CanRemove)
                    {
                        editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                    }

                }
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    // Vertical moves are handled here only when keyboard focus is on a
                    // DataGridCell itself; otherwise the method returns without marking the key
                    // handled.
                    var cell = e.KeyboardDevice.FocusedElement as DataGridCell;
                    if (cell == null) return;

                    DependencyObject predictFocusable = null;

                    if (e.KeyboardDevice.FocusedElement is IdeaTextbox)
                    {
                        if ((e.KeyboardDevice.FocusedElement as IdeaTextbox).Text == "")
                        {
                            (e.KeyboardDevice.FocusedElement as IdeaTextbox).Text = "0";
                            predictFocusable = (e.KeyboardDevice.FocusedElement as IdeaTextbox).PredictFocus(FocusNavigationDirection.Up);
                        }
                    }
                    else
                    {
                        // Predicts the cell above, replaces it with the cell below for Down, and
                        // focuses it only if the prediction is a cell. At the top or bottom edge
                        // focus stays where it is.
                        predictFocusable = cell.PredictFocus(FocusNavigationDirection.Up);
                        if (e.Key == Key.Down)
                        {
                            predictFocusable = cell.PredictFocus(FocusNavigationDirection.Down);
                        }
                        if (predictFocusable is DataGridCell)
                        {
                            (predictFocusable as DataGridCell).Focus();
                        }
                    }
                }
                else if (e.Key == Key.Return || move)
                {
                    {
                        // Enter path: the starting cell is the focused cell, or the nearest cell
                        // above the focused element, such as the textbox editor inside it.
                        if (e.KeyboardDevice.FocusedElement == null)
                            return;
                        if (e.KeyboardDevice.FocusedElement != null ||
                            e.KeyboardDevice.FocusedElement is DataGridCell ||
                           FindParent<DataGridCell>(e.KeyboardDevice.FocusedElement as UIElement) != null)
                        {
                            DataGridCell current;
                            if (!(e.KeyboardDevice.FocusedElement is DataGridCell))
                                current = FindParent<DataGridCell>(e.KeyboardDevice.FocusedElement as UIElement);
                            else
                                current = e.KeyboardDevice.FocusedElement as DataGridCell;

                            if (current == null) return;
                            // Deselects the starting cell, then walks right one predicted cell per
                            // pass until it finds an editable cell that no handler refuses.
                            current.IsSelected = false;
                            while (true)
                            {
                                var predictFocusable = current.PredictFocus(FocusNavigationDirection.Right);

                                // A checkbox inside a cell is a focus stop of its own, so the
                                // prediction is repeated from the checkbox to step past it to the
                                // next cell.
                                if (predictFocusable is System.Windows.Controls.CheckBox)
                                    predictFocusable = (predictFocusable as System.Windows.Controls.CheckBox).PredictFocus(FocusNavigationDirection.Right);

                                if (predictFocusable is DataGridCell)
                                {
                                    DataGridCell cell = (DataGridCell)predictFocusable;
                                    // Read-only cells are skipped by making them the new starting
                                    // point and predicting right again.
                                    if (cell.Column.IsReadOnly)
                                    {
                                        current = cell;
                                        continue;
                                    }
                                    else
                                    {
                                        // Uses the collection index of the column, which equals
                                        // DisplayIndex because reordering is off. A handler that
                                        // sets cancel makes this cell count as skipped, and the
                                        // walk continues to its right.
                                        int ColumnId = this.Columns.IndexOf(cell.Column);

                                        DataGridRow dataGridRow = DataGridRow.GetRowContainingElement(cell);
                                        bool cancel = false;
                                        int rowId = dataGridRow.GetIndex();
                                        if (OntextBoxMoving != null)
                                        {
                                            OntextBoxMoving(rowId, ColumnId, ref cancel);
                                        }
                                        if (cancel)
                                        {
                                            current = cell;
                                            continue;
                                        }
                                        // Selects and focuses the chosen cell; selection then
                                        // triggers SelectedCellsChanged, which opens it for
                                        // editing.
                                        cell.IsSelected = true;
                                        cell.Focus();
                                        break;
                                    }
                                }
                                else if (predictFocusable == null)
                                {
                                    // Nothing lies to the right, so this is the end of the row. A
                                    // null prediction downward means this is also the last row.
                                    var PredictDown = current.PredictFocus(FocusNavigationDirection.Down);

                                    if (PredictDown == null)
                                    {

                                        // Commits the whole row before asking subscribers. Either
                                        // OnBeforeMoveToNextRow or OnBeforeNewRowAdded, which
                                        // receives _Rows - 1, can stop the move, leaving focus
                                        // where it is.
                                        CommitEdit(DataGridEditingUnit.Row, true);

                                        bool cancel = false;

                                        if (OnBeforeMoveToNextRow != null) OnBeforeMoveToNextRow(_SelectedRow, ref cancel);
                                        if (cancel)
                                        {
                                            return;
                                        }
                                        if (OnBeforeNewRowAdded != null) OnBeforeNewRowAdded(this._Rows - 1, ref cancel);
                                        if (cancel)
                                        {
                                            return;
                                        }
                                        // A new row is added only when the first editable column
                                        // of the current row has a stored value. With it blank,
                                        // nothing is added, the loop ends and focus stays put.
                                        if (this._GetCellValue(_SelectedRow, firstEditableColumnIndex).Length > 0)
                                        {
                                            IEditableCollectionView editableCollectionView = Items;
                                            // AddNew starts a new item through the collection
                                            // view, unless _DontAllowNewRow blocks it; the DataRow
                                            // joins the table when the add is committed.
                                            if (editableCollectionView != null && !(this._DontAllowNewRow))
                                            {
                                                editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
                                                editableCollectionView.AddNew();
                                            }
                                            // Walks left from the current cell to the leftmost
                                            // cell of the row, which becomes the starting point
                                            // for finding the cell below.
                                            DependencyObject FirstColPredictFocusable1 = current.PredictFocus(FocusNavigationDirection.Left);
                                            while (FirstColPredictFocusable1 is DataGridCell)
                                            {
                                                if ((FirstColPredictFocusable1 as DataGridCell).PredictFocus(FocusNavigationDirection.Left) != null)
                                                    FirstColPredictFocusable1 = (FirstColPredictFocusable1 as DataGridCell).PredictFocus(FocusNavigationDirection.Left);
                                                else
                                                    break;
                                            }

                                            BeginEdit();
                                            // Walks down from that leftmost cell and makes the
                                            // first editable cell found the CurrentCell. A
                                            // read-only cell continues the walk from itself, and
                                            // anything that is not a cell ends it.
                                            while (FirstColPredictFocusable1 != null)
                                            {
                                                FirstColPredictFocusable1 = (FirstColPredictFocusable1 as FrameworkElement).PredictFocus(FocusNavigationDirection.Down);
                                                if (FirstColPredictFocusable1 is DataGridCell)
                                                {

                                                    if ((FirstColPredictFocusable1 as DataGridCell).IsReadOnly)
                                                        continue;
                                                    else
                                                        dg.CurrentCell = new DataGridCellInfo(FirstColPredictFocusable1 as DataGridCell);
                                                    break;
                                                }
                                                else
                                                    break;

                                            }
                                            if (FirstColPredictFocusable1 == null)
                                            {
                                                if (!_DontAllowNewRow)
                                                {
                                                    // No cell was found below, so focus is moved by
                                                    // index. With the placeholder at the end of Items,
                                                    // Count - 2 is the item just added; for example, 3
                                                    // rows plus the new item plus the placeholder gives
                                                    // 5, and index 3 is the new item.
                                                    this._MoveTextBox(Items.Count - 2, firstEditableColumnIndex);
                                                }
                                                else
                                                {
                                                    this._MoveTextBox(Items.CurrentPosition, firstEditableColumnIndex);
                                                }
                                            }
                                            // Hides the placeholder again once the move is done,
                                            // so that only one pending new item is shown.
                                            if (Items.Count > Items.CurrentPosition && editableCollectionView != null && editableCollectionView.CanCancelEdit)
                                            {
                                                editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                                            }
                                            if (FirstColPredictFocusable1 is IdeaTextbox)
                                            {
                                                var x = (FirstColPredictFocusable1 as IdeaTextbox).PredictFocus(FocusNavigationDirection.Right);
                                                if (x is DataGridCell && (x as DataGridCell).Column.IsReadOnly)
                                                {
                                                    // If the element reached is an IdeaTextbox whose
                                                    // right neighbor is a read-only cell, focus goes to
                                                    // the last item's first editable column.
                                                    this._MoveTextBox(Items.Count - 1, firstEditableColumnIndex);
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // A row exists below: the current row is committed, and
                                        // the walk moves left along the lower row to that row's
                                        // first cell.
                                        CommitEdit(DataGridEditingUnit.Row, true);
                                        var PredictDownFirstColPredictFocusable1 = PredictDown;


                                        while (PredictDownFirstColPredictFocusable1 is DataGridCell)
                                        {
                                            if ((PredictDownFirstColPredictFocusable1 as DataGridCell).PredictFocus(FocusNavigationDirection.Left) != null)
                                                PredictDownFirstColPredictFocusable1 = (PredictDownFirstColPredictFocusable1 as DataGridCell).PredictFocus(FocusNavigationDirection.Left);
                                            else
                                                break;
                                        }
                                        if (!(PredictDownFirstColPredictFocusable1 is DataGridCell))
                                        {
                                            break;
                                        }
                                        else
                                        {

                                            bool cancel = false;

                                            // Subscribers can stop the move down. Otherwise an
                                            // editable leftmost cell becomes current. A read-only
                                            // one becomes the starting point for another pass,
                                            // which walks right from it, so the first editable
                                            // cell of the next row is reached.
                                            if (OnBeforeMoveToNextRow != null) OnBeforeMoveToNextRow(_SelectedRow, ref cancel);
                                            if (cancel)
                                            {
                                                return;
                                            }
                                            current = PredictDownFirstColPredictFocusable1 as DataGridCell;
                                            if (!current.IsReadOnly)
                                            {
                                                dg.CurrentCell = new DataGridCellInfo(current);
                                                break;
                                            }
                                            else
                                                continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // The prediction was neither a cell nor null, such as a header
                                    // or another control, so the walk stops.
                                    break;
                                }
                            }
                        }
                        else
                            return;
                    }
                }
            }
            catch (Exception m1)
            {

                // Errors during navigation are shown with their full text. Execution then
                // continues to mark the key handled.
                MessageBox.Show(m1.ToString());
            }
            // Marking the key handled stops the DataGrid's built-in Enter and arrow handling from
            // moving focus a second time. Early returns inside the try skip this.
            e.Handled = true;
        }
        /// <summary>
        /// Advances as if the user had pressed the key itself, by synthesizing a keystroke. It
        /// works only while the grid holds keyboard focus, and it blocks the UI thread for 100 ms.
        /// </summary>
        public void _NextCell()
        {
            try
            {

                keybd_event(13, 0, 0, 0);
                Thread.Sleep(100);
                keybd_event(13, 0, 2, 0);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.ToString());
            }
        }
        /// <summary>
        /// Gets the cell as the parent of the column's generated content. That content exists only
        /// for rows whose containers are realized, so off-screen rows return null.
        /// </summary>
        private DataGridCell GetDataGridCell(DataGridCellInfo cellInfo)
        {
            var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null)
                return (System.Windows.Controls.DataGridCell)cellContent.Parent;

            return null;
        }
        #endregion

        private void Refoucse()
        {
            // Resets the position to the first row and column, so the later _SelectedRow and
            // _SelectedColumn reads are both 0.
            ColumnID = 0;
            RowID = 0;
            if (this.SelectionUnit == DataGridSelectionUnit.FullRow)
            {
                DataGridRow dgr = (DataGridRow)this.ItemContainerGenerator.ContainerFromIndex(_SelectedRow);
                this.SelectedItems.Clear();
                this.SelectedIndex = _SelectedRow;
                this.SelectedItem = dgr;
                this.SelectedItems.Add(this.SelectedItem);
                return;
            }
            if (Items.Count > 0 && Columns.Count > 0)
            {
                // Focuses cell (0,0) and makes it the current and only selected cell. If that cell
                // is not realized, focus falls back to the grid.
                var cell = GetDataGridCell(new DataGridCellInfo(Items[_SelectedRow], Columns[_SelectedColumn]));
                Keyboard.Focus(cell);
                CurrentCell = new DataGridCellInfo(Items[0], Columns[0]);
                SelectedCells.Clear();
                SelectedCells.Add(new DataGridCellInfo(Items[0], Columns[0]));
                if (cell != null)
                {
                    cell.Focus();
                }
                else
                {
                    Focus();
                }
            }
        }

        /// <summary>
        /// Call after all columns are added. Isinit is set before the row check, so a table that
        /// already has rows makes this return having done nothing, and later calls also return
        /// until _Reset.
        /// </summary>
        public void _InitializeEdit(DataTable itemSource = null, bool Autosize = false, bool AutoAlig = false, int maxWidth = 200, bool AddEmptyRowAtEndOfGrid = true)
        {

            if (Isinit)
            {
                return;
            }
            Isinit = true;
            if (_dataSource.Rows.Count > 0)
            {
                return;
            }
            IsEnabled = true;
            SelectionUnit = DataGridSelectionUnit.Cell;
            Visibility = Visibility.Visible;
            // Counts leading read-only columns. If every column is read-only, the index equals
            // Columns.Count.
            firstEditableColumnIndex = 0;
            foreach (var column in Columns)
            {
                if (!column.IsReadOnly)
                {
                    break;
                }
                else
                {
                    firstEditableColumnIndex++;
                }
            }
            // Scans from the right for the last editable column. If none is found, the previous
            // value is kept, which is 0 the first time.
            for (int i = Columns.Count - 1; i >= 0; i--)
            {
                if (!Columns[i].IsReadOnly)
                {
                    lastEditableColumnIndex = i;
                    break;
                }
            }

            for (int i = Columns.Count - 1; i >= 0; i--)
            {
                if (!_EnableClickonCell)
                {
                    // Unless _EnableClickonCell is set, every column other than the first editable
                    // one, and every checkbox column, gets a PreviewMouseDown setter that swallows
                    // clicks on cells not in edit mode. Mouse entry is thus limited to the first
                    // editable column, with the rest reached by keyboard.
                    if (i != firstEditableColumnIndex || Columns[i] is IdeaCheckBoxColumn)
                    {
                        var styleCol = new Style();
                        styleCol.TargetType = typeof(DataGridCell);
                        if (Columns[i].CellStyle != null)
                            styleCol.BasedOn = Columns[i].CellStyle;

                        styleCol.Setters.Add(new EventSetter()
                        {
                            Event = UIElement.PreviewMouseDownEvent,
                            Handler = new MouseButtonEventHandler((s2, e) =>
                                    {
                                        // Clicking a checkbox cell flips the box in code before
                                        // the click is swallowed. A null IsChecked stays null,
                                        // because negating a null bool gives null.
                                        if ((s2 as DataGridCell).Content is CheckBox)
                                        {
                                            CheckBox chk = (s2 as DataGridCell).Content as CheckBox;
                                            chk.IsChecked = !((s2 as DataGridCell).Content as CheckBox).IsChecked;
                                        }
                                        if (!(s2 as DataGridCell).IsEditing)
                                            e.Handled = true;
                                    })
                        });
                        Columns[i].CellStyle = styleCol;
                    }
                }
            }

            if (itemSource != null)
            {
                // Copies source rows by matching each IdeaCustomControle column's columnIdentifier
                // to a source column name; unmatched cells keep their defaults. For example, a
                // source column "Qty" fills the grid column whose identifier is "Qty".
                // AcceptChanges then marks each copied row as Unchanged.
                foreach (DataRow dataRow in itemSource.Rows)
                {
                    DataRow dataRow2 = _dataSource.NewRow();
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        if ((Columns[i]) is IdeaCustomControle)
                        {
                            string str = (Columns[i] as IdeaCustomControle).columnIdentifier;
                            if (itemSource.Columns.Contains(str))
                                dataRow2[i] = dataRow[str];
                        }
                    }
                    _dataSource.Rows.Add(dataRow2);
                    dataRow2.AcceptChanges();
                }

            }
            // Binds the grid to the table's DefaultView, so edits go straight into _dataSource.
            // The placeholder is then shown at the end for adding rows.
            this.ItemsSource = _dataSource.DefaultView;
            IEditableCollectionView editableCollectionView = Items;
            if (editableCollectionView != null)
            {
                editableCollectionView.NewItemPlaceholderPosition = NewItemPlaceholderPosition.AtEnd;
            }
            // Preselects the first editable cell of row 0. This is skipped when that column is the
            // last column, because of the Count - 1 comparison.
            if (Items.Count > 0 && Columns.Count > 0 && SelectionUnit == DataGridSelectionUnit.Cell && firstEditableColumnIndex < Columns.Count - 1)
            {
                CurrentCell = new DataGridCellInfo(Items[0], Columns[firstEditableColumnIndex]);
                SelectedCells.Add(CurrentCell);
            }
            // Table events are wired only after the itemSource rows are copied, so loading raises
            // no row events, while the trailing empty row added below does. Each full pass through
            // here adds another subscription, and _Reset does not remove them.
            _dataSource.RowChanged += new DataRowChangeEventHandler(_dataSource_RowChanged);
            _dataSource.RowChanging += new DataRowChangeEventHandler(_dataSource_Changing);
            _dataSource.TableNewRow += _dataSource_TableNewRow;
            _dataSource.RowDeleted += new DataRowChangeEventHandler(_dataSource_RowDeleted);
            _dataSource.RowDeleting += new DataRowChangeEventHandler(_dataSource_RowDeleting);
            _rowsToUpdat = _dataSource.Clone();
            _rowsToSave = _dataSource.Clone();
            // Runs on the first build and again after _Reset(true); _Reset(false) leaves
            // initialColumn true and skips it. Stretch columns get a star width weighted by
            // BeginStretchWidth, and the code assumes each IdeaCustomControle header is a Grid.
            if (!initialColumn || !firstbuild)
            {
                foreach (var item in Columns)
                {
                    if (item is IdeaCustomControle)
                    {
                        var col = item as IdeaCustomControle;
                        if (col.Stretch)
                        {
                            item.Width = new DataGridLength(col.BeginStretchWidth, DataGridLengthUnitType.Star);

                        }
                        // Columns that are editable but not initially editable start read-only,
                        // and clicking their header toggles them. Already editable columns get "
                        // *" added to their first header TextBlock, so "Price" becomes "Price *".
                        if (!col.isInitiallyEditable && !item.IsReadOnly)
                        {
                            item.IsReadOnly = true;
                            (item.Header as Grid).MouseDown += columnHeader_Click;
                        }
                        else
                        {
                            if (!item.IsReadOnly)
                            {
                                foreach (var child in FindVisualChildren<TextBlock>(item.Header as Grid))
                                {
                                    child.Text += " *";
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Marks column setup as done so that later initializations skip it unless _Reset asks
            // for a rebuild.
            firstbuild = initialColumn = true;
            if (AddEmptyRowAtEndOfGrid)
            {
                // The trailing blank row is added after the events are wired, so it raises
                // TableNewRow and RowChanged.
                _dataSource.Rows.Add(_dataSource.NewRow());
            }
            bool Ishaveheighlight = false;
            foreach (var item in Columns)
            {
                // Adds the HighLight column only if no IdeaTextColumn already has that title. It
                // is added with width 0, so it is hidden and read-only, and after the editable
                // indices are computed.
                if (item.GetType() == typeof(IdeaTextColumn) && (item as IdeaTextColumn).Title.CompareTo("HighLight") == 0)
                {
                    Ishaveheighlight = true;
                    break;
                }
            }
            if (!Ishaveheighlight)
                _AddColumn("HighLight", "HighLight", 0, ColumnDataTypesEnum.intNumber, ColumnType.Others, TextAlignment.Center, null, null, false, false, false, false, 0);
            if (Items != null)
            {
                // Starts editing at the first editable column of row 0 and focuses its textbox
                // through _ReFoucseCell.
                ColumnID = firstEditableColumnIndex;
                this.Focus();
                this.BeginEdit();
                if (Items.Count > 0 && firstEditableColumnIndex < Columns.Count)
                    _ReFoucseCell(firstEditableColumnIndex, 0);
            }

        }
        /// <summary>
        /// Depth-first, pre-order and lazy: a parent is yielded before its own children. Callers
        /// here break after the first match, which gives the first TextBlock in visual-tree order.
        /// </summary>
        IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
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
        /// Recurses upward from the child's parent, so the child itself is never returned. It
        /// returns null when the root is reached without a match.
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
        /// <summary>
        /// Reads the stored table value, not the editor, so text typed since the last commit is not
        /// seen. A row index outside the table returns "", and a DBNull cell also gives "" because
        /// DBNull's ToString is empty.
        /// </summary>
        public string _GetCellValue(int rowId, int ColumnId)
        {

            string res = "";
            if (_dataSource.Rows.Count > rowId && rowId >= 0 && Columns[ColumnId] != null && _dataSource.Rows[rowId] != null)
            {
                res = _dataSource.Rows[rowId][ColumnId].ToString();
            }
            return res;
        }

        /// <summary>
        /// Looks the column up by DataTable name and returns "" for negative rows. An unknown name
        /// shows a message box. Other errors are shown only when Engines.IsRunningInIde is true,
        /// and "" is returned.
        /// </summary>
        public string _GetCellValue(int rowId, string Identifier)
        {
            if (rowId < 0)
                return "";
            string res = "";
            try
            {
                if (_dataSource.Columns.Contains(Identifier))
                {
                    int ColumnIndex = _dataSource.Columns.IndexOf(_dataSource.Columns[Identifier]);

                    if (Columns[ColumnIndex] != null && _dataSource.Rows[rowId] != null)
                    {
                        res = _dataSource.Rows[rowId][ColumnIndex].ToString();
                    }
                }
                else
                {
                    MessageBox.Show("Column ID Not Found: " + Identifier);
                }
            }
            catch (Exception ex)
            {
                if (Engines.IsRunningInIde)
                    MessageBox.Show(ex.Message);
            }
            return res;

        }
        /// <summary>
        /// Scans all columns whose columnType matches and uses DisplayIndex as the table index. If
        /// several match, the last one wins. A row index out of range is caught and shown as a
        /// message.
        /// </summary>
        public string _GetCellValue(int rowId, ColumnType type)
        {
            string res = "";
            try
            {
                foreach (var item in Columns)
                {
                    if (item is IdeaCustomControle && (item as IdeaCustomControle).columnType == type)
                    {
                        if (Columns[item.DisplayIndex] != null && _dataSource.Rows[rowId] != null)
                        {
                            res = _dataSource.Rows[rowId][item.DisplayIndex].ToString();
                        }
                    }
                }

            }
            catch (Exception m1)
            {
                MessageBox.Show(m1.Message);
                return res;
            }

            return res;

        }

        /// <summary>
        /// Commits first so that an in-progress edit is saved before the new row is appended, then
        /// reopens editing.
        /// </summary>
        public void _AddNewRow()
        {

            this.CommitEdit();
            _dataSource.Rows.Add(_dataSource.NewRow());
            this.BeginEdit();
        }
        /// <summary>
        /// Negative rows are ignored. In full-row mode only SelectedIndex changes. In cell mode the
        /// selection is replaced and CurrentCell is set. Any exception, such as an index past
        /// Items, is shown in a message box.
        /// </summary>
        public void _MoveTextBox(int rowId, int columnIndex)
        {
            if (rowId < 0)
                return;

            try
            {

                if (SelectionUnit == DataGridSelectionUnit.FullRow)
                {
                    SelectedIndex = rowId;
                    return;
                }
                SelectedCells.Clear();
                SelectedCells.Add(new DataGridCellInfo(Items[rowId], Columns[columnIndex]));
                if (Items.Count > rowId)
                {
                    CurrentCell = new DataGridCellInfo(Items[rowId], Columns[columnIndex]);
                }
                else if (Items.Count > rowId - 1)
                {
                    CurrentCell = new DataGridCellInfo(Items[rowId - 1], Columns[columnIndex]);
                }
            }
            catch (Exception r)
            {
                MessageBox.Show(r.Message);
            }


        }
        /// <summary>
        /// Writes into the table, not the editor. A row index outside the table is skipped, and
        /// values the column cannot convert, such as "abc" into an int column, are dropped
        /// silently.
        /// </summary>
        public void _SetCellValue(int rowId, int ColumnId, string text)
        {
            if (_dataSource.Rows.Count > rowId && Columns[ColumnId] != null && _dataSource.Rows[rowId] != null)
            {
                var row = _dataSource.Rows[rowId];
                try
                {
                    row[ColumnId] = text;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns null when the row's container is not realized.
        /// </summary>
        public DataGridCell _GetDataGridCell(int RowID, int ColumnID)
        {
            return GetDataGridCell(new DataGridCellInfo(Items[RowID], Columns[ColumnID]));
        }
        /// <summary>
        /// Set cell value base on its Name
        /// </summary>
        /// <param name="rowId">Row id in DataGrid</param>
        /// <param name="Identifier">Column id in DataGrid</param>
        /// <param name="text">Set Text </param>
        public void _SetCellValue(int rowId, string Identifier, string text, bool DisableRowValueChanged = false)
        {
            // The suppression flag is set before any checks, even when nothing ends up written.
            _disableRowValueChanged = DisableRowValueChanged;
            // Rows in the table are written by DataTable column name. A row past the table's end
            // but still in Items, such as an item started by AddNew that has not yet been
            // committed, is written through its DataRowView by matching columnIdentifier, ignoring
            // case.
            if (_dataSource.Rows.Count > rowId)
            {
                if (_dataSource.Columns[Identifier] != null && _dataSource.Rows[rowId] != null)
                {
                    if (_dataSource.Columns.Contains(Identifier))
                    {
                        int ColumnIndex = _dataSource.Columns.IndexOf(_dataSource.Columns[Identifier]);
                        var row = _dataSource.Rows[rowId];
                        try
                        {
                            row[ColumnIndex] = text;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        MessageBox.Show("Column ID Not Found: " + Identifier);
                        return;
                    }
                }
            }
            else if (Items.Count > rowId)
            {
                var dr = Items[rowId] as DataRowView;
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i] is IdeaCustomControle && (Columns[i] as IdeaCustomControle).columnIdentifier.ToLower() == Identifier.ToLower())
                    {
                        try
                        {
                            dr[i] = text;

                        }
                        catch (Exception)
                        {
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Set cell value base on its Type
        /// </summary>
        /// <param name="rowId">Row id in DataGrid</param>
        /// <param name="type">Column type in DataGrid</param>
        /// <param name="text">Set Text </param>
        public void _SetCellValue(int rowId, ColumnType type, string text)
        {
            // Writes every column whose columnType matches, unlike the matching getter, which
            // returns only the last. Errors such as an out-of-range row are shown in a message
            // box.
            try
            {

                foreach (var item in Columns)
                {
                    if (item is IdeaCustomControle && (item as IdeaCustomControle).columnType == type)
                    {
                        if (Columns[item.DisplayIndex] != null && _dataSource.Rows[rowId] != null)
                        {
                            _dataSource.Rows[rowId][item.DisplayIndex] = text;
                        }

                    }
                }

            }
            catch (Exception x1)
            {
                MessageBox.Show(x1.Message);
            }

        }

        /// <summary>
        /// Refuses negative or out-of-range indexes. It also refuses when only one row is left
        /// (Count - 1 == 0), so this method never empties the table. For example, with 1 row it
        /// returns false.
        /// </summary>
        public bool _DeleteRow(int Index)
        {
            if (Index < 0)
            {
                return false;
            }
            if (Index > _dataSource.Rows.Count - 1)
            {
                return false;
            }
            if (_dataSource.Rows.Count - 1 != 0)
            {
                _dataSource.Rows.RemoveAt(Index);
                // Moves the position back one row through the setter, which also moves the
                // selection in full-row mode, then renumbers the headers of realized rows to match
                // their new indexes.
                if (_SelectedRow > 0)
                    _SelectedRow--;
                for (int i = 0; i < Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)ItemContainerGenerator.ContainerFromItem(Items[i]);
                    if (row != null)
                        row.Header = i + 1;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears rows and position and re-arms _InitializeEdit, keeping the grid and table
        /// columns. RebuildCoulmns true makes the per-column header and stretch setup run again on
        /// the next initialization.
        /// </summary>
        public void _Reset(bool RebuildCoulmns = false)
        {
            ColumnID = 0;
            RowID = 0;
            _dataSource.Rows.Clear();
            Isinit = false;
            initialColumn = !RebuildCoulmns;
        }

        /// <summary>
        /// Wired only to headers of columns that start non-editable. Each click toggles the
        /// column's read-only state and adds or removes the " *" marker on the header's first
        /// TextBlock.
        /// </summary>
        private void columnHeader_Click(object sender, MouseButtonEventArgs e)
        {
            var Parent = (sender as Grid).Parent as DataGridColumnHeader;
            var column = Parent.Column;
            if (Parent != null)
            {
                if (Parent.Column.IsReadOnly)
                {
                    foreach (var item in FindVisualChildren<TextBlock>(Parent.Column.Header as Grid))
                    {
                        item.Text += " *";
                        break;
                    }
                    Parent.Column.IsReadOnly = false;
                }
                else
                {
                    foreach (var item in FindVisualChildren<TextBlock>(Parent.Column.Header as Grid))
                    {
                        // Replace removes every " *" in that TextBlock, not only the one added
                        // last.
                        item.Text = item.Text.Replace(" *", "");
                        break;
                    }
                    Parent.Column.IsReadOnly = true;

                }
            }
        }

        /// <summary>
        /// Maps values to columns by position. Extra values beyond the column count are ignored,
        /// and missing ones leave column defaults. With no values, a blank row is added.
        /// </summary>
        public void AddDataWithNewRow(params object[] param)
        {
            int numColulmn = Columns.Count;
            DataRow dr = _dataSource.NewRow();
            if (param.Count() == 0)
            {
                _dataSource.Rows.Add(dr);
                return;
            }
            // A value that fails to parse shows a message and returns before the row is added,
            // discarding the partly filled row. For example, with an int and a double column,
            // ("5","x") gives "Column number :1 must be double Type" and no row. Other exceptions
            // are shown per column, and the loop continues.
            for (int i = 0; i < Math.Min(numColulmn, param.Count()); i++)
            {
                try
                {
                    if (Columns[i] is IdeaTextColumn)
                    {
                        ColumnDataTypesEnum DataType = (Columns[i] as IdeaTextColumn).colDataType;
                        switch (DataType)
                        {
                            case ColumnDataTypesEnum.bit:
                                {
                                    bool j = false;
                                    // bool.TryParse accepts "True" or "false" in any case but not
                                    // "1", so numeric flags fail here.
                                    if (bool.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be Boolean Type");
                                        return;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.doubleNumber:
                                {
                                    double j = 0;
                                    if (double.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be double Type");
                                        return;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.simpleDate:
                            case ColumnDataTypesEnum.expiryDate:
                                {
                                    // An empty value leaves the date cell at its default. Anything
                                    // else goes through Convert.ToDateTime, which uses the current
                                    // culture and throws on bad text; that exception is caught per
                                    // column.
                                    if (param[i].ToString().Length > 0)
                                    {
                                        DateTime date = Convert.ToDateTime(param[i]);
                                        dr[i] = date;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.intNumber:
                                {
                                    int j = 0;
                                    if (int.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be int Type");
                                        return;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.longInt:
                                {
                                    long j = 0;
                                    if (long.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be long Type");
                                        return;
                                    }
                                    break;
                                }
                            default:
                                {
                                    dr[i] = param[i];
                                    break;
                                }
                        }
                    }
                    else if (Columns[i] is IdeaCheckBoxColumn)
                    {
                        // Checkbox columns take the same boolean parsing as bit text columns.
                        var newcol = Columns[i] as IdeaCheckBoxColumn;
                        bool j = false;
                        if (bool.TryParse(param[i].ToString(), out j))
                        {
                            dr[i] = j;
                        }
                        else
                        {
                            MessageBox.Show("Column number :" + i + " must be Boolean Type");
                            return;
                        }
                    }
                    else
                    {
                        dr[i] = param[i];

                    }

                }
                catch (Exception exe1)
                {
                    MessageBox.Show(exe1.Message);
                }


            }
            _dataSource.Rows.Add(dr);

        }
        /// <summary>
        /// Overwrites an existing row positionally and returns quietly when the table is empty. It
        /// loops over the given values, not the columns, so surplus values hit a missing column and
        /// are reported per value.
        /// </summary>
        public void AddDataToRow(int Rowindex, params object[] param)
        {
            if (_dataSource.Rows.Count == 0)
                return;

            int numColulmn = param.Count();
            DataRow dr = _dataSource.Rows[Rowindex];
            if (dr == null)
            {
                MessageBox.Show("IdeaGridEditable.AddDataToRow():\nthis Row index didn't found");
                return;
            }

            for (int i = 0; i < numColulmn; i++)
            {
                try
                {
                    // The HighLight text column bypasses typed parsing and takes the raw value.
                    if (Columns[i] is IdeaTextColumn && (Columns[i] as IdeaTextColumn).Title != "HighLight")
                    {
                        ColumnDataTypesEnum DataType = (Columns[i] as IdeaTextColumn).colDataType;
                        switch (DataType)
                        {
                            case ColumnDataTypesEnum.bit:
                                {
                                    bool j = false;
                                    if (bool.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        // A failed parse returns at once, but because this row is
                                        // already in the table, values written to earlier columns
                                        // stay.
                                        MessageBox.Show("Column number :" + i + " must be Boolean Type");
                                        return;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.doubleNumber:
                                {
                                    double j = 0;
                                    if (double.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be double Type");
                                        return;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.simpleDate:
                            case ColumnDataTypesEnum.expiryDate:
                                {
                                    if (param[i].ToString().Length > 0)
                                    {
                                        DateTime date = Convert.ToDateTime(param[i]);
                                        dr[i] = date;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.intNumber:
                                {
                                    int j = 0;
                                    if (int.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be int Type");
                                        return;
                                    }
                                    break;
                                }
                            case ColumnDataTypesEnum.longInt:
                                {
                                    long j = 0;
                                    if (long.TryParse(param[i].ToString(), out j))
                                    {
                                        dr[i] = j;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Column number :" + i + " must be long Type");
                                        return;
                                    }
                                    break;
                                }
                            default:
                                {
                                    dr[i] = param[i];
                                    break;
                                }
                        }
                    }
                    else
                    {
                        dr[i] = param[i];

                    }

                }
                catch (Exception exe1)
                {
                    MessageBox.Show("IdeaGridEditable.AddDataToRow():\n" + exe1.ToString());
                }


            }
        }

        /// <summary>
        /// Creates a text column and a DataColumn with the same identifier, adding them at matching
        /// indexes. Captions are translated except "HighLight". A width of 0 hides the column and
        /// forces it read-only, whatever IsEditable says.
        /// </summary>
        public void _AddColumn(string Caption,
                               string ColumnIdentifier,
                               int Width,
                               ColumnDataTypesEnum DataType,
                               ColumnType columnType = ColumnType.Others,
                               TextAlignment Align = TextAlignment.Center,
                               Brush BGColumnColor = null,
                               Brush FontColor = null,
                               bool IsEditable = true,
                               bool IsInitialyEditable = true,
                               bool AutoResponsive = false,
                               bool AutoContentWidth = false,
                               object DefaultValue = null
            )
        {

            IdeaTextColumn newColumn = new IdeaTextColumn();
            newColumn.Title = Caption == "HighLight" ? Caption : Caption.Translate();
            newColumn.Width = Width;
            newColumn.Alignment = Align;
            newColumn.columnIdentifier = ColumnIdentifier;
            newColumn.IsReadOnly = !IsEditable;
            newColumn.isInitiallyEditable = IsInitialyEditable;
            newColumn.colDataType = DataType;
            newColumn.CanUserReorder = false;
            newColumn.CanUserResize = false;
            newColumn.CanUserSort = false;
            newColumn.columnType = columnType;
            newColumn.DefaultValue = DefaultValue;
            newColumn.BeginStretchWidth = Width;
            if (AutoResponsive)
            {
                newColumn.Stretch = AutoResponsive;
            }
            if (AutoContentWidth)
            {
                newColumn.Width = DataGridLength.Auto;
            }
            if (Width == 0)
            {
                newColumn.Visibility = Visibility.Hidden;
                newColumn.IsReadOnly = true;
                newColumn.IsReadOnly = true;
            }
            Binding binding = new Binding(ColumnIdentifier);
            // Display formats are chosen per data type; for example, a double 3.5 shows as "3.50",
            // and an expiry date shows only month and year.
            switch (DataType)
            {
                case ColumnDataTypesEnum.simpleDate:
                    binding.StringFormat = "dd/MM/yyyy";
                    break;
                case ColumnDataTypesEnum.expiryDate:
                    binding.StringFormat = "MM/yyyy";
                    break;
                case ColumnDataTypesEnum.doubleNumber:
                    binding.StringFormat = "0.00";
                    break;
                case ColumnDataTypesEnum.intNumber:
                    binding.StringFormat = "{0}";
                    break;
                default:
                    break;
            }
            // Values are formatted, and edited values parsed back, with the ar-EG culture rather
            // than the current UI culture.
            binding.ConverterCulture = new System.Globalization.CultureInfo("ar-EG");
            if (IsEditable)
                binding.Mode = BindingMode.TwoWay;
            else
                binding.Mode = BindingMode.OneWay;
            // With an Explicit trigger, typed text reaches the DataRow only when the grid commits
            // the edit. That is why the key handlers commit before reading _dataSource.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            newColumn.Binding = binding;
            // Aligns the display TextBlock and pads it 5 units left and right.
            Style cellStyle = new Style(typeof(TextBlock));
            cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Align));
            cellStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));
            newColumn.ElementStyle = cellStyle;
            // The cell style is created only when a background is given. A FontColor passed on its
            // own is not applied.
            if (BGColumnColor != null)
            {
                newColumn.CellStyle = new Style(typeof(DataGridCell));
                if (BGColumnColor != null)
                    newColumn.CellStyle.Setters.Add(new Setter(BackgroundProperty, BGColumnColor));
                if (FontColor != null)
                    newColumn.CellStyle.Setters.Add(new Setter(ForegroundProperty, FontColor));
            }
            DataColumn column = new DataColumn(ColumnIdentifier);
            // The DataColumn type comes from the enum member's Description through Type.GetType,
            // so that text must be a type name Type.GetType can resolve, such as System.Int32.
            column.DataType = Type.GetType(GetSystemDataType(DataType));
            // NewRow fills new rows with this default, and the LostFocus and Enter handlers reuse
            // the column's DefaultValue for empty entries.
            column.DefaultValue = DefaultValue;
            _dataSource.Columns.Add(column);
            this.Columns.Add(newColumn);

        }
        /// <summary>
        /// Adds a checkbox column and a bool DataColumn. Width 0 hides the column and forces it
        /// read-only. A missing default becomes false so new rows do not start as DBNull.
        /// </summary>
        public void _AddCheckBoxColumn(string Caption,
                                       string ColumnIdentifier,
                                       int Width = 40,
                                       TextAlignment Align = TextAlignment.Center,
                                       Brush BGColumnColor = null,
                                       Brush FontColor = null,
                                       bool IsEditable = true,
                                       bool IsInitialyEditable = true,
                                       object DefaultValue = null)
        {
            IdeaCheckBoxColumn newColumn = new IdeaCheckBoxColumn();
            newColumn.Title = Caption == "HighLight" ? Caption : Caption.Translate();
            newColumn.Width = Width;
            newColumn.columnIdentifier = ColumnIdentifier;
            newColumn.IsReadOnly = !IsEditable;
            newColumn.isInitiallyEditable = IsInitialyEditable;
            newColumn.CanUserReorder = false;
            newColumn.CanUserResize = false;
            newColumn.CanUserSort = false;
            newColumn.colDataType = ColumnDataTypesEnum.bit;
            if (Width == 0)
            {
                newColumn.Visibility = Visibility.Hidden;
                newColumn.IsReadOnly = true;
            }
            Binding binding = new Binding(ColumnIdentifier);


            if (IsEditable)
                binding.Mode = BindingMode.TwoWay;
            else
                binding.Mode = BindingMode.OneWay;
            // PropertyChanged pushes each toggle into the DataRow at once, unlike the text
            // columns, which wait for a commit.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            newColumn.Binding = binding;
            if (BGColumnColor != null)
            {
                newColumn.CellStyle = new Style(typeof(DataGridCell));
                if (BGColumnColor != null)
                    newColumn.CellStyle.Setters.Add(new Setter(BackgroundProperty, BGColumnColor));
                if (FontColor != null)
                    newColumn.CellStyle.Setters.Add(new Setter(ForegroundProperty, FontColor));
            }

            DataColumn column = new DataColumn(ColumnIdentifier, typeof(bool));
            column.DefaultValue = DefaultValue == null ? false : DefaultValue;

            _dataSource.Columns.Add(column);
            this.Columns.Add(newColumn);

        }
        /// <summary>
        /// The DataColumn gets an expression, so the DataTable computes the value and the column is
        /// always read-only with one-way binding. The expression may refer only to columns already
        /// in the table, so add this after the columns it names.
        /// </summary>
        public void _AddCalculatedColumn(string Caption,
                                         string ColumnIdentifier,
                                         string expression,
                                         int Width,
                                         ColumnDataTypesEnum DataType,
                                         ColumnType columnType,
                                         TextAlignment Align,
                                         Brush BGColumnColor = null,
                                         Brush FontColor = null,
                                         bool AutoResponsive = false,
                                         bool AutoContentWidth = false,
                                         object DefaultValue = null)
        {

            IdeaTextColumn newColumn = new IdeaTextColumn();
            newColumn.Title = Caption == "HighLight" ? Caption : Caption.Translate();
            newColumn.Width = Width;
            newColumn.columnIdentifier = ColumnIdentifier;
            newColumn.IsReadOnly = true;
            newColumn.colDataType = DataType;
            newColumn.CanUserReorder = false;
            newColumn.CanUserResize = false;
            newColumn.Alignment = Align;
            newColumn.CanUserSort = false;
            newColumn.columnType = columnType;
            newColumn.BeginStretchWidth = Width;
            if (AutoResponsive)
            {
                newColumn.Stretch = AutoResponsive;
            }
            if (AutoContentWidth)
            {
                newColumn.Width = DataGridLength.Auto;
            }
            if (Width == 0)
            {
                newColumn.Visibility = Visibility.Hidden;
                newColumn.IsReadOnly = true;
            }

            Style cellStyle = new Style(typeof(TextBlock));
            cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, Align));
            cellStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));
            newColumn.ElementStyle = cellStyle;
            Binding binding = new Binding(ColumnIdentifier);
            switch (DataType)
            {
                case ColumnDataTypesEnum.simpleDate:
                    binding.StringFormat = "dd/MM/yyyy";
                    break;
                case ColumnDataTypesEnum.expiryDate:
                    binding.StringFormat = "MM/yyyy";
                    break;
                case ColumnDataTypesEnum.doubleNumber:
                    // Doubles use IdeaSettings.NumberFormat here instead of the fixed "0.00" used
                    // by _AddColumn.
                    binding.StringFormat = IdeaSettings.NumberFormat;
                    break;
                case ColumnDataTypesEnum.intNumber:
                    binding.StringFormat = "{0}";
                    break;
                default:
                    break;
            }
            binding.Mode = BindingMode.OneWay;
            newColumn.Binding = binding;
            DataColumn column = new DataColumn(ColumnIdentifier, Type.GetType(GetSystemDataType(DataType)), expression);
            _dataSource.Columns.Add(column);

            this.Columns.Add(newColumn);

        }
        /// <summary>
        /// Reads the DescriptionAttribute on the enum field with the member's name. If the member
        /// has no description, the member name itself is returned.
        /// </summary>
        public static string GetSystemDataType(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
        /// <summary>
        /// Takes the column first, then the row. It only acts in cell mode on an editable column,
        /// setting CurrentCell and opening edit mode. The textbox is focused and its text selected
        /// only when the cell is realized and holds an IdeaTextbox.
        /// </summary>
        public void _ReFoucseCell(int ColumnId, int RowID)
        {
            if (SelectionUnit == DataGridSelectionUnit.Cell && !Columns[ColumnId].IsReadOnly)
            {
                var cell = GetDataGridCell(new DataGridCellInfo(Items[RowID], Columns[ColumnId]));
                CurrentCell = new DataGridCellInfo(Items[RowID], Columns[ColumnId]);
                BeginEdit();
                if (cell != null && cell.Content is IdeaTextbox)
                {
                    (cell.Content as IdeaTextbox).Focus();
                    (cell.Content as IdeaTextbox).SelectAll();
                }
            }
        }

        public void _HighLighRow(int RowID, bool IsEnabled)
        {
            // Writes "1" or "0" into the HighLight column by name. The bound check uses
            // Items.Count, so an uncommitted new item goes through the DataRowView path of
            // _SetCellValue.
            if (Items.Count > RowID)
                _SetCellValue(RowID, "HighLight", IsEnabled ? "1" : "0");
        }

        void Row_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// this methode determine the element to set its value based on its type
        /// </summary>
        /// <param name="rowId">Row inside the gride</param>
        /// <param name="ColumnId">column inside the grid</param>
        /// <param name="elemnt">Element to set as value</param>
        public void _SetCellValue(int rowId, int ColumnId, UIElement elemnt)
        {
            // Replaces the cell's visual Content only; the table value behind the cell is
            // untouched.
            if (_dataSource.Rows.Count > rowId && Columns[ColumnId] != null)
            {
                try
                {
                    // GetCell may scroll the grid to bring the row into view before it finds the
                    // cell.
                    GetCell(rowId, ColumnId).Content = elemnt;

                }
                catch (Exception x1)
                {
                    MessageBox.Show("datagrid set cell value\n" + x1.Message);
                }
            }
        }

        /// <summary>
        /// this methode determine the element to get its value based on its type
        /// </summary>
        /// <param name="rowId">Row inside the gride</param>
        /// <param name="ColumnId">column inside the grid</param>
        /// <param name="elemnt">Element to get its value</param>
        public void _GetCellValue(int rowId, int ColumnId, out UIElement elemnt)
        {
            // Returns the cell's visual Content, or null when the row is outside the table or the
            // lookup fails.
            if (_dataSource.Rows.Count > rowId && Columns[ColumnId] != null)
            {
                try
                {
                    elemnt = GetCell(rowId, ColumnId).Content as UIElement;

                }
                catch (Exception x1)
                {
                    MessageBox.Show("datagrid get value\n" + x1.Message);
                    elemnt = null;
                }
            }
            else
            {
                elemnt = null;
            }
        }


        /// <summary>
        /// Depth-first search that returns the first descendant of type T, or null when there is
        /// none.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {

            T visual = null;

            int childcount = VisualTreeHelper.GetChildrenCount(parent);

            for (int index = 0; index < childcount; index++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(parent, index);

                visual = child as T;

                if (visual == null)
                    visual = GetVisualChild<T>(child);

                if (visual != null)
                    break;
            }

            return visual;
        }
        /// <summary>
        /// If the row container is not generated, for example because of virtualization, the method
        /// forces a layout pass and scrolls the row into view, then asks again. Calling it can
        /// therefore scroll the grid.
        /// </summary>
        private DataGridRow GetRow(int index)
        {
            var row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                UpdateLayout();
                ScrollIntoView(Items[index]);
                row = (DataGridRow)ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }
        /// <summary>
        /// The presenter holding the row's cells may be missing until the row is scrolled into
        /// view. The cell index then follows the presenter's column order, which matches the grid
        /// order since reordering is disabled.
        /// </summary>
        private DataGridCell GetCell(DataGridRow row, int column)
        {
            if (row != null)
            {
                var presenter = GetVisualChild<DataGridCellsPresenter>(row);
                if (presenter == null)
                {
                    ScrollIntoView(row, Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }
                return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }
            return null;
        }
        private DataGridCell GetCell(int row, int column)
        {
            var rowContainer = GetRow(row);
            return GetCell(rowContainer, column);
        }

        /// <summary>
        /// Adds a read-only template column with no DataTable column and no cell template. Columns
        /// added after it sit one index further along in the grid than in _dataSource.
        /// </summary>
        public void _AddTempleteColumn(string Caption, int width)
        {
            DataGridTemplateColumn newColumn = new DataGridTemplateColumn();
            newColumn.Header = Caption;
            newColumn.Width = width;
            newColumn.IsReadOnly = true;
            newColumn.CanUserReorder = false;
            newColumn.CanUserResize = true;
            newColumn.CanUserSort = true;
            this.Columns.Add(newColumn);
        }
    }
}
