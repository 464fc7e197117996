using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace qualenix.Tests.Lib
{
    public class DialogTests
    {
        private static void ClickOnShown(Form form, string text)
        {
            form.Shown += (s, e) => form.Controls.OfType<FlowLayoutPanel>().Single().Controls
                .OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();
        }

        [Fact]
        public void ButtonChoiceReportsTheChosenButtonAndCancelReportsNone()
        {
            DialogButton oldest = new DialogButton("Самый старый", "Все объекты будут присоединены к первому созданному");
            using (DialogForm form = new DialogForm("Как выбрать основной объект?", -1, "Любой", oldest))
            {
                ClickOnShown(form, "Самый старый");
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(2, form.Result);
                Assert.Same(oldest, form.ButtonResult);
            }
            // A confirmation is one empty-captioned choice; cancelling it chooses nothing.
            using (DialogForm form = new DialogForm("Удалить?", -1, string.Empty))
            {
                ClickOnShown(form, "Отмена");
                Assert.Equal(DialogResult.Cancel, form.ShowDialog());
                Assert.Equal(0, form.Result);
                Assert.Null(form.ButtonResult);
            }
        }
    }
}
