/*
 * Attribute holding a single bool, fixed at construction and read back through Active.
 */
using System;

namespace qualenix.Attributes
{
    public class ActiveAttribute : System.Attribute
    {
        readonly bool _active;
        public bool Active { get { return _active; } }

        public ActiveAttribute(bool value) { _active = value; }
    }
}
