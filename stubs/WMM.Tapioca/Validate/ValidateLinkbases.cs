// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using log4net;
using WMM.Tapioca.Linkbase;

namespace WMM.Tapioca.Validate
{
    /// <summary>
    /// Checks that each arc's from and to name a label of its extended link, and that each
    /// locator's href resolves to an element of the DTS.
    /// </summary>
    public class ValidateLinkbases
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateLinkbases));

        public ValidateLinkbases(DTS dts)
        {
            foreach (LinkbaseDocument linkbase in dts.LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    foreach (Arc arc in extendedLink.Arcs)
                    {
                        foreach (string label in new[] { arc.FromId, arc.ToId }.Where(l => !extendedLink.HasLabel(l)))
                        {
                            log.Error(linkbase.FileName + " line " + ((IXmlLineInfo)arc.Element).LineNumber + ": arc from " + arc.FromId + " to " + arc.ToId + ": no locator or resource has the label " + label + ".");
                        }
                    }
                    foreach (Locator locator in extendedLink.Locators.Where(l => !Resolves(dts, linkbase, l)))
                    {
                        log.Error(linkbase.FileName + " line " + ((IXmlLineInfo)locator.Element).LineNumber + ": locator " + locator.Label + " points to no element of the DTS.");
                    }
                }
            }
            log.Info("Linkbases validated: " + dts.LinkbaseDocuments.Count + ".");
        }

        private static bool Resolves(DTS dts, LinkbaseDocument linkbase, Locator locator)
        {
            XbrlDocument target = dts.GetDocument(new Uri(linkbase.Uri, locator.Href.Url));
            return target != null && target.ThisXDocument.Descendants().Any(e => (string)e.Attribute("id") == locator.HrefResourceId);
        }
    }
}
