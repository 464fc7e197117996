/*
 * Shows a change history for an item's class in a grid and lets the user open, compare or restore
 * individual backup entries. On load the control builds a toolbar holding a date period picker,
 * asks the server for backup rows matching the current `_date` filter, and wraps the XML reply in
 * a HistoryDataSet that becomes the DataSource. Picking another period replaces `_date` and
 * reloads the rows. The grid's context menu is rebuilt each time it opens, based on how many rows
 * are selected and their "k" kind. Each menu handler fetches backup XML through
 * RemoteClass.GetBackupItemXML and then shows it, compares it in a CompareView, runs a file, or
 * saves it back into the class or object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace qualenix {
  public class BackupControl : DataSetViewControl
  {

    /// <summary>
    /// Created only by the two-argument constructor, so a control built with the parameterless
    /// constructor has no placeholder. GetBackupInfo adds this label when the server returns no
    /// rows and removes it once rows arrive.
    /// </summary>
    System.Windows.Forms.Label          EmptyString = null;
    /// <summary>
    /// Toolbar that hosts the date period picker. It is handed to the host on load and again on
    /// every activation.
    /// </summary>
    System.Windows.Forms.ToolStrip      _tsFilterDate = null;
    System.Windows.Forms.ToolStripControlHost
                                        _tschFilterDateHost = null;
    public override int                 ImageIndex => Images.GetImageIndex(Icons.history);
    Item                                _item;
    public override string ControlType
    {
      get
      {
        return "История класса";
      }
    }
    /// <summary>
    /// Period filter passed to GetBackupInfo. "*" is not a .NET format specifier, so it is copied
    /// literally after the year and month. The filter starts as the current month and is later
    /// replaced by whatever DatePeriodControl reports.
    /// </summary>
    string _date = System.DateTime.Now.ToString("yyyy-MM*");

    /// <summary>
    /// Menu items are recreated on every menu opening. These fields keep the latest instances so
    /// RemoveListeners can detach their Click handlers and remove them from the menu.
    /// </summary>
    ToolStripItem tsiCompare = null;
    ToolStripItem tsiCompareBackup = null;
    ToolStripItem tsiOpenBackup = null;
    ToolStripItem tsiCompareWithCurrent = null;
    ToolStripItem tsiRestoreFromHistory = null;

    public BackupControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Only stores `_item` and the parent. The real setup waits for BackupControl_Load, which
    /// passes both to Init.
    /// </summary>
    public BackupControl(Control parent, Item item)
      : this()
    {
      EmptyString = new Label(){Text = "Изменений не найдено", Dock = DockStyle.Fill};
      _item = item;
      Parent = parent;
    }

    /// <summary>
    /// Requests Class and File backup rows together (the two flags are combined with bitwise OR)
    /// for the `_date` period. When the reply is non-empty it is parsed into a HistoryDataSet
    /// tagged with the item's domain and class. Otherwise the grid is hidden and the empty-state
    /// label is shown.
    /// </summary>
    void GetBackupInfo(){
      using (ShowWait())
      {
        string s = Class.RemoteClass.GetBackupInfo(_date, talriZa.QUALENIXClass.BackupItems.Class | talriZa.QUALENIXClass.BackupItems.File);
        if (s.Length > 0)
        {
          xmlDocument xml = new xmlDocument();
          xml.LoadXML(s);
          HistoryDataSet hds = new HistoryDataSet(xml.Root);
          AccessibleName = "History";
          hds.Domain = _item.Domain;
          // The dataset's class is the item itself when the item is a class, and the item's owning
          // class otherwise.
          if (_item.ItemType == ItemType.Class)
          {
            hds.Class = _item as Class;
          }
          else
          {
            hds.Class = _item.Class;
          }
          DataSource = hds;
          if (!dataViewControl1.Visible)
          {
            dataViewControl1.Visible = true;
          }
          // ControlCollection.Remove does nothing when the label is not currently a child, so this
          // is harmless on the first successful load.
          Controls.Remove(EmptyString);
        }
        else
        {
          dataViewControl1.Visible = false;
          Controls.Add(EmptyString);
        }
      }
    }

    /// <summary>
    /// Detaches and removes each menu item only if it is still in the menu. This keeps repeated
    /// openings from stacking duplicate items or duplicate Click handlers. The fields keep pointing
    /// at the removed items.
    /// </summary>
    void RemoveListeners(){
      if (dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Contains(tsiCompare))
      {
        tsiCompare.Click -= tsiCompare_Click;
        dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Remove(tsiCompare);
      }

      if (dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Contains(tsiCompareBackup))
     {
       tsiCompareBackup.Click -= tsiCompareBackup_Click;
       dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Remove(tsiCompareBackup);
     }

      if (dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Contains(tsiCompareWithCurrent))
      {
        tsiCompareWithCurrent.Click -= tsiCompareWithCurrent_Click;
        dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Remove(tsiCompareWithCurrent);
      }

      if (dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Contains(tsiRestoreFromHistory))
      {
        tsiRestoreFromHistory.Click -= tsiRestoreFromHistory_Click;
        dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Remove(tsiRestoreFromHistory);
      }

      if (dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Contains(tsiOpenBackup))
      {
        tsiOpenBackup.Click -= tsiOpenBackup_Click;
        dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Remove(tsiOpenBackup);
      }
    }

    /// <summary>
    /// Grid layout settings are saved before the base class closes the control.
    /// </summary>
    public override void Close()
    {
      dataViewControl1.gridToolBar1.SaveSettings();
      base.Close();
    }

    /// <summary>
    /// Restores the focused backup row. The row's "d", "k" and "i" attributes select the backup
    /// XML, and the user must confirm with a kind-specific prompt. For Document the XML is saved
    /// into a newly created object, for Class it is saved as the class structure, and for Object it
    /// is saved into the existing object found by "o" (silently skipped if that object is not
    /// found).
    /// </summary>
    void tsiRestoreFromHistory_Click(object sender, EventArgs e){
      if (dataViewControl1 == null)
        return;

      xmlElement el = dataViewControl1.FocusedElement;
      if (el == null)
        return;

      Class cl = Class;
      if (cl == null)
        return;

      string dateString = el.GetAttribute("d");
      string itemId = el.GetAttribute("i");
      // "k" holds the numeric backup kind; int.Parse throws if the attribute is missing or not an
      // integer.
      talriZa.QUALENIXClass.BackupItems backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(el.GetAttribute("k"));
      using (xmlDocument doc = new xmlDocument(cl.RemoteClass.GetBackupItemXML(dateString, backupType, itemId)))
      {
        // A null root means the server returned nothing usable for that row, so the user gets an
        // error and nothing is restored.
        if (doc.Root == null){
          Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
          return;
        }

        string reason;
        switch (backupType)
        {
          case talriZa.QUALENIXClass.BackupItems.Document:
            reason = "Восстановить объект?";
            break;
          case talriZa.QUALENIXClass.BackupItems.Class:
            reason = "Восстановить структуру класса до выделенной?";
            break;
          case talriZa.QUALENIXClass.BackupItems.Object:
            reason = "Восстановить структуру объекта до выделенной?";
            break;
          // Kinds other than the three restorable ones get an empty prompt, and after confirmation
          // no branch below saves anything for them.
          default:
            reason = string.Empty;
            break;
        }

        if (!Dialog.Confirm(reason))
          return;

        Object obj;
        switch (backupType)
        {
          case talriZa.QUALENIXClass.BackupItems.Document:
            obj = cl.CreateObject();
            obj.Save(doc.XML);
            break;
          case talriZa.QUALENIXClass.BackupItems.Class:
            cl.Save(doc.XML);
            break;
          case talriZa.QUALENIXClass.BackupItems.Object:
            obj = ((Item)cl).FindObject(el.GetAttribute("o"));
            if (obj != null)
            {
              obj.Save(doc.XML);
            }
            break;
        }
      }

      RemoveListeners();
    }

    /// <summary>
    /// Compares the two selected rows. The context menu only offers this for two rows of the same
    /// kind, and for Object rows only when both share the same "o". Both backups are fetched, and
    /// the first row's kind decides the comparison mode: Object maps to Entity, Class to Class. The
    /// rows are passed to CompareView in the order GetSelectedRows returns them.
    /// </summary>
    void tsiCompare_Click(object sender, EventArgs e){
      if (dataViewControl1 == null)
        return;

      Class cl = Class;
      if (cl == null)
        return;

      int[] rows = (dataViewControl1.gridToolBar1.GridControl.FocusedView as DevExpress.XtraGrid.Views.BandedGrid.BandedGridView).GetSelectedRows();

      xmlElement el1 = dataViewControl1.DataSet[rows[0]];
      if (el1 == null)
        return;
      xmlElement el2 = dataViewControl1.DataSet[rows[1]];
      if (el2 == null)
        return;

      string itemDateString = el1.GetAttribute("d");
      // Display label is the "d" and "t" values joined by one space, for example "D" and "T" give
      // "D T".
      string itemDateStringFull = itemDateString + " " + el1.GetAttribute("t");
      talriZa.QUALENIXClass.BackupItems backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(el1.GetAttribute("k"));
      ItemType compareType = default(ItemType);
      switch (backupType)
      {
        case talriZa.QUALENIXClass.BackupItems.Object:
          compareType = ItemType.Entity;
          break;
        case talriZa.QUALENIXClass.BackupItems.Class:
          compareType = ItemType.Class;
          break;
      }

      string itemId = el1.GetAttribute("i");
      xmlDocument doc1 = new xmlDocument(cl.RemoteClass.GetBackupItemXML(itemDateString, backupType, itemId));
      if (doc1.Root == null)
      {
        Messages.showException(new Exception("Изменение \"" + itemDateStringFull + "\" не найдено. Возможно, оно было удалено"));
        return;
      }

      itemDateString = el2.GetAttribute("d");
      string itemDateStringFull2 = itemDateString + " " + el2.GetAttribute("t");
      backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(el2.GetAttribute("k"));
      itemId = el2.GetAttribute("i");
      xmlDocument doc2 = new xmlDocument(cl.RemoteClass.GetBackupItemXML(itemDateString, backupType, itemId));
      if (doc2.Root == null)
      {
        Messages.showException(new Exception("Изменение \"" + itemDateStringFull2 + "\" не найдено. Возможно, оно было удалено"));
        return;
      }

      CompareView cv = new CompareView(doc1, doc2, compareType, itemDateStringFull, itemDateStringFull2);
      cv.Text = "Сравнение изменений в классе " + cl.DisplayLabel;
      cv.ShowForm();

      RemoveListeners();
    }

    /// <summary>
    /// Compares the focused backup with the nearest earlier backup of the same kind and the same
    /// "o" value. The selected XML is fetched first. Then the rows for `_date` and this kind are
    /// searched backward through the dates to find the predecessor, which is fetched and shown on
    /// the left of the CompareView.
    /// </summary>
    void tsiCompareBackup_Click(object sender, EventArgs e)
    {
      if (dataViewControl1 == null)
        return;

      xmlElement el = dataViewControl1.FocusedElement;
      if (el == null)
        return;

      Class cl = Class;
      if (cl == null)
        return;

      string docDateString = el.GetAttribute("d");
      // Here "o" is used as the identity to match across rows, while "i" (read below) is what
      // GetBackupItemXML needs.
      string itemId = el.GetAttribute("o");
      string itemTime = el.GetAttribute("t");
      string docDateStringFull = docDateString + " " + itemTime;
      talriZa.QUALENIXClass.BackupItems backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(el.GetAttribute("k"));
      ItemType itemType = default(ItemType);

      switch (backupType)
      {
        case talriZa.QUALENIXClass.BackupItems.Document:
        case talriZa.QUALENIXClass.BackupItems.Object:
          itemType = ItemType.Entity;
          break;
        case talriZa.QUALENIXClass.BackupItems.Class:
          itemType = ItemType.Class;
          break;
      }

      string elementId = el.GetAttribute("i");
      xmlDocument doc1 = new xmlDocument(cl.RemoteClass.GetBackupItemXML(docDateString, backupType, elementId));
      if (doc1.Root == null)
      {
        Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
        return;
      }

      using (xmlDocument doc = new xmlDocument(cl.RemoteClass.GetBackupInfo(_date, backupType)))
      {
        // Collects the "d" value of every row dated at or before the selected one as a single
        // space-separated string, then splits it. Because of the split, dates cannot contain
        // spaces.
        string[] dates = doc.XQuery("DATASET/DATA/R[@d <= '" + docDateString + "']/string(@d)").Split(' ');

        string resultDate = "";
        string prevDateString = "";
        string prevItems = "";
        xmlDocument doc2;
        // Walks the date list from its end toward its start and stops at the first date with a
        // matching row. For example, with dates "A B C" where C is the selected date, it checks C
        // first (only times earlier than the selected one), then B, then A.
        for (int i = dates.Length - 1; i > -1; i--)
        {
          prevDateString = dates[i];
          if (docDateString == prevDateString)
          {
            // On the selected date itself only rows with an earlier "t" qualify; times are
            // compared as strings, so they must sort lexically. The query returns the single
            // match, or when several match, only those with the greatest "t". For example, times
            // 10:00 and 11:00 before a selected 12:00 yield the 11:00 row.
            prevItems = doc.XQuery("let $d := DATASET/DATA/R[@k='" + (int)backupType + "' and @d='" + prevDateString + "' and @t < '" + itemTime + "' and @o='" + itemId + "']\r\n    return\r\n\t    if (count($d) <= 1)\r\n\t    then $d\r\n\t    else (\r\n\t\t    let $max := max($d/string(@t))\r\n\t\t    return $d[@t = $max]\r\n\t    )");
          }
          else
          {
            prevItems = doc.XQuery("let $d := DATASET/DATA/R[@k='" + (int)backupType + "' and @d='" + prevDateString + "' and @o='" + itemId + "']\r\n    return\r\n\t    if (count($d) <= 1)\r\n\t    then $d\r\n\t    else (\r\n\t\t    let $max := max($d/string(@t))\r\n\t\t    return $d[@t = $max]\r\n\t    )");
          }

          if (!String.IsNullOrEmpty(prevItems))
          {
            break;
          }
        }

        xmlDocument xmlDoc = new xmlDocument(prevItems);
        // Maps each candidate's "i" to its "t". Dictionary.Add throws if two candidates share the
        // same "i".
        Dictionary<string, string> docsTime = new Dictionary<string, string>();
        for (int i = 0; i < xmlDoc.ChildNodes.Count; i++)
        {
          xmlElement child = xmlDoc.ChildNodes[i] as xmlElement;
          if (child != null)
            docsTime.Add(child.GetAttribute("i"), child.GetAttribute("t"));
        }
        // When several rows tie on the latest time, the greatest "i" string is chosen as the
        // backup to fetch.
        string key = docsTime.Max(x => x.Key);
        doc2 = new xmlDocument(cl.RemoteClass.GetBackupItemXML(prevDateString, backupType, key));
        // Builds the predecessor's "d t" label. An empty result is treated below as having no
        // previous version.
        resultDate = doc.XQuery("string-join(DATASET/DATA/R[@k='" + ((int)backupType) + "' and @d='" + prevDateString + "'and @i='" + key + "']/concat(@d,' ',@t))");

        if (String.IsNullOrEmpty(resultDate) || doc2.Root == null || doc2 == doc1)
        {
          Messages.ShowPopupMessage("Предыдущих изменений за указанный период не найдено.");
          return;
        }

        // The older version goes on the left and the selected one on the right, with its label
        // marked as the selected element.
        var cv = new CompareView(doc2, doc1, itemType, resultDate, docDateStringFull+" - выбранный элемент");
        cv.Text = "Сравнение изменений от " + docDateString + " " + el.GetAttribute("t") + " " + cl.DisplayLabel;
        cv.ShowForm();
      }

      RemoveListeners();
    }

    /// <summary>
    /// Opening from the menu behaves exactly like double-clicking the focused row.
    /// </summary>
    void tsiOpenBackup_Click(object sender, EventArgs e){
      BackupControl_DoubleClick(dataViewControl1, EventArgs.Empty);
    }

    /// <summary>
    /// Compares the focused backup with the live version. For entities, the current XML comes from
    /// the object whose id is the backup root's "oid" attribute. For classes, it comes from
    /// Class.XmlDoc. The backup is shown on the left and the current version on the right.
    /// </summary>
    void tsiCompareWithCurrent_Click(object sender, EventArgs e)
    {
      if (dataViewControl1 == null)
        return;

      xmlElement el = dataViewControl1.FocusedElement;
      if (el == null)
        return;

      Class cl = Class;
      if (cl == null)
        return;

      string itemDateString = el.GetAttribute("d");
      string itemDateStringFull = itemDateString + " " + el.GetAttribute("t");
      talriZa.QUALENIXClass.BackupItems backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(el.GetAttribute("k"));
      ItemType itemType = default(ItemType);

      switch (backupType)
      {
        case talriZa.QUALENIXClass.BackupItems.Document:
        case talriZa.QUALENIXClass.BackupItems.Object:
          itemType = ItemType.Entity;
          break;
        case talriZa.QUALENIXClass.BackupItems.Class:
          itemType = ItemType.Class;
          break;
      }

      string itemId = el.GetAttribute("i");
      xmlDocument doc = new xmlDocument(cl.RemoteClass.GetBackupItemXML(itemDateString, backupType, itemId));
      if (doc.Root == null)
      {
        Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
        return;
      }


      xmlDocument docCurrent;
      string currentUpdated = "";

      if (itemType == ItemType.Entity) {        
        // The local named Object holds the live object looked up in the class. A null result means
        // it no longer exists, so an error is shown.
        var Object = Class.GetObject(doc.Root.GetAttribute("oid"));
        if (Object != null)
        {
          docCurrent = new xmlDocument((Object.RemoteItem as talriZa.QUALENIXObject).xml);
          if (docCurrent.Root != null)
            currentUpdated = docCurrent.Root.GetAttribute("update");
        }
        else
        {
          Messages.showException(new System.Exception("Объект не найден. Возможно, он был удалён."));
          return;
        }          
        
        // Matching "version" and "update" attributes mean the backup is identical to the live
        // object, so no comparison is opened.
        if (docCurrent.Root != null && 
          docCurrent.Root.GetAttribute("version") == doc.Root.GetAttribute("version") &&
          docCurrent.Root.GetAttribute("update") == doc.Root.GetAttribute("update"))
         {
          Messages.ShowPopupMessage("Данная версия является текущей.");
          return;
        }         
      }
      else
      {
        // The class document's timestamp attribute is read as "Update", with a capital letter,
        // unlike the object's "update".
        docCurrent = Class.XmlDoc;
        if (docCurrent.Root != null)
          currentUpdated = docCurrent.Root.GetAttribute("Update");
      }

      // With no timestamp there is nothing to label the current side with, so the entry is
      // reported as current.
      if (string.IsNullOrEmpty(currentUpdated))
      {
        Messages.ShowPopupMessage("Данная версия является текущей.");
        return;
      }

      // DateTime.Parse throws if the timestamp is not a parseable date; the parsed value is
      // reformatted with the current culture.
      CompareView cv = new CompareView(doc, docCurrent, itemType, itemDateStringFull, DateTime.Parse(currentUpdated).ToString()+" - текущая версия");
      cv.Text = "Сравнение изменений от " + itemDateString + " " + el.GetAttribute("t") + " " + cl.DisplayLabel;
      cv.ShowForm();
      RemoveListeners();
    }
    
    /// <summary>
    /// Init must run first because it attaches `_item` and makes Class usable. The method then
    /// feeds the period picker the non-empty "d" values of the backup folders, loads the rows,
    /// hooks row double-click and menu opening, and hands the toolbar and the grid's tool bar to
    /// the host.
    /// </summary>
    void BackupControl_Load(object sender, EventArgs e)
    {
      using (ShowWait())
      {
        Init(this.Parent, _item);

        _tsFilterDate = new ToolStrip();
        Panel panel = new Panel();

        using (xmlDocument backupFolders = new xmlDocument(Class.GetBackupFolders()))
        {
          DatePeriodControl period = new DatePeriodControl(new List<string>(backupFolders.XQuery("DATASET/DATA/R[(@d!='')]/string(@d)").Split(' ')), _date);
          period.OnChangeDate += new DatePeriodControl.DateEvent(datePeriodControl_OnChangeDate);

          panel.Controls.Add(period);

          _tschFilterDateHost = new ToolStripHostControlPack(panel);

          _tsFilterDate.Items.Add(_tschFilterDateHost);

          GetBackupInfo();

          VisiblePackPanels(true);

          dataViewControl1.OnRowDoubleClick += dataViewControl1_OnRowDoubleClick;
          dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Opening +=  ContextMenuStrip_Opening;

          UpdateToolBar(_tsFilterDate);
          UpdateServicePanel(dataViewControl1.gridToolBar1, DockStyle.Fill);
        }
      }
    }

    /// <summary>
    /// The toolbar and service panel are pushed to the host again whenever this control becomes
    /// active.
    /// </summary>
    void BackupControl_OnActivateControl(QualenixForm host_horm)
    {
      UpdateToolBar(_tsFilterDate);
      UpdateServicePanel(dataViewControl1.gridToolBar1, DockStyle.Fill);
    }

    /// <summary>
    /// Binds the new data to the grid and makes every column editor read-only, so a double-click in
    /// a cell opens the entry instead of starting an edit. Unsubscribing before subscribing keeps
    /// exactly one DoubleClick handler per editor when the data source changes repeatedly.
    /// </summary>
    void BackupControl_OnChangeDataSource()
    {
      dataViewControl1.DataSet = DataSource;
      var grid = dataViewControl1.gridToolBar1.GridControl;
      if (grid == null)
        return;
      var view = grid.FocusedView as DevExpress.XtraGrid.Views.BandedGrid.BandedGridView;
      if (view == null)
        return;
      foreach (DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn column in view.Columns)
      {
        var repItem = column.RealColumnEdit;
        if (repItem == null)
          continue;
        repItem.DoubleClick -= ColumnEdit_DoubleClick;
        repItem.DoubleClick += ColumnEdit_DoubleClick;
        repItem.ReadOnly = true;
      }
    }

    void ColumnEdit_DoubleClick(object sender, EventArgs e)
    {
      BackupControl_DoubleClick(dataViewControl1, EventArgs.Empty);
    }

    void dataViewControl1_OnRowDoubleClick(object sender, params object[] param)
    {
      BackupControl_DoubleClick(dataViewControl1, EventArgs.Empty);
    }

    /// <summary>
    /// Opens the focused backup. For XML kinds it shows the backup XML under a caption naming the
    /// kind, the "o" value where relevant, the date and time, and the class. For File rows it loads
    /// the file from the class's "backup" directory and runs it, returning before any XML is shown.
    /// </summary>
    void BackupControl_DoubleClick(object sender, EventArgs e)
    {
      if (dataViewControl1 == null)
        return;

      xmlElement el = dataViewControl1.FocusedElement;
      if (el == null)
        return;

      Class cl = Class;
      if (cl == null)
        return;

      string dateString = el.GetAttribute("d");
      talriZa.QUALENIXClass.BackupItems backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(el.GetAttribute("k"));
      string itemId = el.GetAttribute("i");


      string xml = cl.RemoteClass.GetBackupItemXML(dateString, backupType, itemId);
      // File rows are exempt because their content is the stored file, not XML, so empty XML is
      // expected for them.
      if (String.IsNullOrEmpty(xml) && backupType != talriZa.QUALENIXClass.BackupItems.File)
      {
        Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
        return;
      }

      string caption = " от " + dateString + " " + el.GetAttribute("t") + " " + cl.DisplayLabel;
      switch (backupType)
      {
        case talriZa.QUALENIXClass.BackupItems.Class:
          caption = "Класса" + caption;
          break;
        case talriZa.QUALENIXClass.BackupItems.Object:
          caption = "Измененного объекта '" + el.GetAttribute("o") + "'" + caption;
          break;
        case talriZa.QUALENIXClass.BackupItems.Document:
          caption = "Удаленного объекта '" + el.GetAttribute("o") + "'" + caption;
          break;
        case talriZa.QUALENIXClass.BackupItems.File:
          string fileName = el.GetAttribute("n");
          // The file path is the row date folder plus the "n" name, for example "D" and
          // "report.txt" give "D\report.txt".
          File f = new File(dateString + "\\" + fileName, cl.Dir["backup"] as Dir);
          Common.RunApp(f.Dir.LoadFile(f.Name));
          return;
      }
      Common.ShowXml(xml, caption);
    }

    /// <summary>
    /// Raised by the period picker. The new filter replaces `_date`, and the grid is reloaded from
    /// the server.
    /// </summary>
    void datePeriodControl_OnChangeDate(string date) {
      _date = date;
      GetBackupInfo();
    }

    /// <summary>
    /// Rebuilds the context menu on every opening. Items from the previous opening are removed
    /// first. Two selected rows of the same kind get a compare item, but only for Class, or for
    /// Object when both rows share "o". One selected row always gets Open. Non-File rows also get
    /// both comparisons and a restore item labelled by kind. Other selection counts add nothing.
    /// </summary>
    void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      RemoveListeners();
      // If no row is focused the kind stays at the enum's default value, which decides whether the
      // non-File items are added.
      talriZa.QUALENIXClass.BackupItems backupType = default(talriZa.QUALENIXClass.BackupItems);

      if (dataViewControl1 == null)
        return;
      int count = (dataViewControl1.gridToolBar1.GridControl.FocusedView as DevExpress.XtraGrid.Views.BandedGrid.BandedGridView).SelectedRowsCount;
      if (count == 2)
      {
        int[] rows = (dataViewControl1.gridToolBar1.GridControl.FocusedView as DevExpress.XtraGrid.Views.BandedGrid.BandedGridView).GetSelectedRows();

        xmlElement e1 = dataViewControl1.DataSet[rows[0]];
        if (e1 == null)
          return;
        xmlElement e2 = dataViewControl1.DataSet[rows[1]];
        if (e2 == null)
          return;

        talriZa.QUALENIXClass.BackupItems backupType1 = (talriZa.QUALENIXClass.BackupItems)int.Parse(e1.GetAttribute("k"));
        talriZa.QUALENIXClass.BackupItems backupType2 = (talriZa.QUALENIXClass.BackupItems)int.Parse(e2.GetAttribute("k"));
        if (backupType1 == backupType2)
        {
          if (backupType1 == talriZa.QUALENIXClass.BackupItems.Object)
          {
            if (e1.GetAttribute("o") == e2.GetAttribute("o"))
            {
              tsiCompare = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Сравнить выделенные документы");
              tsiCompare.Click += tsiCompare_Click;
            }
          }
          else if(backupType1 == talriZa.QUALENIXClass.BackupItems.Class)
          {
            tsiCompare = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Сравнить выделенные документы");
            tsiCompare.Click += tsiCompare_Click;
          }
        }
      }

      if (count == 1)
      {
        xmlElement elFocus = dataViewControl1.FocusedElement;
        if (elFocus != null)
        {
          backupType = (talriZa.QUALENIXClass.BackupItems)int.Parse(elFocus.GetAttribute("k"));
        }

        tsiOpenBackup = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Открыть");
        tsiOpenBackup.Click += tsiOpenBackup_Click;
        if (backupType != talriZa.QUALENIXClass.BackupItems.File)
        {
          tsiCompareBackup = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Сравнить с предыдущей версией");
          tsiCompareBackup.Click += tsiCompareBackup_Click;

          tsiCompareWithCurrent = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Сравнить с текущей версией");
          tsiCompareWithCurrent.Click += tsiCompareWithCurrent_Click;

          switch (backupType)
          {
            case talriZa.QUALENIXClass.BackupItems.Class:
              tsiRestoreFromHistory = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Восстановить структуру класса");
              tsiRestoreFromHistory.Click += tsiRestoreFromHistory_Click;
              break;
            case talriZa.QUALENIXClass.BackupItems.Document:
              tsiRestoreFromHistory = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Восстановить объект");
              tsiRestoreFromHistory.Click += tsiRestoreFromHistory_Click;
              break;
            case talriZa.QUALENIXClass.BackupItems.Object:
              tsiRestoreFromHistory = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Add("Восстановить структуру объекта");
              tsiRestoreFromHistory.Click += tsiRestoreFromHistory_Click;
              break;
          }
        }
      }
    }

    /// <summary>
    /// Returns early if already disposed. Otherwise it drops the item reference and disposes the
    /// tracked menu items, the picker host and the toolbar before the base class and designer
    /// components.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (IsDisposed)
        return;
      
      if (disposing)
      {
        _item = null;

        if (tsiCompare != null)
          _tsFilterDate.Items.Clear();

        if (tsiCompare != null)
        {
          tsiCompare.Dispose();
          tsiCompare = null;
        }

        if (tsiCompareBackup != null)
        {
          tsiCompareBackup.Dispose();
          tsiCompareBackup = null;
        }

        if (tsiCompareWithCurrent != null)
        {
          tsiCompareWithCurrent.Dispose();
          tsiCompareWithCurrent = null;
        }

        if (tsiRestoreFromHistory != null)
        {
          tsiRestoreFromHistory.Dispose();
          tsiRestoreFromHistory = null;
        }

        if (_tschFilterDateHost != null)
        {
          _tschFilterDateHost.Dispose();
          _tschFilterDateHost = null;
        }

        if (_tsFilterDate != null)
        {
          _tsFilterDate.Dispose();
          _tsFilterDate = null;
        }
      }
      base.Dispose(disposing);

      if (disposing && (components != null))
      {
        components.Dispose();
      }
    }

    private System.ComponentModel.IContainer components = null;
    DataViewControl dataViewControl1;

    /// <summary>
    /// Creates the docked grid and wires Load, OnActivateControl and OnChangeDataSource to the
    /// handlers above; every other method is reached through these three events or the menu and
    /// grid events they attach.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.dataViewControl1 = new qualenix.DataViewControl();
      this.SuspendLayout();
      // 
      // dataViewControl1
      // 
      this.dataViewControl1.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.dataViewControl1.Appearance.Options.UseBackColor = true;
      this.dataViewControl1.DataSet = null;
      this.dataViewControl1.DataSource = null;
      this.dataViewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dataViewControl1.Location = new System.Drawing.Point(0, 0);
      this.dataViewControl1.LookAndFeel.SkinName = "Caramel";
      this.dataViewControl1.LookAndFeel.UseDefaultLookAndFeel = false;
      this.dataViewControl1.Margin = new System.Windows.Forms.Padding(2);
      this.dataViewControl1.Name = "dataViewControl1";
      this.dataViewControl1.PackContext = null;
      this.dataViewControl1.PackMask = null;
      this.dataViewControl1.ReadOnly = false;
      this.dataViewControl1.Service_Visible = false;
      this.dataViewControl1.ShowStandartToolButtons = true;
      this.dataViewControl1.Size = new System.Drawing.Size(574, 376);
      this.dataViewControl1.TabIndex = 0;
      this.dataViewControl1.TabStop = false;
      this.dataViewControl1.ViewContext = null;
      // 
      // BackupControl
      // 
      this.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.Appearance.Options.UseBackColor = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.dataViewControl1);
      this.LookAndFeel.SkinName = "Caramel";
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.Name = "BackupControl";
      this.Load += new System.EventHandler(this.BackupControl_Load);
      this.OnActivateControl += new qualenix.ActivateControlEvent(this.BackupControl_OnActivateControl);
      this.OnChangeDataSource += new qualenix.SimpleEvent(this.BackupControl_OnChangeDataSource);
      this.Controls.SetChildIndex(this.dataViewControl1, 0);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
