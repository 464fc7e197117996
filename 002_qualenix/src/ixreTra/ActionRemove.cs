/*
 * Deletion action with no destination. It limits which items can be removed by the item's kind,
 * its owner's kind and the part it lives in, and Run removes the whole source list in one call.
 */
using System;
using System.Collections.Generic;
using qualenix;
using System.Windows.Forms;

namespace ixreTra
{
	public class ActionRemove : Action
	{
		
		/// <summary>
		/// The destination is always null here, so a non-null source never equals it in IsValid.
		/// </summary>
		public ActionRemove(Item source) : base(source, null){}
		
        protected override ItemType SourceCompatibleTypes
        {
            get 
            {
                return ItemType.OnlyClassView | ItemType.DomainView | ItemType.Developer |
                    ItemType.Index | ItemType.Object | ItemType.File | ItemType.Dir |
                    ItemType.Field | ItemType.XQuery | ItemType.Module | ItemType.Solution |
                    ItemType.Config | ItemType.Organization | ItemType.Class | ItemType.Executable;
            }
        }

        /// <summary>
        /// Maps an owner kind to the child kinds it may lose; fields, objects and XQuery owners
        /// allow only children of their own kind.
        /// </summary>
        protected override ItemType SourceOwnerCompatibleType(Item src_owner)
        {
            // For example, a File owned by a Dir passes, because Dir maps to Dir|File. A Class
            // under a Dir shares no bit with that mask and is rejected.
            switch (src_owner.ItemType)
            {
                case ItemType.Dir: return ItemType.Dir | ItemType.File;
                case ItemType.Module: return ItemType.Class;
                case ItemType.Solution: return ItemType.Solution | ItemType.OnlyClassView | ItemType.Class;
                case ItemType.Config: return ItemType.Config | ItemType.OnlyClassView | ItemType.DomainView | ItemType.Solution | ItemType.Class;
                case ItemType.Organization: return ItemType.Organization | ItemType.Solution | ItemType.Class;
                case ItemType.WorkPart: return ItemType.Organization;
                case ItemType.Developer: return ItemType.Developer | ItemType.Module | ItemType.Solution | ItemType.Config | ItemType.Class | ItemType.Executable;
                case ItemType.DevPart: return ItemType.Developer;
                case ItemType.Object:
                case ItemType.Field:
                case ItemType.XQuery:
                    return src_owner.ItemType;
                default:
                    return ItemType.None;
            }
        }

        protected override ItemType SourcePartCompatibleType(Item src_part)
        {
            // The root, work, development and public parts allow the Item mask. Items in system or
            // archive parts, or in any part kind not listed, cannot be removed.
            switch (src_part.ItemType)
            {
                case ItemType.RootPart:
                case ItemType.WorkPart:
                case ItemType.DevPart:
                case ItemType.PublicPart:
                    return ItemType.Item;
                case ItemType.SysPart:
                case ItemType.ArcPart:
                default: return ItemType.None;
            }
        }

		protected override string Text{get{return "Удалить";}}
		public override int ImageIndex { get { return qualenix.Images.getIndex(qualenix.Icons.Delete); } }
	
		public override void Run()
		{
			// All sources are removed by one call on the list, not item by item.
			_sources.Remove();
		}
	}
}
