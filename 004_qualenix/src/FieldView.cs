/*
 * Describes a view of a single field: a fixed view type, a label stripped of the "FieldView_"
 * prefix, and a storage place that falls back on the context's access level. The base
 * constructor's assignments to Name and Place reach the private fields here through the overrides.
 */
using System;

namespace qualenix
{
    public class FieldView : IView
    {
        #region Properties

        /// <summary>
        /// Holds the place as it was set, including Default; the Place getter resolves Default on
        /// each read without overwriting this value.
        /// </summary>
        private ViewsFactory.ViewPlace place;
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
                return "FieldView_";
            }
        }

        public override string Label
        {
            get
            {
                if (string.IsNullOrEmpty(_label))
                {
                    // A Name of "FieldView_Price" yields "Price", and the trimmed text is kept in
                    // _label.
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
                // Writes the base label and _label, which the getter reads;
                // an empty value makes reads rebuild from Name.
                base.Label = value;
                _label = value;
            }
        }

        public override ViewsFactory.ViewPlace Place
        {
            get
            {
                // Default is resolved from Context, which must be set by then: a SELFSERVICE
                // access level gives Remote, and any other level gives Local. Equals compares this
                // resolved value.
                if (place == ViewsFactory.ViewPlace.Default)
                {
                    if (this.Context.AccessLevel == AccessLevel.SELFSERVICE)
                    {
                        return ViewsFactory.ViewPlace.Remote;
                    }
                    else
                    {
                        return ViewsFactory.ViewPlace.Local;
                    }
                }
                else
                {
                    return place;
                }
            }
            set
            {
                place = value;
            }
        }

        public override ViewType Type
        {
            get
            {
                return ViewType.FieldView;
            }
        }

        private string _name = "";
        private string _label = "";

        #endregion

        #region Creator

        public FieldView(string name, ViewsFactory.ViewPlace place, bool isDefault)
            : base(name, place, isDefault)
        {
        }

        #endregion
    }
}
