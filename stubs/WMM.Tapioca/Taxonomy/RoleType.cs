// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
namespace WMM.Tapioca.Taxonomy
{
    /// <summary>
    /// A link:roleType of a schema.
    /// </summary>
    public class RoleType
    {
        internal RoleType(string roleUri, string definition)
        {
            RoleUri = roleUri;
            Definition = definition;
        }

        public string RoleUri { get; private set; }

        /// <summary>
        /// The link:definition text, null when absent.
        /// </summary>
        public string Definition { get; private set; }
    }
}
