using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using qualenix.forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App
{
    /// <summary>
    /// The start as Program.Main takes it, on the shared session (the client library keeps one
    /// session per process): the signed-in connection, the main window on its own UI thread with
    /// a message loop, and its Load (PrepareForm: the active host, the desktop).
    /// </summary>
    [Collection("Core")]
    public class StartTests
    {
        private readonly CoreFixture core;

        public StartTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void TheStartOpensTheMainWindowOnTheServersHostWithItsDesktop()
        {
            FieldInfo mainContext = typeof(Utils).GetField("_cnt", BindingFlags.NonPublic | BindingFlags.Static);
            object priorContext = mainContext.GetValue(null);
            Connection priorConnection = Common.Connection;
            Common.Connection = core.Connection;
            MainForm form = null;
            Exception failure = null;
            var ui = new Thread(() =>
            {
                try
                {
                    // Program.Main's thread: the WinForms context is current when the window is made.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    form = new MainForm(null, new string[0]);
                    if (!form.IsDisposed)
                    {
                        form.Show();
                        Application.Run();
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
            try
            {
                // PrepareForm runs after Load, posted to the loop: it shows the desktop, then
                // takes the active host.
                PropertyInfo currentHost = typeof(MainForm).GetProperty("CurrentHost", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<bool> ready = () => form != null && form.IconForm != null && form.IconForm.Visible && currentHost.GetValue(form) != null;
                for (int i = 0; i < 1200 && ui.IsAlive && !ready(); i++) Thread.Sleep(50);
                Assert.Null(failure);
                Assert.False(form.IsDisposed);
                Assert.True(ready());
                Assert.Same(form, Common.MainForm);
                Assert.Same(core.Host, currentHost.GetValue(form));
                Assert.Same(core.Host, core.Connection.CurrentHost);
                Assert.Same(form, form.IconForm.MdiParent);
            }
            finally
            {
                // Disposed, not closed: the close path disposes the connection the other tests share.
                if (form != null && ui.IsAlive)
                {
                    form.BeginInvoke(new Action(() =>
                    {
                        form.Dispose();
                        Application.ExitThread();
                    }));
                }
                ui.Join(30000);
                Common.MainForm = null;
                Common.Connection = priorConnection;
                mainContext.SetValue(null, priorContext);
            }
        }
    }
}
