using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTab;
using DevExpress.XtraTab.ViewInfo;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The messages panel (MessageMonitor): its pages of messages and errors.</summary>
    [Collection("Core")]
    public class MessageMonitorTests
    {
        private static T Field<T>(MessageMonitor monitor, string name)
        {
            return (T)typeof(MessageMonitor).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(monitor);
        }

        /// <summary>The 'Сообщения' page closed with its × while its 'Info' sub-tab is shown and has the keyboard (as
        /// after a click on it) is hidden with no error, and shows again as the status bar's counter opens it.</summary>
        [Fact]
        public void MessagesPageClosedOnItsSecondSubTabHidesAndShowsAgain()
        {
            using (var form = new Form())
            {
                var monitor = new MessageMonitor();
                form.Controls.Add(monitor);
                form.Show();
                var messages = Field<XtraTabControl>(monitor, "tcMessages");
                Messages.OutingMessage("hint", "Подсказка");
                Messages.OutingMessage("C:000000000000101", "Info");
                for (int i = 0; i < 100 && messages.TabPages.Count < 2; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                messages.SelectedTabPage = messages.TabPages[1];
                messages.Focus();
                var page = Field<XtraTabPage>(monitor, "pageMessages");
                typeof(MessageMonitor).GetMethod("xtraTabControl1_CloseButtonClick_1", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(monitor, new object[] { page.TabControl, new ClosePageButtonEventArgs(page, page) });
                Assert.DoesNotContain(page, ((TabControl)page.TabControl).TabPages.Cast<TabPage>());

                page.PageVisible = true;
                Assert.Same(page, page.TabControl.SelectedTabPage);
            }
        }
    }
}
