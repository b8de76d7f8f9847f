/*
 * Whether to save a modified log: ask each time (zero, the default), yes or no.
 */
namespace BelraVex.ObmeRix
{
    public enum SaveModifiedLogStates
    {
        Ask_Always = 0,
        Yes = 1,
        No = 2
    }
}
