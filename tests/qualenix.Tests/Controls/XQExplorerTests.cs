/*
 * Checks that XQExplorer evaluates its query against the XML of the item named by SourcePath and
 * puts either the value or an error text into Result, whether the query is started by Run or by
 * F5. Each test shows a Form that parents the explorer, sets SourcePath before the query, and then
 * compares Result.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Controls
{
    /// <summary>
    /// The XQuery editor of the expression editors and of XQuery items: the query runs on the source item's XML, and
    /// a query that does not compile shows the error instead of a result.
    /// </summary>
    [Collection("Core")]
    public class XQExplorerTests
    {
        /// <summary>
        /// Shared by every test of the "Core" collection, so all tests here use the same logged-in
        /// session.
        /// </summary>
        private readonly CoreFixture core;

        public XQExplorerTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void QueryRunsOnTheSourceObject()
        {
            Object obj = core.Clients.GetObject("000000000000112");
            using (var form = new Form())
            using (var explorer = new XQExplorer(core.Clients) { Parent = form })
            {
                form.Show();
                explorer.SourcePath = "qualenix://" + obj.FullId;
                // string(@city) reads the city attribute of the source element, so Result is that
                // attribute's text.
                explorer.XQText = "string(@city)";
                explorer.Run();
                Assert.Equal("Санкт-Петербург", explorer.Result);

                // The missing closing parenthesis stops the query from compiling; Result must then
                // be a non-empty error text that differs from the previous value, so a stale
                // result fails the test.
                explorer.XQText = "string(@city";
                explorer.Run();
                Assert.NotEqual(string.Empty, explorer.Result);
                Assert.NotEqual("Санкт-Петербург", explorer.Result);
            }
        }

        /// <summary>
        /// F5 typed in the query text runs it; a predicate that does not parse is an error though no node reaches it.
        /// </summary>
        [Fact]
        public void F5InTheQueryTextRunsIt()
        {
            Object obj = core.Clients.GetObject("000000000000112");
            using (var form = new Form())
            using (var explorer = new XQExplorer(core.Clients) { Parent = form })
            {
                form.Show();
                explorer.SourcePath = "qualenix://" + obj.FullId;
                // Searches nested children for the control named xqEdit and takes its single
                // RichTextBox, where the user types the query.
                Control text = explorer.Controls.Find("xqEdit", true)[0].Controls.OfType<RichTextBox>().Single();
                // OnKeyDown is protected on Control, so reflection raises the key event directly,
                // as if F5 were pressed in the text box.
                MethodInfo keyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

                explorer.XQText = "string(@city)";
                keyDown.Invoke(text, new object[] { new KeyEventArgs(Keys.F5) });
                Assert.Equal("Санкт-Петербург", explorer.Result);

                // The "and ]" predicate has no right operand, so Result must carry the parser's
                // message rather than an empty sequence.
                explorer.XQText = "//OBJECT[@city = 'x' and ]/@name";
                keyDown.Invoke(text, new object[] { new KeyEventArgs(Keys.F5) });
                Assert.Contains("Invalid expression", explorer.Result);
            }
        }

        [Fact]
        public void ExpressionOfASubFieldRunsOnTheFieldsElement()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            Field product = ((Field)contracts.Fields["items"]).Fields["product"] as Field;
            using (var form = new Form())
            using (var explorer = new XQExplorer(contracts) { Parent = form })
            {
                form.Show();
                explorer.SourcePath = "qualenix://" + contracts.GetObject("000000000000121").FullId;
                // With the product sub-field of the items table field as TreeContextItem, @product
                // is read from that field's element instead of from the contract element.
                explorer.TreeContextItem = product;
                explorer.XQText = "string(@product)";
                explorer.Run();
                Assert.Equal("Бумага", explorer.Result);
            }
        }
    }
}
