/*
 * Holds the settings for picking an item: where to start (RootItem), the prompt caption, and two
 * flags. Constructors chain into the root-and-caption constructor, and the flag values are set
 * after it returns.
 */
#region


#endregion

namespace qualenix
{
    public class SelectMode
    {
        internal Item RootItem;
        internal string Caption;
        internal bool CanMoveUp;
        internal bool InheritMode;

        /// <summary>
        /// A Field gives its TypeClass. If that is null, or the root is not a Field, the root
        /// itself is used when it is a Class, and otherwise the root's Class. A null root gives
        /// null.
        /// </summary>
        internal Class Class
        {
            get
            {
                if (RootItem == null) return null;

                var c = RootItem as Field;
                var q = c == null ? null : c.TypeClass;

                return q ?? ((RootItem as Class) ?? RootItem.Class);
            }
        }

        /// <summary>
        /// Leaves RootItem and Caption null and both flags false.
        /// </summary>
        public SelectMode()
        {
        }

        public SelectMode(Item root_item)
            : this(root_item, string.Empty)
        {

        }

        public SelectMode(Item root_item, string caption) : this()
        {
            RootItem = root_item;
            // A null root falls back to Common.Connection before the caption is built, so the
            // default caption uses that item's TypeLabel.
            if (RootItem == null) RootItem = Common.Connection;

            if (string.IsNullOrEmpty(caption))
                Caption = "Выберите " + RootItem.TypeLabel;
            else
                Caption = caption;
        }

        public SelectMode(Item root_item, ItemType select_type)
            : this(root_item, "Выберите " + Types.getLabel(select_type))
        {
        }

        public SelectMode(Item root_item, bool up) : this(root_item)
        {
            CanMoveUp = up;
        }

        public SelectMode(Item root_item, string caption, bool up) : this(root_item, caption)
        {
            CanMoveUp = up;
        }

        public SelectMode(Item root_item, string caption, bool up, bool inherit_mode) : this(root_item, caption, up)
        {
            InheritMode = inherit_mode;
        }

        public SelectMode(Item root_item, ItemType select_type, bool up)
            : this(root_item, select_type)
        {
            CanMoveUp = up;
        }

        /// <summary>
        /// The caption is not copied from mode; it is rebuilt from select_type.
        /// </summary>
        public SelectMode(SelectMode mode, ItemType select_type) : this(mode.RootItem, select_type, mode.CanMoveUp)
        {
            InheritMode = mode.InheritMode;
        }
    }
}
