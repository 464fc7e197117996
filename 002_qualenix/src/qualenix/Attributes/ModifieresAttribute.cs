/*
 * Attribute holding the MethodArea value given to its constructor and exposed as Modifieres.
 */
using System;

using qualenix;
namespace qualenix.Attributes
{
    public class ModifieresAttribute : Attribute
    {
        private readonly MethodArea _val;
        public MethodArea Modifieres { get { return _val; } }

        public ModifieresAttribute(MethodArea Modifieres) { _val = Modifieres; }
    }
}
