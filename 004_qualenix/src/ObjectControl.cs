/*
 * Shows an editable form for an object, or for a data field that has sub-fields, as a DevExpress
 * layout with one item per field control, and stores that layout per class in XML settings files.
 * On Load, Init posts LoadData, which rebuilds the layout, can restore the saved design through
 * LoadSettings, subscribes to XML changes and restarts timer1. On each tick FillRoots hands the
 * current Root to every collected field control. SetControls then posts UpdateFields, which sets
 * field visibility, group padding and captions. Opening the customization form unlocks saving, and
 * closing it calls SaveSettings; the SizeMode property resizes and constrains the host form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using EnvDTE;
using System.Drawing;
using DevExpress.LookAndFeel;
using System.Collections.Generic;

namespace qualenix {
    public partial class ObjectControl : ViewControl, IFieldControl {
        /// <summary>
        /// Size mode read from editor.xml by LoadSettings. ObjectControl_OnActivateControl applies
        /// it again through SizeMode each time the control is activated.
        /// </summary>
        private SizeMode sm;
        /// <summary>
        /// Starts at None, so the setter's equality check lets through the first assignment of any
        /// other mode.
        /// </summary>
        private SizeMode _size_mode = SizeMode.None;
        /// <summary>
        /// Filled by LoadData with every field control of type QualenixFieldControl. FillRoots
        /// walks it to set each control's Root and back reference. LoadData replaces it with a new
        /// set on every call.
        /// </summary>
        private Wintellect.PowerCollections.Set<QualenixFieldControl> _field_controls;
        /// <summary>
        /// A single shared zero padding, given to every field layout item that LoadData creates.
        /// </summary>
        private static DevExpress.XtraLayout.Utils.Padding NoPadding = new DevExpress.XtraLayout.Utils.Padding(0);
        /// <summary>
        /// Parent passed to the constructor and kept until the Load event hands it to Init.
        /// </summary>
        private Control _parent;
        /// <summary>
        /// Item passed to the constructor; the Load event forwards it to Init as the runnable item.
        /// </summary>
        private Item _item;
        /// <summary>
        /// Upper limit that UpdateField places on the padding of groups and their visible children.
        /// It is written to settings on save, read back with a default of 0, and set to 9 when the
        /// indent dialog gets invalid input.
        /// </summary>
        private int GroupPadding = 9;
        /// <summary>
        /// Root group of layoutControl1. The constructor creates it in place of the designer's
        /// group, and LoadData clears and refills it.
        /// </summary>
        internal LayoutControlGroup ControlGroup;
        /// <summary>
        /// Backing field for Root; the setter never stores a null or IsNull element.
        /// </summary>
        private xmlElement _root;
        /// <summary>
        /// Width used by the Fixed size mode. It is loaded from settings or taken from the host
        /// form; when both w and h are 0, Fixed measures the current form instead.
        /// </summary>
        private int w;
        /// <summary>
        /// Height that pairs with w for the Fixed size mode. Normal mode and each size-menu click
        /// reset it to 0.
        /// </summary>
        private int h;
        /// <summary>
        /// Stops SetControls from running again while a call is pending. It is set before the
        /// BeginInvoke and cleared only at the end of the posted callback, so calls made in between
        /// are dropped.
        /// </summary>
        private bool _lock_set_controls;
        /// <summary>
        /// While true, SaveSettings does nothing. ShowCustomization clears it, and both reset paths
        /// set it again before closing the customization form, so closing after a reset does not
        /// write the old design back.
        /// </summary>
        private bool lock_settings = true;

        /// <summary>
        /// Отображать ли кнопку подтверждения?
        /// </summary>
        public override bool Ok_Visible
        {
            // With no host form, the confirm button appears only when the view and run contexts
            // are the same object. With a host form, the view context must be the host's root
            // context.
            get
            {
                if (HostForm == null) return this.ViewContext == this.RunContext;
                return this.HostForm.RootContext == this.ViewContext;
            }
        }

        /// <summary>
        /// Fixed caption for this kind of view, returned to the base class.
        /// </summary>
        public override string ControlType
        {
            get
            {
                return "Редактор";
            }
        }

        /// <summary>
        /// Icon index for this view, looked up from the shared image list.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                return Images.GetImageIndex(Icons.close);
            }
        }

        /// <summary>
        /// Single access point to the layout. All load, save, restore and reset code goes through
        /// it, so it is the place to change if another layout control is used.
        /// </summary>
        private LayoutControl ActiveLayoutControl
        {
            get
            {
                return this.layoutControl1;
            }
        }

        public override xmlElement Root
        {
            get
            {
                return _root;
            }
            set
            {
                // The timer is stopped first. A null or IsNull value returns here, keeping the
                // previous root and leaving the timer stopped.
                timer1.Stop();
                if (value == null || value.IsNull) return;
                _root = value;
                // Restarting the timer moves FillRoots to the next tick, so several root changes
                // in a row lead to one refresh.
                timer1.Start();
            }
        }

        /// <summary>
        /// Save is offered only when the view context is an Object whose access level is above R.
        /// </summary>
        public override bool Save_Visible
        {
            get
            {
                return ViewContext is Object && this.Object != null && this.Object.AccessLevel > AccessLevel.R;
            }
        }

        /// <summary>
        /// Returns Static.xml when the object is the class itself (same Id), otherwise Editor.xml.
        /// </summary>
        private string SetFileName
        {
            get
            {
                if (this.Class != null && this.Object != null && this.Object.Id == this.Class.Id) return "Static.xml";
                return "Editor.xml";
            }
        }

        private string _settings_file_name;
        private string SettingsPrefix;
        /// <summary>
        /// Builds the settings path once and caches it, so later changes to SettingsPrefix, Field
        /// or HostForm have no effect. Example with no prefix and no Field, when the host class id
        /// "K1" differs from Class: "editor\K1_Editor.xml". With Field "City", owner field "Addr"
        /// and type class id "T1": "editor\AddrT1_City_Editor.xml", because the owner name gets no
        /// separator.
        /// </summary>
        private string SettingsFileName
        {
            get
            {
                // Null marks "not yet computed"; an empty string is a computed value and is kept.
                if (_settings_file_name == null)
                {
                    _settings_file_name = string.Empty;
                    // A prefix, such as the one Init derives from a parent field control, comes
                    // first and is followed by "_".
                    if (!string.IsNullOrEmpty(SettingsPrefix))
                        _settings_file_name += SettingsPrefix + "_";

                    if (this.Field == null)
                    {
                        // The host class id is added only when there is no prefix and the host
                        // form shows a different class, so designs under different hosts do not
                        // overwrite each other.
                        if (string.IsNullOrEmpty(SettingsPrefix) && HostForm != null && HostForm.Class != null)
                            if (this.Class != HostForm.Class)
                                _settings_file_name += HostForm.Class.Id + "_";
                        _settings_file_name += SetFileName;
                    }
                    else
                    {
                        // The owner field's name is added only when the owner is a Field.
                        Field f = this.Field.Owner as Field;
                        if(f!=null)
                            _settings_file_name += f.Name;
                        string id = null;
                        // The data field's type class id is preferred; the Field's own type class
                        // is the fallback, and with neither no id part is added.
                        if(DataField != null && DataField.TypeClass != null)
                            id = DataField.TypeClass.Id;
                        else if(Field.TypeClass != null)
                            id = Field.TypeClass.Id;

                        if (id != null)
                            _settings_file_name += id + "_";

                        _settings_file_name += this.Field.Name + "_" + SetFileName;
                    }

                    // Every name ends up under the editor folder. SaveSettingInClasses and
                    // LoadSettings compare it with @"editor\editor.xml" to decide whether SizeMode
                    // is stored.
                    _settings_file_name = "editor\\" + _settings_file_name;
                }
                return _settings_file_name;
            }
        }

        /// <summary>
        /// Save is enabled only when it is visible and the object reports unsaved changes.
        /// </summary>
        public override bool Save_Enabled
        {
            get
            {
                return Save_Visible && ViewContext != null && ViewContext is Object && this.Object != null && this.Object.IsChanged;
            }
        }

        /// <summary>
        /// True while the layout customization form is open. SetControls, UpdateFields and
        /// UpdateField return early then, so field refreshes do not change the layout being edited.
        /// </summary>
        private bool IsDesignMode
        {
            get
            {
                return layoutControl1.CustomizationForm != null && layoutControl1.CustomizationForm.Visible;
            }
        }

        public ObjectControl()
        {
            // The designer builds the controls; the lines below override some of their settings.
            InitializeComponent();
            lbStatus.Text = string.Empty;
            layoutControl1.Text = string.Empty;

            // The design toolbar stays hidden until ShowCustomization moves it into the
            // customization form and shows it.
            toolStrip2.Visible = false;
            // The large or normal image list is chosen by the explorer icon parameter. LoadData
            // makes the same choice for the layout control.
            toolStrip2.ImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;

            this.TabStop = true;
            this.toolStrip1.Visible = false;

            this.Text = string.Empty;
            this.Visible = false;

            this.layoutControl1.OptionsFocus.AllowFocusGroups = false;
            this.layoutControl1.OptionsFocus.AllowFocusTabbedGroups = false;
            this.layoutControl1.OptionsItemText.TextAlignMode = DevExpress.XtraLayout.TextAlignMode.AlignInGroups;

            this.BackColor = Color.Transparent;

            // A new root group replaces the designer's layoutControlGroup1 as layoutControl1.Root.
            // All later code works on ControlGroup.
            ControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.ControlGroup.CustomizationFormText = "root";
            this.ControlGroup.Location = new System.Drawing.Point(0, 0);
            this.ControlGroup.Name = "root";
            this.ControlGroup.Text = "root";
            this.ControlGroup.TextVisible = false;
            layoutControl1.Root = ControlGroup;

            // Customization stays off until the ShowCustomization handler turns it on.
            this.layoutControl1.AllowCustomization = false;
            this.toolStrip1.Visible = false;

            // Each of the two toolbar images is looked up from a pair of icons.
            tbDesign.ImageIndex = Images.GetImageIndex(Icons.markerBig, Icons.edit);
            tbReset.ImageIndex = Images.GetImageIndex(Icons.arhivBig, Icons.edit);
        }

        public ObjectControl(Item item) : this(null, item) { }

        public ObjectControl(Control parent, Item item)
            : this()
        {
            // The item must not be null, because its Class is read on the next line.
            _item = item;

            // Recalculation notices are wired up unless RecalcOnlyAfterSave equals "false" in any
            // letter case; a null value also counts as not "false". OwnerDocument_OnXMLChanged
            // later evaluates the same value as an expression.
            if (!string.Equals(_item.Class.RecalcOnlyAfterSave, "false", StringComparison.OrdinalIgnoreCase))
            {
                _item.Root.OwnerDocument.OnXMLChanged += OwnerDocument_OnXMLChanged;
                tbRecalc.Visible = true;
            }

            // Sets the WinForms parent and keeps the same reference for Init, which runs on Load.
            this.Parent = _parent = parent;
        }

        /// <summary>
        /// The prefix must be set before SettingsFileName is first read, because that name is
        /// cached. After it has been built, a new prefix does not change which file is loaded.
        /// </summary>
        public override void LoadSettings(string prefix) {
            SettingsPrefix = prefix;
            LoadSettings();
        }

        /// <summary>
        /// Disposed controls are ignored. Otherwise the control is hidden, and if customization is
        /// open the form is closed and the controls are refreshed. Any exception is swallowed.
        /// </summary>
        public override void Close()
        {
            if (this.IsDisposed) return;
            this.Visible = false;
            try
            {
                if (layoutControl1.CustomizationForm != null && layoutControl1.CustomizationForm.Visible)
                {
                    layoutControl1.CustomizationForm.Close();
                    SetControls();
                }
            }
            catch { }
        }

        /// <summary>
        /// Needs a root; without one the field controls keep their old data. Each field control
        /// gets a back reference to this control and the shared Root, then SetControls refreshes
        /// visibility and captions.
        /// </summary>
        private void FillRoots()
        {
            if (this.Root == null) return;

            if (_field_controls != null)
            {
                foreach (QualenixFieldControl fc in _field_controls)
                {
                    fc.ObjectControl = this;
                    fc.Root = this.Root;
                }
            }
            SetControls();
        }


        protected override void Init(Control parent, Item runable)
        {
            // Returns early when a run context is already set, when no window handle exists yet,
            // or when the control is disposed.
            if (RunContext != null || !IsHandleCreated || this.IsDisposed) return;

            base.Init(parent, runable);

            // Takes the parent's size. When the parent is a field control with a data field, the
            // settings prefix becomes "<classId>_<fieldName>", which gives nested editors their
            // own settings file.
            if (parent != null) {
                this.Width = parent.Width;
                this.Height = parent.Height;
                QualenixFieldControl fc = parent as QualenixFieldControl;
                if(fc != null && fc.DataField != null) {
                    SettingsPrefix = ((Item)fc.DataField).Class.Id  + '_' + ((Item)fc.DataField).Name;
                }
            }
            // Posting LoadData lets Init return before the layout is built; the time taken is
            // written to the debug log.
            this.BeginInvoke(new Action(() => {
                var dt = DateTime.Now;
                LoadData(true);
                if (this.Object != null) Utils.WriteDebug(dt, 1, this.Object.ToString(), "LoadData");
            }));
        }

        /// <summary>
        /// Recalculates the object; the refresh follows from the XML change events it raises.
        /// </summary>
        public override void Reload()
        {
            if (this.Object != null)
                this.Object.Recalc();
        }

        protected override void SetControls()
        {
            // A handle is needed because the work is posted with BeginInvoke. Design mode is
            // skipped so the layout being edited is not touched.
            if (this.IsDesignMode || this.IsDisposed || !this.IsHandleCreated) return;
            if (_lock_set_controls) return;
            // The flag is cleared only at the end of the posted callback, so only one refresh is
            // queued at a time.
            _lock_set_controls = true;
            base.SetControls();
            this.BeginInvoke(new Action(() =>
            {
                // The object's state check is shown only for a visible, top-level object editor
                // whose status label is not a direct child of this control. In every other case
                // the text is cleared.
                if (this.Visible && this.Field == null && this.Object != null && this.Object.IsObject && lbStatus.Parent != this)
                {
                    string s = this.Object.CheckState();
                    lbStatus.Text = s;
                }
                else lbStatus.Text = string.Empty;
                // The status label is shown only when the control is visible and there is text to
                // show.
                lbStatus.Visible = this.Visible && lbStatus.Text.Length > 0;

                // When running an Object, the control caption is the object's name with spaces
                // trimmed.
                if (RunContext is Object && this.Object != null)
                {
                    this.Text = this.Object.Name.Trim();

                }
                // Shows the current group padding on the indent button of the design toolbar.
                changeIndentButton.Text = "Отступ: " + this.GroupPadding.ToString();


                // The design toggle and its separator are shown only on the form's active control,
                // and only for an admin-level class.
                this.tbDesign.Visible = this.tSep2.Visible =
                    this.ViewForm != null && this.ViewForm.ActiveQualenixControl == this
                    && this.Class != null && this.Class.AccessLevel == AccessLevel.Admin;
                // UpdateFields runs first and the lock is released afterwards, so SetControls
                // calls made during UpdateFields are dropped.
                UpdateFields();
                _lock_set_controls = false;
            }));
        }

        protected override void SaveSettings()
        {
            try
            {
                // Saving is skipped unless customization was opened, there is an object and the
                // class is at admin level.
                if (lock_settings) return;
                if (ActiveLayoutControl == null || ActiveLayoutControl.CustomizationForm == null) return;
                if (this.Object == null || this.Class == null || this.Class.AccessLevel != AccessLevel.Admin)
                    return;
                Class cls = this.Class;

                ItemList classes = new ItemList();
                // Builds an HTML-style confirmation naming the layout's AccessibleName and the
                // target file; saving stops if the user declines.
                string msg = ("Сохранить дизайн <b>" + ActiveLayoutControl.AccessibleName.ToLower()).Trim()
                    + "</b>\nв файл <u><color=Blue>" 
                    + SettingsFileName + "</color></u>";
                if (!Dialog.Confirm(msg)) return;

                // A static object saves only to its own class, with no class-selection dialog.
                if (Object.IsStatic)
                {
                    cls = Object.Class;
                    classes.Add(Object.Class);
                }
                else
                {
                    // Walks up the parent classes while each is admin-level and has fields, so c
                    // becomes the topmost such ancestor. file holds the existing settings file of
                    // the nearest class on that chain, starting at cls.
                    Class c = cls;
                    File file = c.Dir.GetFile(SettingsFileName);
                    while (c.Class != null && c.Class.AccessLevel == AccessLevel.Admin && c.Class.Fields.Count > 0)
                    {
                        if (file == null) file = c.Dir.GetFile(SettingsFileName);
                        c = c.Class;
                    }

                    // The ids start with the top ancestor and the current class. Any descendant of
                    // cls that is listed under c and has no settings file of its own is added,
                    // without duplicates.
                    List<string> ids = new List<string>() { c.Id, cls.Id };

                    foreach (Class cI in c.AllClasses)
                    {
                        // Классы между cls и c если у них нет своего дизайна
                        if (c != cI && cls != cI && IsChildClass(cI, cls) && !cI.Dir.FileExists(SettingsFileName)
                            && !ids.Contains(cI.Id))
                            ids.Add(cI.Id);
                    }

                    // The ids are joined with '|', and '|' is also passed as the separator;
                    // FindConfigItems returns the matching classes. cls and c are then added
                    // explicitly.
                    string q = "qualenix:select(ancestor-or-self::D/(C, C//C), 'i', '" + string.Join("|", ids.ToArray()) + "', '|')";
                    classes = cls.Base.FindConfigItems(q);
                    classes.Add(cls);
                    classes.Add(c);
                    // The current class is always pre-checked in the dialog.
                    ItemList def = new ItemList(cls);
                    foreach (Class cI in classes)
                    {
                        if (IsChildClass(cI, cls))
                        {
                            var fInfo = cI.Dir.GetFile(SettingsFileName);
                            // Descendants of cls are pre-checked when their file is missing, empty
                            // or the same size as file. Example: if file is 1200 bytes, a child
                            // with a 1200-byte file is pre-checked and one with a 900-byte file is
                            // not.
                            if (fInfo == null || fInfo.Size == 0 || (file != null && fInfo.Size == file.Size)) def.Add(cI); ;
                        }
                    }
                    var list = Dialog.ShowCheckBox(classes, "Выберите классы для сохранения дизайна", def); ;
                    // A cancelled dialog returns null and nothing is saved.
                    if (list == null) return;
                    classes = new ItemList(list);
                }

                // Any exception anywhere in saving is swallowed, so a failed save gives no
                // message.
                SaveSettingInClasses(classes, cls);
            }
            catch { }
        }

        /// <summary>
        /// Writes the layout once to a temporary file and adds extra keys to that same file. Each
        /// chosen class either gets a copy or has its own file removed, depending on whether an
        /// ancestor was also chosen.
        /// </summary>
        private void SaveSettingInClasses(ItemList classes, Class root_cls)
        {
            if (classes.Count == 0) return;

            string tempFile = TempFiles.GetTempFileName();
            ActiveLayoutControl.SaveLayoutToXml(tempFile);

            using (XmlSettings setting = new XmlSettings(tempFile))
            {
                // SizeMode is stored only when the file name is exactly editor\editor.xml,
                // ignoring letter case; LoadSettings reads it back under the same condition.
                if (SettingsFileName.Equals(@"editor\editor.xml", StringComparison.OrdinalIgnoreCase))
                    setting.Set("SizeMode", (int)SizeMode);
                // The host size is stored only for a normal window; a maximized or fill-docked
                // host would store a size that is not its own.
                if (HostForm != null && HostForm.WindowState != FormWindowState.Maximized && HostForm.Dock != DockStyle.Fill)
                {
                    setting.Set("Width", HostForm.Width);
                    setting.Set("Height", HostForm.Height);
                }

                // Padding is saved so that UpdateField limits group padding the same way after a
                // reload.
                setting.Set("GroupPadding", GroupPadding);

                // Удаляем префикс LC в именах
                foreach (xmlElement n in setting.Root.SelectNodes("//A[starts-with(@Name, 'LC')]"))
                    n.SetAttribute("Name", n.GetAttribute("Name").Substring(2));

                // Only LayoutControlGroup items are handled, each under keys made from its name
                // plus a fixed suffix such as "GroupFont". Other item types are left to the
                // serialized layout.
                foreach (object item in ActiveLayoutControl.Items)
                {
                    LayoutControlGroup g = item as LayoutControlGroup;
                    if (g != null)
                    {
                        // LayoutControlGroup
                        setting.Set(g.Name + "GroupFont", g.AppearanceGroup.Font);
                        setting.Set(g.Name + "GroupBackColor", g.AppearanceGroup.BackColor);
                        setting.Set(g.Name + "GroupBackColor2", g.AppearanceGroup.BackColor2);
                        setting.Set(g.Name + "GroupBorderColor", g.AppearanceGroup.BorderColor);
                        setting.Set(g.Name + "GroupForeColor", g.AppearanceGroup.ForeColor);
                        setting.Set(g.Name + "GradientMode", g.AppearanceGroup.GradientMode);
                        setting.Set(g.Name + "TextOptionsHAlignment", g.AppearanceGroup.TextOptions.HAlignment);
                        setting.Set(g.Name + "TextOptionsTrimming", g.AppearanceGroup.TextOptions.Trimming);
                        setting.Set(g.Name + "TextOptionsVAlignment", g.AppearanceGroup.TextOptions.VAlignment);
                        setting.Set(g.Name + "TextOptionsWordWrap", g.AppearanceGroup.TextOptions.WordWrap);
                        setting.Set(g.Name + "Padding", g.Padding);
                        setting.Set(g.Name + "Spacing", g.Spacing);

                        // AppearanceItemCaption
                        setting.Set(g.Name + "ItemBackColor", g.AppearanceItemCaption.BackColor);
                        setting.Set(g.Name + "ItemBackColor2", g.AppearanceItemCaption.BackColor2);
                        setting.Set(g.Name + "ItemBorderColor", g.AppearanceItemCaption.BorderColor);
                        setting.Set(g.Name + "ItemFont", g.AppearanceItemCaption.Font);
                        setting.Set(g.Name + "ItemForeColor", g.AppearanceItemCaption.ForeColor);
                        setting.Set(g.Name + "ItemGradientMode", g.AppearanceItemCaption.GradientMode);
                        setting.Set(g.Name + "ItemTextOptionsHAlignment", g.AppearanceItemCaption.TextOptions.HAlignment);
                        setting.Set(g.Name + "ItemTextOptionsTrimming", g.AppearanceItemCaption.TextOptions.Trimming);
                        setting.Set(g.Name + "ItemTextOptionsVAlignment", g.AppearanceItemCaption.TextOptions.VAlignment);
                        setting.Set(g.Name + "ItemTextOptionsWordWrap", g.AppearanceItemCaption.TextOptions.WordWrap);
                        continue;
                    }
                }
            }

            // The XmlSettings block has already closed when the file is copied. Example: chosen
            // {A, B} with B a child of A and root A: A gets the file and B's file is removed, so B
            // uses A's. Root_cls is always saved.
            foreach (Class c in classes)
            {
                if (NeedSaveSettings(classes, c) || root_cls == c)
                    INI.saveSettings(c, tempFile, SettingsFileName, SettingsPlace.Remote);
                else INI.removeSettings(c, SettingsFileName);
            }
        }

        /// <summary>
        /// Walks up from the parent of cls, stopping at a null parent or at one with no fields, and
        /// returns true if root is found on the way. A class is never its own child, so
        /// IsChildClass(A, A) is false.
        /// </summary>
        private bool IsChildClass(Class cls, Class root)
        {
            cls = cls.Class;
            while (cls != null && cls.Fields.Count > 0)
            {
                if (cls == root) return true;
                cls = cls.Class;
            }
            return false;
        }

        /// <summary>
        /// Uses the same walk as IsChildClass. Returns false as soon as an ancestor is in the list,
        /// since that ancestor's file will serve this class.
        /// </summary>
        private bool NeedSaveSettings(ItemList classes, Class cls)
        {
            cls = cls.Class;
            while (cls != null && cls.Fields.Count > 0)
            {
                if (classes.Contains(cls)) return false;
                cls = cls.Class;
            }
            return true;
        }

        private void LoadSettings(Class Class)
        {
            try
            {
                // A null class is ignored. All errors below are reported through
                // Messages.showException instead of being thrown.
                if (Class == null) return;

                var dt = DateTime.Now;
                // Loads the named settings file for the class. With no Field and a name that
                // differs from the plain editor file, for example a prefixed one, it falls back to
                // editor\<SetFileName>.
                System.IO.FileInfo file = INI.loadSettings(Class, SettingsFileName, SettingsPlace.Remote);
                string fn = @"editor\" + this.SetFileName;
                if (file == null && Field == null && SettingsFileName != fn) {
                    file = INI.loadSettings(Class, fn, SettingsPlace.Remote);
                }
                if (file == null) return;
                // This reads this.Object, so the caller must make sure Object is not null;
                // LoadSettings() checks it.
                Utils.WriteDebug(dt, 1, this.Object.ToString(), "INI.loadSettings");
                using (XmlSettings setting = new XmlSettings(file.FullName))
                {
                    // В DX16 произошли изменения в Name для группы
                    string fn1 = TempFiles.GetTempFileName("xml");
                    // For the XtraSerializer format, "LC" is removed from the start of saved item
                    // names to match the names LoadData gives, Visibility properties are removed,
                    // and the result is saved to fn1 for the restore below.
                    if (setting.Root.Name == "XtraSerializer")
                    {
                        foreach (xmlElement n in setting.Root.SelectNodes("//property[@name='Name' and starts-with(text(),'LC')]"))
                        {
                            if (n.FirstChild != null)
                            {
                                string nv = n.FirstChild.Value;
                                if(nv.StartsWith("LC"))
                                    nv = nv.Substring(2);
                                n.FirstChild.Value = nv;
                            }    
                        }
                        // Костыль до DX16
                        setting.Root.RemoveNodes("//property[@name = 'Visibility']");
                        ((xmlNode)setting.Root).OwnerDocument.Save(fn1);
                    }
                    if (HostForm != null)
                    {
                        // Uses the saved size, or the current host size if none was saved. These
                        // values feed the Fixed size mode.
                        w = setting.GetInt("Width", HostForm.Width);
                        h = setting.GetInt("Height", HostForm.Height);
                    }
                    if (SettingsFileName.Equals(@"editor\editor.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        // A missing or zero SizeMode is read as None and treated as Normal before
                        // it is applied.
                        sm = (SizeMode)setting.GetInt("SizeMode");
                        if (sm == SizeMode.None) sm = SizeMode.Normal;
                        this.SizeMode = sm;
                    }

                    // The restore reads only the prepared copy fn1. It runs inside BeginUpdate
                    // with the control hidden, so the user does not see the layout change step by
                    // step.
                    System.IO.FileInfo ldir = new System.IO.FileInfo(fn1);
                    if (ldir.Exists)
                    {
                        dt = DateTime.Now;
                        ActiveLayoutControl.BeginUpdate();
                        this.ActiveLayoutControl.Visible = false;
                        ActiveLayoutControl.RestoreLayoutFromXml(ldir.FullName);
                        this.ActiveLayoutControl.Visible = true;
                        ActiveLayoutControl.EndUpdate();
                        Utils.WriteDebug(dt, 1, this.Object.ToString(), "RestoreLayoutFromXml");
                    }
                    // A missing padding key gives 0. UpdateField then reduces any group padding
                    // above 0 to 0.
                    GroupPadding = setting.GetInt("GroupPadding", 0);
                    // - восстановить в меню скрытые поля
                    foreach (Field f in this.Object.Class.Fields)
                    {
                        if (f.HideOnEdit == "True" && !tbDesign.Checked) continue;
                        string fName = f.Name;
                        BaseLayoutItem item = ActiveLayoutControl.HiddenItems.FindByName(fName);
                        if (item == null) continue;
                        // The field name goes straight into the XPath literal between single
                        // quotes.
                        xmlElement xitem = (xmlElement)setting.Root.SelectSingleNode("//property[@name='Name' and text()='" + fName + "']");
                        if (xitem != null) continue;
                        if (!ActiveLayoutControl.Root.Contains(item)) ActiveLayoutControl.Root.Add(item);
                        ActiveLayoutControl.HiddenItems.RemoveAt(ActiveLayoutControl.HiddenItems.IndexOf(item));
                    }

                    // Converters turn the strings written by SaveSettingInClasses back into fonts,
                    // colors and enum values.
                    FontConverter fConv = new FontConverter();
                    ColorConverter cConv = new ColorConverter();
                    EnumConverter eConv = new EnumConverter(typeof(DevExpress.Utils.Trimming));
                    EnumConverter eConv2 = new EnumConverter(typeof(DevExpress.Utils.VertAlignment));
                    EnumConverter eConv3 = new EnumConverter(typeof(DevExpress.Utils.WordWrap));
                    EnumConverter eConv4 = new EnumConverter(typeof(DevExpress.Utils.HorzAlignment));
                    EnumConverter eConv5 = new EnumConverter(typeof(DevExpress.XtraLayout.Utils.Padding));
                    EnumConverter eConv6 = new EnumConverter(typeof(System.Drawing.Drawing2D.LinearGradientMode));
                    ControlGroup.OptionsItemText.TextAlignMode = DevExpress.XtraLayout.TextAlignModeGroup.AutoSize;

                    // Only the groups directly in ControlGroup.Items are visited, and a key is
                    // applied only when it has a non-empty value, so missing keys keep the current
                    // appearance.
                    foreach (object item in ControlGroup.Items)
                    {
                        LayoutControlGroup g = item as LayoutControlGroup;
                        if (g != null)
                        {
                            // LayoutControlGroup
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "GroupFont")))
                                g.AppearanceGroup.Font = (Font)fConv.ConvertFromString(setting.Get(g.Name + "GroupFont"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "GroupBackColor")))
                                g.AppearanceGroup.BackColor = (Color)cConv.ConvertFromString(setting.Get(g.Name + "GroupBackColor"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "GroupBackColor2")))
                                g.AppearanceGroup.BackColor2 = (Color)cConv.ConvertFromString(setting.Get(g.Name + "GroupBackColor2"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "GroupBorderColor")))
                                g.AppearanceGroup.BorderColor = (Color)cConv.ConvertFromString(setting.Get(g.Name + "GroupBorderColor"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "GroupForeColor")))
                                g.AppearanceGroup.ForeColor = (Color)cConv.ConvertFromString(setting.Get(g.Name + "GroupForeColor"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "GradientMode")))
                                g.AppearanceGroup.GradientMode = (System.Drawing.Drawing2D.LinearGradientMode)eConv6.ConvertFromString(setting.Get(g.Name + "GradientMode"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "TextOptionsHAlignment")))
                                g.AppearanceGroup.TextOptions.HAlignment = (DevExpress.Utils.HorzAlignment)eConv4.ConvertFromString(setting.Get(g.Name + "TextOptionsHAlignment"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "TextOptionsTrimming")))
                                g.AppearanceGroup.TextOptions.Trimming = (DevExpress.Utils.Trimming)eConv.ConvertFromString(setting.Get(g.Name + "TextOptionsTrimming"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "TextOptionsVAlignment")))
                                g.AppearanceGroup.TextOptions.VAlignment = (DevExpress.Utils.VertAlignment)eConv2.ConvertFromString(setting.Get(g.Name + "TextOptionsVAlignment"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "TextOptionsWordWrap")))
                                g.AppearanceGroup.TextOptions.WordWrap = (DevExpress.Utils.WordWrap)eConv3.ConvertFromString(setting.Get(g.Name + "TextOptionsWordWrap"));

                            // AppearanceItemCaption
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemBackColor")))
                                g.AppearanceItemCaption.BackColor = (Color)cConv.ConvertFromString(setting.Get(g.Name + "ItemBackColor"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemBackColor2")))
                                g.AppearanceItemCaption.BackColor2 = (Color)cConv.ConvertFromString(setting.Get(g.Name + "ItemBackColor2"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemBorderColor")))
                                g.AppearanceItemCaption.BorderColor = (Color)cConv.ConvertFromString(setting.Get(g.Name + "ItemBorderColor"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemFont")))
                                g.AppearanceItemCaption.Font = (Font)fConv.ConvertFromString(setting.Get(g.Name + "ItemFont"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemForeColor")))
                                g.AppearanceItemCaption.ForeColor = (Color)cConv.ConvertFromString(setting.Get(g.Name + "ItemForeColor"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemGradientMode")))
                                g.AppearanceItemCaption.GradientMode = (System.Drawing.Drawing2D.LinearGradientMode)eConv6.ConvertFromString(setting.Get(g.Name + "ItemGradientMode"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemTextOptionsHAlignment")))
                                g.AppearanceItemCaption.TextOptions.HAlignment = (DevExpress.Utils.HorzAlignment)eConv4.ConvertFromString(setting.Get(g.Name + "ItemTextOptionsHAlignment"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemTextOptionsTrimming")))
                                g.AppearanceItemCaption.TextOptions.Trimming = (DevExpress.Utils.Trimming)eConv.ConvertFromString(setting.Get(g.Name + "ItemTextOptionsTrimming"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemTextOptionsVAlignment")))
                                g.AppearanceItemCaption.TextOptions.VAlignment = (DevExpress.Utils.VertAlignment)eConv2.ConvertFromString(setting.Get(g.Name + "ItemTextOptionsVAlignment"));
                            if (!string.IsNullOrEmpty(setting.Get(g.Name + "ItemTextOptionsWordWrap")))
                                g.AppearanceItemCaption.TextOptions.WordWrap = (DevExpress.Utils.WordWrap)eConv3.ConvertFromString(setting.Get(g.Name + "ItemTextOptionsWordWrap"));
                            continue;
                        }
                    }
                    // An empty root after the restore means the saved layout dropped every item.
                    // The data is then rebuilt with LoadData(false), which does not call
                    // LoadSettings again and so cannot loop.
                    if (ActiveLayoutControl.Root.Items.Count == 0)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            LoadData(false);
                        }));
                    }
                    if (ControlGroup != null)
                        ControlGroup.GroupBordersVisible = false;
                }
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
        }

        protected override void LoadSettings()
        {
            // The style is applied even when there is no object to load settings for.
            Common.SetStyle(this);

            if (Object == null) return;

            LoadSettings(Object.Class);
        }

        public void LoadData(bool restoreSettings)
        {
            // A new set is created on each call, so field controls from an earlier load are no
            // longer used by FillRoots.
            _field_controls = new Wintellect.PowerCollections.Set<QualenixFieldControl>();
            if (this.IsDisposed) return;
            ActiveLayoutControl.Text = string.Empty;
            ActiveLayoutControl.Visible = false;
            lbStatus.Text = string.Empty;
            // The status label is placed in the service panel before the layout is rebuilt.
            UpdateServicePanel(lbStatus, DockStyle.Fill);

            if (RunContext is Object)
            {
                Text = RunContext.Name;
            }
            try
            {
                using (new WaitCursor())
                using (ItemList fields = new ItemList())
                {
                    // This return still runs the finally block below.
                    if (ActiveLayoutControl.HiddenItems == null) return;
                    ActiveLayoutControl.BeginInit();
                    this.ControlGroup.BeginInit();
                    this.ActiveLayoutControl.BeginUpdate();
                    this.ControlGroup.BeginUpdate();
                    // Hidden items and the root group are cleared, so a reload starts from plain
                    // field order before any saved design is applied.
                    ActiveLayoutControl.HiddenItems.Clear();
                    ControlGroup.Clear();
                    this.ControlGroup.Spacing = new DevExpress.XtraLayout.Utils.Padding(4);
                    ActiveLayoutControl.Root = ControlGroup;
                    ActiveLayoutControl.Images = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
                    ControlGroup.ExpandButtonVisible = true;
                    ControlGroup.GroupBordersVisible = false;
                    // A top-level object editor restores the object before its fields are read.
                    if (Object != null && this.DataField == null) Object.Restore(false);
                    if (this.DataField != null)
                    {
                        // A data field shows its sub-fields. A table with no sub-fields shows
                        // itself as a single item.
                        fields.AddRange(this.DataField.Fields);
                        if(fields.Count == 0 && this.DataField.Table) fields.Add(this.DataField);
                        ActiveLayoutControl.AccessibleName = this.DataField.Label;
                        ControlGroup.CaptionImageIndex = this.DataField.ImageIndex;
                    }
                    else if (Object != null)
                    {
                        // Fields of an object are listed only when its class is this view's class
                        // or the object is its own domain; otherwise the form stays empty.
                        if (Object.Class == this.Class || Object.Id == Object.Domain.Id)
                            fields.AddRange(Object.DataFields);
                    }
                    foreach (DataField f in fields)
                    {
                        if (this.IsDisposed) return;
                        // Fields with no name, or with HideOnEdit exactly "True", get no control
                        // at all, unlike fields that are only hidden at run time.
                        if(string.IsNullOrEmpty(f.Name) || f.HideOnEdit == "True") continue;
                        try
                        {
                            Control fieldControl = f.GetFieldControl();
                            if (fieldControl == null) continue;
                            // The field control is assumed to implement IFieldControl; its
                            // TextVisible and TextPosition are read right away.
                            IFieldControl i_field = fieldControl as IFieldControl;
                            LayoutControlItem layoutItem = new LayoutControlItem();
                            layoutItem.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                            layoutItem.Padding = NoPadding;
                            layoutItem.Spacing = new DevExpress.XtraLayout.Utils.Padding(1);
                            // The Tag links the control to its layout item. UpdateField and
                            // edit_TextChanged find the item through it.
                            fieldControl.Tag = layoutItem;

                            layoutItem.TrimClientAreaToControl = true;
                            layoutItem.TextVisible = i_field.TextVisible;
                            // Sets a single space as the caption when the caption is not shown.
                            if (!layoutItem.TextVisible) layoutItem.Text = " ";
                            if (i_field.TextPosition == TextPos.Top)
                            {
                                layoutItem.TrimClientAreaToControl = false;
                                layoutItem.TextLocation = DevExpress.Utils.Locations.Top;
                            }
                            // Only QualenixFieldControl instances are collected for FillRoots. A
                            // nested ObjectControl gets its caption at the top instead.
                            QualenixFieldControl ofc = fieldControl as QualenixFieldControl;
                            if (ofc != null)
                            {
                                _field_controls.Add(ofc);
                            }
                            else if (fieldControl is ObjectControl) layoutItem.TextLocation = DevExpress.Utils.Locations.Top;
                            // Each caption change recalculates the text-to-control distance
                            // through GetDistance.
                            layoutItem.TextChanged += Item_TextChanged;
                            layoutItem.TextToControlDistance = 1;

                            fieldControl.TabStop = true;

                            // The layout item's name is the plain field name. LoadSettings finds
                            // hidden items by that name, and the saved layout refers to it after
                            // the "LC" prefix is removed.
                            fieldControl.Name = "C" + f.Name;
                            layoutItem.Name = f.Name;
                            layoutItem.CustomizationFormText = layoutItem.Text = string.IsNullOrEmpty(f.Label) ? f.Name : f.Label;
                            layoutItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Default;
                            layoutItem.FillControlToClientArea = true;
                            layoutItem.Control = fieldControl;
                            layoutItem.AppearanceItemCaption.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                            // Captions placed to the side of the control are centred vertically;
                            // captions placed above or below are top-aligned.
                            layoutItem.AppearanceItemCaption.TextOptions.VAlignment = layoutItem.TextLocation <= DevExpress.Utils.Locations.Right ? DevExpress.Utils.VertAlignment.Center : DevExpress.Utils.VertAlignment.Top;
                            // A left caption longer than 30 characters is wrapped: its width is
                            // that of the first 30 characters and its height is one line times
                            // length/30. Example: a 75-character label with 15-pixel lines gives
                            // 15*75/30 = 37 pixels. These w and h are local and do not touch the
                            // fields.
                            if (layoutItem.TextLocation == DevExpress.Utils.Locations.Left && f.Label.Length > 30)
                            {
                                layoutItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
                                layoutItem.AppearanceItemCaption.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                                layoutItem.TrimClientAreaToControl = true;
                                int w = (int)this.CreateGraphics().MeasureString(f.Label.Substring(0, 30), layoutItem.AppearanceItemCaption.Font).Width;
                                int h = (int)this.CreateGraphics().MeasureString(" ", layoutItem.AppearanceItemCaption.Font).Height;
                                layoutItem.TextSize = new Size(w, h * f.Label.Length / 30);
                            }

                            // An item with no parent is added directly and takes its control's
                            // height. Otherwise the whole parent is added to the group.
                            if (layoutItem.Parent == null)
                            {
                                ControlGroup.AddItem(layoutItem);
                                layoutItem.Size = new Size(layoutItem.Size.Width, fieldControl.Size.Height);
                            }
                            else this.ControlGroup.AddItem(layoutItem.Parent);

                            // Nested structure and object editors get a bold, top-aligned caption
                            // so they stand out as sections.
                            if (layoutItem.Control is StructControl || layoutItem.Control is ObjectControl)
                            {
                                layoutItem.AppearanceItemCaption.Font = BoldFont;
                                layoutItem.AppearanceItemCaption.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                            }

                            // The tooltip shows the field's hint, or else its type's display
                            // label.
                            layoutItem.OptionsToolTip.ToolTipTitle = "Поле: " + f.Label;
                            layoutItem.OptionsToolTip.ToolTip = string.Empty;
                            if (f.Hint.Length > 0)
                                layoutItem.OptionsToolTip.ToolTip = f.Hint;
                            else if (f.TypeClass != null)
                                layoutItem.OptionsToolTip.ToolTip = "Тип: " + f.TypeClass.DisplayLabel;
                        }
                        catch (Exception ex)
                        {
                            // A failing field is reported and skipped; the loop continues with the
                            // rest unless the control has been disposed.
                            if (this.IsDisposed) return;
                            Messages.showException(ex, "При загрузке данных");
                        }
                    }

                    // A trailing empty space item takes up the remaining room, so field items keep
                    // their own heights.
                    EmptySpaceItem emptySpace = new EmptySpaceItem(this.ControlGroup);
                    emptySpace.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
                    emptySpace.FillControlToClientArea = true;
                    this.ControlGroup.AddItem(emptySpace);
                    // Saved settings are applied only after every item exists, so that names in
                    // the file can find their items.
                    if (restoreSettings) LoadSettings();
                }//using
            }
            finally
            {
                // Runs even on early return or error: applies the shared skin, makes the root
                // visible and ends every update and init started above.
                if (ActiveLayoutControl.LookAndFeel != null)
                    ActiveLayoutControl.LookAndFeel.SkinName = Common.BarAndDockingController.LookAndFeel.SkinName;
                this.ControlGroup.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                this.ActiveLayoutControl.EndUpdate();
                this.ControlGroup.EndUpdate();
                ActiveLayoutControl.EndInit();
                this.ControlGroup.EndInit();
            }
            Object o = ViewContext as Object;
            if (o != null)
            {
                // Subscribes so that the control closes when the object is deleted and refreshes
                // when its XML changes. Dispose removes both handlers.
                o.OnDelete += new ObjectEvent(obj_OnDelete);
                o.XmlDoc.OnXMLChanged += XmlDoc_OnXMLChanged;
                // Setting Root starts timer1, which later runs FillRoots.
                Root = ViewContext.Root;
                // On the active control, a one-shot timer moves focus to the first field after
                // loading.
                if (ViewForm != null && ViewForm.ActiveQualenixControl == this)
                {
                    Timer tm = new Timer();
                    tm.Tick += tm_Tick;
                    tm.Start();
                }
            }
            DataField f1 = ViewContext as DataField;
            // For a data field with sub-fields, changes to the owning object's XML restart the
            // timer and refresh the controls.
            if (f1 != null && f1.Object != null && f1.Fields.Count>0)
            {
                f1.Object.XmlDoc.OnXMLChanged += (doc) =>
                {
                    timer1.Start();
                    SetControls();
                };
            }
            ActiveLayoutControl.Visible = true;

            // Stopping and then starting the timer begins a fresh interval, so FillRoots runs once
            // after loading ends.
            timer1.Stop();
            timer1.Start();
        }

        private void XmlDoc_OnXMLChanged(xmlDocument doc)
        {
            // Takes the document's new root, which restarts timer1, and refreshes the controls.
            this.Root = doc.Root;
            SetControls();
        }
        /// <summary>
        /// Обновление состояния полей
        /// </summary>
        private void UpdateFields()
        {
            // Skipped in design mode so the layout being edited is not changed.
            if (this.IsDesignMode || this.IsDisposed) return;
            UpdateFieldControls(this.ControlGroup.Items);
        }

        /// <summary>
        /// Recursive: control items are updated and nested LayoutControlGroups are entered; any
        /// other item kind is skipped.
        /// </summary>
        private void UpdateFieldControls(DevExpress.XtraLayout.Utils.LayoutGroupItemCollection layoutItemCollection)
        {
            foreach (BaseLayoutItem layoutItem in layoutItemCollection)
            {
                LayoutControlItem layoutControlItem = layoutItem as LayoutControlItem;
                if (layoutControlItem != null)
                {
                    this.UpdateField(layoutControlItem.Control as QualenixFieldControl);
                    continue;
                }

                LayoutControlGroup layoutGroupItem = layoutItem as LayoutControlGroup;
                if (layoutGroupItem != null)
                {
                    this.UpdateFieldControls(layoutGroupItem.Items);
                    continue;
                }
            }
        }

        internal void UpdateField(QualenixFieldControl sender)
        {
            // Returns early unless the control is live, has a root and is linked to a layout item
            // through its Tag.
            if (this.IsDesignMode || this.IsDisposed || sender == null || sender.IsDisposed || sender.Root == null) return;
            LayoutControlItem layoutItem = sender.Tag as LayoutControlItem;
            if (layoutItem == null || layoutItem.AppearanceItemCaption == null) return;

            // The field's value check runs before Hide is read, so the visibility uses the latest
            // state. In design mode every field is shown.
            sender.FireCheckFieldValue();
            bool b = !sender.Hide || this.tbDesign.Checked;
            layoutItem.Visibility = b ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

            // Walks the parents up to the root. Each group is clamped to GroupPadding, each
            // visible child above that limit is clamped as well, and a group with no visible child
            // is hidden. Example: GroupPadding 9 turns padding 12 into 9 and leaves 6 as it is.
            // Each parent is cast to LayoutControlGroup.
            for (BaseLayoutItem item = layoutItem.Parent; item != null; item = item.Parent)
            {
                b = false;
                if(item.Padding.All > GroupPadding) item.Padding = new DevExpress.XtraLayout.Utils.Padding(GroupPadding);
                foreach (BaseLayoutItem child in ((LayoutControlGroup)item).Items)
                {
                    if (child.Visibility != DevExpress.XtraLayout.Utils.LayoutVisibility.Never)
                    {
                        if(child.Padding.All > GroupPadding) child.Padding = new DevExpress.XtraLayout.Utils.Padding(GroupPadding);
                        b = true;
                    }
                }
                item.Visibility = b ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }           

            // A visible nested structure shows "Label:  value" as its caption. The value is
            // formatted when the field has an XValue and a type class.
            if (layoutItem.TextVisible && layoutItem.Visible)
            {
                StructControl sc = layoutItem.Control as StructControl;
                if (sc != null && sc.Field != null)
                {
                    string txt = sc.Field.Label + ":  ";
                    string val = sc.DataField.getValue(this.Root);
                    if (sc.Field.XValue.Length > 0)
                    {
                        if (sc.Field.TypeClass != null)
                            txt += sc.Field.FormatValue(val, sc.Field.Format);
                        else txt += val;
                    }
                    else txt += val;
                    // The caption is assigned only when it changes, so Item_TextChanged does not
                    // run without need.
                    if (layoutItem.Text != txt) layoutItem.Text = txt;
                }
            }
        }
        /// <summary>
        /// Runs only after the user confirms. Settings are locked before the customization form
        /// closes so the close does not save. The short name, the full name and the settings copy
        /// are removed, the cached class and settings folders are reset, and the view is reloaded.
        /// </summary>
        private void ResetSettings(string sn)
        {
            if (!Dialog.Confirm("Сбросить настройку интерфейса?")) return;
            lock_settings = true;
            if (ActiveLayoutControl.CustomizationForm != null) ActiveLayoutControl.CustomizationForm.Close();
            INI.removeSettings(this.Class, sn);
            INI.removeSettings(this.Class, this.SettingsFileName);
            INI.removeSettings(this.Class, @"settings\" + SettingsFileName);
            this.Class.Reset();
            Dir editDir = this.Class.Dir.GetDir("settings");
            if (editDir != null)
            {
                editDir.Reset();
                editDir = editDir.GetDir("editor");
                if (editDir != null)
                    editDir.Reset();
            }
            if (ViewForm != null) ViewForm.loadView();
        }

        /// <summary>
        /// The recalc notice is cleared, nested editors are saved first and then the object. An
        /// error from the object's save is shown in a message box, and the controls are refreshed
        /// afterwards.
        /// </summary>
        public override void Save()
        {
            tbRecalc.Enabled = false;
            tlRecalcText.Visible = false;
            RunSaveInLayoutControl(layoutControl1.Items);

            try
            {
                if (this.Object != null) Object.Save();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            SetControls();
        }

        /// <summary>
        /// Recurses through groups and tab pages and calls Save on every QualenixControl it finds.
        /// A failure in one control is swallowed so the others are still saved.
        /// </summary>
        void RunSaveInLayoutControl(System.Collections.IEnumerable items)
        {
            foreach (object o in items)
            {
                if (o is LayoutControlItem)
                {
                    var c = ((LayoutControlItem)o).Control;
                    try
                    {
                        if (c is QualenixControl)
                            ((QualenixControl)c).Save();
                    }
                    catch { }
                }
                else if (o is LayoutControlGroup) RunSaveInLayoutControl(((LayoutControlGroup)o).Items);
                else if (o is TabbedControlGroup) RunSaveInLayoutControl(((TabbedControlGroup)o).TabPages);
            }
        }

        /// <summary>
        /// The change handler is detached during Recalc, so the recalculation's own XML changes do
        /// not show the notice again. The handler is attached again afterwards. The object must
        /// exist.
        /// </summary>
        private void tbRecalc_Click(object sender, EventArgs e)
        {
            tbRecalc.Enabled = false;
            tlRecalcText.Visible = false;
            this.Object.Root.OwnerDocument.OnXMLChanged -= OwnerDocument_OnXMLChanged;
            this.Object.Recalc();
            this.Object.Root.OwnerDocument.OnXMLChanged += OwnerDocument_OnXMLChanged;
        }

        /// <summary>
        /// Evaluates RecalcOnlyAfterSave as an expression wrapped in string() against the new root.
        /// When the result is "true" in any letter case, the recalc button is enabled and the red
        /// notice is shown.
        /// </summary>
        private void OwnerDocument_OnXMLChanged(xmlDocument doc)
        {
            if (this.Class == null) return;
            if (string.Equals(doc.Root.XQuery("string(" + this.Class.RecalcOnlyAfterSave + ")"), "true", StringComparison.OrdinalIgnoreCase))
            {
                tbRecalc.Enabled = true;
                tlRecalcText.Visible = true;
            }
        }

        /// <summary>
        /// Keeps the toggle and the customization form in step: checking opens the form unless it
        /// is already visible, and unchecking closes it if it is.
        /// </summary>
        private void tbDesign_CheckStateChanged(object sender, EventArgs e)
        {
            bool b = layoutControl1.CustomizationForm != null && layoutControl1.CustomizationForm.Visible;
            if (tbDesign.Checked)
            {
                if (b) return;
                layoutControl1.ShowCustomizationForm();
            }
            else
            {
                if (b) layoutControl1.CustomizationForm.Close();
            }
        }

        /// <summary>
        /// Detaches the handler and closes the editor when its object is deleted.
        /// </summary>
        private void obj_OnDelete(Object sender)
        {
            sender.OnDelete -= new ObjectEvent(obj_OnDelete);
            this.Close();
        }
        /// <summary>
        /// One-shot timer: it stops and detaches itself on the first tick, and moves focus to the
        /// first field only if IsWork. Errors are swallowed.
        /// </summary>
        private void tm_Tick(object sender, EventArgs e)
        {
            try
            {

                Timer tm = sender as Timer;
                tm.Stop();
                if (IsWork)
                {
                    layoutControl1.FocusHelper.FocusFirst();
                }

                tm.Tick -= tm_Tick;
            }
            catch { }
        }

        /// <summary>
        /// For a structure control with a value, the caption shows the formatted value in gray. For
        /// an empty one it falls back to the plain caption, which turns red when the field is
        /// required. A parent whose Tag is this item gets the same text.
        /// </summary>
        private void edit_TextChanged(object sender, EventArgs e)
        {
            if (!(sender is StructControl)) return;
            StructControl fc = (StructControl)sender;
            var layoutItem = fc.Tag as LayoutControlItem;
            if (layoutItem == null || fc.DataField == null) return;
            layoutItem.TextAlignMode = TextAlignModeItem.UseParentOptions;
            if (fc.Text.Length > 0)
            {
                if (fc.Field != null)
                    layoutItem.Text = fc.Field.Label + ":  " + fc.Field.FormatValue(fc.DataField.getValue(this.Root), fc.Field.Format);
                else layoutItem.Text = layoutItem.CustomizationFormText;

                if (layoutItem.AppearanceItemCaption != null) layoutItem.AppearanceItemCaption.ForeColor = Color.Gray;
            }
            else
            {
                layoutItem.Text = layoutItem.CustomizationFormText;
                if (fc.DataField.GetNecessary(this.Root) && layoutItem.AppearanceItemCaption != null)
                    layoutItem.AppearanceItemCaption.ForeColor = Color.Red;
            }
            if (layoutItem.Parent != null && layoutItem.Parent.Tag == layoutItem)
                layoutItem.Parent.Text = layoutItem.Text;
        }

        private void Item_TextChanged(object sender, EventArgs e)
        {
            // The sender is always a field layout item, because LoadData subscribes this handler
            // only on those.
            LayoutControlItem textItem = (LayoutControlItem)sender;
            textItem.TextToControlDistance = GetDistance(textItem);
        }

        /// <summary>
        /// For side captions, the distance pushes the control to the next multiple of 5 that is
        /// strictly greater than the caption width, so controls line up on a 5-pixel grid. Example:
        /// width 42 gives (8+1)*5-42 = 3, and width 40 gives 45-40 = 5. Captions on top use 1.
        /// </summary>
        static int GetDistance(LayoutControlItem layoutItem)
        {
            int distance;
            if (layoutItem.TextLocation != DevExpress.Utils.Locations.Top)
            {
                distance = (layoutItem.TextSize.Width / 5 + 1) * 5 - layoutItem.TextSize.Width;
            }
            else
                distance = 1;
            return distance;
        }

        private void layoutControl1_HideCustomization(object sender, EventArgs e)
        {
            // Closing customization saves the design first, then turns customization off, restores
            // the normal context menu, unchecks the toggle and refreshes. The update object is
            // always disposed at the end.
            LayoutControl l = (LayoutControl)sender;
            try
            {
                l.BeginUpdate();
                this.BorderStyle = BorderStyle.None;
                SaveSettings();
                l.AllowCustomization = false;
                l.ContextMenuStrip = contextMenuStrip1;
                tbDesign.Checked = false;
                SetControls();
            }
            finally
            {
                l.EndUpdate();
                if(_updObj != null) {
                    _updObj.Dispose();
                    _updObj = null;
                }
            }
        }

        /// <summary>
        /// Created when customization opens on an object and disposed when it closes.
        /// </summary>
        UpdateObject _updObj = null;

        private void layoutControl1_ShowCustomization(object sender, EventArgs e)
        {
            LayoutControl l = (LayoutControl)sender;
            try
            {
                l.BeginUpdate();
                if(this.Object != null) {
                    _updObj = new UpdateObject(this.Object);
                }
                // Unlocks SaveSettings for the coming close.
                lock_settings = false;
                // Reading SettingsFileName fills the cache that the form title reads through
                // _settings_file_name a few lines below, so this line must come first.
                settingsLabel.Text = SettingsFileName;
                this.BorderStyle = BorderStyle.FixedSingle;
                l.LookAndFeel.UseDefaultLookAndFeel = false;
                l.LookAndFeel.SkinName = Common.SkinName;
                l.CustomizationForm.Text = this._settings_file_name;
                l.AllowCustomization = true;
                // An empty context menu replaces the normal one while customizing.
                l.ContextMenuStrip = new ContextMenuStrip(components);
                // The size-mode menu is offered only to admin-level classes. The design toolbar is
                // moved into the customization form; Dispose clears it wherever it is.
                toolStripDropDownButton1.Visible = this.Class.AccessLevel == AccessLevel.Admin;
                l.CustomizationForm.Controls.Add(toolStrip2);
                toolStrip2.Visible = true;
            }
            catch
            {
            }
            finally
            {
                l.EndUpdate();
            }
        }

        private void miReset_Click(object sender, EventArgs e)
        {
            // Archive lookups use the name without the editor folder.
            string sn = this.SettingsFileName.Replace(@"editor\", "");
            ItemList ic = new ItemList();
            // With no backup folder, a plain reset follows.
            Dir dir = this.Class.Dir.GetDir("backup");
            if (dir == null)
            {
                this.ResetSettings(sn);
                return;
            }
            // Each entry of the backup folder is handled as a Dir. An entry is listed if it holds
            // the file directly, under settings or under settings\editor. Cancelling the progress
            // stops the scan early.
            ItemList l1 = dir.Files;
            using (Progress progress = new Progress(l1.Count, "Сканирую архив"))
                foreach (Dir lc in l1)
                {
                    if (!progress.Step()) break;
                    if (lc.GetFile(sn) != null || lc.GetFile(@"settings\" + sn) != null || lc.GetFile(@"settings\editor\" + sn) != null)
                    {
                        ic.Add(lc);
                    }
                }
            if (ic.Count == 0)
            {
                this.ResetSettings(sn);
                return;
            }
            // Lists the matching archive entries plus one string entry. Picking that string entry
            // does a plain reset instead of a restore.
            var f = new CheckBoxControl(ic);
            f.Text = "Выберите дизайн из архива";
            f.Add(new[] { "Сбросить" });
            f.CheckMode = false;
            if (f.ShowDialogForm() != DialogResult.OK) return;
            if (f.FocusedValue == null) return;
            if (f.FocusedValue is string)
            {
                this.ResetSettings(sn);
                return;
            }
            // The chosen archive is searched in the same three places; if none holds the file,
            // nothing changes.
            Dir dir1 = f.FocusedValue as Dir;
            File fil = dir1.GetFile(sn);
            if (fil == null)
            {
                fil = dir1.GetFile(@"settings\" + sn);
                if (fil == null) 
                {
                    fil = dir1.GetFile(@"settings\editor\" + sn);
                    if (fil == null) return;
                }
            }

            // Settings are locked before closing customization so the close does not save. The
            // current files are removed, and the archived file is copied into settings\editor only
            // when both that folder and settings exist. The caches are then reset and the view
            // reloaded.
            lock_settings = true;
            if (layoutControl1.CustomizationForm != null) layoutControl1.CustomizationForm.Close();
            INI.removeSettings(this.Class, sn);
            INI.removeSettings(this.Class, @"settings\" + SettingsFileName);
            Dir editDir = this.Class.Dir.GetDir("settings");
            if (editDir != null)
            {
                Dir editDirBack = editDir.GetDir("editor");
                editDir.Reset();
                if (editDirBack != null)
                {
                    fil.CopyTo(editDirBack);
                    this.Class.Reset();
                    editDir.Reset();
                    editDirBack.Reset();
                }
            }
            if (ViewForm != null) ViewForm.loadView();
        }

        private void miSettingForm_Click(object sender, EventArgs e)
        {
            // Only admin-level classes can open the designer. The menu item toggles the
            // customization form, and the layout height is set to 10000 after it opens.
            if (this.Class == null || this.Class.AccessLevel != AccessLevel.Admin) return;
            if (layoutControl1.CustomizationForm != null && layoutControl1.CustomizationForm.Visible)
                layoutControl1.CustomizationForm.Close();
            else
            {
                layoutControl1.ShowCustomizationForm();
                layoutControl1.Height = 10000;
            }
        }        

        private void ObjectControl_OnActivateControl(QualenixForm host_horm)
        {
            // Applies the stored size mode to the host again, and rebuilds the toolbar and service
            // panel for this control.
            this.SizeMode = sm;
            UpdateToolBar(toolStrip1);
            UpdateServicePanel(lbStatus, DockStyle.Fill);
            // The design toggle is shown under the same rule as in SetControls.
            this.tbDesign.Visible = this.tSep2.Visible =
                this.ViewForm != null && this.ViewForm.ActiveQualenixControl == this
                && this.Class != null && this.Class.AccessLevel == AccessLevel.Admin;
        }

        SizeMode SizeMode
        {
            get
            {
                return _size_mode;
            }
            set
            {
                // A repeated value is ignored. Without a host or view form nothing is stored, so a
                // later assignment of the same mode can still take effect.
                if (_size_mode == value) return;
                if (this.HostForm == null || this.ViewForm == null) return;
                _size_mode = value;
                this.toolStripDropDownButton1.Text = "Размер формы: " + _size_mode.ToString();
                switch (_size_mode)
                {
                    // Normal clears the stored size and lets the form be resized freely.
                    case SizeMode.Normal:
                        w = 0;
                        h = 0;
                        HostForm.FormBorderStyle = FormBorderStyle.Sizable;
                        HostForm.MinimumSize = HostForm.MaximumSize = new Size(0, 0);
                        HostForm.MinimizeBox = true;
                        HostForm.MaximizeBox = true;
                        return;
                    // Fixed with no stored size takes the current form size; otherwise it applies
                    // the stored one. Minimum and maximum are then locked to it. Example: stored
                    // 800x600 resizes the form to 800x600, and the form cannot change size.
                    case SizeMode.Fixed:
                        if (w == 0 && h == 0)
                        {
                            w = ((Control)HostForm).Width;
                            h = ((Control)HostForm).Height;
                        }
                        else
                        {
                            ((Control)HostForm).Width = w;
                            ((Control)HostForm).Height = h;
                        }
                        HostForm.FormBorderStyle = FormBorderStyle.FixedSingle;
                        HostForm.MinimumSize = HostForm.MaximumSize = new Size(w, h);
                        HostForm.MinimizeBox = false;
                        HostForm.MaximizeBox = false;
                        return;
                    // Max removes the size limits and maximizes the host window.
                    case SizeMode.Max:
                        HostForm.MinimumSize = HostForm.MaximumSize = new Size(0, 0);
                        HostForm.WindowState = FormWindowState.Maximized;
                        HostForm.MinimizeBox = false;
                        HostForm.MaximizeBox = false;
                        return;
                }
            }
        }

        private void toolStripDropDownButton1_DropDownOpening(object sender, EventArgs e)
        {
            // Checks the menu item whose Tag string equals the integer value of the current
            // SizeMode.
            foreach (ToolStripMenuItem menuItem in toolStripDropDownButton1.DropDownItems)
                menuItem.Checked = menuItem.Tag.ToString() == ((int)this.SizeMode).ToString();
        }

        private void OnChangeSizeClick(object sender, EventArgs e)
        {
            // Clearing w and h makes Fixed take the form's current size instead of an old one. A
            // Tag that does not parse gives mode 0.
            w = 0;
            h = 0;
            int mode;
            int.TryParse((string)((ToolStripMenuItem)sender).Tag, out mode);
            this.SizeMode = (SizeMode)mode;
        }

        private void OnChangeIndentButtonClick(object sender, EventArgs e)
        {
            // Cancel or empty input keeps the current value. Non-numeric or negative input sets 9;
            // for example "-3" parses, then becomes 9. The new value applies at the next
            // UpdateField.
            string s = Dialog.InputBox("Отступы", this.GroupPadding.ToString());
            if (string.IsNullOrEmpty(s)) return;
            if (!int.TryParse(s, out this.GroupPadding) || this.GroupPadding < 0) this.GroupPadding = 9;
            changeIndentButton.Text = "Отступ: " + this.GroupPadding.ToString();
        }

        /// <summary>
        /// Запрет получения фокуса на панели инструментов
        /// </summary>
        private void toolStrip2_MouseDown(object sender, MouseEventArgs e)
        {
            // Moves focus back to the form that now holds the toolbar.
            this.toolStrip2.FindForm().Focus();
        }


        private void ObjectControl_Load(object sender, EventArgs e)
        {
            // Init is called here because it needs a window handle.
            Init(_parent, _item);
        }

        private void ObjectControl_VisibleChanged(object sender, EventArgs e)
        {
            // Always stops. Only when the control becomes visible again does it restart, so the
            // next tick runs FillRoots.
            timer1.Stop();
            if (!this.Visible || this.IsDisposed) return;
            timer1.Stop();
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // One-shot: each refresh needs a new Start, which Root, LoadData and VisibleChanged
            // do.
            timer1.Stop();
            if (!this.Visible || this.IsDisposed) return;
            // FillRoots runs inside BeginUpdate so the layout redraws once.
            ActiveLayoutControl.BeginUpdate();
            try
            {
                FillRoots();
            }
            finally
            {
                ActiveLayoutControl.EndUpdate();
            }
        }

        #region IFieldControl
        /// <summary>
        /// When this control is nested as a field, LoadData reads these values and gives it a
        /// caption placed at the top.
        /// </summary>
        public bool TextVisible
        {
            get
            {
                return true;
            }
        }

        public TextPos TextPosition
        {
            get
            {
                return TextPos.Top;
            }
        }
        #endregion

        protected override void Dispose(bool disposing) {
            // Runs only once; later calls return at once.
            if(IsDisposed) return;
            if(disposing) {
                // Removes the handlers that LoadData added to the viewed object, so the object
                // does not keep calling this control.
                Object o = ViewContext as Object;
                if(o != null) {
                    o.OnDelete -= new ObjectEvent(obj_OnDelete);
                    if(o.XmlDoc != null) {
                        o.XmlDoc.OnXMLChanged -= XmlDoc_OnXMLChanged;
                    }
                }
                if(_field_controls != null)
                    this._field_controls.Clear();
                if(ControlGroup != null) {
                    // The root group, both toolbars and the context menu are cleared and disposed
                    // explicitly. The toolbars and menu may be parented elsewhere, such as in the
                    // customization form.
                    Services.Visual.ClearAndDispose(this.ControlGroup);
                    if(ControlGroup != null)
                        ControlGroup.Dispose();
                }
                if(toolStrip1 != null)
                    Services.Visual.ClearAndDispose(toolStrip1);
                if(toolStrip2 != null)
                    Services.Visual.ClearAndDispose(toolStrip2);
                if(contextMenuStrip1 != null)
                    Services.Visual.ClearAndDispose(contextMenuStrip1);
            }
            base.Dispose(disposing);
            // The designer container, which owns the context menu and timer1, is disposed after
            // the base class.
            if(disposing && (components != null)) {
                components.Dispose();
            }
        }
    }
}
