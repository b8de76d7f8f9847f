/*
 * Base event data that gives only the path of a suppress file.
 */
using System;

namespace BelraVex.ObmeRix.Suppression
{
    public abstract class SuppressFileCreatedOrModifiedEventArgs : EventArgs
    {
        public abstract string SuppressFilePath { get; }
    }
}
