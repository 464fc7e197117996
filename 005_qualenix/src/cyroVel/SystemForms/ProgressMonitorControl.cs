/*
 * Shows running Progress objects as a tree under one root node, with a caption column, a percent
 * bar column and a close-button column. The constructor subscribes to
 * ProgressProvider.OnCreateProgress and moves each new Progress onto the main form's thread, where
 * addProgress appends a node under its parent's node or under the root and records it in the
 * static map. Each Progress's state event then updates or removes its node on the main
 * synchronization context and, for top-level tasks, calls setRootValue, which recomputes the
 * root's average and raises OnStep. The close button disposes the selected Progress, or every
 * Progress, and the host form hides instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList.Nodes;
using qualenix;

namespace cyroVel.SystemForms
{
    
    /// <summary>
    /// Класс UserControl для запуска задач
    /// </summary>
    /// 
    public class ProgressMonitorControl : QualenixControl {
        /// <summary>
        /// Static, so every instance of the control shares it. Each Progress maps to its node, and
        /// the entry is removed when that Progress reports state after being disposed;
        /// getProgressNode and Stop read from it.
        /// </summary>
        private static Dictionary<Progress, TreeListNode> map = new Dictionary<Progress, TreeListNode>();

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraTreeList.TreeList treeList1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn progress;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn close;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemMarqueeProgressBar repositoryItemMarqueeProgressBar1;

        /// <summary>
        /// Raised by setRootValue with the root caption, the average percent and the number of task
        /// nodes.
        /// </summary>
        internal event ProgressStepEvent OnStep; 

        public override int ImageIndex {
            get {
                return Images.getIndex(Icons.QualenixMonitor);
            }
        }

        /// <summary>
        /// Корневой узел дерева задач
        /// </summary>
        private TreeListNode RootNode{
            get {
                // Reading RootNode creates the root on first access while the tree is empty, so
                // any code that reads it can add a node.
                if (treeList1.Nodes.Count == 0) {
                    // Values for the caption, progress and close columns. The -1 parent makes this
                    // a top-level node.
                    TreeListNode node = treeList1.AppendNode(new object[] { "Все процессы", "0", "", "" }, -1);
                    node.Expanded = true;
                    node.ImageIndex = node.SelectImageIndex = Images.getIndex(Icons.QualenixMonitor);
                }
                return treeList1.Nodes[0];
            }
        }

        public ProgressMonitorControl() {
            InitializeComponent();
                        
            repositoryItemButtonEdit1.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(repositoryItemButtonEdit1_ButtonClick);            
            treeList1.SelectImageList = (Common.CheckParam("Вид/Крупные иконки в проводнике", false))?Images.ImageList32:Images.ImageList;

            // The event can fire on any thread, and Invoke runs addProgress synchronously on the
            // main form's UI thread.
            ProgressProvider.OnCreateProgress += (object progress) => {
                Common.MainForm.Invoke(new MethodInvoker(()=>{ addProgress(progress as Progress); }));
            };            
            //Необходимо что бы при разрешенной наненсении имени формы на таб, название мониторинга не затиралось.
            Text = "Задачи";
        }

        /// <summary>
        /// Метод добавляет в дерево задач новый процесс
        /// </summary>
        /// <param name="progress">Процесс</param>
        internal void addProgress(Progress progress) {
            if (IsDisposed) return;

            lock (treeList1) {
                TreeListNode node;
                // A nested task goes under its parent's node only when that parent is already in
                // the map. Otherwise it goes under the root, and this includes a parent that was
                // never added or was already removed.
                if ((progress.Parent != null) && map.TryGetValue(progress.Parent, out node)) {
                }
                else {
                    node = RootNode;
                }
                // The Progress is passed as the node's tag. The close-button handler later reads
                // it back from node.Tag.
                node = treeList1.AppendNode(progress, node, progress);
                node.ImageIndex = node.SelectImageIndex = progress.ImageIndex;
                node.SetValue(0, progress.Caption);

                RootNode.Expanded = true;
                // Dictionary.Add throws ArgumentException if the same Progress is added twice.
                map.Add(progress, node);

                progress.OnProgressState += (p) => {
                    if (IsDisposed) return;
                    // Send runs synchronously on the main context with p as its state. The node is
                    // looked up again because an earlier event may already have removed it.
                    Utils.MainSynchronizationContext.Send((sender) => {
                        Progress progress1 = sender as Progress;
                        TreeListNode node1 = getProgressNode(progress1);
                        if (node1 == null) return;
                        TreeListNode parentNode = node1.ParentNode;
                        if (progress.IsDisposed) {
                            map.Remove(progress1);
                            treeList1.DeleteNode(node1);
                        }
                        else {
                            // For example, Caption "Copy", Value 3 and Max 10 show as "Copy:
                            // 3/10", and column 1 takes StepValue for the bar.
                            node1.SetValue(0, progress1.Caption + ": " + progress1.Value + "/" + progress1.Max);
                            node1.SetValue(1, progress1.StepValue);
                        }
                        // Nested task changes don't feed the root average, so the root is
                        // recomputed only for removals and top-level tasks.
                        if ((progress1.IsDisposed || parentNode == RootNode)) setRootValue();
                    }, p);
                };
            }
        }

        /// <summary>
        /// Averages the int values in column 1 of the top-level nodes, using integer division. A
        /// non-int value adds nothing but still counts in the divisor, so 40, 80 and one string
        /// give (40+80)/3 = 40. The root caption copies the first child's text, or shows "Нет
        /// задач" with 0 when the root has no children.
        /// </summary>
        private void setRootValue() {
            lock (treeList1) {
                int count = 0;
                foreach (TreeListNode node in RootNode.Nodes) {
                    object val = node.GetValue(1);
                    if ((val != null) && (val is int)) {
                        count += (int)val;
                    }
                }
                if (RootNode.Nodes.Count > 0) {
                    RootNode.SetValue(0, RootNode.Nodes[0].GetDisplayText(0));
                    count = count / RootNode.Nodes.Count;
                }
                else {
                    RootNode.SetValue(0, "Нет задач");
                }
                RootNode.SetValue(1, (int)(count));
                // The handler is copied to a local so a concurrent unsubscribe can't null it
                // between the check and the call.
                ProgressStepEvent ev = OnStep;
                if (ev != null) {
                    String ss = RootNode.GetDisplayText(0);
                    // AllNodesCount includes nested nodes, and the minus one removes only the
                    // root.
                    ev(ss, (int)(count), (int)treeList1.AllNodesCount - 1);
                }
            }
        }

        /// <summary>
        /// Возвращает элемент дерева для заданного процесса
        /// </summary>
        /// <param name="p">Процесс</param>
        /// <returns>Дерево</returns>
        private TreeListNode getProgressNode(Progress p) {
            TreeListNode node;
            // Leaves node null when the Progress isn't mapped, so callers must check for null.
            map.TryGetValue(p, out node);
            return node;
        }

        /// <summary>
        /// Останавливает работу всех процессов
        /// </summary>
        internal void Stop() {
            // Iterates over a snapshot of the keys, so the loop isn't disturbed if the map changes
            // while Progress objects are disposed.
            foreach (Progress p in new List<Progress>(map.Keys)) {
                p.Dispose();
            }
        }

        /// <summary>
        /// Обработчик нажатия кнопки остановки на контроле прогресса
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Данные нажатия</param>
        private void repositoryItemButtonEdit1_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e) {
            // The finally block shows HostForm again on every path, including the early return
            // before Hide and a declined confirmation.
            try {
                if (!RootNode.HasChildren) return;
                HostForm.Hide();
                if (!Dialog.Confirm("Остановить?")) return;
                // Uses the selection first, then the focused node. A node without a Tag, such as
                // the root, or no node at all stops every task.
                TreeListNode node = ((treeList1.Selection.Count > 0) ? treeList1.Selection[0] : treeList1.FocusedNode);
                if ((node == null) || (node.Tag == null)) {
                    Stop();
                }
                else {
                    (node.Tag as Progress).Dispose();
                    // Clears the Tag so the node no longer refers to the disposed Progress.
                    node.Tag = null;
                }
            }
            finally {
                HostForm.Show();
            }            
        }

        /// <summary>
        /// Обработчик изменения жирующей формы. Необходим для корректного скрытия, а не закрытия
        /// данной формы по нажатию кнопки "Х"
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Данные формы</param>
        private void ProgressMonitorControl_ParentChanged(object sender, EventArgs e) {
            if (HostForm != null) {
                // Saves the layout, hides the form and cancels the close, so the form and this
                // control stay alive and can be shown again.
                HostForm.FormClosing += new FormClosingEventHandler((s, a) => {                    
                    Common.SaveFormLayout(HostForm);
                    HostForm.Visible = false;
                    a.Cancel = true;

                });
            }
        }

        private void treeList1_VisibleChanged(object sender, EventArgs e) {
            if ((HostForm == null) || IsDisposed) return;
            // Changing visibility of the tree also restores a minimized or maximized host form to
            // the normal state.
            if (HostForm.WindowState != FormWindowState.Normal) {
                HostForm.WindowState = FormWindowState.Normal;
            }
        }

        private void ProgressMonitorControl_VisibleChanged(object sender, EventArgs e) {
            if (!DesignMode && Visible) {
                // Rereads the icon-size setting each time the control becomes visible, so a
                // changed setting takes effect without recreating it.
                treeList1.SelectImageList = (Common.CheckParam("Вид/Крупные иконки в проводнике", false)) ? Images.ImageList32 : Images.ImageList;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Columns are added in the order caption, progress bar, close button. SetValue(0) and
        /// SetValue(1) elsewhere depend on that order.
        /// </summary>
        private void InitializeComponent() {
            this.treeList1 = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.progress = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemProgressBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.close = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemButtonEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.repositoryItemMarqueeProgressBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemMarqueeProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMarqueeProgressBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // treeList1
            // 
            this.treeList1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.treeList1.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.progress,
            this.close});
            this.treeList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeList1.Location = new System.Drawing.Point(0, 0);
            this.treeList1.MinimumSize = new System.Drawing.Size(200, 150);
            this.treeList1.Name = "treeList1";
            this.treeList1.OptionsView.ShowHorzLines = false;
            this.treeList1.OptionsView.ShowIndicator = false;
            this.treeList1.OptionsView.ShowRoot = false;
            this.treeList1.OptionsView.ShowSummaryFooter = true;
            this.treeList1.OptionsView.ShowVertLines = false;
            this.treeList1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemProgressBar1,
            this.repositoryItemButtonEdit1,
            this.repositoryItemMarqueeProgressBar1});
            this.treeList1.Size = new System.Drawing.Size(459, 598);
            this.treeList1.TabIndex = 0;
            this.treeList1.VertScrollVisibility = DevExpress.XtraTreeList.ScrollVisibility.Always;
            this.treeList1.VisibleChanged += new System.EventHandler(this.treeList1_VisibleChanged);
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.AppearanceHeader.Options.UseTextOptions = true;
            this.treeListColumn1.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.treeListColumn1.Caption = "Задача";
            this.treeListColumn1.FieldName = "name";
            this.treeListColumn1.MinWidth = 100;
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.OptionsColumn.AllowFocus = false;
            this.treeListColumn1.OptionsColumn.AllowMove = false;
            this.treeListColumn1.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn1.OptionsColumn.AllowSize = false;
            this.treeListColumn1.OptionsColumn.AllowSort = false;
            this.treeListColumn1.OptionsColumn.ReadOnly = true;
            this.treeListColumn1.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn1.SummaryFooter = DevExpress.XtraTreeList.SummaryItemType.Count;
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            this.treeListColumn1.Width = 191;
            // 
            // progress
            // 
            this.progress.AppearanceHeader.Options.UseTextOptions = true;
            this.progress.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.progress.Caption = "%";
            this.progress.ColumnEdit = this.repositoryItemProgressBar1;
            this.progress.FieldName = "treeListColumn2";
            this.progress.Name = "progress";
            this.progress.OptionsColumn.AllowFocus = false;
            this.progress.OptionsColumn.AllowMove = false;
            this.progress.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.progress.OptionsColumn.AllowSize = false;
            this.progress.OptionsColumn.AllowSort = false;
            this.progress.OptionsColumn.FixedWidth = true;
            this.progress.OptionsColumn.ReadOnly = true;
            this.progress.OptionsColumn.ShowInCustomizationForm = false;
            this.progress.Visible = true;
            this.progress.VisibleIndex = 1;
            this.progress.Width = 100;
            // 
            // repositoryItemProgressBar1
            // 
            this.repositoryItemProgressBar1.AutoHeight = true;
            this.repositoryItemProgressBar1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.repositoryItemProgressBar1.EditValueChangedDelay = 100;
            this.repositoryItemProgressBar1.EndColor = System.Drawing.Color.Red;
            this.repositoryItemProgressBar1.Name = "repositoryItemProgressBar1";
            this.repositoryItemProgressBar1.NullText = "eee";
            this.repositoryItemProgressBar1.ReadOnly = true;
            this.repositoryItemProgressBar1.ShowTitle = true;
            this.repositoryItemProgressBar1.StartColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.repositoryItemProgressBar1.Step = 0;
            // 
            // close
            // 
            this.close.AppearanceHeader.Options.UseTextOptions = true;
            this.close.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.close.Caption = " ";
            this.close.ColumnEdit = this.repositoryItemButtonEdit1;
            this.close.FieldName = "close";
            this.close.MinWidth = 16;
            this.close.Name = "close";
            this.close.OptionsColumn.AllowMove = false;
            this.close.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.close.OptionsColumn.AllowSize = false;
            this.close.OptionsColumn.AllowSort = false;
            this.close.OptionsColumn.FixedWidth = true;
            this.close.OptionsColumn.ShowInCustomizationForm = false;
            this.close.Visible = true;
            this.close.VisibleIndex = 2;
            this.close.Width = 30;
            // 
            // repositoryItemButtonEdit1
            // 
            this.repositoryItemButtonEdit1.AutoHeight = false;
            this.repositoryItemButtonEdit1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.repositoryItemButtonEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Close)});
            this.repositoryItemButtonEdit1.Name = "repositoryItemButtonEdit1";
            this.repositoryItemButtonEdit1.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // repositoryItemMarqueeProgressBar1
            // 
            this.repositoryItemMarqueeProgressBar1.Name = "repositoryItemMarqueeProgressBar1";
            // 
            // ProgressMonitorControl
            // 
            this.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeList1);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ProgressMonitorControl";
            this.Size = new System.Drawing.Size(459, 598);
            this.ParentChanged += new System.EventHandler(this.ProgressMonitorControl_ParentChanged);
            this.VisibleChanged += new System.EventHandler(this.ProgressMonitorControl_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMarqueeProgressBar1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
