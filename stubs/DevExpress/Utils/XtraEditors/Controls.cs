// Stand-in for the DevExpress library (DevExpress.XtraEditors.Controls), written from the callers'
// usage in 004/005: editor buttons, item lists, editor enums and event arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003, Default }
    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Combo, Delete, OK, Plus, Minus, Redo, Undo, SpinUp, SpinDown, SpinLeft, SpinRight, Search, Clear, DropDown }
    public enum EditValueChangedFiringMode { Default, Buffered, Delayed }
    public enum FilterButtonShowMode { Default, SmartTag, Button }
    public enum InplaceType { Standalone, Grid, Bars, Layout }
    public enum StyleIndeterminate { Unchecked, Grayed, Inactive }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public class EditorButtonImageOptions
    {
        public Image Image { get; set; }
        public int ImageIndex { get; set; }
    }

    /// <summary>A button at the side of a button editor.</summary>
    public class EditorButton
    {
        private readonly EditorButtonImageOptions imageOptions;
        internal event EventHandler Changed;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
            Caption = string.Empty;
            Width = -1;
            Enabled = true;
            Visible = true;
            imageOptions = new EditorButtonImageOptions();
            Appearance = new AppearanceObject();
        }
        /// <summary>
        /// appearanceHovered, appearancePressed, appearanceDisabled and toolTipAnchor are ignored
        /// here. DevExpress keeps them on the button for its hovered, pressed and disabled looks
        /// and for where its tool tip shows.
        /// </summary>
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            EditorButtonImageOptions imageOptions, KeyShortcut shortcut, AppearanceObject appearance,
            AppearanceObject appearanceHovered, AppearanceObject appearancePressed, AppearanceObject appearanceDisabled,
            string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor) : this(kind)
        {
            Caption = caption ?? string.Empty;
            Width = width;
            Enabled = enabled;
            Visible = visible;
            IsLeft = isLeft;
            if (imageOptions != null) this.imageOptions = imageOptions;
            Shortcut = shortcut;
            if (appearance != null) Appearance = appearance;
            ToolTip = toolTip;
            Tag = tag;
            SuperTip = superTip;
        }

        private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        public ButtonPredefines Kind { get; set; }
        /// <summary>
        /// Kind, Caption, IsLeft and the other auto-properties raise no Changed here, so
        /// EditorButtonCollection sends no CollectionChanged for them. Only Width, Enabled, Visible
        /// and Image do. In DevExpress, changing a caption or kind also updates the editor's
        /// buttons.
        /// </summary>
        public string Caption { get; set; }
        private int width;
        /// <summary>Width in pixels; -1 takes the default width.</summary>
        public int Width { get { return width; } set { width = value; OnChanged(); } }
        private bool enabled, visible;
        public bool Enabled { get { return enabled; } set { enabled = value; OnChanged(); } }
        public bool Visible { get { return visible; } set { visible = value; OnChanged(); } }
        public bool IsLeft { get; set; }
        public bool IsDefaultButton { get; set; }
        public string ToolTip { get; set; }
        public object Tag { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public KeyShortcut Shortcut { get; set; }
        public AppearanceObject Appearance { get; private set; }
        public EditorButtonImageOptions ImageOptions { get { return imageOptions; } }
        public Image Image { get { return imageOptions.Image; } set { imageOptions.Image = value; OnChanged(); } }
        public int Index { get; internal set; }
    }

    /// <summary>The buttons of a button editor.</summary>
    public class EditorButtonCollection : CollectionBase
    {
        public event CollectionChangeEventHandler CollectionChanged;

        public EditorButton this[int index] { get { return (EditorButton)List[index]; } }
        public int Add(EditorButton button) { return List.Add(button); }
        public void AddRange(EditorButton[] buttons) { foreach (EditorButton b in buttons) Add(b); }
        public int IndexOf(EditorButton button) { return List.IndexOf(button); }
        public void Remove(EditorButton button) { List.Remove(button); }

        protected override void OnInsertComplete(int index, object value)
        {
            ((EditorButton)value).Changed += OnButtonChanged;
            Reindex();
            OnChanged(CollectionChangeAction.Add, value);
        }
        protected override void OnRemoveComplete(int index, object value)
        {
            ((EditorButton)value).Changed -= OnButtonChanged;
            Reindex();
            OnChanged(CollectionChangeAction.Remove, value);
        }
        protected override void OnClearComplete() { OnChanged(CollectionChangeAction.Refresh, null); }
        private void OnButtonChanged(object sender, EventArgs e) { OnChanged(CollectionChangeAction.Refresh, sender); }
        private void Reindex() { for (int i = 0; i < Count; i++) this[i].Index = i; }
        private void OnChanged(CollectionChangeAction action, object element)
        {
            if (CollectionChanged != null) CollectionChanged(this, new CollectionChangeEventArgs(action, element));
        }
    }

    /// <summary>The items of a combo box editor.</summary>
    public class ComboBoxItemCollection : CollectionBase
    {
        private int updateCount;
        public event CollectionChangeEventHandler CollectionChanged;

        public object this[int index] { get { return List[index]; } set { List[index] = value; } }
        public int Add(object item) { return List.Add(item); }
        public void AddRange(ICollection items)
        {
            BeginUpdate();
            try { foreach (object item in items) Add(item); }
            finally { EndUpdate(); }
        }
        public void Insert(int index, object item) { List.Insert(index, item); }
        public void Remove(object item) { List.Remove(item); }
        public bool Contains(object item) { return List.Contains(item); }
        public int IndexOf(object item) { return List.IndexOf(item); }

        public void BeginUpdate() { updateCount++; }
        public void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0) OnChanged();
        }

        protected override void OnInsertComplete(int index, object value) { OnChanged(); }
        protected override void OnRemoveComplete(int index, object value) { OnChanged(); }
        protected override void OnSetComplete(int index, object oldValue, object newValue) { OnChanged(); }
        protected override void OnClearComplete() { OnChanged(); }
        private void OnChanged()
        {
            if (updateCount == 0 && CollectionChanged != null)
                CollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
        }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(object value) : this(value, true) { }
        public CloseUpEventArgs(object value, bool acceptValue) { Value = value; AcceptValue = acceptValue; }
        public object Value { get; set; }
        public bool AcceptValue { get; set; }
    }
    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText) { Value = value; DisplayText = displayText; }
        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }
    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);
}
