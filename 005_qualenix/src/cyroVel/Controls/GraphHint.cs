namespace cyroVel.Controls
{
    /// <summary>
    /// Подсказка к части диаграммы, показывается при наведении мыши.
    /// </summary>
    public class GraphHint
    {
        public GraphHint(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
