using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using qualenix.Tests.Core;
using telveTor.Branding;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>An object opened in its editor (the class grid opens it so): an edit of a field turns its Save on, and
    /// the save keeps the value on the server.</summary>
    [Collection("Core")]
    public class ObjectEditTests
    {
        private readonly CoreFixture core;

        public ObjectEditTests(CoreFixture core)
        {
            this.core = core;
        }

        private static T[] FindAll<T>(Control parent) where T : Control
        {
            return parent.Controls.Cast<Control>().SelectMany(c => c is T ? new[] { (T)c } : FindAll<T>(c)).ToArray();
        }

        /// <summary>The grid of the form's table field (a contract's Позиции), once its rows are read.</summary>
        private static DataGridView TableGrid(Form form)
        {
            DataGridView grid = null;
            for (int i = 0; i < 150 && (grid == null || grid.Rows.Count == 0); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
                grid = FindAll<TableControl>(form).SelectMany(t => FindAll<DataGridView>(t)).FirstOrDefault();
            }
            Assert.NotNull(grid);
            return grid;
        }

        [Fact]
        public void AnEditTurnsSaveOnAndTheSaveKeepsTheValue()
        {
            // The program's command set (main.Init) makes the editor: its assembly is loaded first.
            Assert.Equal("cyroVel", typeof(main.Init).Assembly.GetName().Name);
            Object obj = core.Clients.GetObject("000000000000112");
            Controls.StructControlTests.MainWindow.Run(() =>
            {
                using (var form = new Form())
                {
                    var editor = (ObjectControl)obj.Run(form, "ObjectView");
                    editor.Visible = true;
                    form.Show();
                    StringControl inn = null;
                    for (int i = 0; i < 150 && (inn == null || inn.Root == null); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                        inn = FindAll<StringControl>(form).SingleOrDefault(f => f.Name == "Cinn");
                    }
                    Application.DoEvents();
                    Assert.False(editor.Save_Enabled);

                    FindAll<TextEdit>(inn).Single().Text = "7802000077";
                    Assert.True(editor.Save_Enabled);
                    editor.Save();
                    Assert.False(editor.Save_Enabled);
                }
            });
            obj.ReloadFromServer();
            Assert.Equal("7802000077", obj.Root.GetAttribute("inn"));
        }

        /// <summary>A table field's cells (a contract's Позиции, a TableControl over the grid): the text typed in a cell
        /// after the previous cell's commit stays in it while that commit refreshes the table, and the form's Save takes
        /// the cell still being edited.</summary>
        [Fact]
        public void TableCellKeepsItsTextAcrossACommitAndTheSaveTakesIt()
        {
            Assert.Equal("cyroVel", typeof(main.Init).Assembly.GetName().Name);
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            Object contract = contracts.GetObject("000000000000122");
            Controls.StructControlTests.MainWindow.Run(() =>
            {
                using (var form = new ViewForm(contract))
                {
                    form.Show();
                    Application.DoEvents();
                    // The object's editor, as the program loads an object into the window that opens it.
                    form.LoadView(contract);
                    DataGridView grid = TableGrid(form);
                    grid.Focus();
                    grid.CurrentCell = grid.Rows[0].Cells["product"];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = "Paper72";
                    // The next cell, as a click or Tab takes the user there: the first cell's text is committed, and the
                    // second is typed in while the commit's refresh runs.
                    grid.CurrentCell = grid.Rows[0].Cells["qty"];
                    grid.EditingControl.Text = "16";
                    for (int i = 0; i < 20; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Assert.Equal("qty", grid.CurrentCell.OwningColumn.Name);
                    Assert.Equal("16", grid.EditingControl.Text);

                    // 'Сохранить' (it takes no focus when clicked).
                    Control save = form.Controls.Find("btnSave", true).Single();
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(save, new object[] { EventArgs.Empty });
                    Application.DoEvents();
                }
            });
            contract.ReloadFromServer();
            xmlElement item = contract.Root.SelectElement("items");
            Assert.Equal("Paper72", item.GetAttribute("product"));
            Assert.Equal("16", item.GetAttribute("qty"));
        }

        /// <summary>A contract opened as its class's list opens it (Item.Run: a view form of its own): the first click in a
        /// cell of its Позиции, nothing clicked before, begins the cell's edit, and the keys typed reach the cell.</summary>
        [Fact]
        public void FirstClickInATableCellOfANewEditorEditsIt()
        {
            Assert.Equal("cyroVel", typeof(main.Init).Assembly.GetName().Name);
            Object contract = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры").GetObject("000000000000121");
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<Control, int, int, int> send = (c, msg, w, l) =>
                wndProc.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)w, (IntPtr)l) });
            Controls.StructControlTests.MainWindow.Run(() =>
            {
                if (Branding.GlobalBranding == null) Branding.GlobalBranding = Branding.GetBrandingByHostId("localhost");
                using (var form = (Form)contract.Run())
                {
                    DataGridView grid = TableGrid(form);
                    // The fields take their values (posted to the window's loop) before the user clicks.
                    for (int i = 0; i < 20; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns["product"].Index, 0, false);
                    int at = (cell.Y + cell.Height / 2) << 16 | (cell.X + cell.Width / 2);
                    send(grid, 0x201, 1, at); // WM_LBUTTONDOWN, WM_LBUTTONUP
                    send(grid, 0x202, 0, at);
                    // The keys go to the control that holds the keyboard.
                    Control keyboard = ControlSearch.All(form).Single(c => c.Focused);
                    foreach (char key in "Pen72")
                        send(keyboard, 0x102, key, 1); // WM_CHAR
                    Assert.Equal("product", grid.CurrentCell.OwningColumn.Name);
                    Assert.Equal("Pen72", grid.CurrentCell.EditedFormattedValue);
                    grid.CancelEdit();
                }
            });
        }
    }
}
