/*
 * Provides a base user control that shows itself on a QualenixForm and takes its caption, icon,
 * class, object and field from the Item set in ViewContext. The host form is looked up lazily
 * through HostForm and then cached, and when that form closes this control's Close runs. State
 * changes such as NeedSave, a context Changed event or Save all end in SetControls, which reaches
 * the host form only while this control is the form's active control. The control also shows wait
 * panels centred over itself, sets error and warning marks through the host form, asks whether to
 * save before closing, and opens itself in a form in several ways. Dispose removes every
 * subscription it made and releases the resources it owns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using DevExpress.Utils.Controls;

namespace qualenix
{
    public class QualenixControl : DevExpress.XtraEditors.XtraUserControl, IXtraResizableControl
    {
        public QualenixControl()
        {
            // The full type name is stored here because ShowForm later passes AccessibleName to
            // ViewForm.AddControl as the key for this control.
            AccessibleName = GetType().ToString();
            InitializeComponent();
         
             // The bold font is 1.5 times the base size when the checked setting is true, so 8.25
             // becomes 12.375. The setting defaults to false.
             float size = Font.Size;

            if (Common.CheckParam("Рабочий стол/Крупный шрифт", false))
                size *= 1.5f;

            // BoldFont belongs to this control and is disposed in Dispose.
            BoldFont = new Font(Font.FontFamily, size, FontStyle.Bold);

            Visible = true;
            TabStop = true;
        }

        /// <summary>
        /// Uses a fixed default description.
        /// </summary>
        protected DevExpress.XtraWaitForm.ProgressPanel ShowWait()
        {
            return ShowWait("загрузка данных...");
        }

        /// <summary>
        /// Every call makes a new panel. The caller either passes the returned panel to
        /// EndWait(sender) or calls EndWait(), which disposes only the first panel it finds.
        /// </summary>
        protected DevExpress.XtraWaitForm.ProgressPanel ShowWait(string description)
        {
            DevExpress.XtraWaitForm.ProgressPanel progressPanel1 = new DevExpress.XtraWaitForm.ProgressPanel();
            progressPanel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            progressPanel1.Caption = "Подождите";
            progressPanel1.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            progressPanel1.Description = description;
            progressPanel1.Name = "progressPanel1";
            progressPanel1.ShowCaption = true;
            progressPanel1.TabStop = false;
            progressPanel1.Text = "progressPanel1";
            progressPanel1.BackColor = Color.Yellow;
            progressPanel1.ImageHorzOffset = 30;

            progressPanel1.Appearance.BackColor = Color.Yellow;
            progressPanel1.Appearance.Options.UseBackColor = true;

            // SetWaitPosition both centres the panel and parents it to this control, so it has to
            // run before Show for the panel to appear inside this control.
            SetWaitPosition(progressPanel1);

            // The panel's own BackColor ends up matching this control, while Appearance.BackColor
            // stays yellow.
            progressPanel1.BackColor = this.BackColor;
           
            progressPanel1.Show();
            
            // BringToFront keeps the panel above the docked children that were already in
            // Controls.
            progressPanel1.BringToFront();

            return progressPanel1;
        }

        /// <summary>
        /// Centring uses integer division. A 308x266 control and a 246x73 panel give top (266-73)/2
        /// = 96 and left (308-246)/2 = 31. The values go negative when the panel is larger than the
        /// control. SizeChanged calls this again so the panel re-centres on resize.
        /// </summary>
        void SetWaitPosition(DevExpress.XtraWaitForm.ProgressPanel sender)
        {
            if (sender == null || sender.IsDisposed)
                return;

            int top = (Height - sender.Height) / 2;
            int left = (Width - sender.Width) / 2;

            sender.Top = top;
            sender.Left = left;
            
            {
                sender.Parent = this;
            }


        }

        /// <summary>
        /// The break is needed because Dispose removes the panel from Controls while the loop is
        /// still enumerating it. As a result, only one panel goes per call, and several panels need
        /// several calls.
        /// </summary>
        protected void EndWait()
        {
            foreach (Control cnt in Controls)
                if (cnt is DevExpress.XtraWaitForm.ProgressPanel)
                {
                    cnt.Dispose();
                    break;
                }
        }

        protected void EndWait(DevExpress.XtraWaitForm.ProgressPanel sender)
        {
            // A null or already disposed panel is ignored, so ending the same wait twice does
            // nothing.
            if (sender == null || sender.IsDisposed)
                return;

            sender.Dispose();
        }

        bool CheckControlAndHostForm(Control ctrl)
        {
            // Returns true when no mark can be shown: there is no host form, the form is hidden or
            // disposed, or the control is null, hidden or disposed. Callers return early when it
            // is true.
            return HostForm == null || !HostForm.Visible || HostForm.IsDisposed || ctrl == null || !ctrl.Visible || ctrl.IsDisposed;
        }

        protected void SetError(Control ctrl, string err)
        {
            if (CheckControlAndHostForm(ctrl)) return;

            string old_s = HostForm.prvError.GetError(ctrl);
            
            
            
            // The provider is written only when the text differs from what it already holds for
            // the control.
            if (old_s != err)
                HostForm.prvError.SetError(ctrl, err);
        }

        protected void SetWarning(Control ctrl, string err)
        {
            if (CheckControlAndHostForm(ctrl)) return;

            string old_s = HostForm.prvWarning.GetError(ctrl);
            if (old_s != err)
                HostForm.prvWarning.SetError(ctrl, err);
        }

        protected void ClearError(Control ctrl)
        {
            if (CheckControlAndHostForm(ctrl)) return;

            // Clears both the warning and the error mark for the control.
            HostForm.prvWarning.SetError(ctrl, string.Empty);
            HostForm.prvError.SetError(ctrl, string.Empty);
            
        }

        /// <summary>
        /// Empty hook for subclasses. Nothing in this class calls it.
        /// </summary>
        public virtual void LoadSettings(string prefix)
        {
            

        }

        protected virtual void LoadSettings()
        {
            

        }

        protected virtual void SaveSettings()
        {


        }


        /// <summary>
        /// Заголовок элемента управления
        /// для View и Class возвращают их заголовок
        /// </summary>
        public override string Text
        {
            get
            {
                // An empty base text falls back to ViewContext.Label, or to the fixed literal when
                // there is no context.
                if (string.IsNullOrEmpty(base.Text))
                {
                    if (ViewContext == null)
                        return "LORRATRO";
                    else
                        return ViewContext.Label;
                }
                else
                    return base.Text;
            }

            set
            {
                base.Text = value;
            }
        }

        public override string ToString()
        {
            // With a context and ControlType not overridden, ControlType is the context's Label,
            // so a label "X" with TypeLabel "T" gives "X/T/X".
            if (ViewContext != null)
                return ControlType + "/" + ViewContext.TypeLabel + "/" + ViewContext.Label;
            else if (!string.IsNullOrEmpty(Text))
                return ControlType + "/" + Text;
            else
                return base.ToString();
        }

        #region[ Controller ]


        /// <summary>
        /// Форма-хозяин контрола
        /// </summary>
        internal QualenixForm _host_form;
        
        /// <summary>
        /// Панель сервиса
        /// </summary>
        Control ServicePanel = null;

        /// <summary>
        /// Индекс на объектах или атрибутах
        /// </summary>
        protected Index _index;

        /// <summary>
        /// Жирный шрифт
        /// </summary>
        protected Font BoldFont;

        /// <summary>
        /// Запускаемый контекст
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual Item RunContext
        {
            // By default the run context is the viewed context. The Object property checks this
            // value first.
            get { return ViewContext; }
        }

        /// <summary>
        /// Просматриваемый контекст
        /// </summary>
        Item _view_context = null;

        /// <summary>
        /// Признак активного элемента управления
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        protected bool IsActive
        {
            get
            {
                // Active means the host form names this exact instance as its
                // ActiveQualenixControl, not one of its children.
                return HostForm != null && HostForm.ActiveQualenixControl == this;
            }
        }
        
        /// <summary>
        /// Признак необходимости сохранения
        /// </summary>
        bool _need_save = false;

        [System.ComponentModel.Browsable(false)]
        public virtual string ControlType
        {
            get
            {
                // Without a context the type is the fixed literal. Otherwise it is the context's
                // Label.
                if (ViewContext == null)
                    return "Контрол";
                else
                    return ViewContext.Label;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual int ImageIndex
        {
            get
            {
                // Without a context the generic control icon is used.
                if (ViewContext == null)
                    return Images.GetImageIndex(Icons.Контрол);
                else
                    return ViewContext.ImageIndex;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual Class Class
        {
            get
            {
                if (ViewContext == null)
                    return null;
                else
                    return (ViewContext as Class) ?? ViewContext.Class;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual Object Object
        {
            get
            {
                // RunContext wins when it is an Object. Otherwise the object comes from DataField,
                // which is null unless ViewContext is a DataField.
                if (RunContext is Object) return (Object) RunContext;

                if (DataField == null)
                    return null;
                else
                    return DataField.Object;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual Field Field
        {
            get
            {
                // A DataField context yields its SourceField. A plain Field context yields itself,
                // and any other context yields null.
                if (DataField == null)
                    return ViewContext as Field;
                else
                    return DataField.SourceField;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual DataField DataField
        {
            get
            {
                return ViewContext as DataField;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public QualenixForm HostForm
        {
            get
            {
                // Resolved once and cached: FormClosed is subscribed only on the first success.
                // Before the control sits on an QualenixForm this returns null and tries again on the
                // next call. A cached form is not re-resolved if the control moves to another
                // form.
                if (_host_form == null)
                {
                    Form frm = FindForm();
                    if (frm is QualenixForm)
                        try
                        {
                            _host_form = (QualenixForm)frm;

                            // HostForm here reads the field that was just assigned, so the getter
                            // does not recurse. Dispose removes this subscription.
                            HostForm.FormClosed += HostForm_FormClosed;
                        }
                        catch { }
                }

                return _host_form;
            }
        }

        public virtual bool UseReload
        {
            get
            {
                // Subclasses may override this to turn reloading off. The base always allows it.
                return true;
            }
        }

        /// <summary>
        /// Контрол создан и работает не в дизайнере
        /// </summary>
        protected bool IsWork
        {
            get
            {
                // True only for a live control with a window handle outside the designer.
                return IsHandleCreated && !IsDisposed && !DesignMode;
            }
        }
                
        System.Windows.Forms.ImageList _image_list;

        public virtual System.Windows.Forms.ImageList ImageList
        {
            // An explicit list wins. Otherwise the nearest QualenixControl ancestor's list is used,
            // which may itself be inherited. Failing both, the global list.
            get
            {
                if (_image_list != null)
                    return _image_list;

                // The walk skips ancestors that are not QualenixControl, such as plain panels, and
                // stops at the first QualenixControl.
                for (Control parent = this.Parent; parent != null; parent = parent.Parent)
                {
                    QualenixControl qualenix_control = parent as QualenixControl;
                    if (qualenix_control != null)
                        return qualenix_control.ImageList;
                }

                return Images.ImageList;
            }

            set
            {
                _image_list = value;
            }
        
        }

        /// <summary>
        /// Возвращает или устанавливает поддерживаемый контекст
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual Item ViewContext
        {
            get
            {
                return _view_context;
            }

            set
            {
                // Setting the same context again returns early, so the Changed handler is never
                // attached twice.
                if (ViewContext == value)
                    return;

                // The old context is detached before it is replaced, so its later changes no
                // longer refresh this control.
                if (ViewContext != null)
                    ViewContext.Changed -= ViewContext_Changed;

                _view_context = value;

                if (ViewContext != null)
                    ViewContext.Changed += ViewContext_Changed;
            }
        }


        protected bool ToolBar_Visible
        {
            get
            {
                // Reads false and ignores writes when the host is not an IViewForm.
                return ViewForm != null && ViewForm.ShowToolBar;
            }

            set
            {
                if (ViewForm != null)
                    ViewForm.ShowToolBar = value;
            }
        }

        /// <summary>
        /// устанавливает NeedSave
        /// </summary>
        protected bool NeedSave
        {
            get
            {
                return _need_save;
            }

            set
            {
                try
                {
                    // The return still runs the finally block, so SetControls runs even when the
                    // value is unchanged.
                    if (NeedSave == value)
                    return;

                    _need_save = value;
                }
                finally
                {
                    SetControls();
                }

                

            }
        }

        protected IViewForm ViewForm
        {
            get
            {
                // Null when there is no host or the host does not implement IViewForm.
                return HostForm as IViewForm;
            }
        }

        /// <summary>
        /// Индекс на объектах или атрибутах
        /// </summary>
        protected virtual Index Index
        {
            get
            {
                return _index;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual bool Ok_Visible
        {
            get
            {
                // OK is offered only to the active control of a modal host form.
                return HostForm != null && this == HostForm.ActiveQualenixControl && HostForm.Modal;
            }
        }

        /// <summary>
        /// Разрешить нажатие OK
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual bool Ok_Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Обработка нажатия OK
        /// </summary>
        protected virtual void OK()
        {

            // Setting DialogResult before Close lets a modal caller, or the ShowWaitForm loop,
            // read OK after the form closes.
            if (HostForm != null && !HostForm.IsDisposed && HostForm.Visible)
            {
                HostForm.DialogResult = DialogResult.OK;
                HostForm.Close();
            }
        }

        /// <summary>
        /// Allow save
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual bool Save_Visible
        {
            get
            {

                // Saving is offered only once a file name has been set, for example through
                // LoadFile.
                return !string.IsNullOrEmpty(FileName);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual bool Save_Enabled
        {
            get
            {
                // NeedSave is checked first, so it enables saving even when Save_Visible is false.
                if (NeedSave) return true;

                if (!Save_Visible || ViewContext == null)
                    return false;

                return ViewContext.IsChanged;
            }
        }

        /// <summary>
        /// Режим обычного окна : Ожидание
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Service_Visible
        {
            get
            {
                return HostForm != null && HostForm.Service_Visible;
            }

            set
            {
                // The setter does nothing without a host form.
                if (value == Service_Visible)
                    return;
                
                if(HostForm != null)
                    HostForm.Service_Visible = value;
            }
        }



        public bool UseStyles = true;

        #endregion

        #region[ Public ]

        #region[ Commands ]

        /// <summary>
        /// Сохранение контента в файле или объекте (Save)
        /// </summary>
        public virtual void Save()
        {
            // The base Save writes nothing. It only refreshes the command state.
            SetControls();
        }
        #endregion [ Commands ]

        /// <summary>
        /// Деструктор формы
        /// </summary>
        public virtual void Close()
        {
            // Close also runs from HostForm_FormClosed when the host form closes.
            if (_index != null)
                _index.Dispose();
        }

        /// <summary>
        /// Запрос на сохранение,
        /// при положительном ответе контекст сохраняется
        /// </summary>
        /// <param name="check_dialog_result">показать диалог</param>
        public bool CheckSave(bool check_dialog_result)
        {
            // Returns true when closing may go ahead. Nothing to save counts as yes.
            if (HostForm == null || !Save_Visible || !Save_Enabled)
                return true;

            string caption = "<color=gray>" + Text + "</color>\n" +
                             "<b><size=10>Закрыть и ...";

            DialogButton button_ok     = new DialogButton("Сохранить", "Закрыть и сохранить изменения", Images.GetImageIndex(Icons.Сохранить));
            DialogButton button_cancel = new DialogButton("Не сохранять", "Закрыть, не сохраняя изменений", Images.GetImageIndex(Icons.Отменить));

            int res = Dialog.ShowDialog(caption, Images.GetImageIndex(Icons.Вопрос), button_ok, button_cancel);

            // A result of 0 keeps the control open. A result of 1 saves first. Any other result
            // closes without saving.
            if (res == 0)
                return false;
            else if (res == 1)
            {
                this.Save();
                // Closing is allowed only when Save actually cleared NeedSave and the context's
                // IsChanged.
                return !Save_Enabled;
            }
            else
                return true;
        }

        /// <summary>
        /// Обновление компонент управления состоянием редактора
        /// </summary>
        protected virtual void SetControls()
        {
            // Refreshes nothing while disposed, without a handle or in the designer. Only the
            // active control forwards to the host form.
            if (IsDisposed || !IsHandleCreated || DesignMode)
                return;

            if (IsActive)
                if (HostForm != null && !IsDisposed && IsHandleCreated)
                    HostForm.SetControls();
        }


        /// <summary>
        /// Загрузка файла в контрол
        /// </summary>
        public virtual void LoadFile(string fileName)
        {
            // The base only records the name. Subclasses override this to read the file.
            FileName = fileName;
        }

        /// <summary>
        /// Имя загруженного файла
        /// </summary>
        protected virtual string FileName
        {
            get;
            set;
        }

        [System.ComponentModel.Browsable(false)]
        public virtual xmlElement Root
        {
            get;
            set;
        }

        /// <summary>
        /// Открытие формы
        /// </summary>
        public System.Windows.Forms.Form ShowForm()
        {
            // Joins an existing IViewForm host, keyed by AccessibleName. Otherwise it opens a new
            // form through Common.OpenForm.
            if (ViewForm == null)
                return Common.OpenForm(this);
            else
            {
                ViewForm.AddControl(this.AccessibleName, this);
                return HostForm;
            }
        }

        public System.Windows.Forms.DialogResult ShowDialogForm()
        {
            return Dialog.ShowDialog(this);
        }

        public System.Windows.Forms.Form ShowTopMostForm()
        {
            // Shows the existing host if there is one. Otherwise it creates a top-most form
            // without minimise or maximise boxes.
            if (HostForm != null)
            {
                HostForm.Show();
                return HostForm;
            }
            else
            {
                QualenixForm f = new QualenixForm(this);
                f.MinimizeBox = false;
                f.MaximizeBox = false;
                f.TopMost = true;
                f.Show();
                return f;
            }
        }

        /// <summary>
        /// Показать модально форму ожидания
        /// </summary>
        public System.Windows.Forms.DialogResult ShowWaitForm()
        {
            return ShowWaitForm(Text);
        }

        public System.Windows.Forms.DialogResult ShowWaitForm(string label)
        {
            // Always opens a new form with the given caption, even when the control is already
            // hosted.
            Form frm_wait = ShowForm(label);

            if (frm_wait is QualenixForm)
            {
                ((QualenixForm)frm_wait).WaitMode = true;
                // Refreshes the host's command state once wait mode is set on the form.
                SetControls();
            }

            Common.ResetWaitCursor();

            Focus();

            // Blocks the caller until the form hides, checking every 10 ms. DoEvents processes all
            // pending messages, so other handlers can run inside this loop.
            while (frm_wait.Visible)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents();
            }

            // Returns whatever DialogResult the form holds when it hides, which OK sets to OK.
            return frm_wait.DialogResult;
        }

        /// <summary>
        /// Открыть форму с заголовком
        /// </summary>
        /// <param name="caption">заголовок окна</param>
        public Form ShowForm(string caption)
        {
            Form frm_wait = Common.OpenForm(this);

            if (!string.IsNullOrEmpty(caption))
            {
                // The caption goes to both the new form and this control's Text.
                frm_wait.Text = Text = caption;
            }

            return frm_wait;
        }


        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void Reload()
        {

        }

        /// <summary>
        /// Обновление панели инструментов
        /// </summary>
        protected void UpdateToolBar(ToolStrip tool_bar)
        {
            if (ViewForm == null)
                return;

            if (ViewForm.ActiveQualenixControl != null)
            {
                // Walks up from this control, so a nested viewer still updates the toolbar when it
                // or any of its ancestors is the active control. If none is active, the toolbar is
                // cleared.
                for (Control ctrl = this; ctrl != null; ctrl = ctrl.Parent)
                {
                    if (ViewForm.ActiveQualenixControl == ctrl)
                    {
                        ViewForm.UpdateToolBar(tool_bar);
                        return;
                    }
                }
            }

            ViewForm.ClearToolBar(tool_bar);
        }

        /// <summary>
        /// Обновление панели сервиса
        /// </summary>
        protected void UpdateServicePanel(Control control)
        {
            UpdateServicePanel(control, DockStyle.Left);
        }

        protected void UpdateServicePanel(Control control, DockStyle dock)
        {
            // Only the first panel passed in is remembered, and later calls with another control
            // still use that first panel.
            if (ServicePanel == null)
                ServicePanel = control;

            // An active control hands the panel to the host form. Otherwise the panel is parked
            // inside this control until a later call can hand it over.
            if (HostForm != null && HostForm.ActiveQualenixControl == this)
                HostForm.UpdateServicePanel(ServicePanel, dock);
            else if (ServicePanel.Parent != this)
                ServicePanel.Parent = this;
            else if (Parent is QualenixForm)
                ((QualenixForm)Parent).UpdateServicePanel(ServicePanel, dock);
            else if (Parent is SplitGroupPanel && HostForm is IViewForm)
                HostForm.UpdateServicePanel(ServicePanel, dock);
        }


        #endregion [ Public ]

        #region [virtual and event]

        /// <summary>
        /// Контекст изменился - перерисоваться
        /// </summary>
        /// <param name="sender"></param>
        void ViewContext_Changed(Item sender)
        {
            // Any change to the viewed context refreshes the command state.
            SetControls();
        }

        /// <summary>
        /// Событие по деактивации контрола
        /// </summary>
        internal void SetAsUnactive()
        {
            // Deactivation raises the same event with a null form.
            if (OnActivateControl != null)
                OnActivateControl(null);
        }

        /// <summary>
        /// Событие по активации контрола 
        /// </summary>
        internal void SetAsActive()
        {
            if (OnActivateControl != null)
                OnActivateControl(HostForm);
        }

        [System.ComponentModel.Category("LORRATRO")]
        public event ActivateControlEvent OnActivateControl;

        public event SimpleEvent OnContentChanged;

        /// <summary>
        /// Вызывается при закрытии главной формы
        /// </summary>
        void HostForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Close();
        }

        internal protected void ContentChanged(object sender)
        {
            // The sender argument is not passed on to subscribers.
            if (OnContentChanged != null)
                OnContentChanged();
        }

        void QualenixControl_ParentChanged(object sender, EventArgs e)
        {
            // Needs a window handle. When parented, the control re-raises activation with the host
            // form and refreshes the command state.
            if (IsDisposed || !IsHandleCreated) return;

            if (Parent != null)
            {
                if (OnActivateControl != null)
                    OnActivateControl(HostForm);

                SetControls();

                // The form icon changes only when this control sits directly on its host form and
                // has a positive image index, so index 0 is skipped.
                if (HostForm != null && HostForm == Parent && ImageIndex > 0)
                    HostForm.Icon =  Images.GetIcon(Images.GetImage(ImageIndex));
            }
        }

        #endregion

        #region[ Dispose and Component design ]

        #region[ DESIGNER ]
        protected override void Dispose(bool disposing)
        {
            // A second call returns at once.
            if (IsDisposed) return;

            if (disposing)
            {
                // Cleanup errors are swallowed so that base.Dispose below still runs. Handlers are
                // detached before the base disposal so that none of them fire on a disposing
                // control.
                try
                {
                    Services.Visual.ClearBeforeBase(this);

                    OnActivateControl = null;
                    OnContentChanged  = null;

                    this.ParentChanged -= QualenixControl_ParentChanged;

                    if (ServicePanel != null)
                    {
                        Services.Visual.ClearAndDispose(ServicePanel);
                        ServicePanel = null;
                    }

                    if (_view_context != null)
                    {
                        _view_context.Changed -= ViewContext_Changed;
                        _view_context = null;
                    }

                    if (_host_form != null)
                    {
                        _host_form.FormClosed -= HostForm_FormClosed;
                        _host_form = null;
                    }

                    if (_index != null)
                    {
                        _index.Dispose();
                        _index = null;
                    }

                    // The font is disposed but the field is not nulled.
                    if (BoldFont != null)
                        BoldFont.Dispose();
                }
                catch { }
            }
            // The order is: ClearBeforeBase, then base.Dispose, then ClearAfterBase and the
            // component container.
            base.Dispose(disposing);
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);

                if  (components != null) 
                     components.Dispose();
            }
        }
        
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Wires ParentChanged, which Dispose detaches, and SizeChanged, which re-centres wait
        /// panels.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // QualenixControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "QualenixControl";
            this.Size = new System.Drawing.Size(308, 266);
            this.ParentChanged += new System.EventHandler(this.QualenixControl_ParentChanged);
            this.SizeChanged += new System.EventHandler(this.QualenixControl_SizeChanged);
            this.ResumeLayout(false);
        }

        #endregion

        #endregion

        #region IXtraResizableControl Members

        System.Drawing.Size IXtraResizableControl.MinSize
        {
            // Lets DevExpress layouts shrink the control down to 20x20.
            get { return new System.Drawing.Size(20, 20); }
        }

        #endregion
        
        private void QualenixControl_SizeChanged(object sender, EventArgs e)
        {
            // Every wait panel is re-centred, not only the first one.
            foreach (object c in Controls)
                if (c is DevExpress.XtraWaitForm.ProgressPanel)
                    SetWaitPosition(c as DevExpress.XtraWaitForm.ProgressPanel);
        }
    }
}
