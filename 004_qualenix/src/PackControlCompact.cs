/*
 * Shows one compact child panel for each usable pack of a class, side by side, and combines their
 * selections into one mask string. Init finds the class from an item and rebuilds the child
 * panels. It wires each panel's change event to a shared handler and sizes the control to the
 * panels' total width. GetMask walks the child panels in control order and forms every combination
 * of their semicolon-separated values, joined by "#". Change events from the children are passed
 * on through this control's own OnChangePack, and the Visible and Enabled helpers toggle all
 * children at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix
{
    public class PackControlCompact : Panel
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Holds every packet of the class, including hidden and NotUse ones that get no panel; it
        /// is set to null on dispose.
        /// </summary>
        public Pack[] Packs { get; set; }
        public string PackLabel { get; set; }
        public string PackName { get; set; }
        public string UserMask { get; set; }

        /// <summary>
        /// Example: visible panels with masks "a;b" and "x;y" build [a#x, b#x, a#y, b#y], since
        /// each new value is appended to all earlier combinations in turn. The result is
        /// "a#x;b#x;a#y;b#y". With no child panels the list stays empty and the result is an empty
        /// string.
        /// </summary>
        public string GetMask()
        {
            // Hidden panels contribute "*" as a "#" position of each combination.
            List<string> allHyp = new List<string>();
            foreach (PackPanelCompact ppcTemp in Controls)
            {
                if (ppcTemp.Visible)
                {
                    List<string> newAllHyp = new List<string>();
                    // A mask without ';' still yields one entry, so a single-value panel leaves
                    // the number of combinations unchanged.
                    foreach (string user in ppcTemp.PackMask.Split(';'))
                    {
                        // The first panel seeds the list; each later visible one multiplies it, so
                        // the result grows as the product of the counts.
                        if (allHyp.Count == 0)
                        {
                            newAllHyp.Add(user);
                        }
                        else
                        {
                            foreach (string rUsers in allHyp)
                            {
                                newAllHyp.Add(rUsers + "#" + user);
                            }
                        }
                    }
                    allHyp = newAllHyp;
                }
                else
                {
                    // Adds a "*" position to each combination built so far.
                    if (allHyp.Count == 0)
                        allHyp.Add("*");
                    else
                        for (int i = 0; i < allHyp.Count; i++) allHyp[i] += "#*";
                }
            }

            // Joins the combinations with ';', the same separator each panel's PackMask uses.
            string mask = "";
            foreach (string userMask in allHyp)
            {
                if (mask.Length > 0)
                    mask += ";";
                mask += userMask;
            }
            return mask;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public PackControlCompact()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parent">Родительский контрол</param>
        /// <param name="cls">Класс из которого будет браться информация о пакетах</param>
        public PackControlCompact(System.Windows.Forms.Control parent, Class cls)
            : this()
        {
            // Sets the parent, then builds the child panels from the class.
            this.Parent = parent;
            this.Init(cls);
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="item">Элемент или класс из которого будет браться информация о пакетах</param>
        public void Init(qualenix.Item item)
        {
            try
            {
                // Layout stays suspended while panels are cleared and added; the finally block
                // resumes it even on the early return or an exception.
                this.SuspendLayout();

                this.Controls.Clear();

                // An item that is not itself a Class supplies its owning Class. A null item leaves
                // theClass null and ends Init with no panels.
                Class theClass = item as Class;
                if (item != null && theClass == null)
                {
                    theClass = item.Class;
                }

                if (theClass == null) return;

                this.Packs = theClass.Packets.ToArray();
                if (this.Packs.Length > 0)
                {
                    int width = 0;
                    foreach (Pack pack in theClass.Packets)
                    {
                        // Hidden and NotUse packs get no panel but stay in Packs.
                        if (!pack.Hide && pack.PackMode != PackMode.NotUse)
                        {
                            PackPanelCompact ppcTemp = new PackPanelCompact(this, pack);
                            ppcTemp.OnChangePack += new PackEvent(ppcTemp_OnChangePack);
                            ppcTemp.AutoSize = false;
                            width = width + ppcTemp.Width;
                        }
                    }
                    // Width becomes the sum of the created panels' widths, or 0 if every pack was
                    // skipped. It is left unchanged when the class has no packets.
                    this.Width = width;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown.
                Messages.showException(ex);
            }
            finally
            {
                this.ResumeLayout(false);
            }
        }

        /// <summary>
        /// Событие при изменении данных
        /// </summary>
        public event PackEvent OnChangePack;

        /// <summary>
        /// A change coming from a PackByUser makes every other child re-run InitPanel. The event is
        /// then raised again with this control as sender and the same pack string.
        /// </summary>
        private void ppcTemp_OnChangePack(object sender, string pack)
        {
            if (sender is PackByUser)
            {
                foreach (PackToolStrip panel in Controls)
                {
                    if (panel != sender) panel.InitPanel();
                }

            }

            if (this.OnChangePack != null) this.OnChangePack(this, pack);
        }

        /// <summary>
        /// Сделать пакеты видимыми
        /// </summary>
        /// <param name="visible"></param>
        public void VisiblePackPanelCompact(bool visible)
        {
            foreach (PackPanelCompact i in this.Controls)
            {
                i.Visible = visible;
            }
        }

        /// <summary>
        /// Сделать пакеты доступными
        /// </summary>
        /// <param name="enabled"></param>
        public void EnabledPackPanelCompact(bool enabled)
        {
            // Does nothing once the control is disposed.
            if (this.IsDisposed) return;
            foreach (PackPanelCompact i in this.Controls)
            {
                i.Enabled = enabled;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Guards against a second dispose. Clearing the event and Packs afterwards drops the
            // references held to subscribers and pack data.
            if (this.IsDisposed) return;
            base.Dispose(disposing);
            qualenix.Services.Visual.ClearBeforeBase(this);

            this.OnChangePack = null;
            this.Packs = null;


            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            qualenix.Services.Visual.ClearAfterBase(this);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PackControlCompact
            // 
            this.Size = new System.Drawing.Size(233, 27);
            this.ResumeLayout(false);

        }
    }
}
