/*
 * Derives log file names and identifiers from paths and tasks, and keeps a process-wide object
 * cache. Identifiers come from a SHA-256 hash shaped into GUID text, so the same input gives the
 * same identifier in every run and a log name can be recomputed from its source path.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.Analyzer;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace BelraVex.ObmeRix
{
    public class LoggingSystemConstants
    {
        public const string logFileExtention = ".rawlog.txt";
        public const string globalId = "00000000-0000-4000-8000-000000000000";
        public const string targetId = "11111111-1111-4111-8111-111111111111";
        public const string mergeDfoId = "22222222-2222-4222-8222-222222222222";
    }
    public class LogginigSystemHelpers
    {
        public static string GetLoggerPathFrom(string path)
        {
            var id = LoggingSystemUuidManager.GetUuidFor(path);
            // For path src/a.cpp the result is src/a.cpp.<uuid>.rawlog.txt, beside the input file.
            return path + "." + id + LoggingSystemConstants.logFileExtention;
        }

        public static string GetSubloggerPathFrom(IAnalysisTask task)
        {
            var id = LoggingSystemUuidManager.GetUuidFor(task);
            return task.SourceFilePath + "." + id + LoggingSystemConstants.logFileExtention;
        }
    }

    public static class LoggingSystemCache
    {
        public static bool TryAdd(object key, object value) => _map.TryAdd(key, value);

        public static bool TryGetValue(object key, out object ret) => _map.TryGetValue(key, out ret);

        public static object GetOrAdd(object key, Func<object, object> valueFactory) => _map.GetOrAdd(key, valueFactory);

        /// <summary>
        /// Shared by every caller in the process; keys compare by their own Equals.
        /// </summary>
        private static readonly ConcurrentDictionary<object, object> _map = new ConcurrentDictionary<object, object>();
    }

    public class LoggingSystemUuidManager
    {
        public static string GetUuidFor(Project project) => GetUuidFor(project.FullPath);

        /// <summary>
        /// Without an evaluated project the key is just "::" plus the source path, so such tasks
        /// for the same file share one identifier.
        /// </summary>
        public static string GetUuidFor(IAnalysisTask task) =>
            GetUuidFor((task.Project.EvalProject != null ? task.Project.EvalProject.FullPath : string.Empty) + "::" + task.SourceFilePath);

        public static string GetUuidFor(string s) => DetermenisticFakeGuid4Factory.GetGuid(s);
    }

    public class DetermenisticMappedGuid4Factory
    {
        private static ConcurrentDictionary<string, string> _map = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Gives a random GUID per input, repeated only for the lifetime of this process.
        /// </summary>
        public static string GetGuid(string input) => _map.GetOrAdd(input, _ => Guid.NewGuid().ToString());
    }

    public class DetermenisticFakeGuid4Factory
    {
        public static string GetGuid(string input)
        {
            byte[] hash;
            using (var sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
            }
            // The first 16 hash bytes become a GUID. Its text form puts the version digit at index
            // 14 and the variant digit at index 19; these are forced to 4 and 8 so the result
            // reads as a version-4 GUID.
            var stringHash = new Guid(hash.Take(16).ToArray()).ToString().ToArray();
            stringHash[14] = '4';
            stringHash[19] = '8';
            return string.Join("", stringHash);
        }
    }
}
