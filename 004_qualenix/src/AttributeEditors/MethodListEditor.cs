/*
 * Drop-down editor that lists the methods of the class owning the edited object and returns the
 * chosen method's text. Four attributes on the edited property can narrow the list: run context,
 * view context, view mode and method type. Each attribute that is present supplies a flag value,
 * and a method stays in the list only when the matching method property shares at least one bit
 * with it. An attribute that is absent maps to its unknown or default value, which switches that
 * filter off. The nested List_Box draws each method with its icon and writes the clicked method's
 * text to NewValue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using qualenix.Attributes;

namespace qualenix.AttributeEditors
{
    public class MethodListEditor : UITypeEditor
    {
        List_Box listBox;

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider,
                                                                                             object value)
        {
            IWindowsFormsEditorService svc =
                (IWindowsFormsEditorService)
                    provider.GetService(typeof (IWindowsFormsEditorService));
            // Without an editor service or an owning class, the value is returned unchanged and no
            // list is shown.
            Class cls = Common.ClassOfObject(context.Instance);
            if (svc == null || cls == null) return value;
            listBox = new List_Box(svc) { Height = 200, IntegralHeight = true };
            System.Attribute asRunContext = context.PropertyDescriptor.Attributes[typeof(RunContextAttribute)];
            System.Attribute asViewContext = context.PropertyDescriptor.Attributes[typeof(ViewContextAttribute)];
            System.Attribute asViewMode = context.PropertyDescriptor.Attributes[typeof(ViewModeAttribute)];
            System.Attribute asMethodTypeAttribute = context.PropertyDescriptor.Attributes[typeof(MethodTypeAttribute)];
            // Falls back to UnknownItem when the property has no RunContextAttribute, which makes
            // the run-context test below pass for every method.
            ItemType asRunContextType = (ItemType)(asRunContext != null ? (asRunContext as RunContextAttribute).ContextType : ItemType.UnknownItem);
            ItemType asViewContextType = (ItemType)(asViewContext != null ? (asViewContext as ViewContextAttribute).ContextType : ItemType.UnknownItem);
            ViewModes viewMode = asViewMode != null ? (asViewMode as ViewModeAttribute).ViewMode : ViewModes.Unknown;
            MethodType methodType = asMethodTypeAttribute != null ? (asMethodTypeAttribute as MethodTypeAttribute).MethodType : MethodType.Default;

            // Methods are added in the order of cls.Methods.Sorted. For example, with filter bits
            // 0110, a method with bits 0100 gives a nonzero AND and is kept, while one with bits
            // 0001 gives 0 and is skipped.
            foreach (Method method in cls.Methods.Sorted)
            {
                if (asRunContextType == ItemType.UnknownItem || (method.RunContext & asRunContextType) != 0)
                    if (asViewContextType == ItemType.UnknownItem || (method.ViewContext & asViewContextType) != 0)
                        if (viewMode == ViewModes.Unknown || (method.ViewMode & viewMode) != 0)
                            if (methodType == MethodType.Default || (method.MethodType & methodType) != 0)
                                listBox.Items.Add(method);
            }
            // Preset so that dismissing without a click returns the old text. The value must not
            // be null.
            listBox.NewValue = value.ToString();
            svc.DropDownControl(listBox);

            // Returns a string, the ToString of the chosen Method, not the Method object itself.
            return listBox.NewValue;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        class List_Box : ListBox
        {
            private readonly IWindowsFormsEditorService service;

            [DefaultValue("")]
            public string NewValue { get; set; }

            public List_Box(IWindowsFormsEditorService srv)
            {
                service = srv;
                BorderStyle = BorderStyle.None;
                ItemHeight = 18;
                DrawMode = DrawMode.OwnerDrawFixed;
                this.Cursor = Cursors.Hand;
            }

            protected override void OnDrawItem(DrawItemEventArgs e)
            {
                // Guards against a draw request arriving while the list is empty.
                if (Items.Count == 0) return;
                Method t = Items[e.Index] as Method;
                e.DrawBackground();

                int top = e.Bounds.Top;
                // Skips index 0 and any index past the end of the shared ImageList, so no icon is
                // drawn for those methods.
                if (t.ImageIndex > 0 && Images.ImageList.Images.Count > t.ImageIndex) 
                {
                    e.Graphics.DrawImage(Images.ImageList.Images[t.ImageIndex], 3, top, 16, 16);
                }
                Brush brush = (e.BackColor != BackColor) ? Brushes.White : Brushes.Black;
                e.Graphics.DrawString(t.ToString(), Font, brush, 25, top);
                e.DrawFocusRectangle();
            }

            protected override void OnClick(EventArgs e)
            {
                // A click that selects nothing leaves NewValue unchanged but still closes the
                // drop-down.
                if (SelectedItem != null)
                {
                    NewValue = SelectedItem.ToString();
                }
                service.CloseDropDown();
            }
        }
    }
}
