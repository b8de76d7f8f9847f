/*
 * Models a translation unit with its dependency map and a warnings flag, serialized by Newtonsoft
 * under fixed property names. A unit's identity is its translation unit path alone. That path is
 * compared with the same path comparer that also keys every dependency map built by these
 * constructors.
 */
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix
{
    public sealed class DependencyUnit : IEquatable<DependencyUnit>
    {
        [JsonProperty("TranslationUnit")]
        public string TranslationUnit { get; set; }

        [JsonProperty("Dependencies")]
        public ConcurrentDictionary<string, string> Dependencies { get; set; }

        [JsonProperty("ContainsWarnings")]
        public bool ContainsWarnings { get; set; }

        [JsonConstructor]
        public DependencyUnit(string translationUnit, IDictionary<string, string> dependencies = null, bool hasWarnings = false)
        {
            TranslationUnit = translationUnit;
            // A null map becomes an empty one, so Dependencies is not null after this constructor.
            if (dependencies == null)
            {
                Dependencies = new ConcurrentDictionary<string, string>(comparer);
            }
            else
            {
                Dependencies = new ConcurrentDictionary<string, string>(dependencies, comparer);
            }
            ContainsWarnings = hasWarnings;
        }
        
        public static readonly StringComparer comparer = EnvironmentUtils.OSDependentPathComparer;
        
        /// <summary>
        /// A call with exactly two arguments binds here, because C# prefers the overload that needs
        /// no default arguments; ContainsWarnings stays false.
        /// </summary>
        public DependencyUnit(string translationUnit, IDictionary<string, string> dependencies)
        {
            TranslationUnit = translationUnit;
            Dependencies = new ConcurrentDictionary<string, string>(dependencies, comparer);
        }

        public bool Equals(DependencyUnit other)
        {
            if (this == null || other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Dependencies and ContainsWarnings play no part, so units for the same path are equal
            // whatever their contents.
            return comparer.Equals(TranslationUnit, other.TranslationUnit);
        }

        /// <summary>
        /// This uses the same comparer as Equals, so two units that are equal also hash the same.
        /// </summary>
        public override int GetHashCode()
            => comparer.GetHashCode(TranslationUnit);

        internal bool DependsOnAny(out List<string> dependencies, params string[] depsCandidates)
        {
            // Null candidates are skipped. With candidates a.h, null and b.h, and only b.h in the
            // map, the list is [b.h] and the result is true.
            dependencies = depsCandidates.Where(dc => dc is not null && Dependencies.TryGetValue(dc, out _)).ToList();
            return dependencies.Any();
        }
    }

    public sealed class DependencyData
    {
        [JsonProperty("Dependencies")]
        public ConcurrentDictionary<string, string> Dependencies;
    }
}
