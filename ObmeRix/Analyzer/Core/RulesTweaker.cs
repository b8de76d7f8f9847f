/*
 * Answers whether a diagnostic customization with a given rule code, customization type and extra
 * information was supplied, by scanning the list given to the constructor.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class RulesTweaker
    {
        private List<DiagnosticCustomizationCs> _diagnosticCustomizationCs;
        public RulesTweaker(List<DiagnosticCustomizationCs> diagnosticCustomizationCs)
        {
            // The caller's list is stored, not copied, so each check sees any later additions made
            // to it.
            _diagnosticCustomizationCs = diagnosticCustomizationCs;
        }

        private bool ContainsCustomization(
            string ruleCode,
            string typeOfCustomization,
            string additionalDirectiveInformation)
        {
            // All three strings must match exactly with ordinal equality; an empty list gives
            // false and a null list throws. For example, rule "3198", "IGNORE_RETURN_VALUE" and a
            // member name must all appear together on one item.
            return _diagnosticCustomizationCs.Any(diagnosticCustomizationItem =>
                    diagnosticCustomizationItem.RuleCode == ruleCode
                && diagnosticCustomizationItem.TypeOfCustomization == typeOfCustomization
                && diagnosticCustomizationItem.AdditionalInformation == additionalDirectiveInformation
                );
        }

        public bool V3198_IsIgnoreReturnValue(string memberName)
        {
            return this.ContainsCustomization("3198", "IGNORE_RETURN_VALUE", memberName);
        }
    }
}
