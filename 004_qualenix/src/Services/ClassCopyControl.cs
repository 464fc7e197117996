/*
 * Builds a checkable tree of classes and domains with one column per kind of file found in their
 * folders, so the user can pick which items and which file kinds get copied, and keeps those
 * choices between sessions. Init stores the root items and calls CreateTree, which builds an XML
 * dataset: METADATA fields describe the columns, and flat DATA/ROW rows carry id, parent, label,
 * image, Checked and per-file values read from the "publicates" INI. GetFilesTreeXml recurses
 * through child classes and domains to add those rows. The tree binds to the dataset with id and
 * parent as key fields, which turns the flat rows into nested nodes. Check events update each
 * row's Checked attribute and cascade to children, while Sources, GetCheckedNodes and GetFileList
 * read the selection back; Close writes every row attribute except id back to the INI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using qualenix.controls;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using System.Threading.Tasks;

namespace qualenix.Services {
  /// <summary>
  /// Контрол управления копированием 
  /// </summary>
	public class ClassCopyControl: QualenixControl {
		/// <summary>
		/// Maps each item whose row has Checked='True' to that row, searching the whole document;
		/// rows whose id is not found by GetItem are left out. Before CreateTree has run, the
		/// result is an empty dictionary. Dictionary.Add throws if two rows resolve to the same
		/// item.
		/// </summary>
		public Dictionary<Item, xmlElement> Sources {
			get {
				var ret = new Dictionary<Item, xmlElement>();
				if (TreeDataSet != null && TreeDataSet.XmlDoc != null) {
					foreach (xmlElement row in TreeDataSet.XmlDoc.SelectNodes("//ROW[@Checked='True']")) {
						Item item = this.GetItem(row);
						if (item != null) {
							ret.Add(item, row);
						}
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Settings store keyed by item FullId with one value per row attribute. It is read while
		/// rows are built, written in SaveSettings and disposed in Dispose.
		/// </summary>
		INI ini = new INI("publicates");

		/// <summary>
		/// Counts checked and indeterminate nodes at every depth.
		/// </summary>
		int CheckedCount {
			get { return this.GetCheckedCount(treeList.Nodes); }
		}

		/// <summary>
		/// Items given to Init; GetItem also searches them to map row ids back to items.
		/// </summary>
		ItemList RootItems;
		/// <summary>
		/// Null until CreateTree runs; Sources and SaveSettings test for this.
		/// </summary>
		DataSet TreeDataSet;

		System.ComponentModel.IContainer components;
		TreeList treeList;
		TreeListColumn treeListColumn1;
		TreeListColumn treeListColumn2;
		TreeListColumn treeListColumn3;
		TreeListColumn treeListColumn4;
		ContextMenuStrip treeListContextMenu;
		ToolStripMenuItem openFolderMenuItem;
		DevExpress.XtraEditors.LabelControl labelControl1;

		/// <summary>
		/// Конструктор
		/// </summary>
		public ClassCopyControl() {
			this.InitializeComponent();
			// Picks the large or normal image list from a view setting; VisibleChanged repeats
			// this so a changed setting applies when the control is shown again.
			this.treeList.SelectImageList = this.treeList.ColumnsImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public ClassCopyControl(Item item)
			: this() {
			this.Init(item);
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="list">Список</param>
		public ClassCopyControl(ItemList list)
			: this() {
			this.Init(list);
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		/// <param name="list">Список</param>
		public ItemList Init(ItemList list) {
			// Replaces the root items and rebuilds the whole tree from them.
			this.RootItems = list;
			this.CreateTree();
			return this.RootItems;
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		/// <param name="list">Список</param>
		public Item Init(Item list) {
			// Wraps the single item in a list and returns the first element of that list.
			this.RootItems = new ItemList(list);
			this.CreateTree();
			return this.RootItems[0];
		}

		public override void Close() {
			// Settings are saved before the base Close runs.
			this.SaveSettings();
			base.Close();
		}

		protected override void SaveSettings() {
			if (TreeDataSet != null) {
				using (new UpdateObject(this.ini.Root.OwnerDocument)) {
					// The background task gets its own document built from the data root's XML and
					// disposes it when done.
					var xml = new xmlDocument(TreeDataSet.DataRoot.XML);
					// The task is not awaited, so Close can return before all INI writes finish.
					Task.Factory.StartNew(() => {
						foreach(xmlElement row in xml.SelectNodes("DATA/ROW")) {
							var id = row.GetAttribute("id");
							foreach (xmlAttribute attribute in row.Attributes) {
								// Each attribute other than id is written, including Checked,
								// Класс and image, under the row's id. A row id="A" Checked="True"
								// files="False" writes Checked and files to section A.
								if (attribute.Name != "id" ) {
									ini.Write(id, attribute.Name, row.GetAttribute(attribute.Name));
								}
							}
						}
						xml.Dispose();
					});
				}
			}
		}

		public ItemList GetCheckedNodes() {
			// Starts the recursive walk with an empty list that every level appends to.
			return getCheckedNodes(new ItemList(), this.treeList.Nodes);
		}

		/// <summary>
		/// Adds the Tag of each checked node in pre-order and descends into children whether or not
		/// the parent is checked; a null collection yields ItemList.Empty.
		/// </summary>
		ItemList getCheckedNodes(ItemList checkedNodes, TreeListNodes nodes) {
			if (nodes == null) {
				return ItemList.Empty;
			}

			foreach (TreeListNode note in nodes) {
				if (note.Checked) {
					checkedNodes.Add(note.Tag as Item);
				}

				this.getCheckedNodes(checkedNodes, note.Nodes);
			}

			return checkedNodes;
		}

		void CreateTree() {
			var xmlDoc = new xmlDocument();

			using (new WaitCursor()) {
				// Starts from an empty DATASET root that both METADATA and DATA hang under.
				xmlDoc.LoadXML("<DATASET/>");

				#region .: METADATA :.

				// Создаём метаданные
				var xmlRoot = xmlDoc.Root;
				if (xmlRoot == null) {
					return;
				}

				// METADATA first holds the fixed fields id, Класс and parent; GetFilesTreeXml
				// appends one FIELD for each file column it finds.
				xmlElement meta_root = xmlRoot.CreateChildElement("METADATA");
				if (meta_root == null) {
					throw new Exception("meta_root == null");
				}

				foreach (string name in new[] { "id", "Класс", "parent" }) {
					xmlElement field = meta_root.CreateChildElement("FIELD");
					if (field != null) {
						field.SetAttribute("Name", name);
					}
				}

				#endregion .: METADATA :.

				foreach (Item item in this.RootItems) {
					// Root items whose Id starts with "0" get no row; children pass the same test
					// in GetFilesTreeXml.
					if (item.Id.StartsWith("0", StringComparison.Ordinal)) {
						continue;
					}

					xmlElement data_root = xmlRoot.ForceElement("DATA");
					if (data_root == null) {
						continue;
					}

					xmlElement row = data_root.CreateChildElement("ROW");
					if (row == null) {
						continue;
					}

					// Each root item gets a fresh ROW; its descendants are added as sibling ROWs
					// under DATA linked by the parent attribute.
					this.GetFilesTreeXml(new ItemList(item), row);
				}

				// Paired with EndUpdate after the check states are set, so the tree redraws once.
				treeList.BeginUpdate();

				// Очищаем структуру колонокc
				treeList.Columns.Clear();
				this.TreeDataSet = new DataSet(xmlRoot);
				treeList.DataSource = this.TreeDataSet;
				this.TreeDataSet.DataReload();
				TreeDataSet.RaiseListChangedEvents = false;

				foreach (TreeListColumn column in treeList.Columns) {
					column.OptionsColumn.AllowMove =
					column.OptionsColumn.AllowMoveToCustomizationForm =
					column.OptionsColumn.AllowSort = false;

					// Определяем ширину колонки по метаданным
					xmlElement meta_el;
					// Класс is pinned left and read-only; data is edited with a combo of four
					// choices stored as strings in the row; other columns keep their default
					// editors.
					switch (column.FieldName) {
					case "Класс":
						column.Visible = true;
						column.Fixed = FixedStyle.Left;
						column.OptionsColumn.ReadOnly = true;
						column.OptionsColumn.AllowEdit = false;
						column.MinWidth = 200;
						break;
					case "data":
						column.Visible = true;
						column.MinWidth = 50;
						column.ColumnEdit = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
						(column.ColumnEdit as DevExpress.XtraEditors.Repository.RepositoryItemComboBox).Items.AddRange(new string[] { "Нет", "Заменить", "Обновить", "Добавить" });
						break;
					}
					// Caption and header image come from the matching FIELD, so file columns show
					// the labels set in GetFilesTreeXml.
					meta_el = meta_root.SelectElement("FIELD[@Name='" + column.FieldName + "']");
					if (meta_el != null) {
						int image_index;
						int.TryParse(meta_el.GetAttribute("image"), out image_index);
						column.ImageIndex = image_index;

						column.Caption = meta_el.GetAttribute("Label");
					}
				}
			}

			// Runs after binding because the nodes exist only once the dataset is loaded.
			this.SetCheckNode(treeList.Nodes);

			treeList.ExpandAll();
			treeList.EndUpdate();

			// Refreshes the selected count label.
			this.SetControls();
		}

		/// <summary>
		/// Copies each row's Checked into the node, stores the matching Item in Tag and uses its
		/// image, recursing through all levels.
		/// </summary>
		void SetCheckNode(TreeListNodes nodes) {
			foreach (TreeListNode node in nodes) {
				var xml = treeList.GetDataRecordByNode(node) as xmlElement;
				node.Checked = xml.GetBool("Checked");
				node.Tag = GetItem(xml);
				if (node.Tag != null) {
					node.ImageIndex = node.SelectImageIndex = (node.Tag as Item).ImageIndex;
				}
				SetCheckNode(node.Nodes);
			}
		}

		Item GetItem(xmlElement el) {
			// Looks the row id up among the root items with FindItem; the result may be null.
			var item = RootItems.FindItem(el.GetAttribute("id"));
			return item;
		}

		/// <summary>
		/// Получение списка файлов для копирования
		/// </summary>
		void GetFilesTreeXml(ItemList root_items, xmlElement root) {
			// Проверяем условия
			if ((root == null) || (root_items == null) || (root.OwnerDocument == null) || (root.OwnerDocument.Root == null)) {
				return;
			}

			// Columns are registered in the METADATA of the same document as the row, so every row
			// shares one column set.
			var data = root.OwnerDocument.Root.SelectElement("METADATA");
			if (data == null) {
				return;
			}

			// This is the DATA element, so child rows are created beside the current row instead
			// of inside it and hierarchy comes only from the parent attribute.
			var parent_element = root.ParentNode as xmlElement;

			// Callers pass single-item lists, so the row describes exactly one item.
			foreach (StructureItem item in root_items) {
				var class_item = item as Class;

				// Создаём дочерний элемент
				root.SetAttribute("id", item.FullId);
				// Название
				string item_label = item.Label.ClearLabel();
				// Non-class items get their type label as a suffix in parentheses; a label
				// "Orders" with TypeLabel "Domain" becomes "Orders (domain)", and the custom draw
				// shows the part from '(' in gray.
				if (class_item == null) {
					item_label += " (" + item.TypeLabel.ToLower() + ")";
				}

				root.SetAttribute("Класс", item_label);

				// Иконка
				root.SetAttribute("image", item.ImageIndex);

				// Rows with no stored value start checked.
				root.SetAttribute("Checked", ini.ReadBool(item.FullId, "Checked", true));

				// Файлы
				if (item.Dir != null) {
					foreach (File file in item.Dir.Files.Sorted) {
						string file_name = file.Name.ToLower();
						// Listed names are skipped; the name is lower-cased first, so matching
						// ignores case.
						if (Utils.no_copy_files.Contains(file_name)) {
							continue;
						}

						// After folding, names starting with preview get no column.
						file_name = ColumnName(file_name);

						if (file_name.StartsWith("preview")) {
							continue;
						}

						// The first row with a given file name creates its FIELD as a Bool column;
						// later rows reuse it.
						xmlElement meta_el = data.SelectElement("FIELD[@Name='" + file_name + "']");
						if (meta_el == null) {
							meta_el = data.CreateChildElement("FIELD");
							if (meta_el != null) {
								meta_el.SetAttribute("Name", file_name);
								meta_el.SetAttribute("Type", "Bool");
								meta_el.SetAttribute("image", file.ImageIndex);
								switch (file_name) {
								case "links":
								case "index":
								case "backup":
									// links, index and backup lose their field at once and
									// continue also skips the row attribute, so they never become
									// columns; each later occurrence creates and removes the field
									// again.
									meta_el.Remove();
									continue;
								case "data":
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.Сохранить));
									meta_el.SetAttribute("Label", "Данные");
									// data loses its Bool type because its value is a combo
									// string, not a flag.
									meta_el.SetAttribute("Type", null);
									break;
								case "files":
									meta_el.SetAttribute("Label", "Файлы");
									break;
								case "settings":
									meta_el.SetAttribute("Label", "Настройки");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.SettingFolder));
									break;
								case "bin":
									meta_el.SetAttribute("Label", "Модуль (bin)");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.Memory));
									break;
								case "modules":
									meta_el.SetAttribute("Label", "Код (С#)");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.Module));
									break;
								case "class.ocl":
									meta_el.SetAttribute("Label", "Структура (ocl)");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.OCL));
									break;
								case "icon":
									meta_el.SetAttribute("Label", "Иконка");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.Img));
									break;
								case "web":
									meta_el.SetAttribute("Label", "Web");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.Web));
									break;
								case "help":
									meta_el.SetAttribute("Label", "Справка");
									meta_el.SetAttribute("image", Images.GetImageIndex(Icons.Справка));
									break;
								}
							}
						}
					
						// data is set only for classes with objects, defaulting to "Нет";
						// otherwise the cell stays empty, which draws it gray and blocks editing
						// in SetColumnAllowEdit.
						if (file_name == "data") {
							// сбрасываем только при наличии данных
							if (class_item != null && class_item.ObjectCount > 0) {
								root.SetAttribute(file_name, ini.ReadString(item.FullId, file_name, "Нет"));
							}
						} else if (meta_el != null && meta_el.GetAttribute("Type") == "Bool") {
							// Other Bool columns start as true when the INI has no value.
							root.SetAttribute(file_name, ini.ReadBool(item.FullId, file_name, true));
						}
					}
				}

				if (parent_element != null) {
					// Child classes are skipped when their Id starts with "0" or they carry the
					// SYSTEM flag; sub-domains are tested only for the "0" prefix.
					foreach (Class child_class in item.Classes.Sorted) {
						if (child_class.Id.StartsWith("0", StringComparison.Ordinal)) continue;
						if ((child_class.ItemType & ItemType.SYSTEM) != 0) continue;
						{
							var child_el = parent_element.CreateChildElement("ROW");
							if (child_el == null) {
								continue;
							}

							// The parent attribute links the new row to this item, and the
							// recursive call fills the rest.
							child_el.SetAttribute("parent", item.FullId);
							this.GetFilesTreeXml(new ItemList(child_class), child_el);
						}
					}

					// Only domains also recurse into their sub-domains.
					var domain = item as Domain;
					if (domain == null) {
						continue;
					}

					foreach (Domain child_domain in domain.Domains.Sorted) {
						if (child_domain.Id.StartsWith("0", StringComparison.Ordinal)) continue;
						{
							var child_el = parent_element.CreateChildElement("ROW");
							if (child_el == null) {
								continue;
							}

							child_el.SetAttribute("parent", item.FullId);
							this.GetFilesTreeXml(new ItemList(child_domain), child_el);
						}
					}
				}
			}
		}


		/// <summary>
		/// Установка/сброс галки на всех детях
		/// </summary>
		/// <param name="parentNode">Узел</param>
		/// <param name="check">Наличие галки</param>
		void CheckChildNodes(TreeListNode parentNode, bool check) {
			// Sets every descendant to the given state, writing only the nodes that changed, and
			// keeps descending even below unchanged nodes.
			foreach (TreeListNode item in parentNode.Nodes) {
				if (item.Checked != check) {
					item.Checked = check;
					this.WriteCheck(item);
				}

				if (item.HasChildren) {
					this.CheckChildNodes(item, check);
				}
			}
		}

		void WriteCheck(TreeListNode node) {
			if (node == null) {
				return;
			}

			var xml = treeList.GetDataRecordByNode(node) as xmlElement;
			if (xml == null) {
				return;
			}

			// Indeterminate is stored as checked, matching GetCheckedCount.
			xml.SetAttribute("Checked", node.CheckState != CheckState.Unchecked);

			this.SetControls();
		}


		/// <summary>
		/// Получить список файлов выбранного класса 
		/// </summary>
		/// <param name="cls">Объект класса</param>
		public string[] GetFileList(Class cls) {
			// Returns null when there is no class, when no row has its FullId, or when that row is
			// unchecked.
			if (cls == null || TreeDataSet.XmlDoc == null) {
				return null;
			}

			var row = TreeDataSet.XmlDoc.SelectSingleNode("//ROW[@id='" + cls.FullId + "' and @Checked='True']") as xmlElement;
			if (row == null) {
				return null;
			}

			List<string> ret = new List<string>();
			// Matches row attributes by lower-cased file name, but returns names in their original
			// case; icon and help files are matched under their folded column names.
			foreach (File file in cls.Dir.Files) {
				if (row.GetBool(ColumnName(file.Name.ToLower()))) {
					ret.Add(file.Name);
				}
			}

			return ret.ToArray();
		}

		/// <summary>
		/// All files whose lower-cased names start with icon or help fold into one column each,
		/// so icon.png and icon32.png share the "icon" column.
		/// </summary>
		static string ColumnName(string file_name) {
			if (file_name.StartsWith("icon")) {
				return "icon";
			}

			if (file_name.StartsWith("help")) {
				return "help";
			}

			return file_name;
		}

		#region .: Управление элементами :.

		protected override void SetControls() {
			base.SetControls();
			// The label has AllowHtmlString set, so counts show in bold, e.g. "Выбрано: <b>3</b>
			// из <b>10</b>".
			this.labelControl1.Text = "Выбрано: <b>" + this.CheckedCount + "</b> из <b>" + this.treeList.AllNodesCount + "</b>";
		}

		int GetCheckedCount(TreeListNodes nodes) {
			int ret = 0;
			foreach (TreeListNode node in nodes) {
				// Indeterminate nodes count as selected.
				if (node.CheckState != CheckState.Unchecked) {
					ret++;
				}

				ret += this.GetCheckedCount(node.Nodes);
			}

			return ret;
		}

		#endregion .: Управление элементами :.

		#region .: События :.


		void OnTreeListAfterCheckNode(object sender, NodeEventArgs e) {
			if (e.Node != null) {
				treeList.FocusedNode = e.Node;
				// A click that leaves the node indeterminate is turned into checked, so the whole
				// branch gets checked.
				if (e.Node.CheckState == CheckState.Indeterminate) {
					e.Node.CheckState = CheckState.Checked;
				}

				if (e.Node.HasChildren) {
					this.CheckChildNodes(e.Node, e.Node.CheckState == CheckState.Checked);
				}

				// The node itself is written after its children.
				this.WriteCheck(e.Node);
			}

			this.SetControls();
		}


		void OnTreeListFocusedColumnChanged(object sender, FocusedColumnChangedEventArgs e) {
			this.SetColumnAllowEdit(e.Column, treeList.FocusedNode);
		}

		void SetColumnAllowEdit(DevExpress.XtraTreeList.Columns.TreeListColumn column, TreeListNode node) {
			if (node == null) {
				return;
			}

			// Column 0 (Класс) is left alone; other columns are editable only on a checked row
			// whose cell has a value.
			if (column != null && column.VisibleIndex > 0) {
				var xml = treeList.GetDataRecordByNode(node) as xmlElement;
				column.OptionsColumn.AllowEdit = node.CheckState != CheckState.Unchecked
				&& !string.IsNullOrEmpty(xml.GetAttribute(column.FieldName));
			}

			this.SetControls();
		}

		private void OnTreeListFocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e) {
			// Nothing happens on the first focus, when there is no previous node.
			if (treeList.FocusedColumn == null || e.Node == null || e.OldNode == null) {
				return;
			}

			// Если текущая строка снята галкой, делаем ее не редактируемой
			this.SetColumnAllowEdit(treeList.FocusedColumn, e.Node);

			// Moving onto a row while the focused column is an editable Boolean toggles that cell.
			if (treeList.FocusedColumn.OptionsColumn.AllowEdit && treeList.FocusedColumn.ColumnType.Name == "Boolean") {
				e.Node[treeList.FocusedColumn.FieldName] = !(bool)e.Node[treeList.FocusedColumn.FieldName];
			}
		}


		void OnTreeListCustomDrawNodeImages(object sender, DevExpress.XtraTreeList.CustomDrawNodeImagesEventArgs e) {
			// The row's image attribute is used only when the node has image index 0.
			if (e.SelectImageIndex == 0) {
				int image_index;
				int.TryParse((treeList.GetDataRecordByNode(e.Node) as xmlElement).GetAttribute("image"), out image_index);
				e.SelectImageIndex = image_index;
			}
		}

		void OnTreeListCellValueChanging(object sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e) {
			// Copies the new value into every other selected row, so one edit applies to a
			// multi-selection.
			foreach (TreeListNode node in treeList.Selection) {
				if (node != e.Node) {
					(treeList.GetDataRecordByNode(node) as xmlElement).SetAttribute(e.Column.FieldName, e.Value);
				}
			}
		}

		void OnTreeListCustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e) {
			// фильтрующая строка
			if (e.Node is TreeListAutoFilterNode) {
				return;
			}

			var xml = treeList.GetDataRecordByNode(e.Node) as xmlElement;
			// Empty cells are painted gray, and so are data cells of unchecked rows; Handled stops
			// the default drawing.
			if (string.IsNullOrEmpty(xml.GetAttribute(e.Column.FieldName))) {
				// окрашиваем ячейку
				e.Graphics.FillRectangle(Utils.getSolidBrush(Color.WhiteSmoke), e.Bounds);
				e.Handled = true;
			} else {
				if (e.Column.VisibleIndex > 0) {
					if (e.Node.CheckState == CheckState.Unchecked) {
						// окрашиваем ячейку
						e.Graphics.FillRectangle(Utils.getSolidBrush(Color.WhiteSmoke), e.Bounds);
						e.Handled = true;
					}
				}
			}

			if (e.Column.VisibleIndex == 0) {
				if (e.Node.Tag is Domain) {
					e.Appearance.Font = this.BoldFont;
				}

				// index > 0 splits the label only when '(' is not its first character; the suffix
				// is drawn gray in the control font after the measured first part.
				int index = e.CellText.IndexOf('(');
				if (index > 0) {
					var forecolor = e.Appearance.ForeColor;
					var color2 = Color.Gray;

					e.Graphics.FillRectangle(Utils.getSolidBrush(e.Appearance.BackColor), e.Bounds);
					var text1 = e.CellText.Substring(0, index);
					var text2 = e.CellText.Substring(index);
					var rect = new Rectangle(e.Bounds.Left + 2, e.Bounds.Top + 2, e.Bounds.Width - 2, e.Bounds.Height - 2);
					e.Graphics.DrawString(text1, e.Appearance.Font, Utils.getSolidBrush(forecolor), rect);

					try {
						var w = (int)e.Graphics.MeasureString(text1, e.Appearance.Font).Width;
						rect = new Rectangle(rect.Left + w, rect.Top, rect.Width - w, rect.Height);
						e.Graphics.DrawString(text2, this.Font, Utils.getSolidBrush(color2), rect);
					} catch {
					}
					e.Handled = true;
				}
			}
		}


		void OnTreeListBeforeCollapse(object sender, BeforeCollapseEventArgs e) {
			// Collapsing is always refused, which with ExpandAll and hidden buttons keeps the tree
			// fully open.
			e.CanCollapse = false;
		}

		void OnOpenFolderClick(object sender, EventArgs e) {
			// For a non-class item the folder of its Class is opened.
			var item = RootItems.FindItem((treeList.GetDataRecordByNode(treeList.FocusedNode) as xmlElement).GetAttribute("id"));
			if (item != null) {
				if (!(item is Class)) {
					item = item.Class;
				}
				(item as Class).Dir.Run("Open");
			}
		}

		private void ClassCopyControl_OnActivateControl(QualenixForm host_horm) {
			// On activation the count label is placed into the service panel.
			this.UpdateServicePanel(this.labelControl1, DockStyle.Fill);
		}

		private void ClassCopyControl_VisibleChanged(object sender, EventArgs e) {
			if (!this.DesignMode && this.Visible) {
				this.treeList.SelectImageList = this.treeList.ColumnsImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
			}
		}

		protected override void Dispose(bool disposing) {
			// Releases the INI, clears the root list and disposes the dataset before the base
			// class and components.
			if (IsDisposed) {
				return;
			}

			if (disposing) {
				if (this.ini != null) {
					this.ini.Dispose();
				}

				if (this.RootItems != null) {
					this.RootItems.Clear();
				}

				if (this.TreeDataSet != null) {
					this.TreeDataSet.Dispose(true);
				}
			}
			base.Dispose(disposing);
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
		}

		#endregion .: События :.

		/// <summary>
		/// The four columns are placeholders that CreateTree clears; KeyFieldName id and
		/// ParentFieldName parent turn the flat rows into the hierarchy.
		/// </summary>
		void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ClassCopyControl));
			this.treeList = new TreeList();
			this.treeListColumn1 = new TreeListColumn();
			this.treeListColumn2 = new TreeListColumn();
			this.treeListColumn3 = new TreeListColumn();
			this.treeListColumn4 = new TreeListColumn();
			this.treeListContextMenu = new ContextMenuStrip(this.components);
			this.openFolderMenuItem = new ToolStripMenuItem();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
			this.treeListContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeList
			// 
			this.treeList.Appearance.HeaderPanel.Options.UseTextOptions = true;
			this.treeList.Appearance.HeaderPanel.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.treeList.Appearance.HeaderPanel.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
			this.treeList.Appearance.HeaderPanel.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.treeList.ColumnPanelRowHeight = 30;
			this.treeList.Columns.AddRange(new TreeListColumn[] {
				this.treeListColumn1,
				this.treeListColumn2,
				this.treeListColumn3,
				this.treeListColumn4});
			this.treeList.ContextMenuStrip = this.treeListContextMenu;
			this.treeList.Dock = DockStyle.Fill;
			this.treeList.KeyFieldName = "id";
			this.treeList.Location = new Point(0, 0);
			this.treeList.Name = "treeList";
			this.treeList.OptionsBehavior.AllowIndeterminateCheckState = true;
			this.treeList.OptionsBehavior.ShowEditorOnMouseUp = true;
			this.treeList.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.treeList.OptionsSelection.MultiSelect = true;
			this.treeList.OptionsSelection.UseIndicatorForSelection = true;
			this.treeList.OptionsView.ShowButtons = false;
			this.treeList.OptionsView.ShowCheckBoxes = true;
			this.treeList.OptionsView.ShowHorzLines = false;
			this.treeList.OptionsView.ShowIndicator = false;
			this.treeList.ParentFieldName = "parent";
			this.treeList.ShowButtonMode = ShowButtonModeEnum.ShowOnlyInEditor;
			this.treeList.Size = new Size(405, 254);
			this.treeList.TabIndex = 1;
			this.treeList.VertScrollVisibility = ScrollVisibility.Always;
			this.treeList.CustomDrawNodeCell += new CustomDrawNodeCellEventHandler(this.OnTreeListCustomDrawNodeCell);
			this.treeList.FocusedNodeChanged += new FocusedNodeChangedEventHandler(this.OnTreeListFocusedNodeChanged);
			this.treeList.BeforeCollapse += new BeforeCollapseEventHandler(this.OnTreeListBeforeCollapse);
			this.treeList.FocusedColumnChanged += new FocusedColumnChangedEventHandler(this.OnTreeListFocusedColumnChanged);
			this.treeList.CustomDrawNodeImages += new CustomDrawNodeImagesEventHandler(this.OnTreeListCustomDrawNodeImages);
			this.treeList.CellValueChanging += new CellValueChangedEventHandler(this.OnTreeListCellValueChanging);
			this.treeList.AfterCheckNode += new NodeEventHandler(this.OnTreeListAfterCheckNode);
			// 
			// treeListColumn1
			// 
			this.treeListColumn1.Caption = "Класс";
			this.treeListColumn1.FieldName = "Класс";
			this.treeListColumn1.MinWidth = 32;
			this.treeListColumn1.Name = "treeListColumn1";
			this.treeListColumn1.Visible = true;
			this.treeListColumn1.VisibleIndex = 0;
			// 
			// treeListColumn2
			// 
			this.treeListColumn2.Caption = "treeListColumn2";
			this.treeListColumn2.FieldName = "treeListColumn2";
			this.treeListColumn2.Name = "treeListColumn2";
			this.treeListColumn2.Visible = true;
			this.treeListColumn2.VisibleIndex = 1;
			// 
			// treeListColumn3
			// 
			this.treeListColumn3.Caption = "treeListColumn3";
			this.treeListColumn3.FieldName = "treeListColumn3";
			this.treeListColumn3.Name = "treeListColumn3";
			this.treeListColumn3.Visible = true;
			this.treeListColumn3.VisibleIndex = 2;
			// 
			// treeListColumn4
			// 
			this.treeListColumn4.Caption = "treeListColumn4";
			this.treeListColumn4.FieldName = "treeListColumn4";
			this.treeListColumn4.Name = "treeListColumn4";
			this.treeListColumn4.Visible = true;
			this.treeListColumn4.VisibleIndex = 3;
			// 
			// treeListContextMenu
			// 
			this.treeListContextMenu.Items.AddRange(new ToolStripItem[] {
				this.openFolderMenuItem});
			this.treeListContextMenu.Name = "treeListContextMenu";
			this.treeListContextMenu.Size = new Size(157, 26);
			// 
			// openFolderMenuItem
			// 
			this.openFolderMenuItem.Image = ((Image)(resources.GetObject("открытьПапкуToolStripMenuItem.Image")));
			this.openFolderMenuItem.ImageTransparentColor = Color.White;
			this.openFolderMenuItem.Name = "openFolderMenuItemToolStripMenuItem";
			this.openFolderMenuItem.Size = new Size(156, 22);
			this.openFolderMenuItem.Text = "Открыть папку";
			this.openFolderMenuItem.Click += new EventHandler(this.OnOpenFolderClick);
			// 
			// labelControl1
			// 
			this.labelControl1.AllowHtmlString = true;
			this.labelControl1.Dock = DockStyle.Bottom;
			this.labelControl1.Location = new Point(0, 254);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new Size(63, 13);
			this.labelControl1.TabIndex = 2;
			this.labelControl1.Text = "labelControl1";
			// 
			// ClassCopyControl
			// 
			this.AccessibleName = "ClassCopyControl";
			this.Appearance.BackColor = Color.Transparent;
			this.Appearance.Options.UseBackColor = true;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.treeList);
			this.Controls.Add(this.labelControl1);
			this.LookAndFeel.SkinName = "Caramel";
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.Name = "ClassCopyControl";
			this.Size = new Size(405, 267);
			this.OnActivateControl += new ActivateControlEvent(this.ClassCopyControl_OnActivateControl);
			this.VisibleChanged += new EventHandler(this.ClassCopyControl_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
			this.treeListContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
