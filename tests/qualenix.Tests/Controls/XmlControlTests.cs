/*
 * Exercises XmlControl in three ways: opened by Dialog.ShowXml from a raw string, built on a
 * stored item, and loaded from a temporary file whose edits Save writes back. Save is visible only
 * for a file and enabled only while the text differs from what was loaded or saved. A last test
 * registers a second module for .xml, opens a file with RunServiceFile and checks that switching
 * tabs shows only the chosen viewer. Temporary files and the extension registration are removed in
 * finally blocks so later tests start from the same state.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Controls
{
    /// <summary>
    /// The XML viewer of the "XML" command and of the files it opens: it shows an item's XML, and an edited file
    /// is written back by Save.
    /// </summary>
    [Collection("Core")]
    public class XmlControlTests
    {
        private readonly CoreFixture core;

        public XmlControlTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void ShowXmlOpensAViewerOfTheText()
        {
            Form form = Dialog.ShowXml("<a b=\"1\"/>", "Заказ");
            try
            {
                XmlControl control = (XmlControl)((QualenixForm)form).ActiveQualenixControl;
                Assert.Equal("<a b=\"1\"/>", control.XML);
                // The caption is "XML (" plus the title passed to ShowXml plus ")".
                Assert.Equal("XML (Заказ)", form.Text);
            }
            finally
            {
                // Closing in finally keeps the form from staying open when an assertion fails.
                form.Close();
            }
        }

        [Fact]
        public void ShowsTheItemsXml()
        {
            Object obj = core.Clients.GetObject("000000000000111");
            using (var form = new Form())
            using (var control = new XmlControl(form, obj))
            {
                form.Show();
                Assert.Equal(obj.XML, control.XML);
                Assert.StartsWith("<OBJECT oid=\"000000000000111\"", control.XML);
                // The control is built on an item, not a file, so there is nothing for Save to
                // write back.
                Assert.False(control.Save_Visible);
            }
        }

        [Fact]
        public void EditedFileIsSavedBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "ctl-xmlcontrol.xml");
            System.IO.File.WriteAllText(file, "<a b=\"1\"/>");
            try
            {
                using (var form = new Form())
                using (var control = new XmlControl { Parent = form })
                {
                    form.Show();
                    control.LoadFile(file);
                    Assert.Equal("<a b=\"1\"/>", control.XML);
                    Assert.True(control.Save_Visible);
                    // A freshly loaded file has no changes, so Save is visible but disabled.
                    Assert.False(control.Save_Enabled);

                    // The edit goes through the Text of the XMLEdit child; this change alone is
                    // what enables Save.
                    control.Controls.OfType<XMLEdit>().Single().Text = "<a b=\"2\"/>";
                    Assert.True(control.Save_Enabled);
                    control.Save();
                    Assert.Equal("<a b=\"2\"/>", System.IO.File.ReadAllText(file));
                    // After saving, the file matches the text, so Save is disabled again.
                    Assert.False(control.Save_Enabled);
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void AFileOpenedWithTwoViewersShowsTheOneChosenAgain()
        {
            string file = Path.Combine(Path.GetTempPath(), "ctl-twoviewers.xml");
            System.IO.File.WriteAllText(file, "<a b=\"1\"/>");
            // Points Common.Connection at the fixture's session before the registration and file
            // run that follow.
            Common.Connection = core.Connection;
            // A second module for .xml: the file opens with a viewer of each, on two tabs.
            Common.RegFileExtention(core.Connection.MainInit, ".xml");
            Form form = null;
            try
            {
                form = (Form)Common.RunServiceFile(file);
                var tabs = App2.ControlSearch.Find<global::DevExpress.XtraTab.XtraTabControl>(form);
                // Each tab page's Tag holds its viewer control.
                Func<int, Control> viewer = i => (Control)tabs.TabPages[i].Tag;
                // Pumps messages with Application.DoEvents every 20 ms until the condition holds
                // or 5 seconds pass. It then returns the condition's last value, so a timeout
                // fails the assertion instead of hanging.
                Func<Func<bool>, bool> wait = done =>
                {
                    for (var watch = System.Diagnostics.Stopwatch.StartNew(); !done() && watch.Elapsed.TotalSeconds < 5; System.Threading.Thread.Sleep(20))
                        Application.DoEvents();
                    return done();
                };
                Assert.True(wait(() => viewer(0).Visible));
                tabs.SelectedTabPageIndex = 1;
                Assert.True(wait(() => viewer(1).Visible));
                tabs.SelectedTabPageIndex = 0;
                // Reselecting the first tab must show its viewer again and hide the second one.
                Assert.True(wait(() => viewer(0).Visible && !viewer(1).Visible));
            }
            finally
            {
                // Drops the .xml mapping that RegFileExtention added, before the form closes and
                // the file is deleted.
                Common.FileExtMap.Remove(".xml");
                form?.Close();
                System.IO.File.Delete(file);
            }
        }
    }
}
