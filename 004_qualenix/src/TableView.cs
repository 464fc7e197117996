/*
 * Models a view on a list or storage table whose name is qualified by the context's name.
 * NamePrefix is built from Context on every read, so Name, Label and the prefix all need Context
 * to be set. Name normalizes the stored name to that prefix, and Label shows it without the
 * prefix.
 */
using System;

namespace qualenix
{
    //--------------------------------------------------------------
    /// <summary>
    /// Вид на список objects или таблицу хранилища storage
    /// </summary>
    public class TableView : IView
    {
        #region Properties

        public override string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    return base.Name;
                }
                // With Context named "Orders", the legacy "TAB_Main" becomes "TAB_Orders_Main",
                // and a name with no underscore, such as "Main", gets the whole prefix. "My_View"
                // has no "TAB_" to replace but does have an underscore, so it stays as is. Results
                // are stored back into _name.
                if (!_name.StartsWith(this.NamePrefix))
                {
                    _name = _name.Replace(OldNamePrefix, this.NamePrefix);
                }
                if (_name.IndexOf('_') < 0)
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
                return OldNamePrefix + this.Context.Name + "_";
            }
        }

        private string OldNamePrefix
        {
            get
            {
                return "TAB_";
            }
        }

        public override string Label
        {
            get
            {
                if (string.IsNullOrEmpty(_label))
                {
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

        public override Class OwnerClass
        {
            get
            {
                // The owner is the class of the context item rather than the context itself, and
                // it is null when no context is set.
                if (Context == null) return null;
                return Context.Class;
            }
        }

        public override ViewType Type
        {
            get
            {
                return ViewType.TableView;
            }
        }

        private string _name = "";
        private string _label = "";

        #endregion

        #region Creator

        public TableView(string name, ViewsFactory.ViewPlace place, bool isDefault)
            : base(name, place, isDefault)
        {
        }

        #endregion
    }
}
