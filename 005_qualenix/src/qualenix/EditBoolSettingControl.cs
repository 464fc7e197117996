using DevExpress.XtraEditors;

namespace qualenix
{
    /// <summary>
    /// Логический параметр файла брендинга: флажок; значение хранится как "true" или "false",
    /// при чтении понимается и любая запись, которую понимает Utils.StringToBool.
    /// </summary>
    public class EditBoolSettingControl : EditSettingControl
    {
        private readonly CheckEdit checkEdit;

        public EditBoolSettingControl()
        {
            checkEdit = new CheckEdit { Dock = System.Windows.Forms.DockStyle.Fill, Text = string.Empty };
            PanelEdit.Controls.Add(checkEdit);
            checkEdit.EditValueChanged += OnEditValueChanged;
        }

        protected override BaseEdit Editor
        {
            get { return checkEdit; }
        }

        protected override string ValueToSet
        {
            get { return checkEdit.Checked ? "true" : "false"; }
        }

        protected override object ConvertInitValue(string value)
        {
            return Utils.StringToBool(value, false);
        }
    }
}
