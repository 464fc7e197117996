/*
 * Hosts a borderless, non-closable MDI child of the main form that fills itself with a
 * WorkTableControl of icon panels, shows pop-up alerts, and overlays statistics labels on the
 * active icon panel. ShowStatistics creates or updates one label per statistic name in
 * statisticsMap and restarts a 200 ms timer, and resizing restarts it too. The timer tick then
 * lays out every shown label as a right-aligned column padded to a common width. Clicks on labels
 * and on alerts dispatch on the Tag's type: a string goes to MainForm.Find, an Item is run, and a
 * SimpleMethod is invoked.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using DevExpress.XtraBars.Alerter;

namespace qualenix {
  public class IconForm : DevExpress.XtraEditors.XtraForm {

    public AlertControl AlertControl { get { return alertControl; } }
    [System.ComponentModel.DefaultValue(false)]
    internal bool OnTop {
      get; private set;
    }

    /// <summary>
    /// Reports the form as unfocused whatever its real focus state is.
    /// </summary>
    public override bool Focused { get { return false; } }
    /// <summary>
    /// Uses "as", so this is null when Common.MainForm is not a forms.MainForm.
    /// </summary>
    private static forms.MainForm MainForm { get { return Common.MainForm as forms.MainForm; } }

    internal WorkTableControl workTableControl;

    #region Статистика
    private Font statisticsFont;

    private struct StatisticsString {
      public ShadowLabel Control;
      public string Value;
    }
    /// <summary>
    /// Keyed by statistic name; values are structs, so a changed copy must be stored back into the
    /// map.
    /// </summary>
    private readonly Dictionary<string, StatisticsString> statisticsMap = new Dictionary<string, StatisticsString>();
    #endregion

    public IconForm() {
      this.InitializeComponent();
      this.workTableControl = new WorkTableControl();
      this.Controls.Add(this.workTableControl);
      this.workTableControl.Dock = System.Windows.Forms.DockStyle.Fill;

      this.alertControl.Images = Images.ImageList;
      // One point larger than StatFontSize; the tick resets label fonts to StatFontSize but
      // measures the column width with this font.
      this.statisticsFont = new Font("Courier New", StatFontSize + 1);
      // Before the form is attached as an MDI child, it is shrunk to 1x1 and placed off-screen so
      // it stays hidden; OnIconFormShown later restores Normal state and fills the parent.
      try {
        this.SuspendLayout();
        this.Icon = Images.GetIcon(Icons.Neutral);
        this.Visible = false;
        this.Width = 1;
        this.Height = 1;
        this.Top = -200;
        this.Left = -200;
        this.Visible = false;
        this.MdiParent = Common.MainForm;
      } finally {
        this.ResumeLayout();
        this.workTableControl.OnSelectPanel += new SimpleEvent(this.workTableControl_OnSelectPanel);
      }
    }
    private void workTableControl_OnSelectPanel() {
      MainForm.CheckStatistics();
    }
    // запрещаем закрывать главный экран
    private void IconForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
      // Cancels every close request, so the form is only removed by disposal.
      e.Cancel = true;
    }

    // событие возникает при показе экрана
    private void OnIconFormShown(object sender, System.EventArgs e) {
      this.WindowState = System.Windows.Forms.FormWindowState.Normal;
      this.Dock = System.Windows.Forms.DockStyle.Fill;
    }

    // обработчик события активации
    private void IconForm_Activated(object sender, System.EventArgs e) {
      this.UpdateZOrder();
    }

    /// <summary>
    /// Stops the timer first so that an early return leaves no pending layout. It returns when the
    /// form is hidden or disposed, when statistics are switched off, when the message has no name
    /// or value, or when that name's display option fails.
    /// </summary>
    internal void ShowStatistics(StatMessage stat) {
      this.timer1.Stop();
      if (!this.Visible || this.IsDisposed || !Common.CheckParam("Рабочий стол/Статистика") || stat == null || string.IsNullOrEmpty(stat.Name) || stat.Value == null
        || !Common.CheckParam("Показывать статистику/" + stat.Name, true)) return;
      StatisticsString ss;
      // An existing entry keeps its label and only has colour, value, tag, font and tooltip
      // refreshed; a new label starts hidden and is shown by the tick.
      if (this.statisticsMap.TryGetValue(stat.Name, out ss)) {
        ss.Control.ForeColor = stat.Color;
        ss.Value = stat.Value;
        // Writing the struct copy back is what stores the new Value; the Control changes below
        // apply anyway, because Control is a reference.
        this.statisticsMap[stat.Name] = ss;
        ss.Control.Tag = stat.ExecObject;
        ss.Control.Font = this.statisticsFont;
        ss.Control.ToolTip = stat.Hint;
      } else {
        ss.Control = new ShadowLabel();
        ss.Control.Visible = false;
        ss.Control.Parent = this.ActiveIconPanel;
        ss.Control.ForeColor = stat.Color;
        if (stat.ExecObject != null) {
          ss.Control.Cursor = System.Windows.Forms.Cursors.Hand;
          ss.Control.Click += new System.EventHandler(this.OnControlClick);
          // Clickable statistics show White instead of Silver; this also changes the colour on the
          // incoming message object.
          if (stat.Color == Color.Silver) stat.Color = Color.White;
          ss.Control.ForeColor = stat.Color;
          ss.Control.Tag = stat.ExecObject;
        }
        ss.Control.Tag = stat.ExecObject;
        ss.Control.Font = this.statisticsFont;
        ss.Control.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        ss.Value = stat.Value;
        ss.Control.BackColor = System.Drawing.Color.Transparent;
        ss.Control.ToolTip = stat.Hint;
        this.statisticsMap.Add(stat.Name, ss);
      }
      // Restarting the timer folds a burst of messages into one layout, run 200 ms after the last
      // one.
      if (this.IsDisposed || !this.Visible) return;
      this.timer1.Stop();
      this.timer1.Start();
    }
    /// <summary>
    /// Any exception is swallowed, including when the sender is not a Control or the handler itself
    /// fails.
    /// </summary>
    private void OnControlClick(object sender, System.EventArgs e) {
      try {
        var c = sender as System.Windows.Forms.Control;
        if (c.Tag == null) return;
        if (c.Tag is string) {
          MainForm.Find((string)c.Tag);
        } else if (c.Tag is Item) {
          (c.Tag as Item).Run();
        } else if (c.Tag is SimpleMethod)
          (c.Tag as SimpleMethod).Invoke();
      } catch
      {
      }
    }

    private void OnAlertControlBeforeFormShow(object sender, AlertFormEventArgs e) {
      if (this.LookAndFeel != null) this.alertControl.LookAndFeel.SkinName = this.LookAndFeel.SkinName;
    }

    /// <summary>
    /// Alert click: non-empty hot-tracked text is combined with the body text, which is wrapped in
    /// "(: ... :)" markers. The combined text then picks a viewer, or else the Tag is dispatched.
    /// </summary>
    private void OnAlertControlAlertClick(object sender, AlertClickEventArgs e) {
      string txt;
      if (e.Info.HotTrackedText.Length > 0) txt = e.Info.HotTrackedText + "\n\n(: \n" + e.Info.Text + "\n:)";
      else txt = e.Info.Text;
      if (txt.Contains("(: XQuery :)")) {
        int pos = txt.IndexOf("(: XQuery :)");
        // Adding 12 skips the 12-character "(: XQuery :)" marker, so only the query text after it
        // reaches XQExplorer.
        new XQExplorer(e.Info.Tag as Item) { XQText = txt.Substring(pos + 12).Trim() }.ShowForm(e.Info.Caption);
      } else
      if (txt.Contains("<?xml ")) {
        new XmlControl() { XML = txt }.ShowForm(e.Info.Caption);
      } else
      if (e.Info.Tag is Item) {
        (e.Info.Tag as Item).Run();
      } else if (e.Info.Tag is SimpleMethod)
        (e.Info.Tag as SimpleMethod).Invoke();
      // Runs after every branch, so the alert closes unless a branch throws.
      e.AlertForm.Close();
    }

    internal void ResetIcons() {
      this.workTableControl.ResetIcons();
    }
    internal void CreateIcons() {
      this.workTableControl.CreateIcons();
    }
    internal void ClearSelection() {
      this.workTableControl.ClearSelection();
    }
    internal void SetActiveControl(System.Windows.Forms.Control activeControl, DevExpress.XtraNavBar.NavBarGroup group) {
      this.workTableControl.SetActiveControl(activeControl, group);
    }
    internal System.Windows.Forms.Control ActiveIconPanel { get { return this.workTableControl.ActiveIconPanel; } }

    /// <summary>
    /// Lays out the statistics, or disposes all labels and clears the map when statistics are
    /// switched off.
    /// </summary>
    private void timer1_Tick(object sender, System.EventArgs e) {
      this.timer1.Stop();
      if (this.IsDisposed || !this.IsHandleCreated) return;
      if (!Common.CheckParam("Рабочий стол/Статистика")) {
        foreach (var key in this.statisticsMap.Keys) {
          this.statisticsMap[key].Control.Dispose();
        }
        this.statisticsMap.Clear();
      }
      int maxLength = 0;
      foreach (var key in this.statisticsMap.Keys) {
        if (!Common.CheckParam("Показывать статистику/" + key)) continue;
        // Adding 3 guarantees at least three spaces between name and value. Example: "Tasks"/"12"
        // gives 10 and "Err"/"1" gives 7, so maxLength is 10.
        int length = key.Length + this.statisticsMap[key].Value.Length + 3;
        if (length > maxLength) maxLength = length;
      }
      var list = new List<ShadowLabel>();
      foreach (string key in this.statisticsMap.Keys) {
        if (!Common.CheckParam("Показывать статистику/" + key)) continue;
        StatisticsString ss = this.statisticsMap[key];
        ss.Control.AutoSize = false;
        // With maxLength 10, "Err" gets 10-3-1=6 spaces, so both values end in column 10 in the
        // monospace font.
        string spaces = new string(' ', maxLength - key.Length - ss.Value.Length);
        ss.Control.Text = key + spaces + ss.Value;
        // A label with an empty value stays hidden and is left out of the column.
        ss.Control.Visible = ss.Value.Length > 0;
        if (ss.Control.Font.Size != StatFontSize)
          ss.Control.Font = new Font(ss.Control.Font.FontFamily, StatFontSize);
        ss.Control.Parent = this.ActiveIconPanel;
        ss.Control.AutoSize = true;
        if (ss.Control.Visible)
          list.Add(ss.Control);
      }
      int top = 0;
      // Measuring maxLength 'o' characters in Courier New gives the column's pixel width, so x
      // places the column flush against the form's right edge.
      string s = new string('o', maxLength);
      this.statisticsFont = new Font("Courier New", StatFontSize + 1);
      var x = this.Width - ((int)this.CreateGraphics().MeasureString(s, this.statisticsFont).Width);
      foreach (ShadowLabel control in list) {
        if (control.Parent == null) continue;
        var newLocation = new Point(x, top);
        // The label is moved only when its position actually differs.
        if (newLocation.ToString() != control.Location.ToString()) {
          control.Location = newLocation;
        }
        // Labels are stacked downward, each one below the previous label's height.
        top += control.Height;
        control.Visible = true;
      }
    }
    #region
    private void IconForm_SizeChanged(object sender, System.EventArgs e) {
    }
    private void IconForm_ResizeEnd(object sender, System.EventArgs e) {
    }
    /// <summary>
    /// Every resize restarts the timer, so the layout runs once 200 ms after resizing pauses.
    /// </summary>
    private void IconForm_Resize(object sender, System.EventArgs e) {
      this.timer1.Stop();
      if (!this.Visible || this.IsDisposed) return;
      this.timer1.Start();
    }

    // освобождение ресурсов
    protected override void Dispose(bool disposing) {
      // Repeated disposal is ignored. Cleanup errors before base disposal are swallowed, so
      // base.Dispose always runs, and Services.Visual clearing wraps it on both sides.
      if (this.IsDisposed) return;
      if (disposing) {
        try {
          Services.Visual.ClearBeforeBase(this);
          if (this.timer1 != null) this.timer1.Stop();
          if (this.statisticsFont != null) this.statisticsFont.Dispose();
          if (this.alertControl != null) this.alertControl.Dispose();
        } catch {
        }
      }
      base.Dispose(disposing);
      if (disposing) {
        Services.Visual.ClearAfterBase(this);
        if (this.components != null) this.components.Dispose();
      }
    }

    // код, автоматически генерируемый конструктором форм Windows
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.alertControl = new DevExpress.XtraBars.Alerter.AlertControl(this.components);
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // alertControl
      // 
      this.alertControl.AllowHtmlText = true;
      this.alertControl.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
      this.alertControl.AppearanceCaption.ForeColor = System.Drawing.Color.Blue;
      this.alertControl.AppearanceCaption.Options.UseFont = true;
      this.alertControl.AppearanceCaption.Options.UseForeColor = true;
      this.alertControl.AutoHeight = true;
      this.alertControl.ControlBoxPosition = DevExpress.XtraBars.Alerter.AlertFormControlBoxPosition.Top;
      this.alertControl.FormDisplaySpeed = DevExpress.XtraBars.Alerter.AlertFormDisplaySpeed.Slowest;
      this.alertControl.FormMaxCount = 5;
      this.alertControl.FormShowingEffect = DevExpress.XtraBars.Alerter.AlertFormShowingEffect.FadeIn;
      this.alertControl.LookAndFeel.SkinName = "Caramel";
      this.alertControl.LookAndFeel.UseDefaultLookAndFeel = false;
      this.alertControl.AlertClick += new DevExpress.XtraBars.Alerter.AlertClickEventHandler(this.OnAlertControlAlertClick);
      this.alertControl.BeforeFormShow += new DevExpress.XtraBars.Alerter.AlertFormEventHandler(this.OnAlertControlBeforeFormShow);
      // 
      // timer1
      // 
      this.timer1.Interval = 200;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // IconForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(442, 459);
      this.ControlBox = false;
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.KeyPreview = true;
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "IconForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.SizeChanged += new System.EventHandler(this.IconForm_SizeChanged);
      this.Shown += new System.EventHandler(this.OnIconFormShown);
      this.Activated += new System.EventHandler(this.IconForm_Activated);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.IconForm_FormClosing);
      this.Resize += new System.EventHandler(this.IconForm_Resize);
      this.ResizeEnd += new System.EventHandler(this.IconForm_ResizeEnd);
      this.ResumeLayout(false);
    }
    #endregion

    // необходимая переменная конструктора
    private System.ComponentModel.IContainer components;
    private AlertControl alertControl;
    private System.Windows.Forms.Timer timer1;

    /// <summary>
    /// 12 pt when the main form uses large fonts, otherwise 8.25 pt.
    /// </summary>
    private static float StatFontSize { get { return MainForm.LargeFont ? 12F : 8.25F; } }
  }
}
