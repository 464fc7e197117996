/*
 * Tests the class diagrams built on the GraphControl nodes and links. WithScheme shows an
 * SQLShemeControl for the contracts class and passes its storage domain node to each test, along
 * with the list of fields and the table of the table field. The tests check the titles, layout,
 * expand and collapse, link endpoints and search. Input is given by calling the controls'
 * non-public OnMouseDown and OnKeyDown through Raise, so the controls' own handlers run. The class
 * diagram test opens the diagram from InfoControl's btnTest. It then checks that the highlighted
 * node's parents match the class's owners, and that the SQL scheme shown beside it targets the
 * same class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using cyroVel.Controls;
using qualenix.Tests.Core;
using qualenix.Visual.Controls.Service;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App2
{
    /// <summary>
    /// The diagrams of a class (InfoControl's button): the SQL scheme (SQLShemeControl) - the class's
    /// fields as rows of a list (TreeGraphNode), a table field opened as a table of its own in the
    /// storage domain's node (AutoArragedGraphNode), linked by key (GraphLink) - and the diagram of
    /// the class's place (its owners' nodes one in another).
    /// </summary>
    [Collection("Core")]
    public class GraphTests
    {
        private readonly CoreFixture core;

        public GraphTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// The demo class named "Договоры". First throws if there is none.
        /// </summary>
        private Class Contracts
        {
            get { return core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры"); }
        }

        /// <summary>
        /// Finds a non-public instance method by name with one parameter of exactly e's runtime
        /// type, and invokes it. If no such method exists, GetMethod returns null and the call
        /// throws.
        /// </summary>
        private static void Raise(Control c, string method, EventArgs e)
        {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// The SQL scheme of the contracts, shown; its storage domain's node, the class's list and
        /// the table of its table field.
        /// </summary>
        private void WithScheme(Action<SQLShemeControl, GraphNode, GraphNode, GraphNode> test)
        {
            using (var form = new Form { Size = new Size(800, 600) })
            {
                var sql = new SQLShemeControl { Dock = DockStyle.Fill };
                form.Controls.Add(sql);
                form.Show();
                sql.TargetItem = Contracts;
                // The root holds a single domain node. Its first child is the class's list and its
                // last is the table.
                GraphNode domain = sql.GraphControl.Root.Nodes.Single();
                GraphNode list = domain.Nodes.First();
                GraphNode table = domain.Nodes.Last();
                test(sql, domain, list, table);
            }
        }

        /// <summary>
        /// The titles of the node's direct children, in order.
        /// </summary>
        private static string[] Titles(GraphNode node)
        {
            return node.Nodes.Select(n => n.Title).ToArray();
        }

        [Fact]
        public void TheSqlSchemeShowsTheClassFieldsAndItsTableFieldAsATableLinkedByKey()
        {
            WithScheme((sql, domain, list, table) =>
            {
                Assert.Equal("Демо", domain.Title);
                Assert.Equal("Договоры", list.Title);
                // Seven rows: the key, the group of system fields, the five fields, and the table
                // field Позиции as the last row.
                Assert.Equal(new[] { "ObjectId", "Системные поля", "Номер", "Сумма", "Дата", "Контрагент", "Позиции" }, Titles(list));

                Assert.Equal(2, domain.Nodes.Count);
                Assert.Equal("Позиции", table.Title);
                // The table's own key comes first and its link key ПозицииId second.
                Assert.Equal(new[] { "Id", "ПозицииId", "Товар", "Количество" }, Titles(table));
                // the table stands beside the list, not over it
                Assert.False(list.AbsoluteBounds.IntersectsWith(table.AbsoluteBounds));

                // one to many: from the list's row of the field to the table's key row, side to side
                GraphLink link = domain.Links.Single();
                // The link joins the list's last row, Позиции, to the table's second row,
                // ПозицииId.
                GraphNode row = list.Nodes.Last(), key = table.Nodes[1];
                Assert.Same(row, link.In);
                Assert.Same(key, link.Out);
                Assert.Equal("1", ((GraphLink.LabelCap)link.StartCap).Hint);
                Assert.Equal("∞", ((GraphLink.LabelCap)link.EndCap).Hint);
                // Both ends sit 10 pixels below the top of their row: the start on the row's right
                // edge, the end on the key's left edge.
                PointF[] track = link.getTrack(0, 0, 1);
                Assert.Equal(new PointF(row.AbsoluteBounds.Right, row.AbsoluteBounds.Y + 10), track.First());
                Assert.Equal(new PointF(key.AbsoluteBounds.Left, key.AbsoluteBounds.Y + 10), track.Last());
            });
        }

        [Fact]
        public void TheClassDiagramHoldsTheClassInItsOwnersAndShowsItsSqlScheme()
        {
            using (var form = new Form())
            {
                var info = new InfoControl(Contracts) { Dock = DockStyle.Fill };
                form.Controls.Add(info);
                form.Show();
                ((Button)info.Controls.Find("btnTest", true).Single()).PerformClick();
                // The diagram opens in a new form, found as the only open form that contains a
                // GraphBox. The using disposes it at the end.
                using (Form shown = Application.OpenForms.Cast<Form>().Single(f => Find<GraphBox>(f) != null))
                {
                    GraphControl model = Find<GraphBox>(shown).Model;
                    var owners = new List<string>();
                    // Both lists run from the outermost item down to the class: each loop climbs
                    // upward and inserts at the front. The node loop stops before the root. Equal
                    // lists mean each owner's node holds the next one.
                    for (Item i = Contracts; i != null; i = i.Owner) owners.Insert(0, i.Label);
                    var nodes = new List<string>();
                    for (GraphNode n = model.HighlihtNode; n != model.Root; n = n.Parent) nodes.Insert(0, n.Title);
                    Assert.Same(Contracts, model.HighlihtNode.Embed);
                    Assert.Equal(owners, nodes);

                    Assert.Same(Contracts, Find<SQLShemeControl>(shown).TargetItem);
                }
            }
        }

        [Fact]
        public void ARowOpenedByItsButtonShowsItsRowsUnderItAndPushesTheNextRowsDown()
        {
            WithScheme((sql, domain, list, table) =>
            {
                GraphControl model = sql.GraphControl;
                // The second row, Системные поля, is the one that opens; the third row should
                // move.
                GraphNode system = list.Nodes[1], next = list.Nodes[2];
                int height = list.Bounds.Height, nextY = next.AbsoluteBounds.Y;
                Rectangle at = system.AbsoluteBounds;
                // the button in the row's header, at its right
                var button = new Point(at.Right - system.Padding.Right - 8, at.Y + system.Padding.Top + 8);
                // The point is shifted by AutoScrollPosition, which is zero or negative, to turn
                // content coordinates into control coordinates.
                Action click = () => Raise(model, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1,
                    button.X + model.AutoScrollPosition.X, button.Y + model.AutoScrollPosition.Y, 0));

                click();
                Assert.True(system.Expanded);
                // The rows are 20 pixels tall: child i sits at at.Y + 20 × (i + 1), the first just
                // under the header. Five rows add 100, so the next row and the list's height both
                // grow by 100.
                Assert.Equal(5, system.Nodes.Count);
                for (int i = 0; i < system.Nodes.Count; i++)
                    Assert.Equal(at.Y + 20 * (i + 1), system.Nodes[i].AbsoluteBounds.Y);
                Assert.Equal(nextY + 100, next.AbsoluteBounds.Y);
                Assert.Equal(height + 100, list.Bounds.Height);
                // every row is as wide as the list inside
                Assert.All(list.Nodes, n => Assert.Equal(list.Bounds.Width - list.Padding.Horizontal, n.Bounds.Width));

                // A second click on the same button closes the row and restores the earlier
                // positions.
                click();
                Assert.False(system.Expanded);
                Assert.Equal(nextY, next.AbsoluteBounds.Y);
                Assert.Equal(height, list.Bounds.Height);
            });
        }

        [Fact]
        public void ALinkEndsAtTheNearestShownNodeAndIsHiddenWhenBothEndsFoldIntoOne()
        {
            WithScheme((sql, domain, list, table) =>
            {
                GraphLink link = domain.Links.Single();

                // Once the table is collapsed, the link's end moves to the table node itself. It
                // stays visible and now meets the table's left edge.
                table.Expanded = false;
                Assert.Same(table, link.Out);
                Assert.True(link.isVisibled());
                Assert.Equal(table.AbsoluteBounds.Left, link.getTrack(0, 0, 1).Last().X);

                // Once the domain is collapsed, both ends are the same node, and the link is
                // hidden.
                domain.Expanded = false;
                Assert.Same(domain, link.In);
                Assert.Same(domain, link.Out);
                Assert.False(link.isVisibled());
            });
        }

        [Fact]
        public void SearchingTheSchemeHighlightsTheNextNodeWithTheTextInTurnOpeningItsRows()
        {
            WithScheme((sql, domain, list, table) =>
            {
                // The GraphBox is the graph control's grandparent, and its toolbar holds the
                // search box.
                GraphBox box = (GraphBox)sql.GraphControl.Parent.Parent;
                TextBox search = Find<TextBox>(box.TollBar);
                // Types the text, sends Enter, and returns the node highlighted afterwards.
                Func<string, GraphNode> enter = text =>
                {
                    search.Text = text;
                    Raise(search, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    return sql.GraphControl.HighlihtNode;
                };

                // The search ignores case. Each Enter moves to the next match and opens the
                // collapsed Системные поля row to reach one inside it. After the last match it
                // wraps to the first.
                Assert.Equal("Дата создания", enter("дата").Title);
                Assert.True(list.Nodes[1].Expanded);
                Assert.Equal("Дата изменения", enter("дата").Title);
                Assert.Equal("Дата", enter("дата").Title);
                Assert.Equal("Дата создания", enter("дата").Title);

                // the scheme also finds a node by its item's id
                Assert.Same(list, enter(Contracts.Id));
            });
        }
    }
}
