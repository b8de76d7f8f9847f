/*
 * Models a translation unit with its dependency map and a warnings flag, and converts arrays of
 * such units to and from JSON. Units are equal and hash by translation-unit path alone, under the
 * OS path comparer. Reading drops later units with the same path string, and writing sorts units
 * by path and dependencies by key, so output order is stable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public static class DependencyUnitExtension
    {
        /// <summary>
        /// Replaces the dependencies with a copy filled in key order; the copy uses the default
        /// comparer rather than the path comparer and enumerates in hash order, so the converter
        /// sorts the keys again as it writes them.
        /// </summary>
        public static DependencyUnit Order(this DependencyUnit unit) {

            unit.Dependencies = new ConcurrentDictionary<string, string>(unit.Dependencies.OrderBy(dep => dep.Key));
            return unit;
        }
    }

    public sealed class DependencyUnit : IEquatable<DependencyUnit>
    {
        /// <summary>
        /// Used by equality, hashing and every dependency map built in the constructors, so path
        /// case sensitivity follows the OS.
        /// </summary>
        public static readonly StringComparer comparer = EnvironmentUtils.OSDependentPathComparer;


        [JsonProperty("TranslationUnit")]
        public string TranslationUnit { get; set; }

        [JsonProperty("Dependencies")]
        public ConcurrentDictionary<string, string> Dependencies { get; set; }

        [JsonProperty("ContainsWarnings")]
        public bool ContainsWarnings { get; set; }

        /// <summary>
        /// Copies any given map into one that uses the path comparer; with no map, the unit starts
        /// empty.
        /// </summary>
        [JsonConstructor]
        public DependencyUnit(string translationUnit, IDictionary<string, string> dependencies = null,  bool hasWarnings = false)
        {
            TranslationUnit = translationUnit;
            if (dependencies == null)
                Dependencies = new ConcurrentDictionary<string, string>(comparer);
            else
                Dependencies = new ConcurrentDictionary<string, string>(dependencies, comparer);
            ContainsWarnings = hasWarnings;
        }

        /// <summary>
        /// Leaves ContainsWarnings false; a null map throws from the ConcurrentDictionary
        /// constructor.
        /// </summary>
        public DependencyUnit(string translationUnit, IDictionary<string, string> dependencies) {
            TranslationUnit = translationUnit;
            Dependencies = new ConcurrentDictionary<string, string>(dependencies, comparer);
        }

        public bool Equals(DependencyUnit other)
        {
            if (this == null || other == null)
            {
                return false;
            }
            // No == operator is defined, so this is a reference comparison.
            if (this == other)
            {
                return true;
            }

            // Dependencies and ContainsWarnings are ignored, so two units with the same path are
            // equal whatever maps they hold.
            return comparer.Equals(TranslationUnit, other.TranslationUnit);
        }

        public override int GetHashCode()
        {
            return comparer.GetHashCode(TranslationUnit);
        }

        internal bool DependsOnAny(out List<string> dependencies, params string[] depsCandidates)
        {
            // Keeps each non-null candidate found in the map under the path comparer, in candidate
            // order; e.g. ("a.h", null, "b.h") with only "a.h" present returns true with ["a.h"].
            dependencies = depsCandidates.Where(dc => dc != null && Dependencies.TryGetValue(dc, out var dep)).ToList();
            return dependencies.Any();
        }
    }

    public sealed class DependencyData
    {
        [JsonProperty("Dependencies")]
        public ConcurrentDictionary<string, string> Dependencies;
    }

    public class DependencyUnitDictionaryConverter : JsonConverter<KeyValuePair<DependencyUnit, object>[]>
    {
        public override KeyValuePair<DependencyUnit, object>[] ReadJson(JsonReader reader, Type objectType, KeyValuePair<DependencyUnit, object>[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Each array element becomes a unit paired with a null value, and only the first unit
            // for each TranslationUnit string is kept.
            return Newtonsoft.Json.Linq.JArray.Load(reader)
                                              .Select(item => new KeyValuePair<DependencyUnit, object>(item.ToObject<DependencyUnit>(), null))
                                              .ToArray()
                                              .DistinctBy(x => x.Key.TranslationUnit)
                                              .ToArray();
        }


        public override void WriteJson(JsonWriter writer, KeyValuePair<DependencyUnit, object>[] value, JsonSerializer serializer)
        {
            // Units are sorted by TranslationUnit, and Order replaces each unit's map, so writing
            // changes the units passed in; the serialized "Dependencies" property is then replaced
            // with a SortedDictionary copy.
            new Newtonsoft.Json.Linq.JArray((from v in value orderby v.Key.TranslationUnit select v.Key)
                .Select(item => new Newtonsoft.Json.Linq.JObject(Newtonsoft.Json.Linq.JObject.FromObject(item.Order()).Properties())
                {
                    // The unit's map enumerates in hash order, so its keys are sorted here.
                    ["Dependencies"] = Newtonsoft.Json.Linq.JObject.FromObject(new SortedDictionary<string, string>(item.Dependencies))
                })).WriteTo(writer);
        }

    }

}
