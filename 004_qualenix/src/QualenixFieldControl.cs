/*
 * Shows one data field of an XML-backed object as an edit control and copies its value back into
 * the object. Setting Root clears the cached value and background colour, then queues a refresh on
 * the UI thread. That refresh reloads the value, rechecks the field and reapplies the read-only
 * state and key handling. Edits go through Value, which writes now, when the data control loses
 * focus, or after a timer delay, depending on the field's mode. A value-list field gets an extra
 * drop-down whose choice stores both the shown text and its key. The small repository item lets a
 * dragged string replace its editor's text.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Drawing;
using System.ComponentModel;
using DevExpress.XtraEditors.Repository;
using System.Collections.Generic;
using DevExpress.XtraEditors.Controls;

namespace qualenix
{
    /// <summary>
    /// Text-edit settings that accept a dropped string as the whole text of the editor that owns
    /// them.
    /// </summary>
    public class StringRepositoryItem : RepositoryItemTextEdit
    {
        public StringRepositoryItem()
        {
            this.Appearance.ForeColor = Color.Black;
            DragOver += new DragEventHandler(ColumnControl_DragOver);
            DragDrop += new DragEventHandler(ColumnControl_DragDrop);
        }
        /// <summary>
        /// Replaces the owner editor's text outright instead of inserting the dropped string at the
        /// caret.
        /// </summary>
        void ColumnControl_DragDrop(object sender, DragEventArgs e)
        {
            ((Control)OwnerEdit).Text = (string)e.Data.GetData(typeof(string));
        }
        void ColumnControl_DragOver(object sender, DragEventArgs e)
        {
            // Shows a drop cursor only when the dragged data carries a string, so a DragDrop with
            // other data never reaches the handler above.
            e.Effect = e.Data.GetDataPresent(typeof(string)) ? DragDropEffects.All : DragDropEffects.None;

        }
    }
    /// <summary>
    /// Binds one DataField to an edit control; Root is the XML element that holds the value, and
    /// the object is reached through the DataField.
    /// </summary>
    public class QualenixFieldControl : QualenixControl, IFieldControl
    {
        /// <summary>
        /// Raised with no arguments by FireComplete.
        /// </summary>
        public event SimpleEvent OnComplit = null;
        public virtual bool ReadOnly
        {
            get
            {
                if (Object == null || DataField == null)
                    return true;
                if (ViewControl != null && ViewControl.ReadOnly)
                    return true;
                // && binds tighter than ||, so the class access check counts only with a Root,
                // while the object's or field's own read-only flag counts even without one.
                return Root != null && (!Class.IsAbstract && Class.AccessLevel < AccessLevel.RW) || Object.ReadOnly || DataField.GetReadOnly(Root);
            }
        }
        public bool Hide
        {
            get
            {
                return DataField != null && Root != null && DataField.GetHideOnEdit(Root);
            }
        }
        /// <summary>
        /// Caches the dock style of the first child control, or of this control if it has none, the
        /// first time Dock is read.
        /// </summary>
        private DockStyle dd = DockStyle.None;
        public override DockStyle Dock
        {
            set
            {
                // None is ignored, so a set can never clear docking, and setting the current style
                // does nothing.
                if ((value == DockStyle.None) || (base.Dock == value))
                    return;
                base.Dock = value;

            }
            get
            {
                if (dd == DockStyle.None)
                {
                    if (this.Controls.Count > 0)
                        dd = Controls[0].Dock;
                    else
                        dd = base.Dock;
                }
                return dd;
            }
        }
        /// <summary>
        /// Caches whether the field name shows up in the class's XValue, XNode and ReadOnly
        /// attributes or in names of attributes that have an XValue.
        /// </summary>
        private int _use_recalc = -1;
        protected virtual bool UseRecalc
        {
            get
            {
                // Only a match is cached; a miss leaves -1, so the query runs again on the next
                // read.
                if (_use_recalc < 0)
                    if (Class.Root.XQuery("string-join(//(ATTR/(@XValue, @XNode, @ReadOnly), //ATTR[@XValue]/@Name), '|')").Contains(Field.Name))
                        _use_recalc = 1;
                    else
                        _use_recalc = -1;
                return _use_recalc == 1;
            }
        }
        public override qualenix.Object Object
        {
            get
            {
                if (DataField == null)
                    return null;
                return DataField.Object;
            }
        }
        public override Class Class
        {
            get
            {
                return Object == null ? base.Class : Object.Class;
            }
        }
        protected Field UpgradeField
        {
            get
            {
                if (Field == null)
                    return null;
                return Field.UpgradeField;
            }
        }
        private Control _view_control = null;
        /// <summary>
        /// Walks up the parent chain to the nearest ViewControl and caches it; when none is found
        /// the cache stays null and the walk repeats on the next read.
        /// </summary>
        private ViewControl ViewControl
        {
            get
            {
                if (_view_control == null)
                {
                    _view_control = this;
                    while (_view_control != null && !(_view_control is ViewControl))
                        _view_control = this._view_control.Parent;
                }
                return (ViewControl)_view_control;
            }
        }
        /// <summary>
        /// Becomes true once ctrl_KeyDown has been hooked to a child in SetControls.
        /// </summary>
        private bool UseKeyEvent = false;
        private EventHandler _lostFocusEventHandler;
        private EventHandler _realSetValueTimerTick;
        private Timer _realSetValueTimer;
        private string _realSetValueTimerValue;

        protected Control DataControl = null;
        protected ComboBoxEdit DropDownControl;
        /// <summary>
        /// Maps the text shown in the drop-down to the key saved in the XML; rebuilt each time the
        /// list opens.
        /// </summary>
        Dictionary<string, string> value_list_map;
        /// <summary>
        /// Forms tied to this control, closed by Close and closed and disposed by Dispose.
        /// </summary>
        private List<Form> _formList = null;

        private xmlElement _root = null;
        public override xmlElement Root
        {
            get
            {
                // A null element counts the same as no root.
                if (_root == null || _root.IsNull)
                    return null;
                return _root;
            }
            set
            {
                // Assignments are dropped when there is no field, no window handle yet, or on a
                // first assignment while hidden; VisibleChanged assigns the root later once the
                // control is shown.
                if (Field == null || IsDisposed || !IsHandleCreated)
                    return;
                if ((_root == null) && !Visible)
                    return;
                // Clears both caches so Value and BackColor are read again from the new element.
                _value = null;
                _bgColor = null;
                using (new UpdateObject(Object))
                {
                    this._root = (value != null && !value.IsNull) ? value : null;
                    // Only queues the refresh; the new value shows up after the message loop runs
                    // the BeginInvoke action.
                    MySetValue();
                }
            }
        }
        /// <summary>
        /// Reports only the field's own read-only rule, unlike ReadOnly, which also looks at the
        /// view, class and object.
        /// </summary>
        [Browsable(false)]
        public bool FieldReadOnly
        {
            get
            {
                return DataField == null || DataField.GetReadOnly(Root);
            }
        }
        public virtual bool TextVisible
        {
            get
            {
                return true;
            }
        }
        [Browsable(true)]
        public override Color BackColor
        {
            get
            {
                if (Root == null || IsDisposed)
                    return Color.Transparent;

                // The colour name comes from the BGColor attribute of the field's child element
                // and is cached until Root changes; a failed query leaves the cache empty.
                if (Field != null)
                    if (String.IsNullOrWhiteSpace(_bgColor))
                        try
                        {
                            _bgColor = Root.XQuery(this.Field.Name + "/string(@BGColor)");
                        }
                        catch { }


                if (String.IsNullOrEmpty(this._bgColor))
                    return Color.Transparent;

                // Reading the property also pushes the colour onto the data control.
                if (DataControl != null)
                    DataControl.BackColor = Color.FromName(_bgColor);

                return Color.FromName(this._bgColor);
            }
            set
            {
                if (Root == null || IsDisposed)
                    return;
                // The setter writes BGColor on Root itself and stores the colour's name.
                Root.SetAttribute("BGColor", value.Name);
                if (DataControl != null)
                    DataControl.BackColor = value;
            }
        }
        public override Color ForeColor
        {
            get
            {
                if (Field == null || IsDisposed)
                    return Color.Transparent;
                var color = Field.ForeColor;
                // A field with no colour of its own is drawn in black.
                if (color == Color.Transparent)
                    color = Color.Black;
                return color;
            }
        }
        public virtual TextPos TextPosition
        {
            get
            {
                return TextPos.Left;
            }
        }

        protected List<Form> FormList
        {
            get
            {
                if (_formList == null)
                    _formList = new List<Form>();
                return _formList;
            }
        }
        /// <summary>
        /// When true, pressing Enter in the control moves focus on as Tab does.
        /// </summary>
        protected virtual bool TabOnEnter
        {
            get
            {
                return true;
            }
        }

        public string Value
        {
            get
            {
                if (Object == null)
                    return null;
                // Reads the field's attribute from Root once and caches it; a missing attribute
                // caches an empty string, so the getter gives null only when there is no object.
                if (_value == null)
                {
                    if (!IsDisposed && Field != null && Root != null && !Root.IsDisposed)
                        _value = Root.GetAttribute(Field.Name);
                    if (_value == null)
                        _value = String.Empty;
                }
                return _value;
            }
            set
            {
                // Reading Value here fills the cache, so setting the value it already holds does
                // nothing and triggers no before or after methods, unless a timed write is pending.
                if (Object == null || (Value == value && _realSetValueTimer == null) || Field == null || Root == null || this.Root.IsDisposed)
                    return;
                // Default writes at once; FocusLost defers the write until the data control loses
                // focus; Timer waits until edits pause for the set interval.
                switch (Field.SetValueMode)
                {
                    case Field.SetValMode.Default:
                        RealSetValue(value, DataField, Class, Root);
                        break;
                    case Field.SetValMode.FocusLost:
                        if (DataControl != null)
                        {
                            // Only one focus handler is pending at a time, so the value from the
                            // latest set is the one written when focus leaves.
                            if (_lostFocusEventHandler != null)
                                DataControl.LostFocus -= _lostFocusEventHandler;
                            // The handler unhooks itself after writing, so each set writes at most
                            // once.
                            _lostFocusEventHandler = new EventHandler((sender, e) =>
                            {
                                RealSetValue(value, DataField, Class, Root);
                                DataControl.LostFocus -= _lostFocusEventHandler;
                            });
                            DataControl.LostFocus += _lostFocusEventHandler;
                        }
                        else
                        {
                            // With no data control to watch for focus, the value is written at
                            // once.
                            RealSetValue(value, DataField, Class, Root);
                        }
                        break;
                    case Field.SetValMode.Timer:
                        {
                            // Edits arriving inside the interval restart one shared timer; for
                            // example, with an interval of 500 ms and edits at 0 and 300 ms, one
                            // write happens at 800 ms with the second value.
                            if (_realSetValueTimer == null)
                            {
                                _realSetValueTimer = new Timer();
                                _realSetValueTimer.Interval = Field.SetValueTimerInterval;
                                // The lambda writes the value stored by the latest edit; later
                                // edits update that value and restart the timer.
                                _realSetValueTimerTick = new EventHandler((sender, e) =>
                                {
                                    RealSetValue(_realSetValueTimerValue, DataField, Class, Root);
                                    // Unhooks, disposes and clears the timer so the next edit
                                    // starts a new one.
                                    _realSetValueTimer.Tick -= _realSetValueTimerTick;
                                    _realSetValueTimer.Dispose();
                                    _realSetValueTimer = null;
                                });
                                _realSetValueTimer.Tick += _realSetValueTimerTick;
                            }
                            _realSetValueTimerValue = value;
                            _realSetValueTimer.Stop();
                            _realSetValueTimer.Start();
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Runs the field's before-change method, writes the attribute, then runs the after-change
        /// method; the cache is set to the new value even when one of these throws.
        /// </summary>
        void RealSetValue(string value, DataField dataField, Class cls, xmlElement root)
        {
            try
            {
                if ((dataField != null) && (!String.IsNullOrEmpty(dataField.BeforeChangeValue)))
                    cls.RunMethod(this, dataField, dataField.BeforeChangeValue);

                // An empty value also removes the child elements named after the field before the
                // attribute is written.
                if (String.IsNullOrEmpty(value))
                    root.RemoveNodes(dataField.Name);
                root.SetAttribute(dataField.Name, value);

                if ((dataField != null) && !String.IsNullOrEmpty(dataField.AfterChangeValue))
                    cls.RunMethod(this, dataField, dataField.AfterChangeValue);
            }
            finally
            {
                this._value = value;
            }
        }

        protected xmlDocument Document
        {
            get
            {
                return Root.OwnerDocument;
            }
        }
        private bool set_value = false;
        protected bool CanUseDropDown = true;

        private string _bgColor;

        public QualenixFieldControl()
        {
            this.InitializeComponent();
            this.UseStyles = false;
            this.TabStop = true;
        }
        public QualenixFieldControl(DataField field)
            : this()
        {
            // Sets the field context and builds the controls for it in one step.
            ViewContext = field; Init(field);
        }
        /// <summary>
        /// Writes an attribute on the child element named by the control's Name, creating that
        /// element if it is missing; errors are swallowed.
        /// </summary>
        public void SetSubValue(string name, object value)
        {
            if (this.Root == null)
                return;
            try
            {
                using (new UpdateObject(Object))
                {
                    qualenix.xmlElement el = Root.ForceElement(Name);
                    if (el != null)
                        el.SetAttribute(name, value);
                }
            }
            catch { }
        }
        /// <summary>
        /// Reads the named attribute of the child element named by the control's Name; a missing
        /// root or any error gives an empty string.
        /// </summary>
        public string GetSubValue(string name)
        {
            try
            {
                if (Root == null)
                    return String.Empty;
                return Root.GetValue(Name + "/@" + name);
            }
            catch { }
            return String.Empty;
        }
        public void SetFont(Control ctrl)
        {
            if (ctrl != null)
                ctrl.Font = this.Field.Font;
        }
        public void SetFont()
        {
            if (this.DataControl != null)
                this.DataControl.Font = this.Field.Font;
        }
        /// <summary>
        /// Measures text in the given control's font, or in this control's font when no control is
        /// given.
        /// </summary>
        public SizeF GetTextSize(Control ctrl, String text)
        {
            if (ctrl == null)
            {
                return CreateGraphics().MeasureString(text, this.Font);
            }
            else
            {
                return ctrl.CreateGraphics().MeasureString(text, ctrl.Font);
            }
        }
        /// <summary>
        /// Uses the field's font when a data control exists, and this control's font otherwise.
        /// </summary>
        public SizeF GetTextSize(String text)
        {
            if (DataControl == null)
            {
                return CreateGraphics().MeasureString(text, Font);
            }
            else
            {
                return DataControl.CreateGraphics().MeasureString(text, this.Field.Font);
            }
        }

        public void setRoot(xmlElement root)
        {
            this.Root = root;
        }
        /// <summary>
        /// Adds the drop-down when the field has a value list, caps the height to a top-docked
        /// first child, then applies state and font.
        /// </summary>
        protected virtual void Init(qualenix.DataField field)
        {
            this.ViewContext = field;
            this.KeyDown += ctrl_KeyDown;

            if (CanUseDropDown && this.Field.ValueList.Length > 0)
            {
                // AccessibleName "my" marks the drop-down as a helper, so SetControls and
                // SizeChanged skip it.
                DropDownControl = new ComboBoxEdit() { AccessibleName = "my", Parent = this, Dock = DockStyle.Fill, TabStop = true };
                DropDownControl.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
                this.DropDownControl.QueryPopUp += DropDownButton_QueryPopUp;
                this.DropDownControl.CloseUp += DropDownControl_CloseUp;
                this.DropDownControl.Properties.Buttons[0].Width = 14;
                if (MaximumSize.Height > 0)
                    DropDownControl.MaximumSize = new Size(0, MaximumSize.Height);
                this.DropDownControl.Properties.DropDownRows = 20;
                DropDownControl.Properties.ShowPopupShadow = true;
                // Sent to the back so that other docked children are laid out before the drop-down
                // fills what is left.
                DropDownControl.SendToBack();
                Cursor = Cursors.Hand;
            }
            // A top-docked first child sets the height limit of the whole control.
            if (Controls.Count > 0 && Controls[0].Dock == DockStyle.Top)
                MaximumSize = new Size(MaximumSize.Width, Controls[0].Height);
            SetControls();
            SetFont();
        }
        public override void Close()
        {
            this.KeyDown -= ctrl_KeyDown;
            if (_formList != null)
            {
                // Closes forms one at a time from the front until the list is empty.
                while (_formList.Count > 0)
                {
                    Form fl = _formList[0];
                    fl.Close();
                    _formList.Remove(fl);
                }
            }
        }
        protected override void SetControls()
        {
            if (!IsHandleCreated || Field == null || IsDisposed)
                return;
            if (DataControl != null)
                DataControl.ForeColor = ForeColor;

            if (DropDownControl != null)
            {
                // A read-only field hides the drop-down as well as locking it.
                DropDownControl.Properties.ReadOnly = ReadOnly;
                DropDownControl.Visible = !ReadOnly;
            }
            foreach (Control ctrl in this.Controls)
            {
                if (ctrl.AccessibleName == "my")
                    continue;
                // Nested field and object controls handle their own keys and are not hooked.
                if (ctrl is QualenixFieldControl || ctrl is ObjectControl || ctrl is QualenixControl)
                    continue;
                if (UseKeyEvent)
                    continue;
                // Removing before adding keeps the handler attached once even if SetControls runs
                // again.
                ctrl.KeyDown -= ctrl_KeyDown;
                ctrl.KeyDown += ctrl_KeyDown;
                // After the first child is hooked the flag is set, and the children that follow,
                // now and in later calls, are skipped.
                this.UseKeyEvent = true;
            }
            base.SetControls();
        }
        protected void MySetValue()
        {
            // The flag is set before the queued action and cleared at its end, so calls made while
            // a refresh is pending are dropped.
            if (set_value)
                return;
            if (!this.IsHandleCreated || IsDisposed || Field == null)
                return;
            if (Root == null || Root.IsDisposed)
                return;
            set_value = true;
            // Deferred so the refresh runs on the UI thread after the current event has finished.
            this.BeginInvoke(new Action(() =>
            {
                using (new UpdateObject(Object))
                {
                    SetValue();
                    // Lets the owning object control react to this field's new value.
                    if (ObjectControl != null)
                        ObjectControl.UpdateField(this);
                    FireCheckFieldValue();
                    SetControls();
                    set_value = false;
                }
            }));
        }
        /// <summary>
        /// Loads the value into the data control; this base version only reapplies the control
        /// state.
        /// </summary>
        protected virtual void SetValue()
        {
            SetControls();
        }
        public virtual void FireCheckFieldValue()
        {
            if (Object == null || Object.IsDisposed)
                return;
            // The validation query runs against the object's root element and its result becomes
            // the warning text; an empty result clears the warning.
            var warningMsg = !String.IsNullOrEmpty(Field.Validate) ? Object.Root.XQuery(Field.Validate) : String.Empty;
            SetWarning(this, warningMsg);
            // A required field with an empty value gets a fixed error message; otherwise the error
            // is cleared.
            var necessaryMsg = DataField.GetNecessary(Root) && String.IsNullOrEmpty(Value) ? "Не заполнено обязательное поле" : String.Empty;
            SetError(this, necessaryMsg);
        }
        protected void FireComplete()
        {
            // Copies the handler to a local first, so the check and the call see the same handler.
            var eventHandler = OnComplit;
            if (eventHandler != null)
                eventHandler();
        }
        private void DropDownControl_CloseUp(object sender, CloseUpEventArgs e)
        {
            if (e.Value == null)
                return;
            string newValue = e.Value.ToString();
            // Choosing the current text again changes nothing.
            if (newValue == Value)
                return;
            using (var upd = new UpdateObject(Object))
                try
                {
                    // Replaces the field's child element with a fresh one carrying the chosen key,
                    // then sets Value, which follows the field's write mode, and shows the text.
                    Root.RemoveNodes(Field.Name);
                    qualenix.xmlElement el = Root.ForceElement(Field.Name);
                    if (el != null)
                        el.SetAttribute("key", value_list_map[newValue]);
                    DataControl.Text = Value = e.Value.ToString();
                }
                finally
                {
                    // Asks the update scope to recalculate once it closes, even if the write
                    // failed.
                    upd.UseRecalc = true;
                }
        }
        private void DropDownButton_QueryPopUp(object sender, CancelEventArgs e)
        {
            var items = DropDownControl.Properties.Items;
            try
            {
                // Rebuilt on each opening, because the value list depends on the current root.
                value_list_map = new Dictionary<string, string>();
                // The blank first entry lets the user clear the field; it maps to an empty key.
                value_list_map.Add(String.Empty, String.Empty);
                items.Clear();
                items.Add(String.Empty);
                foreach (var item in DataField.getValueList(Root))
                    if (!String.IsNullOrEmpty(item))
                    {
                        // An entry "A=Alpha" is shown as "Alpha" with key "A"; an entry without
                        // '=' or starting with '=' serves as both text and key.
                        var val = item;
                        var key = item;
                        var pos = key.IndexOf('=');
                        if (pos > 0)
                            key = key.Substring(0, pos);
                        pos = val.IndexOf('=');
                        if (pos > 0)
                            val = val.Substring(pos + 1);
                        // Entries that repeat an earlier shown text are skipped, so the first key
                        // for that text wins.
                        if (!value_list_map.ContainsKey(val))
                        {
                            items.Add(val);
                            value_list_map.Add(val, key);
                        }
                    }
            }
            finally
            {
                items.EndUpdate();
            }
        }
        private void ctrl_KeyDown(object sender, KeyEventArgs e)
        {
            if (TabOnEnter && e.KeyCode == Keys.Return)
            {
                // Moves focus to the next control, so Enter finishes editing the way Tab does.
                SendKeys.Send("{Tab}");
            }
        }
        private void QualenixFieldControl_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }
        private void QualenixFieldControl_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible || IsDisposed || this.ObjectControl == null || Controls.Count == 0)
                return;
            // Takes the owner's root when this control has none or when the hashes show it holds a
            // different element.
            if (Root == null || this.Root.Hash128 != this.ObjectControl.Root.Hash128)
            {
                Root = this.ObjectControl.Root;
            }
        }
        private void QualenixFieldControl_SizeChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            if (this.DropDownControl == null)
                return;
            // Leaves room for the drop-down button beside each fill or top-docked child; a width
            // of 200 with a 14-pixel button gives a maximum of 183.
            foreach (Control ctrl in this.Controls)
            {
                if (ctrl.AccessibleName == "my")
                    continue;
                if (ctrl.Dock == DockStyle.Fill || ctrl.Dock == DockStyle.Top)
                {
                    var w = this.Width - this.DropDownControl.Properties.Buttons[0].Width - 3;
                    if (ctrl.MaximumSize.Width != w)
                    {
                        // Keeps the child's height limit and changes only its width.
                        var maxHeight = ctrl.MaximumSize.Height;
                        ctrl.MaximumSize = new Size(w, maxHeight);
                    }
                }
            }
        }
        /// <summary>
        /// Also wired to ControlRemoved, so adding or removing a child repaints the control and its
        /// children.
        /// </summary>
        private void QualenixFieldControl_ControlAdded(object sender, ControlEventArgs e)
        {
            Invalidate(true);
        }
        protected override void Dispose(bool disposing)
        {
            // A second call does nothing.
            if (IsDisposed)
                return;
            if (disposing)
            {
                // Cleanup errors are swallowed so that base disposal still runs.
                try
                {
                    OnComplit = null;

                    ClearError(this);
                    if (_formList != null)
                    {
                        // Forms are both closed and disposed here, while Close only closes them.
                        foreach (var fobj in _formList)
                        {
                            fobj.Close();
                            fobj.Dispose();
                        }
                        _formList.Clear();
                        _formList = null;
                    }

                    if (DataControl != null)
                    {
                        // Releases the data control and drops the reference, so later state
                        // updates skip it.
                        Services.Visual.ClearAndDispose(this.DataControl);
                        DataControl = null;
                    }
                    _view_control = null;
                    _root = null;
                }
                catch
                {
                }
            }

            base.Dispose(disposing);
            if (disposing && components != null)
                components.Dispose();
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AllowDrop = true;
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "QualenixFieldControl";
            this.SizeChanged += new System.EventHandler(this.QualenixFieldControl_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.QualenixFieldControl_VisibleChanged);
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.QualenixFieldControl_ControlAdded);
            this.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.QualenixFieldControl_ControlAdded);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.QualenixFieldControl_DragOver);
            this.ResumeLayout(false);
        }

        #endregion
        /// <summary>
        /// The owning object control; VisibleChanged copies the root from it and MySetValue reports
        /// field updates to it.
        /// </summary>
        internal ObjectControl ObjectControl = null;
        protected Size mxs;
        protected Size mns;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Cached field value read from Root; null means it has to be read again.
        /// </summary>
        protected string _value;
    }
}
