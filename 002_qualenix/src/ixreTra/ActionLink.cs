/*
 * Drop action that creates a view with AccessLevel.R of a dropped solution or class inside the
 * destination domain. It applies only to items outside the root and public parts.
 */
using System;
using System.Windows.Forms;
using qualenix;

namespace ixreTra
{
	public class ActionLink : ActionDrag
	{
		public ActionLink(Item source, Item to) : base(source, to){}

		public override qualenix.ItemType DestinationCompatibleTypes
		{
			get 
            {
                // Reads _destination without a null check, so a destination must be given. For
                // example, a Config destination accepts only Solution sources.
                switch (_destination.ItemType)
                {
                    case ItemType.Developer: return ItemType.Solution | ItemType.Class;
                    case ItemType.Solution: return ItemType.Solution | ItemType.Class;
                    case ItemType.Organization: return ItemType.Solution | ItemType.Class;
                    case ItemType.Object: return ItemType.Object;
                    case ItemType.Executable: return ItemType.Class;
                    case ItemType.Config: return ItemType.Solution;
                    case ItemType.Module: return ItemType.Class;
                    default: return ItemType.None;
                }
			}
		}
		
		protected override string Text{get{return "Установить ссылку";}}
		public override int ImageIndex { get { return qualenix.Images.getIndex(qualenix.Icons.Link); } }
        
		public override void Run()
		{
            // Only Solution and Class sources are linked, and only when the destination is a
            // Domain; in every other case nothing happens.
            foreach (Item src in Sources)
                switch (src.ItemType)
                {
                    case ItemType.Solution:
                    case ItemType.Class:
                        Domain parent = Destination as Domain;
                        if (parent != null)
                            parent.CreateView(src as StructureItem, AccessLevel.R);
                        break;
                }
		}

        protected override bool IsValidSourcePart(Item source)
        {
            // Neither the source nor the destination may lie in RootPart or PublicPart.
            return source.Part.ItemType != ItemType.RootPart && !(source.Part.ItemType == ItemType.PublicPart);
        }

        protected override bool IsValidDestinationPart(Item destination)
        {
            return destination.Part.ItemType != ItemType.RootPart && !(destination.Part.ItemType == ItemType.PublicPart);
        }
    }
}
