// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using log4net;
using WMM.Tapioca.Instance;

namespace WMM.Tapioca.Validate
{
    /// <summary>
    /// Checks that every fact's context, and every numeric item's unit, resolve, and that the
    /// period of the context matches the concept's period type.
    /// </summary>
    public class ValidateInstance
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateInstance));

        public ValidateInstance(InstanceDocument instance)
        {
            foreach (FactItem fact in instance.Facts.OfType<FactItem>())
            {
                IXmlLineInfo line = fact.Element;
                string where = fact.Concept.Name + " (" + instance.FileName + " line " + line.LineNumber + ")";
                Context context = instance.GetContext(fact.ContextRef);
                if (context == null)
                {
                    log.Error("Fact " + where + ": context " + fact.ContextRef + " does not exist.");
                }
                else if ((fact.Concept.PeriodTypeString == "instant") != context.IsInstantPeriod)
                {
                    log.Error("Fact " + where + ": the period of context " + fact.ContextRef + " does not match period type " + fact.Concept.PeriodTypeString + ".");
                }
                if (fact.Concept.IsNumeric && !instance.UnitIds.Contains(fact.UnitRef))
                {
                    log.Error("Fact " + where + ": unit " + fact.UnitRef + " does not exist.");
                }
            }
            log.Info("Instance " + instance.FileName + " validated: " + instance.Facts.Count + " facts.");
        }
    }
}
