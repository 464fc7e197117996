/*
 * Drop-down editor that picks a Class from a ClassTree shown in selection mode. The tree's host is
 * the Domain host of the edited Field or Class, or the connection's current host when no domain is
 * known. Double-clicking a class stores it in result, and clicking the label docked above the tree
 * sets result to null. Both handlers close the drop-down, after which EditValue returns result.
 * The result and domain fields carry state between EditValue and the handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace qualenix.AttributeEditors
{
    public class SelectClassEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc;
        private Label label;
        qualenix.ClassTree clsTree;
        private Class result = null;
        /// <summary>
        /// Not cleared on each call, so an instance that is neither a Field nor a Class reuses the
        /// domain from this editor's previous edit.
        /// </summary>
        private Domain domain;

        public override bool IsDropDownResizable
        {
            get { return true; }
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider,
                                                                                object value)
        {
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc != null)
            {
                // Seeded with the current Class so that dismissing keeps it; a non-Class value
                // starts as null.
                result = null;
                if (value != null && value is Class)
                {
                    result = value as Class;
                }
                if (context.Instance is Field)
                {
                    domain = (context.Instance as Field).Domain;
                }
                else if (context.Instance is Class)
                {
                    domain = (context.Instance as Class).Domain;
                }
                // Clicking this label clears the choice to null.
                label = new Label() { Dock = DockStyle.Top, Text = "(Нет)", Height = 18, Cursor = Cursors.Hand, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.White };
                label.Click += new EventHandler(OnLabelClick); 
                
                if (domain == null)
                {
                    clsTree = new ClassTree(ItemFactory.Connection.CurrentHost, ClassTreeMode.Selection);
                }
                else
                {
                    clsTree = new ClassTree(domain.Host, ClassTreeMode.Selection);
                }
                clsTree.treeList1.DoubleClick += new EventHandler(OnTreeListDoubleClick);
                clsTree.SelMode = true;
                clsTree.UseUp = true;
                clsTree.Controls.Add(label);
                // A top-docked control at the back of the z-order is laid out first, so the label
                // takes the uppermost strip above the tree's own docked content.
                label.SendToBack();
                edSvc.DropDownControl(clsTree);
                // Runs after the drop-down closes, whether by a handler or by dismissal.
                value = result;
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        private void OnTreeListDoubleClick(object sender, EventArgs e)
        {
            // A double-click on a row that is not a class closes the drop-down without changing
            // result.
            if (clsTree.SelectedClass != null)
            {
                result = clsTree.SelectedClass;
            }
            edSvc.CloseDropDown();
        }
        private void OnLabelClick(object sender, EventArgs e)
        {
            result = null;
            edSvc.CloseDropDown();
        }
    }
}
