// Stand-in for the DevExpress navigation bar (DevExpress.XtraNavBar), written from the way 005's MainForm uses
// it (navigation pane style): the active group's caption on top, its control container filling the middle,
// and one button per group at the bottom that makes that group active. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraNavBar
{
    public enum NavBarViewKind { Default, ExplorerBar, NavigationPane, SideBar }
    public enum NavBarGroupStyle { Default, SmallIconsText, LargeIconsText, SmallIconsList, LargeIconsList, ControlContainer }
    public enum NavBarImage { Default, Small, Large }

    public class NavBarGroupEventArgs : EventArgs
    {
        public NavBarGroupEventArgs(NavBarGroup group) { Group = group; }
        public NavBarGroup Group { get; private set; }
    }
    public delegate void NavBarGroupEventHandler(object sender, NavBarGroupEventArgs e);

    /// <summary>The panel holding a group's controls.</summary>
    [ToolboxItem(false)]
    public class NavBarGroupControlContainer : Panel
    {
        public NavBarGroupControlContainer() { Dock = DockStyle.Fill; }
    }

    public class NavBarGroup : Component
    {
        private string caption = string.Empty;
        private bool visible = true, navigationPaneVisible = true;
        private Image smallImage;

        public NavBarGroup() { ControlContainer = new NavBarGroupControlContainer(); }
        public NavBarGroup(string caption) : this() { this.caption = caption; }

        public NavBarControl NavBar { get; internal set; }
        public NavBarGroupControlContainer ControlContainer { get; private set; }
        public object Tag { get; set; }
        /// <summary>
        /// GroupStyle is stored only, and every group shows its control container here. In
        /// DevExpress only the ControlContainer style shows the container; the other styles show
        /// the group's item links.
        /// </summary>
        public NavBarGroupStyle GroupStyle { get; set; }
        public NavBarImage GroupCaptionUseImage { get; set; }
        /// <summary>
        /// SmallImageIndex and LargeImageIndex are stored only, and a group button here shows only
        /// SmallImage. In DevExpress an index picks an image from the nav bar's SmallImages or
        /// LargeImages list.
        /// </summary>
        public int SmallImageIndex { get; set; } = -1;
        public int LargeImageIndex { get; set; } = -1;
        public bool Expanded { get; set; }

        public string Caption { get { return caption; } set { caption = value ?? string.Empty; Changed(); } }
        public Image SmallImage { get { return smallImage; } set { smallImage = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public bool NavigationPaneVisible { get { return navigationPaneVisible; } set { navigationPaneVisible = value; Changed(); } }

        private void Changed() { if (NavBar != null) NavBar.UpdateView(); }
    }

    public class NavBarGroupCollection : IEnumerable
    {
        private readonly NavBarControl navBar;
        private readonly List<NavBarGroup> list = new List<NavBarGroup>();
        internal NavBarGroupCollection(NavBarControl navBar) { this.navBar = navBar; }
        public int Count { get { return list.Count; } }
        public NavBarGroup this[int index] { get { return list[index]; } }
        public NavBarGroup Add() { return Add(new NavBarGroup()); }
        public NavBarGroup Add(NavBarGroup group)
        {
            group.NavBar = navBar;
            list.Add(group);
            navBar.Controls.Add(group.ControlContainer);
            navBar.UpdateView();
            return group;
        }
        public void AddRange(NavBarGroup[] groups) { foreach (var g in groups) Add(g); }
        public int IndexOf(NavBarGroup group) { return list.IndexOf(group); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    /// <summary>
    /// These options are stored only. This stub draws no expand button, overflow button, overflow
    /// panel or splitter, all of which the DevExpress navigation pane shows when they are set.
    /// </summary>
    public class OptionsNavPane
    {
        public int ExpandedWidth { get; set; }
        public bool ShowExpandButton { get; set; } = true;
        public bool ShowOverflowButton { get; set; } = true;
        public bool ShowOverflowPanel { get; set; } = true;
        public bool ShowSplitter { get; set; } = true;
    }

    [ToolboxItem(false)]
    public class NavBarControl : Panel, ISupportInitialize
    {
        private readonly Label header = new Label();
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel();
        private NavBarGroup activeGroup;
        private int updating;
        private bool hideGroupCaptions, inUpdate, again;

        public NavBarControl()
        {
            Groups = new NavBarGroupCollection(this);
            OptionsNavPane = new OptionsNavPane();
            header.Dock = DockStyle.Top;
            header.Height = 24;
            header.TextAlign = ContentAlignment.MiddleLeft;
            header.Font = new Font(Control.DefaultFont.FontFamily, 10f, FontStyle.Bold);
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.TopDown;
            buttons.WrapContents = false;
            buttons.AutoSize = true;
            buttons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(header);
            Controls.Add(buttons);
        }

        public NavBarGroupCollection Groups { get; private set; }
        public OptionsNavPane OptionsNavPane { get; private set; }
        /// <summary>
        /// This hides the panel's own BorderStyle and is stored only, so the stub draws no border
        /// for it, unlike DevExpress, which paints the chosen border.
        /// </summary>
        public new BorderStyles BorderStyle { get; set; }
        public object SmallImages { get; set; }
        public object LargeImages { get; set; }
        public string ContentButtonHint { get; set; }
        public object MenuManager { get; set; }
        /// <summary>
        /// PaintStyleKind is stored only. The layout is always the navigation-pane one, whereas
        /// DevExpress switches between explorer bar, side bar and navigation pane views by this
        /// value.
        /// </summary>
        public NavBarViewKind PaintStyleKind { get; set; }
        public bool StoreDefaultPaintStyleName { get; set; }
        public bool ShowGroupHint { get; set; } = true;
        public bool NavigationPaneOverflowPanelUseSmallImages { get; set; }
        /// <summary>
        /// This limit is ignored, and a button is made for every visible group. DevExpress limits
        /// the group buttons to this number and moves the rest to the overflow panel.
        /// </summary>
        public int NavigationPaneMaxVisibleGroups { get; set; } = -1;
        public bool HideGroupCaptions { get { return hideGroupCaptions; } set { hideGroupCaptions = value; UpdateView(); } }

        public event NavBarGroupEventHandler ActiveGroupChanged;

        /// <summary>The group whose controls are shown; setting it raises ActiveGroupChanged.</summary>
        public NavBarGroup ActiveGroup
        {
            get { return activeGroup; }
            set
            {
                if (activeGroup == value) return;
                activeGroup = value;
                UpdateView();
                if (ActiveGroupChanged != null) ActiveGroupChanged(this, new NavBarGroupEventArgs(value));
            }
        }

        public void BeginUpdate() { updating++; }
        public void EndUpdate() { if (updating > 0 && --updating == 0) UpdateView(); }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        /// <summary>Shows the active group's container and a button per group; with no active group the first visible
        /// one becomes active (ActiveGroupChanged is raised for it). Showing a container can make the project's
        /// controls change their group (VisibleChanged handlers); such changes are applied after.</summary>
        internal void UpdateView()
        {
            if (updating > 0) return;
            if (inUpdate) { again = true; return; }
            inUpdate = true;
            try
            {
                do { again = false; Arrange(); } while (again);
            }
            finally { inUpdate = false; }
        }

        private void Arrange()
        {
            NavBarGroup taken = null;
            if (activeGroup == null || !activeGroup.Visible || activeGroup.NavBar != this)
            {
                activeGroup = null;
                foreach (NavBarGroup g in Groups) if (g.Visible) { activeGroup = taken = g; break; }
            }
            SuspendLayout();
            header.Text = activeGroup == null ? string.Empty : activeGroup.Caption;
            header.Visible = !hideGroupCaptions && activeGroup != null;
            var old = new List<Control>();
            foreach (Control c in buttons.Controls) old.Add(c);
            buttons.Controls.Clear();
            foreach (var c in old) c.Dispose();
            foreach (NavBarGroup g in Groups)
            {
                g.ControlContainer.Visible = g == activeGroup;
                if (!g.Visible || !g.NavigationPaneVisible) continue;
                var group = g;
                var button = new Button
                {
                    Text = g.Caption, Image = g.SmallImage, ImageAlign = ContentAlignment.MiddleLeft,
                    TextImageRelation = TextImageRelation.ImageBeforeText, TextAlign = ContentAlignment.MiddleLeft,
                    FlatStyle = FlatStyle.Flat, Height = 28, Margin = Padding.Empty,
                    Width = Math.Max(ClientSize.Width, 1),
                    Font = g == activeGroup ? new Font(Font, FontStyle.Bold) : Font
                };
                button.Click += (s, e) => ActiveGroup = group;
                buttons.Controls.Add(button);
            }
            buttons.Visible = buttons.Controls.Count > 0;
            header.SendToBack();
            buttons.SendToBack();
            if (activeGroup != null) activeGroup.ControlContainer.BringToFront();
            ResumeLayout();
            if (taken != null && ActiveGroupChanged != null) ActiveGroupChanged(this, new NavBarGroupEventArgs(taken));
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            foreach (Control c in buttons.Controls) c.Width = Math.Max(ClientSize.Width, 1);
        }
    }
}

namespace DevExpress.XtraNavBar.ViewInfo
{
    /// <summary>Kind of nav bar element under a point (the namespace is imported by 005; nothing else is used).</summary>
    public enum NavBarHitTest { None, GroupCaption, GroupClient, Link }
}
