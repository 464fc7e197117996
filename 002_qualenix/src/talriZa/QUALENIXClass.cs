using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using qualenix;

namespace talriZa {
	/// <summary>
	/// Предоставляет доступ к классу: его структуре, подклассам, объектам, индексам, пакетам,
	/// папке, правам и архиву изменений.
	/// </summary>
	public sealed class QUALENIXClass : QUALENIXItem {
		#region types

		/// <summary>
		/// How abstract the class is: None is a concrete class (it has fields of its own),
		/// NoFields is abstract for having no fields, AbstractAttrTrue has the Abstract attribute
		/// set; HasFields (abstract, with fields) comes from merging with the parent classes
		/// (Class.AbstractLevel). The numbers are the native codes.
		/// </summary>
		public enum AbstractLevelType {
			None = 0,
			NoFields = 1,
			HasFields = 2,
			AbstractAttrTrue = 3
		}

		/// <summary>
		/// Kinds of archive records; a mask of them selects what GetBackupInfo lists, and each
		/// listed record carries its kind as the number in its "k" attribute. Item and Object name
		/// the same kind (a record of an object), as do Document and Documents (the object's
		/// document) and File and Directory (a file of the class folder).
		/// </summary>
		[Flags]
		public enum BackupItems {
			None = 0,
			Item = 1,
			Object = Item,
			Class = 2,
			Document = 4,
			Documents = Document,
			File = 8,
			Directory = File
		}

		#endregion types

		#region pinvoke

		/// <summary>
		/// Every export takes the native class handle first. Strings go in as UTF-16 (LPWStr),
		/// flags as 0 or 1; string results come back as string buffers read by PtrToString, item
		/// results as new handles wrapped by CreateByType, lists as variants lists.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_classes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _Classes(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_parent", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetParent(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_root_folder", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _RootFolder(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_folder", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetFolder(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string folder_name);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetXML(IntPtr cls);

		/// <summary>
		/// Returns the local path of the class icon file, or an empty string when it has none.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_icon_file", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetIconFile(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_is_licensed", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _IsLicensed(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_is_override", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _IsOverride(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_has_bin", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _HasBin(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_has_modules", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _HasModules(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_abstract_level", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _GetAbstractLevel(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_indexes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetIndexes(IntPtr cls);

		/// <summary>
		/// Users that own objects of the class, as a list of user items.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_by_users_list", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _ByUsersList(IntPtr cls);

		/// <summary>
		/// Object count in the packs matching pack_mask: of every user; of every user or only the
		/// current one (is_all_users 1 or 0); of the users matching user_mask (empty: every user).
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_object_count_by_mask", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _GetObjectCountByMask(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_object_count_by_mask_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _GetObjectCountByMask(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask, int is_all_users);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_object_count_by_mask_3", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _GetObjectCountByMask(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask, [MarshalAs(UnmanagedType.LPWStr)] string user_mask);

		/// <summary>
		/// Full-text search in the packs matching pack_mask; returns the found oids separated by
		/// spaces.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_search", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _Search(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string phrase, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask, int is_all_words);

		/// <summary>
		/// Oids of the objects for which the XQuery filter is true, as a strings list.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_find_oids", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _FindOIDs(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string filter);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_create_object", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _CreateObject(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_create_object_by_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _CreateObjectByXML(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string object_xml);

		/// <summary>
		/// Saves every object of a document whose root holds OBJECT elements; is_async 1 lets the
		/// native side finish the write after returning.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_save_objects", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _SaveObjects(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string objects_xml, int is_force);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_save_objects_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _SaveObjects(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string objects_xml, int is_force, int is_async);

		/// <summary>
		/// Returns one document holding the objects whose oids the text lists (separated by
		/// spaces).
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_objects_list", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetObjectsList(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string oids);

		/// <summary>
		/// oids holds one oid or several separated by spaces.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_delete_object", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _DeleteObject(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string oids, int is_force);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_delete_object_by", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _DeleteObjectBy(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string xq_filter, int is_force);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_create_class", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _CreateClass(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string name);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_create_class_by_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _CreateClassByXML(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string class_xml);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_save", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _Save(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string class_xml);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_remove", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _Remove(IntPtr cls);

		/// <summary>
		/// Moves the class under the class or domain with the given full id.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_change_owner", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _ChangeOwner(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string owner_full_id);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_pack", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetPack(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask);

		/// <summary>
		/// Returns the XML of the class packs holding objects of the users matching user_mask.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_packs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetPacks(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string user_mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetIndex(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string name,
			[MarshalAs(UnmanagedType.LPWStr)] string xquery, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask,
			[MarshalAs(UnmanagedType.LPWStr)] string user_mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_index_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetIndex(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string name,
			[MarshalAs(UnmanagedType.LPWStr)] string xquery, [MarshalAs(UnmanagedType.LPWStr)] string pack_mask,
			int is_all_users);

		/// <summary>
		/// Access of a role or user (by id) to the class, as the AccessLevel number.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_set_access", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _SetAccess(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string role_id, int access);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_access", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _GetAccess(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string item_id);

		/// <summary>
		/// Archive exports: the dates (folders) that hold records, the records of the kinds in
		/// the mask under the folders matching a mask, one record's XML (several ids separated by
		/// spaces give one document), and one record as an object handle.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_backup_folders", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetBackupFolders(IntPtr cls);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_backup_info", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetBackupInfo(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string mask, int types);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_backup_item_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetBackupItemXML(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string dir, int type, [MarshalAs(UnmanagedType.LPWStr)] string id);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXClass_get_backup_object", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetBackupObject(IntPtr cls, [MarshalAs(UnmanagedType.LPWStr)] string dir, int type, [MarshalAs(UnmanagedType.LPWStr)] string id);

		#endregion pinvoke

		#region props

		/// <summary>
		/// Each property below gives false, 0, an empty string or null when the handle is null, so
		/// native code never sees a zero pointer.
		/// </summary>
		public QUALENIXItemList Classes {
			get { return IsNull ? null : new QUALENIXItemList(_Classes(_ptr)); }
		}

		public QUALENIXClass Parent {
			get { return IsNull ? null : CreateByType(_GetParent(_ptr)) as QUALENIXClass; }
		}

		public QUALENIXFolder RootFolder {
			get { return IsNull ? null : (QUALENIXFolder)CreateByType(_RootFolder(_ptr)); }
		}

		public string xml {
			get { return IsNull ? String.Empty : PtrToString(_GetXML(_ptr)); }
		}

		public string IconFile {
			get { return IsNull ? String.Empty : PtrToString(_GetIconFile(_ptr)); }
		}

		public bool Licensed {
			get { return IsNull ? false : (_IsLicensed(_ptr) != 0); }
		}

		public bool OverrideClass {
			get { return IsNull ? false : (_IsOverride(_ptr) != 0); }
		}

		public bool HasBin {
			get { return IsNull ? false : (_HasBin(_ptr) != 0); }
		}

		public bool HasModules {
			get { return IsNull ? false : (_HasModules(_ptr) != 0); }
		}

		public AbstractLevelType AbstractLevel {
			get { return IsNull ? AbstractLevelType.None : (AbstractLevelType)_GetAbstractLevel(_ptr); }
		}

		public QUALENIXStringsList indexes {
			get { return IsNull ? null : new QUALENIXStringsList(_GetIndexes(_ptr)); }
		}

		public QUALENIXItemList ByUsersList {
			get { return IsNull ? null : new QUALENIXItemList(_ByUsersList(_ptr)); }
		}

		#endregion props

		#region methods
		public QUALENIXClass(IntPtr cls) : base(cls) { }

		public QUALENIXFolder GetFolder(string folder_name) {
			if(IsNull) return null;
			return (QUALENIXFolder)CreateByType(_GetFolder(_ptr, folder_name));
		}

		public int GetObjectCountByMask(string pack_mask) {
			if(IsNull) return 0;
			return _GetObjectCountByMask(_ptr, pack_mask);
		}

		public int GetObjectCountByMask(string pack_mask, bool is_all_users) {
			if(IsNull) return 0;
			return _GetObjectCountByMask(_ptr, pack_mask, is_all_users ? (Int32)1 : (Int32)0);
		}

		public int GetObjectCountByMask(string pack_mask, string user_mask) {
			if(IsNull) return 0;
			return _GetObjectCountByMask(_ptr, pack_mask, user_mask ?? String.Empty);
		}

		public string Search(string phrase, string pack_mask, bool is_all_words) {
			if(IsNull) return String.Empty;
			return PtrToString(_Search(_ptr, phrase, pack_mask, is_all_words ? (Int32)1 : (Int32)0));
		}

		public QUALENIXStringsList FindOIDs(string filter) {
			if(IsNull) return null;
			return new QUALENIXStringsList(_FindOIDs(_ptr, filter));
		}

		/// <summary>
		/// Gives a new object that is not yet saved; its xml holds the defaults of the class.
		/// </summary>
		public QUALENIXObject CreateObject() {
			if(IsNull) return null;
			return CreateByType(_CreateObject(_ptr)) as QUALENIXObject;
		}

		public QUALENIXObject CreateObjectByXML(string object_xml) {
			if(IsNull) return null;
			return CreateByType(_CreateObjectByXML(_ptr, object_xml)) as QUALENIXObject;
		}

		public bool SaveObjects(string objects_xml, bool is_force) {
			if(IsNull) return false;
			return _SaveObjects(_ptr, objects_xml, is_force ? (Int32)1 : (Int32)0) != 0;
		}

		public bool SaveObjects(string objects_xml, bool is_force, bool is_async) {
			if(IsNull) return false;
			return _SaveObjects(_ptr, objects_xml, is_force ? (Int32)1 : (Int32)0, is_async ? (Int32)1 : (Int32)0) != 0;
		}

		public string GetObjectsList(string oids) {
			if(IsNull) return String.Empty;
			return PtrToString(_GetObjectsList(_ptr, oids));
		}

		public bool DeleteObject(string oids, bool is_force) {
			if(IsNull) return false;
			return _DeleteObject(_ptr, oids, is_force ? (Int32)1 : (Int32)0) != 0;
		}

		public bool DeleteObjectBy(string xq_filter, bool is_force) {
			if(IsNull) return false;
			return _DeleteObjectBy(_ptr, xq_filter, is_force ? (Int32)1 : (Int32)0) != 0;
		}

		/// <summary>
		/// The new child class comes back even when the server refused it: callers check Validate
		/// and read error.
		/// </summary>
		public QUALENIXClass CreateClass(string name) {
			if(IsNull) return null;
			return CreateByType(_CreateClass(_ptr, name)) as QUALENIXClass;
		}

		public QUALENIXClass CreateClassByXML(string class_xml) {
			if(IsNull) return null;
			return CreateByType(_CreateClassByXML(_ptr, class_xml)) as QUALENIXClass;
		}

		public bool Save(string class_xml) {
			if(IsNull) return false;
			return _Save(_ptr, class_xml) != 0;
		}

		public bool Remove() {
			if(IsNull) return false;
			return _Remove(_ptr) != 0;
		}

		public bool ChangeOwner(string owner_full_id) {
			if(IsNull) return false;
			return _ChangeOwner(_ptr, owner_full_id) != 0;
		}

		public QUALENIXPack GetPack(string pack_mask) {
			if(IsNull) return null;
			return CreateByType(_GetPack(_ptr, pack_mask)) as QUALENIXPack;
		}

		public string GetPacks(string user_mask) {
			if(IsNull) return String.Empty;
			return PtrToString(_GetPacks(_ptr, user_mask ?? String.Empty));
		}

		public QUALENIXIndex GetIndex(string name, string xquery, string pack_mask, string user_mask) {
			if(IsNull) return null;
			return CreateByType(_GetIndex(_ptr, name, xquery, pack_mask, user_mask ?? String.Empty)) as QUALENIXIndex;
		}

		public QUALENIXIndex GetIndex(string name, string xquery, string pack_mask, bool is_all_users) {
			if(IsNull) return null;
			return CreateByType(_GetIndex(_ptr, name, xquery, pack_mask, is_all_users ? (Int32)1 : (Int32)0)) as QUALENIXIndex;
		}

		public bool SetAccees(Role role, AccessLevel access) {
			if(IsNull || role == null) return false;
			return _SetAccess(_ptr, role.Id, (Int32)access) != 0;
		}

		public AccessLevel GetAccees(SecurityItem item) {
			if(IsNull || item == null) return AccessLevel.None;
			return (AccessLevel)_GetAccess(_ptr, item.Id);
		}

		public string GetBackupFolders() {
			if(IsNull) return String.Empty;
			return PtrToString(_GetBackupFolders(_ptr));
		}

		public string GetBackupInfo(string mask, BackupItems types) {
			if(IsNull) return String.Empty;
			return PtrToString(_GetBackupInfo(_ptr, mask, (Int32)types));
		}

		public string GetBackupItemXML(string dir, BackupItems type, string id) {
			if(IsNull) return String.Empty;
			return PtrToString(_GetBackupItemXML(_ptr, dir, (Int32)type, id));
		}

		public string GetBackupItemXML(string dir, BackupItems type, IEnumerable<string> ids) {
			if(IsNull) return String.Empty;
			return GetBackupItemXML(dir, type, String.Join(" ", ids));
		}

		public QUALENIXObject GetBackupObject(string dir, BackupItems type, string id) {
			if(IsNull) return null;
			return CreateByType(_GetBackupObject(_ptr, dir, (Int32)type, id)) as QUALENIXObject;
		}
		#endregion methods
	}
}
