/*
 * Shows the button dialog and the confirm dialog while a timer clicks the named button once the
 * dialog is visible, then checks the choice returned. A second test hosts a control through
 * Common.OpenForm. It checks that the form becomes the control's host, takes the control's text,
 * and is returned again for the same control.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace qualenix.Tests.Lib
{
    // In the Core collection, so no other dialog test's window is open at the same time.
    [Collection("Core")]
    public class DialogTests
    {
        /// <summary>
        /// Presses the button with the text in the next button dialog that opens.
        /// </summary>
        private static void ClickWhenShown(string text)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                DialogForm form = Application.OpenForms.OfType<DialogForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // The timer is disposed before the click, so a later tick cannot also click in the
                // next dialog.
                timer.Dispose();
                form.Controls.OfType<FlowLayoutPanel>().Single().Controls
                    .OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void ButtonChoiceGivesTheChosenNumberAndCancelGivesNone()
        {
            ClickWhenShown("Самый старый");
            // The second of two buttons is pressed and the result is 2, so choices are numbered
            // from one.
            Assert.Equal(2, Dialog.ShowDialog("Как выбрать основной объект?",
                new DialogButton("Любой", "Все объекты будут присоединены к первому попавшемуся"),
                new DialogButton("Самый старый", "Все объекты будут присоединены к первому созданному")));

            ClickWhenShown("OK");
            Assert.True(Dialog.Confirm("Удалить?"));
            ClickWhenShown("Отмена");
            Assert.False(Dialog.Confirm("Удалить?"));
        }

        [Fact]
        public void OpenFormHostsTheControlInOneQualenixForm()
        {
            using (QualenixControl ctrl = new QualenixControl { Text = "Проба" })
            {
                Form form = Common.OpenForm(ctrl);
                try
                {
                    Assert.IsType<QualenixForm>(form);
                    Assert.True(form.Visible);
                    Assert.Same(form, ctrl.HostForm);
                    Assert.Equal("Проба", form.Text);
                    // A second call for the same control gives back the same form rather than
                    // opening another.
                    Assert.Same(form, Common.OpenForm(ctrl));
                }
                finally
                {
                    form.Dispose();
                }
            }
        }
    }
}
