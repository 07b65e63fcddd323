// Stand-in for the maker's Exchg library: random digit strings (tokens).
using System;
using System.Security.Cryptography;

namespace Exchg.Utilties
{
    public class RandomNumber
    {
        public string GetLessTenNumsString(int count)
        {
            byte[] bytes = new byte[count];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            char[] digits = new char[count];
            for (int i = 0; i < count; i++)
                digits[i] = (char)('0' + bytes[i] % 10);
            return new string(digits);
        }
    }
}
