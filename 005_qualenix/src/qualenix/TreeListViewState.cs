using System.Collections.Generic;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace qualenix
{
    /// <summary>
    /// Состояние дерева: какие узлы раскрыты и какой в фокусе. Узел узнаётся по пути из ключей
    /// (Tag, иначе текст первой колонки) от корня, поэтому состояние переживает перезагрузку
    /// дерева, при которой меняются Id узлов.
    /// </summary>
    public class TreeListViewState
    {
        private readonly TreeList treeList;
        private readonly HashSet<string> expanded = new HashSet<string>();
        private string focused;

        public TreeListViewState(TreeList treeList)
        {
            this.treeList = treeList;
        }

        public void SaveState()
        {
            expanded.Clear();
            focused = treeList.FocusedNode != null ? GetPath(treeList.FocusedNode) : null;
            SaveNodes(treeList.Nodes);
        }

        private void SaveNodes(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                if (!node.Expanded) continue;
                expanded.Add(GetPath(node));
                SaveNodes(node.Nodes);
            }
        }

        public void LoadState()
        {
            treeList.BeginUpdate();
            try
            {
                LoadNodes(treeList.Nodes);
            }
            finally
            {
                treeList.EndUpdate();
            }
        }

        private void LoadNodes(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                string path = GetPath(node);
                if (path == focused) treeList.FocusedNode = node;
                if (!expanded.Contains(path)) continue;
                node.Expanded = true;
                LoadNodes(node.Nodes);
            }
        }

        private static string GetPath(TreeListNode node)
        {
            string path = string.Empty;
            for (; node != null; node = node.ParentNode)
                path = "/" + GetKey(node) + path;
            return path;
        }

        private static string GetKey(TreeListNode node)
        {
            if (node.Tag != null) return node.Tag.ToString();
            return node.TreeList.Columns.Count > 0 ? node.GetDisplayText(0) : node.Id.ToString();
        }
    }
}
