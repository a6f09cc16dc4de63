// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;

namespace WMM.Tapioca.Linkbase
{
    /// <summary>
    /// The arcs of one extended link name, link role, arc name and arcrole, across all linkbases.
    /// </summary>
    public class NetworkGraph
    {
        internal NetworkGraph(Tuple<string, string, string, string> tuple)
        {
            TupleNG = tuple;
            NetworkRelationships = new List<Arc>();
            SummationConcepts = new List<Summation>();
        }

        /// <summary>
        /// Extended link local name, its xlink:role, arc local name, arcrole.
        /// </summary>
        public Tuple<string, string, string, string> TupleNG { get; private set; }

        public List<Arc> NetworkRelationships { get; private set; }

        /// <summary>
        /// Calculation networks: one summation per from-locator.
        /// </summary>
        public List<Summation> SummationConcepts { get; private set; }
    }

    public class Summation
    {
        internal Summation(Locator summationLocator)
        {
            SummationLocator = summationLocator;
            ContributingLocators = new List<Locator>();
            Weights = new List<decimal>();
        }

        public Locator SummationLocator { get; private set; }

        public List<Locator> ContributingLocators { get; private set; }

        /// <summary>
        /// The weight of each contributing locator's arc, in the same order.
        /// </summary>
        internal List<decimal> Weights { get; private set; }
    }
}
