// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace WMM.Tapioca.Formula.Filters
{
    /// <summary>
    /// A filter resource as one variable-filter (or group or boolean) arc binds it.
    /// </summary>
    public class Filter
    {
        internal Filter(XElement element)
        {
            Element = element;
            ResourceName = element.Name.LocalName;
            Label = (string)element.Attribute(XName.Get("label", XbrlDocument.XlinkNamespace));
        }

        internal XElement Element { get; private set; }

        /// <summary>
        /// The filter element's local name, such as "conceptName".
        /// </summary>
        public string ResourceName { get; private set; }

        public string Label { get; private set; }

        public bool Complement { get; internal set; }

        public bool Cover { get; internal set; }

        /// <summary>
        /// The text of the first descendant with the local name, or null.
        /// </summary>
        internal string Text(string localName)
        {
            return Text(Element, localName);
        }

        internal static string Text(XElement element, string localName)
        {
            XElement child = element.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
            return child == null ? null : child.Value.Trim();
        }
    }

    public class ConceptNameFilter : Filter
    {
        internal ConceptNameFilter(XElement element)
            : base(element)
        {
            ConceptNameValues = new List<string>();
            ConceptNames = new List<XmlQualifiedName>();
            foreach (XElement qname in element.Descendants().Where(e => e.Name.LocalName == "qname" || e.Name.LocalName == "qnameExpression"))
            {
                string value = qname.Value.Trim();
                ConceptNameValues.Add(value);
                // A qnameExpression is kept only as text in ConceptNameValues and adds nothing to
                // ConceptNames. The XBRL Formula specification evaluates such an expression to a
                // concept name. Here, because FormulaProcessor requires a fact's concept to be in
                // ConceptNames, a filter that has only expressions matches no fact.
                if (qname.Name.LocalName == "qname")
                {
                    int colon = value.IndexOf(':');
                    XNamespace ns = colon < 0 ? qname.GetDefaultNamespace() : qname.GetNamespaceOfPrefix(value.Substring(0, colon));
                    ConceptNames.Add(new XmlQualifiedName(value.Substring(colon + 1), ns == null ? string.Empty : ns.NamespaceName));
                }
            }
        }

        public List<string> ConceptNameValues { get; private set; }

        /// <summary>
        /// The concept QNames, their prefixes resolved.
        /// </summary>
        internal List<XmlQualifiedName> ConceptNames { get; private set; }
    }

    public class MemberModel
    {
        public string QName { get; internal set; }

        public string QnameExpression { get; internal set; }

        public string Variable { get; internal set; }

        public string Linkrole { get; internal set; }

        public string Arcrole { get; internal set; }

        public string Axis { get; internal set; }
    }

    public class ExplicitDimensionFilter : Filter
    {
        internal ExplicitDimensionFilter(XElement element)
            : base(element)
        {
            Dimension = Text("dimension");
            MembersModel = new List<MemberModel>();
            foreach (XElement member in element.Elements().Where(e => e.Name.LocalName == "member"))
            {
                MembersModel.Add(new MemberModel
                {
                    QName = Text(member, "qname"),
                    QnameExpression = Text(member, "qnameExpression"),
                    Variable = Text(member, "variable"),
                    Linkrole = Text(member, "linkrole"),
                    Arcrole = Text(member, "arcrole"),
                    Axis = Text(member, "axis")
                });
            }
        }

        public string Dimension { get; private set; }

        public List<MemberModel> MembersModel { get; private set; }
    }

    public class TypedDimensionFilter : Filter
    {
        internal TypedDimensionFilter(XElement element)
            : base(element)
        {
            Dimension = Text("dimension");
            Test = (string)element.Attribute("test");
        }

        public string Dimension { get; private set; }

        public string Test { get; private set; }
    }

    /// <summary>
    /// An and or or filter with the filters of its boolean-filter arcs.
    /// </summary>
    public class BooleanFilter : Filter
    {
        internal BooleanFilter(XElement element)
            : base(element)
        {
            SubFilters = new List<Filter>();
        }

        public List<Filter> SubFilters { get; private set; }
    }

    public class GeneralFilter : Filter
    {
        internal GeneralFilter(XElement element)
            : base(element)
        {
            Test = (string)element.Attribute("test");
        }

        public string Test { get; private set; }
    }

    public class MatchFilter : Filter
    {
        internal MatchFilter(XElement element)
            : base(element)
        {
            Variable = (string)element.Attribute("variable");
        }

        public string Variable { get; private set; }
    }

    public class RelativeFilter : Filter
    {
        internal RelativeFilter(XElement element)
            : base(element)
        {
            Variable = (string)element.Attribute("variable");
        }

        public string Variable { get; private set; }
    }

    public class AspectCoverFilter : Filter
    {
        internal AspectCoverFilter(XElement element)
            : base(element)
        {
            Aspects = element.Elements().Where(e => e.Name.LocalName == "aspect").Select(e => e.Value.Trim()).ToList();
            Dimension = Text("dimension");
            ExcludeDimension = Text("excludeDimension");
        }

        public List<string> Aspects { get; private set; }

        public string Dimension { get; private set; }

        public string ExcludeDimension { get; private set; }
    }

    public class ConceptRelationFilter : Filter
    {
        internal ConceptRelationFilter(XElement element)
            : base(element)
        {
            Source = Text("variable") ?? Text("qname") ?? Text("qnameExpression");
            Linkrole = Text("linkrole") ?? Text("linkroleExpression");
            Arcrole = Text("arcrole") ?? Text("arcroleExpression");
            Axis = Text("axis");
            Generations = Text("generations");
        }

        public string Source { get; private set; }

        public string Linkrole { get; private set; }

        public string Arcrole { get; private set; }

        public string Axis { get; private set; }

        public string Generations { get; private set; }
    }

    public class ConceptDataTypeFilter : Filter
    {
        internal ConceptDataTypeFilter(XElement element)
            : base(element)
        {
            QName = Text("qname") ?? Text("qnameExpression");
        }

        public string QName { get; private set; }
    }

    public class ParentFilter : Filter
    {
        internal ParentFilter(XElement element)
            : base(element)
        {
            Parent = Text("qname") ?? Text("qnameExpression");
        }

        public string Parent { get; private set; }
    }

    public class InstantDurationFilter : Filter
    {
        internal InstantDurationFilter(XElement element)
            : base(element)
        {
            Boundary = (string)element.Attribute("boundary");
            Variable = (string)element.Attribute("variable");
        }

        public string Boundary { get; private set; }

        public string Variable { get; private set; }
    }
}
