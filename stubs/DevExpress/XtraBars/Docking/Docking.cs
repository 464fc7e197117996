// Stand-in for the DevExpress docking library (DevExpress.XtraBars.Docking, Docking2010), written from the
// way 005's MainForm uses it: a dock panel is a Panel docked at a form edge with a caption header (custom
// buttons, close button); auto-hide collapses it to a narrow captioned strip that opens on click.
// Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking2010;

namespace DevExpress.XtraBars.Docking2010
{
    /// <summary>
    /// Imitates the DevExpress docking classes with WinForms panels. A DockPanel keeps its own
    /// visibility, an expanded flag and its open width. Apply turns these into the base visibility,
    /// the children's visibility and the on-screen width, then rebuilds the header buttons and lays
    /// out the parent again. DockManager only stores panels and passes on active-panel changes and
    /// closed panels.
    /// </summary>
    public enum ButtonStyle { PushButton, CheckButton }

    public interface IButton
    {
        string Caption { get; }
        bool Enabled { get; }
        bool Visible { get; }
    }

    public class ButtonEventArgs : EventArgs
    {
        public ButtonEventArgs(IButton button) { Button = button; }
        public IButton Button { get; private set; }
    }
    public delegate void ButtonEventHandler(object sender, ButtonEventArgs e);
}

namespace DevExpress.XtraBars.Docking2010.Views
{
    public enum DockingViewStyle { Default, Classic, Light }
}

namespace DevExpress.XtraBars.Docking2010.Views.WindowsUI
{
    /// <summary>Kind of a tile-view content container (the namespace is imported by 005; nothing else is used).</summary>
    public enum ContentContainerType { Page, PageGroup, TileContainer }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
    public enum DockVisibility { Visible, Hidden, AutoHide }

    public class DockPanelEventArgs : EventArgs
    {
        public DockPanelEventArgs(DockPanel panel) { Panel = panel; }
        public DockPanel Panel { get; private set; }
    }
    public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);

    public class DockPanelCancelEventArgs : DockPanelEventArgs
    {
        public DockPanelCancelEventArgs(DockPanel panel) : base(panel) { }
        public bool Cancel { get; set; }
    }
    public delegate void DockPanelCancelEventHandler(object sender, DockPanelCancelEventArgs e);

    public class ActivePanelChangedEventArgs : DockPanelEventArgs
    {
        public ActivePanelChangedEventArgs(DockPanel panel, DockPanel oldPanel) : base(panel) { OldPanel = oldPanel; }
        public DockPanel OldPanel { get; private set; }
    }
    public delegate void ActivePanelChangedEventHandler(object sender, ActivePanelChangedEventArgs e);

    public class CustomHeaderButtonImageOptions
    {
        public Image Image { get; set; }
    }

    /// <summary>A button in a dock panel's caption; a click raises the panel's CustomButtonClick.</summary>
    public class CustomHeaderButton : IButton
    {
        public CustomHeaderButton() { Enabled = Visible = true; ImageOptions = new CustomHeaderButtonImageOptions(); }
        /// <summary>
        /// isLeft, toolTip, superTip, useCaption, appearance and groupIndex are stored but never
        /// read. UpdateHeader puts every button at the caption's right and uses Caption as its
        /// tooltip, whereas DevExpress places isLeft buttons on the left and shows ToolTip.
        /// </summary>
        public CustomHeaderButton(string caption, bool isChecked, CustomHeaderButtonImageOptions imageOptions, ButtonStyle style,
            string toolTip, int visibleIndex, bool enabled, SuperToolTip superTip, bool useCaption, bool isLeft, bool visible,
            SerializableAppearanceObject appearance, object tag, int groupIndex)
        {
            Caption = caption; Checked = isChecked; ImageOptions = imageOptions ?? new CustomHeaderButtonImageOptions();
            Style = style; ToolTip = toolTip; VisibleIndex = visibleIndex; Enabled = enabled; SuperTip = superTip;
            UseCaption = useCaption; Visible = visible; Appearance = appearance; Tag = tag; GroupIndex = groupIndex;
        }
        public string Caption { get; set; }
        public bool Checked { get; set; }
        public CustomHeaderButtonImageOptions ImageOptions { get; private set; }
        /// <summary>
        /// A CheckButton is not toggled on click and Checked is never shown, whereas in DevExpress
        /// clicking such a button flips Checked.
        /// </summary>
        public ButtonStyle Style { get; set; }
        public string ToolTip { get; set; }
        public int VisibleIndex { get; set; }
        public bool Enabled { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public bool UseCaption { get; set; }
        public bool Visible { get; set; }
        public SerializableAppearanceObject Appearance { get; set; }
        public object Tag { get; set; }
        public int GroupIndex { get; set; }
    }

    public class CustomHeaderButtonCollection : IEnumerable
    {
        private readonly DockPanel panel;
        private readonly List<IButton> list = new List<IButton>();
        internal CustomHeaderButtonCollection(DockPanel panel) { this.panel = panel; }
        public int Count { get { return list.Count; } }
        public IButton this[int index] { get { return list[index]; } }
        public void Add(IButton button) { list.Add(button); panel.UpdateHeader(); }
        public void AddRange(IButton[] buttons) { list.AddRange(buttons); panel.UpdateHeader(); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class DockPanelOptions
    {
        private readonly DockPanel panel;
        private bool showCloseButton = true;
        internal DockPanelOptions(DockPanel panel) { this.panel = panel; }
        /// <summary>
        /// The AllowDock, floating and maximize options are stored but never read: panels cannot be
        /// dragged, floated or maximized here, unlike in DevExpress.
        /// </summary>
        public bool AllowDockBottom { get; set; } = true;
        public bool AllowDockFill { get; set; } = true;
        public bool AllowDockLeft { get; set; } = true;
        public bool AllowDockRight { get; set; } = true;
        public bool AllowDockTop { get; set; } = true;
        public bool AllowFloating { get; set; } = true;
        public bool FloatOnDblClick { get; set; } = true;
        public bool ShowMaximizeButton { get; set; } = true;
        /// <summary>
        /// Never read: a docked panel gets no pin button to switch it to auto-hide, which
        /// DevExpress shows while this is true; the only pin appears on an opened auto-hide panel.
        /// </summary>
        public bool ShowAutoHideButton { get; set; } = true;
        public bool ShowCloseButton { get { return showCloseButton; } set { showCloseButton = value; panel.UpdateHeader(); } }
    }

    /// <summary>Holds a dock panel's content.</summary>
    [ToolboxItem(false)]
    public class ControlContainer : Panel
    {
        public ControlContainer() { Dock = DockStyle.Fill; }
    }

    /// <summary>The form edge strip for auto-hidden panels; as wide as the panels it shows.</summary>
    [ToolboxItem(false)]
    public class AutoHideContainer : Panel
    {
        internal DockManager Manager { get; set; }

        protected override void OnLayout(LayoutEventArgs e)
        {
            bool vertical = Dock == DockStyle.Top || Dock == DockStyle.Bottom;
            int size = 0;
            foreach (Control c in Controls) if (c.Visible) size += vertical ? c.Height : c.Width;
            if (vertical) { if (Height != size) Height = size; }
            else if (Width != size) Width = size;
            base.OnLayout(e);
        }
    }

    /// <summary>
    /// A panel docked at an edge with a caption header. Visibility Hidden hides it; AutoHide collapses it to
    /// a strip showing its caption, which opens on click and closes again on HideImmediately or the pin button.
    /// </summary>
    [ToolboxItem(false)]
    public class DockPanel : Panel
    {
        private const int CollapsedSize = 22;
        private readonly Panel header = new Panel();
        private readonly Label caption = new Label();
        private readonly ToolStrip buttons = new ToolStrip();
        private DockVisibility visibility = DockVisibility.Visible;
        private DockingStyle dock = DockingStyle.Left;
        private int width;
        private bool expanded;
        private DockManager manager;

        public DockPanel()
        {
            Options = new DockPanelOptions(this);
            CustomHeaderButtons = new CustomHeaderButtonCollection(this);
            header.Dock = DockStyle.Top;
            header.Height = 25;
            caption.Dock = DockStyle.Fill;
            caption.TextAlign = ContentAlignment.MiddleLeft;
            caption.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            buttons.Dock = DockStyle.Right;
            buttons.GripStyle = ToolStripGripStyle.Hidden;
            buttons.AutoSize = true;
            buttons.CanOverflow = false;
            buttons.BackColor = Color.Transparent;
            header.Controls.Add(caption);
            header.Controls.Add(buttons);
            Controls.Add(header);
            UpdateHeader();
        }

        public Guid ID { get; set; }
        public Size OriginalSize { get; set; }
        public DockingStyle SavedDock { get; set; }
        public int SavedIndex { get; set; }
        public double SavedSizeFactor { get; set; }
        public DockPanelOptions Options { get; private set; }
        public CustomHeaderButtonCollection CustomHeaderButtons { get; private set; }

        public event DockPanelCancelEventHandler ClosingPanel;
        public event ButtonEventHandler CustomButtonClick;

        public DockManager DockManager
        {
            get
            {
                if (manager != null) return manager;
                var ahc = Parent as AutoHideContainer;
                return ahc != null ? ahc.Manager : null;
            }
            internal set { manager = value; }
        }

        public new DockingStyle Dock
        {
            get { return dock; }
            set
            {
                dock = value;
                // Float maps to DockStyle.None, so the panel stays inside its parent; no floating
                // window is made as in DevExpress.
                base.Dock = value == DockingStyle.Top ? DockStyle.Top : value == DockingStyle.Bottom ? DockStyle.Bottom
                    : value == DockingStyle.Right ? DockStyle.Right : value == DockingStyle.Fill ? DockStyle.Fill
                    : value == DockingStyle.Left ? DockStyle.Left : DockStyle.None;
            }
        }

        /// <summary>The open width; while collapsed the panel is narrower on screen.</summary>
        public new int Width
        {
            get { return Collapsed ? width : base.Width; }
            set { width = value; if (!Collapsed) base.Width = value; if (Parent != null) Parent.PerformLayout(); }
        }

        public DockVisibility Visibility
        {
            get { return visibility; }
            set
            {
                if (!Collapsed) width = base.Width;
                visibility = value;
                expanded = false;
                Apply();
            }
        }

        private bool Collapsed { get { return visibility == DockVisibility.AutoHide && !expanded; } }

        public new void Show() { if (visibility == DockVisibility.Hidden) Visibility = DockVisibility.Visible; else base.Show(); }

        /// <summary>Closes an opened auto-hide panel at once.</summary>
        public void HideImmediately() { if (visibility == DockVisibility.AutoHide && expanded) { expanded = false; Apply(); } }

        private void Apply()
        {
            base.Visible = visibility != DockVisibility.Hidden;
            foreach (Control c in Controls) c.Visible = !Collapsed;
            if (width <= 0) width = base.Width > CollapsedSize ? base.Width : Math.Max(OriginalSize.Width, 200);
            // An auto-hidden panel only narrows in place and is never moved into an
            // AutoHideContainer. Once opened, it takes layout space and stays open, whereas
            // DevExpress slides it over the form's content and hides it again when the mouse or
            // focus leaves.
            base.Width = Collapsed ? CollapsedSize : width;
            UpdateHeader();
            Invalidate();
            if (Parent != null) Parent.PerformLayout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!Collapsed) return;
            var state = e.Graphics.Save();
            e.Graphics.TranslateTransform(ClientSize.Width - 4, 6);
            e.Graphics.RotateTransform(90);
            e.Graphics.DrawString(Text, Font, SystemBrushes.ControlText, 0, 0);
            e.Graphics.Restore(state);
        }

        protected override void OnClick(EventArgs e)
        {
            if (Collapsed) { expanded = true; Apply(); }
            base.OnClick(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (DockManager != null) DockManager.ActivePanel = this;
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); caption.Text = Text; Invalidate(); }

        internal void UpdateHeader()
        {
            if (buttons == null) return;
            var old = new List<ToolStripItem>();
            foreach (ToolStripItem i in buttons.Items) old.Add(i);
            buttons.Items.Clear();
            foreach (var i in old) i.Dispose();
            var list = new List<IButton>();
            foreach (IButton b in CustomHeaderButtons) list.Add(b);
            list.Sort((a, b) => Index(a).CompareTo(Index(b)));
            foreach (var b in list)
            {
                if (!b.Visible) continue;
                var button = b;
                var chb = b as CustomHeaderButton;
                var image = chb != null ? chb.ImageOptions.Image : null;
                var item = new ToolStripButton(image == null ? b.Caption : null, image) { Enabled = b.Enabled, ToolTipText = b.Caption };
                item.Click += (s, e) => { if (CustomButtonClick != null) CustomButtonClick(this, new ButtonEventArgs(button)); };
                buttons.Items.Add(item);
            }
            if (visibility == DockVisibility.AutoHide && expanded)
            {
                var pin = new ToolStripButton("\u2190") { ToolTipText = "Auto Hide" };
                pin.Click += (s, e) => HideImmediately();
                buttons.Items.Add(pin);
            }
            if (Options.ShowCloseButton)
            {
                var close = new ToolStripButton("\u00d7") { ToolTipText = "Close" };
                close.Click += (s, e) => Close();
                buttons.Items.Add(close);
            }
        }

        private static int Index(IButton b) { var c = b as CustomHeaderButton; return c != null ? c.VisibleIndex : 0; }

        /// <summary>Asks ClosingPanel; unless cancelled the panel is hidden and the manager's ClosedPanel raised.</summary>
        internal void Close()
        {
            var e = new DockPanelCancelEventArgs(this);
            if (ClosingPanel != null) ClosingPanel(this, e);
            if (e.Cancel) return;
            Visibility = DockVisibility.Hidden;
            if (DockManager != null) DockManager.OnClosedPanel(this);
        }
    }

    public class DockPanelCollection : IEnumerable
    {
        private readonly DockManager manager;
        private readonly List<DockPanel> list = new List<DockPanel>();
        internal DockPanelCollection(DockManager manager) { this.manager = manager; }
        public int Count { get { return list.Count; } }
        public DockPanel this[int index] { get { return list[index]; } }
        public void AddRange(DockPanel[] panels) { foreach (var p in panels) { p.DockManager = manager; list.Add(p); } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class AutoHideContainerCollection : IEnumerable
    {
        private readonly DockManager manager;
        private readonly List<AutoHideContainer> list = new List<AutoHideContainer>();
        internal AutoHideContainerCollection(DockManager manager) { this.manager = manager; }
        public int Count { get { return list.Count; } }
        public AutoHideContainer this[int index] { get { return list[index]; } }
        public void AddRange(AutoHideContainer[] containers) { foreach (var c in containers) { c.Manager = manager; list.Add(c); } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class DockingOptions
    {
        public bool FloatOnDblClick { get; set; } = true;
        /// <summary>
        /// Stored only; this stub has no slide animation for it to skip.
        /// </summary>
        public bool HideImmediatelyOnAutoHide { get; set; }
        public bool ShowMaximizeButton { get; set; } = true;
    }

    /// <summary>Keeps the form's dock panels; reports the active panel and closed panels.</summary>
    public class DockManager : Component, ISupportInitialize
    {
        private DockPanel activePanel;

        public DockManager()
        {
            RootPanels = new DockPanelCollection(this);
            AutoHideContainers = new AutoHideContainerCollection(this);
            DockingOptions = new DockingOptions();
            TopZIndexControls = new System.Collections.Specialized.StringCollection();
        }
        public DockManager(IContainer container) : this() { if (container != null) container.Add(this); }

        public DockPanelCollection RootPanels { get; private set; }
        public AutoHideContainerCollection AutoHideContainers { get; private set; }
        public DockingOptions DockingOptions { get; private set; }
        public System.Collections.Specialized.StringCollection TopZIndexControls { get; private set; }
        public BarAndDockingController Controller { get; set; }
        public ContainerControl Form { get; set; }
        public object Images { get; set; }

        public event ActivePanelChangedEventHandler ActivePanelChanged;
        public event DockPanelEventHandler ClosedPanel;

        public DockPanel ActivePanel
        {
            get { return activePanel; }
            set
            {
                if (activePanel == value) return;
                var old = activePanel;
                activePanel = value;
                if (ActivePanelChanged != null) ActivePanelChanged(this, new ActivePanelChangedEventArgs(value, old));
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        internal void OnClosedPanel(DockPanel panel) { if (ClosedPanel != null) ClosedPanel(this, new DockPanelEventArgs(panel)); }
    }
}
