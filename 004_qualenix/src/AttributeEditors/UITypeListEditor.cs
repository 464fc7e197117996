/*
 * Base drop-down editor for string properties chosen from a fixed list supplied by overriding
 * List. Each edit builds a list box from List and preselects the current value when it is present.
 * A click on the list closes the drop-down, and EditValue returns the selection or the original
 * string. Context is assigned before List is read, so an override can build its strings from the
 * edited object.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors
{
    public class UITypeListEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc;
        ListBox listBox;

        protected object Context { get; set; }

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        /// <summary>
        /// Строки для списка
        /// </summary>
        protected virtual string[] List
        {
            // The default is empty, which gives an empty drop-down that returns the original
            // value.
            get { return new string[0]; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // This cast is outside the try block, so the value must be null or a string.
            string s = (string)value;
            try
            {
                Context = context.Instance;

                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    // With IntegralHeight off, the list may show a partly visible last row when
                    // the drop-down is resized.
                    listBox = new ListBox() {IntegralHeight = false, BorderStyle = BorderStyle.None};
                    listBox.Items.AddRange(List);
                    listBox.Click += new EventHandler(OnListBoxClick);
                    if (value != null)
                    {
                        if (listBox.Items.Contains(value.ToString()))
                        {
                            listBox.SelectedItem = value.ToString();
                        }
                    }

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

        void OnListBoxClick(object sender, EventArgs e)
        {
            edSvc.CloseDropDown();
        }
    }
}
