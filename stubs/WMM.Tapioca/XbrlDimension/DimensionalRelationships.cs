// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;
using WMM.Tapioca.Taxonomy;

namespace WMM.Tapioca.XbrlDimension
{
    /// <summary>
    /// The has-hypercube arcs of one link role, each with its consecutive relationships.
    /// </summary>
    public class DimensionalRelationshipSet
    {
        internal DimensionalRelationshipSet(string role)
        {
            DRSRole = role;
            ConsecutiveRelationshipsSets = new List<ConsecutiveRelationshipsSet>();
        }

        public string DRSRole { get; private set; }

        public List<ConsecutiveRelationshipsSet> ConsecutiveRelationshipsSets { get; private set; }
    }

    public class ConsecutiveRelationshipsSet
    {
        internal ConsecutiveRelationshipsSet(HasHypercube hasHypercube)
        {
            HasHypercube = hasHypercube;
            HypercubeDimensions = new List<HypercubeDimension>();
            DimensionDomains = new List<DimensionDomain>();
            DomainMembers = new List<DomainMember>();
        }

        public HasHypercube HasHypercube { get; private set; }

        public List<HypercubeDimension> HypercubeDimensions { get; private set; }

        public List<DimensionDomain> DimensionDomains { get; private set; }

        public List<DomainMember> DomainMembers { get; private set; }
    }

    /// <summary>
    /// A dimensional arc's roles: the link role it stands in, its xbrldt:targetRole, and the
    /// role the next arcs are followed in.
    /// </summary>
    public abstract class DimensionalArc
    {
        internal DimensionalArc(Relationship relationship)
        {
            SourceRole = relationship.Role;
            string targetRole = relationship.Attribute("targetRole");
            TargetRole = targetRole == null ? null : new Uri(targetRole);
            EffectiveRole = targetRole ?? SourceRole;
        }

        public string SourceRole { get; private set; }

        public Uri TargetRole { get; private set; }

        public string EffectiveRole { get; private set; }
    }

    /// <summary>
    /// An all or notAll arc from a primary item to a hypercube.
    /// </summary>
    public class HasHypercube : DimensionalArc
    {
        internal HasHypercube(Relationship relationship, Hypercube hypercube)
            : base(relationship)
        {
            PrimaryItem = relationship.From;
            Hypercube = hypercube;
            Compositor = relationship.Arc.Arcrole;
            Closed = relationship.Attribute("closed") == "true";
        }

        public Concept PrimaryItem { get; private set; }

        public Hypercube Hypercube { get; private set; }

        /// <summary>
        /// The arcrole: .../all or .../notAll.
        /// </summary>
        public string Compositor { get; private set; }

        public bool Closed { get; private set; }
    }

    public class HypercubeDimension : DimensionalArc
    {
        internal HypercubeDimension(Relationship relationship, Hypercube hypercube, Dimension dimension)
            : base(relationship)
        {
            Hypercube = hypercube;
            Dimension = dimension;
        }

        public Hypercube Hypercube { get; private set; }

        public Dimension Dimension { get; private set; }
    }

    public class DimensionDomain : DimensionalArc
    {
        internal DimensionDomain(Relationship relationship, Dimension dimension, Domain domain)
            : base(relationship)
        {
            Dimension = dimension;
            Domain = domain;
        }

        public Dimension Dimension { get; private set; }

        public Domain Domain { get; private set; }
    }

    public class DomainMember : DimensionalArc
    {
        internal DomainMember(Relationship relationship)
            : base(relationship)
        {
            Domain = relationship.From;
            Member = relationship.To;
            Usable = relationship.Attribute("usable") != "false";
        }

        public Concept Domain { get; private set; }

        public Concept Member { get; private set; }

        public bool Usable { get; private set; }
    }

    /// <summary>
    /// A hypercube, dimension or domain: the concept that plays that part.
    /// </summary>
    public abstract class DimensionalConcept
    {
        internal DimensionalConcept(Concept concept)
        {
            Concept = concept;
        }

        public Concept Concept { get; private set; }
    }

    public class Hypercube : DimensionalConcept
    {
        internal Hypercube(Concept concept)
            : base(concept)
        {
        }
    }

    public class Dimension : DimensionalConcept
    {
        internal Dimension(Concept concept)
            : base(concept)
        {
        }

        /// <summary>
        /// The target of its dimension-default arc, or null.
        /// </summary>
        public Concept DefaultConcept { get; internal set; }

        public string DefaultDimensionRole { get; internal set; }
    }

    public class Domain : DimensionalConcept
    {
        internal Domain(Concept concept)
            : base(concept)
        {
        }
    }

    /// <summary>
    /// The primary items that inherit a has-hypercube arc: the domain-member descendants of its
    /// primary item in its role.
    /// </summary>
    public class Inheritance : DimensionalArc
    {
        internal Inheritance(Relationship hasHypercubeArc, List<Concept> primaryItemsInherited)
            : base(hasHypercubeArc)
        {
            PrimaryItem = hasHypercubeArc.From;
            PrimaryItemsInherited = primaryItemsInherited;
        }

        public Concept PrimaryItem { get; private set; }

        public List<Concept> PrimaryItemsInherited { get; private set; }
    }
}
