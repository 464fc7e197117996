using ixreTra;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace qualenix
{
    /// <summary>Тип меню-элемента</summary>
    public enum BarItemType
    {
        /// <summary>Кнопка</summary>
        Button,
        /// <summary>Чек-бокс</summary>
        Check,
        /// <summary>Меню</summary>
        Menu,
        /// <summary>Метка</summary>
        StaticText,
        /// <summary>Ссылка</summary>
        LinkContainer,
        /// <summary>Список</summary>
        StringList,
        /// <summary>Список-с-картинками</summary>
        RibbonGalleryBarItem,
        /// <summary>Группа-кнопок</summary>
        ButtonGroup,
        /// <summary>ProgressBar</summary>
        ProgressBarControl,
        /// <summary>Редактор даты</summary>
        DateEdit,
        /// <summary>Редактор времени</summary>
        TimeEdit,
        /// <summary>GridLookupEdit</summary>
        GridLookupEdit,
        /// <summary>Текстовый редактор</summary>
        TextEdit,
        /// <summary>Комбо-бокс</summary>
        ComboBoxEdit,
        /// <summary>CheckEdit</summary>
        CheckEdit,
        /// <summary>SpinEdit</summary>
        SpinEdit,
        /// <summary>ImageComboBoxEdit</summary>
        ImageComboBoxEdit,
        /// <summary>MRUEdit</summary>
        MRUEdit,
        /// <summary>PictureEdit</summary>
        PictureEdit,
        /// <summary>MemoEdit</summary>
        MemoEdit,
        /// <summary>RadioGroup</summary>
        RadioGroup,
        /// <summary>HyperLinkEdit</summary>
        HyperLinkEdit,
        /// <summary>PopupContainerEdit</summary>
        PopupContainerEdit,
        /// <summary>ImageEdit</summary>
        ImageEdit,
        /// <summary>MemoExEdit</summary>
        MemoExEdit,
        /// <summary>MarqueeProgressBarControl</summary>
        MarqueeProgressBarControl,
        /// <summary>CalcEdit</summary>
        CalcEdit,
        /// <summary>ColorEdit</summary>
        ColorEdit,
        /// <summary>LookUpEdit</summary>
        LookUpEdit,
        /// <summary>TrackBarControl</summary>
        TrackBarControl,
        /// <summary>RangeTrackBar</summary>
        RangeTrackBarControl,
        /// <summary>FontEdit</summary>
        FontEdit,
        /// <summary>ZoomTrackBar</summary>
        ZoomTrackBarControl,
        /// <summary>CheckedComboBoxEdit</summary>
        CheckedComboBoxEdit
    }

    /// <summary>Расположение меню-элемента</summary>
    public enum ButtonPlace
    {
        /// <summary>Выпадающее меню</summary>
        Menu,
        /// <summary>Главное меню</summary>
        Top,
        /// <summary>Вертикальная панель</summary>
        Right,
        /// <summary>Статусная строка</summary>
        Status,
    }
}
