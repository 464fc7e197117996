/*
 * Static lookups that turn ItemType and ItemDropMode values into Russian captions, image indexes,
 * one-letter codes and upper-case type names, and that decide which drop actions a drag between
 * two item types offers. None of the methods keeps state; each takes an enum value and returns a
 * string, index or list. allowDropMode picks the allowed ItemDropMode values, and getDropLabel and
 * getActionImageIndex turn each of them into a caption and an icon. getPrefix and char2type
 * convert between ItemType and one-letter codes, and getFields splits a combined flag value into
 * its member values by reflection.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace qualenix
{
    /// <summary>
    /// Holds no fields, so every method can be called in any order and from anywhere.
    /// </summary>
    public static class Types
    {
        /// <summary>
        /// Covers all six drop modes with Russian captions; any other value gives an empty string
        /// rather than null.
        /// </summary>
        public static string getDropLabel(ItemDropMode action)
        {
            if (action == ItemDropMode.Move) { return "Переместить"; }
            if (action == ItemDropMode.Copy) { return "Копировать всё"; }
            if (action == ItemDropMode.Link) { return "Установить ссылку"; }
            if (action == ItemDropMode.Inherit) { return "Наследовать"; }
            if (action == ItemDropMode.Apply) { return "Назначить"; }
            if (action == ItemDropMode.CopySelect) { return "Копировать с выбором"; }
            return string.Empty;
        }
        /// <summary>
        /// The result depends on the source and destination types, and curLocation is read only
        /// when a Module is dropped on an Organization. A new list is built on each call, so the
        /// caller may change it. Any pair not listed below, for example an Object dropped on a
        /// Field, returns an empty list and never null.
        /// </summary>
        public static List<ItemDropMode> allowDropMode(ItemType curLocation, ItemType source, ItemType destination)
        {
            List<ItemDropMode> actions = new List<ItemDropMode>();
            if (source == ItemType.Module)
            {
                if (destination == ItemType.Organization)
                {
                    // For a Module dropped on an Organization from within RootPart or PublicPart,
                    // only Copy is offered. From any other location, Move is offered as well.
                    if((curLocation == ItemType.RootPart) || (curLocation == ItemType.PublicPart))
                    {
                        actions.Add(ItemDropMode.Copy);
                    }
                    else
                    {
                        actions.Add(ItemDropMode.Copy);
                        actions.Add(ItemDropMode.Move);
                    }
                }
                else if(destination == ItemType.PublicPart || destination == ItemType.RootPart)
                {
                    // When the destination is itself a root or public part, Move is never offered.
                    // Copy with selection is offered in its place.
                    actions.Add(ItemDropMode.Copy);
                    actions.Add(ItemDropMode.CopySelect);
                }
                else if (
                    destination == ItemType.DevPart ||
                    destination == ItemType.Class ||
                    destination == ItemType.Config ||
                    destination == ItemType.Developer ||
                    destination == ItemType.Category
                    )
                {
                    actions.Add(ItemDropMode.Copy);
                    actions.Add(ItemDropMode.Move);
                }
            }
            else if ((source == ItemType.Object) && (destination == ItemType.Class))
            {
                actions.Add(ItemDropMode.Copy);
            }
            else if (source == ItemType.Class)
            {
                if (destination == ItemType.Module || 
                    destination == ItemType.Organization || 
                    destination == ItemType.Class)
                {
                    // Class onto Module, Organization or Class is the only Class case that offers
                    // all three of Copy, CopySelect and Move.
                    actions.Add(ItemDropMode.Copy);
                    actions.Add(ItemDropMode.CopySelect);
                    actions.Add(ItemDropMode.Move);
                }
                else if (destination == ItemType.Solution || 
                    destination == ItemType.Config)
                {
                    actions.Add(ItemDropMode.Copy);
                    actions.Add(ItemDropMode.Move);
                }
                else if (destination == ItemType.Category)
                {
                    actions.Add(ItemDropMode.Move);
                }
                else if (destination == ItemType.Field)
                {
                    // Dropping a Class on a Field gives just Apply. This is the only branch that
                    // produces Apply.
                    actions.Add(ItemDropMode.Apply);
                }
            }
            else if (source == ItemType.Field)
            {
                if (destination == ItemType.Class || 
                    destination == ItemType.Field ||
                    destination == ItemType.Config ||
                    destination == ItemType.Organization || 
                    destination == ItemType.Developer ||
                    destination == ItemType.Category)
                {
                    actions.Add(ItemDropMode.Copy);
                    actions.Add(ItemDropMode.Move);
                }
            }
            else if (source == ItemType.Organization)
            {
                if (destination == ItemType.Solution ||
                    destination == ItemType.Config || 
                    destination == ItemType.Class || 
                    destination == ItemType.WorkPart ||
                    destination == ItemType.Category ||
                    destination == ItemType.Developer
                    )
                {
                    // An Organization dropped on these types may only be copied. The next branch
                    // adds CopySelect only when the destination is another Organization.
                    actions.Add(ItemDropMode.Copy);
                }
                else if (destination == ItemType.Organization)
                {
                    actions.Add(ItemDropMode.Copy);
                    actions.Add(ItemDropMode.CopySelect);
                }
            }

            return actions;
        }
        /// <summary>
        /// ClassView and OnlyClassView combine the Class icon with a Link overlay, and DomainView
        /// does the same with the Domain icon. Executable joins Gear and Method with
        /// JoinImageMode.BottomRight. Any type not listed, such as Base, View or PublicPart, falls
        /// through to the Qualenix icon.
        /// </summary>
        public static int getIcon(ItemType type)
        {
            switch (type)
            {
                case ItemType.ClassView: case ItemType.OnlyClassView: return Images.GetImageIndex(Icons.Class, Icons.Link);
                case ItemType.Class: return Images.GetImageIndex(Icons.Class);
                case ItemType.Solution: return Images.GetImageIndex(Icons.Solution);
                case ItemType.Executable: return Images.GetImageIndex(JoinImageMode.BottomRight, Icons.Gear, Icons.Method);
                case ItemType.Index: return Images.GetImageIndex(Icons.Index);
                case ItemType.Connection: return Images.GetImageIndex(Icons.Qualenix);
                case ItemType.Host: return Images.GetImageIndex(Icons.Host);
                case ItemType.Module: return Images.GetImageIndex(Icons.Method);
                case ItemType.Organization: return Images.GetImageIndex(Icons.House);
                case ItemType.Dir: return Images.GetImageIndex(Icons.Folder);
                case ItemType.Object: return Images.GetImageIndex(Icons.Object);
                case ItemType.Method: return Images.GetImageIndex(Icons.Method);
                case ItemType.Role: return Images.GetImageIndex(Icons.Role);
                case ItemType.User: return Images.GetImageIndex(Icons.User);
                case ItemType.XQuery: return Images.GetImageIndex(Icons.XQuery);
                case ItemType.Developer: return Images.GetImageIndex(Icons.Developer);
                case ItemType.Config: return Images.GetImageIndex(Icons.Config);
                case ItemType.WorkPart: return Images.GetImageIndex(Icons.Work);
                case ItemType.DevPart: return Images.GetImageIndex(Icons.Developer);
                case ItemType.SysPart: return Images.GetImageIndex(Icons.System);
                case ItemType.ArcPart: return Images.GetImageIndex(Icons.Table);
                case ItemType.Field: return Images.GetImageIndex(Icons.Field);
                case ItemType.RootPart: return Images.GetImageIndex(Icons.Global);
                case ItemType.Part: return Images.GetImageIndex(Icons.Domain);
                case ItemType.File: return Images.GetImageIndex(Icons.File);
                case ItemType.Domain: return Images.GetImageIndex(Icons.Domain);
                case ItemType.Item: return Images.GetImageIndex(Icons.Qualenix);
                case ItemType.DomainView: return Images.GetImageIndex(Icons.Domain, Icons.Link);
            }
            return Images.GetImageIndex(Icons.Qualenix);
        }
        /// <summary>
        /// Types without their own branch, such as User or WorkPart, get the generic caption
        /// "элемент". ClassView and OnlyClassView share one caption.
        /// </summary>
        public static string getLabel(ItemType select_type)
        {
            if (select_type == ItemType.Connection) { return "коннект"; }
            else if (select_type == ItemType.Host) { return "хост"; }
            else if (select_type == ItemType.Object) { return "объект"; }
            else if (select_type == ItemType.Field) { return "поле"; }
            else if (select_type == ItemType.Index) { return "индекс"; }
            else if (select_type == ItemType.Method) { return "метод"; }
            else if (select_type == ItemType.Role) { return "роль"; }
            else if (select_type == ItemType.File) { return "файл"; }
            else if (select_type == ItemType.Dir) { return "папка"; }
            else if (select_type == ItemType.Developer) { return "разработчик"; }
            else if (select_type == ItemType.ClassView || select_type == ItemType.OnlyClassView) { return "ссылка на класс"; }
            else if (select_type == ItemType.DomainView) { return "ссылка на домен"; }
            else if (select_type == ItemType.Domain) { return "домен"; }
            else if (select_type == ItemType.Class) { return "класс"; }
            else if (select_type == ItemType.XQuery) { return "запрос"; }
            else if (select_type == ItemType.Part) { return "раздел"; }
            else if (select_type == ItemType.Module) { return "модуль"; }
            else if (select_type == ItemType.Organization) { return "база"; }
            else if (select_type == ItemType.Solution) { return "рабочее место"; }
            else if (select_type == ItemType.Config) { return "конфигурация"; }
            else if (select_type == ItemType.DevPart) { return "раздел разработки"; }
            else if (select_type == ItemType.Base) { return "база данных"; }
            else if (select_type == ItemType.Executable) { return "серверный метод"; }
            return "элемент";
        }
        /// <summary>
        /// The comparison is exact and case-sensitive, and only eleven codes are recognised. "D"
        /// always maps back to Domain, even though getPrefix gives "D" to many types, so
        /// Organization turned into a code and back comes out as Domain. The codes "A" and "V" from
        /// getPrefix, lower-case letters and null all return Item.
        /// </summary>
        public static ItemType char2type(string s)
        {
            if (s == "H") { return ItemType.Host; }
            else if (s == "D") { return ItemType.Domain; }
            else if (s == "C") { return ItemType.Class; }
            else if (s == "O") { return ItemType.Object; }
            else if (s == "I") { return ItemType.Index; }
            else if (s == "F") { return ItemType.File; }
            else if (s == "M") { return ItemType.Method; }
            else if (s == "U") { return ItemType.User; }
            else if (s == "R") { return ItemType.Role; }
            else if (s == "Q") { return ItemType.XQuery; }
            else if (s == "B") { return ItemType.Base; }
            return ItemType.Item;
        }
        /// <summary>
        /// Only these five types have an upper-case name; every other type returns an empty string.
        /// </summary>
        public static string getType(ItemType type)
        {
            if (type == ItemType.Organization) { return "ORGANIZATION"; }
            else if (type == ItemType.Solution) { return "SOLUTION"; }
            else if (type == ItemType.Config) { return "CONFIGURATION"; }
            else if (type == ItemType.Developer) { return "DEVELOPER"; }
            else if (type == ItemType.Module) { return "MODULE"; }
            return string.Empty;
        }
        /// <summary>
        /// Unlike getIcon, this uses Images.getIndex with a single icon. A drop mode outside the
        /// six handled here returns -1, so callers must check for it before using the value as an
        /// index.
        /// </summary>
        public static int getActionImageIndex(ItemDropMode action)
        {
            if (action == ItemDropMode.Inherit)
            {
                return Images.getIndex(Icons.Parent);
            }
            else if (action == ItemDropMode.Apply)
            {
                return Images.getIndex(Icons.Field);
            }
            else if (action == ItemDropMode.Move)
            {
                return Images.getIndex(Icons.Move);
            }
            else if (action == ItemDropMode.Copy)
            {
                return Images.getIndex(Icons.Copy);
            }
            else if (action == ItemDropMode.Link)
            {
                return Images.getIndex(Icons.Link);
            }
            else if (action == ItemDropMode.CopySelect)
            {
                return Images.getIndex(Icons.Custimize);
            }
            return -1;
        }
        /// <summary>
        /// Возвращает код для идентификации типа объекта в объекте базы данных
        /// </summary>
        /// <param name="type">Тип объекта</param>
        /// <returns>Код объекта</returns>
        public static string getPrefix(ItemType type)
        {

            // Several types share one code. Organization, Solution, Config, Module, Domain,
            // Developer, DomainView and every part kind all give "D", ClassView shares "C" with
            // Class, and Dir shares "F" with File. Types missing from the switch, such as
            // Connection, Executable or OnlyClassView, give an empty string.
            switch (type)
            {
                case ItemType.Host: return "H";
                case ItemType.ClassView: case ItemType.Class: return "C";
                case ItemType.Organization:
                case ItemType.Solution: 
                case ItemType.Config: 
                case ItemType.Module: 
                case ItemType.Domain: return "D";
                case ItemType.View: return "V";
                case ItemType.Object: return "O";
                case ItemType.Field: return "A";
                case ItemType.Index: return "I";
                case ItemType.Method: return "M";
                case ItemType.File: case ItemType.Dir: return "F";
                case ItemType.Role: return "R";
                case ItemType.User: return "U";
                case ItemType.Developer: return "D";
                case ItemType.XQuery: return "Q";
                case ItemType.Base: return "B";
                case ItemType.DomainView: case ItemType.Part:
                case ItemType.RootPart: case ItemType.WorkPart: case ItemType.DevPart:
                case ItemType.SysPart: case ItemType.ArcPart: case ItemType.PublicPart: { return "D"; }
            }
            return string.Empty;
        }
        public static string getPrefix(Item item)
        {
            // Dereferences item directly, so a null item throws NullReferenceException.
            return getPrefix(item.ItemType);
        }
        /// <summary>
        /// Возвращает список значений типов из флагового
        /// </summary>
        /// <param name="type">Значение типа</param>
        /// <returns>Список значений типов</returns>
        public static List<ItemType> getFields(ItemType type)
        {
            // Stays null until the first component is found. The check after the loop replaces a
            // null or empty list.
            List<ItemType> array = null;
            foreach(System.Reflection.FieldInfo field in typeof(ItemType).GetFields())
            {
                // For an enum, GetFields also returns the instance field value__, which is marked
                // as a special name. Skipping it leaves only the declared members, whose static
                // values are then read.
                if((field != null) && (!field.IsSpecialName))
                {
                    ItemType val = (ItemType)field.GetValue(field);
                    // A member counts when it is non-zero, smaller than type, shares bits with
                    // type, and its overlap with type cannot itself be split further. The
                    // recursion always ends, because type & val is at most val, which is below
                    // type. Example with members 1, 4 and 5 and type 5: members 1 and 4 pass, each
                    // splitting only into itself, while 5 fails the type > val test, so the result
                    // is [1, 4].
                    if ((val > 0) && (type > val) && ((type & val) != 0) && (getFields(type & val).Count <= 1))
                    {
                        if (array == null) { array = new List<ItemType>(); }
                        if (!array.Contains(type & val)) { array.Add(val); }
                    }
                    
                }
            }
            // A single-bit value, or one that no smaller member overlaps, comes back as a
            // one-element list holding type itself. This is what the recursive Count <= 1 test
            // relies on.
            if ((array == null) || (array.Count == 0))
            {
                array = new List<ItemType>();
                array.Add(type);
            }
            // Sorts by the underlying numeric values, so components come back in ascending flag
            // order whatever order reflection returns the fields in.
            array.Sort();
            return array;
        }
    }
}
