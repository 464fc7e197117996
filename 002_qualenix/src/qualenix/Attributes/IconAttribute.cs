/*
 * Attribute describing a picture by name, by Bitmap, by standard Icons values, or by a name or
 * bitmap together with Icons; ImageIndex turns whichever is set into an image index through
 * Images.
 */
using System.Drawing;
using qualenix;

namespace qualenix.Attributes
{
    public class IconAttribute : System.Attribute
    {
        readonly string _val;
        private readonly Bitmap _bmp;
        private readonly Icons[] _icons;

        public string Icon { get { return _val; } }
        public Icons[] StandartIcon { get { return _icons; } }

        public Bitmap Bitmap { get { return _bmp; } }

        /// <summary>
        /// Standard icons win over a bitmap, and a bitmap over the name. For example,
        /// IconAttribute("x", Icons.Save) resolves by Icons.Save and ignores "x". When nothing
        /// usable is set, the result is -1.
        /// </summary>
        public int ImageIndex
        {
            get
            {
                if (_icons != null && _icons.Length > 0) return Images.GetImageIndex(_icons);
                if (_bmp != null) return Images.GetImageIndex(_bmp);
                if (Icon != null && Icon.Length > 0) return Images.getIndex(Icon);

                return -1;
            }
        }

        public IconAttribute(string icon) { _val = icon; }

        public IconAttribute(string icon, params Icons[] mode)
        {
            _val = icon;
            _icons = mode;
        }

        public IconAttribute(Bitmap icon, params Icons[] mode)
        {
            _bmp = icon;
            _icons = mode;
        }

        public IconAttribute(params Icons[] standart) { _icons = standart; }
    }
}
