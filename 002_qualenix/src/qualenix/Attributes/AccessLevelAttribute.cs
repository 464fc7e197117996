/*
 * Attribute recording one AccessLevel value, fixed at construction and read back through
 * AccessLevel.
 */
using System;

namespace qualenix.Attributes
{
    public class AccessLevelAttribute : Attribute
    {
        private readonly AccessLevel _val;
        public AccessLevel AccessLevel { get { return _val; } }

        public AccessLevelAttribute(AccessLevel value) { _val = value; }
    }
}
