/*
 * Provides a combo box editor that lays out its text like a multi-line memo.
 * RepositoryItemMemoComboBox holds the WordWrap, ScrollBars and LinesCount settings, raises a
 * properties-changed notification when one of them changes, and registers the editor with its own
 * view info and painter. MemoComboBoxViewInfo reads those settings to choose text options, sets
 * the inner text box inside the border, and reports a preferred height through IHeightAdaptable so
 * a host can size a row to the text or to a fixed line count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Accessibility;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using qualenix;

namespace DevExpress.XtraEditors.ViewInfo {
	public class MemoComboBoxViewInfo : ComboBoxViewInfo, IHeightAdaptable {
		/// <summary>
		/// Created lazily and shared by all instances: top-left aligned, wrapped and untrimmed.
		/// </summary>
		static DevExpress.Utils.TextOptions defaultMemoTextOptions;
		static DevExpress.Utils.TextOptions DefaultMemoTextOptions {
			get {
				if(defaultMemoTextOptions == null)
					defaultMemoTextOptions = new DevExpress.Utils.TextOptions(DevExpress.Utils.HorzAlignment.Near, DevExpress.Utils.VertAlignment.Top, DevExpress.Utils.WordWrap.Wrap, DevExpress.Utils.Trimming.None);
				return defaultMemoTextOptions;
			}
		}
		public override DevExpress.Utils.TextOptions DefaultTextOptions {
			get {
				// Wrapping is turned off only when the editor sits in a grid cell with horizontal
				// scrolling enabled; a new options object is built for that case on each call.
				if(OwnerEdit != null && OwnerEdit.InplaceType == DevExpress.XtraEditors.Controls.InplaceType.Grid) {
					if(Item.ScrollBars == ScrollBars.Horizontal || Item.ScrollBars == ScrollBars.Both) {
						return new DevExpress.Utils.TextOptions(DevExpress.Utils.HorzAlignment.Near, DevExpress.Utils.VertAlignment.Top, DevExpress.Utils.WordWrap.NoWrap, DevExpress.Utils.Trimming.None);
					}
				}
				return DefaultMemoTextOptions;
			}
		}
		public RepositoryItemMemoComboBox Item { get { return base.Item as RepositoryItemMemoComboBox; } }
		private Rectangle memoBounds;
		public Rectangle MemoBounds { get { return memoBounds; } }
		public override void Reset() {
			memoBounds = Rectangle.Empty;
			base.Reset();
		}
		public MemoComboBoxViewInfo(RepositoryItem item) : base(item) {}
		protected override void CalcContentRect(Rectangle bounds) {
			base.CalcContentRect(bounds);
			// The text box and memo bounds both start from the content rectangle.
			this.fMaskBoxRect = this.memoBounds = this.ContentRect;
			// Without a border nothing is inset, and memoBounds is left empty.
			if(this.BorderPainter is EmptyBorderPainter) {
				memoBounds = Rectangle.Empty;
				return;
			}
			fMaskBoxRect.Inflate(-1, -1);
		}
		#region IHeightAdaptable Members
		int IHeightAdaptable.CalcHeight(DevExpress.Utils.Drawing.GraphicsCache cache, int width) {
			BorderObjectInfoArgs info = new BorderObjectInfoArgs(cache);
			// Measures against a nominal box 100 px high, so 100 minus the client bottom gives the
			// space the border takes below the text.
			info.Bounds = new Rectangle(0, 0, width, 100);
			Rectangle rect = BorderPainter.GetObjectClientRectangle(info);
			if(!(BorderPainter is EmptyBorderPainter))
				rect.Inflate(-1, -1);
			string toMeasure = string.Empty;
			if(Item.LinesCount == 0) {
				toMeasure = this.DisplayText;
				if(!string.IsNullOrEmpty(toMeasure)) {
					char last = toMeasure[toMeasure.Length - 1];
					// A trailing line break gets an extra "W" so that the empty last line counts
					// toward the measured height.
					if(last == '\r' || last == '\n')
						toMeasure += "W";
				}
			}
			int minHeight = CalcTextSizeCore(cache, toMeasure, rect.Width).Height + 1;
			// With a fixed line count, the one-line height measured for the empty string is
			// multiplied. For example, 14 × 3 gives 42.
			if(Item.LinesCount != 0)
				minHeight *= Item.LinesCount;
			// Adds back the border space. For example, with a client bottom of 98 after the inset
			// and text 13 px high: (13 + 1) + 100 − 98 + 1 = 17.
			return minHeight + 100 - rect.Bottom + 1;
		}
		#endregion
	}

}

namespace DevExpress.XtraEditors.Repository {
	/// <summary>
	/// The attribute names the static Register method for registering this item type.
	/// </summary>
	[DevExpress.XtraEditors.Registrator.UserRepositoryItem("Register")]
	public class RepositoryItemMemoComboBox : RepositoryItemComboBox {
		private const string EDITOR_NAME = "MemoComboBoxEdit";
		private bool _wordWrap;
		private int _linesCount;
		private ScrollBars _scrollBars;
		static RepositoryItemMemoComboBox() {
			Register();
		}
		/// <summary>
		/// Defaults: size to the text (0 lines), wrap on, vertical scroll bar.
		/// </summary>
		public RepositoryItemMemoComboBox() {
			_linesCount = 0;
			_wordWrap = true;
			_scrollBars = ScrollBars.Vertical;
		}
		public override string EditorTypeName {
			get { return EDITOR_NAME; }
		}
		public bool WordWrap {
			get { return _wordWrap; }
			set {
				if(WordWrap == value) return;
				_wordWrap = value;
				OnPropertiesChanged();
			}
		}
		public ScrollBars ScrollBars {
			get { return _scrollBars; }
			set {
				if(ScrollBars == value) return;
				_scrollBars = value;
				OnPropertiesChanged();
			}
		}
		public int LinesCount {
			get { return _linesCount; }
			set {
				// Any value below 1 is stored as 0, which means the height follows the text
				// instead of a line count.
				if(value < 1) value = 0;
				if(LinesCount == value) return;
				_linesCount = value;
				OnPropertiesChanged();
			}
		}
		public static void Register() {
			Type editorType = typeof(DevExpress.XtraEditors.MemoComboBoxEdit),
				repositoryItemType = typeof(DevExpress.XtraEditors.Repository.RepositoryItemMemoComboBox),
				viewInfoType = typeof(DevExpress.XtraEditors.ViewInfo.MemoComboBoxViewInfo),
				accessibleType = typeof(DevExpress.Accessibility.ButtonEditAccessible);
			// Registration ties the name to MemoComboBoxEdit, this item, MemoComboBoxViewInfo and
			// MemoComboBoxPainter.
			MemoComboBoxPainter painter = new MemoComboBoxPainter();

			EditorClassInfo info = new EditorClassInfo(EDITOR_NAME, editorType, repositoryItemType, viewInfoType, painter, true, null, accessibleType);
			EditorRegistrationInfo.Default.Editors.Add(info);
		}
	}
}
