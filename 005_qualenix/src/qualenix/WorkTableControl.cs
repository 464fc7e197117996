using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraNavBar;
using qualenix.Visual.Forms.SystemForms;

namespace qualenix
{
    /// <summary>
    /// Рабочий стол: панели ярлыков (IconControl) и виджетов (WidgetControl). У каждой группы
    /// навигатора своя панель; её имя (AccessibleName) - секция файла ярлыков iconIni, где ключ -
    /// путь элемента, а значение - массив (позиция, подпись, хост, метод). Виджеты хранятся там же,
    /// элементами WIDGET с атрибутом tab. Без контекста (экран IconForm) файл общий - INI\Icons,
    /// с контекстом (команда "Рабочий стол" элемента) - свой файл на элемент.
    /// </summary>
    public class WorkTableControl : ViewControl
    {
        /// <summary>
        /// Панель, которая открыта, пока не выбрана ни одна группа навигатора.
        /// </summary>
        private const string DEFAULT_PANEL = "Рабочий стол";

        private readonly Dictionary<string, Panel> panels = new Dictionary<string, Panel>();
        private Panel activePanel;
        private Control activeControl;
        private bool iconsCreated;
        private INI _iconIni;

        // Рамка выделения мышью
        private bool selecting;
        private Point selectStart;
        private Rectangle selectFrame;

        // Точка экрана, где перетаскивание вошло в панель
        private Point dragStart;

        // Корзина: ярлыки, брошенные на неё, удаляются; видна, пока ярлык тащат над столом
        private DeleteIconForm bin;

        /// <summary>
        /// Выбрана другая панель.
        /// </summary>
        public event SimpleEvent OnSelectPanel;

        public WorkTableControl()
        {
            ShowStandartToolButtons = false;
            SelectPanel(DEFAULT_PANEL);
        }

        public WorkTableControl(Control parent, Item item) : this()
        {
            Init(parent, item);
            CreateIcons();
        }

        #region Properties

        /// <summary>
        /// Файл ярлыков: общий для экрана без контекста, иначе свой для элемента-контекста.
        /// </summary>
        [Browsable(false)]
        public INI iconIni
        {
            get
            {
                if (_iconIni == null)
                {
                    if (ViewContext == null) _iconIni = new INI("Icons");
                    else
                    {
                        string name = ViewContext.FullId;
                        foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
                        _iconIni = new INI("Icons", name);
                    }
                }
                return _iconIni;
            }
        }

        [Browsable(false)]
        public Control ActiveIconPanel
        {
            get { return activePanel; }
        }

        /// <summary>
        /// Ярлыки активной панели.
        /// </summary>
        private IEnumerable<IconControl> Icons
        {
            get
            {
                if (activePanel == null) yield break;
                foreach (Control c in activePanel.Controls)
                {
                    IconControl icon = c as IconControl;
                    if (icon != null && !icon.IsDisposed) yield return icon;
                }
            }
        }

        /// <summary>
        /// Число выделенных ярлыков активной панели.
        /// </summary>
        [Browsable(false)]
        public int Selected
        {
            get { return Selection.Length; }
        }

        /// <summary>
        /// Выделенные ярлыки активной панели (их перетаскивают вместе).
        /// </summary>
        [Browsable(false)]
        public IconControl[] Selection
        {
            get
            {
                List<IconControl> res = new List<IconControl>();
                foreach (IconControl icon in Icons)
                    if (icon.Selected) res.Add(icon);
                return res.ToArray();
            }
        }

        #endregion

        #region Panels

        /// <summary>
        /// Открывает панель группы навигатора; контрол группы (главный контрол класса) ложится
        /// на панель под ярлыками. Без группы открывается панель по умолчанию.
        /// </summary>
        public void SetActiveControl(Control control, NavBarGroup group)
        {
            string name = group != null && !string.IsNullOrEmpty(group.Caption) ? group.Caption : DEFAULT_PANEL;
            Panel panel = SelectPanel(name);
            if (control != null && control != activeControl && !control.IsDisposed)
            {
                activeControl = control;
                control.Parent = panel;
                control.Dock = DockStyle.Fill;
                control.SendToBack();
                control.Visible = true;
            }
        }

        private Panel SelectPanel(string name)
        {
            Panel panel;
            bool created = false;
            if (!panels.TryGetValue(name, out panel))
            {
                panel = new Panel
                {
                    AccessibleName = name,
                    Dock = DockStyle.Fill,
                    AutoScroll = true,
                    AllowDrop = true,
                    BackColor = Color.Transparent,
                    Visible = false
                };
                panel.MouseDown += OnPanelMouseDown;
                panel.MouseMove += OnPanelMouseMove;
                panel.MouseUp += OnPanelMouseUp;
                panel.DragEnter += OnPanelDragEnter;
                panel.DragOver += OnPanelDragOver;
                panel.DragDrop += OnPanelDragDrop;
                Controls.Add(panel);
                panels.Add(name, panel);
                created = true;
            }
            if (panel == activePanel) return panel;
            if (activePanel != null) activePanel.Visible = false;
            activePanel = panel;
            panel.Visible = true;
            panel.BringToFront();
            // панели, открытые после CreateIcons, читают свои ярлыки сами
            if (created && iconsCreated) LoadIcons();
            if (OnSelectPanel != null) OnSelectPanel();
            return panel;
        }

        #endregion

        #region Icons

        /// <summary>
        /// Создаёт ярлыки и виджеты всех открытых панелей из файла ярлыков.
        /// </summary>
        public void CreateIcons()
        {
            iconsCreated = true;
            Panel active = activePanel;
            foreach (Panel panel in panels.Values)
            {
                activePanel = panel;
                LoadIcons();
            }
            activePanel = active;
        }

        /// <summary>
        /// Ярлыки и виджеты активной панели из файла ярлыков.
        /// </summary>
        private void LoadIcons()
        {
            Panel panel = activePanel;
            IntPtr handle = panel.Handle; // ярлыки ставятся на панель через Invoke

            string tab = panel.AccessibleName;
            PointConverter pc = new PointConverter();
            foreach (string path in iconIni.ReadSection(tab))
            {
                try
                {
                    Point p = (Point)pc.ConvertFromString(iconIni.ReadArrayValue(tab, path, 0));
                    new IconControl(this, tab, path, p).Visible = true;
                }
                catch (Exception ex)
                {
                    Messages.showException(ex, "При загрузке ярлыка " + path);
                }
            }
            // Виджету нужен контекст: его права решают, можно ли виджет двигать.
            if (ViewContext == null) return;
            foreach (xmlElement el in iconIni.Root.SelectNodes("WIDGET"))
            {
                if (el.GetAttribute("tab") != tab) continue;
                try
                {
                    new WidgetControl(el, this);
                }
                catch (Exception ex)
                {
                    Messages.showException(ex, "При загрузке виджета");
                }
            }
        }

        /// <summary>
        /// Перерисовка ярлыков всех панелей (смена хоста, шрифта, вида).
        /// </summary>
        public void ResetIcons()
        {
            foreach (Panel panel in panels.Values)
                foreach (Control c in panel.Controls)
                {
                    IconControl icon = c as IconControl;
                    if (icon != null && !icon.IsDisposed) icon.Reset();
                }
        }

        public void ClearSelection()
        {
            foreach (IconControl icon in Icons) icon.Selected = false;
        }

        /// <summary>
        /// Сдвигает все выделенные ярлыки; каждый сохраняет свою позицию.
        /// </summary>
        public void MoveSelected(IconControl ico, int x, int y)
        {
            foreach (IconControl icon in Selection) icon.Move(icon, x, y);
        }

        public void RemoveSelected()
        {
            foreach (IconControl icon in Selection) icon.Remove();
        }

        #endregion

        #region Mouse

        private void OnPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if (Utils.GetKeyState(160) >= 0 && Utils.GetKeyState(17) >= 0) ClearSelection();
            selecting = true;
            selectStart = e.Location;
            selectFrame = Rectangle.Empty;
        }

        private void OnPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (!selecting) return;
            Control panel = (Control)sender;
            DrawFrame(panel);
            selectFrame = Rectangle.FromLTRB(Math.Min(selectStart.X, e.X), Math.Min(selectStart.Y, e.Y),
                Math.Max(selectStart.X, e.X), Math.Max(selectStart.Y, e.Y));
            DrawFrame(panel);
            foreach (IconControl icon in Icons) icon.InArea(selectFrame);
        }

        private void OnPanelMouseUp(object sender, MouseEventArgs e)
        {
            if (!selecting) return;
            DrawFrame((Control)sender);
            selecting = false;
            selectFrame = Rectangle.Empty;
        }

        private void DrawFrame(Control panel)
        {
            if (selectFrame.IsEmpty) return;
            ControlPaint.DrawReversibleFrame(panel.RectangleToScreen(selectFrame), Color.White, FrameStyle.Dashed);
        }

        #endregion

        #region Drag & drop

        private void OnPanelDragEnter(object sender, DragEventArgs e)
        {
            dragStart = new Point(e.X, e.Y);
            OnPanelDragOver(sender, e);
        }

        private void OnPanelDragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            foreach (string format in e.Data.GetFormats())
            {
                object od = e.Data.GetData(format);
                if (od is IconControl || od is IconControl[])
                    ShowBin((Control)sender);
                if (od is IconControl || od is IconControl[] || od is Item || od is ObjectList)
                    e.Effect = e.AllowedEffect;
            }
        }

        /// <summary>
        /// Корзина в правом нижнем углу панели; прячется сама через секунду после последнего показа.
        /// </summary>
        private void ShowBin(Control panel)
        {
            if (bin == null || bin.IsDisposed) bin = new DeleteIconForm { StartPosition = FormStartPosition.Manual };
            bin.Location = panel.PointToScreen(new Point(panel.ClientSize.Width - bin.Width, panel.ClientSize.Height - bin.Height));
            if (!bin.Visible) bin.Show();
            bin.MoreShow();
        }

        /// <summary>
        /// Ярлык или выделенные ярлыки переезжают; элемент или список объектов с другого экрана
        /// становятся новыми ярлыками в точке броска.
        /// </summary>
        private void OnPanelDragDrop(object sender, DragEventArgs e)
        {
            Control panel = (Control)sender;
            foreach (string format in e.Data.GetFormats())
            {
                object od = e.Data.GetData(format);
                if (od is IconControl)
                {
                    (od as IconControl).MoveTo(e.X, e.Y);
                    return;
                }
                IconControl[] icons = od as IconControl[];
                if (icons != null && icons.Length > 0)
                {
                    MoveSelected(icons[0], e.X - dragStart.X, e.Y - dragStart.Y);
                    return;
                }
                Point p = panel.PointToClient(new Point(e.X, e.Y));
                if (od is ObjectList)
                {
                    ObjectList l = (ObjectList)od;
                    ClearSelection();
                    foreach (string id in l)
                    {
                        new IconControl(this, l.Class.GetObject(id), p).Selected = true;
                        p.X += 20;
                    }
                    return;
                }
                if (od is Item)
                {
                    ClearSelection();
                    new IconControl(this, (Item)od, p).Selected = true;
                    return;
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing && bin != null) bin.Dispose();
            if (disposing && _iconIni != null)
            {
                // виджеты меняют свои элементы в файле ярлыков без записи
                _iconIni.Save();
                _iconIni.Dispose();
                _iconIni = null;
            }
            base.Dispose(disposing);
        }
    }
}
