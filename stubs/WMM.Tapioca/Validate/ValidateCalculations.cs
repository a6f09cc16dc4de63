// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using WMM.Tapioca.Instance;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;
using WMM.Tapioca.Utilities;

namespace WMM.Tapioca.Validate
{
    /// <summary>
    /// Checks each summation of the calculation networks in each context where its total is
    /// reported: the weighted sum of the contributing facts of that context against the
    /// reported value, rounded to its decimals. The findings go to CalculationMessages.html.
    /// </summary>
    public class ValidateCalculations
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateCalculations));

        public ValidateCalculations(DTS dts, bool writeReport)
        {
            HtmlReport report = new HtmlReport();
            InstanceDocument instance = report.InstanceWithFacts(dts, log);
            if (instance != null)
            {
                List<FactItem> items = instance.Facts.OfType<FactItem>().ToList();
                report.TableHeader("Network", "Summation", "Context", "Reported", "Computed", "Result");
                foreach (NetworkGraph network in dts.NetworkGraphs.Where(n => n.SummationConcepts.Count > 0))
                {
                    foreach (Summation summation in network.SummationConcepts)
                    {
                        Concept total = dts.GetConcept(summation.SummationLocator);
                        foreach (FactItem totalFact in items.Where(f => f.Concept == total))
                        {
                            decimal reported;
                            if (!TryParse(totalFact.Value, out reported))
                            {
                                continue;
                            }
                            decimal computed = 0;
                            for (int i = 0; i < summation.ContributingLocators.Count; i++)
                            {
                                Concept contributing = dts.GetConcept(summation.ContributingLocators[i]);
                                FactItem fact = items.FirstOrDefault(f => f.Concept == contributing && f.ContextRef == totalFact.ContextRef);
                                decimal value;
                                if (fact != null && TryParse(fact.Value, out value))
                                {
                                    computed += summation.Weights[i] * value;
                                }
                            }
                            bool consistent = Round(computed, totalFact.Decimals) == Round(reported, totalFact.Decimals);
                            string text = total.Name + " in context " + totalFact.ContextRef + ": reported " + reported + ", computed " + computed;
                            if (consistent)
                            {
                                log.Info("Calculation consistent: " + text);
                            }
                            else
                            {
                                log.Error("Calculation inconsistent: " + text);
                            }
                            report.Row(network.TupleNG.Item2, total.Name, totalFact.ContextRef, reported.ToString(CultureInfo.InvariantCulture),
                                computed.ToString(CultureInfo.InvariantCulture), consistent ? "consistent" : "inconsistent");
                        }
                    }
                }
                report.EndTable();
            }
            if (writeReport)
            {
                report.Write("CalculationMessages.html", "Calculation");
            }
        }

        internal static bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Rounds to the decimals attribute; INF or none leaves the value as it is.
        /// </summary>
        private static decimal Round(decimal value, string decimals)
        {
            int places;
            if (!int.TryParse(decimals, NumberStyles.Integer, CultureInfo.InvariantCulture, out places))
            {
                return value;
            }
            if (places >= 0)
            {
                return Math.Round(value, Math.Min(places, 28), MidpointRounding.AwayFromZero);
            }
            decimal scale = (decimal)Math.Pow(10, -places);
            return Math.Round(value / scale, MidpointRounding.AwayFromZero) * scale;
        }
    }
}
