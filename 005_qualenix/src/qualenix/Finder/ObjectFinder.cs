/*
 * Builds XQuery text from the fields chosen in a SearchOptions set and runs it to find the object
 * ids of one Class. Setting Class loads the saved field list into options. GetIndex then asks the
 * class for an index named after a hash of those fields, passing CreateXQ's projection of every
 * PACK/OBJECT into X/O elements with upper-cased attributes. GetXPath turns the search keys into
 * one predicate: Search applies it to that index under /X/O, and Search(ObjectList) applies it to
 * a DataSet under /OBJECTS/OBJECT. Both builders only descend through fields in the list
 * GetFieldsWithParents returns, and SaveOptions writes the chosen paths back to the server
 * settings file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using System.Linq;

namespace qualenix.Finder
{
    /// <summary>Поисковик</summary>
    /// <remarks>Предназначен для выполнения поиска по объекту, используя индексы</remarks>
    public class ObjectFinder
    {
        /// <summary>Название файла индекса</summary>
        protected const string INDEX_NAME = "Finder";

        /// <summary>Шаблон для поиска; первый формат: сгенерированный путь</summary>
        protected const string TEMPLATE_SEARCH = "string-join(/X/O{0}/@oid, '\r\n')";

        /// <summary>Шаблон для поиска по результатам; первый формат: последние элементы путей к узлам узлов (далее идут предикаты).</summary>
        /// <remarks>Например: OBJECTS/OBJECT[PARAMS/PARAM[@name = 'fieldName'][xs:string(@value) = '100']]</remarks>
        protected const string TEMPLATE_SEARCH_IN = "string-join(/OBJECTS/OBJECT{0}/@oid, ',')";

        /// <summary>Шаблон поиска при выяснено, что строка регистронезависимая; первый формат: содержащиеся в строке</summary>
        protected const string TEMPLATE_CASE_INSENSITIVE = "functx:contains-case-insensitive({0},'{1}')";

        /// <summary>Шаблон поиска при выяснено, что для заполнения строки поиска будет два слова; первый формат: содержащиеся в строке</summary>
        protected const string TEMPLATE_WORD = "functx:contains-word({0}, '{1}')";

        /// <summary>Шаблон регистронезависимого преобразования</summary>
        protected const string TEMPLATE_CASE = "upper-case({0})";

        /// <summary>Шаблон поиска: первый формат - который ищем, второй - значения поиска</summary>
        protected const string TEMPLATE_CONTAINS = "contains({0}, '{1}')";

        /// <summary>Шаблон поиска c </summary>
        protected const string TEMPLATE_CONTAINS_ANY_OF = "functx:contains-any-of({0}, ({1}))";

        /// <summary>Файл для настроек</summary>
        private const string FILE_NAME = @"Finder\Options.xml";

        /// <summary>Базовый категоритор</summary>
        protected Class c;
        /// <summary>Параметры поиска</summary>
        protected SearchOptions options;

        /// <summary>Базовый категоритор</summary>
        public virtual Class Class
        {
            get { return this.c; }
            set
            {
                // Null and the current class are ignored, so assigning the same class again does
                // not reload options. For a new class the field is set first because LoadOptions
                // reads this.c.
                if (value == null || value == this.c)
                    return;

                this.c = value;

                LoadOptions();
            }
        }

        /// <summary>Файл для сохранения настроек</summary>
        /// <remarks>Можно переопределить во время наследования</remarks>
        public virtual string SettingsFileName
        {
            get { return FILE_NAME; }
        }

        /// <summary>Параметры поиска</summary>
        public virtual SearchOptions Options
        {
            get { return this.options; }
        }

        public ObjectFinder()
        {
            this.options = new SearchOptions();
        }

        /// <summary>
        /// Chains to the default constructor so that options exists before the Class setter's
        /// LoadOptions adds fields into it.
        /// </summary>
        public ObjectFinder(Class cls)
            : this()
        {
            this.Class = cls;
        }

        /// <summary>
        /// Создать элемент запроса
        /// </summary>
        /// <param name="parent">Родительский элемент запроса</param>
        /// <param name="path">Путь сформированного лемента внутри цикла.
        /// Он обычно начинается с переменной цикла.
        /// Например: $o/ProcessorWindowsInfo</param>
        /// <param name="level">Номер цикла</param>
        /// <param name="selectedFields">Выбранные поля, которые попадут в таблицу результатов
        /// (можно будет найти) и будет в таблице результата</param>
        /// <param name="fields">Выбранные поля (можно будет найти)</param>
        private static string CreateElement(Field parent, string path, int level,
                                            ItemList selectedFields, ItemList fields)
        {
            // Each nesting level gets its own loop variable (el1, el2, and so on), and a child's
            // for clause is built on its parent's variable as $elN/Name.
            string variable = "el" + level.ToString();
            List<string> attributes = new List<string>();
            List<string> epaths = new List<string>();

            // Only fields in the full list are visited. A field that is not selected is still kept
            // when it has children, so its selected descendants can be reached.
            foreach (Field field in parent.Fields.Cast<Field>()
                                    .Where(f => fields.Contains(f))
                                    .Where(f => selectedFields.Contains(f) || f.Fields.Count > 0))
            {
                string epath;
                if (selectedFields.Contains(field))
                {
                // Without XValue and Type the attribute is taken straight from the source element.
                // A field with children becomes the count of that attribute, and a leaf becomes
                // its upper-cased value.
                if (string.IsNullOrEmpty(field.XValue) && string.IsNullOrEmpty(field.Type))
                {
                    attributes.Add(field.Fields.Count > 0
                                ? "attribute " + field.Name + " { count(@" + field.Name + ")}"
                                : " attribute " + field.Name + "{ upper-case(@" + field.Name + ") }");
                }
                else
                {
                    StringBuilder xAttr = new StringBuilder(512);
                    xAttr.Append("attribute ");
                    xAttr.Append(field.Name);
                    xAttr.Append(" { upper-case(xs:string((");

                    // (a, b)[1] yields the first item of the sequence. With ReadOnly "true" the
                    // XValue expression is preferred; otherwise the field's own node wins, and the
                    // other serves as fallback.
                    if (field.ReadOnly.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        xAttr.Append(field.XValue);
                        xAttr.Append(',');
                        xAttr.Append(field.Name);
                    }
                    else
                    {
                        xAttr.Append(field.Name);
                        xAttr.Append(',');
                        xAttr.Append(field.XValue);
                    }

                    xAttr.Append(")[1]))}");

                    attributes.Add(xAttr.ToString());
                }
                }

                if (field.Fields.Count > 0)
                {
                    // Children are built one level deeper, with the path relative to this level's
                    // variable and the same field lists.
                    epath = CreateElement(field, "$" + variable + "/" + field.Name, level + 1,
                                            selectedFields, fields);
                    if (!string.IsNullOrEmpty(epath))
                        epaths.Add(epath);
                }
            }

            string xpath = string.Empty;
            if (attributes.Count > 0)
            {
                // A single attribute constructor is wrapped in parentheses so it can follow $elN/
                // as a step. With several attributes the whole comma list is wrapped instead,
                // replacing this first assignment.
                xpath = attributes[0].TrimStart().StartsWith("attribute")
                            ? "(" + attributes[0] + ")"
                            : attributes[0];
                xpath = attributes.Count == 1
                            ? "$" + variable + "/" + xpath
                            : "$" + variable + "/(" + string.Join(",", attributes.ToArray()) + ")";
            }
            string epaths_join = epaths.Count > 0
                                    ? string.Join(",\r\n", epaths.ToArray())
                                    : string.Empty;
            string tabs = new string('\t', level);
            // Joining with an empty side leaves a stray ",\r\n", which the next two checks strip.
            // With neither attributes nor children the body ends up empty.
            xpath = string.Join(",\r\n", new string[] { xpath, epaths_join });
            if (xpath.EndsWith(",\r\n", StringComparison.Ordinal))
                xpath = xpath.Remove(xpath.LastIndexOf(','));
            if (xpath.StartsWith(",\r\n", StringComparison.Ordinal))
                xpath = xpath.Substring(3);

            // Only a body that starts with this level's attributes is indented here, because
            // nested for clauses already carry their own tabs.
            if (xpath.StartsWith("$", StringComparison.Ordinal))
                xpath = tabs + "\t" + xpath;

            // Example: at level 1, parent Disk with one selected leaf Size (no XValue, no Type)
            // gives tab-indented "for $el1 in $o/Disk", "return element Disk" and braces around
            // "$el1/( attribute Size{ upper-case(@Size) })", indented two tabs.
            return string.Format("{0}for ${1} in {2}\r\n" +
                                    "{0}return element {3}\r\n" +
                                    "{0}{{\r\n" +
                                    "{4}\r\n" +
                                    "{0}}}",
                                    tabs, variable, path, parent.Name, xpath);
        }

        /// <summary>
        /// Uses the widened field list so that parents of selected nested fields are projected too,
        /// while Options.Fields decides which attributes get values.
        /// </summary>
        private string CreateXQ()
        {
            ItemList allFields;

            allFields = GetFieldsWithParents();
            return CreateXQ(c, allFields, Options.Fields);
        }

        private static string CreateXQ(Class source, ItemList fields, ItemList selectedFields)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("element X\r\n");
            sb.Append("{\r\n");
            sb.Append("    for $o in PACK/OBJECT\r\n");
            sb.Append("    return element O\r\n");
            sb.Append("    {\r\n");
            // @oid is always the first item, which is why a field named oid is skipped in the loop
            // below.
            sb.Append("        $o/(@oid,");

            List<string> eValues = new List<string>();
            foreach (Field field in source.Fields.Cast<Field>()
                                    .Where(f => f.Name != "oid" && fields.Contains(f)))
            {
                if (selectedFields.Contains(field))
                {
                    if (string.IsNullOrEmpty(field.XValue))
                    {
                        sb.Append("attribute ");
                        sb.Append(field.Name);

                        // At top level the count form needs children and no Type. Any other field
                        // without XValue is upper-cased from its FullPath, whereas CreateElement
                        // uses the bare attribute name.
                        if (field.Fields.Count > 0 && string.IsNullOrEmpty(field.Type))
                        {
                            sb.Append(" { count(@");
                            sb.Append(field.Name);
                        }
                        else
                        {
                            sb.Append(" { upper-case(");
                            sb.Append(field.FullPath);
                        }
                        sb.Append(") },");
                    }
                    else
                    {
                        sb.Append("attribute ");
                        sb.Append(field.Name);

                        sb.Append(" { upper-case(xs:string((");
                        if (field.ReadOnly.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            sb.Append(field.XValue);
                            sb.Append(',');
                            sb.Append(field.FullPath);
                        }
                        else
                        {
                            sb.Append(field.FullPath);
                            sb.Append(',');
                            sb.Append(field.XValue);
                        }
                        
                        sb.Append(")[1])) },");
                    }
                }

                if (field.Fields.Count != 0)
                {
                    string eValue = CreateElement(field, "$o/" + field.Name, 1, selectedFields, fields);
                    if (!string.IsNullOrEmpty(eValue))
                        eValues.Add(eValue);
                }
            }

            // Every attribute ends in a comma, so the last character is dropped. With no selected
            // attributes this removes the comma after @oid, giving $o/(@oid).
            sb.Remove(sb.Length - 1, 1);
            sb.Append(')');
            // Nested element constructors follow the attribute list, separated by a comma and line
            // breaks.
            if (eValues.Count != 0)
            {
                sb.AppendLine(", ");
                sb.AppendLine(string.Join(",\r\n", eValues.ToArray()));
            }

            sb.Append("\t}\r\n");                        // закрыли элемент O 
            sb.Append("}");                              // закрыли элемент X 

            return sb.ToString();
        }

        /// <summary>
        /// Получить уникальные значения
        /// </summary>
        /// <param name="option">Опции поиска</param>
        public string[] GetDistinctValues(SearchOption option)
        {
            Index index = GetIndex();
            // The path is looked up under /X/O, so it only finds values for fields the current
            // index projects.
            string xqString = "string-join(distinct-values(/X/O/" + option.XPath + "),'|')";
            xqString = index.XQuery(xqString);
            // Returns null rather than an empty array when the query yields nothing.
            return string.IsNullOrEmpty(xqString)
                    ? null
                    : xqString.Split('|');
        }

        private ItemList GetFieldsWithParents()
        {
            // options.Fields builds a new ItemList on each read, so the parents added below do not
            // enter options itself.
            ItemList allFields = options.Fields;

            // Paths starting with @ are skipped. For the others every prefix is added:
            // Disk/Part/Size adds Disk, Disk/Part and Disk/Part/Size, because CreateXQ and
            // GetXPath only descend through fields in this list.
            foreach (string path in options.Paths.Cast<string>().Where(path => !path.StartsWith("@", StringComparison.Ordinal)))
            {
                StringBuilder sb = new StringBuilder();
                foreach (string nameField in path.Split('/'))
                {
                    if (sb.Length > 0)
                        sb.Append('/');

                    sb.Append(nameField);

                    string subpath = sb.ToString();
                    if (!allFields.ContainsKey(subpath))
                    {
                        Field field = c.GetFieldByPath(subpath);
                        allFields.Add(field);
                    }
                }
            }

            return allFields;
        }

        private Index GetIndex()
        {
            // If the finder index cannot be obtained, the class's Pack index is used instead.
            return c.GetIndex(IndexName, "*", this.CreateXQ()) ?? c.GetIndex("Pack");
        }

        private string IndexName
        {
            // The name comes from an MD5 of the selected paths. Each distinct field set gets its
            // own index, and the same set always maps to the same name.
            get { return @"Finder\" + Options.GetHashCode(); }
        }

        /// <summary>Получить XPath для поиска</summary>
        public string GetSearchXQ()
        {
            ItemList allFields;
            string xquery;

            allFields = GetFieldsWithParents();
            xquery = GetXPath(c, allFields);
            // Example: with key ABC on a top-level field NAME this yields
            // string-join(/X/O[contains(@NAME, 'ABC')]/@oid, CR LF).
            return string.Format(TEMPLATE_SEARCH, xquery);
        }

        public string GetSearchInResultXQ()
        {
            ItemList allFields;
            string xquery;

            allFields = GetFieldsWithParents();
            xquery = GetXPath(c, allFields);
            // Applies the same predicate as GetSearchXQ to OBJECTS/OBJECT of a result set, with
            // ids joined by commas.
            return string.Format(TEMPLATE_SEARCH_IN, xquery);
        }

        /// <summary>Заполнить values</summary>
        private static string GetSelect(SearchOption option)
        {
            // Dates are recognised under either type name. All other types, numbers included, get
            // a substring test on the attribute.
            if (option.Field.Type == "ДатаВремя" || option.Field.Type == "DateTime")
                return GetSelectDateTime(option);
            return InsertContainsFunc("@" + option.FieldName, option.SearchKey);
        }

        private static string GetSelectDateTime(SearchOption option)
        {
            // The right-hand side is the yyyy-MM-dd text produced by SearchOption.SearchKey.
            return "format-dateTime(@" + option.FieldName + ",'yyyy-mm-dd')='" + option.SearchKey + "'";
        }

        private string GetXPath(Item parent, ItemList fields)
        {
            List<string> values = new List<string>();

            // A field with its own option adds a condition only when its key is non-empty, and its
            // children are not visited. A field without an option is searched through recursively.
            foreach (Field f in parent.Fields.Cast<Field>().Where(f => fields.Contains(f)))
            {
                if (this.options.Contains(f))
                {
                    if (!string.IsNullOrEmpty(this.options[f.FullPath].SearchKey))
                        values.Add(GetSelect(this.options[f.FullPath]));
                }
                else
                {
                    string value = GetXPath(f, fields);
                    if (!string.IsNullOrEmpty(value))
                        values.Add(value);
                }
            }

            StringBuilder sb = new StringBuilder();
            // For a field, the result is prefixed with its name so nested conditions become steps
            // under it. With no conditions a field still returns its bare name, which the parent
            // adds as an existence test. The Class returns an empty string, which selects every
            // /X/O.
            if (parent is Field)
                sb.Append(parent.Name);
// если ничего не нашлось
            if (values.Count == 0)
                return sb.ToString().Trim();

            // The Class level always gets brackets to form the /X/O predicate, and several
            // conditions are joined with and. Example: key 100 on Disk/Size gives
            // Disk[contains(@Size, '100')] for Disk and [Disk[contains(@Size, '100')]] at Class
            // level.
            if (values.Count > 1 || parent is Class)
            {
                sb.Append('[');
                sb.Append(string.Join(" and ", values.ToArray()));
                sb.Append(']');
            }
            else if (values[0].StartsWith("functx") || values[0].StartsWith("contains("))
            {
                sb.Append('[');
                sb.Append(values[0]);
                sb.Append(']');
            }
            else
            {
                // Any other single value, such as a child field's Name[...] text, is appended as a
                // child step, for example Comp/Disk[...].
                sb.Append('/');
                sb.Append(values[0]);
            }

            return sb.ToString().Trim();
        }

        /// <summary>Вставить поиск в строку запроса</summary>
        /// <param name="text">Текст, к которому применяется поиск</param>
        /// <param name="searchValue">Искомое пользователем значение</param>
        /// <returns>Текст с заменённым шаблоном</returns>
        private static string InsertContainsFunc(string text, string searchValue)
        {
            // Apostrophes are doubled because the key sits inside a single-quoted XQuery literal:
            // A'B becomes A''B.
            searchValue = searchValue.Replace("'", "''");
            // A key without ';' is searched as one contains() call.
            // Otherwise the key is split on ';' into alternatives for contains-any-of.
            if (searchValue.IndexOf(';') < 0)
                return string.Format(TEMPLATE_CONTAINS, text, searchValue);

            // Splitting happens after escaping, so each alternative keeps its doubled quotes.
            // Example: "ab; cd" gives functx:contains-any-of(@F, ('ab','cd')).
            var param = SearchOption.GetSelectedValues(searchValue).Select(item => "'" + item + "'");

            string func = String.Join(",", param.ToArray());

            return string.Format(TEMPLATE_CONTAINS_ANY_OF, text, func);
        }

        private void LoadOptions()
        {
            if (this.c == null)
                return;

            // A missing file, a failed load or an empty list of Field paths leaves options
            // unchanged.
            System.IO.FileInfo fileInfo = INI.loadSettings(this.c, SettingsFileName, SettingsPlace.Server);

            if (fileInfo == null || !fileInfo.Exists)
                return;

            string value;
            using (xmlDocument doc = new xmlDocument())
            {
                if (!doc.Load(fileInfo.FullName))
                    return;

                value = "string-join(//Field/@path,',')";
                value = doc.XQuery(value);
                if (string.IsNullOrEmpty(value))
                    return;
            }

            // Saved paths are matched against the FullPath of every field of the class, so paths
            // that no longer exist are ignored.
            List<string> limitFields = new List<string>(value.Split(','));

            foreach (Field field in this.c.AllFields.Cast<Field>()
                                    .Select(field => new { field, fullPath = field.FullPath })
                                    .Where(a => limitFields.Contains(a.fullPath))
                                    .Select(a => a.field))
            {
                this.options.Add(field);
            }
        }

        public void SaveOptions()
        {
            if (this.Class == null)
                return;

            // 1. Читаем xml с сохранёнными параметрами
            // 2. Удаляем сохранённые, но отсутствующие
            // 3. Все остальные добавляем в файл
            // 4. Сохраняем файл настроек

            System.IO.FileInfo fileInfo = INI.loadSettings(this.c, FILE_NAME, SettingsPlace.Server);
            // The document is written to a temporary file first, then handed to INI.saveSettings
            // under the settings name.
            string tmpFilePath = TempFiles.GetTempFileName(".xml");

            using (xmlDocument doc = new xmlDocument())
            {
                if (fileInfo != null && fileInfo.Exists)
                    doc.Load(fileInfo.FullName);
                else
                    doc.LoadXML("<FINDER/>");

                if (doc.Root == null)
                    return;

                // 2. Удаляем сохранённые, но отсутствующие
                foreach (xmlElement node in doc.Root.ChildElements.Cast<xmlElement>()
                                            .Where(item => !this.options.Contains(item.Get("path")))
                                            .ToList())
                {
                    // The children were copied with ToList before erasing, so removal does not
                    // alter the sequence being enumerated.
                    node.Erase();
                }

                // Only options whose field still belongs to the class are written, and a path
                // already stored as a Field element is not added twice. An empty or "false" result
                // from exists() counts as missing.
                ItemList file = this.c.AllFields;
                // 3. Все остальные добавляем в файл
                foreach (SearchOption option in this.options.Cast<SearchOption>()
                                                .Where(option => file.Contains(option.Field))
                                                .Select(option => new { option, s = doc.Root.XQuery("exists(//Field[@path = '" + option.XPath + "'])") })
                                                .Where(a => string.IsNullOrEmpty(a.s) || a.s == "false")
                                                .Select(a => a.option))
                {
                    // The stored path is SearchOption.XPath, the field's FullPath, which is what
                    // LoadOptions compares against.
                    xmlElement el = doc.Root.CreateChildElement("Field");
                    if (el != null)
                        el.SetAttribute("path", option.XPath);
                }

                doc.SaveBinary(tmpFilePath);
            }

            INI.saveSettings(this.c, tmpFilePath, FILE_NAME, SettingsPlace.Server);
        }

        /// <summary>
        /// Запуск полнотекстового поиска
        /// </summary>
        public string Search()
        {
            // No class or no selected fields gives null instead of running a query.
            if (this.Class == null || this.options.Count == 0)
                return null;

            lock (this)
            {
                // Код не реентерабельный
                Stopwatch stopwatch = new Stopwatch();
                // The measured span includes building or fetching the index as well as the query.
                stopwatch.Start();

                Index index = this.GetIndex();
                // Thrown only when both the finder index and the Pack fallback are unavailable.
                if (index == null)
                    throw new QualenixException("Не удалось получить индекс", this.c);

                string xquery = this.GetSearchXQ();
                xquery = index.XQuery(xquery);
                // Query errors are read from index.Error after the call and raised as
                // QualenixException.
                if (!string.IsNullOrEmpty(index.Error))
                    throw new QualenixException(index.Error);

                stopwatch.Stop();
                Messages.OutingMessage(this.Class.Label + ": " + Utils.TimeSpanToString(stopwatch.Elapsed), "Поиск объектов");

                // Returns the raw oid list joined by CR LF without splitting it, unlike
                // Search(ObjectList).
                return xquery;
            }
        }

        /// <summary>
        /// Запуск полнотекстового поиска
        /// </summary>
        public string[] Search(ObjectList list)
        {
            lock (this)
            {
                // Код не реентерабельный

                if (this.Class == null || this.options.Count == 0)
                    return null;

                string[] result;
                string xquery;
                DataSet ds;

                xquery = this.GetSearchInResultXQ();
                // The list is wrapped in a DataSet whose root is queried with the OBJECTS/OBJECT
                // template; a missing root gives null.
                ds = new DataSet(list);
                if (ds.DataRoot == null)
                    return null;

                xquery = ds.DataRoot.XQuery(xquery);
                // Ids come back comma-joined and are split into an array, and an empty result
                // becomes null.
                result = string.IsNullOrEmpty(xquery) ? null : xquery.Split(',');

                return result;
            }
        }
    }
}
