/*
 * Wraps a server-side method item in the structure tree and supplies its display data. It stores
 * the hide flag and the caller role as item attributes. It computes the category from where the
 * owner and part sit in the tree. It builds a tree icon once and caches it. Colour and visibility
 * come from the hide flag, the access level and whether the item is inside a work part.
 */
using talriZa;

namespace qualenix
{
    public class ExecutableDomain : ComponentDomain
    {
        [System.ComponentModel.DisplayName("Скрывать")]
        public bool Hide
        {
            get
            {
                // Kept as an item attribute rather than a field, so the value follows the item's
                // stored attributes.
                return GetBoolAttrValue("Hide"); 
            }
            set 
            {
                SetAttrValue("Hide", value); 
            }
        }
        public override string TypeLabel { get { return "Серверный метод"; } }
        public override string Category
        {
            get
            {
                // Under a root part that has an Admin, the category includes the admin's label.
                // Inside a work part, under a config, or nested under another executable item, the
                // category is empty. In every other case the category is the fixed group name.
                if (Owner.ItemType == ItemType.RootPart && Admin != null)
                    return "Серверные методы/" + Admin.Label;
                else if (Part.ItemType == ItemType.WorkPart || Owner.ItemType == ItemType.Config || Owner.ItemType == this.ItemType)
                    return string.Empty;
                else
                    return "Серверные методы";
            }
            // Assignments are discarded, because the category is always derived from the tree
            // position.
            set
            { }
        }

        /// <summary>
        /// Имя роли пользователя с правом вызова этого метода
        /// </summary>
        public string Role
        {
            get { return GetAttrValue("Role"); }
            set { SetAttrValue("Role", value); }
        }
        
        public override ItemType ItemType { get { return ItemType.Executable; } }
        protected internal override bool RootMode { get { return false; } }

        public override int ImageIndex
        {
            get
            {
                // A negative index means no icon has been resolved yet. The first call stores the
                // result and later calls reuse it.
                if (_image_index < 0)
                {
                    if (Class.Icon != null)
                        _image_index = Images.GetClassImageIndex(Class);
                    else
                    {
                        // Builds a composite image: a gear, with the method badge at the bottom
                        // right.
                        using (qualenix.ImageBuilder ib = new ImageBuilder())
                        {
                            ib.AddImage(Icons.Gear);
                            ib.AddImage(ixreTra.Properties.Resources.Method, JoinImageMode.BottomRight);
                            if (Parent != null)
                            {
                                // The top-left marker is blue when this method lives on the same
                                // host as its parent, and red when it is on a different host.
                                System.Drawing.Bitmap ico = Host == Parent.Host
                                    ? ixreTra.Properties.Resources.InBlue
                                    : ixreTra.Properties.Resources.InRed;
                                ib.AddImage(ico, JoinImageMode.TopLeft);
                            }
                            _image_index = Images.GetImageIndex(ib.Image);
                        }
                    }
                }
                return _image_index;
            }
        }

        public override System.Drawing.Color ForeColor
        {
            get
            {
                return !Hide
                    ? System.Drawing.Color.DarkBlue
                    : System.Drawing.Color.Gray;
            }
        }
        public override bool IsAccessible
        {
            get
            {
                return true;
            }
        }
        public override bool IsVisible
        {
            get
            {
                // Admins see every method. Other users see a method only inside a work part, and
                // only if it has visible links and is not hidden, or if at least one nested domain
                // is visible.
                if (AccessLevel == AccessLevel.Admin)
                    return true;
                if (Part != null && Part.ItemType == ItemType.WorkPart)
                {
                    if (HasVisibleLinks && !Hide)
                        return true;
                    foreach (Domain d in Domains)
                        if (d.IsVisible)
                            return true;
                }
                return false;
            }
        }

        public ExecutableDomain(QUALENIXDomain d, Item own) : base(d, own) { }
    }
}
