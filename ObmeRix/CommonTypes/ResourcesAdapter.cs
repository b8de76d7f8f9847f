/*
 * Holds a fixed product description and a key lookup that forwards to a nested stub, so every
 * lookup yields an empty string.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    public class ResourcesAdapter
    {
        /// <summary>
        /// Being const, this text is copied into callers when they compile.
        /// </summary>
        public const string AboutEVBENORStudio =
            "EVBENOR-Studio is a static code analyzer for Enterprise (C, C++, C#, Go, and Java) and Web (JS and TS) development.";

        /// <summary>
        /// Always returns an empty string, whatever the key.
        /// </summary>
        public static string Get(string key) => DummyResource.Get(key);

        private class DummyResource
        {
            public static string Get(string key) => string.Empty;
        }
    }
}
