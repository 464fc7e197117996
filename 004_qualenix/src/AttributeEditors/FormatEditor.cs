/*
 * Drop-down editor for a string property of a Field that offers the field's Formats in a list box.
 * The current value is preselected when it appears in that list, and a click on the list closes
 * the drop-down. EditValue then returns the selected item, or the original string when nothing is
 * selected. An instance that is not a Field, a missing editor service, or any exception inside the
 * try block leaves the value unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors
{
    public class FormatEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc;
        ListBox listBox;

        /// <summary>
        /// Set to the edited instance on every call to EditValue.
        /// </summary>
        protected object Context { get; set; }

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The value must be null or a string, because this cast sits outside the try block.
            string s = (string)value;
            try
            {
                Context = context.Instance;
                Field fld;
                if (context.Instance is Field)
                {
                    fld = context.Instance as Field;
                }
                else return s;

                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    listBox = new ListBox() {IntegralHeight = true, Height = 200, BorderStyle = BorderStyle.None};
                    listBox.Items.AddRange(fld.Formats);
                    listBox.Click += new EventHandler(OnListBoxClick);
                    // Preselects the value only when it matches a format exactly. Otherwise
                    // nothing is selected, and the null-coalescing return falls back to s.
                    if (value != null)
                    {
                        if (listBox.Items.Contains(value.ToString()))
                        {
                            listBox.SelectedItem = value.ToString();
                        }
                    }

                    // Blocks until OnListBoxClick calls CloseDropDown or the user dismisses the
                    // drop-down.
                    edSvc.DropDownControl(listBox);
                    // Keeps the current value when nothing is selected.
                    return listBox.SelectedItem ?? s;
                }
            }
            catch
            {
            }
            // Reached when the editor service is unavailable or when an exception was swallowed.
            return s;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// The click has already changed SelectedItem by the time this runs, so closing here lets
        /// EditValue read the chosen format.
        /// </summary>
        void OnListBoxClick(object sender, EventArgs e)
        {
            edSvc.CloseDropDown();
        }
    }
}
