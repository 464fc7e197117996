/*
 * A toolbar control that turns the methods of two Item contexts into buttons and menus. RunContext
 * supplies the per-method tool buttons and the action menu. ViewContext, which falls back to
 * RunContext, supplies the view drop-down and the parent and config buttons. Setting either
 * context rebuilds its items, and each rebuild schedules SetControls after 50 ms to refresh
 * visibility, enabled state, texts and the caption label. Other tool strips can lend their items
 * through Update and take them back through Clear, and _toolUpdateList remembers each borrowed
 * item's owner.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace qualenix
{
    public class ViewToolBar : XtraUserControl
    {
        /// <summary>
        /// Null means "no explicit view context": the ViewContext getter then returns RunContext.
        /// </summary>
        private Item _viewContext;
        private Item _runContext;
        private IContainer components;
        protected internal ToolStrip toolStrip;
        private ToolStripDropDownButton tbRun;
        private ToolStripDropDownButton tbView;
        private ToolStripLabel tbLabel;
        private ToolStripButton tbParent;
        private ContextMenuStrip ItemContextMenuStrip;
        private ToolStripButton tbConfig;

        public event TextEvent OnViewClick;

        /// <summary>
        /// Tool buttons keyed by method Name. Each new button is inserted at index Count, so the
        /// buttons stay at the start of the strip in sorted-method order, ahead of the designer
        /// items.
        /// </summary>
        private Dictionary<string, ToolStripButton> _toolButtonMap = new Dictionary<string, ToolStripButton>();
        /// <summary>
        /// Each item borrowed through Update, mapped to the strip it came from, so Clear can return
        /// it and Dispose can release it.
        /// </summary>
        private Dictionary<ToolStripItem, ToolStrip> _toolUpdateList = new Dictionary<ToolStripItem, ToolStrip>();
        private bool _showToolButtons = true;

        internal bool ShowToolButtons { get => _showToolButtons;
            // Only a real change rebuilds. Setting false makes the first pass of
            // CreateRunContextItems remove every mapped button, and the second pass creates none.
            set
            {
                if (_showToolButtons == value) return;
                _showToolButtons = value;
                CreateRunContextItems();
            }
        }

        /// <summary>
        /// The getter always reports a height floor of 36 pixels, whatever value was last set.
        /// </summary>
        public override Size MinimumSize { get => new Size(0, 36); set => base.MinimumSize = value; }

        /// <summary>
        /// The label stays hidden and empty until SetControls decides. Height follows the inner
        /// toolStrip, and the BackColorChanged handler keeps the background transparent.
        /// </summary>
        public ViewToolBar()
        {
            InitializeComponent();
            tbLabel.Visible = false;
            tbLabel.Text = "";
            toolStrip.BackColor = Color.Transparent;
            toolStrip.ImageList = Images.ImageList;
            Dock = DockStyle.Top;
            Height = toolStrip.Height;
            BackColorChanged += new EventHandler(ToolBar_BackColorChanged);
        }

        /// <summary>
        /// Refreshes visibility, enabled state and texts from the current contexts. An early return
        /// when RunContext is null still reaches the finally block, so the label visibility is
        /// always recomputed.
        /// </summary>
        internal void SetControls()
        {
            if (IsDisposed) return;
            try
            {
                if (tbLabel.Text == "?") tbLabel.ForeColor = Color.Green;
                else if (tbLabel.Text == "New") tbLabel.ForeColor = Color.Red;
                else tbLabel.ForeColor = Color.BlueViolet;

                tbView.Visible = GetButtonViewVisible();
                tbRun.Visible = GetButtonRunVisible();
                toolStrip.BackColor = Color.Transparent;
                BackColor = Color.Transparent;

                // Without a run context the parent, config and per-method states cannot be
                // evaluated, so they keep their previous values.
                if (RunContext == null) return;
                tbParent.Visible = GetParentButtonVisible(ViewContext);
                tbConfig.Visible = GetConfigButtonVisible(ViewContext);

                toolStrip.ForeColor = Color.Black;

                foreach (ToolStripItem item in toolStrip.Items)
                {
                    // Only items tagged with a Method, that is the tool buttons made by
                    // CreateRunContextItems, get per-method state.
                    if (!(item.Tag is Method method)) continue;
                    var form = FindForm() as ViewForm;
                    var active = form?.ActiveQualenixControl;
                    var state = RunContext.State(ViewContext, method, ViewModes.Button, active);
                    item.Visible = state.Visible;
                    // When RunContext is a list, a method must also allow lists (UseList) for its
                    // button to be enabled.
                    item.Enabled = state.Enabled && (method.UseList || !RunContext.IsList);
                    item.ToolTipText = string.IsNullOrEmpty(state.Description) ? method.Label : state.Description;
                    // The text falls back to ShortName when the state gives no display name or one
                    // identical to its description.
                    item.Text =  (string.IsNullOrEmpty(state.DisplayName) || state.DisplayName == state.Description) ? method.ShortName : state.DisplayName;
                }

                // A caption appears only when the run and view contexts are the same Object.
                tbLabel.Text = RunContext == ViewContext && RunContext is Object ? RunContext.Label : string.Empty;

            }
            finally
            {
                tbLabel.Visible = GetButtonLabelVisible();
            }
        }

        /// <summary>
        /// The caption label competes with tool buttons: it shows only while no tool button exists
        /// and the view context is an Object.
        /// </summary>
        private bool GetButtonLabelVisible() => _toolButtonMap.Count == 0 && ViewContext is Object;

        /// <summary>
        /// The view drop-down is offered only with at least two entries and someone listening to
        /// OnViewClick.
        /// </summary>
        private bool GetButtonViewVisible() => tbView.DropDown.Items.Count > 1 && OnViewClick != null;

        private bool GetButtonRunVisible() => toolStrip.Items.Count > 0;

        private static bool IsItemNotNullAndAdmin(Item context) => context != null && context.AccessLevel == AccessLevel.Admin;

        /// <summary>
        /// The parent button shows only for admin access on a Class or Domain that has a Parent.
        /// </summary>
        private static bool GetParentButtonVisible(Item context) => IsItemNotNullAndAdmin(context) && ((context is Class) || (context is Domain)) && context.Parent != null;

        /// <summary>
        /// The config button shows only for admin access on a Class or Object.
        /// </summary>
        private static bool GetConfigButtonVisible(Item context) => IsItemNotNullAndAdmin(context) && ((context is Class) || (context is Object));

        /// <summary>
        /// The setter compares against the effective value. So assigning the current RunContext
        /// while _viewContext is null changes nothing and does not rebuild.
        /// </summary>
        public Item ViewContext { get => _viewContext ?? RunContext; set
            {
                if (ViewContext == value) return;
                _viewContext = value;
                CreateViewContextItems();
            } }

        /// <summary>
        /// Moves the Changed subscription from the old Class to the new one, then rebuilds the tool
        /// buttons. Exceptions are reported through Messages.showException instead of propagating.
        /// </summary>
        public Item RunContext { get => _runContext;
            set
            {
                try
                {
                    if (RunContext == value) return;
                    if (RunContext is Class tmp) tmp.Changed -= ViewToolBar_Changed;
                    _runContext = value;
                    if (_runContext is Class tmp1) tmp1.Changed += ViewToolBar_Changed;

                    CreateRunContextItems();
                    // Without an explicit view context, ViewContext follows RunContext, so the
                    // view items must be rebuilt too.
                    if (_viewContext == null && _runContext != null) CreateViewContextItems();
                }
                catch (Exception e)
                {
                    Messages.showException(e);
                }
            } }

        /// <summary>
        /// Rebuilds the item context menu (later attached to tbRun) and the tbView entries from
        /// ViewContext.Methods.Sorted. ViewContext is dereferenced, so a null context throws out of
        /// this method after layout resumes.
        /// </summary>
        protected void CreateViewContextItems()
        {
            if (IsDisposed) return;
            try
            {
                SuspendLayout();
                Services.Visual.ClearAndChildsDispose(ItemContextMenuStrip.Items);
                Menus.CreateMenuItems(ItemContextMenuStrip.Items, ViewContext, ViewContext);
                Services.Visual.ClearAndDispose(tbView.DropDown.Items);

                foreach (Method score in ViewContext.Methods.Sorted)
                {
                    // A failure on one method is swallowed, so the remaining methods still get
                    // entries.
                    try
                    {
                        if (CheckMethodByViewContext(score, ViewContext)) continue;

                        // The RunableStruct tag is what view_Click reads to raise OnViewClick.
                        var item = new ToolStripMenuItem(score.Label) { Tag = new RunableStruct(score, ViewContext, ViewContext), ImageIndex = score.ImageIndex, ToolTipText = score.DisplayName };
                        item.Click += view_Click;
                        tbView.DropDownItems.Add(item);
                        // The drop-down that now owns the item switches to the 32-pixel image
                        // list.
                        if (item.Owner != null) item.Owner.ImageList = Images.ImageList32;

                        var fontSize = item.Font.Size;

                        // The font is enlarged by half when the parameter is set: for example,
                        // 8.25 becomes 12.375.
                        if (Common.CheckParam("Рабочий стол/Крупный шрифт", false))
                            fontSize *= 1.5f;

                        FontStyle style;

                        // A Return shortcut marks the default view. It is shown bold and not bound
                        // as a shortcut key; any other shortcut is bound and drawn in the regular
                        // style.
                        if (score.ShortCut != Keys.Return)
                        {
                            item.ShortcutKeys = score.ShortCut;
                            style = FontStyle.Regular;
                        }
                        else
                        {
                            style = FontStyle.Bold;
                        }

                        item.Font = new Font(item.Font.FontFamily, fontSize, style);
                    }
                    catch { }
                }
                // The control refresh is deferred by 50 ms rather than run inline.
                Utils.RunDelayMethod(SetControls, 50);
            }
            finally { ResumeLayout(true); }
        }

        /// <summary>
        /// Returns true when the method must be left out of the view menu. That happens unless all
        /// of these hold: it is active and valid for the context, within the class access level,
        /// the class view access fits, it is not hidden on an abstract class, it is UserRun, and
        /// its RunContext flags include the context's item type.
        /// </summary>
        private static bool CheckMethodByViewContext(Method method, Item context)
        {
            // A Class context is used as its own class; any other item uses its Class.
            var class0 = context as Class ?? context.Class;

            return !(CheckMethod(method, context)
                   && method.AccessLevel <= class0.AccessLevel
                   && class0.ShowViewAccess <= class0.AccessLevel
                   && (!method.IgnoreAbstract || !class0.IsAbstract)
                   && method.MethodType == MethodType.UserRun
                   && (method.RunContext & context.ItemType) != 0);
        }

        /// <summary>
        /// Same shape as CheckMethodByViewContext for tool buttons. It uses ShowRunAccess, accepts
        /// every method type except Method, ReadMethod and WriteMethod, and has no item-type mask.
        /// </summary>
        private static bool CheckMethodByRunContext(Method method, Item context)
        {
            var class0 = context as Class ?? context.Class;

            return !(CheckMethod(method, context)
                   && method.AccessLevel <= class0.AccessLevel
                   && class0.ShowRunAccess <= class0.AccessLevel
                   && (!method.IgnoreAbstract || !class0.IsAbstract)
                   && method.MethodType != MethodType.Method
                   && method.MethodType != MethodType.ReadMethod
                   && method.MethodType != MethodType.WriteMethod);
        }

        /// <summary>
        /// Keeps tool buttons in step with RunContext incrementally. It drops stale buttons first,
        /// then adds new ones or refreshes changed ones, so unchanged buttons are not recreated.
        /// </summary>
        protected void CreateRunContextItems()
        {
            if (IsDisposed) return;

            try
            {
                SuspendLayout();
                // With no run context or no class, every tool button is removed from the strip and
                // the map.
                if (RunContext == null || Class == null)
                {
                    ClearToolButtons(_toolButtonMap.Keys.ToList());
                    Services.Visual.ClearAndDispose(_toolButtonMap);
                    return;
                }

                // Names are collected first because the map cannot change while it is being
                // enumerated.
                var names = new List<string>();
                foreach (var pair in _toolButtonMap)
                {
                    string name = pair.Key;
                    var method = RunContext.Methods[name] as Method;
                    // Stale means: the method is gone from RunContext, fails CheckMethod against
                    // the view context, or tool buttons are switched off.
                    if (method == null || !CheckMethod(method, ViewContext) || !ShowToolButtons)
                        names.Add(name);
                }
                ClearToolButtons(names);

                foreach (Method method in RunContext.Methods.Sorted)
                {
                    try
                    {
                        if (!_toolButtonMap.TryGetValue(method.Name, out ToolStripButton button))
                        {
                            if (CheckMethodByRunContext(method, ViewContext)) continue;
                            // A new name needs tool buttons enabled and the Button view mode. For
                            // example, the third button created goes to strip index 2.
                            if (ShowToolButtons && (method.ViewMode & ViewModes.Button) != 0)
                            {
                                button = new ToolStripButton(method.ShortName);
                                button.Click += item_Click;
                                toolStrip.Items.Insert(_toolButtonMap.Count, button);
                                _toolButtonMap.Add(method.Name, button);
                            }
                        }
                        else if (button.Tag is Method method0 && method.FullId == method0.FullId)
                        {
                            // An existing button already tagged with a method of the same FullId
                            // needs nothing. One with the same name but another FullId falls
                            // through and is re-tagged below.
                            continue;
                        }
                        // The button is null when the method was filtered out by ShowToolButtons
                        // or its view mode.
                        if (button == null) continue;

                        button.ImageIndex = method.ImageIndex;
                        // The Method tag drives both SetControls and item_Click.
                        button.Tag = method;
                        button.ToolTipText = string.IsNullOrEmpty(method.Description) ? method.Label : method.Description;
                        button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        button.TextImageRelation = TextImageRelation.ImageAboveText;
                    }
                    catch { }
                }
                Utils.RunDelayMethod(SetControls, 50);
            }
            finally { ResumeLayout(true); }
        }

        private static bool CheckMethod(Method method, Item context)
                            => method.Active && method.CheckRunableItem(context) && method.CheckViewItem(context);

        /// <summary>
        /// Unknown names are ignored. Removed buttons are unhooked and taken off the strip but not
        /// disposed here.
        /// </summary>
        private void ClearToolButtons(List<string> list)
        {
            foreach (string name in list)
            {
                if (!_toolButtonMap.ContainsKey(name)) continue;
                var button = _toolButtonMap[name];
                button.Click -= item_Click;
                toolStrip.Items.Remove(button);
                _toolButtonMap.Remove(name);
            }
        }

        public Class Class => RunContext is Class class0 ? class0 : RunContext?.Class;

        public void Update(ToolStrip toolBar)
        {
            if (toolBar == null) return;
            toolStrip.Invalidate();
            // Each item is moved out of toolBar (Mono's Add does not take it from its old owner),
            // so index 0 always holds the next item until the source is empty.
            while (toolBar.Items.Count > 0)
            {
                var item = toolBar.Items[0];
                // Right-aligned items show their image before the text; all others show it above
                // the text.
                item.TextImageRelation = item.Alignment == ToolStripItemAlignment.Right ? TextImageRelation.ImageBeforeText : TextImageRelation.ImageAboveText;
                toolBar.Items.Remove(item);
                toolStrip.Items.Add(item);
                _toolUpdateList.Add(item, toolBar);
            }
            // The emptied source strip is hidden. Clear does not show it again.
            toolBar.Visible = false;
        }

        /// <summary>
        /// Returns to toolBar only the items borrowed from it, in strip order. They are queued
        /// first so toolStrip.Items is not changed while it is being enumerated.
        /// </summary>
        public void Clear(ToolStrip toolBar)
        {
            var queue = new Queue<ToolStripItem>();
            foreach (ToolStripItem item in toolStrip.Items.OfType<ToolStripItem>())
                if (_toolUpdateList.ContainsKey(item) && _toolUpdateList[item] == toolBar)
                    queue.Enqueue(item);

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                _toolUpdateList.Remove(item);
                toolStrip.Items.Remove(item);
                toolBar.Items.Add((item));
            }
        }

        /// <summary>
        /// Any change on a Class run context triggers a control refresh.
        /// </summary>
        private void ViewToolBar_Changed(Item sender) => SetControls();

        private void ToolBar_BackColorChanged(object sender, EventArgs e) => BackColor = Color.Transparent;

        private void tbView_DropDownOpening(object sender, EventArgs e) => Menus.CheckMenuState(tbView.DropDownItems);

        private void tbRun_DropDownOpening(object sender, EventArgs e)
        {
            // The item context menu is attached only while the drop-down opens; its Closed handler
            // detaches it again.
            tbRun.DropDown = ItemContextMenuStrip;
            Menus.CheckMenuState(tbRun.DropDownItems);
        }

        private void view_Click(object sender, EventArgs e)
        {
            // Entries without a RunableStruct tag are ignored.
            if (((ToolStripItem)sender).Tag is RunableStruct rs)
                OnViewClick?.Invoke(rs.Method.Name);
        }

        private void item_Click(object sender, EventArgs e)
        {
            // The run is posted with BeginInvoke so it starts after click handling finishes.
            // RunContext is preferred, and ViewContext is used only when the method cannot run on
            // the run context.
            BeginInvoke(new Action(() =>
            {
                var method = ((ToolStripItem)sender).Tag as Method;
                if (RunContext != null && method.CheckRunableItem(RunContext))
                    RunContext.Run(this, method);
                else if (ViewContext != null && method.CheckRunableItem(ViewContext))
                    ViewContext.Run(this, method);
            }));
        }

        /// <summary>
        /// Opens the parent in a new ViewForm. The current view name is reused unless it is empty
        /// or the parent is an abstract class; in those cases the form chooses a view for the
        /// parent. Nothing opens if the decoded name is empty.
        /// </summary>
        private void tbParent_Click(object sender, EventArgs e)
        {
            if (ViewContext == null || ViewContext.Parent == null) return;
            var structure = ViewContext.Parent as StructureItem;
            var cls = ViewContext.Parent as Class;
            bool abstractCls = cls?.IsAbstract == true;
            if (!(FindForm() is ViewForm viewForm)) return;

            var view = viewForm.CurrentViewName;
            if (string.IsNullOrEmpty(view) | abstractCls) view = viewForm.GetView(structure);
            view = Utils.DecodeMethodName(view);
            if (string.IsNullOrEmpty(view)) return;
            Common.OpenForm(new ViewForm(structure, view));
        }

        /// <summary>
        /// Runs ShowClassConfig on a Class context or an Object context; other items do nothing.
        /// </summary>
        private void tbConfig_Click(object sender, EventArgs e)
        {
            if (ViewContext == null) return;
            if (!(ViewContext is Class cls))
            {
                if (!(ViewContext is Object obj)) return;
                obj.Run(@"ShowClassConfig");
                return;
            }
            cls.Run(@"ShowClassConfig");
        }

        /// <summary>
        /// Hover styling that makes the label look like a link.
        /// </summary>
        private void tbLabel_MouseEnter(object sender, EventArgs e)
        {
            tbLabel.Font = new Font(tbLabel.Font, FontStyle.Bold | FontStyle.Underline);
            tbLabel.Owner.Cursor = Cursors.Hand;
        }

        private void tbLabel_MouseLeave(object sender, EventArgs e)
        {
            tbLabel.Font = new Font(tbLabel.Font, FontStyle.Bold);
            tbLabel.Owner.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Inline editor for the caption, only for a writable Object with at least RW access. The
        /// label is replaced by a read-only text box that is blank when the label text is "?" or
        /// "New". A local loop pumps messages until the box loses focus or is disposed.
        /// </summary>
        private void tbLabel_Click(object sender, EventArgs e)
        {

            if (!(RunContext is Object obj) || obj.ReadOnly || obj.AccessLevel < AccessLevel.RW) return;
            var tb = new ToolStripTextBox(RunContext.Name) { ReadOnly = true };
            tbLabel.Visible = false;
            if (tbLabel.Text != @"?" && tbLabel.Text != @"New")
                tb.Text = tbLabel.Text;
            tb.KeyDown += tb_KeyDown;

            // The box fills the remaining width. For example, a 734-pixel strip with visible items
            // of 23, 85 and 55 pixels gives 734 − 10 − 163 = 561.
            int width = toolStrip.Width - 10;
            foreach (ToolStripItem item in toolStrip.Items)
                if (item.Visible) width -= item.Width;
            toolStrip.Items.Add(tb);
            tb.Size = new Size(width, tb.Size.Height);
            tb.Focus();
            while (!tb.IsDisposed && tb.Focused)
                Application.DoEvents();
            if (tb.IsDisposed) return;
            tb.Dispose();
            tbLabel.Visible = true;
        }

        /// <summary>
        /// Enter sends Tab, which moves focus away and ends the loop in tbLabel_Click.
        /// </summary>
        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                SendKeys.Send(@"{Tab}");
        }

        /// <summary>
        /// Short or hidden captions size themselves. A visible caption of 100 or more characters
        /// takes the strip width minus 5 and minus the widths of all other items, visible or not:
        /// for example, 734 − (5 + 200) = 529.
        /// </summary>
        private void toolStrip_Resize(object sender, EventArgs e)
        {
            if (!tbLabel.Visible || tbLabel.Text.Length < 100)
            {
                tbLabel.AutoSize = true;
                return;
            }

            tbLabel.AutoSize = false;

            int width = 5;
            foreach (ToolStripItem item in toolStrip.Items.OfType<ToolStripItem>().Where(item => !ReferenceEquals(item, tbLabel)))
                width += item.Width;
            tbLabel.Width = toolStrip.Width - width;
        }

        // Detached by an empty menu of its own: Mono's DropDown setter takes no null (it threw, and the clicked action never ran).
        private void runContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e) => tbRun.DropDown = new ToolStripDropDownMenu();

        /// <summary>
        /// Runs only once, guarded by IsDisposed. It unhooks every handler, clears tags and
        /// disposes the strip, the context menu, the tool buttons and the borrowed items.
        /// Exceptions are swallowed so base.Dispose and ClearAfterBase always run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            if (disposing)
            {
                try
                {
                    Services.Visual.ClearBeforeBase(this);
                    OnViewClick = null;
                    if (_runContext != null)
                    {
                        if (_runContext is Class tmp) tmp.Changed -= ViewToolBar_Changed;
                    }

                    if (tbParent != null) tbParent.Click -= tbParent_Click;
                    if (tbRun != null) tbRun.DropDownOpening -= tbRun_DropDownOpening;
                    if (tbView != null) tbView.DropDownOpening -= tbView_DropDownOpening;
                    if (tbConfig != null) tbConfig.Click -= tbConfig_Click;
                    if (tbLabel != null)
                    {
                        tbLabel.Click -= tbLabel_Click;
                        tbLabel.MouseEnter -= tbLabel_MouseEnter;
                        tbLabel.MouseLeave -= tbLabel_MouseLeave;
                    }
                    BackColorChanged -= ToolBar_BackColorChanged;

                    foreach (var item in toolStrip.Items.OfType<ToolStripItem>().Where(item => item != null))
                    {

                        item.Tag = null;
                        item.Click -= item_Click;

                        if (item is ToolStripTextBox tb1)
                            tb1.KeyDown -= tb_KeyDown;
                    }

                    if (toolStrip != null)
                    {
                        toolStrip.Resize -= toolStrip_Resize;
                        Services.Visual.ClearAndDispose(toolStrip);
                        toolStrip = null;
                    }
                    if (ItemContextMenuStrip != null)
                    {
                        ItemContextMenuStrip.Closed -= runContextMenuStrip_Closed;
                        Services.Visual.ClearAndDispose(ItemContextMenuStrip);
                    }

                    foreach (var pair in _toolButtonMap)
                    {
                        var button = pair.Value;
                        button.Tag = null;
                        button.Click -= item_Click;
                        Services.Visual.ClearAndDispose(button);
                    }
                    _toolButtonMap.Clear();
                    _toolButtonMap = null;

                    foreach (var pair in _toolUpdateList)
                    {
                        // A borrowed item is disposed only while its source strip is still alive;
                        // the source strip is then disposed as well.
                        if (pair.Key != null && !pair.Value.IsDisposed) pair.Key.Dispose();
                        if (pair.Value != null)
                            Services.Visual.ClearAndDispose(pair.Value);
                    }
                    _toolUpdateList.Clear();
                    _toolUpdateList = null;
                    _viewContext = null;
                    _runContext = null;
                }
                catch { }
            }
            base.Dispose(disposing);
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
                if (components != null) components.Dispose();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Builds the five fixed items. All except tbLabel are right-aligned, so tool buttons
        /// inserted at the front line up on the left. The config and parent buttons start hidden
        /// until SetControls evaluates access.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.tbConfig = new System.Windows.Forms.ToolStripButton();
            this.tbParent = new System.Windows.Forms.ToolStripButton();
            this.tbRun = new System.Windows.Forms.ToolStripDropDownButton();
            this.tbView = new System.Windows.Forms.ToolStripDropDownButton();
            this.tbLabel = new System.Windows.Forms.ToolStripLabel();
            this.ItemContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbConfig,
            this.tbParent,
            this.tbRun,
            this.tbView,
            this.tbLabel});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(734, 30);
            this.toolStrip.TabIndex = 7;
            this.toolStrip.Text = "toolStrip1";
            this.toolStrip.Resize += new System.EventHandler(this.toolStrip_Resize);
            // 
            // tbConfig
            // 
            this.tbConfig.AccessibleName = "1";
            this.tbConfig.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbConfig.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbConfig.Image = ((System.Drawing.Image)(Images.getImage(16, Icons.EmployeeOptions)));
            this.tbConfig.ImageTransparentColor = System.Drawing.Color.Olive;
            this.tbConfig.Name = "tbConfig";
            this.tbConfig.Size = new System.Drawing.Size(23, 27);
            this.tbConfig.Text = "Конфигуратор";
            this.tbConfig.Visible = false;
            this.tbConfig.Click += new System.EventHandler(this.tbConfig_Click);
            // 
            // tbParent
            // 
            this.tbParent.AccessibleName = "1";
            this.tbParent.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbParent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbParent.Image = ((System.Drawing.Image)(Images.getImage(16, Icons.TreeDrillDown)));
            this.tbParent.ImageTransparentColor = System.Drawing.Color.Olive;
            this.tbParent.Name = "tbParent";
            this.tbParent.Size = new System.Drawing.Size(23, 27);
            this.tbParent.Text = "Родитель";
            this.tbParent.Visible = false;
            this.tbParent.Click += new System.EventHandler(this.tbParent_Click);
            // 
            // tbRun
            // 
            this.tbRun.AccessibleName = "1";
            this.tbRun.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbRun.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.tbRun.Image = ((System.Drawing.Image)(Images.getImage(16, Icons.Actions)));
            this.tbRun.ImageTransparentColor = System.Drawing.Color.White;
            this.tbRun.Name = "tbRun";
            this.tbRun.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.tbRun.Size = new System.Drawing.Size(85, 27);
            this.tbRun.Text = "Действие";
            this.tbRun.DropDownOpening += new System.EventHandler(this.tbRun_DropDownOpening);
            // 
            // tbView
            // 
            this.tbView.AccessibleName = "1";
            this.tbView.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbView.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.tbView.Image = ((System.Drawing.Image)(Images.getImage(16, Icons.OptionsLayout)));
            this.tbView.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.tbView.Name = "tbView";
            this.tbView.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.tbView.Size = new System.Drawing.Size(55, 27);
            this.tbView.Text = "Вид";
            this.tbView.DropDownOpening += new System.EventHandler(this.tbView_DropDownOpening);
            // 
            // tbLabel
            // 
            this.tbLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.tbLabel.ForeColor = System.Drawing.Color.BlueViolet;
            this.tbLabel.Name = "tbLabel";
            this.tbLabel.Size = new System.Drawing.Size(44, 27);
            this.tbLabel.Text = "Label";
            this.tbLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tbLabel.MouseEnter += new System.EventHandler(this.tbLabel_MouseEnter);
            this.tbLabel.MouseLeave += new System.EventHandler(this.tbLabel_MouseLeave);
            this.tbLabel.Click += new System.EventHandler(this.tbLabel_Click);
            // 
            // ItemContextMenuStrip
            // 
            this.ItemContextMenuStrip.Name = "ItemContextMenuStrip";
            this.ItemContextMenuStrip.Size = new System.Drawing.Size(153, 26);
            this.ItemContextMenuStrip.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.runContextMenuStrip_Closed);
            // 
            // ViewToolBar
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.toolStrip);
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(0, 30);
            this.Name = "ViewToolBar";
            this.Size = new System.Drawing.Size(734, 30);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }

}
