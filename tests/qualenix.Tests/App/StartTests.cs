using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using qualenix.forms;
using NavBarGroup = DevExpress.XtraNavBar.NavBarGroup;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App
{
    /// <summary>
    /// The main window's tests run alone, after the others: it sets the program-wide state (main
    /// form, current connection, skins) that the other tests' forms and editors read.
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<CoreFixture>
    {
    }

    /// <summary>
    /// The start as Program.Main takes it: the main window over the signed-in connection and its Load
    /// (PrepareForm: the active host, the desktop).
    /// </summary>
    [Collection("App")]
    public class StartTests
    {
        private readonly CoreFixture core;

        public StartTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// Main's path on the shared session (the client library holds one session per process, so
        /// a second one would leave the other tests' items behind): the signed-in connection, the
        /// main window and its Load. The window is disposed, not closed: closing logs out.
        /// </summary>
        private void WithMainForm(Action<MainForm> test)
        {
            Common.Connection = core.Connection;
            MainForm form = null;
            try
            {
                form = new MainForm(null, new string[0]);
                Assert.False(form.IsDisposed);
                form.Show();
                for (int i = 0; i < 200 && (form.IconForm == null || !form.IconForm.Visible); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                test(form);
            }
            finally
            {
                if (form != null) form.Dispose();
                Common.MainForm = null;
            }
        }

        [Fact]
        public void TheStartSignsInAndOpensTheMainWindowOnTheLocalHostWithItsDesktop()
        {
            WithMainForm(form =>
            {
                Assert.Same(form, Common.MainForm);
                Assert.Equal("localhost", Common.Connection.CurrentHost.Id);
                Assert.NotNull(form.IconForm);
                Assert.True(form.IconForm.Visible);
                Assert.Same(form, form.IconForm.MdiParent);
            });
        }

        [Fact]
        public void ADesktopShortcutIsKeptAndComesBackWhereItWasPut()
        {
            WithMainForm(form =>
            {
                Item clients = Common.Connection.FindItem(core.Clients.FullId);
                var desk = form.IconForm.Controls.OfType<WorkTableControl>().Single();
                string tab = desk.ActiveIconPanel.AccessibleName;
                form.CreateIcon(clients, desk.ActiveIconPanel.PointToScreen(new Point(100, 60)));
                try
                {
                    Assert.Contains(clients.FullId, desk.iconIni.ReadSection(tab));

                    // Another desktop reads the same file: on the same navigator group's panel the
                    // shortcut is back at its place.
                    using (var other = new WorkTableControl())
                    {
                        other.SetActiveControl(null, new NavBarGroup(tab));
                        other.CreateIcons();
                        IconControl icon = other.ActiveIconPanel.Controls.OfType<IconControl>().Single();
                        Assert.Equal(new Point(100, 60), icon.Location);
                    }

                    // Removing the selection takes the shortcut off the desktop and out of the file.
                    Assert.Equal(1, desk.Selected);
                    desk.RemoveSelected();
                    Assert.DoesNotContain(clients.FullId, desk.iconIni.ReadSection(tab));
                    Assert.Empty(desk.ActiveIconPanel.Controls.OfType<IconControl>().Where(i => !i.IsDisposed));
                }
                finally
                {
                    desk.iconIni.Remove(tab, clients.FullId);
                }
            });
        }
    }
}
