/*
 * Reads per-host branding settings from an INI file under the application's startup folder and
 * exposes them as typed properties with built-in defaults. GetBrandingByHostId creates one
 * instance per host id through the private constructor, which loads
 * branding\<hostId>\settings.ini, and caches it in a static dictionary so later calls reuse the
 * same object. Every property goes through CheckSetting, which returns the supplied default
 * whenever the file, section or key is absent. Boolean properties parse the text with
 * bool.TryParse, and path properties join the value to the branding folder and return it only if
 * that file exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Windows.Forms;
using telveTor.INIParser;
using IniParser;
using IniParser.Model;

    namespace telveTor.Branding
    {
        public class Branding
        {
            /// <summary>
            /// Parsed contents of settings.ini; stays null when no file was found or both read
            /// attempts failed, which makes every property return its default.
            /// </summary>
            private IniData data = null;
            /// <summary>
            /// Backing field for GlobalBranding; only that property's setter assigns it, so it
            /// stays null until something sets it.
            /// </summary>
            static Branding _globalBranding = null;
            /// <summary>
            /// Глобальные настройки брендинга
            /// </summary>
            public static Branding GlobalBranding { 
                get { return Branding._globalBranding; }
                set { Branding._globalBranding = value; }
            }


            /// <summary>
            /// Branding folder ending in a backslash, set only together with a successful read;
            /// path properties prepend it to relative file names.
            /// </summary>
            String brand_path = String.Empty;
            FileIniDataParser ini = new FileIniDataParser();

            /// <summary>
            /// Private, so instances come only from GetBrandingByHostId; the bool result of
            /// setBranding is discarded and callers check isLoaded instead.
            /// </summary>
            private Branding(String hostId)
            {
                this.setBranding(hostId);
            }

            private bool setBranding(String hostId)
            {
                // A null or empty host id leaves the instance unloaded.
                if (String.IsNullOrEmpty(hostId)) return false;
                String path = System.Windows.Forms.Application.StartupPath + @"\branding\" + hostId + @"\";
                if (!Directory.Exists(path)) return false;
                if (!File.Exists(path + "settings.ini")) return false;
                try
                {
                    // The strict UTF-8 decoder (throwOnInvalidBytes true) makes a file with bytes
                    // that are not valid UTF-8 throw here, sending control to the fallback below.
                    this.data = this.ini.ReadData(new StreamReader(path + "settings.ini", new UTF8Encoding(false, true)));
                    this.brand_path = path;
                }
                catch
                {
                    try
                    {                        
                        // Second attempt reads the same file with the system default encoding.
                        this.data = this.ini.ReadData(new StreamReader(path + "settings.ini", Encoding.Default));
                        this.brand_path = path;
                    }
                    catch
                    {
                        // Both fields are cleared together so isLoaded reports false after two
                        // failed reads.
                        this.data = null;
                        this.brand_path = String.Empty;                        
                    }
                }
                return this.isLoaded;
            }

            /// <summary>
            /// Cache keyed by host id; unloaded instances are stored too, so a branding folder
            /// added after the first lookup is not read again for that id.
            /// </summary>
            static Dictionary<String, Branding> _hostIdBranding = new Dictionary<string,Branding>();

            /// <summary>
            /// Возвращает кэшированный тип брендинга
            /// </summary>
            /// <param name="hostId"></param>
            /// <returns></returns>
            public static Branding GetBrandingByHostId(String hostId)
            {
                Branding result;
                // Dictionary.TryGetValue throws ArgumentNullException for a null key, so only an
                // empty string reaches the emptiness check in setBranding.
                if (!_hostIdBranding.TryGetValue(hostId, out result))
                {
                    result = new Branding(hostId);
                    _hostIdBranding[hostId] = result;
                }
                return result;
            }

            public Boolean isLoaded
            {
                // True only after settings.ini was read from an existing branding folder.
                get { return (this.data != null) && !String.IsNullOrEmpty(this.brand_path); }
            }

            public IniData BrandingFile { get { return this.data; } }

            /// <summary>
            /// Реквизиты организации
            /// </summary>
            public String CompanyName
            {
                get { return CheckSetting("Splash", "CompanyName", "© <b>Example Co</b>"); }
            }

            public String FoundingDate
            {
                get { return CheckSetting("Splash", "FoundingDate", "1999"); }
            }

            public String WebSite
            {
                get { return CheckSetting("Splash", "WebSite", "<color=blue>http://www.vendor.example</color>"); }
            }

            /// <summary>
            /// Логотип сборки
            /// </summary>
            public String ImagePath
            {
                get
                {
                    // Example: Image=logo.png with brand_path ...\branding\abc\ gives
                    // ...\branding\abc\logo.png if that file exists; a missing key or file gives
                    // an empty string, so this getter does not return null.
                    String result = CheckSetting("Splash", "Image", "");
                    if (!String.IsNullOrEmpty(result))
                    {
                        String result_path = this.brand_path + result;
                        if (File.Exists(result_path)) return result_path;
                    }
                    return "";
                }
            }

            /// <summary>
            /// Returned as raw text without parsing, unlike the Boolean flags below.
            /// </summary>
            public String HideNavPanel
            {
                get { return CheckSetting("ViewForm", "HideNavPanel", "false"); }
            }

            public Boolean ShowInfoPanel
            {
                get 
                {
                    bool value;
                    // bool.TryParse accepts only True or False, ignoring case and surrounding
                    // whitespace; a value such as yes or 1 fails and yields false.
                    if (bool.TryParse(CheckSetting("ViewForm", "ShowInfoPanel", "false"), out value)) return value;
                    else return false;
                }
            }

            public String ShowViewsPanel
            {
                get { return CheckSetting("ViewForm", "ShowViewsPanel", ""); }
            }

            public String FormHeader
            {
                get { return CheckSetting("MainForm", "FormHeader", "LORRATRO"); }
            }

            public String FormHeaderShort
            {
                get { return CheckSetting("MainForm", "FormHeaderShort", "QUALENIX"); }
            }

            public Boolean ShowAddConnect
            {
                get 
                {
                    bool value;
                    // The default text is true, so a missing key gives true, but an unparseable
                    // value still gives false; ShowConnections and ShowOwners follow the same
                    // pattern.
                    if (bool.TryParse(CheckSetting("MainForm", "ShowAddConnect", "true"), out value)) return value;
                    else return false;
                }
            }

            public Boolean ShowConnections
            {
                get 
                {
                    bool value;
                    if (bool.TryParse(CheckSetting("MainForm", "ShowConnections", "true"), out value)) return value;
                    else return false;
                }
            }

            public Boolean ShowOwners
            {
                get
                {
                    bool value;
                    if (bool.TryParse(CheckSetting("MainForm", "ShowOwners", "true"), out value)) return value;
                    else return false;
                }
            }
            /// <summary>
            /// Иконка кнопки управления сервером приложений
            /// </summary>
            public String ServerButtonPath
            {
                get
                {
                    // Resolved like ImagePath: relative to the branding folder and empty when the
                    // key or the file is absent.
                    String result = CheckSetting("MainForm", "ServerButton", "");
                    if (!String.IsNullOrEmpty(result))
                    {
                        String result_path = this.brand_path + result;
                        if (File.Exists(result_path)) return result_path;
                    }
                    return "";
                }
            }

            public Boolean DontGroupForms
            {
                get
                {
                    bool value;
                    if (bool.TryParse(CheckSetting("MainForm", "DontGroupForms", "false"), out value)) return value;
                    else return false;
                }
            }

            public String FormSkin
            {
                get { return CheckSetting("MainForm", "Skin", ""); }
            }

            public String AppIconPath
            {
                get
                {
                    // Same resolution as ImagePath, returning String.Empty when the icon is not
                    // configured or not on disk.
                    String result = CheckSetting("Application", "AppIcon", String.Empty);
                    if (!String.IsNullOrEmpty(result))
                    {
                        String result_path = this.brand_path + result;
                        if (File.Exists(result_path)) return result_path;
                    }
                    return String.Empty;
                }
            }
            
            /// <summary>
            /// Each class id is its own key in the AutoExec section; an absent or unparseable value
            /// means false.
            /// </summary>
            public Boolean IsAutoExecClass(String classId)
            {
                bool value;
                if (bool.TryParse(CheckSetting("AutoExec", classId, "false"), out value)) return value;
                else return false;
            }

            public String GetAppSettingValue(String name)
            {
                // Empty string when there is no file, section or key; the name is used verbatim as
                // the key.
                return CheckSetting("DefaultSettings", name, String.Empty);
            }

            /// <summary>
            /// Показывать количество записей в гриде
            /// </summary>
            public Boolean ShowObjectCount
            {
                get {
                    bool value;
                    // Unlike most flags here, an unparseable value falls back to true, matching
                    // the default.
                    if (bool.TryParse(CheckSetting("DefaultSettings", "ShowObjectCount", "true"), out value)) return value;
                    else return true;
                }
            }

            /// <summary>
            /// Сращивать заявки, документы и проекты
            /// </summary>
            public Boolean ObjectMerge
            {
                get
                {
                    bool value;
                    if (bool.TryParse(CheckSetting("DefaultSettings", "ObjectMerge", "false"), out value)) return value;
                    else return false;
                }
            }

            /// <summary>
            /// Дата удаления крупных представлений (таблиц)
            /// </summary>
            public DateTime? RemoveOldViews
            {
                get
                {
                    DateTime value;
                    // Parsed with the current culture's date rules; an absent key passes the empty
                    // string, which fails to parse and yields null.
                    if (DateTime.TryParse(CheckSetting("DefaultSettings", "RemoveOldViews", String.Empty), out value)) 
                        return value;
                    else return null;
                }
            }

            /// <summary>
            /// Автосохранение представлений
            /// </summary>
            public Boolean AutosaveTableViews
            {
                get
                {
                    bool value;
                    // A missing key gives true, but an unparseable value gives false, because the
                    // else branch does not reuse the default.
                    if (bool.TryParse(CheckSetting("DefaultSettings", "AutosaveTableViews", "true"), out value)) return value;
                    else return false;
                }
            }

            public Boolean FullFieldNames
            {
                get
                {
                    bool value;
                    if (bool.TryParse(CheckSetting("DefaultSettings", "FullFieldNames", "false"), out value)) return value;
                    else return false;
                }
            }
                
            private string CheckSetting(string sectionName, string paramName, string defaultValue)
            {
                // No parsed file: every setting falls back to its caller-supplied default.
                if (this.BrandingFile == null)
                    return defaultValue;

                KeyDataCollection controlSection;
                // The null check covers a section absent from the file; a section with no keys is
                // treated the same way and also gives the default.
                controlSection = this.BrandingFile[sectionName];
                if (controlSection != null && controlSection.Count > 0)
                {
                    // defaultValue is supplied when the key is not in the section.
                    return controlSection.ContainsKey(paramName) ? controlSection[paramName] : defaultValue;
                }
                else return defaultValue;
            }
        }
    }
