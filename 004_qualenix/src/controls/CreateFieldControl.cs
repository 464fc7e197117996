/*
 * A small field-creation editor with four inputs: a label combo, a name box, a type picker and a
 * table checkbox. Typing or choosing a label fills the name automatically until the user presses a
 * key in the name box. Checking the table box disables the type picker, and the type is then
 * reported as empty. The public properties read the editors live, and FieldDescription packs them
 * into one object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using qualenix;
using telveTor.Branding;

namespace qualenix.Controls
{
    public class CreateFieldControl: QualenixControl
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl lc;
        private DevExpress.XtraEditors.ButtonEdit beType;
        private DevExpress.XtraEditors.CheckEdit ceUseTab;
        private DevExpress.XtraEditors.TextEdit teName;
        private DevExpress.XtraEditors.ComboBoxEdit cbLabel;
        private DevExpress.XtraLayout.LayoutControlGroup lcg;
        private DevExpress.XtraLayout.LayoutControlItem lciLabel;
        private DevExpress.XtraLayout.LayoutControlItem lciName;
        private DevExpress.XtraLayout.LayoutControlItem lciUseTab;
        private DevExpress.XtraLayout.LayoutControlItem lciType;

        /// <summary>
        /// A new FieldDescription is built from the current editor values on every read.
        /// </summary>
        internal FieldDescription FieldDescription
        {
            get
            {
                return new FieldDescription(FieldName, FieldLabel, FieldType, FieldTable);
            }
        }

        public string FieldLabel { get { return cbLabel.Text; } }
        public string FieldName
        {
            get { return Utils.CorrectFieldName(teName.Text); }
        }
        /// <summary>
        /// Returns empty while the table checkbox is checked, because SetControls disables beType
        /// then.
        /// </summary>
        public string FieldType { get { return beType.Enabled ? beType.Text : string.Empty; } }

        public bool FieldTable { get { return ceUseTab.Checked; } }

        /// <summary>
        /// Preset labels offered in the combo; selecting one puts its Name into the name box.
        /// </summary>
        public CreateFieldControl()
        {
            InitializeComponent();
            cbLabel.Properties.Items.Add(new DefaultField("name", "Наименование"));
            cbLabel.Properties.Items.Add(new DefaultField("Дата", "Дата", "DateTime"));
            cbLabel.Properties.Items.Add(new DefaultField("notes", "Описание", "Memo"));
            cbLabel.Properties.Items.Add(new DefaultField("Номер", "№", "Counter"));
            cbLabel.Properties.Items.Add(new DefaultField("Owner", "Владелец", "User"));
        }

        protected override void SetControls()
        {
            base.SetControls();
            // Keeps the type picker enabled exactly when the table box is unchecked.
            beType.Enabled = !ceUseTab.Checked;
        }

        private void ceUseTab_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Starts true and is only ever set to false, by teName_KeyDown. After the user types in
        /// the name box, label changes never overwrite the name again.
        /// </summary>
        bool autocorrect = true;
        /// <summary>
        /// A selected preset supplies its Name. Otherwise the name is built from the label text,
        /// passing the negation of the branding flag FullFieldNames.
        /// </summary>
        private void cbLabel_TextChanged(object sender, EventArgs e)
        {
            if(!autocorrect) return;
            DefaultField df = cbLabel.SelectedItem as DefaultField;
            string nm;
            if(df != null)
            {
                nm = df.Name;
            } else
            {
                nm = Utils.BuildFieldName(cbLabel.Text, !Branding.GlobalBranding.FullFieldNames);
            }
            teName.Text = nm;
        }

        private void beType_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // A null or empty result from the dialog leaves the current type text unchanged.
            string type = Dialog.SelectType(null);
            if(string.IsNullOrEmpty(type)) return;
            beType.Text = type;
        }

        private void cbLabel_SelectedValueChanged(object sender, EventArgs e)
        {
            if(!autocorrect) return;
            DefaultField df = cbLabel.SelectedItem as DefaultField;
            if(df != null)
            {
                teName.Text = df.Name;
                // Unchecking the table box raises CheckedChanged, which re-enables the type picker
                // through SetControls.
                ceUseTab.CheckState = CheckState.Unchecked;
            }
        }

        private void CreateFieldControl_VisibleChanged(object sender, EventArgs e)
        {
            // Runs on every visibility change, hiding included.
            cbLabel.Focus();
        }

        private void teName_KeyDown(object sender, KeyEventArgs e)
        {
            autocorrect = false;
        }

        /// <summary>
        /// Returns early once disposed, so a repeated Dispose call does not dispose components
        /// twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            if (disposing && components != null)
            {
                components.Dispose();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Lays out the editors, wires the handlers above, and limits the control to 95 pixels high
        /// and 300 to 600 pixels wide.
        /// </summary>
        private void InitializeComponent()
        {
            this.lc = new DevExpress.XtraLayout.LayoutControl();
            this.beType = new DevExpress.XtraEditors.ButtonEdit();
            this.ceUseTab = new DevExpress.XtraEditors.CheckEdit();
            this.teName = new DevExpress.XtraEditors.TextEdit();
            this.cbLabel = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lcg = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lciLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciName = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciUseTab = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciType = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.lc)).BeginInit();
            this.lc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceUseTab.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciUseTab)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciType)).BeginInit();
            this.SuspendLayout();
            // 
            // lc
            // 
            this.lc.Controls.Add(this.beType);
            this.lc.Controls.Add(this.ceUseTab);
            this.lc.Controls.Add(this.teName);
            this.lc.Controls.Add(this.cbLabel);
            this.lc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lc.Location = new System.Drawing.Point(0, 0);
            this.lc.Name = "lc";
            this.lc.Root = this.lcg;
            this.lc.Size = new System.Drawing.Size(300, 95);
            this.lc.TabIndex = 5;
            this.lc.Text = "lc";
            // 
            // beType
            // 
            this.beType.Location = new System.Drawing.Point(46, 60);
            this.beType.Name = "beType";
            this.beType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.beType.Size = new System.Drawing.Size(193, 20);
            this.beType.StyleController = this.lc;
            this.beType.TabIndex = 7;
            this.beType.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.beType_ButtonClick);
            // 
            // ceUseTab
            // 
            this.ceUseTab.Location = new System.Drawing.Point(243, 60);
            this.ceUseTab.Name = "ceUseTab";
            this.ceUseTab.Properties.Caption = "Таб.";
            this.ceUseTab.Size = new System.Drawing.Size(45, 19);
            this.ceUseTab.StyleController = this.lc;
            this.ceUseTab.TabIndex = 6;
            this.ceUseTab.CheckedChanged += new System.EventHandler(this.ceUseTab_CheckedChanged);
            // 
            // teName
            // 
            this.teName.Location = new System.Drawing.Point(46, 36);
            this.teName.Name = "teName";
            this.teName.Size = new System.Drawing.Size(242, 20);
            this.teName.StyleController = this.lc;
            this.teName.TabIndex = 5;
            this.teName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.teName_KeyDown);
            // 
            // cbLabel
            // 
            this.cbLabel.Location = new System.Drawing.Point(46, 12);
            this.cbLabel.Name = "cbLabel";
            this.cbLabel.Properties.AllowMouseWheel = false;
            this.cbLabel.Properties.AutoComplete = false;
            this.cbLabel.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbLabel.Size = new System.Drawing.Size(242, 20);
            this.cbLabel.StyleController = this.lc;
            this.cbLabel.TabIndex = 4;
            this.cbLabel.SelectedValueChanged += new System.EventHandler(this.cbLabel_SelectedValueChanged);
            this.cbLabel.TextChanged += new System.EventHandler(this.cbLabel_TextChanged);
            // 
            // lcg
            // 
            this.lcg.CustomizationFormText = "lcg";
            this.lcg.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.lcg.GroupBordersVisible = false;
            this.lcg.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.lciLabel,
            this.lciName,
            this.lciUseTab,
            this.lciType});
            this.lcg.Location = new System.Drawing.Point(0, 0);
            this.lcg.Name = "lcg";
            this.lcg.Size = new System.Drawing.Size(300, 95);
            this.lcg.Text = "lcg";
            this.lcg.TextVisible = false;
            // 
            // lciLabel
            // 
            this.lciLabel.Control = this.cbLabel;
            this.lciLabel.CustomizationFormText = "Лэйбл";
            this.lciLabel.Location = new System.Drawing.Point(0, 0);
            this.lciLabel.Name = "lciLabel";
            this.lciLabel.Size = new System.Drawing.Size(280, 24);
            this.lciLabel.Text = "Лэйбл";
            this.lciLabel.TextSize = new System.Drawing.Size(30, 13);
            // 
            // lciName
            // 
            this.lciName.Control = this.teName;
            this.lciName.CustomizationFormText = "Имя";
            this.lciName.Location = new System.Drawing.Point(0, 24);
            this.lciName.Name = "lciName";
            this.lciName.Size = new System.Drawing.Size(280, 24);
            this.lciName.Text = "Имя";
            this.lciName.TextSize = new System.Drawing.Size(30, 13);
            // 
            // lciUseTab
            // 
            this.lciUseTab.Control = this.ceUseTab;
            this.lciUseTab.CustomizationFormText = "Таб.";
            this.lciUseTab.Location = new System.Drawing.Point(231, 48);
            this.lciUseTab.MaxSize = new System.Drawing.Size(49, 23);
            this.lciUseTab.MinSize = new System.Drawing.Size(49, 23);
            this.lciUseTab.Name = "lciUseTab";
            this.lciUseTab.Size = new System.Drawing.Size(49, 27);
            this.lciUseTab.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciUseTab.Text = "Таб.";
            this.lciUseTab.TextSize = new System.Drawing.Size(0, 0);
            this.lciUseTab.TextToControlDistance = 0;
            this.lciUseTab.TextVisible = false;
            // 
            // lciType
            // 
            this.lciType.Control = this.beType;
            this.lciType.CustomizationFormText = "Тип";
            this.lciType.Location = new System.Drawing.Point(0, 48);
            this.lciType.Name = "lciType";
            this.lciType.Size = new System.Drawing.Size(231, 27);
            this.lciType.Text = "Тип";
            this.lciType.TextSize = new System.Drawing.Size(30, 13);
            // 
            // CreateFieldControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lc);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.MaximumSize = new System.Drawing.Size(600, 95);
            this.MinimumSize = new System.Drawing.Size(300, 95);
            this.Name = "CreateFieldControl";
            this.Size = new System.Drawing.Size(300, 95);
            this.VisibleChanged += new System.EventHandler(this.CreateFieldControl_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.lc)).EndInit();
            this.lc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.beType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceUseTab.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciUseTab)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciType)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }

    #region .  Support  .

    /// <summary>
    /// A preset label for the combo; ToString returns Label, which is the text the combo shows.
    /// Type stays empty when the two-argument constructor is used.
    /// </summary>
    internal class DefaultField
    {
        internal string Name = string.Empty;
        internal string Label = string.Empty;
        internal string Type = string.Empty;

        public DefaultField(string name, string label)
        {
            Name = name;
            Label = label;
        }

        public DefaultField(string name, string label, string type): this(name, label)
        {
            Type = type;
        }

        public override string ToString()
        {
            return Label;
        }
    }

    #endregion
}
