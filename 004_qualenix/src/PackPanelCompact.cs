/*
 * A WinForms and DevExpress panel for choosing a pack value for a Class: either a date period or a
 * plain value. The user can step to neighbouring values with arrow buttons or pick from a nested
 * drop-down menu. The constructor adds the panel to its parent, takes its position there as an
 * index, subscribes to the Class and calls InitPanel. InitPanel loads the selection saved in the
 * "Pack" INI under Class.Id and that index, reads the values through Class.GetPacks and derives
 * year, quarter, month and day lists for the PackMode. Menu choices go through SelectPack, which
 * sets PackName, then PackMask (saving the name and raising OnChangePack), and then SetControls
 * updates the arrows. Arrow clicks change the caption at once and defer SelectPack through a 400
 * ms timer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Linq;
using qualenix.Services;

namespace qualenix
{
	/// <summary>
	/// The middle button shows the current caption and opens a menu built on each click; "&lt;" and
	/// "&gt;" step through neighbours at the same level. The parsers below expect names such as
	/// "yyyy", "yyyy-MM", "yyyy-MM-dd", "yyyy-Qn" or "yyyy-Pn", optionally ending in "*", with ";"
	/// joining the start and end of a range. "*" means everything and "pack" marks values shown as
	/// "?".
	/// </summary>
	public class PackPanelCompact : UserControl
	{
		#region ===  Константы  ====================================================

		/// <summary>
		/// Above this many non-date values, FillFieldPack groups the menu by first character
		/// instead of listing each value.
		/// </summary>
		private const int CountPacksForSplit = 30;

		#endregion ======================================================================

		#region ===  Поля  ==============================================================

		/// <summary>
		/// Set by GetPackValues when any value read is "pack" or empty; the fill methods then add a
		/// "?" entry tagged "pack".
		/// </summary>
		private bool _errorValue;
		/// <summary>
		/// This panel's position among its parent's controls. It picks the '#'-separated part of
		/// each value in GetPackValues and forms the persistence key Class.Id.index.
		/// </summary>
		private int _index;
		/// <summary>
		/// Lets InitPanel replace a saved "*" with the first available value only on the first
		/// load.
		/// </summary>
		private bool _firstRun = true;
		/// <summary>
		/// Shared by all panels and created lazily through PackIni.
		/// </summary>
		private static INI _packIni;
		/// <summary>
		/// The list the arrow buttons walk through. SetControls points it at one of the level lists
		/// or at _packs, so it refers to those lists and holds no items of its own.
		/// </summary>
		private List<string> _currentPacks = new List<string>();
		private List<string> _days = new List<string>();
		/// <summary>
		/// Position of PackName within _currentPacks, recomputed by SetControls; NextValue combines
		/// it with _step.
		/// </summary>
		private int _indexElement = -1;
		private List<string> _months = new List<string>();
		/// <summary>
		/// All values from GetPackValues, distinct and sorted; the level lists are derived from it.
		/// </summary>
		private List<string> _packs;
		private string _packMask;
		private string _packName;
		private List<string> _quarts = new List<string>();
		private Timer _timer;
		/// <summary>
		/// Set to -1 or +1 by the arrow handlers just before NextValue runs.
		/// </summary>
		private int _step;
		private List<string> _years = new List<string>();

		#endregion ======================================================================

		#region ===  Свойства  ==========================================================

		/// <summary>
		/// Start of the selected period, built from FirstYear, FirstMonth and FirstDay; it prefills
		/// the period dialog.
		/// </summary>
		public DateTime BeginDateTime
		{
			get { return new DateTime(FirstYear, FirstMonth, FirstDay); }
		}

		public Class Class { get; set; }

		/// <summary>
		/// End of the selected period; LastDay falls back to the month length, so "2024-02" ends on
		/// 29 February 2024.
		/// </summary>
		public DateTime EndDateTime
		{
			get { return new DateTime(LastYear, LastMonth, LastDay); }
		}

		/// <summary>
		/// Day on which the range starts. When the first ';' segment holds a full date, it is taken
		/// from chars 8–9. Otherwise it comes from the last value in _packs that starts with
		/// FirstYear, a dash and FirstMonth as plain digits. A failed parse or no match gives 0,
		/// which becomes 1.
		/// </summary>
		private int FirstDay
		{
			get
			{
				string valuePackName = PackName.Split(';')[0];
				int firstDay = 0;

				if(valuePackName.Length >= 10)
				{
					int.TryParse(valuePackName.Substring(8, 2), out firstDay);
				}
				else
				{
					string firstBeginDate = FirstYear.ToString(CultureInfo.InvariantCulture) +
											"-" +
											FirstMonth.ToString(CultureInfo.InvariantCulture);
					foreach(string item in _packs)
					{
						if(item.Length >= 10 &&
							item.StartsWith(firstBeginDate))
						{
							int.TryParse(item.Substring(8, 2), out firstDay);
						}
					}
				}
				return firstDay == 0 ? 1 : firstDay;
			}
		}

		/// <summary>
		/// Month on which the range starts, from the first ';' segment. Length 1 ("*") or 4 (a year
		/// or "pack") gives January. For a quarter, the digit at index 6 maps to the quarter's
		/// first month: "2023-Q3" gives (3-1)*3+1 = 7. With P the step is six, so "2023-P2" gives
		/// 7. Otherwise chars 5–6 are the month. If none of these applies, the smallest month among
		/// values of FirstYear is used, or 1.
		/// </summary>
		private int FirstMonth
		{
			get
			{
				int intValue;
				string valuePackName = PackName.Split(';')[0];
				if(valuePackName.Length == 1 || valuePackName.Length == 4)
				{
					return 1;
				}

				if(valuePackName.Length >= 7)
				{
					if(valuePackName.IndexOf('Q') >= 0 &&
						int.TryParse(valuePackName[6].ToString(), out intValue))
					{
						return ((intValue - 1) * 3) + 1;
					}
					if(valuePackName.IndexOf('P') >= 0 &&
						int.TryParse(valuePackName[6].ToString(), out intValue))
					{
						return ((intValue - 1) * 6) + 1;
					}

					if(int.TryParse(valuePackName.Substring(5, 2), out intValue))
					{
						return intValue;
					}
				}

				string firstYearText = FirstYear.ToString(CultureInfo.InvariantCulture);
				int firstMonth = 0;
				foreach(string item in _packs)
				{
					if(item.Length >= 7 &&
						item.StartsWith(firstYearText) &&
						int.TryParse(item.Substring(5, 2), out intValue))
					{
						if(firstMonth == 0 || firstMonth > intValue)
						{
							firstMonth = intValue;
						}
					}
				}
				return firstMonth == 0 ? 1 : firstMonth;
			}
		}

		/// <summary>
		/// Year on which the range starts. For "*" and "pack" it is the current year; otherwise it
		/// is the earliest year in _packs, not a year read from PackName. If _packs has no numeric
		/// year, it also falls back to the current year.
		/// </summary>
		private int FirstYear
		{
			get
			{
				int year = 0;
				string valuePackName = PackName.Split(';')[0];
				if(valuePackName == "*" || valuePackName == "pack")
				{
					year = DateTime.Now.Year;
				}
				else
				{
					foreach(string item in _packs)
					{
						int firstYear;
						if(item.Length >= 4 &&
							int.TryParse(item.Substring(0, 4), out firstYear))
						{
							if(year == 0 || year > firstYear)
							{
								year = firstYear;
							}
						}
					}
				}
				if(year == 0)
				{
					year = DateTime.Now.Year;
				}
				return year;
			}
		}

		/// <summary>
		/// Day on which the range ends, from the last ';' segment. It is chars 8–9 when the segment
		/// holds a full date; otherwise it is the last day of LastMonth in LastYear, e.g. 30 for
		/// "2023-Q2" (month 6).
		/// </summary>
		private int LastDay
		{
			get
			{
				string[] packNameParts = PackName.Split(';');
				string endPeriod = packNameParts[packNameParts.Length - 1];
				if(endPeriod.Length < 10)
				{
					return DateTime.DaysInMonth(LastYear, LastMonth);
				}

				int lastDay;
				int.TryParse(endPeriod.Substring(8, 2), out lastDay);
				if(lastDay != 0)
				{
					return lastDay;
				}
				return DateTime.DaysInMonth(LastYear, LastMonth);
			}
		}

		/// <summary>
		/// Month on which the range ends. Segments shorter than 7 characters end in December. Chars
		/// 5–6 are tried first, so "2023-05*" gives 5. For "2023-Q2" that parse fails, and the
		/// digit at index 6 is scaled to the last month of the quarter, 2*3 = 6, or of the P
		/// period, n*6.
		/// </summary>
		private int LastMonth
		{
			get
			{
				string[] packNameParts = PackName.Split(';');
				string endPeriod = packNameParts[packNameParts.Length - 1];
				if(endPeriod.Length < 7)
				{
					return 12;
				}

				int intValue;
				if(int.TryParse(endPeriod.Substring(5, 2), out intValue))
				{
					return intValue;
				}
				if(!int.TryParse(endPeriod[6].ToString(), out intValue))
				{
					return 12;
				}
				if(endPeriod.IndexOf('Q') >= 0)
				{
					return intValue * 3;
				}
				if(endPeriod.IndexOf('P') >= 0)
				{
					return intValue * 6;
				}
				return 12;
			}
		}

		/// <summary>
		/// Year on which the range ends: the first four characters of the last ';' segment. Names
		/// shorter than four characters, such as "*" or "?", reuse FirstYear. An unparsable year,
		/// as in "pack", becomes the current year.
		/// </summary>
		private int LastYear
		{
			get
			{
				if(PackName.Length < 4)
				{
					return FirstYear;
				}
				string[] packNameParts = PackName.Split(';');
				int lastYear;
				int.TryParse(packNameParts[packNameParts.Length - 1].Substring(0, 4), out lastYear);
				lastYear = lastYear == 0 ? DateTime.Now.Year : lastYear;
				return lastYear;
			}
		}

		public Pack Pack { get; set; }
		/// <summary>
		/// Assigning a mask saves PackName in the INI under Class.Id.index and then raises
		/// OnChangePack with PackName. Both steps need Class and an already updated PackName, so
		/// callers set PackName first.
		/// </summary>
		public string PackMask
		{
			get { return _packMask; }
			set
			{
				_packMask = value;
				PackIni.Set(String.Format("{0}.{1}", Class.Id, _index.ToString(CultureInfo.InvariantCulture)), PackName);
				// Copying the delegate to a local before the null check means the invocation uses
				// the handlers that were present at the check.
				var changePack = OnChangePack;
				if(changePack != null)
					changePack(this, PackName);
			}
		}

		public string PackName
		{
			get { return _packName; }
			set { _packName = value; }
		}

		/// <summary>
		/// Created on first use and shared by every panel. Dispose releases it and clears the
		/// field, so the next access creates a new instance.
		/// </summary>
		private static INI PackIni
		{
			get { return _packIni ?? (_packIni = new INI("Pack")); }
		}

		public string UserMask { get; set; }

		/// <summary>
		/// Created on first use with a 400 ms interval. OnTimerTick stops it, so each start yields
		/// one tick.
		/// </summary>
		private Timer Timer
		{
			get
			{
				if(_timer != null)
				{
					return _timer;
				}
				_timer = new Timer { Interval = 400 };
				_timer.Tick += OnTimerTick;
				return _timer;
			}
		}

		#endregion ======================================================================

		#region ===  Конструктор   =====================================================

		public PackPanelCompact()
		{
			InitializeComponent();
			// Docks to the right edge of the parent.
			Dock = DockStyle.Right;
		}

		public PackPanelCompact(Control parent, Pack pack)
			: this()
		{
			// The panel joins the parent before GetIndexPack runs, because the index is its
			// position among the parent's controls. A missing or hidden pack leaves an empty panel
			// with no handlers and no selection.
			parent.Controls.Add(this);

			if(pack == null || pack.Hide)
			{
				return;
			}

			Pack = pack;
			_index = GetIndexPack();
			Class = Pack.Class;

			if(Class != null)
			{
				// Init, called from InitPanel, removes this handler before adding it again, so it
				// stays attached only once.
				Class.OnPackChange += Class_OnPackChange;
			}
			// Loads the saved name and the value lists first, since GetMask works from the name
			// InitPanel sets.
			InitPanel(String.Empty);
			PackMask = GetMask(PackName);
		}

		#endregion ======================================================================

		#region ===  Методы  ============================================================

		/// <summary>
		/// The IsDisposed check makes repeated calls return at once. Timer, lists, menu, buttons
		/// and Class handlers are released after the base call. Releasing the shared static INI
		/// means other panels get a new instance through PackIni on their next access.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(IsDisposed)
			{
				return;
			}

			base.Dispose(disposing);
			Services.Visual.ClearBeforeBase(this);

			if(_timer != null)
			{
				_timer.Stop();
				_timer.Dispose();
				_timer = null;
			}

			if(_currentPacks != null)
			{
				_currentPacks.Clear();
				_currentPacks = null;
			}
			if(_days != null)
			{
				_days.Clear();
				_days = null;
			}
			if(_months != null)
			{
				_months.Clear();
				_months = null;
			}
			if(_packs != null)
			{
				_packs.Clear();
				_packs = null;
			}
			if(_quarts != null)
			{
				_quarts.Clear();
				_quarts = null;
			}
			if(_years != null)
			{
				_years.Clear();
				_years = null;
			}
			if(cmsDropDownMenu != null)
			{
				Services.Visual.ClearAndDispose(cmsDropDownMenu);
				cmsDropDownMenu = null;
			}
			if(sbtnLeft != null)
			{
				Services.Visual.ClearAndDispose(sbtnLeft);
				sbtnLeft = null;
			}
			if(sbtnRight != null)
			{
				Services.Visual.ClearAndDispose(sbtnRight);
				sbtnRight = null;
			}
			if(sbtnList != null)
			{
				Services.Visual.ClearAndDispose(sbtnList);
				sbtnList = null;
			}
			if(Class != null)
			{
				Class.OnPackChange -= Class_OnPackChange;
				Class.RemoteEvent -= Class_RemoteEvent;
				Class = null;
			}
			Pack = null;
			if(_packIni != null)
			{
				_packIni.Dispose();
				_packIni = null;
			}
			OnChangePack = null;
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			Services.Visual.ClearAfterBase(this);
		}

		/// <summary>
		/// Remote events only refresh the arrow buttons; the lists and the caption stay as they
		/// are.
		/// </summary>
		private void Class_RemoteEvent(Item sender)
		{
			SetControls();
		}

		/// <summary>
		/// Rebuilds the panel from the saved selection and fresh values when the Class reports a
		/// pack change.
		/// </summary>
		private void Class_OnPackChange(string pack, PackEventEnum packEvent)
		{
			Init(Pack);
			InitPanel(pack);
		}

		/// <summary>
		/// The tag carries the pack name that tsmi_Click passes to SelectPack.
		/// </summary>
		private ToolStripMenuItem CreateToolStripMenuItem(string text, string tag, EventHandler eventHandlerClick)
		{
			var result = new ToolStripMenuItem(text) {Tag = tag};
			result.Click += eventHandlerClick;
			return result;
		}

		/// <summary>
		/// Adds a top entry for today at the mode's granularity, followed by a separator; e.g. a
		/// February date gives tag "2024-Q1" in quarter mode. The month tag has no "*". Any other
		/// mode adds an item with empty text and tag.
		/// </summary>
		private void CreateDateMenuColumnHeader(ToolStripItemCollection items)
		{
			string text = String.Empty;
			string tag = String.Empty;
			switch(Pack.PackMode)
			{
				case PackMode.Day:
					text = "Текущий день (" + GetCaptionDay(DateTime.Now.ToString("yyyy-MM-dd")) + ")";
					tag = DateTime.Now.ToString("yyyy-MM-dd");
					break;
				case PackMode.Month:
					text = "Текущий месяц (" + GetCaptionMonth(DateTime.Now.ToString("yyyy-MM")) + ")";
					tag = DateTime.Now.ToString("yyyy-MM");
					break;
				case PackMode.Quart:
					text = "Текущий квартал (" + GetCaptionQuart(DateTime.Now.ToString("yyyy-MM-dd")) + ")";
					tag = DateToQuart(DateTime.Now.ToString("yyyy-MM-dd"));
					break;
				case PackMode.Year:
					text = "Текущий год (" + GetCaptionYear(DateTime.Now.ToString("yyyy")) + ")";
					tag = DateTime.Now.ToString("yyyy");
					break;
			}
			var currentDate = CreateToolStripMenuItem(text, tag, tsmi_Click);
			items.Add(currentDate);
			items.Add(Menus.CreateSeparator());
		}

		/// <summary>
		/// Maps a date text to its quarter by the month ranges 1–3, 4–6, 7–9 and 10–12, so
		/// "2023-05-17" gives "2023-Q2". Text already in "yyyy-Qn" form is returned upper-cased.
		/// Null, short text or a non-numeric month gives an empty string.
		/// </summary>
		private string DateToQuart(string dateText)
		{
			if(dateText == null || dateText.Length < 7)
			{
				return "";
			}
			dateText = dateText.ToUpper();
			if(dateText.Length == 7 &&
				dateText.IndexOf("Q", StringComparison.CurrentCultureIgnoreCase) == 5)
			{
				return dateText;
			}
			int month;
			if(!int.TryParse(dateText.Substring(5, 2), out month))
			{
				return "";
			}
			else if(month < 4)
			{
				month = 1;
			}
			else if(month < 7)
			{
				month = 2;
			}
			else if(month < 10)
			{
				month = 3;
			}
			else
			{
				month = 4;
			}
			return String.Format("{0}-Q{1}",
								 dateText.Substring(0, 4),
								 month.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Rebuilds the menu for date packs; each level's fill method first builds the levels above
		/// it.
		/// </summary>
		private void FillContextMenuDateValues()
		{
			cmsDropDownMenu.Items.Clear();

			CreateDateMenuColumnHeader(cmsDropDownMenu.Items);
			switch(Pack.PackMode)
			{
				case PackMode.Day:
					FillContextMenuDays(_days);
					break;
				case PackMode.Month:
					FillContextMenuMonths(_months);
					break;
				case PackMode.Quart:
					FillContextMenuQuarts(_quarts);
					break;
				case PackMode.Year:
					FillContextMenuYears(_years);
					break;
			}
		}

		/// <summary>
		/// Builds the menu for non-date packs from freshly read values and always ends with a
		/// separator and an "Все" entry tagged "*".
		/// </summary>
		private void FillContextMenuNotDateValues()
		{
			cmsDropDownMenu.Items.Clear();

			List<string> packValues = GetPackValues();

			switch(Pack.PackMode)
			{
				case PackMode.SplitBySong: // Будет работать только для символьных полей!!!
					FillAlphaPackValues(packValues);
					break;
				case PackMode.User:
					FillFieldPack(packValues);
					break;
			}

			cmsDropDownMenu.Items.Add(Menus.CreateSeparator());
			cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("Все", "*", tsmi_Click));
		}

		/// <summary>
		/// Adds one entry per value, tagged with the value plus "*", with the count from
		/// Class.GetPackObjectCount in parentheses.
		/// </summary>
		private void FillAlphaPackValues(IEnumerable<string> packValues)
		{
			foreach(string pack in packValues)
			{
				if(String.IsNullOrEmpty(pack))
				{
					continue;
				}
				int count = Class.GetPackObjectCount(String.Format("{0}*", pack), "*");
				var sub = CreateToolStripMenuItem(String.Concat(pack, " (", count, ")"), 
					String.Format("{0}*", pack),
					tsmi_Click);
				cmsDropDownMenu.Items.Add(sub);
			}
			if(_errorValue)
			{
				cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("? (" + Class.GetPackObjectCount("pack*") + ")", 
					"pack",
					tsmi_Click));
			}
		}

		/// <summary>
		/// With more than CountPacksForSplit values, one entry is added per distinct first
		/// character, with its count. Each gets an empty placeholder child so it shows as a
		/// submenu, and FillToolStripMenuItem fills it on hover. Shorter lists show each value,
		/// tagged by itself.
		/// </summary>
		private void FillFieldPack(List<string> packValues)
		{
			if(packValues.Count > CountPacksForSplit)
			{
				var groups = new List<char>();
				// GetPackValues drops empty values, so pack[0] exists for every value here.
				foreach(var pack in packValues)
				{
					if(!groups.Contains(pack[0]))
					{
						groups.Add(pack[0]);
					}
				}
				foreach(var group in groups)
				{
					int count = Class.GetPackObjectCount(String.Format("{0}*", group),UserMask);
					ToolStripMenuItem item = CreateToolStripMenuItem(String.Concat(group, " (", count, ")"), 
						String.Format("{0}*", group),
						tsmi_Click);
					cmsDropDownMenu.Items.Add(item);
					item.MouseHover += newToolStripMenuItem_MouseHover;
					item.DropDown.MaximumSize = new Size(500, 500);
					// The empty item only makes the drop-down arrow appear until hovering fills in
					// the real children.
					item.DropDown.Items.Add("");
				}
			}
			else
			{
				foreach(string pack in packValues)
				{
					if(String.IsNullOrEmpty(pack))
					{
						continue;
					}
					var sub = CreateToolStripMenuItem(pack, pack, tsmi_Click);
					cmsDropDownMenu.Items.Add(sub);
				}
			}
			if(_errorValue)
			{
				cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("? (" + Class.GetPackObjectCount("pack*") + ")", 
					"pack",
					tsmi_Click));
			}
		}

		/// <summary>
		/// Adds days under their month items. Months, quarters and years are built first and found
		/// by tag: year "yyyy*", quarter from DateToQuart, month "yyyy-MM*". A day whose parent
		/// item is missing is skipped.
		/// </summary>
		private void FillContextMenuDays(IEnumerable<string> days)
		{
			FillContextMenuMonths(_months);
			foreach(string day in days)
			{
				if(String.IsNullOrEmpty(day))
				{
					continue;
				}
				ToolStripMenuItem itemYear = FindToolStripItem(cmsDropDownMenu.Items,
					day.Substring(0, 4) + "*");
				if(itemYear != null)
				{
					ToolStripMenuItem itemQuart = FindToolStripItem(itemYear.DropDown.Items,
						DateToQuart(day));
					if(itemQuart != null)
					{
						ToolStripMenuItem itemMonth = FindToolStripItem(itemQuart.DropDown.Items,
							GetTagMonth(day.Substring(0, 7)));
						if(itemMonth != null)
						{
							itemMonth.DropDown.Items.Add(CreateToolStripMenuItem(GetCaptionDay(day), 
								day, 
								tsmi_Click));
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds quarters and years first, then adds each month under its quarter within its year,
		/// tagged "yyyy-MM*"; months without a parent item are skipped.
		/// </summary>
		private void FillContextMenuMonths(IEnumerable<string> months)
		{
			FillContextMenuQuarts(_quarts);
			foreach(string month in months)
			{
				if(String.IsNullOrEmpty(month))
				{
					continue;
				}
				ToolStripMenuItem itemYear = FindToolStripItem(cmsDropDownMenu.Items,
					month.Substring(0, 4) + "*");
				if(itemYear != null)
				{
					ToolStripMenuItem itemQuart = FindToolStripItem(itemYear.DropDown.Items,
						DateToQuart(month));
					if(itemQuart != null)
					{
						itemQuart.DropDown.Items.Add(CreateToolStripMenuItem(GetCaptionMonth(month),
							GetTagMonth(month),
							tsmi_Click));
					}
				}
			}
		}

		/// <summary>
		/// Adds each quarter, with its tag upper-cased, under the year item tagged "yyyy*";
		/// quarters with no year item are dropped.
		/// </summary>
		private void FillContextMenuQuarts(IEnumerable<string> quarts)
		{
			FillContextMenuYears(_years);
			foreach(string quart in quarts)
			{
				string year = quart.Substring(0, 4);
				ToolStripMenuItem item = FindToolStripItem(cmsDropDownMenu.Items,
					year + "*");
				if(item != null)
				{
					item.DropDown.Items.Add(CreateToolStripMenuItem(GetCaptionQuart(quart), quart.ToUpper(), tsmi_Click));
				}
			}
		}

		/// <summary>
		/// Builds the root level: years newest first, tagged "yyyy*", then "?" when error values
		/// exist, a separator, "Весь период" tagged "*", and "Выбрать период", which opens the
		/// interval dialog. Lower levels nest under the year items, so these trailing entries stay
		/// at the end.
		/// </summary>
		private void FillContextMenuYears(List<string> years)
		{
			// Sorts into a new list; the field passed in keeps its own order.
			years = years.OrderByDescending(x => x).ToList();
			foreach(string year in years)
			{
				cmsDropDownMenu.Items.Add(CreateToolStripMenuItem(GetCaptionYear(year), 
					year + "*", 
					tsmi_Click));
			}

			if(_errorValue)
			{
				cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("?",
					"pack",
					tsmi_Click));
			}

			cmsDropDownMenu.Items.Add(Menus.CreateSeparator());
			cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("Весь период",
					"*",
					tsmi_Click));
			cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("Выбрать период",
					"",
					tsmi_ShowIntervalDialogClick));
		}

		/// <summary>
		/// Fills a group submenu when hovered. The group's tag without its last character, the "*",
		/// is the prefix given to GetPackValuesWithCount. Groups with several values become further
		/// lazy submenus; a group with one value becomes a direct entry. The drop-down is shown
		/// once filled.
		/// </summary>
		private void FillToolStripMenuItem(ToolStripMenuItem toolStripMenuItem)
		{
			toolStripMenuItem.DropDown.Items.Clear();
			var filter = toolStripMenuItem.Tag.ToString();
			filter = filter.Substring(0, filter.Length - 1);
			foreach(var packValue in GetPackValuesWithCount(filter))
			{
				int count = packValue.Value.Count();
				if(packValue.Value.Count() > 1)
				{
					ToolStripMenuItem item = CreateToolStripMenuItem(String.Concat(packValue.Key, " (", count, ")"), 
						String.Format("{0}*", packValue.Key),
						tsmi_Click);
					item.DropDown.Items.Add("");
					item.MouseHover += newToolStripMenuItem_MouseHover;
					toolStripMenuItem.DropDown.Items.Add(item);
				}
				else
				{
					var item = CreateToolStripMenuItem(packValue.Value.First(),
						packValue.Value.First(), 
						tsmi_Click);
					toolStripMenuItem.DropDown.Items.Add(item);
				}
			}
			toolStripMenuItem.DropDown.Show();
		}

		/// <summary>
		/// Returns the first item whose tag text equals the given tag, or null.
		/// </summary>
		private ToolStripMenuItem FindToolStripItem(ToolStripItemCollection items, string tag)
		{
			foreach(ToolStripItem item in items)
			{
				if((item.Tag != null) && (item.Tag.ToString() == tag))
				{
					return (ToolStripMenuItem)item;
				}
			}
			return null;
		}

		/// <summary>
		/// Counts the parent's controls up to this panel; returns -1 when there is no parent or the
		/// panel is not found.
		/// </summary>
		private int GetIndexPack()
		{
			if(Parent != null)
			{
				int i = 0;
				foreach(var item in Parent.Controls)
				{
					if((PackPanelCompact)item == this)
					{
						return i;
					}
					i++;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds a day caption from the last two characters, the month name and the year:
		/// "2023-05-17" gives "17", the current culture's name for May and "2023 г.".
		/// </summary>
		private string GetCaptionDay(string day)
		{
			return day.Substring(day.Length - 2, 2) + " " + GetMonthName(day) + " " + GetCaptionYear(day.Substring(0, 4));
		}

		private string GetCaptionMonth(string month)
		{
			return GetMonthName(month) + " " + GetCaptionYear(month.Substring(0, 4));
		}

		/// <summary>
		/// Takes the character after the Q, so "2023-Q2" becomes "2 кв. 2023 г.".
		/// </summary>
		private string GetCaptionQuart(string quart)
		{
			return quart[quart.IndexOf("Q", StringComparison.CurrentCultureIgnoreCase) + 1] + 
				" кв. " + GetCaptionYear(quart.Substring(0, 4));
		}

		private string GetCaptionYear(string year)
		{
			return year + " г.";
		}

		/// <summary>
		/// Caption for a range read from PackName. Each end has '*' removed; texts over five
		/// characters are parsed as dates, and shorter ones as years running from 1 January to 31
		/// December. "2022*;2023*" gives "2022.01.01 - 2023.12.31"; equal ends give a single date.
		/// </summary>
		private string GetInterval()
		{
			var packParts = new List<string>(PackName.Split(new[]
			{
				';'
			}, StringSplitOptions.RemoveEmptyEntries));

			string beginDateText = packParts.First().Replace("*", "");
			DateTime beginDate = beginDateText.Length > 5 ? DateTime.Parse(beginDateText) :
				new DateTime(Int32.Parse(beginDateText),
					1,
					1);
			string endDateText = packParts.Last().Replace("*", "");
			DateTime endDate = endDateText.Length > 5 ? DateTime.Parse(endDateText) : new DateTime(Int32.Parse(endDateText),
				12,
				31);
			return beginDate != endDate ? beginDate.ToString("yyyy.MM.dd") + " - " + endDate.ToString("yyyy.MM.dd") : beginDate.ToString("yyyy.MM.dd");
		}

		/// <summary>
		/// Turns the name held in _packName into the mask sent with OnChangePack. When the mode
		/// compares below PackMode.Quart, a quarter name expands to its three months: "2023-Q2"
		/// gives "2023-04*;2023-05*;2023-06*". Other seven-character names get "*" appended, and
		/// anything else is used as it is. A missing or hidden pack gives "*".
		/// </summary>
		private string GetMask(string packName)
		{
			if(Pack == null || Pack.Hide)
			{
				return "*";
			}
			if(_packName.Length == 7)
			{
				if(_packName.IndexOf('Q') == 5 && Pack.PackMode < PackMode.Quart)
				{
					string result = String.Empty;
					int index;
					int.TryParse(_packName.Substring(6), out index);
					for(int i = 0; i < 3; i++)
					{
						if(result.Length > 0)
						{
							result += ";";
						}
						result += _packName.Substring(0, 5) + (((index - 1) * 3) + (i + 1)).ToString("00") + "*";
					}
					return result;
				}
				return _packName + "*";
			}
			return PackName;
		}

		/// <summary>
		/// Gives the month name in the current culture from chars 5–6; an unparsable or zero month
		/// gives an empty string.
		/// </summary>
		private string GetMonthName(string month)
		{
			int monthNumber;
			int.TryParse(month.Substring(5, 2), out monthNumber);
			if(monthNumber == 0)
			{
				return String.Empty;
			}
			return CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(monthNumber);
		}

		private List<string> GetDayPacks(IEnumerable<string> packs)
		{
			return GetSubStringList(packs, 10);
		}

		/// <summary>
		/// Gives the distinct quarter names of the non-empty values, in input order.
		/// </summary>
		private List<string> GetQuartPacks(IEnumerable<string> packs)
		{
			var result = new List<string>();
			foreach(string pack in packs)
			{
				if(String.IsNullOrEmpty(pack))
				{
					continue;
				}
				result.Add(DateToQuart(pack));
			}
			result = result.Distinct().ToList();
			return result;
		}

		/// <summary>
		/// Gives distinct prefixes of the given length, keeping shorter values whole; length 7
		/// turns "2023-05-17" into "2023-05". Used for the year, month and day lists.
		/// </summary>
		private List<string> GetSubStringList(IEnumerable<string> packs, int length)
		{
			var result = new List<string>();
			foreach(string pack in packs)
			{
				if(String.IsNullOrEmpty(pack))
				{
					continue;
				}
				result.Add(pack.Length > length ? pack.Substring(0, length) : pack);
			}
			result = result.Distinct().ToList();
			return result;
		}

		private List<string> GetMonthPacks(IEnumerable<string> packs)
		{
			return GetSubStringList(packs, 7);
		}

		private List<string> GetYearPacks(IEnumerable<string> packs)
		{
			return GetSubStringList(packs, 4);
		}

		/// <summary>
		/// Groups the values that start with the filter by a prefix one character longer; values
		/// shorter than that prefix form their own key. When this yields a single group with
		/// several values, it recurses with the longer prefix. For filter "AB" and values "ABC1"
		/// and "ABC2", the single group "ABC" leads to the groups "ABC1" and "ABC2".
		/// </summary>
		private Dictionary<string, IGrouping<string, string>> GetPackValuesWithCount(string filter)
		{
			IEnumerable<string> filteredPackValues = _packs.Where(x => x.StartsWith(filter));
			int lengthPackValue = filter.Length + 1;
			Dictionary<string, IGrouping<string, string>> result = filteredPackValues
				.GroupBy(packValue => lengthPackValue > packValue.Length ? packValue : packValue.Substring(0, lengthPackValue))
				.Select(newGroup => newGroup)
				.ToDictionary(pv => pv.Key, pv => pv);
			if(result.Count == 1 && result.First().Value.Count() > 1)
			{
				string s = result.Keys.FirstOrDefault();
				if(s != null)
				{
					return GetPackValuesWithCount(s);
				}
			}
			return result;
		}

		private string GetTagMonth(string month)
		{
			return month + "*";
		}

		/// <summary>
		/// Builds the list button's caption. For dates, empty, "*" and "empty" mean the whole
		/// period, and "?" or "pack" show "?". Otherwise the length picks the form: year for 4–5,
		/// quarter or month for 7–8 (quarter when a Q follows the first character), day for 10. Any
		/// other length is read as a range through GetInterval. Seven or eight characters without a
		/// numeric year are shown unchanged.
		/// </summary>
		private string GetPackCaption(string packName)
		{
			string result;
			if(Pack.IsDate)
			{
				if(String.IsNullOrEmpty(packName) || packName == "*" || packName == "empty")
				{
					result = "Весь период";
					return result;
				}
				if(packName.Equals("?") || packName.Equals("pack"))
				{
					result = "?";
					return result;
				}
				switch(packName.Length)
				{
					case 4:
					case 5:
						result = GetCaptionYear(packName.Substring(0, 4));
						break;
					case 7:
					case 8:
						if(packName.IndexOf("Q", StringComparison.CurrentCultureIgnoreCase) > 0)
						{
							result = GetCaptionQuart(packName);
						}
						else
						{
							int intPackName;
							int.TryParse(packName.Substring(0, 4), out intPackName);
							result = intPackName != 0 ? GetCaptionMonth(packName) : packName;
						}
						break;
					case 10:
						result = GetCaptionDay(packName);
						break;
					default:
						result = GetInterval();
						break;
				}
			}
			else
			{
				if(String.IsNullOrEmpty(packName) || packName == "*" || packName == "empty")
				{
					result = "Все";
				}
				else if(packName.Equals("pack"))
				{
					result = "?";
				}
				else
				{
					result = packName;
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the values for UserMask from Class.GetPacks and resets _errorValue on each call. A
		/// value containing '#' is split, and the part at this panel's index is taken, so several
		/// panels can share one list. "pack" and empty parts are left out and only set _errorValue.
		/// The result is distinct and sorted.
		/// </summary>
		private List<string> GetPackValues()
		{
			_errorValue = false;
			string[] packValues = Class.GetPacks(UserMask);
			var result = new List<string>();
			foreach(string item in packValues)
			{
				string valueValue = item.Contains('#') ? item.Split('#')[_index] : item;
				if(!valueValue.Equals("pack") && !valueValue.Equals(String.Empty))
				{
					result.Add(valueValue);
				}
				else
				{
					_errorValue = true;
				}
			}
			result = result.Distinct().OrderBy(x => x).ToList();
			return result;
		}

		public event PackEvent OnChangePack;

		/// <summary>
		/// Removing each handler before adding it keeps exactly one subscription, however often
		/// this runs.
		/// </summary>
		public void Init(Pack pack)
		{
			Class.OnPackChange -= Class_OnPackChange;
			Class.RemoteEvent -= Class_RemoteEvent;
			Class.OnPackChange += Class_OnPackChange;
			Class.RemoteEvent += Class_RemoteEvent;
		}

		/// <summary>
		/// Reads the saved name for Class.Id.index, "?" when absent, and reloads _packs. Only on
		/// the first load is a saved "*" replaced by the first value, or by "?" if there is none.
		/// Only the lists for the current mode are rebuilt; the others keep their earlier contents.
		/// PackName is set here without PackMask, so nothing is saved or raised.
		/// </summary>
		public void InitPanel(string pack)
		{
			string packNameOut = PackIni.ReadString(Class.Id + "." + _index.ToString(CultureInfo.InvariantCulture), 
				"?");
			_packs = GetPackValues();

			if(_firstRun)
			{
				if(packNameOut == "*")
				{
					packNameOut = _packs.FirstOrDefault() ?? "?";
				}
				_firstRun = false;
			}

			switch(Pack.PackMode)
			{
				case PackMode.Year:
					_years = GetYearPacks(_packs);
					break;
				case PackMode.Quart:
					_years = GetYearPacks(_packs);
					_quarts = GetQuartPacks(_packs);
					break;
				case PackMode.Month:
					_years = GetYearPacks(_packs);
					_quarts = GetQuartPacks(_packs);
					_months = GetMonthPacks(_packs);
					break;
				case PackMode.Day:
					_years = GetYearPacks(_packs);
					_quarts = GetQuartPacks(_packs);
					_months = GetMonthPacks(_packs);
					_days = GetDayPacks(_packs);
					break;
			}

			PackName = packNameOut;
			Init(Pack);
			sbtnList.Text = GetPackCaption(packNameOut);
			sbtnList.ToolTip = sbtnList.Text;
			SetControls();
		}

		private void newToolStripMenuItem_MouseHover(object sender, EventArgs e)
		{
			// Fills a group's children lazily when the pointer rests on it.
			FillToolStripMenuItem(sender as ToolStripMenuItem);
		}

		/// <summary>
		/// Fires once after the last arrow click, so quick stepping changes only the caption, and
		/// only the final value is selected and announced.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			Timer.Stop();
			SelectPack(PackName);
		}

		private void sbtn_Click(object sender, EventArgs e)
		{
			// The menu is rebuilt on every click so it reflects current values; it opens below the
			// clicked button.
			if(Pack.IsDate)
			{
				FillContextMenuDateValues();
			}
			else
			{
				FillContextMenuNotDateValues();
			}
			var control = sender as Control;
			if(control != null)
			{
				cmsDropDownMenu.Show(this, new Point(control.Bounds.Left, control.Bounds.Bottom));
			}
		}

		private void sbtnLeft_Click(object sender, EventArgs e)
		{
			// Steps back at once and restarts the timer, which defers SelectPack until 400 ms
			// after the last click.
			_step = -1;
			NextValue();
			Timer.Stop();
			Timer.Start();
		}

		private void sbtnRight_Click(object sender, EventArgs e)
		{
			_step = 1;
			NextValue();
			Timer.Stop();
			Timer.Start();
		}

		/// <summary>
		/// Moves by _step from the index SetControls found; the arrows are enabled only when that
		/// neighbour exists. The caption changes here, but saving and OnChangePack wait for the
		/// timer.
		/// </summary>
		private void NextValue()
		{
			PackName = _currentPacks[_indexElement + _step];
			sbtnList.Tag = _currentPacks[_indexElement + _step];
			sbtnList.Text = GetPackCaption(_currentPacks[_indexElement + _step]);
			SetControls();
		}

		/// <summary>
		/// Picks the list to navigate by the name's length: 4–5 for years, 7–8 for quarters (a q
		/// after the first character) or months, 10 for days. Other lengths keep the previous list.
		/// The name, without its trailing "*", is then matched by case-insensitive prefix, and the
		/// last element is used if there is no match. With an empty list the index is -1 and both
		/// arrows stay disabled.
		/// </summary>
		private void SetControls()
		{
			SuspendLayout();
			sbtnLeft.Enabled = false;
			sbtnRight.Enabled = false;

			if(Pack.IsDate)
			{
				switch(PackName.Length)
				{
					case 4:
					case 5:
						_currentPacks = _years;
						break;
					case 7:
					case 8:
						_currentPacks = PackName.IndexOf("q", StringComparison.InvariantCultureIgnoreCase) > 0 ? _quarts : _months;
						break;
					case 10:
						_currentPacks = _days;
						break;
				}
			}
			else
			{
				_currentPacks = _packs;
			}

			// When the whole period is selected, both arrows stay disabled.
			if(PackName == "*")
			{
				return;
			}

			_indexElement = _currentPacks.FindIndex(x => x.StartsWith(RemoveAsterisk(PackName), StringComparison.OrdinalIgnoreCase));
			if(_indexElement == -1)
			{
				_indexElement = _currentPacks.Count - 1;
			}
			if(_indexElement > 0)
			{
				sbtnLeft.Enabled = true;
			}
			if(_indexElement != _currentPacks.Count - 1)
			{
				sbtnRight.Enabled = true;
			}
			ResumeLayout();
		}

		/// <summary>
		/// Drops the last '*' and everything after it, so "2023-04*" gives "2023-04"; text without
		/// '*', or starting with it, is returned unchanged.
		/// </summary>
		private string RemoveAsterisk(string text)
		{
			int asteriskIndex = text.LastIndexOf('*');
			if(asteriskIndex <= 0)
			{
				return text;
			}
			return text.Remove(asteriskIndex);
		}

		/// <summary>
		/// Central path for a choice. PackName is set first because the PackMask setter saves and
		/// announces it; then the caption and arrows are refreshed. Empty names are ignored.
		/// </summary>
		private void SelectPack(string packName)
		{
			if(String.IsNullOrEmpty(packName))
			{
				return;
			}

			PackName = packName;

			PackMask = GetMask(PackName); 

			string caption = GetPackCaption(PackName);
			sbtnList.Text = caption;
			sbtnList.ToolTip = caption;
			cmsDropDownMenu.Close();
			SetControls();
		}

		/// <summary>
		///   Обработчик контекстного меню
		/// </summary>
		/// <param name="sender">ToolStripMenuItem</param>
		/// <param name="e">Не определены</param>
		private void tsmi_Click(object sender, EventArgs e)
		{
			// Menu items carry the pack name in Tag.
			var tsmi = sender as ToolStripItem;
			if(tsmi != null)
			{
				SelectPack(tsmi.Tag.ToString());
			}
		}

		private void tsmi_ShowIntervalDialogClick(object sender, EventArgs e)
		{
			// Opens the period dialog prefilled with the current range. On OK, the caption shows
			// both dates, or a single day when they are equal. Utils.CompressPackMask gives the
			// new name, whose mask is then saved and announced.
			var control = new PeriodControl
			{
				FromDate = BeginDateTime,
				ToDate = EndDateTime,
			};
			if(Dialog.ShowDialog(control,
								 "Выберите период") !=
				  DialogResult.OK)
			{
				return;
			}

			DateTime fromDate = control.FromDate;
			DateTime toDate = control.ToDate;
			sbtnList.Text = fromDate != toDate ? fromDate.ToString("yyyy.MM.dd") + " - " + toDate.ToString("yyyy.MM.dd") : GetCaptionDay(fromDate.ToString("yyyy.MM.dd"));
			PackName = Utils.CompressPackMask(fromDate, toDate);
			PackMask = GetMask(PackName);
		}

		#endregion ======================================================================

		#region --- Открывающий код конструктора ---

		///<summary>
		///  Required designer variable.
		///</summary>
		private IContainer components;

		/// <summary>
		/// The left arrow, list button and right arrow sit side by side; the list button's text and
		/// tooltip show the current caption.
		/// </summary>
		private ContextMenuStrip cmsDropDownMenu;
		private SimpleButton sbtnLeft;
		private SimpleButton sbtnRight;
		private SimpleButton sbtnList;

		/// <summary>
		///   Required method for Designer support - do not modify
		///   the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			cmsDropDownMenu = new ContextMenuStrip(components);
			sbtnLeft = new SimpleButton();
			sbtnRight = new SimpleButton();
			sbtnList = new SimpleButton();
			SuspendLayout();
			// 
			// cmsDropDownMenu
			// 
			cmsDropDownMenu.Name = "cmsDropDownMenu";
			cmsDropDownMenu.Size = new Size(153, 26);
			// 
			// sbtnLeft
			// 
			sbtnLeft.AllowFocus = false;
			sbtnLeft.Location = new Point(7, 5);
			sbtnLeft.Name = "sbtnLeft";
			sbtnLeft.Size = new Size(23, 23);
			sbtnLeft.TabIndex = 1;
			sbtnLeft.Text = "<";
			sbtnLeft.Click += sbtnLeft_Click;
			// 
			// sbtnRight
			// 
			sbtnRight.AllowFocus = false;
			sbtnRight.Location = new Point(181, 5);
			sbtnRight.Name = "sbtnRight";
			sbtnRight.Size = new Size(23, 23);
			sbtnRight.TabIndex = 3;
			sbtnRight.Text = ">";
			sbtnRight.Click += sbtnRight_Click;
			// 
			// sbtnList
			// 
			sbtnList.AllowFocus = false;
			sbtnList.Location = new Point(30, 5);
			sbtnList.Name = "sbtnList";
			sbtnList.Size = new Size(151, 23);
			sbtnList.TabIndex = 4;
			sbtnList.Click += sbtn_Click;
			// 
			// PackPanelCompact
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(sbtnList);
			Controls.Add(sbtnLeft);
			Controls.Add(sbtnRight);
			DoubleBuffered = true;
			Name = "PackPanelCompact";
			Size = new Size(211, 34);
			ResumeLayout(false);
		}

		#endregion
	}
}
