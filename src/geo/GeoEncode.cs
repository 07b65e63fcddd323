/*
 * Turns a code into an encrypted token and back, with all cipher work done by Key using one of two
 * Encode keys. SimpleEncode and SimpleDecode pass text straight through KEY64. GetEncodePro
 * appends a comma, six random digits and their digit sum, then encrypts with KEY256. Decryption
 * reverses that and returns the code only when CheckSum confirms the sum; otherwise it returns an
 * empty string. GetLessTenNumsString and GetSum build the suffix, and CheckSum mirrors GetSum on
 * the reading side.
 */
using System;
using System.Linq;
using System.Text;
using FrimsLib.ords;
using System.Data.Odbc;
using System.Data;
using System.Security.Cryptography;
using Encryption.Keys;


namespace FrimsLib.geo
{
    public class GeoEncode
    {
        public String SimpleEncode(String code)
        {
            String tmp = code;
            // Only the last eight characters are kept, e.g. "ABCDEFGHIJ" becomes "CDEFGHIJ"; a
            // null code throws here.
            if (tmp.Length > 8)
                tmp = tmp.Substring(tmp.Length - 8, 8);
            Key k = new Key();
            return k.Encryption(Encode.KEY64, tmp);
        }

        public static String SimpleDecode(String code)
        {
            Key k = new Key();
            return k.Decryption(Encode.KEY64, code);
        }

        public String GetEncodePro(String code)
        {
            String rand = GetLessTenNumsString(6);
            // Example: code "A12" with rand "403917" gives "A12,40391724", since 4+0+3+9+1+7 = 24.
            // Decryption later reads the first six digits after the comma as rand and the rest as
            // the sum.
            string tmp = code + "," + rand + GetSum(rand).ToString();
            Key k = new Key();
            // The whole combined text is encrypted, so the random digits make each token for the
            // same code different.
            return k.Encryption(Encode.KEY256, tmp);
        }

        public String GetLessTenNumsString(int count)
        {
            // Math.Max keeps the capacity from going negative; a count of zero or less returns an
            // empty string.
            StringBuilder tmp = new StringBuilder(Math.Max(count, 0));
            int data = 0;
            byte[] buf = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < count; ++i)
                {
                    do
                    {
                        rng.GetBytes(buf);
                    } while (buf[0] >= 250);
                    data = buf[0] % 10;
                    tmp.Append(data);
                }
            }
            return tmp.ToString();
        }

        public int GetSum(String code)
        {
            // Adds each character as a digit, e.g. "403917" gives 24; an empty string gives 0 and
            // any non-digit character gives -1.
            int len = code.Length;
            int sum = 0;
            for (int i = 0; i < len; ++i)
            {
                string tmp = code.Substring(i, 1);
                try
                {
                    sum += int.Parse(tmp);
                }
                catch
                {
                    return -1;
                }
            }
            return sum;
        }

        public static String Decryption(String code)
        {
            String ret = "";
            
            Key k = new Key();
            String tmp = k.Decryption(Encode.KEY256, code);
            String[] strs = tmp.Split(',');
            if (strs.Length > 1)
            {
                // At least seven characters are needed after the comma: six random digits plus one
                // or more sum digits. A shorter or missing part yields the empty string.
                if (strs[1].Length > 6)
                {
                    String c = strs[1].Substring(0, 6);
                    String s = strs[1].Substring(6);
                    int nsum = 0;
                    try
                    {
                        // A non-numeric tail, e.g. from a token not made by GetEncodePro, makes
                        // Convert.ToInt32 throw, and the empty string is returned.
                        nsum = Convert.ToInt32(s);
                    }
                    catch
                    {
                        return ret;
                    }

                    // The part before the comma is returned only when the six digits add up to the
                    // stored sum.
                    Boolean bret = CheckSum(c, nsum);
                    if (bret)
                        ret = strs[0];
                }
            }
            return ret;
        }

        public static Boolean CheckSum(String code, int in_sum)
        {
            // Same digit loop as GetSum, but any non-digit character gives false instead of -1.
            int len = code.Length;
            int sum = 0;
            for (int i = 0; i < len; ++i)
            {
                string tmp = code.Substring(i, 1);
                try
                {
                    sum += int.Parse(tmp);
                }
                catch
                {
                    return false;
                }
            }

            if (in_sum != sum)
                return false;
            return true;
        }


    }
}
