/*
 * Finds an Asset row by phone number, either with user name and password or by phone alone, and
 * returns the first match as a BasicUserInfo. Each public overload runs its SQL through the
 * instance's single DbProcess, reads row 0 and maps it with GetUserInfo(DataRow). Both queries
 * join Asset to Department and Customer. The return value is the database error text, and
 * bUserInfo stays null on an error or when nothing matches.
 */
using System;
using System.Data;

namespace FrimsLib.safe
{
    public class UserProcess
    {
        /// <summary>
        /// Created once in the constructor and shared by both queries.
        /// </summary>
        DbProcess mDbPro = null;

        public UserProcess()
        {
            mDbPro = new DbProcess();
        }

        public string GetUserInfo(string user, string pswd, string cellno, out BasicUserInfo bUserInfo)
        {
            string ret = null;
            bUserInfo = null;

            DataTable dt = null;

            ret = GetUserInfo(user, pswd, cellno, out dt);
            if (ret == null)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The queries have no ORDER BY, so with several matches the row used is
                    // whichever the database returns first.
                    DataRow dr = dt.Rows[0];

                    bUserInfo = GetUserInfo(dr);
                }
            }

            return ret;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetUserInfo(string user, string pswd, string cellno, out DataTable dt)
        {
            string ret = null;
            dt = null;

            string cellno1 = cellno;
            string cellno2 = cellno;

            // Tries the number with and without a leading character: "5551234567" (10) also
            // matches "15551234567", and "15551234567" (11) also matches "5551234567". An
            // 11-character number loses its first character whatever it is, other lengths are used
            // once, and a null cellno throws on Length.
            if (cellno.Length == 10)
            {
                cellno2 = "1" + cellno;
            }
            else if (cellno.Length == 11)
            {
                cellno1 = cellno.Substring(1);
            }

            // Asset rows must match one of the two phone forms and the user and password exactly.
            // The LEFT JOINs keep assets with no department or customer, leaving Cust_ID and
            // Cust_As_Cstr NULL.
            string sql = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID, A.Asset_AppName, A.Asset_Phone, A.Asset_Pin, C.Cust_As_Cstr FROM Brims.dbo.Asset "
                       + "AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID "
                       + "LEFT JOIN Brims.dbo.Customer AS C ON C.Cust_ID=B.Cust_ID "
                       + "WHERE (A.Asset_Phone='"+ EscapeSql(cellno1) +"' OR A.Asset_Phone='"+ EscapeSql(cellno2) +"') AND A.Asset_User='" + EscapeSql(user) + "' AND A.Asset_Pswd='" + EscapeSql(pswd) + "'";

            ret = mDbPro.GetData(Utilities.DBConnection.Connection, sql, out dt);

            return ret;
        }

        // cellno
        public string GetUserInfo(string cellno, out BasicUserInfo bUserInfo)
        {
            string ret = null;
            bUserInfo = null;

            DataTable dt = null;

            ret = GetUserInfo(cellno, out dt);
            if (ret == null)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];

                    bUserInfo = GetUserInfo(dr);
                }
            }

            return ret;
        }

        private string GetUserInfo(string cellno, out DataTable dt)
        {
            string ret = null;
            dt = null;

            string cellno1 = cellno;
            string cellno2 = cellno;

            // Same phone-form rule as the overload above.
            if (cellno.Length == 10)
            {
                cellno2 = "1" + cellno;
            }
            else if (cellno.Length == 11)
            {
                cellno1 = cellno.Substring(1);
            }

            string sql = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID, A.Asset_AppName, A.Asset_Phone, A.Asset_Pin, C.Cust_As_Cstr FROM " +
                         "Brims.dbo.Asset AS A LEFT JOIN " +
                         "Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID LEFT JOIN " +
                         "Brims.dbo.Customer AS C ON C.Cust_ID=B.Cust_ID " +
                         "WHERE A.Asset_Phone='" + EscapeSql(cellno1) + "' OR A.Asset_Phone='" + EscapeSql(cellno2) + "'";

            ret = mDbPro.GetData(Utilities.DBConnection.Connection, sql, out dt);

            return ret;
        }

        private BasicUserInfo GetUserInfo(DataRow dr)
        {
            BasicUserInfo bUserInfo = new BasicUserInfo();

            bUserInfo.Asset_ID = dr["Asset_ID"].ToString();
            bUserInfo.Dept_ID = dr["Dept_ID"].ToString();
            bUserInfo.Cust_ID = dr["Cust_ID"].ToString();
            bUserInfo.Asset_AppName = dr["Asset_AppName"].ToString().TrimEnd();
            bUserInfo.Asset_Phone = dr["Asset_Phone"].ToString().TrimEnd();
            bUserInfo.Asset_Pin = dr["Asset_Pin"].ToString().TrimEnd();
            // A NULL Cust_As_Cstr leaves Conn_String as BasicUserInfo starts it; the other NULL
            // columns become empty strings through DBNull's ToString.
            if (dr["Cust_As_Cstr"] != DBNull.Value)
            {
                bUserInfo.Conn_String = dr["Cust_As_Cstr"].ToString().TrimEnd();
            }

            return bUserInfo;
        }
    }
}
