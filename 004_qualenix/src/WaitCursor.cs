using System;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Shows the wait cursor until disposed: using (new WaitCursor()) { ... }. Nested uses restore
    /// the cursor each one found.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previous;
        }
    }
}
