/*
 * Tests the object structure window, a ViewForm opened for "StructureControl".
 * ShowWithAnObjectClicked shows the form, focuses a fixed object in the CheckBoxControl list, and
 * pumps messages for about a second. The first test then expects an ObjectControl for that object
 * in the split's second panel. The second test closes the window first and checks that an object
 * created afterwards has an empty "p" attribute. The object is deleted in a finally block, so the
 * shared clients keep no extra object.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using qualenix.Tests.Core;
using qualenix.Visual.Grid;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App2
{
    /// <summary>'Структура объектов' (Init.StructureControl): the class's objects on the left, the clicked one's editor on
    /// the right.</summary>
    [Collection("Core")]
    public class ObjectStructureTests
    {
        private readonly CoreFixture core;

        public ObjectStructureTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void AClickedObjectsEditorShowsBesideTheList()
        {
            using (var form = new ViewForm(core.Clients, "StructureControl"))
            {
                Object obj = ShowWithAnObjectClicked(form);
                var structure = Find<ObjectStructureControl>(form);
                SplitContainerControl split = Find<SplitContainerControl>(structure);
                // SingleOrDefault gives null when no editor was added, so the next assertion fails
                // cleanly.
                var editor = split.Panel2.Controls.OfType<ObjectControl>().SingleOrDefault();
                Assert.NotNull(editor);
                Assert.True(editor.Visible);
                Assert.Equal(obj.oid, editor.Object.oid);
            }
        }

        [Fact]
        public void AnObjectMadeAfterTheWindowClosedTakesNoParentFromIt()
        {
            // The using disposes the window before the object is created.
            using (var form = new ViewForm(core.Clients, "StructureControl"))
                ShowWithAnObjectClicked(form);
            Object made = core.Clients.CreateObject();
            try
            {
                Assert.Equal("", made.Root.GetAttribute("p"));
            }
            finally
            {
                // Deletes the object even when the assertion fails.
                core.Clients.DeleteObject(made.oid, false);
            }
        }

        /// <summary>Shows the window and clicks АО Василёк in its list, its editor given time to come up.</summary>
        private static Object ShowWithAnObjectClicked(ViewForm form)
        {
            form.Show();
            Application.DoEvents();
            var list = Find<CheckBoxControl>(Find<ObjectStructureControl>(form));
            Object obj = list.Nodes.Cast<TreeListNode>().Select(n => n.Tag).OfType<Object>().First(o => o.oid == "000000000000112");
            list.FocusItem(obj);
            // Messages are pumped 50 times with 20 ms sleeps, about one second, so that the editor
            // can appear.
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return obj;
        }
    }
}
