/*
 * Builds a stack of pack tool strips for the packs of a class and turns their current selections
 * into combined mask, name and label strings. Init picks the root class, creates a strip for each
 * pack whose mode is not NotUse (plus a by-user strip when the class asks for it), wires the
 * change event of each shown strip, then calls SetControls to size the panel to the visible
 * strips. Most properties walk base.Controls in order and read or push a value on every strip, so
 * strip order fixes the position of each part in the '#'-joined results. A change in the by-user
 * strip reinitialises the other strips before OnChangePack is raised.
 */
namespace qualenix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using qualenix.Services;

    /// <summary>
    /// Every child is enumerated as a PackToolStrip, so a child control of any other type would
    /// make these foreach loops throw InvalidCastException.
    /// </summary>
    public class PackControl : QualenixControl
    {
        /// <summary>
        /// Fallback for the FirstRun getter; any strip whose own flag is false makes the getter
        /// return false.
        /// </summary>
        private bool _firstRun = true;
        private Class _rootClass;
        private IContainer components;
        /// <summary>
        /// Read once at the start of Init; when true, Init stops right after the first pack that
        /// gets a shown strip, and no by-user strip is added.
        /// </summary>
        public bool CascadeMode { get; set; }
        public DateTime BeginDate
        {
            get
            {
                // Reads BeginDate from the first strip in date mode; with no such strip it returns
                // DateTime.MinValue.
                return this.DatePropValueFromControls("BeginDate", DateTime.MinValue);
            }
        }

        public DateTime EndDate
        {
            get
            {
                // With no date-mode strip the default is DateTime.Now, taken at the moment of each
                // read.
                return this.DatePropValueFromControls("EndDate", DateTime.Now);
            }
        }

        public string PackMask
        {
            get
            {
                List<string> list = new List<string>();
                // Builds every combination of the selected values across the non-user strips. For
                // example, masks "A;B" then "x" give "A#x" and "B#x", returned as "A#x;B#x".
                foreach (PackToolStrip strip in base.Controls)
                {
                    if (!(strip is PackByUser))
                    {
                        if (strip.Visible)
                        {
                            list = UpdateListByPacks(list, strip, "PackMask");
                        }
                        else
                        {
                            // A hidden strip does not cross with the list; it appends one "*"
                            // entry, so a first hidden strip followed by a strip with "A;B" yields
                            // "*#A;*#B".
                            list.Add("*");
                        }
                    }
                }
                StringBuilder builder = new StringBuilder();
                foreach (string str in list)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }
                    builder.Append(str);
                }
                return builder.ToString();
            }
            set
            {
                // A null value leaves every strip unchanged.
                if (value == null) return;

                // Parts are matched to strips by position, including the by-user strip. If there
                // are fewer parts than strips, the remaining strips keep their masks.
                string[] strArray = value.Split('#');
                foreach (PackToolStrip strip in base.Controls)
                {
                    int index = base.Controls.IndexOf(strip);
                    if (index >= strArray.Length)
                    {
                        break;
                    }
                    strip.PackMask = strArray[index];
                }
            }
        }

        public string PackName
        {
            get
            {
                List<string> list = new List<string>();
                foreach (PackToolStrip strip in base.Controls)
                {
                    // Unlike PackMask, this crosses the names of every strip, including hidden and
                    // by-user ones.
                    list = UpdateListByPacks(list, strip, "PackName");
                }
                StringBuilder builder = new StringBuilder(list.Count * 0x80);
                foreach (string str in list)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }
                    builder.Append(str);
                }
                return builder.ToString();
            }
        }

        public string PackLabel
        {
            get
            {
                // Joins each strip's Text with '#', in strip order.
                return this.ConcatPropFromControls("Text");
            }
        }

        public string PackText
        {
            get
            {
                return this.ConcatPropFromControls("PackText");
            }
        }

        public string UserMask
        {
            get
            {
                // Returns the mask of the first by-user strip, or an empty string when there is
                // none.
                foreach (PackToolStrip strip in base.Controls)
                {
                    if (strip is PackByUser)
                    {
                        return strip.PackMask;
                    }
                }
                return string.Empty;
            }
        }

        public bool UseQuater
        {
            set
            {
                // Write-only: the value is pushed to every strip and not kept here.
                foreach (PackToolStrip strip in base.Controls)
                {
                    strip.UseQuater = value;
                }
            }
        }

		public bool FirstRun
		{
			get
			{
				// True only if every strip and the local flag are true.
				foreach (PackToolStrip strip in base.Controls)
				{
					if (!strip.FirstRun)
						return false;
				}
				return _firstRun;
			}
			set
			{
				// Stores the flag and pushes it to every existing strip; strips created later by
				// Init receive the stored value.
				_firstRun = value;
				foreach (PackToolStrip strip in base.Controls)
				{
					strip.FirstRun = value;
				}
			}
		}

        public event PackEvent OnChangePack;

        public PackControl(Control parent, Class cls)
            : this()
        {
            // Parent is set before Init builds the strips.
            base.Parent = parent;
            this.Init(cls);
        }

        public PackControl()
        {
            this.InitializeComponent();
            this.CascadeMode = false;
            this.Dock = DockStyle.Top;
            // Used to detach the strip handlers when the control is activated without a parent.
            base.OnActivateControl += new ActivateControlEvent(this.PackControl_OnActivateControl);
        }

        public void AddImage(string key, int ImageIndex)
        {
            foreach (PackToolStrip strip in base.Controls)
            {
                strip.AddImage(key, ImageIndex);
            }
        }

        public void AddImage(string key, Bitmap image)
        {
            foreach (PackToolStrip strip in base.Controls)
            {
                strip.AddImage(key, image);
            }
        }

        /// <summary>
        /// Same combination rule as the PackMask getter: by-user strips are skipped, hidden strips
        /// add "*", and results are joined with ';'.
        /// </summary>
        public string GetMask()
        {
            List<string> list = new List<string>();
            foreach (PackToolStrip strip in base.Controls)
            {
                if (strip is PackByUser)
                {
                    continue;
                }
                if (!strip.Visible)
                {
                    list.Add("*");
                    continue;
                }
                List<string> list2 = new List<string>();
                foreach (string str in strip.PackMask.Split(';'))
                {
                    if (list.Count == 0)
                    {
                        list2.Add(str);
                    }
                    else
                    {
                        foreach (string str2 in list)
                        {
                            list2.Add(str2 + "#" + str);
                        }
                    }
                }
                list = list2;
            }
            StringBuilder builder = new StringBuilder(list.Count * 0x80);
            foreach (string str3 in list)
            {
                if (builder.Length > 0)
                {
                    builder.Append(';');
                }
                builder.Append(str3);
            }
            return builder.ToString();
        }

        private DateTime DatePropValueFromControls(string propName, DateTime def)
        {
            foreach (PackToolStrip strip in base.Controls)
            {
                if (strip.IsDateMode)
                {
                    // Reads the named property by reflection and casts it, so the strip type must
                    // expose it as a DateTime.
                    return (DateTime)strip.GetType().GetProperty(propName).GetValue(strip, null);
                }
            }
            return def;
        }

        /// <summary>
        /// Returns a new list of the existing combinations crossed with the property's
        /// ';'-separated values. Outer order follows the new values, so ["a","b"] with "x;y" gives
        /// ["a#x","b#x","a#y","b#y"]; an empty list just takes the values.
        /// </summary>
        private static List<string> UpdateListByPacks(List<string> list, object from, string propName)
        {
            List<string> list2 = new List<string>();
            string str = from.GetType().GetProperty(propName).GetValue(from, null) as string;
            char[] separator = new char[] { ';' };
            foreach (string str2 in str.Split(separator))
            {
                if (list.Count == 0)
                {
                    list2.Add(str2);
                    continue;
                }
                foreach (string str3 in list)
                {
                    list2.Add(str3 + "#" + str2);
                }
            }
            return list2;
        }

        private string ConcatPropFromControls(string propName)
        {
            StringBuilder builder = new StringBuilder(base.Controls.Count * 0x80);
            foreach (PackToolStrip strip in base.Controls)
            {
                // A '#' is added only once the builder has text, so empty values on the first
                // strips produce no separator.
                if (builder.Length > 0)
                {
                    builder.Append("#");
                }
                string str = strip.GetType().GetProperty(propName).GetValue(strip, null) as string;
                builder.Append(str);
            }
            return builder.ToString();
        }

        private void PackControl_OnActivateControl(QualenixForm host_horm)
        {
            // With no parent, the change handlers are removed from every strip.
            if (base.Parent == null)
            {
                foreach (PackToolStrip strip in base.Controls)
                {
                    strip.OnChangePack -= new PackEvent(this.ts_OnChangePack);
                }
            }
        }

        private void ts_OnChangePack(object sender, string Pack)
        {
            // A by-user change reinitialises the panel of every other strip before listeners are
            // told.
            if (sender is PackByUser)
            {
                foreach (PackToolStrip strip in base.Controls)
                {
                    if (strip == sender)
                    {
                        continue;
                    }
                    strip.InitPanel();
                }
            }
            if (this.OnChangePack != null)
            {
                // Forwards the pack string with this control, not the strip, as sender.
                this.OnChangePack(this, Pack);
            }
        }

        public void Init(Item item)
        {
            // Existing strips are discarded first; a null item leaves the control empty and only
            // resizes it.
            base.Controls.Clear();
            if (item != null)
            {
                bool cascadeMode = this.CascadeMode;
                // An item that is itself a Class is used directly; otherwise its owning class is.
                this._rootClass = item as Class ?? item.Class;
                foreach (Pack pack in this._rootClass.Packets)
                {
                    if (pack.PackMode != PackMode.NotUse)
                    {
                        // Hidden packs still get a strip, but without the change handler.
                        PackToolStrip strip = new PackToolStrip(this, pack, this.FirstRun);
                        if (!pack.Hide)
                        {
                            strip.OnChangePack += new PackEvent(this.ts_OnChangePack);
                            strip.AutoSize = false;
                            if (cascadeMode)
                            {
                                // Cascade mode lays out and returns right after the first shown
                                // strip, so later packs and the by-user strip are never created.
                                this.SetControls();
                                this.AutoSize = true;
                                return;
                            }
                        }
                    }
                }
                if (this._rootClass.ByUser)
                {
                    PackByUser user = new PackByUser(this, this._rootClass);
                    user.OnChangePack += new PackEvent(this.ts_OnChangePack);
                    user.AutoSize = false;
                }
            }
            this.SetControls();
            this.AutoSize = true;
        }

        protected override void SetControls()
        {
            base.SetControls();
            this.AutoSize = false;
            base.Visible = false;
            bool flag = false;
            int num = 0;
            // Heights start adding up from the first visible strip. For example, non-hidden strips
            // with heights 25, 25 and 25 that are invisible, visible and invisible give a height
            // of 50.
            foreach (PackToolStrip strip in base.Controls)
            {
                if (!strip.IsHide)
                {
                    strip.SetControls();
                    flag |= strip.IsVisible;
                    if (flag)
                    {
                        num += strip.Height;
                    }
                }
            }
            // The panel stays hidden, with height zero, unless some non-hidden strip is visible.
            base.Visible = flag;
            base.Height = num;
        }

        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here and does nothing.
            if (this.IsDisposed)
            {
                return;
            }
            base.Dispose(disposing);
            qualenix.Services.Visual.ClearBeforeBase(this);
            // Detaches the activation handler and drops the root class and all OnChangePack
            // subscribers.
            base.OnActivateControl -= new ActivateControlEvent(this.PackControl_OnActivateControl);
            this._rootClass = null;
            this.OnChangePack = null;
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            qualenix.Services.Visual.ClearAfterBase(this);
        }

        /// <summary>
        /// Sets font scaling, a hand cursor and the initial size; the height is later replaced by
        /// SetControls.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.Cursor = Cursors.Hand;
            base.Name = "PackControl";
            base.Size = new Size(0x251, 0x38);
            base.ResumeLayout(false);
        }
    }
}
