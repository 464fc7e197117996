namespace qualenix
{
    /// <summary>
    /// One choice of a button dialog (Dialog.ShowDialog, Dialog.ShowButtonsDialog): its caption,
    /// the hint shown for it, and an optional index into Images.ImageList.
    /// </summary>
    public class DialogButton
    {
        public string Caption;
        public string Hint;
        public int ImageIndex = -1;

        public DialogButton(string caption, string hint)
        {
            Caption = caption;
            Hint = hint;
        }

        public DialogButton(string caption, string hint, int image_index) : this(caption, hint)
        {
            ImageIndex = image_index;
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}
