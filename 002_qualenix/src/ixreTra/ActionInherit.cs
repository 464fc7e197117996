/*
 * Drop action that makes dropped solutions, organizations or classes inherit from the destination.
 * Which source kinds are accepted depends on the destination's kind.
 */
using System;
using qualenix;

namespace ixreTra
{
	public class ActionInherit : ActionDrag
	{
		public ActionInherit(Item source, Item to) : base(source, to)
		{
		}
		
		public override qualenix.ItemType DestinationCompatibleTypes
		{
			get 
            {
                if (_destination == null)
                    return ItemType.None;
                // Maps the destination's kind to the source kinds it accepts. Object and XQuery
                // destinations accept only their own kind, and a Module destination accepts only
                // Class sources.
                switch (_destination.ItemType)
                {
                    case ItemType.Developer:  return ItemType.Developer | ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.Class | ItemType.Executable;
                    case ItemType.Object: return _destination.ItemType;
                    case ItemType.XQuery: return _destination.ItemType;
                    case ItemType.Solution: return ItemType.OnlyClassView | ItemType.Solution;
                    case ItemType.Config: return ItemType.Module | ItemType.Solution;
                    case ItemType.Module:  return ItemType.Class;
                    case ItemType.Class: return ItemType.Class;
                    case ItemType.Organization: return ItemType.Solution | ItemType.Class;
                    case ItemType.DevPart: return ItemType.Developer;
                    default: return ItemType.None;
                }
            }
		}
		
		protected override string Text{get{return "Наследовать";}}
		public override int ImageIndex { get { return qualenix.Images.getIndex(qualenix.Icons.Parent); } }
		
		public override void Run()
		{
			// Sources of other kinds are skipped without any error.
			foreach (Item src in Sources)
				switch (src.ItemType)
				{
					case ItemType.Solution:
					case ItemType.Organization:
					case ItemType.Class:
						(src as StructureItem).InheritTo(Destination as StructureItem);
						break;
				}
		}

        protected override bool IsValidSourcePart(Item source)
        {
            // Passes the source's part rather than the source itself. The mask is None unless the
            // destination's part has the same kind, and the result must share the RootPart bit.
            return (SourcePartCompatibleType(source.Part) & ItemType.RootPart) != 0;
        }

        protected override ItemType SourcePartCompatibleType(Item src_part)
        {
            // Needs Destination and its Part to be set.
            if (Destination.Part.ItemType != src_part.ItemType)
                return ItemType.None;
            return base.SourcePartCompatibleType(src_part);
        }
	}
}
