namespace qualenix
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	using qualenix.Services;
	using DevExpress.Utils;



	public class PackByUser : PackToolStrip
	{
		public override string PackMask
		{
			get { return PackName; }
		}

		internal override bool IsHide
		{
			get
			{
				return false;
			}
		}
		protected override List<object> Packs
		{
			get
			{
				// The list is built once and cached. Later changes to ByUsersList are not picked
				// up until _packs is cleared, which only Dispose does here.
				if (_packs == null)
				{
					_packs = new List<object>();
					if ( this.Class.RemoteClass.ByUsersList != null)
					{
						foreach (talriZa.QUALENIXItem p in this.Class.RemoteClass.ByUsersList)
						{
							_packs.Add(p);
						}
					}
					// Sort before inserting "Мои": the comparer casts every element to
					// QUALENIXItem, so a string in the list would make the cast null and the Name
					// call throw.
					_packs.Sort((x, y) => (x as talriZa.QUALENIXItem).Name.CompareTo((y as talriZa.QUALENIXItem).Name));
					// "Мои" always sits at index 0, even when ByUsersList is null or empty.
					_packs.Insert(0, "Мои");
				}
				return _packs;
			}
		}

		public PackByUser(Control parent, Class cls)
		{
			parent.Controls.Add(this);
			this.Class = cls;
		}

		public override void  SetControls()
		{
			IsVisible = true;
			// Stopping before starting restarts the countdown, so repeated calls give one tick
			// after the last call.
			SetControlsTimer.Stop();
			SetControlsTimer.Start();
			this.ForeColor = Color.Red;
		}

#region Save Load

		protected override string GetPackName()
		{
			// With no connected user the name is empty.
			if ((Common.Connection.UserObject== null))
			{
				return string.Empty;
			}
			return (Common.Connection.UserObject as Item).Id;
		}

#endregion

#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			base.Dispose(disposing);
			qualenix.Services.Visual.ClearBeforeBase(this);

			if (contextMenuStrip1 != null)
			{
				qualenix.Services.Visual.ClearAndDispose(contextMenuStrip1);
				contextMenuStrip1 = null;
			}
			if (_packs != null)
			{
				_packs.Clear();
				_packs = null;
			}

			if (disposing && (components != null))
			{
				components.Dispose();
			}

			qualenix.Services.Visual.ClearAfterBase(this);
		}




#endregion

#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		ContextMenuStrip contextMenuStrip1;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			this.contextMenuStrip1 = new ContextMenuStrip(components);
			this.SuspendLayout();
			//
			// contextMenuStrip1
			//
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
			//
			// PackControl
			//
			this.Name = "PackControl";
			this.Size = new System.Drawing.Size(243, 25);
			this.ResumeLayout(false);
		}

#endregion
	}

}
