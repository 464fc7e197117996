using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ixreTra.Views;
using qualenix.Tests.Core;
using telveTor.Branding;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App
{
    /// <summary>
    /// The security commands on the stand-in's seed: the solution Продажи in the ROOT part with views
    /// of the demo classes, the workplace Офис and the branch Филиал in the demo organisation.
    /// </summary>
    [Collection("Core")]
    public class SecurityTests : IDisposable
    {
        private readonly CoreFixture _core;
        private readonly System.Threading.SynchronizationContext _was = Utils.MainSynchronizationContext;
        private readonly Loop loop = new Loop();

        public SecurityTests(CoreFixture core)
        {
            _core = core;
            Utils.MainSynchronizationContext = loop;
            // The input box takes its caption from the program's branding, which the start sets.
            if (Branding.GlobalBranding == null) Branding.GlobalBranding = Branding.GetBrandingByHostId("localhost");
        }

        public void Dispose()
        {
            Utils.MainSynchronizationContext = _was;
        }

        /// <summary>
        /// The program's UI loop as far as the server's events go: they are posted to it and handled
        /// after the command that caused them, before the user's next one (Pump).
        /// </summary>
        private sealed class Loop : System.Threading.SynchronizationContext
        {
            private readonly Queue<Tuple<System.Threading.SendOrPostCallback, object>> _posted = new Queue<Tuple<System.Threading.SendOrPostCallback, object>>();
            public override void Post(System.Threading.SendOrPostCallback d, object state) { lock (_posted) _posted.Enqueue(Tuple.Create(d, state)); }
            public override void Send(System.Threading.SendOrPostCallback d, object state) { d(state); }
            public void Pump()
            {
                Tuple<System.Threading.SendOrPostCallback, object> next;
                while (true)
                {
                    lock (_posted) { if (_posted.Count == 0) return; next = _posted.Dequeue(); }
                    next.Item1(next.Item2);
                }
            }
        }

        /// <summary>
        /// Does the action on the next dialog form shown, then presses its OK (unless the action has closed it).
        /// </summary>
        private static void AnswerWhenShown(Action<Form> answer)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                timer.Dispose();
                answer(form);
                if (form.DialogResult == DialogResult.None) form.AcceptButton.PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Ticks the item's node in the list as the user does, by its check box.
        /// </summary>
        private static void Tick(CheckBoxControl box, string id)
        {
            TreeView view = All(box.Tree).OfType<TreeView>().First();
            Nodes(view.Nodes).First(n => ((global::DevExpress.XtraTreeList.Nodes.TreeListNode)n.Tag).Tag is Item item && item.Id == id).Checked = true;
        }

        private static bool Assigned(StructureItem item, string userId)
        {
            item.ResetUserLists();
            return item.GetUsers(talriZa.QUALENIXItem.UsersTypes.Assigned).OfType<Item>().Any(u => u.Id == userId);
        }

        private static DomainSolution Solution(Connection conn)
        {
            return ((Domain)conn.LocalHost.Parts["ROOT"]).Domains.OfType<DomainSolution>().Single(d => d.Id == "000000000000300");
        }

        private static string[] Offered(Item item)
        {
            using (ContextMenuStrip menu = new ContextMenuStrip())
            {
                Menus.CreateMenuItems(menu.Items, item, null);
                return menu.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => ((RunableStruct)i.Tag).Method.Name).ToArray();
            }
        }

        [Fact]
        public void SolutionRoleAndItsViewsAccessAndHidingAreSetAndKeptOnTheServer()
        {
            DomainSolution sol = Solution(_core.Connection);
            Assert.Contains("SetSecurity", Offered(sol));
            Assert.Contains("SetSolutionRole", Offered(sol));
            ClassView clients = sol.Classes.OfType<ClassView>().Single(v => v.Id == "000000000000101");
            Assert.Equal("H:000000000000001/D:000000000000100/C:000000000000101", clients.Source.FullId);
            Assert.Equal(AccessLevel.R, clients.Access);
            Assert.Contains("SetViewAccess", Offered(clients));
            Assert.Contains("HideLink", Offered(clients));

            AnswerWhenShown(f => All(f).OfType<global::DevExpress.XtraEditors.TextEdit>().Single().Text = "Менеджеры");
            sol.Run("SetSolutionRole");
            loop.Pump();
            AnswerWhenShown(f => All(f).OfType<CheckBoxControl>().Single().SetFocusItem(AccessLevel.RWC));
            clients.Run("SetViewAccess");
            loop.Pump();
            clients.Run("HideLink");
            loop.Pump();

            // Reopened: the solution's definition as the server now holds it.
            using (xmlDocument held = new xmlDocument(sol.Class.RemoteClass.xml))
            {
                Assert.Equal("Менеджеры", held.Root.GetAttribute("Role"));
                Assert.Equal("4", held.Root.XQuery("string(LINKS/LINK[@id='000000000000101']/@Access)"));
                Assert.Equal("True", held.Root.XQuery("string(LINKS/LINK[@id='000000000000101']/@Hide)"));
                Assert.NotEqual("True", held.Root.XQuery("string(LINKS/LINK[@id='000000000000102']/@Hide)"));
            }
            sol.Reset();
            Assert.Equal("Менеджеры", sol.Role);
            ClassView reopened = sol.Classes.OfType<ClassView>().Single(v => v.Id == "000000000000101");
            Assert.True(reopened.Hide);
            Assert.Equal(AccessLevel.RWC, reopened.Access);
        }

        /// <summary>
        /// 'Безопасность' on the solution: in its rights tree a right is chosen in the 'Уровень доступа' cell of Договоры
        /// and its 'Спрятать' is ticked, each by clicks in the cell of the focused row; OK takes both to the server.
        /// </summary>
        [Fact]
        public void RightsChangedInTheSecurityTreeReachTheServer()
        {
            DomainSolution sol = Solution(_core.Connection);
            AnswerWhenShown(f =>
            {
                TreeView view = All(All(f).OfType<cyroVel.Dialogs.SecurityControl>().Single()).OfType<TreeView>().Single();
                TreeNode row = Nodes(view.Nodes).Single(n => n.Text == "Договоры");
                // Класс takes 200 of the columns' 350, the other two 75 each, shared out over the width.
                Action<int> click = x => typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, row.Bounds.Top + 2, 0) });
                click(view.ClientSize.Width * 2 / 3);
                click(view.ClientSize.Width * 2 / 3);
                ComboBox rights = All(view).OfType<ComboBox>().Single();
                rights.SelectedIndex = rights.Items.IndexOf(AccessLevel.RWC);
                click(view.ClientSize.Width * 9 / 10);
                // OK, on the dialog's service panel (the dialog has no AcceptButton).
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(All(f).OfType<Button>().Single(b => b.Name == "btnOk"), new object[] { EventArgs.Empty });
            });
            sol.Run("SetSecurity");
            loop.Pump();

            ClassView contracts = sol.Classes.OfType<ClassView>().Single(v => v.Id == "000000000000102");
            try
            {
                using (xmlDocument held = new xmlDocument(sol.Class.RemoteClass.xml))
                {
                    Assert.Equal("4", held.Root.XQuery("string(LINKS/LINK[@id='000000000000102']/@Access)"));
                    Assert.Equal("True", held.Root.XQuery("string(LINKS/LINK[@id='000000000000102']/@Hide)"));
                }
            }
            finally
            {
                // Договоры is shown again with its right from the seed, for the other tests.
                contracts.Hide = false;
                contracts.Access = AccessLevel.RW;
            }
        }

        [Fact]
        public void UsersAreAssignedToAClassOfAnOrganisation()
        {
            Class clients = _core.Clients;
            Assert.Contains("SetUsers", Offered(clients));
            Assert.Contains("SetUsers", Offered(_core.Demo));
            Assert.False(Assigned(clients, "000000000000012"));

            // The organisation's users: operator is not yet assigned; moved to the right, it is given to the class.
            AnswerWhenShown(f =>
            {
                AssignUserControl users = All(f).OfType<AssignUserControl>().Single();
                Tick(users.AvailableTree, "000000000000012");
                users.setItem_Click(null, EventArgs.Empty);
            });
            clients.Run("SetUsers");
            loop.Pump();

            Assert.True(Assigned(clients, "000000000000012"));
            Assert.False(Assigned(_core.Demo, "000000000000012"));
        }

        [Fact]
        public void AClosedUsersListLeavesTheItemItsUsers()
        {
            _core.Demo.ResetUserLists();
            ItemList assigned = _core.Demo.GetUsers(talriZa.QUALENIXItem.UsersTypes.Assigned);
            int count = assigned.Count;
            new AssignUserControl(_core.Demo).Dispose();
            Assert.NotEqual(0, count);
            Assert.Equal(count, assigned.Count);
        }

        /// <summary>
        /// In the workplace dialog a command opened: <paramref name="choose"/> chooses and ticks in its first list, then
        /// the item that list's choice has listed (by a worker) in the second is ticked, saved, and the dialog closed.
        /// </summary>
        private void InWorkplaceDialog(Action<CheckBoxControl> choose, string placeId)
        {
            cyroVel.Dialogs.UserToWorkplaceControl control = Application.OpenForms.OfType<Form>()
                .SelectMany(f => All(f).OfType<cyroVel.Dialogs.UserToWorkplaceControl>()).Single();
            try
            {
                Func<string, CheckBoxControl> list = name => (CheckBoxControl)typeof(cyroVel.Dialogs.UserToWorkplaceControl)
                    .GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control);
                CheckBoxControl places = list("wokplacesList");
                choose(list("usersList"));
                for (var watch = System.Diagnostics.Stopwatch.StartNew(); places.Tree.Nodes.Count == 0 && watch.Elapsed.TotalSeconds < 20; System.Threading.Thread.Sleep(20))
                    Application.DoEvents();
                Tick(places, placeId);
                control.Save();
                loop.Pump();
            }
            finally
            {
                control.HostForm.Close();
            }
        }

        [Fact]
        public void AUserOfTheOrganisationIsPutOnItsWorkplace()
        {
            DomainSolution office = _core.Demo.Domains.OfType<DomainSolution>().Single(d => d.Id == "000000000000310");
            Assert.Contains("SetUserToWorkplace", Offered(office));
            Assert.Contains("SetClassToDomain", Offered(office));
            Assert.Contains("SetUserToWorkplace", Offered(_core.Demo));
            Assert.False(Assigned(office, "000000000000011"));

            office.Run("SetUserToWorkplace");
            // A click on the organisation's user admin chooses and ticks it; its workplaces are listed, Офис is
            // ticked and saved.
            InWorkplaceDialog(users =>
            {
                users.SetFocusItem(Nodes(All(users.Tree).OfType<TreeView>().First().Nodes)
                    .Select(n => ((global::DevExpress.XtraTreeList.Nodes.TreeListNode)n.Tag).Tag).OfType<User>().Single(u => u.Id == "000000000000011"));
                Tick(users, "000000000000011");
            }, "000000000000310");

            Assert.True(Assigned(office, "000000000000011"));
        }

        [Fact]
        public void AClassOfTheOrganisationIsInheritedIntoItsBranch()
        {
            Domain branch = _core.Demo.Domains.OfType<DomainOrganization>().Single(d => d.Id == "000000000000320");
            Assert.Contains("SetClassToDomain", Offered(_core.Demo));

            _core.Demo.Run("SetClassToDomain");
            // Контрагенты chosen and ticked; the organisations under Демо are listed, Филиал is ticked and saved.
            InWorkplaceDialog(classes =>
            {
                classes.SetFocusItem(_core.Clients);
                Tick(classes, "000000000000101");
            }, "000000000000320");

            branch.Reset();
            Class inherited = branch.Classes.OfType<Class>().SingleOrDefault(c => c.Id == "000000000000101");
            try
            {
                Assert.Equal(branch, inherited?.Domain);
                Assert.Equal(_core.Demo, _core.Connection.FindItem("H:000000000000001/D:000000000000100/C:000000000000101").Domain);
            }
            finally
            {
                // The copy goes again, so that the other tests find Контрагенты once.
                inherited?.Remove();
                loop.Pump();
            }
        }
    }
}
