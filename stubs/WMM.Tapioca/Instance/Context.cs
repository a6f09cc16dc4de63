// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WMM.Tapioca.Instance
{
    public class Context
    {
        private const string DimensionNamespace = "http://xbrl.org/2006/xbrldi";

        internal Context(XElement element)
        {
            XNamespace xbrli = XbrlDocument.InstanceNamespace;
            Id = (string)element.Attribute("id");
            Identifier = (string)element.Descendants(xbrli + "identifier").FirstOrDefault() ?? string.Empty;
            PeriodElement = element.Element(xbrli + "period");
            IsInstantPeriod = PeriodElement != null && PeriodElement.Element(xbrli + "instant") != null;
            ExplicitMembers = element.Descendants(XName.Get("explicitMember", DimensionNamespace)).ToList();
            TypedMembers = element.Descendants(XName.Get("typedMember", DimensionNamespace)).ToList();
        }

        public string Id { get; private set; }

        /// <summary>
        /// The entity identifier.
        /// </summary>
        public string Identifier { get; private set; }

        public bool IsInstantPeriod { get; private set; }

        public XElement PeriodElement { get; private set; }

        /// <summary>
        /// The xbrldi:explicitMember elements of its segment or scenario.
        /// </summary>
        public List<XElement> ExplicitMembers { get; private set; }

        public List<XElement> TypedMembers { get; private set; }
    }
}
