// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
namespace WMM.Tapioca.Utilities
{
    /// <summary>
    /// An xlink:href split at '#': the document's URL and the fragment that names an element.
    /// </summary>
    public class HyperlinkReference
    {
        public HyperlinkReference(string href)
        {
            int hash = href.IndexOf('#');
            Url = hash < 0 ? href : href.Substring(0, hash);
            ElementId = hash < 0 ? string.Empty : href.Substring(hash + 1);
        }

        public string Url { get; private set; }

        public string ElementId { get; private set; }
    }
}
