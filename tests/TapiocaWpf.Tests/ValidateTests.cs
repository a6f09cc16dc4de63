/*
 * Runs each validator against a file from tests/data, opened through TestTaxonomy, and checks the
 * HTML report it writes to Documents\Tapioca or the errors it logs. Each validator does its work
 * in its constructor, so the object is never kept. The log is shared and LoggedErrors empties it,
 * so a test drains it after loading and before validating, and counts only what the validator
 * logged. The report names are fixed and each run overwrites them, which is why the assembly runs
 * its tests one at a time.
 */
using System;
using System.Linq;
using WMM.Tapioca;
using WMM.Tapioca.Formula;
using WMM.Tapioca.Instance;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.Utilities;
using WMM.Tapioca.Validate;
using Xunit;

namespace TapiocaWpf.Tests
{
    public class ValidateTests
    {
        [Fact]
        public void CalculationPageMarksTheTotalThatAddsUpAndTheOneThatDoesNot()
        {
            InstanceDocument instance = TestTaxonomy.OpenInstance("eg-instance.xbrl");

            // The constructor alone writes CalculationMessages.html and logs any inconsistent
            // total.
            new ValidateCalculations(instance.Dts, true);

            string page = TestTaxonomy.Report("CalculationMessages.html");
            Assert.Contains("<td>Equity</td><td>c2020</td><td>60</td><td>60</td><td>consistent</td>", page);
            // In c2021 the equity fact is 80 and the other figure is 90, so this row is
            // inconsistent; in c2020 both are 60.
            Assert.Contains("<td>Equity</td><td>c2021</td><td>80</td><td>90</td><td>inconsistent</td>", page);
            // The predicate counts only matching messages, so any errors logged while the instance
            // loaded don't affect this.
            Assert.Single(TestTaxonomy.LoggedErrors(), e => e.Contains("inconsistent") && e.Contains("c2021"));
        }

        [Fact]
        public void CalculationPageSaysSoWhenTheDtsHasNoInstance()
        {
            XmlCachingResolver resolver = new XmlCachingResolver(true);
            // A linkbase opened by itself gives a DTS with no instance, yet the report is still
            // written.
            LinkbaseDocument linkbase = new LinkbaseDocument(new XbrlDocument(null, TestTaxonomy.Data("eg-cal.xml"), string.Empty, string.Empty, resolver), resolver);

            new ValidateCalculations(linkbase.Dts, true);

            Assert.Contains("no instance facts", TestTaxonomy.Report("CalculationMessages.html"));
        }

        [Fact]
        public void ValidateLinkbasesLogsTheArcWhoseToLabelIsMissing()
        {
            XmlCachingResolver resolver = new XmlCachingResolver(true);
            LinkbaseDocument linkbase = new LinkbaseDocument(new XbrlDocument(null, TestTaxonomy.Data("broken-lab.xml"), string.Empty, string.Empty, resolver), resolver);
            // Discards the errors logged while loading, so the next read holds only the
            // validator's errors.
            TestTaxonomy.LoggedErrors();

            new ValidateLinkbases(linkbase.Dts);

            // Assert.Single fails on zero or several errors and returns the only one.
            string error = Assert.Single(TestTaxonomy.LoggedErrors());
            Assert.Contains("broken-lab.xml line 6: arc from Assets to Missing_label", error);
        }

        [Fact]
        public void ValidateInstanceLogsTheFactWhoseContextDoesNotExist()
        {
            InstanceDocument instance = TestTaxonomy.OpenInstance("bad-context.xbrl");
            // Drained here for the same reason, since loading this instance might log errors of
            // its own.
            TestTaxonomy.LoggedErrors();

            new ValidateInstance(instance);

            string error = Assert.Single(TestTaxonomy.LoggedErrors());
            Assert.Contains("Fact Assets (bad-context.xbrl line 8): context nowhere does not exist.", error);
        }

        [Fact]
        public void DtsChecksFindNothingInTheTestTaxonomy()
        {
            DTS dts = TestTaxonomy.OpenInstance("eg-instance.xbrl").Dts;
            TestTaxonomy.LoggedErrors();

            RunDtsChecks(dts);

            Assert.Empty(TestTaxonomy.LoggedErrors());
        }

        [Fact]
        public void DtsChecksLogEachBrokenRuleOfASchemaOpenedOnItsOwn()
        {
            XmlCachingResolver resolver = new XmlCachingResolver(true);
            TaxonomySchema schema = new TaxonomySchema(new XbrlDocument(null, TestTaxonomy.Data("broken.xsd"), string.Empty, string.Empty, resolver), resolver);
            TestTaxonomy.LoggedErrors();

            RunDtsChecks(schema.Dts);

            string[] errors = TestTaxonomy.LoggedErrors();
            Assert.Contains("Concept Undated is an item without xbrli:periodType.", errors);
            Assert.Contains("Concept Named has xbrli:balance but is not a monetary item.", errors);
            Assert.Contains("Role http://example.com/role/twice is declared 2 times.", errors);
            Assert.Contains("Arc Sales -> Axis (http://xbrl.org/int/dim/arcrole/all): its target is not a hypercube.", errors);
            Assert.Contains("Arc Sales -> Axis (http://xbrl.org/int/dim/arcrole/all): xbrldt:contextElement is missing.", errors);
            Assert.Contains("Arc Sales -> Axis (http://xbrl.org/int/dim/arcrole/hypercube-dimension): its source is not a hypercube.", errors);
            Assert.Contains("va_broken: the variable-set arc to v_sales has no name.", errors);
            Assert.Contains(errors, e => e.StartsWith("va_broken: the expression $sales eq ( does not compile"));
            // Seven messages are matched exactly and one by its start, so a count of 8 rules out
            // any other error.
            Assert.Equal(8, errors.Length);
        }

        /// <summary>
        /// The checks of Validate DTS, in MainWindow's order.
        /// </summary>
        private static void RunDtsChecks(DTS dts)
        {
            // The order is MainWindow's, and the log is read only once all four checks have run.
            new ValidateDts(dts);
            new ValidateLinkbases(dts);
            new ValidateDimensionalTaxonomy(dts);
            new ValidateLinkbaseFormula(dts);
        }

        [Fact]
        public void ValueAssertionIsSatisfiedOnlyInTheContextThatAddsUp()
        {
            InstanceDocument instance = TestTaxonomy.OpenInstance("eg-instance.xbrl");

            new FormulaProcessor(instance.Dts, true);

            string page = TestTaxonomy.Report("FormulaMessages.html");
            // In c2020 the facts give 100 = 40 + 60, so the assertion holds.
            Assert.Contains("<td>c2020</td><td>$assets = 100, $liabilities = 40, $equity = 60</td><td>satisfied</td><td>The balance sheet adds up</td>", page);
            // In c2021 the sum is 60 + 80 = 140, which is not 150, so the assertion fails.
            Assert.Contains("<td>c2021</td><td>$assets = 150, $liabilities = 60, $equity = 80</td><td>not satisfied</td><td>Assets differ from liabilities and equity</td>", page);
            // The formula f_assets computes 140 for c2021, while the assets fact is 150.
            Assert.Contains("<td>f_assets</td><td>c2021</td><td>140</td><td>150</td><td>inconsistent</td>", page);
        }
    }
}
