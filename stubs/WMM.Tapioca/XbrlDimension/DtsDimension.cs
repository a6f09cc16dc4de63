// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;

namespace WMM.Tapioca.XbrlDimension
{
    /// <summary>
    /// The dimensional relationship sets of the DTS (XBRL Dimensions 1.0), each has-hypercube
    /// arc followed through the effective roles of its consecutive relationships.
    /// </summary>
    public class DtsDimension
    {
        internal const string DimensionArcrole = "http://xbrl.org/int/dim/arcrole/";
        internal const string XbrldtNamespace = "http://xbrl.org/2005/xbrldt";

        private readonly List<Relationship> relationships = new List<Relationship>();
        private readonly Dictionary<Concept, Hypercube> hypercubes = new Dictionary<Concept, Hypercube>();
        private readonly Dictionary<Concept, Dimension> dimensions = new Dictionary<Concept, Dimension>();
        private readonly Dictionary<Concept, Domain> domains = new Dictionary<Concept, Domain>();

        internal DtsDimension(DTS dts)
        {
            DimensionalRelationshipSets = new List<DimensionalRelationshipSet>();
            Inheritances = new List<Inheritance>();
            foreach (NetworkGraph network in dts.NetworkGraphs)
            {
                if (network.TupleNG.Item1 == "definitionLink" && network.TupleNG.Item4.StartsWith(DimensionArcrole))
                {
                    foreach (Arc arc in network.NetworkRelationships)
                    {
                        Concept from = dts.GetConcept(arc, arc.FromId);
                        Concept to = dts.GetConcept(arc, arc.ToId);
                        if (from != null && to != null)
                        {
                            relationships.Add(new Relationship(arc, network.TupleNG.Item2, network.TupleNG.Item4.Substring(DimensionArcrole.Length), from, to));
                        }
                    }
                }
            }
            foreach (Relationship relationship in Find("dimension-default"))
            {
                Dimension dimension = GetDimension(relationship.From);
                dimension.DefaultConcept = relationship.To;
                dimension.DefaultDimensionRole = relationship.Role;
            }
            foreach (Relationship relationship in relationships.Where(r => r.Name == "all" || r.Name == "notAll"))
            {
                DimensionalRelationshipSet drs = DimensionalRelationshipSets.FirstOrDefault(d => d.DRSRole == relationship.Role);
                if (drs == null)
                {
                    drs = new DimensionalRelationshipSet(relationship.Role);
                    DimensionalRelationshipSets.Add(drs);
                }
                drs.ConsecutiveRelationshipsSets.Add(Follow(relationship));
                Inheritances.Add(new Inheritance(relationship, Descendants(relationship.From, relationship.Role, new HashSet<Concept>())));
            }
        }

        public List<DimensionalRelationshipSet> DimensionalRelationshipSets { get; private set; }

        public List<Inheritance> Inheritances { get; private set; }

        private IEnumerable<Relationship> Find(string name)
        {
            return relationships.Where(r => r.Name == name);
        }

        /// <summary>
        /// The arcs of the given kind from the concept in the role.
        /// </summary>
        private IEnumerable<Relationship> Find(string name, Concept from, string role)
        {
            return relationships.Where(r => r.Name == name && r.From == from && r.Role == role);
        }

        private ConsecutiveRelationshipsSet Follow(Relationship hasHypercubeArc)
        {
            HasHypercube hasHypercube = new HasHypercube(hasHypercubeArc, GetHypercube(hasHypercubeArc.To));
            ConsecutiveRelationshipsSet set = new ConsecutiveRelationshipsSet(hasHypercube);
            foreach (Relationship hypercubeArc in Find("hypercube-dimension", hasHypercubeArc.To, hasHypercube.EffectiveRole))
            {
                HypercubeDimension hypercubeDimension = new HypercubeDimension(hypercubeArc, hasHypercube.Hypercube, GetDimension(hypercubeArc.To));
                set.HypercubeDimensions.Add(hypercubeDimension);
                foreach (Relationship domainArc in Find("dimension-domain", hypercubeArc.To, hypercubeDimension.EffectiveRole))
                {
                    DimensionDomain dimensionDomain = new DimensionDomain(domainArc, hypercubeDimension.Dimension, GetDomain(domainArc.To));
                    set.DimensionDomains.Add(dimensionDomain);
                    AddMembers(set, domainArc.To, dimensionDomain.EffectiveRole, new HashSet<Concept>());
                }
            }
            return set;
        }

        /// <summary>
        /// Every domain-member arc below the concept, each followed in its effective role.
        /// </summary>
        private void AddMembers(ConsecutiveRelationshipsSet set, Concept domain, string role, HashSet<Concept> visited)
        {
            if (!visited.Add(domain))
            {
                return;
            }
            foreach (Relationship memberArc in Find("domain-member", domain, role))
            {
                DomainMember domainMember = new DomainMember(memberArc);
                set.DomainMembers.Add(domainMember);
                AddMembers(set, memberArc.To, domainMember.EffectiveRole, visited);
            }
        }

        /// <summary>
        /// The domain-member descendants of a primary item in the role.
        /// </summary>
        private List<Concept> Descendants(Concept primaryItem, string role, HashSet<Concept> visited)
        {
            List<Concept> descendants = new List<Concept>();
            if (visited.Add(primaryItem))
            {
                foreach (Relationship memberArc in Find("domain-member", primaryItem, role))
                {
                    descendants.Add(memberArc.To);
                    descendants.AddRange(Descendants(memberArc.To, role, visited));
                }
            }
            return descendants;
        }

        private Hypercube GetHypercube(Concept concept)
        {
            return GetOrAdd(hypercubes, concept, c => new Hypercube(c));
        }

        private Dimension GetDimension(Concept concept)
        {
            return GetOrAdd(dimensions, concept, c => new Dimension(c));
        }

        private Domain GetDomain(Concept concept)
        {
            return GetOrAdd(domains, concept, c => new Domain(c));
        }

        /// <summary>
        /// One object per concept, so that callers can compare them by reference.
        /// </summary>
        private static T GetOrAdd<T>(Dictionary<Concept, T> objects, Concept concept, Func<Concept, T> create)
        {
            T value;
            if (!objects.TryGetValue(concept, out value))
            {
                value = create(concept);
                objects.Add(concept, value);
            }
            return value;
        }
    }

    /// <summary>
    /// A dimensional arc with its link role and the concepts at its ends.
    /// </summary>
    internal class Relationship
    {
        internal Relationship(Arc arc, string role, string name, Concept from, Concept to)
        {
            Arc = arc;
            Role = role;
            Name = name;
            From = from;
            To = to;
        }

        internal Arc Arc { get; private set; }

        internal string Role { get; private set; }

        /// <summary>
        /// The arcrole's last segment, such as "all" or "domain-member".
        /// </summary>
        internal string Name { get; private set; }

        internal Concept From { get; private set; }

        internal Concept To { get; private set; }

        internal string Attribute(string name)
        {
            return (string)Arc.Element.Attribute(XName.Get(name, DtsDimension.XbrldtNamespace));
        }
    }
}
