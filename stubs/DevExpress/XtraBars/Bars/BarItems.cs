// Stand-in for the DevExpress bars library (DevExpress.XtraBars), written from the way 004/005 use it:
// bar items and their links, shown through WinForms ToolStrip items. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Imitates the DevExpress bar items by giving each place an item is shown (a link) its own
    /// WinForms ToolStripItem. A change to a link collection makes its container rebuild its views
    /// through BarStrips.Fill. A property setter on an item copies the new state to every view it
    /// has made. A click on any view goes back through OnClick, which raises ItemPress and then
    /// ItemClick.
    /// </summary>
    public enum BarItemVisibility { Always, Never, OnlyInRuntime, OnlyInCustomizing }
    public enum BarItemLinkAlignment { Default, Left, Right }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
    public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    [Flags] public enum BarCanDockStyle { Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }
    public enum BarItemEventFireMode { Default, Immediate, Postponed, Always }
    [Flags] public enum BarLinkUserDefines { None = 0, Caption = 1, Glyph = 2, PaintStyle = 4, Width = 8 }
    public enum MenuDrawMode { Default, SmallImagesText, LargeImagesText }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; private set; }
        public BarItemLink Link { get; private set; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ListItemClickEventArgs : EventArgs
    {
        public ListItemClickEventArgs(int index) { Index = index; }
        public int Index { get; private set; }
    }
    public delegate void ListItemClickEventHandler(object sender, ListItemClickEventArgs e);

    public class BarManagerCategory
    {
        public BarManagerCategory(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class BarItemImageOptions
    {
        private readonly BarItem owner;
        private Image image;
        internal BarItemImageOptions(BarItem owner) { this.owner = owner; }
        public Image Image { get { return image; } set { image = value; owner.UpdateViews(); } }
    }

    /// <summary>
    /// One place where an item is shown (a toolbar, a menu, a ribbon group...). The same item can be in many.
    /// </summary>
    public class BarItemLink : IDisposable
    {
        internal BarItemLink(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; Visible = true; }
        public BarItem Item { get; private set; }
        public bool BeginGroup { get; set; }
        public bool Visible { get; set; }
        public object Data { get; set; }
        public string Caption { get { return Item.Caption; } }
        internal BarItemLinkCollection Links { get; set; }
        public void Dispose() { if (Links != null) Links.Remove(this); }
    }

    /// <summary>The links of a toolbar, menu, ribbon group or status bar; every change is announced.</summary>
    public class BarItemLinkCollection : IEnumerable
    {
        private readonly List<BarItemLink> list = new List<BarItemLink>();
        internal Func<BarManager> GetManager;
        internal event EventHandler Changed;

        public int Count { get { return list.Count; } }
        public BarItemLink this[int index] { get { return list[index]; } }
        public BarItemLink Add(BarItem item) { return Insert(list.Count, item, false); }
        public BarItemLink Add(BarItem item, bool beginGroup) { return Insert(list.Count, item, beginGroup); }
        public BarItemLink Insert(int index, BarItem item) { return Insert(index, item, false); }
        public BarItemLink Insert(BarItemLink before, BarItem item)
        {
            int i = list.IndexOf(before);
            return Insert(i < 0 ? list.Count : i, item, false);
        }
        internal BarItemLink Insert(int index, BarItem item, bool beginGroup)
        {
            if (item == null) return null;
            if (item.Manager == null && GetManager != null) item.Manager = GetManager();
            var link = new BarItemLink(item, beginGroup) { Links = this };
            list.Insert(index, link);
            OnChanged();
            return link;
        }
        public void Remove(BarItemLink link)
        {
            if (link != null && list.Remove(link)) { link.Links = null; OnChanged(); }
        }
        public void Clear()
        {
            foreach (var l in list) l.Links = null;
            list.Clear();
            OnChanged();
        }
        public int IndexOf(BarItemLink link) { return list.IndexOf(link); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        internal void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }

    /// <summary>Designer form of a link: turned into a real link when added to its owner.</summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) : this(BarLinkUserDefines.None, beginGroup, item, true) { }
        public LinkPersistInfo(BarLinkUserDefines userDefines, bool beginGroup, BarItem item, bool visible)
        {
            UserDefines = userDefines; BeginGroup = beginGroup; Item = item; Visible = visible;
        }
        public BarLinkUserDefines UserDefines { get; private set; }
        public BarItem Item { get; private set; }
        public bool BeginGroup { get; private set; }
        public bool Visible { get; private set; }
    }

    public class LinksInfo : IEnumerable
    {
        private readonly BarItemLinkCollection links;
        private readonly List<LinkPersistInfo> list = new List<LinkPersistInfo>();
        internal LinksInfo(BarItemLinkCollection links) { this.links = links; }
        public void Add(LinkPersistInfo info)
        {
            list.Add(info);
            var link = links.Add(info.Item, info.BeginGroup);
            if (link != null) link.Visible = info.Visible;
        }
        public void AddRange(LinkPersistInfo[] infos) { foreach (var i in infos) Add(i); }
        public int Count { get { return list.Count; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    /// <summary>
    /// A command shown in bars, menus and the ribbon. Each place it is shown gets its own ToolStripItem
    /// (a view); property changes are copied to every view, and a click on any view raises ItemPress
    /// and then ItemClick.
    /// </summary>
    [ToolboxItem(false)]
    public class BarItem : Component
    {
        private string caption = string.Empty, hint;
        private Image glyph;
        private int imageIndex = -1, updating, width;
        private bool enabled = true;
        private BarItemVisibility visibility = BarItemVisibility.Always;
        private BarItemLinkAlignment alignment;
        private readonly List<ToolStripItem> views = new List<ToolStripItem>();
        private AppearanceObject appearance;
        private BarItemImageOptions imageOptions;

        public BarItem() { }

        public string Name { get; set; }
        public int Id { get; set; }
        public object Tag { get; set; }
        public string Description { get; set; }
        public BarManagerCategory Category { get; set; }
        public BarItemPaintStyle PaintStyle { get; set; }
        public BarButtonStyle ButtonStyle { get; set; }
        /// <summary>
        /// GroupIndex is only stored in this stub, so check-style buttons that share a nonzero
        /// GroupIndex do not exclude one another, unlike DevExpress, where such buttons act as a
        /// radio group.
        /// </summary>
        public int GroupIndex { get; set; }
        public bool CloseSubMenuOnClick { get; set; } = true;
        public BorderStyles Border { get; set; }
        public StringAlignment TextAlignment { get; set; }
        public int Width { get { return width; } set { width = value; UpdateViews(); } }
        public bool IsDisposed { get; private set; }
        public BarManager Manager { get; internal set; }

        public string Caption { get { return caption; } set { caption = value ?? string.Empty; UpdateViews(); } }
        public string Hint { get { return hint; } set { hint = value; UpdateViews(); } }
        public Image Glyph { get { return glyph; } set { glyph = value; UpdateViews(); } }
        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; UpdateViews(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; UpdateViews(); } }
        public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; UpdateViews(); } }
        public BarItemLinkAlignment Alignment { get { return alignment; } set { alignment = value; UpdateViews(); } }
        public AppearanceObject Appearance
        {
            get
            {
                if (appearance == null)
                {
                    appearance = new AppearanceObject();
                    appearance.Changed += (s, e) => UpdateViews();
                }
                return appearance;
            }
        }
        /// <summary>The font the item is shown with.</summary>
        public Font Font { get { return Appearance.Font; } }
        public BarItemImageOptions ImageOptions { get { return imageOptions ?? (imageOptions = new BarItemImageOptions(this)); } }

        public event ItemClickEventHandler ItemClick;
        public event ItemClickEventHandler ItemPress;

        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (updating > 0 && --updating == 0) UpdateViews(); }

        /// <summary>Acts as a click on the item, outside any link.</summary>
        public void PerformClick() { OnClick(null); }

        internal virtual void OnClick(BarItemLink link)
        {
            if (!enabled) return;
            var e = new ItemClickEventArgs(this, link);
            if (ItemPress != null) ItemPress(this, e);
            if (ItemClick != null) ItemClick(this, e);
        }

        internal IEnumerable<ToolStripItem> Views { get { return views.ToArray(); } }

        /// <summary>Makes the ToolStripItem that shows this item in a strip or (inMenu) in a drop-down menu.</summary>
        internal ToolStripItem CreateView(BarItemLink link, bool inMenu)
        {
            ToolStripItem view = CreateViewCore(link, inMenu);
            view.Tag = link;
            views.Add(view);
            view.Disposed += (s, e) => views.Remove(view);
            UpdateView(view);
            return view;
        }

        internal virtual ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            ToolStripItem view = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            view.Click += (s, e) => OnClick(link);
            return view;
        }

        internal void UpdateViews()
        {
            if (updating > 0) return;
            foreach (var v in views.ToArray()) UpdateView(v);
        }

        internal virtual void UpdateView(ToolStripItem view)
        {
            var link = view.Tag as BarItemLink;
            if (!(view is ToolStripControlHost)) view.Text = caption;
            view.ToolTipText = string.IsNullOrEmpty(hint) ? caption : hint;
            view.Enabled = enabled;
            // In this stub only Never hides a view, so OnlyInCustomizing items stay shown at run
            // time, unlike DevExpress, which shows them only while the bars are being customized.
            bool available = visibility != BarItemVisibility.Never && (link == null || link.Visible);
            // Mono's tool strip does not lay out an item again when it becomes available.
            if (view.Available != available && (view.Available = available) && view.Owner != null) view.Owner.PerformLayout();
            // Nor does it hide a hosted control whose item goes: it would stay drawn over the items that take its place.
            if (view is ToolStripControlHost) ((ToolStripControlHost)view).Control.Visible = available;
            view.Alignment = alignment == BarItemLinkAlignment.Right ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
            if (appearance != null)
            {
                if (appearance.ForeColor != Color.Empty) view.ForeColor = appearance.ForeColor;
                if (appearance.Font != null && appearance.Font != Control.DefaultFont) view.Font = appearance.Font;
            }
            Image image = GetImage();
            if (!(view is ToolStripControlHost))
            {
                view.Image = image;
                view.DisplayStyle = image != null && string.IsNullOrEmpty(caption) ? ToolStripItemDisplayStyle.Image
                    : image != null && !(view is ToolStripMenuItem) && PaintStyle == BarItemPaintStyle.CaptionInMenu ? ToolStripItemDisplayStyle.Image
                    : image != null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
            }
        }

        internal Image GetImage()
        {
            if (glyph != null) return glyph;
            if (imageOptions != null && imageOptions.Image != null) return imageOptions.Image;
            var images = Manager == null ? null : Manager.Images as ImageList;
            if (images != null && imageIndex >= 0 && imageIndex < images.Images.Count) return images.Images[imageIndex];
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                IsDisposed = true;
                foreach (var v in views.ToArray())
                {
                    if (v.Owner != null) v.Owner.Items.Remove(v);
                    v.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    public class BarButtonItem : BarItem
    {
        public Ribbon.RibbonItemStyles RibbonStyle { get; set; }
        public bool ActAsDropDown { get; set; }
        /// <summary>
        /// Setting Down here updates no view until another property changes or the item is clicked,
        /// unlike DevExpress, which shows the new pressed state at once.
        /// </summary>
        public bool Down { get; set; }

        internal override void OnClick(BarItemLink link)
        {
            if (ButtonStyle == BarButtonStyle.Check && Enabled) { Down = !Down; UpdateViews(); }
            base.OnClick(link);
        }

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            if (view is ToolStripButton) ((ToolStripButton)view).Checked = Down;
            else if (view is ToolStripMenuItem) ((ToolStripMenuItem)view).Checked = Down;
        }
    }

    public class BarCheckItem : BarItem
    {
        private bool isChecked;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                UpdateViews();
                if (CheckedChanged != null) CheckedChanged(this, new ItemClickEventArgs(this, null));
            }
        }

        public event ItemClickEventHandler CheckedChanged;

        internal override void OnClick(BarItemLink link)
        {
            if (!Enabled) return;
            Checked = !Checked;
            base.OnClick(link);
        }

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            if (view is ToolStripButton) ((ToolStripButton)view).Checked = isChecked;
            else if (view is ToolStripMenuItem) ((ToolStripMenuItem)view).Checked = isChecked;
        }
    }

    public class BarStaticItem : BarItem
    {
        internal override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            var view = new ToolStripLabel();
            view.Click += (s, e) => OnClick(link);
            return view;
        }
    }

    public class BarHeaderItem : BarItem
    {
        internal override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            return new ToolStripLabel { Font = new Font(Control.DefaultFont, FontStyle.Bold), ForeColor = SystemColors.GrayText };
        }
    }

    /// <summary>An item that shows an editor; the editor is chosen by the repository item set in Edit.</summary>
    public class BarEditItem : BarItem
    {
        private object editValue;
        private RepositoryItem edit;

        public RepositoryItem Edit { get { return edit; } set { edit = value; UpdateViews(); } }
        public int EditWidth { get; set; }
        public int EditHeight { get; set; }
        public object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                UpdateViews();
                if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler EditValueChanged;

        /// <summary>Hosts the editor the repository item builds; its EditValue follows the item's both ways.</summary>
        internal override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            BaseEdit editor = (edit ?? new RepositoryItemTextEdit()).CreateEditor();
            editor.InplaceType = InplaceType.Bars;
            editor.EditValueChanged += (s, e) => { if (s == editor && !syncing) EditValue = editor.EditValue; };
            editor.Click += (s, e) => OnClick(link);
            return new ToolStripControlHost(editor) { AutoSize = false };
        }

        private bool syncing;

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            view.ToolTipText = string.IsNullOrEmpty(Hint) ? Caption : Hint;
            var host = (ToolStripControlHost)view;
            int w = EditWidth > 0 ? EditWidth : Width > 0 ? Width : 100;
            int h = EditHeight > 0 ? EditHeight : host.Control.PreferredSize.Height;
            view.Size = new Size(w, h);
            var editor = (BaseEdit)host.Control;
            syncing = true;
            try { if (!Equals(editor.EditValue, editValue)) editor.EditValue = editValue; }
            finally { syncing = false; }
        }
    }

    /// <summary>An item holding links of other items; shown inline (a row of buttons).</summary>
    public class BarLinkContainerItem : BarItem
    {
        private BarItemLinkCollection itemLinks;
        private LinksInfo linksPersistInfo;

        public BarLinkContainerItem() { }

        public virtual BarItemLinkCollection ItemLinks
        {
            get
            {
                if (itemLinks == null)
                {
                    itemLinks = new BarItemLinkCollection { GetManager = () => Manager };
                    itemLinks.Changed += (s, e) => RefillViews();
                }
                return itemLinks;
            }
        }
        public LinksInfo LinksPersistInfo { get { return linksPersistInfo ?? (linksPersistInfo = new LinksInfo(ItemLinks)); } }
        public string MenuCaption { get; set; }
        public bool ShowMenuCaption { get; set; }

        internal override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, AutoSize = true, BackColor = Color.Transparent };
            return new ToolStripControlHost(strip) { AutoSize = true };
        }

        internal override void UpdateView(ToolStripItem view)
        {
            var host = view as ToolStripControlHost;
            if (host != null) BarStrips.Fill(((ToolStrip)host.Control).Items, ItemLinks, false);
            var drop = view as ToolStripDropDownItem;
            if (drop != null) BarStrips.Fill(drop.DropDownItems, ItemLinks, true, ShowMenuCaption ? MenuCaption : null);
            base.UpdateView(view);
            if (host != null) host.Size = host.Control.PreferredSize;
        }

        internal void RefillViews() { UpdateViews(); }
    }

    /// <summary>A sub-menu: a drop-down of its links.</summary>
    public class BarSubItem : BarLinkContainerItem
    {
        /// <summary>
        /// ItemClickFireMode and MenuDrawMode only store their values in this stub: they change
        /// neither when ItemClick is raised nor how the drop-down is drawn, unlike DevExpress,
        /// which applies both.
        /// </summary>
        public BarItemEventFireMode ItemClickFireMode { get; set; }
        public MenuDrawMode MenuDrawMode { get; set; }
        public event EventHandler Popup;

        internal override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            ToolStripDropDownItem view = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            view.DropDownOpening += (s, e) => { if (Popup != null) Popup(this, EventArgs.Empty); };
            view.Click += (s, e) => OnClick(link);
            return view;
        }
    }

    public class BarButtonGroup : BarLinkContainerItem { }

    /// <summary>A drop-down listing Strings; choosing one raises ListItemClick with its index.</summary>
    public class BarListItem : BarLinkContainerItem
    {
        private readonly BarListStrings strings;
        private BarItemLinkCollection links;
        private int itemIndex = -1;

        public BarListItem() { strings = new BarListStrings(this); }

        public BarListStrings Strings { get { return strings; } }
        public bool ShowChecks { get; set; }
        public int ItemIndex { get { return itemIndex; } }
        public event ListItemClickEventHandler ListItemClick;

        /// <summary>One link per string, in order; clicking the i-th raises ListItemClick(i).</summary>
        public override BarItemLinkCollection ItemLinks
        {
            get
            {
                if (links == null)
                {
                    links = new BarItemLinkCollection { GetManager = () => Manager };
                    for (int i = 0; i < strings.Count; i++)
                    {
                        int index = i;
                        var item = new BarCheckItem { Caption = strings[i] };
                        item.BeginUpdate();
                        item.Checked = ShowChecks && index == itemIndex;
                        item.EndUpdate();
                        item.ItemClick += (s, e) => OnListItemClick(index);
                        links.Add(item);
                    }
                }
                return links;
            }
        }

        private void OnListItemClick(int index)
        {
            itemIndex = index;
            if (ShowChecks) StringsChanged();
            if (ListItemClick != null) ListItemClick(this, new ListItemClickEventArgs(index));
        }

        internal void StringsChanged() { links = null; UpdateViews(); }

        internal override ToolStripItem CreateViewCore(BarItemLink link, bool inMenu)
        {
            ToolStripDropDownItem view = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            view.Click += (s, e) => OnClick(link);
            return view;
        }

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            if (string.IsNullOrEmpty(Caption) && view is ToolStripDropDownItem && view.Image == null) view.Text = MenuCaption;
        }
    }

    public class BarListStrings : IEnumerable
    {
        private readonly BarListItem owner;
        private readonly List<string> list = new List<string>();
        internal BarListStrings(BarListItem owner) { this.owner = owner; }
        public int Count { get { return list.Count; } }
        public string this[int index] { get { return list[index]; } }
        public int Add(object value) { list.Add(Convert.ToString(value)); owner.StringsChanged(); return list.Count - 1; }
        public void AddRange(object[] values) { foreach (var v in values) list.Add(Convert.ToString(v)); owner.StringsChanged(); }
        public void Clear() { list.Clear(); owner.StringsChanged(); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    /// <summary>A drop-down of the manager's bars; choosing one shows or hides it.</summary>
    public class BarToolbarsListItem : BarSubItem
    {
        public override BarItemLinkCollection ItemLinks
        {
            get
            {
                var links = new BarItemLinkCollection();
                if (Manager != null)
                    foreach (Bar bar in Manager.Bars)
                    {
                        var b = bar;
                        var item = new BarCheckItem { Caption = bar.Text };
                        item.BeginUpdate();
                        item.Checked = bar.Visible;
                        item.EndUpdate();
                        item.CheckedChanged += (s, e) => b.Visible = item.Checked;
                        links.Add(item);
                    }
                return links;
            }
        }
    }

    public class RibbonGalleryBarItem : BarButtonItem { }

    /// <summary>Fills ToolStrip item collections from links.</summary>
    internal static class BarStrips
    {
        internal static void Fill(ToolStripItemCollection target, BarItemLinkCollection links, bool inMenu, string header = null)
        {
            var old = new List<ToolStripItem>();
            foreach (ToolStripItem i in target) old.Add(i);
            target.Clear();
            foreach (var i in old) i.Dispose();
            if (!string.IsNullOrEmpty(header))
                target.Add(new ToolStripLabel(header) { Font = new Font(Control.DefaultFont, FontStyle.Bold), ForeColor = SystemColors.GrayText });
            foreach (BarItemLink link in links)
            {
                if (link.Item.IsDisposed) continue;
                if (link.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                target.Add(link.Item.CreateView(link, inMenu));
            }
        }
    }
}
