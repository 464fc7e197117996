/*
 * Three attributes, each storing one ItemType set by its constructor and exposed as ContextType.
 * One names a view context; the other two exclude a view context or a run context. Since ItemType
 * is a flags enum, each can carry combined kinds.
 */
using System;
using qualenix;

namespace qualenix.Attributes
{
    public class ViewContextAttribute : Attribute
    {
        private readonly ItemType _val;
        public ItemType ContextType { get { return _val; } }

        public ViewContextAttribute(ItemType value) { _val = value; }
    }

    public class ExcludeViewContextAttribute : Attribute
    {
        private readonly ItemType _val;
        public ItemType ContextType { get { return _val; } }

        public ExcludeViewContextAttribute(ItemType value) { _val = value; }
    }

    public class ExcludeRunContextAttribute : Attribute
    {
        private readonly ItemType _val;
        public ItemType ContextType { get { return _val; } }

        public ExcludeRunContextAttribute(ItemType value) { _val = value; }
    }
}
