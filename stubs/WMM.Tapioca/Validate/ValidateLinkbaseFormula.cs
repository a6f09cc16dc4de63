// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Collections.Generic;
using System.Linq;
using log4net;
using Wmhelp.XPath2;
using WMM.Tapioca.Formula;

namespace WMM.Tapioca.Validate
{
    /// <summary>
    /// Checks that variable-set arcs carry a name and that each test and value expression
    /// compiles as XPath 2.0.
    /// </summary>
    public class ValidateLinkbaseFormula
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateLinkbaseFormula));

        public ValidateLinkbaseFormula(DTS dts)
        {
            DtsFormula formula = dts.DtsFormula;
            IEnumerable<VariableSet> variableSets = formula.ValueAssertions.Cast<VariableSet>().Concat(formula.ExistenceAssertions)
                .Concat(formula.ConsistencyAssertions).Concat(formula.Formulas);
            foreach (VariableSet variableSet in variableSets)
            {
                string name = variableSet.Id ?? variableSet.Label;
                foreach (VariableSet arc in variableSet.VariableSetArcs.Where(a => string.IsNullOrEmpty(a.Name)))
                {
                    log.Error(name + ": the variable-set arc to " + arc.To + " has no name.");
                }
                FormulaXBRL formulaXbrl = variableSet as FormulaXBRL;
                foreach (string expression in new[] { variableSet.Test, formulaXbrl == null ? null : formulaXbrl.Value }.Where(e => e != null))
                {
                    try
                    {
                        XPath2Expression.Compile(expression, XbrlDocument.Namespaces(variableSet.Element));
                    }
                    catch (XPath2Exception ex)
                    {
                        log.Error(name + ": the expression " + expression + " does not compile: " + ex.Message);
                    }
                }
            }
            log.Info("Formula linkbases validated: " + formula.ValueAssertions.Count + " value assertions, " + formula.Formulas.Count + " formulas.");
        }
    }
}
