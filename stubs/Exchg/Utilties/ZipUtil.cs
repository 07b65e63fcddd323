// Stand-in for the maker's Exchg library: gzip of UTF-8 text, as base64.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Exchg.Utilties
{
    public class ZipUtil
    {
        public static string compress(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                    gz.Write(plain, 0, plain.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
