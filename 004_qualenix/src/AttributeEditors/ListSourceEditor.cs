// <summary>Редактор источника списка.</summary>
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using qualenix.Visual.Controls.Service;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор источника списка.
	/// </summary>
	public class ListSourceEditor : UITypeEditor {
		/// <summary>
		/// These fields are shared with OnListBoxClick, which runs while DropDownControl is
		/// blocking inside EditValue and updates result before EditValue returns it.
		/// </summary>
		private IWindowsFormsEditorService edSvc;

		private string result = string.Empty;
		private ListBox listBox;
		private Class cls;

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
			try {
				edSvc = (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) );
				if( edSvc == null ) {
					return this.result;
				}
				// cls is reset on every edit and is set only when the instance is an Item;
				// otherwise it stays null.
				this.cls = null;
				if( context.Instance is Item ) {
					Item item = context.Instance as Item;
					// The context class comes from the property named by
					// ExpressionContextAttribute, or else from the item's attribute of that name,
					// resolved as a class in the item's Domain.
					qualenix.Attributes.ExpressionContextAttribute contextAttr = (qualenix.Attributes.ExpressionContextAttribute)context.PropertyDescriptor.Attributes[typeof( qualenix.Attributes.ExpressionContextAttribute )];
					if( contextAttr != null ) {
						try {
							string extCtxString = contextAttr.ExpressionContext;
							if( extCtxString.Length > 0 && context.Instance.GetType().GetProperty( extCtxString ) != null ) {
								this.cls = context.Instance.GetType().InvokeMember( extCtxString, System.Reflection.BindingFlags.GetProperty, null, context.Instance, null ) as Class;
							}
							if( this.cls == null ) {
								extCtxString = item.GetAttrValue( extCtxString );
								if( extCtxString.Length > 0 ) {
									this.cls = item.Domain.GetClass( extCtxString );
								}
							}
						} catch {
						}
					}
					if( this.cls == null ) {
						// The fallback is the item itself when it is a Class, otherwise the class
						// that owns it.
						this.cls = item as Class ?? item.Class;
					}
				}
				this.listBox = new ListBox();
				this.listBox.BorderStyle = BorderStyle.None;
				this.listBox.Items.Add( "Список значений" );
				this.listBox.Items.Add( "XQuery выражение" );
				// The entry equal to the current value is preselected. Any other value, such as a
				// quoted list, selects "XQuery выражение".
				this.listBox.SelectedIndex = this.listBox.Items.IndexOf( value );
				if( this.listBox.SelectedIndex < 0 ) {
					this.listBox.SelectedIndex = 1;
				}
				this.listBox.Height = this.listBox.PreferredHeight;
				this.listBox.Click += new EventHandler( this.OnListBoxClick );
				if( edSvc != null ) {
					// DropDownControl returns once the click handler calls CloseDropDown, so
					// result already holds the user's choice here.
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
				switch( this.listBox.SelectedIndex ) {
					case 0:
						ValueListSourceControl formValues = new ValueListSourceControl();

						// The current value is evaluated on the class's Root as an XQuery
						// sequence, with duplicates removed and the items joined by newlines. For
						// example, "'a','b','a'" yields "a\nb", which is split into the two
						// entries a and b.
						string vals = this.cls.Root.XQuery( "string-join(for $a in distinct-values((" + result + "))  return string($a), '\n')" );
						formValues.ValueList = vals.Split( new char[] { '\n' } );
						if( Dialog.ShowDialog( formValues ) == DialogResult.OK ) {
							StringBuilder builder = new StringBuilder( formValues.ValueList.Length * 256 );
							foreach( string s in formValues.ValueList ) {
								if( builder.Length > 0 ) {
									builder.Append( ',' );
								}
								builder.Append( '\'' );
								// Each entry is quoted and its inner quotes are doubled. For
								// example, it's and x become "'it''s','x'", a sequence the query
								// above can read back when the editor is opened again.
								builder.Append( s.Replace( "'", "''" ) );
								builder.Append( '\'' );
							}
							this.result = builder.ToString();
						}
						break;
					case 1:
						// The expression editor's returned text replaces result.
						this.result = Dialog.ShowExpressionEditor( this.cls, null, this.result );
						break;
				}
			} catch {
			}
		}
	}
}
