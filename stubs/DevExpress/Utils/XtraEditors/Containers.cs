// Stand-in for the DevExpress library (DevExpress.XtraEditors forms, user controls, panels and
// splitters), written from the callers' usage in 004/005: each on the nearest WinForms control,
// with the appearance and look-and-feel settings the callers set.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public enum SplitCollapsePanel { None, Panel1, Panel2 }
    public enum SplitPanelVisibility { Both, Panel1, Panel2 }

    /// <summary>Maps the editors' border styles onto a WinForms border style.</summary>
    internal static class Borders
    {
        public static BorderStyle ToWinForms(BorderStyles style)
        {
            switch (style)
            {
                case BorderStyles.NoBorder: return BorderStyle.None;
                case BorderStyles.Style3D: return BorderStyle.Fixed3D;
                default: return BorderStyle.FixedSingle;
            }
        }
    }

    /// <summary>A form with appearance and look-and-feel settings.</summary>
    public class XtraForm : Form, ISupportLookAndFeel
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;

        public XtraForm()
        {
            lookAndFeel = new UserLookAndFeel(this);
            appearance.Attach(this);
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
        public bool AllowFormSkin { get; set; }
    }

    /// <summary>A user control with appearance and look-and-feel settings.</summary>
    public class XtraUserControl : UserControl, ISupportLookAndFeel
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;

        public XtraUserControl()
        {
            lookAndFeel = new UserLookAndFeel(this);
            appearance.Attach(this);
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
    }

    /// <summary>A scrolling container.</summary>
    public class XtraScrollableControl : ScrollableControl, ISupportLookAndFeel
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;

        public XtraScrollableControl()
        {
            lookAndFeel = new UserLookAndFeel(this);
            appearance.Attach(this);
            AutoScroll = true;
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
    }

    /// <summary>A plain panel.</summary>
    public class XtraPanel : Panel
    {
    }

    /// <summary>A panel with a border style, appearance and an optional content image.</summary>
    public class PanelControl : Panel, ISupportLookAndFeel, ISupportInitialize
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;
        private BorderStyles borderStyle = BorderStyles.Default;

        public PanelControl()
        {
            lookAndFeel = new UserLookAndFeel(this);
            appearance.Attach(this);
            base.BorderStyle = Borders.ToWinForms(borderStyle);
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }

        public new BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; base.BorderStyle = Borders.ToWinForms(value); }
        }

        /// <summary>An image drawn centred in the panel.</summary>
        public Image ContentImage
        {
            get { return BackgroundImage; }
            set { BackgroundImage = value; BackgroundImageLayout = ImageLayout.Center; }
        }

        public void BeginInit() { SuspendLayout(); }
        public void EndInit() { ResumeLayout(true); }
    }

    /// <summary>One of the two panels of a SplitContainerControl.</summary>
    [ToolboxItem(false)]
    public class SplitGroupPanel : PanelControl
    {
        public SplitGroupPanel()
        {
            Shown = true;
            Dock = DockStyle.Fill;
            BorderStyle = BorderStyles.NoBorder;
        }

        /// <summary>Raised when code sets Visible: the split container hides or shows the panel's side.</summary>
        internal event EventHandler VisibleSet;

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            Shown = value;
            if (VisibleSet != null) VisibleSet(this, EventArgs.Empty);
        }

        /// <summary>Whether code last set the panel visible.</summary>
        internal bool Shown { get; private set; }
    }

    public class SplitGroupPanelCollapsedEventArgs : EventArgs
    {
        public SplitGroupPanelCollapsedEventArgs(bool collapsed) { Collapsed = collapsed; }
        public bool Collapsed { get; private set; }
    }

    public delegate void SplitGroupPanelCollapsedEventHandler(object sender, SplitGroupPanelCollapsedEventArgs e);

    /// <summary>
    /// Two panels with a splitter. Panel1/Panel2 are SplitGroupPanels filling the WinForms split
    /// container's own panels; Collapsed hides CollapsePanel, PanelVisibility shows one or both.
    /// </summary>
    public class SplitContainerControl : SplitContainer, ISupportLookAndFeel, ISupportInitialize
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;
        private readonly SplitGroupPanel panel1 = new SplitGroupPanel { Name = "Panel1" };
        private readonly SplitGroupPanel panel2 = new SplitGroupPanel { Name = "Panel2" };
        private SplitCollapsePanel collapsePanel = SplitCollapsePanel.None;
        private SplitPanelVisibility panelVisibility = SplitPanelVisibility.Both;
        private bool collapsed;

        public SplitContainerControl()
        {
            lookAndFeel = new UserLookAndFeel(this);
            appearance.Attach(this);
            base.Panel1.Controls.Add(panel1);
            base.Panel2.Controls.Add(panel2);
            EventHandler visibleSet = delegate { UpdatePanels(); };
            panel1.VisibleSet += visibleSet;
            panel2.VisibleSet += visibleSet;
        }

        public new SplitGroupPanel Panel1 { get { return panel1; } }
        public new SplitGroupPanel Panel2 { get { return panel2; } }
        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }

        /// <summary>
        /// The size of the first panel (the splitter's distance from the left or top). A position the
        /// current size cannot take yet is kept and placed once the control is large enough.
        /// </summary>
        public int SplitterPosition
        {
            get { return pendingPosition >= 0 ? pendingPosition : SplitterDistance; }
            set
            {
                pendingPosition = value;
                PlaceSplitter();
            }
        }

        private int pendingPosition = -1;

        private void PlaceSplitter()
        {
            if (pendingPosition < 0) return;
            int max = (Orientation == Orientation.Vertical ? Width : Height) - SplitterWidth - Panel2MinSize;
            if (max < Panel1MinSize || max < pendingPosition) return;
            int position = Math.Max(Panel1MinSize, pendingPosition);
            pendingPosition = -1;
            SplitterDistance = position;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            PlaceSplitter();
        }

        /// <summary>Which panel Collapsed hides.</summary>
        public SplitCollapsePanel CollapsePanel
        {
            get { return collapsePanel; }
            set { collapsePanel = value; UpdatePanels(); }
        }

        /// <summary>Hides CollapsePanel while true; SplitGroupPanelCollapsed tells of each change.</summary>
        public bool Collapsed
        {
            get { return collapsed; }
            set
            {
                if (collapsed == value) return;
                collapsed = value;
                UpdatePanels();
                OnSplitGroupPanelCollapsed(new SplitGroupPanelCollapsedEventArgs(value));
            }
        }

        public SplitPanelVisibility PanelVisibility
        {
            get { return panelVisibility; }
            set { panelVisibility = value; UpdatePanels(); }
        }

        public bool Horizontal
        {
            get { return Orientation == Orientation.Vertical; }
            set { Orientation = value ? Orientation.Vertical : Orientation.Horizontal; }
        }

        public event SplitGroupPanelCollapsedEventHandler SplitGroupPanelCollapsed;

        protected virtual void OnSplitGroupPanelCollapsed(SplitGroupPanelCollapsedEventArgs e)
        {
            if (SplitGroupPanelCollapsed != null) SplitGroupPanelCollapsed(this, e);
        }

        private void UpdatePanels()
        {
            // A panel set invisible gives its side up to the other panel.
            bool hide1 = panelVisibility == SplitPanelVisibility.Panel2 || (collapsed && collapsePanel == SplitCollapsePanel.Panel1) || !panel1.Shown;
            bool hide2 = panelVisibility == SplitPanelVisibility.Panel1 || (collapsed && collapsePanel == SplitCollapsePanel.Panel2) || !panel2.Shown;
            // One panel always stays: the split container cannot hide both.
            if (hide1 && hide2) hide2 = false;
            if (!hide1) Panel1Collapsed = false;
            if (!hide2) Panel2Collapsed = false;
            if (hide1) Panel1Collapsed = true;
            if (hide2) Panel2Collapsed = true;
        }

        void ISupportInitialize.BeginInit() { SuspendLayout(); }
        void ISupportInitialize.EndInit() { ResumeLayout(true); }
    }

    /// <summary>A splitter with look-and-feel settings.</summary>
    public class SplitterControl : Splitter, ISupportLookAndFeel
    {
        private readonly UserLookAndFeel lookAndFeel;
        public SplitterControl() { lookAndFeel = new UserLookAndFeel(this); }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
    }

    /// <summary>A vertical scroll bar.</summary>
    public class VScrollBar : System.Windows.Forms.VScrollBar
    {
        /// <summary>Raises Scroll for a scroll the owner made.</summary>
        internal void RaiseScroll(ScrollEventArgs e) { OnScroll(e); }
    }

    /// <summary>A horizontal scroll bar.</summary>
    public class HScrollBar : System.Windows.Forms.HScrollBar
    {
    }
}
