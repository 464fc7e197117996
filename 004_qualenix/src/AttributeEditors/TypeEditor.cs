// <summary>Редактор типа значений.</summary>
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using qualenix.Visual;
namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор типа значений.
	/// </summary>
	public class TypeEditor : UITypeEditor {
		/// <summary>
		/// These fields are shared with OnTreeItemDoubleClick, which runs while the drop-down is
		/// open.
		/// </summary>
		private IWindowsFormsEditorService edSvc;

		private string result = string.Empty;
		private qualenix.controls.FindInBaseControl tree;
		private Item viewContext;

		public override bool IsDropDownResizable {
			get {
				return true;
			}
		}

		/// <summary>
		/// Редактирование значения.
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <param name="provider">Провайдер.</param>
		/// <param name="value">Значение.</param>
		/// <returns>Измененное значение.</returns>
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value ) {
			this.edSvc = (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) );
			if( edSvc != null ) {
				if( value != null ) {
					// result starts from the value's text, or null for a null value, and is
					// returned as-is if the user closes without picking.
					this.result = value.ToString();
				} else {
					this.result = null;
				}

				// The edited instance is used as an Item; its Base is the source of the tree,
				// which lists BaseClass items.
				this.viewContext = context.Instance as Item;
				using( this.tree = new qualenix.controls.FindInBaseControl( this.viewContext.Base, ItemType.BaseClass ) ) {
					this.tree.CheckMode = false;
					this.tree.FindMode = qualenix.controls.FindMode.Supports;
					this.tree.OnItemDoubleClick += new ItemEvent( this.OnTreeItemDoubleClick );
					this.tree.Dock = DockStyle.Fill;
					// This call blocks until the handler closes the drop-down. The using block
					// then disposes the tree as result is returned.
					this.edSvc.DropDownControl( this.tree );
					return this.result;
				}
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ) {
			return UITypeEditorEditStyle.DropDown;
		}

		private void OnTreeItemDoubleClick( Item sender ) {
			try {
				Class cls = this.tree.FocusedValue as Class;
				if( cls != null ) {
					// The chosen class is stored as an id relative to the tree's Class, through
					// GetRelativeId.
					this.result = this.tree.Class.GetRelativeId( cls );
				}
				// The drop-down closes even when the focused value is not a Class, so
				// double-clicking any item ends it; in that case result is not changed.
				this.edSvc.CloseDropDown();
			} catch {
			}
		}
	}
}
