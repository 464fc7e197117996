/*
 * Attribute holding the Type array passed through params; ContextType returns that same array.
 */
using System;

namespace qualenix.Attributes
{
    public class ContextTypeAttribute : Attribute
    {
        private readonly Type[] _val;
        public Type[] ContextType { get { return _val; } }

        public ContextTypeAttribute(params Type[] value) { _val = value; }
    }
}
