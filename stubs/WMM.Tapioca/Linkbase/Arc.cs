// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Globalization;
using System.Xml.Linq;

namespace WMM.Tapioca.Linkbase
{
    public class Arc
    {
        internal Arc(XElement element, ExtendedLink parent)
        {
            Element = element;
            ExtendedLinkParent = parent;
            FromId = Xlink(element, "from");
            ToId = Xlink(element, "to");
            Arcrole = Xlink(element, "arcrole");
            string weight = (string)element.Attribute("weight");
            Weight = weight == null ? 0 : decimal.Parse(weight, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal XElement Element { get; private set; }

        public string FromId { get; private set; }

        public string ToId { get; private set; }

        internal string Arcrole { get; private set; }

        /// <summary>
        /// The calculation weight, 0 when absent.
        /// </summary>
        public decimal Weight { get; private set; }

        public ExtendedLink ExtendedLinkParent { get; private set; }

        internal static string Xlink(XElement element, string name)
        {
            return (string)element.Attribute(XName.Get(name, XbrlDocument.XlinkNamespace)) ?? string.Empty;
        }

        internal static string Label(XElement element)
        {
            return Xlink(element, "label");
        }
    }
}
