/*
 * Gives a class grid view a fixed view type and a display label derived from its name. The base
 * constructor's assignment to Name reaches the private _name field through the override. Label
 * falls back to that name, strips the "GridControl_" prefix and caches the result in its own
 * _label.
 */
using System;
using System.Security;

namespace qualenix
{
    //========================================================================
    public class ClassGridView : IView
    {
        public override string Name
        {
            get
            {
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
                return "GridControl_";
            }
        }

        public override string Label
        {
            get
            {
                // An empty label takes the name, so "GridControl_Orders" becomes "Orders"; the
                // trimmed text is written back, so later reads skip the work.
                if (string.IsNullOrEmpty(_label))
                {
                    _label = Name;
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
                return ViewType.ClassGridView;
            }
        }

        private string _name = "";
        private string _label = "";

        public ClassGridView(string name, ViewsFactory.ViewPlace place, bool isDefault)
            : base(name, place, isDefault)
        {
        }
    }
}
