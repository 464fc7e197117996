/*
 * Keeps a list of picked objects in which each row carries its object id in Tag and is mirrored in
 * a dictionary by that id, so repeats are found without scanning the list. AddObject is the only
 * way rows enter, and Delete or double-click removes the selected rows from both stores. With
 * UseQtt a second column holds a count that repeated adds raise. ObjectList rebuilds the result
 * from the rows in display order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Полоса выбранных объектов под видами ViewForm (режим выбора нескольких объектов): объекты
    /// добавляются из таблицы или дерева, Delete или двойной щелчок убирают строку. Результат
    /// выбора - ObjectList класса. С UseQtt повторное добавление объекта увеличивает его
    /// количество, без него повтор не добавляется.
    /// </summary>
    public class SelectionControl : UserControl
    {
        private readonly Class _class;
        private readonly ListView list;
        /// <summary>
        /// Holds exactly the rows in list, keyed by the same id that is stored in each row's Tag,
        /// so every add and every remove must touch both.
        /// </summary>
        private readonly Dictionary<string, ListViewItem> rows = new Dictionary<string, ListViewItem>();
        private bool _useQtt;

        public SelectionControl(Class cls)
        {
            _class = cls;
            list = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                SmallImageList = Images.ImageList
            };
            list.Columns.Add(cls != null ? cls.Label : string.Empty, 300);
            list.KeyDown += OnListKeyDown;
            list.DoubleClick += delegate { RemoveSelected(); };
            Controls.Add(list);
            Dock = DockStyle.Bottom;
            Height = 0;
        }

        /// <summary>
        /// Показывать колонку количества (поле-таблица с полем количества).
        /// </summary>
        public bool UseQtt
        {
            get { return _useQtt; }
            set
            {
                // Returning on an unchanged value keeps the count column from being added or
                // removed twice.
                if (_useQtt == value) return;
                _useQtt = value;
                // Turning the column on appends it at index 1 and gives every existing row a count
                // of 1; turning it off removes that column and each row's subitem 1.
                if (value) list.Columns.Add("Кол-во", 60, HorizontalAlignment.Right);
                else list.Columns.RemoveAt(1);
                foreach (ListViewItem row in rows.Values)
                {
                    if (value) row.SubItems.Add("1");
                    else row.SubItems.RemoveAt(1);
                }
            }
        }

        /// <summary>
        /// Выбранные объекты по порядку добавления.
        /// </summary>
        public ObjectList ObjectList
        {
            get
            {
                var res = new ObjectList(_class);
                // Reads list.Items rather than the dictionary, so the order is the order in which
                // rows were added.
                foreach (ListViewItem row in list.Items) res.Add((string)row.Tag);
                return res;
            }
        }

        /// <summary>
        /// Количество объекта (0 - его нет в списке).
        /// </summary>
        public int GetQtt(string oid)
        {
            ListViewItem row;
            if (!rows.TryGetValue(oid, out row)) return 0;
            // Without the count column, every listed object counts as 1.
            return _useQtt ? int.Parse(row.SubItems[1].Text) : 1;
        }

        public void AddObject(Object obj)
        {
            if (obj == null) return;
            string oid = obj.Id;
            ListViewItem row;
            // A repeated object never gets a second row. With UseQtt its count goes up, so adding
            // the same object three times shows 3; without UseQtt the repeat is ignored.
            if (rows.TryGetValue(oid, out row))
            {
                if (_useQtt) row.SubItems[1].Text = (int.Parse(row.SubItems[1].Text) + 1).ToString();
                return;
            }
            row = new ListViewItem(obj.Label, obj.ImageIndex) { Tag = oid };
            if (_useQtt) row.SubItems.Add("1");
            rows.Add(oid, row);
            list.Items.Add(row);
        }

        private void RemoveSelected()
        {
            // The selection is copied first because removing items changes SelectedItems while it
            // is still being enumerated.
            foreach (ListViewItem row in new List<ListViewItem>(GetSelected()))
            {
                rows.Remove((string)row.Tag);
                list.Items.Remove(row);
            }
        }

        private IEnumerable<ListViewItem> GetSelected()
        {
            foreach (ListViewItem row in list.SelectedItems) yield return row;
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) RemoveSelected();
        }
    }
}
