// Stand-in for the DevExpress library (DevExpress.Utils.Menu), written from the callers' usage in
// 004/005: menu items that a popup menu shows as a context menu strip.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils.Menu
{
    /// <summary>A menu command: caption, image, tag and a Click event.</summary>
    public class DXMenuItem : IDisposable
    {
        public DXMenuItem() : this(string.Empty) { }
        public DXMenuItem(string caption) { Caption = caption; Enabled = true; Visible = true; }
        public DXMenuItem(string caption, EventHandler click) : this(caption) { if (click != null) Click += click; }
        public DXMenuItem(string caption, EventHandler click, Image image) : this(caption, click) { Image = image; }

        public string Caption { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool BeginGroup { get; set; }
        public event EventHandler Click;

        /// <summary>Raises Click as a user's choice of the item does.</summary>
        public void PerformClick()
        {
            if (Enabled && Click != null) Click(this, EventArgs.Empty);
        }

        /// <summary>The strip item that stands for this one in a shown menu.</summary>
        public virtual ToolStripItem CreateToolStripItem()
        {
            var item = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible, Tag = this };
            item.Click += delegate { PerformClick(); };
            return item;
        }

        public void Dispose() { Click = null; Tag = null; }
    }

    public class DXMenuItemCollection : List<DXMenuItem>
    {
    }

    /// <summary>An item that opens a sub-menu.</summary>
    public class DXSubMenuItem : DXMenuItem
    {
        private readonly DXMenuItemCollection items = new DXMenuItemCollection();
        public DXSubMenuItem() { }
        public DXSubMenuItem(string caption) : base(caption) { }
        public DXMenuItemCollection Items { get { return items; } }

        public override ToolStripItem CreateToolStripItem()
        {
            var item = (ToolStripMenuItem)base.CreateToolStripItem();
            foreach (DXMenuItem child in items)
            {
                if (child.BeginGroup && item.DropDownItems.Count > 0) item.DropDownItems.Add(new ToolStripSeparator());
                item.DropDownItems.Add(child.CreateToolStripItem());
            }
            return item;
        }
    }

    /// <summary>A popup menu of items, shown as a context menu strip.</summary>
    public class DXPopupMenu : DXSubMenuItem
    {
        public DXPopupMenu() { }
        public DXPopupMenu(string caption) : base(caption) { }

        public ContextMenuStrip CreateContextMenuStrip()
        {
            var strip = new ContextMenuStrip();
            foreach (DXMenuItem child in Items)
            {
                if (child.BeginGroup && strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                strip.Items.Add(child.CreateToolStripItem());
            }
            return strip;
        }

        /// <summary>Shows the menu at a point of a control; it is disposed once closed.</summary>
        public void ShowPopup(Control control, Point position)
        {
            if (Items.Count == 0) return;
            ContextMenuStrip strip = CreateContextMenuStrip();
            strip.Closed += delegate { strip.BeginInvoke((MethodInvoker)strip.Dispose); };
            strip.Show(control, position);
        }
    }
}
