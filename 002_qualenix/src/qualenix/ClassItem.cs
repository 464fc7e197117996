/*
 * Base for items that live inside a class's XML, such as fields and methods. Each item locates its
 * own XML node by building ItemPath from SectName, RootName and Name, or by extending its owner's
 * path when the owner has the same item type. Root resolves that path lazily against the class
 * root, and RootForce creates the missing nodes along it. Context such as Classes, Host, Domain,
 * AccessLevel and the FindMap name table is taken from the Owner when one exists, so nested items
 * share their owner's state. Reset clears the cached path, optionally cascading to child classes,
 * methods and fields, and Dispose releases the name table only when this item created it.
 */
using System;
using System.ComponentModel;
using qualenix.Attributes;

namespace qualenix
{
    /// <summary>
    /// Внутреннее представление классового элемента
    /// </summary>
    public abstract class ClassItem : Item
    {
        /// <summary>
        /// Cache for ItemPath; it is rebuilt on the next read after Reset with ResetGoal.All clears
        /// it.
        /// </summary>
        protected string _item_path;
        /// <summary>
        /// True only when FindMap had to create its own dictionary because there was no owner;
        /// Dispose uses it to avoid clearing a map shared with the owner.
        /// </summary>
        private bool isCreateNew;

        /// <summary>
        /// Сообщает заблокирован элемент от наследования/переопределения или нет
        /// </summary>
        [Browsable(false)]
        public bool Lock
        {
            get
            {
                // Locked only when InheritMode is Lock and the item is inherited, meaning it
                // either has a Parent or a field with the same name exists on the class's
                // TypeClass.
                return (Parent != null || (Class != null && Class.TypeClass != null && Class.TypeClass.Fields[Name] != null)) && InheritMode == InheritMode.Lock;
            }
        }

        /// <summary>
        /// Режим наследования
        /// Full - Разрешено наследование с переопределением
        /// Lock - Разрешено только наследование, переопределение запрещено
        /// None - Наследование запрещено
        /// </summary>
        [DisplayName("Режим наследования")]
        [Description("Full - Разрешено наследование с переопределением\nLock - Разрешено только наследование, переопределение запрещено\nNone - Наследование запрещено")]
        [DefaultValue(InheritMode.Full)]
        public InheritMode InheritMode
        {
            get
            {
                // Parsed from the "inherit_mode" attribute into the InheritMode enum.
                return (InheritMode) GetEnumAttrValue("inherit_mode", typeof(InheritMode));
            }
            set
            {
                SetAttrValue("inherit_mode", value);
            }
        }

        internal override ItemList ProtectedMethods
        {
            get
            {
                // Protected and private method lists belong to the class, not the item, so without
                // a class there are none.
                if (this.Class == null) return null;
                return this.Class.ProtectedMethods;
            }
        }

        internal override ItemList PrivateMethods
        {
            get
            {
                if (this.Class == null) return null;
                return this.Class.PrivateMethods;
            }
        }

        /// <summary>
        /// Таблица имен элементов
        /// </summary>
        protected internal override System.Collections.Concurrent.ConcurrentDictionary<string, string> FindMap
        {
            get
            {
                // The map is resolved once: items with an owner reuse the owner's dictionary, so
                // all items under one owner share a single name table.
                if (_find_map == null)
                {
                    if (Owner != null)
                        _find_map = Owner.FindMap;
                    else
                    {
                        _find_map = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
                        isCreateNew = true;
                    }
                }
                return _find_map;
            }
        }

        /// <summary>
        /// Все доступные методы
        /// </summary>
        public override ItemList Methods
        {
            get
            {
                // Built once and cached: with a class, a new name-unique list is filled from the
                // class's methods in the context of this item; otherwise the base list is used.
                if (_methods == null)
                {
                    if (Class != null)
                    {
                         _methods = new ItemList(UniqueType.Name) ;
                        _methods.AddMethods(this, Class.Methods);
                    }
                    else _methods = base.Methods;
                }
                return _methods;
            }
        }
        
        /// <summary>
        /// Категория
        /// </summary>
        [Browsable(false)]
        public override string Category
        {
            get
            {
                if (_category == null)
                {
                    // Falls back to the "Band" attribute when "Category" is empty; an empty result
                    // is cached as "" rather than null, so the lookup is not repeated.
                    _category = GetAttrValue("Category").Trim();
                    if (string.IsNullOrEmpty(_category))
                        _category = GetAttrValue("Band").Trim();
                }
                return _category;
            }
        }

        /// <summary>
        /// Родительский элемент в XML (Для оптимизации)
        /// </summary>
        [Browsable(false)]
        public override Item Parent
        {
            get
            {
                return base.Parent;
            }
        }

        /// <summary>
        /// Классы 
        /// </summary>
        public override ItemList Classes
        {
            get
            {
                // Delegates up the owner chain, so a nested item reports the same classes, host,
                // domain and access level as its top-level owner.
                if (Owner == null) return base.Classes;
                return Owner.Classes;
            }
        }

        /// <summary>
        /// Узел хоста
        /// </summary>
        public override Host Host
        {
            get
            {
                if (Owner == null) return base.Host;
                return Owner.Host;
            }
        }

        /// <summary>
        /// Домен
        /// </summary>
        public override Domain Domain
        {
            get
            {
                if (Owner == null) return base.Domain;
                return Owner.Domain;
            }
        }

        /// <summary>
        /// Уровень доступа
        /// </summary>
        /// <returns></returns>
        public override AccessLevel AccessLevel
        {
            get
            {
                if (Owner == null) return base.AccessLevel;
                return Owner.AccessLevel;
            }
        }

        /// <summary>
        /// Путь внутри элемента
        /// </summary>
        [Browsable(false)]
        [DisplayName("Имя атрибута")]
        public virtual string Path
        {
            get
            {
                // Attribute-style selector built from the name; for example, Name "Code" gives
                // "@Code".
                return '@' + Name;
            }
        }

        protected virtual string SectName
        {
            get
            {
                // Empty by default; ItemPath and CreateRoot rely on subclasses to supply a section
                // and root tag name.
                return string.Empty;
            }
        }

        protected virtual string RootName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Полное имя элеиента
        /// Формат: Имя класса/путь в XML
        /// Пример "Классы/система/Классы[@Name='Объект']
        /// </summary>
        public override string FullPath
        {
            get
            {
                // The full path is the item's FullId, not ItemPath.
                return FullId; 
            }
        }

        /// <summary>
        /// Системное имя элемента
        /// Имя используется для составления имени узла в XML, 
        /// для опеределения ранга и приоритета атрибута при наследовании
        /// A-Za-z_\w
        /// </summary>
        public override string Name
        {
            get
            {
                // The name is taken from the inheritance Parent first and falls back to the base
                // name only when the parent's name is empty; the result is cached.
                if (_name == null)
                {
                    if (Parent != null)
                        _name = Parent.Name;
                    if (string.IsNullOrEmpty(_name))
                        _name = base.Name;
                }
                return _name;
            }
            set
            {
                // The value is normalised by Utils.CorrectFieldName; a blank result is ignored,
                // leaving both the attribute and the cache unchanged.
                string t = Utils.CorrectFieldName(value);
                if (string.IsNullOrWhiteSpace(t)) return;
                SetAttrValue("Name", t);
                _name = t;
            }
        }

        /// <summary>
        /// Путь к элементу в XML класса
        /// </summary>
        [Browsable(false)]
        [DisplayName("Путь к элементу")]
        public virtual string ItemPath
        {
            get
            {
                if (string.IsNullOrEmpty(_item_path))
                {
                    // A nested item of the same type extends its owner's path; for example, with
                    // SectName "Fields", RootName "Field" and Name "Code", the result is
                    // "Fields/Field[@Name='Code']", and a child "B" of that owner gives
                    // "Fields/Field[@Name='Code']/Field[@Name='B']".
                    string n = Owner != null && Owner.ItemType == ItemType ? (Owner as ClassItem).ItemPath : SectName;
                    _item_path = n + @"/" + RootName + @"[@Name='" + Name + "']";
                }
                return _item_path;
            }
        }

        /// <summary>
        /// Корневой узел-носитель свойств элемента
        /// </summary>
        [Browsable(false)]
        public override xmlElement Root
        {
            get
            {
                // Without a class root, or after disposal, the last cached node is returned as is,
                // which may be null.
                if (IsDisposed || Class == null || Class.Root == null) return _root;
                if (_root == null || _root.IsNull)
                {
                    // The lookup runs only while no node is cached or the cached one is null, so a
                    // node created later is picked up on the next read.
                    if (ItemPath.Length > 0)
                        _root = Class.Root.SelectElement(ItemPath);
                }
                return _root;
            }
        }

        internal xmlElement RootForce
        {
            get
            {
                if (IsDisposed) return null;
                // Walks ItemPath segment by segment from the class root, creating each missing
                // element so that Root exists afterwards.
                if (Root == null && Class != null && Class.Root != null)
                {
                    xmlElement rc = Class.Root;
                    foreach (string sect in ItemPath.Split('/'))
                    {
                        xmlElement n;
                        if ((n = rc.SelectElement(sect)) == null)
                        {
                            // A segment such as "Field[@Name='Code']" creates a "Field" element;
                            // the attribute name is read as "Name" and the value between ="'" and
                            // "']" as "Code", and that attribute is set on the new element.
                            int ind = sect.IndexOf('[');
                            if (ind >= 0)
                            {
                                string tag = sect.Substring(0, ind);
                                n = rc.CreateChildElement(tag);
                                // Stops and returns null if an element cannot be created, leaving
                                // any elements already created in place.
                                if (n == null) return null;
                                tag = sect.Substring(sect.IndexOf('['));
                                string atr = tag.Substring(tag.IndexOf('@') + 1, tag.IndexOf('=') - 2).Trim();
                                string val = tag.Substring(tag.IndexOf(@"='") + 2);
                                val = val.Substring(0, val.IndexOf(@"']"));
                                n.SetAttribute(atr, val);
                            }
                            else
                                if ((n = rc.CreateChildElement(sect)) == null) return null;
                        }
                        rc = n;
                    }
                    // Assigns the element that was built so that later Root reads return it
                    // without walking the path again.
                    Root = rc;
                }
                return Root;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        protected ClassItem()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="owner">Родительский элемент</param>
        public ClassItem(Item owner):base(owner)
        {
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            // A shared map is only detached; it is cleared only if this item created it, so the
            // owner's table survives.
            if (_find_map != null)
            {
                if (isCreateNew)
                    _find_map.Clear();
                _find_map = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Хэш код
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Поиск элемента от текущего класса
        /// </summary>
        /// <param name="path">Путь к элементу<example>
        /// Например: /Домен/Класс/Элемент - Абсолютный путь
        /// /Элемент - Путь от ткущего класс
        /// /Элемент1/Элемент2 - Путь вложенных элементов
        /// </example></param>
        /// <returns></returns>
        public override QualenixItem FindItem(string path)
        {
            // Searches the class first, then the domain, then the base implementation; the first
            // non-null hit wins and is returned only if it is a QualenixItem.
            Item itm = Class != null ? Class.FindItem(path) : null;
            if (itm == null && Domain != null)
                itm = Domain.FindItem(path);
            if (itm == null)
                itm = base.FindItem(path);
            return itm as QualenixItem;
        }

        /// <summary>
        /// Поиск класса
        /// </summary>
        /// <param name="path">Путь к классу, имя тиа или глобальный идентификатор древовидного класса</param>
        /// <returns></returns>
        public override Class GetClass(string path)
        {
            // Class lookup is delegated to the owning class when there is one, so relative paths
            // resolve from that class.
            if (Class != null)
                return Class.GetClass(path);
            return base.GetClass(path);
        }

        /// <summary>
        /// Поиск класса
        /// </summary>
        /// <param name="path">Путь к классу, имя тиа или глобальный идентификатор древовидного класса</param>
        /// <param name="find_enywhere">Продолжать поиск после не нахождения класса внутри документа</param>
        /// <returns></returns>
        public override Class GetClass(string path, bool find_enywhere)
        {
            if (Class != null)
                return Class.GetClass(path, find_enywhere);
            return base.GetClass(path, find_enywhere);
        }

        /// <summary>
        /// Представление объекта в виде строки
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, Label "Code field" and Name "Code" give "Code field [Code]".
            return Label + " [" + Name + "]";
        }

        public override void Reset()
        {
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // The item's own cache is always cleared first; the depth then decides whether child
            // classes, methods and fields are also reset.
            Reset(goal);
            if (depth == ResetDepth.Childs)
            {
                ItemList i = new ItemList(Classes);
                i.AddRange(Methods);
                i.AddRange(Fields);
                // Childs resets each direct child only at the Self depth, so the reset stops one
                // level down.
                foreach (Item itm in i)
                    itm.Reset(ResetDepth.Self, goal);
            }
            else if (depth == ResetDepth.AllChilds)
            {
                ItemList i = new ItemList(Classes);
                i.AddRange(Methods);
                i.AddRange(Fields);
                // AllChilds passes the depth on, so the reset recurses through the whole subtree.
                foreach (Item itm in i)
                    itm.Reset(depth, goal);
            }
        }

        /// <summary>
        /// Сброс кэшированых значений полей
        /// </summary>
        private void Reset(ResetGoal goal)
        {
            // Only ResetGoal.All drops the cached path; other goals leave ItemPath as it was.
            if (goal == ResetGoal.All)
                _item_path = null;
        }

        /// <summary>
        /// Создание корневого узла
        /// </summary>
        internal virtual void CreateRoot()
        {
            // Creates the root node named by SectName and RootName, so subclasses must supply
            // non-empty names for this to be useful.
            ForceNamedRoot(SectName, RootName);
        }

        /// <summary>
        /// Сравнение двух объектов qualenix. Объекты считаются равными при совпадении Id
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Item itm = obj as Item;
            // When either side has no XML node, equality falls back to the base comparison.
            if (itm == null || itm.Root == null || Root == null) return base.Equals(obj);
            // Two items are also equal when their XML nodes share an ID, for example the same node
            // reached through different item objects.
            return base.Equals(obj) || Root.ID == itm.Root.ID;
        }

    }
}
