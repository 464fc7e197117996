/*
 * Opens the host's web folder in a ClassTree on a shown form, focuses its one folder node and
 * builds that node's context menu. It then clicks two menu commands whose modal dialogs are
 * answered by Answer's polling timer: one adds two local files, the other makes a folder. After
 * expanding the node, it checks that the listing and sizes match, then deletes the added files and
 * folder from the server and removes the temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using qualenix.Tests.Core;
using telveTor.Branding;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App
{
    /// <summary>
    /// The host's web window (Init.ShowHostWeb: a ClassTree of the web folder) and the file commands of its folder's menu,
    /// over the server stand-in.
    /// </summary>
    [Collection("Core")]
    public class FolderCommandsTests
    {
        private readonly CoreFixture core;

        public FolderCommandsTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// Answers the next dialog that opens (not the given form); disposing the timer gives up waiting.
        /// </summary>
        private static Timer Answer(Form tree_form, Action<Form> answer)
        {
            // The menu click blocks inside the dialog's modal loop. The answer therefore comes
            // from a WinForms timer, which still ticks in that loop, polling every 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The first visible form other than the tree's own is taken as the dialog; until
                // one appears, the tick does nothing.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != tree_form && f.Visible);
                if (form == null) return;
                // Disposed before answering so that no further tick reaches the dialog while it is
                // being filled in or closed.
                timer.Dispose();
                answer(form);
            };
            timer.Start();
            return timer;
        }

        private static void Click(Form form, string text)
        {
            // First throws if the form has no button with exactly that text.
            All(form).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        [Fact]
        public void FilesAddedToAFolderAndAFolderMadeInItAreListedUnderIt()
        {
            // Set only when unset, so a branding another test in the collection has set stays.
            if (Branding.GlobalBranding == null) Branding.GlobalBranding = Branding.GetBrandingByHostId("localhost");
            // The GUID's "N" format gives 32 hex digits with no hyphens, making each run's folder
            // unique.
            string local = Path.Combine(Path.GetTempPath(), "folder-commands-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            System.IO.File.WriteAllText(Path.Combine(local, "a.txt"), "first");
            // "second one" is 10 characters, which WriteAllText writes as 10 bytes, as asserted
            // for b.txt below.
            System.IO.File.WriteAllText(Path.Combine(local, "b.txt"), "second one");
            Dir web = core.Host.AppDir.GetDir("web");
            using (var form = new Form())
            using (var tree = new ClassTree(web))
            {
                form.Controls.Add(tree);
                form.Show();
                // Single throws unless exactly one top node holds a Dir. This is the img folder
                // cleaned up at the end.
                var img = tree.treeList1.Nodes.Single(n => n.Tag is Dir);
                tree.treeList1.FocusedNode = img;
                // Builds the menu that the next line reads; ToDictionary throws if two items share
                // a text.
                tree.LoadMenu();
                var menu = tree.DefaultContextMenu.Items.Cast<ToolStripItem>().ToDictionary(i => i.Text);

                // The file dialog: both names in its name box.
                using (Answer(form, dialog =>
                {
                    Label label = All(dialog).OfType<Label>().Single(l => l.Text == "File name:");
                    // Takes the plain ComboBox (subclasses excluded) nearest in height to the
                    // label. The two paths, each quoted and separated by a space, select both
                    // files at once.
                    All(dialog).Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => Math.Abs(c.Top - label.Top)).First().Text =
                        "\"" + Path.Combine(local, "a.txt") + "\" \"" + Path.Combine(local, "b.txt") + "\"";
                    Click(dialog, "Open");
                }))
                    menu["Добавить файл(ы)"].PerformClick();
                using (Answer(form, dialog =>
                {
                    All(dialog).Single(c => c.GetType().Name == "TextEdit").Text = "pages";
                    Click(dialog, "OK");
                }))
                    menu["Создать папку"].PerformClick();

                // Expanding and letting the loop run fills the node's children. about.txt was
                // already in the folder before the test.
                img.Expanded = true;
                Application.DoEvents();
                Assert.Equal(new[] { "a.txt", "about.txt", "b.txt", "pages" },
                    img.Nodes.Select(n => ((Item)n.Tag).Name).OrderBy(n => n));
                var added = img.Nodes.Select(n => n.Tag).OfType<File>().Single(f => f.Name == "b.txt");
                Assert.Equal(10, added.Size);
                // The folder made keeps nothing of the placeholder file it was made through.
                Assert.Empty(Assert.IsType<Dir>(img.Nodes.Single(n => ((Item)n.Tag).Name == "pages").Tag).Files);
            }
            // The seed's folder as it was for the other tests.
            talriZa.QUALENIXFolder seed = web.GetDir("img").RemoteFolder;
            // Names are joined with ';' to delete both files in one call.
            seed.DeleteFiles("a.txt;b.txt");
            seed.DeleteFolders("pages");
            Directory.Delete(local, true);
        }
    }
}
