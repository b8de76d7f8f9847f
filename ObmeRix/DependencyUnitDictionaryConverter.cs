/*
 * Serializes dependency units as a JSON array of pairs; the pair values are ignored on write and
 * null on read. Writing sorts units by TranslationUnit and each unit's dependencies by key, so the
 * output order stays the same from one run to the next.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix
{
    public class DependencyUnitDictionaryConverter : JsonConverter<KeyValuePair<DependencyUnit, object>[]>
    {
        public override KeyValuePair<DependencyUnit, object>[] ReadJson(JsonReader reader, Type objectType, KeyValuePair<DependencyUnit, object>[] existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // DistinctBy keeps the first unit for each TranslationUnit and compares the strings
            // with the default comparison, not the path comparer.
            return JArray.Load(reader)
                .Select(item => new KeyValuePair<DependencyUnit, object>(item.ToObject<DependencyUnit>(), null))
                .ToArray()
                .DistinctBy((x) => x.Key.TranslationUnit)
                .ToArray();
        }

        public override void WriteJson(JsonWriter writer, KeyValuePair<DependencyUnit, object>[] value, JsonSerializer serializer)
        {
            // Order replaces the passed unit's own Dependencies map, so writing changes the units
            // being written.
            var jsonObject = new JArray(
                from k in (from v in value
                           select v.Key)
                .OrderBy((k) => k.TranslationUnit)
                 select new JObject(JObject.FromObject(k.Order()).Properties())
                 {
                     // The unit's map enumerates in hash order, so its keys are sorted here.
                     ["Dependencies"] = JObject.FromObject(new SortedDictionary<string, string>(k.Dependencies))
                 });
            jsonObject.WriteTo(writer);
        }
    }
}
