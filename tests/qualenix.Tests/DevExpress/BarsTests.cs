/*
 * Checks behaviours of the DevExpress bar, tab and layout classes that the application depends on.
 * They cover a ribbon status bar item's click order and disabled state, BarListItem's one link per
 * string, hidden tab pages, and a restored layout moving items it does not name into HiddenItems.
 * Here these classes sit on Windows Forms controls (ToolStrip, TabControl), which the tests reach
 * by casting. No server is needed, so the class is outside the Core collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraLayout;
using DevExpress.XtraTab;
using Xunit;

namespace qualenix.Tests.DevExpress
{
    /// <summary>Rules of the DevExpress.XtraBars stand-in that 004/005 rely on.</summary>
    public class BarsTests
    {
        [Fact]
        public void ClickOnAShownItemRaisesItemPressThenItemClickUnlessDisabled()
        {
            var bar = new RibbonStatusBar();
            var item = new BarButtonItem { Caption = "Выход" };
            var raised = new List<string>();
            item.ItemPress += (s, e) => raised.Add("press " + e.Item.Caption);
            item.ItemClick += (s, e) => raised.Add("click " + e.Item.Caption);
            bar.ItemLinks.Add(item);
            // The status bar shows its links as items of a ToolStrip, its first child control.
            // Clicking that ToolStrip item is what a user's click does.
            ToolStripItem view = ((ToolStrip)bar.Controls[0]).Items[0];

            view.PerformClick();
            // ItemPress is raised before ItemClick, and both carry the item in their event args.
            Assert.Equal(new[] { "press Выход", "click Выход" }, raised);

            item.Enabled = false;
            // PerformClick on a disabled item raises neither event, so the count stays at 2.
            item.PerformClick();
            Assert.Equal(2, raised.Count);
        }

        [Fact]
        public void ListItemLinkClickRaisesListItemClickWithItsIndex()
        {
            // MainForm.StartUp picks the saved skin by clicking the link at the string's index.
            var list = new BarListItem();
            list.Strings.Add("Без стиля");
            // Strings.Add returns the new index, 1, and ItemLinks holds one link per string at
            // that same index.
            int idx = list.Strings.Add("Caramel");
            int clicked = -1;
            list.ListItemClick += (s, e) => clicked = e.Index;

            list.ItemLinks[idx].Item.PerformClick();

            Assert.Equal(1, clicked);
            Assert.Equal("Caramel", list.Strings[clicked]);
        }

        [Fact]
        public void HiddenTabPageStaysInTabPagesAndComesBackInItsPlace()
        {
            var tabs = new XtraTabControl();
            tabs.TabPages.AddRange(new[] { new XtraTabPage { Text = "a" }, new XtraTabPage { Text = "b" }, new XtraTabPage { Text = "c" } });

            tabs.TabPages[1].PageVisible = false;
            Assert.Equal(3, tabs.TabPages.Count);
            // Hiding a page keeps it in XtraTabControl.TabPages but takes it out of the base
            // TabControl's pages: 3 against 2.
            Assert.Equal(2, ((TabControl)tabs).TabPages.Count);

            // Selecting the hidden page shows it again at its old index 1, not at the end.
            tabs.SelectedTabPage = tabs.TabPages[1];
            Assert.True(tabs.TabPages[1].PageVisible);
            Assert.Equal(1, tabs.SelectedTabPageIndex);
            Assert.Same(tabs.TabPages[1], ((TabControl)tabs).TabPages[1]);
        }

        [Fact]
        public void RestoredLayoutMovesItemsItDoesNotNameToHiddenItems()
        {
            // ObjectControl.LoadSettings finds fields added after a layout was saved in HiddenItems.
            string file = Path.Combine(Path.GetTempPath(), "qualenix_layout_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var saved = new LayoutControl();
                saved.Root.AddItem(new LayoutControlItem { Name = "Name", Text = "Имя", Control = new TextBox() });
                // The saved layout names only the item Name, with the caption Имя.
                saved.SaveLayoutToXml(file);

                var lc = new LayoutControl();
                var name = new LayoutControlItem { Name = "Name", Text = "x", Control = new TextBox() };
                var added = new LayoutControlItem { Name = "Added", Text = "Новое", Control = new TextBox() };
                lc.Root.AddItem(name);
                lc.Root.AddItem(added);
                // Restoring sets Name's text from the file and moves Added, which the file does
                // not name, into HiddenItems.
                lc.RestoreLayoutFromXml(file);

                Assert.Equal("Имя", name.Text);
                Assert.True(lc.Root.Contains(name));
                Assert.False(lc.Root.Contains(added));
                Assert.Same(added, lc.HiddenItems.FindByName("Added"));
                Assert.Null(lc.HiddenItems.FindByName("Name"));
            }
            finally { System.IO.File.Delete(file); }
        }
    }
}
