// Stand-in for the Infragistics Windows Forms controls (Infragistics.Win.UltraWinGrid): the
// hierarchical data grid (UltraGrid) with its layout, bands, columns, rows, selection and events.
// It is a Windows Forms control that draws itself: bound to a DataSet or DataTable it shows the
// first table's rows, each of which can be expanded to show its child rows through the table's
// relations, one band per relation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinGrid
{
    #region Enums

    public enum AllowAddNew
    {
        Default,
        No
    }

    public enum CellClickAction
    {
        Default,
        RowSelect
    }

    /// <summary>What a click on a column header does: here it sorts by the column (Ctrl adds it to the sort).</summary>
    public enum HeaderClickAction
    {
        Default,
        SortMulti
    }

    public enum RowSelectorHeaderStyle
    {
        Default,
        ColumnChooserButton,
        SeparateElement
    }

    public enum RowSizing
    {
        Default,
        AutoFree
    }

    /// <summary>How many items the user can select: None or one (Single).</summary>
    public enum SelectType
    {
        Default,
        None,
        Single
    }

    public enum ScrollBounds
    {
        Default,
        ScrollToFill
    }

    public enum ScrollStyle
    {
        Default,
        Immediate
    }

    public enum TabNavigation
    {
        Default,
        NextControl
    }

    public enum ViewStyleBand
    {
        Default,
        OutlookGroupBy
    }

    /// <summary>ResizeAllColumns stretches or shrinks each band's visible columns to the grid's width.</summary>
    public enum AutoFitStyle
    {
        None,
        ResizeAllColumns
    }

    public enum PerformAutoSizeType
    {
        None,
        VisibleRows
    }

    /// <summary>The sort order of a column; setting it sorts the band's rows.</summary>
    public enum SortIndicator
    {
        None,
        Ascending,
        Descending
    }

    #endregion

    #region Events

    public delegate void AfterSelectChangeEventHandler(object sender, AfterSelectChangeEventArgs e);

    public delegate void CancelableCellEventHandler(object sender, CancelableCellEventArgs e);

    public delegate void DoubleClickRowEventHandler(object sender, DoubleClickRowEventArgs e);

    /// <summary>Raised after the user changed which rows are selected.</summary>
    public class AfterSelectChangeEventArgs : EventArgs
    {
    }

    /// <summary>Raised before a cell becomes active; setting Cancel keeps it from activating (and from selecting its row).</summary>
    public class CancelableCellEventArgs : CancelEventArgs
    {
        public CancelableCellEventArgs(UltraGridCell cell)
        {
            Cell = cell;
        }

        public UltraGridCell Cell { get; private set; }
    }

    public class DoubleClickRowEventArgs : EventArgs
    {
        public DoubleClickRowEventArgs(UltraGridRow row)
        {
            Row = row;
        }

        public UltraGridRow Row { get; private set; }
    }

    #endregion

    #region Layout settings

    /// <summary>The box above the grid for grouping by column; it is never shown here.</summary>
    public class GroupByBox
    {
        public GroupByBox()
        {
            Appearance = new Appearance();
            BandLabelAppearance = new Appearance();
            PromptAppearance = new Appearance();
        }

        public Appearance Appearance { get; set; }

        public Appearance BandLabelAppearance { get; set; }

        public Appearance PromptAppearance { get; set; }

        public UIElementBorderStyle BorderStyle { get; set; }

        public bool Hidden { get; set; }
    }

    /// <summary>
    /// Settings for every band. The grid draws with the row, cell, alternate row, selected row and
    /// header appearances and the header wrap flag; the rest are kept only (the grid always shows
    /// row selectors and every line of a cell, draws dotted cell borders, sorts on a header click
    /// and selects one row at a time, as both dialogs set it).
    /// </summary>
    public class UltraGridOverride
    {
        private Appearance _headerAppearance = new Appearance();

        public UltraGridOverride()
        {
            ActiveCellAppearance = new Appearance();
            CardAreaAppearance = new Appearance();
            CellAppearance = new Appearance();
            GroupByRowAppearance = new Appearance();
            RowAlternateAppearance = new Appearance();
            RowAppearance = new Appearance();
            SelectedRowAppearance = new Appearance();
            TemplateAddRowAppearance = new Appearance();
        }

        public Appearance ActiveCellAppearance { get; set; }

        public Appearance CardAreaAppearance { get; set; }

        public Appearance CellAppearance { get; set; }

        public Appearance GroupByRowAppearance { get; set; }

        public Appearance HeaderAppearance
        {
            get { return _headerAppearance; }
            set { _headerAppearance = value ?? new Appearance(); }
        }

        public Appearance RowAlternateAppearance { get; set; }

        public Appearance RowAppearance { get; set; }

        public Appearance SelectedRowAppearance { get; set; }

        public Appearance TemplateAddRowAppearance { get; set; }

        public AllowAddNew AllowAddNew { get; set; }

        public DefaultableBoolean AllowDelete { get; set; }

        /// <summary>
        /// In this stub, AllowAddNew, AllowDelete and AllowUpdate are only stored: no cell is ever
        /// edited, and no row is added or deleted from the grid. UltraGrid lets the user edit cells
        /// when AllowUpdate allows it.
        /// </summary>
        public DefaultableBoolean AllowUpdate { get; set; }

        public UIElementBorderStyle BorderStyleCell { get; set; }

        public UIElementBorderStyle BorderStyleRow { get; set; }

        public CellClickAction CellClickAction { get; set; }

        public DefaultableBoolean CellMultiLine { get; set; }

        public int CellPadding { get; set; }

        public HeaderClickAction HeaderClickAction { get; set; }

        public HeaderStyle HeaderStyle { get; set; }

        public RowSelectorHeaderStyle RowSelectorHeaderStyle { get; set; }

        public DefaultableBoolean RowSelectors { get; set; }

        public RowSizing RowSizing { get; set; }

        public SelectType SelectTypeCell { get; set; }

        public SelectType SelectTypeCol { get; set; }

        public SelectType SelectTypeRow { get; set; }

        public DefaultableBoolean WrapHeaderText { get; set; }
    }

    /// <summary>The bands the designer stored; they are the grid's bands until it is bound.</summary>
    public class BandsSerializer
    {
        private readonly UltraGridLayout _layout;

        internal BandsSerializer(UltraGridLayout layout)
        {
            _layout = layout;
        }

        public void Add(UltraGridBand band)
        {
            _layout.AddDesignerBand(band);
        }
    }

    /// <summary>
    /// The grid's layout: its bands and the settings for drawing them. Bands are made when the grid
    /// is bound, keyed by table name (the root) and by relation name (child bands). The grid draws
    /// a solid border and no caption, as both dialogs set BorderStyle and CaptionVisible.
    /// </summary>
    public class UltraGridLayout
    {
        private readonly UltraGrid _grid;
        private readonly BandsCollection _bands = new BandsCollection();
        private readonly BandsSerializer _bandsSerializer;
        private UltraGridOverride _override = new UltraGridOverride();
        private AutoFitStyle _autoFitStyle;

        internal UltraGridLayout(UltraGrid grid)
        {
            _grid = grid;
            _bandsSerializer = new BandsSerializer(this);
            Appearance = new Appearance();
            CaptionAppearance = new Appearance();
            GroupByBox = new GroupByBox();
        }

        public BandsCollection Bands
        {
            get { return _bands; }
        }

        public BandsSerializer BandsSerializer
        {
            get { return _bandsSerializer; }
        }

        public UltraGridOverride Override
        {
            get { return _override; }
            set
            {
                _override = value ?? new UltraGridOverride();
                _grid.InvalidateLayout();
            }
        }

        public Appearance Appearance { get; set; }

        public Appearance CaptionAppearance { get; set; }

        public GroupByBox GroupByBox { get; private set; }

        public UIElementBorderStyle BorderStyle { get; set; }

        public DefaultableBoolean CaptionVisible { get; set; }

        /// <summary>
        /// This property and ScrollBounds, ScrollStyle, TabNavigation and ViewStyleBand below are
        /// only stored in this stub. The grid here always has a single scroll region and never
        /// shows the group-by box. UltraGrid lets the user split the grid into more scroll regions,
        /// up to these maximums, and shows the group-by box for OutlookGroupBy.
        /// </summary>
        public int MaxColScrollRegions { get; set; }

        public int MaxRowScrollRegions { get; set; }

        public ScrollBounds ScrollBounds { get; set; }

        public ScrollStyle ScrollStyle { get; set; }

        public TabNavigation TabNavigation { get; set; }

        public ViewStyleBand ViewStyleBand { get; set; }

        public AutoFitStyle AutoFitStyle
        {
            get { return _autoFitStyle; }
            set
            {
                _autoFitStyle = value;
                _grid.InvalidateLayout();
            }
        }

        /// <summary>
        /// Sets each column's width to fit its header (when includeHeader) and the text of the rows
        /// that are not hidden. Hidden columns are sized only when sizeHiddenColumns is true.
        /// </summary>
        public void PerformAutoResizeColumns(bool sizeHiddenColumns, PerformAutoSizeType autoSizeType, bool includeHeader)
        {
            // The stub ignores autoSizeType. It measures up to the first 1000 rows of each band
            // that are not hidden, including children of collapsed rows and rows scrolled out of
            // view. With VisibleRows, UltraGrid measures only the rows shown in the grid.
            _grid.AutoResizeColumns(sizeHiddenColumns, autoSizeType, includeHeader);
        }

        internal UltraGrid Grid
        {
            get { return _grid; }
        }

        internal void AddDesignerBand(UltraGridBand band)
        {
            if (band == null)
                return;
            if (_bands.Exists(band.Key))
                return;
            band.Attach(this, null, null, null, band.Key);
            _bands.Add(band);
        }

        internal void SetBands(List<UltraGridBand> bands)
        {
            _bands.Reset(bands);
        }
    }

    /// <summary>Bands by key, root band first.</summary>
    public class BandsCollection : IEnumerable
    {
        private readonly List<UltraGridBand> _items = new List<UltraGridBand>();

        public int Count
        {
            get { return _items.Count; }
        }

        public UltraGridBand this[int index]
        {
            get { return _items[index]; }
        }

        public UltraGridBand this[string key]
        {
            get
            {
                UltraGridBand band = Find(key);
                if (band == null)
                    throw new ArgumentException("No band with the key \"" + key + "\".", "key");
                return band;
            }
        }

        public bool Exists(string key)
        {
            return Find(key) != null;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal void Add(UltraGridBand band)
        {
            _items.Add(band);
        }

        internal void Reset(List<UltraGridBand> bands)
        {
            _items.Clear();
            _items.AddRange(bands);
        }

        private UltraGridBand Find(string key)
        {
            foreach (UltraGridBand band in _items)
            {
                if (string.Equals(band.Key, key, StringComparison.OrdinalIgnoreCase))
                    return band;
            }
            return null;
        }
    }

    /// <summary>
    /// One level of the grid: the root table, or the child table reached through one relation.
    /// Its columns are the table's columns.
    /// </summary>
    public class UltraGridBand
    {
        private readonly ColumnsCollection _columns;
        private readonly List<UltraGridColumn> _sortedColumns = new List<UltraGridColumn>();
        private bool _colHeadersVisible = true;
        private int _colHeaderLines = 1;

        /// <summary>The parent band's place (-1 for the root) is not kept: binding sets the parent from the data's relations.</summary>
        public UltraGridBand(string key, int parentIndex)
        {
            Key = key;
            _columns = new ColumnsCollection(this);
            ChildBands = new List<UltraGridBand>();
        }

        public string Key { get; private set; }

        internal UltraGridBand ParentBand { get; private set; }

        public ColumnsCollection Columns
        {
            get { return _columns; }
        }

        public bool ColHeadersVisible
        {
            get { return _colHeadersVisible; }
            set
            {
                _colHeadersVisible = value;
                InvalidateLayout();
            }
        }

        /// <summary>Lines of text in the column headers.</summary>
        public int ColHeaderLines
        {
            get { return _colHeaderLines; }
            set
            {
                _colHeaderLines = Math.Max(1, value);
                InvalidateLayout();
            }
        }

        internal UltraGridLayout Layout { get; private set; }

        internal DataTable Table { get; private set; }

        /// <summary>The relation from the parent band's table; null for the root band.</summary>
        internal DataRelation Relation { get; private set; }

        internal List<UltraGridBand> ChildBands { get; private set; }

        internal int Level
        {
            get { return ParentBand == null ? 0 : ParentBand.Level + 1; }
        }

        /// <summary>Columns the rows are sorted by, first key first.</summary>
        internal List<UltraGridColumn> SortedColumns
        {
            get { return _sortedColumns; }
        }

        /// <summary>The visible columns in display order.</summary>
        internal List<UltraGridColumn> VisibleColumns
        {
            get
            {
                List<UltraGridColumn> visible = new List<UltraGridColumn>();
                foreach (UltraGridColumn column in _columns)
                {
                    if (!column.Hidden)
                        visible.Add(column);
                }
                visible.Sort(delegate (UltraGridColumn a, UltraGridColumn b)
                {
                    int c = a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition);
                    return c != 0 ? c : a.Index.CompareTo(b.Index);
                });
                return visible;
            }
        }

        internal void Attach(UltraGridLayout layout, DataTable table, DataRelation relation, UltraGridBand parent, string key)
        {
            Layout = layout;
            Table = table;
            Relation = relation;
            ParentBand = parent;
            Key = key;
            ChildBands.Clear();
            if (table != null)
                _columns.SyncWith(table);
        }

        internal void InvalidateLayout()
        {
            if (Layout != null)
                Layout.Grid.InvalidateLayout();
        }

        internal void SortChanged(UltraGridColumn column)
        {
            _sortedColumns.Remove(column);
            if (column.SortIndicator != SortIndicator.None)
                _sortedColumns.Add(column);
            if (Layout != null)
                Layout.Grid.InvalidateRows();
        }
    }

    /// <summary>A band's columns by key, in the table's order.</summary>
    public class ColumnsCollection : IEnumerable
    {
        private readonly UltraGridBand _band;
        private readonly List<UltraGridColumn> _items = new List<UltraGridColumn>();

        internal ColumnsCollection(UltraGridBand band)
        {
            _band = band;
        }

        public UltraGridColumn this[string key]
        {
            get
            {
                UltraGridColumn column = Find(key);
                if (column == null)
                    throw new ArgumentException("No column with the key \"" + key + "\" in band \"" + _band.Key + "\".", "key");
                return column;
            }
        }

        public bool Exists(string key)
        {
            return Find(key) != null;
        }

        /// <summary>Adds designer-made columns (UltraGridColumn objects).</summary>
        public void AddRange(object[] columns)
        {
            foreach (object item in columns)
            {
                UltraGridColumn column = item as UltraGridColumn;
                if (column != null && !Exists(column.Key))
                {
                    column.Band = _band;
                    _items.Add(column);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>Makes the columns those of the table, keeping the settings of columns of the same key.</summary>
        internal void SyncWith(DataTable table)
        {
            List<UltraGridColumn> columns = new List<UltraGridColumn>();
            foreach (DataColumn dataColumn in table.Columns)
            {
                UltraGridColumn column = Find(dataColumn.ColumnName);
                if (column == null)
                    column = new UltraGridColumn(dataColumn.ColumnName, columns.Count);
                column.Band = _band;
                column.DataColumn = dataColumn;
                column.Index = columns.Count;
                columns.Add(column);
            }
            _items.Clear();
            _items.AddRange(columns);
            _band.SortedColumns.RemoveAll(delegate (UltraGridColumn c) { return !_items.Contains(c); });
        }

        private UltraGridColumn Find(string key)
        {
            foreach (UltraGridColumn column in _items)
            {
                if (string.Equals(column.Key, key, StringComparison.OrdinalIgnoreCase))
                    return column;
            }
            return null;
        }
    }

    /// <summary>A column's header: its caption and place among the visible columns.</summary>
    public class UltraGridColumnHeader
    {
        private readonly UltraGridColumn _column;
        private string _caption;
        private int _visiblePosition;

        internal UltraGridColumnHeader(UltraGridColumn column)
        {
            _column = column;
        }

        /// <summary>The header text: the one set here, else the data column's caption, else the key.</summary>
        public string Caption
        {
            get
            {
                if (_caption != null)
                    return _caption;
                if (_column.DataColumn != null)
                    return _column.DataColumn.Caption;
                return _column.Key;
            }
            set
            {
                _caption = value;
                _column.Changed();
            }
        }

        public int VisiblePosition
        {
            get { return _visiblePosition; }
            set
            {
                _visiblePosition = value;
                _column.Changed();
            }
        }
    }

    /// <summary>A band's column: a column of the band's table.</summary>
    public class UltraGridColumn
    {
        private readonly UltraGridColumnHeader _header;
        private bool _hidden;
        private int _width = 100;
        private int _minWidth;
        private SortIndicator _sortIndicator;

        public UltraGridColumn(string key, int index)
        {
            Key = key;
            Index = index;
            _header = new UltraGridColumnHeader(this);
        }

        public string Key { get; private set; }

        public int Index { get; internal set; }

        public UltraGridBand Band { get; internal set; }

        public UltraGridColumnHeader Header
        {
            get { return _header; }
        }

        public bool Hidden
        {
            get { return _hidden; }
            set
            {
                _hidden = value;
                Changed();
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = Math.Max(0, value);
                Changed();
            }
        }

        public int MinWidth
        {
            get { return _minWidth; }
            set
            {
                _minWidth = Math.Max(0, value);
                Changed();
            }
        }

        /// <summary>Kept only: the grid shows every line of a cell's text, as the Override's CellMultiLine that both dialogs set.</summary>
        public DefaultableBoolean CellMultiLine { get; set; }

        /// <summary>How many column widths the cell spans in a card layout; kept only.</summary>
        public int ColSpan { get; set; }

        public SortIndicator SortIndicator
        {
            get { return _sortIndicator; }
            set
            {
                _sortIndicator = value;
                if (Band != null)
                    Band.SortChanged(this);
            }
        }

        internal DataColumn DataColumn { get; set; }

        internal void Changed()
        {
            if (Band != null)
                Band.InvalidateLayout();
        }
    }

    #endregion

    #region Rows and selection

    /// <summary>A cell: one column of one row.</summary>
    public class UltraGridCell
    {
        internal UltraGridCell(UltraGridRow row)
        {
            Row = row;
        }

        public UltraGridRow Row { get; private set; }
    }

    /// <summary>A row of a band: one data row, with the rows related to it in the child bands.</summary>
    public class UltraGridRow : ISelectableItem
    {
        private readonly UltraGrid _grid;
        private bool _hidden;
        private bool _expanded;
        internal bool _selected;
        internal List<RowsCollection> _childSets = new List<RowsCollection>();
        internal int _generation;

        internal UltraGridRow(UltraGrid grid, UltraGridBand band, DataRow dataRow, UltraGridRow parent)
        {
            _grid = grid;
            Band = band;
            DataRow = dataRow;
            ParentRow = parent;
        }

        public UltraGridBand Band { get; private set; }

        /// <summary>The row this one is a child of; null for a root row.</summary>
        internal UltraGridRow ParentRow { get; private set; }

        /// <summary>The data row shown.</summary>
        internal DataRow DataRow { get; private set; }

        public bool Hidden
        {
            get { return _hidden; }
            set
            {
                if (_hidden == value)
                    return;
                _hidden = value;
                _grid.InvalidateLayout();
            }
        }

        /// <summary>Whether the row shows its child rows.</summary>
        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded == value)
                    return;
                _expanded = value;
                _grid.InvalidateLayout();
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _grid.SetRowSelected(this, value); }
        }

        public bool HasChildRows
        {
            get
            {
                foreach (RowsCollection set in _childSets)
                {
                    if (set.Count > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>The row's value in the column (of this row's band), or DBNull when there is none.</summary>
        public object GetCellValue(UltraGridColumn column)
        {
            if (column == null || DataRow == null)
                return DBNull.Value;
            if (DataRow.RowState == DataRowState.Detached || DataRow.RowState == DataRowState.Deleted)
                return DBNull.Value;
            DataColumn dataColumn = column.DataColumn;
            if (dataColumn == null || dataColumn.Table != DataRow.Table)
            {
                int index = DataRow.Table.Columns.IndexOf(column.Key);
                if (index < 0)
                    return DBNull.Value;
                dataColumn = DataRow.Table.Columns[index];
            }
            return DataRow[dataColumn];
        }
    }

    /// <summary>The rows of one band under one parent (or the root rows), in display order.</summary>
    public class RowsCollection : IEnumerable
    {
        private readonly UltraGrid _grid;
        private readonly List<UltraGridRow> _items = new List<UltraGridRow>();

        internal RowsCollection(UltraGrid grid, UltraGridBand band)
        {
            _grid = grid;
            Band = band;
        }

        public UltraGridBand Band { get; private set; }

        public int Count
        {
            get { return _items.Count; }
        }

        public UltraGridRow this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>Expands every row, and with recursive every row below them.</summary>
        public void ExpandAll(bool recursive)
        {
            SetExpanded(true, recursive);
        }

        /// <summary>Collapses every row, and with recursive every row below them.</summary>
        public void CollapseAll(bool recursive)
        {
            SetExpanded(false, recursive);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal List<UltraGridRow> Items
        {
            get { return _items; }
        }

        internal void Add(UltraGridRow row)
        {
            _items.Add(row);
        }

        private void SetExpanded(bool expanded, bool recursive)
        {
            foreach (UltraGridRow row in _items)
            {
                row.Expanded = expanded;
                if (recursive)
                {
                    foreach (RowsCollection set in row._childSets)
                        set.SetExpanded(expanded, true);
                }
            }
            _grid.InvalidateLayout();
        }
    }

    /// <summary>The selected rows, parent or child, in the order they were selected.</summary>
    public class SelectedRowsCollection : IEnumerable
    {
        private readonly UltraGrid _grid;
        private readonly List<UltraGridRow> _items = new List<UltraGridRow>();

        internal SelectedRowsCollection(UltraGrid grid)
        {
            _grid = grid;
        }

        public int Count
        {
            get
            {
                _grid.EnsureRows();
                return _items.Count;
            }
        }

        public UltraGridRow this[int index]
        {
            get
            {
                _grid.EnsureRows();
                return _items[index];
            }
        }

        /// <summary>Unselects every row.</summary>
        public void Clear()
        {
            if (_items.Count == 0)
                return;
            foreach (UltraGridRow row in _items)
                row._selected = false;
            _items.Clear();
            _grid.Invalidate();
        }

        public IEnumerator GetEnumerator()
        {
            _grid.EnsureRows();
            return new List<UltraGridRow>(_items).GetEnumerator();
        }

        internal List<UltraGridRow> Items
        {
            get { return _items; }
        }
    }

    /// <summary>What is selected in the grid.</summary>
    public class GridSelection
    {
        private readonly SelectedRowsCollection _rows;

        internal GridSelection(UltraGrid grid)
        {
            _rows = new SelectedRowsCollection(grid);
        }

        public SelectedRowsCollection Rows
        {
            get { return _rows; }
        }
    }

    #endregion

    /// <summary>
    /// The grid. DataSource takes a DataSet: its first table is the root band, and each relation
    /// from a shown table is a child band keyed by the relation's name.
    /// Root rows show a box to expand them when they have child rows. A click or the arrow keys
    /// select a row (raising BeforeCellActivate for a click and then AfterSelectChange), a double
    /// click raises DoubleClickRow, Enter reaches KeyPress, and a click on a header sorts by its
    /// column. The grid follows changes to the bound tables.
    /// </summary>
    public class UltraGrid : Control, ISupportInitialize, ISelectionManager
    {
        private const int Indent = 18;
        private const int ExpanderWidth = 16;
        private const int SelectorWidth = 12;
        private const int CellPaddingX = 3;
        private const int BorderWidth = 1;
        private const int AutoSizeRowLimit = 1000;

        private readonly UltraGridLayout _layout;
        private readonly GridSelection _selected;
        private readonly VScrollBar _vScroll;
        private readonly HScrollBar _hScroll;
        private readonly Dictionary<string, UltraGridBand> _bandCache = new Dictionary<string, UltraGridBand>(StringComparer.OrdinalIgnoreCase);
        private readonly List<DisplayItem> _items = new List<DisplayItem>();
        private readonly List<DataTable> _watchedTables = new List<DataTable>();

        private object _dataSource;
        private DataSet _dataSet;
        private DataView _rootView;
        private RowsCollection _rows;
        private UltraGridRow _pivot;
        private bool _rowsDirty;
        private bool _layoutDirty = true;
        private bool _showV;
        private bool _showH;
        private bool _initializing;
        private bool _inLayout;
        private int _generation;
        private int _contentHeight;
        private int _contentWidth;
        private int _headerHeight;

        public UltraGrid()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable | ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
            TabStop = true;
            BackColor = SystemColors.Window;

            _layout = new UltraGridLayout(this);
            _selected = new GridSelection(this);
            _rows = new RowsCollection(this, null);

            _vScroll = new VScrollBar();
            _vScroll.Dock = DockStyle.Right;
            _vScroll.Visible = false;
            _vScroll.TabStop = false;
            _vScroll.ValueChanged += delegate { Invalidate(); };
            _hScroll = new HScrollBar();
            _hScroll.Dock = DockStyle.Bottom;
            _hScroll.Visible = false;
            _hScroll.TabStop = false;
            _hScroll.ValueChanged += delegate { Invalidate(); };
            Controls.Add(_vScroll);
            Controls.Add(_hScroll);
        }

        /// <summary>Raised after the user changed the selected rows, by mouse or keyboard.</summary>
        public event AfterSelectChangeEventHandler AfterSelectChange;

        /// <summary>Raised when the user clicks a cell, before the cell activates and its row is selected.</summary>
        public event CancelableCellEventHandler BeforeCellActivate;

        /// <summary>Raised when the user double-clicks a row.</summary>
        public event DoubleClickRowEventHandler DoubleClickRow;

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                Bind();
            }
        }

        public UltraGridLayout DisplayLayout
        {
            get { return _layout; }
        }

        /// <summary>The root rows (hidden ones included), in display order.</summary>
        public RowsCollection Rows
        {
            get
            {
                EnsureRows();
                return _rows;
            }
        }

        public GridSelection Selected
        {
            get { return _selected; }
        }

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            InvalidateLayout();
        }

        void ISelectionManager.SetPivotItem(ISelectableItem item, bool isRangeSelect)
        {
            UltraGridRow row = item as UltraGridRow;
            if (row != null)
            {
                _pivot = row;
                Invalidate();
            }
        }

        private static string FormatValue(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            return value.ToString();
        }

        #region Binding

        /// <summary>Rebuilds the bands and rows from the data source; selection and expansion start afresh.</summary>
        private void Bind()
        {
            Unwatch();
            _rootView = null;

            DataTable rootTable = null;
            // Only a DataSet is bound in this stub: a DataTable, a DataView or a list as
            // DataSource leaves the grid with no bands and no rows. UltraGrid binds each of these.
            _dataSet = _dataSource as DataSet;
            if (_dataSet != null && _dataSet.Tables.Count > 0)
                rootTable = _dataSet.Tables[0];

            if (rootTable != null)
            {
                _rootView = rootTable.DefaultView;
                List<UltraGridBand> bands = new List<UltraGridBand>();
                AddBand(bands, rootTable.TableName, rootTable, null, null);
                _layout.SetBands(bands);
                Watch();
            }

            _selected.Rows.Clear();
            _pivot = null;
            _rows = new RowsCollection(this, _layout.Bands.Count > 0 ? _layout.Bands[0] : null);
            _vScroll.Value = 0;
            _hScroll.Value = 0;
            _rowsDirty = rootTable != null;
            InvalidateLayout();
        }

        private void AddBand(List<UltraGridBand> bands, string key, DataTable table, DataRelation relation, UltraGridBand parent)
        {
            UltraGridBand band;
            if (!_bandCache.TryGetValue(key, out band))
            {
                band = new UltraGridBand(key, bands.IndexOf(parent));
                _bandCache[key] = band;
            }
            band.Attach(_layout, table, relation, parent, key);
            bands.Add(band);
            if (parent != null)
                parent.ChildBands.Add(band);
            // In this stub, bands stop at nesting level 8, whatever the relations go on to.
            // UltraGrid takes its band depth limit from the layout's MaxBandDepth.
            if (band.Level >= 8)
                return;
            foreach (DataRelation child in table.ChildRelations)
            {
                bool seen = false;
                foreach (UltraGridBand b in bands)
                    seen |= string.Equals(b.Key, child.RelationName, StringComparison.OrdinalIgnoreCase);
                if (!seen)
                    AddBand(bands, child.RelationName, child.ChildTable, child, band);
            }
        }

        private void Watch()
        {
            _rootView.ListChanged += Data_ListChanged;
            foreach (UltraGridBand band in _layout.Bands)
            {
                if (band.Relation == null || band.Table == null || _watchedTables.Contains(band.Table))
                    continue;
                _watchedTables.Add(band.Table);
                band.Table.RowChanged += Data_RowChanged;
                band.Table.RowDeleted += Data_RowChanged;
                band.Table.TableCleared += Data_TableCleared;
            }
            _dataSet.Relations.CollectionChanged += Data_RelationsChanged;
        }

        private void Unwatch()
        {
            if (_rootView != null)
                _rootView.ListChanged -= Data_ListChanged;
            foreach (DataTable table in _watchedTables)
            {
                table.RowChanged -= Data_RowChanged;
                table.RowDeleted -= Data_RowChanged;
                table.TableCleared -= Data_TableCleared;
            }
            _watchedTables.Clear();
            if (_dataSet != null)
                _dataSet.Relations.CollectionChanged -= Data_RelationsChanged;
        }

        private void Data_ListChanged(object sender, ListChangedEventArgs e)
        {
            InvalidateRows();
        }

        private void Data_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            InvalidateRows();
        }

        private void Data_TableCleared(object sender, DataTableClearEventArgs e)
        {
            InvalidateRows();
        }

        private void Data_RelationsChanged(object sender, CollectionChangeEventArgs e)
        {
            InvalidateRows();
        }

        /// <summary>The data changed: the rows are rebuilt when next needed, keeping the state of rows still there.</summary>
        internal void InvalidateRows()
        {
            if (_rootView == null)
                return;
            _rowsDirty = true;
            InvalidateLayout();
        }

        internal void InvalidateLayout()
        {
            _layoutDirty = true;
            if (IsHandleCreated && !_initializing)
                Invalidate();
        }

        /// <summary>Builds the row tree from the data when it changed, reusing the row of each data row still shown.</summary>
        internal void EnsureRows()
        {
            if (!_rowsDirty)
                return;
            _rowsDirty = false;
            _generation++;

            RowsCollection rows = new RowsCollection(this, _layout.Bands.Count > 0 ? _layout.Bands[0] : null);
            if (_rootView != null)
            {
                List<DataRow> dataRows = new List<DataRow>();
                foreach (DataRowView view in _rootView)
                    dataRows.Add(view.Row);
                FillRows(rows, dataRows, _rows, null);
            }
            _rows = rows;

            List<UltraGridRow> selected = _selected.Rows.Items;
            for (int i = selected.Count - 1; i >= 0; i--)
            {
                if (selected[i]._generation != _generation)
                {
                    selected[i]._selected = false;
                    selected.RemoveAt(i);
                }
            }
            if (_pivot != null && _pivot._generation != _generation)
                _pivot = null;
            _layoutDirty = true;
        }

        /// <summary>Adds a row for each data row still in its table, reusing the old row of the same data row, and sorts them.</summary>
        private void FillRows(RowsCollection rows, IEnumerable<DataRow> dataRows, RowsCollection oldRows, UltraGridRow parent)
        {
            Dictionary<DataRow, UltraGridRow> old = MapRows(oldRows);
            foreach (DataRow dataRow in dataRows)
            {
                if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached)
                    continue;
                UltraGridRow row;
                if (!old.TryGetValue(dataRow, out row))
                    row = new UltraGridRow(this, rows.Band, dataRow, parent);
                row._generation = _generation;
                BuildChildren(row);
                rows.Add(row);
            }
            SortRows(rows);
        }

        private void BuildChildren(UltraGridRow row)
        {
            List<RowsCollection> oldSets = row._childSets;
            row._childSets = new List<RowsCollection>();
            foreach (UltraGridBand band in row.Band.ChildBands)
            {
                RowsCollection set = new RowsCollection(this, band);
                // A relation the data set no longer holds (removed before the tables are refilled) has no rows.
                if (_dataSet.Relations.IndexOf(band.Relation) >= 0)
                    FillRows(set, row.DataRow.GetChildRows(band.Relation), oldSets.Find(delegate (RowsCollection s) { return s.Band == band; }), row);
                row._childSets.Add(set);
            }
        }

        private static Dictionary<DataRow, UltraGridRow> MapRows(RowsCollection rows)
        {
            Dictionary<DataRow, UltraGridRow> map = new Dictionary<DataRow, UltraGridRow>();
            if (rows == null)
                return map;
            foreach (UltraGridRow row in rows.Items)
            {
                if (row.DataRow != null && !map.ContainsKey(row.DataRow))
                    map.Add(row.DataRow, row);
            }
            return map;
        }

        private static void SortRows(RowsCollection rows)
        {
            UltraGridBand band = rows.Band;
            if (band == null || band.SortedColumns.Count == 0 || rows.Count < 2)
                return;
            List<UltraGridRow> items = rows.Items;
            List<KeyValuePair<int, UltraGridRow>> indexed = new List<KeyValuePair<int, UltraGridRow>>();
            for (int i = 0; i < items.Count; i++)
                indexed.Add(new KeyValuePair<int, UltraGridRow>(i, items[i]));
            indexed.Sort(delegate (KeyValuePair<int, UltraGridRow> a, KeyValuePair<int, UltraGridRow> b)
            {
                foreach (UltraGridColumn column in band.SortedColumns)
                {
                    int c = CompareValues(a.Value.GetCellValue(column), b.Value.GetCellValue(column));
                    if (column.SortIndicator == SortIndicator.Descending)
                        c = -c;
                    if (c != 0)
                        return c;
                }
                return a.Key.CompareTo(b.Key);
            });
            items.Clear();
            foreach (KeyValuePair<int, UltraGridRow> pair in indexed)
                items.Add(pair.Value);
        }

        private static int CompareValues(object a, object b)
        {
            bool aNull = a == null || a is DBNull;
            bool bNull = b == null || b is DBNull;
            if (aNull || bNull)
                return aNull == bNull ? 0 : (aNull ? -1 : 1);
            if (a.GetType() == b.GetType() && a is IComparable && !(a is string))
                return ((IComparable)a).CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Selection

        internal void SetRowSelected(UltraGridRow row, bool selected)
        {
            List<UltraGridRow> items = _selected.Rows.Items;
            if (selected && !row._selected)
            {
                row._selected = true;
                items.Add(row);
            }
            else if (!selected && row._selected)
            {
                row._selected = false;
                items.Remove(row);
            }
            Invalidate();
        }

        /// <summary>Selects the row alone, as a click or key does (the row select type is Single).</summary>
        private void SelectByUser(UltraGridRow row)
        {
            _selected.Rows.Clear();
            SetRowSelected(row, true);
            _pivot = row;
        }

        private List<UltraGridRow> SelectionSnapshot()
        {
            return new List<UltraGridRow>(_selected.Rows.Items);
        }

        private void RaiseIfSelectionChanged(List<UltraGridRow> before)
        {
            List<UltraGridRow> after = _selected.Rows.Items;
            bool changed = before.Count != after.Count;
            for (int i = 0; !changed && i < after.Count; i++)
                changed = before[i] != after[i];
            if (changed)
                OnAfterSelectChange(new AfterSelectChangeEventArgs());
        }

        protected virtual void OnAfterSelectChange(AfterSelectChangeEventArgs e)
        {
            AfterSelectChangeEventHandler handler = AfterSelectChange;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnBeforeCellActivate(CancelableCellEventArgs e)
        {
            CancelableCellEventHandler handler = BeforeCellActivate;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnDoubleClickRow(DoubleClickRowEventArgs e)
        {
            DoubleClickRowEventHandler handler = DoubleClickRow;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Layout

        private sealed class DisplayItem
        {
            public UltraGridRow Row;
            public UltraGridBand Band;
            public int Top;
            public int Height;
            public bool Alternate;
        }

        private sealed class ColumnSlot
        {
            public UltraGridColumn Column;
            public int Left;
            public int Width;

            public int Right
            {
                get { return Left + Width; }
            }
        }

        private readonly Dictionary<UltraGridBand, List<ColumnSlot>> _slots = new Dictionary<UltraGridBand, List<ColumnSlot>>();

        /// <summary>The height of a line of text as drawn, which may be more than the font's height.</summary>
        private int LineHeight
        {
            get { return Math.Max(Font.Height, TextRenderer.MeasureText("Ag", Font).Height); }
        }

        private static int BandLeft(UltraGridBand band)
        {
            return band.Level * Indent;
        }

        private int CellsLeft(UltraGridBand band)
        {
            return BandLeft(band) + (band.ChildBands.Count > 0 ? ExpanderWidth : 0) + SelectorWidth;
        }

        private int HeaderHeightOf(UltraGridBand band)
        {
            int lines = _layout.Override.WrapHeaderText == DefaultableBoolean.True ? band.ColHeaderLines : 1;
            return lines * LineHeight + 6;
        }

        /// <summary>The area rows are drawn in, below the header, beside the scroll bars.</summary>
        private Rectangle BodyRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                r.Inflate(-BorderWidth, -BorderWidth);
                r.Y += _headerHeight;
                r.Height -= _headerHeight;
                if (_showV)
                    r.Width -= _vScroll.Width;
                if (_showH)
                    r.Height -= _hScroll.Height;
                if (r.Width < 0)
                    r.Width = 0;
                if (r.Height < 0)
                    r.Height = 0;
                return r;
            }
        }

        /// <summary>The cell's text as lines.</summary>
        private string[] CellLines(UltraGridRow row, UltraGridColumn column)
        {
            string text = FormatValue(row.GetCellValue(column)).Replace("\r\n", "\n").Replace('\r', '\n');
            return text.TrimEnd('\n').Split('\n');
        }

        private int RowHeight(UltraGridRow row)
        {
            int lines = 1;
            foreach (UltraGridColumn column in row.Band.VisibleColumns)
                lines = Math.Max(lines, CellLines(row, column).Length);
            return lines * LineHeight + 4;
        }

        /// <summary>Lays out the shown rows and the columns of each band, and sets the scroll bars.</summary>
        private void EnsureLayout()
        {
            EnsureRows();
            if (!_layoutDirty || _inLayout)
                return;
            _inLayout = true;
            try
            {
                for (int pass = 0; pass < 3; pass++)
                {
                    _layoutDirty = false;
                    LayOutOnce();
                    if (!UpdateScrollBars())
                        break;
                }
                _layoutDirty = false;
            }
            finally
            {
                _inLayout = false;
            }
        }

        private void LayOutOnce()
        {
            UltraGridBand rootBand = _layout.Bands.Count > 0 ? _layout.Bands[0] : null;
            _headerHeight = rootBand != null && rootBand.ColHeadersVisible ? HeaderHeightOf(rootBand) : 0;

            _items.Clear();
            int top = 0;
            if (rootBand != null)
                top = AddItems(_rows, top);
            _contentHeight = top;

            int available = ClientSize.Width - 2 * BorderWidth - (_showV ? _vScroll.Width : 0);
            _slots.Clear();
            _contentWidth = 0;
            foreach (UltraGridBand band in _layout.Bands)
            {
                List<ColumnSlot> slots = LayOutColumns(band, available);
                _slots[band] = slots;
                if (slots.Count > 0)
                    _contentWidth = Math.Max(_contentWidth, slots[slots.Count - 1].Right);
                else
                    _contentWidth = Math.Max(_contentWidth, CellsLeft(band));
            }
        }

        private int AddItems(RowsCollection rows, int top)
        {
            int shown = 0;
            foreach (UltraGridRow row in rows.Items)
            {
                if (row.Hidden)
                    continue;
                DisplayItem item = new DisplayItem();
                item.Row = row;
                item.Band = row.Band;
                item.Top = top;
                item.Height = RowHeight(row);
                item.Alternate = shown % 2 == 1;
                _items.Add(item);
                top += item.Height;
                shown++;
                if (!row.Expanded)
                    continue;
                foreach (RowsCollection set in row._childSets)
                {
                    bool anyShown = false;
                    foreach (UltraGridRow child in set.Items)
                        anyShown |= !child.Hidden;
                    if (!anyShown)
                        continue;
                    if (set.Band.ColHeadersVisible)
                    {
                        DisplayItem header = new DisplayItem();
                        header.Band = set.Band;
                        header.Top = top;
                        header.Height = HeaderHeightOf(set.Band);
                        _items.Add(header);
                        top += header.Height;
                    }
                    top = AddItems(set, top);
                }
            }
            return top;
        }

        private List<ColumnSlot> LayOutColumns(UltraGridBand band, int available)
        {
            List<ColumnSlot> slots = new List<ColumnSlot>();
            List<UltraGridColumn> columns = band.VisibleColumns;
            int left = CellsLeft(band);
            int total = 0;
            foreach (UltraGridColumn column in columns)
                total += Math.Max(column.Width, column.MinWidth);
            int room = available - left;
            bool fit = _layout.AutoFitStyle == AutoFitStyle.ResizeAllColumns && total > 0 && room > 0;
            int used = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                UltraGridColumn column = columns[i];
                int width = Math.Max(column.Width, column.MinWidth);
                if (fit)
                {
                    width = i == columns.Count - 1 ? room - used : (int)((long)width * room / total);
                    width = Math.Max(width, Math.Max(column.MinWidth, 8));
                }
                ColumnSlot slot = new ColumnSlot();
                slot.Column = column;
                slot.Left = left + used;
                slot.Width = width;
                slots.Add(slot);
                used += width;
            }
            return slots;
        }

        /// <summary>Shows or hides the scroll bars for the content; true when that changed the room left.</summary>
        private bool UpdateScrollBars()
        {
            Rectangle client = ClientRectangle;
            client.Inflate(-BorderWidth, -BorderWidth);
            int bodyHeight = client.Height - _headerHeight;
            bool needV = _contentHeight > bodyHeight - (_showH ? _hScroll.Height : 0);
            bool needH = _contentWidth > client.Width - (needV ? _vScroll.Width : 0);
            bool changed = needV != _showV || needH != _showH;
            _showV = needV;
            _showH = needH;
            _vScroll.Visible = needV;
            _hScroll.Visible = needH;

            Rectangle body = BodyRectangle;
            if (needV)
            {
                _vScroll.Minimum = 0;
                _vScroll.SmallChange = LineHeight + 4;
                _vScroll.LargeChange = Math.Max(1, body.Height);
                _vScroll.Maximum = Math.Max(0, _contentHeight - 1);
                _vScroll.Value = Math.Max(0, Math.Min(_vScroll.Value, _contentHeight - body.Height));
            }
            else
            {
                _vScroll.Value = 0;
            }
            if (needH)
            {
                _hScroll.Minimum = 0;
                _hScroll.SmallChange = 20;
                _hScroll.LargeChange = Math.Max(1, body.Width);
                _hScroll.Maximum = Math.Max(0, _contentWidth - 1);
                _hScroll.Value = Math.Max(0, Math.Min(_hScroll.Value, _contentWidth - body.Width));
            }
            else
            {
                _hScroll.Value = 0;
            }
            return changed;
        }

        internal void AutoResizeColumns(bool sizeHiddenColumns, PerformAutoSizeType autoSizeType, bool includeHeader)
        {
            EnsureRows();
            foreach (UltraGridBand band in _layout.Bands)
            {
                List<UltraGridRow> rows = new List<UltraGridRow>();
                CollectRows(_rows, band, rows);
                foreach (UltraGridColumn column in band.Columns)
                {
                    if (column.Hidden && !sizeHiddenColumns)
                        continue;
                    int width = 0;
                    if (includeHeader && band.ColHeadersVisible)
                        width = MeasureHeader(band, column.Header.Caption) + (column.SortIndicator != SortIndicator.None ? 12 : 0);
                    foreach (UltraGridRow row in rows)
                    {
                        foreach (string line in CellLines(row, column))
                        {
                            if (line.Length > 0)
                                width = Math.Max(width, TextWidth(line));
                        }
                    }
                    column.Width = Math.Max(column.MinWidth, Math.Max(width + 2 * CellPaddingX + 2, 20));
                }
            }
            InvalidateLayout();
        }

        /// <summary>The width of the header text, split over the header's lines when headers wrap.</summary>
        private int MeasureHeader(UltraGridBand band, string caption)
        {
            if (string.IsNullOrEmpty(caption))
                return 0;
            int full = TextWidth(caption);
            if (_layout.Override.WrapHeaderText != DefaultableBoolean.True || band.ColHeaderLines < 2)
                return full;
            int longestWord = 0;
            foreach (string word in caption.Split(' '))
                longestWord = Math.Max(longestWord, TextWidth(word));
            return Math.Max(longestWord, full / band.ColHeaderLines + 8);
        }

        private int TextWidth(string text)
        {
            return TextRenderer.MeasureText(text, Font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine).Width;
        }

        private static void CollectRows(RowsCollection rows, UltraGridBand band, List<UltraGridRow> found)
        {
            foreach (UltraGridRow row in rows.Items)
            {
                if (found.Count >= AutoSizeRowLimit)
                    return;
                if (row.Hidden)
                    continue;
                if (row.Band == band)
                    found.Add(row);
                else
                {
                    foreach (RowsCollection set in row._childSets)
                        CollectRows(set, band, found);
                }
            }
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            EnsureLayout();
            Graphics g = e.Graphics;
            Rectangle client = ClientRectangle;
            Color back = _layout.Appearance.BackColorOr(BackColor);
            using (SolidBrush brush = new SolidBrush(back))
                g.FillRectangle(brush, client);

            int scrollX = _showH ? _hScroll.Value : 0;
            int scrollY = _showV ? _vScroll.Value : 0;
            Rectangle inner = client;
            inner.Inflate(-BorderWidth, -BorderWidth);
            if (_showV)
                inner.Width -= _vScroll.Width;

            Rectangle body = BodyRectangle;
            GraphicsState state = g.Save();
            g.SetClip(body);
            foreach (DisplayItem item in _items)
            {
                int y = body.Y + item.Top - scrollY;
                if (y + item.Height < body.Y)
                    continue;
                if (y > body.Bottom)
                    break;
                if (item.Row == null)
                    DrawHeader(g, item.Band, new Rectangle(body.X - scrollX, y, _contentWidth, item.Height));
                else
                    DrawRow(g, item, body.X - scrollX, y, Math.Max(_contentWidth, body.Width + scrollX));
            }
            g.Restore(state);

            if (_headerHeight > 0 && _layout.Bands.Count > 0)
            {
                Rectangle header = new Rectangle(inner.X, inner.Y, inner.Width, _headerHeight);
                state = g.Save();
                g.SetClip(header);
                DrawHeader(g, _layout.Bands[0], new Rectangle(inner.X - scrollX, header.Y, Math.Max(_contentWidth, inner.Width + scrollX), _headerHeight));
                g.Restore(state);
            }

            if (_showV && _showH)
            {
                Rectangle corner = new Rectangle(_vScroll.Left, _hScroll.Top, _vScroll.Width, _hScroll.Height);
                g.FillRectangle(SystemBrushes.Control, corner);
            }

            using (Pen pen = new Pen(_layout.Appearance.BorderColorOr(SystemColors.ControlDark)))
                g.DrawRectangle(pen, 0, 0, client.Width - 1, client.Height - 1);
            base.OnPaint(e);
        }

        private void DrawHeader(Graphics g, UltraGridBand band, Rectangle area)
        {
            Appearance appearance = _layout.Override.HeaderAppearance;
            Color back = appearance.BackColorOr(SystemColors.Control);
            Color fore = appearance.ForeColorOr(SystemColors.ControlText);
            using (SolidBrush brush = new SolidBrush(back))
            using (Pen line = new Pen(SystemColors.ControlDark))
            {
                int left = area.X + BandLeft(band);
                Rectangle gutter = new Rectangle(left, area.Y, CellsLeft(band) - BandLeft(band), area.Height);
                g.FillRectangle(brush, gutter);
                g.DrawRectangle(line, gutter.X, gutter.Y, Math.Max(gutter.Width - 1, 0), area.Height - 1);

                List<ColumnSlot> slots;
                if (!_slots.TryGetValue(band, out slots))
                    return;
                TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
                if (_layout.Override.WrapHeaderText == DefaultableBoolean.True && band.ColHeaderLines > 1)
                    flags |= TextFormatFlags.WordBreak;
                else
                    flags |= TextFormatFlags.SingleLine;

                foreach (ColumnSlot slot in slots)
                {
                    Rectangle cell = new Rectangle(area.X + slot.Left, area.Y, slot.Width, area.Height);
                    g.FillRectangle(brush, cell);
                    g.DrawRectangle(line, cell.X, cell.Y, Math.Max(cell.Width - 1, 0), cell.Height - 1);
                    Rectangle text = new Rectangle(cell.X + CellPaddingX, cell.Y + 1, Math.Max(cell.Width - 2 * CellPaddingX, 0), cell.Height - 2);
                    if (slot.Column.SortIndicator != SortIndicator.None)
                    {
                        text.Width = Math.Max(text.Width - 12, 0);
                        int mx = cell.Right - 10;
                        int my = cell.Y + cell.Height / 2;
                        Point[] arrow = slot.Column.SortIndicator == SortIndicator.Ascending
                            ? new[] { new Point(mx - 4, my + 2), new Point(mx + 4, my + 2), new Point(mx, my - 3) }
                            : new[] { new Point(mx - 4, my - 2), new Point(mx + 4, my - 2), new Point(mx, my + 3) };
                        using (SolidBrush arrowBrush = new SolidBrush(SystemColors.ControlDark))
                            g.FillPolygon(arrowBrush, arrow);
                    }
                    TextRenderer.DrawText(g, slot.Column.Header.Caption, Font, text, fore, flags);
                }
            }
        }

        private void DrawRow(Graphics g, DisplayItem item, int originX, int y, int width)
        {
            UltraGridRow row = item.Row;
            UltraGridBand band = item.Band;
            UltraGridOverride settings = _layout.Override;
            Color back;
            Color fore;
            if (row._selected)
            {
                back = settings.SelectedRowAppearance.BackColorOr(SystemColors.Highlight);
                fore = settings.SelectedRowAppearance.ForeColorOr(SystemColors.HighlightText);
            }
            else
            {
                back = settings.RowAppearance.BackColorOr(SystemColors.Window);
                if (item.Alternate && !settings.RowAlternateAppearance.BackColor.IsEmpty)
                    back = settings.RowAlternateAppearance.BackColor;
                fore = settings.RowAppearance.ForeColorOr(settings.CellAppearance.ForeColorOr(SystemColors.WindowText));
            }
            Color border = settings.RowAppearance.BorderColorOr(settings.CellAppearance.BorderColorOr(Color.Silver));

            int bandLeft = originX + BandLeft(band);
            int cellsLeft = originX + CellsLeft(band);
            using (SolidBrush brush = new SolidBrush(back))
                g.FillRectangle(brush, cellsLeft, y, Math.Max(originX + width - cellsLeft, 0), item.Height);

            if (row.HasChildRows)
                DrawExpander(g, ExpanderBox(bandLeft, y), row.Expanded);

            Rectangle selector = new Rectangle(cellsLeft - SelectorWidth, y, SelectorWidth, item.Height);
            g.FillRectangle(SystemBrushes.Control, selector);
            using (Pen pen = new Pen(SystemColors.ControlDark))
                g.DrawRectangle(pen, selector.X, selector.Y, selector.Width - 1, selector.Height - 1);
            if (row == _pivot)
            {
                int my = y + Math.Min(item.Height, LineHeight + 4) / 2;
                Point[] arrow = { new Point(selector.X + 3, my - 4), new Point(selector.X + 3, my + 4), new Point(selector.X + 8, my) };
                g.FillPolygon(SystemBrushes.ControlText, arrow);
            }

            List<ColumnSlot> slots;
            if (!_slots.TryGetValue(band, out slots))
                return;
            int right = slots.Count > 0 ? originX + slots[slots.Count - 1].Right : cellsLeft;
            using (Pen pen = new Pen(border))
            {
                pen.DashStyle = DashStyle.Dot;
                foreach (ColumnSlot slot in slots)
                {
                    Rectangle cell = new Rectangle(originX + slot.Left, y, slot.Width, item.Height);
                    string[] lines = CellLines(row, slot.Column);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Rectangle line = new Rectangle(cell.X + CellPaddingX, cell.Y + 2 + i * LineHeight, Math.Max(cell.Width - 2 * CellPaddingX, 0), LineHeight);
                        TextRenderer.DrawText(g, lines[i], Font, line, fore, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.Left | TextFormatFlags.Top);
                    }
                    g.DrawLine(pen, cell.Right - 1, cell.Y, cell.Right - 1, cell.Bottom - 1);
                }
                g.DrawLine(pen, cellsLeft, y + item.Height - 1, right, y + item.Height - 1);
            }

            if (row == _pivot && Focused && slots.Count > 0)
                ControlPaint.DrawFocusRectangle(g, new Rectangle(cellsLeft, y, Math.Max(right - cellsLeft, 1), item.Height), fore, back);
        }

        private Rectangle ExpanderBox(int bandLeft, int y)
        {
            int size = 9;
            return new Rectangle(bandLeft + (ExpanderWidth - size) / 2, y + (LineHeight + 4 - size) / 2, size, size);
        }

        private static void DrawExpander(Graphics g, Rectangle box, bool expanded)
        {
            g.FillRectangle(SystemBrushes.Window, box);
            g.DrawRectangle(SystemPens.ControlDark, box);
            int my = box.Y + box.Height / 2;
            int mx = box.X + box.Width / 2;
            g.DrawLine(SystemPens.ControlText, box.X + 2, my, box.Right - 2, my);
            if (!expanded)
                g.DrawLine(SystemPens.ControlText, mx, box.Y + 2, mx, box.Bottom - 2);
        }

        #endregion

        #region Mouse and keyboard

        private DisplayItem ItemAt(int y)
        {
            Rectangle body = BodyRectangle;
            if (y < body.Y || y >= body.Bottom)
                return null;
            int contentY = y - body.Y + (_showV ? _vScroll.Value : 0);
            foreach (DisplayItem item in _items)
            {
                if (contentY >= item.Top && contentY < item.Top + item.Height)
                    return item;
            }
            return null;
        }

        private UltraGridColumn ColumnAt(UltraGridBand band, int x)
        {
            List<ColumnSlot> slots;
            if (!_slots.TryGetValue(band, out slots))
                return null;
            int contentX = x - BodyRectangle.X + (_showH ? _hScroll.Value : 0);
            foreach (ColumnSlot slot in slots)
            {
                if (contentX >= slot.Left && contentX < slot.Right)
                    return slot.Column;
            }
            return null;
        }

        private int ItemTop(DisplayItem item)
        {
            return BodyRectangle.Y + item.Top - (_showV ? _vScroll.Value : 0);
        }

        /// <summary>Whether the point is on the row's expand box (or just around it).</summary>
        private bool OnExpander(DisplayItem item, Point location)
        {
            if (!item.Row.HasChildRows)
                return false;
            Rectangle box = ExpanderBox(BodyRectangle.X - (_showH ? _hScroll.Value : 0) + BandLeft(item.Band), ItemTop(item));
            box.Inflate(3, 3);
            return box.Contains(location);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (CanFocus && !Focused)
                Focus();
            EnsureLayout();
            base.OnMouseDown(e);

            Rectangle body = BodyRectangle;
            if (_headerHeight > 0 && e.Y >= body.Y - _headerHeight && e.Y < body.Y)
            {
                if (e.Button == MouseButtons.Left && e.Clicks == 1 && _layout.Bands.Count > 0)
                    HeaderClicked(_layout.Bands[0], e.X);
                return;
            }

            DisplayItem item = ItemAt(e.Y);
            if (item == null)
                return;
            if (item.Row == null)
            {
                if (e.Button == MouseButtons.Left && e.Clicks == 1)
                    HeaderClicked(item.Band, e.X);
                return;
            }

            UltraGridRow row = item.Row;
            if (e.Button == MouseButtons.Left && OnExpander(item, e.Location))
            {
                if (e.Clicks == 1)
                    row.Expanded = !row.Expanded;
                return;
            }
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
                return;
            if (e.Button == MouseButtons.Right && row._selected)
                return;

            List<UltraGridRow> before = SelectionSnapshot();
            bool cancelled = false;
            if (ColumnAt(item.Band, e.X) != null)
            {
                CancelableCellEventArgs args = new CancelableCellEventArgs(new UltraGridCell(row));
                OnBeforeCellActivate(args);
                cancelled = args.Cancel;
            }
            if (!cancelled)
                SelectByUser(row);
            Invalidate();
            RaiseIfSelectionChanged(before);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button != MouseButtons.Left)
                return;
            DisplayItem item = ItemAt(e.Y);
            if (item == null || item.Row == null || OnExpander(item, e.Location))
                return;
            OnDoubleClickRow(new DoubleClickRowEventArgs(item.Row));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!_showV)
                return;
            int lines = -e.Delta / 120 * 3;
            ScrollTo(_vScroll.Value + lines * (LineHeight + 4));
        }

        private void ScrollTo(int value)
        {
            int max = Math.Max(0, _vScroll.Maximum - _vScroll.LargeChange + 1);
            _vScroll.Value = Math.Max(0, Math.Min(value, max));
        }

        /// <summary>Sorts the band by the header's column: a second click reverses, Ctrl adds the column to the sort.</summary>
        private void HeaderClicked(UltraGridBand band, int x)
        {
            UltraGridColumn column = ColumnAt(band, x);
            if (column == null)
                return;
            SortIndicator next = column.SortIndicator == SortIndicator.Ascending ? SortIndicator.Descending : SortIndicator.Ascending;
            if ((ModifierKeys & Keys.Control) != Keys.Control)
            {
                foreach (UltraGridColumn other in new List<UltraGridColumn>(band.SortedColumns))
                {
                    if (other != column)
                        other.SortIndicator = SortIndicator.None;
                }
            }
            column.SortIndicator = next;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                case Keys.Enter:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override bool IsInputChar(char charCode)
        {
            return charCode == '\r' || base.IsInputChar(charCode);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            EnsureLayout();
            UltraGridRow current = _pivot ?? (_selected.Rows.Items.Count > 0 ? _selected.Rows.Items[0] : null);
            List<DisplayItem> rows = _items.FindAll(delegate (DisplayItem i) { return i.Row != null; });
            if (rows.Count == 0)
                return;
            int index = current == null ? -1 : rows.FindIndex(delegate (DisplayItem i) { return i.Row == current; });
            int page = Math.Max(1, BodyRectangle.Height / (LineHeight + 4) - 1);
            int target = index;
            switch (e.KeyCode)
            {
                case Keys.Down:
                    target = index + 1;
                    break;
                case Keys.Up:
                    target = index < 0 ? 0 : index - 1;
                    break;
                case Keys.PageDown:
                    target = index + page;
                    break;
                case Keys.PageUp:
                    target = index < 0 ? 0 : index - page;
                    break;
                case Keys.Home:
                    target = 0;
                    break;
                case Keys.End:
                    target = rows.Count - 1;
                    break;
                case Keys.Right:
                case Keys.Add:
                    if (current != null && current.HasChildRows && !current.Expanded)
                        current.Expanded = true;
                    e.Handled = true;
                    return;
                case Keys.Left:
                case Keys.Subtract:
                    if (current != null && current.Expanded && current.HasChildRows)
                        current.Expanded = false;
                    else if (current != null && current.ParentRow != null)
                        target = rows.FindIndex(delegate (DisplayItem i) { return i.Row == current.ParentRow; });
                    break;
                default:
                    return;
            }
            e.Handled = true;
            target = Math.Max(0, Math.Min(target, rows.Count - 1));
            if (target == index && current != null && current._selected)
                return;
            List<UltraGridRow> before = SelectionSnapshot();
            SelectByUser(rows[target].Row);
            EnsureVisible(rows[target]);
            Invalidate();
            RaiseIfSelectionChanged(before);
        }

        private void EnsureVisible(DisplayItem item)
        {
            if (!_showV)
                return;
            int height = BodyRectangle.Height;
            if (item.Top < _vScroll.Value)
                ScrollTo(item.Top);
            else if (item.Top + item.Height > _vScroll.Value + height)
                ScrollTo(item.Top + item.Height - height);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            InvalidateLayout();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            InvalidateLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Unwatch();
            base.Dispose(disposing);
        }

        #endregion
    }
}
