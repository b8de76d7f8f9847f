using System.IO;


namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// Config switch with no value, so it is kept as one shared instance created through the
    /// private constructor.
    /// </summary>
    public class ResolveRelativePathsToCfgFileItem : ConfigItemBase
    {
        #region Constants and Fields

        private const string V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS = "V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS";

        /// <summary>
        /// Matches a whole line holding only optional whitespace, "//" and the key, so a key
        /// followed by any other text does not match.
        /// </summary>
        internal const string RegexPattern = @"^\s*\/\/\s*" + V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS + @"(?=\s*$)";

        /// <summary>
        /// Текст, с которого начинается комментарий в конфиг файле.
        /// </summary>
        internal static readonly string LineStartInEvbenorConfig = "//" + V_DEPENDENCY_CACHE_RESOLVE_RELATIVE_PATHS;

        internal static readonly ResolveRelativePathsToCfgFileItem Instance = new ResolveRelativePathsToCfgFileItem();

        /// <summary>
        /// The temp path gets a new random file name each time the type is initialised, so the
        /// value differs between process runs.
        /// </summary>
        internal static readonly RawInfo RawInfoForCliArgument = new RawInfo(
            LineStartInEvbenorConfig,
            1,
            Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        #endregion

        #region Properties and Indexers

        public override ConfigItemType TypeItem => ConfigItemType.ResolveRelativePaths;

        #endregion

        #region Constructors and Destructors

        private ResolveRelativePathsToCfgFileItem() { }

        #endregion

        #region Public Methods and Operators

        public override bool AddItemConfigHelper(ref ConfigItemBase otherItem)
        {
            // переключение не вовлекает использование других параметров для определения своего состояния и,
            // следовательно, при обработке другого такого же параметра случае тривиальной его перезаписи.
            return false;
        }

        /// <summary>
        /// Only the single Instance exists, so reference equality is enough and any two instances
        /// of this type compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ResolveRelativePathsToCfgFileItem)
                return this == obj;
            return false;
        }

        public override int GetHashCode()
        {
            // На текущий момент этот класс инстанцируемый только как единый объект, поэтому базовый метод всем
            // удовлетворяет.
            return base.GetHashCode();
        }

        public override string Dump()
        {
            return LineStartInEvbenorConfig;
        }
        #endregion
    }
}
