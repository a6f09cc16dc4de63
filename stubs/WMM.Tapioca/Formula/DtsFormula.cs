// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WMM.Tapioca.Formula.Filters;
using WMM.Tapioca.Linkbase;

namespace WMM.Tapioca.Formula
{
    /// <summary>
    /// The assertions, formulas and assertion sets of the generic links of the DTS (XBRL
    /// Formula 1.0), each with what its arcs bind to it within its link.
    /// </summary>
    public class DtsFormula
    {
        internal DtsFormula(DTS dts)
        {
            ValueAssertions = new List<ValueAssertion>();
            ExistenceAssertions = new List<ExistenceAssertion>();
            ConsistencyAssertions = new List<ConsistencyAssertion>();
            AssertionSets = new List<AssertionSet>();
            Formulas = new List<FormulaXBRL>();
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks.Where(l => l.LocalName == "link"))
                {
                    Read(extendedLink);
                }
            }
        }

        public List<ValueAssertion> ValueAssertions { get; private set; }

        public List<ExistenceAssertion> ExistenceAssertions { get; private set; }

        public List<ConsistencyAssertion> ConsistencyAssertions { get; private set; }

        public List<AssertionSet> AssertionSets { get; private set; }

        public List<FormulaXBRL> Formulas { get; private set; }

        private void Read(ExtendedLink link)
        {
            Dictionary<string, VariableSet> byLabel = new Dictionary<string, VariableSet>();
            List<AssertionSet> sets = new List<AssertionSet>();
            foreach (XElement resource in link.Resources)
            {
                VariableSet variableSet = null;
                switch (resource.Name.LocalName)
                {
                    case "valueAssertion":
                        variableSet = new ValueAssertion();
                        ValueAssertions.Add((ValueAssertion)variableSet);
                        break;
                    case "existenceAssertion":
                        variableSet = new ExistenceAssertion();
                        ExistenceAssertions.Add((ExistenceAssertion)variableSet);
                        break;
                    case "formula":
                        FormulaXBRL formula = new FormulaXBRL { Value = (string)resource.Attribute("value"), Source = (string)resource.Attribute("source") };
                        Formulas.Add(formula);
                        variableSet = formula;
                        break;
                    case "consistencyAssertion":
                        ConsistencyAssertion consistencyAssertion = new ConsistencyAssertion
                        {
                            ProportionalAcceptanceRadius = (string)resource.Attribute("proportionalAcceptanceRadius"),
                            AbsoluteAcceptanceRadius = (string)resource.Attribute("absoluteAcceptanceRadius"),
                            Strict = (string)resource.Attribute("strict")
                        };
                        ConsistencyAssertions.Add(consistencyAssertion);
                        variableSet = consistencyAssertion;
                        break;
                    case "assertionSet":
                        AssertionSet assertionSet = new AssertionSet { Label = Arc.Label(resource) };
                        AssertionSets.Add(assertionSet);
                        sets.Add(assertionSet);
                        break;
                }
                if (variableSet != null)
                {
                    Fill(variableSet, resource, link);
                    byLabel[variableSet.Label] = variableSet;
                }
            }
            foreach (ConsistencyAssertion consistencyAssertion in byLabel.Values.OfType<ConsistencyAssertion>())
            {
                foreach (XElement formula in Targets(link, consistencyAssertion.Label, "consistency-assertion-formula").Select(t => t.Item2))
                {
                    VariableSet target;
                    if (byLabel.TryGetValue(Arc.Label(formula), out target) && target is FormulaXBRL)
                    {
                        consistencyAssertion.FormulasXbrl.Add((FormulaXBRL)target);
                    }
                }
            }
            foreach (AssertionSet assertionSet in sets)
            {
                foreach (XElement member in Targets(link, assertionSet.Label, "assertion-set").Select(t => t.Item2))
                {
                    VariableSet assertion;
                    if (byLabel.TryGetValue(Arc.Label(member), out assertion))
                    {
                        AddToSet(assertionSet, assertion);
                    }
                }
            }
        }

        private static void AddToSet(AssertionSet assertionSet, VariableSet assertion)
        {
            if (assertion is ValueAssertion)
            {
                assertionSet.ValueAssertions.Add((ValueAssertion)assertion);
            }
            else if (assertion is ExistenceAssertion)
            {
                assertionSet.ExistenceAssertions.Add((ExistenceAssertion)assertion);
            }
            else if (assertion is ConsistencyAssertion)
            {
                assertionSet.ConsistencyAssertions.Add((ConsistencyAssertion)assertion);
            }
        }

        /// <summary>
        /// The arcs of the link from the label whose arcrole ends in the name, each with the
        /// resource it goes to.
        /// </summary>
        private static IEnumerable<Tuple<Arc, XElement>> Targets(ExtendedLink link, string label, string arcroleName)
        {
            foreach (Arc arc in link.Arcs.Where(a => a.FromId == label && a.Arcrole.EndsWith("/" + arcroleName)))
            {
                foreach (XElement resource in link.Resources.Where(r => Arc.Label(r) == arc.ToId))
                {
                    yield return Tuple.Create(arc, resource);
                }
            }
        }

        private static void Fill(VariableSet variableSet, XElement element, ExtendedLink link)
        {
            variableSet.Element = element;
            variableSet.Id = (string)element.Attribute("id");
            variableSet.Label = Arc.Label(element);
            variableSet.Role = link.Role;
            variableSet.AspectModel = (string)element.Attribute("aspectModel");
            variableSet.ImplicitFiltering = (string)element.Attribute("implicitFiltering");
            variableSet.Test = (string)element.Attribute("test");
            foreach (Tuple<Arc, XElement> target in Targets(link, variableSet.Label, "variable-set"))
            {
                XElement variable = target.Item2;
                variableSet.VariableSetArcs.Add(new VariableSet { To = target.Item1.ToId, Name = (string)target.Item1.Element.Attribute("name") });
                string label = Arc.Label(variable);
                switch (variable.Name.LocalName)
                {
                    case "factVariable":
                        FactVariable factVariable = new FactVariable
                        {
                            Label = label,
                            BindAsSequence = (string)variable.Attribute("bindAsSequence"),
                            FallbackValue = (string)variable.Attribute("fallbackValue")
                        };
                        factVariable.Filters.AddRange(Targets(link, label, "variable-filter").Select(t => ReadFilter(t.Item1, t.Item2, link)));
                        variableSet.FactVariables.Add(factVariable);
                        break;
                    case "generalVariable":
                        variableSet.GeneralVariables.Add(new GeneralVariable { Label = label, Select = (string)variable.Attribute("select"), BindAsSequence = (string)variable.Attribute("bindAsSequence") });
                        break;
                    case "parameter":
                        variableSet.Parameters.Add(new Parameter { Label = label, Select = (string)variable.Attribute("select") });
                        break;
                }
            }
            variableSet.GroupFilters.AddRange(Targets(link, variableSet.Label, "variable-set-filter").Select(t => ReadFilter(t.Item1, t.Item2, link)));
            foreach (XElement precondition in Targets(link, variableSet.Label, "variable-set-precondition").Select(t => t.Item2))
            {
                variableSet.Precondition = new Precondition { Label = Arc.Label(precondition), Test = (string)precondition.Attribute("test") };
            }
            foreach (XElement message in Targets(link, variableSet.Label, "assertion-satisfied-message").Select(t => t.Item2))
            {
                variableSet.MessageSatisfied = new Message { Label = Arc.Label(message), Content = message.Value };
            }
            foreach (XElement message in Targets(link, variableSet.Label, "assertion-unsatisfied-message").Select(t => t.Item2))
            {
                variableSet.MessageUnsatisfied = new Message { Label = Arc.Label(message), Content = message.Value };
            }
        }

        /// <summary>
        /// The filter the arc binds, with the arc's complement and cover; an and or or filter
        /// with its sub-filters.
        /// </summary>
        private static Filter ReadFilter(Arc arc, XElement element, ExtendedLink link)
        {
            Filter filter = CreateFilter(element);
            filter.Complement = (string)arc.Element.Attribute("complement") == "true";
            filter.Cover = (string)arc.Element.Attribute("cover") != "false";
            BooleanFilter booleanFilter = filter as BooleanFilter;
            if (booleanFilter != null)
            {
                booleanFilter.SubFilters.AddRange(Targets(link, filter.Label, "boolean-filter").Select(t => ReadFilter(t.Item1, t.Item2, link)));
            }
            return filter;
        }

        private static Filter CreateFilter(XElement element)
        {
            string name = element.Name.LocalName;
            switch (name)
            {
                case "conceptName":
                    return new ConceptNameFilter(element);
                case "explicitDimension":
                    return new ExplicitDimensionFilter(element);
                case "typedDimension":
                    return new TypedDimensionFilter(element);
                case "andFilter":
                case "orFilter":
                    return new BooleanFilter(element);
                case "general":
                    return new GeneralFilter(element);
                case "relativeFilter":
                    return new RelativeFilter(element);
                case "aspectCover":
                    return new AspectCoverFilter(element);
                case "conceptRelation":
                    return new ConceptRelationFilter(element);
                case "conceptDataType":
                    return new ConceptDataTypeFilter(element);
                case "parentFilter":
                    return new ParentFilter(element);
                case "instantDuration":
                    return new InstantDurationFilter(element);
                default:
                    return name.StartsWith("match") ? new MatchFilter(element) : new Filter(element);
            }
        }
    }
}
