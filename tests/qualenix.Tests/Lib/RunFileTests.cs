using System.IO;
using System.Linq;
using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Lib
{
    [Collection("Core")]
    public class RunFileTests
    {
        public RunFileTests(CoreFixture core) { }

        [Fact]
        public void AnXmlFileOpensInTheProgramsViewer()
        {
            string file = Path.Combine(Path.GetTempPath(), "runfile-test.xml");
            System.IO.File.WriteAllText(file, "<ROOT a='1'/>");
            Common.RunFile(file);
            Form form = Application.OpenForms.OfType<QualenixForm>().Last();
            try
            {
                Assert.Equal(file, form.Text);
                Assert.Equal("RunFileControl", ((QualenixForm)form).ActiveQualenixControl.GetType().Name);
            }
            finally
            {
                form.Dispose();
                System.IO.File.Delete(file);
            }
        }
    }
}
