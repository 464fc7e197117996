/*
 * Attribute holding one integer, fixed when the attribute is built and returned by SortIndex.
 */
using System;

namespace qualenix.Attributes
{
    public class SortIndexAttribute : Attribute
    {
        readonly int _val;
        public int SortIndex { get { return _val; } }

        public SortIndexAttribute(int value) { _val = value; }
    }
}
