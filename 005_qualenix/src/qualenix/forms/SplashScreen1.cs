/*
 * Builds a fixed 450×300 white splash window. A zoomed picture fills the space above a caption
 * that is docked at the bottom and sized to its text height. Both are filled from the global
 * branding object only when that object exists.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;

namespace qualenix.forms
{
    /// <summary>
    /// Заставка, пока строится главное окно: логотип и реквизиты из секции Splash брендинга.
    /// </summary>
    public class SplashScreen1 : SplashScreen
    {
        public SplashScreen1()
        {
            Size = new Size(450, 300);
            BackColor = Color.White;
            var branding = telveTor.Branding.Branding.GlobalBranding;
            var picture = new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            // ImageLocation loads the image from the given path; with no branding or no path, the
            // picture stays empty.
            if (branding != null && !string.IsNullOrEmpty(branding.ImagePath))
                picture.ImageLocation = branding.ImagePath;
            var info = new LabelControl
            {
                AllowHtmlString = true,
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Dock = DockStyle.Bottom,
                Padding = new Padding(10)
            };
            if (branding != null)
                info.Text = branding.CompanyName + ", " + branding.FoundingDate + "\n" + branding.WebSite;
            Controls.Add(picture);
            Controls.Add(info);
        }
    }
}
