/*
 * A stateless marker for the EXECUTE_CUSTOM_BUILD_COMMANDS line. Its presence is the whole
 * setting, so Dump always writes the marker.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class ExecuteCustomBuildCommandsItem : ConfigItemBase
    {
        public const string ExecuteCustomBuildCommandsPattern = "//EXECUTE_CUSTOM_BUILD_COMMANDS";

        public override ConfigItemType TypeItem { get { return ConfigItemType.ExecuteCustomBuildCommands; } }

        public ExecuteCustomBuildCommandsItem()
        {
            RuleCode = ExecuteCustomBuildCommandsPattern;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            // With no state, any instance of this type, or of a derived type, equals any other.
            return obj is ExecuteCustomBuildCommandsItem;
        }

        public override int GetHashCode()
        {
            // One hash for the whole type, which matches that equality.
            return typeof(ExecuteCustomBuildCommandsItem).GetHashCode();
        }

        public override string Dump()
        {
            return ExecuteCustomBuildCommandsPattern;
        }
    }
}
