/*
 * Drop-down editor that picks a field path string from a ClassFieldTree built for the class owning
 * the edited object. For a Field or a FieldPart, the class is taken from the field; otherwise it
 * is the Class instance itself or the PropertyItem's Class. Double-clicking a node stores its
 * SelectedFullPath in result, which EditValue returns after the drop-down closes. The result and
 * cls fields are shared between EditValue and the handler.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors
{
    public class SelectField : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc;
        ClassFieldTree clsFldTree;
        /// <summary>
        /// Not cleared on each call, so an instance of none of the handled types reuses the class
        /// from this editor's earlier edit.
        /// </summary>
        private Class cls;
        private string result;

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc != null)
            {
                // A non-string value clears result, so nothing carries over from an earlier
                // edit by this instance.
                if (value != null && value is string)
                {
                    result = (string)value;
                }
                else
                {
                    result = null;
                }
                Field fld = null;
                if (context.Instance is Field)
                {
                    fld = context.Instance as Field;
                }
                else if (context.Instance is FieldPart)
                {
                    fld = (context.Instance as FieldPart).Field;
                }
                if (fld != null)
                {
                    cls = fld.Class;
                }
                else if (context.Instance is Class)
                {
                    cls = context.Instance as Class;
                }
                else  if (context.Instance is PropertyItem)
                {
                    cls = (context.Instance as PropertyItem).Class;
                }
                // With no class found, no tree is shown, and the incoming string (or null) is
                // returned.
                if (cls == null) return result;
                
                clsFldTree = new ClassFieldTree(cls, true);
                clsFldTree.SelMode = true;
                clsFldTree.UseUp = false;
                // Null when the edited object is a Class or a PropertyItem.
                clsFldTree.ContextItem = fld;
                clsFldTree.TreeLabel.Visible = false;
                clsFldTree.treeList1.DoubleClick += new EventHandler(OnTreeListDoubleClick);
                edSvc.DropDownControl(clsFldTree);
                return result;
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        private void OnTreeListDoubleClick(object sender, EventArgs e)
        {
            // A double-click with nothing selected closes the drop-down and keeps result.
            if (clsFldTree.SelectedItem != null)
            {
                result = clsFldTree.SelectedFullPath;
            }
            edSvc.CloseDropDown();
        }
    }
}
