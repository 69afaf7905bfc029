/*
 * Compress returns the MD5 hash of the string's UTF-8 bytes as 32 lowercase hex characters. It is
 * a fixed-length digest, not reversible compression, and equal inputs always give equal output.
 */
using System.Security.Cryptography;
using System.Text;

namespace BolsaSanidadCV.Helpers
{
    public static class StringCompression
    {
        public static string Compress(string uncompressedString)
        {
            StringBuilder sb = new StringBuilder();

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                byte[] bytes = md5.ComputeHash(new UTF8Encoding().GetBytes(uncompressedString));
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Post and Reply rely on this to turn titles into fixed-length table keys.
                    sb.Append(bytes[i].ToString("x2"));
                }
            }
            return sb.ToString();
        }
    }
}
