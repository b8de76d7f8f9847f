/*
 * Points to a user annotations file for C# named on a V_PVS_ANNOTATIONS line, and records which
 * kind of config file it came from. One constructor builds a normal item; the other also records
 * an error message. Equality and hashing use only the path and the config type. Dump always labels
 * the language csharp, whatever language the original line named.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public class UserAnnotationsItem : ConfigItemBase
    {
        public readonly PVSRulesConfig.PVSConfigType TypePVSConfig;

        /// <summary>
        /// An example line is //V_PVS_ANNOTATIONS, language:csharp, path:a.json. Both groups are
        /// greedy, so the language group extends up to the last ", path:" on the line, and the path
        /// runs to the end of the line.
        /// </summary>
        public static readonly string UserAnnotationsPattern = @"//" + V_PVS_ANNOTATIONS + @"\s*,\s*language:(?<" + LangGroup + @">.+)\s*,\s*path:(?<" + PathGroup + @">.+)$";
        public string PathToAnnotations { get; }

        private const string V_PVS_ANNOTATIONS = "V_PVS_ANNOTATIONS";
        public const string PathGroup = "PathToAnnotations";
        public const string LangGroup = "Language";        

        public override ConfigItemType TypeItem { get { return ConfigItemType.UserAnnotationsCS; } }

        public string ErrorMessage { get; set; }

        public UserAnnotationsItem(string pathToAnnotations, PVSRulesConfig.PVSConfigType typePVSConfig)
        {
            PathToAnnotations = pathToAnnotations;
            TypePVSConfig = typePVSConfig;
            RuleCode = UserAnnotationsPattern;
        }

        /// <summary>
        /// This constructor stores ErrorMessage and leaves RuleCode unassigned.
        /// </summary>
        public UserAnnotationsItem(string pathToAnnotations, PVSRulesConfig.PVSConfigType typePVSConfig, string errorMessage)
        {
            PathToAnnotations = pathToAnnotations;
            TypePVSConfig = typePVSConfig;
            ErrorMessage = errorMessage;
        }

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            return false;
        }

        public override bool Equals(object obj)
        {
            var item = obj as UserAnnotationsItem;
            // Uses string ==, so two null paths compare equal without throwing. ErrorMessage is
            // ignored.
            return item != null && item.PathToAnnotations == this.PathToAnnotations && item.TypePVSConfig == this.TypePVSConfig;
        }

        public override int GetHashCode()
        {
            // A null path hashes as 0, which stays consistent with the null-tolerant Equals.
            return (PathToAnnotations?.GetHashCode() ?? 0) ^ TypePVSConfig.GetHashCode();
        }

        public override string Dump()
        {
            if (PathToAnnotations == null)
            {
                // An empty string is written for an item that has no path.
                return "";
            }

            return ("//" + V_PVS_ANNOTATIONS + ", language:csharp" + ", path:" + PathToAnnotations);
        }
    }
}
