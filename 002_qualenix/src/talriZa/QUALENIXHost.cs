/*
 * Wraps native host and domain handles from qualenixClient.dll as managed objects. Each member
 * first checks IsNull from the base QUALENIXItem, then calls a Cdecl entry point with the held
 * _ptr. Returned pointers become text through PtrToString, typed wrappers through CreateByType
 * plus a cast, or list wrappers through QUALENIXItemList and QUALENIXStringsList. Most integer
 * results are read as booleans by a nonzero test. QUALENIXPart adds no members of its own and
 * reuses all of QUALENIXDomain.
 */
#region using
using System;
using System.Runtime.InteropServices;


#endregion

namespace talriZa
{
	#region Host

	/// <summary>
	/// Wraps a native host handle held in _ptr. Every member first checks IsNull and returns a
	/// neutral value (false, 0, an empty string or null) instead of calling into qualenixClient.dll with
	/// no handle.
	/// </summary>
	public sealed class QUALENIXHost : QUALENIXItem
	{
		#region AbilityExtensionFlags type

		/// <summary>
		/// The named values other than Undefined are powers of two, so one integer can carry
		/// several supports at once; for example 3 means BaseSupport plus LinkSupport. Undefined is
		/// -1, which has every bit set, so a HasFlag test on an Undefined value succeeds for every
		/// flag.
		/// </summary>
		[Flags]
		public enum AbilityExtensionFlags
		{
			Undefined = -1,
			None = 0,
			BaseSupport = 1,
			LinkSupport = 2,
			EventPropagationSupport = 4,
			HistorySupport = 8,
			WorkplaceSupport = 16,
			GenerateHierarchicalClassUpdates = 32,
		}

		#endregion

		/// <summary>
		/// The value comes from the text command "get_ability_extension" on the base class and is
		/// parsed as a decimal integer. No handle, empty text and unparsable text all give None.
		/// Text such as "9" gives BaseSupport plus HistorySupport. The cast does not check the
		/// number, so "64" yields a value with no named member.
		/// </summary>
		public AbilityExtensionFlags AbilityExtension
		{
			get
			{
				if (IsNull) return AbilityExtensionFlags.None;
				var extension = Command("get_ability_extension");
				if (string.IsNullOrEmpty(extension)) return AbilityExtensionFlags.None;
				int value;
				// TryParse accepts a leading sign, so the text "-1" is the only way this getter
				// produces Undefined.
				if (!int.TryParse(extension, out value)) return AbilityExtensionFlags.None;
				return (AbilityExtensionFlags)value;
			}
		}

		#region ENGINE

		/// <summary>
		/// Every import uses Cdecl and ExactSpelling, so the runtime binds to the exact export name
		/// without trying A or W suffixes. Imports that take a string use CharSet.Unicode with
		/// LPWStr, so strings travel as null-terminated UTF-16, and a null string arrives as a null
		/// pointer.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_config", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetConfig(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_status", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetStatus(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_traffic", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetTraffic(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_domain", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetDomain(IntPtr host, [MarshalAs(UnmanagedType.LPWStr)] string domain_id);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_root_folder", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _RootFolder(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_host", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetHost(IntPtr host, [MarshalAs(UnmanagedType.LPWStr)] string host_id);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_active", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _GetActive(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_set_active", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern void _SetActive(IntPtr host, Int32 active_status);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_restart", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _Restart(IntPtr host, Int32 is_force);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_generate_oid", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GenerateOID(IntPtr host);
		/// <summary>
		/// The managed name says OID list, but the bound export is QUALENIXHost_generate_id_list,
		/// and the count is passed through unchanged.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_generate_id_list", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GenerateOIDList(IntPtr host, Int32 count);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_hosts", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Hosts(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_domain", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Domain(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_connected", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _GetConnected(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_authorisation", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _GetAuthorisation(IntPtr host);
		/// <summary>
		/// Both traffic counters are unsigned 64-bit values and are returned to callers as UInt64
		/// without any conversion.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_traffic_in", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern ulong _GetTrafficIn(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_traffic_out", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern ulong _GetTrafficOut(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_system", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetSystem(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_is_local", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _GetIsLocal(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_is_support", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _GetIsSupport(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_host_object", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetHostObject(IntPtr host);
		/// <summary>
		/// The flag is sent as an integer, and the IsSupport setter maps true to 1 and false to 0
		/// before calling it.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_set_is_support", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern void _SetSupport(IntPtr host, Int32 val);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_publics", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetPublics(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_starts", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetStarts(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_check_license", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _CheckLicense(IntPtr host, [MarshalAs(UnmanagedType.LPWStr)] string class_id);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_host_address", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetAddress(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_support_id", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetSupportID(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_web_port", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _GetWebPort(IntPtr host);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_ssid", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetSSID(IntPtr host);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXHost_get_parts", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Parts(IntPtr host);

		#endregion ENGINE

		/// <summary>
		/// Each read builds a new QUALENIXItemList around the returned pointer, and the pointer is
		/// not tested for zero first.
		/// </summary>
		public QUALENIXItemList Parts
		{
			get
			{
				if (IsNull) return null;
				return new QUALENIXItemList(_Parts(_ptr));
			}
		}
		/// <summary>
		/// The pointer goes straight into a QUALENIXObject constructor instead of through
		/// CreateByType. No type dispatch or cast happens, so this getter cannot throw
		/// InvalidCastException.
		/// </summary>
		internal QUALENIXObject Object
		{
			get
			{
				if (IsNull)
					return null;
				return new QUALENIXObject(_GetHostObject(_ptr));
			}
		}

		internal bool IsSupport
		{
			get
			{
				if (IsNull)
					return false;
				try
				{
					// Only an exact 1 counts as true here, whereas the other boolean getters
					// accept any nonzero value. A native result of 2 therefore reads as false.
					return _GetIsSupport(_ptr) == 1;
				}
				catch
				{
					// When the native entry point cannot be called (for example the export is
					// absent from qualenixClient.dll), the flag falls back to comparing the host name
					// with "SUPPORT".
					return Name == "SUPPORT";
				}
			}
			// Unlike the getter, the setter has no try/catch, so any exception from the native
			// call reaches the caller.
			set
			{
				if (IsNull)
					return;
				var val = value ? 1 : 0;
				_SetSupport(_ptr, val);
			}
		}

		public string Config
		{
			get
			{
				if (IsNull)
					return string.Empty;
				else
				{
					// Returned native pointers are turned into strings by QUALENIXItem.PtrToString. Any
					// release of the native buffer is left to that helper or to the engine.
					return QUALENIXItem.PtrToString(_GetConfig(_ptr));
				}
			}
		}

		public string Status
		{
			get
			{
				if (IsNull)
					return string.Empty;
				return QUALENIXItem.PtrToString(_GetStatus(_ptr));
			}
		}

		public string Traffic
		{
			get
			{
				if (IsNull)
					return string.Empty;
				return QUALENIXItem.PtrToString(_GetTraffic(_ptr));
			}
		}

		public QUALENIXFolder RootFolder
		{
			get
			{
				if (IsNull)
					return null;
				// The cast assumes CreateByType builds an QUALENIXFolder for the root folder pointer.
				// Any other result throws InvalidCastException.
				return (QUALENIXFolder)CreateByType(_RootFolder(_ptr));
			}
		}

		/// <summary>
		/// The getter treats any nonzero result as active. The setter always sends exactly 1 or 0,
		/// and it does nothing when no handle is held.
		/// </summary>
		public bool Active
		{
			get
			{
				if (IsNull)
					return false;
				return _GetActive(_ptr) != 0;
			}
			set
			{
				if (IsNull)
					return;
				var val = value ? 1 : 0;
				_SetActive(_ptr, val);
			}
		}

		/// <summary>
		/// Unlike System, this getter does not test the returned pointer for zero. CreateByType
		/// receives it as is, and the result is cast to QUALENIXDomain.
		/// </summary>
		public QUALENIXDomain Domain
		{
			get
			{
				if (IsNull)
					return null;
				else
				{
					return (QUALENIXDomain)CreateByType(_Domain(_ptr));
				}
			}
		}

		/// <summary>
		/// Each read wraps the pointer from QUALENIXHost_hosts in a new list, so two reads return
		/// two separate wrapper objects.
		/// </summary>
		public QUALENIXItemList Hosts
		{
			get
			{
				if (IsNull)
					return null;
				else
				{
					return new QUALENIXItemList(_Hosts(_ptr));
				}
			}
		}

		/// <summary>
		/// Connected and Authorisation both reduce the native integer to a bool, so any nonzero
		/// value is true and zero is false.
		/// </summary>
		public bool Connected
		{
			get
			{
				if (IsNull)
					return false;
				return _GetConnected(_ptr) != 0;
			}
		}

		public bool Authorisation
		{
			get
			{
				if (IsNull)
					return false;
				return _GetAuthorisation(_ptr) != 0;
			}
		}

		/// <summary>
		/// A result of 0 can mean either that no handle is held or that the counter really is zero,
		/// so callers cannot tell the two cases apart from the value alone.
		/// </summary>
		public UInt64 TrafficIn
		{
			get
			{
				if (IsNull)
					return 0;
				return _GetTrafficIn(_ptr);
			}
		}

		public UInt64 TrafficOut
		{
			get
			{
				if (IsNull)
					return 0;
				return _GetTrafficOut(_ptr);
			}
		}

		public QUALENIXDomain System
		{
			get
			{
				if (IsNull)
					return null;
				var ptr = _GetSystem(_ptr);
				// The zero test comes before CreateByType, so a host that reports no system domain
				// yields null here rather than a wrapper or a failed cast.
				if (ptr == IntPtr.Zero) return null;
				return (QUALENIXDomain)CreateByType(ptr);
			}
		}

		public Boolean isLocal
		{
			get
			{
				if (IsNull)
					return false;
				return _GetIsLocal(_ptr) != 0;
			}
		}

		/// <summary>
		/// Publics and Starts each wrap the returned pointer in a new QUALENIXStringsList on every
		/// read, with no zero check on that pointer.
		/// </summary>
		public QUALENIXStringsList Publics
		{
			get
			{
				if (IsNull)
					return null;
				else
				{
					return new QUALENIXStringsList(_GetPublics(_ptr));
				}
			}
		}

		public QUALENIXStringsList Starts
		{
			get
			{
				if (IsNull)
					return null;
				else
				{
					return new QUALENIXStringsList(_GetStarts(_ptr));
				}
			}
		}

		/// <summary>
		/// Address, SupportID and SSID all turn the native pointer into text with PtrToString, and
		/// each returns an empty string when no handle is held.
		/// </summary>
		public string Address
		{
			get
			{
				if (IsNull)
					return string.Empty;
				else
				{
					return QUALENIXItem.PtrToString(_GetAddress(_ptr));
				}
			}
		}

		public string SupportID
		{
			get
			{
				if (IsNull)
					return string.Empty;
				else
				{
					return QUALENIXItem.PtrToString(_GetSupportID(_ptr));
				}
			}
		}

		/// <summary>
		/// The port comes back as a plain Int32 without any range check. As with the traffic
		/// counters, 0 is returned both for a missing handle and for a native 0.
		/// </summary>
		public Int32 WebPort
		{
			get
			{
				if (IsNull)
					return 0;
				return _GetWebPort(_ptr);
			}
		}

		public string SSID
		{
			get
			{
				if (IsNull)
					return string.Empty;
				else
				{
					return QUALENIXItem.PtrToString(_GetSSID(_ptr));
				}
			}
		}

		#region CONSTRUCT

		/// <summary>
		/// The handle goes unchanged to QUALENIXItem, which stores it in _ptr, the field that every
		/// member here reads.
		/// </summary>
		public QUALENIXHost(IntPtr host)
			: base(host)
		{

		}
		#endregion CONSTRUCT

		#region COMMANDS

		/// <summary>
		/// The domain_id string is marshalled as UTF-16, and the pointer the engine returns is
		/// converted by CreateByType and then cast to QUALENIXDomain.
		/// </summary>
		public QUALENIXDomain GetDomain(string domain_id)
		{
			if (IsNull)
				return null;
			return (QUALENIXDomain)CreateByType(_GetDomain(_ptr, domain_id));
		}

		public QUALENIXHost GetHost(string host_id)
		{
			if (IsNull)
				return null;
			// The cast throws InvalidCastException if CreateByType returns something other than an
			// QUALENIXHost for the returned pointer.
			return (QUALENIXHost)CreateByType(_GetHost(_ptr, host_id));
		}

		/// <summary>
		/// The flag is sent as 1 or 0, and any nonzero native result is reported as success. With
		/// no handle the method returns false without calling the engine.
		/// </summary>
		public bool Restart(bool is_force)
		{
			if (IsNull)
				return false;
			var force = is_force ? 1 : 0;
			return _Restart(_ptr, force) != 0;
		}

		/// <summary>
		/// This overload asks the engine for a single identifier as text. The overload that takes a
		/// count returns a string list instead.
		/// </summary>
		public string GenerateID()
		{
			if (IsNull)
				return string.Empty;
			return QUALENIXItem.PtrToString(_GenerateOID(_ptr));
		}

		/// <summary>
		/// Unlike the other members, this overload returns a list wrapper around IntPtr.Zero
		/// instead of null when no handle is held, so callers always get an object. The count,
		/// including zero or a negative value, reaches the engine unchanged.
		/// </summary>
		public QUALENIXStringsList GenerateID(Int32 count)
		{
			if (IsNull)
				return new QUALENIXStringsList(IntPtr.Zero);
			return new QUALENIXStringsList(_GenerateOIDList(_ptr, count));
		}

		/// <summary>
		/// The argument is sent as the class_id parameter of QUALENIXHost_check_license, and any
		/// nonzero native result counts as licensed.
		/// </summary>
		internal bool CheckLicense(string p)
		{
			if (IsNull)
				return false;
			return _CheckLicense(_ptr, p) != 0;
		}

		#endregion COMMANDS
	}

	#endregion Host

	#region Part

	/// <summary>
	/// Adds nothing to QUALENIXDomain beyond its constructor, so it exists only as a distinct type for
	/// parts.
	/// </summary>
	public class QUALENIXPart : QUALENIXDomain
	{
		/// <summary>
		/// The handle passes straight to the QUALENIXDomain constructor, so every domain property
		/// and command works on a part exactly as it does on a domain.
		/// </summary>
		public QUALENIXPart(IntPtr part)
			: base(part)
		{
		}

	}

	#endregion Part

	#region Domain

	/// <summary>
	/// Wraps a native domain handle and follows the same null-handle rule as QUALENIXHost, returning
	/// false, an empty string or null when no handle is held.
	/// </summary>
	public class QUALENIXDomain : QUALENIXItem
	{
		#region ENGINE

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_service", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetServices(IntPtr domain);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_status", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetStatus(IntPtr domain);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_class", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetClass(IntPtr domain, [MarshalAs(UnmanagedType.LPWStr)] string class_id);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_root_class", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _RootClass(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_remove", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int32 _Remove(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_domain", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetDomain(IntPtr domain, [MarshalAs(UnmanagedType.LPWStr)] string domain_id);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_domains", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Domains(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_classes", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Classes(IntPtr domain);
		/// <summary>
		/// The managed method sends both name and type as UTF-16 strings to the create_domain2
		/// export, which returns the pointer of the new domain.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_create_domain2", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Create_Domain(IntPtr domain, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string type);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_services", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Services(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_has_services", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _HasServices(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_domain_parent", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetParent(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_domain_view_state", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _GetClassesViewState(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_domain_state", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _GetState(IntPtr domain);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXDomain_get_parent_host", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetParentHost(IntPtr domain);

		#endregion ENGINE

		/// <summary>
		/// The parent pointer goes through CreateByType and a cast to QUALENIXDomain, so any result
		/// that is not a domain throws InvalidCastException.
		/// </summary>
		public QUALENIXDomain Parent
		{
			get
			{
				if (IsNull)
					return null;
				return (QUALENIXDomain)CreateByType(_GetParent(_ptr));
			}
		}

		/// <summary>
		/// Any nonzero native result means the domain has services. Services and Service are then
		/// the ways to read them, as a list or as text.
		/// </summary>
		public bool HasServices
		{
			get
			{
				if (IsNull)
					return false;
				return _HasServices(_ptr) != 0;
			}
		}

		public QUALENIXItemList Services
		{
			get
			{
				if (IsNull)
					return null;
				return new QUALENIXItemList(_Services(_ptr));
			}
		}

        public string Service
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                // This calls QUALENIXDomain_get_service, which returns text, whereas Services calls
                // QUALENIXDomain_services, which returns an item list.
                var ptr = _GetServices(_ptr);
                return PtrToString(ptr);
            }
        }

		/// <summary>
		/// The root class pointer is cast to QUALENIXClass after CreateByType, and it is not tested
		/// for zero first.
		/// </summary>
		public QUALENIXClass RootClass
		{
			get
			{
				if (IsNull)
					return null;
				return (QUALENIXClass)CreateByType(_RootClass(_ptr));
			}
		}

		public string Status
		{
			get
			{
				if (IsNull)
					return string.Empty;
				return PtrToString(_GetStatus(_ptr));
			}
		}

		public QUALENIXItemList Domains
		{
			get
			{
				if (IsNull)
					return null;
				return new QUALENIXItemList(_Domains(_ptr));
			}
		}

		public QUALENIXItemList Classes
		{
			get
			{
				if (IsNull)
					return null;
				return new QUALENIXItemList(_Classes(_ptr));
			}
		}

        /// <summary>
        /// The native integer is cast to DomainState without any check, so an unknown code becomes
        /// an unnamed enum value. With no handle the result is DomainState.None.
        /// </summary>
        internal DomainState State
        {
            get
            {
                if (IsNull)
                    return DomainState.None;
                return (DomainState)_GetState(_ptr);
            }
        }

		/// <summary>
		/// The parent host comes back as text through PtrToString and not as a QUALENIXHost
		/// wrapper. It is an empty string when no handle is held.
		/// </summary>
		internal string ParentHost
		{
			get
			{
				if (IsNull)
					return string.Empty;
				return QUALENIXItem.PtrToString(_GetParentHost(_ptr));
			}
		}

		public QUALENIXDomain(IntPtr domain) : base(domain) { }

		/// <summary>
		/// The class_id string goes to the engine as UTF-16, and the result is cast to
		/// QUALENIXClass, which throws if CreateByType builds any other type.
		/// </summary>
		public QUALENIXClass GetClass(string class_id)
		{
			if (IsNull)
				return null;
			return (QUALENIXClass)CreateByType(_GetClass(_ptr, class_id));
		}

		/// <summary>
		/// Any nonzero native result counts as a successful removal. Nothing in this method changes
		/// _ptr, so the wrapper keeps the same handle afterwards.
		/// </summary>
		public bool Remove()
		{
			if (IsNull)
				return false;
			return _Remove(_ptr) != 0;
		}

		/// <summary>
		/// This mirrors QUALENIXHost.GetDomain but calls the domain-level export, so the lookup
		/// starts from this domain instead of from a host.
		/// </summary>
		public QUALENIXDomain GetDomain(string domain_id)
		{
			if (IsNull)
				return null;
			return (QUALENIXDomain)CreateByType(_GetDomain(_ptr, domain_id));
		}

		/// <summary>
		/// The type argument is passed as string.Empty rather than null, so the engine receives an
		/// empty UTF-16 string and not a null pointer.
		/// </summary>
		internal QUALENIXDomain CreateDomain(string name)
		{
			if (IsNull)
				return null;
			return CreateDomain(name, string.Empty);
		}

		/// <summary>
		/// The IsNull check is repeated here because this overload can also be called directly,
		/// without going through the one-argument overload.
		/// </summary>
		internal QUALENIXDomain CreateDomain(string name, string type)
		{
			if (IsNull)
				return null;
			// The cast throws InvalidCastException if the created pointer does not map to an
			// QUALENIXDomain.
			return (QUALENIXDomain)CreateByType(_Create_Domain(_ptr, name, type));
		}
	}
	#endregion Domain
}
