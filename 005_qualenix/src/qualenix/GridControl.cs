/*
 * Shows the objects of a class in a DevExpress banded grid and lets the user search, filter,
 * select and run them. Reload disposes the previous DataSet, builds a new one on a background task
 * through GetDataSet, then binds it on the UI thread, rebuilds columns with CreateFields and calls
 * SetControls, which refreshes the status line, filter panel and column settings and is called
 * again after searches, filter changes and focus or selection events. Searches push their labels
 * on a stack so the back button and Escape can step back, and F7 toggles a filter on the focused
 * cell value. The DataSet's BeforeUpdate and AfterUpdate handlers bracket server updates, saving
 * expanded group rows and the focused row and restoring them afterwards. CurrentObject and
 * SelectedList are cached and dropped by focus, selection and filter events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.Utils.Win;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Dragging;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using qualenix.Services;

namespace qualenix
{
    /// <summary>
    ///     Контрол для работы со списком объектов
    /// </summary>
    public class GridControl : DataSetViewControl
    {
        #region Event delegates

        /// <summary>
        ///     Событие двойного клика по записи
        /// </summary>
        public event SenderOnly OnMyDoubleClick;


        /// <summary>
        ///     Событие смены текущего объекта
        /// </summary>
        public event ItemEvent OnChangeSelected;

        #endregion

        #region Поля, свойства и методы

    /// <summary>
    /// History of search labels. Find pushes the current label before each new search, and
    /// btnBackFilter_Click pops it. Example: the first search "a" pushes the initial empty label
    /// (count 1: panel shown, back hidden). Then "b" pushes "a" (count 2: back shown). Back pops
    /// "a" and searches it again without pushing, so the count returns to 1.
    /// </summary>
    private readonly Stack<string> _filterList = new Stack<string>();

        /// <summary>
        ///     Выбранное множество
        /// </summary>
        private ObjectList _selectedList = new ObjectList();

        /// <summary>
        /// Created once, on the first column-header menu, and reused; its Tag is reset to the
        /// clicked column each time the menu opens.
        /// </summary>
        private DXMenuItem _menuItemSetValue;

        /// <summary>
        /// Column whose checked filter popup was last opened; GridView_ColumnFilterChanged removes
        /// this column's filter when the show-all item is checked.
        /// </summary>
        private GridColumn _columnFilter;

        /// <summary>
        /// Reload cancels this source and replaces it before each load, and Close cancels it. Its
        /// token travels with the load task and its continuation, so a load superseded by a newer
        /// one can be recognised and skipped.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// List box found inside the current column filter popup by FindListBox; read by
        /// GridView_ColumnFilterChanged.
        /// </summary>
        private CheckedListBoxControl _checkedListBox;

        /// <summary>
        /// Colour strings from the "clr" attribute whose indicator drawing threw; such colours are
        /// not drawn again. Created on the first failure.
        /// </summary>
        private List<string> _colorsBlackList;

        /// <summary>
        ///     Флаг, разрешающий обновление выбранного множества
        /// </summary>
        private bool _isSelectionUpdate = true;

        /// <summary>
        ///     Строка в фильтре таблицы
        /// </summary>
        private string _findStringFilter = string.Empty;

        /// <summary>
        /// The search text as typed, shown in the filter label and compared by Find to skip a
        /// repeated search; _findStringFilter holds the same text wrapped in parentheses.
        /// </summary>
        private string _findStringLabel = string.Empty;

        /// <summary>
        /// Focuses the node the data set reports as added, but only when it is the object this
        /// class marked as NewSubItem; other additions leave focus alone. Exceptions are swallowed.
        /// </summary>
        private void DataSet_OnAddNew(xmlNode node)
        {
            try
            {
                var AddedElement = node as xmlElement;
                var cls = this.Class;
                if (AddedElement == null || cls == null || cls.NewSubItem == null)
                    return;
                var id = AddedElement.GetAttribute("oid");
                // A node without an oid, or with another id, is ignored, so only the object just
                // created from this class takes focus.
                if (id.Length == 0 || cls.NewSubItem.Id != id)
                    return;

                // Cleared before focusing, so the same pending object is matched at most once.
                cls.NewSubItem = null;
                bandedGridView.ClearSelection();
                // The node's position in the data set is turned into a row handle through
                // GetRowHandle, because sorting and grouping make handles differ from data set
                // indices.
                var indx = DataSet.IndexOf((xmlElement)node);
                bandedGridView.FocusedRowHandle = bandedGridView.GetRowHandle(indx);
                bandedGridView.SelectRow(bandedGridView.FocusedRowHandle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared action for Enter, double-click and the OK button. Any open cell edit is committed
        /// first. In Result mode the current object becomes the form's result and the form closes
        /// with OK; in ResultPack mode the object is added to the form's selection. Otherwise
        /// OnMyDoubleClick is raised if subscribed and this is not an OK click, and in all other
        /// cases the current object is run later through BeginInvoke.
        /// </summary>
        private void RunEnter(bool OkClick)
        {
            bandedGridView.PostEditor();
            try
            {
                // Group rows have negative handles, so a focused group row or a missing focused
                // column means there is no record to act on.
                if (bandedGridView.FocusedRowHandle < 0 || bandedGridView.FocusedColumn == null)
                    return;

                if (ViewForm != null && ViewForm.ViewMode == ViewMode.Result && CurrentObject != null)
                {
                    ViewForm.ResultItem = CurrentObject;
                    var frm = FindForm();
                    if (frm == null)
                        return;
                    frm.DialogResult = DialogResult.OK;
                    frm.Hide();
                    return;
                }

                if (ViewForm != null && ViewForm.ViewMode == ViewMode.ResultPack && CurrentObject != null)
                {
                    ViewForm.AddSelection(CurrentObject);
                    return;
                }

                // A subscriber replaces the default action only for clicks and Enter in browse
                // mode; with OkClick true the object is run even when a handler is attached.
                var doubleClick = OnMyDoubleClick;
                if (doubleClick != null && !OkClick)
                    doubleClick(this);
                else if (CurrentObject != null)
                    BeginInvoke(new Action(() =>
                    {
                        // Checked again inside the queued call because focus can change before it
                        // runs.
                        if (CurrentObject != null)
                            CurrentObject.Run();
                    }));
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Индикация состояний элементов управления
        /// </summary>
        protected override void SetControls()
        {
            try
            {
                // Nothing is refreshed without a class or after disposal; all exceptions below are
                // swallowed, so a failing step leaves the remaining controls as they were.
                var obj = Class;
                if (obj == null || IsDisposed)
                    return;
                Messages.Status(string.Empty);
                // Example: with 3 of 120 rows selected the status line reads "Выделено 3 из 120";
                // with one row or none it is cleared.
                if (bandedGridView.SelectedRowsCount > 1)
                    Messages.Status("Выделено " + bandedGridView.SelectedRowsCount + " из " +
                                    xtraGridControl.MainView.DataRowCount);

                // The search bar is shown only when the user's access level for the class reaches
                // the class's search threshold.
                var sa = obj.AccessLevel >= obj.ShowSerachAccess;

                toolStripSearch.Visible = sa;
                tbSearchText.Visible = sa;

                pnlFilter.Visible = _filterList.Count > 0;
                btnBackFilter.Visible = _filterList.Count > 1;

                bandedGridView.OptionsBehavior.EditorShowMode = EditorShowMode.Click;
                // Bands that are visible are counted; the band header row is shown only when there
                // is more than one, so a grid with just mainBand has no band header.
                var count = 0;
                foreach (GridBand band in bandedGridView.Bands)
                    if (band.Visible)
                        count++;

                bandedGridView.OptionsView.ShowBands = count > 1;
                btnCloseFilter.Visible = true;


                FilterLabel.Text = string.Empty;
                // The label has three states while a search is active. With rows it shows the
                // label and row count in green, e.g. "abc" with 7 rows gives "abc (7)". While
                // loading it hides the grid and shows "searching". After loading with the grid
                // visible and no rows, it shows "not found" in red. FilterLabel accepts HTML tags,
                // so the <b> and <color> markers are rendered.
                if (pnlFilter.Visible && DataSet != null)
                {
                    if (DataSet.Count > 0)
                    {
                        FilterLabel.Text = "Найдено:<b><color=Green> " + _findStringLabel + " (" +
                                           DataSet.Count +
                                           ")";
                        FilterLabel.ForeColor = Color.Green;
                    }
                    else
                    if (IsLoading)
                    {
                        xtraGridControl.Visible = false;
                        FilterLabel.Text = "Ищем:<b><color=Blue> " + _findStringLabel + "...";
                        FilterLabel.ForeColor = Color.Orange;
                    }
                    else
                    if (xtraGridControl.Visible)
                    {
                        FilterLabel.Text = "Не найдено:<b><color=Red> " + _findStringLabel;
                        FilterLabel.ForeColor = Color.Red;
                    }
                }

                // The grid is made visible again only once data has arrived; an empty result
                // leaves the visibility Reload's finally set.
                if (DataSet != null && DataSet.Count > 0 && !IsLoading)
                    xtraGridControl.Visible = true;

                base.SetControls();

                // This pass runs after base.SetControls, so its column settings are the ones left
                // in effect when SetControls returns.
                foreach (GridColumn gc in bandedGridView.Columns)
                    if (!gc.Visible)
                    {
                        // Hidden columns whose name starts with child_class are shown again and
                        // pinned to the right edge.
                        if (gc.Name.StartsWith("child_class"))
                        {
                            gc.Visible = true;
                            gc.Fixed = FixedStyle.Right;
                        }
                    }
                    else
                    {
                        // Each visible column and its editor are made read-only; the inner catch
                        // lets one failing column not stop the rest.
                        try 
                        {
                        gc.OptionsColumn.ReadOnly = true;
                        if (gc.ColumnEdit != null)
                            gc.ColumnEdit.ReadOnly = true;
                        }
                        catch 
                        {
                        }
                    }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the context and a linked item whose Id GetDataSet then uses as the data set filter
        /// instead of the search text; nothing reloads until Reload is called.
        /// </summary>
        public void LoadLinkedGrid(Class cls, Item obj)
        {
            ViewContext = cls;
            _linkedItem = obj;
        }

        /// <summary>
        /// Depth-first search of the control tree for the first CheckedListBoxControl. It returns
        /// at once when one is already stored, so callers reset _checkedListBox to null before
        /// searching a new popup, and the loop stops as soon as a recursive call finds one.
        /// </summary>
        private void FindListBox(Control container)
        {
            if (_checkedListBox != null)
                return;
            for (var i = 0; i < container.Controls.Count && _checkedListBox == null; i++)
            {
                _checkedListBox = container.Controls[i] as CheckedListBoxControl;
                if (_checkedListBox != null)
                    continue;
                FindListBox(container.Controls[i]);
            }
        }

        /// <summary>
        /// Each Escape undoes one step. The newest column filter is removed first. With none left,
        /// it goes back to the previous search if the back button is shown, or else closes the
        /// search. Example: a search plus two F7 filters takes three presses to reach the previous
        /// search.
        /// </summary>
        private void Escape()
        {
            try
            {
                if (bandedGridView.ActiveFilter.Count > 0)
                {
                    bandedGridView.ActiveFilter.RemoveAt(bandedGridView.ActiveFilter.Count - 1);
                    return;
                }

                if (pnlFilter.Visible)
                {
                    if (btnBackFilter.Visible && btnBackFilter.Enabled)
                        btnBackFilter_Click(btnBackFilter, null);
                    else if (btnCloseFilter.Visible && btnCloseFilter.Enabled)
                        btnCloseFilter_Click(btnCloseFilter, null);
                }
            }
            catch
            {
            }
        }

        private void Find(string filter, bool isBack)
        {
            // A search is ignored while loading or when the text equals the current label, so
            // repeating a search neither reloads nor grows the history.
            if (IsLoading||_findStringLabel==filter)
                return;

            // Empty text clears the whole search, as the close button does.
            if (string.IsNullOrEmpty(filter))
            {
                btnCloseFilter_Click(btnCloseFilter, null);
                return;
            }

            // Back navigation passes isBack true, so the label just popped is not pushed again.
            if (!isBack)
                _filterList.Push(_findStringLabel);
            // Column filters are cleared because the new search replaces the whole data set.
            bandedGridView.ActiveFilterString = String.Empty;
            bandedGridView.ActiveFilter.Clear();
            // The wrapped text becomes the data set filter in GetDataSet when no linked item is
            // set.
            _findStringFilter = "(" + filter + ")";
            _findStringLabel = filter;
            Reload();
            SetControls();
        }

        /// <summary>
        ///     Фильтрация по значению
        /// </summary>
        private void FastFilter()
        {
            // Builds an equality criterion on the focused column and value, doubling single
            // quotes. Example: field nm with value O'Neil gives [nm] = 'O''Neil'.
            var newFilter = "[" + bandedGridView.FocusedColumn.FieldName + "] = '" +
                            Convert.ToString(bandedGridView.FocusedValue).Replace("'", "''") + "'";
            // If an identical filter on the same column is already active it is removed instead,
            // so F7 twice on the same value toggles the filter off.
            for (var i = 0; i < bandedGridView.ActiveFilter.Count; i++)
            {
                var info = bandedGridView.ActiveFilter[i];
                if (info.Column != bandedGridView.FocusedColumn || info.Filter.FilterString != newFilter)
                    continue;

                bandedGridView.ActiveFilter.RemoveAt(i);
                SetControls();
                return;
            }

            var filterInfo =
                new ViewColumnFilterInfo(bandedGridView.FocusedColumn, new ColumnFilterInfo(newFilter));
            bandedGridView.ActiveFilter.Add(filterInfo);
            SetControls();
        }

        #endregion

        #region Drawing

        private void GridView_ShowFilterPopupCheckedListBox(object sender, FilterPopupCheckedListBoxEventArgs e)
        {
            // The popup form exists only once the popup opens, so the list box is looked up in the
            // Popup handler; _checkedListBox is reset first because FindListBox returns early when
            // it is set.
            _columnFilter = e.Column;
            e.CheckedComboBox.Popup += (editor, args) =>
            {
                var form = (editor as IPopupControl).PopupWindow as CheckedPopupContainerForm;
                _checkedListBox = null;
                FindListBox(form);
            };
        }

        private void GridView_ColumnFilterChanged(object sender, EventArgs e)
        {
            var view = sender as BandedGridView;
            if (view == null)
                return;
            // Any filter change can move focus to another row, so the cached current object is
            // dropped.
            _curObj = null;

            // _remove is set while this handler removes a filter itself; the Remove call raises
            // this event again and that nested call returns here.
            if (_remove || _checkedListBox == null)
                return;

            foreach (var item in _checkedListBox.CheckedItems)
            {
                // When the "(Показать все)" item is checked, the column's filter is removed
                // entirely instead of being applied as a value.
                if (!item.ToString().Equals("(Показать все)"))
                    continue;

                _remove = true;
                view.ActiveFilter.Remove(_columnFilter);
                _remove = false;
                return;
            }
        }

        /// <summary>
        ///     Отображение фильтра
        /// </summary>
        /// <param name="e">Параметры события</param>
        private static void GridView_CustomDrawFilterPanel(object sender, CustomDrawObjectEventArgs e)
        {
            // The filter panel shows only the first line of a multi-line filter text. Example: "A"
            // + newline + "B" becomes "A...". Text without a line break, or starting with one, is
            // left as is.
            var info = e.Info as GridFilterPanelInfoArgs;
            if (info == null)
                return;

            var index = info.DisplayText.IndexOf(Environment.NewLine);
            if (index <= 0)
                return;
            info.DisplayText = info.DisplayText.Remove(index) + "...";
        }

        /// <summary>
        ///     Отображение итоговых строк
        /// </summary>
        /// <param name="e">Параметры события</param>
        private void GridView_CustomDrawFooterCell(object sender, FooterCellCustomDrawEventArgs e)
        {
            // Count summaries keep their default text; other footer values in columns tagged with
            // a Field are formatted through the field's UpgradeField using the field's Format.
            if (e.Info == null || e.Info.SummaryItem.SummaryType == SummaryItemType.Count ||
                !(e.Column.Tag is Field))
                return;

            var field = (Field)e.Column.Tag;
            if (e.Info.Value != null)
                e.Info.DisplayText = field.UpgradeField.FormatValue(e.Info.Value.ToString(), field.Format);
        }

        /// <summary>
        ///     Отображение ячейки таблицы
        /// </summary>
        /// <param name="e">Параметры события</param>
        private void GridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            try
            {
                // Negative handles are group and special rows, which keep their default look.
                if (e.RowHandle < 0)
                    return;

                var info = (GridCellInfo)e.Cell;
                // Read-only shading and the inverted text colour apply to every cell except those
                // of the focused row while it is selected, which keep the skin's colours.
                if ((info.State & GridRowCellState.Selected) == 0 ||
                    e.RowHandle != bandedGridView.FocusedRowHandle)
                {
                    // The row handle is mapped to a data set index; an index outside the set, as
                    // can happen around a reload, leaves the cell default.
                    var indx = bandedGridView.GetDataSourceRowIndex(e.RowHandle);
                    if (indx < 0 || DataSet.Count <= indx)
                        return;

                    // For a row with the "ro" attribute, selected or focused cells keep their back
                    // colour at alpha 200, and other cells get WhiteSmoke.
                    if (DataSet[indx].GetBool("ro")) //Данные объекта недоступны для редактирования
                    {
                        if ((info.State & GridRowCellState.Selected) != 0 ||
                            (info.State & GridRowCellState.Focused) != 0)
                            e.Appearance.BackColor = Color.FromArgb(200, e.Appearance.BackColor);
                        else
                            e.Appearance.BackColor = Color.WhiteSmoke;

                        // The RGB sum is a brightness test: under 500 counts as dark and gets
                        // white text. WhiteSmoke (245,245,245) sums to 735, so it is light. Then
                        // text still in the column's default colour becomes the inactive colour.
                        // Any other custom colour that is not already inactive becomes black at
                        // alpha 100.
                        if (e.Appearance.BackColor.R + e.Appearance.BackColor.G + e.Appearance.BackColor.B < 500)
                            e.Appearance.ForeColor = Color.White;
                        else
                            if (e.Appearance.ForeColor == e.Column.AppearanceCell.ForeColor)
                            e.Appearance.ForeColor = Common.ForeColorInactive;
                        else if (e.Appearance.ForeColor != Common.ForeColorInactive)
                            e.Appearance.ForeColor = Color.FromArgb(100, Color.Black);
                    }
                    else
                    if ((info.State & GridRowCellState.Selected) != 0)
                        e.Appearance.ForeColor = Utils.InvertColor(e.Appearance.BackColor);
                }

                // Negative decimals are drawn red on every row, including the focused one, with a
                // yellow background when selected or focused. Any exception in this method leaves
                // the cell's default drawing.
                if (e.Column.ColumnType == typeof(decimal) && e.CellValue != null && (decimal)e.CellValue < 0)
                {
                    e.Appearance.ForeColor = Color.Red; //Отрицательные значения выводим красным цветом
                    if ((info.State & GridRowCellState.Selected) != 0 ||
                        (info.State & GridRowCellState.Focused) != 0)
                        e.Appearance.BackColor = Color.Yellow;
                }
            }
            catch
            {
            }
        }

        private void GridView_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
        {
            try
            {
                // Paints a colour bar in the row indicator from the row's "clr" attribute; rows
                // without it keep the default indicator.
                if (e.RowHandle < 0 || !e.Info.IsRowIndicator)
                    return;
                var indx = bandedGridView.GetDataSourceRowIndex(e.RowHandle);
                if (indx < 0 || DataSet.Count <= indx)
                    return;

                var clr = DataSet[indx].GetAttribute("clr");
                if (clr.Length <= 0)
                    return;

                if (_colorsBlackList != null && _colorsBlackList.Contains(clr))
                    return;


                try
                {
                    var color = Color.Black;
                    // A string the converter cannot read falls back to black without being
                    // blacklisted; only failures in the drawing below add the colour to
                    // _colorsBlackList.
                    try
                    {
                        color = (Color)ColorConverter.ConvertFromString(clr);
                    }
                    catch
                    {
                    }

                    var brush = Utils.getSolidBrush(color);

                    // The bar is inset 2 px at the sides, 1 px at the top and 2 px at the bottom.
                    // Example: bounds 30x20 at (0,40) give the rectangle (2,41,26,17).
                    var width = e.Bounds.Width - 4;
                    var height = e.Bounds.Height - 3;
                    var x = e.Bounds.Location.X + 2;
                    var y = e.Bounds.Location.Y + 1;

                    // The default indicator is drawn first, then the bar over it, then the row
                    // image is redrawn centred on top so the bar does not hide it.
                    e.Painter.DrawObject(e.Info);
                    e.Graphics.FillRectangle(brush, new Rectangle(x, y, width, height));


                    if (e.Info.ImageIndex > -1)
                    {
                        var imageCollection = e.Info.ImageCollection as ImageCollection;
                        if (imageCollection != null)
                        {
                            width = imageCollection.ImageSize.Width;
                            height = imageCollection.ImageSize.Height;

                            // The image is centred in the bounds: a 16 px image in a 30 px cell
                            // starts 7 px in.
                            x = e.Bounds.Location.X + (e.Bounds.Width - width) / 2;
                            y = e.Bounds.Location.Y + (e.Bounds.Height - height) / 2;
                            e.Graphics.DrawImage(imageCollection.Images[e.Info.ImageIndex],
                                new Rectangle(x, y, width, height));
                        }
                    }

                    // Marking the event handled stops the grid from drawing its own indicator over
                    // this one.
                    e.Handled = true;
                }
                catch
                {
                    _colorsBlackList = _colorsBlackList ?? new List<string>();
                    if (!_colorsBlackList.Contains(clr))
                        _colorsBlackList.Add(clr);
                }
            }
            catch
            {
            }
        }

        #endregion

        private void GridView_DragObjectDrop(object sender, DragObjectDropEventArgs e)
        {
            // After a band is dropped, Common.RestoreBand adjusts it in the view and the controls
            // are refreshed.
            var band = e.DragObject as GridBand;
            if (band == null)
                return;
            Common.RestoreBand(bandedGridView, band);
            SetControls();
        }

        private void GridView_DragObjectOver(object sender, DragObjectOverEventArgs e)
        {
            var info = e.DropInfo as BandedColumnPositionInfo;
            if (info == null)
                return;
            var column = e.DragObject as BandedGridColumn;
            if (column == null)
                return;
            // A column may only be dropped inside its own band; a drop position in another band is
            // marked invalid.
            if (column.OwnerBand != info.Band)
                info.Valid = false;
        }

        #region Fields

        /// <summary>
        /// True only while GridView_ColumnFilterChanged is removing a filter itself, so the change
        /// event it raises is ignored.
        /// </summary>
        private bool _remove;

        #endregion

        #region Свойства

        /// <summary>
        ///     Данные по условию фильтра
        /// </summary>
        public DataSet DataSet;

        /// <summary>
        /// Set by LoadLinkedGrid; when present, its Id replaces the search text as the data set
        /// filter.
        /// </summary>
        private Item _linkedItem;

        /// <summary>
        /// Cache behind CurrentObject, cleared on focus, selection, filter and data changes and on
        /// reload.
        /// </summary>
        private Object _curObj;

        /// <summary>
        /// True between the data set's BeforeUpdate and AfterUpdate. It makes both handlers run
        /// once per update and stops FocusedRowChanged from refreshing controls and raising
        /// OnChangeSelected in the middle of an update.
        /// </summary>
        private bool _isUpdating;

        public GridToolBar GridToolBar => gridToolBar;

        /// <summary>
        ///     Флаг загрузки/перезагрузки набора данных
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            protected set
            {
                // Pack controls are toggled only on a real change: disabled when loading starts
                // and enabled when it ends.
                if (_isLoading == value)
                    return;
                _isLoading = value;
                ChangePackControlsEnabled(!value);
            }
        }

        /// <summary>
        ///     Фильтр
        /// </summary>
        public string Filter
        {
            get { return _findStringFilter; }
            set
            {
                // Setting a different value reloads at once; unlike Find it neither wraps the text
                // in parentheses nor pushes a history entry.
                if (_findStringFilter == value)
                    return;
                _findStringFilter = value;
                Reload();
            }
        }

        /// <summary>
        /// Set by the grid's popup-menu event when the menu is not a row menu; the item context
        /// menu then cancels its opening.
        /// </summary>
        private bool _isLockMenu;

        private bool _isLoading;

        /// <summary>
        ///     Тип элемента
        /// </summary>
        public override string ControlType => "Список";

        /// <summary>
        ///     Индекс иконки элемента
        /// </summary>
        public override int ImageIndex =>
            Images.GetImageIndex(Images.GetImage(base.ImageIndex), new[] { Icons.list });

        /// <summary>
        ///     Текущий объект
        /// </summary>
        public Object CurrentObject
        {
            get
            {
                // Resolved lazily from the focused element and cached. The class comes from
                // ViewContext.FindClass. When none is found, or it is the context's parent, this
                // control's Class is used. The object is then fetched by the element's oid.
                if (_curObj != null)
                    return _curObj;
                var element = CurElement;
                if (element == null)
                    return null;
                var cls = ViewContext.FindClass(element, false);
                if (cls == null || ViewContext.Parent == cls)
                    cls = Class;
                if (cls == null)
                    return null;
                _curObj = cls.GetObject(element.GetAttribute("oid"));
                return _curObj;
            }
        }

        /// <summary>
        ///     Текущий узел таблицы
        /// </summary>
        public xmlElement CurElement
        {
            get
            {
                // Returns null when no data set is bound or the bound one is disposed, as during a
                // reload after DisposeDataSet.
                var set = bandedGridView.DataSource as DataSet;
                if (set == null || set.IsDisposed)
                    return null;
                return bandedGridView.GetFocusedRow() as xmlElement;
            }
        }

        /// <summary>
        ///     Количество выбранных записей
        /// </summary>
        protected override int SelectedRowCount => bandedGridView.GetSelectedRows().Length;

        /// <summary>
        ///     Объект, активный в данный момент
        /// </summary>
        public override Item RunContext
        {
            get
            {
                // With several rows selected the selected list is the context. Otherwise it is the
                // current object with its Pack set from the parent node's "pack" attribute,
                // falling back to Class when there is no object or parent element.
                if (SelectedRowCount > 1)
                    return SelectedList;
                var obj = CurrentObject;
                if (obj == null || CurElement == null)
                    return Class;

                var nnn  = CurElement.ParentNode as xmlElement;
                if (nnn == null)
                    return Class;

                var pack = nnn.GetAttribute("pack");
                // Each read overwrites the object's Pack with the pack of the node it is shown
                // under.
                obj.Pack = pack;
                return obj;
            }
        }

        /// <summary>
        ///     Выбранное множество
        /// </summary>
        public ObjectList SelectedList
        {
            get
            {
                // The list is rebuilt only after SelectionChanged set _isSelectionUpdate, and not
                // while a group-row click has disabled updates. The flag is cleared first, so
                // later reads return the cached list until the selection changes again.
                if (!_isSelectionUpdate || _isDisableSelectionUpdate)
                    return _selectedList;
                _isSelectionUpdate = false;
                using(new WaitCursor())
                {
                    var result = new ObjectList(Class);
                    // The class is resolved once per parent node and cached by its ID, so rows
                    // under the same pack node share one lookup.
                    var classes = new Dictionary<ulong, Class>();
                    if(bandedGridView != null)
                    {
                        var selecteds = bandedGridView.GetSelectedRows();
                        if(selecteds.Length != 0)
                        {
                            using(var p = new Progress(selecteds.Length, "Выделение"))
                            {
                                foreach(var rowHandle in selecteds)
                                {
                                    // If the progress is cancelled, the partial result becomes the
                                    // list and is returned at once, without SetControls.
                                    if (!p.Step())
                                        return _selectedList = result;
                                    // Group rows in the selection have negative handles and
                                    // contribute no objects.
                                    if (rowHandle < 0)
                                        continue;
                                    var element = bandedGridView.GetRow(rowHandle) as xmlElement;
                                    if (element == null)
                                        continue;
                                    var parent = element.ParentNode as xmlElement;
                                    if (parent == null)
                                        continue;
                                    var pack = parent.GetAttribute("pack");
                                    Class cls;
                                    if(!classes.TryGetValue(parent.ID, out cls))
                                    {
                                        cls = ViewContext.FindClass(element, false);
                                        if(cls == null || ViewContext.Parent == cls)
                                            cls = ViewContext as Class;
                                        classes.Add(parent.ID, cls);
                                    }
                                    result.Add(cls, pack, element.GetAttribute("oid"));
                                }
                                // The previous list is disposed when replaced; an empty selection
                                // leaves the previous list in place.
                                _selectedList.Dispose();
                                _selectedList = result;
                            }
                        }
                    }
                }
                SetControls();
                return _selectedList;
            }
        }

        /// <summary>
        ///     Видимость кнопки Ок в форме
        /// </summary>
        public override bool Ok_Visible => !IsDisposed && ViewForm.ViewMode != ViewMode.Browse;

        [Obsolete("Используйте XtraGridControl")]
        public DevExpress.XtraGrid.GridControl gridControl1 => xtraGridControl;

        /// <summary>
        ///     Таблица
        /// </summary>
        public DevExpress.XtraGrid.GridControl XtraGridControl => xtraGridControl;

        /// <summary>
        ///     Атрибут - множественный выбор строк возможно или нет
        /// </summary>
        public bool AllowMultiSelect
        {
            get { return bandedGridView.OptionsSelection.MultiSelect; }
            set { bandedGridView.OptionsSelection.MultiSelect = value; }
        }

        #endregion

        #region Конструктор

        /// <summary>
        ///     Конструктор 
        /// </summary>
        public GridControl()
        {
            // In design mode the constructor returns before InitializeComponent, so no child
            // controls are created.
            if (DesignMode)
                return;

            InitializeComponent();

            LookAndFeel.SkinName = Common.SkinName;
            // The toolbar is pointed at the inner DevExpress grid, not at this control.
            gridToolBar.GridControl = xtraGridControl;
            FilterLabel.Text = string.Empty;
        }

        /// <summary>
        ///     Конструктор 
        /// </summary>
        /// <param name="parent">Родительский элемент управления</param>
        /// <param name="cls">Класс объекта</param>
        public GridControl(Control parent, Class cls) : this()
        {
            Init(parent, cls);
        }

        /// <summary>
        ///     Конструктор 
        /// </summary>
        /// <param name="parent">Родительский элемент управления</param>
        /// <param name="cls">Класс объекта</param>
        /// <param name="filter">Фильтр данных класса</param>
        public GridControl(Control parent, Class cls, string filter) : this()
        {
            // Stored before Init, so the first Reload uses it; unlike Find it is not wrapped in
            // parentheses.
            _findStringFilter = filter;
            Init(parent, cls);
        }


        protected override void SaveSettings()
        {
            // Only the toolbar's settings are saved; GridControl_OnChangePack calls this before
            // reloading.
            gridToolBar.SaveSettings();
        }

        #endregion

        /// <summary>
        ///     Инициализация элемента управления
        /// </summary>
        /// <param name="parent">Родительский элемент управления</param>
        /// <param name="runable">Объект, который запускается вместе с контролом</param>
        protected override void Init(Control parent, Item runable)
        {
            base.Init(parent, runable);
            bandedGridView.GroupRowExpanded += GridView_GroupRowExpanded;
            // The Class.Changed subscription is removed again in Dispose.
            Class.Changed += Class_Changed;


            // AccessibleName joins the control name and the class name with a dot.
            AccessibleName = Name + "." + Class.Name;
        }

        /// <summary>
        ///     Класс изменён (его данные, 'Обновить'): строки списка читаются с сервера заново
        /// </summary>
        private void Class_Changed(Item sender)
        {
            // Acts only when the bound data set was built on an Index. The index is requeried
            // first, then either the whole list is rebuilt or just the data set reloaded,
            // depending on whether the class still returns the same index.
            var index = DataSet == null ? null : DataSet.RunContext as Index;
            if (index == null)
                return;
            index.Requery();
            // A change of the class itself (its filter) drops its indexes: the list is built again on the class's index
            if (Class.GetIndex(XQMode.Grid, index.PacketMask, UserMask) != index)
                Reload();
            else
                DataSet.Reload();
        }

        /// <summary>
        ///     Закрытие элемента управления
        /// </summary>
        public override void Close()
        {
            // A pending load is cancelled before the base close, so its continuation is skipped.
            _cancellationTokenSource.Cancel();
            base.Close();
        }

        protected override void OK()
        {
            // Queued with OkClick true, so OnMyDoubleClick does not intercept the OK button.
            BeginInvoke(new Action(() => RunEnter(true)));
        }

        /// <summary>
        ///     Перезагрузка данных
        /// </summary>
        public override void Reload()
        {
            // A Reload while a load is running is dropped, not queued. It also needs a created
            // handle, because the continuation runs on the UI synchronization context.
            if (IsDisposed || !IsHandleCreated || IsLoading || DesignMode || Class == null)
                return;

            // Paired with EndDataUpdate in the continuation's finally, which runs on every path.
            bandedGridView.BeginDataUpdate();
            _curObj = null;
            FilterLabel.ForeColor = Common.ForeColorInactive;
            IsLoading = true;

            xtraGridControl.Visible = false;
            bandedGridView.DataController.AllowCurrentControllerRow = true;
            mainBand.Caption = Class.DisplayLabel;
            // Example: class label "Orders" with pack text "A" gives the caption "Orders (A)".
            if (!string.IsNullOrEmpty(PackText))
                mainBand.Caption += " (" + PackText + ")";
            // The old set is unbound and disposed before the new one is built, so the grid is
            // empty and hidden while loading.
            DisposeDataSet();
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            ShowWait();
            // The lambda takes a parameter, so the token is passed as the task's state object
            // rather than as its cancellation token. The task only builds the data set off the UI
            // thread. All grid work happens in the continuation, scheduled on the UI context.
            Task.Factory.StartNew(e =>
            {
                // A control disposed before the task started ends loading and cancels the token,
                // so the continuation is not run.
                if (IsDisposed)
                {
                    IsLoading = false;
                    // Отменяем задачу
                    if (_cancellationTokenSource != null)
                        _cancellationTokenSource.Cancel();
                    return;
                }

                DataSet = GetDataSet();
            }
                , _cancellationTokenSource.Token).ContinueWith(x =>
                {
                    // The grid's find-panel text is saved and put back in finally, so rebinding
                    // does not lose it.
                    var curFindFilter = bandedGridView.FindFilterText;
                    try
                    {
                        // A failed load leaves DataSet null and shows the root exception; finally
                        // still restores the grid state.
                        if (x.Exception != null)
                        {
                            DataSet = null;
                            Messages.showException(x.Exception.GetBaseException());
                            return;
                        }
                        // The grid is unbound, bound to the new set and its columns regenerated
                        // before CreateFields adjusts them.
                        xtraGridControl.DataSource = null; 
                        xtraGridControl.DataSource = DataSet;
                        xtraGridControl.ForceInitialize();
                        bandedGridView.PopulateColumns();
                        // The token comes back as AsyncState; a load superseded by a newer Reload,
                        // or one with no set, stops here, before events are wired.
                        if (x.AsyncState is CancellationToken && ((CancellationToken)x.AsyncState).IsCancellationRequested || DataSet == null)
                            return;
                        InitDataSetEvents(DataSet);
                        bandedGridView.ClearSelection();
                        CreateFields();
                        bandedGridView.ViewCaption = mainBand.Caption;

                        bandedGridView.Focus();
                        // The record count is kept only on the first visible column: count
                        // summaries on other visible columns are cleared, and the first column
                        // gets a count.
                        var indFirstVisibleCol = bandedGridView.VisibleColumns[0] as BandedGridColumn;
                        
                        foreach (BandedGridColumn col in bandedGridView.Columns)
                        {
                            if (
                                col.Visible &&
                                col != indFirstVisibleCol &&
                                col.SummaryItem != null &&
                                col.SummaryItem.SummaryType == SummaryItemType.Count
                               )
                            {
                                col.SummaryItem.SummaryType = SummaryItemType.None;
                            }
                        }
                        if (indFirstVisibleCol != null)
                            indFirstVisibleCol.SummaryItem.SetSummary(SummaryItemType.Count, string.Empty);

                        gridToolBar.ToolBarContext = ViewContext;
                       
                    }
                    catch (Exception error)
                    {
                        Messages.showException(error);
                    }
                    finally
                    {
                        // Runs on success, failure and early return, so IsLoading is always reset
                        // and the data update always ended.
                        IsLoading = false;
                        bandedGridView.DataController.AllowCurrentControllerRow = true;
                        xtraGridControl.Visible = true;
                        bandedGridView.FindFilterText = curFindFilter;
                        bandedGridView.EndDataUpdate();

                        // Restores expanded groups and focus from the view's Tag, as parsed in
                        // RestoreGroupsState.
                        RestoreGroupsState(bandedGridView);


                        EndWait();


                        SetControls();
                    }
                }, _cancellationTokenSource.Token, TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void DisposeDataSet()
        {
            try
            {
                if (DataSet == null)
                    return;

                // The DataSet field keeps the disposed reference until Reload's task replaces it;
                // CurElement checks IsDisposed for that case.
                xtraGridControl.DataSource = null;
                DeinitDataSetEvents(DataSet);
                DataSet.Dispose();
            }
            catch (Exception error)
            {
                Messages.showException(error);
            }
        }

        protected virtual DataSet GetDataSet()
        {
            var pm = string.Empty;
            if (!string.IsNullOrEmpty(_findStringFilter)
                || !string.IsNullOrEmpty(PackMask))
                pm = PackMask;
            var dataSet = Class.GetDataSet(pm, UserMask);
            // A linked item's Id takes precedence over the search text as the filter.
            dataSet.Filter = _linkedItem != null ? _linkedItem.Id : _findStringFilter;
            return dataSet;
        }

        #region Построение таблицы

        /// <summary>
        ///     Создание колонок для всех заголовков
        /// </summary>
        public void CreateFields()
        {
            BandedGridColumn indColCaption = null;
            // Columns are copied to a list first and then matched by FieldName to the data set's
            // Field entries.
            List<BandedGridColumn> listColumnsForRemoveOnNextCreated = new List<BandedGridColumn>();
            
            foreach (BandedGridColumn column in bandedGridView.Columns)
                listColumnsForRemoveOnNextCreated.Add(column);

            foreach (BandedGridColumn column in listColumnsForRemoveOnNextCreated)
            {
                column.OptionsColumn.ReadOnly = true;
                Field field = DataSet.Fields[column.FieldName] as Field;
                if (field == null)
                {
                    // Columns without a Field are hidden, except "cls", which shows the class
                    // through a GroupRepositoryItem in dark magenta.
                    if (column.FieldName == "cls")
                    {
                        column.AppearanceCell.ForeColor = Color.DarkMagenta;
                        column.Visible = true;
                        column.ColumnEdit = new GroupRepositoryItem() { Class = this.Class };
                    }
                    else
                        column.Visible = false;
                    continue;
                }

                // A column named nm, name or имя, in any case, becomes the caption column: bold,
                // forced visible and renamed. If several match, the last one wins.
                if (column.FieldName.ToLower() == "nm" ||
                    column.FieldName.ToLower() == "name" ||
                    column.FieldName.ToLower() == "имя")
                    indColCaption = column;

                column.Tag = field;

                if (!string.IsNullOrEmpty(field.Label))
                    column.Caption = field.Label;
                // The editor comes from the field's "GetColumnControl" method; a field that
                // returns none is hidden.
                column.ColumnEdit = (RepositoryItem)field.Run(this, "GetColumnControl");
                if (column.ColumnEdit == null)
                    column.Visible = false;
                else
                {
                    // Double-clicking inside a cell editor goes through the same handler as a grid
                    // double-click.
                    column.ColumnEdit.DoubleClick += GridControl_DoubleClick;
                    column.ColumnEdit.ReadOnly = true;
                    try
                    {
                        column.AppearanceCell.Font = column == indColCaption ? BoldFont : column.ColumnEdit.Appearance.Font;
                        column.AppearanceCell.BackColor = column.ColumnEdit.Appearance.BackColor;
                        column.ColumnEdit.Appearance.Options.UseForeColor = true;
                        // The continue only skips copying the editor's fore colour; the remaining
                        // columns are still processed.
                        if (column.AppearanceCell.ForeColor == column.ColumnEdit.Appearance.ForeColor)
                            continue;
                        column.AppearanceCell.ForeColor = column.ColumnEdit.Appearance.ForeColor;
                    }
                    catch
                    {
                    }
                }
            }

            Common.RestoreBands(bandedGridView);

            if (indColCaption != null)
            {
                // The caption is replaced only when it is still the raw field name, that is, when
                // the field had no label.
                if (indColCaption.Caption == indColCaption.FieldName)
                    indColCaption.Caption = "Наим.";
                indColCaption.Visible = true;
            }

            // Only the first group summary is kept, the count added in InitializeComponent.
            while (bandedGridView.GroupSummary.Count > 1)
                bandedGridView.GroupSummary.RemoveAt(bandedGridView.GroupSummary.Count - 1);

            foreach (BandedGridColumn column in bandedGridView.Columns)
            {
                // Date columns are centred and their editor's first button is hidden; failures are
                // ignored.
                if (column.ColumnType == typeof(DateTime))
                {
                    try
                    {
                        column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                        RepositoryItemButtonEdit ri = column.ColumnEdit as RepositoryItemButtonEdit;
                        if (ri != null)
                            ri.Buttons[0].Visible = false;
                    }
                    catch
                    {
                    }
                }


                // child_class columns are shown, made non-editable and drawn grey on the control's
                // background, and moved into band "Bchild_class" when that band exists.
                if (!column.FieldName.StartsWith("child_class")) 
                    continue;
                column.Visible = true;
                column.OptionsColumn.AllowEdit = false;
                column.AppearanceCell.BackColor = BackColor;
                column.AppearanceCell.ForeColor = Color.Gray;
                var gridBand = bandedGridView.Bands["Bchild_class"];
                if (gridBand != null)
                    gridBand.Columns.Add(column);
            }
        }

        #endregion

        #region Events of control

        /// <summary>
        /// Set by a left click on a group row while grouping is active, so expanding or collapsing
        /// does not rebuild SelectedList; cleared when a group row expands or collapses.
        /// </summary>
        private bool _isDisableSelectionUpdate;

        private void GridControl_OnActivateControl(QualenixForm host_horm)
        {
            UpdateToolBar(toolStripSearch);

            if (ViewForm == null || Parent == null)
                return;
            SetControls();
            // The title gets a suffix for result mode (" (выбор)") and pack-selection mode ("
            // (подбор)").
            if (ViewForm.ViewMode == ViewMode.Result)
                Text += " (выбор)";
            else if (ViewForm.ViewMode == ViewMode.ResultPack)
                Text += " (подбор)";
        }

        /// <summary>
        ///     Запись в таблице изменена
        /// </summary>
        private void GridView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // The view form's result follows focus even during data updates; SetControls and
            // OnChangeSelected are skipped while _isUpdating.
            _curObj = null;
            if (ViewForm != null)
                ViewForm.ResultItem = CurrentObject;

            if (_isUpdating)
                return;
            SetControls();
            var handler = OnChangeSelected;
            if (handler != null)
                handler(RunContext);
        }

        /// <summary>
        ///     Смена на экране выбранных записей
        /// </summary>
        private void GridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the selected list stale, so the next SelectedList read, here through
            // RunContext, rebuilds it.
            _isSelectionUpdate = true;
            _curObj = null;
            SetControls();
            var handler = OnChangeSelected;
            if (handler != null)
                handler(RunContext);
        }

        private void GridView_GroupRowCollapsed(object sender, RowEventArgs e)
        {
            _isDisableSelectionUpdate = false;
        }


        private void GridView_GroupRowExpanded(object sender, RowEventArgs e)
        {
            // Without grouping, the first row is focused and selected; with grouping, groups stay
            // expanded when sorting.
            if (bandedGridView.GroupCount == 0)
            {
                bandedGridView.MoveFirst();
                bandedGridView.SelectRow(bandedGridView.FocusedRowHandle);
            }
            else
                bandedGridView.OptionsBehavior.KeepGroupExpandedOnSorting = true;
            _isDisableSelectionUpdate = false;
        }

        /// <summary>
        ///     Нажата кнопка мыши в таблице
        /// </summary>
        private void GridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            var info = bandedGridView.CalcHitInfo(e.Location);
            // The flag is true only for a left click on a group row while the view is grouped.
            _isDisableSelectionUpdate = bandedGridView.GroupCount > 0 && info.InGroupRow &&
                                        info.HitTest == BandedGridHitTest.Row;
        }

        /// <summary>
        ///     Отожата кнока мыши в таблице
        /// </summary>
        private void GridView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            // A right-button release opens the item menu at the screen point; its Opening handler
            // builds the items.
            var p = xtraGridControl.PointToScreen(e.Location);
            ItemContextMenuStrip.Show(p.X, p.Y);
        }

        /// <summary>
        ///     Нажата клавиша
        /// </summary>
        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is handled only when the view is not editable. Ctrl+Enter opens the cell
            // editor. Plain Enter queues RunEnter with OkClick true, except in ResultPack mode.
            if (e.KeyCode != Keys.Return || bandedGridView.Editable)
                return;
            if (e.Control)
                bandedGridView.ShowEditor();
            else
                BeginInvoke(new Action(() => RunEnter(ViewForm == null || ViewForm.ViewMode != ViewMode.ResultPack)));
        }

        private void GridView_KeyUp(object sender, KeyEventArgs e)
        {
            var runable = RunContext;
            if (runable == null)
                return;

            // F7 toggles a filter on the focused cell value, and F3 moves focus to the search box.
            if (e.KeyData == Keys.F7)
            {
                FastFilter();
            }
            else if (e.KeyData == Keys.F3)
            {
                tbSearchText.Focus();
            }

            // Runs every method of the run context whose shortcut matches the key, as its menu entry runs it (a view
            // opens in a view form). It stops if a method disposed the context.
            foreach (Method m in runable.Methods)
                if (m.ShortCut == e.KeyData)
                {
                    Menus.Run(m, runable, runable);
                    if (runable.IsDisposed)
                        return;
                }
        }

        private void GridView_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            // Non-row menus lock the item context menu. Column-header menus also get the set-value
            // item when a row is selected or focused.
            _isLockMenu = e.MenuType != GridMenuType.Row;

            if ((bandedGridView.SelectedRowsCount == 0 && CurrentObject == null) ||
                e.MenuType != GridMenuType.Column)
                return;

            if (_menuItemSetValue == null)
            {
                _menuItemSetValue = new DXMenuItem("Установить значение поля")
                {
                    Image = Images.GetImage16(Images.GetImageIndex(Icons.chart))
                };
                _menuItemSetValue.Click += MenuItemSetValue_Click;
            }
            // The clicked column travels in the Tag to MenuItemSetValue_Click.
            _menuItemSetValue.Tag = e.HitInfo.Column;
            e.Menu.Items.Add(_menuItemSetValue);
        }

        private void GridControl_Load(object sender, EventArgs e)
        {
            // Reload only starts the load, so the first-row selection below acts on the grid as it
            // is when Load fires, before the continuation binds data.
            Reload();
            SetControls();
            bandedGridView.ActiveFilterString = String.Empty;
            if (bandedGridView.GroupCount == 0)
            {
                bandedGridView.MoveFirst();
                bandedGridView.SelectRow(bandedGridView.FocusedRowHandle);
            }
            else
                bandedGridView.OptionsBehavior.KeepGroupExpandedOnSorting = false;
        }

        /// <summary>
        ///     Обработка нажатия кнопки мыши на элементах управления
        /// </summary>
        private void GridControl_MouseClick(object sender, MouseEventArgs e)
        {
            // The select-all zone is the top-left header cell, found with fixed pixel heights: 34
            // plus 11 per grouped column for the group panel and 38 for the band row. Example:
            // group panel shown, 2 grouped columns and bands shown give 94. A click with X under
            // 20 and Y between 94 and 112 (column panel height 18) selects all rows.
            int outY;

            if (bandedGridView.OptionsView.ShowGroupPanel)
                outY = 34 + 11 * bandedGridView.GroupCount;
            else
                outY = 0;
            outY += bandedGridView.OptionsView.ShowBands ? 38 : 0;

            if (e.Y < (outY + bandedGridView.ColumnPanelRowHeight) && e.Y > outY &&
                e.X < 20)
                bandedGridView.SelectAll();
        }

        /// <summary>
        ///     Двойной клик по таблице
        /// </summary>
        private void GridControl_DoubleClick(object sender, EventArgs e)
        {
            // Group rows are ignored; the queued RunEnter(false) lets an OnMyDoubleClick
            // subscriber handle the click.
            if (bandedGridView.FocusedRowHandle < 0)
                return;
            BeginInvoke(new Action(() => RunEnter(false)));
        }

        /// <summary>
        ///     Нажатие клавиши в таблице
        /// </summary>
        private void GridControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (char)Keys.Escape)
                return;
            Escape();
        }

        /// <summary>
        ///     Смена на экране выбранного пакета
        /// </summary>
        private void GridControl_OnChangePack(object sender, string Pack)
        {
            // A pack change during a load is ignored; otherwise the toolbar settings are saved and
            // the list is reloaded for the new pack.
            if (IsLoading)
                return;
            SaveSettings();
            Reload();
        }

        #endregion

        #region Events of DataSet

        public void InitDataSetEvents(DataSet dataSet)
        {
            // Paired with DeinitDataSetEvents, which DisposeDataSet calls before disposing the
            // set.
            dataSet.AfterUpdate += DataSet_OnEndUpdate;
            dataSet.BeforeUpdate += DataSet_OnBeginUpdate;
            dataSet.OnAddNew += DataSet_OnAddNew;
        }

        /// <summary>
        ///     Отписка от обновлению источника(для презагрузки данных)
        /// </summary>
        public void DeinitDataSetEvents(DataSet dataSet)
        {
            dataSet.AfterUpdate -= DataSet_OnEndUpdate;
            dataSet.BeforeUpdate -= DataSet_OnBeginUpdate;
            dataSet.OnAddNew -= DataSet_OnAddNew;
        }

        /// <summary>
        /// Handles of expanded group rows saved in DataSet_OnBeginUpdate and re-expanded in
        /// DataSet_OnEndUpdate.
        /// </summary>
        private List<int> _listRowExpanded = new List<int>();
        /// <summary>
        /// Row to refocus after an update; Int32.MaxValue means no refocus.
        /// </summary>
        private int _focusedRowHandle;

        private void DataSet_OnEndUpdate()
        {
            // Runs only after a matching DataSet_OnBeginUpdate.
            if (!_isUpdating)
                return;

            _curObj = null;
            _isUpdating = false;

            xtraGridControl.EndUpdate();
            bandedGridView.RefreshData();

            // Group state is restored only when there are rows and the view is grouped.
            if (bandedGridView.RowCount <= 0 || bandedGridView.GroupedColumns.Count <= 0)
                return;

            bandedGridView.BeginUpdate();
            SetRowsExpanded(bandedGridView, _listRowExpanded);
            // Focus is restored only when at most one row is selected and the saved handle is
            // still valid.
            if (SelectedRowCount <= 1
                && _focusedRowHandle != Int32.MaxValue && _focusedRowHandle >= 0
                && bandedGridView.IsValidRowHandle(_focusedRowHandle))
            {
                SetRowState(bandedGridView, _focusedRowHandle);
            }
            bandedGridView.EndUpdate();
        }

        private void DataSet_OnBeginUpdate()
        {
            // A second BeforeUpdate before AfterUpdate is ignored.
            if (_isUpdating)
                return;

            _isUpdating = true;
            xtraGridControl.BeginUpdate();
            if (bandedGridView.RowCount > 0 && bandedGridView.GroupedColumns.Count > 0)
            {
                _listRowExpanded = new List<int>();
                // Group rows have handles -1, -2 and so on. The loop walks down until the first
                // invalid handle and records the expanded ones. Example: groups -1, -2, -3 with -2
                // expanded give the list [-2].
                for (var i = -1; i > Int32.MinValue; i--)
                {
                    if (!bandedGridView.IsValidRowHandle(i)) break;
                    if (bandedGridView.GetRowExpanded(i)) _listRowExpanded.Add(i);
                }
                _focusedRowHandle = bandedGridView.FocusedRowHandle;

                #region Корректируем _focusedRowHandle, так как могут удалиться группы
                // The saved focus is adjusted for rows an update may remove. A data row that is
                // the last child of a group with more than one child moves up one. Example:
                // children 4, 5, 6 with focus on 6 gives 5.
                int parentHandle = bandedGridView.GetParentRowHandle(_focusedRowHandle);
                int childCount = 0;
                if (_focusedRowHandle >= 0)
                {
                    childCount = bandedGridView.GetChildRowCount(parentHandle);
                    int highGroupRow = bandedGridView.GetChildRowHandle(parentHandle, childCount - 1);
                    if (childCount > 1 && _focusedRowHandle == highGroupRow) _focusedRowHandle--;
                    if (_focusedRowHandle < 0) _focusedRowHandle = 0;
                    // удаляем нижнюю запись в группе.
                }

                // When the focused row is its group's only child, focus moves to the group. That
                // group, its nested groups and its single-child ancestors are dropped from the
                // expanded list. Expanded handles below it shift by the number dropped. Example:
                // focus group -3 with no nested groups, parent -2 with one child and grandparent
                // -1 with two. This drops -3 and -2 (offset 2), so -5 becomes -3.
                if ((childCount == 1 || _focusedRowHandle < 0))
                {
                    // CollapsedGroupCount обнулится после удаления группы.
                    if (_focusedRowHandle >= 0) _focusedRowHandle = bandedGridView.GetParentRowHandle(_focusedRowHandle);

                    List<int> lower = new List<int>();
                    GetChildGroups(bandedGridView, _focusedRowHandle, lower);
                    var collapseOffset = lower.Count;
                    foreach (var row in lower) _listRowExpanded.Remove(row);

                    var h = _focusedRowHandle;
                    while (bandedGridView.IsValidRowHandle(h))
                    {
                        h = bandedGridView.GetParentRowHandle(h);
                        if (!bandedGridView.IsValidRowHandle(h) ||
                            bandedGridView.GetChildRowCount(h) > 1) break;
                        _listRowExpanded.Remove(h);
                        collapseOffset++;
                    }
                    for (var i = _listRowExpanded.Count - 1; i >= 0; i--)// раскрытую запись у нас теперь здесь
                        if (_listRowExpanded[i] < _focusedRowHandle) _listRowExpanded[i] += collapseOffset;

                    _focusedRowHandle = Int32.MaxValue;// при удалении - десь будет запись выше
                }
                #endregion
            }
        }

        #endregion

        #region GetChildGroups, RestoreGroupsState, SetRowExpanded, SetRowState

        private static void GetChildGroups(GridView view, int rowHandle, List<int> lstGroupRowHandle)
        {
            // Adds the group handle once and recurses into child group rows; data rows and a
            // non-group start handle add nothing.
            if (!view.IsGroupRow(rowHandle)) return;

            if (!lstGroupRowHandle.Contains(rowHandle))
                lstGroupRowHandle.Add(rowHandle);

            int count = view.GetChildRowCount(rowHandle);
            for (int i = 0; i < count; i++)
            {
                int groupHandle = view.GetChildRowHandle(rowHandle, i);
                if (view.IsGroupRow(groupHandle))
                    GetChildGroups(view, groupHandle, lstGroupRowHandle);
            }
        }

        private void RestoreGroupsState(GridView view)
        {
            // The Tag is a space-separated string: the first token is the row to focus, the rest
            // are expanded group handles. Unparsable tokens are skipped. Example: "5 -1 -3"
            // expands -1 and -3, then focuses 5.
            if (view == null || view.Tag == null) return;
            var keys = view.Tag.ToString().Split(' ');
            int valueInt;

            var rowExpanded = new List<int>();
            for (var i = 1; i < keys.Length; i++)
                if (int.TryParse(keys[i], out valueInt)) rowExpanded.Add(valueInt);
            if (rowExpanded.Count > 0) SetRowsExpanded(view, rowExpanded);

            if (int.TryParse(keys[0], out valueInt)) SetRowState(view, valueInt);
        }

        private void SetRowsExpanded(GridView view, List<int> lstRowExpanded)
        {
            // Selection is cleared and every group collapsed, then each listed handle that is
            // still valid is expanded without its children.
            view.ClearSelection();

            view.CollapseAllGroups();
            foreach (var row in lstRowExpanded)
                if (view.IsValidRowHandle(row)) view.ExpandGroupRow(row, false);
        }

        private void SetRowState(GridView view, int row)
        {
            // An invalid handle is ignored; otherwise the row is focused, selected and scrolled
            // into view.
            if (!view.IsValidRowHandle(row)) return;

            view.FocusedRowHandle = row;
            view.SelectRow(row);
            view.MakeRowVisible(row);
        }
        #endregion

        #region Methods of toolStripSearch

        private void GridToolBar_CheckClick()
        {
            SetControls();
        }

        #endregion

        #region Events of menu

        private void MenuItemSetValue_Click(object sender, EventArgs e)
        {
            var item = sender as DXMenuItem;
            if (item == null || (bandedGridView.SelectedRowsCount == 0 && CurrentObject == null))
                return;

            var column = item.Tag as GridColumn;
            if (column == null)
                return;

            var field = column.Tag as Field;
            if (field == null)
                return;

            // A null from the input box means the user cancelled.
            var value = Dialog.InputBox("Введите значение");
            if (value == null)
                return;

            // With rows selected, each key of the selected list is loaded as XML. An XQuery update
            // inserts an attribute named after the field into each OBJECT, with quotes doubled
            // (O'Neil becomes 'O''Neil'), and the result is saved. Cancelling the progress stops
            // the remaining keys, while keys already saved stay saved. A query error raises an
            // exception that stops the loop.
            if (bandedGridView.SelectedRowsCount > 0)
            {
                var title = "Замена значений поля '" + field.Label + "' на '" + value + "'";
                var list = SelectedList;
                var operation = @"for $a in OBJECTS/OBJECT
return
(
    insert nodes
    (
        attribute " +
                            field.Name + " {'" + value.Replace("'", "''") + @"'}
    )
    into $a
)";
                var query = XQueryCompiled.Create(operation, XQueryCompiled.XQType.UPDATE);

                using (var p = new Progress(list.Keys.Length, title))
                {
                    foreach (var key in list.Keys)
                    {
                        if (!p.Step(key))
                            return;
                        var objects = list.getList(key);

                        using (var objs = new xmlDocument(objects.LoadObjectsXml()))
                        {
                            if (objs.Root == null)
                                continue;

                            objs.Root.SetAttribute("pack", objects.Pack);
                            objs.XQuery(query);
                            var error = objs.Error;
                            if (!string.IsNullOrEmpty(error))
                                throw new Exception(error);
                            objects.SaveObjects(objs);
                        }
                    }
                }
            }
            else
            {
                // With no selection, the attribute is set on the current object and it is saved
                // directly.
                if (CurrentObject == null)
                    return;
                CurrentObject.Root.SetAttribute(field.Name, value);
                CurrentObject.Save(true);
            }
        }

        #endregion

        #region Methods of pnlFilter

        private void btnCloseFilter_Click(object sender, EventArgs e)
        {
            // Clears the history and the search, then reloads; the reload's continuation calls
            // SetControls.
            _filterList.Clear();

            _findStringFilter = string.Empty;

            _findStringLabel = String.Empty;
            Reload();
        }

        private void btnBackFilter_Click(object sender, EventArgs e)
        {
            if (_filterList.Count == 0)
                return;

            // Popping the initial empty label makes Find clear the search, because empty text goes
            // to btnCloseFilter_Click.
            var label = _filterList.Pop();
            tbSearchText.Text = label;
            Find(label, true);
        }

        private void lbCancelFilter_Click(object sender, EventArgs e)
        {
            // The cancel link acts like the close button.
            btnCloseFilter_Click(btnCloseFilter, EventArgs.Empty);
        }

        #endregion

        #region Methods of tbSearch

        /// <summary>
        /// Shared converter for the "clr" colour strings drawn in the row indicator.
        /// </summary>
        private static readonly ColorConverter ColorConverter = new ColorConverter();


        private void tbSearchText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in the search box runs the search through the button. Escape (27) calls
            // ResetText on the search tool strip. Both keys are marked handled.
            if (e.KeyChar == '\r')
            {
                toolStripSearch.Focus();
                tbSearch.PerformClick();
                e.Handled = true;
                return;
            }

            if (e.KeyChar == 27)
            {
                toolStripSearch.ResetText();
                e.Handled = true;
            }
        }


        private void tbSearch_Click(object sender, EventArgs e)
        {
            // A search from the box pushes the current label into the history.
            Find(tbSearchText.Text, false);
            tbSearchText.Focus();
        }

        #endregion

        #region Methods of defaulMenuStrip

        private void ItemContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (e == null)
                return;

            // Menus opened over non-row areas are cancelled, as flagged by
            // GridView_PopupMenuShowing.
            if (_isLockMenu)
            {
                e.Cancel = true;
                return;
            }

            // Items are disposed and rebuilt from RunContext and ViewContext on each opening; an
            // empty menu is cancelled.
            Services.Visual.ClearAndChildsDispose(ItemContextMenuStrip.Items);
            if (ViewContext != null) 
                Menus.CreateMenuItems(ItemContextMenuStrip.Items, RunContext, ViewContext);
            e.Cancel = ItemContextMenuStrip.Items.Count == 0;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        ///     Очистка памяти
        /// </summary>
        /// <param name="disposing">Очищать управляемые ресурсы или нет</param>
        protected override void Dispose(bool disposing)
        {
            // Owned objects are released and fields nulled inside a try whose exceptions are
            // swallowed, so base.Dispose still runs. ClearBeforeBase runs before the base call and
            // ClearAfterBase after it, both only when disposing.
            if (IsDisposed)
                return;
            if (disposing)
            {
                try
                {
                    if (_menuItemSetValue != null)
                        _menuItemSetValue.Dispose();

                    if (_columnFilter != null)
                        _columnFilter.Dispose();

                    if (_checkedListBox != null)
                        _checkedListBox.Dispose();

                    if (_filterList != null)
                        _filterList.Clear();

                    if (_colorsBlackList != null)
                        _colorsBlackList.Clear();

                    if (_selectedList != null)
                    {
                        _selectedList.Clear();
                        _selectedList.Dispose();
                    }

                    if (_listRowExpanded != null)
                        _listRowExpanded.Clear();

                    if (_cancellationTokenSource != null)
                    {
                        // The token is cancelled before disposal, so a running load's continuation
                        // is not scheduled.
                        _cancellationTokenSource.Cancel();
                        _cancellationTokenSource.Dispose();
                        _cancellationTokenSource = null;
                    }

                    _listRowExpanded = null;
                    _findStringLabel = null;
                    _findStringFilter = null;
                    _selectedList = null;
                    _curObj = null;
                    _linkedItem = null;
                    _colorsBlackList = null;
                    _checkedListBox = null;
                    _columnFilter = null;
                    _menuItemSetValue = null;
                    OnMyDoubleClick = null;
                    OnChangeSelected = null;
                    if (Class != null)
                        Class.Changed -= Class_Changed;
                    Services.Visual.ClearBeforeBase(this);

                    // The data set is unbound, unsubscribed and disposed after the control's own
                    // cleanup.
                    DisposeDataSet();

                    DataSet = null;

                    if (gridToolBar != null)
                    {
                        gridToolBar.ClearAndDispose();
                        gridToolBar.Dispose();
                        gridToolBar = null;
                    }


                    if (toolStripSearch != null)
                        Services.Visual.ClearAndDispose(toolStripSearch);

                    if (ItemContextMenuStrip != null)
                    {
                        ItemContextMenuStrip.Opening -= ItemContextMenuStrip_Opening;
                        Services.Visual.ClearAndDispose(ItemContextMenuStrip);
                    }
                }
                catch 
                {
                    
                }

            }
            base.Dispose(disposing);
            if (!disposing) return;
            Services.Visual.ClearAfterBase(this);
            if (components != null)
                components.Dispose();
        }

        #endregion

        #region Component Designer generated code

        private IContainer components;
        private ContextMenuStrip standartMenuStrip;
        private DevExpress.XtraGrid.GridControl xtraGridControl;
        private ToolStrip toolStripSearch;
        private BandedGridView bandedGridView;
        private PanelControl pnlFilter;
        private LabelControl FilterLabel;
        private SimpleButton btnBackFilter;
        private SimpleButton btnCloseFilter;
        private Label lbCancelFilter;
        /// <summary>
        /// Public item menu, shown on right-button release and refilled in
        /// ItemContextMenuStrip_Opening.
        /// </summary>
        public ContextMenuStrip ItemContextMenuStrip;
        private GridToolBar gridToolBar;
        private GridBand mainBand;
        private ToolStripTextBox tbSearchText;
        private ToolStripButton tbSearch;

        /// <summary>
        /// Creates the child controls and wires the grid, view, toolbar, search and filter-panel
        /// events to the handlers above; called only from the parameterless constructor outside
        /// design mode.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(GridControl));
            standartMenuStrip = new ContextMenuStrip(components);
            xtraGridControl = new DevExpress.XtraGrid.GridControl();
            bandedGridView = new BandedGridView();
            mainBand = new GridBand();
            toolStripSearch = new ToolStrip();
            tbSearchText = new ToolStripTextBox();
            tbSearch = new ToolStripButton();
            pnlFilter = new PanelControl();
            FilterLabel = new LabelControl();
            btnBackFilter = new SimpleButton();
            lbCancelFilter = new Label();
            btnCloseFilter = new SimpleButton();
            ItemContextMenuStrip = new ContextMenuStrip(components);
            gridToolBar = new GridToolBar();
            ((ISupportInitialize)xtraGridControl).BeginInit();
            ((ISupportInitialize)bandedGridView).BeginInit();
            toolStripSearch.SuspendLayout();
            ((ISupportInitialize)pnlFilter).BeginInit();
            pnlFilter.SuspendLayout();
            SuspendLayout();
            // 
            // packControl1
            // 
            packControl1.Appearance.BackColor = Color.Transparent;
            packControl1.Appearance.Options.UseBackColor = true;
            packControl1.Location = new Point(0, 0);
            packControl1.LookAndFeel.SkinName = "Caramel";
            packControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            packControl1.Size = new Size(576, 0);
            // 
            // standartMenuStrip
            // 
            standartMenuStrip.Name = "standartMenuStrip";
            standartMenuStrip.Size = new Size(61, 4);
            // 
            // xtraGridControl
            // 
            xtraGridControl.AllowDrop = true;
            xtraGridControl.ContextMenuStrip = standartMenuStrip;
            xtraGridControl.Dock = DockStyle.Fill;
            xtraGridControl.Location = new Point(0, 0);
            xtraGridControl.LookAndFeel.SkinName = "Caramel";
            xtraGridControl.LookAndFeel.UseDefaultLookAndFeel = false;
            xtraGridControl.MainView = bandedGridView;
            xtraGridControl.MinimumSize = new Size(100, 0);
            xtraGridControl.Name = "xtraGridControl";
            xtraGridControl.Size = new Size(576, 309);
            xtraGridControl.TabIndex = 18;
            xtraGridControl.ViewCollection.AddRange(new BaseView[] { bandedGridView });
            xtraGridControl.DoubleClick += GridControl_DoubleClick;
            xtraGridControl.KeyPress += GridControl_KeyPress;
            xtraGridControl.MouseClick += GridControl_MouseClick;
            // 
            // bandedGridView
            // 
            bandedGridView.Appearance.GroupRow.Font = new Font("Tahoma", 10F);
            bandedGridView.Appearance.GroupRow.Options.UseFont = true;
            bandedGridView.BandPanelRowHeight = 1;
            bandedGridView.Bands.AddRange(new GridBand[] { mainBand });
            bandedGridView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            bandedGridView.ColumnPanelRowHeight = 18;
            bandedGridView.FooterPanelHeight = 20;
            bandedGridView.GridControl = xtraGridControl;
            bandedGridView.GroupFormat = "{1} {2}";
            bandedGridView.GroupPanelText = "Перетащите сюда колонки для группировки";
            bandedGridView.GroupSummary.AddRange(new GridSummaryItem[]
            {
                new GridGroupSummaryItem(SummaryItemType.Count, "", (GridColumn)null, " ({0})")
            });
            bandedGridView.Name = "bandedGridView";
            bandedGridView.OptionsBehavior.AllowIncrementalSearch = true;
            bandedGridView.OptionsCustomization.AllowChangeBandParent = true;
            bandedGridView.OptionsCustomization.AllowChangeColumnParent = true;
            bandedGridView.OptionsCustomization.AllowRowSizing = true;
            bandedGridView.OptionsFilter.MRUFilterListPopupCount = 30;
            bandedGridView.OptionsFilter.ShowAllTableValuesInCheckedFilterPopup = false;
            bandedGridView.OptionsHint.ShowCellHints = false;
            bandedGridView.OptionsNavigation.EnterMoveNextColumn = true;
            bandedGridView.OptionsPrint.ExpandAllGroups = false;
            bandedGridView.OptionsPrint.PrintDetails = true;
            bandedGridView.OptionsPrint.PrintFilterInfo = true;
            bandedGridView.OptionsPrint.PrintSelectedRowsOnly = true;
            bandedGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            bandedGridView.OptionsSelection.MultiSelect = true;
            bandedGridView.OptionsView.AnimationType = GridAnimationType.NeverAnimate;
            bandedGridView.OptionsView.BestFitMaxRowCount = 130;
            bandedGridView.OptionsView.ColumnAutoWidth = false;
            bandedGridView.OptionsView.HeaderFilterButtonShowMode = DevExpress.XtraEditors.Controls.FilterButtonShowMode.Button;
            bandedGridView.OptionsView.ShowFooter = true;
            bandedGridView.OptionsView.ShowGroupPanel = false;
            bandedGridView.PreviewFieldName = "preview";
            bandedGridView.DragObjectDrop += GridView_DragObjectDrop;
            bandedGridView.CustomDrawRowIndicator += GridView_CustomDrawRowIndicator;
            bandedGridView.CustomDrawCell += GridView_CustomDrawCell;
            bandedGridView.CustomDrawFooterCell += GridView_CustomDrawFooterCell;
            bandedGridView.PopupMenuShowing += GridView_PopupMenuShowing;
            bandedGridView.GroupRowExpanded += GridView_GroupRowExpanded;
            bandedGridView.GroupRowCollapsed += GridView_GroupRowCollapsed;
            bandedGridView.SelectionChanged += GridView_SelectionChanged;
            bandedGridView.FocusedRowChanged += GridView_FocusedRowChanged;
            bandedGridView.ColumnFilterChanged += GridView_ColumnFilterChanged;
            bandedGridView.ShowFilterPopupCheckedListBox += GridView_ShowFilterPopupCheckedListBox;
            bandedGridView.CustomDrawFilterPanel += GridView_CustomDrawFilterPanel;
            bandedGridView.KeyDown += GridView_KeyDown;
            bandedGridView.KeyUp += GridView_KeyUp;
            bandedGridView.MouseDown += GridView_MouseDown;
            bandedGridView.MouseUp += GridView_MouseUp;
            bandedGridView.DragObjectOver += GridView_DragObjectOver;
            // 
            // mainBand
            // 
            mainBand.AppearanceHeader.Options.UseTextOptions = true;
            mainBand.AppearanceHeader.TextOptions.WordWrap = WordWrap.NoWrap;
            mainBand.Caption = "Данные";
            mainBand.Name = "mainBand";
            mainBand.OptionsBand.AllowPress = false;
            mainBand.OptionsBand.ShowInCustomizationForm = false;
            mainBand.VisibleIndex = 0;
            // 
            // toolStripSearch
            // 
            toolStripSearch.BackColor = Color.Transparent;
            toolStripSearch.GripStyle = ToolStripGripStyle.Hidden;
            toolStripSearch.Items.AddRange(new ToolStripItem[] { tbSearchText, tbSearch });
            toolStripSearch.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolStripSearch.Location = new Point(0, 0);
            toolStripSearch.Name = "toolStripSearch";
            toolStripSearch.RenderMode = ToolStripRenderMode.System;
            toolStripSearch.Size = new Size(576, 25);
            toolStripSearch.TabIndex = 21;
            toolStripSearch.Text = "toolStrip1";
            toolStripSearch.Visible = false;
            // 
            // tbSearchText
            // 
            tbSearchText.BorderStyle = BorderStyle.FixedSingle;
            tbSearchText.Font = new Font("Segoe UI", 10F);
            tbSearchText.Name = "tbSearchText";
            tbSearchText.Size = new Size(200, 25);
            tbSearchText.TextBox.MinimumSize = tbSearchText.Size; // Mono sizes a tool strip text box to its text
            tbSearchText.ToolTipText = "Введите критерий поиска";
            tbSearchText.KeyPress += tbSearchText_KeyPress;
            // 
            // tbSearch
            // 
            tbSearch.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbSearch.Image = cyroVel.Properties.Resources.lense_32_0;
            tbSearch.ImageTransparentColor = Color.Magenta;
            tbSearch.Name = "tbSearch";
            tbSearch.Size = new Size(23, 22);
            tbSearch.Text = "Найти";
            tbSearch.ToolTipText = "Поиск по содержимому объектов";
            tbSearch.Click += tbSearch_Click;
            // 
            // pnlFilter
            // 
            pnlFilter.Controls.Add(FilterLabel);
            pnlFilter.Controls.Add(btnBackFilter);
            pnlFilter.Controls.Add(lbCancelFilter);
            pnlFilter.Controls.Add(btnCloseFilter);
            pnlFilter.Dock = DockStyle.Bottom;
            pnlFilter.Location = new Point(0, 309);
            pnlFilter.LookAndFeel.SkinName = "Caramel";
            pnlFilter.LookAndFeel.UseDefaultLookAndFeel = false;
            pnlFilter.Name = "pnlFilter";
            pnlFilter.Size = new Size(576, 21);
            pnlFilter.TabIndex = 37;
            pnlFilter.Visible = false;
            // 
            // FilterLabel
            // 
            FilterLabel.AllowHtmlString = true;
            FilterLabel.Appearance.BackColor = Color.FromArgb(235, 236, 239);
            FilterLabel.Appearance.Font = new Font("Tahoma", 9F);
            FilterLabel.Appearance.ForeColor = Color.Black;
            FilterLabel.Appearance.Options.UseBackColor = true;
            FilterLabel.Appearance.Options.UseFont = true;
            FilterLabel.Appearance.Options.UseForeColor = true;
            FilterLabel.AutoSizeMode = LabelAutoSizeMode.None;
            FilterLabel.Dock = DockStyle.Fill;
            FilterLabel.Location = new Point(20, 2);
            FilterLabel.Name = "FilterLabel";
            FilterLabel.Padding = new Padding(4, 1, 1, 1);
            FilterLabel.Size = new Size(460, 17);
            FilterLabel.TabIndex = 37;
            FilterLabel.Text = "Фильтр";
            // 
            // btnBackFilter
            // 
            btnBackFilter.AllowFocus = false;
            btnBackFilter.Cursor = Cursors.Hand;
            btnBackFilter.Dock = DockStyle.Left;
            btnBackFilter.ImageOptions.Image = (Image)resources.GetObject("btnBackFilter.ImageOptions.Image");
            btnBackFilter.ImageOptions.Location = ImageLocation.MiddleCenter;
            btnBackFilter.Location = new Point(2, 2);
            btnBackFilter.LookAndFeel.SkinName = "Caramel";
            btnBackFilter.LookAndFeel.UseDefaultLookAndFeel = false;
            btnBackFilter.Name = "btnBackFilter";
            btnBackFilter.Size = new Size(18, 17);
            btnBackFilter.TabIndex = 38;
            btnBackFilter.Click += btnBackFilter_Click;
            // 
            // lbCancelFilter
            // 
            lbCancelFilter.AutoSize = true;
            lbCancelFilter.BackColor = Color.FromArgb(235, 236, 239);
            lbCancelFilter.Cursor = Cursors.Hand;
            lbCancelFilter.Dock = DockStyle.Right;
            lbCancelFilter.Font = new Font("Tahoma", 8.25F);
            lbCancelFilter.ForeColor = Color.Black;
            lbCancelFilter.Location = new Point(480, 2);
            lbCancelFilter.Name = "lbCancelFilter";
            lbCancelFilter.Padding = new Padding(2);
            lbCancelFilter.Size = new Size(76, 17);
            lbCancelFilter.TabIndex = 40;
            lbCancelFilter.Text = "Отмена (Esc)";
            lbCancelFilter.Click += lbCancelFilter_Click;
            // 
            // btnCloseFilter
            // 
            btnCloseFilter.AllowFocus = false;
            btnCloseFilter.Cursor = Cursors.Hand;
            btnCloseFilter.Dock = DockStyle.Right;
            btnCloseFilter.ImageOptions.Image = (Image)resources.GetObject("btnCloseFilter.ImageOptions.Image");
            btnCloseFilter.ImageOptions.Location = ImageLocation.MiddleCenter;
            btnCloseFilter.Location = new Point(556, 2);
            btnCloseFilter.LookAndFeel.SkinName = "Caramel";
            btnCloseFilter.LookAndFeel.UseDefaultLookAndFeel = false;
            btnCloseFilter.Name = "btnCloseFilter";
            btnCloseFilter.Size = new Size(18, 17);
            btnCloseFilter.TabIndex = 39;
            btnCloseFilter.Click += btnCloseFilter_Click;
            // 
            // ItemContextMenuStrip
            // 
            ItemContextMenuStrip.Name = "DefaultMenuStrip";
            ItemContextMenuStrip.Size = new Size(61, 4);
            ItemContextMenuStrip.Opening += ItemContextMenuStrip_Opening;
            // 
            // gridToolBar
            // 
            gridToolBar.Appearance.BackColor = Color.Transparent;
            gridToolBar.Appearance.Options.UseBackColor = true;
            gridToolBar.CurrentView = null;
            gridToolBar.DetailMode = DetailMode.None;
            gridToolBar.DetailsHeight = 0;
            gridToolBar.DetailsWidth = 0;
            gridToolBar.Dock = DockStyle.Bottom;
            gridToolBar.GridControl = null;
            gridToolBar.Location = new Point(0, 300);
            gridToolBar.LookAndFeel.SkinName = "Caramel";
            gridToolBar.LookAndFeel.UseDefaultLookAndFeel = false;
            gridToolBar.Margin = new Padding(3, 5, 3, 5);
            gridToolBar.Name = "gridToolBar";
            gridToolBar.Root = null;
            gridToolBar.Service_Visible = false;
            gridToolBar.SettingsName = null;
            gridToolBar.Size = new Size(576, 30);
            gridToolBar.TabIndex = 39;
            gridToolBar.TabStop = false;
            gridToolBar.ToolBarContext = null;
            gridToolBar.ViewContext = null;
            gridToolBar.Visible = false;
            gridToolBar.OnCheckClick += GridToolBar_CheckClick;
            // 
            // GridControl
            // 
            Appearance.BackColor = Color.White;
            Appearance.Options.UseBackColor = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(xtraGridControl);
            Controls.Add(toolStripSearch);
            Controls.Add(pnlFilter);
            Controls.Add(gridToolBar);
            LookAndFeel.SkinName = "Caramel";
            LookAndFeel.UseDefaultLookAndFeel = false;
            Margin = new Padding(3, 6, 3, 6);
            Name = "GridControl";
            Size = new Size(576, 330);
            OnChangePack += GridControl_OnChangePack;
            OnActivateControl += GridControl_OnActivateControl;
            Load += GridControl_Load;
            KeyPress += GridControl_KeyPress;
            Controls.SetChildIndex(gridToolBar, 0);
            Controls.SetChildIndex(packControl1, 0);
            Controls.SetChildIndex(pnlFilter, 0);
            Controls.SetChildIndex(toolStripSearch, 0);
            Controls.SetChildIndex(xtraGridControl, 0);
            ((ISupportInitialize)xtraGridControl).EndInit();
            ((ISupportInitialize)bandedGridView).EndInit();
            toolStripSearch.ResumeLayout(false);
            toolStripSearch.PerformLayout();
            ((ISupportInitialize)pnlFilter).EndInit();
            pnlFilter.ResumeLayout(false);
            pnlFilter.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
