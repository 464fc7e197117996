using System;
using System.IO;
using Xunit;

namespace qualenix.Tests.Xml
{
    public class XmlDocumentTests
    {
        private const string Sample =
            "<OBJECT oid=\"1\"><ITEM Name=\"a\" size=\"1\">first</ITEM><ITEM Name=\"b\" size=\"2\"/><NOTE>при</NOTE></OBJECT>";

        [Fact]
        public void LoadsFromTextAndFileAndSelectsByXPath()
        {
            string file = Path.Combine(Path.GetTempPath(), "qualenix_xml_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (var doc = new xmlDocument(Sample))
                {
                    Assert.Equal("OBJECT", doc.Root.Name);
                    Assert.True(doc.Root.IsObjectDoc);
                    xmlNodeList items = doc.Root.SelectNodes("ITEM[@size > 1] | NOTE");
                    Assert.Equal(2, items.Count);
                    Assert.Equal("b", ((xmlElement)items[0]).GetAttribute("Name"));
                    Assert.Equal("при", items[1].Value);
                    Assert.Equal("first", doc.Root.SelectElement("ITEM[@Name='a']").Value);
                    Assert.Equal("3", doc.Root.XQuery("string(sum(ITEM/@size))"));
                    Assert.Null(doc.Root.SelectElement("ITEM[@Name='c']"));
                    Assert.True(doc.Save(file));
                }
                using (var doc = new xmlDocument())
                {
                    Assert.True(doc.Load(file));
                    Assert.Equal(Sample, doc.Root.XML);
                    Assert.False(doc.Load(file + ".missing"));
                    Assert.NotEqual(string.Empty, doc.Root.Error);
                }
            }
            finally { System.IO.File.Delete(file); }
        }

        [Fact]
        public void EditsChangeTheXmlAndTheHash()
        {
            using (var doc = new xmlDocument(Sample))
            {
                xmlElement root = doc.Root;
                var before = root.Hash128;
                xmlElement a = root.SelectElement("ITEM[@Name='a']");
                a.SetAttribute("size", 5);
                a.Value = "changed";
                Assert.Equal("5", a.GetAttribute("size"));
                Assert.NotEqual(before, root.Hash128);

                xmlElement added = root.CreateChildElement("ITEM");
                added.SetAttribute("Name", "c");
                root.InsertBefore(added, a);
                Assert.Equal("c", ((xmlElement)root.ChildElements[0]).GetAttribute("Name"));
                Assert.True(root.SelectElement("NOTE").Remove());
                Assert.Equal("<OBJECT oid=\"1\"><ITEM Name=\"c\"/><ITEM Name=\"a\" size=\"5\">changed</ITEM><ITEM Name=\"b\" size=\"2\"/></OBJECT>", root.XML);
            }
        }

        [Fact]
        public void ChangeEventsReachTheDocument()
        {
            // The document keeps its root element cached and drops it on the native document and
            // node events; without them the old wrapper would come back.
            using (var doc = new xmlDocument(Sample))
            {
                xmlElement old = doc.Root;
                Assert.True(doc.LoadXML("<OTHER/>"));
                Assert.Equal("OTHER", doc.Root.Name);

                xmlElement root = doc.Root;
                Assert.True(root.Remove());
                Assert.Null(doc.Root);
                GC.KeepAlive(old);
                GC.KeepAlive(root);
            }
        }

        [Fact]
        public void QueriesOutsideXPath10ReportTheirError()
        {
            XQueryCompiled bad = XQueryCompiled.CreateForXquery("string-join(@*,'|')");
            Assert.False(bad.IsValidate());
            Assert.Contains("function", bad.Error);
            Assert.True(XQueryCompiled.CreateForSelect("string(@Name)").IsValidate());

            using (var doc = new xmlDocument(Sample))
            {
                Assert.Empty(doc.Root.SelectNodes("(ITEM, NOTE)"));
                Assert.NotEqual(string.Empty, doc.Root.Error);
                Assert.Equal(string.Empty, doc.Root.XQuery("qualenix:first(ITEM)"));
                Assert.Contains("prefix", doc.Root.Error);
                Assert.Equal(string.Empty, doc.Root.XQuery(bad));
            }
        }
    }
}
