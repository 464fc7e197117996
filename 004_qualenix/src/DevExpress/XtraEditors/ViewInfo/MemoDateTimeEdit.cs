/*
 * Gives a date editor memo-style text layout and height measurement. RepositoryItemMemoDateTime
 * extends the date-edit properties with WordWrap, ScrollBars and LinesCount; it re-raises property
 * changes and registers the editor under "MemoDateTimeEdit". MemoDateTimeViewInfo uses those
 * settings for the default text options and the inner text box bounds, and implements
 * IHeightAdaptable so that a host can ask how tall the editor must be for a given width.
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
	public class MemoDateTimeViewInfo : DateEditViewInfo, IHeightAdaptable {
		/// <summary>
		/// A single top-left, wrapping, untrimmed options instance, built on first access and
		/// reused afterwards.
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
				// Only a grid-hosted editor whose ScrollBars include a horizontal bar gets
				// non-wrapping options.
				if(OwnerEdit != null && OwnerEdit.InplaceType == DevExpress.XtraEditors.Controls.InplaceType.Grid) {
					if(Item.ScrollBars == ScrollBars.Horizontal || Item.ScrollBars == ScrollBars.Both) {
						return new DevExpress.Utils.TextOptions(DevExpress.Utils.HorzAlignment.Near, DevExpress.Utils.VertAlignment.Top, DevExpress.Utils.WordWrap.NoWrap, DevExpress.Utils.Trimming.None);
					}
				}
				return DefaultMemoTextOptions;
			}
		}
		public RepositoryItemMemoDateTime Item { get { return base.Item as RepositoryItemMemoDateTime; } }
		private Rectangle memoBounds;
		public Rectangle MemoBounds { get { return memoBounds; } }
		public override void Reset() {
			memoBounds = Rectangle.Empty;
			base.Reset();
		}
		public MemoDateTimeViewInfo(RepositoryItem item) : base(item) {}
		protected override void CalcContentRect(Rectangle bounds) {
			base.CalcContentRect(bounds);
			// The content rectangle is the starting point for both the text box and the memo
			// bounds.
			this.fMaskBoxRect = this.memoBounds = this.ContentRect;
			if(this.BorderPainter is EmptyBorderPainter) {
				memoBounds = Rectangle.Empty;
				return;
			}
			// With a visible border, the text box shrinks by one pixel on each side.
			fMaskBoxRect.Inflate(-1, -1);
		}
		#region IHeightAdaptable Members
		int IHeightAdaptable.CalcHeight(DevExpress.Utils.Drawing.GraphicsCache cache, int width) {
			BorderObjectInfoArgs info = new BorderObjectInfoArgs(cache);
			// The height of 100 is only a reference; the unused space below the client area is
			// recovered at the end.
			info.Bounds = new Rectangle(0, 0, width, 100);
			Rectangle rect = BorderPainter.GetObjectClientRectangle(info);
			if(!(BorderPainter is EmptyBorderPainter))
				rect.Inflate(-1, -1);
			string toMeasure = string.Empty;
			// Text is measured only in size-to-text mode; with a fixed line count an empty string
			// is measured for a single line.
			if(Item.LinesCount == 0) {
				toMeasure = this.DisplayText;
				if(!string.IsNullOrEmpty(toMeasure)) {
					char last = toMeasure[toMeasure.Length - 1];
					// A trailing line break is followed by a "W" so that the empty final line is
					// included in the measurement.
					if(last == '\r' || last == '\n')
						toMeasure += "W";
				}
			}
			int minHeight = CalcTextSizeCore(cache, toMeasure, rect.Width).Height + 1;
			if(Item.LinesCount != 0)
				minHeight *= Item.LinesCount;
			// Example: a line height of 15 gives 16; with LinesCount 2 that becomes 32, and with a
			// client bottom of 97 the result is 32 + 100 − 97 + 1 = 36.
			return minHeight + 100 - rect.Bottom + 1;
		}
		#endregion
	}

}

namespace DevExpress.XtraEditors.Repository {
	/// <summary>
	/// Marks Register as the registration method for this repository item.
	/// </summary>
	[DevExpress.XtraEditors.Registrator.UserRepositoryItem("Register")]
	public class RepositoryItemMemoDateTime : RepositoryItemDateEdit {
		private bool _wordWrap;
		private ScrollBars _scrollBars;
		private int _linesCount;
		private const string EDITOR_NAME = "MemoDateTimeEdit";

		static RepositoryItemMemoDateTime() {
			Register();
		}
		/// <summary>
		/// New items size to the text, wrap lines and show a vertical scroll bar.
		/// </summary>
		public RepositoryItemMemoDateTime() {
			_linesCount = 0;
			_wordWrap = true;
			_scrollBars = ScrollBars.Vertical;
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
				// Zero and negative values both become 0, the size-to-text mode.
				if(value < 1) value = 0;
				if(LinesCount == value) return;
				_linesCount = value;
				OnPropertiesChanged();
			}
		}
		public static void Register() {
			Type editorType = typeof(DevExpress.XtraEditors.MemoDateTimeEdit),
				repositoryItemType = typeof(DevExpress.XtraEditors.Repository.RepositoryItemMemoDateTime),
				viewInfoType = typeof(DevExpress.XtraEditors.ViewInfo.MemoDateTimeViewInfo),
				accessibleType = typeof(DevExpress.Accessibility.ButtonEditAccessible);
			// Registers MemoDateTimeEdit with this item, MemoDateTimeViewInfo and
			// MemoDateTimePainter.
			MemoDateTimePainter painter = new MemoDateTimePainter();

			EditorClassInfo info = new EditorClassInfo(EDITOR_NAME, editorType, repositoryItemType, viewInfoType, painter, true, null, accessibleType);
			EditorRegistrationInfo.Default.Editors.Add(info);
		}
		public override string EditorTypeName {
			get { return EDITOR_NAME; }
		}
	}
}
