/*
 * Defines a command set of four methods, whose state_ methods rename, disable or hide them, and
 * builds a context menu from it for an admin-level item. Each menu entry is found by the method
 * held in its RunableStruct tag. The test checks that the inactive method has no entry and that
 * each state shows, then clicks Open and checks its counter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using qualenix.Attributes;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix
{
    /// <summary>
    /// Command set of the test menu. A Method finds its command set as "qualenix.Init" in the
    /// assembly of its MethodInfo, so it has that name here.
    /// </summary>
    public class Init : qualenix.core.CoreInit
    {
        /// <summary>
        /// Static, so the test can read it whichever instance ran the command; only Open changes
        /// it, by adding one.
        /// </summary>
        internal static int OpenRuns;

        [DisplayName("Открыть"), Active(true), RunContext(ItemType.Item), ViewContext(ItemType.Item)]
        public void Open() { OpenRuns++; }
        protected void state_Open() { State.DisplayName = "Открыть здесь"; }

        [DisplayName("Удалить"), Active(true), RunContext(ItemType.Item), ViewContext(ItemType.Item)]
        public void Remove() { }
        protected void state_Remove() { State.Enabled = false; }

        [DisplayName("Скрытая"), Active(true), RunContext(ItemType.Item), ViewContext(ItemType.Item)]
        public void Hidden() { }
        /// <summary>
        /// Hidden whenever the state is asked for the menu, so its entry exists but is not
        /// available.
        /// </summary>
        protected void state_Hidden() { State.Visible = State.Source != ViewModes.Menu; }

        [DisplayName("Выключенная"), Active(false), RunContext(ItemType.Item), ViewContext(ItemType.Item)]
        public void Inactive() { }

        internal ItemList Commands() { return GetMethods(null); }
    }
}

namespace qualenix.Tests.Lib
{
    [Collection("Core")]
    public class MenusTests
    {
        /// <summary>
        /// An item with no parent whose methods are exactly the given list and whose access level
        /// is admin.
        /// </summary>
        private class MenuItem : Item
        {
            private readonly ItemList _methods;
            public MenuItem(ItemList methods) : base((Item)null) { _methods = methods; }
            public override ItemList Methods { get { return _methods; } }
            public override AccessLevel AccessLevel { get { return AccessLevel.Admin; } }
        }

        [Fact]
        public void ContextMenuShowsActiveMethodsAsTheirStateSays()
        {
            Item item = new MenuItem(new Init().Commands());
            using (ContextMenuStrip menu = new ContextMenuStrip())
            {
                Menus.CreateMenuItems(menu.Items, item, item);
                Dictionary<string, ToolStripItem> byName = menu.Items.Cast<ToolStripItem>()
                    .ToDictionary(i => ((RunableStruct)i.Tag).Method.Name);

                Assert.False(byName.ContainsKey("Inactive"));
                Assert.Equal("Открыть здесь", byName["Open"].Text);
                Assert.True(byName["Open"].Enabled);
                Assert.False(byName["Remove"].Enabled);
                Assert.False(byName["Hidden"].Available);
                Assert.True(byName["Remove"].Available);

                // Compared with the value before the click, since the counter is static and may
                // already have grown.
                int runs = Init.OpenRuns;
                byName["Open"].PerformClick();
                Assert.Equal(runs + 1, Init.OpenRuns);
            }
        }
    }
}
