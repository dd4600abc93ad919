// Stand-in for the Infragistics Windows Forms controls (Infragistics.Win.UltraWinToolbars): the
// toolbars manager (UltraToolbarsManager) with its tools, used here for right-click menus, and its
// dock areas (UltraToolbarsDockArea). Menus are Windows Forms ContextMenuStrips built when they open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolbars
{
    public enum RuntimeCustomizationOptions
    {
        Default,
        None
    }

    public enum ToolbarStyle
    {
        Default,
        Office2007
    }

    /// <summary>The side of the container a dock area sits on.</summary>
    public enum DockedPosition
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// Settings that every instance of a tool shares: the tool in the manager's Tools holds them,
    /// and a tool of the same key placed in a menu or toolbar reads them from there.
    /// </summary>
    public class SharedProps
    {
        public SharedProps()
        {
            Visible = true;
            Enabled = true;
        }

        public string Caption { get; set; }

        public bool Visible { get; set; }

        public bool Enabled { get; set; }
    }

    /// <summary>A tool (menu item or button), named by its key.</summary>
    public abstract class ToolBase
    {
        private readonly SharedProps _sharedPropsInternal = new SharedProps();

        protected ToolBase(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        /// <summary>This tool's own settings, as the designer sets them.</summary>
        public SharedProps SharedPropsInternal
        {
            get { return _sharedPropsInternal; }
        }

        /// <summary>The shared settings: those of the manager's tool of the same key, once there is one.</summary>
        public SharedProps SharedProps
        {
            get
            {
                ToolBase root = RootTool;
                return root != null && root != this ? root.SharedPropsInternal : _sharedPropsInternal;
            }
        }

        /// <summary>The manager this tool belongs to, through its own collection or its menu's.</summary>
        internal UltraToolbarsManager Manager { get; set; }

        private ToolBase RootTool
        {
            get
            {
                if (Manager == null || !Manager.Tools.Exists(Key))
                    return null;
                return Manager.Tools[Key];
            }
        }

        internal virtual void Attach(UltraToolbarsManager manager)
        {
            Manager = manager;
        }
    }

    /// <summary>A plain command tool.</summary>
    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key)
        {
        }
    }

    /// <summary>A tool that opens a menu of other tools.</summary>
    public class PopupMenuTool : ToolBase
    {
        private readonly ToolsCollection _tools;

        public PopupMenuTool(string key) : base(key)
        {
            _tools = new ToolsCollection(this);
        }

        /// <summary>The menu's tools, in order.</summary>
        public ToolsCollection Tools
        {
            get { return _tools; }
        }

        internal override void Attach(UltraToolbarsManager manager)
        {
            base.Attach(manager);
            foreach (ToolBase tool in _tools)
                tool.Attach(manager);
        }
    }

    /// <summary>Tools by key, in the order they were added.</summary>
    public class ToolsCollection : IEnumerable
    {
        private readonly List<ToolBase> _items = new List<ToolBase>();
        private readonly UltraToolbarsManager _manager;
        private readonly PopupMenuTool _menu;

        internal ToolsCollection(UltraToolbarsManager manager)
        {
            _manager = manager;
        }

        internal ToolsCollection(PopupMenuTool menu)
        {
            _menu = menu;
        }

        internal ToolsCollection()
        {
        }

        public ToolBase this[string key]
        {
            get
            {
                ToolBase tool = Find(key);
                if (tool == null)
                    throw new KeyNotFoundException("No tool with the key \"" + key + "\".");
                return tool;
            }
        }

        public bool Exists(string key)
        {
            return Find(key) != null;
        }

        public void AddRange(ToolBase[] tools)
        {
            foreach (ToolBase tool in tools)
            {
                _items.Add(tool);
                UltraToolbarsManager owner = _manager ?? (_menu != null ? _menu.Manager : null);
                if (owner != null)
                    tool.Attach(owner);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        private ToolBase Find(string key)
        {
            foreach (ToolBase tool in _items)
            {
                if (string.Equals(tool.Key, key, StringComparison.OrdinalIgnoreCase))
                    return tool;
            }
            return null;
        }
    }

    /// <summary>A toolbar and the tools placed on it.</summary>
    public class UltraToolbar
    {
        private readonly ToolsCollection _nonInheritedTools = new ToolsCollection();

        public UltraToolbar(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public string Text { get; set; }

        public int DockedColumn { get; set; }

        public int DockedRow { get; set; }

        public bool IsMainMenuBar { get; set; }

        public ToolsCollection NonInheritedTools
        {
            get { return _nonInheritedTools; }
        }
    }

    /// <summary>The manager's toolbars, in order.</summary>
    public class UltraToolbarsCollection
    {
        private readonly List<UltraToolbar> _items = new List<UltraToolbar>();

        public void AddRange(UltraToolbar[] toolbars)
        {
            _items.AddRange(toolbars);
        }
    }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    public class ToolClickEventArgs : EventArgs
    {
        public ToolClickEventArgs(ToolBase tool)
        {
            Tool = tool;
        }

        /// <summary>The tool that was clicked.</summary>
        public ToolBase Tool { get; private set; }
    }

    /// <summary>
    /// Holds a form's tools and toolbars. SetContextMenuUltra gives a control a right-click menu
    /// made from one of its popup menu tools: the menu is built each time it opens, from the tools'
    /// shared captions, visibility and enabled state, and clicking an item raises ToolClick. The
    /// menu does not open while the manager is disabled or the popup tool is hidden or disabled.
    /// Toolbars are kept but not drawn.
    /// </summary>
    public class UltraToolbarsManager : Component, ISupportInitialize
    {
        private readonly ToolsCollection _tools;
        private readonly UltraToolbarsCollection _toolbars = new UltraToolbarsCollection();
        private readonly Dictionary<Control, string> _contextMenus = new Dictionary<Control, string>();
        private ContextMenuStrip _menu;

        public UltraToolbarsManager(IContainer container)
        {
            _tools = new ToolsCollection(this);
            Enabled = true;
            Visible = true;
            if (container != null)
                container.Add(this);
        }

        public event ToolClickEventHandler ToolClick;

        /// <summary>Every tool of the manager, by key; these hold the shared settings.</summary>
        public ToolsCollection Tools
        {
            get { return _tools; }
        }

        public UltraToolbarsCollection Toolbars
        {
            get { return _toolbars; }
        }

        /// <summary>While false, no menu of this manager opens.</summary>
        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        public Appearance Appearance { get; set; }

        public int DesignerFlags { get; set; }

        public Control DockWithinContainer { get; set; }

        public Type DockWithinContainerBaseType { get; set; }

        public ImageList ImageListLarge { get; set; }

        public ImageList ImageListSmall { get; set; }

        public bool LockToolbars { get; set; }

        public RuntimeCustomizationOptions RuntimeCustomizationOptions { get; set; }

        public int ShowFullMenusDelay { get; set; }

        public bool ShowQuickCustomizeButton { get; set; }

        public ToolbarStyle Style { get; set; }

        /// <summary>Gives the control a right-click menu made from the popup menu tool of that key.</summary>
        public void SetContextMenuUltra(Control control, string popupMenuKey)
        {
            if (control == null)
                return;
            if (_contextMenus.ContainsKey(control))
            {
                if (string.IsNullOrEmpty(popupMenuKey))
                {
                    _contextMenus.Remove(control);
                    control.MouseUp -= Control_MouseUp;
                    control.Disposed -= Control_Disposed;
                }
                else
                {
                    _contextMenus[control] = popupMenuKey;
                }
                return;
            }
            if (string.IsNullOrEmpty(popupMenuKey))
                return;
            _contextMenus.Add(control, popupMenuKey);
            control.MouseUp += Control_MouseUp;
            control.Disposed += Control_Disposed;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected virtual void OnToolClick(ToolClickEventArgs e)
        {
            ToolClickEventHandler handler = ToolClick;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>Builds the menu for the control's popup tool and shows it at the point, if it may open.</summary>
        private void ShowContextMenu(Control control, Point location)
        {
            string key;
            if (!_contextMenus.TryGetValue(control, out key) || !Enabled || !_tools.Exists(key))
                return;
            PopupMenuTool popup = _tools[key] as PopupMenuTool;
            if (popup == null || !popup.SharedProps.Visible || !popup.SharedProps.Enabled)
                return;

            if (_menu == null)
                _menu = new ContextMenuStrip();
            ClearMenu();
            foreach (ToolBase tool in popup.Tools)
            {
                SharedProps props = tool.SharedProps;
                if (!props.Visible)
                    continue;
                ToolStripMenuItem item = new ToolStripMenuItem(string.IsNullOrEmpty(props.Caption) ? tool.Key : props.Caption);
                item.Enabled = props.Enabled;
                item.Tag = tool;
                item.Click += MenuItem_Click;
                _menu.Items.Add(item);
            }
            if (_menu.Items.Count > 0)
                _menu.Show(control, location);
        }

        /// <summary>The menu as last built: its items' captions and enabled states, for callers that inspect it.</summary>
        internal ContextMenuStrip Menu
        {
            get { return _menu; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Control control in new List<Control>(_contextMenus.Keys))
                {
                    control.MouseUp -= Control_MouseUp;
                    control.Disposed -= Control_Disposed;
                }
                _contextMenus.Clear();
                if (_menu != null)
                {
                    ClearMenu();
                    _menu.Dispose();
                    _menu = null;
                }
            }
            base.Dispose(disposing);
        }

        private void ClearMenu()
        {
            List<ToolStripItem> old = new List<ToolStripItem>();
            foreach (ToolStripItem item in _menu.Items)
                old.Add(item);
            _menu.Items.Clear();
            foreach (ToolStripItem item in old)
            {
                item.Click -= MenuItem_Click;
                item.Dispose();
            }
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                ShowContextMenu((Control)sender, e.Location);
        }

        private void Control_Disposed(object sender, EventArgs e)
        {
            Control control = (Control)sender;
            control.MouseUp -= Control_MouseUp;
            control.Disposed -= Control_Disposed;
            _contextMenus.Remove(control);
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            ToolBase tool = item.Tag as ToolBase;
            if (tool != null && Enabled)
                OnToolClick(new ToolClickEventArgs(tool));
        }
    }

    /// <summary>
    /// The strip along one side of the container where the manager's toolbars dock. Toolbars are
    /// not drawn, so the area docks to its side with no thickness and covers nothing.
    /// </summary>
    public class UltraToolbarsDockArea : Control
    {
        private DockedPosition _dockedPosition = DockedPosition.Top;

        public UltraToolbarsDockArea()
        {
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            Dock = DockStyle.Top;
        }

        public DockedPosition DockedPosition
        {
            get { return _dockedPosition; }
            set
            {
                _dockedPosition = value;
                switch (value)
                {
                    case DockedPosition.Bottom:
                        Dock = DockStyle.Bottom;
                        break;
                    case DockedPosition.Left:
                        Dock = DockStyle.Left;
                        break;
                    case DockedPosition.Right:
                        Dock = DockStyle.Right;
                        break;
                    default:
                        Dock = DockStyle.Top;
                        break;
                }
                SetBounds(Left, Top, Width, Height);
            }
        }

        public UltraToolbarsManager ToolbarsManager { get; set; }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (_dockedPosition == DockedPosition.Top || _dockedPosition == DockedPosition.Bottom)
                height = 0;
            else
                width = 0;
            base.SetBoundsCore(x, y, width, height, specified);
        }
    }
}
