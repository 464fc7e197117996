// Stand-in for the DevExpress bars library (DevExpress.XtraBars), written from the way 004/005 use it:
// the bar manager puts its bars as ToolStrips (the main menu as a MenuStrip) into dock controls at the
// form's edges; a popup menu opens as a ContextMenuStrip. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Imitates the DevExpress bar classes with plain WinForms strips. Adding bars or dock
    /// controls, setting Form or calling EndInit runs PlaceBars. PlaceBars does nothing while a
    /// BeginInit is pending or Form is null; otherwise it hands each docked bar's lazily built
    /// strip to the dock control of its edge.
    /// </summary>
    public class BarOptions
    {
        /// <summary>
        /// Never read: no quick-customization button is added to the strip, whereas DevExpress
        /// shows one at the bar's end while this is true.
        /// </summary>
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DrawBorder { get; set; } = true;
        public bool DrawDragBorder { get; set; } = true;
        /// <summary>
        /// MultiLine and UseWholeRow are stored but never read. A top bar's strip always wraps its
        /// links onto new rows, whereas in DevExpress links wrap only when MultiLine is true.
        /// </summary>
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>A toolbar: its links shown in one ToolStrip placed by its manager.</summary>
    public class Bar
    {
        private readonly BarItemLinkCollection itemLinks;
        private LinksInfo linksPersistInfo;
        private bool visible = true;
        private ToolStrip strip;

        public Bar()
        {
            OptionsBar = new BarOptions();
            itemLinks = new BarItemLinkCollection { GetManager = () => Manager };
            itemLinks.Changed += (s, e) => Refill();
        }

        public BarManager Manager { get; internal set; }
        public string BarName { get; set; }
        public string Text { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
        public BarCanDockStyle CanDockStyle { get; set; } = BarCanDockStyle.All;
        public BarOptions OptionsBar { get; private set; }
        public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
        public LinksInfo LinksPersistInfo { get { return linksPersistInfo ?? (linksPersistInfo = new LinksInfo(itemLinks)); } }
        public bool Visible
        {
            get { return visible; }
            set { visible = value; if (strip != null) strip.Visible = value; }
        }

        internal ToolStrip Strip
        {
            get
            {
                if (strip == null)
                {
                    bool menu = Manager != null && Manager.MainMenu == this;
                    strip = menu ? new MenuStrip() : new ToolStrip();
                    // Grips are always hidden and CanDockStyle and DrawDragBorder are never read,
                    // so bars cannot be dragged or redocked here, unlike DevExpress, which shows a
                    // drag handle and lets bars move between docks.
                    strip.GripStyle = ToolStripGripStyle.Hidden;
                    strip.Text = Text;
                    strip.Visible = visible;
                    // Items that do not fit wrap to a new row rather than go to an overflow menu.
                    strip.LayoutStyle = DockStyle == BarDockStyle.Left || DockStyle == BarDockStyle.Right
                        ? ToolStripLayoutStyle.VerticalStackWithOverflow
                        : DockStyle == BarDockStyle.Bottom ? ToolStripLayoutStyle.HorizontalStackWithOverflow : ToolStripLayoutStyle.Flow;
                    BarStrips.Fill(strip.Items, itemLinks, false);
                }
                return strip;
            }
        }

        private void Refill() { if (strip != null) BarStrips.Fill(strip.Items, itemLinks, false); }
    }

    public class Bars : IEnumerable
    {
        private readonly BarManager manager;
        private readonly List<Bar> list = new List<Bar>();
        internal Bars(BarManager manager) { this.manager = manager; }
        public int Count { get { return list.Count; } }
        public Bar this[int index] { get { return list[index]; } }
        public void Add(Bar bar) { bar.Manager = manager; list.Add(bar); manager.PlaceBars(); }
        public void AddRange(Bar[] bars) { foreach (var b in bars) { b.Manager = manager; list.Add(b); } manager.PlaceBars(); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class BarManagerItems : IEnumerable
    {
        private readonly BarManager manager;
        private readonly List<BarItem> list = new List<BarItem>();
        internal BarManagerItems(BarManager manager) { this.manager = manager; }
        public int Count { get { return list.Count; } }
        public BarItem this[int index] { get { return list[index]; } }
        public void Add(BarItem item) { if (item == null) return; item.Manager = manager; list.Add(item); }
        public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class BarDockControls : IEnumerable
    {
        private readonly BarManager manager;
        private readonly List<BarDockControl> list = new List<BarDockControl>();
        internal BarDockControls(BarManager manager) { this.manager = manager; }
        public int Count { get { return list.Count; } }
        public BarDockControl this[int index] { get { return list[index]; } }
        public void Add(BarDockControl control) { control.Manager = manager; list.Add(control); manager.PlaceBars(); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    /// <summary>Holds the bars docked at one edge of the form; sized to them.</summary>
    [ToolboxItem(false)]
    public class BarDockControl : Control
    {
        public BarDockControl() { SetStyle(ControlStyles.Selectable, false); }

        public BarManager Manager { get; set; }

        protected override void OnLayout(LayoutEventArgs e)
        {
            bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
            if (!vertical)
                foreach (Control c in Controls)
                {
                    var strip = c as ToolStrip;
                    if (strip != null && strip.LayoutStyle == ToolStripLayoutStyle.Flow) strip.Height = strip.GetPreferredSize(new Size(Width, 0)).Height;
                }
            base.OnLayout(e);
            int size = 0;
            foreach (Control c in Controls)
                if (c.Visible) size = vertical ? size + c.PreferredSize.Width : size + c.GetPreferredSize(new Size(Width, 0)).Height;
            if (vertical) { if (Width != size) Width = size; }
            else if (Height != size) Height = size;
        }

        internal void Put(ToolStrip strip)
        {
            bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
            strip.Dock = vertical ? DockStyle.Left : DockStyle.Top;
            strip.AutoSize = vertical || strip.LayoutStyle != ToolStripLayoutStyle.Flow;
            if (strip.Parent != this)
            {
                Controls.Add(strip);
                strip.BringToFront();
                strip.VisibleChanged += (s, e) => PerformLayout();
                strip.SizeChanged += (s, e) => PerformLayout();
            }
            PerformLayout();
        }
    }

    public class BarAndDockingControllerPropertiesBar { public bool AllowLinkLighting { get; set; } = true; }
    public class BarAndDockingControllerPropertiesDocking { public Docking2010.Views.DockingViewStyle ViewStyle { get; set; } }

    public class RibbonAppearances
    {
        public AppearanceObject PageCategory { get; } = new AppearanceObject();
        public AppearanceObject Item { get; } = new AppearanceObject();
    }

    /// <summary>Shared look settings of bars, ribbon and docking (kept, not drawn).</summary>
    public class BarAndDockingController : Component, ISupportInitialize
    {
        public BarAndDockingController() { LookAndFeel = new UserLookAndFeel(this); }
        public BarAndDockingController(IContainer container) : this() { if (container != null) container.Add(this); }

        public UserLookAndFeel LookAndFeel { get; private set; }
        public RibbonAppearances AppearancesRibbon { get; } = new RibbonAppearances();
        public BarAndDockingControllerPropertiesBar PropertiesBar { get; } = new BarAndDockingControllerPropertiesBar();
        public BarAndDockingControllerPropertiesDocking PropertiesDocking { get; } = new BarAndDockingControllerPropertiesDocking();

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// Owns bars and items. Each bar is shown as a ToolStrip in the dock control of its edge; a missing
    /// dock control is made and added to the form.
    /// </summary>
    public class BarManager : Component, ISupportInitialize
    {
        private Control form;
        private int initializing;
        private readonly List<PopupMenu> popups = new List<PopupMenu>();

        public BarManager()
        {
            Bars = new Bars(this);
            Items = new BarManagerItems(this);
            DockControls = new BarDockControls(this);
            RepositoryItems = new RepositoryItemCollection();
        }
        public BarManager(IContainer container) : this() { if (container != null) container.Add(this); }

        public Bars Bars { get; private set; }
        public BarManagerItems Items { get; private set; }
        public BarDockControls DockControls { get; private set; }
        public RepositoryItemCollection RepositoryItems { get; private set; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }
        public int MaxItemId { get; set; }
        public object Images { get; set; }
        public BarAndDockingController Controller { get; set; }
        public ImageCollectionStreamer ImageStream { get; set; }
        public bool TransparentEditors { get; set; }

        public Control Form
        {
            get { return form; }
            set { form = value; PlaceBars(); }
        }

        public void BeginInit() { initializing++; }
        public void EndInit() { if (initializing > 0) initializing--; PlaceBars(); }

        /// <summary>Closes every open menu of this manager's items and popup menus.</summary>
        public void CloseMenus()
        {
            foreach (BarItem item in Items) CloseDropDowns(item);
            foreach (var p in popups) p.Close();
        }

        private static void CloseDropDowns(BarItem item)
        {
            foreach (var v in item.Views)
            {
                var d = v as ToolStripDropDownItem;
                if (d != null && d.DropDown.Visible) d.HideDropDown();
            }
        }

        internal void Register(PopupMenu popup) { if (!popups.Contains(popup)) popups.Add(popup); }

        internal void PlaceBars()
        {
            if (initializing > 0 || form == null) return;
            foreach (Bar bar in Bars)
            {
                if (bar.DockStyle == BarDockStyle.None || bar.DockStyle == BarDockStyle.Standalone) continue;
                DockStyle side = bar.DockStyle == BarDockStyle.Left ? DockStyle.Left
                    : bar.DockStyle == BarDockStyle.Right ? DockStyle.Right
                    : bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Top;
                BarDockControl dock = null;
                foreach (BarDockControl d in DockControls) if (d.Dock == side) dock = d;
                if (dock == null)
                {
                    dock = new BarDockControl { Dock = side, Manager = this };
                    DockControls.Add(dock);
                }
                if (dock.Parent == null) form.Controls.Add(dock);
                dock.Put(bar.Strip);
            }
        }
    }

    /// <summary>A menu of links that opens as a context menu (ContextMenuStrip).</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        private readonly BarItemLinkCollection itemLinks;
        private BarManager manager;
        private ContextMenuStrip menu;

        public PopupMenu()
        {
            itemLinks = new BarItemLinkCollection { GetManager = () => Manager };
        }
        public PopupMenu(IContainer container) : this() { if (container != null) container.Add(this); }

        public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
        public string MenuCaption { get; set; }
        public bool ShowCaption { get; set; }
        public string Name { get; set; }
        public Ribbon.RibbonControl Ribbon { get; set; }
        public event CancelEventHandler BeforePopup;
        public event EventHandler CloseUp;

        /// <summary>The ribbon's manager when the menu belongs to a ribbon, else its own.</summary>
        public BarManager Manager
        {
            get
            {
                var m = manager ?? (Ribbon != null ? Ribbon.Manager : null);
                if (m == null) m = manager = new BarManager();
                m.Register(this);
                return m;
            }
            set { manager = value; }
        }

        public void BeginInit() { }
        public void EndInit() { }
        public void BeginUpdate() { }
        public void EndUpdate() { }

        public BarItemLink InsertItem(BarItemLink before, BarItem item)
        {
            if (item != null && item.Manager == null) item.Manager = Manager;
            return itemLinks.Insert(before, item);
        }

        public void ShowPopup(Point screenPosition)
        {
            var e = new CancelEventArgs();
            if (BeforePopup != null) BeforePopup(this, e);
            if (e.Cancel) return;
            if (menu == null)
            {
                menu = new ContextMenuStrip();
                menu.Closed += (s, a) => { if (CloseUp != null) CloseUp(this, EventArgs.Empty); };
            }
            BarStrips.Fill(menu.Items, itemLinks, true, ShowCaption ? MenuCaption : null);
            menu.Show(screenPosition);
        }

        internal void Close() { if (menu != null && menu.Visible) menu.Close(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && menu != null) { menu.Dispose(); menu = null; }
            base.Dispose(disposing);
        }
    }
}
