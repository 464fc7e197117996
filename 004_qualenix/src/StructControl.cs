using System;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Редактор поля с подполями: the sub-fields are edited by an object editor over the field,
    /// whose record is the field's element (named as the field) in the object's record. The
    /// control's text is the field's own value.
    /// </summary>
    public class StructControl : QualenixFieldControl
    {
        private ObjectControl objectControl;
        private System.ComponentModel.IContainer components = null;

        public StructControl()
        {
            InitializeComponent();
        }

        public StructControl(DataField fld)
            : this()
        {
            Init(fld);
        }

        protected override void Init(DataField field)
        {
            // An object editor starts hidden until its host shows it, as a view form does.
            objectControl = new ObjectControl(this, field) { Dock = DockStyle.Fill, Visible = true };
            base.Init(field);
        }

        /// <summary>
        /// Запись подполей: the field's element in the object's record, made when missing.
        /// </summary>
        public xmlElement StructRoot
        {
            get
            {
                if (Root == null || Field == null) return null;
                return Root.ForceElement(Field.Name);
            }
        }

        protected override void SetValue()
        {
            Text = Value ?? string.Empty;
            if (objectControl != null)
                objectControl.Root = StructRoot;
            base.SetValue();
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            base.Dispose(disposing);
            if (disposing && components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StructControl
            // 
            this.Name = "StructControl";
            this.Size = new System.Drawing.Size(400, 200);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
