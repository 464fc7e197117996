/*
 * Attribute carrying a single string, set once in the constructor and exposed as SourceProperty.
 */
using System;

namespace qualenix.Attributes
{
    public class SourcePropertyAttribute : Attribute
    {
        private readonly string _val;
        public string SourceProperty { get { return _val; } }

        public SourcePropertyAttribute(string value) { _val = value;  }
    }
}
