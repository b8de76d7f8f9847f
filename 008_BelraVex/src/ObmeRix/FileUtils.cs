/*
 * Returns a file's MD5 digest as 32 uppercase hex characters. The whole file is read into one
 * buffer and hashed, then the dashes BitConverter puts between bytes are removed.
 */
using System.Security.Cryptography;
using System;
using System.IO;

namespace BelraVex.ObmeRix
{
    // Contains all static methods.
    public class FileUtils
    {
        public static string FileHash(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                MD5 md5 = MD5.Create();
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
            }
        }
    }
}
