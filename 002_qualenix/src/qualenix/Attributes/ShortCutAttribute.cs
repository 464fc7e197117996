/*
 * Attribute holding a Windows Forms Keys value, which can combine a key with modifier flags.
 */
using System;
using System.Windows.Forms;

namespace qualenix.Attributes
{
    public class ShortCutAttribute : Attribute
    {
        private readonly Keys _val;
        public Keys ShortCut { get { return _val; } }

        public ShortCutAttribute(Keys Modifieres) { _val = Modifieres; }
    }
}
