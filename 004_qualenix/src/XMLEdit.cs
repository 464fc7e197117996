/*
 * Configures a syntax-highlighting editor for XML with brace matching, outlining and no default
 * context menu, and adds editing commands on top of its text source. Undo, redo and the CanUndo
 * and CanRedo flags go straight to Source, and Ctrl+Y is routed to Redo when the key is released.
 * CommentSelection and UnCommentSelection add or remove "(:" and ":)" around the selection, or
 * around the current line when nothing is selected. The clipboard commands ignore any exception.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using QWhale.Common;
using QWhale.Syntax;
using QWhale.Editor;

namespace qualenix
{
    /// <summary>
    /// Текстовый редактор
    /// <para>Расширяет текстовый редактор для реализации функционала работы с метаданными xml</para>
    /// </summary>
    public class XMLEdit:SyntaxEdit
    {
        private System.ComponentModel.IContainer components;

        public bool CanUndo { get { return this.Source.CanUndo(); } }
        public bool CanRedo { get { return this.Source.CanRedo(); } }
        public XMLEdit()
        {
            InitializeComponent();

            this.Lexer = new XmlParser();

            // Localises the editor's built-in strings to the current culture.
            StringConsts.Localize(System.Globalization.CultureInfo.CurrentCulture);
            
            this.Braces.BackColor = System.Drawing.Color.Yellow;
            this.Braces.BracesOptions = QWhale.Editor.TextSource.BracesOptions.Match;
            Outlining.AllowOutlining = true;

            UseDefaultMenu = false;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Handled on key release and before the base handler, so the base still receives the
            // key.
            if (e.Control && e.KeyCode == Keys.Y)
            {
                this.Redo();
            }

            base.OnKeyUp(e);
        }

        public void Redo()
        {
            this.Source.Redo();
        }
        public void Undo()
        {
            this.Source.Undo();
        }

        public void CommentSelection()
        {
            // start stays -1 when text was selected, which later means the inserted comment is
            // selected instead of the caret being placed.
            int start = -1;
            if (this.Selection.SelectedText.Length == 0)
            {
                // The caret offset is shifted by the two characters of "(:" so that it stays on
                // the same character; for example, caret 5 becomes 7.
                start = this.Selection.SelectionStart + 2;
                this.Selection.SelectLine();
            }

            string text = "(:";

            // A space is added after the opener unless the text already starts with one, and the
            // caret moves one more: caret 5 on a line without a leading space ends at 8.
            if (!this.Selection.SelectedText.StartsWith(" ", StringComparison.Ordinal))
            {
                text += " ";
                start++;
            }

            text += this.Selection.SelectedText;

            // For text ending in a newline, the closer goes before the last two characters, so the
            // line break stays after ":)".
            if (text.EndsWith(System.Environment.NewLine))
                text = text.Insert(text.Length - 2, ":)");
            else
                text += ":)";

            // The start is captured before the replacement so that the whole inserted text can be
            // selected again from it.
            int textStart = this.Selection.SelectionStart;
            this.Selection.SelectedText = text;
            // With nothing selected, the caret is kept on the same character of the commented
            // line; otherwise the inserted comment is selected.
            if (start > -1)
            {
                this.Selection.SelectionStart = start;
                this.Selection.SelectionLength = 0;
            }
            else
            {
                this.Selection.SelectionStart = textStart;
                this.Selection.SelectionLength = text.Length;
            }
        }
        public void UnCommentSelection()
        {
            int start = -1;
            if (this.Selection.SelectedText.Length == 0)
            {
                // The caret moves back by the two removed opener characters; a space added by
                // CommentSelection is left in place.
                start = this.Selection.SelectionStart - 2;
                this.Selection.SelectLine();
            }

            // When the text has no opener, the caret is not repositioned.
            if (!this.Selection.SelectedText.Contains("(:"))
                start = -1;

            // Every "(:" and ":)" in the selection is removed, not only the outermost pair.
            this.Selection.SelectedText = this.Selection.SelectedText.Replace("(:", "").Replace(":)", "");

            if (start > -1)
            {
                this.Selection.SelectionStart = start;
            }
        }

        public void Cut()
        {
            try
            {
                // If SetText throws, Delete is never reached and the text stays as it was; the
                // error is swallowed.
                System.Windows.Forms.Clipboard.SetText(this.Selection.SelectedText);
                this.Selection.Delete();
            }
            catch
            {
            }
        }

        public void Copy()
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText(this.Selection.SelectedText);
            }
            catch
            {
            }
        }
        public void Paste()
        {
            try
            {
                this.Selection.Paste();
            }
            catch
            {
            }
        }
        public void DeleteSelection()
        {
            // With nothing selected, this acts like the Delete key and removes the character to
            // the right.
            if (this.Selection.IsEmpty)
                this.Selection.DeleteRight();
            else
                this.Selection.Delete();
        }

        public void Search()
        {
            SearchDialog.Execute(this, false, false);
        }
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed) return;

            if (disposing)
            {
                // Errors from the pre-cleanup are ignored so that the base dispose still runs.
                try
                {
                    Services.Visual.ClearBeforeBase(this);
                }
                catch { }
            }

            base.Dispose( disposing );

            if (disposing)
            {
                // Post-cleanup and component disposal run only for an explicit dispose, after the
                // base has released its resources.
                Services.Visual.ClearAfterBase(this);

                if (components != null)
                {
                    components.Dispose();
                }
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
