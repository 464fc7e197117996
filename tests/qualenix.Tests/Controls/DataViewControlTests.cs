/*
 * Puts DataViewControl on a shown Form and checks two paths. The first loads an .oxd file into a
 * grid whose rows are the file's R elements and reports the focused or double-clicked row as its
 * element. The second has GridToolBar save a column layout under a settings name and restore it.
 * The second test supplies its own FieldList of string descriptors for the columns.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace qualenix.Tests.Controls
{
    /// <summary>
    /// The data view of server logs and of .oxd files (a grid over a DataSet with its toolbar), and the toolbar's
    /// column settings.
    /// </summary>
    [Collection("Core")]
    public class DataViewControlTests
    {
        // No field definitions: their columns' descriptors come from the connection's command set (main.Init).
        private const string Data = "<DATASET><METADATA/><DATA><R name=\"a\" qty=\"1\"/><R name=\"b\" qty=\"2\"/></DATA></DATASET>";

        [Fact]
        public void FileIsShownAsItsDataSetAndARowDoubleClickGivesItsElement()
        {
            // Fixed temp name; the finally block deletes the file whatever the outcome.
            string file = Path.Combine(Path.GetTempPath(), "ctl-dataview.oxd");
            System.IO.File.WriteAllText(file, Data);
            try
            {
                using (var form = new Form())
                using (var control = new DataViewControl { Parent = form, Dock = DockStyle.Fill })
                {
                    form.Show();
                    control.LoadFile(file);
                    var view = (GridView)control.gridToolBar1.GridControl.MainView;
                    // Both R rows appear, both as grid rows and in the control's DataSet.
                    Assert.Equal(2, view.RowCount);
                    Assert.Equal(2, control.DataSet.Count);

                    // Row handle 1 is the second row, "b". FocusedElement gives that row's XML
                    // element.
                    view.FocusedRowHandle = 1;
                    Assert.Equal("b", control.FocusedElement.GetAttribute("name"));
                    object clicked = null;
                    control.OnRowDoubleClick += (sender, param) => clicked = param[0];
                    // The grid's inner DataGridView is its first child control. Its protected
                    // OnDoubleClick is called by reflection to raise a double-click without a
                    // mouse. The handler then gets the focused row's element as param[0].
                    var table = (DataGridView)control.gridToolBar1.GridControl.Controls[0];
                    table.GetType().GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(table, new object[] { System.EventArgs.Empty });
                    Assert.Equal("b", ((xmlElement)clicked).GetAttribute("name"));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void ToolBarKeepsTheColumnsLayoutUnderItsSettingsName()
        {
            using (var doc = new xmlDocument(Data))
            using (var form = new Form())
            using (var control = new DataViewControl { Parent = form, Dock = DockStyle.Fill })
            {
                form.Show();
                // Assigning DataSet binds the grid. FieldList supplies the name and qty columns
                // that the empty metadata does not describe.
                control.DataSet = new DataSet(doc.Root)
                {
                    FieldList = new PropertyDescriptorCollection(new PropertyDescriptor[] { new StringFieldDescriptor("name"), new StringFieldDescriptor("qty") })
                };
                GridToolBar bar = control.gridToolBar1;
                GridView view = bar.CurrentView;
                // A fresh GUID settings name keeps each run's saved layout apart from earlier
                // runs.
                bar.SettingsName = "ctl-test-" + System.Guid.NewGuid().ToString("N");
                GridColumn qty = view.Columns["qty"];
                qty.Width = 140;
                qty.Visible = false;
                bar.SaveSettings();

                // The column is changed after saving, so LoadSettings must visibly bring back
                // width 140 and the hidden state.
                qty.Width = 60;
                qty.Visible = true;
                bool loaded = false;
                bar.AfterLoadSettings += () => loaded = true;
                // LoadSettings raises AfterLoadSettings itself, before it returns.
                bar.LoadSettings(view, null);
                Assert.True(loaded);
                Assert.Equal(140, qty.Width);
                Assert.False(qty.Visible);
            }
        }
    }
}
