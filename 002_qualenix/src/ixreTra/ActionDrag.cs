/*
 * Drag-and-drop action that fixes which item kinds may be dragged; concrete drop actions derive
 * from it and supply their own Run.
 */
using System;
using qualenix;

namespace ixreTra
{
	public class ActionDrag : Action
    {
        protected override string Text { get { return "Перетащить"; } }
		public DragItemMethod method;
		
		public ActionDrag(Item source, Item to) : base(source, to){}
		
		/// <summary>
		/// Falls through to the base Run, which throws, so a plain drag has no process of its own.
		/// </summary>
		public override void Run()
		{
			base.Run();
		}

        protected override ItemType SourceCompatibleTypes
        {
            get
            {
                return ItemType.OnlyClassView | ItemType.DomainView | ItemType.Developer |
                    ItemType.Object | ItemType.File | ItemType.Dir |
                    ItemType.Field | ItemType.Module | ItemType.Solution |
                    ItemType.Config | ItemType.Organization | ItemType.Class | ItemType.Executable;
            }
        }
	}
}
