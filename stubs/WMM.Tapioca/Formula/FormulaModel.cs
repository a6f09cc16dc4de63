// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Xml.Linq;
using WMM.Tapioca.Formula.Filters;

namespace WMM.Tapioca.Formula
{
    /// <summary>
    /// A variable set resource (value or existence assertion, formula) with what its arcs bind
    /// to it; a variable-set arc is held as a VariableSet too, with To and Name.
    /// </summary>
    public class VariableSet
    {
        internal VariableSet()
        {
            FactVariables = new List<FactVariable>();
            GeneralVariables = new List<GeneralVariable>();
            Parameters = new List<Parameter>();
            GroupFilters = new List<Filter>();
            VariableSetArcs = new List<VariableSet>();
        }

        internal XElement Element { get; set; }

        public string Id { get; internal set; }

        public string Label { get; internal set; }

        public string Role { get; internal set; }

        public string AspectModel { get; internal set; }

        public string ImplicitFiltering { get; internal set; }

        public List<FactVariable> FactVariables { get; private set; }

        public List<GeneralVariable> GeneralVariables { get; private set; }

        public List<Parameter> Parameters { get; private set; }

        public Precondition Precondition { get; internal set; }

        /// <summary>
        /// The filters of its variable-set-filter arcs.
        /// </summary>
        public List<Filter> GroupFilters { get; private set; }

        public List<VariableSet> VariableSetArcs { get; private set; }

        /// <summary>
        /// For a variable-set arc: the label it goes to.
        /// </summary>
        public string To { get; internal set; }

        /// <summary>
        /// For a variable-set arc: the name it binds the variable to.
        /// </summary>
        public string Name { get; internal set; }

        public string Test { get; internal set; }

        public Message MessageSatisfied { get; internal set; }

        public Message MessageUnsatisfied { get; internal set; }
    }

    public class ValueAssertion : VariableSet
    {
    }

    public class ExistenceAssertion : VariableSet
    {
    }

    public class FormulaXBRL : VariableSet
    {
        public string Value { get; internal set; }

        public string Source { get; internal set; }
    }

    /// <summary>
    /// A consistency assertion and the formulas its arcs name.
    /// </summary>
    public class ConsistencyAssertion : VariableSet
    {
        internal ConsistencyAssertion()
        {
            FormulasXbrl = new List<FormulaXBRL>();
        }

        public string ProportionalAcceptanceRadius { get; internal set; }

        public string AbsoluteAcceptanceRadius { get; internal set; }

        public string Strict { get; internal set; }

        public List<FormulaXBRL> FormulasXbrl { get; private set; }
    }

    public class AssertionSet
    {
        internal AssertionSet()
        {
            ValueAssertions = new List<ValueAssertion>();
            ExistenceAssertions = new List<ExistenceAssertion>();
            ConsistencyAssertions = new List<ConsistencyAssertion>();
        }

        public string Label { get; internal set; }

        public List<ValueAssertion> ValueAssertions { get; private set; }

        public List<ExistenceAssertion> ExistenceAssertions { get; private set; }

        public List<ConsistencyAssertion> ConsistencyAssertions { get; private set; }
    }

    public class FactVariable
    {
        internal FactVariable()
        {
            Filters = new List<Filter>();
        }

        public string Label { get; internal set; }

        public List<Filter> Filters { get; private set; }

        public string BindAsSequence { get; internal set; }

        /// <summary>
        /// The fallback expression, null when absent.
        /// </summary>
        public string FallbackValue { get; internal set; }
    }

    public class GeneralVariable
    {
        public string Label { get; internal set; }

        public string Select { get; internal set; }

        public string BindAsSequence { get; internal set; }
    }

    public class Parameter
    {
        public string Label { get; internal set; }

        internal string Select { get; set; }
    }

    public class Precondition
    {
        public string Label { get; internal set; }

        public string Test { get; internal set; }
    }

    public class Message
    {
        public string Label { get; internal set; }

        public string Content { get; internal set; }
    }
}
