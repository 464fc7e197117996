/*
 * Disposable type whose constructors and Dispose have empty bodies; the optional text is not kept.
 */
using System;
using System.Windows.Forms;


namespace qualenix.core
{
    internal class Wait : IDisposable
    {
        public Wait()
        { }

        public Wait(string text)
        { }
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
