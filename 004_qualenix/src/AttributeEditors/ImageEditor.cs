/*
 * Image-name editor for the property grid, with a drop-down chooser and a painted thumbnail. The
 * drop-down lists every Bitmap resource found on Properties.Resources, plus a final "Из файла..."
 * entry that opens a file dialog. A value is either a resource name, resolved through the Images
 * index cache and added to it on first use, or a "file:" prefix followed by a path. When the
 * edited object is a Method, the picture is passed through Images.GetImage with the method's
 * _Icons before it is drawn. The nested List_Box owner-draws each row and records the user's
 * choice in NewValue, which EditValue returns once the drop-down closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using qualenix;
using System.Reflection;

namespace qualenix.AttributeEditors
{
    public class ImageEditor : UITypeEditor
    {
        public override bool IsDropDownResizable
        {
            get { return false; }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        /// <summary>
        /// A null or empty value is handed to the base painter.
        /// </summary>
        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value == null)
            {
                base.PaintValue(e);
                return;
            }

            string s = e.Value.ToString();
            if (s.Length == 0)
            {
                base.PaintValue(e);
                return;
            }
            if (s.StartsWith("file:"))
            {
                // Drops the five characters of "file:" to get the path to load.
                string ss = s.Substring(5);
                if (System.IO.File.Exists(ss))
                {
                    Method m = e.Context.Instance as Method;
                    Image img;
                    // The bitmap is loaded from disk on every paint.
                    Image loaded = Image.FromFile(ss);
                    if (m == null)
                    {
                        img = loaded;
                    }
                    else
                    {
                        img = loaded;
                        img = Images.GetImage((Bitmap)img, m._Icons);
                    }
                    e.Graphics.DrawImage(img, e.Bounds);
                    // GetImage may return a new bitmap or the one it was given. Disposing img only
                    // when it differs from loaded releases each bitmap exactly once.
                    if (img != loaded) img.Dispose();
                    loaded.Dispose();
                    return;
                }
                base.PaintValue(e);
                return;
            }
            else
            {
                // Tries the cached index first. On a miss, it looks up a resource of the same
                // name, and if that resource is a Bitmap it registers it to get an index. If the
                // name matches neither, nothing is drawn.
                int ind = Images.getIndex(s);
                if (ind < 0)
                {
                    object obj = qualenix.Properties.Resources.ResourceManager.GetObject(s);
                    if (obj is Bitmap)
                    {
                        ind = Images.GetImageIndex(s, (Bitmap)obj);
                    }
                }
                if (ind >= 0)
                {
                    // Bitmaps taken from the shared ImageList are not disposed here.
                    Method m = e.Context.Instance as Method;
                    Image img;
                    if (m == null)
                    {
                        img = Images.ImageList.Images[ind];
                    }
                    else
                    {
                        img = Images.ImageList.Images[ind];
                        img = Images.GetImage((Bitmap)img, m._Icons);
                    }
                    e.Graphics.DrawImage(img, e.Bounds);
                }
            }            
        }

        /// <summary>
        /// value.ToString() requires a non-null value.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService svc =
                    (IWindowsFormsEditorService)
                        provider.GetService(typeof(IWindowsFormsEditorService));
            if (svc != null)
            {
                ImageEditor.List_Box listBox = new ImageEditor.List_Box(svc);
                // Resource properties compile to non-public static getters named get_X. Stripping
                // the prefix yields the name that PaintValue later passes to
                // ResourceManager.GetObject.
                MethodInfo[] methodInfos = typeof(Properties.Resources).GetMethods(BindingFlags.NonPublic | BindingFlags.Static);
                foreach (MethodInfo info in methodInfos)
                {
                    if (info.ReturnType.ToString() == "System.Drawing.Bitmap")
                    {
                        listBox.Items.Add(info.Name.Replace("get_", string.Empty));
                    }
                }
                // Added last, so OnDrawItem draws it as the bottom row with a separator line above
                // it.
                listBox.Items.Add("Из файла...");

                // Preset so that closing the drop-down without a click returns the old value.
                listBox.NewValue = value.ToString();
                svc.DropDownControl(listBox);
                return listBox.NewValue;
            }
            return value;
        }
        class List_Box : ListBox
        {
            private const string OPEN_FILE_DIALOG_FILTER = "Image файлы(*.BMP;*.JPG;*.GIF)|*.BMP;*.JPG;*.GIF|Все файлы (*.*)|*.*";
            private readonly IWindowsFormsEditorService service;

            [DefaultValue("")]
            public string NewValue { get; set; }

            public List_Box(IWindowsFormsEditorService srv)
            {
                service = srv;
                BorderStyle = BorderStyle.None;
                ItemHeight = 18;
                // Owner-drawn rows of fixed 18-pixel height leave room for the 16x16 icon drawn at
                // each row's top.
                DrawMode = DrawMode.OwnerDrawFixed;
                this.Cursor = Cursors.Hand;
            }

            protected override void OnDrawItem(DrawItemEventArgs e)
            {
                string s = Items[e.Index].ToString();
                e.DrawBackground();
                int top = e.Bounds.Top;

                if (s == "Из файла...")
                {
                    // e.BackColor differs from the list's own BackColor when the row is
                    // highlighted, and white text is then used against the highlight.
                    Brush brush = (e.BackColor != BackColor) ? Brushes.White : Brushes.DarkBlue;
                    e.Graphics.DrawString(s, Font, brush, 15, top + 2);
                    Pen p = new Pen(Color.Black);
                    e.Graphics.DrawLine(p, 0, top, e.Bounds.Width, top);
                }
                else
                {
                    // A name without a cached index gets a bitmap from Images.getImage(15, Empty)
                    // registered under it, so later rows reuse that index.
                    int ind = Images.getIndex(s);
                    if (ind < 0)
                    {
                        Bitmap bm = Images.getImage(15, new Icons[] { Icons.Empty });
                        if (bm != null) ind = Images.GetImageIndex(s, bm);
                    }
                    if (ind >= 0)
                    {
                        e.Graphics.DrawImage(Images.ImageList.Images[ind], 3, top, 16, 16);
                    }

                    // The icon sits at x=3 and the text at x=25, to the right of the 16-pixel
                    // icon.
                    Brush brush = (e.BackColor != BackColor) ? Brushes.White : Brushes.Black;
                    e.Graphics.DrawString(s, Font, brush, 25, top);
                }
                e.DrawFocusRectangle();
            }

            protected override void OnClick(EventArgs e)
            {
                if (SelectedItem.ToString() == "Из файла...")
                {
                    // Cancelling the dialog leaves NewValue as it was, so the previous value is
                    // kept.
                    OpenFileDialog dlg = new OpenFileDialog(){Filter = OPEN_FILE_DIALOG_FILTER, CheckFileExists = true} ;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Stores the chosen path behind a file prefix, which tells this value
                        // apart from a resource name.
                        NewValue = "file: " + dlg.FileName;
                    }
                    dlg.Dispose();
                }
                else
                {
                    NewValue = SelectedItem.ToString();
                }
                // Closing the drop-down releases svc.DropDownControl in EditValue, which then
                // returns NewValue.
                service.CloseDropDown();
            }
        }
    }
}
