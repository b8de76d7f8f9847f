/*
 * Event arguments that carry the path of a suppress file, with one concrete type for a modified
 * file that was saved and one for an existing file that was deleted. Handlers can read the path
 * through the shared abstract base without knowing which case occurred.
 */
using System;

namespace BelraVex.ObmeRix.Suppression
{
    public abstract class SuppressFileCreatedOrModifiedEventArgs: EventArgs
    {
        public abstract string SuppressFilePath { get; }
    }

    public class ModifiedSuppressFileSavedEventArgs: SuppressFileCreatedOrModifiedEventArgs
    {
        private readonly string _suppressFilePath;

        public ModifiedSuppressFileSavedEventArgs(string suppressFilePath)
		{
            _suppressFilePath = suppressFilePath;
		}

        public override string SuppressFilePath => _suppressFilePath;
    }

    public class ExistsSuppressFileDeletedEventArgs : SuppressFileCreatedOrModifiedEventArgs
    {
        private readonly string _suppressFilePath;

        public ExistsSuppressFileDeletedEventArgs(string suppressFilePath)
		{
            _suppressFilePath = suppressFilePath;
		}

        public override string SuppressFilePath => _suppressFilePath;
    }
}
