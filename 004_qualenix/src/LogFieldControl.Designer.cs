using System.Windows.Forms;

namespace qualenix {
    partial class LogFieldControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonsPanel = new DevExpress.XtraEditors.PanelControl();
            this.unlockFieldButton = new DevExpress.XtraEditors.SimpleButton();
            this.controlsPanel = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.buttonsPanel)).BeginInit();
            this.buttonsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.controlsPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.buttonsPanel.Controls.Add(this.unlockFieldButton);
            this.buttonsPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonsPanel.Location = new System.Drawing.Point(480, 0);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(20, 20);
            this.buttonsPanel.TabIndex = 0;
            // 
            // unlockFieldButton
            // 
            this.unlockFieldButton.Dock = System.Windows.Forms.DockStyle.Top;
            this.unlockFieldButton.Image = global::qualenix.Properties.Resources.DropDown;
            this.unlockFieldButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.unlockFieldButton.Location = new System.Drawing.Point(0, 0);
            this.unlockFieldButton.Name = "unlockFieldButton";
            this.unlockFieldButton.Size = new System.Drawing.Size(20, 20);
            this.unlockFieldButton.TabIndex = 1;
            this.unlockFieldButton.Click += new System.EventHandler(this.unlockFieldButton_Click);
            // 
            // controlsPanel
            // 
            this.controlsPanel.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.controlsPanel.Appearance.Options.UseBackColor = true;
            this.controlsPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.controlsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlsPanel.Location = new System.Drawing.Point(0, 0);
            this.controlsPanel.Name = "controlsPanel";
            this.controlsPanel.Size = new System.Drawing.Size(480, 20);
            this.controlsPanel.TabIndex = 1;
            // 
            // DocumentButtonControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlsPanel);
            this.Controls.Add(this.buttonsPanel);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.MinimumSize = new System.Drawing.Size(0, 20);
            this.Name = "DocumentButtonControl";
            this.Size = new System.Drawing.Size(500, 20);
            ((System.ComponentModel.ISupportInitialize)(this.buttonsPanel)).EndInit();
            this.buttonsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.controlsPanel)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private DevExpress.XtraEditors.PanelControl buttonsPanel;
        private DevExpress.XtraEditors.SimpleButton unlockFieldButton;
        private DevExpress.XtraEditors.PanelControl controlsPanel;
    }
}
