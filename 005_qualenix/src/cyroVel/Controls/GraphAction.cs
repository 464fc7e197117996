using System.Drawing;

namespace cyroVel.Controls
{
    /// <summary>
    /// Кнопка в заголовке узла диаграммы: картинка (или символ шрифта) с подсказкой; щелчок
    /// вызывает ActionPerformed для узла.
    /// </summary>
    public class GraphAction
    {
        public delegate void ActionPerformedDelegate(GraphAction Sender, GraphNode Node);

        public event ActionPerformedDelegate ActionPerformed;

        /// <summary>
        /// Кнопка-картинка; без подсказки подсказкой служит подпись.
        /// </summary>
        public GraphAction(Image image, string hint, string title)
        {
            Image = image;
            Title = title;
            Hint = hint ?? title;
            Visible = true;
        }

        /// <summary>
        /// Кнопка-символ шрифта (например, Webdings).
        /// </summary>
        public GraphAction(Font font, Color color, string symbol, string hint)
            : this(Tools.createGlyph(GraphNode.GLYPH_SIZE, GraphNode.GLYPH_SIZE, font, color, symbol), hint, symbol)
        {
        }

        public Image Image { get; set; }

        public string Title { get; set; }

        public string Hint { get; set; }

        public bool Visible { get; set; }

        internal void perform(GraphNode node)
        {
            if (ActionPerformed != null) ActionPerformed(this, node);
        }
    }
}
