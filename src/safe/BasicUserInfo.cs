/*
 * Looks up a phone number's asset, department and customer details. CheckUser calls the
 * BasicUserInfo overload of GetUserInfo, which calls the DataTable overload to run a joined query
 * and copies the first row into a BasicUserInfo. CheckUser turns a query error or an unmatched
 * number into an "Error" Result, and returns null when the user was found.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace FrimsLib.safe
{
    public class BasicUserInfo
    {
        //asset table
        public string Asset_ID;
        public string Dept_ID;
        public string Cust_ID;
        public string Asset_AppName;
        public string Asset_Phone;
        public string Asset_Pin;
        //database connection string
        public string Conn_String;
    }

    public class BasicUserProcess
    {
        /// <summary>
        /// check user's log-in information.
        /// return null if cellno is a valid user
        /// return an error result if cellno is invalid user
        /// </summary>
        /// <param name="cellno"></param>
        /// <returns></returns>
        public Result CheckUser(string cellno, out BasicUserInfo userObj)
        {
            string errMsg = null;
            userObj = null;

            errMsg = GetUserInfo(cellno, out userObj);
            if (errMsg != null)
            {
                Result result = new Result();
                result.status = "Error";
                result.data.Add(errMsg);
                return result;
            }

            // No matching row leaves userObj null without an error message, and that case becomes
            // "Permission Denied.".
            if (userObj == null)
            {
                Result result = new Result();
                result.status = "Error";
                result.data.Add("Permission Denied.");
                return result;
            }

            // A null return means success; only then is userObj set.
            return null;
        }

        public string GetUserInfo(string cellno, out BasicUserInfo bUserInfo)
        {
            string errMsg = null;
            bUserInfo = null;

            DataTable dt;

            errMsg = GetUserInfo(cellno, out dt);
            if (errMsg == null)
            {
                if (dt != null)
                {
                    // When both phone forms match rows, only the first row returned is used.
                    if (dt.Rows.Count > 0)
                    {
                        DataRow row = dt.Rows[0];

                        bUserInfo = new BasicUserInfo();

                        bUserInfo.Asset_ID = row["Asset_ID"].ToString();
                        bUserInfo.Dept_ID = row["Dept_ID"].ToString();
                        bUserInfo.Cust_ID = row["Cust_ID"].ToString();
                        bUserInfo.Asset_AppName = row["Asset_AppName"].ToString().TrimEnd();
                        bUserInfo.Asset_Phone = row["Asset_Phone"].ToString().TrimEnd();
                        // Conn_String stays null when Cust_As_Cstr is NULL. A failure while
                        // reading it is logged and not returned, so the rest of the user info is
                        // still returned.
                        try
                        {
                            if (row["Cust_As_Cstr"] != DBNull.Value)
                            {
                                bUserInfo.Conn_String = row["Cust_As_Cstr"].ToString().TrimEnd();
                            }
                        }
                        catch (Exception exp)
                        {
                            Log.WriteLog("Get Conn_String error: " + exp.Message);
                        }
                    }
                }
            }
            
            return errMsg;
        }

        public string GetUserInfo(string cellno, out DataTable dt)
        {
            string errMsg = null;
            dt = null;

            string cell1 = cellno;
            string cell2 = cellno;
            // A 10-character number is also tried with a leading "1", so "5551234567" matches
            // "15551234567" as well. An 11-character number is also tried without its first
            // character. Numbers of any other length are matched only as given.
            if (cellno.Length == 10)
            {
                cell2 = "1" + cellno;
            }
            else if (cellno.Length == 11)
            {
                cell1 = cellno.Substring(1);
            }

            // Single quotes are doubled before both forms are embedded in quoted SQL literals.
            cell1 = cell1.Replace("'", "''");
            cell2 = cell2.Replace("'", "''");

            // The LEFT JOINs keep the asset row even when its department or customer is missing.
            // In that case Cust_ID becomes an empty string after ToString, because DBNull converts
            // to the empty string.
            string cmdText = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID, A.Asset_AppName, A.Asset_Phone, C.Cust_As_Cstr " +
                             "FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID " +
                             "LEFT JOIN Brims.dbo.Customer AS C ON C.Cust_ID=B.Cust_ID " +
                             "WHERE A.Asset_Phone='" + cell1 + "' OR A.Asset_Phone='" + cell2 + "'";

            DbProcess dbOp = new DbProcess();

            // Errors from DbProcess.GetData are passed back as the message, with dt left to
            // whatever GetData set.
            errMsg = dbOp.GetData(Constant.Conn("user_brims"), cmdText, out dt);

            return errMsg;
        }
    }
}
