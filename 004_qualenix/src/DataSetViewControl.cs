/*
 * Shows a DataSet view with two filter panels, a full pack control docked at the top and a compact
 * one hosted on a toolbar, and keeps their filter masks in step. Setting ViewContext passes a
 * Class to PackContext, which initialises both panels, subscribes to their change events and
 * copies the full panel's masks into PackMask and UserMask. When either panel changes, its handler
 * reads that panel's mask back and refreshes the other panel. PackMask and UserMask raise
 * OnChangePack only when their value really changes. Init must run after the designer setup,
 * because it wraps the compact panel that the setup has already created.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;


namespace qualenix
{
    public class DataSetViewControl : ViewControl
    {
        private string _packMask = string.Empty;
        private string _userMask = string.Empty;
        private DataSet _dataset;
        private PackControlCompact packControlCompact;
        private ToolStrip packToolStrip;

        /// <summary>
        /// Toolbar host that wraps packControlCompact so the compact panel can sit, right-aligned,
        /// on packToolStrip.
        /// </summary>
        private ToolStripControlHost tsch;

        private System.ComponentModel.IContainer components;

        public event PackEvent OnChangePack;

        public event SimpleEvent OnChangeDataSource;

        private Class _pack_context;

        protected PackControl packControl1;

        [Browsable(false)]
        public DateTime BeginDate
        {
            get
            {
                // After HidePack or disposal the panel is null and there is no date range, so the
                // smallest date is returned instead.
                if (null == packControl1) return DateTime.MinValue;

                return packControl1.BeginDate;
            }
        }

        [Browsable(false)]
        public DateTime EndDate
        {
            get
            {
                // Likewise falls back to the current time when the full panel is gone.
                if (null == packControl1) return System.DateTime.Now;

                return packControl1.EndDate;
            }
        }

        public Class PackContext
        {
            get { return _pack_context; }
            set
            {
                // Assigning the same Class again does nothing, so the panels are not
                // re-initialised and the masks are not reset.
                if (_pack_context != value)
                {
                    _pack_context = value;

                    // Clearing first raises OnChangePack with an empty mask when a mask was set,
                    // even if no panel is left to supply a new one.
                    PackMask = string.Empty;

                    if (packControl1 != null)
                    {
                        // Removing before adding keeps exactly one handler subscribed when the
                        // context changes many times; removing a delegate that is not subscribed
                        // has no effect.
                        packControl1.OnChangePack -= new PackEvent(packControl1_OnChangePack);
                        packControl1.OnChangePack += new PackEvent(packControl1_OnChangePack);


                        packControl1.Init(PackContext);
                        // Controls at the back of the z-order are docked first, so this keeps the
                        // top-docked filter panel on the outer top edge.
                        packControl1.SendToBack();                        
                        // The masks are read after Init so that they reflect the new context; each
                        // assignment raises OnChangePack only if its value differs.
                        PackMask = packControl1.GetMask();
                        UserMask = packControl1.UserMask;
                    }

                    if (packControlCompact != null)
                    {
                        packControlCompact.OnChangePack -= new PackEvent(packControlCompact_OnChangePack);
                        packControlCompact.OnChangePack += new PackEvent(packControlCompact_OnChangePack);

                        packControlCompact.Init(PackContext);
                        packControlCompact.SendToBack();
                    }
                }
            }
        }

        public DataSet DataSource
        {
            get { return _dataset; }
            set
            {
                _dataset = value;

                // Raised on every assignment, even when the same DataSet or null is set again.
                if (null != OnChangeDataSource) OnChangeDataSource();
            }
        }

        public string UserMask
        {
            get { return _userMask; }
            set
            {
                if (_userMask != value)
                {
                    _userMask = value;

                    // Shares the OnChangePack event with PackMask and passes the user mask as the
                    // string argument.
                    if (OnChangePack != null) OnChangePack(this, value);
                }
            }
        }

        public string PackMask
        {
            get { return _packMask; }
            set
            {
                if (_packMask != value)
                {
                    _packMask = value;
                    
                    if (OnChangePack != null) OnChangePack(this, value);
                }
            }
        }

        /// <summary>
        /// Текст быстрого фильтра
        /// </summary>
        public string PackText
        {
            get
            {
                // A hidden or removed panel counts as no quick filter, so an empty string is
                // returned.
                if (null == packControl1 || !packControl1.Visible) return string.Empty;

                return packControl1.PackText;
            }
        }

        /// <summary>
        /// Количество выделенных записей таблицы в гриде
        /// </summary>
        protected virtual int SelectedRowCount
        {
            get { return 0; }
        }

        public string PackLabel
        {
            get
            {
                if (null == packControl1 || !packControl1.Visible) return string.Empty;

                return packControl1.PackLabel;
            }
        }

        public override Item ViewContext
        {
            get { return base.ViewContext; }
            set
            {
                base.ViewContext = value;

                // A context that is not a Class becomes null, which PackContext treats as a change
                // and passes on to both panels.
                PackContext = value as Class;
            }
        }

        /// <summary>
        /// this() runs the designer setup first, because Init needs packControlCompact to exist
        /// already.
        /// </summary>
        public DataSetViewControl(System.Windows.Forms.Control parent, Item item)
            : this()
        {
            Init(parent, item);
        }

        public DataSetViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// After this, the null checks elsewhere make the date, text and label queries return their
        /// defaults.
        /// </summary>
        public void HidePack()
        {
            if (packControl1 != null)
            {
                packControl1.Dispose();
                packControl1 = null;
            }

            if (packControlCompact != null)
            {
                packControlCompact.Dispose();
                packControlCompact = null;
            }
        }
        /// <summary>
        /// Изменить доступность контролов (для делоавтоматики)
        /// </summary>
        public void ChangePackControlsEnabled(bool isVisible)
        {
            if (!IsDisposed)
            {
                packControl1.Enabled = isVisible;
                packControlCompact.EnabledPackPanelCompact(isVisible);
            }
        }

        protected override void Init(Control parent, Item runable)
        {
            // The toolbar that holds the compact panel is built before PackContext is set. Class,
            // read from the base view, is then used as the filter context.
            base.Init(parent, runable);

            packToolStrip = new ToolStrip();
            tsch = new ToolStripHostControlPack(packControlCompact);
            // Right alignment puts the compact filter at the far end of the toolbar.
            tsch.Alignment = ToolStripItemAlignment.Right;
            packToolStrip.Items.Add(tsch);

            PackContext = Class;
        }

        public void VisiblePackPanels(bool visiblePackPanels)
        {
            packControl1.Visible = visiblePackPanels;

            packControlCompact.VisiblePackPanelCompact(false);

        }

        protected override void SetControls()
        {
            base.SetControls();

            // Sent to the back again after the base layout, so the full filter panel keeps the top
            // edge.
            if (packControl1 != null)
                packControl1.SendToBack();
        }

        private void DataSetViewControl_OnActivateControl(QualenixForm host_horm)
        {
            // On each activation, packToolStrip with the compact filter is handed to
            // UpdateToolBar.
            UpdateToolBar(packToolStrip);
        }

        private void DataSetViewControl_Load(object sender, System.EventArgs e)
        {
            SetControls();
        }

        private void packControlCompact_OnChangePack(object sender, string Pack)
        {
            // The compact panel supplies only PackMask; UserMask is left unchanged here.
            PackMask = packControlCompact.GetMask();
            
            if (packControl1 != null)
            {                
                // Each child of the full panel is cast to PackToolStrip, and every one except the
                // per-user panel is re-initialised.
                foreach(PackToolStrip ctrl in packControl1.Controls)                
                    if (!(ctrl is PackByUser)) ctrl.InitPanel();                                    
            }
        }

        private void packControl1_OnChangePack(object sender, string Pack)
        {
            PackMask = packControl1.GetMask();
            UserMask = packControl1.UserMask;

            if (packControlCompact != null)
            {
                // Each compact sub-panel gets the raised pack string and the user mask just read
                // from the full panel.
                foreach (PackPanelCompact item in packControlCompact.Controls)
                {
                    item.InitPanel(Pack);
                    item.UserMask = UserMask;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A second call to Dispose returns at once.
            if (IsDisposed) return;



            if (disposing)
            {
                Services.Visual.ClearBeforeBase(this);
                Services.Visual.Clear(packControl1);
                Services.Visual.Clear(packControlCompact);
                Services.Visual.Clear(packToolStrip);
                Services.Visual.Clear(tsch);

                // Subscribers are released so that this control no longer holds references to
                // them.
                OnChangePack = null;
                OnChangeDataSource = null;


                if (packToolStrip != null)
                {
                    packToolStrip.Dispose();
                    packToolStrip = null;
                }

                if (packControlCompact != null)
                {
                    packControlCompact.Dispose();
                    packControlCompact = null;
                }

                if (packControl1 != null)
                {
                    packControl1.Dispose();
                    packControl1 = null;
                }

                if (tsch != null)
                {
                    tsch.Dispose();
                    tsch = null;
                }

                // The DataSet is owned here: it is emptied and disposed, so a caller must not keep
                // using the instance it assigned to DataSource.
                if (_dataset != null)
                {
                    _dataset.Clear();
                    _dataset.Dispose();
                    _dataset = null;
                }

                _pack_context = null;
                _packMask = null;
                _userMask = null;
            }

            base.Dispose(disposing);

            Services.Visual.ClearAfterBase(this);

            // Designer components are disposed last, after the base cleanup.
            if (disposing && components != null)
            {
                components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.packControl1 = new PackControl();
            this.packControlCompact = new PackControlCompact();
            this.SuspendLayout();
            // 
            // packControl1
            // 
            this.packControl1.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.packControl1.Appearance.Options.UseBackColor = true;
            this.packControl1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.packControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.packControl1.Location = new System.Drawing.Point(77, 34);
            this.packControl1.LookAndFeel.SkinName = "Caramel";
            this.packControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.packControl1.Name = "packControl1";
            this.packControl1.PackMask = "";
            this.packControl1.Service_Visible = false;
            this.packControl1.Size = new System.Drawing.Size(597, 0);
            this.packControl1.TabIndex = 0;
            this.packControl1.TabStop = false;
            this.packControl1.ViewContext = null;
            // 
            // packControlCompact
            // 
            this.packControlCompact.Cursor = System.Windows.Forms.Cursors.Hand;
            this.packControlCompact.Dock = System.Windows.Forms.DockStyle.Top;
            this.packControlCompact.Location = new System.Drawing.Point(77, 34);
            this.packControlCompact.Name = "packControlCompact";
            this.packControlCompact.Size = new System.Drawing.Size(597, 0);
            this.packControlCompact.TabIndex = 0;
            this.packControlCompact.TabStop = false;
            // 
            // DataSetViewControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.packControl1);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "DataSetViewControl";
            this.Size = new System.Drawing.Size(574, 376);
            this.Load += new System.EventHandler(this.DataSetViewControl_Load);
            this.OnActivateControl += new qualenix.ActivateControlEvent(this.DataSetViewControl_OnActivateControl);
            this.ResumeLayout(false);
        }
    }
}
