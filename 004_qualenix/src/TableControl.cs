/*
 * Shows the child elements of one field of an XML object as rows in a DevExpress banded grid and
 * lets the user edit them. Rows can be added, copied, deleted, moved down, dropped in as text, or
 * given one field value across a selection. Reload binds the field's DataSet to the grid with its
 * DataRoot set to Root, and hooks the DataSet's update events so the focused row survives
 * refreshes. Most edits run inside an UpdateObject scope on the owning object. An optional detail
 * panel shows the focused row in an ObjectControl, and an optional scanner box looks up objects by
 * code and adds or counts rows for them. SetControls recomputes toolbar, menu and column state
 * from ReadOnly and the TableField lock flags after most changes.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;

namespace qualenix {
  public class TableControl : QualenixFieldControl {
    #region Vars
    /// <summary>
    /// Cache from scanned text to the objects it found, keyed by oid. It is static, so every
    /// TableControl shares it, and disposing any instance empties it for all. Only texts that
    /// resolved to exactly one object are stored.
    /// </summary>
    private static Dictionary<string, Dictionary<string, Object>> ScanedList = new Dictionary<string, Dictionary<string, Object>>();
    /// <summary>
    /// The row collection bound to the grid. Reload takes it from DataField.DataSet, and its
    /// DataRoot is kept equal to Root by the Root setter and by SetValue.
    /// </summary>
    public  DataSet DataSet;
    private CheckedListBoxControl listBox;
    /// <summary>
    /// Column whose checked-list filter popup was opened last. OnGridViewColumnFilterChanged reads
    /// it together with listBox.
    /// </summary>
    private GridColumn columnFilter;
    /// <summary>
    /// Row handle to refocus after a DataSet refresh. DataSet_BeforeUpdate and DataSet_OnAddNew set
    /// it, and DataSet_AfterUpdate restores it.
    /// </summary>
    private int pos;
    /// <summary>
    /// Nesting depth of DataSet update notifications. Only the outermost BeforeUpdate saves pos,
    /// and only the AfterUpdate that brings the depth back to zero refreshes the view.
    /// </summary>
    private int updating;
    /// <summary>
    /// Set while OnGridViewColumnFilterChanged removes a filter, because that removal raises
    /// ColumnFilterChanged again.
    /// </summary>
    private bool remove;
    /// <summary>
    /// Computed at the end of PrepareGrid. While it is true, Enter navigation in getAvailableCell
    /// does nothing.
    /// </summary>
    private bool allColumnsIsReadOnly;
    /// <summary>
    /// Detail editor inside pnlEditor. ReloadSubForm creates it once and then only changes its
    /// Root.
    /// </summary>
    private ObjectControl sub_control;
    /// <summary>
    /// _scan_field, _qtt_field and _table_field cache the lookups made by their properties and are
    /// reset in Dispose.
    /// </summary>
    private Field _scan_field;
    private Field _qtt_field;
    private TableField _table_field;
    private ColorConverter ColorConvert = new ColorConverter();
    /// <summary>
    /// Codes taken from the scanner box on Enter. Scan consumes them and always clears the queue in
    /// its finally block.
    /// </summary>
    private Queue<string> scan_queue    = new Queue<string>();
    #endregion

    #region Properties
    public override bool ReadOnly {
      // Editable only when an object and a data field exist, a DataSet is bound, the class is
      // abstract or has at least RW access, and the object is not read-only. In that case the
      // field's own read-only rule, evaluated against DataSet.DataRoot, decides. Every other case
      // is read-only.
      get {
        if (this.Object == null || this.DataField == null)
          return true;
        if (DataSet != null && (this.Class.IsAbstract || this.Class.AccessLevel >= AccessLevel.RW) && !this.Object.ReadOnly)
          return this.DataField.GetReadOnly(DataSet.DataRoot);
        return true;
      }
    }
    // ------------------------------------------------------------------------
    private Color CellBackColor {
      // Background used for read-only cells: the form's colour when the control sits on a form,
      // otherwise the control's own colour.
      get {
        if (FindForm() == null)
          return BackColor;
        return FindForm().BackColor;
      }
    }
    // ------------------------------------------------------------------------
    private TableField TableField {
      // Resolved once: Field.UpgradeField when that is a TableField, otherwise a new TableField
      // wrapping Field. While Field is null nothing is cached, so a later call tries again.
      get {
        if (_table_field == null) {
          if (this.Field == null)
            return null;
          _table_field = this.Field.UpgradeField as TableField;
          if (_table_field == null)
            _table_field = new TableField(this.Field);
        }
        return _table_field;
      }
    }
    // ------------------------------------------------------------------------
    private Field ScanField {
      get {
        // The child field named by TableField.ScanField, used only if that name is non-empty and
        // exists in Field.Fields. A null result is not cached, so the lookup repeats until it
        // succeeds. A non-null value, on a control that is not read-only, turns the scanner on in
        // SetControls.
        if (_scan_field == null && TableField != null && TableField.ScanField.Length > 0
          && this.Field.Fields.ContainsKey(TableField.ScanField))
          _scan_field = this.Field.Fields[TableField.ScanField] as Field;
        return _scan_field;
      }
    }
    // ------------------------------------------------------------------------
    private Field QttField {
      get {
        // Same lookup as ScanField, for the quantity field that AddScanedObject increments.
        if (_qtt_field == null && TableField != null && TableField.QttField.Length > 0
          && this.Field.Fields.ContainsKey(TableField.QttField))
          _qtt_field = this.Field.Fields[TableField.QttField] as Field;
        return _qtt_field;
      }
    }
    // ------------------------------------------------------------------------
    private DevExpress.XtraGrid.Views.Grid.GridView FocusedView {
      // The view that has focus, which can be a detail view of an expanded master row. Falls back
      // to the main banded view when the focused view is not a GridView. Null once gridControl is
      // gone.
      get {
        if (gridControl == null)
          return null;
        DevExpress.XtraGrid.Views.Grid.GridView gv = gridControl.FocusedView as DevExpress.XtraGrid.Views.Grid.GridView;
        if (gv == null)
          return bandedGridView;
        return gv;
      }
    }
    // ------------------------------------------------------------------------
    private DataSet FocusedDataSet {
      get {
        // Row source of the focused view. For a detail view this is that detail's DataSet, not
        // this control's DataSet.
        if (FocusedView == null)
          return null;
        return FocusedView.DataSource as DataSet;
      }
    }
    // ------------------------------------------------------------------------
    public override xmlElement Root {
      get {
        return base.Root;
      }
      set {
        // Null or IsNull roots are ignored, so the previous root stays bound. Otherwise the new
        // root is pushed into the DataSet and the detail editor is reloaded.
        if (value == null || value.IsNull)
          return;
        base.Root = value;
        if (DataSet != null)
          DataSet.DataRoot = value;
        ReloadSubForm();
      }
    }
    // ------------------------------------------------------------------------
    public override TextPos TextPosition {
      get { return TextPos.Top; }
    }
    // ------------------------------------------------------------------------
    public xmlElement CurElement {
      // Always read from the main banded view, not FocusedView. Null when the focused row's object
      // is not an xmlElement.
      get { return GetElement(bandedGridView.FocusedRowHandle); }
    }
    #endregion

    #region Events
    /// <summary>
    /// Focuses and selects the newly added node. Because pos is set here, a DataSet_AfterUpdate
    /// that follows restores focus to the new row rather than to the row saved before the update.
    /// Errors are swallowed.
    /// </summary>
    private void DataSet_OnAddNew(xmlNode node) {
      try {
        DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
        if (gv == null)
          return;
        pos = DataSet.IndexOf(node as xmlElement);
        gv.ClearSelection();
        gv.SelectRow(pos);
        gv.FocusedRowHandle = pos;
      } catch { }
    }
    // ------------------------------------------------------------------------
    private void DataSet_AfterUpdate() {
      // Pairs with DataSet_BeforeUpdate. For the sequence Before, Before, After, After the depth
      // goes 1, 2, 1, 0, so only the last call refreshes the view.
      updating--;
      if (IsDisposed || updating > 0)
        return;
      DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
      if (gv == null)
        return;
      try {
        gv.RefreshData();
      } finally {
        gv.FocusedRowHandle = pos;
      }
    }
    // ------------------------------------------------------------------------
    private void DataSet_BeforeUpdate() {
      // Only the first, outermost call records the focused handle. With no focused view, pos
      // becomes 0.
      updating++;
      if (updating > 1)
        return;
      pos = FocusedView != null ? FocusedView.FocusedRowHandle : 0;
    }
    // ------------------------------------------------------------------------
    private void OnAddRowClick (object sender, EventArgs e) {
      // Commits any open editor and clears column filters so the new row is not hidden by a
      // filter. The row itself is created later, in OnCreateRecordTick, when tmCreateRecord fires.
      DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
      if (gv == null)
        return;
      gv.PostEditor();
      gv.ClearColumnsFilter();
      tmCreateRecord.Start();
    }
    // ------------------------------------------------------------------------
    private void OnDeleteRowClick(object sender, EventArgs e) {
      // Also reached from Escape in OnGridControlKeyDown and OnGridControlEditorKeyDown, always
      // with a confirmation prompt first. Any failure, including a missing view or DataSet, is
      // reported through Messages instead of being thrown.
      try {
        DevExpress.XtraGrid.Views.Grid.GridView gv  = FocusedView;
        if (gv == null) throw new Exception("FocusedView == null");
        if (FocusedDataSet == null)
          throw new Exception("FocusedDataSet == null");
        gv.ClearColumnsFilter();
        // Row ids are gathered before anything is removed, so the removal loop works from ids
        // rather than row handles that shift as rows go.
        List<string> del_list = new List<string>();
        int[] idxs = gv.GetSelectedRows();
        // With several rows selected, one prompt shows the count. Otherwise the single selected
        // row, or the focused row when nothing is selected, is the target, provided a row has
        // focus.
        if (idxs.Length > 1) {
          if (MessageBox.Show(String.Format("Удалить строки ({0})?", idxs.Length),
            FocusedDataSet.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
            != DialogResult.Yes)
            return;
          foreach (int i in idxs) {
            xmlElement Cur_Element = gv.GetRow (i) as xmlElement;
            del_list.Add (Cur_Element.SetID());
          }
        } else if (gv.FocusedRowHandle > -1) {
          if (MessageBox.Show("Удалить текущую строку?", FocusedDataSet.Name,
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
          if (idxs.Length != 0) {
            xmlElement Cur_Element = gv.GetRow(idxs[0]) as xmlElement;
            del_list.Add(Cur_Element.SetID());
          }
          else {
            xmlElement Cur_Element = gv.GetRow(gv.FocusedRowHandle) as xmlElement;
            del_list.Add(Cur_Element.SetID());
          }
        }
        // Nothing is selected or focused, or nothing was gathered, so no UpdateObject scope is
        // opened.
        if (del_list.Count == 0)
          return;
        try {
          using (UpdateObject obj_up = new UpdateObject(Object)) {
            foreach (string sid in del_list) {
              // For a DataField named "item" and the id "5", the path is item[@id='5'], and every
              // matching node under Root is removed.
              string sel = this.DataField.Name + "[@id='" + sid + "']";
              Root.RemoveNodes(sel);
            }
            obj_up.UseRecalc = true;
          }
        } finally {
          // The selection is cleared even if a removal throws.
          gv.ClearSelection();
        }
      } catch (Exception ex) { Messages.showException(ex);
      }
    }
    // ------------------------------------------------------------------------
    private void OnGridViewFocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e) {
      // Exactly one element, the current row, ends up with IsFocused true.
      // OnGridToolBarChangeDetail also calls this handler, passing null arguments.
      foreach (xmlElement oe in DataSet)
        oe.IsFocused = oe == CurElement;
      ReloadSubForm();
    }
    // ------------------------------------------------------------------------
    private void OnGridControlDragOver (object sender, DragEventArgs e) {
      // Maps the cursor to a row and a column while dragging. The 20 pixels at the start stand for
      // the row indicator. Example: header height 20, row height 18 raised to 20, no separator,
      // cursor y 65 gives (65-20)/20 = 2, so row 2 gets focus. With a first column 60 wide, x 70
      // falls inside it because 70 < 20+60.
      int column_width = 20;
      Point d_pos = new Point(e.X, e.Y);
      d_pos = gridControl.PointToClient(d_pos);
      int x_pos = d_pos.X;
      int y_pos = d_pos.Y;
      int rh = bandedGridView.RowHeight;
      if (rh < 20)
        rh = 20;
      int idx = (y_pos - bandedGridView.ColumnPanelRowHeight) / (rh + bandedGridView.RowSeparatorHeight);
      if (idx > -1 && idx < DataSet.Count)
        bandedGridView.FocusedRowHandle = idx;
      GridColumn column = null;
      foreach (GridColumn col in bandedGridView.Columns) {
        column_width += col.VisibleWidth;
        if (x_pos < column_width) {
          column = col;
          break;
        }
      }
      // Drops are refused above the header panel or past the last column. Otherwise the column
      // under the cursor becomes the focused column that OnGridControlDragDrop writes to.
      if (column == null || y_pos < bandedGridView.ColumnPanelRowHeight) {
        e.Effect = DragDropEffects.None;
      } else {
        e.Effect = DragDropEffects.All;
        bandedGridView.FocusedColumn = column;
      }
    }
    // ------------------------------------------------------------------------
    private void OnGridControlDragDrop(object sender, DragEventArgs e) {
      // Only the "Text" format is used. Its value is written into the attribute of the focused
      // column, which OnGridControlDragOver set.
      Point d_pos = new Point(e.X, e.Y);
      d_pos = gridControl.PointToClient(d_pos);
      int y_pos = d_pos.Y;
      if (y_pos < bandedGridView.RowSeparatorHeight)
        return;
      int rh = bandedGridView.RowHeight;
      if (rh < 20)
        rh = 20;
      // Unlike the drag-over calculation, this ignores the separator height. Example: y 70 with a
      // row height of 20 gives (70-20)/20 = 2.
      int old_idx = (y_pos - bandedGridView.ColumnPanelRowHeight) / rh;
      foreach (string format in e.Data.GetFormats()) {
        if (format == "Text") {
          object val = e.Data.GetData(format);
          xmlElement row;
          // A position inside the existing rows targets that row. Anything else creates a new
          // child element named Field.Name under Root.
          if (old_idx > -1 && old_idx<DataSet.Count) {
            bandedGridView.FocusedRowHandle = old_idx;
            row = bandedGridView.GetRow(old_idx) as xmlElement;
          } else
            row = Root.CreateChildElement(Field.Name);
          if (row!=null) {
            row.SetID();
            row.SetAttribute(bandedGridView.FocusedColumn.FieldName, val);
          }
        }
      }
      // Rows created or changed here are shown only after the data source is refreshed.
      gridControl.RefreshDataSource();
    }
    // ------------------------------------------------------------------------
    private void OnGridViewSelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e) {
      // Mirrors the selection of the main banded view into each element's IsSelected flag,
      // whichever view raised the event.
      foreach (xmlElement el in DataSet)
        el.IsSelected = false;
      foreach (int handle in bandedGridView.GetSelectedRows()) {
        xmlElement Cur_Element = GetElement(handle);
        if (Cur_Element!=null)
          Cur_Element.IsSelected = true;
      }
      SetControls();
    }
    // ------------------------------------------------------------------------
    private void OnGridViewClick(object sender, EventArgs e) {
      SetControls();
    }
    // ------------------------------------------------------------------------
    private void OnGridControlMouseClick(object sender, MouseEventArgs e) {
      // A click in the 20 by 20 top-left corner selects all rows.
      if (e.Y < 20 && e.X < 20)
        bandedGridView.SelectAll();
    }
    //-------------------------------------------------------------------------
    private void OnGridViewDragObjectOver(object sender, DevExpress.XtraGrid.Views.Base.DragObjectOverEventArgs e) {
      SetControls();
    }
    // ------------------------------------------------------------------------
    private void OnCreateRecordTick(object sender, EventArgs e) {
      // Stopping first makes the timer fire only once per OnAddRowClick.
      tmCreateRecord.Stop();
      DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
      if (gv == null || gv.DataSource == null)
        return;
      try {
        gridControl.Focus();
        System.Windows.Forms.Form frm = FindForm();
        frm.Focus();
        gv.PostEditor();
        gv.ClearSelection();
        string new_id;
        // Disposed in the finally block even when creation fails or returns early.
        UpdateObject obj_up = new UpdateObject(Object);
        try {
          obj_up.UseRecalc = true;
          // The new row is built in a throwaway <TMP/> document and appended to Root only at the
          // end. The element name comes from the focused view's DataSet RunContext, which handles
          // detail views, or else from this DataField.
          using (xmlDocument tmp_doc = new xmlDocument()) {
            tmp_doc.LoadXML("<TMP/>");
            if (tmp_doc.Root == null)
              throw new Exception("tmp_doc.Root == null");
            bool cancel = false;
            DataField cls_fld = (gv.DataSource as DataSet).RunContext as DataField;
            if (cls_fld == null)
              cls_fld = this.DataField;
            xmlElement row = tmp_doc.Root.CreateChildElement (cls_fld.Name);
            if (row == null) return;
            // The id is kept so the new row can be looked up after it is appended.
            new_id = row.SetID();
            // Each field of the row class that has a ControlButtonClick method is run with the new
            // row. A true result marks the creation as cancelled. A failing field is skipped
            // without stopping the others.
            foreach (qualenix.Field field in cls_fld.Fields) {
              try {
                if (field == null) continue;
                if (row.IsDisposed) continue;
                if (string.IsNullOrEmpty(field.Default)
                  && string.IsNullOrEmpty(row.GetAttribute(field.Name)))
                  row.SetAttribute(field.Name, row.XQuery(field.Default));
                if (field.TypeClass == null) continue;
                if (field.FindMethod("ControlButtonClick") == null)
                  continue;
                object res = field.Run("ControlButtonClick", new object[] { row });
                if (res != null && res is bool && (bool)res)
                  cancel = true;
              } catch { }
            }
            // Checked again after the field methods have run, because the control or its data
            // source may be gone by then.
            if (IsDisposed || gv.DataSource == null) return;
            // A cancelled row is dropped only while it has fewer than two attributes. A row
            // holding just the id from SetID is removed; a row a field method has filled in is
            // kept.
            if (cancel && row.Attributes.Count < 2) {
              row.Remove();
            } else {
              // Field methods may have added more elements under TMP. Every one of them gets each
              // field's default, computed by XQuery against that element, for each attribute that
              // is still empty.
              if (tmp_doc.Root.ChildElements.Count > 0) {
                foreach (qualenix.Field field in cls_fld.Fields) {
                  try {
                    if (field == null) continue;
                    if (field.Default != null && field.Default.Length > 0) {
                      foreach (xmlElement el in tmp_doc.Root.ChildElements) {
                        if (string.IsNullOrEmpty(el.GetAttribute(field.Name)))
                          el.SetAttribute(field.Name, el.XQuery(field.Default));
                      }
                    }
                  } catch { }
                }
                // Moves all prepared rows into the real Root in one call.
                Root.AppendList(tmp_doc.Root.ChildElements);
                if (gv.Columns.Count == 0) return;
              }
            }
          }
          Root.SelectSingleNode("*[@id='" + new_id + "']");
          DataField.SetFieldValue();
          (gv.DataSource as DataSet).UpdateDataSet();
          // After the refresh, editing starts in the first visible column.
          gv.FocusedColumn = gv.GetVisibleColumn(0);
        } finally {
          if (obj_up != null) obj_up.Dispose();
        }
      } catch (Exception E) {
        Messages.ShowException(E);
      }
    }
    //--------------------------------------------------------------------------
    private void OnGridViewCustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e) {
      try {
        // Serves both the main view and detail views, so the view is taken from sender.
        DevExpress.XtraGrid.Views.Grid.GridView gv = sender as DevExpress.XtraGrid.Views.Grid.GridView;
        xmlElement xel = gv.GetRow(e.RowHandle) as xmlElement;
        if (xel == null)
          return;
        // Read-only columns get a light grey background. Negative decimals are painted red;
        // otherwise a column with an editor takes that editor's fore colour.
        if (e.Column.ReadOnly) {
          e.Appearance.BackColor = Color.WhiteSmoke;
          e.Appearance.ForeColor = Color.FromArgb(50, 100, 100);
        }
        if (e.Column.ColumnType == typeof (decimal) && e.CellValue != null && e.CellValue is decimal && (decimal) e.CellValue < 0M)
          e.Appearance.ForeColor = Color.Red;
        else if (e.Column.ColumnEdit != null) {
          e.Appearance.ForeColor = e.Column.ColumnEdit.Appearance.ForeColor;
          // Column read-only state is copied from the repository editor while cells are painted.
          e.Column.OptionsColumn.ReadOnly = e.Column.ColumnEdit.ReadOnly;
        }
      } catch { }
    }
    //--------------------------------------------------------------------------
    private void OnDownClick(object sender, EventArgs e) {
      // Moves the current row below the next sibling that has the same element name, skipping
      // siblings with other names. Nothing happens when there is no such sibling.
      try {
        if (CurElement == null) return;
        xmlElement Cur_El = CurElement;
        xmlElement Next_El = Cur_El.NextSibling as xmlElement;
        while (Next_El != null && Next_El.Name != Cur_El.Name)
          Next_El = Next_El.NextSibling as xmlElement;
        if (Next_El == null) return;
        //-----------------------------------------------------------------------
        Cur_El.InsertAfter (Next_El);
        //-----------------------------------------------------------------------
        int cur_idx = bandedGridView.FocusedRowHandle;
        // SetValue pushes Root back into the DataSet after the XML was reordered. Focus then
        // follows the moved row to handle cur_idx + 1.
        SetValue();
        bandedGridView.ClearSelection();
        bandedGridView.FocusedRowHandle = cur_idx + 1;
        bandedGridView.SelectRow(bandedGridView.FocusedRowHandle);
      } catch { }
    }
    //--------------------------------------------------------------------------
    private void OnCopyRowClick(object sender, EventArgs e) {
      // Throws when there is no current row or it has no parent.
      bandedGridView.ClearColumnsFilter();
      if (CurElement == null || CurElement.ParentNode == null)
        throw new Exception("CurElement == null || CurElement.ParentNode == null");
      using (new UpdateObject(Root.OwnerDocument)) {
        xmlDocument doc = new xmlDocument();
        try {
          // Cloning through a serialised copy in a separate document gives an independent element,
          // which is then given a fresh id.
          doc.LoadXML (CurElement.XML);
          if (doc.Root == null) throw new Exception("doc.Root == null\r\n"+doc.Error);
          doc.Root.RemoveAttribute("id");
          doc.Root.SetID();
          // AppendChild returns the appended node, and InsertAfter puts it right after the
          // original. Rows A, B, C with B focused at handle 1 become A, B, B', C with focus at 2.
          CurElement.ParentNode.AppendChild (doc.Root).InsertAfter(CurElement);
        } finally {
          doc.Dispose();
        }
        int cur_idx = bandedGridView.FocusedRowHandle;
        bandedGridView.ClearSelection();
        SetValue();
        bandedGridView.FocusedRowHandle = cur_idx + 1;
        bandedGridView.SelectRow(bandedGridView.FocusedRowHandle);
      }
    }
    //--------------------------------------------------------------------------
    private void OnGridViewMouseWheel(object sender, MouseEventArgs e) {
      // The wheel moves the focused row one step instead of scrolling: wheel up moves to the
      // previous row, wheel down to the next.
      if (e.Delta > 0)
        bandedGridView.MovePrev();
      else
        bandedGridView.MoveNext();
    }
    //--------------------------------------------------------------------------
    private void OnGridViewCustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e) {
      try {
        // Serves detail views too, so the view and its DataSet come from sender.
        DevExpress.XtraGrid.Views.Grid.GridView View = (GridView) sender;
        if (e.RowHandle < 0 || !e.Info.IsRowIndicator)
          return;
        int data_index = View.GetDataSourceRowIndex(e.RowHandle);
        if (data_index < 0)
          return;
        DataSet ds = View.DataSource as DataSet;
        if (ds.Count == 0)
          return;
        // Only rows whose element has a non-empty clr attribute are custom drawn. The value goes
        // through ColorConverter, so names such as Red or #FF0000 work, and anything unparseable
        // falls back to black.
        string cstr = ds[data_index].GetAttribute("clr");
        if (cstr.Length > 0) {
          System.Drawing.Color cl = System.Drawing.Color.Black;
          try { cl = (System.Drawing.Color) ColorConvert.ConvertFromString(cstr);
          } catch { }
          System.Drawing.Brush br = qualenix.Utils.getSolidBrush(cl);
          // The colour fills the indicator inset by 2 pixels on each side and 1 pixel at the top.
          // Bounds 30 by 20 at (0, 40) give the rectangle (2, 41, 26, 17).
          int w = e.Bounds.Width - 4;
          int h = e.Bounds.Height - 3;
          int left = e.Bounds.Location.X + 2;
          int top = e.Bounds.Location.Y + 1;
          // The default indicator is painted first, and the colour is laid over it.
          e.Painter.DrawObject(e.Info);
          e.Graphics.FillRectangle(br, new System.Drawing.Rectangle(left, top, w, h));
          // The colour covers the indicator image, so the image is drawn again, centred in the
          // bounds.
          if (e.Info.ImageIndex > -1) {
            DevExpress.Utils.ImageCollection ic = e.Info.ImageCollection as DevExpress.Utils.ImageCollection;
            w = ic.ImageSize.Width;
            h = ic.ImageSize.Height;
            left = e.Bounds.Location.X + (e.Bounds.Width - w) / 2;
            top = e.Bounds.Location.Y + (e.Bounds.Height - h) / 2;
            e.Graphics.DrawImage(ic.Images[e.Info.ImageIndex], new System.Drawing.Rectangle(left, top, w, h));
          }
          // Stops the grid from painting the indicator again over the custom drawing.
          e.Handled = true;
        }
      } catch { }
    }
    //-------------------------------------------------------------------------
    private void OnTableControlBackColorChanged(object sender, EventArgs e) {
      toolStripMain.BackColor = BackColor;
      SetControls();
    }
    //-------------------------------------------------------------------------
    private void OnGridControlBackColorChanged(object sender, EventArgs e) {
      SetControls();
    }
    // ------------------------------------------------------------------------
    private void OnTableControlVisibleChanged(object sender, EventArgs e) {
      // Lazy load: data is bound the first time the control becomes visible with no data source.
      if (!Visible || IsDisposed) return;
      if (gridControl.DataSource != null) return;
      Reload();
      SetControls();
    }
    //-------------------------------------------------------------------------
    private void OnTextBoxScannerKeyPress(object sender, KeyPressEventArgs e) {
      // Every key press stops the timer, so Scan waits until input has paused after Enter.
      timerScanner.Stop();
      if (!textBoxScanner.Enabled || e.KeyChar!='\r')
        return;
      // Codes are split on '|' and on line breaks and trimmed. "A | B C" becomes the two queue
      // entries "A" and "B C".
      foreach (string sc in textBoxScanner.Text.Trim().Replace('|', '\n').Split('\n'))
        scan_queue.Enqueue(sc.Trim());
      // Selecting the text lets the next scan overwrite it.
      textBoxScanner.SelectAll();
      e.Handled = true;
      timerScanner.Start();
    }
    //-------------------------------------------------------------------------
    private void OnTimerScannerTick(object sender, EventArgs e) {
      timerScanner.Stop();
      // The box stays disabled while Scan runs, and Scan's finally block enables it again.
      textBoxScanner.Enabled = false;
      Scan ();
    }
    //-------------------------------------------------------------------------
    private void OnGridToolBarChangeDetail(object param) {
      int mode;
      // The parameter is a menu item tag such as "1". Non-numeric text becomes -1, which falls to
      // the default branch.
      if (!int.TryParse((string)param, out mode))
        mode = -1;
      gridToolBar.DetailMode = (DetailMode) mode;
      switch (gridToolBar.DetailMode) {
        case DetailMode.Bottom:
          // Bottom mode halves the grid's height and stores it as the detail height: a 400 pixel
          // grid becomes 200. Right mode does the same with the width.
          gridToolBar.DetailsHeight = gridControl.Height = gridControl.Height / 2;
          break;
        case DetailMode.Right:
          gridToolBar.DetailsWidth = gridControl.Width = gridControl.Width / 2;
          break;
        default:
          // Any other mode stores half of the control's own size.
          gridToolBar.DetailsHeight = Height / 2;
          gridToolBar.DetailsWidth = Width / 2;
          break;
      }
      SetControls();
      // Reloads the detail editor for the current row under the new layout.
      OnGridViewFocusedRowChanged(this, null);
      Invalidate(true);
    }
    //-------------------------------------------------------------------------
    private void OnGridViewMasterRowExpanded(object sender, DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventArgs e) {
      // Gives a newly expanded detail view the same column setup, drawing and selection handling
      // as the main view, using the DataField in its DataSet's RunContext.
      DevExpress.XtraGrid.Views.Grid.GridView View = (GridView) sender;
      View = View.GetDetailView(e.RowHandle, e.RelationIndex) as DevExpress.XtraGrid.Views.Grid.GridView;
      View.BeginUpdate();
      DataSet ds = View.DataSource as DataSet;
      View.Name = ds.Name;
      PrepareGrid (View, ds.RunContext as DataField);
      // Each handler is removed before it is added, so expanding the same detail view again does
      // not attach it twice.
      View.CustomDrawRowIndicator -= new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(OnGridViewCustomDrawRowIndicator);
      View.CustomDrawCell -= new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(OnGridViewCustomDrawCell);
      View.MasterRowExpanded -= new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(OnGridViewMasterRowExpanded);
      View.SelectionChanged -= new DevExpress.Data.SelectionChangedEventHandler(OnGridViewSelectionChanged);
      View.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(OnGridViewCustomDrawRowIndicator);
      View.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(OnGridViewCustomDrawCell);
      View.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(OnGridViewMasterRowExpanded);
      View.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(OnGridViewSelectionChanged);
      gridToolBar.LoadSettings(View, null);
      SetControls(View);
      View.EndUpdate();
    }
    //-------------------------------------------------------------------------
    private void OnTableControlLoad(object sender, EventArgs e) {
      SetControls();
    }
    //-------------------------------------------------------------------------
    private void OnDetailNoneClick(object sender, EventArgs e) {
      // Shared by the three detail menu items, whose tags "0", "1" and "2" give the DetailMode.
      // Choosing the mode already active changes nothing.
      ToolStripMenuItem ti = sender as ToolStripMenuItem;
      if (ti == null) return;
      ti.Checked = true;
      int mode;
      int.TryParse(ti.Tag.ToString(), out mode);
      if (gridToolBar.DetailMode == (DetailMode)mode)
        return;
      gridToolBar.DetailMode = (DetailMode) mode;
      // The other items are unchecked, and the clicked item alone triggers the layout change.
      foreach (ToolStripMenuItem i in tbDetail.DropDown.Items) {
        if (ti == i) {
          OnGridToolBarChangeDetail(i.Tag);
        } else
          i.Checked = false;
      }
    }
    //-------------------------------------------------------------------------
    private void OnPanelEditorSizeChanged(object sender, EventArgs e) {
      // Keeps the toolbar's stored detail size in step with the panel as the user drags the
      // splitter.
      if (gridToolBar == null)
        return;
      gridToolBar.DetailsHeight = pnlEditor.Height;
      gridToolBar.DetailsWidth = pnlEditor.Width;
    }
    //-------------------------------------------------------------------------
    private void OnGridControlEditorKeyDown(object sender, KeyEventArgs e) {
      // Enter moves to the next editable cell. Escape deletes only when no cell editor is open, so
      // the first Escape can close an editor without deleting anything.
      if (e.KeyData == Keys.Return)
        getAvailableCell();
      DevExpress.XtraGrid.GridControl gc = sender as DevExpress.XtraGrid.GridControl;
      if (e.KeyData == Keys.Escape && gc.FocusedView.ActiveEditor == null)
        OnDeleteRowClick(null, null);
    }
    //-------------------------------------------------------------------------
    private void OnGridControlKeyDown(object sender, KeyEventArgs e) {
      if (e.KeyData == Keys.Escape)
        OnDeleteRowClick(null, null);
    }
    //-------------------------------------------------------------------------
    private void gridToolBar1_AfterLoadSettings() {
      SetControls();
    }
    //-------------------------------------------------------------------------
    private void OnGridViewShowFilterPopupCheckedListBox(object sender, FilterPopupCheckedListBoxEventArgs e) {
      columnFilter = e.Column;
      // The handler is removed before it is added, so it stays attached once however often the
      // popup opens.
      e.CheckedComboBox.Popup -= new EventHandler(OnCheckedComboBoxPopup);
      e.CheckedComboBox.Popup += new EventHandler(OnCheckedComboBoxPopup);
    }
    //-------------------------------------------------------------------------
    private void OnCheckedComboBoxPopup(object sender, EventArgs e) {
      CheckedPopupContainerForm popupForm = ((DevExpress.Utils.Win.IPopupControl)sender).PopupWindow as DevExpress.XtraEditors.Popup.CheckedPopupContainerForm;
      // Cleared so findListBox searches the new popup instead of keeping a list box from an
      // earlier one.
      listBox = null;
      findListBox(popupForm);
    }
    //-------------------------------------------------------------------------
    private void OnGridViewColumnFilterChanged(object sender, EventArgs e) {
      // Needs the list box found in the popup, and skips the nested event raised by its own filter
      // removal.
      if (remove || listBox == null)
        return;
      remove = true;
      DevExpress.XtraGrid.Views.BandedGrid.BandedGridView view = sender as DevExpress.XtraGrid.Views.BandedGrid.BandedGridView;
      for (int i = 0; i < listBox.CheckedItems.Count; i++) {
        // When the "(Показать все)" item is checked, the filter on that column is removed
        // entirely.
        if (listBox.CheckedItems[i].ToString().Equals("(Показать все)")) {
          view.ActiveFilter.Remove(columnFilter);
          break;
        }
      }
      remove = false;
    }
    //-------------------------------------------------------------------------
    private void OnFillRowsClick (object sender, EventArgs e) {
      if (bandedGridView.SelectedRowsCount == 0)
        return;
      // В контекст можно ввести значения полей, к-е будут применены ко всем
      // выделенным объект
      var fld = bandedGridView.FocusedColumn.Tag as Field;
      // An editor control for the focused column's field is shown in a modal wait form. On OK, the
      // value entered there is copied into every selected row.
      DataField dFld = new DataField (fld);
      QualenixFieldControl fldCnt = (QualenixFieldControl) dFld.Run ("GetFieldControl");
      fldCnt.Dock = DockStyle.Fill;
      xmlDocument fakeDoc = null;
      // The editor gets a scratch <OBJECT/> root the first time it becomes visible. After that,
      // each XML change copies that root into fakeDoc, so fakeDoc always holds the latest input.
      fldCnt.VisibleChanged += new EventHandler ((s,q) => {
        if (fldCnt.Visible && fldCnt.Root == null) {
          xmlDocument doc = new xmlDocument ("<OBJECT/>");
          fldCnt.setRoot (doc.Root);
          if (fakeDoc == null) {
            fakeDoc = new xmlDocument();
            fldCnt.Root.OwnerDocument.OnXMLChanged += new xmlDocument.XMLChanged((ss) => {
              if (!fldCnt.IsDisposed && fldCnt.Root != null) {
                fakeDoc.LoadXML (fldCnt.Root.XML);
              }
            });
          }
        }
      });
      if (fldCnt.ShowWaitForm ("Введите значение поля") == DialogResult.OK) {
        int [] idxs = bandedGridView.GetSelectedRows();
        using (var obj_up = new UpdateObject (Object)) {
          for (int i=0; i<idxs.GetLength(0); i++) {
            var row = bandedGridView.GetRow (idxs[i]) as xmlElement;
            // The field's old attribute is removed first. Then every attribute in the input is
            // copied, and every child element replaces the row's children that have the same name.
            row.RemoveAttribute (fld.Name);
            if (fakeDoc.Root != null) {
              foreach (xmlAttribute at in fakeDoc.Root.Attributes) {
                row.SetAttribute (at.Name, at.Value);
              }
              foreach (xmlElement cel in fakeDoc.Root.ChildElements) {
                row.RemoveNodes (cel.Name);
                row.AppendChild (cel.CloneNode());
              }
            }
          }
        }
      }
    }
    #endregion

    #region Helpers
    public TableControl() {
      // Everything below, including InitializeComponent, is skipped in design mode.
      if (DesignMode) return;
      InitializeComponent();
      MinimumSize = new System.Drawing.Size(0, 100);
      gridToolBar.GridControl = gridControl;
      gridToolBar.AfterLoadSettings += new SimpleEvent(this.gridToolBar1_AfterLoadSettings);
      UseStyles       = true;
      // Large 32-pixel icons are used when that setting is on; otherwise the standard list is
      // used.
      contextMenuStripMain.ImageList = toolStripMain.ImageList = qualenix.Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? qualenix.Images.ImageList32 : qualenix.Images.ImageList;

      int img_idx          = qualenix.Images.GetImageIndex(Icons.Copy);
      tbClone.ImageIndex   = img_idx;
      miCopyRow.ImageIndex = img_idx;

      img_idx               = qualenix.Images.GetImageIndex(Icons.Add);
      tbAddRow.ImageIndex   = img_idx;
      miAddRow.ImageIndex   = img_idx;

      gridToolBar.GridControl        = gridControl;
      // The grid toolbar is used only for settings and detail mode and is never shown.
      gridToolBar.Visible = false;
      gridToolBar.OnDetailsChanged += new GridToolBar.DetailsEvent(gridToolBar_OnDetailsChanged);
    }
    // ------------------------------------------------------------------------
    private void gridToolBar_OnDetailsChanged(DetailMode mode) {
      // A detail mode change from the toolbar rebuilds the detail editor for the current row.
      ReloadSubForm();
    }
    // ------------------------------------------------------------------------
    public TableControl(DataField fld) : this () {
      // Init has to run first, because Class and DataField are used on the next lines. For class
      // id "C1" and path "items" the accessible name is "TAB.C1.items".
      Init(fld);
      gridControl.AccessibleName = "TAB."+this.Class.Id+"."+this.DataField.Path;
      gridBand.Caption = this.DataField.Label;
    }
    // ------------------------------------------------------------------------
    public override void Save() {
      base.Save();
      // The detail editor is saved separately only when it edits a different object than this
      // control.
      if (sub_control != null && this.Object != sub_control.Object) {
        sub_control.Save();
      }
    }
    //-------------------------------------------------------------------------
    private void Scan() {
      // Each queued code resolves to objects of the scan field's class, which are added to or
      // counted in the table. All of it runs in one UpdateObject scope on the owning object with
      // UseRecalc set. A code that fails is reported and the loop moves to the next one.
      if (scan_queue.Count == 0)
        return;
      using (new WaitCursor()) {
        try {
          using (UpdateObject uo = new UpdateObject(this.Object)) {
            uo.UseRecalc = true;
            using (Progress pr = new Progress(this.scan_queue.Count, "Поиск...")) {
              foreach (string sc in this.scan_queue) {
                try {
                  // Cancelling the progress ends the whole scan. The finally block still clears
                  // the queue and enables the box again.
                  if (!pr.Step())
                    return;
                  Dictionary<string, Object> el;
                  // A cached code reuses a copy of its stored results. Otherwise the text is
                  // normalised and turned into a query.
                  if (!ScanedList.ContainsKey(sc)) {
                    el = new Dictionary<string, Object>();
                    string sstr = sc;
                    // Runs of spaces collapse to one, and spaces around '|' are removed. "a  |  b"
                    // becomes "a | b", then "a |b", then "a|b".
                    while (sstr.Contains("  "))
                      sstr = sstr.Replace("  ", " ");
                    while (sstr.Contains("| "))
                      sstr = sstr.Replace("| ", "|");
                    while (sstr.Contains(" |"))
                      sstr = sstr.Replace(" |", "|");
                    string xq = "/*/*";
                    foreach (string s in sstr.Split(' '))
                      xq = "qualenix:select(" + xq + ", '*', '" + s.Replace("'", "''") + "', '|')";
                    xq = "element x {" + xq + "}";
                    Index ind = ScanField.TypeClass.GetIndex(XQMode.IndexObject);
                    xmlDocument doc = new xmlDocument();
                    doc.LoadXML(ind.XQuery(xq));
                    if (doc.Root == null)
                      throw new Exception("doc.Root == null");
                    xmlNodeList childs = doc.Root.ChildNodes;
                    // No match raises an error naming the code. Several matches open a checkbox
                    // dialog, and cancelling that dialog skips the code.
                    if (childs.Count==0)
                      throw new Exception("Объект с кодом '"+sc+"' не найден!");
                    if (childs.Count > 1) {
                      ICollection result = Dialog.ShowCheckBox(childs, "Выберите объекты");
                      if (result == null)
                        continue;
                      childs = new xmlNodeList(result);
                    }
                    using (Progress pr1 = new Progress(childs.Count, "Загрузка найденных объектов")) {
                      foreach (xmlNode child in childs) {
                        string oid = ((xmlElement) child).GetAttribute("oid");
                        if (!pr1.Step())
                          break;
                        Object obj = ScanField.TypeClass.GetObject(oid);
                        // Objects are keyed by oid, so duplicate hits collapse into one row.
                        if (obj != null && !el.ContainsKey(oid))
                          el.Add(oid, obj);
                      }
                    }
                    // Only unambiguous codes are cached, so later scans of an ambiguous code ask
                    // again.
                    if (!ScanedList.ContainsKey(sc) && el.Count==1)
                      ScanedList.Add(sc, el);
                  } else
                    el = new Dictionary<string, Object>(ScanedList[sc]);
                  using (Progress pr2 = new Progress(el.Count, "Обновление списка...")) {
                    foreach (Object obj in el.Values) {
                      if (!pr2.Step(obj.Label))
                        break;
                      // The quantity is incremented only when the code matched one object. With
                      // several matches each row is added but not counted.
                      AddScanedObject (obj, el.Count == 1);
                    }
                  }
                } catch (Exception ex) {
                  qualenix.Messages.showException(ex, "При сканировании объекта", this.Field);
                }
              }
            }
          }
        } finally {
          // Pending UI messages are processed before the queue is cleared, and the box is focused
          // with its text selected, ready for the next scan.
          Application.DoEvents();
          scan_queue.Clear();
          Object.Restore (scan_queue.Count==0);
          textBoxScanner.Enabled = true;
          textBoxScanner.Focus();
          textBoxScanner.SelectAll();
        }
      }
    }
    //-------------------------------------------------------------------------
    private xmlElement GetElement(int p) {
      return bandedGridView.GetRow(p) as xmlElement;
    }
    // ------------------------------------------------------------------------
    public override void Close() {
      // Unhooks the DataSet events and detaches the grid from its data.
      if (DataSet!=null) {
        this.DataSet.BeforeUpdate -= new qualenix.SimpleEvent(this.DataSet_BeforeUpdate);
        this.DataSet.AfterUpdate -= new qualenix.SimpleEvent(this.DataSet_AfterUpdate);
        this.DataSet.OnAddNew -= new qualenix.NodeEvent(this.DataSet_OnAddNew);
      }
      gridControl.DataSource = null;
    }
    // ------------------------------------------------------------------------
    public override void Reload() {
      DataField fld = this.DataField;
      // Old DataSet handlers are removed before a new DataSet is taken, so reloading never
      // subscribes them twice.
      bandedGridView.BeginDataUpdate();
      if (DataSet!=null) {
        this.DataSet.BeforeUpdate -= new qualenix.SimpleEvent(this.DataSet_BeforeUpdate);
        this.DataSet.AfterUpdate -= new qualenix.SimpleEvent(this.DataSet_AfterUpdate);
        this.DataSet.OnAddNew -= new qualenix.NodeEvent(this.DataSet_OnAddNew);
      }
      DataSet = fld.DataSet;
      // With no DataSet, it returns before EndDataUpdate.
      if (DataSet == null)
        return;
      DataSet.DataRoot      = Root;
      this.DataSet.BeforeUpdate += new qualenix.SimpleEvent(this.DataSet_BeforeUpdate);
      this.DataSet.AfterUpdate += new qualenix.SimpleEvent(this.DataSet_AfterUpdate);
      this.DataSet.OnAddNew += new qualenix.NodeEvent(this.DataSet_OnAddNew);
      gridControl.DataSource = DataSet;
      DataSet.DataReload();
      SetControls();
      gridToolBar.HideBar();
      // A field typed by a concrete class shows the linked object in the first column, with the
      // class name as caption. Otherwise the columns are set up from the child fields by
      // PrepareGrid.
      if (fld.TypeClass!=null && !fld.TypeClass.IsAbstract) {
        GridColumn col = bandedGridView.Columns[0];
        col.ColumnEdit = fld.Run("GetColumnControl") as DevExpress.XtraEditors.Repository.RepositoryItem;
        if (fld.TypeClass!=null)
          col.Caption = fld.TypeClass.Name;
        else 
          col.Caption = "Наим.";
        col.Tag = fld;
      }
      else
        PrepareGrid(bandedGridView, fld);
      // Saved band layout is restored only after the columns are configured.
      Common.RestoreBands(bandedGridView);
      bandedGridView.ClearColumnsFilter();
      bandedGridView.EndDataUpdate();
      SetControls();
      gridToolBar.ToolBarContext = this.ViewContext;
    }
    // ------------------------------------------------------------------------
    private void ReloadSubForm() {
      // Nothing is done when no detail mode is set, or while the control is neither created nor
      // visible.
      if (gridToolBar.DetailMode == DetailMode.None)
        return;
      if (!base.Created && !base.Visible)
        return;
      // With no current row the editor is hidden but kept, so it can be reused later.
      if (CurElement == null) {
        if (sub_control != null) sub_control.Visible = false;
        return;
      } else {
        pnlEditor.ForeColor = ForeColor;
        if (sub_control == null) {
          sub_control = new ObjectControl(this.DataField);
          sub_control.Padding = new Padding(0);
          sub_control.Dock = DockStyle.Fill;
          pnlEditor.Controls.Clear();
          sub_control.Parent = pnlEditor;
          sub_control.Show();
          // WinForms docks controls in reverse z-order. Bringing the splitter and then the panel
          // to the front makes the fill-docked panel take the space left beside the grid.
          splitter.BringToFront();
          pnlEditor.BringToFront();
        }
        sub_control.Root = CurElement;
        sub_control.Visible = true;
      }
      SetControls();
    }
    // ------------------------------------------------------------------------
    protected override void SetValue() {
      // Called after OnDownClick and OnCopyRowClick change the XML, to push Root back into the
      // DataSet.
      if (DataSet!=null && Root!=null) {
        DataSet.DataRoot = Root;
      }
    }
    // ------------------------------------------------------------------------
    protected override void SaveSettings() {
      gridToolBar.SaveSettings();
    }
    //-------------------------------------------------------------------------
    private void SetControls(DevExpress.XtraGrid.Views.Grid.GridView gv) {
      if (gv == null || IsDisposed)
        return;
      gv.ExpandAllGroups();
      // A read-only control greys the header and footer text. Otherwise those panels go back to
      // their default colours.
      if (ReadOnly) {
        gv.Appearance.Empty.Options.UseBackColor = true;
        gv.Appearance.HeaderPanel.ForeColor = qualenix.Common.ForeColorInactive;
        gv.Appearance.HeaderPanel.Options.UseForeColor = true;
        gv.Appearance.FooterPanel.ForeColor = qualenix.Common.ForeColorInactive;
        gv.Appearance.FooterPanel.Options.UseForeColor = true;
      } else {
        gv.Appearance.HeaderPanel.Options.UseForeColor = false;
        gv.Appearance.FooterPanel.Options.UseForeColor = false;
      }
      if (Root != null && Field != null) {
        foreach (GridColumn col in gv.Columns) {
          col.OptionsColumn.AllowSize = true;
          // Only columns backed by a child DataField are changed. A column is read-only when its
          // field is read-only for Root or the whole control is read-only.
          DataField cfld = this.DataField.Fields[col.FieldName] as DataField;
          if (cfld != null) {
            if (cfld.GetReadOnly(Root) || ReadOnly) {
              // AllowEdit stays true in both branches, so read-only cells can still be focused and
              // opened in their editors.
              col.OptionsColumn.AllowEdit = true;
              col.OptionsColumn.ReadOnly = true;
              col.AppearanceCell.BackColor = CellBackColor;
              col.AppearanceCell.ForeColor = qualenix.Common.ForeColorInactive;
              col.AppearanceCell.Options.UseBackColor = true;
              col.AppearanceCell.Options.UseForeColor = true;
            } else {
              col.OptionsColumn.AllowEdit = true;
              col.OptionsColumn.ReadOnly = false;
              col.AppearanceCell.Options.UseBackColor = false;
              col.AppearanceCell.Options.UseForeColor = false;
            }
          }
        }
      }
    }
    //-------------------------------------------------------------------------
    private void PrepareGrid(DevExpress.XtraGrid.Views.Grid.GridView gv, DataField owner_field) {
      // For each column the header is centred and the caption comes from the field label. Fields
      // marked Necessary (non-empty and not "False") get a red header. The editor comes from the
      // field's GetColumnControl method. Columns with no matching field only get fixed captions
      // for a few common attribute names.
      if (gv == null || owner_field == null)
        return;
      List<GridColumn> cols = new List<GridColumn>();
      foreach (GridColumn c in gv.Columns)
        cols.Add(c);
      foreach (GridColumn c in cols) {
        c.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
        DataField fld = owner_field.Fields[c.FieldName] as DataField;
        if (fld == null) {
          if(c.FieldName == "nm"||c.FieldName == "name") c.Caption = "Наим.";
          else if(c.FieldName == "short_name") c.Caption = "Сокр.";
          else if(c.FieldName == "long_name") c.Caption = "Полн.";
          continue;
        }
        if (fld.Necessary.Length > 0 && fld.Necessary != "False")
          c.AppearanceHeader.ForeColor = Color.Red;
        if (!string.IsNullOrEmpty(fld.Label))
          c.Caption = fld.Label;
        c.ColumnEdit = fld.Run("GetColumnControl") as DevExpress.XtraEditors.Repository.RepositoryItem;
        // The Tag is read back as a Field by OnFillRowsClick and by the toolbar loop in
        // SetControls.
        c.Tag = fld;
        if (c.ColumnEdit != null)
          c.AppearanceCell.Font = c.ColumnEdit.Appearance.Font;
      }
      gv.OptionsDetail.AutoZoomDetail = true;
      gv.OptionsBehavior.AllowIncrementalSearch = false;
      // Recomputed here because this method has just changed the column setup.
      allColumnsIsReadOnly = isAllColumnsReadOnly();
    }
    //-------------------------------------------------------------------------
    protected override void SetControls() {
      // Stopping the timer cancels any pending deferred call now that the work runs immediately.
      tmSetControls.Stop();
      if (this.IsDisposed || this.Controls.Count==0)
        return;
      base.SetControls();
      // Any exception, including the explicit ones for a missing view or TableField, is swallowed,
      // and the remaining settings keep their previous values.
      try {
        toolStripMain.BackColor = Color.Transparent;
        // The scanner box and its label appear only when a scan field exists and the table is
        // editable.
        bool def_scan = ScanField != null && !ReadOnly;
        tsSeparator.Visible = def_scan;
        lbScanner.Visible = def_scan;
        textBoxScanner.Visible = def_scan;
        miAddRow.Visible = !ReadOnly;
        miCopyRow.Visible = !ReadOnly;
        miDelRow.Visible = !ReadOnly;
        if (FocusedView == null) throw new Exception ("FocusedView == null");
        FocusedView.OptionsBehavior.Editable = true;
        FocusedView.OptionsBehavior.ReadOnly = ReadOnly || Object.ReadOnly;
        if (TableField == null) throw new Exception ("TableField == null");
        // Each of delete, add and clone is shown only when the table is editable and the matching
        // TableField lock flag is off.
        bool sf_btns = !ReadOnly && !TableField.LockDelete; 
        miDelRow.Visible = sf_btns;
        tbDelRow.Visible = sf_btns;

        sf_btns = !ReadOnly && !TableField.LockAdd;
        miAddRow.Visible = sf_btns;
        tbAddRow.Visible = sf_btns;

        sf_btns = !ReadOnly && !TableField.LockClone;
        miCopyRow.Visible = sf_btns;
        tbClone.Visible = sf_btns;

        FocusedView.OptionsView.ShowIndicator = true;
        
        // The move-down button stays hidden.
        tbDown.Visible = false;
        tbDown.Enabled = FocusedView.RowCount > 0 && FocusedView.FocusedRowHandle < FocusedView.RowCount;
        miDelRow.Enabled = tbDelRow.Enabled;

        // Toolbar items tagged with a Field follow the visibility of the grid column of that name.
        foreach (ToolStripItem ti in toolStripMain.Items) {
          if (ti.Tag == null) continue;
          Field tagField = (Field) ti.Tag;
          ti.Visible = FocusedView.Columns[tagField.Name].Visible;
        }

        // The toolbar docks on the left, or on top when the scanner is shown.
        DockStyle dockStyle = DockStyle.Left;
        switch (gridToolBar.DetailMode) {
          case DetailMode.Bottom:
            splitter.Dock = DockStyle.Top;
            gridControl.Dock = DockStyle.Top;
            pnlEditor.BringToFront();
            splitter.Visible = true;
            break;
          case DetailMode.Right:
            splitter.Dock = DockStyle.Left;
            gridControl.Dock = DockStyle.Left;
            pnlEditor.BringToFront();
            splitter.Visible = true;
            break;
          default:
            gridControl.Dock = DockStyle.Fill;
            splitter.Visible = false;
            break;
        }
        // The menu item whose tag matches the current detail mode is checked. A non-numeric tag
        // counts as 0.
        foreach (ToolStripMenuItem item in tbDetail.DropDownItems) {
          int I;
          if (!int.TryParse((string)item.Tag, out I))
            I = 0;
          item.Checked = gridToolBar.DetailMode == (DetailMode)I;
        }
        if (ScanField != null && !ReadOnly)
          dockStyle = DockStyle.Top;

        if (toolStripMain.Dock != dockStyle)
          toolStripMain.Dock = dockStyle;

        bool detail = gridToolBar.DetailMode!=DetailMode.None;
        pnlEditor.Visible = detail;
        splitter.Visible = detail;

        // Read-only mode disables every left-aligned toolbar item. The right-aligned detail button
        // stays usable.
        foreach (ToolStripItem i in toolStripMain.Items) {
          if (i.Alignment == ToolStripItemAlignment.Left)
            i.Enabled = !ReadOnly;
        }
        // Copy and delete need at least one row.
        bool ro = FocusedView.RowCount > 0;
        tbClone.Enabled = ro;
        miCopyRow.Enabled = ro;
        tbDelRow.Enabled = ro;
      } catch { }
    }
    //-------------------------------------------------------------------------
    private void AddScanedObject (Object obj, bool inc_count) {
      // Finds the row whose scan-field child has a link ending in the object's id. With field
      // "items", scan field "good" and id "42" the query is items[good[ends-with(@link, '42')]].
      if (obj == null)
        return;
      string xq = this.Field.Name + "[" + ScanField.Name + "[ends-with(@link, '" + obj.Id + "')]]";
      xmlElement el = (xmlElement)Root.SelectSingleNode(xq);
      // With no such row, a new one gets an id and a link to the object, set through the data
      // field at path items//good.
      if (el == null) {
        el = Root.CreateChildElement(this.Field.Name);
        if (el==null) return;
	      el.SetID();
	      DataField fld = this.Object.GetDataField (this.Field.Name+"//"+this.ScanField.Name);
	      if (fld != null)
          fld.setLink(el, obj);
      }
      // The stored quantity is read as a number, incremented when inc_count is set, and written
      // back.
      if (QttField != null) {
        decimal d = el.GetNum(this.QttField.Name);
        if (inc_count)
          d += 1;
        el.SetAttribute(this.QttField.Name, d);
      }
    }
    //-------------------------------------------------------------------------
    private void getAvailableCell() {
      // Enter moves to the next editable cell. With 4 visible columns and focus on index 3, the
      // index becomes 4. needNewRow then moves to index 0 of the next row, unless this is the last
      // row, in which case checkColumnReadOnly wraps the index to 0. Read-only columns are then
      // skipped.
      if (allColumnsIsReadOnly)
        return;
      DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
      if (gv == null)
        return;
      int index = gv.FocusedColumn.VisibleIndex;
      // An index of -1 (no visible column) is not advanced.
      if (index > -1)
        index++;
      index = needNewRow(index);
      index = checkColumnReadOnly(index);
      gv.FocusedColumn = gv.GetVisibleColumn(index);
    }
    //-------------------------------------------------------------------------
    private int checkColumnReadOnly(int idx) {
      DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
      if (gv == null)
        return 0;
      // An index past the last visible column wraps to 0.
      if (idx >= gv.VisibleColumns.Count)
        idx = 0;
      // The search stops after one pass over the visible columns, so it also ends when every
      // visible column is read-only.
      int left = gv.VisibleColumns.Count;
      while (gv.GetVisibleColumn(idx).ReadOnly && left-- > 0) {
        idx++;
        // Reaching the end of the row moves focus to the next row, when there is one, before
        // wrapping.
        if (idx == gridBand.View.VisibleColumns.Count)
          idx = needNewRow(idx);
        if (idx >= gv.VisibleColumns.Count)
          idx = 0;
      }
      return idx;
    }
    //-------------------------------------------------------------------------
    private int needNewRow(int idx) {
      DevExpress.XtraGrid.Views.Grid.GridView gv = FocusedView;
      if (gv == null)
        return idx;
      // Moves down only when the index is exactly one past the last visible column and the focused
      // row is not the last row; otherwise the index is returned unchanged.
      if (idx == gridBand.View.VisibleColumns.Count && gv.FocusedRowHandle < gv.RowCount - 1) {
        gv.ClearSelection();
        gv.FocusedRowHandle = gv.FocusedRowHandle + 1;
        idx = 0;
      }
      return idx;
    }
    //-------------------------------------------------------------------------
    private bool isAllColumnsReadOnly() {
      // Also true when the view has no columns.
      foreach (GridColumn gc in gridBand.View.Columns)
        if (!gc.ReadOnly)
          return false;
      return true;
    }
    //-------------------------------------------------------------------------
    private void findListBox (Control container) {
      // Searches the popup's child controls and, below each child that is not a
      // CheckedListBoxControl, that child's descendants.
      if (listBox != null)
        return;
      for (int lbcid = 0; lbcid < container.Controls.Count; lbcid++) {
        listBox = container.Controls[lbcid] as DevExpress.XtraEditors.CheckedListBoxControl;
        if (listBox != null)
          break;
        findListBox (container.Controls[lbcid]);
      }
    }
    #endregion

    #region Designer
    /// <summary>
    /// Owns the timers and the context menu, and is disposed last in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ToolStripButton tbAddRow;
    private System.Windows.Forms.ToolStripMenuItem miAddRow;
    private System.Windows.Forms.ToolStripMenuItem miDelRow;
    private System.Windows.Forms.ToolStripMenuItem miFillRows;
    public System.Windows.Forms.ToolStrip toolStripMain;
    public System.Windows.Forms.ToolStripButton tbDelRow;
    public System.Windows.Forms.ContextMenuStrip contextMenuStripMain;
    public DevExpress.XtraGrid.GridControl gridControl;
    private DevExpress.XtraEditors.PanelControl pnlEditor;
    /// <summary>
    /// Interval of 10 ms. OnCreateRecordTick stops it on its first tick.
    /// </summary>
    private System.Windows.Forms.Timer tmCreateRecord;
    private System.Windows.Forms.ToolStripSeparator tsSeparator;
    private System.Windows.Forms.ToolStripButton tbDown;
    private System.Windows.Forms.ToolStripMenuItem miCopyRow;
    private System.Windows.Forms.ToolStripButton tbClone;
    private System.Windows.Forms.ToolStripTextBox textBoxScanner;
    private System.Windows.Forms.ToolStripLabel lbScanner;
    /// <summary>
    /// Uses the default interval and is restarted by each Enter in the scanner box.
    /// </summary>
    private System.Windows.Forms.Timer timerScanner;
    private DevExpress.XtraEditors.SplitterControl splitter;
    private DevExpress.XtraGrid.Views.BandedGrid.BandedGridView bandedGridView;
    private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand;
    private System.Windows.Forms.Timer tmSetControls;
    private System.Windows.Forms.ToolStripSplitButton tbDetail;
    private System.Windows.Forms.ToolStripMenuItem miDetailNone;
    private System.Windows.Forms.ToolStripMenuItem miDetailBottom;
    private System.Windows.Forms.ToolStripMenuItem miDetailRight;
    private GridToolBar gridToolBar;
    // ------------------------------------------------------------------------
    protected override void Dispose(bool disposing) {
      // A second Dispose call returns at once.
      if (IsDisposed)
        return;
      if (disposing) {
        try {
          qualenix.Services.Visual.ClearBeforeBase(this);
          _scan_field = null;
          _qtt_field = null;
          _table_field = null;
          // Timers are stopped before their targets are disposed, so no tick runs against freed
          // parts.
          if (tmCreateRecord != null)
            tmCreateRecord.Stop();
          if (timerScanner != null)
            timerScanner.Stop();
          if (tmSetControls != null)
            tmSetControls.Stop();
          if (sub_control != null) {
            sub_control.Dispose();
            sub_control = null;
          }
          if (gridControl != null) {
            gridControl.Dispose();
            gridControl = null;
          }
          if (gridToolBar != null) {
            gridToolBar.OnDetailsChanged -= new GridToolBar.DetailsEvent(gridToolBar_OnDetailsChanged);
            gridToolBar.Dispose();
            gridToolBar = null;
          }
          // Clearing the static cache here affects every other TableControl as well.
          if (ScanedList != null) {
            foreach (KeyValuePair<string, Dictionary<string, Object>> pair in ScanedList)
              pair.Value.Clear();
            ScanedList.Clear();
          }
          if (toolStripMain != null)
            qualenix.Services.Visual.ClearAndDispose(toolStripMain);
        } catch { }
      }
      // Base disposal runs after this control's own parts are released, and ClearAfterBase and the
      // components container are handled after it.
      base.Dispose(disposing);
      if (disposing) {
        qualenix.Services.Visual.ClearAfterBase(this);
        if (components != null)
          components.Dispose();
      }
    }
    // ------------------------------------------------------------------------
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableControl));
      this.contextMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miAddRow = new System.Windows.Forms.ToolStripMenuItem();
      this.miCopyRow = new System.Windows.Forms.ToolStripMenuItem();
      this.miDelRow = new System.Windows.Forms.ToolStripMenuItem();
      this.miFillRows = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMain = new System.Windows.Forms.ToolStrip();
      this.tbAddRow = new System.Windows.Forms.ToolStripButton();
      this.tbDelRow = new System.Windows.Forms.ToolStripButton();
      this.tbClone = new System.Windows.Forms.ToolStripButton();
      this.tsSeparator = new System.Windows.Forms.ToolStripSeparator();
      this.tbDown = new System.Windows.Forms.ToolStripButton();
      this.lbScanner = new System.Windows.Forms.ToolStripLabel();
      this.textBoxScanner = new System.Windows.Forms.ToolStripTextBox();
      this.tbDetail = new System.Windows.Forms.ToolStripSplitButton();
      this.miDetailNone = new System.Windows.Forms.ToolStripMenuItem();
      this.miDetailBottom = new System.Windows.Forms.ToolStripMenuItem();
      this.miDetailRight = new System.Windows.Forms.ToolStripMenuItem();
      this.gridControl = new DevExpress.XtraGrid.GridControl();
      this.bandedGridView = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridView();
      this.gridBand = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
      this.pnlEditor = new DevExpress.XtraEditors.PanelControl();
      this.tmCreateRecord = new System.Windows.Forms.Timer(this.components);
      this.timerScanner = new System.Windows.Forms.Timer(this.components);
      this.splitter = new DevExpress.XtraEditors.SplitterControl();
      this.tmSetControls = new System.Windows.Forms.Timer(this.components);
      this.gridToolBar = new GridToolBar();
      this.contextMenuStripMain.SuspendLayout();
      this.toolStripMain.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.bandedGridView)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pnlEditor)).BeginInit();
      this.SuspendLayout();
      // 
      // contextMenuStripMain
      // 
      this.contextMenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.miAddRow,
        this.miCopyRow,
        this.miDelRow,
        this.miFillRows});
      this.contextMenuStripMain.Name = "contextMenuStripMain";
      this.contextMenuStripMain.Size = new System.Drawing.Size(254, 70);
      // 
      // miAddRow
      // 
      this.miAddRow.Image = ((System.Drawing.Image)(resources.GetObject("miAddRow.Image")));
      this.miAddRow.Name = "miAddRow";
      this.miAddRow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Insert)));
      this.miAddRow.Size = new System.Drawing.Size(253, 22);
      this.miAddRow.Text = "Добавить строку";
      this.miAddRow.Click += new System.EventHandler(this.OnAddRowClick);
      // 
      // miCopyRow
      // 
      this.miCopyRow.Image = ((System.Drawing.Image)(resources.GetObject("miCopyRow.Image")));
      this.miCopyRow.ImageTransparentColor = System.Drawing.Color.Olive;
      this.miCopyRow.Name = "miCopyRow";
      this.miCopyRow.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.C)));
      this.miCopyRow.Size = new System.Drawing.Size(253, 22);
      this.miCopyRow.Text = "Копировать строку";
      this.miCopyRow.Click += new System.EventHandler(this.OnCopyRowClick);
      // 
      // miDelRow
      // 
      this.miDelRow.Image = ((System.Drawing.Image)(resources.GetObject("miDelRow.Image")));
      this.miDelRow.Name = "miDelRow";
      this.miDelRow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Delete)));
      this.miDelRow.Size = new System.Drawing.Size(253, 22);
      this.miDelRow.Text = "Удалить строку";
      this.miDelRow.Click += new System.EventHandler(this.OnDeleteRowClick);
      // 
      // miFillRows
      // 
      this.miFillRows.Image = qualenix.Images.GetImage16(qualenix.Images.GetImageIndex(Icons.Fill));
      this.miFillRows.Name = "miFillRows";
      this.miFillRows.Size = new System.Drawing.Size(253, 22);
      this.miFillRows.Text = "Установить значение поля";
      this.miFillRows.Click += new System.EventHandler(this.OnFillRowsClick);
      // 
      // toolStripMain
      // 
      this.toolStripMain.BackColor = System.Drawing.Color.Transparent;
      this.toolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.tbAddRow,
        this.tbDelRow,
        this.tbClone,
        this.tsSeparator,
        this.tbDown,
        this.lbScanner,
        this.textBoxScanner,
        this.tbDetail});
      this.toolStripMain.Location = new System.Drawing.Point(0, 0);
      this.toolStripMain.Name = "toolStripMain";
      this.toolStripMain.Size = new System.Drawing.Size(600, 25);
      this.toolStripMain.TabIndex = 1;
      this.toolStripMain.Text = "toolStripMain";
      // 
      // tbAddRow
      // 
      this.tbAddRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbAddRow.ImageTransparentColor = System.Drawing.Color.White;
      this.tbAddRow.Name = "tbAddRow";
      this.tbAddRow.Size = new System.Drawing.Size(23, 22);
      this.tbAddRow.Text = "Добавить";
      this.tbAddRow.Click += new System.EventHandler(this.OnAddRowClick);
      // 
      // tbDelRow
      // 
      this.tbDelRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbDelRow.Image = ((System.Drawing.Image)(resources.GetObject("tbDelRow.Image")));
      this.tbDelRow.ImageTransparentColor = System.Drawing.Color.White;
      this.tbDelRow.Name = "tbDelRow";
      this.tbDelRow.Size = new System.Drawing.Size(23, 22);
      this.tbDelRow.Text = "Удалить";
      this.tbDelRow.Click += new System.EventHandler(this.OnDeleteRowClick);
      // 
      // tbClone
      // 
      this.tbClone.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbClone.Image = ((System.Drawing.Image)(resources.GetObject("tbClone.Image")));
      this.tbClone.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.tbClone.Name = "tbClone";
      this.tbClone.Size = new System.Drawing.Size(23, 22);
      this.tbClone.Text = "Копировать строку";
      this.tbClone.Click += new System.EventHandler(this.OnCopyRowClick);
      // 
      // tsSeparator
      // 
      this.tsSeparator.Name = "tsSeparator";
      this.tsSeparator.Size = new System.Drawing.Size(6, 25);
      // 
      // tbDown
      // 
      this.tbDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbDown.Image = ((System.Drawing.Image)(resources.GetObject("tbDown.Image")));
      this.tbDown.ImageTransparentColor = System.Drawing.Color.Black;
      this.tbDown.Name = "tbDown";
      this.tbDown.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.tbDown.Size = new System.Drawing.Size(23, 22);
      this.tbDown.Text = "Переместить строку ниже";
      this.tbDown.Visible = false;
      this.tbDown.Click += new System.EventHandler(this.OnDownClick);
      // 
      // lbScanner
      // 
      this.lbScanner.Name = "lbScanner";
      this.lbScanner.Size = new System.Drawing.Size(47, 22);
      this.lbScanner.Text = "Сканер";
      // 
      // textBoxScanner
      // 
      this.textBoxScanner.AutoSize = false;
      this.textBoxScanner.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.textBoxScanner.Font = new System.Drawing.Font("Tahoma", 10F);
      this.textBoxScanner.Name = "textBoxScanner";
      this.textBoxScanner.Size = new System.Drawing.Size(200, 24);
      this.textBoxScanner.TextBox.MinimumSize = this.textBoxScanner.Size; // Mono sizes a tool strip text box to its text
      this.textBoxScanner.ToolTipText = "Введите штрих-код или образец для поиска. Разделители: пробел - И, | - ИЛИ";
      this.textBoxScanner.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxScannerKeyPress);
      // 
      // tbDetail
      // 
      this.tbDetail.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.tbDetail.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.tbDetail.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.miDetailNone,
        this.miDetailBottom,
        this.miDetailRight});
      this.tbDetail.Image = ((System.Drawing.Image)(resources.GetObject("tbDetail.Image")));
      this.tbDetail.ImageTransparentColor = System.Drawing.Color.Olive;
      this.tbDetail.Name = "tbDetail";
      this.tbDetail.Size = new System.Drawing.Size(32, 22);
      this.tbDetail.Text = "Детализация";
      // 
      // miDetailNone
      // 
      this.miDetailNone.Checked = true;
      this.miDetailNone.CheckOnClick = true;
      this.miDetailNone.CheckState = System.Windows.Forms.CheckState.Checked;
      this.miDetailNone.Name = "miDetailNone";
      this.miDetailNone.Size = new System.Drawing.Size(114, 22);
      this.miDetailNone.Tag = "0";
      this.miDetailNone.Text = "Нет";
      this.miDetailNone.Click += new System.EventHandler(this.OnDetailNoneClick);
      // 
      // miDetailBottom
      // 
      this.miDetailBottom.CheckOnClick = true;
      this.miDetailBottom.Name = "miDetailBottom";
      this.miDetailBottom.Size = new System.Drawing.Size(114, 22);
      this.miDetailBottom.Tag = "1";
      this.miDetailBottom.Text = "Снизу";
      this.miDetailBottom.Click += new System.EventHandler(this.OnDetailNoneClick);
      // 
      // miDetailRight
      // 
      this.miDetailRight.CheckOnClick = true;
      this.miDetailRight.Name = "miDetailRight";
      this.miDetailRight.Size = new System.Drawing.Size(114, 22);
      this.miDetailRight.Tag = "2";
      this.miDetailRight.Text = "Справа";
      this.miDetailRight.Click += new System.EventHandler(this.OnDetailNoneClick);
      // 
      // gridControl
      // 
      this.gridControl.AllowDrop = true;
      this.gridControl.ContextMenuStrip = this.contextMenuStripMain;
      this.gridControl.Dock = System.Windows.Forms.DockStyle.Left;
      this.gridControl.EmbeddedNavigator.TextStringFormat = "Запись {0} из {1}";
      this.gridControl.Location = new System.Drawing.Point(0, 25);
      this.gridControl.LookAndFeel.SkinName = "Caramel";
      this.gridControl.LookAndFeel.UseDefaultLookAndFeel = false;
      this.gridControl.MainView = this.bandedGridView;
      this.gridControl.MinimumSize = new System.Drawing.Size(100, 0);
      this.gridControl.Name = "gridControl";
      this.gridControl.Size = new System.Drawing.Size(415, 197);
      this.gridControl.TabIndex = 0;
      this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
        this.bandedGridView});
      this.gridControl.EditorKeyDown += new System.Windows.Forms.KeyEventHandler(this.OnGridControlEditorKeyDown);
      this.gridControl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnGridControlMouseClick);
      this.gridControl.DragOver += new System.Windows.Forms.DragEventHandler(this.OnGridControlDragOver);
      this.gridControl.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnGridControlDragDrop);
      this.gridControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnGridControlKeyDown);
      this.gridControl.BackColorChanged += new System.EventHandler(this.OnGridControlBackColorChanged);
      // 
      // bandedGridView
      // 
      this.bandedGridView.Appearance.DetailTip.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
      this.bandedGridView.Appearance.DetailTip.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
      this.bandedGridView.Appearance.DetailTip.ForeColor = System.Drawing.Color.Blue;
      this.bandedGridView.Appearance.DetailTip.Options.UseBackColor = true;
      this.bandedGridView.Appearance.DetailTip.Options.UseFont = true;
      this.bandedGridView.Appearance.DetailTip.Options.UseForeColor = true;
      this.bandedGridView.Bands.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.GridBand[] {
        this.gridBand});
      this.bandedGridView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.bandedGridView.ColumnPanelRowHeight = 20;
      this.bandedGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;
      this.bandedGridView.GridControl = this.gridControl;
      this.bandedGridView.GroupFormat = "{0}: {1} {2}";
      this.bandedGridView.GroupPanelText = "Перетащите сюда колонки для группировки";
      this.bandedGridView.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
        new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "", null, "[{0:n0}]")});
      this.bandedGridView.Name = "bandedGridView";
      this.bandedGridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
      this.bandedGridView.OptionsBehavior.FocusLeaveOnTab = true;
      this.bandedGridView.OptionsCustomization.AllowRowSizing = true;
      this.bandedGridView.OptionsDetail.AllowExpandEmptyDetails = true;
      this.bandedGridView.OptionsDetail.EnableDetailToolTip = true;
      this.bandedGridView.OptionsDetail.ShowDetailTabs = false;
      this.bandedGridView.OptionsSelection.EnableAppearanceFocusedRow = false;
      this.bandedGridView.OptionsSelection.EnableAppearanceHideSelection = false;
      this.bandedGridView.OptionsSelection.MultiSelect = true;
      this.bandedGridView.OptionsView.ColumnAutoWidth = false;
      this.bandedGridView.OptionsView.HeaderFilterButtonShowMode = DevExpress.XtraEditors.Controls.FilterButtonShowMode.Button;
      this.bandedGridView.OptionsView.ShowFooter = true;
      this.bandedGridView.OptionsView.ShowGroupPanel = false;
      this.bandedGridView.OptionsView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
      this.bandedGridView.OptionsLayout.StoreAppearance = true;
      this.bandedGridView.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnGridViewMouseWheel);
      this.bandedGridView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.OnGridViewFocusedRowChanged);
      this.bandedGridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.OnGridViewSelectionChanged);
      this.bandedGridView.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(this.OnGridViewCustomDrawRowIndicator);
      this.bandedGridView.Click += new System.EventHandler(this.OnGridViewClick);
      this.bandedGridView.ColumnFilterChanged += new System.EventHandler(this.OnGridViewColumnFilterChanged);
      this.bandedGridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.OnGridViewCustomDrawCell);
      this.bandedGridView.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.OnGridViewMasterRowExpanded);
      this.bandedGridView.DragObjectOver += new DevExpress.XtraGrid.Views.Base.DragObjectOverEventHandler(this.OnGridViewDragObjectOver);
      this.bandedGridView.ShowFilterPopupCheckedListBox += new DevExpress.XtraGrid.Views.Grid.FilterPopupCheckedListBoxEventHandler(this.OnGridViewShowFilterPopupCheckedListBox);
      // 
      // gridBand
      // 
      this.gridBand.Caption = "gridBand";
      this.gridBand.Name = "gridBand";
      // 
      // pnlEditor
      // 
      this.pnlEditor.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.pnlEditor.Appearance.Options.UseBackColor = true;
      this.pnlEditor.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.pnlEditor.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnlEditor.Location = new System.Drawing.Point(420, 25);
      this.pnlEditor.LookAndFeel.SkinName = "Caramel";
      this.pnlEditor.LookAndFeel.UseDefaultLookAndFeel = false;
      this.pnlEditor.MinimumSize = new System.Drawing.Size(50, 50);
      this.pnlEditor.Name = "pnlEditor";
      this.pnlEditor.Size = new System.Drawing.Size(180, 197);
      this.pnlEditor.TabIndex = 7;
      this.pnlEditor.Visible = false;
      this.pnlEditor.SizeChanged += new System.EventHandler(this.OnPanelEditorSizeChanged);
      // 
      // tmCreateRecord
      // 
      this.tmCreateRecord.Interval = 10;
      this.tmCreateRecord.Tick += new System.EventHandler(this.OnCreateRecordTick);
      // 
      // timerScanner
      // 
      this.timerScanner.Tick += new System.EventHandler(this.OnTimerScannerTick);
      // 
      // splitter
      // 
      this.splitter.Location = new System.Drawing.Point(415, 25);
      this.splitter.LookAndFeel.SkinName = "Caramel";
      this.splitter.LookAndFeel.UseDefaultLookAndFeel = false;
      this.splitter.Name = "splitter";
      this.splitter.Size = new System.Drawing.Size(5, 197);
      this.splitter.TabIndex = 9;
      this.splitter.TabStop = false;
      this.splitter.Visible = false;
      // 
      // gridToolBar
      // 
      this.gridToolBar.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.gridToolBar.Appearance.Options.UseBackColor = true;
      this.gridToolBar.CurrentView = null;
      this.gridToolBar.DetailMode = DetailMode.None;
      this.gridToolBar.DetailsHeight = 0;
      this.gridToolBar.DetailsWidth = 0;
      this.gridToolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.gridToolBar.GridControl = null;
      this.gridToolBar.Location = new System.Drawing.Point(420, 140);
      this.gridToolBar.LookAndFeel.SkinName = "Caramel";
      this.gridToolBar.LookAndFeel.UseDefaultLookAndFeel = false;
      this.gridToolBar.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.gridToolBar.Name = "gridToolBar";
      this.gridToolBar.Padding = new System.Windows.Forms.Padding(2);
      this.gridToolBar.Root = null;
      this.gridToolBar.Service_Visible = false;
      this.gridToolBar.SettingsName = null;
      this.gridToolBar.Size = new System.Drawing.Size(180, 41);
      this.gridToolBar.TabIndex = 12;
      this.gridToolBar.TabStop = false;
      this.gridToolBar.ToolBarContext = null;
      this.gridToolBar.ViewContext = null;
      // 
      // TableControl
      // 
      this.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.Appearance.Options.UseBackColor = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.pnlEditor);
      this.Controls.Add(this.splitter);
      this.Controls.Add(this.gridControl);
      this.Controls.Add(this.toolStripMain);
      this.Controls.Add(this.gridToolBar);
      this.DoubleBuffered = false;
      this.LookAndFeel.SkinName = "Caramel";
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.MinimumSize = new System.Drawing.Size(10, 4);
      this.Name = "TableControl";
      this.Size = new System.Drawing.Size(600, 222);
      this.Load += new System.EventHandler(this.OnTableControlLoad);
      this.VisibleChanged += new System.EventHandler(this.OnTableControlVisibleChanged);
      this.BackColorChanged += new System.EventHandler(this.OnTableControlBackColorChanged);
      this.contextMenuStripMain.ResumeLayout(false);
      this.toolStripMain.ResumeLayout(false);
      this.toolStripMain.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.bandedGridView)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pnlEditor)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
