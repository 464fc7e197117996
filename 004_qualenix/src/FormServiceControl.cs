/*
 * Builds the button strip of a QualenixForm. OK, Save and Close buttons sit on the right.
 * Drop-down service buttons are built at run time from the Methods of the current view context and
 * from the SERVICES/SERVICE nodes of an object. SetControls copies the host form's Save/OK flags
 * onto the standard buttons, calls UpdateMenu and restarts timerUpdateMenu. Each timer tick calls
 * CreateMethodItems, which rebuilds the buttons only when ViewContext has changed, and then
 * UpdateMenu, which enables, labels and sizes every button from the item's MethodState.
 * ServiceButtonList, _btnRunning and last_view_context carry this state between those calls and
 * the click handlers, which run the method through Item.Run or invoke extension entries by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace qualenix
{
    public class FormServiceControl : XtraUserControl
    {
        #region Data

        /// <summary>
        /// Turns a method's ShortCut into text for the button tooltip built in
        /// CreateDropDownButton.
        /// </summary>
        KeysConverter ShortCutConvertor = new KeysConverter();
        /// <summary>
        /// Service buttons now shown. Each one's Parent is its own PanelControl inside pcServices,
        /// and its Tag holds the Method. CreateMethodItems rebuilds the list, and UpdateMenu and
        /// the resize pass read it.
        /// </summary>
        List<DropDownButton> ServiceButtonList = new List<DropDownButton>();
        /// <summary>
        /// Buttons whose method is executing in bt_Click. UpdateMenu keeps any button in this list
        /// disabled, and bt_Click removes it in its finally block.
        /// </summary>
        List<DropDownButton> _btnRunning = new List<DropDownButton>();
        /// <summary>
        /// ViewContext for which ServiceButtonList was last built. CreateMethodItems compares it by
        /// reference and skips the rebuild when it is the same object. Reset sets it to null to
        /// force a rebuild.
        /// </summary>
        Item last_view_context = null;

        /// <summary>
        /// Cached host form, filled lazily by HostForm.
        /// </summary>
        QualenixForm _host_form = null;

        #endregion

        #region Properties

        /// <summary>
        /// Both contexts are null until the control sits on a QualenixForm.
        /// </summary>
        public Item ViewContext { get { return HostForm == null ? null : HostForm.ViewContext; } }
        public Item RunContext { get { return HostForm == null ? null : HostForm.RunContext; } }

        /// <summary>
        /// Resolves the enclosing QualenixForm through FindForm once the control has a Parent. Only
        /// a non-null result is cached, so an early lookup made before the control reaches a
        /// QualenixForm is retried on the next access. Once cached, the form is not looked up
        /// again.
        /// </summary>
        QualenixForm HostForm
        {
            get
            {
                if (_host_form == null)
                {
                    if (Parent == null) return null;
                    QualenixForm f = this.FindForm() as QualenixForm;
                    if (f != null) _host_form = f;
                }

                return _host_form;
            }
        }

        /// <summary>
        /// Width taken by the standard buttons: 10 plus the width of each visible OK, Save and
        /// Close panel. With OK (70) and Close (70) visible and Save hidden this gives 150.
        /// </summary>
        internal int MinWidth
        {
            get
            {
                return 10 +
                    (pnlOk.Visible ? pnlOk.Width : 0) +
                    (pnlSave.Visible ? pnlSave.Width : 0) +
                    (pnlClose.Visible ? pnlClose.Width : 0);
            }
        }

        #endregion

        #region Constructors

        public FormServiceControl()

        {
            InitializeComponent();

            if (DesignMode) return;

            // Save stays disabled until SetControls copies Save_Enabled from the host form.
            btnSave.Enabled = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the cached context so the next CreateMethodItems call rebuilds every service
        /// button.
        /// </summary>
        internal void Reset()
        {
            last_view_context = null;
        }

        /// <summary>
        /// Rebuilds the service buttons for the current ViewContext, and only for hosts that
        /// implement IViewForm. The context is recorded before the buttons are built, so a failure
        /// part way through does not cause a rebuild for the same context.
        /// </summary>
        internal void CreateMethodItems()
        {
            Item current = ViewContext;
            if (current == null || (last_view_context == current)) return; // Контекст не менялся, кнопки существуют

            if (!(HostForm is IViewForm)) return;

            last_view_context = current;

            // Все элементы прячем
            pnlServiceButtons.Visible = false;

            // Удаляем все кнопки
            while (ServiceButtonList.Count > 0)
            {
                // Removes buttons from the end of the list. Disposing a button's parent panel also
                // disposes the button as its child. Any exception ends the loop, and the Clear
                // below drops whatever entries remain.
                try
                {
                    DropDownButton bt = ServiceButtonList[ServiceButtonList.Count - 1];
                    bt.Click -= bt_Click;
                    bt.ArrowButtonClick -= new EventHandler(bt_ArrowButtonClick);
                    if (bt.Parent != null) bt.Parent.Dispose();
                    ServiceButtonList.Remove(bt);
                }
                catch { break; }
            }

            // Also empties the list when the loop above stopped early.
            ServiceButtonList.Clear();

            // Создаем кнопки для сервисов у класса и родительских
            foreach (Method mt in current.Methods.Sorted)
            {
                // A class method gets a button only when all of these hold: its ViewMode includes
                // Button, CheckViewItem accepts the item, and it passes the abstract,
                // access-level, Active, static-object and Source checks below. Methods come in the
                // order of Methods.Sorted.
                if ((mt.ViewMode & ViewModes.Button) == 0) continue;
                if (!mt.CheckViewItem(current)) continue;
                // On an abstract class, methods flagged IgnoreAbstract are left out.
                if (current is Class && mt.IgnoreAbstract && (current as Class).IsAbstract) continue;
                if (mt.AccessLevel > current.AccessLevel) continue;
                if (!mt.Active) continue;
                // The class's static object gets no buttons from class methods.
                if ((current is Object) && (Object)(current as Object) == current.Class.StaticObject) continue;
                // Methods whose Source is the current item itself are shown only when their
                // Modifier is Private or Protect.
                if (mt.Source == current && mt.Modifier != MethodArea.Private && mt.Modifier != MethodArea.Protect) continue; 

                CreateServiceButton(mt);
            }

            // Создаем кнопки для сервисов с объекта
            if (current is Object && current.Root != null)
            {
                // Second source: SERVICE nodes under SERVICES in the object's XML, each naming a
                // method and a class attribute. Nodes with an empty method name or an unresolved
                // class or method are skipped. These buttons are not checked against the ones
                // created above, so one method can appear twice.
                foreach (xmlElement el in current.Root.SelectNodes("SERVICES/SERVICE"))
                {
                    string method_name = el.GetAttribute("method");
                    if (method_name.Length == 0) continue;
                    Class cls = current.FindClass(el, "class");
                    if (cls == null) continue;
                    Method mt = cls.FindMethod(method_name);
                    if (mt == null) continue;
                    CreateServiceButton(mt);
                }
            }

            // Возвращаем видимость кнопок
            pnlServiceButtons.Visible = true;
        }

        /// <summary>
        /// Creates a panel and a button for one method and sizes the panel from the button text.
        /// SetControls runs only when mt.Init has a non-public instance method named the method
        /// name plus "_DropDown", or when a step in the try block throws.
        /// </summary>
        void CreateServiceButton(Method mt)
        {
            try
            {
                PanelControl pnl = CreateButtonPanel();
                DropDownButton bt = CreateDropDownButton(pnl, mt);

                // Расчитываем размер панели
                pnl.Width = (int)bt.CreateGraphics().MeasureString(bt.Text, bt.Font).Width + 20;
                // Width is the measured text plus 20, plus another 20 with an icon. For text
                // measuring 60 px this gives 80, or 100 with an icon. UpdateMenu later recomputes
                // it including padding.
                if (bt.ImageIndex > -1) pnl.Width += 20;
                ServiceButtonList.Add(bt);

                // Если есть обработчик кнопки с меню
                if (mt.Init == null) return;
                if (mt.Init.GetType().GetMethod(mt.Name + "_DropDown", BindingFlags.NonPublic | BindingFlags.Instance) == null) return;
            }
            catch { }

            SetControls();
        }

        /// <summary>
        /// Each button lives in its own hidden panel docked left in pcServices. UpdateMenu later
        /// shows or hides the panel from the MethodState.
        /// </summary>
        PanelControl CreateButtonPanel()
        {
            PanelControl pnl = new PanelControl();
            pnl.Visible = false;
            pnl.BorderStyle = BorderStyles.NoBorder;
            pnl.Padding = new Padding(2, 0, 2, 0);
            pnl.Parent = pcServices;
            pnl.Dock = DockStyle.Left;
            pnl.SendToBack();
            return pnl;
        }

        /// <summary>
        /// The tooltip is DisplayName, then the shortcut in parentheses, then Description on a new
        /// line. For DisplayName "Print" with Ctrl+P it starts "Print (Ctrl+P)". The visible text
        /// is Label.
        /// </summary>
        DropDownButton CreateDropDownButton(PanelControl pnl, Method mt)
        {
            string s = mt.DisplayName;
            if (mt.ShortCut != 0) s += " (" + ShortCutConvertor.ConvertToString(mt.ShortCut) + ")";
            if (mt.Description.Length > 0) s += "\n" + mt.Description;

            DropDownButton bt = new DropDownButton();
            bt.AllowFocus = false;
            bt.Cursor = Cursors.Hand;
            bt.Dock = DockStyle.Fill;
            // Starts disabled. UpdateMenu enables it from the MethodState.
            bt.Enabled = false;
            bt.ImageIndex = mt.ImageIndex;
            // A boolean setting read through Common.CheckParam, default false, selects the
            // 32-pixel image list instead of the standard one.
            bt.ImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
            bt.Parent = pnl;
            bt.DropDownArrowStyle = DropDownArrowStyle.Show;
            // The Method kept here is what UpdateMenu, bt_Click and bt_ArrowButtonClick read, and
            // what the context menu's Tag copies.
            bt.Tag = mt;
            bt.TabStop = true;
            bt.Text = mt.Label;
            bt.ToolTip = s;

            bt.Click += new EventHandler(bt_Click);
            bt.ArrowButtonClick += new EventHandler(bt_ArrowButtonClick);
            return bt;
        }

        /// <summary>
        /// Goes through btnSave_Click, so the same enabled-and-visible check applies.
        /// </summary>
        public void Save()
        {
            btnSave_Click(btnSave, null);
        }

        /// <summary>
        /// Устанавливает видимость кнопок
        /// </summary>
        public void SetControls()
        {
            // A disposed control is left untouched. Every other path ends with the control made
            // visible in the finally block.
            if (IsDisposed) return;
            try
            {
                pnlServiceButtons.BringToFront();
                if (HostForm != null)
                    this.BackColor = HostForm.BackColor;

                if (DesignMode) return;

                // Связь с окном
                pnlClose.Visible = HostForm != null;
                if (HostForm != null && !HostForm.IsDisposed && HostForm.Visible)
                {
                    pnlSave.Visible = HostForm.Save_Visible;
                    btnSave.Visible = HostForm.Save_Visible;
                    btnSave.Enabled = HostForm.Save_Enabled;

                    pnlOk.Visible = HostForm.Ok_Visible;
                    btnOk.Visible = HostForm.Ok_Visible;
                    btnOk.Enabled = HostForm.Ok_Enabled;
                    pnlClose.Visible = true;
                    btnCancel.Visible = true;

                    // Для ViewForm не используем вспомогательные кнопки, они
                    // окружают вновь созданный интерфейс
                    UpdateMenu();
                    // UpdateMenu has just run. Stop then Start restarts the countdown, so a burst
                    // of SetControls calls leads to a single tick, which rebuilds the buttons. The
                    // first tick uses the designer interval of 1 ms, and later ticks use 500 ms.
                    timerUpdateMenu.Stop();
                    timerUpdateMenu.Start();

                    // For hosts other than IViewForm the service panel is shown here and the
                    // method returns. For view forms its visibility is left to UpdateMenu and
                    // CreateMethodItems.
                    if (!(HostForm is IViewForm))
                    {
                        pnlServiceButtons.Visible = true;
                        return;
                    }
                }
                else
                {
                    // With no live, visible host, OK and Close are hidden. Save stays visible only
                    // if pnlSave.Tag holds true.
                    pnlClose.Visible = false;
                    pnlOk.Visible = false;
                    bool visible = pnlSave.Tag != null && (bool)pnlSave.Tag;
                    pnlSave.Visible = visible;
                }
            }
            finally
            {
                this.Visible = true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// First hides the service panels. Then, for each service button, it sets Enabled, Visible,
        /// text and drop-down menu from the item's MethodState. The finally block shows the panels
        /// again on every path, and a second pass makes backgrounds transparent and recomputes
        /// panel widths.
        /// </summary>
        private void UpdateMenu()
        {
            if (IsDisposed) return;

            try
            {
                pnlStandartButtons.Visible = true;
                pnlStandartButtons.SendToBack();
                pnlServiceButtons.Visible = false;
                pcServices.Visible = false;
                pcServices.SendToBack();

                QualenixForm form = HostForm;
                // With no context or no host no button state is computed, but the finally block
                // still restores the panels.
                if ((RunContext == null && ViewContext == null) || form == null) return;

                int MinWidth = this.MinWidth; // Минимально допустимый размер панели для кнопок

                // Показ кнопок сервиса
                foreach (DropDownButton bt in ServiceButtonList)
                {
                    Method mt = bt.Tag as Method;
                    if (mt == null)
                        continue;
                    // RunContext is preferred and ViewContext is the fallback. With neither, the
                    // whole update stops at this point.
                    Item runctx = RunContext;
                    if (runctx == null)
                    {
                        runctx = ViewContext;
                        if (runctx == null)
                            return;
                    }


                    MethodState ms = runctx.State(ViewContext, mt, ViewModes.Button,
                    form.ActiveQualenixControl);

                    bool _btnRunning2 = _btnRunning.Contains(bt);
                    // Enabled needs three things: the button is not running, the state allows it,
                    // and the method's RunContext bit mask shares a bit with the item's ItemType.
                    // A mask of 0 therefore always disables the button.
                    bt.Enabled = !_btnRunning2 && ms.Enabled && (mt.RunContext & runctx.ItemType) > 0;

                    if (bt.Parent != null)
                    {
                        MinWidth += bt.Parent.Width;
                        // The button and its panel share the Visible flag from the state.
                        bt.Visible = bt.Parent.Visible = ms.Visible;
                        // A non-empty DisplayName from the state replaces the button text,
                        // shortened by Utils.TextCut with 9.
                        if (!string.IsNullOrEmpty(ms.DisplayName))
                            bt.Text = Utils.TextCut(ms.DisplayName, 9);


                        // A button gets a menu when the state lists extension entries or when Init
                        // provides a drop method for this method name.
                        bool IsDropEvent = mt.Init != null && mt.Init.GetDropMethod(mt.Name) != null;

                        bool IsDrop = ms.Extention.Count > 0 || IsDropEvent;
                        bt.DropDownArrowStyle =
                            IsDrop ? DropDownArrowStyle.Default : DropDownArrowStyle.Show;

                        if (IsDrop)
                        {
                            // The menu is created once per button and reused. Its Tag copies the
                            // Method so that ExtentionItem_Click can read it through Owner.Tag.
                            if (bt.ContextMenuStrip == null)
                            {
                                bt.ContextMenuStrip = new ContextMenuStrip();
                                bt.ContextMenuStrip.ImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false)
                                    ? Images.ImageList32 : Images.ImageList;
                                bt.ContextMenuStrip.Tag = bt.Tag;
                            }

                            // Old entries are disposed and removed before the entries from the
                            // current state are added.
                            Services.Visual.ClearAndDispose(bt.ContextMenuStrip.Items);
                            bt.ContextMenuStrip.Items.Clear();

                            foreach (MethodDescription md in ms.Extention)
                            {
                                ToolStripItem tsm = bt.ContextMenuStrip.Items.Add(md.Caption);
                                tsm.Tag = md;
                                tsm.ImageIndex = md.ImageIndex;
                                tsm.Click += ExtentionItem_Click;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Toggling AutoSize off and on makes pcServices fit the panels' current sizes
                // again.
                pcServices.AutoSize = false;
                pcServices.AutoSize = true;
                pcServices.Visible = true;
                pnlServiceButtons.Visible = true;
            }


            // Sets transparent backgrounds and brings any GridToolBar to the front. A control that
            // rejects a transparent color is skipped.
            try
            {
                // Прозрачность всех контролов
                pnlServiceButtons.BackColor = Color.Transparent;
                foreach (Control c in pnlServiceButtons.Controls)
                {
                    if (c is GridToolBar)
                    {
                        c.BringToFront();
                    }
                    try { c.BackColor = Color.Transparent; }
                    catch { }
                }


                // Расчитываем размеры кнопок
                foreach (DropDownButton bt in ServiceButtonList)
                {
                    // Width is the measured text plus the panel's left and right padding plus 24,
                    // plus 20 with an icon. For 60 px of text with padding 2 and 2 this gives 88,
                    // or 108 with an icon. It is assigned only when it differs.
                    Control pnl = bt.Parent;
                    int width = (int)bt.CreateGraphics().MeasureString(bt.Text, bt.Font).Width +
                        pnl.Padding.Left + pnl.Padding.Right + 24;
                    if (bt.ImageIndex > -1) width += 20;
                    if (pnl.Width != width)
                        pnl.Width = width;
                }
            }
            catch { }

            // Applies the shared style to the strip after the layout changes.
            Common.SetStyle(this);
        }

        /// <summary>
        /// Moves an outside control into pnlServiceButtons with the given dock style and keeps its
        /// previous parent in control.Tag, overwriting any earlier Tag. Controls without a parent,
        /// or already inside pnlStandartButtons, are left alone, and any failure is swallowed.
        /// </summary>
        internal void UpdateServicePanel(Control control, DockStyle dock)
        {
            try
            {
                if (control.Parent == this.pnlStandartButtons || control.Parent == null) return;
                pnlServiceButtons.Visible = false;
                control.Tag = control.Parent;
                control.Dock = dock;
                control.Parent = pnlServiceButtons;
                control.BringToFront();

                if (control is DevExpress.LookAndFeel.ISupportLookAndFeel && (control as DevExpress.LookAndFeel.ISupportLookAndFeel).LookAndFeel != null)
                    (control as DevExpress.LookAndFeel.ISupportLookAndFeel).LookAndFeel.UseDefaultLookAndFeel = true;

                if (control is XtraPanel)
                    (control as XtraPanel).AutoSize = true;
                else if (control is Panel)
                    (control as Panel).AutoSize = true;

                Common.SetStyle(this.Parent);

                SetControls();

                control.BringToFront();
            }
            catch { }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// For methods with CheckDrop, recomputes the state through Drop and refills an existing
        /// menu from its extension entries. In every case an existing menu is then shown just under
        /// the button at offset (2, Height - 2).
        /// </summary>
        void bt_ArrowButtonClick(object sender, EventArgs e)
        {
            if (HostForm == null)
                return;
            DropDownButton btn = (DropDownButton)sender;
            Method m = btn.Tag as Method;
            if (m != null)
            {
                Item runctx = RunContext;
                if (runctx == null)
                {
                    runctx = ViewContext;
                    if (runctx == null)
                        return;
                }
                if (m.CheckDrop)
                {
                    MethodState ms =
                        runctx.Drop(ViewContext, m, ViewModes.Button, HostForm.ActiveQualenixControl);
                    // Same enable rule as in UpdateMenu, except the running flag is not checked
                    // here.
                    btn.Enabled = ms.Enabled && (m.RunContext & runctx.ItemType) > 0;

                    // Обновление содержания меню
                    if (btn.Parent != null && btn.ContextMenuStrip!=null)
                    {
                        Services.Visual.ClearAndDispose(btn.ContextMenuStrip.Items);
                        btn.ContextMenuStrip.Items.Clear();
                        foreach (MethodDescription md in ms.Extention)
                        {
                            ToolStripItem tsm = btn.ContextMenuStrip.Items.Add(md.Caption);
                            tsm.Tag = md;
                            tsm.ImageIndex = md.ImageIndex;
                            tsm.Click += ExtentionItem_Click;
                        }
                    }
                }
            }

            if (btn.ContextMenuStrip != null)
                btn.ContextMenuStrip.Show(btn, 2, btn.Height - 2);
        }

        /// <summary>
        /// Выполнение метода кнопки
        /// </summary>
        private void bt_Click(object sender, EventArgs e)
        {
            // Выполняем
            DropDownButton btn = (DropDownButton)sender;
            // The button is registered as running before SetControls, so UpdateMenu disables it
            // for the whole run. The finally block removes it and refreshes again, including after
            // a cancel or an exception.
            _btnRunning.Add(btn);
            SetControls();
            Method m = (Method)btn.Tag;
            try
            {
                if (HostForm == null || HostForm.IsDisposed || this.IsDisposed) return;

                // The same args object goes to both the before and after events. A Cancel set by a
                // before handler ends the click.
                MethodEventArgs evBefore = new MethodEventArgs(m, RunContext, false);
                HostForm.FireBeforeServiceClick(evBefore);
                if (evBefore.Cancel) return;


                Item it = RunContext ?? ViewContext;
                if (it != null)
                {
                    // An object that is not read-only and is new or changed is saved before the
                    // method runs on it.
                    Object obj = it as Object;
                    if (obj != null && !obj.ReadOnly)
                    {
                        if (!obj.InBase || obj.IsChanged)
                            obj.Save();
                    }
                    it.Run(HostForm, m);
                }

                // The host or this control may have been disposed by the method, so they are
                // checked again before the after event.
                if (HostForm == null || HostForm.IsDisposed || this.IsDisposed) return;

                HostForm.FireAfterServiceClick(evBefore);
            }
            catch (Exception ex)
            { Messages.showException(ex); }
            finally
            {
                _btnRunning.Remove(btn);
                SetControls();
            }
        }

        /// <summary>
        /// Изменение цвета при изменении доступности
        /// </summary>
        void btn_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                // The cast to SimpleButton throws for other senders, and the catch ignores that
                // case.
                Control ctl = (Control)(SimpleButton)sender;
                ctl.ForeColor = ctl.Enabled ? Color.Black : Color.Gray;
            }
            catch { }
        }

        /// <summary>
        /// Does nothing unless Save is both enabled and visible. Focus moves to this control before
        /// the host saves.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!btnSave.Enabled || !btnSave.Visible) return;
            this.Focus();
            if (HostForm != null)
                HostForm.Save();
        }

        /// <summary>
        /// Without a host, OK only saves, through Save with btnSave allowed to take focus during
        /// the call. With a host it saves when Save is usable, then closes the form with
        /// DialogResult.OK.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!btnOk.Enabled)
                return;
            this.Focus();

            // Нету основной формы - просто сейвим
            if (HostForm == null)
            {
                if (btnSave.Visible && btnSave.Enabled)
                {
                    btnSave.AllowFocus = true;
                    Save();
                    btnSave.AllowFocus = false;
                }
                return;
            }

            if (btnSave.Visible && btnSave.Enabled)
                HostForm.Save();

            HostForm.DialogResult = DialogResult.OK;
            HostForm.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (HostForm == null) return;
            // DialogResult is set to Cancel before any branch, including those that only close
            // tabs.
            HostForm.DialogResult = DialogResult.Cancel;

            // Пользователь выбирает закрыть окно или вкладки
            if (HostForm is IViewForm)
            {
                IViewForm fv = HostForm as IViewForm;
                // With more than two pages, n becomes PageCount minus 1 and the user is asked. A
                // result of 0 does nothing, 1 closes the form, and any other value closes views n
                // down to 1. For PageCount 4 that is views 3, 2 and 1, leaving view 0. With one or
                // two pages the last view, n - 1, is closed. With none the form closes.
                int n = fv.PageCount;
                if (n > 2)
                {
                    n--;
                    int result = Dialog.ShowDialog("Закрыть окно или вкладки (" + n.ToString() + ")?", new string[] { "Окно", "Вкладки (" + n.ToString() + ")" });
                    if (result == 0) return;
                    if (result == 1) { HostForm.Close(); return; }

                    for (int i = n; i > 0; i--)
                    {
                        fv.closeView(i);
                    }

                    return;
                }
                else if (n > 0)
                {
                    fv.closeView(n - 1);
                    return;
                }
                HostForm.Close();
                return;
            }
            try
            {
                HostForm.Close();
            }
            catch (Exception ex) { Messages.showException(ex); }
        }

        /// <summary>
        /// Handles VisibleChanged for the OK, Save and Close panels. It reorders only pnlOk and
        /// pnlClose.
        /// </summary>
        private void pnlOk_VisibleChanged(object sender, EventArgs e)
        {
            // Кнопку по умолчанию делаем правее
            pnlOk.BringToFront();
            pnlClose.SendToBack();
        }

        /// <summary>
        /// Re-syncs the buttons whenever the strip is placed in a new parent.
        /// </summary>
        private void FormServiceControl_ParentChanged(object sender, EventArgs e)
        {
            if (DesignMode) return;

            // Установка контролов
            SetControls();
        }

        private void btnOk_MouseDown(object sender, MouseEventArgs e)
        {
            // Gives OK focus on mouse down even though its AllowFocus is false.
            btnOk.Focus();
        }

        /// <summary>
        /// Runs one drop-down entry. Unlike the other handlers it requires RunContext and has no
        /// ViewContext fallback. Entries with MethodInfo save a changed object, put a fresh Context
        /// on md.Init for the call and put the old one back afterwards. Other entries call
        /// RunContext.Run(this).
        /// </summary>
        void ExtentionItem_Click(object sender, EventArgs e)
        {
            if (RunContext == null || HostForm == null)
                return;
            ToolStripItem tsm = sender as ToolStripItem;
            MethodDescription md = tsm.Tag as MethodDescription;
            Method m = tsm.Owner.Tag as Method;

            try
            {
                if (md != null)
                {
                    if (md.MethodInfo != null)
                    {
                        Object obj = RunContext as Object;
                        if (obj != null && !obj.ReadOnly)
                        {
                            if (!obj.InBase || obj.IsChanged)
                                obj.Save();
                        }
                        Context context = md.Init.Context;
                        md.Init.Context = new Context(m, RunContext, ViewContext, HostForm.ActiveQualenixControl);
                        md.MethodInfo.Invoke(md.Init, md.Parameters);
                        md.Init.Context = context;
                    }
                    else
                    {
                        RunContext.Run(this);
                    }

                    SetControls();
                }
            }
            catch (Exception ex)
            { Messages.showException(ex); }

            SetControls();
        }

        private void OnTimerUpdateMenuTick(object sender, EventArgs e)
        {
            // The timer acts one-shot: it stops itself and only SetControls starts it again, now
            // with a 500 ms interval.
            timerUpdateMenu.Stop();
            timerUpdateMenu.Interval = 500;
            CreateMethodItems();
            UpdateMenu();
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Runs only once. It disposes the base, then releases the timer (unhooking Tick), the
        /// service buttons and the designer controls through Services.Visual.ClearAndDispose and
        /// sets each field to null. Any exception in that block is swallowed before ClearAfterBase
        /// and the components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                base.Dispose(disposing);

                try
                {
                    Services.Visual.ClearBeforeBase(this);

                    last_view_context = null;
                    _host_form = null;
                    ShortCutConvertor = null;

                    if (timerUpdateMenu != null)
                    {
                        timerUpdateMenu.Stop();
                        timerUpdateMenu.Tick -= this.OnTimerUpdateMenuTick;
                        timerUpdateMenu.Dispose();
                        timerUpdateMenu = null;
                    }

                    if (ServiceButtonList != null)
                    {
                        Services.Visual.ClearAndDispose(ServiceButtonList);
                        ServiceButtonList = null;
                    }

                    if (pnlClose != null)
                    {
                        Services.Visual.ClearAndDispose(pnlClose);
                        pnlClose = null;
                    }

                    if (pnlSave != null)
                    {
                        Services.Visual.ClearAndDispose(pnlSave);
                        pnlSave = null;
                    }

                    if (pnlOk != null)
                    {
                        Services.Visual.ClearAndDispose(pnlOk);
                        pnlOk = null;
                    }

                    if (pnlStandartButtons != null)
                    {
                        Services.Visual.ClearAndDispose(pnlStandartButtons);
                        pnlStandartButtons = null;
                    }


                    if (pnlServiceButtons != null)
                    {
                        Services.Visual.ClearAndDispose(pnlServiceButtons);
                        pnlServiceButtons = null;
                    }

                    if (pcServices != null)
                    {
                        Services.Visual.ClearAndDispose(pcServices);
                        pcServices = null;
                    }
                    if (btnCancel != null)
                    {
                        Services.Visual.ClearAndDispose(btnCancel);
                        btnCancel = null;
                    }

                    if (btnSave != null)
                    {
                        Services.Visual.ClearAndDispose(btnSave);
                        btnSave = null;
                    }

                    if (btnOk != null)
                    {
                        Services.Visual.ClearAndDispose(btnOk);
                        btnOk = null;
                    }
                }
                catch { }
            }
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
                if (components != null)
                    components.Dispose();
            }
        }

        #endregion

        #region Designer

        private IContainer components = null;
        private PanelControl pnlClose;
        protected internal SimpleButton btnCancel;
        private PanelControl pnlSave;
        public SimpleButton btnSave;
        private PanelControl pnlOk;
        public SimpleButton btnOk;
        private PanelControl pnlStandartButtons;
        internal PanelControl pnlServiceButtons;
        internal PanelControl pcServices;
        private System.Windows.Forms.Timer timerUpdateMenu;

        /// <summary>
        /// Layout: pcServices is docked left, pnlStandartButtons is docked right holding OK, Save
        /// and Close, and pnlServiceButtons fills the space between them. The strip height is fixed
        /// at 38 by MinimumSize and MaximumSize, and the update timer starts with a 1 ms interval.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlClose = new PanelControl();
            this.btnCancel = new SimpleButton();
            this.pnlSave = new PanelControl();
            this.btnSave = new SimpleButton();
            this.pnlOk = new PanelControl();
            this.btnOk = new SimpleButton();
            this.pnlStandartButtons = new PanelControl();
            this.pnlServiceButtons = new PanelControl();
            this.pcServices = new PanelControl();
            this.timerUpdateMenu = new System.Windows.Forms.Timer();
            ((ISupportInitialize)(this.pnlClose)).BeginInit();
            this.pnlClose.SuspendLayout();
            ((ISupportInitialize)(this.pnlSave)).BeginInit();
            this.pnlSave.SuspendLayout();
            ((ISupportInitialize)(this.pnlOk)).BeginInit();
            this.pnlOk.SuspendLayout();
            ((ISupportInitialize)(this.pnlStandartButtons)).BeginInit();
            this.pnlStandartButtons.SuspendLayout();
            ((ISupportInitialize)(this.pnlServiceButtons)).BeginInit();
            ((ISupportInitialize)(this.pcServices)).BeginInit();
            this.SuspendLayout();

            this.pnlClose.Appearance.BackColor = Color.Transparent;
            this.pnlClose.Appearance.Options.UseBackColor = true;
            this.pnlClose.BorderStyle = BorderStyles.NoBorder;
            this.pnlClose.Controls.Add(this.btnCancel);
            this.pnlClose.Dock = DockStyle.Right;
            this.pnlClose.Location = new Point(110, 0);
            this.pnlClose.Name = "pnlClose";
            this.pnlClose.Padding = new Padding(2, 0, 0, 0);
            this.pnlClose.Size = new Size(70, 34);
            this.pnlClose.TabIndex = 10;
            this.pnlClose.VisibleChanged += new EventHandler(this.pnlOk_VisibleChanged);

            this.btnCancel.AllowFocus = false;
            this.btnCancel.Cursor = Cursors.Hand;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Dock = DockStyle.Fill;
            this.btnCancel.Location = new Point(2, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(68, 34);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.TabStop = true;
            this.btnCancel.Text = "Закрыть";
            this.btnCancel.ToolTip = "Закрыть";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnCancel.EnabledChanged += new EventHandler(this.btn_EnabledChanged);

            this.pnlSave.Appearance.BackColor = Color.Transparent;
            this.pnlSave.Appearance.Options.UseBackColor = true;
            this.pnlSave.BorderStyle = BorderStyles.NoBorder;
            this.pnlSave.Controls.Add(this.btnSave);
            this.pnlSave.Dock = DockStyle.Right;
            this.pnlSave.Location = new Point(70, 0);
            this.pnlSave.Name = "pnlSave";
            this.pnlSave.Padding = new Padding(2, 0, 2, 0);
            this.pnlSave.Size = new Size(40, 34);
            this.pnlSave.TabIndex = 11;
            this.pnlSave.Visible = false;
            this.pnlSave.VisibleChanged += new EventHandler(this.pnlOk_VisibleChanged);

            this.btnSave.AllowFocus = false;
            this.btnSave.Cursor = Cursors.Hand;
            this.btnSave.DialogResult = DialogResult.None;
            this.btnSave.Dock = DockStyle.Fill;
            this.btnSave.Image = Images.getImage(16, new Icons[] { Icons.Save });
            this.btnSave.ImageLocation = ImageLocation.MiddleCenter;
            this.btnSave.Location = new Point(2, 0);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(36, 34);
            this.btnSave.TabIndex = 6;
            this.btnSave.TabStop = true;
            this.btnSave.Text = "Сохранить";
            this.btnSave.ToolTip = "Сохранить";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.btnSave.EnabledChanged += new EventHandler(this.btn_EnabledChanged);

            this.pnlOk.Appearance.BackColor = Color.Transparent;
            this.pnlOk.Appearance.Options.UseBackColor = true;
            this.pnlOk.BorderStyle = BorderStyles.NoBorder;
            this.pnlOk.Controls.Add(this.btnOk);
            this.pnlOk.Dock = DockStyle.Right;
            this.pnlOk.Location = new Point(0, 0);
            this.pnlOk.Name = "pnlOk";
            this.pnlOk.Padding = new Padding(2, 0, 2, 0);
            this.pnlOk.Size = new Size(70, 34);
            this.pnlOk.TabIndex = 12;
            this.pnlOk.Visible = false;
            this.pnlOk.VisibleChanged += new EventHandler(this.pnlOk_VisibleChanged);

            this.btnOk.AllowFocus = false;
            this.btnOk.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.btnOk.Appearance.Options.UseFont = true;
            this.btnOk.Cursor = Cursors.Hand;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Dock = DockStyle.Fill;
            this.btnOk.Location = new Point(2, 0);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(66, 34);
            this.btnOk.TabIndex = 6;
            this.btnOk.TabStop = true;
            this.btnOk.Text = "OK";
            this.btnOk.ToolTip = "Сохранить и закрыть";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            this.btnOk.MouseDown += new MouseEventHandler(this.btnOk_MouseDown);
            this.btnOk.EnabledChanged += new EventHandler(this.btn_EnabledChanged);

            this.pnlStandartButtons.AutoSize = true;
            this.pnlStandartButtons.BorderStyle = BorderStyles.NoBorder;
            this.pnlStandartButtons.Controls.Add(this.pnlOk);
            this.pnlStandartButtons.Controls.Add(this.pnlSave);
            this.pnlStandartButtons.Controls.Add(this.pnlClose);
            this.pnlStandartButtons.Dock = DockStyle.Right;
            this.pnlStandartButtons.Location = new Point(210, 2);
            this.pnlStandartButtons.Name = "pnlStandartButtons";
            this.pnlStandartButtons.Size = new Size(180, 34);
            this.pnlStandartButtons.TabIndex = 14;

            this.pnlServiceButtons.BorderStyle = BorderStyles.NoBorder;
            this.pnlServiceButtons.Dock = DockStyle.Fill;
            this.pnlServiceButtons.Location = new Point(117, 2);
            this.pnlServiceButtons.LookAndFeel.UseDefaultLookAndFeel = false;
            this.pnlServiceButtons.Name = "pnlServiceButtons";
            this.pnlServiceButtons.Size = new Size(93, 34);
            this.pnlServiceButtons.TabIndex = 15;
            this.pnlServiceButtons.Visible = false;

            this.pcServices.BorderStyle = BorderStyles.NoBorder;
            this.pcServices.Dock = DockStyle.Left;
            this.pcServices.Location = new Point(2, 2);
            this.pcServices.LookAndFeel.UseDefaultLookAndFeel = false;
            this.pcServices.Name = "pcServices";
            this.pcServices.Size = new Size(115, 34);
            this.pcServices.TabIndex = 16;

            this.timerUpdateMenu.Interval = 1;
            this.timerUpdateMenu.Tick += new EventHandler(this.OnTimerUpdateMenuTick);

            this.Appearance.BackColor = SystemColors.Window;
            this.Appearance.Options.UseBackColor = true;
            this.Controls.Add(this.pnlServiceButtons);
            this.Controls.Add(this.pnlStandartButtons);
            this.Controls.Add(this.pcServices);
            this.DoubleBuffered = true;
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.MaximumSize = new Size(0, 38);
            this.MinimumSize = new Size(80, 38);
            this.Name = "FormServiceControl";
            this.Padding = new Padding(2);
            this.Size = new Size(392, 38);
            this.ParentChanged += new EventHandler(this.FormServiceControl_ParentChanged);
            ((ISupportInitialize)(this.pnlClose)).EndInit();
            this.pnlClose.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlSave)).EndInit();
            this.pnlSave.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlOk)).EndInit();
            this.pnlOk.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlStandartButtons)).EndInit();
            this.pnlStandartButtons.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlServiceButtons)).EndInit();
            ((ISupportInitialize)(this.pcServices)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
