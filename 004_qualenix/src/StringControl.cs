/*
 * Shows one text field of a data record in a DevExpress TextEdit. The constructor applies the
 * field's prompt and hint. Typed or dropped text reaches Value through the EditValueChanged
 * handler, and SetValue pushes Value back into the editor. SetControls decides whether the editor
 * is locked.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;

namespace qualenix
{
	public class StringControl : qualenix.QualenixFieldControl
	{        
		protected override void Dispose( bool disposing )
		{
			// A repeated Dispose call returns here, so the cleanup does not run twice.
			if( IsDisposed )
				return;
            // Errors from this cleanup are swallowed so that base.Dispose still runs.
            if( disposing ) try { qualenix.Services.Visual.ClearBeforeBase( (Control)this ); } catch {}
			base.Dispose( disposing );
            if( disposing ) { qualenix.Services.Visual.ClearAfterBase( (Control)this ); if( components != null ) components.Dispose(); }
		}

        private DevExpress.XtraEditors.TextEdit Edit;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Edit = new DevExpress.XtraEditors.TextEdit();
            ((System.ComponentModel.ISupportInitialize)(this.Edit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // Edit
            // 
            this.Edit.AllowDrop = true;
            this.Edit.Dock = System.Windows.Forms.DockStyle.Top;
            this.Edit.Location = new System.Drawing.Point(0, 0);
            this.Edit.Name = "Edit";
            this.Edit.Size = new System.Drawing.Size(581, 20);
            this.Edit.Parent = this;
            this.Edit.TabIndex = 0;
            this.Edit.EditValueChanged += new System.EventHandler(this.Edit_EditValueChanged);
            this.Edit.DragDrop += new System.Windows.Forms.DragEventHandler(this.Edit_DragDrop);
            // 
            // StringControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.Edit);
            this.DataControl = this.Edit;
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "StringControl";
            this.Size = new System.Drawing.Size(581, 193);
            ((System.ComponentModel.ISupportInitialize)(this.Edit.Properties)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion
        public StringControl() : base()
        {
            InitializeComponent();
        }
        public StringControl( DataField fld ) : this() 
        {
            Init( fld );
            Edit.Properties.NullValuePrompt = fld.Prompt;
            Edit.ToolTip = fld.Hint;
        }
        protected override void SetControls()
        {
            base.SetControls();
            // Attaching a drop-down locks typing unless the field allows editing list values.
            Edit.Properties.ReadOnly = ReadOnly || ( DropDownControl != null && !Field.EditValueList );
            Edit.BorderStyle = ReadOnly ? DevExpress.XtraEditors.Controls.BorderStyles.NoBorder : DevExpress.XtraEditors.Controls.BorderStyles.Default;
        }
        private void Edit_DragDrop(object sender, DragEventArgs e)
        {
            // Setting Text raises EditValueChanged, which copies the dropped string into Value.
            Edit.Text = (string)e.Data.GetData(typeof(string));
        }
        private void Edit_EditValueChanged(object sender, System.EventArgs e)
        {
            Value = Edit.Text;
        }
        protected override void SetValue()
        {
            // An empty Value clears the editor to null, so its prompt can show.
            if (string.IsNullOrEmpty(Value))
            {
                Edit.EditValue = null;
                return;
            }
            // The text is replaced only while the user cannot be typing in the editor. The
            // equality check skips an assignment that would raise EditValueChanged again.
            if (Edit.Properties.ReadOnly || !Edit.IsEditorActive)
                if (Value != Edit.Text)
                    Edit.Text = Value;
        }
	}
}
