using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.BandedGrid;
using Xunit;

namespace qualenix.Tests.DevExpress
{
    /// <summary>The grid's rule the table views rest on: a grid bound to a DataSet shows its rows, and a cell edited in
    /// the grid is written to the row's element.</summary>
    public class GridTests
    {
        [Fact]
        public void CellEditedInTheGridReachesTheDataSetRow()
        {
            using (var doc = new xmlDocument("<DATASET><METADATA/><DATA><R name=\"a\" qty=\"1\"/><R name=\"b\" qty=\"2\"/></DATA></DATASET>"))
            using (var form = new Form())
            {
                // The columns are the data set's field descriptors (given here; a connected host gives them by field).
                var dataSet = new DataSet(doc.Root)
                {
                    FieldList = new PropertyDescriptorCollection(new PropertyDescriptor[] { new StringFieldDescriptor("name"), new StringFieldDescriptor("qty") })
                };
                var grid = new GridControl { Dock = DockStyle.Fill };
                var view = new BandedGridView();
                grid.MainView = view;
                form.Controls.Add(grid);
                form.Show();
                dataSet.DataReload();
                grid.DataSource = dataSet;

                Assert.Equal(2, view.RowCount);
                Assert.Equal(2, view.VisibleColumns.Count);
                var table = (DataGridView)grid.Controls[0];
                table.CurrentCell = table.Rows[1].Cells["qty"];
                Assert.Equal(1, view.FocusedRowHandle);
                Assert.True(table.BeginEdit(true));
                table.EditingControl.Text = "5";
                view.PostEditor();

                Assert.Equal("5", ((xmlElement)view.GetRow(1)).GetAttribute("qty"));
                Assert.Equal("5", doc.Root.SelectElement("DATA/R[@name='b']").GetAttribute("qty"));
            }
        }
    }
}
