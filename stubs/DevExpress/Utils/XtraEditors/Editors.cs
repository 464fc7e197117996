// Stand-in for the DevExpress library (DevExpress.XtraEditors editors), written from the callers'
// usage in 004/005: each editor on the nearest WinForms control, its EditValue shown there and read
// back from it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A one-line text editor over a TextBox; EditValue is the text the user enters.</summary>
    public class TextEdit : BaseEdit
    {
        private Label prompt;

        public TextEdit()
        {
            // Editors over a ComboBox or a date picker read their own value from it.
            TextBox box = TextBox;
            if (box == null) return;
            box.TextChanged += delegate
            {
                if (!IsShowingValue) SetEditValueFromUser(ParseText(box.Text));
                UpdatePrompt();
            };
            box.GotFocus += delegate { UpdatePrompt(); };
            box.LostFocus += delegate { UpdatePrompt(); };
            UpdatePrompt();
        }

        /// <summary>
        /// Shows Properties.NullValuePrompt (or NullText for a null value) in grey over the empty,
        /// unfocused text box; the prompt is never the editor's text.
        /// </summary>
        private void UpdatePrompt()
        {
            TextBox box = TextBox;
            if (box == null) return;
            bool isNull = EditValue == null || EditValue is DBNull;
            // This stub shows the prompt whenever the box is empty, even when the value is an
            // empty string. DevExpress by default shows NullValuePrompt only for a null or DBNull
            // value, unless NullValuePromptShowForEmptyValue is set.
            string text = !string.IsNullOrEmpty(Properties.NullValuePrompt) && box.TextLength == 0 ? Properties.NullValuePrompt
                : isNull && box.TextLength == 0 ? Properties.NullText : null;
            bool show = !string.IsNullOrEmpty(text) && !box.Focused;
            if (!show)
            {
                if (prompt != null) prompt.Visible = false;
                return;
            }
            if (prompt == null)
            {
                prompt = new Label { AutoSize = true, Location = new Point(1, 1), ForeColor = SystemColors.GrayText, BackColor = Color.Transparent, Cursor = Cursors.IBeam };
                prompt.Click += delegate { box.Focus(); };
                box.Controls.Add(prompt);
            }
            prompt.Text = text;
            prompt.Visible = true;
        }

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemTextEdit(); }

        public new RepositoryItemTextEdit Properties { get { return (RepositoryItemTextEdit)base.Properties; } }

        /// <summary>The value the entered text stands for.</summary>
        protected virtual object ParseText(string text) { return text; }

        protected TextBox TextBox { get { return InnerControl as TextBox; } }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            if (TextBox != null)
            {
                TextBox.ReadOnly = Properties.ReadOnly;
                // This stub turns a MaxLength of 0 into the TextBox limit of 32767 characters. In
                // DevExpress, a MaxLength of 0 means there is no limit on length.
                TextBox.MaxLength = Properties.MaxLength > 0 ? Properties.MaxLength : 32767;
                if (Properties.PasswordChar != '\0') TextBox.PasswordChar = Properties.PasswordChar;
                UpdatePrompt();
            }
        }

        protected override void ShowValue(object value)
        {
            base.ShowValue(value);
            UpdatePrompt();
        }

        public void SelectAll() { if (TextBox != null) TextBox.SelectAll(); }
        public int SelectionStart { get { return TextBox != null ? TextBox.SelectionStart : 0; } set { if (TextBox != null) TextBox.SelectionStart = value; } }
        public int SelectionLength { get { return TextBox != null ? TextBox.SelectionLength : 0; } set { if (TextBox != null) TextBox.SelectionLength = value; } }
        public string SelectedText { get { return TextBox != null ? TextBox.SelectedText : string.Empty; } set { if (TextBox != null) TextBox.SelectedText = value; } }
    }

    /// <summary>A multi-line text editor.</summary>
    public class MemoEdit : TextEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMemoEdit(); }
        protected override Control CreateInnerControl()
        {
            return new TextBox { Multiline = true, AutoSize = false, AcceptsReturn = true, BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D };
        }
        protected override Size DefaultSize { get { return new Size(100, 96); } }
        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            TextBox.WordWrap = Properties.WordWrap;
            TextBox.ScrollBars = Properties.ScrollBars;
        }
    }

    public class HyperLinkEdit : TextEdit
    {
        /// <summary>
        /// In this stub the editor is only a text box, and clicking its text opens nothing. In
        /// DevExpress a HyperLinkEdit shows its text as a link and opens it on a click.
        /// </summary>
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemHyperLinkEdit(); }
    }

    /// <summary>A text editor with buttons at its side; a click raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        private readonly List<Control> buttonControls = new List<Control>();

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemButtonEdit(); }

        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }

        public event ButtonPressedEventHandler ButtonClick
        {
            add { Properties.ButtonClick += value; }
            remove { Properties.ButtonClick -= value; }
        }

        public event ButtonPressedEventHandler ButtonPressed
        {
            add { Properties.ButtonPressed += value; }
            remove { Properties.ButtonPressed -= value; }
        }

        /// <summary>Acts as a click of the button.</summary>
        public virtual void PerformClick(EditorButton button)
        {
            if (button == null || !button.Enabled) return;
            Properties.RaiseButtonClick(this, new ButtonPressedEventArgs(button));
        }

        /// <summary>Whether a button is drawn beside the text (a drop-down control draws its own arrow).</summary>
        protected virtual bool ShowsButton(EditorButton button) { return button.Visible; }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            if (TextBox != null)
            {
                TextBox.Visible = Properties.TextEditStyle != TextEditStyles.HideTextEditor;
                if (Properties.TextEditStyle == TextEditStyles.DisableTextEditor) TextBox.ReadOnly = true;
            }
            RebuildButtons();
        }

        private void RebuildButtons()
        {
            foreach (Control c in buttonControls) { Controls.Remove(c); c.Dispose(); }
            buttonControls.Clear();
            foreach (EditorButton button in Properties.Buttons)
            {
                if (!ShowsButton(button)) continue;
                EditorButton b = button;
                var control = new SideButton
                {
                    Dock = b.IsLeft ? DockStyle.Left : DockStyle.Right,
                    Width = b.Width > 0 ? b.Width : 20,
                    Enabled = b.Enabled,
                    TabStop = false,
                    Image = b.Image,
                    Glyph = b.Image != null ? string.Empty : !string.IsNullOrEmpty(b.Caption) ? b.Caption : Glyph(b.Kind),
                };
                control.Click += delegate { PerformClick(b); };
                Controls.Add(control);
                buttonControls.Add(control);
            }
            if (InnerControl != null) InnerControl.BringToFront();
        }

        /// <summary>A side button that draws its glyph across its whole face (a narrow button has no room for padding).</summary>
        private sealed class SideButton : Button
        {
            public string Glyph { get; set; }
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (string.IsNullOrEmpty(Glyph)) return;
                TextRenderer.DrawText(e.Graphics, Glyph, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }

        private static string Glyph(ButtonPredefines kind)
        {
            switch (kind)
            {
                case ButtonPredefines.Ellipsis: return "...";
                case ButtonPredefines.Combo: case ButtonPredefines.DropDown: case ButtonPredefines.Down: case ButtonPredefines.SpinDown: return "\u25BC";
                case ButtonPredefines.Up: case ButtonPredefines.SpinUp: return "\u25B2";
                case ButtonPredefines.Left: case ButtonPredefines.SpinLeft: return "<";
                case ButtonPredefines.Right: case ButtonPredefines.SpinRight: return ">";
                case ButtonPredefines.Close: case ButtonPredefines.Delete: case ButtonPredefines.Clear: return "\u00D7";
                case ButtonPredefines.Plus: return "+";
                case ButtonPredefines.Minus: return "-";
                case ButtonPredefines.OK: return "OK";
                case ButtonPredefines.Search: return "\u2315";
                case ButtonPredefines.Undo: return "\u21B6";
                case ButtonPredefines.Redo: return "\u21B7";
                default: return string.Empty;
            }
        }
    }

    /// <summary>A button editor with a drop-down part; the Combo button opens it.</summary>
    public class PopupBaseEdit : ButtonEdit, DevExpress.Utils.Win.IPopupControl
    {
        private Form popupForm;

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPopupBase(); }

        public new RepositoryItemPopupBase Properties { get { return (RepositoryItemPopupBase)base.Properties; } }

        public event CancelEventHandler QueryPopUp { add { Properties.QueryPopUp += value; } remove { Properties.QueryPopUp -= value; } }
        public event EventHandler Popup { add { Properties.Popup += value; } remove { Properties.Popup -= value; } }
        public event CloseUpEventHandler CloseUp { add { Properties.CloseUp += value; } remove { Properties.CloseUp -= value; } }

        /// <summary>The open drop-down window, or null.</summary>
        [Browsable(false)]
        public Form PopupWindow { get { return popupForm; } }

        [Browsable(false)]
        public virtual bool IsPopupOpen { get { return popupForm != null && popupForm.Visible; } }

        public override void PerformClick(EditorButton button)
        {
            base.PerformClick(button);
            if (button != null && button.Enabled && (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown))
                ShowPopup();
        }

        /// <summary>True when the drop-down may open now (read-only, QueryPopUp).</summary>
        protected bool CanShowPopup()
        {
            if (Properties.ReadOnly && Properties.AllowDropDownWhenReadOnly != DefaultBoolean.True) return false;
            return Properties.RaiseQueryPopUp(this);
        }

        /// <summary>Opens the drop-down below the editor.</summary>
        public virtual void ShowPopup()
        {
            if (IsPopupOpen || !CanShowPopup()) return;
            Form form = CreatePopupForm();
            if (form == null) return;
            popupForm = form;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = PointToScreen(new Point(0, Height));
            if (form.Width < Width) form.Width = Width;
            form.Deactivate += delegate { ClosePopup(); };
            Properties.RaisePopup(this);
            form.Show(FindForm());
        }

        /// <summary>Closes the drop-down and takes its value.</summary>
        public virtual void ClosePopup()
        {
            Form form = popupForm;
            if (form == null) return;
            popupForm = null;
            var popup = form as PopupBaseForm;
            var e = new CloseUpEventArgs(GetPopupValue(form), popup == null || !popup.Cancelled);
            Properties.RaiseCloseUp(this, e);
            if (e.AcceptValue) EditValue = e.Value;
            form.Hide();
            form.BeginInvoke((MethodInvoker)form.Dispose);
        }

        /// <summary>The drop-down window of this editor (none by default).</summary>
        protected virtual Form CreatePopupForm() { return null; }

        /// <summary>The value the drop-down gives when it closes.</summary>
        protected virtual object GetPopupValue(Form popup) { return EditValue; }
    }

    /// <summary>A drop-down that shows the control named in Properties.PopupControl.</summary>
    public class PopupContainerEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPopupContainerEdit(); }
        public new RepositoryItemPopupContainerEdit Properties { get { return (RepositoryItemPopupContainerEdit)base.Properties; } }
        protected override Form CreatePopupForm()
        {
            Control content = Properties.PopupControl;
            if (content == null) return null;
            var form = new PopupContainerForm();
            form.ClientSize = content.Size;
            content.Dock = DockStyle.Fill;
            form.Controls.Add(content);
            form.FormClosing += delegate { form.Controls.Remove(content); };
            form.VisibleChanged += delegate { if (!form.Visible) form.Controls.Remove(content); };
            return form;
        }
    }

    /// <summary>A drop-down memo: the text is edited in a larger box below the editor.</summary>
    public class MemoExEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMemoExEdit(); }
        protected override Form CreatePopupForm()
        {
            var form = new PopupContainerForm { ClientSize = new Size(Math.Max(Width, 200), 120) };
            form.Controls.Add(new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, Text = Text });
            return form;
        }
        protected override object GetPopupValue(Form popup) { return popup.Controls[0].Text; }
    }

    /// <summary>A colour editor: the drop-down is the colour dialog; EditValue is a Color.</summary>
    public class ColorEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemColorEdit(); }
        public Color Color { get { return EditValue is Color ? (Color)EditValue : Color.Empty; } set { EditValue = value; } }
        /// <summary>
        /// This stub opens the modal WinForms colour dialog and returns only after the dialog
        /// closes, and IsPopupOpen stays false the whole time. DevExpress ColorEdit instead opens a
        /// non-modal colour drop-down below the editor.
        /// </summary>
        public override void ShowPopup()
        {
            if (!CanShowPopup()) return;
            Properties.RaisePopup(this);
            using (var dialog = new ColorDialog { Color = Color })
            {
                bool ok = dialog.ShowDialog(FindForm()) == DialogResult.OK;
                var e = new CloseUpEventArgs(ok ? (object)dialog.Color : EditValue, ok);
                Properties.RaiseCloseUp(this, e);
                if (e.AcceptValue) EditValue = e.Value;
            }
        }
    }

    public class ImageEdit : PopupBaseEdit
    {
        /// <summary>
        /// No popup form is created here, because the inherited CreatePopupForm gives null, so the
        /// drop-down never opens. In DevExpress an ImageEdit shows its image in a drop-down.
        /// </summary>
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemImageEdit(); }
    }

    /// <summary>A combo box over a WinForms ComboBox; EditValue is the chosen item or the typed text.</summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        private bool rebuilding;

        public ComboBoxEdit()
        {
            ComboBox combo = Combo;
            combo.SelectedIndexChanged += delegate
            {
                if (rebuilding) return;
                if (!IsShowingValue) SetEditValueFromUser(combo.SelectedIndex >= 0 ? combo.SelectedItem : (object)combo.Text);
                Properties.RaiseSelectedIndexChanged(this);
            };
            combo.TextChanged += delegate
            {
                if (rebuilding || IsShowingValue) return;
                if (combo.SelectedIndex >= 0 && combo.Text == combo.GetItemText(combo.SelectedItem)) SetEditValueFromUser(combo.SelectedItem);
                else SetEditValueFromUser(combo.Text);
            };
            combo.DropDown += delegate
            {
                if (!CanShowPopup()) { combo.DroppedDown = false; return; }
                Properties.RaisePopup(this);
            };
            combo.DropDownClosed += delegate
            {
                var e = new CloseUpEventArgs(combo.SelectedIndex >= 0 ? combo.SelectedItem : null);
                Properties.RaiseCloseUp(this, e);
            };
        }

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemComboBox(); }
        protected override Control CreateInnerControl() { return new ComboBox { IntegralHeight = false, FlatStyle = FlatStyle.Standard }; }

        public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)base.Properties; } }

        private ComboBox Combo { get { return (ComboBox)InnerControl; } }

        /// <summary>With the text editor hidden only the buttons show, and the Combo button opens a list of the items.</summary>
        private bool TextHidden { get { return Properties.TextEditStyle == TextEditStyles.HideTextEditor; } }

        protected override bool ShowsButton(EditorButton button)
        {
            if (TextHidden) return base.ShowsButton(button);
            return base.ShowsButton(button) && button.Kind != ButtonPredefines.Combo && button.Kind != ButtonPredefines.DropDown;
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            ComboBox combo = Combo;
            combo.Visible = !TextHidden;
            rebuilding = true;
            try
            {
                combo.BeginUpdate();
                combo.Items.Clear();
                foreach (object item in Properties.Items) combo.Items.Add(item);
                combo.EndUpdate();
                combo.MaxDropDownItems = Math.Max(1, Math.Min(100, Properties.DropDownRows));
                combo.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard && !Properties.ReadOnly
                    ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
                combo.Sorted = Properties.Sorted;
            }
            finally { rebuilding = false; }
        }

        protected override void ShowValue(object value)
        {
            ComboBox combo = Combo;
            int index = value == null ? -1 : combo.Items.IndexOf(value);
            if (index < 0 && value != null)
            {
                string text = Properties.GetDisplayText(value);
                for (int i = 0; i < combo.Items.Count && index < 0; i++)
                    if (combo.GetItemText(combo.Items[i]) == text && combo.Items[i] is string && value is string) index = i;
            }
            combo.SelectedIndex = index;
            if (index < 0 && combo.DropDownStyle == ComboBoxStyle.DropDown) combo.Text = Properties.GetDisplayText(value);
        }

        /// <summary>The chosen item: the editor's value.</summary>
        [Browsable(false)]
        public object SelectedItem { get { return EditValue; } set { EditValue = value; } }

        /// <summary>The index of the value in Properties.Items, -1 when it is none of them.</summary>
        [Browsable(false)]
        public int SelectedIndex
        {
            get { return EditValue == null ? -1 : Properties.Items.IndexOf(EditValue); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value] : null; }
        }

        public event EventHandler SelectedValueChanged { add { Properties.SelectedValueChanged += value; } remove { Properties.SelectedValueChanged -= value; } }
        public event EventHandler SelectedIndexChanged { add { Properties.SelectedIndexChanged += value; } remove { Properties.SelectedIndexChanged -= value; } }

        public override bool IsPopupOpen { get { return TextHidden ? base.IsPopupOpen : Combo.DroppedDown; } }

        public override void ShowPopup()
        {
            if (TextHidden) base.ShowPopup();
            else if (CanShowPopup()) Combo.DroppedDown = true;
        }

        public override void ClosePopup()
        {
            if (TextHidden) base.ClosePopup();
            else Combo.DroppedDown = false;
        }

        /// <summary>The list of items a hidden-text combo box drops down; a click or Enter chooses.</summary>
        protected override Form CreatePopupForm()
        {
            var form = new PopupContainerForm();
            var list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            foreach (object item in Properties.Items) list.Items.Add(item);
            list.SelectedIndex = Properties.Items.IndexOf(EditValue);
            list.Click += delegate { if (list.SelectedIndex >= 0) ClosePopup(); };
            list.KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Enter) ClosePopup(); };
            form.Controls.Add(list);
            int rows = Math.Max(1, Math.Min(Properties.DropDownRows, Properties.Items.Count));
            form.ClientSize = new Size(Math.Max(Width, 120), rows * list.ItemHeight + 4);
            return form;
        }

        protected override object GetPopupValue(Form popup)
        {
            var list = (ListBox)popup.Controls[0];
            return list.SelectedIndex >= 0 ? list.SelectedItem : EditValue;
        }
    }

    public class MRUEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMRUEdit(); }
    }

    public class ImageComboBoxEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemImageComboBox(); }
    }

    public class FontEdit : ComboBoxEdit
    {
        /// <summary>
        /// This stub lists only Properties.Items. DevExpress FontEdit fills its list with the fonts
        /// installed on the system.
        /// </summary>
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemFontEdit(); }
    }

    /// <summary>
    /// A drop-down list of check boxes (a CheckedPopupContainerForm); EditValue is the checked items'
    /// text joined by the separator.
    /// </summary>
    public class CheckedComboBoxEdit : PopupBaseEdit
    {
        public CheckedComboBoxEdit() { Properties.TextEditStyle = TextEditStyles.DisableTextEditor; }

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemCheckedComboBoxEdit(); }

        public new RepositoryItemCheckedComboBoxEdit Properties { get { return (RepositoryItemCheckedComboBoxEdit)base.Properties; } }

        private string[] CheckedTexts()
        {
            string text = Convert.ToString(EditValue);
            string[] parts = text.Split(Properties.SeparatorChar);
            for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
            return parts;
        }

        protected override Form CreatePopupForm()
        {
            var form = new CheckedPopupContainerForm();
            var checkedTexts = new List<string>(CheckedTexts());
            foreach (object item in Properties.Items)
                form.CheckedListBox.Items.Add(item, checkedTexts.Contains(Convert.ToString(item)));
            form.ClientSize = new Size(Math.Max(Width, 150), Math.Min(300, 20 + 18 * Math.Max(1, Properties.Items.Count)));
            return form;
        }

        protected override object GetPopupValue(Form popup)
        {
            var list = ((CheckedPopupContainerForm)popup).CheckedListBox;
            var texts = new List<string>();
            foreach (object item in list.CheckedItems) texts.Add(Convert.ToString(item));
            return string.Join(Properties.SeparatorChar + " ", texts.ToArray());
        }
    }

    /// <summary>A list of values from a data source over a drop-down ComboBox; EditValue is the chosen value member.</summary>
    public class LookUpEditBase : PopupBaseEdit
    {
        public LookUpEditBase()
        {
            var combo = (ComboBox)InnerControl;
            combo.SelectedIndexChanged += delegate
            {
                if (IsShowingValue) return;
                SetEditValueFromUser(string.IsNullOrEmpty(combo.ValueMember) ? combo.SelectedItem : combo.SelectedValue);
            };
        }
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemLookUpEdit(); }
        /// <summary>
        /// The drop-down here is a plain ComboBox list of display values. DevExpress LookUpEdit
        /// opens a popup with column headers.
        /// </summary>
        protected override Control CreateInnerControl() { return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, IntegralHeight = false }; }
        public new RepositoryItemLookUpEditBase Properties { get { return (RepositoryItemLookUpEditBase)base.Properties; } }
        protected override bool ShowsButton(EditorButton button)
        {
            return base.ShowsButton(button) && button.Kind != ButtonPredefines.Combo && button.Kind != ButtonPredefines.DropDown;
        }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            var combo = (ComboBox)InnerControl;
            combo.DataSource = Properties.DataSource;
            if (Properties.DataSource != null)
            {
                combo.DisplayMember = Properties.DisplayMember ?? string.Empty;
                combo.ValueMember = Properties.ValueMember ?? string.Empty;
            }
        }
        protected override void ShowValue(object value)
        {
            var combo = (ComboBox)InnerControl;
            if (value == null) combo.SelectedIndex = -1;
            else if (!string.IsNullOrEmpty(combo.ValueMember)) combo.SelectedValue = value;
            else combo.SelectedItem = value;
        }
        public override void ShowPopup() { if (CanShowPopup()) ((ComboBox)InnerControl).DroppedDown = true; }
    }

    public class LookUpEdit : LookUpEditBase
    {
        public new RepositoryItemLookUpEdit Properties { get { return (RepositoryItemLookUpEdit)base.Properties; } }
    }

    public class GridLookUpEdit : LookUpEditBase
    {
        /// <summary>
        /// In this stub it is the same ComboBox list as LookUpEditBase. DevExpress GridLookUpEdit
        /// shows a full grid view in its drop-down.
        /// </summary>
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemGridLookUpEdit(); }
    }

    /// <summary>A date editor over a DateTimePicker; EditValue is a DateTime (null until one is chosen).</summary>
    public class DateEdit : PopupBaseEdit
    {
        public DateEdit()
        {
            var picker = Picker;
            picker.ValueChanged += delegate { if (!IsShowingValue) SetEditValueFromUser(picker.Value); };
        }
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemDateEdit(); }
        protected override Control CreateInnerControl() { return new DateTimePicker { Format = DateTimePickerFormat.Short }; }
        public new RepositoryItemDateEdit Properties { get { return (RepositoryItemDateEdit)base.Properties; } }
        protected DateTimePicker Picker { get { return (DateTimePicker)InnerControl; } }
        protected override bool ShowsButton(EditorButton button)
        {
            return base.ShowsButton(button) && button.Kind != ButtonPredefines.Combo && button.Kind != ButtonPredefines.DropDown;
        }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Picker.Enabled = !Properties.ReadOnly;
            if (!string.IsNullOrEmpty(Properties.DisplayFormatString))
            {
                Picker.Format = DateTimePickerFormat.Custom;
                Picker.CustomFormat = Properties.DisplayFormatString;
            }
        }
        protected override void ShowValue(object value)
        {
            // A value that is not a DateTime, null included, leaves the picker on its last date,
            // so the editor never looks empty. DevExpress DateEdit shows empty text for a null
            // value.
            if (value is DateTime)
            {
                DateTime d = (DateTime)value;
                if (d < Picker.MinDate) d = Picker.MinDate;
                if (d > Picker.MaxDate) d = Picker.MaxDate;
                Picker.Value = d;
            }
        }
        [Browsable(false)]
        public DateTime DateTime
        {
            get { return EditValue is DateTime ? (DateTime)EditValue : DateTime.MinValue; }
            set { EditValue = value; }
        }
    }

    public class TimeEdit : DateEdit
    {
        public TimeEdit() { Picker.Format = DateTimePickerFormat.Time; Picker.ShowUpDown = true; }
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemTimeEdit(); }
        public DateTime Time { get { return DateTime; } set { DateTime = value; } }
    }

    /// <summary>A number editor; EditValue is the decimal the text stands for.</summary>
    public class CalcEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemCalcEdit(); }
        public new RepositoryItemCalcEdit Properties { get { return (RepositoryItemCalcEdit)base.Properties; } }
        /// <summary>
        /// This stub has no calculator. The Combo button is hidden and no popup form is created, so
        /// only typed text sets the value. DevExpress CalcEdit opens a calculator drop-down.
        /// </summary>
        protected override bool ShowsButton(EditorButton button)
        {
            return base.ShowsButton(button) && button.Kind != ButtonPredefines.Combo && button.Kind != ButtonPredefines.DropDown;
        }
        protected override object ParseText(string text)
        {
            decimal d;
            if (string.IsNullOrEmpty(text.Trim())) return null;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out d)) return d;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            return EditValue;
        }
        [Browsable(false)]
        public decimal Value
        {
            get
            {
                try { return EditValue == null || EditValue is DBNull ? 0m : Convert.ToDecimal(EditValue, CultureInfo.CurrentCulture); }
                catch (FormatException) { return 0m; }
            }
            set { EditValue = value; }
        }
    }

    /// <summary>A number editor with spin buttons over a NumericUpDown; EditValue is a decimal.</summary>
    public class SpinEdit : BaseEdit
    {
        public SpinEdit()
        {
            var spin = Spin;
            spin.ValueChanged += delegate { if (!IsShowingValue) SetEditValueFromUser(spin.Value); };
        }
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemSpinEdit(); }
        protected override Control CreateInnerControl() { return new NumericUpDown(); }
        public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)base.Properties; } }
        private NumericUpDown Spin { get { return (NumericUpDown)InnerControl; } }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            // When MinValue and MaxValue are both 0, this stub still limits the value to
            // ±1,000,000,000,000. DevExpress SpinEdit applies no range limit in that case.
            bool bounded = Properties.MinValue != 0 || Properties.MaxValue != 0;
            Spin.Minimum = bounded ? Properties.MinValue : -1000000000000m;
            Spin.Maximum = bounded ? Properties.MaxValue : 1000000000000m;
            Spin.Increment = Properties.Increment;
            Spin.DecimalPlaces = Properties.IsFloatValue ? 2 : 0;
            Spin.ReadOnly = Properties.ReadOnly;
        }
        protected override void ShowValue(object value)
        {
            decimal d;
            try { d = value == null || value is DBNull ? 0m : Convert.ToDecimal(value, CultureInfo.CurrentCulture); }
            catch (FormatException) { return; }
            Spin.Value = Math.Max(Spin.Minimum, Math.Min(Spin.Maximum, d));
        }
        [Browsable(false)]
        public decimal Value { get { return Spin.Value; } set { EditValue = value; } }
    }

    /// <summary>A check box; EditValue is Properties.ValueChecked / ValueUnchecked / ValueGrayed.</summary>
    public class CheckEdit : BaseEdit
    {
        public CheckEdit()
        {
            var box = Box;
            box.CheckStateChanged += delegate
            {
                if (!IsShowingValue) SetEditValueFromUser(Properties.GetValue(box.CheckState));
                if (CheckStateChanged != null) CheckStateChanged(this, EventArgs.Empty);
                if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
                Properties.RaiseCheckStateChanged(this);
            };
            EditValue = Properties.ValueUnchecked;
        }
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemCheckEdit(); }
        protected override Control CreateInnerControl() { return new CheckBox { AutoCheck = true }; }
        public new RepositoryItemCheckEdit Properties { get { return (RepositoryItemCheckEdit)base.Properties; } }
        private CheckBox Box { get { return (CheckBox)InnerControl; } }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Box.Text = Properties.Caption;
            Box.ThreeState = Properties.AllowGrayed;
            Box.AutoCheck = !Properties.ReadOnly;
        }
        protected override void ShowValue(object value) { Box.CheckState = Properties.GetCheckState(value); }

        public override string Text { get { return Properties.Caption; } set { Properties.Caption = value; } }

        public bool Checked
        {
            get { return Box.CheckState == CheckState.Checked; }
            set { EditValue = Properties.GetValue(value ? CheckState.Checked : CheckState.Unchecked); }
        }

        public CheckState CheckState
        {
            get { return Box.CheckState; }
            set { EditValue = Properties.GetValue(value); }
        }

        public event EventHandler CheckedChanged;
        public event EventHandler CheckStateChanged;
    }

    /// <summary>An image editor over a PictureBox; EditValue is the Image (or its bytes).</summary>
    public class PictureEdit : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPictureEdit(); }
        protected override Control CreateInnerControl() { return new PictureBox { SizeMode = PictureBoxSizeMode.Zoom }; }
        public new RepositoryItemPictureEdit Properties { get { return (RepositoryItemPictureEdit)base.Properties; } }
        protected override void ShowValue(object value)
        {
            var box = (PictureBox)InnerControl;
            var bytes = value as byte[];
            if (bytes != null)
            {
                try { box.Image = Image.FromStream(new System.IO.MemoryStream(bytes)); }
                catch (ArgumentException) { box.Image = null; }
            }
            else box.Image = value as Image;
        }
        public Image Image { get { return ((PictureBox)InnerControl).Image; } set { EditValue = value; } }
    }

    /// <summary>Radio buttons for Properties.Items; EditValue is the chosen item's Value.</summary>
    public class RadioGroup : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemRadioGroup(); }
        protected override Control CreateInnerControl() { return new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown }; }
        public new RepositoryItemRadioGroup Properties { get { return (RepositoryItemRadioGroup)base.Properties; } }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Control panel = InnerControl;
            panel.Controls.Clear();
            foreach (RadioGroupItem item in Properties.Items)
            {
                RadioGroupItem it = item;
                var radio = new RadioButton { Text = it.Description, Tag = it, AutoSize = true };
                radio.CheckedChanged += delegate { if (radio.Checked && !IsShowingValue) SetEditValueFromUser(it.Value); };
                panel.Controls.Add(radio);
            }
        }
        protected override void ShowValue(object value)
        {
            foreach (RadioButton radio in InnerControl.Controls) radio.Checked = Equals(((RadioGroupItem)radio.Tag).Value, value);
        }
        public int SelectedIndex
        {
            get { return Properties.Items.FindIndex(i => Equals(i.Value, EditValue)); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null; }
        }
    }

    /// <summary>A track bar; EditValue is the int position.</summary>
    public class TrackBarControl : BaseEdit
    {
        public TrackBarControl()
        {
            var bar = Bar;
            bar.ValueChanged += delegate { if (!IsShowingValue) SetEditValueFromUser(bar.Value); };
        }
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemTrackBar(); }
        protected override Control CreateInnerControl() { return new TrackBar { TickStyle = TickStyle.None, AutoSize = false }; }
        public new RepositoryItemTrackBar Properties { get { return (RepositoryItemTrackBar)base.Properties; } }
        private TrackBar Bar { get { return (TrackBar)InnerControl; } }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Bar.Minimum = Math.Min(Properties.Minimum, Properties.Maximum);
            Bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
            Bar.Enabled = !Properties.ReadOnly;
        }
        protected override void ShowValue(object value)
        {
            int v;
            try { v = value == null || value is DBNull ? Bar.Minimum : Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch (FormatException) { return; }
            Bar.Value = Math.Max(Bar.Minimum, Math.Min(Bar.Maximum, v));
        }
        public int Value { get { return Bar.Value; } set { EditValue = value; } }
    }

    public class RangeTrackBarControl : TrackBarControl
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemRangeTrackBar(); }
    }

    public class ZoomTrackBarControl : TrackBarControl
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemZoomTrackBar(); }
    }

    /// <summary>A progress bar; EditValue is the int position.</summary>
    public class ProgressBarControl : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemProgressBar(); }
        protected override Control CreateInnerControl() { return new ProgressBar(); }
        public new RepositoryItemProgressBar Properties { get { return (RepositoryItemProgressBar)base.Properties; } }
        private ProgressBar Bar { get { return (ProgressBar)InnerControl; } }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            Bar.Minimum = Math.Min(Properties.Minimum, Properties.Maximum);
            Bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
            Bar.Step = Properties.Step;
        }
        protected override void ShowValue(object value)
        {
            int v;
            try { v = value == null || value is DBNull ? Bar.Minimum : Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch (FormatException) { return; }
            Bar.Value = Math.Max(Bar.Minimum, Math.Min(Bar.Maximum, v));
        }
        public int Position { get { return Bar.Value; } set { EditValue = value; } }
        public void PerformStep() { Position = Math.Min(Bar.Maximum, Position + Bar.Step); }
        public void Increment(int value) { Position = Math.Max(Bar.Minimum, Math.Min(Bar.Maximum, Position + value)); }
    }

    /// <summary>A marquee progress bar that runs until Properties.Stopped.</summary>
    public class MarqueeProgressBarControl : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMarqueeProgressBar(); }
        protected override Control CreateInnerControl() { return new ProgressBar { Style = ProgressBarStyle.Marquee }; }
        public new RepositoryItemMarqueeProgressBar Properties { get { return (RepositoryItemMarqueeProgressBar)base.Properties; } }
        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            var bar = (ProgressBar)InnerControl;
            bar.Style = Properties.Stopped ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
            bar.MarqueeAnimationSpeed = Properties.MarqueeAnimationSpeed;
            if (Properties.Stopped) bar.Value = bar.Minimum;
        }
        protected override void ShowValue(object value) { }
    }
}

namespace DevExpress.XtraEditors.Popup
{
    /// <summary>A borderless window that an editor opens below itself.</summary>
    public class PopupBaseForm : Form
    {
        public PopupBaseForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter)
            {
                Cancelled = e.KeyCode == Keys.Escape;
                Hide();
                OnDeactivate(EventArgs.Empty);
            }
        }

        /// <summary>True when the drop-down was closed with Escape: its value is not taken.</summary>
        public bool Cancelled { get; private set; }
    }

    public class PopupContainerForm : PopupBaseForm
    {
    }

    /// <summary>The drop-down of a checked combo box: a checked list of its items.</summary>
    public class CheckedPopupContainerForm : PopupContainerForm
    {
        private readonly CheckedListBoxControl list = new CheckedListBoxControl { Dock = DockStyle.Fill, CheckOnClick = true };
        public CheckedPopupContainerForm() { Controls.Add(list); }
        public CheckedListBoxControl CheckedListBox { get { return list; } }
    }
}
