/*
 * Shows another field's control locked, and lets the user unlock it only after giving a basis in a
 * dialog. On unlock it appends a child log element to Root with the current value, the user, the
 * basis and the time, and makes the field editable. Save stores the field only if its value
 * differs from the one captured at unlock, then locks it again. Root is delegated to the wrapped
 * control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix {
	/// <summary>
	/// Control for a field whose changes are logged
	/// </summary>
    public partial class LogFieldControl : QualenixFieldControl
    {
        private QualenixFieldControl ctrl;
        private string[] BaseValue;
        private string OldValue;

        /// <summary>
        /// Read only flag
        /// </summary>
        public bool ReadOnly {
            get {
                // The flag lives as an attribute on the wrapped control's Root.
                return this.Root.GetBoolValue("ReadOnly");
            }
            set { this.Root.SetAttribute("ReadOnly", value); }
        }

        private DataField EditableField { get; set; }

        public override xmlElement Root {
            get {
                // Before a field is wrapped there is no Root, so the getter returns null.
                if (this.ctrl == null) return null;
                return this.ctrl.Root;
            }
            set {
                if (value != null) this.ctrl.Root = value;
            }
        }
        
        public LogFieldControl()
        {
            if (DesignMode) return;

            InitializeComponent();

            this.unlockFieldButton.Image = Images.getImage(14, Icons.unlink);
            this.unlockFieldButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="field"></param>
        public LogFieldControl(Field field)
            : this()
        {
            this.EditableField = field as DataField;
            // UseBase is false only while GetFieldControl builds the inner control, and is set
            // back to true right after.
            field.Root.SetAttribute("UseBase", false);
            this.ctrl = field.GetFieldControl() as QualenixFieldControl;
            field.Root.SetAttribute("UseBase", true);
            this.ctrl.Dock = DockStyle.Fill;
            // The field starts locked; the unlock button is the only way to make it editable.
            field.ReadOnly = "True";
            controlsPanel.Controls.Add(this.ctrl);

            if (this.EditableField != null) this.Value = EditableField.getValue(this.Root);
		}

        private void unlockFieldButton_Click(object sender, EventArgs e) {
            // Stays disabled until a changed value is saved or the reason dialog is cancelled.
            this.unlockFieldButton.Enabled = false;

            BaseValue = Dialog.ShowEditableField("Укажите основание", "Не указано основание");
            // BaseValue[0] holds the basis text and BaseValue[1] the dialog result; any result
            // other than "OK" clears BaseValue so that Save does nothing.
            if (BaseValue[1] != "OK") { this.unlockFieldButton.Enabled = true; BaseValue = null; return; }
            if(BaseValue[1] == "OK") {
                // The value before editing is captured so that Save can detect a real change.
                OldValue = this.EditableField.getValue(this.Root);

                using (new UpdateObject(this.EditableField)) {
                    this.EditableField.ReadOnly = "False";
                    xmlElement logElement = Root.CreateChildElement(this.EditableField.Name);
                    if (logElement != null) {
                        logElement.SetID();
                        // "Val" records the value as it was at unlock time, before the user edits
                        // it.
                        logElement.SetAttribute("Val", this.EditableField.getValue(this.Root));
                        if (this.EditableField.Connection.UserObject != null)
                            logElement.SetAttribute("User", this.EditableField.Connection.UserObject.Id);
                        logElement.SetAttribute("BaseDoc", BaseValue[0]);
                        logElement.SetAttribute("CDate", DateTime.Now);
                    }
                }
            }
        }

		/// <summary>
		/// Does nothing if the field was never unlocked. If the value did not change, it only shows
		/// a message and leaves the field editable.
		/// </summary>
		public override void Save() {
            if (BaseValue != null) {
                if (BaseValue[1] == "OK" && this.EditableField.getValue(this.Root) != OldValue) {
                    base.Save();
                    // After a successful save the field is locked again and the unlock button
                    // re-enabled.
                    this.EditableField.ReadOnly = "True";
                    unlockFieldButton.Enabled = true;
                }
                else Messages.ShowPopupMessage("Значение поля \"" + EditableField.Label + "\" не изменено");
            }
		}
	}
}
