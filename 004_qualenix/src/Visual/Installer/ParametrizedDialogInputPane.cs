/*
 * A panel with a resource image on the left, and a message label and a text box beside it. The
 * text box's text is copied into value on every change. getValue returns the edited text, or the
 * initial value if it was never changed.
 */
namespace qualenix.Visual.Installer
{
using System;
using System.Drawing;
using System.Windows.Forms;
    public class ParametrizedDialogInputPane : Panel
    {
        String value;

        public ParametrizedDialogInputPane(String message, String value)
        {
            this.value = value;

            PictureBox box = new PictureBox();
            box.BackgroundImage = qualenix.Properties.Resources.pen_64_0;
            box.Width = 76;
            box.Height = 76;
            box.BackgroundImageLayout = ImageLayout.Center;
            box.Dock = DockStyle.Left;
            
            Label label = new Label();
            label.Text = message;
            label.Font = new Font(label.Font.FontFamily, label.Font.Size + 2);
            label.AutoSize = true;
            label.Dock = DockStyle.Bottom;
            label.Padding = new Padding(0, 15, 0, 15);

            TextBox text = new TextBox();
            text.Text = value;
            text.Font = new Font(label.Font.FontFamily, label.Font.Size + 2);
            text.Dock = DockStyle.Bottom;
            text.Padding = new Padding(0, 0, 0, 0);
            // Keeps value current while the user types, so it can be read after the dialog closes.
            text.TextChanged += (sender, e) =>
            {
                this.value = (sender as TextBox).Text;
            };

            Dock = DockStyle.Top;

            // Docking runs from the last-added control backwards. The picture box takes the left
            // side, the text box the bottom, and the label sits just above the text box.
            Controls.Add(label);
            Controls.Add(text);
            Controls.Add(box);

            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            // Auto-sizing lets the pane's height follow its content, and ParametrizedDialog sizes
            // the form from that height.
            AutoSize = true;

        }

        public String getValue()
        {
            return value;
        }
    }
}
