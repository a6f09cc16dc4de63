// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WMM.Tapioca.Linkbase
{
    /// <summary>
    /// An extended link: its locators, resources and arcs.
    /// </summary>
    public class ExtendedLink
    {
        internal ExtendedLink(XElement element)
        {
            Element = element;
            LocalName = element.Name.LocalName;
            Role = (string)element.Attribute(XName.Get("role", XbrlDocument.XlinkNamespace)) ?? string.Empty;
            Locators = new List<Locator>();
            Resources = new List<XElement>();
            Arcs = new List<Arc>();
            XName type = XName.Get("type", XbrlDocument.XlinkNamespace);
            foreach (XElement child in element.Elements())
            {
                switch ((string)child.Attribute(type))
                {
                    case "locator":
                        Locators.Add(new Locator(child));
                        break;
                    case "resource":
                        Resources.Add(child);
                        break;
                    case "arc":
                        Arcs.Add(new Arc(child, this));
                        break;
                }
            }
            foreach (Arc arc in Arcs)
            {
                foreach (Locator locator in Locators.Where(l => l.Label == arc.FromId))
                {
                    locator.OutArcs.Add(arc);
                }
            }
        }

        internal XElement Element { get; private set; }

        internal string LocalName { get; private set; }

        internal string Role { get; private set; }

        public List<Locator> Locators { get; private set; }

        internal List<XElement> Resources { get; private set; }

        internal List<Arc> Arcs { get; private set; }

        /// <summary>
        /// Whether a locator or a resource of this link carries the label.
        /// </summary>
        internal bool HasLabel(string label)
        {
            return Locators.Any(l => l.Label == label) || Resources.Any(r => Arc.Label(r) == label);
        }
    }
}
