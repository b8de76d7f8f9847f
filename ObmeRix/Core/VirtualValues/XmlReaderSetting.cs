/*
 * Names for three XML reader settings, with explicit values 0 through 2.
 */
using System.Xml;


namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public enum XmlReaderSetting
    {
        DTDProcessing = 0,
        MaxExternalEntitiesChars = 1,
        XmlResolver = 2
    }
}
