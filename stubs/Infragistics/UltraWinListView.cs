// Stand-in for the Infragistics list view (Infragistics.Win.UltraWinListView), rebuilt on Windows
// Forms for the List view with check boxes: the items flow top to bottom in columns of
// ViewSettingsList.ColumnWidth (scrolling sideways), each a check box showing its Value. A change of
// an item's CheckState (a click on it, or set in code) first raises ItemCheckStateChanging and then
// applies the handlers' final NewValue. The mouse over an item raises MouseEnterElement and
// MouseLeaveElement with the item's UI element, and with HotTracking shows HotTrackingAppearance.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinListView
{
    public enum UltraListViewStyle { List }

    public enum SelectionType { Single }

    public enum CheckBoxStyle { CheckBox }

    public class UltraListView : FlowLayoutPanel, ISupportInitialize
    {
        private CheckBox _hotBox;

        public UltraListView()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = true;
            AutoScroll = true;
            BackColor = SystemColors.Window;
            ItemSettings = new UltraListViewItemSettings();
            ViewSettingsList = new UltraListViewListSettings(this);
            Items = new UltraListViewItemsCollection(this);
        }

        public UltraListViewItemSettings ItemSettings { get; private set; }

        public UltraListViewStyle View { get; set; }

        public UltraListViewListSettings ViewSettingsList { get; private set; }

        public UltraListViewItemsCollection Items { get; private set; }

        public event ItemCheckStateChangingEventHandler ItemCheckStateChanging;
        public event UIElementEventHandler MouseEnterElement;
        public event UIElementEventHandler MouseLeaveElement;

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>Asks the handlers about a new check state and returns their final NewValue.</summary>
        internal CheckState OnItemCheckStateChanging(UltraListViewItem item, CheckState newValue)
        {
            var e = new ItemCheckStateChangingEventArgs(item, newValue);
            if (ItemCheckStateChanging != null)
                ItemCheckStateChanging(this, e);
            return e.NewValue;
        }

        /// <summary>The check box that shows the item here.</summary>
        internal CheckBox BoxFor(UltraListViewItem item)
        {
            var box = new CheckBox { AutoCheck = false, AutoEllipsis = true, Margin = Padding.Empty, Height = 20 };
            box.Click += delegate
            {
                if (item.Enabled)
                    item.CheckState = item.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            };
            box.MouseMove += delegate
            {
                // The item under the mouse is found as the mouse moves over it. A leave that a modal
                // window swallowed still ends the last item's hot tracking here.
                if (_hotBox == box)
                    return;
                if (_hotBox != null)
                    _hotBox.BackColor = Color.Empty;
                _hotBox = box;
                if (ItemSettings.HotTracking && ItemSettings.HotTrackingAppearance != null)
                    box.BackColor = ItemSettings.HotTrackingAppearance.BackColor;
                if (MouseEnterElement != null)
                    MouseEnterElement(this, new UIElementEventArgs(new UltraListViewItemUIElement(item)));
            };
            box.MouseLeave += delegate
            {
                box.BackColor = Color.Empty;
                _hotBox = null;
                if (MouseLeaveElement != null)
                    MouseLeaveElement(this, new UIElementEventArgs(new UltraListViewItemUIElement(item)));
            };
            return box;
        }

        /// <summary>Lays the items out anew after a change of the column width.</summary>
        internal void Relayout()
        {
            foreach (UltraListViewItem item in Items)
                item.Show();
        }
    }

    public class UltraListViewItemsCollection : Collection<UltraListViewItem>
    {
        private readonly UltraListView _owner;

        internal UltraListViewItemsCollection(UltraListView owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UltraListViewItem item)
        {
            base.InsertItem(index, item);
            item.Owner = _owner;
            item.Box = _owner.BoxFor(item);
            _owner.Controls.Add(item.Box);
            item.Show();
        }

        protected override void ClearItems()
        {
            foreach (UltraListViewItem item in this)
            {
                item.Box.Dispose();
                item.Box = null;
                item.Owner = null;
            }
            base.ClearItems();
        }
    }

    public class UltraListViewItem
    {
        private CheckState _checkState;
        private bool _enabled = true;

        /// <summary>The list view this item is in, and the check box showing it there.</summary>
        internal UltraListView Owner { get; set; }
        internal CheckBox Box { get; set; }

        public string Key { get; set; }

        public object Value { get; set; }

        /// <summary>The Value as shown.</summary>
        public string Text
        {
            get { return Value == null ? "" : Value.ToString(); }
        }

        /// <summary>In a list view, a new state is first put to its ItemCheckStateChanging handlers.</summary>
        public CheckState CheckState
        {
            get { return _checkState; }
            set
            {
                if (Owner != null)
                    value = Owner.OnItemCheckStateChanging(this, value);
                _checkState = value;
                Show();
            }
        }

        /// <summary>A disabled item is shown greyed and cannot be ticked.</summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Show(); }
        }

        internal void Show()
        {
            if (Owner == null)
                return;
            Box.Text = Text;
            Box.CheckState = CheckState;
            Box.ForeColor = Enabled ? SystemColors.ControlText : SystemColors.GrayText;
            int width = Owner.ViewSettingsList.ColumnWidth;
            Box.AutoSize = width <= 0;
            if (width > 0)
                Box.Width = width;
        }
    }

    public class UltraListViewItemUIElement : UIElement
    {
        public UltraListViewItemUIElement(UltraListViewItem item) : base(item) { }
    }

    public class UltraListViewItemSettings
    {
        public bool HotTracking { get; set; }

        public Appearance HotTrackingAppearance { get; set; }

        public SelectionType SelectionType { get; set; }
    }

    public class UltraListViewListSettings
    {
        private readonly UltraListView _owner;
        private int _columnWidth;

        internal UltraListViewListSettings(UltraListView owner)
        {
            _owner = owner;
        }

        public CheckBoxStyle CheckBoxStyle { get; set; }

        public Size ImageSize { get; set; }

        /// <summary>The width of a column of items; 0 sizes each item to its text.</summary>
        public int ColumnWidth
        {
            get { return _columnWidth; }
            set { _columnWidth = value; _owner.Relayout(); }
        }
    }

    public class CancelableItemEventArgs : System.EventArgs
    {
        public CancelableItemEventArgs(UltraListViewItem item)
        {
            Item = item;
        }

        public UltraListViewItem Item { get; private set; }
    }

    public class ItemCheckStateChangingEventArgs : CancelableItemEventArgs
    {
        public ItemCheckStateChangingEventArgs(UltraListViewItem item, CheckState newValue) : base(item)
        {
            NewValue = newValue;
        }

        public CheckState NewValue { get; set; }
    }

    public delegate void ItemCheckStateChangingEventHandler(object sender, ItemCheckStateChangingEventArgs e);
}
