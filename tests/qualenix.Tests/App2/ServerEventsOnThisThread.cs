using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace qualenix.Tests.App2
{
    /// <summary>While it lives, the server's events reach the program through this thread's message loop, its main
    /// context as in the program, not a worker's at any moment between a test's steps; disposed, the prior contexts
    /// are back.</summary>
    sealed class ServerEventsOnThisThread : IDisposable
    {
        private static readonly FieldInfo mainContext = typeof(Utils).GetField("_cnt", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object priorMain = mainContext.GetValue(null);
        private readonly SynchronizationContext previous = SynchronizationContext.Current;

        public ServerEventsOnThisThread()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Utils.MainSynchronizationContext = SynchronizationContext.Current;
        }

        public void Dispose()
        {
            mainContext.SetValue(null, priorMain);
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }
}
