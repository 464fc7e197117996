/*
 * Attribute holding one bool given at construction and read back through UseList.
 */
using System;

namespace qualenix.Attributes
{
    public class UseListAttribute : Attribute
    {
        private readonly bool _val;
        public bool UseList { get { return _val; } }

        public UseListAttribute(bool value) { _val = value; }
    }
}
