// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Xml.Linq;
using WMM.Tapioca.Taxonomy;

namespace WMM.Tapioca.Instance
{
    /// <summary>
    /// A fact of the instance; tuples are plain facts.
    /// </summary>
    public class Fact
    {
        internal Fact(XElement element, Concept concept)
        {
            Element = element;
            Concept = concept;
        }

        internal XElement Element { get; private set; }

        public Concept Concept { get; private set; }
    }

    /// <summary>
    /// An item: a fact with a context.
    /// </summary>
    public class FactItem : Fact
    {
        internal FactItem(XElement element, Concept concept)
            : base(element, concept)
        {
            Value = element.Value;
            ContextRef = (string)element.Attribute("contextRef");
            UnitRef = (string)element.Attribute("unitRef");
            Decimals = (string)element.Attribute("decimals");
        }

        public string Value { get; private set; }

        /// <summary>
        /// The id of its context.
        /// </summary>
        public string ContextRef { get; private set; }

        internal string UnitRef { get; private set; }

        internal string Decimals { get; private set; }
    }
}
