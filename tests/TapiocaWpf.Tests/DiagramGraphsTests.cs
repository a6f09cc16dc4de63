/*
 * Tests that DiagramGraphs turns the example taxonomy into Graphviz DOT text, by drawing one graph
 * per case and searching the written file for exact node, edge and attribute strings. Most tests
 * go through Draw, which lets CreateDotFile choose the output path and then reads that file back;
 * the formula and DTS tests call the static methods directly, and the DTS graph is always read
 * from the fixed DTSGraph.dot file. The last two tests load documents without an instance, so they
 * exercise XbrlDocument and TaxonomySchema on their own.
 */
using System.IO;
using System.Linq;
using System.Xml;
using TapiocaWpf.Model;
using WMM.Tapioca;
using WMM.Tapioca.Instance;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.Utilities;
using Xunit;

namespace TapiocaWpf.Tests
{
    public class DiagramGraphsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test opens
        /// eg-instance.xbrl afresh and none sees another's state.
        /// </summary>
        private readonly InstanceDocument instance = TestTaxonomy.OpenInstance("eg-instance.xbrl");

        private string Draw(string selected, string linkbase)
        {
            // Starts null and is set by CreateDotFile through the ref argument; the file it names
            // is the only output the tests inspect.
            string pathToDotFile = null;
            new DiagramGraphs().CreateDotFile(selected, linkbase, instance, ref pathToDotFile);
            return File.ReadAllText(pathToDotFile);
        }

        [Fact]
        public void PresentationGraphOfTheSelectedRoleDrawsItsArcsBetweenConceptNames()
        {
            // The selection is the role's definition text, not its URI; the node ids asserted
            // below join role URI, arcrole and concept name with no separator.
            string dot = Draw("Balance sheet", "presentation");

            Assert.Contains("label = \"linkrole:http://example.com/role/balance  arcrole:http://www.xbrl.org/2003/arcrole/parent-child\"", dot);
            Assert.Contains("\"http://example.com/role/balancehttp://www.xbrl.org/2003/arcrole/parent-childAssets\" -> \"http://example.com/role/balancehttp://www.xbrl.org/2003/arcrole/parent-childLiabilities\"", dot);
            Assert.Contains("parent-childEquity\" [label=\"Equity\"]", dot);
        }

        [Fact]
        public void CalculationGraphDrawsTheSubtractedArcInRed()
        {
            string dot = Draw("Balance sheet", "calculation");

            // The arc with weight -1 gains color=red before its label, while the weight 1 arc has
            // no color attribute.
            Assert.Contains("summation-itemLiabilities\" [fontsize=8 fontcolor = grey25 fontname=Verdana color=red,label=\"summation-item\nweight=-1\"]", dot);
            Assert.Contains("summation-itemAssets\" [fontsize=8 fontcolor = grey25 fontname=Verdana,label=\"summation-item\nweight=1\"]", dot);
        }

        [Fact]
        public void SelectionThatNamesNoRoleGivesAClosedEmptyGraph()
        {
            // Even with no matching role the file is still written and closed with a brace, just
            // without subgraphs or edges.
            string dot = Draw("No such role", "presentation");

            Assert.DoesNotContain("subgraph", dot);
            Assert.DoesNotContain("->", dot);
            Assert.EndsWith("}", dot.TrimEnd());
        }

        [Fact]
        public void DimensionGraphFollowsTheAllArcDownToTheMembers()
        {
            string dot = Draw("Sales by region", "dimension");
            const string role = "http://example.com/role/sales";

            // Dimensional node ids are the concept name followed by the role URI; the label
            // "all\nclosed" comes from the all arc with xbrldt:closed true.
            Assert.Contains("\"Revenue" + role + "\" -> \"SalesHypercube" + role + "\" [fontsize=8 fontcolor = black fontname=Verdana,label=\"all\nclosed\"]", dot);
            Assert.Contains("\"SalesHypercube" + role + "\" -> \"RegionAxis" + role + "\"", dot);
            Assert.Contains("\"RegionAxis" + role + "\" -> \"RegionDomain" + role + "\"", dot);
            Assert.Contains("\"RegionDomain" + role + "\" -> \"North" + role + "\" [fontsize=8 fontcolor = black fontname=Verdana,label=\"domain-member\"]", dot);
            // The South arc uses an HTML-like label (label=<) instead of a quoted one, which is
            // where usable=false appears.
            Assert.Contains("\"RegionDomain" + role + "\" -> \"South" + role + "\" [fontsize=8  fontname=Verdana,label=<", dot);
            Assert.Contains("usable=false", dot);
            // The default member is drawn as its own node, whose id carries the
            // "dimension-default" suffix, apart from the domain node.
            Assert.Contains("\"RegionAxis" + role + "\" -> \"RegionDomain" + role + "dimension-default\"", dot);
            Assert.DoesNotContain("edge[color = red]", dot);
        }

        [Fact]
        public void DimensionGraphDrawsTheNotAllSetInRed()
        {
            // The excluded role has no definition, so the tree and the graph name it by its URI.
            string dot = Draw("http://example.com/role/excluded", "dimension");

            // Only a notAll set switches the edge colour to red, which is why the all test asserts
            // its absence.
            Assert.Contains("\tedge[color = red];", dot);
            Assert.Contains("fontcolor = red fontname=Verdana,label=\"notAll\"", dot);
            Assert.DoesNotContain("North", dot);
        }

        [Fact]
        public void FormulaGraphDrawsTheValueAssertionWithItsVariablesAndFilters()
        {
            string pathToDotFile = null;
            // The selection names the assertion kind and id, and that whole string prefixes every
            // node id in the formula graph.
            DiagramGraphs.CreateFormulaDotFile("valueAssertion va_balance", instance, ref pathToDotFile);
            string dot = File.ReadAllText(pathToDotFile);
            const string id = "valueAssertion va_balance";

            Assert.Contains("test=$assets eq $liabilities + $equity", dot);
            foreach (string name in new[] { "assets", "liabilities", "equity" })
            {
                Assert.Contains("\"" + id + "v_" + name + "\" [shape=box, style = filled, fillcolor = white, label=\" factVariable:" + name, dot);
            }
            // Filter node ids extend the variable's id with the filter kind and filter id, and
            // point at a node for the QName they match.
            Assert.Contains("\"" + id + "v_assetsconceptNamef_Assets\" -> \"" + id + "eg:Assets\"", dot);
            Assert.Contains("\"" + id + "v_equityconceptNamef_Equity\" -> \"" + id + "eg:Equity\"", dot);
            Assert.Contains("Message Unsatisfied\nm_unbalancedAssets differ from liabilities and equity", dot);
            Assert.Contains("\"as_balance\" -> \"va_balance\" [fontsize=8 fontcolor = cornflowerblue fontname=Verdana,label=\"assertion-set\"]", dot);
            // The set's two existence assertions are drawn each under its own id.
            Assert.Contains("\"existenceAssertion ea_liabilities\" -> \"existenceAssertion ea_liabilitiesv_liabilities\"", dot);
            // Existence assertions of the same set must not be drawn under the value assertion's
            // id prefix.
            Assert.DoesNotContain("\"" + id + "\" [shape=box, style = filled, fillcolor = aquamarine, label=\"ExistenceAssertion", dot);
        }

        [Fact]
        public void DtsGraphDrawsInstanceToSchemaToLinkbases()
        {
            // Writes to the fixed DTSGraph.dot path rather than returning one, so the test reads
            // that file directly.
            DiagramGraphs.CreateDTSDotFile(instance);
            string dot = File.ReadAllText(TestTaxonomy.TapiocaFile("DTSGraph.dot"));

            Assert.Contains("\"eg-instance.xbrl\" -> \"eg.xsd\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"schemaRef\"]", dot);
            Assert.Contains("\"eg.xsd\" -> \"eg-cal.xml\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"linkbaseRef\"]", dot);
            Assert.Contains("\"eg.xsd\" -> \"eg-formula.xml\"", dot);
            Assert.Contains("\"eg.xsd\" -> \"xbrldt-2005.xsd\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"]", dot);
            Assert.Contains("\"xbrldt-2005.xsd\" -> \"xbrl-instance-2003-12-31.xsd\"", dot);
        }

        [Fact]
        public void DtsGraphOfASchemaDrawsItsImportsOnlyAsImports()
        {
            XmlCachingResolver resolver = new XmlCachingResolver(true);
            // An empty base URI makes XbrlDocument treat the data path as an absolute URI or a
            // file path.
            TaxonomySchema schema = new TaxonomySchema(new XbrlDocument(null, TestTaxonomy.Data("eg.xsd"), string.Empty, string.Empty, resolver), resolver);
            DiagramGraphs.CreateDTSDotFile(schema);
            string dot = File.ReadAllText(TestTaxonomy.TapiocaFile("DTSGraph.dot"));

            Assert.Contains("\"eg.xsd\" -> \"xbrldt-2005.xsd\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"]", dot);
            Assert.Contains("\"eg.xsd\" -> \"eg-def.xml\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"linkbaseRef\"]", dot);
            Assert.DoesNotContain("schemaRef", dot);
            // Every schema other than the entry must have neither a parent document nor a DTS
            // attached.
            Assert.All(schema.Dts.TaxonomySchemas.Where(s => s != schema), s => Assert.True(s.ParentDocument == null && s.Dts == null));
        }

        [Fact]
        public void DocumentThatIsNotWellFormedThrowsXmlException()
        {
            // A random name keeps this file from clashing with other runs in the shared temp
            // folder.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path, "<xbrl><unclosed></xbrl>");

            // XDocument.Load raises XmlException on malformed markup, and the constructor lets it
            // propagate.
            Assert.Throws<XmlException>(() => new XbrlDocument(null, path, string.Empty, string.Empty, new XmlCachingResolver(true)));
        }
    }
}
