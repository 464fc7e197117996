/*
 * A transparent label that shows a status image drawn unscaled at its top-left inside a fixed
 * 315×19 area. Disposal runs Services.Visual.ClearBeforeBase before the base Dispose, ignoring any
 * exception it throws, and Services.Visual.ClearAfterBase after it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix.Visual.Controls.Service
{
	public class StatusControl : System.Windows.Forms.Label
	{
		private System.ComponentModel.IContainer components = null;


		/// <summary>
		/// Конструктор
		/// </summary>
		public StatusControl()
		{
			InitializeComponent();
		}



		#region Component Designer generated code
		
		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Repeated Dispose calls return here, so the clear hooks and base disposal run at most
            // once.
            if(this.IsDisposed) return;
                if( disposing )
                {
                try
                {
                    qualenix.Services.Visual.ClearBeforeBase(this);
                }
                catch
                {
                }
			}
			base.Dispose( disposing );
            if (disposing)
            {
                // Called only for managed disposal, after the base has released the control.
                qualenix.Services.Visual.ClearAfterBase(this);
                if (components != null)
                    components.Dispose();
            }
        }

		#region Windows Form Designer generated code

        /// <summary>
        /// Загрузка компонентов с ресурса
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StatusControl
            // 
            this.BackColor = Color.Transparent;
            this.BackgroundImage = Images.getImage(16, new Icons[] { Icons.state_always_green });
            this.BackgroundImageLayout = ImageLayout.None;
            this.Name = "StatusControl";
            this.Size = new Size(315, 19);
            this.ResumeLayout(false);

        }
		#endregion
		#endregion
	}
}
