/*
 * Extends Domain with a REST address, a name-keyed cache of internal methods gathered from module
 * classes, a dotted context id and a cached display suffix naming assigned administrators. Its
 * Reset clears these caches, and for goal All also the class lists, before passing on to
 * Domain.Reset; Dispose releases the method cache first.
 */
using System;
using System.Text;
using talriZa;

namespace qualenix {
    public class StorageDomain : Domain {

        /// <summary>REST API базы для внешнего использования</summary>
        public override string RestAPI { get { return Host.RestAPI + "/api/b-" + Id; } }

        private ItemList _internal_methods;

        protected internal override ItemList InternalMethods {
            get {
                // Gathers only methods with the Internal modifier from the instance methods of
                // every class in Modules. The list is cached until Reset.
                if (_internal_methods == null) {
                    _internal_methods = new ItemList(UniqueType.Name);
                    foreach (Class _module in Modules)
                        foreach (Method _method in _module.InstMethods)
                            if (_method.Modifier == MethodArea.Internal)
                                _internal_methods.Add(_method, false);
                }
                return _internal_methods;
            }
        }

        public override string ContextId {
            get {
                // Joins the part's context id and ContextName with a dot, so "P" and "D" give
                // "P.D". An empty part id gives just "D".
                if (_context_id == null) {
                    _context_id = Part.ContextId;
                    if (_context_id.Length > 0)
                        _context_id += ".";
                    _context_id += ContextName;
                }
                return _context_id;
            }
        }

        public StorageDomain(QUALENIXDomain d, Item own) : base(d, own) {
        }

        private String _addition;

        protected override string additionToString() {
            // Only an admin in Work mode gets the suffix. One assigned user adds " (Label)", while
            // three users add " (3 админ.)". Anyone else gets the base text, and the result is
            // cached until Reset.
            if (_addition == null)
                if (AccessLevel == AccessLevel.Admin && Connection.CoreMode == CoreMode.Work) {
                    StringBuilder _sb = new StringBuilder(base.additionToString());
                    ItemList _users = GetUsers(QUALENIXItem.UsersTypes.Assigned);
                    if (_users != null && _users.Count > 0) {
                        if (_users.Count == 1) {
                            _sb.Append(" (");
                            _sb.Append(_users[0].Label);
                            _sb.Append(')');
                        }
                        else {
                            _sb.Append(" (");
                            _sb.Append(_users.Count);
                            _sb.Append(" админ.)");
                        }
                    }
                    _addition = _sb.ToString();
                }
                else
                    _addition = base.additionToString();
            return _addition;
        }

        public override void Reset() {
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal) {
            // Local caches are cleared before Domain.Reset, which then resets this domain's own
            // caches and any descendants.
            Reset(goal);
            base.Reset(depth, goal);
        }

        private void Reset(ResetGoal goal) {
            // сброс внутренних методов
            _internal_methods = null;
            // сброс дополнения
            _addition = null;

            switch (goal) {
                // Only goal All drops the root class's child-class list and this item's _classes,
                // each under its own lock, so both are rebuilt on the next read.
                case ResetGoal.All:
                    // сброс дочерних объектов класса
                    if (Class != null && Class._classes != null)
                        lock (Class._classes) {
                            Class._classes.Clear();
                            Class._classes.Dispose();
                            Class._classes = null;
                        }
                    // сброс дочерних классов
                    if (_classes != null)
                        lock (_classes) {
                            _classes.Clear();
                            _classes.Dispose();
                            _classes = null;
                        }
                    break;
            }
        }

        /// <summary>
        /// FIND :: Search class by asserted XML element
        /// </summary>
        /// <param name="xml_element">original xmlElement</param>
        /// <returns>Class</returns>
        public Class FindClass(xmlElement xml_element) {
            // When the found item is not a class, its Class is returned instead.
            Item _result = FindItem(xml_element, ItemType.Class);
            if (_result != null && !(_result is Class))
                _result = _result.Class;
            return _result as Class;
        }

        internal Item FindBase(string p) {
            return FindDomain(p);
        }

        public override void Dispose() {
            // The method cache is released before Domain.Dispose disposes the class and the child
            // domains.
            if (_internal_methods != null) {
                _internal_methods.Dispose();
                _internal_methods = null;
            }
            base.Dispose();
        }

    }
}
