/*
 * Wraps a DevExpress SimpleButton so callers can show, hide, relabel, enable and click it.
 * Visibility is applied to the button's parent container rather than the button itself, and the
 * flag is also cached and stored in the parent's Tag.
 */
using System;
using DevExpress.XtraEditors;
namespace qualenix
{
    /// <summary>
    /// Класс описывает кнопку вместе с панелью, которой она размещена.
    /// </summary>
    [Obsolete("Класс находится в карантине. Не использовать в новом коде.")]
    internal class Button
    {
        private readonly SimpleButton _simple_button;
        private bool _visible;
        internal bool Visible
        {
            // Reports true when the parent is visible or the cached flag is set; without a parent,
            // only the cached flag counts.
            get { return _simple_button != null && _simple_button.Parent != null ? _simple_button.Parent.Visible || _visible : _visible; }
            set
            {
                _visible = value;
                if (_simple_button.Parent != null)
                {
                    _simple_button.Parent.Visible = value;
                    _simple_button.Parent.Tag = value;
                }
            }
        }
        internal string Text
        {
            get { return _simple_button != null ? _simple_button.Text : string.Empty; }
            set { _simple_button.Text = value; }
        }
        internal bool Enabled
        {
            // Reports false when the button has no parent, even if the button itself is enabled.
            get { return _simple_button != null && _simple_button.Parent != null && _simple_button.Enabled; }
            set { if (_simple_button != null) _simple_button.Enabled = value; }
        }
        public Button(SimpleButton btn)
        {
            _simple_button = btn;
        }
        /// <summary>
        /// Эмулирует нажатие кнопки.
        /// </summary>
        internal void Click()
        {
            // Focus is allowed only while PerformClick runs, then turned off again.
            _simple_button.AllowFocus = true;
            _simple_button.PerformClick();
            _simple_button.AllowFocus = false;
        }
    }
}
