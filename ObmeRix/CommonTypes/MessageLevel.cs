namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// The level of a message as the report's Level column holds it: 0 for the analyzer's own
    /// failures, 1 to 3 for high, medium and low certainty warnings.
    /// </summary>
    public enum MessageLevel : uint
    {
        General = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3
    }
}
