/*
 * Copies each selected source item into a destination item when the action runs.
 * DestinationCompatibleTypes maps the destination's own type to a bitwise combination of item
 * types it can receive. Run dispatches on each source's type to the copy call of the matching
 * class: files and directories go into a directory, fields into a field owner, and structure items
 * into a structure item along with CopyOptions. Sources, Destination and _destination are not
 * declared here and are used as inherited from ActionDrag.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ixreTra
{
    public class ActionCopy : ActionDrag
    {
        public ActionCopy(qualenix.Item source, qualenix.Item to)
            : base(source, to)
        {
        }
        
        public override qualenix.ItemType DestinationCompatibleTypes
        {
            get
            {
                // Each case ORs its allowed types together, so a Developer destination accepts six
                // types; any destination type without a case, File among them, yields None.
                switch (_destination.ItemType)
                {
                    case qualenix.ItemType.Dir:
                        return qualenix.ItemType.Dir | qualenix.ItemType.File;

                    case qualenix.ItemType.Developer:
                        return
                            qualenix.ItemType.OnlyClassView |
                            qualenix.ItemType.DomainView |
                            qualenix.ItemType.Module |
                            qualenix.ItemType.Solution |
                            qualenix.ItemType.Config |
                            qualenix.ItemType.Class;

                    case qualenix.ItemType.Module:
                        return qualenix.ItemType.ClassView;

                    case qualenix.ItemType.Solution:
                        return
                            qualenix.ItemType.OnlyClassView |
                            qualenix.ItemType.DomainView |
                            qualenix.ItemType.Module;

                    case qualenix.ItemType.Executable:
                        return qualenix.ItemType.ClassView;

                    case qualenix.ItemType.Config:
                        return
                            qualenix.ItemType.Solution |
                            qualenix.ItemType.Class;

                    case qualenix.ItemType.Class:
                        return
                            qualenix.ItemType.Class |
                            qualenix.ItemType.Field;

                    case qualenix.ItemType.Field:
                        return qualenix.ItemType.Field;

                    case qualenix.ItemType.DevPart:
                        return qualenix.ItemType.Module;

                    case qualenix.ItemType.Organization:
                        return
                            qualenix.ItemType.Module |
                            qualenix.ItemType.Solution |
                            qualenix.ItemType.Config |
                            qualenix.ItemType.Organization |
                            qualenix.ItemType.Class |
                            qualenix.ItemType.Executable;

                    default:
                        return qualenix.ItemType.None;
                }
            }
        }

        public override int ImageIndex
        {
            get { return qualenix.Images.getIndex(qualenix.Icons.Copy); }
        }

        protected override string Text
        {
            get { return "Копировать"; }
        }

        /// <summary>
        /// Handed unchanged to StructureItem.CopyTo for every structure source; as an auto-property
        /// it stays null unless a caller sets it before Run.
        /// </summary>
        public Dictionary<qualenix.Item, qualenix.xmlElement> CopyOptions { get; set; }

        public override void Run()
        {
            // Sources are copied one at a time in enumeration order; a source whose type has no
            // case here, such as DomainView or ClassView, is passed over with no copy and no
            // exception.
            foreach (qualenix.Item item in Sources)
            {
                switch (item.ItemType)
                {
                    case qualenix.ItemType.File:
                        (item as qualenix.File).CopyTo(Destination as qualenix.Dir);
                        break;

                    case qualenix.ItemType.Dir:
                        (item as qualenix.Dir).CopyTo(Destination as qualenix.Dir);
                        break;

                    case qualenix.ItemType.Field:
                        (item as qualenix.Field).copyTo((qualenix.IFieldOwner)Destination, false);
                        break;

                    case qualenix.ItemType.Solution:
                    case qualenix.ItemType.Developer:
                    case qualenix.ItemType.Config:
                    case qualenix.ItemType.Organization:
                    case qualenix.ItemType.Module:
                    case qualenix.ItemType.Class:
                    case qualenix.ItemType.Executable:
                        (item as qualenix.StructureItem).CopyTo(Destination as qualenix.QualenixItem, CopyOptions, null);
                        break;
                }
            }
        }
    }
}
