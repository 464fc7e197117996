// <summary>Редактор для значений Phantom и Unremoveable.</summary>
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор для значений Phantom и Unremoveable.
	/// </summary>
	public class TrueFalseEditor : UITypeEditor {
		/// <summary>
		/// These fields are shared with OnListBoxClick, which runs while DropDownControl is
		/// blocking in EditValue.
		/// </summary>
		private IWindowsFormsEditorService edSvc;

		private string result = "False";
		private ListBox listBox;
		private Class cls;
		private Field fld;

		public override bool IsDropDownResizable {
			get {
				return false;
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
			this.result = (string)value;
			// Context from a previous edit is cleared so it cannot carry over to this instance.
			cls = null;
			fld = null;
			try {
				edSvc = (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) );
				if( edSvc == null ) {
					return this.result;
				}
				// For a Class, the property named by ExpressionContextAttribute comes first, then
				// an attribute of that name on its Root naming a class in the Domain. The instance
				// is the fallback.
				if( context.Instance is Class ) {
					cls = context.Instance as Class;
					qualenix.Attributes.ExpressionContextAttribute contextAttr = (qualenix.Attributes.ExpressionContextAttribute)context.PropertyDescriptor.Attributes[typeof( qualenix.Attributes.ExpressionContextAttribute )];
					if( contextAttr != null ) {
						try {
							string extCtxString = contextAttr.ExpressionContext;
							if( extCtxString.Length > 0 && context.Instance.GetType().GetProperty( extCtxString ) != null ) {
								cls = context.Instance.GetType().InvokeMember( extCtxString, System.Reflection.BindingFlags.GetProperty, null, context.Instance, null ) as Class;
							}
							if( cls != null ) {// попробуем получить область документа запроса
								extCtxString = ( cls ).Root.GetAttribute( extCtxString );
								if( extCtxString != null && extCtxString.Length > 0 ) {
									cls = cls.Domain.GetClass( extCtxString );
								}
							}
						} catch {
						}
					}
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
								cls = fri.GetType()
									.InvokeMember(
										extCtxString,
										System.Reflection.BindingFlags.GetProperty,
										null, fri, null
									) as Class;
							}
							// For a Field, the field's own attribute value is used only when the
							// property lookup gave no class.
							if( cls == null ) {
								extCtxString = fri.GetAttrValue( extCtxString );
								if( extCtxString.Length > 0 ) {
									cls = fri.Class.Domain.GetClass( extCtxString );
								}
							}
						} catch {
						}
					}
					// fld is set only on this fallback, so the expression editor receives field
					// context only when no external class was found.
					if( cls == null ) {
						cls = fri.Class;
						fld = fri;
					}
				}
				this.listBox = new ListBox();
				this.listBox.BorderStyle = BorderStyle.None;
				this.listBox.Items.Add( "True" );
				this.listBox.Items.Add( "False" );
				this.listBox.Items.Add( "XQuery выражение..." );
				// "True" selects entry 0 and "False" entry 1. Matching uses string equality, so
				// any other text, including "true" in lower case, selects the expression entry.
				this.listBox.SelectedIndex = this.listBox.Items.IndexOf( value );
				if( this.listBox.SelectedIndex < 0 ) {
					this.listBox.SelectedIndex = 2;
				}
				this.listBox.Height = this.listBox.PreferredHeight;
				this.listBox.Click += new EventHandler( this.OnListBoxClick );
				if( edSvc != null ) {
					// This call blocks until the handler closes the drop-down, after which result
					// holds the choice.
					edSvc.DropDownControl( this.listBox );
				}
				return this.result;
			} catch {
				// Any exception during setup returns the original value unchanged.
				return value;
			}
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context ) {
			return UITypeEditorEditStyle.DropDown;
		}

		private void OnListBoxClick( object sender, EventArgs e ) {
			try {
				edSvc.CloseDropDown();
				// Index 2 is the expression entry.
				if( this.listBox.SelectedIndex > 1 ) {
					// A plain true/false value in any case, such as "TRUE", is not shown as an
					// expression, so the editor opens empty.
					string orig = ( this.result ?? string.Empty ).ToLower();
					if( orig == "true" || orig == "false" ) {
						this.result = string.Empty;
					}
					this.result = Dialog.ShowExpressionEditor( this.cls, this.fld, this.result );
				} else {
					// Entries 0 and 1 store their literal text, "True" or "False".
					this.result = this.listBox.SelectedItem.ToString();
				}
			} catch {
			}
		}
	}
}
