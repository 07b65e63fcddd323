/*
 * Static helpers that convert between DateTime values and milliseconds since 1970-01-01 UTC,
 * format timestamps, parse numbers without throwing, and check email, phone and password text. The
 * parse helpers swallow every exception and return 0 or false, so a zero result also stands for
 * unparsable input. DbProcess relies on GetLong to turn a scalar query result into an id.
 */
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace FrimsLib
{
    internal class DataConvert
    {
        /// <summary>
        /// If parsing fails, the method returns false and dt keeps the unconverted epoch value
        /// marked Local. For example, "1000" gives 1970-01-01 00:00:01 UTC converted to local time.
        /// </summary>
        public static bool MiliSecondToLocalTime(string millisecond, out DateTime dt)
        {
            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

            long lngTime = 0;
            bool bRet = Int64.TryParse(millisecond, out lngTime);
            if (true == bRet)
            {
                dt = MiliSecondToLocalTime(lngTime);
            }
            return bRet;
        }

        public static DateTime MiliSecondToLocalTime(long millisecond)
        {
            DateTime dt1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Milliseconds become ticks at 10,000 per millisecond, so 1500 ms adds 15,000,000
            // ticks; a result outside DateTime's range makes Add throw.
            TimeSpan ts = new TimeSpan(millisecond * TimeSpan.TicksPerMillisecond);
            DateTime dt2 = (dt1.Add(ts)).ToLocalTime();
            return dt2;
        }

        public static bool MiliSecondToUtcTime(string millisecond, out DateTime dt)
        {
            dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            long lngTime = 0;
            bool bRet = Int64.TryParse(millisecond, out lngTime);
            if (true == bRet)
            {
                dt = MiliSecondToUtcTime(lngTime);
            }
            return bRet;
        }

        public static DateTime MiliSecondToUtcTime(long millisecond)
        {
            DateTime dt1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            
            TimeSpan ts = new TimeSpan(millisecond * TimeSpan.TicksPerMillisecond);
            // dt1 is already UTC, so ToUniversalTime leaves the sum unchanged and the result has
            // Kind Utc.
            DateTime dt2 = (dt1.Add(ts)).ToUniversalTime();
            return dt2;
        }

        public static string ToUtcMiliSecondString(DateTime dt)
        {
            string ms = ToUtcMiliSecondLong(dt).ToString() ?? "";
            return ms;
        }

        /// <summary>
        /// ToUniversalTime treats Local and Unspecified values as local time before the epoch is
        /// subtracted. The cast truncates toward zero, so 2.7 ms after the epoch gives 2 and 2.7 ms
        /// before gives -2.
        /// </summary>
        public static long ToUtcMiliSecondLong(DateTime dt)
        {
            DateTime dtBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            double ms = (dt.ToUniversalTime().Subtract(dtBase)).TotalMilliseconds;
            return (long)ms;
        }

        public static string NowUtcTimeString()
        {
            string ret;

            DateTime dt = DateTime.Now;
            DateTime dtUtc = dt.ToUniversalTime();

            // The format gives zero-padded year-month-day, then hour:minute:second on a 24-hour
            // clock.
            ret = dtUtc.ToString("yyyy-MM-dd HH:mm:ss");

            return ret;
        }

        public static string NowLocalTimeString()
        {
            string ret;

            // DateTime.Now already has Kind Local, so ToLocalTime returns it unchanged.
            DateTime dt = DateTime.Now;
            DateTime dtLocal = dt.ToLocalTime();

            ret = dtLocal.ToString("yyyy-MM-dd HH:mm:ss");

            return ret;
        }

        /// <summary>
        /// A value with Kind Unspecified is treated as local by ToUniversalTime here, and as UTC by
        /// ToLocalTime in GetLocalTimeString.
        /// </summary>
        public static string GetUtcTimeString(DateTime dt)
        {
            string ret = dt.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            return ret;
        }

        public static string GetLocalTimeString(DateTime dt)
        {
            string ret = dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            return ret;
        }

        public static string GetYear(DateTime dt)
        {
            string year = dt.Year.ToString() ?? "";
            return year;
        }
        /// <summary>
        /// Single-digit months are padded to two digits, so 3 gives "03" and 11 gives "11"; GetDay
        /// pads days the same way.
        /// </summary>
        public static string GetMonth(DateTime dt)
        {
            string month = dt.Month.ToString() ?? "";
            if (dt.Month < 10)
                month = "0" + dt.Month.ToString();
            return month;
        }
        public static string GetDay(DateTime dt)
        {
            string day = dt.Day.ToString() ?? "";
            if (dt.Day < 10)
                day = "0" + dt.Day.ToString();
            return day;
        }

        public static double GetDouble(object oobj)
        {
            double dbl = 0;
            try
            {
                dbl = System.Convert.ToDouble(oobj);
            }
            catch
            {
            }
            return dbl;
        }

        /// <summary>
        /// double.Parse uses the current culture's number format and throws on null. Text that does
        /// not fit that format therefore yields 0.
        /// </summary>
        public static double GetDouble(string str)
        {
            double dbl = 0;
            try
            {
                dbl = double.Parse(str);
            }
            catch
            {
            }
            return dbl;
        }

        /// <summary>
        /// Convert.ToInt64 rounds fractional values to the nearest even integer, so 2.5 gives 2 and
        /// 3.5 gives 4; out-of-range values throw and yield 0.
        /// </summary>
        public static long GetLong(object oobj)
        {
            long lng = 0;
            try
            {
                lng = System.Convert.ToInt64(oobj);
            }
            catch
            {
            }
            return lng;
        }

        public static long GetLong(string str)
        {
            long lng = 0;
            try
            {
                lng = long.Parse(str);
            }
            catch
            {
            }
            return lng;
        }

        public static int GetInt(object oobj)
        {
            int i = 0;
            try
            {
                i = System.Convert.ToInt32(oobj);
            }
            catch
            {
            }
            return i;
        }

        public static int GetInt(string str)
        {
            int i = 0;
            try
            {
                i = int.Parse(str);
            }
            catch
            {
            }
            return i;
        }

        /// <summary>
        /// Returns 0 when either string fails to parse: "5" and "7" give 12, but "5" and "x" give
        /// 0.
        /// </summary>
        public static long GetLongSum(string lng1, string lng2)
        {
            long lng = 0;
            try
            {
                lng = Int64.Parse(lng1) + Int64.Parse(lng2);
            }
            catch
            {
            }
            return lng;
        }

        /// <summary>
        /// Computes crnt - lng1 + lng2 and returns true only when that is positive. With crnt 100,
        /// lng1 50 and lng2 10 the value is 60, so true; unparsable input gives false.
        /// </summary>
        public static bool Expired(string lng1, string lng2, string crnt)
        {
            bool ret = false;
            try
            {
                long lng = Int64.Parse(crnt) - Int64.Parse(lng1) + Int64.Parse(lng2);
                if (lng > 0)
                    ret = true;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Validity means System.Net.Mail.MailAddress can parse the text; only FormatException is
        /// caught.
        /// </summary>
        public static bool IsValidEmail(string emailaddress)
        {
            try
            {
                if (string.IsNullOrEmpty(emailaddress))
                    return false;

                MailAddress ma = new MailAddress(emailaddress);
                return true;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }

        public static bool IsValidPhone(string phone)
        {
            try
            {
                if (string.IsNullOrEmpty(phone))
                    return false;

                // The pattern is unanchored, so IsMatch succeeds if ten digits in a 3-3-4 grouping
                // appear anywhere in the text, as in "(123) 456-7890" or "x1234567890y".
                string pattern = @"\(?\d{3}\)?[-\.]? *\d{3}[-\.]? *[-\.]?\d{4}";
                Regex objRegex = new Regex(pattern);
                return objRegex.IsMatch(phone);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidPassword(string pswd)
        {
            try
            {
                if (string.IsNullOrEmpty(pswd))
                    return false;
                // A password needs at least eight characters, an ASCII digit and an uppercase A–Z
                // letter, so "Abcdefg1" passes and "abcdefg1" fails.
                if (pswd.Length < 8)
                    return false;

                Regex objIntRegex = new Regex("[0-9]+");
                Regex objUpRegex = new Regex("[A-Z]+");
                Regex objLenRegex = new Regex(@".{8,}");
                return (objIntRegex.IsMatch(pswd)&&objUpRegex.IsMatch(pswd)&&objLenRegex.IsMatch(pswd));
            }
            catch
            {
                return false;
            }
        }
    }
}
