// Stand-in for the DevExpress ribbon (DevExpress.XtraBars.Ribbon), written from the way 005's MainForm uses
// it: a header strip (application button, quick access toolbar, one tab per page, page header items) over a
// strip with the selected page's groups, and a status bar strip. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars.Ribbon
{
    public enum RibbonControlStyle { Default, Office2007, Office2010, Office2013, MacOffice, Office2019 }
    [Flags] public enum RibbonItemStyles { Default = 0, Large = 1, SmallWithText = 2, SmallWithoutText = 4, All = 7 }
    public enum RibbonPageCategoryAlignment { Default, Left, Right }
    public enum RibbonQuickAccessToolbarLocation { Default, Above, Below, Hidden }
    public enum RibbonVisibility { Auto, Visible, Hidden }

    /// <summary>A form whose ribbon and status bar are set by the designer.</summary>
    public class RibbonForm : Form, ISupportLookAndFeel
    {
        private RibbonControl ribbon;

        public RibbonForm() { LookAndFeel = new UserLookAndFeel(this); }

        public UserLookAndFeel LookAndFeel { get; private set; }
        /// <summary>
        /// AllowFormGlass is stored only, and the form's frame is never changed by it, unlike
        /// DevExpress.
        /// </summary>
        public DefaultBoolean AllowFormGlass { get; set; }
        public RibbonVisibility RibbonVisibility { get; set; } = RibbonVisibility.Auto;
        public RibbonStatusBar StatusBar { get; set; }
        public RibbonControl Ribbon
        {
            get { return ribbon; }
            set { ribbon = value; if (ribbon != null && ribbon.Parent == null) Controls.Add(ribbon); }
        }
    }

    public class RibbonPageGroup : Component
    {
        private readonly BarItemLinkCollection itemLinks = new BarItemLinkCollection();

        public RibbonPageGroup() : this(string.Empty) { }
        public RibbonPageGroup(string text)
        {
            Text = text;
            itemLinks.GetManager = () => Page != null && Page.Ribbon != null ? Page.Ribbon.Manager : null;
            itemLinks.Changed += (s, e) => { if (Page != null && Page.Ribbon != null) Page.Ribbon.PageChanged(Page); };
        }
        public string Text { get; set; }
        public bool AllowTextClipping { get; set; } = true;
        public bool ShowCaptionButton { get; set; } = true;
        public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
        public RibbonPage Page { get; internal set; }
    }

    public class RibbonPageGroupCollection : IEnumerable
    {
        private readonly RibbonPage page;
        private readonly List<RibbonPageGroup> list = new List<RibbonPageGroup>();
        internal RibbonPageGroupCollection(RibbonPage page) { this.page = page; }
        public int Count { get { return list.Count; } }
        public RibbonPageGroup this[int index] { get { return list[index]; } }
        public void Add(RibbonPageGroup group)
        {
            group.Page = page; list.Add(group);
            if (page.Ribbon != null) page.Ribbon.PageChanged(page);
        }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class RibbonPage : Component
    {
        public RibbonPage() : this(string.Empty) { }
        public RibbonPage(string text) { Text = text; Groups = new RibbonPageGroupCollection(this); }
        public string Text { get; set; }
        public RibbonPageGroupCollection Groups { get; private set; }
        public RibbonPageCategory Category { get; internal set; }
        public RibbonControl Ribbon { get { return Category == null ? null : Category.Ribbon; } }
    }

    public class RibbonPageCollection : IEnumerable
    {
        private readonly RibbonPageCategory category;
        private readonly List<RibbonPage> list = new List<RibbonPage>();
        internal RibbonPageCollection(RibbonPageCategory category) { this.category = category; }
        public int Count { get { return list.Count; } }
        public RibbonPage this[int index] { get { return list[index]; } }
        public void Add(RibbonPage page)
        {
            page.Category = category; list.Add(page);
            if (category.Ribbon != null) category.Ribbon.PagesChanged();
        }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class RibbonPageCategory : Component
    {
        public RibbonPageCategory() { Pages = new RibbonPageCollection(this); }
        public string Text { get; set; }
        public Color Color { get; set; }
        public bool Visible { get; set; } = true;
        public RibbonPageCollection Pages { get; private set; }
        public RibbonControl Ribbon { get; internal set; }
    }

    public class RibbonPageCategoryCollection : IEnumerable
    {
        private readonly RibbonControl ribbon;
        private readonly List<RibbonPageCategory> list = new List<RibbonPageCategory>();
        internal RibbonPageCategoryCollection(RibbonControl ribbon) { this.ribbon = ribbon; }
        public int Count { get { return list.Count; } }
        public RibbonPageCategory this[int index] { get { return list[index]; } }
        public void Add(RibbonPageCategory category) { category.Ribbon = ribbon; list.Add(category); ribbon.PagesChanged(); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class RibbonQuickAccessToolbar
    {
        internal RibbonQuickAccessToolbar(BarItemLinkCollection links) { ItemLinks = links; }
        public BarItemLinkCollection ItemLinks { get; private set; }
        public bool ShowCustomizeItem { get; set; } = true;
    }

    public class RibbonApplicationButtonImageOptions
    {
        private readonly RibbonControl ribbon;
        private Image image;
        internal RibbonApplicationButtonImageOptions(RibbonControl ribbon) { this.ribbon = ribbon; }
        public Image Image { get { return image; } set { image = value; ribbon.HeaderChanged(); } }
    }

    public class RibbonItems : IEnumerable
    {
        private readonly RibbonControl ribbon;
        internal RibbonItems(RibbonControl ribbon) { this.ribbon = ribbon; }
        public int Count { get { return ribbon.Manager.Items.Count; } }
        public BarItem this[int index] { get { return ribbon.Manager.Items[index]; } }
        public void Add(BarItem item) { ribbon.Manager.Items.Add(item); }
        public void AddRange(BarItem[] items) { ribbon.Manager.Items.AddRange(items); }
        public IEnumerator GetEnumerator() { return ribbon.Manager.Items.GetEnumerator(); }
    }

    /// <summary>What lies under a point of the ribbon.</summary>
    public class RibbonHitInfo
    {
        internal RibbonHitInfo(Point point, RibbonPage page) { HitPoint = point; Page = page; }
        public Point HitPoint { get; private set; }
        public RibbonPage Page { get; private set; }
    }

    /// <summary>
    /// The ribbon, docked at the top: a header strip with the application button (opens
    /// ApplicationButtonDropDownControl), the quick access toolbar, a tab per page and the page header items;
    /// under it the selected page's groups, hidden while Minimized (a tab click shows them).
    /// </summary>
    [ToolboxItem(false)]
    public class RibbonControl : Control, ISupportInitialize
    {
        private readonly ToolStrip header = new MenuStrip();
        private readonly ToolStrip pageStrip = new ToolStrip();
        private readonly ToolStripButton appButton = new ToolStripButton();
        private readonly BarItemLinkCollection pageHeaderLinks, toolbarLinks;
        private RibbonPage selectedPage;
        private RibbonStatusBar statusBar;
        private bool minimized, pageShown, initializing;
        private RibbonQuickAccessToolbarLocation toolbarLocation;

        public RibbonControl()
        {
            Manager = new BarManager();
            Items = new RibbonItems(this);
            PageCategories = new RibbonPageCategoryCollection(this);
            DefaultPageCategory = new RibbonPageCategory { Ribbon = this };
            ExpandCollapseItem = new BarButtonItem();
            ApplicationButtonImageOptions = new RibbonApplicationButtonImageOptions(this);
            pageHeaderLinks = new BarItemLinkCollection { GetManager = () => Manager };
            pageHeaderLinks.Changed += (s, e) => HeaderChanged();
            toolbarLinks = new BarItemLinkCollection { GetManager = () => Manager };
            toolbarLinks.Changed += (s, e) => HeaderChanged();
            Toolbar = new RibbonQuickAccessToolbar(toolbarLinks);

            header.GripStyle = pageStrip.GripStyle = ToolStripGripStyle.Hidden;
            header.Dock = pageStrip.Dock = DockStyle.Top;
            pageStrip.ImageScalingSize = new Size(24, 24);
            pageStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            pageStrip.AutoSize = false;
            appButton.Click += (s, e) => ShowApplicationMenu();
            Controls.Add(pageStrip);
            Controls.Add(header);
            Dock = DockStyle.Top;
            HeaderChanged();
        }

        internal BarManager Manager { get; private set; }

        public RibbonItems Items { get; private set; }
        public RibbonPageCategoryCollection PageCategories { get; private set; }
        public RibbonPageCategory DefaultPageCategory { get; private set; }
        public BarButtonItem ExpandCollapseItem { get; private set; }
        public BarItemLinkCollection PageHeaderItemLinks { get { return pageHeaderLinks; } }
        public BarItemLinkCollection QuickToolbarItemLinks { get { return toolbarLinks; } }
        public RibbonQuickAccessToolbar Toolbar { get; private set; }
        public RepositoryItemCollection RepositoryItems { get { return Manager.RepositoryItems; } }
        public RibbonApplicationButtonImageOptions ApplicationButtonImageOptions { get; private set; }
        public object ApplicationButtonDropDownControl { get; set; }
        public string ApplicationButtonText { get; set; }
        public BarAndDockingController Controller { get; set; }
        /// <summary>
        /// RibbonStyle is stored only, so the ribbon looks the same for every style, whereas
        /// DevExpress changes its layout and painting by this value.
        /// </summary>
        public RibbonControlStyle RibbonStyle { get; set; }
        public RibbonPageCategoryAlignment PageCategoryAlignment { get; set; }
        /// <summary>
        /// No expand/collapse button is ever drawn here, and ExpandCollapseItem is never placed on
        /// a strip, whereas DevExpress shows that button according to this value.
        /// </summary>
        public DefaultBoolean ShowExpandCollapseButton { get; set; }
        public DefaultBoolean TransparentEditorsMode { get; set; }
        public bool ShowToolbarCustomizeItem { get; set; } = true;
        public bool AutoSizeItems { get; set; }
        /// <summary>
        /// The stub offers the user no way to minimize the ribbon, so this flag changes nothing. In
        /// DevExpress it decides whether the user may minimize it, for example by double-clicking a
        /// tab.
        /// </summary>
        public bool AllowMinimizeRibbon { get; set; } = true;
        public int MaxItemId { get; set; }

        public object Images
        {
            get { return Manager.Images; }
            set { Manager.Images = value; foreach (BarItem i in Manager.Items) i.UpdateViews(); }
        }

        public Image ApplicationIcon
        {
            get { return ApplicationButtonImageOptions.Image; }
            set { ApplicationButtonImageOptions.Image = value; }
        }

        public RibbonStatusBar StatusBar
        {
            get { return statusBar; }
            set { statusBar = value; if (statusBar != null) statusBar.Ribbon = this; }
        }

        /// <summary>
        /// Only Hidden changes the layout here, by filling the header with an empty link list.
        /// Above, Below and Default all keep the toolbar in the header strip, whereas DevExpress
        /// shows it under the ribbon for Below.
        /// </summary>
        public RibbonQuickAccessToolbarLocation ToolbarLocation
        {
            get { return toolbarLocation; }
            set { toolbarLocation = value; HeaderChanged(); }
        }

        public bool Minimized
        {
            get { return minimized; }
            set { minimized = value; pageShown = false; UpdatePageStrip(); }
        }

        public RibbonPage SelectedPage
        {
            get { return selectedPage; }
            set { selectedPage = value; HeaderChanged(); UpdatePageStrip(); }
        }

        /// <summary>Pages of the default category, then of each added category.</summary>
        public IEnumerable<RibbonPage> AllPages
        {
            get
            {
                foreach (RibbonPage p in DefaultPageCategory.Pages) yield return p;
                foreach (RibbonPageCategory c in PageCategories)
                    if (c.Visible) foreach (RibbonPage p in c.Pages) yield return p;
            }
        }

        /// <summary>Null when the point (client coordinates) is outside the ribbon.</summary>
        public RibbonHitInfo CalcHitInfo(Point point)
        {
            if (!ClientRectangle.Contains(point)) return null;
            return new RibbonHitInfo(point, selectedPage);
        }

        public void BeginInit() { initializing = true; }
        public void EndInit() { initializing = false; HeaderChanged(); UpdatePageStrip(); }

        internal void PagesChanged()
        {
            if (selectedPage == null) foreach (var p in AllPages) { selectedPage = p; break; }
            HeaderChanged();
            UpdatePageStrip();
        }

        internal void PageChanged(RibbonPage page) { if (page == selectedPage) UpdatePageStrip(); }

        internal void HeaderChanged()
        {
            if (initializing || header == null) return;
            header.SuspendLayout();
            header.Items.Remove(appButton);
            BarStrips.Fill(header.Items, toolbarLocation == RibbonQuickAccessToolbarLocation.Hidden ? new BarItemLinkCollection() : toolbarLinks, false);
            appButton.Image = ApplicationButtonImageOptions.Image;
            appButton.Text = string.IsNullOrEmpty(ApplicationButtonText) ? (appButton.Image == null ? "\u2630" : string.Empty) : ApplicationButtonText;
            header.Items.Insert(0, appButton);
            foreach (var page in AllPages)
            {
                var p = page;
                var tab = new ToolStripButton(p.Text) { Checked = p == selectedPage, CheckOnClick = false };
                if (p.Category != null && p.Category != DefaultPageCategory)
                {
                    tab.ToolTipText = p.Category.Text;
                    if (!p.Category.Color.IsEmpty) tab.BackColor = p.Category.Color;
                }
                tab.Click += (s, e) => OnTabClick(p);
                header.Items.Add(tab);
            }
            foreach (BarItemLink link in pageHeaderLinks)
            {
                if (link.Item.IsDisposed) continue;
                var view = link.Item.CreateView(link, false);
                view.Alignment = ToolStripItemAlignment.Right;
                header.Items.Add(view);
            }
            header.ResumeLayout();
            PerformLayout();
        }

        private void OnTabClick(RibbonPage page)
        {
            if (minimized) pageShown = page != selectedPage || !pageShown;
            SelectedPage = page;
        }

        private void UpdatePageStrip()
        {
            if (initializing) return;
            pageStrip.SuspendLayout();
            var links = new BarItemLinkCollection();
            if (selectedPage != null)
                foreach (RibbonPageGroup g in selectedPage.Groups)
                {
                    bool first = true;
                    foreach (BarItemLink l in g.ItemLinks) { var n = links.Add(l.Item, first && links.Count > 0); n.Visible = l.Visible; first = false; }
                }
            BarStrips.Fill(pageStrip.Items, links, false);
            pageStrip.ResumeLayout();
            pageStrip.Visible = selectedPage != null && (!minimized || pageShown);
            PerformLayout();
        }

        private void ShowApplicationMenu()
        {
            // Only a PopupMenu drop-down is opened. Any other object set as
            // ApplicationButtonDropDownControl makes the application button do nothing here,
            // whereas DevExpress also opens a backstage view set there.
            var popup = ApplicationButtonDropDownControl as PopupMenu;
            if (popup != null) popup.ShowPopup(header.PointToScreen(new Point(appButton.Bounds.Left, appButton.Bounds.Bottom)));
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            int page = pageStrip.GetPreferredSize(new Size(Width, 0)).Height;
            if (pageStrip.Height != page) pageStrip.Height = page;
            base.OnLayout(e);
            int h = header.PreferredSize.Height + (pageStrip.Visible ? page : 0);
            if (Height != h) Height = h;
        }
    }

    /// <summary>The status bar under the form: its links in one strip; right-aligned links go to the right.</summary>
    [ToolboxItem(false)]
    public class RibbonStatusBar : Control
    {
        private readonly ToolStrip strip = new ToolStrip();
        private readonly BarItemLinkCollection itemLinks;

        public RibbonStatusBar()
        {
            itemLinks = new BarItemLinkCollection { GetManager = () => Ribbon != null ? Ribbon.Manager : null };
            itemLinks.Changed += (s, e) => BarStrips.Fill(strip.Items, itemLinks, false);
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.Dock = DockStyle.Fill;
            Controls.Add(strip);
            Dock = DockStyle.Bottom;
            Height = strip.PreferredSize.Height;
        }

        public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
        public RibbonControl Ribbon { get; set; }
        /// <summary>
        /// ShowSizeGrip is stored only, and the strip never shows a size grip, unlike the
        /// DevExpress status bar, which draws one when this is true.
        /// </summary>
        public bool ShowSizeGrip { get; set; }

        protected override void OnBackColorChanged(EventArgs e) { base.OnBackColorChanged(e); strip.BackColor = BackColor; }
    }
}

namespace DevExpress.XtraBars.Ribbon.ViewInfo
{
    /// <summary>Kind of ribbon element under a point (the namespace is imported by 005; nothing else is used).</summary>
    public enum RibbonHitTest { None, PageHeader, PageGroup, Item, StatusBar }
}
