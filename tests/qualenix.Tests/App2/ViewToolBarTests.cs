using System.Linq;
using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The view's actions menu ("Действие"): it is lent to the button while open and taken back on close.</summary>
    [Collection("Core")]
    public class ViewToolBarTests
    {
        private readonly CoreFixture core;

        public ViewToolBarTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>The toolbar of Контрагенты, shown in the form, and its drop-down button of that name.</summary>
        private ToolStripDropDownButton Button(Form form, string name)
        {
            var bar = new ViewToolBar();
            form.Controls.Add(bar);
            bar.ViewContext = core.Clients;
            form.Show();
            Application.DoEvents();
            return bar.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripDropDownButton>().Single(b => b.Name == name);
        }

        [Fact]
        public void TheActionsMenuClosesAndOpensAgain()
        {
            using (var form = new Form())
            {
                var run = Button(form, "tbRun");
                for (int i = 0; i < 2; i++)
                {
                    run.ShowDropDown();
                    Assert.Equal("ItemContextMenuStrip", run.DropDown.Name);
                    run.DropDown.Close(ToolStripDropDownCloseReason.ItemClicked);
                    Assert.NotEqual("ItemContextMenuStrip", run.DropDown.Name);
                }
            }
        }

        [Fact]
        public void TheViewMenuHidesTheCommandsTheirStateHides()
        {
            using (var form = new Form())
            {
                var view = Button(form, "tbView");
                view.ShowDropDown();
                ToolStripItem[] items = view.DropDownItems.Cast<ToolStripItem>().ToArray();
                view.HideDropDown();
                // The class has no static fields: its static data is not offered; its settings are.
                Assert.False(items.Single(i => i.Text == "Общие данные").Available);
                Assert.True(items.Single(i => i.Text == "Настройка").Available);
            }
        }
    }
}
