/*
 * Shows a class's objects as a list on the left and, for the focused one, its default view in the
 * right panel. The focused list entry is the RunContext that Save, the save-button flags and
 * new-object parenting all act on. Init subscribes to the class's change and new-object events so
 * the list is refreshed, and Dispose unsubscribes them. Selecting another entry offers to save the
 * editor being left, runs the new item's view into the right panel and then disposes the old
 * editor.
 */
using System;
using System.Windows.Forms;
using qualenix;

namespace qualenix.Visual.Grid
{
    public class ObjectStructureControl : DataViewControl
    {
        private System.ComponentModel.IContainer components;
        private CheckBoxControl checkBoxControl1;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;

        public override bool ShowStandartToolButtons { get { return false; } }
        public override Item RunContext { get { return checkBoxControl1.FocusedValue as Item; } }
        /// <summary>
        /// Save is offered only for items with access above R, and enabled only while the item has
        /// unsaved changes.
        /// </summary>
        public override bool Save_Visible { get { return RunContext != null && RunContext.AccessLevel > AccessLevel.R; } }
        public override bool Save_Enabled { get { return RunContext != null && RunContext.IsChanged; } }
        public ObjectStructureControl() { InitializeComponent(); }
        public ObjectStructureControl(Control parent, Item item)
            : this()
        {
            Init(parent, item);
        }

        /// <summary>
        /// переопределение инициализации
        /// </summary>
        protected override void Init(Control parent, Item runable)
        {
            // Class is read only after base.Init has run.
            base.Init(parent, runable);
            Class.OnChangeClass += Class_OnChangeClass;
            Class.OnChangeData += Class_OnChangeData;
            Class.OnNewObject += Class_OnNewObject;
            checkBoxControl1.UseSearch = false;
            checkBoxControl1.Init(Class.ObjectList.Objects, null);
        }
        /// <summary>
        /// обновление объектов
        /// </summary>
        private void UpdateObjectList()
        {
            checkBoxControl1.Update(Class.ObjectList.Objects);
        }

        /// <summary>
        /// перезагрузка
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            // The focused item is captured before Init rebuilds the list, so it can be refocused
            // afterwards.
            Item temp = RunContext;
            checkBoxControl1.Init(Class.ObjectList.Objects, null);
            // A freshly created object takes focus over the earlier one, and NewSubItem is cleared
            // so this happens only once.
            if (Class.NewSubItem != null && Class.NewSubItem is Object)
            {
                checkBoxControl1.FocusItem(Class.NewSubItem);
                Class.NewSubItem = null;
                return;
            }
            if (temp != null && !temp.IsDisposed)
                checkBoxControl1.FocusItem(temp);
        }
        /// <summary>
        /// сохранение данных
        /// </summary>
        public override void Save()
        {
            if (RunContext != null)
                RunContext.Save();
            SetControls();
        }
        #region события
        void Class_OnNewObject(Object sender)
        {
            // The new object is parented to the focused entry, or to null when that entry is not
            // an Object.
            sender.setParent(RunContext as Object);
        }
        void Class_OnChangeData(Class sender)
        {
            UpdateObjectList();
        }
        void Class_OnChangeClass(Class sender)
        {
            UpdateObjectList();
        }
        private void checkBoxControl1_OnSelect(object sender)
        {
            // Before switching, offer to save unsaved changes in the object of the editor now
            // shown. Panel2 is expected to hold a single QualenixControl at index 0.
            if (splitContainerControl1.Panel2.Controls.Count > 0)
            {
                Object o = (splitContainerControl1.Panel2.Controls[0] as QualenixControl).Object;
                if (o != null && o.IsChanged && Dialog.Confirm("Сохранить изменения в '" + o.Label + "'?"))
                    o.Save();
            }
            SetControls();
            Control nc = null;
            // The old editor is taken before Run adds the new view; disposing it afterwards
            // removes it from Panel2, and with no RunContext no new view replaces it.
            if (splitContainerControl1.Panel2.Controls.Count > 0)
                nc = splitContainerControl1.Panel2.Controls[0];
            // The view is run into Panel2; an object's editor starts hidden, its host shows it.
            Control view = RunContext == null ? null : RunContext.Run(splitContainerControl1.Panel2, (RunContext as QualenixItem).DefaultView) as Control;
            if (view != null)
                view.Visible = true;
            if (nc != null)
                nc.Dispose();
        }
        #endregion

        #region компоненты
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            // Unhooking before base disposal stops the class from calling into this control after
            // it is gone.
            if (disposing && Class != null)
            {
                Class.OnChangeClass -= Class_OnChangeClass;
                Class.OnChangeData -= Class_OnChangeData;
                Class.OnNewObject -= Class_OnNewObject;
            }
            base.Dispose(disposing);
            if (disposing && components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.checkBoxControl1 = new CheckBoxControl();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridToolBar1
            // 
            this.gridToolBar1.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.gridToolBar1.Appearance.Options.UseBackColor = true;
            this.gridToolBar1.Location = new System.Drawing.Point(0, 431);
            this.gridToolBar1.LookAndFeel.SkinName = "Caramel";
            this.gridToolBar1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.gridToolBar1.Size = new System.Drawing.Size(951, 26);
            // 
            // checkBoxControl1
            // 
            this.checkBoxControl1.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxControl1.Appearance.Options.UseBackColor = true;
            this.checkBoxControl1.CheckMode = false;
            this.checkBoxControl1.CheckOnSelect = true;
            this.checkBoxControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxControl1.GroupByOwner = true;
            this.checkBoxControl1.IgnoreSingleLevels = false;
            this.checkBoxControl1.Location = new System.Drawing.Point(0, 0);
            this.checkBoxControl1.LookAndFeel.SkinName = "Caramel";
            this.checkBoxControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.checkBoxControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.checkBoxControl1.MinimumSize = new System.Drawing.Size(10, 100);
            this.checkBoxControl1.Name = "checkBoxControl1";
            this.checkBoxControl1.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.checkBoxControl1.Service_Visible = false;
            this.checkBoxControl1.Size = new System.Drawing.Size(260, 457);
            this.checkBoxControl1.TabIndex = 0;
            this.checkBoxControl1.TabStop = true;
            this.checkBoxControl1.UseGroupCheck = true;
            this.checkBoxControl1.ViewContext = null;
            this.checkBoxControl1.OnSelect += new SenderOnly(this.checkBoxControl1_OnSelect);
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel1;
            this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl1.Name = "splitContainerControl1";
            this.splitContainerControl1.Panel1.Controls.Add(this.checkBoxControl1);
            this.splitContainerControl1.Panel1.Text = "Panel1";
            this.splitContainerControl1.Panel2.Text = "Panel2";
            this.splitContainerControl1.Size = new System.Drawing.Size(951, 457);
            this.splitContainerControl1.SplitterPosition = 260;
            this.splitContainerControl1.TabIndex = 1;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // ObjectStructureControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl1);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ObjectStructureControl";
            this.Size = new System.Drawing.Size(951, 457);
            this.Controls.SetChildIndex(this.gridToolBar1, 0);
            this.Controls.SetChildIndex(this.splitContainerControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

      }
}
