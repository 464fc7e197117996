using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.BandedGrid;
using qualenix.core;

namespace qualenix
{
    /// <summary>
    /// Program-wide state and services of the desktop client: the connection, the main window,
    /// the user's options, opening controls in forms, running files and finding items.
    /// </summary>
    public static class Common
    {
        private static CoreMode _mode;
        private static INI _settingsIni, _autoExecIni, _debugIni, _addinIni, _layoutIni;
        private static readonly Dictionary<string, List<CoreInit>> _fileExtMap = new Dictionary<string, List<CoreInit>>();
        private static bool _dteChecked;
        private static EnvDTE80.DTE2 _dte;
        private static EnvDTE.BuildEvents _buildEvents;

        /// <summary>
        /// Section of SettingsINI holding the options that CheckParam reads.
        /// </summary>
        private const string PARAMS = "PARAMS";

        #region State
        /// <summary>
        /// The current connection; the same as ItemFactory.Connection.
        /// </summary>
        public static Connection Connection
        {
            get { return ItemFactory.Connection; }
            set { ItemFactory.Connection = value; }
        }

        /// <summary>
        /// The main window; modal dialogs and opened forms belong to it.
        /// </summary>
        public static Form MainForm { get; set; }

        /// <summary>
        /// Marshals calls from background threads to the UI thread (the main window).
        /// </summary>
        public static ISynchronizeInvoke SynchronizeObject { get; set; }

        /// <summary>
        /// The program's mode; it is the connection's CoreMode, which the core reads.
        /// </summary>
        public static CoreMode Mode
        {
            get { return Connection != null ? Connection.CoreMode : _mode; }
            set
            {
                _mode = value;
                if (Connection != null) Connection.CoreMode = value;
            }
        }

        /// <summary>
        /// Set when the program is being closed for good (exit or restart), so closing asks nothing.
        /// </summary>
        public static bool ShutDown { get; set; }

        public static readonly DateTime StartTime = DateTime.Now;

        /// <summary>
        /// Text colour of inactive things: hidden columns, empty filters, read-only headers.
        /// </summary>
        public static Color ForeColorInactive
        {
            get { return SystemColors.GrayText; }
        }
        #endregion

        #region Settings
        /// <summary>
        /// The user's options, section PARAMS, keyed by path, e.g. "Вид/Крупные иконки в проводнике".
        /// </summary>
        public static INI SettingsINI { get { return _settingsIni ?? (_settingsIni = new INI("Settings")); } }

        /// <summary>
        /// Start classes chosen to run at start-up (section AUTOEXEC).
        /// </summary>
        public static INI AutoExecIni { get { return _autoExecIni ?? (_autoExecIni = new INI("AutoExec")); } }

        /// <summary>
        /// Classes whose modules are debugged (section DEBUG).
        /// </summary>
        public static INI DebugINI { get { return _debugIni ?? (_debugIni = new INI("Debug")); } }

        /// <summary>
        /// Module projects last open and recently open in Visual Studio (sections LAST, RECENTLY).
        /// </summary>
        public static INI AddinINI { get { return _addinIni ?? (_addinIni = new INI("Addin")); } }

        private static INI LayoutIni { get { return _layoutIni ?? (_layoutIni = new INI(@"form\Layout")); } }

        /// <summary>
        /// The option at path, or def when it was never set. An unknown option is stored with its
        /// default, so the options dialog lists it.
        /// </summary>
        public static bool CheckParam(string path, bool def = true)
        {
            string val = SettingsINI.ReadString(PARAMS, path, null);
            if (val == null)
            {
                SettingsINI.Write(PARAMS, path, def);
                return def;
            }
            return Utils.StringToBool(val, def);
        }

        public static void SaveSetting(string path, bool value)
        {
            SettingsINI.Write(PARAMS, path, value);
        }

        /// <summary>
        /// Forgets every option, so each reads its default again.
        /// </summary>
        public static void ResetSettings()
        {
            SettingsINI.ClearSection(PARAMS);
        }

        private static string LayoutKey(Form form)
        {
            QualenixForm qf = form as QualenixForm;
            string key = qf != null ? qf.ControlType : null;
            return string.IsNullOrEmpty(key) ? (string.IsNullOrEmpty(form.Name) ? form.GetType().Name : form.Name) : key;
        }

        /// <summary>
        /// Restores the size and place the kind of form had when last closed.
        /// </summary>
        public static void LoadFormLayout(Form form)
        {
            if (form == null || form.IsDisposed) return;
            string key = LayoutKey(form);
            int w = LayoutIni.ReadInt(key, "W", 0), h = LayoutIni.ReadInt(key, "H", 0);
            if (w <= 0 || h <= 0 || form.WindowState != FormWindowState.Normal || form.Dock == DockStyle.Fill) return;
            form.Size = new Size(w, h);
            if (form.MdiParent == null && !form.Visible)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new Point(LayoutIni.ReadInt(key, "L", form.Left), LayoutIni.ReadInt(key, "T", form.Top));
            }
        }

        /// <summary>
        /// Remembers the size and place of a free (not maximized, not docked) form for its kind.
        /// </summary>
        public static void SaveFormLayout(Form form)
        {
            if (form == null || form.WindowState != FormWindowState.Normal || form.Dock == DockStyle.Fill) return;
            string key = LayoutKey(form);
            LayoutIni.Write(key, "W", form.Width);
            LayoutIni.Write(key, "H", form.Height);
            LayoutIni.Write(key, "L", form.Left);
            LayoutIni.Write(key, "T", form.Top);
        }
        #endregion

        #region Look
        /// <summary>
        /// The skin of the main window, empty without one.
        /// </summary>
        public static string SkinName
        {
            get
            {
                IMainForm mf = MainForm as IMainForm;
                return mf != null ? mf.getSkinName() ?? string.Empty : string.Empty;
            }
        }

        public static BarAndDockingController BarAndDockingController
        {
            get
            {
                IMainForm mf = MainForm as IMainForm;
                return mf != null ? mf.getBarAndDockingController() : null;
            }
        }

        /// <summary>
        /// Gives the control and everything in it the main window's skin.
        /// </summary>
        public static void SetStyle(Control control)
        {
            if (control == null || control.IsDisposed || MainForm == null || control == MainForm) return;
            string skin = SkinName;
            SetStyle(control, skin);
        }

        private static void SetStyle(Control control, string skin)
        {
            DevExpress.LookAndFeel.ISupportLookAndFeel laf = control as DevExpress.LookAndFeel.ISupportLookAndFeel;
            if (laf != null && laf.LookAndFeel != null)
            {
                laf.LookAndFeel.UseDefaultLookAndFeel = string.IsNullOrEmpty(skin);
                laf.LookAndFeel.SkinName = skin;
            }
            foreach (Control c in control.Controls) SetStyle(c, skin);
        }

        /// <summary>
        /// Shows every band of the view again (a band dragged off the header is only hidden).
        /// </summary>
        public static void RestoreBands(BandedGridView view)
        {
            if (view == null) return;
            foreach (GridBand band in view.Bands) RestoreBand(view, band);
        }

        public static void RestoreBand(BandedGridView view, GridBand band)
        {
            if (band == null) return;
            band.Visible = true;
        }

        /// <summary>
        /// Ends any wait cursor, e.g. before a dialog waits for the user.
        /// </summary>
        public static void ResetWaitCursor()
        {
            Cursor.Current = Cursors.Default;
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Shows the main window's ready text in its status bar.
        /// </summary>
        public static void SetStatusText()
        {
            IMainForm mf = MainForm as IMainForm;
            if (mf != null) mf.SetStatusText(null);
        }

        /// <summary>
        /// Text such as "2024-05" of a date pack mask in words: "2024 г.", "май 2024 г.",
        /// "2 кв. 2024 г." or the date itself.
        /// </summary>
        public static string DateMaskToString(string mask)
        {
            if (string.IsNullOrEmpty(mask)) return mask;
            int q = mask.IndexOf('Q');
            if (q > 0 && q + 1 < mask.Length) return mask[q + 1] + " кв. " + mask.Substring(0, 4) + " г.";
            DateTime dt;
            switch (mask.Length)
            {
                case 4:
                    return mask + " г.";
                case 7:
                    return DateTime.TryParse(mask + "-01", out dt) ? Utils.GetMonthYearText(dt) : mask;
                default:
                    return DateTime.TryParse(mask, out dt) ? dt.ToShortDateString() : mask;
            }
        }
        #endregion

        #region Forms
        /// <summary>
        /// Shows the control in a form of the main window and returns the form: a form is shown
        /// itself, a hosted control's form is brought up, any other control gets a new QualenixForm.
        /// </summary>
        public static Form OpenForm(Control ctrl)
        {
            return OpenForm(ctrl, null);
        }

        public static Form OpenForm(Control ctrl, string name)
        {
            Form form = ctrl as Form;
            if (form == null)
            {
                QualenixControl qc = ctrl as QualenixControl;
                form = qc != null && qc.HostForm != null ? qc.HostForm : new QualenixForm(ctrl);
            }
            if (!string.IsNullOrEmpty(name)) form.Name = name;
            if (MainForm != null && MainForm.IsMdiContainer && form.MdiParent == null && !form.Modal && !form.TopMost)
                form.MdiParent = MainForm;
            form.Show();
            IMainForm mf = MainForm as IMainForm;
            if (mf != null) mf.setActiveQualenixForm(form);
            else form.Activate();
            return form;
        }

        public static Form ShowXml(string xml, string caption)
        {
            return Dialog.ShowXml(xml, caption);
        }

        /// <summary>
        /// Shows the object's properties in a form.
        /// </summary>
        public static Form ShowProperty(object obj)
        {
            QualenixControl ctrl = new QualenixControl { Text = "Свойства" };
            ctrl.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = obj });
            return OpenForm(ctrl);
        }

        /// <summary>
        /// The class an object edited in a property grid belongs to.
        /// </summary>
        public static Class ClassOfObject(object obj)
        {
            Class cls = obj as Class;
            if (cls != null) return cls;
            Item item = obj as Item;
            if (item != null) return item.Class;
            PropertyItem prop = obj as PropertyItem;
            return prop != null ? prop.Class : null;
        }
        #endregion

        #region Files
        /// <summary>
        /// Modules registered for a file extension (lower case, with its dot).
        /// </summary>
        public static Dictionary<string, List<CoreInit>> FileExtMap
        {
            get { return _fileExtMap; }
        }

        /// <summary>
        /// Registers the module as a handler of the extensions, e.g. "xls" or ".xls".
        /// </summary>
        public static void RegFileExtention(CoreInit init, params string[] ext)
        {
            if (init == null || ext == null) return;
            foreach (string e in ext)
            {
                if (string.IsNullOrEmpty(e)) continue;
                string key = (e.StartsWith(".") ? e : "." + e).ToLower();
                List<CoreInit> list;
                if (!_fileExtMap.TryGetValue(key, out list)) _fileExtMap.Add(key, list = new List<CoreInit>());
                if (!list.Contains(init)) list.Add(init);
            }
        }

        /// <summary>
        /// Filter of the open-file dialog: all files, then each registered extension.
        /// </summary>
        public static string FileFilters
        {
            get
            {
                StringBuilder sb = new StringBuilder("Все файлы (*.*)|*.*");
                foreach (string ext in _fileExtMap.Keys)
                    sb.Append('|').Append(ext.TrimStart('.').ToUpper()).Append(" (*").Append(ext).Append(")|*").Append(ext);
                return sb.ToString();
            }
        }

        private static MainInit MainInit
        {
            get { return Connection != null ? Connection.MainInit as MainInit : null; }
        }

        /// <summary>
        /// Loads the XML of a file or address through the main command set and the modules
        /// registered for its extension.
        /// </summary>
        public static xmlDocument GetXML(string file_name)
        {
            MainInit init = MainInit;
            return init != null ? init.GetXML(file_name) : null;
        }

        /// <summary>
        /// Opens the file in a form with a viewer for each module that handles its extension, and
        /// returns the form; null when no module has a viewer for it.
        /// </summary>
        public static object RunServiceFile(string file_name)
        {
            string ext = Path.GetExtension(file_name).ToLower();
            List<CoreInit> inits = new List<CoreInit>();
            if (MainInit != null) inits.Add(MainInit);
            List<CoreInit> list;
            if (_fileExtMap.TryGetValue(ext, out list)) inits.AddRange(list);
            List<QualenixControl> viewers = new List<QualenixControl>();
            foreach (CoreInit init in inits)
            {
                MainInit mi = init as MainInit;
                QualenixControl viewer = mi != null ? mi.GetRunFileControl(ext) : null;
                if (viewer != null) viewers.Add(viewer);
            }
            if (viewers.Count == 0) return null;
            RunFileControl ctrl = new RunFileControl(file_name);
            foreach (QualenixControl viewer in viewers) ctrl.AddFileControl(viewer);
            return OpenForm(ctrl);
        }

        /// <summary>
        /// Opens the file in the program when a module has a viewer for it, else with the
        /// system's application for it.
        /// </summary>
        public static void RunFile(string file_name)
        {
            if (string.IsNullOrEmpty(file_name)) return;
            try
            {
                if (RunServiceFile(file_name) == null) RunApp(file_name);
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
        }

        /// <summary>
        /// Opens a file, folder or address with the system's application for it.
        /// </summary>
        public static void RunApp(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Messages.showException(ex, path);
            }
        }
        #endregion

        #region Program
        /// <summary>
        /// Closes the program and starts it again.
        /// </summary>
        public static void Restart()
        {
            ShutDown = true;
            if (MainForm != null) MainForm.Close();
            Process.Start(Application.ExecutablePath);
        }

        /// <summary>
        /// In this build the server is reached through the client library inside the program, so
        /// there is no server process to look after.
        /// </summary>
        public static void checkServerProcess()
        {
        }

        /// <summary>
        /// Reports each of the program's own parts whose version differs from the core's.
        /// </summary>
        public static void CheckModulesVersion()
        {
            Version core = typeof(Item).Assembly.GetName().Version;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName an = a.GetName();
                if (an.Name != "telveTor" && an.Name != "qualenixXML" && an.Name != "qualenixLib" && an.Name != "cyroVel") continue;
                if (an.Version != core) Messages.OutingMessage(an.Name + " v." + an.Version, "НЕСОВМЕСТИМ");
            }
        }

        /// <summary>
        /// Finds an item by its id and opens it, or hands it (null when none is found) to onItemRunAction (on the UI thread).
        /// </summary>
        public static void Find(string text)
        {
            Find(text, null, true);
        }

        public static void Find(string text, Action<Item> onItemRunAction, bool show_not_found)
        {
            if (string.IsNullOrEmpty(text) || Connection == null) return;
            Item item = null;
            try
            {
                item = Connection.FindExtendedItem(text);
                if (item == null && show_not_found) Messages.ShowPopupMessage("Не найдено: " + text);
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
            // onItemRunAction hears of a miss too (with null): the main window's search box waits for it.
            if (item == null && onItemRunAction == null) return;
            System.Action run = () =>
            {
                if (onItemRunAction != null) onItemRunAction(item);
                else item.Run();
            };
            if (SynchronizeObject != null && SynchronizeObject.InvokeRequired) SynchronizeObject.BeginInvoke(run, null);
            else run();
        }

        /// <summary>
        /// A 128-bit hash of the text, as 32 hex digits.
        /// </summary>
        public static string GetTextHash128(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
        #endregion

        #region Visual Studio
        /// <summary>
        /// The running Visual Studio, which module projects open in; null without one.
        /// </summary>
        public static EnvDTE80.DTE2 Env_DTE
        {
            get
            {
                if (!_dteChecked)
                {
                    _dteChecked = true;
                    try
                    {
                        _dte = Marshal.GetActiveObject("VisualStudio.DTE") as EnvDTE80.DTE2;
                    }
                    catch
                    {
                        _dte = null;
                    }
                }
                return _dte;
            }
        }

        /// <summary>
        /// With Visual Studio running, the program works as its add-in: module builds are followed
        /// by Solution.
        /// </summary>
        public static void SetAddIn()
        {
            if (Env_DTE == null || _buildEvents != null) return;
            Mode = CoreMode.AddIn;
            _buildEvents = Env_DTE.Events.BuildEvents;
            _buildEvents.OnBuildBegin += Solution.BuildEvents_OnBuildBegin;
            _buildEvents.OnBuildDone += Solution.BuildEvents_OnBuildDone;
        }
        #endregion
    }
}
