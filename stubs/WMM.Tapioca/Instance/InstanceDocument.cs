// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.Utilities;

namespace WMM.Tapioca.Instance
{
    /// <summary>
    /// An XBRL instance: builds its DTS, then reads its contexts, units and facts.
    /// </summary>
    public class InstanceDocument : XbrlDocument
    {
        public InstanceDocument(XbrlDocument document, XmlCachingResolver resolver)
            : base(document)
        {
            Dts = new DTS(this, resolver);
            Contexts = new List<Context>();
            Facts = new List<Fact>();
            UnitIds = new List<string>();
            XNamespace xbrli = InstanceNamespace;
            foreach (XElement element in ThisXDocument.Root.Elements())
            {
                if (element.Name == xbrli + "context")
                {
                    Contexts.Add(new Context(element));
                }
                else if (element.Name == xbrli + "unit")
                {
                    UnitIds.Add((string)element.Attribute("id"));
                }
                else if (element.Name.Namespace != LinkNamespace)
                {
                    ReadFact(element);
                }
            }
        }

        public List<Context> Contexts { get; private set; }

        public List<Fact> Facts { get; private set; }

        internal List<string> UnitIds { get; private set; }

        /// <summary>
        /// Facts whose element is a concept of the DTS; a tuple's facts follow the tuple.
        /// </summary>
        private void ReadFact(XElement element)
        {
            Concept concept = Dts.GetConceptByName(new XmlQualifiedName(element.Name.LocalName, element.Name.NamespaceName));
            if (concept == null)
            {
                return;
            }
            if (element.Attribute("contextRef") != null)
            {
                Facts.Add(new FactItem(element, concept));
            }
            else
            {
                Facts.Add(new Fact(element, concept));
                foreach (XElement child in element.Elements())
                {
                    ReadFact(child);
                }
            }
        }

        internal Context GetContext(string id)
        {
            return Contexts.FirstOrDefault(c => c.Id == id);
        }
    }
}
