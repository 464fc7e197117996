/*
 * Shows a period picker: a caption button between "<" and ">" buttons, where the period is a year,
 * a month, a day or the whole range, each encoded as a string tag. From a list of date strings it
 * builds a context menu tree. Years sit at the top level, followed by "Весь период". Each year
 * holds its months and each month holds its days, and every level starts with a disabled header
 * and a separator. Any choice, from the menu or from the arrows, goes through tsmi_Click, which
 * stores the tag in Date, raises OnChangeDate and remembers the item in _tsmiLastSelect.
 * SetControls then enables the arrows from that item's position within its own menu level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using qualenix.Services;

namespace qualenix
{
    public class DatePeriodControl : UserControl
    {
        /// <summary>Дата выбранного периода</summary>
        private String _date;
        /// <summary>
        /// The tag length decides the caption: 5 is a year tag such as "2017*", 8 is a month tag
        /// such as "2017-05*", and 10 is a day such as "2017-05-30". Any other length, including
        /// the one-character "*" for the whole period, leaves the button text as it was.
        /// </summary>
        public String Date
        {
            get { return _date; }
            set
            {
                _date = value;
                switch (_date.Length)
                {
                    case 5:
                        sbtnList.Text = GetCaptionYear(_date);
                        break;
                    case 8:
                        sbtnList.Text = GetCaptionMonth(_date);
                        break;
                    case 10:
                        sbtnList.Text = GetCaptionDay(_date);
                        break;
                }
            }
        }
        /// <summary>
        /// Menu item whose tag matches the current Date. Its position inside its owner's item list
        /// drives the arrow buttons, and null means nothing has been selected yet.
        /// </summary>
        private ToolStripMenuItem _tsmiLastSelect = null;

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip cmsDropDownMenu;
        private DevExpress.XtraEditors.SimpleButton sbtnLeft;
        private DevExpress.XtraEditors.SimpleButton sbtnList;
        private DevExpress.XtraEditors.SimpleButton sbtnRight;

        public DatePeriodControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Date is set before Init so that CreateToolStripMenuItem can recognise the item whose tag
        /// equals currentDate and remember it. This lets SetControls enable the arrows right away.
        /// </summary>
        public DatePeriodControl(List<string> dates, String currentDate)
            : this()
        {
            Date = currentDate;
            Init(dates);
        }
        /// <summary>
        /// Adds a disabled caption item, tagged with its own text, plus a separator, but only when
        /// no item with that tag exists yet. Repeated calls for each month or day therefore still
        /// give one header per submenu. This pair occupies indices 0 and 1, which SetControls
        /// relies on.
        /// </summary>
        private void CreateToolStripMenuColumnHeader(ToolStripItemCollection items, string text)
        {
            if (FindToolStripItem(items, text) == null)
            {
                items.Add(new ToolStripMenuItem(text) { Enabled = false, Tag = text });
                items.Add(Menus.CreateSeparator());
            }

        }
        private ToolStripMenuItem CreateToolStripMenuItem(string text, string tag, EventHandler eventHandlerClick)
        {
            //Создание выпадающего меню. Отдельный блок, потому что одинаковый код встречается 3 раза
            ToolStripMenuItem tsmi = new ToolStripMenuItem(text);
            tsmi.Tag = tag;
            tsmi.Click += new EventHandler(eventHandlerClick);
            // Remembering the item whose tag equals the current date restores the selection after
            // the menu is rebuilt.
            if (_date == tag)
            {
                _tsmiLastSelect = tsmi;
            }
            return tsmi;
        }
        private void FillcmsDropDownMenu(List<String> dates)
        {
            cmsDropDownMenu.Items.Clear();
            FillcmsDropDownMenuDays(dates);
        }
        /// <summary>
        /// The year and month levels are built first because days are attached by looking up their
        /// parent items by tag. For example, "2017-05-30" goes under the year "2017*" and then
        /// under the month "2017-05*". Days are not deduplicated, so a repeated date gives a
        /// repeated item.
        /// </summary>
        private void FillcmsDropDownMenuDays(List<String> dates)
        {
            FillcmsDropDownMenuYears(dates);
            FillcmsDropDownMenuMonths(dates);
            foreach (string sDate in dates)
            {
                if (string.IsNullOrEmpty(sDate) || (sDate.Length < 7))
                {
                    continue;
                }
                ToolStripMenuItem tsmiYear = FindToolStripItem(cmsDropDownMenu.Items, sDate.Substring(0, 4) + "*");
                // If a parent item is not found, the whole loop ends, so no later date gets a day
                // item either.
                if (tsmiYear == null)
                {
                    return;
                }

                ToolStripMenuItem tsmiMonth = FindToolStripItem(tsmiYear.DropDown.Items, GetTagMonth(sDate.Substring(0, 7)));
                if (tsmiMonth == null)
                {
                    return;
                }

                CreateToolStripMenuColumnHeader(tsmiMonth.DropDown.Items, "Дни:");
                var tsmiDay = CreateToolStripMenuItem(GetCaptionDay(sDate), sDate, tsmi_Click);

                tsmiMonth.DropDown.Items.Add(tsmiDay);
            }
        }
        /// <summary>
        /// Takes the first seven characters of each date of length 7 or more and removes duplicates
        /// while keeping first-seen order. Each month is hung under its year item, and a month
        /// whose year item is absent is skipped.
        /// </summary>
        private void FillcmsDropDownMenuMonths(List<string> dates)
        {
            List<string> months = new List<string>();
            //Список месяцев в выбранном интервале
            foreach (string date in dates)
            {
                if (string.IsNullOrEmpty(date) || (date.Length < 7))
                {
                    continue;
                }
                months.Add(date.Substring(0, 7));
            }
            months = months.Distinct().ToList();

            //Создание выпадающего меню
            foreach (string month in months)
            {
                ToolStripMenuItem tsmiYear = FindToolStripItem(cmsDropDownMenu.Items, month.Substring(0, 4) + "*");
                if (tsmiYear == null)
                {
                    continue;
                }
                CreateToolStripMenuColumnHeader(tsmiYear.DropDown.Items, "Месяцы:");
                var tsmiMonth = CreateToolStripMenuItem(GetCaptionMonth(month), GetTagMonth(month), tsmi_Click);
                tsmiYear.DropDown.Items.Add(tsmiMonth);
            }
        }
        /// <summary>
        /// Top-level layout: the header and separator at indices 0 and 1, then one item per
        /// distinct four-character year prefix in first-seen order, and finally "Весь период" with
        /// the tag "*".
        /// </summary>
        private void FillcmsDropDownMenuYears(List<string> dates)
        {
            CreateToolStripMenuColumnHeader(cmsDropDownMenu.Items, "Годы:");
            List<string> years = new List<string>();
            //Список годов в выбранном интервале
            foreach (string date in dates)
            {
                if (string.IsNullOrEmpty(date))
                {
                    continue;
                }
                years.Add(date.Substring(0, 4));
            }
            years = years.Distinct().ToList();

            //Создание выпадающего меню
            foreach (string year in years)
            {
                var tsmiYear = CreateToolStripMenuItem(GetCaptionYear(year), year + "*", tsmi_Click);
                cmsDropDownMenu.Items.Add(tsmiYear);
            }
            cmsDropDownMenu.Items.Add(CreateToolStripMenuItem("Весь период", "*", tsmi_Click));
        }
        /// <summary>
        /// Returns the first item whose Tag text equals tag, or null if none does; the match is
        /// cast to ToolStripMenuItem.
        /// </summary>
        private ToolStripMenuItem FindToolStripItem(ToolStripItemCollection items, string tag)
        {
            foreach (ToolStripItem ts in items)
            {
                if (ts.Tag != null && ts.Tag.ToString() == tag)
                {
                    return (ToolStripMenuItem)ts;
                }
            }
            return null;
        }
        /// <summary>
        /// For "2017-05-30" this gives "30 ", then the month name, then " 2017 г.", taking the day
        /// from the last two characters.
        /// </summary>
        private string GetCaptionDay(string day)
        {
            return day.Substring(day.Length - 2, 2) + " " + GetMonthName(day) + " " + GetCaptionYear(day.Substring(0, 4));
        }
        private string GetCaptionMonth(string month)
        {
            return GetMonthName(month) + " " + GetCaptionYear(month.Substring(0, 4));
        }
        private string GetCaptionYear(string year)
        {
            return year.Substring(0, 4) + " г.";
        }
        /// <summary>
        /// Reads the characters at positions 5 and 6 as the month number. A non-number or 0 gives
        /// an empty name; otherwise the current culture supplies the name, so "2017-05" yields that
        /// culture's name for May.
        /// </summary>
        private string GetMonthName(string month)
        {
            int monthNumber;
            if (!int.TryParse(month.Substring(5, 2), out monthNumber))
            {
                monthNumber = 0;
            }
            if (monthNumber == 0)
            {
                return string.Empty;
            }
            return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(monthNumber);
        }
        private string GetTagMonth(string month)
        {
            return month + "*";
        }
        protected void Init(List<string> dates)
        {
            FillcmsDropDownMenu(dates);
            SetControls();
        }
        //СОБЫТИЯ
        public delegate void DateEvent(String date);
        /// <summary>
        /// Событие выбора в контроле
        /// </summary>
        public event DateEvent OnChangeDate;

        /// <summary>
        /// Selects the item right after the remembered one in the same submenu. It relies on
        /// SetControls having disabled this button when no such tagged item exists.
        /// </summary>
        private void sbtnRight_Click(object sender, EventArgs e)
        {
            int itemRigth = _tsmiLastSelect.Owner.Items.IndexOf(_tsmiLastSelect) + 1;
            tsmi_Click(_tsmiLastSelect.Owner.Items[itemRigth], EventArgs.Empty);
        }
        /// <summary>
        /// Index 2 is the first selectable item after the header and separator. SetControls
        /// disables this button there, so the index never falls onto them.
        /// </summary>
        private void sbtnLeft_Click(object sender, EventArgs e)
        {
            int itemLeftt = _tsmiLastSelect.Owner.Items.IndexOf(_tsmiLastSelect) - 1;
            tsmi_Click(_tsmiLastSelect.Owner.Items[itemLeftt], EventArgs.Empty);
        }
        private void sbtnList_Click(object sender, EventArgs e)
        {
            // Toggling AutoSize makes the menu recompute its size, so the Width used below is
            // current.
            cmsDropDownMenu.AutoSize = false;//Еще актуально для некоторых систем
            cmsDropDownMenu.AutoSize = true;//Еще актуально для некоторых систем

            Control control = sender as Control;
            // Places the menu under the caption button with its right edge aligned to the button's
            // right edge, in this control's coordinates.
            var point = new System.Drawing.Point(control.Bounds.Right - cmsDropDownMenu.Width, control.Bounds.Bottom);
            cmsDropDownMenu.Show(this, point);
        }
        private void tsmi_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem clickedToolStripMenuItem = sender as ToolStripMenuItem;
            if (clickedToolStripMenuItem.Tag == null)
            {
                return;
            }
            // The item text is shown first; the Date setter then replaces it for year, month and
            // day tags, while "Весь период" keeps the item text.
            sbtnList.Text = clickedToolStripMenuItem.Text;
            Date = clickedToolStripMenuItem.Tag.ToString();
            // Subscribers are notified before _tsmiLastSelect and the arrow states are updated.
            if (OnChangeDate != null)
            {
                OnChangeDate(Date);
            }
            _tsmiLastSelect = clickedToolStripMenuItem;
            cmsDropDownMenu.Close();
            SetControls();
        }
        /// <summary>
        /// Both arrows start disabled. Left is enabled unless the selection sits at index 2, the
        /// first item after the header and separator. Right is enabled only when the next item,
        /// after skipping one separator, has a tag, so the last item in a list leaves it disabled.
        /// </summary>
        private void SetControls()
        {
            sbtnLeft.Enabled = false;
            sbtnRight.Enabled = false;
            if (_tsmiLastSelect == null)
            {
                //Еще не было еще ни одного выбора
                return;
            }
            int ixtsmiLastSelect = _tsmiLastSelect.Owner.Items.IndexOf(_tsmiLastSelect);
            sbtnLeft.Enabled = ixtsmiLastSelect != 2;
            if (ixtsmiLastSelect == _tsmiLastSelect.Owner.Items.Count - 1)
            {
                return;
            }
            ToolStripItem tsmiNext = _tsmiLastSelect.Owner.Items[++ixtsmiLastSelect];
            if (tsmiNext is ToolStripSeparator)
            {
                tsmiNext = _tsmiLastSelect.Owner.Items[++ixtsmiLastSelect];
            }
            sbtnRight.Enabled = ((tsmiNext as ToolStripMenuItem).Tag != null);

        }

        /// <summary>
        /// The IsDisposed check makes a second call return at once. The base class is disposed
        /// first. Each owned child is then passed to the Services.Visual helper and its field is
        /// cleared, and event subscribers are dropped.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (this.IsDisposed == true) return;//30.05.2017 проверка, что уже удалили объект. 
            base.Dispose(disposing);

            Services.Visual.ClearBeforeBase(this);

            if (this.cmsDropDownMenu != null)
            {
                Services.Visual.ClearAndDispose(this.cmsDropDownMenu);
                this.cmsDropDownMenu = null;
            }

            if (sbtnLeft != null)
            {
                Services.Visual.ClearAndDispose(this.sbtnLeft);
                this.sbtnLeft = null;
            }

            if (sbtnList != null)
            {
                Services.Visual.ClearAndDispose(this.sbtnList);
                this.sbtnList = null;
            }

            if (sbtnRight != null)
            {
                Services.Visual.ClearAndDispose(this.sbtnRight);
                this.sbtnRight = null;
            }
            
            if (_tsmiLastSelect != null)
            {
                Services.Visual.ClearAndDispose(_tsmiLastSelect);
                _tsmiLastSelect = null;
            }
            
            OnChangeDate = null;
            _date = null;
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            Services.Visual.ClearAfterBase(this);
        }

        /// <summary>
        /// Lays the three buttons side by side: left at x 7, the 151-pixel caption button spanning
        /// 30 to 181, and right at 181. None of them take focus. The menu is owned by components,
        /// so it is disposed along with them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmsDropDownMenu = new ContextMenuStrip(this.components);
            this.sbtnLeft = new DevExpress.XtraEditors.SimpleButton();
            this.sbtnList = new DevExpress.XtraEditors.SimpleButton();
            this.sbtnRight = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // cmsDropDownMenu
            // 
            this.cmsDropDownMenu.Name = "cmsDropDownMenu";
            this.cmsDropDownMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // sbtnLeft
            // 
            this.sbtnLeft.AllowFocus = false;
            this.sbtnLeft.Location = new System.Drawing.Point(7, 5);
            this.sbtnLeft.Margin = new Padding(3, 3, 0, 3);
            this.sbtnLeft.Name = "sbtnLeft";
            this.sbtnLeft.Size = new System.Drawing.Size(23, 23);
            this.sbtnLeft.TabIndex = 8;
            this.sbtnLeft.Text = "<";
            this.sbtnLeft.Click += new EventHandler(this.sbtnLeft_Click);
            // 
            // sbtnList
            // 
            this.sbtnList.AllowFocus = false;
            this.sbtnList.Location = new System.Drawing.Point(30, 5);
            this.sbtnList.Margin = new Padding(0, 3, 0, 3);
            this.sbtnList.Name = "sbtnList";
            this.sbtnList.Size = new System.Drawing.Size(151, 23);
            this.sbtnList.TabIndex = 10;
            this.sbtnList.Click += new EventHandler(this.sbtnList_Click);
            // 
            // sbtnRight
            // 
            this.sbtnRight.AllowFocus = false;
            this.sbtnRight.Location = new System.Drawing.Point(181, 5);
            this.sbtnRight.Margin = new Padding(0, 3, 0, 3);
            this.sbtnRight.Name = "sbtnRight";
            this.sbtnRight.Size = new System.Drawing.Size(23, 23);
            this.sbtnRight.TabIndex = 9;
            this.sbtnRight.Text = ">";
            this.sbtnRight.Click += new EventHandler(this.sbtnRight_Click);
            // 
            // DatePeriodControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.sbtnLeft);
            this.Controls.Add(this.sbtnList);
            this.Controls.Add(this.sbtnRight);
            this.DoubleBuffered = true;
            this.Name = "DatePeriodControl";
            this.Size = new System.Drawing.Size(211, 34);
            this.ResumeLayout(false);
        }
    }
}
