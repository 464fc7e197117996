/*
 * Shows a small always-on-top drop target that removes icon controls dropped onto it. Showing the
 * form or dragging over it calls MoreShow, which restarts the hide timer, so the form hides one
 * timer interval after the last activity. The background turns red during a drag and otherwise
 * uses the Control colour, which matches the transparency key and so stays see-through.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace qualenix.Visual.Forms.SystemForms
{
    public partial class DeleteIconForm : Form
    {
        public DeleteIconForm() { InitializeComponent(); }

        /// <summary>
        /// обновление времени
        /// </summary>
        internal void MoreShow()
        {
            // Stop then Start restarts the countdown from zero rather than letting the running
            // interval finish.
            formHideTimer.Stop();
            formHideTimer.Start();
        }
        #region события формы
        /// <summary>
        /// перетаскиваем
        /// </summary>
        private void OnFormDragOver(object sender, DragEventArgs e)
        {
            // Refreshing the timer on every move keeps the form up while a drag hovers over it.
            e.Effect = DragDropEffects.All;
            MoreShow();
            BackColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// уронили
        /// </summary>
        private void OnFormDragDrop(object sender, DragEventArgs e)
        {
            BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
            foreach (string format in e.Data.GetFormats())
            {
                object o = e.Data.GetData(format);
                if (o != null)
                {
                    // Each offered format is checked: a single IconControl is removed, and in an
                    // array only IconControl elements are removed while others are skipped.
                    if (o is IconControl)
                        (o as IconControl).Remove();
                    else if (o is Array)
                        foreach (object i in o as Array)
                        {
                            IconControl icon = i as IconControl;
                            if (icon != null)
                                icon.Remove();
                        }
                }
            }
        }
        /// <summary>
        /// при показе сбрасываем цвет и запускаем таймер
        /// </summary>
        private void OnFormVisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
                MoreShow();
            }
        }
        /// <summary>
        /// скрываем по тику
        /// </summary>
        private void OnFormHideTimerTick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again while the form is hidden.
            formHideTimer.Stop();
            Hide();
            BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
        }

        /// <summary>
        /// вошли
        /// </summary>
        private void OnFormDragEnter(object sender, DragEventArgs e)
        {
            BackColor = System.Drawing.Color.Red;
        }
        /// <summary>
        /// вышли
        /// </summary>
        private void OnFormDragLeave(object sender, EventArgs e)
        {
            BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
        }
        #endregion

    }
}
