// The project's tree view state (TreeControl uses it; the class was missing from the sources), written from its
// callers: it remembers which nodes of a tree list are expanded and which one is focused, by the nodes' key field
// values (their ids when the tree has no key field), and restores that after the tree has been loaded again.
using System.Collections.Generic;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace qualenix
{
    public class TreeListViewState
    {
        private readonly TreeList treeList;
        private readonly List<object> expandedKeys = new List<object>();
        private object focusedKey;

        public TreeListViewState(TreeList treeList)
        {
            this.treeList = treeList;
        }

        public void SaveState()
        {
            expandedKeys.Clear();
            SaveExpanded(treeList.Nodes);
            focusedKey = treeList.FocusedNode != null ? GetKey(treeList.FocusedNode) : null;
        }

        public void LoadState()
        {
            treeList.BeginUpdate();
            try
            {
                foreach (object key in expandedKeys)
                {
                    TreeListNode node = FindNode(key);
                    if (node != null)
                        node.Expanded = true;
                }
            }
            finally
            {
                treeList.EndUpdate();
            }
            TreeListNode focused = focusedKey != null ? FindNode(focusedKey) : null;
            if (focused != null)
                treeList.FocusedNode = focused;
        }

        private void SaveExpanded(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                if (!node.Expanded)
                    continue;
                expandedKeys.Add(GetKey(node));
                SaveExpanded(node.Nodes);
            }
        }

        private object GetKey(TreeListNode node)
        {
            return string.IsNullOrEmpty(treeList.KeyFieldName) ? node.Id : node.GetValue(treeList.KeyFieldName);
        }

        private TreeListNode FindNode(object key)
        {
            return string.IsNullOrEmpty(treeList.KeyFieldName)
                ? treeList.FindNodeByID((int)key)
                : treeList.FindNodeByFieldValue(treeList.KeyFieldName, key);
        }
    }
}
