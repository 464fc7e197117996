using System;
using System.Drawing;

namespace qualenix
{
    /// <summary>
    /// Сообщение, которое Messages рассылает подписчикам OnMessage (монитор сообщений, главное
    /// окно): тип, текст, категория (заголовок или вкладка), элемент, исключение и команда.
    /// </summary>
    public class QualenixMessage
    {
        public MessageType Type { get; set; }

        public string Text { get; set; }

        public string Category { get; set; }

        public Item Item { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// Что выполнить по щелчку на сообщении: строка (команда), Item или SimpleMethod.
        /// </summary>
        public object Command { get; set; }

        public QualenixMessage(MessageType type, string text)
            : this(type, text, null, string.Empty)
        {
        }

        public QualenixMessage(MessageType type, string text, Item item, string category)
        {
            Type = type;
            Text = text ?? string.Empty;
            Item = item;
            Category = category ?? string.Empty;
        }

        public QualenixMessage(MessageType type, Exception exception, Item item, string category)
            : this(type, exception != null ? exception.Message : string.Empty, item, category)
        {
            Exception = exception;
        }

        /// <summary>
        /// Иконка элемента, иначе иконка по типу сообщения.
        /// </summary>
        public int ImageIndex
        {
            get
            {
                if (Item != null) return Item.ImageIndex;
                switch (Type)
                {
                    case MessageType.Error:
                    case MessageType.PopupError:
                    case MessageType.ModalError:
                        return Images.GetImageIndex(Icons.Error);
                    case MessageType.Warning:
                        return Images.GetImageIndex(Icons.Warning);
                    default:
                        return Images.GetImageIndex(Icons.Info);
                }
            }
        }

        public override string ToString()
        {
            if (Exception != null)
                return string.IsNullOrEmpty(Category) ? Exception.Message : Category + Environment.NewLine + Exception.Message;
            return Text;
        }
    }

    /// <summary>
    /// Строка статистики рабочего стола: "имя=подсказка", значение, цвет и то, что выполняется по
    /// щелчку (Item или SimpleMethod).
    /// </summary>
    public class StatMessage : QualenixMessage
    {
        public string Name { get; private set; }

        public string Hint { get; private set; }

        public string Value { get; set; }

        public Color Color { get; set; }

        public object ExecObject { get; set; }

        public StatMessage(string nameHint, object value)
            : this(nameHint, value, (object)null, Color.Silver)
        {
        }

        public StatMessage(string nameHint, object value, SimpleMethod onClick, Color color)
            : this(nameHint, value, (object)onClick, color)
        {
        }

        public StatMessage(string nameHint, object value, Item item, Color color)
            : this(nameHint, value, (object)item, color)
        {
        }

        private StatMessage(string nameHint, object value, object execObject, Color color)
            : base(MessageType.Statistics, value != null ? value.ToString() : string.Empty)
        {
            // "Трафик вх.=Входящий трафик": the name before '=', the hint after it (or the name).
            nameHint = nameHint ?? string.Empty;
            int eq = nameHint.IndexOf('=');
            Name = eq < 0 ? nameHint : nameHint.Substring(0, eq);
            Hint = eq < 0 ? nameHint : nameHint.Substring(eq + 1);
            Value = value != null ? value.ToString() : null;
            ExecObject = execObject;
            Color = color;
        }
    }
}
