/*
 * Internal list of operating system families: Windows, Linux and OSX.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    internal enum OSFamily
    {
        Windows,
        Linux,
        OSX
    }
}
