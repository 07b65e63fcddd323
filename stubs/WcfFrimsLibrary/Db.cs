// Stand-in for the maker's WcfFrimsLibrary: its Result, and what its classes share: finding the
// caller in Brims.dbo.Asset, parameterised SQL on the Brims database, JSON in and rows as JSON out.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary
{
    public class Result
    {
        public string Title = "OK";
        public List<string> Detail = new List<string>();
    }

    // The caller's asset, department and customer.
    internal class Caller
    {
        public long Asset_ID, Dept_ID, Cust_ID;
    }

    internal static class Db
    {
        // The Brims database (a setting).
        public static string Con = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>;";

        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        const string Who = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID WHERE ";

        // Runs job on an open connection; any exception (an unknown caller too) gives "Error" and its message.
        public static Result Run(Func<OdbcConnection, Result> job)
        {
            try
            {
                using (OdbcConnection c = new OdbcConnection(Con))
                {
                    c.Open();
                    return job(c);
                }
            }
            catch (Exception ex)
            {
                Result r = new Result { Title = "Error" };
                r.Detail.Add(ex.Message);
                return r;
            }
        }

        // CellNo is Asset_Phone: a 10-digit number also as 1 + number, an 11-digit one also without its first digit.
        public static Caller ByPhone(OdbcConnection c, string cellNo)
        {
            string cell1 = cellNo, cell2 = cellNo;
            if (cellNo.Length == 10)
                cell2 = "1" + cellNo;
            else if (cellNo.Length == 11)
                cell1 = cellNo.Substring(1);
            return Find(c, "A.Asset_Phone=? OR A.Asset_Phone=?", cell1, cell2);
        }

        public static Caller ByPin(OdbcConnection c, string pin)
        {
            return Find(c, "A.Asset_Pin=?", pin);
        }

        // The calling app: its Asset_AppName and Asset_Pin.
        public static Caller ByApp(OdbcConnection c, string app, string pin)
        {
            return Find(c, "A.Asset_AppName=? AND A.Asset_Pin=?", app, pin);
        }

        static Caller Find(OdbcConnection c, string where, params object[] args)
        {
            List<object[]> rows = Select(c, Who + where, args);
            if (rows.Count == 0)
                throw new Exception("Permission Denied.");
            return new Caller { Asset_ID = Convert.ToInt64(rows[0][0]), Dept_ID = Convert.ToInt64(rows[0][1]), Cust_ID = Convert.ToInt64(rows[0][2]) };
        }

        static OdbcCommand Command(OdbcConnection c, string sql, object[] args)
        {
            OdbcCommand cmd = new OdbcCommand(sql, c);
            foreach (object a in args)
                cmd.Parameters.AddWithValue("p", a ?? DBNull.Value);
            return cmd;
        }

        public static List<object[]> Select(OdbcConnection c, string sql, params object[] args)
        {
            List<object[]> rows = new List<object[]>();
            using (OdbcCommand cmd = Command(c, sql, args))
            using (OdbcDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                {
                    object[] row = new object[rd.FieldCount];
                    rd.GetValues(row);
                    rows.Add(row.Select(v => v == DBNull.Value ? null : v).ToArray());
                }
            return rows;
        }

        public static int Execute(OdbcConnection c, string sql, params object[] args)
        {
            using (OdbcCommand cmd = Command(c, sql, args))
                return cmd.ExecuteNonQuery();
        }

        // The rows of "SELECT cols rest" as JSON objects keyed by the columns named in cols (no
        // spaces, an "A." prefix left out), dates as "yyyy-MM-dd HH:mm:ss".
        public static Result Rows(OdbcConnection c, string cols, string rest, params object[] args)
        {
            string[] names = cols.Split(',').Select(n => n.Substring(n.IndexOf('.') + 1)).ToArray();
            Result r = new Result();
            foreach (object[] row in Select(c, "SELECT " + cols + " " + rest, args))
            {
                Dictionary<string, object> o = new Dictionary<string, object>();
                for (int i = 0; i < names.Length; i++)
                    o[names[i]] = row[i] is DateTime ? ((DateTime)row[i]).ToString("yyyy-MM-dd HH:mm:ss") : row[i];
                r.Detail.Add(Json.Serialize(o));
            }
            return r;
        }

        public static Dictionary<string, object> One(string data)
        {
            return Json.Deserialize<Dictionary<string, object>>(data);
        }

        public static List<Dictionary<string, object>> Many(string data)
        {
            return Json.Deserialize<List<Dictionary<string, object>>>(data);
        }

        // The row's values that name columns of the table, each as its column's type ("" is null
        // for a column that is not text).
        public static List<KeyValuePair<string, object>> Typed(OdbcConnection c, string table, Dictionary<string, object> row)
        {
            Dictionary<string, object> given = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
            using (OdbcCommand cmd = Command(c, "SELECT * FROM " + table + " WHERE 1=0", new object[0]))
            using (OdbcDataReader rd = cmd.ExecuteReader())
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    object v;
                    Type t = rd.GetFieldType(i);
                    if (given.TryGetValue(rd.GetName(i), out v))
                        list.Add(new KeyValuePair<string, object>(rd.GetName(i), v == null || (t != typeof(string) && "".Equals(v)) ? DBNull.Value : Convert.ChangeType(v, t, CultureInfo.InvariantCulture)));
                }
            return list;
        }

        // Inserts the row (see Typed); returns the new idCol value, "" when idCol is null.
        public static string Insert(OdbcConnection c, string table, Dictionary<string, object> row, string idCol)
        {
            List<KeyValuePair<string, object>> v = Typed(c, table, row);
            string sql = "INSERT INTO " + table + " (" + string.Join(",", v.Select(p => p.Key)) + ")"
                + (idCol == null ? "" : " OUTPUT INSERTED." + idCol) + " VALUES (" + string.Join(",", v.Select(p => "?")) + ")";
            using (OdbcCommand cmd = Command(c, sql, v.Select(p => p.Value).ToArray()))
                return Convert.ToString(cmd.ExecuteScalar());
        }

        // Inserts each row with the columns of set (name, value, ...) added; Detail the new idCol values.
        public static Result Save(OdbcConnection c, string table, string idCol, IEnumerable<Dictionary<string, object>> rows, params object[] set)
        {
            Result r = new Result();
            foreach (Dictionary<string, object> row in rows)
            {
                for (int i = 0; i < set.Length; i += 2)
                    row[(string)set[i]] = set[i + 1];
                string id = Insert(c, table, row, idCol);
                if (idCol != null)
                    r.Detail.Add(id);
            }
            return r;
        }
    }
}
