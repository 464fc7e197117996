/*
 * Runs the create action on the demo domain while a timer answers its two dialogs. The first
 * answer picks the kind by clicking the класс button. The second types a random name into the
 * dialog's text editor and presses OK. The test then reads the new item from the domain's
 * NewSubItem, checks its name and class, and removes it so the shared store is left as found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using qualenix.Tests.Core;
using telveTor.Branding;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.Lib
{
    [Collection("Core")]
    public class ActionDialogTests
    {
        private readonly CoreFixture core;

        public ActionDialogTests(CoreFixture core)
        {
            this.core = core;
        }

        /// <summary>
        /// Answers the dialogs that open next, one answer each, in order.
        /// </summary>
        private static void Answer(params Action<DialogForm>[] answers)
        {
            // Each dialog form answered is remembered, so a dialog still visible on the next tick
            // is not answered twice; answers are used in the order given.
            Queue<Action<DialogForm>> queue = new Queue<Action<DialogForm>>(answers);
            HashSet<DialogForm> done = new HashSet<DialogForm>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                DialogForm form = Application.OpenForms.OfType<DialogForm>().FirstOrDefault(f => f.Visible && !done.Contains(f));
                if (form == null) return;
                done.Add(form);
                queue.Dequeue()(form);
                if (queue.Count == 0) timer.Dispose();
            };
            timer.Start();
        }

        private static void Click(DialogForm form, string text)
        {
            All(form).OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();
        }

        [Fact]
        public void CreateElementAsksTheKindAndTheNameAndCreatesIt()
        {
            if (Branding.GlobalBranding == null) Branding.GlobalBranding = Branding.GetBrandingByHostId("localhost");
            Domain demo = core.Demo;
            // A random suffix keeps the name unique across runs that share one store.
            string name = "Класс " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Answer(form => Click(form, "класс"),
                   form =>
                   {
                       All(form).Single(c => c.GetType().Name == "TextEdit").Text = name;
                       Click(form, "OK");
                   });
            using (ixreTra.ActionCreate action = new ixreTra.ActionCreate(demo))
                action.Run(ActionDialog.dialog);

            Class created = demo.NewSubItem as Class;
            Assert.NotNull(created);
            Assert.Equal(name, created.Name);
            Assert.Same(demo.Class, created.Class);
            created.Remove();
        }
    }
}
