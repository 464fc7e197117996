/*
 * Checks DataSet built over a DATASET document and over a class. Rows are the DATA children in
 * order, and fields come from the ATTR entries of METADATA. DataReload is called before Count and
 * indexing are read. The link-field test reads its columns through ITypedList instead.
 */
using System.Linq;
using Xunit;

namespace qualenix.Tests.Core
{
    [Collection("Core")]
    public class DataSetTests
    {
        private readonly CoreFixture core;

        public DataSetTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void DatasetDocumentGivesRowsAndTheFieldsOfItsMetadata()
        {
            using (var doc = new xmlDocument("<DATASET><METADATA><ATTR Name='name' Label='Имя'/><ATTR Name='qty' Label='Кол'/></METADATA>"
                + "<DATA><R name='a' qty='1'/><R name='b' qty='2'/></DATA></DATASET>"))
            {
                var ds = new DataSet(doc.Root);
                ds.DataReload();
                Assert.Equal(2, ds.Count);
                // Field names come from each ATTR's Name attribute, in document order.
                Assert.Equal(new[] { "name", "qty" }, ds.Fields.Cast<Item>().Select(f => f.Name).ToArray());
                // Index 1 is the second R row. Attribute values come back as strings.
                Assert.Equal("2", ds[1].GetAttribute("qty"));
            }
        }

        [Fact]
        public void ClassDatasetHasARowPerObject()
        {
            Class clients = core.Clients;
            DataSet ds = clients.GetDataSet();
            ds.DataReload();
            // There is one row per object in the class's ObjectList, and each row carries that
            // object's oid attribute.
            Assert.Equal(clients.ObjectList.Count, ds.Count);
            Assert.Contains("000000000000111", ds.Select(el => el.GetAttribute("oid")));
        }

        /// <summary>A link field's column: its descriptor is looked up on the linked class, then the system link
        /// class, then the client's commands (Field.Run).</summary>
        [Fact]
        public void ClassWithALinkFieldGetsAColumnForIt()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            DataSet ds = contracts.GetDataSet();
            // GetItemProperties(null) gives the top-level columns. The link field client has to be
            // among them.
            var columns = ((System.ComponentModel.ITypedList)ds).GetItemProperties(null).Cast<System.ComponentModel.PropertyDescriptor>();
            Assert.Contains("client", columns.Select(p => p.Name));
        }
    }
}
