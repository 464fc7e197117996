/*
 * Sizes a horizontal tool strip button to an even share of the strip's free width, and cuts its
 * text to fit that width with an ellipsis. GetPreferredSize uses the Text getter, which measures
 * against the current Width, so layout and text affect each other.
 */
using System.Drawing;
using System.Windows.Forms;

public class ToolStripButtonAutoSized : ToolStripButton
{
    public override Size GetPreferredSize(Size constrainingSize)
    {
        // Overflowed, vertical or textless buttons keep the default size, and the text check goes
        // through the truncating getter below.
        if (IsOnOverflow || Owner.Orientation == Orientation.Vertical || string.IsNullOrEmpty(this.Text))
        {
            return DefaultSize;
        }

        int width = Owner.DisplayRectangle.Width;
        if (Owner.OverflowButton.Visible)
        {
            width = width - Owner.OverflowButton.Width - Owner.OverflowButton.Margin.Horizontal;
        }

        // Visible textless items give up their full width, while text items give up only their
        // margins and are counted to share the rest.
        int count = 0;
        foreach (ToolStripItem item in Owner.Items)
        {
            if (!item.IsOnOverflow)
            {
                if (string.IsNullOrEmpty(item.Text))
                {
                    width = width - item.Width - item.Margin.Horizontal;
                }
                else
                {
                    count++;
                    width -= item.Margin.Horizontal;
                }
            }
        }

        if (count > 1)
        {
            // For example, 600 pixels left and three text items give each button 200.
            width /= count;
        }
        if (width < DefaultSize.Width)
        {
            width = DefaultSize.Width;
        }

        Size preferredSize = base.GetPreferredSize(constrainingSize);
        preferredSize.Width = width;
        return preferredSize;
    }

    private SizeF MeasureString(string text)
    {
        using (var graphics = Graphics.FromImage(new Bitmap(1, 1)))
        {
            return graphics.MeasureString(text, this.Font);
        }
    }

    public override string Text
    {
        get
        {
            var text = base.Text;
            var size = MeasureString(text);
            if (this.Width < size.Width)
            {
                // For example, 20 characters measuring 200 pixels on a 100-pixel button give 10,
                // so 7 characters plus the ellipsis are kept.
                var count = text.Length * this.Width / size.Width;
                if (count < 5)
                {
                    return string.Empty;
                }
                else
                {
                    text = text.Substring(0, (int)count - 3) + "...";
                }
            }
            return text;
        }
    }
}
