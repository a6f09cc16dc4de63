// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Schema;
using WMM.Tapioca.Utilities;

namespace WMM.Tapioca.Linkbase
{
    /// <summary>
    /// A linkbase of the DTS with its extended links. As the entry point it builds its own DTS.
    /// </summary>
    public class LinkbaseDocument : XbrlDocument
    {
        public LinkbaseDocument(XbrlDocument document, XmlCachingResolver resolver)
            : base(document)
        {
            ExtendedLinks = new List<ExtendedLink>();
            XName type = XName.Get("type", XlinkNamespace);
            foreach (XElement element in ThisXDocument.Root.Elements())
            {
                if ((string)element.Attribute(type) == "extended")
                {
                    ExtendedLinks.Add(new ExtendedLink(element));
                }
            }
            if (ParentDocument == null)
            {
                Dts = new DTS(this, resolver);
            }
        }

        /// <summary>
        /// The schema whose linkbaseRef named it, else null.
        /// </summary>
        public XmlSchema Schema { get; internal set; }

        /// <summary>
        /// The instance whose linkbaseRef named it, else null.
        /// </summary>
        public XbrlDocument Instance { get; internal set; }

        /// <summary>
        /// The xlink:role of the linkbaseRef that named it, "" when none.
        /// </summary>
        public string RoleLinkbaseRef
        {
            get { return Role; }
        }

        internal List<ExtendedLink> ExtendedLinks { get; private set; }
    }
}
