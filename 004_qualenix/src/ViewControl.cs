namespace qualenix
{
  #region Using

  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using DevExpress.LookAndFeel;

  #endregion

  /// <summary>
  /// Базовый контрол для просмотра объекта - ViewControl
  /// </summary>
  [Guid("C07FDE9E-394A-4b48-BAE8-43933B242C9C"), ComVisible(true)]
  public class ViewControl : QualenixControl
  {
    /// <summary>
    /// Признак ReadOnly, используемый при отсутствии корневого XML-узла
    /// </summary>
    private bool _readOnly;
    /// <summary>
    /// Stored as an int flag: 1 means the standard tool buttons are shown, which is the default.
    /// </summary>
    private int _showStd = 1;

    private IContainer components;

    /// <summary>
    /// Событие, логически возникающее в случае изменения состояния ReadOnly.
    /// </summary>
    public event SimpleEvent OnReadOnlyChanged;

    public ViewControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    private ViewControl(Control parent, Item itm)
      : this()
    {
      Init(parent, itm);
    }

    public ViewControl(Control parent, Class cls)
      : this(parent, (Item)cls)
    {
    }

    public ViewControl(Control parent, Object obj)
      : this(parent, (Item)obj)
    {
    }

    public ViewControl(Control parent)
      : this(parent, (Item)null)
    {
    }

    [Browsable(false)]
    public virtual bool ShowStandartToolButtons
    {
      get
      {
        return _showStd == 1;
      }

      set
      {
        _showStd = value ? 1 : 0;
      }
    }

    #region Properties

    /// <summary>
    /// Основной вспомогательный флаг контроллера для режима локального для данного файла (QUALENIX XML файла)
    /// Если задан, то задает режим Readonly. Если не задан, то режим задается признаком _readOnly
    /// </summary>
    public bool ReadOnly
    {
      get
      {
        // The Root value "ro" takes precedence when Root exists; the field is used only without
        // Root. In that case setting the property may not change what it reports.
        return Root != null ? Root.GetBool("ro") : _readOnly;
      }
      set
      {
        // The change event is raised only when the new value differs from the effective one.
        if (value == this.ReadOnly)
          return;

        this._readOnly = value;

        var handler = OnReadOnlyChanged;
        if (handler != null)
          handler();
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The context is set even when it is null. The caption is prefixed with a space. Without a
    /// parent, no docking or placement takes place.
    /// </summary>
    protected virtual void Init(Control parent, Item runable)
    {
      ViewContext = runable;
      if (runable != null)
        Text = " " + runable.Label;
      if (parent == null) return;
      Parent = parent;
      Left = 0;
      Top = 0;
      Dock = DockStyle.Fill;
      BringToFront();
    }

    #endregion

    #region Component Designer generated code

    protected override void Dispose(bool disposing)
    {
      if (IsDisposed)
        return;

      // Handlers are dropped before the base dispose so no subscriber is called on a disposing
      // control.
      if (disposing)
        OnReadOnlyChanged = null;

      base.Dispose(disposing);

      if (disposing && components != null)
        components.Dispose();
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // ViewControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.LookAndFeel.SkinName = "Caramel";
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.Name = "ViewControl";
      this.Size = new Size(604, 405);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
