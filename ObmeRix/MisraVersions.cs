namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The MISRA C standard the MISRA rules check against (the year of its edition); the command
    /// line takes it as a number, 0 for the default.
    /// </summary>
    public enum MisraCVersion
    {
        MisraC2012 = 2012,
        MisraC2023 = 2023
    }

    /// <summary>
    /// The MISRA C++ standard the MISRA rules check against (the year of its edition).
    /// </summary>
    public enum MisraCppVersion
    {
        MisraCpp2008 = 2008,
        MisraCpp2023 = 2023
    }
}
