/*
 * Loads, queries, edits and saves the XML wrapper and checks its XPath and XQuery evaluation. The
 * tests cover loading from text and file, XPath selection, edits reflected in the XML and the
 * 128-bit hash, and root caching across reloads and removal. They also cover the XPath 2 and
 * XQuery forms the client sends, string versus number comparison of untyped values, and updates
 * that delete, replace, insert and number nodes. Failing forms give an empty result and a set
 * Error.
 */
using System;
using System.IO;
using Xunit;

namespace qualenix.Tests.Xml
{
    public class XmlDocumentTests
    {
        /// <summary>
        /// One root with two ITEMs, sizes 1 and 2, and a NOTE with text; most assertions depend on
        /// this shape.
        /// </summary>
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
                    // Only the second ITEM has a size above 1, so the union gives it and NOTE, in
                    // document order.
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
                    // A failed load returns false and leaves a message in the root's Error.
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
                // The hash follows content, so changing an attribute and the text changes it.
                Assert.NotEqual(before, root.Hash128);

                xmlElement added = root.CreateChildElement("ITEM");
                added.SetAttribute("Name", "c");
                root.InsertBefore(added, a);
                // InsertBefore puts the new ITEM ahead of a, so it becomes the first child
                // element.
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
                // Removing the root leaves the document with none, so Root gives null rather than
                // the removed wrapper.
                Assert.Null(doc.Root);
                GC.KeepAlive(old);
                GC.KeepAlive(root);
            }
        }

        [Fact]
        public void XPath2FormsTheClientSendsAreEvaluatedOthersAreErrors()
        {
            using (var doc = new xmlDocument(Sample))
            {
                xmlElement root = doc.Root;
                // a sequence keeps its order; the predicates after it apply to each member
                xmlNodeList items = root.SelectNodes("(ITEM[@Name='b'], ITEM[@Name='a'], NOTE)[string(@Name) != '']");
                Assert.Equal(new[] { "b", "a" }, new[] { ((xmlElement)items[0]).GetAttribute("Name"), ((xmlElement)items[1]).GetAttribute("Name") });
                // NOTE has no Name, so string(@Name) is empty and it drops out, leaving two of the
                // three.
                Assert.Equal(2, items.Count);
                Assert.Equal("a b", root.XQuery("for $a in ITEM order by $a/@Name return string($a/@Name)"));

                // string-join keys XmlNodeList.AddUnique; qualenix:first names an element
                var list = new xmlNodeList();
                list.AddUnique(root.SelectElement("ITEM[@Name='a']"));
                list.AddUnique(root.SelectElement("ITEM[@Name='a']"));
                list.AddUnique(root.SelectElement("ITEM[@Name='b']"));
                // The second add of the same a is ignored, so three adds leave two entries.
                Assert.Equal(2, list.Count);
                Assert.Equal("1", root.ToString());
                // ITEM[2] is b, and its size and Name in that order give 2|b.
                Assert.Equal("2|b", root.XQuery("string-join(ITEM[2]/(@size, @Name), '|')"));
                using (var sys = new xmlDocument("<X sys:id='7'/>"))
                    Assert.Equal("7", sys.Root.XQuery("string(@sys:id)"));

                // qualenix:select finds the named element instead of adding a second one
                root.ForceNamedElement("GROUP", "g1");
                // The second call finds the GROUP made by the first, so only one exists.
                Assert.Equal("g1", root.ForceNamedElement("GROUP", "g1").GetAttribute("Name"));
                Assert.Equal(1, root.SelectNodes("GROUP").Count);

                // A comma list of paths removes every match of each path, after which NOTE and
                // GROUP are gone.
                Assert.True(root.RemoveNodes("//NOTE, //GROUP"));
                Assert.Equal(0, root.SelectNodes("NOTE | GROUP").Count);

                // forms the stand-in does not evaluate stay errors, never a made-up result
                Assert.Equal("<OBJECT oid=\"1\"><ITEM Name=\"b\" size=\"2\"/></OBJECT>", root.XQuery("element { name() } { @oid, ITEM[2] }"));
                Assert.Equal(string.Empty, root.XQuery("<X>{ITEM}</X>"));
                Assert.NotEqual(string.Empty, root.Error);
                // Rename is not among the update forms evaluated here, so compiling it fails with
                // an error, unlike the replace and insert forms below.
                XQueryCompiled update = XQueryCompiled.CreateForXquery("rename node . as 'X'");
                Assert.False(update.IsValidate());
                Assert.NotEqual(string.Empty, update.Error);
                // An unknown function with the qualenix prefix gives an empty result and an Error
                // naming it.
                Assert.Equal(string.Empty, root.XQuery("qualenix:unknown(ITEM)"));
                Assert.Contains("unknown", root.Error);
            }
        }

        [Fact]
        public void UntypedValuesCompareAsStringsWhereNeitherSideIsANumber()
        {
            // the history's earlier changes (ObjectHistoryControl, BackupControl): days and times compared as text
            using (var doc = new xmlDocument("<DATA><R i=\"a\" d=\"2026-12-13\" t=\"23:00:00\"/><R i=\"b\" d=\"2026-12-14\" t=\"09:00:00\"/><R i=\"c\" d=\"2026-12-14\" t=\"10:00:00\"/></DATA>"))
            {
                // Both sides are strings, so they compare as text; fixed-width days and times sort
                // the same way, so a (earlier day) and b (earlier time) match.
                Assert.Equal("a b", doc.XQuery("string-join(DATA/R[(@d='2026-12-14' and @t < '10:00:00') or @d<'2026-12-14']/@i, ' ')"));
                Assert.Equal("c", doc.XQuery("string-join(DATA/R[@d >= '2026-12-14' and @t>='10:00:00']/@i, ' ')"));
                // As text, '10' sorts before '9' because '1' comes before '9', so the result is
                // true.
                Assert.Equal("true", doc.XQuery("string('10' < '9')"));
                // a number on either side: as numbers
                Assert.Equal("b", doc.XQuery("string-join(DATA/R[substring(@t, 1, 2) < 10]/@i, ' ')"));
                Assert.Equal("false", doc.XQuery("string(count(DATA/R) <= 2)"));
            }
        }

        [Fact]
        public void UpdatesTheClientSendsChangeTheQueriedDocument()
        {
            // ObjectHistoryControl keeps one object's rows: nodes chosen by let/for/where, then deleted
            using (var doc = new xmlDocument("<DATASET><DATA><R o=\"1\" i=\"a\"/><R o=\"2\" i=\"b\"/><R o=\"1\" i=\"c\"/></DATA></DATASET>"))
            {
                // BackupControl's latest earlier change: let, if, max over strings
                Assert.Equal("<R o=\"1\" i=\"c\"/>", doc.XQuery("let $d := DATASET/DATA/R[@o='1']\r\n return\r\n if (count($d) <= 1)\r\n then $d\r\n else (\r\n let $max := max($d/string(@i))\r\n return $d[@i = $max]\r\n )"));
                xmlElement old = doc.Root;
                var before = old.Hash128;
                // The delete keeps only the rows with o equal to 1, and the query itself returns
                // an empty string with no error.
                Assert.Equal(string.Empty, doc.XQuery("let $nodes := for $R in ./DATASET/DATA/R\nwhere /$R[@o != '1']\nreturn $R \nreturn delete nodes $nodes"));
                Assert.Equal(string.Empty, doc.Root.Error);
                Assert.Equal("<DATASET><DATA><R o=\"1\" i=\"a\"/><R o=\"1\" i=\"c\"/></DATA></DATASET>", doc.Root.XML);
                Assert.NotEqual(before, doc.Root.Hash128);
                // After the update the root is a new wrapper with a new hash, so a cached root
                // must not be reused.
                Assert.NotSame(old, doc.Root);
                GC.KeepAlive(old);
            }

            // Class.ReplaceBidToRoot; the grid's mass edit (an attribute the object holds takes the new value);
            // the recalculation's ids (for at, let, if)
            using (var doc = new xmlDocument("<OBJECTS><OBJECT oid=\"5\" bid=\"B\" name=\"x\"><T id=\"9\"/><T/></OBJECT><OBJECT bid=\"C\"/></OBJECTS>"))
            {
                doc.XQuery("for $o in OBJECTS/OBJECT \r\nreturn replace value of node $o/@bid with 'ROOT'");
                // The doubled quote in the literal yields a single quote in the value it's.
                var edit = XQueryCompiled.Create("for $a in OBJECTS/OBJECT\nreturn\n(\n    insert nodes\n    (\n        attribute name {'it''s'}\n    )\n    into $a\n)", XQueryCompiled.XQType.UPDATE);
                Assert.True(edit.IsValidate());
                doc.XQuery(edit);
                Assert.Equal("<OBJECTS><OBJECT oid=\"5\" bid=\"ROOT\" name=\"it's\"><T id=\"9\"/><T/></OBJECT><OBJECT bid=\"ROOT\" name=\"it's\"/></OBJECTS>", doc.Root.XML);
                var ids = XQueryCompiled.CreateForXquery("for $e at $i in //*\r\n let $id := string($e/(@id,@oid,$i)[1])\r\n return if ($e/@__id) then replace value of node $e/@__id with $id\r\n else insert node attribute __id { $id } into $e");
                Assert.True(ids.IsValidate());
                doc.Root.SelectElement("OBJECT/T[2]").SetAttribute("__id", "old");
                doc.XQuery(ids);
                Assert.Equal(string.Empty, doc.Root.Error);
                // Each element gets its id, else its oid, else its position among all elements.
                // That gives root 1, the first OBJECT 5 from its oid, the first T 9 from its id,
                // the second T 4 with its old value overwritten, and the second OBJECT 5 from its
                // position.
                Assert.Equal("1 5 9 4 5", doc.XQuery("string-join(//*/@__id, ' ')"));

                // a target that is not one node of the document is an error and nothing changes
                string xml = doc.Root.XML;
                Assert.Equal(string.Empty, doc.XQuery("for $o in OBJECTS/OBJECT return replace value of node $o/@missing with 'x'"));
                Assert.NotEqual(string.Empty, doc.Root.Error);
                Assert.Equal(xml, doc.Root.XML);
            }
        }
    }
}
