/*
 * Attribute tagging a member with a MethodType; because MethodType is a flags enum, combined kinds
 * fit.
 */
using System;

namespace qualenix.Attributes
{
    public class MethodTypeAttribute : Attribute
    {
        private readonly MethodType _val;
        public MethodType MethodType { get { return _val; } }

        public MethodTypeAttribute(MethodType value) { _val = value; }
    }
}
