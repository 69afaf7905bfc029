/*
 * Reads a whole stream into a byte array, starting from its beginning.
 */
using System.IO;

namespace BolsaSanidadCV.Helpers
{
    public static class StreamExtensions
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            // Rewinding requires a seekable stream with a known length; Read may return fewer
            // bytes than asked, so the loop repeats until the buffer is full.
            stream.Position = 0;
            byte[] buffer = new byte[stream.Length];
            int totalBytesCopied = 0;
            while (totalBytesCopied < stream.Length)
                totalBytesCopied += stream.Read(buffer, totalBytesCopied, System.Convert.ToInt32(stream.Length) - totalBytesCopied);
            return buffer;
        }
    }
}
