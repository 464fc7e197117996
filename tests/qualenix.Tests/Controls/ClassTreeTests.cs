/*
 * Drives ClassTree and ClassFieldTree inside real, shown Forms over the shared CoreFixture's host,
 * checking the items held in node Tags and how the tree reacts to focusing, expanding, checking
 * and items changing under it. Every test builds the tree, adds it to a Form and calls Show before
 * asserting, so handles exist and events run. The Items helper turns any node collection into its
 * Tag items for comparison. Tests that change server-side state (files saved, fields moved or
 * added) undo it in finally blocks. Tests that wait for Changed events pump the message loop,
 * through WaitForChanges or a bounded polling loop.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Controls
{
    /// <summary>
    /// The class tree of the navigation bar, the host windows and the selection dialogs, over the server stand-in's
    /// host: children are read when a node is opened, a deep item is found by opening its owners' nodes.
    /// </summary>
    [Collection("Core")]
    public class ClassTreeTests
    {
        /// <summary>
        /// Shared fixture of the "Core" collection. xUnit runs the tests of one collection one
        /// after another against this same signed-in host, so any state a test changes must be put
        /// back.
        /// </summary>
        private readonly CoreFixture core;

        public ClassTreeTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// Maps each node to its Tag as Item, in node order. A node whose Tag is not an Item yields
        /// null, which is how the unread placeholder child of an unopened node shows up in the WORK
        /// test.
        /// </summary>
        private static Item[] Items(TreeListNodes nodes)
        {
            return nodes.Select(n => n.Tag as Item).ToArray();
        }

        /// <summary>An item raises Changed on the window's loop, after a short wait (Item.FireOnChange).</summary>
        private static void WaitForChanges()
        {
            // Runs a fixed 50 rounds of DoEvents plus a 20 ms sleep, about one second, whether or
            // not a change has arrived. DoEvents lets messages posted to this thread run, so the
            // tree can rebuild its nodes before the caller asserts.
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void HostTreeListsThePartsAndReadsADomainsChildrenWhenOpened()
        {
            // The tree is filled by CreateTree before it is placed on the form. Its top nodes are
            // then expected to match host.Parts one to one, in order.
            using (var form = new Form())
            using (var tree = new ClassTree { Dock = DockStyle.Fill, IgnoreChildHosts = true })
            {
                tree.CreateTree(core.Host);
                form.Controls.Add(tree);
                form.Show();
                Assert.Equal(core.Host.Parts.Cast<Item>(), Items(tree.treeList1.Nodes));

                TreeListNode work = tree.treeList1.Nodes.First(n => n.Tag == core.Host.Parts["WORK"]);
                // Before opening, the WORK node carries a single child whose Tag is not an Item,
                // so Items gives { null }. The node can be expanded without its domains having
                // been read yet.
                Assert.Equal(new Item[] { null }, Items(work.Nodes));
                // Setting Expanded reads the part's children, replacing the placeholder with one
                // node per domain, here only core.Demo.
                work.Expanded = true;
                Assert.Equal(new Item[] { core.Demo }, Items(work.Nodes));

                Item selected = null;
                // OnSelect receives the item as sender. Focusing a node raises it at once, since
                // selected is checked on the very next line.
                tree.OnSelect += sender => selected = sender as Item;
                tree.treeList1.FocusedNode = work.Nodes[0];
                Assert.Same(core.Demo, selected);
                // For a domain node, SelectedClass is the domain's Class, not the domain itself.
                Assert.Same(core.Demo.Class, tree.SelectedClass);
            }
        }

        [Fact]
        public void ItemDeepInTheTreeIsFoundByOpeningItsOwners()
        {
            // The constructor taking the host builds the tree straight away, with no separate
            // CreateTree call.
            using (var form = new Form())
            using (var tree = new ClassTree(core.Host) { Dock = DockStyle.Fill })
            {
                form.Controls.Add(tree);
                form.Show();
                // The domain's root class owns the class but is no node: it is passed over.
                TreeListNode node = tree.ExpandByItem(core.Clients, true);

                // ExpandByItem opens the node of each owner from the top down and returns the node
                // of the item itself. With true it also focuses that node, which is why
                // SelectedItem becomes Clients.
                Assert.Same(core.Clients, node.Tag);
                Assert.Same(core.Demo, node.ParentNode.Tag);
                Assert.True(node.ParentNode.Expanded);
                Assert.Same(core.Clients, tree.SelectedItem);
                // Fields are not nodes of this tree, so FindNode gives null for a field of the
                // selected class.
                Assert.Null(tree.FindNode(core.Clients.Fields["inn"]));
            }
        }

        [Fact]
        public void SelectionDialogTreeShowsItsRootAndGivesTheCheckedClasses()
        {
            // Selection with UseRoot shows the given domain itself as the single top node, already
            // expanded. UseCheckBox adds the check boxes that CheckedItems reads.
            using (var form = new Form())
            using (var tree = new ClassTree(core.Demo, ClassTreeMode.Selection | ClassTreeMode.UseRoot) { UseCheckBox = true })
            {
                form.Controls.Add(tree);
                form.Show();
                TreeListNode root = tree.treeList1.Nodes.Single();
                Assert.Same(core.Demo, root.Tag);
                Assert.True(root.Expanded);
                // Ok_Enabled stays off while nothing is checked and turns on once a class node is
                // checked. CheckedItems returns the checked nodes' Tags.
                Assert.False(tree.Ok_Enabled);

                root.Nodes.First(n => n.Tag == core.Clients).Checked = true;
                Assert.Equal(new Item[] { core.Clients }, tree.CheckedItems.Cast<Item>());
                Assert.True(tree.Ok_Enabled);
            }
        }

        [Fact]
        public void LogFolderTreeListsItsFiles()
        {
            Dir logs = core.Host.AppDir.GetDir("logs");
            using (var form = new Form())
            using (var tree = new ClassTree(logs))
            {
                form.Controls.Add(tree);
                form.Show();
                Assert.Equal(new[] { "server.log" }, Items(tree.treeList1.Nodes).Select(i => i.Name));
                // A file node has no children, not even a placeholder.
                Assert.Empty(tree.treeList1.Nodes[0].Nodes);
            }
        }

        /// <summary>A folder's window (the host's web) follows a file removed at its top as it does one in a sub-folder.</summary>
        [Fact]
        public void AFileRemovedAtTheFolderWindowsTopLeavesItsTree()
        {
            Dir web = core.Host.AppDir.GetDir("web");
            // A GUID in the temp name keeps runs from colliding. The local copy only serves as the
            // upload source and is deleted once SaveFile has sent it.
            string local = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "top-" + System.Guid.NewGuid().ToString("N") + ".txt");
            System.IO.File.WriteAllText(local, "removed at the top");
            Assert.True(web.SaveFile(local, "top.txt"));
            System.IO.File.Delete(local);
            // Reset drops web's cached listing, so Files is read again and now includes top.txt.
            web.Reset();
            File added = (File)web.Files["top.txt"];
            using (var form = new Form())
            using (var tree = new ClassTree(web))
            {
                form.Controls.Add(tree);
                form.Show();
                Assert.Contains(added.Name, Items(tree.treeList1.Nodes).Select(i => i.Name));
                // Remove deletes the file, and its Changed event is raised later on the window's
                // loop. The tree is therefore only checked after WaitForChanges.
                added.Remove();
                WaitForChanges();
                // Names are sorted before comparing, so only the set of entries left at web's top
                // matters, not the node order.
                Assert.Equal(new[] { "img", "index.html", "site.xml" }, Items(tree.treeList1.Nodes).Select(i => i.Name).OrderBy(n => n));
            }
        }

        /// <summary>
        /// A folder's window follows a sub-folder of a folder read again: its Dir is a new one (of the old one's name), whose
        /// file removed leaves the tree; once that sub-folder is empty, its own 'Обновить' shows a file added to it.
        /// </summary>
        [Fact]
        public void ASubFolderReadAgainFollowsItsRemoveAndItsRefresh()
        {
            Dir web = core.Host.AppDir.GetDir("web");
            Dir img = web.GetDir("img");
            // A random 8-character folder name keeps the sub-folder unique per run.
            string sub = "r" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            string local = System.IO.Path.Combine(System.IO.Path.GetTempPath(), sub + ".txt");
            System.IO.File.WriteAllText(local, "in a sub-folder");
            // The backslash in the target name makes SaveFile place alpha.txt inside a new
            // sub-folder named sub under img; the tree later finds sub as a node.
            Assert.True(img.SaveFile(local, sub + "\\alpha.txt"));
            img.Reset();
            using (var form = new Form())
            using (var tree = new ClassTree(web))
            {
                form.Controls.Add(tree);
                form.Show();
                // Finds a node by its item's Name. First throws if nothing matches, which fails
                // the test.
                System.Func<TreeListNodes, string, TreeListNode> named = (nodes, name) => nodes.First(n => ((Item)n.Tag).Name == name);
                TreeListNode imgNode = named(tree.treeList1.Nodes, "img");
                imgNode.Expanded = true;
                named(imgNode.Nodes, sub).Expanded = true;
                try
                {
                    // The Dir for img is taken from the tree's own node. Reset followed by
                    // FireOnChange makes the tree read img again, after which the sub-folder node
                    // holds a new Dir with the old name.
                    img = (Dir)imgNode.Tag;
                    img.Reset();
                    img.FireOnChange();
                    WaitForChanges();
                    // The sub node is looked up by name again after the reread instead of being
                    // held from before.
                    TreeListNode subNode = named(imgNode.Nodes, sub);
                    subNode.Expanded = true;
                    ((File)named(subNode.Nodes, "alpha.txt").Tag).Remove();
                    // The removal of alpha.txt has to reach the tree through the new Dir, leaving
                    // the sub node with no children.
                    WaitForChanges();
                    Assert.Empty(subNode.Nodes);

                    Dir subDir = (Dir)subNode.Tag;
                    // beta.txt is written into the now empty sub-folder from the same local file.
                    // Reset plus FireOnChange then play the part of the folder's refresh command.
                    Assert.True(subDir.SaveFile(local, "beta.txt"));
                    subDir.Reset();
                    subDir.FireOnChange();
                    WaitForChanges();
                    Assert.Equal(new[] { "beta.txt" }, Items(subNode.Nodes).Select(i => i.Name));
                }
                finally
                {
                    // Cleanup deletes the local source and removes the whole sub-folder from img,
                    // found again by name.
                    System.IO.File.Delete(local);
                    ((Dir)named(imgNode.Nodes, sub).Tag).Remove();
                }
            }
        }

        [Fact]
        public void ConfiguratorTreeShowsAMovedFieldAndANewSubFieldAtOnce()
        {
            // Договоры is looked up by name among the classes of the domain's root class.
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            using (var form = new Form())
            using (var tree = new ClassTree(contracts, ClassTreeMode.ClassConfig))
            {
                form.Controls.Add(tree);
                form.Show();
                try
                {
                    // The class's fields are the top nodes; a change is told after a short delay.
                    ((Field)contracts.Fields["sum"]).moveUp();
                    // Polls for up to 100 rounds of 20 ms, about two seconds, stopping as soon as
                    // sum has become the first top node after moveUp.
                    for (int i = 0; i < 100 && Items(tree.treeList1.Nodes)[0].Name != "sum"; i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }
                    // (the [METHODS] section, the class's methods, comes after them)
                    Assert.Equal(new[] { "sum", "name", "date", "client", "items" }, Items(tree.treeList1.Nodes).OfType<Field>().Select(i => i.Name));

                    // items is opened before the sub-field is created, so the test checks that an
                    // open node takes in the new child and stays open.
                    tree.treeList1.Nodes.First(n => ((Item)n.Tag).Name == "items").Expanded = true;
                    // CreateField with items as the parent adds price as a sub-field of items.
                    contracts.CreateField((Field)contracts.Fields["items"], new FieldDescription("price", "Цена", "Integer"), false);
                    TreeListNode items = null;
                    // Waits until items has three children (product, qty, price). The node is
                    // looked up by name on every round rather than held between rounds.
                    for (int i = 0; i < 100 && (items == null || items.Nodes.Count < 3); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                        items = tree.treeList1.Nodes.First(n => ((Item)n.Tag).Name == "items");
                    }
                    Assert.True(items.Expanded);
                    Assert.Equal(new[] { "product", "qty", "price" }, Items(items.Nodes).Select(i => i.Name));
                }
                finally
                {
                    // Reloads the class definition from the server and drops cached state, so
                    // later tests on the shared fixture see Договоры as the server keeps it.
                    contracts.ReloadClassFromServer();
                    contracts.Reset();
                }
            }
        }

        [Fact]
        public void FieldTreeOfAClassShowsItsFieldsAndGivesTheFieldPath()
        {
            // ClassFieldTree shows the fields of the given class as its top nodes.
            using (var form = new Form())
            using (var tree = new ClassFieldTree(core.Clients))
            {
                form.Controls.Add(tree);
                form.Show();
                Assert.Equal(new[] { "name", "inn", "city" }, Items(tree.treeList1.Nodes).Select(i => i.Name));

                tree.treeList1.FocusedNode = tree.treeList1.Nodes[1];
                // For a top-level field, SelectedFullPath is the field name prefixed with @. The
                // second node is inn, which gives "@inn".
                Assert.Equal("@inn", tree.SelectedFullPath);
            }
        }
    }
}
