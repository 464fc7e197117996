/*
 * Wraps native records and indexes from qualenixClient.dll as managed objects. Each class forwards
 * calls to Cdecl exports, passing the handle held in _ptr and turning returned pointers into
 * strings or new wrappers. Every member first checks IsNull and, on a null handle, returns a
 * neutral value (false, empty string, null or 0) without calling native code. Flags cross the
 * boundary as 1 or 0, and native int results count as true when nonzero. QUALENIXIndex.getXMLDoc
 * is the one place with threading: it hands a document back at once and can fill it on a
 * background worker that posts each append to the main synchronization context.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using qualenix;

namespace talriZa {
	/// <summary>
	/// Предоставляет доступ к данным записи.
	/// </summary>
	public sealed class QUALENIXObject : QUALENIXItem {
		#region pinvoke

		/// <summary>
		/// Both _Save overloads send the XML as a UTF-16 pointer; C# picks between the two exports
		/// by argument count, and Save(string, bool) reaches the _2 one.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_save", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _Save(IntPtr obj, [MarshalAs(UnmanagedType.LPWStr)] string object_xml);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_save_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _Save(IntPtr obj, [MarshalAs(UnmanagedType.LPWStr)] string object_xml, int isVersionControl);

		/// <summary>
		/// Returns a native string pointer that the property turns into a managed string through
		/// PtrToString; every IntPtr-returning string export below follows the same pattern.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_get_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetXML(IntPtr obj);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_remove_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _Remove(IntPtr obj, int is_force);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_get_status", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetStatus(IntPtr obj);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_root_folder", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _RootFolder(IntPtr obj);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_get_updates", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetUpdates(IntPtr obj);

		/// <summary>
		/// Returns a handle to the record in the target class; the caller wraps it in a new
		/// QUALENIXObject, so a zero handle gives a null-state object rather than null.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_move_to", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _MoveTo(IntPtr obj, IntPtr to_class);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_copy_to", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _CopyTo(IntPtr obj, IntPtr to_class);


		/// <summary>
		/// The three access exports take a user name as a UTF-16 string and return an int that the
		/// wrappers read as success when nonzero.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_check_user_access", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _CheckUserAccess(IntPtr obj, [MarshalAs(UnmanagedType.LPWStr)] string user_name);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_add_user_access", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _AddUserAccess(IntPtr obj, [MarshalAs(UnmanagedType.LPWStr)] string user_name);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_remove_user_access", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern int _RemoveUserAccess(IntPtr obj, [MarshalAs(UnmanagedType.LPWStr)] string user_name);


		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_is_readonly", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _IsReadOnly(IntPtr obj);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXObject_is_inbase", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern int _InBase(IntPtr obj);

		#endregion pinvoke

		#region props

		public bool InBase {
			// A null wrapper reports false without calling the export, so InBase cannot tell a
			// null handle from a record that is not in the base.
			get { return IsNull ? false : (_InBase(_ptr) != 0); }
		}
	

		public bool ReadOnly {
			get { return IsNull ? false : (_IsReadOnly(_ptr) != 0); }
		}
	

		public string Status {
			get { return IsNull ? String.Empty : PtrToString(_GetStatus(_ptr)); }
		}
	

		public QUALENIXFolder RootFolder {
			// The cast assumes CreateByType yields an QUALENIXFolder for the root folder handle; any
			// other type throws InvalidCastException.
			get { return IsNull ? null : (QUALENIXFolder)CreateByType(_RootFolder(_ptr)); }
		}

		public string xml {
			get { return IsNull ? String.Empty : PtrToString(_GetXML(_ptr)); }
		}

		public string Updates {
			get { return IsNull ? String.Empty : PtrToString(_GetUpdates(_ptr)); }
		}
		#endregion prop

		#region methods
		public QUALENIXObject(IntPtr obj) : base(obj) { }

		public bool Save(string object_xml) {
			if(IsNull) return false;
			return _Save(_ptr, object_xml) != 0;
		}

		/// <summary>
		/// isVersionControl is sent as 1 or 0 to the _2 export; the one-argument Save calls the
		/// other export rather than passing 0 here.
		/// </summary>
		public bool Save(string object_xml,bool isVersionControl) {
			if(IsNull) return false;
			return _Save(_ptr, object_xml,isVersionControl?(Int32)1:(Int32)0) != 0;
		}

		/// <summary>
		/// Equivalent to Remove(false), so the export receives is_force = 0.
		/// </summary>
		public bool Remove() { return Remove(false); }

		public bool Remove(bool isForce) {
			if(IsNull) return false;
			return _Remove(_ptr,isForce?(Int32)1:(Int32) 0) != 0;
		}

		public QUALENIXObject MoveTo(QUALENIXClass to_class) {
			if(IsNull) return null;
			// The raw handle is read from to_class before the call, and GC.KeepAlive after it
			// keeps to_class reachable until the export has returned.
			IntPtr ptr = _MoveTo(_ptr, to_class.GetInternalPtr());
			GC.KeepAlive(to_class);
			return new QUALENIXObject(ptr);
		}

		public QUALENIXObject CopyTo(QUALENIXClass to_class) {
			if(IsNull) return null;
			// Same pattern as MoveTo: the result is a new wrapper around whatever handle the
			// export returns, while this object keeps its own handle.
			IntPtr ptr = _CopyTo(_ptr, to_class.GetInternalPtr());
			GC.KeepAlive(to_class);
			return new QUALENIXObject(ptr);
		}

		public bool CheckUserAccess(String user_name) {
			if(IsNull) return false;
			return _CheckUserAccess(_ptr, user_name) != 0;
		}

		public bool AddUserAccess(String user_name) {
			if(IsNull) return false;
			return _AddUserAccess(_ptr, user_name) != 0;
		}

		public bool RemoveUserAccess(String user_name) {
			if(IsNull) return false;
			return _RemoveUserAccess(_ptr, user_name) != 0;
		}
	#endregion methods
	}
	/////////////
	/// <summary>
	/// Предоставляет доступ к изндексу.
	/// </summary>
	public sealed class QUALENIXIndex : QUALENIXItem {
		#region pinvoke
		/// <summary>
		/// The two XQuery overloads map to two exports; the _2 one adds a timeout in whole seconds
		/// as an unsigned 32-bit value.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_xquery", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _XQuery(IntPtr index, [MarshalAs(UnmanagedType.LPWStr)]string xquery);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_xquery_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _XQuery(IntPtr index, [MarshalAs(UnmanagedType.LPWStr)]string xquery, 
			UInt32 timeout_seconds);
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_refresh", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern Int32 _Refresh(IntPtr index, Int32 is_force);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_status", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetStatus(IntPtr index);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_xml", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetXML(IntPtr index);
		/// <summary>
		/// Feeds FilesSpliced, which getXMLDoc reads as either XML text starting with '&lt;' or a
		/// list of pack names joined by '|'.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_xml_files", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetXMLFiles(IntPtr index);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_index", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetIndex(IntPtr index, [MarshalAs(UnmanagedType.LPWStr)]string name,
			[MarshalAs(UnmanagedType.LPWStr)]string xquery, [MarshalAs(UnmanagedType.LPWStr)] string mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_indexes", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern IntPtr _GetIndexes(IntPtr index);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_search_2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _Search(IntPtr index, [MarshalAs(UnmanagedType.LPWStr)]string phrase, Int32 is_all_word);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_index_union", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetIndexUnion(IntPtr index, [MarshalAs(UnmanagedType.LPWStr)]string name,
			[MarshalAs(UnmanagedType.LPWStr)]string xquery);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_index_cascade", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
		static extern IntPtr _GetIndexCascade(IntPtr index, [MarshalAs(UnmanagedType.LPWStr)]string name,
			[MarshalAs(UnmanagedType.LPWStr)]string xquery, [MarshalAs(UnmanagedType.LPWStr)] string mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_get_refresh_delay", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern Int32 _GetRefreshDelay(IntPtr index);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXIndex_set_refresh_delay", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
		static extern Int32 _SetRefreshDelay(IntPtr index, UInt32 delay_sec);

		#endregion pinvoke

		#region props
		public string Status {
			get { return IsNull ? String.Empty : PtrToString(_GetStatus(_ptr)); }
		}

		public string xml {
			get { return IsNull?String.Empty : PtrToString(_GetXML(_ptr)); }
		}

		public string FilesSpliced {
			get { return IsNull ? String.Empty : PtrToString(_GetXMLFiles(_ptr)); }
		}

		public QUALENIXStringsList indexes {
			// A new QUALENIXStringsList wraps the returned handle on each read, so repeated reads
			// create separate wrappers.
			get { return IsNull ? null : new QUALENIXStringsList(_GetIndexes(_ptr)); }
		}
	
		/// <summary>
		/// Getter and setter use separate exports; the setter casts the Int32 to UInt32 and ignores
		/// the export's result, and on a null wrapper a set does nothing.
		/// </summary>
		public Int32 Delay {
			get { return IsNull ? 0 : _GetRefreshDelay(_ptr); }
			set { if(!IsNull) _SetRefreshDelay(_ptr, (UInt32)value); }
		}
		#endregion props

		#region methods
		public QUALENIXIndex(IntPtr idx) : base(idx) { }

		/// <summary>
		/// Returns null when the wrapper is null or FilesSpliced is empty; otherwise it returns a
		/// document at once, which in async mode may still be empty when the caller gets it.
		/// </summary>
		public xmlDocument getXMLDoc(bool async) {
			if(IsNull) return null;
			String files = FilesSpliced;
			if(String.IsNullOrEmpty(files))
				return null;
			// The document is created with the qualenix allocator before branching, so both paths
			// fill the same object that is returned.
			xmlDocument doc = new xmlDocument(xmlDocument.AllocatorType.qualenixAlloc);
			if(async) {
				// S bundles document and text into one value, because RunWorkerAsync and Send each
				// take a single object argument.
				S state;
				state.doc = doc;
				state.files = files;
				BackgroundWorker bgw = new BackgroundWorker();
				bgw.DoWork += (sender, e) => {
					S args = (S)e.Argument;
					try {
						// A leading '<' marks inline XML; anything else is split on '|' into
						// packs. For example, "a|b|c" gives three packs and a progress total of 3.
						if(args.files[0] != '<') {
							string[] packs = args.files.Split('|');
							using(Progress progress = new Progress(packs.Length, "Загрузка индекса")) {
								foreach(String pack in packs) {
									// Progress.Step gets the pack name before each append; when it
									// returns false the remaining packs are skipped, and the
									// document keeps what was appended so far.
									if(!progress.Step(pack))
										break;
									S state2;
									state2.doc = args.doc;
									state2.files = pack;
									// Send runs each append on the main synchronization context
									// and waits for it, so the document is changed only on that
									// thread while the worker loops.
									Utils.MainSynchronizationContext.Send(sss => {
										S ssss = (S)sss;
										if(!ssss.doc.Append(ssss.files))
											throw new Exception("Ошибка при загрузке пакета:" + ssss.files);
									}, state2);
								}
							}
						}
						else {
							if(!args.doc.LoadXML(args.files))
								throw new Exception("Ошибка при загрузке XML:" + args.files);
						}
					} catch(Exception exc) {
						// Failures are reported through Messages with the index name and are not
						// rethrown, so the caller only sees a partly filled or empty document.
						Messages.showException(exc, "Ошибка при получении XML индекса:" + Name);
					}
				};
				bgw.RunWorkerAsync(state);
			}
			else {
				try {
					// Same '<' test as the async path, but the whole spliced text goes to one
					// Append call on the calling thread, with no progress display.
					if(files[0] != '<')
						doc.Append(files);
					else if(!doc.LoadXML(files))
						throw new Exception("Ошибка при загрузке XML:" + files);
				} catch(Exception exc) {
					Messages.showException(exc, "Ошибка при получении XML индекса:" + Name);
				}
			}
			return doc;
		}

		public String XQuery(String xquery) {
			return IsNull ? String.Empty : PtrToString(_XQuery(_ptr, xquery));
		}
      
		public String XQuery(String xquery, UInt32 timeout_seconds) {
			return IsNull ? String.Empty : PtrToString(_XQuery(_ptr, xquery, timeout_seconds));
		}

		public bool Refresh(bool is_force) {
			if(IsNull) return false;
			return _Refresh(_ptr, is_force?(Int32)1:(Int32) 0) != 0; 
		}

		/// <summary>
		/// is_all_words goes to the _2 export as 1 or 0; a null wrapper gives an empty string
		/// without calling it.
		/// </summary>
		public String Search(String phrase,bool is_all_words) {
			if(IsNull) return String.Empty;
			return PtrToString(_Search(_ptr, phrase, is_all_words?(Int32)1:(Int32)0));
		}

		/// <summary>
		/// mask is lowercased with the current culture before the call, so it must be non-null; if
		/// CreateByType yields any type other than QUALENIXIndex, the cast throws
		/// InvalidCastException.
		/// </summary>
		public QUALENIXIndex GetIndex(String name, String xquery, String mask) {
			if(IsNull) return null;
			return (QUALENIXIndex)CreateByType(_GetIndex(_ptr, name, xquery, mask.ToLower()));
		}

		/// <summary>
		/// Unlike GetIndex and GetIndexCascade, it takes no mask, so there is no lowercasing step
		/// and no null requirement on a mask.
		/// </summary>
		public QUALENIXIndex GetIndexUnion(String name,String xquery) {
			if(IsNull) return null;
			return (QUALENIXIndex)CreateByType(_GetIndexUnion(_ptr, name, xquery));
		}

		public QUALENIXIndex GetIndexCascade(String name, String xquery, String mask){
			if(IsNull) return null;
			return (QUALENIXIndex)CreateByType(_GetIndexCascade(_ptr, name, xquery, mask.ToLower()));
		}
	#endregion methods

		/// <summary>
		/// The value is boxed into the object state of RunWorkerAsync and Send; each unboxing
		/// yields a copy, but the doc field still refers to the one shared document.
		/// </summary>
		private struct S {
			internal xmlDocument doc;
			internal string files;
		}
	}
	/////////////
}
