// Stand-in for the DevExpress layout control (DevExpress.XtraLayout), written from the way 004's ObjectControl
// and CreateFieldControl use it: a Panel that lays its items out in rows (items with the same Location.Y
// share a row), each control with its caption at its left or top, groups nested with a caption and border.
// The layout is saved to and restored from XML (names, captions, places, sizes, parents); items a restored
// layout does not name go to HiddenItems, which the customization form lists. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }

    /// <summary>Space around an item: left, right, top, bottom.</summary>
    public struct Padding
    {
        public Padding(int all) : this(all, all, all, all) { }
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        /// <summary>The common value, or -1 when the sides differ.</summary>
        public int All
        {
            get { return Left == Right && Left == Top && Left == Bottom ? Left : -1; }
            set { Left = Right = Top = Bottom = value; }
        }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", Left, Right, Top, Bottom); }
    }

    /// <summary>The items of a group, in order.</summary>
    public class LayoutGroupItemCollection : IEnumerable
    {
        private readonly LayoutControlGroup group;
        internal readonly List<BaseLayoutItem> List = new List<BaseLayoutItem>();
        internal LayoutGroupItemCollection(LayoutControlGroup group) { this.group = group; }
        public int Count { get { return List.Count; } }
        public BaseLayoutItem this[int index] { get { return List[index]; } }
        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) group.AddItem(i); }
        public int IndexOf(BaseLayoutItem item) { return List.IndexOf(item); }
        public IEnumerator GetEnumerator() { return List.ToArray().GetEnumerator(); }
    }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }
    public enum TextAlignMode { AlignInLayoutControl, AlignInGroups, AlignInGroupsRecursive, AutoSize, CustomSize }
    public enum TextAlignModeGroup { UseParentOptions, AlignLocal, AlignWithChildren, AutoSize, CustomSize }
    public enum TextAlignModeItem { UseParentOptions, AutoSize, CustomSize }

    public class OptionsToolTip
    {
        public string ToolTip { get; set; }
        public string ToolTipTitle { get; set; }
    }

    /// <summary>Anything placed in a layout: a control with its caption, a group, an empty space.</summary>
    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        private string text = string.Empty;
        private Size size;
        private LayoutVisibility visibility;
        private bool textVisible = true;
        private Locations textLocation;

        protected BaseLayoutItem()
        {
            AppearanceItemCaption = new AppearanceObject();
            AppearanceItemCaption.Changed += (s, e) => Relayout();
            Padding = new Utils.Padding(5);
            Spacing = new Utils.Padding(0);
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public string CustomizationFormText { get; set; }
        public AppearanceObject AppearanceItemCaption { get; private set; }
        public Utils.Padding Padding { get; set; }
        public Utils.Padding Spacing { get; set; }
        public Point Location { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        public bool FillControlToClientArea { get; set; } = true;
        public LayoutControlGroup Parent { get; internal set; }
        internal LayoutControl Owner { get; set; }

        public event EventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                if (text == (value ?? string.Empty)) return;
                text = value ?? string.Empty;
                if (TextChanged != null) TextChanged(this, EventArgs.Empty);
                Relayout();
            }
        }
        public Size Size { get { return size; } set { size = value; Relayout(); } }
        public bool TextVisible { get { return textVisible; } set { textVisible = value; Relayout(); } }
        public Locations TextLocation { get { return textLocation; } set { textLocation = value; Relayout(); } }
        public LayoutVisibility Visibility { get { return visibility; } set { visibility = value; Relayout(); } }

        /// <summary>Shown: not set to Never, inside a group that is shown.</summary>
        public bool Visible
        {
            get
            {
                if (visibility == LayoutVisibility.Never) return false;
                if (Owner != null && Owner.Root == this) return true;
                return Parent != null && Parent.Visible;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        internal void Relayout() { if (Owner != null) Owner.DoLayout(); }

        internal virtual void Attach(LayoutControl owner) { Owner = owner; }
        internal virtual void Detach() { Owner = null; }
        internal virtual void Hide() { }
        internal abstract int PreferredHeight(int width);
        internal abstract void Arrange(Rectangle bounds, int captionWidth);
    }

    /// <summary>A control with its caption.</summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        private Control control;
        private Label caption;
        private Size textSize;
        private int designHeight;

        public LayoutControlItem() { OptionsToolTip = new OptionsToolTip(); TextToControlDistance = 5; Padding = new Utils.Padding(2); }

        public OptionsToolTip OptionsToolTip { get; private set; }
        public bool TrimClientAreaToControl { get; set; } = true;
        public TextAlignModeItem TextAlignMode { get; set; }
        public int TextToControlDistance { get; set; }

        public Control Control
        {
            get { return control; }
            set
            {
                if (control != null && Owner != null && control.Parent == Owner) Owner.Controls.Remove(control);
                control = value;
                if (control != null) designHeight = control.Height;
                if (Owner != null) Attach(Owner);
                Relayout();
            }
        }

        /// <summary>The caption's size: as set, else as measured.</summary>
        public Size TextSize
        {
            get { return textSize.Width > 0 ? textSize : MeasureText(); }
            set { textSize = value; Relayout(); }
        }

        internal bool HasCustomTextSize { get { return textSize.Width > 0; } }

        internal Size MeasureText()
        {
            Font font = AppearanceItemCaption.Font ?? Control.DefaultFont;
            return TextRenderer.MeasureText(string.IsNullOrEmpty(Text) ? " " : Text, font);
        }

        internal bool CaptionLeft { get { return TextLocation != Locations.Top && TextLocation != Locations.Bottom; } }

        internal override void Attach(LayoutControl owner)
        {
            base.Attach(owner);
            if (control != null && control.Parent != owner) owner.Controls.Add(control);
            if (caption == null)
            {
                caption = new Label { AutoSize = false, AutoEllipsis = true, BackColor = Color.Transparent };
                owner.Controls.Add(caption);
            }
        }

        internal override void Detach()
        {
            if (Owner != null && control != null && control.Parent == Owner) Owner.Controls.Remove(control);
            if (caption != null) { caption.Dispose(); caption = null; }
            base.Detach();
        }

        internal override void Hide()
        {
            if (control != null) control.Visible = false;
            if (caption != null) caption.Visible = false;
        }

        internal override int PreferredHeight(int width)
        {
            int h = Size.Height > 0 ? Size.Height : (designHeight > 0 ? designHeight : 20);
            if (SizeConstraintsType == SizeConstraintsType.Custom)
            {
                if (MinSize.Height > 0) h = Math.Max(h, MinSize.Height);
                if (MaxSize.Height > 0) h = Math.Min(h, MaxSize.Height);
                if (TextVisible && CaptionLeft && HasCustomTextSize) h = Math.Max(h, textSize.Height + Padding.Top + Padding.Bottom);
            }
            if (TextVisible && !CaptionLeft) h += MeasureText().Height;
            return h;
        }

        internal override void Arrange(Rectangle r, int captionWidth)
        {
            r = new Rectangle(r.X + Padding.Left, r.Y + Padding.Top, Math.Max(0, r.Width - Padding.Left - Padding.Right),
                Math.Max(0, r.Height - Padding.Top - Padding.Bottom));
            if (caption != null)
            {
                caption.Visible = TextVisible;
                caption.Text = Text;
                caption.Font = AppearanceItemCaption.Font ?? Control.DefaultFont;
                if (AppearanceItemCaption.ForeColor != Color.Empty) caption.ForeColor = AppearanceItemCaption.ForeColor;
                caption.TextAlign = AppearanceItemCaption.TextOptions.VAlignment == VertAlignment.Top ? ContentAlignment.TopLeft : ContentAlignment.MiddleLeft;
                if (Owner != null) Owner.ToolTip.SetToolTip(caption, OptionsToolTip.ToolTip);
                if (TextVisible)
                {
                    if (CaptionLeft)
                    {
                        int w = Math.Min(captionWidth, r.Width / 2);
                        caption.Bounds = new Rectangle(r.X, r.Y, w, r.Height);
                        r = new Rectangle(r.X + w + TextToControlDistance, r.Y, Math.Max(0, r.Width - w - TextToControlDistance), r.Height);
                    }
                    else
                    {
                        int h = MeasureText().Height;
                        caption.Bounds = new Rectangle(r.X, r.Y, r.Width, h);
                        r = new Rectangle(r.X, r.Y + h + 1, r.Width, Math.Max(0, r.Height - h - 1));
                    }
                }
            }
            if (control != null)
            {
                control.Visible = true;
                control.Bounds = r;
            }
        }
    }

    /// <summary>Blank space in a layout.</summary>
    public class EmptySpaceItem : BaseLayoutItem
    {
        public EmptySpaceItem() { }
        public EmptySpaceItem(LayoutControlGroup parent) { if (parent != null) parent.AddItem(this); }
        internal override int PreferredHeight(int width) { return Size.Height > 0 ? Size.Height : 10; }
        internal override void Arrange(Rectangle bounds, int captionWidth) { }
    }

    public class OptionsItemTextGroup
    {
        public TextAlignModeGroup TextAlignMode { get; set; }
        public int TextToControlDistance { get; set; } = 5;
    }

    /// <summary>Items in rows, under a caption and inside a border when GroupBordersVisible.</summary>
    public class LayoutControlGroup : BaseLayoutItem
    {
        private const int CaptionHeight = 20;
        private Label caption;
        private bool bordersVisible = true;

        public LayoutControlGroup()
        {
            Items = new LayoutGroupItemCollection(this);
            AppearanceGroup = new AppearanceObject();
            AppearanceGroup.Changed += (s, e) => Relayout();
            OptionsItemText = new OptionsItemTextGroup();
        }

        public LayoutGroupItemCollection Items { get; private set; }
        public AppearanceObject AppearanceGroup { get; private set; }
        public OptionsItemTextGroup OptionsItemText { get; private set; }
        /// <summary>
        /// ExpandButtonVisible is only stored here, and no expand button is ever drawn. In
        /// DevExpress it shows a button in the group caption that collapses and expands the group.
        /// </summary>
        public bool ExpandButtonVisible { get; set; }
        /// <summary>
        /// CaptionImageIndex, like the control's Images, is never read here, so no caption image
        /// appears. DevExpress draws the indexed image next to the group caption.
        /// </summary>
        public int CaptionImageIndex { get; set; } = -1;
        /// <summary>
        /// EnableIndentsWithoutBorders is never read. When borders are hidden, Inner adds no
        /// padding at all.
        /// </summary>
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get { return bordersVisible; } set { bordersVisible = value; Relayout(); } }
        internal Rectangle Bounds { get; private set; }
        internal bool ShowsBorder { get { return bordersVisible && (Owner == null || Owner.Root != this || TextVisible); } }

        public void BeginUpdate() { if (Owner != null) Owner.BeginUpdate(); }
        public void EndUpdate() { if (Owner != null) Owner.EndUpdate(); }

        /// <summary>Adds an item below the others (a new row), or moves it here.</summary>
        public BaseLayoutItem AddItem(BaseLayoutItem item)
        {
            if (item == null || item == this) return item;
            if (item.Parent != null) item.Parent.Items.List.Remove(item);
            if (item.Location == Point.Empty && Items.Count > 0)
                item.Location = new Point(0, Items.List.Max(i => i.Location.Y) + 1);
            item.Parent = this;
            Items.List.Add(item);
            if (Owner != null && item.Owner != Owner) item.Attach(Owner);
            Relayout();
            return item;
        }

        public void Add(BaseLayoutItem item) { AddItem(item); }

        /// <summary>True when the item is anywhere inside this group.</summary>
        public bool Contains(BaseLayoutItem item)
        {
            foreach (var i in Items.List)
                if (i == item || (i is LayoutControlGroup && ((LayoutControlGroup)i).Contains(item))) return true;
            return false;
        }

        public void Remove(BaseLayoutItem item)
        {
            if (!Items.List.Remove(item)) return;
            item.Parent = null;
            item.Hide();
            Relayout();
        }

        public void Clear()
        {
            foreach (var i in Items.List.ToArray()) { i.Parent = null; i.Detach(); }
            Items.List.Clear();
            Relayout();
        }

        internal override void Attach(LayoutControl owner)
        {
            base.Attach(owner);
            if (caption == null)
            {
                caption = new Label { AutoSize = false, AutoEllipsis = true, BackColor = Color.Transparent };
                owner.Controls.Add(caption);
            }
            foreach (var i in Items.List) i.Attach(owner);
        }

        internal override void Detach()
        {
            foreach (var i in Items.List) i.Detach();
            if (caption != null) { caption.Dispose(); caption = null; }
            base.Detach();
        }

        internal override void Hide()
        {
            if (caption != null) caption.Visible = false;
            foreach (var i in Items.List) i.Hide();
        }

        private List<List<BaseLayoutItem>> Rows()
        {
            var rows = new List<List<BaseLayoutItem>>();
            foreach (var g in Items.List.Where(i => i.Visibility != LayoutVisibility.Never)
                .Select((item, index) => new { item, index })
                .OrderBy(x => x.item.Location.Y).ThenBy(x => x.item.Location.X).ThenBy(x => x.index)
                .GroupBy(x => x.item.Location.Y))
                rows.Add(g.Select(x => x.item).ToList());
            return rows;
        }

        private Rectangle Inner(Rectangle r)
        {
            if (!ShowsBorder) return r;
            int top = TextVisible ? CaptionHeight : Padding.Top;
            return new Rectangle(r.X + Padding.Left, r.Y + top, Math.Max(0, r.Width - Padding.Left - Padding.Right),
                Math.Max(0, r.Height - top - Padding.Bottom));
        }

        internal override int PreferredHeight(int width)
        {
            int h = 0;
            foreach (var row in Rows()) h += row.Max(i => i.PreferredHeight(width / row.Count));
            if (ShowsBorder) h += (TextVisible ? CaptionHeight : Padding.Top) + Padding.Bottom;
            return h;
        }

        /// <summary>Caption width shared by the left captions of this group's items: the widest text (a set
        /// TextSize is a least width, or the exact width under custom size constraints).</summary>
        private int CaptionWidth()
        {
            int w = 0;
            foreach (var c in Items.List.OfType<LayoutControlItem>())
                if (c.TextVisible && c.CaptionLeft && c.Visibility != LayoutVisibility.Never)
                    w = Math.Max(w, c.HasCustomTextSize && c.SizeConstraintsType == SizeConstraintsType.Custom ? c.TextSize.Width
                        : Math.Max(c.MeasureText().Width, c.HasCustomTextSize ? c.TextSize.Width : 0));
            return w;
        }

        internal override void Arrange(Rectangle bounds, int captionWidth)
        {
            Bounds = bounds;
            if (caption != null)
            {
                caption.Visible = ShowsBorder && TextVisible;
                caption.Text = Text;
                caption.Font = AppearanceGroup.Font ?? Control.DefaultFont;
                if (AppearanceGroup.ForeColor != Color.Empty) caption.ForeColor = AppearanceGroup.ForeColor;
                caption.Bounds = new Rectangle(bounds.X + 6, bounds.Y + 2, Math.Max(0, bounds.Width - 12), CaptionHeight - 4);
            }
            Rectangle inner = Inner(bounds);
            // Captions line up only within each group, using this group's own widest caption. The
            // captionWidth argument and every TextAlignMode option are ignored. In DevExpress the
            // default AlignInLayoutControl lines captions up across the whole control, so caption
            // widths can differ between groups here.
            int own = CaptionWidth();
            int y = inner.Y;
            foreach (var row in Rows())
            {
                int fixedWidth = 0, weights = 0;
                foreach (var i in row)
                {
                    if (IsFixed(i)) fixedWidth += i.MaxSize.Width;
                    else weights += Math.Max(1, i.Size.Width);
                }
                int free = Math.Max(0, inner.Width - fixedWidth);
                int height = row.Max(i => i.PreferredHeight(inner.Width / row.Count));
                int x = inner.X;
                for (int n = 0; n < row.Count; n++)
                {
                    var i = row[n];
                    int w = IsFixed(i) ? i.MaxSize.Width : free * Math.Max(1, i.Size.Width) / Math.Max(1, weights);
                    if (n == row.Count - 1) w = inner.Right - x;
                    i.Arrange(new Rectangle(x, y, Math.Max(0, w), height), own);
                    x += w;
                }
                y += height;
            }
            foreach (var i in Items.List) if (i.Visibility == LayoutVisibility.Never) i.Hide();
        }

        private static bool IsFixed(BaseLayoutItem i) { return i.SizeConstraintsType == SizeConstraintsType.Custom && i.MaxSize.Width > 0; }
    }

    /// <summary>Tab pages of groups; only the first page is laid out.</summary>
    public class TabbedControlGroup : BaseLayoutItem
    {
        public TabbedControlGroup() { TabPages = new List<LayoutControlGroup>(); }
        public List<LayoutControlGroup> TabPages { get; private set; }
        internal override void Attach(LayoutControl owner) { base.Attach(owner); foreach (var p in TabPages) p.Attach(owner); }
        internal override void Detach() { foreach (var p in TabPages) p.Detach(); base.Detach(); }
        internal override void Hide() { foreach (var p in TabPages) p.Hide(); }
        internal override int PreferredHeight(int width) { return TabPages.Count == 0 ? 0 : TabPages[0].PreferredHeight(width); }
        /// <summary>
        /// No tab headers are drawn and the selected page cannot change. The first page always
        /// takes the whole bounds and every other page is hidden. DevExpress draws the tab headers
        /// and shows the selected page.
        /// </summary>
        internal override void Arrange(Rectangle bounds, int captionWidth)
        {
            for (int i = 0; i < TabPages.Count; i++)
                if (i == 0) TabPages[i].Arrange(bounds, captionWidth); else TabPages[i].Hide();
        }
    }

    public class HiddenItemsCollection : IEnumerable
    {
        internal readonly List<BaseLayoutItem> List = new List<BaseLayoutItem>();
        public int Count { get { return List.Count; } }
        public BaseLayoutItem this[int index] { get { return List[index]; } }
        public void Clear() { List.Clear(); }
        public int IndexOf(BaseLayoutItem item) { return List.IndexOf(item); }
        public void RemoveAt(int index) { List.RemoveAt(index); }
        public BaseLayoutItem FindByName(string name) { return List.FirstOrDefault(i => i.Name == name); }
        public IEnumerator GetEnumerator() { return List.ToArray().GetEnumerator(); }
    }

    public class ReadOnlyItemCollection : IEnumerable
    {
        private readonly List<BaseLayoutItem> list;
        internal ReadOnlyItemCollection(List<BaseLayoutItem> list) { this.list = list; }
        public int Count { get { return list.Count; } }
        public BaseLayoutItem this[int index] { get { return list[index]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
        public bool ShowLoadButton { get; set; } = true;
        public bool ShowSaveButton { get; set; } = true;
        public bool ShowPropertyGrid { get; set; }
    }

    public class OptionsSerialization
    {
        public bool DiscardOldItems { get; set; }
        public bool RestoreAppearanceItemCaption { get; set; }
        public bool RestoreAppearanceTabPage { get; set; }
    }

    public class OptionsFocus
    {
        public bool AllowFocusGroups { get; set; } = true;
        public bool AllowFocusTabbedGroups { get; set; } = true;
    }

    public class OptionsItemText { public TextAlignMode TextAlignMode { get; set; } }

    public class LayoutFocusHelper
    {
        private readonly LayoutControl owner;
        internal LayoutFocusHelper(LayoutControl owner) { this.owner = owner; }
        /// <summary>Focuses the first shown control, in layout order.</summary>
        public void FocusFirst()
        {
            foreach (var i in owner.AllItems().OfType<LayoutControlItem>())
                if (i.Control != null && i.Visible && i.Control.CanFocus) { i.Control.Focus(); return; }
        }
    }

    /// <summary>Lists the hidden items; double-clicking one puts it back at the end of the root group.</summary>
    public class CustomizationForm : Form
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly LayoutControl owner;

        internal CustomizationForm(LayoutControl owner)
        {
            this.owner = owner;
            Text = "Customization";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            Size = new Size(220, 300);
            Controls.Add(list);
            // Hidden items come back only by double-click, always as a new row at the end of the
            // root group. In the DevExpress customization form, hidden items are dragged to any
            // spot in the layout.
            list.DoubleClick += (s, e) => Restore(list.SelectedItem as ListEntry);
            Fill();
        }

        private class ListEntry
        {
            public BaseLayoutItem Item;
            public override string ToString() { return string.IsNullOrEmpty(Item.CustomizationFormText) ? Item.Text : Item.CustomizationFormText; }
        }

        internal void Fill()
        {
            list.Items.Clear();
            foreach (BaseLayoutItem i in owner.HiddenItems) list.Items.Add(new ListEntry { Item = i });
        }

        private void Restore(ListEntry entry)
        {
            if (entry == null || owner.Root == null) return;
            owner.HiddenItems.List.Remove(entry.Item);
            owner.Root.AddItem(entry.Item);
            Fill();
        }
    }

    [ToolboxItem(false)]
    public class LayoutControl : Panel, ISupportInitialize, ISupportLookAndFeel
    {
        private LayoutControlGroup root;
        private int updating;
        private bool arranging;

        public LayoutControl()
        {
            HiddenItems = new HiddenItemsCollection();
            OptionsCustomizationForm = new OptionsCustomizationForm();
            OptionsSerialization = new OptionsSerialization();
            OptionsFocus = new OptionsFocus();
            OptionsItemText = new OptionsItemText();
            FocusHelper = new LayoutFocusHelper(this);
            LookAndFeel = new UserLookAndFeel(this);
            ToolTip = new ToolTip();
            AutoScroll = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
            Root = new LayoutControlGroup { Name = "Root", GroupBordersVisible = false, TextVisible = false };
        }

        public HiddenItemsCollection HiddenItems { get; private set; }
        public OptionsCustomizationForm OptionsCustomizationForm { get; private set; }
        public OptionsSerialization OptionsSerialization { get; private set; }
        public OptionsFocus OptionsFocus { get; private set; }
        public OptionsItemText OptionsItemText { get; private set; }
        public LayoutFocusHelper FocusHelper { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public CustomizationForm CustomizationForm { get; private set; }
        /// <summary>
        /// AllowCustomization is never read. This stub has no right-click menu, so the
        /// customization form opens only through ShowCustomizationForm. In DevExpress,
        /// right-clicking the control offers a menu to start customizing the layout when this is
        /// true.
        /// </summary>
        public bool AllowCustomization { get; set; } = true;
        public object Images { get; set; }
        internal ToolTip ToolTip { get; private set; }

        public event EventHandler ShowCustomization;
        public event EventHandler HideCustomization;

        public LayoutControlGroup Root
        {
            get { return root; }
            set
            {
                if (root == value) return;
                if (root != null) root.Detach();
                root = value;
                if (root != null) root.Attach(this);
                DoLayout();
            }
        }

        /// <summary>The root, every item inside it, and the hidden items.</summary>
        public ReadOnlyItemCollection Items { get { return new ReadOnlyItemCollection(AllItems().Concat(HiddenItems.List).Distinct().ToList()); } }

        internal IEnumerable<BaseLayoutItem> AllItems()
        {
            if (root == null) yield break;
            var stack = new Stack<BaseLayoutItem>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var i = stack.Pop();
                yield return i;
                var g = i as LayoutControlGroup;
                if (g != null) for (int n = g.Items.Count - 1; n >= 0; n--) stack.Push(g.Items[n]);
            }
        }

        public void BeginUpdate() { updating++; SuspendLayout(); }
        public void EndUpdate() { if (updating > 0) updating--; ResumeLayout(false); DoLayout(); }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        public void ShowCustomizationForm()
        {
            if (CustomizationForm == null)
            {
                CustomizationForm = new CustomizationForm(this);
                CustomizationForm.FormClosed += (s, e) =>
                {
                    CustomizationForm = null;
                    if (HideCustomization != null) HideCustomization(this, EventArgs.Empty);
                };
                var r = OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize;
                if (r.Width > 0) { CustomizationForm.StartPosition = FormStartPosition.Manual; CustomizationForm.Bounds = r; }
            }
            CustomizationForm.Fill();
            CustomizationForm.Show(FindForm());
            if (ShowCustomization != null) ShowCustomization(this, EventArgs.Empty);
        }

        internal void DoLayout()
        {
            if (updating > 0 || arranging || root == null) return;
            arranging = true;
            try
            {
                foreach (var h in HiddenItems.List) if (h.Parent == null) h.Hide();
                Point scroll = AutoScrollPosition;
                int width = ClientSize.Width;
                int height = Math.Max(ClientSize.Height, root.PreferredHeight(width));
                root.Arrange(new Rectangle(scroll.X, scroll.Y, width, height), 0);
                AutoScrollMinSize = new Size(0, root.PreferredHeight(width));
                Invalidate();
            }
            finally { arranging = false; }
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); DoLayout(); }

        /// <summary>The items place their controls (DoLayout), so no control is docked: under Mono the docking reads a
        /// control's overridden Dock (a field control gives its editor's Top) and stacked the fields over their captions.</summary>
        public override System.Windows.Forms.Layout.LayoutEngine LayoutEngine { get { return ItemsPlaceControls.Instance; } }

        private class ItemsPlaceControls : System.Windows.Forms.Layout.LayoutEngine
        {
            internal static readonly ItemsPlaceControls Instance = new ItemsPlaceControls();
            public override bool Layout(object container, LayoutEventArgs e) { return false; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var g in AllItems().OfType<LayoutControlGroup>())
            {
                if (!g.Visible || !g.ShowsBorder) continue;
                Rectangle r = g.Bounds;
                if (r.Width <= 2 || r.Height <= 2) continue;
                if (g.AppearanceGroup.BackColor != Color.Empty && g.AppearanceGroup.BackColor != Color.Transparent)
                    using (var b = new SolidBrush(g.AppearanceGroup.BackColor)) e.Graphics.FillRectangle(b, r);
                Color border = g.AppearanceGroup.BorderColor == Color.Empty ? SystemColors.ControlDark : g.AppearanceGroup.BorderColor;
                // Borders are drawn as a plain one-pixel rectangle in ControlDark or the group's
                // BorderColor. LookAndFeel plays no part here, whereas DevExpress paints group
                // frames and captions in the active skin.
                using (var p = new Pen(border)) e.Graphics.DrawRectangle(p, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
            }
        }

        /// <summary>Writes each item: type, name, parent, caption, caption place, location, size, visibility.</summary>
        public void SaveLayoutToXml(string fileName)
        {
            var doc = new XmlDocument();
            var top = doc.CreateElement("XtraSerializer");
            top.SetAttribute("version", "1.0");
            top.SetAttribute("application", "LayoutControl");
            doc.AppendChild(top);
            var items = Property(doc, top, "Items", null);
            int n = 0;
            // Only type, name, parent, caption, caption place, location, size and visibility are
            // written. DevExpress also saves padding, size constraints, appearance and other item
            // settings, and those are not kept across a save and restore here.
            foreach (var i in AllItems())
            {
                var e = Property(doc, items, "Item" + (++n), null);
                Property(doc, e, "TypeName", i.GetType().Name);
                Property(doc, e, "Name", i.Name);
                Property(doc, e, "ParentName", i.Parent == null ? string.Empty : i.Parent.Name);
                Property(doc, e, "Text", i.Text);
                Property(doc, e, "TextVisible", i.TextVisible.ToString());
                Property(doc, e, "TextLocation", i.TextLocation.ToString());
                Property(doc, e, "Location", string.Format(CultureInfo.InvariantCulture, "{0}, {1}", i.Location.X, i.Location.Y));
                Property(doc, e, "Size", string.Format(CultureInfo.InvariantCulture, "{0}, {1}", i.Size.Width, i.Size.Height));
                Property(doc, e, "Visibility", i.Visibility.ToString());
            }
            doc.Save(fileName);
        }

        private static XmlElement Property(XmlDocument doc, XmlElement parent, string name, string value)
        {
            var e = doc.CreateElement("property");
            e.SetAttribute("name", name);
            if (value != null) e.InnerText = value;
            parent.AppendChild(e);
            return e;
        }

        /// <summary>
        /// Applies a saved layout to the items with the saved names (caption, places, sizes, parent group, order);
        /// items the file does not name are taken out of the layout into HiddenItems.
        /// </summary>
        public void RestoreLayoutFromXml(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            var byName = new Dictionary<string, BaseLayoutItem>();
            foreach (BaseLayoutItem i in Items) if (!string.IsNullOrEmpty(i.Name) && !byName.ContainsKey(i.Name)) byName[i.Name] = i;
            var named = new HashSet<BaseLayoutItem>();
            BeginUpdate();
            try
            {
                foreach (XmlElement e in doc.SelectNodes("/XtraSerializer/property[@name='Items']/property"))
                {
                    BaseLayoutItem item;
                    if (!byName.TryGetValue(Value(e, "Name") ?? string.Empty, out item) || item == root) continue;
                    named.Add(item);
                    string s;
                    if ((s = Value(e, "Text")) != null) item.Text = s;
                    bool b;
                    if (bool.TryParse(Value(e, "TextVisible"), out b)) item.TextVisible = b;
                    Locations loc;
                    if (Enum.TryParse(Value(e, "TextLocation"), out loc)) item.TextLocation = loc;
                    LayoutVisibility vis;
                    if (Enum.TryParse(Value(e, "Visibility"), out vis)) item.Visibility = vis;
                    int[] p = Numbers(Value(e, "Location"));
                    if (p != null) item.Location = new Point(p[0], p[1]);
                    p = Numbers(Value(e, "Size"));
                    if (p != null) item.Size = new Size(p[0], p[1]);
                    BaseLayoutItem parent;
                    var group = byName.TryGetValue(Value(e, "ParentName") ?? string.Empty, out parent) ? parent as LayoutControlGroup : null;
                    // A named item is taken out of HiddenItems and added to its saved parent
                    // group, or to the root when that parent is unknown or is not a group. The
                    // saved Location is put back after AddItem, which may move an item that has an
                    // empty Location to a new bottom row.
                    HiddenItems.List.Remove(item);
                    var target = group ?? root;
                    if (item.Parent != null) item.Parent.Items.List.Remove(item);
                    item.Parent = null;
                    var at = item.Location;
                    target.AddItem(item);
                    item.Location = at;
                }
                // Groups the file does not name stay where they are. Every other unnamed item is
                // removed from its group and added to HiddenItems.
                foreach (var i in AllItems().ToList())
                {
                    if (i == root || named.Contains(i) || i is LayoutControlGroup) continue;
                    i.Parent.Remove(i);
                    if (!HiddenItems.List.Contains(i)) HiddenItems.List.Add(i);
                }
            }
            finally { EndUpdate(); }
        }

        private static string Value(XmlElement item, string name)
        {
            var e = item.SelectSingleNode("property[@name='" + name + "']");
            return e == null ? null : e.InnerText;
        }

        private static int[] Numbers(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            var parts = s.Split(',');
            int a, b;
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out a)
                || !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out b)) return null;
            return new[] { a, b };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ToolTip.Dispose();
                if (CustomizationForm != null) CustomizationForm.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
