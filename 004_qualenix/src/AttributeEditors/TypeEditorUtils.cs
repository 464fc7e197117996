// <summary>Вспомогательные методы редакторов.</summary>
using System.ComponentModel;

namespace qualenix.AttributeEditors {
	/// <summary>
	/// Вспомогательные методы редакторов.
	/// </summary>
	internal static class TypeEditorUtils {
		/// <summary>
		/// Получение класса редактируемого объекта.
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <returns>Класс или null.</returns>
		internal static Class GetClass( ITypeDescriptorContext context ) {
			Class cls = null;
			Field fld = null;
			// A FieldPart resolves through its owning Field, and a field takes priority over the
			// other instance types.
			if( context.Instance is Field ) {
				fld = context.Instance as Field;
			} else if( context.Instance is FieldPart ) {
				fld = ( context.Instance as FieldPart ).Field;
			}
			if( fld != null ) {
				cls = fld.Class;
			} else if( context.Instance is Class ) {
				cls = context.Instance as Class;
			} else if( context.Instance is PropertyItem ) {
				cls = ( context.Instance as PropertyItem ).Class;
			}
			// Null is returned for any other instance type.
			return cls;
		}
	}
}
