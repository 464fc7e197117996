/*
 * Attribute holding an ItemType; because ItemType is a long flags enum, combined kinds can be
 * stored.
 */
using System;
using qualenix;

namespace qualenix.Attributes
{
    public class UseInPartAttribute : Attribute
    {
        private readonly ItemType _val;
        public ItemType UseInPart { get { return _val; } }

        public UseInPartAttribute(ItemType value) { _val = value; }
    }
}
