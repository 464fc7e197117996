using System.Windows.Forms;
using DevExpress.XtraLayout;

namespace qualenix
{
    /// <summary>
    /// Интерфейс для полей, связанных с визуальными элементами 
    /// </summary>
    public interface IFieldControl
    {
        /// <summary>Видимость текста</summary>
        /// <returns>TRUE - если текст визуализируется</returns>
        bool TextVisible { get; }

        /// <summary>Позиция текста</summary>
        /// <returns>Позиция текста относительно элемента управления</returns>
        TextPos TextPosition { get; }
    }
}
