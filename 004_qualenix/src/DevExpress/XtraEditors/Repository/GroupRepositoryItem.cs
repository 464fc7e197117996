/*
 * A button-edit repository item with a single glyph button. Clicking the button finds the object
 * behind the focused row and runs it. The static constructor registers the editor under
 * EditorTypeName the first time the type is used. On a click, GetRowElement returns the xmlElement
 * bound to the focused row of the host tree list, layout view or grid view. The handler then
 * gathers the "bid" and "cid" attributes from that element and its ancestors and resolves the
 * domain and class through the assigned Class's Base. It caches the result in classMap by the
 * element's hash code, so later clicks on the same row skip the lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Accessibility;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraTreeList;
using qualenix;

namespace DevExpress.XtraEditors.Repository
{
    public class GroupRepositoryItem : RepositoryItemButtonEdit
    {
        #region Base
        
        /// <summary>
        /// Редактор
        /// </summary>
        private const string EDITOR_NAME = "GroupEdit";

        /// <summary>
        /// Класс
        /// </summary>
        private qualenix.Class _cls;

        /// <summary>
        /// Переопределение типа редактора
        /// </summary>
        public override string EditorTypeName
        {
            get { return EDITOR_NAME; }
        }

        public qualenix.Class Class
		{
			get { return this._cls; }
			set
			{
				// An incoming class with the same FullId as the current one is ignored, so the
				// instance already held is kept.
				if(this._cls != null && this._cls.FullId == value.FullId) return;
				this._cls = value;
			}
		}
												
        /// <summary>
        /// Runs once, before the first use of the type, so the editor name is registered before any
        /// item is created.
        /// </summary>
        static GroupRepositoryItem() {
            Register();
        }

        /// <summary>
        /// Карта соответствия объектов строкам таблицы
        /// </summary>
        private readonly Dictionary<int, qualenix.Item> classMap = new Dictionary<int, qualenix.Item>();

        public GroupRepositoryItem()
        {
            // Clearing first makes the glyph button added below the only button on the item.
            Buttons.Clear();

            this.Buttons.Add(new EditorButton(ButtonPredefines.Glyph)
            {
                Image = qualenix.Images.GetImage16(qualenix.Images.GetImageIndex(qualenix.Icons.link)),
                IsDefaultButton = false,
                ToolTip = "Открыть ссылку",
                Width = 10
            });
            // Any button on this item raises the handler; since there is only one, every button
            // click leads to a lookup.
            this.ButtonClick += this.GroupRepositoryItem_Click;
        }		

        #endregion

		#region Static

		/// <summary>
		/// Регистрация редактора
		/// </summary>
        public static void Register() {
            Type editorType = typeof(ButtonEdit),
				repositoryItemType = typeof(GroupRepositoryItem),
				viewInfoType = typeof(ButtonEditViewInfo),
				accessibleType = typeof(ButtonEditAccessible);
            ButtonEditPainter painter = new ButtonEditPainter();

            // Registration binds the name to a plain ButtonEdit that uses this item for its
            // properties, with the standard button-edit view info, painter and accessibility type.
            EditorClassInfo info = new EditorClassInfo(EDITOR_NAME, editorType, repositoryItemType, viewInfoType, painter, true, null, accessibleType);
            EditorRegistrationInfo.Default.Editors.Add(info);
        }
	    #endregion Static

        #region Methods

        /// <summary>
        /// Запросить строку
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        protected xmlElement GetRowElement(object sender) {
            // Any exception while reading the focused row ends in the same null result as "no row
            // found".
            try {
                var edit = sender as BaseEdit;
                if (edit == null) {
                    var item = sender as RepositoryItem;
                    // The event can come from the repository item instead of an editor; OwnerEdit
                    // then gives the in-place editor it is attached to.
                    if (item != null) edit = item.OwnerEdit;
                }
                if (edit == null) return null;
                // An in-place editor's Parent is the hosting control, which decides how the
                // focused record is read.
                if (edit.Parent is TreeList) {
                    var treeList = edit.Parent as TreeList;
                    return (xmlElement)treeList.GetDataRecordByNode(treeList.FocusedNode);
                }
                
                var grid = edit.Parent as GridControl;
                if (grid != null) {
                    // FocusedView is used so that the row comes from whichever view currently
                    // holds focus, including a detail view.
                    var view = grid.FocusedView;
                    if (view == null) return null;

                    var lview = view as LayoutView;
                    if (lview != null) return lview.GetRow(lview.FocusedRowHandle) as xmlElement;
                    var gview = view as GridView;
                    if (gview != null) return gview.GetRow(gview.FocusedRowHandle) as xmlElement;
                }
            } catch { }
            return null;
        }
        #endregion

        #region Events
        private void GroupRepositoryItem_Click(object sender, ButtonPressedEventArgs e) {
            if (this.Class == null) return;
            var node = this.GetRowElement(sender);
            if (node == null) return;
            qualenix.Item item;
            // The cache key is the element's hash code, so two clicks on the same row element
            // reuse one lookup.
            int hashCode = node.GetHashCode();
            if (!this.classMap.TryGetValue(hashCode, out item)) {
                string domainId = null;
                string classId = null;
                // Walks from the row up through its parents, keeping the first non-empty value of
                // each attribute. For example, "cid" on the row and "bid" on its parent are both
                // collected.
                for (; node != null; node = node.ParentNode as xmlElement) {
                    if (String.IsNullOrEmpty(domainId)) domainId = node.GetAttribute("bid");
                    if (String.IsNullOrEmpty(classId)) classId = node.GetAttribute("cid");
                }

                var domain = !String.IsNullOrEmpty(domainId) ? this.Class.Base.FindDomain(domainId, true) : null;
                // When there is no "bid", or FindDomain finds nothing, the class is looked up in
                // Class.Base itself.
                if (domain == null) domain = this.Class.Base;
                item = domain.GetClass(classId);
                // The result is cached even when GetClass returns null, so later clicks on that
                // row do nothing without searching again.
                this.classMap.Add(hashCode, item);
            }
            if (item != null) item.Run();
        }
        #endregion Events
    }
}
