/*
 * Hosts a GraphControl in a filling panel below a ToolBar that holds a search label and text box,
 * and the owner can add more controls through TollBar. Pressing Enter in the box calls findNext.
 * It walks every node under Model.Root depth first, lets each Search handler judge the node, and
 * moves the highlight to the match after the one found last. lastFound is the only search state,
 * and replacing Model clears it. The box owns its model, so a replaced control is removed from the
 * panel and disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace cyroVel.Controls
{
    /// <summary>
    /// Диаграмма (Model) с панелью инструментов: поле поиска и кнопки, которые добавит владелец.
    /// Поиск (Enter) обходит узлы модели и выделяет следующий подходящий: узел подходит, если
    /// обработчик Search сказал IsEquals или, пока Default не снят, если подпись содержит текст.
    /// </summary>
    public class GraphBox : UserControl
    {
        public delegate void SearchDelegate(GraphBox Sender, SearchEventArgs Args);

        public class SearchEventArgs : EventArgs
        {
            public SearchEventArgs(GraphNode node, object data)
            {
                Node = node;
                Data = data;
                // Default starts true, so with no handlers a node matches on its title alone. A
                // handler clears it to decide only through IsEquals.
                Default = true;
            }

            public GraphNode Node { get; private set; }
            public object Data { get; private set; }
            /// <summary>
            /// Сравнивать ещё и подпись узла с текстом поиска.
            /// </summary>
            public bool Default { get; set; }
            /// <summary>
            /// Set by a Search handler to make the node match whatever its title says.
            /// </summary>
            public bool IsEquals { get; set; }
        }

        /// <summary>
        /// Панель инструментов над диаграммой.
        /// </summary>
        public class ToolBar : FlowLayoutPanel
        {
            public ToolBar()
            {
                Dock = DockStyle.Top;
                AutoSize = true;
                // Without wrapping, the added controls stay on one row, and the autosized bar
                // grows wider rather than taller.
                WrapContents = false;
            }

            public void addControl(Control control)
            {
                Controls.Add(control);
            }
        }

        public event SearchDelegate Search;

        private readonly Panel modelPanel;
        private readonly TextBox searchBox;
        private GraphControl _model;
        private GraphNode lastFound;

        public GraphBox()
        {
            modelPanel = new Panel { Dock = DockStyle.Fill };
            TollBar = new ToolBar();
            searchBox = new TextBox { Width = 200 };
            searchBox.KeyDown += OnSearchKeyDown;
            TollBar.addControl(new Label { Text = "Поиск:", AutoSize = true, Anchor = AnchorStyles.Left });
            TollBar.addControl(searchBox);
            // The fill panel is added before the toolbar, so the later-added Top toolbar is docked
            // first and the panel fills only the space below it.
            Controls.Add(modelPanel);
            Controls.Add(TollBar);
        }

        public ToolBar TollBar { get; private set; }

        public GraphControl Model
        {
            get { return _model; }
            set
            {
                // Assigning the same control again does nothing, so the current model is never
                // disposed by being set to itself.
                if (_model == value) return;
                if (_model != null)
                {
                    modelPanel.Controls.Remove(_model);
                    // The previous model is disposed here, so a caller must not reuse a control
                    // after replacing it.
                    _model.Dispose();
                }
                _model = value;
                // Cleared because the old match belonged to the previous model's tree.
                lastFound = null;
                if (_model == null) return;
                _model.Dock = DockStyle.Fill;
                modelPanel.Controls.Add(_model);
            }
        }

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Marks Enter as handled and suppresses its key press, so the key does not reach the
            // text box.
            e.Handled = e.SuppressKeyPress = true;
            GraphNode node = findNext(searchBox.Text);
            // Model is non-null here, because findNext returns a node only when a model is set.
            if (node != null) Model.HighlihtNode = node;
        }

        /// <summary>
        /// Следующий после найденного в прошлый раз подходящий узел (по кругу).
        /// </summary>
        public GraphNode findNext(string text)
        {
            // With no model or empty text the search finds nothing and lastFound is kept.
            if (Model == null || string.IsNullOrEmpty(text)) return null;
            var found = new List<GraphNode>();
            collect(Model.Root, text, found);
            // No matches clears lastFound, so the next successful search starts at the first
            // match.
            if (found.Count == 0) return lastFound = null;
            int index = found.IndexOf(lastFound);
            // With three matches and lastFound at index 1, the result is found[2]. The next search
            // gives (2+1)%3 = 0 and wraps to the first match. If lastFound is null or no longer
            // matches, IndexOf gives -1 and the first match is returned.
            lastFound = found[(index + 1) % found.Count];
            return lastFound;
        }

        private void collect(GraphNode node, string text, List<GraphNode> found)
        {
            // The node passed in is never tested itself, only its descendants, parent before
            // children. Children of collapsed nodes are searched too.
            foreach (GraphNode child in node.Nodes)
            {
                var args = new SearchEventArgs(child, text);
                // All handlers share one args object per node, so later handlers see and may
                // overwrite the flags that earlier ones set.
                if (Search != null) Search(this, args);
                if (args.IsEquals || (args.Default && child.Title != null &&
                    child.Title.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    found.Add(child);
                collect(child, text, found);
            }
        }
    }
}
