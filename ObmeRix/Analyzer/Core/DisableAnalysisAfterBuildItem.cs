/*
 * Represents the DISABLE_ANALYSIS_AFTER_BUILD marker as a boolean flag fixed at construction, with
 * the marker text as its RuleCode. Dump writes the bare marker only while the flag is true, so an
 * item holding false adds nothing to the written config.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class DisableAnalysisAfterBuildItem : ConfigItemBase
    {
        public const string DisableAnalysisAfterBuildPattern = "//DISABLE_ANALYSIS_AFTER_BUILD";
        public override ConfigItemType TypeItem { get { return ConfigItemType.DisableAnalysisAfterBuild; } }
        public bool DisableAnalysisAfterBuild { get; }

        public DisableAnalysisAfterBuildItem(bool disable)
        {
            DisableAnalysisAfterBuild = disable;
            RuleCode = DisableAnalysisAfterBuildPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as DisableAnalysisAfterBuildItem;
            if (item == null) return false;

            // Если адреса равны, то вернём равенство.
            if (ReferenceEquals(this, obj))
                return true;

            // Equality depends only on the flag; RuleCode is the same for every instance.
            return this.DisableAnalysisAfterBuild == item.DisableAnalysisAfterBuild;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string Dump()
        {
            // The text form has no way to state false, so a false item writes an empty string
            // instead of a negated marker.
            if (!DisableAnalysisAfterBuild)
            {
                return "";
            }
            
            return DisableAnalysisAfterBuildPattern;
        }
    }
}
