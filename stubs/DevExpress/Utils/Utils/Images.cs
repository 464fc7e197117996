// Stand-in for the DevExpress library (DevExpress.Utils image collection, shortcuts, tool tips),
// written from the callers' usage in 004/005.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>A list of images of one size.</summary>
    public class ImageCollection : Component
    {
        private readonly List<Image> images = new List<Image>();
        private Size imageSize = new Size(16, 16);

        public ImageCollection() { }
        public ImageCollection(IContainer container) { if (container != null) container.Add(this); }

        public List<Image> Images { get { return images; } }
        public Size ImageSize { get { return imageSize; } set { imageSize = value; } }
        /// <summary>
        /// Setting ImageStream only stores the streamer and adds nothing to Images, unlike
        /// DevExpress, where assigning it loads the streamed images into the collection.
        /// </summary>
        public ImageCollectionStreamer ImageStream { get; set; }

        public void AddImage(Image image) { images.Add(image); }
        public void Clear() { images.Clear(); }
    }

    /// <summary>The serialised image list designer code reads from resources (null when there are none).</summary>
    [Serializable]
    public class ImageCollectionStreamer
    {
        public ImageCollectionStreamer() { }
        public ImageCollectionStreamer(ImageCollection collection) { Collection = collection; }
        public ImageCollection Collection { get; private set; }
    }

    /// <summary>A keyboard shortcut.</summary>
    public class KeyShortcut
    {
        public static readonly KeyShortcut Empty = new KeyShortcut(Keys.None);
        public KeyShortcut(Keys key) { Key = key; }
        public Keys Key { get; private set; }
        public bool IsExist { get { return Key != Keys.None; } }
        /// <summary>
        /// The text comes from the Keys enum names, so Control plus S reads as "S, Control" here,
        /// while DevExpress writes such a shortcut as "Ctrl+S".
        /// </summary>
        public override string ToString() { return IsExist ? Key.ToString() : string.Empty; }
    }

    public class BaseToolTipItem
    {
    }

    /// <summary>One text entry of a super tool tip.</summary>
    public class ToolTipItem : BaseToolTipItem
    {
        public string Text { get; set; }
        public Image Image { get; set; }
    }

    public class ToolTipTitleItem : ToolTipItem
    {
    }

    public class ToolTipItemCollection : List<BaseToolTipItem>
    {
    }

    /// <summary>A tool tip of several items; its text is the items' text, one per line.</summary>
    public class SuperToolTip
    {
        private readonly ToolTipItemCollection items = new ToolTipItemCollection();
        public ToolTipItemCollection Items { get { return items; } }
        public bool IsEmpty { get { return items.Count == 0; } }

        public override string ToString()
        {
            var lines = new List<string>();
            foreach (BaseToolTipItem item in items)
            {
                var text = item as ToolTipItem;
                if (text != null && !string.IsNullOrEmpty(text.Text)) lines.Add(text.Text);
            }
            return string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>Shows hints at a screen point in a small borderless window.</summary>
    public class ToolTipController : Component
    {
        private HintForm form;

        public ToolTipController() { }
        public ToolTipController(IContainer container) { if (container != null) container.Add(this); }

        public void ShowHint(string toolTip, string title, Point location)
        {
            if (form == null || form.IsDisposed) form = new HintForm();
            form.SetText(title, toolTip);
            form.Location = new Point(location.X + 12, location.Y + 12);
            if (!form.Visible) form.Show();
        }

        public void ShowHint(string toolTip, Point location) { ShowHint(toolTip, null, location); }

        public void HideHint()
        {
            if (form != null && !form.IsDisposed) form.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && form != null) { form.Dispose(); form = null; }
            base.Dispose(disposing);
        }

        private sealed class HintForm : Form
        {
            private readonly Label label = new Label();
            public HintForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                BackColor = SystemColors.Info;
                label.AutoSize = true;
                label.Padding = new Padding(4);
                label.ForeColor = SystemColors.InfoText;
                Controls.Add(label);
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }
            protected override bool ShowWithoutActivation { get { return true; } }
            public void SetText(string title, string text)
            {
                label.Text = string.IsNullOrEmpty(title) ? text : title + Environment.NewLine + text;
            }
        }
    }
}
