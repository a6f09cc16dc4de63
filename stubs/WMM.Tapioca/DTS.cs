// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using log4net;
using WMM.Tapioca.Formula;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.Utilities;
using WMM.Tapioca.XbrlDimension;

namespace WMM.Tapioca
{
    /// <summary>
    /// The discoverable taxonomy set of an entry document: each document it references, once.
    /// </summary>
    public class DTS
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DTS));

        private readonly XmlCachingResolver resolver;
        private readonly XmlSchemaSet schemaSet = new XmlSchemaSet();
        private readonly Dictionary<string, XbrlDocument> documents = new Dictionary<string, XbrlDocument>();
        private readonly List<Concept> concepts = new List<Concept>();
        private readonly Dictionary<string, Concept> conceptsById = new Dictionary<string, Concept>();
        private readonly Dictionary<XmlQualifiedName, Concept> conceptsByName = new Dictionary<XmlQualifiedName, Concept>();

        public DTS(XbrlDocument entry, XmlCachingResolver resolver)
        {
            this.resolver = resolver;
            Entry = entry;
            TaxonomySchemas = new List<TaxonomySchema>();
            LinkbaseDocuments = new List<LinkbaseDocument>();
            NetworkGraphs = new List<NetworkGraph>();
            RoleTypes = new List<RoleType>();
            schemaSet.XmlResolver = resolver;
            schemaSet.ValidationEventHandler += (sender, e) =>
                log.Error("Schema " + e.Exception.SourceUri + " line " + e.Exception.LineNumber + ": " + e.Message);

            documents[entry.Uri.AbsoluteUri] = entry;
            Discover(entry);
            schemaSet.Compile();
            foreach (TaxonomySchema schema in TaxonomySchemas)
            {
                schema.XmlSchemaSet = schemaSet;
            }
            ReadConcepts();
            BuildNetworks();
            DtsDimension = new DtsDimension(this);
            DtsFormula = new DtsFormula(this);
        }

        public List<TaxonomySchema> TaxonomySchemas { get; private set; }

        public List<LinkbaseDocument> LinkbaseDocuments { get; private set; }

        public List<NetworkGraph> NetworkGraphs { get; private set; }

        public List<RoleType> RoleTypes { get; private set; }

        public DtsFormula DtsFormula { get; private set; }

        public DtsDimension DtsDimension { get; private set; }

        /// <summary>
        /// The document the DTS was discovered from.
        /// </summary>
        internal XbrlDocument Entry { get; private set; }

        public List<Concept> GetAllConcepts()
        {
            return concepts;
        }

        /// <summary>
        /// The locator with the given xlink:label, or null.
        /// </summary>
        public Locator GetLocator(List<Locator> locators, string label)
        {
            return locators.FirstOrDefault(l => l.Label == label);
        }

        /// <summary>
        /// The concept whose element has the id, or null.
        /// </summary>
        public Concept GetConceptByID(string id)
        {
            Concept concept;
            return id != null && conceptsById.TryGetValue(id, out concept) ? concept : null;
        }

        internal Concept GetConceptByName(XmlQualifiedName name)
        {
            Concept concept;
            return conceptsByName.TryGetValue(name, out concept) ? concept : null;
        }

        /// <summary>
        /// The concept a locator points to, or null.
        /// </summary>
        internal Concept GetConcept(Locator locator)
        {
            return locator == null ? null : GetConceptByID(locator.HrefResourceId);
        }

        /// <summary>
        /// The concept of the locator with the label in the arc's extended link, or null.
        /// </summary>
        internal Concept GetConcept(Arc arc, string label)
        {
            return GetConcept(GetLocator(arc.ExtendedLinkParent.Locators, label));
        }

        internal XbrlDocument GetDocument(Uri uri)
        {
            XbrlDocument document;
            return documents.TryGetValue(uri.AbsoluteUri, out document) ? document : null;
        }

        private void Discover(XbrlDocument entry)
        {
            XElement root = entry.ThisXDocument.Root;
            XNamespace link = XbrlDocument.LinkNamespace;
            if (entry is TaxonomySchema)
            {
                XmlSchema xmlSchema = AddToSchemaSet(entry.Uri);
                if (xmlSchema != null)
                {
                    RegisterSchema((TaxonomySchema)entry, xmlSchema);
                }
            }
            else if (entry is LinkbaseDocument)
            {
                LinkbaseDocuments.Add((LinkbaseDocument)entry);
                DiscoverLinkbase((LinkbaseDocument)entry);
            }
            else if (entry.DocType == "xbrl")
            {
                foreach (XElement schemaRef in root.Elements(link + "schemaRef"))
                {
                    LoadSchema(entry, Arc.Xlink(schemaRef, "href"));
                }
                foreach (XElement linkbaseRef in root.Elements(link + "linkbaseRef"))
                {
                    LinkbaseDocument linkbase = LoadLinkbase(entry, linkbaseRef);
                    if (linkbase != null && linkbase.Schema == null && linkbase.Instance == null)
                    {
                        linkbase.Instance = entry;
                    }
                }
            }
            else
            {
                LoadSchemaLocations(entry);
            }
        }

        /// <summary>
        /// Every second token of xsi:schemaLocation, the location of each namespace.
        /// </summary>
        private void LoadSchemaLocations(XbrlDocument document)
        {
            string locations = (string)document.ThisXDocument.Root.Attribute(XName.Get("schemaLocation", XbrlDocument.XsiNamespace));
            if (locations == null)
            {
                return;
            }
            string[] tokens = Regex.Split(locations.Trim(), @"\s+");
            for (int i = 1; i < tokens.Length; i += 2)
            {
                LoadSchema(document, tokens[i]);
            }
        }

        private void DiscoverLinkbase(LinkbaseDocument linkbase)
        {
            LoadSchemaLocations(linkbase);
            foreach (XElement reference in linkbase.ThisXDocument.Root.Elements())
            {
                if (reference.Name.LocalName == "roleRef" || reference.Name.LocalName == "arcroleRef")
                {
                    LoadSchema(linkbase, Arc.Xlink(reference, "href"));
                }
            }
            foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
            {
                foreach (Locator locator in extendedLink.Locators)
                {
                    LoadSchema(linkbase, locator.Href.Url);
                }
            }
        }

        private XmlSchema AddToSchemaSet(Uri uri)
        {
            try
            {
                return schemaSet.Add(null, uri.AbsoluteUri);
            }
            catch (Exception ex) when (ex is XmlException || ex is XmlSchemaException)
            {
                log.Error("Schema " + uri + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads the schema that href names, unless the DTS holds that document already.
        /// </summary>
        private void LoadSchema(XbrlDocument parent, string href)
        {
            if (string.IsNullOrEmpty(href))
            {
                return;
            }
            Uri uri = new Uri(parent.Uri, new HyperlinkReference(href).Url);
            if (documents.ContainsKey(uri.AbsoluteUri))
            {
                return;
            }
            XmlSchema xmlSchema = AddToSchemaSet(uri);
            if (xmlSchema != null)
            {
                AddSchema(parent, xmlSchema);
            }
        }

        private void AddSchema(XbrlDocument parent, XmlSchema xmlSchema)
        {
            Uri uri = new Uri(xmlSchema.SourceUri);
            if (!documents.ContainsKey(uri.AbsoluteUri))
            {
                RegisterSchema(new TaxonomySchema(new XbrlDocument(parent, uri.AbsoluteUri, string.Empty, string.Empty, resolver)), xmlSchema);
            }
        }

        /// <summary>
        /// Adds the schema, then its imports and includes, its role types and its linkbases.
        /// </summary>
        private void RegisterSchema(TaxonomySchema schema, XmlSchema xmlSchema)
        {
            schema.XmlSchema = xmlSchema;
            documents[schema.Uri.AbsoluteUri] = schema;
            TaxonomySchemas.Add(schema);
            Controller.Instance.SetStatus("Loading schema " + schema.FileName);
            foreach (XmlSchemaExternal external in xmlSchema.Includes)
            {
                // A schema reached by import has no parent: ParentDocument names a reference.
                if (external.Schema != null && external.Schema.SourceUri != null)
                {
                    AddSchema(null, external.Schema);
                }
            }
            XNamespace link = XbrlDocument.LinkNamespace;
            foreach (XElement roleType in schema.ThisXDocument.Descendants(link + "roleType"))
            {
                XElement definition = roleType.Element(link + "definition");
                RoleTypes.Add(new RoleType((string)roleType.Attribute("roleURI"), definition == null ? null : definition.Value));
            }
            foreach (XElement linkbaseRef in schema.ThisXDocument.Descendants(link + "linkbaseRef"))
            {
                LinkbaseDocument linkbase = LoadLinkbase(schema, linkbaseRef);
                if (linkbase != null && linkbase.Schema == null && linkbase.Instance == null)
                {
                    linkbase.Schema = xmlSchema;
                }
            }
        }

        private LinkbaseDocument LoadLinkbase(XbrlDocument parent, XElement linkbaseRef)
        {
            Uri uri = new Uri(parent.Uri, new HyperlinkReference(Arc.Xlink(linkbaseRef, "href")).Url);
            XbrlDocument known = GetDocument(uri);
            if (known != null)
            {
                return known as LinkbaseDocument;
            }
            LinkbaseDocument linkbase = new LinkbaseDocument(new XbrlDocument(parent, uri.AbsoluteUri, string.Empty, Arc.Xlink(linkbaseRef, "role"), resolver), resolver);
            documents[uri.AbsoluteUri] = linkbase;
            LinkbaseDocuments.Add(linkbase);
            Controller.Instance.SetStatus("Loading linkbase " + linkbase.FileName);
            DiscoverLinkbase(linkbase);
            return linkbase;
        }

        /// <summary>
        /// The global elements with a substitution group, each once.
        /// </summary>
        private void ReadConcepts()
        {
            foreach (TaxonomySchema schema in TaxonomySchemas)
            {
                foreach (XmlSchemaElement element in schema.XmlSchema.Items.OfType<XmlSchemaElement>())
                {
                    if (element.SubstitutionGroup.IsEmpty || conceptsByName.ContainsKey(element.QualifiedName))
                    {
                        continue;
                    }
                    Concept concept = new Concept(element);
                    concept.SubstitutionHead = SubstitutionHead(element);
                    concepts.Add(concept);
                    conceptsByName[element.QualifiedName] = concept;
                    if (concept.Id != null && !conceptsById.ContainsKey(concept.Id))
                    {
                        conceptsById[concept.Id] = concept;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the substitution groups up to xbrli:item or xbrli:tuple.
        /// </summary>
        private string SubstitutionHead(XmlSchemaElement element)
        {
            for (int depth = 0; element != null && depth < 50; depth++)
            {
                XmlQualifiedName head = element.SubstitutionGroup;
                if (head.Namespace == XbrlDocument.InstanceNamespace && (head.Name == "item" || head.Name == "tuple"))
                {
                    return head.Name;
                }
                element = head.IsEmpty ? null : schemaSet.GlobalElements[head] as XmlSchemaElement;
            }
            return string.Empty;
        }

        /// <summary>
        /// Groups the arcs of all linkbases by link name, link role, arc name and arcrole, and
        /// gathers the summations of calculation networks.
        /// </summary>
        private void BuildNetworks()
        {
            Dictionary<Tuple<string, string, string, string>, NetworkGraph> networks = new Dictionary<Tuple<string, string, string, string>, NetworkGraph>();
            foreach (LinkbaseDocument linkbase in LinkbaseDocuments)
            {
                foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                {
                    foreach (Arc arc in extendedLink.Arcs)
                    {
                        Tuple<string, string, string, string> key = Tuple.Create(extendedLink.LocalName, extendedLink.Role, arc.Element.Name.LocalName, arc.Arcrole);
                        NetworkGraph network;
                        if (!networks.TryGetValue(key, out network))
                        {
                            network = new NetworkGraph(key);
                            networks.Add(key, network);
                            NetworkGraphs.Add(network);
                        }
                        network.NetworkRelationships.Add(arc);
                        if (arc.Arcrole.EndsWith("/summation-item"))
                        {
                            Locator from = GetLocator(extendedLink.Locators, arc.FromId);
                            Summation summation = network.SummationConcepts.FirstOrDefault(s => s.SummationLocator == from);
                            if (summation == null)
                            {
                                summation = new Summation(from);
                                network.SummationConcepts.Add(summation);
                            }
                            summation.ContributingLocators.Add(GetLocator(extendedLink.Locators, arc.ToId));
                            summation.Weights.Add(arc.Weight);
                        }
                    }
                }
            }
        }
    }
}
