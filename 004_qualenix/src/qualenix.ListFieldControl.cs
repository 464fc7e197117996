/*
 * Edits a repeating group field. LoadData builds a data set over the field and stacks one
 * ObjectControl per record in ListPanel, with a single splitter whose drag resizes every record
 * panel. SetValue and most UI event handlers call SetControls, which shows or hides the add, copy,
 * delete and scanner items based on read-only state, class access level and the locks in the table
 * settings. Scanner input goes from the tool strip text box into scan_queue, and timer3 drains it
 * through Scan. Scan resolves each code to objects with an XQuery on the scan field's class index,
 * then hands them to AddScanedObject to find or create a row and raise its quantity. Codes that
 * resolve to a single object are cached in a static dictionary shared by all instances.
 */
using System;
using System.Data;
using System.Runtime;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace qualenix
{
	/// <summary>
	/// Повторяющаяся группа
	/// </summary>
	public class ListFieldControl : QualenixFieldControl
	{
		/// <summary>
		/// Cache from scan text to the objects it resolved to, static so all instances share it.
		/// Scan adds an entry only when exactly one object was found, and it copies the entry
		/// before use so the loop works on its own dictionary.
		/// </summary>
		private static Dictionary<string, Dictionary<string, Object>> ScanedList = new Dictionary<string, Dictionary<string, Object>>();
		/// <summary>
		/// Host form, looked up by CheckHostForm and kept once it is found.
		/// </summary>
		private System.Windows.Forms.Form _EditForm;


		/// <summary>
		/// Records of the field, opened by LoadData and disposed in Dispose.
		/// </summary>
		public DataSet DataSet;

		public xmlDocument XmlDoc;

		/// <summary>
		/// Single splitter created by LoadData right after the first record panel, so it sits
		/// between the first and second panels.
		/// </summary>
		private DevExpress.XtraEditors.SplitterControl sp; // для разделения объектов по стилям

		/// <summary>
		/// A 0,0 maximum means no size limit in Windows Forms; the setter still passes values on to
		/// the base.
		/// </summary>
		public override System.Drawing.Size MaximumSize
		{
			get
			{
				return new System.Drawing.Size(0, 0);
			}

			set
			{
				base.MaximumSize = value;
			}
		}

		// Position описание подписи к полю
		public override TextPos TextPosition
		{
			get
			{

				return TextPos.Top;
			}
		}

		private string IniName
		{
			get
			{
				return Class.Id + "_" + Field.Name; 
			}
		}

		private List<System.Windows.Forms.Form> LinkedForms = new List<System.Windows.Forms.Form>();
		private List<Object> object_list = new List<Object>();
		private System.Drawing.ColorConverter ColorConvert = new System.Drawing.ColorConverter();

		/// <summary>
		/// Trimmed scanner entries waiting for Scan, filled on Enter in toolStripTextBox1 and
		/// emptied in Scan's finally block.
		/// </summary>
		private Queue<string> scan_queue = new Queue<string>();

		public ListFieldControl()
		{
			InitializeComponent();

			this.UseStyles = true;

			this.contextMenuStrip1.ImageList = toolStrip1.ImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
			this.tbClone.ImageIndex = this.miCopyRow.ImageIndex = Images.GetImageIndex(Icons.DocumentCopy);
			this.tbAddRow.ImageIndex = this.miAddRow.ImageIndex = Images.GetImageIndex(Icons.DocumentNew, Icons.Add);
			this.tbDelRow.ImageIndex = this.miDelRow.ImageIndex = Images.GetImageIndex(Icons.DocumentNew, Icons.Delete);
		}
		
		/// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="fld"></param>
		public ListFieldControl(DataField fld)
			: this()
		{
			this.Init(fld);
			this.LoadData(this.DataField); 

			this.Visible = true;
		}


		private void MainObject_OnRecalc(Item sender)
		{
			CheckHostForm();
		}
		/// <summary>
        /// Создаёт набор данных по полю и добавляет элемент управления для каждой записи.
        /// </summary>
        /// <param name="fld"></param>

		public void LoadData(Item fld)
		{
			// Each element enumerated from the data set becomes one record panel. Dock Top plus
			// BringToFront docks each new panel below the earlier ones.
			this.DataSet = new DataSet(fld);	// Open dataset on self-root element
			foreach (xmlElement Elt in DataSet)
			{
				ObjectControl SubControl = new ObjectControl(DataField);
				// Each panel edits its own record, as the detail editors of the table and tree do.
				SubControl.Root = Elt;

				SubControl.Dock = DockStyle.Top;
				SubControl.Parent = ListPanel;
				SubControl.BringToFront();
				SubControl.Height = 50;
				SubControl.MinimumSize = new Size(0, 30);
				SubControl.Show();
				// The splitter is made only on the first record, so an empty data set produces no
				// panels and no splitter.
				if (sp == null)
				{
					this.sp = new DevExpress.XtraEditors.SplitterControl();
					this.sp.Dock = DockStyle.Top;
					this.sp.Parent = this.ListPanel;
					this.sp.BringToFront();
					SubControl.Height = 50;
					sp.SplitterMoved +=new SplitterEventHandler(sp_SplitterMoved);
				}
			}
		}

		void sp_SplitterMoved(object sender, SplitterEventArgs e)
		{
			// The splitter's Top equals the height of the first panel above it; for example,
			// dragging it to y=80 makes every record panel 80 px tall.
			int h = sp.Top;
			foreach (Control item in ListPanel.Controls)
			{
				if (item is ObjectControl)
				{
					item.Height = h;
				}
			}
		}

		private void tbAdd_Click(object sender, System.EventArgs e)
		{
			tmCreateRecord.Start();		
		}

		/// <summary>
        /// Отображение содержимого таблицы
        /// </summary>
		protected override void SetValue()
		{
			// Without a parent for the tool strip its back colour can't be copied, and without a
			// root there is nothing to show.
			if ( toolStrip1.Parent == null || Root == null)
				return;


			toolStrip1.BackColor = toolStrip1.Parent.BackColor;


			// Отображение настроек
			SetControls();
		}

		private Color bc
		{
			get { return FindForm() == null ? this.BackColor : FindForm().BackColor; }
		}
		/// <summary>
		/// Настройки редактирования таблицы из XML-файла
		/// </summary>
		private TableField TableField
		{
			get
			{
				// Resolved once: the field's UpgradeField if it is a TableField, otherwise a
				// TableField built from the field. With no Field, null is returned and nothing is
				// cached.
				if ( _table_field == null )
				{
					if (Field == null) return null;
					_table_field = Field.UpgradeField as TableField;
					if ( _table_field == null )
						_table_field = new TableField(Field);
				}
				return _table_field;
			}
		}
		private TableField _table_field;

		/// <summary>
        /// Поле сканера
        /// </summary>
		private Field ScanField
		{
			get
			{
				// Looked up only when the table settings name a scan field that exists among the
				// field's subfields. A miss leaves the cache null, so the lookup is retried on the
				// next read.
				if (_scan_field == null && TableField != null && TableField.ScanField.Length > 0)
				{
					if (Field.Fields.ContainsKey(TableField.ScanField))
					_scan_field = Field.Fields[TableField.ScanField] as Field;
				}
				return _scan_field;
			}
		}
		private Field _scan_field;

		/// <summary>
		/// Поле количества
		/// </summary>
		private Field QttField
		{
			get
			{
				// Same lookup rule as ScanField, applied to the quantity subfield named in the
				// table settings.
				if (_qtt_field == null && TableField != null && TableField.QttField.Length > 0)
				{
					if (Field.Fields.ContainsKey(TableField.QttField))
						_qtt_field = Field.Fields[TableField.QttField] as Field;
				}
				return _qtt_field;
			}
		}
		private Field _qtt_field;
		/// <summary>
		/// Отображение / скрытие элементов управления от режима отображения / ввода информации, права доступа и статуса загрузки
		/// </summary>
		protected override void SetControls()
		{
			if ( this.IsDisposed )
				return;
			
			// виртуальный метод из QualenixFieldControl.вспомогательный метод
			base.SetControls();

			// Сканер
			this.toolStripSeparator1.Visible =
				this.toolStripTextBox1.Visible =
				this.toolStripLabel1.Visible = this.ScanField != null && !this.ReadOnly;

			// Copy keeps the visibility set here when there are no table settings; add is
			// overwritten just below.
			this.miAddRow.Visible =
			this.miCopyRow.Visible = this.miDelRow.Visible = !this.ReadOnly;



			// Разрешение для кнопок
			
			this.toolStrip1.Visible = this.miAddRow.Visible = this.tbAddRow.Visible = this.tbDelRow.Visible = this.Object != null && !this.Object.ReadOnly && this.Class.AccessLevel > AccessLevel.R && !this.ReadOnly && this.Field.XNode.Length == 0;
			

			// Later assignments win: the line above hides the whole tool strip and the add and
			// delete items unless the object is editable, class access is above R, the control
			// isn't read-only and the field has no XNode. The table settings' locks then hide
			// single actions. The scanner items sit in toolStrip1, so they show only when it does.
			if (this.TableField != null)
			{
				this.miDelRow.Visible =
				this.tbDelRow.Visible = toolStrip1.Visible && !this.TableField.LockDelete;
				this.miAddRow.Visible =
				this.tbAddRow.Visible = toolStrip1.Visible && !this.TableField.LockAdd;
				this.miCopyRow.Visible = toolStrip1.Visible && !this.TableField.LockClone;
			}

			CheckHostForm();
		}
		/// <summary>
        /// Проверка существования формы
        /// </summary>
		private void CheckHostForm()
		{
			if (_EditForm != null) 
				return;
			_EditForm = FindForm();
			if (_EditForm == null)
				return;
		}
		/// <summary>
        /// функция обновления
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

		private void miAutoWidth_Click(object sender, System.EventArgs e)
		{
			this.SetControls();
		}

		private void tmCreateRecord_Tick(object sender, System.EventArgs e)
		{
		}
		private bool ShowDetail
		{
			get { return _show_detail; }
			set
			{
				// Re-runs SetControls only on a real change, so assigning the same value does
				// nothing.
				if (_show_detail == value)
					return;
				_show_detail = value;
				this.SetControls();
			}
		}
		private bool _show_detail;

		private void tbDown_Click(object sender, System.EventArgs e)
		{
		}

		private void копироватьСтрокуToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void xMLToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void строковыйToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			SetControls();
		}
		/// <summary>
        /// функция вызывается, когда меняется фон элемента управления. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

		private void TableControl_BackColorChanged(object sender, System.EventArgs e)
		{
			this.toolStrip1.BackColor = BackColor;

			SetControls();
		}

		private void gridControl1_BackColorChanged(object sender, EventArgs e)
		{
			SetControls();
		}
		/// <summary>
        /// функция, вызываемая при отображении формы.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

		private void TableControl_VisibleChanged(object sender, System.EventArgs e)
		{
			SetControls();
		}

		/// <summary>
		/// Выполнить сканирование
		/// </summary>
		private void Scan()
		{
			// Scans are batched: every code queued before timer3 fired is handled inside one
			// UpdateObject with recalculation on.
			if (scan_queue.Count == 0)
				return;
			using (new WaitCursor())
			{
				// Блокировка объекта
				try
				{
					using (UpdateObject upd = new UpdateObject(Object))
					{
						upd.UseRecalc = true;
						using (Progress pr = new Progress(scan_queue.Count, "Поиск..."))
						{
							foreach (string scan in scan_queue)
							{
								try
								{
									// Step returning false stops the whole batch, not just this
									// code.
									if (!pr.Step())
										break;

									Dictionary<string, Object> objs;

									if (!ScanedList.ContainsKey(scan))
									{
										objs = new Dictionary<string, Object>();
										// Normalizes the text before building the query: repeated
										// spaces collapse and spaces around | are removed, so "ab
										// cd | ef" becomes "ab cd|ef".
										string align = scan;
										while (align.Contains("  "))
											align = align.Replace("  ", " ");
										while (align.Contains("| "))
										{
											align = align.Replace("| ", "|");
										}
										while (align.Contains(" |"))
										{
											align = align.Replace(" |", "|");
										}
										string serch = "/*/*";
										foreach (string part in align.Split(' '))
										{
											serch = String.Format("qualenix:select({0}, '*', '{1}', '|')", serch, part.Replace("'", "''"));
										} ;
										serch = String.Format("element x {{{0}}}", serch);

										// The query runs against the XML objects index of the scan
										// field's class, and its result is parsed as one document
										// whose root children are the matches.
										Index index = ScanField.TypeClass.GetIndex(XQMode.XMLOBJECTS);
										xmlDocument doc = new xmlDocument();
										doc.LoadXML(index.XQuery(serch));

										if (doc.Root == null)
											throw new Exception("doc.Root == null");
										xmlNodeList xmlArray = doc.Root.ChildNodes;
										// No match is reported through the catch below. Several
										// matches go to a check-box dialog, and cancelling it
										// skips this code without caching.
										if (xmlArray.Count == 0)
											throw new Exception(String.Format("Объект с кодом '{0}' не найден!", scan));
										else if (xmlArray.Count > 1)
										{
											ICollection col = Dialog.ShowCheckBox(xmlArray, "Выберите объекты");
											if (col == null)
												continue;
											else
												xmlArray = new xmlNodeList(col);
										}
										using (Progress i = new Progress(xmlArray.Count, "Загрузка найденных объектов"))
										{
											foreach (xmlNode node in xmlArray)
											{
												string oid = ((xmlElement)node).GetAttribute("oid");
												if (!i.Step())
													break;
												Object obj = ScanField.TypeClass.GetObject(oid);
												// Objects that fail to load or repeat an oid already
												// added are left out.
												if (obj != null && !objs.ContainsKey(oid))
													objs.Add(oid, obj);
											}
										}
										// Only a single-object result is cached, so an ambiguous
										// code asks again on each scan.
										if (!ScanedList.ContainsKey(scan)&&(objs.Count == 1))
											ScanedList.Add(scan, objs);
									}
									else
									{
										objs = new Dictionary<string, Object>(ScanedList[scan]);
									}

									using (Progress progr = new Progress(objs.Count, "Обновление списка..."))
									{
										foreach (Object o in objs.Values)
										{
											if (!progr.Step(o.Label))
												break;

											// The quantity rises only when the code resolved to
											// exactly one object; when several objects are chosen,
											// their rows are only ensured.
											AddScanedObject(o, objs.Count == 1);
										}
									}
								}
								catch (Exception excp)
								{
									// A failure on one code is shown and the loop goes on with the
									// next.
									Messages.showException(excp, "При сканировании объекта", Field);
								}
							}
						} // using progress
					} // with update obj 
				}
				finally
				{
					// Runs even after an error or cancel: the queue is emptied, the object
					// restored, and the box re-enabled and selected so the next scan replaces its
					// text.
					Application.DoEvents();
					scan_queue.Clear();
					Object.Restore(scan_queue.Count == 0);
					toolStripTextBox1.Enabled = true;
					toolStripTextBox1.Focus();
					toolStripTextBox1.SelectAll();
				}
			}
		}
		private void AddScanedObject(Object obj, bool inc_count)
		{
			if (obj == null)
				return;
			// Поиск по полю
			string serch = Field.Name + "[" + ScanField.Name + "[ends-with(@link, '" + obj.Id + "')]]";
			xmlElement elt = (xmlElement)Root.SelectSingleNode(serch);
			if (elt == null) // not found
			{
				elt = Root.CreateChildElement(Field.Name);
				if (elt == null)
					return;
				DataField fld = this.Object.GetDataField(Field.Name + "//" + ScanField.Name);
				if (fld != null)
					fld.setLink(elt, obj);
			}
			if (QttField == null)
				return;
			// With a quantity field, the row's number is read and written back, plus one when
			// inc_count is set; a second scan of the same single-object code turns 1 into 2.
			decimal qtt = elt.GetNum(QttField.Name);
			if (inc_count)
				qtt += decimal.One;
			elt.SetAttribute(QttField.Name, qtt);
		}

		private void toolStripTextBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Any key cancels a pending scan. Enter queues the trimmed text and restarts timer3
			// (100 ms default interval), so codes arriving in quick succession are scanned
			// together.
			timer3.Stop();
			if (!toolStripTextBox1.Enabled)
				return;
			if (e.KeyChar == '\r')
			{
				scan_queue.Enqueue(toolStripTextBox1.Text.Trim());
				toolStripTextBox1.SelectAll();
				e.Handled = true;
				timer3.Start();
			}
		}

		private void timer3_Tick(object sender, EventArgs e)
		{
			timer3.Stop();
			// Input stays disabled until Scan's finally block re-enables it, and the KeyPress
			// handler ignores keys in the meantime.
			toolStripTextBox1.Enabled = false;
			Scan();
		}
		private void pnlEditor_VisibleChanged(object sender, EventArgs e)
		{
		}

		private void TableControl_OnActivateControl(QualenixForm host_horm)
		{
		}

        private void miShowToolBar_CheckedChanged(object sender, System.EventArgs e)
        {
			SetControls();
		} // miShowToolBar_CheckedChanged

		protected override void Dispose(bool disposing)
		{
			// Guards against a repeated Dispose call. Timers are stopped here, before their owning
			// components are disposed at the end.
			if (this.IsDisposed)
				return;
			if (disposing)
			{
				if (this.DataSet!=null)
					this.DataSet.Dispose();
				if (this.timer3 != null)
				this.timer3.Stop();
				if (this.tmCreateRecord !=null)
				this.tmCreateRecord.Stop();
				if (this.toolStrip1 != null)
					Services.Visual.ClearAndDispose(this.toolStrip1);

			}


			base.Dispose(disposing);

			if (disposing && (components != null))
			{
				components.Dispose();
			}
		}

		
		# region Windows Form Designer generated code

		/// <summary>
		///	 Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListFieldControl));
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miAddRow = new System.Windows.Forms.ToolStripMenuItem();
			this.miCopyRow = new System.Windows.Forms.ToolStripMenuItem();
			this.miDelRow = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.tbAddRow = new System.Windows.Forms.ToolStripButton();
			this.tbDelRow = new System.Windows.Forms.ToolStripButton();
			this.tbClone = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tbDown = new System.Windows.Forms.ToolStripButton();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
			this.tmCreateRecord = new System.Windows.Forms.Timer(this.components);
			this.timer3 = new System.Windows.Forms.Timer(this.components);
			this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
			this.ListPanel = new System.Windows.Forms.Panel();
			this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
			this.contextMenuStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
			this.panelControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAddRow,
            this.miCopyRow,
            this.miDelRow});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(254, 70);
			// 
			// miAddRow
			// 
			this.miAddRow.Image = ((System.Drawing.Image)(resources.GetObject("miAddRow.Image")));
			this.miAddRow.Name = "miAddRow";
			this.miAddRow.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control));
			this.miAddRow.Size = new System.Drawing.Size(253, 22);
			this.miAddRow.Text = "Добавить строку";
			this.miAddRow.Click += new System.EventHandler(this.tbAdd_Click);
			// 
			// miCopyRow
			// 
			this.miCopyRow.Image = ((System.Drawing.Image)(resources.GetObject("miCopyRow.Image")));
			this.miCopyRow.ImageTransparentColor = System.Drawing.Color.Olive;
			this.miCopyRow.Name = "miCopyRow";
			this.miCopyRow.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Control)));
			this.miCopyRow.Size = new System.Drawing.Size(253, 22);
			this.miCopyRow.Text = "Копировать строку";
			this.miCopyRow.Click += new System.EventHandler(this.копироватьСтрокуToolStripMenuItem_Click);
			// 
			// miDelRow
			// 
			this.miDelRow.Image = ((System.Drawing.Image)(resources.GetObject("miDelRow.Image")));
			this.miDelRow.Name = "miDelRow";
			this.miDelRow.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control));
			this.miDelRow.Size = new System.Drawing.Size(253, 22);
			this.miDelRow.Text = "Удалить строку";
			// 
			// toolStrip1
			// 
			this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbAddRow,
            this.tbDelRow,
            this.tbClone,
            this.toolStripSeparator1,
            this.tbDown,
            this.toolStripLabel1,
            this.toolStripTextBox1,
            this.toolStripButton1});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(600, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// tbAddRow
			// 
			this.tbAddRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbAddRow.Image = ((System.Drawing.Image)(resources.GetObject("tbAddRow.Image")));
			this.tbAddRow.ImageTransparentColor = System.Drawing.Color.White;
			this.tbAddRow.Name = "tbAddRow";
			this.tbAddRow.Size = new System.Drawing.Size(23, 22);
			this.tbAddRow.Text = "Добавить";
			this.tbAddRow.Click += new System.EventHandler(this.tbAdd_Click);
			// 
			// tbDelRow
			// 
			this.tbDelRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbDelRow.Image = ((System.Drawing.Image)(resources.GetObject("tbDelRow.Image")));
			this.tbDelRow.ImageTransparentColor = System.Drawing.Color.White;
			this.tbDelRow.Name = "tbDelRow";
			this.tbDelRow.Size = new System.Drawing.Size(23, 22);
			this.tbDelRow.Text = "Удалить";
			// 
			// tbClone
			// 
			this.tbClone.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbClone.Image = ((System.Drawing.Image)(resources.GetObject("tbClone.Image")));
			this.tbClone.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.tbClone.Name = "tbClone";
			this.tbClone.Size = new System.Drawing.Size(23, 22);
			this.tbClone.Text = "Копировать строку";
			this.tbClone.Click += new System.EventHandler(this.копироватьСтрокуToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// tbDown
			// 
			this.tbDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbDown.Image = ((System.Drawing.Image)(resources.GetObject("tbDown.Image")));
			this.tbDown.ImageTransparentColor = System.Drawing.Color.Black;
			this.tbDown.Name = "tbDown";
			this.tbDown.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.tbDown.Size = new System.Drawing.Size(23, 22);
			this.tbDown.Text = "Переместить строку ниже";
			this.tbDown.Click += new System.EventHandler(this.tbDown_Click);
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(47, 22);
			this.toolStripLabel1.Text = "Сканер";
			// 
			// toolStripTextBox1
			// 
			this.toolStripTextBox1.AutoSize = false;
			this.toolStripTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toolStripTextBox1.Font = new System.Drawing.Font("Tahoma", 10F);
			this.toolStripTextBox1.Name = "toolStripTextBox1";
			this.toolStripTextBox1.Size = new System.Drawing.Size(200, 24);
			this.toolStripTextBox1.TextBox.MinimumSize = this.toolStripTextBox1.Size; // Mono sizes a tool strip text box to its text
			this.toolStripTextBox1.ToolTipText = "Введите штрих-код или образец для поиска. Разделители: пробел - И, | - ИЛИ";
			this.toolStripTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.toolStripTextBox1_KeyPress);
			// 
			// tmCreateRecord
			// 
			this.tmCreateRecord.Interval = 10;
			this.tmCreateRecord.Tick += new System.EventHandler(this.tmCreateRecord_Tick);
			// 
			// timer3
			// 
			this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
			// 
			// panelControl1
			// 
			this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelControl1.Controls.Add(this.ListPanel);
			this.panelControl1.Controls.Add(this.toolStrip1);
			this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelControl1.Location = new System.Drawing.Point(0, 0);
			this.panelControl1.Name = "panelControl1";
			this.panelControl1.Size = new System.Drawing.Size(600, 431);
			this.panelControl1.TabIndex = 2;
			// 
			// ListPanel
			// 
			this.ListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ListPanel.Location = new System.Drawing.Point(0, 25);
			this.ListPanel.Name = "ListPanel";
			this.ListPanel.Size = new System.Drawing.Size(600, 406);
			this.ListPanel.TabIndex = 2;
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
			this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton1.Text = "toolStripButton1";
			// 
			// ListFieldControl
			// 
			this.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.Appearance.Options.UseBackColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelControl1);
			this.DoubleBuffered = false;
			this.LookAndFeel.SkinName = "Caramel";
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.MinimumSize = new System.Drawing.Size(10, 4);
			this.Name = "ListFieldControl";
			this.Size = new System.Drawing.Size(600, 431);
			this.VisibleChanged += new System.EventHandler(this.TableControl_VisibleChanged);
			this.BackColorChanged += new System.EventHandler(this.TableControl_BackColorChanged);
			this.OnActivateControl += new ActivateControlEvent(this.TableControl_OnActivateControl);
			this.contextMenuStrip1.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
			this.panelControl1.ResumeLayout(false);
			this.panelControl1.PerformLayout();
			this.ResumeLayout(false);

        }

        #endregion

        ToolStripMenuItem miAddRow;
        ToolStripMenuItem miDelRow;
		private IContainer components;
		public ToolStrip toolStrip1;
		public ToolStripButton tbDelRow;
		private ToolStripButton tbAddRow;
		public ContextMenuStrip contextMenuStrip1;
		private Timer tmCreateRecord;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton tbDown;
		private ToolStripMenuItem miCopyRow;
		private ToolStripButton tbClone;
		/// <summary>
		/// Scanner input; its KeyPress handler feeds scan_queue.
		/// </summary>
		private ToolStripTextBox toolStripTextBox1;
		private ToolStripLabel toolStripLabel1;
		/// <summary>
		/// Scan delay timer; its tick runs Scan.
		/// </summary>
		private Timer timer3;

        private DevExpress.XtraEditors.PanelControl panelControl1;
		/// <summary>
		/// Hosts the record panels and the splitter created by LoadData, below toolStrip1.
		/// </summary>
		private System.Windows.Forms.Panel ListPanel;
		private ToolStripButton toolStripButton1;

    }
}
