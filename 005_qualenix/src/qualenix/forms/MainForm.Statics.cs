/*
 * Static members of the main form: one shared progress monitor control, a compiled log XQuery
 * field that starts as null, and the COPYDATASTRUCT layout for passing data between windows.
 */
using System;
using System.Windows.Forms;

using DevExpress.LookAndFeel;
using DevExpress.XtraBars.Ribbon;

using cyroVel.SystemForms;

namespace qualenix.forms
{
    public partial class MainForm : RibbonForm, IMainForm
    {
        private static ProgressMonitorControl ProgressMonitorControl = new ProgressMonitorControl();

        private static XQueryCompiled _log_xq = null;

        /// <summary>
        /// Для передачи сообщений
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public class COPYDATASTRUCT
        {
            /// <summary>
            /// The field order dwData, cbData, lpData mirrors the Win32 COPYDATASTRUCT, and
            /// sequential layout preserves it when marshaled.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
    }
}
