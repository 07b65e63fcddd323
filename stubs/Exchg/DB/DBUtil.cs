// Stand-in for the maker's Exchg library: the driver's token check, and the SQL and JSON helpers
// the Exchg.DB classes share (parameterised SQL on Constant.db_con).
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using Encryption.Keys;
using Exchg.Utilties;

namespace Exchg.DB
{
    public class DBUtil
    {
        public static bool CheckSum(string digits, int sum)
        {
            return digits.Length > 0 && digits.All(c => c >= '0' && c <= '9') && digits.Sum(c => c - '0') == sum;
        }

        // str1 decrypts (key length 256) to "assetId,token,digits"; the pair must be in MngToken.
        public static string CheckToken(string str1, int num, out string assetId, out string token)
        {
            assetId = "";
            token = "";
            string[] parts = new Key().Decryption(256, str1).Split(Constant.COMMA_CHAR);
            long id;
            if (parts.Length != Constant.THREE || !long.TryParse(parts[0], out id) || !CheckSum(parts[2], num))
                return "The token is not correct!";
            try
            {
                if (Query("select Asset_ID from Brims.dbo.MngToken where Asset_ID=? and Token=?", id, parts[1]).Count == 0)
                    return "The token is not correct!";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            assetId = parts[0];
            token = parts[1];
            return Constant.OK;
        }

        // Checks the token, then runs job with the asset id; an exception gives its message.
        internal static string Run(string str1, int num, Func<long, string> job)
        {
            string assetId, token;
            string sRet = CheckToken(str1, num, out assetId, out token);
            if (sRet != Constant.OK)
                return sRet;
            try
            {
                return job(long.Parse(assetId));
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        static OdbcCommand Command(OdbcConnection conn, string sql, object[] args)
        {
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            foreach (object a in args)
                cmd.Parameters.AddWithValue("p", a ?? DBNull.Value);
            return cmd;
        }

        // "a, b" as "a AS \"a\", b AS \"b\"", so rows are keyed by the columns' own case.
        internal static string As(string cols)
        {
            return string.Join(", ", cols.Split(Constant.COMMA_CHAR).Select(c => c.Trim() + " AS \"" + c.Trim() + "\""));
        }

        // Rows keyed by column; dates as "yyyy-MM-dd HH:mm:ss".
        internal static List<Dictionary<string, object>> Query(string sql, params object[] args)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (OdbcConnection conn = new OdbcConnection(Constant.db_con))
            {
                conn.Open();
                using (OdbcDataReader reader = Command(conn, sql, args).ExecuteReader())
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object v = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            row[reader.GetName(i)] = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss") : v;
                        }
                        rows.Add(row);
                    }
            }
            return rows;
        }

        internal static int Execute(string sql, params object[] args)
        {
            using (OdbcConnection conn = new OdbcConnection(Constant.db_con))
            {
                conn.Open();
                return Command(conn, sql, args).ExecuteNonQuery();
            }
        }

        internal static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        // The compressed JSON array of the rows, "" when there are none.
        internal static string Zip(System.Collections.ICollection rows)
        {
            return rows.Count == 0 ? "" : ZipUtil.compress(Json.Serialize(rows));
        }

        // str2 as one object, or as an array of them.
        internal static Dictionary<string, object> One(string str2)
        {
            return Json.Deserialize<Dictionary<string, object>>(str2);
        }

        internal static List<Dictionary<string, object>> Many(string str2)
        {
            return Json.Deserialize<List<Dictionary<string, object>>>(str2);
        }

        // A JSON value as text, null when the key is missing.
        internal static string Text(Dictionary<string, object> m, string key)
        {
            object v;
            return m.TryGetValue(key, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        internal static DateTime Time(Dictionary<string, object> m, string key)
        {
            return DateTime.Parse(Text(m, key), CultureInfo.InvariantCulture);
        }
    }
}
