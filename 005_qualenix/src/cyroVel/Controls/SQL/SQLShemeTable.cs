/*
 * A WinForms panel that shows a grid of editable cells. Property labels sit in a left column, and
 * a scrollable gray panel to their right holds one column of cells for each model column. The data
 * lives in a Model of Columns, each of which is a ManagedArray of Cells tied to Properties. Adding
 * a column to the model, or adding a cell to a column already in the model, raises
 * Model.ItemAdded; that adds the property labels and cell controls and then recomputes every
 * bound. Columns arrive by drag and drop: registered DragDropAgregate objects decide which dropped
 * objects they accept and build a Column for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace cyroVel.Controls.SQL
{
    public class SQLShemeTable : Panel
    {
        // column widths and cell width/height are same for all instances
        static int LABEL_WIDTH = 120;
        static int CELL_WIDTH = 150;
        static int CELL_HEIGHT = 20;

        public List<DragDropAgregate> DragDropAgregates { get; private set; }
        public Model DataSource { get; private set; }
        /// <summary>
        /// Enumeration order of this dictionary sets both the label rows and the cell rows in
        /// getCellPoint, so labels and cells stay aligned.
        /// </summary>
        private Dictionary<Property, Control> _properties = new Dictionary<Property, Control>(); // control - label
                                                                                                  //  column is table raw - needs to remeber the position during the layout
        private Panel table = new Panel();

        public SQLShemeTable()
        {
            AllowDrop = true;

            DragDropAgregates = new List<DragDropAgregate>();

            DataSource = new Model();
            // Model re-raises ItemAdded when a cell joins a column already in it, so controls are
            // refreshed then too. Removing a column takes only its cells off the table; labels
            // stay.
            DataSource.ItemAdded += Source_ItemAdded;
            DataSource.ItemRemoved += (sender, item) => removeColumnControls(item);

            table.AutoScroll = true;
            table.BorderStyle = BorderStyle.FixedSingle;
            table.BackColor = Color.LightGray;

            Controls.Add(table);
        }

        #region Drag n Drop
        /// <summary>
        /// Gathers the data of every format the drag offers and flattens object arrays, so
        /// aggregates see each dragged object on its own. The same object can appear once per
        /// format.
        /// </summary>
        List<object> getDragDataList(IDataObject dataObject)
        {
            var result = new List<object>();
            string[] formats = dataObject.GetFormats();
            foreach (var format in formats)
            {
                var temp_data_source = dataObject.GetData(format);
                if (temp_data_source is object[])
                    result.AddRange(temp_data_source as object[]);
                else
                    result.Add(temp_data_source);
            }
            return result;
        }
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);

            var data_sources = getDragDataList(drgevent.Data);

            // The break leaves only the inner loop. The effect becomes All as soon as any
            // aggregate approves any object, and is left unchanged otherwise.
            foreach (var aggregate in DragDropAgregates)
                foreach (var item in data_sources)
                    if (aggregate.isApprove(this, item))
                    {
                        drgevent.Effect = DragDropEffects.All;
                        break;
                    }
        }
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);

            var data_sources = getDragDataList(drgevent.Data);

            // Every approving aggregate builds a column for every object it approves, so one drop
            // can add several columns. A null column is ignored, and a column instance already in
            // the model is not added twice.
            foreach (var aggregate in DragDropAgregates)
                foreach (var item in data_sources)
                    if (aggregate.isApprove(this, item))
                    {
                        Column column = aggregate.createColumnFrom(this, item);

                        if (column != null)
                            DataSource.setItem(column);
                    }
        }
        #endregion

        #region ManagedArray
        /// <summary>
        /// A list that raises events around adds and removes. Derived classes override the On
        /// methods to react to them.
        /// </summary>
        public class ManagedArray<CLASS>
        {
            private List<CLASS> _items = new List<CLASS>();
            public IEnumerable<CLASS> Items
            {
                get
                {
                    return _items;
                }
            }
            public ManagedArray() { }

            public delegate void ItemChangeDelegate(ManagedArray<CLASS> sender, CLASS item);

            public event ItemChangeDelegate ItemAdding;
            protected virtual void OnItemAdding(CLASS item)
            {
                if (ItemAdding != null)
                    ItemAdding.Invoke(this, item);
            }

            public event ItemChangeDelegate ItemAdded;
            protected virtual void OnItemAdded(CLASS item)
            {
                if (ItemAdded != null)
                    ItemAdded.Invoke(this, item);
            }

            public event ItemChangeDelegate ItemRemoved;
            protected virtual void OnItemRemoved(CLASS item)
            {
                if (ItemRemoved != null)
                    ItemRemoved.Invoke(this, item);
            }

            /// <summary>
            /// Returns the first item for which comparator(item, pattern) is true. A null pattern
            /// always yields defaultValue without calling the comparator.
            /// </summary>
            public CLASS getItem(object pattern, Func<CLASS, object, bool> comparator, CLASS defaultValue)
            {
                if (pattern == null)
                    return defaultValue;

                foreach (var item in _items)
                    if (comparator.Invoke(item, pattern))
                        return item;
                return defaultValue;
            }
            /// <summary>
            /// An item already present by Contains is rejected with false and raises no events.
            /// Otherwise ItemAdding fires before the item is in the list and ItemAdded fires after.
            /// </summary>
            public bool setItem(CLASS item)
            {
                if (_items.Contains(item))
                    return false;

                OnItemAdding(item);
                _items.Add(item);
                OnItemAdded(item);
                return true;
            }
            /// <summary>
            /// ItemRemoved fires only when the item was actually in the list.
            /// </summary>
            public bool removeItem(CLASS item)
            {
                if (!_items.Remove(item))
                    return false;

                OnItemRemoved(item);
                return true;
            }
        }
        #endregion

        #region Property
        public enum Types { String, Boolean };
        /// <summary>
        /// Only the String type can carry a DataSource. A DataSource that is
        /// IEnumerable&lt;object&gt; turns the property's cells into combo boxes.
        /// </summary>
        public class Property
        {
            public string Title { get; private set; }
            public Types Type { get; private set; }
            public object DataSource { get; private set; }
            private Property(string Title, Types Type, object DataSource)
            {
                this.Title = Title;
                this.Type = Type;
                this.DataSource = DataSource;
            }

            public Property(string Title, Types Type) : this(Title, Type, null) { }
            public Property(string Title, object DataSource) : this(Title, Types.String, DataSource) { }
            public Property(string Title) : this(Title, Types.String, null) { }
        }
        /// <summary>
        /// Labels are stacked in dictionary order at CELL_HEIGHT steps. Every cell is then placed
        /// from its column and row indices, and adding AutoScrollPosition.X (zero or negative)
        /// keeps the cells in line with the current horizontal scroll.
        /// </summary>
        private void placeControls()
        {
            int index = 0;
            foreach (var item in _properties)
            {
                item.Value.SetBounds(0, index * CELL_HEIGHT, LABEL_WIDTH - 5, CELL_HEIGHT);
                index++;
            }

            foreach (var column in DataSource.Items)
                foreach (var cell in column.Items)
                {
                    var rect = getCellBounds(cell);
                    rect.X += table.AutoScrollPosition.X;
                    cell.Bounds = rect;
                }
        }
        /// <summary>
        /// Returns false for a property that is already present, so a property shared by several
        /// columns gets a single label. A new label takes the next free row.
        /// </summary>
        public bool addProperty(Property property)
        {
            if (_properties.ContainsKey(property))
                return false;

            var label = new Label();
            label.AutoSize = false;
            label.TextAlign = ContentAlignment.MiddleRight;
            label.Text = property.Title;
            label.SetBounds(0, _properties.Count * CELL_HEIGHT, LABEL_WIDTH - 5, CELL_HEIGHT);

            _properties.Add(property, label);

            Controls.Add(label);
            return true;
        }
        #endregion

        #region Columns
        public class Column : ManagedArray<Cell>
        {
            public Cell getItem(Property property)
            {
                // Matches a cell by reference to the same Property instance.
                return getItem(property, (item, pattern) => item.SourceProperty == pattern, null);
            }
            public void setItem(Property property, object value)
            {
                setItem(new Cell(property, value));
            }

            public object Embed { get; set; }

            public IEnumerable<Property> Properties
            {
                get
                {
                    foreach (var item in Items)
                        yield return item.SourceProperty;
                }
            }
        }
        public class Model : ManagedArray<Column>
        {
            /// <summary>
            /// Subscribing to each added column lets a cell added to it later re-raise the model's
            /// ItemAdded for that column.
            /// </summary>
            protected override void OnItemAdded(Column item)
            {
                base.OnItemAdded(item);
                item.ItemAdded += item_ItemAdded;
            }
            protected override void OnItemRemoved(Column item)
            {
                base.OnItemRemoved(item);
                item.ItemAdded -= item_ItemAdded;
            }
            private void item_ItemAdded(ManagedArray<Cell> sender, Cell item)
            {
                // Calls the base OnItemAdded directly rather than this class's override, so the
                // column is not subscribed a second time.
                var column = getItem(item);
                base.OnItemAdded(column);
            }
            public Column getItem(Object embed)
            {
                return getItem(embed, (item, pattern) => item.Embed == pattern, null);
            }
            public Column getItem(Cell cell)
            {
                return getItem(cell, (item, pattern) => item.Items.Contains(pattern as Cell), null);
            }
            public Column getItem(Property property)
            {
                // Returns the first column that has a cell for the property.
                return getItem(property, (item, pattern) => item.getItem(pattern as Property) != null, null);
            }
        }

        private void Source_ItemAdded(ManagedArray<Column> sender, Column item)
        {
            addColumnControls(item);
        }
        #endregion

        #region DragDropAgregate
        public abstract class DragDropAgregate
        {
            public abstract bool isApprove(SQLShemeTable container, object data);
            public abstract Column createColumnFrom(SQLShemeTable container, object data);
        }
        #endregion

        #region Cell
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // Keeps the cell panel to the right of the label column, filling the remaining width
            // and height.
            table.SetBounds(LABEL_WIDTH, 0, Width - LABEL_WIDTH, Height);
        }
        public interface ICellControl
        {
            object Value { get; set; }
        }
        public class CellCheckBoxControl : CheckBox, ICellControl
        {
            public object Value
            {
                get { return Checked; }
                // Anything other than a boolean true leaves the box unchecked.
                set { Checked = value is bool && (bool)value; }
            }

            public CellCheckBoxControl()
            {
                AutoSize = false;
                CheckAlign = ContentAlignment.MiddleCenter;
                BackColor = Color.White;
                Margin = new Padding(0, 0, 0, 0);
                Dock = DockStyle.Fill;
            }
        }
        public class CellTextBoxControl : TextBox, ICellControl
        {
            public object Value
            {
                get { return Text; }
                // A null value shows as an empty string.
                set { Text = value == null ? "" : value.ToString(); }
            }
            public CellTextBoxControl()
            {
                BorderStyle = BorderStyle.None;
                Margin = new Padding(2, 2, 2, 2);
                AutoSize = false;
                Dock = DockStyle.Fill;
            }
        }
        public class CellComboBoxControl : ComboBox, ICellControl
        {
            public object Value
            {
                get { return SelectedItem; }
                set { SelectedItem = value; }
            }

            public CellComboBoxControl()
            {
                FlatStyle = FlatStyle.Flat;
                Margin = new Padding(0, 0, 0, 0);
                Dock = DockStyle.Fill;
            }
        }
        /// <summary>
        /// A white panel that wraps one editing control. Its Padding copies the control's Margin,
        /// so the docked control is inset by 2 pixels for a text box and not at all for the others.
        /// Value is read straight from the control.
        /// </summary>
        public class Cell : Panel
        {
            public Property SourceProperty { get; private set; }
            public object Value { get { return Control.Value; } }
            public ICellControl Control { get; private set; }

            public Cell(Property property, object value)
            {
                SourceProperty = property;
                BackColor = Color.White;

                Control = createControl(property, value);
                Padding = (Control as Control).Margin;
                Controls.Add(Control as Control);
            }
            private static ICellControl createControl(Property property, object value)
            {
                if (property.Type == Types.Boolean)
                    return createCheckBox(property, value);

                return createTextBox(property, value);
            }
            private static ICellControl createCheckBox(Property property, object value)
            {
                return new CellCheckBoxControl() { Value = value };
            }
            /// <summary>
            /// List items are shown as their ToString text, and Value is assigned only after the
            /// list is bound.
            /// </summary>
            private static ICellControl createTextBox(Property property, object value)
            {
                ICellControl control;
                if (property.DataSource is IEnumerable<object>)
                {
                    control = new CellComboBoxControl();
                    List<string> list = new List<string>();
                    foreach (var item in property.DataSource as IEnumerable<object>)
                        list.Add(item.ToString());
                    (control as CellComboBoxControl).DataSource = list;
                }
                else
                    control = new CellTextBoxControl();
                control.Value = value;
                return control;
            }
        }
        #endregion

        #region Layout
        /// <summary>
        /// The column index counts model columns until the one that holds this cell. The row index
        /// counts properties until the cell's own property. An index that is not found equals the
        /// count, one past the last. The point is (column, row); for example, the second property
        /// of the third column gives (2,1).
        /// </summary>
        private Point getCellPoint(Cell cell)
        {
            int left = 0;
            foreach (var item in _properties)
            {
                if (cell.SourceProperty == item.Key)
                    break;
                left++;
            }

            int top = 0;
            foreach (var item in DataSource.Items)
            {
                if (item.getItem(cell, (item_, pattern) => item_ == pattern, null) != null)
                    break;
                top++;
            }

            return new Point(top, left);
        }
        /// <summary>
        /// With CELL_WIDTH 150 and CELL_HEIGHT 20, point (2,1) gives a 149x19 rectangle at 300,20.
        /// The one-pixel gap lets the gray background show as grid lines between white cells.
        /// </summary>
        private Rectangle getCellBounds(Cell cell)
        {
            var p = getCellPoint(cell);
            if (p.X < 0 || p.Y < 0)
                return Rectangle.Empty;

            return new Rectangle(p.X * CELL_WIDTH, p.Y * CELL_HEIGHT, CELL_WIDTH - 1, CELL_HEIGHT - 1);
        }
        /// <summary>
        /// Can run again for the same column when cells are added to it later. addProperty ignores
        /// properties it already knows, and then every control is repositioned.
        /// </summary>
        private void addColumnControls(Column column)
        {
            foreach (var cell in column.Items)
            {
                addProperty(cell.SourceProperty);
                table.Controls.Add(cell);
            }
            placeControls();
        }
        /// <summary>
        /// Labels of properties that no column uses any more stay in place.
        /// </summary>
        private void removeColumnControls(Column column)
        {
            foreach (var cell in column.Items)
                table.Controls.Remove(cell);

            placeControls();
        }
        #endregion
    }
}
