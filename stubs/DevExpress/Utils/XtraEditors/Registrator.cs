// Stand-in for the DevExpress library (DevExpress.XtraEditors.Registrator, .ViewInfo, .Drawing),
// written from the callers' usage in 004/005: the table of editors by name, and the view info and
// painter classes the project's own editors derive from.
using System;
using System.Collections;
using System.Drawing;
using DevExpress.Accessibility;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.XtraEditors.Registrator
{
    /// <summary>Names the static method that registers a repository item class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UserRepositoryItemAttribute : Attribute
    {
        public UserRepositoryItemAttribute(string registerMethodName) { RegisterMethodName = registerMethodName; }
        public string RegisterMethodName { get; private set; }
    }

    /// <summary>An editor under its name: the editor, repository item, view info and painter types.</summary>
    public class EditorClassInfo
    {
        public EditorClassInfo(string name, Type editorType, Type repositoryType, Type viewInfoType,
            BaseEditPainter painter, bool designTimeVisible, Image image, Type accessibleType)
        {
            Name = name;
            EditorType = editorType;
            RepositoryType = repositoryType;
            ViewInfoType = viewInfoType;
            Painter = painter;
            DesignTimeVisible = designTimeVisible;
            Image = image;
            AccessibleType = accessibleType;
        }
        public string Name { get; private set; }
        public Type EditorType { get; private set; }
        public Type RepositoryType { get; private set; }
        public Type ViewInfoType { get; private set; }
        public BaseEditPainter Painter { get; private set; }
        public bool DesignTimeVisible { get; private set; }
        public Image Image { get; private set; }
        public Type AccessibleType { get; private set; }

        /// <summary>A view info of the registered type for an item, or null.</summary>
        public BaseEditViewInfo CreateViewInfo(RepositoryItem item)
        {
            if (ViewInfoType == null) return null;
            return Activator.CreateInstance(ViewInfoType, item) as BaseEditViewInfo;
        }
    }

    public class EditorClassInfoCollection : CollectionBase
    {
        public EditorClassInfo this[int index] { get { return (EditorClassInfo)List[index]; } }
        public EditorClassInfo this[string name]
        {
            get
            {
                if (name == null) return null;
                foreach (EditorClassInfo info in List) if (info.Name == name) return info;
                return null;
            }
        }
        /// <summary>Adds an editor; one registered under the same name before is replaced.</summary>
        public void Add(EditorClassInfo info)
        {
            EditorClassInfo old = this[info.Name];
            if (old != null) List.Remove(old);
            List.Add(info);
        }
        public bool Contains(string name) { return this[name] != null; }
    }

    /// <summary>The registered editors; the stock ones are there from the start.</summary>
    public class EditorRegistrationInfo
    {
        private static EditorRegistrationInfo defaultInfo;
        private readonly EditorClassInfoCollection editors = new EditorClassInfoCollection();

        public static EditorRegistrationInfo Default
        {
            get
            {
                if (defaultInfo == null)
                {
                    defaultInfo = new EditorRegistrationInfo();
                    defaultInfo.RegisterStockEditors();
                }
                return defaultInfo;
            }
        }

        public EditorClassInfoCollection Editors { get { return editors; } }

        private void Register(string name, Type editor, Type item, Type viewInfo, BaseEditPainter painter)
        {
            editors.Add(new EditorClassInfo(name, editor, item, viewInfo, painter, true, null, typeof(BaseAccessible)));
        }

        private void RegisterStockEditors()
        {
            var text = new TextEditPainter();
            var button = new ButtonEditPainter();
            Register("TextEdit", typeof(TextEdit), typeof(RepositoryItemTextEdit), typeof(TextEditViewInfo), text);
            Register("MemoEdit", typeof(MemoEdit), typeof(RepositoryItemMemoEdit), typeof(TextEditViewInfo), text);
            Register("HyperLinkEdit", typeof(HyperLinkEdit), typeof(RepositoryItemHyperLinkEdit), typeof(TextEditViewInfo), text);
            Register("ButtonEdit", typeof(ButtonEdit), typeof(RepositoryItemButtonEdit), typeof(ButtonEditViewInfo), button);
            Register("PopupContainerEdit", typeof(PopupContainerEdit), typeof(RepositoryItemPopupContainerEdit), typeof(ButtonEditViewInfo), button);
            Register("ColorEdit", typeof(ColorEdit), typeof(RepositoryItemColorEdit), typeof(ButtonEditViewInfo), button);
            Register("ImageEdit", typeof(ImageEdit), typeof(RepositoryItemImageEdit), typeof(ButtonEditViewInfo), button);
            Register("MemoExEdit", typeof(MemoExEdit), typeof(RepositoryItemMemoExEdit), typeof(ButtonEditViewInfo), button);
            Register("ComboBoxEdit", typeof(ComboBoxEdit), typeof(RepositoryItemComboBox), typeof(ComboBoxViewInfo), button);
            Register("MRUEdit", typeof(MRUEdit), typeof(RepositoryItemMRUEdit), typeof(ComboBoxViewInfo), button);
            Register("ImageComboBoxEdit", typeof(ImageComboBoxEdit), typeof(RepositoryItemImageComboBox), typeof(ComboBoxViewInfo), button);
            Register("FontEdit", typeof(FontEdit), typeof(RepositoryItemFontEdit), typeof(ComboBoxViewInfo), button);
            Register("CheckedComboBoxEdit", typeof(CheckedComboBoxEdit), typeof(RepositoryItemCheckedComboBoxEdit), typeof(ButtonEditViewInfo), button);
            Register("LookUpEdit", typeof(LookUpEdit), typeof(RepositoryItemLookUpEdit), typeof(ButtonEditViewInfo), button);
            Register("GridLookUpEdit", typeof(GridLookUpEdit), typeof(RepositoryItemGridLookUpEdit), typeof(ButtonEditViewInfo), button);
            Register("DateEdit", typeof(DateEdit), typeof(RepositoryItemDateEdit), typeof(DateEditViewInfo), button);
            Register("TimeEdit", typeof(TimeEdit), typeof(RepositoryItemTimeEdit), typeof(DateEditViewInfo), button);
            Register("CalcEdit", typeof(CalcEdit), typeof(RepositoryItemCalcEdit), typeof(ButtonEditViewInfo), button);
            Register("SpinEdit", typeof(SpinEdit), typeof(RepositoryItemSpinEdit), typeof(ButtonEditViewInfo), button);
            // From here on, CheckEdit, PictureEdit, RadioGroup and the track bar and progress bar
            // editors get the plain BaseEditPainter and BaseEditViewInfo, so they draw only a
            // border and their display text. In DevExpress, each of these editors has its own
            // painter that draws its check box, picture, radio buttons, track or bar.
            Register("CheckEdit", typeof(CheckEdit), typeof(RepositoryItemCheckEdit), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("PictureEdit", typeof(PictureEdit), typeof(RepositoryItemPictureEdit), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("RadioGroup", typeof(RadioGroup), typeof(RepositoryItemRadioGroup), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("TrackBarControl", typeof(TrackBarControl), typeof(RepositoryItemTrackBar), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("RangeTrackBarControl", typeof(RangeTrackBarControl), typeof(RepositoryItemRangeTrackBar), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("ZoomTrackBarControl", typeof(ZoomTrackBarControl), typeof(RepositoryItemZoomTrackBar), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("ProgressBarControl", typeof(ProgressBarControl), typeof(RepositoryItemProgressBar), typeof(BaseEditViewInfo), new BaseEditPainter());
            Register("MarqueeProgressBarControl", typeof(MarqueeProgressBarControl), typeof(RepositoryItemMarqueeProgressBar), typeof(BaseEditViewInfo), new BaseEditPainter());
        }
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    /// <summary>An editor whose height follows its content.</summary>
    public interface IHeightAdaptable
    {
        int CalcHeight(GraphicsCache cache, int width);
    }

    /// <summary>Layout of an editor: bounds, border, content rectangle and display text.</summary>
    public class BaseEditViewInfo
    {
        private readonly RepositoryItem item;
        private Rectangle bounds, contentRect;
        private object editValue;

        public BaseEditViewInfo(RepositoryItem item) { this.item = item; }

        public RepositoryItem Item { get { return item; } }
        public BaseEdit OwnerEdit { get { return item != null ? item.OwnerEdit : null; } }
        public Rectangle Bounds { get { return bounds; } }
        public Rectangle ContentRect { get { return contentRect; } }
        public object EditValue { get { return editValue; } set { editValue = value; } }
        public virtual string DisplayText { get { return item != null ? item.GetDisplayText(editValue) : Convert.ToString(editValue); } }
        public virtual TextOptions DefaultTextOptions { get { return new TextOptions(HorzAlignment.Near, VertAlignment.Center, WordWrap.NoWrap, Trimming.EllipsisCharacter); } }

        /// <summary>The painter of the item's border style.</summary>
        public virtual BorderPainter BorderPainter
        {
            get
            {
                BorderStyles style = item != null ? item.BorderStyle : BorderStyles.Default;
                if (style == BorderStyles.NoBorder) return new EmptyBorderPainter();
                if (style == BorderStyles.Style3D) return new Border3DSunkenPainter();
                return new BorderPainter();
            }
        }

        public virtual void Reset()
        {
            bounds = contentRect = Rectangle.Empty;
        }

        /// <summary>Lays the editor out in the given bounds.</summary>
        public virtual void CalcViewInfo(Rectangle bounds)
        {
            Reset();
            this.bounds = bounds;
            CalcContentRect(bounds);
        }

        protected virtual void CalcContentRect(Rectangle bounds)
        {
            contentRect = BorderPainter.GetObjectClientRectangle(new BorderObjectInfoArgs { Bounds = bounds });
        }

        /// <summary>The size text takes in the given width with the default text options.</summary>
        protected virtual Size CalcTextSizeCore(GraphicsCache cache, string text, int maxWidth)
        {
            Font font = item != null ? item.Appearance.Font : System.Windows.Forms.Control.DefaultFont;
            using (var format = new StringFormat())
            {
                DefaultTextOptions.FillStringFormat(format);
                string measured = string.IsNullOrEmpty(text) ? "Wg" : text;
                SizeF size = cache.Graphics.MeasureString(measured, font, Math.Max(1, maxWidth), format);
                return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }
    }

    public class TextEditViewInfo : BaseEditViewInfo
    {
        /// <summary>The rectangle of the text box inside the editor.</summary>
        protected Rectangle fMaskBoxRect;
        public TextEditViewInfo(RepositoryItem item) : base(item) { }
        public Rectangle MaskBoxRect { get { return fMaskBoxRect; } }
        public override void Reset() { fMaskBoxRect = Rectangle.Empty; base.Reset(); }
        protected override void CalcContentRect(Rectangle bounds)
        {
            base.CalcContentRect(bounds);
            fMaskBoxRect = ContentRect;
        }
    }

    /// <summary>
    /// This class adds no button layout in this stub, so MaskBoxRect spans the whole content
    /// rectangle. DevExpress, by contrast, takes the editor buttons' area out of the text box
    /// rectangle.
    /// </summary>
    public class ButtonEditViewInfo : TextEditViewInfo
    {
        public ButtonEditViewInfo(RepositoryItem item) : base(item) { }
    }

    public class ComboBoxViewInfo : ButtonEditViewInfo
    {
        public ComboBoxViewInfo(RepositoryItem item) : base(item) { }
    }

    public class DateEditViewInfo : ButtonEditViewInfo
    {
        public DateEditViewInfo(RepositoryItem item) : base(item) { }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    /// <summary>Draws an editor's border and display text from its view info.</summary>
    public class BaseEditPainter
    {
        public virtual void Draw(GraphicsCache cache, BaseEditViewInfo viewInfo)
        {
            viewInfo.BorderPainter.DrawObject(new BorderObjectInfoArgs(cache) { Bounds = viewInfo.Bounds });
            using (var format = new StringFormat())
            {
                viewInfo.DefaultTextOptions.FillStringFormat(format);
                Font font = viewInfo.Item != null ? viewInfo.Item.Appearance.Font : System.Windows.Forms.Control.DefaultFont;
                cache.DrawString(viewInfo.DisplayText, font, System.Drawing.SystemBrushes.ControlText, viewInfo.ContentRect, format);
            }
        }
    }

    public class TextEditPainter : BaseEditPainter
    {
    }

    /// <summary>
    /// This painter draws no editor buttons in this stub, only the border and text that
    /// BaseEditPainter draws. The DevExpress ButtonEditPainter also draws the buttons.
    /// </summary>
    public class ButtonEditPainter : TextEditPainter
    {
    }
}
