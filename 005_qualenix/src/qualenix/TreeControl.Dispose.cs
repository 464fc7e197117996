/*
 * Releases the tree control. When disposing, it stops the reload timer, unsubscribes from the
 * class's new-object event and clears the tool and context strips before base disposal, then
 * disposes the component container after it.
 */
namespace qualenix
{
    using System.Windows.Forms;
    using qualenix.Services;

    #region TreeControl object
    public partial class TreeControl
    {
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns early.
            if (this.IsDisposed) return;
            if (disposing)
            {
                // The helper clears the control before base disposal and again after it.
                Services.Visual.ClearBeforeBase(this);
                // Stopping the timer first keeps a pending tick from reaching a control that is
                // being torn down.
                if (this.timerReload != null) this.timerReload.Stop();
                // Unsubscribing keeps the Class from calling into this control after disposal.
                if (this.Class != null) this.Class.OnNewObject -= new ObjectEvent(this.Class_OnNewObject);
                if (this.toolStripMain != null) Services.Visual.ClearAndDispose(this.toolStripMain);
                if (this.contextMenuStripMain != null) Services.Visual.ClearAndDispose(this.contextMenuStripMain);
            }
          
            base.Dispose(disposing);
            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);
                if (components != null) components.Dispose();
            }
        }
        #endregion
    }
    #endregion
}
