// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
namespace WMM.Tapioca.Utilities
{
    public static class MyExtensions
    {
        /// <summary>
        /// The part of a QName after its prefix: "us-gaap:Assets" gives "Assets".
        /// </summary>
        public static string GetLocalName(this string qname)
        {
            return qname.Substring(qname.IndexOf(':') + 1);
        }
    }
}
