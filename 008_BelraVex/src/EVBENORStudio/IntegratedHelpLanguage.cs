/*
 * Selects a help language. English is zero, so it is the default.
 */
namespace BelraVex.ObmeRix
{
    public enum IntegratedHelpLanguage
    {
        English = 0,
        Russian = 1,
    }
}
