// Stand-in for the DevExpress property grid (DevExpress.XtraVerticalGrid), written from the way 005's
// ConfigControl and InfoControl use it: the WinForms PropertyGrid, whose focused item is reported as a
// category or editor row; with Editable off the object is shown read-only. Value cells are drawn by the
// PropertyGrid itself, so CustomDrawRowValueCell is not raised. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.XtraVerticalGrid.Rows
{
    public class RowProperties
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
    }

    public class BaseRow
    {
        public BaseRow() { Properties = new RowProperties(); }
        public RowProperties Properties { get; private set; }
    }

    public class CategoryRow : BaseRow { }

    public class EditorRow : BaseRow { }
}

namespace DevExpress.XtraVerticalGrid.Events
{
    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(BaseRow row, BaseRow oldRow) { Row = row; OldRow = oldRow; }
        public BaseRow Row { get; private set; }
        public BaseRow OldRow { get; private set; }
    }
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class CustomDrawRowValueCellEventArgs : EventArgs
    {
        public CustomDrawRowValueCellEventArgs(BaseRow row, AppearanceObject appearance) { Row = row; Appearance = appearance; }
        public BaseRow Row { get; private set; }
        public AppearanceObject Appearance { get; private set; }
    }
    public delegate void CustomDrawRowValueCellEventHandler(object sender, CustomDrawRowValueCellEventArgs e);
}

namespace DevExpress.XtraVerticalGrid
{
    public class PGridOptionsBehavior
    {
        private readonly PropertyGridControl grid;
        private bool editable = true;
        internal PGridOptionsBehavior(PropertyGridControl grid) { this.grid = grid; }
        public bool Editable { get { return editable; } set { editable = value; grid.ShowObject(); } }
        /// <summary>
        /// ResizeRowHeaders, ResizeRowValues, UseEnterAsTab and OptionsView.AutoScaleBands are only
        /// stored in this stub and change nothing in the PropertyGrid, unlike the library's
        /// options.
        /// </summary>
        public bool ResizeRowHeaders { get; set; } = true;
        public bool ResizeRowValues { get; set; } = true;
        public bool UseEnterAsTab { get; set; }
    }

    public class PGridOptionsView { public bool AutoScaleBands { get; set; } }

    public class VGridRows : IEnumerable
    {
        private readonly PropertyGridControl grid;
        internal VGridRows(PropertyGridControl grid) { this.grid = grid; }
        /// <summary>The rows come from the selected object; clearing them clears the object.</summary>
        public void Clear() { grid.SelectedObject = null; }
        /// <summary>
        /// Each enumeration builds new CategoryRow and EditorRow objects for every grid item,
        /// nested ones included. The rows it gives are never the same instances twice, nor the ones
        /// FocusedRowChanged passes, while the library keeps lasting row objects. Until a grid item
        /// is selected, this stub yields no rows.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            var rows = new List<BaseRow>();
            GridItem root = grid.SelectedGridItem;
            while (root != null && root.Parent != null) root = root.Parent;
            if (root != null) Collect(root, rows);
            return rows.GetEnumerator();
        }
        private static void Collect(GridItem item, List<BaseRow> rows)
        {
            foreach (GridItem child in item.GridItems) { rows.Add(PropertyGridControl.RowOf(child)); Collect(child, rows); }
        }
    }

    /// <summary>The WinForms PropertyGrid; FocusedRowChanged follows the selected grid item.</summary>
    [ToolboxItem(false)]
    public class PropertyGridControl : PropertyGrid, ISupportInitialize
    {
        private object selected;
        private BaseRow focusedRow;

        public PropertyGridControl()
        {
            OptionsBehavior = new PGridOptionsBehavior(this);
            OptionsView = new PGridOptionsView();
            Rows = new VGridRows(this);
        }

        public PGridOptionsBehavior OptionsBehavior { get; private set; }
        public PGridOptionsView OptionsView { get; private set; }
        public VGridRows Rows { get; private set; }
        /// <summary>
        /// ImageList is only stored and no row draws its images here, unlike the library.
        /// </summary>
        public ImageList ImageList { get; set; }

        public event FocusedRowChangedEventHandler FocusedRowChanged;
#pragma warning disable 67 // value cells are drawn by the PropertyGrid
        public event CustomDrawRowValueCellEventHandler CustomDrawRowValueCell;
#pragma warning restore 67

        /// <summary>The object shown; read-only (values greyed) while OptionsBehavior.Editable is off.</summary>
        public new object SelectedObject
        {
            get { return selected; }
            set { selected = value; ShowObject(); }
        }

        public void BeginInit() { }
        public void EndInit() { }
        public void BeginDataUpdate() { SuspendLayout(); }
        public void EndDataUpdate() { ResumeLayout(); Refresh(); }

        internal void ShowObject()
        {
            bool editable = OptionsBehavior.Editable;
            ViewForeColor = editable ? SystemColors.WindowText : SystemColors.GrayText;
            base.SelectedObject = selected == null || editable ? selected : new ReadOnlyView(selected);
        }

        internal static BaseRow RowOf(GridItem item)
        {
            if (item == null) return null;
            BaseRow row = item.GridItemType == GridItemType.Category ? (BaseRow)new CategoryRow() : new EditorRow();
            row.Properties.Caption = item.Label;
            row.Properties.FieldName = item.PropertyDescriptor != null ? item.PropertyDescriptor.Name : item.Label;
            return row;
        }

        protected override void OnSelectedGridItemChanged(SelectedGridItemChangedEventArgs e)
        {
            base.OnSelectedGridItemChanged(e);
            var old = focusedRow;
            focusedRow = RowOf(e.NewSelection);
            if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs(focusedRow, old));
        }

        /// <summary>Shows an object's properties without letting them be set.</summary>
        private class ReadOnlyView : CustomTypeDescriptor
        {
            private readonly object target;
            public ReadOnlyView(object target) : base(TypeDescriptor.GetProvider(target).GetTypeDescriptor(target)) { this.target = target; }
            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                var list = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor p in base.GetProperties(attributes)) list.Add(new ReadOnlyProperty(p, target));
                return new PropertyDescriptorCollection(list.ToArray());
            }
            public override PropertyDescriptorCollection GetProperties() { return GetProperties(null); }
            public override object GetPropertyOwner(PropertyDescriptor pd) { return target; }
        }

        private class ReadOnlyProperty : PropertyDescriptor
        {
            private readonly PropertyDescriptor inner;
            private readonly object target;
            public ReadOnlyProperty(PropertyDescriptor inner, object target) : base(inner) { this.inner = inner; this.target = target; }
            public override Type ComponentType { get { return inner.ComponentType; } }
            public override bool IsReadOnly { get { return true; } }
            public override Type PropertyType { get { return inner.PropertyType; } }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component) { return inner.GetValue(target); }
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) { return inner.ShouldSerializeValue(target); }
        }
    }
}
