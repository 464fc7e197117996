using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The comparisons the history and archive screens open: two versions of an object side by side with the
    /// fields that differ marked, and two XML versions with the lines only one of them holds marked.</summary>
    [Collection("Core")]
    public class CompareTests
    {
        private readonly CoreFixture core;

        public CompareTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void ObjectsComparerMarksTheFieldsWhoseValuesDiffer()
        {
            using (var v1 = new xmlDocument("<OBJECT oid=\"000000000000111\" name=\"ООО Ромашка\" inn=\"7701000001\" city=\"Москва\"/>"))
            using (var v2 = new xmlDocument("<OBJECT oid=\"000000000000111\" name=\"ООО Ромашка\" city=\"Тверь\"/>"))
            using (var comparer = new ObjectsComparer(new Object(v1.Root, core.Clients), new Object(v2.Root, core.Clients)))
            {
                // inn missing on the right counts as a change; name is equal on both sides.
                Assert.Equal(new[] { "inn", "city" }, comparer.Changes);
            }
        }

        [Fact]
        public void CompareViewMarksOnlyTheLinesOneVersionLacks()
        {
            using (var v1 = new xmlDocument("<CLASS><ATTR Name=\"name\"/><ATTR Name=\"inn\"/><ATTR Name=\"city\"/></CLASS>"))
            using (var v2 = new xmlDocument("<CLASS><ATTR Name=\"name\"/><ATTR Name=\"city\"/><ATTR Name=\"sum\"/></CLASS>"))
            using (var view = new CompareView(v1, v2, ItemType.Class, "old", "new"))
            {
                // Lines: 0 <CLASS>, 1.. the ATTRs, last </CLASS>.
                Assert.Equal(new[] { 2 }, view.LeftChanges);
                Assert.Equal(new[] { 3 }, view.RightChanges);
            }
        }
    }
}
