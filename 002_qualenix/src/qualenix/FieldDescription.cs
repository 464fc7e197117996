/*
 * Holds a field's name, label, type and table flag, all read-only. The shorter constructors chain
 * to the full one, defaulting type to an empty string, table to false, and label to the name.
 */
using System;

namespace qualenix
{
    public class FieldDescription
    {
        private readonly string _name;
        private string _label;
        private readonly string _type;
        private bool _table;


        public string Name { get { return _name; } }
        /// <summary>
        /// A null or empty label falls back to Name.
        /// </summary>
        public String Label { get { return !string.IsNullOrEmpty(_label) ? _label : Name; } }
        public string Type { get { return _type; } }
        public bool Table { get { return _table; } }

        public FieldDescription(string name, string label, string type, bool table)
        {
            _name = name;
            _label = label;
            _type = type;
            _table = table;
        }

        public FieldDescription(string name, string label, string type) : this(name, label, type, false) { }
        public FieldDescription(string name, string label) : this(name, label, "") { }
        public FieldDescription(string name) : this(name, name) { }
    }
}
