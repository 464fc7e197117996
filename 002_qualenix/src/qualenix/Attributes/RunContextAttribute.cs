/*
 * Attribute whose ItemType constructor stores a value that is read back as ContextType; the
 * Type-array constructor has an empty body.
 */
using System;
using qualenix;

namespace qualenix.Attributes
{
    public class RunContextAttribute : System.Attribute
    {
        ItemType _val;
        public ItemType ContextType { get { return _val; } }

        public RunContextAttribute(ItemType value) { _val = value; }

	    public RunContextAttribute(params Type[] types) { }
    }
}
