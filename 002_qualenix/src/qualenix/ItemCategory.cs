/*
 * Groups items into a tree of named categories whose names are slash-separated paths. Items are
 * added to a category's Items list, and reading Categories splits each item's Category path to
 * build child categories one level deeper, each holding the matching items, so the tree is derived
 * again on each read rather than stored. Label, ImageIndex, Methods and Domain defer to an owner
 * item when one is set, and otherwise fall back to the path name, the type of the first class and
 * a few fixed names. IsVisible walks nested categories recursively to decide whether anything
 * under this one should be shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ixreTra.Views;

namespace qualenix {
    /* Категория методов и объектов */
    public sealed class ItemCategory : ClassItem {
        /// <summary>
        /// Items placed in this category, including ones whose Category path lies deeper; the list
        /// object is created once and only its contents change.
        /// </summary>
        private readonly ItemList _items = new ItemList();
        /// <summary>
        /// Holds the list built by the last read of Categories, kept so Dispose can release it.
        /// </summary>
        private ItemList _categories;
        /// <summary>
        /// Depth of this category in the path: 0 for a top-level name such as A, 1 for A/B, and so
        /// on; Categories takes path segment _level + 1 as the child name.
        /// </summary>
        private readonly int _level;

        [Browsable(false)]
        public override int SortIndex {
            // Orders categories with negative values, picked by the type of the first class:
            // Config -70, Solution -60, Module -50, Class -35, otherwise -40.
            get {
                if (Classes.Count > 0)
                    switch (Classes[0].ItemType) {
                        case ItemType.Module:
                            return -50;
                        case ItemType.Solution:
                            return -60;
                        case ItemType.Config:
                            return -70;
                        case ItemType.Class:
                            return -35;
                        default:
                            return -40;
                    }
                return -40;
            }
        }

        public override ItemType ItemType {
            get { return ItemType.Category; }
        }

        public override Color ForeColor {
            get { return Color.Gray; }
        }

        public ItemList Items {
            get {
                return _items;
            }
        }

        public override ItemList Classes {
            get { return ItemList.Empty; }
        }

        [Browsable(false)]
        public ItemList Categories {
            // Rebuilds the child list on every read. Example: with Name A/B and _level 1, an item
            // with Category A/B/C/D splits into four segments, 4 >= 3, so it goes into child A/B/C
            // at level 2; an item with Category A/B itself has only two segments and is skipped.
            // The dictionary merges items sharing a segment into one child.
            get {
                var categs = new Dictionary<string, ItemCategory>();
                foreach (Item item in Items)
                    if (!string.IsNullOrEmpty(item.Category) && item.Category.StartsWith(Name))  {
                        string categ = item.Category;
                        string[] abc = categ.Split('/');
                        if (abc.Length >= _level + 2)  {
                            categ = abc[_level + 1];
                            ItemCategory cat;
                            if (!categs.TryGetValue(categ, out cat))  {
                                cat = new ItemCategory(Name + "/" + categ, null, _level + 1);
                                categs.Add(categ, cat);
                            }
                            cat.Items.Add(item);
                        }
                    }
                // Replaces the stored list, so Dispose only reaches the list from the latest read.
                _categories = new ItemList();
                foreach (ItemCategory cat in categs.Values) {
                    _categories.Add(cat);
                }
                return _categories;
            }
        }

        public override string Id {
            get { return Name; }
        }

        public override ItemList Methods {
            // Collects the owner's methods whose Category equals this name exactly; with no owner
            // the result is empty. A new list is made on each read.
            get {
                _methods = new ItemList();
                if (Owner != null )
                    foreach (Method m in Owner.Methods) {
                        if (m.Category == Name)  {
                            _methods.Add(m);
                        }
                    }
                return _methods;
            }
        }

        public override string Label  {
            // With an owner, the owner's label is shown with the item count in brackets when there
            // are items, recomputed each read. Without one, the label is worked out once and
            // cached: the last path segment of Name, e.g. A/B gives B, plus the class count for
            // module, solution, config and organization classes. The setter discards any value.
            get {
                if (Owner != null )  {
                    _label = Owner.Label;
                    if (Items.Count > 0)
                        _label += " (" + Items.Count + ")";
                } else {
                    if (string.IsNullOrEmpty(_label))  {
                        _label = Name;
                        int i = _label.LastIndexOf('/');
                        if (i >= 0)
                            _label = _label.Substring(i + 1);

                        if (Classes.Count > 0)
                            switch (Classes[0].ItemType) {
                                case ItemType.Module:
                                case ItemType.Solution:
                                case ItemType.Config:
                                case ItemType.Organization:
                                    _label += " (" + Classes.Count + ")";
                                    break;
                            }
                    }
                }
                return _label;
            }
            set { }
        }

        public override Domain Domain {
            get {
                // Uses the owner itself when it is a Domain, otherwise the owner's own domain; a
                // category with no owner has none.
                return Owner == null ? null : (Owner as Domain ?? Owner.Domain);
            }
        }

        public override int ImageIndex {
            // Precedence: the owner's image, then a folder icon chosen by the type of the first
            // class, then by the first class of the first child category, then fixed icons for
            // three known names, then a plain folder.
            get {
                if (Owner != null)
                    return Owner.ImageIndex;

                if (Classes.Count > 0) {
                    if (Owner is ItemCategory)
                        switch (Classes[0].ItemType) {
                            case ItemType.Module:
                                return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.Developer));
                            case ItemType.Solution:
                                return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.Developer));
                            case ItemType.Config:
                                return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.Developer));
                            case ItemType.Organization:
                                return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.Developer));
                        }
                    switch (Classes[0].ItemType) {
                        case ItemType.Module:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.MagentaFolder));
                        case ItemType.Solution:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.BlueFolder));
                        case ItemType.Config:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.GreenFolder));
                        case ItemType.Organization:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.GreenFolder));
                    }
                }
                else if (Categories.Count > 0 && Categories[0].Classes.Count > 0) {
                    // Reached when the category has no classes of its own: the icon follows the
                    // first child category, built afresh from the items' paths by this access.
                    switch (Categories[0].Classes[0].ItemType) {
                        case ItemType.Module:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.MagentaFolder));
                        case ItemType.Solution:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.BlueFolder));
                        case ItemType.Config:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.GreenFolder));
                        case ItemType.Organization:
                            return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.GreenFolder));
                    }
                }

                // Names are compared whole, so a nested path ending in one of these names gets the
                // plain folder.
                if (Name == "Модули")
                    return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(Icons.MagentaFolder));
                if (Name == "Рабочие места")
                    return Images.GetImageIndex(Icons.UserRole);
                if (Name == "Сервисы")
                    return Images.GetImageIndex(JoinImageMode.BottomRight, Images.GetImageIndex(new Icons[]{ Icons.RedFolder, Icons.SmallGear }));
                return Images.GetImageIndex(Icons.Folder);
            }
        }

        public bool IsVisible {
            get {
                // A category with no items is hidden, which also ends the recursion at empty
                // leaves.
                if (Items == null || Items.Count == 0)  {
                    return false;
                }
                foreach (Item item in Items) {
                    if (item != null) {
                        // A nested category makes this one visible only when it is visible itself;
                        // an invisible one is passed over and the loop moves on.
                        var ca = item as ItemCategory;
                        if (ca != null && ca.IsVisible) 
                            return true;
                        if (ca != null)
                            continue;
						// A ClassView shows unless hidden, and admin access shows it even when
						// hidden.
						var cv = item as ClassView;
						if (cv != null)
							if (!cv.Hide || cv.AccessLevel == AccessLevel.Admin) 
                                return true;
                    	// Anything that is not a StructureItem counts as visible, while a
                    	// StructureItem defers to its own IsVisible; null entries were skipped
                    	// above.
                    	var si = item as StructureItem;	
						if (si == null || si.IsVisible) 
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The owner may be null, as for children built by Categories, which then take their label
        /// and icon from their own name and contents.
        /// </summary>
        public ItemCategory(string cat, Item owner, int level) {
            _name = cat;
            _owner = owner;
            _level = level;
        }

        public override string ToString() {
            return Label;
        }

        /// <summary>
        /// A category has nothing to run and yields null.
        /// </summary>
        public override object Run() {
            return null;
        }

        public ItemList getItems(bool filter) {
            // Unfiltered, the live Items list itself is returned; filtered, a new list holds only
            // items whose Category equals Name exactly, leaving out those in deeper paths.
            if (!filter) return Items;
            var il = new ItemList();
            foreach (Item i in Items) {
                if (i.Category == Name)
                   il.Add(i);
            }
            return il;
        }

        public override void Dispose() {
            // Releases the last built child list and the item list before the base class cleans
            // up.
            if (_categories != null) 
                _categories.Dispose();
            if (_items != null)
                _items.Dispose();
            base.Dispose();
        }
    }
}
