/*
 * Attribute holding a UseAs flags value, read back through the UseAs property.
 */
using System;

namespace qualenix.Attributes
{
    public class MethodUseAsAttribute : Attribute
    {
        private readonly UseAs _val;
        public UseAs UseAs { get { return _val; } }

        public MethodUseAsAttribute(UseAs value) { _val = value; }
    }
}
