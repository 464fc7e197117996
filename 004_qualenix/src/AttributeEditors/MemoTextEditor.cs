/*
 * Modal editor that shows the string value in a DevExpress MemoEdit inside Dialog.ShowDialog,
 * titled with the edited object's ToString. The edited text is returned only when the dialog ends
 * with OK. A missing context, instance, provider or editor service returns the value untouched.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using DevExpress.XtraEditors;

namespace qualenix.AttributeEditors
{
    public class MemoTextEditor : UITypeEditor
    {
        internal IWindowsFormsEditorService edSvc;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context == null || context.Instance == null || provider == null)
            {
                return value;
            }
            // access the property grid's editor display service so we can
            // display a UI element
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            // Editing goes ahead only when the grid supplies this service, although the dialog
            // itself is shown through Dialog.ShowDialog.
            if (edSvc == null)
            {
                return value;
            }
            // The text is read before the using block disposes the control.
            using (MemoEdit memoEdit = new MemoEdit())
            {
                memoEdit.Text = (string) value;
                if (Dialog.ShowDialog(memoEdit, context.Instance.ToString()) == DialogResult.OK)
                {
                    value = memoEdit.Text;
                }
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
