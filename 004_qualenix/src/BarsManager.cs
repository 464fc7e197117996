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
        SubItem,
        /// <summary>Метка</summary>
        Static,
        /// <summary>Ссылка</summary>
        ButtonContainer,
        /// <summary>Список</summary>
        ListButton,
        /// <summary>Список-с-картинками</summary>
        InRibbonGalleryButton,
        /// <summary>Группа-кнопок</summary>
        ButtonGroup,
        /// <summary>ProgressBar</summary>
        ProgressBar,
        /// <summary>Редактор даты</summary>
        DateEdit,
        /// <summary>Редактор времени</summary>
        TimeEdit,
        /// <summary>GridLookupEdit</summary>
        GridLookUpEdit,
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
        MarqueeProgressBar,
        /// <summary>CalcEdit</summary>
        CalcEdit,
        /// <summary>ColorEdit</summary>
        ColorEdit,
        /// <summary>LookUpEdit</summary>
        LookUpEdit,
        /// <summary>TrackBarControl</summary>
        TrackBar,
        /// <summary>RangeTrackBar</summary>
        RangeTrackBar,
        /// <summary>FontEdit</summary>
        FontEdit,
        /// <summary>ZoomTrackBar</summary>
        ZoomTrackBar,
        /// <summary>CheckedComboBoxEdit</summary>
        CheckedComboBoxEdit
    }

    /// <summary>Расположение меню-элемента</summary>
    public enum ButtonPlace
    {
        /// <summary>Выпадающее меню</summary>
        Menu,
        /// <summary>Главное меню</summary>
        Toolbar,
        /// <summary>Вертикальная панель</summary>
        PageHeader,
        /// <summary>Статусная строка</summary>
        StatusBar,
        /// <summary>Нигде</summary>
        None,
    }
}
