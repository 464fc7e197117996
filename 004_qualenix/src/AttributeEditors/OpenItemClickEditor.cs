/*
 * Editor with no UI of its own. Pressing the edit button calls Run on the value when it is an
 * Item, then returns the same value, so the property itself never changes through this editor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors
{
    public class OpenItemClickEditor : UITypeEditor
    {
        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider,
                                                                                             object value)
        {
            Item clsF = value as Item;
            if (clsF != null)
            {
                // A value that is not an Item is ignored.
                clsF.Run();
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
