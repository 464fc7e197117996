// <summary>Редактор выражения.</summary>
using System;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор выражения.
	/// </summary>
	public class ExpressionEditor : System.Drawing.Design.UITypeEditor {
		/// <summary>
		/// Изменение размера.
		/// </summary>
		public override bool IsDropDownResizable {
			// Returning true lets the user resize the editor's drop-down.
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
			// With no Windows Forms editor service there is no host to show the dialog in, so the
			// value comes back unchanged.
			if( provider.GetService( typeof( IWindowsFormsEditorService ) ) == null ) {
				return value;
			}

			// cls is the class the expression is evaluated against. fld is set only when a field
			// is being edited and no other context class is found; it changes the caption and is
			// passed to the explorer as its tree context item.
			Class cls = null;
			Field fld = null;
			if( context.Instance is Class ) {
				cls = context.Instance as Class;
				// The ExpressionContextAttribute on the edited property names another property of
				// the instance that supplies the context class instead of the instance itself.
				qualenix.Attributes.ExpressionContextAttribute contextAttr = (qualenix.Attributes.ExpressionContextAttribute)context.PropertyDescriptor.Attributes[typeof( qualenix.Attributes.ExpressionContextAttribute )];
				if( contextAttr != null ) {
					try {
						string extCtxString = contextAttr.ExpressionContext;
						if( extCtxString.Length > 0 && context.Instance.GetType().GetProperty( extCtxString ) != null ) {
							// The named property is read through reflection. A result that is not
							// a Class leaves cls null.
							cls = context.Instance.GetType().InvokeMember( extCtxString, BindingFlags.GetProperty, null, context.Instance, null ) as Class;
						}

						if( cls != null ) {// попробуем получить область документа запроса
							// The same name is then looked up as an attribute on the class's Root.
							// A nonempty value is taken as a class name and resolved in the
							// class's Domain.
							extCtxString = ( cls ).Root.GetAttribute( extCtxString );
							if( extCtxString != null && extCtxString.Length > 0 ) {
								cls = cls.Domain.GetClass( extCtxString );
							}
						}
					} catch {
					}
				}
				// Exceptions in the lookups above are swallowed. Whenever they end without a
				// class, the edited class itself becomes the context.
				if( cls == null ) {
					cls = context.Instance as Class;
				}
			} else if( context.Instance is Field ) {
				Field fri = context.Instance as Field;
				qualenix.Attributes.ExpressionContextAttribute contextAttr = (qualenix.Attributes.ExpressionContextAttribute)context.PropertyDescriptor.Attributes[typeof( qualenix.Attributes.ExpressionContextAttribute )];
				if( contextAttr != null ) {
					try {
						string extCtxString = contextAttr.ExpressionContext;
						if( extCtxString.Length > 0 && fri.GetType().GetProperty( extCtxString ) != null ) {
							cls = fri.GetType().InvokeMember( extCtxString, BindingFlags.GetProperty, null, fri, null ) as Class;
						}
						// Unlike the class branch, the attribute lookup here runs only when the
						// property gave no class, and it reads the field's own attribute value.
						if( cls == null ) {// попробуем получить область документа запроса
							extCtxString = fri.GetAttrValue( extCtxString );
							if( extCtxString.Length > 0 ) {
								cls = fri.Class.Domain.GetClass( extCtxString );
							}
						}
					} catch {
					}
				}
				// With no external context, the field's owning class becomes the context and the
				// field itself is remembered.
				if( cls == null ) {
					cls = fri.Class;
					fld = fri;
				}
			} else if( context.Instance is Item ) {
				cls = ( context.Instance as Item ).Class;
			} else if( context.Instance is PropertyItem ) {
				cls = ( context.Instance as PropertyItem ).Class;
			}

			// Example: property "Condition" on a class labelled "Order" gives the caption
			// "Выражение атрибута 'Condition' класса 'Order'".
			string caption = "Выражение атрибута '" + context.PropertyDescriptor.DisplayName + "'";
			if( fld == null ) {
				if( cls != null ) {
					caption += " класса '" + ( cls ).Label + "'";
				} else if( context.Instance is Pack ) {
					cls = ( context.Instance as Pack ).ContextItem as Class;
					caption += " пакета  '" + context.Instance + "'";
				}
			} else {
				caption += " поля '" + ( fld ).Label + "'";
			}
			// Without a context class the explorer is never opened and the incoming value is
			// returned.
			if( cls != null ) {
				using( XQExplorer xqExplorer = new XQExplorer( cls ) ) {
					if( cls.LastObject != null ) {
						xqExplorer.SourcePath = "qualenix://" + ( cls.LastObject ).FullId;
					}
					xqExplorer.TreeContextItem = fld;
					// A null value opens the editor with empty text.
					xqExplorer.XQText = value != null ? value.ToString() : string.Empty;
					// Only OK replaces the value; any other result keeps the incoming text.
					if( xqExplorer.ShowWaitForm( caption ) == DialogResult.OK ) {
						value = xqExplorer.XQText;
					}
				}
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ) {
			return UITypeEditorEditStyle.Modal;
		}
	}
}
