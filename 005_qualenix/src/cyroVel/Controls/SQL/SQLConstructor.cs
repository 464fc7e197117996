/*
 * Builds a SQL SELECT statement from field descriptors by composing three clauses. SELECT lists
 * the requested fields, and WHERE turns non-empty condition values into comparisons joined with
 * AND. FROM merges each required table's owner chain into one SQLJoinNode tree rooted at the root
 * item, and that tree's SQL property renders nested INNER JOINs. Names come from the supplied
 * composer when a descriptor has an Embed item, and from its Title otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using qualenix;
using QWhale.Editor;

namespace cyroVel.Controls.SQL
{
    /// <summary>
    /// A node of the join tree. Each child is rendered as an INNER JOIN against this node's table.
    /// </summary>
    class SQLJoinNode
    {
        public Item Field { get; private set; }
        public ISQLFieldComposer<Item> Composer { get; private set; }

        private List<SQLJoinNode> _subItems = new List<SQLJoinNode>();
        /// <summary>
        /// Children are folded left to right, and each one wraps the text built so far in
        /// parentheses. If the composer names the tables A, B and C, a node A with children B and C
        /// gives ((A JOIN B ON A.B=B.BId) JOIN C ON A.C=C.CId). Deeper levels come from the
        /// recursive item.SQL call.
        /// </summary>
        public string SQL
        {
            get
            {
                if (isLeaf())
                    return Composer.getFieldName(Field);

                var result = Composer.getFieldName(Field);
                foreach (var item in _subItems)
                {
                    // The join condition pairs the parent's column named after the child with the
                    // child's column of the same name plus "Id".
                    var joinCurrent = Composer.getFieldName(Field) + "." + item.Composer.getFieldName(item.Field);
                    var joinSub = item.Composer.getFieldName(item.Field) + "." + item.Composer.getFieldName(item.Field) + "Id";
                    result = "(" + result + Environment.NewLine + "INNER JOIN " + item.SQL + " ON " + joinCurrent + "=" + joinSub + ")";
                }
                return result;
            }
        }

        public SQLJoinNode(Item Field, ISQLFieldComposer<Item> Composer)
        {
            this.Field = Field;
            this.Composer = Composer;
        }

        public bool isLeaf()
        {
            return _subItems.Count == 0;
        }
        public void AddNode(SQLJoinNode node)
        {
            if (!_subItems.Contains(node))
                _subItems.Add(node);
        }
        /// <summary>
        /// Merges a path that runs from just below this node down to a table. At each step it
        /// reuses a child whose Field is == to the vector node's Field, or adds the vector node,
        /// and then descends into it. Paths that share a prefix therefore share nodes, and each of
        /// their joins appears once.
        /// </summary>
        public void addVector(List<SQLJoinNode> vector)
        {
            var root = this;
            foreach (var item in vector)
            {
                var existing = root._subItems.FirstOrDefault(n => n.Field == item.Field);
                if (existing == null)
                {
                    root.AddNode(item);
                    existing = item;
                }
                root = existing;
            }
        }
    }

    public class SQLConstructor
    {
        /// <summary>
        /// An empty list produces "SELECT *".
        /// </summary>
        public static string createSELECTInst(List<SQLField> requireFields, ISQLFieldComposer<Item> composer)
        {
            string result = string.Empty;
            foreach (var field in requireFields)
            {
                if (!string.IsNullOrEmpty(result))
                    result += ", ";

                var embedField = field.Current.Embed;
                result += embedField != null ?
                    composer.getFieldName(embedField) :
                    field.Current.Title;
            }
            return "SELECT " + (string.IsNullOrEmpty(result) ? "*" : result);
        }
        public static string createFROMInst(Item rootItem, List<SQLField> requireTables, ISQLFieldComposer<Item> composer)
        {
            // Keeps only the first descriptor per owner, compared with isEquals, so each table is
            // traced once.
            var needFields = new List<SQLField>();
            foreach (var table in requireTables)
            {
                bool flag = false;
                foreach (var item in needFields)
                    if (item.Owner.isEquals(table.Owner))
                    {
                        flag = true;
                        break;
                    }

                if (!flag)
                    needFields.Add(table);
            }

            var mergedTree = new SQLJoinNode(rootItem, composer);
            foreach (var table in needFields)
            {
                var traceTable = new List<SQLJoinNode>();

                // Walks upward from the owner's Embed through composer.getOwner, prepending each
                // item so the vector runs from just below the root down to the table. The root
                // itself never becomes a node. If the chain ends in null before reaching rootItem,
                // the table is left out of FROM. If Embed is rootItem itself, the vector is empty
                // and nothing is merged.
                var owner = table.Owner.Embed;
                while (owner != null)
                {
                    if (owner == rootItem)
                    {
                        mergedTree.addVector(traceTable);
                        break;
                    }

                    traceTable.Insert(0, new SQLJoinNode(owner, composer));
                    owner = composer.getOwner(owner);
                }
            }

            return "FROM " + mergedTree.SQL;
        }
        public static string createWHEREInst(Dictionary<SQLField, object> requireFields, ISQLFieldComposer<Item> composer)
        {
            string result = string.Empty;
            foreach (var item in requireFields)
            {
                // Null values and values whose text is empty are skipped. When every condition is
                // skipped, the method returns an empty string rather than a bare WHERE.
                if (item.Value == null
                    || string.IsNullOrEmpty(item.Value.ToString()))
                    continue;

                if (!string.IsNullOrEmpty(result))
                    result += " AND ";

                var embedOwner = item.Key.Owner.Embed;
                var embedField = item.Key.Current.Embed;

                var fieldOwner = embedOwner != null ?
                    composer.getFieldName(embedOwner) : item.Key.Owner.Title;
                var fieldName = embedField != null ?
                    composer.getFieldName(embedField) : item.Key.Current.Title;

                // The value's text is appended directly after the column, so it must carry its own
                // operator. For example, owner Title "Orders", field Title "Total" and value
                // ">100" give Orders.Total>100.
                result += fieldOwner + "." + fieldName + item.Value?.ToString();
            }

            return string.IsNullOrEmpty(result) ?
                string.Empty : "WHERE " + result;
        }

        /// <summary>
        /// Each clause is followed by a newline, even an empty WHERE, so the result always has
        /// three line breaks.
        /// </summary>
        public static string createSQLQuery(Item rootItem, List<SQLField> requireTables, List<SQLField> requireFields, Dictionary<SQLField, object> conditions, ISQLFieldComposer<Item> composer)
        {
            var result = createSELECTInst(requireFields, composer) + Environment.NewLine;
            result += createFROMInst(rootItem, requireTables, composer) + Environment.NewLine;
            result += createWHEREInst(conditions, composer) + Environment.NewLine;
            return result;
        }
    }
}
