// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Xml.Schema;
using WMM.Tapioca.Utilities;

namespace WMM.Tapioca.Taxonomy
{
    /// <summary>
    /// A schema of the DTS. As the entry point it builds its own DTS.
    /// </summary>
    public class TaxonomySchema : XbrlDocument
    {
        public TaxonomySchema(XbrlDocument document, XmlCachingResolver resolver)
            : this(document)
        {
            Dts = new DTS(this, resolver);
        }

        /// <summary>
        /// A schema that a DTS discovers: it builds no DTS of its own.
        /// </summary>
        internal TaxonomySchema(XbrlDocument document)
            : base(document)
        {
        }

        /// <summary>
        /// The schema as the DTS's schema set loaded it: the same object as the
        /// XmlSchemaImport.Schema of the schemas that import it.
        /// </summary>
        public XmlSchema XmlSchema { get; internal set; }

        /// <summary>
        /// The compiled schema set of the whole DTS.
        /// </summary>
        public XmlSchemaSet XmlSchemaSet { get; internal set; }
    }
}
