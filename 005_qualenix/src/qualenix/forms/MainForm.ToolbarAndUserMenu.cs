/*
 * Implements the main window's toolbar, command-line row, open-forms bar, user menu and service
 * menu handlers: popup alerts and statistics shown through IconForm, server time-log capture,
 * cache clearing and kernel-version selection. UpdateForm and UpdateFormBar rebuild toolbar state
 * from messageControl counts, MdiChildren and FormTypeMap. They keep ToolStrip buttons cached in
 * btnFormMap or formBarMap and remove them when forms close or groups empty. The command row
 * (tsCmddRow) passes the text of ttbCmd and ttbContent to RunCommand, and restores a stored
 * context and content per command from MainIni. WndProc accepts WM_COPYDATA strings from other
 * processes and defers their handling to a timer, while the IMainForm members forward to the
 * form's own methods.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.Data;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views.WindowsUI;
using DevExpress.XtraNavBar;

using cyroVel.SystemForms;
using FastColoredTextBoxNS;

using telveTor.Branding;

namespace qualenix.forms
{
    public partial class MainForm : DevExpress.XtraBars.Ribbon.RibbonForm, IMainForm
    {
        /// <summary>
        /// Shows an alert for a message through IconForm.AlertControl. Outside console mode nothing
        /// is shown unless the "Сообщения/Отображать сообщения" setting is on, and any exception
        /// raised while building or showing the alert is discarded.
        /// </summary>
        internal void ShowPopupMessage(QualenixMessage msg)
        {
            if (Common.Mode != CoreMode.СONSOLE && !Common.CheckParam("Сообщения/Отображать сообщения")) return;
            try
            {
                String        text    = msg.Text;
                String        cmd     = msg.Command as String;
                Image         img     = Images.getImage(16, msg.ImageIndex);

                // Commands prefixed "ToolTip." get their text wrapped in alert markup with a
                // trailing underlined "Больше не выводить" (do not show again) line, and use the
                // info icon instead of the message's own image.
                if (!String.IsNullOrEmpty(cmd) && cmd.StartsWith("ToolTip."))
                {
                    text = "\n<size=9>" + text + "\n</size><color=blue><u><br>Больше не выводить\n";
                    img = Images.getImage(16, Icons.PictureInfo);
                }
                // Without an alert control there is nowhere to show the message, so it is dropped.
                AlertControl _control = IconForm.AlertControl;
                if (_control == null) return;
                // Locking the control keeps the duplicate check and the Show call together, so two
                // calls of this method cannot both pass the check with the same text.
                lock (_control)
                {
                    System.Collections.Generic.IList<AlertForm> lst = _control.AlertFormList;
                    // Consecutive duplicates are suppressed: the text, after any ToolTip wrapping,
                    // is compared with the newest listed alert, and an identical message shows
                    // nothing new.
                    if (lst != null && lst.Count > 0)
                    {
                        AlertInfo info = (lst[lst.Count - 1] as AlertFormCore).AlertInfo;
                        if (info != null && !string.IsNullOrEmpty(info.Text) && info.Text == text) return;
                    }
                    _control.Show(IconForm, msg.Category, text, string.Empty, img, msg.Command);
                }
            }
            catch
            {
            }
        }
        internal void ShowStatistics(StatMessage stat)
        {
            // Statistics are dropped while the main window has no handle or is disposed, or while
            // IconForm is missing, hidden or disposed.
            if (!IsHandleCreated || IsDisposed || IconForm == null || !IconForm.Visible || IconForm.IsDisposed ) return;
            // Post queues the update on the main synchronization context and returns at once, so
            // IconForm.ShowStatistics runs there even when this is called from another thread; the
            // message travels as the state argument.
            Utils.MainSynchronizationContext.Post((object sss) => { IconForm.ShowStatistics(sss as StatMessage); }, stat);
        }
        private void ShowTraffic()
        {
            OnTrafficClick(null, null);
        }
        /// <summary>
        /// Looks the file up in the support host's application directory and returns its Version,
        /// or an empty string for an empty name, no support host or an unlisted file.
        /// </summary>
        public static string SupportVersion(string file_name)
        {
            if (string.IsNullOrEmpty(file_name) || Connection.SupportHost == null || !Connection.SupportHost.AppDir.Files.ContainsKey(file_name)) return string.Empty;
            return (Connection.SupportHost.AppDir.Files[file_name] as File).Version;
        }
        /// <summary>
        /// Same lookup as SupportVersion, but it returns the numeric Ver64, with 0 for the same
        /// missing cases.
        /// </summary>
        private static Int64 SupportVersion64(string file_name)
        {
            if (string.IsNullOrEmpty(file_name) || Connection.SupportHost == null || !Connection.SupportHost.AppDir.Files.ContainsKey(file_name)) return 0;
            return (Connection.SupportHost.AppDir.Files[file_name] as File).Ver64;
        }
        /// <summary>
        /// The command row is resized through SetCmdSize when the context text or the row itself
        /// changes size.
        /// </summary>
        private void tbCmdContext_TextChanged(object sender, EventArgs e)
        {
            SetCmdSize();
        }

        private void tbCmdRun_Click(object sender, EventArgs e)
        {
            RunCommand(ttbCmd.Text, ttbContent.Text);
        }

        /// <summary>
        /// Makes the errors page visible, lets SetControls react, then selects tab index 1, the
        /// index this handler pairs with the errors page while tbMessages uses 0.
        /// </summary>
        private void tbErrors_ItemClick(object sender, ItemClickEventArgs e)
        {
            messageControl.PageErrors.PageVisible = true;
            SetControls();
            messageControl.PageMessages.TabControl.SelectedTabPageIndex = 1;
        }

        private void tbFormsClose_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing with fewer than two MDI children or when the user declines the
                // confirmation.
                if (MdiChildren.Length < 2 || !Dialog.Confirm("Закрыть все окна?")) return;
                System.Windows.Forms.Form[] children = MdiChildren;
                // Walks the snapshot backwards and stops before index 0, so the child at index 0
                // stays open; SetControls in finally runs on every path, the early return
                // included.
                for (int i = children.Length - 1; i > 0; i--) children[i].Close();
            }
            finally
            {
                SetControls();
            }
        }

        private void tbMessages_ItemClick(object sender, ItemClickEventArgs e)
        {
            messageControl.PageMessages.PageVisible = true;
            SetControls();
            messageControl.PageMessages.TabControl.SelectedTabPageIndex = 0;
        }

        /// <summary>
        /// Compiled on first access and reused. The query groups every R element by its o attribute
        /// and emits one O element per group carrying that o, the group's row count as c and the
        /// sum of its t values as t.
        /// </summary>
        private static XQueryCompiled log_xq
        {
            get
            {
                if (_log_xq == null) _log_xq = XQueryCompiled.CreateForSelect(@"element X { for $a in //R group by string($a/@o) return element O {$a[1]/@o, attribute c{count($a)}, attribute t{sum($a/@t)}}}");
                return _log_xq;
            }
        }

        private void OnServerLogCheckedChanged(object sender, EventArgs e)
        {
            // Turning the toggle on starts server time logging and records the start moment;
            // turning it off stops logging and reports what was collected.
            if (tbServerLog.Checked)
            {
                RunCommand("start_time_log", false);
                logStartDate = DateTime.Now;
            }
            else
            {
                // The raw log returned by stop_time_log stays in xmlData for the data view below,
                // while xmlRes holds the per-operation aggregation from log_xq.
                xmlDocument xmlData = new xmlDocument(CommandContext.Command("stop_time_log"));
                using (xmlDocument xmlRes = new xmlDocument(xmlData.XQuery(log_xq)))
                {
                    StringBuilder sb = new StringBuilder();
                    if (xmlRes.Root != null)
                    {
                        // Operations are listed by total time, largest first.
                        foreach (xmlElement el in xmlRes.Root.SelectNodes("for $a in * order by qualenix:num($a/@t) descending return $a"))
                        {
                            int tms;
                            // A missing or non-numeric t leaves tms at 0.
                            int.TryParse(el.GetAttribute("t"), out tms);
                            string s = Utils.TimeSpanToString(TimeSpan.FromMilliseconds(tms));
                            int c = el.GetInt("c");
                            // Average per call is the total divided by the count; every group
                            // holds at least one R, so c is at least 1. Example: t=1500 and c=3
                            // give 500 ms.
                            string s1 = Utils.TimeSpanToString(TimeSpan.FromMilliseconds((int)((float)tms / (float)c)));
                            // One line per operation as "name:|total| / |count| (average)"; the
                            // '|' characters are the separator passed to Utils.FormatText.
                            sb.Append(el.GetAttribute("o")).Append(":|").Append(s).Append("| / |").Append(c).Append("| (").Append(s1).Append(")\n");
                        }
                    }
                    Messages.OutingMessage(Utils.FormatText(sb.ToString(), '|'), "ЛОГИ СЕРВЕРА", true);
                }
                DataSet data = new DataSet(xmlData.Root) { Name = "ServerLogs" };
                new DataViewControl() { DataSet = data }.ShowForm("Логи сервера");
            }
            // Runs after either branch, so statistics and control state follow the new logging
            // state.
            CheckStatistics();
            SetControls();
        }

        private void tbStyles_ListItemClick(object sender, ListItemClickEventArgs e)
        {
            // Guards against a missing list and an out-of-range index before the skin is changed.
            if (tbStyles != null && tbStyles.Strings != null && e.Index > -1 && e.Index < tbStyles.Strings.Count)
            {
                SkinName = tbStyles.Strings[e.Index];
            }
        }
        private void tbWorkTable_ButtonClick(object sender, EventArgs e)
        {
            Home();
        }

        private void tsCmddRow_DragDrop(object sender, DragEventArgs e)
        {
            // Every data format of the drop is inspected, so when several hold an Item or
            // IconControl, the last one enumerated sets CommandContext.
            foreach (string format in e.Data.GetFormats())
            {
                object ff = e.Data.GetData(format);
                if (ff is Item) CommandContext = ff as Item;
                else if (ff is IconControl) CommandContext = (ff as IconControl).Item;
            }
        }

        private void tsCmddRow_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = System.Windows.Forms.DragDropEffects.Move;
        }

        private void tsCmddRow_SizeChanged(object sender, EventArgs e)
        {
            SetCmdSize();
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            // Edits the call content in an XmlControl dialog; the text box changes only when the
            // dialog returns OK.
            XmlControl fr = new XmlControl() { Text = "Контент серверного вызова", XML = ttbContent.Text };
            if (fr.ShowDialogForm() != DialogResult.OK) return;
            ttbContent.Text = fr.XML;
        }

        private void toolStripButton3_Click_1(object sender, EventArgs e)
        {
            tsCmddRow.Visible = false;
        }

        private void toolStripComboBox1_DropDown(object sender, EventArgs e)
        {
            // The recent-commands list is refilled each time the drop-down opens.
            FillCommandRecents();
        }


        private void ttbCmd_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter (character 13) runs the command through the run button; marking the key
            // handled keeps the character out of the text box.
            if (e.KeyChar == (char)13)
            {
                tbCmdRun.PerformClick();
                e.Handled = true;
            }
        }

        private void ttbCmd_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entries are keyed by a hash of the command text passed through
            // Utils.CorrectFieldName. Value 0 of the COMMAND_CONTEXT array holds the context item
            // name, and value 1 holds the content.
            string key = Utils.CorrectFieldName(Common.GetTextHash128(ttbCmd.Text));
            string command_context = MainIni.ReadArrayValue("COMMAND_CONTEXT", key, 0);
            // The context item is looked up with Connection.FindExtendedItem only when a name was
            // stored.
            if (!string.IsNullOrEmpty(command_context)) CommandContext = Connection.FindExtendedItem(command_context);

            string command_content = MainIni.ReadArrayValue("COMMAND_CONTEXT", key, 1);
            // The stored content is applied under the same test as the context, so it is written
            // back only when a context name was stored.
            if (!string.IsNullOrEmpty(command_context)) ttbContent.Text = command_content;
        }

        private void UpdateForm()
        {
            // Skipped while hidden or disposed; any exception during the refresh is discarded, and
            // controls updated before it keep their new state.
            if (!Visible || IsDisposed) return;
            try
            {
                UpdateFormBar();

                SetDockPanels();
                tsCmddRow.BackColor = Color.Transparent;

                // The message and error buttons show their counts as captions and are hidden when
                // the count is zero; the error count is drawn in red.
                if (messageControl.MsgCount > 0)
                {
                    tbMessages.Caption = messageControl.MsgCount.ToString();
                    tbMessages.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                }
                else tbMessages.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;

                if (messageControl.ErrCount > 0)
                {
                    tbErrors.Appearance.ForeColor = Color.Red;
                    tbErrors.Caption = messageControl.ErrCount.ToString();
                    tbErrors.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                }
                else
                {
                    tbErrors.Caption = String.Empty;
                    tbErrors.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }

                // The message panel is wanted when either the messages page or the errors page is
                // visible.
                bool is_show_messages = messageControl.PageMessages.PageVisible || messageControl.PageErrors.PageVisible;

                // Visibility and z-order change only when the state differs, so repeated refreshes
                // leave the panel and splitter order alone; the panel is raised first and the
                // splitter after it.
                if (MessagePanel.Visible != is_show_messages)
                {
                    MessagePanel.Visible = splitter2.Visible = is_show_messages;
                    MessagePanel.BringToFront();
                    splitter2.BringToFront();
                }

                // The local base path item is enabled only for an admin on the local host.
                miLocalBasePath.Enabled = Connection.LocalHost != null && Connection.LocalHost.AccessLevel == AccessLevel.Admin;
                SetNavControl(MainNavBar);
                SetNavControl(InfoNavBar);
                Common.SetStatusText();

                // The class tree keeps its navigation group in Tag, and that group is made visible
                // again on each refresh.
                if (classTree != null && classTree.Tag != null) (classTree.Tag as NavBarGroup).Visible = true;
                return;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the bar of open forms. With "Вид/Не группировать открытые формы" on (default
        /// from branding), each MDI child gets its own button; otherwise children are grouped by
        /// the keys of FormTypeMap into drop-down buttons.
        /// </summary>
        private void UpdateFormBar()
        {
            // Uses the QualenixForm image index when it is above 0, treating 0 as no image;
            // otherwise the form icon is converted to a bitmap and made transparent.
            void UpdateButtonImage(ToolStripItem item, System.Windows.Forms.Form form)
            {
                QualenixForm qualenixForm = form as QualenixForm;
                if (qualenixForm != null && qualenixForm.ImageIndex > 0)
                {
                    item.ImageIndex = qualenixForm.ImageIndex;
                    return;
                }
                Bitmap btn = form.Icon.ToBitmap();
                btn.MakeTransparent();
                item.Image = btn;
            }
            if (tsForms.IsDisposed || !Visible) return;
            // The bar and the close-all button show only with two or more MDI children.
            tsForms.Visible = tbFormsClose.Visible = MdiChildren.Length > 1;
            tsForms.BackColor = Color.Transparent;
            if (Common.CheckParam("Вид/Не группировать открытые формы", Branding.GlobalBranding.DontGroupForms))
            {
                foreach (System.Windows.Forms.Form form in MdiChildren)
                {
                    // IconForm never gets a button.
                    if (form == IconForm) continue;
                    // Buttons are created once per form and cached in btnFormMap; the form's
                    // Closed and Disposed events later remove and dispose the button.
                    if (!btnFormMap.TryGetValue(form, out ToolStripButton btn))
                    {
                        btn = new ToolStripButtonAutoSized()
                        {
                            DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                            TextImageRelation = TextImageRelation.ImageAboveText                            
                        };
                        btn.Tag = form;
                        btn.Click += new EventHandler(FormItem_Click);
                        tsForms.Items.Add(btn);
                        btnFormMap.Add(form, btn);
                        
                        form.Closed += OnButtonFormClosed;
                        form.Disposed += OnButtonFormClosed;
                    }

                    // Each pass resets every button to a regular font, so only the active child
                    // ends up bold below.
                    btn.Font = new Font(btn.Font, FontStyle.Regular);
                    btn.Text = form.Text;
                    btn.ToolTipText = form.Text;
                    btn.Size = new Size(35, 35);
                    UpdateButtonImage(btn, form);
                }

                if (ActiveMdiChild != null && btnFormMap.TryGetValue(ActiveMdiChild, out ToolStripButton selected_btn))
                {
                    selected_btn.Select();
                    selected_btn.BackColor = Color.LightCyan;
                    selected_btn.Font = new Font(selected_btn.Font, FontStyle.Bold);
                }
            }
            else
            {
                // FormTypeMap maps a group key to its open forms; a group with no forms gets no
                // button.
                foreach (string o in FormTypeMap.Keys)
                {
                    if (FormTypeMap[o].Count <= 0) continue;
                    // One drop-down per group, cached in formBarMap; its drop-down carries the
                    // group key in Tag and starts with a "Закрыть группу" (close group) item
                    // tagged with the same key and handled by CloseGroup_Click.
                    if (!formBarMap.TryGetValue(o, out ToolStripDropDownButton btn))
                    {
                        btn = new ToolStripDropDownButton()
                        {
                            DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                            TextImageRelation = TextImageRelation.ImageAboveText,
                            ShowDropDownArrow = false
                        };
                        btn.DropDown.Tag = o;
                        btn.DropDown.ImageList = ImageList;
                        btn.DropDown.Opening += DropDown_Opening;
                        tsForms.Items.Add(btn);
                        formBarMap.Add(o, btn);

                        ToolStripItem item = btn.DropDown.Items.Add("Закрыть группу");
                        item.ImageIndex = Images.GetImageIndex(Icons.CloseWindow);
                        item.Tag = o;
                        item.Click += CloseGroup_Click;
                    }

                    btn.Font = new Font(btn.Font, FontStyle.Regular);
                    // The group's first form supplies the image and, for a single form, the
                    // caption.
                    System.Windows.Forms.Form form = FormTypeMap[o][0];
                    // Several forms show the key with a count, such as "Orders [3]", and a
                    // 16-pixel image from the form's image index or its scaled icon.
                    if (FormTypeMap[o].Count > 1)
                    {
                        btn.Text = o + " [" + FormTypeMap[o].Count.ToString() + "]";
                        QualenixForm qualenixForm = form as QualenixForm;
                        if (qualenixForm != null)
                        {
                            Bitmap btn_image = Images.GetImage16(qualenixForm.ImageIndex);
                            btn_image.MakeTransparent();
                            btn.Image = btn_image;
                        }
                        else
                        {
                            btn.Image = new Bitmap(form.Icon.ToBitmap(), new Size(16, 16));
                        }
                    }
                    else
                    {
                        // A single form's title is cut at its first '[' and trimmed, so "Invoice
                        // [12]" becomes "Invoice"; titles without '[' go through Utils.TextCut
                        // with 6.
                        int idx = form.Text.IndexOf('[');
                        btn.Text = (idx >= 0) ? form.Text.Substring(0, idx).Trim() : Utils.TextCut(form.Text, 6);
                        UpdateButtonImage(btn, form);
                    }
                    bool is_selected = false;
                    // The group is highlighted when any of its forms is the active MDI child.
                    foreach (System.Windows.Forms.Form form1 in FormTypeMap[o])
                    {
                        if (form1 == ActiveMdiChild)
                        {
                            is_selected = true;
                            break;
                        }
                    }
                    if (is_selected)
                    {
                        btn.Select();
                        btn.BackColor = Color.LightCyan;
                        btn.Font = new Font(btn.Font, FontStyle.Bold);
                    }
                }

                // Removes buttons whose group is gone or empty. Each removal breaks out of the
                // foreach and restarts it, because removing from formBarMap during enumeration
                // would invalidate the enumerator; the loop ends after a pass removes nothing.
                bool bad_forms = true;
                while (bad_forms) // Нужно для случаев закрытия не через дропдауны
                {
                    bad_forms = false;
                    foreach (string o in formBarMap.Keys)
                    {
                        if (!FormTypeMap.ContainsKey(o) || FormTypeMap[o].Count <= 0)
                        {
                            ToolStripDropDownButton btn = formBarMap[o];
                            if (btn != null)
                            {
                                ToolStripDropDown dd = btn.DropDown;
                                btn.Dispose();
                                // When the disposed button's drop-down has no items left, its
                                // image list reference is cleared.
                                if (dd != null && dd.Items.Count == 0) dd.ImageList = null;
                            }
                            formBarMap.Remove(o);
                            bad_forms = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed to both Closed and Disposed; the first to fire unsubscribes both, and
        /// TryGetValue makes a repeat call for the same form a no-op.
        /// </summary>
        private void OnButtonFormClosed(object sender, EventArgs e)
        {
            System.Windows.Forms.Form form = sender as System.Windows.Forms.Form;

            form.Closed -= OnButtonFormClosed;
            form.Disposed -= OnButtonFormClosed;

            if (btnFormMap.TryGetValue(form, out ToolStripButton btn))
            {
                btn.Dispose();
                btnFormMap.Remove(form);
            }
        }

        private void UserMenu_Popup(object sender, EventArgs e)
        {
            // Without a user object the whole menu is disabled.
            if (Connection.UserObject == null)
            {
                UserMenu.Enabled = false;
                return;
            }
            // When the user's name equals its oid, the autologin, passport-confirmation and
            // change-user items are hidden, and the other items keep their current state.
            if (Connection.UserObject.Name == Connection.UserObject.oid)
            {
                miAutologin.Visibility = miConfirmPassport.Visibility = miChangeUser.Visibility = BarItemVisibility.Never;
                return;
            }
            // Otherwise these items are shown, and the autologin caption switches between
            // "Выключить автологин" (turn off) and "Включить автологин" (turn on) to match
            // Connection.AutoLogin.
            miSertMenu.Visibility = miAutologin.Visibility = miConfirmPassport.Visibility = miEditPassport.Visibility = BarItemVisibility.Always;
            miAutologin.Checked = Connection.AutoLogin;
            miAutologin.Caption = miAutologin.Checked ? "Выключить автологин" : "Включить автологин";
            miChangeUser.Visibility = BarItemVisibility.Always;
        }

        protected override void WndProc(ref Message msg)
        {
            // Only a WM_COPYDATA that carries data and has dwData equal to 65432 is handled here;
            // every other message goes to the base handler.
            if (msg.Msg == WM_COPYDATA)
            {
                COPYDATASTRUCT cps = (COPYDATASTRUCT)Marshal.PtrToStructure(msg.LParam, typeof(COPYDATASTRUCT));
                if (cps.cbData > 0 && cps.dwData == (IntPtr)65432)
                {
                    try
                    {
                        // The ANSI string is copied out of lpData now, since that buffer belongs
                        // to the sender for the duration of this message. It reaches run_tm_Tick
                        // through the timer's Tag after 10 ms, so the work runs after this handler
                        // returns.
                        var tm = new System.Windows.Forms.Timer() { Interval = 10, Tag = Marshal.PtrToStringAnsi(cps.lpData) };
                        tm.Tick += new EventHandler(run_tm_Tick);
                        tm.Start();
                        // A result of 1 tells the sender the message was handled.
                        msg.Result = (IntPtr)1;

                        // Setting TopMost around RestoreForm brings the window to the front
                        // without leaving it always on top.
                        this.TopMost = true;
                        RestoreForm();
                        this.TopMost = false;
                    }
                    catch { }
                    // Handled messages return without base.WndProc, including when an exception
                    // was swallowed.
                    return;
                }
            }
            base.WndProc(ref msg);
        }

        private void OnAutoStartClick(object sender, EventArgs e)
        {
            AutoSrartManager();
        }

        /// <summary>
        /// Deletes every subdirectory recursively and every file in path but keeps the directory
        /// itself; a missing directory is a no-op.
        /// </summary>
        private void ClearDirectory(string path)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            if (!d.Exists) return;
            foreach (DirectoryInfo di in d.GetDirectories()) di.Delete(true);
            foreach (FileInfo fi in d.GetFiles()) fi.Delete();
        }

        /// <summary>
        /// Each cache-clearing handler empties its directories and then calls Common.Restart.
        /// </summary>
        private void OnClearUserCacheClick(object sender, EventArgs e)
        {
            ClearDirectory(INI.UserSettingsPath);
            Common.Restart();
        }

        /// <summary>
        /// System caches are cleared in two places: the application's caches folder and the caches
        /// folder under INI.AllSettingsPath.
        /// </summary>
        private void OnClearSystemCacheClick(object sender, EventArgs e)
        {
            ClearDirectory(Utils.GetAppPath("caches"));
            ClearDirectory(Path.Combine(INI.AllSettingsPath, "caches"));
            Common.Restart();
        }

        private void OnClearBinCacheClick(object sender, EventArgs e)
        {
            string path = Utils.GetAppPath("bin");
            ClearDirectory(path);
            Common.Restart();
        }

        private void OnLocalBasePathClick(object sender, EventArgs e)
        {
            // The folder comes from the path attribute on the root of the ROOT object in the class
            // found at CLASS_CONNECTIONS_PATH.
            string wc_path = ((Class)Connection.FindItem(CLASS_CONNECTIONS_PATH)).FindObjectByName("ROOT").Root.GetAttribute("path");
            Process.Start("explorer", wc_path);
        }

        /// <summary>
        /// Lets the user pick a kernel version and writes the chosen Val to versionFileSettings.
        /// Candidates are version folders under bin, the latest version and, when a support host
        /// exists, the support server.
        /// </summary>
        private void OnShowVersionClick(object sender, EventArgs e)
        {
            DirectoryInfo dir = new DirectoryInfo(PathExtension.PathCombine(Utils.AppPath, "bin"));
            // Creates bin when missing so that GetDirectories has a directory to read.
            dir.Create();

            using (xmlDocument doc = new xmlDocument())
            {
                doc.LoadXML("<X" + "/>");
                if (doc.Root == null) return;
                xmlElement cmd = null;
                // A version directory counts only if it contains qualenixLib.dll. Names that do not
                // parse count as version 0.
                string last_version = VersionFromSettings;
                int last_version_int = 0;
                xmlElement current = null;
                foreach (DirectoryInfo d in dir.GetDirectories())
                {
                    FileInfo[] fi = d.GetFiles("qualenixLib.dll");
                    if (fi.Length <= 0) continue;
                    int v;
                    int.TryParse(d.Name, out v);
                    if (last_version_int < v) last_version_int = v;
                    // Folders numbered below 4702 are left out of the list.
                    if (v < 4702) continue;
                    cmd = doc.Root.CreateChildElement("R");
                    DateTime date = fi[0].LastWriteTime;
                    // The caption joins the year and month of qualenixLib.dll's last write time
                    // with backslashes, followed by the folder name.
                    string cmd_n = date.Year.ToString() + " г.\\" + date.ToString("MMMM") + "\\ {v." + d.Name + "}";
                    // The entry matching VersionFromSettings is marked current and later focused
                    // in the dialog.
                    if (last_version == v.ToString())
                    {
                        current = cmd;
                        cmd_n += " [текущая]";
                    }
                    if (cmd == null) continue;
                    cmd.SetAttribute("Name", cmd_n);
                    cmd.SetAttribute("Val", d.Name);
                }

                // The "last" entry shows Utils.ShortVersion and is current when the stored setting
                // is "last".
                cmd = doc.Root.CreateChildElement("R");
                if (cmd == null) return;
                string cmd_name = " Последняя версия {v." + Utils.ShortVersion.ToString() + "}";
                if (last_version == "last")
                {
                    cmd_name += " [текущая]";
                    current = cmd;
                }
                cmd.SetAttribute("Name", cmd_name);
                cmd.SetAttribute("Val", "last");

                if (Common.Connection.SupportHost != null)
                {
                cmd = doc.Root.CreateChildElement("R");
                if (cmd == null) return;
                cmd_name = " Сервер поддержки '" + Common.Connection.SupportHost.Label + "' {v." + Utils.GetShortVersion(Common.Connection.SupportHost.Version).ToString() + "}";
                // The support-server entry, with value "suport", is marked current only when no
                // earlier entry was.
                if (current == null)
                {
                    cmd_name += " [текущая]";
                    current = cmd;
                }
                cmd.SetAttribute("Name", cmd_name);
                cmd.SetAttribute("Val", "suport");
                }

                using (CheckBoxControl chb = new CheckBoxControl())
                {
                    chb.UseSort = false;
                    chb.UseSearch = false;
                    chb.CheckMode = false;
                    // Rows are ordered by Val, descending, with sorting and search in the control
                    // turned off; the focused row is read back as the choice.
                    chb.Init(doc.Root.SelectNodes("for $a in * order by $a/@Val  descending return $a"));
                    chb.SetFocusItem(current);
                    chb.Text = "Выберите версию ядра";
                    if (chb.ShowDialogForm() != DialogResult.OK) return;
                    cmd = chb.FocusedValue as xmlElement;
                }
                if (cmd == null) return;
                // The settings file is overwritten with only the chosen Val, such as "last".
                if (versionFileSettings != null)
                {
                    using (StreamWriter writer = System.IO.File.CreateText(versionFileSettings))
                    {
                        writer.Write(cmd.GetAttribute("Val"));
                        writer.Close();
                    }
                }                
            }
        }
        private void выйтиToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void OnQuitClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnTempFolderClick(object sender, EventArgs e)
        {
            Process.Start("explorer", TempFiles.TempPath);
        }

        /// <summary>
        /// Shows the command row, sizes it and moves focus to the command box.
        /// </summary>
        private void OnCommandLineClick(object sender, EventArgs e)
        {
            tsCmddRow.Visible = true;
            SetCmdSize();
            ttbCmd.Focus();
            tsCmddRow.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Shows every key of the PARAMS section as a checkbox, prechecked when its stored value is
        /// true, plus a reset-all entry.
        /// </summary>
        private void OnPreferencesClick(object sender, EventArgs e)
        {
            List<String> param_names = new List<String>();
            List<String> checked_params = new List<String>();
            foreach (string key in Common.SettingsINI.ReadSection("PARAMS"))
            {
                param_names.Add(key);
                if (Common.SettingsINI.ReadBool("PARAMS", key)) checked_params.Add(key);
            }
            if (!param_names.Contains("System/Сброс всех настроек (по умолчанию)")) param_names.Add("System/Сброс всех настроек (по умолчанию)");
            object[] result = Dialog.ShowCheckBox(param_names.ToArray(), "Настройки", checked_params.ToArray());
            if (result == null) return;
            Dictionary<String, bool> result_params = new Dictionary<String, bool>();
            // The dialog returns the checked names, which become dictionary keys.
            foreach (string key in result) result_params.Add(key, false);
            // Choosing reset requires a confirmation, and declining it leaves all settings
            // untouched.
            if (result_params.ContainsKey("System/Сброс всех настроек (по умолчанию)") && !Dialog.Confirm("Сбросить все настройки\nв значения по умолчанию?")) return;

            // Settings are reset on both paths; without reset chosen, each listed parameter is
            // then saved as true when checked and false otherwise, so unchecking a parameter
            // stores false.
            Common.ResetSettings();

            if (!result_params.ContainsKey("System/Сброс всех настроек (по умолчанию)"))
            {
                foreach (string key in param_names)
                {
                    bool val = result_params.ContainsKey(key);
                    result_params[key] = val;
                    Common.SaveSetting(key, val);
                }
            }
            else Messages.ShowPopupMessage("После перезапуска программы все настройки будут установлены в значения по умолчанию", "ПРЕДУПРЕЖДЕНИЕ!");

            // RestorePanels runs on both paths.
            RestorePanels();
        }

        /// <summary>
        /// Toggles the window: a minimized window is shown in the taskbar, activated and maximized,
        /// and any other state hides it from the taskbar and minimizes it.
        /// </summary>
        private void открытьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                ShowInTaskbar = true;
                Activate();
                WindowState = FormWindowState.Maximized;
                return;
            }
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
        }

        private void OnOpenApplicationFolderClick(object sender, EventArgs e)
        {
            Process.Start("explorer", Utils.GetAppPath(""));
        }

        private void OnOpenPersonalFolderClick(object sender, EventArgs e)
        {
            Process.Start("explorer", INI.UserSettingsPath);
        }

        private void OnFolderWithModulesClick(object sender, EventArgs e)
        {
            // Opens the module folder of the running version, bin\<ShortVersion> under the
            // application path.
            Process.Start("explorer", Utils.GetAppPath(@"bin\") + Utils.ShortVersion.ToString());
        }
        private void OnOpenSystemFolderClick(object sender, EventArgs e)
        {
            Process.Start("explorer", INI.AllSettingsPath);
        }

        /// <summary>
        /// Lists hosts whose Traffic is at least 100 with their in and out counts, and shows
        /// nothing when no host qualifies; the builder reserves about 1000 characters per host.
        /// </summary>
        private void OnTrafficClick(object sender, EventArgs e)
        {
            ItemList hh = Connection.Hosts;
            StringBuilder sb = new StringBuilder(hh.Count * 1000);
            foreach (Host h in hh)
            {
                if (h.Traffic < 100) continue;
                sb.Append(h.Label).Append(" - in: ").Append(h.TrafficIn).Append(" | out: ").Append(h.TrafficOut).Append('\n');
            }
            if (sb.Length <= 0) return;
            Messages.OutingMessage(sb.ToString(), "Трафик", true);
            messageControl.PageMessages.PageVisible = true;
            SetControls();
        }

        public DevExpress.XtraBars.BarAndDockingController getBarAndDockingController()
        {
            return barAndDockingController;
        }

        void IMainForm.AddControlPanel(Class cls, Control panel, Control ctrl)
        {
            AddControlPanel(cls, panel, ctrl);
        }

        object IMainForm.AddRibbonButton(Item item, SimpleEvent func, ButtonPlace buttonPlace)
        {
            return AddRibbonButton(item, func, buttonPlace);
        }

        void IMainForm.AddInfoControl(Class cls, Control ctrl)
        {
            AddInfoControl(cls, ctrl);
        }

        bool IMainForm.CreateLocalHost(string file_name, string label)
        {
            return CreateLocalHost(file_name, label);
        }

        /// <summary>
        /// Activates the given form and always reports true.
        /// </summary>
        bool IMainForm.setActiveQualenixForm(Form qualenixForm)
        {
            qualenixForm.Activate();
            return true;
        }

        public Form getActiveQualenixForm()
        {
            return ActiveQualenixForm;
        }

        public Form getIconForm()
        {
            return IconForm;
        }

        public string getSkinName()
        {
            return SkinName;
        }
        void IMainForm.SetStatusText(string p)
        {
            SetStatusText(p);
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // The context menu opens only while IconForm is the active control.
            if (ActiveControl != IconForm) e.Cancel = true;
        }

        private void OnStopItemClick(object sender, ItemClickEventArgs e)
        {
            ProgressMonitorControl.Stop();
        }

        private void OnTasksItemPress(object sender, ItemClickEventArgs e)
        {
            ProgressMonitorControl.ShowTopMostForm();
        }

        private void MainDockPanel_CustomButtonClick(object sender, DevExpress.XtraBars.Docking2010.ButtonEventArgs e)
        {
            CustomHeaderButton btn = e.Button as CustomHeaderButton;
            // A missing button or the button at visible index 0 expands the tree node of the root
            // host's Work domain, and any other button collapses the whole tree; nothing happens
            // when the root item is not a Host.
            if (btn == null || btn.VisibleIndex == 0) // expand
            {
                Host host = classTree.RootItem as Host;
                if (host == null) return;
                Domain d = host.Work;

                DevExpress.XtraTreeList.Nodes.TreeListNode n = classTree.FindNode(d);
                classTree.ExpandNode(n);
            }
            else // collapse
            {
                classTree.treeList1.CollapseAll();
            }
        }
    }

}
