/*
 * Shows a marquee progress bar in the main window's ribbon status bar while a
 * qualenix.SimplyProgress is alive, and removes it when that progress is disposed. The constructor
 * subscribes to the progress's OnDispose event and queues AddProgress on the UI thread. The
 * OnDispose handler unsubscribes and calls Dispose, which queues removal of the status-bar link
 * and clears the status. The IsDisposed flag keeps a bar from being added if disposal comes first.
 */
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using qualenix;
using qualenix.forms;
using System;
using System.Windows.Forms;

namespace main
{
    /// <summary>
    /// Класс управления прогрессом в главном окне.
    /// </summary>
    public class SimplyProgress: IDisposable
    {
        BarEditItem _progress_bar = null;
        /// <summary>
        /// Главное окно
        /// </summary>
        qualenix.forms.MainForm MainForm
        {
            // Read from the static Instance on each access, so it can be null when no main window
            // exists.
            get { return qualenix.forms.MainForm.Instance; }
        }

        qualenix.SimplyProgress prg;
        public SimplyProgress(qualenix.SimplyProgress progress)
        {
            try
            {
                prg = progress;

                // Without a main window nothing is subscribed or shown.
                if (MainForm == null)
                    return;

                progress.OnDispose += progress_IsDisposed;                

                // BeginInvoke runs creation later on the UI thread, so _progress_bar stays null
                // until then.
                this.MainForm.BeginInvoke(new Action(() => { _progress_bar = AddProgress(progress.Caption); }));
            }
            catch
            {
            }
        }

        void progress_IsDisposed()
        {
            // Unsubscribe before disposing so the event no longer holds this object.
            prg.OnDispose -= progress_IsDisposed;
            Dispose();
        }

        /// <summary>
        /// Индикатор того, что обработка прогресса закончена.
        /// </summary>
        bool IsDisposed = false;
        /// <summary>
        /// Добавляет строку прогресса.
        /// </summary>
        BarEditItem AddProgress(string caption)
        {
            try
            {
                if (IsDisposed)
                    return null;

                var repositoryItemMarqueeProgressBar = new RepositoryItemMarqueeProgressBar()
                {
                    ProgressAnimationMode =  ProgressAnimationMode.Cycle,
                    UseParentBackground = true
                };

                var barEdit = new BarEditItem() { Caption = caption, Edit = repositoryItemMarqueeProgressBar, Border = DevExpress.XtraEditors.Controls.BorderStyles.Default, Alignment = BarItemLinkAlignment.Right };

                // Index 0 puts the bar first in the status bar; the link is kept so Dispose can
                // remove it.
                link = MainForm.RibbonStatusBar.ItemLinks.Insert(0, barEdit);
                    barEdit.Width = 50;
                    Application.DoEvents();
                
                return barEdit;
            }
            catch
            {
                return null;
            }            
        }

        BarItemLink link;
        public void Dispose()
        {
            // Set on the calling thread before anything is queued, so a still-pending AddProgress
            // returns null.
            IsDisposed = true;
            if (MainForm != null && !MainForm.IsDisposed)
            {
                MainForm.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (link != null)
                        {
                            MainForm.RibbonStatusBar.ItemLinks.Remove(link);
                            link.Dispose();
                        }
                        if (_progress_bar != null)
                        {
                            _progress_bar.Dispose();
                        }
                    }
                    catch { }


                    // Runs even if removing the bar threw.
                    Messages.ClearStatus();
                }));
            }            
        }
    }
}
