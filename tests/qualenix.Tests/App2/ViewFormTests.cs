using System.Collections.Generic;
using System.Windows.Forms;
using qualenix.Tests.Core;
using telveTor.Branding;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>A class's view window (ViewForm) with several views open, each on its own tab.</summary>
    [Collection("Core")]
    public class ViewFormTests
    {
        private readonly CoreFixture core;

        public ViewFormTests(CoreFixture core)
        {
            this.core = core;
            // The window's caption comes from the program's branding, which the start sets.
            if (Branding.GlobalBranding == null) Branding.GlobalBranding = Branding.GetBrandingByHostId("localhost");
        }

        /// <summary>'Закрыть' › 'Окно' with three tabs: each tab is closed in turn, then the window itself, and no error is told.</summary>
        [Fact]
        public void AWindowWithThreeTabsCloses()
        {
            var errors = new List<string>();
            MessageEvent told = m => { if (m.Exception != null) errors.Add(m.Exception.ToString()); };
            Messages.OnMessage += told;
            var form = new ViewForm(core.Clients, "GridControl");
            try
            {
                form.Show();
                Application.DoEvents();
                form.AddItemView(core.Clients, "TreeControl");
                form.AddItemView(core.Clients, "StructureControl");
                Assert.Equal(3, ((IViewForm)form).PageCount);

                form.Close();
                Assert.True(form.IsDisposed);
                Assert.Empty(errors);
            }
            finally
            {
                Messages.OnMessage -= told;
                form.Dispose();
            }
        }
    }
}
