/*
 * Attribute carrying one string, set by its constructor and exposed read-only as
 * ExpressionContext.
 */
using System;

namespace qualenix.Attributes
{
    public class ExpressionContextAttribute : Attribute
    {
        readonly string _val;
        public string ExpressionContext { get { return _val; } }

        public ExpressionContextAttribute(string value) { _val = value; }
    }
}
