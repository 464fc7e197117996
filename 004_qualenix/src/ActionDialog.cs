namespace qualenix
{
    /// <summary>
    /// The confirmation asked before an ixreTra.Action runs (an ixreTra.ActionDialogMethod).
    /// </summary>
    public static class ActionDialog
    {
        /// <summary>
        /// Shows the action's description with one button for the action; true when it is chosen.
        /// </summary>
        public static bool dialog(ixreTra.Action action)
        {
            if (action == null) return false;
            return Dialog.ShowDialog(action.Description + "?", action.ImageIndex,
                                     new DialogButton(action.ToString(), action.Hint, action.ImageIndex)) == 1;
        }
    }
}
