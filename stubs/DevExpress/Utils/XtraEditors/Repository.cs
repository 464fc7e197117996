// Stand-in for the DevExpress library (DevExpress.XtraEditors.Repository), written from the callers'
// usage in 004/005. A repository item holds an editor's settings and events; editors built from it
// (CreateEditor) share it, so handlers hooked on the item hear every editor that uses it.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Registrator;

namespace DevExpress.XtraEditors.Repository
{
    public enum ScrollThumbStyle { Rectangle, ArrowDownRight }

    /// <summary>Settings and events of an editor.</summary>
    [ToolboxItem(false)]
    public class RepositoryItem : Component, ISupportInitialize
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly AppearanceObject appearanceFocused = new AppearanceObject();
        private readonly AppearanceObject appearanceReadOnly = new AppearanceObject();
        private readonly AppearanceObject appearanceDisabled = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;
        private int updateCount;
        private int initCount;
        private bool readOnly, autoHeight = true;
        private BorderStyles borderStyle = BorderStyles.Default;
        private string nullText = string.Empty;

        public RepositoryItem()
        {
            lookAndFeel = new UserLookAndFeel(this);
            // Only Appearance is hooked here, so changes to AppearanceFocused, AppearanceReadOnly
            // or AppearanceDisabled raise no PropertiesChanged in this stub. DevExpress reacts to
            // changes in all of an item's appearances.
            appearance.Changed += delegate { OnPropertiesChanged(); };
            EditValueChangedDelay = 500;
        }

        /// <summary>The registered editor name (EditorRegistrationInfo) this item makes.</summary>
        [Browsable(false)]
        public virtual string EditorTypeName { get { return "TextEdit"; } }

        /// <summary>The editor that uses this item now (the last one built or focused).</summary>
        [Browsable(false)]
        public BaseEdit OwnerEdit { get; private set; }
        internal void SetOwnerEdit(BaseEdit edit) { OwnerEdit = edit; }

        public string Name { get; set; }
        public object Tag { get; set; }
        public AppearanceObject Appearance { get { return appearance; } }
        public AppearanceObject AppearanceFocused { get { return appearanceFocused; } }
        public AppearanceObject AppearanceReadOnly { get { return appearanceReadOnly; } }
        public AppearanceObject AppearanceDisabled { get { return appearanceDisabled; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
        public bool ReadOnly { get { return readOnly; } set { if (readOnly == value) return; readOnly = value; OnPropertiesChanged(); } }
        public bool AutoHeight { get { return autoHeight; } set { autoHeight = value; OnPropertiesChanged(); } }
        public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; OnPropertiesChanged(); } }
        public string NullText { get { return nullText; } set { nullText = value ?? string.Empty; OnPropertiesChanged(); } }
        public bool UseParentBackground { get; set; }
        public bool AllowFocused { get; set; }
        public int EditValueChangedDelay { get; set; }
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }

        public event EventHandler PropertiesChanged;
        public event EventHandler EditValueChanged;
        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event DragEventHandler DragOver;
        public event DragEventHandler DragDrop;
        public event DragEventHandler DragEnter;
        public event CustomDisplayTextEventHandler CustomDisplayText;

        internal bool HasDragHandlers { get { return DragOver != null || DragDrop != null || DragEnter != null; } }

        /// <summary>Tells the editors that use this item to take its settings again.</summary>
        protected internal virtual void OnPropertiesChanged()
        {
            if (updateCount > 0 || initCount > 0) return;
            if (PropertiesChanged != null) PropertiesChanged(this, EventArgs.Empty);
        }

        public virtual void BeginUpdate() { updateCount++; }
        public virtual void EndUpdate() { if (updateCount > 0 && --updateCount == 0) OnPropertiesChanged(); }
        public virtual void BeginInit() { initCount++; }
        public virtual void EndInit() { if (initCount > 0 && --initCount == 0) OnPropertiesChanged(); }
        public bool IsLoading { get { return initCount > 0; } }
        /// <summary>How many BeginInit calls are open.</summary>
        protected int InitLevel { get { return initCount; } }

        /// <summary>The text an editor shows for a value, after CustomDisplayText handlers.</summary>
        public virtual string GetDisplayText(object editValue)
        {
            // In this stub, the value is turned into text with Convert.ToString alone, because
            // there is no DisplayFormat. DevExpress applies the item's display format to the value
            // before CustomDisplayText handlers see it.
            string text = editValue == null || editValue is DBNull ? string.Empty : Convert.ToString(editValue);
            if (CustomDisplayText != null)
            {
                var e = new CustomDisplayTextEventArgs(editValue, text);
                CustomDisplayText(OwnerEdit != null ? (object)OwnerEdit : this, e);
                text = e.DisplayText;
            }
            return text;
        }

        /// <summary>Builds the registered editor for this item; the editor uses this item as its Properties.</summary>
        public virtual BaseEdit CreateEditor()
        {
            EditorClassInfo info = EditorRegistrationInfo.Default.Editors[EditorTypeName];
            BaseEdit edit = null;
            if (info != null && info.EditorType != null && typeof(BaseEdit).IsAssignableFrom(info.EditorType))
                edit = (BaseEdit)Activator.CreateInstance(info.EditorType);
            if (edit == null || !edit.CanUseProperties(this)) edit = new TextEdit();
            edit.SetProperties(this);
            return edit;
        }

        internal void RaiseEditValueChanged(object sender, EventArgs e) { if (EditValueChanged != null) EditValueChanged(sender, e); }
        internal void RaiseClick(object sender, EventArgs e) { if (Click != null) Click(sender, e); }
        internal void RaiseDoubleClick(object sender, EventArgs e) { if (DoubleClick != null) DoubleClick(sender, e); }
        internal void RaiseKeyDown(object sender, KeyEventArgs e) { if (KeyDown != null) KeyDown(sender, e); }
        internal void RaiseKeyUp(object sender, KeyEventArgs e) { if (KeyUp != null) KeyUp(sender, e); }
        internal void RaiseKeyPress(object sender, KeyPressEventArgs e) { if (KeyPress != null) KeyPress(sender, e); }
        internal void RaiseDragOver(object sender, DragEventArgs e) { if (DragOver != null) DragOver(sender, e); }
        internal void RaiseDragDrop(object sender, DragEventArgs e) { if (DragDrop != null) DragDrop(sender, e); }
        internal void RaiseDragEnter(object sender, DragEventArgs e) { if (DragEnter != null) DragEnter(sender, e); }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int maxLength;
        public override string EditorTypeName { get { return "TextEdit"; } }
        private string nullValuePrompt;
        public string NullValuePrompt { get { return nullValuePrompt; } set { nullValuePrompt = value; OnPropertiesChanged(); } }
        public int MaxLength { get { return maxLength; } set { maxLength = value; OnPropertiesChanged(); } }
        /// <summary>
        /// PasswordChar, like the other auto-properties in these classes (WordWrap, Sorted,
        /// MinValue and others), sets its value without calling OnPropertiesChanged in this stub.
        /// In DevExpress, these setters notify the editors that use the item.
        /// </summary>
        public char PasswordChar { get; set; }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public override string EditorTypeName { get { return "MemoEdit"; } }
        public bool WordWrap { get; set; }
        public ScrollBars ScrollBars { get; set; }
        public RepositoryItemMemoEdit() { WordWrap = true; ScrollBars = ScrollBars.Vertical; }
    }

    public class RepositoryItemHyperLinkEdit : RepositoryItemTextEdit
    {
        public override string EditorTypeName { get { return "HyperLinkEdit"; } }
    }

    /// <summary>A text editor with buttons at its side.</summary>
    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private readonly EditorButtonCollection buttons = new EditorButtonCollection();
        private TextEditStyles textEditStyle = TextEditStyles.Standard;

        private EditorButton defaultButton;

        public RepositoryItemButtonEdit()
        {
            ButtonPredefines kind;
            if (HasDefaultButton(out kind)) buttons.Add(defaultButton = new EditorButton(kind));
            buttons.CollectionChanged += delegate { OnPropertiesChanged(); };
        }

        /// <summary>Designer code lists every button itself: the untouched default one makes way for them.</summary>
        public override void BeginInit()
        {
            if (!IsLoading && buttons.Count == 1 && buttons[0] == defaultButton) buttons.Remove(defaultButton);
            base.BeginInit();
        }

        /// <summary>An item left without buttons after designer code gets its default one back.</summary>
        public override void EndInit()
        {
            if (InitLevel == 1 && buttons.Count == 0 && defaultButton != null) buttons.Add(defaultButton);
            base.EndInit();
        }

        /// <summary>The button a new item of this kind starts with.</summary>
        protected virtual bool HasDefaultButton(out ButtonPredefines kind) { kind = ButtonPredefines.Ellipsis; return true; }

        public override string EditorTypeName { get { return "ButtonEdit"; } }
        public EditorButtonCollection Buttons { get { return buttons; } }
        public TextEditStyles TextEditStyle { get { return textEditStyle; } set { textEditStyle = value; OnPropertiesChanged(); } }
        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        internal void RaiseButtonClick(object sender, ButtonPressedEventArgs e)
        {
            if (ButtonPressed != null) ButtonPressed(sender, e);
            if (ButtonClick != null) ButtonClick(sender, e);
        }
    }

    /// <summary>Settings of editors with a drop-down part.</summary>
    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        protected override bool HasDefaultButton(out ButtonPredefines kind) { kind = ButtonPredefines.Combo; return true; }
        public bool ShowPopupShadow { get; set; }
        public DefaultBoolean AllowDropDownWhenReadOnly { get; set; }
        public AppearanceObject AppearanceDropDown { get { return appearanceDropDown; } }
        private readonly AppearanceObject appearanceDropDown = new AppearanceObject();
        public event CancelEventHandler QueryPopUp;
        public event EventHandler Popup;
        public event CloseUpEventHandler CloseUp;

        internal bool RaiseQueryPopUp(object sender)
        {
            var e = new CancelEventArgs();
            if (QueryPopUp != null) QueryPopUp(sender, e);
            return !e.Cancel;
        }
        internal void RaisePopup(object sender) { if (Popup != null) Popup(sender, EventArgs.Empty); }
        internal void RaiseCloseUp(object sender, CloseUpEventArgs e) { if (CloseUp != null) CloseUp(sender, e); }
    }

    /// <summary>A combo box: a text editor with a list of items.</summary>
    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        private readonly ComboBoxItemCollection items = new ComboBoxItemCollection();
        private int dropDownRows = 7;

        public RepositoryItemComboBox()
        {
            AutoComplete = true;
            AllowMouseWheel = true;
            AllowNullInput = DefaultBoolean.Default;
            items.CollectionChanged += delegate { OnPropertiesChanged(); };
        }

        public override string EditorTypeName { get { return "ComboBoxEdit"; } }
        public ComboBoxItemCollection Items { get { return items; } }
        public int DropDownRows { get { return dropDownRows; } set { dropDownRows = value; OnPropertiesChanged(); } }
        public bool AutoComplete { get; set; }
        public bool AllowMouseWheel { get; set; }
        public DefaultBoolean AllowNullInput { get; set; }
        public bool Sorted { get; set; }
        public event EventHandler SelectedValueChanged;
        public event EventHandler SelectedIndexChanged;

        internal void RaiseSelectedIndexChanged(object sender)
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(sender, EventArgs.Empty);
            if (SelectedValueChanged != null) SelectedValueChanged(sender, EventArgs.Empty);
        }
    }

    public class RepositoryItemMRUEdit : RepositoryItemComboBox
    {
        public override string EditorTypeName { get { return "MRUEdit"; } }
    }

    public class RepositoryItemImageComboBox : RepositoryItemComboBox
    {
        public override string EditorTypeName { get { return "ImageComboBoxEdit"; } }
    }

    public class RepositoryItemFontEdit : RepositoryItemComboBox
    {
        public RepositoryItemFontEdit()
        {
            foreach (FontFamily family in FontFamily.Families) Items.Add(family.Name);
        }
        public override string EditorTypeName { get { return "FontEdit"; } }
    }

    /// <summary>A combo box whose drop-down is a list of check boxes; the value is the checked items joined by the separator.</summary>
    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemComboBox
    {
        public RepositoryItemCheckedComboBoxEdit() { SeparatorChar = ','; }
        public override string EditorTypeName { get { return "CheckedComboBoxEdit"; } }
        public char SeparatorChar { get; set; }
    }

    public class RepositoryItemPopupContainerEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName { get { return "PopupContainerEdit"; } }
        public Control PopupControl { get; set; }
    }

    public class RepositoryItemColorEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName { get { return "ColorEdit"; } }
    }

    public class RepositoryItemImageEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName { get { return "ImageEdit"; } }
    }

    public class RepositoryItemMemoExEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName { get { return "MemoExEdit"; } }
    }

    public class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName { get { return "DateEdit"; } }
        public DateTime MinValue { get; set; }
        public DateTime MaxValue { get; set; }
        public string DisplayFormatString { get; set; }
    }

    public class RepositoryItemTimeEdit : RepositoryItemDateEdit
    {
        public override string EditorTypeName { get { return "TimeEdit"; } }
    }

    public class RepositoryItemCalcEdit : RepositoryItemPopupBase
    {
        public override string EditorTypeName { get { return "CalcEdit"; } }
        public int Precision { get; set; }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        /// <summary>
        /// A spin edit item starts with no button in this stub. In DevExpress, a spin edit shows
        /// its spin button from the start.
        /// </summary>
        protected override bool HasDefaultButton(out ButtonPredefines kind) { kind = ButtonPredefines.SpinUp; return false; }
        public override string EditorTypeName { get { return "SpinEdit"; } }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public decimal Increment { get; set; }
        public bool IsFloatValue { get; set; }
        public RepositoryItemSpinEdit() { Increment = 1; IsFloatValue = true; }
    }

    /// <summary>A list of values shown by their display member.</summary>
    public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        private object dataSource;
        public object DataSource { get { return dataSource; } set { dataSource = value; OnPropertiesChanged(); } }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
    }

    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        public override string EditorTypeName { get { return "LookUpEdit"; } }
    }

    public class RepositoryItemGridLookUpEdit : RepositoryItemLookUpEditBase
    {
        public override string EditorTypeName { get { return "GridLookUpEdit"; } }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string caption = string.Empty;
        public RepositoryItemCheckEdit()
        {
            ValueChecked = true;
            ValueUnchecked = false;
            ValueGrayed = null;
        }
        public override string EditorTypeName { get { return "CheckEdit"; } }
        public string Caption { get { return caption; } set { caption = value ?? string.Empty; OnPropertiesChanged(); } }
        public bool AllowGrayed { get; set; }
        public object ValueChecked { get; set; }
        public object ValueUnchecked { get; set; }
        public object ValueGrayed { get; set; }
        public StyleIndeterminate NullStyle { get; set; }
        public event EventHandler CheckStateChanged;
        public event EventHandler CheckedChanged;

        /// <summary>The check state a value stands for.</summary>
        public CheckState GetCheckState(object value)
        {
            if (Equals(value, ValueChecked)) return CheckState.Checked;
            if (Equals(value, ValueUnchecked)) return CheckState.Unchecked;
            if (value is bool) return (bool)value ? CheckState.Checked : CheckState.Unchecked;
            if (value == null || value is DBNull || Equals(value, ValueGrayed))
                return AllowGrayed || NullStyle == StyleIndeterminate.Inactive ? CheckState.Indeterminate : CheckState.Unchecked;
            return CheckState.Indeterminate;
        }

        /// <summary>The value a check state stands for.</summary>
        public object GetValue(CheckState state)
        {
            return state == CheckState.Checked ? ValueChecked : state == CheckState.Unchecked ? ValueUnchecked : ValueGrayed;
        }

        internal void RaiseCheckStateChanged(object sender)
        {
            if (CheckStateChanged != null) CheckStateChanged(sender, EventArgs.Empty);
            if (CheckedChanged != null) CheckedChanged(sender, EventArgs.Empty);
        }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        public override string EditorTypeName { get { return "PictureEdit"; } }
        public PictureBoxSizeMode SizeMode { get; set; }
    }

    public class RadioGroupItem
    {
        public RadioGroupItem() { }
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; set; }
        public string Description { get; set; }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        /// <summary>
        /// Items is a plain list in this stub, so adding or removing radio items raises no
        /// PropertiesChanged. In DevExpress, Items is a RadioGroupItemCollection that tells the
        /// item when it changes.
        /// </summary>
        private readonly System.Collections.Generic.List<RadioGroupItem> items = new System.Collections.Generic.List<RadioGroupItem>();
        public override string EditorTypeName { get { return "RadioGroup"; } }
        public System.Collections.Generic.List<RadioGroupItem> Items { get { return items; } }
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        private int minimum, maximum = 10;
        public override string EditorTypeName { get { return "TrackBarControl"; } }
        public int Minimum { get { return minimum; } set { minimum = value; OnPropertiesChanged(); } }
        public int Maximum { get { return maximum; } set { maximum = value; OnPropertiesChanged(); } }
        public VertAlignment Alignment { get; set; }
    }

    public class RepositoryItemRangeTrackBar : RepositoryItemTrackBar
    {
        public override string EditorTypeName { get { return "RangeTrackBarControl"; } }
    }

    public class RepositoryItemZoomTrackBar : RepositoryItemTrackBar
    {
        public override string EditorTypeName { get { return "ZoomTrackBarControl"; } }
        public ScrollThumbStyle ScrollThumbStyle { get; set; }
    }

    /// <summary>Settings shared by progress bars.</summary>
    public class RepositoryItemBaseProgressBar : RepositoryItem
    {
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public bool ShowTitle { get; set; }
    }

    public class RepositoryItemProgressBar : RepositoryItemBaseProgressBar
    {
        private int minimum, maximum = 100, step = 10;
        public override string EditorTypeName { get { return "ProgressBarControl"; } }
        public int Minimum { get { return minimum; } set { minimum = value; OnPropertiesChanged(); } }
        public int Maximum { get { return maximum; } set { maximum = value; OnPropertiesChanged(); } }
        public int Step { get { return step; } set { step = value; OnPropertiesChanged(); } }
        public bool PercentView { get; set; }
    }

    public class RepositoryItemMarqueeProgressBar : RepositoryItemBaseProgressBar
    {
        private bool stopped;
        public RepositoryItemMarqueeProgressBar() { MarqueeAnimationSpeed = 100; }
        public override string EditorTypeName { get { return "MarqueeProgressBarControl"; } }
        public bool Stopped { get { return stopped; } set { if (stopped == value) return; stopped = value; OnPropertiesChanged(); } }
        public int MarqueeAnimationSpeed { get; set; }
        public ProgressAnimationMode ProgressAnimationMode { get; set; }
    }

    /// <summary>The repository items a grid, tree or bar manager holds.</summary>
    public class RepositoryItemCollection : CollectionBase
    {
        public RepositoryItemCollection() { }
        public RepositoryItem this[int index] { get { return (RepositoryItem)List[index]; } }
        public RepositoryItem this[string name]
        {
            get
            {
                foreach (RepositoryItem item in List) if (item.Name == name) return item;
                return null;
            }
        }
        public int Add(RepositoryItem item) { return List.Contains(item) ? List.IndexOf(item) : List.Add(item); }
        public void AddRange(RepositoryItem[] items) { foreach (RepositoryItem item in items) Add(item); }
        public bool Contains(RepositoryItem item) { return List.Contains(item); }
        public int IndexOf(RepositoryItem item) { return List.IndexOf(item); }
        public void Remove(RepositoryItem item) { List.Remove(item); }

        /// <summary>Adds a new item of the registered editor name and returns it.</summary>
        public RepositoryItem Add(string editorName)
        {
            EditorClassInfo info = EditorRegistrationInfo.Default.Editors[editorName];
            if (info == null || info.RepositoryType == null) return null;
            var item = (RepositoryItem)Activator.CreateInstance(info.RepositoryType);
            Add(item);
            return item;
        }
    }

    /// <summary>A component that holds repository items for several controls.</summary>
    public class PersistentRepository : Component
    {
        private readonly RepositoryItemCollection items = new RepositoryItemCollection();
        public PersistentRepository() { }
        public PersistentRepository(IContainer container) { if (container != null) container.Add(this); }
        public RepositoryItemCollection Items { get { return items; } }
    }
}
