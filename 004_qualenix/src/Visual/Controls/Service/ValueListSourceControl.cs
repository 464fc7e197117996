// <summary>Редактор значений списка</summary>
using System;

using DevExpress.XtraTreeList.Nodes;
using System.Collections.Generic;

namespace qualenix.Visual.Controls.Service {
	/// <summary>
	/// Редактор значений списка.
	/// </summary>
	public class ValueListSourceControl : QualenixControl {
		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region свойства

		/// <summary>
		/// Список значений.
		/// </summary>
		internal string[] ValueList {
			// PostEditor commits a cell that is still being edited, so text typed but not
			// confirmed is included.
			get {
				this.treeList.PostEditor();
				List<string> result = new List<string>();
				foreach( TreeListNode node in this.treeList.Nodes ) {
					string val = node.GetValue( this.colVal ) as string;
					// Rows with an empty value are dropped, whatever their key.
					if( string.IsNullOrEmpty( val ) ) {
						continue;
					}

					string key = node.GetValue( this.colKey ) as string;
					// A key with text gives "key=value"; for example, key "1" and value "Red" give
					// "1=Red". An empty key gives only the value.
					if( key.Length > 0 ) {
						result.Add( key + "=" + val );
					} else {
						result.Add( val );
					}
				}
				return result.ToArray();
			}
			// Existing rows are cleared first, so assigning replaces the list instead of appending
			// to it.
			set {
				// очищаем список
				if( this.treeList.Nodes.Count > 0 ) {
					this.OnClearClick( null, null );
				}

				// добавляем значения
				if( value == null )
					return ;
				this.treeList.BeginUpdate();
				for( int idx = 0; idx < value.Length ; idx++ ) {
					string item = value[idx];
					// Blank or whitespace-only entries are skipped.
					if( item.Trim().Length == 0 ) {
						continue;
					}
					string txt;
					string key;
					int pos = item.IndexOf( '=' );
					// The entry is split at its first '=': "1=Red" gives key "1" and text "Red".
					// An entry with no '=', or one that starts with '=', uses the whole string as
					// both key and text.
					if( pos > 0 ) {
						txt = item.Substring( pos + 1 );
						key = item.Substring( 0, pos );
					} else {
						txt = item;
						key = item;
					}
					TreeListNode node = this.treeList.AppendNode( null, null );
					node.SetValue( this.colKey, key );
					node.SetValue( this.colVal, txt );
				}
				// EndUpdate pairs with BeginUpdate so the tree redraws once. SetControls then
				// refreshes the button states for the new rows.
				this.treeList.EndUpdate();
				this.SetControls();
			}
		}
		#endregion

		/// <summary>
		/// Конструктор.
		/// </summary>
		public ValueListSourceControl() {
			// Требуется для поддержки конструктора форм Windows.Forms
			//
			this.InitializeComponent();

			this.Text = "Список значений";
		}

		#region вспомогательные

		/// <summary>
		/// Remove needs a focused row and Clear needs at least one row. Up is disabled on the first
		/// row and Down on the last, so moves always have a neighbour.
		/// </summary>
		protected override void SetControls() {
			base.SetControls();
			bool isNode = this.treeList.FocusedNode != null;
			this.tbRemove.Enabled = isNode;
			this.tbClear.Enabled = this.treeList.Nodes.Count > 0;
			this.tbDown.Enabled = isNode && this.treeList.FocusedNode != this.treeList.Nodes.LastNode;
			this.tbUp.Enabled = isNode && this.treeList.FocusedNode != this.treeList.Nodes.FirstNode;
		}
		#endregion

		#region обработчики событий

		/// <summary>
		/// Изменен выделенный узел
		/// </summary>
		private void OnTreeListFocusedNodeChanged( object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e ) {
			this.SetControls();
		}

		/// <summary>
		/// The edit in progress is committed first so that its key is counted.
		/// </summary>
		private void OnAddClick( object sender, EventArgs e ) {
			this.treeList.PostEditor();

			// вычисляем максимальный ключ
			int max = 0;
			foreach( TreeListNode node in this.treeList.Nodes ) {
				int val;
				// Keys that are not numbers count as 0. For example, keys "1", "5" and "a" give a
				// new key of "6", and an empty list gives "1".
				if( !int.TryParse( node.GetValue( this.colKey ) as string, out val ) ) {
					val = 0;
				}
				if( val > max ) {
					max = val;
				}
			}
			max++;

			TreeListNode newNode = this.treeList.AppendNode( null, null );
			newNode.SetValue( this.colKey, max.ToString() );
			this.treeList.FocusedNode = newNode;
		}

		private void OnRemoveClick( object sender, EventArgs e ) {
			this.treeList.Nodes.Remove( this.treeList.FocusedNode );
			this.SetControls();
		}

		private void OnClearClick( object sender, EventArgs e ) {
			this.treeList.Nodes.Clear();
			this.SetControls();
		}

		private void OnUpClick( object sender, EventArgs e ) {
			// Up and Down swap only the value cells with the neighbouring row; keys stay where
			// they are.
			this.ModeNode( this.treeList.FocusedNode.PrevNode );
		}

		private void OnDownClick( object sender, EventArgs e ) {
			this.ModeNode( this.treeList.FocusedNode.NextNode );
		}

		/// <summary> 
		/// Замена значений узлов
		/// </summary>
		private void ModeNode( TreeListNode node ) {
			// Example: with rows (1, Red) and (2, Blue) and the second row focused, Up gives (1,
			// Blue) and (2, Red), and focus follows the value to the first row.
			object val = node.GetValue( this.colVal );
			node.SetValue( this.colVal, this.treeList.FocusedNode.GetValue( this.colVal ) );
			this.treeList.FocusedNode.SetValue( this.colVal, val );
			this.treeList.FocusedNode = node;
			this.SetControls();
		}
		#endregion

		/// <summary>
		/// Очистка используемых ресурсов.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Returning early when already disposed stops the toolbar and components from being
			// disposed a second time.
			if( this.IsDisposed ) {
				return ;
			}

			if( disposing ) {
				if( this.toolStrip != null ) {
					// The toolbar items are cleared and disposed before the base control is
					// disposed.
					qualenix.Services.Visual.ClearAndDispose( this.toolStrip );
				}
			}

			base.Dispose( disposing );

			if( disposing ) {
				if( this.components != null ) {
					this.components.Dispose();
				}
			}
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Each row holds a key cell and a value cell; ValueList reads and writes both columns.
		/// </summary>
		private DevExpress.XtraTreeList.TreeList treeList;
		private DevExpress.XtraTreeList.Columns.TreeListColumn colKey;
		private DevExpress.XtraTreeList.Columns.TreeListColumn colVal;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton tbAdd;
		private System.Windows.Forms.ToolStripButton tbRemove;
		private System.Windows.Forms.ToolStripButton tbClear;
		private System.Windows.Forms.ToolStripSeparator tsSeparator;
		private System.Windows.Forms.ToolStripButton tbUp;
		private System.Windows.Forms.ToolStripButton tbDown;

		/// <summary>
		/// Поддерживает работоспособность конструктора - не изменяйте
		/// содержимое следующих двух методов.
		/// </summary>
		private void InitializeComponent() {
			this.treeList = new DevExpress.XtraTreeList.TreeList();
			this.colKey = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.colVal = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.tbAdd = new System.Windows.Forms.ToolStripButton();
			this.tbRemove = new System.Windows.Forms.ToolStripButton();
			this.tbClear = new System.Windows.Forms.ToolStripButton();
			this.tsSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.tbUp = new System.Windows.Forms.ToolStripButton();
			this.tbDown = new System.Windows.Forms.ToolStripButton();
			((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
			this.toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeList
			// 
			this.treeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.colKey,
            this.colVal});
			this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeList.Location = new System.Drawing.Point(0, 25);
			this.treeList.Name = "treeList";
			this.treeList.OptionsNavigation.AutoFocusNewNode = true;
			this.treeList.OptionsBehavior.CloseEditorOnLostFocus = false;
			this.treeList.OptionsBehavior.KeepSelectedOnClick = false;
			this.treeList.OptionsMenu.EnableColumnMenu = false;
			this.treeList.OptionsMenu.EnableFooterMenu = false;
			this.treeList.OptionsView.ShowButtons = false;
			this.treeList.OptionsView.ShowIndicator = false;
			this.treeList.OptionsView.ShowRoot = false;
			this.treeList.Size = new System.Drawing.Size(308, 241);
			this.treeList.TabIndex = 0;
			this.treeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.OnTreeListFocusedNodeChanged);
			// 
			// colKey
			// 
			this.colKey.AppearanceHeader.Options.UseTextOptions = true;
			this.colKey.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.colKey.Caption = "Ключ";
			this.colKey.FieldName = "Ключ";
			this.colKey.Name = "colKey";
			this.colKey.OptionsColumn.AllowMove = false;
			this.colKey.OptionsColumn.AllowMoveToCustomizationForm = false;
			this.colKey.OptionsColumn.AllowSize = false;
			this.colKey.OptionsColumn.AllowSort = false;
			this.colKey.OptionsColumn.FixedWidth = false;
			this.colKey.OptionsColumn.ShowInCustomizationForm = false;
			this.colKey.Visible = true;
			this.colKey.VisibleIndex = 0;
			this.colKey.Width = 47;
			// 
			// colVal
			// 
			this.colVal.AppearanceHeader.Options.UseTextOptions = true;
			this.colVal.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.colVal.Caption = "Значение";
			this.colVal.FieldName = "Значение";
			this.colVal.Name = "colVal";
			this.colVal.OptionsColumn.AllowMove = false;
			this.colVal.OptionsColumn.AllowMoveToCustomizationForm = false;
			this.colVal.OptionsColumn.AllowSize = false;
			this.colVal.OptionsColumn.AllowSort = false;
			this.colVal.OptionsColumn.ShowInCustomizationForm = false;
			this.colVal.Visible = true;
			this.colVal.VisibleIndex = 1;
			this.colVal.Width = 243;
			// 
			// toolStrip
			// 
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbAdd,
            this.tbRemove,
            this.tbClear,
            this.tsSeparator,
            this.tbUp,
            this.tbDown});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip1";
			this.toolStrip.Size = new System.Drawing.Size(308, 25);
			this.toolStrip.TabIndex = 1;
			this.toolStrip.Text = "toolStrip1";
			// 
			// tbAdd
			// 
			this.tbAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbAdd.Image = ((System.Drawing.Image)(Images.getImage(16, new Icons[] {
                Icons.attribute})));
			this.tbAdd.ImageTransparentColor = System.Drawing.Color.White;
			this.tbAdd.Name = "tbAdd";
			this.tbAdd.Size = new System.Drawing.Size(23, 22);
			this.tbAdd.Text = "Добавить значение";
			this.tbAdd.Click += new System.EventHandler(this.OnAddClick);
			// 
			// tbRemove
			// 
			this.tbRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbRemove.Image = ((System.Drawing.Image)(Images.getImage(16, new Icons[] {
                Icons.attribute_not})));
			this.tbRemove.ImageTransparentColor = System.Drawing.Color.Olive;
			this.tbRemove.Name = "tbRemove";
			this.tbRemove.Size = new System.Drawing.Size(23, 22);
			this.tbRemove.Text = "Удалить значение";
			this.tbRemove.Click += new System.EventHandler(this.OnRemoveClick);
			// 
			// tbClear
			// 
			this.tbClear.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.tbClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbClear.Image = ((System.Drawing.Image)(Images.getImage(16, new Icons[] {
                Icons.application_icon})));
			this.tbClear.ImageTransparentColor = System.Drawing.Color.White;
			this.tbClear.Name = "tbClear";
			this.tbClear.Size = new System.Drawing.Size(23, 22);
			this.tbClear.Text = "Очистить список";
			this.tbClear.Click += new System.EventHandler(this.OnClearClick);
			// 
			// tsSeparator
			// 
			this.tsSeparator.Name = "tsSeparator";
			this.tsSeparator.Size = new System.Drawing.Size(6, 25);
			// 
			// tbUp
			// 
			this.tbUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbUp.Image = ((System.Drawing.Image)(Images.getImage(16, new Icons[] {
                Icons.class_bonus})));
			this.tbUp.ImageTransparentColor = System.Drawing.Color.Black;
			this.tbUp.Name = "tbUp";
			this.tbUp.Size = new System.Drawing.Size(23, 22);
			this.tbUp.Text = "Выше";
			this.tbUp.Click += new System.EventHandler(this.OnUpClick);
			// 
			// tbDown
			// 
			this.tbDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.tbDown.Image = ((System.Drawing.Image)(Images.getImage(16, new Icons[] {
                Icons.class_penalty})));
			this.tbDown.ImageTransparentColor = System.Drawing.Color.Black;
			this.tbDown.Name = "tbDown";
			this.tbDown.Size = new System.Drawing.Size(23, 22);
			this.tbDown.Text = "Ниже";
			this.tbDown.Click += new System.EventHandler(this.OnDownClick);
			// 
			// ValueListSourceControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.treeList);
			this.Controls.Add(this.toolStrip);
			this.Name = "ValueListSourceControl";
			((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
