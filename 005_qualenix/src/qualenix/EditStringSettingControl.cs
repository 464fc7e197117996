/*
 * Shows a string setting as a text box that fills the edit panel, and stores exactly what was
 * typed.
 */
using System;
using DevExpress.XtraEditors;

namespace qualenix
{
    /// <summary>
    /// Строковый параметр файла брендинга: текстовое поле; значение хранится как введено.
    /// </summary>
    public class EditStringSettingControl : EditSettingControl
    {
        private readonly TextEdit textEdit;

        public EditStringSettingControl()
        {
            textEdit = new TextEdit { Dock = System.Windows.Forms.DockStyle.Fill };
            PanelEdit.Controls.Add(textEdit);
            textEdit.EditValueChanged += OnEditValueChanged;
        }

        protected override BaseEdit Editor
        {
            get { return textEdit; }
        }

        protected override string ValueToSet
        {
            // Convert.ToString turns a null EditValue into an empty string, so the stored value is
            // never null.
            get { return Convert.ToString(textEdit.EditValue); }
        }
    }
}
