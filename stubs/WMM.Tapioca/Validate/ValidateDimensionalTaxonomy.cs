// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Linq;
using log4net;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.XbrlDimension;

namespace WMM.Tapioca.Validate
{
    /// <summary>
    /// Checks that all and notAll arcs go from a primary item to a hypercube and carry
    /// xbrldt:contextElement, and that hypercube-dimension arcs go from a hypercube to a dimension.
    /// </summary>
    public class ValidateDimensionalTaxonomy
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateDimensionalTaxonomy));

        public ValidateDimensionalTaxonomy(DTS dts)
        {
            foreach (NetworkGraph network in dts.NetworkGraphs.Where(n => n.TupleNG.Item1 == "definitionLink"))
            {
                string arcrole = network.TupleNG.Item4;
                bool hasHypercube = arcrole == DtsDimension.DimensionArcrole + "all" || arcrole == DtsDimension.DimensionArcrole + "notAll";
                if (!hasHypercube && arcrole != DtsDimension.DimensionArcrole + "hypercube-dimension")
                {
                    continue;
                }
                foreach (Arc arc in network.NetworkRelationships)
                {
                    Concept from = dts.GetConcept(arc, arc.FromId);
                    Concept to = dts.GetConcept(arc, arc.ToId);
                    string text = "Arc " + arc.FromId + " -> " + arc.ToId + " (" + arcrole + ")";
                    if (hasHypercube)
                    {
                        if (from == null || from.SubstitutionHead != "item" || Is(from, "hypercubeItem") || Is(from, "dimensionItem"))
                        {
                            log.Error(text + ": its source is not a primary item.");
                        }
                        if (!Is(to, "hypercubeItem"))
                        {
                            log.Error(text + ": its target is not a hypercube.");
                        }
                        if (arc.Element.Attribute(System.Xml.Linq.XName.Get("contextElement", DtsDimension.XbrldtNamespace)) == null)
                        {
                            log.Error(text + ": xbrldt:contextElement is missing.");
                        }
                    }
                    else
                    {
                        if (!Is(from, "hypercubeItem"))
                        {
                            log.Error(text + ": its source is not a hypercube.");
                        }
                        if (!Is(to, "dimensionItem"))
                        {
                            log.Error(text + ": its target is not a dimension.");
                        }
                    }
                }
            }
            log.Info("Dimensional taxonomy validated: " + dts.DtsDimension.DimensionalRelationshipSets.Count + " relationship sets.");
        }

        private static bool Is(Concept concept, string substitutionGroup)
        {
            return concept != null && concept.SchemaElement.SubstitutionGroup.Name == substitutionGroup
                && concept.SchemaElement.SubstitutionGroup.Namespace == DtsDimension.XbrldtNamespace;
        }
    }
}
