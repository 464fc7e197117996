/*
 * Picks the saved view settings file for an item, and lists, checks and rebuilds views. A per-user
 * XML INI, created on first use from a shared View.xml template, maps an item key to a stored view
 * record. GetDefaultView reads that record, drops it when it is older than the branding's
 * RemoveOldViews cutoff, and checks that the named file exists. Otherwise it falls back to remote
 * files under settings\view\, searched in a class, then its type class, container and ancestor.
 * The public list and check methods show errors through Messages.showException and return an empty
 * list or false; GetLocalViews returns null instead.
 */
using DevExpress.XtraTreeList;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace qualenix
{
	/// <summary>
	/// Фабрика видов.
	/// </summary>
	public static class ViewsFactory
	{
		/// <summary>
		/// Parsed by name from the second field of a stored view record; Enum.Parse throws on any
		/// other text.
		/// </summary>
		public enum ViewPlace {None, Local, Remote, Default}

		private const string SETTINGS_VIEW = @"settings\view\";
		private static INI _ViewIni;

		/// <summary>
		/// Built on first read and cached in a static field, so a later change of
		/// Connection.UserObject does not switch files.
		/// </summary>
		public static INI ViewIni { get { return _ViewIni ?? (_ViewIni = GetViewINI()); } }

		private static INI GetViewINI()
		{
			string iniFile = Common.Connection.UserObject != null ? Common.Connection.UserObject.Id : "Default";
			string filePath = Path.Combine(INI.UserSettingsPath, "INI", "View", iniFile + ".xml");
			FileInfo file = new FileInfo(filePath);
			// A missing per-user file is seeded by copying the shared View.xml template; if the
			// template is absent too, nothing is copied and the INI is still constructed.
			if (! file.Exists)
			{
				if (! file.Directory.Exists) file.Directory.Create();
				file = new FileInfo(Path.Combine(INI.UserSettingsPath, "INI", "View.xml"));
				if (file.Exists) file.CopyTo(filePath);
			}
			return new INI("View", iniFile);
		}

		/// <summary>
		/// Вид по умолчанию для класса.
		/// </summary>
		public static IView GetDefaultView(string name, Item context)
		{
			List<string> parameters = new List<string>();
			IView defaultView = null;
			IView defaultRemoteView;
			bool fileExists = false;
			// The prefix is the text before the first '_', or before the first '.' when there is
			// no '_'; a separator at position 0, or none at all, leaves it empty. Example:
			// "Grid_Orders.xml" gives "Grid".
			int idx = name.IndexOf('_');
			string prefix = string.Empty;
			if (idx < 0) idx = name.IndexOf('.');
			if (idx > 0) prefix = name.Substring(0, idx);

			object itemID;
			// Key of the INI record: a branch uses its own Id, a class view the Id of its source,
			// and any other item its class Id and its own Id joined by '_'.
			if (context.ItemType == ItemType.Branch) itemID = context.Id;
			else if (context.ItemType == ItemType.ClassView) itemID = (context as ixreTra.Views.ClassView).Source.Id;
			else itemID = context.Class.Id + '_' + context.Id;

			// Record fields: [0] view name, [1] ViewPlace name, [2] optional IsDefault flag, [3]
			// timestamp checked against RemoveOldViews.
			string[] viewValues = ViewIni.ReadArray(null, itemID, null);
			if (viewValues != null) parameters.AddRange(viewValues);
			if (parameters.Count > 0)
			{
				bool groupTimestampOK = true;
				DateTime? removeOldViews = context.Host.Branding.RemoveOldViews;
				// When the branding sets RemoveOldViews, a record with no fourth field, an
				// unparsable one, or one earlier than the cutoff is removed from the INI and
				// treated as absent.
				if (removeOldViews.HasValue)
				{
					if (parameters.Count < 4) groupTimestampOK = false;
					else
					{
						DateTime dtViewGroup;
						if (DateTime.TryParse(parameters[3], out dtViewGroup))
						{
							removeOldViews = context.Host.Branding.RemoveOldViews;
							if (removeOldViews.HasValue ? removeOldViews.GetValueOrDefault() > dtViewGroup : false) groupTimestampOK = false;
						}
						else groupTimestampOK = false;
					}
				}
				if (groupTimestampOK)
				{
					ViewPlace viewPlace = (ViewPlace)Enum.Parse(typeof(ViewPlace), parameters[1]);
					bool isDefault = (parameters.Count >= 3) ? bool.Parse(parameters[2]) : false;
					defaultView = new IView(parameters[0], viewPlace, isDefault);
					defaultView.Context = context;
					// Places None and Default leave fileExists false, so only a Local or Remote
					// view whose file is found is returned directly.
					switch (viewPlace)
					{
						case ViewPlace.Local:
							fileExists = CheckLocalFile(defaultView);
							break;
						case ViewPlace.Remote:
							fileExists = CheckRemoteFile(defaultView);
							break;
					}
				}
				else ViewIni.RemoveValue(itemID);
			}

			// Fallback order: a remote view for the prefix, then one for the prefix with
			// ".classId." removed, else the stored view even if its file was not found, or null.
			// Example: name "Grid.C1.Tab_x" with class Id "C1" gives prefix "Grid.C1.Tab", retried
			// as "GridTab".
			if ((defaultView == null) || (! fileExists))
			{
				defaultRemoteView = GetRemoteDefaultView(prefix, context);
				if (defaultRemoteView == null)
				{
					string classId = (context.Class == null ? context.Id : context.Class.Id);
					prefix = prefix.Replace("." + classId + ".", string.Empty);
					defaultRemoteView = GetRemoteDefaultView(prefix, context);
					if (defaultRemoteView == null) return defaultView;
				}
				return defaultRemoteView;
			}
			return defaultView;
		}

		/// <summary>
		/// Returns the view files of a class for a prefix. The local filter keeps a file named
		/// exactly prefix, or one whose text before the first '_' is prefix and whose second
		/// segment, if closed by another '_', equals context.Name; a name with no '_' past its
		/// first character passes only for prefix "GridControl". Example with prefix "Grid" and
		/// name "Orders": "Grid_Orders_1.xml" and "Grid_all.xml" stay, "Grid_Users_1.xml" goes.
		/// </summary>
		private static ItemList getSettingsFile(Class cls, Item context, string prefix)
		{
			#region filter
			ItemList filter(ItemList fileList)
			{
				ItemList retList = new ItemList();
				foreach (File file in fileList)
				{
					if (file.Name != prefix)
					{
						int idx = file.Name.IndexOf('_');
						if (idx > 0)
						{
							if (file.Name.Substring(0, idx) != prefix) continue;
							int s = idx + 1;
							int e = file.Name.IndexOf('_', s);
							if ((e > 0) && (file.Name.Substring(s, e - s) != context.Name)) continue;
						}
						else if (prefix != "GridControl") continue;
					}
					retList.Add(file);
				}
				return retList;
			}
			#endregion filter
			// Search order: the class's own files, then its type class, its container and its
			// ancestor, each searched recursively in the same way and filtered again; the first
			// non-empty result wins.
			ItemList settingsFile = filter(cls.GetFiles(SETTINGS_VIEW));
			if ((settingsFile == null) || (settingsFile.Count <= 0))
			{
				if ((settingsFile == null) || (settingsFile.Count <= 0))
					if (cls.TypeClass != null)
						settingsFile = filter(getSettingsFile(cls.TypeClass, context, prefix));

				// The container is searched only when the type class gave no result.
				if (((settingsFile == null) || (settingsFile.Count <= 0)) && (cls.Parent != null))
					settingsFile = filter(getSettingsFile(cls.Parent as Class, context, prefix));

				if ((settingsFile == null) || (settingsFile.Count <= 0))
					if (cls.Class != null)
						settingsFile = filter(getSettingsFile(cls.Class, context, prefix));
			}
			return settingsFile;
		}

		/// <summary>
		/// Same search order as the prefix overload, but files are selected by br against the
		/// view's name prefix and type instead of by context name.
		/// </summary>
		private static ItemList getSettingsFile(Class cls, IView view)
		{
			int idx = view.Name.IndexOf('_');
			string viewPref = string.Empty;
			if (idx > 0) viewPref = view.Name.Substring(0, idx);

			ItemList settingsFile = br(cls, view, idx, viewPref);

			if ((settingsFile == null) || (settingsFile.Count <= 0))
			{
				if ((settingsFile == null) || (settingsFile.Count <= 0))
					// среди видов типа класса
					if (cls.TypeClass != null)
						settingsFile = getSettingsFile(cls.TypeClass, view);

				// и в контейнере класса
				if (((settingsFile == null) || (settingsFile.Count <= 0)) && (cls.Parent != null))
					settingsFile = getSettingsFile(cls.Parent as Class, view);

				// среди видов предка
				if ((settingsFile == null) || (settingsFile.Count <= 0))
					if (cls.Class != null)
						settingsFile = getSettingsFile(cls.Class, view);
			}

			return settingsFile;
		}

		/// <summary>
		/// Reads each candidate file's DefaultForUsers flag from a temporary copy. The first file
		/// marked true becomes the result; otherwise the first file that could be loaded is used,
		/// with DefaultForUsers false. The view's Context is the class, not the item, and with no
		/// loadable file the result is null.
		/// </summary>
		private static IView GetRemoteDefaultView(string prefix, Item context)
		{
			if (context == null) return null;
			Class cls;
			if (context is Class) cls = (context as Class);
			else cls = context.Class;
			if (cls == null) return null;
			IView res = null;
			ItemList settingsFile = getSettingsFile(cls, context, prefix);
			if (settingsFile == null) return null;

			FileInfo settingsFileInfo;
			string tempFileName;
			bool isDefault = false;
			string fl = null;
			foreach (File file in settingsFile)
			{
				settingsFileInfo = INI.loadSettings(cls, Path.Combine(SETTINGS_VIEW, file.Name), SettingsPlace.Remote);
				if (settingsFileInfo != null)
				{
					tempFileName = TempFiles.GetTempFileName("xml");
					settingsFileInfo.CopyTo(tempFileName);
					using (XmlSettings xmlSettings = new XmlSettings(tempFileName))
					{
						isDefault = xmlSettings.Root.GetBool("DefaultForUsers");
						if (isDefault)
						{
							res = new IView(file.Name, ViewPlace.Remote, false);
							res.DefaultForUsers = isDefault;
							res.Context = cls;
							break;
						}
						else if (string.IsNullOrEmpty(fl)) fl = file.Name;
					}
				}
			}
			if ((res == null) && !string.IsNullOrEmpty(fl))
			{
				res = new IView(fl, ViewPlace.Remote, false);
				res.DefaultForUsers = false;
				res.Context = cls;
			}
			return res;
		}

		/// <summary>
		/// Reports the DefaultForUsers flag of the file named exactly name among the class's
		/// candidates, searched with the text before the first '_' or the whole name as prefix;
		/// false when no such file loads.
		/// </summary>
		private static bool CheckRemoteDefaultView(string name, Item context)
		{
			if (context == null) return false;
			Class cls = context as Class ?? context.Class;
			if (cls == null) return false;
			int idx = name.IndexOf('_');
			string prefix;
			prefix = (idx > 0) ? name.Substring(0, idx) : name;
			ItemList settingsFile = getSettingsFile(cls, context, prefix);
			if (settingsFile == null) return false;

			FileInfo settingsFileInfo;
			string tempFileName;

			foreach (File file in settingsFile)
			{
				if (file.Name != name) continue;
				settingsFileInfo = INI.loadSettings(cls, Path.Combine(SETTINGS_VIEW, file.Name), SettingsPlace.Remote);
				if (settingsFileInfo != null)
				{
					tempFileName = TempFiles.GetTempFileName("xml");
					settingsFileInfo.CopyTo(tempFileName);
					using (XmlSettings xmlSettings = new XmlSettings(tempFileName))
					{
						return xmlSettings.Root.GetBool("DefaultForUsers");
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Принудительно создать вид соответствующего типа.
		/// </summary>
		public static IView ForceView(IView view)
		{
			IView viewRet;
			// Each of the four listed ViewTypes maps to its own class; any other type gives null.
			// Context, IsDefault and Place are carried over, and DefaultForUsers is looked up
			// again from the remote files whatever the place.
			switch (view.Type)
			{
				case ViewType.EmptyView:
					viewRet = new EmptyView(view.Name, view.Place, view.IsDefault);
					break;
				case ViewType.FieldView:
					viewRet = new FieldView(view.Name, view.Place, view.IsDefault);
					(viewRet as FieldView).SourceClass = view.SourceClass;
					break;
				case ViewType.ClassGridView:
					viewRet = new ClassGridView(view.Name, view.Place, view.IsDefault);
					break;
				case ViewType.TableView:
					viewRet = new TableView(view.Name, view.Place, view.IsDefault);
					break;
				default:
					viewRet = null;
					break;
			}
			if (viewRet == null) return viewRet;
			if (view.Context != null) viewRet.Context = view.Context;
			viewRet.IsDefault = view.IsDefault;
			viewRet.Place = view.Place;
			viewRet.DefaultForUsers = CheckRemoteDefaultView(viewRet.Name, viewRet.Context);
			return viewRet;
		}

		/// <summary>
		/// Список видов класса.
		/// </summary>
		public static List<string> GetLocalViews(IView view)
		{
			try
			{
				// Lists only the class's own local directory,
				// settings\<organisation>\<class>\settings\view\ under the user settings path,
				// using the class's Domain when no organisation is found.
				if (view.OwnerClass != null)
				{
					Class cls = view.OwnerClass;
					Domain org = INI.GetClassOrganisation(cls);
					if (org == null) org = cls.Domain;
					DirectoryInfo dir = new DirectoryInfo(INI.getUserSettingsPath(Path.Combine("settings", org.Id, cls.Id, SETTINGS_VIEW)));

					// в предка заглядывать не будем
					if (dir.Exists)
					{
						FileInfo[] viewsFiles = dir.GetFiles();
						List<string> filesNames = new List<string>();
						string viewPref = string.Empty;
						int idx = view.Name.IndexOf('_');
						if (idx > 0) viewPref = view.Name.Substring(0, idx);

						for (int i = 0; i < viewsFiles.Length; i++)
						{
							FileInfo file = viewsFiles[i];
							if (file.Name.EndsWith(".xml"))
							{
								// A table view keeps .xml files starting with its NamePrefix. Any
								// other view keeps a file whose text before the first '_' is a
								// substring of NamePrefix, equals the view's own prefix, or is
								// empty. Example: NamePrefix "GridControl" keeps "Grid_1.xml" and
								// "Info.xml".
								if (view.Type == ViewType.TableView)
								{
									if (file.Name.StartsWith(view.NamePrefix)) filesNames.Add(file.Name);
								}
								else
								{
									idx = file.Name.IndexOf('_');
									string name = string.Empty;
									if (idx > 0) name = file.Name.Substring(0, idx);
									if (view.NamePrefix.Contains(name) || (name == viewPref) || String.IsNullOrEmpty(name))
										filesNames.Add(file.Name);
								}
							}
						}
						return filesNames;
					}
					else return new List<string>();
				}
				else return new List<string>();
			}
			catch (Exception exception)
			{
				Messages.showException(exception);
				return null;
			}
		}

		/// <summary>
		/// Список видов класса.
		/// </summary>
		public static List<string> GetRemoteViews(IView view)
		{
			try
			{
				if (view.OwnerClass != null)
					return getSettingsFile(view.OwnerClass, view).ToNames().ToList();
				else return new List<string>();
			}
			catch (Exception exception)
			{
				Messages.showException(exception);
				return new List<string>();
			}
		}

		public static bool CheckRemoteFile(IView view)
		{
			try
			{
				// Falls back to the context's class; with neither OwnerClass nor Context set, the
				// resulting exception is caught and shown, and false is returned.
				Class cls = view.OwnerClass ?? view.Context.Class;
				if (cls != null)
				{
					ItemList viewsNames = getSettingsFile(cls, view);
					foreach (string viewName in viewsNames.ToNames())
						if (viewName == view.Name) return true;
					return false;
				}
				else return false;
			}
			catch (Exception exception)
			{
				Messages.showException(exception);
				return false;
			}
		}

		public static bool CheckLocalFile(IView view)
		{
			try
			{
				Class cls = view.OwnerClass ?? view.Context.Class;
				if (cls != null)
				{
					Domain org = INI.GetClassOrganisation(cls) ?? cls.Domain;
					// The organisation directory is tried first, then
					// settings\<class>\settings\view\ with no organisation; names must match
					// exactly.
					DirectoryInfo dir = new DirectoryInfo(INI.getUserSettingsPath(Path.Combine("settings", org.Id, cls.Id, SETTINGS_VIEW)));
					if (! dir.Exists)
						dir = new DirectoryInfo(INI.getUserSettingsPath(Path.Combine("settings", cls.Id, SETTINGS_VIEW)));
					if (dir.Exists)
					{
						FileInfo[] viewsFiles = dir.GetFiles();
						for (int i = 0; i < viewsFiles.Length; i++)
						{
							FileInfo file = viewsFiles[i];
							if (file.Name.EndsWith(".xml"))
								if (file.Name == view.Name) return true;
						}
						return false;
					}
					else return false;
				}
				else return false;
			}
			catch (Exception exception)
			{
				Messages.showException(exception);
				return false;
			}
		}

		/// <summary>
		/// Selects the .xml files of one class for a view, by the same rules as GetLocalViews but
		/// over the class's remote file list; idx is reassigned for each file before it is read.
		/// </summary>
		static ItemList br(Class c, IView view, int idx, string viewPref)
		{
			ItemList retList = new ItemList();
			foreach (File file in c.GetFiles(SETTINGS_VIEW))
			{
				if (file.Name.EndsWith(".xml"))
				{
					if (view.Type == ViewType.TableView)
					{
						if (file.Name.StartsWith(view.NamePrefix)) retList.Add(file);
					}
					else
					{
						idx = file.Name.IndexOf('_');
						string name = string.Empty;
						if (idx > 0) name = file.Name.Substring(0, idx);
						if (view.NamePrefix.Contains(name) || (name == viewPref) || String.IsNullOrEmpty(name))
							retList.Add(file);
					}
				}
			}
			return retList;
		}
	}
}
