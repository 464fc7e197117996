/*
 * Provides a ToolStrip that lets the user pick one "pack" value, either a plain value or a date
 * period of day, month, quarter or year, for one level of a class's '#'-separated pack paths.
 * Packs collects the distinct values at this strip's position among its parent's sibling strips.
 * FillPanel turns them into buttons, collapsed to years in date modes or to shared prefixes when
 * there are many, and button_Click opens drop-down menus or steps between values before assigning
 * PackName. Setting PackName stores the choice in a shared INI under the class id and strip index,
 * raises OnChangePack and calls SetControls. SetControls restarts a timer whose tick restyles the
 * active button and appends object counts. The strip must already sit in its parent when a Class
 * is assigned, because Index and therefore the stored key depend on that position.
 */
using qualenix.Services;
using talriZa;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace qualenix
{
    public partial class PackToolStrip : ToolStrip
    {
        /// <summary>
        /// Recomputed by SetControls: true only when a pack mode is in use and the pack list is not
        /// empty.
        /// </summary>
        internal bool IsVisible = false;
        /// <summary>
        /// The button or menu source of the current selection. The timer tick recomputes it from
        /// PackName, and the arrow navigation clears it.
        /// </summary>
        private ToolStripItem _activeItem = default(ToolStripItem);
        /// <summary>
        /// Length of the uppercase prefix used to group values into buttons when a non-date level
        /// has more than 30 values. Zero means no grouping, and Packs sets it to between 1 and 5.
        /// </summary>
        private int _cutSize = default(int);
        /// <summary>
        /// Icon overrides keyed by lowercased pack value. CreateItem and the timer tick look items
        /// up here by value or tag.
        /// </summary>
        private Dictionary<string, int> images = new Dictionary<string, int>();
        /// <summary>
        /// Snapshot of Packs taken in Init. It feeds FillPanel, and the FirstYear, FirstMonth and
        /// FirstDay fallbacks scan it.
        /// </summary>
        private List<object> _packs_list = new List<object>();
        /// <summary>
        /// Lazy cache of PackName split on ';'. The PackName setter resets it to null so it is
        /// split again.
        /// </summary>
        private string[] _selected_packets = default(string[]);
        private bool _firstRun = true;
        internal Pack Pack;
        /// <summary>
        /// When both this and Class are set, its PackMode overrides the value stored in _pack_mode.
        /// </summary>
        private Pack _packDescription;
        private string _pack_name = "";
        private Font RegularFont = default(Font);
        private Font SelectedFont = default(Font);
        /// <summary>
        /// Debounce timer: SetControls restarts it, so several calls within one interval lead to a
        /// single restyling tick.
        /// </summary>
        protected Timer SetControlsTimer;
        public bool UseHalfYear = false;
        public bool UseWeek = false;

        private Class _class;
        protected List<object> _packs;
        /// <summary>
        /// One INI store shared by every strip. It is created lazily by PackIni and released by
        /// Dispose of any strip, after which the next access creates it again.
        /// </summary>
        private static INI _PackIni;
        /// <summary>
        /// Mode used only while no Class or pack description is attached; see PackMode.
        /// </summary>
        private PackMode _pack_mode;
        private bool _useQuater = default(bool);

        private string DateNowString
        {
            get { return PackToolStrip.GetUTCDateString(DateTime.Now); }
        }
        /// <summary>
        /// Formats the time as given, without any time-zone conversion. The sortable "s" pattern
        /// yields "yyyy-MM-ddTHH:mm:ss", whose first 10 characters are "yyyy-MM-dd".
        /// </summary>
        private static string GetUTCDateString(DateTime dateTime)
        {
            return dateTime.ToString("s").Substring(0, 10);
        }
        /// <summary>
        /// Start of the selected range, built from the first selected value. For example "2024-Q2"
        /// gives FirstYear 2024, FirstMonth 4 and FirstDay from the pack scan.
        /// </summary>
        public DateTime BeginDate
        {
            get
            {
                try
                {
                    // FirstYear is 0 when nothing year-like is selected or found, and today is
                    // used instead.
                    if (this.FirstYear == 0)
                        return DateTime.Now;
                    else
                        return new DateTime(this.FirstYear, this.FirstMonth, this.FirstDay);
                }
                catch
                {
                    // Covers an empty PackName, where indexing SelectedPackets throws, and day or
                    // month numbers that make no valid date.
                    return DateTime.MinValue;
                }
            }
        }
        /// <summary>
        /// Assigning a different non-null class rebuilds the whole panel via InitPanel. Assigning
        /// the same object or null only stores it.
        /// </summary>
        public Class Class
        {
            get { return this._class; }
            set
            {
                if (value == this._class)
                    return;
                this._class = value;
                if (this.Class == null)
                    return;
                this.InitPanel();
            }
        }
        /// <summary>
        /// End of the selected range, built from the last selected value. For example "2024-Q2"
        /// gives 2024-06-30, because LastMonth is 6 and LastDay is DaysInMonth(2024, 6).
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                try
                {
                    if (this.LastYear == 0)
                        return DateTime.Now;
                    else
                        return new DateTime(this.LastYear, this.LastMonth, this.LastDay);
                }
                catch
                {
                    // Unlike BeginDate, a failure here falls back to now rather than
                    // DateTime.MinValue.
                    return DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Mask of this strip's selection as used in a full path. A hidden or absent Pack
        /// contributes "*".
        /// </summary>
        public virtual string PackMask
        {
            get
            {
                if (this.Pack == null || this.Pack.Hide)
                    return "*";
                // A quarter name such as "2024-Q2" is expanded into its three month masks, but
                // only when the numeric PackMode value is below 3.
                if (_pack_name.Length == 7 && _pack_name.IndexOf('Q') == 5 && (int)PackMode < 3)
                {
                    var result = new StringBuilder();
                    int mes;
                    int.TryParse(_pack_name.Substring(6), out mes);
                    for (var i = 0; i < 3; i++)
                    {
                        if (result.Length > 0)
                            result.Append(';');
                        result.Append(_pack_name.Substring(0, 5));
                        // For "2024-Q2", mes is 2, so the loop yields 04, 05 and 06, giving
                        // "2024-04*;2024-05*;2024-06*".
                        var n = ((mes - 1) * 3 + (i + 1)).ToString("00");
                        result.Append(n);
                        result.Append('*');
                    }
                    return result.ToString();
                }
                // Other names, including wildcards and ';' lists, are passed through unchanged.
                return _pack_name;
            }
            set
            {
                PackName = value;
            }
        }
        /// <summary>
        /// Display text: trailing '*' characters are removed. In the four date modes the rest is
        /// passed to Common.DateMaskToString.
        /// </summary>
        public string PackText
        {
            get
            {
                var result = PackName.TrimEnd(new[] { '*' });
                switch (PackMode)
                {
                    case PackMode.Day:
                    case PackMode.Month:
                    case PackMode.Quart:
                    case PackMode.Year:
                        result = Common.DateMaskToString(result);
                        break;
                }
                return result;
            }
        }
        public bool FirstRun
        {
            get { return this._firstRun; }
            set { this._firstRun = value; }
        }
        /// <summary>
        /// Value naming the present period in the current mode. Built on "yyyy-MM-ddTHH:mm:ss" at
        /// 2024-05-14, Day gives "2024-05-14", Month "2024-05", Quart "2024-Q2" and Year "2024".
        /// </summary>
        private string CurrentPeriod
        {
            get
            {
                var s = DateTime.Now.ToString("s");
                switch (this.PackMode)
                {
                    case PackMode.Day:
                        return s.Substring(0, 10);
                    case PackMode.Month:
                        return PackToolStrip.GetYearMonthStringFromDateString(s);
                    case PackMode.Quart:
                        return this.DateToQuart(s);
                    case PackMode.Year:
                        return PackToolStrip.GetYearStringFromDateString(s);
                    default:
                        return s;
                }
            }
        }
        /// <summary>
        /// The day part of the first selected value if it has one. Otherwise the smallest day found
        /// in _packs_list among values starting with the year-month key, or 1 if none is found.
        /// </summary>
        private int FirstDay
        {
            get
            {
                var val = this.SelectedPackets[0];
                int result;
                if (val.Length >= 10)
                {
                    int.TryParse(val.Substring(8, 2), out result);
                    return result;
                }
                var key = this.FirstYear.ToString() + "-" + this.FirstMonth.ToString();
                var r = 0;
                foreach (var p in _packs_list)
                {
                    var s = p as string;
                    if (s != null)
                        if (s.Length >= 10)
                            if (s.StartsWith(key))
                                if (int.TryParse(s.Substring(8, 2), out result))
                                    if (r == 0 || (r > result))
                                        r = result;
                }
                if (r != 0)
                    return r;
                return 1;
            }
        }
        /// <summary>
        /// PackName may list several values separated by ';'. The First* properties read the first
        /// entry and the Last* properties read the final one.
        /// </summary>
        private string[] SelectedPackets
        {
            get
            {
                if (this._selected_packets == null)
                    this._selected_packets = this.PackName.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                return this._selected_packets;
            }
        }
        /// <summary>
        /// Month of the first selected value. "2024-Q3" gives (3-1)*3+1 = 7, "2024-P2" gives
        /// (2-1)*6+1 = 7, and "2024-05-14" gives 5.
        /// </summary>
        private int FirstMonth
        {
            get
            {
                int o;
                var val = this.SelectedPackets[0];
                if (val.Length >= 7)
                {
                    if (val.IndexOf('Q') >= 0)
                        if (int.TryParse(val[6].ToString(), out o))
                            return (o - 1) * 3 + 1;
                    if (val.IndexOf('P') >= 0)
                        if (int.TryParse(val[6].ToString(), out o))
                            return (o - 1) * 6 + 1;
                    if (int.TryParse(val.Substring(5, 2), out o))
                        return o;
                }
                // For short values such as "*", the earliest month stored under FirstYear in
                // _packs_list is used, with 1 as the default.
                var key = this.FirstYear.ToString(CultureInfo.InvariantCulture);
                var r = 0;
                foreach (var p in _packs_list)
                {
                    var s = p as string;
                    if (s != null)
                        if (s.Length >= 7)
                            if (s.StartsWith(key))
                                if (int.TryParse(s.Substring(5, 2), out o))
                                    if (r == 0 || (r > o))
                                        r = o;
                }
                if (r != 0)
                    return r;
                return 1;
            }
        }
        /// <summary>
        /// Year of the first selected value. When that value is shorter than 4 characters, for
        /// example "*", it is the smallest year among _packs_list entries, or 0 if there are none.
        /// </summary>
        private int FirstYear
        {
            get
            {
                var r = 0;
                var val = this.SelectedPackets[0];
                if (val.Length < 4)
                {
                    foreach (var p in _packs_list)
                    {
                        var s = p as string;
                        int o;
                        if (s != null)
                            if (s.Length >= 4)
                                if (int.TryParse(PackToolStrip.GetYearStringFromDateString(s), out o))
                                    if (r == 0 || (r > o))
                                        r = o;
                    }
                    return r;
                }
                int.TryParse(PackToolStrip.GetYearStringFromDateString(val), out r);
                return r;
            }
        }
        /// <summary>
        /// Day of the last selected value. Shorter values end at month end, for example "2024-02"
        /// gives DaysInMonth(2024, 2) = 29.
        /// </summary>
        private int LastDay
        {
            get
            {
                var val = this.SelectedPackets[this.SelectedPackets.Length - 1];
                if (val.Length < 10)
                    return DateTime.DaysInMonth(this.LastYear, this.LastMonth);
                int result;
                int.TryParse(val.Substring(8, 2), out result);
                return result;
            }
        }
        /// <summary>
        /// Month of the last selected value. Values shorter than 7 characters end in December.
        /// "2024-07" parses directly to 7, while "2024-Q3" fails that parse and gives 3*3 = 9. A
        /// 'P' value gives its number times 6.
        /// </summary>
        private int LastMonth
        {
            get
            {
                var val = this.SelectedPackets[this.SelectedPackets.Length - 1];
                if (val.Length < 7)
                    return 12;
                int mes;
                if (int.TryParse(val.Substring(5, 2), out mes))
                    return mes;
                if (!int.TryParse(val[6].ToString(), out mes))
                    return 12;
                if (val.IndexOf('Q') >= 0)
                    return mes * 3;
                if (val.IndexOf('P') >= 0)
                    return mes * 6;
                return 12;
            }
        }
        /// <summary>
        /// A PackName shorter than 4 characters yields 0, which makes EndDate fall back to now.
        /// </summary>
        private int LastYear
        {
            get
            {
                var result = 0;
                if (this.PackName.Length < 4)
                    return result;
                var val = this.SelectedPackets[this.SelectedPackets.Length - 1];
                int.TryParse(PackToolStrip.GetYearStringFromDateString(val), out result);
                return result;
            }
        }
        /// <summary>
        /// Position of this strip among the parent's strips, skipping PackByUser ones. It is -1
        /// without a parent. Every control in the parent must be a PackToolStrip, because the loop
        /// casts each one. It selects the '#' segment in Packs and is part of the INI key.
        /// </summary>
        private int Index
        {
            get
            {
                if (this.Parent != null)
                {
                    var r = 0;
                    foreach (PackToolStrip ctrl in this.Parent.Controls)
                    {
                        if (ctrl is PackByUser)
                            continue;
                        if (ctrl == this)
                            return r;
                        r++;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// True for the modes ordered after NotUse up to and including Year in the PackMode enum.
        /// </summary>
        internal bool IsDateMode
        {
            get { return (this.PackMode > PackMode.NotUse) && (this.PackMode <= PackMode.Year); }
        }
        internal virtual bool IsHide
        {
            get
            {
                return (this.Pack == null || this.Pack.Hide);
            }
        }
        private PackControl PackControl
        {
            get { return this.Parent as PackControl; }
        }
        private static INI PackIni
        {
            get { return _PackIni ?? (_PackIni = new INI("Pack")); }
        }
        /// <summary>
        /// The setter only changes _pack_mode. Once Class and a description are attached, the
        /// description's mode wins.
        /// </summary>
        internal PackMode PackMode
        {
            get
            {
                if (this.Class == null || this._packDescription == null)
                    return this._pack_mode;
                return this._packDescription.PackMode;
            }
            set { this._pack_mode = value; }
        }
        /// <summary>
        /// Changing the name resets the split cache, persists the value under "ClassId.Index" (the
        /// key GetPackName reads back), notifies OnChangePack subscribers and schedules a restyle.
        /// An identical value does nothing.
        /// </summary>
        public string PackName
        {
            get { return this._pack_name; }
            set
            {
                if (this.PackName == value)
                    return;
                this._pack_name = value;
                this._selected_packets = null;
                this.SetControls();
                //Пишем в реестр: Имя класса. Номер пакета. Значение
                if (this.Class != null)
                    PackIni.Set(this.Class.Id + '.' + this.Index, value);
                // Handlers receive the new name after it is stored. A handler that reads PackName
                // sees the updated value.
                if (this.OnChangePack != null)
                    this.OnChangePack(this, this.PackName);
                if (this.Class == null)
                    return;
                this.SetControls();
            }
        }
        /// <summary>
        /// Lazily built, sorted list of distinct values at this strip's level. _packs is reset by
        /// Init and FillPanel to force a rebuild.
        /// </summary>
        protected virtual List<object> Packs
        {
            get
            {
                if (_packs == null)
                {
                    _packs = new List<object>();
                    var result = new List<object>();
                    // Without a PackControl parent the list stays empty. With one, the class
                    // supplies paths filtered by the parent's UserMask.
                    if (this.PackControl != null)
                        foreach (var v in this.Class.GetPacks(this.PackControl.UserMask))
                        {
                            // Each path is '#'-separated, one segment per strip. For "A#B#C", the
                            // strip with Index 1 contributes "B". Paths with fewer segments are
                            // skipped.
                            var p = v.Split('#');
                            if (this.Index > -1 && p.Length > this.Index)
                                if (!result.Contains(p[this.Index]))
                                    result.Add(p[this.Index]);
                        }
                    _packs.AddRange(result.OrderBy(p => p));
                    result.Clear();
                    //Сокращаем список значений в самом конце
                    if (!this.IsDateMode && _packs.Count > 30)
                    {
                        this._cutSize = 1;
                        for (var s = 5; s > 1; s--)
                        {
                            var r = new List<string>();
                            foreach (var p in _packs)
                            {
                                var v = p as string;
                                if (v != null)
                                {
                                    var n = v.ToLower();
                                    if (n.Length > s)
                                        n = n.Substring(0, s);
                                    if (!r.Contains(n))
                                        r.Add(n);
                                }
                            }
                            // Example: 40 values with 35 distinct 5-character prefixes but 25
                            // distinct 4-character ones give _cutSize 4.
                            if (r.Count < 30)
                            {
                                this._cutSize = s;
                                break;
                            }
                        }
                    }
                }
                return _packs;
            }
        }
        /// <summary>
        /// The period before the current one in the active mode, used for the "Вчера", "Пр.мес."
        /// and "Пр.кв." shortcuts.
        /// </summary>
        private string PriorPeriod
        {
            get
            {
                var year = DateTime.Now.Year;
                var month = DateTime.Now.Month;
                switch (this.PackMode)
                {
                    case PackMode.Day:
                        return PackToolStrip.GetUTCDateString(DateTime.Now - TimeSpan.FromDays(1));
                    case PackMode.Month:
                        // January steps back to December of the previous year: month 0 becomes 12.
                        month--;
                        if (month <= 0)
                        {
                            month = 12 + month;
                            year--;
                        }
                        return PackToolStrip.GetYearMonthStringFromDateString(new DateTime(year, month, 1).ToString("s"));
                    case PackMode.Quart:
                        // Three months back, wrapping the year. In February 2024, month -1 becomes
                        // 11 of 2023, giving "2023-Q4".
                        month = month - 3;
                        if (month <= 0)
                        {
                            month = 12 + month;
                            year--;
                        }
                        return this.DateToQuart(new DateTime(year, month, 1).ToString("s"));
                    case PackMode.Year:
                        year--;
                        return PackToolStrip.GetYearStringFromDateString(new DateTime(year, 1, 1).ToString("s"));
                    default:
                        return (DateTime.Now - TimeSpan.FromDays(1)).ToString("s");
                }
            }
        }
        /// <summary>
        /// Year buttons open quarter menus rather than month menus in modes ordered at or before
        /// Quart, or when the flag is set.
        /// </summary>
        public bool UseQuater
        {
            get { return (this.PackMode <= PackMode.Quart) || _useQuater; }
            set { _useQuater = value; }
        }
        /// <summary>
        /// Base font is 7 points, or 10.5 when the large-font setting is on. The selected font is 2
        /// points larger, bold and underlined. The timer is owned by components, so Dispose
        /// releases it with the designer's context menu.
        /// </summary>
        public PackToolStrip()
        {
            this.InitializeComponent();
            this.SetControlsTimer = new Timer(this.components);
            this.SetControlsTimer.Tick += this.set_controls_timer_Tick;
            var size = 7.0f;
            if (Common.CheckParam("Рабочий стол/Крупный шрифт", false))
            {
                size *= 1.5f;
            }
            this.Font = new Font(this.Font.FontFamily, size);
            this.RegularFont = new Font(this.Font, FontStyle.Regular);
            this.SelectedFont = new Font(this.Font.FontFamily, size + 2, FontStyle.Bold | FontStyle.Underline);
            this.ImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
            this.GripStyle = ToolStripGripStyle.Hidden;
            this.BackColorChanged += this.PackControl_BackColorChanged;
            this.HandleDestroyed += this.PackControl_HandleDestroyed;
            this.Text = "Все";
            this.Dock = DockStyle.Bottom;
        }
        /// <summary>
        /// A stand-alone date strip starting in Day mode with today's date as its value.
        /// </summary>
        public PackToolStrip(Control parent)
            : this()
        {
            this.Parent = parent;
            this.SendToBack();
            this.UseQuater = true;
            this.Init(PackMode.Day);
        }
        /// <summary>
        /// The strip is added to the parent before Init, because Index, PackControl and the stored
        /// key all depend on the parent.
        /// </summary>
        public PackToolStrip(Control parent, Pack pd)
            : this()
        {
            parent.Controls.Add(this);
            this.Pack = pd;
            if (pd != null && !pd.Hide)
            {
                // Init(pd) also assigns pd.Class through Init(Class, string).
                this.Init(pd);
                this.Class = pd.Class;
            }
        }
        /// <summary>
        /// The flag is applied after the panel is built, so it affects only later GetPackName
        /// calls.
        /// </summary>
        public PackToolStrip(Control parent, Pack pd, bool firstRunLock)
            : this(parent, pd)
        {
            this.FirstRun = firstRunLock;
        }
        /// <summary>
        /// Replaces any earlier icon for the same lowercased key and schedules a restyle so buttons
        /// pick it up.
        /// </summary>
        internal void AddImage(string key, int imageIndex)
        {
            key = key.ToLower();
            this.images.Remove(key);
            this.images.Add(key, imageIndex);
            this.SetControls();
        }
        /// <summary>
        /// Registers the bitmap with the shared Images list under a "pack_" prefixed key, then maps
        /// the pack key to the returned index.
        /// </summary>
        internal void AddImage(string key, Bitmap image)
        {
            key = key.ToLower();
            var imageIndex = Images.GetImageIndex("pack_" + key, image);
            this.AddImage(key, imageIndex);
        }
        /// <summary>
        /// Adds or updates a month entry in a drop-down. For "2024-05-14" the key is "2024-05", the
        /// tag is "2024-05*" and the text comes from Utils.GetMonthYearText.
        /// </summary>
        private void AddMonthItem(string m, ToolStripItemCollection Items)
        {
            m = this.DateToMonth(m);
            DateTime mDate;
            // Strings without two month digits make DateToMonth return empty. "-01" then fails to
            // parse and nothing is added.
            if (!DateTime.TryParse(m + "-01", out mDate))
                return;
            var iName = Utils.GetMonthYearText(mDate);
            var i = this.FindItem(Items, iName);
            if (i == null)
            {
                // The drop-down collection creates ToolStripMenuItem entries from plain text,
                // which is why the cast holds.
                i = (ToolStripMenuItem)Items.Add(iName);
                i.Tag = m + "*";
                i.Click += this.item_Click;
            }
            i.Checked = i.Text == this.PackName;
            // Only Day mode gets a day submenu. It is seeded once with a disabled "Дни:" label and
            // a separator, and filled on each opening.
            if (this.PackMode != PackMode.Day)
                return;
            if (i.DropDown.Items.Count > 0)
                return;
            i.DropDown.Items.Add(new ToolStripLabel("Дни:") { Enabled = false });
            i.DropDown.Items.Add(Menus.CreateSeparator());
            i.DropDownOpening += this.month_item_DropDownOpening;
        }
        /// <summary>
        /// Adds a plain value entry, reusing an existing one with the same text so repeated calls
        /// add no duplicates.
        /// </summary>
        private void AddTextItem(string text, ToolStripItemCollection Items)
        {
            var item = this.FindItem(Items, text);
            if (item == null)
            {
                item = (ToolStripMenuItem)Items.Add(text);
                item.Tag = text;
                item.Click += this.item_Click;
            }
            item.Checked = item.Text == this.PackName;
        }
        /// <summary>
        /// Adds a quarter entry such as "2024-Q2" whose text comes from DateToText. In Day and
        /// Month modes it gets a month submenu filled on opening.
        /// </summary>
        private void AddQuarterItem(string m, ToolStripItemCollection Items)
        {
            m = this.DateToQuart(m);
            var iName = this.DateToText(m);
            var item = this.FindItem(Items, iName);
            if (item == null)
            {
                item = (ToolStripMenuItem)Items.Add(iName);
                item.Tag = m;
                item.Click += this.item_Click;
            }
            item.Checked = item.Text == this.PackName;
            if (this.PackMode != PackMode.Day && this.PackMode != PackMode.Month)
                return;
            if (item.DropDown.Items.Count > 0)
                return;

            item.DropDown.Items.Add(new ToolStripStatusLabel("Месяцы:") { Enabled = false });
            item.DropDown.Items.Add(Menus.CreateSeparator());
            item.DropDownOpening += this.quart_item_DropDownOpening;
        }
        /// <summary>
        /// Handles every strip button. It opens year or prefix menus, the period dialog, or arrow
        /// navigation, and otherwise selects the button's tag as PackName.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            try
            {
                // While a menu is open, another button click selects that menu's first entry,
                // which is the bold whole-group header.
                if (contextMenuStrip1.Visible && contextMenuStrip1.Items.Count > 0)
                {
                    item_Click(contextMenuStrip1.Items[0], null);
                    return;
                }
                this.SuspendLayout();
                ToolStripItem item = (ToolStripItem)sender;
                var val1 = item.Text;
                this.Text = item.Text;
                string val2 = item.Tag as string;
                // Four-character tags are year buttons in date modes. The "pack" tag is also four
                // characters long, so its "?" button is excluded.
                if (val2.Length == 4)
                {
                    if (this.PackMode == PackMode.Day || this.PackMode == PackMode.Month
                                 || this.PackMode == PackMode.Quart)
                    {
                        if (val1 != "?" && val1 != "pack")
                        {
                            this.contextMenuStrip1.Items.Clear();
                            var year = (item.Tag as string).Replace("*", "");
                            var lbl = (ToolStripMenuItem)this.contextMenuStrip1.Items.Add(year + " г.");
                            lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                            lbl.Tag = year + "*";
                            lbl.Click += this.item_Click;
                            this.contextMenuStrip1.Items.Add(Menus.CreateSeparator());
                            // Each pack in the year becomes a quarter or month entry.
                            // AddQuarterItem and AddMonthItem merge duplicates by text.
                            if (this.Packs != null && this.Packs.Count > 0)
                                foreach (var p in this.Packs)
                                {
                                    var s = p as string;
                                    if (s != null && s.Length >= 7 && s.StartsWith(year))
                                    {
                                        var mes = PackToolStrip.GetYearMonthStringFromDateString(s);
                                        if (this.UseQuater)
                                            this.AddQuarterItem(mes, this.contextMenuStrip1.Items);
                                        else
                                            this.AddMonthItem(mes, this.contextMenuStrip1.Items);
                                    }
                                }
                            this.contextMenuStrip1.Show(this, new Point(item.Bounds.Left, item.Bounds.Bottom));
                            return;
                        }
                    }
                }
                // The period button opens a dialog seeded with the current range. Only OK stores
                // the range, compressed to a mask by Utils.CompressPackMask.
                if (this.IsDateMode && val2.Equals("prd", StringComparison.OrdinalIgnoreCase))
                {
                    var v = new PeriodControl();
                    v.FromDate = this.BeginDate;
                    v.ToDate = this.EndDate;
                    if (Dialog.ShowDialog(v, "Выберите период") != DialogResult.OK)
                        return;
                    _activeItem = item;
                    var s1 = v.FromDate;
                    var s2 = v.ToDate;
                    PackName = Utils.CompressPackMask(s1, s2);
                    return;
                }
                // With prefix grouping, clicking a prefix button lists the full values starting
                // with it under a bold header whose tag is the prefix plus "*".
                if (this._cutSize > 0 && val2 != "*")
                {
                    this.contextMenuStrip1.Items.Clear();
                    var c = this.contextMenuStrip1.Items;
                    foreach (var p in this.Packs)
                    {
                        var s = p as string;
                        // The comparison ignores case, so a value equal to the prefix itself is
                        // left out of its own menu.
                        if (s != null && !s.Equals(val2, StringComparison.OrdinalIgnoreCase) && s.StartsWith(val2, StringComparison.OrdinalIgnoreCase))
                        {
                            if (this.contextMenuStrip1.Items.Count == 0)
                            {
                                var lbl = (ToolStripMenuItem)this.contextMenuStrip1.Items.Add(val2);
                                lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                lbl.Tag = val2 + "*";
                                lbl.Click += this.item_Click;
                                this.contextMenuStrip1.Items.Add(Menus.CreateSeparator());
                            }
                            // Once a collection reaches 30 entries, an "Еще..." item is added and
                            // later values go into its submenu. This repeats at each 30 entries.
                            if (c.Count < 30)
                            {
                                this.AddTextItem(s, c);
                            }
                            else
                            {
                                var l = (ToolStripMenuItem)c.Add("Еще...");
                                l.Font = new Font(l.Font, FontStyle.Underline);
                                l.ForeColor = Color.Blue;
                                l.Tag = val2;
                                c = l.DropDownItems;
                                this.AddTextItem(s, c);
                            }
                        }
                    }
                    if (c.Count > 0)
                    {
                        this.contextMenuStrip1.Show(this, new Point(item.Bounds.Left, item.Bounds.Bottom));
                        return;
                    }
                    // When no longer value shares the prefix, the prefix tag itself becomes the
                    // selection.
                    this._activeItem = item;
                    this.PackName = this._activeItem.Tag as string;
                    return;
                }
                if (this.IsDateMode)
                {
                    // Arrow buttons move through the sorted Packs. ">" uses d = -1 and stops at
                    // the first match, while "<" uses d = +1 and ends at the last match.
                    if (val2 == ">" || val2 == "<")
                    {
                        var s1 = this.PackName;
                        if (s1.EndsWith("*", StringComparison.Ordinal))
                            s1 = s1.Replace("*", "");
                        var d = val2 == ">" ? -1 : 1;
                        // Example: Packs "2024-01-05", "2024-01-20", "2024-02-03" and PackName
                        // "2024-01*". The matches are 0 and 1, so "<" gives i = 2 and selects
                        // "2024-02*", while ">" gives i = -1 and keeps the selection.
                        var i = -1;
                        //Если маска Q, то нам надо сначала перевести дату к этой маске. 
                        //Найти ее в списке. (Отсюда i увеличивается) А затем перевести обратно.
                        for (var j = 0; j < this.Packs.Count; j++)
                        {
                            var v = this.Packs[j].ToString();
                            if (s1.IndexOf('Q') >= 0)
                            {
                                if (this.DateToQuart(v) != s1)
                                    continue;
                            }
                            else
                            if (!v.StartsWith(s1))
                                continue;
                            i = j;
                            if (d < 0)
                                break;
                        }
                        i = i + d;
                        // Stepping before the first value keeps the selection and only re-checks
                        // the active button.
                        if (i < 0)
                        {
                            if (this._activeItem == null)
                                return;
                            var b = this._activeItem as ToolStripButton;
                            if (b != null)
                                b.Checked = true;
                            return;
                        }
                        if (this.Packs.Count <= i)
                            return;
                        var y = this.Packs[i].ToString();
                        //нам необходимо перевести выбранный день в интересующую нас маску
                        if (s1.IndexOf("Q", StringComparison.CurrentCultureIgnoreCase) > 0)
                        {
                            // The new value is cut back to the shape of the old one: the quarter
                            // of y, or its first s1.Length characters. A wildcard suffix is
                            // restored afterwards.
                            s1 = DateToQuart(y);
                        }
                        else
                        if (s1 != "pack")
                        {
                            s1 = y.Substring(0, s1.Length);
                        }
                        if (this.PackName.EndsWith("*", StringComparison.Ordinal))
                            s1 = s1 + '*';
                        this._activeItem = null;
                        this.PackName = s1;
                        return;
                    }
                }
                // Plain buttons select their tag directly. Setting PackName stores and broadcasts
                // it.
                _activeItem = item;
                PackName = _activeItem.Tag as string;
            }
            finally
            {
                this.ResumeLayout();
            }
        }
        /// <summary>
        /// Any pack change reported by the class rebuilds the panel from fresh packs.
        /// </summary>
        private void Class_OnPackChange(string Pack, PackEventEnum PackEvent)
        {
            this.Init(this._class, this.PackName);
        }
        /// <summary>
        /// Remote events only restyle and recount; the button list is kept.
        /// </summary>
        private void Class_RemoteEvent(Item sender)
        {
            this.SetControls();
        }
        /// <summary>
        /// Inserts a date shortcut or arrow button at the left end, storing the target value in
        /// Tag. It starts gray unless its value is already selected.
        /// </summary>
        private void CreateItem(string text, string path)
        {
            var button = new ToolStripButton(text);
            this.Items.Insert(0, button);
            button.Tag = path;
            button.AccessibleName = text;
            button.ForeColor = Color.Gray;
            button.Click += this.button_Click;
            if (path == this.PackName)
            {
                button.ForeColor = Color.Black;
            }
        }
        /// <summary>
        /// Creates one strip button for a pack value. Users show their label, and in date or
        /// grouped modes values are collapsed to a year or prefix button, skipped if one with that
        /// name already exists.
        /// </summary>
        protected void CreateItem(object val, int imageIndex)
        {
            string val1;
            string val2;
            QUALENIXUser u = val as QUALENIXUser;
            if (u != null)
            {
                val1 = u.Id;
                // The current user gets no button, and neither does any user when no user object
                // is connected.
                if (Common.Connection.UserObject == null || val1 == Common.Connection.UserObject.Id)
                    return;
                val2 = u.Label;
            }
            else
            {
                val1 = val.ToString().ToUpper();
                // Fifteen-character values are first looked up as users through the class host.
                // Values over 8 characters are shortened with Utils.TextTrim.
                if (val1.Length == 15)
                {
                    var iuser = ((StructureItem)this.Class.Host).GetUser(val1);
                    if (iuser != null)
                        val2 = iuser.Label;
                    else
                        val2 = Utils.StartUpper(Utils.TextTrim(val1, 8));
                }
                else if (val1.Length > 8)
                {
                    val2 = Utils.StartUpper(Utils.TextTrim(val1, 8));
                }
                else
                    val2 = Utils.StartUpper(val1);
            }
            // Опции
            var newLine = true;
            var longText = val1;
            var toolTip = Utils.StartUpper(val1);

            switch (this.PackMode)
            {
                case PackMode.NotUse:
                    break;
                case PackMode.Day:
                case PackMode.Month:
                case PackMode.Quart:
                case PackMode.Year:
                    // In date modes a value such as "2024-05-14" becomes a "2024" year button
                    // inserted at the left end and tagged with the year.
                    if (val1.Length > 3)
                    {
                        val2 = PackToolStrip.GetYearStringFromDateString(val1);
                        if (this.SearchPackItem(val2))
                            return;
                        newLine = false;
                        longText = val2;
                    }
                    break;
                default:
                    // In grouped mode only the first _cutSize uppercase characters become a
                    // button. For _cutSize 3, "Alpha" gives "ALP", tagged "ALP".
                    if (this._cutSize > 0)
                    {
                        val2 = val1.ToUpper();
                        if (val2.Length > this._cutSize)
                            val2 = val2.Substring(0, this._cutSize);
                        //Теперь проверяем, есть ли такой элемент у нас в списке
                        if (this.SearchPackItem(val2))
                            return;
                        //Если нет, то добавляем
                        toolTip = val2 + "...";
                        longText = val2;
                    }
                    break;
            }

            // Special values get fixed labels and start a new button at the right. "*" is labelled
            // as the whole period for date packs and as everything otherwise.
            if (val2.Equals("pack", StringComparison.OrdinalIgnoreCase))
            {
                val2 = "?";
                newLine = true;
            }
            else
            if (val2 == "*")
            {
                // The all-values button of a per-user strip carries the user icon.
                if (this is PackByUser)
                    imageIndex = Images.GetImageIndex(Icons.User16);
                if (this.Pack != null && this.Pack.IsDate)
                {
                    val2 = "Весь период";
                    toolTip = "Весь период";
                }
                else
                {
                    val2 = "Все";
                    toolTip = "Все";
                }
                newLine = true;
            }
            else
            if (val2 == "more")
            {
                val2 = "Еще...";
                toolTip = "Еще...";
                newLine = true;
            }
            else
            if (val2.Equals("prd", StringComparison.OrdinalIgnoreCase))
            {
                val2 = "Период";
                newLine = true;
                toolTip = "Выбор периода";
            }
            else
                if (this is PackByUser && val2.Equals("мои", StringComparison.OrdinalIgnoreCase))
                {
                    longText = "";
                    toolTip = "Только мои";
                }

            //Теперь создаем элемент
            ToolStripItem button;
            // Ordinary buttons are appended, while year buttons are inserted at the left end.
            if (newLine)
                button = Items.Add(val2);
            else
            {
                button = new ToolStripButton(val2);
                this.Items.Insert(0, button);
            }
            button.ToolTipText = toolTip;
            button.Tag = longText;
            button.ForeColor = Common.ForeColorInactive;
            button.AccessibleName = val2;
            button.ImageIndex = imageIndex;
            button.Click += this.button_Click;
            int i;
            // A registered icon for the raw value overrides the passed index.
            if (this.images.TryGetValue(val1.ToLower(), out i))
                button.ImageIndex = i;
            // Comparison uses the uppercased value, so only an identical PackName shows black at
            // creation. The timer tick restyles afterwards.
            if (val1 == PackName)
                button.ForeColor = Color.Black;
        }
        /// <summary>
        /// Maps a date string to its quarter. "2024-05-14" gives month 5 and so "2024-Q2". A ready
        /// "2024-Q3" is returned as is. Strings under 7 characters or without month digits give an
        /// empty string.
        /// </summary>
        private string DateToQuart(string dateText)
        {
            //Выдает date в виде Q
            if (dateText == null || dateText.Length < 7)
                return string.Empty;
            dateText = dateText.ToUpper();
            if (dateText.Length == 7 && dateText.IndexOf("Q", StringComparison.CurrentCultureIgnoreCase) == 5)
                return dateText;
            int mes;
            if (!int.TryParse(dateText.Substring(5, 2), out mes))
                return string.Empty;
            if (mes < 4)
                mes = 1;
            else
            if (mes < 7)
                mes = 2;
            else
            if (mes < 10)
                mes = 3;
            else
                mes = 4;
            return PackToolStrip.GetYearStringFromDateString(dateText) + "-Q" + mes;
        }
        /// <summary>
        /// First four characters as the year, or empty for null or shorter input.
        /// </summary>
        private string DateToYear(string dateText)
        {
            if (dateText == null || dateText.Length < 4)
                return string.Empty;
            return PackToolStrip.GetYearStringFromDateString(dateText);
        }
        /// <summary>
        /// Requires at least four characters; callers check the length first.
        /// </summary>
        private static string GetYearStringFromDateString(string dateText)
        {
            return dateText.Substring(0, 4);
        }
        /// <summary>
        /// Checks that characters 5 and 6 parse as a month before returning "yyyy-MM". Otherwise it
        /// returns empty.
        /// </summary>
        private string DateToMonth(string dateText)
        {
            //Выдает date в месяц
            if (dateText == null || dateText.Length < 7)
                return string.Empty;
            int mes;
            if (!int.TryParse(dateText.Substring(5, 2), out mes))
                return string.Empty;
            return PackToolStrip.GetYearMonthStringFromDateString(dateText);
        }
        /// <summary>
        /// Requires at least seven characters.
        /// </summary>
        private static string GetYearMonthStringFromDateString(string dateText)
        {
            return dateText.Substring(0, 7);
        }
        /// <summary>
        /// Turns a pack value into caption text. After removing '*', "2024" gives "2024 г.",
        /// "2024-Q2" gives "2 кв. 2024 г." and "2024-P1" gives "1 пол. 2024 г.". A plain month uses
        /// Utils.GetMonthYearText, and anything unrecognised gives "?".
        /// </summary>
        private string DateToText(string dateText)
        {
            //Выдает date в текстовую информацию
            if (dateText == null || dateText.Length < 4 || dateText == "pack")
                return "?";
            dateText = dateText.Replace("*", "");
            int year;
            int.TryParse(PackToolStrip.GetYearStringFromDateString(dateText), out year);
            if (dateText.Length == 4)
                return year + " г.";
            if (dateText.Length < 7) return "?";
            int mes;
            int.TryParse(dateText.Substring(5, 2), out mes);
            if (dateText.Length == 7)
            {
                if (dateText.IndexOf('Q') >= 0)
                    return dateText[6] + " кв. " + year + " г.";
                if (dateText.IndexOf('P') >= 0)
                    return dateText[6] + " пол. " + year + " г.";
                if (mes > 0)
                    return Utils.GetMonthYearText(new DateTime(year, mes, 1));
            }
            else
                if (dateText.Length >= 10)
                {
                    // Week values carry the week digit at index 9 after year and month, for
                    // example "2024-05-W2".
                    if (dateText.IndexOf('W') >= 0)
                    {
                        return dateText[9] + " нед. " + Utils.GetMonthYearText(new DateTime(year, mes, 1));
                    }
                    DateTime d;
                    if (DateTime.TryParse(dateText, out d))
                        return d.ToLongDateString();
                    // A ';' list that is not a single date is shown as its first and last entries
                    // joined by " по ", each converted recursively.
                    var p = dateText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length > 1)
                        return DateToText(p[0]) + " по " + DateToText(p[p.Length - 1]);
                }
            return "?";
        }
        /// <summary>
        /// Rebuilds all buttons from the value list. It then adds the mode's shortcuts, arrows and
        /// period button. The finally block adds the all-values button and schedules a restyle even
        /// if building failed.
        /// </summary>
        private void FillPanel(ICollection<object> list)
        {
            try
            {
                this.SuspendLayout();
                // Forces Packs to be rebuilt on next use, since the previous grouping may no
                // longer match.
                this._packs = null;
                this.Items.Clear();
                foreach (var v in list)
                    this.CreateItem(v, -1);
                switch (this.PackMode)
                {
                    case PackMode.Day:
                        // The previous-period shortcut appears only when that exact value is in
                        // the list. The current-period one is always added.
                        if (list.Contains(this.PriorPeriod))
                            this.CreateItem("Вчера", this.PriorPeriod);
                        this.CreateItem("День", this.CurrentPeriod);
                        // Arrows are useful only with at least two values. "<" is inserted last,
                        // so it ends up leftmost.
                        if (list.Count > 1)
                        {
                            this.CreateItem(">", ">");
                            this.CreateItem("<", "<");
                        }
                        break;
                    case PackMode.Month:
                        if (list.Contains(this.PriorPeriod))
                            this.CreateItem("Пр.мес.", this.PriorPeriod);
                        this.CreateItem("Месяц", this.CurrentPeriod);
                        if (list.Count > 1)
                        {
                            this.CreateItem(">", ">");
                            this.CreateItem("<", "<");
                        }
                        break;
                    case PackMode.Quart:
                        if (list.Contains(this.PriorPeriod))
                            this.CreateItem("Пр.кв.", this.PriorPeriod);
                        this.CreateItem("Квартал", this.CurrentPeriod);
                        if (list.Count > 1)
                        {
                            this.CreateItem(">", ">");
                            this.CreateItem("<", "<");
                        }
                        break;
                }
                if (this.IsDateMode)
                    this.CreateItem("prd", Images.GetImageIndex(Icons.Calendar16));
            }
            finally
            {
                // The all-values entry is added even when the list is empty, and last, so it sits
                // at the right end.
                this.CreateItem("*", -1);
                this.ResumeLayout(true);
                this.SetControls();
            }
        }
        /// <summary>
        /// Returns the first menu entry whose text matches exactly, or null.
        /// </summary>
        private ToolStripMenuItem FindItem(ToolStripItemCollection Items, string p)
        {
            foreach (ToolStripItem i in Items)
                if (i.Text == p)
                    return (ToolStripMenuItem)i;
            return null;
        }
        /// <summary>
        /// Finds the button matching PackName. An exact tag match (ignoring case) is tried first.
        /// Then come a lowercase tag match, the year of the name in date modes, and any tag the
        /// name starts with.
        /// </summary>
        private ToolStripItem GetActiveItem()
        {
            var path = this.PackName.ToLower();
            // For non-date packs the trailing wildcard is dropped: "a*" gives "a" and "abc*" gives
            // "abc", matching grouped prefix tags.
            if (this.Pack != null && !this.Pack.IsDate)
                if (path.Length == 2 && path[1] == '*')
                    path = path[0] + "";
                else
                {
                    var p = path.LastIndexOf('*');
                    if (p > 0)
                        path = path.Substring(0, p);
                }
            foreach (var i in this.Items)
            {
                var tag = ((ToolStripItem)i).Tag as string;
                if (path.Equals(tag, StringComparison.OrdinalIgnoreCase))
                    return (ToolStripItem)i;
            }
            foreach (var i in this.Items)
            {
                var tag = ((((ToolStripItem)i).Tag as string).ToLower());
                if (path == tag)
                    return (ToolStripItem)i;
                // In date modes "2024-05*" matches the "2024" year button when no shortcut has the
                // exact tag.
                if (this.IsDateMode)
                    if (this.DateToYear(path) == tag)
                        return (ToolStripItem)i;
                if (path.StartsWith(tag))
                    return (ToolStripItem)i;
            }
            return null;
        }
        /// <summary>
        /// Builds the full '#' path that would result if this strip selected path and the other
        /// strips kept their masks. With three strips where this is the second, the result is
        /// "*#x#abc".
        /// </summary>
        private string GetActivePath(string path)
        {
            if (string.IsNullOrEmpty(path) || this.Parent == null)
                return string.Empty;
            var result = new StringBuilder();
            foreach (PackToolStrip item in this.Parent.Controls)
            {
                if (item is PackByUser)
                    continue;
                if (result.Length > 0)
                    result.Append('#');
                // PackByUser strips are skipped in both Index and here, so the segment positions
                // match.
                if (item == this)
                    result.Append(path);
                else
                    result.Append(item.PackMask);
            }
            return result.ToString();
        }
        /// <summary>
        /// Reattaches to cls, rebuilds Packs and the snapshot, and refills the panel. The pack name
        /// already set on the strip drives the highlight.
        /// </summary>
        public void Init(Class cls, string pack)
        {
            if (cls == null)
                return;
            //забираем пакеты и заполняем панель
            if (this.Class != null)
                this.Class.OnPackChange -= this.Class_OnPackChange;
            // A different class triggers the Class setter's InitPanel here, before the lists are
            // reset below.
            this.Class = cls;
            this._packs_list.Clear();
            this._packs = null;
            this._packs_list.AddRange(this.Packs);
            this.FillPanel(this._packs_list);
            // Removing before adding keeps exactly one handler even if InitPanel or an earlier
            // call already subscribed.
            if (this.Class != null)
            {
                this.Class.OnPackChange -= this.Class_OnPackChange;
                this.Class.OnPackChange += this.Class_OnPackChange;
            }
            this.SetControls();
        }
        internal void Init(Pack pd)
        {
            if (pd == null)
                return;
            // Stores the description so PackMode follows it, then builds the panel for its class.
            this._packDescription = pd;
            //Текущая дата, по которой определяем, что есть текущий пакет
            var today = _packDescription.IsDate ? this.DateNowString : string.Empty;
            this.Init(pd.Class, today);
            this.SetControls();
        }
        /// <summary>
        /// PackName is set while the old mode is still active; PackMode changes only afterwards.
        /// </summary>
        public void Init(PackMode mode)
        {
            this.PackName = this.DateNowString;
            this.PackMode = mode;
        }
        public void InitPanel(string pack)
        {
            this.Init(this.Class, pack);
        }
        /// <summary>
        /// Restores the stored selection for this class and strip, adjusting date values to the
        /// current period. It then rebuilds the panel with that selection.
        /// </summary>
        public void InitPanel()
        {
            if (this.Class != null)
            {
                this.Class.OnPackChange -= this.Class_OnPackChange;
                this.Class.RemoteEvent -= this.Class_RemoteEvent;
                // The default "ПАКЕТ НЕ ВЫБРАН!!!" is returned when nothing is stored under the
                // key.
                var pack = this.GetPackName();
                if (pack.Contains(';'))
                {
                    var packs = pack.Split(';');
                }
                else
                {
                    var splitted = pack.Split('-');
                    var now = DateTime.Now;
                    var success = false;
                    if (splitted.Length == 3)
                        success = DateTime.TryParse(pack, out now);
                    if (pack != "*")
                    {
                        if (this.IsDateMode)
                        {
                            // In date modes the unset placeholder, "current_period", or a stored
                            // date equal to today is replaced by the current period. On 2024-05-14
                            // in Month mode, "2024-05-14" becomes "2024-05".
                            if ((pack == "ПАКЕТ НЕ ВЫБРАН!!!") || (pack == "current_period")
                                || ((pack.Length == 10) && success && now.ToShortDateString() == DateTime.Now.ToShortDateString()))
                                pack = this.CurrentPeriod;
                        }
                    }
                }
                // Event handlers are detached while PackName is set, so the store and notification
                // do not re-enter the class handlers.
                this.PackName = pack;
                this.Class.OnPackChange += this.Class_OnPackChange;
                this.Class.RemoteEvent += this.Class_RemoteEvent;
            }
            this.InitPanel(this.PackName);
        }
        /// <summary>
        /// Reads the stored selection. On the first call only, a stored "*" is replaced by the
        /// last, highest-sorting value of Packs when one exists.
        /// </summary>
        protected virtual string GetPackName()
        {
            var key = this.Class.Id + '.' + this.Index.ToString(CultureInfo.InvariantCulture);
            string pack;
            if (_firstRun)
            {
                pack = PackIni.ReadString(key, "ПАКЕТ НЕ ВЫБРАН!!!");
                if (pack.Equals("*"))
                {
                    var i = Packs.LastOrDefault();
                    if (i != null)
                        pack = i.ToString();
                }
                _firstRun = false;
            }
            else
                pack = PackIni.ReadString(key, "ПАКЕТ НЕ ВЫБРАН!!!");
            return pack;
        }
        /// <summary>
        /// Поиск элемента в коллекции по наименованию элемента
        /// </summary>
        private bool SearchPackItem(string text)
        {
            // Matches on AccessibleName, which holds the button's short label such as a year or
            // prefix.
            foreach (var val in Items)
                if (((ToolStripItem)val).AccessibleName == text)
                    return true;
            return false;
        }
        /// <summary>
        /// Установка заднего фона и шрифта активному пакету
        /// </summary>
        public virtual void SetControls()
        {
            // Visibility is recalculated immediately; the restyle itself waits for the timer tick.
            this.IsVisible = this.PackMode != PackMode.NotUse && this._packs_list.Count > 0;
            // Stopping before starting resets the countdown, so bursts of calls coalesce into one
            // tick.
            this.SetControlsTimer.Stop();
            this.SetControlsTimer.Start();
        }
        /// <summary>
        /// Shows the pack description's text when there is one.
        /// </summary>
        public override string ToString()
        {
            if (this.Pack != null)
                return this.Pack.ToString();
            return base.ToString();
        }
        /// <summary>
        /// Menu selections clear _activeItem so the timer tick looks up the active button again
        /// from the new PackName.
        /// </summary>
        private void item_Click(object sender, EventArgs e)
        {
            contextMenuStrip1.Close();
            var item = (ToolStripItem)sender;
            this._activeItem = null;
            this.PackName = item.Tag as string;
        }
        /// <summary>
        /// Rebuilds a month's day list on each opening. Days present in Packs are listed, and if
        /// there are none every day of the month is offered.
        /// </summary>
        private void month_item_DropDownOpening(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem)sender;
            // The first two entries are the disabled "Дни:" label and separator added by
            // AddMonthItem, and they are kept.
            while (item.DropDown.Items.Count > 2)
                item.DropDown.Items.RemoveAt(item.DropDown.Items.Count - 1);
            var year = ((string)item.Tag).Replace("*", "");
            DateTime dt;
            foreach (var p in this.Packs)
            {
                var s = p as string;
                // The tag without '*' is a "yyyy-MM" key, so StartsWith selects packs of that
                // month.
                if (s != null && s.Length >= 10 && s.StartsWith(year))
                {
                    var day = s.Substring(0, 10);
                    if (DateTime.TryParse(day, out dt))
                    {
                        var dday = (ToolStripMenuItem)item.DropDown.Items.Add(dt.ToLongDateString());
                        dday.Tag = day;
                        dday.Click += this.item_Click;
                        dday.Checked = dday.Text == this.PackName;
                    }
                }
            }
            if (item.DropDown.Items.Count > 2)
                return;
            if (!DateTime.TryParse(year + "-01", out dt))
                return;
            // Fallback when no pack matched. For key "2024-02", DaysInMonth gives 29 entries
            // tagged "2024-02-01" to "2024-02-29".
            for (var i = 1; i <= DateTime.DaysInMonth(dt.Year, dt.Month); i++)
            {
                dt = new DateTime(dt.Year, dt.Month, i);
                var dday = (ToolStripMenuItem)item.DropDown.Items.Add(dt.ToLongDateString());
                dday.Tag = dt.ToString("s").Substring(0, 10);
                dday.Click += this.item_Click;
                dday.Checked = dday.Text == this.PackName;
            }
        }
        /// <summary>
        /// Keeps the strip transparent whatever back color is assigned.
        /// </summary>
        private void PackControl_BackColorChanged(object sender, EventArgs e)
        {
            this.BackColor = Color.Transparent;
        }
        /// <summary>
        /// Detaches from class events once the window handle is gone, so the class no longer calls
        /// into this strip.
        /// </summary>
        private void PackControl_HandleDestroyed(object sender, EventArgs e)
        {
            if (this.Class != null)
            {
                this.Class.OnPackChange -= this.Class_OnPackChange;
                this.Class.RemoteEvent -= this.Class_RemoteEvent;
            }
            this.HandleDestroyed -= this.PackControl_HandleDestroyed;
        }
        /// <summary>
        /// Rebuilds a quarter's month list on each opening, keeping the two header entries. It adds
        /// a month entry for each pack in that quarter, and AddMonthItem merges repeats.
        /// </summary>
        private void quart_item_DropDownOpening(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem)sender;
            while (item.DropDown.Items.Count > 2)
                item.DropDown.Items.RemoveAt(item.DropDown.Items.Count - 1);
            var quart = ((string)item.Tag).Replace("*", "");
            foreach (var p in this.Packs)
            {
                var s = p as string;
                if (s != null && this.DateToQuart(s) == quart)
                    this.AddMonthItem(s, item.DropDown.Items);
            }
        }
        /// <summary>
        /// One-shot restyle. Inactive buttons become unchecked, gray (white on a gray background)
        /// and regular with their short label. The active button becomes checked, dark green and
        /// bold.
        /// </summary>
        private void set_controls_timer_Tick(object sender, EventArgs e)
        {
            this.SetControlsTimer.Stop();
            this.SuspendLayout();
            //Активный пакет
            this._activeItem = this.GetActiveItem();
            // Items created by this strip come from ToolStrip.Items.Add(string) or new
            // ToolStripButton, so they are buttons and cmd is set.
            foreach (ToolStripItem item in this.Items)
                if (item.Alignment == ToolStripItemAlignment.Left)
                {
                    ToolStripButton cmd = item as ToolStripButton;
                    // Buttons sharing the active tag are highlighted too, for example a shortcut
                    // and a duplicate with the same value.
                    if (this._activeItem == null || (item != this._activeItem && (string)item.Tag != (string)this._activeItem.Tag))
                    {
                        if (cmd != null)
                            cmd.Checked = false;
                        if (BackColor.ToArgb() == Color.Gray.ToArgb())
                            item.ForeColor = Color.White;
                        else
                            item.ForeColor = Color.Gray;
                        item.Font = this.RegularFont;
                        if (!string.IsNullOrEmpty(item.AccessibleName))
                            item.Text = item.AccessibleName;
                        if (item.ImageIndex > 0)
                            cmd.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    }
                    else
                    {
                        cmd.Checked = true;
                        item.ForeColor = Color.DarkGreen;
                        item.Font = this.SelectedFont;
                        // In date modes the active caption and the strip's Text show the full
                        // selection, for example "2 кв. 2024 г.", rather than the year label.
                        if (this.IsDateMode && this.PackName != "*")
                            this.Text = item.Text = DateToText(this.PackName);
                        else
                            item.Text = item.AccessibleName;
                        if (item.ImageIndex > 0) cmd.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    }
                    if (string.IsNullOrEmpty(item.Text))
                        item.Text = "?";
                    //Назначаем иконку
                    var hint = (string)item.Tag;
                    int icon;
                    // A registered icon for the tag overrides the current image.
                    if (this.images.TryGetValue(hint, out icon))
                        item.ImageIndex = icon;
                    //Если есть пакет, подсчитываем объекты в нем
                    if (this._packDescription != null && !this.IsDateMode && !this.Class.HidePackObjectsCount
                        && !hint.Equals("*"))
                    {
                        // Object counts apply only to non-date levels of a described pack whose
                        // class does not hide counts. Each button is counted with the full path it
                        // would select, and nonzero counts are appended as " [n]".
                        var path = GetActivePath(hint);
                        if (path.Length != 0)
                        {
                            var cnt = this.Class.GetPackObjectCount(path + "*", this.PackControl.UserMask);
                            if (cnt != 0)
                                item.Text = item.Text + " [" + cnt + "]";
                        }
                    }
                }
            this.ResumeLayout(true);
            this.Invalidate();
        }
        public event PackEvent OnChangePack;
        /// <summary>
        /// Disposes once. It releases the timer, fonts, packs, the shared INI and collections
        /// through Services.Visual and detaches class events; exceptions in that part are ignored.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
                return;
            if (disposing)
            {
                // The base ToolStrip is disposed first; cleanup of this strip's own fields
                // follows.
                base.Dispose(disposing);
                try
                {
                    if (SetControlsTimer != null)
                    {
                        this.SetControlsTimer.Stop();
                        this.SetControlsTimer.Tick -= set_controls_timer_Tick;
                        this.SetControlsTimer = null;
                    }
                    this.BackColorChanged -= this.PackControl_BackColorChanged;
                    this.HandleDestroyed -= this.PackControl_HandleDestroyed;
                    if (this.Pack != null)
                    {
                        this.Pack.Dispose();
                        this.Pack = null;
                    }
                    if (_packDescription != null)
                    {
                        _packDescription.Dispose();
                        _packDescription = null;
                    }
                    // The INI store is static, so this also resets it for every other strip.
                    if (_PackIni != null)
                    {
                        _PackIni.Dispose();
                        _PackIni = null;
                    }
                    if (this.RegularFont != null)
                    {
                        this.RegularFont.Dispose();
                        this.RegularFont = null;
                    }
                    if (this.SelectedFont != null)
                    {
                        this.SelectedFont.Dispose();
                        this.SelectedFont = null;
                    }
                    if (_class != null)
                    {
                        _class.OnPackChange -= this.Class_OnPackChange;
                        _class.RemoteEvent -= this.Class_RemoteEvent;
                        _class = null;
                    }
                    Services.Visual.ClearAndDispose(this.contextMenuStrip1);
                    if (_activeItem != null)
                    {
                        Services.Visual.ClearAndDispose(_activeItem);
                        this._activeItem = null;
                    }
                    if (images != null)
                    {
                        images.Clear();
                        Services.Visual.ClearAndDispose(this.images);
                        this.images = null;
                    }
                    if (_packs_list != null)
                    {
                        _packs_list.Clear();
                        Services.Visual.ClearAndDispose(_packs_list);
                        _packs_list = null;
                    }
                    // A PackControl parent is cleared and disposed along with the strip.
                    if (Parent != null && Parent is PackControl)
                    {
                        Services.Visual.ClearAndDispose(Parent);
                        Parent = null;
                    }
                    if (_packs != null)
                    {
                        _packs.Clear();
                        Services.Visual.ClearAndDispose(_packs);
                        _packs = null;
                    }
                    this.OnChangePack = null;
                    Services.Visual.ClearBeforeBase(this);
                }
                catch { }
            }
            // components owns the timer and context menu created at construction.
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
                if (this.components != null)
                    this.components.Dispose();
            }
        }
    }
}
