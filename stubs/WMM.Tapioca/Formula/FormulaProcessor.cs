// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Wmhelp.XPath2;
using WMM.Tapioca.Formula.Filters;
using WMM.Tapioca.Instance;
using WMM.Tapioca.Utilities;
using WMM.Tapioca.Validate;

namespace WMM.Tapioca.Formula
{
    /// <summary>
    /// Evaluates the assertions and formulas of the DTS against its instance's facts and writes
    /// FormulaMessages.html. Each fact variable binds the facts its concept-name filters select;
    /// the facts are grouped by context, and the expressions are evaluated with XPath2.
    /// </summary>
    public class FormulaProcessor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FormulaProcessor));

        public FormulaProcessor(DTS dts, bool writeReport)
        {
            HtmlReport report = new HtmlReport();
            InstanceDocument instance = report.InstanceWithFacts(dts, log);
            if (instance != null)
            {
                DtsFormula formula = dts.DtsFormula;
                foreach (ValueAssertion assertion in formula.ValueAssertions)
                {
                    Run(report, "Value assertion", assertion, instance);
                }
                foreach (ExistenceAssertion assertion in formula.ExistenceAssertions)
                {
                    int count = Evaluations(assertion, instance).Count;
                    Log(count > 0, "Existence assertion " + Name(assertion) + ": " + count + " evaluations, " + (count > 0 ? "satisfied" : "not satisfied"));
                    report.Heading("Existence assertion " + Name(assertion));
                    report.Paragraph(count + " evaluations: " + (count > 0 ? "satisfied. " + Content(assertion.MessageSatisfied) : "not satisfied. " + Content(assertion.MessageUnsatisfied)));
                }
                foreach (FormulaXBRL formulaXbrl in formula.Formulas)
                {
                    report.Heading("Formula " + Name(formulaXbrl));
                    report.TableHeader("Context", "Variables", "Value");
                    foreach (Evaluation evaluation in Evaluations(formulaXbrl, instance))
                    {
                        report.Row(evaluation.Context, evaluation.ToString(), Format(Evaluate(formulaXbrl.Value, formulaXbrl.Element, evaluation.Bindings)));
                    }
                    report.EndTable();
                }
                foreach (ConsistencyAssertion assertion in formula.ConsistencyAssertions)
                {
                    RunConsistency(report, assertion, instance);
                }
            }
            if (writeReport)
            {
                report.Write("FormulaMessages.html", "Formula");
            }
        }

        private static void Run(HtmlReport report, string kind, VariableSet assertion, InstanceDocument instance)
        {
            int satisfied = 0;
            int unsatisfied = 0;
            report.Heading(kind + " " + Name(assertion) + ": " + assertion.Test);
            report.TableHeader("Context", "Variables", "Result", "Message");
            foreach (Evaluation evaluation in Evaluations(assertion, instance))
            {
                object result = Evaluate(assertion.Test, assertion.Element, evaluation.Bindings);
                bool ok = result is bool && (bool)result;
                if (ok)
                {
                    satisfied++;
                }
                else
                {
                    unsatisfied++;
                }
                string message = ok ? Content(assertion.MessageSatisfied) : Content(assertion.MessageUnsatisfied);
                Log(ok, kind + " " + Name(assertion) + " in context " + evaluation.Context + ": " + (ok ? "satisfied" : "not satisfied") + " " + message);
                report.Row(evaluation.Context, evaluation.ToString(), ok ? "satisfied" : "not satisfied", message);
            }
            report.EndTable();
            report.Paragraph("Satisfied: " + satisfied + ", not satisfied: " + unsatisfied);
        }

        /// <summary>
        /// Each formula's value against the fact of its source variable, within the acceptance
        /// radius.
        /// </summary>
        private static void RunConsistency(HtmlReport report, ConsistencyAssertion assertion, InstanceDocument instance)
        {
            decimal absolute = Radius(assertion.AbsoluteAcceptanceRadius);
            decimal proportional = Radius(assertion.ProportionalAcceptanceRadius);
            report.Heading("Consistency assertion " + Name(assertion));
            report.TableHeader("Formula", "Context", "Value", "Source", "Result");
            foreach (FormulaXBRL formula in assertion.FormulasXbrl)
            {
                XmlQualifiedName source = formula.Source == null ? null : QName(formula.Source.TrimStart('$'), formula.Element);
                foreach (Evaluation evaluation in Evaluations(formula, instance))
                {
                    object value = Evaluate(formula.Value, formula.Element, evaluation.Bindings);
                    object sourceValue;
                    if (source == null || !evaluation.Bindings.TryGetValue(source, out sourceValue) || !(sourceValue is decimal) || !(value is decimal))
                    {
                        continue;
                    }
                    decimal radius = Math.Max(absolute, proportional * Math.Abs((decimal)sourceValue));
                    bool consistent = Math.Abs((decimal)value - (decimal)sourceValue) <= radius;
                    Log(consistent, "Consistency assertion " + Name(assertion) + " in context " + evaluation.Context + ": formula " + Format(value) + ", fact " + Format(sourceValue));
                    report.Row(formula.Label, evaluation.Context, Format(value), Format(sourceValue), consistent ? "consistent" : "inconsistent");
                }
            }
            report.EndTable();
        }

        /// <summary>
        /// One evaluation per context in which every fact variable binds a fact or has a fallback.
        /// </summary>
        private static List<Evaluation> Evaluations(VariableSet variableSet, InstanceDocument instance)
        {
            List<FactItem> items = instance.Facts.OfType<FactItem>().ToList();
            Dictionary<XmlQualifiedName, object> parameters = new Dictionary<XmlQualifiedName, object>();
            List<Tuple<XmlQualifiedName, FactVariable, List<FactItem>>> variables = new List<Tuple<XmlQualifiedName, FactVariable, List<FactItem>>>();
            foreach (VariableSet arc in variableSet.VariableSetArcs)
            {
                XmlQualifiedName name = QName(arc.Name ?? string.Empty, variableSet.Element);
                FactVariable factVariable = variableSet.FactVariables.FirstOrDefault(v => v.Label == arc.To);
                Parameter parameter = variableSet.Parameters.FirstOrDefault(p => p.Label == arc.To);
                if (factVariable != null)
                {
                    List<ConceptNameFilter> filters = factVariable.Filters.OfType<ConceptNameFilter>().ToList();
                    // Only concept-name filters narrow the facts here, and a fact must pass each
                    // of them. The XBRL Formula specification applies every filter of a fact
                    // variable, as well as the variable set's group filters. In this stub,
                    // dimension, period, general and the other filters change nothing. A fact
                    // variable with no concept-name filter binds every item fact.
                    variables.Add(Tuple.Create(name, factVariable, items.Where(f => filters.All(c => c.ConceptNames.Contains(f.Concept.SchemaElement.QualifiedName))).ToList()));
                }
                else if (parameter != null && parameter.Select != null)
                {
                    parameters[name] = Evaluate(parameter.Select, variableSet.Element, parameters);
                }
            }
            List<Evaluation> evaluations = new List<Evaluation>();
            foreach (string context in variables.SelectMany(v => v.Item3).Select(f => f.ContextRef).Distinct())
            {
                Evaluation evaluation = new Evaluation(context, new Dictionary<XmlQualifiedName, object>(parameters));
                foreach (Tuple<XmlQualifiedName, FactVariable, List<FactItem>> variable in variables)
                {
                    // Only the first fact in the context is bound, so two facts that pass the
                    // filters in one context still give a single evaluation. Under the XBRL
                    // Formula specification, each qualifying fact starts its own evaluation.
                    FactItem fact = variable.Item3.FirstOrDefault(f => f.ContextRef == context);
                    if (fact != null)
                    {
                        decimal number;
                        evaluation.Bindings[variable.Item1] = ValidateCalculations.TryParse(fact.Value, out number) ? (object)number : fact.Value;
                    }
                    else if (variable.Item2.FallbackValue != null)
                    {
                        evaluation.Bindings[variable.Item1] = Evaluate(variable.Item2.FallbackValue, variableSet.Element, evaluation.Bindings);
                    }
                    else
                    {
                        evaluation = null;
                        break;
                    }
                }
                if (evaluation != null)
                {
                    evaluations.Add(evaluation);
                }
            }
            return evaluations;
        }

        /// <summary>
        /// Evaluates an XPath 2.0 expression with the prefixes in scope at the element.
        /// </summary>
        internal static object Evaluate(string expression, XElement element, IDictionary<XmlQualifiedName, object> bindings)
        {
            try
            {
                return XPath2Expression.Compile(expression, XbrlDocument.Namespaces(element)).Evaluate(null, bindings);
            }
            catch (XPath2Exception ex)
            {
                log.Error("Expression " + expression + ": " + ex.Message);
                return null;
            }
        }

        private static XmlQualifiedName QName(string name, XElement scope)
        {
            int colon = name.IndexOf(':');
            if (colon < 0)
            {
                return new XmlQualifiedName(name);
            }
            XNamespace ns = scope.GetNamespaceOfPrefix(name.Substring(0, colon));
            return new XmlQualifiedName(name.Substring(colon + 1), ns == null ? string.Empty : ns.NamespaceName);
        }

        private static decimal Radius(string radius)
        {
            decimal value;
            return radius != null && ValidateCalculations.TryParse(radius, out value) ? value : 0;
        }

        private static string Name(VariableSet variableSet)
        {
            return variableSet.Id ?? variableSet.Label;
        }

        private static string Content(Message message)
        {
            return message == null ? string.Empty : message.Content.Trim();
        }

        private static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void Log(bool ok, string text)
        {
            if (ok)
            {
                log.Info(text);
            }
            else
            {
                log.Error(text);
            }
        }

        private class Evaluation
        {
            internal Evaluation(string context, Dictionary<XmlQualifiedName, object> bindings)
            {
                Context = context;
                Bindings = bindings;
            }

            internal string Context { get; private set; }

            internal Dictionary<XmlQualifiedName, object> Bindings { get; private set; }

            public override string ToString()
            {
                return string.Join(", ", Bindings.Select(b => "$" + b.Key.Name + " = " + Format(b.Value)));
            }
        }
    }
}
