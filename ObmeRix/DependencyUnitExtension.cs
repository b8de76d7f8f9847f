using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Concurrent;
using System.Linq;
using LoggingSystem;
using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix
{
    public static class DependencyUnitExtension
    {
        /// <summary>
        /// Replaces Dependencies with a copy filled in key order. The new map uses the default
        /// comparer, not the OS path comparer, and enumerates in hash order, so the converter sorts
        /// the keys again as it writes them.
        /// </summary>
        public static DependencyUnit Order(this DependencyUnit unit)
        {
            unit.Dependencies = new ConcurrentDictionary<string, string>(from dep in unit.Dependencies orderby dep.Key select dep);
            return unit;
        }
    }
}
