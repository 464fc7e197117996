// Stand-in for the DevExpress library (DevExpress.Utils appearance objects), written from the
// callers' usage in 004/005: colours, font and text layout that a control applies to itself.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum EditorShowMode { Default, MouseDown, MouseUp, Click, MouseDownFocused }
    // Captions beside a control (Left, Right) come before those above or below it: 004 ObjectControl compares with <= Right.
    public enum Locations { Default, Left, Right, Top, Bottom }
    public enum ToolTipAnchor { Default, Object, Cursor }

    /// <summary>Which of an appearance's values override the control's own.</summary>
    public class AppearanceOptions
    {
        private bool useBackColor, useForeColor, useFont, useTextOptions, useBorderColor, useImage;
        internal event EventHandler Changed;
        private bool Set(ref bool field, bool value)
        {
            if (field != value) { field = value; if (Changed != null) Changed(this, EventArgs.Empty); }
            return value;
        }
        public bool UseBackColor { get { return useBackColor; } set { Set(ref useBackColor, value); } }
        public bool UseForeColor { get { return useForeColor; } set { Set(ref useForeColor, value); } }
        public bool UseFont { get { return useFont; } set { Set(ref useFont, value); } }
        public bool UseTextOptions { get { return useTextOptions; } set { Set(ref useTextOptions, value); } }
        public bool UseBorderColor { get { return useBorderColor; } set { Set(ref useBorderColor, value); } }
        public bool UseImage { get { return useImage; } set { Set(ref useImage, value); } }
    }

    /// <summary>Text alignment, wrapping and trimming of an appearance.</summary>
    public class TextOptions
    {
        private HorzAlignment hAlignment;
        private VertAlignment vAlignment;
        private WordWrap wordWrap;
        private Trimming trimming;
        internal event EventHandler Changed;

        public TextOptions() { }
        public TextOptions(HorzAlignment hAlignment, VertAlignment vAlignment, WordWrap wordWrap, Trimming trimming)
        {
            this.hAlignment = hAlignment;
            this.vAlignment = vAlignment;
            this.wordWrap = wordWrap;
            this.trimming = trimming;
        }
        private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
        public HorzAlignment HAlignment { get { return hAlignment; } set { hAlignment = value; OnChanged(); } }
        public VertAlignment VAlignment { get { return vAlignment; } set { vAlignment = value; OnChanged(); } }
        public WordWrap WordWrap { get { return wordWrap; } set { wordWrap = value; OnChanged(); } }
        public Trimming Trimming { get { return trimming; } set { trimming = value; OnChanged(); } }

        /// <summary>The content alignment these options describe (Default counts as near/top).</summary>
        public ContentAlignment ToContentAlignment()
        {
            int col = hAlignment == HorzAlignment.Center ? 1 : hAlignment == HorzAlignment.Far ? 2 : 0;
            int row = vAlignment == VertAlignment.Center ? 1 : vAlignment == VertAlignment.Bottom ? 2 : 0;
            return (ContentAlignment)(1 << (row * 4 + col));
        }

        internal void FillStringFormat(StringFormat format)
        {
            format.Alignment = hAlignment == HorzAlignment.Center ? StringAlignment.Center
                : hAlignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
            format.LineAlignment = vAlignment == VertAlignment.Top ? StringAlignment.Near
                : vAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
            if (wordWrap == WordWrap.NoWrap) format.FormatFlags |= StringFormatFlags.NoWrap;
            else format.FormatFlags &= ~StringFormatFlags.NoWrap;
            switch (trimming)
            {
                case Trimming.None: format.Trimming = StringTrimming.None; break;
                case Trimming.Word: format.Trimming = StringTrimming.Word; break;
                case Trimming.EllipsisCharacter: format.Trimming = StringTrimming.EllipsisCharacter; break;
                case Trimming.EllipsisWord: format.Trimming = StringTrimming.EllipsisWord; break;
                case Trimming.EllipsisPath: format.Trimming = StringTrimming.EllipsisPath; break;
                default: format.Trimming = StringTrimming.Character; break;
            }
        }
    }

    /// <summary>
    /// Colours, font, image and text layout. Setting a value turns its Use* option on; a control
    /// that owns the appearance applies the used values to itself (ApplyTo) whenever they change.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AppearanceObject
    {
        private Color backColor = Color.Empty, backColor2 = Color.Empty, borderColor = Color.Empty, foreColor = Color.Empty;
        private Font font;
        private Image image;
        private ContentAlignment imageAlign = ContentAlignment.MiddleCenter;
        private LinearGradientMode gradientMode = LinearGradientMode.Horizontal;
        private readonly AppearanceOptions options = new AppearanceOptions();
        private readonly TextOptions textOptions = new TextOptions();
        private StringFormat stringFormat;

        /// <summary>Raised when a value or option changes.</summary>
        public event EventHandler Changed;

        public AppearanceObject()
        {
            options.Changed += delegate { OnChanged(); };
            textOptions.Changed += delegate { stringFormat = null; options.UseTextOptions = true; OnChanged(); };
        }

        protected virtual void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        public Color BackColor { get { return backColor; } set { backColor = value; options.UseBackColor = true; OnChanged(); } }
        public Color BackColor2 { get { return backColor2; } set { backColor2 = value; OnChanged(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; options.UseBorderColor = true; OnChanged(); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; options.UseForeColor = true; OnChanged(); } }
        public Font Font { get { return font ?? Control.DefaultFont; } set { font = value; options.UseFont = value != null; OnChanged(); } }
        public Image Image { get { return image; } set { image = value; options.UseImage = value != null; OnChanged(); } }
        public ContentAlignment ImageAlign { get { return imageAlign; } set { imageAlign = value; OnChanged(); } }
        public LinearGradientMode GradientMode { get { return gradientMode; } set { gradientMode = value; OnChanged(); } }
        public AppearanceOptions Options { get { return options; } }
        public TextOptions TextOptions { get { return textOptions; } }

        /// <summary>The string format these text options describe; the same object until they change.</summary>
        public StringFormat GetStringFormat()
        {
            if (stringFormat == null)
            {
                stringFormat = new StringFormat();
                textOptions.FillStringFormat(stringFormat);
            }
            return stringFormat;
        }

        /// <summary>Copies every value and option of another appearance.</summary>
        public virtual void Assign(AppearanceObject source)
        {
            if (source == null) return;
            backColor = source.backColor; backColor2 = source.backColor2; borderColor = source.borderColor;
            foreColor = source.foreColor; font = source.font; image = source.image; imageAlign = source.imageAlign;
            gradientMode = source.gradientMode;
            options.UseBackColor = source.options.UseBackColor; options.UseForeColor = source.options.UseForeColor;
            options.UseFont = source.options.UseFont; options.UseTextOptions = source.options.UseTextOptions;
            options.UseBorderColor = source.options.UseBorderColor; options.UseImage = source.options.UseImage;
            textOptions.HAlignment = source.textOptions.HAlignment; textOptions.VAlignment = source.textOptions.VAlignment;
            textOptions.WordWrap = source.textOptions.WordWrap; textOptions.Trimming = source.textOptions.Trimming;
            OnChanged();
        }

        /// <summary>Puts the used colours and font on a control.</summary>
        public void ApplyTo(Control control)
        {
            if (control == null) return;
            if (options.UseBackColor && !backColor.IsEmpty)
                try { control.BackColor = backColor; } catch (ArgumentException) { } // a control without transparent back colours keeps its own
            if (options.UseForeColor && !foreColor.IsEmpty) control.ForeColor = foreColor;
            if (options.UseFont && font != null) control.Font = font;
        }

        /// <summary>Applies the appearance to the control now and again after each change.</summary>
        public void Attach(Control control)
        {
            Changed += delegate { ApplyTo(control); };
        }
    }

    /// <summary>An appearance that designer code builds and hands to buttons and items.</summary>
    public class SerializableAppearanceObject : AppearanceObject
    {
    }
}
