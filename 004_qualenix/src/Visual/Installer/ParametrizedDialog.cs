/*
 * A modal form that shows a caller-supplied control above a right-aligned row of buttons, one per
 * DialogAction. Clicking a button stores that action's embed and closes the form, and getResult
 * pairs the shown control with the stored value. The constructor adds a cancel action with a null
 * embed when the list has none. ShowInputDialog wraps this for a text-input pane and reads the
 * result after the modal loop ends.
 */
namespace qualenix.Visual.Installer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using telveTor.Branding;

    public class ParametrizedDialog<A> : Form where A : Control
    {
        /// <summary>
        /// isApproved only tests for a non-null embed. The cancel button and closing the window
        /// without any button both count as not approved.
        /// </summary>
        public class Result
        {
            A message;
            Object embed;

            public Result(A message, Object embed)
            {
                this.message = message;
                this.embed = embed;
            }

            public A getMessage()
            {
                return message;
            }

            public Object getEmbed()
            {
                return embed;
            }

            public bool isApproved()
            {
                return embed != null;
            }
        }

        List<DialogAction> actions;

        Object result;

        A message;

        private IContainer components = null;

        private Control createListPane()
        {
            return null; 
        }

        private Control createButtonsPane(List<DialogAction> actions)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.AutoSize = true;
            panel.FlowDirection = FlowDirection.RightToLeft;
            panel.Dock = DockStyle.Bottom;

            // With right-to-left flow, the first control added sits rightmost. Adding the buttons
            // in reverse makes them read left to right in list order.
            for (int i = actions.Count - 1; i > -1; i--)
            {
                DialogAction action = actions[i];
                Button btn = new Button();
                btn.Text = action.getTitle();
                btn.AutoSize = true;
                btn.BackColor = SystemColors.Control;
                // action is declared inside the loop, so each handler keeps its own action.
                btn.Click += (sender, e) =>
                {
                    result = action.getEmbed();
                    Close();
                };
                panel.Controls.Add(btn);
            }

            return panel;
        }

        public ParametrizedDialog(A message, List<DialogAction> actions, bool list)
        {
            InitializeComponent();

            this.message = message;
            this.actions = actions;

            bool hasCancel = true;

            // Scans for any action with a null embed. If there is none, including when the list is
            // empty, a cancel action is appended. This adds to the caller's own list, because
            // actions is kept by reference.
            foreach (DialogAction action in actions)
                if (action.getEmbed() == null)
                {
                    hasCancel = false; 
                    break;
                }

            if (hasCancel)
                this.actions.Add(new DialogAction(null, "Отмена", "", null));

            BackColor = Color.White;

            this.message.Dock = DockStyle.Top;

            Panel messagePane = new Panel();
            messagePane.Padding = new Padding(5, 5, 5, 15);
            messagePane.BackColor = SystemColors.Control;
            messagePane.Dock = DockStyle.Top;
            messagePane.AutoSize = true;
            messagePane.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            messagePane.Controls.Add(this.message);
            messagePane.Paint += (sender, e) =>
            {
                // Draws a 3-pixel dark band along the bottom of the area being painted, inside the
                // pane's 15-pixel bottom padding.
                e.Graphics.FillRectangle(SystemBrushes.ControlDark, 0, e.ClipRectangle.Height - 3, e.ClipRectangle.Width, 3);
            };

            Control buttonsPane = createButtonsPane(actions);
            buttonsPane.Padding = new Padding(5, 5, 5, 5);

            Controls.Add(messagePane);
            Controls.Add(buttonsPane);

            // The form height follows the two panes' auto-sized heights plus 20.
            Height = messagePane.Height + buttonsPane.Height + 20;


        }

        public Result getResult()
        {
            return new Result(message, result);
        }

        private static int getCharsCount(String text, char pattern)
        {
            int count = 0;
            foreach (char chr in text)
                if (chr == pattern)
                    count++;

            return count;
        }

        public static ParametrizedDialog<ParametrizedDialogInputPane>.Result ShowInputDialog(string message, string value, List<DialogAction> additionActions)
        {
            ParametrizedDialogInputPane pane = new ParametrizedDialogInputPane(message, value);

            List<DialogAction> actions = new List<DialogAction>();
            // Given actions replace the default. Without them, a single confirm action is used
            // whose embed is its own title string, so it reports approved.
            if (additionActions != null)
                actions.AddRange(additionActions);
            else
                actions.Add(new DialogAction(null, "Да", "", "Да"));

            ParametrizedDialog<ParametrizedDialogInputPane> mess = new ParametrizedDialog<ParametrizedDialogInputPane>(
                pane,          
                actions,
                false);
            mess.Width = 400;

            // Blocks until a button or the window's close box ends the modal loop. The result is
            // read afterwards.
            mess.ShowDialog();

            ParametrizedDialog<ParametrizedDialogInputPane>.Result result = mess.getResult();
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ParametrizedDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParametrizedDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Branding.GlobalBranding.FormHeader;
            this.ResumeLayout(false);
        }
    }
}
