/*
 * Attribute holding one bool flag, set by its constructor and read back as IgnoreAbstract.
 */
using System;

namespace qualenix.Attributes
{
    public class IgnoreAbstractAttribute : Attribute
    {
        private readonly bool _val;
        public bool IgnoreAbstract { get { return _val; } }

        public IgnoreAbstractAttribute(bool value) { _val = value; }
    }
}
