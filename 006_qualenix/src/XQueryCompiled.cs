using System;
using System.Runtime.InteropServices;

namespace qualenix
{
    /// <summary>Represents a compliled XQuery object</summary>
    public sealed class XQueryCompiled: IDisposable
    {
        /// <summary>XQuery types</summary>
        [Flags()]
        public enum XQType
        {
            /// <summary>XQuery 1.0</summary>
            XQUERY = 0,
            /// <summary>XPath 2.0</summary>
            XPATH2 = 1,
            /// <summary>Full-Text extensions</summary>
            FULLTEXT = 2,
            /// <summary>Update extensions</summary>
            UPDATE = 4,
            /// <summary>Module extensions</summary>
            EXTENSIONS = 8,
            /// <summary>XSLT 2.0</summary>
            XSLT2 = 16,
            /// <summary>XQuery 3.0 version</summary>
            VERSION3 = 32,

            /// <summary>XQuery 1.0 and Full-Text extensions</summary>
            XQUERY_FULLTEXT = 2,
            /// <summary>XQuery 1.0 and Update extensions</summary>
            XQUERY_UPDATE = 4,
            /// <summary>XQuery 1.0, Full-Text and Update extensions</summary>
            XQUERY_FULLTEXT_UPDATE = 6,
            /// <summary>XPath 2.0 and Full-Text extensions</summary>
            XPATH2_FULLTEXT = 3,
            /// <summary>XSLT 2.0 and Full-Text extensions</summary>
            XSLT2_FULLTEXT = 18,

            /// <summary>XQuery 3.0</summary>
            XQUERY3 = 32,
            /// <summary>XQuery 3.0 and Full-Text extensions</summary>
            XQUERY3_FULLTEXT = 34,
            /// <summary>XQuery 3.0 and Update extensions</summary>
            XQUERY3_UPDATE = 36,
            /// <summary>XQuery 3.0, Full-Text and Update extensions</summary>
            XQUERY3_FULLTEXT_UPDATE = 38,
            /// <summary>XPath 3.0</summary>
            XPATH3 = 33,
            /// <summary>XPath 3.0 and Full-Text extensions</summary>
            XPATH3_FULLTEXT = 35,
            /// <summary>XSLT 3.0</summary>
            XSLT3 = 48,
            /// <summary>XSLT 3.0 and Full-Text extensions</summary>
            XSLT3_FULLTEXT = 50
        }

        //############################################################################    
        //DLL EXTERN FUNCTIONS
        [DllImport("fastxmlparser.dll", EntryPoint = "XQuery_create", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _Create([MarshalAs(UnmanagedType.LPWStr)] string xquery, int flags);
        /// <summary>
        /// Frees the handle returned by _Create; Dispose zeroes the field afterwards so it is
        /// called at most once per handle.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XQuery_release", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern void _Release(IntPtr xq);
        /// <summary>
        /// The returned UTF-16 string stays owned by the native side; it is copied with
        /// PtrToStringUni and never freed here.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XQuery_error", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetError(IntPtr xq);
        /// <summary>
        /// Nonzero means true, as with _IsUseXQUpdate.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XQuery_is_validate", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern Int32 _IsValidate(IntPtr xq);
        [DllImport("fastxmlparser.dll", EntryPoint = "XQuery_is_use_xquery_update", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern Int32 _IsUseXQUpdate(IntPtr xq);
        //############################################################################

        /// <summary>Gets value indicates whether the class is not initialized</summary>
        public bool IsNull { get { return _xq == IntPtr.Zero; } }
        /// <summary>Gets value indicates whether this query is XQuery Update</summary>
        public bool IsUseXQUpdate { get { return !IsNull && _IsUseXQUpdate(_xq) != 0; } }

        /// <summary>
        /// The same amount is added in the constructor and removed in Dispose, and both happen only
        /// for a non-zero handle, so the pressure stays balanced.
        /// </summary>
        private const long MEMORY_PRESSURE = 1000;

        private readonly string _text;
        /// <summary>Gets the source text</summary>
        public string Text { get { return _text; } }

        /// <summary>
        /// Zero means creation failed or the object has been disposed.
        /// </summary>
        private IntPtr _xq;
        internal IntPtr XQueryPtr { get { return _xq; } }

        /// <summary>Gets the error string or String.Empty if the operation was success</summary>
        public string Error
        {
            get
            {
                // A valid query reports an empty error without asking the native side.
                if (IsNull || IsValidate()) return string.Empty;

                IntPtr err = _GetError(_xq);
                if (err == IntPtr.Zero) return string.Empty;

                return Marshal.PtrToStringUni(err);
            }
        }

        /// <summary>
        /// Reached only through Create, which rejects null or empty text and rewrites it first, so
        /// Text holds the rewritten query rather than the caller's input.
        /// </summary>
        private XQueryCompiled(string xquery, XQType type)
        {
            _text = xquery;
            // The handle can be zero on failure, which is why every member checks IsNull.
            _xq = _Create(xquery, (int)type);
            
            if (!IsNull)
            {
                GC.AddMemoryPressure(MEMORY_PRESSURE);
            }
        }

        ~XQueryCompiled()
        {
            Dispose(false);
        }

        /// <summary>Dispose the object</summary>
        public void Dispose()
        {
            Dispose(true);
        }
        private void Dispose(bool is_desposing)
        {
            // Makes a second Dispose, or disposal after a failed creation, a no-op.
            if (IsNull)
                return;

            // Any exception from the native release is swallowed so the handle is still cleared
            // and the pressure still removed.
            try
            {
                _Release(_xq);
            }
            catch
            {
            }

            _xq = IntPtr.Zero;

            GC.RemoveMemoryPressure(MEMORY_PRESSURE);
            // Only the explicit path suppresses the finalizer; afterwards a finalizer run would
            // return early anyway.
            if (is_desposing)
                GC.SuppressFinalize(this);
        }

        /// <summary>Determines whether the query is validated</summary>
        /// <returns>True if validate otherwise False</returns>
        public bool IsValidate()
        {
            return !IsNull && _IsValidate(_xq) != 0;
        }

        /// <summary>Create an XQuery class</summary>
        /// <param name="xquery">The XQuery string</param>
        /// <returns>XQueryCompiled or null if the argument is null</returns>
        public static XQueryCompiled CreateForXquery(string xquery)
        {
            // Flags 2 | 4 | 8 | 32 = 46: XQuery 3.0 with full-text, update and module extensions.
            return Create(xquery, XQType.FULLTEXT | XQType.UPDATE | XQType.EXTENSIONS | XQType.VERSION3);
        }
        /// <summary>Create an XQuery class</summary>
        /// <param name="xquery">The XQuery string</param>
        /// <param name="isStaticObject">The XQuery static object data</param>
        /// <returns>XQueryCompiled or null if the argument is null</returns>
        public static XQueryCompiled CreateForXquery(string xquery, bool isStaticObject)
        {
            return Create(xquery, XQType.FULLTEXT | XQType.UPDATE | XQType.EXTENSIONS | XQType.VERSION3, isStaticObject);
        }
        /// <summary>Create an XQuery class</summary>
        /// <param name="xquery">The XQuery string</param>
        /// <returns>XQueryCompiled or null if the argument is null</returns>
        public static XQueryCompiled CreateForSelect(string xquery)
        {
            // VERSION3 alone is 32, the same value as XQUERY3, with no extensions.
            return Create(xquery, XQType.VERSION3);
        }

        /// <summary>Create an XQuery class</summary>
        /// <param name="xquery">The XQuery string</param>
        /// <param name="type">The XQuery type</param>
        /// <returns>XQueryCompiled or null if the argument is null</returns>
        public static XQueryCompiled Create(string xquery, XQType type)
        {
            // Empty text yields null rather than an object carrying an error, so callers must
            // check for null.
            if (string.IsNullOrEmpty(xquery)) return null;

            xquery = Utils.CorrectStaticDetails(xquery);
            return new XQueryCompiled(xquery, type);
        }
        /// <summary>Create an XQuery class</summary>
        /// <param name="xquery">The XQuery string</param>
        /// <param name="type">The XQuery type</param>
        /// <param name="isStaticObject">The XQuery static object data</param>
        /// <returns>XQueryCompiled or null if the argument is null</returns>
        public static XQueryCompiled Create(string xquery, XQType type, bool isStaticObject)
        {
            if (string.IsNullOrEmpty(xquery)) return null;
            // The non-static path rewrites with CorrectStaticDetails and the static path with
            // CorrectStaticXQuery; the two rewrites are never combined.
            if (!isStaticObject) return Create(xquery, type);

            xquery = Utils.CorrectStaticXQuery(xquery);
            return new XQueryCompiled(xquery, type);
        }
    }
}
