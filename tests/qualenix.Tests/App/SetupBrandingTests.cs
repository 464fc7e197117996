/*
 * Tests that branding changes made in SetupBrandingControl are saved and read back. Over the core
 * fixture's host, a first control is shown in a form, edited through its named editors and the
 * AutoExec switches, then saved. A second control, built after the host folder is reset, must show
 * the saved header and owners flag, and its IniData must hold the switched start item as True. The
 * finally block deletes the "branding" folder and resets again, so other tests in the "Core"
 * collection find the host without these settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using qualenix.Tests.Core;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App
{
    /// <summary>
    /// 'Настроить брендинг' (Init.SetupBranding): the host's branding settings, kept in its folder, over the server
    /// stand-in's host and its two start classes.
    /// </summary>
    [Collection("Core")]
    public class SetupBrandingTests
    {
        private readonly CoreFixture core;

        public SetupBrandingTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// Finds the single descendant of setup named name, then the single editor of type T inside
        /// it. Single throws if either search finds none or several.
        /// </summary>
        private static T Editor<T>(Control setup, string name) where T : BaseEdit
        {
            return All(All(setup).Single(c => c.Name == name)).OfType<T>().Single();
        }

        [Fact]
        public void ABrandingChangeIsSavedAndReadBackWithTheStartItemsSwitched()
        {
            try
            {
                string start;
                using (var form = new Form())
                using (var setup = new SetupBrandingControl(core.Host))
                {
                    form.Controls.Add(setup);
                    form.Show();
                    // One switch per start item of the host.
                    Control[] starts = All(setup).OfType<EditBoolSettingControl>().Where(e => e.SectionName == "AutoExec").ToArray();
                    Assert.Equal(2, starts.Length);
                    // The first switch's key is remembered so the INI value can be checked after
                    // reloading.
                    start = ((EditBoolSettingControl)starts[0]).ParamName;
                    // Save stays disabled until something is edited, and is disabled again after
                    // saving.
                    Assert.False(setup.Save_Enabled);

                    Editor<TextEdit>(setup, "editMainFormFormHeader").Text = "ZVEZDA-61";
                    Editor<CheckEdit>(setup, "editMainFormShowOwners").Checked = false;
                    All(starts[0]).OfType<CheckEdit>().Single().Checked = true;
                    Assert.True(setup.Save_Enabled);
                    setup.Save();
                    Assert.False(setup.Save_Enabled);
                }

                // Reset before the second control is built, so what it shows comes from what Save
                // wrote rather than from the first control.
                core.Host.Dir.Reset();
                using (var setup = new SetupBrandingControl(core.Host))
                {
                    Assert.Equal("ZVEZDA-61", Editor<TextEdit>(setup, "editMainFormFormHeader").Text);
                    Assert.False(Editor<CheckEdit>(setup, "editMainFormShowOwners").Checked);
                    // The last argument makes the comparison ignore case, so "true" in the file
                    // also matches.
                    Assert.Equal("True", setup.IniData["AutoExec"][start], true);
                }
            }
            finally
            {
                core.Host.Dir.RemoteFolder.DeleteFolders("branding");
                core.Host.Dir.Reset();
            }
        }
    }
}
