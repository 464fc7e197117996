namespace qualenix.Visual.Forms.SystemForms
{
    partial class DeleteIconForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer formHideTimer;

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                try
                {
                    qualenix.Services.Visual.ClearBeforeBase(this);
                }
                catch
                {
                }
            }
            base.Dispose(disposing);
            if (disposing)
            {
                qualenix.Services.Visual.ClearAfterBase(this);
                if (components != null)
                    components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteIconForm));
            this.formHideTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // formHideTimer
            // 
            this.formHideTimer.Interval = 1000;
            this.formHideTimer.Tick += new System.EventHandler(this.OnFormHideTimerTick);
            // 
            // DeleteIconForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(70, 70);
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximumSize = new System.Drawing.Size(70, 70);
            this.MinimumSize = new System.Drawing.Size(70, 70);
            this.Name = "DeleteIconForm";
            this.Opacity = 0.9D;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Удалить иконки";
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.SystemColors.Control;
            this.DragLeave += new System.EventHandler(this.OnFormDragLeave);
            this.VisibleChanged += new System.EventHandler(this.OnFormVisibleChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnFormDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnFormDragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnFormDragOver);
            this.ResumeLayout(false);
        }
    }
}
