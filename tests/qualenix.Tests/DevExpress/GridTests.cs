using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Xunit;

namespace qualenix.Tests.DevExpress
{
    /// <summary>The grid's rule the table views rest on: a data view shows its DataSet's rows in the grid, and a cell
    /// edited there is written to the row's element.</summary>
    public class GridTests
    {
        [Fact]
        public void CellEditedInTheDataViewReachesTheRowElement()
        {
            using (var doc = new xmlDocument("<DATASET><METADATA/><DATA><R name=\"a\" qty=\"1\"/><R name=\"b\" qty=\"2\"/></DATA></DATASET>"))
            using (var form = new Form())
            {
                var view = new DataViewControl { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                form.Show();
                // The columns are the data set's field descriptors (given here; a connected host gives them by field).
                view.DataSet = new DataSet(doc.Root)
                {
                    FieldList = new PropertyDescriptorCollection(new PropertyDescriptor[] { new StringFieldDescriptor("name"), new StringFieldDescriptor("qty") })
                };

                global::DevExpress.XtraGrid.GridControl grid = view.Controls.OfType<global::DevExpress.XtraGrid.GridControl>().Single();
                Assert.Equal(2, grid.MainView.DataRowCount);
                var table = (DataGridView)grid.Controls[0];
                table.CurrentCell = table.Rows[1].Cells["qty"];
                Assert.Equal("b", view.FocusedElement.GetAttribute("name"));
                Assert.True(table.BeginEdit(true));
                table.EditingControl.Text = "5";
                Assert.True(table.EndEdit());

                Assert.Equal("5", doc.Root.SelectElement("DATA/R[@name='b']").GetAttribute("qty"));
            }
        }
    }
}
