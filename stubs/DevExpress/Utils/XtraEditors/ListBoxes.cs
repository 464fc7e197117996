// Stand-in for the DevExpress library (DevExpress.XtraEditors list boxes), written from the callers'
// usage in 004/005: ListBoxControl over an owner-drawn ListBox whose DrawItem hands the item, its
// bounds, appearance and graphics to the handler (the list keeps the height it is given, in a 1 px border,
// as its callers size it: the ListBox's IntegralHeight cut it to whole rows); CheckedListBoxControl over CheckedListBox.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;

namespace DevExpress.XtraEditors
{
    public class ListBoxDrawItemEventArgs : EventArgs
    {
        public ListBoxDrawItemEventArgs(GraphicsCache cache, AppearanceObject appearance, Rectangle bounds, object item, int index, DrawItemState state)
        {
            Cache = cache;
            Appearance = appearance;
            Bounds = bounds;
            Item = item;
            Index = index;
            State = state;
        }
        public GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public AppearanceObject Appearance { get; private set; }
        public Rectangle Bounds { get; private set; }
        public object Item { get; private set; }
        public int Index { get; private set; }
        public DrawItemState State { get; private set; }
        /// <summary>Set by a handler that drew the item itself.</summary>
        public bool Handled { get; set; }
    }

    public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

    /// <summary>
    /// A list box. Items are drawn by DrawItem handlers (or as text when none handles them). Its
    /// second child is a VScrollBar whose Scroll tells when the list scrolled to another top item.
    /// </summary>
    public class ListBoxControl : ListBox
    {
        private readonly VScrollBar scrollBar = new VScrollBar { Visible = false };
        private readonly AppearanceObject appearance = new AppearanceObject();
        private int lastTopIndex;

        public ListBoxControl()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(new HScrollBar { Visible = false });
            Controls.Add(scrollBar);
        }

        public AppearanceObject Appearance { get { return appearance; } }

        /// <summary>Raised for each item to draw; a handler that draws it sets Handled.</summary>
        public new event ListBoxDrawItemEventHandler DrawItem;

        /// <summary>The item at an index.</summary>
        public object GetItem(int index) { return index >= 0 && index < Items.Count ? Items[index] : null; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            CheckScrolled();
            if (e.Index < 0 || e.Index >= Items.Count) return;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            var itemAppearance = new AppearanceObject();
            itemAppearance.Assign(appearance);
            itemAppearance.BackColor = selected ? SystemColors.Highlight : appearance.Options.UseBackColor ? appearance.BackColor : BackColor;
            itemAppearance.ForeColor = selected ? SystemColors.HighlightText : appearance.Options.UseForeColor ? appearance.ForeColor : ForeColor;
            if (!appearance.Options.UseFont) itemAppearance.Font = Font;
            using (var cache = new GraphicsCache(e.Graphics))
            {
                var args = new ListBoxDrawItemEventArgs(cache, itemAppearance, e.Bounds, Items[e.Index], e.Index, e.State);
                if (DrawItem != null) DrawItem(this, args);
                if (args.Handled) return;
                cache.FillRectangle(itemAppearance.BackColor, e.Bounds);
                cache.DrawString(GetItemText(Items[e.Index]), itemAppearance.Font, cache.GetSolidBrush(itemAppearance.ForeColor), e.Bounds, itemAppearance.GetStringFormat());
            }
        }

        /// <summary>Tells Scroll handlers of the child scroll bar when the top item changed.</summary>
        private void CheckScrolled()
        {
            int top = TopIndex;
            if (top == lastTopIndex) return;
            var type = top > lastTopIndex ? ScrollEventType.SmallIncrement : ScrollEventType.SmallDecrement;
            var e = new ScrollEventArgs(type, lastTopIndex, top, ScrollOrientation.VerticalScroll);
            lastTopIndex = top;
            scrollBar.RaiseScroll(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            CheckScrolled();
        }
    }

    /// <summary>A list of check boxes.</summary>
    public class CheckedListBoxControl : CheckedListBox
    {
        public CheckedListBoxControl() { CheckOnClick = true; }
        public object GetItem(int index) { return index >= 0 && index < Items.Count ? Items[index] : null; }
    }
}
