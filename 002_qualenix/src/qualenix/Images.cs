using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using qualenix.Attributes;

namespace qualenix
{
    /// <summary>
    /// Общий список иконок программы (16 и 32 точки с одинаковыми индексами). Первые индексы
    /// совпадают со значениями Icons и берут картинку ресурса с тем же именем; за ними идут
    /// картинки, добавленные по ходу работы: составные (иконка с наложениями), картинки
    /// классов, доменов и пакетов (по ключу) и просто битмапы.
    /// </summary>
    public static class Images
    {
        private static readonly object _lock = new object();

        private static ImageList _list16;

        private static ImageList _list32;

        /// <summary>
        /// Keyed images: the joined icons ("Icons:..."), items (FullId) and other named images.
        /// </summary>
        private static readonly Dictionary<string, IconStructure> _keys = new Dictionary<string, IconStructure>();

        private static readonly Dictionary<Image, int> _bitmaps = new Dictionary<Image, int>();

        public static ImageList ImageList
        {
            get
            {
                Init();
                return _list16;
            }
        }

        public static ImageList ImageList32
        {
            get
            {
                Init();
                return _list32;
            }
        }

        public static int Count
        {
            get { return ImageList.Images.Count; }
        }

        private static void Init()
        {
            if (_list16 != null) return;
            lock (_lock)
            {
                if (_list16 != null) return;
                var list16 = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
                var list32 = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(32, 32) };
                int max = 0;
                foreach (Icons i in Enum.GetValues(typeof(Icons)))
                    max = Math.Max(max, (int)i);
                for (int i = 0; i <= max; i++)
                {
                    Bitmap bmp = LoadResource((Icons)i);
                    list16.Images.Add(bmp);
                    list32.Images.Add(bmp);
                }
                _list32 = list32;
                _list16 = list16;
            }
        }

        /// <summary>
        /// The resource bitmap named as the icon; a blank one when there is none (filters and
        /// icons without a picture).
        /// </summary>
        private static Bitmap LoadResource(Icons icon)
        {
            string name = Enum.GetName(typeof(Icons), icon);
            Bitmap bmp = null;
            if (name != null)
            {
                try
                {
                    bmp = ixreTra.Properties.Resources.ResourceManager.GetObject(name) as Bitmap;
                }
                catch
                {
                }
            }
            return bmp ?? new Bitmap(16, 16);
        }

        private static int Add(Image img)
        {
            Init();
            lock (_lock)
            {
                _list16.Images.Add(img);
                _list32.Images.Add(img);
                return _list16.Images.Count - 1;
            }
        }

        #region indexes

        public static int getIndex(Icons icon)
        {
            return (int)icon;
        }

        /// <summary>
        /// A name of Icons, or the key of an image added under that key; -1 when neither.
        /// </summary>
        public static int getIndex(string key)
        {
            if (string.IsNullOrEmpty(key)) return -1;
            Icons icon;
            if (Enum.TryParse(key, out icon) && Enum.IsDefined(typeof(Icons), icon)) return (int)icon;
            lock (_lock)
            {
                IconStructure s;
                return _keys.TryGetValue(key, out s) ? s.idx : -1;
            }
        }

        /// <summary>
        /// One icon gives its own index; several give the first with the others drawn over its
        /// bottom right corner (filters change the picture instead). Icons.None is skipped.
        /// </summary>
        public static int GetImageIndex(params Icons[] icons)
        {
            return GetImageIndex(JoinImageMode.BottomRight, icons);
        }

        public static int GetImageIndex(JoinImageMode mode, params Icons[] icons)
        {
            var list = new List<Icons>();
            if (icons != null)
                foreach (Icons i in icons)
                    if (i != Icons.None) list.Add(i);
            if (list.Count == 0) return -1;
            if (list.Count == 1 && mode != JoinImageMode.ColorCenter) return (int)list[0];
            string key = "Icons:" + mode + ":" + string.Join(",", list);
            lock (_lock)
            {
                IconStructure s;
                if (_keys.TryGetValue(key, out s)) return s.idx;
            }
            Bitmap bmp = null;
            foreach (Icons i in list)
                bmp = bmp == null ? new Bitmap(GetImage((int)i)) : Apply(bmp, i, mode);
            return GetImageIndex(key, bmp);
        }

        /// <summary>
        /// The image at index drawn on an empty picture in the place mode names.
        /// </summary>
        public static int GetImageIndex(JoinImageMode mode, int index)
        {
            string key = "Index:" + mode + ":" + index;
            lock (_lock)
            {
                IconStructure s;
                if (_keys.TryGetValue(key, out s)) return s.idx;
            }
            return GetImageIndex(key, JoinBmp(new Bitmap(16, 16), GetImage(index), mode));
        }

        /// <summary>
        /// The picture with the icons drawn over its bottom right corner.
        /// </summary>
        public static int GetImageIndex(Image img, Icons[] icons)
        {
            return GetImageIndex(GetImage(img as Bitmap ?? new Bitmap(img), icons));
        }

        /// <summary>
        /// The same bitmap object always gets the same index.
        /// </summary>
        public static int GetImageIndex(Bitmap bmp)
        {
            if (bmp == null) return -1;
            lock (_lock)
            {
                int idx;
                if (_bitmaps.TryGetValue(bmp, out idx)) return idx;
                idx = Add(bmp);
                _bitmaps[bmp] = idx;
                return idx;
            }
        }

        /// <summary>
        /// Adds the image under key, or puts it in place of the image the key already has.
        /// </summary>
        public static int GetImageIndex(string key, Image img)
        {
            if (img == null) return -1;
            if (string.IsNullOrEmpty(key)) return GetImageIndex(img as Bitmap ?? new Bitmap(img));
            Init();
            lock (_lock)
            {
                IconStructure s;
                Bitmap bmp = img as Bitmap ?? new Bitmap(img);
                if (_keys.TryGetValue(key, out s))
                {
                    _list16.Images[s.idx] = bmp;
                    _list32.Images[s.idx] = bmp;
                }
                else
                    s.idx = Add(bmp);
                s.bmp = bmp;
                _keys[key] = s;
                return s.idx;
            }
        }

        /// <summary>
        /// A square of the color (for items shown by their color).
        /// </summary>
        public static int GetImageIndex(Color color)
        {
            string key = "Color:" + color.ToArgb();
            lock (_lock)
            {
                IconStructure s;
                if (_keys.TryGetValue(key, out s)) return s.idx;
            }
            var bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            using (var brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, 2, 2, 12, 12);
                g.DrawRectangle(Pens.Gray, 2, 2, 11, 11);
            }
            return GetImageIndex(key, bmp);
        }

        /// <summary>
        /// Forgets the keyed image, so that the next GetImageIndex under that key draws it anew.
        /// </summary>
        public static void RemoveImage(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            lock (_lock)
                _keys.Remove(key);
        }

        public static void RemoveImage(Item item)
        {
            if (item != null) RemoveImage(item.FullId);
        }

        /// <summary>
        /// The icon a method is marked with (IconAttribute); -1 when it has none.
        /// </summary>
        public static int GetMethodIconIndex(MethodInfo method)
        {
            if (method == null) return -1;
            object[] attrs = method.GetCustomAttributes(typeof(IconAttribute), true);
            return attrs.Length > 0 ? ((IconAttribute)attrs[0]).ImageIndex : -1;
        }

        /// <summary>
        /// The class icon (its own, else inherited), kept under the class FullId; Icons.Class
        /// when it has none.
        /// </summary>
        public static int GetClassImageIndex(Class cls)
        {
            if (cls == null) return (int)Icons.Class;
            Bitmap icon = cls.Icon;
            if (icon == null) return (int)Icons.Class;
            return GetImageIndex(cls.FullId, icon);
        }

        public static int GetFieldIconIndex(Field field)
        {
            if (field == null) return (int)Icons.Field;
            if (field.Table) return (int)Icons.Table;
            if (field.TypeClass != null) return GetImageIndex(Icons.Field, Icons.Link);
            return (int)Icons.Field;
        }

        /// <summary>
        /// The icon of a file by its extension (with or without the dot, or a file name).
        /// </summary>
        public static int GetExtIndex(string ext)
        {
            ext = (ext ?? string.Empty).ToLowerInvariant();
            int dot = ext.LastIndexOf('.');
            if (dot >= 0) ext = ext.Substring(dot + 1);
            switch (ext)
            {
                case "xml": case "xsd": case "xsl": case "xslt": return (int)Icons.Xml;
                case "xq": case "xquery": return (int)Icons.XQuery;
                case "htm": case "html": return (int)Icons.Html;
                case "doc": case "docx": case "rtf": return (int)Icons.Docx;
                case "xls": case "xlsx": case "csv": return (int)Icons.Excel;
                case "zip": case "rar": case "7z": return (int)Icons.zip;
                case "png": case "jpg": case "jpeg": case "bmp": case "gif": case "ico": case "tif": case "tiff": return (int)Icons.Image;
                case "dll": case "exe": return (int)Icons.Gear;
                case "txt": case "log": case "ini": return (int)Icons.Doc;
                default: return (int)Icons.File;
            }
        }

        /// <summary>
        /// The file extension (no dot) that fits the picture format.
        /// </summary>
        public static string GetImageExt(Image img)
        {
            if (img == null) return "png";
            Guid f = img.RawFormat.Guid;
            if (f == ImageFormat.Jpeg.Guid) return "jpg";
            if (f == ImageFormat.Bmp.Guid || f == ImageFormat.MemoryBmp.Guid) return "bmp";
            if (f == ImageFormat.Gif.Guid) return "gif";
            if (f == ImageFormat.Icon.Guid) return "ico";
            return "png";
        }

        #endregion

        #region images

        public static Bitmap GetImage(int index)
        {
            Init();
            if (index < 0 || index >= _list16.Images.Count) return null;
            lock (_lock)
                return (Bitmap)_list16.Images[index];
        }

        public static Bitmap GetImage(Icons icon)
        {
            return GetImage((int)icon);
        }

        public static Bitmap GetImage(Bitmap bmp, Icons[] icons)
        {
            if (bmp == null) return null;
            Bitmap res = new Bitmap(bmp);
            if (icons != null)
                foreach (Icons i in icons)
                    if (i != Icons.None) res = Apply(res, i, JoinImageMode.BottomRight);
            return res;
        }

        public static Bitmap GetImage16(int index)
        {
            return getImage(16, index);
        }

        public static Bitmap GetImage32(int index)
        {
            return getImage(32, index);
        }

        public static Bitmap getImage(int index)
        {
            return GetImage(index);
        }

        public static Bitmap getImage(Icons icon)
        {
            return GetImage((int)icon);
        }

        public static Bitmap getImage(Item item)
        {
            return item == null ? null : GetImage(item.ImageIndex);
        }

        /// <summary>
        /// The image at index scaled to size x size points.
        /// </summary>
        public static Bitmap getImage(int size, int index)
        {
            Bitmap bmp = GetImage(index);
            if (bmp == null) return null;
            if (size <= 0 || (bmp.Width == size && bmp.Height == size)) return bmp;
            var res = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(res))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, 0, 0, size, size);
            }
            return res;
        }

        public static Bitmap getImage(int size, Icons icon)
        {
            return getImage(size, (int)icon);
        }

        public static Bitmap getImage(int size, Icons[] icons)
        {
            return getImage(size, GetImageIndex(icons));
        }

        public static Icon GetIcon(Image img)
        {
            if (img == null) return null;
            using (var bmp = new Bitmap(img))
                return (Icon)System.Drawing.Icon.FromHandle(bmp.GetHicon()).Clone();
        }

        public static Icon GetIcon(int index)
        {
            return GetIcon(getImage(32, index));
        }

        public static Icon GetIcon(Icons icon)
        {
            return GetIcon((int)icon);
        }

        public static Icon GetIcon16(Icons icon)
        {
            return GetIcon(getImage(16, (int)icon));
        }

        #endregion

        #region drawing

        /// <summary>
        /// Draws over on bmp: TopLeft..BottomRight put a half-size copy in that corner, Bottom in
        /// the middle of the lower half, Normal and ColorCenter over the whole picture.
        /// </summary>
        public static Bitmap JoinBmp(Bitmap bmp, Bitmap over, JoinImageMode mode)
        {
            if (bmp == null) return over == null ? null : new Bitmap(over);
            var res = new Bitmap(bmp);
            if (over == null) return res;
            int w = res.Width, h = res.Height;
            Rectangle r;
            switch (mode)
            {
                case JoinImageMode.TopLeft: r = new Rectangle(0, 0, w / 2, h / 2); break;
                case JoinImageMode.TopRight: r = new Rectangle(w - w / 2, 0, w / 2, h / 2); break;
                case JoinImageMode.BottomLeft: r = new Rectangle(0, h - h / 2, w / 2, h / 2); break;
                case JoinImageMode.BottomRight: r = new Rectangle(w - w / 2, h - h / 2, w / 2, h / 2); break;
                case JoinImageMode.Bottom: r = new Rectangle(w / 4, h - h / 2, w / 2, h / 2); break;
                default: r = new Rectangle(0, 0, w, h); break;
            }
            using (Graphics g = Graphics.FromImage(res))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(over, r);
            }
            return res;
        }

        public static Bitmap ToGrayBmp(Image img)
        {
            return Filter(img, new ColorMatrix(new[] {
                new[] { .3f, .3f, .3f, 0, 0 },
                new[] { .59f, .59f, .59f, 0, 0 },
                new[] { .11f, .11f, .11f, 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { 0f, 0, 0, 0, 1 } }));
        }

        public static Bitmap ToBlendBmp(Image img)
        {
            return Filter(img, new ColorMatrix { Matrix33 = 0.5f });
        }

        private static Bitmap ToInvertBmp(Image img)
        {
            return Filter(img, new ColorMatrix(new[] {
                new[] { -1f, 0, 0, 0, 0 },
                new[] { 0f, -1, 0, 0, 0 },
                new[] { 0f, 0, -1, 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { 1f, 1, 1, 0, 1 } }));
        }

        private static Bitmap Filter(Image img, ColorMatrix matrix)
        {
            if (img == null) return null;
            var res = new Bitmap(img.Width, img.Height);
            using (Graphics g = Graphics.FromImage(res))
            using (var attr = new ImageAttributes())
            {
                attr.SetColorMatrix(matrix);
                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attr);
            }
            return res;
        }

        /// <summary>
        /// One step of a joined icon: a filter changes the picture, the inherit marks go to the
        /// top left corner (local blue, remote red), the licence mark is a key, any other icon is
        /// drawn where mode says.
        /// </summary>
        private static Bitmap Apply(Bitmap bmp, Icons icon, JoinImageMode mode)
        {
            switch (icon)
            {
                case Icons.filter_Gray: return ToGrayBmp(bmp);
                case Icons.filter_Blend: return ToBlendBmp(bmp);
                case Icons.filter_Invert: return ToInvertBmp(bmp);
                case Icons.filter_InheritLocal: return JoinBmp(bmp, GetImage(Icons.InBlue), JoinImageMode.TopLeft);
                case Icons.filter_InheritRemote: return JoinBmp(bmp, GetImage(Icons.InRed), JoinImageMode.TopLeft);
                case Icons.filter_Licenze: return JoinBmp(bmp, GetImage(Icons.Key), JoinImageMode.BottomLeft);
                default: return JoinBmp(bmp, GetImage((int)icon), mode);
            }
        }

        #endregion
    }

    /// <summary>
    /// Собирает одну картинку из нескольких: первая задает основу, следующие рисуются поверх
    /// (по умолчанию в нижнем правом углу).
    /// </summary>
    public class ImageBuilder : IDisposable
    {
        private Bitmap _image;

        public ImageBuilder()
        {
        }

        public ImageBuilder(Icons icon)
        {
            AddImage(icon);
        }

        public Bitmap Image
        {
            get { return _image; }
        }

        public void AddImage(Icons icon)
        {
            AddImage(icon, JoinImageMode.BottomRight);
        }

        public void AddImage(Icons icon, JoinImageMode mode)
        {
            if (icon == Icons.None) return;
            AddImage(Images.GetImage(icon), mode);
        }

        public void AddImage(Bitmap bmp)
        {
            AddImage(bmp, JoinImageMode.BottomRight);
        }

        public void AddImage(Bitmap bmp, JoinImageMode mode)
        {
            if (bmp == null) return;
            _image = _image == null ? new Bitmap(bmp) : Images.JoinBmp(_image, bmp, mode);
        }

        /// <summary>
        /// Image is handed on to the image list, so it is not disposed here.
        /// </summary>
        public void Dispose()
        {
            _image = null;
        }
    }
}
