/*
 * A field-only view of a class, built on ClassTree, with a gray label above the tree that shows
 * the class name. The parameterless constructor hides the toolbar, captions the column and sets
 * field-only mode and path dragging. The class-taking constructors set the static and detail field
 * flags before loading, since Reload builds the tree from them. Reload accepts any Item, rebuilds
 * the field nodes for its class and refreshes the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList ;
using System.Drawing.Drawing2D;
namespace qualenix
{
    public class ClassFieldTree : ClassTree
    {
        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public DevExpress.XtraEditors.LabelControl TreeLabel;
       
        public ClassFieldTree()
        {
            
            InitializeComponent();
            ToolStrip.Visible = false;
            treeList1.Columns[0].Caption = "Поля";
            this.TreeMode = ClassTreeMode.OnlyFields;
            this.DragMode = qualenix.DragMode.Path;
           
        }
        /// <summary>
        /// Инициализация поля дерева для выбранного класса
        /// </summary>
        /// <param name="cls">класс</param>
        /// <param name="ignore_static">игнорировтаь статические поля</param>
        public ClassFieldTree(Class cls,bool ignore_static)
            : this()
        {
            this.ShowStaticFields =!(ignore_static);
            try
            {
                // A null class leaves an empty tree with a blank, hidden label.
                if (cls == null) return;
              
                this.ShowDetailsFields = !ignore_static;
                this.ShowStaticFields = !(ignore_static);
                this.ViewContext = cls;
                Reload(Class);

                // The leading spaces leave room for the class image, which the designer aligns to
                // the label's middle left.
                this.TreeLabel.Text = "      " + Class.DisplayLabel;
                this.TreeLabel.Appearance.Image = (System.Drawing.Image)Images.getImage(16, Class.ImageIndex);
                this.TreeLabel.SendToBack();

            }catch{}

          
        }
        public ClassFieldTree(Class cls)
            : this(cls, false)
        {
        }
        /// <summary>
        /// Перезагрузить дерево для выбранного класса
        /// </summary>
        /// <param name="cls">класс </param>
        public void Reload(Item cls)
        {
            try
            {
                // An Item that is not a Class is replaced by its Class, so passing a field reloads
                // its owning class.
                this.ViewContext = cls is Class ? cls : cls.Class;
                if (this.Class != null)
                {

                    this.RootClass = this.Class;
                    // Batching the rebuild between BeginUpdate and EndUpdate lets the tree redraw
                    // once, not once per added node.
                    this.treeList1.BeginUpdate();
                    UpdateFIELDS(null);
                    this.treeList1.EndUpdate();
                    if (TreeLabel != null)
                    {
                        TreeLabel.Text = this.Class.DisplayLabel;
                        TreeLabel.SendToBack();
                    }
                }
                SetControls();
                this.TreeLabel.SendToBack();
            }
            catch { }
        }


        /// <summary>
        /// Switching to horizontal autosize fits the label's width to the new text, and switching
        /// back to None keeps later layout from resizing it; empty text hides the label.
        /// </summary>
        private void TreeLabel_TextChanged(object sender, EventArgs e)
        {
            this.TreeLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
            this.TreeLabel.Visible = TreeLabel.Text.Length > 0;
            this.TreeLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {

            // Returns early so a second Dispose call does nothing.
            if (this.IsDisposed) return;
            base.Dispose(disposing);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
        }


        private void InitializeComponent()
        {
            this.TreeLabel = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // TreeLabel
            // 
            this.TreeLabel.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.TreeLabel.Appearance.ForeColor = System.Drawing.Color.Gray;
            this.TreeLabel.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.TreeLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TreeLabel.Location = new System.Drawing.Point(0, 25);
            this.TreeLabel.MinimumSize = new System.Drawing.Size(0, 20);
            this.TreeLabel.Name = "TreeLabel";
            this.TreeLabel.Padding = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.TreeLabel.Size = new System.Drawing.Size(12, 25);
            this.TreeLabel.TabIndex = 0;
            this.TreeLabel.TextChanged += new System.EventHandler(this.TreeLabel_TextChanged);
            // 
            // ClassFieldTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TreeLabel);
            this.Name = "ClassFieldTree";
            this.Size = new System.Drawing.Size(308, 297);
            this.Controls.SetChildIndex(this.TreeLabel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }

}
