/*
 * Wraps a class as it stands in a structure tree: the node's owner is the class's owner, and
 * identity, type, image, access level, methods and method runs all come from the wrapped class.
 * Only the label differs, adding the owner's label.
 */
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Узел дерева ViewForm: класс, как он стоит в организационной или базовой структуре. Подпись
    /// называет место класса в структуре, а виды и методы - это виды и методы самого класса.
    /// </summary>
    public class ClassInBase : Item
    {
        private readonly Class _class;

        /// <summary>
        /// The owner is read from the class before the base constructor runs, so a null class fails
        /// here.
        /// </summary>
        public ClassInBase(Class cls) : base(cls.Owner)
        {
            _class = cls;
        }

        public override Class Class
        {
            get { return _class; }
        }

        public override ItemType ItemType
        {
            get { return _class.ItemType; }
        }

        public override string Id
        {
            get { return _class.Id; }
        }

        public override string Name
        {
            get { return _class.Name; }
        }

        public override string Label
        {
            // A class labelled "Склад" with an owner labelled "Отдел" shows as "Склад [Отдел]";
            // with no owner it shows just "Склад".
            get { return Owner != null ? _class.Label + " [" + Owner.Label + "]" : _class.Label; }
        }

        public override int ImageIndex
        {
            get { return _class.ImageIndex; }
        }

        public override AccessLevel AccessLevel
        {
            get { return _class.AccessLevel; }
        }

        public override ItemList Methods
        {
            get { return _class.Methods; }
        }

        /// <summary>
        /// Both overloads pass the call to the wrapped class, so methods run against the class
        /// itself rather than this node.
        /// </summary>
        public override object Run(Control ctrl, string method_name, params object[] param)
        {
            return _class.Run(ctrl, method_name, param);
        }

        public override object Run(Control ctrl, Method method, params object[] param)
        {
            return _class.Run(ctrl, method, param);
        }
    }
}
