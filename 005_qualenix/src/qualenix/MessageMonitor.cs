/*
 * A message and error panel: it receives items raised through Messages.OnMessage and shows them.
 * Text messages go to the inner tab control, with one page and one text editor per category.
 * Errors go as nodes to a tree list. AddMessage and AddError can be called from any thread; they
 * hand the work to the UI thread through BeginInvoke or the main synchronization context, which
 * then runs CallAddMessage or CallAddError. Each category page keeps its own message counter in
 * Tag, and MsgCount is the sum of those counters. After every change SetControls updates page
 * visibility and captions, and OnChangeState lets listeners refresh.
 */
namespace qualenix {
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTab;
using DevExpress.XtraTab.ViewInfo;
using DevExpress.XtraTreeList.Nodes;
using QWhale.Editor;

/// <summary>
/// Элемент управления для отображения сообщений и ошибок
/// </summary>
public class MessageMonitor : QualenixControl {
  /// <summary>Num of Errors</summary>
  internal int ErrCount => treeListError.Nodes.Count;

  /// <summary>
  /// Backing store for MsgCount; every assignment through the property raises OnChangeState, even
  /// when the value does not change.
  /// </summary>
  private int _msg_count;
  /// <summary>Num of Messages</summary>
  internal int MsgCount {
    set {
      _msg_count = value;
      OnChangeState?.Invoke();
    }
    get => _msg_count;
  }

  /// <summary>
  /// form for cal StatusBar
  /// </summary>
  private forms.MainForm MainForm => FindForm() as forms.MainForm;

  /// <summary>
  /// соответствующая страница на панели инструментов автоматизированного рабочего места
  /// </summary>
  internal XtraTabPage PageErrors => pageErrors;

  /// <summary>
  /// соответствующая страница на панели инструментов автоматизированного рабочего места
  /// </summary>
  internal XtraTabPage PageMessages => pageMessages;

  internal event SimpleEvent OnChangeState;

  /// <summary>
  /// Disposed together with the control in Dispose.
  /// </summary>
  readonly INI ini = new INI("MESSAGES");

  public MessageMonitor() {
    this.InitializeComponent();
    // Every message raised through Messages.OnMessage is routed by type in
    // MessageProvider_OnMessage.
    Messages.OnMessage += MessageProvider_OnMessage;
    Dock = DockStyle.Fill;
    // One image list is shared by both tab controls and the error tree; the 32-pixel set is used
    // when the large-icon setting is on.
    xtraTabControl.Images = tcMessages.Images = treeListError.SelectImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
    PageMessages.ImageIndex = Images.GetImageIndex(Icons.ToDocument);
    PageErrors.ImageIndex = Images.GetImageIndex(Icons.Error);
  }

  /// <summary>
  /// Messages without an explicit category are grouped on the "Все" page.
  /// </summary>
  internal void AddMessage(string Text) => AddMessage(Text, "Все");

  internal void AddMessage(string Text, string category) => AddMessage(Text, category, false);

  /// <summary>
  /// запись сообщений на вкладку сообщений
  /// </summary>
  /// <param name="text">текст</param>
  /// <param name="replace">Очистить перед выводом</param>
  /// <param name="category">категория</param>
  internal void AddMessage(string text, string category, bool replace) {
    // Empty text is dropped before queuing; BeginInvoke needs the control's window handle to
    // exist.
    if (IsDisposed || string.IsNullOrEmpty(text)) {
      return;
    }
    this.BeginInvoke(new Action(() => CallAddMessage(text, category, replace)));
  }

  private void CallAddMessage(string text, string category, bool replace) {
    // Checked again because the queued call can run after the control was disposed.
    if (IsDisposed) {
      return;
    }
    // In Log mode messages are always shown; otherwise the display setting decides.
    if (Common.Mode != CoreMode.Log && !Common.CheckParam("Сообщения/Отображать сообщения")) {
      return;
    }

    // The debug file is written before any display check on the page, and a failure here does not
    // stop the display.
    try {
      // DebugFile
      Utils.WriteToDebugFile(string.IsNullOrEmpty(category) ? "Все" : category, text);
    }
    catch {
    }
    try {
      // если не указана категория сообщения, тогда записываем все сообщения на страницу категории "Все"
      if (string.IsNullOrEmpty(category)) {
        // Re-queues through AddMessage with the default category, so the message shows on a later
        // pass of the UI loop.
        AddMessage(text, "Все", replace);
        return;
      }

      XtraTabPage tabPage = null;
      // перебираем имеющиеся вкладки
      foreach (XtraTabPage page in tcMessages.TabPages) {
        // вкладка с именем категории (со счетчиком вида " [N]" или без него) и есть искомая
        if (page.Text.StartsWith(category + " [") || page.Text == category) {
          tabPage = page;
        }
      }
      SyntaxEdit c = null;
      System.Text.StringBuilder stringBuilder = null;
      // если вкладка не найдена, то нужно добавить вновь созданную страницу
      if (tabPage == null) {
        // создаем новую страницу с редактором текста
        tabPage = tcMessages.TabPages.Add(category);
        // The per-page message counter starts at 0 and is incremented below for this first
        // message.
        tabPage.Tag = 0;
        stringBuilder = new System.Text.StringBuilder();
        // The editor type is fixed by the page's first message: an XML first message gets an
        // XMLEdit.
        if (text.StartsWith("<?xml")) {
          c = new XMLEdit();
        }
        else {
          c = new SyntaxEdit();
        }
        c.AcceptReturns = true;
        c.BorderStyle = QWhale.Common.EditBorderStyle.None;
        c.Dock = DockStyle.Fill;
        var size = 8f;
        if (Common.CheckParam("Рабочий стол/Крупный шрифт", false)) {
          size *= 1.5f;
        }
        c.Font = new Font("Courier", size, FontStyle.Regular);
        c.Parent = tabPage;
        c.Tag = stringBuilder;
        // Stays hidden until text has been added below.
        c.Visible = false;
        c.Gutter.Visible = false;

        // проверяем, существует ли иконка для категории сообщения
        Icons icon = (Icons)Utils.GetEnumValue(category, typeof(Icons));
        if (icon > Icons.None) {
          tabPage.ImageIndex = Images.GetImageIndex(icon);
        }
      }

      // изменяем текст запрошенной записи
      if (tabPage.Controls.Count == 0) {
        return;
      }
      c = (SyntaxEdit)tabPage.Controls[0];

      // если текст - XML, то форматируем его
      if (text.StartsWith("<?xml")) {
        // If loading fails or there is no root, the raw XML text is shown as it is.
        using (xmlDocument doc = new xmlDocument()) {
          if (doc.LoadXML(text) && doc.Root != null) {
            text = doc.Root.GetXML(0);
          }
        }
      }
      // The split is on '\n' only, so a trailing '\r' stays on each line.
      string[] lines = text.Split(new char[] { '\n' });
      try {
        // Keeps the editor near 1000 lines. More than 1000 incoming lines clears the editor, and
        // all incoming lines are still added. Otherwise the oldest lines are dropped from the top:
        // 950 existing plus 80 new removes 30 lines. The separator and time lines added below are
        // not counted.
        if (lines.Length > 1000) {
          c.Lines.Clear();
        }
        else {
          for (; lines.Length < 1000 && c.Lines.Count + lines.Length > 1000; c.Lines.RemoveAt(0)) { }
        }
      }
      catch {
      }
      // A separator is drawn only between existing text and a multi-line message.
      if (c.Lines.Count > 0 && lines.Length > 1) {
        c.Lines.Add("--------------------------------------------------------");
      }
      // записываем в строку замену текст и присваиваем ячейке значение
      var num = replace ? 0 : (int)tabPage.Tag;
      tabPage.Tag = ++num;
      try {
        tabPage.Text = category + " [" + num + "]"; // обновляем счетчик для страницы
      }
      catch {
      }

      // помещаем текст в линию
      c.Lines.BeginUpdate();
      // очищаем поле сообшения, если нужно заменить сообщение
      if (replace) {
        c.Lines.Clear();
      }
      // вставляем сообщение
      if (Common.CheckParam("Сообщения/Выводить время", false)) {
        DateTime now = DateTime.Now;
        // The milliseconds are not padded, so 7 ms prints as ".7".
        c.Lines.Add(now.ToLongTimeString() + "." + now.Millisecond);
      }
      foreach (var line in lines) {
        c.Lines.Add(line);
      }
      c.Lines.EndUpdate();
      c.Visible = true;
      // если сообщение одно, то сразу показываем сообщения
      if (tcMessages.TabPages.Count == 1) {
        tcMessages.SelectedTabPage = tabPage;
      }

      // выводим счетчик сообщений
      num = 0;
      foreach (XtraTabPage p in tcMessages.TabPages) {
        num += (int)p.Tag;
      }
      MsgCount = num;

      // Relies on Parent being set; any exception is swallowed by the surrounding catch.
      if (Common.CheckParam("Сообщения/Отображать сразу", false)) {
        // делаем видимой панель с сообщениями
        Parent.Visible = true;
        Parent.BringToFront();
        // и закладку с сообщениями
        PageMessages.PageVisible = true;
        SetControls();
      }
    }
    catch {
    }
    // Reached when the try block finishes or throws; the early returns above skip it.
    OnChangeState?.Invoke();
    SetControls();
  }

  /// <summary>
  /// запись ошибки
  /// </summary>
  /// <param name="args">[0]-исходная ошибка
  /// [1]-уточнение причины
  /// [2]-объект для которого написана ошибка</param>
  internal void CallAddError(params object[] args) {
    if (!Common.CheckParam("Ошибки/Отображать ошибки")) {
      return;
    }
    if (args == null || args.Length == 0 || IsDisposed) {
      return;
    }

    Exception ex = (Exception)args[0];
    string more = args.Length > 1 ? args[1] as string : string.Empty;
    Item item = args.Length > 2 ? args[2] as Item : null;
    bool alert = args.Length > 3 && (bool)args[3];
    try {
      string line2 = string.Empty;
      string more2 = string.Empty;
      if (item != null) {
        // Describes the item by type and display label, plus the class id and, when known, the
        // responsible author.
        more2 = " " + item.TypeLabel + ": " + item.DisplayLabel;
        Class c = item as Class ?? item.Class;
        if (c != null) {
          more2 = more2 + "\nid=" + c.FullId + "\n";
          if (c.Author != null) {
            line2 = " Ответственный: " + c.Author.Label;
          }
        }
      }

      string more3;
      // Extra text is attached only when it is shorter than 100 characters.
      if (!string.IsNullOrEmpty(more) && more.Length < 100) {
        more3 = "\n" + more;
      }
      else {
        more3 = string.Empty;
      }

      string text = Utils.RestoreException(ex) + more3 + "\n" + more2 + line2;
      // The tree node receives plain text. The same parts are then rebuilt with colour and bold
      // tags for the alert window.
      TreeListNode node = treeListError.AppendNode(new object[] { text }, -1);
      line2 = "</color>\n<b>" + line2;
      more2 = "\n<color=blue>" + more2;
      text = Utils.RestoreException(ex) + more3 + more2 + line2;

      int imageIndex;
      // A QualenixException tied to an item shows that item's icon; other errors show the generic
      // error icon.
      if (ex is QualenixException exception && exception.Item != null) {
        imageIndex = exception.Item.ImageIndex;
      }
      else {
        imageIndex = Images.GetImageIndex(Icons.Error);
      }

      node.ImageIndex = imageIndex;
      node.SelectImageIndex = imageIndex;
      // The exception is kept on the node so a double-click can show its stack trace.
      node.Tag = ex;

      // выводим заголовок вкладки со счетчиком ошибок
      PageErrors.Text = "Ошибки [" + treeListError.Nodes.Count + "]";
      treeListError.FocusedNode = node;
      // Alerts are shown through the main form's icon form, so no alert appears when the control
      // is not hosted in MainForm.
      if (MainForm != null) {
        // Walks the whole inner-exception chain, so one error can raise several alerts: one per
        // QualenixException of type Error, and one per other exception when alert is set.
        for (; ex != null; ex = ex.InnerException) {
          if (ex is QualenixException exception1) {
            if (exception1.MessageType == MessageType.Error) {
              Bitmap image = Images.GetImage(exception1.ImageIndex);
              DevExpress.XtraBars.Alerter.AlertInfo info = new DevExpress.XtraBars.Alerter.AlertInfo(exception1.Caption, exception1.Message, exception1.Message, image, exception1.Item);
              MainForm.IconForm.AlertControl.Show(MainForm.IconForm, info);
            }
          }
          else if (alert) {
            Bitmap image = Images.getImage(item);
            DevExpress.XtraBars.Alerter.AlertInfo info = new DevExpress.XtraBars.Alerter.AlertInfo("ОШИБКА!", text, text, image, item);
            MainForm.IconForm.AlertControl.Show(MainForm.IconForm, info);
          }
        }
      }
      OnChangeState?.Invoke();
    }
    catch {
    }
    // Runs even when building the node failed, so captions and visibility reflect the current node
    // count.
    SetControls();
    // Opening the panel on each error is optional and off by default.
    if (!Common.CheckParam("Ошибки/Открывать список ошибок", false)) {
      return;
    }
    {
      Parent.Visible = true;
      Parent.BringToFront();
      // и закладку с ошибками
      PageErrors.PageVisible = true;
      SetControls();
    }
  }

  /// <summary>
  /// запись ошибки
  /// </summary>
  /// <param name="ex"  >
  /// исходная ошибка
  /// </param>
  /// <param name="more"  >
  /// уточнение причины
  /// </param>
  /// <param name="item"  >
  /// объект для которого написана ошибка
  /// </param>
  /// <param name="alert"  >
  /// <c>true</c> if alert needed, otherwise <c>false</c>
  /// </param>
  internal void AddError(Exception ex, string more, Item item, bool alert) {
    if (IsDisposed) {
      return;
    }
    // Packs the arguments in the order CallAddError expects; the bool is boxed at index 3.
    Utils.MainSynchronizationContext.Post(param => CallAddError(param as object[]), new object[] { ex, more, item, alert });
  }

  /// <summary>
  /// Messages page is visible only with MsgCount above 0, errors page only with ErrCount above 0,
  /// and both require the monitor visible or Log mode. Example: 3 messages, no errors, visible: the
  /// outer tabs show, "Сообщения [3]" is visible and "Ошибки [0]" is hidden. Log mode also forces
  /// the control visible.
  /// </summary>
  protected override void SetControls() {
    base.SetControls();
    try {
      var hasErrors = ErrCount > 0;
      var hasMsg = MsgCount > 0;
      var logMode = Common.Mode == CoreMode.Log;
      var monitorVisible = Visible || logMode;
      if (logMode) {
        Visible = true;
      }

      xtraTabControl.Visible = hasErrors || hasMsg || logMode;
      PageMessages.PageVisible = hasMsg && monitorVisible;
      PageMessages.Text = "Сообщения [" + MsgCount + "]";
      PageErrors.PageVisible = hasErrors && monitorVisible;
      PageErrors.Text = "Ошибки [" + ErrCount + "]";
    }
    catch {
    }
  }


  /// <summary>
  /// the  Delegate for MessageForm
  /// </summary>
  /// <param name="text"></param>
  /// <param name="caption"></param>
  /// <param name="p_3"></param>
  void ShowPopupMessage(string text, string caption, string p_3) => Messages.ShowPopupMessage(text, caption, p_3);

  /// <summary>
  /// отображение сообщений обозревателя при работе на автоматизированном рабочем месте
  /// </summary>
  /// <param name="msg">
  /// сообщение
  /// </param>
  private void MessageProvider_OnMessage(QualenixMessage msg) {
    // Error and Msglog both add to the error list and differ only in whether non-Qualenix
    // exceptions raise an alert.
    switch (msg.Type) {
      case MessageType.Popup:
        MessageBox.Show(msg.ToString(), msg.Category, MessageBoxButtons.OK, MessageBoxIcon.Error);
        break;
      case MessageType.Error:
        AddError(msg.Exception, msg.Category, msg.Item, true);
        break;
      case MessageType.Msglog:
        AddError(msg.Exception, msg.Category, msg.Item, false);
        break;
      case MessageType.ShowInAlerter: {
          AddMessage(msg.Text, msg.Category);
          if (MainForm == null) {
            break;
          }
          // MainForm is read again when the queued call runs.
          this.BeginInvoke(new Action(() => MainForm.ShowPopupMessage(msg)));
          break;
        }
      case MessageType.ToProtocol:
        AddMessage(msg.Text, msg.Category);
        break;
      case MessageType.ToProtocolClear:
        AddMessage(msg.Text, msg.Category, true);
        break;
      case MessageType.MessageBox:
        MessageBox.Show(msg.Text, msg.Category, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        break;
      case MessageType.StatusBar:
        if (MainForm == null) {
          break;
        }
        MainForm.SetStatusText(msg.Text);
        break;
      case MessageType.Time:
        if (MainForm == null) {
          break;
        }
        // A message that is not a StatMessage reaches ShowStatistics as null.
        MainForm.ShowStatistics(msg as StatMessage);
        break;
    }
  }

  /// <summary>
  /// Удаление всех страниц и сообщений
  /// </summary>
  private void tbClearMessages_Click(object sender, EventArgs e) {
    // The outer errors page is at index 1; from any other page, all category pages are removed and
    // the counter reset.
    if (xtraTabControl.SelectedTabPageIndex == 1) // ошибки
      treeListError.Nodes.Clear();
    else {
      tcMessages.TabPages.Clear();
      MsgCount = 0;
    }
    // The page that was selected is hidden after clearing.
    if (xtraTabControl.SelectedTabPage != null) {
      xtraTabControl.SelectedTabPage.PageVisible = false;
    }
    OnChangeState?.Invoke();
  }

  /// <summary>
  /// Joins the two parts with a blank line between them.
  /// </summary>
  static string GetMessage(string str1, string str2) => str1 + Environment.NewLine + Environment.NewLine + str2;

  /// <summary>
  /// отображение записи протокола ошибок
  /// </summary>
  private void treeListError_DoubleClick(object sender, EventArgs e) {
    if (treeListError.FocusedNode == null || treeListError.FocusedNode.Tag == null) {
      return;
    }

    string text;
    if (treeListError.FocusedNode.Tag is Exception ex) {
      // Shows the stack trace, then a blank line, then the text stored in the node's first column.
      text = GetMessage(ex.StackTrace, (string)treeListError.FocusedNode.GetValue(0));
    }
    else if (treeListError.FocusedNode.Tag is string) {
      text = GetMessage((string)treeListError.FocusedNode.Tag, (string)treeListError.FocusedNode.GetValue(0));
    }
    else {
      return;
    }

    QualenixControl qualenixControl;
    // Text after the 12-character "(: XQuery :)" marker opens in the XQuery explorer; any other
    // text opens in the XML viewer.
    var index = text.IndexOf("(: XQuery :)");
    if (index >= 0) {
      qualenixControl = new XQExplorer() {
        XQText = text.Substring(index + 12).Trim()
      };
    }
    else {
      qualenixControl = new XmlControl() {
        XML = text
      };
    }
    qualenixControl.ShowForm("Ошибка");
  }

  private void toolStripButton3_Click(object sender, EventArgs e) {
    PageMessages.PageVisible = false;
    PageErrors.PageVisible = false;
    OnChangeState?.Invoke();
  }

  /// <summary>
  /// A null Page comes from the header button and clears both lists. The outer pages carry the
  /// string Tags "0" and "1", so "1" selects the error list.
  /// </summary>
  private void xtraTabControl1_CloseButtonClick_1(object sender, EventArgs e) {
    var args = (ClosePageButtonEventArgs)e;
    if (args.Page == null) {
      treeListError.Nodes.Clear();
      tcMessages.TabPages.Clear();
      MsgCount = 0;
    }
    else if ((string)(((XtraTabPage)args.Page).Tag) == "1") {
      treeListError.Nodes.Clear();
    }
    else {
      tcMessages.TabPages.Clear();
      MsgCount = 0;
    }
    if (args.Page != null) {
      ((XtraTabPage)args.Page).PageVisible = false;
    }
    SetControls();
    OnChangeState?.Invoke();
  }

  private void tcMessages_CloseButtonClick(object sender, EventArgs e) {
    var args = (ClosePageButtonEventArgs)e;
    // A null Page is taken as the header close button, which clears every category.
    if (args.Page == null) {
      tcMessages.TabPages.Clear();
      MsgCount = 0;
    }
    else {
      if (args.Page is XtraTabPage tabPage) {
        // Subtracting the page's counter keeps MsgCount equal to the sum over the remaining pages.
        MsgCount -= (int)tabPage.Tag;
        tcMessages.TabPages.Remove(tabPage);
      }
    }
    SetControls();
    OnChangeState?.Invoke();
  }

  private void MessageControl_ParentChanged(object sender, EventArgs e) => SetControls();

  private void MessageMonitor_VisibleChanged(object sender, EventArgs e) {
    if (!DesignMode && Visible) {
      // Re-reads the icon-size setting each time the control becomes visible, so a change applies
      // on the next show.
      xtraTabControl.Images = tcMessages.Images = treeListError.SelectImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
    }
  }

  protected override void Dispose(bool disposing) {
    // Repeated Dispose calls return here without clearing again.
    if (IsDisposed) {
      return;
    }
    if (disposing) {
      try {
        // Visual cleanup runs before and after base disposal; failures in the first part are
        // swallowed so base disposal still runs.
        qualenix.Services.Visual.ClearBeforeBase(this);
        ini?.Dispose();
      }
      catch {
      }
    }
    base.Dispose(disposing);
    if (disposing) {
      qualenix.Services.Visual.ClearAfterBase(this);
      components?.Dispose();
    }
  }

  /// <summary>
  /// Builds the layout. The outer pages get the string Tags "0" and "1", which the outer close
  /// handler compares against.
  /// </summary>
  private void InitializeComponent() {
    this.xtraTabControl = new XtraTabControl();
    this.pageMessages = new XtraTabPage();
    this.tcMessages = new XtraTabControl();
    this.pageErrors = new XtraTabPage();
    this.treeListError = new DevExpress.XtraTreeList.TreeList();
    this.description = new DevExpress.XtraTreeList.Columns.TreeListColumn();
    this.repositoryItemDescriptionMemo = new RepositoryItemMemoEdit();
    ((ISupportInitialize)this.xtraTabControl).BeginInit();
    this.xtraTabControl.SuspendLayout();
    this.pageMessages.SuspendLayout();
    ((ISupportInitialize)this.tcMessages).BeginInit();
    this.pageErrors.SuspendLayout();
    ((ISupportInitialize)this.treeListError).BeginInit();
    ((ISupportInitialize)this.repositoryItemDescriptionMemo).BeginInit();
    this.SuspendLayout();
    // 
    // xtraTabControl
    // 
    this.xtraTabControl.Appearance.BackColor = Color.Transparent;
    this.xtraTabControl.Appearance.Options.UseBackColor = true;
    this.xtraTabControl.ClosePageButtonShowMode = ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader;
    this.xtraTabControl.Dock = DockStyle.Fill;
    this.xtraTabControl.Location = new Point(0, 0);
    this.xtraTabControl.Name = "xtraTabControl1";
    this.xtraTabControl.SelectedTabPage = this.pageMessages;
    this.xtraTabControl.Size = new Size(814, 265);
    this.xtraTabControl.TabIndex = 1;
    this.xtraTabControl.TabPages.AddRange(new XtraTabPage[] { this.pageMessages, this.pageErrors });
    this.xtraTabControl.CloseButtonClick += new EventHandler(this.xtraTabControl1_CloseButtonClick_1);
    // 
    // pageMessages
    // 
    this.pageMessages.Appearance.Header.Options.UseTextOptions = true;
    this.pageMessages.Appearance.Header.TextOptions.HAlignment = HorzAlignment.Center;
    this.pageMessages.Controls.Add(this.tcMessages);
    this.pageMessages.Name = "pageMessages";
    this.pageMessages.Size = new Size(808, 237);
    this.pageMessages.Tag = "0";
    this.pageMessages.Text = "Сообщения";
    // 
    // tcMessages
    // 
    this.tcMessages.Appearance.BackColor = Color.Transparent;
    this.tcMessages.Appearance.Options.UseBackColor = true;
    this.tcMessages.Appearance.Options.UseTextOptions = true;
    this.tcMessages.Appearance.TextOptions.Trimming = Trimming.EllipsisCharacter;
    this.tcMessages.AppearancePage.Header.Options.UseTextOptions = true;
    this.tcMessages.AppearancePage.Header.TextOptions.Trimming = Trimming.EllipsisCharacter;
    this.tcMessages.ClosePageButtonShowMode = ClosePageButtonShowMode.InAllTabPagesAndTabControlHeader;
    this.tcMessages.Dock = DockStyle.Fill;
    this.tcMessages.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
    this.tcMessages.HeaderAutoFill = DefaultBoolean.False;
    this.tcMessages.HeaderButtonsShowMode = TabButtonShowMode.WhenNeeded;
    this.tcMessages.Location = new Point(0, 0);
    this.tcMessages.MultiLine = DefaultBoolean.True;
    this.tcMessages.Name = "tcMessages";
    this.tcMessages.PaintStyleName = "PropertyView";
    this.tcMessages.Size = new Size(808, 237);
    this.tcMessages.TabIndex = 2;
    this.tcMessages.CloseButtonClick += new EventHandler(this.tcMessages_CloseButtonClick);
    // 
    // pageErrors
    // 
    this.pageErrors.Appearance.Header.Options.UseTextOptions = true;
    this.pageErrors.Appearance.Header.TextOptions.HAlignment = HorzAlignment.Center;
    this.pageErrors.Appearance.PageClient.BackColor = Color.Silver;
    this.pageErrors.Appearance.PageClient.Options.UseBackColor = true;
    this.pageErrors.Controls.Add(this.treeListError);
    this.pageErrors.Name = "pageErrors";
    this.pageErrors.ShowCloseButton = DefaultBoolean.True;
    this.pageErrors.Size = new Size(808, 237);
    this.pageErrors.Tag = "1";
    this.pageErrors.Text = "Ошибки";
    // 
    // treeListError
    // 
    this.treeListError.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
    this.treeListError.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] { this.description });
    this.treeListError.Dock = DockStyle.Fill;
    this.treeListError.Font = new Font("Courier New", 8.25F);
    this.treeListError.Location = new Point(0, 0);
    this.treeListError.Name = "treeListError";
    this.treeListError.OptionsBehavior.Editable = false;
    this.treeListError.OptionsBehavior.ShowEditorOnMouseUp = true;
    this.treeListError.OptionsSelection.EnableAppearanceFocusedCell = false;
    this.treeListError.OptionsView.ShowColumns = false;
    this.treeListError.OptionsView.ShowIndicator = false;
    this.treeListError.OptionsView.ShowRoot = false;
    this.treeListError.RepositoryItems.AddRange(new RepositoryItem[] { this.repositoryItemDescriptionMemo });
    this.treeListError.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowAlways;
    this.treeListError.Size = new Size(808, 237);
    this.treeListError.TabIndex = 0;
    this.treeListError.DoubleClick += new EventHandler(this.treeListError_DoubleClick);
    // 
    // description
    // 
    this.description.AppearanceCell.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
    this.description.AppearanceCell.Options.UseFont = true;
    this.description.AppearanceHeader.Options.UseTextOptions = true;
    this.description.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
    this.description.Caption = "Ошибка";
    this.description.ColumnEdit = this.repositoryItemDescriptionMemo;
    this.description.FieldName = "Описание";
    this.description.Name = "description";
    this.description.OptionsColumn.AllowMove = false;
    this.description.OptionsColumn.AllowSort = false;
    this.description.OptionsColumn.ReadOnly = true;
    this.description.Visible = true;
    this.description.VisibleIndex = 0;
    this.description.Width = 226;
    // 
    // repositoryItemDescriptionMemo
    // 
    this.repositoryItemDescriptionMemo.Appearance.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
    this.repositoryItemDescriptionMemo.Appearance.Options.UseFont = true;
    this.repositoryItemDescriptionMemo.Name = "repositoryItemMemoEdit1";
    // 
    // MessageMonitor
    // 
    this.AutoScaleDimensions = new SizeF(6F, 13F);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.Controls.Add(this.xtraTabControl);
    this.Name = "MessageMonitor";
    this.Size = new Size(814, 265);
    this.ParentChanged += new EventHandler(this.MessageControl_ParentChanged);
    this.VisibleChanged += new EventHandler(this.MessageMonitor_VisibleChanged);
    ((ISupportInitialize)this.xtraTabControl).EndInit();
    this.xtraTabControl.ResumeLayout(false);
    this.pageMessages.ResumeLayout(false);
    ((ISupportInitialize)this.tcMessages).EndInit();
    this.pageErrors.ResumeLayout(false);
    ((ISupportInitialize)this.treeListError).EndInit();
    ((ISupportInitialize)this.repositoryItemDescriptionMemo).EndInit();
    this.ResumeLayout(false);
  }

  private IContainer components;
  private XtraTabControl xtraTabControl;
  private XtraTabPage pageMessages;
  /// <summary>
  /// Holds one page per category; each page's Tag is an int message counter and its first control
  /// is the text editor.
  /// </summary>
  private XtraTabControl tcMessages;
  private XtraTabPage pageErrors;
  /// <summary>
  /// One node per error; the node's Tag holds the exception.
  /// </summary>
  private DevExpress.XtraTreeList.TreeList treeListError;
  private DevExpress.XtraTreeList.Columns.TreeListColumn description;
  private RepositoryItemMemoEdit repositoryItemDescriptionMemo;
}
}
