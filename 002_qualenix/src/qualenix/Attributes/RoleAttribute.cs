/*
 * Attribute holding role names passed as params; Role returns that same array, which is empty when
 * the attribute is written without arguments.
 */
using System;

namespace qualenix.Attributes
{
    public class RoleAttribute : System.Attribute
    {
        private readonly string[] _val;
        public string[] Role
        {
            get
            {
                return _val;
            }
        }

        public RoleAttribute(params string[] value) { _val = value; }
    }
}
