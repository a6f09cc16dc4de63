// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Xml;
using System.Xml.Schema;

namespace WMM.Tapioca.Taxonomy
{
    /// <summary>
    /// A global element of the DTS that has a substitution group.
    /// </summary>
    public class Concept
    {
        internal Concept(XmlSchemaElement element)
        {
            SchemaElement = element;
            Name = element.Name;
            Id = element.Id;
            TypeName = element.SchemaTypeName;
            PeriodTypeString = XbrlAttribute(element, "periodType");
            BalanceString = XbrlAttribute(element, "balance");
        }

        public string Name { get; private set; }

        public string Id { get; private set; }

        public XmlSchemaElement SchemaElement { get; private set; }

        public XmlQualifiedName TypeName { get; private set; }

        /// <summary>
        /// xbrli:periodType, "" when absent.
        /// </summary>
        public string PeriodTypeString { get; private set; }

        /// <summary>
        /// xbrli:balance, "" when absent.
        /// </summary>
        public string BalanceString { get; private set; }

        /// <summary>
        /// The head of its substitution chain: "item", "tuple", or "" for neither.
        /// </summary>
        internal string SubstitutionHead { get; set; }

        /// <summary>
        /// Whether its type is the given xbrli or xs type or derives from it.
        /// </summary>
        internal bool IsDerivedFrom(string typeName)
        {
            for (XmlSchemaType type = SchemaElement.ElementSchemaType; type != null; type = type.BaseXmlSchemaType)
            {
                if (type.QualifiedName.Name == typeName)
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsNumeric
        {
            get { return SchemaElement.ElementSchemaType != null && SchemaElement.ElementSchemaType.Datatype != null && IsNumericType(SchemaElement.ElementSchemaType.Datatype.ValueType); }
        }

        private static bool IsNumericType(System.Type type)
        {
            return type == typeof(decimal) || type == typeof(double) || type == typeof(float) || type == typeof(long)
                || type == typeof(int) || type == typeof(short) || type == typeof(sbyte) || type == typeof(ulong)
                || type == typeof(uint) || type == typeof(ushort) || type == typeof(byte);
        }

        private static string XbrlAttribute(XmlSchemaElement element, string name)
        {
            if (element.UnhandledAttributes != null)
            {
                foreach (XmlAttribute attribute in element.UnhandledAttributes)
                {
                    if (attribute.LocalName == name && attribute.NamespaceURI == XbrlDocument.InstanceNamespace)
                    {
                        return attribute.Value;
                    }
                }
            }
            return string.Empty;
        }
    }
}
