// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using WMM.Tapioca.Utilities;

namespace WMM.Tapioca
{
    /// <summary>
    /// One XML document of a DTS, loaded through the resolver with its base URI and line info.
    /// </summary>
    public class XbrlDocument
    {
        internal const string LinkNamespace = "http://www.xbrl.org/2003/linkbase";
        internal const string XlinkNamespace = "http://www.w3.org/1999/xlink";
        internal const string InstanceNamespace = "http://www.xbrl.org/2003/instance";
        internal const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public XDocument ThisXDocument { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// The full path of a local file, or the URI of a web document.
        /// </summary>
        public string PathFile { get; private set; }

        /// <summary>
        /// The document whose reference (schemaRef, linkbaseRef, roleRef, arcroleRef, loc,
        /// xsi:schemaLocation) named this one; null for the entry and for a schema reached by import.
        /// </summary>
        public XbrlDocument ParentDocument { get; private set; }

        /// <summary>
        /// The root element's local name: "xbrl", "schema", "linkbase", or another for plain XML.
        /// </summary>
        public string DocType { get; private set; }

        public XmlNamespaceManager NamespaceManager { get; private set; }

        public DTS Dts { get; set; }

        internal Uri Uri { get; private set; }

        /// <summary>
        /// The xlink:role of the reference that named this document.
        /// </summary>
        internal string Role { get; private set; }

        public XbrlDocument(XbrlDocument parentDocument, string href, string baseUri, string role, XmlCachingResolver resolver)
        {
            ParentDocument = parentDocument;
            Role = role ?? string.Empty;
            Uri = Resolve(baseUri, href);
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = resolver, DtdProcessing = DtdProcessing.Ignore };
            using (XmlReader reader = XmlReader.Create(Uri.AbsoluteUri, settings))
            {
                ThisXDocument = XDocument.Load(reader, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
            }
            PathFile = Uri.IsFile ? Uri.LocalPath : Uri.AbsoluteUri;
            FileName = Uri.UnescapeDataString(Uri.Segments[Uri.Segments.Length - 1]);
            DocType = ThisXDocument.Root.Name.LocalName;
            NamespaceManager = Namespaces(ThisXDocument.Root);
        }

        /// <summary>
        /// Takes over a loaded document, as the typed documents do.
        /// </summary>
        protected XbrlDocument(XbrlDocument document)
        {
            ThisXDocument = document.ThisXDocument;
            FileName = document.FileName;
            PathFile = document.PathFile;
            ParentDocument = document.ParentDocument;
            DocType = document.DocType;
            NamespaceManager = document.NamespaceManager;
            Uri = document.Uri;
            Role = document.Role;
        }

        /// <summary>
        /// The prefixes declared on the element and its ancestors.
        /// </summary>
        internal static XmlNamespaceManager Namespaces(XElement element)
        {
            XmlNamespaceManager namespaces = new XmlNamespaceManager(new NameTable());
            foreach (XAttribute declaration in element.AncestorsAndSelf().Reverse().SelectMany(e => e.Attributes()))
            {
                if (declaration.IsNamespaceDeclaration && declaration.Name.Namespace == XNamespace.Xmlns)
                {
                    namespaces.AddNamespace(declaration.Name.LocalName, declaration.Value);
                }
            }
            return namespaces;
        }

        /// <summary>
        /// href against baseUri; with no base, href is taken as a URI or a file path.
        /// </summary>
        internal static Uri Resolve(string baseUri, string href)
        {
            if (!string.IsNullOrEmpty(baseUri))
            {
                return new Uri(new Uri(baseUri), href);
            }
            Uri absolute;
            if (Uri.TryCreate(href, UriKind.Absolute, out absolute))
            {
                return absolute;
            }
            return new Uri(Path.GetFullPath(href));
        }
    }
}
