// Stand-in for the FastColoredTextBox library: the project only imports its namespace, so the
// namespace holds this one plain text box.
namespace FastColoredTextBoxNS
{
    public class FastColoredTextBox : System.Windows.Forms.RichTextBox
    {
    }
}
