/*
 * Trace verbosity from Off through Information to Verbose. Off is the default.
 */
namespace BelraVex.ObmeRix
{
    public enum TraceMode
    {
        Off,
        Information,
        Verbose
    }
}
