// <summary>Редактор массива.</summary>
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using qualenix.Visual;

namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор массива.
	/// </summary>
	public class ArrayEditor : UITypeEditor {
		private ArrayEditorControl editor;

		/// <summary>
		/// Вывод значений после редактирования. 
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <returns>Признак вывода значений после редактирования.</returns>
		public override bool GetPaintValueSupported( ITypeDescriptorContext context ) {
			return true;
		}

		/// <summary>
		/// Вид редактирования.
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <returns>Модальное.</returns>
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ) {
			// The array is edited in a modal dialog and not a drop-down.
			return System.Drawing.Design.UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Редактирование значения.
		/// </summary>
		/// <param name="context">Контекст.</param>
		/// <param name="provider">Провайдер.</param>
		/// <param name="value">Значение.</param>
		/// <returns>Измененное значение.</returns>
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value ) {
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) );
			if( edSvc == null ) {
				return value;
			}

			// A new control is created for each edit and kept in the field until the next call.
			editor = new ArrayEditorControl( context.Instance, value );
			editor.Text = context.PropertyDescriptor.DisplayName;
			if( Dialog.ShowDialog( editor ) == System.Windows.Forms.DialogResult.OK ) {
				// если список объектов для удаления не пуст, то удаляем их в этом случае изменения запишутся при пересоздании запроса.
				foreach( object o in editor.ObjectsDeleted ) {
					Pack pack = o as Pack;
					if( pack != null && pack.Deleted ) {
						pack.Remove();
					}
				}
				// формируем выражения для записи в базу
				List<object> objs = this.editor.ObjectsResult;
				string expr = string.Empty;
				int fieldCount = 0;
				Pack contextPack = null;
				foreach( object o in objs ) {
					Pack curPack = o as Pack;
					if( curPack == null || string.IsNullOrEmpty( curPack.Field ) ) {
						continue;
					}
					if( expr.Length > 0 ) {
						// Package expressions are joined with a '#' literal between them, for
						// example "a, '#' ,b".
						expr += ", '#' ,";
					}
					expr += curPack.XQ;
					// The server expression is saved through the last package with a field.
					contextPack = curPack;
					fieldCount++;
				}
				// записываем в базу
				if( !string.IsNullOrEmpty( expr ) ) {
					// concat wraps the list only when there is more than one object. The count
					// includes only packages with a field, so skipped items are not counted.
					if( fieldCount != 1 ) {
						expr = "concat(" + expr + ")";
					}
					// contextPack is set whenever expr is not empty, so it is not null here.
					contextPack.SaveServerXML( expr );

					foreach( object o in objs ) {
						Pack curPack = o as Pack;
						if( curPack == null || string.IsNullOrEmpty( curPack.Field ) ) {
							continue;
						}
						curPack.Save();
					}
				}

				// возвращаем назад
				Pack[] result = new Pack[objs.Count];
				for( int i = 0; i <= objs.Count - 1; i++ ) {
					result[i] = objs[i] as Pack;
				}
				return result;
			}
			return value;
		}
	}
}
