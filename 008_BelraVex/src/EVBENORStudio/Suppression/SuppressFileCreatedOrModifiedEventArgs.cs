using System;

namespace BelraVex.EVBENORStudio.Suppression
{
    /// <summary>
    /// Common base so one handler can take both the saved and the deleted suppress file events.
    /// </summary>
    public abstract class SuppressFileCreatedOrModifiedEventArgs : EventArgs
    {
        public abstract string SuppressFilePath { get; }
    }
}
