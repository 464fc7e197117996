using System.Linq;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Xml
{
    /// <summary>
    /// 002 lists a class's fields with an XPath 2.0 sequence query, which the XML library stand-in
    /// evaluates; the class XML comes from the server stand-in's seed data.
    /// </summary>
    [Collection("Core")]
    public class ClassFieldsTests
    {
        private readonly CoreFixture core;

        public ClassFieldsTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void ClassListsItsFieldsAndATableFieldItsColumns()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            Assert.Equal(new[] { "name", "sum", "date", "client", "items" },
                         contracts.Fields.OfType<Field>().Select(f => f.Name).ToArray());
            Field items = contracts.Fields.OfType<Field>().Single(f => f.Name == "items");
            Assert.IsType<TableField>(items);
            Assert.Equal(new[] { "product", "qty" }, items.Fields.OfType<Field>().Select(f => f.Name).ToArray());
        }
    }
}
