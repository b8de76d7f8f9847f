/*
 * Tracks temporary files by full path and deletes them, either on demand or when the process exits
 * if ShouldCleanupOnProcessExit is set. The static constructor hooks AppDomain.ProcessExit. If
 * that hook is refused with a SecurityException, a finalizer object held in a static field runs
 * the same flag-checked cleanup instead. Bulk cleanup logs each failed deletion as info and does
 * not throw.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security;

namespace BelraVex.ObmeRix.Analyzer
{
    internal static class IntermediateFilesManager
    {
        private static readonly ConcurentSet<string> _registeredIntermediateFiles = new ConcurentSet<string>(StringComparer.Ordinal);
        private static readonly BackupFinalizer backupFinalizer;

        private sealed class BackupFinalizer
        {
            ~BackupFinalizer()
            {
                CleanupIfEnabled();
            }
        }

        /// <summary>
        /// Volatile because the exit handler or finalizer thread reads it after another thread sets
        /// it.
        /// </summary>
        private static volatile bool shouldCleanupOnProcessExit = false;

        static IntermediateFilesManager()
        {
            try
            {
                AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            }
            catch (SecurityException)
            {
                backupFinalizer = new BackupFinalizer();
                LogWarningNoThrow(
                    "ProcessExit subscription was denied. Finalizer-based cleanup will be attempted for Intermediate files deletion if enabled.");
            }
        }

        public static bool ShouldCleanupOnProcessExit
        {
            get => shouldCleanupOnProcessExit;
            set => shouldCleanupOnProcessExit = value;
        }

        public static void RegisterIntermediateFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return;

            // Stored as a full path with ordinal comparison, so two relative spellings of the same
            // file register once.
            var full = Path.GetFullPath(fileName);
            _registeredIntermediateFiles.Add(full);
        }

        private static void OnProcessExit(object sender, EventArgs e)
        {
            CleanupIfEnabled();
        }

        private static void CleanupIfEnabled()
        {
            if (ShouldCleanupOnProcessExit)
                DeleteRegisteredIntermediateFiles();
        }

        public static void DeleteRegisteredIntermediateFiles()
        {
            foreach (var file in _registeredIntermediateFiles)
                DeleteNoThrow(file);
        }

        public static Exception DeleteNoThrow(string fileName)
        {
            try
            {
                Delete(fileName);
                return null;
            }
            catch (Exception ex)
            {
                LogWarningNoThrow($"Failed to delete intermediate file '{fileName}'.");
                return ex;
            }
        }

        /// <summary>
        /// File.Delete throws when deletion fails, leaving the entry registered; Remove uses
        /// fileName as given, so it clears an entry only when fileName equals the stored full path.
        /// </summary>
        public static void Delete(string fileName)
        {
            File.Delete(fileName);
            _registeredIntermediateFiles.Remove(fileName);
        }

        private static void LogWarningNoThrow(string message)
        {
            try
            {
                EVBENORLogger.LogInfo(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
