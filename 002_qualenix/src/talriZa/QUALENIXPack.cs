/*
 * Wraps a native pack handle from qualenixClient.dll and exposes its XML, status and XQuery
 * results as managed strings converted with PtrToString. Each member checks IsNull first and
 * returns an empty string without calling native code when the handle is null.
 */
using System;
using System.Runtime.InteropServices;
using qualenix;

namespace talriZa {
	/// <summary>
	/// Предоставляет доступ к "коробке".
	/// </summary>
	public sealed class QUALENIXPack : QUALENIXItem {
		#region pinvoke
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXPack_xquery", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _XQuery(IntPtr pack, [MarshalAs(UnmanagedType.LPWStr)]string xquery);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXPack_get_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetXML(IntPtr pack);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXPack_get_status", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetStatus(IntPtr pack);
		#endregion pinvoke

		#region props
		/// <summary>
		/// Empty string on a null handle, matching the other QUALENIXItem wrappers.
		/// </summary>
		public string Status {
			get { return IsNull ? String.Empty : PtrToString(_GetStatus(_ptr)); }
		}

		public string xml {
			get { return IsNull?string.Empty :PtrToString(_GetXML(_ptr)); }
		}

		#endregion props

		#region methods
		public QUALENIXPack(IntPtr pack) : base(pack) { }

		/// <summary>
		/// The query text goes to the export as UTF-16, and the result pointer is converted to a
		/// new string on every call.
		/// </summary>
		public string XQuery(String xquery) {
			return IsNull ? String.Empty : PtrToString(_XQuery(_ptr, xquery));
		}
	#endregion methods
	}
}
