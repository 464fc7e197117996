/*
 * SearchOption ties one Field to a user-entered value and renders that value as the search key
 * that ObjectFinder puts into XQuery. SearchOptions keeps these options in a SortedDictionary
 * keyed by the field's FullPath, so enumeration, Paths and the path hash all follow path order.
 * ObjectFinder reads Fields, Paths, the indexer and Contains to build its queries, and names its
 * index after the hash of the paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace qualenix.Finder
{
    /// <summary>
    /// Опции поиска для одного поля.
    /// Хранит информацию о конкретном столбце (тип и название)
    /// и об искомом значении для него
    /// </summary>
    public class SearchOption
    {
        /// <summary>
        /// Cоздает экземпляр класса с информацией о конкретном столбце
        /// </summary>
        /// <param name="field">Поле</param>
        public SearchOption(Field field)
        {
            this.f = field;
        }

        /// <summary>Поле</summary>
        private Field f;

        /// <summary>Поле</summary>
        public Field Field
        {
            get { return this.f; }
        }

        /// <summary>
        /// Имя поля
        /// </summary>
        public string FieldName
        {
            get { return this.f.Name; }
        }

        /// <summary>
        /// Значение
        /// </summary>
        private object value;

        /// <summary>
        /// Значение поля
        /// </summary>
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Искомая строка
        /// </summary>
        public string SearchKey
        {
            get
            {
                // Null and DBNull give an empty key, which ObjectFinder.GetXPath treats as no
                // condition for the field.
                if (this.value == null || this.value == DBNull.Value)
                    return string.Empty;

                string src;
                switch (this.Field.Type)
                {
                    case "Число":
                        // The value must be a boxed decimal exactly or the cast throws
                        // InvalidCastException. Invariant culture keeps the dot separator, so
                        // 1234.5 stays 1234.5.
                        src = ((decimal)this.value).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "ДатаВремя":
                        // Produces the yyyy-MM-dd text that ObjectFinder.GetSelectDateTime
                        // compares against.
                        src = ((DateTime)this.value).ToString("yyyy-MM-dd");
                        break;
                    default:
                        // Other values are upper-cased to match the upper-case() the index applies
                        // to attributes, so abc is searched as ABC.
                        src = this.value.ToString().ToUpper();
                        break;
                }

                return src;
            }
        }

        /// <summary>
        /// XPath
        /// </summary>
        public string XPath
        {
            get { return this.f.FullPath; }
        }

        /// <summary>
        /// Распарсить строку на несколько
        /// </summary>
        /// <param name="keys">Ключи для парсинга</param>
        public static string[] GetSelectedValues(string keys)
        {
            // Null or empty input gives null, not an empty array.
            if (string.IsNullOrEmpty(keys))
                return null;

            List<string> param = new List<string>();
            // Each match takes optional leading whitespace and the text up to the next semicolon.
            // Empty or blank pieces are dropped after trimming, so " a ; ;b" gives a and b.
            for (Match m = Regex.Match(keys, @"\s*(?<key>[^;]*)"); m.Success; m = m.NextMatch())
            {
                string value = m.Groups["key"].Value.Trim();
                if (!string.IsNullOrWhiteSpace(value))
                    param.Add(value);
            }

            return param.ToArray();
        }
    }

    /// <summary>Опции поиска</summary>
    public class SearchOptions : System.Collections.ICollection
    {
        /// <summary>Карта-словарь, хранит информаицию об опциях каждого поля</summary>
        protected System.Collections.Generic.SortedDictionary<string, SearchOption> map;

        /// <summary>Колекция выбранных полей</summary>
        public ItemList Fields
        {
            get
            {
                // A new ItemList is built on every read, so callers may add to it without changing
                // this collection.
                ItemList fields = new ItemList();
                foreach (SearchOption value in this.map.Values)
                {
                    fields.Add(value.Field);
                }

                return fields;
            }
        }

        /// <summary>Пути возможных опций</summary>
        public System.Collections.ICollection Paths
        {
            get
            {
                // A live view of the keys, in sorted path order.
                return this.map.Keys;
            }
        }

        /// <summary>
        /// Доступ к объектам по ключу
        /// </summary>
        public SearchOption this[string fullPath]
        {
            get
            {
                // A missing path throws KeyNotFoundException, so callers check Contains first.
                return this.map[fullPath];
            }
            set
            {
                this.map[fullPath] = value;
            }
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public SearchOptions()
        {
            this.map = new System.Collections.Generic.SortedDictionary<string, SearchOption>();
        }

        public SearchOption Add(Field f)
        {
            // SortedDictionary.Add throws ArgumentException when a field with the same FullPath is
            // already present.
            this.map.Add(f.FullPath, new SearchOption(f));
            return this.map[f.FullPath];
        }

        public void Remove(Field value) 
        {
            this.map.Remove(value.FullPath);
        }

        public bool Contains(Field value)
        {
            return this.map.ContainsKey(value.FullPath);
        }

        public bool Contains(string path)
        {
            return this.map.ContainsKey(path);
        }

        /// <summary>
        /// Получить хэш исходя из полей
        /// </summary>
        public string GetHashCode()
        {
            // Paths are concatenated in key order and hashed with MD5 over their UTF-16 bytes,
            // giving 32 hex digits without dashes. The same set of paths yields the same string
            // regardless of the order they were added.
            StringBuilder sb = new StringBuilder(this.Count * 256);
            foreach (SearchOption option in this)
            {
                sb.Append(option.XPath);
            }

            byte[] cryptData = System.Text.Encoding.Unicode.GetBytes(sb.ToString());
            return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(cryptData)).Replace("-", "");
        }

        public void CopyTo(System.Array array, int index)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get
            {
                return this.map.Count;
            }
        }

        public bool IsSynchronized
        {
            get 
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the SearchOption values, not the keys, in path order.
            return this.map.Values.GetEnumerator() as System.Collections.IEnumerator;
        }

      }
}
