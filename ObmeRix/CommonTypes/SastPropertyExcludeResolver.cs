/*
 * Contract resolver for writing reports: it wraps the value provider of every property named Line
 * or EndLine so a stored 0 is written as 1. Matching is by member name on any type, and other
 * properties and reading are left unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BelraVex.ObmeRix.CommonTypes {
    internal class SastPropertyExcludeResolver : DefaultContractResolver {
        protected override JsonProperty CreateProperty(
            System.Reflection.MemberInfo member,
            MemberSerialization memberSerialization) {
            var jsonProperty = base.CreateProperty(member, memberSerialization);
            if (member.Name.Equals("EndLine") || member.Name.Equals("Line")) {
                jsonProperty.ValueProvider = new LineDefaultValueProvider(jsonProperty.ValueProvider);
            }

            return jsonProperty;
        }

        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type,
            MemberSerialization memberSerialization) {
            // Returns the base list as a new List.
            return base.CreateProperties(type, memberSerialization).ToList();
        }
    }

    /// <summary>
    /// GetValue turns an int 0 into 1 and returns other values as they are, or 0 when the
    /// underlying value is null; e.g. Line = 0 is written as 1, Line = 7 as 7. SetValue passes
    /// through, so reading keeps stored values.
    /// </summary>
    internal class LineDefaultValueProvider : IValueProvider {
        private readonly IValueProvider provider;
        private readonly int defaultValue = 1;

        public LineDefaultValueProvider(IValueProvider provider) {
            this.provider = provider;
        }

        public object GetValue(object target) {
            if (provider.GetValue(target) is int value && value == 0) {
                return defaultValue;
            }

            return provider.GetValue(target) ?? 0;
        }

        public void SetValue(object target, object value) {
            provider.SetValue(target, value);
        }
    }
}
