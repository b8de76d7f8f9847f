/*
 * Resolves user-facing strings by name, starting from the compiled resource text and, for a fixed
 * set of names, letting a registry value replace it. Get reads the resource through reflection,
 * then, if the name is in the resource-to-registry map, looks up that entry's registry key and
 * value once and keeps the result on the entry for later calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public static class CustomResources
    {
        /// <summary>
        /// Returns null when no non-public static property named key exists on Resources, or its
        /// value is null, and the key is not mapped. A null registry result is not cached, so the
        /// next call for that key queries again.
        /// </summary>
        public static string Get(string key)
        {
            Type asm = typeof(Resources);
            var prop = asm.GetProperty(key, BindingFlags.NonPublic | BindingFlags.Static);
            string str = prop?.GetValue(null, null)?.ToString();

            if (!resourceToRegistry.ContainsKey(key))
                return str;

            var entry = resourceToRegistry[key];

            if (entry.cachedData == null)
                entry.cachedData =
                    CommonTypes.SpecificCompilation.EnvironmentUtilsSpecific.GetRegistryStringValueByKey(entry.registryKey, entry.registryValue, str);

            // An empty cached value means no override, so the resource text is returned instead;
            // the resource text is also what is passed as the third argument of the registry
            // lookup.
            return ((entry.cachedData == "") ? str : entry.cachedData);
        }

        private class ResourceToRegistryEntry
        {
            public string registryKey { get; }
            public string registryValue { get; }

            public string cachedData { get; set; }

            public ResourceToRegistryEntry(string regKey, string regVal)
            {
                registryKey = regKey;
                registryValue = regVal;
            }
        }

        /// <summary>
        /// Keys come from nameof on Resources members, so they match the property names the
        /// reflection lookup uses; the last three entries reuse the resource name as the registry
        /// value name.
        /// </summary>
        private static Dictionary<string, ResourceToRegistryEntry> resourceToRegistry =
            new Dictionary<string, ResourceToRegistryEntry>()
            {
                { nameof(Resources.RenewLicenseAddress),
                      new ResourceToRegistryEntry("LicenseMessageConfig", "RenewLicenseAddress") },
                { nameof(Resources.LicenseExpired),
                      new ResourceToRegistryEntry("LicenseMessageConfig", "RenewLicenseMessage") },
                { nameof(Resources.TimeoutRegistrationInfo),
                      new ResourceToRegistryEntry("LicenseMessageConfig", "LicenseTimeoutMessage") },

                { nameof(Resources.FeatureDeletion),
                      new ResourceToRegistryEntry("CustomMessages", "FeatureDeletionMessage") },
                { nameof(Resources.AdditionalUpdateMessage),
                      new ResourceToRegistryEntry("CustomMessages", "AdditionalUpdateMessage") },

                { nameof(Resources.InternalError),
                      new ResourceToRegistryEntry("InternalErrorConfig", "InternalErrorMessage") },
                { nameof(Resources.RequestHelpAddress),
                      new ResourceToRegistryEntry("InternalErrorConfig", "InternalErrorAddress") },
                { nameof(Resources.RequestHelpClickable),
                      new ResourceToRegistryEntry("InternalErrorConfig", "InternalErrorAddressText") },

                { nameof(Resources.HelpText),
                      new ResourceToRegistryEntry("HelpButtonConfig", nameof(Resources.HelpText)) },
                { nameof(Resources.HelpToolTip),
                      new ResourceToRegistryEntry("HelpButtonConfig", nameof(Resources.HelpToolTip)) },
                { nameof(Resources.HelpUrl),
                      new ResourceToRegistryEntry("HelpButtonConfig", nameof(Resources.HelpUrl)) }
            };
    }
}
