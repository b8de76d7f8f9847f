/*
 * Path transformation direction: toRelative is 0 and toAbsolute is 1.
 */
using System.Resources;
using CommonTypes = BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    public enum TransformationMode
    {
        toRelative = 0,
        toAbsolute = 1
    }
}
