/*
 * Holds an item's name, sources, destination and type; IsEmpty needs no name and no sources.
 */
namespace qualenix {
    public class CreateItemStructure
{
    public string name;
    public ItemList sources;
    public Item destination;
    public Item sourceItem;
    
    public ItemType type;
    
    public bool IsEmpty { get { return string.IsNullOrEmpty(name) && (sources == null || sources.IsEmpty); } }
}
}
