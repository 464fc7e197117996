/*
 * Drop action that installs modules, solutions or configs from the root part into an item in the
 * work part, by making them inherit from the destination.
 */
using qualenix;

namespace ixreTra
{
	public class ActionInstall : ActionDrag
	{
		public ActionInstall(Item source, Item to) : base(source, to){}
		
		public override qualenix.ItemType DestinationCompatibleTypes
		{
			get 
            {
                if (_destination == null)
                    return ItemType.None;
                // For example, an Organization destination accepts Module, Solution or Config
                // sources, while a Solution destination accepts only Module.
                switch (_destination.ItemType)
                {
                    case ItemType.Solution: return ItemType.Module;
                    case ItemType.Organization: return ItemType.Module | ItemType.Solution | ItemType.Config;
                    case ItemType.Config: return ItemType.Module | ItemType.Solution;
                    default: return ItemType.None;
                }
            }
		}
		
		protected override string Text{get{return "Установить";}}
		public override int ImageIndex { get { return qualenix.Images.getIndex(qualenix.Icons.Config); } }

        protected override bool IsValidSourcePart(Item source)
        {
            // Exact kind comparisons replace the base mask test: the source must sit in RootPart.
            return source.Part.ItemType == ItemType.RootPart;
        }

        protected override bool IsValidDestinationPart(Item destination)
        {
            // The destination must sit in WorkPart.
            return destination.Part.ItemType == ItemType.WorkPart;                
        }
		
		public override void Run()
		{
			// Sources of kinds not listed below are ignored.
			foreach (Item src in Sources)
				switch (src.ItemType)
				{
					case ItemType.Module:
					case ItemType.Solution:
					case ItemType.Config:
					case ItemType.Class:
						(src as StructureItem).InheritTo(Destination as StructureItem);
						break;
				}
		}
		
	}
}
