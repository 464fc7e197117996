/*
 * Brackets a batch of changes on an IUpdatable: construction calls BeginUpdate, and disposal calls
 * EndUpdate with UseRecalc, so a using block ends the update even on exceptions.
 */
using System;

namespace qualenix
{
    public class UpdateObject : IDisposable
    {
        private bool isDisposed;

        private IUpdatable Object { get; set; }
        public bool UseRecalc { get; set; }

        public UpdateObject(IUpdatable obj)
        {
            this.Object = obj;
            if (obj != null)
                obj.BeginUpdate();
        }

        ~UpdateObject()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool isDirectCall)
        {
            // Guards against a second EndUpdate when Dispose is called repeatedly or the finalizer
            // also runs.
            if (isDisposed)
                return;
            isDisposed = true;
            if (Object != null)
                Object.EndUpdate(UseRecalc);
            if (isDirectCall)
                GC.SuppressFinalize(this);
        }

        #endregion
    }
}
