using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// The modal window of Dialog: either OK and Cancel around a control, or a message with one
    /// button per choice plus Cancel. A choice closes the form with OK and sets Result to its
    /// 1-based number and ButtonResult to the choice itself; Cancel leaves Result at 0.
    /// </summary>
    public class DialogForm : Form
    {
        private const int MARGIN = 8;
        private readonly FlowLayoutPanel pnlButtons;
        private readonly ToolTip toolTip = new ToolTip();

        /// <summary>
        /// 1-based number of the chosen button, 0 when none was chosen.
        /// </summary>
        public int Result { get; private set; }

        /// <summary>
        /// The chosen value (a string or a DialogButton), null when none was chosen.
        /// </summary>
        public object ButtonResult { get; private set; }

        /// <summary>
        /// The control that gets the focus when the form is shown.
        /// </summary>
        public Control FocusedControl { get; set; }

        private DialogForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            KeyPreview = true;
            pnlButtons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                Padding = new Padding(MARGIN / 2)
            };
            Controls.Add(pnlButtons);
            Shown += (s, e) => { if (FocusedControl != null) FocusedControl.Focus(); };
        }

        /// <summary>
        /// OK and Cancel around the control; the form takes the control's size and caption.
        /// </summary>
        public DialogForm(Control control) : this()
        {
            FormBorderStyle = FormBorderStyle.Sizable;
            Text = control.Text;
            System.Windows.Forms.Button cancel = AddButton("Отмена", DialogResult.Cancel);
            System.Windows.Forms.Button ok = AddButton("OK", DialogResult.OK);
            AcceptButton = ok;
            CancelButton = cancel;
            Size size = control.Size;
            control.Dock = DockStyle.Fill;
            control.Visible = true;
            Controls.Add(control);
            control.BringToFront();
            ClientSize = new Size(Math.Max(size.Width, pnlButtons.PreferredSize.Width), size.Height + pnlButtons.PreferredSize.Height);
        }

        /// <summary>
        /// A message (its markup tags are dropped), an optional picture from Images.ImageList32
        /// and one button per value; an empty caption reads "OK".
        /// </summary>
        public DialogForm(string text, int image, params object[] values) : this()
        {
            CancelButton = AddButton("Отмена", DialogResult.Cancel);
            for (int i = (values == null ? 0 : values.Length) - 1; i >= 0; i--)
            {
                int number = i + 1;
                object value = values[i];
                DialogButton db = value as DialogButton;
                string caption = db != null ? db.Caption : Convert.ToString(value);
                System.Windows.Forms.Button bt = AddButton(string.IsNullOrEmpty(caption) ? "OK" : caption, DialogResult.OK);
                bt.Click += (s, e) => { Result = number; ButtonResult = value; };
                if (db != null)
                {
                    toolTip.SetToolTip(bt, db.Hint);
                    if (db.ImageIndex >= 0 && db.ImageIndex < Images.ImageList.Images.Count)
                    {
                        bt.Image = Images.ImageList.Images[db.ImageIndex];
                        bt.TextImageRelation = TextImageRelation.ImageBeforeText;
                    }
                }
                if (number == 1) AcceptButton = bt;
            }

            Label label = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(480, 0),
                Text = Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty),
                Location = new Point(MARGIN, MARGIN)
            };
            if (image >= 0 && image < Images.ImageList32.Images.Count)
            {
                PictureBox picture = new PictureBox
                {
                    Image = Images.ImageList32.Images[image],
                    SizeMode = PictureBoxSizeMode.AutoSize,
                    Location = new Point(MARGIN, MARGIN)
                };
                Controls.Add(picture);
                label.Left = picture.Right + MARGIN;
            }
            Controls.Add(label);
            Size labelSize = label.GetPreferredSize(label.MaximumSize);
            ClientSize = new Size(Math.Max(label.Left + labelSize.Width + MARGIN, pnlButtons.PreferredSize.Width),
                                  Math.Max(labelSize.Height, 32) + 2 * MARGIN + pnlButtons.PreferredSize.Height);
        }

        private System.Windows.Forms.Button AddButton(string text, DialogResult result)
        {
            System.Windows.Forms.Button bt = new System.Windows.Forms.Button { Text = text, DialogResult = result, AutoSize = true, MinimumSize = new Size(80, 0) };
            pnlButtons.Controls.Add(bt);
            return bt;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
