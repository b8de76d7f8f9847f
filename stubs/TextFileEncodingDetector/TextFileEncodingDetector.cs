// Stands in for KlerksSoft.TextFileEncodingDetector (outside code, not served): tells a text's encoding from
// its byte-order mark.
using System.Text;

namespace KlerksSoft
{
    public static class TextFileEncodingDetector
    {
        /// <summary>
        /// The encoding whose byte-order mark starts the bytes, with the mark's length; null (and 0)
        /// when they start with none.
        /// </summary>
        public static Encoding DetectBOMBytes(byte[] bomBytes, out int bomLength)
        {
            bomLength = 0;
            if (bomBytes == null)
                return null;
            int n = bomBytes.Length;
            if (n >= 4 && bomBytes[0] == 0xFF && bomBytes[1] == 0xFE && bomBytes[2] == 0 && bomBytes[3] == 0)
            {
                bomLength = 4;
                return Encoding.UTF32;
            }
            if (n >= 4 && bomBytes[0] == 0 && bomBytes[1] == 0 && bomBytes[2] == 0xFE && bomBytes[3] == 0xFF)
            {
                bomLength = 4;
                return new UTF32Encoding(true, true);
            }
            if (n >= 3 && bomBytes[0] == 0xEF && bomBytes[1] == 0xBB && bomBytes[2] == 0xBF)
            {
                bomLength = 3;
                return Encoding.UTF8;
            }
            if (n >= 2 && bomBytes[0] == 0xFF && bomBytes[1] == 0xFE)
            {
                bomLength = 2;
                return Encoding.Unicode;
            }
            if (n >= 2 && bomBytes[0] == 0xFE && bomBytes[1] == 0xFF)
            {
                bomLength = 2;
                return Encoding.BigEndianUnicode;
            }
            return null;
        }
    }
}
