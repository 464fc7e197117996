// Stand-in for the DevExpress tab control (DevExpress.XtraTab), written from the way 004/005 use it: a
// WinForms TabControl whose pages are XtraTabPages. Hidden pages (PageVisible false) are taken out of the
// TabControl and kept in TabPages; tabs can carry a close button (drawn at the right of the tab) and a
// middle click raises TabMiddleClick. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab.ViewInfo;

namespace DevExpress.XtraTab
{
    public enum ClosePageButtonShowMode { Default, InActiveTabPageHeader, InAllTabPageHeaders, InAllTabPagesAndTabControlHeader, InActiveTabPageHeaderAndOnMouseHover, InTabControlHeader }
    public enum TabButtonShowMode { Default, Always, WhenNeeded, Never }
    public enum TabHeaderLocation { Top, Bottom, Left, Right }
    public enum TabMiddleClickFiringMode { Default, MouseDown, MouseUp, None }
    public enum TabOrientation { Default, Horizontal, Vertical }

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
        public XtraTabPage PrevPage { get; private set; }
        public XtraTabPage Page { get; private set; }
    }
    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    public class TabPageChangingEventArgs : TabPageChangedEventArgs
    {
        public TabPageChangingEventArgs(XtraTabPage prevPage, XtraTabPage page) : base(prevPage, page) { }
        public bool Cancel { get; set; }
    }
    public delegate void TabPageChangingEventHandler(object sender, TabPageChangingEventArgs e);

    /// <summary>
    /// Nothing in this stub reads these appearances, or the control's own Appearance, so colours
    /// and fonts set on them are not applied as they are in the library.
    /// </summary>
    public class PageAppearance
    {
        public AppearanceObject Header { get; } = new AppearanceObject();
        public AppearanceObject HeaderActive { get; } = new AppearanceObject();
        public AppearanceObject PageClient { get; } = new AppearanceObject();
    }

    [ToolboxItem(false)]
    public class XtraTabPage : TabPage
    {
        private bool pageVisible = true;

        public XtraTabPage() { Appearance = new PageAppearance(); UseVisualStyleBackColor = true; }
        /// <summary>The parents' windows are made first, as .NET does: Mono puts the window of a control whose parent has
        /// none yet under a hidden placeholder and keeps it there (ViewForm measures its tabs before they are shown).</summary>
        protected override void CreateHandle()
        {
            var parents = new Stack<Control>();
            for (Control p = Parent; p != null && !p.IsHandleCreated; p = p.Parent) parents.Push(p);
            while (parents.Count > 0) parents.Pop().Handle.ToInt64();
            base.CreateHandle();
        }

        public PageAppearance Appearance { get; private set; }
        public DefaultBoolean ShowCloseButton { get; set; }
        /// <summary>
        /// TabPageWidth is only stored and nothing reads it, so tabs keep the width WinForms gives
        /// them. In the library it sets the width of the page's header.
        /// </summary>
        public int TabPageWidth { get; set; }
        public XtraTabControl TabControl { get; internal set; }
        public string Tooltip { get { return ToolTipText; } set { ToolTipText = value; } }

        /// <summary>False takes the page's tab out of the control; the page stays in TabPages.</summary>
        public bool PageVisible
        {
            get { return pageVisible; }
            set { pageVisible = value; if (TabControl != null) TabControl.SyncPages(); }
        }

        /// <summary>A disposed page leaves its tab control's TabPages (as when its window is disposed).</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && TabControl != null) TabControl.TabPages.Remove(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>All pages of a tab control, shown or not; the indexer gives XtraTabPages.</summary>
    public class XtraTabPageCollection : IEnumerable
    {
        private readonly XtraTabControl owner;
        private readonly List<XtraTabPage> list = new List<XtraTabPage>();
        internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }

        public int Count { get { return list.Count; } }
        public XtraTabPage this[int index] { get { return list[index]; } }
        public XtraTabPage Add() { return Add(string.Empty); }
        public XtraTabPage Add(string text) { var p = new XtraTabPage { Text = text }; Add(p); return p; }
        public void Add(XtraTabPage page) { Insert(list.Count, page); }
        public void Insert(int index, XtraTabPage page)
        {
            if (page == null || list.Contains(page)) return;
            page.TabControl = owner;
            list.Insert(index, page);
            owner.SyncPages();
        }
        public void AddRange(XtraTabPage[] pages) { foreach (var p in pages) Add(p); }
        public void Remove(XtraTabPage page)
        {
            if (page == null || !list.Remove(page)) return;
            page.TabControl = null;
            owner.SyncPages();
        }
        public void RemoveAt(int index) { Remove(list[index]); }
        public void Clear()
        {
            foreach (var p in list) p.TabControl = null;
            list.Clear();
            owner.SyncPages();
        }
        public int IndexOf(XtraTabPage page) { return list.IndexOf(page); }
        public bool Contains(XtraTabPage page) { return list.Contains(page); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    [ToolboxItem(false)]
    public class XtraTabControl : TabControl, ISupportInitialize, ISupportLookAndFeel
    {
        private const int CloseBoxWidth = 14;
        private readonly XtraTabPageCollection pages;
        private XtraTabPage shownPage;
        private bool syncing;
        private DefaultBoolean showTabHeader = DefaultBoolean.Default;
        private TabHeaderLocation headerLocation;
        private ClosePageButtonShowMode closeMode;
        private object images;

        public XtraTabControl()
        {
            pages = new XtraTabPageCollection(this);
            Appearance = new AppearanceObject();
            AppearancePage = new PageAppearance();
            LookAndFeel = new UserLookAndFeel(this);
        }

        public new XtraTabPageCollection TabPages { get { return pages; } }
        public new AppearanceObject Appearance { get; private set; }
        public PageAppearance AppearancePage { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        /// <summary>
        /// HeaderAutoFill, HeaderButtonsShowMode, HeaderOrientation, PaintStyleName, BorderStyle
        /// and BorderStylePage are only stored in this stub and change nothing on screen. In the
        /// library they shape how the headers and borders are painted.
        /// </summary>
        public DefaultBoolean HeaderAutoFill { get; set; }
        public TabButtonShowMode HeaderButtonsShowMode { get; set; }
        public TabOrientation HeaderOrientation { get; set; }
        public TabMiddleClickFiringMode TabMiddleClickFiringMode { get; set; }
        public string PaintStyleName { get; set; }
        public BorderStyles BorderStyle { get; set; }
        public BorderStyles BorderStylePage { get; set; }

        public event TabPageChangingEventHandler SelectedPageChanging;
        public event TabPageChangedEventHandler SelectedPageChanged;
        public event EventHandler CloseButtonClick;
        public event PageEventHandler TabMiddleClick;

        public object Images
        {
            get { return images; }
            set { images = value; ImageList = value as ImageList; }
        }

        public DefaultBoolean MultiLine
        {
            get { return Multiline ? DefaultBoolean.True : DefaultBoolean.False; }
            set { Multiline = value == DefaultBoolean.True; }
        }

        public TabHeaderLocation HeaderLocation
        {
            get { return headerLocation; }
            set
            {
                headerLocation = value;
                Alignment = value == TabHeaderLocation.Bottom ? TabAlignment.Bottom : value == TabHeaderLocation.Left ? TabAlignment.Left
                    : value == TabHeaderLocation.Right ? TabAlignment.Right : TabAlignment.Top;
            }
        }

        /// <summary>False hides the tab headers (the tabs shrink to nothing).</summary>
        public DefaultBoolean ShowTabHeader
        {
            get { return showTabHeader; }
            set
            {
                showTabHeader = value;
                bool hide = value == DefaultBoolean.False;
                base.Appearance = hide ? TabAppearance.FlatButtons : TabAppearance.Normal;
                SizeMode = hide ? TabSizeMode.Fixed : TabSizeMode.Normal;
                ItemSize = hide ? new Size(0, 1) : new Size(0, 18);
            }
        }

        /// <summary>Pages other than Default get a close box at the right of their tab.</summary>
        public ClosePageButtonShowMode ClosePageButtonShowMode
        {
            get { return closeMode; }
            set
            {
                closeMode = value;
                // Every mode except Default and InTabControlHeader draws a box on every tab.
                // InActiveTabPageHeader and the hover mode therefore don't limit it to the active
                // tab, as the library does. InTabControlHeader draws no box here, while the
                // library shows one in the control header.
                bool boxes = value != ClosePageButtonShowMode.Default && value != ClosePageButtonShowMode.InTabControlHeader;
                DrawMode = boxes ? TabDrawMode.OwnerDrawFixed : TabDrawMode.Normal;
                Padding = boxes ? new Point(6 + CloseBoxWidth / 2, 3) : new Point(6, 3);
            }
        }

        public XtraTabPage SelectedTabPage
        {
            get { return SelectedTab as XtraTabPage; }
            set { if (value != null) { value.PageVisible = true; SelectedTab = value; } }
        }

        public int SelectedTabPageIndex
        {
            get { return pages.IndexOf(SelectedTabPage); }
            set { if (value >= 0 && value < pages.Count) SelectedTabPage = pages[value]; }
        }

        public void BeginUpdate() { SuspendLayout(); }
        public void EndUpdate() { ResumeLayout(); }
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Puts the visible pages, in collection order, into the TabControl.</summary>
        internal void SyncPages()
        {
            var visible = new List<TabPage>();
            foreach (XtraTabPage p in pages) if (p.PageVisible) visible.Add(p);
            bool same = visible.Count == base.TabPages.Count;
            for (int i = 0; same && i < visible.Count; i++) same = base.TabPages[i] == visible[i];
            if (same) return;
            var selected = SelectedTab;
            syncing = true;
            try
            {
                SuspendLayout();
                // The keyboard leaves the pages first: Mono hands it on from a removed page before it mends the selected
                // index, and this control's OnEnter then reads a page that is gone.
                if (ContainsFocus && !Focused) Focus();
                base.TabPages.Clear();
                base.TabPages.AddRange(visible.ToArray());
                if (selected != null && visible.Contains(selected)) SelectedTab = selected;
                ResumeLayout();
            }
            finally { syncing = false; }
            OnPageShown();
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            if (syncing || SelectedPageChanging == null) return;
            var args = new TabPageChangingEventArgs(shownPage, e.TabPage as XtraTabPage);
            SelectedPageChanging(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!syncing) OnPageShown();
        }

        private void OnPageShown()
        {
            var page = SelectedTabPage;
            if (page == shownPage) return;
            var prev = shownPage;
            shownPage = page;
            if (SelectedPageChanged != null) SelectedPageChanged(this, new TabPageChangedEventArgs(prev, page));
        }

        private bool HasCloseBox(XtraTabPage page)
        {
            if (page == null || page.ShowCloseButton == DefaultBoolean.False) return false;
            return DrawMode == TabDrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (e.Index < 0 || e.Index >= base.TabPages.Count) return;
            var page = base.TabPages[e.Index] as XtraTabPage;
            Rectangle r = e.Bounds;
            bool box = HasCloseBox(page);
            var textRect = box ? new Rectangle(r.X, r.Y, r.Width - CloseBoxWidth, r.Height) : r;
            TextRenderer.DrawText(e.Graphics, base.TabPages[e.Index].Text, Font, textRect, ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
            if (box)
                TextRenderer.DrawText(e.Graphics, "\u00d7", Font, new Rectangle(r.Right - CloseBoxWidth, r.Y, CloseBoxWidth, r.Height),
                    ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            for (int i = 0; i < base.TabPages.Count; i++)
            {
                Rectangle r = GetTabRect(i);
                if (!r.Contains(e.Location)) continue;
                var page = base.TabPages[i] as XtraTabPage;
                if (e.Button == MouseButtons.Middle)
                {
                    // Any mode except None fires here on mouse down, so MouseUp behaves like
                    // MouseDown, unlike the library.
                    if (TabMiddleClick != null && TabMiddleClickFiringMode != TabMiddleClickFiringMode.None)
                        TabMiddleClick(this, new PageEventArgs(page));
                }
                else if (e.Button == MouseButtons.Left && HasCloseBox(page) && e.X >= r.Right - CloseBoxWidth)
                {
                    if (CloseButtonClick != null) CloseButtonClick(this, new ClosePageButtonEventArgs(page, page));
                }
                return;
            }
        }
    }
}

namespace DevExpress.XtraTab.ViewInfo
{
    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(XtraTabPage page) { Page = page; }
        public XtraTabPage Page { get; private set; }
    }
    public delegate void PageEventHandler(object sender, PageEventArgs e);

    /// <summary>A click on a close box: PrevPage is the page whose box was clicked (null for the control's own box).</summary>
    public class ClosePageButtonEventArgs : PageEventArgs
    {
        public ClosePageButtonEventArgs(XtraTabPage prevPage, XtraTabPage page) : base(page) { PrevPage = prevPage; }
        public XtraTabPage PrevPage { get; private set; }
    }
}
