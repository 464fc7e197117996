/*
 * Wraps native folder handles from qualenixClient.dll in managed objects and copies native lists
 * into managed collections. QUALENIXFolder forwards each file and folder operation to an exported
 * function. A null handle yields an empty string, false or null, and a nonzero int result yields
 * true. Background operations return a QUALENIXAsyncResult whose handle is polled for completion,
 * progress and result. QUALENIXVariantsList owns a native list handle and frees it once;
 * QUALENIXStringsList and QUALENIXItemList copy every entry into a managed list or set, and the
 * handle is released before their constructors return.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

using qualenix;

using Wintellect.PowerCollections;

namespace talriZa
{
	#region хелпер-структура хранима1 информацию о папках

	/// <summary>
	/// Every public method tests IsNull before calling into the DLL, so an instance with no handle
	/// never reaches native code.
	/// </summary>
	public sealed class QUALENIXFolder : QUALENIXItem
	{
		#region системные функции создания папки в памяти

		/// <summary>
		/// Returns a native handle that CreateByType turns into a managed item. GetFolder casts
		/// that item to QUALENIXFolder.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_get_folder", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetFolder (IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string folder_name);

		#endregion

		#region системные функции работы с файлами

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_load_file", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _LoadFile(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string file_name);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_is_cached_file", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _IsCachedFile(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string file_name);

		/// <summary>
		/// The export takes is_force as an int, which the managed overloads fill with 1 or 0.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_save_file", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _SaveFile(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string local_file_name, [MarshalAs(UnmanagedType.LPWStr)] string remote_file_name, int is_force);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_rename", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _Rename(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string old_file_name, [MarshalAs(UnmanagedType.LPWStr)] string new_file_name);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_remove", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _Remove (IntPtr folder);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_delete_folders", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _DeleteFolders(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_delete_files", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _DeleteFiles(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string mask);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_info", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Info(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string mask);

		/// <summary>
		/// Returns a string pointer that Path reads and then keeps.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_get_path", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetPath (IntPtr folder);

		#endregion

		#region системные функции сервера

		// загружает содержимое папки
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_load_folder", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _LoadFolder(IntPtr folder);

		// сохраняет содержимое папки
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_save_folder", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _SaveFolder(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string local_folder);

		// проверяет наличие файла в указанной папке удаленного сервера
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_file_exist", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _FileExist(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string mask);

		// копирует файл в указанную папку удаленного сервера
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_copy_file", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _CopyFile(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string source_file, [MarshalAs(UnmanagedType.LPWStr)] string destination_file);

		// перемещает файл в указанную папку удаленного сервера
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_move_file", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _MoveFile(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string source_file, [MarshalAs(UnmanagedType.LPWStr)] string destination_file);

		// запускает загрузку файла и возвращает объект асинхронного состояния процесса
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_async_load_file", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _AsyncLoadFile (IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string remote_file);

		// запускает отправку файла
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_async_save_file", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _AsyncSaveFile (IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string local_file, [MarshalAs(UnmanagedType.LPWStr)] string remote_file, int is_force);

		#endregion

		#region дополнительные системные функции

		/// <summary>
		/// base_type receives a RemoteFileBaseType value cast to int.
		/// </summary>
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_get_file_path", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetFilePath (IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string file_name, int base_type);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_load_image_preview", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _LoadImagePreview (IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string remote_image_file, int max_size);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_async_load_image_preview", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _AsyncLoadImagePreview(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string remote_image_file, int max_size);

		// загружает файл, выполняет для него XQUERY-преобразование: на выходе текстовый файл
		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXFolder_xquery_file", ExactSpelling = true, CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _XQueryFile(IntPtr folder, [MarshalAs(UnmanagedType.LPWStr)] string file_name, [MarshalAs(UnmanagedType.LPWStr)] string xq);

		#endregion

		#region дочерние объекты базового класса

		#region свойства класса QUALENIXFolder

		/// <summary>
		/// Cache for Path; null means it has not been read yet.
		/// </summary>
		private string _path;
		public string Path
		{
			get
			{
				if (_path == null)
				{
					// A null handle stores an empty string, so later reads return at once without
					// a native call.
					if (IsNull)
						_path = string.Empty;
					else
					{
						// Once a non-null value is stored, later reads return it without calling
						// _GetPath again.
						var path_ptr = _GetPath(_ptr);
						_path = PtrToString(path_ptr);
					}
				}
				return _path;
			}
		}

		#endregion

		#region конструкторы класса QUALENIXFolder

		public QUALENIXFolder(IntPtr folder)
			: base(folder)
		{
		}

		#endregion

		#region методы класса QUALENIXFolder

		/// <summary>
		/// Returns null for a null instance without calling the DLL; otherwise the child handle for
		/// folder_name is wrapped by CreateByType.
		/// </summary>
		public QUALENIXFolder GetFolder(string folder_name)
		{
			if (IsNull)
				return null;
			// The cast throws InvalidCastException if CreateByType returns an item that is not an
			// QUALENIXFolder.
			return (QUALENIXFolder) (QUALENIXItem.CreateByType(_GetFolder(_ptr, folder_name)));
		}

		public string LoadFile(string file_name)
		{
			if (IsNull)
				return string.Empty;
			return PtrToString(_LoadFile(_ptr, file_name));
		}

		public bool IsCachedFile(string file_name)
		{
			if (IsNull)
				return false;
			// A native result of 0 gives false and any other value gives true; for example, 1 and
			// -1 both give true.
			return _IsCachedFile(_ptr, file_name) != 0;
		}

		public bool SaveFile(string local_file, string remote_file)
		{
			return SaveFile(local_file, remote_file, false);
		}

		public bool SaveFile(string local_file, string remote_file, bool is_force)
		{
			if (IsNull)
				return false;
			// Maps the flag to the int the export expects: true becomes 1 and false stays 0.
			int force = 0;
			if (is_force) force = 1;
			return _SaveFile(_ptr, local_file, remote_file, force) != 0;
		}

		public bool Rename(string old_file_name, string new_file_name)
		{
			if (IsNull)
				return false;
			return _Rename(_ptr, old_file_name, new_file_name) != 0;
		}

		/// <summary>
		/// Works on the folder itself with no name argument; this method leaves _ptr as it is, so
		/// IsNull stays false afterwards.
		/// </summary>
		public bool Remove()
		{
			if (IsNull)
				return false;
			return _Remove(_ptr) != 0;
		}

		/// <summary>
		/// The mask string is passed through unchanged; the matching is done on the native side.
		/// </summary>
		public bool DeleteFolders(string folder_mask)
		{
			if (IsNull)
				return false;
			return _DeleteFolders(_ptr, folder_mask) != 0;
		}

		public bool DeleteFiles(string file_mask)
		{
			if (IsNull)
				return false;
			return _DeleteFiles(_ptr, file_mask) != 0;
		}

		public string Info(string mask)
		{
			if (IsNull)
				return string.Empty;
			DateTime begin = DateTime.Now;
			string s = QUALENIXItem.PtrToString(_Info(_ptr, mask));
			// Reading Path here may trigger its one-time _GetPath call, after the timed _Info call
			// has finished.
			Utils.WriteDebug(begin, 1, Path + mask, "DIR-INFO");
			return s;
		}

		public string LoadFolder()
		{
			if (IsNull)
				return string.Empty;
			return QUALENIXItem.PtrToString(_LoadFolder(_ptr));
		}

		public bool SaveFolder(string local_folder)
		{
			if (IsNull)
				return false;
			return _SaveFolder(_ptr, local_folder) != 0;
		}

		public bool FileExists(string file_mask)
		{
			if (IsNull)
				return false;
			return _FileExist(_ptr, file_mask) != 0;
		}

		/// <summary>
		/// Both names go to the DLL in a single call; the result is true only when it returns
		/// nonzero.
		/// </summary>
		public bool CopyFile(string source_file, string destination_file)
		{
			if (IsNull)
				return false;
			return _CopyFile(_ptr, source_file, destination_file) != 0;
		}

		public bool MoveFile(string source_file, string destination_file)
		{
			if (IsNull)
				return false;
			return _MoveFile(_ptr, source_file, destination_file) != 0;
		}

		public QUALENIXAsyncResult AsyncLoadFile(string remote_file)
		{
			if (IsNull)
				return null;
			// The native handle is wrapped by CreateByType and cast, which throws
			// InvalidCastException if the wrapper is of another type.
			return (QUALENIXAsyncResult) (QUALENIXItem.CreateByType(_AsyncLoadFile(_ptr, remote_file)));
		}

		public QUALENIXAsyncResult AsyncSaveFile(string local_file, string remote_file)
		{
			if (IsNull)
				return null;
			// Forwards with is_force set to false.
			return AsyncSaveFile(local_file, remote_file, false);
		}

		public QUALENIXAsyncResult AsyncSaveFile(string local_file, string remote_file, bool is_force)
		{
			if (IsNull)
				return null;
			// Maps is_force to 1 or 0, the same way SaveFile does.
			int force = 0;
			if (is_force) force = 1;
			return (QUALENIXAsyncResult)(QUALENIXItem.CreateByType(_AsyncSaveFile(_ptr, local_file, remote_file, force)));
		}

		/// <summary>
		/// The values reach the DLL as plain ints and must stay in step with the native meaning of
		/// base_type; for example, BASE_TYPE_DOMAIN arrives as 2.
		/// </summary>
		public enum RemoteFileBaseType
		{
			BASE_TYPE_FULL = 0,
			BASE_TYPE_ROOT = 1,
			BASE_TYPE_DOMAIN = 2,
			BASE_TYPE_CLASS = 3
		}

		public string RemoteFilePath(string file_name, RemoteFileBaseType base_type)
		{
			if (IsNull)
				return string.Empty;
			// The enum is cast to int, so a value outside the four members still casts and is
			// passed on.
			return PtrToString(_GetFilePath(_ptr, file_name, (int)base_type));
		}

		public string LoadImagePreview(string remote_image_file, int max_size)
		{
			if (IsNull)
				return string.Empty;
			// max_size is not checked here; zero or negative values reach the DLL as they are.
			return PtrToString(_LoadImagePreview(_ptr, remote_image_file, max_size));
		}

		public QUALENIXAsyncResult AsyncLoadImagePreview(string remote_image_file, int max_size)
		{
			if (IsNull)
				return null;
			// The background counterpart of LoadImagePreview: it returns a QUALENIXAsyncResult
			// wrapper instead of a string, and the wrapper's type is cast the same way as in
			// AsyncLoadFile.
			return (QUALENIXAsyncResult) (CreateByType(_AsyncLoadImagePreview(_ptr, remote_image_file, max_size)));
		}

		public string XQueryFile(string file_name, string xq)
		{
			if (IsNull)
				return string.Empty;
			// The transformed output comes back as a native string pointer and is converted with
			// PtrToString.
			return PtrToString(_XQueryFile(_ptr, file_name, xq));
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Wraps the handle returned by the Async methods of QUALENIXFolder; IsCompleted, Progress and
	/// Result call into the DLL on every read and cache nothing.
	/// </summary>
	public sealed class QUALENIXAsyncResult : QUALENIXItem
	{
		#region системные функции запуска и проверки

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXAsyncResult_start", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _Start (IntPtr async);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXAsyncResult_is_completed", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _IsCompleted (IntPtr async);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXAsyncResult_progress", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _Progress(IntPtr async);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXAsyncResult_result", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetResult (IntPtr async);

		#endregion

		#region свойства класса QUALENIXAsyncResult

		// true - выполнение завершено / false - выполняется
		public bool IsCompleted
		{
			get
			{
				// A null handle reports completion, so a loop that waits on IsCompleted ends at
				// once instead of spinning.
				if (IsNull) return true;
				return _IsCompleted(_ptr) != 0;
			}
		}

		// процент завершенности: 0 - 100
		public int Progress
		{
			get
			{
				// Consistent with IsCompleted: a null handle reads as 100 percent.
				if (IsNull) return 100;
				return _Progress(_ptr);
			}
		}

		// результат выполнения
		public string Result
		{
			get
			{
				if (IsNull) return string.Empty;
				// Unlike Path in QUALENIXFolder, the result is fetched and converted again on
				// every read.
				return PtrToString(_GetResult(_ptr));
			}
		}

		#endregion

		#region конструкторы класса QUALENIXAsyncResult

		public QUALENIXAsyncResult(IntPtr async) : base(async)
		{
		}

		#endregion

		#region методы класса QUALENIXAsyncResult

		// запуск процесса
		public bool Start()
		{
			// Returns false for a null handle; otherwise true when _Start returns nonzero.
			if (IsNull) return false;
			return _Start(_ptr) != 0;
		}

		#endregion
	}

	/// <summary>
	/// Owns a native list handle and releases it once, either through Dispose or through the
	/// finalizer. The strings and items read from it are copied into managed lists by
	/// QUALENIXStringsList and QUALENIXItemList.
	/// </summary>
	sealed class QUALENIXVariantsList : IDisposable
	{
		#region системные функции доступа к массиву объектов

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXVariantsList_release", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern void _Release (IntPtr list);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXVariantsList_get_length", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _GetLength (IntPtr list);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXVariantsList_get_string", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetString (IntPtr string_list, int index);

		[DllImport("qualenixClient.dll", EntryPoint = "QUALENIXVariantsList_get_item", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetItem (IntPtr list, int index);

		#endregion

		#region типы объектов

		internal bool IsNull
		{
			get
			{
				// Zero means the handle was never set or has already been released by Dispose.
				return _ptr == IntPtr.Zero;
			}
		}

		// получить длину вложенности
		internal int Length
		{
			get
			{
				// Lets a released list read as empty: after Dispose, Length is 0.
				if (IsNull)
					return 0;
				return _GetLength(_ptr);
			}
		}

		#endregion

		#region дочерние объекты базового класса

		/// <summary>
		/// The owned native list handle; it is set once by the constructor and zeroed after
		/// release.
		/// </summary>
		private IntPtr _ptr = IntPtr.Zero;

		#endregion

		#region конструкторы и деструкторы класса QUALENIXVariantsList

		/// <summary>
		/// Takes ownership of list: Dispose or the finalizer releases it, so the caller must not
		/// free it as well.
		/// </summary>
		internal QUALENIXVariantsList(IntPtr list)
		{
			_ptr = list;
		}

		~QUALENIXVariantsList()
		{
			// Covers lists that were never disposed; the handle is then freed on the finalizer
			// thread.
			Dispose(false);
		}

		#endregion

		#region методы класса QUALENIXVariantsList

		public void Dispose()
		{
			Dispose(true);

			// After the explicit release the finalizer has nothing left to do, so it is taken off
			// the finalization queue.
			GC.SuppressFinalize(this);
		}

		// освобождение системой Dispose().
		private void Dispose(bool isDirectCall)
		{
			// The early return makes a second Dispose, or the finalizer after Dispose, skip
			// _Release.
			if (IsNull) return;
			try
			{
				// Exceptions from the native release are swallowed, so neither Dispose nor the
				// finalizer throws.
				_Release(_ptr);
			}
			catch
			{ }
			// чтобы не попасть в ловушку двойного освобождения (Double Free)
			// обнуляем внутреннюю ссылку после освобождения.
			_ptr = IntPtr.Zero;
		}

		// получить строку по индексу
		internal string GetString(int index)
		{
			if (IsNull)
				return string.Empty;
			// index is not range-checked here; the callers loop from 0 to Length - 1.
			var text = _GetString(_ptr, index);
			// A zero pointer from the DLL gives an empty string rather than null.
			if (text == IntPtr.Zero)
				return string.Empty;
			// Copies the null-terminated UTF-16 text into a managed string, so the string stays
			// valid after the list is released.
			return Marshal.PtrToStringUni(text);
		}

		// получить объект по индексу
		internal QUALENIXItem GetItem(int index)
		{
			if (IsNull)
				return null;
			// The native item handle is wrapped by CreateByType, the same factory the folder
			// methods use.
			return QUALENIXItem.CreateByType(_GetItem(_ptr, index));
		}

		#endregion
	}

	// объект-описатель строчного списка
	public sealed class QUALENIXStringsList : IEnumerable<string>, IDisposable
	{
		#region дочерние объекты объекта-описателя строчного массива

		// список строк
		public List<string> Items { get { return _strings; } }

		// получить длину вложенности
		public int Length { get { return _strings.Count; } }

		/// <summary>
		/// Filled only by the constructor; Items exposes this same list, so a caller's changes show
		/// up in Length and in enumeration.
		/// </summary>
		private readonly List<string> _strings = new List<string>();

		#endregion

		#region конструкторы и деструкторы объекта-описателя строчного массива

		internal QUALENIXStringsList(IntPtr string_list)
		{
			// A zero handle leaves the list empty, and no QUALENIXVariantsList is created.
			if (string_list != IntPtr.Zero)
			{
				// using releases the native list as soon as every string has been copied, so this
				// object holds no native resource afterwards.
				using (var list = new QUALENIXVariantsList(string_list))
				{
					var length = list.Length;
					// Length is read once, before the loop; for example, a native list of 3
					// strings adds entries 0, 1 and 2 in that order.
					for (int index = 0; index < length; index++)
					{
						_strings.Add(list.GetString(index));
					}
				}
			}
		}

		#endregion

		#region методы объекта-описателя строчного массива

		// dispose
		public void Dispose()
		{
			// Clears only the managed strings; the native list was already released in the
			// constructor.
			_strings.Clear();
		}

		// IEnumerable<string> Members
		public IEnumerator<string> GetEnumerator()
		{
			return _strings.GetEnumerator();
		}

		// IEnumerable Members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _strings.GetEnumerator();
		}

		/// <summary>
		/// Returns a new array, so later changes to Items don't affect it.
		/// </summary>
		public string[] ToArray()
		{
			return _strings.ToArray();
		}

		#endregion
	}

	// объект-описатель объектного массива
	public sealed class QUALENIXItemList : IEnumerable<QUALENIXItem>, IDisposable
	{
		#region дочерние объекты объекта-описателя объектного массива

		// список объектов
		public Set<QUALENIXItem> Items { get { return _items; } }

		// получить длину вложенности
		public int Length
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// A PowerCollections Set: items equal under QUALENIXItem's equality are stored once, so
		/// Length can be smaller than the native count. Enumeration order is not guaranteed to
		/// follow the native indices.
		/// </summary>
		private readonly Set<QUALENIXItem> _items = new Set<QUALENIXItem>();
	
		#endregion

		#region конструкторы и деструкторы объекта-описателя объектного массива

		/// <summary>
		/// Unlike QUALENIXStringsList, this constructor does not check for a zero handle. Here
		/// QUALENIXVariantsList.Length returns 0 in that case, so the loop does not run.
		/// </summary>
		internal QUALENIXItemList(IntPtr item_list)
		{
			// The native handle is released when this block ends, after every item has been
			// wrapped.
			using (var list = new QUALENIXVariantsList(item_list))
			{
				var length = list.Length;
				for (int i = 0; i < length; i++)
				{
					// Adding an item already in the set does not grow it; for example, two entries
					// that compare equal give Length 1.
					_items.Add(list.GetItem(i));
				}
			}
		}

		#endregion

		#region методы объекта-описателя объектного массива

		// dispose
		public void Dispose()
		{
			// Clears the managed set only; the wrapped items themselves are not disposed here.
			_items.Clear();
		}

		// IEnumerable<QUALENIXItem> Members
		public IEnumerator<QUALENIXItem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		// IEnumerable Members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion
	}

	#endregion
}
