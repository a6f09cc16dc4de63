// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System.Linq;
using log4net;
using WMM.Tapioca.Taxonomy;

namespace WMM.Tapioca.Validate
{
    /// <summary>
    /// Checks that item concepts have a period type, that only monetary items have a balance,
    /// and that role URIs are declared once.
    /// </summary>
    public class ValidateDts
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ValidateDts));

        public ValidateDts(DTS dts)
        {
            foreach (Concept concept in dts.GetAllConcepts())
            {
                if (concept.SubstitutionHead == "item" && concept.PeriodTypeString.Length == 0)
                {
                    log.Error("Concept " + concept.Name + " is an item without xbrli:periodType.");
                }
                if (concept.BalanceString.Length > 0 && !concept.IsDerivedFrom("monetaryItemType"))
                {
                    log.Error("Concept " + concept.Name + " has xbrli:balance but is not a monetary item.");
                }
            }
            foreach (var role in dts.RoleTypes.GroupBy(r => r.RoleUri).Where(g => g.Count() > 1))
            {
                log.Error("Role " + role.Key + " is declared " + role.Count() + " times.");
            }
            log.Info("DTS validated: " + dts.TaxonomySchemas.Count + " schemas, " + dts.LinkbaseDocuments.Count + " linkbases.");
        }
    }
}
