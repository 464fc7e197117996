// Stand-in for the DevExpress library (DevExpress.XtraEditors editors), written from the callers'
// usage in 004/005. An editor is a control that hosts the nearest WinForms control (a TextBox, a
// CheckBox, a ComboBox ...); its EditValue is the value that control shows, set and read both ways,
// and EditValueChanged fires when it changes. Its settings and events live in Properties.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors
{
    /// <summary>The base of all editors.</summary>
    [DefaultEvent("EditValueChanged"), DefaultProperty("EditValue")]
    public class BaseEdit : Control, ISupportLookAndFeel
    {
        private RepositoryItem properties;
        private object editValue;
        private int lockDisplay;
        private Timer delayTimer;
        private Control inner;
        private string toolTip;
        private bool relayout;
        private BorderStyles borderStyle = BorderStyles.Default;

        public BaseEdit()
        {
            properties = CreateRepositoryItem();
            HookProperties(properties);
            inner = CreateInnerControl();
            if (inner != null)
            {
                inner.Dock = DockStyle.Fill;
                Controls.Add(inner);
                HookInner(inner);
                // Mono's text box takes its one-line height back when its window is made; lay it out again.
                inner.SizeChanged += delegate
                {
                    if (inner.Dock == DockStyle.Fill && inner.Height != DisplayRectangle.Height && !relayout)
                    {
                        relayout = true;
                        try { PerformLayout(); }
                        finally { relayout = false; }
                    }
                };
            }
            SetStyle(ControlStyles.Selectable, false);
            Reapply();
        }

        /// <summary>Takes Properties' settings and shows the value again, without reporting changes as the user's.</summary>
        private void Reapply()
        {
            lockDisplay++;
            try
            {
                ApplyProperties();
                ShowValue(editValue);
            }
            finally { lockDisplay--; }
        }

        protected override Size DefaultSize { get { return new Size(100, 20); } }

        /// <summary>The item an editor of this kind makes for itself.</summary>
        protected virtual RepositoryItem CreateRepositoryItem() { return new RepositoryItemTextEdit(); }

        /// <summary>The WinForms control that shows and edits the value.</summary>
        protected virtual Control CreateInnerControl() { return new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D }; }

        /// <summary>The hosted WinForms control.</summary>
        [Browsable(false)]
        public Control InnerControl { get { return inner; } }

        [Browsable(false)]
        public virtual string EditorTypeName { get { return properties.EditorTypeName; } }

        /// <summary>The editor's settings and events.</summary>
        public RepositoryItem Properties { get { return properties; } }

        /// <summary>Whether an item of another editor may serve as this editor's Properties.</summary>
        internal protected virtual bool CanUseProperties(RepositoryItem item)
        {
            return CreateRepositoryItem().GetType().IsAssignableFrom(item.GetType());
        }

        /// <summary>Makes a shared repository item this editor's Properties (in-place editors).</summary>
        internal void SetProperties(RepositoryItem item)
        {
            if (item == null || item == properties) return;
            properties.PropertiesChanged -= OnPropertiesChanged;
            properties = item;
            HookProperties(item);
            Reapply();
        }

        private void HookProperties(RepositoryItem item)
        {
            item.SetOwnerEdit(this);
            item.PropertiesChanged += OnPropertiesChanged;
        }

        private void OnPropertiesChanged(object sender, EventArgs e)
        {
            if (IsDisposed) return;
            Reapply();
        }

        /// <summary>Puts Properties' settings on the hosted control.</summary>
        protected virtual void ApplyProperties()
        {
            if (inner == null) return;
            properties.Appearance.ApplyTo(inner);
            bool allowDrop = AllowDrop || properties.HasDragHandlers;
            if (inner.AllowDrop != allowDrop) inner.AllowDrop = allowDrop;
        }

        /// <summary>The editor's value: set it to show it, read it for what the user entered.</summary>
        [Bindable(true), DefaultValue(null)]
        public virtual object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                UpdateDisplay();
                OnEditValueChanged();
            }
        }

        /// <summary>Raised when EditValue changes, by code or by the user.</summary>
        public event EventHandler EditValueChanged
        {
            add { properties.EditValueChanged += value; }
            remove { properties.EditValueChanged -= value; }
        }

        protected virtual void OnEditValueChanged()
        {
            if (delayTimer != null) delayTimer.Stop();
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stores what the user entered; fires now, or in Buffered and Delayed mode once the input has
        /// paused for EditValueChangedDelay milliseconds (one event for a burst of typing).
        /// </summary>
        protected void SetEditValueFromUser(object value)
        {
            if (lockDisplay > 0 || Equals(editValue, value)) return;
            editValue = value;
            if (properties.EditValueChangedFiringMode != EditValueChangedFiringMode.Default && properties.EditValueChangedDelay > 0)
            {
                if (delayTimer == null)
                {
                    delayTimer = new Timer();
                    delayTimer.Tick += delegate { delayTimer.Stop(); OnEditValueChanged(); };
                }
                delayTimer.Stop();
                delayTimer.Interval = properties.EditValueChangedDelay;
                delayTimer.Start();
            }
            else OnEditValueChanged();
        }

        /// <summary>Shows EditValue in the hosted control (without reporting it back).</summary>
        protected void UpdateDisplay()
        {
            lockDisplay++;
            try { ShowValue(editValue); }
            finally { lockDisplay--; }
        }

        protected virtual void ShowValue(object value)
        {
            if (inner != null) inner.Text = properties.GetDisplayText(value);
        }

        /// <summary>True while the value is shown by code (changes of the control are not the user's).</summary>
        protected bool IsShowingValue { get { return lockDisplay > 0; } }

        /// <summary>Drops on the hosted control reach this editor's drag events.</summary>
        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set
            {
                base.AllowDrop = value;
                if (inner != null) inner.AllowDrop = value || properties.HasDragHandlers;
            }
        }

        public override string Text
        {
            get { return inner != null ? inner.Text : base.Text; }
            set { if (inner != null) inner.Text = value; else base.Text = value; }
        }

        /// <summary>The text shown for the current value.</summary>
        [Browsable(false)]
        public virtual string DisplayText { get { return properties.GetDisplayText(editValue); } }

        /// <summary>Any layout control or style controller that styles this editor.</summary>
        public object StyleController { get; set; }

        [Browsable(false)]
        public InplaceType InplaceType { get; set; }

        [Browsable(false)]
        public bool IsEditorActive { get { return ContainsFocus; } }

        public UserLookAndFeel LookAndFeel { get { return properties.LookAndFeel; } }

        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                toolTip = value;
                SharedToolTip.Set(this, value);
                if (inner != null) SharedToolTip.Set(inner, value);
            }
        }

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                var box = inner as TextBoxBase;
                // Mono makes the box's window anew for another border, and the focus it held goes nowhere: it is given back.
                bool focused = box != null && box.Focused;
                if (box != null)
                    box.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None
                        : value == BorderStyles.Simple || value == BorderStyles.Flat || value == BorderStyles.HotFlat || value == BorderStyles.UltraFlat
                            ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D;
                if (focused)
                    box.Focus();
            }
        }

        /// <summary>The height the hosted control needs on one line (a text box or combo box), else the current height.</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            var box = inner as TextBox;
            if (box != null && !box.Multiline) return new Size(Width, box.PreferredHeight);
            if (inner is ComboBox) return new Size(Width, Math.Max(Height, inner.PreferredSize.Height));
            return Size;
        }

        /// <summary>Makes the registered view info of this editor and lays it out in the editor's bounds.</summary>
        public BaseEditViewInfo CreateViewInfo()
        {
            EditorClassInfo info = EditorRegistrationInfo.Default.Editors[EditorTypeName];
            BaseEditViewInfo viewInfo = info != null ? info.CreateViewInfo(properties) : null;
            if (viewInfo == null) return null;
            viewInfo.EditValue = editValue;
            viewInfo.CalcViewInfo(ClientRectangle);
            return viewInfo;
        }

        /// <summary>The height the content needs, when the view info adapts its height to the text.</summary>
        public int CalcAutoHeight()
        {
            var adaptable = CreateViewInfo() as IHeightAdaptable;
            if (adaptable == null) return Height;
            using (Graphics g = CreateGraphics())
            using (var cache = new GraphicsCache(g))
                return adaptable.CalcHeight(cache, Width);
        }

        /// <summary>Routes the hosted control's input to this editor's own events and the Properties' events.</summary>
        private void HookInner(Control c)
        {
            c.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
            c.KeyUp += delegate(object s, KeyEventArgs e) { OnKeyUp(e); };
            c.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
            c.MouseDown += delegate(object s, MouseEventArgs e) { OnMouseDown(Translate(c, e)); };
            c.MouseUp += delegate(object s, MouseEventArgs e) { OnMouseUp(Translate(c, e)); };
            c.MouseMove += delegate(object s, MouseEventArgs e) { OnMouseMove(Translate(c, e)); };
            c.MouseClick += delegate(object s, MouseEventArgs e) { OnMouseClick(Translate(c, e)); };
            c.MouseDoubleClick += delegate(object s, MouseEventArgs e) { OnMouseDoubleClick(Translate(c, e)); };
            c.MouseEnter += delegate { OnMouseEnter(EventArgs.Empty); };
            c.MouseLeave += delegate { OnMouseLeave(EventArgs.Empty); };
            c.MouseWheel += delegate(object s, MouseEventArgs e) { OnMouseWheel(Translate(c, e)); };
            c.Click += delegate { OnClick(EventArgs.Empty); };
            c.DoubleClick += delegate { OnDoubleClick(EventArgs.Empty); };
            c.TextChanged += delegate { OnTextChanged(EventArgs.Empty); };
            c.GotFocus += delegate { properties.SetOwnerEdit(this); };
            c.DragOver += delegate(object s, DragEventArgs e) { properties.RaiseDragOver(this, e); OnDragOver(e); };
            c.DragDrop += delegate(object s, DragEventArgs e) { properties.RaiseDragDrop(this, e); OnDragDrop(e); };
            c.DragEnter += delegate(object s, DragEventArgs e) { properties.RaiseDragEnter(this, e); OnDragEnter(e); };
        }

        private MouseEventArgs Translate(Control from, MouseEventArgs e)
        {
            if (from == this) return e;
            Point p = PointToClient(from.PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
        }

        /// <summary>Routes a part control's input (a side button, a label) like the hosted control's.</summary>
        protected void HookPart(Control part) { HookInner(part); }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            properties.RaiseKeyDown(this, e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            properties.RaiseKeyUp(this, e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            properties.RaiseKeyPress(this, e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            properties.RaiseClick(this, e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            properties.RaiseDoubleClick(this, e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (inner != null && inner.CanFocus) inner.Focus();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                properties.PropertiesChanged -= OnPropertiesChanged;
                if (delayTimer != null) { delayTimer.Dispose(); delayTimer = null; }
            }
            base.Dispose(disposing);
        }
    }
}
