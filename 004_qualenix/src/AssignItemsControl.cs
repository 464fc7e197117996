namespace qualenix
{
    /// <summary>
    /// Picks items of one type among those under a structure item: the available ones on one
    /// side, the chosen ones (AddItemsList) on the other.
    /// </summary>
    public class AssignItemsControl : DoubleListControl
    {
        public AssignItemsControl(StructureItem context, ItemType type)
            : base(context.getChilds(type, Deep.All), new ItemList(), context)
        {
        }
    }
}
