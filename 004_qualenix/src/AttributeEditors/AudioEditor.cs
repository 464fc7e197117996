/*
 * Property-grid editor that reports a modal edit style and says it paints value previews. For a
 * null value PaintValue falls back to the base painting; for any other value it returns without
 * drawing.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using qualenix;

namespace qualenix.AttributeEditors
{
    public class AudioEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value == null)
            {
                base.PaintValue(e);
                return;
            }
        }
    }
}
