// <summary>Редактор иконки.</summary>
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using qualenix.Visual;
namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор иконки.
	/// </summary>
	public class IconEditor : UITypeEditor {
		public override bool IsDropDownResizable {
			get {
				return true;
			}
		}

		/// <summary>
		/// Редактирование значения.
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <param name="provider">Провайдер.</param>
		/// <param name="value">Значение.</param>
		/// <returns>Измененное значение.</returns>
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value ) {
			// The returned property value is always the incoming one. A chosen picture is applied
			// by assigning the class's Icon directly rather than through the returned value.
			object result = value;
			if( provider.GetService( typeof( IWindowsFormsEditorService ) ) != null ) {
				OpenFileDialog dlg = new OpenFileDialog();
				// The file dialog is owned by Common.MainForm. Cancelling leaves everything
				// untouched.
				if( dlg.ShowDialog( Common.MainForm ) == System.Windows.Forms.DialogResult.OK ) {
					Class cls = context.Instance as Class;
					if( cls != null ) {
						// The icon is set only when the edited instance is a Class; for any other
						// instance the chosen file is ignored.
						cls.Icon = new Bitmap( dlg.FileName );
					}
				}
			}
			return result;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ) {
			return UITypeEditorEditStyle.Modal;
		}
	}
}
