// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Xml.Linq;
using WMM.Tapioca.Utilities;

namespace WMM.Tapioca.Linkbase
{
    public class Locator
    {
        internal Locator(XElement element)
        {
            Element = element;
            Label = Arc.Label(element);
            Href = new HyperlinkReference((string)element.Attribute(XName.Get("href", XbrlDocument.XlinkNamespace)) ?? string.Empty);
            HrefResourceId = Href.ElementId;
            OutArcs = new List<Arc>();
        }

        internal XElement Element { get; private set; }

        public string Label { get; private set; }

        internal HyperlinkReference Href { get; private set; }

        /// <summary>
        /// The href fragment: the id of the element it points to.
        /// </summary>
        public string HrefResourceId { get; private set; }

        /// <summary>
        /// The arcs of its link that go from its label.
        /// </summary>
        public List<Arc> OutArcs { get; private set; }
    }
}
