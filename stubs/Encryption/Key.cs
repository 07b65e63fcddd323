// Stand-in for the maker's Encryption library: a symmetric cipher (AES with an HMAC check) with one
// key per key length, giving printable hex text. Decryption of text it did not make returns "".
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Keys
{
    public class Key
    {
        static byte[] Secret(int keyLen, string use)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("frims-standin/" + use + "/" + keyLen));
        }

        static byte[] Tag(int keyLen, byte[] data)
        {
            using (HMACSHA256 mac = new HMACSHA256(Secret(keyLen, "mac")))
                return mac.ComputeHash(data).Take(16).ToArray();
        }

        public string Encryption(int keyLen, string input)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Secret(keyLen, "aes");
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(input ?? "");
                byte[] body = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray();
                return BitConverter.ToString(body.Concat(Tag(keyLen, body)).ToArray()).Replace("-", "");
            }
        }

        public string Decryption(int keyLen, string input)
        {
            try
            {
                if (input == null || input.Length < 96 || input.Length % 2 != 0)
                    return "";
                byte[] all = Enumerable.Range(0, input.Length / 2).Select(i => Convert.ToByte(input.Substring(i * 2, 2), 16)).ToArray();
                byte[] body = all.Take(all.Length - 16).ToArray();
                if (!Tag(keyLen, body).SequenceEqual(all.Skip(all.Length - 16)))
                    return "";
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Secret(keyLen, "aes");
                    aes.IV = body.Take(16).ToArray();
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(body, 16, body.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
