/*
 * Drop action that moves fields between field owners and structural items between containers, then
 * resets the destination once.
 */
using qualenix;
using System.Windows.Forms;

namespace ixreTra
{
    public class ActionMove : ActionDrag
	{
        public delegate qualenix.ItemList MoveItemMethod(qualenix.CreateItemStructure cis, qualenix.ItemType type);

		public ActionMove(Item source, Item to) : base(source, to){}

		public override qualenix.ItemType DestinationCompatibleTypes
		{
			get 
            {
                // Field, Solution and Developer destinations accept only their own kind. An
                // Organization destination accepts domain views, modules, solutions,
                // organizations, classes and executables.
                switch(_destination.ItemType)
                {
                    case ItemType.Field: return _destination.ItemType;
                    case ItemType.Module: return ItemType.Class;
                    case ItemType.Solution: return _destination.ItemType;
                    case ItemType.Config: return ItemType.Module | ItemType.Solution | ItemType.Class;
                    case ItemType.Organization: return ItemType.DomainView | ItemType.Module | ItemType.Solution | ItemType.Organization | ItemType.Class | ItemType.Executable;
                    case ItemType.Class: return ItemType.Dir | ItemType.Field | ItemType.Class;
                    case ItemType.Developer: return _destination.ItemType;
                    case ItemType.DevPart: return ItemType.Developer | ItemType.Module;
                    case ItemType.Executable: return ItemType.ClassView;
                    case ItemType.WorkPart: return ItemType.Organization;
                    default: return ItemType.None;
                }
			}
		}
		
		public override int ImageIndex { get { return qualenix.Images.getIndex(qualenix.Icons.Move); } }

        protected override string Text {get { return "Переместить";}}
		
		public override void Run()
		{
			// A field receives the destination both as IFieldOwner and as an item, along with its
			// current owner. The other listed kinds are moved as StructureItem.
			foreach (Item src in _sources)
				switch (src.ItemType)
				{
					case ItemType.Field:
						(src as Field).MoveField((IFieldOwner)Destination, Destination, src.Owner, true);
						break;
					case ItemType.Module:
					case ItemType.Solution:
					case ItemType.Config:
					case ItemType.Organization:
					case ItemType.Class:
					case ItemType.Executable:
					case ItemType.Developer:
						(src as StructureItem).MoveTo(Destination as QualenixItem);
						break;
				}
			// Runs once after the loop, even when no source matched a case.
			Destination.Reset();
		}
		
	}
}
