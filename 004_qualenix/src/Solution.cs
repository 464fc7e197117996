/*
 * Manages the Visual Studio solution, driven through EnvDTE, in which class modules are edited as
 * C# projects. OpenModule opens or creates a solution in the temp folder, stores it in
 * ActiveSolution and adds one Project per chosen class to ProjectMap. ActiveSolution must be set
 * before any Project is built, because the Project constructor adds its .csproj to that solution.
 * The build handlers raise module versions before a build and, after it, copy outputs of
 * error-free projects into the class's bin folders. CloseAll, CloseClass and RemoveProject remove
 * map entries.
 */
namespace qualenix
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Reflection;
	using System.Xml;
	using System.Diagnostics;

	using EnvDTE;
	using EnvDTE80;
	public abstract class Solution
	{
		/// <summary>
		/// Open module projects keyed by class. OpenModule creates it lazily, so every other reader
		/// checks it for null first. A value can be a Project whose load failed, which leaves its
		/// Prj null.
		/// </summary>
		static Dictionary<Class, Project> ProjectMap;
		/// <summary>
		/// Assigned by OpenModule from the DTE. Project construction and IncreaseVersion read it.
		/// </summary>
		static EnvDTE.Solution ActiveSolution;
		/// <summary>
		/// Compared with EnvDTE Project.Kind so that the build handlers only match C# projects.
		/// </summary>
		const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		
		#region  ======== Static methods ===========================================
		
		/// <summary>
		/// извлечение файла ресурса проекта в файл
		/// </summary>
		/// <param name="resname">имя ресурса</param>
		/// <param name="filename">полное имя файла</param>
		public static bool Res2File(string resname, FileInfo filename)
		{
			// GetCallingAssembly resolves the resource in the assembly that called this overload.
			return Res2File(Assembly.GetCallingAssembly(), resname, filename);
		}
		public static bool Res2File(Assembly ass, string resname, FileInfo filename)
		{
			// The old target is deleted first, so a missing resource leaves no file behind and the
			// exception below names the resource.
			if (filename.Exists) filename.Delete();
			using (Stream s = ass.GetManifestResourceStream(resname)) {
				if (s == null) throw new Exception("Ресурс '" + resname + "' не найден!");
				
				using (FileStream fs = filename.Create()) {
					const int LENGTH = 104857;
					byte[] arr = new byte[LENGTH];
					int len;
					// Copies in buffer-sized chunks and stops after the first read that returns
					// fewer bytes than the buffer holds.
					do {
						len = s.Read(arr, 0, LENGTH);
						fs.Write(arr, 0, len);
					} while (len >= LENGTH);
					return true;
				}
			}
		}
		
		/// <summary>
		/// закрывает все проекты
		/// </summary>
		public static void CloseAll()
		{
			try {
				if (ProjectMap != null) {
					INI ini = Common.AddinINI;
					// The LAST section is rebuilt from scratch, with one entry for each class that
					// had a project open.
					ini.ClearSection("LAST");
					foreach (Project p in ProjectMap.Values) {
						if (p != null) {
							// Each project has its own try, so one failure does not stop the rest
							// from being recorded and disposed.
							try {
								ini.Write("LAST", p.cls.FullId, null);
								p.Dispose();
							} catch { }
						}
					}
					ProjectMap.Clear();
				}
				if (ActiveSolution != null && ActiveSolution.IsOpen) {
					ActiveSolution.Close(true);
				}
			} catch {}
		}
		
		/// <summary>
		/// закрытие проекта класса
		/// </summary>
		/// <param name="db">класс, проект которого необходимо закрыть</param>
		public static void CloseClass(Class db)
		{
			// Nothing happens when no module was ever opened or the class has no entry. The VS
			// project itself stays in the solution; only the folders are disposed and the entry is
			// dropped.
			if (db == null || ProjectMap == null) return;
			Project p;
			if (ProjectMap.TryGetValue(db, out p)) {
				p.Dispose();
				ProjectMap.Remove(db);
			}
		}
		
		/// <summary>
		/// Открытие модуля
		/// </summary>
		/// <param name="root">корневой класс</param>
		/// <param name="tree">если <c>true</c>, необходимо открыть модули всех классов, иначе только указанного</param>
		public static void OpenModule(StructureItem root, bool tree)
		{
			try {
				if (root == null) return;
				
				if (Common.Env_DTE == null) throw new Exception("Для работы с модулями классов необходима установка Microsoft Visual Studio!");
				
				if (ProjectMap == null) ProjectMap = new Dictionary<Class, Project>();
				
				ActiveSolution = Common.Env_DTE.Solution;
				
				string sln;
				// A Host root names the solution file directly. Any other item uses its host's
				// name plus .sln.
				if (root is Host) sln = root.Name; else sln = ((StructureItem)root.Host).Name + ".sln";

				if (!ActiveSolution.IsOpen) {
					// преведущее решение может быть закрыто не нами. Необходимо дополнительно проверить List<Class> Map.Keys
					CloseAll();
					string path = TempFiles.TempPath.ToUpper();
					try {
						System.IO.File.Delete(path + sln);
					} catch { }
					ActiveSolution.Create(path, sln);
					ActiveSolution.SaveAs(path + sln);
				}
				if (tree) {
					// Tree mode gathers every eligible class under root. A single candidate opens
					// without asking. Several go through a checkbox dialog whose choice is
					// remembered under MODULES plus the root Id, and a null result means the user
					// cancelled.
					ItemList list = new ItemList();
					FindProjects(root, ref list);
					if (list.Count == 0) {
						return;
					}
					object[] res;
					if (list.Count == 1) {
						res = list.ToArray();
					} else {
						res = Dialog.ShowCheckBox((System.Collections.ICollection)list, "Выберите проекты для загрузки", "MODULES" + root.Id);
					}
					if (res == null) return;
					// FindProjects already left out classes that are in the map, so Add meets no
					// duplicate key here. Classes without a modules folder are skipped.
					foreach (Class cls in res) {
						Dir moduleDir = cls.Dir.GetDir("modules");
						if (moduleDir != null)
							ProjectMap.Add(cls, new Project(moduleDir));
					}
				} else {
					// Only library classes (Admin level) without an open project are opened. Their modules
					// folder is created if absent.
					if (root is Class && ((Item)root).AccessLevel == AccessLevel.Admin 
					    && !ProjectMap.ContainsKey((Class)root)) {
						Project p = new Project(((Class)root).Dir.OpenOrCreateFolder("modules"));
						ProjectMap.Add((Class)root, p);
					}
				}
			} catch (Exception e) {
				Messages.showException(e);
			}
		}
		
		/// <summary>
		/// Acts only on Build and Rebuild All. A solution-scope build raises the version of every
		/// mapped module. Any other scope raises only modules whose VS project UniqueName matches a
		/// selected C# project.
		/// </summary>
		public static void BuildEvents_OnBuildBegin(vsBuildScope Scope, vsBuildAction Action)
		{
			if (Action != vsBuildAction.vsBuildActionBuild && Action != vsBuildAction.vsBuildActionRebuildAll ||
			    ProjectMap == null) return;
			if (Scope == vsBuildScope.vsBuildScopeSolution) {
				foreach (Project module in ProjectMap.Values)
				{
					if (module != null)
						module.IncreaseVersion(false);
				}
			} else {
				if (Common.Env_DTE == null)	return;
				foreach (EnvDTE.Project p in (Array)Common.Env_DTE.ActiveSolutionProjects) {
					if (p == null || p.Object == null || string.IsNullOrEmpty(p.Kind) || p.Kind != CSharpProjectKind) continue;
					string bld = p.UniqueName;
					foreach (Project module in ProjectMap.Values)
					{
						if (module != null && module.Prj != null && module.Prj.UniqueName == bld) {
							module.IncreaseVersion(false);
							// The search stops at the first module whose project has this
							// UniqueName.
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Uses the same scope rules as BuildEvents_OnBuildBegin but calls AfterSuccessBuild. A
		/// module counts as failed only when an Error List item names its project's UniqueName.
		/// </summary>
		public static void BuildEvents_OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
		{
			HashSet<string> projectsWithError = null;
			
			// Сначала дадим возможность ошибкам распространиться в рамках приложения
			// Иначе список будет пуст, даже если была заход_ошибка
			Application.DoEvents();
			
			if (Common.Env_DTE == null) return;
			
			ErrorList el = Common.Env_DTE.ToolWindows.ErrorList;
			
			try {
				if (el != null) {
					// The user's filters are saved, the list is switched to errors only while it
					// is read, and the filters are then restored. Defaults stand in when reading
					// the filters throws.
					bool sErrs = true, sWarns = false, sMsgs = false;
					try {
						// VC# вернет ошибку, если список пуст.
						sErrs = el.ShowErrors;
						sWarns = el.ShowWarnings;
						sMsgs = el.ShowMessages;
					} catch {}
					el.ShowErrors = true;
					el.ShowWarnings = false;
					el.ShowMessages = false;
					
					ErrorItems ei = el.ErrorItems;
					if (ei != null) {
						int count = ei.Count;
						// ErrorItems is indexed from 1. Each item read while only errors are shown
						// marks its project as failed.
						for (int i = 1; i <= count; i++) {
							ErrorItem eit = ei.Item(i);
							if (eit != null) {
								if (projectsWithError == null) projectsWithError = new HashSet<string>();
								projectsWithError.Add(eit.Project);
							}
						}
						// If any items were listed, the Errors filter stays on even when the user
						// had it off.
						sErrs = sErrs || count > 0;
					}
					try {
						el.ShowErrors = sErrs;
						el.ShowWarnings = sWarns;
						el.ShowMessages = sMsgs;
					} catch {}
				}
			} catch { }
			
			if (ProjectMap == null) return;
			
			if (Scope == vsBuildScope.vsBuildScopeSolution) {
				foreach (Project module in ProjectMap.Values)
				{
					if (module != null && module.Prj != null) {
						// A null set means no error items at all, so every loaded module is
						// treated as built.
						if (projectsWithError == null || !projectsWithError.Contains(module.Prj.UniqueName))
							module.AfterSuccessBuild();
					}
				}
			} else {
				foreach (EnvDTE.Project p in (Array)Common.Env_DTE.ActiveSolutionProjects) {
					if (p == null || p.Object == null || string.IsNullOrEmpty(p.Kind) || p.Kind != CSharpProjectKind) continue;
					string bld = p.UniqueName;
					// A project named in an error item is skipped before any module lookup.
					if (projectsWithError != null && projectsWithError.Contains(bld)) continue;
					foreach (Project module in ProjectMap.Values)
					{
						if (module != null && module.Prj != null && module.Prj.UniqueName == bld) {
							module.AfterSuccessBuild();
							break;
						}
					}
				}
			}
		}
		
		// ищем в классе и всех подклассах классы, для которых есть каталог с модулями
		static void FindProjects(StructureItem item, ref ItemList list)
		{
			// A class is added when it is Admin level, not yet in ProjectMap, flagged HasModule
			// and has a modules folder. A failing folder lookup is reported and that class
			// skipped, but its subclasses are still searched.
			Class cls = item as Class;
			if (cls != null && cls.AccessLevel == AccessLevel.Admin && !ProjectMap.ContainsKey(cls) && cls.HasModule) {
				try {
					if (cls.Dir.GetDir("modules") != null)
						list.Add(cls);
				} catch (Exception e) {
					Messages.showException(e, "При загрузке модуля", cls);
				}
			}
			// Recursion covers every subclass, whether or not the parent qualified.
			foreach (Class child in item.AllClasses)
			{
				FindProjects(child, ref list);
			}
		}
		
		/// <summary>
		/// Finds the map entry whose Prj is this same VS project object, drops it and removes the
		/// DEBUG flag that the Project constructor wrote. The Project is not disposed here.
		/// </summary>
		public static void RemoveProject(EnvDTE.Project vsProject)
		{
			if (vsProject.Object == null || ProjectMap == null) return;
			Class key = null;
			foreach (KeyValuePair<Class, Project> pair in ProjectMap) {
				Project p = pair.Value;
				if (p != null && p.Prj == vsProject) {
					key = pair.Key;
					break;
				}
			}
			if (key == null) return;
			ProjectMap.Remove(key);
			Common.DebugINI.RemoveValue("DEBUG", key.FullId);
		}
		#endregion  ======== Static methods =========================================
		
		/// <summary>
		/// Loads one class's modules folder as a C# project in ActiveSolution and, after builds,
		/// moves its outputs into the class's bin folders. The constructor catches and reports its
		/// own errors, so an instance can be left with Prj or location null.
		/// </summary>
		internal class Project : IDisposable
		{
			private const string MICROSOFT_SCHEMAS = "http://schemas.microsoft.com/developer/msbuild/2003";
			private const string PROPERTYGROUP =  "PropertyGroup";

			/// <summary>
			/// Layout under the class: bin/MajorVersion/ShortVersion holds built files, with a res
			/// subfolder for resources, and bin/ref holds referenced libraries. Each stays null
			/// when a folder cannot be opened or created.
			/// </summary>
			readonly Dir BinDir;
			readonly Dir RefDir;
			readonly Dir ResDir;
			readonly Dir ModuleDir;
			readonly Dir RootBinDir;

			public Class cls;
			public EnvDTE.Project Prj;
			readonly string dllName;
			/// <summary>
			/// Local disk folder that ModuleDir is unpacked into. The project is built there and
			/// its outputs are read from there.
			/// </summary>
			readonly DirectoryInfo location;
			
			readonly string newName = "";
			
			public Project(Dir m)
			{
				ModuleDir = m;
				try {
					cls = ((Item)m).Class;

					#region Это каталоги с бинарниками. В ref сохраняются библиотеки, которые на которые ожидаем зависимость по коду

					RootBinDir = ((QualenixItem)cls).Dir.OpenOrCreateFolder("bin");

					if (RootBinDir != null)
					{
						BinDir = RootBinDir.OpenOrCreateFolder(Utils.MajorVersion);
						RefDir = RootBinDir.OpenOrCreateFolder("ref");

						if (BinDir != null)
						{
							BinDir = BinDir.OpenOrCreateFolder(Utils.ShortVersion.ToString());
							if (BinDir != null)
								ResDir = BinDir.OpenOrCreateFolder("res");
						}
					}

					#endregion



					#region Имя проекта

					// Example: a class named Orders with Id 42 gives Orders-42 and Orders-42.dll,
					// before any change made by CorrectFileName.
					newName = Utils.CorrectFileName(cls.Name + "-" + cls.Id);
					dllName = newName + ".dll";

					#endregion



					// When this option is on and the parent's domain is Admin level, the parent
					// class's modules folder is copied over this class's folder first.
					if (Common.CheckParam("Модули/Сравнивать исходники при загрузке", false) 
					    && cls.Parent != null && cls.Parent.Domain.AccessLevel == AccessLevel.Admin) {
						Class parent = cls.Parent as Class;
						if (parent != null) {
							Dir templ = parent.Dir["modules"] as Dir;
							if (templ != null)
								templ.CopyTo(cls.Dir);
						}
					}

					location = ModuleDir.ServerToFolder();

					string projFile;

					#region Проверяем, загружался ли этот модуль в эту ОС-пользователь и т.д.
					
					// A null location means the module has no files yet. Init.cs and the .vsdoc
					// template are unpacked into the temp folder and saved into the module, and
					// the module is unpacked again. Otherwise stale bin and obj contents are
					// emptied.
					if (location == null) {
						
						projFile = newName + ".csproj";
						
						FileInfo fiInit = new FileInfo(Path.Combine(TempFiles.TempPath, "Init.cs"));
						Res2File("qualenix.Res.Init.cs", fiInit);
						fiInit.Refresh();
						
						if (!fiInit.Exists)
							throw new Exception("Не выделен из ресурса qualenix.Res.Init.cs");
						
						// сохранение тестируемого модуля в модуль, это инит.
						if (!ModuleDir.SaveFile(fiInit.FullName))
							throw new Exception("Не сохранен в модуль " + fiInit.FullName);
						
						fiInit = new FileInfo(Path.Combine(TempFiles.TempPath, projFile));
						Res2File("qualenix.Res.Template.csproj", fiInit);
						fiInit.Refresh();
						if (!fiInit.Exists)
							throw new Exception("Не выделен из ресурса qualenix.Res.Template.csproj");
						
						fiInit = new FileInfo(TempFiles.TempPath + ".vsdoc");
						Res2File("qualenix.Res.Template.vsdoc", fiInit);
						fiInit.Refresh();
						if (!fiInit.Exists)
							throw new Exception("Не выделен из ресурса qualenix.Res.Template.vsdoc");
						
						if (!ModuleDir.SaveFile(fiInit.FullName))
							throw new Exception("Не сохранен в модуль " + fiInit.FullName);
						
						location = ModuleDir.ServerToFolder();
					} else ClearBinAndDebugDir(location);
					
					#endregion

					#region Файлы из модуля сохранены в каталог
					
					// The most recently written .csproj in the folder is reused. If none exists,
					// Init.cs and a template project named after newName are written straight into
					// the folder.
					FileInfo proj = location != null ? findProj(newName, location) : null;
					
					if (proj == null || !proj.Exists) {
						projFile = newName + ".csproj";
						if (location == null) throw new Exception("location == null");
						
						proj = new FileInfo(Path.Combine(location.FullName, projFile));
						Res2File("qualenix.Res.Init.cs", new FileInfo(Path.Combine(location.FullName, "Init.cs")));
						Res2File("qualenix.Res.Template.csproj", proj);
					} else {
						projFile = proj.Name;
						// A project file with another name is copied to the expected name, its
						// .user file is deleted and the matching dll in BinDir is renamed. If any
						// step throws, projFile keeps the old name.
						if (!projFile.Equals(newName + ".csproj", StringComparison.OrdinalIgnoreCase)) {
							try {
								System.IO.File.Copy(proj.FullName, Path.Combine(proj.Directory.FullName, newName + ".csproj"), true);
								System.IO.File.Delete(proj.FullName + ".user");
								if (BinDir == null) throw new Exception("BinDir == null");
								File f = BinDir.Files[proj.Name.Replace(".csproj", ".dll").ToLower()] as File;
								if (f != null) f.Name = newName + ".dll";
								projFile = newName + ".csproj";
								proj = new FileInfo(Path.Combine(proj.Directory.FullName, projFile));
							} catch { }
						}
					}
					// Writes AssemblyInfo.cs only when it is missing. An existing file stays
					// unchanged until a build calls IncreaseVersion(false).
					IncreaseVersion(true);
					
					#endregion
					
					#region Добавление ссылок на модули (пока жестко, на главные)

					var xmlDoc = new XmlDocument();
					// A null XmlResolver stops the loader from fetching external DTDs or entities.
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(proj.FullName);

					// forceNew puts a missing DoNotCopyLocalIfInGac into a new PropertyGroup
					// appended to the root, not into the first existing group.
					var isChanged = AddPropertyToPropertyGroup(xmlDoc, "DoNotCopyLocalIfInGac", true, forceNew: true);

					// A name is removed once some Reference Include starts with it. The names that
					// remain get new Reference elements.
					var references = new List<string> { "ixreTra", "qualenixXML", "telveTor" };

					// Only the first ItemGroup is examined and extended, because the loop breaks
					// after it either way. Example: if that group holds only a telveTor reference,
					// ixreTra and qualenixXML are appended with HintPath
					// ..\ixreTra\bin\ixreTra.dll and ..\qualenixXML\bin\qualenixXML.dll.
					foreach (XmlElement itemGroupElement in xmlDoc.DocumentElement.SelectNodes("*"))
					{
						if (references.Count == 0)
							break;

						if (itemGroupElement.Name != "ItemGroup")
							continue;

						foreach (XmlElement childElement in itemGroupElement.SelectNodes("*"))
						{
							if (references.Count == 0)
								break;

							if (childElement.Name != "Reference")
								continue;

							var reference = childElement.GetAttribute("Include");

							foreach (var expected in references)
							{
								if (reference.StartsWith(expected))
								{
									// The break right after Remove ends the enumeration before it
									// can continue over the changed list.
									references.Remove(expected);
									break;
								}
							}
						}

						if (references.Count <= 0)
							break;

						foreach (var notfound in references)
						{
							// Created in the MSBuild namespace, so the element matches the
							// project's default namespace and is not written with an empty xmlns.
							var newelem = xmlDoc.CreateElement("Reference", MICROSOFT_SCHEMAS);
							itemGroupElement.AppendChild(newelem);
							newelem.SetAttribute("Include", notfound + ", Version=0.0.0.0, Culture=neutral, processorArchitecture=MSIL");

							CreateElementAndSetInnerText(xmlDoc, newelem, "SpecificVersion", "False");
							CreateElementAndSetInnerText(xmlDoc, newelem, "HintPath", @"..\" + notfound + @"\bin\" + notfound + ".dll");
							CreateElementAndSetInnerText(xmlDoc, newelem, "Private", "False");
						}

						isChanged = true;

						break;
					}

					// The file is saved only when something changed. findProj picks project files
					// by write time.
					if (isChanged)
						xmlDoc.Save(proj.FullName);
					
					#endregion
					
					// The returned VS project is what the build handlers match by UniqueName.
					Prj = ActiveSolution.AddFromFile(proj.FullName, false);
					
					// RemoveProject deletes this DEBUG entry again.
					Common.DebugINI.Write("DEBUG", cls.FullId, true);
					INI ini = Common.AddinINI;

					xmlNode list0 = ini.Root;
					if (list0 == null) throw new Exception("addinIni.Root == null");
					xmlElement list = list0.SelectSingleNode("SECTION[@name = 'RECENTLY']/VAL[@name = '"
					                                      + cls.FullId + "']") as xmlElement;
					// An existing RECENTLY entry for the class is repositioned using the node
					// returned by the last() query instead of being written again.
					if (list != null) {
						xmlNode nod = list0.SelectSingleNode("qualenix:last(SECTION[@name = 'RECENTLY']/VAL)");
						if (nod != null) list.InsertAfter(nod);
					} else {
						xmlNodeList lst = list0.SelectNodes("SECTION[@name = 'RECENTLY']/VAL");
						// Drops the oldest entries until nine remain, so the list holds ten after
						// the write. Example: with 12 entries, three are removed.
						while (lst.Count >= 10) {
							lst[0].Remove();
							// Both the DOM node and the cached entry go, so lst.Count shrinks and
							// the loop ends.
							lst.RemoveAt(0);
						}
						ini.Write("RECENTLY", cls.FullId, cls.ToString(), 0);
						ini.Write("RECENTLY", cls.FullId, cls.FullLabel, 1);
					}
					
					Prj.ProjectItems.AddFromFile(Path.Combine(proj.DirectoryName, "AssemblyInfo.cs"));
					// Computed once: the running assembly's folder with a trailing backslash. It
					// serves as the reference path and locates the debug start program.
					if (qualenix_location.Length == 0)
						qualenix_location = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + @"\";
					setProp("ReferencePath", qualenix_location);
					setProp("AssemblyName", newName);
					// setProp2 writes to every build configuration. StartArguments is also set at
					// project level.
					setProp2("StartProgram", qualenix_location + @"qualenix.wrapper32.exe");
					setProp2("StartArguments", "debug");
					setProp("StartArguments", "debug");
					setProp2("StartAction", 1);
				} catch (Exception e) {
					Messages.showException(e, "При загрузке модуля", cls);
				}
			}

			/// <summary>
			/// Добавляет или изменяет в PropertyGroup значение параметра для *.csproj
			/// </summary>
			/// <param name="doc">xml-документ *.csproj</param>
			/// <param name="propName">имя параметра в PropertyGroup</param>
			/// <param name="value">значение параметра</param>
			/// <param name="forceNew">принудительно создается новая группа свойств</param>
			private bool AddPropertyToPropertyGroup(XmlDocument doc, string propName, object value, bool forceNew = false)
			{
				// Returns true only when the document was changed. It returns false for a missing
				// document, an empty name, a null value, or a value equal to the stored text.
				if (doc?.DocumentElement == null ||
					string.IsNullOrEmpty(propName) ||
					value == null)
					return false;

				// MSBuild elements sit in the root's default namespace, so XPath needs a prefix
				// bound to it; unprefixed names would match nothing.
				var nsmgr = new XmlNamespaceManager(doc.NameTable);
				nsmgr.AddNamespace("ns", doc.DocumentElement.NamespaceURI);

				var propsNodes = doc.DocumentElement.SelectNodes($"ns:{PROPERTYGROUP}/ns:{propName}", nsmgr);

				XmlNode propNode;

				// Only the first property of that name is updated.
				if (propsNodes.Count != 0)
				{
					propNode = propsNodes[0];
				}
				else
				{
					XmlNode propsGroupNode;

					if (forceNew)
					{
						propsGroupNode = doc.CreateElement(PROPERTYGROUP, doc.DocumentElement.NamespaceURI);
						doc.DocumentElement.AppendChild(propsGroupNode);
					}
					else
					{
						// Without forceNew the property goes into the first PropertyGroup, and
						// nothing is added when the project has none.
						propsGroupNode = doc.DocumentElement.SelectSingleNode($"ns:{PROPERTYGROUP}", nsmgr);

						if (propsGroupNode == null)
							return false;
					}

					propNode = doc.CreateElement(propName, doc.DocumentElement.NamespaceURI);
					propsGroupNode.AppendChild(propNode);
				}

				var convertedValue = Utils.ObjectToString(value);

				if (propNode.InnerText == convertedValue)
					return false;

				propNode.InnerText = convertedValue;

				return true;
			}

			private static void CreateElementAndSetInnerText(XmlDocument xmlDoc, XmlElement parent, string name, string innerText)
			{
				var newelem = xmlDoc.CreateElement(name, MICROSOFT_SCHEMAS);
				parent.AppendChild(newelem);
				newelem.InnerText = innerText;
			}
			
			static void ClearBinAndDebugDir(DirectoryInfo ModulesDir)
			{
				ClearDir(ModulesDir, "bin");
				ClearDir(ModulesDir, "obj");
			}
			
			/// <summary>
			/// GetDirectories with this pattern matches only direct children named path. Their
			/// files and subfolders are deleted, but the folders themselves remain.
			/// </summary>
			static void ClearDir(DirectoryInfo parentDir, string path)
			{
				DirectoryInfo[] binDirs = parentDir.GetDirectories(path);
				if (binDirs != null)
					foreach (DirectoryInfo f in binDirs) {
						foreach (FileInfo t in f.GetFiles()) {
							t.Delete();
						}
						foreach (DirectoryInfo t in f.GetDirectories()) {
							t.Delete(true);
						}
					}
			}
			
			/// <summary>
			/// Releases only the ref, res and root bin folders.
			/// </summary>
			public void Dispose()
			{
				if (RefDir != null) RefDir.Dispose();
				if (ResDir != null) ResDir.Dispose();
				if (RootBinDir != null) RootBinDir.Dispose();
			}
			
			/// <summary>
			/// Rewrites AssemblyInfo.cs from the resource template, then deletes bin and obj. With
			/// is_only_create, an existing file is left untouched. All errors are swallowed, so a
			/// null location just skips the update.
			/// </summary>
			internal void IncreaseVersion(bool is_only_create)
			{
				try {
					string ver = null;
					FileInfo ainfo = new FileInfo(Path.Combine(location.FullName, "AssemblyInfo.cs"));
					
					if (ainfo.Exists) {
						if (is_only_create) return;
						
						// An editor window holding the file is saved and closed first, so the
						// version read below includes unsaved edits.
						if (Common.Env_DTE != null && Common.Env_DTE.ItemOperations.IsFileOpen(ainfo.FullName, null)) {
							ProjectItem pi = ActiveSolution.FindProjectItem(ainfo.FullName);
							if (pi != null) {
								EnvDTE.Window w = pi.Open(EnvDTE.Constants.vsViewKindTextView);
								if (w != null) w.Close(vsSaveChanges.vsSaveChangesYes);
							}
						}
						using (StreamReader sr = new StreamReader(ainfo.FullName))
						{
							string line;
							foreach (string line1 in sr.ReadToEnd().Split('\n'))
							{
								line = line1;
								if (line.Contains("AssemblyVersion")) {
									int first = line.IndexOf('(') + 2;
									int last = line.IndexOf(')') - 1 - first;
									ver = line.Substring(first, last);
									break;
								}
							}
						}
					}
					if (ver != null && ver.LastIndexOf('.') > -1) {
						// A version from the same day as Utils.Version keeps its day part and gets
						// a build at least the current one. File build 5 with current build 3
						// becomes 6; file build 2 with current build 3 becomes 3. A version from
						// another day is dropped in favour of Utils.Version.
						if (Utils.GetDayVersion(ver) == Utils.GetDayVersion(Utils.Version)) {
							int lastBuild; int.TryParse(Utils.Version.Substring(Utils.Version.LastIndexOf('.') + 1), out lastBuild);
							int newBuild; int.TryParse(ver.Substring(ver.LastIndexOf('.') + 1), out newBuild);
							if (newBuild < lastBuild)
								newBuild = lastBuild;
							else
								newBuild++;
							ver = Utils.GetDayVersion(ver).Replace("*", newBuild.ToString());
						} else ver = null;
					}
					if (ver == null || ver.Trim().Length == 0) ver = Utils.Version;

					System.IO.File.Delete(ainfo.FullName);
					// The template's placeholders are filled with the project name, the class
					// hint, the current year and the version.
					string text = Properties.Resources.AssemblyInfo;
					text = text.Replace("#name#", newName);
					text = text.Replace("#description#", cls.Hint);
					text = text.Replace("#year#", DateTime.Now.Year.ToString());
					text = text.Replace("#version#", ver);
					using (StreamWriter sw = System.IO.File.CreateText(ainfo.FullName)) {
						sw.Write(text);
						sw.Close();
					}
					// Deleting bin and obj leaves no output built with the previous version.
					DirectoryInfo outLoc = new DirectoryInfo(Path.Combine(location.FullName, "bin"));
					if (outLoc.Exists) outLoc.Delete(true);
					outLoc = new DirectoryInfo(Path.Combine(location.FullName, "obj"));
					
					if (outLoc.Exists) outLoc.Delete(true);
				} catch { }
			}
			
			/// <summary>
			/// Compared in lower case against output file names and output subfolder names, which
			/// are skipped on a match.
			/// </summary>
			static readonly List<string> ref_excludes = new List<string>(new string[] {
			                                                               "es", "ja", "ru", "en", "fr", "de", "ua",
			                                                               "galvetix.dll", "ixretra.dll",
			                                                               "odaxml.dll", "telvetor.dll",
			                                                               "odavisual.dll"});

			/// <summary>
			/// Runs only for a project without build errors. It returns before touching the server
			/// when the dll is in none of bin, bin\debug or bin\release.
			/// </summary>
			internal void AfterSuccessBuild()
			{
				try {
					// двойная проверка наличия библиотеки, которая и была куда-то скомпилирована
					FileInfo newDll = new FileInfo(Path.Combine(location.FullName, "bin", dllName));
					if (!newDll.Exists) {
						newDll = new FileInfo(Path.Combine(location.FullName, "bin\\debug", dllName));
						if (!newDll.Exists) {
							newDll = new FileInfo(Path.Combine(location.FullName, "bin\\release", dllName));
							if (!newDll.Exists)
								return;
						}
					}
					FileInfo[] binAssemblys = newDll.Directory.GetFiles();
					// Old binaries are removed before new ones are saved. The root bin folder is
					// kept when its item type is a library root.
					if (RootBinDir.Part.ItemType != ItemType.RootDir_Lib
					    && RootBinDir.Part.ItemType != ItemType._TEMPLATE_RootDir_Lib) RootBinDir.Remove();
					BinDir.Remove();
					RefDir.Remove();
					
					// если разные версии одного модуля в одном проекте, одним лишь идентификатотром не обойтись
					// достаточно кэшированного директоря (fileNameNoExt)

					List<string> copyedFile = new List<string>();
					// После замены идентификаторов файлов, добавленных в проект извне, неверно
					// срабатывает BaseLib.Dir.OpenOrCreateFolder(identifier).
					// Иначе работает. Поэтому вместо
					// BinDir.OpenOrCreateFolder(identifier),
					// следует использовать
					// BinDr.OpenOrCreateFolder(Assembly.ReflectionOnlyLoadFrom(name).GetName.Version.Revision.ToString)!!
					Dir dddd = null;
					
					// The project dll and any file containing the class Id go to BinDir: dlls into
					// a subfolder named by FilePrivatePart, other files are collected for later.
					// Every other dll goes to RefDir under a subfolder named by its FileVersion.
					foreach (FileInfo item in binAssemblys) {
						if (ref_excludes.Contains(item.Name.ToLower())) continue;
						if (item.Name == newDll.Name || item.Name.Contains(BinDir.Class.Id)) {	// сайты с используемыми библиотеками, как правило
							// сохраняются в ресурсах с идентификатором класса
							if (item.Extension == ".dll") {
								FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(item.FullName);
								dddd = BinDir.OpenOrCreateFolder(verInfo.FilePrivatePart.ToString());
								if (dddd != null)
									dddd.SaveFile(item.FullName);
							} else copyedFile.Add(item.FullName);
						} else if (item.Extension == ".dll") {
							FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(item.FullName);
							if (verInfo != null) {
								Dir versionedRef = RefDir.OpenOrCreateFolder(verInfo.FileVersion);
								if (versionedRef == null) throw new Exception("versionedRef == null");
								versionedRef.SaveFile(item.FullName);
							} else RefDir.SaveFile(item.FullName);
						}
					}
					// копирование файлов с версией dll, на которые ссылается dll проекта, потому что
					// есть класс данных, идентификатор которого неизвестен при компиляции и
					// доступен только во время работы приложения
					if (dddd != null) {
						// Collected files go to the last versioned folder created in the loop. No
						// folder is available when no matching dll was found.
						foreach (string item in copyedFile) {
							dddd.SaveFile(item);
						}
					}
					
					// Files in non-excluded output subfolders are saved only where RefDir.GetDir
					// returns a folder of the same name.
					foreach (DirectoryInfo dir in newDll.Directory.GetDirectories()) {
						if (ref_excludes.Contains(dir.Name.ToLower())) continue;
						foreach (FileInfo rdll in dir.GetFiles()) {
							if (ref_excludes.Contains(rdll.Name.ToLower())) continue;
							Dir _ref = RefDir.GetDir(dir.Name);
							if (_ref != null) _ref.SaveFile(rdll.FullName);
						}
					}
				} catch { }
				// This second try still uploads sources from location and refreshes resources even
				// when copying binaries failed.
				try {
					ModuleDir.FolderToServer(location);
					
					if (ResDir == null) throw new Exception("ResDir == null");
					ResDir.Remove();
					// The res folder is emptied, refilled from the module's own res folder, and
					// then the class is saved.
					ResDir.Reset();
					
					Dir res = ModuleDir.GetDir("res");
					if (res != null) res.CopyTo(BinDir);
					
					ModuleDir.Class.Save();
				} catch {}
			}
			
			/// <summary>
			/// Static cache of likely indexes, shared by all projects. An index is used only when
			/// the property found there has the expected name; otherwise the collection is searched
			/// by name.
			/// </summary>
			static Dictionary<string, int> numprops = null;
			void setProp(EnvDTE.Properties props, string name, object val)
			{
				if (numprops == null)
					numprops = new Dictionary<string, int> { {"ReferencePath", 14},
						{"AssemblyName", 59},
						{"StartProgram", 21},
						{"StartAction", 48},};

				int num;
				if (numprops.TryGetValue(name, out num)) {
					EnvDTE.Property pr = props.Item(num);
					if (pr.Name == name) {
						if (pr.Value.ToString() != val.ToString())
							pr.Value = val;
						return;
					}
				}
				// An equal value ends this search without writing, but control falls through to
				// the project-level search below, which may then set a project property of the
				// same name.
				foreach (EnvDTE.Property pr in props) {
					if (pr.Name == name) {
						if (pr.Value.ToString() == val.ToString())
							break;
						pr.Value = val;
						return;
					}
				}
				foreach (EnvDTE.Property pr in Prj.Properties) {
					if (pr.Name == name) {
						if (pr.Value.ToString() == val.ToString())
							break;
						pr.Value = val;
						return;
					}
				}
			}
			void setProp(string name, object val) { setProp(Prj.Properties, name, val); }
			void setProp2(string name, object val)
			{
				foreach (EnvDTE.Configuration cfg in Prj.ConfigurationManager) {
					setProp(cfg.Properties, name, val);
				}
			}
			
			/// <summary>
			/// Ищет последний по времени записи файл проекта (*.csproj)
			/// </summary>
			static FileInfo findProj(string proj_name, DirectoryInfo d)
			{
				// Returns the most recently written .csproj in the folder, or null when there is
				// none.
				FileInfo res = null;
				foreach (FileInfo file in d.GetFiles("*.csproj")) {
					if (res == null || res.LastWriteTime < file.LastWriteTime)
						res = file;
				}
				return res;
			}
		}
		
		/// <summary>
		/// Empty until the first Project constructor fills it.
		/// </summary>
		static string qualenix_location = "";
	}
}
