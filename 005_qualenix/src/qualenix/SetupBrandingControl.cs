/*
 * Edits a per-host branding INI file kept in the host's directory at branding\<host
 * Id>\settings.ini, through editor controls laid out on tab pages. Setting Host builds one boolean
 * editor per sorted start entry. Building those editors reads IniData, which loads the file once
 * and hands the same IniData object to every editor on every tab. Any editor's ValueChanged sets a
 * dirty flag that enables Save. Save writes the data to a temp file and stores it back at the same
 * path. The remove button deletes the stored file and resets the editors to empty data.
 */
namespace qualenix
{
    using global::telveTor.INIParser;
    using IniParser;
    using IniParser.Model;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public class SetupBrandingControl : QualenixControl
    {
        /// <summary>
        /// Dirty flag: set by any editor change, cleared after Save or after the file is removed;
        /// Save_Enabled returns it.
        /// </summary>
        private bool _saveEnabled = false;
        private Host _host;
        private File _settingsFile;
        private IniData _iniData;
        /// <summary>
        /// Reader used to load the settings; it stays in this field after loading and is closed
        /// only when the file is removed or the control is disposed.
        /// </summary>
        private StreamReader _streamReader;
        /// <summary>
        /// One parser instance serves both reading in IniData and writing in Save.
        /// </summary>
        private FileIniDataParser _iniDataParser = new FileIniDataParser();
        private IContainer components = null;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabPageAutoExec;
        private DevExpress.XtraTab.XtraTabPage tabPageSplash;
        private EditStringSettingControl editSplashCompanyName;
        private EditStringSettingControl editSplashFoundingDate;
        private EditStringSettingControl editSplashWebSite;
        private EditStringSettingControl editSplashImage;
        private DevExpress.XtraTab.XtraTabPage tabPageViewForm;
        private EditBoolSettingControl editViewFormHideNavPanel;
        private EditBoolSettingControl editViewFormShowInfoPanel;
        private EditStringSettingControl editViewFormShowViewsPanel;
        private DevExpress.XtraTab.XtraTabPage tabPageMainForm;
        private EditStringSettingControl editMainFormFormHeader;
        private EditStringSettingControl editMainFormFormHeaderShort;
        private EditBoolSettingControl editMainFormShowAddConnect;
        private EditBoolSettingControl editMainFormShowConnections;
        private EditBoolSettingControl editMainFormShowOwners;
        private EditStringSettingControl editMainFormServerButton;
        private EditStringSettingControl editMainFormSkin;
        private DevExpress.XtraTab.XtraTabPage tabPageApplication;
        private EditStringSettingControl editApplicationAppIcon;
        private DevExpress.XtraTab.XtraTabPage tabPageDefaultSettings;
        private EditBoolSettingControl editDefaultSettingsShowObjectCount;
        private EditBoolSettingControl editDefaultSettingsAutosaveTableViews;
        private EditBoolSettingControl editDefaultSettingsFullFieldNames;
        private EditBoolSettingControl editDefaultSettingsObjectMerge;
        private EditStringSettingControl editDefaultSettingsRemoveOldViews;
        private Panel panelUpdateServices;
        private DevExpress.XtraEditors.SimpleButton btnRemoveFile;

        /// <summary>
        /// InitializeComponent must run before Host is set, because building the auto-exec editors
        /// needs tabPageAutoExec and loading pushes data into tabControl's pages.
        /// </summary>
        private SetupBrandingControl()
        {
            this.InitializeComponent();
        }

        public SetupBrandingControl(Host host) : this()
        {
            // Going through the property setter is what triggers BuildAutoExecEditors and, through
            // it, the first load of IniData.
            this.Host = host;
        }

        /// <summary>
        /// Reading IniData here loads the file first if nothing has loaded it yet. The data is
        /// written as UTF-8 to a fresh temp .ini file, overwriting rather than appending, and then
        /// stored in the host directory.
        /// </summary>
        public override void Save()
        {
            base.Save();
            string file = TempFiles.GetTempFileName("ini");
            using (StreamWriter streamWriter = new StreamWriter(file, false, Encoding.UTF8))
            {
                FileIniDataParser.WriteData(streamWriter, IniData);
            }
            this.Host.Dir.SaveFile(file, "branding\\" + this.Host.Id + "\\settings.ini");
            _saveEnabled = false;
            SetControls();
        }

        public override bool Save_Visible
        {
            get
            {
                return true;
            }
        }

        public override bool Save_Enabled
        {
            get
            {
                return _saveEnabled;
            }
        }

        public override string Text
        {
            get
            {
                return "Настройка брендинга";
            }
        }

        public override int ImageIndex
        {
            get
            {
                return -1;
            }
        }

        protected override void SetControls()
        {
            base.SetControls();
            // The remove button is enabled only while a settings file exists for the host.
            btnRemoveFile.Enabled = File != null;
        }

        public Host Host
        {
            get { return _host; }
            private set
            {
                _host = value;
                if (value != null)
                {
                    BuildAutoExecEditors();
                }
            }
        }

        /// <summary>
        /// The lookup result is cached once it is non-null; a null result is not cached, so the
        /// lookup repeats on each access until it returns a file.
        /// </summary>
        public File File
        {
            get
            {
                if (Host == null)
                {
                    return null;
                }
                return _settingsFile ?? (_settingsFile = Host.Dir.GetFile("branding\\" + Host.Id + "\\settings.ini"));
            }
        }

        public FileIniDataParser FileIniDataParser { get { return _iniDataParser; } }

        public IniData IniData
        {
            get
            {
                // _iniData is assigned on every branch before SetIniDataToEditors runs, so the
                // nested IniData read inside that method returns the cached object instead of
                // loading again.
                if (_iniData == null)
                {
                    if (File == null)
                    {
                        _iniData = new IniData();
                    }
                    else
                    {
                        string file = File.Load();
                        try
                        {
                            // Strict UTF-8 comes first: with throwOnInvalidBytes set, bytes that
                            // are not valid UTF-8 raise an exception, and the fallback below then
                            // applies.
                            _streamReader = new StreamReader(file, new UTF8Encoding(false, true));
                            _iniData = FileIniDataParser.ReadData(_streamReader);
                        }
                        catch
                        {
                            try
                            {
                                if (_streamReader != null)
                                {
                                    _streamReader.Close();
                                    _streamReader.Dispose();
                                }
                                // The second attempt reads the same file with the system default
                                // encoding.
                                _streamReader = new StreamReader(file, Encoding.Default);
                                _iniData = FileIniDataParser.ReadData(_streamReader);
                            }
                            catch
                            {
                                // If both attempts fail, editing continues on empty data, and a
                                // later Save replaces the unreadable file.
                                _iniData = new IniData();
                                Messages.ShowDialogMessage("Не удалось загрузить уже существующий файл с настройками брендинга\r\nОбратитесь в поддержку", "Ошибка");
                            }
                        }
                    }
                    SetIniDataToEditors();
                }
                return _iniData;
            }
        }

        /// <summary>
        /// Reading this forces the lazy load. The getter assigns _iniData on every path, so the
        /// result is true.
        /// </summary>
        public bool IsLoaded { get { return IniData != null; } }

        /// <summary>
        /// Every control on every tab page is cast to EditSettingControl, so a page may hold only
        /// such editors. Any other control type throws here.
        /// </summary>
        private void SetIniDataToEditors()
        {
            foreach (DevExpress.XtraTab.XtraTabPage tabPage in tabControl.TabPages)
            {
                foreach (var control in tabPage.Controls)
                {
                    ((EditSettingControl)control).IniData = IniData;
                }

            }
        }

        private void BuildAutoExecEditors()
        {
            if (Host == null)
            {
                return;
            }

            // Clearing first lets the page be rebuilt without duplicating editors when Host
            // changes.
            tabPageAutoExec.Controls.Clear();
            int i = 0;
            foreach (Class autoExec in Host.Starts.Sorted)
            {
                var editor = new EditBoolSettingControl();
                editor.Dock = DockStyle.Top;
                editor.TabIndex = i++;
                // For the first editor this read triggers the load. At that point the page has
                // just been cleared, so each editor gets its data from this assignment.
                editor.IniData = IniData;
                editor.SectionName = "AutoExec";
                editor.ParamName = autoExec.Id;
                editor.Label = autoExec.Label;
                editor.DefaultValue = "false";
                editor.ValueChanged += new SimpleEvent(OnEditorValueChanged);
                tabPageAutoExec.Controls.Add(editor);
                // Docking places controls from the back of the z-order first. Bringing each new
                // editor to the front therefore docks it below the ones before it, keeping the
                // Sorted order from top to bottom.
                editor.BringToFront();
            }
        }

        private void OnEditorValueChanged()
        {
            _saveEnabled = true;
            SetControls();
        }

        private void OnSetupBrandingControlLoad(object sender, System.EventArgs e)
        {
            UpdateServicePanel(panelUpdateServices);
            SetControls();
        }

        private void OnRemoveFileClick(object sender, System.EventArgs e)
        {
            if (Dialog.Confirm("Удалить файл настроек брендинга?"))
            {
                if (File != null)
                {
                    // The reader is closed before File.Remove, so the loaded file is not held open
                    // while it is deleted.
                    if (_streamReader != null)
                    {
                        _streamReader.Close();
                        _streamReader.Dispose();
                        _streamReader = null;
                    }
                    File.Remove();
                    // Clearing the cache makes the next File access look the path up again, so the
                    // button becomes disabled once the file is gone.
                    _settingsFile = null;
                    // Empty data is pushed to the editors rather than reloaded, and the dirty flag
                    // is cleared because there is nothing to save.
                    _iniData = new IniData();
                    SetIniDataToEditors();
                    _saveEnabled = false;
                    SetControls();
                }

            }
        }

        protected override void Dispose(bool disposing)
        {
            // The guard makes a repeated Dispose call do nothing.
            if (IsDisposed)
                return;
            if (disposing)
            {
                try
                {
                    Services.Visual.ClearBeforeBase(this);
                    if (_streamReader != null)
                    {
                        _streamReader.Close();
                        _streamReader.Dispose();
                        _streamReader = null;
                    }
                    // The auto-exec editors are created at runtime and are not tracked by
                    // components, so they are disposed here explicitly.
                    Services.Visual.ClearAndChildsDispose(tabPageAutoExec);
                    _host = null;
                    _settingsFile = null;
                    _iniData = null;
                    _iniDataParser = null;
                }
                catch { }
            }
            base.Dispose(disposing);
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageAutoExec = new DevExpress.XtraTab.XtraTabPage();
            this.tabPageSplash = new DevExpress.XtraTab.XtraTabPage();
            this.editSplashImage = new qualenix.EditStringSettingControl();
            this.editSplashWebSite = new qualenix.EditStringSettingControl();
            this.editSplashFoundingDate = new qualenix.EditStringSettingControl();
            this.editSplashCompanyName = new qualenix.EditStringSettingControl();
            this.tabPageViewForm = new DevExpress.XtraTab.XtraTabPage();
            this.editViewFormShowViewsPanel = new qualenix.EditStringSettingControl();
            this.editViewFormShowInfoPanel = new qualenix.EditBoolSettingControl();
            this.editViewFormHideNavPanel = new qualenix.EditBoolSettingControl();
            this.tabPageMainForm = new DevExpress.XtraTab.XtraTabPage();
            this.editMainFormSkin = new qualenix.EditStringSettingControl();
            this.editMainFormServerButton = new qualenix.EditStringSettingControl();
            this.editMainFormShowOwners = new qualenix.EditBoolSettingControl();
            this.editMainFormShowConnections = new qualenix.EditBoolSettingControl();
            this.editMainFormShowAddConnect = new qualenix.EditBoolSettingControl();
            this.editMainFormFormHeaderShort = new qualenix.EditStringSettingControl();
            this.editMainFormFormHeader = new qualenix.EditStringSettingControl();
            this.tabPageApplication = new DevExpress.XtraTab.XtraTabPage();
            this.editApplicationAppIcon = new qualenix.EditStringSettingControl();
            this.tabPageDefaultSettings = new DevExpress.XtraTab.XtraTabPage();
            this.editDefaultSettingsRemoveOldViews = new qualenix.EditStringSettingControl();
            this.editDefaultSettingsObjectMerge = new qualenix.EditBoolSettingControl();
            this.editDefaultSettingsShowObjectCount = new qualenix.EditBoolSettingControl();
            this.editDefaultSettingsAutosaveTableViews = new qualenix.EditBoolSettingControl();
            this.editDefaultSettingsFullFieldNames = new qualenix.EditBoolSettingControl();
            this.panelUpdateServices = new System.Windows.Forms.Panel();
            this.btnRemoveFile = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageSplash.SuspendLayout();
            this.tabPageViewForm.SuspendLayout();
            this.tabPageMainForm.SuspendLayout();
            this.tabPageApplication.SuspendLayout();
            this.tabPageDefaultSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabPageAutoExec;
            this.tabControl.Size = new System.Drawing.Size(800, 600);
            this.tabControl.TabIndex = 0;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageAutoExec,
            this.tabPageSplash,
            this.tabPageViewForm,
            this.tabPageMainForm,
            this.tabPageApplication,
            this.tabPageDefaultSettings});
            // 
            // tabPageAutoExec
            // 
            this.tabPageAutoExec.AutoScroll = true;
            this.tabPageAutoExec.Name = "tabPageAutoExec";
            this.tabPageAutoExec.Size = new System.Drawing.Size(794, 572);
            this.tabPageAutoExec.Text = "Авто запуск";
            // 
            // tabPageSplash
            // 
            this.tabPageSplash.Controls.Add(this.editSplashImage);
            this.tabPageSplash.Controls.Add(this.editSplashWebSite);
            this.tabPageSplash.Controls.Add(this.editSplashFoundingDate);
            this.tabPageSplash.Controls.Add(this.editSplashCompanyName);
            this.tabPageSplash.Name = "tabPageSplash";
            this.tabPageSplash.Size = new System.Drawing.Size(794, 572);
            this.tabPageSplash.Text = "Заставка";
            // 
            // editSplashImage
            // 
            this.editSplashImage.DefaultValue = "";
            this.editSplashImage.Dock = System.Windows.Forms.DockStyle.Top;
            this.editSplashImage.IniData = null;
            this.editSplashImage.Label = "Image";
            this.editSplashImage.Location = new System.Drawing.Point(0, 87);
            this.editSplashImage.Name = "editSplashImage";
            this.editSplashImage.ParamName = "Image";
            this.editSplashImage.SectionName = "Splash";
            this.editSplashImage.Size = new System.Drawing.Size(794, 29);
            this.editSplashImage.TabIndex = 3;
            this.editSplashImage.Visible = false;
            this.editSplashImage.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editSplashWebSite
            // 
            this.editSplashWebSite.DefaultValue = "<color=blue>http://www.vendor.example</color>";
            this.editSplashWebSite.Dock = System.Windows.Forms.DockStyle.Top;
            this.editSplashWebSite.IniData = null;
            this.editSplashWebSite.Label = "WebSite";
            this.editSplashWebSite.Location = new System.Drawing.Point(0, 58);
            this.editSplashWebSite.Name = "editSplashWebSite";
            this.editSplashWebSite.ParamName = "WebSite";
            this.editSplashWebSite.SectionName = "Splash";
            this.editSplashWebSite.Size = new System.Drawing.Size(794, 29);
            this.editSplashWebSite.TabIndex = 2;
            this.editSplashWebSite.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editSplashFoundingDate
            // 
            this.editSplashFoundingDate.DefaultValue = "1999";
            this.editSplashFoundingDate.Dock = System.Windows.Forms.DockStyle.Top;
            this.editSplashFoundingDate.IniData = null;
            this.editSplashFoundingDate.Label = "FoundingDate";
            this.editSplashFoundingDate.Location = new System.Drawing.Point(0, 29);
            this.editSplashFoundingDate.Name = "editSplashFoundingDate";
            this.editSplashFoundingDate.ParamName = "FoundingDate";
            this.editSplashFoundingDate.SectionName = "Splash";
            this.editSplashFoundingDate.Size = new System.Drawing.Size(794, 29);
            this.editSplashFoundingDate.TabIndex = 1;
            this.editSplashFoundingDate.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editSplashCompanyName
            // 
            this.editSplashCompanyName.DefaultValue = "© <b>Vendor</b>";
            this.editSplashCompanyName.Dock = System.Windows.Forms.DockStyle.Top;
            this.editSplashCompanyName.IniData = null;
            this.editSplashCompanyName.Label = "CompanyName";
            this.editSplashCompanyName.Location = new System.Drawing.Point(0, 0);
            this.editSplashCompanyName.Name = "editSplashCompanyName";
            this.editSplashCompanyName.ParamName = "CompanyName";
            this.editSplashCompanyName.SectionName = "Splash";
            this.editSplashCompanyName.Size = new System.Drawing.Size(794, 29);
            this.editSplashCompanyName.TabIndex = 0;
            this.editSplashCompanyName.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // tabPageViewForm
            // 
            this.tabPageViewForm.Controls.Add(this.editViewFormShowViewsPanel);
            this.tabPageViewForm.Controls.Add(this.editViewFormShowInfoPanel);
            this.tabPageViewForm.Controls.Add(this.editViewFormHideNavPanel);
            this.tabPageViewForm.Name = "tabPageViewForm";
            this.tabPageViewForm.Size = new System.Drawing.Size(794, 572);
            this.tabPageViewForm.Text = "Форма просмотра";
            // 
            // editViewFormShowViewsPanel
            // 
            this.editViewFormShowViewsPanel.DefaultValue = "";
            this.editViewFormShowViewsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.editViewFormShowViewsPanel.IniData = null;
            this.editViewFormShowViewsPanel.Label = "ShowViewsPanel";
            this.editViewFormShowViewsPanel.Location = new System.Drawing.Point(0, 58);
            this.editViewFormShowViewsPanel.Name = "editViewFormShowViewsPanel";
            this.editViewFormShowViewsPanel.ParamName = "ShowViewsPanel";
            this.editViewFormShowViewsPanel.SectionName = "ViewForm";
            this.editViewFormShowViewsPanel.Size = new System.Drawing.Size(794, 29);
            this.editViewFormShowViewsPanel.TabIndex = 1;
            this.editViewFormShowViewsPanel.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editViewFormShowInfoPanel
            // 
            this.editViewFormShowInfoPanel.DefaultValue = "false";
            this.editViewFormShowInfoPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.editViewFormShowInfoPanel.IniData = null;
            this.editViewFormShowInfoPanel.Label = "ShowInfoPanel";
            this.editViewFormShowInfoPanel.Location = new System.Drawing.Point(0, 29);
            this.editViewFormShowInfoPanel.Name = "editViewFormShowInfoPanel";
            this.editViewFormShowInfoPanel.ParamName = "ShowInfoPanel";
            this.editViewFormShowInfoPanel.SectionName = "ViewForm";
            this.editViewFormShowInfoPanel.Size = new System.Drawing.Size(794, 29);
            this.editViewFormShowInfoPanel.TabIndex = 2;
            this.editViewFormShowInfoPanel.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editViewFormHideNavPanel
            // 
            this.editViewFormHideNavPanel.DefaultValue = "false";
            this.editViewFormHideNavPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.editViewFormHideNavPanel.IniData = null;
            this.editViewFormHideNavPanel.Label = "HideNavPanel";
            this.editViewFormHideNavPanel.Location = new System.Drawing.Point(0, 0);
            this.editViewFormHideNavPanel.Name = "editViewFormHideNavPanel";
            this.editViewFormHideNavPanel.ParamName = "HideNavPanel";
            this.editViewFormHideNavPanel.SectionName = "ViewForm";
            this.editViewFormHideNavPanel.Size = new System.Drawing.Size(794, 29);
            this.editViewFormHideNavPanel.TabIndex = 0;
            this.editViewFormHideNavPanel.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // tabPageMainForm
            // 
            this.tabPageMainForm.Controls.Add(this.editMainFormSkin);
            this.tabPageMainForm.Controls.Add(this.editMainFormServerButton);
            this.tabPageMainForm.Controls.Add(this.editMainFormShowOwners);
            this.tabPageMainForm.Controls.Add(this.editMainFormShowConnections);
            this.tabPageMainForm.Controls.Add(this.editMainFormShowAddConnect);
            this.tabPageMainForm.Controls.Add(this.editMainFormFormHeaderShort);
            this.tabPageMainForm.Controls.Add(this.editMainFormFormHeader);
            this.tabPageMainForm.Name = "tabPageMainForm";
            this.tabPageMainForm.Size = new System.Drawing.Size(794, 572);
            this.tabPageMainForm.Text = "Основна форма";
            // 
            // editMainFormSkin
            // 
            this.editMainFormSkin.DefaultValue = "";
            this.editMainFormSkin.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormSkin.IniData = null;
            this.editMainFormSkin.Label = "Skin";
            this.editMainFormSkin.Location = new System.Drawing.Point(0, 174);
            this.editMainFormSkin.Name = "editMainFormSkin";
            this.editMainFormSkin.ParamName = "Skin";
            this.editMainFormSkin.SectionName = "MainForm";
            this.editMainFormSkin.Size = new System.Drawing.Size(794, 29);
            this.editMainFormSkin.TabIndex = 6;
            this.editMainFormSkin.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editMainFormServerButton
            // 
            this.editMainFormServerButton.DefaultValue = "";
            this.editMainFormServerButton.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormServerButton.IniData = null;
            this.editMainFormServerButton.Label = "ServerButton";
            this.editMainFormServerButton.Location = new System.Drawing.Point(0, 145);
            this.editMainFormServerButton.Name = "editMainFormServerButton";
            this.editMainFormServerButton.ParamName = "ServerButton";
            this.editMainFormServerButton.SectionName = "MainForm";
            this.editMainFormServerButton.Size = new System.Drawing.Size(794, 29);
            this.editMainFormServerButton.TabIndex = 5;
            this.editMainFormServerButton.Visible = false;
            this.editMainFormServerButton.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editMainFormShowOwners
            // 
            this.editMainFormShowOwners.DefaultValue = "true";
            this.editMainFormShowOwners.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormShowOwners.IniData = null;
            this.editMainFormShowOwners.Label = "ShowOwners";
            this.editMainFormShowOwners.Location = new System.Drawing.Point(0, 116);
            this.editMainFormShowOwners.Name = "editMainFormShowOwners";
            this.editMainFormShowOwners.ParamName = "ShowOwners";
            this.editMainFormShowOwners.SectionName = "MainForm";
            this.editMainFormShowOwners.Size = new System.Drawing.Size(794, 29);
            this.editMainFormShowOwners.TabIndex = 4;
            this.editMainFormShowOwners.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editMainFormShowConnections
            // 
            this.editMainFormShowConnections.DefaultValue = "true";
            this.editMainFormShowConnections.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormShowConnections.IniData = null;
            this.editMainFormShowConnections.Label = "ShowConnections";
            this.editMainFormShowConnections.Location = new System.Drawing.Point(0, 87);
            this.editMainFormShowConnections.Name = "editMainFormShowConnections";
            this.editMainFormShowConnections.ParamName = "ShowConnections";
            this.editMainFormShowConnections.SectionName = "MainForm";
            this.editMainFormShowConnections.Size = new System.Drawing.Size(794, 29);
            this.editMainFormShowConnections.TabIndex = 3;
            this.editMainFormShowConnections.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editMainFormShowAddConnect
            // 
            this.editMainFormShowAddConnect.DefaultValue = "true";
            this.editMainFormShowAddConnect.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormShowAddConnect.IniData = null;
            this.editMainFormShowAddConnect.Label = "ShowAddConnect";
            this.editMainFormShowAddConnect.Location = new System.Drawing.Point(0, 58);
            this.editMainFormShowAddConnect.Name = "editMainFormShowAddConnect";
            this.editMainFormShowAddConnect.ParamName = "ShowAddConnect";
            this.editMainFormShowAddConnect.SectionName = "MainForm";
            this.editMainFormShowAddConnect.Size = new System.Drawing.Size(794, 29);
            this.editMainFormShowAddConnect.TabIndex = 2;
            this.editMainFormShowAddConnect.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editMainFormFormHeaderShort
            // 
            this.editMainFormFormHeaderShort.DefaultValue = "QUALENIX";
            this.editMainFormFormHeaderShort.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormFormHeaderShort.IniData = null;
            this.editMainFormFormHeaderShort.Label = "FormHeaderShort";
            this.editMainFormFormHeaderShort.Location = new System.Drawing.Point(0, 29);
            this.editMainFormFormHeaderShort.Name = "editMainFormFormHeaderShort";
            this.editMainFormFormHeaderShort.ParamName = "FormHeaderShort";
            this.editMainFormFormHeaderShort.SectionName = "MainForm";
            this.editMainFormFormHeaderShort.Size = new System.Drawing.Size(794, 29);
            this.editMainFormFormHeaderShort.TabIndex = 1;
            this.editMainFormFormHeaderShort.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editMainFormFormHeader
            // 
            this.editMainFormFormHeader.DefaultValue = "VENDOR";
            this.editMainFormFormHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.editMainFormFormHeader.IniData = null;
            this.editMainFormFormHeader.Label = "FormHeader";
            this.editMainFormFormHeader.Location = new System.Drawing.Point(0, 0);
            this.editMainFormFormHeader.Name = "editMainFormFormHeader";
            this.editMainFormFormHeader.ParamName = "FormHeader";
            this.editMainFormFormHeader.SectionName = "MainForm";
            this.editMainFormFormHeader.Size = new System.Drawing.Size(794, 29);
            this.editMainFormFormHeader.TabIndex = 0;
            this.editMainFormFormHeader.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // tabPageApplication
            // 
            this.tabPageApplication.Controls.Add(this.editApplicationAppIcon);
            this.tabPageApplication.Name = "tabPageApplication";
            this.tabPageApplication.Size = new System.Drawing.Size(794, 572);
            this.tabPageApplication.Text = "Приложение";
            // 
            // editApplicationAppIcon
            // 
            this.editApplicationAppIcon.DefaultValue = null;
            this.editApplicationAppIcon.Dock = System.Windows.Forms.DockStyle.Top;
            this.editApplicationAppIcon.IniData = null;
            this.editApplicationAppIcon.Label = "AppIcon";
            this.editApplicationAppIcon.Location = new System.Drawing.Point(0, 0);
            this.editApplicationAppIcon.Name = "editApplicationAppIcon";
            this.editApplicationAppIcon.ParamName = "AppIcon";
            this.editApplicationAppIcon.SectionName = "Application";
            this.editApplicationAppIcon.Size = new System.Drawing.Size(794, 29);
            this.editApplicationAppIcon.TabIndex = 0;
            this.editApplicationAppIcon.Visible = false;
            this.editApplicationAppIcon.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // tabPageDefaultSettings
            // 
            this.tabPageDefaultSettings.Controls.Add(this.editDefaultSettingsRemoveOldViews);
            this.tabPageDefaultSettings.Controls.Add(this.editDefaultSettingsObjectMerge);
            this.tabPageDefaultSettings.Controls.Add(this.editDefaultSettingsShowObjectCount);
            this.tabPageDefaultSettings.Controls.Add(this.editDefaultSettingsAutosaveTableViews);
            this.tabPageDefaultSettings.Controls.Add(this.editDefaultSettingsFullFieldNames);
            this.tabPageDefaultSettings.Name = "tabPageDefaultSettings";
            this.tabPageDefaultSettings.Size = new System.Drawing.Size(794, 572);
            this.tabPageDefaultSettings.Text = "Настройки по умолчанию";
            // 
            // editDefaultSettingsRemoveOldViews
            // 
            this.editDefaultSettingsRemoveOldViews.DefaultValue = null;
            this.editDefaultSettingsRemoveOldViews.Dock = System.Windows.Forms.DockStyle.Top;
            this.editDefaultSettingsRemoveOldViews.IniData = null;
            this.editDefaultSettingsRemoveOldViews.Label = "RemoveOldViews";
            this.editDefaultSettingsRemoveOldViews.Location = new System.Drawing.Point(0, 58);
            this.editDefaultSettingsRemoveOldViews.Name = "editDefaultSettingsRemoveOldViews";
            this.editDefaultSettingsRemoveOldViews.ParamName = "RemoveOldViews";
            this.editDefaultSettingsRemoveOldViews.SectionName = "DefaultSettings";
            this.editDefaultSettingsRemoveOldViews.Size = new System.Drawing.Size(794, 29);
            this.editDefaultSettingsRemoveOldViews.TabIndex = 2;
            this.editDefaultSettingsRemoveOldViews.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editDefaultSettingsObjectMerge
            // 
            this.editDefaultSettingsObjectMerge.DefaultValue = "false";
            this.editDefaultSettingsObjectMerge.Dock = System.Windows.Forms.DockStyle.Top;
            this.editDefaultSettingsObjectMerge.IniData = null;
            this.editDefaultSettingsObjectMerge.Label = "ObjectMerge";
            this.editDefaultSettingsObjectMerge.Location = new System.Drawing.Point(0, 29);
            this.editDefaultSettingsObjectMerge.Name = "editDefaultSettingsObjectMerge";
            this.editDefaultSettingsObjectMerge.ParamName = "ObjectMerge";
            this.editDefaultSettingsObjectMerge.SectionName = "DefaultSettings";
            this.editDefaultSettingsObjectMerge.Size = new System.Drawing.Size(794, 29);
            this.editDefaultSettingsObjectMerge.TabIndex = 1;
            this.editDefaultSettingsObjectMerge.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editDefaultSettingsShowObjectCount
            // 
            this.editDefaultSettingsShowObjectCount.DefaultValue = "true";
            this.editDefaultSettingsShowObjectCount.Dock = System.Windows.Forms.DockStyle.Top;
            this.editDefaultSettingsShowObjectCount.IniData = null;
            this.editDefaultSettingsShowObjectCount.Label = "ShowObjectCount";
            this.editDefaultSettingsShowObjectCount.Location = new System.Drawing.Point(0, 0);
            this.editDefaultSettingsShowObjectCount.Name = "editDefaultSettingsShowObjectCount";
            this.editDefaultSettingsShowObjectCount.ParamName = "ShowObjectCount";
            this.editDefaultSettingsShowObjectCount.SectionName = "DefaultSettings";
            this.editDefaultSettingsShowObjectCount.Size = new System.Drawing.Size(794, 29);
            this.editDefaultSettingsShowObjectCount.TabIndex = 0;
            this.editDefaultSettingsShowObjectCount.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editDefaultSettingsAutosaveTableViews
            // 
            this.editDefaultSettingsAutosaveTableViews.DefaultValue = "true";
            this.editDefaultSettingsAutosaveTableViews.Dock = System.Windows.Forms.DockStyle.Top;
            this.editDefaultSettingsAutosaveTableViews.IniData = null;
            this.editDefaultSettingsAutosaveTableViews.Label = "AutosaveTableViews";
            this.editDefaultSettingsAutosaveTableViews.Location = new System.Drawing.Point(0, 0);
            this.editDefaultSettingsAutosaveTableViews.Name = "editDefaultSettingsAutosaveTableViews";
            this.editDefaultSettingsAutosaveTableViews.ParamName = "AutosaveTableViews";
            this.editDefaultSettingsAutosaveTableViews.SectionName = "DefaultSettings";
            this.editDefaultSettingsAutosaveTableViews.Size = new System.Drawing.Size(794, 29);
            this.editDefaultSettingsAutosaveTableViews.TabIndex = 0;
            this.editDefaultSettingsAutosaveTableViews.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // editDefaultSettingsFullFieldNames
            // 
            this.editDefaultSettingsFullFieldNames.DefaultValue = "false";
            this.editDefaultSettingsFullFieldNames.Dock = System.Windows.Forms.DockStyle.Top;
            this.editDefaultSettingsFullFieldNames.IniData = null;
            this.editDefaultSettingsFullFieldNames.Label = "FullFieldNames";
            this.editDefaultSettingsFullFieldNames.Location = new System.Drawing.Point(0, 0);
            this.editDefaultSettingsFullFieldNames.Name = "editDefaultSettingsFullFieldNames";
            this.editDefaultSettingsFullFieldNames.ParamName = "FullFieldNames";
            this.editDefaultSettingsFullFieldNames.SectionName = "DefaultSettings";
            this.editDefaultSettingsFullFieldNames.Size = new System.Drawing.Size(794, 29);
            this.editDefaultSettingsFullFieldNames.TabIndex = 0;
            this.editDefaultSettingsFullFieldNames.ValueChanged += new qualenix.SimpleEvent(this.OnEditorValueChanged);
            // 
            // panelUpdateServices
            // 
            this.panelUpdateServices.Controls.Add(this.btnRemoveFile);
            this.panelUpdateServices.Visible = false;
            // 
            // btnRemoveFile
            // 
            this.btnRemoveFile.Enabled = false;
            this.btnRemoveFile.Name = "btnRemoveFile";
            this.btnRemoveFile.Text = "Удалить файл настроек брендинга";
            this.btnRemoveFile.Size = new System.Drawing.Size(200, 26);
            this.btnRemoveFile.Visible = false;
            this.btnRemoveFile.Click += new System.EventHandler(this.OnRemoveFileClick);
            // 
            // SetupBrandingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.panelUpdateServices);
            this.Name = "SetupBrandingControl";
            this.Size = new System.Drawing.Size(800, 600);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageSplash.ResumeLayout(false);
            this.tabPageViewForm.ResumeLayout(false);
            this.tabPageMainForm.ResumeLayout(false);
            this.tabPageApplication.ResumeLayout(false);
            this.tabPageDefaultSettings.ResumeLayout(false);
            this.Load += new System.EventHandler(this.OnSetupBrandingControlLoad);
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code
    }
}
