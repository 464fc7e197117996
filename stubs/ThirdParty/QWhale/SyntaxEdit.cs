// Stand-in for the QWhale syntax editor library (not served by any registry): a plain text editor
// over RichTextBox with the members the project calls. No highlighting, outlining or gutter is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace QWhale.Common
{
    public enum EditBorderStyle { None, Fixed3D, FixedSingle }

    public static class StringConsts
    {
        public static CultureInfo Culture { get; private set; }
        public static void Localize(CultureInfo culture) { Culture = culture; }
    }
}

namespace QWhale.Syntax
{
    public class Parser { }
    public class XmlParser : Parser { }
}

namespace QWhale.Editor.TextSource
{
    public enum BracesOptions { None, Match }
}

namespace QWhale.Editor
{
    public class Braces
    {
        public Color BackColor { get; set; }
        public TextSource.BracesOptions BracesOptions { get; set; }
    }

    public class Gutter { public bool Visible { get; set; } = true; }

    public class Outlining { public bool AllowOutlining { get; set; } }

    /// <summary>The editor's text as lines.</summary>
    public class Lines
    {
        private readonly RichTextBox box;
        internal Lines(RichTextBox box) { this.box = box; }

        public int Count { get { return box.TextLength == 0 ? 0 : box.Lines.Length; } }
        public void Add(string line) { box.AppendText(box.TextLength == 0 ? line : "\n" + line); }
        public void Clear() { box.Clear(); }
        public void RemoveAt(int index)
        {
            List<string> lines = box.Lines.ToList();
            lines.RemoveAt(index);
            box.Lines = lines.ToArray();
        }
        public void BeginUpdate() { box.SuspendLayout(); }
        public void EndUpdate() { box.ResumeLayout(); }
    }

    /// <summary>The selection of the editor.</summary>
    public class Selection
    {
        private readonly RichTextBox box;
        internal Selection(RichTextBox box) { this.box = box; }

        public string SelectedText { get { return box.SelectedText; } set { box.SelectedText = value; } }
        public int SelectionStart { get { return box.SelectionStart; } set { box.SelectionStart = value; } }
        public int SelectionLength { get { return box.SelectionLength; } set { box.SelectionLength = value; } }
        public bool IsEmpty { get { return box.SelectionLength == 0; } }
        public void Delete() { box.SelectedText = ""; }
        public void DeleteRight()
        {
            if (box.SelectionStart < box.TextLength)
            {
                box.Select(box.SelectionStart, 1);
                box.SelectedText = "";
            }
        }
        public void Paste() { box.Paste(); }
        public void SelectLine()
        {
            int line = box.GetLineFromCharIndex(box.SelectionStart);
            int start = box.GetFirstCharIndexFromLine(line);
            int next = box.GetFirstCharIndexFromLine(line + 1);
            box.Select(start, (next < 0 ? box.TextLength : next) - start);
        }
    }

    /// <summary>Undo and redo of the editor's text.</summary>
    public class Source
    {
        private readonly RichTextBox box;
        internal Source(RichTextBox box) { this.box = box; }

        public bool CanUndo() { return box.CanUndo; }
        public bool CanRedo() { return box.CanRedo; }
        public void Undo() { box.Undo(); }
        public void Redo() { box.Redo(); }
    }

    /// <summary>Finds the next occurrence of a text the user types in.</summary>
    public class SearchDialog
    {
        private string last = "";

        /// <summary>
        /// The replace and selectionOnly arguments are ignored in this stub, which only asks for a
        /// text and selects its next match after the selection, wrapping once to the start; the
        /// QWhale dialog can also replace, and can search within the selection.
        /// </summary>
        public void Execute(SyntaxEdit edit, bool replace, bool selectionOnly)
        {
            using (Form form = new Form { Text = "Find", Width = 320, Height = 100, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                TextBox what = new TextBox { Text = last, Dock = DockStyle.Top };
                Button find = new Button { Text = "Find", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(what);
                form.Controls.Add(find);
                form.AcceptButton = find;
                if (form.ShowDialog(edit) != DialogResult.OK || what.Text.Length == 0) return;
                last = what.Text;
            }
            RichTextBox box = edit.Box;
            int at = box.Find(last, Math.Min(box.SelectionStart + box.SelectionLength, box.TextLength), RichTextBoxFinds.None);
            if (at < 0) at = box.Find(last, 0, RichTextBoxFinds.None);
            if (at >= 0) box.Select(at, last.Length);
        }
    }

    public class SyntaxEdit : UserControl
    {
        internal readonly RichTextBox Box = new RichTextBox { Dock = DockStyle.Fill, DetectUrls = false, WordWrap = false, HideSelection = false };

        public SyntaxEdit()
        {
            Controls.Add(Box);
            // The keys typed in the text are the editor's own (its KeyDown/KeyUp handlers and overrides).
            Box.KeyDown += (s, e) => OnKeyDown(e);
            Box.KeyUp += (s, e) => OnKeyUp(e);
            Box.KeyPress += (s, e) => OnKeyPress(e);
            Lines = new Lines(Box);
            Selection = new Selection(Box);
            Source = new Source(Box);
        }

        public Lines Lines { get; private set; }
        public Selection Selection { get; private set; }
        public Source Source { get; private set; }
        public Braces Braces { get; } = new Braces();
        public Gutter Gutter { get; } = new Gutter();
        public Outlining Outlining { get; } = new Outlining();
        public SearchDialog SearchDialog { get; } = new SearchDialog();
        public QWhale.Syntax.Parser Lexer { get; set; }
        public bool UseDefaultMenu { get; set; } = true;
        public bool AcceptReturns { get; set; } = true;

        private QWhale.Common.EditBorderStyle borderStyle = QWhale.Common.EditBorderStyle.Fixed3D;
        public new QWhale.Common.EditBorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                Box.BorderStyle = value == QWhale.Common.EditBorderStyle.None ? System.Windows.Forms.BorderStyle.None
                    : value == QWhale.Common.EditBorderStyle.FixedSingle ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D;
            }
        }

        public override string Text { get { return Box.Text; } set { Box.Text = value; } }
    }
}
