/*
 * Event data for a deleted suppress file. It stores the path given at construction and returns it
 * unchanged, with no check on its value.
 */
namespace BelraVex.ObmeRix.Suppression
{
    public class ExistsSuppressFileDeletedEventArgs : SuppressFileCreatedOrModifiedEventArgs
    {
        private readonly string _suppressFilePath;

        public ExistsSuppressFileDeletedEventArgs(string suppressFilePath)
        {
            _suppressFilePath = suppressFilePath;
        }

        public override string SuppressFilePath
        {
            get { return _suppressFilePath; }
        }
    }
}
