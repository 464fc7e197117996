/*
 * Attribute holding one string given to its constructor and returned unchanged by ShortName.
 */
using System;
using System.Windows.Forms;

namespace qualenix.Attributes
{
    public class ShortNameAttribute : Attribute
    {
        private readonly string _val;
        public string ShortName { get { return _val; } }

        public ShortNameAttribute(string Modifieres) { _val = Modifieres; }
    }
}
