/*
 * Wraps native user and role handles from qualenixClient.dll. QUALENIXUser reads online state,
 * type, e-mail, category and the linked record, each guarded by IsNull so that a null handle
 * yields false, 0, an empty string or null. QUALENIXRole reuses those members but overrides Object
 * to read through the role export. It also adds a user count and a read-only flag, and lets code
 * in the same assembly add or remove users by passing both raw handles to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace talriZa {
	/// <summary>
	/// Предоставляет доступ к данным пользователя.
	/// </summary>
	public class QUALENIXUser : QUALENIXItem {
		#region pinvoke

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXUser_get_online", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern Int32 _GetOnLine(IntPtr item);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXUser_get_object", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetObject(IntPtr item);

		/// <summary>
		/// Возвращает тип пользователя
		/// </summary>
		/// <returns>
		/// 0 - пользователь без прав администратора,
		/// 1 - пользователь с правами администратора,
		/// 2 - пользователь с встроенным функицоналом администратора(admin)
		/// </returns>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXUser_get_type", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern UInt32 _GetUserType(IntPtr item);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXUser_get_email", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetEMail(IntPtr pack);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXUser_get_category", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetCategory(IntPtr pack);
		#endregion pinvoke

		#region props
		public bool OnLine {
			// The int is compared with > 0, so zero or any negative result reads as offline.
			get { return IsNull ? false : _GetOnLine(_ptr) > 0; }
		}
	
		/// <summary>
		/// Virtual so QUALENIXRole can read its object through the role export instead of the user one.
		/// </summary>
		public virtual QUALENIXObject Object {
			// CreateByType chooses the wrapper type from the handle; if that type is not
			// QUALENIXObject, the cast throws InvalidCastException.
			get { return IsNull ? null : (QUALENIXObject)CreateByType(_GetObject(_ptr)); }
		}

		public UInt32 UserType {
			// Values follow the _GetUserType table (0, 1 or 2); a null wrapper gives 0, the same
			// value as a user without admin rights.
			get { return IsNull? 0 : _GetUserType(_ptr); }
		}

		public string EMail {
			get { return IsNull ? String.Empty : PtrToString(_GetEMail(_ptr)); }
		}

		public string Category {
			get { return IsNull ? String.Empty : PtrToString(_GetCategory(_ptr)); }
		}

		#endregion props

		#region methods
		public QUALENIXUser(IntPtr user) : base(user) { }
		#endregion methods
	}
	/////////////
	/// <summary>
	///Предоставляет доступ к роли пользователя.
	/// </summary>
	public sealed class QUALENIXRole : QUALENIXUser {
		#region pinvoke

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXRole_get_object", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetObject(IntPtr role);


		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXRole_is_readonly", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern Int32 _IsReadOnly(IntPtr role);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXRole_user_count", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern Int32 _UserCount(IntPtr role);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXRole_add_user", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern void _AddUser(IntPtr role, IntPtr user);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXRole_remove_user", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern void _RemoveUser(IntPtr role, IntPtr user);
		#endregion pinvoke

		#region props

		/// <summary>
		/// Uses QUALENIXRole_get_object, not the user export the base property calls.
		/// </summary>
		public override QUALENIXObject Object {
			get { return IsNull ? null : (QUALENIXObject)CreateByType(_GetObject(_ptr)); }
		}

		public Int32 UserCount {
			// A null wrapper gives 0, the same value as a role with no users.
			get { return IsNull ? 0 : _UserCount(_ptr); }
		}

		/// <summary>
		/// Named System but backed by the QUALENIXRole_is_readonly export; true when that export
		/// returns nonzero.
		/// </summary>
		public bool System {
			get { return IsNull ? false : _IsReadOnly(_ptr) != 0; }
		}

		#endregion props

		#region methods
		public QUALENIXRole(IntPtr role) : base(role) { }

		/// <summary>
		/// Internal, so only this assembly can change membership; a null role or a user whose
		/// handle is zero leaves the role unchanged without a native call.
		/// </summary>
		internal void AddUser(QUALENIXUser user) {
			if(IsNull) return;
			IntPtr user_ptr = user.GetInternalPtr();
			if(user_ptr == IntPtr.Zero) return;
			_AddUser(_ptr, user_ptr);
			// KeepAlive after the export keeps user reachable until native code has finished with
			// the handle taken from it.
			GC.KeepAlive(user);
		}

		internal void RemoveUser(QUALENIXUser user) {
			// Also returns early for a null user reference, before its handle is read.
			if(user == null || IsNull) return;
			IntPtr user_ptr = user.GetInternalPtr();
			if(user_ptr == IntPtr.Zero) return;
			_RemoveUser(_ptr, user_ptr);
			GC.KeepAlive(user);
		}
		#endregion methods
	}
}
