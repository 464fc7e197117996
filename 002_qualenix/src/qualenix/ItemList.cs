/*
 * Holds a keyed collection of Item objects that is itself an Item, so a group of items can stand
 * where a single item is expected. Each item is stored in a dictionary under a key chosen by
 * UniqueType (Id, Name or Label, FullId otherwise), and a second dictionary maps other addresses
 * to those keys so that repeated lookups skip the linear search in getItem. Positional access
 * walks the dictionary in its enumeration order, so the index, first and last items all depend on
 * that order. Properties such as ItemType, Owner and Methods are taken from the first item when
 * the list is not empty. Most reads and writes of the maps take the private SyncRoot lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Wintellect.PowerCollections;

namespace qualenix
{
    [ComVisible(false)]
    public sealed class ItemList :
        Item,
        IEnumerable,
        IEnumerable<Item>,
        ICollection
    {
        /// <summary>
        /// Содержит универсальное описание элементов коллекции.
        /// Предполагается, что в одной коллекции размещаются элементы одного типа.
        /// </summary>
        [ReadOnly(true)]
        [Browsable(false)]
        public UniqueType UniqueType { get; set; }

        private static readonly ItemList _empty = new ItemList();

        /// <summary>
        /// Пустой список. Используется для быстрой инициализации параметров процедур в качестве параметра по умолчанию.
        /// </summary>
        public static ItemList Empty
        {
            get { return _empty; }
        }

        /// <summary>
        /// Словарь объектов с индексом по ключу элемента
        /// </summary>
        private readonly Dictionary<string, Item> itemMap = new Dictionary<string, Item>();

        #region сортировка

        private class comparer : IComparer<Item>
        {
            public int Compare(Item x, Item y)
            {
                return x.Label.ToLower().CompareTo(y.Label.ToLower()) + (x.SortIndex - y.SortIndex);
            }
        }

        #endregion сортировка

        /// <summary>
        /// Alias map from an address to the key or FullId to look up next. getItem fills it after a
        /// successful scan, and AddKey fills it from names. Clear empties it together with itemMap.
        /// </summary>
        private readonly Dictionary<string, string> address_map = new Dictionary<string, string>();
        #region Свойства
        public bool IsEmpty
        {
            get { return this.Count == 0; }
        }

        public void Insert(int index, Item item)
        {
            Add(item);
        }

        /// <summary>
        /// The position counts keys in dictionary enumeration order, the same order used by the int
        /// indexer and IndexOf. An index out of range removes nothing. The method returns right
        /// after the removal, so the enumeration never moves on over the changed dictionary.
        /// </summary>
        public void RemoveAt(int index)
        {
            int i = -1;
            lock (this.SyncRoot)
            {
                foreach (var key in itemMap.Keys)
                {
                    if (++i == index)
                    {
                        this.itemMap.Remove(key);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Each positional access walks the keys from the start. A negative or too large index
        /// returns null on get and does nothing on set.
        /// </summary>
        public Item this[int index]
        {
            get
            {
                int i = -1;
                lock (this.SyncRoot)
                {
                    foreach (var key in itemMap.Keys)
                    {
                        if (++i == index)
                            return this.itemMap[key];
                    }
                }
                return null;
            }
            set
            {
                // The setter replaces the value stored under the key at that position and returns
                // at once, before the key enumeration advances again.
                int i = -1;
                lock (this.SyncRoot)
                {
                    foreach (var key in itemMap.Keys)
                    {
                        if (++i == index)
                        {
                            this.itemMap[key] = value;
                            return;
                        }
                    }
                }
            }
        }

        public int Count
        {
            get
            {
                lock (this.SyncRoot)
                    return this.itemMap.Count;
            }
        }

        [Browsable(false)]
        public static bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The alias map is cleared too, because its entries point at keys that no longer exist.
        /// </summary>
        public void Clear()
        {
            lock (this.SyncRoot)
            {
                this.itemMap.Clear();
                this.address_map.Clear();
            }
        }

        /// <summary>
        /// First checks for the same instance with ==. Failing that, any stored item whose key
        /// (under the current UniqueType) equals the argument's key counts as contained. A null
        /// item returns false.
        /// </summary>
        public bool Contains(Item item)
        {
            lock (this.SyncRoot)
            {
                foreach (Item v in this.itemMap.Values)
                {
                    if (item == v)
                        return true;
                }
                string key = GetKey(item);
                if (key == null)
                    return false;
                return this.itemMap.ContainsKey(key);
            }
        }

        /// <summary>
        /// Copies in dictionary enumeration order, starting at arrayIndex. The array needs room for
        /// Count items from that point.
        /// </summary>
        public void CopyTo(Item[] array, int arrayIndex)
        {
            lock (this.SyncRoot)
            {
                foreach (Item item in this.itemMap.Values)
                {
                    array[arrayIndex++] = item;
                }
            }
        }

        /// <summary>
        /// Removes by the key computed from the argument, not by reference, so a different stored
        /// object that shares the key is removed. A null item, or one with a null key, gives false.
        /// </summary>
        public bool Remove(Item item)
        {
            bool Result = false;
            lock (this.SyncRoot)
            {
                string key = GetKey(item);
                if (key != null)
                {
                    Result = this.itemMap.Remove(key);
                    if (Result && this.itemMap.Count == 0)
                        this.itemMap.Clear();
                }
            }
            return Result;
        }

        [Browsable(false)]
        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Private lock object exposed through SyncRoot. AddRange from another collection holds
        /// that collection's SyncRoot while each Add takes this one.
        /// </summary>
        private readonly Object sync_obj = new Object();

        [Browsable(false)]
        public object SyncRoot
        {
            get
            {
                return this.sync_obj;
            }
        }

        /// <summary>
        /// Only the typed CopyTo(Item[], int) and ToArray copy the contents; this non-generic form
        /// always throws.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        #endregion Свойства

        /// <summary>
        /// Yields the dictionary's values, so foreach visits the items in the same order as the int
        /// indexer.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (this.SyncRoot)
            {
                return this.itemMap.Values.GetEnumerator();
            }
        }

        IEnumerator<Item> IEnumerable<Item>.GetEnumerator()
        {
            lock (this.SyncRoot)
            {
                return this.itemMap.Values.GetEnumerator();
            }
        }
        private sealed class ItemListEnumerator : System.Collections.IEnumerator
        {
            private readonly Dictionary<string, Item> map;

            readonly private Dictionary<string, Item>.Enumerator
                enumerator;

            public object Current
            {
                get { return enumerator.Current.Value; }
            }

            internal ItemListEnumerator(Dictionary<string, Item> clone_map)
            {
                this.map = clone_map;
                this.enumerator = map.GetEnumerator();
            }

            public bool MoveNext()
            {
                return (enumerator.MoveNext());
            }

            public void Reset()
            {
                ((System.Collections.IEnumerator)enumerator).Reset();
            }
        }
        #region Свойства объекта list

        /// <summary>
        /// Taken from the first item only, so in a list of mixed types the first item decides the
        /// methods. An empty list falls back to Connection.
        /// </summary>
        public override ItemList Methods
        {
            get
            {
                return (Count > 0) ? this[0].Methods : this.Connection.Methods;
            }
        }
        #endregion Свойства объекта list

        #region Общие свойства Item
        [Browsable(true)]
        public override Item Owner
        {
            // Computed once and cached in _owner: the first item's Owner, or Connection when the
            // list is empty. Later changes to the list do not recompute it; only setOwner replaces
            // it.
            get
            {
                if (this._owner == null)
                    this._owner = (this.Count > 0) ? this[0].Owner : this.Connection;
                return _owner;
            }
        }
        /// <summary>
        /// The count as text, for example "3" for three items.
        /// </summary>
        public override string DisplayLabel
        {
            get
            {
                return this.Count.ToString();
            }
        }
        public override int ImageIndex
        {
            get
            {
                // Uses Owner's image, falling back to Connection's when Owner is null.
                return (Owner == null)
                    ? this.Connection.ImageIndex
                    : this.Owner.ImageIndex;
            }
        }

        /// <summary>
        /// The first item's type stands for the whole list, and None is returned when the list is
        /// empty.
        /// </summary>
        public override ItemType ItemType
        {
            get
            {
                if (this.Count == 0)
                    return ItemType.None;
                else
                    return this[0].ItemType;
            }
        }
        /// <summary>
        /// Returns a Russian plural label for the list's type, with "список" for an empty list.
        /// </summary>
        public override string TypeLabel
        {
            get
            {
                if (Count == 0)
                    return "список";
                switch (this.ItemType)
                {
                    case ItemType.Connection:
                        return "подключения";
                    case ItemType.Host:
                        return "хосты";
                    case ItemType.View:
                        return "представления";
                    case ItemType.Class:
                        return "классы";
                    case ItemType.Developer:
                        return "разработчики";
                    case ItemType.Index:
                        return "индексы";
                    case ItemType.Object:
                        return "объекты";
                    case ItemType.Method:
                        return "методы";
                    case ItemType.Role:
                        return "роли";
                    case ItemType.File:
                        return "файлы";
                    case ItemType.Dir:
                        return "папки";
                    case ItemType.Field:
                        return "поля";
                    case ItemType.XQuery:
                        return "запросы";
                    case ItemType.User:
                        return "пользователи";
                    case ItemType.Module:
                        return "модули";
                    case ItemType.Solution:
                        return "рабочие места";
                    case ItemType.Config:
                        return "конфигурации";
                    case ItemType.RootPart:
                        return "общие";
                    case ItemType.Organization:
                        return "базы";
                    case ItemType.WorkPart:
                        return "рабочие разделы";
                    case ItemType.DevPart:
                        return "разделы разработки";
                    case ItemType.SysPart:
                        return "системные разделы";
                    case ItemType.ArcPart:
                        return "архивные разделы";
                    case ItemType.Part:
                        return "разделы";
                    case ItemType.Domain:
                        return "домены";
                    case ItemType.Item:
                        return "элементы";
                    default:
                        // Derives a plural from the first item's own type label by its last
                        // letter. "я", "а" or "ь" becomes "и" (запись → записи), "е" becomes "я"
                        // (поле → поля), and any other ending gets "ы" (отчёт → отчёты).
                        string list_type_label = this[0].TypeLabel.ToLower();
                        if (list_type_label.EndsWith("я") || list_type_label.EndsWith("а") || list_type_label.EndsWith("ь"))
                        {
                            list_type_label = list_type_label.Remove(list_type_label.Length - 1) + "и";
                        }
                        else if (list_type_label.EndsWith("е"))
                        {
                            list_type_label = list_type_label.Remove(list_type_label.Length - 1) + "я";
                        }
                        else
                        {
                            list_type_label += "ы";
                        }
                        return list_type_label;
                }
            }
        }

        #endregion Общие свойства Item
        #region Коллекционные свойства объекта list

        public override bool IsList { get { return true; } }

        /// <summary>
        /// Copies the values under the lock, then sorts the copy outside it by SortIndex and then
        /// Label. The new List is returned, so changing it does not affect this list.
        /// </summary>
        [Browsable(false)]
        public ICollection Sorted
        {
            get
            {
                List<Item> list_to_sort = new List<Item>();
                lock (this.SyncRoot)
                {
                    list_to_sort.AddRange(this.itemMap.Values);
                }
                list_to_sort = list_to_sort.OrderBy(x => x.SortIndex).ThenBy(x => x.Label).ToList();
                return list_to_sort;
            }
        }
        /// <summary>
        /// First in dictionary enumeration order, not in Sorted order. Null when the list is empty.
        /// </summary>
        [Browsable(false)]
        public Item FirstItem
        {
            get
            {
                return (this.Count > 0) ? this[0] : null;
            }
        }

        /// <summary>
        /// Needs a full walk of the keys to reach position Count - 1.
        /// </summary>
        [Browsable(false)]
        public Item LastItem
        {
            get
            {
                return (this.Count > 0) ? this[this.Count - 1] : null;
            }
        }

        /// <summary>
        /// Always "(n)" for n items, for example "(2)". Assigned values are discarded.
        /// </summary>
        public override string Label
        {
            get { return "(" + Count + ")"; }
            set { }
        }

        /// <summary>
        /// The lowest AccessLevel among the items that are not null and not disposed. It starts
        /// from Admin, so an empty list, or one holding only disposed items, reports Admin. For
        /// items at two levels, the lower one wins.
        /// </summary>
        public override AccessLevel AccessLevel
        {
            get
            {
                AccessLevel result = AccessLevel.Admin;
                lock (this.SyncRoot)
                {
                    foreach (Item item in this.itemMap.Values)
                    {
                        if (item != null && !item.IsDisposed && item.AccessLevel < result)
                            result = item.AccessLevel;
                    }
                }
                return result;
            }
        }

        #endregion Коллекционные свойства объекта list

        #region Конструкторы

        public ItemList() { }

        /// <summary>
        /// Groups items by ItemType into lines of the form "\n&lt;type label&gt;: &lt;value&gt;",
        /// so any non-empty result starts with a newline and an empty list yields "". A type seen
        /// once shows its item's DisplayLabel.
        /// </summary>
        public override string Description
        {
            get
            {

                Dictionary<ItemType, string> types = new Dictionary<ItemType, string>();
                foreach (Item item in this)
                {
                    if (!types.ContainsKey(item.ItemType)) types.Add(item.ItemType, item.DisplayLabel);
                    else
                    {
                        // On a repeat the stored text is parsed as a count. A non-numeric label
                        // such as "x" parses as nothing, so count is set to 1 and becomes 2, and a
                        // third item of that type gives 3.
                        int count;
                        if (!int.TryParse(types[item.ItemType], out count))
                            count = 1;
                        count++;
                        types[item.ItemType] = count.ToString();
                    }
                }

                StringBuilder result = new StringBuilder();

                foreach (ItemType item_type in types.Keys)
                {
                    result.Append('\n');
                    result.Append(Types.getLabel(item_type));
                    result.Append(": ");
                    result.Append(types[item_type]);
                }

                return result.ToString();

            }
        }
        #region конструкторы

        /// <summary>
        /// Sets the key rule before any item is added, so all later keys follow it.
        /// </summary>
        public ItemList(UniqueType unique_type)
            : this()
        {
            this.UniqueType = unique_type;
        }

        /// <summary>
        /// Copies the source's UniqueType before adding, so the source's items keep the same keys
        /// here.
        /// </summary>
        public ItemList(ItemList source)
            : this()
        {
            if (source == null)
                return;
            this.UniqueType = source.UniqueType;
            AddRange(source);
        }

        /// <summary>
        /// Keeps the default UniqueType, unlike the ItemList overload, and adds each element
        /// through Add.
        /// </summary>
        public ItemList(System.Collections.ICollection source)
            : this()
        {
            if (source == null)
                return;
            AddRange(source);
        }

        /// <summary>
        /// An ItemList passed here is flattened into its items by Add.
        /// </summary>
        public ItemList(Item item)
            : this()
        {
            Add(item);
        }
        #endregion конструкторы


        ~ItemList()
        {
        }
        /// <summary>
        /// Reports the count together with the type of the first enumerated item, for example "list
        /// of [2] " followed by that type, or "empty".
        /// </summary>
        public override string ToString()
        {
            foreach (Item item in this)
                return "list of [" + this.Count + "] " + item.ItemType;
            return "empty";
        }

        #endregion Конструкторы

        #region Методы объекта list

        #region Добавление элемента
        /// <summary>
        /// Defaults to replacing an existing item that has the same key.
        /// </summary>
        public void Add(Item item)
        {
            Add(item, true);
        }
        public void Add(Item item, bool replace)
        {
            // Null or disposed items are ignored without error.
            if (item == null || item.IsDisposed)
                return;

            // A nested list is not stored as one entry; its items are merged one by one with the
            // same replace flag.
            if (item is ItemList)
            {
                AddRange((ItemList)item, replace);
                return;
            }

            // The key depends on the current UniqueType, so changing UniqueType after items are
            // added leaves the old keys in place.
            string key = GetKey(item);
            lock (this.SyncRoot)
                if (!this.itemMap.ContainsKey(key))
                {
                    this.itemMap.Remove(key);
                    this.itemMap.Add(key, item);
                }
                else
                {
                    // When replace is false, the item already stored under that key is kept and
                    // the new one is dropped.
                    if (replace)
                        this.itemMap[key] = item;
                }
        }

        /// <summary>
        /// Maps the item to its dictionary key by UniqueType. Any value not listed falls to FullId.
        /// </summary>
        private string GetKey(Item item)
        {
            if (item == null) return null;
            switch (UniqueType)
            {
                case UniqueType.Id:
                    return item.Id;
                case UniqueType.Name:
                    return item.Name;
                case UniqueType.Label:
                    return item.Label;
                default:
                case UniqueType.FullId:
                    return item.FullId;
            }
        }
        #endregion Добавление элемента
        /// <summary>
        /// Resolves an address in three steps: exact key lookup, then the alias map (followed
        /// recursively), then a linear scan over the items. A successful scan is stored as an
        /// alias, so repeating the same address takes the fast path next time. Null or empty gives
        /// null.
        /// </summary>
        public Item getItem(string address)
        {
            lock (this.SyncRoot)
            {
                if (string.IsNullOrEmpty(address)) return null;
                address = address.Replace("qualenix://", string.Empty);
                Item result;
                if (itemMap.TryGetValue(address, out result))
                    return result;
                string map_addr;
                if (address_map.TryGetValue(address, out map_addr))
                    return getItem(map_addr);

                // The form of the address picks a second comparison rule. A colon after the first
                // character means FullId. With no such colon, a 15-character address is treated as
                // an Id. Otherwise the list's own UniqueType is used.
                int p = address.LastIndexOf(':');
                UniqueType utype = this.UniqueType;
                if (p > 0)
                    utype = UniqueType.FullId;
                else if (address.Length == 15)
                    utype = UniqueType.Id;
                ItemType search_type = ItemType.Item;
                // With a colon, the character just before it is turned into an item type by
                // Types.char2type. Requiring p > 0 keeps address[p - 1] in range.
                if (p > 0)
                    search_type = Types.char2type(address[p - 1].ToString());
                foreach (string key in this.itemMap.Keys)
                {
                    Item item = this.itemMap[key];
                    // ItemType is tested as bit flags: items sharing no bit with search_type are
                    // skipped.
                    if ((item.ItemType & search_type) == 0)
                        continue;
                    bool found;
                    // The list's own UniqueType is tried first. Label has no case here, so a
                    // Label-keyed list only matches in this scan through the rule chosen from the
                    // address.
                    switch (this.UniqueType)
                    {
                        case UniqueType.Name:
                            found = address.Equals(item.Name);
                            break;
                        case UniqueType.Id:
                            found = address.Equals(item.Id);
                            break;
                        case UniqueType.FullId:
                            found = address.Equals(item.FullId);
                            break;
                        default:
                            found = false;
                            break;
                    }
                    if (!found)
                    {
                        // The second comparison happens only when the rule from the address
                        // differs from the list's own rule, so the same test is never repeated.
                        if (this.UniqueType.Equals(utype))
                            continue;
                        switch (utype)
                        {
                            case UniqueType.Label:
                                continue;
                            case UniqueType.Name:
                                found = address.Equals(item.Name);
                                break;
                            case UniqueType.Id:
                                found = address.Equals(item.Id);
                                break;
                            case UniqueType.FullId:
                                found = address.Equals(item.FullId);
                                break;
                            default:
                                continue;
                        }
                        if (!found)
                            continue;
                    }

                    // Remembers address → key so that the next call is served by the alias map. An
                    // address already in the map returned earlier, so this Add never meets a
                    // duplicate.
                    if (!string.IsNullOrEmpty(address) && !string.IsNullOrEmpty(key))
                        address_map.Add(address, key);
                    return item;
                }
                return null;
            }
        }

        /// <summary>
        /// Every "@" is removed from the address before it is resolved through getItem. Null or
        /// empty gives null.
        /// </summary>
        public Item this[string address]
        {
            get
            {
                if (string.IsNullOrEmpty(address))
                    return null;
                address = address.Replace("@", string.Empty);
                Item result = getItem(address);
                if (result == null)
                    result = null;
                return result;
            }
        }

        /// <summary>
        /// Allocates Count slots, skips null and disposed items, and shrinks the array when any
        /// were skipped. With 5 items of which 1 is disposed, the result has length 4.
        /// </summary>
        public Item[] ToArray()
        {
            lock (this.SyncRoot)
            {
                Item[] res = new Item[this.Count];
                int i = 0;
                foreach (Item item in this.itemMap.Values)
                {
                    if (item != null && !item.IsDisposed)
                        res[i++] = item;
                }
                if (i != this.Count)
                    Array.Resize(ref res, i);
                return res;
            }
        }

        /// <summary>
        /// Like ToArray, but also drops items that are not of type T, for example keeping 2 of 5
        /// items, and shrinks the array to match.
        /// </summary>
        public T[] ToArray<T>() where T : Item
        {
            lock (this.SyncRoot)
            {

                T[] res = new T[this.Count];
                int i = 0;
                foreach (Item item in this.itemMap.Values)
                {
                    if (item != null && item is T && !item.IsDisposed)
                        res[i++] = item as T;
                }
                if (i != this.Count)
                    Array.Resize(ref res, i);
                return res;
            }
        }

        /// <summary>
        /// Checks only the keys and the alias map, without the scan getItem does, so an address
        /// that getItem would find by scanning can still give false here.
        /// </summary>
        public bool ContainsKey(string address)
        {
            lock (this.SyncRoot)
            {
                if (!string.IsNullOrEmpty(address))
                {
                    if (this.itemMap.ContainsKey(address) || this.address_map.ContainsKey(address))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Calls Remove on each live item through a copied array rather than the live map, so the
        /// map may change during those calls. Always returns true.
        /// </summary>
        public override bool Remove()
        {
            Item[] items = ToArray();
            if (items != null && items.Length > 0)
            {
                foreach (Item item in items)
                {
                    if (item != null && !item.IsDisposed)
                        item.Remove();
                }
            }
            return true;
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;
        }

        /// <summary>
        /// Matches by Id, not by key or reference, and returns the position in enumeration order,
        /// consistent with the int indexer. Disposed items count toward positions but never match.
        /// Returns -1 when nothing matches, or when the argument is null or disposed.
        /// </summary>
        public int IndexOf(Item item)
        {
            if (item == null || item.IsDisposed)
                return -1;
            int i = 0;
            lock (this.SyncRoot)
                foreach (Item my_item in this.itemMap.Values)
                {
                    if (my_item != null && !my_item.IsDisposed && my_item.Id == item.Id)
                        return i;
                    i++;
                }
            return -1;
        }

        /// <summary>
        /// Holds the source's SyncRoot while adding, and each Add replaces any existing item that
        /// has the same key.
        /// </summary>
        public void AddRange(System.Collections.ICollection new_list)
        {
            if (new_list == null)
                return;
            lock (new_list.SyncRoot)
                foreach (Item item in new_list)
                    Add(item);
        }

        public void AddRange(ICollection<Item> new_list)
        {
            if (new_list == null)
                return;
            foreach (Item item in new_list)
                Add(item);
        }
        /// <summary>
        /// Replaces existing items with the same key, and takes this overload in preference to the
        /// ICollection one for ItemList arguments.
        /// </summary>
        public void AddRange(ItemList new_list)
        {
            AddRange(new_list, true);
        }
        public void AddRange(Item[] new_list)
        {
            if (new_list == null)
                return;
            foreach (Item item in new_list)
                Add(item);
        }

        /// <summary>
        /// Names of live items, with duplicates removed through the PowerCollections Set.
        /// </summary>
        public string[] ToNames()
        {
            Set<string> res = new Set<string>();
            lock (this.SyncRoot)
            {
                foreach (Item item in this.itemMap.Values)
                {
                    if (item != null && !item.IsDisposed)
                        res.Add(item.Name);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Resolves through the string indexer and returns null when nothing is found or the item
        /// is not a File.
        /// </summary>
        public File getFile(string file_name)
        {
            return this[file_name] as File;
        }

        /// <summary>
        /// Holds the source list's lock while each Add takes this list's lock, so the source cannot
        /// change during the copy.
        /// </summary>
        public void AddRange(ItemList list, bool replace)
        {
            if (list == null)
                return;
            lock (list.SyncRoot)
                foreach (Item item in list)
                    Add(item, replace);
        }

        /// <summary>
        /// Registers key as an alias for res.FullId, removing any earlier alias first so that
        /// Dictionary.Add does not throw on a repeated key. getItem then looks that FullId up as a
        /// key, which hits directly when the list is keyed by FullId and otherwise goes through the
        /// scan.
        /// </summary>
        internal void AddKey(string key, Item res)
        {
            lock (this.SyncRoot)
            {
                this.address_map.Remove(key);
                this.address_map.Add(key, res.FullId);
            }
        }

        /// <summary>
        /// Tries the name as given, then the form returned by Utils.DecodeMethodName. When the
        /// decoded form matches, the original name is saved as an alias, so the next lookup with it
        /// succeeds directly. Returns null when the item found is not a Method.
        /// </summary>
        internal Method getMethod(string name)
        {
            Item item = getItem(name);
            if (item == null)
            {
                string new_name = Utils.DecodeMethodName(name);
                item = getItem(new_name);
                if (item != null) AddKey(name, item);
            }
            return item as Method;
        }

        /// <summary>
        /// After the key and alias check fails, scans every item comparing Id, so an Id is found
        /// even when the list is keyed by something else.
        /// </summary>
        public bool ContainsId(string id)
        {
            if (ContainsKey(id))
                return true;
            lock (this.SyncRoot)
            foreach (Item item in this)
            {
                if (item.Id == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds to this list the methods from methods that apply to item, keeping any entry already
        /// present. Null arguments do nothing.
        /// </summary>
        internal void AddMethods(Item item, ItemList methods)
        {
            if (methods == null || item == null)
                return;
            try
            {
                // The runnable or view check applies only when item is not a Class.
                bool need_check_runable = (item as Class) == null;
                foreach (Method method in methods)
                {
                    // A method whose Name is already a key or alias here is skipped, so the first
                    // method with a given name wins.
                    if (ContainsKey(method.Name)) continue;
                    // item is passed as a StructureItem, which is null when item is not one.
                    if (!method.allowPartType(item as StructureItem)) continue;
                    if (need_check_runable)
                    {
                        if (!(method.CheckRunableItem(item) ||
                           method.CheckViewItem(item)))
                            continue;
                    }
                    // For a Class, a method owned by another item is cloned with the class, so the
                    // entry added here refers to this class.
                    var m_item = (item is Class && method.Owner != item)
                        ? method.Clone(item)
                        : method;
                    Add(m_item, false);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed cast of an element to Method, ends the loop
                // and goes to showException; methods added before it stay in the list.
                showException(e);
            }

        }
        /// <summary>
        /// Overrides the cached Owner, which is otherwise computed once from the first item or
        /// Connection.
        /// </summary>
        public void setOwner(Item newOwner)
        {
            _owner = newOwner;
        }
        #endregion Методы объекта list
    }

}
