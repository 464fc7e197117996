/*
 * Represents a view with no content. Name keeps its stored value prefixed with "WC_", and Label
 * shows that name without the prefix. Name writes the prefixed form back into _name, so the prefix
 * is added only once, and Label caches its trimmed text in _label.
 */
using System;

namespace qualenix
{
    //--------------------------------------------------------------
    public class EmptyView : IView
    {
        #region Properties

        public override string Name
        {
            get
            {
                // With no stored name, the base auto-property is returned instead; the base
                // constructor's assignment dispatches to this override, so that base value stays
                // unset unless it is written directly.
                if (string.IsNullOrEmpty(_name))
                {
                    return base.Name;
                }
                if (!_name.StartsWith(this.NamePrefix))
                {
                    _name = this.NamePrefix + _name;
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public override string NamePrefix
        {
            get
            {
                return "WC_";
            }
        }

        public override string Label
        {
            get
            {
                if (string.IsNullOrEmpty(_label))
                {
                    // Name may be null here, hence the fallback to "": "WC_Main" becomes "Main",
                    // and an empty name gives "".
                    _label = Name ?? "";
                }
                if (_label.StartsWith(this.NamePrefix))
                {
                    _label = _label.Substring(NamePrefix.Length);
                }
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public override ViewType Type
        {
            get
            {
                return ViewType.EmptyView;
            }
        }

        private string _name = "";
        private string _label = "";

        #endregion

        #region Creator

        public EmptyView(string name, ViewsFactory.ViewPlace place, bool isDefault)
            : base(name, place, isDefault)
        {
        }

        #endregion
    }
}
