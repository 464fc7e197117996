/*
 * Shows one desktop shortcut on a work-table panel: this label draws the item's image, and two
 * sibling labels placed beneath it show a caption and a host name. An icon is built either from a
 * live item or from a saved iconIni entry (tab and full id); in the second case the host and item
 * are resolved lazily from _inPath when Host or Item is first read. Location, caption, host text
 * and an optional method name are written back to the table's iconIni under the panel's
 * AccessibleName. Text and image are rebuilt by SetText, which posts its work to the main
 * synchronization context; host and item Changed events and mouse entry trigger it again. Mouse
 * handlers on all three controls share the selection, drag and click state, and a click runs the
 * item or its chosen method.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using cyroVel.Controls;
using qualenix.forms;
using qualenix.Services;
using Image = System.Drawing.Image;

namespace qualenix
{
    public sealed class IconControl : Label
    {
        #region Instance variables

        /// <summary>
        /// Marks that a Host lookup has been tried; reading Active clears it, so a later Host read
        /// retries while _host is still null.
        /// </summary>
        private bool _host_is_checked;
        private Host _host;
        private LabelControl _host_label;
        private readonly WorkTableControl _tableControl;
        /// <summary>
        /// Set on a left press without Ctrl; cleared on mouse up, on click and when a drag starts.
        /// OnMouseMove does nothing unless it is set.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// Saved path read from iconIni by the tab/full-id constructor; the item constructor leaves
        /// it null. Host and Item resolve from it.
        /// </summary>
        private string _inPath;
        private QualenixItem _item;
        /// <summary>
        /// Key under which this icon is written to and removed from iconIni.
        /// </summary>
        private string _itemId;
        /// <summary>
        /// Caption source; MainText rebuilds it from the item when it is empty or still equals the
        /// host label.
        /// </summary>
        private string _mainText;
        /// <summary>
        /// Blocks DoIconClick while true; set by a Ctrl+press that toggles selection, cleared on
        /// each press and on mouse leave.
        /// </summary>
        private bool moved;
        /// <summary>
        /// Time of the last left press; a drag starts only once more than 100 ms have passed since
        /// it.
        /// </summary>
        private DateTime _mouseDownTime;
        private Boolean _selected;
        private Bitmap _sourceImage;
        /// <summary>
        /// Press point in this control's client coordinates; MoveTo subtracts it so the icon keeps
        /// the spot where it was grabbed.
        /// </summary>
        private Point start;
        private ShadowLabel _text_label;

        #endregion Instance variables

        #region Properties

        /// <summary>
        /// Reading this also clears _host_is_checked, so the check below gives Host another lookup
        /// if it found nothing before. Without a host the icon counts as inactive.
        /// </summary>
        private bool Active
        {
            get
            {
                _host_is_checked = false;
                if (Host == null)
                {
                    return false;
                }

                return Host.OnLine;
            }
        }

        /// <summary>
        ///   Получение размера шрифта наименования объекта иконки рабочего стола
        /// </summary>
        private float CountFontSize
        {
            // Caption/host font size derived from FontSize, e.g. 8.25 / 1.3 ≈ 6.35.
            get { return FontSize/1.3F; }
        }

        /// <summary>
        /// Used in the delete confirmation; before an item resolves it falls back to _startText,
        /// the full name or id with '/' turned into spaces.
        /// </summary>
        private string DisplayLabel
        {
            get
            {
                if (Item == null)
                {
                    return _startText;
                }
                return Item.DisplayLabel;
            }
        }

        /// <summary>
        /// Whenever the stored size differs from CountFontSize, the getter returns a new Font of
        /// that size, so a read does not always return the Font that was set.
        /// </summary>
        public override Font Font 
        {
            get 
            {
                if( base.Font.Size == this.CountFontSize)
                {
                    return base.Font;
                }
                return new Font(base.Font.FontFamily, this.CountFontSize);
            }
            set
            {
                base.Font = value;
            }
        }

        private float FontSize
        {
            get
            {
                float res;
                // Outside 3D mode, or with no measurable parent, the size is fixed. In 3D mode it
                // grows with the vertical position: Top 0 gives 7, Top at half the parent height
                // gives 9.5, the bottom gives 12, and the result is then passed through
                // Tools.between with 7 and 12.
                if (!MainForm.Is3D || Parent == null || Parent.Height == 0)
                {
                    res = 8.25f;
                }
                else
                {
                    res = 7 + 5f*Top/Parent.Height;
                    res = Tools.between(7, res, 12);
                }

                // Large-font mode scales the result, e.g. 8.25 becomes 12.375.
                if (MainForm.LargeFont)
                {
                    return res * 1.5f;
                }

                return res;
            }
        }

        private Host Host
        {
            get
            {
                // The lookup runs only while no host is cached. It tries the connection by path
                // first, then the view context's host. The Changed handler is attached only when a
                // host is found, and because _host is then non-null it is not attached again.
                if (!_host_is_checked && _host == null && _inPath != null && _inPath.Length > 0)
                {
                    _host_is_checked = true;
                    _host = Common.Connection.FindHost(_inPath);
                    if (_host == null && _tableControl != null && _tableControl.ViewContext != null)
                    {
                        _host = _tableControl.ViewContext.Host;
                    }
                    if (_host != null)
                    {
                        _host.Changed += sender => Reset();
                    }
                }
                return _host;
            }
        }

        private LabelControl HostLabel
        {
            get
            {
                if (_host_label == null)
                {
                    // Created hidden on first use; it is a sibling on the same panel rather than a
                    // child, so the constructors set its Parent.
                    _host_label = new LabelControl {Visible = false};
                    if (MainForm.LargeFont)
                    {
                        var a = _host_label.Font;
                        _host_label.Font = new Font(a.FontFamily, a.Size*1.5f);
                    }
                }
                return _host_label;
            }
        }

        private string HostText
        {
            get
            {
                if (Host == null)
                {
                    return string.Empty;
                }
                return Host.Label;
            }
        }

        private int ImageSize
        {
            get
            {
                if (!MainForm.Is3D || Parent == null || Parent.Height == 0)
                {
                    return 32;
                }
                // In 3D mode the image grows with the vertical position in integer steps: Top 100
                // in a 400-pixel parent gives 16 + 12 = 28. The result stays within 8 to 64;
                // outside 3D mode it is 32.
                return Math.Min(Math.Max(16 + 48*Top/Parent.Height, 8), 64);
            }
        }

        public QualenixItem Item
        {
            get
            {
                // Runs only while no item is cached and a host exists. The order is: the view
                // context's remote item, then the host's remote item, wrapped by ItemFactory; if
                // that does not yield a QualenixItem, a walk over the path segments, then itPath,
                // then a split at "/C:".
                if (_item == null && !string.IsNullOrEmpty(_inPath) && Host != null)
                {
                    talriZa.QUALENIXItem res = null;
                    if (_tableControl.ViewContext != null)
                    {
                        res = _tableControl.ViewContext.RemoteItem.FindItem(_inPath);
                    }
                    if (res == null)
                    {
                        res = Host.RemoteItem.FindItem(_inPath);
                    }
                    _item = ItemFactory.getStorageItem(res) as QualenixItem;

                    if (_item == null)
                    {
                        string itPath = string.Empty;
                        string clPath = string.Empty;
                        Item domain = Host;
                        // Walks the path one segment at a time from the host. "qualenix:" and empty
                        // segments are skipped, and segments starting with "C:" or "O:" are also
                        // gathered into itPath as a shorter fallback path.
                        foreach (string subPath in _inPath.Split('/'))
                        {
                            if (string.IsNullOrWhiteSpace(subPath))
                            {
                                continue;
                            }
                            if (subPath == "qualenix:")
                            {
                                continue;
                            }
                            if (subPath.StartsWith("C:") || subPath.StartsWith("O:"))
                            {
                                if (itPath.Length > 0)
                                {
                                    itPath += "/";
                                }
                                itPath += subPath;
                                clPath = subPath;
                            }
                            _item = domain == null ? null : domain.FindItem(subPath);
                            if (_item == null)
                            {
                                break;
                            }
                            domain = _item;                            
                        }
                        if (_item == null && !string.IsNullOrEmpty(itPath) && Host != null)
                        {
                            _item = Host.FindItem(itPath);
                        }
                        if (_item == null && !string.IsNullOrEmpty(clPath) && _inPath.IndexOf("/C:") >= 0)
                        {
                            // Only reached when clPath is set and the path holds a "/C:" segment,
                            // so IndexOf below finds it.
                            int ind = _inPath.IndexOf("/C:");
                            string qpath = _inPath.Substring(ind + 1);
                            string hpath = _inPath.Remove(ind);
                            domain = Host == null ? null : ItemFactory.getStorageItem(Host.RemoteItem.FindItem(hpath));
                            if (domain != null)
                            {
                                foreach (var subPath in qpath.Split('/'))
                                {
                                    _item = domain.FindItem(subPath);
                                    domain = _item;
                                }
                            }
                        }
                    }
                    // A card whose class view is marked Removed counts as not found.
                    if (_item != null && _item.ItemType == ItemType.Card && (_item as ixreTra.Views.ClassView).Removed)
                    {
                        _item = null;
                    }
                    if (_item != null)
                    {
                        // Attached each time the item is resolved from null, so item changes
                        // refresh the text through Reset.
                        _item.Changed += sender => Reset();
                    }
                }
                // Tag is refreshed on every read, including to null.
                Tag = _item;
                return _item;
            }
        }

        private static MainForm MainForm
        {
            get { return Common.MainForm as MainForm; }
        }

        private string MainText 
        {
            get 
            {
                // Rebuilt only while empty or still equal to the host label, so a custom caption
                // set through rename or the ini survives. For example, if the cleared item label
                // is "Orders", the host name is "srv" and the display label is "Orders: Total
                // [srv/Sales]", the host replacements give "Orders\nTotal\n[Sales]". With no item
                // and no stored text the result stays null, and SetText then stops early.
                if (string.IsNullOrEmpty(_mainText) || (Host != null && _mainText == Host.Label))
                {
                    if( Item != null )
                    {
                        _mainText = Item.DisplayLabel;
                    }
                    
                    if( _mainText != null )
                    {
                        if( Item != null )
                        {
                            string label = Utils.ClearLabel(Item.Label);
                            _mainText = _mainText.Replace( label + "/", string.Empty)
                                .Replace( '/' + label, string.Empty )
                                .Replace( '[' + label + ']', string.Empty );
                        }
                        if( Host != null )
                        {
                            string host_name = Utils.ClearLabel(Host.Label);
                            _mainText = _mainText.Replace(" [" + host_name + '/', "\n[")
                                .Replace(" [" + host_name + ']', string.Empty)
                                .Replace(": ", "\n")
                                .Replace(host_name + '/', string.Empty);
                        }
                        _mainText = _mainText.Replace(" [", "\n[");
                    }
                }
                return _mainText;
            }

            set { _mainText = value; }
        }

        public override Size MaximumSize
        {
            // The getter returns MinimumSize, so the control stays at the size that SetText
            // assigns to MinimumSize.
            get { return MinimumSize; }
            set { base.MaximumSize = value; }
        }

        internal bool Moved
        {
            get { return moved; }
        }

        internal Boolean Selected
        {
            get { return _selected; }
            set
            {
                // Selecting paints the caption and host labels steel blue. Deselecting makes all
                // three controls transparent, including this one.
                if (Selected == value)
                {
                    return;
                }
                _selected = value;
                if (_selected)
                {
                    TextLabel.BackColor = Color.SteelBlue;
                    HostLabel.BackColor = Color.SteelBlue;
                }
                else
                {
                    BackColor = Color.Transparent;
                    TextLabel.BackColor = Color.Transparent;
                    HostLabel.BackColor = Color.Transparent;
                }
            }
        }

        private Color TextColor
        {
            get
            {
                // Gray when there is no host or it is offline, light gray with no item, and gray
                // when the item has no part. Otherwise the colour follows the part's item type,
                // and for three types the caption's shadow colour is also set as a side effect;
                // other types keep the previous shadow.
                if (Host == null || !Host.OnLine)
                {
                    return Color.Gray;
                }
                if (Item == null)
                {
                    return Color.LightGray;
                }
                if (Item.Part == null)
                {
                    return Color.Gray;
                }
                switch (Item.Part.ItemType)
                {
                    case ItemType.Property:
                        TextLabel.ShadowColor = Color.DarkGreen;
                        return Color.Lime;
                    case ItemType.Enum:
                        TextLabel.ShadowColor = Color.DarkMagenta;
                        return Color.Pink;
                    case ItemType.Method:
                        TextLabel.ShadowColor = Color.Red;
                        return Color.Yellow;
                    default:
                        return Color.White;
                }
            }
        }

        private ShadowLabel TextLabel
        {
            get
            {
                if (_text_label == null)
                {
                    // Hidden until OnIconControlVisibleChanged shows it along with this control;
                    // the right and bottom padding is 5 pixels.
                    _text_label = new ShadowLabel {Padding = new Padding(0, 0, 5, 5), Visible = false};
                }
                return _text_label;
            }
        }

        #endregion Properties

        #region Constructors and destructors

        /// <summary>
        /// Method run on click instead of the item's default action; empty means Item.Run(). It is
        /// stored as the fourth ini value (index 3).
        /// </summary>
        private String _methodName = string.Empty;
        private readonly string _startText = string.Empty;
        /// <summary>
        /// Sets up look and event wiring shared by the other constructors. Caption and host label
        /// get the same mouse, click and menu handlers, so pressing any of the three acts on the
        /// icon. A desktop setting chooses between double-click and single-click to run.
        /// </summary>
        public IconControl(WorkTableControl parent, Point p)
        {
            DoubleBuffered = true;

            VisibleChanged += OnIconControlVisibleChanged;
            Font = new Font(Font.FontFamily, 6);
            Text = string.Empty;
            HostLabel.Appearance.TextOptions.VAlignment = VertAlignment.Bottom;
            TextLabel.Appearance.TextOptions.VAlignment = VertAlignment.Bottom;
            HostLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            TextLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            Visible = false;
            ImageAlign = ContentAlignment.BottomCenter;

            // _inPath is still null here, so Host is null and TextColor gives gray.
            ForeColor = TextColor;
            // Обработка нажатий для передвигания иконок
            MouseMove += OnMouseMove;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;
            if (Common.CheckParam("Рабочий стол\\Двойной клик", false))
            {
                DoubleClick += OnDoubleClick;
                TextLabel.DoubleClick += OnDoubleClick;
                HostLabel.DoubleClick += OnDoubleClick;
            }
            else
            {
                Click += OnClick;
                TextLabel.Click += OnClick;
                HostLabel.Click += OnClick;
            }

            TextLabel.MouseMove += OnMouseMove;
            TextLabel.MouseEnter += OnMouseEnter;
            TextLabel.MouseLeave += OnMouseLeave;

            TextLabel.MouseDown += OnMouseDown;
            TextLabel.MouseUp += OnMouseUp;

            HostLabel.MouseMove += OnMouseMove;
            HostLabel.MouseEnter += OnMouseEnter;
            HostLabel.MouseLeave += OnMouseLeave;

            HostLabel.MouseDown += OnMouseDown;
            HostLabel.MouseUp += OnMouseUp;

            // Начальные установки
            BackColor = Color.Transparent;
            TextLabel.BackColor = Color.Transparent;
            HostLabel.BackColor = Color.Transparent;

            AutoSize = false;

            Cursor = Cursors.Hand;
            TextLabel.Cursor = Cursors.Hand;
            HostLabel.Cursor = Cursors.Hand;
            TextLabel.ForeColor = TextColor;
            BringToFront();

            // The placeholder item is cleared and replaced in OnContextMenuStripOpening each time
            // the menu opens; caption and host label share this menu.
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add("*");
            ContextMenuStrip.ImageList = Images.ImageList;
            ContextMenuStrip.Opening += OnContextMenuStripOpening;
            HostLabel.ContextMenuStrip = ContextMenuStrip;
            TextLabel.ContextMenuStrip = ContextMenuStrip;

            // Negative coordinates are replaced by 100.
            Left = p.X < 0 ? 100 : p.X;
            Top = p.Y < 0 ? 100 : p.Y;

            // Fully transparent background, also copied to both labels.
            BackColor = Color.FromArgb(0, 0, 0, 0);
            HostLabel.BackColor = BackColor;
            TextLabel.BackColor = BackColor;
            _tableControl = parent;

            HostLabel.ForeColor = Color.LightGray;
            HostLabel.Font = new Font(TextLabel.Font.FontFamily, CountFontSize);
            TextLabel.Left = p.X;
            TextLabel.Top = p.Y;
            // Parent is not yet set at this point, so CorrectPos returns without snapping; the
            // snap happens later from SetText.
            CorrectPos();
            Visible = true;
        }

        /// <summary>
        /// Places the icon on the main form's icon-form work table.
        /// </summary>
        public IconControl(Item item, Point point)
            : this(MainForm.IconForm.workTableControl, item, point)
        {
        }

        /// <summary>
        /// If the table shows a view context and the item does not belong to it, the constructor
        /// returns before storing the item. A PowerUser view is compared by its Base FullId, any
        /// other view by its own FullId, both against item.Base.FullId; such an icon gets no
        /// parent, item or ini entry.
        /// </summary>
        public IconControl(WorkTableControl parent, Item item, Point point) : this(parent, point)
        {
            var ViewContext = _tableControl.ViewContext;
            if (ViewContext != null)
            {
                if(ViewContext.ItemType == ItemType.PowerUser)
                {
                    if(ViewContext.Base.FullId != item.Base.FullId)
                    {
                        return;
                    }
                }
                else if(ViewContext.FullId != item.Base.FullId )
                {
                    return;
                }
            }
            _item = item as QualenixItem;
            // Item is read here only after _item has been set. A non-QualenixItem input makes _item
            // null and this line throws.
            Item.Changed += sender => Reset();
            _host = Item.Host;
            // The labels are placed on the same active panel as siblings, so CorrectPos can
            // position them beneath the image.
            Parent = parent.ActiveIconPanel;
            TextLabel.Parent = Parent;
            HostLabel.Parent = Parent;
            _tableControl = parent;
            _startText = item.FullName.Replace('/', ' ');
            SetText(true);
            // Inside a view context the ini key is relative to it; otherwise it is the item's full
            // id.
            _itemId = _tableControl.ViewContext != null ? _tableControl.ViewContext.GetRelativeId(item) : item.FullId;
            // Writes the new icon to iconIni straight away.
            Save();
        }

        /// <summary>
        /// Recreates an icon from a saved ini entry and stays hidden until it is placed. If full_id
        /// is longer than the current view's FullId, its first viewFullId.Length characters are
        /// replaced by that id, e.g. view "ab" with saved "xy/C:1" gives "ab/C:1".
        /// </summary>
        public IconControl(WorkTableControl parent, String tab, String full_id, Point p) : this(parent, p)
        {
            Visible = false;
            if (_tableControl.ViewContext != null)
            {
                string viewFullId = _tableControl.ViewContext.FullId;
                if (full_id.Length > viewFullId.Length)
                {
                    full_id = viewFullId + full_id.Substring(viewFullId.Length);
                }
            }
            // Reads index 1 (caption) and index 3 (method name), matching the order Save writes:
            // location, MainText, HostText, _methodName.
            MainText = _tableControl.iconIni.ReadArrayValue(tab, full_id, 1);
            _methodName = _tableControl.iconIni.ReadArrayValue(tab, full_id, 3);
            _inPath = full_id;
            _itemId = full_id;
            Control MyParent = parent.ActiveIconPanel;
            if (MyParent != null)
            {
                // Parents are set through Invoke so the panel's controls are changed on the
                // panel's thread.
                MyParent.Invoke(new Action(
                    () =>
                    {
                        Parent = MyParent;
                        TextLabel.Parent = MyParent;
                        HostLabel.Parent = MyParent;
                    }
                    ));
            }
            VisibleChanged += OnIconControlVisibleChanged;
            _startText = (full_id).Replace('/', ' ');
        }

        #endregion Constructors and destructors

        #region Methods and operators

        /// <summary>
        /// Snaps to a 32-pixel grid, rounding to the nearest line; a remainder of exactly 16 rounds
        /// down. Top 47 → 32, Top 49 → 64, and Left −20 → 0, because integer division truncates
        /// toward zero. The caption is then centred under the image and the host label under the
        /// caption. Does nothing while there is no parent.
        /// </summary>
        private void CorrectPos()
        {
            if (Parent == null || IsDisposed)
            {
                return;
            }
            int topGrid = Top/32;
            if (Top - topGrid*32 > 16)
            {
                topGrid++;
            }
            Top = topGrid*32;

            int leftGrid = Left/32;
            if (Left - leftGrid*32 > 16)
            {
                leftGrid++;
            }
            Left = leftGrid*32;


            TextLabel.Top = Top + Height;
            TextLabel.Left = Left - (TextLabel.Width - Width)/2;

            HostLabel.Top = TextLabel.Top + TextLabel.Height;
            HostLabel.Left = Left - (HostLabel.Width - Width) / 2;
        }

        /// <summary>
        /// A second call does nothing because of the IsDisposed check. When disposing, the Visual
        /// service clears around base.Dispose, and the cached host and item references are dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                Services.Visual.ClearBeforeBase(this);
                if (_host != null)
                {
                    _host = null;
                }
                VisibleChanged -= OnIconControlVisibleChanged;
                if (_item != null)
                {
                    _item = null;
                }
            }
            base.Dispose(disposing);
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
            }
        }

        /// <summary>
        /// GetKeyState reports a held key with a negative value; 160 and 17 are the Win32
        /// virtual-key codes for left Shift and Ctrl. With either held, the rubber band only adds
        /// to the selection; otherwise the selection becomes exactly the intersection test.
        /// </summary>
        internal void InArea(Rectangle rect)
        {
            if (Utils.GetKeyState(160) < 0 || Utils.GetKeyState(17) < 0)
            {
                Selected = Selected || IsIntersects(rect);
            }
            else
            {
                Selected = IsIntersects(rect);
            }
        }

        /// <summary>
        /// The caption and host label count as part of the icon for rubber-band selection.
        /// </summary>
        private Boolean IsIntersects(Rectangle rect)
        {
            return rect.IntersectsWith(Bounds) || rect.IntersectsWith(TextLabel.Bounds)
                   || rect.IntersectsWith(HostLabel.Bounds);
        }

        /// <summary>
        /// Shifts the image and both labels by the same offset, saves the given icon's entry and
        /// refreshes the text.
        /// </summary>
        internal void Move(IconControl ico, int x, int y)

        {
            var loc = new Point(Left + x, Top + y);
            var loc2 = new Point(TextLabel.Left + x, TextLabel.Top + y);
            var loc3 = new Point(HostLabel.Left + x, HostLabel.Top + y);
            Bounds = new Rectangle(loc, Size);
            TextLabel.Bounds = new Rectangle(loc2, TextLabel.Size);
            HostLabel.Bounds = new Rectangle(loc3, HostLabel.Size);
            ico.Save();
            SetText(true);
        }

        /// <summary>
        /// x and y are screen coordinates. The offset is the pointer in parent coordinates minus
        /// the current Left/Top minus the grab point: Left 64, start.X 10 and pointer X 100 give dx
        /// 26, so Left becomes 90. A selected icon lets the table move every selected icon by that
        /// offset.
        /// </summary>
        internal void MoveTo(int x, int y)
        {
            var p = new Point(x, y);
            p = Parent.PointToClient(p);

            if (Selected == false)
            {
                Move(this, p.X - Left - start.X, p.Y - Top - start.Y);
            }
            else
            {
                _tableControl.MoveSelected(this, p.X - Left - start.X, p.Y - Top - start.Y);
            }
        }

        /// <summary>
        /// Deletes the ini entries under the panel's AccessibleName, for _itemId and also for
        /// _inPath when it differs, then disposes this control and the two sibling labels, which
        /// are not children. Any exception is swallowed.
        /// </summary>
        internal void Remove()
        {
            try
            {
                if (Parent != null)
                {
                    _tableControl.iconIni.Remove(Parent.AccessibleName, _itemId);
                    if (_inPath != null && _inPath != _itemId)
                    {
                        _tableControl.iconIni.Remove(Parent.AccessibleName, _inPath);
                    }
                }
                Selected = false;
                Dispose(true);
                TextLabel.Dispose();
                HostLabel.Dispose();
                Application.DoEvents();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds text and image; called from host and item Changed handlers and on first
        /// visibility.
        /// </summary>
        internal void Reset()
        {
            SetText(Visible);
        }

        /// <summary>
        /// Chooses the ini key: _inPath when it differs from _itemId, else _itemId, else an id
        /// computed from the item, relative to the view context when there is one.
        /// </summary>
        private void Save()
        {
            string str;
            if (_inPath != null && _inPath != _itemId)
            {
                str = _inPath;
            }
            else if (_itemId != null)
            {
                str = _itemId;
            }
            else if (this.Item != null)
            {
                var ViewContext = _tableControl.ViewContext;
                str = (ViewContext != null) ? ViewContext.GetRelativeId(Item) : Item.FullId;
            }
            else
            {
                str = null;
            }
            Save(str);
        }

        /// <summary>
        /// An empty key writes nothing. An inactive icon stores only its location; an active one
        /// also stores caption, host text and method name in the order the ini constructor reads
        /// them back.
        /// </summary>
        private void Save(String path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (!Active)
            {
                _tableControl.iconIni.Write(Parent.AccessibleName, path, new object[]
                {
                    Bounds.Location
                });
            }
            else
            {
                var args = new object[]
                {
                    Bounds.Location,
                    MainText,
                    HostText,
                    _methodName
                };
                _tableControl.iconIni.Write(Parent.AccessibleName, path, args);
            }
        }

        /// <summary>
        /// Returns without effect when this control is disposed or the main form is missing or
        /// hidden. MinimumSize is set before the posted work: ImageSize 32 gives 68 × 41 (32 × 1.3
        /// = 41.6, truncated). The rest runs on the main synchronization context, and any exception
        /// there is swallowed.
        /// </summary>
        private void SetText(bool visible)
        {
            if (IsDisposed || Common.MainForm == null || !Common.MainForm.Visible)
            {
                return;
            }
            MinimumSize = new Size(ImageSize + 36, (int) (ImageSize*1.3));

            Utils.MainSynchronizationContext.Post(sender =>
                {
                    try
                    {
                        string HostLabelText = HostText;
                        if(Font.Size != CountFontSize)
                        {
                            HostLabel.Font = new Font(HostLabel.Font.FontFamily, CountFontSize);
                        }
                        if (TextLabel.Font.Size != FontSize)
                        {
                            TextLabel.Font = new Font(TextLabel.Font.FontFamily, FontSize);
                        }
                        var textSb = new System.Text.StringBuilder();
                        if (MainText == null)
                        {
                            return;
                        }
                        foreach (string subLine in MainText.Split('\n'))
                        {
                            var subText = new System.Text.StringBuilder(subLine);
                            // For a line such as "[a/a/b]", adjacent repeated segments are
                            // collapsed, giving "[a/b]"; repeats that are not next to each other
                            // are kept.
                            if (subLine.IndexOf('/') > 0 && subLine.StartsWith("[") && subLine.EndsWith("]"))
                            {
                                subText = new System.Text.StringBuilder();
                                string lastLabel = "";
                                foreach (string label in subLine.Replace("[", "").Replace("]", "").Split('/'))
                                {
                                    if (lastLabel != label)
                                    {
                                        lastLabel = label;
                                        if (subText.Length > 0)
                                        {
                                            subText.Append('/');
                                        }
                                        subText.Append(label);
                                    }
                                }
                                subText.Insert(0, "[");
                                subText.Append(']');
                            }
                            if (textSb.Length > 0)
                            {
                                textSb.Append('\n');
                            }
                            textSb.Append(subText);
                        }
                        string TextLabelText = textSb.ToString();

                        if (Item != null && !Item.IsDisposed)
                        {
                            // A caption that starts with the item's label is cut back to that
                            // label alone, and the base's label is then added on a new line.
                            if (TextLabelText.StartsWith(Item.Label))
                            {
                                TextLabelText = Item.Label;
                            }

                            if (Item.Base != null)
                            {
                                TextLabelText = TextLabelText + '\n' + Item.Base.Label;
                            }

                            // The object count is shown as this control's own Text, e.g. 12345 as
                            // "12,345", and only when it is above zero.
                            if (Item is Class && Common.CheckParam("Рабочий стол/Отображать кол-во объектов на иконках", true))
                            {
                                Class c = Item as Class;
                                if (c.Host.Branding.ShowObjectCount)
                                {
                                    int cnt = c.ObjectCount;
                                    if (cnt > 0)
                                    {
                                        Parent.Invoke(new Action(() => { Text = cnt.ToString("#,###"); }));
                                    }
                                }
                            }
                            // The method's image, when one is found, is joined beneath the item's
                            // image.
                            _sourceImage = Images.getImage(ImageSize, Item.ImageIndex);
                            if (!string.IsNullOrEmpty(_methodName))
                            {
                                var method = Item.FindMethod(_methodName);
                                if (method != null)
                                {
                                    var bmp = Images.getImage(ImageSize, method.ImageIndex);
                                    _sourceImage = Images.JoinBmp(_sourceImage, bmp, JoinImageMode.Bottom);
                                }
                            }
                        }
                        else if (_sourceImage == null || Item != null && Item.IsDisposed)
                        {
                            _sourceImage = Images.getImage(ImageSize, Images.GetImageIndex(Icons.QuestionMark));
                        }
                        // A domain uses its class icon when it has one, and a bold caption one
                        // point larger.
                        if (Item is Domain)
                        {
                            if (Item.Class != null && Item.Class.Icon != null)
                            {
                                _sourceImage = Images.getImage(ImageSize, Item.Class.ImageIndex);
                            }
                            TextLabel.Font = new Font(Font.FontFamily, FontSize + 1, FontStyle.Bold);
                        }
                        if (_sourceImage != null)
                        {
                            
                            // An item whose host is offline is drawn in gray.
                            if(Item != null && Item.Host != null && !Item.Host.OnLine)
                            {
                                Image = Images.ToGrayBmp(_sourceImage);
                            }
                            else
                            {
                                Image = _sourceImage;
                            }

                        }
                        if (HostLabel != null)
                        {
                            // Brackets are removed here, so the bracket grouping kept above never
                            // reaches the displayed text.
                            HostLabelText = HostLabelText.Replace('_', ' ').Replace("[", "").Replace("]", "");
                            
                        }
                        if (TextLabelText != null)
                        {
                            TextLabelText = TextLabelText.Replace('_', ' ').Replace("[", "").Replace("]", "");
                        }
                        if (Parent == null)
                        {
                            return;
                        }
                        // AutoSize is turned off while the text changes and on again afterwards,
                        // so each label resizes to its new text; CorrectPos then centres them
                        // again.
                        Parent.Invoke(new Action(() =>
                        {
                            if (HostLabelText != HostLabel.Text)
                            {
                                HostLabel.AutoSize = false;
                                HostLabel.Text = HostLabelText;
                                HostLabel.AutoSize = true;
                            }
                            if (TextLabelText != TextLabel.Text)
                            {
                                TextLabel.AutoSize = false;
                                TextLabel.Text = TextLabelText;
                                TextLabel.AutoSize = true;
                            }
                        }));
                        TextLabel.ForeColor = TextColor;
                        CorrectPos();
                        ForeColor = Color.White;
                    }
                    catch
                    {
                    }
                },
            null);
        }

        /// <summary>
        /// The host label is shown only for a host that is not IsSupport. The first time this
        /// control becomes visible with a parent, the text is built and the handler detaches
        /// itself.
        /// </summary>
        private void OnIconControlVisibleChanged(object sender, EventArgs e)
        {
            HostLabel.Visible = Host != null && !Host.IsSupport;
            TextLabel.Visible = Visible;
            if (!Visible)
            {
                return;
            }
            if (Parent == null)
            {
                return;
            }
            Reset();
            VisibleChanged -= OnIconControlVisibleChanged;
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            DoIconClick();
        }

        private void OnClick(object sender, EventArgs e)
        {
            DoIconClick();
        }

        /// <summary>
        /// Ignored while inactive or after a Ctrl+press that set moved. The run is deferred with
        /// BeginInvoke, the icon turns lime green during it, colours and cursor are restored in
        /// finally, and an exception is shown to the user.
        /// </summary>
        private void DoIconClick()
        {
            if (IsDisposed || !Active)
            {
                return;
            }
            if (moved)
            {
                return;
            }
            isMouseDown = false;
            if (Item == null)
            {
                return;
            }
            moved = false;
            BeginInvoke(new Action(() =>
                {
                    try
                    {
                        using (new WaitCursor())
                        {
                            try
                            {
                                ForeColor = Color.LimeGreen;
                                TextLabel.ForeColor = Color.LimeGreen;
                                Cursor = Cursors.WaitCursor;
                                Application.DoEvents();
                                if (_methodName.Length > 0)
                                {
                                    Item.Run(_methodName);
                                }
                                else
                                {
                                    Item.Run();
                                }
                            }
                            finally
                            {
                                ForeColor = TextColor;
                                TextLabel.ForeColor = TextColor;
                                Cursor = Cursors.Hand;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Messages.showException(ex, "При вызове метода иконки");
                    }
                }));
        }

        /// <summary>
        /// The menu is rebuilt on every opening. An active icon gets the item's own menu; an
        /// inactive one gets a single "Адрес" entry that shows _itemId. The rename and method
        /// entries appear only when at most one icon is selected, and their Tag chooses the branch
        /// in OnRenameShortcutClick.
        /// </summary>
        private void OnContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Services.Visual.ClearAndDispose(ContextMenuStrip.Items);
            ContextMenuStrip.Items.Clear();
            if (Active)
            {
                Menus.CreateMenuItems(ContextMenuStrip.Items, Item, Item);
            }
            else
            {
                var mnu_dance = (ToolStripMenuItem) ContextMenuStrip.Items.Add("Адрес");
                mnu_dance.ImageIndex = Images.GetImageIndex(Icons.AutoGeneratedReport);
                mnu_dance.Click += OnAddressClick;
            }

            if (ContextMenuStrip.Items.Count > 0)
            {
                ContextMenuStrip.Items.Add(Menus.CreateSeparator());
            }

            var mnu_move = (ToolStripMenuItem) ContextMenuStrip.Items.Add("Рабочий стол...");
            mnu_move.DropDown.ImageList = Images.ImageList;

            if (_tableControl.Selected <= 1)
            {
                var dance = (ToolStripMenuItem) mnu_move.DropDownItems.Add("Переименовать ярлык");
                dance.ImageIndex = Images.GetImageIndex(Icons.RenameFolder);
                dance.ForeColor = Color.Blue;
                dance.Tag = 1;
                dance.Click += OnRenameShortcutClick;

                if (Item != null)
                {
                    // With no method chosen, _methodName is empty; when no method is found, the
                    // entry has no label suffix and uses the generic method icon.
                    var m = Item.FindMethod(_methodName);
                    var mi_label = m != null ? ": " + m.Label : string.Empty;
                    var dance2 = (ToolStripMenuItem) mnu_move.DropDownItems.Add("Метод ярлыка" + mi_label);

                    if (m == null)
                    {
                        dance2.ImageIndex = Images.GetImageIndex(Icons.VSMethodDeclarationHS);
                    }
                    else
                    {
                        dance2.ImageIndex = m.ImageIndex;
                    }
                    dance2.ForeColor = Color.Blue;
                    dance2.Tag = 2;
                    dance2.Click += OnRenameShortcutClick;
                }
            }
        }

        private void OnAddressClick(object sender, EventArgs e)
        {
            Messages.showMessage(_itemId);
        }

        private void OnRenameShortcutClick(object sender, EventArgs e)
        {
            // Tag is cast to int. Case 1 stores the new caption directly, but MainText rebuilds it
            // from the item if it is empty or equals the host label, so such a rename is replaced
            // on the next read. A cancelled input returns null and changes nothing.
            switch ((int) ((ToolStripItem) sender).Tag)
            {
                case 1:
                    string unt = Dialog.InputBox("Введите новое имя", TextLabel.Text);
                    if (unt == null)
                    {
                        break;
                    }
                    _mainText = unt;
                    Save();
                    SetText(true);
                    break;
                case 2:
                    // Offers only methods with a non-zero RunContext that are active and runnable
                    // for this item.
                    var ml = new ItemList();
                    foreach (Method subItem in Item.Methods)
                    {
                        if (subItem.RunContext != 0 && subItem.CheckRunableItem(Item) && subItem.Active)
                        {
                            ml.Add(subItem);
                        }
                    }
                    var un2 = (Method) Dialog.ShowSelectBox(ml, "Выберите метод для ярлыка");
                    if (un2 == null)
                    {
                        break;
                    }
                    _methodName = un2.Name;
                    Save();
                    SetText(true);
                    break;
                case 3:
                    Messages.OutingMessage(MainText + "\n" + _inPath, "Информацио о ярлыке");
                    break;
                default:
                    // When any icons are selected, all of them are removed after confirmation;
                    // otherwise only this one.
                    if (_tableControl.Selected > 0)
                    {
                        if (MessageBox.Show("Удалить ярлыки: " + _tableControl.Selected + "?", "Удаление",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            break;
                        }
                        _tableControl.RemoveSelected();
                        break;
                    }
                    if (MessageBox.Show("Удалить ярлык:\n" + DisplayLabel + "?", "Удаление",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        break;
                    }
                    Remove();
                    break;
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            isMouseDown = false;
        }

        /// <summary>
        /// The press point is converted from whichever of the three controls was pressed into this
        /// control's coordinates, so MoveTo uses one grab offset. Ctrl toggles selection and sets
        /// moved so the following click does not run the item. A press on an unselected icon clears
        /// the other selection.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            var c = (Control) sender;
            start = c.PointToScreen(new Point(e.X, e.Y));
            start = PointToClient(start);
            moved = false;
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (Utils.GetKeyState(17) < 0)
            {
                Selected = !Selected;
                moved = true;
                return;
            }
            if (!Selected)
            {
                _tableControl.ClearSelection();
            }
            isMouseDown = true;
            _mouseDownTime = DateTime.Now;
            BringToFront();
        }

        /// <summary>
        /// Only an active icon is highlighted, and the text is refreshed only when there is an
        /// item.
        /// </summary>
        private void OnMouseEnter(object sender, EventArgs e)
        {
            if (!Active)
            {
                return;
            }
            HostLabel.BackColor = Color.SteelBlue;
            TextLabel.BackColor = Color.SteelBlue;
            if (Item == null)
            {
                return;
            }
            SetText(true);
        }

        /// <summary>
        /// Clears moved, so a Ctrl+press followed by leaving the icon does not keep blocking
        /// clicks.
        /// </summary>
        private void OnMouseLeave(object sender, EventArgs e)
        {
            moved = false;
            if (!Active)
            {
                return;
            }
            HostLabel.BackColor = Color.Transparent;
            TextLabel.BackColor = Color.Transparent;
            BackColor = Color.Transparent;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!isMouseDown)
            {
                return;
            }
            // Once the button has been held more than 100 ms, a drag starts carrying the table's
            // Selection when more than one icon is selected, otherwise this icon.
            if (DateTime.Now - _mouseDownTime > TimeSpan.FromMilliseconds(100))
            {
                object obj2 = _tableControl.Selected > 1 ? (object)_tableControl.Selection : this;
                // cleared before the drag: a mouse move handled while it ends must not start another
                isMouseDown = false;
                DoDragDrop(obj2, DragDropEffects.Move);
            }
            TextLabel.BringToFront();

            Application.DoEvents();
        }

        #endregion Methods and operators

       
    }
}
