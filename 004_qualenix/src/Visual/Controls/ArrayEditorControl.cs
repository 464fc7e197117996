/*
 * Lets the user edit a list of objects as a working copy. The constructor copies the given
 * sequence into ObjectsResult, a list box shows that copy, and a property grid edits the selected
 * element in place. Add, remove and the move buttons change only the copy and redraw the list
 * through FillList, keeping the affected element selected. Removed elements go to ObjectsDeleted,
 * so the caller reads both lists when the editor closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix.Visual
{
    /// <summary>
    /// Edits a list property (e.g. a class's packs): the elements in order on the left, the
    /// selected one's properties on the right, with add, remove, up and down.
    /// </summary>
    public class ArrayEditorControl : UserControl
    {
        /// <summary>
        /// The object that owns the list; it is used only to build a new Pack when it is a Class.
        /// </summary>
        private readonly object _instance;
        private readonly Type _elementType;
        private readonly ListBox listBox;
        private readonly PropertyGrid propertyGrid;

        /// <summary>
        /// The elements in their final order.
        /// </summary>
        public List<object> ObjectsResult { get; private set; }

        /// <summary>
        /// The elements removed; a removed pack is marked Deleted.
        /// </summary>
        public List<object> ObjectsDeleted { get; private set; }

        public ArrayEditorControl(object instance, object value)
        {
            _instance = instance;
            ObjectsResult = new List<object>();
            ObjectsDeleted = new List<object>();
            // A value that is not enumerable starts an empty list.
            IEnumerable list = value as IEnumerable;
            if (list != null)
                foreach (object o in list) ObjectsResult.Add(o);
            // For example, Pack[] and List<Pack> both give Pack. A non-generic collection gives
            // null, and then Add does nothing.
            _elementType = ElementType(value);

            listBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(CreateButton("Добавить", OnAddClick));
            buttons.Controls.Add(CreateButton("Удалить", OnRemoveClick));
            buttons.Controls.Add(CreateButton("Вверх", (s, e) => MoveSelected(-1)));
            buttons.Controls.Add(CreateButton("Вниз", (s, e) => MoveSelected(1)));
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(listBox);
            split.Panel1.Controls.Add(buttons);
            split.Panel2.Controls.Add(propertyGrid);
            Controls.Add(split);
            Size = new Size(560, 320);

            listBox.SelectedIndexChanged += (s, e) => propertyGrid.SelectedObject = listBox.SelectedItem;
            // Rebuilds the list so each entry's text follows the edited values, keeping the same
            // selection.
            propertyGrid.PropertyValueChanged += (s, e) => FillList(listBox.SelectedIndex);
            // Selecting index 0 also fills the property grid through SelectedIndexChanged; an
            // empty list gets −1 from FillList.
            FillList(0);
        }

        private static System.Windows.Forms.Button CreateButton(string text, EventHandler click)
        {
            System.Windows.Forms.Button bt = new System.Windows.Forms.Button { Text = text, AutoSize = true };
            bt.Click += click;
            return bt;
        }

        private static Type ElementType(object value)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (t.IsArray) return t.GetElementType();
            // For a generic type the first type argument is taken.
            return t.IsGenericType ? t.GetGenericArguments()[0] : null;
        }

        private void FillList(int selected)
        {
            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (object o in ObjectsResult) listBox.Items.Add(o);
            listBox.EndUpdate();
            // Clamps to the last item. For example, removing the last of 3 elements at index 2
            // selects index 1, and an empty list gives −1, meaning no selection.
            if (selected >= listBox.Items.Count) selected = listBox.Items.Count - 1;
            listBox.SelectedIndex = selected;
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            object o;
            // A Pack is created for the owning Class with an empty name; any other type needs a
            // parameterless constructor.
            if (_elementType == typeof(Pack) && _instance is Class)
                o = new Pack((Class)_instance, string.Empty);
            else if (_elementType != null)
                o = Activator.CreateInstance(_elementType);
            else return;
            ObjectsResult.Add(o);
            FillList(ObjectsResult.Count - 1);
        }

        private void OnRemoveClick(object sender, EventArgs e)
        {
            int idx = listBox.SelectedIndex;
            if (idx < 0) return;
            object o = ObjectsResult[idx];
            ObjectsResult.RemoveAt(idx);
            Pack pack = o as Pack;
            // A removed pack is marked Deleted as well as taken out of the list.
            if (pack != null) pack.Deleted = true;
            ObjectsDeleted.Add(o);
            FillList(idx);
        }

        private void MoveSelected(int step)
        {
            int idx = listBox.SelectedIndex;
            int to = idx + step;
            // Does nothing with no selection or when the move would leave the list, for example Up
            // on the first element.
            if (idx < 0 || to < 0 || to >= ObjectsResult.Count) return;
            object o = ObjectsResult[idx];
            ObjectsResult.RemoveAt(idx);
            ObjectsResult.Insert(to, o);
            FillList(to);
        }
    }
}
