/*
 * Modal dialog helpers that build temporary WinForms and DevExpress editors, show them, and read
 * the user's answer back from them. Most helpers pass their content control to ShowDialog(Control,
 * string, Control). That method wraps the control in a DialogForm and shows it modally over
 * Common.MainForm, or over the first open form when there is no main form. Button-choice dialogs
 * instead go through ShowButtonDialog and ShowButtonsDialog, which report the chosen button's
 * number. The Select* helpers chain these primitives: a button choice can lead to a file, index or
 * object picker, and some pickers re-prompt until the choice meets a rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using qualenix.Controls;
using ixreTra.Exceptions;
using telveTor.Branding;

namespace qualenix
{
    /// <summary>
    /// Static-only helper class; the only state it reads is the main form, fetched fresh from
    /// Common on every access.
    /// </summary>
    public class Dialog
    {
        /// <summary>
        /// May be null. ShowDialog and ShowButtonDialog check for that and show without an owner,
        /// but ShowButtonsDialog passes it straight to ShowDialog.
        /// </summary>
        private static Form MainForm => Common.MainForm;

        /// <summary>
        /// Asks for a value and keeps reopening the dialog while the user presses OK with an empty
        /// box; def_string is the popup warning for those retries, not the initial text. Returns
        /// the entered text in [0] and the DialogResult name in [1], for example ["abc", "OK"] or
        /// ["", "Cancel"].
        /// </summary>
        public static string[] ShowEditableField(string caption, string def_string)
        {
            // None marks the first pass, so the warning popup is skipped before the dialog has
            // been shown once.
            DialogResult ret = DialogResult.None;
            string[] res = new string[2];
            using (TextEdit textEdit = new TextEdit() { Dock = DockStyle.Top })
            using (LabelControl caption_ctrl = new LabelControl() { Dock = DockStyle.Top, Text = caption })
            using (PanelControl panel = new PanelControl()
            {
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder,
                Dock = DockStyle.Top
            })
            {
                // Height is made just tall enough for both top-docked children plus 5 pixels of
                // spacing.
                panel.Size = new Size(panel.Size.Width, textEdit.Size.Height + caption_ctrl.Size.Height + 5);
                panel.Controls.Add(textEdit);
                // Added after the text edit, so with Dock Top the caption docks above the editor.
                panel.Controls.Add(caption_ctrl);

                using (QualenixControl qualenix_control = new QualenixControl())
                {
                    qualenix_control.Controls.Add(panel);
                    do
                    {
                        // Reached only on a repeat pass, that is, after an OK with empty text. A
                        // Cancel or any other result ends the loop at once.
                        if (ret != DialogResult.None)
                        {
                            Messages.ShowPopupMessage(def_string);
                        }
                        ret = ShowDialog(qualenix_control);
                    } while (ret == DialogResult.OK && string.IsNullOrEmpty(textEdit.Text));
                }
                res[0] = textEdit.Text;
            }
            // The enum name is stored as text, so callers compare against strings such as "OK".
            res[1] = ret.ToString();
            return res;
        }

        /// <summary>
        /// Runs the item and, when it produces a QualenixForm, reports its DialogResult to ev after
        /// the form closes. Nothing is called if Run returns anything else.
        /// </summary>
        public static void ShowItemDialog(Item i, DialogEvent ev)
        {
            QualenixForm f = i.Run() as QualenixForm;
            if (f == null)
            {
                return;
            }
            // The handler is attached after the form already exists. This method returns before
            // the user answers, and ev runs later from FormClosed.
            f.WaitMode = true;
            f.FormClosed += (sender, e) =>
            {
                // The DialogResult is read from the closing form itself, so whatever result the
                // form was closed with reaches ev.
                ev?.Invoke((sender as QualenixForm).DialogResult);
            };
        }

        /// <summary>
        /// Like the overload above, but it runs a named method that must return a QualenixControl,
        /// then hosts it in a form through ShowForm.
        /// </summary>
        public static void ShowItemDialog(Item i, string method_name, DialogEvent ev)
        {
            // If the named method returns null or anything other than a QualenixControl, the
            // method quietly returns and ev is never called.
            QualenixControl c = i.Run(method_name) as QualenixControl;
            if (c == null)
            {
                return;
            }

            // ShowForm must give back a QualenixForm for the callback to be attached; any other
            // form type ends the method without wiring ev.
            QualenixForm f = c.ShowForm() as QualenixForm;
            if (f == null)
            {
                return;
            }
            f.WaitMode = true;
            f.FormClosed += (sender, e) =>
            {
                ev?.Invoke((sender as QualenixForm).DialogResult);
            };
        }

        /// <summary>
        /// Shared by ShowXml and ShowXmlDialog so both load the XML into a fresh control the same
        /// way.
        /// </summary>
        private static XmlControl GetXmlControl(string xml)
        {
            XmlControl xml_control = new XmlControl();
            xml_control.XML = xml;

            return xml_control;
        }

        private static string GetFormCaption(string caption)
        {
            // "abc" gives "XML (abc)", while null or "" gives just "XML".
            return !string.IsNullOrEmpty(caption) ? "XML (" + caption + ")" : "XML";
        }

        /// <summary>
        /// Returns the Form that ShowForm produces. ShowXmlDialog below instead returns the
        /// DialogResult of ShowWaitForm.
        /// </summary>
        public static Form ShowXml(string xml, string caption)
        {
            caption = GetFormCaption(caption);
            return GetXmlControl(xml).ShowForm(caption);
        }

        public static DialogResult ShowXmlDialog(string xml, string caption)
        {
            caption = GetFormCaption(caption);
            return GetXmlControl(xml).ShowWaitForm(caption);
        }

        public static string InputBox(string s)
        {
            // The default is null, so a cancelled dialog returns null.
            return InputBox(s, null);
        }

        public static string InputBox(string s, string defval)
        {
            // The dialog result is discarded; callers can tell OK from Cancel only by comparing
            // the returned text with defval.
            return InputBox(s, defval, out DialogResult dialogresult);
        }

        /// <summary>
        /// Single-line prompt in a fixed 300-pixel-wide box. Returns the trimmed text on OK,
        /// otherwise defval exactly as given, untrimmed. The result also comes back through
        /// dialogresult.
        /// </summary>
        public static string InputBox(string s, string defval, out DialogResult dialogresult)
        {
            using (QualenixControl Panel3 = new QualenixControl())
            {
                Panel3.Text = Branding.GlobalBranding.FormHeader;
                using (LabelControl t2 = new LabelControl())
                {
                    t2.AllowHtmlString = true;
                    t2.AutoSize = true;
                    t2.AutoSizeMode = LabelAutoSizeMode.Vertical;
                    t2.Dock = DockStyle.Top;
                    // The minimum height keeps a one-line prompt from collapsing; the bottom
                    // padding separates the label from the editor.
                    t2.MinimumSize = new System.Drawing.Size(0, 22);
                    t2.Padding = new Padding(0, 0, 0, 6);
                    t2.Parent = Panel3;
                    t2.Text = s;
                    using (TextEdit t1 = new TextEdit())
                    {
                        t1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
                        t1.Dock = DockStyle.Fill;
                        t1.Parent = Panel3;
                        t1.Text = defval;
                        // Enter closes the dialog with OK and Escape with Cancel; see
                        // OnTextEditKeyDown.
                        t1.KeyDown += OnTextEditKeyDown;
                        // Bringing the Fill-docked editor to the front of the z-order makes it lay
                        // out last, so it takes only the space the top-docked label leaves.
                        t1.BringToFront();
                        t1.Focus();

                        // Estimates how many lines the prompt wraps to in the 300-pixel width. For
                        // example, a prompt measuring 650 px gives 650/300 = 2.16, truncated to 2,
                        // plus 1 = 3 lines.
                        int vert_count = (int)(t2.CreateGraphics().MeasureString(s, t2.Font).Width / 300f) + 1;
                        // Setting minimum and maximum to the same size fixes the panel size.
                        // Height is the editor plus one label height per estimated line, e.g.
                        // editor + 3 × label height for the example above.
                        Panel3.MaximumSize = Panel3.MinimumSize = new System.Drawing.Size(300, t1.Height + vert_count * t2.Height);
                        // Passing t1 as the focused control lets the dialog put the caret in the
                        // editor when it opens.
                        dialogresult = ShowDialog(Panel3, t1);

                        // Only an OK answer is trimmed; Cancel or any other result falls back to
                        // defval.
                        return dialogresult == DialogResult.OK ? t1.Text.Trim() : defval;
                    }
                }
            }
        }

        /// <summary>
        /// Multi-field prompt with one label and text box per entry of labels. Returns all typed
        /// values on OK and defval otherwise, so a null defval means null on cancel. A null labels
        /// array returns defval without showing anything.
        /// </summary>
        public static string[] InputBox(string[] labels, string[] defval)
        {
            if (labels == null)
            {
                return defval;
            }

            QualenixControl Panel3 = new QualenixControl();
            Panel3.Text = Branding.GlobalBranding.FormHeader;

            for (int i = 0; i < labels.Length; i++)
            {
                TextEdit t1 = new TextEdit();
                t1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
                t1.Dock = DockStyle.Top;
                t1.Parent = Panel3;
                // Defaults are matched by index. A defval shorter than labels, or a null or empty
                // entry, leaves that box blank.
                if (defval != null && i < defval.Length)
                {
                    string txt = defval[i];
                    if (!string.IsNullOrEmpty(txt))
                    {
                        t1.Text = txt;
                    }
                }

                LabelControl t2 = new LabelControl();
                t2.Dock = DockStyle.Top;
                t2.Parent = Panel3;
                string s = labels[i];
                if (!string.IsNullOrEmpty(s))
                {
                    t2.Text = s;
                }
                // The label is added after its text box, so with Dock Top each label docks above
                // its own editor.
                Panel3.Controls.Add(t2);
            }

            DialogResult dialogresult = ShowDialog(Panel3);

            string[] ret = new string[labels.Length];
            int j = 0;
            // Text boxes are collected in the order they were created, so ret[k] holds the answer
            // for labels[k]; the labels are skipped by the type test.
            foreach (Control c in Panel3.Controls)
            {
                if (c is TextEdit)
                {
                    ret.SetValue(c.Text, j++);
                }
            }

            return dialogresult == DialogResult.OK ? ret : defval;
        }

        /// <summary>
        /// Defaults to zero, which is also what a cancelled dialog returns.
        /// </summary>
        public static decimal InputNumBox(string s)
        {
            return InputNumBox(s, decimal.Zero);
        }

        /// <summary>
        /// Numeric prompt on a CalcEdit, sized like InputBox but 200 pixels wide. The dialog
        /// caption comes from panel3.Text, which is never set here.
        /// </summary>
        public static decimal InputNumBox(string s, decimal defval)
        {
            using (Control panel3 = new Control())
            {
                using (LabelControl t2 = new LabelControl())
                {
                    t2.AllowHtmlString = true;
                    t2.AutoSize = true;
                    t2.AutoSizeMode = LabelAutoSizeMode.Vertical;
                    t2.Dock = DockStyle.Top;
                    t2.MinimumSize = new System.Drawing.Size(0, 19);
                    t2.Padding = new Padding(0, 0, 0, 6);
                    t2.Parent = panel3;
                    t2.Text = s;
                    using (CalcEdit ce = new CalcEdit())
                    {
                        ce.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
                        ce.Dock = DockStyle.Fill;
                        ce.Parent = panel3;
                        ce.Value = defval;
                        // CalcEdit derives from DevExpress TextEdit, so the shared Enter/Escape
                        // handler also applies here.
                        ce.KeyDown += OnTextEditKeyDown;
                        ce.BringToFront();
                        ce.Focus();
                        // Same line-count estimate as InputBox, but against a 200-pixel width: 450
                        // px of text gives 2 + 1 = 3 lines.
                        int vert_count = (int)(t2.CreateGraphics().MeasureString(s, t2.Font).Width / 200f) + 1;
                        panel3.MaximumSize = panel3.MinimumSize = new System.Drawing.Size(200, ce.Height + vert_count * t2.Height);
                        // On any result other than OK the method returns decimal.Zero, not defval.
                        return ShowDialog(panel3, ce) == DialogResult.OK ? ce.Value : decimal.Zero;
                    }
                }
            }
        }

        public static DialogResult ShowDialog(Control sender, Control focused)
        {
            // The dialog title defaults to the content control's own Text.
            return ShowDialog(sender, sender.Text, focused);
        }

        public static DialogResult ShowDialog(Control sender)
        {
            return ShowDialog(sender, sender.Text, null);
        }

        public static DialogResult ShowDialog(Control sender, string text)
        {
            return ShowDialog(sender, text, null);
        }

        /// <summary>
        /// Core modal display used by most helpers: wraps sender in a new DialogForm, sets its
        /// focused control and title, and blocks until it closes.
        /// </summary>
        public static DialogResult ShowDialog(Control sender, string text, Control focused)
        {
            DialogForm f = new DialogForm(sender);
            f.FocusedControl = focused;
            f.Text = text;
            // Owner fallback order: the main form first, then the first form in
            // Application.OpenForms, otherwise no owner at all.
            Form form = MainForm ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
            return form == null ? f.ShowDialog() : f.ShowDialog(form);
        }

        /// <summary>
        /// Returns 0 whenever the dialog does not end with OK. A form.Result of 0 on OK is mapped
        /// to 1, so any OK close yields at least 1.
        /// </summary>
        internal static int ShowButtonDialog(string text, int image, params object[] values)
        {
            using (DialogForm form = new DialogForm(text, image, values))
            {
                if ((MainForm == null ? form.ShowDialog() : form.ShowDialog(MainForm)) != DialogResult.OK)
                {
                    return 0;
                }
                return form.Result == 0 ? 1 : form.Result;
            }
        }

        /// <summary>
        /// Pairs the button number the form reports with the object behind that button, as returned
        /// by ShowButtonsDialog.
        /// </summary>
        public class BtnDialogResult
        {
            public int index;
            public object obj;
        }

        /// <summary>
        /// Unlike ShowButtonDialog, this method neither checks the DialogResult nor maps 0 to 1, so
        /// index is form.Result exactly as the form left it.
        /// </summary>
        public static BtnDialogResult ShowButtonsDialog(string text, int image, params object[] values)
        {
            using (DialogForm form = new DialogForm(text, image, values))
            {
                form.ShowDialog(MainForm);
                return new BtnDialogResult() { index = form.Result, obj = form.ButtonResult };
            }
        }

        public static int ShowDialog(string text, int image, params string[] values)
        {
            // The string labels are passed on as the params object array that DialogForm receives.
            return ShowButtonDialog(text, image, values);
        }

        public static int ShowDialog(string text, params string[] values)
        {
            // An image of -1 is passed when no icon is requested.
            return ShowDialog(text, -1, values);
        }

        public static int ShowDialog(string text, params DialogButton[] values)
        {
            return ShowDialog(text, -1, values);
        }

        public static int ShowDialog(string text, int image, params DialogButton[] values)
        {
            return ShowButtonDialog(text, image, values);
        }

        /// <summary>
        /// The callback runs only for a non-zero index, so closing without a choice does nothing;
        /// click must be non-null whenever a button is chosen.
        /// </summary>
        public static void ShowButtonsDialog(string text, int image, ButtonsDialogEvent click, params object[] values)
        {
            BtnDialogResult res = ShowButtonsDialog(text, image, values);
            if (res.index != 0)
            {
                click(res.obj, res.index);
            }
        }

        /// <summary>
        /// Показывает выражение в редакторе
        /// </summary>
        /// <param name="cls">класс относительно которого строится вычисение</param>
        public static string ShowExpressionEditor(Class cls, Field field, string def_expr)
        {
            using (XQExplorer Editor = new XQExplorer((Item)cls))
            {
                // SourcePath is set only when the class has a last object; otherwise the editor
                // keeps its own starting path.
                if (Editor.Class.LastObject != null)
                {
                    Editor.SourcePath = Editor.Class.LastObject.FullId;
                }
                Editor.TreeContextItem = field;
                Editor.XQText = def_expr;
                // Cancelling, or any result other than OK, returns the original expression
                // unchanged.
                return Editor.ShowWaitForm() != DialogResult.OK ? def_expr : Editor.XQText;
            }
        }

        public static string ShowExpressionEditor(Class cls, string def_expr)
        {
            // Opens the editor without a field as the tree context.
            return ShowExpressionEditor(cls, null, def_expr);
        }

        /// <summary>
        /// Выбрать объект из списка
        /// </summary>
        public static Object SelectObject(SelectMode mode)
        {
            try
            {
                // A new mode is built from the caller's one with the object item type; mode.Class
                // and RootItem below are read from this copy.
                mode = new SelectMode(mode, ItemType.ItObject);
                Common.ResetWaitCursor();
                if (mode.Class == null)
                {
                    throw new Exception("mode.Class == null");
                }

                // Seeds the list's search box with the current value when the root item is a
                // DataField; any other root starts empty.
                string val = (mode.RootItem is DataField f) ? f.getValue(mode.RootItem.Root) : string.Empty;
                using (NameListControl ctl = new NameListControl(mode.Class, val))
                {
                    ctl.MultiSelect = false;
                    DialogResult dr = ShowDialog(ctl, mode.Caption);
                    if (dr == DialogResult.OK)
                    {
                        Object o = ctl.ResObject as Object;
                        // On OK with nothing picked but text typed in search, execution falls
                        // through as if Retry had been chosen. For example, OK with search "abc"
                        // and no match creates a new object named "abc".
                        if (o != null || ctl.SearchValue.Length == 0)
                        {
                            return o;
                        }
                        // Retry is the path that creates a new object instead of returning one
                        // from the list.
                        dr = DialogResult.Retry;
                    }
                    if (dr != DialogResult.Retry)
                    {
                        return null;
                    }

                    // Creation runs the class's "CreateObject" method. The search text becomes the
                    // new object's name only when the call returns an Object and the search is
                    // non-empty.
                    Object created = mode.Class.Run("CreateObject") as Object;
                    if (created != null && ctl.SearchValue.Length > 0)
                    {
                        created.Name = ctl.SearchValue;
                    }
                    return created;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing class, is reported to the user, and the method
                // then returns null.
                Messages.showException(e, "При выборе объекта из списка", mode.RootItem);
            }
            return null;
        }

        /// <summary>
        /// Выбирает объекты из списка
        /// </summary>
        public static Item SelectObjects(SelectMode mode)
        {
            try
            {
                mode = new SelectMode(mode, ItemType.ItObject);
                Common.ResetWaitCursor();
                if (mode.Class == null)
                {
                    throw new Exception("mode.Class == null");
                }

                // Multi-select variant: OK returns whatever the list holds in ResObject, and Retry
                // creates a single new object.
                NameListControl ctl = new NameListControl(mode.Class, string.Empty);
                ctl.MultiSelect = true;
                switch (ShowDialog(ctl, mode.Caption))
                {
                case DialogResult.OK:
                    return ctl.ResObject;
                case DialogResult.Retry:
                    // Unlike SelectObject, creation here runs CreateObject on mode.RootItem, and
                    // the name goes in as a "name" attribute on the object's Root. A result that
                    // is not an Object throws InvalidCastException and ends in the catch below.
                    Object o = (Object)mode.RootItem.Run("CreateObject");
                    if (o != null && ctl.SearchValue.Length > 0)
                    {
                        o.Root.SetAttribute("name", ctl.SearchValue);
                    }
                    return o;
                default:
                    return null;
                }
            }
            catch (Exception e)
            {
                Messages.showException(e, "При выборе объекта из списка", mode.RootItem);
            }
            return null;
        }

        /// <summary>
        /// Показывает диалог с досиками. Возвращает массив выделенных объектов
        /// </summary>
        public static object[] ShowCheckBox(ICollection list, string caption, ICollection list_exist)
        {
            // Uses the non-extended list mode.
            return ShowCheckBox(list, caption, list_exist, false);
        }

        /// <summary>
        /// Check-box list preselected from list_exist. Only Cancel returns null; any other dialog
        /// result returns panel.Result.
        /// </summary>
        public static object[] ShowCheckBox(ICollection list, string caption, ICollection list_exist, bool extended_mode)
        {
            using (CheckBoxControl panel = new CheckBoxControl(list, list_exist))
            {
                panel.CheckMode = true;
                panel.ExtendedMode = extended_mode;
                if (ShowDialog(panel, caption) == DialogResult.Cancel)
                {
                    return null;
                }
                return panel.Result;
            }
        }

        /// <summary>
        /// Same as above, but the control is built from a type string instead of a list of already
        /// chosen entries.
        /// </summary>
        public static object[] ShowCheckBox(ICollection list, string caption, string type)
        {
            using (CheckBoxControl panel = new CheckBoxControl(list, type) { CheckMode = true })
            {
                if (ShowDialog(panel, caption) == DialogResult.Cancel)
                {
                    return null;
                }
                return panel.Result;
            }
        }

        public static object[] ShowCheckBox(ICollection list, string caption)
        {
            return ShowCheckBox(list, caption, string.Empty);
        }

        public static object ShowSelectBox(ICollection list, string caption)
        {
            return ShowSelectBox(list, caption, false);
        }

        public static object ShowSelectBox(ICollection list, string caption, bool Extended_mode)
        {
            return ShowSelectBox(list, caption, Extended_mode, null);
        }

        /// <summary>
        /// Single-choice list: check boxes are off, and def_value is focused at start. Returns the
        /// focused entry unless the dialog ends with Cancel, in which case null.
        /// </summary>
        public static object ShowSelectBox(ICollection list, string caption, bool Extended_mode, object def_value)
        {
            using (CheckBoxControl panel = new CheckBoxControl(list))
            {
                panel.CheckMode = false;
                panel.ExtendedMode = Extended_mode;
                panel.SetFocusItem(def_value);
                if (ShowDialog(panel, caption) == DialogResult.Cancel)
                {
                    return null;
                }
                return panel.FocusedValue;
            }
        }

        /// <summary>
        /// Merges the domains of every host on the current connection into one list for a single
        /// choice.
        /// </summary>
        public static Domain SelectDomain(string caption)
        {
            ItemList domains = new ItemList();
            foreach (Host h in Common.Connection.AllHosts)
            {
                domains.AddRange(h.AllDomains);
            }

            // Cancel, or a picked entry that is not a Domain, gives null.
            return ShowSelectBox(domains, caption) as Domain;
        }

        public static Domain SelectDomain() => SelectDomain("Выберите домен");

        internal static Host SelectHost(string caption)
        {
            return ShowSelectBox(Common.Connection.AllHosts, caption) as Host;
        }

        internal static Host SelectHost() => SelectHost("Выберите сервер");

        /// <summary>
        /// p becomes the dialog title. Returns the chosen file's full path, or null if the user
        /// cancels.
        /// </summary>
        public static string LoadImage(string p)
        {
            using (OpenFileDialog d = new OpenFileDialog())
            {
                d.Filter = "Файл рисунка|*.bmp;*.jpg;*.png;*.gif;*.wmf|Bitmap|*.bmp|JPEG|*.jpg|GIF|*.gif|PNG|*.png|Все файлы|*.*";
                d.Title = p;
                if (d.ShowDialog() == DialogResult.OK)
                {
                    return d.FileName;
                }
                return null;
            }
        }

        /// <summary>
        /// Показывает диалог с сообщением. Возвращает true только если выбран первый вариант.
        /// </summary>
        /// <param name="s"></param>
        public static bool Confirm(string s)
        {
            // With a single button, ShowButtonDialog returns 1 for an OK close that leaves Result
            // at 0 or 1, and 0 for any other close, so true means the dialog was accepted.
            return ShowDialog(s, Images.GetImageIndex(Icons.Question), new string[] { string.Empty, }) == 1;
        }

        public static bool Confirm(string p, Item item)
        {
            // The item's type and display label are added on a new line below the question.
            return Confirm(p + "\n" + item.TypeLabel + ": " + item.DisplayLabel);
        }

        public static string SelectItemPath(Class cls)
        {
            return SelectItemPath(cls, "*");
        }

        public static string SelectItemPath(Class cls, string pack)
        {
            Item res = SelectItem(cls, pack);
            if (res == null)
            {
                return string.Empty;
            }
            string ret = res.FullId;
            if (!ret.StartsWith("qualenix://"))
            {
                ret = "qualenix://" + ret;
            }
            return ret;
        }

        /// <summary>
        /// показывает диалог с деревом классов и дает выбрать класс или объект
        /// </summary>
        /// <param name="cls"></param>
        public static Item SelectItem(Class cls)
        {
            return SelectItem(cls, "*");
        }

        /// <summary>
        /// Lets the user pick what kind of item to return, then runs the matching picker. Button
        /// numbers map as 1 for the class itself, 2 for a file, 3 for an index (using pack), and 4
        /// for an object. 0, meaning the dialog was not accepted, gives null.
        /// </summary>
        public static Item SelectItem(Class cls, string pack)
        {
            if (cls == null)
            {
                return null;
            }

            Item res = cls;
            // Falls back to a fixed product name when no branding is configured.
            string caption = "Выберите тип элемента " + (Branding.GlobalBranding == null ? "LORRATRO" : Branding.GlobalBranding.FormHeader);
            DialogButton dbClass = new DialogButton("Класс", "Будет использоваться XML описания класса", Images.GetImageIndex(Icons.QClass));
            DialogButton dbFile = new DialogButton("Файл", "Будет использоваться XML выбранного файла", Images.GetImageIndex(Icons.File));
            DialogButton dbIndex = new DialogButton("Индекс", "Будет использоваться XML выбранного индекса", Images.GetImageIndex(Icons.QIndex));
            DialogButton dbObject = new DialogButton("Объект", "Будет использоваться XML выбранного объекта", Images.GetImageIndex(Icons.QObject));

            switch (ShowDialog(caption, dbClass, dbFile, dbIndex, dbObject))
            {
            case 1:
                return res;
            case 2:
                return SelectFile(new SelectMode(cls));
            case 3:
                return SelectIndex(new SelectMode(cls), pack);
            case 4:
                return SelectObject(new SelectMode(cls));
            default:
                return null;
            }
        }

        /// <summary>
        /// Выбирает элемент
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="itemType"></param>
        private static Item SelectItem(SelectMode mode, ItemType itemType)
        {
            // The caller's mode is copied with the requested item type; InheritMode adds inherited
            // classes to the tree.
            mode = new SelectMode(mode, itemType);
            ClassTreeMode treeMode = mode.InheritMode ? (ClassTreeMode.Inherit | ClassTreeMode.UseRoot) : ClassTreeMode.UseRoot;
            using (ClassTree tree = new ClassTree(mode.RootItem, treeMode))
            {
                tree.UseUp = mode.CanMoveUp;
                if (ShowDialog(tree, mode.Caption) == DialogResult.OK)
                {
                    // For ItClass the tree's SelectedItem is returned; for any other type,
                    // SelectedClass. Callers then cast the result to the type they expect.
                    return itemType == ItemType.ItClass ? tree.SelectedItem : tree.SelectedClass;
                }
                return null;
            }
        }

        public static Class SelectClass(SelectMode mode)
        {
            return SelectItem(mode, ItemType.ItClass) as Class;
        }

        public static StructureItem SelectStructureItem(SelectMode mode)
        {
            return SelectItem(mode, ItemType.ItAllStructure) as StructureItem;
        }

        /// <summary>
        /// Выбирает индекс
        /// </summary>
        /// <param name="mode"></param>
        public static Index SelectIndex(SelectMode mode)
        {
            return SelectIndex(mode, "*");
        }

        /// <summary>
        /// Flattens an index and all its descendants into one list by building the list from
        /// parent_idx and appending each child's recursive result.
        /// </summary>
        private static ItemList GetChildIndexes(Index parent_idx)
        {
            ItemList res = new ItemList(parent_idx);
            foreach (Index idx in parent_idx.Childs)
            {
                res.AddRange(GetChildIndexes(idx));
            }
            return res;
        }

        /// <summary>
        /// Same recursive flattening as GetChildIndexes, applied to query trees.
        /// </summary>
        private static ItemList GetChildXQueries(XQuery parent_xq)
        {
            ItemList res = new ItemList(parent_xq);
            foreach (XQuery xq in parent_xq.Childs)
            {
                res.AddRange(GetChildXQueries(xq));
            }
            return res;
        }

        /// <summary>
        /// Collects candidates from three sources: the class's query trees, the index objects the
        /// class still holds weakly, and the remote class's index names. The user picks one, and a
        /// picked query is turned into an Index. Returns null if the mode has no class, the user
        /// cancels, or the chosen query's parent has no index.
        /// </summary>
        public static Index SelectIndex(SelectMode mode, string pack)
        {
            if (mode.Class == null)
            {
                return null;
            }

            ItemList items = new ItemList();
            foreach (XQuery q in mode.Class.XQueries)
            {
                items.AddRange(GetChildXQueries(q));
            }

            foreach (KeyValuePair<string, WeakReference> val in mode.Class.Indexes)
            {
                // Only entries whose weakly held target is still alive are expanded.
                if (val.Value.IsAlive && val.Value.Target != null)
                {
                    items.AddRange(GetChildIndexes(val.Value.Target as Index));
                }
            }

            if (mode.Class.RemoteClass.indexes != null)
            {
                foreach (string s in mode.Class.RemoteClass.indexes)
                {
                    // Names beginning or ending with "~", e.g. "~tmp" or "tmp~", are left out of
                    // the list.
                    if (!s.StartsWith("~", StringComparison.Ordinal) && !s.EndsWith("~", StringComparison.Ordinal))
                    {
                        Index i = mode.Class.GetIndex(s, pack);
                        items.AddRange(GetChildIndexes(i));
                    }
                }
            }

            Item item = ShowSelectBox(items, mode.Caption) as Item;
            if (item is XQuery xquery)
            {
                // A cascade query nested under another query is resolved through the parent
                // query's index, not through its own GetIndex.
                if (xquery.Owner is XQuery owner_xquery && xquery.XQType == XQMode.Cascade)
                {
                    Index pindex = owner_xquery.GetIndex();
                    return pindex == null ? null : pindex.GetIndexCascade(xquery.Name, pack, xquery.XQ);
                }

                // A union query nested under another query is likewise built on the parent's
                // index, without pack.
                if (xquery.Owner is XQuery owner_xquery1 && xquery.XQType == XQMode.Union)
                {
                    Index pindex = owner_xquery1.GetIndex();
                    return pindex == null ? null : pindex.GetIndexUnion(xquery.Name, xquery.XQ);
                }

                return xquery.GetIndex(pack);
            }

            // A non-query pick is returned only if it is an Index; anything else gives null.
            return item as Index;
        }

        /// <summary>
        /// Выбирает файл
        /// </summary>
        /// <param name="mode"></param>
        public static File SelectFile(SelectMode mode)
        {
            // Browses folders one level at a time, starting at the class's Dir or at a root that
            // is itself a Dir. Picking a Dir opens its files next, and picking a non-Dir ends the
            // loop with that file. For example, picking folder a and then file b returns b. Cancel
            // at any level returns null, as does a root that is neither a Class nor a Dir.
            File res = null;
            Dir parent = (mode.RootItem is Class cls) ? cls.Dir : mode.RootItem as Dir;
            while (parent != null)
            {
                res = (File)ShowSelectBox(parent.Files, mode.Caption);
                if (res == null)
                {
                    return null;
                }
                parent = res as Dir;
            }
            return res;
        }

        /// <summary>
        /// Выбираем рабочее место
        /// </summary>
        /// <param name="Domain"></param>
        public static DomainSolution SelectSolution(Domain Domain)
        {
            // The loop starts at Domain.Domain, so solutions are gathered from the ancestor
            // domains upward and the given domain's own Solutions are not added. The host's
            // inheriting solutions are added last.
            if (Domain == null)
            {
                return null;
            }
            ItemList list = new ItemList(UniqueType.Unique);
            for (Domain d = Domain.Domain; d != null; d = d.Domain)
            {
                list.AddRange(d.Solutions);
            }

            list.AddRange(Domain.Host.InheritingSolutions);
            return (DomainSolution)ShowSelectBox(list, "Выберите рабочее место");
        }

        /// <summary>
        /// Returns the chosen class's id relative to p, or an empty string if nothing is chosen.
        /// </summary>
        public static string SelectType(Class p)
        {
            Class sel = SelectClass(new SelectMode(p, "Выберите тип"));
            return sel == null ? string.Empty : sel.GetRelativeId(p);
        }

        public static User SelectUser(QualenixItem item)
        {
            // Cancel, or a picked entry that is not a User, gives null.
            return ShowSelectBox(item.Users, "Выберите пользователя") as User;
        }

        /// <summary>
        /// Check-box variant of the class tree picker. Returns the checked items on OK and null
        /// otherwise.
        /// </summary>
        internal static ItemList SelectClasses(SelectMode mode)
        {
            mode = new SelectMode(mode, ItemType.ItClass);

            ClassTreeMode tree_mode = mode.InheritMode ? (ClassTreeMode.Inherit | ClassTreeMode.UseRoot) : ClassTreeMode.UseRoot;
            using (ClassTree tree = new ClassTree(mode.RootItem, tree_mode))
            {
                tree.UseCheckBox = true;
                tree.UseUp = mode.CanMoveUp;
                if (ShowDialog(tree, mode.Caption) == DialogResult.OK)
                {
                    return tree.CheckedItems;
                }
                return null;
            }
        }

        /// <summary>
        /// fd stays null and the result is false unless the field form ends with OK.
        /// </summary>
        public static bool CreateField(out FieldDescription fd)
        {
            fd = null;
            using (qualenix.Controls.CreateFieldControl f = new qualenix.Controls.CreateFieldControl())
            {
                if (f.ShowDialogForm() == DialogResult.OK)
                {
                    fd = f.FieldDescription;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Выбирает класс, у которого есть только данные(без вложенных классов)
        /// </summary>
        internal static bool selectDataClass(Class cls, out Class res)
        {
            // Reopens the class tree rooted at the last pick for as long as that class still has
            // child classes. It ends on a leaf class, returning true, or on cancel, returning
            // false with res null.
            res = SelectClass(new SelectMode(cls, true));
            while (res != null && res.Classes.Count > 0)
            {
                res = SelectClass(new SelectMode(res, true));
            }
            return res != null;
        }

        /// <summary>
        /// Выбирает несколько классов, у которого есть только данные(без вложенных классов)
        /// </summary>
        internal static bool selectDataClasses(Class cls, out ItemList res)
        {
            // Repeats the multi-class picker with a warning caption until none of the checked
            // classes has child classes, or until the user cancels.
            res = SelectClasses(new SelectMode(cls, "Выберите классы, у которых нет вложенных классов", true));
            while (res != null && !OnlyClassesWithoutChilds(res))
            {
                res = SelectClasses(new SelectMode(res, "Был выбран класс(ы) у которого(ых) есть вложенные классы. Измените выбор", true));
            }
            return res != null;
        }

        /// <summary>
        /// An empty list counts as valid and returns true.
        /// </summary>
        private static bool OnlyClassesWithoutChilds(ItemList classes)
        {
            foreach (Class cls in classes)
            {
                if (cls.HasChildClasses)
                {
                    return false;
                }
            }
            return true;
        }

        public static ItemList FindStorageItems(StructureItem Runable, ItemType itemType)
        {
            using (qualenix.controls.FindInBaseControl c = new qualenix.controls.FindInBaseControl(Runable, itemType))
            {
                // A non-OK close returns ItemList.Empty rather than null.
                return c.ShowDialogForm() == DialogResult.OK ? new ItemList(c.Result) : ItemList.Empty;
            }
        }

        /// <summary>
        /// Drop-down-only combo, so the user can choose only one of Items. The label is added after
        /// the combo so it docks above it. Returns the selected item on OK, otherwise null.
        /// </summary>
        public static object ShowComboboxDialog(string Hint, object[] Items, object selectedItem)
        {
            using (Label label = new Label()
            {
                Text = Hint,
                Margin = new Padding(8, 8, 8, 8),
                Dock = DockStyle.Top
            })
            using (ComboBox cb = new ComboBox()
            {
                DataSource = Items,
                SelectedItem = selectedItem,

                DropDownStyle = ComboBoxStyle.DropDownList,
                Margin = new Padding(8, 8, 8, 8),
                Dock = DockStyle.Top,
            })
            {
                using (Panel panel = new Panel()
                {
                    Padding = new Padding(8, 8, 8, 8),
                    Dock = DockStyle.Fill
                })
                {
                    panel.Controls.Add(cb);
                    panel.Controls.Add(label);

                    return ShowDialog(panel) == DialogResult.OK ? cb.SelectedItem : null;
                }
            }
        }

        /// <summary>
        /// Offers either creating a new base, with a name typed or picked in the combo, or adding
        /// content to the existing base. The second option is shown only when context is a
        /// configuration. Returns context for that option, the typed name as a string for a new
        /// base, and null on cancel or an empty name.
        /// </summary>
        public static object ShowConfigurationManagingDialog(Item context, ItemList variants)
        {
            bool onbase = context.ItemType == ItemType.TItConfiguration;
            using (RadioButton new_radiobtn = new RadioButton()
            {
                Text = "Создать новую базу на основе выбранных компонентов",
                Dock = DockStyle.Top,
                Checked = true
            })
            {
                List<string> names = new List<string>();
                if (variants != null)
                {
                    foreach (Item item in variants)
                    {
                        names.Add(string.IsNullOrEmpty(item.Label) ? item.Name : item.Label);
                    }
                }
                // The default name mentions the first variant. For example, variants labelled A
                // and B give the choices ["Новая база из A", "A", "B"].
                string new_config_name = "Новая база" + (names.Count > 0 ? " из " + names[0] : string.Empty);
                names.Insert(0, new_config_name);

                using (TableLayoutPanel panel = new TableLayoutPanel())
                using (ComboBox cb = new ComboBox()
                {
                    DropDownStyle = ComboBoxStyle.DropDown,
                    DataSource = names,
                    Text = onbase ? "Новая база" : new_config_name,
                    Dock = DockStyle.Top,
                    Enabled = new_radiobtn.Checked,
                    Margin = new Padding(20, 0, 0, 0)
                })
                {
                    // Keeps the name combo usable only while the new-base option is selected; both
                    // radio buttons share the panel, so checking one clears the other.
                    new_radiobtn.CheckedChanged += (sender, e) =>
                    {
                        cb.Enabled = (sender as RadioButton).Checked;
                    };
                    using (RadioButton onconfig_radiobtn = new RadioButton()
                    {
                        Text = "Добавить содержимое из выбранных баз",
                        Dock = DockStyle.Top,
                        Checked = false,
                        Enabled = onbase,
                        Visible = onbase,
                        Margin = new Padding(0, 20, 0, 0)
                    })
                    {

                        panel.Padding = new Padding(10, 10, 10, 10);
                        panel.Controls.Add(new_radiobtn);
                        panel.Controls.Add(cb);
                        panel.Controls.Add(onconfig_radiobtn);

                        if (ShowDialog(panel) != DialogResult.OK)
                        {
                            return null;
                        }
                        return onconfig_radiobtn.Checked ? context : (string.IsNullOrEmpty(cb.Text) ? null : (object)cb.Text);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers, for each flag set in found_types, the matching items under root, then lets the
        /// user check some of them. Returns null on cancel.
        /// </summary>
        public static ItemList SelectItems(StructureItem root, ItemType found_types, bool use_up)
        {
            using (ItemList items = new ItemList())
            {
                foreach (ItemType type in Types.getFields(found_types))
                {
                    items.AddRange(root.FindItems(type));
                }

                object[] res = ShowCheckBox(items, "Выберите элементы");
                return res != null ? new ItemList(res) : null;
            }
        }

        /// <summary>
        /// dlg_res selects the action: 1, or a null context, asks for a name, returned in res.text;
        /// 2 picks existing items into res.list; any other value does nothing. The result is true
        /// only when res was filled.
        /// </summary>
        public static bool CreateOrSelectItems(StructureItem context, ItemType type, out SelectItemsResult res, int dlg_res)
        {
            res = null;
            if (context == null || dlg_res == 1)
            {
                string name;
                if (InputString("Введите имя (" + Types.getLabel(type) + ")", "", out name))
                {
                    res = new SelectItemsResult();
                    res.text = name;
                }
            }
            else if (dlg_res == 2)
            {
                using (AssignItemsControl add_forms = new AssignItemsControl(context, type))
                {
                    if (ShowDialog(add_forms, "Выберите элементы") == DialogResult.OK)
                    {
                        res = new SelectItemsResult();
                        res.list = add_forms.AddItemsList;
                        res.text = null;
                    }
                }
            }

            return res != null;
        }

        /// <summary>
        /// True only when the returned text is non-empty. Since InputBox gives back def_value on
        /// cancel, a cancel with def_value "x" still returns true with res "x"; with "" as the
        /// default, a cancel returns false.
        /// </summary>
        public static bool InputString(string caption, string def_value, out string res)
        {
            res = InputBox(caption, def_value);
            return !string.IsNullOrEmpty(res);
        }

        /// <summary>
        /// Enter closes the containing form with OK and Escape with Cancel. Other keys, senders
        /// that are not TextEdit, and editors not yet on a form are ignored.
        /// </summary>
        private static void OnTextEditKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Escape)
            {
                return;
            }

            TextEdit te = sender as TextEdit;
            if (te == null)
            {
                return;
            }

            Form f = te.FindForm();
            if (f == null)
            {
                return;
            }

            // Изменяем (DialogResult) свойcтво формы
            f.DialogResult = e.KeyCode == Keys.Return ? DialogResult.OK : DialogResult.Cancel;
            f.Close();
        }

        /// <summary>
        /// Closes the sender's form as accepted; sender must be a Control already placed on a form.
        /// </summary>
        private static void OnControlDoubleClick(object sender, EventArgs e)
        {
            Control c = (Control)sender;
            c.FindForm().DialogResult = DialogResult.OK;
            c.FindForm().Close();
        }

        /// <summary>
        /// On success, shows successMessage unless it is null. On failure, shows an error built
        /// from disgraceMessage, a newline, and the log's message.
        /// </summary>
        public static void ShowThrowableLog(ThrowableLog throwable, string successMessage, string disgraceMessage)
        {
            if (throwable.isOk())
            {
                if (successMessage != null)
                {
                    Messages.showMessage(successMessage);
                }
            }
            else
            {
                string s = disgraceMessage + Environment.NewLine;
                s += throwable.getMessage(false);
                Messages.showMessage(MessageType.Error, new Exception(s));
            }
        }
    }
}
