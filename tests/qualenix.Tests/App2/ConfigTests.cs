/*
 * Tests ConfigControl, the configurator of a class, over the core fixture's clients. Offered
 * builds the context menu of one fixed object and looks for a menu item that runs the named
 * method. The first test finds the method's node in the tree, waits until the property grid shows
 * it, then toggles Active and saves, checking the menu each time. The second test changes the
 * class's filter and checks that the grid still shows a Class. Both tests pump Windows messages so
 * that the form's work can finish before the assertions.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraVerticalGrid;
using qualenix.Tests.Core;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App2
{
    /// <summary>The configurator ('Настройка', ConfigControl) of a class: its tree holds the [METHODS] section with the
    /// class's methods; a method switched on there ('Использовать') and saved is offered on the class's objects.</summary>
    [Collection("Core")]
    public class ConfigTests
    {
        private readonly CoreFixture core;

        public ConfigTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// A method counts as offered when some menu item's Tag is a RunableStruct for a method
        /// with that name.
        /// </summary>
        private bool Offered(string method)
        {
            Object obj = core.Clients.GetObject("000000000000111");
            using (var menu = new ContextMenuStrip())
            {
                Menus.CreateMenuItems(menu.Items, obj, obj);
                return menu.Items.Cast<ToolStripItem>().Any(i => i.Tag is RunableStruct && ((RunableStruct)i.Tag).Method.Name == method);
            }
        }

        [Fact]
        public void AMethodSwitchedOnInTheMethodsSectionIsOfferedOnTheObjects()
        {
            // The method starts switched off, so the checks after each save show the change.
            Assert.False(Offered("ShowXml"));
            // The server's events (the class reloaded after each save) reach the program on this thread, as in the program.
            using (new ServerEventsOnThisThread())
            {
                using (var form = new Form())
                {
                    var config = new ConfigControl(form, core.Clients);
                    form.Show();
                    ClassTree tree = Find<ClassTree>(config);
                    // The methods section is the single top node tagged ItemList. It is expanded
                    // before its child nodes are searched.
                    TreeListNode section = tree.treeList1.Nodes.Single(n => n.Tag is ItemList);
                    Assert.Equal("[METHODS]", section.GetValue(0));
                    section.Expanded = true;
                    TreeListNode xml = section.Nodes.Single(n => n.Tag is Method && ((Method)n.Tag).Name == "ShowXml");

                    tree.FocusedNode = xml;
                    PropertyGridControl grid = Find<PropertyGridControl>(config);
                    // Messages are pumped at most 50 times with 20 ms sleeps, about one second,
                    // until the grid shows a Method.
                    for (int i = 0; i < 50 && !(grid.SelectedObject is Method); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Method shown = Assert.IsType<Method>(grid.SelectedObject);
                    Assert.Equal("ShowXml", shown.Name);

                    // Switching Active on and saving makes the method offered, and switching it
                    // off and saving removes it. So each save affects the objects' menus.
                    shown.Active = true;
                    config.Save();
                    Assert.True(Offered("ShowXml"));

                    shown.Active = false;
                    config.Save();
                    Assert.False(Offered("ShowXml"));
                }
            }
        }

        /// <summary>
        /// Runs 50 rounds of DoEvents and a 20 ms sleep, about one second, so that queued UI work
        /// is done.
        /// </summary>
        private static void Pump()
        {
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void AChangeOfTheClassKeepsItsPropertiesShown()
        {
            using (var form = new Form())
            {
                var config = new ConfigControl(form, core.Clients);
                form.Show();
                PropertyGridControl grid = Find<PropertyGridControl>(config);
                try
                {
                    Pump();
                    Assert.IsType<Class>(grid.SelectedObject);
                    // The class's change rebuilds the tree, whose first node is a field.
                    core.Clients.Filter = "@inn";
                    Pump();
                    Assert.IsType<Class>(grid.SelectedObject);
                }
                finally
                {
                    // Reloading the class and resetting the clients undoes the filter change for
                    // the tests that share the fixture.
                    core.Clients.ReloadClassFromServer();
                    core.Clients.Reset();
                }
            }
        }
    }
}
