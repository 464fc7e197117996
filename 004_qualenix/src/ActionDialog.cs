using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// The dialog asked before an ixreTra.Action runs (an ixreTra.ActionDialogMethod).
    /// </summary>
    public static class ActionDialog
    {
        /// <summary>
        /// A creation asks what to create and its name; any other action shows its description
        /// with one button for it. True when the user goes on.
        /// </summary>
        public static bool dialog(ixreTra.Action action)
        {
            if (action == null) return false;
            ixreTra.ActionCreate create = action as ixreTra.ActionCreate;
            if (create != null) return CreateDialog(create);
            return Dialog.ShowDialog(action.Description + "?", action.ImageIndex,
                                     new DialogButton(action.ToString(), action.Hint, action.ImageIndex)) == 1;
        }

        /// <summary>
        /// Offers the kinds of item the destination may hold, then asks the new item's name; the
        /// classes are made by the destination's addClasses, the other kinds by addDomains.
        /// </summary>
        private static bool CreateDialog(ixreTra.ActionCreate action)
        {
            StructureItem destination = action.Destination as StructureItem;
            if (destination == null) return false;
            List<ItemType> types = new List<ItemType>();
            foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
            {
                long v = (long)t;
                // Single kinds only: one bit, inside the compatible set.
                if (v > 0 && (v & (v - 1)) == 0 && (action.DestinationCompatibleTypes & t) == t && !types.Contains(t))
                    types.Add(t);
            }
            if (types.Count == 0) return false;

            int choice = 1;
            if (types.Count > 1)
            {
                List<DialogButton> buttons = types.ConvertAll(t => new DialogButton(Types.getLabel(t), string.Empty));
                choice = Dialog.ShowDialog(action.Description + " в '" + destination.Label + "'", action.ImageIndex, buttons.ToArray());
                if (choice == 0) return false;
            }
            ItemType type = types[choice - 1];

            DialogResult result;
            string name = Dialog.InputBox("Введите имя (" + Types.getLabel(type) + ")", string.Empty, out result);
            if (result != DialogResult.OK || string.IsNullOrEmpty(name)) return false;

            action.CreateStructure.name = name;
            action.CreateStructure.type = type;
            action.CreateStructure.destination = destination;
            if (type == ItemType.Class) action.method = destination.addClasses;
            else action.method = destination.addDomains;
            return true;
        }
    }
}
