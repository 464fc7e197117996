using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>An object opened in its editor (the class grid opens it so): an edit of a field turns its Save on, and
    /// the save keeps the value on the server.</summary>
    [Collection("Core")]
    public class ObjectEditTests
    {
        private readonly CoreFixture core;

        public ObjectEditTests(CoreFixture core)
        {
            this.core = core;
        }

        private static T[] FindAll<T>(Control parent) where T : Control
        {
            return parent.Controls.Cast<Control>().SelectMany(c => c is T ? new[] { (T)c } : FindAll<T>(c)).ToArray();
        }

        [Fact]
        public void AnEditTurnsSaveOnAndTheSaveKeepsTheValue()
        {
            // The program's command set (main.Init) makes the editor: its assembly is loaded first.
            Assert.Equal("cyroVel", typeof(main.Init).Assembly.GetName().Name);
            Object obj = core.Clients.GetObject("000000000000112");
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (var main = new Controls.StructControlTests.MainWindow())
                using (var form = new Form())
                {
                    Common.MainForm = main;
                    var editor = (ObjectControl)obj.Run(form, "ObjectView");
                    editor.Visible = true;
                    form.Show();
                    StringControl inn = null;
                    for (int i = 0; i < 150 && (inn == null || inn.Root == null); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                        inn = FindAll<StringControl>(form).SingleOrDefault(f => f.Name == "Cinn");
                    }
                    Application.DoEvents();
                    Assert.False(editor.Save_Enabled);

                    FindAll<TextEdit>(inn).Single().Text = "7802000077";
                    Assert.True(editor.Save_Enabled);
                    editor.Save();
                    Assert.False(editor.Save_Enabled);
                }
                obj.ReloadFromServer();
                Assert.Equal("7802000077", obj.Root.GetAttribute("inn"));
            }
            finally
            {
                Common.MainForm = null;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
