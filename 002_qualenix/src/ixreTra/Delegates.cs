/*
 * Delegate signatures for action dialogs, for linking or creating items from a
 * CreateItemStructure, and for dragging a list of items.
 */
using System;

using qualenix;

namespace ixreTra
{
    public delegate bool ActionDialogMethod(Action action);
    public delegate ItemList LinkItemMethod(CreateItemStructure cis, ItemType type);
    public delegate ItemList CreateItemMethod(CreateItemStructure cis);
    public delegate void DragItemMethod(ItemList sources);
}
