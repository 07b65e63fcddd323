/*
 * Looks up rows of the Asset table through parameterised ODBC queries on the db_frims connection
 * and reports the outcome as a Result. CheckCode and CheckUser both go through GetData, which
 * returns null on success or a short error text. They turn that text, or an empty table, into an
 * "Error" status with a message added to data.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace FrimsLib
{
    internal class DBParameters
    {
        /// <summary>
        /// On success depId holds the first matching row's Dept_ID and the Result is left as
        /// constructed. On a database error or no match, depId stays empty and the status is
        /// "Error".
        /// </summary>
        public static Result CheckCode(string code, out string depId)
        {
            depId = "";
            Result ret = new Result();
            string sql = "SELECT Dept_ID FROM Brims.dbo.Asset WHERE Asset_EntityID=?";
            DataTable dt = null;
            string msg = GetData(Constant.db_frims, sql, out dt, code);
            if (msg != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for geo code");
                return ret;
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                depId = dt.Rows[0]["Dept_ID"].ToString();
            }
            else
            {
                ret.status = "Error";
                ret.data.Add("Cannot use our apps");
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// User, password and phone must all match one row. On success the trimmed Asset_EntityID
        /// of the first row is added to data; otherwise data receives the error message and the
        /// status is "Error".
        /// </summary>
        public static Result CheckUser(string user, string pswd, string code)
        {
            Result ret = new Result();
            string sql = @"SELECT Asset_EntityID FROM Brims.dbo.Asset WHERE Asset_User=? AND Asset_Pswd=? AND Asset_Phone=?";
            DataTable dt = null;
            string msg = GetData(Constant.db_frims, sql, out dt, user, pswd, code);
            if (msg != null)
            {
                ret.status = "Error";
                ret.data.Add("Database operation error for geo code");
                return ret;
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                string entityID = dt.Rows[0]["Asset_EntityID"].ToString().TrimEnd();
                ret.data.Add(entityID);
            }
            else
            {
                ret.status = "Error";
                ret.data.Add("Cannot use our apps");
                return ret;
            }
            return ret;
        }

        private static string GetData(string connString, string sql, out DataTable dt, params string[] values)
        {
            dt = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception)
                {
                    return "Database Connection Error.";
                }

                try
                {
                    using (OdbcCommand command = new OdbcCommand(sql, conn))
                    {
                        for (int i = 0; i < values.Length; i++)
                            command.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                        using (OdbcDataReader dr = command.ExecuteReader())
                        {
                            dt = new DataTable();
                            dt.Load(dr);
                        }
                    }
                }
                catch (Exception)
                {
                    return "Get Data Operation Error.";
                }
            }
            return null;
        }
    }
}
