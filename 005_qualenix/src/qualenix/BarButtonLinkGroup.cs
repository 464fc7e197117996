/*
 * A DevExpress bar button group that pairs a navigation button for an Item with a button that
 * removes its shortcut. The group and its navigation button are enabled only while the item's host
 * is connected and active. The constructor subscribes to the host's activate, deactivate and
 * change events, and Dispose detaches from them.
 */
using DevExpress.XtraBars;


namespace qualenix
{
	// Группа, которая состоит из кнопки перехода и кнопки удаления ярлыка
	public class BarButtonLinkGroup : BarButtonGroup
	{
		#region variables
		///<summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components = null;
		#endregion

		public BarButtonItem ItemButton { get; set; }
		public BarButtonItem CloseButton { get; set; }
		public Item Context { get; set; }
		/// <summary>
		/// Read through Context on every use, so Dispose detaches from whichever host Context holds
		/// at that moment.
		/// </summary>
		private Host Host { get { return Context.Host; } }
		public BarButtonLinkGroup(Item context)
		{
			this.Context = context;

			ItemButton = new BarButtonItem();
			ItemButton.Appearance.ForeColor = Context.ForeColor;
			ItemButton.Description = Context.FullLabel;
			ItemButton.Caption = Context.Label;
			ItemButton.Hint = Context.FullLabel;
			ItemButton.ImageIndex = Context.ImageIndex;
			ItemButton.Name = Context.Name;
			ItemButton.Tag = Context;
			ItemButton.Glyph = Images.GetImage(Context.ImageIndex);
			ItemButton.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionInMenu;
			ItemButton.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonItemStyles.Large;

			CloseButton = new BarButtonItem();
			CloseButton.ImageIndex = Images.getIndex(Icons.iCancel);
			CloseButton.Caption = "Удалить ярлык \n\"" + Context.Label + "\"";
			// The tag holds the group, so a click handler can reach the group and its Context.
			CloseButton.Tag = this;

			this.ItemLinks.Add(ItemButton);
			this.ItemLinks.Add(CloseButton);

			Host.OnActivate += Host_OnActivate;
			Host.OnDeactivate += Host_OnDeactivate;
			Host.Changed += Host_Changed;
			
			Enabled = Host.Connected && Host.Active;
			ItemButton.Enabled = Enabled;
		}

		/// <summary>
		/// A sender that is not a Host becomes null and is ignored.
		/// </summary>
		private void Host_Changed(Item sender)
		{
			Host_OnActivate(sender as Host);
		}
		/// <summary>
		/// All three host events recompute the enabled state in the same way.
		/// </summary>
		private void Host_OnDeactivate(Host sender)
		{
			Host_OnActivate(sender);
		}
		private void Host_OnActivate(Host sender)
		{
			if (sender == null)
				return;

			Enabled = sender.Connected && sender.Active;
			ItemButton.Enabled = Enabled;
		}
		/// <summary>
		/// Handlers are detached before base disposal. Any exception in that block is swallowed, so
		/// base disposal still runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				try
				{
					Services.Visual.ClearBeforeBase(this);

					if (ItemButton != null)
					{
						ItemButton.Dispose();
						ItemButton = null;
					}
					if (CloseButton != null)
					{
						CloseButton.Dispose();
						CloseButton = null;
					}

					Host.OnActivate -= Host_OnActivate;
					Host.OnDeactivate -= Host_OnDeactivate;
					Host.Changed -= Host_Changed;
				}
				catch
				{ }
			}

			base.Dispose(disposing);

			if (disposing)
			{
				Services.Visual.ClearAfterBase(this);
				if (components != null)
					components.Dispose();
			}
		}

		#region "Windows Form Designer generated code"

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
