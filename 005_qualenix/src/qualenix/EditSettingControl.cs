/*
 * Edits one key of an INI section through a label, a panel holding an editor that a subclass
 * supplies, and a reset button. Setting SectionName, ParamName, DefaultValue or IniData reloads
 * the editor from the INI data, and falls back to DefaultValue when the data, names, section or
 * key are missing. User edits write the editor's value back as that key, creating the section if
 * needed, then raise ValueChanged. Reset removes the key and shows the default again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using qualenix.Services;
using telveTor.INIParser;
using IniParser;
using IniParser.Model;

namespace qualenix
{
    public class EditSettingControl : UserControl
    {
        #region Поля
        /// <summary>
        /// True while code, not the user, is setting the editor value, so that OnEditValueChanged
        /// does not write a load back into the INI data.
        /// </summary>
        private bool _initingValue;
        private string _sectionName;
        private string _paramName;
        private string _defaultValue;
        private IniData _iniData;
        private IContainer components;
        private LabelControl labelControl;
        private PanelControl panelEdit;
        private SimpleButton btnReset;
        #endregion

        #region События

        public event SimpleEvent ValueChanged;

        #endregion

        #region Свойства

        public string SectionName
        {
            get { return _sectionName; }
            set
            {
                _sectionName = value;
                InitValue();
            }
        }

        public string ParamName
        {
            get { return _paramName; }
            set
            {
                _paramName = value;
                InitValue();
            }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value; 
                SetEditorValue(value);
                InitValue();
            }
        }

        public string Label
        {
            get { return labelControl.Text; }
            set { labelControl.Text = value; }
        }

        public IniData IniData
        {
            get { return _iniData; }
            set
            {
                _iniData = value;
                InitValue();
            }
        }

        /// <summary>
        /// Returns null here, yet SetEditorValue dereferences it, so a subclass must supply a real
        /// editor before any of the reloading properties is set.
        /// </summary>
        protected virtual BaseEdit Editor
        {
            get { return null; }
        }

        /// <summary>
        /// Text stored in the INI for the current edit; subclasses can override it to format
        /// non-string values.
        /// </summary>
        protected virtual string ValueToSet
        {
            get { return Editor.EditValue.ToString(); }
        }

        protected PanelControl PanelEdit
        {
            get { return panelEdit; }
        }

        #endregion

        #region Конструкторы

        public EditSettingControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Методы Методы

        private void InitValue()
        {
            if (IniData == null || string.IsNullOrEmpty(SectionName) || string.IsNullOrEmpty(ParamName))
            {
                SetEditorValue(DefaultValue);
            }
            else
            {
                //Загружаем профиль контроллера
                KeyDataCollection deviceProfile = IniData[SectionName];
                if (deviceProfile != null && deviceProfile.Count > 0)
                {
                    // Reset is only offered when the key is actually stored in the section, not
                    // when the default is showing. For example, a section holding Speed=5 shows 5
                    // with reset enabled, while a missing Speed shows DefaultValue with reset
                    // disabled.
                    btnReset.Enabled = deviceProfile.ContainsKey(ParamName);

                    SetEditorValue(deviceProfile.ContainsKey(ParamName) ? deviceProfile[ParamName] : DefaultValue);

                    _initingValue = false;
                }
                else
                {
                    SetEditorValue(DefaultValue);
                }
            }
        }

        private void SetEditorValue(string value)
        {
            _initingValue = true;
            Editor.EditValue = ConvertInitValue(value);
            _initingValue = false;
        }

        /// <summary>
        /// Turns the INI string into the editor's value type; the base class passes the string
        /// through unchanged.
        /// </summary>
        protected virtual object ConvertInitValue(string value)
        {
            return value;
        }

        /// <summary>
        /// Nothing in this class subscribes this handler, so a subclass attaches it to its editor's
        /// change event.
        /// </summary>
        protected void OnEditValueChanged(object sender, EventArgs e)
        {
            if (IniData == null || _initingValue)
            {
                return;
            }
            
            KeyDataCollection deviceProfile = IniData[SectionName];
            if (deviceProfile == null)
            {
                IniData.Sections.AddSection(SectionName);
                deviceProfile = IniData[SectionName];
            }

            // Removing the key before adding it replaces any existing value instead of adding a
            // duplicate.
            if (deviceProfile.ContainsKey(ParamName))
            {
                deviceProfile.RemoveKey(ParamName);
            }

            deviceProfile.AddKey(ParamName, ValueToSet);

            btnReset.Enabled = true;

            if (ValueChanged != null)
            {
                ValueChanged();
            }
        }

        /// <summary>
        /// Raises ValueChanged only when a stored key was really removed, but disables the button
        /// in every case where IniData and the section exist.
        /// </summary>
        private void OnResetClick(object sender, EventArgs e)
        {
            if (IniData == null)
            {
                return;
            }
            
            KeyDataCollection deviceProfile = IniData[SectionName];
            if (deviceProfile == null)
            {
                return;
            }

            if (deviceProfile.ContainsKey(ParamName))
            {
                deviceProfile.RemoveKey(ParamName);
                SetEditorValue(DefaultValue);

                if (ValueChanged != null)
                {
                    ValueChanged();
                }
            }
            btnReset.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early on a repeat call, so the cleanup steps below run at most once.
            if (IsDisposed)
                return;

            if (disposing)
            {
                try
                {
                    // Failures during this pre-base cleanup are swallowed so that base disposal
                    // still happens.
                    Services.Visual.ClearBeforeBase(this);
                    _iniData = null;
                }
                catch
                {
                }
            }

            base.Dispose(disposing);

            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
                if (components != null)
                {
                    components.Dispose();
                }
            }
        }

        #endregion

        private void InitializeComponent()
        {
            this.labelControl = new DevExpress.XtraEditors.LabelControl();
            this.panelEdit = new DevExpress.XtraEditors.PanelControl();
            this.btnReset = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.panelEdit)).BeginInit();
            this.panelEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelControl
            // 
            this.labelControl.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelControl.Location = new System.Drawing.Point(0, 0);
            this.labelControl.MinimumSize = new System.Drawing.Size(110, 0);
            this.labelControl.Name = "labelControl";
            this.labelControl.Padding = new System.Windows.Forms.Padding(8);
            this.labelControl.Size = new System.Drawing.Size(110, 29);
            this.labelControl.TabIndex = 0;
            this.labelControl.Text = "Label";
            // 
            // panelEdit
            // 
            this.panelEdit.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelEdit.Location = new System.Drawing.Point(100, 0);
            this.panelEdit.Margin = new System.Windows.Forms.Padding(0);
            this.panelEdit.Name = "panelEdit";
            this.panelEdit.Padding = new System.Windows.Forms.Padding(5);
            this.panelEdit.Size = new System.Drawing.Size(303, 29);
            this.panelEdit.TabIndex = 2;
            // 
            // btnReset
            // 
            this.btnReset.Enabled = false;
            this.btnReset.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnReset.ImageOptions.ImageIndex = Images.GetImageIndex(Icons.Undo);
            this.btnReset.ImageOptions.ImageList = Images.ImageList;
            this.btnReset.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.TopCenter;
            this.btnReset.Location = new System.Drawing.Point(374, 0);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(29, 29);
            this.btnReset.TabIndex = 3;
            this.btnReset.ToolTip = "Вернуть значение";
            this.btnReset.Click += new System.EventHandler(this.OnResetClick);
            // 
            // EditBoolSettingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelEdit);
            this.Controls.Add(this.labelControl);
            this.Controls.Add(this.btnReset);
            this.Name = "EditBoolSettingControl";
            this.Size = new System.Drawing.Size(403, 29);
            ((System.ComponentModel.ISupportInitialize)(this.panelEdit)).EndInit();
            this.panelEdit.ResumeLayout(false);
            this.ResumeLayout(false);

            this.PerformLayout();
        }
    }
}
