/*
 * Describes fields for SQL composition. A pair ties a display title to an Item, a field joins an
 * owner pair with its own pair, and the composer supplies names for an Item and its owner,
 * preferring Label over Id.
 */
using qualenix;
using System;

namespace cyroVel.Controls.SQL
{
    public class SQLFieldPair
    {
        public string Title { get; private set; }
        public Item Embed { get; private set; }
        public SQLFieldPair(string Title, Item Embed)
        {
            this.Title = Title;
            this.Embed = Embed;
        }
        public bool isEquals(SQLFieldPair pair)
        {
            // The same non-null Item counts as equal straight away; otherwise the titles are
            // compared, which throws if this Title is null.
            if((object)Embed == (object)pair.Embed && (object)Embed != null)
            {
                return true;
            }
            return Title.Equals(pair.Title);
        }
        public override string ToString()
        {
            return Title + " {" + Embed + "}";
        }
    }
    public class SQLField : IEquatable<SQLField>
    {
        public SQLFieldPair Owner
        {
            get;
            private set;
        }
        public SQLFieldPair Current
        {
            get;
            private set;
        }
        public SQLField(SQLFieldPair Owner, SQLFieldPair Current)
        {
            this.Owner = Owner;
            this.Current = Current;
        }
        /// <summary>
        /// Both the owner and the current pairs must match by isEquals; a null argument throws.
        /// </summary>
        public bool Equals(SQLField field)
        {
            return Owner.isEquals(field.Owner) && Current.isEquals(field.Current);
        }
    }

    public class SQLFieldComposer : ISQLFieldComposer<Item>
    {
        public string getFieldName(Item field)
        {
            // A null or empty Label falls back to Id. getOwnerName does the same for field.Owner,
            // which must not be null.
            if(!String.IsNullOrEmpty(field.Label))
            {
                return field.Label;
            }
            return field.Id;
        }
        public string getOwnerName(Item field)
        {
            if(!String.IsNullOrEmpty(field.Owner.Label))
            {
                return field.Owner.Label;
            }
            return field.Owner.Id;
        }
        public Item getOwner(Item field)
        {
            return field.Owner;
        }
    }
}
