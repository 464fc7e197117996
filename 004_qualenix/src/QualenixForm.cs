/*
 * Hosts a QualenixControl (or any other control) in a form that can be an MDI child of the main
 * form or a form that waits for a result, and forwards Save, Reload, OK and Save-button state to
 * whichever QualenixControl is active. The first QualenixControl added becomes active, which loads
 * the saved layout; SetControls then syncs the service panel, context menu and tab header whenever
 * the active control, wait mode or the set of pages changes. Inside an MDI parent, WndProc
 * replaces maximize, restore and minimize with docking: maximize docks the form Fill and remembers
 * NormalBounds, restore puts those bounds back, and minimize sends the form to the back and
 * activates a sibling. Closing asks through CheckSave whether to save, then saves the layout;
 * Dispose clears the references and disposes the owned parts.
 */
namespace qualenix
{
  #region Using

  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using DevExpress.XtraBars;
  using DevExpress.XtraTab;

  #endregion

  /// <summary>
  /// Форма для просмотра/редактирования записанныых в базу объектов QUALENIX
  /// </summary>
  public class QualenixForm : DevExpress.XtraEditors.XtraForm
  {
    #region Constants

    /// <summary>
    /// Win32 message and system-command codes in decimal, compared in WndProc against Message.Msg
    /// and WParam; SC_MAXIMIZE and SC_MAXIMIZE2 are handled as separate cases.
    /// </summary>
    private const int WM_SYSCOMMAND = 274;
    private const int WM_NCLBUTTONDBLCLICK = 163;
    private const int WM_NCLBUTTONDOWN = 161;
    private const int WM_PARENTNOTIFY = 528;
    private const int WM_INITMENUPOPUP = 279;
    private const int SC_MAXIMIZE = 61488;
    private const int SC_MAXIMIZE2 = 61490;
    private const int SC_MINIMIZE = 61472;
    private const int SC_MOVE = 61456;
    /// <summary>
    /// MF_DISABLED is passed to EnableMenuItem to grey out the Move item; HTCAPTION is the hit-test
    /// value in WParam for a click on the title bar.
    /// </summary>
    private const int MF_DISABLED = 2;
    private const int HTCAPTION = 2;

    #endregion

    #region Fields

    /// <summary>
    /// Backing field for ActiveQualenixControl; assigned through that property so that SetAsActive
    /// and SetAsUnactive stay paired.
    /// </summary>
    private QualenixControl _active_qualenix_control;

    /// <summary>
    /// The ViewContext getter overwrites this from RootContext or from the active control, so a
    /// value set here survives only while there is an active control whose own ViewContext is null.
    /// </summary>
    private Item _view_context;

    private Item _result_item;

    /// <summary>
    /// True while the form waits for a result; it forces the OK button visible.
    /// </summary>
    private bool _wait_mode;

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.ContextMenuStrip contextMenuForm;

    private System.Windows.Forms.ToolStripMenuItem miSave;

    private System.Windows.Forms.ToolStripMenuItem miReload;

    /// <summary>
    /// Bottom-docked panel of service buttons; SetSize leaves it out of the child size limits and
    /// uses its width as the minimum form width.
    /// </summary>
    protected internal FormServiceControl pnlService;

    public System.Windows.Forms.ErrorProvider prvError;

    public System.Windows.Forms.ErrorProvider prvWarning;

    #endregion

    #region Events

    /// <summary>
    /// Общее для всех детей форм, событие, возникающее перед показом контекстного меню
    /// на панели кнопок сервисных.
    /// </summary>
    public event ServiceClickEvent BeforeServiceClick;

    /// <summary>
    /// Общее для всех детей форм, событие, возникающее после показа контекстного меню
    /// на панели кнопок сервисных.
    /// </summary>
    public event ServiceClickEvent AfterServiceClick;
    #endregion


    /// <summary>
    /// Конструктор формы
    /// </summary>
    public QualenixForm()
    {
      // Components are built before the DesignMode check, so the designer still gets the service
      // panel, menu and error providers; only the runtime styling below is skipped.
      InitializeComponent();

      if (this.DesignMode) return;

      this.prvWarning.Icon = Images.GetIcon16(Icons.Warning);
      this.prvError.Icon = Images.GetIcon16(Icons.Error);

      Common.SetStyle(this);
      this.Icon = Images.GetIcon(Icons.Unknown);

      this.DockChanged += new EventHandler(QualenixForm_DockChanged);
      this.AllowFormSkin = true;
      pnlService.TabStop = false;
    }

    /// <summary>
    /// Wraps an arbitrary control: the form takes its accessible name and caption, fills itself
    /// with the control and follows later caption changes through Control_TextChanged.
    /// </summary>
    public QualenixForm(System.Windows.Forms.Control ctrl)
      : this()
    {
      this.AccessibleName = ctrl.AccessibleName;
      this.Text = ctrl.Text;

      ctrl.Dock = DockStyle.Fill;
      // Setting Parent adds ctrl to Controls and raises ControlAdded; for a QualenixControl that
      // handler already makes it active and loads the layout, so the assignment below then finds
      // the same value and returns at once.
      ctrl.Parent = this;
      ctrl.Visible = true;
      ctrl.BringToFront();
      ctrl.TextChanged += new EventHandler(this.Control_TextChanged);

      // Only an QualenixControl becomes the active control; any other control is just hosted and leaves
      // ActiveQualenixControl null.
      QualenixControl o = ctrl as QualenixControl;

      if (o != null)
        this.ActiveQualenixControl = o;
    }

    #region Properties
    /// <summary>
    /// Доступается или устанавливается текущий активный вложеный контрол QualenixControl
    /// </summary>
    public virtual QualenixControl ActiveQualenixControl
    {
      get
      {
        return _active_qualenix_control;
      }
      set
      {
        // Assigning the current control again does nothing, so SetAsActive, SetAsUnactive and
        // SetControls run only on a real change. The field changes before the old control is
        // deactivated, so during SetAsUnactive ActiveQualenixControl already returns the new
        // control.
        if (this.ActiveQualenixControl == value)
          return;

        QualenixControl old_control = this.ActiveQualenixControl;
        _active_qualenix_control = value;

        if (old_control != null)
          old_control.SetAsUnactive();

        if (_active_qualenix_control != null)
          _active_qualenix_control.SetAsActive();

        SetControls();
      }
    }

    protected internal Connection Connection;

    /// <summary>
    /// Признак того, что форма была восстановлена из полноэкранного состояния.
    /// </summary>
    protected internal bool IsRestored;

    private Size Max = Size.Empty;

    private Size Min = Size.Empty;

    protected internal Rectangle NormalBounds;

    /// <summary>
    /// Возвращает или устанавливает текущий объект класса Class, с которым работает форма.
    /// В текущий момент проецируется, возвращает значение ViewContext как объект класса Class. 
    /// </summary>
    [Browsable(false)]
    public virtual Class Class
    {
      get
      {
        if (this.ViewContext == null)
          return null;

        // An Item that is itself a Class is returned as is; any other Item yields its Class.
        return this.ViewContext as Class ?? this.ViewContext.Class;
      }
    }


    /// <summary>
    /// Возвращает название типа контроллера для использования форомой внутри этого типа контроллера,
    /// например для отображения в меню.
    /// </summary>
    public virtual string ControlType
    {
      get
      {
        // A hidden form reports an empty type; a visible one takes the first contained QualenixControl
        // with a non-empty ControlType, else the generic "Форма".
        if (!this.Visible)
          return string.Empty;

        foreach (Control ctrl in this.Controls)
        {
          var qualenixControl = ctrl as QualenixControl;
          if (qualenixControl != null && !string.IsNullOrEmpty(qualenixControl.ControlType))
            return qualenixControl.ControlType;
        }

        return "Форма";
      }
    }

    /// <summary>
    /// Возвращает индекс иконки для отображения в MDI-панели задач для данной формы
    /// </summary>
    public virtual int ImageIndex
    {
      get
      {
        // Same search as ControlType, except that hidden forms are not excluded and ImageIndex
        // must be above -1, so a control with -1 falls through to the next control or to the
        // default icon.
        foreach (Control ctrl in this.Controls)
        {
          var qualenixControl = ctrl as QualenixControl;
          if (qualenixControl != null && !string.IsNullOrEmpty(qualenixControl.ControlType) && qualenixControl.ImageIndex > -1)
            return qualenixControl.ImageIndex;
        }

        return Images.GetImageIndex(Icons.DefaultValue);
      }
    }

    /// <summary>
    /// Возвращает список иконок с учетом настройки крупных иконок
    /// </summary>
    protected virtual ImageList ImageList
    {
      get
      {
        // Chooses the 32-pixel list when the large-icons option is on, and the normal list
        // otherwise.
        return Common.CheckParam("Вид/Крупные иконки в проводнике", false) ?
          Images.ImageList32 :
          Images.ImageList;
      }
    }

    /// <summary>
    /// Возвращает ссылку на MainForm
    /// </summary>
    protected IMainForm MainForm
    {
      get
      {
        return Common.MainForm as IMainForm;
      }
    }

    /// <summary>
    /// Write-once: the setter stores into Max only while Max is empty and never touches the base
    /// property, so after the first non-empty value every later assignment is ignored; until then
    /// the getter falls back to the base value. Example: SetSize sets 400×300, and a later SetSize
    /// asking for 500×300 leaves MaximumSize at 400×300.
    /// </summary>
    public override Size MaximumSize
    {
      get
      {
        if (this.DesignMode)
          return base.MaximumSize;

        if (!Max.IsEmpty)
          return Max;

        return base.MaximumSize;
      }
      set
      {
        if (!Max.IsEmpty)
          return;

        Max = value;
      }
    }

    /// <summary>
    /// Same write-once rule as MaximumSize, backed by Min.
    /// </summary>
    public override Size MinimumSize
    {
      get
      {
        if (this.DesignMode)
          return base.MinimumSize;

        if (!Min.IsEmpty)
          return Min;

        return base.MinimumSize;
      }
      set
      {
        if (!Min.IsEmpty)
          return;

        Min = value;
      }
    }

    /// <summary>
    /// Возвращает признак доступности кнопки ОК для контрола
    /// Если такой кнопки нет, то возвращает режим диалога
    /// </summary>
    public virtual bool Ok_Enabled
    {
      get
      {
        // Without an active control, OK is enabled only when the form is shown modally.
        return this.ActiveQualenixControl != null ? this.ActiveQualenixControl.Ok_Enabled : this.Modal;
      }
    }

    /// <summary>
    /// Возвращает признак видимости кнопки ОК для контрола
    /// Если такой кнопки нет, то возвращает режим диалога
    /// </summary>
    public virtual bool Ok_Visible
    {
      get
      {
        // Wait mode forces OK to be visible whatever the active control says; otherwise it uses
        // the same fallback to Modal as Ok_Enabled.
        return WaitMode ? true : this.ActiveQualenixControl != null ? this.ActiveQualenixControl.Ok_Visible : this.Modal;
      }
    }

    /// <summary>
    /// Объект, определяющий результат отработки данного контрола.
    /// При этом, если в главном контекстном меню формы выбирается элемент, для него вызывается Run,
    /// то возвращатеся ResultItem, который присваивается ему самому. См. обработку метки [!result]
    /// </summary>
    public virtual Item ResultItem
    {
      get { return _result_item; }
      set { _result_item = value; }
    }

    /// <summary>
    /// Объект, являющийся контекстом запуска формы
    /// </summary>
    public Item RunContext
    {
      get
      {
        return this.ActiveQualenixControl != null ? ActiveQualenixControl.RunContext : null;
      }
    }

    /// <summary>
    /// Возвращает доступность кнопки Сохранить для контрола
    /// Доступность для текущего контекста определяется доступностью элемента RunContext элемента Item
    /// </summary>
    public virtual bool Save_Enabled
    {
      get
      {
        // With no active control there is no usable Save, so CheckSave lets the form close without
        // asking.
        return ActiveQualenixControl != null ? ActiveQualenixControl.Save_Enabled : false;
      }
    }

    /// <summary>
    /// Возвращает видимость кнопки Сохранить для контрола
    /// Видимость для текущего контекста определяется видимостью элемента RunContext элемента Item
    /// </summary>
    public virtual bool Save_Visible
    {
      get
      {
        return ActiveQualenixControl != null ? ActiveQualenixControl.Save_Visible : false;
      }
    }

    /// <summary>
    /// Доступается или устанавливается видимость панели кнопок сервисных.
    /// </summary>
    internal bool Service_Visible
    {
      get
      {
        return pnlService.Visible;
      }
      set
      {
        if (this.Service_Visible != value)
          this.pnlService.Visible = value;
      }
    }

    /// <summary>
    /// Возвращает или устанавливает текущий элемент класса Item, с которым работает контрол.
    /// В текущий момент проецируется получение и назначение ViewContext = ActiveQualenixControl.ViewContext; 
    /// </summary>
    public Item ViewContext
    {
      get
      {
        // Example: with no active control this returns RootContext; with an active control whose
        // ViewContext is X it returns X; with an active control whose ViewContext is null it
        // returns the last stored value.
        if (ActiveQualenixControl == null)
          _view_context = RootContext;
        else if (ActiveQualenixControl.ViewContext != null)
          _view_context = ActiveQualenixControl.ViewContext;

        return _view_context;
      }
      set
      {
        _view_context = value;
      }
    }

    /// <summary>
    /// Доступается текущий активный вложеный контрол ViewControl (если есть)
    /// </summary>
    protected internal ViewControl ViewControl
    {
      get
      {
        return this.ActiveQualenixControl as ViewControl;
      }
    }

    /// <summary>
    /// Режим ожидания результата формы
    /// </summary>
    internal bool WaitMode
    {
      get
      {
        return _wait_mode;
      }
      set
      {
        _wait_mode = value;

        // Entering wait mode relabels Cancel and leaves the maximized or minimized state; leaving
        // wait mode changes neither back and only reruns SetControls.
        if (_wait_mode)
        {
          pnlService.btnCancel.Text = "Отмена";
          this.WindowState = FormWindowState.Normal;
        }

        SetControls();
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Puts a control on a new tab of PageControl and remembers, in the page's Tag, a CallStruct
    /// with the method name, the page selected before and the control's RunContext. A selected page
    /// that is still empty is reused instead of adding a page. Does nothing when the control or
    /// PageControl is null.
    /// </summary>
    public virtual void AddControl(string method, QualenixControl ctrl)
    {
      if (ctrl == null || PageControl == null)
        return;

      CallStruct s;
      s.method_name = method;
      s.before_page = PageControl.SelectedTabPage;
      s.Runable = ctrl.RunContext;

      // Example: the first call, with an empty selected page, fills that page; a second call adds
      // a page, and with two pages SetControls shows the tab header.
      XtraTabPage new_page = s.before_page.Controls.Count == 0 ? s.before_page : PageControl.TabPages.Add();

      ctrl.Dock = DockStyle.Fill;
      new_page.Controls.Add(ctrl);
      new_page.Text = ctrl.Text;
      new_page.Tag = s;
      new_page.AccessibleName = method;
      new_page.ShowCloseButton = DevExpress.Utils.DefaultBoolean.True;
      PageControl.SelectedTabPage = new_page;

      SetControls();
    }

    /// <summary>
    /// Returns true when closing may go on. With check_dialog_result set, a Retry DialogResult
    /// skips the prompt, and so does a Save button that is hidden or disabled.
    /// </summary>
    protected virtual bool CheckSave(bool check_dialog_result)
    {
      if (check_dialog_result && this.DialogResult == DialogResult.Retry)
        return true;

      if (!this.Save_Enabled || !this.Save_Visible)
        return true;

      string s = "<color=gray>" + Utils.TextTrim(this.Text, 80) + "</color>\n<b><size=10>Выйти и ...";
      DialogButton db1 = new DialogButton("Сохранить", "Выйти и сохранить изменения", Images.GetImageIndex(Icons.Save));
      DialogButton db2 = new DialogButton("Не сохранять", "Выйти, не сохраняя изменений", Images.GetImageIndex(Icons.Undo));
      int res = Dialog.ShowDialog(s, Images.GetImageIndex(Icons.Question), new DialogButton[] { db1, db2 });

      // The dialog result 0 is treated as cancel, 1 as the first button (save), and any other
      // value as the second button, which rolls back a view context that is an Object.
      switch (res)
      {
        case 0: //отмена
          return false;
        case 1:
          pnlService.Save();
          // After saving, closing is allowed only if Save_Enabled has turned false; while it stays
          // true the form stays open.
          return !Save_Enabled;
        default:
          Object o = ViewContext as Object;
          if (o != null)
            o.RollBack();

          return true;
      }
    }

    internal void FireAfterServiceClick(MethodEventArgs arg)
    {
      // The handler is copied to a local before the null check, so a handler removed between the
      // check and the call cannot lead to a call on null.
      ServiceClickEvent afterServiceClick = this.AfterServiceClick;
      if (afterServiceClick != null)
        afterServiceClick(this, arg);
    }

    internal void FireBeforeServiceClick(MethodEventArgs arg)
    {
      ServiceClickEvent beforeServiceClick = this.BeforeServiceClick;
      if (beforeServiceClick != null)
        beforeServiceClick(this, arg);
    }

    private void QualenixForm_BackColorChanged(object sender, EventArgs e)
    {
      if (this.DesignMode)
        return;

      // Any BackColor change is undone by resetting the window color; assigning the same color
      // again does not raise the event, so this does not recurse.
      this.BackColor = Color.FromKnownColor(KnownColor.Window);
    }

    private void QualenixForm_ControlAdded(object sender, ControlEventArgs e)
    {
      if (this.DesignMode)
        return;

      // Styling is reapplied on every added control, including the ones that do not become active.
      Common.SetStyle(this);

      // Only the first QualenixControl added becomes active, and the saved layout is loaded at that
      // moment.
      if (this.ActiveQualenixControl != null)
        return;

      if (e.Control is QualenixControl)
      {
        this.ActiveQualenixControl = e.Control as QualenixControl;
        Common.LoadFormLayout(this);
      }
    }

    private void QualenixForm_DockChanged(object sender, EventArgs e)
    {
      try
      {
        // Only for MDI children: a form docked Fill (pseudo-maximized) gets a fixed single border,
        // and an undocked one gets a sizable border; exceptions here are swallowed.
        if (this.MdiParent == null)
          return;

        this.FormBorderStyle = (this.Dock == DockStyle.Fill) ? FormBorderStyle.FixedSingle : FormBorderStyle.Sizable;
      }
      catch { }
    }

    private void QualenixForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      if (this.DesignMode || !this.IsHandleCreated || this.IsDisposed)
        return;

      if (Common.MainForm != null && this.MdiParent == Common.MainForm)
      {
        try
        {
          // Activates the sibling just after this form in the parent's child order; when this form
          // is the last one, nothing is activated. Example: at index 0 of three children, the
          // child at index 1 becomes the main form's active form.
          int i = this.Parent.Controls.GetChildIndex(this) + 1;
          if (this.Parent.Controls.Count > i)
            MainForm.setActiveQualenixForm((Form)this.Parent.Controls[i]);
        }
        catch (Exception ex)
        {
          Messages.showException(ex);
        }

        this.Hide();
      }

      // The layout is saved once the closing work has finished, while the form is still alive.
      Common.SaveFormLayout(this);
    }

    private void QualenixForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Menu state is refreshed from the same Save properties that CheckSave reads; the close is
      // cancelled when CheckSave returns false, which happens when the user cancels the prompt or
      // saving leaves Save enabled.
      miSave.Visible = this.Save_Visible;
      miSave.Enabled = this.Save_Enabled;

      e.Cancel = !CheckSave(true);
    }

    private void QualenixForm_Load(object sender, EventArgs e)
    {
      if (this.DesignMode || IsDisposed)
        return;

      if (!this.IsHandleCreated)
        return;

      // Layout loading, styling and SetControls are queued with BeginInvoke and run after Load
      // returns; BeginInvoke needs a window handle, hence the handle check above.
      this.BeginInvoke((Action)(() =>
      {
        Common.LoadFormLayout(this);
        Common.SetStyle(this);
        SetControls();
      }));
    }

    private void QualenixForm_LocationChanged(object sender, EventArgs e)
    {
      if (this.DesignMode)
        return;

      if (this.MdiParent == null)
        return;

      // For an MDI child, Maximized is turned into Fill docking in Normal state, so the form does
      // not stay in the MDI maximized state; Normal or Minimized undocks it.
      switch (WindowState)
      {
        case FormWindowState.Normal:
        case FormWindowState.Minimized:
          this.Dock = DockStyle.None;
          break;
        case FormWindowState.Maximized:
          this.Dock = DockStyle.Fill;
          this.WindowState = FormWindowState.Normal;
          break;
      }
    }

    private void QualenixForm_Shown(object sender, EventArgs e)
    {
      if (this.DesignMode)
        return;

      SetControls();
    }

    protected internal virtual void Reload()
    {
      // The order is: reset the service panel, then the view context (for a ClassItem its Class
      // first), then reload the active control only if it opts in with UseReload. Called from the
      // Reload menu item and from F5.
      pnlService.Reset();

      if (ViewContext != null)
      {
        if (ViewContext is ClassItem)
          ViewContext.Class.Reset();

        ViewContext.Reset();
      }

      if (ActiveQualenixControl != null && ActiveQualenixControl.UseReload)
        ActiveQualenixControl.Reload();
    }

    /// <summary>
    /// Восстанавливает оконное состояние
    /// </summary>
    public void Restore()
    {
      if (this.DesignMode)
        return;

      // Up to 10 attempts to leave the Minimized state; each pass sets Normal, shows and
      // activates, and the loop stops as soon as the state is no longer Minimized.
      int i = 10;

      while (i > 0 && this.WindowState == FormWindowState.Minimized)
      {
        i--;
        this.WindowState = FormWindowState.Normal;
        this.Show();
        this.Activate();
      }
    }

    /// <summary>
    /// При попытке сохранения формы, вызывает метод Save рабочего контрола
    /// </summary>
    internal void Save()
    {
      if (this.ActiveQualenixControl != null)
        this.ActiveQualenixControl.Save();
    }

    /// <summary> 
    /// Настраиевает Ok и Save, а также цвет формы 
    /// </summary>
    public virtual void SetControls()
    {
      // Needs a live handle, so calls made earlier, such as the ActiveQualenixControl assignment
      // in the constructor, update nothing; Load and Shown call this again later.
      if (this.IsDisposed || this.DesignMode || !this.IsHandleCreated)
        return;

      this.BackColor = Color.FromKnownColor(KnownColor.Window);

      miSave.Visible = this.Save_Visible;
      miSave.Enabled = this.Save_Enabled;

      // Menu items are kept current even while the form is hidden; the panel, tab header and style
      // are updated only while it is visible.
      if (!this.Visible)
        return;

      pnlService.SetControls();

      // The tab header is shown only with two or more pages.
      if (PageControl != null)
        PageControl.ShowTabHeader = PageControl.TabPages.Count > 1 ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;

      Common.SetStyle(this);
    }

    /// <summary>
    /// Устанавливает размеры формы по внутренним контролам
    /// </summary>
    protected void SetSize()
    {
      // Takes the smallest positive MaximumSize height and the smallest positive width among the
      // children other than pnlService, starting from 10000, which stays when no child sets a
      // limit. Skipped with fewer than two controls or when the window is not Normal.
      if (this.DesignMode)
        return;

      if (this.Controls.Count < 2)
        return;

      if (this.WindowState != FormWindowState.Normal)
        return;

      int h = 10000, w = 10000;

      foreach (Control ctrl in this.Controls)
        if (ctrl != pnlService && ctrl.MaximumSize.Height > 0 && ctrl.MaximumSize.Height < h)
          h = ctrl.MaximumSize.Height;

      foreach (Control ctrl in this.Controls)
        if (ctrl != pnlService && ctrl.MaximumSize.Width > 0 && ctrl.MaximumSize.Width < w)
          w = ctrl.MaximumSize.Width;

      SetSize(w, h);
    }

    protected internal void SetSize(int w, int h)
    {
      if (this.DesignMode)
        return;

      // Treats w and h as client sizes and turns them into outer form sizes that become both the
      // minimum and the maximum size. Example: h = 200 with a 39-pixel frame difference, a
      // 30-pixel panel and zero padding gives 269. A 0 skips the additions and leaves that
      // dimension of the form as it is; because of the write-once MinimumSize and MaximumSize,
      // only the first non-empty size fixes the limits.
      if (this.Controls.Count < 2)
        return;

      int min_w = pnlService.Width;
      if (w > 0 && w < min_w)
        w = min_w;

      if (h > 0)
        h += this.Height - this.ClientSize.Height + pnlService.Height + this.Padding.Top + this.Padding.Bottom;

      if (w > 0)
        w += this.Width - this.ClientSize.Width + this.Padding.Left + this.Padding.Right;

      if (this.MinimumSize.Width != w || this.MinimumSize.Height != h)
        this.MinimumSize = new Size(w, h);

      if (this.MaximumSize.Width != w || this.MaximumSize.Height != h)
        this.MaximumSize = new Size(w, h);

      if (w != 0)
        this.Width = w;

      if (h != 0)
        this.Height = h;
    }

    /// <summary>
    /// Отображает форму в MDI-контейнере
    /// </summary>
    public void ShowMdi()
    {
      Common.OpenForm(this);
    }

    public void ShowDialog(DialogEvent dialogEvent)
    {
      // Does not display the form: it turns on wait mode and registers a FormClosed handler that
      // reports the final DialogResult to dialogEvent; each call adds another such handler.
      this.WaitMode = true;

      this.FormClosed += (sender, e) =>
      {
        if (dialogEvent != null)
          dialogEvent(this.DialogResult);
      };
    }

    /// <summary>
    /// Отображает форму в Modal-контейнере, возвращает результат из параметра DialogResult
    /// </summary>
    public DialogResult ShowWaitForm()
    {
      // The loop and the result use the form returned by Common.OpenForm, not this instance; wait
      // mode is set on that form when it is a QualenixForm.
      Form f = Common.OpenForm(this, "WaitForm");
      QualenixForm of = f as QualenixForm;
      if (of != null)
        of.WaitMode = true;

      Common.ResetWaitCursor();
      // Pumps messages with Application.DoEvents every 10 ms until the form hides, so this call
      // blocks without a modal loop, while other events, including re-entrant ones, keep running.
      while (f.Visible)
      {
        System.Threading.Thread.Sleep(10);
        Application.DoEvents();
      }

      return f.DialogResult;
    }

    internal void UpdateServicePanel(Control control, DockStyle dock)
    {
      pnlService.UpdateServicePanel(control, dock);
    }

    #endregion

    /// <summary>
    /// Optional tab control; when it is null, AddControl does nothing and SetControls leaves the
    /// tab header alone.
    /// </summary>
    public XtraTabControl PageControl;
    /// <summary>
    /// Fallback view context returned by ViewContext when there is no active control; cleared on
    /// Dispose.
    /// </summary>
    public Item RootContext;

    #region Message handling

    /// <summary>
    /// Обработка оконных событий кнопок формы
    /// </summary>
    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
      // The custom window handling applies only to MDI children of a form that is not disposed;
      // all other messages go straight to the base.
      if (this.IsDisposed || this.MdiParent == null || DesignMode)
      {
        base.WndProc(ref m);
        return;
      }

      switch (m.Msg)
      {

        /////////обработка состояния окна///////

        case WM_SYSCOMMAND:
          int wp = m.WParam.ToInt32();
          switch (wp)
          {
            case SC_MAXIMIZE2:
              // SC_MAXIMIZE2 is swallowed unless this form is the main form's active QualenixForm.
              if (MainForm.getActiveQualenixForm() != this)
                return;

              break;
            case SC_MAXIMIZE:
              // From the normal undocked state: remember the bounds, dock Fill, then reduce the
              // width by one pixel.
              if (this.Dock == System.Windows.Forms.DockStyle.None && this.WindowState == FormWindowState.Normal)
              {
                /*переход в полноэкранный режим*/
                NormalBounds = this.Bounds;
                this.Dock = System.Windows.Forms.DockStyle.Fill;
                int i = this.Width - 1;
                this.Width = i;
              }
              else
              {
                if (this.Dock != System.Windows.Forms.DockStyle.None)
                {
                  /* переход в обычный режим*/
                  if (NormalBounds.Width * NormalBounds.Height >= this.Bounds.Width * this.Bounds.Height)
                    NormalBounds = new Rectangle(this.Bounds.Width / 5, this.Bounds.Height / 5, this.Bounds.Width / 5 * 3, this.Bounds.Height / 5 * 3);

                  this.Bounds = NormalBounds;
                  this.Dock = System.Windows.Forms.DockStyle.None;
                  // Returning here skips base.WndProc, so the default restore or maximize does not
                  // run.
                  return;
                }
                else
                  if (this.WindowState == FormWindowState.Minimized)
                  {
                    this.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.WindowState = FormWindowState.Normal;
                    int i = this.Width - 1;
                    this.Width = i;
                  }
              }
              break;
            case SC_MINIMIZE:
              // Minimize is emulated: after SendToBack this form normally sits at the last index,
              // so i = Count - (Count - 1) - 1 = 0 picks the front-most child to activate; the
              // real minimize never runs.
              this.SendToBack();
              try
              {
                int i = this.Parent.Controls.Count - this.Parent.Controls.IndexOf(this) - 1;
                MainForm.setActiveQualenixForm((Form)this.Parent.Controls[i]);
              }
              catch (Exception e)
              {
                Messages.showException(e);
              }
              return;
            case SC_MOVE:
              // A form docked Fill cannot be moved.
              if (this.Dock == DockStyle.Fill)
                return;

              break;
          }
          break;

        case WM_PARENTNOTIFY: //отреагировать при выборе окна
          // Mono's Activate of the active child moves the focus back to the form's active control
          // (as a child window made or clicked in it would lose it); WinForms does nothing then.
          if ((this.MdiParent != null ? this.MdiParent.ActiveMdiChild : Form.ActiveForm) != this)
            this.Activate();
          break;

        case WM_NCLBUTTONDBLCLICK:
          // A double-click on the caption toggles docking instead of maximizing, only when
          // setActiveQualenixForm accepts this form and the state is Normal; the message is then
          // consumed. Bounds are saved and restored only while the form is visible.
          int htSender = m.WParam.ToInt32();
          switch (htSender)
          {
            case HTCAPTION:
              if (MainForm.setActiveQualenixForm(this))
                if (this.WindowState == FormWindowState.Normal)
                {
                  if (this.Dock != DockStyle.Fill)
                  {
                    //переход в полноэкранный режим
                    if (this.Visible)
                      NormalBounds = this.Bounds;
                    this.Dock = DockStyle.Fill;
                  }
                  else
                  {
                    //переход в обычный режим
                    this.Dock = DockStyle.None;
                    if (this.Visible)
                      this.Bounds = NormalBounds;
                  }

                  return;
                }

              break;
          }
          break;

        case WM_NCLBUTTONDOWN:
          // A press on the caption of a docked form is swallowed, which blocks dragging it.
          if (this.Dock == DockStyle.Fill)
          {
            int htSender_ = m.WParam.ToInt32();
            if (htSender_ == HTCAPTION)
              return;
          }
          break;

        case WM_INITMENUPOPUP:
          // Greys out Move in the system menu while the form is docked, in line with the SC_MOVE
          // block above.
          if (this.Dock == DockStyle.Fill)
            EnableMenuItem(m.WParam, SC_MOVE, MF_DISABLED);
          break;
      }

      // Checked again after the handlers above; a disposed form does not pass the message to the
      // base.
      if (this.IsDisposed)
        return;

      base.WndProc(ref m);
    }

    #endregion

    #region EnableMenuCommand

    [DllImportAttribute("User32.dll")]
    private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

    #endregion

    #region Entities

    /// <summary>
    /// Stored in each tab page's Tag by AddControl: the method name, the page selected before the
    /// new one was added, and the control's RunContext.
    /// </summary>
    protected struct CallStruct
    {
      public string method_name;
      public XtraTabPage before_page;
      public Item Runable;
    }

    #endregion

    private void OnReloadClick(object sender, EventArgs e)
    {
      this.Reload();
    }

    private void OnSaveClick(object sender, EventArgs e)
    {
      this.Save();
    }

    /// <summary>
    /// Перехватывает событие KeyUp для данной формы
    /// </summary>
    private void QualenixForm_KeyUp(object sender, KeyEventArgs e)
    {
      // F5 reloads from anywhere in the form, because KeyPreview is on in InitializeComponent.
      if (e.KeyCode == Keys.F5)
      {
        e.Handled = true;
        this.Reload();
      }
    }

    private void Control_TextChanged(object sender, EventArgs e)
    {
      Control c = (Control)sender;
      if (c == null)
        return;

      this.Text = c.Text;
    }

    protected override void Dispose(bool disposing)
    {
      // Runs once. With disposing set, the base is disposed first, then references and events are
      // cleared and the owned parts are disposed through Services.Visual, with any exception
      // swallowed; ClearAfterBase and the components container come last.
      if (this.IsDisposed)
        return;

      if (disposing)
      {
        base.Dispose(disposing);
        try
        {
          Services.Visual.ClearBeforeBase(this);

          RootContext = null;
          _view_context = null;
          _result_item = null;

          this.Connection = null;

          this.BeforeServiceClick = null;
          this.AfterServiceClick = null;

          if (pnlService != null)
          {
            Services.Visual.ClearAndDispose(pnlService);
            pnlService = null;
          }

          if (prvError != null)
          {
            Services.Visual.ClearAndDispose(prvError);
            prvError = null;
          }

          if (prvWarning != null)
          {
            Services.Visual.ClearAndDispose(prvWarning);
            prvWarning = null;
          }

          if (miReload != null)
          {
            Services.Visual.ClearAndDispose(miReload);
            miReload = null;
          }

          if (miSave != null)
          {
            Services.Visual.ClearAndDispose(miSave);
            miSave = null;
          }

          // The active control is disposed here along with the form, not just released.
          if (_active_qualenix_control != null)
          {
            Services.Visual.ClearAndDispose(_active_qualenix_control);
            _active_qualenix_control = null;
          }

          if (PageControl != null)
          {
            Services.Visual.ClearAndDispose(PageControl);
            PageControl = null;
          }

          if (contextMenuForm != null)
          {
            Services.Visual.ClearAndDispose(contextMenuForm);
            contextMenuForm = null;
          }
        }
        catch
        {
        }
      }

      if (disposing)
      {
        Services.Visual.ClearAfterBase(this);
        if (components != null)
          components.Dispose();
      }
    }

    /// <summary>
    /// Расширенный вид формы - с панелью кнопок и контексными меню.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QualenixForm));
      this.contextMenuForm = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miSave = new System.Windows.Forms.ToolStripMenuItem();
      this.miReload = new System.Windows.Forms.ToolStripMenuItem();
      this.prvError = new System.Windows.Forms.ErrorProvider(this.components);
      this.prvWarning = new System.Windows.Forms.ErrorProvider(this.components);
      this.pnlService = new qualenix.FormServiceControl();
      this.contextMenuForm.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.prvError)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.prvWarning)).BeginInit();
      this.SuspendLayout();
      // 
      // contextMenuForm
      // 
      this.contextMenuForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSave,
            this.miReload});
      this.contextMenuForm.Name = "contextMenuForm";
      this.contextMenuForm.Size = new System.Drawing.Size(173, 70);
      // 
      // miSave
      // 
      this.miSave.Image = ((System.Drawing.Image)(resources.GetObject("miSave.Image")));
      this.miSave.Name = "miSave";
      this.miSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
      this.miSave.Size = new System.Drawing.Size(172, 22);
      this.miSave.Text = "Сохранить";
      this.miSave.ImageTransparentColor = System.Drawing.Color.White;
      this.miSave.Click += new System.EventHandler(this.OnSaveClick);
      // 
      // miReload
      // 
      this.miReload.Image = ((System.Drawing.Image)(resources.GetObject("обновитьToolStripMenuItem.Image")));
      this.miReload.Name = "miReload";
      this.miReload.ShortcutKeyDisplayString = "F5";
      this.miReload.Size = new System.Drawing.Size(172, 22);
      this.miReload.Text = "Обновить";
      this.miReload.ImageTransparentColor = System.Drawing.Color.White;
      this.miReload.Click += new System.EventHandler(this.OnReloadClick);
      // 
      // prvError
      // 
      this.prvError.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
      this.prvError.ContainerControl = this;
      this.prvError.RightToLeft = true;
      // 
      // prvWarning
      // 
      this.prvWarning.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
      this.prvWarning.ContainerControl = this;
      this.prvWarning.RightToLeft = true;
      // 
      // pnlService
      // 
      this.pnlService.Appearance.BackColor = System.Drawing.SystemColors.Window;
      this.pnlService.Appearance.Options.UseBackColor = true;
      this.pnlService.ContextMenuStrip = this.contextMenuForm;
      this.pnlService.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnlService.Location = new System.Drawing.Point(0, 364);
      this.pnlService.LookAndFeel.UseDefaultLookAndFeel = false;
      this.pnlService.MaximumSize = new System.Drawing.Size(0, 30);
      this.pnlService.MinimumSize = new System.Drawing.Size(80, 30);
      this.pnlService.Name = "pnlService";
      this.pnlService.Padding = new System.Windows.Forms.Padding(2);
      this.pnlService.Size = new System.Drawing.Size(561, 30);
      this.pnlService.TabIndex = 0;
      // 
      // QualenixForm
      // 
      this.Appearance.BackColor = System.Drawing.SystemColors.Window;
      this.Appearance.Options.UseBackColor = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(561, 394);
      this.ContextMenuStrip = this.contextMenuForm;
      this.Controls.Add(this.pnlService);
      this.DoubleBuffered = true;
      this.KeyPreview = true;
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.Name = "QualenixForm";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "QualenixForm";
      this.Load += new System.EventHandler(this.QualenixForm_Load);
      this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.QualenixForm_ControlAdded);
      this.Shown += new System.EventHandler(this.QualenixForm_Shown);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.QualenixForm_FormClosed);
      this.DockChanged += new System.EventHandler(this.QualenixForm_DockChanged);
      this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.QualenixForm_KeyUp);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.QualenixForm_FormClosing);
      this.LocationChanged += new System.EventHandler(this.QualenixForm_LocationChanged);
      this.BackColorChanged += new System.EventHandler(this.QualenixForm_BackColorChanged);
      this.contextMenuForm.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.prvError)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.prvWarning)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
