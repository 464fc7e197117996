using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using cyroVel;
using cyroVel.AsyncSearch;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraNavBar;
using DevExpress.XtraTreeList.Nodes;
using qualenix.forms;
using qualenix.Visual.Forms.SystemForms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>
    /// The main window made as Program.Main makes it, on its own UI thread over the shared session
    /// (its loop is Application.Run(form), which ends when the fixture disposes it); the tests run
    /// their steps on that thread. Disposed, not closed: the close path disposes the connection
    /// the other tests share.
    /// </summary>
    public sealed class MainWindowFixture : IDisposable
    {
        private readonly FieldInfo mainContext = typeof(Utils).GetField("_cnt", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object priorContext;
        private readonly Thread ui;

        public MainWindowFixture()
        {
            priorContext = mainContext.GetValue(null);
            MainForm form = null;
            Exception failure = null;
            ui = new Thread(() =>
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    form = new MainForm(null, new string[0]);
                    if (!form.IsDisposed)
                    {
                        Utils.MainSynchronizationContext = new ControlContext(form);
                        Application.Run(form);
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // PrepareForm, posted after Load, shows the desktop, then loads the host into the navigation tree (a step
            // run before would run inside that load, in its Application.DoEvents).
            for (int i = 0; i < 1200 && ui.IsAlive && !(form != null && form.IconForm != null && form.IconForm.Visible && form.ClassTree != null); i++)
                Thread.Sleep(50);
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Form = form;
        }

        public MainForm Form { get; private set; }

        /// <summary>
        /// The window thread's context (the one MainForm's constructor takes as the program's), as
        /// WindowsFormsSynchronizationContext is on the program's only UI thread. Mono's
        /// WindowsFormsSynchronizationContext sends through one control of the process, made on the
        /// thread that used the type first (here another test's); a send from this thread (the
        /// task monitor's, when PrepareForm's auto start ends) would wait for that thread for ever.
        /// </summary>
        private sealed class ControlContext : SynchronizationContext
        {
            private readonly Control control;
            private readonly Thread thread = Thread.CurrentThread;

            public ControlContext(Control control)
            {
                this.control = control;
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread) d(state);
                else control.Invoke(d, state);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                control.BeginInvoke(d, state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        /// <summary>
        /// Runs a step on the window's thread; its failure is the test's.
        /// </summary>
        public void Run(Action<MainForm> step)
        {
            Assert.NotNull(Form);
            Assert.NotNull(Form.IconForm);
            Exception failure = null;
            Form.Invoke(new Action(() =>
            {
                try
                {
                    step(Form);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }));
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        public void Dispose()
        {
            if (Form != null && ui.IsAlive)
            {
                Form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Form.Dispose();
                    }
                    finally
                    {
                        Application.ExitThread();
                    }
                }));
            }
            ui.Join(30000);
            Common.MainForm = null;
            mainContext.SetValue(null, priorContext);
        }
    }

    /// <summary>
    /// The desktop (WorkTableControl): an item dropped on it becomes a shortcut, kept in the
    /// desktop's file of shortcuts (a section per navigator group's panel) and made again with the
    /// desktop; the selected shortcuts move and go together. The main window's desktop is the
    /// IconForm (file INI\Icons); Init's command "Рабочий стол" gives an item a desktop of its own,
    /// which also holds widgets (a view of an item in a tile), kept in the same file. Here too, as they
    /// need the one main window: the search box's popup and the status bar's task box.
    /// </summary>
    [Collection("Core")]
    public class DesktopTests : IClassFixture<MainWindowFixture>
    {
        private readonly CoreFixture core;
        private readonly MainWindowFixture window;

        public DesktopTests(CoreFixture core, MainWindowFixture window)
        {
            this.core = core;
            this.window = window;
        }

        private static WorkTableControl DeskOf(Control form)
        {
            foreach (Control c in form.Controls)
            {
                WorkTableControl found = c as WorkTableControl ?? DeskOf(c);
                if (found != null) return found;
            }
            return null;
        }

        private static IconControl[] Shortcuts(WorkTableControl desk)
        {
            return desk.ActiveIconPanel.Controls.OfType<IconControl>().Where(i => !i.IsDisposed).ToArray();
        }

        /// <summary>
        /// A drag over the desktop's panel as the system hands it on: it enters at one screen point
        /// and drops at another.
        /// </summary>
        private static void Drop(WorkTableControl desk, object data, Point enter, Point drop)
        {
            Control panel = desk.ActiveIconPanel;
            var obj = new DataObject(data);
            enter = panel.PointToScreen(enter);
            drop = panel.PointToScreen(drop);
            Raise(panel, "OnDragEnter", new DragEventArgs(obj, 0, enter.X, enter.Y, DragDropEffects.All, DragDropEffects.None));
            Raise(panel, "OnDragDrop", new DragEventArgs(obj, 0, drop.X, drop.Y, DragDropEffects.All, DragDropEffects.Move));
        }

        private static void Drop(WorkTableControl desk, object data, Point at)
        {
            Drop(desk, data, at, at);
        }

        private static void Raise(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// A key pressed and let go on a control as the window's message loop hands it on: the key down goes to the
        /// window's command keys first (ProcessCmdKey, where the menus' shortcuts run) and reaches the control only if
        /// none took it.
        /// </summary>
        private static void Press(Control c, Keys key)
        {
            Message down = Message.Create(c.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)key, IntPtr.Zero);
            if (c.PreProcessControlMessage(ref down) != PreProcessControlState.MessageProcessed)
                Raise(c, "OnKeyDown", new KeyEventArgs(key));
            Raise(c, "OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>
        /// Контрагенты' list opened in the main window as the program opens a view; the step runs with АО Василёк's
        /// row focused in the list's grid, which has the keyboard. The windows opened are closed after.
        /// </summary>
        private void OnListRow(Action<MainForm, DataGridView, Object> step)
        {
            Object obj = core.Clients.GetObject("000000000000112");
            Func<DataGridViewRow, bool> isObj = r => r.Cells.Cast<DataGridViewCell>().Any(c => "АО Василёк".Equals(c.Value));
            Form[] before = null;
            DataGridView grid = null;
            try
            {
                window.Run(main =>
                {
                    before = Application.OpenForms.Cast<Form>().ToArray();
                    // The list loads on a worker and binds its rows through the context it was opened in: here the
                    // window's own (Mono's installed one posts to the thread that used it first, maybe another test's).
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    SynchronizationContext own = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(Utils.MainSynchronizationContext);
                    Common.OpenForm(new ViewForm(core.Clients, "GridControl"));
                    Application.DoEvents();
                    SynchronizationContext.SetSynchronizationContext(own);
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                });
                for (int i = 0; i < 200 && grid == null; i++)
                {
                    Thread.Sleep(50);
                    window.Run(main =>
                    {
                        ViewForm list = Application.OpenForms.OfType<ViewForm>().Except(before.OfType<ViewForm>()).SingleOrDefault();
                        DataGridView shown = list == null ? null : ControlSearch.Find<DataGridView>(list);
                        if (shown != null && shown.Rows.Cast<DataGridViewRow>().Any(isObj)) grid = shown;
                    });
                }
                window.Run(main =>
                {
                    Assert.NotNull(grid);
                    grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(isObj).Cells[0];
                    grid.Focus();
                    step(main, grid, obj);
                });
            }
            finally
            {
                if (before != null)
                    window.Run(main =>
                    {
                        foreach (Form opened in Application.OpenForms.Cast<Form>().Except(before).ToArray()) opened.Dispose();
                    });
            }
        }

        /// <summary>
        /// The step runs on the window's thread after the navigation panel was opened (as a click on it opens it) and the
        /// tree's menu opened and closed on Контрагенты, the tree holding the keyboard; given the tree's hosted view. The
        /// focused node and the hidden panel are put back after.
        /// </summary>
        private void AfterTheTreesMenuOnClients(MainForm main, Action<TreeView> step)
        {
            TreeListNode focused = main.ClassTree.FocusedNode;
            Control panel = main.ClassTree;
            try
            {
                main.ClassTree.SetFocusItem(core.Clients);
                for (; !(panel is DockPanel); panel = panel.Parent) { }
                Raise(panel, "OnClick", EventArgs.Empty);
                TreeView tree = ControlSearch.Find<TreeView>(main.ClassTree);
                tree.Focus();
                main.ClassTree.DefaultContextMenu.Show(tree, Point.Empty);
                main.ClassTree.DefaultContextMenu.Close();
                step(tree);
            }
            finally
            {
                main.ClassTree.FocusedNode = focused;
                ((DockPanel)panel).HideImmediately();
            }
        }

        /// <summary>
        /// A key pressed in a list after the navigation tree's menu was opened (and closed) on the list's class runs
        /// its command on the list's row: the closed menu's entries, made for the class, took the key first wherever
        /// the keyboard was in the window, so F12 opened the class's XML.
        /// </summary>
        [Fact]
        public void AListsKeyAfterTheTreesMenuWasOpenedRunsOnTheRow()
        {
            Method xml = core.Clients.FindMethod("ShowXml");
            xml.Active = true;
            try
            {
                OnListRow((main, grid, obj) => AfterTheTreesMenuOnClients(main, tree =>
                {
                    Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                    grid.Focus();
                    Press(grid, Keys.F12);
                    ViewForm shown = Application.OpenForms.OfType<ViewForm>().Except(open.OfType<ViewForm>()).Single();
                    Assert.Equal(obj.FullId, shown.RootContext.FullId);
                }));
            }
            finally
            {
                xml.Active = false;
            }
        }

        /// <summary>
        /// A key in the navigation tree runs its command on the node selected there, not on the one whose menu was opened
        /// last, also once the tree has the keyboard again and with a class's configurator open: F1 ('Инфо...') puts the
        /// selected node's FullId on the clipboard.
        /// </summary>
        [Fact]
        public void ATreesKeyRunsOnTheSelectedNode()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            Form[] before = null;
            try
            {
                window.Run(main => AfterTheTreesMenuOnClients(main, tree =>
                {
                    before = Application.OpenForms.Cast<Form>().ToArray();
                    main.ClassTree.SetFocusItem(contracts);
                    Clipboard.SetText("-");
                    Press(tree, Keys.F1);
                    Assert.Equal(contracts.FullId, Clipboard.GetText());

                    ControlSearch.All(main).OfType<TextBoxBase>().First(t => t.CanFocus).Focus();
                    Assert.False(tree.Focused);
                    tree.Focus();
                    Clipboard.SetText("-");
                    Press(tree, Keys.F1);
                    Assert.Equal(contracts.FullId, Clipboard.GetText());

                    // Its configurator (F4) mirrors its own tree's menu on its toolbar; that tree has not had the keyboard.
                    tree.Focus();
                    Press(tree, Keys.F4);
                    ClassTree fields = ControlSearch.Find<ClassTree>(ControlSearch.Find<ConfigControl>(main));
                    for (int i = 0; i < 100 && fields.DefaultContextMenu.Items.Count == 0; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    tree.Focus();
                    main.ClassTree.SetFocusItem(core.Clients);
                    Press(tree, Keys.F1);
                    Assert.Equal(core.Clients.FullId, Clipboard.GetText());
                }));
            }
            finally
            {
                window.Run(main =>
                {
                    foreach (Form opened in Application.OpenForms.Cast<Form>().Except(before ?? new Form[0]).ToArray()) opened.Dispose();
                });
            }
        }

        /// <summary>
        /// 'Копировать путь...' (Ctrl+F1), in no menu and switched off, runs by its key in a list: the row's FullId
        /// goes to the clipboard.
        /// </summary>
        [Fact]
        public void CtrlF1InAListPutsTheRowsFullIdOnTheClipboard()
        {
            OnListRow((main, grid, obj) =>
            {
                Clipboard.SetText("-");
                Press(grid, Keys.Control | Keys.F1);
                Assert.Equal(obj.FullId, Clipboard.GetText());
            });
        }

        private static Point SavedAt(WorkTableControl desk, string key)
        {
            string at = desk.iconIni.ReadArrayValue(desk.ActiveIconPanel.AccessibleName, key, 0);
            return (Point)new PointConverter().ConvertFromString(at);
        }

        /// <summary>
        /// A desktop of the main window made again, as MainForm.InitIconForm makes it.
        /// </summary>
        private static IconForm NewIconForm()
        {
            var form = new IconForm();
            DeskOf(form).CreateIcons();
            return form;
        }

        private static void OpenPanel(WorkTableControl desk, string group)
        {
            desk.SetActiveControl(null, new NavBarGroup(group)); // IconForm.SetActiveControl, MainForm.SelectGroup
        }

        /// <summary>Runs a step on the main window's desktop with the group's panel open (the panel's name given), then
        /// removes the panel's saved shortcuts and opens the panel shown before.</summary>
        private void OnOwnPanel(string group, Action<WorkTableControl, string> step)
        {
            window.Run(main =>
            {
                WorkTableControl desk = DeskOf(main.IconForm);
                string was = desk.ActiveIconPanel.AccessibleName;
                OpenPanel(desk, group);
                string tab = desk.ActiveIconPanel.AccessibleName;
                try
                {
                    step(desk, tab);
                }
                finally
                {
                    foreach (string key in desk.iconIni.ReadSection(tab)) desk.iconIni.Remove(tab, key);
                    OpenPanel(desk, was);
                }
            });
        }

        [Fact]
        public void AShortcutPutOnTheDesktopIsKeptAndComesBackWhereItWasPut()
        {
            window.Run(main =>
            {
                WorkTableControl desk = DeskOf(main.IconForm);
                string tab = desk.ActiveIconPanel.AccessibleName;
                Item clients = core.Clients;
                try
                {
                    main.CreateIcon(clients, desk.ActiveIconPanel.PointToScreen(new Point(96, 64)));
                    Assert.Equal(new Point(96, 64), SavedAt(desk, clients.FullId));

                    using (IconForm again = NewIconForm())
                    {
                        WorkTableControl other = DeskOf(again);
                        OpenPanel(other, tab); // the navigator's group, as on the first desktop
                        Assert.Contains(new Point(96, 64), Shortcuts(other).Select(i => i.Location));
                    }
                }
                finally
                {
                    desk.iconIni.Remove(tab, clients.FullId);
                }
            });
        }

        [Fact]
        public void AnItemsDesktopKeepsItsOwnShortcutsAndFindsTheirItems()
        {
            window.Run(main =>
            {
                string file = null;
                try
                {
                    using (var form = new ViewForm(core.Demo, "WorkTableControl"))
                    {
                        form.Show();
                        WorkTableControl desk = DeskOf(form);
                        file = desk.iconIni.FileName;
                        Assert.NotEqual(DeskOf(main.IconForm).iconIni.FileName, file);
                        Drop(desk, core.Clients, new Point(64, 32));
                        // kept under its id relative to the desktop's item
                        Assert.Equal(new Point(64, 32), SavedAt(desk, "C:000000000000101"));

                        // an item of another storage domain gets no shortcut here
                        Class users = ((Domain)core.Host.Parts["USERS"]).Class.Classes.OfType<Class>().First(c => c.Name == "Пользователи");
                        Assert.NotEqual(core.Demo.FullId, users.Base.FullId);
                        Drop(desk, users, new Point(160, 32));
                        Assert.Single(desk.iconIni.ReadSection(desk.ActiveIconPanel.AccessibleName));
                        Assert.Single(Shortcuts(desk));
                    }

                    using (var form = new ViewForm(core.Demo, "WorkTableControl"))
                    {
                        form.Show();
                        IconControl icon = Shortcuts(DeskOf(form)).Single();
                        Assert.Equal(new Point(64, 32), icon.Location);
                        Assert.Equal(core.Clients.FullId, icon.Item.FullId);
                    }
                }
                finally
                {
                    if (file != null) System.IO.File.Delete(file);
                }
            });
        }

        [Fact]
        public void AWidgetOnAnItemsDesktopShowsItsItemsViewAndKeepsTheSizeItWasGiven()
        {
            window.Run(main =>
            {
                string file = null;
                Func<ViewForm, WidgetControl> widgetOf = f => DeskOf(f).ActiveIconPanel.Controls.OfType<WidgetControl>().Single();
                try
                {
                    using (var form = new ViewForm(core.Demo, "WorkTableControl"))
                    {
                        form.Show();
                        WorkTableControl desk = DeskOf(form);
                        file = desk.iconIni.FileName;
                        xmlElement widget = desk.iconIni.Root.CreateChildElement("WIDGET");
                        widget.SetAttribute("tab", desk.ActiveIconPanel.AccessibleName);
                        widget.SetAttribute("Label", "Контрагенты");
                        widget.SetAttribute("name", "C:000000000000101");
                        widget.SetAttribute("Method", "GridControl");
                        widget.SetAttribute("left", "320");
                        widget.SetAttribute("top", "32");
                        widget.SetAttribute("width", "400");
                        widget.SetAttribute("height", "200");
                        desk.iconIni.Save();
                    }

                    using (var form = new ViewForm(core.Demo, "WorkTableControl"))
                    {
                        form.Show();
                        Application.DoEvents();
                        // given after the layout an earlier window of the item left is restored
                        form.Size = new Size(1000, 700);
                        WidgetControl widget = widgetOf(form);
                        Assert.Equal(new Rectangle(320, 32, 400, 200), widget.Bounds);
                        Assert.IsType<GridControl>(widget.ViewControl);
                        Assert.Same(core.Clients, widget.ViewControl.ViewContext);

                        // the administrator pulls its lower right corner 80 to the right
                        Raise(widget, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 397, 197, 0));
                        Raise(widget, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 477, 197, 0));
                        Raise(widget, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 477, 197, 0));
                        Assert.Equal(480, widget.Width);
                    }

                    using (var form = new ViewForm(core.Demo, "WorkTableControl"))
                    {
                        form.Show();
                        Assert.Equal(new Size(480, 200), widgetOf(form).Size);
                    }
                }
                finally
                {
                    if (file != null) System.IO.File.Delete(file);
                }
            });
        }

        [Fact]
        public void DroppedObjectsBecomeTheSelectionWhichMovesAndGoesTogether()
        {
            OnOwnPanel("DesktopTests.Selection", (desk, tab) =>
            {
                Drop(desk, core.Clients, new Point(32, 32));
                IconControl first = Shortcuts(desk).Single();
                Assert.Equal(1, desk.Selected);

                var list = new ObjectList(core.Clients, new[] { "000000000000111", "000000000000112" });
                Drop(desk, list, new Point(32, 128));
                // the dropped objects are the selection now; the earlier shortcut is left out
                Assert.Equal(3, Shortcuts(desk).Length);
                Assert.Equal(2, desk.Selected);
                Assert.DoesNotContain(first, desk.Selection);
                Point[] before = desk.Selection.Select(i => i.Location).ToArray();

                // dragging the selection moves every selected shortcut by the drag's way
                Drop(desk, desk.Selection, new Point(40, 140), new Point(104, 172));
                Assert.Equal(before.Select(p => new Point(p.X + 64, p.Y + 32)), desk.Selection.Select(i => i.Location));
                foreach (IconControl icon in desk.Selection)
                    Assert.Contains(icon.Location, desk.iconIni.ReadSection(tab).Select(k => SavedAt(desk, k)));
                Assert.Equal(new Point(32, 32), first.Location);

                desk.RemoveSelected();
                Assert.Equal(new[] { first }, Shortcuts(desk));
                Assert.Equal(new[] { core.Clients.FullId }, desk.iconIni.ReadSection(tab));
            });
        }

        /// <summary>
        /// The main window's search box: Return on a pattern that is no item id searches the hosts and lists what it
        /// found in its popup; the second row, clicked and opened with Return, is the item opened (its node focused in
        /// the navigation tree, its view shown), not the first.
        /// </summary>
        [Fact]
        public void TheSearchPopupOpensTheItemChosenInItsList()
        {
            Form[] before = null;
            TreeListNode focused = null;
            ListBoxControl list = null;
            try
            {
                window.Run(main =>
                {
                    before = Application.OpenForms.Cast<Form>().ToArray();
                    focused = main.ClassTree.FocusedNode;
                    ComboBoxEdit box = ControlSearch.All(main).OfType<ComboBoxEdit>().Single(b => b.InplaceType == InplaceType.Bars);
                    // Договоры, Архив договоров (a word of three letters or more, which Utils.SupposeItemId calls a ShortId)
                    box.EditValue = "дог";
                    Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
                });
                for (int i = 0; i < 200 && (list == null || list.Items.Count < 2); i++)
                {
                    Thread.Sleep(50);
                    window.Run(main =>
                    {
                        AsyncSearchPopupForm popup = Application.OpenForms.OfType<AsyncSearchPopupForm>().SingleOrDefault();
                        list = popup == null ? null : ControlSearch.Find<ListBoxControl>(popup);
                    });
                }
                window.Run(main =>
                {
                    Assert.NotNull(list);
                    Item[] found = list.Items.Cast<Source>().Select(s => s.Item).ToArray();
                    Assert.True(found.Length >= 2);
                    Assert.NotSame(found[0], found[1]);
                    Rectangle row = list.GetItemRectangle(1);
                    var click = new MouseEventArgs(MouseButtons.Left, 1, row.X + 20, row.Y + row.Height / 2, 0);
                    Assert.True(list.ClientRectangle.Contains(click.Location)); // the row is shown where it is clicked
                    Raise(list, "OnMouseDown", click);
                    Raise(list, "OnMouseUp", click);
                    Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Return));

                    Assert.Same(found[1], main.ClassTree.SelectedItem);
                    ViewForm view = Application.OpenForms.OfType<ViewForm>().Except(before.OfType<ViewForm>()).Single();
                    Assert.Same(found[1], view.RootContext);
                    Assert.Empty(Application.OpenForms.OfType<AsyncSearchPopupForm>());
                });
            }
            finally
            {
                if (before != null)
                    window.Run(main =>
                    {
                        // the popup, if it was left open, and the view opened
                        foreach (Form opened in Application.OpenForms.Cast<Form>().Except(before).ToArray()) opened.Dispose();
                        main.ClassTree.FocusedNode = focused;
                    });
            }
        }

        /// <summary>
        /// The status bar while a task runs (a Progress, which the task monitor lists and reports through its OnStep):
        /// the task's box and the stop button show; once it has ended both go, and the user's button is back where it
        /// was with no control of the bar left over it.
        /// </summary>
        [Fact]
        public void TheTaskBoxShowsWhileATaskRunsAndLeavesTheUserButtonFreeAfter()
        {
            window.Run(main =>
            {
                ToolStripItem[] items = ControlSearch.All(main).OfType<RibbonStatusBar>().Single().Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().ToArray();
                Func<string, ToolStripItem> view = name => items.Single(i => ((BarItemLink)i.Tag).Item.Name == name);
                ToolStripItem user = view("UserMenu");
                Rectangle before = user.Bounds;
                using (var task = new Progress(2, "DesktopTests"))
                {
                    task.Step();
                    Assert.True(((ToolStripControlHost)view("btnTasks")).Control.Visible);
                    Assert.True(view("btnStop").Visible);
                }
                Assert.False(view("btnTasks").Available);
                Assert.False(view("btnStop").Available);
                Assert.Equal(before, user.Bounds);
                Assert.DoesNotContain(user.Owner.Controls.Cast<Control>(), c => c.Visible && c.Bounds.IntersectsWith(user.Bounds));
            });
        }

        [Fact]
        public void AShortcutDroppedOnTheBinTheDesktopShowsIsRemoved()
        {
            OnOwnPanel("DesktopTests.Bin", (desk, tab) =>
            {
                Drop(desk, core.Clients, new Point(32, 32));
                Assert.Equal(new[] { core.Clients.FullId }, desk.iconIni.ReadSection(tab));

                // the shortcut dragged over the desktop shows the bin, and is dropped on it
                var data = new DataObject(Shortcuts(desk).Single());
                Point over = desk.ActiveIconPanel.PointToScreen(new Point(200, 100));
                Raise(desk.ActiveIconPanel, "OnDragEnter", new DragEventArgs(data, 0, over.X, over.Y, DragDropEffects.Move, DragDropEffects.None));
                Form bin = Application.OpenForms.OfType<DeleteIconForm>().Single(f => f.Visible);
                Raise(bin, "OnDragDrop", new DragEventArgs(data, 0, bin.Left + 30, bin.Top + 30, DragDropEffects.Move, DragDropEffects.Move));

                Assert.Empty(Shortcuts(desk));
                Assert.Empty(desk.iconIni.ReadSection(tab));
            });
        }

        [Fact]
        public void EachNavigatorGroupsPanelHoldsItsOwnShortcuts()
        {
            window.Run(main =>
            {
                WorkTableControl desk = DeskOf(main.IconForm);
                string was = desk.ActiveIconPanel.AccessibleName;
                const string tab = "DesktopTests.Group";
                try
                {
                    OpenPanel(desk, tab);
                    Drop(desk, core.Clients, new Point(32, 64));
                    Assert.Contains(core.Clients.FullId, desk.iconIni.ReadSection(tab));

                    // a desktop made again shows the group's shortcut when the group's panel opens
                    using (IconForm again = NewIconForm())
                    {
                        WorkTableControl other = DeskOf(again);
                        string home = other.ActiveIconPanel.AccessibleName;
                        Assert.NotEqual(tab, home);
                        Assert.DoesNotContain(core.Clients.FullId, other.iconIni.ReadSection(home));
                        Assert.DoesNotContain(new Point(32, 64), Shortcuts(other).Select(i => i.Location));
                        OpenPanel(other, tab);
                        Assert.Equal(new Point(32, 64), Shortcuts(other).Single().Location);
                    }
                }
                finally
                {
                    desk.iconIni.Remove(tab, core.Clients.FullId);
                    OpenPanel(desk, was);
                }
            });
        }
    }
}
