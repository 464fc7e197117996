/*
 * Tests that Branding.GetBrandingByHostId reads a host's settings.ini from its folder under the
 * startup path's "branding" folder. The folder and file are written here with a [Splash] section
 * giving CompanyName. A host with no folder is not loaded and gets the default company name
 * instead.
 */
using System.IO;
using System.Windows.Forms;
using telveTor.Branding;
using Xunit;

namespace qualenix.Tests
{
    public class BrandingTests
    {
        [Fact]
        public void ReadsHostSettingsAndFallsBackToDefaults()
        {
            string dir = Path.Combine(Application.StartupPath, "branding", "H_TEST_BRAND");
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(Path.Combine(dir, "settings.ini"), "[Splash]\nCompanyName=Test Company\n");

            Branding b = Branding.GetBrandingByHostId("H_TEST_BRAND");
            Assert.True(b.isLoaded);
            Assert.Equal("Test Company", b.CompanyName);

            Branding none = Branding.GetBrandingByHostId("H_NO_BRANDING");
            Assert.False(none.isLoaded);
            Assert.Equal("© <b>Example Co</b>", none.CompanyName);
        }
    }
}
