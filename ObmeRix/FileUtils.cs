/*
 * Returns the MD5 of a file's contents as uppercase hexadecimal with no separators.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BelraVex.ObmeRix
{
    public class FileUtils
    {
        public static string FileHash(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                using (var md5 = MD5.Create())
                {
                    // The whole file is read into one buffer whose length is cast to int.
                    var data = new byte[stream.Length];
                    stream.Read(data, 0, (int) stream.Length);
                    var hashCode = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
                    return hashCode;
                }
            }
        }
    }
}
