/*
 * Lists the data fields of two object versions in three columns (label, left value, right value)
 * and tints the rows whose values differ. The field set comes from the left object, or from the
 * right one when the left is null, and each side's value is read by field name. Fill runs once in
 * the constructor, so the rows and Changes reflect the versions as they were then. The open
 * buttons stay hidden until ShowLeftButton or ShowRightButton is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Сравнение двух версий объекта по полям: подпись поля, значение слева и справа; поля с
    /// разными значениями выделены. Кнопки под колонками открывают свою версию объекта.
    /// </summary>
    public class ObjectsComparer : QualenixControl
    {
        private static readonly Color ChangedColor = Color.MistyRose;
        private readonly Object left;
        private readonly Object right;
        private readonly ListView list;
        private readonly ColumnHeader leftColumn;
        private readonly ColumnHeader rightColumn;
        private readonly System.Windows.Forms.Button leftButton;
        private readonly System.Windows.Forms.Button rightButton;

        public ObjectsComparer(Object left, Object right)
        {
            this.left = left;
            this.right = right;
            list = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            list.Columns.Add("Поле", 200);
            // Column headers default to each version's DisplayLabel and can be replaced through
            // LeftLabel and RightLabel.
            leftColumn = list.Columns.Add(left != null ? left.DisplayLabel : string.Empty, 300);
            rightColumn = list.Columns.Add(right != null ? right.DisplayLabel : string.Empty, 300);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            leftButton = new System.Windows.Forms.Button { Text = "Открыть слева", AutoSize = true, Visible = false };
            rightButton = new System.Windows.Forms.Button { Text = "Открыть справа", AutoSize = true, Visible = false };
            // Each button calls Run on its own version and does nothing when that side is null.
            leftButton.Click += delegate { if (this.left != null) this.left.Run(); };
            rightButton.Click += delegate { if (this.right != null) this.right.Run(); };
            buttons.Controls.Add(leftButton);
            buttons.Controls.Add(rightButton);

            Controls.Add(list);
            Controls.Add(buttons);
            Size = new Size(820, 500);
            Fill();
        }

        public bool ShowLeftButton
        {
            get { return leftButton.Visible; }
            set { leftButton.Visible = value; }
        }

        public bool ShowRightButton
        {
            get { return rightButton.Visible; }
            set { rightButton.Visible = value; }
        }

        public string LeftLabel
        {
            get { return leftColumn.Text; }
            set { leftColumn.Text = value; }
        }

        public string RightLabel
        {
            get { return rightColumn.Text; }
            set { rightColumn.Text = value; }
        }

        /// <summary>
        /// Имена полей, значения которых в версиях различаются.
        /// </summary>
        public string[] Changes { get; private set; }

        private void Fill()
        {
            var changes = new System.Collections.Generic.List<string>();
            // When the left object exists, fields that only the right object has are never listed.
            ItemList fields = left != null ? left.DataFields : right != null ? right.DataFields : null;
            // With both objects null, the list stays empty and Changes is an empty array.
            if (fields == null) { Changes = changes.ToArray(); return; }
            foreach (DataField field in fields)
            {
                string l = GetValue(left, field.Name);
                string r = GetValue(right, field.Name);
                var row = new ListViewItem(new[] { field.Label, l, r });
                // The comparison is exact string equality. Because GetValue maps null to empty, a
                // missing value and an empty one count as equal, while "5" against an empty value
                // is flagged.
                if (l != r)
                {
                    row.BackColor = ChangedColor;
                    changes.Add(field.Name);
                }
                list.Items.Add(row);
            }
            Changes = changes.ToArray();
        }

        private static string GetValue(Object obj, string name)
        {
            if (obj == null) return string.Empty;
            DataField field = obj.DataFields[name] as DataField;
            // A null object, a field the object lacks, or a null value all read as an empty
            // string.
            return field == null ? string.Empty : field.getValue(obj.Root) ?? string.Empty;
        }
    }
}
