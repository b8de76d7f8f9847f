namespace BelraVex.EVBENORStudio
{
    /// <summary>
    /// Trace logging verbosity.
    /// </summary>
    public enum TraceMode
    {
        Off,
        Information,
        Verbose
    }
}
