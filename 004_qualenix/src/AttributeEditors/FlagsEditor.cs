using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Reflection;

namespace qualenix.AttributeEditors
{
    /// <summary>
    /// Drop-down editor for a [Flags] enum held as int, shown as one checkbox per named value.
    /// </summary>
    public class FlagsEditor : UITypeEditor
    {
        private String NoneName = "None";
        internal IWindowsFormsEditorService edSvc;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {

            if (context == null || context.Instance == null || provider == null) {
                return value;
            }

            // access the property grid's editor display service so we can
            // display a UI element
            edSvc = (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));

            if (edSvc == null) {
                return value;
            }

            CheckedListBox clb = new CheckedListBox();
            clb.BorderStyle = BorderStyle.None;
            clb.CheckOnClick = true;
            clb.ItemCheck += new ItemCheckEventHandler(OnCheckedListBoxItemCheck);
            // The first public field is the enum's instance field, so named values begin at index
            // 1; the result loop relies on this through fields[i + 1].
            FieldInfo[] fields = value.GetType().GetFields();

            foreach (FieldInfo fi in fields) {
                if (!fi.IsSpecialName) {
                    // The member with value 0 becomes the None entry that clears the others.
                    if ((int)fi.GetValue(fi) == (int)0) {
                        NoneName = fi.Name;
                    }
                    // An item starts checked when its name is one of the names in the value text.
                    clb.Items.Add(fi.Name, ((Array.IndexOf(value.ToString().Split(new string[] { ", " }, StringSplitOptions.None), fi.Name) > -1)));
                }
            }

            edSvc.DropDownControl(clb);

            int res = 0;
            for (int i=0; i<clb.Items.Count; i++) 
            {
                if (clb.GetItemChecked(i)) {
                    FieldInfo fi = fields[i + 1];
                    // Checked values are OR-ed, so overlapping bits are counted once.
                    res |= (int)fi.GetValue(fi);
                }
            }
            // The result is an int, not the enum type.
            value = res;
            clb.Dispose();
            edSvc = null;
            return value;
        }

        // indicate that we support a drop-down style editto
        // that we will definitely display UI
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null) {
                return UITypeEditorEditStyle.DropDown;
            }

            return base.GetEditStyle(context);
        }

        // Checking the None item will cause all other items to uncheck.
        // Checking any other item will cause None to uncheck.
        private void OnCheckedListBoxItemCheck(object sender,ItemCheckEventArgs e)
        {
            string none = NoneName;

            if (e.NewValue != CheckState.Checked) return;
            CheckedListBox clb = (CheckedListBox)sender;

            bool noneselected = (clb.Items[e.Index].ToString() == none);

            for (int i=0; i<clb.Items.Count; i++) 
            {
                // The test is true for other items when None is checked, and for None alone when
                // another item is checked.
                if (!none.Equals(clb.Items[i].ToString()) == noneselected) 
                    clb.SetItemChecked(i, false);
            }
        }
    }
}
