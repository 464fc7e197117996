using System;

namespace qualenix
{
    /// <summary>
    /// Ошибка QUALENIX: сообщение с контекстом (описанием места) и элементом, к которому оно
    /// относится. Messages показывает его с иконкой элемента и по его типу сообщения.
    /// </summary>
    public class QualenixException : Exception
    {
        private readonly string _description;

        private readonly Item _item;

        public QualenixException(string message) : this(message, string.Empty, null)
        {
        }

        public QualenixException(string message, Item item) : this(message, string.Empty, item)
        {
        }

        public QualenixException(string message, string description) : this(message, description, null)
        {
        }

        public QualenixException(string message, string description, Item item) : base(message)
        {
            _description = description ?? string.Empty;
            _item = item;
        }

        /// <summary>
        /// Тип сообщения, под которым ошибка выводится.
        /// </summary>
        public virtual MessageType MessageType
        {
            get { return MessageType.Error; }
        }

        /// <summary>
        /// Контекст ошибки (где или при чем она возникла).
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        public Item Item
        {
            get { return _item; }
        }

        /// <summary>
        /// Заголовок: контекст, иначе подпись элемента, иначе "ОШИБКА!".
        /// </summary>
        public string Caption
        {
            get
            {
                if (!string.IsNullOrEmpty(_description)) return _description;
                if (_item != null) return _item.DisplayLabel;
                return "ОШИБКА!";
            }
        }

        public int ImageIndex
        {
            get { return _item != null ? _item.ImageIndex : Images.GetImageIndex(Icons.Error); }
        }
    }
}
