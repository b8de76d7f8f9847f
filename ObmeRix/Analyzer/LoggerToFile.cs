/*
 * Lazily opens a text log file and hands out its writer. One constructor takes a directory
 * supplier and a name prefix, and the file name is generated on first use. The other takes an
 * explicit path, validates it, and reports the result through isValidPath. Creation runs under
 * _locker, and a handled creation failure is remembered, so later calls get a null writer instead
 * of retrying.
 */
using System;
using System.IO;
using System.Security;

namespace BelraVex.ObmeRix.Analyzer
{
    public class LoggerToFile: IDisposable
    {
        /// <summary>
        /// Volatile so the unlocked null checks in GetFileStream and Initialization see a writer
        /// published under the lock.
        /// </summary>
        protected volatile StreamWriter _fileStream;
        protected string _logFilePath;
        protected string _fileNamePrefix;
        protected Func<string> _directoryNameFunc;
        /// <summary>
        /// Set only for the four handled exception types; once true, Initialization returns at once
        /// and the writer stays null.
        /// </summary>
        protected bool _didLogFileCreationExceptionOccur;
        protected readonly object _locker = new object();

        public LoggerToFile(Func<string> directoryNameFunc, string fileNamePrefix)
        {
            _directoryNameFunc = directoryNameFunc;
            _fileNamePrefix = fileNamePrefix;
        }

        /// <summary>
        /// On failed validation, _logFilePath stays null and no directory supplier is set, so first
        /// use later creates a file in the temp directory with the default prefix.
        /// </summary>
        public LoggerToFile(string filePath, out bool isValidPath)
        {
            
            if (IsValidPath(filePath))
            {
                isValidPath = true;
                _logFilePath = filePath;
            }
            else
            {
                isValidPath = false;
            }
        }

        /// <summary>
        /// A bare name such as "log.txt" has an empty directory part and is accepted relative to
        /// the current directory. A path ending in a separator is rejected for its empty file name.
        /// Each failure is reported through EVBENORLogger, and exceptions from malformed paths
        /// become a false result.
        /// </summary>
        bool IsValidPath(string filePath)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(filePath))
                {
                    EVBENORLogger.LogError(Resources.EmptyPathToLogs);
                    return false;
                }

                string directoryNameForTest = Path.GetDirectoryName(filePath);
                if (directoryNameForTest != String.Empty &&
                    !Directory.Exists(directoryNameForTest))
                {
                    EVBENORLogger.LogError(Resources.LoggingDirectoryNotExist, directoryNameForTest);
                    return false;
                }

                if (String.IsNullOrWhiteSpace(Path.GetFileName(filePath)))
                {
                    EVBENORLogger.LogError(Resources.EmptyFileNameForLogs);
                    return false;
                }
            }
            catch (Exception ex)
            {
                EVBENORLogger.LogError(Resources.InvalidPathError, ex.Message);
                return false;
            }

            return true;
        }

        void Initialization()
        {
            // Double-checked locking: the outer test skips the lock once a writer exists, and the
            // inner test stops a second thread from creating another file.
            if (_fileStream == null)
            {
                lock (_locker)
                {
                    if (_didLogFileCreationExceptionOccur)
                        return;

                    if (_fileStream == null)
                    {
                        string directoryName = null;
                        try
                        {
                            if (_logFilePath == null)
                            {
                                if (_directoryNameFunc == null)
                                    _directoryNameFunc = Path.GetTempPath;
                                directoryName = _directoryNameFunc();

                                // A missing directory returned by the supplier is created together
                                // with any missing parents.
                                if (!Directory.Exists(directoryName))
                                    Directory.CreateDirectory(directoryName);

                                if (_fileNamePrefix == null)
                                    _fileNamePrefix = "EVBENOR-Studio";

                                // To avoid appearance several logs with the same name -
                                // loop will brute different guids until unique file name will be found
                                do
                                {
                                    _logFilePath = Path.Combine(directoryName,
                                        $"{_fileNamePrefix}_{DateTime.Now:yyyy_MM_dd__HH_mm_ss}__{Guid.NewGuid()}.txt");
                                }
                                while (File.Exists(_logFilePath));
                            }

                            // AutoFlush pushes each write through to the file right away instead
                            // of holding it in the buffer.
                            _fileStream = File.CreateText(_logFilePath);
                            _fileStream.AutoFlush = true;
                        }
                        catch (Exception ex)
                        {
                            // _logFilePath can still be null here when the failure came from the
                            // directory supplier or directory creation.
                            string logDirectoryPath = Path.GetDirectoryName(_logFilePath);
                            string exceptionMessage;
                            // Only these four types become a reported message; any other exception
                            // propagates and leaves the flag false, so the next call tries again.
                            switch (ex)
                            {
                                case SecurityException _:
                                    exceptionMessage = String.Format(Resources.ExceptionDuringFileStreamCreationForLogging_SecurityException, logDirectoryPath);
                                    break;

                                case UnauthorizedAccessException _:
                                    exceptionMessage = String.Format(Resources.ExceptionDuringFileStreamCreationForLogging_UnauthorizedAccessException, _logFilePath);
                                    break;

                                case DirectoryNotFoundException _:
                                    exceptionMessage = String.Format(Resources.ExceptionDuringFileStreamCreationForLogging_DirectoryNotFoundException, logDirectoryPath);
                                    break;

                                case PathTooLongException _:
                                    exceptionMessage = String.Format(Resources.ExceptionDuringFileStreamCreationForLogging_PathTooLongException, _logFilePath);
                                    break;
                                
                                default:
                                    throw;
                            }

                            _didLogFileCreationExceptionOccur = true;
                            EVBENORLogger.LogUniqueError(exceptionMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null after a handled creation failure; callers must check for it.
        /// </summary>
        protected TextWriter GetFileStream()
        {
            if (_fileStream == null)
                Initialization();
            return _fileStream;
        }

        /// <summary>
        /// Returns true when the writer is null, since nothing was written and nothing threw; false
        /// only when WriteLine itself fails.
        /// </summary>
        public bool TryLogMessageToFile(string messageToFile, out string exceptionMessage)
        {
            exceptionMessage = "";
            TextWriter fileStream = GetFileStream();
            try
            {
                fileStream?.WriteLine(messageToFile);
            }
            catch (Exception ex)
            {
                exceptionMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no path known yet, this creates the log file, so merely asking for the path has
        /// that side effect.
        /// </summary>
        public string GetLogFilePath()
        {
            if (String.IsNullOrEmpty(_logFilePath))
                Initialization();
            return Path.GetFullPath(_logFilePath);
        }

        /// <summary>
        /// Closes the writer but leaves the field set, so a later GetFileStream returns the closed
        /// writer rather than reopening the file.
        /// </summary>
        public void Dispose()
        {
            if (_fileStream != null)
                _fileStream.Close();
        }
    }
}
