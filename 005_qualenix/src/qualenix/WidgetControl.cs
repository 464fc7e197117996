/*
 * Hosts a view inside a movable, resizable panel on a work table and keeps its layout in an
 * xmlElement. The constructor reads left, top, width, height, Dock, Position and Label from that
 * element; Load resolves an Item from the view context by its "name" or "Item" attribute, runs the
 * stored Method and docks the resulting ViewControl inside. The View drop-down lists that Item's
 * view-event methods; picking one stores its name and reruns Load. Mouse handlers resize from the
 * bottom-right padding corner, drag through a temporary snapshot panel and write the new geometry
 * back to the element. Users below Admin get disabled buttons and menus, and the mouse handlers
 * ignore them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using qualenix.Properties;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace qualenix
{
	public partial class WidgetControl : QualenixControl
	{
		/// <summary>
		/// Method names left out of the View drop-down even when they are view events.
		/// </summary>
		private static List<string> exclude_methods =new List<string> { "ClassConfig", "DomainControl", "ParametersView", "ShowXml" };
		/// <summary>
		/// Set by a left press in the bottom-right corner and cleared on any mouse up; while true,
		/// mouse moves resize the widget.
		/// </summary>
		private bool resizing = false;
		/// <summary>
		/// Pointer position at the last press, shared by resizing (widget coordinates) and dragging
		/// (toolbar coordinates).
		/// </summary>
		private Point ClickPoint;
		private int StartWidth;
		private int StartHeight;
		#region Properties
		/// <summary>
		/// The getter returns the first child that is a ViewControl, or null. The setter disposes
		/// the current one first, so assigning null just removes the hosted view.
		/// </summary>
		public ViewControl ViewControl
		{
			get
			{
				foreach (Control item in Controls)
				{
					if (item is ViewControl) return item as ViewControl;
				}
				return null;
			}
			set
			{
				Clear();
				if (value != null)
				{
					value.Dock = DockStyle.Fill;
					value.Parent = this;
				}
			}
		}
		/// <summary>
		/// The getter ignores the base value and reads the context from ViewForm, returning null
		/// when ViewForm is not a ViewForm.
		/// </summary>
		public override Item ViewContext
		{
			get
			{
				ViewForm vf = ViewForm as ViewForm;
				if (vf == null) return null;
				return vf.ViewContext;
			}
			set
			{
				base.ViewContext = value;
			}
		}
		#endregion
		#region Methodss
		private void Clear()
		{
			if (ViewControl != null) ViewControl.Dispose();
		}
		#endregion
		public WidgetControl()
		{
			InitializeComponent();
		}
		private Item ContextItem;
        xmlElement _root;
		WorkTableControl workTableControl;
        /// <summary>
        /// left and top are always converted, while width, height and Dock are applied only when
        /// present. Parent is set before the z-order call so that it acts among the icon panel's
        /// children. A Position of "Back" sends the widget back; any other value brings it to
        /// front.
        /// </summary>
        public WidgetControl(xmlElement root, WorkTableControl parent):this()
        {
						this.workTableControl = parent;
            _root = root;
						label1.Text = root.GetAttribute("Label");
            Left = Convert.ToInt32(root.GetAttribute("left"));
			Top =Convert.ToInt32( root.GetAttribute("top"));
            string width = root.GetAttribute("width");
			string height= root.GetAttribute("height");
			string dock = root.GetAttribute("Dock");
			if (!String.IsNullOrEmpty(width)) Width = Convert.ToInt32(width);
			if (!String.IsNullOrEmpty(height)) Height = Convert.ToInt32(height);
			if (!String.IsNullOrEmpty(dock)) setDock(dock);
			Parent = parent.ActiveIconPanel;
			if (root.GetAttribute("Position").Equals("Back")) this.SendToBack();
			else this.BringToFront();

            if (workTableControl.ViewContext.AccessLevel != AccessLevel.Admin)
            {
                this.btnPosition.Enabled = false;
                this.btnView.Enabled = false;
                this.btnClose.Enabled = false;
                this.ContextMenuStrip.Enabled = false;
            }

        }
		/// <summary>
		/// The XML element is removed before disposal, so the widget also drops out of the saved
		/// layout.
		/// </summary>
		public void RemoveWithConfirm()
		{
			if (Dialog.Confirm("Удалить виджет '"+Text+"'?"))
			{
				_root.Remove();
				this.Dispose();
			}
		}
		#region ItemContextMenu
		private void itemDelete_Click(object sender, EventArgs e)
		{
			RemoveWithConfirm();
			
		}
		private void itemHide_Click(object sender, EventArgs e)
		{
			this.Hide();
		}
		
		private void itemRename_Click(object sender, EventArgs e)
		{
			var newname=Dialog.InputBox("Заголовок виджета", label1.Text);
			this.Text = newname;
			label1.Text = newname;
			_root.SetAttribute("Label", newname);
		}
		/// <summary>
		/// The menu is rebuilt on each opening. An item is added only when the method has the
		/// ViewEvent flag and its name is not excluded; its Tag keeps the Method for i_Click.
		/// </summary>
		private void btnView_DropDownOpening(object sender, EventArgs e)
		{
			this.btnView.DropDownItems.Clear();
			if (ViewContext == null) return;
			ContextItem = ViewContext.FindItem(_root.GetAttribute("name"));
			if (ContextItem == null) ContextItem = ViewContext.FindItem(_root.GetAttribute("Item"));
			if (ContextItem != null)
			{

				
				foreach (Method m in ContextItem.Methods)
				{
					if ((m.MethodType & MethodType.ViewEvent) != 0&&!exclude_methods.Contains(m.Name))
					{
						var i=this.btnView.DropDownItems.Add(m.Label,Images.GetImage16(m.ImageIndex)) as ToolStripMenuItem;
						if (i != null)
						{
							i.Tag = m;
							i.Click += i_Click;
						}
					}
				}
			}
		}
		/// <summary>
		/// Stores the chosen method's name in the element, then reruns Load so the new view
		/// replaces the old one.
		/// </summary>
		void i_Click(object sender, EventArgs e)
		{
			
				var item=sender as ToolStripItem;
				
				Method = item.Tag as Method;
				this.WidgetControl_Load(null, null);
			
		}
		#endregion
		
		/// <summary>
		/// The getter resolves ContextItem lazily, then looks up the method named by the "Method"
		/// attribute. The setter writes only the name; resolution happens on the next read.
		/// </summary>
		private Method Method
		{
			get
			{
				if (ContextItem == null)
				{
					ContextItem = ViewContext.FindItem(_root.GetAttribute("name"));
					if (ContextItem == null) ContextItem = ViewContext.FindItem(_root.GetAttribute("Item"));
				}
				if (ContextItem != null)
				{
					return ContextItem.FindMethod(_root.GetAttribute("Method"));
				}
				return null;
			}
			set
			{
				_root.SetAttribute("Method",value.Name);
			}
		}
		/// <summary>
		/// With no resolvable method, it opens the View drop-down so one can be picked. If Run
		/// returns something other than a ViewControl, the setter receives null and the old view is
		/// disposed.
		/// </summary>
		private void WidgetControl_Load(object sender, EventArgs e)
		{
			if (Method == null) { this.btnView.ShowDropDown(); return; }
			ContextItem = ViewContext.FindItem(_root.GetAttribute("name"));
			if (ContextItem == null) ContextItem = ViewContext.FindItem(_root.GetAttribute("Item"));
			if (ContextItem != null)
			{
				var v=ContextItem.Run(Method, new object[] { });
				ViewControl = v as ViewControl;
				if (ViewControl != null) ViewControl.BringToFront();
			}
		}
		#region ControlProperty

		/// <summary>
		/// The resize cursor appears only inside the bottom-right padding corner. For example, with
		/// Padding 5 and a client area 455 wide, X from 450 up qualifies.
		/// </summary>
		private void WidgetControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (sender == null) return;
			if (e.X >= (ClientRectangle.Right - Padding.Right))
			{
				if (e.Y >= (ClientRectangle.Bottom - Padding.Bottom) && workTableControl.ViewContext.AccessLevel == AccessLevel.Admin)
				{
					
					Cursor = Cursors.SizeNWSE;
				}
				else Cursor = Cursors.Default;
			}
			else Cursor = Cursors.Default;
			if (resizing)
			{
				ResizeRight(e.X);
				ResizeDown(e.Y);
			}
		}
		/// <summary>
		/// Width grows by the pointer's travel since the press. Example: StartWidth 457,
		/// ClickPoint.X 452, x 472 gives 477. Nothing changes once the right edge would reach the
		/// parent's width.
		/// </summary>
		private void ResizeRight(int x)
		{
			var t = x + Left + Padding.Right;
			if (t < Parent.Width)
				Width = StartWidth - (ClickPoint.X - x);
		}
		/// <summary>
		/// Same rule vertically, limited by the parent's height.
		/// </summary>
		private void ResizeDown(int y)
		{
			if (y + Top + Padding.Bottom < Parent.Height)
				Height = StartHeight - (ClickPoint.Y - y);
		}
		/// <summary>
		/// Only Admin users can act here. Every left press raises the widget and saves Position,
		/// but resizing starts only in the corner.
		/// </summary>
		private void WidgetControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || sender == null) return;
            if (workTableControl.ViewContext.AccessLevel != AccessLevel.Admin)
            {
                return;
            }
			
			BringToFront();
			_root.SetAttribute("Position", "Front");
			ClickPoint = e.Location;
			StartHeight = Height;
			StartWidth = Width;
			if (e.X >= (ClientRectangle.Right - Padding.Right))
			{
				if (e.Y >= (ClientRectangle.Bottom - Padding.Bottom))
				{

					resizing = true;
				}
			}
		}
		/// <summary>
		/// Size is saved on every mouse up, even when no resize took place.
		/// </summary>
		private void WidgetControl_MouseUp(object sender, MouseEventArgs e)
		{
			resizing = false;
			Cursor = Cursors.Default;
			_root.SetAttribute("height", Height);
			_root.SetAttribute("width", Width);
		}
		/// <summary>
		/// Dragging starts only from the toolbar and only while the widget is undocked.
		/// </summary>
		private void mainBar_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || sender == null) return;
			if (Dock != DockStyle.None) return;
            if (workTableControl.ViewContext.AccessLevel != AccessLevel.Admin)
            {
                return;
            }
			BringToFront();
			_root.SetAttribute("Position", "Front");
			ClickPoint = e.Location;
			create_moving_control();
		}
		PanelControl moving_control;
		/// <summary>
		/// Builds a borderless panel showing a blended screenshot of the widget at its current
		/// place, pulled back inside the parent if it overflows. The panel follows the mouse, and
		/// the widget itself moves only in MoveTo.
		/// </summary>
		private void create_moving_control()
		{
			moving_control = new DevExpress.XtraEditors.PanelControl();
			moving_control.Cursor = Cursors.SizeAll;
			moving_control.Parent = Parent;
			if (Left + Width > Parent.Width)
				moving_control.Left = Parent.Width - Width - Padding.Right;
			else moving_control.Left = Left;
			if (Top + Height > Parent.Height)
				moving_control.Top = Parent.Height - Height - Padding.Bottom;
			else moving_control.Top = Top;
			moving_control.Width = Width;
			moving_control.Height = Height;
			moving_control.BringToFront();
			var map = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
			Graphics g = Graphics.FromImage(map);
			var p = PointToScreen(Point.Empty);
			g.CopyFromScreen(p.X, p.Y, 0, 0, Size, CopyPixelOperation.SourceCopy);
            var img = Images.ToBlendBmp(map);
			moving_control.BackColor = Color.Transparent;
			moving_control.ContentImage = img;
			moving_control.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			moving_control.Focus();
			moving_control.MouseUp += new MouseEventHandler(moving_control_MouseUp);
			moving_control.MouseMove += new MouseEventHandler(moving_control_MouseMove);
			moving_control.MouseLeave += new EventHandler(moving_control_MouseLeave);
		}

		/// <summary>
		/// Leaving the panel also ends the drag, so a pointer that outruns the panel drops the
		/// widget where the panel stands.
		/// </summary>
		void moving_control_MouseLeave(object sender, EventArgs e)
		{
			MoveTo();
		}

		/// <summary>
		/// Unhooks the handlers before disposing the panel, then copies its position to the widget
		/// and saves left and top.
		/// </summary>
		private void MoveTo()
		{
			moving_control.MouseUp  -= new MouseEventHandler(moving_control_MouseUp);
			moving_control.MouseMove -= new MouseEventHandler(moving_control_MouseMove);
			moving_control.MouseLeave -= new EventHandler(moving_control_MouseLeave);
			Left = moving_control.Left;
			Top = moving_control.Top;
			moving_control.Dispose(); moving_control = null;
			_root.SetAttribute("left",Left );
			_root.SetAttribute("top",Top );
		}

		/// <summary>
		/// ClickPoint is in toolbar coordinates, and the toolbar sits at (5,5), matching Padding;
		/// so Padding is subtracted from the offset. Movement stops at the left and top padding,
		/// and at the right or bottom edge Left or Top stays unchanged.
		/// </summary>
		void moving_control_MouseMove(object sender, MouseEventArgs e)
		{
			if (moving_control.Left + e.X - ClickPoint.X <= Padding.Left) moving_control.Left = Padding.Left;
			else if (moving_control.Right + e.X - ClickPoint.X >= Parent.Width) moving_control.Left = moving_control.Right - moving_control.Width;
			else moving_control.Left = moving_control.Left + e.X - ClickPoint.X - Padding.Left - 1;
			if (moving_control.Top + e.Y - ClickPoint.Y <= Padding.Top) moving_control.Top = Padding.Top;
			else if (moving_control.Bottom + e.Y - ClickPoint.Y >= Parent.Height) moving_control.Top = moving_control.Bottom - moving_control.Height;
			else moving_control.Top = moving_control.Top + e.Y - ClickPoint.Y - Padding.Top - 1;
		}

		void moving_control_MouseUp(object sender, MouseEventArgs e)
		{
			MoveTo();
		}

		#endregion
		#region DockMenu
		/// <summary>
		/// Shared by the toolbar drop-down and the context menu. Front and Back change only the
		/// z-order and save Position; any other text is applied as a dock style and saved as Dock.
		/// </summary>
		private void btnPosition_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			string menu = e.ClickedItem.Text;
			if (menu.Equals("Front")) { BringToFront(); _root.SetAttribute("Position", "Front"); return; }
			if (menu.Equals("Back")) { SendToBack(); _root.SetAttribute("Position", "Back"); return; }
			setDock(menu);
			
			_root.SetAttribute("Dock", menu);

		}
		/// <summary>
		/// Text that matches no case leaves Dock unchanged.
		/// </summary>
		private void setDock(string dock)
		{
			switch (dock)
			{
				case "None":
					Dock = DockStyle.None;
					break;
				case "Left":
					Dock = DockStyle.Left;
					break;
				case "Right":
					Dock = DockStyle.Right;
					break;
				case "Top":
					Dock = DockStyle.Top;
					break;
				case "Bottom":
					Dock = DockStyle.Bottom;
					break;
				case "Fill":
					Dock = DockStyle.Fill;
					break;
				default:
					break;
			}
		}
		#endregion
	}
}
