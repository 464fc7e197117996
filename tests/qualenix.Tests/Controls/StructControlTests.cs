using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Controls
{
    /// <summary>
    /// The editor of a field with sub-fields (main.Init.GetFieldControl gives it to the object editor): it shows the
    /// sub-fields of the field's value, and an edit of one goes to the field's element in the object's record.
    /// </summary>
    [Collection("Core")]
    public class StructControlTests
    {
        private readonly CoreFixture core;

        public StructControlTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>The main window as the object editor sees it: only its bar controller (the editor takes its skin).</summary>
        internal class MainWindow : Form, IMainForm
        {
            private readonly BarAndDockingController bars = new BarAndDockingController();
            public BarAndDockingController getBarAndDockingController() { return bars; }
            public void AddControlPanel(Class cls, Control panel, Control ctrl) { }
            public object AddRibbonButton(Item item, SimpleEvent func, ButtonPlace buttonPlace) { return null; }
            public void AddInfoControl(Class cls, Control ctrl) { }
            public bool CreateLocalHost(string fileName, string label) { return false; }
            public bool setActiveQualenixForm(Form qualenixForm) { return false; }
            public Form getActiveQualenixForm() { return null; }
            public void SetControls() { }
            public Form getIconForm() { return null; }
            public void CreateIcon(Item item) { }
            public string getSkinName() { return string.Empty; }
            public void SetStatusText(string p) { }

            /// <summary>Runs the step with such a window as the program's main window and the thread's context a Windows
            /// Forms one, as the program runs an editor; both are taken back after.</summary>
            internal static void Run(Action step)
            {
                SynchronizationContext previous = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try
                {
                    using (var main = new MainWindow())
                    {
                        Common.MainForm = main;
                        step();
                    }
                }
                finally
                {
                    Common.MainForm = null;
                    SynchronizationContext.SetSynchronizationContext(previous);
                }
            }
        }

        private static T[] FindAll<T>(Control parent) where T : Control
        {
            return parent.Controls.Cast<Control>().SelectMany(c => c is T ? new[] { (T)c } : FindAll<T>(c)).ToArray();
        }

        [Fact]
        public void ShowsTheSubFieldsOfTheValueAndWritesAnEditBackToTheFieldsElement()
        {
            // The program's command set (main.Init) makes the editors: its assembly is loaded first.
            Assert.Equal("cyroVel", typeof(main.Init).Assembly.GetName().Name);
            Class archive = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Архив договоров");
            Object obj = archive.GetObject("000000000000131");
            try
            {
                MainWindow.Run(() =>
                {
                    using (var form = new Form())
                    {
                        // As a view form opens an object's editor: the command makes it, the form shows it.
                        var editor = (ObjectControl)obj.Run(form, "ObjectView");
                        editor.Visible = true;
                        form.Show();
                        StringControl[] fields = new StringControl[0];
                        for (int i = 0; i < 150 && (fields.Length < 2 || fields.Any(f => f.Root == null)); i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(20);
                            StructControl signer = FindAll<StructControl>(form).SingleOrDefault();
                            if (signer != null) fields = FindAll<StringControl>(signer);
                        }
                        Application.DoEvents(); // a field control shows a record it is given in a posted call
                        Assert.Equal(new[] { "person", "post" }, fields.Select(f => f.Field.Name));
                        TextEdit person = FindAll<TextEdit>(fields[0]).Single(), post = FindAll<TextEdit>(fields[1]).Single();
                        Assert.Equal("Иванов И.И.", person.Text);
                        Assert.Equal("Директор", post.Text);

                        post.Text = "Главный бухгалтер";
                        Assert.Equal("Главный бухгалтер", obj.Root.SelectElement("signer").GetAttribute("post"));
                        Assert.Equal("Иванов И.И.", obj.Root.SelectElement("signer").GetAttribute("person"));
                    }
                });
            }
            finally
            {
                obj.RollBack();
            }
        }
    }
}
